/*
 * Holds named Images, loaded either from an XML atlas description or by slicing one bitmap into
 * equal frames. The constructors only store a Desc. OnLoad reads the XML or cuts the strip, keeps
 * every Bitmap it creates in mCreatedBitmaps for disposal, and fills the name-to-Image dictionary.
 * When an open IndexSource was given, the loaded names are registered with it; once the source
 * closes, an index-ordered image array is built for GetIndexedImage.
 */
using IxnoNix.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace IxnoNix.Framework.Utils
{
    public class ImageLibrary : Asset
    {
        private class Desc
        {
            public enum MODE
            {
                FROM_FILE,
                FROM_STRIP
            }

            public readonly MODE mode;
            public readonly string path;
            public readonly string name;
            public readonly Vector2D axis = Vector2D.Zero;
            public readonly bool horizontal;
            public readonly string[] names;
            public IndexSource indexSource;
            public Desc(string aPath, string aName, IndexSource aIndexSource = null)
            {
                mode = MODE.FROM_FILE;
                // When aPath is empty, path stays null. String concatenation treats null as empty,
                // so the XML and its sheets are then looked up by name alone.
                if (aPath != "") path = aPath + "/";
                name = aName;
                horizontal = false;
                indexSource = aIndexSource;
            }
            /// <summary>
            /// Strip mode: path is the image file itself, and names gives one name per frame, in
            /// order along the strip.
            /// </summary>
            public Desc(string aImagePath, float aAxisX, float aAxisY, bool aHorizontal, string[] aNames)
            {
                mode = MODE.FROM_STRIP;
                path = aImagePath;
                axis.Set(aAxisX, aAxisY);
                horizontal = aHorizontal;
                names = aNames;
            }
        }

        /// <summary>
        /// Every Bitmap created during load, keyed by file path, with the empty key for the strip
        /// bitmap. Shared atlas sheets are created once, and each is disposed once in OnDispose.
        /// </summary>
        private Dictionary<string, Bitmap> mCreatedBitmaps = new Dictionary<string, Bitmap>();
        private Dictionary<string, Image> mImages = new Dictionary<string, Image>();
        /// <summary>
        /// Filled only when the IndexSource closes; null until then.
        /// </summary>
        private Image[] mIndexedImages;
        private IndexSource mIndexSource;
        private Desc mDesc;

        #region INITIALIZERS
        public ImageLibrary(string aPath, string aName, IndexSource aIndexSource = null)
        {
            Init(new Desc(aPath, aName, aIndexSource));
        }
        public ImageLibrary(string aImagePath, float aAxisX, float aAxisY, bool aHorizontal, params string[] aNames)
        {
            Init(new Desc(aImagePath, aAxisX, aAxisY, aHorizontal, aNames));
        }

        private void Init(Desc aDesc)
        {
            mDesc = aDesc;
            if (mDesc.mode == Desc.MODE.FROM_FILE)
            {
                Info = "Created by descriptor with path:\"" + mDesc.path + "\" and name:\"" + mDesc.name + "\".";
            }
            else if (mDesc.mode == Desc.MODE.FROM_STRIP)
            {
                Info = "Created from \"" + mDesc.path + "\" " + (mDesc.horizontal ? "horizontal" : "vertical") + " strip, with axis " + mDesc.axis;
                Info += "\nUsed names(" + mDesc.names.Count() + "): ";
                foreach (var item in mDesc.names)
                {
                    Info += "\"" + item + "\" ";
                }
            }
            mIndexSource = mDesc.indexSource;
        }
        #endregion

        #region RETURNING
        /// <summary>
        /// An empty name returns null. Any other name not in the library throws
        /// KeyNotFoundException from the dictionary indexer, so TryGetImage suits names that may be
        /// absent.
        /// </summary>
        public Image GetImage(string aImageName)
        {
            if (aImageName == "") return null;
            return mImages[aImageName];
        }
        /// <summary>
        /// Valid only after the IndexSource has closed and built mIndexedImages. Negative indices
        /// return null.
        /// </summary>
        public Image GetIndexedImage(int aIndex)
        {
            if (aIndex < 0) return null;
            return mIndexedImages[aIndex];
        }
        public bool TryGetImage(string aImageName, out Image aImg)
        {
            aImg = null;
            return mImages.TryGetValue(aImageName, out aImg);
        }
        #endregion

        #region FROM_LIST
        /// <summary>
        /// ElementAt walks the dictionary on every call, so the index follows its enumeration order
        /// and the cost grows with the index.
        /// </summary>
        public KeyValuePair<string, Image> GetElementAt(int aIndex)
        {
            return mImages.ElementAt(aIndex);
        }
        public int Count { get { return mImages.Count; } }
        public bool Contains(string aImageName) { return mImages.ContainsKey(aImageName); }
        /// <summary>
        /// Returns name of image and the image itself.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, Image>> GetImages()
        {
            foreach (var item in mImages)
            {
                yield return item;
            }
        }
        #endregion

        #region LOAD/DISPOSE
        protected override void OnLoad()
        {
            if (mDesc.mode == Desc.MODE.FROM_FILE)
            {
                var aPath = PathIndexer.GetPath(mDesc.path + mDesc.name + ".xml", true);
                var aXml = PathIndexer.GetXml(aPath);
                ReadFromXml(aXml);
            }
            else
            {
                Coord2D aSize = Coord2D.Zero;
                Coord2D aPos = Coord2D.Zero;
                Coord2D aOffsetPos = Coord2D.Zero;
                
                var aBitmap = Bitmap.Create(mDesc.path);
                // Registered so that OnDispose releases it. The empty key cannot clash with atlas
                // keys, which always end in .png.
                mCreatedBitmaps.Add("", aBitmap);
                if (mDesc.horizontal)
                {
                    // Frames are the bitmap size divided by the name count in integer arithmetic.
                    // A 100-pixel-wide horizontal strip with 3 names gives 33-pixel frames at x =
                    // 0, 33 and 66, leaving the last pixel column unused.
                    aSize.X = aBitmap.Width / mDesc.names.Count();
                    aSize.Y = aBitmap.Height;
                    aOffsetPos.X = aSize.X;
                }
                else
                {
                    aSize.X = aBitmap.Width;
                    aSize.Y = aBitmap.Height / mDesc.names.Count();
                    aOffsetPos.Y = aSize.Y;
                }
                for (int i = 0; i < mDesc.names.Count(); i++)
                {
                    mImages.Add(mDesc.names[i], new Image(aBitmap, mDesc.axis.X, mDesc.axis.Y, new Rectangle(aPos.X, aPos.Y, aSize.X, aSize.Y)));
                    aPos += aOffsetPos;
                }
            }
            // Names are registered only while the source is still open. A source that has already
            // closed leaves mIndexedImages null.
            if (mIndexSource != null && !mIndexSource.IsClosed)
            {
                foreach (var imgPair in mImages)
                {
                    mIndexSource.AddName(imgPair.Key);
                }
                mIndexSource.AddCloseAction(OnIndexSourceClose);
            }
        }
        private void OnIndexSourceClose(IndexSource aSource)
        {
            mIndexedImages = aSource.GetIndexedValuesFrom(mImages);
        }

        protected override void OnDispose()
        {
            foreach (var aImage in mImages)
            {
                aImage.Value.Dispose();
            }
            mImages.Clear();

            foreach (var aBitmap in mCreatedBitmaps)
            {
                aBitmap.Value.Dispose();
            }
            mCreatedBitmaps.Clear();
        }
        #endregion

        #region INIT_FROM_XML
        /// <summary>
        /// Each child of the first "data" element describes one image. sourceImage names a PNG
        /// under path, axis is "x,y", sourceRect is "x,y,width,height", and keyName is the lookup
        /// name. A repeated keyName makes Dictionary.Add throw.
        /// </summary>
        private void ReadFromXml(XmlDocument aXml)
        {
            XmlNode aDataNode = aXml.GetElementsByTagName("data")[0];
            foreach (XmlNode aNode in aDataNode)
            {
                string aBitmapName = mDesc.path + aNode.Attributes["sourceImage"].Value + ".png";
                Bitmap aMap;
                // Sheets are cached by full file name, so entries sharing a sheet reuse one
                // Bitmap.
                if (!mCreatedBitmaps.ContainsKey(aBitmapName))
                {
                    aMap = Bitmap.Create(aBitmapName);
                    mCreatedBitmaps.Add(aBitmapName, aMap);
                }
                else
                {
                    aMap = mCreatedBitmaps[aBitmapName];
                }
                string[] aAxisSplit = aNode.Attributes["axis"].Value.Split(',');
                string[] aRectSplit = aNode.Attributes["sourceRect"].Value.Split(',');
                Image aImage = new Image();
                // The axis floats are parsed with the invariant culture, so a dot decimal
                // separator always works; the rectangle ints use the current culture.
                aImage.Initialize(aMap, float.Parse(aAxisSplit[0], CultureInfo.InvariantCulture), float.Parse(aAxisSplit[1], CultureInfo.InvariantCulture), 
                    new Rectangle(int.Parse(aRectSplit[0]), int.Parse(aRectSplit[1]), int.Parse(aRectSplit[2]), int.Parse(aRectSplit[3])));
                mImages.Add(aNode.Attributes["keyName"].Value, aImage);
            }
        }
        #endregion

    }
}
