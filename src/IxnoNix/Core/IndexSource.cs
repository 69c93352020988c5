/*
 * Collects distinct names while open, then on Close freezes them into an array whose positions
 * serve as indices, and runs the registered close actions with the source itself. After closing,
 * names map to indices by position and dictionaries can be flattened into arrays in that order;
 * Reset returns it to an empty, open state. GetIndexedValuesFrom and GetIndexByName read mNames,
 * which stays null unless Close ran after at least one AddName.
 */
using System;
using System.Collections.Generic;

namespace IxnoNix.Core 
{
    public class IndexSource
    {
        private string[] mNames;
        private List<string> mTempNames;

        private bool mClosed;
        private List<Action<IndexSource>> mCloseActions;

        public string[] Names
        {
            get
            {
                return mNames;
            }
        }

        public int Length
        {
            get
            {
                return mNames != null ? mNames.Length : 0;
            }
        }

        public bool IsClosed
        {
            get
            {
                return mClosed;
            }
        }

        public void Reset()
        {
            mClosed = false;
            if (mCloseActions != null)
            {
                mCloseActions.Clear();
            }
            mCloseActions = null;
            if(mTempNames != null)
            {
                mTempNames.Clear();
            }
            mTempNames = null;
            mNames = null;
        }
            
        public void AddName(string aName)
        {
            AssertNotClosed();

            // The first name creates the list; later duplicates are ignored, so each name keeps
            // the position of its first addition.
            if(mTempNames == null)
            {
                mTempNames = new List<string>();
            }
            else if(mTempNames.Contains(aName))
            {
                return;
            }
            
            mTempNames.Add(aName);
        }

        /// <summary>
        /// Unlike AddName, this does not check the closed flag.
        /// </summary>
        public void AddCloseAction(Action<IndexSource> aOnCloseAction)
        {
            if(mCloseActions == null)
            {
                mCloseActions = new List<Action<IndexSource>>();
            }
            
            mCloseActions.Add(aOnCloseAction);
        }

        public void Close()
        {
            AssertNotClosed();

            if(mTempNames != null)
            {
                mNames = mTempNames.ToArray();
            }

            // The flag is set before the actions run, so they already see IsClosed as true and
            // Names filled, and any AddName made from inside them throws.
            mClosed = true;

            if(mCloseActions != null)
            {
                foreach (Action<IndexSource> closeAction in mCloseActions)
                {
                    closeAction(this);
                }
            }
        }

        private void AssertNotClosed()
        {
            if (mClosed)
            {
                throw new Exception("The source definition is closed.");
            }
        }

        public T[] GetIndexedValuesFrom<T>(Dictionary<string, T> aDictionary)
        {
            var resultArray = new T[mNames.Length];
        
            for(int index = 0; index < mNames.Length; index ++)
            {
                string name = mNames[index];
                T value = default(T);
                // TryGetValue leaves default(T) on a miss, so names [a, b] with {b: 5} give [0,
                // 5].
                aDictionary.TryGetValue(name, out value);
                resultArray[index] = value;
            }
        
            return resultArray;
        }

        public int GetIndexByName(string aName)
        {
            for(int index = 0; index < mNames.Length; index ++)
            {
                // Ordinal string equality; the first match wins, and an absent name gives -1.
                if(aName == mNames[index])
                {
                    return index;
                }
            }

            return -1;
        }
    }
}
