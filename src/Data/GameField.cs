/*
 * Models the play area of a side-scrolling fighting field and renders it each frame. A
 * CollisionMap of sectors is expanded by Optimize into one OptimizationCell per X unit. Every
 * floor query, movement check and effect placement reads those cells, with temporary platforms
 * keyed by character id layered on top. SupposeMove resolves a proposed move axis by axis: X
 * first, then Z, then vertical, clamping to camera limits and stepping back from walls. Update
 * advances time scales, flashes, slow motion and shakes. Draw composes background layers,
 * reflections, shadows, depth-sorted entities and an overlay onto the alternate surface, then
 * copies the result to the caller's surface.
 */
using BeatEmUpGame;
using BeatEmUpGame.Tests;
using DorteRia;
using IxnoNix;
using IxnoNix.Core;
using IxnoNix.Core.Perspective;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.PlatformGame;
using System;
using System.Collections.Generic;
using System.Xml;
using IDrawableEntity = IxnoNix.Framework.Utils.Painter.IDrawableEntity;

namespace BeatEmUpGame.Data {

    /// <summary>
    /// Implements IRoom<GameCharacter> interface and provides realtime game state draw function
    /// </summary>
    public class GameField : IGameCharactersRoom, IPhysicRoom<GameCharacter, object>, IInteractiveRoom<GameCharacter>, IBasicDrawableRoom, IUpdateable
    {
        /// <summary>
        /// Request strings that SendRequest compares against aRequest.ToString(). Any string not
        /// handled there, including these if a case is removed, makes SendRequest throw
        /// NotImplementedException.
        /// </summary>
        public const string REQUEST_TRY_PUT_ON_RIGHT = "try_put_on_right";
        public const string REQUEST_TRY_PUT_ON_LEFT = "try_put_on_left";
        public const string REQUEST_PUT_ON_RANDOM_Z = "put_on_random_z";
        /// <summary>
        /// Chooses how Draw post-processes the rendered background bitmap. FIRE applies the
        /// fire-wave shader, and only when FireWaveScale is above zero. POSTERIZE applies the
        /// posterize shader. NONE, or FIRE with a zero scale, draws the bitmap unchanged.
        /// </summary>
        public enum BG_EFFECT
        {
            NONE = 0,
            FIRE = 1,
            POSTERIZE = 2
        }
        /// <summary>
        /// Y grows downward: a body rests on the floor when its Y equals the floor value and is
        /// airborne while its Y is smaller. This very small floor value marks a wall, so any "floor
        /// above me" test treats the column as blocked.
        /// </summary>
        public const int WALL_TOP_VALUE = -999999;
        /// <summary>
        /// Floor value for pits. It is far below any real body, so anything over it keeps falling.
        /// It is also the default for AbyssAltitude and DangerAltitude, which leaves those checks
        /// inactive until a stage lowers them.
        /// </summary>
        public const int FALL_BOTTOM_VALUE = 999999;

        /// <summary>
        /// Kinds of ground effect passed to MakeEffectAt. There, a STEP_WALK from a character
        /// outside the player team is turned into SOUNDLESS_STEP before any provider or command
        /// sees it.
        /// </summary>
        public enum GROUND_EFFECT_TYPE
        {
            DASH_START,
            DASH_CONTINUE,
            DASH_STOP,

            STEP_WALK,
            STEP_RUN,
            STEP_LAND,
            STEP_HEAVY_LAND,
            STEP_JUMP,

            BODY_FALL,
            BODY_WALL,
            BODY_SLAM,

            SOUNDLESS_STEP_LAND,
            SOUNDLESS_STEP,
            SOUND_ONLY_STEP_LAND,
            BONE_FALL
        }

        #region Structs
        /// <summary>
        /// Rectangle on the X/Z plane centred on X,Z, with half extents SizeX and SizeY, whose top
        /// sits at altitude Y. GameField keeps one per owner id in mTempPlatforms.
        /// </summary>
        private struct TempPlatformEntry
        {
            public int X { get; set; }
            public int Y { get; set; }
            public int Z { get; set; }
            public int SizeX { get; set; }
            public int SizeY { get; set; }

            /// <summary>
            /// Strict bounds on both axes. With X=100 and SizeX=10, x from 91 to 109 overlaps while
            /// 90 and 110 do not. A zero size never overlaps anything.
            /// </summary>
            internal bool CollidesWith(int x, int z)
            {
                return (x > X - SizeX && x < X + SizeX) && (z > Z - SizeY && z < Z + SizeY);
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// Ground layout along X. It holds an editable list of sectors plus the per-X cells that
        /// Optimize builds from them. Queries read only the cells, so sector edits take effect
        /// after the next Optimize or ApplyXmlNode.
        /// </summary>
        public class CollisionMap
        {
            private List<Sector> mSectors;

            /// <summary>
            /// One stretch of ground. Length counts X cells. TopLine and BottomLine are the
            /// unscaled Z bounds. AltitudeOffset is added to the running altitude at the sector
            /// start, and AltitudeSlide is the change across the sector. AltitudeCut splits the
            /// sector into a platform band and a floor band. The FallZ that Optimize derives lies
            /// BottomFall beyond BottomLine.
            /// </summary>
            public class Sector
            {
                public int Length { get; set; }
                public int TopLine { get; set; }
                public int BottomLine { get; set; }
                public int AltitudeCut { get; set; }
                public int AltitudeSlide { get; set; }
                public int AltitudeOffset { get; set; }
                public int BottomFall { get; set; }

                /// <summary>
                /// Writes every property as a decimal attribute under the same names that
                /// ApplyXmlNode reads back, so a saved sector round-trips exactly.
                /// </summary>
                internal System.Xml.XmlElement CreateXmlElement(System.Xml.XmlDocument xml)
                {
                    System.Xml.XmlElement rootNode = xml.CreateElement("Sector");
                    rootNode.SetAttribute("length", this.Length.ToString());
                    rootNode.SetAttribute("top_line", this.TopLine.ToString());
                    rootNode.SetAttribute("bottom_line", this.BottomLine.ToString());
                    rootNode.SetAttribute("bottom_fall", this.BottomFall.ToString());
                    rootNode.SetAttribute("altitude_slide", this.AltitudeSlide.ToString());
                    rootNode.SetAttribute("altitude_cut", this.AltitudeCut.ToString());
                    rootNode.SetAttribute("altitude_offset", this.AltitudeOffset.ToString());
                    return rootNode;
                }

                /// <summary>
                /// If an attribute is missing, the indexer returns null and the read throws. A
                /// value that is not an integer makes int.Parse throw. In both cases the sector
                /// keeps the values set before the failing line.
                /// </summary>
                internal void ApplyXmlNode(System.Xml.XmlElement node)
                {
                    this.Length = int.Parse(node.Attributes["length"].Value);
                    this.TopLine = int.Parse(node.Attributes["top_line"].Value);
                    this.BottomLine = int.Parse(node.Attributes["bottom_line"].Value);
                    this.BottomFall = int.Parse(node.Attributes["bottom_fall"].Value);
                    this.AltitudeSlide = int.Parse(node.Attributes["altitude_slide"].Value);
                    this.AltitudeCut = int.Parse(node.Attributes["altitude_cut"].Value);
                    this.AltitudeOffset = int.Parse(node.Attributes["altitude_offset"].Value);
                }
            }

            /// <summary>
            /// Precomputed ground data for one X column. TopLimit, BottomLimit, PlatformZ and FallZ
            /// are already multiplied by the Z scale factor, while the altitudes are not. As a
            /// struct, each cell returned by GetCellAt is a copy.
            /// </summary>
            public struct OptimizationCell
            {
                public int TopLimit;
                public int BottomLimit;
                public int PlatformAltitude;
                public int FloorAltitude;
                public int PlatformZ;
                public int FallZ;

                /// <summary>
                /// Kept only so floor queries can compare against the owning map's current
                /// AbyssAltitude.
                /// </summary>
                private CollisionMap Map;

                public OptimizationCell(CollisionMap map)
                {
                    this.Map = map;
                    this.TopLimit = 0;
                    this.BottomLimit = 0;
                    this.PlatformAltitude = 0;
                    this.FloorAltitude = 0;
                    this.PlatformZ = 0;
                    this.FallZ = 0;
                }

                /// <summary>
                /// Tests run in order. Z outside TopLimit..BottomLimit gives a wall. Z beyond FallZ
                /// gives a pit. Z at or before PlatformZ gives PlatformAltitude; otherwise the
                /// result is FloorAltitude. Example with limits -64..64, FallZ 64, PlatformZ 0,
                /// platform 100 and floor 120: z=-10 gives 100, z=10 gives 120, z=70 gives a wall.
                /// Any value at or below AbyssAltitude then becomes a pit.
                /// </summary>
                public int GetFloorAt(int aZ)
                {
                    int res = this.FloorAltitude;

                    if (aZ < this.TopLimit || aZ > this.BottomLimit)
                    {
                        res = GameField.WALL_TOP_VALUE;
                    }
                    else if (aZ > this.FallZ)
                    {
                        res = GameField.FALL_BOTTOM_VALUE;
                    }
                    else if (aZ <= this.PlatformZ)
                    {
                        res = this.PlatformAltitude;
                    }

                    if (this.Map.AbyssAltitude <= res)
                    {
                        res = GameField.FALL_BOTTOM_VALUE;
                    }

                    return res;
                }
                
                /// <summary>
                /// Same as GetFloorAt except that Z outside the limits never yields a wall. Above
                /// TopLimit it reports PlatformAltitude and beyond BottomLimit it reports
                /// FloorAltitude. This makes it usable for shadows, reflections and wall-ignoring
                /// movement.
                /// </summary>
                public int GetValidFloorAt(int aZ)
                {
                    int res = this.FloorAltitude;

                    if (aZ < this.TopLimit)
                    {
                        res = this.PlatformAltitude;
                    }
                    else if (aZ > this.BottomLimit)
                    {
                        res = this.FloorAltitude;
                    }
                    else if (aZ > this.FallZ)
                    {
                        res = GameField.FALL_BOTTOM_VALUE;
                    }
                    else if (aZ <= this.PlatformZ)
                    {
                        res = this.PlatformAltitude;
                    }

                    if (this.Map.AbyssAltitude <= res)
                    {
                        res = GameField.FALL_BOTTOM_VALUE;
                    }

                    return res;
                }

                /// <summary>
                /// Inclusive on both ends, so Z equal to TopLimit or BottomLimit counts as valid.
                /// </summary>
                public bool IsValidPos(int aZ)
                {
                    return (aZ >= this.TopLimit && aZ <= this.BottomLimit);
                }

                /// <summary>
                /// Smallest Z a body at altitude aY can occupy. If the cell has a pit strip (FallZ
                /// below BottomLimit) and aY is under the floor level, only the pit past FallZ is
                /// open. Otherwise, a body under the platform must stay past PlatformZ. Example
                /// with TopLimit -64, PlatformZ 0 and platform 100: aY=110 gives 1, aY=90 gives
                /// -64. The result never exceeds BottomLimit.
                /// </summary>
                public int GetTopLimitZ(int aY)
                {
                    int result = this.TopLimit;

                    if (this.FallZ < this.BottomLimit && aY > this.FloorAltitude)
                    {
                        result = Math.Max(this.FallZ + 1, result);
                    }
                    else if (aY > this.PlatformAltitude)
                    {                
                        result = Math.Max(this.PlatformZ + 1, result);
                    }
                    
                    if (result > this.BottomLimit)
                    {
                        result = this.BottomLimit;
                    }

                    return result;
                }

                /// <summary>
                /// Integer midpoint, truncated toward zero. Limits -64..64 give 0, and 0..5 give 2.
                /// A collapsed or inverted range returns TopLimit.
                /// </summary>
                public int GetCenterZ()
                {
                    if (this.TopLimit >= this.BottomLimit){
                        return this.TopLimit;
                    } else {
                        return this.TopLimit + (this.BottomLimit - this.TopLimit) / 2;
                    }
                }

                /// <summary>
                /// Offsets from the centre and clamps into the limits. With limits -64..64, an
                /// offset of 100 returns 64 and an offset of -10 returns -10.
                /// </summary>
                public int GetValidZFromCenter(int aOffsetZ)
                {
                    int resZ = this.GetCenterZ();
                    resZ += aOffsetZ;

                    if (resZ < this.TopLimit)
                    {
                        return this.TopLimit;
                    }
                    else if (resZ > this.BottomLimit)
                    {
                        return this.BottomLimit;
                    }

                    return resZ;
                }

                public int GetClampZ(int aZ)
                {
                    return MathBasics.Clamp(aZ, this.TopLimit, this.BottomLimit);
                }
            }

            /// <summary>
            /// -1 disables each clamp. Otherwise GetCurrentOptCellIndex replaces any X beyond the
            /// clamp with the clamp value, so the ground there repeats the clamp column.
            /// </summary>
            public int ClampLeft = -1;
            public int ClampRight = -1;
            /// <summary>
            /// Any floor value at or below this altitude is turned into FALL_BOTTOM_VALUE by the
            /// cell queries. Lowering it therefore turns deep floors into pits.
            /// </summary>
            public int AbyssAltitude = FALL_BOTTOM_VALUE;

            /// <summary>
            /// Accumulated by DownFloor and added to both altitudes of every cell returned by
            /// GetCellAt. The stored cells are left untouched, so ResetFloorDown restores the
            /// original heights.
            /// </summary>
            private int mDownOffsetAmount;

            /// <summary>
            /// Starts with a single sector so Optimize always has cells to build. It spans 16
            /// columns, has Z lines at -32 and 32, and has a starting altitude offset of 128.
            /// </summary>
            public CollisionMap()
            {
                this.mDownOffsetAmount = 0;

                mSectors = new List<Sector>();
                mSectors.Add(new Sector()
                    {
                        Length = 16*1,
                        TopLine = -16*2,
                        BottomLine = 16*2,
                        AltitudeCut = 0,
                        AltitudeSlide = 0,
                        AltitudeOffset = 1 * 16 * 8
                    });
            }

            /// <summary>
            /// Debug drawing of the sectors. It walks them with the same running altitude as
            /// Optimize and draws a green altitude profile, white Z outlines and a faint start
            /// marker per sector. The sector at aSelectedSector gets a colour that cycles with
            /// aTimeValue and is drawn at full alpha.
            /// </summary>
            public void DrawInfo(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aOffset, Coord2D aCameraOffset, int aSelectedSector = -1)
            {
                int altitude = 0;
                int x = 0;

                for (int i = 0; i < mSectors.Count; i++)
                {
                    Sector s = mSectors[i];
                    // The last sector pairs with itself, so its outlines end at its own Z lines
                    // instead of reaching past the list.
                    Sector next = (i < mSectors.Count - 1) ? mSectors[i + 1] : s;

                    int next_x = x + s.Length;
                    altitude += s.AltitudeOffset;
                    int next_altitude = altitude + s.AltitudeSlide;

                    float top_line_y = altitude + s.TopLine;
                    float bottom_line_y = altitude + s.BottomLine;
                    float top_line_y_n = next_altitude + next.TopLine;
                    float bottom_line_y_n = next_altitude + next.BottomLine;

                    bool has_cut = s.AltitudeCut != 0;

                    Color lineColor = Palette.WHITE;
                    float lineAlpha = 0.125f;

                    if (aSelectedSector == i)
                    {
                        lineColor = Palette.CreateColor(aTimeValue * 4, 1, 1);
                        lineAlpha = 1;
                    }

                    g.DrawLineScaled(x, top_line_y - 8, x, bottom_line_y + 8, aHudScale, aOffset, aCameraOffset, lineColor, aAlpha * lineAlpha);

                    // A cut sector draws both levels. The green profile rises over the first half
                    // and then jumps by AltitudeCut. The white wireframe depends on the cut's sign
                    // because the raised band sits on the opposite side.
                    if (has_cut)
                    {                  
                        g.DrawLineScaled(x, (altitude), x + s.Length / 2, (altitude + s.AltitudeSlide / 2), aHudScale, aOffset, aCameraOffset, Palette.GREEN, aAlpha * 0.5f);
                        g.DrawLineScaled(x + s.Length / 2, altitude + s.AltitudeCut + s.AltitudeSlide / 2, next_x, next_altitude + s.AltitudeCut, aHudScale, aOffset, aCameraOffset, Palette.GREEN, aAlpha * 0.5f);

                        if (s.AltitudeCut > 0)
                        {
                            // Forward
                            g.DrawLineScaled(x, top_line_y, next_x, top_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            g.DrawLineScaled(x, bottom_line_y + s.AltitudeCut, next_x, bottom_line_y_n + s.AltitudeCut, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            g.DrawLineScaled(x, bottom_line_y + s.AltitudeCut, next_x, top_line_y_n + s.AltitudeCut, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);

                            // Back
                            g.DrawLineScaled(x, bottom_line_y, next_x, top_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);

                            // Starts Lines
                            g.DrawLineScaled(x, (bottom_line_y + s.AltitudeCut), x, (bottom_line_y), aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            // Ends Lines
                            g.DrawLineScaled(next_x, (top_line_y_n + s.AltitudeCut), next_x, (top_line_y_n), aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                        }
                        else
                        {
                            // Forward
                            g.DrawLineScaled(x, top_line_y + s.AltitudeCut, next_x, top_line_y_n + s.AltitudeCut, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            g.DrawLineScaled(x, bottom_line_y, next_x, bottom_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            g.DrawLineScaled(x, top_line_y, next_x, bottom_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);

                            // Back
                            g.DrawLineScaled(x, top_line_y + s.AltitudeCut, next_x, bottom_line_y_n + s.AltitudeCut, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);

                            // Starts Lines
                            g.DrawLineScaled(x, (top_line_y + s.AltitudeCut), x, (top_line_y), aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                            // Ends Lines
                            g.DrawLineScaled(next_x, (bottom_line_y_n + s.AltitudeCut), next_x, (bottom_line_y_n), aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                        }
                    }
                    else
                    {
                        g.DrawLineScaled(x, altitude, next_x, next_altitude, aHudScale, aOffset, aCameraOffset, Palette.GREEN, aAlpha * 0.5f);

                        g.DrawLineScaled(x, top_line_y, next_x, top_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                        g.DrawLineScaled(x, bottom_line_y, next_x, bottom_line_y_n, aHudScale, aOffset, aCameraOffset, Palette.WHITE, aAlpha);
                    }

                    // The next sector starts from this sector's end altitude plus its cut, so a
                    // step persists down the rest of the map. Optimize advances the same way.
                    altitude = next_altitude + s.AltitudeCut;
                    x = next_x;
                }
            }

            /// <summary>
            /// Rebuilds the cell array with one cell per integer X, starting at 0 and covering the
            /// summed sector lengths. valueX is the column's proportion across its sector from
            /// GetProportionAt. Each limit and altitude is taken from MathBasics.Median between
            /// this sector's value and the next sector's at that proportion. Z values are scaled by
            /// aZScaleFactor only after all comparisons are set up.
            /// </summary>
            public void Optimize(int aZScaleFactor = 2)
            {
                mTempOptCells.Clear();

                int altitude = 0;
                int x = 0;

                for (int i = 0; i < mSectors.Count; i++)
                {
                    Sector s = mSectors[i];
                    Sector next = (i < mSectors.Count - 1) ? mSectors[i + 1] : s;

                    int next_x = x + s.Length;
                    altitude += s.AltitudeOffset;
                    int next_altitude = altitude + s.AltitudeSlide;

                    // A sector of Length 0 adds no cells, but its offset and cut still change the
                    // running altitude.
                    for (int j = 0; j < s.Length; j++)
                    {
                        OptimizationCell c = new OptimizationCell(this);

                        float valueX = MathBasics.GetProportionAt(x + j, x, next_x);

                        c.TopLimit = (int)MathBasics.Median(s.TopLine, next.TopLine, valueX);
                        c.BottomLimit = (int)MathBasics.Median(s.BottomLine, next.BottomLine, valueX);
                        // FallZ lies BottomFall past BottomLine. Because GetFloorAt checks walls
                        // first, only a negative BottomFall opens a pit strip before BottomLine.
                        // Zero or a positive value leaves none.
                        c.FallZ = (int)MathBasics.Median(s.BottomLine + s.BottomFall, next.BottomLine + next.BottomFall, valueX);
                        c.PlatformZ = 0;
                        c.FloorAltitude = (int)MathBasics.Median(altitude, next_altitude, valueX);
                        // With no cut, both altitudes are equal and PlatformZ is irrelevant, since
                        // the platform band then has the floor's height.
                        c.PlatformAltitude = c.FloorAltitude;

                        // In both branches the band at or before PlatformZ is the higher one. A
                        // positive cut lowers the floor band by the cut, and a negative cut raises
                        // the platform band by its size. The Median arguments are swapped between
                        // branches, so the band boundary runs from opposite Z limits across the
                        // sector.
                        if (s.AltitudeCut > 0)
                        {
                            c.FloorAltitude += (s.AltitudeCut);
                            c.PlatformZ = (int)MathBasics.Median(c.BottomLimit, c.TopLimit, valueX);
                        }
                        else if (s.AltitudeCut < 0)
                        {
                            c.PlatformAltitude += (s.AltitudeCut);
                            c.PlatformZ = (int)MathBasics.Median(c.TopLimit, c.BottomLimit, valueX);
                        }

                        // Scaling happens after the cut logic, so PlatformZ and FallZ stay
                        // consistent with the scaled limits. With factor 2, a TopLine of -32
                        // becomes a TopLimit of -64.
                        c.FallZ *= aZScaleFactor;
                        c.PlatformZ *= aZScaleFactor;
                        c.TopLimit *= aZScaleFactor;
                        c.BottomLimit *= aZScaleFactor;
                        
                        mTempOptCells.Add(c);
                    }

                    altitude = next_altitude + s.AltitudeCut;
                    x = next_x;
                }

                // mTempOptCells is static, so every CollisionMap shares it. Optimize clears it
                // before and after building and keeps only the copied array.
                mOptCells = mTempOptCells.ToArray();
                mTempOptCells.Clear();
            }

            private static readonly List<OptimizationCell> mTempOptCells = new List<OptimizationCell>();

            private OptimizationCell[] mOptCells;

            /// <summary>
            /// The cell index equals X because cells start at X 0, one per unit. Side clamps apply
            /// first; ClampRight is consulted only when ClampLeft did not apply. The array bounds
            /// are applied after that. Example with 1000 cells: aX 1500 gives 999 and aX -5 gives
            /// 0.
            /// </summary>
            private int GetCurrentOptCellIndex(int aX)
            {
                if (this.ClampLeft != -1 && this.ClampLeft > aX)
                {
                    aX = this.ClampLeft;
                }
                else if (this.ClampRight != -1 && this.ClampRight < aX)
                {
                    aX = this.ClampRight;
                }

                if (aX >= mOptCells.Length)
                {
                    aX = mOptCells.Length - 1;
                }
                else if (aX < 0)
                {
                    aX = 0;
                }

                return aX;
            }

            /// <summary>
            /// Goes through GetCellAt, so the floor includes the DownFloor offset and can report
            /// walls and pits.
            /// </summary>
            public int GetFloorAt(int aX, int aZ)
            {
                return this.GetCellAt(aX).GetFloorAt(aZ);
            }

            /// <summary>
            /// Wall-free variant of GetFloorAt: Z outside the limits reports the nearest band's
            /// altitude instead of WALL_TOP_VALUE.
            /// </summary>
            public int GetFloorAtWithoutWalls(int aX, int aZ)
            {
                return this.GetCellAt(aX).GetValidFloorAt(aZ);
            }

            /// <summary>
            /// The cell is copied out of the array, so adding the down offset here never changes
            /// the stored cells. Callers that modify the returned cell affect only their copy.
            /// </summary>
            public OptimizationCell GetCellAt(int aX)
            {
                OptimizationCell res = mOptCells[this.GetCurrentOptCellIndex(aX)];

                res.FloorAltitude += this.mDownOffsetAmount;
                res.PlatformAltitude += this.mDownOffsetAmount;

                return res;
            }

            /// <summary>
            /// Cumulative: two calls with 8 move every floor and platform 16 units lower (larger
            /// Y).
            /// </summary>
            internal void DownFloor(int aAmount)
            {
                this.mDownOffsetAmount += aAmount;
            }

            /// <summary>
            /// Neither sector edit re-runs Optimize, so floor queries keep using the old cells
            /// until Optimize or ApplyXmlNode is called.
            /// </summary>
            public void SectorDelete(int aIndex)
            {
                this.mSectors.RemoveAt(aIndex);
            }

            public void SectorInsert(int aIndex, Sector aSector)
            {
                this.mSectors.Insert(aIndex, aSector);
            }

            public int SectorCount
            {
                get
                {
                    return this.mSectors.Count;
                }
            }

            public Sector GetSector(int aIndex)
            {
                return this.mSectors[aIndex];
            }

            /// <summary>
            /// Only the sector list is saved. Clamps, AbyssAltitude and the down offset are not
            /// written.
            /// </summary>
            public System.Xml.XmlDocument CreateXML()
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.AppendChild(this.CreateXmlElement(xmlDoc));

                return xmlDoc;
            }

            /// <summary>
            /// Sectors are written in list order, which is also the order ApplyXmlNode restores, so
            /// the X layout is preserved.
            /// </summary>
            public System.Xml.XmlElement CreateXmlElement(XmlDocument xml)
            {
                System.Xml.XmlElement rootNode = xml.CreateElement("CollisionMap");

                foreach(Sector s in mSectors)
                {
                    rootNode.AppendChild(s.CreateXmlElement(xml));
                }

                return rootNode;
            }

            /// <summary>
            /// Expects CollisionMap as the document's root element name.
            /// </summary>
            public void ApplyXML(System.Xml.XmlDocument xml)
            {
                System.Xml.XmlNode node = xml.SelectSingleNode("CollisionMap");

                this.ApplyXmlNode(node);
            }

            /// <summary>
            /// Replaces every sector with the Sector children found, then rebuilds cells with the
            /// default Z factor of 2. With no Sector children, the list ends up empty.
            /// </summary>
            public void ApplyXmlNode(System.Xml.XmlNode elem)
            {
                this.mSectors.Clear();
                
                foreach (System.Xml.XmlElement item in elem.SelectNodes("Sector"))
                {
                    Sector newSector = new Sector();
                    newSector.ApplyXmlNode(item);
                    this.mSectors.Add(newSector);
                }

                this.Optimize();
            }

            internal void ResetFloorDown()
            {
                this.mDownOffsetAmount = 0;
            }

            internal void ResetClampSides()
            {
                ClampLeft = -1;
                ClampRight = -1;
            }
        }

        /// <summary>
        /// Describes how the camera's altitude follows X. Starting at StartX, blocks chain in
        /// Direction, each spanning Length X units while changing altitude by OffsetY.
        /// </summary>
        public class CameraRail
        {
            public class Block
            {
                public int Length {get;set;}
                public int OffsetY { get; set; }
                public int MaxYDisplacement { get; set; }

                /// <summary>
                /// Linear share of OffsetY at aInX along the block, truncated toward zero. With
                /// Length 100 and OffsetY 20, aInX 50 gives 10 and aInX 33 gives 6.
                /// </summary>
                public int GetAltitudeAt(float aInX)
                {
                    return (int)(aInX / this.Length * this.OffsetY);
                }
            }

            private FacingDirection mDirection = DorteRia.FacingDirection.RIGHT;
            public FacingDirection Direction
            {
                get { return mDirection; }
                set { mDirection = value; }
            }

            private readonly List<Block> mBlocks = new List<Block>();
            private int mStartX;

            public CameraRail()
            {
            }

            /// <summary>
            /// Debug drawing of the rail as one line per block, laid out in the rail's direction.
            /// The block at aSelectedBlock cycles colour with aTimeValue at full alpha; the others
            /// are white at 0.75.
            /// </summary>
            public void DrawInfo(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aOffset, Coord2D aCameraOffset, int aSelectedBlock = -1)
            {
                if(mBlocks.Count == 0){ return; }

                int altitude = this.mBlocks[0].OffsetY;
                int x = mStartX;
                int stepX = (this.mDirection == FacingDirection.RIGHT) ? 1 : -1;
                int selectedI = 0;
                Color selectedColor = Palette.CreateColor(aTimeValue * 32, 1, 1);

                foreach(Block b in mBlocks)
                {
                    int lastX = x;
                    x += b.Length * stepX;

                    int lastAltitude = altitude;
                    altitude += b.OffsetY;

                    Color c;
                    float a;

                    if (selectedI == aSelectedBlock)
                    {
                        c = selectedColor;
                        a = 1;
                    }
                    else
                    {
                        c = Palette.WHITE;
                        a = 0.75f;
                    }

                    g.DrawLineScaled(lastX, lastAltitude, x, altitude, aHudScale, aOffset, aCameraOffset, c, aAlpha * a);
                    selectedI++;
                }
            }

            /// <summary>
            /// Clamps aX so it is never before StartX in the rail direction. It then walks blocks,
            /// summing OffsetY until a block's end reaches aX, and interpolates inside that block.
            /// Example with blocks (100, +20) and (100, -10) from 0 moving right: aX 150 gives 20 +
            /// (-5) = 15. Beyond the last block, the last block's slope continues: aX 250 gives 10
            /// + (-5) = 5.
            /// </summary>
            public int GetAltitudeAt(int aX)
            {
                int stepX = (this.mDirection == FacingDirection.RIGHT) ? 1 : -1;

                if (stepX == 1)
                {
                    if (aX < mStartX)
                    {
                        aX = mStartX;
                    }
                }
                else
                {
                    if (aX > mStartX)
                    {
                        aX = mStartX;
                    }
                }

                int blockCount = mBlocks.Count;
                Block cb = null;
                int blockX = mStartX;
                int blockOffset = 0;

                for (int i = 0; i < blockCount; i++)
                {
                    cb = mBlocks[i];
                    blockX += cb.Length * stepX;

                    // On a hit, blockX is stepped back to the block's start, and blockOffset still
                    // excludes this block, so only the partial share is added.
                    if ((stepX == 1 && blockX >= aX) || (stepX == -1 && blockX <= aX))
                    {
                        blockX -= cb.Length * stepX;
                        break;
                    }

                    blockOffset += cb.OffsetY;
                }

                // cb stays null only when there are no blocks, so an empty rail reports altitude
                // 0.
                if (cb == null)
                {
                    return 0;
                }

                // Multiplying by stepX makes the in-block distance positive for both directions.
                return cb.GetAltitudeAt((aX - blockX) * stepX) + blockOffset;
            }

            public int StartX
            {
                get
                {
                    return mStartX;
                }

                set
                {
                    this.mStartX = value;
                }
            }

            public void BlockDelete(int aIndex)
            {
                this.mBlocks.RemoveAt(aIndex);
            }

            public void BlockInsert(int aIndex, Block aBlock)
            {
                this.mBlocks.Insert(aIndex, aBlock);
            }

            public int BlockCount
            {
                get
                {
                    return this.mBlocks.Count;
                }
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// At most one platform per owner id. Floor queries skip the entry whose key equals the
        /// querying id, so a character is never lifted by its own platform.
        /// </summary>
        private Dictionary<uint, TempPlatformEntry> mTempPlatforms;

        public bool UseEffectReflection = false;
        public bool UseEffectShadow = true;

        public bool UseFixedReflection = false;
        public int FixedReflectionAltitude = 0;

        public bool UseCameraLimitsAsBounds = false;
        public bool IgnoreLeftLimits = false;
        public bool IgnoreRightLimits = false;

        /// <summary>
        /// Z movement for characters with _dont_fall treats floors at or below this altitude as
        /// dangerous. The default FALL_BOTTOM_VALUE matches only pits.
        /// </summary>
        public int DangerAltitude = FALL_BOTTOM_VALUE;
        /// <summary>
        /// Shadow alpha is ShadowAlpha times one minus the proportion GetProportionAt gives for the
        /// body's height above the floor between ShadowMinDistanceToFade and
        /// ShadowMaxDistanceToFade.
        /// </summary>
        public float ShadowAlpha = 0.75f;
        public float ShadowScale = 0.15f;
        public float ShadowMinDistanceToFade = 48;
        public float ShadowMaxDistanceToFade = 96;
        public bool ShadowDisplacementY = false;

        private CollisionMap mCollisionMap;
        private CollageBackground mBackground;
        private IDrawableSurface mBackgroundSurface;
        private IDrawableSurface mAltSurface;

        private CameraRail mCameraRail;

        public bool UseWater = false;
        private CharAnimator mWaterAnimator;

        //Suface drawing extra
        public int CameraOffsetX = 0;
        /// <summary>
        /// Draw adds these offsets to the camera each frame. The oscillation values below add
        /// cosine and sine swings on X and Y, driven by the background time and applied only when
        /// the amplitude is positive.
        /// </summary>
        public int CameraOffsetY = 0;
        public float CameraOscilationValueX = 0.0f;
        public float CameraOscilationVelX = 1.0f;
        public float CameraOscilationValueY = 0.0f;
        public float CameraOscilationVelY = 1.0f;
        /// <summary>
        /// Layer ranges used by Draw. Layers below LayerCountBackground are drawn first. The next
        /// LayerCountOverReflection layers go over the reflections. The remaining layers, except
        /// the last, go between normal and foreground objects, and the last layer is the overlay.
        /// </summary>
        public int LayerCountBackground = 3;
        public int LayerCountOverReflection = 1;
        public bool EnabledObjectDraw { get; set; }
        public Shader ObjectsForceShader { get; set; }
        public bool BackgroundObjectsBehindNormalLayer { get; set; }
        /// <summary>
        /// Altitude of the water surface. With UseWater on, shadows, effects and object clipping
        /// use it.
        /// </summary>
        public int WaterLevel = 0x74;
        public bool WaterCover = true;
        public Color WaterCoverTint = Palette.GRAY;
        public Color WaterTint = Palette.WHITE;

        public Color BgColor;
        public Shader BgShader;
        public BG_EFFECT BackgroundPostEffect = BG_EFFECT.NONE;

        private Painter mEffectsPainter = new Painter();
        private Painter g = new Painter();

        /// <summary>
        /// SlowTime counts down in Update. Once it reaches zero, SpeedScale is moved back toward 1.
        /// PauseTime freezes background and water animation while it is positive.
        /// </summary>
        public float SlowTime = 0;
        public float SpeedScale = 1.0f;
        public float BgSpeedScale = 1.0f;
        public float PauseTime = 0;
        /// <summary>
        /// mTime advances unscaled, mTimeScaled is scaled by SpeedScale, and mBgTime is scaled by
        /// both BgSpeedScale and SpeedScale.
        /// </summary>
        private float mTime = 0;
        private float mBgTime = 0;
        private float mTimeScaled = 0;

        public float WaterAlpha = 1;
        public float WaterLandEffect = 0.6f;

        /// <summary>
        /// Set every Update while a world shake runs and zeroed otherwise. mWorldShakeTime holds
        /// the remaining shake time in the same units as aDelta.
        /// </summary>
        public Coord2D WorldShakeOffset;
        private float mWorldShakeTime = 0;
        public int GroundShakeOffset = 0;
        private float mGroundShakeTime = 0;
        private float mGroundShakeSpeed = 1;
        private float mGroundShakeMag = 1;

        /// <summary>
        /// Gets or sets the value which defines which X coordinate on the game's field will be the left border to put characters. This value is only to default usage with team 'players' with customized min max values.
        /// </summary>
        public int ForceBorderLeft = int.MinValue;

        /// <summary>
        /// Gets or sets the value which defines which X coordinate on the game's field will be the right border to put characters. This value is only to default usage with team 'players' with customized min max values.
        /// </summary>
        public int ForceBorderRight = int.MaxValue;

        /// <summary>
        /// Full-screen flashes. Draw paints the back flash before objects and the front flash last,
        /// and Update fades each alpha by its fade velocity per time unit.
        /// </summary>
        private Color mFlashColor;
        private BLEND_MODE mFlashBlendMode;
        private float mFlashAlpha = 0;
        private float mFlashFadeVel;

        private Color mBackFlashColor;
        private BLEND_MODE mBackFlashBlendMode;
        private float mBackFlashAlpha = 0;
        private float mBackFlashFadeVel;

        /// <summary>
        /// Four diagonal unit offsets that Update picks from during a world shake.
        /// </summary>
        private static Coord2D[] mWorldShakeValues = {
                           new Coord2D(-1, -1),
                           new Coord2D(+1, -1),
                           new Coord2D(-1, +1),
                           new Coord2D(+1, +1)
                                                    };

        private Color mCineticLinesColor;
        private BLEND_MODE mCineticLinesBlendMode;
        private float mCineticLinesAlpha = 0;
        private float mCineticLinesFadeVel;
        private float mCineticLinesFrequency;

        /// <summary>
        /// A mBorderCutDir of zero disables the cut. Otherwise entities at or before mBorderCutZ
        /// are clipped at world X mBorderCutX, on the side chosen by the sign.
        /// </summary>
        private int mBorderCutX = 0;
        private int mBorderCutZ;
        private int mBorderCutDir;

        #region Configuracion IMG+FireWaveEffect

        public float FireWaveFrequency = 15; //Default 15
        public float FireWaveScale = 1f; //Default 1
        #endregion

        /// <summary>
        /// Visible world rectangle. Movement limits, spawn placement and the out-of-bounds
        /// questions all measure X against its Left and Right.
        /// </summary>
        public Rectangle Camera = new Rectangle(0, 0, 354, 200);
        public int CameraExtraMargin = 48;
        /// <summary>
        /// Added inside the camera for players. The default of -16 keeps players between
        /// Camera.Left+16 and Camera.Right-16.
        /// </summary>
        public int CameraExtraLimitForPlayers = -16;

        /// <summary>
        /// One offset per background layer index, added to the camera when that layer is drawn.
        /// ResetLayerOffsets zeroes them.
        /// </summary>
        public Vector2D[] LayerOffset = new Vector2D[6];

        /// <summary>
        /// Filled and depth-sorted at the start of each Draw. DrawObjects and the effect passes
        /// iterate it, so they only see entities from the latest Draw call.
        /// </summary>
        private List<IDrawableEntity> mTempList = new List<IDrawableEntity>();
        #endregion

        #region Properties
        public CollageBackground Background
        {
            get { return mBackground; }
        }

        /// <summary>
        /// These properties forward to the collision map, so the values are shared with every floor
        /// query.
        /// </summary>
        public int ClampAltitudeLeft
        {
            get { return this.mCollisionMap.ClampLeft; }
            set { this.mCollisionMap.ClampLeft = value; }
        }
        public int ClampAltitudeRight
        {
            get { return this.mCollisionMap.ClampRight; }
            set { this.mCollisionMap.ClampRight = value; }
        }

        public int AbyssAltitude
        {
            get { return this.mCollisionMap.AbyssAltitude; }
            set { this.mCollisionMap.AbyssAltitude = value; }
        }

        /// <summary>
        /// Elapsed time scaled by SpeedScale, so slow motion slows it down.
        /// </summary>
        public float ElapsedTime
        {
            get { return mTimeScaled; }
        }

        public float ElapsedBgTime
        {
            get { return mBgTime; }
        }

        public uint DebugId
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Replaces, rather than extends, any remaining shake time.
        /// </summary>
        public void ShakeWorld(float aShakeTime)
        {
            this.mWorldShakeTime = aShakeTime;
        }

        /// <summary>
        /// Restarts the shake at phase 0, with a speed that lets the phase reach 1 after aTime.
        /// With aTime 0, the speed becomes infinite and the first Update ends the shake.
        /// </summary>
        public void ShakeGround(float aTime, float aMag)
        {
            this.mGroundShakeTime = 0;
            this.mGroundShakeSpeed = 1.0f / aTime;
            this.mGroundShakeMag = aMag;
        }
        #endregion

        #region Constructor/s
        /// <summary>
        /// Optimize runs before the surface check, so the map is rebuilt even when the constructor
        /// then throws because the two surfaces differ in size.
        /// </summary>
        public GameField(CollisionMap aCollisionMap, CollageBackground aBackground, IDrawableSurface aBackgroundSurface, IDrawableSurface aAltSurface)
        {
            // Static: the most recently constructed field becomes Inst, which DefaultWaterCover
            // also reads.
            Inst = this;

            BgColor = Palette.WHITE;
            BgShader = null;

            mTempPlatforms = new Dictionary<uint, TempPlatformEntry>();

            this.mCollisionMap = aCollisionMap;

            this.mCollisionMap.Optimize(2);

            this.mBackgroundSurface = aBackgroundSurface;
            this.mAltSurface = aAltSurface;

            Rectangle back = this.mBackgroundSurface.FullRect;

            if (back.Size != aAltSurface.FullRect.Size)
            {
                throw new ArgumentException("Different surface size!");
            }

            this.mBackground = aBackground;
            this.mWorldShakeTime = 0;

            // A ground-shake phase of 1 means idle; ShakeGround restarts it at 0.
            this.mGroundShakeTime = 1;
            this.mGroundShakeSpeed = 1;
            this.mGroundShakeMag = 1;

            mCameraRail = new CameraRail();
            ResetLayerOffsets();

            // On a freshly built instance the property is still null, so the default water cover
            // painter and its animator are set up here.
            if (CustomWaterCoverPaint == null)
            {
                CustomWaterCoverPaint = DefaultWaterCover;
                mWaterAnimator = new CharAnimator();
                mWaterAnimator.SetAnimAndPlay(Assets.ANIMS_BG_ELEMENTS.GetAnim("water_cover"));
            }
        }

        private void ResetLayerOffsets()
        {
            for(int i=0; i<LayerOffset.Length; i++)
            {
                LayerOffset[i].Set(0, 0);
            }
        }

        /// <summary>
        /// Draws the current water-cover animation frame at pos. Its alpha is derived from
        /// submergedDepth through two GetValuePortion factors and 0.75, then multiplied by
        /// Inst.WaterAlpha.
        /// </summary>
        private void DefaultWaterCover(Painter g, Coord2D pos, int submergedDepth)
        {
            if (mWaterAnimator == null) { return; }
            if (mWaterAnimator.CurrentFrame == null) { return; }

            float a = MathBasics.GetValuePortion(submergedDepth, 0, 8) * 0.75f;
            a *= MathBasics.GetValuePortion(submergedDepth, 96, 64);

            mWaterAnimator.CurrentFrame.DrawOptimized(g, pos.X, pos.Y, 1, 1, WaterTint, a * Inst.WaterAlpha);
        }
        #endregion

        #region Interactive Room Mtehods

        /// <summary>
        /// Returns where the body would end up and which axes were blocked. It never moves aObj.
        /// Axes resolve in order X, Z, then vertical, and each later axis uses the positions
        /// already resolved.
        /// </summary>
        public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector3D aFrom, Vector3D aTo)
        {
            Vector3D displacement = aTo - aFrom;

            float x = aFrom.X;
            float y = aFrom.Y;
            float z = aFrom.Z;

            bool collidesX = false;
            bool collidesY = false;
            bool collidesZ = false;

            // Flags
            bool ignorarMuros = false;
            bool ignorarObstaculos = false;
            bool slidearMuros = false;
            bool ignorarCamaraLimites = false;
            bool ignorarPlataformasTemporales = false;
            uint objId = 0;

            // A null aObj skips all flag checks and uses id 0, so temporary platforms are never
            // excluded.
            if (aObj != null)
            {
                // _ignore_all_limits bypasses every check and reports the target unchanged,
                // without a collision.
                if (aObj.IsAnyFlagEnabled("_ignore_all_limits"))
                {
                    return new PhysicCollisionResult<object> { CollisionDetected = false, DestX = aTo.X, DestY = aTo.Y, DestZ = aTo.Z };
                }

                objId = aObj.Id;

                // Bodies that break breakables or ignore obstacles pass through temporary
                // platforms.
                if (aObj.IsAnyFlagEnabled("_break_breakables") || aObj.IsAnyFlagEnabled("_ignore_obstacles"))
                {
                    ignorarPlataformasTemporales = true;
                }

                if (aObj.IsAnyFlagEnabled("_ignore_walls"))
                { ignorarMuros = true; }

                if (aObj.IsAnyFlagEnabled("_slide_walls"))
                { slidearMuros = true; }

                if (aObj.IsAnyFlagEnabled("_ignore_camera_limits"))
                { ignorarCamaraLimites = true; }
            }

            // Starts true so that wall sliding stays off unless TryXMovement actually hits a wall
            // column.
            bool ignorarWallSlide = true;

            // X movement
            if (displacement.X != 0 || Code.IsPlayer(aObj))
            {
                // Players run the X step even with zero displacement, so camera limits still push
                // them when the camera moves.
                TryXMovement(aObj, aFrom.X, aFrom.Y, aFrom.Z, displacement.X, out collidesX, out x, out y, out ignorarWallSlide, ignorarMuros, ignorarPlataformasTemporales, ignorarCamaraLimites, objId);
            }

            // Force borders clamp silently; hitting them does not count as an X collision.
            if (!ignorarMuros && !ignorarCamaraLimites)
            {
                if (x < ForceBorderLeft)
                {
                    x = ForceBorderLeft;
                } if (x > ForceBorderRight)
                {
                    x = ForceBorderRight;
                }
            }
            
            if (collidesX)
            {
                // For _slide_walls bodies stopped by a wall, the X distance lost is converted into
                // Z movement. It goes toward larger Z when z is nearer the top limit and toward
                // smaller Z otherwise. Example: target X 105 stopped at 100 adds 5 to the Z
                // displacement.
                if (slidearMuros && !ignorarWallSlide)
                {
                    float stepsBack = Math.Abs(aTo.X - x);
                    CollisionMap.OptimizationCell cell = mCollisionMap.GetCellAt((int)x);

                    if (Math.Abs((int)z - cell.GetTopLimitZ((int)y)) < Math.Abs((int)z - cell.BottomLimit))
                    {
                        displacement.Z += stepsBack;
                    }
                    else
                    {
                        displacement.Z -= stepsBack;
                    }                
                }
            }

            // Z movement
            if (displacement.Z != 0)
            {
                // Uses the resolved x, so Z is checked in the column the body actually ends in.
                TryZMovement(aObj, x, y, aFrom.Z, displacement.Z, out collidesZ, out z, ignorarMuros, ignorarPlataformasTemporales, objId);
            }

            // Y movement
            if (displacement.Y != 0)
            {
                // Uses the resolved x and z, so landing is tested on the final column.
                TryAirMovement(aObj, x, y, z, displacement.Y, out collidesY, out y, ignorarMuros, ignorarPlataformasTemporales, objId);
            }

            PhysicCollisionResult<object> res = new PhysicCollisionResult<object>();
            // Each blocked axis reports the sign of its attempted displacement; unblocked axes
            // stay 0.
            res.CollisionDetected = (collidesX || collidesY || collidesZ);

            if (res.CollisionDetected)
            {
                Coord3D direction = new Coord3D();

                if (collidesX)
                {
                    direction.X = Math.Sign(displacement.X);
                }

                if (collidesY)
                {
                    direction.Y = Math.Sign(displacement.Y);
                }

                if (collidesZ)
                {
                    direction.Z = Math.Sign(displacement.Z);
                }

                res.CollisionDirection = direction;
            }

            // TryXMovement can snap y to a wall value. This maps it back to a real altitude: the
            // platform height when z is before the platform's top limit, otherwise the floor
            // height.
            if ((int)y == WALL_TOP_VALUE)
            {
                CollisionMap.OptimizationCell wallCell = mCollisionMap.GetCellAt((int)x);

                if (z < wallCell.GetTopLimitZ(wallCell.PlatformAltitude))
                {
                    y = wallCell.PlatformAltitude;
                }
                else
                {
                    y = wallCell.FloorAltitude;
                }
            }

            res.DestX = x;
            res.DestY = y;
            res.DestZ = z;

            return res;
        }

        /// <summary>
        /// Moves along X, then clamps to camera limits by team, then steps back from walls one unit
        /// at a time. Bodies standing on the ground may step up or down by up to 12 units. finalY
        /// is snapped to the new floor when the step down is within that margin.
        /// </summary>
        private void TryXMovement(GameCharacter aObj, float aX, float aY, float aZ, float aXDisplacement, out bool collides, out float finalX, out float finalY, out bool ignoreSlides, bool aIgnoreWalls, bool aIgnoreTempPlatforms, bool aIgnoreCameraLimits, uint aObjId)
        {
            // Temp flag that keeps a body near the camera without reporting a collision.
            bool keepOnScreen = (aObj != null) && (aObj.IsTempFlagEnabled("_keep_me_on_screen"));
            collides = false;
            ignoreSlides = true;
            finalX = aX + aXDisplacement;
            finalY = aY;

            // With camera limits as bounds, the body stops KEEP_IN_SCREEN_VALUE beyond the camera
            // edge it is moving toward, and this counts as a collision.
            if (this.UseCameraLimitsAsBounds && !aIgnoreWalls)
            {
                if(aXDisplacement > 0)
                {
                    int cameraBorderRight = this.Camera.Right + Constants.KEEP_IN_SCREEN_VALUE;

                    if (!this.IgnoreRightLimits && finalX > cameraBorderRight)
                    {
                        finalX = cameraBorderRight;
                        collides = true;
                    }
                }
                else if(!this.IgnoreLeftLimits && aXDisplacement < 0)
                {
                    int cameraBorderLeft = this.Camera.Left - Constants.KEEP_IN_SCREEN_VALUE;

                    if (finalX < cameraBorderLeft)
                    {
                        finalX = cameraBorderLeft;
                        collides = true;
                    }
                }
            }
            else if (keepOnScreen)
            {
                // Math.Max and Math.Min keep a body already outside the border from being pulled
                // further, while stopping it from going deeper.
                if(aXDisplacement > 0)
                {
                    int keepOnScreenRight = this.Camera.Right + Constants.KEEP_IN_SCREEN_VALUE;

                    if (!this.IgnoreRightLimits && finalX > keepOnScreenRight) { finalX = Math.Max(aX, keepOnScreenRight); }
                }
                else
                {
                    int keepOnScreenLeft = this.Camera.Left - Constants.KEEP_IN_SCREEN_VALUE;

                    if (!this.IgnoreLeftLimits && finalX < keepOnScreenLeft) { finalX = Math.Min(aX, keepOnScreenLeft); }
                }
            }

            if (!aIgnoreWalls && !aIgnoreCameraLimits)
            {
                // Null owners and players are held inside the camera by
                // CameraExtraLimitForPlayers. With the default of -16 and a camera of 0..354, that
                // gives 16..338.
                if (aObj == null)
                { //"Cazadores"
                    if (!this.IgnoreLeftLimits) { finalX = Math.Max(this.Camera.Left - CameraExtraLimitForPlayers, finalX); }
                    if (!this.IgnoreRightLimits) { finalX = Math.Min(this.Camera.Right + CameraExtraLimitForPlayers, finalX); }
                }
                else
                {
                    // Items, and everything when camera bounds already apply, skip these per-team
                    // limits.
                    if(aObj.Team != "items" && !this.UseCameraLimitsAsBounds)
                    {
                        if (Code.IsPlayer(aObj))
                        { //Players
                            if (!this.IgnoreLeftLimits) { finalX = Math.Max(this.Camera.Left - CameraExtraLimitForPlayers, finalX); }
                            if (!this.IgnoreRightLimits) { finalX = Math.Min(this.Camera.Right + CameraExtraLimitForPlayers, finalX); }
                        }
                        else
                        { //Enemigos
                            // Non-players are clamped only in their direction of travel,
                            // CameraExtraMargin outside the camera. A body beyond the margin can
                            // therefore still walk back in.
                            if (!this.IgnoreLeftLimits && finalX < aX)
                            { // Retroceder
                                finalX = Math.Max(this.Camera.Left - CameraExtraMargin, finalX);
                            }
                            else if (!this.IgnoreRightLimits && finalX > aX)
                            { // Avanzar
                                finalX = Math.Min(this.Camera.Right + CameraExtraMargin, finalX);
                            }
                        }
                    }
                }
            }

            //Aplicar Colisiones
            int floorAtPos = (aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)aX, (int)aZ) : this.GetFloorAt(aObjId, (int)aX, (int)aZ, aIgnoreTempPlatforms);
            // True when the body is at or below its floor's surface, meaning it is standing rather
            // than airborne. Only standing bodies get the 12-unit step margin.
            bool wasInHigher = (floorAtPos <= (int)aY);
            int lookUpDownMargin = (wasInHigher) ? 12 : 0;
            int floorAtNextPos = (aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)finalX, (int)aZ) : this.GetFloorAt(aObjId, (int)finalX, (int)aZ, aIgnoreTempPlatforms);
            // For _dont_fall bodies that are standing, a drop of more than the margin is treated
            // like a wall.
            bool keepDown = (aObj != null) && (wasInHigher) && (floorAtNextPos > (int)aY + lookUpDownMargin) && aObj.IsAnyFlagEnabled("_dont_fall");
            // The next column blocks when its floor is more than the margin above the body.
            // Example with y 100 standing: a floor of 80 blocks (80 < 88), while a floor of 90 is
            // a step up.
            if (floorAtNextPos < (int)aY - lookUpDownMargin || keepDown)
            {
                collides = true;

                // Only a true wall column enables wall sliding in SupposeMove; a tall step does
                // not.
                if(floorAtNextPos == WALL_TOP_VALUE)
                {
                    ignoreSlides = false;
                }

                bool finded = false;
                // Truncating finalX and rounding the displacement lets the search test whole
                // columns, at most one per unit moved.
                finalX = (int)finalX;
                aXDisplacement = (int)Math.Round(aXDisplacement);

                // Walks back toward the start from the clamped target and accepts the first column
                // whose floor is within the margin. For keepDown, it also rejects columns that
                // drop more than the margin.
                if (aXDisplacement > 0)
                {
                    for (int i = 0; i < aXDisplacement; i++)
                    {
                        unchecked
                        {
                            finalX -= 1;
                        }
                        int testFloor = ((aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)finalX, (int)aZ) : this.GetFloorAt(aObjId, (int)finalX, (int)aZ, aIgnoreTempPlatforms)) - (int)aY;

                        if (testFloor >= -lookUpDownMargin)
                        {
                            if (keepDown && testFloor > lookUpDownMargin)
                            {
                                //NO
                            }
                            else
                            {
                                finded = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    aXDisplacement = -aXDisplacement;

                    for (int i = 0; i < aXDisplacement; i++)
                    {
                        unchecked
                        {
                            finalX += 1;
                        }
                        int testFloor = ((aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)finalX, (int)aZ) : this.GetFloorAt(aObjId, (int)finalX, (int)aZ, aIgnoreTempPlatforms)) - (int)aY;

                        if (testFloor >= -lookUpDownMargin)
                        {
                            if (keepDown && testFloor > lookUpDownMargin)
                            {
                                //NO
                            }
                            else
                            {
                                finded = true;
                                break;
                            }
                        }
                    }
                }

                // If no column qualifies, the body stays at its starting X.
                if (!finded)
                {
                    finalX = aX;
                }
            }

            // Snaps a standing body to the new column's floor when that floor is at most 12 below.
            // Example with y 100: a floor of 110 snaps to 110, while a floor of 130 leaves y at
            // 100 so the body falls.
            if (wasInHigher)
            {
                floorAtPos = (aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)finalX, (int)aZ) : this.GetFloorAt(aObjId, (int)finalX, (int)aZ, aIgnoreTempPlatforms);

                if (finalY + lookUpDownMargin >= floorAtPos)
                {
                    finalY = floorAtPos;
                }
            }
        }

        /// <summary>
        /// Moves along Z within the already resolved column. Unlike X, there is no step margin: any
        /// floor above the body blocks.
        /// </summary>
        private void TryZMovement(GameCharacter aObj, float aX, float aY, float aZ, float aVDisplacement, out bool collides, out float finalZ, bool aIgnoreWalls, bool aIgnoreTempPlatforms, uint aObjId)
        {
            collides = false;
            finalZ = aZ + aVDisplacement;

            CollisionMap.OptimizationCell cell = mCollisionMap.GetCellAt((int)aX);
            int nowPlatformAltitude = (aIgnoreWalls) ? cell.GetValidFloorAt((int)aZ) : this.GetFloorAtCell(aObjId, cell, (int)aX, (int)aZ, aIgnoreTempPlatforms);
            int nextPlatformAltitude = (aIgnoreWalls) ? cell.GetValidFloorAt((int)finalZ) : this.GetFloorAtCell(aObjId, cell, (int)aX, (int)finalZ, aIgnoreTempPlatforms);
            bool keepUp = (nowPlatformAltitude != (int)aZ);

            // On a block, the body stays put if its current floor is lower than the next one.
            // Otherwise it stops at the reachable top limit for its altitude when moving toward
            // smaller Z, or at BottomLimit when moving toward larger Z.
            if (nextPlatformAltitude < (int)aY)
            {
                collides = true;
                if (nowPlatformAltitude > nextPlatformAltitude)
                {
                    finalZ = aZ;
                }
                else if (aVDisplacement < 0)
                {
                    finalZ = cell.GetTopLimitZ((int)aY);
                }
                else
                {
                    finalZ = cell.BottomLimit;
                }
            }

            // For _dont_fall bodies heading onto a floor at or past DangerAltitude, the Z move is
            // cancelled back to aZ when keepUp holds.
            if (aObj != null && nextPlatformAltitude >= DangerAltitude && aObj.IsAnyFlagEnabled("_dont_fall"))
            {
                if (keepUp)
                {
                    finalZ = aZ;
                    if (aVDisplacement < 0)
                    {
                        for (int z = (int)finalZ - 1; z >= (int)aZ; z--)
                        {
                            if (cell.GetFloorAt(z) == (int)aY)
                            {
                                finalZ = z;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int z = (int)aZ; z < (int)finalZ; z++)
                        {
                            if (cell.GetFloorAt(z) == (int)aY)
                            {
                                finalZ = z;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only downward motion (positive displacement) is checked. Rising never collides, and
        /// walls or ceilings are not tested here.
        /// </summary>
        private void TryAirMovement(GameCharacter aObj, float aX, float aY, float aZ, float aYDisplacement, out bool collides, out float finalY, bool aIgnoreWalls, bool aIgnoreTempPlatforms, uint aObjId)
        {
            collides = false;
            finalY = aY + aYDisplacement;

            if (aYDisplacement < 0)
            {
                return;
            }

            int floorAtPos = (aIgnoreWalls) ? mCollisionMap.GetFloorAtWithoutWalls((int)aX, (int)aZ) : this.GetFloorAt(aObjId, (int)aX, (int)aZ, aIgnoreTempPlatforms);
            // Landing clamps to the floor. Example: y 95 falling 10 onto a floor at 100 ends at
            // 100 with a collision.
            if (finalY >= floorAtPos)
            {
                collides = true;
                finalY = floorAtPos;
            }
        }

        /// <summary>
        /// Takes Z from aObj, so unlike the 3D overload aObj must not be null.
        /// </summary>
        public PhysicCollisionResult<object> SupposeMove(GameCharacter aObj, Vector2D aFrom, Vector2D aTo)
        {
            return SupposeMove(aObj, new Vector3D(aFrom.X, aFrom.Y, aObj.Z), new Vector3D(aTo.X, aTo.Y, aObj.Z));
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether stand-up blinking elements must be drawn.
        /// </summary>
        /// <value>
        /// <c>true</c> if should be drawn; otherwise, <c>false</c>.
        /// </value>
        public bool BlinkVisible { get; private set; }

        /// <summary>
        /// Updates the game's state.
        /// </summary>
        /// <param name="aDelta"></param>
        public void Update(float aDelta)
        {
            // mTime drives blinking, shake patterns and flashes independently of slow motion.
            this.mTime += aDelta;
            this.mTimeScaled += aDelta * this.SpeedScale;
            // True for the first half of every 1/15 period. At mTime 0.02 it is visible (0.02 <
            // 1/30); at 0.05 it is not.
            BlinkVisible = mTime % (1.0f / 15.0f) < (1.0f / 30.0f);

            this.mBgTime += aDelta * this.BgSpeedScale * this.SpeedScale;

            // Background and water animation freeze while PauseTime is positive.
            if (this.mBackground != null && this.PauseTime <= 0) {
                if (this.mWaterAnimator != null) { this.mWaterAnimator.Update(aDelta * this.SpeedScale * this.BgSpeedScale); }

                this.mBackground.Update(aDelta * this.SpeedScale * this.BgSpeedScale);
            }

            #region Efectos

            //Flashy
            mBackFlashAlpha -= aDelta * mBackFlashFadeVel;
            // Flash alphas fall linearly and stop at 0. A fade velocity of 0 keeps a flash on
            // indefinitely.
            if (mBackFlashAlpha < 0) { mBackFlashAlpha = 0; }

            mFlashAlpha -= aDelta * mFlashFadeVel;
            if (mFlashAlpha < 0) { mFlashAlpha = 0; }

            mCineticLinesAlpha -= aDelta * mCineticLinesFadeVel;
            if (mCineticLinesAlpha < 0) { mCineticLinesAlpha = 0; }

            //Efectos especiales       
            this.SlowTime -= aDelta;

            // After slow motion ends, SpeedScale is moved back toward 1 by MoveValue with a step
            // of 2 per time unit instead of jumping.
            if (this.SlowTime <= 0)
            {
                this.SlowTime = 0.0f;
                this.SpeedScale = MathBasics.MoveValue(this.SpeedScale, 1, aDelta * 2);
            }

            if (this.mWorldShakeTime > 0)
            {
                this.mWorldShakeTime -= aDelta;
                // The time expression selects one of the four diagonal offsets. The magnitude is
                // the remaining time times 4, truncated, with a minimum of 1, so the shake weakens
                // as it runs out.
                this.WorldShakeOffset = MathBasics.GetByProportion(((this.mTime % 7.5f) * 7.5f) % 1, mWorldShakeValues) * (int)(Math.Max(1, this.mWorldShakeTime * 4));

                // Near the end of the shake, negative components are zeroed so the view only
                // shifts right or down.
                if (this.mWorldShakeTime < 0.20000002f)
                {
                    if (this.WorldShakeOffset.X < 0)
                    {
                        this.WorldShakeOffset.X = 0;
                    }
                    if (this.WorldShakeOffset.Y < 0)
                    {
                        this.WorldShakeOffset.Y = 0;
                    }
                }
            }
            else
            {
                this.WorldShakeOffset = Coord2D.Zero;
            }

            // Phase advances from 0 to 1 at mGroundShakeSpeed and then stays idle at 1.
            if (this.mGroundShakeTime < 1)
            {
                this.mGroundShakeTime += aDelta * this.mGroundShakeSpeed;

                if (this.mGroundShakeTime > 1){
                    this.mGroundShakeTime = 1;
                    this.GroundShakeOffset = 0;
                }
                else
                {
                    // Four sine cycles over the phase, scaled by the magnitude and faded linearly
                    // to 0 as the phase nears 1, then truncated to whole units.
                    this.GroundShakeOffset = (int)((MathBasics.Sin(this.mGroundShakeTime * MathBasics.PI_X2 * 4) * this.mGroundShakeMag) * (1 - this.mGroundShakeTime));
                }
            }
            else
            {
                this.GroundShakeOffset = 0;
            }

            // Counts down after the pause check above, so the frame in which the pause ends still
            // skips background animation.
            this.PauseTime -= aDelta;

            if (this.PauseTime < 0)
            {
                this.PauseTime = 0;
            }

            #endregion
        }

        #region Static
        /// <summary>
        /// Set by the constructor; the last constructed GameField is the one exposed here.
        /// </summary>
        public static GameField Inst { get; private set; }

        private TestField mTestTempField = new TestField(0);

        /// <summary>
        /// Dibujado de la escena
        /// </summary>
        /// <param name="aSurface">Superficie de dibujado</param>
        /// <param name="aCamera">Coordenadas de cámara</param>
        /// <param name="aCameraEyeOffset">Desplazamiendo normal/vertical de la cámara</param>
        /// <param name="aDrawableEntities">Widgets y personajes a dibujar</param>
        public void Draw(IDrawableSurface aSurface, Coord3D aCamera, int aCameraEyeOffset, IEnumerable<IDrawableEntity> aDrawableEntities)
        {
            // Uses the field's own background time, so layers animate with BgSpeedScale and
            // SpeedScale.
            this.Draw(aSurface, aCamera, aCameraEyeOffset, aDrawableEntities, this.mBgTime);
        }

        public void Draw(IDrawableSurface aSurface, Coord3D aCamera, int aCameraEyeOffset, IEnumerable<IDrawableEntity> aDrawableEntities, float aBgTime)
        {
            // Every pass is composed onto the alternate surface, which is then copied through g to
            // aSurface at the end.
            IDrawableSurface back = this.mAltSurface;
            back.ClipRect = back.FullRect;

            mTempList.Clear();
            if(aDrawableEntities != null)
            {
                mTempList.AddRange(aDrawableEntities);
            }

            // Sorting once here fixes the draw order for reflections, shadows and all DrawObjects
            // passes this frame.
            mTempList.Sort(DepthComparison);

            Coord2D camera = aCamera.Get2D();

            // Oscillation phases wrap aBgTime by 2π before scaling by the velocity. Amplitudes of
            // 0 or less turn the swing off.
            if (this.CameraOscilationValueX > 0)
            {
                camera.X += MathBasics.Round(MathBasics.Cos((aBgTime % (MathBasics.PI_X2)) * this.CameraOscilationVelX) * this.CameraOscilationValueX);
            }

            // Ground shake is added to the camera here and removed again before the object passes,
            // so only background, reflections and shadows shake.
            camera.X += this.CameraOffsetX;
            camera.Y += this.CameraOffsetY;
            camera.Y += this.GroundShakeOffset;
            if (this.CameraOscilationValueY > 0)
            {
                camera.Y += MathBasics.Round(MathBasics.Sin((aBgTime % (MathBasics.PI_X2)) * this.CameraOscilationVelY) * this.CameraOscilationValueY);
            }

            bool blinkState = BlinkVisible;

            // Background
            if (this.mBackground != null)
            {
                // When back-layer objects are requested behind the normal layer, they are drawn
                // just before the last background layer of this range.
                for (int i = 0; i < this.LayerCountBackground; i++)
                {
                    if (this.EnabledObjectDraw && this.BackgroundObjectsBehindNormalLayer && i == LayerCountBackground - 1)
                    {
                        DrawObjects(g, camera, new Coord2D(-camera.X, -camera.Y), blinkState, -1);
                    }

                    mBackground.GetLayer(i).Draw(g, camera + this.LayerOffset[i].ToCoord2DRounded(), 1, aBgTime);
                }
            }

            // Prepare Objects
            this.mBackgroundSurface.Clear(Palette.VERY_DARK_GRAY);
            // The background layers drawn so far are rendered into mBackgroundSurface, whose
            // bitmap is then drawn back through g with the chosen post-effect and tinted by
            // BgColor.
            g.Draw(mBackgroundSurface);
            this.mBackgroundSurface.Renderize();

            g.DrawRectangle(mBackgroundSurface.FullRect, Palette.BLACK);

            // BgShader is added before the post-effect branch. The FIRE and POSTERIZE branches
            // reset the shader mode after drawing, so BgShader affects only the plain-draw case
            // afterwards.
            if (this.BgShader != null)
            {
                g.AddShaderModeChange(this.BgShader);
            }

            if (this.BackgroundPostEffect == BG_EFFECT.FIRE && this.FireWaveScale > 0)
            {
                g.AddSmoothingChange(true);
                g.AddShaderModeChange(Assets.SHADER_FIRE_WAVES, Shader.Params.Create(
                    "wave_mag", new float[]
                    {
                        0.85f * this.FireWaveScale,
                        0.6f * this.FireWaveScale
                    }),
                    Shader.Params.Create(
                    "wave_frequency", new float[]
                    {
                        (1280.0f/8) * this.FireWaveFrequency,
                    }),
                    Shader.Params.Create(
                    "time", new float[]
                    {
                        ((this.mTime*0.25f) + aCamera.Y)* 0.005f
                    }));
                g.DrawBitmap(this.mBackgroundSurface.GetBitmap(), 0, 0, 1, 1, this.BgColor);
                g.AddSmoothingChange(false);
                g.AddShaderModeChange();
            }
            else if (this.BackgroundPostEffect == BG_EFFECT.POSTERIZE)
            {
                g.AddShaderModeChange(Assets.SHADER_POSTERIZE);
                g.DrawBitmap(this.mBackgroundSurface.GetBitmap(), 0, 0, 1, 1, this.BgColor);
                g.AddShaderModeChange();
            }
            else
            {
                g.DrawBitmap(this.mBackgroundSurface.GetBitmap(), 0, 0, 1, 1, this.BgColor);
            }

            // Flushes the background onto the alternate surface before reflections, which are
            // painted with their own painter.
            g.Draw(back);

            // Reflections

            if(this.UseEffectReflection)
            {
                // The mirrored painter flips Y, so each entity is drawn upside down around its
                // floor line.
                this.mEffectsPainter.Smoothing = false;
                this.mEffectsPainter.Color = Palette.WHITE;
                this.mEffectsPainter.Alpha = 1;
                this.mEffectsPainter.SetScale(1, -1);

                foreach (IDrawableEntity en in this.mTempList) {
                    Coord3D enCoord = en.GetVisualWorldPosition();
                    GameCharacter gamCh = en as GameCharacter;
                    // Reflections use the fixed altitude when UseFixedReflection is set, otherwise
                    // the wall-free floor under the entity.
                    int floor = UseFixedReflection ? this.FixedReflectionAltitude  : this.mCollisionMap.GetFloorAtWithoutWalls(enCoord.X, enCoord.Z);

                    if (gamCh != null) {
                        // Blinking or invisible characters cast no reflection; DrawOffsetX keeps
                        // the reflection aligned with the drawn sprite.
                        if ((!blinkState && gamCh.IsAnyFlagEnabled("_deading_blink")) || gamCh.IsAnyFlagEnabled("_not_visible")) { continue; }
                        enCoord.X += gamCh.DrawOffsetX;
                    }

                    Coord2D camFloor = Perspective(new Coord3D(0, floor, enCoord.Z));
                    int cut = camFloor.Y - camera.Y;

                    // Mirrors the entity's altitude about the floor. At y 90 over a floor of 100
                    // it becomes 110.
                    enCoord.Y += (floor - enCoord.Y) * 2;

                    this.mEffectsPainter.SetPos(Perspective(enCoord).ToVector2D());
                    this.mEffectsPainter.X -= camera.X;
                    this.mEffectsPainter.Y -= camera.Y;

                    // Clips at the floor line's screen Y, so the mirrored image appears only on
                    // the floor side.
                    this.mEffectsPainter.ClipCutUp(cut);
                    en.Draw(this.mEffectsPainter, new Coord2D(0, 0), Vector2D.One, 0, Palette.WHITE, 1.0f, BLEND_MODE.NORMAL, PerspectiveZero);
                    this.mEffectsPainter.RestoreFullClipRegion();
                    this.mEffectsPainter.Draw(back);
                }
            }
            // Others
            if (this.EnabledObjectDraw && !BackgroundObjectsBehindNormalLayer)
            {
                // Back-layer objects go here unless they were already drawn among the background
                // layers.
                DrawObjects(g, camera, new Coord2D(-camera.X, -camera.Y), blinkState, -1);
            }

            // These layers cover the reflections but lie under shadows and objects.
            for (int i = this.LayerCountBackground; i < this.LayerCountBackground+this.LayerCountOverReflection; i++)
            {
                mBackground.GetLayer(i).Draw(g, camera + this.LayerOffset[i].ToCoord2DRounded(), 1, aBgTime);
            }

            g.Draw(back);

            // Shadows are entities redrawn in black with a vertical squash of ShadowScale, placed
            // at the floor under them.
            if (this.UseEffectShadow)
            {
                this.mEffectsPainter.Smoothing = true;
                this.mEffectsPainter.SetScale(1f, this.ShadowScale);
                this.mEffectsPainter.Color = Palette.BLACK;

                foreach (IDrawableEntity en in this.mTempList)
                {

                    GameCharacter gamCh = en as GameCharacter;
                    float prevBlink = 0;
                    ICustomEffect cusEff = null;

                    int floorY;
                    int charY;

                    if (gamCh == null)
                    {
                        cusEff = en as ICustomEffect;

                        if (cusEff == null || !cusEff.UseShadow) { continue; }

                        floorY = this.GetFloorAtWithoutWalls(cusEff.X, cusEff.Z);
                        charY = cusEff.Y;
                    }
                    else
                    {
                        if ((!blinkState && gamCh.IsAnyFlagEnabled("_deading_blink"))
                        || gamCh.IsAnyFlagEnabled("_draw_on_back")
                        || gamCh.IsAnyFlagEnabled("_draw_on_fore")
                        || gamCh.IsAnyFlagEnabled("_not_visible")
                        || gamCh.IsAnyFlagEnabled("_no_shadow")
                            ) { continue; }

                        floorY = this.GetFloorAtWithoutWalls((int)(gamCh.X), (int)gamCh.Z);
                        charY = (int)gamCh.Y;
                    }

                    // With covering water, shadows fall on the water surface when the floor is
                    // under water.
                    if (this.UseWater && this.WaterCover && floorY > this.WaterLevel){ floorY = this.WaterLevel; }

                    // A body below its floor casts no shadow.
                    if (floorY < charY){ continue; }

                    Coord2D shadowPos = Perspective(new Coord3D(gamCh == null ? (cusEff.X + cusEff.DrawOffsetX) : (int)(gamCh.X + gamCh.DrawOffsetX), floorY, gamCh == null ? cusEff.Z : (int)gamCh.Z));

                    this.mEffectsPainter.SetPos(shadowPos.ToVector2D());
                    this.mEffectsPainter.X -= camera.X;
                    this.mEffectsPainter.Y -= camera.Y;

                    // Optionally drops the shadow by the body's height above the floor times
                    // ShadowScale.
                    if (this.ShadowDisplacementY){
                        this.mEffectsPainter.Y += (charY - floorY) * this.ShadowScale;
                    }

                    if (gamCh == null)
                    {
                        this.mEffectsPainter.Alpha = ShadowAlpha * (1 - MathBasics.GetProportionAt(-(charY - floorY), ShadowMinDistanceToFade, ShadowMaxDistanceToFade));
                    }
                    else
                    {
                        //Omitiendo parpadeo
                        prevBlink = gamCh.GetBlinkTime();
                        // Blinking is zeroed during the shadow draw and restored afterwards, so
                        // shadows do not flicker with the character.
                        gamCh.SetBlinkTime(0);
                        this.mEffectsPainter.Alpha = ShadowAlpha * (1 - MathBasics.GetProportionAt(-(charY - floorY), ShadowMinDistanceToFade, ShadowMaxDistanceToFade));
                    }

                    // Border cuts also clip shadows, using the entity's Z.
                    ApplyBorderCut(this.mEffectsPainter, camera.X, en.GetVisualWorldPosition().Z);
                    if (gamCh == null)
                    {
                        cusEff.Draw(this.mEffectsPainter, new Coord2D(0, 0), Vector2D.One, 0, Palette.WHITE, 1.0f, BLEND_MODE.NORMAL, PerspectiveZero);
                    }
                    else
                    {
                        gamCh.Draw(this.mEffectsPainter, new Coord2D(0, 0), Vector2D.One, 0, Palette.WHITE, 1.0f, BLEND_MODE.NORMAL, PerspectiveZero);

                        gamCh.SetBlinkTime(prevBlink);
                    }

                    this.mEffectsPainter.RestoreFullClipRegion();
                    this.mEffectsPainter.Draw(back);
                }            
            }

            // Removes the ground shake added earlier, so objects and later layers are not shaken.
            camera.Y -= GroundShakeOffset;

            // Flash BACK
            if (this.mBackFlashAlpha > 0)
            {
                g.AddBlendModeChange(this.mBackFlashBlendMode);
                g.DrawRectangle( back.FullRect, this.mBackFlashColor, this.mBackFlashAlpha);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);
            }

            // Objects
            Coord2D camOffset = new Coord2D(-camera.X, -camera.Y);
            // Normal objects go first, then the middle layers, then foreground objects. The loop
            // stops before the last layer, which the overlay step handles.
            if (this.EnabledObjectDraw)
            {
                DrawObjects(g, camera, camOffset, blinkState, 0);
            }

            for (int i = this.LayerCountBackground + this.LayerCountOverReflection; i < this.mBackground.LayerCount-1; i++)
            {
                mBackground.GetLayer(i).Draw(g, camera + this.LayerOffset[i].ToCoord2DRounded(), 1, aBgTime);
            }

            if (this.EnabledObjectDraw)
            {
                DrawObjects(g, camera, camOffset, blinkState, 1);
            }

            //Overlay
            g.Draw(back);

            // Renders everything composed so far; the overlay step reads this surface's bitmap.
            back.Renderize();

            // By default, the last layer is rendered into mBackgroundSurface and used as the
            // overlay shader's mask when the scene is drawn. With the global off, the last layer
            // is simply drawn on top.
            if (Globals.GetGlobalBool("enable_overlay", true))
            {
                this.mBackgroundSurface.Clear(Palette.GRAY);
                this.mBackground.GetLayer(this.mBackground.LayerCount - 1).Draw(g, camera + this.LayerOffset[this.mBackground.LayerCount - 1].ToCoord2DRounded(), 1, aBgTime);
                g.Draw(mBackgroundSurface);
                Assets.SHADER_OVERLAY.SetTexture("mask", mBackgroundSurface.GetBitmap());
                g.AddShaderModeChange(Assets.SHADER_OVERLAY);
                g.DrawBitmap(back.GetBitmap(), 0, 0);
                g.AddShaderModeChange();
            }
            else
            {
                g.DrawBitmap(back.GetBitmap(), 0, 0);
                this.mBackground.GetLayer(this.mBackground.LayerCount - 1).Draw(g, camera + this.LayerOffset[this.mBackground.LayerCount - 1].ToCoord2DRounded(), 1, aBgTime);
            }

            #region Colisiones dibujado
            // Debug view: collider colours reflect each character's state and the type of any
            // active hit. Two bars under the character show the AI's extra horizontal distance in
            // green and its attack range in red, using the weapon range when armed.
            if (Globals.GetGlobalBool("show_collisions", false))
            {
                foreach (IDrawableEntity prendeEspada in this.mTempList)
                {
                    GameCharacter gamCh = prendeEspada as GameCharacter;
                    if(gamCh != null)
                    {
                        #region Colliders
                        if (gamCh.IsAnyFlagEnabled("_inv_against_normals"))
                        {
                            gamCh.ColorPassiveColliderFill = Palette.BLACK;
                            gamCh.ColorPassiveColliderLine = Palette.VERY_DARK_GREEN;
                        }
                        else if (Code.IsPerformParry(gamCh))
                        {
                            gamCh.ColorPassiveColliderFill = Palette.GRAY;
                            gamCh.ColorPassiveColliderLine = Palette.WHITE;
                        }
                        else if (Code.IsArmorMode(gamCh))
                        {
                            gamCh.ColorPassiveColliderFill = Palette.VERY_DARK_GRAY;
                            gamCh.ColorPassiveColliderLine = Palette.DARK_GRAY;
                        }
                        else
                        {
                            gamCh.ColorPassiveColliderFill = Palette.VERY_DARK_SKYBLUE;
                            gamCh.ColorPassiveColliderLine = Palette.SKYBLUE;
                        }

                        // Only a HitDef request selects attack colours. A HitDef with a damage
                        // type other than the four listed keeps whatever colours it had before.
                        if (gamCh.InteractionRequest != null && gamCh.InteractionRequest.GetType() == typeof(HitDef))
                        {
                            HitDef hd = (HitDef)gamCh.InteractionRequest;

                            switch (hd.DamageType)
                            {
                                case DamageType.NORMAL:
                                    gamCh.ColorActiveColliderFill = Palette.DARK_RED;
                                    gamCh.ColorActiveColliderLine = Palette.ORANGE;
                                    break;
                                case DamageType.KNOCK_DOWN:
                                    gamCh.ColorActiveColliderFill = Palette.DARK_ORANGE;
                                    gamCh.ColorActiveColliderLine = Palette.ORANGE;
                                    break;
                                case DamageType.TRIP:
                                    gamCh.ColorActiveColliderFill = Palette.VERY_DARK_VIOLET;
                                    gamCh.ColorActiveColliderLine = Palette.VIOLET;
                                    break;
                                case DamageType.GRAB:
                                    gamCh.ColorActiveColliderFill = Palette.VERY_DARK_RED;
                                    gamCh.ColorActiveColliderLine = Palette.MAGENTA;
                                    break;
                            }
                        }
                        else
                        {
                            gamCh.ColorActiveColliderFill = Palette.BLACK;
                            gamCh.ColorActiveColliderLine = Palette.DARK_MAGENTA;
                        }

                        gamCh.DrawRectangles(g, camOffset, 1, BLEND_MODE.ADD, Perspective);

                        Rectangle rectB = new Rectangle();
                        int charX = camOffset.X + gamCh.IntX;
                        // Screen Y follows Perspective: altitude plus half the Z.
                        int charY = camOffset.Y + (gamCh.IntZ / 2) + gamCh.IntY;
                        rectB.Width = (int)gamCh.GetNum("_ai_extra_h_dist", 0) * 2;
                        rectB.Height = 2;

                        rectB.X = charX;
                        rectB.Y = charY;
                        rectB.X -= rectB.Width / 2;
                        rectB.Y += 2;
                        g.DrawRectangle(rectB, Palette.GREEN);

                        if (Code.HasWeapon(gamCh))
                        {
                            rectB.Width = (int)gamCh.GetNum("_ai_attack_range_with_weapon", 0) * 2;
                        }
                        else
                        {
                            rectB.Width = (int)gamCh.GetNum("_ai_attack_range", 0) * 2;
                        }
                        rectB.Height = 2;

                        rectB.X = charX;
                        rectB.Y = charY;
                        rectB.X -= rectB.Width / 2;
                        rectB.Y += 4;
                        g.DrawRectangle(rectB, Palette.RED);

                        #endregion
                    }
                }
            }
            #endregion

            // The front flash is drawn after everything else, debug boxes included.
            if (this.mFlashAlpha > 0)
            {
                g.AddBlendModeChange(this.mFlashBlendMode);
                g.DrawRectangle(back.FullRect, this.mFlashColor, this.mFlashAlpha);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);
            }

            g.Draw(aSurface);
            aSurface.Renderize();
        }

        /// <summary>
        /// Shows the lines during the first half of each period. With frequency 0.5, mTime 1.2
        /// gives 0.2*2 = 0.4 &lt; 0.5 (shown), while 1.4 gives 0.8 (hidden). The previous blend
        /// mode is restored afterwards.
        /// </summary>
        public void DrawCineticLines(Painter p)
        {
            if (mCineticLinesAlpha > 0 && mTime%mCineticLinesFrequency*2 < mCineticLinesFrequency)
            {
                BLEND_MODE bLast = p.GetLastAddedBlendMode();
                p.AddBlendModeChange(this.mCineticLinesBlendMode);
                p.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("cinetic_lines"), 177, 100, 1, 1, 0, mCineticLinesColor, mCineticLinesAlpha);
                p.AddBlendModeChange(bLast);
            }
        }

        /// <summary>
        /// Draws entities from mTempList for one layer: -1 back, 0 normal, 1 fore. SimpleAnimEffect
        /// entries are matched by DrawLayer. Other non-characters appear only on layer 0, and
        /// characters are sorted into layers by their _draw_on_back and _draw_on_fore flags.
        /// </summary>
        internal void DrawObjects(Painter g, Coord2D cam2d, Coord2D camOffset, bool blinkVisible, int layer, Shader shader = null, Color? color = null, bool drawEffects = true, bool drawCharacters = true)
        {
            Color drawColor = color ?? Palette.WHITE;
			// An explicit shader takes priority over ObjectsForceShader.
			if (shader == null)
			{
				shader = this.ObjectsForceShader;
			}

            // Save original shader
            var prevShader = g.GetLastAddedShaderChange();

            foreach (IDrawableEntity en in this.mTempList)
            {
                // isChar is true when the entity is not a GameCharacter. So drawEffects false
                // skips non-characters, and drawCharacters false skips GameCharacters.
                bool isChar = en as GameCharacter == null;

                if (isChar && !drawEffects) { continue; }

                if (!isChar && !drawCharacters) { continue; }

                // Apply object shader
                if (g.GetLastAddedShaderChange() != shader)
                {
                    g.AddShaderModeChange(shader);
                }

                SimpleAnimEffect sae = en as SimpleAnimEffect;

                if (sae != null) {
                    if (sae.DrawLayer != layer)
                    {
                        continue;
                    }
                }

                GameCharacter gamCh = en as GameCharacter;

                if (sae == null)
                {
                    if (gamCh == null) {
                        if (layer != 0)
                        {
                            continue;
                        }
                    }
                    else {

                        // Linked, blinking-out and invisible characters are skipped on every
                        // layer.
                        if (gamCh.IsLinkedToOther || (!blinkVisible && gamCh.IsAnyFlagEnabled("_deading_blink")) || gamCh.IsAnyFlagEnabled("_not_visible"))
                        {
                            continue;
                        }

                        if (layer == -1)
                        {
                            if (!gamCh.IsAnyFlagEnabled("_draw_on_back"))
                            {
                                continue;
                            }
                        }
                        else if (layer == 1)
                        {
                            if (!gamCh.IsAnyFlagEnabled("_draw_on_fore"))
                            {
                                continue;
                            }
                        }
                        else if (gamCh.IsAnyFlagEnabled("_draw_on_back") || gamCh.IsAnyFlagEnabled("_draw_on_fore"))
                        {
                            continue;
                        }
                    }
                }

                // With water on, the clip line is the water surface's screen Y at the entity's Z.
                // When WaterCover is off, one pass is drawn tinted with WaterCoverTint under
                // ClipCutUp. The normal pass that follows is clipped with ClipCutDown.
                if (this.UseWater && layer >= 0)
                {
                    Coord3D en3d = en.GetVisualWorldPosition();
                    Coord2D zero = Perspective(new Coord3D(0, this.WaterLevel, en3d.Z));
                    int cut = zero.Y;

                    cut += camOffset.Y;

                    if (!this.WaterCover)
                    {
                        g.ClipCutUp(cut);
                        en.Draw(g, camOffset, Vector2D.One, 0f, this.WaterCoverTint, 1.0f, null, Perspective);
                    }

                    g.ClipCutDown(cut);
                }
                else { ApplyBorderCut(g, -camOffset.X, en.GetVisualWorldPosition().Z); }

                en.Draw(g, camOffset, Vector2D.One, 0f, drawColor, 1.0f, null, Perspective);
                g.RestoreFullClipRegion();

                // Characters at or below the water level get the cover painted at the surface
                // point. The submerged depth, Y minus WaterLevel, is passed to the painter.
                if (this.UseWater && gamCh != null)
                {
                    int portion = (int)gamCh.Y;

                    if (this.WaterLevel <= portion)
                    {
                        Coord2D wCameraPosh = Perspective(new Coord3D((int)(gamCh.X + gamCh.DrawOffsetX), this.WaterLevel, (int)gamCh.Z));

                        if (this.CustomWaterCoverPaint != null)
                        {
                            this.CustomWaterCoverPaint(g, wCameraPosh - cam2d, portion - this.WaterLevel);
                        }
                    }
                }
            }

            // Recover original shader
            if (prevShader != null)
			{
                // The previous shader is restored only if one existed; otherwise the last shader
                // set in the loop stays active.
                g.AddShaderModeChange(prevShader);
            }

            g.RestoreFullClipRegion();
        }

        public delegate void DrawWaterCoverFunction(Painter g, Coord2D pos, int submergedDepth);
        public DrawWaterCoverFunction CustomWaterCoverPaint { get; set; }

        /// <summary>
        /// Hook for custom ground effects; returning true means the effect was handled and the
        /// default commands are skipped.
        /// </summary>
        public delegate bool MakeEffectFunction(GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction);
        public MakeEffectFunction ExtraEffectProvider { get; set; }

        /// <summary>
        /// Chooses between underwater, water-surface and default floor effects. With WaterLevel
        /// 100: y 110 (depth 10) is underwater, y 102 is on the surface, and y 90 uses the default.
        /// Water variants place the effect at the water level.
        /// </summary>
        public void MakeEffectAt(GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            if (who != null)
            {
                // Characters drawn on the back layer produce no ground effects.
                if (who.IsAnyFlagEnabled("_draw_on_back"))
                {
                    return;
                }
                else if (!Code.IsPlayerTeam(who) && effectType == GROUND_EFFECT_TYPE.STEP_WALK)
                {
                    effectType = GROUND_EFFECT_TYPE.SOUNDLESS_STEP;
                }
            }

            if (ExtraEffectProvider != null && ExtraEffectProvider(effectType, who, x, y, z, direction))
            {
                return;
            }

            // Without water, depth is -1, which always selects the default effect.
            int depth = UseWater ? y - this.WaterLevel : -1;

            if (depth > 4)
            {
                y = WaterLevel;
                Commands.MakeFloorEffectOnWater(effectType, who, x, y, z, direction);
            }
            else if (depth >= 0)
            {
                y = WaterLevel;
                Commands.MakeFloorEffectOnWaterSurface(effectType, who, x, y, z, direction);
            }
            else
            {
                Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
            }
        }

        public void SendRequest(GameCharacter aSender, object aRequest)
        {
            switch (aRequest.ToString())
            {
                case REQUEST_TRY_PUT_ON_LEFT:
                    // Places the sender just outside the camera edge at the cell's top Z limit and
                    // on the floor found there.
                    int tryPutOnLefX = this.Camera.Left - this.CameraExtraMargin;
                    CollisionMap.OptimizationCell leftCell = mCollisionMap.GetCellAt(tryPutOnLefX);
                    aSender.WarpTo(tryPutOnLefX, leftCell.GetFloorAt(leftCell.TopLimit), leftCell.TopLimit);
                    break;

                case REQUEST_TRY_PUT_ON_RIGHT:
                    int tryPutOnRightX = this.Camera.Right + this.CameraExtraMargin;
                    CollisionMap.OptimizationCell rightCell = mCollisionMap.GetCellAt(tryPutOnRightX);
                    aSender.WarpTo(tryPutOnRightX, rightCell.GetFloorAt(rightCell.TopLimit), rightCell.TopLimit);
                    break;

                case REQUEST_PUT_ON_RANDOM_Z:
                    int x = (int)aSender.X;
                    CollisionMap.OptimizationCell randomZCell = mCollisionMap.GetCellAt(x);
                    // The upper bound excludes any pit strip past FallZ.
                    int z = aSender.Rnd.GetIntBetween(randomZCell.TopLimit, Math.Min(randomZCell.BottomLimit, randomZCell.FallZ));
                    aSender.WarpTo(x, randomZCell.GetFloorAt(z), z);
                    break;

                // Fixed slow motion: 0.125 of time at a 0.25 speed scale, replacing any current
                // slow motion.
                case "slow_motion":
                    this.SetSlowMotion(0.125f, 0.25f);
                    break;

                default:
                    throw new NotImplementedException(aRequest.ToString());
            }
        }

        public bool RequestAnswer(GameCharacter aSender, object aQuestion)
        {
            switch (aQuestion.ToString())
            {
                case "out_of_bounds":
                    // Uses half the margin. With the default of 48, a sender counts as out of
                    // bounds once more than 24 past either camera edge.
                    return aSender.X < this.Camera.Left - this.CameraExtraMargin/2 || aSender.X > this.Camera.Right + this.CameraExtraMargin/2;

                case "out_of_left_camera":
                    return aSender.X < this.Camera.Left;

                case "out_of_right_camera":
                    return aSender.X > this.Camera.Right;
            }

            // Unknown questions answer false.
            return false;
        }

        /// <summary>
        /// No information is provided; every argument yields null.
        /// </summary>
        public Object RequestInfo(GameCharacter aSender, Object aArgument)
        {
            return null;
        }
        #endregion
        
        /// <summary>
        /// Screen Y is altitude plus half the Z, truncated toward zero. (10, 100, 30) maps to (10,
        /// 115), and a Z of -3 adds -1.
        /// </summary>
        public static Coord2D Perspective(Coord3D aPos)
        {
            return new Coord2D(aPos.X, aPos.Y + (int)(aPos.Z * 0.5f));
        }

        /// <summary>
        /// Returns the origin, for draws whose painter has already been positioned at the projected
        /// point.
        /// </summary>
        public static Coord2D PerspectiveZero(Coord3D aPos)
        {
            return Coord2D.Zero;
        }

        /// <summary>
        /// Ascending Z, so nearer entities draw later and on top. A _back_depth character is
        /// treated as DepthMidSize-1 further back. Ties go to Depth, where a smaller value draws
        /// later, and then to UnderDepth the same way. List.Sort is not stable, so fully tied
        /// entities may swap order between frames.
        /// </summary>
        private static int DepthComparison(IDrawableEntity a, IDrawableEntity b)
        {
            Coord3D aV = a.GetVisualWorldPosition();
            Coord3D bV = b.GetVisualWorldPosition();

            int depthA = aV.Z;
            int depthB = bV.Z;


            GameCharacter gcA = a as GameCharacter;

            if (gcA != null && gcA.IsTempFlagEnabled("_back_depth"))
            {
                depthA -= gcA.DepthMidSize - 1;
            }

            GameCharacter gcB = b as GameCharacter;

            if (gcB != null && gcB.IsTempFlagEnabled("_back_depth"))
            {
                depthB -= gcB.DepthMidSize - 1;
            }

            if (depthA != depthB)
            {
                if (depthA > depthB)
                {
                    return 1;
                }
                return -1;
            }
            else if (a.Depth != b.Depth)
            {
                if (a.Depth < b.Depth)
                {
                    return 1;
                }
                return -1;
            }
            else if(a.UnderDepth != b.UnderDepth)
            {
                if(a.UnderDepth < b.UnderDepth)
                {
                    return 1;
                }
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Only X is bounded by the camera (its X and Width); the other axes use the int extremes.
        /// </summary>
        public Cuboid GetAvailableArea()
        {
            return new Cuboid(new Coord3D(this.Camera.X, int.MinValue, int.MinValue), new Coord3D(this.Camera.Width, int.MaxValue, int.MaxValue));
        }

        /// <summary>
        /// Returns the live rail, so edits made through it change the rail this field holds.
        /// </summary>
        public CameraRail GetCameraRail()
        {
            return this.mCameraRail;
        }

        #region CollisionMap
        /// <summary>
        /// Obtiene la celta más interna al X pasado por parámetro
        /// </summary>
        /// <param name="aX"></param>
        /// <returns></returns>
        public CollisionMap.OptimizationCell GetCellAt(int aX)
        {
            return this.mCollisionMap.GetCellAt(aX);
        }

        /// <summary>
        /// Both helpers go through GetCellAt, so side clamps and array bounds apply to aX.
        /// </summary>
        public int GetCenterZ(int aX)
        {
            return this.mCollisionMap.GetCellAt(aX).GetCenterZ();
        }

        public int GetValidZFromCenter(int aX, int aZ)
        {
            return this.mCollisionMap.GetCellAt(aX).GetValidZFromCenter(aZ);
        }

        /// <summary>
        /// Temporary platforms only raise the floor (a smaller Y). Example: a map floor of 120 with
        /// another id's platform at 100 over x,z gives 100. The entry owned by id is ignored.
        /// </summary>
        public int GetFloorAt(uint id, int x, int z, bool aIgnoreTempPlatforms = false)
        {
            int tempFloorHeight = this.mCollisionMap.GetFloorAt(x, z);

            if (aIgnoreTempPlatforms) { return tempFloorHeight; }

            foreach (KeyValuePair<uint, TempPlatformEntry> pair in this.mTempPlatforms)
            {
                if (pair.Key == id){ continue; }

                TempPlatformEntry plat = pair.Value;

                if (plat.Y < tempFloorHeight && plat.CollidesWith(x, z))
                {
                    tempFloorHeight = plat.Y;
                }
            }

            return tempFloorHeight;
        }

        /// <summary>
        /// The second argument is forwarded as Z. This overload ignores temporary platforms and
        /// uses id 0.
        /// </summary>
        public int GetFloorAt(int x, int y)
        {
            return GetFloorAt(0, x, y, true);
        }

        /// <summary>
        /// Same platform rule as GetFloorAt, but it reuses a cell the caller already fetched, so
        /// only the Z test repeats.
        /// </summary>
        public int GetFloorAtCell(uint id, CollisionMap.OptimizationCell cell, int x, int z, bool aIgnoreTempPlatforms)
        {
            int tempFloorHeight = cell.GetFloorAt(z);

            if (aIgnoreTempPlatforms) { return tempFloorHeight; }

            foreach (KeyValuePair<uint, TempPlatformEntry> pair in this.mTempPlatforms)
            {
                if (pair.Key == id) { continue; }

                TempPlatformEntry plat = pair.Value;

                if (plat.Y < tempFloorHeight && plat.CollidesWith(x, z))
                {
                    tempFloorHeight = plat.Y;
                }
            }

            return tempFloorHeight;
        }

        /// <summary>
        /// Temporary platforms are ignored by default, unlike GetFloorAt; pass false to include
        /// those not owned by id.
        /// </summary>
        public int GetFloorAtWithoutWalls(int x, int z, bool aIgnoreTempPlatforms = true, uint id = 0)
        {
            int tempFloorHeight = this.mCollisionMap.GetFloorAtWithoutWalls(x, z);

            if (aIgnoreTempPlatforms) { return tempFloorHeight; }

            foreach (KeyValuePair<uint, TempPlatformEntry> pair in this.mTempPlatforms)
            {
                if (pair.Key == id) { continue; }

                TempPlatformEntry plat = pair.Value;

                if (plat.Y < tempFloorHeight && plat.CollidesWith(x, z))
                {
                    tempFloorHeight = plat.Y;
                }
            }

            return tempFloorHeight;
        }

        /// <summary>
        /// Baja todo el suelo en una cantidad de coordenadas Y especificado en el parámetro 'aAmount'
        /// </summary>
        /// <param name="aAmount">Cantidad de unidades a bajar el suelo</param>
        public void DownFloor(int aAmount)
        {
            // The offset accumulates inside the map until Start resets it.
            this.mCollisionMap.DownFloor(aAmount);
        }
        #endregion
        
        /// <summary>
        /// Update counts this down; background and water animation stay frozen until it reaches 0.
        /// </summary>
        public void SetPauseTime(float aTime)
        {
            this.PauseTime = aTime;
        }

        /// <summary>
        /// A low-priority request never replaces slow motion that is still running; all other
        /// requests override it.
        /// </summary>
        public void SetSlowMotion(float aTime, float aSlowValue, bool aLowPriority = false)
        {
            if (aLowPriority && this.SlowTime > 0) { return; }
            this.SlowTime = aTime;
            this.SpeedScale = aSlowValue;
        }

        /// <summary>
        /// These three setters replace any effect in progress; Update fades them and Draw or
        /// DrawCineticLines paints them.
        /// </summary>
        internal void MakeFlash(Color color, BLEND_MODE bm, float alpha, float fadeVel)
        {
            this.mFlashColor = color;
            this.mFlashBlendMode = bm;
            this.mFlashAlpha = alpha;
            this.mFlashFadeVel = fadeVel;
        }

        internal void MakeBackFlash(Color color, BLEND_MODE bm, float alpha, float fadeVel)
        {
            this.mBackFlashColor = color;
            this.mBackFlashBlendMode = bm;
            this.mBackFlashAlpha = alpha;
            this.mBackFlashFadeVel = fadeVel;
        }

        internal void MakeCineticLines(Color color, BLEND_MODE bm, float alpha, float fadeVel, float frequency)
        {
            this.mCineticLinesColor = color;
            this.mCineticLinesBlendMode = bm;
            this.mCineticLinesAlpha = alpha;
            this.mCineticLinesFadeVel = fadeVel;
            this.mCineticLinesFrequency = frequency;
        }

        /// <summary>
        /// Strict test with 16 units of slack past each camera edge.
        /// </summary>
        internal bool IsInsideScreenArea(GameCharacter en)
        {
            return en.X > this.Camera.Left - 16 && en.X < this.Camera.Right + 16;
        }

        /// <summary>
        /// Replaces any platform already registered under the same id.
        /// </summary>
        internal void PutIdPlatform(uint excludedId, int x, int y, int z, int sizeX, int sizeY)
        {
            this.mTempPlatforms[excludedId] = new TempPlatformEntry
            {
                X = x,
                Y = y,
                Z = z,
                SizeX = sizeX,
                SizeY = sizeY
            };
        }

        internal void TryClearTempPlatform(uint id)
        {
            if(this.mTempPlatforms.ContainsKey(id))
            {
                this.mTempPlatforms.Remove(id);
            }
        }

        /// <summary>
        /// Per-stage reset of temporary platforms, pause and layer offsets; collision offsets and
        /// clamps are reset by Start instead.
        /// </summary>
        internal void Initialize()
        {
            this.mTempPlatforms.Clear();
            this.PauseTime = 0;

            this.ResetLayerOffsets();
        }

        /// <summary>
        /// Try to destroy obstacles with the contact with the objects. Returns if any obstacles were destroyed.
        /// </summary>
        internal bool TryDestroyContactObstacles(GameCharacter o)
        {
            // Breaks every breakable whose platform o overlaps on X/Z while standing above o's
            // altitude, and reports whether at least one broke.
            bool somethingWasDestroyed = false;

            foreach (KeyValuePair<uint, TempPlatformEntry> p in this.mTempPlatforms)
            {
                TempPlatformEntry entry = p.Value;

                if(entry.CollidesWith((int)o.X, (int)o.Z) && entry.Y < o.Y)
                {
                    // The platform key is the owning character's id, which is how the breakable
                    // object is found.
                    GameCharacter bre = o.CurrentManager.GetGameCharacterById(p.Key) as GameCharacter;

                    if(bre != null && bre.IsPropertyEquals("_type", "breakable"))
                    {
                        HitDef setupObstacleHit = HitDef.DEFAULT;
                        setupObstacleHit.ForceDirection = ForcedDirection.BY_POSITION;
                        // The hit is placed at the platform's X and 8 below its top, with
                        // direction set by position.
                        BeatEmUpGame.Scripts.CharacterMethods.BreakableBreak(o, bre, setupObstacleHit, new Rectangle(entry.X, entry.Y + 8, 0, 0));
                        // o inherits the hit's pause time.
                        o.PauseTime = setupObstacleHit.PauseTime;
                        somethingWasDestroyed = true;
                    }
                }
            }

            return somethingWasDestroyed;
        }

        /// <summary>
        /// A dir of 0 turns the cut off; a positive dir clips the right side and a negative dir
        /// clips the left.
        /// </summary>
        internal void SetBorderCut(int x, int z, int dir = 1)
        {
            this.mBorderCutX = x;
            this.mBorderCutZ = z;
            this.mBorderCutDir = dir;
        }

        /// <summary>
        /// The cut's screen X is the world X minus aCameraX. Example: a cut at 500 with the camera
        /// at 400 clips at 100.
        /// </summary>
        private void ApplyBorderCut(Painter painter, int aCameraX, int aOwnerZ)
        {
            if(this.mBorderCutDir == 0) { return; }
            // Entities nearer than the cut's Z are drawn unclipped.
            if(aOwnerZ > this.mBorderCutZ)
            {
                painter.RestoreFullClipRegion();
                return;
            }

            if(this.mBorderCutDir > 0)
            {
                painter.ClipCutRight(this.mBorderCutX - aCameraX);
            }
            else
            {
                painter.ClipCutLeft(this.mBorderCutX - aCameraX);
            }
        }

        /// <summary>
        /// Restores defaults for a new stage: no floor drop, no side clamps, no abyss, no forced
        /// shader, and object drawing on.
        /// </summary>
        internal void Start()
        {
            this.mCollisionMap.ResetFloorDown();
            this.ObjectsForceShader = null;
            this.EnabledObjectDraw = true;
            this.mCollisionMap.ResetClampSides();
            this.mCollisionMap.AbyssAltitude = FALL_BOTTOM_VALUE;
        }
    }
}
