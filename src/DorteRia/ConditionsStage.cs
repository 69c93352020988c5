/*
 * Supplies Conditions.Stage.IsTrueAnswer, which passes a stored question object to the character's
 * stage request and returns the boolean answer.
 */
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Stage
        {
			// __________________________________________________
			public struct IsTrueAnswer : ICondition<GameCharacter>
			{
				/// <summary>
				/// Any object can serve as the question; this condition only passes it on and
				/// prints it in ToString.
				/// </summary>
				object mQuestion;

				public IsTrueAnswer(object aQuestion)
				{
					this.mQuestion = aQuestion;
				}

				public bool IsTrue(GameCharacter aObject)
				{
					return aObject.IsStageRequestAnswerTrue(mQuestion);
				}

				public override string ToString()
				{
					return "IsStageTrueAnswer{" + mQuestion + "}";
				}
			}
        }
    }
    // ____________________________________________________________________________________
}
