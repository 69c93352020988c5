using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Animation
{
    public struct ComboImageLibraryColorAlpha
    {
        public ImageLibrary imageLibrary;
        public Color color;
        public float alpha;

        public ComboImageLibraryColorAlpha(ImageLibrary aImageLibrary, Color aColor, float aAlpha)
        {
            imageLibrary = aImageLibrary;
            color = aColor;
            alpha = aAlpha;
        }
    }
}
