/*
 * Leaderboard row that shows rank, name and rating class beside an avatar. SetPlayer marks the
 * local player's row in yellow, and SetStats fills in the texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AI;
using GameEngine;

public class LeaderboardCard : BaseAvatarCard
{
	private TextMeshProUGUI txtRank;
	private TextMeshProUGUI txtName;
	private TextMeshProUGUI txtClass;
	private Image iconClass;

	public override void Init()
	{
		base.Init();

		this.txtRank = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "txtRank");
		this.txtName = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "txtName");
		this.txtClass = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "txtClass");
		this.iconClass = Ui_BaseCore.Get<Image>(this.gameObject, "iconClass");
	}

	bool isPlayer = false;

	public void SetPlayer(bool isPlayersCard)
	{
		// Colours change only when the flag flips. The card starts as not the player's, so a first
		// SetPlayer(false) leaves the initial colours alone.
		if (isPlayersCard != this.isPlayer)
		{
			this.isPlayer = isPlayersCard;

			Color fontColor = isPlayersCard ? UiColors.FontYellow : UiColors.FontWhite;

			this.txtRank.color = fontColor;
			this.txtName.color = fontColor;
			this.txtClass.color = fontColor;
		}
	}

	public void SetStats(int index, RiskFriend stats)
	{
		SetStats(index, stats.Name, stats.Rank);
	}

	public void SetStats(long index, string name, int rank)
	{
		// "+999" has no digit placeholders, so any index of 1000 or more prints that literal text.
		// Smaller indexes print with group separators.
		if (index >= 1000)
			this.txtRank.text = index.ToString("+999");
		else
			this.txtRank.text = index.ToString("###,##0");

		this.txtName.text = name;
		this.txtClass.text = DPlayerRating.GetRatingFromRank(rank, true).GetCopy();
	}
}
