using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//Implements AI for an enemy player
public class AIPlayer : MonoBehaviour
{
	public float m_turnDelay;

	private Player m_player;

	private int m_pendingAiActions;
	private AIController m_currentAi;

	private Queue<AIController> m_currentAIQueue;
	/// <summary>
	/// Keys sort ascending, so First() is the lowest number: lower priority values act first.
	/// </summary>
	private SortedDictionary<int, Queue<AIController>> m_priorityMap = new SortedDictionary<int, Queue<AIController>>();


	// Use this for initialization
	void Start()
	{
		m_player = GetComponent<Player>();
		if(m_player == null)
		{
			Debug.LogError("Can't start AIPlayer without an attached Player component");
			return;
		}

		m_player.AddOnTurnStartAction(OnTurnStart);
		m_player.AddOnTurnEndAction(OnTurnEnd);
	}

	void Update()
	{}

	void OnDestroy()
	{ 
		StopAllCoroutines();
	}

	//Called by Game via Player; adds AIControllers from our characters to the 
	//priority queue
	void OnTurnStart()
	{
		foreach(Character character in m_player.characters)
		{
			//Skip if they are not in play
			if(!character.IsInPlay())
				continue; 

			//Default to lowest priority
			int priority = int.MaxValue;

			AIController ai = character.GetComponent<AIController>();
			if(ai == null)
			{
				// Characters without an AIController are exhausted at once so they don't hold up
				// the end of the turn.
				character.Exhaust();
				continue; //Nothing to do, skip
			}

			priority = ai.priority;
			Queue<AIController> queue = null;
			if(m_priorityMap.ContainsKey(priority))
			{
				queue = m_priorityMap[priority];
			}
			else
			{
				queue = new Queue<AIController>();
				m_priorityMap.Add(priority, queue);
			}

			queue.Enqueue(ai);
		}

		// With no controllers no coroutine runs, but the end-of-turn check is still registered.
		if(m_priorityMap.Count > 0)
		{
			m_currentAIQueue = m_priorityMap.First().Value;
			StartCoroutine(WaitToStartTurn());
		}

		Game.Get().RegisterCheckForEndOfTurn();
	}

	IEnumerator WaitToStartTurn()
	{
		yield return new WaitForSeconds(m_turnDelay);
		PickNextCharacter();
	}

	void OnTurnEnd()
	{
		m_pendingAiActions = 0;
		m_priorityMap.Clear();
	}

	void PickNextCharacter()
	{
		// An empty queue just returns; progress then comes from the AISelectedAction and
		// AIFinishedAction callbacks.
		if(m_currentAIQueue.Count == 0)
			return;

		m_currentAi = m_currentAIQueue.Dequeue();
		if(m_currentAi == null)
		{
			// Skips destroyed entries recursively; one call per skipped entry.
			PickNextCharacter();
			return;
		}

		bool exhaustedStatus = false;
		bool isInPlay = true; //assume true, to short circuit polling the character
		Character character = m_currentAi.GetComponent<Character>();
		if(character != null)
		{
			exhaustedStatus = character.isExhausted;
			isInPlay = character.IsInPlay(); //is not dead
		}

		// Exhausted or dead characters are skipped without counting as pending.
		if(character == null || exhaustedStatus == true || isInPlay == false)
		{
			PickNextCharacter();
			return;
		}

		// Callbacks are set before PerfomAction because it may call them synchronously, as
		// DoNothing does.
		m_currentAi.onSelectedAction = AISelectedAction;
		m_currentAi.onFinishedAction = AIFinishedAction;

		// Counted before PerfomAction so a synchronous ActionSelected cannot see zero pending and
		// advance the priority level early.
		m_pendingAiActions++;
		m_currentAi.PerfomAction();
	}

	void ChangeToNextPriorityQueue()
	{
		//Queue shouldn't be empty when attmtping to switch
		if(m_priorityMap.Count == 0)
		{
			Debug.LogError("Attempting to pull an AIPriority from an empty queue!");
			return;
		}

		// Drops the finished level, then moves to the next one, skipping empty levels.
		m_priorityMap.Remove(m_priorityMap.First().Key);
		if(m_priorityMap.Count == 0)
		{
			//stop
			m_currentAIQueue = null;
			return;
		}

		m_currentAIQueue = m_priorityMap.First().Value;
		if(m_currentAIQueue.Count == 0)
		{
			ChangeToNextPriorityQueue();
			return;
		}

		PickNextCharacter();
	}

	public void AIControllerDestroyed(AIController aiController)
	{
		//Game completed
		aiController.ActionSelected();
		aiController.ActionFinished();
	}


	//EventHandlers
	void AISelectedAction()
	{
		// Once one character has chosen its action the next in the same level starts, so a level's
		// characters can act concurrently.
		if(m_currentAIQueue.Count > 0)
		{
			PickNextCharacter();
		}
		else if(m_pendingAiActions == 0)
		{
			//Referenced exhaust, so swithc to next active priority
			ChangeToNextPriorityQueue();
		}
	}

	void AIFinishedAction()
	{
		//To catch edge cases when the last actions don't trigger AISelctedActions
		m_pendingAiActions--;
		// Moves to the next level only when this level is drained and every started action has
		// finished.
		if(m_pendingAiActions == 0 && m_currentAIQueue.Count == 0)
		{
			//Referenced exhaust, so swithc to next active priority
			ChangeToNextPriorityQueue();
		}
	}
}
