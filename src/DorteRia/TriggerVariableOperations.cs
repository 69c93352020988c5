/*
 * Extension that lets a.Multiply(b) be written, wrapping both operands in a
 * TriggerVariableNumberMult.
 */
namespace DorteRia
{
    public static class TriggerVariableOperations
    {
        public static ITriggerVariable<float> Multiply(this ITriggerVariable<float> aFirst, ITriggerVariable<float> aSecond)
        {
            return new TriggerVariableNumberMult(aFirst, aSecond);
        }
    }
}
