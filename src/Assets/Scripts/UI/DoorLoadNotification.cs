/*
 * A tower door that shows a notification window when tapped, instead of loading a room. The window
 * is instantiated once under the door's grandparent and reused after that. On later taps it is
 * reactivated along with its first child, and its animation restarts.
 */
using UnityEngine;
using TMPro;

public class DoorLoadNotification : TowerNode
{
    public GameObject m_notificationWindow;
    private GameObject m_instantiatedWindow;

    private TouchResponder m_touchResponder;

    private void Awake()
    {
        m_touchResponder = GetComponent<TouchResponder>();
        // Without a TouchResponder no tap handler is registered, so this door never reacts.
        if (m_touchResponder == null)
        {
            Debug.LogError("DoorLoadLevel Can't be awoken without an attached TouchResponder");
            return;
        }
        m_touchResponder.RegisterAction(TouchEvent.Tapped, OnTouchReleased);
    }

    void OnTouchReleased(Touch touch, TouchHandlerState handlerState)
    {
        if (handlerState.blocked)
        {
            return;
        }
        handlerState.handled = true;

        if (m_instantiatedWindow == null)
        {
            m_instantiatedWindow = Instantiate(m_notificationWindow, this.transform.parent.parent);
            m_instantiatedWindow.GetComponentInChildren<Animator>().Play("NotificationIn");
        }
        else
        {
            m_instantiatedWindow.SetActive(true);
            m_instantiatedWindow.transform.GetChild(0).gameObject.SetActive(true);
            // Layer -1 with normalized time 0 restarts NotificationIn from the beginning, even if
            // it has already played.
            m_instantiatedWindow.GetComponentInChildren<Animator>().Play("NotificationIn", -1, 0);
        }        
    }
}
