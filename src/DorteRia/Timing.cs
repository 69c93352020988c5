/*
 * Defines a timing action that starts a named timer on a GameCharacter, with its length in seconds
 * taken from a trigger variable when the action is applied.
 */
#region Using Statements

using System;

using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;

#endregion

namespace DorteRia
{
    public static partial class Actions
    {
        public static class Timing
        {
            public struct AddTimer : IAction<GameCharacter>
            {
                private String mTimerName;
                private ITriggerVariable<float> mSeconds;
                private bool mUseRealTime;
                /// <summary>
                /// The literal seconds are wrapped in a number variable. By default the timer uses
                /// scaled time; passing true selects real time, which ToString shows as GlobalMode.
                /// </summary>
                public AddTimer(String aTimerName, float aSeconds, bool aUseRealTime = false)
                {
                    mTimerName = aTimerName;
                    mSeconds = new TriggerVariableNumber(aSeconds);
                    mUseRealTime = aUseRealTime;
                }

                public AddTimer(String aTimerName, ITriggerVariable<float> aSeconds, bool aUseRealTime = false)
                {
                    mTimerName = aTimerName;
                    mSeconds = aSeconds;
                    mUseRealTime = aUseRealTime;
                }

                public void Apply(GameCharacter aObject)
                {
                    // The duration is resolved against the character on each Apply, so a timer
                    // built from a variable can get a different length each time.
                    aObject.AddTimer(mTimerName, mSeconds.GetValue(aObject), mUseRealTime);
                }

                public override string ToString()
                {
                    return "AddTimer(" + mTimerName + ", " + mSeconds + " seconds, " + ((mUseRealTime) ? "GlobalMode" : "TimeScaledMode") + ")";
                }
            }
        }
    }
}
