/*
 * Render-target contract: a sized, disposable surface with a clip rectangle, a transformation
 * matrix that can be reset, read, set or changed by a Transformation, and draw settings for color,
 * blend mode, smoothing and shader.
 */
using System;
using IxnoNix.Core;

namespace IxnoNix.Framework
{
    public interface IDrawableSurface : IDisposable
    {
        int Width { get; }
        int Height { get; }
        Rectangle FullRect { get; }
        Rectangle ClipRect { get; set; }

        void Clear(Color aColor);

        void ResetMatrix();
        object GetMatrix();
        /// <summary>
        /// The matrix is passed as an untyped object, so the interface ties callers to no
        /// particular matrix type.
        /// </summary>
        void SetMatrix(object aMatrixObj);
        void ApplyMatrixTransformation(Transformation aTransformation);

        Color Color { get; set; }
        BLEND_MODE BlendMode { get; set; }
        bool Smoothing { get; set; }
        IShader Shader { get; set; }

        void Draw(IBitmap aBitmap, Rectangle aSourceRect, Transformation aTransformation, Vector2D aAxis);
        void DrawVertexs(IBitmap aBitmap, PrimitiveType aPrimitiveType, TextureAddressingMode aTextureAddressingMode, params Vertex2D[] aVertexs);

        IBitmap GetBitmap();
        void Renderize();
        IDrawableSurface GetBaseSurface();

        int LastDrawCallsCount { get; }
    }
}
