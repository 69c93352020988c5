/*
 * Registers math helpers into a script context: Include stores the constant $pi and binds each
 * function under a $-prefixed name with a parameter hint that the function value's AsString shows.
 * Each function first passes its arguments to ValidateParameters, so a wrong count or a non-number
 * throws ArgumentException, then calls System.Math and wraps the float result in a new
 * ValueNumber.
 */
using System;

namespace ValneTix
{
    /// <summary>
    /// Math functions for scripts. Angles are in radians.
    /// </summary>
    public static class MathLib
    {
        public static void Include(GlobalContext aContext)
        {
            // Math.PI is a double, narrowed to float like every script number.
            aContext.SetValue("$pi", new ValueNumber((float)Math.PI));

            // The hint is only display text; e.g. $abs prints as "function(x)".
            aContext.BindFunction("$abs", FuncAbs, "x");
            aContext.BindFunction("$min", FuncMin, "a,b");
            aContext.BindFunction("$max", FuncMax, "a,b");
            aContext.BindFunction("$clamp", FuncClamp, "x,min,max");
            aContext.BindFunction("$floor", FuncFloor, "x");
            aContext.BindFunction("$ceil", FuncCeil, "x");
            aContext.BindFunction("$round", FuncRound, "x");
            aContext.BindFunction("$sqrt", FuncSqrt, "x");
            aContext.BindFunction("$pow", FuncPow, "x,exponent");
            aContext.BindFunction("$sin", FuncSin, "angle");
            aContext.BindFunction("$cos", FuncCos, "angle");
        }

        //$abs(x) -> number
        private static IValue FuncAbs(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // Math.Abs has a float overload, so no cast is needed here.
            return new ValueNumber(Math.Abs(aValues[0].AsNumber));
        }

        //$min(a,b) -> number
        private static IValue FuncMin(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER, ValueType.NUMBER);
            return new ValueNumber(Math.Min(aValues[0].AsNumber, aValues[1].AsNumber));
        }

        //$max(a,b) -> number
        private static IValue FuncMax(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER, ValueType.NUMBER);
            return new ValueNumber(Math.Max(aValues[0].AsNumber, aValues[1].AsNumber));
        }

        //$clamp(x,min,max) -> number
        private static IValue FuncClamp(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER, ValueType.NUMBER, ValueType.NUMBER);
            // Max then Min: clamp(12, 0, 10) gives Min(12, 10) = 10; if min exceeds max, max wins,
            // as clamp(5, 8, 3) gives Min(8, 3) = 3.
            return new ValueNumber(Math.Min(Math.Max(aValues[0].AsNumber, aValues[1].AsNumber), aValues[2].AsNumber));
        }

        //$floor(x) -> number
        private static IValue FuncFloor(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // The float widens to double for Math.Floor and is narrowed back; floor(-1.5) is -2.
            return new ValueNumber((float)Math.Floor(aValues[0].AsNumber));
        }

        //$ceil(x) -> number
        private static IValue FuncCeil(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // Ceiling rounds toward positive infinity: ceil(-1.5) is -1.
            return new ValueNumber((float)Math.Ceiling(aValues[0].AsNumber));
        }

        //$round(x) -> number, halves away from zero
        private static IValue FuncRound(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // With AwayFromZero, 2.5 gives 3 and -2.5 gives -3, where Math.Round's default to-even
            // mode would give 2 and -2.
            return new ValueNumber((float)Math.Round(aValues[0].AsNumber, MidpointRounding.AwayFromZero));
        }

        //$sqrt(x) -> number
        private static IValue FuncSqrt(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            // A negative argument gives NaN rather than an error.
            return new ValueNumber((float)Math.Sqrt(aValues[0].AsNumber));
        }

        //$pow(x,exponent) -> number
        private static IValue FuncPow(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER, ValueType.NUMBER);
            // Computed in double and narrowed, so a result beyond float range becomes infinity.
            return new ValueNumber((float)Math.Pow(aValues[0].AsNumber, aValues[1].AsNumber));
        }

        //$sin(angle) -> number
        private static IValue FuncSin(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            return new ValueNumber((float)Math.Sin(aValues[0].AsNumber));
        }

        //$cos(angle) -> number
        private static IValue FuncCos(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateParameters(aValues, ValueType.NUMBER);
            return new ValueNumber((float)Math.Cos(aValues[0].AsNumber));
        }
    }
}
