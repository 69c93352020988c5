/*
 * Defines gameplay actions for a GameCharacter: requesting state changes, managing interaction
 * requests and access, setting flags, properties and numbers, registering and running behaviors,
 * editing permitted states and types, creating allies, releasing bound characters, killing and
 * setting state velocity. Each struct captures its arguments at construction, and Apply forwards
 * them to a single GameCharacter method. Trigger variables and conditions are resolved against
 * that same character at apply time. Several actions carry arrays of further actions, which they
 * pass along to the character without running them. ToString renders a readable description,
 * joining any nested actions through their own ToString.
 */
#region Using Statements

using System;
using System.Linq;

using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Effects;

#endregion

namespace DorteRia
{
    public static partial class Actions
    {
        public static class Gameplay
        {
            /// <summary>
            /// Requests a state change by name; the name is a trigger variable resolved on each
            /// Apply.
            /// </summary>
            public struct RequestState : IAction<GameCharacter>
            {
                private ITriggerVariable<string> mState;

                public RequestState(ITriggerVariable<string> aState)
                {
                    this.mState = aState;
                }

                /// <summary>
                /// Wraps a literal state name in a TriggerVariableString so both constructors
                /// resolve through the same Apply.
                /// </summary>
                public RequestState(string aState)
                {
                    this.mState = new TriggerVariableString(null, aState);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RequestState(mState.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "RequestState{" + mState + "}";
                }
            }

            /// <summary>
            /// Unlike RequestState, it holds a plain string passed straight to ForceRequestState,
            /// with no trigger-variable resolution.
            /// </summary>
            public struct ForceRequestState : IAction<GameCharacter>
            {
                private String mState;

                public ForceRequestState(String aState)
                {
                    this.mState = aState;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.ForceRequestState(mState);
                }

                public override string ToString()
                {
                    return "ForceRequestState{" + mState + "}";
                }
            }

            /// <summary>
            /// Requests a state and hands a list of extra actions to the character along with it.
            /// The array is stored as given, not copied, so later changes to it by the caller show
            /// up at apply time.
            /// </summary>
            public struct RequestStateWithActions : IAction<GameCharacter>
            {
                private IAction<GameCharacter>[] mActions;
                private ITriggerVariable<string> mState;

                /// <summary>
                /// The actions come in as params, so a call with no actions gives an empty array,
                /// not null.
                /// </summary>
                public RequestStateWithActions(ITriggerVariable<string> aState, params IAction<GameCharacter>[] aActions)
                {
                    mState = aState;
                    mActions = aActions;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RequestStateWithActions(mState.GetValue(aObject), mActions);
                }

                /// <summary>
                /// Joins the actions with ", " and no trailing separator: the loop emits all but
                /// the last, then the last is added alone. With three actions the loop covers
                /// indices 0 and 1 and index 2 is added after. With none, neither step runs and the
                /// text ends in "[]".
                /// </summary>
                public override string ToString()
                {
                    string aStr = "RequestState{" + mState + "}->WithActions[";
                    int i = 0;
                    for (; i < mActions.Length -1 ; i++)
                    {
                        aStr += mActions[i].ToString() + ", ";
                    }
                    if (i < mActions.Length)
                    {
                        aStr += mActions[i].ToString();
                    }
                    aStr += "]";

                    return aStr;
                }
            }

            /// <summary>
            /// Calls RequestStateLiteral with the force flag false; ForceRequestStateLiteral below
            /// is the same except that it passes true.
            /// </summary>
            public struct RequestStateLiteral : IAction<GameCharacter>
            {
                private ITriggerVariable<string> mState;

                public RequestStateLiteral(ITriggerVariable<string> aState)
                {
                    this.mState = aState;
                }

                public RequestStateLiteral(string aState)
                {
                    this.mState = new TriggerVariableString(null, aState);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RequestStateLiteral(mState.GetValue(aObject), false);
                }

                public override string ToString()
                {
                    return "RequestStateLiteral{" + mState + "}";
                }
            }

            /// <summary>
            /// Forced counterpart of RequestStateLiteral. It resolves the name the same way and
            /// passes true as the second argument.
            /// </summary>
            public struct ForceRequestStateLiteral : IAction<GameCharacter>
            {
                private ITriggerVariable<string> mState;

                public ForceRequestStateLiteral(ITriggerVariable<string> aState)
                {
                    this.mState = aState;
                }

                public ForceRequestStateLiteral(string aState)
                {
                    this.mState = new TriggerVariableString(null, aState);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RequestStateLiteral(mState.GetValue(aObject), true);
                }

                public override string ToString()
                {
                    return "ForceRequestStateLiteral{" + mState + "}";
                }
            }

            /// <summary>
            /// Combines a literal state request with a caller-chosen force flag and follow-up
            /// actions, all forwarded in a single RequestStateLiteral call.
            /// </summary>
            public struct RequestStateLiteralWithActions : IAction<GameCharacter>
            {
                private IAction<GameCharacter>[] mActions;
                private ITriggerVariable<string> mState;
                private bool mForced;

                public RequestStateLiteralWithActions(ITriggerVariable<string> aState, bool aForced, params IAction<GameCharacter>[] aActions)
                {
                    mState = aState;
                    mActions = aActions;
                    mForced = aForced;
                }

                /// <summary>
                /// Wraps the literal state name in a TriggerVariableString; the action array is
                /// kept without copying, as in the other constructor.
                /// </summary>
                public RequestStateLiteralWithActions(string aState,bool aForced, params IAction<GameCharacter>[] aActions)
                {
                    mState = new TriggerVariableString(null, aState);
                    mActions = aActions;
                    mForced = aForced;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RequestStateLiteral(mState.GetValue(aObject), mForced, mActions);
                }

                public override string ToString()
                {
                    // A forced request gets a "Force" prefix, and the action list is joined the
                    // same way as in RequestStateWithActions.
                    string aStr = (mForced ? "Force" : "") + "RequestState{" + mState + "}->WithActions[";
                    int i = 0;
                    for (; i < mActions.Length - 1; i++)
                    {
                        aStr += mActions[i].ToString() + ", ";
                    }
                    if (i < mActions.Length)
                    {
                        aStr += mActions[i].ToString();
                    }
                    aStr += "]";

                    return aStr;
                }
            }

            /// <summary>
            /// Sets the character's PauseTime from a number trigger variable resolved on each
            /// Apply.
            /// </summary>
            public struct SetPauseTime : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mPauseTimeValue;

                public SetPauseTime(float aPauseTime)
                {
                    mPauseTimeValue = new TriggerVariableNumber(aPauseTime);
                }

                /// <summary>
                /// Hands the text to TriggerVariableNumber, which decides how the string is read
                /// into a number.
                /// </summary>
                public SetPauseTime(string aPauseTime)
                {
                    mPauseTimeValue = new TriggerVariableNumber(aPauseTime);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.PauseTime = mPauseTimeValue.GetValue(aObject);
                }

                public override string ToString()
                {
                    return "SetPauseTime{" + mPauseTimeValue + "}";
                }
            }

            /// <summary>
            /// Refreshes the character's interaction request, optionally replacing it first.
            /// </summary>
            public struct RefreshInteraction : IAction<GameCharacter>
            {
                private object mInteractionRequest;
                private bool mChangeInteraction;

                /// <summary>
                /// The constructor always sets the change flag, so only a default instance, whose
                /// bool field is false, takes the refresh-only path.
                /// </summary>
                public RefreshInteraction(Object aInteractionRequest)
                {
                    mInteractionRequest = aInteractionRequest;
                    mChangeInteraction = true;

                }

                /// <summary>
                /// With the flag set, the stored request is passed to RefreshInteractionRequest,
                /// even when it is null. Otherwise the parameterless overload is called.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    if (mChangeInteraction)
                    {
                        aObject.RefreshInteractionRequest(mInteractionRequest);
                    }
                    else
                    {
                        aObject.RefreshInteractionRequest();
                    }

                }

                /// <summary>
                /// The text mirrors the branch Apply takes, so a default instance prints as
                /// "RefreshInteraction".
                /// </summary>
                public override string ToString()
                {
                    if (mChangeInteraction)
                    {
                        return "RefreshAndChangeInteraction{" + mInteractionRequest + "}";
                    }
                    else
                    {
                        return "RefreshInteraction";
                    }
                }
            }

            /// <summary>
            /// Replaces the interaction request with a stored object, which can be any value,
            /// including null.
            /// </summary>
            public struct ChangeInteraction : IAction<GameCharacter>
            {
                private object mInteractionRequest;

                public ChangeInteraction(Object aInteractionRequest)
                {
                    mInteractionRequest = aInteractionRequest;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.ChangeInteractionRequest(mInteractionRequest);
                }

                public override string ToString()
                {
                    return "ChangeInteraction{" + mInteractionRequest + "}";
                }
            }
    
            /// <summary>
            /// Clears the interaction request by passing null to ChangeInteractionRequest, the same
            /// call that ChangeInteraction makes with its stored value.
            /// </summary>
            public struct ClearInteraction : IAction<GameCharacter>
            {
                public void Apply(GameCharacter aObject)
                {
                    aObject.ChangeInteractionRequest(null);
                }

                public override string ToString()
                {
                    return "ClearInteraction";
                }
            }

            /// <summary>
            /// Unlike the other actions here, this one is a class, so copies share one instance by
            /// reference. It defines no ToString, so it prints as its type name.
            /// </summary>
            public class SetInteractionAccess : IAction<GameCharacter>
            {
                private GameCharacter.INTERACTION_ACCESS mInteractionAccess;

                public SetInteractionAccess(GameCharacter.INTERACTION_ACCESS aInteractionAccess)
                {
                    mInteractionAccess = aInteractionAccess;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.InteractionAccess = mInteractionAccess;
                }
            }

            /// <summary>
            /// Releases a character bound to this one, giving the bound type, the state to release
            /// into, an offset, direction settings and follow-up actions.
            /// </summary>
            public struct ReleaseBindingCharacter : IAction<GameCharacter>
            {
                private String mType;
                private String mReleaseState;
                private ITriggerVariable<float> mReleaseX;
                private ITriggerVariable<float> mReleaseY;
                private ITriggerVariable<float> mReleaseZ;
                private ITriggerVariable<bool> mSameDirection;
                private ITriggerVariable<bool> mAbsoluteDirection;

                private IAction<GameCharacter>[] mActions;

                /// <summary>
                /// Literal form. The coordinates are wrapped as number variables, a RIGHT release
                /// direction sets "same direction" true and any other direction sets it false, and
                /// absolute direction is always false.
                /// </summary>
                public ReleaseBindingCharacter(string aType, string aReleaseState, int aX, int aY, int aZ, FacingDirection aReleaseDirection, params IAction<GameCharacter>[] aActions)
                {
                    mType = aType;
                    mReleaseState = aReleaseState;
                    mReleaseX = new TriggerVariableNumber(aX);
                    mReleaseY = new TriggerVariableNumber(aY);
                    mReleaseZ = new TriggerVariableNumber(aZ);
                    mSameDirection = new TriggerVariableBool(aReleaseDirection == FacingDirection.RIGHT);
                    mActions = aActions;
                    mAbsoluteDirection = new TriggerVariableBool(false);
                }

                /// <summary>
                /// Variable form. Every position and direction value is a trigger variable, so one
                /// action can release at different offsets depending on the releasing character.
                /// </summary>
                public ReleaseBindingCharacter(string aType, string aReleaseState, 
                    ITriggerVariable<float> aX, ITriggerVariable<float> aY, ITriggerVariable<float> aZ,
                    ITriggerVariable<bool> aSameDirection,
                    ITriggerVariable<bool> aAbsoluteDirection, params IAction<GameCharacter>[] aActions)
                {
                    mType = aType;
                    mReleaseState = aReleaseState;
                    mReleaseX = aX;
                    mReleaseY = aY;
                    mReleaseZ = aZ;
                    mSameDirection = aSameDirection;
                    mActions = aActions;
                    mAbsoluteDirection = aAbsoluteDirection;
                }

                public void Apply(GameCharacter aObject)
                {
                    // Each variable is resolved against the releasing character. The
                    // same-direction flag becomes 1 when true and -1 when false, so the literal
                    // constructor yields 1 for RIGHT and -1 for any other direction.
                    aObject.ReleaseCharacter(
                        mType, 
                        mReleaseState, 
                        new Vector3D(mReleaseX.GetValue(aObject), mReleaseY.GetValue(aObject), mReleaseZ.GetValue(aObject)), 
                        (mSameDirection.GetValue(aObject)) ? 1 : -1, 
                        mAbsoluteDirection.GetValue(aObject), 
                        mActions);
                }

                /// <summary>
                /// The follow-up actions are left out of the text.
                /// </summary>
                public override string ToString()
                {
                    return "ReleaseBindingCharacter(" + mType + ", " + 
                        mReleaseState + ", " + 
                        mReleaseX +", " +
                        mReleaseY + ", " +
                        mReleaseZ + ", " +
                        mSameDirection + ", " +
                        mAbsoluteDirection + ")";
                }
            }

            /// <summary>
            /// Sets a named flag to a fixed value. SetTempFlag and SetTickFlag below follow the
            /// same pattern but call separate character methods.
            /// </summary>
            public struct SetFlag : IAction<GameCharacter>
            {
                private String mFlagName;
                private bool mEnabled;

                public SetFlag(String aFlagName, bool aEnabled)
                {
                    mFlagName = aFlagName;
                    mEnabled = aEnabled;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetFlag(mFlagName, mEnabled);
                }

                public override string ToString()
                {
                    return (mEnabled ? "Enable" : "Disable") + " Flag: " + mFlagName;
                }
            }

            /// <summary>
            /// Sets a named flag to the result of a condition.
            /// </summary>
            public struct SetFlagByExpression : IAction<GameCharacter>
            {
                private String mFlagName;
                private ICondition<GameCharacter> mExpression;

                public SetFlagByExpression(String aFlagName, ICondition<GameCharacter> aExpression)
                {
                    mFlagName = aFlagName;
                    mExpression = aExpression;
                }

                /// <summary>
                /// The condition is evaluated against the character only when Apply runs. If the
                /// condition later changes, this action does not update the flag.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    aObject.SetFlag(mFlagName, mExpression.IsTrue(aObject));
                }

                public override string ToString()
                {
                    return "SetFlag \"" + mFlagName +"\" ToExpression{ " + mExpression + " }";
                }
            }

            /// <summary>
            /// Same as SetFlag but stores the value through SetTempFlag.
            /// </summary>
            public struct SetTempFlag : IAction<GameCharacter>
            {
                private String mFlagName;
                private bool mEnabled;

                public SetTempFlag(String aFlagName, bool aEnabled)
                {
                    mFlagName = aFlagName;
                    mEnabled = aEnabled;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetTempFlag(mFlagName, mEnabled);
                }

                public override string ToString()
                {
                    return (mEnabled ? "Enable" : "Disable") + " TempFlag: " + mFlagName; ;
                }
            }

            /// <summary>
            /// Evaluates the condition once per Apply and stores the result through SetTempFlag.
            /// </summary>
            public struct SetTempFlagByExpression : IAction<GameCharacter>
            {
                private String mFlagName;
                private ICondition<GameCharacter> mExpression;

                public SetTempFlagByExpression(String aFlagName, ICondition<GameCharacter> aExpression)
                {
                    mFlagName = aFlagName;
                    mExpression = aExpression;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetTempFlag(mFlagName, mExpression.IsTrue(aObject));
                }

                public override string ToString()
                {
                    return "SetTempFlag \"" + mFlagName + "\" ToExpression{ " + mExpression + " }";
                }
            }

            /// <summary>
            /// Same as SetFlag but stores the value through SetTickFlag.
            /// </summary>
            public struct SetTickFlag : IAction<GameCharacter>
            {
                private String mFlagName;
                private bool mEnabled;

                public SetTickFlag(String aFlagName, bool aEnabled)
                {
                    mFlagName = aFlagName;
                    mEnabled = aEnabled;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetTickFlag(mFlagName, mEnabled);
                }

                public override string ToString()
                {
                    return (mEnabled ? "Enable" : "Disable") + " TickFlag: " + mFlagName; ;
                }
            }

            /// <summary>
            /// Stores a string property under a name, passing both strings unchanged.
            /// </summary>
            public struct SetProperty : IAction<GameCharacter>
            {
                private String mPropertyName;
                private String mPropertyValue;

                public SetProperty(String aPropertyName, String aPropertyValue)
                {
                    mPropertyName = aPropertyName;
                    mPropertyValue = aPropertyValue;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetProperty(mPropertyName, mPropertyValue);
                }

                public override string ToString()
                {
                    return "SetProperty: \"" + mPropertyName + "\" to \"" + mPropertyValue + "\"";
                }
            }

            /// <summary>
            /// Removes a named property from the character.
            /// </summary>
            public struct RemoveProperty : IAction<GameCharacter>
            {
                private String mPropertyName;

                public RemoveProperty(String aPropertyName)
                {
                    mPropertyName = aPropertyName;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RemoveProperty(mPropertyName);
                }

                public override string ToString()
                {
                    return "RemoveProperty: \"" + mPropertyName + "\"";
                }
            }

            /// <summary>
            /// Sets a named number on the character to a value resolved on each Apply.
            /// </summary>
            public struct SetNum : IAction<GameCharacter>
            {
                private string mKeyname;
                private ITriggerVariable<float> mValue;

                /// <summary>
                /// Wraps a literal value in TriggerVariableNumber so both constructors share the
                /// same Apply.
                /// </summary>
                public SetNum(String aKeyName, float aValue)
                {
                    mKeyname = aKeyName;
                    mValue = new TriggerVariableNumber(aValue);
                }

                public SetNum(string aKeyName, ITriggerVariable<float> triggerVariable)
                {
                    mKeyname = aKeyName;
                    mValue = triggerVariable;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetNum(mKeyname, mValue.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetNum \"" + mKeyname + "\" to " + mValue;
                }
            }

            /// <summary>
            /// Unlike SetNum, it passes a fixed float to a separate SetNumRelative call, with no
            /// trigger variable.
            /// </summary>
            public struct SetNumRelative : IAction<GameCharacter>
            {
                private String mKeyname;
                private float mValue;

                public SetNumRelative(String aKeyName, float aValue)
                {
                    mKeyname = aKeyName;
                    mValue = aValue;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetNumRelative(mKeyname, mValue);
                }

                public override string ToString()
                {
                    return "SetNumRelative \"" + mKeyname + "\" to " + mValue;
                }
            }

            /// <summary>
            /// Registers an action under an id on the character; PerformBehavior and
            /// TryPerformBehavior below refer to it by that id.
            /// </summary>
            public struct SetBehavior : IAction<GameCharacter>
            {
                private String mBehaviorId;
                private IAction<GameCharacter> mBehavior;

                public SetBehavior(string aBehaviorId, IAction<GameCharacter> aBehavior)
                {
                    mBehaviorId = aBehaviorId;
                    mBehavior = aBehavior;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetBehavior(mBehaviorId, mBehavior);
                }

                public override string ToString()
                {
                    return "SetBehavior \"" + mBehaviorId + "\" to " + mBehavior;
                }
            }

            /// <summary>
            /// Runs the behavior stored under the id through GameCharacter.PerformBehavior.
            /// </summary>
            public struct PerformBehavior : IAction<GameCharacter>
            {
                private string mBehaviorId;

                public PerformBehavior(string aBehaviorId)
                {
                    mBehaviorId = aBehaviorId;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.PerformBehavior(mBehaviorId);
                }

                public override string ToString()
                {
                    return "PerformBehavior(" + mBehaviorId + ")";
                }
            }

            /// <summary>
            /// Same as PerformBehavior but calls TryPerformBehavior, leaving the character to
            /// handle an id that was never registered.
            /// </summary>
            public struct TryPerformBehavior : IAction<GameCharacter>
            {
                private string mBehaviorId;

                public TryPerformBehavior(string aBehaviorId)
                {
                    mBehaviorId = aBehaviorId;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.TryPerformBehavior(mBehaviorId);
                }

                public override string ToString()
                {
                    return "TryPerformBehavior(" + mBehaviorId + ")";
                }
            }

            /// <summary>
            /// Adds the named states to the character's permitted states.
            /// </summary>
            public struct AddPermittedStatesByName : IAction<GameCharacter>
            {
                private string[] mStates;
                
                /// <summary>
                /// ToArray copies the params array, so later changes to an array the caller passed
                /// in do not change the stored names.
                /// </summary>
                public AddPermittedStatesByName(params string[] aStateNames)
                {
                    mStates = aStateNames.ToArray();
                }
                
                public void Apply(GameCharacter aObject)
                {
                    aObject.AddPermittedStatesByName(mStates);
                }

                public override string ToString()
                {
                    // Prints the struct's type name, then the names separated by ", ". With no
                    // names, only the type name and ": " are returned.
                    string aToString = this.GetType().Name + ": ";
                    if(mStates.Length == 0)
                    {
                        return aToString;
                    }
                    aToString += mStates[0];
                    for (int i = 1; i < mStates.Length; i++)
                    {
                        aToString += ", " + mStates[i];
                    }
                    return aToString;
                }
            }

            /// <summary>
            /// Passes the whole copied array to RemovePermittedStateByName, which takes all the
            /// names at once.
            /// </summary>
            public struct RemovePermittedStatesByName : IAction<GameCharacter>
            {
                private string[] mStates;

                public RemovePermittedStatesByName(params string[] aStateNames)
                {
                    mStates = aStateNames.ToArray();
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RemovePermittedStateByName(mStates);
                }

                public override string ToString()
                {
                    string aToString = this.GetType().Name + ": ";
                    if (mStates.Length == 0)
                    {
                        return aToString;
                    }
                    aToString += mStates[0];
                    for (int i = 1; i < mStates.Length; i++)
                    {
                        aToString += ", " + mStates[i];
                    }
                    return aToString;
                }
            }

            /// <summary>
            /// Adds type names to the current state only, through AddPermittedTypesToCurrentState.
            /// The array is copied as in AddPermittedStatesByName.
            /// </summary>
            public struct AddExtraPermittedTypes : IAction<GameCharacter>
            {
                private string[] mTypes;
                
                public AddExtraPermittedTypes(params string[] aTypeNames)
                {
                    mTypes = aTypeNames.ToArray();
                }
                
                public void Apply(GameCharacter aObject)
                {
                    aObject.AddPermittedTypesToCurrentState(mTypes);
                }

                public override string ToString()
                {
                    // Uses the fixed label "AddPermittedTypes: " instead of the type name; the
                    // list is formatted the same way.
                    string aToString = "AddPermittedTypes: ";
                    if(mTypes.Length == 0)
                    {
                        return aToString;
                    }
                    aToString += mTypes[0];
                    for (int i = 1; i < mTypes.Length; i++)
                    {
                        aToString += ", " + mTypes[i];
                    }
                    return aToString;
                }
            }

            /// <summary>
            /// Removes type names from the current state's extra permitted types, using a copied
            /// array.
            /// </summary>
            public struct RemoveExtraPermittedTypes : IAction<GameCharacter>
            {
                private string[] mTypes;

                public RemoveExtraPermittedTypes(params string[] aTypeNames)
                {
                    mTypes = aTypeNames.ToArray();
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.RemoveExtraPermittedTypesToCurrentState(mTypes);
                }

                public override string ToString()
                {
                    string aToString = this.GetType().Name + ": ";
                    if (mTypes.Length == 0)
                    {
                        return aToString;
                    }
                    aToString += mTypes[0];
                    for (int i = 1; i < mTypes.Length; i++)
                    {
                        aToString += ", " + mTypes[i];
                    }
                    return aToString;
                }
            }

            /// <summary>
            /// Asks the character to create an ally of a given type and alias, in an initial state,
            /// at a position and direction, with follow-up actions.
            /// </summary>
            public struct CreateAlly : IAction<GameCharacter>
            {
                private String charType;
                private String charAlias;
                private String initialState;
                private Vector3D pos;
                private int direction;
                private IAction<GameCharacter>[] actions;

                public CreateAlly(String aCharType, String aCharAlias,String aInitialState, Vector3D aPos, int aDirection, params IAction<GameCharacter>[] aActions)
                {
                    charType = aCharType;
                    charAlias = aCharAlias;
                    initialState = aInitialState;
                    pos = aPos;
                    direction = aDirection;
                    actions = aActions;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.CreateAlly(charType, charAlias, initialState, pos, direction, actions);
                }

                public override string ToString()
                {
                    // A direction of exactly -1 is described as reverse; any other value, such as
                    // 0 or 1, is described as same.
                    string aToString = "CreateAlly of type \"" + charType + "\" with alias \"" + charAlias + "\", relative at pos " + 
                        pos.X +", " + pos.Y + ", " + pos.Z + " with " + 
                        ((direction == -1) ? "reverse" : "same") + " direction.";

                    // Each follow-up action goes on its own line after a header line. With no
                    // actions, the summary ends after the direction sentence.
                    if(actions.Length != 0)
                    {
                        aToString += "\nWith actions->\n";
                        foreach (var lAction in actions)
                        {
                            aToString += lAction.ToString() + "\n";
                        }
                    }
                    return aToString;
                }
            }

            /// <summary>
            /// Kills the character; the action has no fields.
            /// </summary>
            public struct Kill : IAction<GameCharacter>
            {
                public void Apply(GameCharacter aObject)
                {
                    aObject.Kill();
                }

                public override string ToString()
                {
                    return "Kill";
                }
            }

            /// <summary>
            /// Forwards a binding type name and a single action to WithBindingCharacterAction; this
            /// struct does not run the action itself.
            /// </summary>
            public struct WithBindingCharacterAction : IAction<GameCharacter>
            {
                private string mType;
                private IAction<GameCharacter> mAction;
                
                public WithBindingCharacterAction(string aType, IAction<GameCharacter> aAction)
                {
                    mType = aType;
                    mAction = aAction;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.WithBindingCharacterAction(mType, mAction);
                }

                public override string ToString()
                {
                    return "WithBindingCharacterAction(" + mType + ", " + mAction + ")";
                }
            }

            /// <summary>
            /// Sets the state velocity from a trigger variable resolved on each Apply; the float
            /// constructor wraps a literal.
            /// </summary>
            public struct SetStateVel : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVel;
                
                public SetStateVel(float aVel)
                {
                    mVel = new TriggerVariableNumber(aVel);
                }

                public SetStateVel(ITriggerVariable<float> aVel)
                {
                    mVel = aVel;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetStateVel(mVel.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetStateVel(" + mVel + ")";
                }
            }
        }
    }
}
