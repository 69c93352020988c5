/*
 * Disposable pixel image contract: size, per-pixel get and set, bulk byte-array access to all
 * pixels or a zone, saving to a file, and GetBaseBitmap returning another IBitmap.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public interface IBitmap : IDisposable
    {
        int Width { get; }
        int Height { get; }
        Rectangle FullRect { get; }

        Color GetPixel(Coord2D aPos);
        void SetPixel(Coord2D aPos, Color aColor);

        void SetPixels(byte[] aPixels);
        void SetPixels(byte[] aPixels, Rectangle aZone);
        byte[] GetPixels();

        void Save(string aFileName);

        IBitmap GetBaseBitmap();
    }
}
