/*
 * Holds an OpenGL 2D texture together with a System.Drawing clone of the bitmap it was uploaded
 * from. CreateFromBitmap uploads 32-bit ARGB pixels with clamp wrapping and nearest filtering.
 * GetPixel reads only the CPU clone, while SetPixel writes both the clone and one texel. GetPixels
 * reads the image back through the framebuffer id that OTKFrameBuffer.CreateNew assigns, and Save
 * writes that data to a PNG file.
 */
using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using System.Runtime.InteropServices;
using IxnoNix.Core;
using IxnoNix.Framework;
using System.Drawing.Imaging;
using Color = IxnoNix.Core.Color;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = IxnoNix.Core.Rectangle;

namespace OpenTK_Implementation.otkTypes {
    public class OTKTexture : IBitmap
    {
        //Lleva valores validos al crear el mapa de bits.
        private int mTextureId = -1;
        /// <summary>
        /// CPU copy that GetPixel reads and SetPixel writes; it is disposed together with the
        /// texture.
        /// </summary>
        private Bitmap mOriginal;

        //Lleva valores validos al crear la superficie y usar el bitmap en una superficie.
        internal int mFrameBufferId = -1;

        private Rectangle mFullRect;

        public TextureAddressingMode mTextureAddressingMode = TextureAddressingMode.CLAMP;
        private bool mSmoothing = false;

        public static OTKTexture CreateFromBitmap(Bitmap aBitmap)
        {
            int tex_id = -1;
            GL.GenTextures(1, out tex_id);

            // LockBits converts to Format32bppArgb when needed; in memory each pixel is stored as
            // bytes B, G, R, A, which is why the upload states Bgra.
            System.Drawing.Imaging.BitmapData data = aBitmap.LockBits(
                    new System.Drawing.Rectangle(0, 0, aBitmap.Width, aBitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            GL.BindTexture(TextureTarget.Texture2D, tex_id);

            //With alpha must always be PixelInternalFormat.Rgba, for RGB "Rgb"
            GL.TexImage2D(TextureTarget.Texture2D, 0,
                            OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba, data.Width,
                            data.Height, 0,
                            OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

            int texture_wrap = GLHelper.GetTextureWrapMode(IxnoNix.Framework.TextureAddressingMode.CLAMP);
            GL.TexParameter(TextureTarget.Texture2D,
                            TextureParameterName.TextureWrapS, (int)texture_wrap);
            GL.TexParameter(TextureTarget.Texture2D,
                            TextureParameterName.TextureWrapT, (int)texture_wrap);

            // Unlocking comes after TexImage2D because GL copies the pixels during that call, and
            // Scan0 is invalid once unlocked.
            aBitmap.UnlockBits(data);

            //Set fitering type.
            GL.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);

            OTKTexture obj = new OTKTexture();
            obj.mTextureId = tex_id;
            // Cloning lets the caller dispose its own bitmap, as OTKFrameBuffer.CreateNew does.
            obj.mOriginal = (Bitmap)aBitmap.Clone();
            obj.mFullRect = new Rectangle(0, 0, aBitmap.Width, aBitmap.Height);

            return obj;
        }

        public int Id
        {
            get { return mTextureId; }
        }

        public bool Smoothing
        {
            get { return mSmoothing; }
            set { mSmoothing = value; }
        }

        public int Width
        {
            get { return mFullRect.Width; }
        }
        public int Height
        {
            get { return mFullRect.Height; }
        }

        public Color GetPixel(Coord2D aPos)
        {
            // Reads the CPU clone, so pixels rendered into the texture through a framebuffer do
            // not show up here.
            System.Drawing.Color c = mOriginal.GetPixel(aPos.X, aPos.Y);
            return new Color(c.R, c.G, c.B, c.A);
        }

        public void SetPixel(Coord2D aPos, Color aColor)
        {
            mOriginal.SetPixel(aPos.X, aPos.Y, System.Drawing.Color.FromArgb(aColor.A, aColor.R, aColor.G, aColor.B));
            // Byte order B, G, R, A matches the Bgra format used at upload; a 1x1 TexSubImage2D
            // updates just this texel and leaves the texture bound.
            byte[] pixel = new byte[] { (byte)aColor.B, (byte)aColor.G, (byte)aColor.R, (byte)aColor.A };
            GL.BindTexture(TextureTarget.Texture2D, mTextureId);
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, aPos.X, aPos.Y, 1, 1,
                            OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, pixel);
        }

        public void SetPixels(byte[] aPixels) {
            
        }

        public void SetPixels(byte[] aPixels, Rectangle aZone) {
            
        }

        public byte[] GetPixels()
        {
            // Read-back needs a framebuffer, so textures not attached to one throw.
            if(mFrameBufferId == -1)
            {
                throw new NotImplementedException("Por ahora solo funciona con las superficies.");
            }

            // Four bytes per pixel: a 256x128 surface needs 131072 bytes.
            byte[] pixels = new byte[Width * Height * 4];
            // Leaves this framebuffer bound for reading; GL.ReadPixels starts at the bottom-left
            // corner.
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, mFrameBufferId);
            GL.ReadPixels(0, 0, (int)Width, (int)Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
            return pixels;
        }

        public Rectangle FullRect
        {
            get { return mFullRect; }
        }
        public void Save(string aFileName)
        {
            byte[] pixels = GetPixels();

            byte[] new_pixels = new byte[pixels.Length];
            uint a = 0;
            uint b = 0;
            byte B, G, R, A;
            while(a < pixels.Length)
            {
                B = pixels[a++];
                G = pixels[a++];
                R = pixels[a++];
                A = pixels[a++];

                new_pixels[b++] = B;
                new_pixels[b++] = G;
                new_pixels[b++] = R;
                new_pixels[b++] = A;
            }

            Bitmap bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // One Marshal.Copy fills the whole image because a 32-bit bitmap's stride equals width
            // times 4.
            System.Runtime.InteropServices.Marshal.Copy(new_pixels, 0, data.Scan0, new_pixels.Length);
            bitmap.UnlockBits(data);

            bitmap.Save(aFileName, System.Drawing.Imaging.ImageFormat.Png);
        }

        public IBitmap GetBaseBitmap()
        {
            return this;
        }

        public void Dispose()
        {
            // Resetting the id to -1 makes a second Dispose do nothing.
            if(mTextureId != -1)
            {
                GL.DeleteTexture(mTextureId);
                mTextureId = -1;
                mOriginal.Dispose();
            }
        }
    }
}
