/*
 * A submenu of player and CPU-partner mixes for a mode. Each entry stores a description and opens
 * the selection screen with two counts and false. Only the two-player entry asks
 * GameUICommands.CreateConfigInputRequestConfirmation first and returns when it is true; the other
 * two are wrapped in Commands.GoToHowToPlay when the menu is built.
 */
using System;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    class CpuAssistModeSelection : GameCascadeMenu
    {
        private GameSession.GAME_MODE mMode;
        /// <summary>
        /// As in CoopFreeSelectionMenu, this is set only for STORY and is null for any other mode.
        /// </summary>
        private Action mPlayAction;

        public CpuAssistModeSelection(GameSession.GAME_MODE aMode)
        {
            mMode = aMode;
            switch (aMode)
            {
                case GameSession.GAME_MODE.STORY:
                    mPlayAction = Commands.StartStoryMode;
                    break;
            }
        }

        protected override void InitializeComponent()
        {
            AddHeader("CONTROL_ASSIGNATION_MENU");
            AddComponent(new TextItem(Skin, "1PLAYER_WITH_1CPU", true, true, true, Commands.GoToHowToPlay(Set1PWith1Cpu)));
            AddComponent(new TextItem(Skin, "1PLAYER_WITH_2CPU", true, true, true, Commands.GoToHowToPlay(Set1PWith2Cpu)));
            AddComponent(new TextItem(Skin, "2PLAYERS_WITH_1CPU", true, true, true, Set2PWith1Cpu));

            AddCancelButton();
            AutoCenter();
        }

        private void Set2PWith1Cpu()
        {
            Commands.CurrentPlayModeDescription = "TWO PLAYERS WITH CPU PARTNER";
            if (GameUICommands.CreateConfigInputRequestConfirmation(Container, 2))
                return;
            // Passes 3 and 2, while the single-player entries pass 3 and 1 or 2 and 1. Every first
            // count here is above the second, unlike the equal counts in CoopFreeSelectionMenu.
            Commands.GoToHowToPlay(() => Commands.StartSelectionScreen(mMode, mPlayAction, 3, 2, false))();
        }

        private void Set1PWith2Cpu()
        {
            Commands.CurrentPlayModeDescription = "SINGLE PLAYER WITH 2 CPU PARTNER";
            Commands.StartSelectionScreen(mMode, mPlayAction, 3, 1, false);
        }

        private void Set1PWith1Cpu()
        {
            Commands.CurrentPlayModeDescription = "SINGLE PLAYER WITH CPU PARTNER";
            Commands.StartSelectionScreen(mMode, mPlayAction, 2, 1, false);
        }
    }
}
