/*
 * Shows one player's name and counts of territories, continents, troops and cards on a pause-tray
 * card, in that player's colour. Awake finds the child widgets by path, so it has to run before
 * SetData is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/**
* This is the card shown for each player during the pause overlay.
* */
public class GamePauseCard : MonoBehaviour
{
	/// <summary>
	/// Holds the colour index last applied to the card. -1 means none, so the first SetData after
	/// creation, or after a null, always restyles the card.
	/// </summary>
	private int _currentColor;

	private Image _namePanel;
	private Image _robotBackground;
	private TextMeshProUGUI _nameLabel;
	private TextMeshProUGUI _territoriesLabel;
	private TextMeshProUGUI _continentsLabel;
	private TextMeshProUGUI _troopsLabel;
	private TextMeshProUGUI _cardsLabel;

	private void Awake()
	{
		_currentColor = -1;

		_namePanel = BaseCore.Get<Image>(gameObject, "namePanel");
		_robotBackground = BaseCore.Get<Image>(gameObject, "namePanel/aiPanel");
		_nameLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "namePanel/txtName");
		_territoriesLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtTerritories");
		_continentsLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtContinents");
		_troopsLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtTroops");
		_cardsLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "Aligner/txtCards");
	}

	public void SetData(Player player)
	{
		if (player == null)
		{
			_currentColor = -1;

			gameObject.SetActive(false);
		} else
		{
			gameObject.SetActive(true);

			// Colours, outline and the robot panel are reapplied only when the colour index
			// changes. The texts are refreshed on every call.
			if (_currentColor != player.idxColor)
			{
				_currentColor = player.idxColor;

				Color c = player.color;

				Config.SetSpriteColor(_namePanel, player.idxColor);
				_nameLabel.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(_currentColor));
				
				_territoriesLabel.color = c;
				_continentsLabel.color = c;
				_troopsLabel.color = c;
				_cardsLabel.color = c;

				// AI players get the robot panel tinted in their colour; for other players it is
				// hidden.
				if (player.isAi)
				{
					_robotBackground.gameObject.SetActive(true);

					Config.SetSpriteColor(_robotBackground, player.idxColor);
				}
				else
				{
					_robotBackground.gameObject.SetActive(false);
				}
			}

			_nameLabel.text = player.name;
			_territoriesLabel.text = UIManager.game.players.GetPlayerCountriesOwnershipCount(player).ToString();
			_continentsLabel.text = UIManager.game.players.GetPlayerContinentOwnershipCount(player).ToString();
			_troopsLabel.text = UIManager.game.players.GetPlayerTotalUnits(player).ToString();
			_cardsLabel.text = player.cards.Count.ToString();
		}
	}

}
