/*
 * Acts as a simple box-shaped arena for game characters: it clamps proposed moves to fixed bounds
 * and reports which walls were hit, and it draws the characters sorted by depth. SupposeMove
 * starts from the requested destination and clamps each axis on its own. Draw copies the entities
 * into a reused list and sorts them with DepthComparison. For each entity it then draws a shadow
 * pass and a sprite pass through the same painter, and finally draws that painter onto the
 * surface. When TestFlags.VisibleCollisions is set, collider outlines are added before and after
 * the entity pass.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.PlatformGame;
using DorteRia;
using IxnoNix.Framework.Utils;
using System;
using System.Collections.Generic;

namespace BeatEmUpGame.Tests
{
    class TestField: IGameCharactersRoom, IUpdateable
    {
        /// <summary>
        /// Base row for the collider debug outlines; the second outline pass adds 32 plus half the
        /// character's Z.
        /// </summary>
        int MID_FLOOR = 80;

        /// <summary>
        /// Every drawing call in Draw goes through this painter, which is drawn onto the target
        /// surface once, at the end of Draw.
        /// </summary>
        private readonly Painter g = new Painter();
        private readonly Painter shadowPainter = new Painter();

        /// <summary>
        /// Half-width of the arena: a character's edges, at X ± SideMidSize, must stay within
        /// -mMidWidth..mMidWidth.
        /// </summary>
        int mMidWidth;
        int mMidDepth;
        float mTime;

        /// <summary>
        /// Reused across Draw calls and cleared first, so entities from the previous frame do not
        /// carry over.
        /// </summary>
        List<Painter.IDrawableEntity> mTempDrawList = new List<Painter.IDrawableEntity>();

        public TestField(int aMidWidth)
        {
            mMidWidth = aMidWidth;

            mMidDepth = 64;
        }

        /// <summary>
        /// Each axis is clamped independently, and direction records the sign of the wall hit.
        /// Example: mMidWidth 100, SideMidSize 10, aTo.X 95 gives 105 &gt; 100, so DestX becomes 90
        /// and direction.X becomes 1.
        /// </summary>
        public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector3D aFrom, Vector3D aTo)
        {

            PhysicCollisionResult<object> result = new PhysicCollisionResult<object>();
            result.DestX = aTo.X;
            result.DestY = aTo.Y;
            result.DestZ = aTo.Z;

            Coord3D direction = Coord3D.ZERO;

            // Only these teams are kept inside the X bounds; the Z and Y limits below apply to
            // every character.
            if (aObj.Team == "team1" || aObj.Team == "team2" || aObj.Team == "team3" || aObj.Team == "enemies")
            {
                if (result.DestX + aObj.SideMidSize > mMidWidth)
                {
                    result.DestX = mMidWidth - aObj.SideMidSize;
                    direction.X = 1;
                }
                else if (result.DestX - aObj.SideMidSize < -mMidWidth)
                {
                    result.DestX = -mMidWidth + aObj.SideMidSize;
                    direction.X = -1;
                }
            }

            // Z is clamped on the character's centre only, with no size margin, to
            // -mMidDepth..mMidDepth.
            if (result.DestZ > mMidDepth)
            {
                result.DestZ = mMidDepth;
                direction.Z = 1;
            }
            else if (result.DestZ < -mMidDepth)
            {
                result.DestZ = -mMidDepth;
                direction.Z = -1;
            }

            // Y may not exceed 0; any positive Y is cut back to 0 and reported as direction.Y = 1.
            if (result.DestY > 0)
            {
                result.DestY = 0;
                direction.Y = 1;
            }
          
            // True whenever at least one axis was clamped.
            result.CollisionDetected = direction != Coord3D.ZERO;
            result.CollisionDirection = direction;
            return result;
        }
        /// <summary>
        /// The 2D X and Y map to the 3D X and Y with Z set to 0, so the Z clamp never triggers
        /// through this overload.
        /// </summary>
        public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector2D aFrom, Vector2D aTo)
        {
            return SupposeMove(aObj, new Vector3D(aFrom.X, aFrom.Y, 0), new Vector3D(aTo.X, aTo.Y, 0));
        }

        public void SendRequest(GameCharacter aSender, object aRequest)
        {

        }

        public bool RequestAnswer(GameCharacter aSender, object aQuestion)
        {
            return false;
        }

        public object RequestInfo(GameCharacter aSender, object aArgument)
        {
            return null;
        }


        public void Draw(IDrawableSurface aSurface, Coord3D aCamera, int aCameraEyeOffset, IEnumerable<Painter.IDrawableEntity> aDrawableEntities)
        {
            mTempDrawList.Clear();
            mTempDrawList.AddRange(aDrawableEntities);
            // Entities with smaller Z are drawn first, so those with larger Z are painted over
            // them.
            mTempDrawList.Sort(DepthComparison);

            if (TestFlags.VisibleCollisions)
            {
                foreach (Painter.IDrawableEntity entity in mTempDrawList)
                {
                    GameCharacter gc = entity as GameCharacter;
                    if (gc != null)
                    {
                        gc.PassiveCollider.Draw(g, 177, MID_FLOOR, Palette.BLUE, Palette.WHITE, 50f / 1000);
                        gc.ActiveCollider.Draw(g, 177, MID_FLOOR, Palette.RED, Palette.YELLOW, 50f / 1000);
                    }
                }
            }

            foreach (Painter.IDrawableEntity entity in mTempDrawList)
            {
                g.DrawPixel(Perspective(entity.GetVisualWorldPosition()).X, Perspective(entity.GetVisualWorldPosition()).Y, Color.White);
                // The shadow uses (X, Z + 8), which ignores height, and the sprite drawn next uses
                // Y + Z, so it lands on top of its shadow.
                entity.Draw(g, new Coord2D(-aCamera.X, -aCamera.Y), Vector2D.One, 0, Palette.WHITE, 1.0f, BLEND_MODE.NORMAL, PerspectiveShadow);
                entity.Draw(g, new Coord2D(-aCamera.X, -aCamera.Y), Vector2D.One, 0, Palette.WHITE, 1.0f, BLEND_MODE.NORMAL, Perspective);
            }

            if (TestFlags.VisibleCollisions)
            {
                foreach (Painter.IDrawableEntity entity in mTempDrawList)
                {
                    GameCharacter gc = entity as GameCharacter;
                    if (gc != null)
                    {
                        // Example: Z = 40 gives zOffset 20, so the outline row is 80 + 32 + 20 =
                        // 132.
                        int zOffset = (int)(gc.Z / 2.0f);
                        gc.PassiveCollider.Draw(g, 177, MID_FLOOR + 32 + zOffset, Palette.BLUE, Palette.WHITE, 500f / 1000);
                        gc.ActiveCollider.Draw(g, 177, MID_FLOOR + 32 + zOffset, Palette.RED, Palette.YELLOW, 500f / 1000);
                    }
                }
            }

            g.Draw(aSurface);
        }

        /// <summary>
        /// Folds depth into the screen row. Example: (10, -20, 30) maps to (10, 10).
        /// </summary>
        private Coord2D Perspective(Coord3D aPos)
        {
            return new Coord2D(aPos.X, aPos.Y + aPos.Z);
        }

        private Coord2D PerspectiveShadow(Coord3D aPos)
        {
            return new Coord2D(aPos.X, aPos.Z + 8);
        }

        private Coord2D PerspectiveZero(Coord3D aPos)
        {
            return Coord2D.Zero;
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
        }


        /// <summary>
        /// Orders entities by ascending Z, and on equal Z puts the higher Depth first. Example:
        /// equal Z with Depth 3 against 1 returns -1, so a comes before b.
        /// </summary>
        public static int DepthComparison(Painter.IDrawableEntity a, Painter.IDrawableEntity b)
        {
            int aPriority = a.GetVisualWorldPosition().Z;
            int bPriority = b.GetVisualWorldPosition().Z;

            if (aPriority != bPriority)
            {
                return aPriority < bPriority ? -1 : 1;
            }

            if (a.Depth != b.Depth)
            {
                return a.Depth > b.Depth ? -1 : 1;
            }

            return 0;
        }

        public Cuboid GetAvailableArea()
        {
            throw new System.NotSupportedException();
        }
    }
}
