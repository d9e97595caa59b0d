/*
 * Repeatedly moves a random group of this object's children to targetZValue and back. Children are
 * gathered once at Start. After a two-second wait, SelectChildren shuffles them and hands the
 * first few to DropWallCoroutine, which chains into WaitWall and then RaiseWall. RaiseWall calls
 * SelectChildren again, so the cycle keeps going.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class RandomRaiseAndDrop: MonoBehaviour
{
	public int MinNumberOfChildren;
	public int MaxNumberOfChildren;
	public float timeToDropWall;
	public float timeWallRemainsDown;
	public float targetZValue = 2f;
	private int waitDuration = 2;
	private List<GameObject> Children = new List<GameObject>();

	void Start ()
	{
		foreach(Transform t in transform)
		{
			Children.Add(t.gameObject);
		}

		StartCoroutine(Wait(waitDuration));
	}

	IEnumerator Wait(float duration)
	{
		yield return new WaitForSeconds(duration);
		// select the children
		SelectChildren();
	}


	// This is nasty, but I just don't know how else to shuffle
	// of an array in place - I don't want to make a copy of the array.
	private void ShuffleArray<T>(T[] array)
	{
		int n = array.Length;
		for(int i = 0;i < n; i++)
		{
			// Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so r falls
			// in [i, n-1].
			int r = i + UnityEngine.Random.Range(0, n - i);
			T t = array[r];
			array[r] = array[i];
			array[i] = t;
		}
	}

	private void SelectChildren()
	{

		// The upper bound is exclusive, so Min 1 and Max 4 drop 1 to 3 children, and never more
		// children than exist.
		int ChildrenToDrop = Mathf.Min(UnityEngine.Random.Range(MinNumberOfChildren, MaxNumberOfChildren), Children.Count);

		GameObject[] temp = Children.ToArray();

		ShuffleArray(temp);

		int count = 0;

		List<GameObject> thisChildrenToDrop = new List<GameObject>();

		// No drop starts when the count is zero, because count never equals it, so a new selection
		// is scheduled after a full cycle's length.
		if(ChildrenToDrop == 0)
		{
			// do random stuff because all the lights are off and we need somethign happen.
			StartCoroutine(Wait(timeWallRemainsDown + 2 * timeToDropWall));
		}

		foreach ( GameObject obj in temp)
		{
			thisChildrenToDrop.Add(obj);
			count ++;
			if(count == ChildrenToDrop)
			{
				StartCoroutine(DropWallCoroutine(thisChildrenToDrop));
				break;
			}
		}

	}

	IEnumerator DropWallCoroutine(List<GameObject> ChildrenToDrop)
	{
		// Start working on dropping the wall.
		float elapsedTime = 0f;
		// The return height comes from the first chosen child only and is reused for all of them.
		float startPosition = ChildrenToDrop[0].transform.position.z;
		while(elapsedTime < timeToDropWall)
		{
			// Dropping Script
			foreach(GameObject child in ChildrenToDrop)
			{
				Vector3 endPosition = new Vector3(child.transform.position.x, child.transform.position.y, targetZValue);
				// Each frame covers a growing fraction of the remaining distance, for example half
				// of it once elapsedTime is half of timeToDropWall.
				child.transform.position = Vector3.Lerp(child.transform.position, endPosition, elapsedTime / timeToDropWall);

				// Every child needs a BoxCollider2D, which is switched off once the child is
				// within 0.1 of the target z.
				if(Mathf.Abs(child.transform.position.z - targetZValue) < 0.1 && child.GetComponent<BoxCollider2D>().enabled == true)
				{
					
					child.GetComponent<BoxCollider2D>().enabled = false;
				}
			}

			elapsedTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();	
		}

		// Handoff to the next coroutine.
		StartCoroutine(WaitWall(timeWallRemainsDown, ChildrenToDrop, startPosition));
	}

	IEnumerator WaitWall(float timeWallRemainsDown, List<GameObject> ChildrenToDrop, float startPosition)
	{
		yield return new WaitForSeconds(timeWallRemainsDown);
		StartCoroutine(RaiseWall(ChildrenToDrop, startPosition));
	}

	IEnumerator RaiseWall(List<GameObject> ChildrenToDrop, float startPosition)
	{
		float elapsedTime = 0f;
		
		foreach(GameObject child in ChildrenToDrop)
		{
			child.GetComponent<BoxCollider2D>().enabled = true;
		}

		while(elapsedTime < timeToDropWall)
		{
			foreach(GameObject child in ChildrenToDrop)
			{
				Vector3 endPosition = new Vector3(child.transform.position.x, child.transform.position.y, startPosition);
				child.transform.position = Vector3.Lerp(child.transform.position, endPosition, elapsedTime / timeToDropWall);
			}

			elapsedTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();	
		}

		// off to the races once again.
		SelectChildren();
	}
}
