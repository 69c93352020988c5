/*
 * A blinking prompt, sized to its text and centred on screen, that plays the select sound and
 * pushes the given component onto its container when ACCEPT is pressed.
 */
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// Waits for ACCEPT and then opens the next component over itself.
    /// </summary>
    class PressAnyKeyComponent : UIComponent
    {
        private readonly UIComponent mNext;
        private readonly string mText;

        /// <summary>
        /// Whether the "press any key" text is drawn.
        /// </summary>
        public bool Visible { get; set; }

        public PressAnyKeyComponent(UIComponent aNext)
        {
            mNext = aNext;
            Skin = UISkin.Default;
            IsSelectable = true;
            Visible = true;

            mText = Assets.TEXT_MANAGER.GetText("PRESS_ANY_KEY");
            Width = Skin.Font.MeasureStringWidth(mText);
            Height = Skin.Font.Height;
            UICommands.CenterComponent(this, 177, 150);
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            if (aInput.TryConsume(InputProvider.BTN.ACCEPT))
            {
                UICommands.PlaySound(Skin.SoundSelect);
                // The prompt stays beneath the pushed component, and each ACCEPT pushes the same
                // instance again.
                Container.Push(mNext);
            }
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            // Blinks by hiding during the last quarter of each slow loop period. For example, with
            // a 1-second loop it is drawn from 0 to 0.75 s and hidden until 1 s.
            if (!Visible || aTime % Skin.LoopTimeSlow > Skin.LoopTimeSlow * 0.75f)
            {
                return;
            }

            UICommands.DrawMenuText(g, Skin, mText, X + aOffsetX, Y + aOffsetY, true, 1f, aFocusValue * FocusedValue);
        }
    }
}
