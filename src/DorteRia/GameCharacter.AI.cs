using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private uint mCpuEnemyId;

        private CHASE_MODE mChaseMode = CHASE_MODE.NONE;
        /// <summary>
        /// Kept apart from the mode. A chase runs only while this is set and the mode is not NONE.
        /// </summary>
        private bool mUseChase;
        private Vector3D mChasePosition;
        private Vector3D mChasePositionOffset;
        private float mChaseVel;
        private float mChaseVelScale = 1f;
        private float mChaseZScale = 1f;
        #endregion

        #region Enemies
        /// <summary>The living, controlled characters of the other teams.</summary>
        public IEnumerable<GameCharacter> GetEnemies()
        {
            // Without a manager there are no enemies.
            if (mManager == null)
            {
                yield break;
            }
            foreach (IGameCharacter lCharacter in mManager.GetGameCharacters(null))
            {
                // Characters that are not a GameCharacter become null here, and IsEnemy rejects
                // them.
                GameCharacter lOther = lCharacter as GameCharacter;
                if (IsEnemy(lOther))
                {
                    yield return lOther;
                }
            }
        }

        private bool IsEnemy(GameCharacter aOther)
        {
            // This excludes itself, the dead, its own team, and characters whose ControlMode is
            // NONE.
            return aOther != null && aOther != this && !aOther.IsDead && aOther.Team != mTeam
                && aOther.ControlMode != CONTROL_MODE.NONE;
        }

        /// <summary>The id of the character the CPU aims at (0 for none).</summary>
        public uint CpuEnemyId
        {
            get { return mCpuEnemyId; }
        }

        /// <summary>Makes the CPU aim at that character (0 for none).</summary>
        public void SetCpuEnemy(uint aId)
        {
            mCpuEnemyId = aId;
        }

        /// <summary>The living character the CPU aims at, if any.</summary>
        public IGameCharacter GetCpuEnemy()
        {
            GameCharacter lEnemy = GetCharacterById(mCpuEnemyId);
            // A dead target reads as none, but its id stays in mCpuEnemyId.
            if (lEnemy == null || lEnemy.IsDead)
            {
                return null;
            }
            return lEnemy;
        }

        /// <summary>The nearest enemy (horizontally, then in depth) with that alias (any alias for null).</summary>
        private GameCharacter GetNearestEnemy(string aAlias)
        {
            GameCharacter lNearest = null;
            float lNearestX = float.MaxValue;
            float lNearestZ = float.MaxValue;
            foreach (GameCharacter lEnemy in GetEnemies())
            {
                if (aAlias != null && !lEnemy.HasAlias(aAlias))
                {
                    continue;
                }
                float lDistanceX = Math.Abs(lEnemy.X - X);
                float lDistanceZ = Math.Abs(lEnemy.Z - Z);
                // Y is ignored. When both distances tie, the enemy found first is kept.
                if (lDistanceX < lNearestX || (lDistanceX == lNearestX && lDistanceZ < lNearestZ))
                {
                    lNearest = lEnemy;
                    lNearestX = lDistanceX;
                    lNearestZ = lDistanceZ;
                }
            }
            return lNearest;
        }

        /// <summary>Whether an enemy with that alias is within aDistance on each of the axes used.</summary>
        public bool IsNearToEnemy(string aAlias, float aDistance, bool aUseHorizontal, bool aUseVertical, bool aUseDepth)
        {
            return IsNearToEnemyWithFlags(aAlias, aDistance, aUseHorizontal, aUseVertical, aUseDepth, null);
        }

        /// <summary>As IsNearToEnemy, for enemies with any of aFlags enabled (any enemy for no flags).</summary>
        public bool IsNearToEnemyWithFlags(string aAlias, float aDistance, bool aUseHorizontal, bool aUseVertical, bool aUseDepth, string[] aFlags)
        {
            foreach (GameCharacter lEnemy in GetEnemies())
            {
                if (aAlias != null && !lEnemy.HasAlias(aAlias))
                {
                    continue;
                }
                // Only the enabled axes are checked, and the limit is inclusive. With no axis
                // enabled, every enemy with the alias is near.
                if ((aUseHorizontal && Math.Abs(lEnemy.X - X) > aDistance)
                    || (aUseVertical && Math.Abs(lEnemy.Y - Y) > aDistance)
                    || (aUseDepth && Math.Abs(lEnemy.Z - Z) > aDistance))
                {
                    continue;
                }
                if (aFlags == null || aFlags.Length == 0)
                {
                    return true;
                }
                // An enemy close enough but with none of the flags does not end the search; the
                // next enemy is tried.
                foreach (string lFlag in aFlags)
                {
                    if (lEnemy.IsAnyFlagEnabled(lFlag))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Faces the CPU enemy, or the nearest enemy with that alias.</summary>
        public void FaceToEnemy(string aAlias = null)
        {
            // A null alias aims at the CPU enemy, not at the nearest enemy.
            // FaceToNearestEnemy(null) takes the nearest of any alias instead.
            IGameCharacter lEnemy = aAlias == null ? GetCpuEnemy() : GetNearestEnemy(aAlias);
            if (lEnemy != null)
            {
                // Math.Sign is 0 when both X are equal, and that 0 is passed on as it is.
                SetSafeDirectionByValue(Math.Sign(lEnemy.X - X));
            }
        }

        public void FaceToNearestEnemy(string aAlias)
        {
            GameCharacter lEnemy = GetNearestEnemy(aAlias);
            if (lEnemy != null)
            {
                SetSafeDirectionByValue(Math.Sign(lEnemy.X - X));
            }
        }

        public bool IsFacingToEnemy(string aAlias)
        {
            GameCharacter lEnemy = GetNearestEnemy(aAlias);
            // An enemy at the same X counts as faced.
            return lEnemy != null && Math.Sign(lEnemy.X - X) != -DirectionValue;
        }

        /// <summary>
        /// Creates a character of this one's team at aPosition from this one (X forward), facing this one's
        /// facing times aDirection, in the state of key aInitialState; aActions are applied to it once started.
        /// </summary>
        public void CreateAlly(string aDescriptorKey, string aAlias, string aInitialState, Vector3D aPosition, int aDirection, IAction<GameCharacter>[] aActions)
        {
            // X is mirrored by DirectionValue, so a positive aPosition.X is in front. Casting to
            // int truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2. The new character
            // faces LEFT only when aDirection * DirectionValue is negative, so an aDirection of 0
            // always gives RIGHT.
            InitializationParameters lParams = new InitializationParameters(aDescriptorKey,
                RoundedX + (int)(aPosition.X * DirectionValue), RoundedY + (int)aPosition.Y, RoundedZ + (int)aPosition.Z,
                aDirection * DirectionValue < 0 ? FacingDirection.LEFT : FacingDirection.RIGHT,
                aInitialState, null, mTeam, aAlias, aActions);
            mManager.AddGameCharacter(lParams);
        }
        #endregion

        #region Chase
        /// <summary>
        /// While the chase is on, the character's velocity takes it to the chase position (FREE) or to its CPU
        /// enemy (CHARACTER_ID), plus the offset.
        /// </summary>
        public void SetChaseMode(CHASE_MODE aMode)
        {
            mChaseMode = aMode;
            // Any mode other than NONE also turns the chase on, and NONE turns it off.
            mUseChase = aMode != CHASE_MODE.NONE;
        }

        public CHASE_MODE ChaseMode
        {
            get { return mChaseMode; }
        }

        public bool UseChase
        {
            get { return mUseChase; }
            set { mUseChase = value; }
        }

        public void SetChasePosition(float aX, float aY, float aZ)
        {
            mChasePosition = new Vector3D(aX, aY, aZ);
            // This turns the chase on but leaves the mode. With the mode at NONE, nothing moves.
            mUseChase = true;
        }

        public Vector3D ChasePosition
        {
            get { return mChasePosition; }
        }

        public Vector3D ChasePositionOffset
        {
            get { return mChasePositionOffset; }
            set { mChasePositionOffset = value; }
        }

        public void SetChaseVel(float aVel)
        {
            mChaseVel = aVel;
        }

        public void SetChaseVelScale(float aScale)
        {
            mChaseVelScale = aScale;
        }

        /// <summary>Scale of the chase velocity in depth.</summary>
        public float ChaseZScale
        {
            get { return mChaseZScale; }
            set { mChaseZScale = value; }
        }

        public Vector3D GetChaseFinalPos()
        {
            if (mChaseMode == CHASE_MODE.CHARACTER_ID)
            {
                IGameCharacter lEnemy = GetCpuEnemy();
                if (lEnemy != null)
                {
                    return new Vector3D(lEnemy.X + mChasePositionOffset.X, lEnemy.Y + mChasePositionOffset.Y, lEnemy.Z + mChasePositionOffset.Z);
                }
            }
            // CHARACTER_ID with no living CPU enemy falls back to the chase position.
            return new Vector3D(mChasePosition.X + mChasePositionOffset.X, mChasePosition.Y + mChasePositionOffset.Y, mChasePosition.Z + mChasePositionOffset.Z);
        }

        public void FaceToChase()
        {
            SetSafeDirectionByValue(Math.Sign(GetChaseFinalPos().X - X));
        }

        private void UpdateChase()
        {
            // A zero or negative delta skips the update. GetChaseVel divides by the delta.
            if (!mUseChase || mChaseMode == CHASE_MODE.NONE || mCurrentDelta <= 0f)
            {
                return;
            }
            Vector3D lTarget = GetChaseFinalPos();
            float lVel = mChaseVel * mChaseVelScale;
            // Only X and Z velocities are set. Y keeps its value, even though the target has a Y.
            mVel.X = GetChaseVel(lTarget.X - X, lVel);
            mVel.Z = GetChaseVel(lTarget.Z - Z, lVel * mChaseZScale);
        }

        /// <summary>The velocity that covers aDistance at aVel without passing it in this update.</summary>
        private float GetChaseVel(float aDistance, float aVel)
        {
            // lStep is the distance covered this update. Example: vel 100, delta 0.016 and scale 1
            // give a step of 1.6. A distance of 1.0 returns 62.5 and lands exactly; a distance of
            // 5 returns 100.
            float lStep = aVel * mCurrentDelta * mStateVelScale;
            if (Math.Abs(aDistance) <= lStep)
            {
                // This is reached with lStep <= 0 only when both distance and step are 0.
                // Returning 0 avoids 0/0 when mStateVelScale is 0.
                return lStep <= 0f ? 0f : aDistance / (mCurrentDelta * mStateVelScale);
            }
            return Math.Sign(aDistance) * aVel;
        }
        #endregion
    }
}
