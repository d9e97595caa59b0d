using UnityEngine;
using TMPro;

/**
 * 
 * This class is an alternative implementation to the CombatText class to fix a lot of issues:
 * - Using Unity's easing functions causes static memory to be created allocated, causing GC spikes (part of this class embrace inlining these functions to avoid the problem)
 * - CombatTexts can overlap
 * - CombatTexts can block line of sight sometimes
 * - Does not handle big damages that well
 * 
 */ 
public class CombatTextAdditive : MonoBehaviour {
	public string m_damageRichText = "<c=Damage>";
	public string m_healRichText = "<c=Heal>";
	public Color m_damageOutlineColor = Color.white;
	public Color m_healOutlineColor = Color.white;
	public Color m_healFillColor = Color.white;
	public Color m_neutralOutlineColour = Color.white;
	public Color m_neutralFillColour = Color.white;
	public EasingFunctions.EasingMethod m_tweenEasingMethod;
	public GameObject m_parentCharacter;
	public bool m_isHealing;
	public float m_tweenTime;
	public float m_settleTime;
	public float m_waitForFadeTime;
	public float m_fadeOutTime;
	public float m_globalFadeOutTime;
	private static Vector3 MAX_SCALE = new Vector3(1.5f, 1.5f, 1.5f);
	private float m_globalFadeOutTimeElapsed = 0f;
	private TextMeshPro m_textMesh;
	private Renderer m_renderer;
	private MaterialPropertyBlock m_materialProperty;

	// Game related stuff
	private bool m_lethalDamage;

	// Animation related stuff
	private bool m_isAnimating;
	private Vector3 m_currentTargetScale;
	private Vector3 m_currentScale;
	private Vector3 m_startScale;
	private Vector3 m_startTargetScale;
	private int m_startDamage;
	private int m_targetDamage;
	private int m_currentDamage;
	private float m_timeElapsed;
	private float m_animationTime;
	private EasingFunctions.EasingFunction m_tweenFunction;

	// Flags for how this instance of the class will behave
	private bool m_fadingOut;
	private bool m_tweenText;
	private bool m_waitAnimation;
	private bool m_queueFadeOut;
	private bool m_isNeutral;

	// Needed to avoid memory allocations due to easing method hack
	void Awake()
	{
		m_tweenFunction = EasingFunctions.Create(m_tweenEasingMethod);
		
		m_textMesh = GetComponent<TextMeshPro>();
		m_renderer = GetComponent<Renderer>();
		m_materialProperty = new MaterialPropertyBlock();


		// Apparently doing private statics with default values make a shitton of Garbage Collection (GC) spikes...
		// ... So, to make this thing work, I've had to make a pretty ugly hack
		// Keep in mind that this same code is used for both player combat text
		// As well as enemy combat text...

		// Keep in mind that the combat text might spawn as a child of a gameobject that is
		// too small for this combat text to look natural or even readable....
		// ... So, the reason for this bizarre chunk of code:
		Vector3 parentScale = transform.parent.localScale;

		// Changing the scale of a gameobject with a big scale for a scale that is smaller than
		// the regular stuff I usually work with causes the object to loose all of its scale... :/
		// So, in this horrible hack, what I do is to check if the parent has a too-big scale, and
		// then change our own parents scale. It will have the affect of making I look regular again :)
		if (parentScale.sqrMagnitude > MAX_SCALE.sqrMagnitude)
		{
			// The check compares whole-vector lengths, so one large axis can trigger it. Example:
			// parent (3,3,3) gives local scale (0.5,0.5,0.5), so the world scale is 1.5 on every
			// axis.
			float scaleXRatio = MAX_SCALE.x/parentScale.x;
			float scaleYRatio = MAX_SCALE.y/parentScale.y;
			float scaleZRatio = MAX_SCALE.z/parentScale.z;

			m_startScale = new Vector3(scaleXRatio, scaleYRatio, scaleZRatio);
			transform.localScale = m_startScale;
		}
		else // Just use the regular default scale
		{
			m_startScale = transform.localScale;
		}

		// For some odd reason, I still had some problems even after the last block of code. The combat
		// text knows offset itself from the center of the gameobject... So I had to solve this problem with this
		// ugly ass hack:
		float zOffset = -0.8f*m_startScale.z;

		// Okay, now the offset is less hardcoded... But still pretty ugly :/
		InfoNode node = transform.parent.gameObject.GetComponentInChildren<InfoNode>();
		if (node != null)
		{
			zOffset += node.transform.localPosition.z;
		}

		transform.localPosition = new Vector3(0, 0, zOffset);

		// The pop size reached during a damage tween is 1.3 times the resting scale. Settling
		// shrinks back to m_startScale.
		m_startTargetScale = new Vector3(1.3f*m_startScale.x, 1.3f*m_startScale.y, 1.3f*m_startScale.z);

		m_startDamage = 0;
		m_targetDamage = 0;
	}

	// Used to get initialized and choose between a neutral combat text or player/enemy one
	public GameObject parentCharacter
	{
		set
		{
			m_parentCharacter = value;
			// A parent without a Character makes this text neutral. The setter never sets
			// m_isNeutral back to false.
			if (m_parentCharacter.GetComponent<Character>() == null)
			{
				m_isNeutral = true;
			}
		}
		get
		{
			return m_parentCharacter;
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Handling certain global events
		m_globalFadeOutTimeElapsed += Time.unscaledDeltaTime;

		if (m_textMesh != null)
		{
			m_renderer.GetPropertyBlock(m_materialProperty);
			if (m_isNeutral)
			{
				m_materialProperty.SetColor("_OutlineColor", m_neutralOutlineColour);
			}
			else if (m_currentDamage <= 0)
			{
				m_materialProperty.SetColor("_OutlineColor", m_damageOutlineColor);
			}
			else
			{
				m_materialProperty.SetColor("_OutlineColor", m_healOutlineColor);
			}

			m_renderer.SetPropertyBlock(m_materialProperty);
		}


		// Handling queuing (avoid teleporting UIs)
		if (!m_fadingOut && m_queueFadeOut && !m_isAnimating)
		{
			StartFadeOut();
		}

		// There are some bugs where the BACKSPACE also kills things
		// So, to avoid leaving combat texts floating around, we make
		// them self-destruct after X seconds
		if (m_globalFadeOutTimeElapsed > m_globalFadeOutTime && !m_isAnimating)
		{
			StartFadeOut();
		}

		// Handling animation
		if (!m_isAnimating)
		{
			return;
		}

		Animate();
	}

	void OnDestroy()
	{
		// Removes both listeners added in IncreaseDamageCombatText, so the broadcaster does not
		// call back into a destroyed object.
		GameEventBroadcaster.StopListening(GameEventTrigger.OnPucksStopped, QueueFadeOut);
		GameEventBroadcaster.StopListening(GameEventTrigger.OnTurnEnd, QueueFadeOut);
	}

	// Utility function used to deallocated this object
	public void SelfDestruct()
	{
		Destroy(gameObject);
	}

	// Start a new damage animation
	public void IncreaseDamageCombatText(int amount, bool lethalDamage = false)
	{
		// Don't need to worry abotu taking timeScale changes
		m_timeElapsed = 0f;
		m_animationTime = m_tweenTime;

		// Reset queue
		m_queueFadeOut = false;

		// Update scales - NOT instantaneous
		m_currentScale = transform.localScale;
		m_currentTargetScale = m_startTargetScale;

		// Update damage - NOT instantaneous
		m_startDamage = m_currentDamage;
		// Amounts accumulate, and the tween starts from the value currently shown. Example:
		// showing -30 and adding -20 tweens from -30 to -50.
		m_targetDamage += amount;

		// No fade, no settle
		m_tweenText = true;
		m_fadingOut = false;
		m_waitAnimation = false;

		// For tutorial
		GameEventBroadcaster.StartListening(GameEventTrigger.OnPucksStopped, QueueFadeOut);
		GameEventBroadcaster.StartListening(GameEventTrigger.OnTurnEnd, QueueFadeOut);
		m_globalFadeOutTimeElapsed = 0f;

		m_lethalDamage = lethalDamage;
		m_isAnimating = true;
	}

	// Start the transition to the settled state
	public void SettleCombatText()
	{
		// Do NOT interrupt the process of queueing
		if (m_fadingOut) { return; }

		// After the tween is done... Don't need to worry abotu taking timeScale changes
		m_timeElapsed = 0f;
		m_animationTime = m_settleTime;

		// Just fade back to the last damage/heal
		m_tweenText = false;

		// Update scales - NOT instantaneous
		m_currentScale = transform.localScale;
		m_currentTargetScale = m_startScale;

		m_isAnimating = true;
	}

	// Start making the combat text go sailing up
	public void StartFadeOut()
	{
		// The fade-out sequence is about to hit... Don't need to continue queueing
		m_fadingOut = true;

		// The fade-out sequence is made out by:
		// 1) Waiting a bit
		// 2) Fading out
		m_timeElapsed = 0f;
		m_animationTime = m_waitForFadeTime;

		// Don't tween health - we're about to disappear
		m_tweenText = false;

		// Update scales - NOT instantaneous
		m_currentScale = transform.localScale;
		// The text shrinks to nothing over m_fadeOutTime, after the wait phase.
		m_currentTargetScale = new Vector3(0f, 0f, 0f);

		m_isAnimating = true;
		m_waitAnimation = true;
	}

	// Begin fade out after all interrups
	public void QueueFadeOut(GameObject sender, GameEventArgs args)
	{
		m_queueFadeOut = true;
	}

	private void Animate()
	{
		// Don't need to worry about taking timeScale changes...
		m_timeElapsed += Time.unscaledDeltaTime;

		// Handle waiting to allow easings to properly occur
		if (m_waitAnimation)
		{
			// The wait phase changes nothing on screen. When it ends, the timer restarts with the
			// fade duration.
			if (m_timeElapsed > m_animationTime)
			{
				m_timeElapsed = 0f;
				m_animationTime = m_fadeOutTime;
				m_waitAnimation = false;
			}
			return;
		}
		// On the last frame the eased value is replaced by exactly 1, so targets are hit
		// precisely.
		float t = m_tweenFunction.Out(m_timeElapsed/m_animationTime);

		// Check if we're done - need to increment animationTime
		// or something to avoid getting onto this lower than zero
		if (m_timeElapsed >= m_animationTime)
		{
			t = 1f;
			m_isAnimating = false;
		}

		if (m_tweenText)
		{
			// FloorToInt rounds toward negative infinity, so a damage value lerped to -12.3 shows
			// as 13.
			m_currentDamage = Mathf.FloorToInt(Mathf.Lerp(m_startDamage, m_targetDamage, t));
			if (m_isNeutral)
			{
				// The sign is dropped because colour and prefix already say damage or heal.
				m_textMesh.text = Mathf.Abs(m_currentDamage).ToString("n0");
				m_textMesh.color = m_neutralFillColour;
			}
			else if (m_currentDamage <= 0)
			{
				m_textMesh.text = m_damageRichText + Mathf.Abs(m_currentDamage).ToString("n0");
			}
			else
			{
				m_textMesh.text = m_healRichText + Mathf.Abs(m_currentDamage).ToString("n0");
				m_textMesh.color = m_healFillColor;
			}
		}
		transform.localScale = Vector3.Lerp(m_currentScale, m_currentTargetScale, t); ;
		
		if (m_timeElapsed >= m_animationTime)
		{
			if (m_fadingOut)
			{
				Destroy(gameObject);
			}
			else if (m_tweenText)
			{
				// When a damage tween ends, a lethal hit fades out directly and any other hit
				// settles. When a settle ends, animation just stops.
				if (m_lethalDamage)
				{
					StartFadeOut();
				}
				else
				{
					SettleCombatText();
				}
			}
			else
			{
				m_isAnimating = false;
			}
		}
	}
}
