/*
 * Helpers that compose character states for a beat 'em up fighter. Most of them append to the
 * state currently being built. The pattern is an AddTriggerOnce or AddTriggerInfinite call,
 * followed by the AddCondition and AddAction calls that belong to it, so call order matters.
 * DefineClassicRun and DefineInitialAttackPreparationState open their own state with ComposeState
 * and then chain the other helpers. GetSmartRequestStateAction is the common way every transition
 * is requested.
 */
using DorteRia;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Input;
using static DorteRia.Conditions.Physics;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Physic;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using IxnoNix.Framework.Utils.Gameplay.Actions;

#pragma warning disable 0108

namespace BeatEmUpGame.Scripts
{
    using TState = GameCharacter.StateDef;
    using StateScriptField = IxnoNix.Framework.Utils.Gameplay.StateScriptField<GameCharacter,GameCharacter.StateDef>;

    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        /// <summary>
        /// Builds an action that requests aSpecial only when the special meter check and a CPU
        /// random roll at aCancelProbability both pass; otherwise it does nothing.
        /// </summary>
        IAction<GameCharacter> ACT_AI_TRY_CANCEL_INTO_SPECIAL( ITriggerVariable<float> aCancelProbability, string aSpecial )
        {
            return StateScriptField.ActionIf( StateScriptField.And(
                StateScriptField.CondCode( BeatEmUpGame.Data.Code.IsSpMeterReady ),
                COND_CPU_RANDOM_BOOL( aCancelProbability ) ), RequestState( aSpecial ) );
        }

        /// <summary>
        /// Nested rolls. If the cancel roll fails, nothing happens. If it passes, a second roll
        /// picks between the special and the normal move. If the special wins but the meter is not
        /// ready, the code falls back to aNormalMove only when aCancelAlways is true, because
        /// COND_NEVER blocks it otherwise.
        /// </summary>
        IAction<GameCharacter> ACT_AI_TRY_CANCEL_INTO_MOVE_OR_SPECIAL( ITriggerVariable<float> aCancelProbability, ITriggerVariable<float> aSpecialProbability, string aNormalMove, string aSpecial, bool aCancelAlways )
        {
            return StateScriptField.ActionIf( COND_CPU_RANDOM_BOOL( aCancelProbability ),
                StateScriptField.ActionIfElse( COND_CPU_RANDOM_BOOL( aSpecialProbability ),
                    StateScriptField.ActionIfElse( StateScriptField.CondCode( BeatEmUpGame.Data.Code.IsSpMeterReady ), RequestState( aSpecial ),
                        StateScriptField.ActionIf( ( aCancelAlways ? StateScriptField.Always : COND_NEVER ), RequestState( aNormalMove ) ) ), RequestState( aNormalMove ) ) );
        }

        /// <summary>
        /// Opens an infinite trigger guarded by Always, so the given actions fire on every
        /// evaluation of the state.
        /// </summary>
        void AddConstantActions( params IAction<GameCharacter>[] actions )
        {
            AddTriggerInfinite();
            AddCondition( StateScriptField.Always );
            foreach ( var a in actions )
                AddAction( a );
        }

        /// <summary>
        /// Same as the action overload, but wraps each raw code delegate with ActionCode first.
        /// </summary>
        void AddConstantActions( params ActionCode<GameCharacter>.code[] codes )
        {
            AddTriggerInfinite();
            AddCondition( StateScriptField.Always );
            foreach ( var c in codes )
                AddAction( StateScriptField.ActionCode( c ) );
        }

        /// <summary>
        /// Builds a run state with fixed behaviour: it steers vertically while up or down is held,
        /// pushes forward at a constant speed, branches to attack or jump on button press, and
        /// stops when the direction is released.
        /// </summary>
        void DefineClassicRun( string stateName, string anim, string runStopState, string runAttackState, string runJumpState, IAction<GameCharacter> startAction = null )
        {
            // A null target state falls back to the default state name: "stand", "attack" or
            // "pre_jump".
            if ( runStopState == null )
                runStopState = "stand";
            if ( runAttackState == null )
                runAttackState = "attack";
            if ( runJumpState == null )
                runJumpState = "pre_jump";

            var S = GameCharacter.StateDef.Default;
            S.InitialAnimation = anim;
            ComposeState( stateName, "action", S, PHYSIC_STAND );
            AddPermittedTypes( "sp_attack", "attack" );
            AddStartAction( ACT_CPU_AUTO_FACE_ENEMY );
            AddStartAction( ACT_ENABLE_TEMP_FLAG( "_slide_walls" ) );
            AddStartAction( ACT_NOTIFY_ACTION( "Run" ) );
            // Only human-controlled characters clear "_dont_fall" when the run starts.
            AddStartAction( StateScriptField.ActionIf( IsHumanControlled, ACT_DISABLE_TEMP_FLAG( "_dont_fall" ) ) );
            // A character with a "surf_table" drawable replaces the run animation with "stand" at
            // start.
            AddStartAction( StateScriptField.ActionIf(
                new HasDrawableComponent( "surf_table" ),
                new DorteRia.Actions.Animation.SetAnim( "stand" ) ) );
            AddStartAction( ACT_MAKE_FLOOR_EFFECT( BeatEmUpGame.Data.GameField.GROUND_EFFECT_TYPE.DASH_START ) );
            if ( startAction != null )
                AddStartAction( startAction );

            #region Keep holding direction -> keep moving
            // Vertical speed is 85% of "_pl_wlk_spd", negated for up. For example, a walk speed of
            // 100 gives -85 going up and 85 going down, and a missing variable gives 0.
            AddTriggerInfinite( "up displacement" );
            AddCondition( IsDownDir( PadDir.UP ) );
            AddAction(
                ACT_SET_VEL_Z( VarNum( "_pl_wlk_spd", 0f ).Multiply( Num( 0.85f ) ).Multiply( Num( -1f ) ) ) );

            AddTriggerInfinite( "down displacement" );
            AddCondition( IsDownDir( PadDir.DOWN ) );
            AddAction(
                ACT_SET_VEL_Z( VarNum( "_pl_wlk_spd", 0f ).Multiply( Num( 0.85f ) ) ) );
            #endregion

            // Forward speed is the walk speed times the per-character "@_run_speed_value", which
            // defaults to 2, so a walk speed of 100 gives 200.
            AddTriggerInfinite( "constant set forward vel" );
            AddCondition( StateScriptField.Always );
            AddAction(
                ACT_SET_VEL_X( VarNum( "_pl_wlk_spd", 0f ).Multiply( GlobalNumberByCharacter( "@_run_speed_value", 2f ) ) ) );

            // Runs after the velocity triggers above in the order they were added, and rescales
            // the velocity when the character is underwater.
            AddTriggerInfinite( "apply underwater vel scale" );
            AddCondition( StateScriptField.Always );
            AddAction( StateScriptField.ActionCode( BeatEmUpGame.Data.Code.Utils.ApplyUnderwaterVelScale ) );

            #region Trigger for each attack button -> change state to RunAttack
            // Fires once on an attack press and goes to runAttackState, which may have been
            // defaulted above.
            AddTriggerOnce( "attack" );
            AddCondition( IsPressedButton( "atk" ) );
            AddAction(
                GetSmartRequestStateAction( runAttackState ) );

            AddTriggerOnce( "long_jump" );
            AddCondition( IsPressedButton( "jmp" ) );
            AddAction(
                GetSmartRequestStateAction( runJumpState ) );
            #endregion

            #region If Control is released -> stop running
            // Running stops when back is held, or once the state is older than about 0.2 seconds
            // and forward is no longer held. A CPU that may attack and stands in front of an enemy
            // turns the stop into a run attack instead.
            AddTriggerOnce( "cut run" );
            AddCondition( StateScriptField.Or(
                IsDownBack,
                StateScriptField.And( COND_IS_STATETIME_GREATER_THAN( 0.20000002f ), StateScriptField.Not( IsDownForward ) ) ) );
            AddAction(
                StateScriptField.ActionIfElse( StateScriptField.And( COND_CAN_CPU_ATTACK, COND_CPU_IN_FRONT_OF_ENEMY ),
                    GetSmartRequestStateAction( runAttackState ), GetSmartRequestStateAction( runStopState ) ) );
            #endregion

            #region Step effect
            MakeFloorEffectsOnRectangles( BeatEmUpGame.Data.GameField.GROUND_EFFECT_TYPE.STEP_RUN );
            #endregion
        }

        /// <summary>
        /// Starts an airborne "attack" state. It lifts the character by altitude, for example 32
        /// gives a Y displacement of -32, sets the initial X and Y velocities, and switches to
        /// aNextState on landing.
        /// </summary>
        void DefineInitialAttackPreparationState( string aStateName, string aNextState, int altitude = 32, float initialVelX = 120f, float initialVelY = 0f )
        {
            var S = new TState();
            S.Reset();
            S.InitialAnimation = "jump_forward_end";
            ComposeState( aStateName, "attack", S, PHYSIC_AIR );
            AddStartAction( ACT_DISPLACE( 0, -altitude, 0 ) );
            AddStartAction( ACT_SET_VEL_X( initialVelX ) );
            AddStartAction( ACT_SET_VEL_Y( initialVelY ) );
            ChangeStateWhenLand( aNextState );
        }

        /// <summary>
        /// Once the "_hit" flag is set outside pause time, the character loses
        /// "_inv_against_normals", but only when the last-hits invincibility check passes.
        /// </summary>
        void DisablePlayerInvincibiltyAfterHitConnect()
        {
            AddTriggerOnce();
            AddCondition( COND_IS_TEMP_FLAG_ENABLED( "_hit" ) );
            AddCondition( StateScriptField.Not( new IsInPauseTime() ) );
            AddAction(
                StateScriptField.ActionIf(
                    StateScriptField.CondCode( BeatEmUpGame.Data.Code.IsInvincibleOnLastHits ),
                    ACT_DISABLE_TEMP_FLAG( "_inv_against_normals" ) ) );
        }

        /// <summary>
        /// Requests aState once the state time exceeds a fixed number of seconds.
        /// </summary>
        void ChangeStateByStateTime( string aState, float aTime )
        {
            AddTriggerOnce();
            AddCondition( COND_IS_STATETIME_GREATER_THAN( aTime ) );
            _AddSmartRequestStateAction( aState );
        }

        /// <summary>
        /// Same as the fixed-time overload, but the threshold is read from a trigger variable.
        /// </summary>
        void ChangeStateByStateTime( string aState, ITriggerVariable<float> aTime )
        {
            AddTriggerOnce();
            AddCondition( COND_IS_STATETIME_GREATER_THAN( aTime ) );
            _AddSmartRequestStateAction( aState );
        }

        /// <summary>
        /// Requests aState when the animation ends, running aExtraActions alongside the request.
        /// </summary>
        void ChangeStateWhenAnimEnd( string aState, params IAction<GameCharacter>[] aExtraActions )
        {
            AddTriggerOnce();
            AddCondition( COND_ANIM_END );
            _AddSmartRequestStateAction( aState, aExtraActions );
        }

        /// <summary>
        /// The optional extraCond is added to the same trigger as the landing check, so both must
        /// hold.
        /// </summary>
        void ChangeStateWhenLand( string aState, ICondition<GameCharacter> extraCond = null )
        {
            AddTriggerOnce();
            if ( extraCond != null )
                AddCondition( extraCond );
            AddCondition( COND_FALL_TO_FLOOR );
            _AddSmartRequestStateAction( aState );
        }

        void _AddSmartRequestStateAction( string aState, params IAction<GameCharacter>[] aExtraActions )
        {
            AddAction( GetSmartRequestStateAction( aState, aExtraActions ) );
        }

        /// <summary>
        /// Picks one of four request actions. The choice depends on whether IsLiteralState accepts
        /// aState and whether any extra actions were passed. An empty aExtraActions uses the plain
        /// RequestStateLiteral or RequestState forms.
        /// </summary>
        IAction<GameCharacter> GetSmartRequestStateAction( string aState, params IAction<GameCharacter>[] aExtraActions )
        {
            if ( BeatEmUpGame.Data.Code.Utils.IsLiteralState( aState ) == true )
            {
                if ( aExtraActions.Length > 0 )
                    return RequestStateLiteralWithActions( Str( aState ), aExtraActions );
                else
                    return RequestStateLiteral( aState );
            }
            else
            {
                if ( aExtraActions.Length > 0 )
                    return RequestStateWithActions( Str( aState ), aExtraActions );
                else
                    return RequestState( aState );
            }
        }

        /// <summary>
        /// Adds a start action that creates floor effects of effectType, passing false as the last
        /// argument.
        /// </summary>
        void MakeFloorEffectsOnRectanglesAtStart( BeatEmUpGame.Data.GameField.GROUND_EFFECT_TYPE effectType, int facing = 1 )
        {
            AddStartAction( StateScriptField.ActionCode( o =>
            {
                BeatEmUpGame.Data.Code.Specifics.AutoMakeStepEffects( o, effectType, false );
            } ) );
        }

        /// <summary>
        /// Creates floor effects on every evaluation of the state through an infinite Always
        /// trigger; DefineClassicRun uses it for run steps.
        /// </summary>
        void MakeFloorEffectsOnRectangles( BeatEmUpGame.Data.GameField.GROUND_EFFECT_TYPE effectType, int facing = 1 )
        {
            AddTriggerInfinite();
            AddCondition( StateScriptField.Always );
            AddAction( StateScriptField.ActionCode( o =>
            {
                BeatEmUpGame.Data.Code.Specifics.AutoMakeStepEffects( o, effectType, false );
            } ) );
        }

        /// <summary>
        /// Like the infinite variant, but the trigger fires once and passes true as the last
        /// argument to AutoMakeStepEffects.
        /// </summary>
        void MakeFloorEffectsOnRectanglesOnce( BeatEmUpGame.Data.GameField.GROUND_EFFECT_TYPE effectType, int facing = 1 )
        {
            AddTriggerOnce();
            AddCondition( StateScriptField.Always );
            AddAction( StateScriptField.ActionCode( o =>
            {
                BeatEmUpGame.Data.Code.Specifics.AutoMakeStepEffects( o, effectType, true );
            } ) );
        }

        /// <summary>
        /// Runs the SpecialPerform code once, the first time the "_hit" flag is found enabled.
        /// </summary>
        void DoTriggerSelfDamageBySpecial()
        {
            AddTriggerOnce( "self damage" );
            AddCondition( new IsTempFlagEnabled( "_hit" ) );
            AddAction( StateScriptField.ActionCode( BeatEmUpGame.Data.Code.SpecialPerform ) );
        }
    }
}
