/*
 * Each place is a Slot holding indices into mCharacters, the candidate list filtered by what the
 * save data marks as sold, together with joined and confirmed flags. On each frame Update first
 * lets unjoined human places try to claim a device and feeds the other active controls into the
 * session. It then decides which controller acts on each place, processes the places, and opens
 * the settings once every place is confirmed. While the settings layer is open it takes all input,
 * and when it empties Choose runs. Choose sets mChosen, which stops any further update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Input;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameStates
{
    /// <summary>
    /// Character selection before a mode starts. The first aHumanPlayers places are the human players', each one
    /// chosen with its own device (the others join by pressing a button); the rest are chosen in turn by the first
    /// player (all of them in solitaire mode, where that player controls every character). LEFT/RIGHT change the
    /// character, UP/DOWN the costume, accept confirms and back undoes. When every place is confirmed the mode's
    /// settings menu opens, and when it closes the players are set and aChooseEvent starts the mode.
    /// </summary>
    internal class SelectionScreen : GameStateWithPainter
    {
        /// <summary>
        /// Per-place choice; Joined matters only for human places, and Ready marks a confirmed
        /// choice.
        /// </summary>
        private class Slot
        {
            public int CharacterIndex;
            public int CostumeIndex;
            public bool Joined;
            public bool Ready;
        }

        #region Fields
        private readonly GameSession.GAME_MODE mMode;
        private readonly int mMaxPlayers;
        /// <summary>
        /// Human places are counted from index 0; in solitaire mode only place 0 can be human (see
        /// IsHumanSlot).
        /// </summary>
        private readonly int mHumanPlayers;
        private readonly bool mAllowSamePlayer;
        private readonly bool mAllowEnemies;
        private readonly Action mChooseEvent;
        private readonly bool mSolitaireMode;

        private List<Constants.CHARACTER_TYPE> mCharacters;
        private Slot[] mSlots;
        /// <summary>
        /// Non-null while the mode's settings menu is open; Update then routes input to it instead
        /// of to the places.
        /// </summary>
        private ComponentLayerGroup mSettings;
        private InputProvider mInputProvider;
        /// <summary>
        /// Set by Choose so mChooseEvent runs only once.
        /// </summary>
        private bool mChosen;

        private string mTxtTitle;
        private string mTxtJoin;
        private string mTxtReady;
        private string mTxtCpu;
        private string mTxtCostume;
        #endregion

        public SelectionScreen(GameSession.GAME_MODE aMode, int aMaxPlayers, int aHumanPlayers, bool aAllowSamePlayer, bool aAllowEnemies, Action aChooseEvent, bool aSolitaireMode)
        {
            mMode = aMode;
            mMaxPlayers = aMaxPlayers;
            mHumanPlayers = aHumanPlayers;
            mAllowSamePlayer = aAllowSamePlayer;
            mAllowEnemies = aAllowEnemies;
            mChooseEvent = aChooseEvent;
            mSolitaireMode = aSolitaireMode;
        }

        protected override void OnStart()
        {
            TransitionStart = new Commands.TransitionMethod(Commands.TransitionScreenCard);
            TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
            AutoClear = true;

            App.Inst.Log("Enters to Selection Screen (" + mMode + ", " + mMaxPlayers + " players, " + mHumanPlayers + " human)");

            // Enemies join the pool only when allowed, and characters the save data does not mark
            // as sold are dropped, so every CharacterIndex refers to this filtered list.
            Constants.CHARACTER_TYPE[] lCandidates = mAllowEnemies ? Constants.SELECTABLE_CHARACTERS : Constants.MAIN_CHARACTERS;
            mCharacters = lCandidates.Where(SaveData.Inst.IsSoldCharacter).ToList();

            GameSession lSession = GameSession.Inst;
            lSession.ResetAssignedInput();
            lSession.SolitaireMode = mSolitaireMode;
            lSession.AllowStealingControllers = mHumanPlayers <= 1;

            mSlots = new Slot[mMaxPlayers];
            for (int i = 0; i < mMaxPlayers; i++)
            {
                mSlots[i] = new Slot();
                // Starting characters are spread round-robin, e.g. with 3 places and 2 characters
                // the indices are 0, 1, 0.
                mSlots[i].CharacterIndex = i % mCharacters.Count;
            }
            // Place 0 counts as joined when a device is assigned to it or when stealing
            // controllers is allowed; the other human places join later, in Update.
            mSlots[0].Joined = lSession.TryAssignDeviceToPlayer(0) || lSession.AllowStealingControllers;

            mSettings = null;
            mInputProvider = new InputProvider();
            mChosen = false;

            mTxtTitle = Assets.TEXT_MANAGER.GetText("SELECT_CHARACTER").ToUpperInvariant();
            mTxtJoin = Assets.TEXT_MANAGER.GetText("#PRESS_START").ToUpperInvariant();
            mTxtReady = Assets.TEXT_MANAGER.GetText("READY").ToUpperInvariant();
            mTxtCpu = Assets.TEXT_MANAGER.GetText("CPU").ToUpperInvariant();
            mTxtCostume = Assets.TEXT_MANAGER.GetText("COSTUME").ToUpperInvariant();
        }

        protected override void OnEnd()
        {
        }

        #region Update
        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            // Nothing more happens once the choice is made or while a state change is pending.
            if (mChosen || SimpleGame.Inst.StateManager.HasNextState())
            {
                return;
            }

            if (mSettings != null)
            {
                UpdateSettings(aDelta);
                return;
            }

            GameSession lSession = GameSession.Inst;
            for (int i = 0; i < mMaxPlayers; i++)
            {
                // An unjoined human place tries each frame to claim a device; on success it joins
                // with the select sound, and its controls are not processed on that frame.
                if (IsHumanSlot(i) && !mSlots[i].Joined && lSession.TryAssignDeviceToPlayer(i, false))
                {
                    mSlots[i].Joined = true;
                    UICommands.PlaySound(Assets.SND_MENU_SELECT);
                }
                else if (IsHumanSlot(i) && mSlots[i].Joined || i == 0)
                {
                    lSession.ProcessControl(i, lSession.Controllers[i]);
                }
            }

            // who chooses each place is decided before any place changes, so one press counts once
            VirtualController[] lControllers = new VirtualController[mMaxPlayers];
            for (int i = 0; i < mMaxPlayers; i++)
            {
                lControllers[i] = GetController(i);
            }
            for (int i = 0; i < mMaxPlayers; i++)
            {
                if (lControllers[i] != null)
                {
                    // The leader flag is true for place 0 and for places chosen by the first
                    // player, which lets Escape act as back for them.
                    ProcessSlot(i, lControllers[i], i == 0 || !IsHumanSlot(i));
                }
            }

            // With every place confirmed, the settings open, or Choose runs directly for modes
            // without settings.
            if (mSlots.All(s => s.Ready))
            {
                OpenSettings();
            }
        }

        private bool IsHumanSlot(int aIndex)
        {
            // E.g. with 2 humans, places 0 and 1 are human; in solitaire mode only place 0 can be,
            // whatever mHumanPlayers says.
            return aIndex < mHumanPlayers && !(mSolitaireMode && aIndex > 0);
        }

        /// <summary>
        /// The controller that chooses the place now: its player's, or the first player's for the other places when
        /// their turn comes; null when nobody chooses it now.
        /// </summary>
        private VirtualController GetController(int aIndex)
        {
            if (IsHumanSlot(aIndex))
            {
                return mSlots[aIndex].Joined ? GameSession.Inst.Controllers[aIndex] : null;
            }

            // Places chosen in turn wait until the first player has joined.
            if (!mSlots[0].Joined)
            {
                return null;
            }

            // Such a place becomes active only when every earlier place is confirmed; e.g. with 1
            // human and 3 places, place 2 is chosen only after places 0 and 1 are ready.
            for (int i = 0; i < aIndex; i++)
            {
                if (!mSlots[i].Ready)
                {
                    return null;
                }
            }
            return GameSession.Inst.Controllers[0];
        }

        private void ProcessSlot(int aIndex, VirtualController aController, bool aLeader)
        {
            Slot lSlot = mSlots[aIndex];
            // Back is bk or spc, plus the Escape key for leader places.
            bool lBack = aController.IsPressed("bk") || aController.IsPressed("spc") || aLeader && Keyboard.IsPressed(Key.Escape);

            if (lSlot.Ready)
            {
                // A confirmed place is undone only if it is the last one its controller confirmed,
                // so the first player steps back through the places chosen in turn in reverse
                // order.
                if (lBack && IsLastReadyOfController(aIndex))
                {
                    lSlot.Ready = false;
                    UICommands.PlaySound(Assets.SND_MENU_CANCEL);
                }
                return;
            }

            if (lBack)
            {
                // Back on an unconfirmed place leaves the screen only from place 0; other places
                // ignore it.
                if (aIndex == 0)
                {
                    UICommands.PlaySound(Assets.SND_MENU_CANCEL);
                    Commands.GoBackToTitleLastPosition();
                }
                return;
            }

            if (aController.IsPressedLeft() || aController.IsPressedRight())
            {
                int lCount = mCharacters.Count;
                // Adding the count avoids a negative modulo: with 4 characters, left from index 0
                // gives (0 - 1 + 4) % 4 = 3. The costume resets to 0 because each character has
                // its own costume list.
                lSlot.CharacterIndex = (lSlot.CharacterIndex + (aController.IsPressedLeft() ? -1 : 1) + lCount) % lCount;
                lSlot.CostumeIndex = 0;
                UICommands.PlaySound(Assets.SND_MENU_MOVE);
            }
            else if (aController.IsPressedUp() || aController.IsPressedDown())
            {
                ChangeCostume(lSlot, aController.IsPressedUp() ? -1 : 1);
            }
            else if (aController.IsPressed("atk") || aController.IsPressed("jmp") || aController.IsPressed("st"))
            {
                // When duplicates are not allowed, confirming a character that another confirmed
                // place already holds is refused with the invalid sound.
                if (!mAllowSamePlayer && IsTaken(aIndex, lSlot.CharacterIndex))
                {
                    UICommands.PlaySound(Assets.SND_INVALID);
                    return;
                }

                lSlot.Ready = true;
                SaveData.Inst.ViewCharacter(mCharacters[lSlot.CharacterIndex]);
                UICommands.PlaySound(Assets.SND_MENU_SELECT);
            }
        }

        /// <summary>
        /// Back undoes the last place the controller confirmed: a human player's own place, or for the first player
        /// the last confirmed of the places chosen in turn.
        /// </summary>
        private bool IsLastReadyOfController(int aIndex)
        {
            // Human places other than 0 each have their own controller, so their confirmed place
            // is always that controller's last.
            if (IsHumanSlot(aIndex) && aIndex > 0)
            {
                return true;
            }

            // Otherwise, a later confirmed place chosen in turn means this one is not the last;
            // e.g. with places 1 and 2 both ready, only place 2 can be undone.
            for (int i = aIndex + 1; i < mMaxPlayers; i++)
            {
                if (!IsHumanSlot(i) && mSlots[i].Ready)
                {
                    return false;
                }
            }
            return true;
        }

        private void ChangeCostume(Slot aSlot, int aDirection)
        {
            Constants.CHARACTER_TYPE lCharacter = mCharacters[aSlot.CharacterIndex];
            string[] lCostumes = Constants.GetCostumeList(lCharacter);
            if (lCostumes == null)
            {
                return;
            }

            int lCostume = aSlot.CostumeIndex;
            // The do-while moves at least one step and skips costumes that are not owned; e.g.
            // with 3 costumes at index 0, UP gives (0 - 1 + 3) % 3 = 2, and if costume 2 is not
            // owned it goes on to 1.
            do
            {
                lCostume = (lCostume + aDirection + lCostumes.Length) % lCostumes.Length;
            }
            while (!SaveData.Inst.IsCostumeOwned(lCharacter, lCostume));

            // The move sound plays only when the costume actually changed.
            if (lCostume != aSlot.CostumeIndex)
            {
                aSlot.CostumeIndex = lCostume;
                UICommands.PlaySound(Assets.SND_MENU_MOVE);
            }
        }

        private bool IsTaken(int aIndex, int aCharacterIndex)
        {
            for (int i = 0; i < mMaxPlayers; i++)
            {
                // Only confirmed places count as holding a character, so two places may browse the
                // same one.
                if (i != aIndex && mSlots[i].Ready && mSlots[i].CharacterIndex == aCharacterIndex)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Settings and choice
        /// <summary>
        /// Opens the settings menu of the mode (none for the modes without settings).
        /// </summary>
        private void OpenSettings()
        {
            UIComponent lMenu = null;
            switch (mMode)
            {
                case GameSession.GAME_MODE.STORY:
                    // Story settings are told whether there is more than one place.
                    lMenu = new GameplaySettingsMenu(mMaxPlayers > 1);
                    break;
                case GameSession.GAME_MODE.TRAINING:
                    // Training settings get place 0's chosen character.
                    lMenu = new TrainingSelect(mCharacters[mSlots[0].CharacterIndex]);
                    break;
                case GameSession.GAME_MODE.VS:
                    lMenu = new VsSettingsMenu();
                    break;
            }

            // Modes without a menu make the choice at once.
            if (lMenu == null)
            {
                Choose();
                return;
            }

            mSettings = GameUICommands.CreateComponentLayer(lMenu);
        }

        private void UpdateSettings(float aDelta)
        {
            mInputProvider.ProcessInput(aDelta);
            mSettings.Update(aDelta);
            mSettings.Process(mInputProvider, aDelta);

            // When the menu closes the layer has no top component left, which ends the settings
            // and makes the choice.
            if (mSettings.TopComponent == null)
            {
                Choose();
            }
        }

        /// <summary>
        /// Sets the chosen characters, costumes and CPU players and starts the mode.
        /// </summary>
        private void Choose()
        {
            mChosen = true;

            // The array is sized by MAX_PLAYERS, so the three-argument SetActivePlayers gets null
            // for places beyond mMaxPlayers.
            string[] lKeys = new string[Constants.MAX_PLAYERS];
            for (int i = 0; i < mMaxPlayers; i++)
            {
                lKeys[i] = mCharacters[mSlots[i].CharacterIndex].ToString().ToLowerInvariant();
            }
            Commands.SetActivePlayers(lKeys[0], lKeys[1], lKeys[2]);

            for (int i = 0; i < mMaxPlayers; i++)
            {
                int lCostume = mSlots[i].CostumeIndex;
                // Costume index 0 gives an empty skin string; any other gives c and the 1-based
                // number, e.g. index 2 gives c3.
                Globals.SetGlobalString("skin_player" + (i + 1), lCostume > 0 ? "c" + (lCostume + 1) : "");
                // The CPU flag is set for non-human places, except in solitaire mode, where the
                // first player controls them.
                Globals.SetGlobalBool("player" + (i + 1) + "_cpu", !IsHumanSlot(i) && !mSolitaireMode);
                // Only three characters have counters; choosing any other character counts
                // nothing.
                CountSelection(mCharacters[mSlots[i].CharacterIndex]);
            }

            App.Inst.Log("Characters chosen: " + string.Join(", ", lKeys.Take(mMaxPlayers)));
            mChooseEvent();
        }

        private static void CountSelection(Constants.CHARACTER_TYPE aCharacter)
        {
            switch (aCharacter)
            {
                case Constants.CHARACTER_TYPE.GAL:
                    SaveData.Inst.GalSelectedCount++;
                    break;
                case Constants.CHARACTER_TYPE.MINOTAUR:
                    SaveData.Inst.MinotaurSelectedCount++;
                    break;
                case Constants.CHARACTER_TYPE.MASTER:
                    SaveData.Inst.MasterSelectedCount++;
                    break;
            }
        }
        #endregion

        #region Paint
        protected override void Paint(Painter g)
        {
            g.DrawGradient(Assets.SURFACE_INGAME.FullRect, false, Palette.Nes.BLUE_LV1, Palette.BLACK, 1f, 1f);

            Commands.DrawTextLine(g, mTxtTitle, Assets.FNT_RAGE, Constants.SCREEN_WIDTH / 2, 12, Palette.WHITE, 1f, Alignment.CENTER);

            // The places split the screen width evenly, each centred in its column; e.g. 3 places
            // on 320 pixels sit at x 53, 159 and 265.
            int lWidth = Constants.SCREEN_WIDTH / mMaxPlayers;
            for (int i = 0; i < mMaxPlayers; i++)
            {
                PaintSlot(g, i, lWidth * i + lWidth / 2, 72);
            }

            if (mSettings != null)
            {
                // The settings menu is drawn over the places.
                mSettings.Draw(g, StateTime);
            }
        }

        private void PaintSlot(Painter g, int aIndex, int aX, int aY)
        {
            Slot lSlot = mSlots[aIndex];
            ImageFont lFont = Assets.FNT_CLEAN_BOLD;
            // A place shows as being chosen when a controller acts on it now and it is not yet
            // confirmed.
            bool lChoosing = GetController(aIndex) != null && !lSlot.Ready;
            float lBlink = 0.75f + MathBasics.Sin(Commands.GetLoopRad(StateTime, 2f)) * 0.25f;

            string lLabel = (aIndex + 1) + "P";
            // Non-human places read CPU, except in solitaire mode, where they keep their number.
            if (!IsHumanSlot(aIndex) && !mSolitaireMode)
            {
                lLabel = mTxtCpu;
            }
            Commands.DrawTextLine(g, lLabel, Assets.FONT_SMALL, aX, aY, Palette.YELLOW, 1f, Alignment.CENTER);

            // An unjoined human place shows only the blinking join prompt.
            if (IsHumanSlot(aIndex) && !lSlot.Joined)
            {
                Commands.DrawTextLine(g, mTxtJoin, Assets.FONT_SMALL, aX, aY + 32, Palette.WHITE, lBlink, Alignment.CENTER);
                return;
            }

            Constants.CHARACTER_TYPE lCharacter = mCharacters[lSlot.CharacterIndex];
            // Confirmed places draw white, the place being chosen light orange, and the others
            // gray.
            Color lColor = lSlot.Ready ? Palette.WHITE : lChoosing ? Palette.LIGHT_ORANGE : Palette.GRAY;
            string lName = Commands.GetCharacterName(lCharacter).ToUpperInvariant();
            if (lChoosing)
            {
                lName = "< " + lName + " >";
            }
            Commands.DrawTextOnPanel(g, lName, lFont, aX, aY + 24, Palette.BLACK, lColor, lColor, 0.75f, 1f, Alignment.CENTER);

            if (SaveData.Inst.IsNewCharacter(lCharacter))
            {
                Commands.DrawNew(g, StateTime, aX, aY + 12, 1f);
            }

            // The costume number is shown 1-based, and only for characters that have a costume
            // list.
            if (Constants.GetCostumeList(lCharacter) != null)
            {
                Commands.DrawTextLine(g, mTxtCostume + " " + (lSlot.CostumeIndex + 1), Assets.FONT_SMALL, aX, aY + 44, lColor, 1f, Alignment.CENTER);
            }

            if (lSlot.Ready)
            {
                Commands.DrawTextLine(g, mTxtReady, Assets.FONT_SMALL, aX, aY + 64, Palette.GREEN, lBlink, Alignment.CENTER);
            }
        }
        #endregion
    }
}
