/*
 * Gameplay settings menu with only a speed selector and a confirm button.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;



namespace BeatEmUpGame.GameUI
{
    class VsSettingsMenu : GameCascadeMenu
    {

        protected override void InitializeComponent()
        {
            AddHeader("GAMEPLAY_SETTINGS", "", "", "");

            AddSpeedSelector();

            AddDoneButton("GO_FOR_IT");

            AutoCenter();
            Y += 32; //offset
        }
    }
}
