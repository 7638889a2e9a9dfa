/*
 * One leaderboard row showing a rank, a name and a rating label derived from the rank, next to the
 * avatar icon from the base class. SetPlayer colours the three texts yellow for the player's own
 * row and white for others.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardItem : BaseAvatarItem 
{
    private TextMeshProUGUI     txtRank;
    private TextMeshProUGUI     txtName;
    private TextMeshProUGUI     txtClass;
    private Image               iconClass;

    private bool                isPlayer;

    public override void Init()
    {
        base.Init();

        txtRank = gameObject.Get<TextMeshProUGUI>("txtRank");
        txtName = gameObject.Get<TextMeshProUGUI>("txtName");
        txtClass = gameObject.Get<TextMeshProUGUI>("txtClass");
        iconClass = gameObject.Get<Image>("iconClass");
    }

    public void SetPlayer(bool isPlayersCard)
    {
        // isPlayer starts false, so calling with false first leaves the prefab's text colours
        // untouched.
        if(isPlayersCard != isPlayer)
        {
            isPlayer = isPlayersCard;

            txtRank.color = isPlayersCard ? UiColors.FontYellow : UiColors.FontWhite;
            txtName.color = isPlayersCard ? UiColors.FontYellow : UiColors.FontWhite;
            txtClass.color = isPlayersCard ? UiColors.FontYellow : UiColors.FontWhite;
        }
    }

    public void SetStats(int index, RiskFriend stats)
    {
        // The int index widens to long.
        SetStats(index, stats.Name, stats.Rank);
    }

    public void SetStats(long index, string name, int rank)
    {
        if(index >= 1000)
        {
            // This format has no digit placeholders, so every index of 1000 or more shows the
            // fixed text +999.
            txtRank.text = index.ToString("+999");
        }
        else
        {
            // Below 1000 no group separator can appear, e.g. 7 gives "7" and 0 gives "0".
            txtRank.text = index.ToString("###,##0");
        }

        txtName.text = name;
        txtClass.text = DPlayerRating.GetRatingFromRank(rank, true).GetCopy();
    }
}
