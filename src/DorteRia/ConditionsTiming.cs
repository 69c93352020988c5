/*
 * Supplies timing conditions in Conditions.Timing over named timers, the time spent in the current
 * state and the character's total lifetime. Threshold checks compare StateTime strictly, so a
 * value equal to the threshold reads false. The loop checks turn a running time into a repeating
 * true/false signal: true for the first loop length of each span twice that length, then false for
 * the next loop length.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Timing
        {
            // __________________________________________________
            public struct IsTimerRunning : ICondition<GameCharacter>
            {
                private string mTimerName;

                public IsTimerRunning(string aTimerName)
                {
                    this.mTimerName = aTimerName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsTimerRunning(mTimerName);
                }

                public override string ToString()
                {
                    return "IsTimerRunning(" + mTimerName + ")";
                }
            }

            // __________________________________________________
            public struct IsTimerEndNow : ICondition<GameCharacter>
            {
                private string mTimerName;

                public IsTimerEndNow(string aTimerName)
                {
                    this.mTimerName = aTimerName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsTimerEndNow(mTimerName);
                }

                public override string ToString()
                {
                    return "IsTimerEndNow(" + mTimerName + ")";
                }
            }
            
            // __________________________________________________
            public struct IsStateTimeGreaterThan : ICondition<GameCharacter>
            {
                /// <summary>
                /// Resolved per character on every evaluation; the float constructor wraps a fixed
                /// number in TriggerVariableNumber so both constructors share one path.
                /// </summary>
                private ITriggerVariable<float> mStateTime;

				public IsStateTimeGreaterThan(ITriggerVariable<float> aStateTime)
				{
					this.mStateTime = aStateTime;
				}

                public IsStateTimeGreaterThan(float aStateTime)
                {
                    this.mStateTime = new TriggerVariableNumber(aStateTime);
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Strict: with a threshold of 1.0, a StateTime of exactly 1.0 reads false.
                    return aObject.StateTime > mStateTime.GetValue(aObject);
                }

                public override string ToString()
                {
                    return "IsStateTimeGreaterThan(" + mStateTime + ")";
                }
            }
            
            // __________________________________________________
            public struct IsStateTimeGreaterThanValue : ICondition<GameCharacter>
            {
                private float mDefaultValue;
                private string mNumberName;

                public IsStateTimeGreaterThanValue(string aNumberName, float aDefaultValue = 0)
                {
                    this.mNumberName = aNumberName;
                    this.mDefaultValue = aDefaultValue;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // mDefaultValue, zero unless given, is passed as GetNum's second argument
                    // alongside the number name.
                    return aObject.StateTime > aObject.GetNum(mNumberName, mDefaultValue);
                }

                public override string ToString()
                {
                    return "IsStateTimeGreaterThanValue(" + mNumberName + " or " + mDefaultValue + ")";
                }
            }
   
            // __________________________________________________
            public struct IsStateTimeLoopOf : ICondition<GameCharacter>
            {
                private float mStateTimeLoopOf;
                private float mOffset;

                public IsStateTimeLoopOf(float aStateTimeLoopOf, float aTimeOffset = 0)
                {
                    this.mStateTimeLoopOf = aStateTimeLoopOf;
                    this.mOffset = aTimeOffset;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Example with loop 0.5 and offset 0: StateTime 0.3 gives 0.3 % 1.0 = 0.3 <
                    // 0.5, true; 0.7 is false; 1.2 wraps to 0.2, true again. A loop of 0 makes
                    // float % return NaN, so it always reads false.
                    return ((aObject.StateTime + mOffset) % (mStateTimeLoopOf * 2)) < mStateTimeLoopOf;
                }

                public override string ToString()
                {
                    return "IsStateTimeLoopOf(" + mStateTimeLoopOf + " whit " + mOffset + " offset)";
                }
            }

			// __________________________________________________
			public struct IsLifeTimeLoopOf : ICondition<GameCharacter>
			{
				private float mLifeTimeLoopOf;
				private float mOffset;
				/// <summary>
				/// mExact selects between the delta-based test and the half-period test below.
				/// </summary>
				private bool mExact;

				public IsLifeTimeLoopOf(float aLifeTimeLoopOf, bool aExact, float aTimeOffset = 0)
				{
					this.mLifeTimeLoopOf = aLifeTimeLoopOf;
					this.mOffset = aTimeOffset;
					this.mExact = aExact;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					if (mExact == true) {
						// Hands the offset lifetime, this frame's CurrentDelta and the loop length
						// to MathBasics.PassedTimeLoop and returns its answer unchanged.
						return MathBasics.PassedTimeLoop(aObject.TotalLifeTime + mOffset, aObject.CurrentDelta, mLifeTimeLoopOf);
					} else {
						// Same half-period square wave as IsStateTimeLoopOf, but driven by
						// TotalLifeTime, so it keeps its phase across state changes.
						return ((aObject.TotalLifeTime + mOffset) % (mLifeTimeLoopOf * 2)) < mLifeTimeLoopOf;
					}
				}

				public override string ToString()
				{
					return "IsLifeTimeLoopOf(" + mLifeTimeLoopOf + " whit " + mOffset + " offset)";
				}
			}
        }
    }
    // ____________________________________________________________________________________
}
