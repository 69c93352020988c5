/*
 * Defines animation actions for a GameCharacter: setting or changing the current animation,
 * picking the first available animation from a list, and setting or scaling animation speed.
 * Actions that hold trigger variables resolve them against the character each time Apply runs, so
 * one instance can give different results per character or per moment. ChangeAnim and SetOneAnim
 * pass their stored strings unchanged. ToString renders each action with its arguments.
 */
#region Using Statements

using System;
using System.Linq;

using IxnoNix.Framework.Utils.Gameplay;

#endregion

namespace DorteRia
{
    public static partial class Actions
    {
        public static class Animation
        {
            /// <summary>
            /// Sets the current animation by key, with the key held as a trigger variable.
            /// </summary>
            public struct SetAnim : IAction<GameCharacter>
            {
                private ITriggerVariable<string> mAnimKey;

                /// <summary>
                /// Wraps a literal key in a TriggerVariableString so both constructors share one
                /// Apply path.
                /// </summary>
                public SetAnim(string aAnimKey)
                {
                    mAnimKey = new TriggerVariableString(null, aAnimKey);
                }

                public SetAnim(ITriggerVariable<string> aAnimKey)
                {
                    mAnimKey = aAnimKey;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetAnim(mAnimKey.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetAnim{" + mAnimKey + "}";
                }
            }

            /// <summary>
            /// Passes a fixed key to GameCharacter.ChangeAnim, a separate call from SetAnim, with
            /// no trigger variable involved.
            /// </summary>
            public struct ChangeAnim : IAction<GameCharacter>
            {
                private string mAnimKey;

                public ChangeAnim(string aAnimKey)
                {
                    mAnimKey = aAnimKey;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.ChangeAnim(mAnimKey);
                }

                public override string ToString()
                {
                    return "ChangeAnim{" + mAnimKey + "}";
                }
            }

            /// <summary>
            /// Asks the character to use one of several animations, with a fallback default.
            /// </summary>
            public struct SetOneAnim : IAction<GameCharacter> 
            {
                private string mDefaultAnim;
                private string[] mOtherAnims;

                /// <summary>
                /// Splits the arguments: the last one becomes the default and all earlier ones, in
                /// order, become the other candidates. For ("run", "walk", "idle") the default is
                /// "idle" and the others are "run" and "walk". With one argument the other list is
                /// empty, and with none it throws ArgumentException.
                /// </summary>
                public SetOneAnim(params string[] aAnims)
                {
                    if (aAnims.Length < 1)
                    {
                        throw new ArgumentException("Se debe pasar al menos 2 animaciones.");
                    }

                    mOtherAnims = new string[aAnims.Length - 1];
                    for (int i = 0; i < mOtherAnims.Length; i++)
                    {
                        mOtherAnims[i] = aAnims[i];
                    }

                    mDefaultAnim = aAnims.Last();
                }

                /// <summary>
                /// Hands both the default and the candidates to SetAnimIfExists, which chooses
                /// among them.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    aObject.SetAnimIfExists(mDefaultAnim, mOtherAnims);
                }

                /// <summary>
                /// Shows the default first and then each candidate quoted, so the printed order
                /// differs from the constructor's argument order.
                /// </summary>
                public override string ToString()
                {
                    String aString = "SetOneAnim(Default:\"" + mDefaultAnim + "\"";
                    for (int i = 0; i < mOtherAnims.Length; i++)
                    {
                        aString += ", \"" + mOtherAnims[i] + "\"";
                    }
                    aString += ")";
                    return aString;
                }
            }

            /// <summary>
            /// Sets animation speed to a value resolved from the trigger variable at each Apply.
            /// </summary>
            public struct SetAnimSpeed : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mAnimSpeed;

                public SetAnimSpeed(ITriggerVariable<float> aAnimSpeed)
                {
                    mAnimSpeed = aAnimSpeed;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetAnimSpeed(mAnimSpeed.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetAnimSpeed(" + mAnimSpeed + ")";
                }
            }

            /// <summary>
            /// Passes a resolved factor to GameCharacter.ScaleAnimSpeed instead of setting an
            /// absolute speed; like SetAnimSpeed, it only accepts a trigger variable.
            /// </summary>
            public struct ScaleAnimSpeed : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mAnimSpeed;

                public ScaleAnimSpeed(ITriggerVariable<float> aAnimSpeed)
                {
                    mAnimSpeed = aAnimSpeed;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.ScaleAnimSpeed(mAnimSpeed.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "ScaleAnimSpeed(" + mAnimSpeed + ")";
                }
            }
        }
    }
}
