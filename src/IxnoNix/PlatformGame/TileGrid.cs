/*
 * Fixed-size grid of tile values indexed [column, row] and filled with a default at construction.
 * GetAt and SetAt do no range check, so indices outside 0..Columns-1 or 0..Rows-1 raise
 * IndexOutOfRangeException.
 */
#region Using Statements
#endregion

namespace IxnoNix.PlatformGame
{
    public class TileGrid<TILE_TYPE> where TILE_TYPE : struct
    {
        private TILE_TYPE[,] mGridTiles;
        private int mColumns;
        private int mRows;

        public TileGrid(TILE_TYPE aDefaultValue, int aColumns, int aRows)
        {
            mGridTiles = new TILE_TYPE[aColumns, aRows];
            mColumns = aColumns;
            mRows = aRows;

            Clear(aDefaultValue);
        }

        /// <summary>
        /// Overwrites every cell with the given value; the grid's size stays the same.
        /// </summary>
        public void Clear(TILE_TYPE aValue)
        {
            for (int k1 = 0; k1 < mRows; k1++)
            {
                for (int k2 = 0; k2 < mColumns; k2++)
                {
                    mGridTiles[k2, k1] = aValue;
                }
            }
        }
        public void SetAt(int aX, int aY, TILE_TYPE aValue)
        {
            mGridTiles[aX, aY] = aValue;
        }
        public TILE_TYPE GetAt(int aX, int aY)
        {
            return mGridTiles[aX,aY];
        }
        public int Columns
        {
            get { return mColumns; }
        }
        public int Rows
        {
            get { return mRows; }
        }
    }
}
