/*
 * Keeps a stack of UI layers in a list whose last item is the top. Push notifies the component of
 * its container and then focuses only the top. Pop disposes the top and refocuses the one below.
 * Update runs every layer, Process feeds input only to the top, and Draw paints bottom to top with
 * darkening back covers between layers.
 */
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A stack of components: the top one takes the input, the ones below stay drawn behind a back cover.
    /// </summary>
    public class ComponentLayerGroup : IUIContainer
    {
        private readonly List<UIComponent> mComponents = new List<UIComponent>();
        private readonly UISkin mSkin;
        private Rectangle mBounds;

        /// <summary>
        /// Draws a single back cover behind all the layers instead of one behind each layer.
        /// </summary>
        public bool CoverOnlyBack { get; set; }

        public ComponentLayerGroup(UISkin aSkin, int aX, int aY, int aWidth, int aHeight)
        {
            mSkin = aSkin;
            mBounds = new Rectangle(aX, aY, aWidth, aHeight);
        }

        #region IUIContainer
        /// <summary>
        /// OnAddedAsComponent runs before the focus refresh, so a CascadeMenu has built its
        /// components by the time it is focused.
        /// </summary>
        public void Push(UIComponent aComponent)
        {
            mComponents.Add(aComponent);
            aComponent.OnAddedAsComponent(this);
            RefreshFocus();
        }

        public void Pop()
        {
            // Popping an empty stack does nothing.
            if (mComponents.Count == 0)
            {
                return;
            }

            UIComponent lTop = mComponents[mComponents.Count - 1];
            mComponents.RemoveAt(mComponents.Count - 1);
            lTop.Dispose();
            RefreshFocus();
        }

        public Rectangle GetBounds()
        {
            return mBounds;
        }

        public UIComponent TopComponent
        {
            get { return mComponents.Count > 0 ? mComponents[mComponents.Count - 1] : null; }
        }
        #endregion

        public float FocusedValue
        {
            // Returns 0 when the stack is empty.
            get { return mComponents.Count > 0 ? TopComponent.FocusedValue : 0f; }
        }

        private void RefreshFocus()
        {
            for (int i = 0; i < mComponents.Count; i++)
            {
                mComponents[i].Focused = i == mComponents.Count - 1;
            }
        }

        public void Update(float aDelta)
        {
            // Iterates a copy because an Update can run a close action that pops and so changes
            // the list, which would make a foreach over the list itself throw.
            foreach (UIComponent lComponent in mComponents.ToArray())
            {
                lComponent.Update(aDelta);
            }
        }

        public void Process(InputProvider aInput, float aDelta)
        {
            UIComponent lTop = TopComponent;
            if (lTop != null)
            {
                lTop.Process(aInput, aDelta);
            }
        }

        public void Draw(Painter g, float aTime)
        {
            Draw(g, aTime, 0, 0);
        }

        public void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY)
        {
            for (int i = 0; i < mComponents.Count; i++)
            {
                UIComponent lComponent = mComponents[i];

                // By default, a cover is drawn before every layer, including the bottom, faded by
                // that layer's focus, so each layer dims everything below it. With CoverOnlyBack,
                // one cover faded by the top's focus goes before the bottom layer, and only when
                // there are at least two layers.
                if (!CoverOnlyBack)
                {
                    DrawBackCover(g, lComponent.FocusedValue);
                }
                else if (i == 0 && mComponents.Count > 1)
                {
                    DrawBackCover(g, TopComponent.FocusedValue);
                }

                lComponent.Draw(g, aTime, aOffsetX, aOffsetY, 1f);
            }
        }

        private void DrawBackCover(Painter g, float aValue)
        {
            // A zero alpha, as for an unfocused layer, skips the draw and the blend mode changes.
            float lAlpha = mSkin.BackCoverAlpha * aValue;
            if (lAlpha <= 0)
            {
                return;
            }

            g.AddBlendModeChange(mSkin.BackCoverBlendMode);
            g.DrawGradient(mBounds, false, mSkin.ColorBackCover1, mSkin.ColorBackCover2, lAlpha, lAlpha);
            // Restores normal blending so later layers are not drawn in the cover's mode.
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }
    }
}
