/*
 * Snapshot of BUTTON_COUNT button flags, indexed by the MouseButtons value, and a position. The
 * nested InputChangeState stores which buttons toggled and the new absolute position, and
 * ApplyChanges replays it onto the earlier snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoNix.Framework {
    public struct MouseState {
        public const Int32 BUTTON_COUNT = 5;

        //Campos
        Core.Coord2D pos;
        bool[] buttonStates;

        //Propiedades
        public Core.Coord2D Pos { get { return pos; } set { pos = value; } }
        public bool[] ButtonStates { get { return buttonStates; } set { buttonStates = value; } }

        /// <summary>
        /// Clones the button array so the copy does not share flags with the source.
        /// </summary>
        public MouseState(MouseState aToCopy) {
            pos = aToCopy.pos;
            buttonStates = aToCopy.buttonStates.ToArray();
        }

        /// <summary>
        /// Indexes directly, so a button value outside 0 to BUTTON_COUNT-1 throws.
        /// </summary>
        public Boolean IsDown(MouseButtons aButton) {
            return buttonStates[(int)aButton];
        }

        public void AddKey(MouseButtons aButton) {
            buttonStates[(int)aButton] = true;
        }

        public void SetKey(Int32 aKeyCode, Boolean aState) {
            buttonStates[aKeyCode] = aState;
        }

        public void RemoveKey(MouseButtons aButton) {
            buttonStates[(int)aButton] = false;
        }

        public void SetPos(Int32 x, Int32 y) {
            pos.X = x;
            pos.Y = y;
        }

        /// <summary>
        /// Each read creates a new button array; the position keeps its default value.
        /// </summary>
        public static MouseState Empty {
            get {
                return new MouseState() { buttonStates = new bool[BUTTON_COUNT]};
            }
        }

        [Serializable]
        public struct InputChangeState {
            public UInt64 step;
            public int[] buttonChanges;
            public bool posChanged;
            public int x;
            public int y;

            static List<int> tempList = new List<int>();
            /// <summary>
            /// Lists every button index whose flag differs and always records the current position,
            /// setting posChanged only when it differs from the previous one.
            /// </summary>
            public static InputChangeState CreateFromDiff(
                UInt64 aStepNum, 
                MouseState aPrevMouseState, 
                MouseState aCurrMouseState) {
                //Variable para asignar valores
                List<int> changes = tempList;
                changes.Clear();

                //Revisar que botones se han modificado
                for (int i = 0; i < BUTTON_COUNT; i++) {
                    if (aPrevMouseState.buttonStates[i] != aCurrMouseState.buttonStates[i]) {
                        changes.Add(i);
                    }
                }

                int[] btnChanges = changes.ToArray();

                return new InputChangeState() {
                    step = aStepNum,
                    buttonChanges = btnChanges,
                    x = aCurrMouseState.pos.X,
                    y = aCurrMouseState.pos.Y,
                    posChanged = aCurrMouseState.pos != aPrevMouseState.pos
                };
            }
        }
        /// <summary>
        /// Toggles each listed button, so it must be applied to the state the diff came from; the
        /// position is overwritten only when posChanged is set.
        /// </summary>
        internal void ApplyChanges(InputChangeState first) {
            for (int i = 0; i < first.buttonChanges.Length; i++) {
                buttonStates[first.buttonChanges[i]] =
                    !buttonStates[first.buttonChanges[i]];
            }

            if (first.posChanged) {
                pos.Set(first.x, first.y);
            } 
        }
    }
}
