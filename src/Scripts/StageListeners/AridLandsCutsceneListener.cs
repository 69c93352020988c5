/*
 * Plays a rest scene in which the dialogue depends on how many players there are and which
 * characters they are, then crossfades into a night view and ends the stage with "human_refuge" as
 * the next destination. Initialize hides background group 1 and builds the whole scene at once
 * through one Cutscene.Helper. Update moves the camera vertically based on elapsed time. The two
 * sides share mEndScene: a step near the end of the script sets it, and from then on Update drives
 * the camera from mEndOffsetTime instead.
 */
using IxnoNix;
using IxnoNix.Core;
using IxnoNix.Framework;

using DorteRia;

using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts.StageListeners
{
	internal class AridLandsCutsceneListener : StagePlayer.Listener
	{
		/// <summary>
		/// Seconds accumulated by Update since the scene began; only the opening camera move reads
		/// it.
		/// </summary>
		private float mTime;
		/// <summary>
		/// Counts up only while mEndScene is true, so the closing camera move measures its time
		/// from the moment the script sets that flag.
		/// </summary>
		private float mEndOffsetTime;

		/// <summary>
		/// Set by a delegate that runs late in the intro script; it switches Update over to the
		/// closing camera formula.
		/// </summary>
		private bool mEndScene;

		public override void Initialize()
		{
			// Group 1 starts hidden. The script's later Do step flips this value rather than
			// setting it, so the reveal depends on this starting state.
			GameField.Inst.Background.GroupControls[1].Visible = false;

			Intro();
		}

		public override void Update( float aDelta )
		{
			// Debug key N flips the same group. Because the scripted step toggles instead of
			// assigning, an odd number of presses before that step leaves the group hidden after
			// the fade.
			if ( Commands.IsDebugKeyPressed( Key.N ) )
			{
				GameField.Inst.Background.GroupControls[1].Visible = !GameField.Inst.Background.GroupControls[1].Visible;
			}

			mTime += aDelta;

			// Opening camera move: elapsed time goes through GetValuePortion with 2 and 5, then an
			// ease-in-out curve, then Median between -256 and 0. The result is rounded before
			// being applied.
			GameField.Inst.CameraOffsetY = MathBasics.Round( MathBasics.Median( -256f, 0f, Interpolation.EaseInOutQuad( MathBasics.GetValuePortion( mTime, 2f, 5f ) ) ) );

			// This runs after the assignment above in the same frame, so once the end scene
			// starts, its value replaces the opening offset instead of adding to it.
			if ( mEndScene )
			{
				mEndOffsetTime += aDelta;
				GameField.Inst.CameraOffsetY = MathBasics.Round( MathBasics.Median( -400f, 0f, Interpolation.EaseInOutQuad( MathBasics.GetValuePortion( mEndOffsetTime, 8f, 0f ) ) ) );
			}
		}

		public override void PerformEvent( int aIndex )
		{
		}

		/// <summary>
		/// Builds the cutscene as one ordered sequence of helper calls. The branches choose the
		/// dialogue for the current cast, and the shared tail after them runs in every case.
		/// </summary>
		private void Intro()
		{
			Cutscene.Helper c = new Cutscene.Helper();

			// Only a full cast gets fixed start spots, given as screen proportions, e.g. GAL at
			// (0.35, 0.5) and MINOTAUR at (0.5, 0.4).
			if ( c.IsThreePlayers )
			{
				c.SetStartPlayerPosition( c.GAL, 0.35f, 0.5f );
				c.SetStartPlayerPosition( c.MASTER, 0.65f, 0.6f );
				c.SetStartPlayerPosition( c.MINOTAUR, 0.5f, 0.4f );
			}

			c.MusicalEvent( "start" );
			c.MakePlayersEnterFromSide( true, false, 1f );
			// The destination and both transitions are registered before any of the branching
			// dialogue.
			c.SetFinalDestination( "human_refuge", Commands.TransitionPixelated, Commands.TransitionPixelated );

			// Solo play: the branch is picked by which character is the main player, and each
			// branch ends with that character lying down.
			if ( c.IsOnlyOnePlayer )
			{
				if ( c.IsGalMainPlayer )
				{
					c.PlayerAct( c.GAL, Constants.ACT_ANIM.TIRED );
					c.Wait( 1f );
					c.PlayerTalk( c.GAL, "~\\3Estoy exhausta...", true, true );
					c.PlayerAnimate( c.GAL, "lying_back" );
					c.SoundPlay( Assets.VOICE_GAL_DAMAGE_3 );
					c.Wait( 1f );
					c.PlayerTalk( c.GAL, "~\\3...tal vez... debería descansar...", true, true );
					c.PlayerTalk( c.GAL, "~\\3...un |poco...", true, true );
				}
				else if ( c.IsMasterMainPlayer )
				{
					// Puts the character in the NPC_DO_NOTHING state before playing animations by
					// name. The same pairing comes before each taking_weapon animation below.
					c.PlayerRequestStateLiteral( c.P1, "NPC_DO_NOTHING" );
					c.PlayerAnimate( c.P1, "act_tired" );
					c.Wait( 1f );
					c.PlayerTalk( c.P1, "~\\3Whew... los años no vienen solos...", true, true );
					c.PlayerTalk( c.P1, "~\\3...no vendría mal un descanso...", true, true );
					c.PlayerAnimate( c.P1, "act_liedown" );
					c.Wait( 1f );
					c.PlayerTalk( c.P1, "~\\3...zzz...", true, true );
				}
				else if ( c.IsMinotaurMainPlayer )
				{
					c.PlayerAct( c.P1, Constants.ACT_ANIM.TIRED );
					c.SoundPlay( Assets.VOICE_MINOTAUR_DAMAGE_1 );
					c.Wait( 1f );
					c.PlayerTalk( c.P1, "~\\3Debería tomar un descanso aquí...", true, true );
					c.PlayerAct( c.P1, Constants.ACT_ANIM.LIEDOWN );
					c.Wait( 1f );
					c.PlayerTalk( c.P1, "~\\3...finalmente,| la misión...", true, true );
					c.PlayerTalk( c.P1, "~\\3...ha sido un fracaso...", true, true );
				}
			}
			else if ( c.IsOnlyTwoPlayers )
			{
				// Two players: one branch when the minotaur is present (split again by the
				// partner), and another for the gal and master pair.
				if ( c.IsMinotaurThere )
				{
					c.PlayerFaceBetween( c.P1, c.P2 );

					c.PlayerTalk( c.GAL, "Parece que no hay nadie por aquí." );
					c.PlayerTalk( c.MASTER, "¿Está muy tranquilo por aquí eh?" );
					c.PlayerTalk( c.MINOTAUR, "Tal vez... deberíamos tomar un descanso antes de continuar." );

					if ( c.IsGalThere )
					{
						c.PlayerTalk( c.GAL, "¿Continuar hacia dónde?" );
						c.PlayerTalk( c.MINOTAUR, "No muy lejos de aquí, hay un refugio para humanos como tú." );
						c.PlayerTalk( c.GAL, "?" );
						c.PlayerTalk( c.GAL, "No tengo intenciones de quedarme en un refugio." );
						c.PlayerTalk( c.MINOTAUR, "De todos modos... deberíamos descansar." );

						c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.TIRED );
						c.Wait( 1f );
						c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.LIEDOWN );
						c.Wait( 1f );
						c.PlayerTalk( c.MINOTAUR, "Tú decides." );

						c.Wait( 1f );
						// Turns right, left and right again with half-second pauses. The master
						// repeats this pattern in the other two-player branches.
						c.PlayerFaceRight( c.GAL );
						c.Wait( 0.5f );
						c.PlayerFaceLeft( c.GAL );
						c.Wait( 0.5f );
						c.PlayerFaceRight( c.GAL );
						c.Wait( 1f );
						c.PlayerTalk( c.GAL, "..." );

						c.PlayerRequestStateLiteral( c.GAL, "NPC_DO_NOTHING" );
						c.PlayerAnimate( c.GAL, "taking_weapon" );
						c.Wait( 1f );

						c.PlayerTalk( c.GAL, "Puede que tengas razón." );
						c.PlayerAnimate( c.GAL, "lying_back" );
						c.Wait( 1f );
						c.PlayerTalk( c.MINOTAUR, "..." );
					}
					else if ( c.IsMasterThere )
					{
						c.PlayerTalk( c.MASTER, "Si estás cansado me parece bien." );
						c.PlayerTalk( c.MINOTAUR, "Tu también deberías descansar." );
						
						c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.TIRED );
						c.Wait( 1f );
						c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.LIEDOWN );
						c.Wait( 1f );

						
						c.PlayerFaceRight( c.MASTER );
						c.Wait( 0.5f );
						c.PlayerFaceLeft( c.MASTER );
						c.Wait( 0.5f );
						c.PlayerFaceRight( c.MASTER );
						c.Wait( 1f );

						c.PlayerAct( c.MASTER, Constants.ACT_ANIM.TIRED );
						c.PlayerTalk( c.MASTER, "... Tal vez| tengas razón..." );
						c.PlayerAct( c.MASTER, Constants.ACT_ANIM.LIEDOWN );
						c.Wait( 1f );
					}
				}
				else
				{
					c.PlayerFaceBetween( c.P1, c.P2 );

					c.PlayerTalk( c.MASTER, "Parece que no hay nadie por aquí." );
					c.PlayerTalk( c.GAL, "Estoy exhausta." );
					c.PlayerTalk( c.MASTER, "Agradece que estás viva." );
					c.PlayerTalk( c.GAL, "Mira quién lo dice..." );
					c.Wait( 0.5f );
					c.PlayerTalk( c.MASTER, "... Te sugiero que descanses." );
					c.PlayerTalk( c.MASTER, "Yo haré guardia mientras tanto. ¿De acuerdo?" );

					c.PlayerRequestStateLiteral( c.GAL, "NPC_DO_NOTHING" );
					c.PlayerAnimate( c.GAL, "taking_weapon" );
					c.Wait( 1f );
					c.PlayerAnimate( c.GAL, "lying_back" );
					c.Wait( 1f );

					c.PlayerTalk( c.GAL, "Te tomo la palabra viejo." );
					c.PlayerTalk( c.MASTER, "~...¿Vie|jo?" );

					c.Wait( 1f );
					c.PlayerFaceRight( c.MASTER );
					c.Wait( 0.5f );
					c.PlayerFaceLeft( c.MASTER );
					c.Wait( 0.5f );
					c.PlayerFaceRight( c.MASTER );

					c.Wait( 1f );
					c.PlayerFaceAnother( c.MASTER, c.GAL );

					c.Wait( 1f );
					c.PlayerTalk( c.MASTER, "~Todo está tan tranquilo de repente..." );

					c.PlayerAct( c.MASTER, Constants.ACT_ANIM.TIRED );
					c.PlayerTalk( c.MASTER, "~Si solo me recuesto un poco..." );

					c.PlayerAct( c.MASTER, Constants.ACT_ANIM.LIEDOWN );
					c.PlayerTalk( c.MASTER, "~No tengo porqué dormirme..." );

					c.PlayerTalk( c.MASTER, "~\\2Después de todo... un verdadero ninja..." );
					c.PlayerTalk( c.MASTER, "~\\4Siempre \\5está \\6alerta\\4..." );
					c.PlayerTalk( c.MASTER, "~\\4...zzzz..." );
					c.Wait( 1f );
				}
			}
			else
			{
				// Full cast: P1 faces the other two before the exchange starts.
				c.PlayerFaceRight( c.P1 );
				c.PlayerFaceLeft( c.P2 );
				c.PlayerFaceLeft( c.P3 );

				c.PlayerTalk( c.MASTER, "Parece que no hay nadie por aquí.", true, true, 0, 0, -1 );
				c.PlayerTalk( c.MINOTAUR, "No sé que opinan... pero..." );
				c.PlayerTalk( c.MINOTAUR, "Tal vez... deberíamos tomar un descanso antes de continuar." );

				c.PlayerFaceAnother( c.GAL, c.MINOTAUR );
				c.PlayerTalk( c.GAL, "Ahora que lo dices... estoy un poco cansada.", true, true, 0, 0, -1 );

				c.PlayerFaceAnother( c.GAL, c.MASTER );
				c.PlayerFaceAnother( c.MINOTAUR, c.MASTER );
				c.PlayerTalk( c.MASTER, "Hagan como quieran... yo no tengo intenciones de detenerme.", true, true, 0, 0, -1 );

				// The master walks 64 along x here and -64 later, so he ends up back where this
				// exchange began.
				c.PlayerWalkRelative( c.MASTER, 64, 0, 0, false );
				c.PlayerFaceAnother( c.MINOTAUR, c.MASTER );
				c.PlayerTalk( c.MINOTAUR, "¡Hey... espera!" );
				c.PlayerTalk( c.MASTER, "?" );
				c.PlayerFaceAnother( c.MINOTAUR, c.MASTER );
				c.PlayerTalk( c.MINOTAUR, "Será mejor si seguimos todos juntos." );
				c.PlayerTalk( c.MASTER, "Ustedes estarán bien aquí... yo debo seguir mi camino." );

				c.PlayerFaceAnother( c.GAL, c.MASTER );
				c.PlayerTalk( c.GAL, "Como quieras viejo...", true, true, 0, 0, -1 );
				c.PlayerTalk( c.MINOTAUR, "¿Sabes siquiera dónde estamos?" );
				c.PlayerFaceAnother( c.MASTER, c.MINOTAUR );
				c.PlayerTalk( c.MASTER, "..." );

				c.PlayerRequestStateLiteral( c.GAL, "NPC_DO_NOTHING" );
				c.PlayerAnimate( c.GAL, "taking_weapon" );
				c.Wait( 1f );

				c.PlayerTalk( c.GAL, "Uff... sigan discutiendo si quieren... yo voy a descansar.", true, true, 0, 8, -1 );
				c.PlayerAnimate( c.GAL, "lying_back" );
				c.Wait( 1f );
				c.PlayerTalk( c.GAL, "Avísenme si pasa algo.", true, true, 0, 24, -1 );

				c.PlayerFaceAnother( c.MINOTAUR, c.GAL );
				c.Wait( 1f );

				c.PlayerFaceAnother( c.MINOTAUR, c.MASTER );
				c.PlayerTalk( c.MINOTAUR, "Por favor, necesitamos tu ayuda..." );
				c.PlayerTalk( c.MINOTAUR, "Descansa con nosotros y luego te ayudaré a llegar a donde necesites." );
				c.PlayerTalk( c.MASTER, "..." );
				c.PlayerWalkRelative( c.MASTER, -64, 0, 0, false );
				c.PlayerTalk( c.MASTER, "Está bien... seguiré con ustedes por el día de hoy.", true, true, 0, 0, -1 );

				c.PlayerAct( c.MASTER, Constants.ACT_ANIM.TIRED );
				c.PlayerTalk( c.MASTER, "Si bien han peleado muy bien...", true, true, 0, 12, -1 );

				c.PlayerAct( c.MASTER, Constants.ACT_ANIM.LIEDOWN );
				c.PlayerTalk( c.MASTER, "Sé que no podrían sobrevivir sin mi ayuda...", true, true, 0, 32, -1 );

				c.PlayerTalk( c.MINOTAUR, "\\3..." );
				c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.TIRED );
				c.Wait( 1f );
				c.PlayerAct( c.MINOTAUR, Constants.ACT_ANIM.LIEDOWN );
				c.Wait( 1f );
			}

			// Shared tail for every cast: fade out with music, swap the background group, place
			// three hooded_people images by screen proportion, fade back in on the night music,
			// then start the closing camera move.
			c.MusicalEvent( "fadeout_start" );
			c.FadeOutSlow();
			// The toggle runs while the screen is faded out. Given the hidden state from
			// Initialize, this makes group 1 visible.
			c.Do( delegate()
			{
				GameField.Inst.Background.GroupControls[1].Visible = !GameField.Inst.Background.GroupControls[1].Visible;
			} );
			c.EffectCreateSingleImageByScreenProportion( "hooded_people", 0.25f, 0f, 0.4f, true );
			c.EffectCreateSingleImageByScreenProportion( "hooded_people", 0.75f, 0f, 0.4f, false );
			c.EffectCreateSingleImageByScreenProportion( "hooded_people", 0.6f, 0f, 0.25f, false );
			c.MusicalEvent( "fadeout_end" );
			c.Wait( 1f );
			c.FadeInSlow();
			c.Wait( 1f );
			c.MusicalEvent( "fadein_night" );
			c.Wait( 2f );
			// Done as a script step so that it happens only after the fade-in and the two-second
			// wait, not when Intro is built.
			c.Do( delegate() { mEndScene = true; } );
			c.MusicalEvent( "final_scroll" );
			c.Wait( 2f );
			
			// The final fade and EndStage come after the closing scroll has run for two seconds.
			c.FadeOutSlow();
			c.MusicalEvent( "end" );
			c.EndStage();
		}
	}
}
