/*
 * Spawns a burst of animated particles from the "effects" image library at a fixed world point and
 * moves each one by its own velocity under gravity. The constructor fixes the origin and calls
 * Emit at once, which builds ParticleCount particles from the Definition. Update advances and
 * removes finished particles, then emits a new burst while loops remain. Draw renders each live
 * frame relative to the projected origin, so only the particle offsets move while the origin stays
 * put. IsEnd becomes true once no particle is left and no further burst is due.
 */
using System.Collections.Generic;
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
    /// A burst of particles that play an animation of the "effects" library, thrown with random velocities and gravity.
    /// </summary>
    public class ParticleEffect : IDrawableWithPainterGameEffect
    {
        /// <summary>
        /// How an effect emits its particles.
        /// </summary>
        public class Definition
        {
            public CharAnimation Animation;
            public int ParticleCount = 1;
            public Vector2D MinVel = Vector2D.Zero;
            public Vector2D MaxVel = Vector2D.Zero;
            public float Gravity;
            public bool Additive;
            /// <summary>
            /// Times the burst plays; -1 plays it forever.
            /// </summary>
            public int LoopTimes = 1;
            public Rectangle Bounds;
        }

        /// <summary>
        /// One live particle: Pos is an offset from the effect origin that Draw multiplies by the
        /// draw scale, and Vel is its speed per unit of delta.
        /// </summary>
        private class Particle
        {
            public CharAnimator Animator = new CharAnimator();
            public Vector2D Pos;
            public Vector2D Vel;
        }

        private readonly Definition mDefinition;
        private readonly Coord3D mPos;
        private readonly Vector2D mScale;
        private readonly int mDepth;
        private readonly ImageLibrary mImages;
        private readonly List<Particle> mParticles = new List<Particle>();
        private readonly Rnd mRnd = new Rnd(0);
        /// <summary>
        /// Counts bursts emitted so far; Update compares it with LoopTimes to decide whether to
        /// emit again.
        /// </summary>
        private int mPlayedTimes;

        public ParticleEffect(Definition aDefinition, Coord3D aPos, Vector2D aScale, int aDepth, GameCharacter aOwner)
        {
            mDefinition = aDefinition;
            // With an owner, aPos is an offset from the owner's visual position at this moment;
            // mPos is readonly, so the burst does not follow the owner afterwards.
            mPos = aOwner == null ? aPos : aPos + aOwner.GetVisualWorldPosition();
            mScale = aScale;
            mDepth = aDepth;
            mImages = ImageLibraryCollections.Inst.Get("effects");
            Emit();
        }

        private void Emit()
        {
            mParticles.Clear();
            // Without a definition or an animation nothing is emitted and mPlayedTimes stays
            // unchanged, so IsEnd is true straight away.
            if (mDefinition == null || mDefinition.Animation == null)
            {
                return;
            }
            for (int i = 0; i < mDefinition.ParticleCount; i++)
            {
                Particle lParticle = new Particle();
                // Each axis combines MinVel and MaxVel with its own random fraction from mRnd,
                // then multiplies by mScale, so a negative scale throws the particles the opposite
                // way.
                lParticle.Vel = new Vector2D(
                    MathBasics.Median(mDefinition.MinVel.X, mDefinition.MaxVel.X, mRnd.GetFloat(1f)) * mScale.X,
                    MathBasics.Median(mDefinition.MinVel.Y, mDefinition.MaxVel.Y, mRnd.GetFloat(1f)) * mScale.Y);
                lParticle.Animator.SetAnimAndPlay(mDefinition.Animation);
                mParticles.Add(lParticle);
            }
            mPlayedTimes++;
        }

        public bool IsEnd
        {
            get { return mParticles.Count == 0; }
        }

        public void Update(float aDelta)
        {
            if (mDefinition == null)
            {
                return;
            }
            // Walks backwards so RemoveAt does not skip the particle after a removed one.
            for (int i = mParticles.Count - 1; i >= 0; i--)
            {
                Particle lParticle = mParticles[i];
                // Gravity changes the velocity before the position moves, so a particle already
                // falls in its first step.
                lParticle.Vel.Y += mDefinition.Gravity * aDelta;
                lParticle.Pos.X += lParticle.Vel.X * aDelta;
                lParticle.Pos.Y += lParticle.Vel.Y * aDelta;
                lParticle.Animator.Update(aDelta);
                if (lParticle.Animator.IsEndOfPlaying)
                {
                    lParticle.Animator.Dispose();
                    mParticles.RemoveAt(i);
                }
            }
            // Loop rule, traced: LoopTimes 1 emits only in the constructor (1 < 1 is false);
            // LoopTimes 3 emits twice more; LoopTimes 0 still plays once; any negative value emits
            // again forever.
            if (mParticles.Count == 0 && (mDefinition.LoopTimes < 0 || mPlayedTimes < mDefinition.LoopTimes))
            {
                Emit();
            }
        }

        public void Dispose()
        {
            foreach (Particle lParticle in mParticles)
            {
                lParticle.Animator.Dispose();
            }
            mParticles.Clear();
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPos;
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
            if (mDefinition == null)
            {
                return;
            }
            // Screen origin: the perspective function projects mPos when one is given, otherwise
            // the plain 2D part of mPos is used.
            Coord2D lBase = aPosition + (aPerspective == null ? mPos.Get2D() : aPerspective(mPos));
            // The current blend mode is saved so the additive switch is undone after the particles
            // and later draws keep their own blending.
            BLEND_MODE lLastBlend = aPainter.GetLastAddedBlendMode();
            if (mDefinition.Additive)
            {
                aPainter.AddBlendModeChange(BLEND_MODE.ADD);
            }
            foreach (Particle lParticle in mParticles)
            {
                CharAnimation.Frame lFrame = lParticle.Animator.CurrentFrame;
                if (lFrame != null)
                {
                    // Offsets are scaled by the draw scale and rounded to whole pixels; the sprite
                    // size combines the effect's own scale with the draw scale.
                    lFrame.DrawSingle(aPainter, lBase.X + MathBasics.Round(lParticle.Pos.X * aScale.X), lBase.Y + MathBasics.Round(lParticle.Pos.Y * aScale.Y),
                        mScale.X * aScale.X, mScale.Y * aScale.Y, aTintColor, aAlpha, "Character", mImages);
                }
            }
            if (mDefinition.Additive)
            {
                aPainter.AddBlendModeChange(lLastBlend);
            }
        }
    }
}
