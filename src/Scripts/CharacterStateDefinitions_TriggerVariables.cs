/*
 * Supplies float values for character state triggers that depend on difficulty or chance. Each
 * variable is evaluated against the character passed to GetValue, so one instance can serve many
 * characters. RandomNumAccess takes other variables as its bounds, so it can wrap
 * NumAccessByDificulty or another random variable.
 */
using DorteRia;
using IxnoNix.Framework.Utils.Gameplay;

using BeatEmUpGame.Data;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        internal class NumAccessByDificulty : ITriggerVariable<float>
        {
            float easyValue, normalValue, hardValue;
            public NumAccessByDificulty(float aEasyValue, float aNormalValue, float aHardValue)
            {
                easyValue = aEasyValue;
                normalValue = aNormalValue;
                hardValue = aHardValue;
            }
            /// <summary>
            /// The result comes from the shared GetNumByDifficulty helper, which is given the
            /// character and all three stored values.
            /// </summary>
            public float GetValue(GameCharacter o)
            {
                return BeatEmUpGame.Data.Code.Utils.GetNumByDifficulty(o, easyValue, normalValue, hardValue);
            }
        }
        internal class RandomNumAccess : ITriggerVariable<float>
        {
            ITriggerVariable<float> mMin, mMax;
            public RandomNumAccess(ITriggerVariable<float> min, ITriggerVariable<float> max)
            {
                mMin = min;
                mMax = max;
            }
            /// <summary>
            /// Both bounds are evaluated again on every call, before the value is drawn from the
            /// character's own random source.
            /// </summary>
            public float GetValue(GameCharacter o)
            {
                return o.Rnd.GetFloatBetween(mMin.GetValue(o), mMax.GetValue(o));
            }
        }
        public enum STATE_CATEGORY
        {
            NORMAL, ATTACK, SPECIAL, GRAB
        }
        public enum THROW_RELEASE_ANIM
        {
            HEAD_PAIN, STOMATCH_PAIN, SPIN_V, REVERSED
        }
    }
}
