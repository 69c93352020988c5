/*
 * Plays the closing sequence of a time-attack or survival run, timed by mTime, which Update
 * advances every frame and Paint reads to place each element. Paint draws scrolling banners, a big
 * sign that shrinks and fades in, a sliding 'your rank' line, and the rank letter with a flash.
 * Update fires the audio cues. Once the animation is over and enough time has passed in passive
 * mode, Update starts the selection screen for the mode. OnAdded must run first to pick the mode,
 * the texts and the audio event prefix.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI.Gadgets
{
	internal class ExtraModeEndingGadget : Data.StagePlayer.Gadget
	{
		////////////////////////////////////////////////////////////////////////
		// CONSTANTS
		////////////////////////////////////////////////////////////////////////
		const float STEP_SUCCESS_ENTER_START = 0f;
		/// <summary>
		/// Timeline in seconds from OnAdded: big sign 0–2, banners from 2, 'your rank' 2.5–2.75,
		/// rank letter 2.5–3.5, its flash 3.5–4.5, exit possible after 6.5.
		/// </summary>
		const float STEP_SUCCESS_ENTER_START_END = 2f;
		const float STEP_SUCCESS_BANNERS_START = 2f;
		const float STEP_SUCCESS_BANNERS_START_END = 2.25f;
		const float STEP_YOUR_RANK_START = 2.5f;
		const float STEP_YOUR_RANK_START_END = 2.75f;
		const float STEP_RANK_LETTER_START = 2.5f;
		const float STEP_RANK_LETTER_START_END = 3.5f;

		////////////////////////////////////////////////////////////////////////
		// ATTRIBUTES
		////////////////////////////////////////////////////////////////////////

		private string mTxtTimeAttackSuccess = "MSG_TIME_ATTACK_SUCCESS";
		/// <summary>
		/// These keys are translated in place through ref, and only in time attack; in survival the
		/// displayed texts stay empty.
		/// </summary>
		private string mTxtTimeAttackSuccessBanner = "MSG_TIME_ATTACK_SUCCESS_BANNER";
		private string mTxtTimeAttackYourRank = "MSG_TIME_ATTACK_YOUR_RANK";


		private string mTxtBigSign = "";
		private string mTxtBanner = "";
		private string mTxtYourRank = "";

		private Data.GameSession.GAME_MODE mMode;

		private float mTime = 0;
		/// <summary>
		/// Grows only while the stage player is in passive mode, and gates the exit together with
		/// mTime.
		/// </summary>
		private float mEndTime = 0;

		private string mEvType = "";

		/// <summary>
		/// Index into 'SABCDEF' used by Paint; 0 is S and also triggers the new-record cue.
		/// </summary>
		public int CurrentRankIndex { get; set; }

		////////////////////////////////////////////////////////////////////////
		// LOGIC
		////////////////////////////////////////////////////////////////////////

		public override void OnAdded ()
		{
			
			base.OnAdded ();

			mMode = Data.GameSession.Inst.GameMode;

			if (mMode == Data.GameSession.GAME_MODE.TIME_ATTACK) {
				
				Assets.TEXT_MANAGER.Translate (ref mTxtTimeAttackSuccess);
				Assets.TEXT_MANAGER.Translate (ref mTxtTimeAttackSuccessBanner);
				Assets.TEXT_MANAGER.Translate (ref mTxtTimeAttackYourRank);

				mTxtBigSign = mTxtTimeAttackSuccess;
				mTxtBanner = mTxtTimeAttackSuccessBanner;
				mTxtYourRank = mTxtTimeAttackYourRank;

				// DoAudioEvent builds action names from this, e.g. 'misc_ev_time_attack_end'.
				mEvType = "time_attack";
			} else if (mMode == Data.GameSession.GAME_MODE.SURVIVAL) {

				mEvType = "survival";
			}

			mTime = 0;
			mEndTime = 0;
		}

		public override void Update (float aDelta)
		{
			base.Update (aDelta);

			float ot = mTime;
			mTime += aDelta;

			if (Data.StagePlayer.Inst.PassiveMode) {
				mEndTime += aDelta;
			}

			// Exit needs more than 6.5 s of animation (3.5 + 3) and more than 2 s of passive mode;
			// the check runs on every frame after that.
			if (mTime > STEP_RANK_LETTER_START_END+3f && mEndTime > STEP_SUCCESS_ENTER_START_END) {
				
				if (mMode == Data.GameSession.GAME_MODE.TIME_ATTACK) {
				
					Commands.StartSelectionScreenTimeAttack ();
				} else if (mMode == Data.GameSession.GAME_MODE.SURVIVAL) {

					Commands.StartSelectionScreenSurvival ();
				}
			}

			// On the first frame ot is still 0, so the 'end' cue plays and the rank check is
			// skipped for that frame.
			if (ot == 0f) {

				DoAudioEvent ("end");
				return;
			}

			// Fires as mTime crosses 3.5 s, when the rank letter has fully landed.
			if (MathBasics.PassedTimePrecise (ot, mTime, STEP_RANK_LETTER_START_END)) {

				if (CurrentRankIndex == 0) {

					DoAudioEvent ("new_record");
				}
			}
		}

		private void DoAudioEvent(string ev) {

			AudioLoader.Inst.PerformAction ("misc_ev_"+mEvType+"_" + ev);
		}

		public override void Paint (Painter g)
		{
			base.Paint (g);

			int gx = 0;
			int gy = 0;

			float time = mTime;

			// Banner
			// -------------------------------------

			float pl = 0;
			float yor = 1;
			float alp = 1;

			string text = "";
			Color col = Palette.WHITE; 
			ImageFont fon = Assets.FNT_POWER_GOLD;
		  
			string rank = "SABCDEF";
			// Clamping keeps the lookup within the 7 letters: 9 gives 'F' and -1 gives 'S'.
			string letrica = rank[MathBasics.Clamp(CurrentRankIndex, 0, rank.Length-1)].ToString();

			// Mostrar Banner
			alp = MathBasics.GetValuePortion (time, STEP_SUCCESS_BANNERS_START, STEP_SUCCESS_BANNERS_START_END);
			if (alp > 0) {

				alp *= 0.75f;

				col = Palette.CreateColor (mTime, 1f, 0.5f);

				text = mTxtBanner + " ";
				fon = Assets.FONT_SMALL_PLAIN;
				// Four strips: rows at y 53 and 62 scroll left at 60 and 90 px per second, and
				// rows at 109 and 100 scroll right at the same speeds. Opacity is capped at 75%.
				gx = -(int)(mTime * 60);
				gy = 53;
				Commands.DrawTextBanner (g, fon, text, gx, gy, Palette.BLACK, alp, col, alp, 1f, 1f);
				gx = -(int)(mTime * 90);
				gy = 62;
				Commands.DrawTextBanner (g, fon, text, gx, gy, Palette.BLACK, alp, col, alp, 2f,1f);

				gx = (int)(mTime * 60);
				gy = 109;
				Commands.DrawTextBanner (g, fon, text, gx, gy, Palette.BLACK, alp, col, alp, 1f,1f);
				gx = (int)(mTime * 90);
				gy = 100;
				Commands.DrawTextBanner (g, fon, text, gx, gy, Palette.BLACK, alp, col, alp, 2f,1f);
			}
				
			// Mostrar Texto Grande
		
			g.ApplyTransformation (Transformation.Create (177, 100));

			pl = MathBasics.GetValuePortion (time,STEP_SUCCESS_ENTER_START,STEP_SUCCESS_ENTER_START_END);
			yor = 1f - pl;

			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			alp = pl;
			alp = Interpolation.EaseInQuad (alp);
			alp = Interpolation.EaseInQuad (alp);
			// Applying EaseInQuad three times raises pl to the 8th power, so at pl = 0.5 the sign
			// is under 1% opaque and shows only near the end.
			alp = Interpolation.EaseInQuad (alp);

			// The scale starts at 2 plus the eased remainder, about 3×, and settles at exactly 1
			// when pl reaches 1.
			yor = 1 + yor + (1-pl);
			g.ApplyTransformation (Transformation.Create (0,0,yor,yor));

			gx = 0;
			col = Palette.WHITE;
			fon = Assets.FNT_POWER_GOLD;
			text = mTxtBigSign;
			// Drawn one font height above the centre point set by the translation.
			gy = -fon.Height;

			if (alp > 0) {
				
				Commands.DrawTextLine (g, text, fon, gx, gy, col, alp, 0);
			}

			g.RestoreTransformation();

			// Mostrar Texto Your Rank
			pl = MathBasics.GetValuePortion (time, STEP_YOUR_RANK_START, STEP_YOUR_RANK_START_END);
			gx = 177;
			// Slides in from 64 px right of centre to centre while fading in.
			gx += Commands.GetInterpolatedValue (time, STEP_YOUR_RANK_START, STEP_YOUR_RANK_START_END, 
				Interpolation.EaseOutQuad, 64, 0);
			col = Palette.ORANGE;
			alp = pl;
			fon = Assets.FNT_RAGE;
			text = mTxtYourRank;
			gy = 124;

			Commands.DrawTextLine (g, text, fon, gx, gy, col, alp, 0);

			// Mostrar Letra de Rank
			gy += 32;
			g.ApplyTransformation (Transformation.Create (177, gy));

			pl = MathBasics.GetValuePortion (time, STEP_RANK_LETTER_START, STEP_RANK_LETTER_START_END);
			yor = 1f - pl;

			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			yor = Interpolation.EaseInSin (yor);
			alp = pl;
			alp = Interpolation.EaseInQuad (alp);
			alp = Interpolation.EaseInQuad (alp);
			alp = Interpolation.EaseInQuad (alp);

			yor = 1 + yor + (1-pl);
			g.ApplyTransformation (Transformation.Create (0,0,yor,yor));

			gx = 0;
			col = Palette.WHITE;
			fon = Assets.FNT_POWER_GOLD;
			text = letrica;
			gy = -fon.Height / 2; //par
			col = Palette.WHITE;

			if (alp > 0) {

				Commands.DrawTextLine (g, text, fon, gx, gy, col, alp, 0);

				// Once the letter has landed, a copy drawn with the replace shader fades from 1 to
				// 0 over the next second. Resetting the shader to null keeps later drawing
				// unaffected.
				pl = MathBasics.GetValuePortion (time, STEP_RANK_LETTER_START_END, STEP_RANK_LETTER_START_END+1f);

				if (pl > 0) {

					alp = 1 - pl;
					g.AddShaderModeChange (Assets.SHADER_REPLACE);
					Commands.DrawTextLine (g, text, fon, gx, gy, col, alp, 0);
					g.AddShaderModeChange (null);
				}
			}
				
			g.RestoreTransformation();
		}
	}
}
