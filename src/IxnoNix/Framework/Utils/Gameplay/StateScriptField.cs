using System;
using System.Linq;
using System.Collections.Generic;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;

namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Script de estados, contiene el descriptor de estados.
	/// </summary>
	public abstract class StateScriptField<T, TD> : IInitializable where TD : struct {
		/// <summary>
		/// Builder state: at most one open state (mLastState) and one open trigger. In
		/// single-trigger mode the trigger is stored by name in mDefinedTriggers instead of being
		/// attached to a state.
		/// </summary>
		private string mLastTriggerName = "";
		private List<ICondition<T>> mLastConditions = new List<ICondition<T>>();
		private List<IAction<T>> mLastActions = new List<IAction<T>>();

		private Dictionary<string, StateDescriptor<T, TD>> mDefinedStates = new Dictionary<string, StateDescriptor<T, TD>>();
		private Dictionary<string, Trigger<T>> mDefinedTriggers = new Dictionary<string, Trigger<T>>();

		private bool mInitialized = false;
		private StateDescriptor<T, TD> mLastState = null;
		private bool mTriggerOpened = false;
		private bool mSingleTriggerMode = false;
		private bool mDefinedTriggerForState = false;
		private int mLastTriggerTimes = 0;

		/// <summary>
		/// Función que se ejecuta al procesar el script.
		/// </summary>
		protected abstract void OnScript ();
		protected void ComposeState (string aStateKeyName, TD aData) {
			// Type and parent default to "", meaning no category and no parent.
			ComposeState (aStateKeyName, "", aData, "");
		}

		protected void ComposeState (string aStateKeyName, string aType, TD aData) {
			ComposeState (aStateKeyName, aType, aData, "");
		}

		protected void ComposeState (string aStateKeyName, string aType, TD aData, string aParentState) {
			// The open state is not yet in mDefinedStates. It is added only when the next state or
			// trigger begins, or when Initialize runs.
			if (aStateKeyName == null || aStateKeyName == "")
				throw new System.ArgumentException ("El nombre de estado no debe estar vacio!");

			if (mDefinedStates.ContainsKey (aStateKeyName))
				throw new Exception ("El nombre de estado \"" + aStateKeyName + "\" ya fue definido.");

			// The previous state is closed before the parent lookup, so the state defined just
			// before can serve as the parent.
			CloseLastStateIfRequired ();

			if (aParentState != "" && !mDefinedStates.ContainsKey (aParentState))
				throw new Exception ("El estado padre \"" + aParentState + "\" aun no fue definido.");

			StateDescriptor<T, TD> lNewStateDescriptor;
			if (aParentState != "")
				lNewStateDescriptor = new StateDescriptor<T, TD> (mDefinedStates [aParentState]);
			else
				lNewStateDescriptor = new StateDescriptor<T, TD> ();

			lNewStateDescriptor.Name = aStateKeyName;
			lNewStateDescriptor.SetData (aData);
			lNewStateDescriptor.SetCategory (aType);
			mLastState = lNewStateDescriptor;
			mDefinedTriggerForState = false;
		}

		/// <summary>
		/// Starting a standalone trigger closes the open state. States defined later reference it
		/// by name through IncludeTrigger.
		/// </summary>
		protected void ComposeTrigger (string aTriggerKeyName) {
			CloseLastStateIfRequired ();
			CloseLastTriggerIfRequired ();

			if (mDefinedTriggers.ContainsKey (aTriggerKeyName))
				throw new System.ArgumentException ("En nombre de trigger \"" + aTriggerKeyName + "\" ya fue definido.");

			mTriggerOpened = true;
			mSingleTriggerMode = true;
			mLastTriggerName = aTriggerKeyName;
		}

		///Call this function when change a selected state.
		void CloseLastStateIfRequired () {
			if (mLastState != null) {
				CloseLastTriggerIfRequired ();

				mLastState.Close ();
				mDefinedStates.Add (mLastState.Name, mLastState);
				mLastState = null;
			}
		}
		void CloseLastTriggerIfRequired () {
			if (mTriggerOpened)
				CloseTrigger ();
		}

		public Dictionary<string, StateDescriptor<T, TD>> DefinedStates {
			get {
				return mDefinedStates;
			}
		}

		/// <summary>
		/// Heredar de otro estado.<para> Se utilizara el último estado definido </para><para> Utilizado luego de DefinedState </para>
		/// </summary>
		/// <param name="aState">State.</param>
		protected void InheritFrom (string aState) {
			if (mLastState == null)
				throw new Exception ("Debe haberse definido primero un estado antes de aplicar una herencia.");
			else if (aState != "" && !mDefinedStates.ContainsKey (aState))
				throw new Exception ("No se puede heredar de \"" + aState + "\" porque aun no fue definido ningun estado con ese nombre.");

			mLastState.InheritAll (mDefinedStates [aState]);
		}

		/// <summary>
		/// Heredar triggers.
		/// </summary>
		/// <param name="aStateName">State name.</param>
		protected void InheritTriggersFrom (string aStateName) {
			if (mLastState == null)
				throw new Exception ("Debe haberse definido primero un estado antes de heredar triggers.");
			if (mTriggerOpened)
				CloseTrigger ();
			if (!mDefinedStates.ContainsKey (aStateName))
				throw new Exception ("No se pueden heredar los triggers del estado \"" + aStateName + "\".\nDebido a que el estado no existe, o no fue definido aun.");

			mLastState.InheritTriggers (mDefinedStates [aStateName]);
		}


		/// <summary>
		/// Añade la acción a ejecutar al comienzo del estado.
		/// </summary>
		/// <param name="aAction">Action.</param>
		protected void AddStartAction (IAction<T> aAction) {
			// Start actions must come before any AddTrigger or IncludeTrigger call for the same
			// state.
			if (mLastState == null || mDefinedTriggerForState)
				throw new Exception ("Las StartActions solo pueden ser definidas antes de la declaracion de triggers.");

			mLastState.AddStartActions (aAction);
		}

		/// <summary>
		/// Añade un trigger al estado.
		/// </summary>
		/// <param name="aTimes">Aa times.</param>
		protected void AddTrigger (int aTimes) {
			AddTrigger ("NoNamed", aTimes);
		}

		/// <summary>
		/// Opens a trigger on the open state. Conditions must be added first, then actions. The
		/// trigger closes at the next trigger or state, or in Initialize.
		/// </summary>
		protected void AddTrigger (string aName, int aTimes) {
			AddTriggerPreparation ();
			mTriggerOpened = true;
			mLastTriggerName = aName;
			mLastTriggerTimes = aTimes;
		}

		protected void AddTriggerInfinite (string aName) {
			// A count of 0 means unlimited; Trigger stores it as -1.
			AddTrigger (aName, 0);
		}
		/// <summary>
		/// Agregue un Trigger que se ejecutará siempre
		/// </summary>
		protected void AddTriggerInfinite () {
			AddTrigger ("NoNamed", 0);
		}

		protected void AddTriggerOnce (string aName) {
			AddTrigger (aName, 1);
		}

		/// <summary>
		/// Añade un trigger que se ejecuta una vez.
		/// </summary>
		protected void AddTriggerOnce () {
			AddTrigger (1);
		}

		/// <summary>
		/// Incluye un trigger previamente definido, que ejecutara "aTimes" veces.
		/// </summary>
		/// <param name="aTimes">Cantidad de veces que el trigger se va a ejecutar.</param>
		/// <param name="aTrigger">Trigger.</param>
		protected void IncludeTrigger (string aTrigger, int aTimes) {
			AddTriggerPreparation ();
			if (!mDefinedTriggers.ContainsKey (aTrigger))
				throw new System.ArgumentException ("No hay ningun trigger definido de nombre \"" + aTrigger + "\".");

			// The included trigger shares its condition and actions with the named definition but
			// has its own count.
			mLastState.AddTrigger (new Trigger<T> (aTimes, mDefinedTriggers [aTrigger]));
		}

		/// <summary>
		/// Incluye un trigger previamente definido que ejecutará una sola vez.
		/// </summary>
		/// <param name="aTrigger">Trigger.</param>
		protected void IncludeTriggerOnce (string aTrigger) {
			IncludeTrigger (aTrigger, 1);
		}

		/// <summary>
		/// Incluye un trigger previamente definido que ejecutará infinitas veces.
		/// </summary>
		/// <param name="aTrigger">Trigger.</param>
		protected void IncludeTriggerInfinite (string aTrigger) {
			IncludeTrigger (aTrigger, 0);
		}

		/// <summary>
		/// Closes any open trigger and marks the state as having triggers, which blocks further
		/// start actions.
		/// </summary>
		void AddTriggerPreparation () {
			if (mLastState == null)
				throw new Exception ("Debe haberse definido primero un estado.");

			CloseLastTriggerIfRequired ();

			mDefinedTriggerForState = true;
		}

		void CloseTrigger () {
			// A standalone trigger may be closed without an open state.
			if (mLastState == null && !mSingleTriggerMode)
				throw new Exception ("No hay ningun estado para colocar el trigger.");
			if (!mTriggerOpened)
				throw new Exception ("No hay ninguna definicion de Trigger abierta.");
			// Both an empty condition list and an empty action list are rejected.
			if (mLastConditions.Count == 0)
				throw new Exception ("No hay condiciones definidas para el Trigger \"" + mLastTriggerName + "\"!");
			if (mLastActions.Count == 0)
				throw new Exception ("No hay acciones definidas para el Trigger \"" + mLastTriggerName + "\"!");

			ICondition<T> lCondition;
			// Several conditions are combined with AND. Example: three AddCondition calls give one
			// ConditionAnd over three conditions.
			if (mLastConditions.Count > 1)
				lCondition = new ConditionAnd<T> (mLastConditions.ToArray ());
			else
				lCondition = mLastConditions [0];

			Trigger<T> lTrigger = new Trigger<T> (mLastTriggerTimes, lCondition, mLastActions.ToArray ()) {
				Name = mLastTriggerName
			};

			if (mSingleTriggerMode)
				mDefinedTriggers.Add (mLastTriggerName, lTrigger);
			else
				mLastState.AddTrigger (lTrigger);

			// Reset so the next trigger starts empty and in state-attached mode.
			mLastConditions.Clear ();
			mLastActions.Clear ();
			mTriggerOpened = false;
			mSingleTriggerMode = false;
		}

		/// <summary>
		/// Añade la condición requerida al trigger actual.
		///     Condition_OP
		/// ^El trigger debe estar abierto antes de llamar esta función. 
		/// ^La función no puede ser llamada luego de añadir una Acción al trigger.
		/// </summary>
		/// <param name="aCondition">Una de las clases que hereden de ICondition.</param>
		protected void AddCondition (ICondition<T> aCondition) {
			if (!mTriggerOpened)
				throw new Exception ("Debe haber un trigger abierto antes de agregar una condicion.");
			// All conditions must come before the first action of a trigger.
			if (mLastActions.Count != 0)
				throw new Exception ("No pueden agregarse mas condiciones luego de asignar acciones a un trigger.");

			mLastConditions.Add (aCondition);
		}

		/// <summary>
		/// Siempre verdadero, posibilidad de ciclo sin fin.
		/// </summary>
		public static ConditionAlways<T> Always {
			get { return new ConditionAlways<T> (); }
		}
        /// <summary>
        /// Condicion de " negación"
        /// </summary>
        /// <param name="aCondition"></param>
        /// <returns></returns>
        public static ConditionNot<T> Not(ICondition<T> aCondition)
        {
            return new ConditionNot<T>(aCondition);
        }
		public static ConditionAnd<T> And (params ICondition<T> [] aConditions) {
			return new ConditionAnd<T> (aConditions);
		}
		public static ConditionOr<T> Or (params ICondition<T> [] aConditions) {
			return new ConditionOr<T> (aConditions);
		}
		public static ConditionXOr<T> Xor (params ICondition<T> [] aConditions) {
			return new ConditionXOr<T> (aConditions);
		}
		/// <summary>
		/// La condicion se resuelve mediante código.
		/// </summary>
		/// <param name="aExpressionDelegate">Función o método </param>
		/// <returns></returns>
		public static ConditionCode<T> CondCode (ConditionCode<T>.expression aExpressionDelegate) {
			return new ConditionCode<T> (aExpressionDelegate);
		}
		/// <summary>
		/// Agrupa una serie de acciones de tipo "IAction" sin retorno.
		/// </summary>
		/// <returns>The group.</returns>
		/// <param name="aActions">Array de acciones que serán ejecutados en orden.</param>
		public static ActionGroup<T> ActionGroup (params IAction<T> [] aActions) {
			return new ActionGroup<T> (aActions);
		}

		/// <summary>
		/// Genera una acción que se asigna mediante código.
		/// </summary>
		/// <returns>The code.</returns>
		/// <param name="aMethod">Delegado a función o método que realiza la acción.</param>
		public static ActionCode<T> ActionCode (ActionCode<T>.code aMethod) {
			return new ActionCode<T> (aMethod);
		}
		/// <summary>
		/// Acción que imprime un texto en consola.
		/// </summary>
		/// <returns>The WL.</returns>
		/// <param name="aText">String de texto a imprimir.</param>
		protected ActionWriteLine<T> ActionWL (string aText) {
			return new ActionWriteLine<T> (aText);
		}
		public static ActionConditionIfElse<T> ActionIfElse (ICondition<T> aCondition, IAction<T> aTrueAction, IAction<T> aFalseAction) {
			return new ActionConditionIfElse<T> (aCondition, aTrueAction, aFalseAction);
		}

		/// <summary>
		/// Acción IF ELSE, que permita añadir varias acciones , si se cumple la condición.
		/// </summary>
		/// <returns>The if.</returns>
		/// <param name="aCondition">Condition.</param>
		/// <param name="aTrueAction">... Acciones</param>
		public static ActionConditionIf<T> ActionIf (ICondition<T> aCondition, params IAction<T> [] aTrueAction) {
			// A single action is used directly rather than wrapped in a group.
			if (aTrueAction.Length == 1)
				return new ActionConditionIf<T> (aCondition, aTrueAction [0]);
			return new ActionConditionIf<T> (aCondition, ActionGroup (aTrueAction));
		}

		/// <summary>
		/// Acción Nulo.
		/// </summary>
		/// <value>The action none.</value>
		protected ActionNone<T> ActionVoid {
			get { return new ActionNone<T> (); }
		}

		/// <summary>
		/// Añade acciones al trigger abierto.
		/// </summary>
		/// <param name="aAction">Una de las clases que hereden de IAction.</param>
		protected void AddAction (params IAction<T> [] aAction) {
			if (!mTriggerOpened)
				throw new Exception ("Debe haber un trigger abierto antes de agregar una accion.");
			else if (mLastConditions.Count == 0)
				throw new Exception ("Debe haber al menos una condicion definida antes para agregar una accion.");

			mLastActions.AddRange (aAction);
		}

		/// <summary>
		/// Designa los tipos a los que se les puede plicar las acciones debidas a triggers o comportamientos en el StateResponder.
		/// </summary>
		/// <param name="aTypes">TYPES</param>
		protected void AddPermittedTypes (params string [] aTypes) {
			// Allowed only while a state is open and no trigger is open.
			if (mTriggerOpened || mLastState == null)
				throw new Exception ("Los PermittedTypes solo pueden ser definidas luego de un \"DefineState\".");

			mLastState.AddPermittedCategories (aTypes);
		}
		protected void AddFlags (params string [] aFlags) {
			if (mTriggerOpened || mLastState == null)
				throw new Exception ("Las Flags solo pueden ser agregadas luego de un \"DefineState\".");

			mLastState.AddFlags (aFlags);
		}

		protected void ImportStates (StateScriptField<T, TD> aOtherScriptField) {
			ImportStates (aOtherScriptField, "");
		}

		protected void ImportStates (StateScriptField<T, TD> aOtherScriptField, string aSuffix) {
			// Allowed only while no state is open.
			if (mLastState != null)
				throw new Exception ("La importacion de estados solo puede llamarse antes de definir cualquier estado.");

			foreach (string lState in aOtherScriptField.mDefinedStates.Keys) {
				// The prefix goes in front of each name: "A" with "Idle" gives "AIdle". The
				// descriptor objects themselves are shared with the other script field, not
				// duplicated.
				string lStateName = aSuffix + lState;

				if (mDefinedStates.ContainsKey (lStateName))
					throw new Exception ("Conflicto al importar estados: Ya fue previamente importado el estado \"" + lStateName + "\"");

				mDefinedStates.Add (lStateName, aOtherScriptField.mDefinedStates [lState]);
			}
		}

		/// <summary>
		/// Runs OnScript once. It then closes any trailing trigger and state, since no later call
		/// would close them.
		/// </summary>
		public void Initialize () {
			if (mInitialized)
				throw new Exception ("El script ya fue procesado.");

			OnScript ();

			// The trigger is closed before the state so that it is attached to the state.
			if (mTriggerOpened)
				CloseTrigger ();

			if (mLastState != null) {
				mLastState.Close ();
				mDefinedStates.Add (mLastState.Name, mLastState);
			}
			mInitialized = true;
		}
	}
}
