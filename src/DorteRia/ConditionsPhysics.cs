/*
 * Supplies physics conditions in Conditions.Physics that read a GameCharacter's floor support,
 * falling, wall and limit contact, field bounds, velocity and pause time. Most forward to a
 * parameterless GameCharacter query, so their behaviour is set entirely there; the velocity and
 * pause checks instead compare the character's fields against a threshold fixed at construction.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Physics
        {
            // __________________________________________________
            public struct IsSupportedByFloor : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsSupportedByFloor();
                }

                public override string ToString()
                {
                    return "IsSupportedByFloor";
                }
            }

            // __________________________________________________
            public struct IsFallingToFloor : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsFallingToFloor();
                }
            }

            // __________________________________________________
            public struct IsAgainstForwardWall : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAgainstForwardWall();
                }

                public override string ToString()
                {
                    return "IsAgainstForwardWall";
                }
            }

            // __________________________________________________
            public struct IsAgainstForwardLimit : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAgainstForwardLimit();
                }

                public override string ToString()
                {
                    return "IsAgainstForwardLimit";
                }
            }

            // __________________________________________________
            public struct IsAgainstBackWall : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAgainstBackWall();
                }

                public override string ToString()
                {
                    return "IsAgainstBackWall";
                }
            }

			// __________________________________________________
			public struct IsOutOfFieldBounds : ICondition<GameCharacter>
			{
				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.IsOutOfFieldBounds();
				}

				public override string ToString()
				{
					return "IsOutOfFieldBounds";
				}
			}

            // __________________________________________________
            public struct IsVelYGreaterThan : ICondition<GameCharacter>
            {
                /// <summary>
                /// Threshold fixed at construction; compared against the current vertical velocity.
                /// </summary>
                private float mValue;

                public IsVelYGreaterThan(float aValue)
                {
                    this.mValue = aValue;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Compares raw VelY with no direction adjustment, unlike IsVelXGreaterThan;
                    // strict, so equality reads false.
                    return aObject.VelY > mValue;
                }

                public override string ToString()
                {
                    return "IsVelYGreaterThan{" + mValue + "}";
                }
            }

			// __________________________________________________
			public struct IsVelXGreaterThan : ICondition<GameCharacter>
			{
				private float mValue;

				public IsVelXGreaterThan(float aValue)
				{
					this.mValue = aValue;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					// Multiplies by DirectionValue first: with VelX -3 and DirectionValue -1 the
					// test compares 3, so 3 > 2 reads true while raw VelX would not.
					return aObject.VelX * aObject.DirectionValue > mValue;
				}

				public override string ToString()
				{
					return "IsVelXGreaterThan{" + mValue + "}";
				}
			}

			// __________________________________________________
			public struct IsInPauseTime : ICondition<GameCharacter>
			{
				public bool IsTrue(GameCharacter aObject)
				{
					// True only while PauseTime is positive; zero or negative reads false.
					return (aObject.PauseTime > 0);
				}

				public override string ToString()
				{
					return "IsInPauseTime";
				}
			}
        }
    }
    // ____________________________________________________________________________________
}
