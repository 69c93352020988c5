using System;
using System.Collections.Generic;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;

namespace IxnoNix.Framework.Utils.Gameplay {
	/// <summary>
	/// Secuencia de pasos (acciones, esperas por condición y esperas por tiempo) que reproduce un SequentialPlayer.
	/// </summary>
	public class SequentialScript<T> {
		internal enum STEP_TYPE {
			ACTIONS,
			CONDITIONS,
			WAIT
		}

		internal class Step {
			public STEP_TYPE Type;
			public IAction<T> [] Actions;
			public ICondition<T> [] Conditions;
			public float Time;
		}

		private List<Step> mSteps = new List<Step> ();
		private bool mClosed = false;

		/// <summary>
		/// Exposed live; the player reads its Count on every Update.
		/// </summary>
		internal List<Step> Steps {
			get { return mSteps; }
		}

		/// <summary>
		/// Añade un paso que aplica las acciones en orden.
		/// </summary>
		public void AddActions (params IAction<T> [] aActions) {
			// A call with no actions adds a step that completes immediately.
			AddStep (new Step { Type = STEP_TYPE.ACTIONS, Actions = aActions });
		}

		/// <summary>
		/// Añade un paso que espera hasta que todas las condiciones sean verdaderas.
		/// </summary>
		public void AddConditions (params ICondition<T> [] aConditions) {
			AddStep (new Step { Type = STEP_TYPE.CONDITIONS, Conditions = aConditions });
		}

		public void AddActionCode (Action aCode) {
			// The owner passed to the action is ignored, since the wrapped code takes no
			// arguments.
			AddActions (new ActionCode<T> (delegate {
				aCode ();
			}));
		}

		public void AddConditionCode (Func<bool> aExpression) {
			AddConditions (new ConditionCode<T> (delegate {
				return aExpression ();
			}));
		}

		/// <summary>
		/// Añade un paso que espera aSeconds segundos.
		/// </summary>
		public void AddWait (float aSeconds) {
			// Zero or negative seconds still need positive elapsed time in the player before the
			// step ends.
			AddStep (new Step { Type = STEP_TYPE.WAIT, Time = aSeconds });
		}

		/// <summary>
		/// Cierra el script: no se le pueden añadir mas pasos.
		/// </summary>
		public void Close () {
			mClosed = true;
		}

		void AddStep (Step aStep) {
			// Only the Add methods are blocked; Steps itself stays mutable after Close.
			if (mClosed)
				throw new InvalidOperationException ("El script ya fue cerrado.");

			mSteps.Add (aStep);
		}
	}
}
