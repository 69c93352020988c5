/*
 * Draws one fixed image at a world point with its own scale; it never ends and has nothing to
 * update, so it lasts until Dispose is called. Dispose only drops the image reference, after which
 * Draw does nothing.
 */
using IxnoNix.Core;
using IxnoNix.Core.Perspective;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Effects;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// A still image that stays at a place of the world (props, corpses).
    /// </summary>
    public class SimpleImageEffect : IDrawableWithPainterGameEffect
    {
        private Image mImage;
        private readonly Coord3D mPos;
        private readonly Vector2D mScale;

        public SimpleImageEffect(Image aImage, Coord3D aPos, Vector2D aScale)
        {
            mImage = aImage;
            mPos = aPos;
            mScale = aScale;
        }

        /// <summary>
        /// Always false, so the effect stays until it is disposed.
        /// </summary>
        public bool IsEnd
        {
            get { return false; }
        }

        public void Update(float aDelta)
        {
        }

        public void Dispose()
        {
            mImage = null;
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPos;
        }

        public int Depth
        {
            get { return 0; }
        }

        public int UnderDepth
        {
            get { return 0; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, Function aPerspective)
        {
            if (mImage == null)
            {
                return;
            }
            // Projects the world point through the perspective function when one is given; the
            // image scale multiplies the draw scale, while rotation, tint and alpha pass straight
            // through.
            Coord2D lPos = aPosition + (aPerspective == null ? mPos.Get2D() : aPerspective(mPos));
            aPainter.DrawImage(mImage, lPos.X, lPos.Y, mScale.X * aScale.X, mScale.Y * aScale.Y, aRotation, aTintColor, aAlpha);
        }
    }
}
