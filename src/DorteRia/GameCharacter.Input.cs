/*
 * Decides who drives the character and answers input queries for it. InitializeControl picks NONE,
 * HUMAN or CPU from the descriptor's control states and the controller. It then starts the
 * persistent state before the control state; SetControlMode later swaps the driver and restarts
 * the control state. Every query gives false unless IsReadingInput holds. GetPadAxis maps pad
 * directions so that FORWARD and the other horizontal direction follow the facing.
 */
using IxnoNix.Framework.Utils.Input;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private VirtualController mController;
        private CONTROL_MODE mControlMode = CONTROL_MODE.NONE;
        #endregion

        #region Control
        public CONTROL_MODE ControlMode
        {
            get { return mControlMode; }
        }

        /// <summary>
        /// A character whose descriptor has no control states is not controlled at all; the others are driven
        /// by a human when they have a controller, by the CPU otherwise.
        /// </summary>
        private void InitializeControl(VirtualController aController)
        {
            mController = aController;
            if (mDescriptor.HumanControlState == null && mDescriptor.CpuControlState == null)
            {
                mControlMode = CONTROL_MODE.NONE;
            }
            else
            {
                mControlMode = aController != null ? CONTROL_MODE.HUMAN : CONTROL_MODE.CPU;
            }
            // The persistent state is started before the control state, and both are started even
            // in NONE mode.
            StartPersistentState();
            StartControlState();
        }

        /// <summary>
        /// Hands the character to another driver; the control state of the new mode starts.
        /// </summary>
        public void SetControlMode(CONTROL_MODE aMode, VirtualController aController)
        {
            // The descriptor's control states aren't checked here, and the controller is stored
            // whatever the mode.
            mControlMode = aMode;
            mController = aController;
            StartControlState();
        }

        private bool IsReadingInput
        {
            // A controller alone isn't enough: only HUMAN or PLAYER mode reads input, so a CPU or
            // NONE character holding a controller reads nothing.
            get { return mController != null && (mControlMode == CONTROL_MODE.HUMAN || mControlMode == CONTROL_MODE.PLAYER); }
        }
        #endregion

        #region Input
        public bool IsDownDir(string aPad, PadDir aDirection)
        {
            if (!IsReadingInput)
            {
                return false;
            }
            bool lHorizontal;
            int lDir;
            GetPadAxis(aDirection, out lHorizontal, out lDir);
            return mController.IsDownDir(aPad, lHorizontal, lDir);
        }

        public bool IsPressedDir(string aPad, PadDir aDirection)
        {
            if (!IsReadingInput)
            {
                return false;
            }
            bool lHorizontal;
            int lDir;
            GetPadAxis(aDirection, out lHorizontal, out lDir);
            return mController.IsPressedDir(aPad, lHorizontal, lDir);
        }

        public bool IsDownButton(string aButton)
        {
            // The && short-circuit keeps mController from being touched when input isn't being
            // read, when it may be null.
            return IsReadingInput && mController.IsDown(aButton);
        }

        public bool IsPressedButton(string aButton)
        {
            return IsReadingInput && mController.IsPressed(aButton);
        }

        public bool IsReleaseButton(string aButton)
        {
            return IsReadingInput && mController.IsReleased(aButton);
        }

        /// <summary>The controller axis and sign of a direction relative to the facing.</summary>
        private void GetPadAxis(PadDir aDirection, out bool aHorizontal, out int aDir)
        {
            // UP gives vertical -1 and DOWN vertical 1. FORWARD takes the facing's sign and any
            // other value the opposite, so for a character facing left FORWARD asks for horizontal
            // -1 and the default case for +1.
            switch (aDirection)
            {
                case PadDir.UP:
                    aHorizontal = false;
                    aDir = -1;
                    break;
                case PadDir.DOWN:
                    aHorizontal = false;
                    aDir = 1;
                    break;
                case PadDir.FORWARD:
                    aHorizontal = true;
                    aDir = DirectionValue;
                    break;
                default:
                    aHorizontal = true;
                    aDir = -DirectionValue;
                    break;
            }
        }
        #endregion
    }
}
