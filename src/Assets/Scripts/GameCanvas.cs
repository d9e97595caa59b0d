/*
 * Keeps one GameCanvas reachable through Get; a second instance logs an error and destroys its own
 * GameObject.
 */
using UnityEngine;

public class GameCanvas : MonoBehaviour
{
    private static GameCanvas s_instance;

    void Awake()
    {
        if (s_instance != null)
        {
            Debug.LogError("2 GameCanvas's in scene");
            Destroy(gameObject);
            return;
        }
        s_instance = this;
    }

    public static GameCanvas Get()
    {
        return s_instance;
    }
}
