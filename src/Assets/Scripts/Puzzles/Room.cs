/*
 * Acts as the single per-scene room controller reachable through Room.Get. Awake registers for
 * hero-spawn and game-start events. Once every HeroSpawnPoint child has reported a spawn, all
 * non-kinematic child bodies are made kinematic and recorded, and OnStartGame restores exactly
 * those. It also generates end-of-room rewards, defaulting to one Gold reward taken from
 * RoomBalanceController, and offers helpers for restarting, story playback and camera shake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/***************************************
 * Encapsulates the information for the level.
 * Houses the reward for this room.
 **************************************/
public class Room : MonoBehaviour
{
    public GameObject m_storySystem;
    public RoomReward[] m_rewards;

    public int m_numberOfEnemiesInLevel;
    public float m_baseDifficulty = 1;

    public float baseDifficulty
    {
        get
        {
            return m_baseDifficulty;
        }
        set
        {
            m_baseDifficulty = value;
        }
    }

    public int numberOfEnemies
    {
        get
        {
            return m_numberOfEnemiesInLevel;
        }
        set
        {
            m_numberOfEnemiesInLevel = value;
        }
    }

    private static Room s_instance;
    public static Room Get()
    {
        return s_instance;
    }

    private int m_numHeroSpawners;
    private int m_numHeroesSpawned;
    List<Rigidbody2D> m_rigidBodiesForcedToKinematic = new List<Rigidbody2D>();

    

    [System.Serializable]
    public class RoomReward
    {
        public string rewardId;
        public int minAmount;
        public int maxAmount;
        /// <summary>
        /// Set only by RandomiseReward, so it reads 0 until that runs.
        /// </summary>
        private int m_amount;

        public int amount
        {
            get
            {
                return m_amount;
            }
        }

        public void RandomiseReward()
        {
            // Unity's integer Random.Range excludes the maximum: min 10 and max 15 yield 10 to 14,
            // and equal bounds yield that value.
            m_amount = Random.Range(minAmount, maxAmount);
        }
    }

    void Awake()
    {
        // A second Room logs and returns before registering for events or moving itself, which
        // leaves the first one as s_instance.
        if (s_instance != null)
        {
            Debug.LogError("Can't have for than one Room instance");
            return;
        }

        s_instance = this;

        //get out of way fix
        transform.localPosition = new Vector3(15, 0, -5);

        //Get the number of spawn points
        m_numHeroSpawners = GetComponentsInChildren<HeroSpawnPoint>().Length;

        //Register for the hero spawn event
        GameEventBroadcaster.StartListening(GameEventTrigger.OnHeroSpawned, OnHeroSpawned);
        GameEventBroadcaster.StartListening(GameEventTrigger.OnStartGame, OnStartGame);
    }

    void Start()
    {
        //Get the number of enemies on the level
        Enemy[] enemyList = GetComponentsInChildren<Enemy>();
        // Overwrites any count set in the inspector with the number of Enemy children present at
        // Start.
        m_numberOfEnemiesInLevel = enemyList.Length;
    }

    // Called from the Conveyor Animaton inmain menu
    public void RestartRoom()
    {
        DisablePhysicsComponents();

        GameSparksManager gsm = GameSparksManager.Get();
        gsm.FireEndLevelAnalytics("Restart");

        // Expects a direct child named QueueFlipBoard that carries an AnimationQueue.
        AnimationQueue restartLines = transform.FindChild("QueueFlipBoard").GetComponent<AnimationQueue>();
        restartLines.PlayAnimation();
    }

    // Called from the Conveyor Animaton inmain menu
    public void DisablePhysicsComponents()
    {
        // Freeze all characters
        Rigidbody2D[] rbs = GetComponentsInChildren<Rigidbody2D>();
        foreach (var rb in rbs)
        {
            if (rb.isKinematic == false)
            {
                rb.isKinematic = true;
                // Recorded so OnStartGame restores only the bodies this class froze; colliders are
                // not recorded, so nothing here re-enables them.
                m_rigidBodiesForcedToKinematic.Add(rb);
            }
        }

        // And their colliders
        Collider2D[] cols = GetComponentsInChildren<Collider2D>();
        foreach (var col in cols)
        {
            col.enabled = false;
        }
    }

    public void PlayStory()
    {
        if(m_storySystem != null)
        {
            m_storySystem.GetComponent<StorySystem>().BeginStory();
        }
    }

    public void DisableAnimator()
    {
        GetComponent<Animator>().enabled = false;
    }

    public void InvokeCameraShake(float intensity)
    {
        Camera.main.GetComponentInParent<CameraAnimations>().InvokeCameraShake(intensity);
    }

    public void InvokeCameraShake()
    {
        Camera.main.GetComponentInParent<CameraAnimations>().InvokeCameraShake(1.5f);
    }

    //Generates the rewards for the level when the victory screen is shown
    //Rewards are only gold at the moment
    public RoomReward[] GenerateRewards()
    {
        if (m_rewards.Length == 0)
        {
            RoomBalanceController roomBalancer = RoomBalanceController.Get();

            RoomReward goldReward = new RoomReward();
            goldReward.rewardId = "Gold";
            // Minimum and maximum are the same floored value, so 37.8 earned gives 37 for both and
            // RandomiseReward returns exactly that amount.
            int minGold = Mathf.FloorToInt(roomBalancer.GetGoldEarned() * 1.0f);
            int maxGold = Mathf.FloorToInt(roomBalancer.GetGoldEarned() * 1.0f);

            goldReward.minAmount = minGold;
            goldReward.maxAmount = maxGold;

            // Stored in m_rewards, so later calls reuse this reward and only re-roll its amount.
            m_rewards = new RoomReward[1];
            m_rewards[0] = goldReward;
        }

        foreach (RoomReward roomReward in m_rewards)
        {
            roomReward.RandomiseReward();
        }

        return m_rewards;
    }

    public void OnHeroSpawned(GameObject source, GameEventArgs args)
    {
        ++m_numHeroesSpawned;

        // Compares for equality after incrementing, so with no HeroSpawnPoint children the count
        // starts above the target and the freeze never happens.
        if (m_numHeroesSpawned == m_numHeroSpawners)
        {
            GameEventBroadcaster.StopListening(GameEventTrigger.OnHeroSpawned, OnHeroSpawned);

            //Freeze all characters
            Rigidbody2D[] rbs = GetComponentsInChildren<Rigidbody2D>();
            foreach(var rb in rbs)
            {
                if(rb.isKinematic == false)
                {
                    rb.isKinematic = true;
                    m_rigidBodiesForcedToKinematic.Add(rb);
                }
            }
        }
    }

    public void OnStartGame(GameObject source, GameEventArgs args)
    {
        GameEventBroadcaster.StopListening(GameEventTrigger.OnStartGame, OnStartGame);

        // Restores bodies frozen by either OnHeroSpawned or DisablePhysicsComponents, since both
        // append to the same list.
        foreach (var rb in m_rigidBodiesForcedToKinematic)
        {
            rb.isKinematic = false;
        }
    }
}
