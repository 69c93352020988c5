/*
 * Edits the sectors of a GameField.CollisionMap from the keyboard, and writes them to or reads
 * them from the stage's auto-named "ps" file. ProcessInput handles one frame: close, save and load
 * end it at once. Otherwise it scrolls, selects, inserts or deletes a sector, and then lets each
 * pair of keys change one field of the selected sector through Change. It calls Optimize on the
 * map only when a field changed. DrawInfo dims the screen, draws the map with the selected sector
 * marked and lists the fields with their keys.
 */
using System.IO;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using Shortcut = IxnoNix.Framework.Keyboard.Shortcut;

namespace BeatEmUpGame.Tools
{
    /// <summary>
    /// Loads the collision map of the current stage ([ps].xml) and edits its sectors.
    /// </summary>
    public class StagePhysicsEditor
    {
        public Key KeySectorSelectNext = Key.Tab;
        public Key KeySectorAdd = Key.NumpadAdd;
        public Key KeySectorDelete = Key.NumpadMinus;
        public Key KeySectorLengthIncrease = Key.Right;
        public Key KeySectorLengthDecrease = Key.Left;
        public Key KeySectorTopUp = Key.Up;
        public Key KeySectorTopDown = Key.Down;
        public Key KeySectorBottomUp = Key.W;
        public Key KeySectorBottomDown = Key.S;
        public Key KeyAltitudeOffsetUp = Key.Q;
        public Key KeyAltitudeOffsetDown = Key.A;
        public Key KeyAltitudeSlideUp = Key.E;
        public Key KeyAltitudeSlideDown = Key.D;
        public Key KeyAltitudeCutUp = Key.R;
        public Key KeyAltitudeCutDown = Key.F;
        public Key KeyBottomFallUp = Key.T;
        public Key KeyBottomFallDown = Key.G;
        public Key KeyScrollLeft = Key.J;
        public Key KeyScrollRight = Key.L;
        public Key KeyBack = Key.Escape;
        public Key KeyReverse = Key.LShift;
        public Shortcut KeySave = Shortcut.Ctrl(Key.S);
        public Shortcut KeyLoad = Shortcut.Ctrl(Key.W);

        /// <summary>
        /// View position that the scroll keys move by 4 units a frame while held.
        /// </summary>
        public Coord2D Camera;

        private readonly GameField.CollisionMap mCollisionMap;
        /// <summary>
        /// Index of the edited sector; add, delete and load keep it inside the map's sector range.
        /// </summary>
        private int mSelectedSector;

        public StagePhysicsEditor(GameField.CollisionMap aCollisionMap, bool aAutoLoad)
        {
            mCollisionMap = aCollisionMap;
            if (aAutoLoad)
            {
                Load();
            }
        }

        /// <summary>
        /// Edits the selected sector; returns true when the editor closes.
        /// </summary>
        public bool ProcessInput()
        {
            if (Keyboard.IsPressed(KeyBack))
            {
                return true;
            }
            if (Keyboard.IsPressed(KeySave))
            {
                Save();
                return false;
            }
            if (Keyboard.IsPressed(KeyLoad))
            {
                Load();
                return false;
            }

            // Length changes by 16 units, or by 1 while the reverse key is held; every other field
            // always steps by 1.
            int lStep = Keyboard.IsDown(KeyReverse) ? 1 : 16;
            if (Keyboard.IsDown(KeyScrollLeft))
            {
                Camera.X -= 4;
            }
            if (Keyboard.IsDown(KeyScrollRight))
            {
                Camera.X += 4;
            }

            if (Keyboard.IsPressed(KeySectorSelectNext))
            {
                // Adding SectorCount - 1 steps back one sector, wrapping from the first to the
                // last.
                mSelectedSector = (mSelectedSector + (Keyboard.IsDown(KeyReverse) ? mCollisionMap.SectorCount - 1 : 1)) % mCollisionMap.SectorCount;
            }
            if (Keyboard.IsPressed(KeySectorAdd))
            {
                GameField.CollisionMap.Sector lSelected = mCollisionMap.GetSector(mSelectedSector);
                // The new sector goes right after the selected one and becomes the selection. It
                // copies the length, both lines and the bottom fall, but not the altitude
                // settings.
                mCollisionMap.SectorInsert(mSelectedSector + 1, new GameField.CollisionMap.Sector
                {
                    Length = lSelected.Length,
                    TopLine = lSelected.TopLine,
                    BottomLine = lSelected.BottomLine,
                    BottomFall = lSelected.BottomFall
                });
                mSelectedSector++;
            }
            // A map with a single sector can't lose it here, so GetSector below still has a sector
            // to return.
            if (Keyboard.IsPressed(KeySectorDelete) && mCollisionMap.SectorCount > 1)
            {
                mCollisionMap.SectorDelete(mSelectedSector);
                // Selects the sector that moved into the deleted place, or the new last one when
                // the last was deleted.
                mSelectedSector = MathBasics.Clamp(mSelectedSector, 0, mCollisionMap.SectorCount - 1);
            }

            GameField.CollisionMap.Sector s = mCollisionMap.GetSector(mSelectedSector);
            bool lChanged = false;
            // Length never goes below 1; e.g. 20 minus 16 gives 4, and a second press gives max(1,
            // -12) = 1.
            lChanged |= Change(KeySectorLengthIncrease, KeySectorLengthDecrease, lStep, v => s.Length = System.Math.Max(1, s.Length + v));
            // For these six fields, the key named Down in each pair adds 1 and the Up key
            // subtracts 1.
            lChanged |= Change(KeySectorTopDown, KeySectorTopUp, 1, v => s.TopLine += v);
            lChanged |= Change(KeySectorBottomDown, KeySectorBottomUp, 1, v => s.BottomLine += v);
            lChanged |= Change(KeyAltitudeOffsetDown, KeyAltitudeOffsetUp, 1, v => s.AltitudeOffset += v);
            lChanged |= Change(KeyAltitudeSlideDown, KeyAltitudeSlideUp, 1, v => s.AltitudeSlide += v);
            lChanged |= Change(KeyAltitudeCutDown, KeyAltitudeCutUp, 1, v => s.AltitudeCut += v);
            lChanged |= Change(KeyBottomFallDown, KeyBottomFallUp, 1, v => s.BottomFall += v);
            // Optimize runs once per frame, and only when some field changed.
            if (lChanged)
            {
                mCollisionMap.Optimize();
            }
            return false;
        }

        private static bool Change(Key aIncrease, Key aDecrease, int aStep, System.Action<int> aApply)
        {
            // Increase is checked first, so when both keys are pressed only the increase applies;
            // the return value tells whether the sector changed.
            if (Keyboard.IsPressed(aIncrease))
            {
                aApply(aStep);
                return true;
            }
            if (Keyboard.IsPressed(aDecrease))
            {
                aApply(-aStep);
                return true;
            }
            return false;
        }

        public void DrawInfo(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aOffset, Coord2D aCameraOffset)
        {
            // Darkens the whole screen at half the given alpha before the map info is drawn over
            // it.
            g.DrawRectangle(App.Display.MainSurface.FullRect, Palette.BLACK, aAlpha * 0.5f);
            mCollisionMap.DrawInfo(g, aAlpha, aTimeValue, aHudScale, aOffset, aCameraOffset, mSelectedSector);

            GameField.CollisionMap.Sector s = mCollisionMap.GetSector(mSelectedSector);
            string lText = "PHYSICS - SECTOR " + (mSelectedSector + 1) + " of " + mCollisionMap.SectorCount
                + "\nLENGTH: " + s.Length + " (" + KeySectorLengthDecrease + "," + KeySectorLengthIncrease + ")"
                + "\nTOP LINE: " + s.TopLine + " (" + KeySectorTopUp + "," + KeySectorTopDown + ")"
                + "\nBOTTOM LINE: " + s.BottomLine + " (" + KeySectorBottomUp + "," + KeySectorBottomDown + ")"
                + "\nALTITUDE OFFSET: " + s.AltitudeOffset + " (" + KeyAltitudeOffsetUp + "," + KeyAltitudeOffsetDown + ")"
                + "\nALTITUDE SLIDE: " + s.AltitudeSlide + " (" + KeyAltitudeSlideUp + "," + KeyAltitudeSlideDown + ")"
                + "\nALTITUDE CUT: " + s.AltitudeCut + " (" + KeyAltitudeCutUp + "," + KeyAltitudeCutDown + ")"
                + "\nBOTTOM FALL: " + s.BottomFall + " (" + KeyBottomFallUp + "," + KeyBottomFallDown + ")"
                + "\n" + KeySectorSelectNext + ": SELECT, " + KeySectorAdd + "/" + KeySectorDelete + ": ADD/DELETE"
                + "\n" + KeySave + ": SAVE, " + KeyLoad + ": LOAD, " + KeyBack + ": CLOSE";
            Commands.DrawTextOnPanel(g, lText, Assets.FONT_DEFAULT, 10, 10, Palette.BLACK, Palette.DARK_GREEN, Palette.LIGHT_GREEN, aAlpha * 0.95f, aAlpha, -1);
        }

        private void Save()
        {
            // Writes the whole map from CreateXML to the same auto-named file that Load reads.
            mCollisionMap.CreateXML().Save(Commands.GetAutoFileName("ps"));
        }

        private void Load()
        {
            string lFile = Commands.GetAutoFileName("ps");
            if (File.Exists(lFile))
            {
                mCollisionMap.ApplyXML(PathIndexer.GetXml(lFile));
            }
            // Selection goes back to the first sector whether or not a file was applied.
            mSelectedSector = 0;
        }
    }
}
