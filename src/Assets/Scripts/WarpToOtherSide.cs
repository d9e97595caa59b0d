/*
 * Shifts a moving 2D body that enters this trigger back by the configured offset, then relaunches
 * it with its old velocity as an impulse.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class WarpToOtherSide : MonoBehaviour
{
    public float xDistance;
    public float yDistance;
	
	// Update is called once per frame
	void Update ()
    {
		
    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        Rigidbody2D r = other.gameObject.GetComponent<Rigidbody2D>();
        Vector2 currMoving = r.velocity;
        if (currMoving != new Vector2(0, 0))
        {
            Vector3 currPosition = other.gameObject.transform.position;
            // Clearing velocity makes the impulse replace it rather than add to it; with a mass of
            // 1 the old velocity returns exactly.
            r.velocity = new Vector2(0, 0);
            Debug.Log(currMoving);
            other.gameObject.transform.position = currPosition - new Vector3(xDistance, yDistance, 0);
            r.AddForce(currMoving, ForceMode2D.Impulse);
        }

    }
}
