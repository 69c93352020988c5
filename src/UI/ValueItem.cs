/*
 * A menu row with a localized label on the left and a right-aligned number. Process reads LEFT or
 * RIGHT, clamps the result, plays a move or cancel sound and calls the callback only when the
 * number changes; Draw renders both texts through UICommands.DrawMenuText and hides the arrow at
 * each limit.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A label with a number from MIN_VALUE to MAX_VALUE: LEFT and RIGHT change it and report it.
    /// </summary>
    public class ValueItem : UIComponent
    {
        public const int MIN_VALUE = 0;
        public const int MAX_VALUE = 10;

        private readonly string mText;
        private readonly Action<int> mAction;

        public int Value { get; private set; }

        public ValueItem(UISkin aSkin, string aTextKey, bool aEnabled, int aValue, Action<int> aAction)
        {
            Skin = aSkin;
            IsSelectable = true;
            Enabled = aEnabled;

            mText = LocalizableTextManager.Inst.GetText(aTextKey);
            mAction = aAction;
            Value = aValue;

            // Width reserves room for the widest value text, "< 10 >", so the row keeps one size
            // whatever the value.
            Width = Skin.Font.MeasureStringWidth(mText) + Skin.MarginBig + Skin.Font.MeasureStringWidth("< " + MAX_VALUE + " >");
            Height = Skin.Font.Height;
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            if (!Enabled)
            {
                return;
            }

            int lMove = 0;
            // LEFT is tried first, and RIGHT is not consumed once LEFT is, so each call takes at
            // most one step.
            if (aInput.TryConsume(InputProvider.BTN.LEFT))
            {
                lMove = -1;
            }
            else if (aInput.TryConsume(InputProvider.BTN.RIGHT))
            {
                lMove = 1;
            }

            int lValue = MathBasics.Clamp(Value + lMove, MIN_VALUE, MAX_VALUE);
            // An unchanged value means either no key or a limit was hit: at 10, RIGHT clamps back
            // to 10, so only the cancel sound plays and the callback is skipped.
            if (lValue == Value)
            {
                if (lMove != 0)
                {
                    UICommands.PlaySound(Skin.SoundCancel);
                }
                return;
            }

            Value = lValue;
            UICommands.PlaySound(Skin.SoundMove);
            if (mAction != null)
            {
                mAction(Value);
            }
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            float lSelectedValue = Enabled ? FocusedValue : 0f;
            UICommands.DrawMenuText(g, Skin, mText, X + aOffsetX, Y + aOffsetY, Enabled, lSelectedValue, aFocusValue);

            // Value 0 draws "  0 >" and 10 draws "< 10  ".
            string lValue = (Value > MIN_VALUE ? "< " : "  ") + Value + (Value < MAX_VALUE ? " >" : "  ");
            int lValueX = X + aOffsetX + Width - Skin.Font.MeasureStringWidth(lValue);
            UICommands.DrawMenuText(g, Skin, lValue, lValueX, Y + aOffsetY, Enabled, lSelectedValue, aFocusValue);
        }
    }
}
