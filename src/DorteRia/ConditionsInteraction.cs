/*
 * Supplies conditions in Conditions.Interaction about how a GameCharacter relates to others:
 * nearness to and facing toward an enemy named by alias, binding characters and linking. The
 * distance checks take a distance and three axis switches and throw at construction when all three
 * are off, so a bad setup fails when the condition is built rather than at evaluation.
 * WithBindingCharacterCondition nests another condition and hands both its type and that condition
 * to GameCharacter, which lets conditions be composed.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Interaction
        {
            // __________________________________________________
            public struct IsNearToEnemy : ICondition<GameCharacter>
            {
                /// <summary>
                /// mAlias names the enemy for GameCharacter to look up; the three bools choose
                /// which axes take part in the distance test.
                /// </summary>
                private string mAlias;
                private float mDistance;
                private bool mHorizontal;
                private bool mVertical;
                private bool mDepth;

                public IsNearToEnemy(string aAlias, float aDistance, bool aUseHorizontal, bool aUseVertical, bool aUseDepth)
                {
                    mAlias = aAlias;
                    mDistance = aDistance;
                    mHorizontal = aUseHorizontal;
                    mVertical = aUseVertical;
                    mDepth = aUseDepth;

                    // Example: (alias, 40, false, false, false) throws here, while enabling just
                    // the horizontal axis is accepted.
                    if (!mHorizontal && !mVertical && !mDepth)
                    {
                        throw new Exception("UseHorizontal, UseVertical or UseDepth must be enabled.");
                    }
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsNearToEnemy(mAlias, mDistance, mHorizontal, mVertical, mDepth);
                }

                public override string ToString()
                {
                    // The label shows only the alias, not the distance or the enabled axes.
                    return "IsNearToEnemy(" + mAlias + ")";
                }
            }

            // __________________________________________________
            public struct IsFacingToEnemy : ICondition<GameCharacter>
            {
                private string mEnemyAlias;

                public IsFacingToEnemy(string aEnemyAlias)
                {
                    this.mEnemyAlias = aEnemyAlias;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsFacingToEnemy(mEnemyAlias);
                }

                public override string ToString()
                {
                    return "IsFacingToEnemy(" + mEnemyAlias + ")";
                }
            }

            // __________________________________________________
            public struct IsNearToEnemyWithFlags : ICondition<GameCharacter>
            {
                private string mAlias;
                private float mDistance;
                private bool mHorizontal;
                private bool mVertical;
                private bool mDepth;
                /// <summary>
                /// Holds the params array by reference; with no extra arguments it is an empty
                /// array, and if the caller passes an existing array, later changes to it are seen
                /// here.
                /// </summary>
                private string[] mFlags;

                public IsNearToEnemyWithFlags(string aAlias, float aDistance, bool aUseHorizontal, bool aUseVertical, bool aUseDepth, params string[] aFlags)
                {
                    mAlias = aAlias;
                    mDistance = aDistance;
                    mHorizontal = aUseHorizontal;
                    mVertical = aUseVertical;
                    mDepth = aUseDepth;
                    mFlags = aFlags;

                    // Same all-axes-off guard as IsNearToEnemy, applied before any evaluation.
                    if (!mHorizontal && !mVertical && !mDepth)
                    {
                        throw new Exception("UseHorizontal, UseVertical or UseDepth must be enabled.");
                    }
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsNearToEnemyWithFlags(mAlias, mDistance, mHorizontal, mVertical, mDepth, mFlags);
                }

                public override string ToString()
                {
                    return "IsNearToEnemy(" + mAlias + ")" + "WithFlags(" + mFlags + ")";
                }
            }

            // __________________________________________________
            public struct WithBindingCharacterCondition : ICondition<GameCharacter>
            {
                /// <summary>
                /// mType selects the binding kind and mCondition is the inner check; GameCharacter
                /// decides how the inner condition is applied.
                /// </summary>
                private string mType;
                private ICondition<GameCharacter> mCondition;
                
                public WithBindingCharacterCondition(string aType, ICondition<GameCharacter> aCondition)
                {
                    mType = aType;
                    mCondition = aCondition;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.WithBindingCharacterCondition(mType, mCondition);
                }

                public override string ToString()
                {
                    // Embeds the inner condition's own ToString, so nested conditions produce a
                    // nested label.
                    return "WithBindingCharacterCondition(" + mType + ", " + mCondition + ")";
                }
            }

            // __________________________________________________
            public struct HasBindingCharacter : ICondition<GameCharacter>
            {
                private string mType;
                
                public HasBindingCharacter(string aType)
                {
                    mType = aType;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Asks only whether a binding of the given type exists, without testing
                    // anything about that character.
                    return aObject.HasBindingCharacter(mType);
                }

                public override string ToString()
                {
                    return "HasBindingCharacter(" + mType + ")";
                }
            }
            
            // __________________________________________________
            public struct IsLinkedToOther : ICondition<GameCharacter>
            {
                public bool IsTrue(GameCharacter aObject)
                {
                    // Reads the IsLinkedToOther property directly at evaluation time.
                    return aObject.IsLinkedToOther;
                }

                public override string ToString()
                {
                    return "IsLinkedToOther";
                }
            }
        }
    }
    // ____________________________________________________________________________________
}
