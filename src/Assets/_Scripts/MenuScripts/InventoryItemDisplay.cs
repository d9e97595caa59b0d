/*
 * Shows an inventory item's amount in a Text or SuperTextMesh and keeps it current. Start finds
 * the item by the prefab's name, picks the target's text component, writes the amount, and
 * subscribes to the item's value-change event. On a change, the amount is either written at once
 * or, when tweening is on, counted from the shown number to the new one over m_tweenTime. Update
 * advances that count each frame.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemDisplay : MonoBehaviour {

	public InventoryItem 	m_itemPrefab;
	public GameObject		m_targetAmountText;
	public Image			m_targetImage;
	
	public bool m_tweenTextToValue			= false;
	public float m_tweenTime				= 0;
	public EasingFunctions.EasingMethod 	m_tweenEasingMethod;
	public AudioClip		m_onValueChangeAudio;	

	private Text m_textObject;
	private SuperTextMesh m_stmObject;
	private bool m_superTextMesh;
	private InventoryItem 	m_item;
	private bool			m_isAnimating;
	private float m_timeElapsed;
	private EasingFunctions.EasingFunction 	m_tweenFunction;
	private int				m_currentValue;
	private int				m_startValue;
	private int				m_targetValue;
	// Use this for initialization
	void Start () {

		m_isAnimating = false;
		m_tweenFunction = EasingFunctions.Create(m_tweenEasingMethod);
	
		if( m_itemPrefab == null )
		{
			Debug.LogError( "Please assign an InventoryItem for the InventoryItemDisplay '" + name + "' to watch" );
			return;
		}
		
		m_item = InventoryManager.Get().GetItem( m_itemPrefab.name );

		if( m_item == null )
		{
			return;
		}

		m_textObject = m_targetAmountText.GetComponent<Text>();
		m_stmObject = m_targetAmountText.GetComponent<SuperTextMesh>();
		// Text wins when both components exist; m_superTextMesh then chooses the component in
		// SetItemAmountText and Update.
		if( m_textObject != null){m_superTextMesh = false;}
		else if ( m_stmObject != null){m_superTextMesh = true;}
		else
		{
			Debug.LogError ( m_targetAmountText + " Does not have text component");
			return;
		}

		if( m_targetAmountText != null )
		{

			SetItemAmountText();

		}
		
		InventoryItem item = InventoryManager.Get().GetItemInfo(m_itemPrefab.name);
		// With this flag off nothing subscribes, and the shown amount changes only through
		// ForceValueUpdate.
		if( item != null && m_automaticallyUpdateWithGameEventResponder)
		{
			item.GetComponent<GameEventResponder>().StartListening( GameEventTrigger.OnItemValueChanged, UpdateItemAmountText );
		}
	}


	public void ForceValueUpdate()
	{
		UpdateItemAmountText();
	}
	
	private void SetItemAmountText()
	{
		int val = m_item.currentAmount;
		// "n0" adds group separators and no decimals, so 12345 shows as "12,345" in an English
		// culture.
		if(!m_superTextMesh){ m_textObject.text = val.ToString("n0"); }
		else{ m_stmObject.Text = val.ToString("n0"); }
	}

	private void UpdateItemAmountText( GameObject sender = null, GameEventArgs eventArgs = null )
	{
		if( m_item == null )
		{
			Debug.LogError( "UpdateItemCountText: Should never be able to hit this, shouldn't be calling an event from a null object" );
			return;
		}
		
		int targetValue = m_item.currentAmount;
		// The untweened path writes plain digits and returns early. The change sound below
		// therefore plays only after a tween starts, or after the missing-component error.
		if( !m_tweenTextToValue )
		{
			if( m_textObject != null )
			{
				m_textObject.text = targetValue.ToString();
				return;
			}
			else if( m_stmObject != null )
			{
				m_stmObject.Text = targetValue.ToString();
				return;
			}
			else{
				Debug.LogError( "Text Component for " + m_targetAmountText + " Not Found!" );
			}
		}
		else
		{
			int startValue;
			if( m_textObject != null )
			{
				// The start value is read back from the screen. AllowThousands lets "n0" output
				// parse, so "12,345" gives 12345.
				startValue = int.Parse( m_textObject.text, NumberStyles.AllowThousands );
			}
			else if( m_stmObject != null )
			{
				startValue = int.Parse( m_stmObject.Text, NumberStyles.AllowThousands );
			}
			else{
				Debug.LogError( "Text Component for " + m_targetAmountText + " Not Found!" );
				return;
			}
			m_timeElapsed = 0.0f;
			m_isAnimating = true;
			m_currentValue = startValue;
			m_startValue = startValue;
			m_targetValue = targetValue;
		}

		if( m_onValueChangeAudio != null ){
			AudioManager.PlaySound(m_onValueChangeAudio);
		}
	}

	void Update () 
	{

		if( !m_isAnimating )
		{
			return;
		}

		if( m_tweenFunction == null )
		{
			m_tweenFunction = EasingFunctions.Create( m_tweenEasingMethod );
		}
			
		// Progress is elapsed time over total time; once it reaches 1, the eased value is forced
		// to 1.
		float tween = m_tweenFunction.InOut( m_timeElapsed/m_tweenTime );
		if( m_timeElapsed/m_tweenTime >= 1.0f )
		{
			tween = 1.0f;
		}
			

		// For example, start 100, target 200 and eased 0.5 give 150. Elapsed time is added
		// afterwards, so the first frame shows the start value.
		m_currentValue = Mathf.FloorToInt( Mathf.Lerp( m_startValue, m_targetValue, tween ) );
		m_timeElapsed += Time.deltaTime;
		
		if( m_superTextMesh ){
			m_stmObject.Text = m_currentValue.ToString( "n0" );
		}
		else{
			m_textObject.text = m_currentValue.ToString( "n0" );
		}

		// The last frame writes the exact target, so flooring cannot leave the display one short.
		if( m_timeElapsed > m_tweenTime )
		{
			m_isAnimating = false;
			if( m_superTextMesh ){
				m_stmObject.Text = m_targetValue.ToString( "n0" );
			}
			else{
				m_textObject.text = m_targetValue.ToString( "n0" );
			}
		}
	}

	public bool 	m_automaticallyUpdateWithGameEventResponder = true; //Check this to listen for the update itself

}
