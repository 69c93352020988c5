/*
 * Runs the title screen: a timed logo intro drawn over a muted demo match, then a menu layer that
 * takes player input. Update advances the timers and triggers letter hits, shake and flash, and
 * Paint reads the same fields to draw each frame, so both must keep the same time base. The first
 * frame after the initial wait builds the demo match and sets continue mode, and later entries
 * into the state skip that setup. Static helpers reach the current instance through mInst to show
 * or hide the title and coins, and do nothing when no instance is registered.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using BeatEmUpGame.GameUI;

using Assets = BeatEmUpGame.Assets;
using Constants = BeatEmUpGame.Constants;
using Commands = BeatEmUpGame.Commands;

namespace BeatEmUpGame.GameStates
{
	/// <summary>
	/// Holds the title timeline in mNewTitleTime, in seconds after the initial wait, plus decaying
	/// effect timers (flash, blink, shake) that Paint reads directly.
	/// </summary>
	internal sealed class TitleState : GameStateWithPainter
	{
		#region -- CONSTS --

		//Title letter timings
		private const float LETTER_DURATION			= 0.22f;
		/// <summary>
		/// Delay before the first letter lands; equal to T_START_ENTER_F, so the letters start 0.4
		/// s into the timeline.
		/// </summary>
		private const float WAIT_START				= 0.4f;
		private const float T_START_ENTER_F			= 0.4f + 0 * LETTER_DURATION;
		private const float T_START_ENTER_I			= 0.4f + 1 * LETTER_DURATION;
		private const float T_START_ENTER_G			= 0.4f + 2 * LETTER_DURATION;
		private const float T_START_ENTER_H			= 0.4f + 3 * LETTER_DURATION;
		private const float T_START_ENTER_T			= 0.4f + 4 * LETTER_DURATION;
		private const float T_START_ENTER_APOSTROPHE	= 0.4f + 5 * LETTER_DURATION;
		private const float T_START_ENTER_N			= 0.4f + 6 * LETTER_DURATION;
		/// <summary>
		/// The final word grows in over 2.47 to 3.44 s, that is 0.97 s, and its end also starts the
		/// press-start prompt.
		/// </summary>
		private const float T_START_ENTER_RAGE		= 2.47f;
		private const float T_END_ENTER_RAGE		= 3.44f;
		private const float T_PRESS_ANY_KEY_ENTER_START = T_END_ENTER_RAGE;
		/// <summary>
		/// The prompt finishes entering 1.2 s after the final word lands, at 4.64 s; the looping
		/// sparkles and the credits fade start from here.
		/// </summary>
		private const float T_PRESS_ANY_KEY_ENTER_END	= 3.44f + 1.2f;

		#endregion

        #region -- FIELDS --

        /// <summary>
        /// Seconds of full-screen additive flash left; Update lowers it by the frame delta and its
        /// value is also the flash alpha.
        /// </summary>
        float mFlashTime;
		Color mFlashColor;
		float mBlinkTime;
		/// <summary>
		/// Seconds of logo shake left; Update turns it into the pixel offset in mShakeOffset, which
		/// DrawNewTitle adds to every logo draw.
		/// </summary>
		float mShakeTime;
		Coord2D mShakeOffset;

		/// <summary>
		/// Seconds since the title timeline passed T_PRESS_ANY_KEY_ENTER_START; it stays 0 until
		/// then and gates the demo update (above 0) and menu input (above 1).
		/// </summary>
		float mEndTime;

		/// <summary>
		/// Demo match drawn behind the logo; null until the first started frame and cleared again
		/// when OnStart runs in continue mode.
		/// </summary>
		GameplayContainer mGameplay;
		InputProvider mInputProvider;
		/// <summary>
		/// Menu layer built in OnStart around the press-any-key component; Update and Paint use it
		/// without a null check.
		/// </summary>
		ComponentLayerGroup mMainMenu;

		/// <summary>
		/// Set once the demo match is built; afterwards OnStart takes its short path and
		/// MustContinue reports true.
		/// </summary>
		bool mContinueMode;

		//
		float mInitialWait = 1.1f + 0.0f;


		/// <summary>
		/// Count-down in seconds before Update and Paint do anything; both return early while it is
		/// above zero.
		/// </summary>
		private float INITIAL_WAIT	= 1.0f;

		/// <summary>
		/// Current title instance, set in OnStart; the static helpers below act on it.
		/// </summary>
		static TitleState mInst = null;
		public static TitleState Inst {
			get{
				return mInst;
			}
		}
		#endregion

		#region EVENT CALLS 
		
		/// <summary>
		/// Requests the coin counter for the current instance; without an instance the call is
		/// ignored.
		/// </summary>
		public static void ShowCoins() {
			if (mInst == null) {
				return;
			}
			mInst.mMustShowCoins = true;
		}

		#endregion

		/// <summary>
		/// Prepares the state on every entry and counts entries in StartCount, which later decides
		/// whether accept may skip the intro.
		/// </summary>
		protected override void OnStart()
		{
			mStarted		= false;
 
			//
 
			++StartCount;

			//
			{
				// Any coin balance above zero unlocks VS mode each time the title is entered.
				if (SaveData.Inst.Coins > 0) {
					SaveData.Inst.UnlockContent(Constants.SHOP_ITEM.VS_MODE);
				}
			}
 
			//Clean up some crap
			Commands.RestoreGameplaySettings();

			//
			if (mContinueMode) {
				// When a demo was already built, the demo is dropped and the remaining setup is
				// skipped, so timers, menu and mInst keep the values from the earlier entry.
				mGameplay = null;
				AudioLoader.Inst.PerformAction("title_screen_ev_skip");
				return;
			}
			 
			//
			mInst			= this;
			// Text refresh and logging happen only on the full setup path, not on continue
			// entries.
			Constants.RefreshGenericsTexts();
			App.Inst.Log("Enters to Title Screen");
			//

			mTitleViewValue	= 1f;
			// Title starts fully shown (mTitleViewValue 1) and coins hidden.
			mMustShowTitle	= true;
			mMustShowCoins	= false;

			//
			TransitionStart = new Commands.TransitionMethod(Commands.TransitionFade);
			TransitionEnd	= new Commands.TransitionMethod(Commands.TransitionPaperQuads);
			// Leaving normally uses the paper-quads transition, but a fade is used instead when
			// the game has not yet reached its first update.
			if (!BaseGameState.FirstUpdateReached) {
				TransitionEnd = new Commands.TransitionMethod(Commands.TransitionFade);
			}

			AutoClear = true;

			//New logo
			{
				string tID = "title_small";
				if (Globals.GetGlobalBool("use_old_title")) {
					tID = "old_" + tID;
				}
			}

			//
			mBlinkTime		= 0f;
			// Shake and blink start idle, so nothing moves until the first letter hit sets
			// mShakeTime.
			mShakeTime		= 0f;
			mShakeOffset	= Coord2D.Zero;

			//
			EscapeKeyToMenu	= true;

			//
			mEndTime		= 0f;

			//
			mInputProvider = new InputProvider();
			// The main menu is handed to the press-any-key component, which starts hidden; only
			// the press-any-key component is put in the layer group here.
			MainMenuComponent tMainMenu = new MainMenuComponent();
			PressAnyKeyComponent tPressAnyKey = new PressAnyKeyComponent(tMainMenu);
			tPressAnyKey.Visible = false;
			ComponentLayerGroup tLayerGroup = GameUICommands.CreateComponentLayer(tPressAnyKey);
			// The layer covers only its back, leaving the demo and logo visible behind the menu.
			tLayerGroup.CoverOnlyBack = true;

			//

			mMainMenu = tLayerGroup;
		}

		protected override void OnEnd()
		{
		}

		/// <summary>
		/// Target for mTitleViewValue; ShowTitle and HideTitle set it and Update moves the view
		/// value toward it at 1 per second.
		/// </summary>
		bool mMustShowTitle;
		bool mMustShowCoins;
		/// <summary>
		/// Coin counter visibility from 0 to 1, eased toward mMustShowCoins at 4 per second, so a
		/// full change takes 0.25 s.
		/// </summary>
		float mShowCoinsValue;
		float mTitleViewValue;

		/// <summary>
		/// Intro timeline in seconds; all letter, word and prompt timings are compared against it.
		/// </summary>
		float mNewTitleTime;

		//
		private bool mNewTitleMustFade;
		/// <summary>
		/// Seconds since the main menu reached the top of the layer group; drives the logo spinning
		/// away and the credits sliding.
		/// </summary>
		private float mNewTitleFadeTime;

		/// <summary>
		/// Per-frame order: coin animation, initial wait, title clocks, one-time demo setup, muted
		/// demo update and menu input, hit effects, effect decay, then the hand-off to the menu
		/// phase.
		/// </summary>
		public override void Update(float aDelta)
		{
			base.Update(aDelta);

			// Coin animation runs even during the initial wait, because it comes before the early
			// return.
			Commands.UpdateCoinAnimation(aDelta);

			//
			{
				// Clears the coin request each frame before mShowCoinsValue is moved toward it
				// below.
				mMustShowCoins = false;
			}

			//
			mInitialWait -= aDelta;
			if (mInitialWait > 0f) {
				return;
			}

			//
			{
				// The timeline starts counting only after the initial wait has run out.
				mNewTitleTime += aDelta;

				{
					if (mNewTitleMustFade) {
						// Fade time keeps growing once started, even if another component later
						// covers the main menu.
						mNewTitleFadeTime += aDelta;
					}

					//
					if (mMainMenu != null && mMainMenu.TopComponent is MainMenuComponent) {
						// The fade starts as soon as the main menu is the top component, which
						// also hides the press-start prompt in DrawNewTitle.
						mNewTitleMustFade = true;
					}
				}
			}

			//
			if (!mStarted) {
				// Setup happens on the first frame with positive state time; that frame returns
				// without running title logic.
				if (StateTime > 0) {
					mStarted = true;
					// Builds a CPU-only demo match with fixed players, normal difficulty, friendly
					// hits off and a fixed stage.
					Commands.SetActivePlayers("gal", "minotaur", "master");
					Commands.SetAllCpuPlayers();
					Commands.SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
					Commands.SetFriendlyHit(Constants.FRIENDLY_HIT_MODE.DISABLED);
					Commands.SetStageFile("test_bg_rainy_forest");

					Commands.SetDemoModeGlobals();

					mGameplay = new GameplayContainer();
					mGameplay.Initialize();
					// Keeps the demo stage from switching state while it runs behind the title.
					StagePlayer.Inst.AllowChangeStates = false;

					AudioLoader.Inst.PerformAction("title_screen_ev_start");

					// Marks the demo as built so later OnStart calls take the short path.
					mContinueMode = true;
				}

				//
				return;
			}

			//
			if (mEndTime > 0f) {
				// The demo is updated with skip controls off and sound and music in fake mode,
				// then restored right after, so only this call is affected.
				StagePlayer.Inst.DisabledSkipControls = true;

				//Muted effects
				SoundPlayer.Inst.FakeMode = true;
				MusicPlayer.Inst.FakeMode = true;

				//
				mGameplay.Update(aDelta);

				SoundPlayer.Inst.FakeMode = false;
				MusicPlayer.Inst.FakeMode = false;
				StagePlayer.Inst.DisabledSkipControls = false;

				//
				if (mEndTime > 1) {
					// Menu input is read only after 1 s of the menu phase and 0.5 s of state time,
					// so a held key from the intro does not act on the menu.
					if (StateTime > 0.5f) {
						mInputProvider.ProcessInput(aDelta);
					}

					mMainMenu.Update(aDelta);
					mMainMenu.Process(mInputProvider, aDelta);
				}
			}

			//
			{
				UpdateTitleLogic(aDelta);
			}

			//
			{
				// Blink and flash fall by 1 per second and stop at 0; their remaining time doubles
				// as alpha in Paint.
				mBlinkTime		-= aDelta;
				if (mBlinkTime < 0) {
					mBlinkTime = 0;
				}

				mFlashTime		-= aDelta * 1;
				if (mFlashTime < 0) {
					mFlashTime = 0;
				}

				if (mShakeTime > 0) {
					// Shake strength follows remaining time: above 0.2 s gives 4, above 0.1 gives
					// 3, above 0.05 gives 2, else 1.
					int tShakeIdx = 1;
					if (mShakeTime > 0.2f) {
						tShakeIdx = 4;
					}
					else if (mShakeTime > 0.1f) {
						tShakeIdx = 3;
					}
					else if (mShakeTime > 0.05f) {
						tShakeIdx = 2;
					}

					//
					{
						bool tIsXA, tIsYB;

						// Weak shakes flip X every 1/30 s and Y every 1/60 s of remaining time;
						// strong shakes flip X every 1/15 s and Y every 1/30 s.
						if (tShakeIdx < 3) {
							tIsXA = mShakeTime % (1.00f/15) < (0.5f/15.00f);
							tIsYB = mShakeTime % (0.5f/15)  < (0.25f/15);
						}
						else {
							tIsXA = (mShakeTime * 0.5f) % (1.00f/15) < (0.5f/15.00f);
							tIsYB = mShakeTime % (1.00f/15) < (0.5f/15);
						}


						if(tIsXA)
						{
							// Each axis swings between 1 - strength and strength; for the final
							// hit at strength 4 that is -3 or 4 pixels.
							mShakeOffset.X = -tShakeIdx + 1;
							mShakeOffset.Y = tIsYB ? -tShakeIdx + 1 : tShakeIdx;
						}
						else
						{
							mShakeOffset.X = tShakeIdx;
							mShakeOffset.Y = tIsYB ? tShakeIdx : -tShakeIdx + 1;
						}
					}

					// The countdown runs after the offset is computed, so the last frame still
					// uses a non-zero shake.
					mShakeTime		-= aDelta;
					if (mShakeTime < 0) {
						mShakeTime = 0;
					}
				}
			}

			// Past 3.44 s the title enters its menu phase; the audio event fires only on the first
			// such frame, while mEndTime is still 0.
			if (mNewTitleTime > T_PRESS_ANY_KEY_ENTER_START) {
				if (mEndTime == 0) {
					AudioLoader.Inst.PerformAction("title_screen_ev_menu_enter");
				}

				//
				mEndTime	   += aDelta;

				//
				if (mMustShowTitle) {
					// The title view moves toward shown or hidden at 1 per second and is clamped
					// to 0 to 1.
					mTitleViewValue += aDelta;
					if (mTitleViewValue > 1f) {
						mTitleViewValue = 1f;
					}
				}
				else {
					mTitleViewValue -= aDelta;
					if (mTitleViewValue < 0f) {
						mTitleViewValue = 0f;
					}
				}

				//
				mShowCoinsValue = MathBasics.MoveValue(mShowCoinsValue,		mMustShowCoins ? 1 : 0,		aDelta * 4f);
				// Returns so the skip check below runs only before the menu phase.
				return;
			}
			else if (StartCount > 1 && 
					 mNewTitleTime < T_PRESS_ANY_KEY_ENTER_START && 
					 GameSession.Inst.IsPressedAnyAccept()) { 
				// From the second entry on, pressing accept jumps the intro to the menu phase; the
				// letter-hit checks in UpdateTitleLogic may then not fire on the skipped moments.
				mNewTitleTime = T_PRESS_ANY_KEY_ENTER_START;
			}
		}

		/// <summary>
		/// Draw order: demo, black overlay, menu, logo, credits, coins, then the in-game surface
		/// and the red blink on top.
		/// </summary>
		protected override void Paint(Painter g)
		{
			if (mInitialWait > 0)
			{
				return;
			}
			
			// The demo comes out of black as mEndTime goes from 1.2 to 5.2 s, eased with a sine-in
			// curve.
			float tDebugOffset = MathBasics.GetValuePortion(mEndTime, 1.2f, 5.2f);

			//
			{
				g.Reset();
				g.Smoothing = false;

				//Background demo gameplay
				if(mGameplay != null)
				{
					mGameplay.Paint(g, 0, 0);

					g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, 1f - Interpolation.EaseInSin(tDebugOffset));
				}
			}

			//
			mMainMenu.Draw(g, StateTime, 0, 0);

			{
				DrawNewTitle(g);
			}

			// The credits line fades in during the 2 s after 4.64 and slides its x from 177 to 113
			// over the first 0.5 s of the menu fade.
			Commands.DrawTextLine(g, "GAME BY JOHN DOE - MUSIC BY JANE ROE", Assets.FONT_SMALL, 
								  (int)MathBasics.Round(MathBasics.Median(177, 113, Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mNewTitleFadeTime, 0, 0.5f)))), 186, 
				    Palette.LIGHT_GRAY, 
				    MathBasics.GetValuePortion(mNewTitleTime, T_PRESS_ANY_KEY_ENTER_END, T_PRESS_ANY_KEY_ENTER_END + 2.0f));



			// Coin visibility passed through the same 0 to 1 portion helper before drawing.
			float tCoinValue = MathBasics.GetValuePortion(mShowCoinsValue, 0, 1);

			Commands.DrawCoins(g, tCoinValue);

			g.Draw(Assets.SURFACE_INGAME, 0);

			if(mBlinkTime > 0)
			{
				// The blink's remaining time is used as the alpha of a full-surface red rectangle.
				g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.Nes.RED_LV1, mBlinkTime);
			}
		}

		/// <summary>
		/// Fires the sound, shake and flash hits at fixed moments in the title timeline; PassedTime
		/// is given the current time and delta so each hit fires on one frame.
		/// </summary>
		void UpdateTitleLogic(float dt)
		{
			//
			if (Commands.IsDebugKeyPressed(Key.F5)) {
				// Debug key returns to the title state.
				Commands.GoToTitle();
			}
	
			//

			//Title hits
			float tT			= mNewTitleTime;
			// Volume for all title hits; the extra break sounds use 0.75 of it.
			float tShakePower	= 0.4f;

			//
			if( MathBasics.PassedTime(tT, dt, T_START_ENTER_I) ||
				MathBasics.PassedTime(tT, dt, T_START_ENTER_G) ||
				MathBasics.PassedTime(tT, dt, T_START_ENTER_H) ||
				MathBasics.PassedTime(tT, dt, T_START_ENTER_T) ||
				MathBasics.PassedTime(tT, dt, T_START_ENTER_APOSTROPHE) ||
				MathBasics.PassedTime(tT, dt, T_START_ENTER_N) ||
				MathBasics.PassedTime(tT, dt, 1.94f)
				)
			{
				mShakeTime = 0.1f;
				mFlashTime = 0.2f;
				mFlashColor = Palette.RED;

				Commands.PlaySound(Assets.SND_PUNCH_3, tShakePower);
			}

			//Last letter
			if (MathBasics.PassedTime(tT, dt, T_END_ENTER_RAGE))
			{
				// The final word's landing at 3.44 s gives the strongest hit: 0.5 s shake
				// (strength 4) and a full 1 s flash, plus sounds that start later.
				mShakeTime = 0.5f;
				mFlashTime = 1f;
				mFlashColor = Palette.RED;

				Commands.PlaySound(Assets.SND_PUNCH_4, tShakePower);
				Commands.PlaySound(Assets.SND_FINAL_KICK, tShakePower);

				//Some breaks
				Commands.PlaySound(Assets.SND_PUNCH_4, 0.75f * tShakePower, 0.5f);
				Commands.PlaySound(Assets.SND_BONE_CRUSHED, 0.75f * tShakePower, 1.2f);
			}
		}

		/// <summary>
		/// Draws the logo in layers under one transform: full logo, letters, final word, its
		/// additive and border effects, sparkles, the flash and the press-start prompt.
		/// </summary>
		private void DrawNewTitle(Painter g)
		{
			//
			float tT = mNewTitleTime;
			// The bounds are given high to low, so this value runs opposite to the fade time and
			// darkens the backdrop less as the menu fade goes on.
			float tFadeValue = MathBasics.GetValuePortion(mNewTitleFadeTime, 0.25f, 0.0f);

			//
			float tEnterValue	= MathBasics.GetValuePortion(tT, 0, 0.5f) * mTitleViewValue;
			float tAlpha = tEnterValue;
			float tBlackAlpha	= tAlpha;
			// Nothing is drawn once the title is hidden or before the timeline starts.
			if (tAlpha <= 0) {
				return;
			}

			//BLACK background background
			g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, tBlackAlpha * 0.8f * tFadeValue);

			//Last image with orange brush decoration
			Image tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_full");

			int tX = mShakeOffset.X;
			int tY = mShakeOffset.Y;
			float tScale = 1f;
			float tRotation = 0f;

			//Letters
			Color tOverBlack = Palette.WHITE;
			{
				//
				float tEnterBlackValue	= MathBasics.GetValuePortion(mNewTitleFadeTime, 0f, 1f);

				//Black part
				{
					//0: Pre-Skew
					g.ApplyTransformation(Transformation.Create(177,100));

						// Origin at (177, 100); during the menu fade the logo moves up to 120 px
						// right and 58 px up.
						float tOnFinished	= Interpolation.EaseOutQuad(tEnterBlackValue);

						// Scale shrinks from 1 toward 0.4 with a jump-curve dip of up to 0.45
						// added while the logo spins two full turns.
						tScale  = 
							MathBasics.Median(1f,    0.4f, Interpolation.EaseInOutQuad(tEnterBlackValue)) + 
							MathBasics.Median(0, -0.45f,   Interpolation.Jump(         tEnterBlackValue));
						
						// Smoothing turns on only while the logo transforms during the fade.
						if (tEnterBlackValue > 0) {
							g.AddSmoothingChange(true);
						}

						//
						g.ApplyTransformation(Transformation.Create(
										Commands.GetInterpolatedValue(tOnFinished, 0.0f, 1, Interpolation.EaseInOutQuad,   0,  120), 
										Commands.GetInterpolatedValue(Interpolation.EaseInQuad(tEnterBlackValue), 0.0f, 1, Interpolation.EaseInOutQuad,   0, -58), 
										tScale,
										tScale,
										MathBasics.TAU * 2f * Interpolation.EaseInOutQuad(tEnterBlackValue)));
						// The spin scale is already in the transform, so tScale is reset before
						// the per-draw pulse below.
						tScale = 1;

						//
						tScale = 1 + Interpolation.Jump(MathBasics.GetValuePortion(tT, 3.44f, 3.79f)) * 0.2f;


						//Raise the logo
						tY += MathBasics.Round(Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(tT, 3.44f, 3.44f + 1.2f)) * -8);

						// The full logo appears within 0.1 s after the final word lands, pulses
						// 20% in scale over 3.44 to 3.79 s and rises 8 px over 3.44 to 4.64 s.
						tBlackAlpha = MathBasics.GetValuePortion(tT, T_END_ENTER_RAGE, T_END_ENTER_RAGE + 0.1f) * tAlpha;

						//
						//Start
						g.DrawImage(tImage, tX,tY, tScale,      tScale, 0, Palette.WHITE, tBlackAlpha);


						// After the final word lands the letters pulse between orange and white on
						// a 1.1 s loop.
						tOverBlack = Palette.WHITE;
						if (tT > T_END_ENTER_RAGE) {
							tOverBlack = Color.BlendTint(Palette.ORANGE, Palette.WHITE, 0.5f + MathBasics.Sin(Commands.GetLoopRad(tT, 1.1f)) * 0.5f);
						}
					//END 0: Pre-Skew
				}

				//Letter by letter
				{
					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_f");
					//
					float startTime		= WAIT_START;
					// Each letter shrinks from scale 2 to 1 over its 0.22 s window and is fully
					// opaque by the middle of that window.
					float endTime		= startTime + LETTER_DURATION;
					float tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale				= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha				= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_i");
					//
					startTime		= T_START_ENTER_I;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_g");
					//
					startTime		= T_START_ENTER_G;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_h");
					//
					startTime		= T_START_ENTER_H;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_t");
					//
					startTime		= T_START_ENTER_T;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					
					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_apostrophe");
					//
					startTime		= T_START_ENTER_APOSTROPHE;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					//
					tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_n");
					//
					startTime		= T_START_ENTER_N;
					endTime			= startTime + LETTER_DURATION;
					tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
					tScale			= MathBasics.Median(2, 1, Interpolation.EaseInQuad(tFXValue));
					tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0.0f, 0.5f) * tEnterValue;
					g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

					// Shader mode is reset between the letters and the final word.
					g.AddShaderModeChange(null, new Shader.Params[0]);

					tOverBlack = Palette.WHITE;

					//Final RAGE
					{
						tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_rage");

						//
						startTime		= T_START_ENTER_RAGE;
						endTime			= T_END_ENTER_RAGE;
						tFXValue		= MathBasics.GetValuePortion(	tT, startTime,		endTime);
						// The final word shrinks from 3 to 1 on a cubic curve and is fully opaque
						// after 75% of its 0.97 s entry.
						tScale			= MathBasics.Median(3, 1, tFXValue * tFXValue * tFXValue);
						tAlpha			= MathBasics.GetValuePortion(	tFXValue, 0,		0.75f) * tEnterValue;

						//Main draw
						g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

						//Pre-Mix
						if (tT > T_END_ENTER_RAGE) 
						{
							// High-to-low bounds make the additive copy start at half strength on
							// impact and fade out over 1 s.
							tAlpha		= MathBasics.GetValuePortion(	tT, 
												 T_END_ENTER_RAGE + 1.00f,		
												 T_END_ENTER_RAGE) 
										* 0.5f
										* tEnterValue;

							//Additive copy
							g.AddShaderModeChange(Assets.SHADER_REPLACE, new Shader.Params[0]);
							// Blend mode is set back to normal straight after the additive copy so
							// later draws are not affected.
							g.AddBlendModeChange(BLEND_MODE.ADD);
							g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);
							g.AddBlendModeChange(BLEND_MODE.NORMAL);

							//Border
							{
								// The border fades in over the same 1 s the additive copy fades
								// out.
								tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_border");

								//
								tAlpha		= MathBasics.GetValuePortion(	tT, 
													 T_END_ENTER_RAGE,		
													 T_END_ENTER_RAGE + 1.00f) 
											* tEnterValue;

								g.AddShaderModeChange(null, new Shader.Params[0]);
								{
									// The border tint swings between orange and white on a fast
									// loop.
									Color tBlackColor		= Color.BlendTint(Palette.ORANGE, Palette.WHITE, 0.5f + MathBasics.Sin(Commands.GetLoopRad(tT, 12)) * 0.5f);

									//
									g.DrawImage(tImage, tX,tY, tScale, tScale, 0,  tBlackColor, tAlpha);
								}
								g.AddShaderModeChange(null, new Shader.Params[0]);

								//

								//Secondary black effect
								{
									//
									if (tT < T_END_ENTER_RAGE + 0.5f) {
										// Speed lines show only for 0.5 s after impact, fading out
										// and flickering, and are mirrored every 1/30 s.
										tAlpha		= MathBasics.GetValuePortion(	tT, 
															 T_END_ENTER_RAGE + 0.5f,		
															 T_END_ENTER_RAGE);

										tAlpha	   *= 0.5f + MathBasics.Sin(Commands.GetLoopRad(tT, 24f)) * 0.5f;

										//
										tImage = Assets.IMGLIB_HUD_PROPS.GetImage("cinetic_lines");
										g.DrawImage(tImage, tX, 
															tY, 
															tT % (1f/15) < 0.5f/15f ? tScale : -tScale, 
															tScale, 
															0,  
															Palette.WHITE, 
															tAlpha);
									}
								}
							}
						}
					}//END Final RAGE

					// Smoothing on for the sparkles, off again after the flash below.
					g.AddSmoothingChange(true);

					//ORANGE RHOMBUS magnifying glass
					if (tT > T_PRESS_ANY_KEY_ENTER_END) {
						//
						tImage = Assets.IMGLIB_HUD_PROPS.GetImage("fight_n_rage_logo_rage");
						// After 4.64 s the final word is multiplied in again with alpha pulsing
						// between 0 and 0.5.
						tAlpha		= 0.25f + MathBasics.Sin(Commands.GetLoopRad(tT, 4)) * 0.25f;
						tOverBlack	= Palette.WHITE;
						g.AddBlendModeChange(BLEND_MODE.MULTIPLY);
 						g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);

						//
						float tFXTime = 2.2f;

						//Add for additive FX.
						g.AddBlendModeChange(BLEND_MODE.ADD);
						
						//
						{
							// Two jump pulses, at 0 to 0.12 s and 0.125 to 0.75 s of every 2.2 s
							// cycle, light the word in light orange.
							tAlpha = (
										Interpolation.Jump(MathBasics.GetValuePortion(tT % tFXTime, 0.0f, 0.12f)) +
										Interpolation.Jump(MathBasics.GetValuePortion(tT % tFXTime, 0.125f, 0.75f))
									) * tEnterValue * 0.25f;

							//Overall flickering
							tAlpha *= 0.75f + MathBasics.Sin(Commands.GetLoopRad(tT, 24)) * 0.25f;

							tOverBlack = Palette.LIGHT_ORANGE;
							g.AddShaderModeChange(Assets.SHADER_REPLACE, new Shader.Params[0]);
							g.DrawImage(tImage, tX,tY, tScale,tScale, 0,  tOverBlack, tAlpha);
							g.AddShaderModeChange(null, new Shader.Params[0]);
						}


						//
						tImage = Assets.IMGLIB_BG_PROPS.GetImage("blink_128x128");

						// Loop period in seconds for the sparkles; each sparkle shows only while
						// its phase is in the first second of the period.
						const float tInitAngle = 3.221f;
						float tLoopAngle = tInitAngle;

						// Phase offsets of 0, 0.4, 0.6, 1, 1.2 and 1.5 periods stagger the
						// sparkles; offset 1 matches offset 0 and 1.5 lands at 0.5 after the
						// modulo.
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 0.0f * tInitAngle) % tInitAngle;
						tAlpha				= MathBasics.GetValuePortion(	tLoopAngle, 0.0f, 1.0f);
						tAlpha				= MathBasics.GetValuePortion(	Interpolation.Jump(tAlpha), 0.0f, 0.5f);
						float[] tPath		= new float[] {18,-6,12,-2,10,0,6,5,0,4};

						
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							// Each sparkle follows its own path from a fixed start point, turning
							// half a circle while its scale and alpha rise and fall.
							Coord2D tPoint	= Commands.GetPathPos(null, -81, -21, tLoopAngle, tPath );

							//
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 0.4f * tInitAngle) % tInitAngle;
						// Same phase as the first sparkle but delayed by 0.4 periods, about 1.29
						// s.
						tPath			= new float[] {-6,12,-3,12,0,10,8,8,8,5};
						tAlpha			= MathBasics.GetValuePortion(	tLoopAngle, 0.0f, 1.0f);
						tAlpha			= MathBasics.GetValuePortion(	Interpolation.Jump(tAlpha), 0.0f, 0.5f);
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, -78, -10, tLoopAngle, tPath );
							
							//
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 0.0f * tInitAngle) % tInitAngle;
						tPath				= new float[] {14,18,-16,-2};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, -50, 0, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 0.6f * tInitAngle) % tInitAngle;
						tPath				= new float[] {0,-4,-2,-4,20,0,2,2};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, -30, -20, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 1 * tInitAngle) % tInitAngle;
						tPath				= new float[] {2,-4,4,-4,19,0,0,2};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, -4, -21, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 1.2f * tInitAngle) % tInitAngle;
						tPath				= new float[] {-1,-8,0,-4,2,-2,16,0,18,3};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, 26, -16, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 1.5f * tInitAngle) % tInitAngle;
						tPath				= new float[] {18,2,8,4,6,6,4,6};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, 56, 2, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						tLoopAngle			= (tT - T_PRESS_ANY_KEY_ENTER_END + 1.2f * tInitAngle) % tInitAngle;
						tPath				= new float[] {-45,0,16,-8,4,-4};
						if (tLoopAngle > 0 && tLoopAngle <= 1) 
						{
							Coord2D tPoint	= Commands.GetPathPos(null, 56, 14, tLoopAngle, tPath );

							//
							tAlpha = MathBasics.GetValuePortion(Interpolation.Jump(tLoopAngle), 0.0f, 0.5f);
							tRotation = Interpolation.EaseInOutQuad(tLoopAngle) * MathBasics.TAU * 0.5f;
							tScale = Interpolation.Jump(tLoopAngle) * 0.5f;
							g.DrawImage(tImage, 
										tPoint.X,tPoint.Y, 
										tScale,
										tScale, 
										tRotation,  
										Palette.WHITE, tAlpha);
						}

						//
						g.AddBlendModeChange(BLEND_MODE.NORMAL);
					}
				}

				// Drops the logo-centre transform applied at the start of the black part.
				g.RestoreTransformation();
			}

			//Flash over the whole screen
			{
				if(mFlashTime > 0)
				{
					g.AddBlendModeChange(BLEND_MODE.ADD);
					// Remaining flash time is also its alpha, so the final 1 s flash starts at
					// full strength.
					g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, mFlashColor, mFlashTime);
					g.AddBlendModeChange(BLEND_MODE.NORMAL);
				}

				//
				g.AddSmoothingChange(false);

				//
				if (mNewTitleMustFade) {
					// Once the menu has come up the press-start prompt is no longer drawn.
					return;
				}
			}

			//Add press enter blink
			{
				tX		= 177;
				tY		= 160;
				// The prompt fades in, rises from 32 px below and shrinks from scale 4 to 1 over
				// 3.44 to 4.64 s, then pulses alpha between 0.5 and 1 on a 2 s loop.
				tAlpha = MathBasics.GetValuePortion(mNewTitleTime, T_PRESS_ANY_KEY_ENTER_START, T_PRESS_ANY_KEY_ENTER_END) * tEnterValue;

				tAlpha *= 0.75f + MathBasics.Sin(Commands.GetLoopRad(mNewTitleTime, 2f)) * 0.25f;

				//
				tY += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseOutQuad( 
															MathBasics.GetValuePortion(mNewTitleTime, 
																					   T_PRESS_ANY_KEY_ENTER_START, 
																					   T_PRESS_ANY_KEY_ENTER_END))));

				//
				tScale = MathBasics.Median( 4, 1, MathBasics.GetValuePortion(mNewTitleTime, 
																				   T_PRESS_ANY_KEY_ENTER_START, 
																				   T_PRESS_ANY_KEY_ENTER_END));

				//Bar BG
				g.ApplyTransformation(Transformation.Create(tX, tY - 16));
				// Scaling is applied after moving to (177, 144 + slide), so the text scales around
				// that point.
				g.ApplyTransformation(Transformation.Create(0,0,tScale,tScale));
					if (mTxtPressAnyKey == null) {
						// The prompt text is fetched and upper-cased once and cached.
						mTxtPressAnyKey = Assets.TEXT_MANAGER.GetText("#PRESS_START").ToUpperInvariant();
					}

					// A black copy one pixel down-right acts as a drop shadow under the white
					// text.
					Commands.DrawTextLine(g, mTxtPressAnyKey, Assets.FONT_SMALL_PLAIN, 1, 1+16, Palette.BLACK, tAlpha);
					Commands.DrawTextLine(g, mTxtPressAnyKey, Assets.FONT_SMALL_PLAIN, 0, 0+16, Palette.WHITE, tAlpha);
				g.RestoreTransformation();
			}
		}

		/// <summary>
		/// Moves and shrinks the whole canvas as mEndTime goes from 0 to 1 s; the passed offset is
		/// replaced by that value.
		/// </summary>
		private void DrawOldTitle(Painter tCanvas, float offsetValue)
		{
			float tT = mTitleViewValue;

			//
			offsetValue = MathBasics.GetValuePortion(	mEndTime,	0.0f, 1.0f);

			//Is visible
			float tEnterValue = MathBasics.GetValuePortion(offsetValue, 0.5f, 1.0f) * tT;

			//
			if (tT > 0 && mFlashTime > 0)
			{
				tCanvas.AddBlendModeChange(BLEND_MODE.ADD);

				tCanvas.DrawRectangle(Assets.SURFACE_INGAME.FullRect, mFlashColor, mFlashTime);
			}

			//Original size + movement animation
			tCanvas.Smoothing = mEndTime > 0;
 
			//
			{
 
				float SCALE_VALUE				= 0.35f;
				// With scale 0.35 the canvas slides right by 177 * 2 * 0.65 - 8, about 222 px.
				float SCREEN_WIDTH_OFFSET		= 177 * 2 * (1f - SCALE_VALUE) - 8; 
				float SCREEN_HEIGHT_OFFSET		= 0;

				// Position uses the squared progress, so it starts moving later than the scale
				// changes; the result is rounded to whole pixels.
				tCanvas.Pos	= Vector2D.Median(	Vector2D.Zero, 
												new Vector2D(SCREEN_WIDTH_OFFSET, SCREEN_HEIGHT_OFFSET),
												Interpolation.EaseInOutQuad(offsetValue * offsetValue)).ToCoord2DRounded().ToVector2D();
				tCanvas.SetScale(MathBasics.Median(1f, SCALE_VALUE, Interpolation.EaseInOutQuad(offsetValue)));

				if (offsetValue > 0.5f) {
					if (offsetValue >= 1) {
						//También para que se vea un poco más pixel
						tCanvas.Smoothing = false;
					}
				}
			
			}
		}

		/// <summary>
		/// Hides the title on the current instance; the fade is handled in Update.
		/// </summary>
		internal static void HideTitle()
		{
			if (mInst == null) {
				return;
			}

			mInst.mMustShowTitle = false;
		}

		/// <summary>
		/// Shows the title again on the current instance.
		/// </summary>
		internal static void ShowTitle()
		{
			if (mInst == null) {
				return;
			}

			mInst.mMustShowTitle = true;
		}

		//
			bool mFirstHit;
			bool mTitleHit;
			bool mStarted;

			/// <summary>
			/// Counts entries into the state across instances; the accept-to-skip check needs it
			/// above 1.
			/// </summary>
			static int StartCount = 0;

		internal static void NewGameStarted()
		{
		}

		string mTxtPressAnyKey;

		/// <summary>
		/// True only after the current instance has built its demo match.
		/// </summary>
		internal static bool MustContinue()
		{
			return mInst != null && mInst.mContinueMode;
		}
	}
}
