using System;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Services
{
    /// <summary>
    /// Represents a 2d grid of data.
    /// </summary>
    public class DataGrid<T>
    {
        private uint mColumns;
        private uint mRows;
        /// <summary>
        /// Indexed as [column, row]; every loop here keeps x as the first index.
        /// </summary>
        private T[,] mGridData;

        #region Properties Region
        /// <summary>
        /// The Columns of the grid.
        /// </summary>
        public uint Columns
        {
            get { return mColumns; }
        }
        /// <summary>
        /// The rows of the grid.
        /// </summary>
        public uint Rows
        {
            get { return mRows; }
        }
        /// <summary>
        /// The whole data inside the grid.
        /// </summary>
        public T[,] Data
        {
            // This is the live array, not a copy: writes through it change the grid, and a
            // reference kept across EnlargeCanvas or CropCanvas still points to the replaced
            // array.
            get { return mGridData; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a grid with of type T with the sepecified aoumnts of columns and rows.
        /// </summary>
        /// <param name="aColumns">The Columns of the grid.</param>
        /// <param name="aRows">The Rows of the grid.</param>
        public DataGrid(uint aColumns, uint aRows)
        {
            mColumns = aColumns;
            mRows = aRows;

            mGridData = new T[aColumns, aRows];
        }
        #endregion

        #region Grid mannagement
        /// <summary>
        /// Clear the entire grid and asigns the aObj value to all the data.
        /// </summary>
        /// <param name="aObj">The object value.</param>
        public void Clear(T aObj)
        {
            for (int y = 0; y < mRows; y++)
            {
                for (int x = 0; x < mColumns; x++)
                {
                    mGridData[x, y] = aObj;
                }
            }
        }
        /// <summary>
        /// Gets the value for the x,y coord.
        /// </summary>
        /// <param name="x">The column</param>
        /// <param name="y">The row</param>
        public T GetAt(uint x, uint y)
        {
            return mGridData[x, y];
        }
        /// <summary>
        /// Gets the value for the x,y coord.
        /// </summary>
        /// <param name="x">The column</param>
        /// <param name="y">The row</param>
        public T GetAt(int x, int y)
        {
            // Out-of-range or negative coordinates throw IndexOutOfRangeException; there is no
            // other bounds check.
            return mGridData[x, y];
        }
        /// <summary>
        /// Gets the value for the x,y coord.
        /// </summary>
        /// <param name="pos">The coord composed by (column,row).</param>
        public T GetAt(Coord2D pos)
        {
            return mGridData[pos.X, pos.Y];
        }
        /// <summary>
        /// Sets the value for the x,y coord.
        /// </summary>
        /// <param name="x">The column</param>
        /// <param name="y">The row</param>
        public void SetAt(uint x, uint y, T obj)
        {
            mGridData[x, y] = obj;
        }
        /// <summary>
        /// Sets the value for the x,y coord.
        /// </summary>
        /// <param name="x">The column</param>
        /// <param name="y">The row</param>
        public void SetAt(int x, int y, T obj)
        {
            mGridData[x, y] = obj;
        }
        /// <summary>
        /// Sets the value for the x,y coord.
        /// </summary>
        /// <param name="pos">The coord composed by (column,row).</param>
        public void SetAt(Coord2D pos, T obj)
        {
            mGridData[pos.X, pos.Y] = obj;
        }
        /// <summary>
        /// Gets a copy of the data of the grid.
        /// </summary>
        public T[,] GetDataCopy()
        {
            T[,] data = new T[mColumns, mRows];
            // Copy data
            for (int y = 0; y < mRows; y++)
            {
                for (int x = 0; x < mColumns; x++)
                {
                    // Element-wise copy: for a reference type T the new array shares the same
                    // objects.
                    data[x, y] = mGridData[x, y];
                }
            }

            return data;
        }
        #endregion

        #region CanvasManagement
        /// <summary>
        /// Expands the canvas to fit more tiles, the expantion would spread
        /// from the bottom and right axis.
        /// </summary>
        /// <param name="aAddedColumns">The number of columns to increment the canvas by.</param>
        /// <param name="aAddedRows">The number of rows to increment the canvas by.</param>
        /// <param name="aObjToNewPlaces">The object to asisgn to the new empty places in the canvas.</param>
        public void EnlargeCanvas(
            uint aAddedColumns,
            uint aAddedRows,
            T aObjToNewPlaces)
        {
            // get the final sizes
            uint finalColumnSize = mColumns + aAddedColumns;
            // With zero added columns and rows, a fresh array with the same content still replaces
            // the old one.
            uint finalRowSize = mRows + aAddedRows;

            // Create the data
            T[,] data = new T[finalColumnSize, finalRowSize];

            // Copy the actual data starting from 0 ~ actualSize
            for (int y = 0; y < mRows; y++)
            {
                // The copy and fill loops read the old mColumns and mRows, so the fields are
                // updated only at the end.
                for (int x = 0; x < mColumns; x++)
                {
                    data[x, y] = mGridData[x, y];
                }
            }

            // Set the increased space values
            uint horIterStart, verIterStart;

            // Set the new places data
            for (verIterStart = 0; verIterStart < finalRowSize; verIterStart++)
            {
                // This ensures that it won't overights something
                horIterStart = verIterStart >= mRows ? 0 : mColumns;

                // Rows above the old height start at column mColumns so copied cells are kept;
                // rows at or past mRows are filled from column 0. E.g. 2x2 enlarged by 1 and 1
                // becomes 3x3 with five new cells: (2,0), (2,1) and all of row 2.
                for (; horIterStart < finalColumnSize; horIterStart++)
                {
                    data[horIterStart, verIterStart] = aObjToNewPlaces;
                }
            }

            // Set the tiles data with the new array
            mGridData = data;

            // Set the new sizes
            mColumns = finalColumnSize;
            mRows = finalRowSize;
        }
        /// <summary>
        /// Crops the canvas of the tile layout by x, y from left top axis, to x + aCropColumns, y + aCropRows to right bottom axis.
        /// </summary>
        /// <param name="aCropX">The left column to crop the canvas by.</param>
        /// <param name="aCropY">The up row to crop the canvas by.</param>
        /// <param name="aCropColumns">The right column to crop the canvas by.</param>
        /// <param name="aCropRows">The bottom row to cop the canvas by.</param>
        public void CropCanvas(uint aCropX, uint aCropY, uint aCropColumns, uint aCropRows)
        {
            //
            // This function basically does:
            //      It get the data inside the specified bounds
            //      Copies it to a new 2d array and
            //      Sets the data inside the class to the new 2d array
            //

            // Create the area
            T[,] croppedTiles = new T[aCropColumns, aCropRows];

            // Copy the data
            for (int y = 0; y < aCropRows; y++)
            {
                // aCropColumns and aCropRows are the size of the kept window, not its right and
                // bottom edges; e.g. cropping with (1,1,2,2) keeps source cells x 1..2, y 1..2.
                for (int x = 0; x < aCropColumns; x++)
                {
                    // If the window runs past the grid this throws before any field is assigned,
                    // so the grid is left unchanged.
                    croppedTiles[x, y] = mGridData[x + aCropX, y + aCropY];
                }
            }

            // Save the new values
            mColumns = aCropColumns;
            mRows = aCropRows;

            // Set the tiles data with the new array
            mGridData = croppedTiles;
        }
        #endregion


        #region Utilities
        /// <summary>
        /// Check if the grid contains an element.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        public bool Contains(T obj)
        {
            // Iterates on the data
            var data = mGridData;

            // Scans column by column and ends at the first match. For a reference type T, a null
            // obj throws NullReferenceException as soon as a cell is checked.
            for (int i = data.GetLowerBound(0), iU = data.GetUpperBound(0);
                i <= iU; i++)
            {
                for (int j = data.GetLowerBound(1), jU = data.GetUpperBound(1);
                    j <= jU; j++)
                {

                    // get the data
                    T dataObj = data[i, j];


                    // if it is the searched value return true
                    if (obj.Equals(dataObj))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true if an element of the list satisfies the condition detailed in specified predicate, and false otherwise.
        /// </summary>
        /// <param name="aPredicate">The predicate to check for.</param>
        public bool Contains(Predicate<T> aPredicate)
        {
            for (int y = 0; y < mRows; y++)
            {
                for (int x = 0; x < mColumns; x++)
                {
                    // Stops at the first match, so the predicate is not called on the remaining
                    // cells.
                    if (aPredicate(mGridData[x, y]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an enumerable of 2d coords that contains the locations in the grid of the matching predicate query.
        /// </summary>
        /// <param name="aPredicate">The predicate to query for.</param>
        public Coord2D[] GetCoords(Predicate<T> aPredicate)
        {
            // Matches are appended in row order, y then x; an empty array, never null, is returned
            // when none match.
            Coord2D[] coord = new Coord2D[]{};

            for (int y = 0; y < mRows; y++)
            {
                for (int x = 0; x < mColumns; x++)
                {
                    // If it is the searched value add the coords
                    if (aPredicate(mGridData[x, y]))
                    {
                        coord = coord.Concat(new[] { Coord2D.Create(x, y) }).ToArray();
                    }
                }
            }
            
            return coord;
        }
        #endregion
    }
}
