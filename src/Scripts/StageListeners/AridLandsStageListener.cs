/*
 * Runs the arid lands stage in one of two sections, chosen by the constructor argument. Section 1
 * plays a walk-in entry and pans the camera in over four seconds. After a 30-second hold, it
 * shifts the background layers, overlay and shadows as a blend value falls from 1 to 0, and any
 * stage event leads to "arid_lands_2". Other sections run a short entry, and event 0 stages a boss
 * fight. During that fight, Update keeps spawning bikers from a shared budget until the boss dies.
 */
using System;
using System.Linq;

using IxnoNix;
using IxnoNix.Core;
using IxnoNix.Framework;

using DorteRia;

using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts.StageListeners
{
	internal class AridLandsStageListener : StagePlayer.Listener
	{
		/// <summary>
		/// Indices into Background.GroupControls for the layers that Update blends.
		/// </summary>
		private const int GROUP_SUNSET = 1;
		private const int GROUP_NIGHT = 2;

		private const int GROUP_SUNSET_FRONT = 3;
		private const int GROUP_NIGHT_FRONT = 4;

		private const int GROUP_OVERLAY = 5;
		private const int GROUP_SUN = 6;
		
		/// <summary>
		/// Blend value that section 1 starts at 1 and Update lowers toward 0.
		/// </summary>
		private float mNightValue = 0f;
		/// <summary>
		/// Seconds to hold before the blend starts falling. Once it runs out, Update pins it at -1
		/// so the fall continues every frame.
		/// </summary>
		private float mNightWait = 0f;

		/// <summary>
		/// True only between StartBossAssistance and EndBossAssistance; Update spawns bikers only
		/// while it is set.
		/// </summary>
		private bool mBossAssistance = false;
		/// <summary>
		/// Biker budget. Each spawn takes one. NotifyDeadRat gives one back for a biker that still
		/// has life and takes another for one that has none.
		/// </summary>
		private int mBikerIndex = 0;
		private int mBikerCount = 0;
		private float mNewBikerWait = 0f;

		private float mTime = 0f;

		/// <summary>
		/// The constructor defaults this to 1; 1 selects the first section's intro, lighting and
		/// leave event.
		/// </summary>
		private int mSection = 0;

		public override string GetEventName( int aIndex )
		{
			if ( aIndex == 0 )
			{
				return "BOSS";
			}

			return base.GetEventName( aIndex );
		}

		public override void Initialize()
		{
			if ( mSection == 1 )
			{
				Commands.SetColorization( -0.5f, 1f, 1f, 1f );
				mNightWait = 30f;
				mNightValue = 1f;
				StagePlayer.Inst.MinCameraY = -32;
				StagePlayer.Inst.MaxCameraY = 8;
				Intro();
			}
			else
			{
				StagePlayer.Inst.MinCameraY = -32;
				StagePlayer.Inst.MaxCameraY = 0;
				// New entries stay locked until SecondIntro unlocks them after all players are
				// ready.
				StagePlayer.Inst.NewEntriesLock();
	
				GameField.Inst.ShadowScale = -0.125f;
				GameField.Inst.ShadowAlpha = 0.4f;

				SecondIntro();
			}
				// Applies to both sections: the first boss-time biker appears 2 seconds after
				// assistance starts, with a budget of 31.
				mNewBikerWait = 2f;
				mBikerIndex = 31;
		}

		private void SecondIntro()
		{
			Cutscene.Helper c = new Cutscene.Helper();

			// The delegate runs with the player entry. It starts the music, jumps the camera
			// offset to (-200, -32) and eases it back over 2 seconds.
			c.MakePlayersEnterFromSide( true, false, 0f, delegate()
			{
				c.MusicalEvent( "start" );
				c.CameraOffsetDisplace( -200, -32, 0f, true );
				c.CameraOffsetRestore( 2f, Interpolation.EaseOutQuad );
			} );

			c.WaitUntilAllPlayersReady();

			c.NewEntriesUnlock();
			c.PassiveModeDisable();

			c.End();
		}

		private void Intro()
		{
			Cutscene.Helper c = new Cutscene.Helper();

			// Limits are lifted so the players can be placed and walk outside the usual bounds;
			// PlayerActiveLimits restores them once every player is ready.
			c.PlayerIgnoreLimits( c.P1 );
			c.PlayerIgnoreLimits( c.P2 );
			c.PlayerIgnoreLimits( c.P3 );
			c.Wait( 0f );
			// Each player is moved -354 on x and then walks a further -354.
			c.PlayerDisplace( c.P1, -354, 0, 0 );
			c.PlayerDisplace( c.P2, -354, 0, 0 );
			c.PlayerDisplace( c.P3, -354, 0, 0 );
			c.Wait( 0.1f );
			c.PlayerWalkRelative( c.P1, -354, 0, 0, false );
			c.PlayerWalkRelative( c.P2, -354, 0, 0, false );
			c.PlayerWalkRelative( c.P3, -354, 0, 0, false );

			c.MusicalEvent( "start" );

			c.EarnTips
			(
				Constants.TIP.BIKERS,
				Constants.TIP.GRAB_ESCAPES,
				Constants.TIP.INVINCIBLE_MOVES,
				Constants.TIP.AIR_ATTACKS,
				Constants.TIP.LONG_RANGE_SLOW_ENEMIES,
				Constants.TIP.BASIC_ESCAPE_ATTACKS
			);

			c.Wait( 0.2f + 1f );
			c.MusicalEvent( "title_start" );
			c.ShowStageTitle( false );
			
			c.WaitUntilAllPlayersReady();
			c.PlayerActiveLimits( c.P1 );
			c.PlayerActiveLimits( c.P2 );
			c.PlayerActiveLimits( c.P3 );
			c.PassiveModeDisable();
			c.End();
		}

		public AridLandsStageListener( int section = 1 )
		{
			mSection = section;
		}

		public override void Update( float aDelta )
		{
			mTime += aDelta;

			// A countdown spawns one biker each time it drops below zero, then resets to 1, 0.6 or
			// 0.45 seconds depending on difficulty.
			if ( mBossAssistance && mBikerIndex > 0 )
			{
				mNewBikerWait -= aDelta;
				if ( mNewBikerWait < 0f )
				{
					mNewBikerWait = Commands.GetEasyNormalHardValue( 1f, 0.6f, 0.45f );
					InstantiateBiker();
				}
			}

			if ( mSection != 1 )
			{
				return;
			}

			float percent = MathBasics.GetValuePortion( mTime, 0f, 4f );
			percent = Interpolation.EaseInOutQuad( percent );

			
			GameField.Inst.CameraOffsetX = MathBasics.Round( MathBasics.Median( 400f, 0f, percent ) );
			GameField.Inst.CameraOffsetY = MathBasics.Round( MathBasics.Median( -48f, 0f, percent ) );

			// After the 30-second hold, the blend falls by 0.0125 per second, so going from 1 to 0
			// takes 80 seconds.
			mNightWait -= aDelta;
			if ( mNightWait < 0f )
			{
				mNightValue -= aDelta * 0.0125f;
				if ( mNightValue < 0f )
				{
					mNightValue = 0f;
				}

				mNightWait = -1f;
			}

			float night = Interpolation.EaseInOutQuad( mNightValue );

			GameField.Inst.Background.GroupControls[GROUP_NIGHT].Alpha = night;
			GameField.Inst.Background.GroupControls[GROUP_NIGHT_FRONT].Alpha = night;

			GameField.Inst.Background.GroupControls[GROUP_SUNSET_FRONT].Alpha = 1f - night;

			// The sun's Y offset goes from 16 at blend 1 down to 0 at blend 0.
			GameField.Inst.Background.GroupControls[GROUP_SUN].OffsetY = night * 16f;
			

			GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Alpha = MathBasics.Median( 0.6f, 0.85f, night );

			GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Tint = Color.BlendTint( Palette.VERY_DARK_ORANGE, Palette.VERY_DARK_BLUE, night );

			// The shadow values alone get three extra ease-out passes; the layers above use the
			// singly eased value.
			night = Interpolation.EaseOutQuad( night );
			night = Interpolation.EaseOutQuad( night );
			night = Interpolation.EaseOutQuad( night );
			
			float shadowValue = MathBasics.Median( -1.5f, 0.125f, night );

			// Keeps the shadow scale at a magnitude of at least 0.025 without changing its sign:
			// 0.01 becomes 0.025, -0.01 becomes -0.025, and exactly 0 becomes 0.025.
			float bound = 0.025f;
			if ( Math.Abs( shadowValue ) < bound )
			{
				shadowValue = bound * ( shadowValue == 0f ? 1f : Math.Sign( shadowValue ) );
			}
			
			GameField.Inst.ShadowScale = shadowValue;
			GameField.Inst.ShadowAlpha = MathBasics.Median( 0.4f, 0.2f, night );
			GameField.Inst.ShadowDisplacementY = true;
		}

		private void InstantiateBiker()
		{
			string tag = "en";
			string state = "entry:attacking1";
			bool face = false;

			if ( mBikerCount == 0 )
			{
				mBikerCount = 3; // Starts from 3 since the first 3 are the players!;
			}

			// Slot in a cycle of eight. Slots 0 to 2 follow the player with that index, and the
			// rest are new bikers. With the counter starting at 3, counts 3 to 7 are new bikers
			// and counts 8, 9 and 10 follow players 0, 1 and 2.
			int bikerCountPlus1 = ( mBikerCount % 8 );

			GameCharacter player = ( bikerCountPlus1 < 3 ? StagePlayer.Inst.GetPlayerByIndex( bikerCountPlus1 ) : null );
			
			mBikerCount++;
			mBikerIndex--;

			float newPercentZ = 0.5f;
			if ( player != null )
			{
				// Sigo a un jugador
				GameField.CollisionMap.OptimizationCell cell = GameField.Inst.GetCellAt( player.IntX );
				float top = cell.TopLimit;
				float bottom = cell.BottomLimit;

				newPercentZ = MathBasics.GetProportionAt( player.Z, top, bottom );

				// face is true when the followed player's X is greater than the current camera
				// position.
				bool todir = player.X > StagePlayer.Inst.CurrentCameraPos;
				face = todir;
			}
			else
			{
				// Nuevo
				if ( bikerCountPlus1 % 2 == 0 )
				{
					newPercentZ = 0.05f;
					face = true;
				}
				else
				{
					newPercentZ = 0.95f;
					face = false;
				}

				// Only new bikers pick their state by difficulty; followers keep entry:attacking1.
				if ( GameSession.Inst.DifficultyValue > 0.8f )
				{
					state = "entry:attacking2";
				}
				else
				{
					state = "entry:attacking3";
				}
			}
		

			Cutscene.Helper c = new Cutscene.Helper();

			// face true spawns at -0.1 and false at 1.1, just outside the 0 to 1 range on opposite
			// sides.
			c.SpawnEnemyEntry( tag, "RAT_HELPER", state, face, face ? -0.1f : 1.1f, 0f, newPercentZ );
			c.ActorSetFlag( tag, "_persistent_bike", false );
			c.WaitUntilActorDead( tag );
			c.ActorDoSomething( tag, NotifyDeadRat );
			c.End();
		}

		private void NotifyDeadRat( GameCharacter ch )
		{
			if ( Code.ConditionHasLife( ch ) )
			{
				mBikerIndex++;
			}
			else
			{
				mBikerIndex--;
			}
		}

		public override void PerformEvent( int aIndex )
		{
			// In section 1, every event index leads to the leave sequence.
			if ( mSection == 1 )
			{
				DoLeave();
				return;
			}

			switch ( aIndex )
			{
				case 0: BossIntro(); break;
			}
		}

		private void DoLeave()
		{
			Cutscene.Helper c = new Cutscene.Helper();
			c.SetFinalDestination( "arid_lands_2", Commands.TransitionFade, Commands.TransitionFade );
			c.WaitUntilNoEnemies();
			c.WaitBeforeEnterPassiveMode();
			c.MusicalEvent( "leave" );

			c.MakePlayersLeaveScreen( false, false );
			c.Wait( 1f );

			c.FadeOut();
			c.EndStage();
		}

		private void BossIntro()
		{
			Cutscene.Helper c = new Cutscene.Helper();

			// Bounds are locked and the field is cleared of enemies before the boss setup begins.
			c.BoundsLock();
			c.WaitUntilNoEnemies();

			c.WaitBeforeEnterPassiveMode();
			c.MusicalEvent( "pre_boss" );
			c.WaitUntilAllActorsReady();

			c.PlayerWalkToScreenZone( c.P1, 0.6f, 0.5f );
			c.PlayerWalkToScreenZone( c.P2, 0.5f, 0.4f );
			c.PlayerWalkToScreenZone( c.P3, 0.4f, 0.6f );

			c.WaitUntilAllActorsReady();

			c.Wait( 0.5f );

			string TAG = "en";

			// The boss spawns at 1.1, walks -90 to deliver its lines, walks +90 back, and only
			// then faces left to start the fight.
			c.SpawnBoss( TAG, "RAT_BOSS", "stand", false, 1.1f, 0f, 0.5f );
			c.ActorWalkRelative( TAG, -90, 0, 0 );
			c.PlayerFaceRight( c.P1 );
			c.PlayerFaceRight( c.P2 );
			c.PlayerFaceRight( c.P3 );

			c.WaitUntilActorReady( TAG );

			// Picks the plural or singular form of the same line based on player count.
			if ( c.MoreThanOnePlayer )
			{
				c.ActorTalk( TAG, "Ahora verán..." );
			}
			else
			{
				c.ActorTalk( TAG, "Ahora verás..." );
			}

			c.ActorTalk( TAG, "¡Nadie puede con los... \\5MOTO-COMADREJAS!" );
			c.ActorWalkRelative( TAG, 90, 0, 0 );
			c.PlayerTalk( c.P1, "???" );
			
			c.WaitUntilActorReady( TAG );

			c.ActorFaceLeft( TAG );
			c.MusicalEvent( "boss_fight" );

			c.ActorTalk( TAG, "^¡Let's rock!...\\n¡And... FIGHT!" );
			c.ActorRequestState( TAG, "entry:attacking1" );
			c.ActorIncrementLifeByCharacterAmount( TAG, 100 );
			c.ActorSetFlag( TAG, "_keep_corpse", true );
			c.ActorRegisterAsBoss( TAG );

			c.PassiveModeDisable();

			// Biker spawning starts once passive mode ends and stops when the boss dies. The two
			// fast rats spawned next come in addition to it.
			c.Do( StartBossAssistance );

			c.SpawnEnemyEntry( "extra1", "RAT_FAST", "entry:attacking2", false, 1.1f, 0f, 0.1f );
			c.Wait( 0.25f );
			c.SpawnEnemyEntry( "extra2", "RAT_FAST", "entry:attacking2", false, 1.1f, 0f, 0.9f );

			c.WaitUntilActorDead( TAG );

			c.Do( EndBossAssistance );

			c.WinBossBattle( false );

			c.ShowStageClear( false );
			// When Program.EVENT_DEMO is set, no next destination is registered here.
			if ( !Program.EVENT_DEMO )
			{
				c.SetFinalDestination( "arid_lands_cutscene", Commands.TransitionScreenCard, Commands.TransitionPaperQuads );
			}
			c.MusicalEvent( "leave" );
			c.PlayerLeaveScreen( c.P1, true, false );
			c.PlayerLeaveScreen( c.P2, true, false );
			c.PlayerLeaveScreen( c.P3, true, false );

			c.WaitUntilAllPlayersLeaveScreen();
			c.MusicalEvent( "end" );
			
			c.FadeOut();
			c.EndStage();
		}

		private void EndBossAssistance()
		{
			mBossAssistance = false;
		}

		private void StartBossAssistance()
		{
			mBossAssistance = true;
		}
	}
}
