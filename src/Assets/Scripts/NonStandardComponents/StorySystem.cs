/*
 * Runs a scripted sequence of dialogue entries. Each entry shows localized or raw text in a chosen
 * bubble, shows its listed panels, hides those no longer listed and fires its event. Awake wires
 * the start to an event trigger, on a specific responder or on the global broadcaster, optionally
 * through a second delay trigger. While running, the story blocks the game's turns and advances on
 * a timer or on a bubble click, unless the entry locks progression. At the end it hides
 * everything, fires m_onEndDialogue and adds a self-destroying component.
 */
using System;
using UnityEngine.Events;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StorySystem : MonoBehaviour
{
	[Serializable]
	public class Dialogue
	{
		[TextArea(3, 10)]
		public string text;
		public List<StoryPanel> panelsToShow;
		public StoryTextBubble textBoxToUse;
		public float secondsToDismiss;
		public bool lockProgression;
		public UnityEvent invokeEvent;
		public bool getLocalizationFromStringTable = true;
	}

	private StoryTextBubble m_activeTextBox;
	private List<StoryPanel> m_activePanels = new List<StoryPanel>();
	private int m_nextDialogueIndex;
	/// <summary>
	/// -1 marks the story as idle; Update does nothing until BeginStory sets it to 0.
	/// </summary>
	private float m_elapsedTime = -1f;

	public GameEventResponder m_startResponderTarget;
	public GameEventTrigger m_startTriggerCondition;
	public GameEventTrigger m_delayTriggerCondition;
	public bool m_delayStoryTillDelayCondition;
	public bool m_startTriggerOneShot;

	public Dialogue[] m_dialogue;
	public UnityEvent m_onEndDialogue;

	//-------------------------------
	private float EstimateDisplayTime(string text)
	{
		float duration = 0.0f;
		//-------------------------------


		const float averageTypingTime = 5.73f;
		int numChars = text.Length;

		// Display time assumes 5.73 characters per second, so a 115-character line stays about
		// 20.1 seconds.
		float typingTime = numChars / averageTypingTime;
		duration += typingTime;

		//-------------------------------

		return duration;
	}
	//-------------------------------
	void Awake()
	{
		if (m_startResponderTarget != null)
		{
			if (m_delayStoryTillDelayCondition)
			{
				// With a delay, the start trigger only arms the delay trigger, and the story
				// begins on the second event.
				m_startResponderTarget.StartListening(m_startTriggerCondition, DelayStoryStart);
			}
			else
			{
				m_startResponderTarget.StartListening(m_startTriggerCondition, OnStartStory);
			}
		}
		else
		{
			if (m_delayStoryTillDelayCondition)
			{
				GameEventBroadcaster.StartListening(m_startTriggerCondition, DelayStoryStart);
			}
			else
			{
				GameEventBroadcaster.StartListening(m_startTriggerCondition, OnStartStory);
			}
		}
	}
	//-------------------------------
	void Update()
	{
		if (m_elapsedTime < 0.0f)
		{
			return;
		}

		Dialogue currentDialog = m_dialogue[m_nextDialogueIndex];

		//If this dialogue has a duration, use that
		if (currentDialog.secondsToDismiss > 0.0f && m_elapsedTime >= currentDialog.secondsToDismiss)
		{
			// A locked entry lets time keep counting without advancing. When NextPanel ends the
			// story, the early return keeps the timer at the -1 that End set.
			if (!currentDialog.lockProgression && !NextPanel())
			{
				return;
			}
		}

		m_elapsedTime = m_elapsedTime + Time.deltaTime;
	}
	//-------------------------------
	public void DelayStoryStart(GameObject sender, GameEventArgs eventArgs = null)
	{
		if (m_startResponderTarget != null)
		{
			m_startResponderTarget.StopListening(m_startTriggerCondition, DelayStoryStart);
		}
		else
		{
			GameEventBroadcaster.StopListening(m_startTriggerCondition, DelayStoryStart);
		}

		// The delay trigger is always taken from the global broadcaster, even when a responder
		// target supplied the first trigger.
		GameEventBroadcaster.StartListening(m_delayTriggerCondition, OnStartStory);
	}
	//-------------------------------
	public void OnStartStory(GameObject sender, GameEventArgs eventArgs = null)
	{
		// One-shot removes whichever subscription led here, matching the choice made in Awake and
		// DelayStoryStart.
		if (m_startTriggerOneShot)
		{
			if (m_delayStoryTillDelayCondition)
			{
				GameEventBroadcaster.StopListening(m_delayTriggerCondition, OnStartStory);
			}
			else if (m_startResponderTarget != null)
			{
				m_startResponderTarget.StopListening(m_startTriggerCondition, OnStartStory);
			}
			else
			{
				GameEventBroadcaster.StopListening(m_startTriggerCondition, OnStartStory);
			}
		}

		BeginStory();
	}
	//-------------------------------
	public void BeginStory()
	{
		Game game = Game.Get();
		if(game != null)
		{
			// Stays a turn blocker until End or SkipCompletely removes it.
			game.AddTurnBlocker(gameObject);
		}

		// Needs at least one dialogue entry, since ShowCurrentDialouge reads entry 0.
		m_nextDialogueIndex = 0;
		m_elapsedTime = 0f;
		ShowCurrentDialouge();
	}
	//-------------------------------
	public bool NextPanel()
	{
		// On the last entry there is nothing to advance to, so the story ends and false is
		// returned.
		if ((m_nextDialogueIndex + 1) >= m_dialogue.Length)
		{
			End();
			return false;
		}
		
		m_elapsedTime = 0;
		++m_nextDialogueIndex;
		ShowCurrentDialouge();
		return true;
	}
	//-------------------------------
	public void NextPanelInvokeFromUnityEvent()
	{
		Dialogue currentDialogue = m_dialogue[m_nextDialogueIndex];
		if (!currentDialogue.lockProgression)
		{
			NextPanel();
		}
	}
	//-------------------------------
	public void NextPanelForceInvokeFromUnityEvent()
	{
		NextPanel();
	}
	//-------------------------------
	private void End()
	{
		Game game = Game.Get();
		if (game != null && game.IsCurrentlyTurnBlocking(gameObject))
		{
			game.RemoveTurnBlocker(gameObject);
		}

		m_elapsedTime = -1f;

		m_onEndDialogue.Invoke();

		if (m_activeTextBox != null)
		{
			m_activeTextBox.Hide();
		}

		foreach (StoryPanel panel in m_activePanels)
		{
			panel.Hide();
		}

		gameObject.AddComponent<DestroySelfAfterTime>();
	}
	//-------------------------------
	private void ShowCurrentDialouge()
	{
		Dialogue currentDialogue = m_dialogue[m_nextDialogueIndex];

		// A bubble reused by the next entry is not hidden; it just takes the new text.
		if (m_activeTextBox != null && m_activeTextBox != currentDialogue.textBoxToUse)
		{
			m_activeTextBox.Hide();
		}

		m_activeTextBox = currentDialogue.textBoxToUse;
		var button = m_activeTextBox.GetComponent<Button>();
		if (button != null)
		{
			// Clearing runtime listeners before adding one means a reused bubble's click advances
			// only once.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(NextPanelInvokeFromUnityEvent);
		}

		if (currentDialogue.getLocalizationFromStringTable)
		{
			string text = GetLocalization.GetString(currentDialogue.text);
			// The dismiss time is always recomputed from the shown text, replacing any value set
			// in the inspector. Empty text gives 0, which turns off timed advancing for that
			// entry.
			currentDialogue.secondsToDismiss = EstimateDisplayTime(text);
			m_activeTextBox.Show(text);
		}
		else
		{
			currentDialogue.secondsToDismiss = EstimateDisplayTime(currentDialogue.text);
			m_activeTextBox.Show(currentDialogue.text);
		}


		//Hide any panels that were previously shown
		foreach(StoryPanel panel in m_activePanels)
		{
			// Panels that stay listed are not hidden, so they don't play Hide and then Show;
			// StoryPanel.Show ignores panels that are already showing.
			if (currentDialogue.panelsToShow.Contains(panel))
			{
				continue;
			}

			panel.Hide();
		}
		m_activePanels.Clear();
		foreach(StoryPanel panel in currentDialogue.panelsToShow)
		{
			m_activePanels.Add(panel);
			panel.Show();
		}

		//Invoke event
		currentDialogue.invokeEvent.Invoke();
	}
	//-------------------------------
	public void SkipCompletely()
	{
		// Unlike End, skipping neither fires m_onEndDialogue nor hides the bubble and panels; it
		// only releases the turn and destroys the object.
		Game game = Game.Get();
		if (game != null && game.IsCurrentlyTurnBlocking(gameObject))
		{
			game.RemoveTurnBlocker(gameObject);
		}

		Destroy(gameObject);
	}
	//-------------------------------
	public int GetStoryStep()
	{
		return m_nextDialogueIndex;
	}
}
