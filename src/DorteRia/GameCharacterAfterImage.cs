/*
 * Draws a fading copy of one animation frame at a fixed world position for a set lifetime. Update
 * only adds elapsed time. Draw derives progress as elapsed time over lifetime, tints from the
 * first color to the last by that progress and lowers alpha along the fade curve. It wraps the
 * frame draw in its own blend mode and optional shader, then restores the painter's previous ones.
 * Once IsEnd is true, or after Dispose, Draw draws nothing.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Effects;

namespace DorteRia
{
    /// <summary>
    /// A still copy of a character's frame that fades out, left by GameCharacter.MakeAfterImage.
    /// </summary>
    public class GameCharacterAfterImage : IDrawableWithPainterGameEffect
    {
        #region Members
        private Coord3D mPosition;
        private int mDepth;
        private int mUnderDepth;
        private CharAnimation.Frame mFrame;
        private ImageLibrary mImageLibrary;
        /// <summary>
        /// Multiplied into the horizontal scale, so a negative value mirrors the frame.
        /// </summary>
        private int mDirection;
        private float mLifeTime;
        private float mTime;
        private Color mFirstColor;
        private Color mLastColor;
        private float mAlpha;
        private BLEND_MODE mBlend;
        private Interpolation.Function mAlphaFunction;
        private Shader mShader;
        #endregion

        public GameCharacterAfterImage(Coord3D aPosition, int aDepth, int aUnderDepth, CharAnimation.Frame aFrame, ImageLibrary aImageLibrary, int aDirection,
            float aLifeTime, Color aFirstColor, Color aLastColor, float aAlpha, BLEND_MODE aBlend, Interpolation.Function aAlphaFunction, Shader aShader)
        {
            mPosition = aPosition;
            mDepth = aDepth;
            mUnderDepth = aUnderDepth;
            mFrame = aFrame;
            mImageLibrary = aImageLibrary;
            mDirection = aDirection;
            mLifeTime = aLifeTime;
            mFirstColor = aFirstColor;
            mLastColor = aLastColor;
            mAlpha = aAlpha;
            mBlend = aBlend;
            mAlphaFunction = aAlphaFunction;
            mShader = aShader;
        }

        public bool IsEnd
        {
            // With a lifetime of zero or less this is true from the start, so Draw returns before
            // drawing anything.
            get { return mTime >= mLifeTime; }
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
        }

        public void Dispose()
        {
            mFrame = null;
            mImageLibrary = null;
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPosition;
        }

        public int Depth
        {
            get { return mDepth; }
        }

        public int UnderDepth
        {
            get { return mUnderDepth; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, IxnoNix.Core.Perspective.Function aPerspective)
        {
            if (mFrame == null || IsEnd)
            {
                return;
            }
            // Guards the division against a non-positive lifetime. Example: a lifetime of 0.4 at
            // time 0.1 gives a progress of 0.25.
            float lProgress = mLifeTime <= 0f ? 1f : mTime / mLifeTime;
            // Without a curve the fade is linear. With aAlpha 1, mAlpha 0.8 and progress 0.25, the
            // frame is drawn at 0.8 × 0.75 = 0.6 alpha.
            float lFade = mAlphaFunction == null ? lProgress : mAlphaFunction(lProgress);
            Coord2D lPos = aPerspective == null ? mPosition.Get2D() : aPerspective(mPosition);

            // The previous shader and blend mode are read before the change so they can be
            // restored after the draw, leaving the drawables that follow unaffected.
            Shader lPreviousShader = aPainter.GetLastAddedShaderChange();
            BLEND_MODE lPreviousBlend = aPainter.GetLastAddedBlendMode();
            if (mShader != null)
            {
                aPainter.AddShaderModeChange(mShader);
            }
            aPainter.AddBlendModeChange(mBlend);
            // The tint moves from the first color to the last as progress goes from 0 to 1.
            mFrame.DrawSingle(aPainter, lPos.X + aPosition.X, lPos.Y + aPosition.Y, mDirection * aScale.X, aScale.Y,
                Color.BlendTint(mFirstColor, mLastColor, lProgress), aAlpha * mAlpha * (1f - lFade), "Character", mImageLibrary);
            aPainter.AddBlendModeChange(lPreviousBlend);
            if (mShader != null)
            {
                aPainter.AddShaderModeChange(lPreviousShader);
            }
        }
    }
}
