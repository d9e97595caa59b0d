/*
 * Serializable UnityEvent carrying a sender object and GameEventArgs to listeners.
 */
using UnityEngine;
using UnityEngine.Events;


[System.Serializable]
public class GameEvent : UnityEvent<GameObject, GameEventArgs>{}
