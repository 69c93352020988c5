/*
 * Holds a stage's layout and converts it to and from XML. Each nested type writes itself with
 * CreateXmlElement and reads itself with ApplyXmlElement. CreateXML and LoadFromXml walk the same
 * shape: root attributes, three start spots, three end spots, custom spots, then sectors holding
 * waves holding entries. Reading goes through GetString, GetInt and GetFloat, so a missing or
 * unreadable attribute becomes an empty string or 0 instead of an error. GetInfo summarises a
 * loaded stage by looking up each entry's type in StageEntriesDefinitions and its character
 * descriptor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using DorteRia;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using BeatEmUpGame.Scripts;

namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Layout of a stage: walls, start/end/custom spots and the sectors with their waves of entries.
    /// </summary>
    public class StageData
    {
        #region Nested Types
        /// <summary>
        /// A start or end point on the floor plane; the stage holds three of each, picked by index
        /// 0 to 2.
        /// </summary>
        public class SceneSpot
        {
            public int X { get; set; }
            public int Z { get; set; }
            public string Mode { get; set; }

            public SceneSpot()
            {
                Mode = "";
            }

            internal XmlElement CreateXmlElement(XmlDocument aXml, string aName, int aIndex)
            {
                XmlElement lElement = aXml.CreateElement(aName);
                // The index is written so LoadFromXml can put each element back into the same
                // slot, whatever order the elements come in.
                lElement.SetAttribute("i", aIndex.ToString());
                lElement.SetAttribute("x", X.ToString());
                lElement.SetAttribute("z", Z.ToString());
                lElement.SetAttribute("mode", Mode);
                return lElement;
            }

            internal void ApplyXmlElement(XmlElement aElement)
            {
                X = GetInt(aElement, "x");
                Z = GetInt(aElement, "z");
                Mode = GetString(aElement, "mode");
            }
        }

        /// <summary>
        /// An extra point with an id and a height, saved in the order of the CustomSpots list.
        /// </summary>
        public class CustomSpot
        {
            public int Id { get; set; }
            public int X { get; set; }
            public int Z { get; set; }
            public int Altitude { get; set; }

            internal XmlElement CreateXmlElement(XmlDocument aXml)
            {
                XmlElement lElement = aXml.CreateElement("CustomSpot");
                lElement.SetAttribute("id", Id.ToString());
                lElement.SetAttribute("x", X.ToString());
                lElement.SetAttribute("z", Z.ToString());
                lElement.SetAttribute("altitude", Altitude.ToString());
                return lElement;
            }

            internal void ApplyXmlElement(XmlElement aElement)
            {
                Id = GetInt(aElement, "id");
                X = GetInt(aElement, "x");
                Z = GetInt(aElement, "z");
                Altitude = GetInt(aElement, "altitude");
            }
        }

        /// <summary>
        /// A stretch of the stage with its waves in order; the Waves list is created once and is
        /// only cleared on reload, never replaced.
        /// </summary>
        public class Sector
        {
            /// <summary>
            /// Camera center at which the sector starts.
            /// </summary>
            public int Position { get; set; }
            public int TrimLeft { get; set; }
            public int TrimRight { get; set; }
            public List<Wave> Waves { get; private set; }

            public Sector()
            {
                Waves = new List<Wave>();
            }

            /// <summary>
            /// Comparison for List.Sort that orders sectors by ascending Position.
            /// </summary>
            public static int SortFunction(Sector a, Sector b)
            {
                return a.Position.CompareTo(b.Position);
            }

            internal XmlElement CreateXmlElement(XmlDocument aXml)
            {
                XmlElement lElement = aXml.CreateElement("Sector");
                lElement.SetAttribute("position", Position.ToString());
                lElement.SetAttribute("trim_left", TrimLeft.ToString());
                lElement.SetAttribute("trim_right", TrimRight.ToString());
                foreach (Wave lWave in Waves)
                {
                    lElement.AppendChild(lWave.CreateXmlElement(aXml));
                }
                return lElement;
            }

            internal void ApplyXmlElement(XmlElement aElement)
            {
                Position = GetInt(aElement, "position");
                TrimLeft = GetInt(aElement, "trim_left");
                TrimRight = GetInt(aElement, "trim_right");
                // Clears existing waves so applying an element to a sector that already holds
                // waves does not add to them.
                Waves.Clear();
                foreach (XmlElement lWaveNode in aElement.SelectNodes("Wave"))
                {
                    Wave lWave = new Wave();
                    lWave.ApplyXmlElement(lWaveNode);
                    Waves.Add(lWave);
                }
            }
        }

        /// <summary>
        /// A group of entries with limits on how many may be active; the constructor sets
        /// MaxActiveEntries to 1, but a loaded wave without max_active reads 0.
        /// </summary>
        public class Wave
        {
            public List<ObjectEntry> ObjectEntries { get; private set; }
            public int MaxActiveEntries { get; set; }
            public int MinActiveRequerimentToClear { get; set; }
            public int ActiveEntriesDecrementOnEasy { get; set; }
            public int ActiveEntriesIncrementOnHard { get; set; }
            public int ActiveEntriesIncrementByPlayer { get; set; }

            public Wave()
            {
                ObjectEntries = new List<ObjectEntry>();
                MaxActiveEntries = 1;
            }

            /// <summary>
            /// How many entries of this wave may be active at once for a player amount and a difficulty value (0 easy, 0.5 normal, 1 hard).
            /// </summary>
            public int GetFinalActiveEnemies(int aPlayerAmount, float aDifficultyValue = 0.5f)
            {
                // Example: MaxActiveEntries 3, ActiveEntriesIncrementByPlayer 1 and 3 players give
                // 3 + 1 * 2 = 5; at difficulty 0.2 with ActiveEntriesDecrementOnEasy 2 that drops
                // to 3, and at exactly 0.5 it stays 5. A player amount of 0 or 1 adds nothing.
                int lMax = MaxActiveEntries + ActiveEntriesIncrementByPlayer * Math.Max(0, aPlayerAmount - 1);
                if (aDifficultyValue < 0.5f)
                {
                    lMax -= ActiveEntriesDecrementOnEasy;
                }
                else if (aDifficultyValue > 0.5f)
                {
                    lMax += ActiveEntriesIncrementOnHard;
                }
                // The result is never below 1, even when the easy decrement exceeds the base.
                return Math.Max(1, lMax);
            }

            internal XmlElement CreateXmlElement(XmlDocument aXml)
            {
                XmlElement lElement = aXml.CreateElement("Wave");
                lElement.SetAttribute("max_active", MaxActiveEntries.ToString());
                lElement.SetAttribute("min_active_to_clear", MinActiveRequerimentToClear.ToString());
                lElement.SetAttribute("easy_decrement", ActiveEntriesDecrementOnEasy.ToString());
                lElement.SetAttribute("hard_increment", ActiveEntriesIncrementOnHard.ToString());
                lElement.SetAttribute("player_increment", ActiveEntriesIncrementByPlayer.ToString());
                foreach (ObjectEntry lEntry in ObjectEntries)
                {
                    lElement.AppendChild(lEntry.CreateXmlElement(aXml));
                }
                return lElement;
            }

            internal void ApplyXmlElement(XmlElement aElement)
            {
                MaxActiveEntries = GetInt(aElement, "max_active");
                MinActiveRequerimentToClear = GetInt(aElement, "min_active_to_clear");
                ActiveEntriesDecrementOnEasy = GetInt(aElement, "easy_decrement");
                ActiveEntriesIncrementOnHard = GetInt(aElement, "hard_increment");
                ActiveEntriesIncrementByPlayer = GetInt(aElement, "player_increment");
                // Cleared first for the same reason as a sector's waves; entries come back in
                // document order.
                ObjectEntries.Clear();
                foreach (XmlElement lEntryNode in aElement.SelectNodes("Entry"))
                {
                    ObjectEntry lEntry = new ObjectEntry();
                    lEntry.ApplyXmlElement(lEntryNode);
                    ObjectEntries.Add(lEntry);
                }
            }
        }

        /// <summary>
        /// One spawn or event placed in a wave, with each property saved as an attribute of an
        /// Entry element; a new property must be added to CopyValues, CreateXmlElement and
        /// ApplyXmlElement alike to survive copies and saves.
        /// </summary>
        public class ObjectEntry
        {
            /// <summary>
            /// Key of a StageEntriesDefinitions type.
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// Name of a CutsceneMethods.CUTSCENE_TYPE.
            /// </summary>
            public string Category { get; set; }
            public string StartMode { get; set; }
            /// <summary>
            /// Effect names (as Code.Effects.MakeEffectsByName reads them) of the effect categories.
            /// </summary>
            public string EffectType { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Z { get; set; }
            public bool Flip { get; set; }
            public string DropItem { get; set; }
            public int PlayerRequeriment { get; set; }
            public int WaitFrames { get; set; }
            public int EventIndex { get; set; }
            public int WarpDestination { get; set; }
            public int WarpSizeX { get; set; }
            public int WarpSizeZ { get; set; }
            public float InitialVelX { get; set; }
            public float InitialVelY { get; set; }
            public float InitialVelZ { get; set; }

            public ObjectEntry()
            {
                Type = "";
                // DEFAULT is the only category GetInfo counts.
                Category = "DEFAULT";
                StartMode = "";
                EffectType = "";
                DropItem = "";
                // The player requirement and warp sizes start at 1 here; loading an element
                // without those attributes sets them to 0 instead.
                PlayerRequeriment = 1;
                WarpSizeX = 1;
                WarpSizeZ = 1;
            }

            /// <summary>
            /// Copies all eighteen properties; each is a string or a value type, so the two entries
            /// share nothing that can change under each other.
            /// </summary>
            public void CopyValues(ObjectEntry aOther)
            {
                Type = aOther.Type;
                Category = aOther.Category;
                StartMode = aOther.StartMode;
                EffectType = aOther.EffectType;
                X = aOther.X;
                Y = aOther.Y;
                Z = aOther.Z;
                Flip = aOther.Flip;
                DropItem = aOther.DropItem;
                PlayerRequeriment = aOther.PlayerRequeriment;
                WaitFrames = aOther.WaitFrames;
                EventIndex = aOther.EventIndex;
                WarpDestination = aOther.WarpDestination;
                WarpSizeX = aOther.WarpSizeX;
                WarpSizeZ = aOther.WarpSizeZ;
                InitialVelX = aOther.InitialVelX;
                InitialVelY = aOther.InitialVelY;
                InitialVelZ = aOther.InitialVelZ;
            }

            internal XmlElement CreateXmlElement(XmlDocument aXml)
            {
                XmlElement lElement = aXml.CreateElement("Entry");
                lElement.SetAttribute("type", Type);
                lElement.SetAttribute("category", Category);
                lElement.SetAttribute("start_mode", StartMode);
                lElement.SetAttribute("effect_type", EffectType);
                lElement.SetAttribute("x", X.ToString());
                lElement.SetAttribute("y", Y.ToString());
                lElement.SetAttribute("z", Z.ToString());
                // bool.ToString writes True or False, which ApplyXmlElement compares against
                // bool.TrueString.
                lElement.SetAttribute("flip", Flip.ToString());
                lElement.SetAttribute("drop_item", DropItem);
                lElement.SetAttribute("player_req", PlayerRequeriment.ToString());
                lElement.SetAttribute("wait_frames", WaitFrames.ToString());
                lElement.SetAttribute("event_index", EventIndex.ToString());
                lElement.SetAttribute("warp_destination", WarpDestination.ToString());
                lElement.SetAttribute("warp_size_x", WarpSizeX.ToString());
                lElement.SetAttribute("warp_size_z", WarpSizeZ.ToString());
                // Floats use the invariant culture, which is also what GetFloat parses with, so
                // the decimal separator reads back the same.
                lElement.SetAttribute("vel_x", InitialVelX.ToString(CultureInfo.InvariantCulture));
                lElement.SetAttribute("vel_y", InitialVelY.ToString(CultureInfo.InvariantCulture));
                lElement.SetAttribute("vel_z", InitialVelZ.ToString(CultureInfo.InvariantCulture));
                return lElement;
            }

            internal void ApplyXmlElement(XmlElement aElement)
            {
                Type = GetString(aElement, "type");
                Category = GetString(aElement, "category");
                StartMode = GetString(aElement, "start_mode");
                EffectType = GetString(aElement, "effect_type");
                X = GetInt(aElement, "x");
                Y = GetInt(aElement, "y");
                Z = GetInt(aElement, "z");
                // Only the exact text True turns Flip on; a missing or any other value leaves it
                // false.
                Flip = GetString(aElement, "flip") == bool.TrueString;
                DropItem = GetString(aElement, "drop_item");
                PlayerRequeriment = GetInt(aElement, "player_req");
                WaitFrames = GetInt(aElement, "wait_frames");
                EventIndex = GetInt(aElement, "event_index");
                WarpDestination = GetInt(aElement, "warp_destination");
                WarpSizeX = GetInt(aElement, "warp_size_x");
                WarpSizeZ = GetInt(aElement, "warp_size_z");
                InitialVelX = GetFloat(aElement, "vel_x");
                InitialVelY = GetFloat(aElement, "vel_y");
                InitialVelZ = GetFloat(aElement, "vel_z");
            }
        }

        /// <summary>
        /// A kind of spawnable entry, as StageEntriesDefinitions defines it.
        /// </summary>
        public class ObjectType
        {
            /// <summary>
            /// ENEMY has the same value as CHARACTER, so both names compare equal and a switch case
            /// on CHARACTER also handles enemies.
            /// </summary>
            public enum GROUP_TYPE { CHARACTER, BREAKABLE_OBJECT, ITEM, EFFECT, ENEMY = CHARACTER }

            public string CharacterType;
            public string[] Palettes;
            public string[] DisplayNames;
            public string VoicePack;
            public string EditorImage;
            public GROUP_TYPE Group;
            public int Life;
            public int LifeDecrementAtEasy;
            public int LifeIncrementAtHard;
            public float WalkVelScale;
            public float WalkVelAccelTime;
            public float WalkDistanceToEase;
            public float WalkVelOscilationMin;
            public float WalkVelOscilationMax;
            public float WalkVelOscilationFrequency;
            public float ParryProbability;
            public float ParryProbabilityAir;
            public bool EnableParryStand;
            public bool EnableParryAir;
            public float ThrowProbability;
            public float GrabEscapeTime;
            public bool UseForceGrabEscapeTime;
            public bool HardToPunish;
            public bool SafeRise;
            public bool AirRecovery;
            public string AI;
            /// <summary>
            /// String-keyed behavior code; GetCopy gives a copy its own dictionary while both still
            /// hold the same delegates.
            /// </summary>
            public Dictionary<string, ActionCode<GameCharacter>.code> AIBehaviors = new Dictionary<string, ActionCode<GameCharacter>.code>();
            public float AIFrequency;
            public float AIFrequencyVariation;
            public bool ArmorMode;
            public bool UnbreakableBody;
            public float AttackPowerScale;
            public string ForcedFirstState;

            public ObjectType()
            {
                // All defaults come from ResetValues, so a new type and a reset type start
                // identical.
                ResetValues();
            }

            public void ResetValues()
            {
                CharacterType = "";
                // Fresh arrays and a fresh dictionary are made on each reset, so resetting never
                // empties collections that a copy still uses.
                Palettes = new string[] { };
                DisplayNames = new string[] { };
                VoicePack = "";
                EditorImage = null;
                Group = GROUP_TYPE.CHARACTER;
                Life = 0;
                LifeDecrementAtEasy = 0;
                LifeIncrementAtHard = 0;
                WalkVelScale = 1;
                WalkVelAccelTime = 0;
                WalkDistanceToEase = 0;
                WalkVelOscilationMin = 1;
                WalkVelOscilationMax = 1;
                WalkVelOscilationFrequency = 0;
                ParryProbability = 0;
                ParryProbabilityAir = 0;
                EnableParryStand = false;
                EnableParryAir = false;
                ThrowProbability = 0;
                GrabEscapeTime = 0;
                UseForceGrabEscapeTime = false;
                HardToPunish = false;
                SafeRise = false;
                AirRecovery = false;
                AI = null;
                AIBehaviors = new Dictionary<string, ActionCode<GameCharacter>.code>();
                AIFrequency = -1;
                AIFrequencyVariation = 0;
                ArmorMode = false;
                UnbreakableBody = false;
                AttackPowerScale = 1;
                ForcedFirstState = null;
            }

            public ObjectType GetCopy()
            {
                // MemberwiseClone copies every field shallowly; the two arrays and the dictionary
                // are then replaced with their own copies, so edits to the copy's collections
                // leave this type unchanged. Palettes must not be null here, while a null
                // DisplayNames stays null.
                ObjectType lCopy = (ObjectType)MemberwiseClone();
                lCopy.Palettes = (string[])Palettes.Clone();
                lCopy.DisplayNames = DisplayNames == null ? null : (string[])DisplayNames.Clone();
                lCopy.AIBehaviors = new Dictionary<string, ActionCode<GameCharacter>.code>(AIBehaviors);
                return lCopy;
            }

            /// <summary>
            /// Entries defined without a name show their character type.
            /// </summary>
            public void FixName()
            {
                // Both null and an empty array count as unnamed; a non-empty array is kept as it
                // is.
                if (DisplayNames == null || DisplayNames.Length == 0)
                {
                    DisplayNames = new string[] { CharacterType };
                }
            }
        }
        #endregion

        #region Fields
        public int LeftWall;
        public int RightWall;
        public bool ReverseDirection;

        /// <summary>
        /// The six spots are reached by index through GetStartSpot and GetEndSpot; Reset replaces
        /// them with new objects, so references taken before a reset or load no longer belong to
        /// the stage.
        /// </summary>
        public SceneSpot StartSpot1 { get; private set; }
        public SceneSpot StartSpot2 { get; private set; }
        public SceneSpot StartSpot3 { get; private set; }
        public SceneSpot EndSpot1 { get; private set; }
        public SceneSpot EndSpot2 { get; private set; }
        public SceneSpot EndSpot3 { get; private set; }

        /// <summary>
        /// Both lists keep the same instances for the life of the stage; Reset and LoadFromXml
        /// empty and refill them in place.
        /// </summary>
        public List<Sector> Sectors { get; private set; }
        public List<CustomSpot> CustomSpots { get; private set; }
        #endregion

        #region Constructor
        public StageData()
        {
            Sectors = new List<Sector>();
            CustomSpots = new List<CustomSpot>();
            Reset();
        }
        #endregion

        #region Public Methods
        public SceneSpot GetStartSpot(int aIndex)
        {
            switch (aIndex)
            {
                case 0: return StartSpot1;
                case 1: return StartSpot2;
                case 2: return StartSpot3;
            }
            // Only indices 0 to 2 exist; any other value, including a bad i attribute in a loaded
            // document, throws.
            throw new ArgumentOutOfRangeException("aIndex");
        }

        public SceneSpot GetEndSpot(int aIndex)
        {
            switch (aIndex)
            {
                case 0: return EndSpot1;
                case 1: return EndSpot2;
                case 2: return EndSpot3;
            }
            throw new ArgumentOutOfRangeException("aIndex");
        }

        /// <summary>
        /// Clears everything back to an empty stage.
        /// </summary>
        public void Reset()
        {
            LeftWall = 0;
            RightWall = 0;
            ReverseDirection = false;
            StartSpot1 = new SceneSpot();
            StartSpot2 = new SceneSpot();
            StartSpot3 = new SceneSpot();
            EndSpot1 = new SceneSpot();
            EndSpot2 = new SceneSpot();
            EndSpot3 = new SceneSpot();
            Sectors.Clear();
            CustomSpots.Clear();
        }

        /// <summary>
        /// Builds a new document with a single StageData root; LoadFromXml finds each group of
        /// elements by name, so the order written here is not required for reading back.
        /// </summary>
        public XmlDocument CreateXML()
        {
            XmlDocument lXml = new XmlDocument();
            XmlElement lRoot = lXml.CreateElement("StageData");
            lRoot.SetAttribute("left_wall", LeftWall.ToString());
            lRoot.SetAttribute("right_wall", RightWall.ToString());
            lRoot.SetAttribute("reverse_direction", ReverseDirection.ToString());
            for (int i = 0; i < 3; i++)
            {
                lRoot.AppendChild(GetStartSpot(i).CreateXmlElement(lXml, "StartSpot", i));
            }
            for (int i = 0; i < 3; i++)
            {
                lRoot.AppendChild(GetEndSpot(i).CreateXmlElement(lXml, "EndSpot", i));
            }
            foreach (CustomSpot lSpot in CustomSpots)
            {
                lRoot.AppendChild(lSpot.CreateXmlElement(lXml));
            }
            foreach (Sector lSector in Sectors)
            {
                lRoot.AppendChild(lSector.CreateXmlElement(lXml));
            }
            lXml.AppendChild(lRoot);
            return lXml;
        }

        public void LoadFromXml(XmlDocument aXml)
        {
            // Resetting first means nothing from a previous stage survives, and spots absent from
            // the document stay empty.
            Reset();
            // The root must be an element named StageData; otherwise lRoot is null and the
            // attribute reads after it throw.
            XmlElement lRoot = (XmlElement)aXml.SelectSingleNode("StageData");
            LeftWall = GetInt(lRoot, "left_wall");
            RightWall = GetInt(lRoot, "right_wall");
            ReverseDirection = GetString(lRoot, "reverse_direction") == bool.TrueString;
            foreach (XmlElement lNode in lRoot.SelectNodes("StartSpot"))
            {
                // A StartSpot without an i attribute reads 0 and lands in the first slot; a later
                // element with the same index overwrites an earlier one.
                GetStartSpot(GetInt(lNode, "i")).ApplyXmlElement(lNode);
            }
            foreach (XmlElement lNode in lRoot.SelectNodes("EndSpot"))
            {
                GetEndSpot(GetInt(lNode, "i")).ApplyXmlElement(lNode);
            }
            foreach (XmlElement lNode in lRoot.SelectNodes("CustomSpot"))
            {
                CustomSpot lSpot = new CustomSpot();
                lSpot.ApplyXmlElement(lNode);
                CustomSpots.Add(lSpot);
            }
            // Sectors are added in document order and are not sorted here; Sector.SortFunction can
            // order them by position.
            foreach (XmlElement lNode in lRoot.SelectNodes("Sector"))
            {
                Sector lSector = new Sector();
                lSector.ApplyXmlElement(lNode);
                Sectors.Add(lSector);
            }
        }

        /// <summary>
        /// Counts what the stage holds for an amount of players: enemies, the most enemies of a wave at once, their total life, breakables and recovery items.
        /// </summary>
        public void GetInfo(int aPlayerAmount, out int aEnemyCount, out int aMaxEnemiesAtSameTime, out int aEnemiesTotalLife, out int aBreakableCount, out int aRecoveryItemsTotal)
        {
            aEnemyCount = 0;
            aMaxEnemiesAtSameTime = 0;
            aEnemiesTotalLife = 0;
            aBreakableCount = 0;
            aRecoveryItemsTotal = 0;
            // A player amount below 1 is treated as one player.
            int lPlayers = Math.Max(1, aPlayerAmount);

            foreach (Sector lSector in Sectors)
            {
                foreach (Wave lWave in lSector.Waves)
                {
                    int lWaveEnemies = 0;
                    foreach (ObjectEntry lEntry in lWave.ObjectEntries)
                    {
                        // Only DEFAULT-category entries that the player count enables are counted;
                        // an entry with PlayerRequeriment 2 is skipped for one player.
                        if (lEntry.Category != "DEFAULT" || lEntry.PlayerRequeriment > lPlayers)
                        {
                            continue;
                        }
                        // EFFECT entries, and any group not listed in the switch, add nothing to
                        // the counts below.
                        ObjectType lType = StageEntriesDefinitions.Inst.Get(lEntry.Type);
                        switch (lType.Group)
                        {
                            case ObjectType.GROUP_TYPE.CHARACTER:
                                aEnemyCount++;
                                lWaveEnemies++;
                                aEnemiesTotalLife += lType.Life;
                                break;
                            case ObjectType.GROUP_TYPE.BREAKABLE_OBJECT:
                                aBreakableCount++;
                                break;
                            case ObjectType.GROUP_TYPE.ITEM:
                                if (IsRecoveryItem(lType))
                                {
                                    aRecoveryItemsTotal++;
                                }
                                break;
                        }
                        // A dropped item is counted apart from the entry's own group, so an enemy
                        // carrying food adds one enemy and one recovery item.
                        if (lEntry.DropItem != "" && IsRecoveryItem(StageEntriesDefinitions.Inst.Get(lEntry.DropItem)))
                        {
                            aRecoveryItemsTotal++;
                        }
                    }
                    // Enemies at once are the smaller of the wave's counted enemies and its cap at
                    // normal difficulty: 6 enemies with a cap of 4 give 4, 2 enemies with a cap of
                    // 4 give 2, and the largest such value over all waves is kept.
                    aMaxEnemiesAtSameTime = Math.Max(aMaxEnemiesAtSameTime, Math.Min(lWaveEnemies, lWave.GetFinalActiveEnemies(lPlayers)));
                }
            }
        }
        #endregion

        #region Private Methods
        private static bool IsRecoveryItem(ObjectType aType)
        {
            // An item counts as recovery when the default _type property of its character's
            // descriptor is food.
            return CharacterDescriptors.Inst.GetDesc(aType.CharacterType).GetDefaultProperty("_type") == "food";
        }

        private static string GetString(XmlElement aElement, string aName)
        {
            XmlAttribute lAttribute = aElement.Attributes[aName];
            // A missing attribute reads as an empty string.
            return lAttribute == null ? "" : lAttribute.Value;
        }

        private static int GetInt(XmlElement aElement, string aName)
        {
            int lValue;
            // TryParse leaves 0 when the text is empty or not an integer, so a missing or
            // malformed attribute becomes 0.
            int.TryParse(GetString(aElement, aName), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue);
            return lValue;
        }

        private static float GetFloat(XmlElement aElement, string aName)
        {
            float lValue;
            // Same rule for floats, parsed with the invariant culture that CreateXmlElement writes
            // floats with.
            float.TryParse(GetString(aElement, aName), NumberStyles.Float, CultureInfo.InvariantCulture, out lValue);
            return lValue;
        }
        #endregion
    }
}
