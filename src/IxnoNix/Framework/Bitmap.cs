/*
 * Wraps a display-engine bitmap as an Asset that can be created lazily. Each constructor records
 * either a file path or a size, along with an Info string. Loading then asks App.Display to build
 * the underlying IBitmap from whichever was recorded, and disposal releases it. Every size, pixel
 * and save member forwards to that wrapped bitmap, so none of them work before loading or after
 * disposal. The static Create factories construct and load in one step.
 */
using System.IO;

using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public class Bitmap : Asset, IBitmap
    {
        private IBitmap mBitmap;
        private int mCreatedWidth;
        private int mCreatedHeight;
        private Stream mStream;
        private string mPath = "";
        /// <summary>
        /// Chooses which App.Display.CreateBitmap overload OnLoad calls. It is fixed by the
        /// constructor that ran.
        /// </summary>
        private CREATION_MODE mCreationMode;

        public Bitmap(int aWidth, int aHeight)
        {
            mCreatedWidth = aWidth;
            mCreatedHeight = aHeight;
            // For example, a 3×5 bitmap records "Created: 3x5".
            Info = "Created: " + mCreatedWidth + "x" + mCreatedHeight;
            mCreationMode = CREATION_MODE.SIZE;
        }

        public Bitmap(string aFilePath)
        {
            mPath = aFilePath;
            Info = "CreatedFromFile: " + mPath;
            mCreationMode = CREATION_MODE.PATH;
        }

        /// <summary>
        /// The wrapped bitmap stays null until this runs, so calling Width, GetPixel and similar
        /// members earlier dereferences null.
        /// </summary>
        protected override void OnLoad()
        {
            switch (mCreationMode)
            {
                case CREATION_MODE.PATH:
                    mBitmap = App.Display.CreateBitmap(mPath);
                    break;
                case CREATION_MODE.SIZE:
                    mBitmap = App.Display.CreateBitmap(mCreatedWidth, mCreatedHeight);
                    break;
            }
        }

        /// <summary>
        /// Nulling the reference after disposal means later member access fails with a
        /// NullReferenceException rather than touching a released bitmap.
        /// </summary>
        protected override void OnDispose()
        {
            mBitmap.Dispose();
            mBitmap = null;
        }

        public int Width { get { return mBitmap.Width; } }
        public int Height { get { return mBitmap.Height; } }

        public Color GetPixel(Coord2D aPos)
        {
            return mBitmap.GetPixel(aPos);
        }

        public void SetPixel(Coord2D aPos, Color aColor)
        {
            mBitmap.SetPixel(aPos, aColor);
        }

        public Rectangle FullRect { get { return mBitmap.FullRect; } }

        public void Save(string aFileName)
        {
            mBitmap.Save(aFileName);
        }

        /// <summary>
        /// Returns the wrapped bitmap's own base bitmap, not this wrapper.
        /// </summary>
        public IBitmap GetBaseBitmap()
        {
            return mBitmap.GetBaseBitmap();
        }

        /// <summary>
        /// Builds and loads at once, so the result is ready for pixel access immediately.
        /// </summary>
        public static Bitmap Create(string aPath)
        {
            Bitmap b = new Bitmap(aPath);
            b.Load();
            return b;
        }

        public static Bitmap Create(int aWidth, int aHeight)
        {
            Bitmap b = new Bitmap(aWidth, aHeight);
            b.Load();
            return b;
        }

        /// <summary>
        /// The byte layout is whatever the wrapped display bitmap expects. This wrapper passes the
        /// array through unchanged.
        /// </summary>
        public void SetPixels(byte[] aPixels)
        {
            mBitmap.SetPixels(aPixels);
        }
        public void SetPixels(byte[] aPixels, Rectangle aZone)
        {
            mBitmap.SetPixels(aPixels, aZone);
        }

        public byte[] GetPixels()
        {
            return mBitmap.GetPixels();
        }

        private enum CREATION_MODE { PATH, SIZE }
    }
}
