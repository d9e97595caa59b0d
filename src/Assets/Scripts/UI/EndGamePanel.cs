/*
 * Drives the end-of-match panel: EndGameResult shows the victory or defeat banner, hands out
 * rewards and sets the value the coin counter tweens to. On a win every generated room reward goes
 * to the inventory and is listed in a child RewardPanel. On a loss only gold is given, scaled by
 * how many enemies were killed. The other public methods serve buttons and events: playing stings,
 * starting the coin tween, retrying, boosting gold after a rewarded ad, and playing queued ads
 * before returning to the main menu. m_goldRewardAmount holds the gold given this match, and
 * BoostGoldReward multiplies it.
 */
using UnityEngine;
using static RewardedVideoSpace;

public class EndGamePanel : MonoBehaviour
{
    public SuperTextMesh m_resultText;
    public GameObject m_winContinueButton;
    public GameObject m_loseQuitButton;
    public GameObject m_loseRetryButton;

    [Header("Win")]
    public Color m_winColor = Color.white;
    public string m_winText;
    public GameObject m_winTextObject;
    public AudioClip m_winSting;

    [Header("Lose")]
    public Color m_loseColor = Color.white;
    public string m_loseText;
    public GameObject m_loseTextObject;
    public AudioClip m_loseSting;

    public GameObject m_victoryBanner;
    public GameObject m_defeatBanner;

    [Header ("Reward")]
    public string m_goldRewardName = "Gold";
    private RewardPanel m_rewardPanel;
    public SuperTextMesh m_coinRewardText;

    [Header ("Upsell")]
    public GameObject m_consumablePurchase;


    public AdSpace m_adspace;

    private int m_goldRewardAmount;

    public int rewardAmount
    {
        get { return m_goldRewardAmount; }
        set { m_goldRewardAmount = value; }
    }

    void Awake()
    {
        m_rewardPanel = GetComponentInChildren<RewardPanel>();
        if (m_rewardPanel == null)
        {
            Debug.Log("Reward panel missing from EndGamePanel");
        }
    }

    // Use this for initialization
    void Start()
    {
        //Disable the settings page to prevent returning from end game panels if
        //the settings page was open when the victory/defeat happened.
        foreach (Transform child in transform.parent)
        {
            // Sibling objects are matched by their exact name.
            if (child.name == "Settings")
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void EndGameResult( Game.Result result )
    {
        // Reset so that each call starts counting gold from zero.
        m_goldRewardAmount = 0;

        if (result == Game.Result.Victorious)
        {
            AudioManager.Get().QuietMusic( 0.2f );
            m_victoryBanner.SetActive(true);
            m_winTextObject.SetActive(true);

            // Each reward amount is floored before it is given, so fractional amounts are cut
            // down.
            Room.RoomReward[] rewards = Room.Get().GenerateRewards();
            foreach(Room.RoomReward reward in rewards)
            {
                //Store the reward data in the reward panel
                if (m_rewardPanel != null)
                {
                    m_rewardPanel.AddReward(reward);
                }

                //Give the player the items they have won over this match
                InventoryManager.Get().GiveItem(reward.rewardId, Mathf.FloorToInt(reward.amount));

                // Gold entries are summed, so the coin counter ends on the total gold from all of
                // them.
                if (reward.rewardId == "Gold")
                {
                    m_goldRewardAmount += Mathf.FloorToInt(reward.amount);
                    m_coinRewardText.GetComponent<TweenText>().endValue = m_goldRewardAmount;
                }
            }

            GetComponent<Animator>().Play("GameOverVictoryBanner");
        }
        else if (result == Game.Result.Defeated)
        {
            AudioManager.Get().QuietMusic( 0.2f );
            m_defeatBanner.SetActive(true);
            m_loseTextObject.SetActive(true);

            //Update the defeat text
            SuperTextMesh textMesh = m_loseTextObject.GetComponent<SuperTextMesh>();
            if (textMesh != null)
            {
                textMesh.text = m_loseText;
            }

            // Assumes a child named Coins exists under this panel.
            transform.FindChild("Coins").gameObject.SetActive(true);

            // Defeat gold is 10% of the room's gold plus up to 80% more by kill ratio, reaching
            // 90% when every enemy has died. With 10 enemies, 4 still alive and 100 gold, the
            // modifier is 0.1 + 0.6 * 0.8 = 0.58, and the player gets 58.
            float goldModifier = 0.1f;
            Room currentRoom = Room.Get();
            // A room with no enemies keeps the 10% base and skips the division.
            if (currentRoom.numberOfEnemies > 0)
            {
                // Enemies still alive are counted as Enemy components that remain under the room.
                Enemy[] remainingEnemies = currentRoom.GetComponentsInChildren<Enemy>();
                float killRatio = (float)(currentRoom.numberOfEnemies - remainingEnemies.Length) / (float)currentRoom.numberOfEnemies;
                goldModifier += killRatio * 0.8f;
            }

            Room.RoomReward[] rewards = Room.Get().GenerateRewards();
            foreach (Room.RoomReward reward in rewards)
            {
                //Only give gold reward if player has lost
                if( reward.rewardId != "Gold")
                {
                    continue;
                }

                // Assigned rather than added: each gold entry is given separately, and the counter
                // ends on the last one.
                m_goldRewardAmount = Mathf.FloorToInt(reward.amount * goldModifier);          

                // Any loss still gives at least 5 gold, for example when the floored amount is 0.
                if( m_goldRewardAmount <= 0)
                {
                    m_goldRewardAmount = 5;
                }

                //Give the player the items they have won over this match
                InventoryManager.Get().GiveItem("Gold", m_goldRewardAmount);
                
                m_coinRewardText.GetComponent<TweenText>().endValue = m_goldRewardAmount;
            }

            GetComponent<Animator>().Play("GameOverDefeatBanner");

            // The consumable upsell appears only from room index 10 on, only while the store is
            // connected, and only when the player has none left of at least one of the three
            // consumables.
            if (PlayerInfo.Get().currentRoom < 10)
            {
                m_consumablePurchase.SetActive(false);
            }
            else
            {
                //Disable the upsell if IAP is not connected
                if (!IAPStoreManager.Get().IsConnected())
                {
                    m_consumablePurchase.SetActive(false);
                }
                else
                {
                    InventoryManager inventory = InventoryManager.Get();
                    int healingItemCount = inventory.GetItemCount("HealingPotion");
                    int chargeItemCount = inventory.GetItemCount("ChargeAbility");
                    int damageItemCount = inventory.GetItemCount("BoostDamage");
                    if (healingItemCount <= 0 || chargeItemCount <= 0 || damageItemCount <= 0)
                    {
                        m_consumablePurchase.SetActive(true);
                    }
                    else
                    {
                        m_consumablePurchase.SetActive(false);
                    }
                }
            }
        }
    }

    public void ReturnToMenu()
    {
        ShowDelayedAds();
    }

    /// <summary>
    /// Hands itself to ShowNextDelayedAd. Only when that call returns false does it go back to the
    /// main menu and save player data to the cloud.
    /// </summary>
    public void ShowDelayedAds()
    {
        if( !AdvertisingManager.Get().ShowNextDelayedAd( ShowDelayedAds ) )
        {
            Debug.Log( "All delayed ads played, returning to main menu" );
            AppController.Get().ReturnToMainMenu();

            GameSparksManager.Get().SavePlayerDataToCloud();
        }
    }

    public void RetryLevel()
    {
        Room.Get().RestartRoom();
        // The panel removes itself once the room has been restarted.
        Destroy(this.gameObject);
    }

    public void BeginCoinEarnTween()
    {
        m_coinRewardText.GetComponent<TweenText>().StartTweeningText();
    }

    public void PlayVictorySting()
    {
        AudioManager.PlaySoundOnMusicChannel(m_winSting, 1.0f);
    }

    public void PlayDefeatSting()
    {
        AudioManager.PlaySoundOnMusicChannel(m_loseSting, 1.0f);
    }

    /// <summary>
    /// Multiplies the stored gold by the ad reward amount and gives only the extra, since the base
    /// amount was already given. With 58 gold and a multiplier of 3, it gives 116 more and tweens
    /// the counter from 58 to 174.
    /// </summary>
    public void BoostGoldReward( AdReward reward )
    {
        // A reward with any other name is rejected and changes nothing.
        if( reward.name != "GoldMultiplier" )
        {
            Debug.LogError( "BoostGoldReward: Expected reward GoldMultiplier but instead got " + reward.name );
            return;
        }

        int amount = reward.amount;

        int originalReward = m_goldRewardAmount;
        int boostedReward = Mathf.FloorToInt(Mathf.FloorToInt(m_goldRewardAmount) * amount);

        InventoryManager.Get().GiveItem( m_goldRewardName, boostedReward - originalReward );

        TweenText tweenText = m_coinRewardText.GetComponent<TweenText>();
        tweenText.endValue = boostedReward;
        tweenText.startValue = originalReward;

        BeginCoinEarnTween();

    }
}
