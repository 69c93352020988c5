/*
 * Base renderable node of a display tree: each object keeps its transformation, color tint, alpha,
 * blend mode, smoothing and visibility, plus a parent link and a child list created on first use.
 * Draw renders the object's own content through the OnDraw hook, then pushes its tint, blend mode,
 * smoothing and matrix onto the surface, draws the children recursively and restores the surface
 * afterwards. Hidden objects instead pass OnNotDraw down the tree. AddChild and RemoveChild keep
 * the parent link in step with the child list, and a static counter rises on construction and
 * falls on Dispose.
 */
namespace IxnoNix.Framework.Utils
{
    using IxnoNix.Core;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Un objeto de renderizado.
    /// Para que un objeto se pueda renderizar en el motor este debe
    /// heredar de este.
    /// </summary>
    public class DisplayObject : System.IDisposable, INameable
    {
        /// <summary>
        /// Transformacion (posicion, escala y rotacion).
        /// </summary>
        private Transformation mMatrix = Transformation.Default;

        /// <summary>
        /// Incremented in Create and decremented in Dispose, so it counts instances built but not
        /// yet disposed.
        /// </summary>
        private static int mGlobalCount = 0;

        #region Propiedades estaticas.

        public static int TotalCount
        {
            get
            {
                return mGlobalCount;
            }
        }

        #endregion

        #region Propiedades.

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        public Transformation Transformation
        {
            get { return mMatrix; }
            set { mMatrix = value; }
        }

        public BLEND_MODE BlendMode
        {
            get { return mBlendMode; }
            set { mBlendMode = value; }
        }

        public Shader Shader
        {
            get { return mShader; }
            set { mShader = value; }
        }

        public bool Smoothing
        {
            get { return mSmoothing; }
            set { mSmoothing = value; }
        }

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        #endregion

        /// <summary>
        /// Constructor de DisplayObject.
        /// </summary>
        public DisplayObject()
        {
            Create();
        }

        /// <summary>
        /// Se llama al crear la instancia.
        /// </summary>
        private void Create()
        {
            // Every constructor path goes through here, so the counter covers all instances.
            mGlobalCount++;

            mLocked = false;
            this.Visible = true;
            this.mMatrix.Position = Vector2D.Zero;
            this.mMatrix.Rotation = 0.0f;
            this.mMatrix.Scale = Vector2D.One;
            this.mColor = Color.White;
            this.mAlpha = 1.0f;
            this.mParent = null;
            this.mChilds = null;
            // The default transformation replaces the position, rotation and scale set just above.
            this.mMatrix = Transformation.Default;

            Smoothing = false;
            BlendMode = BLEND_MODE.NORMAL;
        }


        internal bool IsLocked
        {
            get
            {
                return mLocked;
            }
        }

        /// <summary>
        /// Nothing in this class clears the lock once set.
        /// </summary>
        internal void LockIt()
        {
            mLocked = true;
        }

        /// <summary>
        /// Se llama cuando se limpia el objeto.
        /// </summary>
        internal void Clean()
        {
            // Children are detached, not disposed, and this object's own parent link stays as it
            // was.
            this.Reset();

            if (this.mChilds != null)
            {
                foreach (DisplayObject d in this.mChilds)
                {
                    d.SetParent(null);
                }

                this.mChilds.Clear();
                this.mChilds = null;
            }
        }

        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        {
            this.Visible = true;
            this.mMatrix = Transformation.Default;
            this.mColor = Color.White;
            this.mAlpha = 1.0f;
        }

        /// <summary>
        /// Invoca OnDraw y dibuja los hijos.
        /// </summary>
        public void Draw(IDrawableSurface aSurface, float aDt = 0)
        {
            // OnDraw runs before this object's tint, blend mode, smoothing and matrix are pushed,
            // so this method applies them only to the children, not to what OnDraw draws.
            if (this.Visible)
            {
                OnDraw(aSurface, aDt);

                // With no children, the surface state is never touched, so nothing needs saving or
                // restoring.
                if (mChilds != null && mChilds.Count > 0)
                {

                    Color savedColor = aSurface.Color;
                    BLEND_MODE savedBlendMode = aSurface.BlendMode;
                    bool savedSmoothing = aSurface.Smoothing;
                    object savedMatrix = aSurface.GetMatrix();

                    // Combines the surface's current color with this object's RGB and alpha, so
                    // tints and transparency build up from parent to child.
                    aSurface.Color = aSurface.Color.Blend(new Color(Color, mAlpha));
                    aSurface.BlendMode = BlendMode;
                    aSurface.Smoothing = Smoothing;
                    aSurface.ApplyMatrixTransformation(mMatrix);

                    foreach (DisplayObject d in mChilds)
                    {
                        d.Draw(aSurface, aDt);
                    }

                    // Restoring after the loop means the next sibling starts from the state its
                    // parent left, not from this object's.
                    aSurface.Color = savedColor;
                    aSurface.BlendMode = savedBlendMode;
                    aSurface.Smoothing = savedSmoothing;
                    aSurface.SetMatrix(savedMatrix);
                }
            }
            else
            {
                // A hidden object skips OnDraw and its children entirely; OnNotDraw is the only
                // hook that runs.
                OnNotDraw();
            }
        }

        /// <summary>
        /// Se ejecuta cuando es invocado Draw.
        /// </summary>
        protected virtual void OnDraw(IDrawableSurface aSurface, float aDt)
        {
        }

        /// <summary>
        /// Calls OnNotDraw on each child directly, skipping their Visible check, so every
        /// descendant of a hidden object gets the call whatever its own visibility.
        /// </summary>
        protected virtual void OnNotDraw()
        {
            if (this.mChilds != null && this.mChilds.Count > 0)
            {
                foreach (DisplayObject d in this.mChilds)
                {
                    d.OnNotDraw();
                }
            }
        }



        /// <summary>
        /// Asocia un nuevo RenderObject a este como hijo.
        /// </summary>
        public void AddChild(DisplayObject d)
        {
            // The list is created here on first use and set back to null by Clean and Dispose.
            if(this.mChilds == null)
            {
                this.mChilds = new List<DisplayObject>();
            }
            // There is no duplicate check: adding the same child twice lists it twice, so it draws
            // twice. A child still under another parent stays in that parent's list, and only its
            // parent link is moved here.
            this.mChilds.Add(d);
            d.SetParent(this);            
        }


        /// <summary>
        /// Quita al RenderObject como hijo.
        /// </summary>
        public void RemoveChild(DisplayObject d)
        {
            // Both failure cases throw NullReferenceException: an unknown child, or no child list
            // at all.
            if (this.mChilds != null)
            {
                if (this.mChilds.Contains(d))
                {
                    // Only the first occurrence is removed from the list, yet the parent link is
                    // cleared in any case.
                    this.mChilds.Remove(d);
                    d.SetParent(null);
                }
                else
                {
                    throw new NullReferenceException("El hijo " + d + " no existe o ya fue eliminado.");
                }
            }
            else
            {
                throw new NullReferenceException("El displayObject no tiene hijos.");
            }
        }

        public bool HasChild(DisplayObject d)
        {
            // Returns false, without throwing, when the child list was never created.
            return (this.mChilds != null && mChilds.Contains(d));
        }

        /// <summary>
        /// Devuelve el hijo con el nombre indicado.
        /// </summary>
        public DisplayObject GetChildByName(String aName)
        {
            // Returns the first child whose name matches, or null when there are none or no match.
            if (this.mChilds != null)
            {
                foreach (DisplayObject d in this.mChilds)
                {
                    if (d.Name == aName)
                    {
                        return d;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Setea el padre.
        /// </summary>
        private void SetParent(DisplayObject aParent)
        {
            mParent = aParent;
        }

        /// <summary>
        /// Obtiene la referencia al padre.
        /// </summary>
        public DisplayObject Parent
        {
            get
            {
                return mParent;
            }
        }

        /// <summary>
        /// Obtiene y setea el color que aplica a gfxs.
        /// </summary>
        public Color Color
        {
            get
            {
                return mColor;
            }
            set
            {
                // Copies only the RGB channels; mColor's own alpha is never changed here, and
                // transparency comes from the Alpha property.
                this.mColor.R = value.R;
                this.mColor.G = value.G;
                this.mColor.B = value.B;
            }
        }

        /// <summary>
        /// Obtiene y setea el factor alpha.
        /// </summary>
        public float Alpha
        {
            get
            {
                return this.mAlpha;
            }
            set
            {
                // Values outside the range are clamped; e.g. 1.5 is stored as 1.0, and -0.2 as
                // 0.0.
                this.mAlpha = MathBasics.Clamp(value, 0.0f, 1.0f);
            }
        }


        /// <summary>
        /// Obtiene un Vector2D con la pos.
        /// </summary>
        public Vector2D GetPos()
        {
            return this.mMatrix.Position;
        }

        public Vector2D Pos
        {
            get { return mMatrix.Position; }
            set { mMatrix.Position = value; }
        }

        public void SetPos(Vector3D aPos)
        {
            // The Z component is ignored.
            mMatrix.X = aPos.X;
            mMatrix.Y = aPos.Y;
        }

        public void SetPos(Vector2D aPos)
        {
            mMatrix.X = aPos.X;
            mMatrix.Y = aPos.Y;
        }

        public void SetPos(int aX, int aY)
        {
            mMatrix.X = aX;
            mMatrix.Y = aY;
        }

        public void SetPos(float aX, float aY)
        {
            mMatrix.X = aX;
            mMatrix.Y = aY;
        }


        public float X
        {
            get { return mMatrix.X; }
            set { mMatrix.X = value; }
        }

        public float Y
        {
            get { return mMatrix.Y; }
            set { mMatrix.Y = value; }
        }


        /// <summary>
        /// Stored only; no method in this class reads it.
        /// </summary>
        public float Depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }


        /// <summary>
        /// Obtiene un Vector2D con la escala.
        /// </summary>
        public Vector2D GetScale()
        {
            return this.mMatrix.Scale;
        }


        public void SetScale(Vector2D aScale)
        {
            mMatrix.Scale = aScale;
        }

        public void SetScale(float aScaleX, float aScaleY)
        {
            mMatrix.ScaleX = aScaleX;
            mMatrix.ScaleY = aScaleY;
        }

        public void SetScale(float aScale)
        {
            // Uniform scale: the same factor on both axes.
            SetScale(aScale, aScale);
        }

        public float ScaleX
        {
            get
            {
                return mMatrix.Scale.X;
            }
            set
            {
                mMatrix.ScaleX = value;
            }
        }

        public float ScaleY
        {
            get
            {
                return mMatrix.Scale.Y;
            }
            set
            {
                mMatrix.ScaleY = value;
            }
        }


        /// <summary>
        /// Aceda a la rotacion.
        /// </summary>
        public float Rotation
        {
            get { return this.mMatrix.Rotation; }
            // C# remainder keeps the sign of the dividend, so values stay in (-2π, 2π). For
            // example, 7 becomes about 0.717, while -1 stays -1.
            set { this.mMatrix.Rotation = value % ((float)Math.PI*2); }
        }


        /// <summary>
        /// Se ejecuta cuando se destruye la instancia.
        /// </summary>
        public virtual void Dispose()
        {
            // RemoveChild clears mParent on the way out, so after this the object has no parent.
            if (this.mParent != null)
            {
                this.mParent.RemoveChild(this);
            }

            if (this.mChilds != null)
            {
                // Children are only detached, not disposed, so they remain live and keep counting
                // in TotalCount.
                foreach (DisplayObject d in this.mChilds)
                {
                    d.SetParent(null);
                }
                this.mChilds.Clear();
                this.mChilds = null;
            }

            // Decrements on every call, including a repeated Dispose on the same object.
            mGlobalCount--;
        }

        #region Pun-Up
        //------------------------------------------------------

        private bool mVisible;
        /// <summary>
        /// Only the RGB channels are written through the Color setter.
        /// </summary>
        private Color mColor;
        private float mAlpha;
        private float mDepth;
        private BLEND_MODE mBlendMode;
        private Shader mShader;
        private bool mSmoothing;
        private DisplayObject mParent;
        /// <summary>
        /// Null until the first AddChild, and again after Clean or Dispose.
        /// </summary>
        private List<DisplayObject> mChilds;
        private bool mLocked;
        private string mName;


        //------------------------------------------------------
        #endregion
    }
}
