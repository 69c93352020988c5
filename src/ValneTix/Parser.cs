/*
 * Turns source text into a CompiledCode statement tree in stages that must run in order. A
 * one-pass, character-driven state machine in ParseString splits the text into CodeFragment
 * tokens, stored in mAllCodeFragments. RepairDependentFragments then retypes names that precede an
 * assignator or "(". MakeSubList copies the meaningful tokens into mCodeFragments, and
 * CheckSintaxis validates bracket balance and token placement. Recursive Compose methods then
 * build Statement objects from mCodeFragments, sharing one ref int cursor: each consumes its own
 * fragments and leaves the cursor on the first fragment it did not use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValneTix
{
    /// <summary>
    /// Holds the fragments of the most recent ParseString call. Both lists are cleared when a parse
    /// starts, so an instance reflects only its last input, and WriteCode shows that input's
    /// tokens.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Every fragment the tokenizer produced, including comments and unrecognized text.
        /// RepairDependentFragments and CheckSintaxis work on this list.
        /// </summary>
        private List<CodeFragment> mAllCodeFragments = new List<CodeFragment>();
        /// <summary>
        /// Filtered copy built by MakeSubList, without comments, WTF fragments or repeated
        /// separators. All Compose methods index into this list through a shared ref cursor.
        /// </summary>
        private List<CodeFragment> mCodeFragments    = new List<CodeFragment>();

        /// <summary>
        /// Spellings of the assignment tokens. IsAssignator also accepts "*=", which has no
        /// constant here.
        /// </summary>
        public static class Assignators
        {
            public const string DIRECT    = "=";
            public const string PLUS      = "+=";
            public const string SUSTRACT  = "-=";
            public const string DIVIDE    = "/=";
            public const string MODULE    = "%=";
        }

        /// <summary>
        /// Named spellings of the comparison and logic tokens. The tokenizer and the Is...Operator
        /// checks compare against literal strings instead of these constants.
        /// </summary>
        public static class Operators
        {
            public static class Logic
            {
                public const string NOT = "!";
                public const string AND = "&&";
                public const string OR = "||";
                public const string XOR = "^";
            }

            public const string EQUALS       = "==";
            public const string DIFFERENT    = "!=";
            public const string GREATER      = ">";
            public const string SMALLER      = "<";
            public const string GREATER_EQUALS = ">=";
            public const string SMALLER_EQUALS = "<=";
        }

        public static readonly string[] SEPARATORS = new string[]{ "\n", ";" };

        /// <summary>
        /// Only two of the eight words that IsKeyWord recognizes have constants here.
        /// </summary>
        public static class Keywords
        {
            public const string IF = "if";
            public const string ELSE = "else";
        }

        public Parser()
        {
        }

        /// <summary>
        /// Tokenizes aString, starting the position count at aInitialLine and aInitialColumn, then
        /// runs retyping, filtering, checking and statement building. For example, "x = 1;" yields
        /// VAR_ASSIGN "x", ASSIGNATOR "=", NUMBER "1" and SEPARATOR ";", which become a single
        /// StatementVariableAssign. Malformed strings, numbers, escapes and brackets throw.
        /// </summary>
        public CompiledCode ParseString(string aString, int aInitialLine = 1, int aInitialColumn = 1, string aSrcName = "")
        {
            // Reset both lists so fragments from an earlier parse do not leak into this one.
            mCodeFragments.Clear ();
            mAllCodeFragments.Clear ();

            // Tokenizer states; only their distinctness matters. START reads the first character
            // of a token, and the other modes accumulate characters into buffer until one ends the
            // token.
            const int kModeSTART            = 0;
            const int kModeKEY_WORD         = 1;
            const int kModeSTRING_VALUE     = 2;
            const int kModeOPERATOR         = 4;
            const int kModeNUMBER_VALUE     = 3;
            const int kModeCOMMENT_LINE     = 5;
            const int kModeCOMMENT_BLOCK    = 6;

            int mode = kModeSTART;
            // Text of the token being read. It includes the character that began the token,
            // because every iteration that does not continue appends ch at the bottom of the loop.
            string buffer = "";
            bool mIsEscappingString = false;
            // Set once the current number contains a '.', so that a second '.' throws.
            bool mIsNumberWithComma = false;

            int mInitLine = aInitialLine;
            int mInitCol = aInitialColumn;

            // Position of ch. It advances after each consumed character, and a newline moves it to
            // column 1 of the next line. Iterations that step back with --i skip this update, so
            // the reprocessed character keeps its position.
            int col = mInitCol;
            int line = mInitLine;

            // Position where the current token started. It is captured in START and used as the
            // reported position of most fragments.
            int stringInitLine = line;
            int stringInitCol = col;

            // Quote that opened the current string. Only the same quote, or a newline, closes it,
            // so 'a"b' is one string.
            char stringStartCharacter = '"';

            // Run of characters that no rule recognizes. It is emitted as one WTF fragment when
            // the next recognized token begins, at that token's position.
            string unknowBuffer = "";

            for (int i = 0; i < aString.Length; i++)
            {
                char ch = aString [i];
                // Set when START emits a one-character token itself; such a token must also flush
                // unknowBuffer.
                bool changedModeOnInterval = false;
                switch (mode) {
                case kModeSTART:
                    buffer = "";

                    stringInitCol = col;
                    stringInitLine = line;

                    changedModeOnInterval = false;

                    // A letter, '_' or '$' starts a word. Continuation, checked in KEY_WORD,
                    // accepts only letters, digits and '_'.
                    if (char.IsLetter (ch) || ch == '_' || ch == '$') {
                        mode = kModeKEY_WORD;
                    } else if (ch == '"' || ch == '\'') { //Start string
                        stringStartCharacter = ch;
                        mode = kModeSTRING_VALUE;
                    } else if (char.IsNumber (ch)) {
                        mode = kModeNUMBER_VALUE;
                        mIsNumberWithComma = false;
                    } else if (ch == '.') { //Start float number
                        mode = kModeNUMBER_VALUE;
                        mIsNumberWithComma = true;
                    } else if (ch == '(' || ch == ')') {
                        changedModeOnInterval = true;
                        AddCodeFragment (CodeFragment.ValueType.PARENTESIS, ch.ToString(), line, col);
                    } else if (ch == '{' || ch == '}') {
                        changedModeOnInterval = true;
                        AddCodeFragment (CodeFragment.ValueType.BLOCK, ch.ToString(), line, col);
                    } else if (ch == ',') {
                        changedModeOnInterval = true;
                        AddCodeFragment (CodeFragment.ValueType.COMMA, ch.ToString(), line, col);
                    } else if (IsOperator (ch)) {
                        mode = kModeOPERATOR;
                    } else if (ch == ';') {
                        changedModeOnInterval = true;
                        AddCodeFragment (CodeFragment.ValueType.SEPARATOR, ch.ToString(), line, col);
                    } else if (ch != ' ' && ch != '\n' && ch != '\t' && ch != '\r') {
                        unknowBuffer += ch;
                    }

                    // A recognized token has begun, so any pending unknown text is emitted before
                    // that token's fragment is completed.
                    if (changedModeOnInterval || mode != kModeSTART) {
                        if (unknowBuffer != "" && !string.IsNullOrEmpty(unknowBuffer)) {
                            AddCodeFragment (CodeFragment.ValueType.WTF, unknowBuffer, line, col);
                        }
                        unknowBuffer = "";
                    }
                    break;

                case kModeKEY_WORD:
                    // The word ends at the first character that cannot continue it, and the word's
                    // text decides between KEY_WORD and WORD.
                    if (!char.IsLetterOrDigit (ch) && ch != '_') {
                        AddCodeFragment (IsKeyWord (buffer) ? CodeFragment.ValueType.KEY_WORD : CodeFragment.ValueType.WORD, buffer, line, stringInitCol);
                        mode = kModeSTART;
                        // Stepping back makes the terminating character be read again in START,
                        // where it begins the next token. The continue skips the buffer append and
                        // the position update for it.
                        --i;
                        continue;
                    }
                    break;

                case kModeSTRING_VALUE:
                    // After a backslash only n, t, a double quote or a single quote is accepted,
                    // and any other character throws. Both characters stay in buffer as written,
                    // so "a\nb" keeps a backslash and an n, and an escaped quote does not end the
                    // string.
                    if (mIsEscappingString) {
                        switch (ch) {
                        case 'n':
                        case 't':
                        case '"':
                        case '\'':
                            break;
                        default:
                            throw new Exception ("Invalid escape sequence. At line: " + line + " col: " + col);
                        }
                        mIsEscappingString = false;
                    } else if (ch == '\\') {
                        mIsEscappingString = true;
                    } else if (ch == stringStartCharacter || ch == '\n') {
                        AddCodeFragment (CodeFragment.ValueType.STRING, buffer + ch, line, stringInitCol);
                        mode = kModeSTART;
                    }
                    break;

                case kModeOPERATOR:
                    if (buffer == "/") {
                        if (ch == '/') {
                            mode = kModeCOMMENT_LINE;
                            --i;
                            continue;
                        } else if (ch == '*') {
                            mode = kModeCOMMENT_BLOCK;
                            // A block comment may span lines, so its start line is kept for
                            // reporting.
                            stringInitLine = line;
                            --i;
                            continue;
                        }
                    }

                    // Operator characters accumulate greedily. The token ends at any non-operator
                    // character, or at '-' or '!' after a complete assignator or comparison. So
                    // "x=-1" splits into "=" and "-", while "+-" stays one token, which
                    // CheckSintaxis then rejects as an unknown operator.
                    if (!IsOperator (ch) || ((ch == '-' || ch == '!') && (IsAssignator (buffer) || IsComparativeOperator (buffer)))) {
                        // The accumulated text alone decides the type: the six assignment
                        // spellings become ASSIGNATOR, and everything else becomes OPERATOR.
                        AddCodeFragment (IsAssignator(buffer) ? CodeFragment.ValueType.ASSIGNATOR : CodeFragment.ValueType.OPERATOR, buffer,
                            line, stringInitCol);
                        mode = kModeSTART;
                        --i;
                        continue;
                    }
                    break;

                case kModeNUMBER_VALUE:
                    // Digits extend the number; a '.' is allowed once; any other character ends
                    // it.
                    if (!char.IsNumber (ch))
                    {
                        if (ch == '.')
                        {
                            if (mIsNumberWithComma)
                            {
                                throw new Exception("Invalid number. At line: " + line + " col: " + col);
                            }
                            else
                            {
                                mIsNumberWithComma = true;
                            }
                        }
                        else if (char.IsLetter(ch))
                        {
                            AddCodeFragment(CodeFragment.ValueType.WTF, buffer, line, col);
                            mode = kModeSTART;
                            --i;
                            continue;
                        }
                        else
                        {
                            // Any other character ends a valid number, which is reported at its
                            // first digit.
                            AddCodeFragment(CodeFragment.ValueType.NUMBER, buffer, line, stringInitCol);
                            mode = kModeSTART;
                            --i;
                            continue;
                        }
                    }
                    break;

                case kModeCOMMENT_LINE:
                    // The newline is not part of the comment value. It is appended to buffer
                    // afterwards and advances the line counter.
                    if (ch == '\n') {
                        AddCodeFragment (CodeFragment.ValueType.COMMENT, buffer, line, stringInitCol);
                        mode = kModeSTART;
                    }
                    break;

                case kModeCOMMENT_BLOCK:
                    if (ch == '/' && buffer.Last() == '*') {
                        AddCodeFragment (CodeFragment.ValueType.BLOCK_COMMENT, buffer + ch, stringInitLine, stringInitCol);
                        mode = kModeSTART;
                    }
                    break;
                }

                buffer += ch;

                if (ch == '\n') {
                    ++line;
                    col = 1;
                } else {
                    ++col;
                }
            }

            // Input ended inside a token. Words, numbers and comments are still emitted at their
            // start position, while an unterminated string or operator throws.
            if (mode != kModeSTART) {
                var cType = CodeFragment.ValueType.WORD;
                if (mode == kModeKEY_WORD) {
                    cType = IsKeyWord (buffer) ? CodeFragment.ValueType.KEY_WORD : CodeFragment.ValueType.WORD;
                } else if (mode == kModeSTRING_VALUE) {
                    throw new Exception("String isn't end at line: " + line + " col: " + col);
                } else if (mode == kModeNUMBER_VALUE) {
                    cType = CodeFragment.ValueType.NUMBER;
                } else if (mode == kModeOPERATOR) {
                    throw new Exception("Unfinish operation at line " + line + " col: " + col);
                } else if (mode == kModeCOMMENT_LINE) {
                    cType = CodeFragment.ValueType.COMMENT;
                } else if (mode == kModeCOMMENT_BLOCK) {
                    cType = CodeFragment.ValueType.BLOCK_COMMENT;
                } else {
                    throw new NotImplementedException ("Not implemented!?");
                }

                AddCodeFragment (cType, buffer, stringInitLine, stringInitCol);
            }

            // Retyping looks at neighbours in the full list before filtering. MakeSubList then
            // builds the list that MakeCompiledCode reads, and CheckSintaxis reads the full list;
            // its return value is not used.
            RepairDependentFragments ();

            MakeSubList ();

            CheckSintaxis ();

            CompiledCode code = new CompiledCode ();

            MakeCompiledCode (code);

            // The built tree is passed through CompiledCode.CheckErrors before ParseString returns
            // it.
            code.CheckErrors ();

            return code;
        }

        /// <summary>
        /// Copies mAllCodeFragments into mCodeFragments, reporting each WTF fragment through
        /// Debug.ThrowCompileError. Comments, WTF fragments, and every separator whose immediate
        /// predecessor in the full list is also a separator are left out.
        /// </summary>
        private void MakeSubList() {
            for (int i = 0; i < mAllCodeFragments.Count; i++) {
                var f = mAllCodeFragments [i];

                if (f.Type == CodeFragment.ValueType.WTF) {
                    Debug.ThrowCompileError ("WTF is that? \"" + f.Value + "\" at line: " + f.Line + " col: " + f.Column);
                }

                if (f.IsIgnorable) {
                    continue;
                }

                // The predecessor comes from the full list. So ";;" collapses to one separator,
                // but ";", a comment, then ";" keeps both, because the comment sits between them.
                if (i > 0 && f.Type == CodeFragment.ValueType.SEPARATOR) { //Repeated separators = 1 separator
                    var src = mAllCodeFragments [i - 1];
                    if (src.Type == CodeFragment.ValueType.SEPARATOR) {
                        continue;
                    }
                }

                mCodeFragments.Add (f);
            }
        }

        /// <summary>
        /// Turns a WORD into VAR_ASSIGN when the next fragment is an assignator, and into
        /// METHOD_CALL when the next fragment is "(". Adjacency is judged in the full list, so a
        /// comment between a name and its "=" leaves the name a WORD. The loop stops one short of
        /// the end because the last fragment has no successor.
        /// </summary>
        private void RepairDependentFragments() {
            for (int i = 0; i < mAllCodeFragments.Count - 1; i++) {
                var f = mAllCodeFragments [i];

                if (f.Type == CodeFragment.ValueType.WORD) {
                    var nextF = mAllCodeFragments [i + 1];

                    if (nextF.IsAssignator) {
                        f.Type = CodeFragment.ValueType.VAR_ASSIGN;
                        // CodeFragment is a struct, so the changed copy must be stored back into
                        // the list.
                        mAllCodeFragments [i] = f;
                    } else if (nextF.IsParentesisStart) {
                        f.Type = CodeFragment.ValueType.METHOD_CALL;
                        mAllCodeFragments [i] = f;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the full fragment list, checking bracket balance and where separators, commas,
        /// keywords, operators and numbers may appear, and throws on the first problem. Each "{"
        /// recurses with aFromBracket set, and that call returns the index of its matching "}".
        /// Reaching the end inside a block throws.
        /// </summary>
        private int CheckSintaxis(int aInitialIndex = 0, bool aFromBracket = false) {
            // Parenthesis depth is local to each block level. A "{" inside parentheses starts a
            // fresh count of zero, and a "}" with unclosed "(" at its own level throws.
            int openedParentHesis = 0;

            int i = aInitialIndex;
            for (; i < mAllCodeFragments.Count; i++) {
                var f = mAllCodeFragments [i];

                if (f.Type == CodeFragment.ValueType.BLOCK) {
                    if (f.Value == "{") {
                        // Resume at the matching "}"; the loop's i++ then steps past it.
                        i = CheckSintaxis (i + 1, true);
                    } else if (f.Value == "}") {
                        if (!aFromBracket) {
                            throw new Exception ("Unexpected block end at line: " + f.Line + " col: " + f.Column);
                        } else if (openedParentHesis > 0) {
                            throw new Exception ("There are " + openedParentHesis + " open parentesis that must be closed before this block end at line: " + f.Line + " col: " + f.Column);
                        }
                        return i;
                    }
                } else if (f.Type == CodeFragment.ValueType.PARENTESIS) {
                    if (f.Value == "(") {
                        ++openedParentHesis;
                    } else if (f.Value == ")") {
                        --openedParentHesis;
                        if (openedParentHesis < 0) {
                            throw new Exception ("Unexpected parentesis end at line: " + f.Line + " col: " + f.Column);
                        }
                    }
                } else if (f.Type == CodeFragment.ValueType.KEY_WORD) {
                    // true, false and iterator_value act as values and may appear inside
                    // parentheses; any other keyword there throws.
                    if (f.IsKeywordTrue || f.IsKeywordFalse || f.IsKeywordIteratorValue) {
                        
                    } else if (openedParentHesis > 0) {
                        throw new Exception ("Keyword \"" + f.Value + "\" can't be used inside parentesis. (line: " + f.Line + " col: " + f.Column + ")");
                    }
                } else if (f.Type == CodeFragment.ValueType.SEPARATOR) { //Separator can't be inside parentesis
                    if (openedParentHesis > 0) {
                        throw new Exception ("Separator \"" + f.Value + "\" can't be used inside parentesis. (line: " + f.Line + " col: " + f.Column + ")");
                    }
                } else if (f.Type == CodeFragment.ValueType.COMMA) { //Comma must be used inside parentesis
                    // A comma at depth zero of the current block level throws.
                    if (openedParentHesis == 0) {
                        throw new Exception ("Parameter Separator \",\" must be used only inside parentesis of a Method Call. (line: " + f.Line + " col: " + f.Column + ")");
                    }
                } else if (f.Type == CodeFragment.ValueType.OPERATOR) {
                    if (!IsValidOperator (f.Value)) {
                        throw new Exception ("Unknow operator \"" + f.Value + "\" at line: " + f.Line + " col: " + f.Column);
                    }
                } else if (f.Type == CodeFragment.ValueType.NUMBER) {
                    float number = 0;
                    // The number is parsed with the invariant culture, so "1.5" reads the same on
                    // every machine. The value is discarded; only whether the parse succeeds
                    // matters here.
                    if (!float.TryParse(f.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                        throw new Exception ("Bad number sintax at line: " + f.Line + " col: " + f.Column);
                    }
                }
            }

            if (aFromBracket) {
                throw new Exception ("There are open blocks");
            }

            if (openedParentHesis > 0) {
                throw new Exception ("There are " + openedParentHesis + " open parentesis");
            }

            return i;
        }

        /// <summary>
        /// Appends to the full list only; MakeSubList later decides what reaches mCodeFragments.
        /// </summary>
        private void AddCodeFragment(CodeFragment.ValueType aType, string aFragString, int aLine, int aCol) {
            mAllCodeFragments.Add (new CodeFragment () {
                Type = aType,
                Value = aFragString,
                Line = aLine,
                Column = aCol
            });
        }

        #region INTERNAL_STUFF

        /// <summary>
        /// An OPERATOR fragment passes only if its whole text is one of the listed spellings, so
        /// tokens such as "=&gt;" or a single "&amp;" fail.
        /// </summary>
        internal static bool IsValidOperator(string op) {
            return IsAssignator (op) || IsComparativeOperator (op) || IsLogicalOperator (op) || IsArithmeticOperator (op);
        }

        /// <summary>
        /// Six assignment forms; ComposeAssignation builds a statement for each of them.
        /// </summary>
        internal static bool IsAssignator(string op) {
            return op == "=" || op == "+=" || op == "-=" || op == "/=" || op == "%=" || op == "*=";
        }

        internal static bool IsComparativeOperator(string op) {
            return op == "==" || op == "!=" || op == ">=" || op == "<=" || op == ">" || op == "<";
        }

        internal static bool IsLogicalOperator(string op) {
            return op == "!" || op == "&&" || op == "^" || op == "||";
        }

        internal static bool IsArithmeticOperator(string op) {
            return op == "+" || op == "-" || op == "/" || op == "%" || op == "*";
        }

        /// <summary>
        /// Characters that start or continue an operator token; a single '&amp;' or '|' forms a
        /// token that IsValidOperator rejects.
        /// </summary>
        private bool IsOperator(char ch) {
            return ch == '=' || ch == '!' || ch == '>' || ch == '<' 
                || ch == '^' || ch == '&' || ch == '|' || ch == '*'
                || ch == '/' || ch == '%' || ch == '+' || ch == '-';
        }

        /// <summary>
        /// Eight reserved words. Any other word becomes WORD, and RepairDependentFragments may
        /// later retype it as VAR_ASSIGN or METHOD_CALL.
        /// </summary>
        private bool IsKeyWord(string str) {
            return str == "if" || str == "else" || str == "end" 
                || str == "true" || str == "false" || str == "repeat" 
                || str == "iterate" || str == "iterator_value";
        }

        /// <summary>
        /// One token: its text exactly as in the source, with quotes, comment delimiters and
        /// escapes included, plus its type and the line and column where it was reported. Because
        /// it is a struct, changes to a copy taken from a list must be written back.
        /// </summary>
        public struct CodeFragment
        {
            public enum ValueType
            {
                WORD,
                KEY_WORD,
                PARENTESIS,
                BLOCK,
                NUMBER,
                STRING,
                COMMA,
                OPERATOR,
                SEPARATOR,
                COMMENT,
                BLOCK_COMMENT,
                METHOD_CALL,
                VAR_ASSIGN,
                ASSIGNATOR,
                WTF
            }

            public int Line { get; set; }
            public int Column { get; set; }
            public string Value { get; set; }
            public ValueType Type { get; set; }

            /// <summary>
            /// Keyword predicates compare the exact text, so they hold only for fragments typed
            /// KEY_WORD; a word absent from IsKeyWord never satisfies them.
            /// </summary>
            public bool IsIf                    { get { return Type == ValueType.KEY_WORD && Value == "if"; } }
            public bool IsWhile                 { get { return Type == ValueType.KEY_WORD && Value == "while"; } }
            public bool IsRepeat                { get { return Type == ValueType.KEY_WORD && Value == "repeat"; } }
            public bool IsIterate                { get { return Type == ValueType.KEY_WORD && Value == "iterate"; } }
            public bool IsKeywordIteratorValue  { get { return Type == ValueType.KEY_WORD && Value == "iterator_value"; } }
            public bool IsElse                  { get { return Type == ValueType.KEY_WORD && Value == "else"; } }
            public bool IsEnd                   { get { return Type == ValueType.KEY_WORD && Value == "end"; } }
            public bool IsKeyword               { get { return Type == ValueType.KEY_WORD; } }
            public bool IsKeywordTrue           { get { return Type == ValueType.KEY_WORD && Value == "true"; } }
            public bool IsKeywordFalse          { get { return Type == ValueType.KEY_WORD && Value == "false"; } }
            public bool IsNumber                { get { return Type == ValueType.NUMBER; } }
            public bool IsString                { get { return Type == ValueType.STRING; } }
            public bool IsComma                 { get { return Type == ValueType.COMMA; } }
            public bool IsBlockStart            { get { return Type == ValueType.BLOCK && Value == "{"; } }
            public bool IsBlockEnd              { get { return Type == ValueType.BLOCK && Value == "}"; } }
            public bool IsParentesisStart       { get { return Type == ValueType.PARENTESIS && Value == "("; } }
            public bool IsParentesisEnd         { get { return Type == ValueType.PARENTESIS && Value == ")"; } }
            public bool IsLogicalOperator       { get { return Type == ValueType.OPERATOR && Parser.IsLogicalOperator(Value); } }
            public bool IsComparativeOperator   { get { return Type == ValueType.OPERATOR && Parser.IsComparativeOperator(Value); } }
            public bool IsAssignator            { get { return Type == ValueType.ASSIGNATOR; } }
            public bool IsArithmeticOperator    { get { return Type == ValueType.OPERATOR && Parser.IsArithmeticOperator(Value); } }

            /// <summary>
            /// Fragments that MakeSubList leaves out of mCodeFragments.
            /// </summary>
            public bool IsIgnorable             { get { return Type == ValueType.COMMENT || Type == ValueType.BLOCK_COMMENT || Type == ValueType.WTF; } }
            /// <summary>
            /// Fragments that end an expression in ComposeValueGetter: separators, keywords other
            /// than true and false, assignment targets, ")" and either brace.
            /// </summary>
            public bool IsTerminator            { get { return Type == ValueType.SEPARATOR || (IsKeyword && !IsKeywordTrue && !IsKeywordFalse) 
                    || Type == ValueType.VAR_ASSIGN || (IsParentesisEnd) || (Type == ValueType.BLOCK); 
                } }

            /// <summary>
            /// Binding strength for precedence climbing, where higher binds tighter: || is 0,
            /// &amp;&amp; is 1, ^ is 2, equality is 3, relational is 4, + and - are 5, and * / %
            /// are 6. Any other operator is 7. Non-operators get -1, which stops
            /// ComposeValueGetter's loop.
            /// </summary>
            public int PresedenceValue {
                get {
                    if (Type != ValueType.OPERATOR) {
                        return -1;
                    } else if (Value == "||") {
                        return 0;
                    } else if (Value == "&&") {
                        return 1;
                    } else if (Value == "^") {
                        return 2;
                    } else if (Value == "!=" || Value == "==") {
                        return 3;
                    } else if (Value == "<" || Value == ">" || Value == "<=" || Value == ">=") {
                        return 4;
                    } else if (Value == "+" || Value == "-") {
                        return 5;
                    } else if (Value == "*" || Value == "/" || Value == "%") {
                        return 6;
                    } else {
                        return 7;
                    }
                }
            }

            /// <summary>
            /// Uses the same invariant-culture parse as CheckSintaxis; if the parse fails, TryParse
            /// leaves ret at 0.
            /// </summary>
            public float GetNumberValue() {
                float ret = 0;
                float.TryParse (Value, NumberStyles.Float, CultureInfo.InvariantCulture, out ret);
                return ret;
            }

            /// <summary>
            /// Drops the first and last character, which are the opening quote and the closing
            /// quote or newline; escapes inside stay as written. A STRING fragment always holds at
            /// least these two characters.
            /// </summary>
            public string GetStringValue() {
                return Value.Substring (1, Value.Length - 2);
            }
        }

        /// <summary>
        /// Draws every fragment of the last parse, comments and WTF fragments included, on the
        /// console at its source line and column, coloured by type, with a line-number gutter.
        /// </summary>
        public void WriteCode() {
            // Vertical offset: a fragment on line L is drawn on console row L + 2.
            int x = 2;
            foreach (var cf in mAllCodeFragments) {
                ConsoleColor color = ConsoleColor.White;
                switch (cf.Type) {
                case CodeFragment.ValueType.WORD:
                    color = ConsoleColor.White;
                    break;
                case CodeFragment.ValueType.VAR_ASSIGN:
                    color = ConsoleColor.White;
                    break;
                case CodeFragment.ValueType.KEY_WORD:
                    color = ConsoleColor.Blue;
                    break;
                case CodeFragment.ValueType.METHOD_CALL:
                    color = ConsoleColor.Yellow;
                    break;
                case CodeFragment.ValueType.PARENTESIS:
                    color = ConsoleColor.Gray;
                    break;
                case CodeFragment.ValueType.BLOCK:
                    color = ConsoleColor.Gray;
                    break;
                case CodeFragment.ValueType.NUMBER:
                    color = ConsoleColor.Magenta;
                    break;
                case CodeFragment.ValueType.STRING:
                    color = ConsoleColor.Green;
                    break;
                case CodeFragment.ValueType.COMMA:
                    color = ConsoleColor.Gray;
                    break;
                case CodeFragment.ValueType.OPERATOR:
                    color = ConsoleColor.Gray;
                    break;
                case CodeFragment.ValueType.ASSIGNATOR:
                    color = ConsoleColor.Red;
                    break;
                case CodeFragment.ValueType.COMMENT:
                    color = ConsoleColor.DarkGreen;
                    break;
                case CodeFragment.ValueType.BLOCK_COMMENT:
                    color = ConsoleColor.DarkGreen;
                    break;
                case CodeFragment.ValueType.SEPARATOR:
                    color = ConsoleColor.Gray;
                    break;
                default:
                    break;
                }

                // A multi-line fragment, such as a block comment, is drawn one console row per
                // source line.
                var s = cf.Value.Split ('\n');
                for (int i = 0; i < s.Length; ++i) {
                    Console.SetCursorPosition (0, cf.Line + x + i);
                    Console.ForegroundColor = ConsoleColor.DarkBlue;
                    Console.Write ((cf.Line + i + 10000).ToString ().Remove (0, 1) + " |");
                    Console.ForegroundColor = color;
                    // The first line of a fragment starts at its column plus 7, and continuation
                    // lines start at 7. Text whose start would lie beyond the buffer width is not
                    // written.
                    var posX = (i > 0 ? 0 : cf.Column) + 7;
                    if (posX < Console.BufferWidth) {
                        Console.CursorLeft = posX;
                        Console.Write (s[i]);
                    }
                }
            }
            Console.WriteLine ();
        }

        #endregion

        #region STRUCTURE

        /// <summary>
        /// Describes a slice of a fragment list by start index and count, with a Statement slot
        /// that Compose leaves null.
        /// </summary>
        private struct Query
        {
            public Statement St { get; set; }

            public int From { get; set; }
            public int Lenght { get; set; }

            /// <summary>
            /// Copies Lenght consecutive fragments starting at From; the range must lie inside
            /// aSourceList.
            /// </summary>
            public CodeFragment[] GetCodeFragments(List<CodeFragment> aSourceList) {
                var ret = new CodeFragment[Lenght];
                for (int loop = 0; loop < Lenght; ++loop) {
                    ret [loop] = aSourceList [From + loop];
                }
                return ret;
            }

            /// <summary>
            /// to is exclusive: Compose(3, 7) covers indices 3 to 6, with Lenght 4.
            /// </summary>
            public static Query Compose(int from, int to) {
                var lenght = to - from;
                return new Query () {
                    From = from,
                    Lenght = lenght,
                    St = null
                };

            }
        }

        #endregion

        #region PARSING_BY_QUERY

        /// <summary>
        /// Parses top-level statements from mCodeFragments until the cursor passes the end. Each
        /// ComposeStatement call either advances c or throws, so the loop ends. Null results, which
        /// are consumed separators, are dropped, and the rest become a StatementGroup stored in
        /// code.mStatement.
        /// </summary>
        private void MakeCompiledCode(CompiledCode code) {
            int c = 0;

            List<Statement> statements = new List<Statement>();

            while (c < mCodeFragments.Count) {
                var couldStatement = ComposeStatement(ref c);

                if (couldStatement != null) {
                    statements.Add (couldStatement);
                }
            }

            code.mStatement = new StatementGroup (statements.ToArray());
        }

        /// <summary>
        /// Called with carry on "if". The condition is parsed from its "(" as a parenthesized
        /// value, so carry ends after ")". The next statement is the then-branch. One separator may
        /// then be skipped, and if "else" follows, the statement after it is the else-branch;
        /// otherwise the else-branch is StatementEmpty. Because an inner if looks for else first,
        /// "if (a) if (b) x = 1 else y = 2" attaches the else to the inner if.
        /// </summary>
        private Statement ComposeIf(ref int carry) {
            ++carry; // Start ignoring "if" Keyword
            var fragment = mCodeFragments [carry];

            // The condition must start with "(", otherwise the keyword is reported as misused.
            if (!fragment.IsParentesisStart) {
                throw new Exception ("Expected \"(\" where found \"" + fragment.Value + "\" at line: " + fragment.Line + " col: " + fragment.Column);
            }

            Statement conditionPart = ComposeExpression (ref carry);
            if (conditionPart == null) {
                conditionPart = ComposeExpression (ref carry);
            }

            Statement ifPart = ComposeStatement (ref carry);

            Statement elsePart = null;

            // Only examined when fragments remain. A trailing separator is consumed even when no
            // else follows it.
            if (mCodeFragments.Count > carry) {
                fragment = mCodeFragments [carry];
                fragment = mCodeFragments [carry];

                if (fragment.Type == CodeFragment.ValueType.SEPARATOR) {
                    ++carry;
                    if (mCodeFragments.Count > carry)
                        fragment = mCodeFragments [carry];
                }

                if (fragment.IsElse) {
                    ++carry; //Start ignoring "else" keyword
                    elsePart = ComposeStatement (ref carry);
                }
            }

            if (elsePart == null){
                elsePart = new StatementEmpty();
            }

            return new StatementIfElse (conditionPart, ifPart, elsePart);
        }

        /// <summary>
        /// Works like ComposeIf without an else. The parenthesized count is parsed with
        /// ComposeStatement, so it is not checked with CanBeUsedAsExpression. The following
        /// statement is the body, and one trailing separator is consumed. Line and Column come from
        /// the "(" fragment.
        /// </summary>
        private Statement ComposeRepeat(ref int carry) {
            ++carry; // Start ignoring "repeat" Keyword
            var fragment = mCodeFragments [carry];

            var line = fragment.Line;
            var col = fragment.Column;

            if (!fragment.IsParentesisStart) {
                throw new Exception ("Expected \"(\" where found \"" + fragment.Value + "\" at line: " + fragment.Line + " col: " + fragment.Column);
            }

            Statement expression = ComposeStatement (ref carry);
            if (expression == null) {
                expression = ComposeStatement (ref carry);
            }

            Statement statement = ComposeStatement (ref carry);

            if (mCodeFragments.Count > carry) {
                fragment = mCodeFragments [carry];
                fragment = mCodeFragments [carry];

                if (fragment.Type == CodeFragment.ValueType.SEPARATOR) {
                    ++carry;
                    if (mCodeFragments.Count > carry)
                        fragment = mCodeFragments [carry];
                }
            }

            return new StatementRepeat (expression, statement) { Line = line, Column = col };
        }

        /// <summary>
        /// Reads the comma-separated statements between the parentheses as segments, skipping the
        /// commas, then reads the body statement and consumes one trailing separator. For example,
        /// "iterate (a, b) { ... }" gives segments a and b, and "iterate () x = 1" gives none. Line
        /// and Column come from the "(" fragment.
        /// </summary>
        private Statement ComposeIterate(ref int carry) {
            ++carry; // Start ignoring "iterate" Keyword
            var fragment = mCodeFragments [carry];

            var line = fragment.Line;
            var col = fragment.Column;

            if (!fragment.IsParentesisStart) {
                throw new Exception ("Expected \"(\" where found \"" + fragment.Value + "\" at line: " + fragment.Line + " col: " + fragment.Column);
            }
            ++carry; // Ignoring first parentesis

            List<Statement> segments = new List<Statement> ();

            while (true) {
                fragment = mCodeFragments [carry];
                if (fragment.IsParentesisEnd) {
                    ++carry; // Ignoring close parentesis
                    break;
                } else if (fragment.IsComma) {
                    ++carry; // Ignore ,
                    continue;
                } else {
                    // Each segment stops at "," or ")", because neither is an operator in
                    // ComposeValueGetter.
                    segments.Add (ComposeStatement (ref carry));
                }
            }

            Statement statement = ComposeStatement (ref carry);

            if (mCodeFragments.Count > carry) {
                fragment = mCodeFragments [carry];
                fragment = mCodeFragments [carry];

                if (fragment.Type == CodeFragment.ValueType.SEPARATOR) {
                    ++carry;
                    if (mCodeFragments.Count > carry)
                        fragment = mCodeFragments [carry];
                }
            }

            return new StatementIterate (statement, segments.ToArray()) { Line = line, Column = col };
        }

        /// <summary>
        /// Same shape as ComposeRepeat, except that the parenthesized condition goes through
        /// ComposeExpression and its CanBeUsedAsExpression check.
        /// </summary>
        private Statement ComposeWhile(ref int carry) {
            ++carry; // Start ignoring "while" Keyword
            var fragment = mCodeFragments [carry];

            var line = fragment.Line;
            var col = fragment.Column;

            if (!fragment.IsParentesisStart) {
                throw new Exception ("Expected \"(\" where found \"" + fragment.Value + "\" at line: " + fragment.Line + " col: " + fragment.Column);
            }

            Statement expression = ComposeExpression (ref carry);
            if (expression == null) {
                expression = ComposeExpression (ref carry);
            }

            Statement statement = ComposeStatement (ref carry);

            if (mCodeFragments.Count > carry) {
                fragment = mCodeFragments [carry];
                fragment = mCodeFragments [carry];

                if (fragment.Type == CodeFragment.ValueType.SEPARATOR) {
                    ++carry;
                    if (mCodeFragments.Count > carry)
                        fragment = mCodeFragments [carry];
                }
            }

            return new StatementWhile (expression, statement) { Line = line, Column = col };
        }

        /// <summary>
        /// Parses one statement and reports it through Debug.NotifyStatementError when its
        /// CanBeUsedAsExpression is false; the statement is returned either way.
        /// </summary>
        private Statement ComposeExpression(ref int carry) {
            var st = ComposeStatement (ref carry);
            if (!st.CanBeUsedAsExpression) {
                Debug.NotifyStatementError (st, "Can't be used as expression.");
            }

            return st;
        }

        /// <summary>
        /// Dispatches on the fragment at carry. Blocks, control keywords and assignments go to
        /// their Compose method, and values go to ComposeValueGetter, where a leading "!" or "-" is
        /// taken as unary. Every branch advances carry or throws; a stray "else" or ")" throws
        /// "Invalid operation". precedence is passed only to ComposeValueGetter, so a right operand
        /// stops at operators that do not bind tighter.
        /// </summary>
        private Statement ComposeStatement(ref int carry, int precedence = -1) {
            var currentFragment = mCodeFragments [carry];

            if (currentFragment.IsBlockStart) {
                return ComposeGroup (ref carry);
            } else if (currentFragment.IsIf) {
                return ComposeIf (ref carry);
            } else if (currentFragment.IsRepeat) {
                return ComposeRepeat (ref carry);
            } else if (currentFragment.IsIterate) {
                return ComposeIterate (ref carry);
            } else if (currentFragment.IsEnd) {
                ++carry; // Start ignoring "end" keyword
                return new StatementEnd();
            } else if (currentFragment.IsKeywordIteratorValue) {
                ++carry; // Start ignoring "iterator_value" keyword
                return new StatementIteratorValue();

            } else if (currentFragment.Type == CodeFragment.ValueType.VAR_ASSIGN) {
                return ComposeAssignation (ref carry);
            } else if (currentFragment.Type == CodeFragment.ValueType.SEPARATOR) {
                // A lone separator yields null, and callers drop it.
                ++carry; // Ignoring separator
                return null;
            } else if (currentFragment.Type == CodeFragment.ValueType.WORD
                || currentFragment.Type == CodeFragment.ValueType.STRING
                || currentFragment.Type == CodeFragment.ValueType.NUMBER 
                || currentFragment.Type == CodeFragment.ValueType.METHOD_CALL
                || currentFragment.IsKeywordTrue || currentFragment.IsKeywordFalse 
                || currentFragment.IsParentesisStart || (currentFragment.Type == CodeFragment.ValueType.OPERATOR && (currentFragment.Value == "!" || currentFragment.Value == "-"))) {
                return ComposeValueGetter (ref carry, precedence);
            }

            throw new NotImplementedException ("Invalid operation at line: " + currentFragment.Line + " col: " + currentFragment.Column);
        }

        /// <summary>
        /// Called with carry just past "(". The inner expression is parsed at the lowest
        /// precedence, which stops at ")" because ")" is a terminator; that ")" is then stepped
        /// over.
        /// </summary>
        private Statement ComposeParentesisValue(ref int carry) {
            var stat = ComposeValueGetter (ref carry);
            ++carry; // Ignore close parentesis
            return stat;
        }

        /// <summary>
        /// Precedence climbing. It reads one primary value. Then, while the next fragment is an
        /// operator binding tighter than aPrecendence, it consumes that operator and parses the
        /// right operand at the operator's own precedence. Equal precedence does not continue the
        /// inner call, which gives left associativity: "1 - 2 - 3" builds (1 - 2) - 3, and "1 + 2 *
        /// 3" builds 1 + (2 * 3), because "*" (6) outranks "+" (5).
        /// </summary>
        private Statement ComposeValueGetter(ref int carry, int aPrecendence = -1) {
            var currentFragment = mCodeFragments[carry];
            Statement leftStatement = null;
            Statement rightStatement = null;

            // carry now points past the primary's first fragment.
            ++carry; // Watch statement

            if (currentFragment.Type == CodeFragment.ValueType.OPERATOR && currentFragment.Value == "!") {
                // Unary operands are parsed at precedence 99, above every operator, so they bind
                // only to the next primary: "-a * b" is (0 - a) * b, and "!a && b" is (!a) && b.
                leftStatement = new Not (ComposeStatement (ref carry, 99)) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.Type == CodeFragment.ValueType.OPERATOR && currentFragment.Value == "-") {
                // Negation is built as 0 minus the operand.
                leftStatement = new OperationMinus(new StatementConstantAccess(0f), ComposeStatement(ref carry, 99)) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.Type == CodeFragment.ValueType.NUMBER) {
                leftStatement = new StatementConstantAccess (currentFragment.GetNumberValue ()) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.Type == CodeFragment.ValueType.STRING) {
                leftStatement = new StatementConstantAccess (currentFragment.GetStringValue()) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.Type == CodeFragment.ValueType.WORD) {
                leftStatement = new StatementVariableAccess(currentFragment.Value) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.Type == CodeFragment.ValueType.METHOD_CALL) {
                // ComposeFunctionCall expects carry on the name, so the advance above is undone.
                --carry;
                leftStatement = ComposeFunctionCall(ref carry);
            } else if (currentFragment.IsKeywordTrue) {
                leftStatement = new StatementConstantAccess(true) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.IsKeywordFalse) {
                leftStatement = new StatementConstantAccess(false) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (currentFragment.IsParentesisStart) {
                leftStatement = ComposeParentesisValue (ref carry);
            }

            // Input ended right after the primary, so there is no operator to combine.
            if (carry >= mCodeFragments.Count) {
                return leftStatement;
            }
            currentFragment = mCodeFragments [carry];
            int nextPrecedence = currentFragment.PresedenceValue;
            string op = "";

            while (nextPrecedence > aPrecendence && nextPrecedence >= 0) {
                op = currentFragment.Value;
                ++carry;
                // The right operand returns as soon as it meets an operator that is not stronger
                // than this one, and the loop then tests that operator against aPrecendence.
                rightStatement = ComposeStatement (ref carry, nextPrecedence);

                if (op == "+") {
                    // Each operation node takes its position from the operator fragment.
                    leftStatement = new OperationPlus (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "-") {
                    leftStatement = new OperationMinus (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "*") {
                    leftStatement = new OperationMultiply (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "/") {
                    leftStatement = new OperationDivide (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "%") {
                    leftStatement = new OperationModule (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "==") {
                    leftStatement = new EqualityOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "!=") {
                    leftStatement = new DifferentOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == ">") { 
                    leftStatement = new GreaterOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "<") {
                    leftStatement = new SmallerOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == ">=") {
                    leftStatement = new GreaterOrEqualOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "<=") {
                    leftStatement = new SmallerOrEqualOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "&&") {
                    leftStatement = new And(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "||") {
                    leftStatement = new Or(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                } else if (op == "^") {
                    leftStatement = new XOr(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
                }

                // Input ended after the right operand, so the tree built so far is complete.
                if (carry >= mCodeFragments.Count) {
                    return leftStatement;
                }
                currentFragment = mCodeFragments [carry];
                nextPrecedence = currentFragment.PresedenceValue;
            }

            if (leftStatement == null) {
                Debug.ThrowCompileError ("Invalid value get at line: " + currentFragment.Line + " col: " + currentFragment.Column);
            }

            // Returns at a terminator, at a non-operator such as "," or an assignator, and
            // whenever the caller passed a precedence, which leaves any pending operator for the
            // caller's loop.
            if (currentFragment.IsTerminator || currentFragment.Type != CodeFragment.ValueType.OPERATOR || aPrecendence >= 0) {
                return leftStatement;
            }

            op = currentFragment.Value;
            ++carry;
            // The pending operator is combined with the rest of the input, parsed at the caller's
            // precedence, using the same operator-to-node mapping as the loop; an operator without
            // a mapping throws NotImplementedException.
            rightStatement = ComposeStatement (ref carry, aPrecendence);

            if (op == "+") {
                return new OperationPlus (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "-") {
                return new OperationMinus (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "*") {
                return new OperationMultiply (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "/") {
                return new OperationDivide (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "%") {
                return new OperationModule (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "==") {
                return new EqualityOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "!=") {
                return new DifferentOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "&&") {
                return new And(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "||") {
                return new Or(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "^") {
                return new XOr(leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == ">") { 
                return new GreaterOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "<") {
                return new SmallerOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == ">=") {
                return new GreaterOrEqualOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else if (op == "<=") {
                return new SmallerOrEqualOperation (leftStatement, rightStatement) { Line = currentFragment.Line, Column = currentFragment.Column };
            } else {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Collects statements after "{" until the matching "}", which it consumes. Separator
        /// results are dropped, so "{ ; }" is an empty group.
        /// </summary>
        private Statement ComposeGroup(ref int carry) {
            ++carry; // Ignore {
            List<Statement> statements = new List<Statement> ();

            while (true) {
                var f = mCodeFragments [carry];
                if (f.IsBlockEnd) {
                    ++carry;
                    break;
                }
                else {
                    var cStatement = ComposeStatement (ref carry);
                    if (cStatement != null) {
                        statements.Add (cStatement);
                    }
                }
            }

            return new StatementGroup (statements.ToArray());
        }

        /// <summary>
        /// Called on a VAR_ASSIGN fragment; RepairDependentFragments ensures its assignator
        /// follows, and MakeSubList never drops an assignator. The value is parsed first. Compound
        /// forms are rewritten as a plain assignment of an operation on the variable, so "x -= 2"
        /// becomes x = x - 2. Every node created carries the assignator's position.
        /// </summary>
        private Statement ComposeAssignation(ref int carry) {
            var varName = mCodeFragments [carry];
            var varNameStr = varName.Value;

            ++carry; // Ignore Var name

            var assignator = mCodeFragments [carry];
            var assignatorStr = assignator.Value;

            ++carry; // Ignore Assignator
            // The value is parsed at the lowest precedence, so it takes the whole expression up to
            // the next terminator.
            Statement valueGetter = ComposeStatement (ref carry);

            if (assignatorStr == "=") {
                return new StatementVariableAssign (varNameStr, valueGetter) { Line = assignator.Line, Column = assignator.Column };
            } else if (assignatorStr == "+=")  {
                var vn = varNameStr;
                var varAccesTmp = new StatementVariableAccess(varNameStr) { Line = assignator.Line, Column = assignator.Column };

                var plus = new OperationPlus(varAccesTmp, valueGetter) { Line = assignator.Line, Column = assignator.Column };

                var assign = new StatementVariableAssign (vn, plus) { Line = assignator.Line, Column = assignator.Column };
                return assign;
            } else if (assignatorStr == "-=")  {
                var vn = varNameStr;
                var varAccesTmp = new StatementVariableAccess(varNameStr) { Line = assignator.Line, Column = assignator.Column };
                var minus = new OperationMinus(varAccesTmp, valueGetter) { Line = assignator.Line, Column = assignator.Column };

                var assign = new StatementVariableAssign (vn, minus) { Line = assignator.Line, Column = assignator.Column };
                return assign;
            } else if (assignatorStr == "*=")  {
                var vn = varNameStr;
                var varAccesTmp = new StatementVariableAccess(varNameStr) { Line = assignator.Line, Column = assignator.Column };
                var multiply = new OperationMultiply(varAccesTmp, valueGetter) { Line = assignator.Line, Column = assignator.Column };

                var assign = new StatementVariableAssign (vn, multiply) { Line = assignator.Line, Column = assignator.Column };
                return assign;
            } else if (assignatorStr == "/=")  {
                var vn = varNameStr;
                var varAccesTmp = new StatementVariableAccess(varNameStr) { Line = assignator.Line, Column = assignator.Column };
                var division = new OperationDivide(varAccesTmp, valueGetter) { Line = assignator.Line, Column = assignator.Column };
                
                var assign = new StatementVariableAssign (vn, division) { Line = assignator.Line, Column = assignator.Column };
                return assign;
            } else if (assignatorStr == "%=")  {
                var vn = varNameStr;
                var varAccesTmp = new StatementVariableAccess(varNameStr) { Line = assignator.Line, Column = assignator.Column };
                var modulusDivision = new OperationModule(varAccesTmp, valueGetter) { Line = assignator.Line, Column = assignator.Column };

                var assign = new StatementVariableAssign (vn, modulusDivision) { Line = assignator.Line, Column = assignator.Column };
                return assign;
            }

            return null;
        }

        /// <summary>
        /// Called with carry on a METHOD_CALL name, which is always followed by "(". Parameters are
        /// read until ")": "f()" gives none, and "f(a, b + 1)" gives two. The node's Line and
        /// Column come from the closing ")", the last fragment read, not from the name.
        /// </summary>
        private Statement ComposeFunctionCall(ref int carry) {
            var startFragment = mCodeFragments[carry];

            var varNameStr = startFragment.Value;

            carry += 2; // Ignore method name and open parentesis

            List<Statement> parameters = new List<Statement>();

            CodeFragment fragment;
            while (true) {
                fragment = mCodeFragments [carry];
                if (fragment.IsParentesisEnd) {
                    ++carry; // Ignore close parentesis
                    break;
                } else if (fragment.IsComma) {
                    ++carry; // Ignoring Comma
                } else {
                    // Each parameter stops at "," or ")", as the segments do in ComposeIterate.
                    parameters.Add (ComposeStatement (ref carry));
                }
            }

            return new StatementFunctionCall(varNameStr, parameters.ToArray()){ Line = fragment.Line, Column = fragment.Column }; 
        }

        #endregion
    }
}
