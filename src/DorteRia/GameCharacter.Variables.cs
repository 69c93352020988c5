/*
 * Stores the character's scripted state as named values: permanent, temp and tick flags, floats,
 * strings, typed objects, remembered character ids and countdown timers. Tick flags and timers are
 * stamped with mUpdateCount, the update counter that Update increments at its start. Both are
 * pruned once that counter has moved past their stamp, so they survive the update that set them
 * and the reads of the next one. Update calls UpdateTimers early and ClearOldTickFlags last. Both
 * collect keys into reused lists before removing them, because a Dictionary cannot be changed
 * while it is being enumerated.
 */
using System;
using System.Collections.Generic;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Nested Types
        /// <summary>
        /// Countdown state of one named timer. EndStamp holds the number of the update in which the
        /// timer reached zero, and stays -1 until then.
        /// </summary>
        private class Timer
        {
            public float TimeLeft;
            public bool RealTime;
            public long EndStamp = -1;
        }
        #endregion

        #region Members
        private HashSet<string> mFlags = new HashSet<string>();
        private HashSet<string> mTempFlags = new HashSet<string>();
        /// <summary>
        /// Maps each tick flag to the number of the update it was set in. ClearOldTickFlags drops
        /// entries older than the current update.
        /// </summary>
        private Dictionary<string, long> mTickFlags = new Dictionary<string, long>();
        /// <summary>
        /// Scratch list that is cleared and refilled on each call, so ClearOldTickFlags allocates
        /// no new list per update.
        /// </summary>
        private List<string> mTickFlagsToRemove = new List<string>();

        private Dictionary<string, float> mNums = new Dictionary<string, float>();
        private Dictionary<string, string> mProperties = new Dictionary<string, string>();
        private Dictionary<string, object> mVars = new Dictionary<string, object>();
        /// <summary>
        /// Maps names to character ids. GetMemorizedId returns 0 by default, and GetCharacterById
        /// treats 0 as no character.
        /// </summary>
        private Dictionary<string, uint> mMemorizedIds = new Dictionary<string, uint>();

        private Dictionary<string, Timer> mTimers = new Dictionary<string, Timer>();
        /// <summary>
        /// Scratch list of timer names to remove, filled and emptied inside UpdateTimers.
        /// </summary>
        private List<string> mTimersToRemove = new List<string>();
        #endregion

        #region Flags
        /// <summary>A flag of the character, kept until it is disabled.</summary>
        public void SetFlag(string aFlag, bool aEnabled = true)
        {
            // Adding an existing flag or removing a missing one changes nothing, so callers need
            // no prior check.
            if (aEnabled)
            {
                mFlags.Add(aFlag);
            }
            else
            {
                mFlags.Remove(aFlag);
            }
        }

        /// <summary>A flag that ends with the current state.</summary>
        public void SetTempFlag(string aFlag, bool aEnabled = true)
        {
            if (aEnabled)
            {
                mTempFlags.Add(aFlag);
            }
            else
            {
                mTempFlags.Remove(aFlag);
            }
        }

        /// <summary>
        /// A flag that lasts one frame: until the end of the next update of the character
        /// (so a flag set by a trigger is still seen by the collisions of the next frame).
        /// </summary>
        public void SetTickFlag(string aFlag, bool aEnabled)
        {
            if (aEnabled)
            {
                // Stamps the flag with the current update number, and setting it again refreshes
                // the stamp. Example: a flag set during update 7 is still there at the end of
                // update 7, since 7 is not below 7, and is removed at the end of update 8.
                mTickFlags[aFlag] = mUpdateCount;
            }
            else
            {
                mTickFlags.Remove(aFlag);
            }
        }

        public bool IsFlagEnabled(string aFlag)
        {
            return mFlags.Contains(aFlag);
        }

        public bool IsFlagEnabled(string aFlag, FlagType aType)
        {
            switch (aType)
            {
                case FlagType.STATE:
                    return IsStateFlagEnabled(aFlag);
                case FlagType.TEMP:
                    return IsTempFlagEnabled(aFlag);
                case FlagType.TICK:
                    return IsTickFlagEnabled(aFlag);
                default:
                    // CHARACTER, and any value not listed above, reads the permanent flags set by
                    // SetFlag.
                    return IsFlagEnabled(aFlag);
            }
        }

        public bool IsTempFlagEnabled(string aFlag)
        {
            return mTempFlags.Contains(aFlag);
        }

        public bool IsTickFlagEnabled(string aFlag)
        {
            return mTickFlags.ContainsKey(aFlag);
        }

        /// <summary>Whether the flag is enabled in any of its kinds: normal, temp, tick or state.</summary>
        public bool IsAnyFlagEnabled(string aFlag)
        {
            // The || chain stops at the first set that holds the flag, so the state lookup runs
            // only when the three local sets all miss.
            return mFlags.Contains(aFlag) || mTempFlags.Contains(aFlag) || mTickFlags.ContainsKey(aFlag) || IsStateFlagEnabled(aFlag);
        }

        private void ClearOldTickFlags()
        {
            mTickFlagsToRemove.Clear();
            foreach (KeyValuePair<string, long> lFlag in mTickFlags)
            {
                // Only stamps older than the current update are dropped, so a flag set during this
                // update survives to the end of the next one.
                if (lFlag.Value < mUpdateCount)
                {
                    mTickFlagsToRemove.Add(lFlag.Key);
                }
            }
            // Removal runs in a second loop because removing from mTickFlags inside its own
            // foreach would throw InvalidOperationException.
            foreach (string lFlag in mTickFlagsToRemove)
            {
                mTickFlags.Remove(lFlag);
            }
        }
        #endregion

        #region Numbers
        public void SetNum(string aName, float aValue)
        {
            mNums[aName] = aValue;
        }

        public void SetNumRelative(string aName, float aAmount)
        {
            // A missing number counts as 0 before the amount is added; for example, adding 5 to an
            // unset "hp" stores 5.
            mNums[aName] = GetNum(aName) + aAmount;
        }

        public float GetNum(string aName, float aDefaultValue = 0f)
        {
            float lValue;
            if (mNums.TryGetValue(aName, out lValue))
            {
                return lValue;
            }
            return aDefaultValue;
        }

        public bool HasNum(string aName)
        {
            return mNums.ContainsKey(aName);
        }
        #endregion

        #region Properties
        public void SetProperty(string aName, string aValue)
        {
            mProperties[aName] = aValue;
        }

        public string GetProperty(string aName, string aDefaultValue = "")
        {
            string lValue;
            if (mProperties.TryGetValue(aName, out lValue))
            {
                return lValue;
            }
            return aDefaultValue;
        }

        public bool HasProperty(string aName)
        {
            return mProperties.ContainsKey(aName);
        }

        public bool IsPropertyEquals(string aName, string aValue)
        {
            string lValue;
            // A missing property gives false even when aValue equals the default that GetProperty
            // would return.
            return mProperties.TryGetValue(aName, out lValue) && lValue == aValue;
        }

        public void RemoveProperty(string aName)
        {
            mProperties.Remove(aName);
        }
        #endregion

        #region Typed Variables
        public bool IsVarExists(string aName)
        {
            return mVars.ContainsKey(aName);
        }

        public void VarStore<T>(string aName, T aValue)
        {
            mVars[aName] = aValue;
        }

        /// <summary>The stored value, or the default of T when there is none of that type.</summary>
        public T VarTryGetValue<T>(string aName)
        {
            object lValue;
            // The is check fails both for a stored null and for a value of another type, and both
            // give default(T). For example, an int stored under a name and read as float returns
            // 0, since a boxed int is not a float.
            if (mVars.TryGetValue(aName, out lValue) && lValue is T)
            {
                return (T)lValue;
            }
            return default(T);
        }
        #endregion

        #region Memorized Ids
        public void MemorizeId(string aName, uint aId)
        {
            // Writes the same dictionary entry as SetMemorizedId, replacing any id already stored
            // under that name.
            mMemorizedIds[aName] = aId;
        }

        public void SetMemorizedId(string aName, uint aId)
        {
            mMemorizedIds[aName] = aId;
        }

        public uint GetMemorizedId(string aName, uint aDefaultId = 0)
        {
            uint lId;
            if (mMemorizedIds.TryGetValue(aName, out lId))
            {
                return lId;
            }
            return aDefaultId;
        }

        public bool HasMemorizedId(string aName)
        {
            return mMemorizedIds.ContainsKey(aName);
        }

        public void ClearMemorizedId(string aName)
        {
            mMemorizedIds.Remove(aName);
        }
        #endregion

        #region Timers
        /// <summary>
        /// Starts (or restarts) a timer. A real time timer runs through hit-stops; the others stop with the character.
        /// </summary>
        public void AddTimer(string aName, float aSeconds, bool aRealTime = false)
        {
            Timer lTimer = new Timer();
            lTimer.TimeLeft = aSeconds;
            lTimer.RealTime = aRealTime;
            // A timer of zero or fewer seconds ends at once. Stamping the current update makes
            // IsTimerEndNow true straight away, and UpdateTimers removes the timer during the next
            // update.
            if (aSeconds <= 0f)
            {
                lTimer.EndStamp = mUpdateCount;
            }
            // Replacing the entry with a fresh Timer also resets the end stamp when a timer is
            // restarted.
            mTimers[aName] = lTimer;
        }

        public bool IsTimerRunning(string aName)
        {
            Timer lTimer;
            return mTimers.TryGetValue(aName, out lTimer) && lTimer.TimeLeft > 0f;
        }

        /// <summary>Whether the timer ran out during this update.</summary>
        public bool IsTimerEndNow(string aName)
        {
            Timer lTimer;
            // True from the update in which the timer hit zero until UpdateTimers removes the
            // entry during the next update.
            return mTimers.TryGetValue(aName, out lTimer) && lTimer.EndStamp == mUpdateCount;
        }

        public float TryGetTimerLeftNum(string aName)
        {
            Timer lTimer;
            if (mTimers.TryGetValue(aName, out lTimer))
            {
                // A timer that overshot zero, for example at -0.1, reports 0.
                return Math.Max(0f, lTimer.TimeLeft);
            }
            return 0f;
        }

        private void UpdateTimers(float aDelta, bool aPaused)
        {
            mTimersToRemove.Clear();
            foreach (KeyValuePair<string, Timer> lEntry in mTimers)
            {
                Timer lTimer = lEntry.Value;
                // An ended timer is not counted down again. It is removed once the update that
                // ended it is over, that is, when its EndStamp is below the new count.
                if (lTimer.TimeLeft <= 0f)
                {
                    if (lTimer.EndStamp < mUpdateCount)
                    {
                        mTimersToRemove.Add(lEntry.Key);
                    }
                    continue;
                }
                // During a pause only real time timers keep counting down.
                if (aPaused && !lTimer.RealTime)
                {
                    continue;
                }
                lTimer.TimeLeft -= aDelta;
                // Example: a 0.5 second timer with deltas of 0.2 drops to 0.3, then 0.1, then
                // -0.1. The third update stamps the end and the fourth removes the timer.
                if (lTimer.TimeLeft <= 0f)
                {
                    lTimer.EndStamp = mUpdateCount;
                }
            }
            // Removal happens after the loop because changing mTimers while enumerating it would
            // throw InvalidOperationException.
            foreach (string lName in mTimersToRemove)
            {
                mTimers.Remove(lName);
            }
        }
        #endregion
    }
}
