using UnityEngine;

public class FlingObjectOutOfLevel : MonoBehaviour {

	//Simple script to check collissions and then add a velocity to this gameobject for a gravity pit
	//CALLED from this object each time there is a collision
	void OnCollisionEnter(Collision collision)
	{
		GameObject g = collision.gameObject;
		//get Death pop script and rigidbody from the colliding object
		DeathPop dp = g.GetComponent<DeathPop>();
		Rigidbody2D otherRB = g.GetComponentInParent<Rigidbody2D>();

		if (dp == null || otherRB == null)
			return;	//check the object that collided with the pit/this has the correct scripts  
		
		//create vector for this objects mass and direction of the hit object
		if (otherRB.velocity.magnitude < 0.1) return;

		Rigidbody rb = GetComponent<Rigidbody>();
		// The impulse scales with this body's mass along the other object's direction of travel,
		// with twice that pushed along -z. E.g. mass 2 moving right gives (20, 0, -40).
		float tempVel = rb.mass * 10;
		Vector2 tempDirVector = new Vector2(otherRB.velocity.x,otherRB.velocity.y);
		tempDirVector = tempDirVector.normalized;
		Vector3 tempVector = new Vector3 (tempDirVector.x * tempVel, tempDirVector.y * tempVel, -2 * tempVel);
		rb.AddForce (tempVector, ForceMode.Impulse);
	}	//end FUNC
}	//end CLASS
