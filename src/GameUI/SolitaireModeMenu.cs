/*
 * Offers a solitaire choice between controlling two or three characters; each entry passes through
 * the how-to-play screen, then opens character selection with that count and the stored play
 * action.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using System;

namespace BeatEmUpGame.GameUI
{
    class SolitaireModeMenu : GameCascadeMenu
    {
        GameSession.GAME_MODE mMode;
        Action mPlayAction;

        public SolitaireModeMenu(GameSession.GAME_MODE aMode)
        {
            mMode = aMode;

            // Only story mode has a play action; any other mode throws before the menu is built.
            if (aMode == GameSession.GAME_MODE.STORY)
            {
                mPlayAction = Commands.StartStoryMode;
            }
            else
            {
                throw new ArgumentOutOfRangeException("aMode");
            }
        }

        protected override void InitializeComponent()
        {
            AddHeader("SOLITAIRE_CHARACTER_AMOUNT_MENU");
            AddComponent(new TextItem(this.Skin, "SOLITAIRE_TWO_CHARACTERS_MODE", true, true, true,
                    Commands.GoToHowToPlay(SetTwoPlayersMode)));
            AddComponent(new TextItem(this.Skin, "SOLITAIRE_THREE_CHARACTERS_MODE", true, true, true,
                 Commands.GoToHowToPlay(SetThreePlayersMode)));
            AddCancelButton();
            AutoCenter();
        }

        private void SetThreePlayersMode()
        {
            Commands.CurrentPlayModeDescription = "SINGLE PLAYER CONTROLING THREE PLAYERS";
            Commands.StartSelectionScreen(mMode, mPlayAction, 3, 1, false, false, true);
        }
        private void SetTwoPlayersMode()
        {
            Commands.CurrentPlayModeDescription = "SINGLE PLAYER CONTROLING TWO PLAYERS";
            Commands.StartSelectionScreen(mMode, mPlayAction, 2, 1, false, false, true);
        }
    }
}
