/*
 * Fades the Image on this object from full to zero alpha over a given number of seconds of
 * unscaled time. It can optionally be started by the hero death event, for half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class FlashFade : MonoBehaviour
{
	public bool m_triggerOnHeroDeath;
	
	private float m_fadeSecondsRemaining = 0f;
	private float m_fadeSeconds = .25f;
    
    void Start()
    {
	    if (m_triggerOnHeroDeath)
	    {
		    GameEventBroadcaster.StartListening(GameEventTrigger.OnHeroDeath, OnHeroDeath);
	    }
    }
    
    void OnDestroy()
    {
    	// Unsubscribes on the same flag used to subscribe in Start, keeping the pair balanced.
    	if (m_triggerOnHeroDeath)
	    {
		    GameEventBroadcaster.StopListening(GameEventTrigger.OnHeroDeath, OnHeroDeath);
	    }
    }
    
    public void OnHeroDeath(GameObject source, GameEventArgs args)
    {
	    FlashFadeOverSeconds(.5f);
    }
    
    void Update()
	{
		if (m_fadeSecondsRemaining <= 0f)
		{
			return;
		}
		
		Image image = GetComponent<Image>();
		
		m_fadeSecondsRemaining -= Time.unscaledDeltaTime;
		
		if (m_fadeSecondsRemaining <= 0f)
		{
			image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
		}
		else
		{
			// Alpha falls linearly: with 0.5 seconds set and 0.2 remaining it is 0.4.
			float alpha = m_fadeSecondsRemaining/m_fadeSeconds;
			image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
		}
	}
	
	public void FlashFadeOverSeconds(float seconds)
	{
		m_fadeSeconds = seconds;
		m_fadeSecondsRemaining = seconds;
	}
}
