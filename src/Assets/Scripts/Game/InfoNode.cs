using UnityEngine;

/**
 * This is a general use class to encapsulate objects that offer information.
 * It's current use right now is mainly for tile hovering and showing objects
 * that have this node ability a settings button to present information about
 * themselves.
 * */
public class InfoNode : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
