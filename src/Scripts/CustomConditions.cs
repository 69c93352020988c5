/*
 * Defines reusable conditions that are checked against a game character. One reads a named global
 * flag, one draws a random result, and one compares the character's height above the floor with a
 * threshold.
 */
using DorteRia;
using IxnoNix.Framework.Utils.Gameplay;
using BeatEmUpGame.Data;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Scripts
{
    public class CustomConditions
    {
        public struct IsGlobalBoolTrue : ICondition<GameCharacter>
        {
            string mGlobalBoolName;
            bool mGlobalBoolDefaultValue;
            public IsGlobalBoolTrue(string aGlobalBoolName, bool aGlobalBoolDefaultValue)
            {
                mGlobalBoolName = aGlobalBoolName;
                mGlobalBoolDefaultValue = aGlobalBoolDefaultValue;
            }
            /// <summary>
            /// The character argument is not used here: the result comes only from the global
            /// store, which is given the name together with the stored default.
            /// </summary>
            public bool IsTrue(GameCharacter aObject)
            {
                return Globals.GetGlobalBool(mGlobalBoolName, mGlobalBoolDefaultValue);
            }
        }
        public struct IsRandomBool : ICondition<GameCharacter>
        {
            ITriggerVariable<float> mNum;
            public IsRandomBool(ITriggerVariable<float> num)
            {
                mNum = num;
            }
            public bool IsTrue(GameCharacter o)
            {
                // The wrapped variable is evaluated again on each check, so its value can change
                // from one character or call to the next.
                return o.Rnd.GetBool(mNum.GetValue(o));
            }
        }
        public struct IsFloorAltitudeGreaterThan : ICondition<GameCharacter>
        {
            ITriggerVariable<float> mAltitude;
            public IsFloorAltitudeGreaterThan(
                ITriggerVariable<float> altitude)
            {
                mAltitude = altitude;
            }
            public bool IsTrue(GameCharacter o)
            {
                int floorAt = GameField.Inst.GetFloorAt(
                    o.Id, o.IntX, o.IntZ, false);
                // Example: a floor value of 100 and an IntY of 60 give 40, which passes a
                // threshold of 30 but fails a threshold of exactly 40, because the comparison is
                // strict.
                return floorAt - o.IntY > mAltitude.GetValue(o);
            }
        }
    }
}
