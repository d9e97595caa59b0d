using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Events;


//A Character represents a combattant for a player, this can be a spawnable entity such as a hero or an enemy etc
public class Character : MonoBehaviour
{
    //The owner determines who this character belongs to and thus can move
    public Player m_owner;

    [Header("Visual Effects - default auto applied from target if left blank")]    //  Headers are a way of bunching fields in the inspector and adding a nice name. A bit pedantic, but they look nice.

    public MeshRenderer m_exhaustTargetMesh;      //  The mesh to change when "exhausted". Allows characters to grey out, go red, or whatever else happens when a character has completed an action this turn.
    public Material m_defaultMaterial;      //  The default (unexhausted) material. Auto-assigned on component start to the first mesh material found, if left blank. 
    public Material m_exhaustedMaterial;        //  The "greyout" material to be applied when "Exhaust" is called.
    public GameObject m_unexhaustVisualPrefab;  //  Visual effects to appear when a character ISN'T exhausted.
    public GameObject m_readyToFlickVisualPrefab;   //  "Yellow Exclamation Mark" effect fired from Start that means a character is ready to flick.
    private GameObject m_readyToFlickVisual;//  A reference to the most recent visual effect spawned for m_readyToflickVisualPrefab

    /// <summary>
    /// m_isExhausted changes at once in Exhaust and Unexhaust. The pending flags cover the gap
    /// until ApplyExhaust or ApplyUnexhaust runs, and those re-check m_isExhausted.
    /// </summary>
    private bool    m_isExhausted;      //  If a character is Exhausted, it means they have already acted this turn.
    private bool    m_exhaustPending;   //  True while the exhaust is waiting to be applied
    private bool    m_unexhaustPending; //  True while the unexhaust is waiting to be applied

    private HealthComponent m_healthComponent = null;
    private MovementComponent m_movementComponent = null;   //  Set on start 
    private FaceMoveDirection m_faceMoveDirectionComponent = null;  //  Set on start - use to turn the character towards the direction they're moving.
    private GameEventResponder m_responder = null;  //  Let's other components listen to (or "Respond To") Events on this character, see exhaust method. 
   

    //  References to head and weapon nodes, which mark the spawn points of textboxes or sfx. 
    private HeadNode m_headNode = null;
    private WeaponNode[] m_weaponNodes = null;  

    private bool m_isInPlay = true; // Default to being on-screen - relates to RemoveFromPlay/ReturnToPlay.

    //Scalar methods determine whether a stat buff is applied with an equation or one of a series of predetermined values
    public enum    ScalarMethod
    {
        None,
        Formula,
        Table
    }

    public Player owner     //  bog-standard C# solution to allowing a private variable to be read without being publically writeable
    {
        get { return m_owner; }
        set { m_owner = value; }
    }

    /// <summary>
    /// A character with a queued flick counts as not exhausted, and a dead one always counts as
    /// exhausted, whatever m_isExhausted holds.
    /// </summary>
    public bool isExhausted //  Returns true if exhausted and not queued in a flick, or if dead.
    {
        get { return (m_isExhausted && !HasQueuedFlickAction()) || IsDead(); }  
    }

    public bool exhaustPending
    {
        get { return m_exhaustPending; }
    }

    public bool unexhaustPending
    {
        get { return m_unexhaustPending; }
    }
    
    // Use this for initialization
    void Start()
    {
        // Runs first so the owner is set before the current-player check below.
        AddToPlayerList();  //  Decide whether this character belongs to the human or the enemy player and add them to the relevant list.
        
        if (m_defaultMaterial == null && m_exhaustTargetMesh != null)
        {   
            m_defaultMaterial = m_exhaustTargetMesh.material;   //  If a target material is not assigned in the inspector, assume the default material is the first of the mesh. This can confuse your project team mates if multi-material meshes are in heavy use. 
        }
        
        //Cache components
        m_healthComponent =  GetComponent<HealthComponent>();
        // Until Start has cached these and m_healthComponent, IsDead reports false and
        // IsStationary reports true.
        m_movementComponent = GetComponent<MovementComponent>();
        m_faceMoveDirectionComponent = GetComponent<FaceMoveDirection>();
        
        //Adds a visual marker if this is the current player
        if (m_owner == Game.Get().currentPlayer
            && m_readyToFlickVisualPrefab != null
            && !m_isExhausted)
        {
            // The marker is skipped when StartExhausted was called before Start. The prefab's own
            // position acts as an offset from the character, and its rotation is used as it is.
            m_readyToFlickVisual = Instantiate(m_readyToFlickVisualPrefab,transform.position+m_readyToFlickVisualPrefab.transform.position
                                             , m_readyToFlickVisualPrefab.transform.rotation
                                             , transform);
        }

        Utility.GetRequiredComponentInChilden(gameObject, ref m_headNode, "An gameObject with attached HeadNode positioned in the centre of the character's head or equivalent protrusion");   //  1 instance of HeadNode per character, should be attached to a seaprate empty for "Centre of the Characters Head".
        m_weaponNodes = gameObject.GetComponentsInChildren<WeaponNode>();

        // This only logs; the character still runs, and GetFirstWeaponNode returns null.
        if (m_weaponNodes.Length == 0)  //  If the character has no attached nodes, which really should have at least one, inform user they forgot to do that in the prefab.
        {
            Debug.LogError("Chracters need at least one gameObject with a WeaponNode positioned in the centre of the character's weapon - or body if it does not attack");
        }
        Utility.GetRequiredComponent(gameObject, ref m_responder, string.Empty);    //  Get responder, used to trigger exhaust and unexhaust events. 
    }

    void OnDestroy()
    {
        if (m_owner != null)
        {
            m_owner.RemoveCharacter(this);
        }
    }

    /// <summary>
    /// An owner set in the inspector is kept. Otherwise Enemy wins over Hero because it is assigned
    /// last, and with neither component m_owner is still null when AddCharacter is called.
    /// </summary>
    public void AddToPlayerList()
    {   //  Confirms their class by cross-referencing their Component list. Adds themselves to the relevant list, either hero or enemy. 
        if (m_owner == null)
        {
            if (GetComponent<Hero>() != null)
            {
                m_owner = Game.Get().humanPlayer;
            }
            
            if (GetComponent<Enemy>() != null)
            {
                m_owner = Game.Get().enemyPlayer;
            }
        }
        
        m_owner.AddCharacter(this);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public List<Character> GetAllAllies()
    {   //Useful to know for AoE moves.
        return m_owner.characters;
    }

    public bool IsAllied(GameObject target)
    {   //Determines the owner of the target and whether or not if they're the same as us.
        if (target == null)
        {
            return false;
        }

        Character c = target.GetComponent<Character>();

        if (c == null)
        {
            // Objects without a Character are judged by the creator of their Spawnable. With
            // neither component the result is false.
            return IsAllied(target.GetComponent<Spawnable>()); 
        }

        return IsAllied(c);
    }

    public bool IsAllied(Character target)
    {   //Determines the owner of the target and whether or not if they're the same as us.
        if (target == null)
        {
            return false;
        }

        return IsAllied(target.m_owner);
    }
    
    public bool IsAllied(Spawnable spawnable)
    {   //Determines the owner of the target and whether or not if they're the same as us.
        if (spawnable == null)
        {
            return false;
        }

        return IsAllied(spawnable.GetCreator());
    }
    
    public bool IsAllied(Player player)
    {   //Determines the owner of the target and whether or not if they're the same as us.
        // This is a plain reference compare, so a character with no owner counts as allied with a
        // null player.
        return (m_owner == player);
    }

    public bool IsDead()
    {   //Determines if health component shows as dead
        if (m_healthComponent == null)
        {
            return false;
        }
        
        return m_healthComponent.IsDead();
    }

    public bool IsStationary()
    {  
        //Characters without a movement component are always stationary
        if (m_movementComponent == null)
        {
            return true;
        }

        return m_movementComponent.IsStationary();
    }

    //returns true if the object is still in scope
    public bool IsInPlay()
    {
        // A dead character counts as out of play even if it was never removed.
        return (!IsDead() && m_isInPlay);
    }

    //Exhausts the character, either instantly or upon succesful resolution of the actionFinishedListener, using 2nd arg "GameEventTrigger" to determine what action to listen for. 
    public void Exhaust(GameEventResponder actionFinishedResponder, GameEventTrigger applyTrigger)
    {   
        // Returns before any flag or listener is set, so a second call before Unexhaust adds no
        // second listener.
        if (m_isExhausted)
        {
            //If already exhausted there is nothing to do here.
            return;
        }
        m_exhaustPending = true;

        //Do some main logic straight away, characters can still flick while exhausted so if for example we exhaust a character using Hookshot we still want them to be flickable afterwards
        m_isExhausted = true;
        
        //Lose needing to flick visual
        if (m_readyToFlickVisual != null)
        {
            Destroy(m_readyToFlickVisual);
            m_readyToFlickVisual = null;
        }

        // With no responder the exhaust applies at once. Otherwise ApplyExhaust waits for
        // applyTrigger on that responder.
        if (actionFinishedResponder == null)
        {
            ApplyExhaust();
            return;
        }

        actionFinishedResponder.StartListening(applyTrigger, ApplyExhaust);
    }

    //Exhausts the character instantly.
    public void Exhaust()
    {
        Exhaust(null,GameEventTrigger.None);            //  Method above, with null inputs.     
    }

    //Does the actual exhausting of a char, after the MoveAnimation ends, does nothing if character isn't exhausted still.
    public void ApplyExhaust(GameObject sender = null, GameEventArgs eventArgs = null)
    {   //Does the actual exhausting of a char, after the MoveAnimation ends, does nothing if character isn't exhausted still.

        m_exhaustPending = false;
        
        //Handle removing event listener if we used one
        if (sender != null)
        {
            GameEventResponder responder = sender.GetComponent<GameEventResponder>();
            // Unsubscribing relies on the sender holding a GameEventResponder whose
            // currentEventTrigger is the trigger given to StartListening. A null sender leaves any
            // listener in place.
            responder.StopListening(responder.currentEventTrigger, ApplyExhaust);
        }

        //No resolution/exhaust needed
        if (!m_isExhausted)
        {
            // Unexhaust ran before the trigger fired, so only the pending flag is cleared.
            return;
        }

        //Handle exhaust behaviour
        if (m_exhaustedMaterial != null && m_exhaustTargetMesh != null)
        {   
            m_exhaustTargetMesh.material = m_exhaustedMaterial;
        }
        
        if (m_responder != null)
        {
            m_responder.TriggerEvent(GameEventTrigger.OnExhaust,gameObject);
        }

        // Comes after OnExhaust so responders act before RegisterCheckForEndOfTurn is called.
        Game.Get().RegisterCheckForEndOfTurn();
    }

    public void Unexhaust(GameEventResponder actionFinishedResponder, GameEventTrigger applyTrigger)
    {   //Unexhausts the character (e.g when their turn is a go), either instantly or upon succesful resolution of the actionFinishedListener, using 2nd arg "GameEventTrigger".
        if (!m_isExhausted)
        {
            return;
        }
        
        m_unexhaustPending = true;

        //Do some main logic straight away
        m_isExhausted = false;

        //Return subsequent to full unexhaust
        if (m_owner == Game.Get().humanPlayer)
        {
            // Facing and sound happen at once, and only for the human player's characters, not
            // when the deferred part applies.
            if (m_faceMoveDirectionComponent != null)
            {
                m_faceMoveDirectionComponent.ReturnToFront();
            }
            
            AudioManager.PlaySound("unexhaust");
        }

        if (actionFinishedResponder == null)
        {
            ApplyUnexhaust();
            return;
        }

        actionFinishedResponder.StartListening(applyTrigger, ApplyUnexhaust);
    }

    public void Unexhaust()
    {   //Unexhausts the character instantly.
        Unexhaust(null, GameEventTrigger.None);
    }

    public void ApplyUnexhaust(GameObject sender = null, GameEventArgs eventArgs = null)
    {   //Does the actual unexhausting of a char, does nothing if character is exhausted again.
        m_unexhaustPending = false;
        
        //Handle removing event listener if we used one
        if (sender!=null)
        {
            GameEventResponder responder = sender.GetComponent<GameEventResponder>();
            responder.StopListening(responder.currentEventTrigger,ApplyUnexhaust);
        }

        // Exhaust ran again before the trigger fired, so the visuals are left as they are.
        if (m_isExhausted)
        {
            return;
        }
        
        if (m_defaultMaterial != null && m_exhaustTargetMesh != null)
        {  
            m_exhaustTargetMesh.material = m_defaultMaterial;
        }
        

        if (m_unexhaustVisualPrefab != null)
        {
            Instantiate(m_unexhaustVisualPrefab, transform.position + m_unexhaustVisualPrefab.transform.position
                        , m_unexhaustVisualPrefab.transform.rotation
                        , transform);
        }

        if (m_readyToFlickVisualPrefab != null)
        {
            // Unlike Start, this spawns the marker whatever the owner.
            m_readyToFlickVisual = Instantiate(m_readyToFlickVisualPrefab, transform.position+m_readyToFlickVisualPrefab.transform.position
                                              , m_readyToFlickVisualPrefab.transform.rotation, transform);

        }

        if (m_responder != null)
        {
            m_responder.TriggerEvent(GameEventTrigger.OnUnexhaust,gameObject);
        }
    }
    
    /// <summary>
    /// Sets the state only: no material swap, no OnExhaust event and no end-of-turn check. Called
    /// before Start, it also suppresses the ready-to-flick marker.
    /// </summary>
    public void StartExhausted()
    {   
        m_exhaustPending = false;
        m_isExhausted = true;
        
    }
    
    public void HideBase()
    {
        if (m_exhaustTargetMesh != null)
        {
            m_exhaustTargetMesh.enabled = false;
        }
    }

    public void ShowBase()
    {
        if (m_exhaustTargetMesh != null)
        {
            m_exhaustTargetMesh.enabled = true;
        }
    }

    /// <summary>
    /// Only the first Collider2D on this object is toggled. The m_isInPlay guard makes repeated
    /// calls do nothing.
    /// </summary>
    public void RemoveFromPlay()
    {
        if (!m_isInPlay) return;
        {
            Collider2D collider2D = GetComponent<Collider2D>();

            if (collider2D != null)
            {
                collider2D.enabled = false;
            }

            m_isInPlay = false;
        }
    }

    public void ReturnToPlay()
    {
        if (m_isInPlay) return;
        
        Collider2D collider2D = GetComponent<Collider2D>();

        if (collider2D != null)
        {
            collider2D.enabled = true;
        }

        m_isInPlay = true;
    }
    
    public WeaponNode GetFirstWeaponNode()
    {
        if (m_weaponNodes == null || m_weaponNodes.Length == 0)
        {

            return null;
        }
        
        return m_weaponNodes[0]; 
    }
    
    /// <summary>
    /// This is null until Start has run.
    /// </summary>
    public WeaponNode[] GetAllWeaponNodes()
    {   
        return m_weaponNodes;
    }

    public HeadNode GetHeadNode()
    {
        return m_headNode;
    }
    
    public bool HasQueuedFlickAction()
    {   // Used to classify if character queued in a flick or if they are actually "exhausted"(non-queued)
        // Looks the component up on every call, including each read of isExhausted.
        FlickController flicker = GetComponent<FlickController>();
        return (flicker != null && flicker.HasQueuedFlickAction());
    }
}
