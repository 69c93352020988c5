/*
 * Spawns Count particles at one position with random velocities, mirroring X to match Facing. Each
 * Update adds gravity to Y and moves every particle, unless the room reports its next point as
 * solid; then that particle stops for good. Draw plots each particle as one pixel through the
 * given perspective, with alpha fading linearly from full to zero over LifeTime. IsEnd turns true
 * once the time summed by Update reaches LifeTime.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Physic;

namespace IxnoNix.Framework.Utils.Effects
{
    /// <summary>
    /// Throws a burst of pixel particles that fall with gravity and stop on the solid points of the room.
    /// </summary>
    public class TinyEmitter : IDrawableWithPainterGameEffect
    {
        public struct Desc
        {
            public string Name;
            public int Facing;
            public Color Color;
            public int Count;
            public float LifeTime;
            public Vector3D MinVelocity;
            public Vector3D MaxVelocity;
            public float Gravity;
        }

        private Desc mDesc;
        private Vector3D mPosition;
        private int mDepth;
        private ISolidableAtPoint mPhysicRoom;
        private Vector3D[] mParticlePositions;
        private Vector3D[] mParticleVelocities;
        private float mTime;

        public TinyEmitter(Desc aDesc, Vector3D aPosition, int aDepth, ISolidableAtPoint aPhysicRoom, Rnd aRnd)
        {
            mDesc = aDesc;
            mPosition = aPosition;
            mDepth = aDepth;
            mPhysicRoom = aPhysicRoom;

            // A null generator falls back to the shared Rnd.Inst.
            if (aRnd == null)
                aRnd = Rnd.Inst;

            // Any negative Facing mirrors the X velocities, and zero or positive keeps them, so
            // Facing -3 acts like -1.
            int lFacing = mDesc.Facing < 0 ? -1 : 1;
            mParticlePositions = new Vector3D[mDesc.Count];
            mParticleVelocities = new Vector3D[mDesc.Count];
            for (int i = 0; i < mDesc.Count; i++)
            {
                mParticlePositions[i] = aPosition;
                mParticleVelocities[i] = new Vector3D(
                    aRnd.GetFloatBetween(mDesc.MinVelocity.X, mDesc.MaxVelocity.X) * lFacing,
                    aRnd.GetFloatBetween(mDesc.MinVelocity.Y, mDesc.MaxVelocity.Y),
                    aRnd.GetFloatBetween(mDesc.MinVelocity.Z, mDesc.MaxVelocity.Z));
            }
        }

        public bool IsEnd
        {
            get { return mTime >= mDesc.LifeTime; }
        }

        public void Update(float aDeltaTime)
        {
            mTime += aDeltaTime;

            for (int i = 0; i < mParticlePositions.Length; i++)
            {
                Vector3D lVelocity = mParticleVelocities[i];
                // A particle whose velocity is exactly zero never moves again, because gravity is
                // skipped for it; this holds whether a solid point stopped it or it was spawned
                // that way.
                if (lVelocity.X == 0 && lVelocity.Y == 0 && lVelocity.Z == 0)
                    continue;

                lVelocity.Y += mDesc.Gravity * aDeltaTime;
                Vector3D lNextPosition = mParticlePositions[i] + lVelocity * aDeltaTime;

                // On a solid next point the particle keeps its old position and its velocity is
                // zeroed; with no room, particles fall freely.
                if (mPhysicRoom != null && mPhysicRoom.IsSolidAtPoint(lNextPosition))
                {
                    mParticleVelocities[i] = Vector3D.Zero;
                }
                else
                {
                    mParticlePositions[i] = lNextPosition;
                    mParticleVelocities[i] = lVelocity;
                }
            }
        }

        public Coord3D GetVisualWorldPosition()
        {
            // Reports the spawn point, not where the particles currently are.
            return mPosition.ToCoord3DRounded();
        }

        public int Depth
        {
            get { return mDepth; }
        }

        public int UnderDepth
        {
            get { return 0; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, IxnoNix.Core.Perspective.Function aPerspective)
        {
            // Example: LifeTime 2 and time 0.5 give a fade factor of 0.75, and past LifeTime the
            // factor goes negative. A LifeTime of 0 or less draws fully transparent.
            float lAlpha = aAlpha * (mDesc.LifeTime > 0 ? 1f - mTime / mDesc.LifeTime : 0f);
            Color lColor = Color.BlendTint(mDesc.Color, aTintColor);

            for (int i = 0; i < mParticlePositions.Length; i++)
            {
                Coord2D lScreenPos = aPosition + aPerspective(mParticlePositions[i].ToCoord3DRounded());
                aPainter.DrawPixel(lScreenPos.X, lScreenPos.Y, lColor, lAlpha);
            }
        }

        public void Dispose()
        {
            mParticlePositions = null;
            mParticleVelocities = null;
            mPhysicRoom = null;
        }
    }
}
