using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using Xunit;

namespace FightNRage.Tests
{
    [Collection(GameHost.COLLECTION)]
    public class MenuTests
    {
        const float DT = 1f / 60f;

        #region The game on the fake back end, a scripted keyboard

        class Listener : IAppListener
        {
            public Func<ulong, bool> OnUpdate = u => false;
            public void Initialize() { SaveData.Inst.Reset(); }
            public void Update(float aDeltaTime) { if (!OnUpdate(App.Inst.GetUpdateCount())) App.Close(); }
            public void Render(float aDeltaTime) { }
            public void Deinitialize() { }
        }

        /// <summary>
        /// Runs the app on the fake core, one update a frame, with the game loaded and fresh save data: aKeys gives the keys held at each update, aUpdate runs once per update
        /// (after the input is read) for as long as it returns true.
        /// </summary>
        static void RunGame(Func<ulong, Key[]> aKeys, Func<ulong, bool> aUpdate)
        {
            GameHost.LoadGame();
            var lListener = new Listener() { OnUpdate = aUpdate };
            GameHost.RunApp(lListener, new GameHost.FakeCore() { KeysDown = aKeys, OneUpdateAFrame = true });
        }

        static void StartGame()
        {
            RunGame(u => new Key[0], u => false);
        }

        #endregion

        #region Driving a layer of menus

        static void Step(ComponentLayerGroup aLayer, InputProvider aInput, int aUpdates = 30)
        {
            for (int i = 0; i < aUpdates; i++)
            {
                aLayer.Update(DT);
                aLayer.Process(aInput, DT);
            }
        }

        static void Press(ComponentLayerGroup aLayer, InputProvider aInput, params InputProvider.BTN[] aButtons)
        {
            foreach (InputProvider.BTN lButton in aButtons)
            {
                aInput.SetButtonState(lButton, true);
                aLayer.Process(aInput, DT);
                aInput.ClearAllButtons();
                Step(aLayer, aInput);
            }
        }

        #endregion

        #region Main menu

        [Fact]
        public void MainMenuCursorMovesStopsAtTheEdgesAndAccepts()
        {
            StartGame();
            MainMenuComponent.SelectedIndex = 0;
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(new PressAnyKeyComponent(new MainMenuComponent()));
            Step(lLayer, lInput);

            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.IsType<MainMenuComponent>(lLayer.TopComponent);

            Press(lLayer, lInput, InputProvider.BTN.DOWN);
            Assert.Equal(1, MainMenuComponent.SelectedIndex);
            Press(lLayer, lInput, InputProvider.BTN.UP, InputProvider.BTN.UP);
            Assert.Equal(0, MainMenuComponent.SelectedIndex);

            // cancel jumps to the last entry (quit); down can't go past it; accepting it asks for confirmation
            Press(lLayer, lInput, InputProvider.BTN.CANCEL);
            int lLast = MainMenuComponent.SelectedIndex;
            Assert.True(lLast > 1);
            Press(lLayer, lInput, InputProvider.BTN.DOWN);
            Assert.Equal(lLast, MainMenuComponent.SelectedIndex);
            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.IsType<ConfirmationPopUp>(lLayer.TopComponent);

            // answering no comes back to the menu, which takes the input again
            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.IsType<MainMenuComponent>(lLayer.TopComponent);
            Press(lLayer, lInput, InputProvider.BTN.UP);
            Assert.Equal(lLast - 1, MainMenuComponent.SelectedIndex);
        }

        [Fact]
        public void ArcadeModeOpensThePlayerAmountMenuAndItsCancelClosesIt()
        {
            StartGame();
            MainMenuComponent.SelectedIndex = 0;
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(new MainMenuComponent());
            Step(lLayer, lInput);

            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.IsType<CoopFreeSelectionMenu>(lLayer.TopComponent);

            // cancel goes to the cancel button, a second cancel presses it and the menu closes itself
            Press(lLayer, lInput, InputProvider.BTN.CANCEL, InputProvider.BTN.CANCEL);
            Assert.IsType<MainMenuComponent>(lLayer.TopComponent);
        }

        #endregion

        #region Selectors (the settings menu's audio)

        [Fact]
        public void SettingsSelectorsCycleTheirValuesAndReportThemToSaveData()
        {
            StartGame();
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(new SettingsMenu());
            Step(lLayer, lInput);
            string[] lBgm = { "BGM_MUTED", "BGM_LOW", "BGM_NORMAL" };
            int lStart = Array.IndexOf(lBgm, SaveData.Inst.CurrentBgmVolume);
            int lMaster = SaveData.Inst.CurrentMasterVolume;

            // display, gameplay, input, master volume, music volume
            Press(lLayer, lInput, InputProvider.BTN.DOWN, InputProvider.BTN.DOWN, InputProvider.BTN.DOWN, InputProvider.BTN.DOWN);
            Press(lLayer, lInput, InputProvider.BTN.RIGHT);
            Assert.Equal(lBgm[(lStart + 1) % 3], SaveData.Inst.CurrentBgmVolume);
            Press(lLayer, lInput, InputProvider.BTN.LEFT, InputProvider.BTN.LEFT);
            Assert.Equal(lBgm[(lStart + 2) % 3], SaveData.Inst.CurrentBgmVolume);

            // the master volume goes by steps and stops at its ends
            Press(lLayer, lInput, InputProvider.BTN.UP, InputProvider.BTN.LEFT);
            Assert.Equal(Math.Max(lMaster - 1, ValueItem.MIN_VALUE), SaveData.Inst.CurrentMasterVolume);
            for (int i = 0; i < ValueItem.MAX_VALUE + 2; i++)
                Press(lLayer, lInput, InputProvider.BTN.RIGHT);
            Assert.Equal(ValueItem.MAX_VALUE, SaveData.Inst.CurrentMasterVolume);
        }

        [Fact]
        public void DefaultSettingsPutTheSelectorsBackToTheirDefaults()
        {
            StartGame();
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(new DisplaySettingsMenu());
            Step(lLayer, lInput);

            // screen mode, effect, scanlines: change them
            Press(lLayer, lInput, InputProvider.BTN.DOWN, InputProvider.BTN.RIGHT, InputProvider.BTN.DOWN, InputProvider.BTN.RIGHT);
            Assert.NotEqual("POST_EFFECT_CRT_TV_OLD", SaveData.Inst.CurrentVideoEffect);
            Assert.NotEqual("SCANLINES_SLIGHT", SaveData.Inst.CurrentScanlinesMode);

            // hdr, colour, defaults
            Press(lLayer, lInput, InputProvider.BTN.DOWN, InputProvider.BTN.DOWN, InputProvider.BTN.DOWN, InputProvider.BTN.ACCEPT);
            Assert.Equal("POST_EFFECT_CRT_TV_OLD", SaveData.Inst.CurrentVideoEffect);
            Assert.Equal("SCANLINES_SLIGHT", SaveData.Inst.CurrentScanlinesMode);
        }

        #endregion

        #region Pop-ups

        [Fact]
        public void ConfirmationAnswersYesAndNoThenCloses()
        {
            StartGame();
            var lAnswers = new List<string>();
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(null);

            // yes is the default answer here
            lLayer.Push(new ConfirmationPopUp("TITLE", "MESSAGE", true, () => lAnswers.Add("yes"), () => lAnswers.Add("no")));
            Step(lLayer, lInput);
            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.Equal(new[] { "yes" }, lAnswers);
            Assert.Null(lLayer.TopComponent);

            // cancel goes to no, a second cancel answers it
            lLayer.Push(new ConfirmationPopUp("TITLE", "MESSAGE", true, () => lAnswers.Add("yes"), () => lAnswers.Add("no")));
            Step(lLayer, lInput);
            Press(lLayer, lInput, InputProvider.BTN.CANCEL);
            Assert.Equal(new[] { "yes" }, lAnswers);
            Press(lLayer, lInput, InputProvider.BTN.CANCEL);
            Assert.Equal(new[] { "yes", "no" }, lAnswers);
            Assert.Null(lLayer.TopComponent);
        }

        #endregion

        #region Shop

        [Fact]
        public void ShopSellsAnItemForEnoughCoinsAndRefusesWithoutThem()
        {
            StartGame();
            var lInput = new InputProvider();
            var lLayer = GameUICommands.CreateComponentLayer(null);
            var lItem = Constants.SHOP_ITEM.EXTRA_SPEEDS;
            int lPrice = Constants.GetShopItemPrice(lItem);
            SaveData.Inst.AddCoins(lPrice - 1 - SaveData.Inst.Coins);

            // the confirmation starts on no: up to yes, accept
            SaveData.TryBuy(lLayer, lItem, lPrice, null, null);
            Step(lLayer, lInput);
            Press(lLayer, lInput, InputProvider.BTN.UP, InputProvider.BTN.ACCEPT);
            Assert.IsType<MessageBox>(lLayer.TopComponent);
            Assert.False(SaveData.Inst.IsSold(lItem));
            Assert.Equal(lPrice - 1, SaveData.Inst.Coins);
            Press(lLayer, lInput, InputProvider.BTN.ACCEPT);
            Assert.Null(lLayer.TopComponent);

            SaveData.Inst.AddCoins(1);
            SaveData.TryBuy(lLayer, lItem, lPrice, null, null);
            Step(lLayer, lInput);
            Press(lLayer, lInput, InputProvider.BTN.UP, InputProvider.BTN.ACCEPT);
            Assert.Null(lLayer.TopComponent);
            Assert.True(SaveData.Inst.IsSold(lItem));
            Assert.Equal(0, SaveData.Inst.Coins);
        }

        #endregion

        #region Input

        [Fact]
        public void InputConfigurationStoresARemappedKeyboardInSaveData()
        {
            // a key to leave the waiting, '1' for the first keyboard, escape to configure it again,
            // then the nine keys (up, down, left, right, attack, jump, special, start, back) and enter
            Key[] lScript =
            {
                Key.Space, Key.Num1, Key.Escape,
                Key.I, Key.K, Key.J, Key.L, Key.A, Key.S, Key.D, Key.Q, Key.W,
                Key.Enter,
            };
            ComponentLayerGroup lLayer = null;
            var lInput = new InputProvider();

            RunGame(u => u >= 4 && u % 4 == 0 && u / 4 - 1 < (ulong)lScript.Length ? new[] { lScript[u / 4 - 1] } : new Key[0], u =>
            {
                if (lLayer == null)
                    lLayer = GameUICommands.CreateComponentLayer(new InputConfigComponent(null));
                lLayer.Update(DT);
                lLayer.Process(lInput, DT);
                return u < 4 * (ulong)lScript.Length + 60;
            });

            InputConfigComponent.Data lProfile = SaveData.Inst.InputData["KEYBOARD_1"];
            Assert.Equal((int)Key.I, lProfile.Indexs[GameDevice.KEY_UP]);
            Assert.Equal((int)Key.A, lProfile.Indexs[GameDevice.KEY_ATTACK]);
            Assert.Equal((int)Key.W, lProfile.Indexs[GameDevice.KEY_BACK]);
            Assert.Null(lLayer.TopComponent);
        }

        [Fact]
        public void HeldDirectionRepeatsAfterADelayButAcceptDoesNot()
        {
            int lDowns = 0;
            int lAccepts = 0;
            var lInput = new InputProvider();

            // down and enter held for one second
            RunGame(u => u >= 1 && u <= 60 ? new[] { Key.Down, Key.Enter } : new Key[0], u =>
            {
                lInput.ProcessInput(DT);
                if (lInput.TryConsume(InputProvider.BTN.DOWN))
                    lDowns++;
                if (lInput.TryConsume(InputProvider.BTN.ACCEPT))
                    lAccepts++;
                return u < 70;
            });

            // the first press, then one every 0.1 s after 0.4 s
            Assert.InRange(lDowns, 6, 8);
            Assert.Equal(1, lAccepts);
        }

        #endregion
    }
}
