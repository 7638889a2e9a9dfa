/*
 * Opens a context help tooltip for the game screen when help is pressed. ProcessHelpClick plays a
 * click sound, then routes to one helper: the open units panel wins, and otherwise the current
 * tray picks cards, attack, players or status help. Each helper chooses a tooltip from the game
 * mode or state and anchors it to a RectTransform found by path on the matching screen module.
 * Where the text needs it, the helper passes the device player's name and colour as format
 * arguments. The players and status helpers set preventDarken before opening and register a close
 * callback that clears it again.
 */
using UnityEngine;

public class GameHelp 
{
    public GameHelp() { }

    /// <summary>
    /// The sound plays on every click, even when no branch below opens a tooltip.
    /// </summary>
    public void ProcessHelpClick()
    {
        var screen = UIManager.game;
        Data.audio.sfx_GameClickHelp.Play();

        // The units panel takes priority over whatever tray is current.
        if (screen.units.isOpen) ShowUnitsHelp();
        else
        {
            // Trays with no case here, such as settings, pause or announcement, open no help.
            switch (screen.currentTray)
            {
                case BaseTray.eTray.gameCards:
                    ShowCardsHelp();
                break;

                case BaseTray.eTray.gameAttackTray:
                    ShowAttackHelp();
                break;

                case BaseTray.eTray.gamePlayers:
                    ShowPlayersHelp();
                break;

                case BaseTray.eTray.gameStatus:
                    ShowStatusHelp();
                break;
            }
        }
    }

    private void ShowUnitsHelp()
    {
        // Starts null so that modes other than deploy, combat and fortify (claim, for example)
        // open nothing.
        DataTypes.Tooltip tooltip = null;
        switch (GameManager.game.mode)
        {
            case GameControl.eMode.deploy: tooltip = Data.tooltip.ui_gameHelp_deployUnits; break;
            case GameControl.eMode.combat: tooltip = Data.tooltip.ui_gameHelp_moveUnits; break;
            case GameControl.eMode.fortify: tooltip = Data.tooltip.ui_gameHelp_fortifyUnits; break;
        }

        if (tooltip != null) UIManager.overlay.tooltip.Open(tooltip, UIManager.game.units.Get<RectTransform>("unitsScroller"), 0, OverlayTooltip.eEdge.top);
    }

    private void ShowCardsHelp()
    {
        // The forced-trade branch and the bonus branch differ only in tooltip, anchor path and
        // edge; both pick the same card-name translation.
        DTranslation tooltip;
        string rt;
        OverlayTooltip.eEdge edge;

        DTranslation translation;
        if (GameManager.game.cards.isForcedTradeCards)
        {
            tooltip = Data.tooltip.ui_gameHelp_forcedTrade;
            rt = "Cards";
            edge = OverlayTooltip.eEdge.centerFromBottom;
            // The pirate pack gets pirate card names; every other pack falls to the classic names
            // through default.
            switch (PackManager.pack.pack)
            {
                default: translation = Data.copy.gameCards_namesClassic; break;
                case DPack.ePack.pirate: translation = Data.copy.gameCards_namesPirate; break;
            }
        }
        else
        {
            // Fixed card values and progressive values use different bonus texts.
            tooltip = GameManager.isFixedCardValues ? Data.tooltip.ui_gameHelp_cardBonusFixed : Data.tooltip.ui_gameHelp_cardBonusProgressive;
            rt = "Cards/groupBonus";
            edge = OverlayTooltip.eEdge.left;
            switch (PackManager.pack.pack)
            {
                default: translation = Data.copy.gameCards_namesClassic; break;
                case DPack.ePack.pirate: translation = Data.copy.gameCards_namesPirate; break;
            }
        }

        // The cast to object[] makes the name array serve as the whole variadic argument list, so
        // each card name becomes its own format argument rather than one array argument.
        UIManager.overlay.tooltip.Open(tooltip, UIManager.game.Get<RectTransform>(rt), 0, edge, (object[])translation.ToArray());
    }

    private void ShowAttackHelp()
    {
        // While the dice panel is open the click opens nothing.
        if (!UIManager.game.attackDices.isOpen)
        {
            // tvOS has its own wording of the dice help.
            var attackTrayHelp = (Platform.isTvOS ? Data.tooltip.ui_gameHelp_attackDice_TVOS : Data.tooltip.ui_gameHelp_attackDice);
            UIManager.overlay.tooltip.Open(attackTrayHelp, UIManager.game.attackTray.Get<RectTransform>("container"), 0, OverlayTooltip.eEdge.top);
        }
    }

    private void ShowPlayersHelp()
    {
        var screen = UIManager.game.players;

        // Ensure the help does not darken the character
        for (int i = 0; i < screen.characterAnimations.Length; i++) screen.characterAnimations[i].preventDarken = true;

        // The scroll is reset before anchoring, since the anchor is the first player entry inside
        // the scroll content.
        screen.ResetScrollRect();
        // Format arguments are the device player's name, a colour name indexed by idxColor, and
        // the hex colour for that same index.
        UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_players, screen.Get<RectTransform>("scrollContent/player0"), 0,
            OverlayTooltip.eEdge.auto, GameManager.game.devicePlayer.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.devicePlayer.idxColor], Config.hexPlayerColorTooltip[GameManager.game.devicePlayer.idxColor]);
        // Darkening is re-enabled on every character animation only when the tooltip closes.
        UIManager.overlay.tooltip.SetTooltipClosedCallback(() =>
        {
            for (int i = 0; i < screen.characterAnimations.Length; i++) screen.characterAnimations[i].preventDarken = false;
        });
    }

    private void ShowStatusHelp()
    {
        var screen = UIManager.game.status;

        // Both colour strings are built up front for all branches, though the continent branch
        // does not pass them.
        string strVar0 = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.devicePlayer.idxColor];
        string strVar1 = Config.hexPlayerColorTooltip[GameManager.game.devicePlayer.idxColor];

        // Checks run in priority order: continents shown, claim mode, the device's own turn, an AI
        // turn, and finally any other human's turn.
        if (PackManager.map.isShowContinents)
        {
            UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_continentBonus, screen.Get<RectTransform>("helpTarget"), 0, OverlayTooltip.eEdge.top);
        }
        else if (GameManager.game.mode == GameControl.eMode.claim)
        {
            UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseClaim, screen.Get<RectTransform>("player/imgPanelFade/content"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
        }
        else if (GameManager.game.player.isDevice)
        {
            // On the device's turn, draft help anchors on the button ring, while attack and
            // fortify help anchor on the panel content; other modes open nothing here.
            if (GameManager.game.mode == GameControl.eMode.deploy)
            {
                UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseDraft, screen.Get<RectTransform>("player/imgButtonRing"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            }
            else if (GameManager.game.mode == GameControl.eMode.combat)
            {
                UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseAttack, screen.Get<RectTransform>("player/imgPanelFade/content"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            }
            if (GameManager.game.mode == GameControl.eMode.fortify)
            {
                UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseFortify, screen.Get<RectTransform>("player/imgPanelFade/content"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            }
        }
        else if (GameManager.game.player.isAi)
        {
            // The AI avatar is kept undimmed while the tooltip is up, and the close callback below
            // restores it.
            screen.avatar.Animation().preventDarken = true;

            // Offline and online games use different AI-turn texts.
            if (!Config.SetupIsOnline)
            {
                UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_aiTurnOffline, screen.Get<RectTransform>("player"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            }
            else
            {
                UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_aiTurnOnline, screen.Get<RectTransform>("player"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            }
            UIManager.overlay.tooltip.SetTooltipClosedCallback(() => { screen.avatar.Animation().preventDarken = false; });
        }
        else
        {
            // Another human's turn follows the same darken-suppression pattern as the AI branch.
            screen.avatar.Animation().preventDarken = true;
            UIManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_otherPlayerTurn, screen.Get<RectTransform>("player"), 0, OverlayTooltip.eEdge.top, GameManager.game.devicePlayer.name, strVar0, strVar1);
            UIManager.overlay.tooltip.SetTooltipClosedCallback(() => { screen.avatar.Animation().preventDarken = false; });
        }
    }
}
