/*
 * A menu for choosing how many people play a mode. Each option stores a description in
 * Commands.CurrentPlayModeDescription and opens the selection screen, either directly or through
 * Commands.GoToHowToPlay. The two- and three-player choices first call
 * GameUICommands.CreateConfigInputRequestConfirmation and stop when it returns true. The
 * CPU-assist and solitaire options push submenus with the same mode, and a starting-stage selector
 * appears only when the Program flags or F1 in a testing build allow it.
 */
using System;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Framework;

namespace BeatEmUpGame.GameUI
{
    class CoopFreeSelectionMenu : GameCascadeMenu
    {
        private GameSession.GAME_MODE mMode;
        /// <summary>
        /// Set only for GameSession.GAME_MODE.STORY; any other mode leaves it null, and that null
        /// is passed on to StartSelectionScreen.
        /// </summary>
        private Action mPlayAction;

        public CoopFreeSelectionMenu(GameSession.GAME_MODE aMode)
        {
            mMode = aMode;
            switch (aMode)
            {
                case GameSession.GAME_MODE.STORY:
                    mPlayAction = Commands.StartStoryMode;
                    break;
            }
        }

        /// <summary>
        /// The stage selector writes to Program.FORCE_FIRST_STAGE and is primed with its default at
        /// once, so a stage is forced even if the player never changes it. The last two options
        /// pass whether their shop item is sold.
        /// </summary>
        protected override void InitializeComponent()
        {
            AddHeader("CONTROL_ASSIGNATION_MENU");
            
            if(Program.MUSIC_TESTING || Program.ENABLE_EDITORS || Program.ENABLE_STAGE_SELECTION || (Program.TESTING_VERSION && Keyboard.IsDown(Key.F1)))
            {
                AddSelector("STARTING_STAGE", "warehouse_on_fire", Constants.DEBUG_SELECTABLE_LEVELS, (string obj) => { SetTestingStage(obj); });
                SetTestingStage("warehouse_on_fire");
            }
            
            AddOption("SINGLE_PLAYER_MODE",         Commands.GoToHowToPlay(SetSinglePlayerMode));
            AddOption("TWO_PLAYERS_MODE",           SetTwoPlayersMode);
            AddOption("THREE_PLAYERS_MODE",         SetThreePlayersMode);
            AddOption("CPU_ASSIST_MODES",           GoToCpuAssistModes,     SaveData.Inst.IsSold(Constants.SHOP_ITEM.STORY_CPU_PARTNERS));
            AddOption("SOLITAIRE_MULTY_MODE",       GoToCpuSolitaireModes,  SaveData.Inst.IsSold(Constants.SHOP_ITEM.STORY_SOLITAIRE_COOP));

            AddCancelButton();
            AutoCenter();
        }

        private void SetTestingStage(string obj)
        {
            // This is a static on Program, so the choice outlives this menu.
            Program.FORCE_FIRST_STAGE = obj;
        }

        private void GoToCpuSolitaireModes()
        {
            Container.Push(new SolitaireModeMenu(mMode));
        }

        private void GoToCpuAssistModes()
        {
            Container.Push(new CpuAssistModeSelection(mMode));
        }

        private void SetThreePlayersMode()
        {
            Commands.CurrentPlayModeDescription = "THREE PLAYERS";
            // A true result means a confirmation was pushed instead, so nothing else runs.
            // Otherwise, the trailing () invokes the GoToHowToPlay wrapper immediately.
            if (GameUICommands.CreateConfigInputRequestConfirmation(Container, 3))
                return;
            Commands.GoToHowToPlay( ()=> Commands.StartSelectionScreen(mMode, mPlayAction, 3, 3))();
        }

        private void SetTwoPlayersMode()
        {
            Commands.CurrentPlayModeDescription = "TWO PLAYERS";

            if (GameUICommands.CreateConfigInputRequestConfirmation(Container, 2))
                return;
            Commands.GoToHowToPlay(()=> Commands.StartSelectionScreen(mMode, mPlayAction, 2, 2))();
        }

        private void SetSinglePlayerMode()
        {
            Commands.CurrentPlayModeDescription = "SINGLE PLAYER";
            // Skips the confirmation. The menu option already wraps this method in GoToHowToPlay
            // in InitializeComponent.
            Commands.StartSelectionScreen(mMode, mPlayAction, 1, 1);
        }
    }
}
