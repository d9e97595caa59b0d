/*
 * Hides every notification, then shows the one for the training slot that finishes soonest.
 * m_notifications is indexed in step with m_trainingSlots.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NoAvailableTrainingSlots : MonoBehaviour
{
	public TrainingSlot[] m_trainingSlots;
	public GameObject[] m_notifications;

	public void LoadTrainingSlotNotification(){
		DisableAllNotifications();
		int counter = 0;
		int earliestTime = 0;
		int earliestIndex = 0;
		foreach( TrainingSlot trainingSlot in m_trainingSlots ){
			int trainingSlotEnd = trainingSlot.trainingFinishTime;
			// A slot replaces the kept one when its time is positive and smaller, or while the
			// kept time is still 0 or less. For example, times 50, 30, 0 pick index 1.
			if( trainingSlotEnd < earliestTime && trainingSlotEnd > 0 || earliestTime <= 0 ){
				earliestIndex = counter;
				earliestTime = trainingSlot.trainingFinishTime;
			}
			counter++;
		}
		m_notifications[earliestIndex].SetActive(true);
		m_notifications[earliestIndex].GetComponent<Animator>().Play( "TextBubblePopIn" );
	}

	public void DisableAllNotifications(){
		foreach( GameObject notification in m_notifications ){
			notification.SetActive(false);
		}
	}
}
