/*
 * Supplies the OpenTK display engine: it owns the main drawing surface, creates further
 * frame-buffer surfaces, and turns a blank size, a plain or gzip file, a stream or a GDI+ bitmap
 * into an OTKTexture. Every bitmap path ends in OTKTexture.CreateFromBitmap, and when this class
 * built the temporary GDI+ bitmap it disposes it right after. Either CreateMain or Initialize must
 * run before Dispose.
 */
using System;
using IxnoNix;
using IxnoNix.Core;
using IxnoNix.Framework;
using OpenTK.Graphics.OpenGL;
using OpenTK_Implementation.otkTypes;
using System.IO;

namespace OpenTK_Implementation
{
    public class OTKDisplayEngine : IDisplayEngine
    {
        private IDrawableSurface mMainSurface;

        public IDrawableSurface MainSurface
        {
            get { return mMainSurface; }
        }

        /// <summary>
        /// Builds the main surface as a back-buffer object, not a new frame buffer, and replaces
        /// whatever Initialize stored.
        /// </summary>
        internal void CreateMain(int aWidth, int aHeight)
        {
            mMainSurface = OTKFrameBuffer.CreateBackBufferObject(aWidth,aHeight);
        }

        public IDrawableSurface CreateSurface(int aWidth, int aHeight)
        {
            return OTKFrameBuffer.CreateNew(aWidth, aHeight);
        }

        public IBitmap CreateBitmap(int aWidth, int aHeight)
        {
            // first create bitmap filled with white since we 
            // cant muck with directly manipulating texture
            var bitmap = new System.Drawing.Bitmap(aWidth, aHeight);
            // Fills every pixel white one call at a time, so a 256 by 256 bitmap costs 65,536
            // SetPixel calls.
            int x,y;
            for (x = 0; x < aWidth; x++)
            {
                for (y = 0; y < aHeight; y++)
                {
                    bitmap.SetPixel(x, y, System.Drawing.Color.White);
                }
            }
            var retTexture = OTKTexture.CreateFromBitmap(bitmap);
            bitmap.Dispose();

            return retTexture;
        }

        public IBitmap CreateBitmap(string aFile)
        {
            // Replaces the name with the path PathIndexer returns; both the compression check and
            // the open use that resolved path.
            aFile = PathIndexer.GetPath(aFile, true);

            System.Drawing.Bitmap bitmap;
            if (PathIndexer.IsCompressed(aFile))
            {
                using (var compressedStream = File.OpenRead(aFile))
                {
                    using (var uncompressedStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        var memoryStream = new MemoryStream();
                        uncompressedStream.CopyTo(memoryStream);
                        // Rewinds after the copy; without this the Bitmap constructor would start
                        // reading at the end of the data.
                        memoryStream.Position = 0;
                        bitmap = new System.Drawing.Bitmap(memoryStream);
                    }
                }
            }
            else
            {
                bitmap = new System.Drawing.Bitmap(aFile);
            }

            var retTexture = OTKTexture.CreateFromBitmap(bitmap);
            bitmap.Dispose();

            return retTexture;
        }

        public bool IsShaderAvailable()
        {
            // Reports no shader support, whatever CreateShader below does.
            return false;
        }

        public IShader CreateShader(string aFile)
        {
            aFile = PathIndexer.GetPath(aFile, true);
            // Always loads the file with the fragment shader type.
            return OTKShader.FromFile(aFile, ShaderType.FragmentShader);
        }

        public IBitmap CreateBitmap(Stream aStream)
        {
            // Reads from the stream's current position; the stream is not closed here and stays
            // with the caller.
            var bm = new System.Drawing.Bitmap(aStream);
            var tex = OTKTexture.CreateFromBitmap(bm);
            bm.Dispose();
            return tex;
        }

        public IBitmap CreateBitmap(System.Drawing.Bitmap aBitmap)
        {
            // The caller's bitmap is not disposed here and remains the caller's to release.
            return OTKTexture.CreateFromBitmap(aBitmap);
        }

        internal void Initialize(int aWidth, int aHeight)
        {
            //create back buffer
            Console.WriteLine("Creating Main Surface...");
            mMainSurface = CreateSurface(aWidth, aHeight);
            Console.WriteLine("Main Surface created!");
        }

        internal void Dispose()
        {
            // Throws while the field is still null, that is, if neither CreateMain nor Initialize
            // has run.
            mMainSurface.Dispose();
        }
    }
}
