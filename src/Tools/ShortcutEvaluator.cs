/*
 * Builds an on-screen shortcut help text while answering key and mouse queries for one evaluation
 * pass. StartEvaluation resets the text to a header and records whether the show key is held. Each
 * query after it appends a line naming its description and keys, then reports the input state.
 * Start each pass with StartEvaluation, or text from earlier passes keeps accumulating.
 */
using System;
using IxnoNix.Framework;
using IxnoNix.Core;

namespace BeatEmUpGame.Tools
{
    internal class ShortcutEvaluator
    {
        /// <summary>
        /// Separator between each description and its key names in the help text.
        /// </summary>
        public string Nexus = " = ";

        string mHelpText = "";
        public string HelpText { get { return mHelpText; } }
        public bool EvaluatingMouse { get; private set; }

        public Key KeyPrecise = Key.RShift;
        public Key KeyFast = Key.LShift;

        public Key KeyShow = Key.F1;

        bool mVisible = false;
        public bool Visible { get { return mVisible; } }

        /// <summary>
        /// Call this first in each pass. It replaces all earlier text with the header, clears the
        /// mouse flag and samples KeyShow once, so Visible holds for the whole pass.
        /// </summary>
        public void StartEvaluation(string aHeader = "SHORTCUTS:")
        {
            mHelpText = aHeader;
            EvaluatingMouse = false;
            mVisible = Keyboard.IsDown(KeyShow);
        }

        public bool IsPressed(Keyboard.Shortcut aShortcut, string aDescription)
        {
            Enter();
            mHelpText += aDescription + Nexus + aShortcut.ToString();
            return Keyboard.ConsumeIfPressed(aShortcut);
        }

        public bool IsPressed(Key aKey, string aDescription)
        {
            Enter();
            mHelpText += aDescription + Nexus + aKey.ToString();
            return Keyboard.ConsumeIfPressed(aKey);
        }

        /// <summary>
        /// Returns true while the key is held. The description is written only when the key is up,
        /// so held keys drop out of the help text.
        /// </summary>
        public bool IsDown(Key aKey, string aDescription)
        {
            Enter();
            if (!Keyboard.IsDown(aKey))
            {
                mHelpText += aDescription + Nexus + aKey.ToString();
                return false;
            }
            return true;
        }

        public bool IsDown(Keyboard.Shortcut aKey, string aDescription)
        {
            if (!Keyboard.IsDown(aKey))
            {
                Enter();
                mHelpText += aDescription + Nexus + aKey.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// All shortcuts are appended comma-separated and checked without stopping early, so each
        /// pressed shortcut goes through ConsumeIfPressed and the highest pressed index wins. With
        /// B and C both pressed among A, B, C, the result is 2. Returns -1 if none is pressed or
        /// the list is empty.
        /// </summary>
        public int GetPressedIndex(string aDescription, params Keyboard.Shortcut[] aShortcuts)
        {
            Enter();
            mHelpText += aDescription + Nexus;
            int index = -1;
            for (int i = 0; i < aShortcuts.Length; i++)
            {
                if (i == 0)
                {
                    mHelpText += aShortcuts[i];
                }
                else
                {
                    mHelpText += ", " + aShortcuts[i].ToString();
                }
                if (Keyboard.ConsumeIfPressed(aShortcuts[i]))
                {
                    index = i;
                }
            }
            return index;
        }

        public int GetPressedIndex(string aDescription, params Key[] aShortcuts)
        {
            Enter();
            mHelpText += aDescription + Nexus;
            int index = -1;
            for (int i = 0; i < aShortcuts.Length; i++)
            {
                if (i == 0)
                {
                    mHelpText += aShortcuts[i];
                }
                else
                {
                    mHelpText += ", " + aShortcuts[i];
                }
                if (Keyboard.ConsumeIfPressed(aShortcuts[i]))
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Keys give a step of -1, 0 or 1 per axis, plus any mouse drag, and the result is doubled
        /// when KeyFast is held. The two bool flags only change the help text; KeyPrecise and
        /// KeyFast are read regardless. Setting both keys of an axis to None leaves that axis out
        /// of the text and out of the movement.
        /// </summary>
        public Coord2D GetMovement(Key aLeftKey, Key aRightKey, Key aUpKey, Key aDownKey, bool aUsePreciseKeys, bool aUseSpeedKeys, string aDescription, MouseButtons? mb = null, bool reverseMouse = false)
        {
            Enter();
            mHelpText += aDescription + Nexus;
            Coord2D movement = new Coord2D();

            bool precise = Keyboard.IsDown(KeyPrecise);
            bool fast = Keyboard.IsDown(KeyFast);

            if (aLeftKey != Key.None || aRightKey != Key.None)
            {
                mHelpText += aLeftKey+","+aRightKey;
                // With KeyPrecise held, keys are tested with Keyboard.IsPressed, not with the
                // consuming check used by the IsPressed overloads above.
                if (precise)
                {
                    if (Keyboard.IsPressed(aLeftKey))
                    {
                        movement.X += -1;
                    }
                    if (Keyboard.IsPressed(aRightKey))
                    {
                        movement.X += 1;
                    }
                }
                else
                {
                    if (Keyboard.IsDown(aLeftKey))
                    {
                        movement.X += -1;
                    }
                    if (Keyboard.IsDown(aRightKey))
                    {
                        movement.X += 1;
                    }
                }
            }
            if (aUpKey != Key.None || aDownKey != Key.None)
            {
                if (aLeftKey != Key.None || aRightKey != Key.None)
                {
                    mHelpText += ",";
                }
                mHelpText += aUpKey + "," + aDownKey;
                if (precise)
                {
                    if (Keyboard.IsPressed(aUpKey))
                    {
                        movement.Y += -1;
                    }
                    if (Keyboard.IsPressed(aDownKey))
                    {
                        movement.Y += 1;
                    }
                }
                else
                {
                    if (Keyboard.IsDown(aUpKey))
                    {
                        movement.Y += -1;
                    }
                    if (Keyboard.IsDown(aDownKey))
                    {
                        movement.Y += 1;
                    }
                }
            }

            if (aUsePreciseKeys && aUseSpeedKeys == true)
            {
                mHelpText += " + [" + KeyPrecise + " or " + KeyFast + "]";
            }
            else if (aUsePreciseKeys)
            {
                mHelpText += " + [" + KeyPrecise + "]";
            }
            else if (aUseSpeedKeys)
            {
                mHelpText += " + [" + KeyFast + "]";
            }

            // EvaluatingMouse tells callers a mouse drag may feed this movement. It stays true
            // until the next StartEvaluation.
            if (mb != null)
            {
                EvaluatingMouse = true;
                mHelpText += " (OR DRAG WITH MOUSE " + mb.Value.ToString().ToUpperInvariant() + ")";
                if (Mouse.IsDown(mb.Value))
                {
                    Coord2D diff = Mouse.Pos - Mouse.PreviousPos;
                    if (reverseMouse) diff *= -1;
                    // The drag is checked after any reversal and is added only toward sides that
                    // have a key bound. With only up and down keys set, a drag of (5, -3) adds (0,
                    // -3).
                    if (diff.X < 0 && aLeftKey != Key.None || diff.X > 0 && aRightKey != Key.None)
                    {
                        movement.X += diff.X;
                    }
                    if (diff.Y < 0 && aUpKey != Key.None || diff.Y > 0 && aDownKey != Key.None)
                    {
                        movement.Y += diff.Y;
                    }
                }
            }

            // Doubling comes last, so it scales mouse drag as well as key steps. Right and up held
            // with KeyFast give (2, -2).
            if (fast)
            {
                movement *= 2;
            }

            return movement;
        }

        /// <summary>
        /// Starts a new help line before each entry's text is appended.
        /// </summary>
        void Enter()
        {
            mHelpText += "\n";
        }
    }
}
