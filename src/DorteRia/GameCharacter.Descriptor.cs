/*
 * Describes a kind of character as plain settings plus collections of numeric values, properties,
 * flags and component entries. Every setter and mutator first calls CheckUnlocked. A descriptor
 * stays editable until GetLockedCopy turns it into a locked copy, after which any change throws
 * InvalidOperationException. GetCopy puts the four collections into new ones but shares the
 * change-state delegate and the two reaction objects with the source. Readers get the collections
 * through IEnumerable getters that return the live collections, not copies.
 */
using System;
using System.Collections.Generic;

namespace DorteRia
{
    public partial class GameCharacter
    {
        /// <summary>
        /// What a kind of character is: its libraries, state dictionary, sizes, reactions and initial values.
        /// A locked copy can't be changed anymore.
        /// </summary>
        public class Descriptor
        {
            #region Members
            /// <summary>
            /// Set only by GetLockedCopy; GetCopy leaves it false, so copying a locked descriptor
            /// gives an editable one.
            /// </summary>
            private bool mLocked;

            private string mName;
            private string mAnimLibraryKey;
            private string mImageLibraryKey;
            private string mStateDictionary;
            private string mPersistentState;
            private string mHumanControlState;
            private string mCpuControlState;

            private int mDepthMidSize;
            private int mSideMidSize;
            private int mTallness;

            private Action<GameCharacter> mOnChangeStateEvent;
            /// <summary>
            /// The two reactions have no setters; SetActiveReactions and SetPassiveReactions fill
            /// them, under the same lock check.
            /// </summary>
            private InteractionActiveReaction mActiveReaction;
            private InteractionPassiveReaction mPassiveReaction;

            private Dictionary<string, float> mNumValues = new Dictionary<string, float>();
            private Dictionary<string, string> mPropertyValues = new Dictionary<string, string>();
            private List<string> mActiveFlags = new List<string>();
            /// <summary>
            /// Pairs of component key and factory argument; a List keeps the order in which the
            /// entries were added.
            /// </summary>
            private List<KeyValuePair<string, string>> mComponents = new List<KeyValuePair<string, string>>();
            #endregion

            /// <summary>
            /// Reset runs while mLocked still has its default false, so building a descriptor never
            /// trips the lock check.
            /// </summary>
            public Descriptor()
            {
                Reset();
            }

            #region Properties
            /// <summary>
            /// Each property below can be read freely but written only through CheckUnlocked.
            /// </summary>
            public string Name
            {
                get { return mName; }
                set { CheckUnlocked(); mName = value; }
            }

            public string AnimLibraryKey
            {
                get { return mAnimLibraryKey; }
                set { CheckUnlocked(); mAnimLibraryKey = value; }
            }

            public string ImageLibraryKey
            {
                get { return mImageLibraryKey; }
                set { CheckUnlocked(); mImageLibraryKey = value; }
            }

            public string StateDictionary
            {
                get { return mStateDictionary; }
                set { CheckUnlocked(); mStateDictionary = value; }
            }

            /// <summary>Key of the state whose triggers run along with the current state's ones.</summary>
            public string PersistentState
            {
                get { return mPersistentState; }
                set { CheckUnlocked(); mPersistentState = value; }
            }

            /// <summary>Key of the state whose triggers run while a human drives the character.</summary>
            public string HumanControlState
            {
                get { return mHumanControlState; }
                set { CheckUnlocked(); mHumanControlState = value; }
            }

            /// <summary>Key of the state whose triggers run while the CPU drives the character.</summary>
            public string CpuControlState
            {
                get { return mCpuControlState; }
                set { CheckUnlocked(); mCpuControlState = value; }
            }

            public int DepthMidSize
            {
                get { return mDepthMidSize; }
                set { CheckUnlocked(); mDepthMidSize = value; }
            }

            public int SideMidSize
            {
                get { return mSideMidSize; }
                set { CheckUnlocked(); mSideMidSize = value; }
            }

            public int Tallness
            {
                get { return mTallness; }
                set { CheckUnlocked(); mTallness = value; }
            }

            public Action<GameCharacter> OnChangeStateEvent
            {
                get { return mOnChangeStateEvent; }
                set { CheckUnlocked(); mOnChangeStateEvent = value; }
            }

            public InteractionActiveReaction ActiveReaction
            {
                get { return mActiveReaction; }
            }

            public InteractionPassiveReaction PassiveReaction
            {
                get { return mPassiveReaction; }
            }
            #endregion

            #region Values
            /// <summary>
            /// Setting a name again overwrites its value instead of adding a second one;
            /// SetPropertyValue behaves the same.
            /// </summary>
            public void SetNumValue(string aName, float aValue)
            {
                CheckUnlocked();
                mNumValues[aName] = aValue;
            }

            public void SetPropertyValue(string aName, string aValue)
            {
                CheckUnlocked();
                mPropertyValues[aName] = aValue;
            }

            public void ActivateFlag(string aFlag)
            {
                CheckUnlocked();
                // Flags are kept unique: activating one twice leaves a single entry.
                if (!mActiveFlags.Contains(aFlag))
                {
                    mActiveFlags.Add(aFlag);
                }
            }

            /// <summary>
            /// Every character of this kind gets the component the factory creates from aFactoryArgument, under aKey.
            /// </summary>
            public void AddComponent(string aKey, string aFactoryArgument)
            {
                CheckUnlocked();
                // Removing before adding keeps one entry per key and moves a re-added key to the
                // end: adding A, B and then A again leaves the order B, A, with A's newest factory
                // argument.
                mComponents.RemoveAll(lEntry => lEntry.Key == aKey);
                mComponents.Add(new KeyValuePair<string, string>(aKey, aFactoryArgument));
            }

            public void SetActiveReactions(InteractionActiveReaction aReaction)
            {
                CheckUnlocked();
                mActiveReaction = aReaction;
            }

            public void SetPassiveReactions(InteractionPassiveReaction aReaction)
            {
                CheckUnlocked();
                mPassiveReaction = aReaction;
            }

            /// <summary>
            /// A name never set gives an empty string instead of null, so callers can't tell it
            /// apart from a property set to an empty string.
            /// </summary>
            public string GetDefaultProperty(string aName)
            {
                string lValue;
                if (mPropertyValues.TryGetValue(aName, out lValue))
                {
                    return lValue;
                }
                return "";
            }

            /// <summary>
            /// The live dictionary is returned, not a copy; it must not change while a caller is
            /// enumerating it.
            /// </summary>
            public IEnumerable<KeyValuePair<string, float>> GetNumValues()
            {
                return mNumValues;
            }

            public IEnumerable<KeyValuePair<string, string>> GetPropertyValues()
            {
                return mPropertyValues;
            }

            public IEnumerable<string> GetActiveFlags()
            {
                return mActiveFlags;
            }

            /// <summary>
            /// Entries come in the order AddComponent left them, one per key.
            /// </summary>
            public IEnumerable<KeyValuePair<string, string>> GetComponents()
            {
                return mComponents;
            }
            #endregion

            #region Copies
            /// <summary>
            /// Sets every field to null or zero and empties all collections, keeping the same
            /// collection instances; like any setter it throws on a locked descriptor.
            /// </summary>
            public void Reset()
            {
                CheckUnlocked();
                mName = null;
                mAnimLibraryKey = null;
                mImageLibraryKey = null;
                mStateDictionary = null;
                mPersistentState = null;
                mHumanControlState = null;
                mCpuControlState = null;
                mDepthMidSize = 0;
                mSideMidSize = 0;
                mTallness = 0;
                mOnChangeStateEvent = null;
                mActiveReaction = null;
                mPassiveReaction = null;
                mNumValues.Clear();
                mPropertyValues.Clear();
                mActiveFlags.Clear();
                mComponents.Clear();
            }

            /// <summary>
            /// A copy that can be changed freely.
            /// </summary>
            public static Descriptor GetCopy(Descriptor aDescriptor)
            {
                // Fields are written directly, which bypasses the setters and so the lock check;
                // the collections are rebuilt from the source's, so later edits to one side don't
                // reach the other, while the delegate and reaction objects stay shared.
                Descriptor lCopy = new Descriptor();
                lCopy.mName = aDescriptor.mName;
                lCopy.mAnimLibraryKey = aDescriptor.mAnimLibraryKey;
                lCopy.mImageLibraryKey = aDescriptor.mImageLibraryKey;
                lCopy.mStateDictionary = aDescriptor.mStateDictionary;
                lCopy.mPersistentState = aDescriptor.mPersistentState;
                lCopy.mHumanControlState = aDescriptor.mHumanControlState;
                lCopy.mCpuControlState = aDescriptor.mCpuControlState;
                lCopy.mDepthMidSize = aDescriptor.mDepthMidSize;
                lCopy.mSideMidSize = aDescriptor.mSideMidSize;
                lCopy.mTallness = aDescriptor.mTallness;
                lCopy.mOnChangeStateEvent = aDescriptor.mOnChangeStateEvent;
                lCopy.mActiveReaction = aDescriptor.mActiveReaction;
                lCopy.mPassiveReaction = aDescriptor.mPassiveReaction;
                // A new dictionary filled from the source's; its string and float values need no
                // deeper copy.
                lCopy.mNumValues = new Dictionary<string, float>(aDescriptor.mNumValues);
                lCopy.mPropertyValues = new Dictionary<string, string>(aDescriptor.mPropertyValues);
                lCopy.mActiveFlags = new List<string>(aDescriptor.mActiveFlags);
                lCopy.mComponents = new List<KeyValuePair<string, string>>(aDescriptor.mComponents);
                return lCopy;
            }

            /// <summary>
            /// A copy that can't be changed anymore.
            /// </summary>
            public static Descriptor GetLockedCopy(Descriptor aDescriptor)
            {
                // Locked only after GetCopy has filled it; the source is left as it was, still
                // editable if it was.
                Descriptor lCopy = GetCopy(aDescriptor);
                lCopy.mLocked = true;
                return lCopy;
            }

            private void CheckUnlocked()
            {
                if (mLocked)
                {
                    // The message carries mName, which may be null if no name was set before
                    // locking.
                    throw new InvalidOperationException("The descriptor \"" + mName + "\" is locked.");
                }
            }
            #endregion
        }
    }
}
