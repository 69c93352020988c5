/*
 * Graphics factory contract: exposes the main surface, creates surfaces, bitmaps from a size, file
 * or stream, and shaders from a file, and reports shader availability.
 */
using System.IO;

namespace IxnoNix.Framework
{
    public interface IDisplayEngine
    {
        IDrawableSurface MainSurface { get; }

        IDrawableSurface CreateSurface(int aWidth, int aHeight);

        IBitmap CreateBitmap(int aWidth, int aHeight);
        IBitmap CreateBitmap(string aFile);
        IBitmap CreateBitmap(Stream aStream);

        bool IsShaderAvailable();
        IShader CreateShader(string aFile);
    }
}
