/*
 * Supplies gameplay conditions in Conditions.Gameplay for state, trigger, behavior, component,
 * flag, property, number and death checks on a GameCharacter. Each struct captures its arguments
 * at construction and, in IsTrue, forwards them to the matching GameCharacter query or compares
 * one of its values, so the answer reflects the character at call time. Several take an
 * ITriggerVariable and resolve it with GetValue on the same character before querying, which lets
 * the compared name depend on that character; their string overloads wrap a literal in
 * TriggerVariableString instead. ToString returns a readable label built from the stored settings.
 */
using System.Xml.Serialization;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Gameplay
        {
            // __________________________________________________
            public struct IsPermittedState : ICondition<GameCharacter>
            {
                private ITriggerVariable<string> mState;

				public IsPermittedState(ITriggerVariable<string> aState)
				{
					this.mState = aState;
				}

                public IsPermittedState(string aStateName)
                {
					// Wrapping the literal gives mState a non-null variable, so IsTrue calls
					// GetValue the same way whichever constructor was used.
					mState = new TriggerVariableString(null, aStateName);
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsPermittedState(mState.GetValue(aObject));
                }

                public override string ToString()
                {
					// The label reads IsStatePermitted, which differs from the struct name, so
					// text searches for it must use that spelling.
					return "IsStatePermitted{" + mState + "}";
                }
            }

			// __________________________________________________
			public struct IsPermittedType : ICondition<GameCharacter>
			{
				private string mStateType;

				public IsPermittedType(string aStateType)
				{
					this.mStateType = aStateType;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.IsPermittedType(mStateType);
				}

				public override string ToString()
				{
					return "IsPermittedType{" + mStateType + "}";
				}
			}

			// __________________________________________________
			public struct IsStateEquals : ICondition<GameCharacter>
			{
				private string mState;

				public IsStateEquals(string aState)
				{
					this.mState = aState;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.IsStateEquals(mState);
				}

				public override string ToString()
				{
					return "IsStateEquals{" + mState + "}";
				}
			}

            // __________________________________________________
            public struct ContainsStateKey : ICondition<GameCharacter>
            {
                private ITriggerVariable<string> mStateKey;

				public ContainsStateKey(ITriggerVariable<string> aStateKey)
				{
					this.mStateKey = aStateKey;
				}

                public bool IsTrue(GameCharacter aObject)
                {
                    // The key is resolved for this character before the lookup, so two characters
                    // can test different keys from one condition.
                    return aObject.ContainsStateKey(mStateKey.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "ContainsStateKey{" + mStateKey + "}";
                }
            }

            // __________________________________________________
            public struct IsPreviousStateName : ICondition<GameCharacter>
            {
                private string mStateName;

                public IsPreviousStateName(string aStateLiteralName)
                {
                    this.mStateName = aStateLiteralName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // C# string == is ordinal and case-sensitive; a null previous state matches
                    // only when mStateName is also null.
                    return (aObject.GetPreviousState() == mStateName);
                }

                public override string ToString()
                {
                    return "IsPreviousStateName{" + mStateName + "}";
                }
            }

            // __________________________________________________
            public struct HasNextState : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.HasNextState();
                }

                public override string ToString()
                {
                    return "HasNextState";
                }
            }

            // __________________________________________________
            public struct VarExists : ICondition<GameCharacter>
            {
                private string mVarName;

                public VarExists(string aVarName)
                {
                    this.mVarName = aVarName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsVarExists(this.mVarName);
                }

                public override string ToString()
                {
                    return "VarExists{" + mVarName + "}";
                }
            }

            // __________________________________________________
            public struct WasTriggerConsumed : ICondition<GameCharacter>
            {
                private string mTriggerName;

                public WasTriggerConsumed(string aTriggerName)
                {
                    this.mTriggerName = aTriggerName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.WasTriggerConsumed(mTriggerName);
                }

                public override string ToString()
                {
                    return "WasTriggerConsumed{" + mTriggerName + "}";
                }
            }

			// __________________________________________________
			public struct WasTriggerAppliedNow : ICondition<GameCharacter>
			{
				private string mTriggerName;

				public WasTriggerAppliedNow(string aTriggerName)
				{
					this.mTriggerName = aTriggerName;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.WasTriggerAppliedNow(mTriggerName);
				}

				public override string ToString()
				{
					return "WasTriggerAppliedNow{" + mTriggerName + "}";
				}
			}

			// __________________________________________________
			public struct HasBehavior : ICondition<GameCharacter>
			{
				private string mBehaviorId;

				public HasBehavior(string aBehaviorId)
				{
					this.mBehaviorId = aBehaviorId;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.HasBehavior(mBehaviorId);
				}
			}

			// __________________________________________________
			public struct IsComponentTrueAnswer : ICondition<GameCharacter>
			{
				private string mComponentKey;
				private object mQuestion;

				public IsComponentTrueAnswer(string aComponentKey, object aQuestion)
				{
					this.mComponentKey = aComponentKey;
					this.mQuestion = aQuestion;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.GetComponent(mComponentKey).IsTrue(mQuestion, aObject);
				}

				public override string ToString()
				{
					// The question is converted with an explicit ToString call, so mQuestion must
					// be non-null for the label to be built.
					return "IsComponentTrueAnswer(" + mComponentKey + ", " + mQuestion.ToString() + ")";
				}
			}

            // __________________________________________________
            public struct HasComponent : ICondition<GameCharacter>
            {
                private string mComponentName;

                public HasComponent(string aComponentName)
                {
                    this.mComponentName = aComponentName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.HasComponent(mComponentName);
                }

                public override string ToString()
                {
                    return "HasComponent(\"" + mComponentName + "\")";
                }
            }

            // __________________________________________________
            public struct HasDrawableComponent : ICondition<GameCharacter>
            {
                private string mDrawableComponentName;

                public HasDrawableComponent(string aDrawableComponentName)
                {
                    this.mDrawableComponentName = aDrawableComponentName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.HasDrawableComponent(mDrawableComponentName);
                }

                public override string ToString()
                {
                    return "HasDrawableComponent(\"" + mDrawableComponentName + "\")";
                }
            }

            // __________________________________________________
            public struct IsFlagEnabled : ICondition<GameCharacter>
            {
                private string mFlagName;

                public IsFlagEnabled(string aFlagName)
                {
                    this.mFlagName = aFlagName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsFlagEnabled(mFlagName);
                }

                public override string ToString()
                {
                    return "IsFlagEnabled \"" + mFlagName + "\"";
                }
            }

            // __________________________________________________
            public struct IsTempFlagEnabled : ICondition<GameCharacter>
            {
                private string mFlagName;

                public IsTempFlagEnabled(string aFlagName)
                {
                    this.mFlagName = aFlagName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsTempFlagEnabled(mFlagName);
                }

                public override string ToString()
                {
                    return "IsTempFlagEnabled \"" + mFlagName + "\"";
                }
            }
            
            // __________________________________________________
            public struct IsTickFlagEnabled : ICondition<GameCharacter>
            {
                private string mFlagName;

                public IsTickFlagEnabled(string aFlagName)
                {
                    this.mFlagName = aFlagName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsTickFlagEnabled(mFlagName);
                }

                public override string ToString()
                {
                    return "IsTickFlagEnabled \"" + mFlagName + "\"";
                }
            }
            
            // __________________________________________________
            public struct IsStateFlagEnabled : ICondition<GameCharacter>
            {
                private string mFlagName;

                public IsStateFlagEnabled(string aFlagName)
                {
                    this.mFlagName = aFlagName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsStateFlagEnabled(mFlagName);
                }

                public override string ToString()
                {
                    return "IsStateFlagEnabled \"" + mFlagName + "\"";
                }
            }

            // __________________________________________________
            public struct IsAnyFlagEnabled : ICondition<GameCharacter>
            {
                private string mFlagName;

                public IsAnyFlagEnabled(string aFlagName)
                {
                    this.mFlagName = aFlagName;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAnyFlagEnabled(mFlagName);
                }

                public override string ToString()
                {
                    return "IsAnyFlagEnabled(" + mFlagName + ")";
                }
            }

            // __________________________________________________
            public struct IsPropertyEquals : ICondition<GameCharacter>
            {
                private string mPropertyName;
                private string mPropertyValue;

                public IsPropertyEquals(string aPropertyName, string aPropertyValue)
                {
                    this.mPropertyName = aPropertyName;
                    this.mPropertyValue = aPropertyValue;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsPropertyEquals(mPropertyName, mPropertyValue);
                }

                public override string ToString()
                {
                    return "IsProperty \"" + mPropertyName + "\" Equals To \"" + mPropertyValue + "\"";
                }
            }

            // __________________________________________________
            public struct HasProperty : ICondition<GameCharacter>
            {
                /// <summary>
                /// Typed as the concrete TriggerVariableString rather than the interface, so the
                /// second constructor accepts only that class.
                /// </summary>
                private TriggerVariableString mPropertyName;

                public HasProperty(string aPropertyName)
                {
                    this.mPropertyName = new TriggerVariableString(null, aPropertyName);
                }

				public HasProperty(TriggerVariableString aPropertyName)
				{
					this.mPropertyName = aPropertyName;
				}

                public bool IsTrue(GameCharacter aObject)
                {
                    // The property name is resolved per character, then passed to
                    // GameCharacter.HasProperty.
                    return aObject.HasProperty(mPropertyName.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "HasProperty (\"" + mPropertyName + "\")";
                }
            }

            // __________________________________________________
            public struct IsNumberGreaterThan : ICondition<GameCharacter>
            {
                private string mNumName;
                private float mNumValue;

                public IsNumberGreaterThan(string aNumName, float aNumValue)
                {
                    this.mNumName = aNumName;
                    this.mNumValue = aNumValue;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Strict comparison: with mNumValue 5, a number of 5 reads false and 5.1 reads
                    // true.
                    return aObject.GetNum(mNumName) > mNumValue;
                }

                public override string ToString()
                {
                    return "IsNumber " + mNumName + " GreaterThan " + mNumValue;
                }
            }

			// __________________________________________________
			public struct IsBoolTrue : ICondition<GameCharacter>
			{
				private ITriggerVariable<bool> mBool;

				public IsBoolTrue(ITriggerVariable<bool> aBool)
				{
					this.mBool = aBool;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return mBool.GetValue(aObject);
				}

				public override string ToString()
				{
					return "IsBoolTrue(\"" + mBool + "\")";
				}
			}

			// __________________________________________________
			public struct IsDead : ICondition<GameCharacter>
			{
				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.IsDead;
				}

				public override string ToString()
				{
					return "IsDead";
				}
			}
        }
    }
    // ____________________________________________________________________________________
}
