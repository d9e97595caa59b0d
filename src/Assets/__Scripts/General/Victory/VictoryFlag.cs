/*
 * Moves a flag in steps as wins are counted and declares victory once enough are counted.
 * IncrementWins and DecrementWins set a target height in proportion to count over m_countToWin.
 * Update moves the flag's local z toward that target at m_flagRaiseSpeed, and a flag moving to
 * lower z that reaches a full-count target calls PlayerDefeated on the enemy player.
 */
using UnityEngine;

public class VictoryFlag : MonoBehaviour
{

    public int m_countToWin = 3;
    public float m_flagBottomHeight = -0.7f;
    public float m_flagTopHeight = -3.7f;
    public float m_flagRaiseSpeed = 2.5f;

    // Private variables
    private int m_count;
    private float m_flagHeight;
    private float m_targetFlagHeight;
    private GameObject m_flag;
    
    // Use this for initialization
    void Start()
    {
        if(m_countToWin <= 0)
        {
            Debug.LogError("You can't have a victory flag with less than 1 triggers required to win!");
        }

        m_flagHeight = m_targetFlagHeight = m_flagBottomHeight;
        Utility.GetRequiredChild(gameObject, "Flag", ref m_flag);

        // Flag height is stored in local z, while x and y are kept.
        m_flag.transform.localPosition = new Vector3(m_flag.transform.localPosition.x, m_flag.transform.localPosition.y, m_flagHeight);
    }
    
    // Update is called once per frame
    void Update()
    {
        if(m_flagHeight > m_targetFlagHeight)
        {
            m_flagHeight -= m_flagRaiseSpeed * Time.deltaTime;
            if(m_flagHeight < m_targetFlagHeight)
            {
                m_flagHeight = m_targetFlagHeight;
                // Checked only on the frame the flag reaches its target while moving to lower z,
                // so the win fires once, when the flag arrives.
                if (m_count >= m_countToWin)
                {
                    Game game = Game.Get();
                    game.PlayerDefeated(game.enemyPlayer);
                }
            }
        }
        else if(m_flagHeight < m_targetFlagHeight)
        {
            m_flagHeight = Mathf.Min(m_flagHeight + m_flagRaiseSpeed * Time.deltaTime, m_targetFlagHeight);
        }

        m_flag.transform.localPosition = new Vector3(m_flag.transform.localPosition.x, m_flag.transform.localPosition.y,m_flagHeight);
    }

    public void IncrementWins()
    {
        ++m_count;
        // The float casts avoid integer division: with 3 to win and a count of 1, t is 1/3 and the
        // target is -1.7.
        float t=((float)m_count)/((float)m_countToWin);
        m_targetFlagHeight = Mathf.Lerp(m_flagBottomHeight, m_flagTopHeight, t );
    }
    public void DecrementWins()
    {
        --m_count;
        float t = ((float)m_count) / ((float)m_countToWin);
        m_targetFlagHeight = Mathf.Lerp(m_flagBottomHeight, m_flagTopHeight, t);
    }
}
