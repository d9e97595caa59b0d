/*
 * Shows either a use button or a buy button for the "TrainingSpeedup" consumable, depending on how
 * many the player holds and whether training is running. UpdateButtons makes that choice and runs
 * again whenever the item's value changes, through a listener added in Start or, if the item did
 * not exist yet, in FirstItemGiven. Using one removes it from the inventory and asks
 * TrainingManager to cut m_trainingReductionTime from the training.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingSpeedUpController : MonoBehaviour {

	public Button m_useSpeedupButton;
	public Button m_buyConsumableButton;
	public TrainingManager m_trainingManager;
	public SuperTextMesh m_consumableCount;
	public int m_trainingReductionTime;

	private SuperTextMesh m_timeReduction;

	private int m_numberOfConsumables;

	// Use this for initialization
	void Start () {
		UpdateButtons ();
		InventoryManager inventoryManager = InventoryManager.Get ();
		InventoryItem item = inventoryManager.GetItemInfo<InventoryItem> ("TrainingSpeedup");
		if (item != null) {
				item.GetComponent<GameEventResponder> ().StartListening (GameEventTrigger.OnItemValueChanged, new UnityEngine.Events.UnityAction<GameObject, GameEventArgs> (UpdateButtons));
		}
	}

	/// <summary>
	/// Must be called only once the item exists, since it subscribes to the item without a null
	/// check.
	/// </summary>
	public void FirstItemGiven() {
			InventoryManager inventoryManager = InventoryManager.Get ();
			InventoryItem item = inventoryManager.GetItemInfo<InventoryItem> ("TrainingSpeedup");
			item.GetComponent<GameEventResponder> ().StartListening (GameEventTrigger.OnItemValueChanged, new UnityEngine.Events.UnityAction<GameObject, GameEventArgs> (UpdateButtons));
			UpdateButtons ();
	}

	/// <summary>
	/// Event-handler overload so the item's value-changed event can call UpdateButtons.
	/// </summary>
	public void UpdateButtons (GameObject sender, GameEventArgs args)
	{
		UpdateButtons ();
	}

	public void UpdateButtons () {
		InventoryManager inventoryManager = InventoryManager.Get ();
		InventoryItem item = inventoryManager.GetItemInfo<InventoryItem> ("TrainingSpeedup");
		// With no item, or no pending level-up (time 0 or less), both buttons are hidden.
		if (item == null || m_trainingManager.nextLevelUpTime <= 0) {
				DisableButtons();
				return;
		}

		m_numberOfConsumables = item.currentAmount;
		if (m_numberOfConsumables <= 0) {
				SetupBuyButton ();
		} else {
				SetupUseButton ();
		}
	}

	private void UseConsumable ()
	{
		InventoryManager inventoryManager = InventoryManager.Get ();
		InventoryItem item = inventoryManager.GetItemInfo<InventoryItem> ("TrainingSpeedup");
		if (item == null) {
				return;
		}
		if (item.currentAmount <= 0) {
				SetupBuyButton ();
				return;
		}
		// Stops when no training end time is set (-1 or less), before any item is spent.
		if (m_trainingManager.nextLevelUpTime <= -1) {
				return;
		}
		inventoryManager.RemoveItemAmount ("TrainingSpeedup", 1);
		m_trainingManager.ApplyTimeReduction (m_trainingReductionTime);
		UpdateButtons ();
	}

	private void SetupUseButton ()
	{
		m_useSpeedupButton.gameObject.SetActive (true);
		m_buyConsumableButton.gameObject.SetActive (false);

		string reductionString = GetLocalization.GetString ("REWARDEDVIDEO_1HOUR");
		m_timeReduction = m_useSpeedupButton.transform.FindChild ("TimeReduction").GetComponent<SuperTextMesh> ();
		m_timeReduction.Text = reductionString;

		m_consumableCount.Text = m_numberOfConsumables.ToString ();

		// Clearing listeners first keeps repeated setup from stacking several click handlers.
		m_useSpeedupButton.onClick.RemoveAllListeners ();
		m_useSpeedupButton.onClick.AddListener (delegate {UseConsumable ();});
	}

	private void SetupBuyButton ()
	{
		m_useSpeedupButton.gameObject.SetActive (false);
		m_buyConsumableButton.gameObject.SetActive (true);
	}

	private void DisableButtons ()
	{
		m_useSpeedupButton.gameObject.SetActive (false);
		m_buyConsumableButton.gameObject.SetActive (false);
	}
}
