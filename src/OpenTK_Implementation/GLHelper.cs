/*
 * Sets the OpenGL state for one draw: the target frame buffer, viewport, scissor, projection,
 * model view, texture filtering and wrapping, blend function and shader program. The ids of the
 * last bound frame buffer and program are cached in static fields, so repeated draws skip
 * rebinding. This cache is shared with the core, which resets it when it sets up the context. Code
 * that binds a frame buffer or program without going through these helpers must keep the fields in
 * step.
 */
using IxnoNix.Framework;
using OpenTK.Graphics.OpenGL;
using OpenTK_Implementation.otkTypes;

namespace OpenTK_Implementation
{
    public static class GLHelper
    {
        #region State
        /// <summary>
        /// Internal so that the core can reset it to 0 once the context is created.
        /// </summary>
        internal static int mLastFrameBufferId = 0;
        private static int mLastProgramId = 0;
        #endregion

        #region Drawing
        public static void Prepare(OTKFrameBuffer aSurface, OTKTexture aTexture, bool aSmoothing,
            TextureAddressingMode aTextureAddressingMode, BLEND_MODE aBlendMode, IShader aShader)
        {
            // Target surface: frame buffers keep their first row at the bottom of GL,
            // so their textures read top-down like the bitmaps; the back buffer shows it on top.
            if (aSurface.Id != mLastFrameBufferId)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, aSurface.Id);
                mLastFrameBufferId = aSurface.Id;
            }
            // Viewport and scissor are set on every call because a surface's size and ClipRect can
            // change between draws; the scissor test keeps drawing inside ClipRect.
            GL.Viewport(0, 0, aSurface.Width, aSurface.Height);
            GL.Scissor(aSurface.ClipRect.X, aSurface.ClipRect.Y, aSurface.ClipRect.Width, aSurface.ClipRect.Height);

            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            if (aSurface.IsBackBuffer)
            {
                // Ortho takes left, right, bottom, top, so Height as bottom and 0 as top makes y
                // run downward from the window's top edge.
                GL.Ortho(0, aSurface.Width, aSurface.Height, 0, -1, 1);
            }
            else
            {
                // Here y runs upward, so row 0 lands at GL's bottom.
                GL.Ortho(0, aSurface.Width, 0, aSurface.Height, -1, 1);
            }
            GL.MatrixMode(MatrixMode.Modelview);
            // The surface's own transform becomes the model view under the projection.
            GL.LoadMatrix(ref aSurface.mMatrix);

            // Texture
            if (aTexture != null)
            {
                GL.Enable(EnableCap.Texture2D);
                GL.BindTexture(TextureTarget.Texture2D, aTexture.Id);

                // The min-filter enum values also serve for the mag filter, since GL uses the same
                // constants for linear and nearest in both.
                int lFilter = aSmoothing ? (int)TextureMinFilter.Linear : (int)TextureMinFilter.Nearest;
                // Filter and wrap settings are stored on the bound texture object, so they are set
                // again on each draw; otherwise a texture drawn smooth once would stay smooth.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, lFilter);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, lFilter);

                int lWrap = GetTextureWrapMode(aTextureAddressingMode);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, lWrap);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, lWrap);
            }
            else
            {
                // Without a texture, only the vertex colors are drawn.
                GL.Disable(EnableCap.Texture2D);
            }

            // Blending
            GL.Enable(EnableCap.Blend);
            // ADD gives src*alpha + dst, MULTIPLY gives src*dst, and any other mode gives
            // src*alpha + dst*(1-alpha), so red at alpha 0.5 over blue comes out half red and half
            // blue.
            switch (aBlendMode)
            {
                case BLEND_MODE.ADD:
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                    break;
                case BLEND_MODE.MULTIPLY:
                    GL.BlendFunc(BlendingFactorSrc.DstColor, BlendingFactorDest.Zero);
                    break;
                default:
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
            }

            // Shader
            OTKShader lShader = aShader != null ? aShader.GetBaseShader() as OTKShader : null;
            // A null shader, or one whose base is not an OTKShader, selects program 0, the fixed
            // pipeline.
            SetProgram(lShader != null ? lShader.mProgramId : 0);
        }

        /// <summary>
        /// Maps the framework's primitive types onto OpenGL's; any unlisted type draws as a
        /// triangle fan.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.PrimitiveType GetBeginMode(IxnoNix.Framework.PrimitiveType aPrimitiveType)
        {
            switch (aPrimitiveType)
            {
                case IxnoNix.Framework.PrimitiveType.Point:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Points;
                case IxnoNix.Framework.PrimitiveType.Line:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Lines;
                case IxnoNix.Framework.PrimitiveType.LineLoop:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.LineLoop;
                case IxnoNix.Framework.PrimitiveType.Quads:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Quads;
                default:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan;
            }
        }

        /// <summary>
        /// Only Wrap repeats the texture; every other mode clamps to the edge texels.
        /// </summary>
        public static int GetTextureWrapMode(TextureAddressingMode aTextureAddressingMode)
        {
            if (aTextureAddressingMode == TextureAddressingMode.Wrap)
            {
                return (int)TextureWrapMode.Repeat;
            }
            return (int)TextureWrapMode.ClampToEdge;
        }
        #endregion

        #region Shader programs
        public static int GetProgramId()
        {
            return mLastProgramId;
        }

        /// <summary>
        /// The UseProgram call is skipped when the cached id already matches, which relies on the
        /// cache matching GL's real state.
        /// </summary>
        public static void SetProgram(int aProgramId)
        {
            if (aProgramId != mLastProgramId)
            {
                GL.UseProgram(aProgramId);
                mLastProgramId = aProgramId;
            }
        }
        #endregion
    }
}
