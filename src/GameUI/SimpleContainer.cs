/*
 * A UI component that draws nothing itself, so only inherited behavior applies.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;


namespace BeatEmUpGame.GameUI
{
    class SimpleContainer : UIComponent
    {
        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
        }
    }
}
