/*
 * Friend list entry in the player invite settings that shows an aux invite button, a tick when the
 * friend is in the game, or a grey tick once an invitation is sent. SetAsRequest,
 * SetInvitationSent and SetPlayerInGame each store a flag and then recompute the button and both
 * ticks, so Init must run first to fetch the tick images.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPlayersInviteFriendItem : BaseFriendItem
{
    Image iconTick;
    Image iconTickGrey;
    public bool isRequest { get; private set; }
    public bool invitationSent { get; private set; }
    public bool playerInGame { get; private set; }

    public override void Init()
    {
        base.Init();

        iconTick = BaseCore.Get<Image>(gameObject, "iconTick");
        iconTickGrey = BaseCore.Get<Image>(gameObject, "iconTickGrey");
    }

    public override void SetAsRequest(bool requestCard)
    {
        base.SetAsRequest(requestCard);

        isRequest = requestCard;

        // Provisional visibility; the SetPlayerInGame call below recomputes it and also clears the
        // in-game flag.
        btnAux.gameObject.SetActive(!requestCard && !playerInGame && !invitationSent);
        SetPlayerInGame(false);
    }

    public void SetPlayerInGame(bool inGame)
    {
        playerInGame = inGame;

        // Request cards never show ticks, and the aux button keeps whatever state SetAsRequest
        // gave it.
        if (isRequest)
        {
            iconTick.enabled = false;
            iconTickGrey.enabled = false;
        }
        else
        {
            // Shown first, then hidden below if the friend is in the game or already invited.
            btnAux.gameObject.SetActive(true);

            if (inGame)
            {
                // Animates only when the tick changes from hidden to shown, so repeated calls do
                // not replay the pop.
                if (!iconTick.enabled) { AnimateTick(iconTick.transform); }
                iconTick.enabled = true;
                btnAux.gameObject.SetActive(false);
            }
            else
            {
                iconTick.enabled = false;
            }

            // The grey tick shows only while not in game, so the two ticks are never visible
            // together.
            if (invitationSent && !inGame)
            {
                if (!iconTickGrey.enabled) { AnimateTick(iconTickGrey.transform); }
                iconTickGrey.enabled = true;
                btnAux.gameObject.SetActive(false);
            }
            else
            {
                iconTickGrey.enabled = false;
            }
        }
    }

    public void AnimateTick(Transform tr)
    {
        // Scales from zero to full size along the shared tick curve.
        tr.localScale = Vector3.zero;
        tr.DOScale(Vector3.one, Data.ani.toggleTick.duration).SetCurve(Data.ani.toggleTick, "scale");
    }

    public void SetInvitationSent(bool sent)
    {
        invitationSent = sent;
        // Passing false clears any in-game state, so the grey tick appears for a sent invitation.
        SetPlayerInGame(false);
    }

    protected override void OnAuxPressed()
    {
        base.OnAuxPressed();
    }
}
