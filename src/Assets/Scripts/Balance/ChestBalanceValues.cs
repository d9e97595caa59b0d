using UnityEngine;

/// <summary>
/// One balance tier. Several sit on the controller's object, one per chest threshold.
/// </summary>
public class ChestBalanceValues : MonoBehaviour
{
    // The smallest number of opened chests for which these settings apply:
    public int m_minChestsOpened;

    [Header("Expected Milestones")]
    // The number of heroes I would like the player to have at this point:
    public int m_idealNumberOfHeroes;

    public int GetIdealNumberOfHeroes()
    {
        return m_idealNumberOfHeroes;
    }
}
