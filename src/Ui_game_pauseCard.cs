/*
 * Fills a player summary card on the pause screen with the name and the territory, continent,
 * troop and card counts. Awake caches the child parts by path. SetData either hides the card for a
 * null player or shows it and refreshes the numbers.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Ui_game_pauseCard:MonoBehaviour
{
	Image namePanel;
	Image robotBkg;
	TextMeshProUGUI txtName;
	TextMeshProUGUI txtTerritories;
	TextMeshProUGUI txtContinents;
	TextMeshProUGUI txtTroops;
	TextMeshProUGUI txtCards;
	int currentColor;

	private void Awake ()
	{
		// -1 matches no colour index, so the first SetData always applies colour styling.
		currentColor = -1;
		namePanel = Ui_BaseCore.Get<Image>(gameObject, "namePanel");
		robotBkg = Ui_BaseCore.Get<Image>(gameObject, "namePanel/aiPanel");
		txtName = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "namePanel/txtName");
		txtTerritories = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtTerritories");
		txtContinents = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtContinents");
		txtTroops = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtTroops");
		txtCards= Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtCards");
	}
	public void SetData(Player player)
	{
		if(player == null)
		{
			// Resetting the colour forces a full restyle the next time a player is shown.
			currentColor = -1;
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			// Colour-dependent styling is reapplied only when the colour changes, while the text
			// values are refreshed on every call.
			if(currentColor != player.idxColor)
			{
				currentColor = player.idxColor;
				Color colColor = player.color;
				namePanel.sprite = Assets.Get<Sprite>("panel_leader_top_" + currentColor);
				txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(currentColor));
				txtTerritories.color = colColor;
				txtContinents.color = colColor;
				txtTroops.color = colColor;
				txtCards.color = colColor;
				// AI players get a robot marker whose circle sprite follows the colour index.
				if(player.isAi)
				{
					robotBkg.gameObject.SetActive(true);
					robotBkg.sprite = Assets.Get<Sprite>("game_circle_smal_" + currentColor);
				}
				else
				{
					robotBkg.gameObject.SetActive(false);
				}
			}
			txtName.text = player.name;
			txtTerritories.text = UiManager.game.players.GetPlayerCountriesOwnershipCount(player).ToString();
			txtContinents.text = UiManager.game.players.GetPlayerContinentOwnershipCount(player).ToString();
			txtTroops.text = UiManager.game.players.GetPlayerTotalUnits(player).ToString();
			txtCards.text = player.cards.Count.ToString();
		}

	}
}
