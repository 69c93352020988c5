/*
 * Draws each active player's stage statistics in its own column. A row is revealed every
 * ROW_DURATION seconds after ROW_START_TIME, each with a punch sound, and the no-miss and
 * no-damage bonuses come as a final step. OnAdded must run before Paint, because it loads the row
 * texts and takes the list of active player indexes. Once every step is revealed, an accept press
 * or passing MAX_TIME marks the gadget done, which also stops its drawing.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameUI.Gadgets
{
    /// <summary>
    /// The stage results of each player, row after row, inside the panels StageResultsGadget draws.
    /// It is done when a player accepts after all the rows are shown.
    /// </summary>
    class ResultStatsGadget : StagePlayer.Gadget
    {
        private const float ROW_START_TIME = 0.5f;
        private const float ROW_DURATION = 0.4f;
        /// <summary>
        /// Lifetime after which the gadget finishes without any input, provided the rows have all
        /// been revealed.
        /// </summary>
        private const float MAX_TIME = 8f;

        /// <summary>
        /// Row order must match the cases in GetRowValue.
        /// </summary>
        private static readonly string[] ROW_KEYS = { "RESULT_SCORE", "RESULT_DAMAGE", "RESULT_DEFEATED", "RESULT_CRUSHED", "RESULT_MAX_COMBO" };

        private string[] mTxtRows;
        private string mTxtNoMiss;
        private string mTxtNoDamage;
        private int[] mPlayers;

        public override void OnAdded()
        {
            base.OnAdded();

            mTxtRows = new string[ROW_KEYS.Length];
            for (int i = 0; i < ROW_KEYS.Length; i++)
            {
                mTxtRows[i] = Assets.TEXT_MANAGER.GetText(ROW_KEYS[i]);
            }
            mTxtNoMiss = Assets.TEXT_MANAGER.GetText("RESULT_NO_MISS");
            mTxtNoDamage = Assets.TEXT_MANAGER.GetText("RESULT_NO_DAMAGE");

            // Maps each column to a session player index, in GetActivePlayer order.
            mPlayers = new int[GameSession.Inst.GetPlayerAmount()];
            for (int i = 0; i < mPlayers.Length; i++)
            {
                mPlayers[i] = GameSession.Inst.GetActivePlayer(i);
            }
        }

        private float RowsEndTime
        {
            // One slot per row plus one for the bonuses. With 5 rows that is 0.5 + 6 × 0.4 = 2.9
            // seconds.
            get { return ROW_START_TIME + (ROW_KEYS.Length + 1) * ROW_DURATION; }
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            // The <= gives the bonus step its own sound as well: six sounds, at 0.5, 0.9, 1.3,
            // 1.7, 2.1 and 2.5 seconds.
            for (int i = 0; i <= ROW_KEYS.Length; i++)
            {
                if (MathBasics.PassedTime(LifeTime, aDelta, ROW_START_TIME + i * ROW_DURATION))
                {
                    Commands.PlaySound(Assets.SND_PUNCH_2);
                }
            }

            if (!Done && LifeTime > RowsEndTime && (GameSession.Inst.IsPressedAnyAccept() || LifeTime > MAX_TIME))
            {
                Done = true;
            }
        }

        private int GetRowValue(int aRow, int aPlayer)
        {
            GameSession lSession = GameSession.Inst;
            switch (aRow)
            {
                case 0: return lSession.GetScore(aPlayer);
                case 1: return lSession.InflictedDamage[aPlayer];
                case 2: return lSession.DefeatedEnemies[aPlayer];
                case 3: return lSession.CrushedEnemies[aPlayer];
                // Any row above 3 falls through to max combo, which is row 4.
                default: return lSession.MaxCombo[aPlayer];
            }
        }

        public override void Paint(Painter g)
        {
            base.Paint(g);

            // The whole panel fades in during the first ROW_START_TIME seconds and stops drawing
            // once Done is set.
            float lAlpha = Done ? 0f : MathBasics.GetValuePortion(LifeTime, 0, ROW_START_TIME);
            if (lAlpha <= 0)
            {
                return;
            }

            ImageFont lFont = Assets.FONT_SMALL;
            // Splits 354 pixels evenly among the players. For example, two players give 177-pixel
            // columns, centred at 88 and 265.
            int lColumnWidth = 354 / mPlayers.Length;

            for (int p = 0; p < mPlayers.Length; p++)
            {
                int lPlayer = mPlayers[p];
                // Label and value span 94 pixels centred on the column, so the left edge is the
                // centre minus 47.
                int lLeft = lColumnWidth / 2 + p * lColumnWidth - 47;
                int lRight = lLeft + 94;
                int lY = 68;

                Commands.DrawTextLine(g, GameSession.Inst.PlayerTypes[lPlayer].ToUpperInvariant(), Assets.FNT_COMIC, lColumnWidth / 2 + p * lColumnWidth, lY, Palette.WHITE, lAlpha, 0);
                lY += Assets.FNT_COMIC.Height + 4;

                for (int r = 0; r < ROW_KEYS.Length; r++)
                {
                    // Row r fades in over the first half of its own time slot.
                    float lRowAlpha = lAlpha * MathBasics.GetValuePortion(LifeTime, ROW_START_TIME + r * ROW_DURATION, ROW_START_TIME + (r + 0.5f) * ROW_DURATION);
                    Commands.DrawTextLine(g, mTxtRows[r], lFont, lLeft, lY, Palette.LIGHT_GRAY, lRowAlpha, -1);
                    Commands.DrawTextLine(g, GetRowValue(r, lPlayer).ToString(), lFont, lRight, lY, Palette.WHITE, lRowAlpha, 1);
                    lY += lFont.Height + 3;
                }

                // Both bonus lines share the extra slot after the last row.
                float lBonusAlpha = lAlpha * MathBasics.GetValuePortion(LifeTime, ROW_START_TIME + ROW_KEYS.Length * ROW_DURATION, RowsEndTime);
                if (GameSession.Inst.NoMiss[lPlayer])
                {
                    Commands.DrawTextLine(g, mTxtNoMiss, lFont, lLeft, lY, Palette.YELLOW, lBonusAlpha, -1);
                    lY += lFont.Height + 3;
                }
                if (GameSession.Inst.NoDamage[lPlayer])
                {
                    Commands.DrawTextLine(g, mTxtNoDamage, lFont, lLeft, lY, Palette.YELLOW, lBonusAlpha, -1);
                }
            }
        }
    }
}
