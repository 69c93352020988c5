/*
 * Base of every menu element: it holds position, size, skin and enabled state, and each Update
 * eases FocusedValue toward 1 while the component is focused and selectable, or toward 0
 * otherwise, for subclasses to use when drawing. A container hands itself over through
 * OnAddedAsComponent, after which Container can be read; Process takes input, and the abstract
 * Draw renders at an offset with a fade value.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.UI
{
    public abstract class UIComponent : IDisposable
    {
        #region PROPERTIES
        public UISkin Skin { get; set; }
        public bool IsSelectable { get; set; }
        public bool Enabled { get; set; }
        public string Tip { get; set; }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public IUIContainer Container { get; private set; }

        /// <summary>
        /// Set by the owner (container or menu) while this component is the one receiving the input.
        /// </summary>
        public bool Focused { get; set; }

        /// <summary>
        /// Goes to 1 while focused and selectable, to 0 otherwise, at the skin's focus speed.
        /// </summary>
        public float FocusedValue { get; private set; }

        public bool UseBigFocusSpeed { get; set; }
        #endregion

        protected UIComponent()
        {
            Enabled = true;
            // Components start focused, so a selectable component shown alone fades in without any
            // owner setting this.
            Focused = true;
        }

        public Rectangle GetBoundsAt(int aOffsetX, int aOffsetY)
        {
            return new Rectangle(X + aOffsetX, Y + aOffsetY, Width, Height);
        }

        public virtual void OnAddedAsComponent(IUIContainer aContainer)
        {
            Container = aContainer;
        }

        public virtual void Update(float aDelta)
        {
            float lTarget = Focused && IsSelectable ? 1f : 0f;
            // Skin must be set before the first Update; each call moves FocusedValue by aDelta
            // times the speed, e.g. 0.1 × 4 = 0.4.
            float lSpeed = UseBigFocusSpeed ? Skin.FocusBigSpeed : Skin.FocusSpeed;
            FocusedValue = MathBasics.MoveValue(FocusedValue, lTarget, aDelta * lSpeed);
        }

        public virtual void Process(InputProvider aInput, float aDelta)
        {
        }

        public abstract void Draw(Painter g, float aTime, int aOffsetX, int aOffsetY, float aFocusValue);

        public void Draw(Painter g, float aTime)
        {
            Draw(g, aTime, 0, 0, 1f);
        }

        public virtual void Dispose()
        {
        }
    }
}
