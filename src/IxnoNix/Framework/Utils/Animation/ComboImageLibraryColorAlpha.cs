/*
 * Struct that bundles an image library, a color and an alpha value.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Animation
{
    public struct ComboImageLibraryColorAlpha
    {
        public ImageLibrary imageLibrary;
        public Color color;
        public float alpha;
    }
}
