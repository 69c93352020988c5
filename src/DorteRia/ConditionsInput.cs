/*
 * Supplies input conditions in Conditions.Input that test a GameCharacter's pad directions,
 * buttons and control mode. Direction checks carry a pad name and a PadDir, button checks carry
 * only a button name, and each forwards its settings to the matching GameCharacter query when
 * evaluated. The down, pressed and released variants call separate queries, so the difference
 * between them is defined by GameCharacter; the two control-mode checks compare ControlMode
 * directly.
 */
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
	// ____________________________________________________________________________________
	public static partial class Conditions
	{
        public static class Input
        {
            // __________________________________________________
            public struct IsDownDir : ICondition<GameCharacter>
            {
                private string mPad;
                private PadDir mDirection;

                public IsDownDir(string aPad, PadDir aDirection)
                {
                    this.mPad = aPad;
                    this.mDirection = aDirection;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsDownDir(mPad, mDirection);
                }

                public override string ToString()
                {
                    // The label lists the direction first and the pad second.
                    return "IsDownDir{" + mDirection + "} at Pad{" + mPad + "}";
                }
            }

            // __________________________________________________
            public struct IsPressedDir : ICondition<GameCharacter>
            {
                private string mPad;
                private PadDir mDirection;

                public IsPressedDir(string aPad, PadDir aDirection)
                {
                    this.mPad = aPad;
                    this.mDirection = aDirection;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsPressedDir(mPad, mDirection);
                }

                public override string ToString()
                {
                    return "IsPressedDir{" + mDirection + "} at Pad{" + mPad + "}";
                }
            }

            // __________________________________________________
            public struct IsDownButton : ICondition<GameCharacter>
            {
                private string mButton;

                public IsDownButton(string aButton)
                {
                    this.mButton = aButton;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsDownButton(mButton);
                }

                public override string ToString()
                {
                    return "IsDownButton(" + mButton + ")";
                }
            }

            // __________________________________________________
            public struct IsPressedButton : ICondition<GameCharacter>
            {
                private string mButton;

                public IsPressedButton(string aButton)
                {
                    this.mButton = aButton;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    return aObject.IsPressedButton(mButton);
                }

                public override string ToString()
                {
                    return "IsPressedButton(" + mButton + ")";
                }
            }

			// __________________________________________________
			public struct IsReleasedButton : ICondition<GameCharacter>
            {
                private string mButton;

                public IsReleasedButton(string aButton)
                {
                    this.mButton = aButton;
                }

                public bool IsTrue(GameCharacter aObject)
                {
                    // Forwards to GameCharacter.IsReleaseButton, whose name is spelled without the
                    // d in this struct's name.
                    return aObject.IsReleaseButton(mButton);
                }

                public override string ToString()
                {
                    return "IsReleasedButton(" + mButton + ")";
                }
            }

			// __________________________________________________
			public struct IsHumanControlled : ICondition<GameCharacter>
			{
				public bool IsTrue(GameCharacter aObject)
				{
					// Only CONTROL_MODE.HUMAN matches; any other mode, CPU included, reads false.
					return aObject.ControlMode == GameCharacter.CONTROL_MODE.HUMAN;
				}

				public override string ToString()
				{
					return "IsHumanControlled";
				}
			}

			// __________________________________________________
			public struct IsCpuControlled : ICondition<GameCharacter>
			{
				public bool IsTrue(GameCharacter aObject)
				{
					// Only CONTROL_MODE.CPU matches, so a human-controlled character reads false
					// here and true in IsHumanControlled.
					return aObject.ControlMode == GameCharacter.CONTROL_MODE.CPU;
				}

				public override string ToString()
				{
					return "IsCpuControlled";
				}
			}
        }
    }
    // ____________________________________________________________________________________
}
