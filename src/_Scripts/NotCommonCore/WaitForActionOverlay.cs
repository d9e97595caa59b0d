/*
 * Provides one globally reachable wait overlay. Once shown, it counts time and reveals its
 * ErrorMessage child after m_timeout seconds. m_elapsedTime doubles as the state: -1 means idle
 * and any other value is the running timer. The static Show and Hide helpers do nothing when no
 * instance exists.
 */
using UnityEngine;
using UnityEngine.UI; 

public class WaitForActionOverlay : MonoBehaviour {
	public	float m_timeout;
	float m_elapsedTime = -1.0f;
	GameObject m_errorDisplay;
	Button m_okButton;
	static WaitForActionOverlay s_instance;

	/// <summary>
	/// The instance registers itself at construction, so Get works before Start runs. OnDestroy
	/// clears it again.
	/// </summary>
	public WaitForActionOverlay()
	{
		s_instance = this;
	}

	public static WaitForActionOverlay Get()
	{
		return s_instance;
	}

    public Button okButton
    {
        get
        {
            return m_okButton;
        }
    }

	// Use this for initialization
    void Start()
    {
        Transform errorMessageTransform = transform.Find("ErrorMessage");
        if (errorMessageTransform == null)
        {
            Debug.LogError("Failed to setup WaitForActionOverlay because child anmes ErrorMessage can't be found");
            // Destroying the overlay here also clears s_instance through OnDestroy.
            Destroy(gameObject);
            return;
        }
        m_errorDisplay = errorMessageTransform.gameObject;
        m_okButton = m_errorDisplay.GetComponent<Button>();
    }

	public void OnDestroy()
	{
		s_instance = null;
	}

	public static void ShowIfAvailable()
	{
		if(s_instance != null)
		{
			s_instance.ShowWaitOverlay();
		}
	}
	public static void HideIfAvailable()
	{
		if( s_instance != null )
		{
			s_instance.HideWaitOverlay();
		}
	}

	public void ShowWaitOverlay()
	{
		m_elapsedTime = 0.0f;
		if( m_errorDisplay != null )
			m_errorDisplay.SetActive( false );
		gameObject.SetActive( true );
	}
	public void HideWaitOverlay()
	{
		gameObject.SetActive( false );
		m_elapsedTime = -1.0f;
	}

	// Update is called once per frame
	void Update ()
	{
		// An exact comparison works because -1 is only ever assigned, never computed.
		if( m_elapsedTime == -1.0f )
			return;
		m_elapsedTime += Time.deltaTime;
		if( m_elapsedTime >= m_timeout )
		{
			// After the timeout the error appears and the timer stops until the next
			// ShowWaitOverlay.
			m_errorDisplay.SetActive( true );
			m_elapsedTime = -1.0f;
		}
	}

}
