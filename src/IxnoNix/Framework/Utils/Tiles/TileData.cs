/*
 * Holds one tile's data: a string property map, which the animated tile controls scan for an
 * "animated" key, an image reference, and a visibility flag that starts true.
 */
using System.Collections.Generic;
namespace IxnoNix.Framework.Utils.Tiles
{
    /// <summary>
    /// Class that holds and object's information.
    /// </summary>
    public class TileData 
    {
        private Dictionary<string, string> mProperties = new Dictionary<string, string> ();
        /// <summary>
        /// No setter, so callers fill this same dictionary instead of replacing it.
        /// </summary>
        public Dictionary<string, string> Properties {
            get {
                return mProperties;
            }
        }
        
        private Image mImage;
        public Image Image {
            get {
                return mImage;
            }
            set {
                mImage = value;
            }
        }
        public bool Visible {
            get;
            set;
        }
        

        public TileData ()
        {
            Visible = true;
        }
    }
}
