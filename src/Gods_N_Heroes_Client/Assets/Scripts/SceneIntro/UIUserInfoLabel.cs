/*
 * Shows a hero's nickname, rank and health. Init fills the text once and picks a rank badge, and
 * Update then refits the health bar to Hp over HpMax every frame, so Init must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUserInfoLabel : MonoBehaviour
{
    public Text NameText;
    public Text RankText;


    public Image HpBar;

    private Hero m_pHero;



    public Transform Ranks;

    public void Init(Hero pHero)
    {
        m_pHero = pHero;

        NameText.text = pHero.Nickname;
        HpBar.fillAmount = 1;
        RankText.text = pHero.Rank + string.Empty;


        string strRank = pHero.Rank + string.Empty;
        Debug.Log( "dio cane strRank ---------------> " + strRank );

        // Ranks of 100 and up pass their number, such as "120", as the child name to
        // ActivateChild; lower ranks pass "default".
        if ( pHero.Rank >= 100 )
        {
            GameUtils.ActivateChild( Ranks, strRank );
        }

        if ( pHero.Rank < 100 )
        {
            GameUtils.ActivateChild( Ranks, "default");
        }
    }

    private void Update()
    {
        HpBar.fillAmount = (float)m_pHero.Hp / (float)m_pHero.HpMax;
    }
}
