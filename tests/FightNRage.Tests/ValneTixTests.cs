/*
 * Tests the ValneTix script language end to end: each test parses a source string, checks it, runs
 * it against a GlobalContext and reads the variables back, checking each value's type as well as
 * its value. The tests cover assignment, operator precedence, control flow (if/else, repeat,
 * iterate, end), bound and MathLib functions, comments, error messages with line numbers, and how
 * a context is flushed and looks names up in its parent. A context passed in keeps what was bound
 * or set before the run, so tests can supply functions or inputs and can reuse one context across
 * runs.
 */
using System;
using System.Collections.Generic;
using ValneTix;
using Xunit;
using ValueType = ValneTix.ValueType;

namespace FightNRage.Tests
{
    public class ValneTixTests
    {
        /// <summary>
        /// Parses, checks and runs in that order and returns the same context so callers can read
        /// its variables; when no context is given, a fresh one with no parent is made.
        /// </summary>
        static GlobalContext Run(string script, GlobalContext context = null)
        {
            context = context ?? new GlobalContext(null, 64);
            CompiledCode code = new Parser().ParseString(script);
            code.CheckErrors();
            code.Run(context);
            return context;
        }

        /// <summary>
        /// Fails the test when the name is unset or holds another type, so a bool or string can
        /// never pass as a number.
        /// </summary>
        static float Number(GlobalContext context, string name)
        {
            IValue value;
            Assert.True(context.TryGetValue(name, out value), name + " is not set");
            Assert.Equal(ValueType.NUMBER, value.Type);
            return value.AsNumber;
        }

        static bool Bool(GlobalContext context, string name)
        {
            IValue value;
            Assert.True(context.TryGetValue(name, out value), name + " is not set");
            Assert.Equal(ValueType.BOOL, value.Type);
            return value.AsBool;
        }

        [Fact]
        public void AssignmentsAndCompoundAssignmentsUpdateVariables()
        {
            // Trace of a: 5, then 7, 6, 18 and 18 / 4 = 4.5, while b keeps the 5 it was given. The
            // newline after "c = 10" ends that statement without a semicolon, and c ends as 10 % 4
            // = 2.
            var context = Run(
                "a = 5; b = a; a += 2; a -= 1; a *= 3; a /= 4;\n" +
                "c = 10\n c %= 4;\n" +
                "s = 'ab'; s += \"c\"; t = true;");
            Assert.Equal(4.5f, Number(context, "a"));
            Assert.Equal(5f, Number(context, "b"));
            Assert.Equal(2f, Number(context, "c"));
            Assert.Equal("abc", context.GetString("s"));
            Assert.True(Bool(context, "t"));
        }

        [Fact]
        public void CodeValuesRunWhenNamedButNotWhenAssigned()
        {
            // The braces store a block in inc without running it; each bare "inc;" runs it, so c
            // goes from 0 to 1 to 2.
            var context = Run("c = 0; inc = { c += 1; }; inc; inc;");
            Assert.Equal(2f, Number(context, "c"));
        }

        [Theory]
        [InlineData("1 + 2 * 3", 7f)]
        [InlineData("(1 + 2) * 3", 9f)]
        [InlineData("10 - 2 - 3", 5f)]
        [InlineData("12 / 2 / 3", 2f)]
        [InlineData("10 % 4 - -1", 3f)]
        [InlineData("2 * -3 + 1", -5f)]
        public void ArithmeticFollowsPrecedenceAndLeftAssociativity(string expression, float expected)
        {
            // For example, "10 - 2 - 3" is (10 - 2) - 3 = 5, where right association would give
            // 11, and "10 % 4 - -1" is 2 - (-1) = 3.
            Assert.Equal(expected, Number(Run("r = " + expression + ";"), "r"));
        }

        [Theory]
        [InlineData("1 + 1 == 2 && 3 > 4 || 2 <= 2", true)]
        [InlineData("false && true || true", true)]
        [InlineData("true || false && false", true)]
        [InlineData("1 < 2 ^ 2 < 3", false)]
        [InlineData("!false && false", false)]
        [InlineData("!(false && false)", true)]
        [InlineData("'a' + 'b' != 'ab'", false)]
        [InlineData("3 >= 3 == true", true)]
        public void LogicAndComparisonsFollowPrecedence(string expression, bool expected)
        {
            // In "1 < 2 ^ 2 < 3" both comparisons are true, so ^ binds looser than < and gives
            // true ^ true = false. In "3 >= 3 == true", >= binds tighter than ==.
            Assert.Equal(expected, Bool(Run("r = " + expression + ";"), "r"));
        }

        [Fact]
        public void IfElseChainsRunOnlyTheMatchingBranch()
        {
            const string script =
                "if (n < 0) { r = 'negative'; } else if (n == 0) r = 'zero'; else { r = 'positive'; }\n" +
                "if (n > 100) r = 'big';";
            // One context serves all three runs; r is overwritten each time, and because n never
            // exceeds 100 the second if never sets 'big'.
            var context = new GlobalContext(null, 16);
            foreach (var pair in new[] { Tuple.Create(-2f, "negative"), Tuple.Create(0f, "zero"), Tuple.Create(7f, "positive") })
            {
                context.SetValue("n", new ValueNumber(pair.Item1));
                Assert.Equal(pair.Item2, Run(script, context).GetString("r"));
            }
        }

        [Fact]
        public void IfConditionMustBeBool()
        {
            var error = Assert.Throws<Exception>(() => Run("x = 1;\nif (x) y = 2;"));
            Assert.Contains("line: 2", error.Message);
        }

        [Fact]
        public void RepeatRunsItsBlockTheGivenTimes()
        {
            // x is 3 from the braced loop plus 2 × 10 from the single-statement loop, giving 23.
            var context = Run("x = 0; s = ''; repeat(3) { x += 1; s += 'a'; } repeat(2) x += 10;");
            Assert.Equal(23f, Number(context, "x"));
            Assert.Equal("aaa", context.GetString("s"));
        }

        [Fact]
        public void RepeatCountMustBeAConstant()
        {
            // A variable count is rejected even though its value, 3, is known before the loop.
            Assert.Throws<Exception>(() => Run("n = 3; repeat(n) x = 1;"));
        }

        [Fact]
        public void IterateWalksThroughItsArguments()
        {
            // Each argument is evaluated first, then iterator_value holds it in turn: 1 + 2 + 6 =
            // 9.
            var context = Run("sum = 0; names = ''; iterate(1, 2, 3 * 2) { sum += iterator_value; } iterate('a', 'b') names += iterator_value;");
            Assert.Equal(9f, Number(context, "sum"));
            Assert.Equal("ab", context.GetString("names"));
        }

        [Fact]
        public void FunctionCallsPassEvaluatedArgumentsAndReturnValues()
        {
            var received = new List<string>();
            var context = new GlobalContext(null, 16);
            // received records what the function saw, showing that 'x' + 'y' was evaluated before
            // the call; the number 2 is cast to int, so the result is "xy2".
            context.BindFunction("$join", (c, values) =>
            {
                c.ValidateParameters(values, ValueType.STRING, ValueType.NUMBER);
                received.Add(values[0].AsString);
                return c.CreateValueString(values[0].AsString + (int)values[1].AsNumber);
            }, "text,number");
            context.BindFunction("$nothing", (c, values) => null);
            MathLib.Include(context);

            // m is max(abs(-4) = 4, min(2, 3) = 2) = 4, plus floor(2.7) = 2, plus clamp(9, 0, 5) =
            // 5, giving 11; $nothing returns null as a plain statement.
            Run("a = $join('x' + 'y', 1 + 1); $nothing(); m = $max($abs(-4), $min(2, 3)) + $floor(2.7) + $clamp(9, 0, 5);", context);

            Assert.Equal("xy2", context.GetString("a"));
            Assert.Equal(new[] { "xy" }, received);
            Assert.Equal(11f, Number(context, "m"));
        }

        [Fact]
        public void FunctionErrorsReportTheLineOfTheCall()
        {
            var context = new GlobalContext(null, 16);
            MathLib.Include(context);
            var error = Assert.Throws<Exception>(() => Run("a = 1;\n\nb = $max('x', 2);", context));
            Assert.Contains("line: 3", error.Message);

            // Calling a number variable as if it were a function raises an error that mentions
            // Function.
            error = Assert.Throws<Exception>(() => Run("a = 1;\nb = a(2);", context));
            Assert.Contains("Function", error.Message);
        }

        [Fact]
        public void EndStopsTheWholeScriptFromInsideBlocks()
        {
            // end stops the whole script, not just the block around it, so y stays 2 and x is
            // never set to 5.
            var context = Run("x = 1; if (x == 1) { y = 2; end; y = 3; } x = 5;");
            Assert.Equal(1f, Number(context, "x"));
            Assert.Equal(2f, Number(context, "y"));

            context = Run("x = 1; { { end; } x = 2; } x = 3;");
            Assert.Equal(1f, Number(context, "x"));

            // Inside repeat, end stops after the first pass, leaving x at 1 rather than 5.
            context = Run("x = 0; repeat(5) { x += 1; end; }");
            Assert.Equal(1f, Number(context, "x"));
        }

        [Fact]
        public void SignsRightAfterAnAssignmentOrComparisonAndALastStatementWithoutSemicolonParse()
        {
            // "=-" and "==-" are split into an operator and a sign, and "c = a" runs without a
            // trailing semicolon.
            var context = Run("a =-1; b = a ==-1; c = a");
            Assert.Equal(-1f, Number(context, "a"));
            Assert.True(Bool(context, "b"));
            Assert.Equal(-1f, Number(context, "c"));
        }

        [Fact]
        public void CommentsAreIgnored()
        {
            // Line comments run to the end of the line and block comments span lines, so only x =
            // 1 and y = x take effect.
            var context = Run("// x = 5;\nx = 1; /* x = 2;\n x = 3; */ y = x; // y = 4;");
            Assert.Equal(1f, Number(context, "x"));
            Assert.Equal(1f, Number(context, "y"));
        }

        [Fact]
        public void ErrorsReportTheirLine()
        {
            var error = Assert.Throws<Exception>(() => Run("a = 1;\nb = 2;\nc = missing + 1;"));
            Assert.Contains("missing", error.Message);
            Assert.Contains("line: 3", error.Message);

            error = Assert.Throws<Exception>(() => Run("a = 1;\n\n\n$b = 2;"));
            Assert.Contains("protected", error.Message);
            Assert.Contains("line: 4", error.Message);

            error = Assert.Throws<Exception>(() => Run("a = 1;\nb = 'x' - 1;"));
            Assert.Contains("line: 2", error.Message);
        }

        [Fact]
        public void FlushKeepsFunctionsUnlessAskedAndLooksUpTheParent()
        {
            // "inherited" lives only in the parent, yet reads through the child find it, so b = 4
            // + 1 = 5.
            var parent = new GlobalContext(null, 16);
            parent.SetValue("inherited", new ValueNumber(4));
            var context = new GlobalContext(parent, 16);
            context.BindFunction("$f", (c, values) => null);
            Run("ev_a = 'x'; b = inherited + 1;", context);
            Assert.Equal(5f, Number(context, "b"));

            // A plain Flush drops the script's variables but keeps the bound $f, and the parent's
            // value stays reachable.
            context.Flush();
            IValue value;
            Assert.False(context.TryGetValue("ev_a", out value));
            Assert.True(context.TryGetValue("$f", out value));
            Assert.True(context.TryGetValue("inherited", out value));

            // Flush(true) also drops functions; GetValueNames is then empty and does not list the
            // parent's "inherited".
            context.Flush(true);
            Assert.Empty(context.GetValueNames());
        }
    }
}
