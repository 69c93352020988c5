/*
 * Menu text item. It looks up its localized text and optional tip once, at construction, and sizes
 * itself to the measured text. When an enabled item with an action sees the accept button, it
 * plays the skin's select sound and then runs the action.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.UI
{
    public class TextItem : UIComponent
    {
        private String mText = null;
        private Action mAction = null;

        public TextItem(UISkin aSkin, String aTextKey, bool aSelectable, bool aEnabled, bool aUseTip, Action aAction = null)
        {
            mText = LocalizableTextManager.Inst.GetText(aTextKey);
            IsSelectable = aSelectable;
            Enabled = aEnabled;
            Tip = null;
            if (IsSelectable) 
            {
                if (aUseTip)
                {
                    // The tip key is the text key with TIP_FOR_ in front. It is looked up only for
                    // selectable items with aUseTip set; otherwise Tip stays null.
                    Tip = LocalizableTextManager.Inst.GetText("TIP_FOR_" + aTextKey);
                }
            }
            Skin = aSkin;
            mAction = aAction;
            // This call must come after Skin is assigned, because the size is measured with
            // Skin.Font.
            this.CalculateSize();
        }

        private void CalculateSize()
        {
            Coord2D size = this.Skin.Font.MeasureString(mText);
            this.Width = size.X;
            this.Height = size.Y;
        }

        public override void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);
            
            // Base processing still runs for disabled items and items without an action; only the
            // accept handling is skipped.
            if (!Enabled || mAction == null) return;

            if (input.TryConsume(InputProvider.BTN.ACCEPT))
            {
                UICommands.PlaySound(this.Skin.SoundSelect);
                mAction.Invoke();
            }
        }

        public override void Draw(IxnoNix.Framework.Utils.Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            // A disabled item is drawn with zero own focus, so it never appears focused.
            UICommands.DrawMenuText(g, Skin, mText, X + offsetX, Y + offsetY, Enabled, Enabled ? FocusedValue : 0.0F, focusValue);
        }
    }
}
