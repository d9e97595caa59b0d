using UnityEngine;
using UnityEngine.Events;

// A spawner that triggers a movement between its location and another level location.
[SelectionBase]
public class TransitionSpawner : Spawner
{
    [Header("Transition")]
    public float m_spawnTransitionDuration = 1f;                // The time taken to appear on the board after delay.
    /// <summary>
    /// By default the transition starts 10 units along negative z from the spawn point.
    /// </summary>
    public Vector3 m_startOffset = new Vector3(0, 0, -10f);       // Offset from the transform to spawn from.
    public Vector3 m_jumpOffset = Vector3.zero;                 // Offset with a curved hop
    [Tooltip("Must be >= 0 in both axes but will apply that random variation either side of end point.")]
	public Vector2 m_randomEndOffset = Vector2.zero;              // The maximum offset variation for start and end points spawned.
    [Tooltip("When true, the precalculated random offset also applies to the end point of the transition.")]
    public bool m_stackRandomOffset = true;                     // Should the pre-calculated random offset be stacked onto end point variation in offset?
    public GameObject m_spawnTransitionVisual;                  // A visual to appear on the spawned object when instantiating.
    const float MIN_SPAWN_TRANSITION_DURATION = 0.1f;
    /// <summary>
    /// At or below 0 means idle. A positive value means a transition is running, as read by
    /// IsSpawnAnimatingIn.
    /// </summary>
    private float m_spawnTransitionTime = -1f;                  // The time left in the transition to the next spawn.
    private Vector3 m_posStart;                                 // The transition start position in world x,y,z
    private Vector3 m_posEnd;                                   // The transition end position in world x,y,z
    private Vector3 m_posEndOffset;                             // The random offset from end position.
	public bool m_exhaustUnitOnSpawn = true;					// The newly spawned unit is exhausted; because it was just spawned, fairness was applied to other units.
    public bool m_respawnObjectOnDeath = false;                 // When true the prefab will be spawned each time the hero dies, right away.

    void Update()
    {
        if (IsSpawnAnimatingIn())
        {
            // Decrement the spawn timer and calculate the new position.
            m_spawnTransitionTime -= Time.deltaTime;
            // With duration 1 and 0.25 left, progress is 0.75 and the hop factor is sin(0.75π) ≈
            // 0.71. The hop peaks at 1 halfway and is 0 at both ends.
            var percentageComplete = 1 - m_spawnTransitionTime/m_spawnTransitionDuration;
            if (m_spawnedObject != null) {
                m_spawnedObject.transform.position = Vector3.Lerp(m_posStart, m_posEnd, percentageComplete) + m_jumpOffset*Mathf.Sin(percentageComplete*Mathf.PI);
            }

            if (m_spawnTransitionTime <= 0f)
            {
				// The object has finished its transition, can start thinking and acting.
                if (m_spawnedObject != null) {
                    // Snapped to the end because the last frame's progress can pass 1 once the
                    // timer drops below zero.
                    m_spawnedObject.transform.position = m_posEnd;
					OnSpawnArrive();
                }

                // Remove the spawner once it completes spawning
                if (m_numSpawnsRemaining <= 0 || m_finishedSpawning) {
                    Destroy(gameObject);
                }

                // Allow transition to end on subsequent updates.
                Game.Get().RemoveTurnBlocker(gameObject);
            }
        }
    }
	
    // Invokes spawning from the outside.
    public void SpawnObject(GameObject sender, GameEventArgs args) {
        // Event-handler form, also used for the OnDeath respawn subscription.
        SpawnObject();
    }


    // Will spawn the unit immediately, but the unit won't act immediately.
    public override void SpawnObject()
    {
        // A finished spawner only logs and refuses.
        if (m_finishedSpawning)
        {
            Debug.LogError("Spawner has finished spawning, yet something is trying to invoke it to spawn");
            return;
        }

        // One transition at a time. A request during animation is dropped, not queued.
        if (IsSpawnAnimatingIn())
        {
            Debug.Log("Spawner invoked before previous spawn finished");
            return;
        }

        // Update releases this blocker when the timer runs out. OnValidate keeps the editor
        // duration at 0.1 or more.
        if (m_spawnTransitionDuration > 0f)
        {
            // Block game logic while the spawner moves in.
            Game.Get().AddTurnBlocker(gameObject);
        }

        // With nothing to spawn, the timer still runs so Update can release the blocker and remove
        // the spawner after the delay.
        if (m_objectToSpawn == null) {
            ++m_numberOfSpawnsCompleted;
            m_spawnTransitionTime = m_spawnTransitionDuration; // the transition's timer releases the turn blocker

            // Check if spawning is finished
            if (m_numberOfSpawnsCompleted >= m_numSpawns){
                m_finishedSpawning = true;
            }

            // The above approach doesn't allow for the spawner to wait before spawning in the level, but this Spawner is in transition animation state, which means it's ok.
            return;
        }

        // Either spawn the object from transform, or spawn the object at transform, but out of board.
        if (m_objectToSpawn.transform.parent == null || m_duplicate)
        {   // Spawn the object as a whole new copy.
            // Start is the spawner position plus the start offset plus this spawn's random offset.
            m_posStart = transform.position + m_startOffset + m_spawnPosOffset;
            m_spawnedObject = Instantiate(m_objectToSpawn, m_posStart, m_objectToSpawn.transform.localRotation, Room.Get().transform);

            // Only fresh copies join the character list. Moved scene objects do not.
            AddSpawnedUnitToCharacterList();
        }
        else {
            // THIS DOESN'T WORK ANYMORE, BECAUSE ALL COLLECTABLE GAMEOBJECTS ARE PREFABS!
            // Spawn the object such that it maintains references in the scene hierarchy.
            m_posStart = m_objectToSpawn.transform.position + m_startOffset + m_spawnPosOffset;
            m_spawnedObject = m_objectToSpawn;
            OnSpawnLeave();
        }

        // Should the spawned object be endowed with any effect?
        if (m_endowWithEffect != null) {
            Instantiate(m_endowWithEffect, m_spawnedObject.transform.position + m_endowWithEffect.transform.position, m_endowWithEffect.transform.rotation, m_spawnedObject.transform);
        }

        // Spawn the object directly into a held state, until the next time it is revealed.
        if (m_exhaustUnitOnSpawn) {
            ExhaustSpawnedUnit();
        }
        // Collision stays off during the flight and OnSpawnArrive turns it back on.
        SwitchOffCollision();

        // Instantiate any visuals that should appear when the spawned animation starts (if any).
        if (m_spawnTransitionVisual != null) {
            Instantiate(m_spawnTransitionVisual, m_spawnedObject.transform.position + m_spawnTransitionVisual.transform.position, m_spawnTransitionVisual.transform.rotation, m_spawnedObject.transform);
        }


        // Set the timer running for the transition on update.
        m_posEnd = transform.position + m_posEndOffset;
        Debug.Log(m_posEnd.z);
        // End z is capped at 0, matching the check in SwitchOnCollision that reports any positive
        // z on arrival.
        if (m_posEnd.z > 0) {
            m_posEnd = new Vector3(m_posEnd.x, m_posEnd.y, 0);
        }
        // The timer starts here, and Update moves the object from the next frame.
        m_spawnTransitionTime = m_spawnTransitionDuration;

        // This spawner is done!
        ++m_numberOfSpawnsCompleted;

        if (m_numberOfSpawnsCompleted >= m_numSpawns){
            m_finishedSpawning = true;
        }

        if (m_respawnObjectOnDeath) {
            GameEventResponder responder = m_spawnedObject.GetComponent<GameEventResponder>();
            // Each death spawns again through the event handler until m_finishedSpawning stops
            // further spawns.
            responder.StartListening(GameEventTrigger.OnDeath, SpawnObject);
        }
    }

    protected override void OnValidate() {
        base.OnValidate();

        // Keeps the duration positive, as Update divides by it and the turn blocker is only added
        // for positive durations.
        if (m_spawnTransitionDuration < MIN_SPAWN_TRANSITION_DURATION) {
            m_spawnTransitionDuration = MIN_SPAWN_TRANSITION_DURATION;
        }
    }

    public override bool IsSpawnAnimatingIn() {
        // The initial -1 and a timer that has run out both read as idle.
        return m_spawnTransitionTime > 0f;
    }

    // The offset from transform to spawn from is a public variable angered by this convenience routine.
    protected override void CalculateNextSpawnOffsets() {
        base.CalculateNextSpawnOffsets();
        // The end variation is drawn separately. E.g. with m_randomEndOffset (1, 0) and a stacked
        // spawn offset of (0.5, 0), the end x lands between -0.5 and 1.5.
        m_posEndOffset = GetRandomOffset(m_randomEndOffset, m_alignOffSetToGrid);
        if (m_stackRandomOffset) {
            m_posEndOffset += m_spawnPosOffset;
        }
    }
}
