/*
 * Holds the game's balance numbers and turns them into character stats, gold prices, room rewards,
 * enemy scaling and training times. One instance is kept across scene loads, and Get returns it or
 * builds a new GameObject that carries one. Stats grow geometrically from a start value chosen by
 * archetype, at a rate chosen by tier; the name-based overloads look up archetype and tier first.
 * Upgrade prices grow exponentially and are rounded through GetNumberToSignificantFigures, and
 * room rewards compound at a rate that drops past two level ceilings. Enemy scaling reads the
 * current room from the PlayerInfo and Room singletons.
 */
using UnityEngine;

public class EconomyController : MonoBehaviour
{
    /// <summary>
    /// The shared instance; Awake sets it, and Get returns it.
    /// </summary>
    private static EconomyController s_instance = null;

    //This is what margin through the upgrade chain each char's stats get - e.g. tier1 * 1.1 per level, tier2 = 12% etc.
    
    float m_tier1UpgradeRate = 1.1f;
    float m_tier2UpgradeRate = 1.12f;

    float m_tier3UpgradeRate = 1.15f;

    /// <summary>
    /// Start values are level 1 of the stat curves: GetCharacterStrength and GetCharacterHealth
    /// pick one pair by archetype.
    /// </summary>
    int m_tankStartStrength = 15;

    int m_tankStartHealth = 50;


    int m_dpsStartStrength = 14;

    int m_dpsStartHealth = 35;


    int m_utilityStartStrength = 8;

    int m_utilityStartHealth = 45;

    int m_bouncyStartStrength = 8;

    int m_bouncyStartHealth = 45;

    float m_stage1EarnRate = 1.0233738f;       //This is how much the room reward gets multiplied by per room level.

    float m_stage2EarnRate = 1.0139595f;

    float m_stage3EarnRate = 1.0069555f;

    /// <summary>
    /// Inclusive room ceilings where GetGoldCostForRoomComplete switches from the stage 1 rate to
    /// stage 2, and from stage 2 to stage 3.
    /// </summary>
    int m_stage1LevelCeiling = 100;

    int m_stage2LevelCeiling = 500;


    float m_characterLevelBase = 18.837f;       //This is the base gold value for character upgrades e.g. this*e^(exp*level)

    float m_characterLevelExponent = 0.2874f;

    float m_passiveLevelBase = 31.25f;

    float m_passiveLevelExponent = 1.3863f;

    float m_activeLevelBase = 62.5f;

    float m_activeLevelExponent = 1.3863f;

    //Enemy Stat Increase Per Wave

    float m_difficultyIncreasePerRoom=1.0f;

    float m_difficultyBaseline = 1.0f;
    
    /// <summary>
    /// GetGoldCostForUpgrade sends every value other than CharacterLevel down the ability path, so
    /// EquipmentSlot costs 25 at level 0 and a raw 100 otherwise, which rounds to 100.
    /// </summary>
    public enum PurchaseType
    {
        CharacterLevel=0,
        ActiveAbility=1,
        PassiveAbility=2,
        EquipmentSlot = 3
    }
    
    public enum CharacterArchetype
    {
        Tank,
        DPS,
        Utility,
        Bouncy,
    }
    
    private void Awake()
    {   //Makes it DDOL
        // The first instance survives scene loads, and any later copy destroys its own GameObject,
        // so only one stays alive.
        if (s_instance == null)
        {
            DontDestroyOnLoad(gameObject);
            s_instance = this;
        }
        else if (s_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public static EconomyController Get()
    {
        if (s_instance == null)
        {
            // AddComponent runs Awake at once, which stores the new component in s_instance, so
            // later calls return this same object.
            GameObject go = new GameObject();
            go.name = "EconomyController";

            EconomyController gm = go.AddComponent<EconomyController>();

            return gm;
        }

        else
        {
            return s_instance;
        }
    }

    public int GetCharacterStrength(string characterName , int characterLevel)
    {
        // Both lookups take the same name, but the archetype lookup ignores case and the tier
        // lookup does not.
        return GetCharacterStrength(CharacterLookupArchetype(characterName),CharacterLookupTier(characterName),characterLevel);
    }

    public int GetCharacterStrength(CharacterArchetype characterArchetype, int characterTier, int characterLevel)
    {
        int startValue = 10;

        if (characterArchetype == CharacterArchetype.Tank)
        {
            startValue = m_tankStartStrength;
        }
        else if(characterArchetype == CharacterArchetype.DPS)
        {
            startValue = m_dpsStartStrength;
        }
        else if(characterArchetype == CharacterArchetype.Utility)
        {
            startValue = m_utilityStartStrength;
        }
        else if(characterArchetype == CharacterArchetype.Bouncy)
        {
            startValue = m_bouncyStartStrength;
        }

        float scaleRate = 0.1f;

        if (characterTier == 1) scaleRate = m_tier1UpgradeRate;

        if (characterTier == 2) scaleRate = m_tier2UpgradeRate;

        if (characterTier == 3) scaleRate = m_tier3UpgradeRate;


        // Worked example for Tank at tier 1 and level 3: 1.1^2 × 15 = 18.15, which floors to 18,
        // and the previous level is 16.5, which floors to 16. At level 1 the result is the start
        // value itself.
        int current = Mathf.FloorToInt(Mathf.Pow(scaleRate, characterLevel - 1) * startValue);

        int previous = Mathf.FloorToInt(Mathf.Pow(scaleRate, characterLevel - 2) * startValue);

        // Flooring can erase a level's gain. For Utility at tier 1 and level 2, 8.8 floors to 8,
        // the same as level 1, so the result is bumped to 9. The check compares against the
        // unbumped previous value.
        if (current == previous) current++;

        return current;
    }

    public int GetCharacterHealth(string characterName, int characterLevel)
    {
        return GetCharacterHealth(CharacterLookupArchetype(characterName), CharacterLookupTier(characterName), characterLevel);
    }

    public int GetCharacterHealth(CharacterArchetype characterArchetype, int characterTier, int characterLevel)
    {

        int startValue = 20;

        if (characterArchetype == CharacterArchetype.Tank)
        {
            startValue = m_tankStartHealth;
        }
        else if (characterArchetype == CharacterArchetype.DPS)
        {
            startValue = m_dpsStartHealth;
        }
        else if(characterArchetype == CharacterArchetype.Utility)
        {
            startValue = m_utilityStartHealth;
        }
        else if (characterArchetype == CharacterArchetype.Bouncy)
        {
            startValue = m_bouncyStartHealth;
        }



        float scaleRate = 0.1f;

        if (characterTier == 1) scaleRate = m_tier1UpgradeRate;

        if (characterTier == 2) scaleRate = m_tier2UpgradeRate;

        if (characterTier == 3) scaleRate = m_tier3UpgradeRate;


        // Same curve as strength, using health start values. For Tank at tier 1 and level 2 this
        // gives 55, against 50 for the previous level.
        int current = Mathf.FloorToInt(Mathf.Pow(scaleRate, characterLevel - 1) * startValue);

        int previous = Mathf.FloorToInt(Mathf.Pow(scaleRate, characterLevel - 2) * startValue);

        if (current == previous) current++;

        return current;
    }
    
    public CharacterArchetype CharacterLookupArchetype(string characterName)
    {
        // The name is lowercased before matching, and any name not listed is treated as Utility.
        switch(characterName.ToLower())
        {
            case "hamknight":
                return CharacterArchetype.Tank;
            case "shaman":
                return CharacterArchetype.Utility;
            case "genie":
                return CharacterArchetype.DPS;
            case "pyromage":
                return CharacterArchetype.Bouncy;
            case "archer":
                return CharacterArchetype.DPS;
            case "mirrorknight":
                return CharacterArchetype.Tank;
            case "redriding":
                return CharacterArchetype.DPS;
            case "alchemist":
                return CharacterArchetype.Utility;
            case "ragemonk":
                return CharacterArchetype.Tank;
            case "punkrock":
                return CharacterArchetype.Utility;
            case "naga":
                return CharacterArchetype.Tank;
            case "slime":
                return CharacterArchetype.DPS;
            default:
                return CharacterArchetype.Utility;
        }
    }

    public int CharacterLookupTier(string characterName)
    {
        // Matching is exact and case-sensitive, so any other spelling or casing falls to tier 1.
        switch(characterName)
        {

            case "HamKnight":
                return 1;
            case "Shaman":
                return 1;
            case "Genie":
                return 1;
            case "PyroMage":
                return 1;

            case "Archer":
                return 2;
            case "MirrorKnight":
                return 2;
            case "RedRiding":
                return 2;
            case "Alchemist":
                return 2;

            case "RageMonk":
                return 3;
            case "PunkRock":
                return 3;
            case "Naga":
                return 3;
            case "Slime":
                return 3;

            default:
                return 1;
        }
    }

    public static int GetNumberToSignificantFigures(float number, int figures)        //Function that takes a big number and rounds it to fewer significant figures eg. GetNumberToSignificantFigures(749123,2) = 750000
    {
        // The exponent rounds log10 instead of flooring it. For 749123, log10 is about 5.87, which
        // rounds to 6. The step is 10^(6-2) = 10^4, 749123 / 10^4 = 74.9 rounds to 75, and the
        // result is 750000.
        int exp = Mathf.RoundToInt(Mathf.Log10(number));

        return Mathf.RoundToInt(Mathf.RoundToInt((number / Mathf.Pow(10.0f, exp - figures))) * Mathf.Pow(10.0f, exp - figures));

    }
    
    public int GetGoldCostForUpgrade(PurchaseType purchaseType, int purchaseLevel)
    {
        float raw = 100.0f;

        if (purchaseType == PurchaseType.CharacterLevel)
        {
            // Character levels have no special case for level 0. At level 1, 18.837 × e^0.2874 is
            // about 25.1, which floors to 25. At level 10 the cost is about 333.6, which floors to
            // 333 and then rounds to 330.
            raw = Mathf.FloorToInt(m_characterLevelBase * Mathf.Exp(m_characterLevelExponent * purchaseLevel));
        }
        else
        {
            // A level-0 ability or slot costs a flat 25 and skips all rounding.
            if (purchaseLevel == 0) return 25;

            raw = 100.0f;

            if (purchaseType == PurchaseType.PassiveAbility)
            {
                raw = m_passiveLevelBase * Mathf.Exp(m_passiveLevelExponent * purchaseLevel);
            }

            if (purchaseType == PurchaseType.ActiveAbility)
            {
                // For an active ability at level 1, 62.5 × e^1.3863 is about 250. Its rounded
                // log10 is 2, so it is rounded to one figure with a step of 10, which still
                // returns 250.
                raw = m_activeLevelBase * Mathf.Exp(m_activeLevelExponent * purchaseLevel);
            }
        }

        // The rounded log10 equals 2 for raw values from about 31.6 to about 316, and those keep
        // one figure. All other raw values keep two figures.
        int siggies = Mathf.RoundToInt(Mathf.Log10(raw));                                     //If the base number is eg 1500, i want to make the accuracy lower, otherwise it'll be eg. 1755 when the next accepted stage is 1800, gets worse at 10,000.

        if (siggies == 2)
        {
            return GetNumberToSignificantFigures(raw, 1);
        }

        //Else we do the normal thing.

        return GetNumberToSignificantFigures(raw, 2);
    }

    public int GetGoldCostForRoomComplete(int roomLevel)
    {
        float refRoom = (float)roomLevel;

        float reward = 10.0f;

        float scaleFactor;


        // Rewards compound from a base of 10, so room 0 pays 10. At room 100, 1.0233738^100 is
        // about 10.08, so the reward is about 100.8, which floors to 100.
        if (roomLevel <= m_stage1LevelCeiling)
        {
            scaleFactor = Mathf.Pow(m_stage1EarnRate, refRoom);
        }
        else if(roomLevel <= m_stage2LevelCeiling)
        {
            // Stage 2 carries the full stage 1 growth up to the ceiling and then compounds only
            // the rooms above it at the slower rate, so the reward curve has no jump at 100.
            scaleFactor = Mathf.Pow(m_stage1EarnRate, m_stage1LevelCeiling);

            scaleFactor *= Mathf.Pow(m_stage2EarnRate, refRoom - m_stage1LevelCeiling);
        }
        else
        {
            scaleFactor = Mathf.Pow(m_stage1EarnRate, m_stage1LevelCeiling);

            // Stage 3 stacks both earlier stages in full before applying the slowest rate to the
            // rooms past 500.
            scaleFactor *= Mathf.Pow(m_stage2EarnRate, m_stage2LevelCeiling - m_stage1LevelCeiling);

            scaleFactor *= Mathf.Pow(m_stage3EarnRate, roomLevel - m_stage2LevelCeiling);
        }

        reward *= scaleFactor;

        return Mathf.FloorToInt(reward);
    }

    public float GetEnemyDifficulty(float baseStat)
    {
        // This depends on the PlayerInfo and Room singletons being available.
        int room = PlayerInfo.Get().currentRoom;

        float statScaler = 1.0f;

        // Rooms up to 10 return baseStat unchanged. Above that, with both difficulty fields at 1.0
        // the power term stays 1, so the scaler equals the Room's m_baseDifficulty.
        if (room > 10)
        {
            statScaler = m_difficultyBaseline * Mathf.Pow(m_difficultyIncreasePerRoom, room);

            statScaler *= Room.Get().m_baseDifficulty;
        }

        return baseStat * statScaler;
    }


    public int GetLevelUpTrainingTime(int characterLevel, string upgradeType)
    {
        // Any string other than these two, "CharacterLevel" included, takes the character-level
        // branch.
        if (upgradeType == "PassiveAbility" || upgradeType == "ActiveAbility")
        {
            // The ability branch covers only levels 0 to 5. Any other level falls through to the
            // error log below.
            if (characterLevel == 0)
            {
                return 10;
            }

            if (characterLevel == 1)
            {
                return 10 * 60;
            }

            if (characterLevel == 2)
            {
                return 30 * 60;
            }

            if (characterLevel == 3)
            {
                return 120 * 60;
            }
            if (characterLevel == 4)
            {
                return 240 * 60;
            }
            if (characterLevel == 5)
            {
                return 480 * 60;
            }
        }
        else {

            if (characterLevel <= 2)
            {
                // This gives 0 at level 0, 10 at level 1 and 20 at level 2, and a negative level
                // gives a negative result.
                return 10 * characterLevel;
            }

            if (characterLevel == 3)
            {
                return 5 * 60;
            }

            if (characterLevel == 4)
            {
                return 10 * 60;
            }

            if (characterLevel == 5)
            {
                return 20 * 60;
            }

            // The level bands run in order, so level 7 returns 30 × 60 = 1800.
            if (characterLevel >= 6 && characterLevel <= 10)
            {
                return 30 * 60;
            }
            

            if (characterLevel >= 11 && characterLevel <= 13)
            {
                return 60 * 60;
            }

            if (characterLevel >= 14 && characterLevel <= 16)
            {
                return 120 * 60;
            }

            if (characterLevel >= 17 && characterLevel <= 18)
            {
                return 240 * 60;
            }

            if (characterLevel >= 19 && characterLevel <= 20)
            {
                return 480 * 60;
            }

            //Else above 20

            return 960 * 60;
        }

        // Reached only from the ability branch with a level outside 0 to 5.
        Debug.LogError("GetLevelUpTrainingTime returned a nonsense value");

        return 5;
    }

    public int GetLevelUpTrainingTimeDebug(int characterLevel, string upgradeType)
    {
        // Logs an error on every call and ignores the level: the three known names return 5, and
        // anything else returns 6.
        Debug.LogError("GetLevelUpTrainingTimeDebug active, please make sure this is commented out before releasing");

        if (upgradeType == "CharacterLevel")
        {
            return 5;
        }
        
        if (upgradeType == "PassiveAbility")
        {
            return 5;
        }
        
        if (upgradeType == "ActiveAbility")
        {
            return 5;
        }

        return 6;
    }


}
