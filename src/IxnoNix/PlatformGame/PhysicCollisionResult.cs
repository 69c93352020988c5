/*
 * Carries the outcome of one tested move: the resolved destination, whether anything blocked it,
 * the blocking side per axis, an error flag and an extra value of the caller's type.
 * BasicTileRoom.SupposeMove gets one per sub-step and rewrites the last one with the accumulated
 * direction, collision flag and start-position error.
 */
using IxnoNix.Core;

namespace IxnoNix.PlatformGame
{
    /// <summary>
    /// A physic collision result to test collisions.
    /// </summary>
    public struct PhysicCollisionResult<T_EXTRA_INFO>
    {
        #region Members
        private float mDestX;
        private float mDestY;
        private float mDestZ;

        private bool mCollisionDetected;
        /// <summary>
        /// Each axis holds -1 for a block on the left or top side, 1 for the right or bottom side,
        /// and 0 for none.
        /// </summary>
        private Coord3D mCollisionDirection;

        private bool mError;

        private T_EXTRA_INFO mInfo;
        #endregion

        #region Properties
        public float DestX
        {
            get { return mDestX; }
            set { mDestX = value; }
        }
        public float DestY
        {
            get { return mDestY; }
            set { mDestY = value; }
        }
        public float DestZ
        {
            get { return mDestZ; }
            set { mDestZ = value; }
        }

        public bool CollisionDetected
        {
            get { return mCollisionDetected; }
            set { mCollisionDetected = value; }
        }
        public Coord3D CollisionDirection
        {
            get { return mCollisionDirection; }
            set { mCollisionDirection = value; }
        }

        public bool Error
        {
            get { return mError; }
            set { mError = value; }
        }

        private T_EXTRA_INFO Info
        {
            get { return mInfo; }
            set { mInfo = value; }
        }
        #endregion

        /// <summary>
        /// Destination comes from a outright, the flags are OR-ed so they stay true once set, and
        /// each direction axis is replaced only where a's is nonzero, so (-1,0,0) merged with
        /// (0,1,0) gives (-1,1,0). The struct changes in place and a copy is returned.
        /// </summary>
        public PhysicCollisionResult<T_EXTRA_INFO> Merge(PhysicCollisionResult<T_EXTRA_INFO> a)
        {
            this.mDestX = a.DestX;
            this.mDestY = a.DestY;
            this.mDestZ = a.DestZ;

            if (a.mCollisionDetected)
            {
                this.mCollisionDetected = true;
            }

            if (a.mCollisionDirection.X != 0)
            {
                this.mCollisionDirection.X = a.mCollisionDirection.X;
            }
            if (a.mCollisionDirection.Y != 0)
            {
                this.mCollisionDirection.Y = a.mCollisionDirection.Y;
            }
            if (a.mCollisionDirection.Z != 0)
            {
                this.mCollisionDirection.Z = a.mCollisionDirection.Z;
            }

            if (a.mError)
            {
                this.mError = true;
            }

            return this;
        }
    }
}
