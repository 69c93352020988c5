/*
 * Reads and writes a recorded session as tab-separated text. Save writes the header, the scalar
 * entries, properties, flags and log, then all keyboard, all mouse and all joypad changes, each
 * group in list order; Load accepts lines in any order and dispatches on the first field. Text
 * fields go through Escape on the way out and Unescape on the way in, so no stored text holds a
 * raw tab or line break.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IxnoNix.Framework
{
    /// <summary>
    /// A recorded session: the save data it started with, its properties and flags, a gameplay log and every
    /// input change by update step. Plain text, one entry a line, fields split by tabs:
    ///   IXNONIX_REPLAY 1
    ///   version, savedata, seed (of Rnd.Inst), length, property (key, value), flag, log (step, text)
    ///   K step keys lastKey repeat typedChars   (keyboard changes: the key codes that toggled)
    ///   M step buttons posChanged x y          (mouse changes: the buttons that toggled)
    ///   J step index connected buttons sticks description   (a joypad's whole new state)
    /// Text fields escape backslash, tab, CR and LF as \\, \t, \r, \n.
    /// </summary>
    public class Replay
    {
        /// <summary>
        /// Load compares the whole first line to this string, so changing it makes files written
        /// before unreadable.
        /// </summary>
        private const string HEADER = "IXNONIX_REPLAY 1";

        internal struct JoypadChange
        {
            public ulong step;
            public int index;
            public JoypadState state;
        }

        /// <summary>
        /// Internal so other code in the assembly can fill and read them; Save writes each list in
        /// its order and Load appends in file order, so list order survives a round trip, while
        /// properties keep only the last value per key.
        /// </summary>
        internal readonly Dictionary<string, string> mProperties = new Dictionary<string, string>();
        internal readonly List<string> mFlags = new List<string>();
        internal readonly List<KeyValuePair<ulong, string>> mLog = new List<KeyValuePair<ulong, string>>();
        internal readonly List<KeyboardState.InputChangeState> mKeyboardChanges = new List<KeyboardState.InputChangeState>();
        internal readonly List<MouseState.InputChangeState> mMouseChanges = new List<MouseState.InputChangeState>();
        internal readonly List<JoypadChange> mJoypadChanges = new List<JoypadChange>();

        public string SaveData { get; private set; }
        public string CheckVersionString { get; private set; }
        public int Seed { get; private set; }
        public ulong Length { get; internal set; }

        /// <summary>
        /// Null save data or version are stored as empty strings, so those properties are never
        /// null after construction.
        /// </summary>
        internal Replay(string aSaveData, string aCheckVersionString, int aSeed)
        {
            SaveData = aSaveData ?? "";
            CheckVersionString = aCheckVersionString ?? "";
            Seed = aSeed;
        }

        #region Save

        /// <summary>
        /// Overwrites any existing file at aPath; IO failures propagate as exceptions from the file
        /// APIs.
        /// </summary>
        internal void Save(string aPath)
        {
            // A bare file name gives an empty folder, meaning the current one, so nothing is
            // created.
            string lFolder = Path.GetDirectoryName(aPath);
            if (!string.IsNullOrEmpty(lFolder))
                Directory.CreateDirectory(lFolder);

            // append false truncates an existing file; UTF8Encoding(false) writes no byte order
            // mark, so the header is the first bytes of the file.
            using (StreamWriter lWriter = new StreamWriter(aPath, false, new UTF8Encoding(false)))
            {
                // Fixes line endings to LF on every platform.
                lWriter.NewLine = "\n";
                lWriter.WriteLine(HEADER);
                WriteLine(lWriter, "version", Escape(CheckVersionString));
                WriteLine(lWriter, "savedata", Escape(SaveData));
                WriteLine(lWriter, "seed", Seed.ToString(CultureInfo.InvariantCulture));
                WriteLine(lWriter, "length", Length.ToString(CultureInfo.InvariantCulture));

                // Property line order follows the dictionary's enumeration; Load restores each by
                // key, so that order does not matter.
                foreach (KeyValuePair<string, string> lProperty in mProperties)
                    WriteLine(lWriter, "property", Escape(lProperty.Key), Escape(lProperty.Value));
                foreach (string lFlag in mFlags)
                    WriteLine(lWriter, "flag", Escape(lFlag));
                foreach (KeyValuePair<ulong, string> lEntry in mLog)
                    WriteLine(lWriter, "log", lEntry.Key.ToString(CultureInfo.InvariantCulture), Escape(lEntry.Value));

                // Toggled key codes are comma-joined, e.g. 5 and 12 give 5,12; an empty set gives
                // an empty field that SplitList reads back as no keys.
                foreach (KeyboardState.InputChangeState lChange in mKeyboardChanges)
                {
                    WriteLine(lWriter, "K", lChange.step.ToString(CultureInfo.InvariantCulture),
                        string.Join(",", lChange.keyChanges.Select(k => k.ToString(CultureInfo.InvariantCulture))),
                        lChange.lastKey.ToString(CultureInfo.InvariantCulture),
                        lChange.keyRepeated ? "1" : "0",
                        Escape(lChange.typedChars));
                }
                // x and y are written even when posChanged is 0, so every M line has six fields.
                foreach (MouseState.InputChangeState lChange in mMouseChanges)
                {
                    WriteLine(lWriter, "M", lChange.step.ToString(CultureInfo.InvariantCulture),
                        string.Join(",", lChange.buttonChanges.Select(b => b.ToString(CultureInfo.InvariantCulture))),
                        lChange.posChanged ? "1" : "0",
                        lChange.x.ToString(CultureInfo.InvariantCulture),
                        lChange.y.ToString(CultureInfo.InvariantCulture));
                }
                foreach (JoypadChange lChange in mJoypadChanges)
                {
                    // Buttons become one character each, e.g. buttons 0 and 2 of four down give
                    // 1010; sticks use the R round-trip format so parsing returns the same float.
                    WriteLine(lWriter, "J", lChange.step.ToString(CultureInfo.InvariantCulture),
                        lChange.index.ToString(CultureInfo.InvariantCulture),
                        lChange.state.IsConnected ? "1" : "0",
                        new string(lChange.state.ButtonStates.Select(b => b ? '1' : '0').ToArray()),
                        string.Join(",", lChange.state.StickStates.Select(s => s.ToString("R", CultureInfo.InvariantCulture))),
                        Escape(lChange.state.Description));
                }
            }
        }

        private static void WriteLine(StreamWriter aWriter, params string[] aFields)
        {
            aWriter.WriteLine(string.Join("\t", aFields));
        }

        /// <summary>
        /// Backslash is doubled first so the backslashes added for tab, CR and LF are not doubled:
        /// a tab between a and b becomes a\tb, whereas replacing tabs first would turn it into
        /// a\\tb, read back as a backslash and a letter t. Null becomes empty.
        /// </summary>
        private static string Escape(string aText)
        {
            if (aText == null)
                return "";
            return aText.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        #endregion

        #region Load

        /// <summary>
        /// Throws FormatException when the first line is not the header; a known tag with too few
        /// fields throws IndexOutOfRangeException and a bad number throws from Parse.
        /// </summary>
        internal static Replay Load(string aPath)
        {
            string[] lLines = File.ReadAllLines(aPath, Encoding.UTF8);
            if (lLines.Length == 0 || lLines[0] != HEADER)
                throw new FormatException("\"" + aPath + "\" is not a replay file.");

            // Starts from empty strings, seed 0 and length 0, which remain if the file lacks the
            // matching lines.
            Replay lReplay = new Replay("", "", 0);
            for (int i = 1; i < lLines.Length; i++)
            {
                if (lLines[i].Length == 0)
                    continue;

                // Splitting on every tab is safe because Save escapes tabs in text; unknown tags
                // fall through the switch and are skipped.
                string[] lFields = lLines[i].Split('\t');
                switch (lFields[0])
                {
                    case "version":
                        lReplay.CheckVersionString = Unescape(lFields[1]);
                        break;
                    case "savedata":
                        lReplay.SaveData = Unescape(lFields[1]);
                        break;
                    case "seed":
                        lReplay.Seed = int.Parse(lFields[1], CultureInfo.InvariantCulture);
                        break;
                    case "length":
                        lReplay.Length = ulong.Parse(lFields[1], CultureInfo.InvariantCulture);
                        break;
                    case "property":
                        lReplay.mProperties[Unescape(lFields[1])] = Unescape(lFields[2]);
                        break;
                    case "flag":
                        lReplay.mFlags.Add(Unescape(lFields[1]));
                        break;
                    case "log":
                        lReplay.mLog.Add(new KeyValuePair<ulong, string>(ulong.Parse(lFields[1], CultureInfo.InvariantCulture), Unescape(lFields[2])));
                        break;
                    case "K":
                        lReplay.mKeyboardChanges.Add(new KeyboardState.InputChangeState()
                        {
                            step = ulong.Parse(lFields[1], CultureInfo.InvariantCulture),
                            keyChanges = SplitList(lFields[2]).Select(k => uint.Parse(k, CultureInfo.InvariantCulture)).ToArray(),
                            lastKey = int.Parse(lFields[3], CultureInfo.InvariantCulture),
                            keyRepeated = lFields[4] == "1",
                            typedChars = Unescape(lFields[5])
                        });
                        break;
                    case "M":
                        lReplay.mMouseChanges.Add(new MouseState.InputChangeState()
                        {
                            step = ulong.Parse(lFields[1], CultureInfo.InvariantCulture),
                            buttonChanges = SplitList(lFields[2]).Select(b => int.Parse(b, CultureInfo.InvariantCulture)).ToArray(),
                            posChanged = lFields[3] == "1",
                            x = int.Parse(lFields[4], CultureInfo.InvariantCulture),
                            y = int.Parse(lFields[5], CultureInfo.InvariantCulture)
                        });
                        break;
                    case "J":
                        // Each character of the button field becomes one bool, so the array is as
                        // long as what Save wrote; any character other than 1 reads as up.
                        lReplay.mJoypadChanges.Add(new JoypadChange()
                        {
                            step = ulong.Parse(lFields[1], CultureInfo.InvariantCulture),
                            index = int.Parse(lFields[2], CultureInfo.InvariantCulture),
                            state = new JoypadState()
                            {
                                IsConnected = lFields[3] == "1",
                                ButtonStates = lFields[4].Select(c => c == '1').ToArray(),
                                StickStates = SplitList(lFields[5]).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray(),
                                Description = Unescape(lFields[6])
                            }
                        });
                        break;
                }
            }

            return lReplay;
        }

        /// <summary>
        /// Split on an empty string returns one empty element, which the number parsers would
        /// reject; an empty list field therefore maps to an empty array.
        /// </summary>
        private static string[] SplitList(string aList)
        {
            return aList.Length == 0 ? new string[0] : aList.Split(',');
        }

        /// <summary>
        /// Reverses Escape in one left-to-right pass, consuming a backslash with the next
        /// character: t, r and n become tab, CR and LF, and anything else, including a second
        /// backslash, is kept, so \\t decodes to a backslash and t.
        /// </summary>
        private static string Unescape(string aText)
        {
            StringBuilder lResult = new StringBuilder(aText.Length);
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                // A backslash that ends the text has no partner and is kept as a literal
                // backslash.
                if (c == '\\' && i + 1 < aText.Length)
                {
                    i++;
                    switch (aText[i])
                    {
                        case 't': c = '\t'; break;
                        case 'r': c = '\r'; break;
                        case 'n': c = '\n'; break;
                        default: c = aText[i]; break;
                    }
                }
                lResult.Append(c);
            }
            return lResult.ToString();
        }

        #endregion
    }
}
