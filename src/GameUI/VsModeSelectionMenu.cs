/*
 * Offers three versus modes, each starting the versus selection screen with a mode number: 0 for
 * CPU vs CPU, 1 for one player and 2 for two players.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;



namespace BeatEmUpGame.GameUI
{
    class VsModeSelectionMenu : GameCascadeMenu
    {
        public VsModeSelectionMenu()
        {
        }

        protected override void InitializeComponent()
        {
            AddHeader("VS_MODE_SELECTOR", "", "", "");

            AddOption("1P_VS_CPU", SetSinglePlayerMode);
            AddOption("1P_VS_2P", SetTwoPlayersMode);
            AddOption("CPU_VS_CPU", SetWatchMode);

            AddCancelButton();
            AutoCenter();
        }

        private void SetWatchMode()
        {
            Commands.StartSelectionScreenVs(0);
        }

        private void SetTwoPlayersMode()
        {
            // When the input-configuration helper returns true, the two-player screen is not
            // started here.
            if (GameUICommands.CreateConfigInputRequestConfirmation(Container, 2))
            {
                return;
            }
            Commands.StartSelectionScreenVs(2);

        }

        private void SetSinglePlayerMode()
        {
            Commands.StartSelectionScreenVs(1);
        }

    }
}
