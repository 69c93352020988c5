/*
 * A text-editing console for a small scripting language, drawn in a game window. It wraps a
 * TextField, turns queued key presses, key releases and typed characters into edits and cursor
 * moves, and draws the text with syntax colours, a selection or current-line highlight, a blinking
 * cursor and a line/column status bar. The constructor builds a SyntaxDefinition and hooks
 * RefreshTokenData to the field's OnModifyText, so the token array is rebuilt whenever the text
 * changes. Draw relies on mTextAreaUnitSize and mScroll, which only ProcessInput updates, so
 * ProcessInput should have run before Draw. Draw passes state to its per-character callbacks
 * through the mCurrent* fields, which it sets just before asking the TextField to call them.
 */
using GameTextEditor;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Tools
{
    /// <summary>
    /// ScriptConsole class
    /// </summary>
    public class ScriptConsole
    {
        /// <summary>
        /// Exposes the wrapped field so callers can reach it directly, for example to undo or read
        /// the cursor.
        /// </summary>
        public TextField TextField { get { return mTextField; } }
        private TextField mTextField;
        private ImageFont mFont;
        public Rectangle DrawZone;
        /// <summary>
        /// Set on a Shift press event and cleared on its release rather than polled; the
        /// cursor-move calls take it as the extend-selection flag.
        /// </summary>
        private bool mShift;
        /// <summary>
        /// Local copy of the last copied or cut text; paste falls back to it only when the app's
        /// "paste" event returns null.
        /// </summary>
        private string mClipboard = null;
        /// <summary>
        /// Sum of all deltas, which drives the colour pulses in Draw. mCursorTime is reset to 0 on
        /// every key press, so the cursor shows at once after typing.
        /// </summary>
        private float mTime = 0;
        private float mCursorTime = 0;

        // Colors
        public Color ColorBackground1 = Palette.BLACK,ColorBackground2 = new Color(0,0,12);
        public Color ColorSelection1 = Palette.VERY_DARK_SKYBLUE, ColorSelection2 = Palette.DARK_SKYBLUE;
        public Color ColorOutline = Palette.LIGHT_GRAY;
        public Color ColorLineNumber = Palette.DARK_RED;
        public Color ColorCursor = Palette.WHITE;
        public Color ColorCodeSelectedLine = Palette.DARK_VIOLET;
        public Color ColorCodeDefault = Palette.WHITE;
        public Color ColorCodeComment = Palette.DARK_SKYBLUE;
        public Color ColorCodeKeyword = Palette.LIGHT_BLUE;
        public Color ColorCodeString = Palette.GREEN;
        public Color ColorCodeNumber =  Palette.ORANGE;
        public Color ColorCodeAssignator = Palette.RED;
        public Color ColorCodeComparator = Palette.LIGHT_GREEN;
        public Color ColorCodeSeparator = Palette.GRAY;
        public Color ColorCodeParentesis = Palette.WHITE;
        /// <summary>
        /// Each pair ending in 1 and 2 is blended over time in Draw or PrintEvent instead of being
        /// used as a fixed colour.
        /// </summary>
        public Color ColorCodeToDo1 = Palette.MAGENTA, ColorCodeToDo2 = Palette.LIGHT_MAGENTA;
        public Color ColorCodeReadonlyVariable1 = Palette.SKYBLUE, ColorCodeReadonlyVariable2 = Palette.WHITE;
        public Color ColorCodeReadonlyFunction1 = Palette.YELLOW, ColorCodeReadonlyFunction2 = Palette.WHITE;
        public Color ColorCodeError1 = Palette.RED, ColorCodeError2 = Palette.DARK_RED;

        /// <summary>
        /// Checked in OnInputChar each time a character is typed.
        /// </summary>
        public bool AutoCompleteQuotes = true;
        public bool AutoCompleteBrackets = true;
        public bool AutoCompleteParentesis = true;

        /// <summary>
        /// Blended colours recomputed at the start of every Draw from the timer and the matching
        /// colour pairs.
        /// </summary>
        private Color mColorSelection, mColorToDo, mColorError;

        // Colorizer
        /// <summary>
        /// SyntaxColorTokens enumerator
        /// </summary>
        private enum TOKENS
        {
            /// <summary>
            /// Each value is cast to int and used as the token id given to SyntaxDefinition;
            /// TokenChangeEvent casts the ids back, so both ends stay in step through this enum.
            /// </summary>
            READONLY_INCORRECT,
            READONLY_VARIABLE,
            READONLY_FUNCTION,
            STRINGS,
            COMMENTS,
            ASSIGNATORS,
            COMPARATORS,
            NUMBERS,
            PARENTESIS,
            TODO,
            PREPROCESSOR,
            KEYWORDS,
            SEPARATORS
        }

        /// <summary>
        /// Holds the output of GenerateTokenizationArray for the current text and is handed to
        /// CallDrawEvents; it is rebuilt on every text change.
        /// </summary>
        private TokenData[] mTokenData = null;

        private SyntaxDefinition mSyntax;

        // Position
        private Coord2D mScroll = new Coord2D();
        /// <summary>
        /// Visible text area in characters, minus 2 for margins. Example: a 400 px wide zone with 8
        /// px characters gives 400/8-2 = 48 columns.
        /// </summary>
        private Coord2D mTextAreaUnitSize = new Coord2D();
        /// <summary>
        /// Scratch values read by the draw callbacks; they hold meaning only while Draw is running.
        /// </summary>
        private int mCurrentSelectionStart, mCurrentSelectionEnd;
        private Color mCurrentDrawColor;
        private Coord2D mCurrentDrawPos;
        private Painter mCurrentPainter;
        private float mCurrentTimeValue;

        /// <summary>
        /// The hook is attached after Initialize and the syntax is built last. InitializeSyntax
        /// then tokenizes the initial text itself.
        /// </summary>
        public ScriptConsole(ImageFont aFont, string aInitialText, string[] aReadonlyFunctions, string[] aReadonlyValues,  bool aUseHistoryStates = false)
        {
            mFont = aFont;
            mTextField = new TextField();
            mTextField.Initialize(aInitialText, aUseHistoryStates);
            mTextField.OnModifyText = RefreshTokenData;
            InitializeSyntax(aReadonlyFunctions, aReadonlyValues);
        }

        private void InitializeSyntax(string[] aReadonlyFunctions, string[] aReadonlyValues)
        {
            mSyntax = new SyntaxDefinition("\"!@#%^&*()-+={}[]|\\:;,'?/><~` \n");
            mSyntax.AddToken((int)TOKENS.PREPROCESSOR, new SyntaxDefinition.Sector("#", "\n"));
            mSyntax.AddTokens((int)TOKENS.COMMENTS,new SyntaxDefinition.Sector("//", "\n"),new SyntaxDefinition.Sector("/*", "*/"));
            mSyntax.AddTokens((int)TOKENS.STRINGS,new SyntaxDefinition.StringToken(true, true));
            mSyntax.AddToken((int)TOKENS.TODO, new SyntaxDefinition.Sector("//TODO:", "\n"));
            mSyntax.AddToken((int)TOKENS.NUMBERS, new SyntaxDefinition.FloatNumberToken());
            // Words that start with "$" get READONLY_INCORRECT, which TokenChangeEvent draws in
            // the pulsing error colour. PREPROCESSOR sectors from "#" to end of line get that
            // colour as well.
            mSyntax.AddToken((int)TOKENS.READONLY_INCORRECT, new SyntaxDefinition.PrefixWordToken("$"));
            mSyntax.AddKeywords((int)TOKENS.KEYWORDS, "if","else","repeat","end","true","false","iterate","iterator_value");
            mSyntax.AddKeywords((int)TOKENS.ASSIGNATORS, "+=", "-=", "%=", "/=", "*=", "=");
            mSyntax.AddKeywords((int)TOKENS.COMPARATORS, "==", "!=", ">=", "<=", "+", "-", "/", "*", ">", "<","%");
            mSyntax.AddKeyChars((int)TOKENS.PARENTESIS, "{}()[]");
            mSyntax.AddKeyChars((int)TOKENS.SEPARATORS, ";,");

            // Either host-supplied name list may be null and is then skipped, leaving only the
            // built-in tokens.
            if (aReadonlyFunctions != null)
                mSyntax.AddKeywords((int)TOKENS.READONLY_FUNCTION, aReadonlyFunctions);
            if (aReadonlyValues != null)
                mSyntax.AddKeywords((int)TOKENS.READONLY_VARIABLE, aReadonlyValues);

            RefreshTokenData();

        }

        private void RefreshTokenData()
        {
            mTokenData = mSyntax.GenerateTokenizationArray(mTextField.Text);
        }

        /// <summary>
        /// Handles all queued keyboard input and then updates the visible area and scroll offset.
        /// Key presses run before releases and typed characters, so a Shift press in the same batch
        /// already applies to arrow keys.
        /// </summary>
        public void ProcessInput(float aDelta)
        {
            // Timers
            mTime += aDelta;
            mCursorTime += aDelta;

            // Set by any key event, including releases and keys that change nothing. Scrolling is
            // therefore re-checked after any input but skipped on idle frames.
            bool modified = false;
            // Keys
            while(Keyboard.HasPressedKeys)
            {
                mCursorTime = 0;
                OnInputKeyPressed(Keyboard.NextPressedKey);
                Keyboard.ConsumeNextPressedKey();
                modified = true;
            }
            while(Keyboard.HasReleasedKeys)
            {
                OnInputKeyReleased(Keyboard.NextReleasedKey);
                Keyboard.ConsumeNextReleasedKey();
                modified = true;
            }
            while(Keyboard.HasTypedChars)
            {
                // Only the first character of each typed string is used.
                OnInputChar(Keyboard.GetNextTypedChar()[0]);
                Keyboard.ConsumeNextTypedChar();
                modified = true;
            }
            
            // Check limits
            mTextAreaUnitSize.X = DrawZone.Width / mFont.CharSize.X - 2;
            mTextAreaUnitSize.Y = DrawZone.Height / mFont.CharSize.Y - 2;

        
            // Scroll limit
            if (modified)
            {

                // Scrolls only as far as needed to keep the cursor visible. Example: with 48
                // columns and mScroll.X 0, a cursor at column 50 gives 50 > 48, so mScroll.X
                // becomes 2. Moving back to column 1 gives 1 < 2, so mScroll.X becomes 1.
                Coord2D cursorTextPosition = mTextField.GetColumnAndLineByCharacterIndex(mTextField.Cursor);

                if (cursorTextPosition.X > (mTextAreaUnitSize.X + mScroll.X))
                    mScroll.X = cursorTextPosition.X - mTextAreaUnitSize.X;
                if (cursorTextPosition.X < (mScroll.X))
                    mScroll.X = cursorTextPosition.X;

                if (cursorTextPosition.Y > (mTextAreaUnitSize.Y + mScroll.Y))
                    mScroll.Y = cursorTextPosition.Y - mTextAreaUnitSize.Y;
                if (cursorTextPosition.Y < (mScroll.Y))
                    mScroll.Y = cursorTextPosition.Y;
            }
        }

        private void OnInputKeyPressed(Key k)
        {   
            if (k == Key.LShift || k == Key.RShift)
                mShift = true;


            switch (k)
            {
                case Key.Up:
                { mTextField.MoveCursorVertical(-1,mShift); break; }
                case Key.Down:
                { mTextField.MoveCursorVertical(1, mShift); break;  }
                case Key.Left:
                { mTextField.MoveCursor(-1, mShift); break; }
                case Key.Right:
                { mTextField.MoveCursor(1, mShift); break; }
                case Key.Enter:
                {
                    // The new line copies the current line's leading spaces. If the character just
                    // before the selection start is '{', three more spaces are added. Example:
                    // after "   if(x){" Enter writes a newline and 6 spaces.
                    string ident = GetCurrentIdent();   
                    bool flag = false; 
                    if(mTextField.GetSelectionStart()>0 && mTextField.Text[mTextField.GetSelectionStart()-1] == '{')
                    {
                        ident+="   ";
                        mTextField.WriteText("\n"+ident,false);
                        
                        flag = true;
                    }
                    // The flag makes sure only one newline is written, whichever branch ran.
                    if(!flag)
                        mTextField.WriteText("\n" + ident, false);
                        
                break; }

                case Key.Backspace:
                { mTextField.Backspace(); break; }
                case Key.Delete: 
                { mTextField.Delete(); break; }

                case Key.Tab:
                {
                    // col0 and col1 hold the line numbers (Y) of the selection start and end, so
                    // the loop visits every line the selection touches.
                    Coord2D textLocation1 = mTextField.GetColumnAndLineByCharacterIndex(mTextField.GetSelectionStart());
                    int col0 = textLocation1.Y;
                    Coord2D textLocation2 = mTextField.GetColumnAndLineByCharacterIndex(mTextField.GetSelectionEnd());
                    int col1 = textLocation2.Y;
                    for(int col = col0; col <= col1; col++)
                    {
                        // Shift+Tab selects the first three characters of the line and deletes
                        // them only when they are exactly three spaces. Otherwise it puts the
                        // cursor back at the start of the line, leaving the text unchanged.
                        if (mShift)
                        {
                            mTextField.SetCursorAt(0, col,false);
                            mTextField.MoveCursor(3, true);

                            if (mTextField.GetSelectedText() == "   ")
                                mTextField.Delete();
                            else
                                mTextField.SetCursorAt(0, col, false);
                        }
                        else
                        {
                            // For a single line the three spaces go in at the cursor. For several
                            // lines the cursor first moves to column 0 of each line, so every line
                            // is indented.
                            if (col0 != col1)
                                mTextField.SetCursorAt(0, col, false);
                            mTextField.WriteText("   ", false);
                        }
                    }

                break; }

                case Key.Home:
                { mTextField.MoveCursor(-mTextField.GetCurrentColumnByCharacterIndex(mTextField.Cursor), mShift); break; }
                case Key.End:
                { mTextField.MoveCursorToEndOfLine(mShift); break; }
                case Key.PageUp:
                { mTextField.MoveCursorVertical(-mTextAreaUnitSize.Y, mShift); break; }
                case Key.PageDown:
                { mTextField.MoveCursorVertical(mTextAreaUnitSize.Y, mShift); break; }

                case Key.C: // COPY
                {
                    // Needs Ctrl held. An empty selection leaves the clipboard unchanged. The text
                    // is also passed to the app through a "copy:" event.
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                    {   
                        string selection = mTextField.GetSelectedText();
                        if(selection != "")
                        {
                            mClipboard = selection;
                            App.Inst.CallEvent("copy:" + mClipboard);
                        }
                    }
                break; 
                }
                case Key.X: // CUT
                {
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                    {   
                        string selection = mTextField.GetSelectedText();
                        if(selection != "")
                        {
                            mClipboard = selection;
                            App.Inst.CallEvent("copy:" + mClipboard);
                            // Stores the selection exactly as Copy does before calling Delete on
                            // the field.
                            mTextField.Delete();
                        }
                    }
                break; 
                }
                case Key.V: // PASTE
                {
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                    {
                        // The app's "paste" result takes priority; mClipboard is used only when
                        // the event returns null. Nothing is written when both are null.
                        object temp = App.Inst.CallEvent("paste");
                        if(temp != null)
                            mTextField.WriteText(temp.ToString(),false);
                        else if(mClipboard != null)
                            mTextField.WriteText(mClipboard,false);
                    }
                break; }

                case Key.Z: // UNDO
                {
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                        mTextField.Undo();
                break; }
                case Key.Y: // REDO
                {
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                        mTextField.Redo();
                break; }

                case Key.S: // SAVE
                {
                    if (Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                        mTextField.NotifySave();
                break; }

                case Key.A: // ALL
                { 
                    if(Keyboard.IsDown(Key.LControl) || Keyboard.IsDown(Key.RControl))
                    {   // Select all
                        // Anchor at 0, then extend to the end, so the whole text becomes the
                        // selection.
                        mTextField.SetCursor(0,false);
                        mTextField.SetCursor(mTextField.Text.Length,true);
                    }
                      
                break; }

                default: break;
            }
        }

        /// <summary>
        /// Only Shift releases matter; all other keys are ignored here.
        /// </summary>
        private void OnInputKeyReleased(Key k)
        {   
            if (k == Key.LShift || k == Key.RShift)
                mShift = false;
            
        }

        public string GetCode()
        {
            return mTextField.Text;
        }

        // Draw

        public void Draw(Painter g, float aAlpha)
        {
            float aTimer = mTime;
            mCurrentTimeValue = aTimer;
            mColorSelection = Color.BlendTint(ColorSelection1, ColorSelection2, 0.5f + MathBasics.Sin(aTimer*4) * 0.5f);
            mColorError = Color.BlendTint(ColorCodeError1, ColorCodeError2, 0.5f + MathBasics.Sin(aTimer*16) * 0.5f);
            mColorToDo = Color.BlendTint(ColorCodeToDo1, ColorCodeToDo2,0.5f + MathBasics.Sin(aTimer*16) * 0.5f);

            // Draw outline
            g.DrawRectangleOutline(DrawZone, ColorOutline, aAlpha * 0.9f);
            // The background is inset by 1 px on each side so the outline stays visible.
            g.DrawGradient(DrawZone.X + 1, DrawZone.Y + 1, DrawZone.Width - 2, DrawZone.Height - 2, true, ColorBackground1, ColorBackground2, aAlpha * 0.9f);

            mCurrentPainter = g;
            // Text starts one character width right of and half a character height below the
            // zone's top-left corner. The cursor, highlights and characters are all placed from
            // this origin.
            mCurrentDrawPos = DrawZone.TopLeft;
            mCurrentDrawPos.Add(mFont.CharSize.X, mFont.CharSize.Y / 2);

            mCurrentSelectionStart = mTextField.GetSelectionStart();
            mCurrentSelectionEnd = mTextField.GetSelectionEnd();

            // Cursor equal to anchor means no selection, so the cursor line gets a faint band. A
            // ripple outline is drawn over it: val eases from 0 to 1 every half second, the
            // outline uses Rectangle.Constrain(rec, -4*val) in additive blending, and its alpha
            // falls as 1-val.
            if (mTextField.Cursor == mTextField.SelectionAnchor)
            {
                Coord2D cursorTextPosition = mTextField.GetColumnAndLineByCharacterIndex(mTextField.Cursor);
                int unitY = cursorTextPosition.Y - mScroll.Y;
                Rectangle rec = new Rectangle(DrawZone.X + mFont.DefaultChar.Width / 2, mCurrentDrawPos.Y + unitY * mFont.CharSize.Y, DrawZone.Width - mFont.DefaultChar.Width, mFont.DefaultChar.Height);
                g.DrawGradient(rec.X, rec.Y, rec.Width, rec.Height, false, ColorCodeSelectedLine, Color.Transparent, aAlpha * 0.125f);
                g.DrawRectangleOutline(rec, ColorCodeSelectedLine, aAlpha * 0.25f);

                float val = Interpolation.EaseOutQuad((aTimer * 2) % 1);
                g.AddBlendModeChange(BLEND_MODE.ADD);
                g.DrawRectangleOutline(Rectangle.Constrain(rec, (int)(-4 * val)), ColorCodeSelectedLine, aAlpha * (1 - val) * 1);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);
            }
            else
            {   
                // Row range runs from mScroll.Y to one past the visible rows, and columns run
                // across the visible width; PrintSelectionEvent is the callback.
                mTextField.CallSelectionDrawEvents(mScroll.Y,mTextAreaUnitSize.Y + mScroll.Y+1,
                    mScroll.X,mTextAreaUnitSize.X + mScroll.X, PrintSelectionEvent,aAlpha);
                
            }   
            // Passes the token array so each character's token is known. TokenChangeEvent sets the
            // colour and PrintEvent draws the glyph.
            mTextField.CallDrawEvents(mScroll.Y, mTextAreaUnitSize.Y + mScroll.Y + 1, 
                mScroll.X, mTextAreaUnitSize.X + mScroll.X, TokenChangeEvent, PrintEvent, aAlpha, mTokenData);

            // The cursor position is made view-relative to place the cursor line, then mScroll is
            // added back so the status bar shows absolute values.
            Coord2D finalLocation = mTextField.GetColumnAndLineByCharacterIndex(mTextField.Cursor);

            finalLocation -= mScroll;
            
            // Blinks with a 0.5 s period, shown for the first 0.25 s. mCursorTime is reset on key
            // presses, so the cursor appears at once while typing.
            if (mCursorTime % 0.5f < 0.25f)
            {
                mCurrentDrawPos.Add(finalLocation * mFont.CharSize);
                g.DrawVLine(mCurrentDrawPos.X, mCurrentDrawPos.Y, mFont.DefaultChar.Height, ColorCursor, aAlpha);
            }

            finalLocation += mScroll;

            string endLine = " Ln:" + (finalLocation.Y+1) + " | Col:" + (finalLocation.X+1) + " | Ch:" + (mTextField.Cursor+1) +" ";

            Coord2D textDrawLocation = DrawZone.BottomLeft;
            textDrawLocation.Y -= 1;
            // The status bar is shifted right by up to 32 px as aAlpha drops, reaching its resting
            // place at alpha 1.
            textDrawLocation.X += (int)((1 - aAlpha) * 32);

            Coord2D textSize = mFont.MeasureString(endLine);
            textSize.Y += 4;

            g.DrawGradient(textDrawLocation.X, textDrawLocation.Y, textSize.X, textSize.Y,true,ColorSelection1,ColorSelection2, 
                aAlpha * 0.8f);

            g.DrawRectangleOutline(new Rectangle(textDrawLocation.X, textDrawLocation.Y, textSize.X, textSize.Y),
            ColorOutline, aAlpha);

            textDrawLocation.Y += 2;
            g.DrawText(endLine, mFont, textDrawLocation.ToVector2D(), 0, ColorCodeDefault, aAlpha);

        }

        /// <summary>
        /// Fills a cell only for character ids in the half-open range [start, end), so the
        /// character at the selection end is not highlighted.
        /// </summary>
        private void PrintSelectionEvent(int aCol, int aLine, char aCharacter, int aCharId, float aAlpha)
        {
            if (aCharId >= mCurrentSelectionStart && aCharId < mCurrentSelectionEnd)
            {
                Coord2D exactLocation = mCurrentDrawPos;
                exactLocation.Add(mFont.CharSize * new Coord2D(aCol, aLine));

                mCurrentPainter.DrawRectangle(new Rectangle(exactLocation.X, exactLocation.Y + 1,
                mFont.DefaultChar.Width, mFont.DefaultChar.Height - 2), mColorSelection, aAlpha);
            }
        }

        /// <summary>
        /// The colour comes from mCurrentDrawColor, set by the latest TokenChangeEvent, and
        /// newlines draw nothing. Read-only names override it with a wave that runs along col+line.
        /// </summary>
        private void PrintEvent(int aCol, int aLine, char aCharacter, int aTokenId, int aCharId, float aAlpha)
        {
            if (aCharacter == '\n')
                return;

            Coord2D exactLocation = mCurrentDrawPos;
            exactLocation.Add(mFont.CharSize * new Coord2D(aCol, aLine));

            Color charColor = mCurrentDrawColor;
            float shiftValue = MathBasics.Sin(mCurrentTimeValue * 10 + 0.4f * aCol) * 2;

            if (aTokenId == (int)TOKENS.READONLY_FUNCTION)
                charColor = Color.BlendTint(ColorCodeReadonlyFunction2, ColorCodeReadonlyFunction1,
                    Interpolation.EaseInSin(0.5f + MathBasics.Sin(mCurrentTimeValue * 4 - 0.25f * (aCol + aLine)) * 0.5f));
            else if (aTokenId == (int)TOKENS.READONLY_VARIABLE)
                charColor = Color.BlendTint(ColorCodeReadonlyVariable2, ColorCodeReadonlyVariable1,
                    Interpolation.EaseInSin(0.5f + MathBasics.Sin(mCurrentTimeValue * 4 - 0.25f * (aCol + aLine)) * 0.5f));
            else if (aTokenId == (int)TOKENS.STRINGS)
                    mCurrentPainter.DrawRectangle(new Rectangle(exactLocation.X, exactLocation.Y + 1, mFont.DefaultChar.Width, mFont.DefaultChar.Height - 2), charColor,aAlpha * 0.125f);
            else if (aTokenId == (int)TOKENS.TODO){
                mCurrentPainter.DrawRectangle(new Rectangle(exactLocation.X, exactLocation.Y + 1, mFont.DefaultChar.Width, mFont.DefaultChar.Height - 2), charColor,aAlpha * 0.125f);
                exactLocation.Y+= (int)shiftValue;
            }


            mCurrentPainter.DrawImage(mFont.GetImage(aCharacter), exactLocation.X, exactLocation.Y, 1, 1,
                0, charColor, aAlpha);
        }

        private void TokenChangeEvent(int aNewTokenId)
        {
            if (aNewTokenId == -1)
            {
                mCurrentDrawColor = ColorCodeDefault;
                return;
            }

            switch ((TOKENS)aNewTokenId)
            {
                case TOKENS.READONLY_INCORRECT: mCurrentDrawColor = mColorError; break;
                case TOKENS.READONLY_FUNCTION: mCurrentDrawColor = ColorCodeReadonlyFunction1; break;
                case TOKENS.READONLY_VARIABLE: mCurrentDrawColor = ColorCodeReadonlyVariable1; break;

                case TOKENS.STRINGS: mCurrentDrawColor = ColorCodeString; break;
                case TOKENS.COMMENTS: mCurrentDrawColor = ColorCodeComment; break;
                case TOKENS.ASSIGNATORS: mCurrentDrawColor = ColorCodeAssignator; break;
                case TOKENS.COMPARATORS: mCurrentDrawColor = ColorCodeComparator; break;
                case TOKENS.NUMBERS: mCurrentDrawColor = ColorCodeNumber; break;
                case TOKENS.PARENTESIS: mCurrentDrawColor = ColorCodeParentesis; break;
                case TOKENS.TODO: mCurrentDrawColor = mColorToDo; break;
                case TOKENS.PREPROCESSOR: mCurrentDrawColor = mColorError; break;
                case TOKENS.KEYWORDS: mCurrentDrawColor = ColorCodeKeyword; break;
                case TOKENS.SEPARATORS: mCurrentDrawColor = ColorCodeSeparator; break;
            }
        }

       

        /// <summary>
        /// Characters the font cannot draw are dropped. Any inserted closing character is followed
        /// by a cursor move back, so the cursor ends between the pair.
        /// </summary>
        private void OnInputChar(char ch)
        {
            if (mFont.ContainsChar(ch))
            {
                mTextField.WriteText(ch.ToString(), false);
                if (AutoCompleteParentesis)
                {
                    if( ch == '(')
                    {
                        mTextField.WriteText(")", false);
                        mTextField.MoveCursor(-1, false);
                    }
                }
                if (AutoCompleteBrackets)
                {
                    if( ch == '{')
                    {
                        // Typing '{' writes a newline, the current indent and '}', then moves back
                        // to the end of the brace line. It then simulates Enter, which sees '{'
                        // before the cursor and adds three spaces. Example: "{" on an unindented
                        // line becomes "{", "   " and "}" on three lines, with the cursor on the
                        // middle one.
                        mTextField.WriteText("\n" + GetCurrentIdent() + "}", false);
                        mTextField.MoveCursorVertical(-1, false);
                        mTextField.MoveCursorToEndOfLine(false);
                        OnInputKeyPressed(Key.Enter);
                    }
                }
                if (AutoCompleteQuotes)
                {
                    if( ch == '\"' )
                    {
                        mTextField.WriteText("\"",false);
                        mTextField.MoveCursor(-1,false);
                    }
                    else if( ch == '\'')
                    {
                        mTextField.WriteText("'", false);
                        mTextField.MoveCursor(-1, false);
                    }
                }
            }
        }

        /// <summary>
        /// Counts spaces from the start of the cursor's line until the first other character or the
        /// end of the text, and returns that many spaces. Tabs are not counted, and an empty line
        /// gives "".
        /// </summary>
        private string GetCurrentIdent()
        {
            string ident = "";
            for(int i=mTextField.GetCharacterIndexByLine(mTextField.GetColumnAndLineByCharacterIndex(mTextField.Cursor).Y);i<mTextField.Text.Length;i++)
            {
                if(mTextField.Text[i]!=' ')
                    break;
                ident+=" ";
            }
            return ident;
        }

        /// <summary>
        /// Replaces the text by selecting all and writing over it, rather than assigning it
        /// directly, so the change goes through the TextField's normal editing calls.
        /// </summary>
        internal void SetCode(string aCode)
        {
            mTextField.SetCursor(0, false);
            mTextField.SetCursor(mTextField.Text.Length, true);
            mTextField.WriteText(aCode, false);
        }
    }
}
