using UnityEngine;

public class AddTicksOnDoors : MonoBehaviour
{

    private int maxDoor;
    /// <summary>
    /// Write here a material for the "tick" that will appear next to the door number when the level is completed
    /// </summary>
    public Material FinishedDoorTextMaterial;

    void Start() {
        maxDoor = PlayerInfo.Get().m_maxRoomUnlocked;
        foreach (Transform child in transform) {
            // Doors numbered below m_maxRoomUnlocked count as finished; with 3 unlocked, doors 1
            // and 2 get ticks. Each child's TextMesh must hold a plain integer or int.Parse
            // throws.
            if (int.Parse(child.GetComponentInChildren<TextMesh>().text) < maxDoor) {
                foreach (Transform child2 in child) {
                    SpriteRenderer sprite = child2.GetComponent<SpriteRenderer>();
                    if (sprite != null) {
                        sprite.enabled = true;
                    }
                    MeshRenderer mesh = child2.GetComponent<MeshRenderer>();
                    if (mesh != null) {
                        mesh.material = FinishedDoorTextMaterial;
                    }
                }
            }
        }
    }

    void Update() {
    }

}
