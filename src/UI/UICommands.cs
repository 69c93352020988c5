/*
 * Helpers shared by menu components: playing a UI sound, placing a component at the centre of its
 * container or of a given point, and drawing menu text with a shadow, a colour blend and a focus
 * offset, all driven by the fade values a component computes in Update.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.UI
{
    public static class UICommands
    {
        public static void PlaySound(Sound aSound)
        {
            SoundPlayer.Inst.PlaySingle(aSound, 1f, 1f, 0f, null);
        }

        /// <summary>
        /// Centers the component in the bounds of its container.
        /// </summary>
        public static void CenterComponent(UIComponent aComponent)
        {
            // Container is set only by OnAddedAsComponent, so the component must have been added
            // first; otherwise Container is null and this call throws.
            Rectangle lBounds = aComponent.Container.GetBounds();
            CenterComponent(aComponent, lBounds.CenterX, lBounds.CenterY);
        }

        public static void CenterComponent(UIComponent aComponent, int aCenterX, int aCenterY)
        {
            // Integer division rounds the half-size down: width 101 centred at 200 gives X = 200 -
            // 50 = 150.
            aComponent.X = aCenterX - aComponent.Width / 2;
            aComponent.Y = aCenterY - aComponent.Height / 2;
        }

        /// <summary>
        /// Draws a menu text with its shadow: aSelectedValue blends it to the selected colour and moves it by the focus offset.
        /// </summary>
        public static void DrawMenuText(Painter g, UISkin aSkin, string aText, int aX, int aY, bool aEnabled, float aSelectedValue, float aFocusValue)
        {
            if (aFocusValue <= 0)
            {
                return;
            }

            float lMove = aSkin.FocusInterpolation(aSelectedValue);
            int lX = aX + MathBasics.Round(aSkin.FocusOffsetX * lMove);
            int lY = aY + MathBasics.Round(aSkin.FocusOffsetY * lMove);

            Color lColor = aEnabled ? Color.BlendTint(aSkin.ColorTextEnabled, aSkin.ColorTextSelected, aSelectedValue) : aSkin.ColorTextDisabled;

            // The shadow is drawn first so the text lies over it, and both fade with aFocusValue;
            // disabled text still moves by whatever aSelectedValue the caller passes.
            g.DrawText(aText, aSkin.Font, new Vector2D(lX + aSkin.ShadowShortDistance, lY + aSkin.ShadowShortDistance), 0, Palette.BLACK, aSkin.ShadowAlpha * aFocusValue);
            g.DrawText(aText, aSkin.Font, new Vector2D(lX, lY), 0, lColor, aFocusValue);
        }
    }
}
