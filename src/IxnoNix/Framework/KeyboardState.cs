/*
 * Snapshot of the keyboard as an array of KEY_COUNT flags indexed by key code, plus the typed
 * text, the last pressed code and a repeat flag. Because it is a struct holding an array, plain
 * copies share the flags, so the copy constructor clones the array when an independent snapshot is
 * needed. InputChangeState records the key codes that differ between two snapshots, and
 * ApplyChanges toggles those codes to rebuild the later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoNix.Framework {
    public struct KeyboardState {
        public const int KEY_COUNT = 325;

        #region Campos
        private Boolean[] keyStates;
        private string typedChars;
        private int lastKeyPressed;
        private bool keyRepeat;
        #endregion

        #region Propiedades
        public Boolean[] KeyStates { get { return keyStates; } set { keyStates = value; } }
        public string TypedChars { get { return typedChars; } set { typedChars = value; } }
        public int LastKeyPressed { get { return lastKeyPressed; } set { lastKeyPressed = value; } }
        public Boolean KeyRepeat { get { return keyRepeat; } set { keyRepeat = value; } }
        #endregion

        /// <summary>
        /// Clones the key array so changes to either snapshot do not affect the other; the typed
        /// string is shared, which is harmless as strings are immutable.
        /// </summary>
        public KeyboardState(KeyboardState aToCopy) {
            keyStates = aToCopy.keyStates.ToArray();
            typedChars = aToCopy.typedChars;
            lastKeyPressed = aToCopy.lastKeyPressed;
            keyRepeat = aToCopy.keyRepeat;
        }

        /// <summary>
        /// Key.None returns false; any other value indexes the array directly, so codes outside 0
        /// to KEY_COUNT-1 throw.
        /// </summary>
        public Boolean IsDown(Key aKey) {
            if (aKey == Key.None) return false;
            return keyStates[(int)aKey];
        }

        public Boolean IsDown(Int32 aKey) {
            //Si la tecla es -1 entonces retornar falso
            if (aKey == -1)
                return false;

            return keyStates[aKey];
        }

        public void AddKey(Key aKey) {
            //Si la tecla es Ninguna retornar
            if (aKey == Key.None) return;

            //Añadir la tecla
            SetKey((int)aKey, true);
        }
        /// <summary>
        /// Only a true state updates lastKeyPressed, so releasing a key leaves it pointing at the
        /// last key pressed.
        /// </summary>
        public void SetKey(Int32 aKeyCode, Boolean aState) {
            //Salir si la tecla es -1
            if (aKeyCode == -1)
                return;

            //Establecer el estado de la tecla
            keyStates[aKeyCode] = aState;

            if (aState) {
                lastKeyPressed = aKeyCode;
            }
        }

        public void RemoveKey(Key aKey) {
            //Si la tecla es Ninguna retornar
            if (aKey == Key.None) return;

            //Quitar la tecla
            SetKey((int)aKey, false);
        }

        /// <summary>
        /// Builds a new array on each read so separate Empty states never share flags; a
        /// default-constructed struct would have a null array instead.
        /// </summary>
        public static KeyboardState Empty {
            get {
                return new KeyboardState() {
                    keyStates = new bool[KEY_COUNT],
                    typedChars = "",
                    lastKeyPressed = 0,
                    keyRepeat = false
                };
            }
        }

        [Serializable]
        public struct InputChangeState{
            public UInt64 step; //en el paso del bucle en el estado ha de aplicarse
            public uint[] keyChanges; //Teclas que presentaron un cambio
            public string typedChars;
            public int lastKey;
            public bool keyRepeated;

            static List<uint> tempList = new List<uint>();
            /// <summary>
            /// Compares all KEY_COUNT codes and lists those that differ; a key going down and
            /// another going up both appear, since the list records toggles, not directions. The
            /// shared list is cleared per call and copied by ToArray, so each result owns its
            /// array.
            /// </summary>
            public static InputChangeState CreateFromDiff(
                UInt64 aStepNum, 
                KeyboardState aPrevKbState, 
                KeyboardState aCurrKbState) {
                //Registrar variable temporales
                List<uint> changes = tempList;
                changes.Clear();
                
                //Determinar todos los cambios de estado
                for (uint keyCode = 0; keyCode < KEY_COUNT; keyCode++) {
                    if (aPrevKbState.keyStates[keyCode]
                        != aCurrKbState.keyStates[keyCode]) {
                        //los cambios que se registren en esta lista
                        // siempre se ha de repetir su valor
                        changes.Add(keyCode);
                    }
                }

                //retornar el estado
                return new InputChangeState() {
                    step = aStepNum,
                    keyChanges = changes.ToArray(),
                    typedChars = aCurrKbState.typedChars,
                    keyRepeated = aCurrKbState.keyRepeat,
                    lastKey = aCurrKbState.lastKeyPressed
                };
            }            
        }

        /// <summary>
        /// Flips each listed code, so it reproduces the later snapshot only when applied to the
        /// state the diff was taken from; applying the same change twice restores the original
        /// flags. Typed text, repeat flag and last key are replaced outright.
        /// </summary>
        public void ApplyChanges(InputChangeState aChangeState) {
            foreach (var aChange in aChangeState.keyChanges) {
                keyStates[aChange] = !keyStates[aChange];
            }
            typedChars = aChangeState.typedChars;
            keyRepeat = aChangeState.keyRepeated;
            lastKeyPressed = aChangeState.lastKey;
        }

        /// <summary>
        /// Clears the per-cycle data, typed text and repeat flag, while keeping key flags and the
        /// last pressed code.
        /// </summary>
        public void ApplyUpdate() {
            typedChars = "";
            keyRepeat = false;
        }
    }
}
