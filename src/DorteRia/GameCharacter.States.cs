/*
 * Runs the character's state machine: a current state plus two side states, persistent and
 * control, whose triggers fire alongside it. Requests only record a pending state; ApplyNextStates
 * later starts it. StartState resets what lives for one state (temp flags, permission overrides,
 * interaction request, speed scale, animation displacement), then runs the start actions and the
 * request's own actions. Keys go through mStateDictionary to names, and names through
 * mDataContainer to shared StateDescriptors, while each RunningState keeps this character's own
 * trigger counts.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Nested Types
        /// <summary>
        /// A state this character runs, with its own count of the times each trigger fired
        /// (the StateDescriptors and their triggers are shared by all the characters).
        /// </summary>
        private class RunningState
        {
            public readonly StateDescriptor<GameCharacter, StateDef> Descriptor;
            public readonly List<Trigger<GameCharacter>> Triggers;
            /// <summary>
            /// Counts and AppliedStamps line up with Triggers by index.
            /// </summary>
            public readonly int[] Counts;
            public readonly long[] AppliedStamps;

            public RunningState(StateDescriptor<GameCharacter, StateDef> aDescriptor)
            {
                Descriptor = aDescriptor;
                // The list is copied, but the triggers in it are the descriptor's own objects.
                Triggers = new List<Trigger<GameCharacter>>(aDescriptor.Triggers);
                Counts = new int[Triggers.Count];
                AppliedStamps = new long[Triggers.Count];
                for (int lIt1 = 0; lIt1 < AppliedStamps.Length; ++lIt1)
                {
                    // -1 marks a trigger that has not yet fired in this run of the state.
                    AppliedStamps[lIt1] = -1;
                }
            }

            public int IndexOf(string aTriggerName)
            {
                // When names repeat, the first trigger with that name wins.
                for (int lIt1 = 0; lIt1 < Triggers.Count; ++lIt1)
                {
                    if (Triggers[lIt1].Name == aTriggerName)
                    {
                        return lIt1;
                    }
                }
                return -1;
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Caps how many states one ApplyNextStates call may start when start actions keep
        /// requesting further states.
        /// </summary>
        private const int MAX_CHAINED_STATE_CHANGES = 16;

        /// <summary>
        /// Maps this character's state keys to state names; while it is null, every key lookup
        /// fails.
        /// </summary>
        private IDictionary<string, string> mStateDictionary;
        private RunningState mCurrent;
        private RunningState mPersistent;
        private RunningState mControl;
        private string mPreviousStateName;
        private float mStateTime;

        /// <summary>
        /// The pending request; a later request overwrites it unless that request is plain and this
        /// one is forced.
        /// </summary>
        private StateDescriptor<GameCharacter, StateDef> mNextState;
        private IAction<GameCharacter>[] mNextStateActions;
        private bool mNextStateForced;

        /// <summary>
        /// These overrides of the current state's permissions are cleared by StartState, so they
        /// last only as long as that state.
        /// </summary>
        private HashSet<string> mExtraPermittedTypes = new HashSet<string>();
        private HashSet<string> mExtraPermittedStates = new HashSet<string>();
        private HashSet<string> mForbiddenStates = new HashSet<string>();
        /// <summary>
        /// Not cleared on a state change; an entry stays until the same id is set again.
        /// </summary>
        private Dictionary<string, IAction<GameCharacter>> mBehaviors = new Dictionary<string, IAction<GameCharacter>>();
        #endregion

        #region Current State
        public StateDescriptor<GameCharacter, StateDef> CurrentState
        {
            get { return mCurrent == null ? null : mCurrent.Descriptor; }
        }

        /// <summary>Time spent in the current state (hit-stop excluded).</summary>
        public float StateTime
        {
            get { return mStateTime; }
        }

        /// <summary>The name of the state before the current one.</summary>
        public string GetPreviousState()
        {
            return mPreviousStateName;
        }

        /// <summary>Whether a state was requested and will start at the end of this update.</summary>
        public bool HasNextState()
        {
            return mNextState != null;
        }

        public IDictionary<string, string> StateDictionary
        {
            get { return mStateDictionary; }
        }
        #endregion

        #region Requests
        public void RequestState(string aStateKey)
        {
            // An unknown key throws KeyNotFoundException from GetStateName before any request is
            // recorded.
            RequestStateLiteral(GetStateName(aStateKey), false);
        }

        public void ForceRequestState(string aStateKey)
        {
            RequestStateLiteral(GetStateName(aStateKey), true);
        }

        public void RequestStateWithActions(string aStateKey, params IAction<GameCharacter>[] aActions)
        {
            RequestStateLiteral(GetStateName(aStateKey), false, aActions);
        }

        public void ForceRequestStateWithActions(string aStateKey, params IAction<GameCharacter>[] aActions)
        {
            RequestStateLiteral(GetStateName(aStateKey), true, aActions);
        }

        /// <summary>
        /// Asks for the state of that name, which starts at the end of the current update: its start actions run,
        /// then aActions. A later request replaces this one, but a plain request never replaces a forced one.
        /// </summary>
        public void RequestStateLiteral(string aStateName, bool aForce = false, params IAction<GameCharacter>[] aActions)
        {
            // The lookup comes before the forced check, so an unknown name throws even when the
            // request would be dropped.
            StateDescriptor<GameCharacter, StateDef> lState = GetStateByNameLiteral(aStateName);
            // Forced A, then plain B, keeps A pending; a forced C after that replaces A.
            if (!aForce && mNextState != null && mNextStateForced)
            {
                return;
            }
            mNextState = lState;
            mNextStateActions = aActions;
            mNextStateForced = aForce;
        }

        private void ApplyNextStates()
        {
            int lChanges = 0;
            while (mNextState != null && !mDead && lChanges < MAX_CHAINED_STATE_CHANGES)
            {
                StateDescriptor<GameCharacter, StateDef> lState = mNextState;
                IAction<GameCharacter>[] lActions = mNextStateActions;
                // The pending request is cleared before its state starts, so a request made by the
                // start actions becomes the next pending one and this loop starts it as well.
                // After 16 starts, any request still pending waits for the next call; a dead
                // character starts none.
                mNextState = null;
                mNextStateActions = null;
                mNextStateForced = false;
                StartState(lState, lActions);
                lChanges++;
            }
        }

        private void StartState(StateDescriptor<GameCharacter, StateDef> aState, IAction<GameCharacter>[] aActions)
        {
            // The name is read before mCurrent is replaced; the first state ever started leaves it
            // null.
            mPreviousStateName = mCurrent == null ? null : mCurrent.Descriptor.Name;
            // A new RunningState resets every trigger count and stamp, even when the same state
            // starts again.
            mCurrent = new RunningState(aState);
            mStateTime = 0f;

            mTempFlags.Clear();
            mExtraPermittedTypes.Clear();
            mExtraPermittedStates.Clear();
            mForbiddenStates.Clear();
            // Dropping the request and bumping the serial makes the characters that ignored the
            // old request reachable again (see IsVulnerableTo).
            mInteractionRequest = null;
            mInteractionSerial++;
            mStateVelScale = aState.Data.SpeedScale;
            mUseAnimDisplacement = true;
            mUseAnimForwardDisplacement = true;
            mSpritePriority = aState.Data.SpritePriority;
            RemoveSingleStateEmitters();

            if (!string.IsNullOrEmpty(aState.Data.InitialAnimation))
            {
                TrySetAnim(aState.Data.InitialAnimation);
            }

            // The event runs after the resets and the initial animation but before the start
            // actions.
            if (mDescriptor.OnChangeStateEvent != null)
            {
                mDescriptor.OnChangeStateEvent(this);
            }

            ApplyActions(aState.StartActions);
            // The request's own actions run last, so they can override what the start actions set.
            if (aActions != null)
            {
                ApplyActions(aActions);
            }
        }

        private void StartPersistentState()
        {
            mPersistent = StartSideState(mDescriptor.PersistentState);
        }

        private void StartControlState()
        {
            string lKey = null;
            // HUMAN and PLAYER share the human control state; any other mode gets no control
            // state.
            if (mControlMode == CONTROL_MODE.HUMAN || mControlMode == CONTROL_MODE.PLAYER)
            {
                lKey = mDescriptor.HumanControlState;
            }
            else if (mControlMode == CONTROL_MODE.CPU)
            {
                lKey = mDescriptor.CpuControlState;
            }
            mControl = StartSideState(lKey);
        }

        /// <summary>A state whose triggers run along with the current state's ones.</summary>
        private RunningState StartSideState(string aStateKey)
        {
            // A null key gives no side state, which ProcessTriggers skips.
            if (aStateKey == null)
            {
                return null;
            }
            // Unlike StartState, this resets nothing of the current state; it only runs the side
            // state's start actions.
            RunningState lState = new RunningState(GetStateByName(aStateKey));
            ApplyActions(lState.Descriptor.StartActions);
            return lState;
        }

        private void ApplyActions(IEnumerable<IAction<GameCharacter>> aActions)
        {
            foreach (IAction<GameCharacter> lAction in aActions)
            {
                lAction.Apply(this);
            }
        }
        #endregion

        #region Triggers
        /// <summary>
        /// Fires, in order, the triggers whose condition holds: the persistent state's, the control state's
        /// and the current state's. A finite trigger fires at most its Times while its state lasts.
        /// </summary>
        private void ProcessTriggers()
        {
            SwapFirstEnabledAnimFlags();
            ProcessTriggers(mPersistent);
            ProcessTriggers(mControl);
            ProcessTriggers(mCurrent);
        }

        private void ProcessTriggers(RunningState aState)
        {
            if (aState == null)
            {
                return;
            }
            // The loop stops as soon as the character is dead. A state request made by a trigger
            // only sets the pending state, so the remaining triggers of this list still run.
            for (int lIt1 = 0; lIt1 < aState.Triggers.Count && !mDead; ++lIt1)
            {
                Trigger<GameCharacter> lTrigger = aState.Triggers[lIt1];
                // With Times 2, the trigger can fire on two updates and is then skipped until its
                // state starts again; an update on which it does not fire uses up no time.
                if (lTrigger.IsFinite && aState.Counts[lIt1] >= lTrigger.Times)
                {
                    continue;
                }
                if (lTrigger.Process(this))
                {
                    aState.Counts[lIt1]++;
                    // The stamp lets WasTriggerAppliedNow tell this update's firings from older
                    // ones.
                    aState.AppliedStamps[lIt1] = mUpdateCount;
                }
            }
        }

        /// <summary>Whether the named trigger already fired all its times in its state.</summary>
        public bool WasTriggerConsumed(string aTriggerName)
        {
            RunningState lState;
            int lIndex = FindTrigger(aTriggerName, out lState);
            if (lIndex < 0)
            {
                // An unknown name gives false, and so does an infinite trigger.
                return false;
            }
            Trigger<GameCharacter> lTrigger = lState.Triggers[lIndex];
            return lTrigger.IsFinite && lState.Counts[lIndex] >= lTrigger.Times;
        }

        /// <summary>Whether the named trigger fired during this update.</summary>
        public bool WasTriggerAppliedNow(string aTriggerName)
        {
            RunningState lState;
            int lIndex = FindTrigger(aTriggerName, out lState);
            return lIndex >= 0 && lState.AppliedStamps[lIndex] == mUpdateCount;
        }

        private int FindTrigger(string aTriggerName, out RunningState aState)
        {
            // Searches current, persistent, control (not the firing order) and returns the first
            // match, so a name in the current state hides the same name in a side state.
            foreach (RunningState lState in new RunningState[] { mCurrent, mPersistent, mControl })
            {
                if (lState == null)
                {
                    continue;
                }
                int lIndex = lState.IndexOf(aTriggerName);
                if (lIndex >= 0)
                {
                    aState = lState;
                    return lIndex;
                }
            }
            aState = null;
            return -1;
        }
        #endregion

        #region Lookups
        public bool HasStateKey(string aStateKey)
        {
            return mStateDictionary != null && mStateDictionary.ContainsKey(aStateKey);
        }

        public bool ContainsStateKey(string aStateKey)
        {
            return HasStateKey(aStateKey);
        }

        public bool IsStateEquals(string aStateKey)
        {
            // Compares names, so two keys mapped to the same name both match; an unknown key
            // throws.
            return mCurrent != null && mCurrent.Descriptor.Name == GetStateName(aStateKey);
        }

        /// <summary>As IsStateEquals, false for a key the dictionary doesn't have.</summary>
        public bool IsStateEqualsSafe(string aStateKey)
        {
            return HasStateKey(aStateKey) && IsStateEquals(aStateKey);
        }

        public StateDescriptor<GameCharacter, StateDef> GetStateByName(string aStateKey)
        {
            return GetStateByNameLiteral(GetStateName(aStateKey));
        }

        public StateDescriptor<GameCharacter, StateDef> GetStateByNameLiteral(string aStateName)
        {
            // A null from the container becomes an ArgumentException naming the state.
            StateDescriptor<GameCharacter, StateDef> lState = mDataContainer.GetGameCharacterState(aStateName);
            if (lState == null)
            {
                throw new ArgumentException("There is no state named \"" + aStateName + "\".");
            }
            return lState;
        }

        private string GetStateName(string aStateKey)
        {
            string lName;
            if (mStateDictionary == null || !mStateDictionary.TryGetValue(aStateKey, out lName))
            {
                throw new KeyNotFoundException("The state dictionary of \"" + mDescriptor.Name + "\" has no key \"" + aStateKey + "\".");
            }
            return lName;
        }
        #endregion

        #region Permissions
        /// <summary>Whether the current state lets the character go to states of that category.</summary>
        public bool IsPermittedType(string aCategory)
        {
            if (mExtraPermittedTypes.Contains(aCategory))
            {
                return true;
            }
            return mCurrent != null && mCurrent.Descriptor.PermittedCategories.Contains(aCategory);
        }

        /// <summary>Whether the current state lets the character go to the state of that key.</summary>
        public bool IsPermittedState(string aStateKey)
        {
            // Checked in order: an unknown key gives false, a forbidden name false, an
            // extra-permitted name true, and otherwise the state's category goes to
            // IsPermittedType.
            if (!HasStateKey(aStateKey))
            {
                return false;
            }
            string lName = GetStateName(aStateKey);
            if (mForbiddenStates.Contains(lName))
            {
                return false;
            }
            if (mExtraPermittedStates.Contains(lName))
            {
                return true;
            }
            return IsPermittedType(GetStateByNameLiteral(lName).GetCategory());
        }

        /// <summary>Permits, until the state ends, the states of those keys (or names).</summary>
        public void AddPermittedStatesByName(string[] aStateKeys)
        {
            foreach (string lKey in aStateKeys)
            {
                // A string that is not a key in the dictionary is used as a name. Taking it out of
                // the forbidden set keeps the two sets apart, so the latest call on a name
                // decides.
                string lName = HasStateKey(lKey) ? GetStateName(lKey) : lKey;
                mForbiddenStates.Remove(lName);
                mExtraPermittedStates.Add(lName);
            }
        }

        /// <summary>Forbids, until the state ends, the states of those keys (or names).</summary>
        public void RemovePermittedStateByName(string[] aStateKeys)
        {
            foreach (string lKey in aStateKeys)
            {
                string lName = HasStateKey(lKey) ? GetStateName(lKey) : lKey;
                mExtraPermittedStates.Remove(lName);
                mForbiddenStates.Add(lName);
            }
        }

        public void AddPermittedTypesToCurrentState(string[] aCategories)
        {
            foreach (string lCategory in aCategories)
            {
                mExtraPermittedTypes.Add(lCategory);
            }
        }

        public void RemoveExtraPermittedTypesToCurrentState(string[] aCategories)
        {
            foreach (string lCategory in aCategories)
            {
                mExtraPermittedTypes.Remove(lCategory);
            }
        }

        public bool IsStateFlagEnabled(string aFlag)
        {
            return mCurrent != null && mCurrent.Descriptor.HasFlag(aFlag);
        }
        #endregion

        #region Behaviors
        public void SetBehavior(string aBehaviorId, IAction<GameCharacter> aBehavior)
        {
            mBehaviors[aBehaviorId] = aBehavior;
        }

        public bool HasBehavior(string aBehaviorId)
        {
            return mBehaviors.ContainsKey(aBehaviorId);
        }

        public void PerformBehavior(string aBehaviorId)
        {
            IAction<GameCharacter> lBehavior;
            if (!mBehaviors.TryGetValue(aBehaviorId, out lBehavior))
            {
                // Unlike TryPerformBehavior, a missing id throws here.
                throw new KeyNotFoundException("The character \"" + mDescriptor.Name + "\" has no behavior \"" + aBehaviorId + "\".");
            }
            lBehavior.Apply(this);
        }

        public void TryPerformBehavior(string aBehaviorId)
        {
            IAction<GameCharacter> lBehavior;
            if (mBehaviors.TryGetValue(aBehaviorId, out lBehavior))
            {
                lBehavior.Apply(this);
            }
        }
        #endregion
    }
}
