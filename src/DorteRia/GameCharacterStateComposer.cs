/*
 * Supplies static shorthands for state scripts. These include builders of number and string
 * trigger variables, state requests with or without extra actions, and input conditions and
 * actions. Each call, including each property read, returns a new object, so state definitions
 * never share one instance.
 */
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia
{
    /// <summary>
    /// A script of GameCharacter states, with the shorthands the state definitions use.
    /// </summary>
    public abstract class GameCharacterStateComposer : StateScriptField<GameCharacter, GameCharacter.StateDef>
    {
        /// <summary>
        /// Name of the directional pad read by every direction condition below.
        /// </summary>
        private const string PAD = "dpad";

        #region Variables
        public static TriggerVariableNumber Num(float aValue)
        {
            return new TriggerVariableNumber(aValue);
        }

        public static TriggerVariableString Str(string aValue)
        {
            // Passes null as the name, unlike VarNum, which passes the number's name along with
            // its default.
            return new TriggerVariableString(null, aValue);
        }

        /// <summary>The character's number of that name, or aDefaultValue.</summary>
        public static TriggerVariableNumber VarNum(string aNumName, float aDefaultValue)
        {
            // The default is used whenever the character has no number of that name.
            return new TriggerVariableNumber(aNumName, aDefaultValue);
        }
        #endregion

        #region Requests
        public static IAction<GameCharacter> RequestState(string aStateKey)
        {
            return new Actions.Gameplay.RequestState(aStateKey);
        }

        public static IAction<GameCharacter> RequestState(ITriggerVariable<string> aStateKey)
        {
            return new Actions.Gameplay.RequestState(aStateKey);
        }

        public static IAction<GameCharacter> RequestStateLiteral(string aStateName)
        {
            return new Actions.Gameplay.RequestStateLiteral(aStateName);
        }

        /// <summary>
        /// The params array lets a script list any number of follow-up actions after the state key,
        /// or none.
        /// </summary>
        public static IAction<GameCharacter> RequestStateWithActions(ITriggerVariable<string> aStateKey, params IAction<GameCharacter>[] aActions)
        {
            return new Actions.Gameplay.RequestStateWithActions(aStateKey, aActions);
        }

        public static IAction<GameCharacter> RequestStateLiteralWithActions(ITriggerVariable<string> aStateName, params IAction<GameCharacter>[] aActions)
        {
            return new Actions.Gameplay.RequestStateLiteralWithActions(aStateName, false, aActions);
        }
        #endregion

        #region Input
        public static ICondition<GameCharacter> IsPressedButton(string aButton)
        {
            return new Conditions.Input.IsPressedButton(aButton);
        }

        public static ICondition<GameCharacter> IsDownDir(PadDir aDirection)
        {
            // The direction is checked on the PAD input, never on a pad chosen by the caller.
            return new Conditions.Input.IsDownDir(PAD, aDirection);
        }

        public static ICondition<GameCharacter> IsPressedDir(PadDir aDirection)
        {
            return new Conditions.Input.IsPressedDir(PAD, aDirection);
        }

        /// <summary>
        /// A property rather than a field, so each read builds a new condition through IsDownDir.
        /// </summary>
        public static ICondition<GameCharacter> IsDownBack
        {
            get { return IsDownDir(PadDir.BACK); }
        }

        public static ICondition<GameCharacter> IsDownForward
        {
            get { return IsDownDir(PadDir.FORWARD); }
        }

        public static ICondition<GameCharacter> IsHumanControlled
        {
            // Takes no arguments and always reads the character it is evaluated on.
            get { return new Conditions.Input.IsHumanControlled(); }
        }

        public static IAction<GameCharacter> TurnFacing
        {
            get { return new Actions.Physic.TurnFacing(); }
        }
        #endregion
    }
}
