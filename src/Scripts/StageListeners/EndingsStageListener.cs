/*
 * Runs the game's ending cutscenes. Initialize reads story events from GameSession into boolean
 * fields, prepares the background for the current stage key, and builds a scripted sequence with a
 * cutscene Helper for one of three keys: the boss talk, the escape from the fortress, or the scene
 * outside it. The Helper methods build a script of timed steps. Code passed to Do, such as
 * SetBigText, SetEnding or ShowCredits, runs only when the script reaches that step. The boss talk
 * sends play on to the escape or outside stage, or straight to credits. The outside scene picks
 * one of several endings from the party makeup and the flags; each shows large narration text and
 * an ending title that SaveData records, then the credits. Update and CustomDraw advance and draw
 * the text fades, the storm, the earthquake and the background layers that those script steps
 * switch on.
 */
using System;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using BeatEmUpGame.Scripts.StageListeners.Utils;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using Interpolation = IxnoNix.Core.Interpolation;

namespace BeatEmUpGame.Scripts.StageListeners {
	/// <summary>
	/// Listener attached to the StagePlayer for the ending stages. The engine calls Initialize
	/// once, then Update and CustomDraw every frame, while the Helper script built in Initialize
	/// plays out.
	/// </summary>
	class EndingsStageListener : StagePlayer.Listener {

		/// <summary>
		/// Created only for the "fortress_boss_hall" background and null otherwise, so Update
		/// checks for null before using it.
		/// </summary>
		private StormController2 mStormController;
		/// <summary>
		/// Set by MuteStorm when credits start. Update then lowers the storm volume by aDelta each
		/// frame and clamps it at 0. For example, the starting volume of 0.5 reaches silence after
		/// about half a second.
		/// </summary>
		private bool mMuteStormController;
		private string mKey;
		/// <summary>
		/// Background name resolved from the stage key in the constructor. InitializeBg and
		/// UpdateBg compare against it every time, so a key whose background matches neither name
		/// gets no special background handling.
		/// </summary>
		private string mCurrentBackground;
		/// <summary>
		/// Lines currently drawn by CustomDraw. They are replaced by mNextBigText only after
		/// mBigTextAlpha has faded to 0.
		/// </summary>
		private string[] mBigText;
		/// <summary>
		/// Pending lines set by SetBigText. While this is non-null the current text fades out
		/// instead of holding.
		/// </summary>
		private string[] mNextBigText;
		/// <summary>
		/// Opacity of the big text, kept between 0 and 1 by UpdateBigText, which changes it at 1
		/// unit per second.
		/// </summary>
		private float mBigTextAlpha;
		/// <summary>
		/// Seconds the big text stays at full opacity. It counts down only after the fade-in
		/// reaches 1.
		/// </summary>
		private float mBigTextTime;
		/// <summary>
		/// Full ending title built by SetEnding. While it is null, nothing about the title is drawn
		/// or timed.
		/// </summary>
		private string mEndingName;
		/// <summary>
		/// Seconds since the title was set. CustomDraw derives its fade from this value.
		/// </summary>
		private float mEndingNameTime;
		/// <summary>
		/// Once set by EarthQuakeStart, Update shakes the world on every frame. Nothing in this
		/// class clears it.
		/// </summary>
		private bool mEarthquake;
		/// <summary>
		/// Story flags computed once in Initialize. The sequence builders read them while the
		/// script is being built, so later changes to story events do not alter the chosen
		/// branches.
		/// </summary>
		private bool EV_SAVED_BY_RICARDO;
		private bool EV_REFUGE_TORCHED;
		private bool EV_REFUGE_SAVED;
		private bool EV_REFUGE_VISITED;
		private bool EV_SPY_SAVED;
		private bool EV_JENNIFER_TRAGIC_DEATH;
		private bool EV_JENNIFER_SAVED;
		private bool EV_ALL_GIRLS_SAVED;
		private bool EV_ANY_HOSTAGE_DEATH;
		private bool EV_IRIS_TRUCK_AVAILABLE;
		private bool EV_SPY_GIRL_VIEWED;
		private bool EV_SPY_GIRL_DEATH;
		private bool EV_GAL_WTF_ENDING_REQUERIMENT;
		private bool EV_ANY_WTF_ENDING;

		/// <summary>
		/// Actor id for the minotaur NPC that appears when the party is rescued. It is used by
		/// SpawnNpc, ActorTalk and MakeRicardoTalk.
		/// </summary>
		const string RICARDO = "ricardo";

		/// <summary>
		/// SPY is the actor id. SPY_CH and SPY_SKIN are the character and skin passed to SpawnNpc
		/// in MakeSpyAppearAndTalk.
		/// </summary>
		const string SPY = "spy";
		const string SPY_CH = "slavegirl";
		const string SPY_SKIN = "c2";
		const string BOSS = "boss";

		/// <summary>
		/// Only stores the key and resolves its background here. All scene setup waits for
		/// Initialize.
		/// </summary>
		public EndingsStageListener(string key) {
			mKey = key;
			mCurrentBackground = CommonData.GetCurrentBackground(key);
		}

		/// <summary>
		/// Turns on each entry in Commands.TEST_ENDING_FLAGS whose value is true as a story event.
		/// It returns early when editors are enabled and no first stage is forced. It has to run
		/// before Initialize reads the story events, or the forced flags would not reach the EV_
		/// fields.
		/// </summary>
		private void InitializeTestFlags() {
			if (Program.ENABLE_EDITORS && Program.FORCE_FIRST_STAGE == null) return;
			foreach (var item in Commands.TEST_ENDING_FLAGS) {
				if (item.Value) GameSession.Inst.ActivateStoryEvent(item.Key);
			}
		}

		public override void Initialize() {
			InitializeTestFlags();
			// A Helper is created and ended at once, only to read the party makeup
			// (IsMinotaurThere) for the flags below.
			var h = new Helper();
			h.End();
			EV_REFUGE_SAVED = GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED);
			EV_REFUGE_TORCHED = GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD);
			// The refuge counts as visited when either of its outcomes happened.
			EV_REFUGE_VISITED = EV_REFUGE_SAVED || EV_REFUGE_TORCHED;
			// True only when the refuge was reached and the minotaur character is not in the
			// party. For example, Gal alone with the refuge saved gives true, while any party that
			// includes the minotaur gives false. This is why the minotaur branches never run the
			// rescue sequence.
			EV_SAVED_BY_RICARDO = (EV_REFUGE_SAVED || EV_REFUGE_TORCHED) && !h.IsMinotaurThere;
			EV_IRIS_TRUCK_AVAILABLE = EV_REFUGE_SAVED;
			EV_JENNIFER_TRAGIC_DEATH = GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD);
			// Saved is forced false when the tragic death happened, so the two Jennifer flags are
			// never both true.
			EV_JENNIFER_SAVED = !EV_JENNIFER_TRAGIC_DEATH && GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_SAVED);
			EV_SPY_SAVED = GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.SPY_SAVED);
			// The spy girl was seen if she was either saved or killed. Death is defined as seen
			// but not saved.
			EV_SPY_GIRL_VIEWED = EV_SPY_SAVED || GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.SPY_DEAD);
			EV_SPY_GIRL_DEATH = !EV_SPY_SAVED && EV_SPY_GIRL_VIEWED;
			// Requires the first girl saved without the tragic death, the slaughterhouse girls
			// saved, and the spy saved, all four together.
			EV_ALL_GIRLS_SAVED =
				GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_SAVED) && !EV_JENNIFER_TRAGIC_DEATH &&
				GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.SLAUGHTERHOUSE_GIRLS_SAVED) && EV_SPY_SAVED;
			// When this is set, InitializeBossTalk does not choose a next stage, because that path
			// ends in credits directly.
			EV_ANY_WTF_ENDING = EV_GAL_WTF_ENDING_REQUERIMENT;
			EV_ANY_HOSTAGE_DEATH =
				EV_REFUGE_SAVED || EV_REFUGE_TORCHED || 
				GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_DEAD) || EV_JENNIFER_TRAGIC_DEATH || EV_SPY_GIRL_DEATH;
			

			// Flags the StagePlayer as being in the final scene and disables the skip controls for
			// the whole sequence.
			StagePlayer.Inst.FinalScene = true;
			StagePlayer.Inst.DisabledSkipControls = true;

			// The background is prepared before the script is built, so the earthquake and layer
			// offsets are already in place when the first script step runs.
			InitializeBg();
			// Keys other than these three get background setup only and no script.
			switch (mKey) {
				case "ending": InitializeBossTalk(); break;
				case "ending_outside_fortress": InitializeOutsideFortress(); break;
				case "ending_escape_fortress": InitializeEscapeFortress(); break;
			}
		}

		/// <summary>
		/// The boss hall gets a storm controller on background groups 1 and 2, with doubled light
		/// duration and half volume, and every parallax layer shifted by 446. The escape background
		/// starts the earthquake at once and hides group 2 with alpha 0, so UpdateBg can fade it in
		/// when the escape script makes it visible. Its layers start shifted by 354.
		/// </summary>
		private void InitializeBg() {
			if (mCurrentBackground == "fortress_boss_hall") {
				mStormController = new StormController2();
				mStormController.BackIndex = 1;
				mStormController.FrontIndex = 2;
				mStormController.LightDuration *= 2;
				mStormController.Volume = .5f;
				for (int i = 0; i < GameField.Inst.LayerOffset.Length; i++)
					GameField.Inst.LayerOffset[i] = new Vector2D(446, 0);
			} else if (mCurrentBackground == "ending_escape_fortress") {
				EarthQuakeStart();
				GameField.Inst.Background.GroupControls[2].Visible = false;
				GameField.Inst.Background.GroupControls[2].Alpha = 0;
				for (int i = 0; i < GameField.Inst.LayerOffset.Length; i++)
					GameField.Inst.LayerOffset[i] = new Vector2D(354, 0);
			}
		}

		/// <summary>
		/// Per-frame driver. It fades the storm volume, shakes the world, advances the big-text
		/// state machine, animates the background and times the ending title.
		/// </summary>
		public override void Update(float aDelta) {
			if (mStormController != null) {
				if (mMuteStormController) {
					mStormController.Volume -= aDelta;
					if (mStormController.Volume < 0) mStormController.Volume = 0;
				}
				// The controller is updated even after muting, so its lights keep animating at
				// zero volume.
				mStormController.Update(aDelta);
			}
			// Called every frame while the earthquake is on, so the shake lasts as long as the
			// stage.
			if (mEarthquake) GameField.Inst.ShakeWorld(.5f);
			UpdateBigText(aDelta);
			UpdateBg(aDelta);
			// The title timer starts only once SetEnding has run, which keeps the CustomDraw fade
			// aligned with that script step.
			if (mEndingName != null) mEndingNameTime += aDelta;
		}

		/// <summary>
		/// While current text exists, time remains and nothing is pending, it fades in at 1 per
		/// second and then counts down the hold time. In every other case it fades out, and when
		/// the alpha drops below 0 it promotes the pending text. Example: SetBigText with 2 seconds
		/// on an empty screen. The first frame takes the else branch, alpha goes below 0 and is
		/// clamped, and the lines become current. They fade in over 1 s and hold 2 s. Then the time
		/// is 0 or less, so they fade out over 1 s, after which mBigText becomes null.
		/// </summary>
		private void UpdateBigText(float aDelta) {
			if (mBigText != null && mBigTextTime > 0 && mNextBigText == null) {
				if (mBigTextAlpha < 1) {
					mBigTextAlpha += aDelta;
					if (mBigTextAlpha > 1) mBigTextAlpha = 1;
				} else {
					mBigTextTime -= aDelta;
				}
			} else {
				// This path also runs when nothing is shown at all. The alpha keeps being pushed
				// below 0 and clamped, which promotes pending text on the very next frame.
				mBigTextAlpha -= aDelta;
				if (mBigTextAlpha < 0) {
					mBigTextAlpha = 0;
					// Pending text can be null, which ends the big-text display and satisfies
					// IsBigTextEnd.
					mBigText = mNextBigText;
					mNextBigText = null;
				}
			}
		}

		/// <summary>
		/// True only when nothing is shown and nothing is queued. DoBigTalk waits on this, so each
		/// narration line fully fades in, holds and fades out before the script moves on.
		/// </summary>
		private bool IsBigTextEnd() {
			return mBigText == null && mNextBigText == null;
		}

		/// <summary>
		/// Draws the big narration text and then the ending title over the normal stage drawing.
		/// </summary>
		public override void CustomDraw(Painter g) {
			base.CustomDraw(g);
			if (mBigTextAlpha > 0 && mBigText != null) {
				// The text is drawn with the additive tint shader. Passing null afterwards
				// restores the default, so later drawing is unaffected.
				g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
				int textLineHeight = Assets.FNT_RAGE.Height + 8;
				// Centres the block vertically around y=100, with integer arithmetic evaluated
				// left to right. Example: a font height of 16 gives a line height of 24, and for 3
				// lines y = 100 - 72/2 - 8 = 56, then 80, then 104.
				int y = 100 - textLineHeight * mBigText.Length / 2 - 8;
				for (int i = 0; i < mBigText.Length; i++) {
					Commands.DrawTextLine(g, mBigText[i], Assets.FNT_RAGE, 177, y, Palette.Nes.RED_LV2, mBigTextAlpha, 0);
					y += textLineHeight;
				}
				g.AddShaderModeChange(null);
			}
			if (mEndingName != null) {
				// a rises over the first second and b over seconds 2 to 4 of the title's lifetime.
				// alpha = a*(1-b), so the title is visible only while a is above 0 and b is below
				// 1.
				float t = mEndingNameTime;
				float a = MathBasics.GetValuePortion(t, 0, 1);
				float b = MathBasics.GetValuePortion(t, 2, 4);
				float alpha = a * (1 - b);
				float YQuake = MathBasics.GetValuePortion(t, 0, 4);
				int x = MathBasics.Round(
					MathBasics.Median(16f, -16f, YQuake)+
					MathBasics.Median(32, 0, Interpolation.EaseOutQuad(a)) +
					MathBasics.Median(0, -64, Interpolation.EaseInQuad(b))
				);
				x = 0;
				// Skipped entirely at zero alpha. DoEndingNameTalk waits 4.1 seconds after
				// SetEnding, which covers the 4-second span used here.
				if (alpha > 0) Commands.DrawTextLine(g, mEndingName, Assets.FNT_COMIC, 177 + x, 84, Palette.WHITE, alpha, 0);
			}
		}

		/// <summary>
		/// Per-frame background animation for the two special backgrounds.
		/// </summary>
		private void UpdateBg(float aDelta) {
			if (mCurrentBackground == "fortress_boss_hall") {
				// Groups 3 and 4 are toggled against each other from group 1's alpha, so exactly
				// one of them is visible on each frame.
				GameField.Inst.Background.GroupControls[3].Visible = GameField.Inst.Background.GroupControls[1].Alpha > .5f;
				GameField.Inst.Background.GroupControls[4].Visible = !GameField.Inst.Background.GroupControls[3].Visible;
			} else if (mCurrentBackground == "ending_escape_fortress") {
				// The sine term swings by ±0.25 around 0.75, so group 1's tint blends between
				// BLACK and WHITE with a factor from 0.5 to 1.0, in a loop driven by the stage's
				// state time.
				GameField.Inst.Background.GroupControls[1].Tint = 
					Color.BlendTint(Palette.BLACK, Palette.WHITE, 0.75f + MathBasics.Sin(Commands.GetLoopRad(StagePlayer.Inst.StateTime, 4)) * .25f);
				// After the escape script shows group 2, it fades in at 2 per second, reaching 1
				// in half a second. Until then every layer's offset falls by 120 per second.
				if (GameField.Inst.Background.GroupControls[2].Visible) {
					GameField.Inst.Background.GroupControls[2].Alpha += aDelta * 2;
					if (GameField.Inst.Background.GroupControls[2].Alpha > 1) GameField.Inst.Background.GroupControls[2].Alpha = 1;
				} else {
					for (int i = 0; i < GameField.Inst.LayerOffset.Length; i++)
						GameField.Inst.LayerOffset[i] += new Vector2D(aDelta * -120, 0);
				}
			}
		}

		public override void PerformEvent(int aIndex) {}

		/// <summary>
		/// The text key is translated, wrapped to (354 / font width) - 2 characters per line, and
		/// split into lines. Example: a font width of 8 gives 354/8 = 44, so 42 characters. The
		/// lines are stored as pending so any current text fades out first. The hold time is stored
		/// right away for the new text.
		/// </summary>
		private void SetBigText(string aText, float aTime) {
			
			mNextBigText = Commands.PutWordWraps(Assets.TEXT_MANAGER.GetText(aText), (354/Assets.FNT_RAGE.Width)-2, ' ').Split('\n');
			mBigTextTime = aTime;
		}
		/// <summary>
		/// Builds the title from the translated "#Final" prefix, the key in single quotes, and the
		/// translated name in double quotes; for example, key 'G' with "Sospechas". A short-lived
		/// Helper supplies the party makeup, which is registered with the key in SaveData.
		/// </summary>
		private void SetEnding(string aEndingName, char aEndingKey) {
			mEndingName = Assets.TEXT_MANAGER.GetText("#Final")+" '"+aEndingKey+"': \""+Assets.TEXT_MANAGER.GetText(aEndingName)+"\"";
			Helper h = new Helper();
			SaveData.Inst.RegisterEnding(aEndingKey, h.IsGalThere, h.IsMinotaurThere, h.IsMasterThere);
			h.End();
		}

		/// <summary>
		/// Fades out, places the tired leader, and picks the next stage (outside if rescued, the
		/// escape otherwise) unless the WTF path is active. It then arranges the party and branches
		/// on its makeup. Each branch except the final one ends with the self-destruct, the
		/// earthquake and EndStage, or with credits.
		/// </summary>
		private void InitializeBossTalk() {
			var s = new Helper();
			s.FadeOutSuddenly();
			string LEADER = BOSS;
			s.SpawnNpc(LEADER, "leader", "stand", false, .7f, 0, .35f, null);
			s.ActorAct(LEADER, Constants.ACT_ANIM.TIRED);
			s.ActorModifyTalkOffsetY(LEADER, 16);
			s.Wait(1.5f);
			// The destination must be queued here, before any EndStage step. The WTF path skips it
			// because it finishes with credits instead of a stage change.
			if (!EV_ANY_WTF_ENDING) {
				if (EV_SAVED_BY_RICARDO) {
					SetNextToOutside(s);
				} else {
					SetNextToDangerEscape(s);
				}
			}
			// Start positions are reordered so the characters present stand in a fixed
			// left-to-right order for the dialogue.
			if (s.IsMinotaurThere) {
				if (s.IsMinotaurAndGalOnly) {
					s.RehubicateStartPositions(s.MINOTAUR, s.GAL);
				} else {
					s.RehubicateStartPositions(s.MINOTAUR, s.MASTER, s.GAL);
				}
			} else if (s.IsGalThere) {
				s.RehubicateStartPositions(s.GAL, s.MASTER);
			}
			s.FadeInSlow();
			s.MusicPlayDirectly("obscure", .5f);
			s.Wait(2);
			if (s.IsGalOnly) {
				// WTF path: the sister NPC interrupts the finishing blow, and the scene closes
				// with big text, the '?' ending and credits, without ending the stage.
				if (EV_GAL_WTF_ENDING_REQUERIMENT) {
					s.ActorTalk(LEADER, "Esto es... humillante...");
					s.ActorTalk(LEADER, "Vamos... ¿A qué estás esperando?...#¡Acaba con esto de una vez!...");
					s.SoundPlay(Assets.VOICE_GAL_ATTACK_9);
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.CHALLENGE);
					s.PlayerTalk(s.GAL, "^!!!");

					var sister = "sister";
					s.SpawnNpc(sister, "slavegirl", "stand", true, -.1f, 0, .25f, null);
					s.MusicStop(4);
					s.ActorTalk(sister, "^¡Alto!");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL, -1);
					s.PlayerTalk(s.GAL, "?");
					s.ActorTalk(sister, "¡Detente por favor hermana!");
					s.ActorWalkToScreenZone(sister, .2f, .25f);
					s.ActorSetCustomAnim(sister, "escaping_2");
					s.PlayerTalk(s.GAL, "!?");
					s.WaitUntilActorReady(sister);
					s.ActorTalk(sister, "¿Aún no lo reconoces?#El líder...#Él es tu...");
					s.SoundPlay(Assets.VOICE_GAL_DAMAGE_3);
					s.PlayerAnimate(s.GAL, "grab_fail");
					s.PlayerTalk(s.GAL, "^!?", true, false);
					s.Wait(1);
					s.MusicPlayDirectly("hostile", .5f);
					s.FadeOut();
					// DoBigTalk and DoEndingNameTalk run in sequence here, so the title appears
					// only after the big line has fully faded.
					DoBigTalk(s, "¿CONTINUARÁ?", 3);
					DoEndingNameTalk(s, "¿ W T F ?", '?');
					s.Do(ShowCredits);

				} else {
					s.ActorTalk(LEADER, "Esto es... imposible...");
					s.ActorTalk(LEADER, "Aún así... no te saldrás con la tuya.");
					s.MusicStop(4);
					// Wrapped in Do so the shake and sound start when the script reaches this
					// point, not while the script is being built.
					s.Do(EarthQuakeStart);
					s.ActorTalk(LEADER, "El mecanismo de autodestrucción ha sido activado.");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.CHALLENGE);
					s.SoundPlay(Assets.VOICE_GAL_DAMAGE_3);
					s.PlayerTalk(s.GAL, "^!?");
					s.Do(PlayLeaderLaugh);
					s.ActorTalk(LEADER, "¡Jamás podrás salir con vida de aquí!");
					s.ActorAct(LEADER, Constants.ACT_ANIM.LIEDOWN);
					s.PlayerAnimate(s.P1, "stand");
					s.Wait(.5f);
					s.PlayerFaceLeft(s.P1);
					s.Wait(.5f);
					s.PlayerFaceRight(s.P1);
					s.Wait(.5f);
					s.PlayerFaceLeft(s.P1);
					// With the rescue, the minotaur NPC breaks in and leads the party out.
					// Otherwise Gal walks off alone. Both paths end the stage, which loads the
					// destination queued earlier.
					if (EV_SAVED_BY_RICARDO) {
						MakeRicardoSavesTheDay(s);
						s.EndStage();
						return;
					}
					s.PlayerLeaveScreen(s.GAL, false, true);
					s.FadeOut();
					s.EndStage();
					return;
				}
			} else if (s.IsMasterOnly) {
				s.PlayerTalk(s.MASTER, "Que decepción...");
				s.PlayerTalk(s.MASTER, "El supuesto mutante más poderoso, vencido por un humano.");
				s.PlayerTalk(s.MASTER, "Tendrás que vivir con eso el resto de tu vida.");
				s.Do(PlayLeaderLaugh);
				s.Wait(1.5f);
				s.ActorTalk(LEADER, "En realidad... nadie se enterará de esto.");
				s.MusicStop(4);
				s.PlayerTalk(s.MASTER, "?");
				s.Do(EarthQuakeStart);
				s.ActorTalk(LEADER, "El mecanismo de autodestrucción ha sido activado.");
				s.ActorTalk(LEADER, "¡Te irás conmigo al infierno!");
				s.ActorAct(LEADER, Constants.ACT_ANIM.LIEDOWN);
				s.PlayerAnimate(s.P1, "stand");
				s.Wait(.5f);
				s.PlayerFaceLeft(s.P1);
				s.Wait(.5f);
				s.PlayerFaceRight(s.P1);
				s.Wait(.5f);
				s.PlayerFaceLeft(s.P1);
				if (EV_SAVED_BY_RICARDO) {
					MakeRicardoSavesTheDay(s);
					s.EndStage();
					return;
				}
				s.PlayerLeaveScreen(s.P1, false, true);
				s.FadeOut();
				s.EndStage();
				return;
			} else if (s.IsGalAndMaster) {
				s.PlayerTalk(s.GAL, "Has sido vencido por humanos...");
				s.PlayerTalk(s.GAL, "Acéptalo y ríndete de una vez por todas.");
				s.ActorTalk(LEADER, "Esto es... imposible...");
				s.MusicStop(4);
				s.ActorTalk(LEADER, "Por suerte... al menos... nadie se enterará.");
				s.PlayerTalk(s.MASTER, "?");
				s.Do(PlayLeaderLaugh);
				s.Wait(1);
				s.Do(EarthQuakeStart);
				s.ActorTalk(LEADER, "El mecanismo de autodestrucción ha sido activado.");
				s.PlayerAct(s.GAL, Constants.ACT_ANIM.CHALLENGE);
				s.SoundPlay(Assets.VOICE_GAL_DAMAGE_3);
				s.PlayerTalk(s.GAL, "^!?");
				s.ActorTalk(LEADER, "¡Jamás podrán salir con vida de aquí!");
				s.ActorAct(LEADER, Constants.ACT_ANIM.LIEDOWN);
				s.PlayerAnimate(s.GAL, "stand");
				s.Wait(.5f);
				s.PlayerFaceLeft(s.GAL);
				s.Wait(.25f);
				s.PlayerFaceLeft(s.MASTER);
				s.Wait(.25f);
				s.PlayerFaceRight(s.GAL);
				s.Wait(.25f);
				s.PlayerFaceRight(s.MASTER);
				s.Wait(.25f);
				s.PlayerFaceLeft(s.GAL);
				s.Wait(.25f);
				s.PlayerFaceLeft(s.MASTER);
				s.Wait(.25f);
				if (EV_SAVED_BY_RICARDO) {
					MakeRicardoSavesTheDay(s);
					s.EndStage();
					return;
				}
				s.MakePlayersLeaveScreen(true, true);
				s.FadeOut();
				s.EndStage();
				return;
			} else if (s.IsMinotaurThere) {
				s.ActorTalk(LEADER, "Qué desperdicio...");
				s.ActorTalk(LEADER, "Podrías hacerte con este mundo si quisieses...");
				s.ActorTalk(LEADER, "Pero elegiste defender a esos malditos humanos...");
				s.ActorTalk(LEADER, "¿Qué no lo ves?#¡Has traicionado a tu propia especie!...");
				s.PlayerTalk(s.MINOTAUR, "No todos los mutantes son como tú.");
				s.PlayerTalk(s.MINOTAUR, "Mutantes y humanos pueden vivir en paz.");
				s.ActorTalk(LEADER, "Eres un iluso... eso piensas ahora...");
				s.ActorTalk(LEADER, "Cuando menos lo esperes... serás su esclavo...");
				s.Do(PlayLeaderLaugh);
				s.ActorTalk(LEADER, "Si es que ya no lo eres...");
				s.PlayerTalk(s.MINOTAUR, "...");
				s.PlayerTalk(s.MINOTAUR, "Te lo pediré por última vez...");
				s.PlayerTalk(s.MINOTAUR, "Termina con toda esta locura.");
				s.PlayerTalk(s.MINOTAUR, "Ríndete y haz la paces con los humanos.");
				s.PlayerTalk(s.MINOTAUR, "Acaba esta rebelión sin sentido.");
				s.PlayerTalk(s.MINOTAUR, "Y aprovecha tu influencia para construir un mundo mejor.");
				s.PlayerTalk(s.MINOTAUR, "Mejor para todos.");
				s.ActorTalk(LEADER, "Solo escúchate...");
				s.ActorTalk(LEADER, "Ahora lo veo con claridad...");
				s.ActorTalk(LEADER, "Tu ya no eres un mutante...");
				s.ActorTalk(LEADER, "Un verdadero mutante jamás hablaría así.");
				s.Do(PlayLeaderLaugh);
				// The leader's threat changes wording with the number of players.
				if (s.IsThreePlayers) {
					s.ActorTalk(LEADER, "Ahora... todos ustedes... morirán conmigo.");
				}else if (s.MoreThanOnePlayer) {
					s.ActorTalk(LEADER, "Ahora... ustedes... morirán conmigo.");
				} else {
					s.ActorTalk(LEADER, "Ahora... morirás conmigo.");
				}
				s.MusicStop(4);
				s.PlayerTalk(s.MINOTAUR, "?");
				s.Do(EarthQuakeStart);
				s.ActorTalk(LEADER, "El mecanismo de autodestrucción ha sido activado.");
				s.ActorTalk(LEADER, "^¡Volaremos todos en pedazos junto con esta fortaleza!");
				s.ActorAct(LEADER, Constants.ACT_ANIM.LIEDOWN);
				// With several players, each slot turns left, right and left in turn, 0.25 s
				// apart.
				if (s.MoreThanOnePlayer) {
					s.Wait(0.5f);
					s.PlayerFaceLeft(s.P1);
					s.Wait(0.25f);
					s.PlayerFaceLeft(s.P2);
					s.Wait(0.25f);
					s.PlayerFaceLeft(s.P3);
					s.PlayerFaceRight(s.P1);
					s.Wait(0.25f);
					s.PlayerFaceRight(s.P2);
					s.Wait(0.25f);
					s.PlayerFaceRight(s.P3);
					s.PlayerFaceLeft(s.P1);
					s.Wait(0.25f);
					s.PlayerFaceLeft(s.P2);
					s.Wait(0.25f);
					s.PlayerFaceLeft(s.P3);
				}else{
					s.Wait(.5f);
					s.PlayerFaceLeft(s.P1);
					s.Wait(.5f);
					s.PlayerFaceRight(s.P1);
					s.Wait(.5f);
					s.PlayerFaceLeft(s.P1);
				}
				
				s.MakePlayersLeaveScreen(true, true);
				s.FadeOut();
				s.EndStage();
				return;
			} else {
				s.Do(ShowCredits);
			}
			s.End();
		}

		/// <summary>
		/// Queues the outside stage as the next destination, then has every player ignore screen
		/// limits, face left and walk 354 to the left at walk speed 15. After 4.5 s a Do step
		/// reveals background group 2, starts the earthquake and freezes the players. The script
		/// then fades out and ends the stage.
		/// </summary>
		private void InitializeEscapeFortress() {
			var s = new Helper();
			s.SetFinalDestination("ending_outside_fortress", Commands.TransitionFade, Commands.TransitionFade);
			s.FadeOutSuddenly();
			// Only multiplayer parties are rearranged. A lone player keeps its start position.
			if (s.MoreThanOnePlayer) {
				s.RehubicateStartPositions(s.GAL, s.MASTER, s.MINOTAUR);
			}
			s.PlayerIgnoreLimits(s.P1);
			s.PlayerFaceLeft(s.P1);
			s.PlayerIgnoreLimits(s.P2);
			s.PlayerFaceLeft(s.P2);
			s.PlayerIgnoreLimits(s.P3);
			s.PlayerFaceLeft(s.P3);
			s.FadeIn();
			s.PlayerWalkRelative(s.P1, -354, 0, 0, true);
			s.PlayerSetNum(s.P1, "_pl_wlk_spd", 15);
			s.PlayerWalkRelative(s.P2, -354, 0, 0, true);
			s.PlayerSetNum(s.P2, "_pl_wlk_spd", 15);
			s.PlayerWalkRelative(s.P3, -354, 0, 0, true);
			s.PlayerSetNum(s.P3, "_pl_wlk_spd", 15);
			s.Wait(0);
			s.PlayerAnimate(s.MINOTAUR, "act_dash");
			s.Wait(4.5f);
			// Showing group 2 makes UpdateBg stop scrolling the layers and start fading the group
			// in.
			s.Do(()=>{
				GameField.Inst.Background.GroupControls[2].Visible = true;
				EarthQuakeStart();
				//Lock players
				for (int i = 0; i < 3; i++) {
					var p = StagePlayer.Inst.GetPlayerByIndex(i);
					if (p != null) p.PauseTime = 9999;
				}
			});
			s.Wait(1);
			s.FadeOutSlow();
			s.EndStage();
		}

		/// <summary>
		/// Builds the scene outside the fortress. It plays wind ambience, branches on the party
		/// makeup, and then on the refuge, spy and Jennifer flags. The dialogue leads into one of
		/// the ending routines, each of which shows its narration, title and credits.
		/// </summary>
		private void InitializeOutsideFortress() {
			Helper s = new Helper();
			s.FadeOutSuddenly();
			var P1 = s.P1;
			s.MusicPlayDirectly("ambient_wind");
			// With the rescue, Gal starts lying down next to the minotaur NPC. Otherwise she is
			// moved 708 to the right, facing left, and later walks back 708 into view.
			if (s.IsGalOnly) {
				if (EV_SAVED_BY_RICARDO) {
					s.PlayerAct(P1, Constants.ACT_ANIM.LIEDOWN, -1);
					s.SpawnNpc(RICARDO, "minotaur", "stand", true, .5f, 0, .4f, null);
				} else {
					s.PlayerIgnoreLimits(P1);
					s.PlayerDisplace(P1, 708);
					s.PlayerFaceLeft(P1);
				}
				// The camera and fade-in run after placement, so characters are already positioned
				// when the scene becomes visible.
				MakeOutsideStartup(s);
				// EV_SAVED_BY_RICARDO implies the refuge was visited, so when it was not torched
				// the else branch below covers a saved refuge.
				if (EV_SAVED_BY_RICARDO) {
					s.Wait(6);
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.TIRED, 1);
					s.Wait(1);
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.GAL, "Tú... me ¿salvaste?...", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "No te preocupes... no te haré daño.");
					s.PlayerTalk(s.GAL, "Acaso... ¿Éres tú Ricardo?", true, true, 0, 0, -1);
					s.ActorFaceToPlayer(RICARDO, s.GAL);
					s.ActorTalk(RICARDO, "??");
					s.PlayerTalk(s.GAL, "Iris... me pidió que te encontrase.", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "¿Iris?...#¿Pasó algo con la gente del refugio?");
					s.ActorTalk(RICARDO, "¿Se encuentran todos bien?");
					if (EV_REFUGE_TORCHED) {
						DoNothingToSayAboutRefuge(s);
					} else {
						s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL);
						s.Wait(1);
						if (EV_SPY_SAVED) {
							DialogWithSpyAboutRefuge(s, s.GAL);
						} else {
							DoUnconcludedEnding(s, s.GAL);
						}
					}
				} else {
					s.PlayerWalkRelative(P1, -708, 0, 0, true);
					s.WaitUntilPlayerReady(P1);
					s.PlayerAct(P1, Constants.ACT_ANIM.TIRED);
					s.SoundPlay(Assets.VOICE_GAL_DAMAGE_3);
					s.Wait(1);
					s.PlayerTalk(P1, "~Eso estuvo cerca...");
					s.Wait(1);
					// Gal straightens up only when more dialogue follows: the spy appears, or she
					// mourns Jennifer.
					if (EV_SPY_SAVED || EV_JENNIFER_TRAGIC_DEATH) {
						s.PlayerAct(P1, Constants.ACT_ANIM.NORMAL, 1);
					}
					s.Wait(1);
					s.PlayerTalk(P1, "~Finalmente... todo ha... ¿terminado?...");
					if (EV_JENNIFER_TRAGIC_DEATH) {
						s.Wait(1);
						s.MusicPlayDirectly("feelings");
						s.PlayerAct(P1, Constants.ACT_ANIM.DRAMATIC);
						s.Wait(3);
						s.PlayerTalk(P1, "Espero que al menos... ahora puedas descansar en paz... amiga...");
					}
					s.Wait(1);
					// Spy saved leads to the boss-weapon talk and the new-adventure ending. A
					// tragic death without the spy gives the 'F' ending, and otherwise Gal walks
					// off into the default ending.
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "¡Hey espera!");
						s.PlayerTalk(s.GAL, "¿Qué haces tú aquí?");
						s.ActorTalk(SPY, "Es impresionante lo que has logrado tú sola...#Sin embargo...");
						s.ActorTalk(SPY, "Esto no fue más que \"la punta del iceberg\"...");
						DialogWithSpyAboutBossWeapon(s, s.GAL);
					} else if (EV_JENNIFER_TRAGIC_DEATH) {
						DoSadEnding(s);
					} else {
						s.PlayerAct(P1, Constants.ACT_ANIM.NORMAL);
						s.Wait(2);
						s.MakePlayersLeaveScreen(true, false);
						// Walk speed is raised to 60 after the leave command so the exit finishes
						// quickly during the default ending's camera pan.
						s.PlayerSetNum(P1, "_pl_wlk_spd", 60);
						DoDefaultEnding(s, s.GAL);
					}
					
				}
			} else if (s.IsMasterOnly) {
				// Master alone with the rescue: Ricardo asks about Iris. The refuge outcome picks
				// the spy dialogue, the unconcluded ending, or the sad refuge report.
				if (EV_SAVED_BY_RICARDO) {
					s.SpawnNpc(RICARDO, "minotaur", "stand", true, .5f, 0, .4f, null);
					MakeOutsideStartup(s);
					s.Wait(5);
					s.PlayerTalk(s.MASTER, "Eso estuvo cerca...", true, true, 0, 0, -1);
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.MASTER, "Te debo una... ¿Ricardo?", true, true, 0, 0, -1);
					s.ActorFaceLeft(RICARDO);
					s.ActorTalk(RICARDO, "?", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "¿Cómo sabes mi nombre?", true, true, 0, 0, -1);
					s.PlayerTalk(s.MASTER, "Te vi mientras intentabas llevar a cabo el rescate en el depósito.", true, true, 0, 0, -1);
					s.PlayerTalk(s.MASTER, "Luego fuí raptado por tus amigos y...#Una tal \"Iris\" me pidió expresamente que te encontrase.", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "¿¡Iris!?", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "¿Está ella bien?", true, true, 0, 0, -1);
					if (EV_REFUGE_SAVED) {
						if (EV_SPY_SAVED) {
							DialogWithSpyAboutRefuge(s, s.MASTER);
						} else {
							DoUnconcludedEnding(s, s.MASTER);
						}
					} else {
						DoNothingToSayAboutRefuge(s);
					}
				}else{
					//No tan feliz final
					s.PlayerSetVisible(P1, false);
					// The master starts hidden and crouched. He reappears in a smoke bomb effect 5
					// s after the camera startup begins.
					s.PlayerAct(P1, Constants.ACT_ANIM.CHECKING_GROUND);
					MakeOutsideStartup(s);
					s.Wait(5);
					s.PlayerDoSomething(s.MASTER, Data.Code.Effects.NinjaSmokeBomb);
					s.Wait(0.2f);
					s.PlayerSetVisible(s.MASTER, true);
					s.Wait(1);
					s.PlayerAnimate(P1, "stand");
					s.PlayerTalk(P1, "~Eso estuvo muy cerca ¿eh?...");
					s.PlayerTalk(P1, "~Definitivamente...#Ya no estoy para estas cosas...");
					s.Wait(1);
					// Mourning Jennifer or musing about the end. Either way the spy, if saved,
					// leads into the boss-weapon talk; otherwise the 'F' or default ending plays.
					if (EV_JENNIFER_TRAGIC_DEATH) {
						s.MusicPlayDirectly("feelings");
						s.Wait(1);
						s.PlayerTalk(P1, "Descansa en paz... Jennifer...");
						s.PlayerTalk(P1, "Parece que finalmente...#Mis puños no tienen nada más que hacer aquí.");
						if (EV_SPY_SAVED) {
							MakeSpyAppearAndTalk(s, "Me temo que te equivocas.");
							s.PlayerTalk(P1, "Tú de nuevo...");
							DialogWithSpyAboutBossWeapon(s, s.MASTER);
						} else {
							s.MakePlayersLeaveScreen(true, true);
							DoSadEnding(s);
						}
					} else {
						s.PlayerTalk(P1, "¿Será este... el final de esta historia?");
						s.Wait(1);
						s.PlayerTalk(P1, "Hmm... ¿Quién sabe?...");
						s.Wait(0.5f);
						if (EV_SPY_SAVED) {
							MakeSpyAppearAndTalk(s, "Me temo que tú lo sabes muy bien.");
							s.PlayerTalk(P1, "Tú de nuevo...");
							DialogWithSpyAboutBossWeapon(s, s.MASTER);
						} else {
							s.MakePlayersLeaveScreen(true, true);
							DoDefaultEnding(s, s.MASTER);
						}
					}
				}
			} else if (s.IsGalAndMaster) {
				// The rescue scene shifts both players left to make room for the minotaur NPC. The
				// NPC is pushed 48 further left when the spy will later join from the right.
				s.RehubicateStartPositions(s.MASTER, s.GAL);
				if (EV_SAVED_BY_RICARDO) {
					s.SpawnNpc(RICARDO, "minotaur", "stand", true, .7f, 0, .5f, null);
					s.PlayerDisplace(s.GAL, -48);
					s.PlayerDisplace(s.MASTER, -32);
					if (EV_SPY_SAVED && !EV_REFUGE_TORCHED) s.ActorDisplace(RICARDO, -48);
					MakeOutsideStartup(s);
					s.Wait(4);
					s.PlayerTalk(s.MASTER, "Eso estuvo cerca...");
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.GAL, "Hey tú...#Gracias... quien quiera que seas...", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "No te preocupes...");
					s.PlayerTalk(s.MASTER, "Asi que... ¿éres Ricardo cierto?");
					s.ActorFaceLeft(RICARDO);
					s.ActorTalk(RICARDO, "?");
					s.ActorTalk(RICARDO, "¿Cómo sabes mi nombre?");
					s.PlayerTalk(s.GAL, "?", true, false);
					s.PlayerFaceLeft(s.GAL);
					s.Wait(.5f);
					s.PlayerFaceRight(s.GAL);
					s.Wait(.5f);
					s.PlayerFaceLeft(s.GAL);
					s.Wait(.5f);
					s.PlayerTalk(s.GAL, "¿Él es Ricardo?... ¿Ya lo conocías?");
					s.PlayerTalk(s.MASTER, "Lo ví cuando intentó llevar a cabo el rescate...#en el depósito, antes de la explosión.");
					s.PlayerTalk(s.GAL, "Hmm, ahora entiendo...");
					s.PlayerFaceRight(s.GAL);
					s.ActorTalk(RICARDO, "Si, pero... ¿De dónde sabes mi nombre?");
					s.PlayerTalk(s.GAL, "Sabemos tu nombre, porque fuimos raptados por tus amigos.", true, true, 0, 0, -1);
					s.PlayerTalk(s.GAL, "Una chica muy mona llamada \"Iris\" estaba muy preocupada por tí...#Y nos pidió que te encontrásemos.", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "¿¡Iris!?");
					s.ActorTalk(RICARDO, "¿Está ella bien?");
					// With the rescue, the refuge was either saved or torched, so the else branch
					// is the torched case.
					if (EV_REFUGE_SAVED) {
						if (EV_SPY_SAVED) {
							DialogWithSpyAboutRefuge(s, s.GAL);
						} else {
							DoUnconcludedEnding(s, s.MASTER);
						}
					} else {
						DoNothingToSayAboutRefuge(s);
					}
				} else {
					// Without the rescue, the Jennifer flag picks between a short mourning scene
					// and a long exchange. Either one ends with the spy or with the sad or default
					// ending.
					MakeOutsideStartup(s);
					s.Wait(4);
					s.PlayerTalk(s.MASTER, "Por poco y morimos aplastados ahí dentro...");
					if (EV_JENNIFER_TRAGIC_DEATH) {
						s.MusicPlayDirectly("feelings");
						s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
						s.Wait(1.5f);
						s.PlayerTalk(s.GAL, "Espero que ahora... aquella chica pueda descansar en paz...");
						s.PlayerTalk(s.MASTER, "Al menos... ahora que detuvimos al líder...#Ese tipo de situaciones no serán tan usuales.");
						if (EV_SPY_SAVED) {
							MakeSpyAppearAndTalk(s, "Yo no estaría tan segura de eso.");
							s.PlayerTalk(s.MASTER, "¿Qué haces tú aquí?");
							DialogWithSpyAboutBossWeapon(s, s.GAL);
						} else {
							DoSadEnding(s);
						}
					} else {
						s.PlayerTalk(s.GAL, "Si...#...");
						s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
						s.Wait(1);
						s.PlayerTalk(s.MASTER, "?#¿Sucede algo?");
						s.MusicPlayDirectly("feelings");
						s.PlayerTalk(s.GAL, "Me sorprende... el orgullo del líder.");
						s.PlayerTalk(s.GAL, "Prefirió hacer volar todo, antes que asumir su derrota.");
						s.PlayerTalk(s.MASTER, "...");
						s.PlayerTalk(s.MASTER, "Para él, como líder de los mutantes...#es una humillación muy grande ser derrotado por humanos.");
						s.PlayerTalk(s.MASTER, "Ellos llevan su revolución...#promoviendo \"La supervivencia del más fuerte\".");
						s.PlayerTalk(s.MASTER, "Pero cuando la realidad no los favorece...#Se ven obligados a ocultarlo a cualquier precio.");
						s.PlayerTalk(s.MASTER, "No son muy diferentes de la humanidad a la que tanto condenan.");
						s.PlayerTalk(s.GAL, "Me pregunto si... al haberlos derrotado...#Eso, no nos hace... iguales a ellos...");
						s.PlayerTalk(s.MASTER, "...#Nuestro objetivo nunca fue someterlos.");
						s.PlayerTalk(s.MASTER, "Nos estaban cazando... era actuar, o ser eliminados.");
						s.PlayerTalk(s.MASTER, "Jamás culparía a alguien por defenderse de esa manera.");
						s.PlayerTalk(s.GAL, "Mientras me tenían raptada...#Pude escuchar a muchos hablar sobre eso.");
						s.PlayerTalk(s.GAL, "Ellos... pensaban lo mismo que nosotros...");
						s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL);
						s.PlayerTalk(s.GAL, "Creen, que a menos que sometan a la humanidad...#Los humanos... crearemos armas y los esclavizaremos.");
						s.PlayerTalk(s.GAL, "Por eso es que el líder promovía la supervivencia del más fuerte.");
						s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
						s.PlayerTalk(s.GAL, "En el fondo...#El quería dominar, para no ser dominado.#Por eso, tomaron la iniciativa.#Justo... como hicimos nosotros.");
						if (EV_SPY_SAVED) {
							MakeSpyAppearAndTalk(s, "La realidad no es tan simple.");
							s.PlayerTalk(s.GAL, "¿Qué haces tú aquí?");
							DialogWithSpyAboutBossWeapon(s, s.GAL);
						} else {
							s.PlayerTalk(s.MASTER, "...");
							s.MusicPlayDirectly("ambient_wind");
							s.PlayerTalk(s.MASTER, "Me temo que estás equivocada...");
							s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL, -1);
							s.PlayerTalk(s.GAL, "?");
							s.PlayerTalk(s.MASTER, "Los líderes inventan las amenazas...#Para obtener apoyo de sus seguidores.");
							s.PlayerTalk(s.MASTER, "Los humanos no son una amenaza para los mutantes.");
							s.PlayerTalk(s.MASTER, "Así como los mutantes no son una amenaza para los humanos.");
							s.PlayerTalk(s.GAL, "?");
							s.PlayerTalk(s.MASTER, "La revolución es la propaganda que creó la división.");
							s.PlayerTalk(s.MASTER, "El abuso y la dominación, siempre han existido.");
							s.PlayerTalk(s.MASTER, "De inidividuos a individuos...#Sean mutantes o humanos...");
							s.PlayerTalk(s.MASTER, "Los líderes abusan de esa realidad...#y así \"inventan un enemigo\".#Y le dan a ese \"enemigo\"... la forma más conveniente...#para su propio beneficio.");
							s.PlayerTalk(s.GAL, "...");
							// The master steps 48 to the left, and the script waits until he is
							// done before his closing lines.
							s.PlayerWalkRelative(s.MASTER, -48, 0, 1);
							s.WaitUntilPlayerReady(s.MASTER);
							s.PlayerTalk(s.MASTER, "Puedes lamentarte si quieres...#Pero aquellos contra los que peleamos...#No eran inocentes...");
							s.PlayerTalk(s.MASTER, "Solo por una supuesta \"prevención\"...#Ellos estaban dispuestos a matar a desconocidos...");
							s.PlayerTalk(s.MASTER, "No confundas eso, con \"defenderte\".");
							s.PlayerTalk(s.MASTER, "Cometer ese error...#es la madre de todas las grandes tragedias...");
							s.PlayerLeaveScreen(s.MASTER, false, true);
							s.PlayerTalk(s.GAL, "...");
							DoDefaultEnding(s, s.GAL);
						}
					}
				}
			} else if (s.IsMinotaurOnly) {
				// Minotaur alone.
				MakeOutsideStartup(s);
				s.Wait(3);
				s.PlayerAct(P1, Constants.ACT_ANIM.TIRED);
				s.SoundPlay(Assets.VOICE_MINOTAUR_DAMAGE_1);
				s.Wait(.5f);
				s.PlayerTalk(P1, "~Eso... estuvo cerca...");
				s.Wait(1);
				if (EV_SPY_SAVED || EV_JENNIFER_TRAGIC_DEATH) {
					s.PlayerAct(P1, Constants.ACT_ANIM.NORMAL, 1);
				}
				s.Wait(1);
				s.PlayerTalk(P1, "~Finalmente... todo ha... ¿terminado?...");
				// EV_REFUGE_VISITED means saved or torched, so exactly one of the two inner
				// branches runs.
				if (EV_REFUGE_VISITED) {
					if (EV_REFUGE_SAVED) {
						if (EV_SPY_SAVED) {
							DialogWithSpyAboutRefuge(s, s.MINOTAUR);
						} else {
							s.PlayerAct(P1, Constants.ACT_ANIM.NORMAL);
							s.Wait(2);
							s.MakePlayersLeaveScreen(true, false);
							s.PlayerSetNum(P1, "_pl_wlk_spd", 60);
							DoUnconcludedEnding(s, s.MINOTAUR);
						}
					} else if (EV_REFUGE_TORCHED) {
						s.PlayerTalk(s.MINOTAUR, "Aún no puedo creerlo...");
						s.PlayerTalk(s.MINOTAUR, "Espero que Iris sea capaz perdonarme...");
						s.PlayerTalk(s.MINOTAUR, "Jamás me perdonaré no haber confiado en ella...");
						DoRefugeSadEnding(s);
					}
				} else {
					if (EV_JENNIFER_TRAGIC_DEATH) {
						s.Wait(1);
						s.MusicPlayDirectly("feelings");
						s.PlayerAct(P1, Constants.ACT_ANIM.DRAMATIC);
						s.Wait(3);
						s.PlayerTalk(P1, "Espero que al menos... esto haya servido...#para crear un mundo más pacífico...#dónde más personas inocentes puedan vivir en paz.");
					}
					s.Wait(1);
					// The spy's opening line changes with the Jennifer flag. The follow-up is
					// shared.
					if (EV_SPY_SAVED) {
						if (EV_JENNIFER_TRAGIC_DEATH) {
							MakeSpyAppearAndTalk(s, "Aún falta mucho para llegar a eso.");
						} else {
							MakeSpyAppearAndTalk(s, "¡Hey espera!");
						}
						s.PlayerTalk(s.MINOTAUR, "¿Qué haces tú aquí?");
						s.ActorTalk(SPY, "Es impresionante que hayas acabado con el líder tú solo...#Sin embargo...");
						s.ActorTalk(SPY, "Esto no fue más que \"la punta del iceberg\"...");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else if (EV_JENNIFER_TRAGIC_DEATH) {
						DoSadEnding(s);
					} else {
						s.PlayerAct(P1, Constants.ACT_ANIM.NORMAL);
						s.Wait(2);
						s.MakePlayersLeaveScreen(true, false);
						s.PlayerSetNum(P1, "_pl_wlk_spd", 60);
						DoDefaultEnding(s, s.MINOTAUR);
					}
					
				}
			} else if (s.IsThreePlayers) {
				// All three players. Gal is warped to a fixed screen zone when the refuge was
				// visited, and the others move 48 to the right. A saved spy only moves Gal 32 to
				// the left.
				s.RehubicateStartPositions(s.MINOTAUR, s.MASTER, s.GAL);
				if (EV_REFUGE_VISITED) {
					s.PlayerWarpToScreenZone(s.GAL, .2f, .75f, FacingDirection.RIGHT);
					s.PlayerDisplace(s.MINOTAUR, 48);
					s.PlayerDisplace(s.MASTER, 48);
				} else if (EV_SPY_SAVED) {
					s.PlayerDisplace(s.GAL, -32);
				}
				MakeOutsideStartup(s);
				s.Wait(4);
				s.PlayerTalk(s.GAL, "Eso estuvo cerca...");
				s.PlayerTalk(s.MINOTAUR, "Espero que con esto haya sido suficiente.");
				s.PlayerFaceAnother(s.MASTER, s.MINOTAUR);
				s.Wait(.25f);
				s.PlayerFaceAnother(s.GAL, s.MASTER);
				s.Wait(.25f);
				s.PlayerTalk(s.MASTER, "Al menos... los mutantes revolucionarios...#ya no tendrán un líder que los guíe.");
				s.Wait(.25f);
				s.PlayerFaceRight(s.MASTER);
				s.PlayerTalk(s.MASTER, "Supongo que...#Eso los hace potencialmente menos peligrosos.");
				s.PlayerTalk(s.GAL, "Si tú lo dices...");
				// The refuge outcome takes priority over the Jennifer flag and the spy in picking
				// the closing dialogue.
				if (EV_REFUGE_SAVED) {
					s.PlayerTalk(s.MINOTAUR, "Bueno... eso espero...");
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.MINOTAUR, "Estoy en deuda con ustedes dos...#Sin su ayuda no hubiese podido lograrlo.");
					s.PlayerTalk(s.MASTER, "...");
					s.PlayerTalk(s.MASTER, "Eso no tiene importancia.");
					s.PlayerTalk(s.MASTER, "Tal vez algún día, nos veamos nuevamente.");
					s.PlayerWalkRelative(s.MASTER, 100, 0, 0);
					s.Wait(.75f);
					s.PlayerTalk(s.MINOTAUR, "Hey espera...#¿No quieres... venir con nosotros al refugio?");
					s.PlayerTalk(s.MASTER, "...#Gracias por la oferta...");
					s.PlayerTalk(s.MASTER, "Pero... Debo continuar mi camino.");
					s.PlayerTalk(s.GAL, "Suerte en lo que sea que estés metido viejo...");
					s.PlayerTalk(s.MINOTAUR, "...#Si necesitas ayuda, ya sabes donde encontrarnos.");
					s.PlayerTalk(s.MASTER, "Lo sé...#Gracias...");
					// The master leaves before the two remaining players talk about him.
					s.PlayerLeaveScreen(s.MASTER);
					s.Wait(2);
					s.PlayerTalk(s.GAL, "¿Crees que se las apañará solo?", true, true, 0, 0, -1);
					s.PlayerFaceAnother(s.MINOTAUR, s.GAL);
					s.PlayerTalk(s.MINOTAUR, "?");
					s.PlayerTalk(s.MINOTAUR, "¿Aún no te has dado cuenta de quién es él?");
					s.PlayerTalk(s.GAL, "¿Debería saberlo?", true, true, 0, 0, -1);
					s.PlayerTalk(s.MINOTAUR, "Jaja... no... no tienes porqué saberlo, pero...");
					s.PlayerFaceRight(s.MINOTAUR);
					s.PlayerTalk(s.MINOTAUR, "Estoy bastante seguro de que...#él es el famoso \"desertor de la Antigua Orden\".");
					s.PlayerTalk(s.GAL, "?", true, true, 0, 0, -1);
					s.PlayerTalk(s.MINOTAUR, "Se dice que solo uno de sus miembros...#logró dominar una técnica secreta, que se creía imposible...#para luego desertar.");
					s.PlayerTalk(s.GAL, "¿Dices que ese hombre fue el viejo?", true, true, 0, 0, -1);
					s.PlayerTalk(s.MINOTAUR, "No lo sé... pero creo que sí...#En ese caso... aún deben estar tras él.");
					s.PlayerTalk(s.MINOTAUR, "Creo que... por esa razón...#siempre rechaza unirse a otros.");
					s.PlayerTalk(s.GAL, "Pobre viejo...", true, true, 0, 0, -1);
					s.PlayerTalk(s.MINOTAUR, "La Antigua Orden eran humanos que protegían la paz...#Pero luego se corrompieron y se aliaron a la rebelión mutante.");
					s.PlayerTalk(s.MINOTAUR, "Ahora, con la rebelión mutante terminada... ya no tendrán más apoyo.");
					if (EV_SPY_SAVED) {
						DialogWithSpyAboutRefuge(s, s.GAL);
					} else {
						DoUnconcludedEnding(s, s.MINOTAUR);
					}
				} else if (EV_REFUGE_TORCHED) {
					s.PlayerTalk(s.MINOTAUR, "Aún... no puedo creerlo...");
					s.SoundPlay(Assets.VOICE_MINOTAUR_DAMAGE_1);
					s.PlayerAct(s.MINOTAUR, Constants.ACT_ANIM.TIRED);
					s.Wait(.5f);
					s.PlayerTalk(s.MINOTAUR, "Si tan solo... hubiese escuchado a Iris...");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
					s.PlayerTalk(s.GAL, "Todos nosotros tenemos un poco de culpa en eso...", true, true, 0, 0, -1);
					s.PlayerTalk(s.MASTER, "...#Ya no tiene sentido lamentarse por el pasado.");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL);
					s.PlayerTalk(s.MASTER, "Las decisiones que tomamos...#Marcan nuestro futuro...#Y eso, es lo único que podemos cambiar.");
					s.PlayerWalkRelative(s.MASTER, 80, 0, 0);
					s.WaitUntilPlayerReady(s.MASTER);
					s.PlayerTalk(s.MASTER, "Ahora solo queda...#luchar por aquellos que aún quedan en pié.");
					s.PlayerLeaveScreen(s.MASTER);
					DoRefugeSadEnding(s);
				} else if (EV_JENNIFER_TRAGIC_DEATH) {
					s.PlayerTalk(s.MINOTAUR, "Francamente... espero que tengas razón...");
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.MINOTAUR, "Aquella chica... no merecía todo esto...");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
					s.PlayerTalk(s.GAL, "...");
					s.PlayerTalk(s.MINOTAUR, "Tal vez ahora... más personas como ella puedan vivir en paz.");
					s.PlayerTalk(s.MASTER, "...#Ten por seguro que si.");
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "Yo no estaría tan segura de eso.");
						s.PlayerTalk(s.MASTER, "¿Qué haces tú aquí?");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else {
						DoSadEnding(s);
					}
				} else {
                    s.Wait(.5f);
					s.PlayerTalk(s.MINOTAUR, "Espero... que tengas razón.");
                    s.Wait(.5f);
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "Me temo que están equivocados.");
						s.PlayerTalk(s.MASTER, "¿Tú de nuevo?");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else {
						DoDefaultEnding(s, s.MINOTAUR);
					}
				}
			} else if (s.IsMinotaurAndGalOnly) {
				// Minotaur and Gal.
				s.RehubicateStartPositions(s.MINOTAUR, s.GAL);
				s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL);
				MakeOutsideStartup(s);
				s.Wait(3);
				s.PlayerTalk(s.GAL, "Eso estuvo cerca...");
				s.PlayerTalk(s.MINOTAUR, "Espero que con esto haya sido suficiente.");
				s.MusicPlayDirectly("feelings");
				// The long exchange about cruelty plays only when Jennifer did not die tragically.
				// The refuge, Jennifer and spy checks below then pick the ending.
				if (!EV_JENNIFER_TRAGIC_DEATH) {
					s.PlayerTalk(s.GAL, "...#Nunca lo será...");
					s.PlayerTalk(s.MINOTAUR, "?");
					s.PlayerTalk(s.GAL, "La crueldad hacia los humanos nunca fue el problema...");
					s.PlayerTalk(s.MINOTAUR, "¿Qué quieres decir?");
					s.PlayerTalk(s.GAL, "La crueldad en si misma...#Ese siempre ha sido el verdadero problema.");
					s.PlayerTalk(s.GAL, "Esa crueldad siempre exisitió...#Entre mutantes y mutantes...#Humanos y humanos también...");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
					s.PlayerTalk(s.GAL, "Humano o mutante... no importa...#La crueldad siempre emanará de ambos.");
					s.PlayerTalk(s.MINOTAUR, "Tienes razón... solo nos queda...#Luchar para proteger a los inocentes.");
					s.PlayerTalk(s.GAL, "Siento decirte esto, pero...");
					s.PlayerTalk(s.GAL, "Los humanos no somos inocentes...");
					s.PlayerTalk(s.MINOTAUR, "...#Lo sé...");
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.NORMAL, -1);
					s.Wait(.25f);
					s.PlayerTalk(s.GAL, "?", true, true, 0, 0, -1);
					s.PlayerTalk(s.GAL, "¿Porqué luchas para protegerlos entonces?", true, true, 0, 0, -1);
					s.PlayerTalk(s.MINOTAUR, "Ya te lo dije...#\"Luchar para proteger a los inocentes\".");
					s.PlayerTalk(s.MINOTAUR, "En este momento... muchos humanos son inocentes.#Yo los protegeré.");
					s.PlayerTalk(s.MINOTAUR, "Si luchara por ellos, simplemente por su condición de humanos...#No sería distinto de aquellos a los que nos enfrentamos.");
					s.PlayerTalk(s.GAL, "...", true, true, 0, 0, -1);
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC, 1);
					s.Wait(1);
					s.PlayerTalk(s.GAL, "Eres un buen tipo...");
					s.PlayerTalk(s.GAL, "Ojalá todos, humanos y mutantes... pensaran como tú...");

				}
				if (EV_REFUGE_SAVED) {
					s.PlayerTalk(s.MINOTAUR, "Volvamos al refugio...");
					s.PlayerTalk(s.MINOTAUR, "Iris debe estar esperandonos.");
					if (EV_SPY_SAVED) {
						DialogWithSpyAboutRefuge(s, s.MINOTAUR);
					} else {
						DoUnconcludedEnding(s, s.GAL);
					}
				} else if (EV_REFUGE_TORCHED) {
					s.PlayerTalk(s.MINOTAUR, "De nada sirve eso ahora...");
					s.PlayerTalk(s.MINOTAUR, "Lo cierto, es que no fuí capáz de protegerlos...");
					s.PlayerTalk(s.GAL, "...#Tal vez... si hubiesemos confiado en Iris...");
					DoRefugeSadEnding(s);
				} else if (EV_JENNIFER_TRAGIC_DEATH) {
					s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
					s.PlayerTalk(s.GAL, "Si tan solo hubiesemos podido salvarla...");
					s.PlayerTalk(s.MINOTAUR, "...#Al menos ahora, hemos cambiado la situación.");
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "No tanto como crees.");
						s.PlayerTalk(s.GAL, "¿Qué haces tú aquí?");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else {
						s.PlayerTalk(s.GAL, "Pero...#fueron los mismos humanos de la aldea quienes la delataron...#Aún sabiendo lo que le pasaría...");
						s.PlayerTalk(s.MINOTAUR, "...");
						s.PlayerTalk(s.GAL, "Me pregunto... si habrá valido algo ayudar a gente así...");
						DoSadEnding(s);
					}
				} else if (EV_SPY_SAVED) {
					MakeSpyAppearAndTalk(s, "Aún es muy temprano para cantar victoria.");
					s.PlayerTalk(s.GAL, "¿Qué haces tú aquí?");
					DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
				} else {
					DoDefaultEnding(s, s.MINOTAUR);
				}
			} else if (s.IsMinotaurAndMasterOnly) {
				// Minotaur and Master, with the same closing structure as the three-player branch
				// minus Gal.
				s.RehubicateStartPositions(s.MINOTAUR, s.MASTER);
				MakeOutsideStartup(s);
				s.Wait(3);
				s.PlayerTalk(s.MASTER, "Eso estuvo cerca ¿eh?");
				s.PlayerTalk(s.MINOTAUR, "Espero que con esto haya sido suficiente.");
				s.PlayerFaceAnother(s.MASTER, s.MINOTAUR);
				s.Wait(.5f);
				s.PlayerTalk(s.MASTER, "Al menos... los mutantes revolucionarios...#ya no tendrán un líder que los guíe.");
				s.Wait(.25f);
				s.PlayerFaceRight(s.MASTER);
				s.PlayerTalk(s.MASTER, "Supongo que...#Eso los hace potencialmente menos peligrosos.");
				if (EV_REFUGE_SAVED) {
					if (EV_SPY_SAVED) {
						DialogWithSpyAboutRefuge(s, s.MASTER);
					} else {
						s.PlayerTalk(s.MINOTAUR, "Eso espero...");
						s.MusicPlayDirectly("feelings");
						s.PlayerTalk(s.MINOTAUR, "Estoy en deuda contigo...#Sin tu ayuda no hubiese podido lograrlo.");
						s.PlayerTalk(s.MASTER, "...");
						s.PlayerTalk(s.MASTER, "Eso no tiene importancia.");
						s.PlayerTalk(s.MASTER, "Tal vez algún día, nos veamos nuevamente.");
						s.PlayerWalkRelative(s.MASTER, 100, 0, 0);
						s.Wait(.75f);
						s.PlayerTalk(s.MINOTAUR, "Hey espera...#¿No quieres... venir con nosotros al refugio?");
						s.PlayerTalk(s.MASTER, "...#Gracias por la oferta...");
						s.PlayerTalk(s.MASTER, "Pero... Debo continuar mi camino.");
						s.PlayerTalk(s.MINOTAUR, "...#Si necesitas ayuda, ya sabes donde encontrarnos.");
						s.PlayerTalk(s.MASTER, "Lo sé...#Gracias...");
						s.PlayerLeaveScreen(s.MASTER);
						DoUnconcludedEnding(s, s.MINOTAUR);
					}
				} else if (EV_REFUGE_TORCHED) {
					s.PlayerTalk(s.MINOTAUR, "Aún... no puedo creerlo...");
					s.SoundPlay(Assets.VOICE_MINOTAUR_DAMAGE_1);
					s.PlayerAct(s.MINOTAUR, Constants.ACT_ANIM.TIRED);
					s.Wait(.5f);
					s.PlayerTalk(s.MINOTAUR, "Si tan solo... hubiese escuchado a Iris...");
					s.PlayerTalk(s.MASTER, "...#Ya no tiene sentido lamentarse por el pasado.");
					s.PlayerTalk(s.MASTER, "Las decisiones que tomamos...#Marcan nuestro futuro...#Y eso, es lo único que podemos cambiar.");
					s.PlayerWalkRelative(s.MASTER, 100, 0, 0);
					s.WaitUntilPlayerReady(s.MASTER);
					s.PlayerTalk(s.MASTER, "Sigue luchando por los que aún quedan en pié.");
					s.PlayerLeaveScreen(s.MASTER);
					DoRefugeSadEnding(s);
				} else if (EV_JENNIFER_TRAGIC_DEATH) {
					s.PlayerTalk(s.MINOTAUR, "Eso espero...");
					s.MusicPlayDirectly("feelings");
					s.PlayerTalk(s.MINOTAUR, "Aquella chica... no merecía todo esto...");
					s.PlayerTalk(s.MINOTAUR, "Tal vez ahora... más personas como ella puedan vivir en paz.");
					s.PlayerTalk(s.MASTER, "...#Ten por seguro que si.");
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "Yo no estaría tan segura de eso.");
						s.PlayerTalk(s.MASTER, "¿Qué haces tú aquí?");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else {
						DoSadEnding(s);
					}
				} else {
					s.Wait(.5f);
					s.PlayerTalk(s.MINOTAUR, "Espero... que tengas razón.");
					s.Wait(.5f);
					if (EV_SPY_SAVED) {
						MakeSpyAppearAndTalk(s, "Me temo que están equivocados.");
						s.PlayerTalk(s.MASTER, "¿Tú de nuevo?");
						DialogWithSpyAboutBossWeapon(s, s.MINOTAUR);
					} else {
						DoDefaultEnding(s, s.MINOTAUR);
					}
				}
			}
			// Closes the script after whichever branch ran. It is also reached when no party check
			// matched, which leaves the scene with only the initial fade-out and wind music.
			s.End();
		}

		/// <summary>
		/// The outside scene follows the boss talk directly when the party was rescued.
		/// </summary>
		private void SetNextToOutside(Helper s) {
			s.SetFinalDestination("ending_outside_fortress", Commands.TransitionFade, Commands.TransitionFade);
		}
		/// <summary>
		/// Without a rescue, the escape stage runs first, and that stage queues the outside scene
		/// itself.
		/// </summary>
		private void SetNextToDangerEscape(Helper s) {
			s.SetFinalDestination("ending_escape_fortress", Commands.TransitionFade, Commands.TransitionFade);
		}

		/// <summary>
		/// The minotaur NPC bursts in during the boss hall collapse. A Do step moves it 48 left,
		/// pauses it about 0.27 s, gives it a leftward push of 240 with friction 1200, spawns two
		/// wall-break effects around its position, and starts slow motion. The first available of
		/// Gal or Master then reacts, and everyone leaves before the fade.
		/// </summary>
		private void MakeRicardoSavesTheDay(Helper s) {
			s.Wait(.5f);
			s.SpawnNpc(RICARDO, "minotaur", "stand", false, 1.2f, 0, .25f, null);
			s.ActorRequestState(RICARDO, "escape_attack");
			s.Wait(.2f);
			s.ActorDoSomething(RICARDO, (o) =>{
				o.MoveToRelativeWithoutDirection(-48, 0, 0);
				o.PauseTime = 0.266666666666667f;
				o.PushFriction = 1200f;
				o.PushVel = -240f;
				BeatEmUpGame.Data.Code.Effects.MakeWallBreakEffect(o.IntX, o.IntZ+8, true);
				BeatEmUpGame.Data.Code.Effects.MakeWallBreakEffect(o.IntX-32, o.IntZ-8, true);
				GameField.Inst.SetSlowMotion(2, 0.5f, false);
			});
			s.PlayerFaceRight(s.P1);
			s.PlayerFaceRight(s.P2);
			// Only Gal or Master can be asked for here, because this rescue runs only when the
			// minotaur is not in the party.
			var pl = s.GetFirstAvailable(s.GAL, s.MASTER);
			s.PlayerFaceRight(pl);
			s.PlayerTalk(pl, "^!!!");
			s.ActorTalk(RICARDO, "^¡Rápido!¡Por aquí!");
			s.PlayerLeaveScreen(s.P1);
			s.Wait(.1f);
			s.PlayerLeaveScreen(s.P2);
			s.Wait(1);
			s.ActorLeaveScreen(RICARDO);
			s.FadeOut();
		}

		/// <summary>
		/// Used when the refuge was torched but the party was rescued. Gal and the master turn
		/// dramatic, the speaking line depends on the party, and Ricardo's reply goes through
		/// MakeRicardoTalk before the 'E' ending.
		/// </summary>
		private void DoNothingToSayAboutRefuge(Helper s) {
			s.MusicPlayDirectly("ambient_wind");
			s.PlayerAct(s.GAL, Constants.ACT_ANIM.DRAMATIC);
			s.PlayerAct(s.MASTER, Constants.ACT_ANIM.DRAMATIC);
			if (s.IsGalAndMaster) {
				s.PlayerTalk(s.GAL, "Ella está bien, pero... los demás...");
				MakeRicardoTalk(s, "?#¿Les pasó algo a los demás?");
			} else if (s.IsMasterOnly) {
				s.PlayerTalk(s.MASTER, "Ella, al menos... está a salvo...", true, true, 0, 0, -1);
				MakeRicardoTalk(s, "¿Qué quieres decir con \"al menos\"?");
			}
			s.Wait(2);
			s.PlayerTalk(s.GetFirstAvailable(s.GAL, s.MASTER), "...", true, false, 0, 0, -1);
			DoRefugeSadEnding(s);
		}

		/// <summary>
		/// The spy reveals that someone armed the leader and invites the party along. Lines switch
		/// between plural and singular with the player count. The camera then pans up, every player
		/// follows the spy at walk speed 60, and the new-adventure ending plays.
		/// </summary>
		private void DialogWithSpyAboutBossWeapon(Helper s, GameCharacter pl) {
			s.PlayerTalk(pl, "¿A qué te refieres?");
			if (s.MoreThanOnePlayer) {
				s.ActorTalk(SPY, "Acaso...#¿Habían visto antes un arma como la que llevaba el líder?||||");
			} else {
				s.ActorTalk(SPY, "Acaso...#¿Habías visto antes un arma como la que llevaba el líder?||||");
			}
			s.PlayerTalk(pl, "...");
			s.ActorTalk(SPY, "Tal y como temía... ellos no trabajaron solos.");
			s.ActorTalk(SPY, "Alguien estuvo orquestando todo esto.#Alguien que es capaz de fabricar armas.");
			s.ActorTalk(SPY, "Seguiré investigando por mi cuenta.");
			if (s.MoreThanOnePlayer) {
				s.ActorTalk(SPY, "Sin embargo, serían de gran ayuda para nosotros.");
			} else {
				s.ActorTalk(SPY, "Sin embargo, serías de gran ayuda para nosotros.");
			}
			s.PlayerTalk(pl, "...");
			if (s.MoreThanOnePlayer) {
				s.ActorTalk(SPY, "¿Me acompañarían?");
			} else {
				s.ActorTalk(SPY, "¿Nos acompañas?");
			}
			s.PlayerTalk(pl, "...");
			// The camera starts panning up 150 here, while the players are still walking.
			s.CameraOffsetDisplace(0, -150, 8);
			if (s.MoreThanOnePlayer) {
				s.Wait(3);
				s.ActorWalkRelative(SPY, 300, 0, 0, false);
				s.Wait(.5f);
				s.PlayerWalkRelative(s.P1, 0, 0, 0, false);
				s.PlayerWalkAgainstActor(s.P1, SPY, -32, 0, 0);
				s.PlayerSetNum(s.P1, "_pl_wlk_spd", 60);
				s.PlayerWalkRelative(s.P2, 0, 0, 0, false);
				s.PlayerWalkAgainstActor(s.P2, SPY, -32, 0, 0);
				s.PlayerSetNum(s.P2, "_pl_wlk_spd", 60);
				s.PlayerWalkRelative(s.P3, 0, 0, 0, false);
				s.PlayerWalkAgainstActor(s.P3, SPY, -32, 0, 0);
				s.PlayerSetNum(s.P3, "_pl_wlk_spd", 60);
			} else {
				s.Wait(3.5f);
				s.PlayerWalkRelative(s.P1, 0, 0, 0, false);
				s.PlayerWalkAgainstActor(s.P1, SPY, -32, 0, 0);
				s.PlayerSetNum(s.P1, "_pl_wlk_spd", 60);
			}
			s.Wait(.5f);
			DoNewAdventureEnding(s);
		}

		/// <summary>
		/// The camera starts shifted 354 to the right and 150 up, and the impact sound plays on a
		/// black screen. After 2 s the scene fades in while the camera eases back with
		/// EaseInOutQuad, so dialogue after this call starts 6 s into the scene.
		/// </summary>
		private void MakeOutsideStartup(Helper s) {
			s.CameraOffsetDisplace(354, -150, 0, true);
			s.SoundPlay(Assets.SND_CONCRETE_IMPACT, 0.5f, 0.5f);
			s.Wait(2);
			s.FadeInSlow();
			s.CameraOffsetRestore(8, Interpolation.EaseInOutQuad);
			s.Wait(4);
		}

		/// <summary>
		/// Title 'H' ("Pérdidas") when EV_ANY_HOSTAGE_DEATH is set, otherwise 'G' ("Sospechas").
		/// The 'G' narration is worded for the whole party, or for the single character passed as
		/// pl.
		/// </summary>
		private void DoDefaultEnding(Helper s, GameCharacter pl) {
			ToTheSkyCamera(s);
			s.MusicStop(.5f);
			s.FadeOutSlow();
			DoBigTalk(s, "FINALMENTE EL LÍDER HA SIDO DERROTADO.", 2);
			if (EV_ANY_HOSTAGE_DEATH) {
				DoBigTalk(s, "SIN EMBARGO... EN TODO EL TRANSCURSO...", 2);
				DoBigTalk(s, "PERSONAS INOCENTES HAN PERECIDO...", 2);
				DoBigTalk(s, "ACASO...", 2);
				// Music restarts only once the fade-outs have run, so the new track starts under
				// the closing question.
				s.MusicPlayDirectly("obscure", 0);
				DoBigTalk(s, "¿SE PODRÍA HABER EVITADO?", 2);
				DoEndingNameTalk(s, "Pérdidas", 'H');
			} else {
				DoBigTalk(s, "AÚN ASÍ...", 2);
				DoBigTalk(s, "DÓNDE HUBO UN LÍDER, HUBIERON SEGUIDORES...", 3);
				s.Wait(1);
				DoBigTalk(s, "SIN SABERLO CON CERTEZA...", 2);
				if (s.MoreThanOnePlayer) {
					DoBigTalk(s, "MUY EN EL FONDO...", 2);
					DoBigTalk(s, "NUESTROS HÉROES LO SOSPECHAN...", 2);
					DoBigTalk(s, "LA VERDADERA BATALLA...", 2);
				} else if(pl == s.GAL) {
					DoBigTalk(s, "MUY EN EL FONDO DE SU[de ella] CORAZÓN...", 2);
					DoBigTalk(s, "GAL SABE QUE LA VERDADERA BATALLA...", 2);
				} else if (pl == s.MINOTAUR) {
					DoBigTalk(s, "MUY EN EL FONDO DE SU[de él] CORAZÓN...", 2);
					DoBigTalk(s, "RICARDO SIENTE... QUE LA VERDADERA BATALLA...", 2);
				} else if (pl == s.MASTER) {
					DoBigTalk(s, "MUY EN EL FONDO... F.NORRIS LO SABE...", 2);
					DoBigTalk(s, "LA VERDADERA BATALLA...", 2);
				}
				s.MusicPlayDirectly("training", 0);
				DoBigTalk(s, "APENAS ACABA DE COMENZAR.", 2);
				DoEndingNameTalk(s, "Sospechas", 'G');
			}
			s.Do(ShowCredits);
		}

		/// <summary>
		/// The music depends on whether the refuge was saved. The title prefers 'C' when Jennifer
		/// died tragically, then 'A' when the refuge was saved, and otherwise 'B'. For example, a
		/// saved refuge with the tragic death still gives 'C'.
		/// </summary>
		private void DoNewAdventureEnding(Helper s) {
			s.MusicStop(.5f);
			s.FadeOutSlow();
			var savedTruck = EV_REFUGE_SAVED;
			DoBigTalk(s, "EL LÍDER DE LOS MUTANTES HA SIDO DERROTADO.", 2);
			DoBigTalk(s, "PERO...", 1);
			DoBigTalk(s, "¿QUIÉN ESTÁ DETRÁS DE TODO ESTO?...", 2);
			s.Wait(1);
			DoBigTalk(s, "PARECE QUE LA VERDADERA BATALLA...", 2);
			if (savedTruck) s.MusicPlayDirectly("ending", 0);
			if (!savedTruck) s.MusicPlayDirectly("truck", 0);
			DoBigTalk(s, "APENAS ACABA DE COMENZAR.", 3);
			if (EV_JENNIFER_TRAGIC_DEATH) {
				DoEndingNameTalk(s, "La Venganza Continúa", 'C');
			} else if (EV_REFUGE_SAVED) {
				DoEndingNameTalk(s, "Nuevos Aliados", 'A');
			} else {
				DoEndingNameTalk(s, "Una Nueva Aventura", 'B');
			}
			s.Do(ShowCredits);
		}

		/// <summary>
		/// Says who returned to the refuge, chosen by party size first and then by pl, then
		/// narrates a new threat. Ending 'D'.
		/// </summary>
		private void DoUnconcludedEnding(Helper s, GameCharacter pl) {
			ToTheSkyCamera(s);
			s.FadeOutSlow();
			if (s.IsThreePlayers) {
				DoBigTalk(s, "Y ASÍ, GAL Y RICARDO VOLVIERON AL REFUGIO...", 2); 
			}else if (s.IsGalAndMaster) {
				DoBigTalk(s, "Y ASÍ, GAL Y F.NORRIS VOLVIERON CON RICARDO AL REFUGIO...", 2);
			}else if (pl==s.GAL) {
				DoBigTalk(s, "GAL Y RICARDO VOLVIERON AL REFUGIO...", 2);
			}else if (pl == s.MASTER) {
				DoBigTalk(s, "CON EL FIN DE AVERIGUAR SI ESTABAN TODOS BIEN...", 2);
				DoBigTalk(s, "F.NORRIS Y RICARDO VOLVIERON AL REFUGIO...", 2);
			}else if (pl==s.MINOTAUR) {
				DoBigTalk(s, "Y ASÍ, RICARDO VOLVIÓ AL REFUGIO...", 2);
			}
			DoBigTalk(s, "CON EL LÍDER DERROTADO, EL ATAQUE DE LOS MUTANTES POR FIN SE DETUVO...", 4);
			s.MusicStop(.5f);
			DoBigTalk(s, "PERO LA PAZ NO DURÓ POR MUCHO TIEMPO...", 2);
			DoBigTalk(s, "POCO A POCO...", 1);
			DoBigTalk(s, "EXTRAÑOS ACONTECIMIENTOS COMENZABAN A SUCEDER...", 2);
			s.MusicPlayDirectly("hostile", .5f);
			DoBigTalk(s, "ALGO ANDABA MAL...", 2);
			s.Wait(.25f);
			DoBigTalk(s, "NUEVAMENTE...", 1);
			DoBigTalk(s, "LOS MUTANTES COMENZABAN A ORGANIZARSE PARA SOMETER A LA HUMANIDAD...", 3);
			s.Wait(1);
			DoBigTalk(s, "¿QUIÉN ESTARÁ DETRÁS DE TODO ESTO?", 2);
			DoEndingNameTalk(s, "Una Nueva Amenaza", 'D');
			s.Do(ShowCredits);
		}

		/// <summary>
		/// Ending 'E', used when the refuge was torched.
		/// </summary>
		private void DoRefugeSadEnding(Helper s) {
			ToTheSkyCamera(s);
			s.MusicStop(.5f);
			s.FadeOutSlow();
			s.MusicPlayDirectly("dramatic", 0);
			DoBigTalk(s, "FINALMENTE, EL LÍDER DE LOS MUTANTES HA SIDO DERROTADO...", 2);
			DoBigTalk(s, "AÚN ASÍ...", 2);
			DoBigTalk(s, "EL DAÑO YA ESTÁ HECHO...", 2);
			DoBigTalk(s, "PERO...", 1);
			DoBigTalk(s, "¿ACASO SE PODRÍA HABER EVITADO?...", 3);
			DoEndingNameTalk(s, "Demasiado Tarde", 'E');
			s.Do(ShowCredits);
		}

		/// <summary>
		/// Ending 'F', used when Jennifer died tragically and the spy was not saved.
		/// </summary>
		private void DoSadEnding(Helper s) {
			ToTheSkyCamera(s);
			s.FadeOutSlow();
			DoBigTalk(s, "PERO TAL VEZ...", 2);
			DoBigTalk(s, "LAS COSAS... ¿PODRÍAN HABER SIDO DIFERENTES?...", 2);
			DoEndingNameTalk(s, "Duelo", 'F');
			s.Do(ShowCredits);
		}

		/// <summary>
		/// Queues the text change and then holds the script until IsBigTextEnd. One call therefore
		/// spans the 1 s fade-in, the hold and the 1 s fade-out; a duration of 2 lasts about 4 s.
		/// </summary>
		private void DoBigTalk(Helper s, string text, float duration) {
			s.Do(() => { SetBigText(text, duration); });
			s.WaitForCondition(IsBigTextEnd);
		}
		/// <summary>
		/// Waits a second, shows the title, then waits 4.1 s so the 4-second fade in CustomDraw
		/// ends before the next step, usually the credits.
		/// </summary>
		private void DoEndingNameTalk(Helper s, string endingName, char aEndingKey) {
			s.Wait(1);
			s.Do(() => { SetEnding(endingName, aEndingKey); });
			s.Wait(4.1f);
		}

		/// <summary>
		/// NPC is just mainPlayer. Opening lines depend on the party size and makeup, followed by
		/// shared lines from the spy. Ricardo's questions go through MakeRicardoTalk, so the NPC
		/// speaks them after a rescue and the minotaur player does otherwise. The spy, Ricardo and
		/// the players then leave in that order, and the camera pans up into the new-adventure
		/// ending.
		/// </summary>
		private void DialogWithSpyAboutRefuge(Helper s, GameCharacter mainPlayer) {
			GameCharacter NPC = mainPlayer;
			if (s.OnlyOnePlayer) {
				if (mainPlayer == s.GAL) {
					s.PlayerTalk(NPC, "Si, ellos están a salvo.", true, true, 0, 0, -1);
					MakeSpyAppearAndTalk(s, "Al menos POR AHORA...");
					s.PlayerTalk(NPC, "¿Qué haces tú aquí?", true, true, 0, 0, -1);
					MakeRicardoTalk(s, "¿A qué te refieres con que \"por ahora\"?");
				} else if (mainPlayer == s.MASTER) {
					s.PlayerTalk(s.MASTER, "Todo lo bien que se puede estar luego de...#Atropellar a cientos de enemigos con un camión gigante.", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "~¿¿¿Usaron el camión???", true, true, 0, 0, -1);
					MakeSpyAppearAndTalk(s, "Aún es demasiado pronto para cantar victoria");
					MakeRicardoTalk(s, "¿A qué te refieres con que \"es demasiado pronto\"?");
				} else if (mainPlayer == s.MINOTAUR) {
					s.PlayerTalk(s.MINOTAUR, "Espero... que Iris y los demás... esten a salvo.");
					s.Wait(1);
					MakeSpyAppearAndTalk(s, "Lo están... por ahora.");
					s.PlayerTalk(s.MINOTAUR, "¿Qué haces tú por aquí?... Y...");
					s.PlayerTalk(s.MINOTAUR, "¿Por qué dices \"por ahora\"?");
				}
			} else if (s.IsOnlyTwoPlayers) {
				if (s.IsMinotaurAndMasterOnly) {
					MakeSpyAppearAndTalk(s, "Me temo que te equivocas...");
					s.PlayerTalk(s.MASTER, "¿Qué haces aquí?");
				} else if (s.IsMinotaurAndGalOnly) {
					MakeSpyAppearAndTalk(s, "Ellos aún corren peligro.");
					s.PlayerTalk(s.GAL, "Hey... ¿Qué haces tú aquí?");
					s.PlayerTalk(s.MINOTAUR, "¿Te refieres a la gente del refugio?");
				} else if (s.IsGalAndMaster) {
					s.PlayerTalk(s.GAL, "Si, ella está bien.", true, true, 0, 0, -1);
					s.PlayerTalk(s.MASTER, "Todo lo bien que se puede estar luego de...#Atropellar a cientos de enemigos con un camión gigante.", true, true, 0, 0, -1);
					s.ActorTalk(RICARDO, "~¿¿¿Usaron el camión???");
					MakeSpyAppearAndTalk(s, "Aún es demasiado pronto para cantar victoria");
					MakeRicardoTalk(s, "¿A qué te refieres con que \"es demasiado pronto\"?");
				}
			} else if (s.IsThreePlayers) {
				MakeSpyAppearAndTalk(s, "Me temo que te equivocas...");
				s.PlayerTalk(s.GAL, "Hey... ¿Qué haces tú aquí?");
				s.PlayerTalk(s.MINOTAUR, "¿A qué te refieres?");
			}
			// The last ActorTalk argument for the spy's lines is -1 for Gal and Master together,
			// and 1 for any other party.
			var NPC_VOICE_POS = s.IsGalAndMaster? -1 : 1;
			if (s.IsMinotaurOnly) {
				s.ActorTalk(SPY, "Tal y como te dije antes...#Hay alguien más detrás de todo esto.");
			} else {
				s.ActorTalk(SPY, "Tal y como les dije antes...#Hay alguien más detrás de todo esto.", true, true, 0, 0, NPC_VOICE_POS);
			}
			s.PlayerTalk(NPC, "?");
			s.ActorTalk(SPY, "El líder era solo eso... un líder... pero...#Ningún líder es capaz de tomar el control por si mismo...#No sin recibir apoyo de alguien más.", true, true, 0, 0, NPC_VOICE_POS);
			MakeRicardoTalk(s, "Pero... ¿Y todos los mutantes que lo apoyaban?...");
			s.ActorTalk(SPY, "Piensa...#La bomba que explotó en el depósito...#Justo cuando ibas a llevar a cabo el rescate...", true, true, 0, 0, NPC_VOICE_POS);
			MakeRicardoTalk(s, "¿Cómo la sabes?");
			s.ActorTalk(SPY, "Sé más de lo crees...", true, true, 0, 0, NPC_VOICE_POS);
			s.ActorTalk(SPY, "Y tú también deberías saber... que los mutantes no operan así...#Ni siquiera era posible que sepan de tu operación.", true, true, 0, 0, NPC_VOICE_POS);
			s.ActorTalk(SPY, "Mientras hablamos, ELLOS aún estan tras nosotros...", true, true, 0, 0, NPC_VOICE_POS);
			// The question's last argument is 1 when the minotaur is in the party and -1
			// otherwise.
			s.PlayerTalk(NPC, "¿\"Ellos\"?#¿A quién te refieres?", true, true, 0, 0, s.IsMinotaurThere?1:-1);
			s.ActorTalk(SPY, "No hay tiempo que perder...#Sigamos con esto en el cuartel...", true, true, 0, 0, NPC_VOICE_POS);
			if (s.IsMinotaurOnly) {
				s.ActorTalk(SPY, "Sígueme...");
			} else {
				s.ActorTalk(SPY, "Síganme...", true, true, 0, 0, NPC_VOICE_POS);
			}
			// Leaving with a 0.1 s gap keeps the spy, Ricardo and the players from exiting in the
			// same frame.
			s.ActorLeaveScreen(SPY, true, false);
			s.Wait(0.1f);
			s.ActorLeaveScreen(RICARDO, true, false);
			s.Wait(0.1f);
			s.MakePlayersLeaveScreen(false, false);
			s.CameraOffsetDisplace(0, -150, 8);
			s.Wait(4);
			DoNewAdventureEnding(s);
		}

		/// <summary>
		/// Pans the camera up 150 and waits 4 s before the ending narration begins.
		/// </summary>
		private void ToTheSkyCamera(Helper s) {
			s.CameraOffsetDisplace(0, -150, 8);
			s.Wait(4);
		}

		/// <summary>
		/// The minotaur NPC exists only after a rescue. Otherwise the minotaur player speaks the
		/// same line.
		/// </summary>
		private void MakeRicardoTalk(Helper s, string txt) {
			bool savedByRicardo = EV_SAVED_BY_RICARDO;
			if (savedByRicardo) {
				s.ActorTalk(RICARDO, txt);
			} else {
				s.PlayerTalk(s.MINOTAUR, txt);
			}
		}

		/// <summary>
		/// Spawns the spy, switches to wind ambience, and has the first available of Gal, Minotaur
		/// and Master react. Everyone turns right, and the spy walks 118 to the left, or 98 when
		/// Ricardo is present or there are several players. The script waits for the walk to
		/// finish.
		/// </summary>
		private void MakeSpyAppearAndTalk(Helper s, string spyPhrase) {
			s.SpawnNpc(SPY, SPY_CH,"stand", false, 1.1f, 0, 0.5f, SPY_SKIN);
			s.MusicPlayDirectly("ambient_wind");
			s.ActorTalk(SPY, spyPhrase);
			var first = s.GetFirstAvailable(s.GAL, s.MINOTAUR, s.MASTER);
			s.PlayerAct(first, Constants.ACT_ANIM.NORMAL, 1);
			s.PlayerTalk(first, "?", true, false);
			s.PlayerFaceRight(s.P1);
			s.PlayerFaceRight(s.P2);
			s.PlayerFaceRight(s.P3);
			s.ActorFaceRight(RICARDO);
			// The 20 shorter walk leaves room between the spy and the extra characters standing on
			// the right.
			s.ActorWalkRelative(SPY, -118 + ((EV_SAVED_BY_RICARDO || s.MoreThanOnePlayer) ? 20 : 0), 0, -1);
			s.WaitUntilActorReady(SPY);
		}

		/// <summary>
		/// Plays the laugh directly. Callers wrap it in Do so it sounds at that point in the
		/// script.
		/// </summary>
		private void PlayLeaderLaugh() {
			Commands.PlaySound(Assets.VOICE_HE_HE_HE_1, 1, .575f);
		}

		/// <summary>
		/// Sets the shake flag that Update reads every frame and plays an impact sound at 0.25.
		/// </summary>
		private void EarthQuakeStart() {
			mEarthquake = true;
			Commands.PlaySound(Assets.SND_CONCRETE_IMPACT, 1, .25f);
		}

		private bool IsCreditsEnd() {
			return false;
		}

		/// <summary>
		/// Starts fading the storm sound and hands control to the StagePlayer credits with
		/// OnEndCredits as the callback.
		/// </summary>
		private void ShowCredits() {
			MuteStorm();
			StagePlayer.Inst.ShowCredits(OnEndCredits);
		}

		/// <summary>
		/// After the credits, music fades over 4 and the game moves to the logo state with a fade
		/// transition.
		/// </summary>
		private void OnEndCredits() {
			Commands.MusicStop(4);
			SimpleGame.Inst.StateManager.SetNextState(new GameStates.LogoState(Commands.TransitionFade));
		}

		private void MuteStorm() {
			mMuteStormController = true;
		}
	}
}
