/*
 * Supplies animation conditions as small structs implementing ICondition<GameCharacter> inside
 * Conditions.Animation. Each stores its settings when built, and IsTrue reads the character passed
 * in at the moment of evaluation, either comparing its current animation or delegating to a
 * GameCharacter animation query. ToString gives a short label naming the condition and its
 * setting.
 */
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Animation
        {
            /// <summary>
            /// The name is held as a trigger variable and resolved against the character on each
            /// IsTrue, so it can differ per character; the string constructor wraps a fixed literal
            /// so both constructors share one evaluation path.
            /// </summary>
            public struct IsAnimNameEquals : ICondition<GameCharacter>
            {
                private ITriggerVariable<string> mName;

				public IsAnimNameEquals(ITriggerVariable<string> aName)
				{
					this.mName = aName;
				}

                public IsAnimNameEquals(string aName)
                {
                    mName = new TriggerVariableString(null, aName);
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // C# string equality is ordinal and case-sensitive, so a name that differs
                    // only in letter case reads false.
                    return (aObject.CurrentAnim.Name == mName.GetValue(aObject));
                }

                public override string ToString()
                {
                    // Concatenates the trigger variable itself, not the value it resolves to for a
                    // character.
                    return "IsAnimNameEquals{" + mName + "}";
                }
            }

            // __________________________________________________
            public struct IsAnimEnd : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAnimEnd();
                }

                public override string ToString()
                {
                    return "IsAnimEnd";
                }
            }

            // __________________________________________________
            public struct IsAnimFlagFirstEnabled : ICondition<GameCharacter>
            {
                private string mAnimFlag;
                private bool mThroughAnimations;

                /// <summary>
                /// aThroughAnimations defaults to true and is handed to GameCharacter unchanged, so
                /// its meaning is decided there.
                /// </summary>
                public IsAnimFlagFirstEnabled(string aAnimFlag, bool aThroughAnimations = true)
                {
                    this.mAnimFlag = aAnimFlag;
                    this.mThroughAnimations = aThroughAnimations;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAnimFlagFirstEnabled(mAnimFlag, mThroughAnimations);
                }

                public override string ToString()
                {
                    return "IsAnimFlagFirstEnabled{" + mAnimFlag + "}";
                }
            }

            // __________________________________________________
            public struct IsAnimFlagEnabled : ICondition<GameCharacter>
            {
                private string mAnimFlag;

                public IsAnimFlagEnabled(string aAnimFlag)
                {
                    this.mAnimFlag = aAnimFlag;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsAnimFlagEnabled(mAnimFlag);
                }

                public override string ToString()
                {
                    return "IsAnimFlagEnabled{" + mAnimFlag + "}";
                }
            }
        }
    }
    // ____________________________________________________________________________________
}
