/*
 * Declares a TransitionSpawner subclass that adds no members of its own.
 */
using UnityEngine;

public class RandomSelectionSpawner : TransitionSpawner {

    
}
