/*
 * Runs four cabaret stage sections from one listener: the constructor fixes a Section, and
 * Initialize, Update, PerformEvent, DrawCustomSample and the warp hooks each switch on it to the
 * matching section method. Each section initializer sets camera limits and background group
 * controls by index, then builds a scripted sequence with Helper whose steps run in the order they
 * are added. The entrance, hall and trap updates animate those same group controls every frame
 * from timers kept in fields. Stage events raised by index either set flags or start new
 * sequences, and some sequence steps call back into private methods that build the next sequence.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using DorteRia;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
	/// <summary>
	/// One instance serves one section for its whole life, since mSection is set only in the
	/// constructor; the shared fields below are each used by some sections and ignored by the
	/// others.
	/// </summary>
	internal class CabaretStageListener : StagePlayer.Listener
	{
		/// <summary>
		/// Chooses which family of Initialize, Update, event, draw and warp methods the overrides
		/// dispatch to.
		/// </summary>
		public enum Section
		{
			ENTRANCE,
			HALL,
			TRAP,
			ROOM
		}
		
		/// <summary>
		/// Fixed at construction; every override switches on it.
		/// </summary>
		private Section mSection;
		/// <summary>
		/// Seconds since Initialize, reset there and increased by Update; the entrance lights and
		/// the room's swinging bait use it as their clock.
		/// </summary>
		private float mTime;
		/// <summary>
		/// Seconds the hall curtain has been open; it only grows once mCurtainOpen is true, so all
		/// curtain and colour fades stay at their start values until then.
		/// </summary>
		private float mCurtainTime;
		/// <summary>
		/// Set by a step in the hall event 0 sequence, one second after that sequence starts.
		/// </summary>
		private bool mCurtainOpen;
		/// <summary>
		/// Cooldown before the trap ovation sound may replay; it counts down every trap frame and
		/// is reset to 3 seconds when the sound plays.
		/// </summary>
		private float mOvationTime;
		/// <summary>
		/// Cage-closing progress from 0 to 1; it drives the trap-visible and trap-invisible
		/// crossfade and the cage offset.
		/// </summary>
		private float mTrapValue;
		/// <summary>
		/// True from the moment the bait finishes leaving until the cage reaches mTrapValue 1, so
		/// the closing effects and the boss sequence start only once.
		/// </summary>
		private bool mMustCloseCage;
		/// <summary>
		/// Plays the bait figure that the trap and room sections draw by hand in their custom
		/// sample callbacks.
		/// </summary>
		private CharAnimator mBaitAnimator;
		private ImageLibrary mBaitImgLib;
		/// <summary>
		/// Bait exit progress from 0 to 1; once it reaches 1 the trap stops drawing the hand-drawn
		/// bait.
		/// </summary>
		private float mBaitValue;
		/// <summary>
		/// Set by trap event 0; while true, mBaitValue rises each frame.
		/// </summary>
		private bool mBaitLeave;
		/// <summary>
		/// Mirrors into the visibility of background group 6 every trap frame; it is set only by
		/// the floor-drop step after the boss dies.
		/// </summary>
		private bool mFloorTrap;
		
		public CabaretStageListener( Section aSection )
		{
			mSection = aSection;
		}
		
		/// <summary>
		/// Only mTime is reset here; trap-only fields are reset inside InitializeTrap, and
		/// mLowVolumeRequest keeps its field initializer value.
		/// </summary>
		override public void Initialize()
		{
			mTime = 0;
			switch( mSection )
			{
				case Section.ENTRANCE:
					InitializeEntrance();
					break;
				case Section.HALL:
					InitializeHall();
					break;
				case Section.ROOM:
					InitializeRoom();
					break;
				case Section.TRAP:
					InitializeTrap();
					break;
			}
		}
		
		/// <summary>
		/// mTime is advanced before the section update, so section code sees the time including
		/// this frame's delta.
		/// </summary>
		override public void Update( float aDelta )
		{
			mTime += aDelta;
			switch( mSection )
			{
				case Section.ENTRANCE:
					UpdateEntrance( aDelta );
					break;
				case Section.HALL:
					UpdateHall( aDelta );
					break;
				case Section.TRAP:
					UpdateTrap( aDelta );
					break;
				case Section.ROOM:
					UpdateRoom( aDelta );
					break;
			}
		}
		
		/// <summary>
		/// No ROOM case, so stage events raised in the room section do nothing here.
		/// </summary>
		override public void PerformEvent( int aIndex )
		{
			switch( mSection )
			{
				case Section.ENTRANCE:
					PerformEntranceEvent( aIndex );
					break;
				case Section.HALL:
					PerformHallEvent( aIndex );
					break;
				case Section.TRAP:
					PerformTrapEvent( aIndex );
					break;
			}
		}
		
		override public void DrawCustomSample( Painter g, int id, Vector2D pos, Color c, float a, CollageBackground.ObjectInstance aInstance )
		{
			// The base drawing runs first, so the trap and room figures are painted after it.
			base.DrawCustomSample( g, id, pos, c, a, aInstance );
			switch( mSection )
			{
				case Section.TRAP:
					DrawTrapCustomSample( g, id, pos, c, a );
					break;
				case Section.ROOM:
					DrawRoomCustomSample( g,  id,  pos,  c, a );
					break;
			}
		}
		
		/// <summary>
		/// Only the hall supplies its own warp name; every other section defers to the base
		/// listener.
		/// </summary>
		override public string GetWarpName( int aIndex )
		{
			switch( mSection )
			{
				case Section.ROOM:
				case Section.ENTRANCE:
				case Section.TRAP:
					return base.GetWarpName( aIndex );
				default: return GetHallWarpName( aIndex );
			}
		}

		/// <summary>
		/// Only the hall runs its own warp handling; in every section base.PerformWarp still runs
		/// afterwards.
		/// </summary>
		override public void PerformWarp( int aIndex, GameCharacter p )
		{
			switch( mSection )
			{
				case Section.ROOM:
				case Section.ENTRANCE:
					break;
				case Section.TRAP:
					break;
				default: PerformHallWarp( aIndex, p );
					break;
			}
			base.PerformWarp( aIndex, p );
		}

		/// <summary>
		/// Starts true and is cleared for good in UpdateRoom the first time passive mode is off;
		/// nothing sets it back.
		/// </summary>
		private bool mLowVolumeRequest = true;
		
		/// <summary>
		/// The border cut is placed at custom spot 0 with direction 1, while the hall and room use
		/// -1 at the same spot.
		/// </summary>
		private void InitializeEntrance()
		{
			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 48;
			StagePlayer.Inst.CameraVerticalAligmentOffset = 24;
			StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(0);
			GameField.Inst.SetBorderCut( spot.X, spot.Z, 1 );
			var cs = new Helper();
			cs.CameraOffsetDisplace( 240, -64, 0, false, Interpolation.EaseInOutQuad );
			const string ID1 = "en1";
			const string ID2 = "en2";
			// The guards are bound to IDs by type and index 0 and 1 so later steps can address
			// each dog separately; _keep_corpse is set on both.
			cs.WaitUntilAssignEnemyByType( ID1, "doberman", 0 );
			cs.WaitUntilAssignEnemyByType( ID2, "doberman", 1 );
			cs.ConsoleWriteLine( "REACH" );
			cs.ActorAct( ID1, Constants.ACT_ANIM.WAITING );
			cs.ActorAct( ID2, Constants.ACT_ANIM.WAITING );
			cs.ActorSetFlag( ID1, "_keep_corpse", true );
			cs.ActorSetFlag( ID2, "_keep_corpse", true );
			cs.MusicalEvent( "start" );
			cs.Wait( 1 );
			// Pans the camera while the players walk 272 units in, then restores the offset and
			// waits until all players are ready before any dialogue.
			cs.CameraOffsetDisplace( 0, 88, 4, true, Interpolation.EaseInOutQuad );
			int xCam = 272;
			cs.PlayerWalkRelative( cs.P1, xCam, 0, 0, false );
			cs.PlayerWalkRelative( cs.P2, xCam, 0, 0, false );
			cs.PlayerWalkRelative( cs.P3, xCam, 0, 0, false );
			cs.CameraOffsetRestore( 2, Interpolation.EaseInOutQuad, true );
			cs.WaitUntilAllPlayersReady();
			// Three dialogue branches: several players, master alone, and any other single player;
			// every branch falls through to the stage title and passive mode being turned off.
			if ( cs.MoreThanOnePlayer )
			{
				cs.ActorRequestCameraFocus( ID2, true );
				cs.ActorTalk( ID2, "¡Eh ustedes!", true, true );
				cs.ActorRequestCameraFocus( ID1, true );
				cs.ActorTalk( ID1, "¿Tienen invitación?", true, true );
				cs.PlayerRequestCameraFocus( cs.GetFirstAvailable( cs.MINOTAUR, cs.GAL, cs.P1 ), true );
				cs.PlayerTalk( cs.GetFirstAvailable( cs.MINOTAUR, cs.GAL, cs.P1 ), "Déjanos pasar, no quieremos problemas.", true, true );
				cs.CameraFocusCancel();
				cs.ActorRequestState( ID2, "stand" );
				cs.ActorTalk( ID2, "Parece que tendremos que darles una lección.", true, true );
				cs.ActorRequestState( ID1, "stand" );
			}
			else
			{
				cs.ActorRequestCameraFocus( ID2, true );
				cs.ActorTalk( ID2, "¡Eh tú!", true, true );
				cs.ActorRequestCameraFocus( ID1, true );
				cs.ActorTalk( ID1, "¿Tienes invitación?", true, true );
				cs.PlayerRequestCameraFocus( cs.P1, true );
				// In the master-only branch the guards are held in NPC_DO_NOTHING and control
				// returns to the player until either guard meets the cabaret guard condition,
				// after which both are woken before speaking again.
				if ( cs.IsMasterOnly )
				{
					cs.PlayerTalk( cs.MASTER, "Claro que sí, deja que te la muestre.", true, true );
					cs.CameraFocusCancel();
					cs.ActorRequestStateLiteral( ID2, "NPC_DO_NOTHING" );
					cs.ActorRequestStateLiteral( ID1, "NPC_DO_NOTHING" );
					cs.PassiveModeDisable();
					cs.ActorTalk( ID2, "¿Dónde está?", true, true );
					cs.WaitUntilAnyActorCondition( delegate( GameCharacter c ) { return Code.Specifics.CabaretGuardAltCondition( c ); }, ID2, ID1 );
					cs.ActorDoSomething( ID2, delegate( GameCharacter c ) { Code.Utils.WakeFromDoNothingState( c ); } );
					cs.ActorDoSomething( ID1, delegate( GameCharacter c ) { Code.Utils.WakeFromDoNothingState( c ); } );
					cs.ActorTalk( ID2, "^!?", true, true );
				}
				else
				{
					cs.PlayerTalk( cs.GetFirstAvailable( cs.MINOTAUR, cs.GAL, cs.P1 ), "Déjame pasar, no quiero problemas.", true, true );
					cs.CameraFocusCancel();
					cs.ActorRequestState( ID2, "stand" );
					cs.ActorTalk( ID2, "Parece que tendremos que darte una lección.", true, true );
					cs.ActorRequestState( ID1, "stand" );
				}
			}
			cs.ShowStageTitle( false );
			cs.PassiveModeDisable();
			cs.End();
		}
		
		/// <summary>
		/// Pulses five background groups with sine waves off the fractional part of mTime: groups 3
		/// and 4 at 1 cycle per second between 0.5 and 1, groups 1 and 2 at 4 cycles per second
		/// between 0 and 1, group 5 at 15 cycles per second between 0.5 and 1.
		/// </summary>
		private void UpdateEntrance( float aDelta )
		{
			float test =  mTime%1;
			GameField.Inst.Background.GroupControls[3].Alpha = ( 0.75f + MathBasics.Sin( test * Constants.TWO_PI ) * 0.25f );
			// Adding half a cycle puts group 4 in opposite phase to group 3; at mTime 0.25, group
			// 3 gets sin(π/2) for alpha 1.0 and group 4 gets sin(3π/2) for alpha 0.5.
			test +=  0.5f;
			GameField.Inst.Background.GroupControls[4].Alpha = ( 0.75f + MathBasics.Sin( test * Constants.TWO_PI ) * 0.25f );
			test =  mTime%1;
			test *=  4;
			GameField.Inst.Background.GroupControls[1].Alpha = ( 0.5f + MathBasics.Sin( test * Constants.TWO_PI ) * 0.5f );
			// The half-cycle shift is added after multiplying by 4, so group 2 also runs exactly
			// opposite group 1 within each 4 Hz cycle.
			test +=  0.5f;
			GameField.Inst.Background.GroupControls[2].Alpha = ( 0.5f + MathBasics.Sin( test * Constants.TWO_PI ) * 0.5f );
			test =  mTime%1;
			test *=  15;
			GameField.Inst.Background.GroupControls[5].Alpha = ( 0.75f + MathBasics.Sin( test * Constants.TWO_PI ) * 0.25f );
		}

		private void PerformEntranceEvent( int aIndex )
		{
			if ( aIndex == 0 ) DoEnterToCabaret();
		}
		
		/// <summary>
		/// Sets the next stage before waiting for enemies to clear, then walks the players to
		/// custom spot 1 at staggered offsets (0,0), (-48,-16) and (-96,16) so they do not overlap
		/// before leaving.
		/// </summary>
		private void DoEnterToCabaret()
		{
			var cs = new Helper();
			cs.SetFinalDestination( "cabaret_hall" );
			cs.WaitUntilNoEnemies();
			cs.WaitBeforeEnterPassiveMode();
			cs.WaitUntilAllPlayersReady();
			if ( cs.MoreThanOnePlayer )
				cs.PlayerTalk( cs.GetFirstAvailable( cs.GAL, cs.MASTER, null ), "Espero que eso haya servido como \"invitación\".", true, true );
			else
				cs.PlayerTalk( cs.GetFirstAvailable( cs.MASTER, cs.GAL ), "¿Eso cuenta como \"invitación\"?", true, true );
			cs.PlayerWalkToCustomSpot( cs.P1, 1, 0, 0, 1, false );
			cs.PlayerWalkToCustomSpot( cs.P2, 1, -48, -16, 1, false );
			cs.PlayerWalkToCustomSpot( cs.P3, 1, -96, 16, 1, false );
			cs.WaitUntilAllPlayersReady();
			cs.Wait( 1 );
			cs.MusicalEvent( "leave" );
			// Make players leave
			cs.MakePlayersLeaveScreen( false, false );
			// Move cam to end
			cs.CameraOffsetDisplace( 0, -72, 3, true, Interpolation.EaseInOutQuad );
			// Then leave the stage
			cs.Wait( 1 );
			cs.EndStage();
		}
		
		/// <summary>
		/// Names group controls 1 to 10 by index; UpdateHall writes to the same indexes, so
		/// reordering the background groups breaks both.
		/// </summary>
		private void InitializeHall()
		{
			Commands.SetColorization( -0.5f, 1, 1, 1 );
			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;
			StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(0);
			GameField.Inst.SetBorderCut( spot.X, spot.Z, -1 );
			// Routes ground effects through OnFieldEffect so body impacts also swing the hanging
			// lamps.
			GameField.Inst.ExtraEffectProvider = OnFieldEffect;
			GameField.Inst.Background.GroupControls[1].Name = "CURTAIN";
			GameField.Inst.Background.GroupControls[2].Name = "NOT_SHOW_ALPHA";
			GameField.Inst.Background.GroupControls[3].Name = "SHOW_ALPHA";
			GameField.Inst.Background.GroupControls[4].Name = "NOT_SHOW_COLOR";
			GameField.Inst.Background.GroupControls[5].Name = "SHOW_COLOR";
			GameField.Inst.Background.GroupControls[6].Name = "PRE_SHOW_COVER";
			GameField.Inst.Background.GroupControls[7].Name = "SHOW_LIGHTS_1";
			GameField.Inst.Background.GroupControls[8].Name = "SHOW_LIGHTS_2";
			GameField.Inst.Background.GroupControls[9].Name = "SHOW_COLORIZATION";
			GameField.Inst.Background.GroupControls[10].Name = "SHOW_LIGHTS_COLORIZATION";
			var cs = new Helper();
			cs.MusicalEvent( "start" );
			// The camera starts 240 to the side and returns over 3 seconds while players walk in;
			// the action music event is queued after passive mode ends.
			cs.CameraOffsetDisplace( 240, -32, 0, true );
			cs.CameraOffsetRestore( 3 );
			cs.MakePlayersEnterFromSide( false, false );
			cs.PassiveModeDisable();
			cs.MusicalEvent( "action_start" );
			cs.End();
		}

		/// <summary>
		/// All values are functions of mCurtainTime, which stays at 0 until the curtain opens, so
		/// before that every fade sits at its closed-curtain value.
		/// </summary>
		private void UpdateHall( float aDelta )
		{
			if ( mCurtainOpen ) mCurtainTime += aDelta;
			// The curtain group's vertical offset is taken from the 4 to 8 second portion of
			// curtain time and rounded to whole pixels.
			GameField.Inst.Background.GroupControls[1].OffsetY = MathBasics.Round( MathBasics.Median( MathBasics.GetValuePortion( mCurtainTime, 4, 8 ), 0, 96 ) );
			// Colour crossfade over curtain time 4 to 4.25 seconds: groups 2 and 3 swap alpha and
			// groups 4 and 5 swap gray tint, so one of each pair fades out as the other fades in.
			float colorsAppear = MathBasics.GetValuePortion( mCurtainTime, 4, 4.25f );
			GameField.Inst.Background.GroupControls[2].Alpha = ( 1 - colorsAppear );
			GameField.Inst.Background.GroupControls[3].Alpha = colorsAppear;
			GameField.Inst.Background.GroupControls[4].Tint = Palette.CreateGray( 1 - colorsAppear );
			GameField.Inst.Background.GroupControls[5].Tint = Palette.CreateGray( colorsAppear );
			// The cover fades in over the first second and is multiplied by a portion whose bounds
			// run from 5 back to 4, so the product depends on both windows of curtain time.
			GameField.Inst.Background.GroupControls[6].Alpha = MathBasics.GetValuePortion( mCurtainTime, 0, 1 ) * MathBasics.GetValuePortion( mCurtainTime, 5, 4 );
			GameField.Inst.Background.GroupControls[7].Alpha = colorsAppear;
			GameField.Inst.Background.GroupControls[8].Alpha = colorsAppear;
			// lights...
			float valueLights = ( StagePlayer.Inst.StateTime % 1f );
			// Rises over the first 0.1 of each cycle and is multiplied by a portion with bounds
			// 0.6 and 0.5; groups 7 and 8 receive complementary alphas from it.
			float lightsOne = MathBasics.GetValuePortion( valueLights, 0, 0.1f ) * MathBasics.GetValuePortion( valueLights, 0.6f, 0.5f );
			GameField.Inst.Background.GroupControls[7].Alpha = lightsOne * colorsAppear;
			GameField.Inst.Background.GroupControls[8].Alpha = ( 1 - lightsOne ) * colorsAppear;
			// Group 9 blends from white toward the blue-to-orange light colour as colorsAppear
			// grows, while group 10 receives that light colour directly and fades in with
			// colorsAppear instead.
			Color c = Color.BlendTint( Palette.WHITE, Color.BlendTint( Palette.Nes.BLUE_LV2,Palette.Nes.ORANGE_LV3, lightsOne ), colorsAppear );
			GameField.Inst.Background.GroupControls[9].Tint = c;
			c = Color.BlendTint( Palette.Nes.BLUE_LV2,Palette.Nes.ORANGE_LV3, lightsOne );
			GameField.Inst.Background.GroupControls[10].Tint = c;
			GameField.Inst.Background.GroupControls[10].Alpha = colorsAppear;
		}
		
		private void UpdateTestHall( float aDelta )
		{
			var gpc = GameField.Inst.Background.GroupControls[1];
			gpc.OffsetX = GameField.Inst.Camera.X - GameField.Inst.Camera.X % 64;
			gpc.SlopeH = -( GameField.Inst.Camera.X % 64 ) * 2;
		}

		/// <summary>
		/// Event 0 opens the curtain and event 1 sends the players on to the next room; any other
		/// index is ignored.
		/// </summary>
		private void PerformHallEvent( int aIndex )
		{
			if ( aIndex == 0 )
			{
				var cs = new Helper();
				// Baja la cortina
				cs.NewEntriesLock();
				cs.MusicalEvent( "curtain_open_before" );
				cs.Wait( 1 );
				// Setting the flag inside a Do step delays it until the sequence reaches this
				// point, one second after the lock, instead of setting it when the sequence is
				// built.
				cs.Do( delegate() {	mCurtainOpen = true; } );
				cs.Wait( 2.4f );
				cs.MusicalEvent( "curtain_open" );
				cs.Wait( 0.6f );
				cs.NewEntriesUnlock();
				cs.End();
			}
			if ( aIndex == 1 )
			{
				var cs = new Helper();
				cs.WaitUntilNoEnemies();
				// Move towards next room...
				cs.SetFinalDestination( "cabaret_room" );
				cs.WaitBeforeEnterPassiveMode();
				cs.WaitUntilAllActorsReady();
				// P1 ends at spot 1 facing -1 while P2 and P3 are staggered beside it facing 1;
				// the stage ends only after all players have left the screen.
				cs.PlayerWalkToCustomSpot( cs.P1, 1, 0, 0, -1, false );
				cs.PlayerWalkToCustomSpot( cs.P2, 1, -48, -32, 1, false );
				cs.PlayerWalkToCustomSpot( cs.P3, 1, -96, 32, 1, false );
				cs.WaitUntilAllActorsReady();
				cs.MusicalEvent( "leave" );
				cs.Wait( 1 );
				cs.MakePlayersLeaveScreen( false, false );
				cs.WaitUntilAllPlayersLeaveScreen();
				cs.EndStage();
			}
		}
		
		/// <summary>
		/// Body slams, falls and wall hits also restart the lamp animations; every effect type,
		/// including these, still gets the default floor effect, and its result is returned
		/// unchanged.
		/// </summary>
		private bool OnFieldEffect( GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction )
		{
			if ( effectType == GameField.GROUND_EFFECT_TYPE.BODY_SLAM
			    || effectType == GameField.GROUND_EFFECT_TYPE.BODY_FALL
			    || effectType == GameField.GROUND_EFFECT_TYPE.BODY_WALL )
			    MoveLamps();
			return Commands.MakeFloorEffectOnDefault( effectType, who, x, y, z, direction );
		}
		
		private void MoveLamps()
		{
			Commands.ReanimateBackgroundSamples( true, "anim_top_lamp", "anim_top_lamp_light" );
		}

		/// <summary>
		/// Returns "^" for every warp index in the hall.
		/// </summary>
		private string GetHallWarpName( int aIndex )
		{
			return "^";
		}
		
		/// <summary>
		/// Every hall warp, whatever its index, sends the character through warp 0 to the trap
		/// stage.
		/// </summary>
		private void PerformHallWarp( int aIndex, GameCharacter p )
		{
			Code.Utils.EnterWarp( p, 0, false, "cabaret_trap" );
		}

		/// <summary>
		/// Resets all trap state, because these fields are shared by every section and only here
		/// are they given trap start values.
		/// </summary>
		private void InitializeTrap()
		{
			mOvationTime = 0;
			mTrapValue = 0;
			mBaitValue = 0;
			mBaitLeave = false;
			mBaitAnimator = new CharAnimator();
			mBaitImgLib = ImageLibraryCollections.Inst.Get( "slavegirl_c2" );
			mBaitAnimator.SetAnimAndPlay( AnimLibraryCollections.Inst.Get( "slavegirl" ).GetAnim( "bait" ) );
			StagePlayer.Inst.MinCameraY = -32;
			StagePlayer.Inst.MaxCameraY = 32;
			StagePlayer.Inst.CameraVerticalAligmentOffset = -16;
			// Group 1 starts hidden and group 2 shown, matching mTrapValue 0; UpdateTrap
			// overwrites both alphas every frame from mTrapValue.
			GameField.Inst.Background.GroupControls[1].Name = "VISIBLE_ON_TRAP";
			GameField.Inst.Background.GroupControls[1].Alpha = 0;
			GameField.Inst.Background.GroupControls[2].Name = "INVISIBLE_ON_TRAP";
			GameField.Inst.Background.GroupControls[2].Alpha = 1;
			GameField.Inst.Background.GroupControls[3].Name = "CAGE";
			GameField.Inst.Background.GroupControls[3].Alpha = 0.5f;
			GameField.Inst.Background.GroupControls[4].Name = "BROKEN_WALL";
			GameField.Inst.Background.GroupControls[4].Visible = false;
			GameField.Inst.Background.GroupControls[5].Name = "BAIT";
			// Group 6 starts hidden, and UpdateTrap keeps it tied to mFloorTrap from then on.
			GameField.Inst.Background.GroupControls[6].Visible = false;
			GameField.Inst.Background.GroupControls[6].Name = "FLOOR_TRAP";
			GameField.Inst.UseCameraLimitsAsBounds = true;
			// The spectator animations stay stopped until the cage closes, when UpdateTrap
			// restarts them.
			Commands.StopBackgroundSamples( "anim_spectators_back", "anim_spectators_eyes" );
			var cs = new Helper();
			cs.MusicalEvent( "start" );
			cs.CameraOffsetDisplace( 200, -32, 0, false );
			// A hidden, fixed actor of type "man" is spawned here; MakeViewersTalk later assigns a
			// neutral of that type to speak the crowd lines.
			cs.SpawnActorNonParticipative( "unused", "man", "stand", true, 0.5f, 0, 0 );
			cs.ActorSetVisible( "unused", false );
			cs.ActorRequestStateLiteral( "unused", "NPC_FIXED" );
			cs.CameraOffsetRestore( 4, Interpolation.EaseOutQuad, false );
			cs.MakePlayersEnterFromSide( false, false );
			cs.PassiveModeDisable();
			cs.End();
		}
		
		/// <summary>
		/// Each frame moves the chain along: bait leaving, then cage closing, which runs its
		/// effects and builds the boss sequence exactly once, then writes the visuals and checks
		/// for the ovation.
		/// </summary>
		private void UpdateTrap( float aDelta )
		{
			GameField.Inst.Background.GroupControls[6].Visible = mFloorTrap;
			mBaitAnimator.Update( aDelta );
			if ( mBaitLeave )
			{
				// At 1.5 per second the bait takes about 0.67 seconds to go from 0 to 1; clamping
				// at 1 stops the rise and hands over to the cage close.
				mBaitValue += aDelta * 1.5f;
				if ( mBaitValue > 1 ) { mBaitValue = 1.0f; mBaitLeave = false; mMustCloseCage = true; }
			}
			if ( mMustCloseCage )
			{
				// The cage takes about one second to close; the block below runs only on the frame
				// mTrapValue passes 1, since mMustCloseCage is cleared inside it.
				mTrapValue += aDelta;
				if ( mTrapValue > 1 )
				{
					mTrapValue = 1;
					Code.Effects.ShakeScreenMaxPower();
					Commands.PlaySound( Assets.SND_FINAL_KICK_3, 1, 1 );
					Commands.PlaySound( Assets.SND_PUNCH_3, 1, 1 );
					Commands.PlaySound( Assets.SND_OVATION, 1, 1f );
					Commands.ReanimateBackgroundSamples( true, "anim_spectators_back", "anim_spectators_eyes" );
					mMustCloseCage = false;
					Commands.PerformMusicalEventByCurrentStage( "boss_fight" );
					// A separate 1.5 second wait sequence is built before the boss sequence.
					var cs = new Helper();
					cs.Wait( 1.5f );
					cs.End();
					cs = new Helper();
					// New entries stay locked from the boss's entry until the boss has passed the
					// 0.65 energy threshold.
					cs.NewEntriesLock();
					const string ID = "boss";
					cs.SpawnEnemyEntry( ID, "CHEETA_NORMAL", "entry:fall", false, 3 );
					cs.ActorIncrementLifeByCharacterAmount( ID, 100 );
					cs.ActorRequestStateLiteral( ID, "CHEETA_CATCH_INTRO" );
					cs.ActorRegisterAsBoss( ID );
					// Boss just slashed the bait!.
					MakeViewersTalk( cs, "^\\0¿¡Qué!?#\\0¿¡Mató a la carnada!?", 0.25f, 0.5f, 1.5f );
					// Each WaitUntilActorLoseEnergy gate, 0.9 down to 0.1, triggers the next crowd
					// line; the wording changes with the number of players and whether the gal
					// plays alone.
					cs.WaitUntilActorLoseEnergy( ID, 0.9f );
					// And now, a bit of violence!.
					if ( cs.MoreThanOnePlayer )
						MakeViewersTalk( cs, "^\\0¡Vamos!#\\0¡Destrózalos Attary!", 0.5f, 0.5f );
					else if ( cs.IsGalOnly )
						MakeViewersTalk( cs, "^\\0¡Vamos!#\\0¡Hazla pedazos Attary!", 0.5f, 0.5f );
					else
						MakeViewersTalk( cs, "^\\0¡Vamos!#\\0¡Hazlo pedazos Attary!", 0.5f, 0.5f );
					cs.WaitUntilActorLoseEnergy( ID, 0.65f );
					if ( cs.MoreThanOnePlayer )
						MakeViewersTalk( cs, "^\\0¡Buuuuu!#\\0¡Están haciendo trampa!", 0.5f, 0.25f );
					else
						MakeViewersTalk( cs, "^\\0¡Buuuuu!#\\0¡Está haciendo trampa!", 0.5f, 0.25f );
					cs.NewEntriesUnlock();
					cs.WaitUntilActorLoseEnergy( ID, 0.5f );
					if ( cs.MoreThanOnePlayer )
						MakeViewersTalk( cs, "^\\0¡Peleen límpio!#¡Cobardes!", 0.25f, 0.75f );
					else
						MakeViewersTalk( cs, "^\\0¡Pelea límpio!#¡Cobarde!", 0.25f, 0.75f );
					cs.WaitUntilActorLoseEnergy( ID, 0.25f );
					MakeViewersTalk( cs, "^\\0¡Eres un inútil Attary!", 0.75f, 0.75f );
					cs.WaitUntilActorLoseEnergy( ID, 0.1f );
					MakeViewersTalk( cs, "^\\0¡No te rindas Attary!", 0.15f, 0.5f );
					cs.WaitUntilActorDead( ID );
					cs.WinBossBattle( false );
					MakeViewersTalk( cs, "\\0¡Devuélvanme el dinero!", 0.65f, 0, 0.5f );
					cs.ShowStageClear( false );
					cs.WaitUntilAllPlayersReady();
					// Once the boss is dead and all players are ready, the floor-trap sequence is
					// built by OnTrapBossDeadV2.
					cs.Do( OnTrapBossDeadV2 );
					cs.End();
				}
			}
			GameField.Inst.Background.GroupControls[1].Alpha = mTrapValue;
			GameField.Inst.Background.GroupControls[2].Alpha = 1 - mTrapValue;
			// The cage offset is rounded to whole pixels and depends only on mTrapValue, so it
			// changes only while the cage is closing.
			GameField.Inst.Background.GroupControls[3].OffsetY = MathBasics.Round( MathBasics.Median( 0, -128, MathBasics.GetValuePortion( 1 - mTrapValue, 0, 0.5f ) ) );
			// The bait offset combines an ease-in term with a jump curve of the eased value scaled
			// by 8, so the bait moves with a hop as mBaitValue runs from 0 to 1.
			GameField.Inst.Background.GroupControls[5].OffsetY = MathBasics.Round( MathBasics.Median( 0, -100, Interpolation.EaseInQuad( mBaitValue ) ) + Interpolation.Jump( Interpolation.EaseOutQuad( mBaitValue ) ) * 8 );
			mOvationTime -= aDelta;

			// Only the first three player slots are checked, and only outside passive mode; the
			// first player found in damage_air plays the ovation and starts a 3 second cooldown.
			if ( mOvationTime < 0 && !StagePlayer.Inst.PassiveMode )
			{
				for ( int et = 0; et < 3; et++ )
				{
					GameCharacter p = StagePlayer.Inst.GetPlayerByIndex( et );
					if ( p != null && p.IsStateEquals( "damage_air" ) )
					{
						mOvationTime = 3;
						Commands.PlaySound( Assets.SND_OVATION, 1, 1f );
						break;
					}
				}
			}
		}

		/// <summary>
		/// Sets the next stage before the floor collapse, so EndStage at the close of the sequence
		/// leads to the floor-trap stage.
		/// </summary>
		private void OnTrapBossDeadV2()
		{
			var cs = new Helper();
			cs.SetFinalDestination( "cabaret_floor_trap", Commands.TransitionNone, Commands.TransitionScreenCard );
			cs.WaitUntilAllPlayersReady();
			// Only P1 is walked with the last argument true; P1 then checks the ground while the
			// others stand at staggered offsets.
			cs.PlayerWalkToCustomSpot( cs.P1, 2, 0, 0, 1, true );
			cs.PlayerWalkToCustomSpot( cs.P2, 2, -48, -16, 1, false );
			cs.PlayerWalkToCustomSpot( cs.P3, 2, -96, 16, 1, false );
			cs.WaitUntilPlayerReady( cs.P1 );
			cs.PlayerAct( cs.P1, Constants.ACT_ANIM.CHECKING_GROUND );
			cs.WaitUntilAllPlayersReady();
			cs.Wait( 2 );
			cs.PlayerTalk( cs.GetFirstAvailable( cs.P2, cs.P3 ), "¿Está viva?", true, true );
			cs.PlayerTalk( cs.P1, "Parece que aún respira...", true, true );
			cs.Wait( 2 );
			cs.Do( delegate() {
				 	Code.Effects.ShakeScreenPower();
				 	Commands.PlaySound( Assets.SND_BODY_FALL, 1, 0.5f );
				 	// Move items
				 	foreach ( GameCharacter c in StagePlayer.Inst.Manager.GetGameCharacters() )
				 	{
				 		if ( c == null ) continue;
				 		if ( !c.IsPropertyEquals( "_type", "weapon" ) ) continue;
				 		if ( c.IsLinkedToOther ) continue;
				 		c.SetVelY( -60 );
				 	}
				 } );
			cs.MusicalEvent( "before_floor_trap" );
			cs.PlayerAct( cs.P1, Constants.ACT_ANIM.WAITING );
			cs.PlayerTalk( cs.P1, "?", true, true );
			cs.PlayerFaceLeft( cs.P1 );
			cs.Wait( 0.5f );
			cs.PlayerFaceRight( cs.P1 );
			cs.Wait( 0.5f );
			cs.Do( delegate() {
				 	Code.Effects.ShakeScreenMaxPower();
				 	Commands.PlaySound( Assets.SND_BODY_FALL, 1, 0.6f );
				 	Commands.PlayEchoSound( Assets.SND_BODY_FALL, 4, 0.5f, 0.1f, 1, 0.75f );
				 	// Move items
				 	foreach ( GameCharacter c in StagePlayer.Inst.Manager.GetGameCharacters() )
				 	{
				 		if ( c == null ) continue;
				 		if ( !c.IsPropertyEquals( "_type", "weapon" ) ) continue;
				 		if ( c.IsLinkedToOther ) continue;
				 		c.SetNum( "w_uses", 9999 );
				 		c.SetVelY( -120 );
				 		c.RequestStateWithActions( "normal" );
				 	}
				 } );
			if ( cs.MoreThanOnePlayer )
				cs.PlayerTalk( cs.P1, "¿Qué fue eso?", true, true );
			else
				cs.PlayerTalk( cs.P1, "!?", true, true );
			cs.Do( delegate() {
				 	Commands.PlayEchoSound( Assets.SND_TAKE, 4, 0.5f, 0.1f, 1, 1 );
				 	Commands.PlayEchoSound( Assets.SND_BODY_FALL, 4, 0.5f, 0.1f, 1, 0.75f );
				 	// Setting mFloorTrap makes UpdateTrap show group 6 from the next frame, in the
				 	// same step that drops the floor.
				 	mFloorTrap = true;
				 	GameField.Inst.DownFloor( 9000 );
				 } );
			cs.PlayerRequestState( cs.P1, "damage_air" );
			cs.PlayerRequestState( cs.P2, "damage_air" );
			cs.PlayerRequestState( cs.P3, "damage_air" );
			// The girl is bound by type, sent into damage_air_rebound, then frozen in place by
			// zeroing her vertical speed, pause time and animation speed.
			cs.WaitUntilAssignNeutralByType( "girl", "slavegirl" );
			cs.ActorRequestState( "girl", "damage_air_rebound" );
			cs.Wait( 0 );
			cs.ActorDoSomething( "girl", delegate( GameCharacter c ) {
				 	c.SetVelY( 0 );
				 	c.PauseTime = 0;
				 	c.SetAnimSpeed( 0 );
				 } );
			cs.Wait( 0 );
			cs.Wait( 0 );
			cs.Wait( 0 );
			cs.PlayerDoSomething( cs.P1, delegate( GameCharacter c ) { Code.PlayDeathVoice( c ); } );
			cs.PlayerDoSomething( cs.P2, delegate( GameCharacter c ) { Code.PlayDeathVoice( c ); } );
			cs.PlayerDoSomething( cs.P3, delegate( GameCharacter c ) { Code.PlayDeathVoice( c ); } );
			cs.MusicalEvent( "fadeout" );
			cs.FadeOutSlow();
			cs.EndStage();
		}
		
		/// <summary>
		/// Wraps the crowd line in a Do step that builds a separate sequence when the main sequence
		/// reaches it, so the main sequence does not wait for the speech itself. The separate
		/// sequence waits aWaitTime if positive, waits for current text to end, moves the speaker
		/// to screen zone xValue and speaks with a vertical offset from Median of -32, -16 and
		/// yValue, rounded.
		/// </summary>
		private void MakeViewersTalk( Helper cutscene, string text, float xValue, float yValue, float aWaitTime = 0 )
		{
			cutscene.Do( delegate() {
				 	var extra = new Helper();
				 	if ( aWaitTime > 0 )
				 		extra.Wait( aWaitTime );
				 	extra.WaitUntilAssignNeutralByType( "viewers", "man", 0, true );
				 	extra.WaitUntilTextEnds();
				 	extra.ActorWarpToScreenZone( "viewers", xValue, 0 );
				 	extra.ActorTalk( "viewers", text, true, true, 0, MathBasics.Round( MathBasics.Median( -32, -16, yValue ) ) );
				 	extra.End();
				 } );
		}
		
		// Not used...
		private void OnTrapBossDead()
		{
			var cs = new Helper();
			cs.SetFinalDestination( "beach", Commands.TransitionNone, Commands.TransitionScreenCard );
			cs.WaitUntilAllPlayersReady();
			cs.MusicalEvent( "leave" );
			cs.PlayerWalkToCustomSpot( cs.P1, 1, -16, 0, 1, false );
			cs.PlayerWalkToCustomSpot( cs.P2, 1, -64, -16, 1, false );
			cs.PlayerWalkToCustomSpot( cs.P3, 1, -96, 16, 1, false );
			cs.WaitUntilAllPlayersReady();
			cs.Wait( 1 );
			cs.PlayerBreakDoor( cs.P1, 2 );
			cs.WaitUntilPlayerReady( cs.P1 );
			cs.Wait( 1 );
			cs.MakePlayersLeaveScreen( false, false );
			cs.FadeOutSlow();
			cs.EndStage();
		}
		
		/// <summary>
		/// Event 0 starts the bait leaving, event 1 plays the scream and event 2 breaks the wall;
		/// other indexes do nothing.
		/// </summary>
		private void PerformTrapEvent( int aIndex )
		{
			if ( aIndex == 0 )
				mBaitLeave = true;
			else if ( aIndex == 1 )
				Commands.PlayVoice( Assets.VOICE_WOMAN_SCREAM, 1, 1 );
			else if ( aIndex == 2 )
			{
				// Trigger wall break...
				Code.Effects.MakeWallBreakEffect( StagePlayer.Inst.GetFirstCustomSpot( 1 ), true );
				// The border is cut at spot 0 with value 1 and the broken-wall group shown in the
				// same call, so the visible hole matches the opened passage.
				Code.Utils.CutBorderAtSpot( 0, 1 );
				GameField.Inst.Background.GroupControls[4].Visible = true;
			}
		}
		
		/// <summary>
		/// Stops drawing once mBaitValue reaches 1, so the hand-drawn bait vanishes when its exit
		/// is complete.
		/// </summary>
		private void DrawTrapCustomSample( Painter g, int id, Vector2D pos, Color c, float a )
		{
			if ( mBaitValue >= 1 ) return;
			int bx = MathBasics.Round( pos.X );
			int by = MathBasics.Round( pos.Y );
			bx += 3;
			// The rope is two vertical lines from y 0 down to 24 above the figure, 3 and 4 pixels
			// right of it, in two colours.
			g.DrawVLine( bx+1, 0, by-24, Palette.DARK_ORANGE, a );
			g.DrawVLine( bx, 0, by-24, Palette.LIGHT_GRAY, a );
			bx -= 3;
			// A black copy drawn 4 right and 2 down serves as a shadow under the figure drawn at
			// the sample position.
			mBaitAnimator.CurrentFrame.DrawSingle( g, bx + 4, by + 2, -1, 1, "Character", mBaitImgLib, Palette.BLACK );
			mBaitAnimator.CurrentFrame.DrawSingle( g, bx, by, -1, 1, "Character", mBaitImgLib );
		}
		
		private void InitializeRoom()
		{
			// Group 1 is shown here and hidden again in WinRoomCutscene, during a fade, when the
			// freed actor replaces the drawn figure.
			GameField.Inst.Background.GroupControls[1].Visible = true;
			mBaitAnimator = new CharAnimator();
			mBaitImgLib = ImageLibraryCollections.Inst.Get( "slavegirl_c2" );
			mBaitAnimator.SetAnimAndPlay( AnimLibraryCollections.Inst.Get( "slavegirl" ).GetAnim( "tied" ) );
			Commands.SetColorization( -0.5f, 2, 1.5f, 1f );
			StagePlayer.Inst.MinCameraY = -32;
			StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(0);
			GameField.Inst.SetBorderCut( spot.X, spot.Z, -1 );
			GameField.Inst.ExtraEffectProvider = OnFieldEffect;
			GameField.Inst.UseCameraLimitsAsBounds = true;
			var cs = new Helper();
			cs.MusicalEvent( "start" );
			// Players are hidden until the enter-from-side callback makes them visible, so they do
			// not appear during the opening dialogue.
			cs.PlayerSetVisible( cs.P1, false );
			cs.PlayerSetVisible( cs.P2, false );
			cs.PlayerSetVisible( cs.P3, false );
			cs.CameraOffsetDisplace( 160, -32, 0, true );
			const string ID = "girl";
			// The girl actor is spawned hidden at custom spot 1; until the win cutscene only the
			// hand-drawn bait shows her.
			cs.SpawnActorNonParticipative( ID, "slavegirl", "stand", true, 0.5f, 0, 0.5f, "c2" );
			cs.ActorSetVisible( ID, false );
			cs.ActorWarpToCustomSpot( ID, 1, 0, 0, -1 );
			const string ID1 = "extra1";
			const string ID2 = "extra2";
			const string ID3 = "extra3";
			cs.WaitUntilAssignEnemyByType( ID1, "generaltiger", 0 );
			cs.WaitUntilAssignEnemyByType( ID2, "generaltiger", 1 );
			cs.WaitUntilAssignEnemyByType( ID3, "generaltiger", 2 );
			// All three enemies keep their corpses with unbreakable bodies, and the sequence waits
			// for each to die and lie down before passive mode and OnRoomBeatGenerals.
			cs.ActorFlagEnable( ID1, "_keep_corpse" );
			cs.ActorFlagEnable( ID2, "_keep_corpse" );
			cs.ActorFlagEnable( ID3, "_keep_corpse" );
			cs.ActorFlagEnable( ID1, "_unbreakable_body" );
			cs.ActorFlagEnable( ID2, "_unbreakable_body" );
			cs.ActorFlagEnable( ID3, "_unbreakable_body" );
			// half offset...
			cs.CameraOffsetDisplace( -90, 32, 4 );
			cs.Wait( 1 );
			cs.ActorTalk( ID2, "Parece que no cooperará...#¿Qué hacemos con ella?", true, true );
			cs.ActorTalk( ID1, "¡Ya sé!#¡Usémosla como carnada para la jaula!#¡Será muy divertido!", true, true );
			cs.ActorTalk( ID3, "Si, pero desde que llegó Attary, nadie más quiere participar.", true );
			cs.CameraOffsetRestore( 3 );
			cs.MakePlayersEnterFromSide( false, false, 0, delegate() {
				 	cs.PlayerSetVisible( cs.P1, true );
				 	cs.PlayerSetVisible( cs.P2, true );
				 	cs.PlayerSetVisible( cs.P3, true );
				 } );
			cs.MusicalEvent( "ask_for_help" );
			cs.ActorTalk( "girl", "^\\0¡Ayuda!", -16, -24 );
			cs.MusicalEvent( "player_detected" );
			cs.ActorTalk( ID2, "?", true, true );
			cs.ActorFaceLeft( ID2 );
			cs.Wait( 0.5f );
			cs.ActorTalk( ID2, "^\\0!?", true, true );
			cs.PassiveModeDisable();
			cs.MusicalEvent( "action_start" );
			// Wake...
			cs.ActorRequestState( ID2, "stand" );
			cs.ActorRequestState( ID1, "stand" );
			cs.ActorRequestState( ID3, "stand" );
			cs.WaitUntilActorDead( ID1 );
			cs.WaitUntilActorDead( ID2 );
			cs.WaitUntilActorDead( ID3 );
			cs.MakeEffectSubBossDead();
			cs.MusicalEvent( "defeated_extras" );
			cs.WaitUntilActorDeadLiedown( ID1 );
			cs.WaitUntilActorDeadLiedown( ID2 );
			cs.WaitUntilActorDeadLiedown( ID3 );
			cs.WaitBeforeEnterPassiveMode();
			cs.WaitUntilAllPlayersReady();
			cs.Do( OnRoomBeatGenerals );
			cs.End();
		}

		/// <summary>
		/// Limits are lifted only for the walk to spot 1 and restored once all players are ready,
		/// so players can reach positions outside the normal bounds.
		/// </summary>
		private void OnRoomBeatGenerals()
		{
			var cs = new Helper();
			cs.MusicalEvent( "go_after_girl" );
			cs.PlayerIgnoreLimits( cs.P1 );
			cs.PlayerIgnoreLimits( cs.P2 );
			cs.PlayerIgnoreLimits( cs.P3 );
			cs.PlayerWalkToCustomSpot( cs.P1, 1, -48, 0, 1, true );
			cs.PlayerWalkToCustomSpot( cs.P2, 1, 48, 24, -1, true );
			cs.PlayerWalkToCustomSpot( cs.P3, 1, -96, 48, 1, true );
			cs.WaitUntilAllPlayersReady();
			cs.PlayerActiveLimits( cs.P1 );
			cs.PlayerActiveLimits( cs.P2 );
			cs.PlayerActiveLimits( cs.P3 );
			const string ID = "girl";
			cs.WaitUntilAssignNeutralByType( ID, "slavegirl", 0, true );
			cs.ActorFaceLeft( ID );
			cs.ActorTalk( ID, "¡Cuidado atrás!", -16, -24 );
			cs.PlayerTalk( cs.P1, "?", true );
			cs.Wait( 0.5f );
			cs.PlayerFaceLeft( cs.P1 );
			cs.Wait( 0.25f );
			cs.PlayerFaceLeft( cs.P3 );
			const string ID2 = "boss";
			// The boss appears at a fixed position and only after its lines gets extra life,
			// _keep_corpse, _ai_tough and boss registration before passive mode is turned off.
			cs.SpawnEnemyEntryAtFixedPos( ID2, "CHEETA_NORMAL", "stand", true, 64, 0, 48 );
			cs.CameraOffsetDisplace( -90, 32, 1 );
			cs.ActorWalkRelative( ID2, 64, 0, 0, false );
			cs.ActorTalk( ID2, "¿Alguien puede decirme dónde quedó el papel higien...?", true );
			cs.Wait( 1 );
			cs.MusicalEvent( "player_detected2" );
			cs.ActorTalk( ID2, "^!?", true, true );
			cs.ActorIncrementLifeByCharacterAmount( ID2, 100 );
			cs.ActorSetFlag( ID2, "_keep_corpse", true );
			cs.ActorSetFlag( ID2, "_ai_tough", true );
			cs.ActorRegisterAsBoss( ID2 );
			cs.PassiveModeDisable();
			cs.MusicalEvent( "boss_fight" );
			cs.CameraOffsetRestore( 1 );
			cs.WaitUntilActorDead( ID2 );
			cs.WinBossBattle( false );
			cs.ShowStageClear( false );
			cs.WaitUntilAllPlayersReady();
			cs.MusicalEvent( "girl_talk" );
			cs.Do( WinRoomCutscene );
			cs.End();
		}

		/// <summary>
		/// The story event is activated as soon as this method runs, before any step of the
		/// sequence it builds.
		/// </summary>
		private void WinRoomCutscene()
		{
			GameSession.Inst.ActivateStoryEvent( Constants.STORY_EVENT.SPY_SAVED );
			var cs = new Helper();
			cs.SetFinalDestination( "beach", Commands.TransitionNone, Commands.TransitionScreenCard );
			cs.MusicalEvent( "go_after_girl2" );
			cs.PlayerIgnoreLimits( cs.P1 );
			cs.PlayerIgnoreLimits( cs.P2 );
			cs.PlayerIgnoreLimits( cs.P3 );
			// P1 stands at -64 instead of -48 when the minotaur is the main player, and dir flips
			// the girl's speech to -1 in that case.
			cs.PlayerWalkToCustomSpot( cs.P1, 1, cs.IsMinotaurMainPlayer ? -64 : -48, 0, 1, true );
			cs.PlayerWalkToCustomSpot( cs.P2, 1, 48, 24, -1, true );
			cs.PlayerWalkToCustomSpot( cs.P3, 1, -96, 48, 1, true );
			cs.WaitUntilAllPlayersReady();
			cs.PlayerActiveLimits( cs.P1 );
			cs.PlayerActiveLimits( cs.P2 );
			cs.PlayerActiveLimits( cs.P3 );
			cs.FadeOut();
			// During the fade-out the drawn figure's group is hidden and the girl actor made
			// visible, so the swap happens off screen; three cut sounds follow, their last
			// argument going 1.5, 1, 0.75.
			cs.Do( delegate() { GameField.Inst.Background.GroupControls[1].Visible = false; } );
			const string ID = "girl";
			cs.WaitUntilAssignNeutralByType( ID, "slavegirl", 0, true );
			cs.ActorFaceLeft( ID );
			cs.ActorSetVisible( ID, true );
			cs.Wait( 0.2f );
			cs.SoundPlay( Assets.SND_CUT, 1, 1.5f );
			cs.Wait( 0.25f );
			cs.SoundPlay( Assets.SND_CUT, 1, 1 );
			cs.Wait( 0.25f );
			cs.SoundPlay( Assets.SND_CUT, 1, 0.75f );
			cs.Wait( 1 );
			cs.FadeIn();
			cs.MusicalEvent( "girl_talk" );
			cs.Wait( 1 );
			cs.ActorAct( ID, Constants.ACT_ANIM.THANKS );
			cs.Wait( 1 );
			int dir = cs.IsMinotaurMainPlayer ? -1 : 1;
			if ( cs.MoreThanOnePlayer )
				cs.ActorTalk( ID, "Les debo una.", true, true, 0, 0, dir );
			else
				cs.ActorTalk( ID, "Te debo una.", true, true, 0, 0, dir );
			cs.PlayerTalk( cs.P1, "¿Sabes dónde se encuentra el líder?", true, true );
			cs.ActorTalk( ID, "¿Así que tú también lo estás buscando?", true, true, 0, 0, dir );
			cs.PlayerTalk( cs.P1, "?", true, true );
			cs.ActorTalk( ID, "No te dejes engañar... no soy una de ellas.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Soy una espía infiltrada.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Y he podido recavar algo de información.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Tal parece, que el líder está en una isla situada a unos kilómetros de aquí.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Le llaman \"La isla de la muerte\".", true, true, 0, 0, dir );
			if ( cs.IsGalMainPlayer || cs.IsMasterMainPlayer )
				cs.PlayerTalk( cs.P1, "¿\"Isla de la muerte\"?... ¿Que originales eh?", true, true );
			else
				cs.PlayerTalk( cs.P1, "¿\"Isla de la muerte\"?", true, true );
			cs.ActorTalk( ID, "Si, parece que detrás de todo esto se esconde algo más.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Además, sospechamos que el líder no trabaja solo.", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Estan cazando a todos los rebeldes de formas muy metódicas...", true, true, 0, 0, dir );
			cs.ActorTalk( ID, "Los mutantes no suelen operar así...#Estoy segura que estan siendo orquestados por algo más grande.", true, true, 0, 0, dir );
			cs.PlayerTalk( cs.P1, "Entonces no hay tiempo que perder.", true, true );
			cs.PlayerTalk( cs.P1, "¿Hacia donde irás?", true, true );
			cs.ActorTalk( ID, "Mi misión aún no ha terminado...#Gracias por salvarme de esta, pero debo seguir recabando información.", true, true, 0, 0, dir );
			cs.ActorWalkToPos( ID, 164, 32 );
			cs.Wait( 0.5f );
			cs.PlayerFaceLeft( cs.P1 );
			cs.Wait( 0.5f );
			cs.PlayerFaceLeft( cs.P3 );
			cs.WaitUntilActorReady( ID );
			cs.ActorTalk( ID, "¡Nos volveremos a ver!", true, true );
			cs.ActorAct( ID, Constants.ACT_ANIM.THANKS );
			cs.Wait( 1 );
			cs.ActorLeaveScreen( ID );
			// The extra beat for P3 runs only with three players.
			if ( cs.IsThreePlayers )
			{
				cs.Wait( 1 );
				cs.PlayerFaceRight( cs.P3 );
				cs.Wait( 0.25f );
				cs.PlayerTalk( cs.P3, "?", true );
			}
			cs.MusicalEvent( "fade_out" );
			cs.FadeOutSlow();
			cs.EndStage();
		}

		/// <summary>
		/// While mLowVolumeRequest holds, silence is requested at 0.35 every frame; it is dropped
		/// on the first frame outside passive mode and never requested again.
		/// </summary>
		private void UpdateRoom( float aDelta )
		{
			mBaitAnimator.Update( aDelta );
			if ( mLowVolumeRequest )
				if ( !StagePlayer.Inst.PassiveMode )
					mLowVolumeRequest = false;
			if ( mLowVolumeRequest )
				MusicPlayer.Inst.RequestSilence( 0.35f, false );
		}
		
		private void DrawRoomCustomSample( Painter g, int id, Vector2D pos, Color c, float a )
		{
			// Wrapping mTime at 2π before multiplying by 4 keeps the sine continuous, since the
			// wrap shifts the angle by 8π; the swing repeats every π/2 seconds, and at mTime π/8
			// the deviation is sin(π/2) × 8 = 8 pixels.
			float sinValue = ( mTime%Constants.TWO_PI ) * 4;
			int bx = MathBasics.Round( pos.X );
			int by = MathBasics.Round( pos.Y );
			int deviation = MathBasics.Round( MathBasics.Sin( sinValue ) * 8 );
			bx += 3;
			// The rope runs from 100 to 24 pixels above the sample, its bottom end shifted by the
			// deviation, and the figure is shifted by the same amount so it stays on the rope.
			g.DrawLine( bx, by-100, bx + deviation, by-24, Palette.GRAY, a );
			bx -= 3;
			bx += deviation;
			// The shadow is drawn at half alpha and alpha is put back to 1 before the figure so
			// later drawing is not dimmed.
			g.Alpha = 0.5f;
			mBaitAnimator.CurrentFrame.DrawSingle( g, bx + 4, by + 2, -1, 1, "Character", mBaitImgLib, Palette.BLACK );
			g.Alpha = 1f;
			mBaitAnimator.CurrentFrame.DrawSingle( g, bx, by, -1, 1, "Character", mBaitImgLib );
		}
	}
}
