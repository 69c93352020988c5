/*
 * Stores a camera rail passed in at construction, public reassignable key bindings for sector
 * editing, reversing, saving and loading, and the index of the selected sector. ProcessInput has
 * an empty body.
 */
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using IxnoNix.Framework;
using System.Windows.Forms;
using static BeatEmUpGame.Data.GameField;


namespace BeatEmUpGame.Tools
{
    public class CameraRailEditor
    {
        /// <summary>
        /// These are fields rather than constants, so a caller can rebind any key after
        /// construction.
        /// </summary>
        public Key KeySectorAdd = Key.NumpadAdd;
        public Key KeySectorDelete = Key.NumpadMinus;
        public Key KeySectorSelectNext = Key.Tab;
        public Key KeySectorMoveUp = Key.Up;
        public Key KeySectorMoveDown = Key.Down;
        public Key KeySectorLengthIncrease = Key.Right;
        public Key KeySectorLengthDecrease = Key.Left;
        public Key KeySectorAltitudeToleranceIncrease = Key.Q;
        public Key KeySectorAltitudeToleranceDecrease = Key.A;
        public Key KeySectorTweenModeChange = Key.T;
        public Key KeyReverse = Key.LShift;

        public Key KeyCtrlSave = Key.S;
        public Key KeyCtrlLoad = Key.W;

        CameraRail mCameraRailData;

        /// <summary>
        /// -1 means no sector is selected, which is the starting state.
        /// </summary>
        int mSelectedSector = -1;

        public CameraRailEditor(CameraRail aCameraRailData)
        {
            mCameraRailData = aCameraRailData;
        }

        public void ProcessInput()
        {
        }
    }
}
