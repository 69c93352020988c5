/*
 * Records 2D drawing commands into an ordered list during a frame and replays them onto an
 * IDrawableSurface when the display object is drawn. The public Draw*, Clip* and transformation
 * methods each append one or more IDrawInstruction values, mostly sprite instructions built from a
 * bitmap region or a stretched pixel, or vertex instructions for points, lines and quads. Many of
 * them fold the painter's Color and Alpha into the instruction at recording time. Blend-mode and
 * shader changes live in separate lists tagged with the instruction count at which they were
 * added, and OnDraw walks both lists in step with the instruction list. OnDraw saves and restores
 * the surface's color, blend mode, smoothing, shader and matrix around the replay, then clears
 * everything recorded unless DrawWithoutClearInstructions is driving it, so callers normally
 * re-record every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;
using static IxnoNix.Core.Interpolation;

namespace IxnoNix.Framework.Utils
{
    /// <summary>
    /// Derives from DisplayObject, whose Color, Alpha, BlendMode, Smoothing, Transformation and
    /// Shader set up the surface in OnDraw before the recorded instructions run.
    /// </summary>
    public class Painter : DisplayObject
    {
        /// <summary>
        /// Every recorded step implements this; OnDraw calls Draw on each one in the order it was
        /// added.
        /// </summary>
        public interface IDrawInstruction
        {
            void Draw(IDrawableSurface aSurface);
        }

        /// <summary>
        /// Implementers receive the painter and record into it instead of drawing on a surface
        /// directly.
        /// </summary>
        public interface IDrawable
        {
            void Draw(Painter aPainter);
        }

        /// <summary>
        /// Draw receives the painter to record into plus an already computed screen position,
        /// scale, rotation, tint, alpha, optional blend mode and perspective function; the world
        /// position, Depth and UnderDepth are exposed separately for callers that order entities.
        /// </summary>
        public interface IDrawableEntity
        {
            Coord3D GetVisualWorldPosition();

            int Depth { get; }

            int UnderDepth{get;}

            void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, IxnoNix.Core.Perspective.Function aPerspective);
        }

        /// <summary>
        /// A bitmap region drawn with position, rotation, scale, axis, tint and alpha. It is also
        /// the building block for the sprite-based lines, pixels, rectangles and circles below,
        /// which stretch the 1x1 default pixel image.
        /// </summary>
        public struct SpriteDrawInstruction : IDrawInstruction
        {
            /// <summary>
            /// Holds position, rotation and scale; the Pos, Rotation and Scale properties read and
            /// write its members.
            /// </summary>
            private Transformation t;
            public Transformation Transformation
            {
                get { return t; }
                set { t = value; }
            }

            public Vector2D Pos
            {
                get { return t.Position; }
                set { t.Position = value; }
            }

            public float Rotation
            {
                get { return t.Rotation; }
                set { t.Rotation = value; }
            }

            public Vector2D Scale
            {
                get { return t.Scale; }
                set { t.Scale = value; }
            }

            /// <summary>
            /// Public field so AddSpriteDrawInstruction can fold the painter's tint into its own
            /// copy of the struct before storing it.
            /// </summary>
            public Color color;
            public Color Color
            {
                get { return color; }
                set { color = value; }
            }

            /// <summary>
            /// Public for the same reason as color; multiplied by the painter's Alpha in
            /// AddSpriteDrawInstruction.
            /// </summary>
            public float alpha;
            public float Alpha
            {
                get { return alpha; }
                set { alpha = value; }
            }

            private IBitmap bitmap;
            public IBitmap Bitmap
            {
                get { return bitmap; }
                set { bitmap = value; }
            }

            /// <summary>
            /// Pivot handed to the surface together with the transformation; the Image constructors
            /// take it from the image, the raw-bitmap constructor from the caller.
            /// </summary>
            private Vector2D axis;
            public Vector2D Axis
            {
                get { return axis; }
                set { axis = value; }
            }

            /// <summary>
            /// Region of the bitmap to draw; tiles, scroll pieces and wave rows narrow it to a
            /// sub-rectangle or a single row.
            /// </summary>
            private Rectangle sourceRectangle;
            public Rectangle SourceRectangle
            {
                get { return sourceRectangle; }
                set { sourceRectangle = value; }
            }

            /// <summary>
            /// Keeps the supplied transformation as is and takes bitmap, axis and source rectangle
            /// from the image when the instruction is built.
            /// </summary>
            public SpriteDrawInstruction(Image aImage, Transformation aTransformation, Color aColor, float aAlpha)
            {
                this.t = aTransformation;
                this.color = aColor;
                this.alpha = aAlpha;

                this.bitmap = aImage.Bitmap;
                this.axis = aImage.Axis;
                this.sourceRectangle = aImage.SourceRectangle;
            }

            /// <summary>
            /// Builds the transformation from separate position, rotation and scale values; the
            /// image still supplies bitmap, axis and source rectangle.
            /// </summary>
            public SpriteDrawInstruction(Image aImage, Vector2D aPos, float aRotation, Vector2D aScale, Color aColor, float aAlpha)
            {
                this.t = new Transformation { Position = aPos, Rotation = aRotation, Scale = aScale };
                this.color = aColor;
                this.alpha = aAlpha;

                this.bitmap = aImage.Bitmap;
                this.axis = aImage.Axis;
                this.sourceRectangle = aImage.SourceRectangle;
            }


            /// <summary>
            /// Raw form for callers that need a source rectangle or axis other than the image's
            /// own, such as tiles, scroll pieces and single texture rows.
            /// </summary>
            public SpriteDrawInstruction(IBitmap aTexture, Vector2D aAxis, Rectangle aSourceRectangle, Vector2D aPos, Vector2D aScale, float aRotation, Color aColor, float aAlpha)
            {
                this.t = new Transformation { Position = aPos, Rotation = aRotation, Scale = aScale };
                this.color = aColor;
                this.alpha = aAlpha;

                this.bitmap = aTexture;
                this.axis = aAxis;
                this.sourceRectangle = aSourceRectangle;
            }

            #region IDrawInstruction Members

            /// <summary>
            /// Overwrites the surface Color with this instruction's color and alpha, so for sprites
            /// the painter's Color and Alpha count only through what the recording method baked in,
            /// not through the blended color OnDraw placed on the surface.
            /// </summary>
            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.Color = new Color(this.color, this.alpha);
                aSurface.Draw(this.bitmap, this.sourceRectangle, new Transformation { Position = Pos, Rotation = Rotation, Scale = Scale }, this.axis);
            }

            #endregion

            /// <summary>
            /// Thickness-1 shortcut for the overload below.
            /// </summary>
            public static SpriteDrawInstruction GetLine(float aX1, float aY1, float aX2, float aY2, Color aColor, float aAlpha)
            {
                return GetLine(1f,aX1, aY1, aX2, aY2, aColor, aAlpha);
            }

            /// <summary>
            /// Stretches the 1x1 pixel into a bar: X scale is the segment length, Y scale the
            /// thickness, and rotation is atan2 of the delta, pivoting on the (0, 0.5) axis. From
            /// (0,0) to (3,4) gives scale (5, thickness), rotation about 0.927 radians, and
            /// position (0.5, 1) after the fixed offsets.
            /// </summary>
            public static SpriteDrawInstruction GetLine(float aThickness, float aX1, float aY1, float aX2, float aY2, Color aColor, float aAlpha)
            {
                return new SpriteDrawInstruction((IBitmap)DefaultAssets.Images.Pixel.Bitmap,
                                           new Vector2D(0, 0.5f),
                                           new Rectangle(0, 0, 1, 1),
                                           new Vector2D(aX1 + 0.5f, aY1 + 1f),
                                           new Vector2D(Vector2D.Distance(new Vector2D(aX1, aY1), new Vector2D(aX2, aY2)), aThickness),
                                           (float)Math.Atan2(aY2 - aY1, aX2 - aX1),
                                           aColor,
                                           aAlpha);
            }

            /// <summary>
            /// Plots the circle as separate pixel sprites, not connected lines, so the pixel count
            /// has to grow with the radius to avoid gaps.
            /// </summary>
            public static IDrawInstruction[] GetCircle(float aX, float aY, float aRadius, Color aColor, float aAlpha)
            {
                // The angular step shrinks as the radius grows: radius 10 gives 2π/63, about
                // 0.0997 radians, and roughly 64 pixels. Sine drives X and cosine drives Y, so the
                // first pixel sits at (aX, aY + aRadius).
                double step = ((float)Math.PI * 2) / (aRadius * 6.3f);
                int steps = (int)(((float)Math.PI * 2) / step) + 1;

                IDrawInstruction[] drawInstructions = new IDrawInstruction[steps];
                for (int i = 0; i < steps; i++)
                {
                    double val = step * i;
                    drawInstructions[i] = new SpriteDrawInstruction(DefaultAssets.Images.Pixel,
                                                                                            new Vector2D((float)(aX + Math.Sin(val) * aRadius),
                                                                                                             (float)(aY + Math.Cos(val) * aRadius)),
                                                                                                   0, Vector2D.One,
                                                                                                   aColor, aAlpha);
                }
                return drawInstructions;
            }

            /// <summary>
            /// Outline built from aDetail + 1 thick line sprites; a larger aDetail gives a smoother
            /// ring.
            /// </summary>
            public static SpriteDrawInstruction[] GetCircle(int aDetail, float aThickness, float aX, float aY, float aRadius, Color aColor, float aAlpha)
            {
                // One extra slot for the closing segment written after the loop.
                SpriteDrawInstruction[] drawInstructions = new SpriteDrawInstruction[aDetail + 1];

                Vector2D oldPos = new Vector2D(aX, aY + aRadius);
                for (int i = 0; i < aDetail; i++)
                {
                    // Count() - 1 equals aDetail, so point i lies at fraction i / aDetail of a
                    // full turn; with aDetail 4 the angles are 0, π/2, π and 3π/2.
                    double val = ((float)i / (drawInstructions.Count() - 1)) * (float)Math.PI * 2;
                    Vector2D newPos = new Vector2D((float)(aX + Math.Sin(val) * aRadius),
                                                    (float)(aY + Math.Cos(val) * aRadius));

                    // Each segment joins the previous point to the new one, and oldPos then
                    // advances so the next segment continues from here.
                    drawInstructions[i] = SpriteDrawInstruction.GetLine(aThickness, oldPos.X, oldPos.Y, newPos.X, newPos.Y, aColor, aAlpha);
                    oldPos = newPos;                    
                }
                // Closes the ring back to the starting point at the top, (aX, aY + aRadius).
                drawInstructions[aDetail] = SpriteDrawInstruction.GetLine(aThickness, oldPos.X, oldPos.Y, aX, aY + aRadius, aColor , aAlpha);
                return drawInstructions;
            }
        }


        /// <summary>
        /// Draws one untextured vertex as a point primitive; position and color come entirely from
        /// the vertex.
        /// </summary>
        public struct VertexPixelDrawInstruction : IDrawInstruction
        {
            private Vertex2D p;

            public VertexPixelDrawInstruction(Vertex2D aPixel)
            {
                p = aPixel;
            }


            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.DrawVertexs(null, PrimitiveType.Point, TextureAddressingMode.Wrap, new Vertex2D[] { p });
            }
        }

        /// <summary>
        /// A two-vertex line, optionally textured; each vertex carries its own color, so the line
        /// can fade between ends.
        /// </summary>
        public struct VertexLineDrawInstruction : IDrawInstruction
        {
            private Vertex2D p1;
            private Vertex2D p2;
            private Bitmap texture;

            public VertexLineDrawInstruction(Vertex2D aV1, Vertex2D aV2, Bitmap aTexture)
            {
                p1 = aV1;
                p2 = aV2;

                // Both ends move by half a pixel at construction, so every caller gets the same
                // shift without adding it.
                p1.Position += new Vector2D(0.5f, 0.5f);
                p2.Position += new Vector2D(0.5f, 0.5f);
                this.texture = aTexture;
            }

            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.DrawVertexs(texture, PrimitiveType.Line, TextureAddressingMode.Wrap, new Vertex2D[] { p1, p2 });
            }


            /// <summary>
            /// The color's own alpha is replaced by aAlpha rather than multiplied, unlike the
            /// vertex pixel path, which multiplies.
            /// </summary>
            internal static IDrawInstruction GetLine(float aX1, float aY1, float aX2, float aY2, Color aColor, float aAlpha)
            {
                ColorF cf = aColor.ToColorF();
                cf.A = aAlpha;

                return new VertexLineDrawInstruction(new Vertex2D(aX1, aY1, 0, 0, cf.R, cf.G, cf.B, cf.A),
                                                     new Vertex2D(aX2, aY2, 0, 0, cf.R, cf.G, cf.B, cf.A),
                                                     null);

            }
        }

        /// <summary>
        /// Three vertices sent as a TriangleFrame primitive with an optional texture.
        /// </summary>
        public struct VertexPolygon3DrawInstruction : IDrawInstruction
        {
            private Vertex2D p1;
            private Vertex2D p2;
            private Vertex2D p3;
            private Bitmap texture;

            public VertexPolygon3DrawInstruction(Vertex2D aV1, Vertex2D aV2, Vertex2D aV3, Bitmap aTexture)
            {
                p1 = aV1;
                p2 = aV2;
                p3 = aV3;
                this.texture = aTexture;
            }

            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.DrawVertexs(texture, PrimitiveType.TriangleFrame, TextureAddressingMode.Wrap, new Vertex2D[] { p1, p2, p3 });
            }

        }

        /// <summary>
        /// Four vertices sent as one TriangleFrame primitive; the recording methods in this class
        /// pass corners in top-left, top-right, bottom-right, bottom-left order, and the texture
        /// coordinates follow that order.
        /// </summary>
        public struct VertexPolygon4DrawInstruction : IDrawInstruction
        {
            private Vertex2D p1;
            private Vertex2D p2;
            private Vertex2D p3;
            private Vertex2D p4;

            private Bitmap texture;

            public VertexPolygon4DrawInstruction(Vertex2D aV1, Vertex2D aV2, Vertex2D aV3, Vertex2D aV4,
                                                    Bitmap aTexture)
            {
                p1 = aV1;
                p2 = aV2;
                p3 = aV3;
                p4 = aV4;
                this.texture = aTexture;
            }

            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.DrawVertexs(texture, PrimitiveType.TriangleFrame, TextureAddressingMode.Wrap, new Vertex2D[] { p1, p2, p3, p4 });
            }

        }



        /// <summary>
        /// A blend mode plus the instruction count at which it was recorded; OnDraw applies it
        /// right before the instruction with that index.
        /// </summary>
        private struct ChangeBlend
        {
            private BLEND_MODE mBlendMode;
            private int mCurrentCount;

            public BLEND_MODE BlendMode
            {
                get { return mBlendMode; }
            }

            public int CurrentCount
            {
                get { return mCurrentCount; }
            }

            public ChangeBlend(BLEND_MODE aBlendMode, int aCurrentCount)
            {
                mBlendMode = aBlendMode;
                mCurrentCount = aCurrentCount;
            }
        }

        /// <summary>
        /// A shader with optional parameters, tagged with the instruction count at which it was
        /// recorded, the same way as ChangeBlend.
        /// </summary>
        public struct ChangeShader
        {
            private Shader mShader;
            public Shader Shader
            {
                get { return mShader; }
            }

            private Shader.Params[] mShaderParams;
            public Shader.Params[] ShaderParams
            {
                get { return mShaderParams; }
            }

            private int mCurrentCount;
            internal int CurrentCount
            {
                get { return mCurrentCount; }
            }

            public ChangeShader(int aCurrentCount, Shader aShader, Shader.Params[] aShaderParams)
            {
                this.mShader = aShader;
                this.mShaderParams = aShaderParams;
                this.mCurrentCount = aCurrentCount;
            }
        }

      
        /// <summary>
        /// Resets clipping to the surface's full rectangle.
        /// </summary>
        public struct RestoreClipRegionInstruction : IDrawInstruction
        {
            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.ClipRect = aSurface.FullRect;
            }
        }

        /// <summary>
        /// Replaces the surface clip rectangle with a fixed rectangle when replayed.
        /// </summary>
        public struct SetClipRegionInstruction : IDrawInstruction
        {
            Rectangle rect;
            public SetClipRegionInstruction(Rectangle aRect)
            {            
                rect =aRect;
            }
            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.ClipRect = rect;
            }
        }

        /// <summary>
        /// Keeps columns 0 up to mX across the full height; like the other cuts, it replaces the
        /// whole clip rectangle instead of narrowing the current one.
        /// </summary>
        public struct ClipCutRightInstruction : IDrawInstruction
        {
            int mX;
            public ClipCutRightInstruction(int aX)
            {
                mX = aX;
                // Negative cuts are clamped to 0 here; the upper bound can only be checked at draw
                // time, when the surface size is known.
                if (mX < 0)
                {
                    mX = 0;
                }
            }
            public void Draw(IDrawableSurface aSurface)
            {
                int aux = mX;
                // With a 320-wide surface, a cut at 500 becomes 320, which leaves the whole width
                // visible.
                if (aux > aSurface.Width)
                {
                    aux = aSurface.Width;
                }
                aSurface.ClipRect = new Rectangle(0, 0, aux, aSurface.Height);
            }
        }

        /// <summary>
        /// Keeps the columns from mX to the right edge across the full height.
        /// </summary>
        public struct ClipCutLeftInstruction : IDrawInstruction
        {
            int mX;
            public ClipCutLeftInstruction(int aX)
            {
                mX = aX;
                if (mX < 0)
                {
                    mX = 0;
                }
            }
            public void Draw(IDrawableSurface aSurface)
            {
                int aux = mX;
                if (aux > aSurface.Width)
                {
                    aux = aSurface.Width;
                }
                // On a 320x240 surface, a cut at 100 gives clip (100, 0, 220, 240); a cut at 500
                // clamps to 320 and gives a zero-width clip.
                aSurface.ClipRect = new Rectangle(aux, 0, aSurface.Width - aux, aSurface.Height);
            }
        }

        /// <summary>
        /// Keeps rows 0 up to mY across the full width.
        /// </summary>
        public struct ClipCutDownInstruction : IDrawInstruction
        {
            int mY;
            public ClipCutDownInstruction(int aY)
            {
                mY = aY;
                if (mY < 0)
                {
                    mY = 0;
                }
            }
            public void Draw(IDrawableSurface aSurface)
            {
                int aux = mY;
                if (aux > aSurface.Height)
                {
                    aux = aSurface.Height;
                }
                aSurface.ClipRect = new Rectangle(0, 0, aSurface.Width, aux);
            }
        }

        /// <summary>
        /// Keeps the rows from mY to the bottom across the full width; the clamp below keeps the
        /// height at zero or more.
        /// </summary>
        public struct ClipCutUpInstruction : IDrawInstruction
        {
            int mY;
            public ClipCutUpInstruction(int aY)
            {
                mY = aY;
                if (mY < 0)
                {
                    mY = 0;
                }
            }
            public void Draw(IDrawableSurface aSurface)
            {
                int aux = mY;
                if (aux > aSurface.Height)
                {
                    aux = aSurface.Height;
                }
                aSurface.ClipRect = new Rectangle(0, aux, aSurface.Width, aSurface.Height - aux);
            }
        }

        /// <summary>
        /// Switches surface smoothing at this point in the replay; OnDraw puts the previous value
        /// back afterwards.
        /// </summary>
        public struct SmoothingChange : IDrawInstruction
        {
            private bool mSmoothing;
            public SmoothingChange(bool aSmoothing)
            {
                mSmoothing = aSmoothing;
            }

            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.Smoothing = mSmoothing;
            }
        }

        /// <summary>
        /// Hands the transformation to the surface's ApplyMatrixTransformation, the same call
        /// OnDraw uses to install the painter's own transformation.
        /// </summary>
        public struct ApplyTransformationInstruction : IDrawInstruction
        {
            private Transformation mTransformation;

            public ApplyTransformationInstruction(Transformation t)
            {
                mTransformation = t;
            }


            public void Draw(IDrawableSurface aSurface)
            {
                aSurface.ApplyMatrixTransformation(mTransformation);
            }
        }

        /// <summary>
        /// Resets the surface matrix to the one captured in OnDraw after the painter's own
        /// transformation was applied, undoing any recorded ApplyTransformation calls. It holds the
        /// painter because that matrix is only known at replay time.
        /// </summary>
        struct RestoreMatrix : IDrawInstruction
		{
            private Painter mPainter;

            public RestoreMatrix(Painter painter)
            {
                mPainter = painter;
            }

			public void Draw(IDrawableSurface aSurface)
			{
                // TempMatrix stays null until the first OnDraw captures it; in that case the
                // current matrix is left alone.
                if (mPainter.TempMatrix == null)
                {
                    return;
                }
				aSurface.SetMatrix(mPainter.TempMatrix);
			}
		}   
        


        /// <summary>
        /// Blend changes in recording order; since each stores the instruction count at the time it
        /// was added, their counts never decrease, which the walk in OnDraw depends on.
        /// </summary>
        List<ChangeBlend> mBlendModeChanges;
        /// <summary>
        /// Shader changes, kept in the same non-decreasing count order as the blend changes.
        /// </summary>
        List<ChangeShader> mShaderChanges;
        /// <summary>
        /// The recorded commands, replayed in insertion order by OnDraw.
        /// </summary>
        List<IDrawInstruction> mDrawInstructions;
        /// <summary>
        /// Size of the list when the last OnDraw started, still readable after the list has been
        /// cleared.
        /// </summary>
        private int mLastDrawInstructionsCount;


        /// <summary>
        /// Selects vertex primitives or stretched pixel sprites for lines, pixels, gradients and
        /// horizontal lines; circles, trapezoids and AddDrawVline always use sprites.
        /// </summary>
        private bool mUseVertexForPrimitives = true;

        public bool UseVertexForPrimitives
        {
            get { return mUseVertexForPrimitives; }
            set { mUseVertexForPrimitives = value; }
        }

        /// <summary>
        /// Turned off only for the duration of DrawWithoutClearInstructions so the recorded list
        /// survives the draw.
        /// </summary>
        private bool mClearInstructions = true;
        /// <summary>
        /// Surface matrix captured in OnDraw after the painter's transformation is applied;
        /// RestoreMatrix returns to it.
        /// </summary>
        private object TempMatrix;
        /// <summary>
        /// Tracks only SetClipRegion calls; the ClipCut methods do not update it.
        /// </summary>
        private bool mHasLastClipRegion = false;
        private Rectangle mLastClipRegion = Rectangle.Empty;

        public Painter()
        {
            Init();
        }

        private void Init()
        {
            mBlendModeChanges = new List<ChangeBlend>();
            mShaderChanges = new List<ChangeShader>();
            mDrawInstructions = new List<IDrawInstruction>();
            mLastDrawInstructionsCount = 0;
        }

        /// <summary>
        /// After the lists are set to null, any further recording or drawing call would dereference
        /// null, so the painter must not be used again.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            mDrawInstructions.Clear();
            mDrawInstructions = null;
            mBlendModeChanges.Clear();
            mBlendModeChanges = null;
            mShaderChanges.Clear();
            mShaderChanges = null;
        }

        /// <summary>
        /// Replays the recorded instructions inside a saved and restored block of surface state.
        /// Blend and shader changes fire right before the instruction whose index equals their
        /// stored count.
        /// </summary>
        protected override void OnDraw(IDrawableSurface aSurface, float aDt)
        {
            base.OnDraw(aSurface, aDt);
            // Captured before the clear at the end, so LastDrawInstructionsCount reports the size
            // of the frame just drawn.
            mLastDrawInstructionsCount = mDrawInstructions.Count;
            Color oldColor = aSurface.Color;
            BLEND_MODE oldBlendMode = aSurface.BlendMode;
            bool oldSmoothing = aSurface.Smoothing;
            // Saved so RestoreMatrix and ApplyTransformation instructions cannot leak matrix
            // changes into whatever draws after this painter.
            object oldMatrix = aSurface.GetMatrix();

            IShader oldShader = aSurface.Shader;

            // Combines the surface color with the painter's own Color and Alpha; sprite
            // instructions overwrite this color, so it matters mostly to instructions that do not
            // set it.
            aSurface.Color = aSurface.Color.Blend(new Color(Color, Alpha));
            aSurface.BlendMode = BlendMode;
            aSurface.Smoothing = Smoothing;
            aSurface.ApplyMatrixTransformation(this.Transformation);
            // Must be taken after the painter's transformation is applied, so RestoreMatrix
            // returns to the painter's base matrix and not to the parent's.
            TempMatrix = aSurface.GetMatrix();
            aSurface.Shader = this.Shader;

            // -1 marks a list with nothing pending; index 0 is a real position, so -1 is used
            // instead.
            int nextBlendChange = mBlendModeChanges.Count == 0 ? -1 : mBlendModeChanges.First().CurrentCount;
            int nextShaderChange = mShaderChanges.Count == 0 ? -1 : mShaderChanges.First().CurrentCount;

            // The index-tracking loop only runs when there is at least one change; otherwise the
            // plain loop below does the same drawing with less bookkeeping.
            if (nextBlendChange != -1 || nextShaderChange != -1)
            {
                int currentInstruction = 0;
                int blendIndex = 0;
                int shaderIndex = 0;
                foreach (IDrawInstruction currentDrawInstruction in mDrawInstructions)
                {
                    // Example: blend changes at counts 0 and 3 and a shader change at count 2
                    // switch blend mode before instruction 0, the shader before instruction 2 and
                    // blend mode again before instruction 3. A change recorded after the last
                    // instruction has no instruction to precede and is never applied.
                    if (currentInstruction == nextBlendChange)
                    {
                        aSurface.BlendMode = mBlendModeChanges[blendIndex].BlendMode;
                        blendIndex++;
                        // Only the next pending change is checked, which is why the lists have to
                        // stay ordered by count.
                        nextBlendChange = blendIndex >= mBlendModeChanges.Count ? -1 : mBlendModeChanges[blendIndex].CurrentCount;
                    }

                    if (currentInstruction == nextShaderChange)
                    {
                        ChangeShader sc = mShaderChanges[shaderIndex];
                        aSurface.Shader = sc.Shader;
                        // Parameters are pushed onto the shader object each time the change fires,
                        // right after it becomes the surface shader.
                        if (sc.ShaderParams != null)
                        {
                            foreach (Shader.Params p in sc.ShaderParams)
                            {
                                sc.Shader.SetParameter(p);
                            }
                        }

                        shaderIndex++;
                        nextShaderChange = shaderIndex >= mShaderChanges.Count ? -1 : mShaderChanges[shaderIndex].CurrentCount;
                    }

                    currentDrawInstruction.Draw(aSurface);
                    currentInstruction++;

                }
            }
            else
            {
                // No blend or shader changes were recorded, so instructions draw under the
                // painter's own blend mode and shader.
                foreach (var item in mDrawInstructions)
                {
                    item.Draw(aSurface);
                }
            }

            // Restores every value changed above so the next object draws with the parent's state.
            aSurface.Color = oldColor;
            aSurface.BlendMode = oldBlendMode;
            aSurface.Smoothing = oldSmoothing;
            aSurface.Shader = oldShader;
            aSurface.SetMatrix(oldMatrix);

            // Clearing here means each frame starts empty; the flag is false only inside
            // DrawWithoutClearInstructions.
            if (mClearInstructions)
            {
                ClearAllInstructions();
            }
        }

        /// <summary>
        /// Discards the instructions even when the painter is skipped, so commands recorded for a
        /// skipped frame do not pile up into the next drawn one.
        /// </summary>
        protected override void OnNotDraw()
        {
            base.OnNotDraw();
            ClearAllInstructions();
        }

        /// <summary>
        /// Instruction count at the start of the most recent OnDraw.
        /// </summary>
        public int LastDrawInstructionsCount
        {
            get
            {
                return mLastDrawInstructionsCount;
            }
        }

        /// <summary>
        /// Instructions recorded so far for the coming draw.
        /// </summary>
        public int CurrentDrawInstructionsCount
        {
            get
            {
                return mDrawInstructions.Count;
            }
        }


        /// <summary>
        /// Also forgets the tracked clip region, so GetLastClipRegion returns its default until
        /// SetClipRegion is called again.
        /// </summary>
        public void ClearAllInstructions()
        {
            mHasLastClipRegion = false;
            mLastClipRegion = Rectangle.Empty;
            mDrawInstructions.Clear();
            mBlendModeChanges.Clear();
            mShaderChanges.Clear();
        }

        /// <summary>
        /// Recorded inline with the drawing commands, so it affects only the instructions added
        /// after it.
        /// </summary>
        public void AddSmoothingChange(bool aSmooth)
        {
            mDrawInstructions.Add(new SmoothingChange(aSmooth));
        }

        /// <summary>
        /// A second change at the same instruction count replaces the first: after 3 instructions,
        /// changes A then B with nothing drawn between them leave only B, tagged with count 3.
        /// </summary>
        public void AddBlendModeChange(BLEND_MODE aBlendMode)
        {
            if (mBlendModeChanges.Count > 0)
            { 
                if (mBlendModeChanges.Last().CurrentCount == mDrawInstructions.Count)
                {
                    mBlendModeChanges.RemoveAt(mBlendModeChanges.Count - 1);
                }
            }
            mBlendModeChanges.Add(new ChangeBlend(aBlendMode, mDrawInstructions.Count));
        }

        /// <summary>
        /// Same replacement rule as blend changes. The params are stored with the change and
        /// applied to the shader each time OnDraw reaches it.
        /// </summary>
        public void AddShaderModeChange(Shader aShader = null, params Shader.Params[] aParams)
        {
            if (mShaderChanges.Count > 0)
            {
                if (mShaderChanges.Last().CurrentCount == mDrawInstructions.Count)
                {
                    mShaderChanges.RemoveAt(mShaderChanges.Count - 1);
                }
            }
            mShaderChanges.Add(new ChangeShader(mDrawInstructions.Count, aShader, aParams));
        }

        /// <summary>
        /// Falls back to the painter's own BlendMode when no change is pending, which is the mode
        /// OnDraw starts the replay with.
        /// </summary>
        public BLEND_MODE GetLastAddedBlendMode()
        {
            if (mBlendModeChanges.Count == 0)
            {
                return BlendMode;
            }

            return mBlendModeChanges.Last().BlendMode;
        }

        /// <summary>
        /// Falls back to the painter's own Shader, matching the shader OnDraw starts with.
        /// </summary>
        public Shader GetLastAddedShaderChange()
        {
            if (mShaderChanges.Count == 0)
            {
                return this.Shader;
            }

            return mShaderChanges.Last().Shader;
        }

        /// <summary>
        /// Returns null both when no change is pending and when the last change had null
        /// parameters.
        /// </summary>
        public Shader.Params[] GetLastAddedShaderChangeParams()
        {
            if (mShaderChanges.Count == 0)
            {
                return null;
            }

            return mShaderChanges.Last().ShaderParams;
        }

        /// <summary>
        /// Applied at replay time at this point in the sequence; pair it with RestoreTransformation
        /// to return to the painter's base matrix.
        /// </summary>
        public void ApplyTransformation(Transformation t)
        {
            AddDrawInstruction(new ApplyTransformationInstruction(t));
        }

        /// <summary>
        /// Returns to the matrix captured by OnDraw, not to any intermediate state, so
        /// ApplyTransformation calls do not nest.
        /// </summary>
        public void RestoreTransformation()
        {
            AddDrawInstruction(new RestoreMatrix(this));
        }

        /// <summary>
        /// The struct parameter is a copy, so tinting it here leaves the caller's value unchanged.
        /// </summary>
        public void AddSpriteDrawInstruction(SpriteDrawInstruction aDrawInstruction)
        {
            // Tints with the painter's Color and scales alpha by its Alpha, the same folding most
            // Draw* methods do.
            aDrawInstruction.color = Color.BlendTint(this.Color, aDrawInstruction.color);
            aDrawInstruction.alpha *= this.Alpha;

            mDrawInstructions.Add(aDrawInstruction);
        }



        public void AddSpriteDrawInstructions(params SpriteDrawInstruction[] aDrawInstructions)
        {
            foreach (var item in aDrawInstructions)
            {
                this.AddSpriteDrawInstruction(item);
            }
        }

        /// <summary>
        /// Adds instructions untouched, with no painter tint or alpha.
        /// </summary>
        public void AddDrawInstruction(params IDrawInstruction[] aDrawInstruction)
        {
            mDrawInstructions.AddRange(aDrawInstruction);
        }
        
        /// <summary>
        /// Untinted, full-alpha draw at unit scale.
        /// </summary>
        public void DrawBitmap(IBitmap aBmp, float aX, float aY)
        {
            DrawBitmap(aBmp, aX, aY, 1, 1, Color.White, 1);
        }

        /// <summary>
        /// The bitmap's full rectangle is the source and the axis is the origin; unlike DrawImage,
        /// the painter's Color and Alpha are not folded in.
        /// </summary>
        public void DrawBitmap(IBitmap aBmp, float aX, float aY, float aScaleX, float aScaleY, Color aColor, float aAlpha = 1)
        {            
            
            this.mDrawInstructions.Add(
                 new SpriteDrawInstruction(aBmp, Vector2D.Zero, aBmp.FullRect, new Vector2D(aX, aY), new Vector2D(aScaleX, aScaleY), 0, aColor, aAlpha));
        }

        /// <summary>
        /// As above with a rotation; the axis stays at the origin, so the bitmap turns about its
        /// corner.
        /// </summary>
        public void DrawBitmap(IBitmap aBmp, float aX, float aY, float aScaleX, float aScaleY, Color aColor, float aRotation, float aAlpha)
        {

            this.mDrawInstructions.Add(
                 new SpriteDrawInstruction(aBmp, Vector2D.Zero, aBmp.FullRect, new Vector2D(aX, aY), new Vector2D(aScaleX, aScaleY), aRotation, aColor, aAlpha));
        }

        /// <summary>
        /// Lets the caller pick the pivot for rotation and scaling.
        /// </summary>
        public void DrawBitmap(IBitmap aBmp, float aX, float aY, float aAxisX, float aAxisY, float aScaleX, float aScaleY, float aRotation, Color aColor, float aAlpha)
        {

            this.mDrawInstructions.Add(
                 new SpriteDrawInstruction(aBmp, new Vector2D(aAxisX, aAxisY), aBmp.FullRect, new Vector2D(aX, aY), new Vector2D(aScaleX, aScaleY), aRotation, aColor, aAlpha));
        }

        /// <summary>
        /// Draws only aSourceRectangle of the bitmap, with its corner at (aX, aY).
        /// </summary>
        public void DrawBitmapPart(IBitmap aBmp, float aX, float aY, float aScaleX, float aScaleY, Rectangle aSourceRectangle, Color aColor, float aAlpha)
        {
            this.mDrawInstructions.Add(
                 new SpriteDrawInstruction(aBmp, Vector2D.Zero, aSourceRectangle, new Vector2D(aX, aY), new Vector2D(aScaleX, aScaleY), 0, aColor, aAlpha));


        }

        /// <summary>
        /// Draws one full-width row of the bitmap, row aLineY, at the given position and scale.
        /// </summary>
        public void DrawBitmapHLine(IBitmap aBmp, float aX, float aY, float aScaleX, float aScaleY, int aLineY, Color aColor, float aAlpha)
        {
            this.mDrawInstructions.Add(
                 new SpriteDrawInstruction(aBmp, Vector2D.Zero, new Rectangle(0, aLineY, aBmp.Width, 1), new Vector2D(aX, aY), new Vector2D(aScaleX, aScaleY), 0, aColor, aAlpha));
        }

        /// <summary>
        /// Uses the painter's Color and Alpha directly as the sprite's tint, with the image's own
        /// axis and source rectangle.
        /// </summary>
        public void DrawImage(Image aImage, float aX, float aY)
        {           
            this.mDrawInstructions.Add(new SpriteDrawInstruction(aImage, new Vector2D(aX,aY), 0, Vector2D.One, this.Color, this.Alpha));
        }

        public void DrawImage(Image aImage, float aX, float aY, float aScaleX, float aScaleY, float aRotation = 0)
        {
            this.mDrawInstructions.Add(new SpriteDrawInstruction(aImage, new Vector2D(aX,aY), aRotation, new Vector2D(aScaleX, aScaleY), this.Color, this.Alpha));
        }

        /// <summary>
        /// Tints aColor with the painter's Color and multiplies aAlpha by Alpha.
        /// </summary>
        public void DrawImage(Image aImage, float aX, float aY, float aScaleX, float aScaleY, float aRotation, Color aColor, float aAlpha)
        {            
            this.mDrawInstructions.Add(new SpriteDrawInstruction(aImage, new Vector2D(aX,aY), aRotation, new Vector2D(aScaleX, aScaleY), Color.BlendTint(this.Color,aColor), aAlpha * Alpha));
        }

        /// <summary>
        /// Derives scale so the image's source rectangle fills aForceScaled: a 16x8 source into a
        /// 64x16 rectangle gives scale (4, 2). The image axis still applies, so an off-origin axis
        /// moves the result.
        /// </summary>
        public void DrawImageScaled(Image aImage, Rectangle aForceScaled, Color aColor, float aAlpha)
        {
            this.mDrawInstructions.Add(
                new SpriteDrawInstruction(aImage,
                    Transformation.Create(aForceScaled.X,aForceScaled.Y,(1.0f / aImage.SourceRectangle.Width) * aForceScaled.Width, (1.0f / aImage.SourceRectangle.Height) * aForceScaled.Height),
                    Color.BlendTint(this.Color, aColor), aAlpha * Alpha)); 
        }

        /// <summary>
        /// Fills aZone with repeats of the image, offset by aInternalOffset, clipping edge tiles to
        /// the zone. Color uses aColor.Blend with the painter's Color, not BlendTint.
        /// </summary>
        public void DrawImageTiles(Image aImage, Rectangle aZone, Coord2D aInternalOffset, Color aColor, float aAlpha)
        {
            Color finalColor = aColor.Blend(this.Color);
            float finalAlpha = aAlpha * Alpha;            
            Rectangle imgRect = aImage.SourceRectangle;

            // Brings the offset into a single tile: with 16-wide tiles an offset of 20 becomes 4
            // and -20 becomes -4.
            aInternalOffset.X %= imgRect.Width;
            aInternalOffset.Y %= imgRect.Height;
           
            int restX = 0, restY = 0;
            for(int y = aZone.Top + (aInternalOffset.Y < 0 ? aInternalOffset.Y : (aInternalOffset.Y - aImage.SourceRectangle.Height)); y < aZone.Bottom; y +=aImage.SourceRectangle.Height)
            {
                // Starts up to one tile before the zone so the partial tile at the left edge is
                // drawn. Tile width 16, zone X 0 width 40, offset 4: x runs -12, 4, 20, 36.
                for (int x = aZone.Left + (aInternalOffset.X < 0 ? aInternalOffset.X : (aInternalOffset.X - aImage.SourceRectangle.Width)); x < aZone.Right; x += aImage.SourceRectangle.Width)
                {
                    imgRect = aImage.SourceRectangle;
                    // A tile starting left of the zone is trimmed from its left side: at x = -12,
                    // the source X moves right by 12 and the width drops to 4.
                    restX = x - aZone.X;
                    if (restX < 0)
                    {
                        imgRect.X -= restX;
                        imgRect.Width += restX;
                    }
                    // A tile reaching past the right edge is trimmed from its right side: at x =
                    // 36 the overshoot is 36 + 16 - 40 = 12, leaving width 4, so the row covers 4
                    // + 16 + 16 + 4 = 40 pixels.
                    restX = Math.Max(x, aZone.X) + imgRect.Width - aZone.Right;
                    if (restX > 0)
                    {
                        imgRect.Width -= restX;
                    }



                    // The same trimming vertically, against the zone's top and bottom.
                    restY = y - aZone.Y;
                    if (restY < 0)
                    {
                        imgRect.Y -= restY;
                        imgRect.Height += restY;
                    }
                    restY = Math.Max(y, aZone.Y) + imgRect.Height - aZone.Bottom;
                    if (restY > 0)
                    {
                        imgRect.Height -= restY;
                    }


                    // Trimmed tiles are placed at the zone edge rather than at their unclipped
                    // start, so the visible part stays inside aZone.
                    mDrawInstructions.Add(new SpriteDrawInstruction(aImage.Bitmap, 
                        Vector2D.Zero, 
                        imgRect, 
                        new Vector2D(Math.Max(aZone.X, x), Math.Max(aZone.Y, y)), 
                        Vector2D.One,
                        0, finalColor, finalAlpha));
                }
            }
        }

        /// <summary>
        /// Draws the image with its content wrapped by (aScrollX, aScrollY), as four sub-rectangle
        /// sprites that together cover one image area at (aX, aY).
        /// </summary>
        public void DrawImageScroll(Image aImage, float aX, float aY, int aScrollX, int aScrollY, Color aColor, float aAlpha, bool aFlipH = false, bool aFlipV = false)
        {
            float finalAlpha = aAlpha * Alpha;
            Color finalColor = Color.BlendTint(this.Color, aColor);
            // The modulo keeps scroll within one image; a 32-wide image scrolled by 40 behaves
            // like 8.
            aScrollX = aScrollX % aImage.SourceRectangle.Width;
            aScrollY = aScrollY % aImage.SourceRectangle.Height;

            Vector2D flipVal = Vector2D.One;
            // Flipping negates both the scale and the scroll, so content still moves the same
            // visual way when mirrored.
            if (aFlipH)
            {
                flipVal.X = -flipVal.X;
                aScrollX = -aScrollX;
            }
            if (aFlipV)
            {
                flipVal.Y = -flipVal.Y;
                aScrollY = -aScrollY;
            }


            // Negative remainders wrap into range: -8 on a 32-wide image becomes 24.
            if (aScrollX < 0)
            {
                aScrollX += aImage.SourceRectangle.Width;
            }
            if (aScrollY < 0)
            {
                aScrollY += aImage.SourceRectangle.Height;
            }

            Bitmap bmp = aImage.Bitmap;
            Vector2D axis = aImage.Axis;

            Vector2D drawPos = new Vector2D();            
            Rectangle imageRect = new Rectangle();

            imageRect.X = aImage.SourceRectangle.Left;
            imageRect.Y = aImage.SourceRectangle.Top;

            // Piece 1 is the top-left scrollX by scrollY block of the source, placed at the far
            // corner. Width 32, height 16, scroll (8, 4): source (L, T, 8, 4) drawn at (aX + 24,
            // aY + 12).
            imageRect.Width = aScrollX;
            imageRect.Height = aScrollY;
            // The distance is multiplied by the flip sign, so with a negative scale the pieces
            // step in the mirrored direction.
            drawPos.X = (aX + (aImage.SourceRectangle.Width - aScrollX) * flipVal.X);
            drawPos.Y = (aY + (aImage.SourceRectangle.Height - aScrollY) * flipVal.Y);
            mDrawInstructions.Add(new SpriteDrawInstruction(bmp, axis, imageRect, drawPos, flipVal, 0, finalColor, finalAlpha));

        
            // Piece 2 is the rest of the top strip, source columns 8 to 31, drawn at aX on the
            // same bottom band.
            imageRect.X += aScrollX;
            imageRect.Width = aImage.SourceRectangle.Width - aScrollX;
            drawPos.X = aX;
            mDrawInstructions.Add(new SpriteDrawInstruction(bmp, axis, imageRect, drawPos, flipVal, 0, finalColor, finalAlpha));

          
            // Piece 3 is the left scrollX-wide column below row scrollY, drawn at the right end of
            // the top band.
            imageRect.X = aImage.SourceRectangle.Left;
            imageRect.Y = aImage.SourceRectangle.Top + aScrollY;
            imageRect.Width = aScrollX;
            imageRect.Height = aImage.SourceRectangle.Height - aScrollY;
            drawPos.X = aX +(aImage.SourceRectangle.Width - aScrollX) * flipVal.X;
            drawPos.Y = aY;
            mDrawInstructions.Add(new SpriteDrawInstruction(bmp, axis, imageRect, drawPos, flipVal, 0, finalColor, finalAlpha));

            
            // Piece 4 is the large remaining block, drawn at (aX, aY), so the source's columns 8
            // to 31 appear first from the left.
            imageRect.X = aImage.SourceRectangle.Left + aScrollX;
            imageRect.Width = aImage.SourceRectangle.Width - aScrollX;
            drawPos.X = aX;
            mDrawInstructions.Add(new SpriteDrawInstruction(bmp, axis, imageRect, drawPos, flipVal, 0, finalColor, finalAlpha));
        }

        /// <summary>
        /// Tints with the painter's Color and Alpha, then delegates.
        /// </summary>
        public void DrawWavesH(IBitmap aTexture, float aX, float aY, float aWaveScale, float aWaveFrequency, float aOffset, Color aColor, float aAlpha)
        {
            this.AddDrawWavesH(aTexture, aX, aY, aWaveScale, aWaveFrequency, aOffset, Color.BlendTint(this.Color, aColor), Alpha * aAlpha);
        }

        /// <summary>
        /// One sprite per texture row, each shifted horizontally by a sine of the row's proportion
        /// down the texture, so the bitmap ripples sideways.
        /// </summary>
        private void AddDrawWavesH(IBitmap aTexture, float aLeft, float aTop, float aWaveScale, float aWaveFrequency, float aOffset, Color aColor, float aAlpha)
        {
            for (int i = 0; i < aTexture.Height; i++)
            {
                // aOffset shifts the wave's phase and aWaveFrequency sets how many cycles fit over
                // the full height; aWaveScale is the largest shift in pixels.
                float xOffset = aLeft + (float)Math.Sin((aOffset + MathBasics.GetProportionAt(i, 0, aTexture.Height) * (float)Math.PI * 2 * aWaveFrequency)) * aWaveScale;
                mDrawInstructions.Add(new SpriteDrawInstruction(
                    aTexture, Vector2D.Zero,
                    new Rectangle(0, i, aTexture.Width, 1),
                    new Vector2D(xOffset, i + aTop), Vector2D.One, 0, aColor, aAlpha));
            }
        }

        public void DrawFireWavesH(IBitmap aTexture, float aX, float aY, float aWaveScale, float aWaveFrequency, float aWaveOffset, float aTextureOffset, bool aLoop, Color aColor, float aAlpha)
        {
            AddDrawFireWavesH(aTexture,  aX,  aY,  aWaveScale,  aWaveFrequency,  aWaveOffset,  aTextureOffset, aLoop, Color.BlendTint(this.Color,aColor),  this.Alpha * aAlpha);
        }

        /// <summary>
        /// Draws the texture bottom-up one row at a time, reading each row from a source position
        /// that advances by a sine-driven amount, so rows stretch and repeat like rising flames.
        /// </summary>
        private void AddDrawFireWavesH(IBitmap aTexture, float aX, float aY, float aWaveScale, float aWaveFrequency, float aWaveOffset, float aTextureOffset, bool aLoop, Color aColor, float aAlpha)
        {
            int i = 0;
            float offset = aTextureOffset;
            // Normalizes the texture offset to [0, Height): with height 32, -5 becomes 27 and 70
            // becomes 6.
            if (offset < 0)
            {
                offset = -offset % aTexture.Height;
                offset = aTexture.Height - offset;
            }
            else
            {
                offset %= aTexture.Height;
            }
            double offsetWave = aWaveOffset;
            while (i < aTexture.Height)
            {
                // Incremented first, so i runs 1 through Height and the target rows run from aY +
                // Height - 1 up to aY.
                i++;
                // The step is the sine mapped to [0, 1] times aWaveScale, so for positive scales
                // the source position only moves forward.
                offset += ((float)(Math.Sin(offsetWave) * 0.5 + 0.5)) * aWaveScale;
                // Looping wraps the offset back into range, repeatedly if one step exceeds the
                // height; otherwise it sticks at the last row.
                while (offset >= aTexture.Height)
                {
                    if (aLoop)
                    {
                        offset -= aTexture.Height;
                    }
                    else
                    {
                        offset = aTexture.Height - 1;
                    }
                }

                // Advances the wave phase for the next row.
                offsetWave += aWaveFrequency;

                // The source row counts up from the bottom of the texture as offset grows.
                mDrawInstructions.Add(new SpriteDrawInstruction(aTexture, Vector2D.Zero,
                    new Rectangle(0, aTexture.Height - (int)offset, aTexture.Width, 1),
                    new Vector2D(aX, aY + aTexture.Height - i), Vector2D.One, 0, aColor, aAlpha));
            }
        }




        /// <summary>
        /// Uses the painter's Color and Alpha unchanged.
        /// </summary>
        public void DrawSlopeH(Image aImage, float aTopX, float aY, float aBottomX)
        {
            this.AddDrawSlopeH(aImage, aTopX, aY, aBottomX, Color, Alpha);
        }

        /// <summary>
        /// Blends the painter's Color with aColor and multiplies alpha by Alpha.
        /// </summary>
        public void DrawSlopeH(Image aImage, float aTopX, float aY, float aBottomX, Color aColor, float aAlpha)
        {
            this.AddDrawSlopeH(aImage, aTopX, aY, aBottomX, Color.Blend(aColor), Alpha * aAlpha);
        }



        /// <summary>
        /// Shears the image horizontally: each source row is drawn as its own sprite, shifted
        /// between aTopX at the top and aBottomX at the bottom in proportion to its row index.
        /// </summary>
        private void AddDrawSlopeH(Image aImage, float aTopX, float aY, float aBottomX, Color aColor, float aAlpha)
        {
            int i = 0;
            while (i < aImage.SourceRectangle.Height)
            {                
                // The shift is linear in the row's proportion, so a 16-row image from x 0 to x 8
                // moves by about half a pixel per row.
                float slopeX = aTopX + MathBasics.GetProportionAt(i, 0, aImage.SourceRectangle.Height) * (aBottomX - aTopX);
                mDrawInstructions.Add(new SpriteDrawInstruction(aImage.Bitmap, Vector2D.Zero,
                    new Rectangle(aImage.SourceRectangle.Left, aImage.SourceRectangle.Top + i, aImage.SourceRectangle.Width, 1),
                    new Vector2D(slopeX, i + aY), Vector2D.One, 0, aColor, aAlpha));
                i++;
            }            
        }

        /// <summary>
        /// Draws the image as one textured vertex quad whose right edge is lowered by aSlopeV and
        /// whose bottom edge is pushed right by aSlopeH, giving a parallelogram-like skew in a
        /// single instruction.
        /// </summary>
        public void DrawSlopeVertex(Image aImage, float x, float y, float aSlopeH, float aSlopeV, float scaleX, float scaleY, Color aColor, float alpha )
        {
            Rectangle imgRect = aImage.SourceRectangle;

            float textureWidth = aImage.Bitmap.Width;
            float textureHeight = aImage.Bitmap.Height;


            // Corners start at the position minus the image axis and extend by the scaled source
            // size. A 16x16 image at (10, 20), axis zero, scale 1 and aSlopeH 4 gives corners
            // (10,20), (26,20), (30,36), (14,36).
            float fx = x - aImage.Axis.X;
            float fyy = y - aImage.Axis.Y;
            float fxx = fx + scaleX * imgRect.Width;
            float fy = fyy + scaleY * imgRect.Height;
                 
            // Texture coordinates are the source rectangle divided by the bitmap size: source (16,
            // 0, 16, 16) in a 64x32 bitmap gives u 0.25 to 0.5 and v 0 to 0.5.
            float fxa = (float)(imgRect.Left) / (textureWidth);
            float fya = (float)(imgRect.Top) / (textureHeight);
            float fxb = (float)(imgRect.Right) / (textureWidth);
            float fyb = (float)(imgRect.Bottom) / (textureHeight);            
            // Color is aColor.Blend with the painter's Color; the vertex alpha is then alpha times
            // Alpha, and the color's own alpha is not used.
            Color finalColor = aColor.Blend(this.Color);

            ColorF cf = finalColor.ToColorF();
            float finalAlpha = alpha * Alpha;

            mDrawInstructions.Add(new VertexPolygon4DrawInstruction(
                new Vertex2D(fx, fyy,
                                   fxa, fya,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(fxx, fyy + aSlopeV,
                                  fxb, fya,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(fxx + aSlopeH, fy + aSlopeV,
                                  fxb, fyb,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(fx + aSlopeH, fy,
                                  fxa, fyb,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha), aImage.Bitmap));
        }

        /// <summary>
        /// Maps the image's source rectangle onto four arbitrary corners; the vertices are listed
        /// top-left, top-right, bottom-right, bottom-left, whatever the parameter order.
        /// </summary>
        public void DrawImageWithVertex(Image aImage, float topLeftX, float topLeftY, float topRightX, float topRightY, float bottomLeftX, float bottomLeftY, float bottomRightX, float bottomRightY, Color aColor, float alpha)
        {
            Rectangle imgRect = aImage.SourceRectangle;

            float textureWidth = aImage.Bitmap.Width;
            float textureHeight = aImage.Bitmap.Height;
     
            float fxa = (float)(imgRect.Left) / (textureWidth);
            float fya = (float)(imgRect.Top) / (textureHeight);
            float fxb = (float)(imgRect.Right) / (textureWidth);
            float fyb = (float)(imgRect.Bottom) / (textureHeight);
            Color finalColor = aColor.Blend(this.Color);

            ColorF cf = finalColor.ToColorF();
            float finalAlpha = alpha * Alpha;

            mDrawInstructions.Add(new VertexPolygon4DrawInstruction(
                new Vertex2D(topLeftX, topLeftY,
                                   fxa, fya,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(topRightX, topRightY,
                                  fxb, fya,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(bottomRightX, bottomRightY,
                                  fxb, fyb,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha),
                       new Vertex2D(bottomLeftX, bottomLeftY,
                                  fxa, fyb,
                                  cf.R, cf.G,
                                  cf.B, finalAlpha), aImage.Bitmap));
        }

        /// <summary>
        /// Both overloads without a color use the painter's Color and Alpha unchanged.
        /// </summary>
        public void DrawLine(Vector2D a, Vector2D b)
        {
            AddDrawLine(a.X, a.Y, b.X, b.Y, Color, Alpha);
        }

        public void DrawLine(float aX1, float aY1, float aX2, float aY2)
        {
            AddDrawLine(aX1, aY1, aX2, aY2, Color, Alpha);
        }

        /// <summary>
        /// Tints aColor with the painter's Color and multiplies alpha by Alpha.
        /// </summary>
        public void DrawLine(Vector2D a, Vector2D b, Color aColor, float aAlpha)
        {
            this.AddDrawLine(a.X, a.Y, b.X, b.Y, Color.BlendTint(this.Color, aColor), aAlpha * Alpha);
        }

        public void DrawLine(float aX1, float aY1, float aX2, float aY2, Color aColor, float aAlpha = 1)
        {
           this.AddDrawLine(aX1, aY1, aX2, aY2, Color.BlendTint(this.Color, aColor), aAlpha * Alpha);
        }

        /// <summary>
        /// Converts world coordinates to screen: subtract the camera, scale, then add the offset.
        /// Point (110, 50), camera (100, 40), scale 2 and offset (160, 120) becomes (180, 140).
        /// </summary>
        public void DrawLineScaled(float aX, float aY, float aX2, float aY2, float aScaleFactor, Coord2D aOffset, Coord2D aCameraOffset, Color aColor, float aAlpha)
        {
            aX -= aCameraOffset.X;
            aY -= aCameraOffset.Y;
            aX2 -= aCameraOffset.X;
            aY2 -= aCameraOffset.Y;

            aX *= aScaleFactor;
            aY *= aScaleFactor;
            aX2 *= aScaleFactor;
            aY2 *= aScaleFactor;

            aX += aOffset.X;
            aY += aOffset.Y;
            aX2 += aOffset.X;
            aY2 += aOffset.Y;
            DrawLine(aX, aY, aX2, aY2, aColor, aAlpha);
        }

        /// <summary>
        /// Chooses a vertex line or a rotated pixel sprite depending on UseVertexForPrimitives; the
        /// two forms differ in how they offset the ends.
        /// </summary>
        private void AddDrawLine(float aX1, float aY1, float aX2, float aY2, Color aColor, float aAlpha)
        {
            if (mUseVertexForPrimitives)
            {
                mDrawInstructions.Add(VertexLineDrawInstruction.GetLine(aX1, aY1, aX2, aY2, aColor, aAlpha));
            }
            else
            {
                mDrawInstructions.Add(SpriteDrawInstruction.GetLine(aX1, aY1, aX2, aY2, aColor, aAlpha));
            }
        }

        public void DrawPixel(float aX, float aY)
        {
            AddDrawPixel(aX, aY,Color,Alpha);
        }

        public void DrawPixel(float aX, float aY, Color aColor, float aAlpha = 1)
        {
            AddDrawPixel(aX, aY,Color.BlendTint(this.Color, aColor),Alpha * aAlpha);
        }

        /// <summary>
        /// The vertex form places the point half a pixel up-left and multiplies the color's alpha
        /// by aAlpha; the sprite form places the pixel one whole pixel up-left.
        /// </summary>
        private void AddDrawPixel(float aX, float aY, Color aColor, float aAlpha)
        {
            if (mUseVertexForPrimitives)
            {
                ColorF cf = aColor.ToColorF();
                mDrawInstructions.Add(new VertexPixelDrawInstruction(new Vertex2D(aX - 0.5f, aY - 0.5f, 0, 0, cf.R, cf.G, cf.B, cf.A * aAlpha)));
            }
            else
            {
                mDrawInstructions.Add(new SpriteDrawInstruction(DefaultAssets.Images.Pixel, new Vector2D(aX - 1, aY - 1), 0, Vector2D.One, aColor, aAlpha));
            }
        }

        public void DrawCircle(float aX, float aY, float aRadius, Color aColor, float aAlpha)
        {
            AddDrawCircle(aX, aY, aRadius, Color.BlendTint(this.Color, aColor), Alpha * aAlpha);
        }

        /// <summary>
        /// Always uses pixel sprites, whatever UseVertexForPrimitives says.
        /// </summary>
        private void AddDrawCircle(float aX, float aY, float aRadius, Color aColor, float aAlpha)
        {
            mDrawInstructions.AddRange(
                SpriteDrawInstruction.GetCircle(aX, aY, aRadius, aColor, aAlpha));
        }

        public void DrawPoligonCenter(float aX, float aY, float aRadius, int aFaces, float aRotation, Color aColor, float aAlpha, float aScaleX = 1f, float aScaleY = 1f)
        {
            this.AddDrawCenterPoligon(aX, aY, aRadius, aFaces, aRotation, Color.BlendTint(this.Color, aColor), Alpha * aAlpha, aScaleX, aScaleY);
        }

        /// <summary>
        /// Draws a regular polygon as aSides lines from the current drawing path, with optional X
        /// and Y stretching.
        /// </summary>
        private void AddDrawCenterPoligon(float aX, float aY, float aRadius, int aSides, float aRotation, Color aColor, float aAlpha, float aScaleX = 1f, float aScaleY = 1f)
        {
            // Fewer than three sides throws.
            if (aSides < 3)
            {
                throw new Exception("El poligono no puede tener menos de 3 lados.");
            }
            // Each pass draws the edge from angle val - delta to val, offset by aRotation. Four
            // sides, radius 10, no rotation gives a diamond through (0,-10), (10,0), (0,10) and
            // (-10,0).
            double delta = (((float)Math.PI * 2f) / aSides);
            double val = 0;
            while (val < (float)Math.PI * 2f)
            {
                AddDrawLine(
                    (float)(aX + Math.Cos(aRotation + val - delta) * aRadius * aScaleX),
                    (float)(aY + Math.Sin(aRotation + val - delta) * aRadius * aScaleY),
                    (float)(aX + Math.Cos(aRotation + val) * aRadius * aScaleX),
                    (float)(aY + Math.Sin(aRotation + val) * aRadius * aScaleY),
                    aColor, aAlpha);
                val += delta;
            }
        }

        public void DrawStarPoligon(float aX, float aY, float aRadius, int aTips, float aRotation, Color aColor, float aAlpha)
        {
            this.AddDrawStarPoligon(aX, aY, aRadius, aTips, aRotation, Color.BlendTint(this.Color, aColor), Alpha * aAlpha);
        }

        /// <summary>
        /// Draws a star by joining every second vertex of a regular aTips-gon over two full turns.
        /// </summary>
        private void AddDrawStarPoligon(float aX, float aY, float aRadius, int aTips, float aRotation, Color aColor, float aAlpha)
        {
            // Fewer than five tips throws, as does an even count, checked on the following branch.
            if (aTips < 5)
            {
                throw new Exception("la estrella no puede tener menos de 5 puntas.");
            }
            else if (((aTips) / 2) * 2 == aTips)
            {
                throw new Exception("La estrella no puede tener puntas pares.");
            }
            // A step of 4π/aTips skips one vertex each time: with five tips the step is 144
            // degrees and the five lines form a pentagram. An odd count lets the two laps touch
            // every tip exactly once.
            double delta = (((float)Math.PI * 4f) / aTips);
            double val = 0;
            while (val < (float)Math.PI * 4f)
            {
                AddDrawLine(
                    (float)(aX + Math.Cos(aRotation + val - delta) * aRadius),
                    (float)(aY + Math.Sin(aRotation + val - delta) * aRadius),
                    (float)(aX + Math.Cos(aRotation + val) * aRadius),
                    (float)(aY + Math.Sin(aRotation + val) * aRadius),
                    aColor, aAlpha);
                val += delta;
            }
        }

        public void DrawVertexLine(Vector2D aFrom, Vector2D aTo, Color aFromColor, Color aToColor, float aFromAlpha, float aToAlpha, Bitmap aTexture = null, Vector2D aTxFrom = default(Vector2D), Vector2D aTxTo = default(Vector2D))
        {
            this.DrawVertexLine(aFrom.X, aFrom.Y, aTo.X, aTo.Y, aFromColor, aToColor, aFromAlpha, aToAlpha, aTexture, aTxFrom.X, aTxFrom.Y, aTxTo.X, aTxTo.Y);
            
        }

        /// <summary>
        /// Gradient line whose ends carry their own color and alpha, blended with the painter's
        /// Color; the painter's Alpha is not multiplied in here.
        /// </summary>
        public void DrawVertexLine(float aFromX, float aFromY, float aToX, float aToY, Color aFromColor, Color aToColor, float aFromAlpha, float aToAlpha, Bitmap aTexture = null, float aTxFromX = 0, float aTxFromY = 0, float aTxToX = 0, float aTxToY = 0)
        {
            aFromColor = aFromColor.Blend(this.Color);
            aToColor = aToColor.Blend(this.Color);

            ColorF from = aFromColor.ToColorF();
            ColorF to = aToColor.ToColorF();
            // Each end's alpha is its color's alpha times the given factor.
            from.A *= aFromAlpha;
            to.A *= aToAlpha;

            Vertex2D v1 = new Vertex2D(aFromX, aFromY, aTxFromX, aTxFromY, from.R, from.G, from.B, from.A);
            Vertex2D v2 = new Vertex2D(aToX, aToY, aTxToX, aTxToY, to.R, to.G, to.B, to.A);
            this.AddDrawInstruction( new VertexLineDrawInstruction(v1, v2, aTexture));
        }

        /// <summary>
        /// Applies the same alpha to both ends of the gradient.
        /// </summary>
        public void DrawGradient(int aX, int aY, int aWidth, int aHeight, bool aHorizontal,  Color aFirstColor, Color aLastColor, float aAlpha)
        {
            this.AddDrawGradient(new Rectangle(aX, aY, aWidth, aHeight), aHorizontal, Color.BlendTint(this.Color, aFirstColor), Color.BlendTint(this.Color, aLastColor), Alpha * aAlpha, Alpha * aAlpha);
        }

        public void DrawGradient(int aX, int aY, int aWidth, int aHeight, bool aHorizontal, Color aFirstColor, Color aLastColor, float aFirstColorAlpha, float aLastColorAlpha)
        {
            this.AddDrawGradient(new Rectangle(aX, aY, aWidth, aHeight), aHorizontal, Color.BlendTint(this.Color, aFirstColor), Color.BlendTint(this.Color, aLastColor), Alpha * aFirstColorAlpha, Alpha * aLastColorAlpha);
        }

        public void DrawGradient(Rectangle rect, bool aHorizontal, Color aFirstColor, Color aLastColor, float aFirstColorAlpha, float aLastColorAlpha)
        {
            this.AddDrawGradient(rect, aHorizontal, Color.BlendTint(this.Color, aFirstColor), Color.BlendTint(this.Color, aLastColor), Alpha * aFirstColorAlpha, Alpha * aLastColorAlpha);
        }

        /// <summary>
        /// The vertex path draws one untextured quad with interpolated corner colors; the sprite
        /// path draws one line per row or column.
        /// </summary>
        private void AddDrawGradient(Rectangle aRect, bool aHorizontal, Color aFirstColor, Color aLastColor, float aFirstColorAlpha, float aLastColorAlpha)
        {
            if (mUseVertexForPrimitives)
            {
                ColorF cf1 = aFirstColor.ToColorF();                
                cf1.A *= aFirstColorAlpha;

                ColorF cf2 = aLastColor.ToColorF();                
                cf2.A *= aLastColorAlpha;
                
                float x = aRect.Left;
                float x2 = aRect.Right;
                float y = aRect.Top;
                float y2 = aRect.Bottom;

                // Horizontal puts the first color on the top edge and the last on the bottom, so
                // the color changes from top to bottom.
                if (aHorizontal)
                {
                    mDrawInstructions.Add(new VertexPolygon4DrawInstruction(  
            
                        new Vertex2D(x, y,
                                   0, 0,
                                  cf1.R, cf1.G,
                                  cf1.B, cf1.A),
                        new Vertex2D(x2, y,
                                  0, 0,
                                  cf1.R, cf1.G,
                                  cf1.B, cf1.A),
                        new Vertex2D(x2, y2,
                                  0, 0,
                                  cf2.R, cf2.G,
                                  cf2.B, cf2.A),                        
                        new Vertex2D(x, y2,
                                  0, 0,
                                  cf2.R, cf2.G,
                                  cf2.B, cf2.A),
                       null));
                }
                else
                {
                    // Otherwise the left edge gets the first color and the right edge the last,
                    // changing from left to right.
                    mDrawInstructions.Add(new VertexPolygon4DrawInstruction(  
            
            new Vertex2D(x, y,
                       0, 0,
                      cf1.R, cf1.G,
                      cf1.B, cf1.A),
            new Vertex2D(x2, y,
                      0, 0,
                      cf2.R, cf2.G,
                      cf2.B, cf2.A),
            new Vertex2D(x2, y2,
                      0, 0,
                      cf2.R, cf2.G,
                      cf2.B, cf2.A),                        
            new Vertex2D(x, y2,
                      0, 0,
                      cf1.R, cf1.G,
                      cf1.B, cf1.A),
           null));
                }
            }
            else
            {
                // The sprite path interpolates color with BlendTint by the line's proportion, and
                // each line uses only aFirstColorAlpha.
                if (aHorizontal)
                {
                    for (int i = 0; i < aRect.Height; i++)
                    {
                        this.AddDrawHline(aRect.X, aRect.Width, aRect.Y + i, Color.BlendTint(aFirstColor,aLastColor, MathBasics.GetProportionAt(i, 0, aRect.Height)), aFirstColorAlpha);
                    }
                }
                else
                {
                    for (int i = 0; i < aRect.Width; i++)
                    {
                        this.AddDrawVline(aRect.X + i, aRect.Y, aRect.Height, Color.BlendTint(aFirstColor, aLastColor, MathBasics.GetProportionAt(i, 0, aRect.Width)), aFirstColorAlpha);
                    }
                }
            }
        }


        /// <summary>
        /// Passes aColor and aAlpha straight through without the painter's tint.
        /// </summary>
        public void DrawHLine(int aLeft, int aWidth, int aY, Color aColor, float aAlpha = 1)
        {
            AddDrawHline(aLeft, aWidth, aY, aColor, aAlpha);
        }

        public void DrawHLine(SegmentH aSegmentH, Color aColor, float aAlpha)
        {
            AddDrawHline(aSegmentH.StartPoint.X, aSegmentH.Lenght, aSegmentH.StartPoint.Y, aColor, aAlpha);
        }

        /// <summary>
        /// Vertex lines take aAlpha as the vertex alpha in place of the color's own; sprite lines
        /// stretch the pixel to aWidth by 1.
        /// </summary>
        private void AddDrawHline(int aLeft, int aWidth, int aY, Color aColor, float aAlpha)
        {
            if (UseVertexForPrimitives)
            {
                ColorF cf = aColor.ToColorF();
                Vertex2D v1 = new Vertex2D(aLeft, aY, 0, 0, cf.R, cf.G, cf.B, aAlpha);
                Vertex2D v2 = new Vertex2D(aLeft + aWidth, aY, 0, 0, cf.R, cf.G, cf.B, aAlpha);
                mDrawInstructions.Add(new VertexLineDrawInstruction(v1, v2, null));
            }
            else
            {
                mDrawInstructions.Add(
                    new SpriteDrawInstruction(DefaultAssets.Images.Pixel, new Vector2D(aLeft, aY), 0, new Vector2D(aWidth, 1), aColor, aAlpha));
            }
        }

        /// <summary>
        /// Vertex or sprite depending on UseVertexForPrimitives; like DrawHLine, no painter tint is
        /// applied.
        /// </summary>
        public void DrawVLine(int aX, int aTop, int aHeight, Color aColor, float aAlpha)
        {
            if (UseVertexForPrimitives)
            {
                ColorF cf = aColor.ToColorF();
                Vertex2D v1 = new Vertex2D(aX, aTop, 0, 0, cf.R, cf.G, cf.B, aAlpha);
                Vertex2D v2 = new Vertex2D(aX, aTop + aHeight, 0, 0, cf.R, cf.G, cf.B, aAlpha);
                mDrawInstructions.Add(new VertexLineDrawInstruction(v1, v2, null));
            }
            else
            {
                this.AddDrawVline(aX, aTop, aHeight, aColor, aAlpha);
            }
        }


        /// <summary>
        /// Always sprite-based, even when vertex primitives are enabled.
        /// </summary>
        public void DrawVLine(SegmentV aSegmentV, Color aColor, float aAlpha)
        {
            AddDrawVline(aSegmentV.StartPoint.X, aSegmentV.StartPoint.Y, aSegmentV.Lenght, aColor, aAlpha);
        }

        /// <summary>
        /// Stretches the pixel to 1 by aHeight; always a sprite.
        /// </summary>
        private void AddDrawVline(int aX, int aTop, int aHeight, Color aColor, float aAlpha)
        {
            mDrawInstructions.Add(new SpriteDrawInstruction(DefaultAssets.Images.Pixel, new Vector2D(aX, aTop), 0, new Vector2D(1, aHeight), aColor, aAlpha));
       
        }

        public void DrawTrapezoid(float aTopX, float aTopWidth, float aTopY, float aBottomX, float aBottomWidth, float aBottomY, Color aColor, float aAlpha)
        {
            this.AddDrawTrapezoid(aTopX, aTopWidth, aTopY, aBottomX, aBottomWidth, aBottomY, Color.BlendTint(this.Color, aColor), Alpha * aAlpha);
        }

        /// <summary>
        /// Fills row by row from (int)aTopY up to but excluding (int)aBottomY, with each row's left
        /// edge and width interpolated between top and bottom.
        /// </summary>
        private void AddDrawTrapezoid(float aTopX, float aTopWidth, float aTopY, float aBottomX, float aBottomWidth, float aBottomY, Color aColor, float aAlpha)
        {            
            for (int i = (int)aTopY; i < (int)aBottomY; i++)
            {
                // At proportion 0.5, with top x 0 and width 10 and bottom x 5 and width 20, the
                // row starts at 2.5 and is 15 wide.
                float prop = MathBasics.GetProportionAt(i, aTopY, aBottomY);
                float left = aTopX - (aTopX - aBottomX) * prop;
                float width = aTopWidth - (aTopWidth - aBottomWidth) * prop;
                mDrawInstructions.Add(new SpriteDrawInstruction(DefaultAssets.Images.Pixel, new Vector2D(left,i),0,new Vector2D(width,1), aColor, aAlpha));
            }
        }
        

        /// <summary>
        /// One pixel sprite stretched to the rectangle's size.
        /// </summary>
        public void DrawRectangle(Rectangle aRect, Color aColor, float aAlpha = 1)
        {
            mDrawInstructions.Add(new SpriteDrawInstruction(DefaultAssets.Images.Pixel,new Vector2D(aRect.X, aRect.Y), 0, new Vector2D(aRect.Width,aRect.Height), Color.BlendTint(this.Color, aColor), Alpha * aAlpha));
        }

        /// <summary>
        /// Centered on aPos: half sizes 4 and 3 at (10, 10) fill from (6, 7) with size 8x6.
        /// </summary>
        public void DrawRectangle(float aHalfWidth, float aHalfHeight, Vector2D aPos, Color aColor, float aAlpha = 1)
        {
            mDrawInstructions.Add(new SpriteDrawInstruction(DefaultAssets.Images.Pixel, 
                new Vector2D(aPos.X - aHalfWidth, aPos.Y - aHalfHeight), 0, new Vector2D(aHalfWidth * 2, aHalfHeight * 2), Color.BlendTint(this.Color, aColor), Alpha * aAlpha));
        }

        /// <summary>
        /// Rounds the centered box to whole pixels, then draws its four edges.
        /// </summary>
        public void DrawRectangleOutline(float aHalfWidth, float aHalfHeight, Vector2D aPos, Color aColor, float aAlpha = 1)
        {
            Color finalColor = Color.BlendTint(this.Color, aColor);
            Rectangle rect = new Rectangle((int)(aPos.X - aHalfWidth), (int)(aPos.Y - aHalfHeight),
                    (int)(aHalfWidth * 2), (int)(aHalfHeight * 2));
            float finalAlpha = Alpha * aAlpha;

            this.AddDrawHline(rect.Left, rect.Width, rect.Top, finalColor, finalAlpha);
            // Bottom and right edges sit at Bottom - 1 and Right - 1, so the outline stays inside
            // the rectangle; corner pixels are covered by both a horizontal and a vertical line.
            this.AddDrawHline(rect.Left, rect.Width, rect.Bottom - 1, finalColor, finalAlpha);
            this.AddDrawVline(rect.Left, rect.Top, rect.Height, finalColor, finalAlpha);
            this.AddDrawVline(rect.Right - 1, rect.Top, rect.Height, finalColor, finalAlpha);
        }


        public void DrawRectangleOutline(Rectangle aRect, Color aColor, float aAlpha)
        {
            Color finalColor = Color.BlendTint(this.Color, aColor);
            float finalAlpha = Alpha * aAlpha;
            this.AddDrawHline(aRect.Left, aRect.Width, aRect.Top, finalColor, finalAlpha);
            this.AddDrawHline(aRect.Left, aRect.Width, aRect.Bottom - 1, finalColor, finalAlpha);
            this.AddDrawVline(aRect.Left, aRect.Top, aRect.Height, finalColor, finalAlpha);
            this.AddDrawVline(aRect.Right - 1, aRect.Top, aRect.Height, finalColor, finalAlpha);
        }

        /// <summary>
        /// Fill first, then the outline, so the outline draws on top.
        /// </summary>
        public void DrawRectangleWithOutline(Rectangle aRect, Color aFillColor, Color aOutlineColor, float aAlpha = 1)
        {
            DrawRectangle(aRect, aFillColor, aAlpha);
            DrawRectangleOutline(aRect, aOutlineColor, aAlpha);
        }

        /// <summary>
        /// Leaves the four corner pixels out: for rect (0, 0, 10, 6), the top and bottom lines span
        /// x 1 to 8 and the sides span y 1 to 4.
        /// </summary>
        public void DrawRectangleOutlinePointless(Rectangle aRect, Color aColor, float aAlpha = 1)
        {
            Color finalColor = Color.BlendTint(this.Color, aColor);
            float finalAlpha = aAlpha * Alpha;
            this.AddDrawHline(aRect.X + 1, aRect.Width - 2, aRect.Y, finalColor, finalAlpha);
            this.AddDrawHline(aRect.X + 1, aRect.Width - 2, aRect.Bottom - 1, finalColor, finalAlpha);
            this.AddDrawVline(aRect.X, aRect.Y + 1, aRect.Height - 2, finalColor, finalAlpha);
            this.AddDrawVline(aRect.Right - 1, aRect.Y + 1, aRect.Height - 2, finalColor, finalAlpha);
        }

        /// <summary>
        /// Text with per-character motion: each of X, Y, rotation, scale X, scale Y and alpha can
        /// be driven by an interpolation function sampled along the text. Color codes are enabled
        /// and applied.
        /// </summary>
        public void DrawTextExt(string aText, ImageFont aImageFont, Vector2D aPos, int aMaxLenght,
            float aCharBaseRotation, float aCharBaseScaleX, float aCharBaseScaleY,
            Color aColor, float aAlpha,
            int aSpacingH, int aSpacingV,
            Function aInterpXMethod, float aInterpXScale, float aInterpX, float aInterpOffsetX,
            Function aInterpYMethod, float aInterpYScale, float aInterpY, float aInterpOffsetY,
            Function aInterpRotMethod, float aInterpRotScale, float aInterpRotValue, float aInterpOffsetRot, 
            Function aInterpScaleXMethod, float aInterpScaleXScale, float aInterpScaleXValue, float aInterpOffsetScaleX, 
            Function aInterpScaleYMethod, float aInterpScaleYScale, float aInterpScaleYValue, float aInterpOffsetScaleY,
            Function aInterpAlphaMethod, float aInterpAlphaScale, float aInterpAlphaValue, float aInterpOffsetAlpha)
        {
            AddDrawText(aText, 
                aImageFont, 
                aPos, 
                aMaxLenght, 
                aColor,
                aAlpha,
                aSpacingH,
                aSpacingV,
                true, 
                aInterpXMethod, 
                aInterpXScale, 
                aInterpX, 
                aInterpOffsetX, 
                aInterpYMethod, 
                aInterpYScale, 
                aInterpY, 
                aInterpOffsetY, 
                aInterpRotMethod, 
                aInterpRotScale, 
                aCharBaseRotation,
                aInterpRotValue, 
                aInterpOffsetRot,
                aInterpScaleXMethod, 
                aInterpScaleXScale, 
                aCharBaseScaleX,
                aInterpScaleXValue, 
                aInterpOffsetScaleX, 
                aInterpScaleYMethod, 
                aInterpScaleYScale, 
                aCharBaseScaleY,
                aInterpScaleYValue, 
                aInterpOffsetScaleY,
                aInterpAlphaMethod, 
                aInterpAlphaScale, 
                aInterpAlphaValue, 
                aInterpOffsetAlpha, false);
        }

        /// <summary>
        /// Color codes are parsed and applied, with no spacing or animation; the zero base scales
        /// plus the default offset of 1 give unit scale.
        /// </summary>
        public void DrawTextWithColorCodes(string aText, ImageFont aImageFont, Vector2D aPos, int aMaxLenght, Color aColor, float aAlpha)
        {
            this.AddDrawText( aText,  aImageFont,  aPos,  aMaxLenght, aColor, aAlpha, 0, 0, true,null, 0, 0, 0,null, 0, 0, 0,null, 0, 0, 0, 0,null, 0, 0, 0, 0,null, 0, 0, 0, 0,null, 0, 0, 0,false);
        }
        /// <summary>
        /// Plain text: codes are not parsed, so braces draw as glyphs.
        /// </summary>
        public void DrawText(string aText, ImageFont aImageFont, Vector2D aPos, int aMaxLenght,
            Color aColor, float aAlpha = 1)
        {
            AddDrawText(aText,
                aImageFont,
                aPos,
                aMaxLenght,
                aColor, 
                aAlpha,
                0, 0, false, 
                null, 0, 0, 0,
                null, 0, 0, 0,
                null, 0, 0, 0, 0,
                null, 0, 0, 0, 0,
                null, 0, 0, 0, 0,
                null, 0, 0, 0, true);
        }

        /// <summary>
        /// Lays glyphs out on a grid of CharSize plus spacing, starting a new line at '\n' or after
        /// aMaxLenght characters, and records each glyph through DrawImage.
        /// </summary>
        private void AddDrawText(string aText, ImageFont aImageFont, 
            Vector2D aPos, int aMaxLenght,            
            Color aColor, float aAlpha,
            int aSpacingH, int aSpacingV, bool aUseCodes,
            Function aInterpXMethod, float aInterpXScale, float aInterpX, float aInterpOffsetX,
            Function aInterpYMethod, float aInterpYScale, float aInterpY, float aInterpOffsetY,
            Function aInterpRotMethod, float aInterpRotScale, float aInterpRotBaseScale, float aInterpRotValue, float aInterpOffsetRot,
            Function aInterpScaleXMethod, float aInterpScaleXScale, float aInterpScaleXBaseScale, float aInterpScaleXValue, float aInterpOffsetScaleX,
            Function aInterpScaleYMethod, float aInterpScaleYScale, float aInterpScaleYBaseScale, float aInterpScaleYValue, float aInterpOffsetScaleY,
            Function aInterpAlphaMethod, float aInterpAlphaScale, float aInterpAlphaValue, float aInterpOffsetAlpha, bool aIgnoreColorCodes)
        {


            int i = 0, x = 0, y = 0;
            Color c = Color.BlendTint(this.Color, aColor);
            // Built from the font's axis but not used in the layout below.
            Vector2D charPos = new Vector2D(aImageFont.Axis.X,aImageFont.Axis.Y);

            int charWidth = aImageFont.CharSize.X;
            int charHeight = aImageFont.CharSize.Y;
            float alpha = aAlpha * this.Alpha;

            // Offsets keep their initial values when their function is null; scale starts at 1 so
            // a missing scale function still adds 1 to the base scale.
            int xOffset = 0;
            int yOffset = 0;

            float rotOffset = 0;
            float scaleOffsetX = 1;
            float scaleOffsetY = 1;

            // x is the column and y the line; both feed the grid position and the interpolation
            // inputs.
            while (i < aText.Length)
            {
                // A newline moves to column 0 of the next line and draws nothing.
                if (aText[i] == '\n')
                {
                    i++;
                    y++;
                    x = 0;
                }
                else
                {
                    // A code has the form '{', 'c', three characters whose code values become red,
                    // green and blue, then '}'; anything else after '{' throws.
                    if (aUseCodes && aText[i] == '{')
                    {
                        i++;
                        if (aText[i] == 'c')
                        {
                            // With i on the 'c', the three color characters and the '}' need i + 4
                            // to be a valid index, which this check guarantees.
                            if (i >= aText.Length - 4)
                            {
                                throw new Exception("Error al intentar interpretar el script de cambio de Color {cXXX}");
                            }
                            i++;
                            // The new color is tinted by the painter's Color, just as the starting
                            // color was.
                            Color newColor = Color.BlendTint(this.Color, new Color((byte)aText[i++], (byte)aText[i++], (byte)aText[i]));

                            // DrawTextExt and DrawTextWithColorCodes pass false here, so the code
                            // takes effect.
                            if (!aIgnoreColorCodes)
                            {
                                c = newColor;
                            }

                            i++;
                            if (aText[i] != '}')
                            {
                                throw new Exception("Script sin terminacion correcta. Se esperaba '}'");
                            }
                        }
                        else
                        {
                            throw new Exception("No se reconoce la secuencia como script luego del '{'");
                        }
                        // Moves past the '}'; the character that follows is drawn in this same
                        // pass, without the newline or code checks.
                        i++;

                        // Text that ends right after a code has nothing left to draw.
                        if (i >= aText.Length)
                        {
                            break;
                        }
                    }

                    if (aInterpXMethod != null)
                    {
                        xOffset = (int)(aInterpXMethod((aInterpX + aInterpOffsetX * (x + y))) * aInterpXScale);
                    }
                    if (aInterpYMethod != null)
                    {
                        yOffset = (int)(aInterpYMethod((aInterpY + aInterpOffsetY * (x + y))) * aInterpYScale);
                    }
                    if (aInterpRotMethod != null)
                    {
                        rotOffset = (aInterpRotMethod((aInterpRotValue + aInterpOffsetRot * (x + y))) * aInterpRotScale);
                    }
                    if (aInterpScaleXMethod != null)
                    {
                        scaleOffsetX = (aInterpScaleXMethod((aInterpScaleXValue + aInterpOffsetScaleX * (x + y))) * aInterpScaleXScale);
                    }
                    if (aInterpScaleYMethod != null)
                    {
                        scaleOffsetY = (aInterpScaleYMethod((aInterpScaleYValue + aInterpOffsetScaleY * (x + y))) * aInterpScaleYScale);
                    }
                    if (aInterpAlphaMethod != null)
                    {
                        // Alpha is the function result times its scale times Alpha, plus the base
                        // alpha: scale 0.5, result 1, Alpha 1 and aAlpha 0.5 give 1.0.
                        alpha = (aInterpAlphaMethod((aInterpAlphaValue + aInterpOffsetAlpha * (x + y))) * aInterpAlphaScale) * this.Alpha + aAlpha * this.Alpha;
                    }



                    // Draw char
                    this.DrawImage(aImageFont.GetImage(aText[i]),
                            aPos.X + (x * (charWidth + aSpacingH)) + xOffset,
                            aPos.Y + (y * (charHeight + aSpacingV)) + yOffset,
                                        aInterpScaleXBaseScale + scaleOffsetX,
                                        aInterpScaleYBaseScale + scaleOffsetY,
                                        rotOffset + aInterpRotBaseScale,
                                        c, alpha);
                    // c and alpha already include the painter's Color and Alpha, and DrawImage
                    // applies both once more to each glyph.
                    i++;
                    x++;
                    // A limit of zero or less turns off wrapping, so only '\n' starts new lines.
                    if (x >= aMaxLenght && aMaxLenght > 0)
                    {
                        x = 0;
                        y++;
                    }
                }
            }
        }


    
        /// <summary>
        /// While the flag is false, OnDraw skips ClearAllInstructions, so the same recorded list
        /// can be drawn again.
        /// </summary>
        public void DrawWithoutClearInstructions(IDrawableSurface aSurface, float aDelta)
        {
            this.mClearInstructions = false;
            this.Draw(aSurface, aDelta);
            this.mClearInstructions = true;
        }


        /// <summary>
        /// Reflects only SetClipRegion since the last clear or RestoreFullClipRegion; ClipCut calls
        /// are not tracked.
        /// </summary>
        public Rectangle GetLastClipRegion(Rectangle aDefaultRect)
        {
            if (mHasLastClipRegion)
            {
                return mLastClipRegion;
            }
            else
            {
                return aDefaultRect;
            }
        }

        /// <summary>
        /// Records a reset to the surface's full rectangle and forgets the tracked region.
        /// </summary>
        public void RestoreFullClipRegion()
        {
            mHasLastClipRegion = false;
            mDrawInstructions.Add(new RestoreClipRegionInstruction());
        }

        /// <summary>
        /// The cut replaces any earlier clip rectangle rather than combining with it.
        /// </summary>
        public void ClipCutLeft(int x)
        {
            mDrawInstructions.Add(new ClipCutLeftInstruction(x));
        }

        public void ClipCutRight(int x)
        {
            mDrawInstructions.Add(new ClipCutRightInstruction(x));
        }

        public void ClipCutDown(int y)
        {
            mDrawInstructions.Add(new ClipCutDownInstruction(y));
        }

        public void ClipCutUp(int y)
        {
            mDrawInstructions.Add(new ClipCutUpInstruction(y));
        }


        /// <summary>
        /// Remembers the region for GetLastClipRegion as well as recording it.
        /// </summary>
        public void SetClipRegion(Rectangle rect)
        {
            mHasLastClipRegion = true;
            mLastClipRegion = rect;
            mDrawInstructions.Add(new SetClipRegionInstruction(rect));
        }

        /// <summary>
        /// Per-corner colors are not tinted by the painter; each vertex alpha is the color's alpha
        /// times a times the painter's Alpha.
        /// </summary>
        public void DrawVertexQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, Color c1, Color c2, Color c3, Color c4, float a)
        {
            ColorF cf1 = c1.ToColorF();
            ColorF cf2 = c2.ToColorF();
            ColorF cf3 = c3.ToColorF();
            ColorF cf4 = c4.ToColorF();

            a *= Alpha;

            this.AddDrawInstruction(new VertexPolygon4DrawInstruction(
                new Vertex2D(x1, y1, 0, 0, cf1.R, cf1.G, cf1.B, a * cf1.A),
                new Vertex2D(x2, y2, 0, 0, cf2.R, cf2.G, cf2.B, a * cf2.A),
                new Vertex2D(x3, y3, 0, 0, cf3.R, cf3.G, cf3.B, a * cf3.A),
                new Vertex2D(x4, y4, 0, 0, cf4.R, cf4.G, cf4.B, a * cf4.A), null
                ));

        }

        /// <summary>
        /// Same color and alpha rules as DrawVertexQuad, with three corners.
        /// </summary>
        public void DrawVertexTriangle(float x1, float y1, float x2, float y2, float x3, float y3, Color c1, Color c2, Color c3, float a)
        {
            ColorF cf1 = c1.ToColorF();
            ColorF cf2 = c2.ToColorF();
            ColorF cf3 = c3.ToColorF();                     

            a *= Alpha;

            this.AddDrawInstruction(new VertexPolygon3DrawInstruction(
                new Vertex2D(x1, y1, 0, 0, cf1.R, cf1.G, cf1.B, a * cf1.A),
                new Vertex2D(x2, y2, 0, 0, cf2.R, cf2.G, cf2.B, a * cf2.A),
                new Vertex2D(x3, y3, 0, 0, cf3.R, cf3.G, cf3.B, a * cf3.A), null
                ));

        }
    }
}
