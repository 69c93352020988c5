/*
 * Wraps an OpenGL framebuffer as a drawable surface: either an offscreen framebuffer whose colour
 * attachment is an OTKTexture, or the window's default framebuffer (id 0). CreateNew uploads a
 * blank bitmap as a texture, generates a framebuffer, attaches the texture and unbinds again,
 * while CreateBackBufferObject only records a size. Every draw call first applies any pending
 * scissor rectangle through RefreshClipRect, then hands the surface, texture, smoothing, blend
 * mode and shader to GLHelper.Prepare before sending immediate-mode vertices. Clip changes are
 * deferred through mClipRectMustChange, which ClipRect, SetSize and Clear set and RefreshClipRect
 * clears.
 */
using System;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.Diagnostics;
using IxnoNix.Core;
using IxnoNix.Framework;

namespace OpenTK_Implementation.otkTypes {
    public class OTKFrameBuffer : IDrawableSurface
    {
        /// <summary>
        /// Stays -1 until CreateNew stores a generated id; back-buffer objects use 0, the default
        /// framebuffer.
        /// </summary>
        private int mFrameBufferId = -1;
        /// <summary>
        /// Colour attachment of an offscreen surface; stays null for a back buffer, so GetBitmap
        /// then returns null and Dispose skips it.
        /// </summary>
        private OTKTexture mTexture;
        private int mWidth, mHeight;
        private bool mIsBackBuffer;

        private Rectangle mFullRect;
        private Rectangle mClipRect;
        /// <summary>
        /// True while mClipRect may differ from the scissor box last sent to GL; RefreshClipRect
        /// sends it and resets the flag.
        /// </summary>
        internal bool mClipRectMustChange;

        /// <summary>
        /// Composed by ApplyMatrixTransformation and saved and restored through GetMatrix and
        /// SetMatrix.
        /// </summary>
        public Matrix4d mMatrix = Matrix4d.Identity;
        private Matrix4d mTranslationMatrix = Matrix4d.Identity;
        private Matrix4d mRotationMatrix = Matrix4d.Identity;
        private Matrix4d mScaleMatrix = Matrix4d.Identity;
        private Matrix4d mAxisMatrix = Matrix4d.Identity;

        private Color mColor = Color.White;
        private BLEND_MODE mBlendMode;
        private bool mSmoothing;
        private IShader mShader;

        private int mLastDrawCount;

        public static OTKFrameBuffer CreateNew(int aWidth, int aHeight)
        {
            // Create first whole transparent bitmap:
            Console.WriteLine("Creating First Pixel Bitmap...");
            // The bitmap only supplies size and format for the texture; it can be disposed right
            // after upload because CreateFromBitmap keeps its own clone.
            System.Drawing.Bitmap new_bitmap = new System.Drawing.Bitmap(aWidth, aHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Console.WriteLine("First Pixel Bitmap created!");

            // Create a texture from that bitmap
            Console.WriteLine("Creating First Single Texture...");
            OTKTexture texture = OTKTexture.CreateFromBitmap(new_bitmap);

            Console.WriteLine("First Single Texture Created!");

            Console.WriteLine("Disposing Bitmap...");
            new_bitmap.Dispose();
            Console.WriteLine("Done!");

            //Generate and bind a new framebuffer
            int fbo_id = -1;
            Console.Write("GL Gen Frame Buffers...");
            GL.GenFramebuffers(1, out fbo_id);
            Console.WriteLine("Done!");

            Console.Write("GL Bind Frame Buffer...");
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo_id);
            Console.WriteLine("Done!");

            Console.Write("GL Frame Buffer Texture 2D...");
            // Attaches mip level 0 of the texture as colour attachment 0, so anything rendered
            // while this framebuffer is bound lands in the texture.
            GL.Ext.FramebufferTexture2D(FramebufferTarget.Framebuffer,
                                    FramebufferAttachment.ColorAttachment0,
                                    TextureTarget.Texture2D, texture.Id, 0);
            Console.WriteLine("Done!");

            Console.Write("GL Checking FBO Status...");
            // Must run while the new framebuffer is still bound, because the status query reads
            // the currently bound framebuffer.
            CheckFboStatus();
            Console.WriteLine("Done!");

            Console.Write("GL Bind Frame Buffer...");
            // Binds 0, the default framebuffer, so creation leaves the window's framebuffer bound.
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            Console.WriteLine("Done!");

            OTKFrameBuffer frame_buffer = new OTKFrameBuffer();
            frame_buffer.mWidth = aWidth;
            frame_buffer.mHeight = aHeight;
            frame_buffer.mFullRect = new Rectangle(0, 0, aWidth, aHeight);
            frame_buffer.mFrameBufferId = fbo_id;
            frame_buffer.mTexture = texture;
            // Gives the texture the framebuffer id that OTKTexture.GetPixels needs to read pixels
            // back.
            texture.mFrameBufferId = fbo_id;
            frame_buffer.mClipRect = frame_buffer.mFullRect;

            return frame_buffer;

        }

        /// <summary>
        /// Makes no GL calls; id 0 names the default framebuffer, and Dispose never deletes it
        /// because mIsBackBuffer is set.
        /// </summary>
        public static OTKFrameBuffer CreateBackBufferObject(int aWidth, int aHeight)
        {
            OTKFrameBuffer frame_buffer = new OTKFrameBuffer();
            frame_buffer.mFrameBufferId = 0;
            frame_buffer.mWidth = aWidth;
            frame_buffer.mHeight = aHeight;
            frame_buffer.mFullRect = new Rectangle(0, 0, aWidth, aHeight);
            frame_buffer.mClipRect = frame_buffer.mFullRect;
            frame_buffer.mIsBackBuffer = true;

            return frame_buffer;
        }

        public int Id
        {
            get { return mFrameBufferId; }
        }

        public bool IsBackBuffer
        {
            get { return mIsBackBuffer; }
        }

        public int Width
        {
            get { return mWidth; }
        }
        public int Height
        {
            get { return mHeight; }
        }

        /// <summary>
        /// Only updates bookkeeping, not the attached texture; the clip resets to the full area and
        /// is re-sent on the next draw.
        /// </summary>
        internal void SetSize(int aWidth, int aHeight)
        {
            mWidth = aWidth;
            mHeight = aHeight;
            mFullRect = new Rectangle(0, 0, aWidth, aHeight);
            mClipRect = mFullRect;
            mClipRectMustChange = true;
        }

        public void Clear(Color aColor)
        {
            ColorF c = aColor.ToColorF();

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mFrameBufferId);

            // Refresh clip rect.
            mClipRectMustChange = true;
            RefreshClipRect();

            GL.ClearColor(c.R, c.G, c.B, c.A);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            // Rebinds whatever framebuffer GLHelper last recorded instead of 0, so clearing one
            // surface does not disturb the current target.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, GLHelper.mLastFrameBufferId);
        }

        public void ResetMatrix()
        {
            mMatrix = Matrix4d.Identity;
        }

        public object GetMatrix()
        {
            return new Matrix4d(mMatrix.Row0, mMatrix.Row1, mMatrix.Row2, mMatrix.Row3);
        }
        /// <summary>
        /// The unboxing cast throws InvalidCastException unless the object is a boxed Matrix4d,
        /// such as one returned by GetMatrix.
        /// </summary>
        public void SetMatrix(object aMatrixObj)
        {
            Matrix4d m = (Matrix4d)aMatrixObj;

            mMatrix = m;
        }
        /// <summary>
        /// OpenTK multiplies row vectors on the left, so this product rotates, then scales, then
        /// translates; multiplying it in front of mMatrix makes it act before the existing
        /// transform. Example: rotation 0, scale 2, X 10 maps (1,0) to (2,0), then to (12,0),
        /// before mMatrix is applied.
        /// </summary>
        public void ApplyMatrixTransformation(Transformation aTransformation)
        {
            Matrix4d new_matrix = Matrix4d.Identity;

            float x = aTransformation.X;
            float y = aTransformation.Y;

            new_matrix *= Matrix4d.CreateRotationZ(aTransformation.Rotation);
            new_matrix *= Matrix4d.Scale(aTransformation.ScaleX, aTransformation.ScaleY, 1.0);
            new_matrix *= Matrix4d.CreateTranslation(x, y, 0.0);

            mMatrix = new_matrix * mMatrix;
        }


        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }
        public BLEND_MODE BlendMode
        {
            get { return mBlendMode; }
            set { mBlendMode = value; }
        }
        public bool Smoothing
        {
            get { return mSmoothing; }
            set { mSmoothing = value; }
        }
        public IShader Shader
        {
            get { return mShader; }
            set { mShader = value; }
        }

        /// <summary>
        /// Texture coordinates are the source rectangle divided by the bitmap size: for a 64-wide
        /// bitmap with Left 16 and Right 48, x1 is 0.25 and x2 is 0.75. With a null bitmap all
        /// coordinates are 0 and a quad of the source rectangle's size is drawn without a texture.
        /// </summary>
        public void Draw(IBitmap aBitmap, Rectangle aSourceRect,
            Transformation aTransformation, Vector2D aAxis)
        {
        	RefreshClipRect();

              float x = aTransformation.X;
              float y = aTransformation.Y;

              OTKTexture texture;
              float x1, x2, y1, y2;
              if(aBitmap != null)
              {
                  // The "as" cast gives null when the base bitmap is not an OTKTexture.
                  texture = aBitmap.GetBaseBitmap() as OTKTexture;
                  x1 = (float)aSourceRect.Left / (float)aBitmap.Width;
                  x2 = (float)aSourceRect.Right / (float)aBitmap.Width;
                  y1 = (float)aSourceRect.Top / (float)aBitmap.Height;
                  y2 = (float)aSourceRect.Bottom / (float)aBitmap.Height;
              }
              else
              {
                  texture = null;
                  x1 = x2 = y1 = y2 = 0f;
              }

              GLHelper.Prepare(this, texture, mSmoothing, TextureAddressingMode.CLAMP, mBlendMode, mShader);

              // Fixed-function calls act in reverse order on vertices: the axis point is moved to
              // the origin, the quad is scaled, rotated about that point, then placed at (X,Y).
              // GL.Rotate takes degrees, hence the conversion from radians.
              GL.Translate(x, y, 0.0f);
              GL.Rotate(MathBasics.RadToDeg(aTransformation.Rotation), 0.0f, 0.0f, 1.0f);
              GL.Scale(aTransformation.ScaleX, aTransformation.ScaleY, 0.0f);
              GL.Translate(-aAxis.X, -aAxis.Y, 0.0f);

              // The surface colour tints all four corners equally.
              Color c = Color;
              ColorF c_ = c.ToColorF();
              GL.Color4(c_.R, c_.G, c_.B, c_.A);

              // Vertices run clockwise from the top-left corner, each paired with the matching
              // texture coordinate.
              GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Quads);
              GL.TexCoord2(x1, y1);
              GL.Vertex2(0, 0);
              GL.TexCoord2(x2, y1);
              GL.Vertex2(aSourceRect.Width, 0);
              GL.TexCoord2(x2, y2);
              GL.Vertex2(aSourceRect.Width, aSourceRect.Height);
              GL.TexCoord2(x1, y2);
              GL.Vertex2(0, aSourceRect.Height);
              GL.End();
        }

        /// <summary>
        /// Issues GL.Scissor only when flagged, so repeated draws with an unchanged clip make no
        /// extra GL call.
        /// </summary>
        void RefreshClipRect()
        {
            if (mClipRectMustChange)
            {
                GL.Scissor(mClipRect.X, mClipRect.Y, mClipRect.Width, mClipRect.Height);
                mClipRectMustChange = false;
            }
        }


        /// <summary>
        /// Unlike Draw, each vertex carries its own colour and texture coordinate, and the caller
        /// chooses the addressing mode. GLHelper.GetBeginMode maps the framework primitive type to
        /// a GL begin mode.
        /// </summary>
        public void DrawVertexs(IBitmap aBitmap, IxnoNix.Framework.PrimitiveType aPrimitiveType, TextureAddressingMode aTextureAddressingMode, params Vertex2D[] aVertexs)
        {
            RefreshClipRect();

            OTKTexture texture = aBitmap != null ? aBitmap.GetBaseBitmap() as OTKTexture : null;

            GLHelper.Prepare(this, texture, mSmoothing, aTextureAddressingMode, mBlendMode, mShader);

            GL.Begin(GLHelper.GetBeginMode(aPrimitiveType));
            foreach (Vertex2D v in aVertexs)
            {
                GL.TexCoord2(v.TextCoord.X, v.TextCoord.Y);
                GL.Color4(v.Color.R, v.Color.G, v.Color.B, v.Color.A);
                GL.Vertex2(v.Position.X, v.Position.Y);
            }
            GL.End();
        }

        public IBitmap GetBitmap()
        {
            return mTexture;
        }

        public Rectangle FullRect
        {
            get { return mFullRect; }
        }

        public Rectangle ClipRect
        {
            get { return mClipRect; }
            set
            {
                mClipRect = value;
                mClipRectMustChange = true;
            }
        }

        /// <summary>
        /// Resets state between frames: shader cleared, colour back to white, draw count zeroed;
        /// blend mode and smoothing carry over.
        /// </summary>
        public void Renderize()
        {
            mShader = null;
            mColor = Color.White;
            mLastDrawCount = 0;
        }

        public int LastDrawCallsCount
        {
            get { return mLastDrawCount; }
        }

        public IDrawableSurface GetBaseSurface()
        {
            return this;
        }

        public void Dispose()
        {
            if (mTexture != null)
                mTexture.Dispose();
            // The default framebuffer (id 0) is never deleted.
            if (!mIsBackBuffer)
                GL.DeleteFramebuffers(1, ref mFrameBufferId);
        }

        /// <summary>
        /// Returns true only for a complete framebuffer; every other status is written to Trace and
        /// returns false.
        /// </summary>
        static bool CheckFboStatus()
        {
            FramebufferErrorCode status = GL.Ext.CheckFramebufferStatus(FramebufferTarget.Framebuffer);

            switch (status)
            {
                case FramebufferErrorCode.FramebufferComplete:
                    Trace.WriteLine("FBO: The framebuffer is complete and valid for rendering.");
                    return true;
                case FramebufferErrorCode.FramebufferIncompleteAttachment:
                    Trace.WriteLine("FBO: One or more attachment points are not framebuffer attachment complete. This could mean there’s no texture attached or the format isn’t renderable. For color textures this means the base format must be RGB or RGBA and for depth textures it must be a DEPTH_COMPONENT format. Other causes of this error are that the width or height is zero or the z-offset is out of range in case of render to volume.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteMissingAttachment:
                    Trace.WriteLine("FBO: There are no attachments.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteDimensionsExt:
                    Trace.WriteLine("FBO: Attachments are of different size. All attachments must have the same width and height.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteFormatsExt:
                    Trace.WriteLine("FBO: The color attachments have different format. All color attachments must have the same format.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteDrawBuffer:
                    Trace.WriteLine("FBO: An attachment point referenced by GL.DrawBuffers() doesn’t have an attachment.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteReadBuffer:
                    Trace.WriteLine("FBO: The attachment point referenced by GL.ReadBuffers() doesn’t have an attachment.");
                    break;
                case FramebufferErrorCode.FramebufferUnsupported:
                    Trace.WriteLine("FBO: This particular FBO configuration is not supported by the implementation.");
                    break;
                default:
                    Trace.WriteLine("FBO: Status unknown. (yes, this is really bad.)");
                    break;
            }

            return false;
        }
    }
}
