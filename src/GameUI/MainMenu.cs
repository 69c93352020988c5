/*
 * Builds and runs the game's main title menu: a vertical stack of selectable banners, each tied to
 * an action, plus an animated preview panel for whichever entry is highlighted. The constructor
 * fills mEntries through AddEntry, which also appends a preview channel to mInfoByItem at the same
 * index. Each frame, Process refreshes every entry's Enabled flag and turns button presses into
 * Select calls or entry actions. Update eases the selection, bump offset and preview values, and
 * Draw paints the mist backdrop, the preview through DrawInfo and the banners from those eased
 * values. The static SelectedIndex carries the highlighted entry from one instance to the next.
 */
namespace BeatEmUpGame.GameUI
{
    using IxnoNix.Core;
    using IxnoNix.Framework;
    using IxnoNix.Framework.Utils;
    using BeatEmUpGame.Scripts;
    using BeatEmUpGame.UI;
    using IxnoNix.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using MathConstants = IxnoNix.Core.MathBasics;

    /// <summary>
    /// Menu component whose selection state has three layers: the raw position mSelectedEntry, the
    /// animated value in mSelectionTween, and per-entry and per-preview fade values. Update must
    /// run for the eased values read by Draw to move, and Process must run at least once before any
    /// entry counts as enabled.
    /// </summary>
    class MainMenuComponent : UI.UIComponent
    {
        /// <summary>
        /// Switches between a wrapping list and a clamped list. It starts false and nothing in this
        /// class assigns it, so the clamped branches in Select, GetFinalEntryIndex, Process and
        /// Draw are the ones taken.
        /// </summary>
        bool LOOP = false;

        /// <summary>
        /// Entries in display order. The same index addresses mInfoByItem, so the two lists must
        /// only grow together, through AddEntry.
        /// </summary>
        List<Entry> mEntries = new List<Entry>();
        /// <summary>
        /// Raw selection position. In clamped mode Select can push it out of range for a moment and
        /// then writes it back to the clamped index. In wrapping mode it may pass either end and is
        /// folded by GetFinalEntryIndex wherever an entry is looked up.
        /// </summary>
        int mSelectedEntry;

        /// <summary>
        /// Animated selection value that Draw reads as the scroll position. It starts at 0, and
        /// Select moves it toward the new index over 0.25 units of time, or at once for an instant
        /// move, with BounceInterpolation shaping the curve.
        /// </summary>
        Tweener<float> mSelectionTween = new Tweener<float>(0, BounceInterpolation);

        float mSelectionValue;
        /// <summary>
        /// Vertical bump after a blocked move. Select sets it to the step times 0.1, Update passes
        /// it to MoveValue toward 0 with step delta, and Draw shifts every banner by it times 40
        /// pixels. A blocked step of +1 therefore starts the list 4 pixels lower before it settles.
        /// </summary>
        float mOffsetY;
        /// <summary>
        /// Running sum of the delta values passed to Update. Draw and the preview painters use it
        /// for intro ramps, such as the backdrop darkening over the first 0.5 and the banner slide
        /// over the first 1.0, and for looping colours.
        /// </summary>
        float mTime;

        /// <summary>
        /// Localized navigation hint shown in the input help panel at the bottom of Draw.
        /// </summary>
        string mTxtNavigateTip;

        /// <summary>
        /// Makes the first call of Process that passes the focus check return without reading any
        /// button.
        /// </summary>
        bool mFirstProcess = true;

        /// <summary>
        /// One fade value per INFO member, indexed by the enum's integer value. Update raises the
        /// selected entry's channel and lowers the others, and DrawInfo paints every channel still
        /// above 0.
        /// </summary>
        float[] mInfoValues;
        bool[] mInfoVisibilty;

        /// <summary>
        /// Preview channel for each entry, parallel to mEntries. The value -1 is AddEntry's default
        /// and is used by the debug entries; it matches no channel, so selecting such an entry lets
        /// every preview fade out.
        /// </summary>
        List<int> mInfoByItem = new List<int>();

        /// <summary>
        /// Shared by all instances. Select writes the clamped index here and the constructor
        /// replays it, so a new menu opens on the entry that was highlighted when the last one was
        /// left.
        /// </summary>
        public static int SelectedIndex;

        /// <summary>
        /// The title strings in these fields are loaded and upper-cased on first use by their
        /// preview painter and then reused for the life of this instance.
        /// </summary>
        string mTxtTips;
        string mTxtArcadeMode;
        string mTxtEndingList;
        string mTxtVsMode;

        /// <summary>
        /// Two animation frames per character for the training preview, loaded together by
        /// DrawBelts the first time it runs with that item sold.
        /// </summary>
        Image mImgChibiGal1;
        Image mImgChibiGal2;
        Image mImgChibiMinotaur1;
        Image mImgChibiMinotaur2;
        Image mImgChibiMaster1;
        Image mImgChibiMaster2;

        string mTxtTrainingRank;
        string mTxtTrainingTitle;
        string mTxtScoreAttack;
        string mTxtShop;
        string mTxtSettings;
        string mTxtLanguage1;
        string mTxtLanguage2;
        string mTxtCredits;
        string mTxtLeave;

        /// <summary>
        /// The order of the AddEntry calls fixes both the on-screen order and the index that
        /// SelectedIndex refers to, so adding, removing or moving an entry changes which entry a
        /// stored index points at.
        /// </summary>
        public MainMenuComponent()
        {
            Skin = UI.UISkin.Default;

            mTxtNavigateTip = Assets.TEXT_MANAGER.GetText("PAD_HELP_NAVIGATE_OVER_OPTIONS");

            // Sized from the enum so every INFO member has a fade slot, including members no entry
            // uses. With the fifteen members declared below, this gives fifteen slots.
            mInfoValues = new float[Enum.GetValues(typeof(INFO)).Length];
            mInfoVisibilty = new bool[mInfoValues.Length];
                        

            // Debug entries go first and carry no preview channel. When they are present, every
            // later entry's index is two higher.
            if (Program.ENABLE_EDITORS == true)
            {
                AddEntry("DEBUG STATE", Commands.GoToTestStage);
                AddEntry("DEBUG CHEATS", () => 
                {
                    Container.Push(new DebugCheats(0));
                });
            }

            // An entry with a null condition becomes enabled on the first Process call, provided
            // its action is not null.
            AddEntry("#Arcade Mode", GoToStoryMode, null, null, (int)INFO.ARCADE);

            // Enabled only once SaveData reports at least one ending. DrawEndingsInfo uses the
            // same check to choose between the ending chart and the unknown preview.
            AddEntry("#Ending List", EndingListAction, null, BeatEmUpGame.Data.SaveData.Inst.HasAnyEnding, (int) INFO.ENDINGS);

            if (Program.EVENT_DEMO == false)
            {
                // Training, Battle and Score Attack each use a condition from
                // Commands.ConditionIsSold for their shop item. Their preview painters test IsSold
                // on the same item before showing anything other than the unknown panel.
                AddEntry("#Training", GoToTrainingMode, null, Commands.ConditionIsSold(Constants.SHOP_ITEM.TRAINING), (int)INFO.BELTS);
            }            

            if (Program.EVENT_DEMO == false)
            {
                // IsVsModeNew decides whether Draw adds the new marker to this banner. GoToVsMode
                // records a view of the same item before opening the mode menu.
                AddEntry("#Battle", GoToVsMode, IsVsModeNew, Commands.ConditionIsSold(Constants.SHOP_ITEM.VS_MODE), (int)INFO.BATTLE);
            }

            if (Program.EVENT_DEMO == false)
            {
                AddEntry("#Score Attack", GoToScoreAttack, null, Commands.ConditionIsSold(Constants.SHOP_ITEM.SCORE_ATTACK), (int)INFO.SCORE_ATTACK);
            }            

            if (Program.EVENT_DEMO == false)
            {
                // The new marker here comes from the shop folder's own check rather than from one
                // item's state.
                AddEntry("#Shop", GoToShop, BeatEmUpGame.GameUI.Shop.ShopFolder.IsAnyNewInMain, null, (int)INFO.SHOP);
            }

            AddEntry("#Settings", GoToSettings, null, null, (int)INFO.SETTINGS);
            AddEntry("#Language", GoToLanguageMenu, null, null, (int) INFO.LANGUAGE);


            AddEntry("#Credits", ShowCredits, null, null, (int)INFO.CREDITS);
            // Both branches open the same confirmation texts. They differ only in the command run
            // on confirm: returning to the main state in event demo builds, ending the game
            // otherwise.
            AddEntry("#Quit Game", () =>
            {
                if (Program.EVENT_DEMO)
                {
                    Container.Push(new ConfirmationPopUp("TITLE_SURE_QUIT?", "MSG_SURE_QUIT?", false, Commands.BackToMainState, null, Constants.SCREEN_WIDTH / 2, "", "", ""));
                }
                else 
                {
                    Container.Push(new ConfirmationPopUp("TITLE_SURE_QUIT?", "MSG_SURE_QUIT?", false, Commands.EndGame, null, Constants.SCREEN_WIDTH / 2, "", "", ""));
                }
            }, null, null, (int)INFO.LEAVE);


            Enabled = true;
            IsSelectable = true;

            // mSelectedEntry is still 0 here, so adding SelectedIndex as a relative step lands on
            // the stored entry. The instant flag skips the tween animation and the move sound. If
            // the stored index is past the end, it is clamped to the last entry, and the
            // blocked-move branch sets mOffsetY from the whole step.
            Select(SelectedIndex, true);
        }

        void EndingListAction()
        {
        }

        /// <summary>
        /// Drives the new marker on the Battle banner.
        /// </summary>
        bool IsVsModeNew()
        {
            return BeatEmUpGame.Data.SaveData.Inst.IsNewItem(Constants.SHOP_ITEM.VS_MODE);
        }

        void GoToTimeAttack()
        {
            // Opens the extra-mode menu in time-attack mode on top of this one.
            Container.Push(new ExtraModeMenu(BeatEmUpGame.Data.GameSession.GAME_MODE.TIME_ATTACK));
        }

        void GoToScoreAttack()
        {
            // Stores 180 under "mode_time" in the global number table before the score attack
            // selection screen starts.
            Globals.SetGlobalNumber("mode_time", 180);
            Commands.StartSelectionScreenScoreAttack();
        }

        void GoToUnderContructionContent()
        {
            // Shows the under-construction message on this component's container.
            GameUICommands.ShowUnderConstructionMessage(Container);
        }

        void GoToTips()
        {
            // Opens the shop folder on its tips section.
            Container.Push(new BeatEmUpGame.GameUI.Shop.ShopFolder(BeatEmUpGame.GameUI.Shop.ShopFolder.SECTION_TYPE.TIPS));
        }

        /// <summary>
        /// Scans entries in list order and stops at the first whose new-content evaluator returns
        /// true. It passes that index to Select, which treats its argument as a step from the
        /// current position.
        /// </summary>
        void TrySelectFirstNew()
        {
            for (int i = 0; i < mEntries.Count; i++)
            {
                Entry entry = mEntries[i];
                if (entry.NewContentEvaluator != null && entry.NewContentEvaluator.Invoke() == true)
                {
                    Select(i);
                    return;
                }
            }
        }

        void GoToShop()
        {
            BeatEmUpGame.Commands.GoToShop();
        }

        void GoToTrainingMode()
        {
            // Starts the character selection screen in training mode and hands it
            // Commands.StartTrainingMode to run afterward.
            Commands.StartSelectionScreen(BeatEmUpGame.Data.GameSession.GAME_MODE.TRAINING, Commands.StartTrainingMode, 1, 1);
        }

        void GoToLanguageMenu()
        {
            Container.Push(new LanguageSelectionMenu());
        }

        void GoToVsMode()
        {
            // The view is written to SaveData before the menu opens. IsVsModeNew reads the same
            // item's state through IsNewItem.
            BeatEmUpGame.Data.SaveData.Inst.ViewItem(Constants.SHOP_ITEM.VS_MODE);
            Container.Push(new VsModeSelectionMenu());
        }

        void ShowCredits()
        {
            Container.Push(new CreditsComponent());
        }

        void GoToStoryMode()
        {
            // The Arcade Mode entry opens the co-op selection menu with GAME_MODE.STORY.
            Container.Push(new CoopFreeSelectionMenu(BeatEmUpGame.Data.GameSession.GAME_MODE.STORY));
        }

        void GoToSettings()
        {
            Container.Push(new SettingsMenu());
            // The push must come first, because CenterComponent works on Container.TopComponent,
            // which is the settings menu only after it has been pushed.
            UI.UICommands.CenterComponent(Container.TopComponent);
        }

        /// <summary>
        /// Exposes mTime, the delta accumulated since this component was created.
        /// </summary>
        public float ActiveTime { get { return mTime; } }

        /// <summary>
        /// Each member's integer value is both an index into mInfoValues and a case label in
        /// DrawInfo. TIPS, UNKNOW, SURVIVAL, TIME_ATTACK and CHALLENGE are attached to no entry in
        /// the constructor, so their channels never leave 0.
        /// </summary>
        enum INFO
        {
            BELTS,
            ENDINGS,
            TIPS,
            SHOP,
            ARCADE,
            UNKNOW,
            SETTINGS,
            CREDITS,
            LEAVE,
            BATTLE,
            LANGUAGE,

            SURVIVAL,
            TIME_ATTACK,
            CHALLENGE,
            SCORE_ATTACK,
        }

        /// <summary>
        /// Runs the per-frame animation whatever the focus; input handling lives in Process.
        /// </summary>
        public override void Update(float delta)
        {
            base.Update(delta);

            mTime += delta;

            mOffsetY = MathBasics.MoveValue(mOffsetY, 0, delta);
            mSelectionTween.Update(delta);

            // The lookup goes through GetFinalEntryIndex, so both the info index and the fade
            // index stay inside the lists even when the raw position does not.
            int selected = GetFinalEntryIndex(mSelectedEntry);
            int selectedInfo = mInfoByItem[selected];

            // The selected channel is moved toward 1 with step delta * 4, and every other channel
            // toward 0 with step delta * 6. Previews therefore leave faster than they arrive, and
            // for a short time two of them are above 0 and both get drawn.
            for (int i = 0; i < mInfoValues.Length; i++)
            {
                if (selectedInfo == i)
                {
                    mInfoValues[i] = MathBasics.MoveValue(mInfoValues[i], 1, delta * 4);
                }
                else
                {
                    mInfoValues[i] = MathBasics.MoveValue(mInfoValues[i], 0, delta * 6);
                }
            }
            // The highlighted entry snaps to 1 at once, while every other entry decays with step
            // delta * 8. The highlight appears immediately and trails off on the entry just left.
            for (int i = mEntries.Count - 1; i >= 0; i--)
            {
                var entry = mEntries[i];

                if (i == selected)
                {
                    entry.SelectedValue = 1;
                }
                else
                {
                    entry.SelectedValue = MathBasics.MoveValue(entry.SelectedValue, 0, delta * 8);
                }
            }
        }

        /// <summary>
        /// Every call first shows the title and coin display and refreshes each entry's Enabled
        /// flag, even while unfocused. Buttons are read only when FocusedValue is at least 0.5. The
        /// accept, down and up branches each consume one button and return, so at most one of the
        /// four buttons is handled per call.
        /// </summary>
        public override void Process(UI.InputProvider input, float delta)
        {
            base.Process(input, delta);
            BeatEmUpGame.GameStates.TitleState.ShowTitle();
            BeatEmUpGame.GameStates.TitleState.ShowCoins();

            foreach (var entry in mEntries)
            {
                // An entry is enabled only when it has an action and either has no condition or
                // its condition returns true. Draw shows disabled entries as "? ? ?".
                entry.Enabled = entry.Action != null && (entry.ActiveCondition == null || entry.ActiveCondition.Invoke() == true);
            }

            // Below half focus the menu ignores buttons, but the Enabled refresh above has already
            // run, so the flags are current when focus returns.
            if (FocusedValue < 0.5f)
            {
                return;
            }

            // The flag is cleared on the first focused call, and that call reads no buttons; input
            // is handled from the next call on.
            if (mFirstProcess == true)
            {
                mFirstProcess = false;
                return;
            }

            // Accept looks the entry up through the clamped index and runs it only when it is
            // enabled; a disabled entry plays the cancel sound instead. The select sound plays
            // after the action, which may already have pushed another component.
            if (input.TryConsume(UI.InputProvider.BTN.ACCEPT))
            {
                Entry entry = mEntries[GetFinalEntryIndex(mSelectedEntry)];
                if (entry.Enabled == true && entry.Action != null)
                {
                    entry.Action();
                    UI.UICommands.PlaySound(Skin.SoundSelect);
                    return;
                }

                UI.UICommands.PlaySound(Skin.SoundCancel);
                return;
            }

            // Down and Up move the selection by one step. At either end, in clamped mode, Select
            // blocks the move and plays the cancel sound.
            if (input.TryConsume(UI.InputProvider.BTN.DOWN))
            {
                Select(1);
                return;
            }

            if (input.TryConsume(UI.InputProvider.BTN.UP))
            {
                Select(-1);
                return;
            }

            // Cancel acts as a shortcut to the last entry. From anywhere else it jumps there; on
            // the last entry it runs that entry's action as Accept would. With nine entries and
            // entry 2 highlighted, the step is 9 - 1 - 2 = 6, landing on 8.
            if (input.TryConsume(UI.InputProvider.BTN.CANCEL))
            {
                int finalSelected = GetFinalEntryIndex(mSelectedEntry);
                if (finalSelected == mEntries.Count - 1)
                {
                    Entry entry = mEntries[GetFinalEntryIndex(mSelectedEntry)];
                    if (entry.Enabled == true && entry.Action != null)
                    {
                        entry.Action();
                        UI.UICommands.PlaySound(Skin.SoundSelect);
                        return;
                    }
                }
                else
                {
                    // Wrapping-mode branch. For the first three entries it steps backward past the
                    // start instead: from entry 1 the step is -2, giving raw -1, which
                    // GetFinalEntryIndex folds to the last entry.
                    if (finalSelected < 3 && LOOP == true)
                    {
                        Select(-finalSelected - 1);
                    }
                    else
                    {
                        Select(mEntries.Count - 1 - finalSelected);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Applies the relative step p to the raw position and publishes the clamped result in
        /// SelectedIndex, then decides how to animate.
        /// </summary>
        void Select(int p, bool aInstant = false)
        {
            mSelectedEntry += p;

            SelectedIndex = GetFinalEntryIndex(mSelectedEntry);

            // In wrapping mode the tween follows the raw, unfolded position, so stepping past the
            // end keeps scrolling in the same direction instead of rewinding.
            if (LOOP == true)
            {
                mSelectionTween.DisplaceTo(mSelectedEntry, aInstant ? 0 : 0.25f);
                if (aInstant == false)
                {
                    UI.UICommands.PlaySound(Skin.SoundMove);
                }
            }
            else
            {
                // The raw position equals the clamped one only when the step stayed inside the
                // list. In that case the tween moves, and the move sound plays unless the move is
                // instant.
                if (mSelectedEntry == SelectedIndex)
                {
                    mSelectionTween.DisplaceTo(SelectedIndex, aInstant ? 0 : 0.25f);
                    if (aInstant == false)
                    {
                        UI.UICommands.PlaySound(Skin.SoundMove);
                    }
                }
                else
                {
                    // Blocked step: the raw position is pulled back into range and the tween is
                    // left where it was. The cancel sound plays for a non-instant move, and
                    // mOffsetY gets a bump in the step's direction.
                    mSelectedEntry = SelectedIndex;
                    
                    if (aInstant == false)
                    {
                        UI.UICommands.PlaySound(Skin.SoundCancel);
                    }

                    mOffsetY = p * 0.1f;
                }

            }
        }

        /// <summary>
        /// Maps a raw position to a valid entry index. Wrapping mode folds it with the remainder
        /// operator; clamped mode limits it to 0 through Count - 1. With nine entries, wrapping
        /// turns -1 into 8 and 10 into 1, while clamping turns -1 into 0 and 10 into 8. The
        /// constructor always adds at least six entries, so total is never 0 here.
        /// </summary>
        int GetFinalEntryIndex(int aSelectedIndex)
        {
            int total = mEntries.Count;
            if (LOOP == true)
            {
                aSelectedIndex %= total;
                // C# remainder keeps the sign of the dividend, so -1 % 9 is -1; adding the total
                // gives 8.
                if (aSelectedIndex < 0)
                {
                    return total + aSelectedIndex;
                }
            }
            else
            {
                if (aSelectedIndex < 0)
                {
                    aSelectedIndex = 0;
                }
                else if (aSelectedIndex >= total)
                {
                    aSelectedIndex = total - 1;
                }
            }

            return aSelectedIndex;
        }

        /// <summary>
        /// Paints in layers: the darkening and two additive mist groups, then the preview panels,
        /// then the banner list, then the input help and, in event demo builds, a scrolling banner.
        /// The mist uses only the focus passed in, while everything after it is also scaled by this
        /// component's FocusedValue.
        /// </summary>
        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            float FOCUSVALUE = focusValue;

            // The backdrop darkens to half black over the first 0.5 of mTime, eased in
            // quadratically, and scales with focus.
            g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, 0.5f * FOCUSVALUE * Interpolation.EaseInQuad(MathBasics.GetValuePortion(mTime, 0f, 0.5f)));

            Image mist = Assets.IMGLIB_BG_PROPS.GetImage("mist_down_128x96");
            int levelMist = Commands.GetInterpolatedValue(mTime, 1, 0, Interpolation.EaseInQuad, 0, mist.Height);

            // Additive mode stays on across both mist groups and is set back to normal only after
            // the second one.
            g.AddBlendModeChange(BLEND_MODE.ADD);

            float mistSpeed = 1.5f;

            // Shared wobble added to both mist rotations: the sine of mTime times TWO_PI * 0.01,
            // so it never exceeds TWO_PI * 0.01 either way.
            float rot = MathBasics.Sin(mTime) * MathConstants.TWO_PI * 0.01f;

            // Each mist group sits in its own transform. The upper one bobs by 8 pixels on a sine
            // of half mTime and the lower one by 8 pixels on the matching cosine, so they move out
            // of phase. Within a group, two tiled rows scroll horizontally at 60 and 180 times
            // mistSpeed times mTime, giving a slow layer and a fast layer.
            g.ApplyTransformation(Transformation.Create(460, 10f + MathBasics.Sin((mTime * 0.5f)) * 8, 3, 2, 2.7567477f + rot));
            g.DrawImageTiles(mist, new Rectangle(0, levelMist, 200, mist.Height), new Coord2D(MathBasics.Round(mTime * 60 * mistSpeed), 0), Palette.RED, FOCUSVALUE * 0.2f);
            g.DrawImageTiles(mist, new Rectangle(0, 24 + levelMist, 200, mist.Height), new Coord2D(MathBasics.Round(mTime * 180 * mistSpeed), 0), Palette.YELLOW, FOCUSVALUE * 0.2f);
            g.DrawGradient(new Rectangle(0, 24 + levelMist, 200, mist.Height), true, Palette.BLACK, Palette.YELLOW, FOCUSVALUE, FOCUSVALUE);
            g.RestoreTransformation();

            g.ApplyTransformation(Transformation.Create(0, 180f + MathBasics.Cos((mTime * 0.5f)) * 8, 3, 2, -0.3848451f + rot));
            g.DrawImageTiles(mist, new Rectangle(0, levelMist, 200, mist.Height), new Coord2D(MathBasics.Round(mTime * 60 * mistSpeed), 0), Palette.SKYBLUE, FOCUSVALUE * 0.125f);
            g.DrawImageTiles(mist, new Rectangle(0, 24 + levelMist, 200, mist.Height), new Coord2D(MathBasics.Round(mTime * 180 * mistSpeed), 0), Palette.GREEN, FOCUSVALUE * 0.15f);
            g.DrawGradient(new Rectangle(0, 24 + levelMist, 200, mist.Height), true, Palette.BLACK, Palette.GREEN, FOCUSVALUE, FOCUSVALUE);
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
            g.RestoreTransformation();

            // Rebinds FOCUSVALUE so the preview and the banner shadows also fade with this
            // component's own focus.
            FOCUSVALUE = focusValue * FocusedValue;

            // Previews are drawn 8 pixels lower than their painters' coordinates.
            g.ApplyTransformation(Transformation.Create(0, 8));

            DrawInfo(g, time, FOCUSVALUE);

            g.RestoreTransformation();

            ImageFont font = Assets.FNT_COMIC;

            int cardPosY = -12;
            int cardPosOff = 24;
            int cardMargin = 4;

            // Range of card positions drawn. In clamped mode it runs from -4 to Count + 2, so four
            // cards above the first entry and three below the last are drawn as empty filler. In
            // wrapping mode, eleven cards are drawn starting three before the tween value.
            int firstDisplayIndex = (LOOP == true) ? (int)(mSelectionTween.CurrentValue) - 3 : -4;
            int lastDisplayIndex = (LOOP == true) ? firstDisplayIndex + 11 : mEntries.Count + 3;

            int holderWidth = 100;

            int shadowOffsetX = 8;

            // visual keeps the raw tween value for the distance fade below, while
            // interpolatedSelection is corrected for scrolling in clamped mode.
            float visual = mSelectionTween.CurrentValue;
            float interpolatedSelection = visual;

            if (LOOP == false)
            {
                // In clamped mode, a term from MathBasics.Median(0, 4, ...) is subtracted. Its
                // last argument is where the tween value lies between 0 and the entry count, so
                // the scroll position used for layout differs from the selection.
                interpolatedSelection -= MathBasics.Median(0, 4, MathBasics.GetValuePortion(mSelectionTween.CurrentValue, 0, mEntries.Count));
            }

            // Slide-in factor: the fraction of the first 1.0 of mTime, scaled by FocusedValue and
            // eased out twice. It drives the banners in from the left and the width of the
            // highlighted banner.
            float ppp = Interpolation.EaseOutQuad(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mTime, 0f, 1f) * FocusedValue));

            // Both start positions come from the scroll value. Card i ends at Y = 56 + 24 * (i -
            // interpolatedSelection), before rounding and the bump. For example, with
            // firstDisplayIndex -4 and value 3, the first card starts at 8 + 5 * -24 = -112, and
            // seven steps of 24 bring card 3 to 56. The X start grows by 12 per step of scroll and
            // is blended with -110 by ppp during the intro.
            int cardPosX = MathBasics.Round(MathBasics.Median(-110f, MathBasics.Round(32 + (interpolatedSelection - 2 - firstDisplayIndex) * -cardPosY), ppp));
            int cardPosY2 = MathBasics.Round(8 + (interpolatedSelection - 2 - firstDisplayIndex) * -cardPosOff);



            // Converts the bump to pixels, so 0.1 becomes 4.
            int OFFSETY = MathBasics.Round(mOffsetY * 40);

            cardPosY2 += OFFSETY;
            
            for (int i = firstDisplayIndex; i < lastDisplayIndex; i++)
            {
                // Filler positions outside the list still resolve to a real entry through
                // clamping, so mEntries is never indexed out of range. The out_of_bounds flag
                // keeps their text and highlight from being drawn.
                int entryIndex = GetFinalEntryIndex(i);

                var entry = mEntries[entryIndex];
                bool out_of_bounds = false;

                if(LOOP == false)
                {
                    if(i < 0 || i >= mEntries.Count)
                    {
                        out_of_bounds = true;
                    }
                }

                // Filler cards never look selected; real cards use their eased SelectedValue.
                float selectedValue = out_of_bounds ? 0 : Interpolation.EaseInSin(entry.SelectedValue);

                // Nearness to the scroll position: GetValuePortion gets the card's distance from
                // the tween value with cardMargin (4) and 0 as its ends, and the result is eased
                // and halved. Half of the card's selection value is added on top.
                float d_center = Interpolation.EaseInQuad(MathBasics.GetValuePortion(System.Math.Abs(i - visual), cardMargin, 0)) * 0.5f;
                d_center += selectedValue * 0.5f;

                // Filler cards get their first colour argument shifted by -PI, which sets them
                // apart from real entries.
                var banner = Palette.CreateColor(MathBasics.Median(8.796459f, 11.938052f, d_center) + (out_of_bounds ? -MathConstants.PI : 0), MathBasics.Median(1f, 0.5f, d_center), MathBasics.Median(0f, 0.75f, d_center));
                var color = Color.BlendTint(Palette.WHITE, Palette.BLACK, d_center);
                color = Color.BlendTint(Palette.Nes.CYAN_LV2, color, selectedValue);
                // The highlighted banner pulses toward white once per unit of mTime, following a
                // sine of the fractional part.
                banner = Color.BlendTint(banner, Palette.WHITE, selectedValue * Interpolation.EaseOutQuad(MathBasics.GetProportionAt(MathBasics.Sin((mTime % 1f) * MathConstants.TWO_PI * 1f), -1f, 1f)));
                // A banner reaches from the left edge to cardPosX + 100, plus up to 8 more for the
                // selected card.
                Rectangle final = new Rectangle(0, cardPosY2, cardPosX + holderWidth + MathBasics.Round(selectedValue * shadowOffsetX), 16);

                if (!LOOP)
                {
                    // In clamped mode the width is blended between the staircase width and the
                    // plain holder width by the card's selection value, focus and intro factor.
                    // Filler cards are trimmed by 16.
                    final.Width = MathBasics.Round(MathBasics.Median(cardPosX + holderWidth + MathBasics.Round(selectedValue * shadowOffsetX), holderWidth + MathBasics.Round(selectedValue * shadowOffsetX), selectedValue * FocusedValue * ppp));
                    if(out_of_bounds)
                    {
                        final.Width -= 16;
                    }
                }

                // Adds a sine wobble of up to 4 pixels to the selected card and pulls unselected
                // cards in by up to 24.
                final.Width += MathBasics.Round(MathBasics.Sin((mTime % 1f) * MathConstants.TWO_PI) * selectedValue * cardMargin + Interpolation.EaseOutQuad(1 - selectedValue) * -24);
                final.Width += 2;

                // Shadow pass: the rectangle is made 2 wider and moved 2 down, drawn in
                // translucent black with its end cap, and then restored for the coloured pass.
                final.Y += 2;
                g.DrawRectangle(final, Palette.BLACK, 0.8f);
                g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dinamic_banner_end"), final.Width, final.Y, 1, 1, 0, Palette.BLACK, 0.8f);
                final.Width -= 2;
                final.Y -= 2;

                g.DrawRectangle(final, banner, 1f);
                g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dinamic_banner_end"), final.Width, final.Y, 1, 1, 0, banner, 1f);

                // Dark quad from the middle of the banner to its bottom, black along the top edge
                // and transparent along the bottom, with its right side slanted in by a quarter of
                // the banner height.
                g.DrawVertexQuad(0, final.CenterY,
                                      final.Right + 2,
                                      final.CenterY,
                                      final.Right + 2 - final.Height / 4,
                                      final.Bottom,
                                      0,
                                      final.Bottom,
                                      Palette.BLACK,
                                      Palette.BLACK,
                                      Palette.TRANSPARENT,
                                      Palette.TRANSPARENT,
                                      FOCUSVALUE * 0.75f
                                      );

                if (!out_of_bounds)
                {
                    var color2 = Color.BlendTint(Palette.BLACK, Palette.GRAY, selectedValue);
                    // Disabled entries hide their name behind "? ? ?".
                    string text = entry.Enabled ? entry.Name : "? ? ?";
                    // Centres the text on a point half the holder width, 50 pixels, left of the
                    // banner's right end.
                    int textWidth = MathBasics.Round(final.Width - holderWidth / 2 - font.MeasureStringWidth(text) / 2);

                    g.AddBlendModeChange(BLEND_MODE.ADD);

                    // Additive glow behind the text. Its strength runs from 0.3 for an unselected
                    // card to 1.0 for the selected one, and it pulses by a quarter once per unit
                    // of time.
                    Commands.DrawFlashLight(g, 24 + cardPosX / 2, cardPosY2 + 1, final.Width, MathBasics.Median(6, 12, selectedValue), Palette.WHITE, FOCUSVALUE * (0.3f + selectedValue * 0.7f) * (0.75f + MathBasics.Sin((mTime % 1f) * MathConstants.TWO_PI) * 0.25f), entry.SelectedValue > 0, true);

                    g.AddBlendModeChange(BLEND_MODE.NORMAL);

                    // The text is drawn twice; the first copy, one pixel right and down in a
                    // darker colour, is its shadow.
                    g.DrawText(text, font, new Vector2D(textWidth + 1, cardPosY2 + 4 + 1), 0, color2, 1f * (0.75f + selectedValue * 0.25f));
                    g.DrawText(text, font, new Vector2D(textWidth, cardPosY2 + 4), 0, color, 1f * (0.75f + selectedValue * 0.25f));

                    // Evaluated every frame for each visible real entry, so the marker disappears
                    // as soon as the check returns false.
                    if (entry.NewContentEvaluator != null && entry.NewContentEvaluator.Invoke() == true)
                    {
                        Commands.DrawNew(g, time, final.Width - 8, cardPosY2 + 2, FocusedValue, -1);
                    }
                }


                // Subtracting cardPosY (-12) moves each following card 12 pixels right, and each
                // card is 24 pixels lower than the previous one.
                cardPosX -= cardPosY;
                cardPosY2 += cardPosOff;
            }

            //input help
            float showValue = MathBasics.GetValuePortion(FocusedValue, 0, 1);
            // The help panel slides between Y 202 and 176 with this component's focus.
            int showPosition = MathBasics.Round(MathBasics.Median(176 + 26, 176, Interpolation.EaseOutQuad(showValue)));
            Commands.DrawInputHelpPanel(g, Constants.SCREEN_WIDTH, showPosition, 1, mTime, "y", mTxtNavigateTip, null, null);

            // Event demo builds add a scrolling text banner that fades in over the first 1.0 of
            // mTime; focusValue is reused as that fade.
            if (Program.EVENT_DEMO == true)
            {
                focusValue = MathBasics.GetValuePortion(mTime, 0, 1);
                Commands.DrawTextBanner(g, Assets.FONT_SMALL_PLAIN, "MONTEVIDEO COMICS 2017 DEMO - ", -MathBasics.Round(mTime * 60), 8, Palette.BLACK, focusValue, Palette.CreateColor(mTime, 0.5f, 1f), focusValue, 2, 1);
            }
        }

        /// <summary>
        /// Returns at once when the scaled focus is not positive. Otherwise each channel whose fade
        /// value is above 0 is painted with alpha equal to the channel value times focus, so two
        /// previews overlap while one fades out and the next fades in.
        /// </summary>
        void DrawInfo(Painter g, float time, float focusValue)
        {
            if (focusValue <= 0)
            {
                return;
            }

            for (int i = 0; i < mInfoValues.Length; i++)
            {
                float FOCUSVALUE = mInfoValues[i] * focusValue;
                if (mInfoValues[i] > 0)
                {
                    
                    // Cases are the INFO integer values, and every member has one; several members
                    // share DrawUnknow through stacked labels.
                    switch (i)
                    {
                        case ((int)INFO.ARCADE): DrawArcadeModeInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.ENDINGS): DrawEndingsInfo(g, time, FOCUSVALUE); break;

                        case ((int)INFO.BATTLE): DrawVsModeInfo(g, time, FOCUSVALUE); break;



                        case ((int)INFO.BELTS): DrawBelts(g, time, FOCUSVALUE); break;
                        case ((int)INFO.CREDITS): DrawCreditsInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.TIPS): DrawTipsInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.SCORE_ATTACK): DrawScoreAttackInfo(g, time, FOCUSVALUE); break;

                        case ((int)INFO.UNKNOW):

                        case ((int)INFO.TIME_ATTACK):
                        case ((int)INFO.CHALLENGE):
                        case ((int)INFO.SURVIVAL):
                            DrawUnknow(g, time, FOCUSVALUE); break;

                        case ((int)INFO.SHOP): DrawShopInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.SETTINGS): DrawSettingsInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.LANGUAGE): DrawLanguageInfo(g, time, FOCUSVALUE); break;
                        case ((int)INFO.LEAVE): DrawLeaveInfo(g, time, FOCUSVALUE); break;

                    }
                }
            }
        }

        /// <summary>
        /// Placeholder preview: a panel and a large '?' glyph at triple scale, drawn once under the
        /// replace shader, once normally and once additively as a flash.
        /// </summary>
        void DrawUnknow(Painter g, float time, float focusValue)
        {
            Image img = null;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            DrawPanel(g, time, 80, focusValue, 48);

            img = Assets.FNT_POWER_GOLD.GetImage('?');
            posX = 185;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY = 48;
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR);
            g.AddShaderModeChange(null);
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR);
            g.AddBlendModeChange(BLEND_MODE.ADD);
            // The flash strength comes from Interpolation.Jump over the first quarter of each unit
            // of time, so it repeats once per unit.
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR * Interpolation.Jump(MathBasics.GetValuePortion(time % 1f, 0, 0.25f)));
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }

        /// <summary>
        /// Same layout as DrawUnknow with a '!' glyph, plus the upper-cased tips title below it.
        /// </summary>
        void DrawTipsInfo(Painter g, float time, float focusValue)
        {
            if (mTxtTips == null)
            {
                mTxtTips = Assets.TEXT_MANAGER.GetText("#Tips").ToUpperInvariant();
            }

            Image img = null;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            DrawPanel(g, time, 80, focusValue, 48);

            img = Assets.FNT_POWER_GOLD.GetImage('!');
            posX = 241;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY = 48;
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR);
            g.AddShaderModeChange(null);
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR);
            g.AddBlendModeChange(BLEND_MODE.ADD);
            g.DrawImage(img, posX, posY, 3, 3, 0, color, VALOR * Interpolation.Jump(MathBasics.GetValuePortion(time % 1f, 0, 0.25f)));
            g.AddBlendModeChange(BLEND_MODE.NORMAL);

            // The title is placed 48 left of and 48 below the glyph and slides by twice the
            // Median(-32, 0, ...) offset.
            posX -= 48;
            posY += 48;
            posX += MathBasics.Round(MathBasics.Median(-32, 0, Interpolation.EaseInSin(focusValue))) * 2;
            string txt = mTxtTips;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }


        /// <summary>
        /// Arcade preview: a panel, then a tableau of character sprites drawn in four one-pixel
        /// shifted passes under the replace shader and one normal pass, then the title.
        /// </summary>
        void DrawArcadeModeInfo(Painter g, float time, float focusValue)
        {
            if (mTxtArcadeMode == null)
            {
                mTxtArcadeMode = Assets.TEXT_MANAGER.GetText("#Arcade Mode").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += -4;
            DrawPanel(g, time, 72, focusValue, 60);
            // The four shifted passes under SHADER_REPLACE draw a one-pixel border. The shader
            // must be reset to null before the final pass so the sprites keep their own colours.
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawArcadeModeSprites(g, time, posX - 1, posY, focusValue);
            DrawArcadeModeSprites(g, time, posX + 1, posY, focusValue);
            DrawArcadeModeSprites(g, time, posX, posY - 1, focusValue);
            DrawArcadeModeSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            DrawArcadeModeSprites(g, time, posX, posY, focusValue);

            posX = 249;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY = 124;
            txt = mTxtArcadeMode;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Draws a fixed arrangement relative to (177, 108) plus the caller's offset. Library and
        /// frame names pick the images, and dir -1 gives a negative horizontal scale, which mirrors
        /// the sprite.
        /// </summary>
        void DrawArcadeModeSprites(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Image img = null;
            offsetX += 177;
            offsetY += 108;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            // Tints step from DARK_GRAY through GRAY and LIGHT_GRAY to WHITE for the later draws,
            // which are painted over the earlier ones.
            color = Palette.DARK_GRAY;

            img = ImageLibraryCollections.Inst.Get("sumopig_c5").GetImage("liedown");
            posX = 48;
            posY = 16;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.GRAY;
            img = ImageLibraryCollections.Inst.Get("slavegirl").GetImage("liedown");
            posX = 78;
            posY = 22;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            img = ImageLibraryCollections.Inst.Get("man_c2").GetImage("liedown");
            posX = 0;
            posY = 28;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.LIGHT_GRAY;
            img = ImageLibraryCollections.Inst.Get("rat").GetImage("dmg_ground_high_00");
            posX = 4;
            posY = 0;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("pugicat").GetImage("dmg_air_high_front00");
            posX = 100;
            posY = 24;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            img = ImageLibraryCollections.Inst.Get("leadgirl").GetImage("dmg_high");
            posX = -28;
            posY = 32;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_direct_00");
            posX = -24;
            posY = 12;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_direct_00");
            posX = 96;
            posY = -6;
            dir = 1;
            // The negative vertical scale flips this spark upside down.
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX * -1, 0, color, VALOR);
            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_diagonal_00");
            posX = 8;
            posY = -32;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("master").GetImage("air_kick_b01");
            posX = 64;
            posY = 8;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("minotaur").GetImage("dummy_spin_0");
            posX = 40;
            posY = 32;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("gal").GetImage("air_kick_a_00");
            posX = 0;
            posY = 24;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
        }

        /// <summary>
        /// Ending chart: an 8 by 8 grid whose first column holds the row letters A to H, with
        /// column codes G, R, F, GR, GF, RF and ALL above the first row. A star marks each cell
        /// whose letter plus code SaveData reports through HasEnding; for example, row B under GR
        /// checks "BGR".
        /// </summary>
        void DrawEndingsInfo(Painter g, float time, float focus)
        {
            // With no recorded ending, the chart stays hidden behind the unknown preview.
            if (BeatEmUpGame.Data.SaveData.Inst.HasAnyEnding() == false)
            {
                DrawUnknow(g, time, focus);
                return;
            }

            if (mTxtEndingList == null)
            {
                mTxtEndingList = Assets.TEXT_MANAGER.GetText("#Endings").ToUpperInvariant();
            }


            int chartX = Commands.GetInterpolatedValue(focus, 0, 1, Interpolation.EaseOutQuad, 0, 160);

            int chartY = 60;
            int chartWidth1 = 16;

            int chartHeight1 = 10;
            int chartMargin = -2;


            int width = 8;
            int height = 8;

            // The panel starts 8 above the grid and is 10 * 9 + 16 = 106 tall, enough for eight
            // rows plus the label line.
            DrawPanel(g, time, chartY - 8, focus, chartHeight1 * (height + 1) + 16);
            string txt = mTxtEndingList;
            DrawModeTitle(g, 182 + Commands.GetInterpolatedValue(focus, 0, 1, Interpolation.EaseOutQuad, 16, 0), chartY - 15, time, txt, focus);

            // chartX2 is the running X. Each row shifts it by chartMargin (-2), so rows lean left
            // as they go down. After a column, the shift is undone by subtracting chartMargin *
            // height, which adds 16, before moving right by the column width.
            int chartX2 = chartX;
            for (int i = 0; i < width; i++)
            {
                bool isLast = i == width - 1;

                // The label column is twice as wide (32) as the result columns (16).
                int chartWidth = i == 0 ? chartWidth1 * 2 : chartWidth1;

                int chartY2 = chartY;
                for (int j = 0; j < height; j++)
                {

                    string rowText = "?";

                    bool isLastWrong = j == height - 1;

                    // Rows advance by chartHeight1 before drawing, so row 0 starts 10 below chartY
                    // and the column labels fit above it.
                    chartY2 += chartHeight1;

                    // Each cell is drawn twice. Pass 0 is shifted one pixel right and down in a
                    // cycling colour, with an additive pulsing fill in result columns; pass 1 is
                    // white at the base position. The shift is undone at the end of pass 0.
                    for (int k = 0; k < 2; k++)
                    {
                        bool top = k == 0;
                        Color color;

                        if (top)
                        {
                            chartX2++;
                            chartY2++;

                            color = Palette.CreateColor(time + i + j, 1, 0.5f);
                            if (i > 0)
                            {

                                g.AddBlendModeChange(BLEND_MODE.ADD);
                                // The fill alpha adds a pulse whose phase lags by 0.2 of the
                                // doubled clock per step of i + j, so it travels diagonally across
                                // the grid and repeats once per unit of time.
                                g.DrawRectangle(new Rectangle(chartX2 + 1, chartY2 + 1, chartWidth - 2, chartHeight1 - 2), color, focus * 0.25f + Interpolation.Jump(MathBasics.GetValuePortion(((time * 2 - (i + j) * 0.2f) % 2f), 0f, 1f)) * 0.5f);
                                g.AddBlendModeChange(BLEND_MODE.NORMAL);
                            }
                        }
                        else
                        {
                            color = Palette.WHITE;
                        }

                        // Top edge of each cell. The bottom edge is drawn only for the last row
                        // and the right edge only for the last column, so neighbouring cells share
                        // one line.
                        g.DrawHLine(chartX2 + 2, chartWidth - 4 + 1, chartY2, color, focus);
                        if (isLastWrong)
                        {
                            g.DrawHLine(chartX2 + 2, chartWidth - 4 + 1, chartY2 + chartHeight1, color, focus);
                        }
                        g.DrawVLine(chartX2, chartY2 + 1, chartHeight1 - 2, color, focus);

                        if (isLast)
                        {
                            g.DrawVLine(chartX2 + chartWidth, chartY2 + 1, chartHeight1 - 2, color, focus);
                        }

                        if (i > 0)
                        {
                            int mod = i;
                            // Column codes combine G, R and F, and GRF is printed as "ALL".
                            // Single-letter codes are drawn as one glyph at double width; longer
                            // ones go through DrawText.
                            switch (mod)
                            {
                                case 1: rowText = "G"; break;
                                case 2: rowText = "R"; break;
                                case 3: rowText = "F"; break;

                                case 4: rowText = "GR"; break;
                                case 5: rowText = "GF"; break;
                                case 6: rowText = "RF"; break;

                                case 7: rowText = "GRF"; break;
                            }

                            if (j == 0)
                            {
                                if (rowText.Length == 1)
                                {
                                    g.DrawImage(Assets.FONT_SMALL_PLAIN.GetImage(rowText[0]), chartX2 + 6, chartY2 - chartHeight1 + 2, 2, 1, 0, color, focus);
                                }
                                else
                                {
                                    g.DrawText(rowText == "GRF" ? "ALL" : rowText, Assets.FONT_SMALL_PLAIN, new Vector2D(chartX2 + 6, chartY2 - chartHeight1 + 2), 0, color, focus);
                                }
                            }
                        }

                        char leftText = '?';
                        int mod2 = j;

                        // Row letter A to H chosen by row index.
                        switch (mod2)
                        {
                            case 0: leftText = 'A'; break;
                            case 1: leftText = 'B'; break;
                            case 2: leftText = 'C'; break;
                            case 3: leftText = 'D'; break;

                            case 4: leftText = 'E'; break;
                            case 5: leftText = 'F'; break;
                            case 6: leftText = 'G'; break;

                            case 7: leftText = 'H'; break;
                        }

                        if (i == 0)
                        {
                            g.DrawImage(Assets.FONT_SMALL_PLAIN.GetImage(leftText), chartX2 + (chartWidth / 2) - (int)(Assets.FONT_SMALL_PLAIN.Width * 2 * 0.5f), chartY2 + 3, 2, 1, 0, color, focus);
                        }

                        // The star is drawn only in the white pass of result columns, where
                        // rowText holds a real code; the label column's "?" code never reaches
                        // HasEnding.
                        if (!top && i > 0 && BeatEmUpGame.Data.SaveData.Inst.HasEnding(leftText + rowText) == true)
                        {
                            g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("star"), chartX2, chartY2, 1, 1, 0, color, focus * 0.75f);
                        }

                        if (top == true)
                        {
                            chartX2--;

                            chartY2--;
                        }
                    }

                    chartX2 += chartMargin;
                }

                chartX2 += chartWidth;

                chartX2 -= chartMargin * (height);
            }
        }

        /// <summary>
        /// Battle preview, shown only once the VS mode item is sold. The layout follows the arcade
        /// preview with its own sprite set and offsets.
        /// </summary>
        void DrawVsModeInfo(Painter g, float time, float focusValue)
        {
            if (!BeatEmUpGame.Data.SaveData.Inst.IsSold(Constants.SHOP_ITEM.VS_MODE))
            {
                DrawUnknow(g, time, focusValue);
                return;
            }

            if (mTxtVsMode == null)
            {
                mTxtVsMode = Assets.TEXT_MANAGER.GetText("#Battle").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX -= 26;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += 8;
            DrawPanel(g, time, 80, focusValue, 48);
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawVsModeSprites(g, time, posX - 1, posY, focusValue);
            DrawVsModeSprites(g, time, posX + 1, posY, focusValue);
            DrawVsModeSprites(g, time, posX, posY - 1, focusValue);
            DrawVsModeSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            DrawVsModeSprites(g, time, posX, posY, focusValue);

            posX = 249;
            posX -= 8;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY += 116;
            txt = mTxtVsMode;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        void DrawVsModeSprites(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Image img = null;
            offsetX += 185;
            offsetY += 108;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("blue_explosion3");
            posX = 80;
            posY = -24;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("master").GetImage("dmg_air_high_front00");
            posX = 96;
            posY = 16;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            // The same punch frame is drawn four times, 8 pixels apart, tinted from dark sky blue
            // to white, with the last copy on top.
            img = ImageLibraryCollections.Inst.Get("judog").GetImage("punch1");
            posX = 16;
            posY = 12;
            dir = 1;
            color = Palette.DARK_SKYBLUE;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 24;
            posY = 12;
            dir = 1;
            color = Palette.SKYBLUE;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 32;
            posY = 12;
            dir = 1;
            color = Palette.LIGHT_SKYBLUE;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 40;
            posY = 12;
            dir = 1;
            color = Palette.WHITE;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("mid_ring_spark_7");
            posX = 90;
            posY = -20;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
        }

        /// <summary>
        /// Training preview: a title, a rank line and, for each of three characters, a two-frame
        /// chibi sprite with its belt image and recorded time beneath.
        /// </summary>
        void DrawBelts(Painter g, float time, float focusValue)
        {
            if (!BeatEmUpGame.Data.SaveData.Inst.IsSold(Constants.SHOP_ITEM.TRAINING))
            {
                DrawUnknow(g, time, focusValue);
                return;
            }

            // All six chibi frames and both texts load together, keyed on the first image. The
            // rank text is formatted once, so a later rank change shows only in a new instance.
            if (mImgChibiGal1 == null)
            {
                var galLib = ImageLibraryCollections.Inst.Get("gal");
                mImgChibiGal1 = galLib.GetImage("chibi_00");
                mImgChibiGal2 = galLib.GetImage("chibi_01");

                var minotaurLib = ImageLibraryCollections.Inst.Get("minotaur");
                mImgChibiMinotaur1 = minotaurLib.GetImage("chibi_00");
                mImgChibiMinotaur2 = minotaurLib.GetImage("chibi_01");

                var masterLib = ImageLibraryCollections.Inst.Get("master");
                mImgChibiMaster1 = masterLib.GetImage("chibi_00");
                mImgChibiMaster2 = masterLib.GetImage("chibi_01");

                mTxtTrainingRank = string.Format(Assets.TEXT_MANAGER.GetText("TRAINING_RANK"), Assets.TEXT_MANAGER.GetText(BeatEmUpGame.Commands.GetTrainingRankName()));
                mTxtTrainingTitle = Assets.TEXT_MANAGER.GetText("#Training").ToUpperInvariant();
            }

            float VALOR = focusValue;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR1 = focusValue;
            Image img = null;

            // Frame switch: true during the first 0.25 of every 0.5 of time, which also shifts the
            // chibi by one pixel.
            bool draw00 = (time % 0.5f) < 0.25f;
            string txt = "";
            ImageFont font = Assets.FNT_CLEARLY;

            int offset = 40;

            posX = 201;
            posY = 100;

            DrawPanel(g, time, posY - 30, focusValue, 64);
            DrawModeTitle(g, posX + 16 + MathBasics.Round(MathBasics.Median(16, 0, Interpolation.EaseInSin(VALOR))), posY - 36, time, mTxtTrainingTitle, VALOR1);
            
            posX += MathBasics.Round(MathBasics.Median(-32, 0, Interpolation.EaseInSin(VALOR)));
            posX -= 16;
            
            VALOR1 = focusValue;
            txt = mTxtTrainingRank;
            // The rank line's colour cycles: its first argument runs through 0 to TWO_PI every 2
            // units of time.
            Commands.DrawTextLine(g, txt, font, posX + offset - 16, posY + 48, Palette.CreateColor(time * 0.5f % 1f * MathConstants.TWO_PI, 0.5f, 1f), VALOR1);
            
            font = Assets.FONT_SMALL;
            posY += 8;
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case ((int)0): img = draw00 ? mImgChibiGal1 : mImgChibiGal2; break;
                    case ((int)1): img = draw00 ? mImgChibiMinotaur1 : mImgChibiMinotaur2; break;
                    case ((int)2): img = draw00 ? mImgChibiMaster1 : mImgChibiMaster2; break;
                }

                if (draw00)
                {
                    posY += 1;
                }
                g.AddShaderModeChange(Assets.SHADER_REPLACE);
                g.DrawImage(img, posX - 1, posY, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX + 1, posY, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX, posY - 1, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX, posY + 1, 1, 1, 0, color, VALOR1);
                g.AddShaderModeChange(null);
                g.DrawImage(img, posX, posY, 1, 1, 0, color, VALOR1);
                if (draw00)
                {
                    posY -= 1;
                }

                // Each character's time comes from SaveData with argument 2, and only positive
                // times are drawn.
                float timee = -1;
                switch (i)
                {
                    case ((int)0): img = Commands.GetBeltImage(BeatEmUpGame.Data.SaveData.Inst.GetBelt("GAL")); timee = BeatEmUpGame.Data.SaveData.Inst.GetTrainingTime("GAL", 2); break;
                    case ((int)1): img = Commands.GetBeltImage(BeatEmUpGame.Data.SaveData.Inst.GetBelt("MINOTAUR")); timee = BeatEmUpGame.Data.SaveData.Inst.GetTrainingTime("MINOTAUR", 2); break;
                    case ((int)2): img = Commands.GetBeltImage(BeatEmUpGame.Data.SaveData.Inst.GetBelt("MASTER")); timee = BeatEmUpGame.Data.SaveData.Inst.GetTrainingTime("MASTER", 2); break;
                }

                // The belt sits 12 below and 4 left of the chibi, and the time text another 4
                // left. The two -4 shifts and the 12 drop are undone afterward, so each character
                // advances by exactly offset (40).
                posX += -4;
                posY += 12;
                g.AddShaderModeChange(Assets.SHADER_REPLACE);
                g.DrawImage(img, posX - 1, posY, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX + 1, posY, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX, posY - 1, 1, 1, 0, color, VALOR1);
                g.DrawImage(img, posX, posY + 1, 1, 1, 0, color, VALOR1);
                g.AddShaderModeChange(null);
                g.DrawImage(img, posX, posY, 1, 1, 0, color, VALOR1);
                posX += -4;

                if (timee > 0)
                {
                    Commands.DrawTextLine(g, Commands.GetTimeStringMSH(timee), font, posX, posY + 12, timee < 0 ? Palette.Nes.CYAN_LV1 : Palette.Nes.GREEN_LV3, VALOR1);
                }

                posX -= -4;
                posY -= 12;
                posX -= -4;

                posX += offset;
            }
        }

        /// <summary>
        /// Score attack preview, shown only once that item is sold.
        /// </summary>
        void DrawScoreAttackInfo(Painter g, float time, float focusValue)
        {
            if (!BeatEmUpGame.Data.SaveData.Inst.IsSold(Constants.SHOP_ITEM.SCORE_ATTACK))
            {
                DrawUnknow(g, time, focusValue);
                return;
            }

            if (mTxtScoreAttack == null)
            {
                mTxtScoreAttack = Assets.TEXT_MANAGER.GetText("#Score Attack").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += -4;
            DrawPanel(g, time, 72, focusValue, 60);
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawScoreAttackSprites(g, time, posX - 1, posY, focusValue);
            DrawScoreAttackSprites(g, time, posX + 1, posY, focusValue);
            DrawScoreAttackSprites(g, time, posX, posY - 1, focusValue);
            DrawScoreAttackSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            // Only the final pass sets last. That switches the bonus sprites from SKY_BLUE_LV2 to
            // white and is the only pass that draws the attack effect layers and the sparks.
            DrawScoreAttackSprites(g, time, posX, posY, focusValue, true);

            posX = 249;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY = 124;
            txt = mTxtScoreAttack;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Score attack tableau relative to (177, 108) plus the caller's offset; the last flag
        /// selects what only the final pass draws.
        /// </summary>
        void DrawScoreAttackSprites(Painter g, float time, int offsetX, int offsetY, float focusValue, bool last = false)
        {
            Image img = null;
            offsetX += 177;
            offsetY += 108;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            color = Palette.GRAY;
            img = ImageLibraryCollections.Inst.Get("pugicat").GetImage("dmg_air_high_front00");
            posX = 120;
            posY = 24;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            // In the border passes the bonus items are tinted sky blue, so they get a coloured
            // border around the white final pass.
            color = last == true ? Palette.WHITE : Palette.Nes.SKY_BLUE_LV2;

            img = ImageLibraryCollections.Inst.Get("items").GetImage("bonus00");
            dir = 1;

            posX = 56;
            posY = -12;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = 100;
            posY = 8;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = 110;
            posY = 16;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = 128;
            posY = -20;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("rat_c5").GetImage("dmg_air_high");
            posX = 86;
            posY = 16;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            if (last == true)
            {
                last = true;
            }

            img = ImageLibraryCollections.Inst.Get("leadgirl_c2").GetImage("long_attack01_effect");
            posX = 0;
            posY = 16;
            dir = 1;

            if (last == true)
            {
                g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR * 0.1f);
            }

            img = ImageLibraryCollections.Inst.Get("leadgirl_c2").GetImage("long_attack02_effect");

            if (last == true)
            {
                g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR * 0.2f);
            }

            img = ImageLibraryCollections.Inst.Get("leadgirl_c2").GetImage("long_attack02");
            posX = 0;
            posY = 16;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_direct_00");
            posX = 86;
            posY = -12;
            dir = 1;

            if (last == true)
            {
                g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir * 2, rescaleX, 0, color, VALOR * 0.25f);
            }

            if (last == true)
            {
                g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            }
        }

        /// <summary>
        /// Shop preview; unlike the sold-gated previews, it draws its tableau whenever its channel
        /// is visible.
        /// </summary>
        void DrawShopInfo(Painter g, float time, float focusValue)
        {
            if (mTxtShop == null)
            {
                mTxtShop = Assets.TEXT_MANAGER.GetText("#Shop").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += 16;
            DrawPanel(g, time, 80, focusValue, 48);
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawShopSprites(g, time, posX - 1, posY, focusValue);
            DrawShopSprites(g, time, posX + 1, posY, focusValue);
            DrawShopSprites(g, time, posX, posY - 1, focusValue);
            DrawShopSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            DrawShopSprites(g, time, posX, posY, focusValue);

            posX = 249;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY += 116;
            txt = mTxtShop;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Shop tableau relative to (193, 116) plus the caller's offset.
        /// </summary>
        void DrawShopSprites(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Image img = null;
            offsetX += 193;
            offsetY += 116;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            color = Palette.DARK_GRAY;

            img = ImageLibraryCollections.Inst.Get("generaltiger").GetImage("dmg_low");
            posX = -46;
            posY = -8;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX += 16 + 4;
            posY -= 46;
            // "!?" is placed 20 right of and 46 above the first sprite.
            g.DrawText("!?", Assets.FNT_CLEARLY, new Vector2D(posX + offsetX, posY + offsetY), 0, color, VALOR);

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("sumopig_c2").GetImage("liedown");
            posX = -16;
            posY = 0;
            dir = 1;
            color = Palette.GRAY;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("sumopig_c4").GetImage("liedown");
            posX = 100;
            posY = 0;
            dir = -1;
            color = Palette.GRAY;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("master").GetImage("down_kick00");
            posX = 20;
            posY = -30;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("minotaur").GetImage("dummy_attack_b00");
            posX = 80;
            posY = 0;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_direct_00");
            posX = 56;
            posY = -34;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("sumopig_c3").GetImage("dmg_low");
            posX = 40;
            posY = 0;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("effects").GetImage("spark_direct_00");
            posX = 24;
            posY = -16;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX * -1, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("gal").GetImage("kick_b08b");
            posX = 0;
            posY = 0;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            // Three '$' glyphs from the FNT_CLEARLY font, tinted green.
            img = Assets.FNT_CLEARLY.GetImage('$');
            color = Palette.GREEN;
            dir = 1;

            posX = 14;
            posY = -50;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 42;
            posY = -48;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 34;
            posY = -58;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
        }

        /// <summary>
        /// Settings preview, built the same way as the shop preview with its own tableau.
        /// </summary>
        void DrawSettingsInfo(Painter g, float time, float focusValue)
        {
            if (mTxtSettings == null)
            {
                mTxtSettings = Assets.TEXT_MANAGER.GetText("#Settings").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += 20;
            DrawPanel(g, time, 78, focusValue, 48);
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawSettingsSprites(g, time, posX - 1, posY, focusValue);
            DrawSettingsSprites(g, time, posX + 1, posY, focusValue);
            DrawSettingsSprites(g, time, posX, posY - 1, focusValue);
            DrawSettingsSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            DrawSettingsSprites(g, time, posX, posY, focusValue);

            posX = 249;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY += 108;
            txt = mTxtSettings;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Settings tableau relative to (193, 116) plus the caller's offset.
        /// </summary>
        void DrawSettingsSprites(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Image img = null;
            offsetX += 193;
            offsetY += 116;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            color = Palette.GRAY;

            img = ImageLibraryCollections.Inst.Get("breakables").GetImage("drum_roll");
            posX = -30;
            posY = -10;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("breakables").GetImage("drum_normal");
            posX = 54;
            posY = -23;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = 32;
            posY = -20;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = 8;
            posY = -10;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
            posX = -16;
            posY = -8;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            posX = 110;
            posY = -14;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            color = Palette.WHITE;

            img = ImageLibraryCollections.Inst.Get("rat_c6").GetImage("stand00");
            posX = 98;
            posY = -8;
            dir = -1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("rat_c6").GetImage("bike0");
            posX = 48;
            posY = -4;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("rat_c3").GetImage("waiting_0");
            posX = 8;
            posY = -4;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
        }

        /// <summary>
        /// Language preview: the current-language names from the "eng" and "spa" texts slide in
        /// from opposite sides by OFFSET, with a bouncing "?" to their right.
        /// </summary>
        void DrawLanguageInfo(Painter g, float time, float focusValue)
        {
            if (mTxtLanguage1 == null)
            {
                // Both names are cached together, keyed on the first.
                mTxtLanguage1 = Assets.TEXT_MANAGER.GetText("eng", "CURRENT_LANG").ToUpperInvariant();
                mTxtLanguage2 = Assets.TEXT_MANAGER.GetText("spa", "CURRENT_LANG").ToUpperInvariant();
            }

            DrawPanel(g, time, 78, focusValue, 48);
            
            int OFFSET = MathBasics.Round(MathBasics.Median(16, 0, Interpolation.EaseInSin(focusValue)));
            int posX = 233;
            int posY = 84;
            float VALOR1 = focusValue;
            string txt = null;

            txt = mTxtLanguage1;
            DrawModeTitle(g, posX + OFFSET, posY, time, txt, VALOR1);

            posX -= 32;
            posY += 24;
            txt = mTxtLanguage2;
            DrawModeTitle(g, posX - OFFSET, posY, time, txt, VALOR1);

            posX += 100;
            posY -= 8;
            txt = "?";
            // The "?" is lifted by Interpolation.Jump of the fraction of each unit of time, times
            // -8 pixels; dividing by 1 leaves the fraction unchanged.
            DrawModeTitle(g, posX, posY + MathBasics.Round(Interpolation.Jump((time % 1) / 1) * -8), time, txt, VALOR1);
        }

        /// <summary>
        /// Credits preview: a logo drawn twice, then the title.
        /// </summary>
        void DrawCreditsInfo(Painter g, float time, float focusValue)
        {
            if (mTxtCredits == null)
            {
                mTxtCredits = Assets.TEXT_MANAGER.GetText("#Credits").ToUpperInvariant();
            }

            Image img = null;
            int posX = 0;
            int posY = 0;
            Color color = Palette.Nes.SKY_BLUE_LV1;
            // The first colour is replaced at once by one that cycles with time. This tinted copy
            // sits 2 pixels right of and below the white copy drawn afterward.
            color = Palette.CreateColor((time), 1, 0.25f);
            float VALOR = focusValue;
            DrawPanel(g, time, 68, focusValue, 64);

            img = Assets.IMGLIB_HUD_PROPS.GetImage("ixnonixdev_logo");
            posX = 209;
            posY = 100;
            posX += MathBasics.Round(MathBasics.Median(16, 0, Interpolation.EaseInSin(focusValue)));
            g.DrawImage(img, posX, posY, 1, 1, 0, color, VALOR);
            posX -= 2;
            posY -= 2;

            color = Palette.WHITE;
            g.DrawImage(img, posX, posY, 1, 1, 0, color, VALOR);

            posX += 64;
            posY += 24;
            posX += MathBasics.Round(MathBasics.Median(-32, 0, Interpolation.EaseInSin(focusValue)));
            string txt = mTxtCredits;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Quit preview, built the same way as the settings preview with its own tableau.
        /// </summary>
        void DrawLeaveInfo(Painter g, float time, float focusValue)
        {
            if (mTxtLeave == null)
            {
                mTxtLeave = Assets.TEXT_MANAGER.GetText("#Quit Game").ToUpperInvariant();
            }

            string txt = "";
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            posX += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseInSin(focusValue)));
            posY += 20;
            DrawPanel(g, time, 78, focusValue, 48);
            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            DrawLeaveSprites(g, time, posX - 1, posY, focusValue);
            DrawLeaveSprites(g, time, posX + 1, posY, focusValue);
            DrawLeaveSprites(g, time, posX, posY - 1, focusValue);
            DrawLeaveSprites(g, time, posX, posY + 1, focusValue);
            g.AddShaderModeChange(null);
            DrawLeaveSprites(g, time, posX, posY, focusValue);
            posX = 249;
            posX += MathBasics.Round(MathBasics.Median(-16, 0, Interpolation.EaseInSin(focusValue)));
            posY += 108;
            txt = mTxtLeave;
            DrawModeTitle(g, posX, posY, time, txt, VALOR);
        }

        /// <summary>
        /// Quit tableau relative to (247, 116) plus the caller's offset.
        /// </summary>
        void DrawLeaveSprites(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Image img = null;
            offsetX += 247;
            offsetY += 116;
            int posX = 0;
            int posY = 0;
            Color color = Palette.WHITE;
            float VALOR = focusValue;
            float rescaleX = 1;
            int dir = 1;

            img = ImageLibraryCollections.Inst.Get("leadgirl_c4").GetImage("taunt6");
            posX = -48;
            posY = -20;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("pugicat").GetImage("electrify00");
            posX = -64;
            posY = -4;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("man").GetImage("walk02b");
            posX = 16;
            posY = -4;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);

            img = ImageLibraryCollections.Inst.Get("slavegirl_c4").GetImage("walk01c");
            posX = 64;
            posY = -12;
            dir = 1;
            g.DrawImage(img, offsetX + posX, offsetY + posY, rescaleX * dir, rescaleX, 0, color, VALOR);
        }

        /// <summary>
        /// Draws a title in the FNT_RAGE font: four two-pixel offsets under the replace shader for
        /// a border, then two additive glows sized from the measured width and the font height,
        /// then the main text with its first colour argument shifted by HALF_PI.
        /// </summary>
        void DrawModeTitle(Painter g, int x, int y, float time, string txt, float a)
        {
            var primary = Palette.CreateColor(time, 0.25f, 1);
            ImageFont font = Assets.FNT_RAGE;

            g.AddShaderModeChange(Assets.SHADER_REPLACE);
            Commands.DrawTextLine(g, txt, font, x - 2, y, primary, a);
            Commands.DrawTextLine(g, txt, font, x + 2, y, primary, a);
            Commands.DrawTextLine(g, txt, font, x, y - 2, primary, a);
            // The width returned by the last border pass sizes the horizontal glow: half the text
            // width plus 64.
            var final = Commands.DrawTextLine(g, txt, font, x, y + 2, primary, a);
            int width = final.Width;
            primary = Palette.CreateColor(time + MathConstants.HALF_PI, 0.5f, 1);
            var secondary = Palette.CreateColor(time, 0.5f, 1);
            g.AddShaderModeChange(null);
            g.AddBlendModeChange(BLEND_MODE.ADD);
            Commands.DrawFlashLight(g, x, y + font.Height - 2, width / 2 + 64, 8, secondary, a, true, true);
            Commands.DrawFlashLight(g, x, y + font.Height - 2, 8, font.Height * 2, secondary, a, true, true);
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
            Commands.DrawTextLine(g, txt, font, x, y, primary, a);
        }

        /// <summary>
        /// Draws a full-width black band at y with the given height, glow lines on its top and
        /// bottom edges, a shade under the top, and three additive light bars sweeping across at
        /// different periods. Everything scales with focusValue.
        /// </summary>
        void DrawPanel(Painter g, float time, int y, float focusValue, int height)
        {
            Rectangle target = new Rectangle(0, y, Constants.SCREEN_WIDTH, height);
            float a = focusValue;
            // Below half focus the band closes toward its middle. At focus 0.5 the easing input is
            // 0 and no height is removed; at focus 0 the input is 1. Half of the removed height
            // moves the top down, so the band stays centred.
            if (focusValue < 0.5f)
            {
                int rescale = MathBasics.Round(height * Interpolation.EaseInOutQuad(1 - focusValue * 2));
                target.Y += rescale / 2;
                target.Height -= rescale;
            }

            g.DrawRectangle(target, Palette.BLACK, a * 0.25f);

            Commands.DrawFlashLight(g, target.CenterX, target.Top + 1, target.Width, 2, Palette.WHITE, a * 0.5f, false, true);
            Commands.DrawFlashLight(g, target.CenterX, target.Bottom - 1, target.Width, 2, Palette.WHITE, a * 0.5f, false, true);

            // The top quarter gets a black gradient whose alpha runs from a down to 0.
            g.DrawGradient(new Rectangle(target.X, target.Y + 2, target.Width, target.Height / 4), true, Palette.BLACK, Palette.BLACK, a * 1f, 0);
            float speed = 0;
            Color color = Palette.WHITE;
            // The bars are one pixel shorter than the band.
            target.Height -= 1;
            // Three bars of width 256, 128 and 64, each with its own timing, colour and base
            // alpha. The cases only set these values; the shared code after the switch draws.
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case ((int)0):
                        {
                            target.Width = 256;
                            target.X = -target.Width;
                            speed = MathBasics.GetValuePortion(mTime % 4f, 0.5f, 4);
                            color = Palette.CreateColor(mTime, 1, 1);
                            a = 0.5f;
                        }
                        break;
                    case ((int)1):
                        {
                            target.Width = 128;
                            target.X = -target.Width;
                            // This bar's portion is taken with its ends given as 2 and 0, the
                            // reverse of the other two bars.
                            speed = MathBasics.GetValuePortion(mTime * 0.5f % 3, 2f, 0);
                            color = Palette.CreateColor((mTime % (MathConstants.TWO_PI)) * 2, 1, 1);
                            a = 0.35f;
                        }
                        break;
                    case ((int)2):
                        {
                            target.Width = 64;
                            target.X = -target.Width;
                            speed = MathBasics.GetValuePortion((mTime * 0.12f) % 2, 0.5f, 2);
                            color = Palette.CreateColor((mTime % (MathConstants.TWO_PI)) * 3, 1, 1);
                            a = 0.45f;
                        }
                        break;
                }

                // Bar X comes from the eased progress, with SCREEN_WIDTH and -2 * width as the two
                // ends.
                target.X = MathBasics.Round(MathBasics.Median(Constants.SCREEN_WIDTH, -target.Width * 2, Interpolation.EaseInOutQuad(speed)));

                // Alpha rises and falls with Interpolation.Jump of the progress and follows the
                // panel's focus.
                a *= Interpolation.Jump(speed) * focusValue;
                g.AddBlendModeChange(BLEND_MODE.ADD);
                // Two slanted quads form one bar. The first runs from transparent on its left to
                // the colour on its right; X then moves by the width, and the second runs from the
                // colour back to transparent. Each quad's bottom edge is shifted left by the bar
                // height.
                g.DrawVertexQuad(target.Left, target.Top,
            target.Right, target.Top,
            target.Right - target.Height, target.Bottom,
            target.Left - target.Height, target.Bottom,
                Palette.TRANSPARENT, color, color, Palette.TRANSPARENT, a);

                target.X += target.Width;

                g.DrawVertexQuad(target.Left, target.Top,
target.Right, target.Top,
target.Right - target.Height, target.Bottom,
target.Left - target.Height, target.Bottom,
    color, Palette.TRANSPARENT, Palette.TRANSPARENT, color, a);

                // The glow sits at the bottom-left corner of the second quad. Its alpha is scaled
                // by where that point lies between 64 and the screen width, passed through
                // EaseOutQuad, Jump and EaseInQuad.
                int level = target.Left - target.Height;
                float rescaleValue = Interpolation.EaseInQuad(Interpolation.Jump(Interpolation.EaseOutQuad(MathBasics.GetProportionAt(level, 64, Constants.SCREEN_WIDTH))));
                a *= rescaleValue;

                color = Palette.WHITE;
                Commands.DrawFlashLight(g, level, target.Bottom, target.Width, 8, color, a, true, true);
                Commands.DrawFlashLight(g, level, target.Bottom, 8, 32, color, a, true, true);

                g.AddBlendModeChange(BLEND_MODE.NORMAL);
            }
        }

        /// <summary>
        /// Adds one entry and its preview channel at the same index. The name and tip come from
        /// LocalizableTextManager, the tip under "TIP_FOR_" followed by the name key. Enabled
        /// starts false and is set by the next Process.
        /// </summary>
        void AddEntry(string name, Action action, Func<bool> newContent = null, Func<bool> activeCondition = null, int aInfo = -1)
        {
            Entry entry = new Entry();
            entry.Name = LocalizableTextManager.Inst.GetText(name);
            entry.Tip = LocalizableTextManager.Inst.GetText("TIP_FOR_" + name);
            entry.Action = action;
            entry.Enabled = false;
            entry.NewContentEvaluator = newContent;
            entry.ActiveCondition = activeCondition;
            mEntries.Add(entry);
            mInfoByItem.Add(aInfo);
        }

        /// <summary>
        /// Per-entry data: display name, tip, action, enabled flag refreshed by Process, highlight
        /// fade written by Update, and the optional new-content and availability checks.
        /// </summary>
        class Entry
        {
            public string Name;
            public string Tip;
            public Action Action;
            public bool Enabled;
            /// <summary>
            /// 1 while highlighted, decaying toward 0 afterward; Draw eases it for colour, width
            /// and glow.
            /// </summary>
            public float SelectedValue;
            public Func<bool> NewContentEvaluator;
            public Func<bool> ActiveCondition;
        }

        /// <summary>
        /// Curve for mSelectionTween. A move across more than two entries, such as Cancel's jump to
        /// the last entry, uses Commands.InterpolationAccelBrake, and a single step uses
        /// InterpolationAccelBrakeEx2. The eased fraction then goes to MathBasics.Median together
        /// with the two ends.
        /// </summary>
        static float BounceInterpolation(float aFrom, float aTo, float aValue)
        {
            if (System.Math.Abs(aFrom - aTo) > 2)
            {
                aValue = Commands.InterpolationAccelBrake(aValue);
            }
            else
            {
                aValue = Commands.InterpolationAccelBrakeEx2(aValue);
            }

            return MathBasics.Median(aFrom, aTo, aValue);
        }
    }
}
