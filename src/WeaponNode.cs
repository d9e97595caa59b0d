/*
 * Defines no behaviour; Start and Update are both empty.
 */
using UnityEngine;

public class WeaponNode : MonoBehaviour
{
	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
