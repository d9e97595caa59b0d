/*
 * Rewards the owning character for killing an enemy. Each qualifying OnKillEnemy call spawns
 * particles drawn toward this object, fires the bonus UnityEvent, unexhausts the character and
 * counts one use. The count is capped by m_maxBloodlusts and can be reset on every OnStartTurn
 * broadcast. When m_applyToOwnFlickOnly is set, OnFlick and OnStopMoving from the owner's
 * responder mark the window in which kills count.
 */
using UnityEngine;
using UnityEngine.Events;

public class BloodlustAbility : MonoBehaviour 
{
    public GameObject m_visualEffectPrefab;
    public bool m_resetOnStartTurn = false;
    
    [Tooltip("-1 means unlimited")]
    public int m_maxBloodlusts = 1;

    public UnityEvent m_bonusEffect;

    public bool m_applyToOwnFlickOnly = true;

    private Character m_abilityCharacter;
    private GameEventResponder m_responder;

    private int m_numBloodlusts = 0;
    private bool m_isFlicked = false;

    // Use this for initialization
    void Start()
    {
        // The subscriptions below are added under the same flags that OnDestroy checks when
        // removing them.
        Utility.GetRequiredComponent<Character>(this.transform.parent.gameObject, ref m_abilityCharacter);
        Utility.GetRequiredComponent<GameEventResponder>(m_abilityCharacter.gameObject, ref m_responder);

        if (m_applyToOwnFlickOnly)
        {
            // Need to see if this was flicked..
            m_responder.StartListening(GameEventTrigger.OnFlick, OnFlick);
            m_responder.StartListening(GameEventTrigger.OnStopMoving, OnStopMoving);

        }

        if (m_resetOnStartTurn)
        {
            GameEventBroadcaster.StartListening(GameEventTrigger.OnStartTurn, OnStartTurn);
        }

    }
    private void OnDestroy()
    {
        if (m_applyToOwnFlickOnly && m_responder != null)
        {
            m_responder.StopListening(GameEventTrigger.OnFlick, OnFlick);
            m_responder.StopListening(GameEventTrigger.OnStopMoving, OnStopMoving);
        }

        if (m_resetOnStartTurn)
        {
            GameEventBroadcaster.StopListening(GameEventTrigger.OnStartTurn, OnStartTurn);
        }
    }

    public void OnStartTurn(GameObject source, GameEventArgs args)
    {
        m_numBloodlusts = 0;
    }
	
    private void OnFlick(GameObject source, GameEventArgs args)
    {
        m_isFlicked = true;
    }

    private void OnStopMoving(GameObject source, GameEventArgs args)
    {
        m_isFlicked = false;
    }
    public void OnKillEnemy(GameObject source, GameEventArgs args)
    {
        // A negative maximum disables the cap. With the default of 1, the first kill raises the
        // count to 1, and every later kill returns here until OnStartTurn resets the count to 0.
        if (m_maxBloodlusts >= 0 
            && m_numBloodlusts >= m_maxBloodlusts)
        {
            return ;
        }

        // Kills outside the window between the owner's OnFlick and OnStopMoving are ignored.
        if (m_applyToOwnFlickOnly && !m_isFlicked) 
        {
            return;
        }


        GameObject target = null;

        // The killed object is read from the args under the key target and is used as the particle
        // spawn point.
        args.GetValue("target", ref target);
        // Do Fancy things
        if (m_visualEffectPrefab != null)
        {
            // The prefab's own position is an offset from the target, and the particles are
            // parented to the room rather than to the target.
            GameObject spawnedParticles = GameObject.Instantiate(m_visualEffectPrefab,
                target.transform.position + m_visualEffectPrefab.transform.position,
                m_visualEffectPrefab.transform.rotation,
                Room.Get().transform);
            ParticleAttractor attractor = spawnedParticles.GetComponent<ParticleAttractor>();
            attractor.SetTarget(this.gameObject);
        }

        if (m_bonusEffect != null)
        {
            m_bonusEffect.Invoke();
        }

        // Runs only when Start found both the character and its responder.
        if (m_abilityCharacter != null && m_responder != null)
        {
            m_abilityCharacter.Unexhaust(m_responder, GameEventTrigger.OnStopMoving);
        }

        // Add the Bloodlust
        m_numBloodlusts++;
    }
}
