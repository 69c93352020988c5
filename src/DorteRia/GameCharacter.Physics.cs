/*
 * Moves the character through the room each update and answers questions about what surrounds it.
 * UpdatePhysics turns gravity, side friction and the push velocity into a destination. MoveTo then
 * asks the field (mField.SupposeMove) how far the character may really go, after which the
 * velocity bounces and the stuck time grows on each axis that hit something. The contact tests use
 * ProbeMove, the same query without moving, to look one unit ahead. In this code positive Y points
 * down: a floor is hit with a positive Y collision, and the body rises from the position by
 * Tallness.
 */
using System;

using IxnoNix.Core;
using IxnoNix.PlatformGame;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private Vector3D mPosition;
        private Vector3D mPreviousPosition;
        private Vector3D mVel;
        private float mGravity;
        private float mSideFriction;
        private Vector3D mBounceValues;
        private float mPushVel;
        private float mPushFriction;
        private float mStateVelScale = 1f;
        /// <summary>
        /// Grows by the real update delta on each axis that collided in the last move and drops to
        /// 0 on an axis that did not.
        /// </summary>
        private Vector3D mStuckTime;
        private Vector3D mUnmovedTime;
        /// <summary>
        /// Set by UpdatePhysics only when a Y collision stops a downward velocity; true when the
        /// character was falling just before that move.
        /// </summary>
        private bool mLandedNow;
        private bool mUseAnimDisplacement = true;
        private bool mUseAnimForwardDisplacement = true;
        private float mPauseTime;
        #endregion

        #region Position
        public float X
        {
            get { return mPosition.X; }
            set { mPosition.X = value; }
        }

        public float Y
        {
            get { return mPosition.Y; }
            set { mPosition.Y = value; }
        }

        public float Z
        {
            get { return mPosition.Z; }
            set { mPosition.Z = value; }
        }

        /// <summary>
        /// The Int values cast toward zero while the Rounded ones use Math.Round, which rounds
        /// halves to even: for X = -2.7, IntX is -2 and RoundedX is -3; for X = 2.5, RoundedX is 2.
        /// </summary>
        public int IntX
        {
            get { return (int)mPosition.X; }
        }

        public int IntY
        {
            get { return (int)mPosition.Y; }
        }

        public int IntZ
        {
            get { return (int)mPosition.Z; }
        }

        public int RoundedX
        {
            get { return (int)Math.Round(mPosition.X); }
        }

        public int RoundedY
        {
            get { return (int)Math.Round(mPosition.Y); }
        }

        public int RoundedZ
        {
            get { return (int)Math.Round(mPosition.Z); }
        }

        /// <summary>
        /// Assigning Position skips the field, as WarpTo does; ReleaseCharacter sets it first and
        /// then moves the held character through the room.
        /// </summary>
        public Vector3D Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        /// <summary>
        /// Where the character was when its current update began.
        /// </summary>
        public Vector3D PreviousPosition
        {
            get { return mPreviousPosition; }
        }
        #endregion

        #region Velocity
        /// <summary>World velocity, in pixels per second.</summary>
        public float VelX
        {
            get { return mVel.X; }
            set { mVel.X = value; }
        }

        public float VelY
        {
            get { return mVel.Y; }
            set { mVel.Y = value; }
        }

        public float VelZ
        {
            get { return mVel.Z; }
            set { mVel.Z = value; }
        }

        /// <summary>Sets the horizontal velocity relative to the facing (positive is forward).</summary>
        public void SetVelX(float aVelX)
        {
            // The speed is multiplied by DirectionValue, so the same forward speed gives world
            // velocities of opposite signs for opposite facings.
            mVel.X = aVelX * DirectionValue;
        }

        public void SetVelY(float aVelY)
        {
            mVel.Y = aVelY;
        }

        public void SetVelZ(float aVelZ)
        {
            mVel.Z = aVelZ;
        }

        /// <summary>Adds a world velocity.</summary>
        public void ApplyForce(float aX, float aY, float aZ)
        {
            // The values are added as they are: neither the facing nor the delta scales them, so
            // calling this on each update adds the whole amount each time.
            mVel.X += aX;
            mVel.Y += aY;
            mVel.Z += aZ;
        }

        public void LimitVelX(float aLimit)
        {
            // The sign of the limit is dropped, so -50 and 50 both clamp VelX into [-50, 50]: a
            // velocity of 80 becomes 50, and one of -80 becomes -50.
            aLimit = Math.Abs(aLimit);
            mVel.X = Math.Max(-aLimit, Math.Min(aLimit, mVel.X));
        }

        public void SetGravity(float aGravity)
        {
            // Added to VelY on each update in which the character is not held, scaled by the delta
            // and StateVelScale; a positive value pulls down.
            mGravity = aGravity;
        }

        /// <summary>Deceleration of the horizontal velocity, in pixels per second per second.</summary>
        public float SideFriction
        {
            get { return mSideFriction; }
            set { mSideFriction = value; }
        }

        /// <summary>Part of the velocity kept (and reversed) on each axis when the room stops a move.</summary>
        public Vector3D BounceValues
        {
            get { return mBounceValues; }
            set { mBounceValues = value; }
        }

        /// <summary>A horizontal world velocity added to the move, slowed down by PushFriction.</summary>
        public float PushVel
        {
            get { return mPushVel; }
            set { mPushVel = value; }
        }

        public float PushFriction
        {
            get { return mPushFriction; }
            set { mPushFriction = value; }
        }

        /// <summary>Scale of the moves of the current state; each state starts with its StateDef.SpeedScale.</summary>
        public float StateVelScale
        {
            get { return mStateVelScale; }
            set { mStateVelScale = value; }
        }

        public void SetStateVel(float aScale)
        {
            mStateVelScale = aScale;
        }

        /// <summary>Time, on each axis, that the room has been stopping the character's moves.</summary>
        public Vector3D StuckTime
        {
            get { return mStuckTime; }
            set { mStuckTime = value; }
        }

        /// <summary>Time, on each axis, that the character has not moved.</summary>
        public Vector3D UnmovedTime
        {
            get { return mUnmovedTime; }
        }

        /// <summary>Hit-stop: while positive, the character neither moves nor animates.</summary>
        public float PauseTime
        {
            get { return mPauseTime; }
            set { mPauseTime = value; }
        }
        #endregion

        #region Moves
        public bool UseAnimDisplacement
        {
            get { return mUseAnimDisplacement; }
            set { mUseAnimDisplacement = value; }
        }

        public bool UseAnimForwardDisplacement
        {
            get { return mUseAnimForwardDisplacement; }
            set { mUseAnimForwardDisplacement = value; }
        }

        /// <summary>Moves relative to the facing (positive X is forward), as the room allows.</summary>
        public void MoveToRelative(float aX, float aY, float aZ)
        {
            MoveToRelativeWithoutDirection(aX * DirectionValue, aY, aZ);
        }

        /// <summary>Moves in world axes, as the room allows.</summary>
        public void MoveToRelativeWithoutDirection(float aX, float aY, float aZ)
        {
            MoveTo(new Vector3D(mPosition.X + aX, mPosition.Y + aY, mPosition.Z + aZ));
        }

        /// <summary>Puts the character at a place without asking the room.</summary>
        public void WarpTo(int aX, int aY, int aZ)
        {
            // The position becomes whole numbers with no collision check, so the character can be
            // put inside a wall.
            mPosition = new Vector3D(aX, aY, aZ);
        }

        /// <summary>
        /// Without a field the destination is taken as it is. With a field, the field's answer may
        /// stop short of it, and that answer, not aDestination, becomes the position. The result is
        /// returned so that UpdatePhysics can read which axes collided.
        /// </summary>
        private PhysicCollisionResult<object> MoveTo(Vector3D aDestination)
        {
            PhysicCollisionResult<object> lResult;
            if (mField == null)
            {
                lResult = new PhysicCollisionResult<object>();
                lResult.DestX = aDestination.X;
                lResult.DestY = aDestination.Y;
                lResult.DestZ = aDestination.Z;
            }
            else
            {
                lResult = mField.SupposeMove(this, mPosition, aDestination);
            }
            mPosition = new Vector3D(lResult.DestX, lResult.DestY, lResult.DestZ);
            return lResult;
        }

        private void UpdatePhysics(float aDelta)
        {
            // A held character gets no gravity, friction, move or stuck time here; its holder
            // places it.
            if (IsLinkedToOther)
            {
                return;
            }

            // StateVelScale scales all of this update's physics: with aDelta 0.016 and a scale of
            // 0.5, gravity, friction and the move all use 0.008.
            float lDelta = aDelta * mStateVelScale;

            mVel.Y += mGravity * lDelta;
            if (mSideFriction > 0f)
            {
                // Friction moves VelX toward zero without carrying it past zero: with SideFriction
                // 600 and lDelta 0.01, a VelX of 100 becomes 94 and one of 4 becomes 0.
                mVel.X = ApplyFriction(mVel.X, mSideFriction * lDelta);
            }

            // PushVel adds to the X move but is kept apart from mVel, so the bounces below do not
            // reverse it.
            Vector3D lDestination = new Vector3D(
                mPosition.X + (mVel.X + mPushVel) * lDelta,
                mPosition.Y + mVel.Y * lDelta,
                mPosition.Z + mVel.Z * lDelta);
            // The push decays only after it has been used, so this update moves by the undecayed
            // push.
            mPushVel = ApplyFriction(mPushVel, mPushFriction * lDelta);

            // Falling is measured before the move: a downward velocity with no floor one unit
            // below. Measured after the move, it would find the floor just reached.
            bool lFalling = mVel.Y > 0f && !IsSupportedByFloor();
            PhysicCollisionResult<object> lResult = MoveTo(lDestination);
            Coord3D lCollision = lResult.CollisionDetected ? lResult.CollisionDirection : new Coord3D(0, 0, 0);

            // An axis bounces only when its collision lies the way its velocity points. Falling at
            // VelY 300 onto a floor (collision Y 1) with BounceValues.Y 0.5 gives VelY -150, and a
            // bounce value of 0 just stops that axis.
            if (lCollision.X != 0 && Math.Sign(mVel.X) == lCollision.X)
            {
                mVel.X = -mVel.X * mBounceValues.X;
            }
            if (lCollision.Y != 0 && Math.Sign(mVel.Y) == lCollision.Y)
            {
                mLandedNow = lFalling && lCollision.Y > 0;
                mVel.Y = -mVel.Y * mBounceValues.Y;
            }
            if (lCollision.Z != 0 && Math.Sign(mVel.Z) == lCollision.Z)
            {
                mVel.Z = -mVel.Z * mBounceValues.Z;
            }

            // Stuck time uses the unscaled aDelta and counts every collided axis, whatever the
            // sign of its velocity.
            mStuckTime = new Vector3D(
                lCollision.X != 0 ? mStuckTime.X + aDelta : 0f,
                lCollision.Y != 0 ? mStuckTime.Y + aDelta : 0f,
                lCollision.Z != 0 ? mStuckTime.Z + aDelta : 0f);
        }

        /// <summary>
        /// Exact float comparisons with PreviousPosition are used, so even a tiny move resets that
        /// axis to 0.
        /// </summary>
        private void UpdateUnmovedTime(float aDelta)
        {
            mUnmovedTime = new Vector3D(
                mPosition.X == mPreviousPosition.X ? mUnmovedTime.X + aDelta : 0f,
                mPosition.Y == mPreviousPosition.Y ? mUnmovedTime.Y + aDelta : 0f,
                mPosition.Z == mPreviousPosition.Z ? mUnmovedTime.Z + aDelta : 0f);
        }

        /// <summary>
        /// Moves aVel toward zero by aAmount and stops at zero: 100 with 30 gives 70, 20 with 30
        /// gives 0, and -20 with 30 gives 0.
        /// </summary>
        private static float ApplyFriction(float aVel, float aAmount)
        {
            if (aVel > 0f)
            {
                return Math.Max(0f, aVel - aAmount);
            }
            return Math.Min(0f, aVel + aAmount);
        }
        #endregion

        #region Contact Tests
        /// <summary>
        /// Asks the field where a move of that size would end, without changing mPosition; with no
        /// field, the full move is returned.
        /// </summary>
        private PhysicCollisionResult<object> ProbeMove(float aX, float aY, float aZ)
        {
            if (mField == null)
            {
                return new PhysicCollisionResult<object>
                {
                    DestX = mPosition.X + aX,
                    DestY = mPosition.Y + aY,
                    DestZ = mPosition.Z + aZ
                };
            }
            return mField.SupposeMove(this, mPosition, new Vector3D(mPosition.X + aX, mPosition.Y + aY, mPosition.Z + aZ));
        }

        public bool IsSupportedByFloor()
        {
            // A move of one unit down (positive Y) is tried; a Y collision in that direction means
            // there is floor underneath.
            PhysicCollisionResult<object> lProbe = ProbeMove(0f, 1f, 0f);
            return lProbe.CollisionDetected && lProbe.CollisionDirection.Y > 0;
        }

        /// <summary>True on the update the character, falling through the air, reached the floor.</summary>
        public bool IsFallingToFloor()
        {
            return mLandedNow;
        }

        public bool IsAgainstForwardWall()
        {
            // Only an X collision counts, so a field stop that reports no collision goes unseen
            // here; IsAgainstForwardLimit covers that case.
            PhysicCollisionResult<object> lProbe = ProbeMove(DirectionValue, 0f, 0f);
            return lProbe.CollisionDetected && lProbe.CollisionDirection.X != 0;
        }

        public bool IsAgainstBackWall()
        {
            PhysicCollisionResult<object> lProbe = ProbeMove(-DirectionValue, 0f, 0f);
            return lProbe.CollisionDetected && lProbe.CollisionDirection.X != 0;
        }

        /// <summary>True when the room doesn't let the character advance, be it a wall or a limit of the field.</summary>
        public bool IsAgainstForwardLimit()
        {
            PhysicCollisionResult<object> lProbe = ProbeMove(DirectionValue, 0f, 0f);
            // Measures the advance along the facing: at X 500 with DirectionValue 1, a field
            // clamping X at 500 gives (500 - 500) * 1 = 0, so the result is true even without a
            // collision.
            return (lProbe.DestX - mPosition.X) * DirectionValue <= 0f;
        }

        public bool IsAgainstZWall(int aDirection)
        {
            // Only the sign of aDirection is used, so an aDirection of 0 tries no move at all.
            PhysicCollisionResult<object> lProbe = ProbeMove(0f, 0f, Math.Sign(aDirection));
            return lProbe.CollisionDetected && lProbe.CollisionDirection.Z != 0;
        }

        public bool IsOutOfFieldBounds()
        {
            return IsStageRequestAnswerTrue("out_of_bounds");
        }

        public bool IsStageRequestAnswerTrue(object aQuestion)
        {
            // The field decides what the question means; with no field, the answer is false.
            return mField != null && mField.RequestAnswer(this, aQuestion);
        }
        #endregion

        #region Sizes
        public int Tallness
        {
            get { return mDescriptor.Tallness; }
        }

        public int DepthMidSize
        {
            get { return mDescriptor.DepthMidSize; }
        }

        /// <summary>Depth reached beyond DepthMidSize by the character's hits (its number "_depth_mid_extra_size").</summary>
        public int DepthMidExtraSize
        {
            // The stored number is cast toward zero, so 7.9 gives 7.
            get { return (int)GetNum("_depth_mid_extra_size", 0f); }
        }

        public int SideMidSize
        {
            get { return mDescriptor.SideMidSize; }
        }

        public Cuboid CuboidForY
        {
            get
            {
                // The box stands on the position and is centred on it in X and Z: at (100, 200,
                // 50), with SideMidSize 10, Tallness 60 and DepthMidSize 5, it starts at (90, 140,
                // 45) with size (20, 60, 10).
                return new Cuboid(
                    new Coord3D(IntX - SideMidSize, IntY - Tallness, IntZ - DepthMidSize),
                    new Coord3D(SideMidSize * 2, Tallness, DepthMidSize * 2));
            }
        }

        /// <summary>Whether the manager pushes this character apart from the others that push.</summary>
        public bool PushMode { get; set; }

        /// <summary>The body the pushes use, relative to the position.</summary>
        public Rectangle PushRect
        {
            // Same X and Y footprint as CuboidForY, but relative to the position: the bottom edge
            // of the rectangle lies at the position.
            get { return new Rectangle(-SideMidSize, -Tallness, SideMidSize * 2, Tallness); }
        }
        #endregion
    }
}
