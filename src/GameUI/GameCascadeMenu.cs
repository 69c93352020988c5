/*
 * Base for the game's cascade menus. It sets the default skin and a 192-pixel width, and gives
 * subclasses helpers that build the usual entries from text keys: titles, action options,
 * selectors over fixed or comma-separated value lists, done and cancel buttons, and a
 * back-to-title option. The subclasses shown add their entries this way and call AutoCenter last.
 */
using System;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// The game's menus: a cascade menu with the game skin and builders for its usual entries.
    /// </summary>
    abstract class GameCascadeMenu : CascadeMenu
    {
        private const int DEFAULT_WIDTH = 192;

        protected GameCascadeMenu()
        {
            Skin = UISkin.Default;
            Width = DEFAULT_WIDTH;
        }

        /// <summary>
        /// The header is the menu title, with up to three arguments passed on to SetTitle.
        /// </summary>
        protected void AddHeader(string aTextKey, string aArg0 = "", string aArg1 = "", string aArg2 = "")
        {
            SetTitle(aTextKey, aArg0, aArg1, aArg2);
        }

        protected void AddOption(string aTextKey, Action aAction, bool aEnabled = true)
        {
            AddComponent(new TextItem(Skin, aTextKey, true, aEnabled, true, aAction));
        }

        protected Selector AddSelector(string aTextKey, string aCurrentValue, string[] aValues, Action<string> aAction)
        {
            // The selector gets the menu's Width as it is at the time of the call.
            Selector lSelector = new Selector(Skin, aTextKey, true, aCurrentValue, aAction, aValues, Width);
            AddComponent(lSelector);
            return lSelector;
        }

        protected Selector AddDifficultySelector()
        {
            int lIndex;
            string lValues;
            // GameUICommands supplies the starting index and the comma-separated keys. The speed
            // and extra-HUD selectors below follow the same pattern with their own setters.
            GameUICommands.GetAvailableDifficultyKeys(out lIndex, out lValues);
            return AddCsvSelector("DIFFICULTY", lIndex, lValues, GameUICommands.SetDifficulty);
        }

        protected Selector AddSpeedSelector()
        {
            int lIndex;
            string lValues;
            GameUICommands.GetAvailableSpeedKeys(out lIndex, out lValues);
            return AddCsvSelector("GAME_SPEED", lIndex, lValues, GameUICommands.SetSpeed);
        }

        protected Selector AddExtraHudSelector()
        {
            int lIndex;
            string lValues;
            GameUICommands.GetAvailableExtraHud(out lIndex, out lValues);
            return AddCsvSelector("EXTRA_HUD", lIndex, lValues, GameUICommands.SetExtraHud);
        }

        private Selector AddCsvSelector(string aTextKey, int aIndex, string aCsvValues, Action<string> aAction)
        {
            Selector lSelector = new Selector(Skin, aTextKey, true, aIndex, aAction, aCsvValues, Width);
            AddComponent(lSelector);
            return lSelector;
        }

        protected void AddDoneButton(string aTextKey = "DONE")
        {
            // Done and cancel both close and pop this menu, and each is made the menu's cancel
            // component.
            AddComponent(new TextItem(Skin, aTextKey, true, true, false, CloseAndPop));
            SetLastAsCancelComponent();
        }

        protected void AddCancelButton()
        {
            AddComponent(new TextItem(Skin, "CANCEL", true, true, false, CloseAndPop));
            SetLastAsCancelComponent();
        }

        /// <summary>
        /// Leaves the game for the title screen, straight away or after a confirmation when progress would be lost.
        /// </summary>
        protected void AddInGameBackToTitleOption(bool aDirect)
        {
            // With aDirect the option runs the back-to-main-state command at once. Otherwise it
            // pushes a confirmation pop-up that runs the same command on confirm.
            if (aDirect)
            {
                AddOption("BACK_TO_TITLE", Commands.BackToMainStateByDecision);
            }
            else
            {
                AddOption("BACK_TO_TITLE", () =>
                {
                    Container.Push(new ConfirmationPopUp("TITLE_SURE_BACK_TO_TITLE?", "MSG_SURE_BACK_TO_TITLE?", false, Commands.BackToMainStateByDecision));
                });
            }
        }

        protected void AutoCenter()
        {
            GameUICommands.CenterComponentInScreen(this);
        }
    }
}
