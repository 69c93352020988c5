/*
 * Provides grid algorithms: a queue-based flood fill, value replacement, random maze carving on a
 * boolean grid, depth-first path search, and a door-and-key layering pass over such a maze.
 * GenerateMaze walls cells one at a time and uses Replace and Fill to test whether the open area
 * stays connected. GenerateComplexMaze turns a boolean maze into ComplexMazeValue cells and calls
 * TryBlockWithDoor repeatedly. TryBlockWithDoor combines GetPath, the corridor tests and a
 * predicate-driven Fill to put a door on the route to a target and its key in front of it. Each
 * key becomes the next target to protect, so the doors form a chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Services
{
    public static partial class GridServices
    {
        /// <summary>
        /// Returns whether a cell currently holding aBaseObj may be overwritten with aNewObj; Fill
        /// consults it once for the start cell and once for every in-bounds neighbour it examines.
        /// </summary>
        public delegate bool ReplaceTest<T>(T aBaseObj, T aNewObj);

        /// <summary>
        /// Converts the coordinates to a Coord2D and forwards to the overload that takes the raw
        /// array plus its column and row counts.
        /// </summary>
        public static void Fill<T>(DataGrid<T> aGrid, int aX, int aY, T aObj)
        {
            GridServices.Fill<T>(aGrid.Data, aGrid.Columns, aGrid.Rows, Coord2D.Create(aX, aY), aObj);
        }

        /// <summary>
        /// Breadth-first flood fill over 4-connected neighbours. The start cell is always
        /// overwritten with aObj, but spreading happens only if aPredicate accepts replacing its
        /// previous value. Each neighbour is painted as it is queued, so aPredicate must return
        /// false for a cell already holding aObj, or the same cells are queued again and the loop
        /// never ends. ComplexMazeValue.CanFilled meets this: a FLOOR of level 2 is not refilled by
        /// a FLOOR of level 2.
        /// </summary>
        public static void Fill<T>(T[,] aGrid, uint aColumns, uint aRows, Coord2D aPos, T aObj, ReplaceTest<T> aPredicate)
        {
            // Used as a FIFO queue: positions are appended at the end and taken from the front.
            LinkedList<Coord2D> lVectorList = new LinkedList<Coord2D>();
            T lObjToPaint = aObj;
            // Read before overwriting, because the predicate must judge the old content of the
            // start cell, not aObj.
            T lOldValue = aGrid[aPos.X, aPos.Y];

            aGrid[aPos.X, aPos.Y] = aObj;

            if (aPredicate(lOldValue, lObjToPaint))
            {
                lVectorList.AddLast(aPos);
                while (lVectorList.Count > 0)
                {
                    Coord2D v = lVectorList.First.Value;
                    lVectorList.RemoveFirst();

                    foreach (Coord2D lVector in new Coord2D[] { 
                        Coord2D.Up,
                        Coord2D.Down,
                        Coord2D.Left,
                        Coord2D.Right
                    })
                    {
                        Coord2D lPosToPaint = v + lVector;
                        // Skips neighbours outside 0..aColumns-1 and 0..aRows-1, so border cells
                        // expand without indexing outside the array.
                        if (lPosToPaint.X >= 0 && lPosToPaint.X < aColumns && lPosToPaint.Y < aRows && lPosToPaint.Y >= 0)
                        {
                            if (aPredicate(aGrid[lPosToPaint.X, lPosToPaint.Y], lObjToPaint))
                            {
                                lVectorList.AddLast(lPosToPaint);
                                // Painting on enqueue rather than on dequeue keeps two neighbours
                                // of the same cell from both queuing it.
                                aGrid[lPosToPaint.X, lPosToPaint.Y] = lObjToPaint;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every cell row by row and writes aNewObj wherever the stored value Equals
        /// aObjToReplace. Returns true if at least one cell changed; an empty grid returns false.
        /// </summary>
        public static bool Replace<T>(DataGrid<T> aGrid, T aObjToReplace, T aNewObj)
        {
            bool lReturn = false;
            for (uint lYPos = 0; lYPos < aGrid.Rows; ++lYPos)
            {
                for (uint lXPos = 0; lXPos < aGrid.Columns; ++lXPos)
                {
                    if (aGrid.GetAt(lXPos, lYPos).Equals(aObjToReplace))
                    {
                        aGrid.SetAt(lXPos, lYPos, aNewObj);
                        lReturn = true;
                    }
                }
            }
            return lReturn;
        }

        public static bool TestPredicate(bool a)
        {
            return !a;
        }

        public static class Maze
        {
            /// <summary>
            /// Working states for GenerateMaze: AVAILABLE_ZONE is an undecided cell, LIMIT a wall,
            /// RESERVED_ZONE a cell that must stay open and ends up as passage, and MARKED_ZONE a
            /// cell reached by the connectivity fill.
            /// </summary>
            private enum MazeValues
            {
                AVAILABLE_ZONE = 0, LIMIT, RESERVED_ZONE, MARKED_ZONE
            }

            /// <summary>
            /// Carves a maze in which true marks an open cell and false a wall. Every even-x,
            /// even-y cell starts as wall, every odd-x, odd-y cell is reserved open, and
            /// aReservedZones adds further {x, y} cells that must stay open. Each remaining cell is
            /// tried as a wall in random order and kept as wall only if the open area stays
            /// connected; otherwise it becomes open. For a 5×5 grid the fixed open cells are (1,1),
            /// (3,1), (1,3) and (3,3).
            /// </summary>
            public static DataGrid<bool> GenerateMaze(uint aColumns, uint aRows, Random aRandom, params int[][] aReservedZones)
            {
                Random lRandom = aRandom;
                List<int[]> lReservedZones = new List<int[]>(aReservedZones);
                List<int[]> lFreeZones = new List<int[]>();

                DataGrid<MazeValues> lMapTemplate = new DataGrid<MazeValues>(aColumns, aRows);
                lMapTemplate.Clear(MazeValues.AVAILABLE_ZONE);

                // Pillars: every even-even cell is a wall from the start and is never
                // reconsidered.
                for (int lY = 0; lY < lMapTemplate.Rows; lY += 2)
                {
                    for (int lX = 0; lX < lMapTemplate.Columns; lX += 2)
                    {
                        lMapTemplate.SetAt(lX, lY, MazeValues.LIMIT);
                    }
                }

                for (int lY = 1; lY < lMapTemplate.Rows; lY += 2)
                {
                    for (int lX = 1; lX < lMapTemplate.Columns; lX += 2)
                    {
                        lReservedZones.Add(new int[] { lX, lY });
                    }
                }

                bool lExit = false;
                while (!lExit)
                {
                    // Rewritten at the top of each pass because the connectivity test below turns
                    // reserved cells into AVAILABLE_ZONE and then MARKED_ZONE. This also leaves
                    // them as RESERVED_ZONE when the loop exits, which the final conversion relies
                    // on.
                    foreach (int[] e in lReservedZones)
                    {
                        lMapTemplate.SetAt(e[0], e[1], MazeValues.RESERVED_ZONE);
                    }

                    // Undecided cells are gathered afresh each pass. Every pass settles exactly
                    // one of them, as wall or as reserved cell, so the list shrinks by one until
                    // it is empty.
                    lFreeZones.Clear();
                    for (int lY = 0; lY < lMapTemplate.Rows; ++lY)
                    {
                        for (int lX = 0; lX < lMapTemplate.Columns; ++lX)
                        {
                            if (lMapTemplate.GetAt(lX, lY) == MazeValues.AVAILABLE_ZONE)
                            {
                                lFreeZones.Add(new int[] { lX, lY });
                            }
                        }
                    }

                    if (lFreeZones.Count > 0)
                    {
                        int[] lPos = lFreeZones[lRandom.Next(lFreeZones.Count)];
                        // Tentatively walls the randomly chosen cell.
                        lMapTemplate.SetAt(lPos[0], lPos[1], MazeValues.LIMIT);

                        // Reserved cells join the undecided ones so that the fill below spreads
                        // through every open cell at once.
                        GridServices.Replace<MazeValues>(lMapTemplate, MazeValues.RESERVED_ZONE, MazeValues.AVAILABLE_ZONE);

                        // Row-major search for the first open cell to start the fill; the outer
                        // break leaves both loops once it is set.
                        int[] lStart = new int[] { -1, -1 };
                        for (int lY = 0; lY < lMapTemplate.Rows; ++lY)
                        {
                            for (int lX = 0; lX < lMapTemplate.Columns; ++lX)
                            {
                                if (lMapTemplate.GetAt(lX, lY) == MazeValues.AVAILABLE_ZONE)
                                {
                                    lStart[0] = lX;
                                    lStart[1] = lY;
                                    break;
                                }
                            }
                            if (lStart[0] != -1)
                            {
                                break;
                            }
                        }

                        // Reached when walling the chosen cell leaves no open cell at all. An
                        // example is a 1×3 grid with no odd-odd cell, where the only undecided
                        // cell is the one just walled.
                        if (lStart[0] == -1)
                        {
                            throw new Exception("=(");
                        }

                        // Marks the open cells reached from lStart with MARKED_ZONE, using the
                        // forwarding overload of Fill.
                        GridServices.Fill<MazeValues>(lMapTemplate, lStart[0], lStart[1], MazeValues.MARKED_ZONE);

                        // An AVAILABLE_ZONE cell that survived the fill was not reached from
                        // lStart. The tentative wall is therefore undone and the cell is added to
                        // the reserved list, which makes it permanent passage from the next pass
                        // on.
                        if (lMapTemplate.Contains(MazeValues.AVAILABLE_ZONE))
                        {
                            lReservedZones.Add(lPos);
                            lMapTemplate.SetAt(lPos[0], lPos[1], MazeValues.AVAILABLE_ZONE);
                        }

                        // Returns marked cells to AVAILABLE_ZONE; the reserved ones among them are
                        // restored at the next pass.
                        GridServices.Replace<MazeValues>(lMapTemplate, MazeValues.MARKED_ZONE, MazeValues.AVAILABLE_ZONE);
                    }
                    else
                    {
                        lExit = true;
                    }
                }

                DataGrid<bool> lMap = new DataGrid<bool>(lMapTemplate.Columns, lMapTemplate.Rows);
                lMap.Clear(false);

                for (int lY = 0; lY < lMapTemplate.Rows; ++lY)
                {
                    for (int lX = 0; lX < lMapTemplate.Columns; ++lX)
                    {
                        // Only RESERVED_ZONE becomes open. By now every undecided cell has been
                        // settled, so all other cells are walls.
                        if (lMapTemplate.GetAt(lX, lY) == MazeValues.RESERVED_ZONE)
                        {
                            lMap.SetAt(lX, lY, true);
                        }
                    }
                }

                return lMap;
            }

            /// <summary>
            /// Finds a route between two {x, y} cells over the true cells of aMaze by depth-first
            /// search on a copy, leaving aMaze unmodified. The steps run from aStartPos to aGoalPos
            /// inclusive. If the goal cannot be reached, the result is only the start cell, so
            /// callers should compare its last element with the goal. The route is the first one
            /// found, not necessarily the shortest.
            /// </summary>
            public static int[][] GetMazeSolution(DataGrid<bool> aMaze, int[] aStartPos, int[] aGoalPos)
            {
                bool[,] aMap = new bool[aMaze.Columns, aMaze.Rows];
                for (int lRow = 0; lRow < aMaze.Rows; ++lRow)
                {
                    for (int lCol = 0; lCol < aMaze.Columns; ++lCol)
                    {
                        aMap[lCol, lRow] = aMaze.GetAt(lCol, lRow);
                    }
                }

                return FillStepTo(ref aMap, aMaze.Columns, aMaze.Rows, aStartPos[0], aStartPos[1], new int[0][], aGoalPos);
            }

            /// <summary>
            /// Recursive search step. Neighbours are tried in the order up, left, right, down, and
            /// a branch counts as successful only when its returned path ends at aGoalPos.
            /// </summary>
            private static int[][] FillStepTo(ref bool[,] aMaze, uint aColumns, uint aRows, int aX, int aY, int[][] aPrevSteps, int[] aGoalPos)
            {
                int lX = aX;
                int lY = aY;
                // Clearing the cell marks it visited. The mark persists after a dead-end branch
                // returns, so no cell is entered twice and recursion depth is bounded by the
                // number of true cells.
                aMaze[lX, lY] = false;
                // Each call builds a new array, so the steps of an abandoned branch are discarded
                // when it returns.
                int[][] lSteps = aPrevSteps.Concat(new int[][] { new int[] { lX, lY } }).ToArray();

                if (aGoalPos[0] == lX && aGoalPos[1] == lY)
                {
                    return lSteps;
                }

                if (lY > 0 && aMaze[lX, lY - 1])
                {
                    int[][] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, lX, lY - 1, lSteps, aGoalPos);
                    if (lNewSteps.Last()[0] == aGoalPos[0] && lNewSteps.Last()[1] == aGoalPos[1])
                    {
                        return lNewSteps;
                    }
                }

                if (lX > 0 && aMaze[lX - 1, lY])
                {
                    int[][] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, lX - 1, lY, lSteps, aGoalPos);
                    if (lNewSteps.Last()[0] == aGoalPos[0] && lNewSteps.Last()[1] == aGoalPos[1])
                    {
                        return lNewSteps;
                    }
                }

                if (lX < aColumns - 1 && aMaze[lX + 1, lY])
                {
                    int[][] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, lX + 1, lY, lSteps, aGoalPos);
                    if (lNewSteps.Last()[0] == aGoalPos[0] && lNewSteps.Last()[1] == aGoalPos[1])
                    {
                        return lNewSteps;
                    }
                }

                if (lY < aRows - 1 && aMaze[lX, lY + 1])
                {
                    int[][] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, lX, lY + 1, lSteps, aGoalPos);
                    if (lNewSteps.Last()[0] == aGoalPos[0] && lNewSteps.Last()[1] == aGoalPos[1])
                    {
                        return lNewSteps;
                    }
                }

                // No neighbour led to the goal; the caller detects this because the last element
                // is not the goal.
                return lSteps;
            }
            
            /// <summary>
            /// Cell of a maze with doors and keys: Type gives the kind of cell, and Level pairs a
            /// door with the key of the same level. Reserved cells are never overwritten by a fill
            /// that uses CanFilled.
            /// </summary>
            public struct ComplexMazeValue
            {
                public enum ValueType
                {
                    KEY = 0, REQUIRED_KEY, DOOR, REQUIRED_DOOR, FLOOR, LIMIT, SOLUTION
                }

                public ValueType Type;
                public int Level;
                public bool Reserved;

                public bool IsKey { get { return this.Type == ValueType.KEY || this.Type == ValueType.REQUIRED_KEY; } }
                public bool IsDoor { get { return this.Type == ValueType.DOOR || this.Type == ValueType.REQUIRED_DOOR; } }
                /// <summary>
                /// Keys, floors and SOLUTION cells are walkable; doors and walls block GetPath.
                /// </summary>
                public bool IsWalkable { get { return this.Type != ValueType.DOOR && this.Type != ValueType.REQUIRED_DOOR && this.Type != ValueType.LIMIT; } }

                public ComplexMazeValue(ValueType aType, int aLv)
                {
                    this.Type = aType;
                    this.Level = aLv;
                    this.Reserved = false;
                }

                public ComplexMazeValue(ValueType aType, int aLv, bool aReserved)
                {
                    this.Type = aType;
                    this.Level = aLv;
                    this.Reserved = aReserved;
                }

                public bool CanBeFilledWith(ComplexMazeValue aOther)
                {
                    if (Reserved)
                    {
                        return false;
                    }
                    // Only unreserved FLOOR cells can be filled, and a FLOOR filler needs a higher
                    // level. FLOOR level 1 turns level-0 floor into level 1, but a level-1 cell
                    // then rejects further level-1 fill, which stops Fill from revisiting it.
                    return this.Type == ValueType.FLOOR && (aOther.Type != ValueType.FLOOR || aOther.Level > this.Level);
                }

                /// <summary>
                /// Static form matching ReplaceTest&lt;ComplexMazeValue&gt;, so it can be passed
                /// straight to Fill.
                /// </summary>
                public static bool CanFilled(ComplexMazeValue aBase, ComplexMazeValue aWith)
                {
                    return aBase.CanBeFilledWith(aWith);
                }
            }

            /// <summary>
            /// Converts a boolean maze into level-0 FLOOR for true cells and LIMIT for false ones,
            /// then places doors from level 1 upward. Level n blocks the route from aStartPos to
            /// the previous target, which is aEndPos for level 1 and the key of level n-1
            /// afterwards. The loop ends at the first level for which TryBlockWithDoor returns
            /// Coord2D.Negative.
            /// </summary>
            public static DataGrid<ComplexMazeValue> GenerateComplexMaze(DataGrid<bool> aBaseMap, int aRandomSeed, Coord2D aStartPos, Coord2D aEndPos, Random aRnd)
            {
                DataGrid<ComplexMazeValue> lMap = new DataGrid<ComplexMazeValue>(aBaseMap.Columns, aBaseMap.Rows);
                for (int lRow = 0; lRow < lMap.Rows; ++lRow)
                {
                    for (int lCol = 0; lCol < lMap.Columns; ++lCol)
                    {
                        lMap.SetAt(lCol, lRow, new ComplexMazeValue((aBaseMap.GetAt(lCol, lRow)) ? ComplexMazeValue.ValueType.FLOOR : ComplexMazeValue.ValueType.LIMIT, 0));
                    }
                }

                int lDoorLv = 0;
                Coord2D lProtectedPos = aEndPos;
                while (lProtectedPos != Coord2D.Negative)
                {
                    ++lDoorLv;
                    lProtectedPos = TryBlockWithDoor(lMap, lDoorLv, aStartPos, lProtectedPos, 2, aRnd);
                }

                return lMap;
            }

            /// <summary>
            /// Tries to place one door of level aDoorLv on the route from aStartPos to aBlockedPos,
            /// plus its key in a dead end still reachable from the start. Edits go to a copy and
            /// are written back only when both have a place. A failed attempt therefore returns
            /// Coord2D.Negative and leaves aMaze unchanged; success returns the key position.
            /// </summary>
            public static Coord2D TryBlockWithDoor
            (
                DataGrid<ComplexMazeValue> aMaze,
                int aDoorLv,
                Coord2D aStartPos,
                Coord2D aBlockedPos, int aMinDistance,
                Random aRnd)
            {
                Coord2D lPos = GetAvailableDoorPos(aMaze, aStartPos, aBlockedPos, aMinDistance, aRnd);

                if (lPos == Coord2D.Negative)
                {
                    return Coord2D.Negative;
                }

                ComplexMazeValue[,] lMapCopy = aMaze.GetDataCopy();
                lMapCopy[lPos.X, lPos.Y] = new ComplexMazeValue(ComplexMazeValue.ValueType.DOOR, aDoorLv);
                // Repaints with level aDoorLv every FLOOR reachable from the start without
                // crossing a door or key. The new door stops the fill, so cells behind it keep
                // their lower level.
                GridServices.Fill<ComplexMazeValue>(lMapCopy,
                        aMaze.Columns, aMaze.Rows,
                        aStartPos,
                        new ComplexMazeValue(ComplexMazeValue.ValueType.FLOOR, aDoorLv),
                        ComplexMazeValue.CanFilled);

                Coord2D[] lKeysWherePlaced = new Coord2D[0];
                for (int lRow = 0; lRow < aMaze.Rows; ++lRow)
                {
                    for (int lCol = 0; lCol < aMaze.Columns; ++lCol)
                    {
                        // Key candidates are the freshly repainted cells that are dead ends. The
                        // dead-end test reads aMaze, which lacks the new door, but
                        // GetFreeAdyacentCount counts doors as free either way.
                        if (lMapCopy[lCol, lRow].Type == ComplexMazeValue.ValueType.FLOOR && lMapCopy[lCol, lRow].Level == aDoorLv && IsEndWay(aMaze, Coord2D.Create(lCol, lRow)))
                        {
                            lKeysWherePlaced = lKeysWherePlaced.Concat(new Coord2D[] { Coord2D.Create(lCol, lRow) }).ToArray();
                        }
                    }
                }

                if (lKeysWherePlaced.Count() == 0)
                {
                    return Coord2D.Negative;
                }

                Coord2D lKeyLocation = lKeysWherePlaced[aRnd.Next(lKeysWherePlaced.Count())];
                lMapCopy[lKeyLocation.X, lKeyLocation.Y] = new ComplexMazeValue(ComplexMazeValue.ValueType.KEY, aDoorLv);

                for (int lRow = 0; lRow < aMaze.Rows; ++lRow)
                {
                    for (int lCol = 0; lCol < aMaze.Columns; ++lCol)
                    {
                        aMaze.SetAt(lCol, lRow, lMapCopy[lCol, lRow]);
                    }
                }

                return lKeyLocation;
            }

            public static Coord2D GetAvailableDoorPos(DataGrid<ComplexMazeValue> aMaze, Coord2D aStartPos, Coord2D aProtectedPos, int aMinDistance, Random aRnd)
            {
                Coord2D[] mSolution = GetPath(aMaze, aStartPos, aProtectedPos);
                // Requires more than max(aMinDistance, 1) steps: with aMinDistance 2, a path of
                // three cells is rejected and one of four cells is accepted. This also keeps the
                // start, index 0, out of the candidate range below.
                if (Math.Max(aMinDistance, 1) >= mSolution.Count() - 1)
                {
                    return Coord2D.Negative;
                }

                Coord2D[] lCoors = new Coord2D[0];
                // Walks back from the cell before the goal: for path indices 0..5 and aMinDistance
                // 2, it checks indices 4 and 3. With aMinDistance 0 or less, no index qualifies.
                for (int lSolutionIndex = mSolution.Count() - 2; lSolutionIndex > mSolution.Count() - 2 - aMinDistance; --lSolutionIndex)
                {
                    if (IsLinearConduct(aMaze, mSolution[lSolutionIndex]))
                    {
                        lCoors = lCoors.Concat(new Coord2D[] { mSolution[lSolutionIndex] })
                                        .ToArray();
                    }
                }

                if (lCoors.Count() == 0)
                {
                    return Coord2D.Negative;
                }

                return lCoors[aRnd.Next(lCoors.Count())];
            }

            /// <summary>
            /// Depth-first route search over walkable cells on a copy, so doors and walls block it
            /// and aMaze is untouched. If the goal is unreachable, the result is only the start
            /// cell.
            /// </summary>
            public static Coord2D[] GetPath(DataGrid<ComplexMazeValue> aMaze, Coord2D aStartPos, Coord2D aGoalPos)
            {
                ComplexMazeValue[,] lMapCopy = new ComplexMazeValue[aMaze.Columns, aMaze.Rows];
                for (int lRow = 0; lRow < aMaze.Rows; ++lRow)
                {
                    for (int lCol = 0; lCol < aMaze.Columns; ++lCol)
                    {
                        lMapCopy[lCol, lRow] = aMaze.GetAt(lCol, lRow);
                    }
                }

                return FillStepTo(ref lMapCopy, aMaze.Columns, aMaze.Rows, aStartPos, new Coord2D[0], aGoalPos);
            }

            /// <summary>
            /// Same search as the boolean FillStepTo: visited cells become LIMIT with level -1 in
            /// the copy, neighbours are tried up, left, right, down, and a branch succeeds only
            /// when its path ends at aGoalPos.
            /// </summary>
            private static Coord2D[] FillStepTo(ref ComplexMazeValue[,] aMaze, uint aColumns, uint aRows, Coord2D aPos, Coord2D[] aPrevSteps, Coord2D aGoalPos)
            {
                aMaze[aPos.X, aPos.Y] = new ComplexMazeValue(ComplexMazeValue.ValueType.LIMIT, -1);
                Coord2D[] lSteps = aPrevSteps.Concat(new Coord2D[] { aPos }).ToArray();

                if (aGoalPos == aPos)
                {
                    return lSteps;
                }

                if (aPos.Y > 0 && aMaze[aPos.X, aPos.Y - 1].IsWalkable)
                {
                    Coord2D[] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, aPos + Coord2D.Up, lSteps, aGoalPos);
                    if (lNewSteps.Last() == aGoalPos)
                    {
                        return lNewSteps;
                    }
                }

                if (aPos.X > 0 && aMaze[aPos.X - 1, aPos.Y].IsWalkable)
                {
                    Coord2D[] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, aPos + Coord2D.Left, lSteps, aGoalPos);
                    if (lNewSteps.Last() == aGoalPos)
                    {
                        return lNewSteps;
                    }
                }

                if (aPos.X < aColumns - 1 && aMaze[aPos.X + 1, aPos.Y].IsWalkable)
                {
                    Coord2D[] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, aPos + Coord2D.Right, lSteps, aGoalPos);
                    if (lNewSteps.Last() == aGoalPos)
                    {
                        return lNewSteps;
                    }
                }

                if (aPos.Y < aRows - 1 && aMaze[aPos.X, aPos.Y + 1].IsWalkable)
                {
                    Coord2D[] lNewSteps = FillStepTo(ref aMaze, aColumns, aRows, aPos + Coord2D.Down, lSteps, aGoalPos);
                    if (lNewSteps.Last() == aGoalPos)
                    {
                        return lNewSteps;
                    }
                }

                return lSteps;
            }

            /// <summary>
            /// Counts in-bounds 4-neighbours whose type is not LIMIT, so doors, keys and floors all
            /// count as free; the result is 0 to 4.
            /// </summary>
            public static int GetFreeAdyacentCount(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                int lReturn = 0;

                if (aPos.X > 0 && aMaze.GetAt(aPos.X - 1, aPos.Y).Type != ComplexMazeValue.ValueType.LIMIT)
                {
                    ++lReturn;
                }
                if (aPos.X < aMaze.Columns - 1 && aMaze.GetAt(aPos.X + 1, aPos.Y).Type != ComplexMazeValue.ValueType.LIMIT)
                {
                    ++lReturn;
                }
                if (aPos.Y > 0 && aMaze.GetAt(aPos.X, aPos.Y - 1).Type != ComplexMazeValue.ValueType.LIMIT)
                {
                    ++lReturn;
                }
                if (aPos.Y < aMaze.Rows - 1 && aMaze.GetAt(aPos.X, aPos.Y + 1).Type != ComplexMazeValue.ValueType.LIMIT)
                {
                    ++lReturn;
                }

                return lReturn;
            }

            /// <summary>
            /// A dead end has exactly one free neighbour; IsBifurcation needs three or more and
            /// IsConduct exactly two.
            /// </summary>
            public static bool IsEndWay(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                return GetFreeAdyacentCount(aMaze, aPos) == 1;
            }

            public static bool IsBifurcation(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                return GetFreeAdyacentCount(aMaze, aPos) > 2;
            }

            /// <summary>
            /// True for a straight corridor: a non-LIMIT cell with exactly two free neighbours that
            /// lie opposite each other. A corner with the same count returns false.
            /// </summary>
            public static bool IsLinearConduct(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                if (aMaze.GetAt(aPos).Type == ComplexMazeValue.ValueType.LIMIT)
                {
                    return false;
                }
                if (GetFreeAdyacentCount(aMaze, aPos) != 2)
                {
                    return false;
                }
                // && binds tighter than ||, so this reads as (left and right free) or (up and down
                // free).
                return (aPos.X > 0 && aMaze.GetAt(aPos.X - 1, aPos.Y).Type != ComplexMazeValue.ValueType.LIMIT &&
                        aPos.X < aMaze.Columns - 1 && aMaze.GetAt(aPos.X + 1, aPos.Y).Type != ComplexMazeValue.ValueType.LIMIT
                        || aPos.Y > 0 && aMaze.GetAt(aPos.X, aPos.Y - 1).Type != ComplexMazeValue.ValueType.LIMIT &&
                        aPos.Y < aMaze.Rows - 1 && aMaze.GetAt(aPos.X, aPos.Y + 1).Type != ComplexMazeValue.ValueType.LIMIT);
            }

            /// <summary>
            /// True when exactly two neighbours are free but IsLinearConduct rejects the cell. That
            /// covers a non-LIMIT cell whose free neighbours form a turn, and any LIMIT cell with
            /// two free neighbours, since IsConduct ignores the cell's own type.
            /// </summary>
            public static bool IsNonLinearConduct(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                return !GridServices.Maze.IsLinearConduct(aMaze, aPos) && GridServices.Maze.IsConduct(aMaze, aPos);
            }

            public static bool IsConduct(DataGrid<ComplexMazeValue> aMaze, Coord2D aPos)
            {
                return GetFreeAdyacentCount(aMaze, aPos) == 2;
            }
        }
    }
}
