/*
 * Static utilities: a predicate search over a sequence that stops early, conversion of a path into
 * one relative to a directory, float formatting with a dot as decimal mark plus invariant-culture
 * parsing, and power-of-two and single-bit checks on ints. The methods share no state and can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoNix.Core
{
    public static class Helper
    {
        /// <summary>
        /// Stops at the first item the predicate accepts, so later items are never evaluated; an
        /// empty sequence yields false.
        /// </summary>
        public static bool EnumerableContainsAny<T>(IEnumerable<T> aArray, Func<T, bool> aPredicate)
        {
            foreach(var item in aArray)
            {
                if(aPredicate(item))
                {
                    return true;
                }
            }
            
            return false;
        }


		public static string GetRelativePath(string aFromDirectory, string aToPath)
		{
            if(aFromDirectory == null)
            {
                throw new ArgumentNullException("aFromDirectory");
            }
            
            if (aToPath == null)
            {
                throw new ArgumentNullException("aToPath");               
            }

            // When both paths are rooted but their roots differ, compared ignoring case, no
            // relative form exists, so the target is returned as is.
            if(System.IO.Path.IsPathRooted(aFromDirectory) && System.IO.Path.IsPathRooted(aToPath))
            {
                if(string.Compare(System.IO.Path.GetPathRoot(aFromDirectory), System.IO.Path.GetPathRoot(aToPath), true) != 0)
                {
                    return aToPath;
                }
            }
            
            var relativePath = new System.Collections.Specialized.StringCollection();
            string[] fromDirectories = aFromDirectory.Split(System.IO.Path.DirectorySeparatorChar);
            string[] toDirectories = aToPath.Split(System.IO.Path.DirectorySeparatorChar);
            
            int length = Math.Min(fromDirectories.Length, toDirectories.Length);
            int lastCommonRoot = -1;
            
            // find common root
            for (int x = 0; x < length; x++)
            {
                if (string.Compare(fromDirectories[x], toDirectories[x], true) != 0)
                {
                    break;
                }

                lastCommonRoot = x;
            }
            
            // If even the first segment differs there is no shared prefix, and the target comes
            // back unchanged.
            if (lastCommonRoot == -1)
            {
                return aToPath;
            }
            
            // add relative folders in from path
            for (int x = lastCommonRoot + 1; x < fromDirectories.Length; x++)
            {
                // Each leftover source segment adds one '..'; empty segments, such as the one a
                // trailing separator leaves, add nothing.
                if (fromDirectories[x].Length > 0)
                {
                    relativePath.Add("..");
                }
            }

            // add to folders to path
            for (int x = lastCommonRoot + 1; x < toDirectories.Length; x++)
            {
                relativePath.Add(toDirectories[x]);
            }

            // create relative path
            var relativeParts = new string[relativePath.Count];
            relativePath.CopyTo(relativeParts, 0);

            // With '\' as separator, going from C:\a\b to C:\a\c\d.txt shares C: and a, adds '..'
            // for b, then appends c and d.txt, giving ..\c\d.txt.
            string newPath = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), relativeParts);

            return newPath;
        }

        public static string ToString(float aFloat)
        {
            // Formats with the current culture, then turns a decimal comma into a dot so
            // ParseFloat can read the text back.
            return aFloat.ToString().Replace(",", ".");
        }

        public static int GetIntFromAmountOfBits(int aBits)
        {
            // Returns 2 to the power aBits, e.g. 3 gives 8.
            return (int)Math.Pow(2, aBits);
        }

        public static bool GetBitIndex(int aNumber, int aBitIndex)
        {
            // Masks with 2^aBitIndex: 5 with index 2 gives 5 & 4 = 4, so true.
            var valueToCheck = (aNumber & (int)Math.Pow(2, aBitIndex));
            return valueToCheck != 0;
        }

        public static float ParseFloat(string p)
        {
            return float.Parse(p, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
