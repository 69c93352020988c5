using System.Collections.Generic;
using IxnoNix.Core;

namespace IxnoNix.Services
{
    public static partial class GridServices
    {
        /// <summary>
        /// Flood fill: paints aObj over the cell at aPos and every cell joined to it (up, down, left, right) that holds
        /// the value that cell had.
        /// </summary>
        public static void Fill<T>(T[,] aGrid, uint aColumns, uint aRows, Coord2D aPos, T aObj)
        {
            // Read before anything is painted, so every cell is compared with the start value
            // rather than the painted one.
            T lOldValue = aGrid[aPos.X, aPos.Y];
            EqualityComparer<T> lComparer = EqualityComparer<T>.Default;

            // A cell qualifies only if it still holds the start value and differs from the new
            // one.
            Fill<T>(aGrid, aColumns, aRows, aPos, aObj,
                (aBaseObj, aNewObj) => lComparer.Equals(aBaseObj, lOldValue) && !lComparer.Equals(aBaseObj, aNewObj));
        }
    }
}
