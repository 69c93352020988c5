/*
 * Shows a story game's end result. The first time it is added to a container, it turns the
 * session's total score into coins and records them in the save data, along with the game-over
 * count and the play-count requirement. Update advances a timer that Draw uses to count the scores
 * and coins up over COUNT_DURATION. ACCEPT during the count skips to its end, and ACCEPT
 * afterwards makes the component unselectable. Once it is unselectable, fully unfocused and on
 * top, it replaces itself with the game over menu.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// The result of a story game: the players' scores and the coins they earn with them. ACCEPT goes on to the game over menu.
    /// </summary>
    class EndGameResult : UIComponent
    {
        public enum Mode
        {
            GAME_OVER,
        }

        /// <summary>
        /// Seconds the score and coin numbers take to count up to their final values.
        /// </summary>
        private const float COUNT_DURATION = 1.5f;

        private readonly string mTxtTitle;
        private readonly string mTxtTotal;
        private readonly string mTxtCoins;
        private int mEarnedCoins;
        /// <summary>
        /// Set on the first OnAddedAsComponent, so the coins and counters are recorded only once
        /// even if the component is added to a container again.
        /// </summary>
        private bool mRegistered;
        private float mTime;

        public EndGameResult(Mode aMode)
        {
            Skin = UISkin.Default;
            IsSelectable = true;
            UseBigFocusSpeed = true;

            mTxtTitle = Assets.TEXT_MANAGER.GetText("GAME_OVER");
            mTxtTotal = Assets.TEXT_MANAGER.GetText("TOTAL_SCORE");
            mTxtCoins = Assets.TEXT_MANAGER.GetText("EARNED_COINS");

            Width = 224;
            // The four extra rows are the title (which takes two rows, as Draw skips a row after
            // it), the total and the coins. For example, two players give six rows.
            Height = (GameSession.Inst.GetPlayerAmount() + 4) * (Skin.Font.Height + Skin.Margin);
            UICommands.CenterComponent(this, 177, 100);
        }

        public override void OnAddedAsComponent(IUIContainer aContainer)
        {
            base.OnAddedAsComponent(aContainer);

            if (mRegistered)
            {
                return;
            }
            mRegistered = true;

            // the score of the game is paid in coins
            mEarnedCoins = GameSession.Inst.GetTotalScore() / Commands.GetPriceOfCoins(false);
            SaveData.Inst.AddCoins(mEarnedCoins);
            SaveData.Inst.GameOverCount++;
            SaveData.Inst.MeetNewRequeriment(Constants.REQ.PLAY_COUNT_1);
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);
            mTime += aDelta;

            // Clearing IsSelectable in Process starts the fade-out. The swap to GameOverMenu waits
            // until the focus value reaches 0 while this is still the top component.
            if (!IsSelectable && FocusedValue == 0 && Container.TopComponent == this)
            {
                Container.Pop();
                Container.Push(new GameOverMenu());
            }
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            // During the count, ACCEPT only jumps the timer to the end, so that press cannot also
            // leave the screen.
            if (mTime < COUNT_DURATION)
            {
                if (aInput.TryConsume(InputProvider.BTN.ACCEPT))
                {
                    mTime = COUNT_DURATION;
                }
                return;
            }

            if (aInput.TryConsume(InputProvider.BTN.ACCEPT))
            {
                UICommands.PlaySound(Skin.SoundSelect);
                IsSelectable = false;
            }
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            float lAlpha = aFocusValue * FocusedValue;
            if (lAlpha <= 0)
            {
                return;
            }

            Rectangle lBounds = GetBoundsAt(aOffsetX, aOffsetY);
            g.DrawRectangle(lBounds, Palette.BLACK, 0.75f * lAlpha);
            g.DrawRectangleOutlinePointless(lBounds, Skin.ColorActiveBorder1, lAlpha);

            // Portion of the count elapsed. Every number drawn below is scaled by it, so they all
            // rise together.
            float lCount = MathBasics.GetValuePortion(mTime, 0, COUNT_DURATION);
            int lRowHeight = Skin.Font.Height + Skin.Margin;
            int lLeft = lBounds.X + Skin.MarginBig;
            int lRight = lBounds.Right - Skin.MarginBig;
            int lY = lBounds.Y + Skin.Margin;

            UICommands.DrawMenuText(g, Skin, mTxtTitle, lBounds.CenterX - Skin.Font.MeasureStringWidth(mTxtTitle) / 2, lY, true, 1f, lAlpha);
            lY += lRowHeight * 2;

            // Only active player slots get a row, labelled with that player's type in upper case.
            for (int i = 0; i < GameSession.Inst.ActivePlayers.Length; i++)
            {
                if (!GameSession.Inst.ActivePlayers[i])
                {
                    continue;
                }

                DrawRow(g, GameSession.Inst.PlayerTypes[i].ToUpperInvariant(), MathBasics.Round(GameSession.Inst.GetScore(i) * lCount), lLeft, lRight, lY, lAlpha);
                lY += lRowHeight;
            }

            DrawRow(g, mTxtTotal, MathBasics.Round(GameSession.Inst.GetTotalScore() * lCount), lLeft, lRight, lY, lAlpha);
            lY += lRowHeight;
            DrawRow(g, mTxtCoins, MathBasics.Round(mEarnedCoins * lCount), lLeft, lRight, lY, lAlpha);
        }

        /// <summary>
        /// Draws the label left-aligned at aLeft and the value right-aligned, so its last digit
        /// ends at aRight.
        /// </summary>
        private void DrawRow(Painter g, string aText, int aValue, int aLeft, int aRight, int aY, float aAlpha)
        {
            string lValue = aValue.ToString();
            UICommands.DrawMenuText(g, Skin, aText, aLeft, aY, true, 0f, aAlpha);
            UICommands.DrawMenuText(g, Skin, lValue, aRight - Skin.Font.MeasureStringWidth(lValue), aY, true, 1f, aAlpha);
        }
    }
}
