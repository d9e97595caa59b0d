using UnityEngine;
using UnityEngine.Events;

// A spawner waits until a certain number of turns have ticked, at which point it spawns
// an object in place. Spawners can be delcared in level, or as a prefab.
[SelectionBase]
public class Spawner : MonoBehaviour
{
	public bool m_autoSpawn = true;                             // If false, manual triggers are needed to spawn.
    public int m_numTurnsToSpawn = 2;                           // The number of turns before spawning.

    // Spawning Info.
    public GameObject m_objectToSpawn;                          // The prefab to spawn - prefabs are rarely preferable, latch onto existing objects if possible
    public GameObject[] m_randomObjectsToChooseFrom;            // Alternatively randomly choose from these objects. Useful for breaking Pots to store items.
    /// <summary>
    /// Also added in full to the Room's enemy count in Start when the object to spawn has a
    /// Character.
    /// </summary>
    public int m_numSpawns = 1;                                 // The number of times to spawn before the spawner destroys itself.
	public bool m_useExternalTrigger;                           // If true, trigger to spawn is controlled externally and this belongs on a prefab.

    [Tooltip("Irrelevant when spawning a prefab, but when spawning from an object in level, true leaves the original object in place and creates a new one.")]
	public bool m_duplicate;
	/// <summary>
	/// Copied from m_numSpawns in Awake and lowered only by the turn countdown, not by SpawnObject
	/// itself.
	/// </summary>
	protected int m_numSpawnsRemaining;                         // The number of times this spawner can spawn.
	public bool m_alignOffSetToGrid = false;                      // When true, the offset is snapped to align to the tile grid.
    [Tooltip("Must be >= 0 in both axes but will apply that random variation either side of the point.")]
	public Vector2 m_randomOffset = Vector2.zero;                 // The maximum offset from the position to spawn.
    public Effect m_endowWithEffect;                            // What effect will the spawned object be endowed with when first created?

    protected bool m_finishedSpawning = false;                  // True when the spawner has spawned its final item.

    // Visual Effects.
    public bool m_blocksGameOver = true;                        // While true, and until spawning finishes, the game can't end (because surely more enemies are spawning!)
	public GameObject m_spawnShadowVisual;                      // A visual for the shadow that appears under the spawning object when swapping.
	public GameObject m_spawnLeaveVisual;                       // A visual to appear on the spawner the spawned object leaves when spawning.
	public GameObject m_spawnArriveVisual;                      // A visual to appear on the spawned object when spawning.
    public AudioClip m_spawnArriveAudio;                        // A sound that plays on arrival of the new spawned unit.
	private GameObject m_spawnShadow = null;                    // An ingame shadow assisting with temporary spawn indication.
	protected GameObject m_spawnedObject;                       // The spawned object.
    [HideInInspector]
    public int m_numberOfSpawnsCompleted = 0;                   // Number of times this Spawner has spawned an object.

    // Spawn positions and transitions.
    private int m_triggersLeftUntilSpawn;                       // The number of triggers left until we spawn.
    /// <summary>
    /// Drawn once per spawn, so the shadow and the spawned object use the same point.
    /// </summary>
    protected Vector3 m_spawnPosOffset;                         // The random offset from transform to spawn from.

    void Awake()
    {
        // Set in Awake so Start can already test it when deciding on the first shadow.
        m_numSpawnsRemaining = m_numSpawns;

        // Remove the editor visual.
        Transform editorVisual = transform.FindChild("EditorVisual");
        if (editorVisual != null)
        {
            Destroy(editorVisual.gameObject);
        }

        // If the spawner randomly chooses an object to spawn, pick that now.
        if (m_randomObjectsToChooseFrom.Length > 0)
        {
            // The integer Random.Range excludes its upper bound, so every entry can be picked. The
            // pick is made once, so every repeat spawns the same object.
            GameObject chosenObject = m_randomObjectsToChooseFrom[Random.Range(0, m_randomObjectsToChooseFrom.Length)];

            // The random list wins over a directly set object. Having both is only logged.
            if (m_objectToSpawn != null) { Debug.LogError("A Spawner has a random object selection AND and regular object selection!"); }
            m_objectToSpawn = chosenObject;
        }

        // Pre-compute next spawn offsets for inspector info.
        CalculateNextSpawnOffsets();
    }

    void Start()
    {
        // A random list whose picked entry is empty removes the whole spawner. Without a list the
        // spawner only logs and never registers for turns.
        if (m_objectToSpawn == null) {

            // If a spawner from a prefab has no object to spawn, just destroy it
            if (m_randomObjectsToChooseFrom.Length > 0) {
                Destroy(gameObject);
            }
            else {
                Debug.LogError("Cannot create a Spawner without a linked object to spawn!");
            }
            return;
        }

        if (m_autoSpawn) {

            // Initialise the turn spawn count and register to decrement when end turn occurs
            m_triggersLeftUntilSpawn = m_numTurnsToSpawn;

            // Check to see if we should start animating the shadow immediately.
            if (m_triggersLeftUntilSpawn <= 2 && m_numSpawnsRemaining > 0 && m_spawnShadowVisual != null) {
                // A countdown of 2 or less never reaches the "== 2" check after decrementing, e.g.
                // 2 goes straight to 1, so its shadow has to appear now.
                SpawnShadow();
            }

            // This has explicitly been registered to receive events from the local room, otherwise it'll hear all shouts ever.
            // As a prefab, external information is needed to correctly register this to only respond to the spawned object's room
            if (!m_useExternalTrigger) {
                // External-trigger spawners rely on outside calls to the public DecrementCountdown
                // instead.
                GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, DecrementCountdown);
            }
        }

        // Increase expected enemy number by spawn amount
        if (m_objectToSpawn.GetComponent<Character>() != null) {
            // All planned spawns are counted up front, so numberOfEnemies includes units not yet
            // on the board.
            Room.Get().numberOfEnemies += m_numSpawns;
        }
    }

    void OnDestroy()
    {
        // Same condition as the registration in Start, so only a registered listener is removed.
        if (m_autoSpawn && !m_useExternalTrigger) {
            GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, DecrementCountdown);
        }
    }

    /// <summary>
    /// Entry point for external triggers. Unlike the turn-end handler, it ignores m_autoSpawn.
    /// </summary>
    public void DecrementCountdown() { ForceDecrementCountdown(); }

    /// Handler for on turn end; decrement countdown and initialize spawn if time expired.
    private void DecrementCountdown(GameObject source, GameEventArgs args)
    {
        if (!m_autoSpawn) {
            return;
        }

        ForceDecrementCountdown();
    }

    private void ForceDecrementCountdown() {

        // m_numTurnsToSpawn must be at least 1. With 3, turn ends take the count to 2 (shadow), 1,
        // then 0 (spawn and reset to 3). A start of 0 goes to -1 and never spawns.
        --m_triggersLeftUntilSpawn;
        if (m_triggersLeftUntilSpawn == 0)
        {
            SpawnObject();
            --m_numSpawnsRemaining;
            if (m_numSpawnsRemaining <= 0) {
                // A spawn that is still animating in keeps the spawner alive. TransitionSpawner
                // destroys it itself when the transition ends.
                if (!IsSpawnAnimatingIn()) {
                    Destroy(gameObject);
                }
            }
            else {
                // Reinitialise the turn spawner count
                m_triggersLeftUntilSpawn = m_numTurnsToSpawn;
            }

        }
        else if (m_triggersLeftUntilSpawn == 2) {
            SpawnShadow();
        }
    }

    /// Instantiate a shadow which is tweened down onto the spawned object
	private void SpawnShadow()
	{
        // Also returns for manual spawners, including calls from OnSpawnArrive.
        if (!m_autoSpawn || !m_spawnShadowVisual) {
            return;
        }

        // NOTE: spawn shadows are currently colliding with other objects on the tile that are spawned
        //       after them.
        m_spawnShadow = Instantiate(
            m_spawnShadowVisual, 
            transform.position + m_spawnShadowVisual.transform.position + m_spawnPosOffset, 
            m_spawnShadowVisual.transform.localRotation, 
            transform);
	}

    /// Spawn the unit.
    public virtual void SpawnObject()
    {
        // A parentless object is treated as a prefab asset and copied into the Room. A scene
        // object is moved in place unless m_duplicate is set.
        if (m_objectToSpawn.transform.parent == null || m_duplicate)
        {   // Spawn the object as a whole new copy.
            m_spawnedObject = Instantiate(m_objectToSpawn, transform.position + m_spawnPosOffset, m_objectToSpawn.transform.localRotation, Room.Get().transform);
        }
        else {
            // THIS DOESN'T WORK ANYMORE, BECAUSE ALL COLLECTABLE GAMEOBJECTS ARE PREFABS!
            // Spawn the object such that it maintains references in the scene hierarchy.
            m_spawnedObject = m_objectToSpawn;
            OnSpawnLeave();
            m_spawnedObject.transform.position = transform.position + m_spawnPosOffset;
        }
        
        // Make sure the object is active.
        if (!m_spawnedObject.activeSelf) {
            // Scene objects may be waiting inactive to be revealed.
            m_spawnedObject.SetActive(true);
        }

        // Should the spawned object be endowed with any effect?
        if (m_endowWithEffect != null) {
            // The effect prefab's own position is an offset from the spawned object, and parenting
            // makes it follow that object.
            Instantiate(m_endowWithEffect, m_spawnedObject.transform.position + m_endowWithEffect.transform.position, m_endowWithEffect.transform.rotation, m_spawnedObject.transform);
        }
        
        // Spawn the object directly into a held state, until the next time it is revealed.
        ExhaustSpawnedUnit();
        // Immunity is given here and again when SwitchOnCollision runs inside OnSpawnArrive.
        GiveTemporaryImmunity();
        // Also draws the next offset, removes the shadow and re-enables collision.
        OnSpawnArrive();

        // Spawn completed.
        ++m_numberOfSpawnsCompleted;
        // Counts completed spawns against m_numSpawns, separately from m_numSpawnsRemaining.
        if (m_numberOfSpawnsCompleted >= m_numSpawns){
            m_finishedSpawning = true;
        }
    }

    /// Exhausts the newly spawned unit.
    protected void ExhaustSpawnedUnit()
    {
        Character unit = m_spawnedObject.GetComponent<Character>();
        if (unit == null) {
            return;
        }

        unit.Exhaust();
    }

    protected void AddSpawnedUnitToCharacterList() {
        Character unit = m_spawnedObject.GetComponent<Character>();
        if (unit == null) {
            return;
        }
        unit.AddToPlayerList();
    }

    // Handle spawning the leave effect.
    protected void OnSpawnLeave()
    {
        if (m_spawnLeaveVisual != null) {
            Instantiate(m_spawnLeaveVisual, m_spawnedObject.transform.position + m_spawnLeaveVisual.transform.position, m_spawnLeaveVisual.transform.rotation, Room.Get().transform);
        }
    }

    // Handle spawning the arrive effect.
    protected void OnSpawnArrive()
    {
        if (m_spawnArriveVisual != null) {
			Instantiate(m_spawnArriveVisual, m_spawnedObject.transform.position + m_spawnArriveVisual.transform.position, m_spawnArriveVisual.transform.rotation, Room.Get().transform);
        }

        if (m_spawnArriveAudio != null) {
            AudioManager.PlaySound(m_spawnArriveAudio);
        }

		// Remove the shadow.
        if (m_spawnShadow != null)
        {
            Destroy(m_spawnShadow);
        }

        // Pre-compute offsets for next spawn.
        CalculateNextSpawnOffsets();

        // Check to see if we should start animating the next shadow immediately.
        if (m_numTurnsToSpawn <= 2 && m_numSpawnsRemaining > 0) {
            // Called from SpawnObject before the countdown lowers m_numSpawnsRemaining, so that
            // count still includes the spawn in progress. The 2-or-less rule matches Start.
            SpawnShadow();
        }

        SwitchOnCollision();
    }

    protected virtual void OnValidate() {

        Transform labelTrans = transform.FindChild("EditorVisual/Texture/Label");
        if (labelTrans != null) {
            TextMesh textMesh = labelTrans.GetComponent<TextMesh>();
            if (textMesh != null) {
                
                string toDisplay = m_numTurnsToSpawn.ToString();
                // E.g. 2 turns with 3 spawns remaining shows "2(3)". A single spawn shows just
                // "2".
                if (m_numSpawnsRemaining > 1) {
                    toDisplay += "(" + m_numSpawnsRemaining + ")";
                }

                textMesh.text = toDisplay;
            }
        }
    }

    /// <summary>
    /// The base spawner places objects at once. Overrides report a running transition so the
    /// spawner is not destroyed mid-animation.
    /// </summary>
    public virtual bool IsSpawnAnimatingIn() {
        return false;
    }

    // Whether this spawner is currently blocking game over.
    public bool IsBlockingGameOver() {
        // Stays false for spawners with m_blocksGameOver off, even before they finish.
        return !m_finishedSpawning && m_blocksGameOver;
    }

    // Artificially give the object a temporary immunity.
    public void GiveTemporaryImmunity() {
        HealthComponent health = m_spawnedObject.GetComponent<HealthComponent>();
        if (health != null) {
            health.GiveTemporaryImmunity();
        }
    }

    // Return an offset where hObjMax and hObjMin are halfOffsets for both axes.
    public static Vector3 GetRandomOffset(Vector2 randomVals, bool alignToGrid) {
        // Axes at or below 0 stay 0. For (1.5, 0) with grid alignment, x is drawn from -1.5 to 1.5
        // and floored to between -2 and 1, while y stays 0.
        Vector3 randomVals3 = Vector3.zero;
        if (randomVals.x > 0) {
            float randX = Random.Range(-randomVals.x, randomVals.x);
            if (alignToGrid) { 
                randX = Mathf.FloorToInt(randX);
            }
            randomVals3.x = randX;
        }
        if (randomVals.y > 0) {
            float randY = Random.Range(-randomVals.y, randomVals.y);
            if (alignToGrid) { 
                randY = Mathf.FloorToInt(randY);
            }
            randomVals3.y = randY;
        }
        return randomVals3;
    }

    // The offset from transform to spawn from is a public variable angered by this convenience routine.
    protected virtual void CalculateNextSpawnOffsets() {
        m_spawnPosOffset = GetRandomOffset(m_randomOffset, m_alignOffSetToGrid);
    }

    // Turn off a spawned entity's collision detection, avoiding it being trampled
    //   just as it's trying to start moving.
    protected void SwitchOffCollision()
    {
        // Null until something has been spawned.
        if (m_spawnedObject == null) {
            return;
        }

        Collider2D collider = m_spawnedObject.GetComponent<Collider2D>();
        if (collider != null) {
            collider.enabled = false;
        }
    }

    // Turn on a spawned entity's collision detection.
    protected void SwitchOnCollision()
    {
        if (m_spawnedObject == null) {
            return;
        }

        // A positive z is treated as an unfinished transition. The error is logged and z is
        // flattened to 0.
        if (m_spawnedObject.transform.position.z > 0)
        {
            Debug.LogError("TransitionSpawner has ended prematurely.");
            m_spawnedObject.transform.position = new Vector3(m_spawnedObject.transform.position.x, m_spawnedObject.transform.position.y, 0);
        }

        Collider2D collider = m_spawnedObject.GetComponent<Collider2D>();
        if (collider != null) {
            collider.enabled = true;
        }

        // Collision coming back on restarts the immunity, so an object arriving after a transition
        // is also protected.
        GiveTemporaryImmunity();
    }
}
