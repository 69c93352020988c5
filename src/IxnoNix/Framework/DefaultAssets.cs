/*
 * Builds and holds a few shared built-in assets: a 1×1 white bitmap, a 3×5 two-tone bitmap, and a
 * center-axis Image over each of them. Initialize sets up Bitmaps first and then Images, because
 * the images wrap Bitmaps.Pixel and Bitmaps.S. Until Initialize runs, every property returns null,
 * and Dispose returns them to null.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public static class DefaultAssets
    {
        internal static void Initialize(ICoreEngine core)
        {
            // This must come first, since Images.Initialize reads Bitmaps.Pixel and Bitmaps.S.
            Bitmaps.Initialize(core.DisplayEngine);
            Images.Initialize();
        }

        internal static void Dispose()
        {
            // The bitmaps are released before the images. Image.Dispose only drops its reference,
            // so the images never touch the disposed bitmaps.
            Bitmaps.Dispose();
            Images.Dispose();
        }

        public static class Bitmaps
        {
            private static Bitmap pixel;
            private static Bitmap s;

            public static Bitmap Pixel { get { return pixel; } }
            public static Bitmap S { get { return s; } }

            internal static void Initialize(IDisplayEngine d)
            {
                pixel = Bitmap.Create(1, 1);
                pixel.SetPixel(new Coord2D(0, 0), Color.White);

                // Rows 0, 2 and 4 span all three columns. Row 1 sets only column 0 and row 3 only
                // column 2. The top two rows are white and the rest light gray.
                s = Bitmap.Create(3, 5);

                s.SetPixel(new Coord2D(0, 0), Palette.WHITE);
                s.SetPixel(new Coord2D(1, 0), Palette.WHITE);
                s.SetPixel(new Coord2D(2, 0), Palette.WHITE);

                s.SetPixel(new Coord2D(0, 1), Palette.WHITE);

                s.SetPixel(new Coord2D(0, 2), Palette.LIGHT_GRAY);
                s.SetPixel(new Coord2D(1, 2), Palette.LIGHT_GRAY);
                s.SetPixel(new Coord2D(2, 2), Palette.LIGHT_GRAY);

                s.SetPixel(new Coord2D(2, 3), Palette.LIGHT_GRAY);

                s.SetPixel(new Coord2D(2, 4), Palette.LIGHT_GRAY);
                s.SetPixel(new Coord2D(1, 4), Palette.LIGHT_GRAY);
                s.SetPixel(new Coord2D(0, 4), Palette.LIGHT_GRAY);
            }

            internal static void Dispose()
            {
                pixel.Dispose();
                pixel = null;
                s.Dispose();
                s = null;
            }
        }

        public static class Images
        {
            private static Image pixel;
            private static Image s;

            public static Image Pixel
            {
                get { return pixel; }
            }
            public static Image S
            {
                get { return s; }
            }

            internal static void Initialize()
            {
                // With the CENTER anchor, Image.Initialize uses integer division, so the 1×1 pixel
                // gets axis (0,0) and the 3×5 bitmap gets axis (1,2).
                pixel = new Image(Bitmaps.Pixel, AXIS_SPECIFICS.CENTER);
                s = new Image(Bitmaps.S, AXIS_SPECIFICS.CENTER);
            }

            internal static void Dispose()
            {
                pixel.Dispose();
                pixel = null;
                s.Dispose();
                s = null;
            }
        }
    }
}
