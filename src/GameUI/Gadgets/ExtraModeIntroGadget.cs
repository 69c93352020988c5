/*
 * Shows the READY / FIGHT intro of a stage and hands control to the player at the FIGHT impact.
 * Update advances mStartTime. At 1.7 s it plays the hit sounds and a voice, shakes the world and
 * ends passive mode, and at 2.45 s it marks the gadget Done. Paint reads the same clock to fade in
 * the READY sign, drop and shrink FIGHT, flash the screen after the hit and slide FIGHT out.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI.Gadgets
{
	internal class ExtraModeIntroGadget : Data.StagePlayer.Gadget
	{
		////////////////////////////////////////////////////////////////////////
		// CONSTANTS
		////////////////////////////////////////////////////////////////////////
		const float INTRO_SIGN_READY_START = 0.75f;
		/// <summary>
		/// Seconds since OnAdded: READY fades in from 0.75, FIGHT drops 1.5–1.7 and slides out
		/// 2.2–2.45.
		/// </summary>
		const float INTRO_SIGN_FIGHT_START = 1.5f;
		const float INTRO_SIGN_FIGHT_HIT = 1.7f;
		const float INTRO_STEP_END_START = 2.2f;
		const float INTRO_STEP_END = 2.45f;

		// Ready sign
		private float mStartTime;
		private string mTxtReady;

		// Fight Sign
		private string mTxtFight;

		public override void OnAdded ()
		{
			base.OnAdded ();

			TopMost = true;

			mTxtReady = Assets.TEXT_MANAGER.GetText ("MSG_SCORE_ATTACK_READY");
			mTxtFight = Assets.TEXT_MANAGER.GetText ("MSG_SCORE_ATTACK_FIGHT");

			AudioLoader.Inst.PerformAction ("misc_ev_score_attack_action_intro");
		}
			

		public override void Update (float aDelta)
		{
			base.Update (aDelta);

			float ntime = mStartTime;
			mStartTime += aDelta;

			// Runs once, on the frame mStartTime crosses 1.7 s; one of four start voices is chosen
			// at random.
			if (MathBasics.PassedTimePrecise (ntime, mStartTime, INTRO_SIGN_FIGHT_HIT)) {

				Data.StagePlayer.Inst.DisablePassiveMode ();
				AudioLoader.Inst.PerformAction ("misc_ev_score_attack_action_start_" + 
					Rnd.Inst.Choose ("1", "2", "3", "4"));

				Commands.PlaySound (Assets.SND_PUNCH_4, 1, INTRO_SIGN_READY_START);

				Commands.PlaySound (Assets.SND_FINAL_PUNCH);
				Commands.PlaySound (Assets.SND_FINAL_PUNCH_2);

				Commands.PlaySound (Assets.SND_FINAL_KICK, 1, 0.5f);
				Commands.PlaySound (Assets.SND_FINAL_KICK_2);

				Data.GameField.Inst.ShakeWorld (INTRO_SIGN_READY_START);
				Data.GameField.Inst.MakeCineticLines (Palette.WHITE, BLEND_MODE.NORMAL, 1f, 2f, 2f / 30f);
			}

			// PassiveMode is forced off on every frame after the hit, not only once.
			if (mStartTime > INTRO_SIGN_FIGHT_HIT) {
				Data.StagePlayer.Inst.PassiveMode = false;
			}

			if (mStartTime > INTRO_STEP_END) {
				Done = true;
			}
		}

		public override void Paint (Painter g)
		{
			base.Paint (g);

			DrawStart (g);
		}

		private void DrawStart(Painter g) {

			if (mStartTime > INTRO_STEP_END) {
				return;
			}

			if (mStartTime > INTRO_SIGN_FIGHT_HIT) {
				
				g.DrawRectangle (Assets.SURFACE_INGAME.FullRect, Palette.WHITE,
					MathBasics.GetValuePortion(mStartTime, 1.95f, 1.75f));
			}

			int gx = 0;
			int gy = 0;
			string text = "";
			ImageFont font = Assets.FNT_POWER_GOLD;

			Color col = Palette.WHITE;
			float yor = 1f;
			float alp = 1f;
			float rot = 0f;

			// Drawing READY sign
			if (mStartTime < INTRO_SIGN_FIGHT_HIT) {
				
				// READY fades in over 0.75–1.25 s, and its backing strip uses 75% of that opacity.
				alp = MathBasics.GetValuePortion (mStartTime, INTRO_SIGN_READY_START, 1.25f);
				text = mTxtReady;

				gx = 177 + Commands.GetInterpolatedValue (mStartTime, 1, INTRO_SIGN_READY_START,
					Interpolation.EaseInSin, 0, 16);
			
				gy = 36;

				g.DrawRectangle (new Rectangle (0, gy, 354, font.Height+2), Palette.BLACK, alp*INTRO_SIGN_READY_START);

				Commands.DrawTextLine (g, text, font, gx, gy, col, alp, 0);
			}

			// Drawing FIGHT sign

			alp = MathBasics.GetValuePortion (mStartTime, INTRO_SIGN_FIGHT_START, INTRO_SIGN_FIGHT_HIT)*
				MathBasics.GetValuePortion (mStartTime, INTRO_STEP_END, INTRO_STEP_END_START);
			gx = 177 + Commands.GetInterpolatedValue (mStartTime, INTRO_STEP_END_START, INTRO_STEP_END,
				Interpolation.EaseInQuad, 0, 100);
			
			// FIGHT falls from -44 (52 - 96) at 1.5 s to 52 at 1.7 s while its scale shrinks from
			// 6 to 2. Its alpha fades in over that window and out over 2.2–2.45 s.
			gy = 36 + 16 - MathBasics.Round( 96*(1-MathBasics.GetValuePortion (mStartTime, INTRO_SIGN_FIGHT_START, INTRO_SIGN_FIGHT_HIT)));

			yor = 2+ (1-MathBasics.GetValuePortion (mStartTime, INTRO_SIGN_FIGHT_START, INTRO_SIGN_FIGHT_HIT))*4;

			gx -= Data.GameField.Inst.WorldShakeOffset.X;
			gy -= Data.GameField.Inst.WorldShakeOffset.Y;

			g.ApplyTransformation(Transformation.Create(gx, gy, yor, yor, rot));

			text = mTxtFight;

			if (mStartTime > INTRO_SIGN_FIGHT_HIT) {
				
				// The red stroke behind the text appears only after the hit.
				g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("back_stroke"), 0, 16, 0.75f, 0.5f, 0, Palette.Nes.RED_LV2, alp);
			}

			Commands.DrawTextLine (g, text, font, 0, 0, col, alp, 0);

			g.RestoreTransformation();

		}
	}
}
