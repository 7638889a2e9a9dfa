/*
 * Animated coin token that pops in with a scale, white overlay fade and particles, and spins while
 * one of the two token reward screens is showing. It listens for popup open events: a popup
 * opening shrinks the coin and stops particles, and a popup closing runs Begin again to replay the
 * entrance. Begin must be called to start the token and Kill to stop it and remove the listener.
 */
using DG.Tweening;
using UnityEngine;

public class Token : MonoBehaviour
{
    /// <summary>
    /// Particle materials sit in render queue 3001 and the coin in 3002, so the coin is drawn after
    /// the particles.
    /// </summary>
    private const int renderQueuePos = 3001;
    private const int coinRenderQueuePos = 3002;
    public ParticleSystem[] tokenParticles;
    public Transform coinTr;
    private Tween coinScaleTween;
    private Tween coinRotTween;
    private Tween particlesTween;
    public float coinInitialZ = -124f;

    public Renderer coinOverlay;

    private void Start()
    {
        foreach (ParticleSystem ps in tokenParticles)
        {
            ParticleSystemRenderer psRend = ps.GetComponent<ParticleSystemRenderer>();
            psRend.material.renderQueue = renderQueuePos;
        }

        // Setting the queue on the material instance affects only this coin.
        coinTr.GetComponent<Renderer>().material.renderQueue = coinRenderQueuePos;

        DisableParticles();

        // Starts hidden until Begin scales it up.
        coinTr.localScale = Vector3.zero;
    }

    public void Begin()
    {
        // Begin runs again each time a popup closes, so the handler is removed before it is added,
        // keeping a single copy that Kill removes.
        UIManager.overlay.popup.onPopupOpen -= PopupOpened;
        UIManager.overlay.popup.onPopupOpen += PopupOpened;
        if (coinRotTween != null) { coinRotTween.Kill(false); }
        if (coinScaleTween != null) { coinScaleTween.Kill(false); }
        if (particlesTween != null) { particlesTween.Kill(false); }

        // If a popup is already open the token shrinks and waits for the close event to call Begin
        // again.
        if (UIManager.overlay.popup.isOpen)
        {
            Reset(true);
            return;
        }
        else
        {
            DisableParticles();
            // Particles start only after the glow pop-in delay.
            particlesTween = DOVirtual.DelayedCall(Data.ani.tokenGlowPopIn.delay, () =>
            {
                EnableParticles();
            });
        }

        coinTr.localEulerAngles = new Vector3(0, 0, 0);
        // Set true so the first completed half turn plays the spin sound.
        halfTurn = true;
        if (isValidUiScreen)
        {
            // Rotates 180 degrees per step and loops forever, adding each step to the last; the
            // sound plays on every other step, once per full turn.
            coinRotTween = coinTr.DOLocalRotate(new Vector3(0, 180, 0), Data.ani.tokenRotate.duration, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).SetCurve(Data.ani.tokenRotate, "rot").SetDelay(0.15f).OnStepComplete(() =>
            {
                if (halfTurn)
                {
                    Data.audio.sfx_UiCoinSpin.Play();
                }
                halfTurn = !halfTurn;
            }); ;
        }
        else
        {
            if (coinRotTween != null)
            {
                coinRotTween.Kill(false);
            }
        }

        coinTr.localScale = Vector3.zero;
        // The coin grows to 170 by 170 by 20 units after the same 0.15 second delay as the
        // rotation.
        coinScaleTween = coinTr.DOScale(new Vector3(170, 170, 20), Data.ani.tokenPop.duration).SetCurve(Data.ani.tokenPop, "scale").SetDelay(0.15f);

        // The overlay starts opaque white and fades to transparent, giving a flash as the coin
        // appears.
        coinOverlay.material.SetColor("_Color", Color.white);
        coinOverlay.material.DOColor(new Color(1f, 1f, 1f, 0.0f), "_Color", Data.ani.tokenPop.duration).SetCurve(Data.ani.tokenPop, "alpha").SetDelay(0.15f);
    }

    bool halfTurn = false;

    bool isValidUiScreen
    {
        get
        {
            // Spinning is allowed only on the welcome tokens and tokens restored screens.
            return UIManager.current.state == BaseScreen.eState.welcomeTokens || UIManager.current.state == BaseScreen.eState.tokensRestored;
        }
    }

    private void Reset(bool isScreenClose)
    {
        if (coinScaleTween != null) { coinScaleTween.Kill(false); }
        if (particlesTween != null) { particlesTween.Kill(false); }
        if (coinRotTween != null) { coinRotTween.Kill(false); }

        // Shrink time is a fraction of the tray open duration: 12.5% for a closing screen and 30%
        // for a popup opening, e.g. 0.05 or 0.12 seconds for a 0.4 second duration.
        coinScaleTween = coinTr.DOScale(Vector3.zero, Data.ani.trayOpen.duration * (isScreenClose ? .125f : .3f)).SetCurve(Data.ani.trayClose, "fade").OnComplete(() =>
        {

        });
        DisableParticles();
    }

    public void Kill()
    {
        // Unsubscribes first so a later popup close cannot restart the token.
        UIManager.overlay.popup.onPopupOpen -= PopupOpened;
        Reset(true);
    }

    private void EnableParticles()
    {
        foreach (ParticleSystem ps in tokenParticles)
        {
            ps.Play();
        }
    }

    private void DisableParticles()
    {
        foreach (ParticleSystem ps in tokenParticles)
        {
            ps.Stop();
        }
    }

    private void PopupOpened(bool open)
    {
        // Open shrinks the coin; close reruns the whole entrance via Begin.
        if (open)
        {
            Reset(false);
        }
        else
        {
            Begin();
        }
    }
}
