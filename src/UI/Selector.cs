/*
 * Shows a localized label with a value list, with the current value right-aligned. LEFT steps
 * back, and RIGHT or ACCEPT steps forward, wrapping at both ends. Each change calls the action
 * with the raw value, not its localized text. While focused and enabled, arrows around the value
 * blink.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A label with a list of values: LEFT and RIGHT (or ACCEPT) cycle them and report the chosen one.
    /// </summary>
    public class Selector : UIComponent
    {
        private readonly string mText;
        private readonly string[] mValues;
        private readonly string[] mValueTexts;
        private readonly Action<string> mAction;
        private int mSelectedIndex;

        /// <summary>
        /// A value not in the list gives index -1, which becomes 0.
        /// </summary>
        public Selector(UISkin aSkin, string aTextKey, bool aEnabled, string aCurrentValue, Action<string> aAction, string[] aValues, int aWidth)
            : this(aSkin, aTextKey, aEnabled, Array.IndexOf(aValues, aCurrentValue), aAction, aValues, aWidth)
        {
        }

        /// <summary>
        /// Splits only on commas with no trimming, so "A, B" gives " B".
        /// </summary>
        public Selector(UISkin aSkin, string aTextKey, bool aEnabled, int aCurrentIndex, Action<string> aAction, string aCsvValues, int aWidth)
            : this(aSkin, aTextKey, aEnabled, aCurrentIndex, aAction, aCsvValues.Split(','), aWidth)
        {
        }

        private Selector(UISkin aSkin, string aTextKey, bool aEnabled, int aCurrentIndex, Action<string> aAction, string[] aValues, int aWidth)
        {
            Skin = aSkin;
            IsSelectable = true;
            Enabled = aEnabled;

            mText = LocalizableTextManager.Inst.GetText(aTextKey);
            mValues = aValues;
            mValueTexts = new string[aValues.Length];
            int lValueWidth = 0;
            for (int i = 0; i < aValues.Length; i++)
            {
                mValueTexts[i] = LocalizableTextManager.Inst.GetText(aValues[i]);
                // Sizes for the widest value with its arrows, so any value fits the auto width.
                lValueWidth = Math.Max(lValueWidth, Skin.Font.MeasureStringWidth("< " + mValueTexts[i] + " >"));
            }

            mSelectedIndex = aCurrentIndex < 0 ? 0 : aCurrentIndex;
            mAction = aAction;

            // An aWidth of zero or less sizes the selector to fit the label, a gap and the widest
            // value.
            Width = aWidth > 0 ? aWidth : Skin.Font.MeasureStringWidth(mText) + Skin.MarginBig + lValueWidth;
            Height = Skin.Font.Height;
        }

        /// <summary>
        /// Also runs the action, so the change is reported. An unknown value returns false and
        /// leaves the selection unchanged.
        /// </summary>
        public bool TrySelect(string aValue)
        {
            int lIndex = Array.IndexOf(mValues, aValue);
            if (lIndex < 0)
            {
                return false;
            }

            Select(lIndex);
            return true;
        }

        private void Select(int aIndex)
        {
            mSelectedIndex = aIndex;
            if (mAction != null)
            {
                mAction(mValues[mSelectedIndex]);
            }
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            if (!Enabled)
            {
                return;
            }

            int lMove = 0;
            // LEFT wins if it is pressed together with RIGHT.
            if (aInput.TryConsume(InputProvider.BTN.LEFT))
            {
                lMove = -1;
            }
            else if (aInput.TryConsume(InputProvider.BTN.RIGHT) || aInput.TryConsume(InputProvider.BTN.ACCEPT))
            {
                lMove = 1;
            }

            if (lMove != 0)
            {
                // Wraps both ways. For example, with 3 values, LEFT from 0 gives (0 - 1 + 3) % 3 =
                // 2.
                Select((mSelectedIndex + lMove + mValues.Length) % mValues.Length);
                UICommands.PlaySound(Skin.SoundMove);
            }
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            float lSelectedValue = Enabled ? FocusedValue : 0f;
            UICommands.DrawMenuText(g, Skin, mText, X + aOffsetX, Y + aOffsetY, Enabled, lSelectedValue, aFocusValue);

            string lValue = mValueTexts[mSelectedIndex];
            // Arrows show for the first half of each LoopTimeSlow period, and spaces of the same
            // length replace them otherwise.
            if (Focused && Enabled && aTime % Skin.LoopTimeSlow < Skin.LoopTimeSlow / 2)
            {
                lValue = "< " + lValue + " >";
            }
            else
            {
                lValue = "  " + lValue + "  ";
            }

            // Right-aligns the value at the selector's Width.
            int lValueX = X + aOffsetX + Width - Skin.Font.MeasureStringWidth(lValue);
            UICommands.DrawMenuText(g, Skin, lValue, lValueX, Y + aOffsetY, Enabled, lSelectedValue, aFocusValue);
        }
    }
}
