/*
 * Reveals text one character at a time over elapsed time, from a string whose lines can hold
 * bracketed codes that change speed, pause, raise command or color events, or insert keyword
 * values. SetString splits the text on newlines, substitutes [k:...] keywords once, and keeps both
 * the coded lines and copies with codes stripped. StartRead then resets the cursor and writes the
 * first character. Update spends elapsed time on AdvanceChar, which walks the coded lines, hands
 * each '[' to ReadCodeAt and ExecuteCode, and otherwise writes the character through WriteChar,
 * which both raises OnWrite and appends to the text returned by GetAllText.
 */
using System;
using System.Collections.Generic;
using IxnoNix.Core;
using System.Linq;
using System.Globalization;

namespace IxnoNix.Framework.Utils
{
    public class DynamicTextWriter : IUpdateable , IDisposable
    {
        /// <summary>
        /// Seconds per visible character; StartRead resets it to 0.05 and the cs: code changes it.
        /// </summary>
        float mCharTime = 0.1f;

        /// <summary>
        /// Set until StartRead and again once the last character of the last line is consumed;
        /// Update and ReadNextChar do nothing while it is true.
        /// </summary>
        bool mEnd = true;
        char mLastChar = ' ';

        /// <summary>
        /// Source lines with keywords already substituted and a '\n' appended to each, so every
        /// line has at least one character; the read cursor indexes into these.
        /// </summary>
        List<string> mCodedString = new List<string>();
        /// <summary>
        /// The same lines with codes stripped by GetCleanLine, as returned by GetLine.
        /// </summary>
        List<string> mFinalLines = new List<string>();

        bool mWait;
        /// <summary>
        /// Seconds left in a pause set by ws: or wf:; while it is positive, Update only counts it
        /// down.
        /// </summary>
        float mWaitTime;

        //tiempo
        float mTime;
        float mTotalTime;
        //fila y columna actual
        int mCurrentLine;
        /// <summary>
        /// Index into the coded line, code text included, whereas mCurrentColumn counts only
        /// characters written on the current line; both restart at 0 on a new line.
        /// </summary>
        int mRealCurrentColumn;
        int mCurrentColumn;

        string mTextWrited = "";

        IDictionary<string, string> rKeywords;

        /// <summary>
        /// Prefixes that may follow '[' in the text, e.g. "[cs:20]"; KEYWORD is substituted once in
        /// SetLinesFromString, and ExecuteCode matches speed, wait, command and color prefixes
        /// while reading.
        /// </summary>
        public class Code
        {
            public const string WAIT_SECONDS = "ws:";
            public const string WAIT_FRAMES = "wf:";
            public const string WAIT_CONFIRM = "wk";
            public const string CHANGE_SPEED = "cs:";
            public const string COMMAND = "cmd:";
            public const string KEYWORD = "k:";
            public const string COLOR = "c:";

            public const char START = '[';
            public const char END = ']';
        }

        public event Action<string> OnCommandCode;
        public event Action<string> OnWrite;
        public event Action<Color> OnColorChange;

        public int Col
        {
            get { return mCurrentColumn; }
        }

        public int CodeCol
        {
            get { return mRealCurrentColumn; }
        }

        /// <summary>
        /// Es la fila actual en la que está escribiendo
        /// </summary>
        public int Row
        {
            get {return mCurrentLine; }
        }

        /// <summary>
        /// Construye un DynamicTextWriter
        /// </summary>
        /// <param name="aEmbedColorCodesOnText">Si este es positivo, se asignarán los códigos de color a la cadena final (GetAllText)</param>
        public DynamicTextWriter(bool aEmbedColorCodesOnText)
        {
            EmbedColorCodesOnText = aEmbedColorCodesOnText;
        }

        /// <summary>
        /// Determina si los códigos de color se deben agregar en la cadena final (GetAllText)
        /// </summary>
        public bool EmbedColorCodesOnText { get; private set; }

        /// <summary>
        /// Example: with mCharTime 0.05 and aDt 0.12, two steps run and 0.02 carries over to the
        /// next call; time is not accumulated during a pause, and when a pause ends below zero the
        /// rest of that frame is dropped.
        /// </summary>
        public void Update(float aDt)
        {
            if (mEnd)
                return;

            if (mWaitTime > 0)
            {
                mWaitTime -= aDt;

                if (mWaitTime < 0)
                {
                    mWaitTime = 0;
                    return;
                }
            }
            else
            {
                mTotalTime += aDt;
                mTime += aDt;

                // A mCharTime of 0, which cs: yields for an unparseable value, makes this loop run
                // until a pause or the end, so the rest appears in one call.
                while (mTime > mCharTime && !mEnd && mWaitTime <= 0)
                {
                    while(AdvanceChar() && mWaitTime == 0);

                    mTime -= mCharTime;
                }
            }
        }

        /// <summary>
        /// Steps once outside the timer; true means a code or an unpaused space was consumed, so
        /// the caller may keep stepping.
        /// </summary>
        public bool ReadNextChar()
        {
            if (mEnd)
                return false;

            return AdvanceChar();
        }

        public float CurrentCharWaitTime
        {
            get { return mCharTime; }
        }

        public float CurrentWaitTime
        {
            get { return mWaitTime; }
        }

        /// <summary>
        /// Clears the command handler, the keyword table and the written text; the coded lines are
        /// kept.
        /// </summary>
        public void Dispose()
        {
            OnCommandCode = null;


            rKeywords = null;

            mTextWrited = "";
        }

        /// <summary>
        /// Moves the cursor one position, wrapping to the next line, and returns whether the caller
        /// should keep stepping without spending time.
        /// </summary>
        private bool AdvanceChar()
        {
            mRealCurrentColumn++;

            if (mRealCurrentColumn > mCodedString[mCurrentLine].Length - 1)
            {
                ++mCurrentLine;

                // Past the last line the cursor is clamped back to the last character so Row and
                // CodeCol stay valid indexes.
                if (mCurrentLine > mCodedString.Count - 1)
                {
                    mEnd = true;
                    mCurrentLine = mCodedString.Count - 1;
                    mRealCurrentColumn = mCodedString[mCurrentLine].Length - 1;
                    return false;
                }

                mRealCurrentColumn = 0;
                mCurrentColumn = 0;

            }

            // True when the position held a code or when a space was written with no pause
            // pending.
            return !ProcessCurrentChar() || (mLastChar == ' ' && mWaitTime <= 0);
        }

        /// <summary>
        /// Trace for "[ws:1.5]" at column c: the text after '[' is 7 characters, ExecuteCode
        /// returns 7, this returns c+8, and ProcessCurrentChar stores c+7, the ']', so the next
        /// step lands after the code.
        /// </summary>
        int ReadCodeAt(int aCurrentColumn, int aCurrentLine)
        {
            string code = GetCodeAt(aCurrentColumn, aCurrentLine);

            //saco el '['
            code = code.Remove(0, 1);
            if (code.Last() == ']')
            {
                code.Substring(0, code.Length - 1);
            }
            return aCurrentColumn + ExecuteCode(code) + 1;
        }

        /// <summary>
        /// Collects characters from aCurrentColumn through the first ']' inclusive, or to the end
        /// of the line if none follows.
        /// </summary>
        string GetCodeAt(int aCurrentColumn, int aCurrentLine)
        {
            string code = "";
            for (int i = aCurrentColumn; i < mCodedString[aCurrentLine].Length; i++)
            {
                code += mCodedString[aCurrentLine][i];
                if (code[code.Length - 1] == ']')
                    break;
            }
            return code;
        }

        /// <summary>
        /// Returns how many characters after the opening '[' were consumed; 0 means nothing
        /// matched, so only the '[' is skipped and the rest of the bracket prints as plain text.
        /// </summary>
        int ExecuteCode(string code)
        {
            int usedChars = code.Length;

            // "[[" is the escape for a literal '[': one is written and 1 is returned, so the
            // cursor skips both.
            if (code[0] == '[')
            {
                WriteChar("" + Code.START); 
                return 1;
            }

            code = code.Trim(new char[2] { Code.START, Code.END});

            if (code.StartsWith(Code.CHANGE_SPEED))
            {
                int intValue = 0;
                int.TryParse(code.Substring(Code.CHANGE_SPEED.Length), out intValue);

                // The value is in milliseconds: "[cs:20]" gives 0.02 seconds per character.
                mCharTime = intValue / 1000f;

            }
            else if (code.StartsWith(Code.WAIT_SECONDS))
            {
                float floatValue = 0;
                float.TryParse(code.Substring(Code.WAIT_SECONDS.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue);

                mWaitTime = floatValue;
            }
            else if (code.StartsWith(Code.COMMAND))
            {
                string command = code.Substring(Code.COMMAND.Length);
                if (OnCommandCode != null)
                    OnCommandCode(command);
            }
            else if (code.StartsWith(Code.WAIT_FRAMES))
            {
                float floatValue = 0;
                // Both wait prefixes are three characters long, so this strips "wf:".
                float.TryParse(code.Substring(Code.WAIT_SECONDS.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue);

                // Frames are turned into seconds at 60 per second: "[wf:30]" pauses 0.5 seconds.
                mWaitTime = floatValue / 60;
            }
            else if (code.StartsWith(Code.COLOR))
            {
                string color = code.Substring(Code.COLOR.Length);

                string[] split = color.Split( new char[1]{','});

                // The value must be exactly three comma-separated bytes, e.g. "[c:255,128,0]"; any
                // other shape or an unparseable part returns 0 and raises no event.
                if (split.Length == 3)
                {
                    byte red = 0, green = 0, blue = 0;

                    if (!byte.TryParse(split[0], out red))
                        return 0;

                    if(!byte.TryParse(split[1], out green))
                        return 0;

                    if(!byte.TryParse(split[2], out blue))
                        return 0;

                    if (OnColorChange != null)
                        OnColorChange(new Color(red,green,blue));

                    if (EmbedColorCodesOnText)
                    {
                        // Embeds a marker of '{', 'c', three characters whose code points are the
                        // red, green and blue bytes, and '}' into the written text.
                        WriteChar("{c" + (char)red + (char)green + (char)blue + "}");
                    }
                }
                else
                    return 0;
            }
            else
            {
                return 0;
            }

            return usedChars;
        }

        /// <summary>
        /// Setea las líneas a mostrar, la cadena puede usar texto con keywords ej: '[k:nombre_a_remplazar] algun texto mas'
        /// </summary>
        /// <param name="aString"></param>
        /// <param name="aKeywords"></param>
        public void SetString(string aString, IDictionary<string, string> aKeywords)
        {
            SetKeywords(aKeywords);
            SetString(aString);
        }

        /// <summary>
        /// Setea las líneas a mostrar, las keywords no serán remplazadas
        /// </summary>
        /// <param name="aString"></param>
        public void SetString(string aString)
        {
            // Stops any reading in progress; nothing advances until StartRead is called.
            mEnd = true;
            SetLinesFromString(aString);
            mRealCurrentColumn = mCurrentColumn = mCurrentLine = 0;
        }

        public void StartRead()
        {
            //limpiar variables
            mWait  = false;
            mWaitTime  = 0;
                
            //tiempo
            mTime = 0;
            mTotalTime = 0;

            mCharTime = 0.05f;
                
            //fila y columna actual
            mCurrentLine = 0;
            mRealCurrentColumn = 0;
            mCurrentColumn = 0;


            mEnd = false;
            mLastChar = ' ';

            // Writes or executes the first position at once, so SetString must have run before
            // this.
            ProcessCurrentChar();
        }

        public void SetKeywords(IDictionary<string, string> aKeywords)
        {
            this.rKeywords = aKeywords;
        }

        bool ProcessCurrentChar()
        {
            // If this position opens a code, the cursor is moved onto its last consumed character
            // and false is returned; otherwise the character is written and counted in Col.
            char c = mCodedString[mCurrentLine][mRealCurrentColumn];

            if (c == Code.START)
            {
                mRealCurrentColumn = ReadCodeAt(mRealCurrentColumn, mCurrentLine) - 1;

                return false;
            }
            else
            {
                mCurrentColumn++;
                mLastChar = c;
                WriteChar(mLastChar + "");
            }

            return true;
        }

        void WriteChar(string aChar)
        {
            mTextWrited += aChar;
            if (OnWrite != null)
                OnWrite(aChar);
        }

        string GetKeyword(string aCode)
        {
            // Length of "[k:", which is 3, the prefix cut from the front along with the final
            // character.
            int startLength = (Code.START + Code.KEYWORD).Length;
            
            string key = aCode.Substring( startLength, aCode.Length - startLength - 1); 

            if (rKeywords != null && rKeywords.ContainsKey(key))
            {
                return rKeywords[key];
            }
            else
            {
                // An unknown key is shown in double quotes: "[k:knight]" with no such entry
                // becomes "\"knight\"".
                return "\"" + key + "\"";
            }
        }

        void SetLinesFromString(string aString)
        {
            mTextWrited = "";

            mCodedString.Clear();
            mFinalLines.Clear();


            mCodedString.AddRange(aString.Split(new char[1] { '\n' }));

            //recorro strings buscando codigo y sustituyendo
            for (int i = 0; i < mCodedString.Count; i++)
            {
                // Each line gets its '\n' back, so the newline is written as a character when
                // reading reaches it.
                string line = mCodedString[i] + '\n';

                //obtengo todo el codigo
                int openCode = line.IndexOf(Code.START + Code.KEYWORD);
                while (openCode != -1)
                {
                    // Stored before GetCodeAt because that method reads from mCodedString, and the
                    // index from IndexOf must match the current text.
                    mCodedString[i] = line;
                    string code = GetCodeAt(openCode, i);

                    // Replace swaps every occurrence of the same code on the line at once.
                    line = line.Replace(code, GetKeyword(code));

                    openCode = line.IndexOf(Code.START + Code.KEYWORD);
                }


                mCodedString[i] = line;
            }

            foreach (string code in mCodedString)
            {
                mFinalLines.Add(GetCleanLine(code));
            }
        }

        public string GetLine(int aLine)
        {
            return mFinalLines[aLine];
        }

        public string GetAllText()
        {
            return mTextWrited;
        }

        /// <summary>
        /// Removes bracketed codes but keeps escaped brackets: "x[c:255,0,0]y" gives "xy" and
        /// "a[[b" gives "a[b".
        /// </summary>
        public static string GetCleanLine(string aLine)
        {
            bool inCode = false;
            bool charBefore = false;
            string cleanLine = "";

            for (int j = 0; j < aLine.Length; j++)
            {
                //si estoy dentro del codigo
                if (inCode)
                {
                    //salgo del codigo si lo cierro
                    if (aLine[j] == Code.END)
                        inCode = false;

                    //Caso especial de "]["
                    if (charBefore && aLine[j] == '[')
                    {
                        // Reached only when the character right after an opening '[' is another
                        // '[': one is kept and code mode ends.
                        cleanLine += aLine[j];
                        inCode = false;
                    }

                    charBefore = false;
                }
                else
                {
                    if (aLine[j] == Code.START)
                    {
                        inCode = true;
                        charBefore = true;
                    }
                    else
                    {
                        cleanLine += aLine[j];
                    }
                }

            }

            return cleanLine;
        }

        public int LineCount
        {
            get { return mFinalLines.Count; }
        }

        public bool IsWaiting
        {
            get { return mWait; }
        }

        public bool EndOfRead
        {
            get { return mEnd; }
        }

        /// <summary>
        /// Clears the flag returned by IsWaiting.
        /// </summary>
        public void Confirm()
        {
            mWait = false;
        }
    }
}
