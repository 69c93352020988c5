/*
 * Plays one animation from the "effects" library once and then reports IsEnd, either at a fixed
 * world point or at an offset from an owning character. While the owner lives, the drawn position
 * is the stored offset plus the owner's current visual position. When Update sees the owner dead,
 * it bakes that position into mPos and drops the owner, so the effect stays where the owner was.
 * Draw projects the position, tints and fades the frame and switches to additive blending when
 * asked, restoring the previous blend mode afterwards.
 */
using System;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Core.Perspective;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Effects;
using BeatEmUpGame.Scripts;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Plays once an animation of the "effects" library at a place of the world, or beside its owner while it lives.
    /// </summary>
    public class SimpleAnimEffect : IDrawableWithPainterGameEffect
    {
        private readonly CharAnimator mAnimator = new CharAnimator();
        private readonly ImageLibrary mImages;
        private Coord3D mPos;
        /// <summary>
        /// Horizontal facing multiplier applied to the draw scale; a negative value mirrors the
        /// frame.
        /// </summary>
        private readonly int mDir;
        private readonly bool mAdditive;
        private readonly int mDepth;
        private readonly float mAlpha;
        private GameCharacter mOwner;
        private bool mEnd;

        public Color Color { get; set; }
        public int DrawLayer { get; set; }

        /// <param name="aX">World position, or the offset from the owner when there is one.</param>
        public SimpleAnimEffect(string aAnim, int aX, int aY, int aZ, int aDir, bool aAdditive, int aDepth, Color aColor, float aAlpha, GameCharacter aOwner = null)
        {
            mPos = new Coord3D(aX, aY, aZ);
            // A direction of 0 becomes 1 so the horizontal scale is never zero.
            mDir = aDir == 0 ? 1 : aDir;
            mAdditive = aAdditive;
            mDepth = aDepth;
            Color = aColor;
            mAlpha = aAlpha;
            mOwner = aOwner;
            mImages = ImageLibraryCollections.Inst.Get("effects");

            CharAnimation lAnim = AnimLibraryCollections.Inst.Get("effects").TryGetAnim(aAnim);
            // An unknown name logs a warning and marks the effect ended, so it ends without ever
            // drawing.
            if (lAnim == null)
            {
                Console.WriteLine("WARNING: Unknown effect animation \"" + aAnim + "\"");
                mEnd = true;
                return;
            }
            mAnimator.SetAnimAndPlay(lAnim);
        }

        public bool IsEnd
        {
            get { return mEnd; }
        }

        public void Update(float aDelta)
        {
            if (mEnd)
            {
                return;
            }
            mAnimator.Update(aDelta);
            // Once the last frame has played, the next Draw returns before drawing anything.
            if (mAnimator.IsEndOfPlaying)
            {
                mEnd = true;
            }
            if (mOwner != null && mOwner.IsDead)
            {
                // The owner's position is added before mOwner is cleared; in the other order
                // GetOwnerPosition would return zero and the effect would jump to its raw offset.
                mPos += GetOwnerPosition();
                mOwner = null;
            }
        }

        public void Dispose()
        {
            mAnimator.Dispose();
            mOwner = null;
        }

        private Coord3D GetOwnerPosition()
        {
            return mOwner == null ? Coord3D.ZERO : mOwner.GetVisualWorldPosition();
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPos + GetOwnerPosition();
        }

        public int Depth
        {
            get { return mDepth; }
        }

        public int UnderDepth
        {
            get { return 0; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, Function aPerspective)
        {
            CharAnimation.Frame lFrame = mAnimator.CurrentFrame;
            if (mEnd || lFrame == null)
            {
                return;
            }
            // GetVisualWorldPosition already includes the owner, so the perspective function
            // receives a world position in both cases.
            Coord2D lPos = aPosition + (aPerspective == null ? GetVisualWorldPosition().Get2D() : aPerspective(GetVisualWorldPosition()));
            BLEND_MODE lLastBlend = aPainter.GetLastAddedBlendMode();
            if (mAdditive)
            {
                aPainter.AddBlendModeChange(BLEND_MODE.ADD);
            }
            // Own color is blended with the incoming tint and own alpha is multiplied by the
            // incoming alpha; for example mAlpha 0.5 drawn at 0.8 gives 0.4.
            lFrame.DrawSingle(aPainter, lPos.X, lPos.Y, mDir * aScale.X, aScale.Y, Color.BlendTint(Color, aTintColor), mAlpha * aAlpha, "Character", mImages);
            if (mAdditive)
            {
                aPainter.AddBlendModeChange(lLastBlend);
            }
        }
    }
}
