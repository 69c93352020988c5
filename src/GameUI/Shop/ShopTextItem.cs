/*
 * Shop text entry that is selectable, enabled and has no tip; it draws a "new" marker beside its
 * text whenever its condition was true at the last Update.
 */
using System;
using BeatEmUpGame.UI;
using BeatEmUpGame.Scripts;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.GameUI.Shop
{
    class ShopTextItem : TextItem
    {
        private Func<bool> mNewCondition;
        private bool mShowNew;

        public ShopTextItem(UISkin aSkin, String aTextKey, Action aAction, Func<bool> aNewCondition) : base(aSkin, aTextKey, true, true, false, aAction)
        {
            mShowNew = false;
            mNewCondition = aNewCondition;
        }

        public override void Update(float delta)
        {
            base.Update(delta);

            // The condition is evaluated again on every Update, so it must be non-null; Draw only
            // reads the stored flag.
            mShowNew = mNewCondition.Invoke();
        }

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            base.Draw(g, time, offsetX, offsetY, focusValue);

            // The marker sits 2 pixels right of the text's measured width and 2 pixels above its
            // top edge.
            if(mShowNew)
                Commands.DrawNew(g, time, X + offsetX + Width + 2, Y + offsetY - 2, focusValue, -1);
        }
    }
}
