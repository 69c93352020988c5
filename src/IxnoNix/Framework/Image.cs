/*
 * A drawable view onto a Bitmap, made of the bitmap reference, a source rectangle inside it and an
 * axis point used when drawing. Every constructor and Initialize overload ends in Init, which sets
 * all three fields. The axis comes either from a named anchor or from explicit coordinates, and
 * SetAxis can move it later based on the source rectangle's size. Draw hands the bitmap, source
 * rectangle, transformation and axis to a surface. An image never owns its bitmap, so copies share
 * it and Dispose only drops the reference.
 */
using System;

using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public class Image : IDisposable
    {
        /// <summary>
        /// Not owned. Dispose clears this reference without disposing the bitmap.
        /// </summary>
        private Bitmap mBitmap;
        private Vector2D mAxis;
        private Rectangle mSourceRectangle;

        /// <summary>
        /// Leaves the bitmap null, so an Initialize overload must run before Draw or before reading
        /// the sizes.
        /// </summary>
        public Image() { }

        /// <summary>
        /// Makes a copy
        /// </summary>
        public Image(Image aCopy)
        {
            mBitmap = aCopy.mBitmap;
            mAxis = aCopy.mAxis;
            mSourceRectangle = aCopy.mSourceRectangle;
        }

        public Image(Bitmap aBitmap, AXIS_SPECIFICS aAxisType)
        {
            Initialize(aBitmap, aAxisType);
        }

        public Image(Bitmap aBitmap, float aAxisX, float aAxisY)
        {
            Init(aBitmap, aAxisX, aAxisY, new Rectangle(0, 0, aBitmap.Width, aBitmap.Height));
        }

        public Image(Bitmap aBitmap, float aAxisX, float aAxisY, Rectangle aSourceRect)
        {
            Init(aBitmap, aAxisX, aAxisY, aSourceRect);
        }

        /// <summary>
        /// Anchors are computed from the whole bitmap's size. CENTER uses integer division while
        /// the other anchors use float division, so a 3×5 bitmap gets (1,2) for CENTER but (1.5,0)
        /// for TOP.
        /// </summary>
        public void Initialize(Bitmap aBitmap, AXIS_SPECIFICS aAxisType)
        {
            int w = aBitmap.Width;
            int h = aBitmap.Height;
            Vector2D axis = new Vector2D();

            switch (aAxisType)
            {
                case AXIS_SPECIFICS.TOP:
                    axis.X = w / 2.0f;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.BOTTOM:
                    axis.X = w / 2.0f;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.LEFT:
                    axis.X = 0;
                    axis.Y = h / 2.0f;
                    break;
                case AXIS_SPECIFICS.RIGHT:
                    axis.X = w;
                    axis.Y = h / 2.0f;
                    break;
                case AXIS_SPECIFICS.TOP_LEFT:
                    axis.X = 0;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.TOP_RIGHT:
                    axis.X = w;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.BOTTOM_LEFT:
                    axis.X = 0;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.BOTTOM_RIGHT:
                    axis.X = w;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.CENTER:
                    axis.X = w / 2;
                    axis.Y = h / 2;
                    break;
            }

            mSourceRectangle = aBitmap.FullRect;

            Init(aBitmap, axis.X, axis.Y, aBitmap.FullRect);
        }

        public void Initialize(Bitmap aBitmap, float aAxisX, float aAxisY)
        {
            Init(aBitmap, aAxisX, aAxisY, new Rectangle(0, 0, aBitmap.Width, aBitmap.Height));
        }

        public void Initialize(Bitmap aBitmap, float aAxisX, float aAxisY, Rectangle aSourceRect)
        {
            // Only this overload replaces an empty source rectangle with the whole bitmap. The
            // four-argument constructor passes the rectangle through as given.
            if (aSourceRect.IsEmpty)
                aSourceRect = new Rectangle(0, 0, aBitmap.Width, aBitmap.Height);
            Init(aBitmap, aAxisX, aAxisY, aSourceRect);
        }

        /// <summary>
        /// This is where the image's state is actually set. Callers are responsible for making the
        /// source rectangle fit inside aBitmap.
        /// </summary>
        private void Init(Bitmap aBitmap, float aAxisX, float aAxisY, Rectangle aSourceRect)
        {
            mBitmap = aBitmap;
            mAxis = new Vector2D(aAxisX, aAxisY);
            mSourceRectangle = aSourceRect;
        }

        /// <summary>
        /// Works from the source rectangle's size rather than the bitmap's, with float division.
        /// For example, a 16×24 region of a larger sheet gives (8,12) for CENTER and (8,24) for
        /// BOTTOM.
        /// </summary>
        public void SetAxis(AXIS_SPECIFICS aAxisType)
        {
            float w = mSourceRectangle.Width;
            float h = mSourceRectangle.Height;
            var axis = new Vector2D();

            switch (aAxisType)
            {
                case AXIS_SPECIFICS.TOP:
                    axis.X = w / 2.0f;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.BOTTOM:
                    axis.X = w / 2.0f;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.LEFT:
                    axis.X = 0;
                    axis.Y = h / 2.0f;
                    break;
                case AXIS_SPECIFICS.RIGHT:
                    axis.X = w;
                    axis.Y = h / 2.0f;
                    break;
                case AXIS_SPECIFICS.TOP_LEFT:
                    axis.X = 0;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.TOP_RIGHT:
                    axis.X = w;
                    axis.Y = 0;
                    break;
                case AXIS_SPECIFICS.BOTTOM_LEFT:
                    axis.X = 0;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.BOTTOM_RIGHT:
                    axis.X = w;
                    axis.Y = h;
                    break;
                case AXIS_SPECIFICS.CENTER:
                    axis.X = w / 2.0f;
                    axis.Y = h / 2.0f;
                    break;
            }

            mAxis = axis;
        }

        public Bitmap Bitmap
        {
            get
            {
                return mBitmap;
            }
        }

        public Rectangle SourceRectangle
        {
            get { return mSourceRectangle; }
        }

        public Vector2D Axis
        {
            get { return mAxis; }
        }

        /// <summary>
        /// This and Height report the source rectangle's size, which is smaller than the bitmap's
        /// when only a region is used.
        /// </summary>
        public int Width
        {
            get { return mSourceRectangle.Width; }
        }

        public int Height
        {
            get { return mSourceRectangle.Height; }
        }

        /// <summary>
        /// Keeps the current source rectangle and axis, and does not check them against the new
        /// bitmap's size.
        /// </summary>
        internal void ChangeBitmap(Bitmap aNewBitmap)
        {
            mBitmap = aNewBitmap;
        }
        
        /// <summary>
        /// Works only after a bitmap has been set. After Dispose, the surface receives a null
        /// bitmap.
        /// </summary>
        public void Draw(IDrawableSurface aSurface, Transformation t)
        {
            aSurface.Draw(this.Bitmap, SourceRectangle, t, Axis);
        }

        public void Dispose()
        {
            mBitmap = null;
        }
    }
}
