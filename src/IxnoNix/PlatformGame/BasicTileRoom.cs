#region Using Statements
using System;
using System.Collections.Generic;
using IxnoNix.Core;
#endregion

namespace IxnoNix.PlatformGame
{
    /// <summary>
    /// Represents a basic tile room.
    /// </summary>
    public class BasicTileRoom<OBJ, TILE_DATA, T_COLLISION_INFO> 
        : TiledRoom2D<OBJ, TILE_DATA, T_COLLISION_INFO> where OBJ : IxnoNix.Core.IBasicBounds2D where TILE_DATA : struct, IBasicTile
    {
        #region Variables Declaration
        //
        // Forced Precision for tile checking
        //
        private bool mUseForcedPresicion;
        /// <summary>
        /// This caps the sub-step size, which divides the move distance in SupposeMove. The setter
        /// keeps it at 1 or more.
        /// </summary>
        private int mForcedPresicion = 1;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates a basic tile room with the specified columns rows and tile size.
        /// </summary>
        public BasicTileRoom(int aColumns, int aRows, int aTileWidth, int aTileHeight, TILE_DATA aDefaultValue)
            : base(aColumns, aRows, aTileWidth, aTileHeight, aDefaultValue)
        {
        }
        #endregion

        #region Properties Region
        /// <summary>
        /// Enables or disables the forced precision routine for detecting collisions between the tiles.
        /// </summary>
        public bool UseForcePresicion
        {
            get { return mUseForcedPresicion; }
            set { mUseForcedPresicion = value; }
        }
        /// <summary>
        /// Sets or Gets the Forced Precision used, remember it must be an integer greater or equal then one, the greater the more precise.
        /// It must also be greater than zero or an Exception will be thrown.
        /// </summary>
        public int ForcedPresition
        {
            get { return mForcedPresicion; }
            set 
            {
                if (value < 1)
                {
                    throw new Exception("The forced presition must be greater than zero.");
                }

                mForcedPresicion = value; 
            }
        }
        #endregion

        /// <summary>
        /// <see cref="TiledRoom2D.SupposeMove()"/>
        /// </summary>
        public override PhysicCollisionResult<T_COLLISION_INFO> SupposeMove(OBJ aObj, IxnoNix.Core.Vector2D aFrom, IxnoNix.Core.Vector2D aTo)
        {
            //
            // This function return a modified
            // destination to prevent intersecting tiles
            // and solid walls
            //
            
            #region Error checking
            PhysicCollisionResult<T_COLLISION_INFO> errCheck = CheckMoveInstance(aObj, aFrom, aFrom);

            // Save the error
            bool erroArounNowhere = errCheck.CollisionDetected;
            #endregion
            {
                //
                // Break the movemennt in sub-movements, to prevent 
                // the destination area interception
                //
                // Get the delta movement
                Vector2D realDelta = aTo - aFrom;

                // Get the occupation Width and height to
                // the horizontal walls and vertical walls respectively
                int deltaXSize =
                    Math.Min(this.mTileWidth, aObj.RectForH.Width - 1);
                // Sub-steps are capped at one tile and at the rect size minus 1 on each axis, so
                // no step can jump over a tile. For example, tile width 16 and RectForH width 10
                // give a 9 pixel step.
                int deltaYSize =
                    Math.Min(this.mTileHeight, aObj.RectForV.Height - 1);

                // If it uses forced precision
                if (mUseForcedPresicion)
                {
                    // Forced precision can only shrink the step, never grow it past the tile or
                    // rect limit.
                    if (deltaXSize > this.mForcedPresicion)
                    {
                        deltaXSize = this.mForcedPresicion;
                    }

                    if (deltaYSize > this.mForcedPresicion)
                    {
                        deltaYSize = this.mForcedPresicion;
                    }
                }

                // Get the delta step sizes
                int totalSubMovementX =
                    MathBasics.Ceil(Math.Abs(realDelta.X) / (float)deltaXSize);
                // Ceil rounds a partial step up: 30 pixels over a 9 pixel step gives 4 sub-steps.
                int totalSubMovementY =
                    MathBasics.Ceil(Math.Abs(realDelta.Y) / (float)deltaYSize);

                // Get the maximun of deltas
                int totalSubMovement = Math.Max(totalSubMovementX,
                    totalSubMovementY);

                // Divide total Movement
                if (totalSubMovement > 0)
                {
                    // Splitting evenly keeps both axes advancing together. For example, delta (30,
                    // 5) with step sizes 9 and 16 needs 4 and 1 steps, so 4 steps of (7.5, 1.25)
                    // each. With no movement the count is 0 and the delta stays zero.
                    realDelta =
                        realDelta / (float)totalSubMovement;
                }

                // Set the iterators before movement
                Vector2D iterator = aFrom;

                // Checking iterators
                PhysicCollisionResult<T_COLLISION_INFO> canMove;
                canMove = new PhysicCollisionResult<T_COLLISION_INFO>();
                bool collidedWithWall = false;
                bool collidedWithCeil = false;
                Coord3D lastCollision = Coord3D.ZERO;
                // The do-while runs at least once, so a zero-length move still gets one check at
                // the start position.
                int c = 0;

                //
                // Do the iterative movement
                //
                do
                {
                    //
                    // Check if it can move
                    //
                    canMove =
                        CheckMoveInstance(aObj, iterator,
                            iterator + realDelta
                            );

                    //
                    // Set the iterator
                    //
                    iterator.X = canMove.DestX;
                    // Each sub-step starts from the solved position of the previous one, not from
                    // the planned path.
                    iterator.Y = canMove.DestY;

                    // Check if collided
                    if (canMove.CollisionDetected)
                    {
                        // If the movement was canceled horizontaly
                        if (canMove.CollisionDirection.X != 0)
                        {
                            collidedWithWall = true;
                            // Stopping a blocked axis lets the remaining sub-steps slide along the
                            // wall on the other axis.
                            realDelta.X = 0;

                            // Set the info
                            lastCollision.X =
                                canMove.CollisionDirection.X;
                        }

                        // If the movement was canceled verticaly
                        if (canMove.CollisionDirection.Y != 0)
                        {
                            collidedWithCeil = true;
                            realDelta.Y = 0;

                            // Set the info
                            lastCollision.Y =
                                canMove.CollisionDirection.Y;
                        }

                        //
                        // Break if there's noting else to move
                        //
                        if (realDelta.X == 0 &&
                            realDelta.Y == 0)
                        {
                            break;
                        }
                    }

                    //Increment on 1
                    c++;
                } while (// Exceds the maximun steps?
                    c < totalSubMovement);

                // Save the info
                canMove.Error = erroArounNowhere;
                // CollisionDirection keeps the last nonzero value per axis from any sub-step, and
                // CollisionDetected is true if any step hit. DestX and DestY come from the final
                // step only. Error comes from the first check, made with from equal to to; it
                // reports an overlap at the start, with one-way tiles not counted, and does not
                // feed CollisionDetected.
                canMove.CollisionDirection = lastCollision;
                canMove.CollisionDetected = collidedWithWall ||
                    collidedWithCeil;

                return canMove;
            }
        }
        /// <summary>
        /// Returns a <see cref="CollisionResult"/> from checking the collision with the avaiable tiles.
        /// </summary>
        /// <param name="aObj">The game object to check.</param>
        /// <param name="aFrom">The position from where the object came from.</param>
        /// <param name="aTo">The position to where the object will try to move.</param>
        /// <returns>Returns the collision result with the solved destination.</returns>
        protected virtual PhysicCollisionResult<T_COLLISION_INFO> CheckMoveInstance(OBJ aObj, Vector2D aFrom, Vector2D aTo)
        {
            Rectangle rh = aObj.RectForH;
            Rectangle rv = aObj.RectForV;

            PhysicCollisionResult<T_COLLISION_INFO> colRes;
            colRes = new PhysicCollisionResult<T_COLLISION_INFO>();

            //
            // Calculate the tiles occupied by the object's bounding delta box
            //
            int deltaCX = ((int)aFrom.X + rh.Left) / mTileWidth;
            int deltaXX = ((int)aFrom.X + rh.Right) / mTileWidth;
            int deltaCY = ((int)aFrom.Y + rv.Top) / mTileHeight;
            int deltaXY = ((int)aFrom.Y + rv.Bottom) / mTileHeight;

            int deltaXCX = ((int)aTo.X + rh.Left) / mTileWidth;
            int deltaXXX = ((int)aTo.X + rh.Right) / mTileWidth;
            int deltaXCY = ((int)aTo.Y + rv.Top) / mTileHeight;
            int deltaXXY = ((int)aTo.Y + rv.Bottom) / mTileHeight;


            //
            // deltaSideX : -1 for left; 1 for right
            // deltaSideY : -1 for up; 1 for down;
            //
            int deltaSideHorizontal = Math.Sign(deltaXCX - deltaCX);
            // Each sign is the change in tile column or row of one edge. It stays 0 while that
            // edge remains in its tile, and a direction of 0 makes one-way tiles be ignored for
            // that edge.
            int deltaSideRightHorizontal = Math.Sign(deltaXXX - deltaXX);
            int deltaSideVertical = Math.Sign(deltaXCY - deltaCY);
            int deltaSideDownVertical = Math.Sign(deltaXXY - deltaXY);

            // test horizontally:
            // first move on X then on Y
            // to erase diagonal movements problems

            // save the destiny, so the new movement won't destroy this
            float x = aFrom.X;
            // X is solved first and the vertical pass starts from that result, so a diagonal move
            // is resolved as two axis-aligned moves.
            float y = aFrom.Y;

            //
            // Do Horizontal check
            //
            HorizontalCheck(ref x, ref y,
                    ref colRes, 
                    rh, rv,
                    deltaSideHorizontal, deltaSideRightHorizontal, aTo.X, aObj);

            //
            // Do Vertical check
            //
            VerticalCheck(
                ref x, ref y,
                    ref colRes, 
                    rh, rv,
                    deltaSideVertical, deltaSideDownVertical, aTo.Y, aObj);

            // Get the solved point
            colRes.DestX = 
                colRes.CollisionDirection.X != 0 ? (int)x : x;
            // Only an axis stopped by a wall is truncated to a whole pixel. A free axis keeps its
            // fraction, so small steps still add up over time.
            colRes.DestY =
                colRes.CollisionDirection.Y != 0 ? (int)y : y;

            return colRes;
        }
        #region Movement Checking Functions
        private void HorizontalCheck(ref float x, ref float y, 
            ref PhysicCollisionResult<T_COLLISION_INFO> ret, 
            Rectangle rh, Rectangle rv, 
            int hDirLeft, int hDirRight, float xDest, OBJ aObj)
        {
            x = xDest;

            int horCheck = this.CheckHWalls(aObj, (int)x, (int)y, hDirLeft, hDirRight);

            // Fix the horizontal position wrt the wall
            if (horCheck != 0)
            {
                // make sure the method returns true
                // so we can stop movement
                ret.CollisionDetected = true;

                // move horizontal position to edge of wall
                if (horCheck == -1)
                {
                    // Pushes x right until the rect's left edge starts the next tile column. For
                    // example, with tile width 16, Left 2 and xDest 29.5: (29 + 2) / 16 = 1, so x
                    // = 2 * 16 - 2 = 30.
                    x = (((int)xDest + rh.Left) / mTileWidth + 1) *
                        mTileWidth - aObj.RectForH.Left;

                    // Change slope direction
                    if (x <= xDest)
                    {
                        x = xDest;
                    }
                    else
                    {
                        ret.CollisionDirection = 
                            new Coord3D(
                                -1,ret.CollisionDirection.Y,ret.CollisionDirection.Z);
                    }
                }
                else
                {
                    // Pulls x left so the right edge sits one pixel before its tile column. For
                    // example, with tile width 16, Right 10 and xDest 40: 50 / 16 = 3, so x = 48 -
                    // 10 - 1 = 37.
                    x = ((int)xDest + rh.Right) / mTileWidth *
                        mTileWidth - aObj.RectForH.Right - 1;

                    if (x >= xDest)
                    {
                        x = xDest;
                    }
                    else
                    {
                        ret.CollisionDirection = 
                            new Coord3D(
                                1,ret.CollisionDirection.Y,ret.CollisionDirection.Z);
                    }
                }
            }

            //
            // Vertical Checks
            //
            int vertCheck = this.CheckVWalls(aObj, (int)x, (int)y, 0, 0);
            if (vertCheck != 0)
            {
                ret.CollisionDetected = true;
                // move vertical position to edge of wall
                if (vertCheck == -1)
                {
                    y = (((int)y + rv.Top) / mTileHeight + 1) *
                        mTileHeight - aObj.RectForV.Top;
                    ret.CollisionDirection = 
                        new Coord3D(
                                ret.CollisionDirection.X,-1, ret.CollisionDirection.Z);
                }
                else
                {
                    y = ((int)y + rv.Bottom) / mTileHeight *
                        mTileHeight - aObj.RectForV.Bottom - 1;
                    ret.CollisionDirection = 
                        new Coord3D(
                                ret.CollisionDirection.X,1, ret.CollisionDirection.Z);
                }
            }

        }
        private void VerticalCheck(ref float x, ref float y,
            ref PhysicCollisionResult<T_COLLISION_INFO> ret,
            Rectangle rh, Rectangle rv,
            int vDirTop, int vDirBottom, float yDest, OBJ aObj)
        {
            y = yDest;

            //
            // CHECK VERTICAL WALLS FIRST!
            //
            int vertCheck = this.CheckVWalls(aObj, (int)x, (int)y, vDirTop, vDirBottom);
            if (vertCheck != 0)
            {
                ret.CollisionDetected = true;
                // move vertical position to edge of wall
                if (vertCheck == -1)
                {
                    // This mirrors the horizontal push: the top edge moves to the start of the
                    // next tile row. The result is kept only if it actually moves y against the
                    // intended direction.
                    y = (((int)yDest + rv.Top) / mTileHeight + 1) *
                        mTileHeight - aObj.RectForV.Top;
                    if (y <= yDest)
                    {
                        y = yDest;
                    }
                    else
                    {
                        ret.CollisionDirection =
                            new Coord3D(
                                    ret.CollisionDirection.X, -1, ret.CollisionDirection.Z);
                    }
                }
                else
                {
                    // The bottom edge is placed one pixel above its tile row, kept only if that
                    // lies above yDest.
                    y = ((int)yDest + rv.Bottom) / mTileHeight *
                        mTileHeight - aObj.RectForV.Bottom - 1;

                    if (y >= yDest)
                    {
                        y = yDest;
                    }
                    else
                    {
                        ret.CollisionDirection =
                            new Coord3D(
                                    ret.CollisionDirection.X, 1, ret.CollisionDirection.Z);
                    }
                }
            }
            
            //
            // THEN Check HORIZONTAL WALLS!
            //
            int horCheck = this.CheckHWalls(aObj, (int)x, (int)y, 0, 0);

            // Fix the horizontal position wrt the wall
            if (horCheck != 0)
            {
                // make sure the method returns true
                // so we can stop movement
                ret.CollisionDetected = true;

                // move horizontal position to edge of wall
                if (horCheck == -1)
                {
                    // This second pass ignores one-way tiles and, unlike the first pass, always
                    // records the direction without comparing against the target.
                    x = (((int)x + rh.Left) / mTileWidth + 1) *
                        mTileWidth - aObj.RectForH.Left;

                    // Change slope direction
                    ret.CollisionDirection = 
                        new Coord3D(
                            -1,ret.CollisionDirection.Y,ret.CollisionDirection.Z);
                }
                else
                {
                    x = ((int)x + rh.Right) / mTileWidth *
                        mTileWidth - aObj.RectForH.Right - 1;

                    ret.CollisionDirection = 
                        new Coord3D(
                            1,ret.CollisionDirection.Y,ret.CollisionDirection.Z);
                }
            }


        }
        /// <summary>
        /// Check if the horizontal lines collide with a obstacle.
        /// </summary>
        private int CheckHWalls(OBJ aObj, int aX, int aY,
                                int hDirLeft, int hDirRight)
        {
            // if there is a wall on the left side of the rectangle
            if (IsHWallInSolidTile(hDirLeft, -1,
                aX + aObj.RectForH.Left, aY + aObj.RectForH.Top, aY + aObj.RectForH.Bottom))
            {
                // The left side is tested first, so a rect touching walls on both sides reports
                // -1.
                return -1;
            }
            else if (IsHWallInSolidTile(hDirRight, 1,
                aX + aObj.RectForH.Right, aY + aObj.RectForH.Top, aY + aObj.RectForH.Bottom))
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Check if the vertical lines collide with a obstacle.
        /// </summary>
        private int CheckVWalls(OBJ aObj, int aX, int aY,
                                int vDirTop, int vDirBottom)
        {
            // if there is a wall on the upper side of the rectangle
            if (IsVWallInSolidTile(vDirTop, -1,
                 aY + aObj.RectForV.Top, aX + aObj.RectForV.Left, aX + aObj.RectForV.Right))
            {
                // The top side is tested first, so a rect touching walls above and below reports
                // -1.
                return -1;
            }
            else if (IsVWallInSolidTile(vDirBottom, 1,
               aY + aObj.RectForV.Bottom, aX + aObj.RectForV.Left, aX + aObj.RectForV.Right))
            {
                return 1;
            }
            return 0;
        }
        private bool IsHWallInSolidTile(int aTileDir, int aSide, int aX, int aTop, int aDown)
        {
            // get tiles from left wall
            IEnumerable<TILE_DATA> tiles = GetTilesAtVLine(aX, aTop, aDown);
            // A fully solid tile blocks either side whatever the direction.
            if (Core.Helper.EnumerableContainsAny(tiles, IsTileSolid))
            {
                return true;
            }

            //
            // 1 - Condition
            //  The colliding object is moving towards left,
            //  and the  side is the left
            //
            if (aTileDir == -1 && aSide == -1)
            {
                // A one-way tile only blocks the edge moving into it. The left edge moving left
                // hits tiles solid from the right, and the right edge moving right hits those
                // solid from the left.
                if (Core.Helper.EnumerableContainsAny<TILE_DATA>(
                    tiles, IsTileSolidFromRight))
                {
                    return true;
                }
            }
            //
            // 2 - Condition
            //  The colliding object is moving towards right,
            //  and the  side is the right
            //
            else if (aTileDir == 1 && aSide == 1)
            {
                if (Core.Helper.EnumerableContainsAny<TILE_DATA>(
                    tiles, IsTileSolidFromLeft))
                {
                    return true;
                }
            }

            return false;
        }
        private bool IsVWallInSolidTile(int aTileDir, int aSide, int aY, int aLeft, int aRight)
        {
            // get tiles from Up wall
            IEnumerable<TILE_DATA> tiles = this.GetTilesAtHLine(aY, aLeft, aRight);
            if (Core.Helper.EnumerableContainsAny(tiles, IsTileSolid))
            {
                return true;
            }

            //
            // 1 - Condition
            //  The colliding object is moving towards up,
            //  and the  side is the up
            //
            if (aTileDir == -1 && aSide == -1)
            {
                // The top edge moving up hits tiles solid from below, and the bottom edge moving
                // down hits tiles solid from above; a direction of 0 skips both.
                if (Core.Helper.EnumerableContainsAny(
                    tiles, IsTileSolidFromDown))
                {
                    return true;
                }
            }
            //
            // 2 - Condition
            //  The colliding object is moving towards down,
            //  and the  side is the down
            //
            else if (aTileDir == 1 && aSide == 1)
            {
                if (Core.Helper.EnumerableContainsAny(
                    tiles, IsTileSolidFromUp))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns an enumerable of tiles with all the tiles in the rectangle described by the object.
        /// </summary>
        public override IEnumerable<TILE_DATA> GetAt(OBJ aObj, Vector2D aPosition)
        {
            // The box is the union of RectForH and RectForV, relative to the object position.
            int minX =
                 Math.Min(aObj.RectForH.Left, aObj.RectForV.Left);
            int minY =
                 Math.Min(aObj.RectForH.Top, aObj.RectForV.Top);
            int maxWidth =
                Math.Max(aObj.RectForH.Right, aObj.RectForV.Right) - minX;
            int maxHeight =
                Math.Max(aObj.RectForH.Bottom, aObj.RectForV.Bottom) - minY;

            // The offset is folded into the position, so minX and minY are reused below as loop
            // offsets starting from zero.
            aPosition = new Vector2D(aPosition.X + minX, aPosition.Y + minY);
            minY = 0;

            for (; minY < maxHeight; minY += this.TileHeight)
            {
                minX = 0;
                
                for (; minX < maxWidth; minX += this.TileWidth)
                {
                    yield return this.GetAt(new Vector2D(
                        aPosition.X + minX, aPosition.Y + minY));
                }

                // This holds whenever the loop ends, so the far edge is always sampled even when
                // the width is not a multiple of the tile width. For example, width 20 and tile 16
                // give offsets 0, 16 and 20. The same tile can therefore be returned more than
                // once.
                if (minX >= maxWidth)
                {
                    // Set the max width
                    minX = maxWidth;

                    // No More step
                    yield return this.GetAt(new Vector2D(
                        aPosition.X + minX, aPosition.Y + minY));
                }
            }
            // This is likewise always true: one extra row is sampled at the bottom edge,
            // maxHeight, using the same column offsets.
            if (minY >= maxHeight)
            {
                // Set the max height
                minY = maxHeight;
                minX = 0;

                for (; minX < maxWidth; minX += this.TileWidth)
                {
                    yield return this.GetAt(new Vector2D(
                        aPosition.X + minX, aPosition.Y + minY));
                }
                if (minX >= maxWidth)
                {
                    // Set the max width
                    minX = maxWidth;

                    // No More step
                    yield return this.GetAt(new Vector2D(
                        aPosition.X + minX, aPosition.Y + minY));
                }
            }
        }
        /// <summary>
        /// Returns an enumerable of tiles with all the tiles in the rectangle described by the object.
        /// </summary>
        public override IEnumerable<TILE_DATA> GetAt(OBJ aObj, Vector3D aPosition)
        {
            // Z is dropped, so only the 2D lookup is used.
            return GetAt(aObj, new Vector2D(aPosition.X, aPosition.Y));
        }

        #region Helper functions
        /// <summary>
        /// Returns true if the predicate {tile.SolidState == Full} is true.
        /// </summary>
        /// <param name="aTile">The tile.</param>
        /// <returns>Returns true if the tile is solid.</returns>
        private bool IsTileSolid(TILE_DATA aTile)
        {
            return aTile.IsSolid;
        }
        /// <summary>
        /// Returns true if the predicate {tile.SolidState == Left} is true.
        /// </summary>
        /// <param name="aTile">The tile.</param>
        /// <returns>Returns true if the tile is solid.</returns>
        private bool IsTileSolidFromLeft(TILE_DATA aTile)
        {
            return aTile.IsSolidFromLeft;
        }
        /// <summary>
        /// Returns true if the predicate {tile.SolidState == Right} is true.
        /// </summary>
        /// <param name="aTile">The tile.</param>
        /// <returns>Returns true if the tile is solid.</returns>
        private bool IsTileSolidFromRight(TILE_DATA aTile)
        {
            return aTile.IsSolidFromRight;
        }
        /// <summary>
        /// Returns true if the predicate {tile.SolidState == Up} is true.
        /// </summary>
        /// <param name="aTile">The tile.</param>
        /// <returns>Returns true if the tile is solid.</returns>
        private bool IsTileSolidFromUp(TILE_DATA aTile)
        {
            return aTile.IsSolidFromUp;
        }
        /// <summary>
        /// Returns true if the predicate {tile.SolidState == Down} is true.
        /// </summary>
        /// <param name="aTile">The tile.</param>
        /// <returns>Returns true if the tile is solid.</returns>
        private bool IsTileSolidFromDown(TILE_DATA aTile)
        {
            return aTile.IsSolidFromDown;
        }
        #endregion
    }
}
