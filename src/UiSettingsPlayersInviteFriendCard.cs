/*
 * Friend card for inviting players into a session. It shows a tick when the friend is in the game
 * and a grey tick when an invitation is pending. SetAsRequest and SetInvitationSent both reset the
 * in-game flag through SetPlayerInGame, which picks the tick and hides the aux button whenever a
 * tick is shown.
 */
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using GameEngine;

public class UiSettingsPlayersInviteFriendCard : BaseFriendCard
{
	public bool isRequest { get; private set; }
	public bool invitationSent { get; private set; }
	public bool playerInGame { get; private set; }

	private Image iconTick;
	private Image iconTickGrey;

	public override void Init()
	{
		base.Init();

		this.iconTick = Ui_BaseCore.Get<Image>(this.gameObject, "iconTick");
		this.iconTickGrey = Ui_BaseCore.Get<Image>(this.gameObject, "iconTickGrey");
	}

	public override void SetAsRequest(bool requestCard)
	{
		base.SetAsRequest(requestCard);
		this.isRequest = requestCard;

		// For non-request cards, this visibility is replaced by SetPlayerInGame on the next line.
		this.btnAux.gameObject.SetActive(!requestCard && !this.playerInGame && !this.invitationSent);
		this.SetPlayerInGame(false);
	}

	public void SetPlayerInGame(bool inGame)
	{
		this.playerInGame = inGame;

		//allow for inviting players into the game session
		if (this.isRequest)
		{
			this.iconTick.enabled = false;
			this.iconTickGrey.enabled = false;
		}
		else
		{
			this.btnAux.gameObject.SetActive(true);

			if (inGame)
			{
				// A tick animates only when it changes from hidden to shown.
				if (!this.iconTick.enabled)
					this.AnimateTick(this.iconTick.transform);
				this.iconTick.enabled = true;

				this.btnAux.gameObject.SetActive(false);
			}
			else
			{
				this.iconTick.enabled = false;
			}

			if (this.invitationSent && !inGame)
			{
				if (!this.iconTickGrey.enabled)
					this.AnimateTick(this.iconTickGrey.transform);
				this.iconTickGrey.enabled = true;

				this.btnAux.gameObject.SetActive(false);
			}
			else
			{
				this.iconTickGrey.enabled = false;
			}
		}
	}

	public void AnimateTick(Transform tr)
	{
		// The tick starts at zero scale and grows to full size along the "scale" curve of the
		// toggleTick animation.
		tr.localScale = Vector3.zero;

		tr.DOScale(Vector3.one, Data.ani.toggleTick.duration)
			.SetCurve(Data.ani.toggleTick, "scale");
	}


	public void SetInvitationSent(bool sent)
	{
		this.invitationSent = sent;
		this.SetPlayerInGame(false);
	}

	protected override void OnAuxPressed()
	{
		base.OnAuxPressed();
	}
}
