/*
 * Builds a vertical menu panel from components that a subclass adds in InitializeComponent, which
 * runs the first time the menu is added to a container. It stacks each component below the last
 * and keeps a cursor index over the selectable ones. Each frame, Process passes input to the
 * selected component before moving the cursor with UP and DOWN. Update focuses only the selected
 * child and runs a pending close action once the menu's FocusedValue has reached zero. Draw paints
 * the panel, title band, cursor bar and border, then the components and the selected component's
 * tip, all shifted while the menu is entering.
 */
using System;
using System.Collections.Generic;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A panel of components laid out one under another; UP and DOWN move the cursor over the selectable ones.
    /// The components are created by InitializeComponent when the menu is added to a container.
    /// </summary>
    public abstract class CascadeMenu : UIComponent
    {
        /// <summary>
        /// List order is both the top-to-bottom layout order and the cursor order.
        /// </summary>
        private readonly List<UIComponent> mComponents = new List<UIComponent>();
        private string mTitle;
        /// <summary>
        /// -1 means no component is selectable, and SelectedComponent is then null.
        /// </summary>
        private int mSelectedIndex = -1;
        private UIComponent mDefaultComponent;
        private UIComponent mCancelComponent;
        /// <summary>
        /// Guards InitializeComponent so adding the menu to a container again keeps the components
        /// already built and the current selection.
        /// </summary>
        private bool mInitialized;
        private bool mClosing;
        private Action mCloseAction;

        /// <summary>
        /// Whether the selected component gets the highlight bar.
        /// </summary>
        public bool MarkSelected { get; set; }

        protected CascadeMenu()
        {
            IsSelectable = true;
            UseBigFocusSpeed = true;
            MarkSelected = true;
        }

        protected abstract void InitializeComponent();

        public override void OnAddedAsComponent(IUIContainer aContainer)
        {
            base.OnAddedAsComponent(aContainer);

            if (!mInitialized)
            {
                mInitialized = true;
                InitializeComponent();

                // The default wins only if it is in the list; otherwise the search starts at -1
                // and so returns the first selectable index. For example, with [text, text, YES,
                // NO] and no default, it checks 0, 1 and 2 and picks 2.
                int lDefault = mDefaultComponent == null ? -1 : mComponents.IndexOf(mDefaultComponent);
                mSelectedIndex = lDefault >= 0 ? lDefault : FindSelectable(-1, 1);
            }

            // Runs on every add, not just the first, so children always get the menu's current
            // container.
            foreach (UIComponent lComponent in mComponents)
            {
                lComponent.OnAddedAsComponent(aContainer);
            }
        }

        #region BUILDING
        /// <summary>
        /// Call this before any AddComponent. The title is drawn at the panel's top, and the added
        /// height only pushes components down if it comes first.
        /// </summary>
        protected void SetTitle(string aTitleKey, string aArg0, string aArg1, string aArg2)
        {
            mTitle = string.Format(LocalizableTextManager.Inst.GetText(aTitleKey), aArg0, aArg1, aArg2);
            Width = Math.Max(Width, Skin.Font.MeasureStringWidth(mTitle));
            Height += Skin.Font.Height + Skin.MarginBig;
        }

        /// <summary>
        /// Places the component at the current bottom and then grows Height. For example, with
        /// Margin 2 and items 10 high, items land at Y 0, 12 and 24.
        /// </summary>
        protected void AddComponent(UIComponent aComponent)
        {
            aComponent.X = 0;
            aComponent.Y = Height;
            Width = Math.Max(Width, aComponent.Width);
            Height += aComponent.Height + Skin.Margin;

            mComponents.Add(aComponent);

            // Handles components added after initialization: they get the container at once, and
            // the cursor moves onto them if nothing was selectable before.
            if (mInitialized)
            {
                aComponent.OnAddedAsComponent(Container);
                if (mSelectedIndex < 0)
                {
                    mSelectedIndex = FindSelectable(-1, 1);
                }
            }
        }

        /// <summary>
        /// Refers to the most recently added component, so it must follow an AddComponent; an empty
        /// list makes the index -1 and throws.
        /// </summary>
        protected void SetLastAsDefault()
        {
            mDefaultComponent = mComponents[mComponents.Count - 1];
        }

        protected void SetLastAsCancelComponent()
        {
            mCancelComponent = mComponents[mComponents.Count - 1];
        }
        #endregion

        #region CLOSING
        /// <summary>
        /// Fades the menu out and then calls aOnClosed.
        /// </summary>
        protected void Close(Action aOnClosed)
        {
            // Once mClosing is set, Process ignores input and Update unfocuses every child; the
            // action waits in mCloseAction until Update sees FocusedValue at or below zero.
            mClosing = true;
            mCloseAction = aOnClosed;
            IsSelectable = false;
        }

        protected void CloseAndPop()
        {
            // Container.Pop removes whatever is on top, so this expects the menu to still be the
            // top layer when the close finishes.
            Close(Container.Pop);
        }
        #endregion

        private UIComponent SelectedComponent
        {
            get { return mSelectedIndex >= 0 ? mComponents[mSelectedIndex] : null; }
        }

        /// <summary>
        /// Searches circularly, starting one step from aFrom, and checks each component at most
        /// once; the last check is aFrom itself. An empty list skips the loop and returns -1, so
        /// the modulo never divides by zero.
        /// </summary>
        private int FindSelectable(int aFrom, int aDirection)
        {
            int lCount = mComponents.Count;
            for (int i = 1; i <= lCount; i++)
            {
                // C# % keeps the sign of the dividend, so lCount is added before the second
                // modulo. For example, with 4 items, from 0 and direction -1: (-1 % 4 + 4) % 4 =
                // 3.
                int lIndex = ((aFrom + aDirection * i) % lCount + lCount) % lCount;
                if (mComponents[lIndex].IsSelectable)
                {
                    return lIndex;
                }
            }
            return -1;
        }

        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            for (int i = 0; i < mComponents.Count; i++)
            {
                // Only the selected child is focused, and only while the menu itself is focused
                // and not closing.
                mComponents[i].Focused = Focused && !mClosing && i == mSelectedIndex;
                mComponents[i].Update(aDelta);
            }

            // The action is cleared before it runs so it fires only once, even though it may pop
            // and dispose this menu.
            if (mClosing && FocusedValue <= 0 && mCloseAction != null)
            {
                Action lAction = mCloseAction;
                mCloseAction = null;
                lAction();
            }
        }

        public override void Process(InputProvider aInput, float aDelta)
        {
            base.Process(aInput, aDelta);

            // Ignores input while closing, while the menu is less than halfway focused, or when
            // nothing is selectable.
            if (mClosing || FocusedValue < 0.5f || mSelectedIndex < 0)
            {
                return;
            }

            // cancel goes to the cancel component, and presses it when it is already there
            if (mCancelComponent != null && aInput.TryConsume(InputProvider.BTN.CANCEL))
            {
                // A second CANCEL, with the cursor already on the cancel component, becomes an
                // ACCEPT press that the component handles in the Process call below.
                if (SelectedComponent == mCancelComponent)
                {
                    aInput.SetButtonState(InputProvider.BTN.ACCEPT, true);
                }
                else
                {
                    mSelectedIndex = mComponents.IndexOf(mCancelComponent);
                    UICommands.PlaySound(Skin.SoundMove);
                    // Returns so the component does not also get input in the same frame the
                    // cursor jumped.
                    return;
                }
            }

            // The child sees input before navigation, so it can consume UP and DOWN; TextBoxItem
            // clears all buttons, which keeps the cursor on it.
            SelectedComponent.Process(aInput, aDelta);

            // The child's action may have called Close.
            if (mClosing)
            {
                return;
            }

            int lMove = 0;
            if (aInput.TryConsume(InputProvider.BTN.UP))
            {
                lMove = -1;
            }
            else if (aInput.TryConsume(InputProvider.BTN.DOWN))
            {
                lMove = 1;
            }

            if (lMove != 0)
            {
                int lNext = FindSelectable(mSelectedIndex, lMove);
                // With only one selectable component, FindSelectable comes back to the same index,
                // so no sound plays.
                if (lNext != mSelectedIndex)
                {
                    mSelectedIndex = lNext;
                    UICommands.PlaySound(Skin.SoundMove);
                }
            }
        }

        public override void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue)
        {
            // Combines the parent's fade with the menu's own.
            float lAlpha = aFocusValue * FocusedValue;
            if (lAlpha <= 0)
            {
                return;
            }

            // At lEnter 1 the offset is zero; at 0 the panel is shifted by the full
            // FocusBigOffsetX and FocusBigOffsetY.
            float lEnter = Skin.FocusBigInterpolation(FocusedValue);
            int lX = X + aOffsetX + MathBasics.Round(Skin.FocusBigOffsetX * (1 - lEnter));
            int lY = Y + aOffsetY + MathBasics.Round(Skin.FocusBigOffsetY * (1 - lEnter));

            DrawPanel(g, aTime, lX, lY, lAlpha);

            foreach (UIComponent lComponent in mComponents)
            {
                lComponent.Draw(g, aTime, lX, lY, lAlpha);
            }

            UIComponent lSelected = SelectedComponent;
            if (lSelected != null && lSelected.Tip != null)
            {
                int lTipX = lX + Width / 2 - Skin.Font.MeasureStringWidth(lSelected.Tip) / 2;
                // Centers the tip under the panel, past the bottom padding and border, and fades
                // it with the selected component's focus.
                UICommands.DrawMenuText(g, Skin, lSelected.Tip, lTipX, lY + Height + Skin.MarginBig + Skin.BorderSize + Skin.Margin, true, 0, lAlpha * lSelected.FocusedValue);
            }
        }

        private void DrawPanel(Painter g, float aTime, int aX, int aY, float aAlpha)
        {
            int lPadding = Skin.MarginBig;
            // The panel reaches MarginBig beyond the content area on each side.
            Rectangle lPanel = new Rectangle(aX - lPadding, aY - lPadding, Width + lPadding * 2, Height + lPadding * 2);

            // shadow
            g.DrawRectangle(new Rectangle(lPanel.X + Skin.ShadowLongDistance, lPanel.Y + Skin.ShadowLongDistance, lPanel.Width, lPanel.Height), Palette.BLACK, Skin.ShadowAlpha * aAlpha);

            // background
            Color lBg1 = Focused ? Skin.ColorActiveContainterBg1 : Skin.ColorInactiveContainterBg1;
            Color lBg2 = Focused ? Skin.ColorActiveContainterBg2 : Skin.ColorInactiveContainterBg2;
            g.DrawGradient(lPanel, false, lBg1, lBg2, Skin.ContainerBgAlpha * aAlpha, Skin.ContainerBgAlpha * aAlpha);

            // title band
            if (mTitle != null)
            {
                Color lContainer1 = Focused ? Skin.ColorActiveContainter1 : Skin.ColorInactiveContainter1;
                Color lContainer2 = Focused ? Skin.ColorActiveContainter2 : Skin.ColorInactiveContainter2;
                // The band covers the top padding, one font line and half a big margin.
                Rectangle lBand = new Rectangle(lPanel.X, lPanel.Y, lPanel.Width, lPadding + Skin.Font.Height + Skin.MarginBig / 2);
                g.DrawGradient(lBand, true, lContainer1, lContainer2, Skin.BgAlpha * aAlpha, Skin.BgAlpha * aAlpha);

                int lTitleX = aX + Width / 2 - Skin.Font.MeasureStringWidth(mTitle) / 2;
                UICommands.DrawMenuText(g, Skin, mTitle, lTitleX, aY, true, 1, aAlpha);
            }

            // cursor bar
            UIComponent lSelected = SelectedComponent;
            if (MarkSelected && lSelected != null && lSelected.FocusedValue > 0)
            {
                // Pulses between 0 and 1 once per Skin.LoopTimeSlow of aTime.
                float lPulse = 0.5f + MathBasics.Sin(aTime / Skin.LoopTimeSlow * MathBasics.TWO_PI) * 0.5f;
                Color lBar = lSelected.Enabled ? Color.BlendTint(Skin.ColorBgSelected, Skin.ColorBgSelected2, lPulse) : Skin.ColorBgDisabled;
                // The bar spans the full menu width at the selected component's Y, one pixel
                // larger on every side.
                Rectangle lBarRect = new Rectangle(aX - 1, aY + lSelected.Y - 1, Width + 2, lSelected.Height + 2);
                g.DrawRectangle(lBarRect, lBar, Skin.BgAlpha * aAlpha * lSelected.FocusedValue);
            }

            // border
            Color lBorder1 = Focused ? Skin.ColorActiveBorder1 : Skin.ColorInactiveBorder1;
            Color lBorder2 = Focused ? Skin.ColorActiveBorder2 : Skin.ColorInactiveBorder2;
            for (int i = 0; i < Skin.BorderSize; i++)
            {
                // Draws BorderSize nested outlines outside the panel, with the outermost in color
                // 1 and the inner ones in color 2. For example, with BorderSize 2, i=0 starts 2 px
                // outside and is 4 px wider and taller, and i=1 starts 1 px outside and is 2 px
                // larger.
                Rectangle lLine = new Rectangle(lPanel.X - Skin.BorderSize + i, lPanel.Y - Skin.BorderSize + i, lPanel.Width + (Skin.BorderSize - i) * 2, lPanel.Height + (Skin.BorderSize - i) * 2);
                g.DrawRectangleOutlinePointless(lLine, i == 0 ? lBorder1 : lBorder2, aAlpha);
            }
        }
    }
}
