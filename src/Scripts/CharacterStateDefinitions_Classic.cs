/*
 * Builds the three linked states of a classic grab: the hold, a repeatable grab attack, and a
 * final attack that throws the held enemy. Each ComposeState call opens a state, and the Add calls
 * after it fill in that state's start actions, triggers, conditions and actions. The states pass
 * control to each other by requesting literal names made from the upper-cased character name plus
 * a suffix. CPU-controlled characters take the same branches as human players, with the choices
 * made by random conditions when an animation ends.
 */
using System;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using DorteRia;
using BeatEmUpGame.Data;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Input;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;

namespace BeatEmUpGame.Scripts
{
public partial class CharacterStateDefinitions : GameCharacterStateComposer
{
    /// <summary>
    /// The aRelease* values are used only when the held enemy dies during a grab attack. The
    /// aFinalRelease* values are used when the final attack animation ends. A null aJumpState
    /// leaves out the jump triggers, aArmorMode adds the "_armor" temp flag at the start of all
    /// three states, and aEnableWalk adds grab walking to the hold and grab-attack states.
    /// </summary>
    private void DefineClassicGrab(string aCharacter, int aReleaseX, int aReleaseY, float aReleaseVelX, float aReleaseVelY, THROW_RELEASE_ANIM aReleaseAnimType,
                                   int aFinalReleaseX, int aFinalReleaseY, float aFinalReleaseVelX, float aFinalReleaseVelY, THROW_RELEASE_ANIM aFinalReleaseAnimType,
                                   string aGrabName, string aGrabAttackName, string aGrabFinalAttackName, string aJumpState = null, bool aArmorMode = false, bool aEnableWalk = false)
    {
        // One StateDef is shared by all three ComposeState calls, and only InitialAnimation
        // changes after the Reset. Any other field set on it would carry over into every later
        // state.
        GameCharacter.StateDef state = GameCharacter.StateDef.Default;
        // upName forms the state names and lowName forms the global setting keys. For example,
        // "Hero" gives "HERO_GRAB" and "hero_grab_attack_damage".
        string upName = aCharacter.ToUpperInvariant();
        string lowName = aCharacter.ToLowerInvariant();

        // GRAB //

        state.Reset();
        state.InitialAnimation = "grab";
        ComposeState(upName + "_GRAB", "grab", state, PHYSIC_STAND);
        AddStartAction(ACT_STOP_WALK_VEL);
        AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
        if (aArmorMode) AddStartAction(ACT_ENABLE_TEMP_FLAG("_armor"));
        AddStartAction(new CustomActions.ApplyDamageToBindingEnemy(0));
        AddStartAction(ACT_NOTIFY_HIT(aGrabName));
        AddStartAction(new AddPermittedStatesByName("anti_air"));
        // The speech runs only if a binding enemy is actually present.
        AddStartAction(ActionIf(COND_HAS_BINDING_ENEMY,
                                new WithBindingCharacterAction("Enemy", ACT_SPEECH("grabbed", "|", true))));
        
        // With an Always condition, this trigger fires on its first check. That opens cancels into
        // sp_attack and ends the starting invulnerability.
        AddTriggerOnce();
        AddCondition(Always);
        AddAction(ACT_ENABLE_CANCEL_INTO("sp_attack"));
        AddAction(ACT_DISABLE_TEMP_FLAG("_inv_against_normals"));

        // While an enemy is held, every check releases dead enemies and runs the enemy's escape
        // logic.
        AddTriggerInfinite();
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddAction(ActionCode(Code.AutoReleaseDeadEnemies));
        AddAction(ActionCode(Code.EnemyReleaseFromGrabLogic));
        if (aEnableWalk)
        {
            AddTriggerInfinite();
            AddCondition(IsHumanControlled);
            AddAction(ActionCode(Code.ActionHumanGrabWalk));
        }

        // Three things can start the grab attack: an attack press, a CPU coin flip when the
        // animation ends, or the dummy flag. Holding back or forward, or a second CPU coin flip,
        // picks the throw state instead. Because this is a once-trigger, only one of the two
        // states is requested.
        AddTriggerOnce();
        AddCondition(Or(new IsPressedButton("atk"),
                        And(COND_CPU_AI_ACTIVE, COND_ANIM_END, COND_CPU_RANDOM_BOOL_NORMAL),
                        COND_IS_FLAG_ENABLED("_dummy_force_grab_attack")));
        AddAction(ActionIfElse(Or(IsDownDir(PadDir.BACK), IsDownDir(PadDir.FORWARD),
                                  And(COND_CPU_AI_ACTIVE, COND_CPU_RANDOM_BOOL_NORMAL)),
                               RequestStateLiteral(upName + "_GRAB_THROW"),
                               RequestStateLiteral(upName + "_GRAB_ATTACK")));
        
        // A human player always jumps on the jump press. A CPU needs the animation to end, plus
        // one random bool to trigger and another to act.
        if (aJumpState != null)
        {
            AddTriggerInfinite();
            AddCondition(COND_HAS_BINDING_ENEMY);
            AddCondition(Or(IsPressedButton("jmp"),
                            And(COND_CPU_AI_ACTIVE, COND_ANIM_END, COND_CPU_RANDOM_BOOL_NORMAL)));
            AddAction(ActionIfElse(COND_CPU_AI_ACTIVE,
                                   ActionIf(COND_CPU_RANDOM_BOOL_NORMAL,
                                            RequestState(Str(aJumpState))),
                                   RequestState(Str(aJumpState))));
        }

        // Evading needs a double tap and a press of the direction, with neither back nor forward
        // held, so diagonal input does not evade.
        AddTriggerInfinite("Manual Evade Up");
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(COND_IS_UP_DOUBLE_TAP);
        AddCondition(IsPressedDir(PadDir.UP));
        AddCondition(Not(IsDownBack));
        AddCondition(Not(IsDownForward));
        AddAction(RequestState("evade_up"));

        AddTriggerInfinite("Manual Evade Down");
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(COND_IS_DOWN_DOUBLE_TAP);
        AddCondition(IsPressedDir(PadDir.DOWN));
        AddCondition(Not(IsDownBack));
        AddCondition(Not(IsDownForward));
        AddAction(RequestState("evade_down"));

        // If the enemy is lost and "dont_cut" is not set, the character returns to stand.
        AddTriggerOnce("cut grab");
        AddCondition(Not(new IsTempFlagEnabled("dont_cut")));
        AddCondition(Not(COND_HAS_BINDING_ENEMY));
        AddAction(RequestState("stand"));

        // GRAB ATTACK //

        state.InitialAnimation = "grab_attack";
        // This state reuses the "grab" state type, and it is entered from GRAB or from the final
        // attack being refused.
        ComposeState(upName + "_GRAB_ATTACK", "grab", state, PHYSIC_STAND);
        AddPermittedTypes("sp_attack");
        AddStartAction(new AddPermittedStatesByName("anti_air"));
        AddStartAction(ActionCode(Code.ResetGrabTimer));
        if (aArmorMode) AddStartAction(ACT_ENABLE_TEMP_FLAG("_armor"));

        AddTriggerInfinite();
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(Or(COND_IS_TEMP_FLAG_DISABLED("_uncancel"),
                        COND_REGAIN_CONTROL_FLAG,
                        CondCode(Code.ConditionIsGrabWalkAnim)));
        AddAction(ActionCode(Code.AutoReleaseDeadEnemies));
        AddAction(ActionCode(Code.EnemyReleaseFromGrabLogic));

        AddTriggerOnce("cut grab");
        AddCondition(COND_IS_TEMP_FLAG_DISABLED("dont_cut"));
        AddCondition(Not(COND_HAS_BINDING_ENEMY));
        AddAction(RequestState("stand"));

        AddTriggerInfinite();
        AddCondition(COND_PLAY_SOUND_FLAG);
        AddAction(ACT_PLAY_WIND_SOUND(Snd("grab_attack_wind_sound", "SND_WIND_STRONG")));

        AddTriggerOnce("cut grab");
        AddCondition(COND_IS_TEMP_FLAG_DISABLED("dont_cut"));
        AddCondition(Not(COND_HAS_BINDING_ENEMY));
        AddAction(RequestState("stand"));

        // On each hit refresh, damage comes from the global "<lowName>_grab_attack_damage", which
        // defaults to -10. If the enemy is dead after the hit, it is thrown with the aRelease*
        // values, play pauses for 0.2, and the character returns to stand.
        AddTriggerInfinite("hit");
        AddCondition(COND_HIT_REFRESH_FLAG);
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddAction(ACT_SPEECH("grab_attack", ""));
        AddAction(new CustomActions.ApplyDamageToBindingEnemy(GlobalNumber(lowName + "_grab_attack_damage", -10f)));
        AddAction(ACT_NOTIFY_ACTION(aGrabAttackName));
        AddAction(new CustomActions.PlayTaggedSound(Snd("grab_attack", "SND_KICK"), "hit"));
        AddAction(new CustomActions.MakeAnimEffect(GlobalString(lowName + "_grab_attack_effect", "spark_yellow_tiny"), GlobalNumber(lowName + "_grab_attack_effect_x", 25f), GlobalNumber(lowName + "_grab_attack_effect_y", -24f), Num(1), true));
        AddAction(ActionIf(COND_BINDING_ENEMY_IS_DEAD,
                           ACT_THROW_ENEMY(aReleaseX, aReleaseY, aReleaseAnimType, Num(0), true, true, false, Num(aReleaseVelX), Num(aReleaseVelY), Num(0), false),
                           new SetPauseTime(0.2f),
                           RequestState(Str("stand"))));
        AddAction(ACT_ENABLE_TEMP_FLAG("_uncancel"));

        // This trigger needs "2hits" to have been consumed. So the first attack input in this
        // state repeats the grab attack, and a later input leads to the final attack or the throw.
        AddTriggerOnce("last hit");
        AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                        CondCode(Code.ConditionIsGrabWalkAnim)));
        AddCondition(new WasTriggerConsumed("2hits"));
        AddCondition(Or(IsPressedButton("atk"),
                        And(COND_CPU_AI_ACTIVE, COND_ANIM_END),
                        COND_IS_FLAG_ENABLED("_dummy_force_grab_attack")));
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddAction(ACT_DISABLE_TEMP_FLAG("_uncancel"));
        AddAction(ActionIfElse(Or(IsDownDir(PadDir.BACK), IsDownDir(PadDir.FORWARD),
                                  And(COND_CPU_AI_ACTIVE, COND_CPU_RANDOM_BOOL_NORMAL)),
                               RequestStateLiteral(upName + "_GRAB_THROW"),
                               RequestStateLiteral(upName + "_GRAB_FINAL_ATTACK")));

        // This trigger runs only once. Instead of changing state, it replays the "grab_attack"
        // animation, resets the grab timer and clears "_inv_critical". Worked example: entering
        // the state gives hit 1, this trigger gives hit 2, and the next press goes to the final
        // attack.
        AddTrigger("2hits", 1);
        AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                        CondCode(Code.ConditionIsGrabWalkAnim)));
        AddCondition(Or(new IsPressedButton("atk"),
                        And(COND_CPU_AI_ACTIVE, COND_ANIM_END),
                        COND_IS_FLAG_ENABLED("_dummy_force_grab_attack")));
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddAction(ACT_DISABLE_TEMP_FLAG("_uncancel"));
        AddAction(ActionIfElse(Or(IsDownDir(PadDir.BACK), IsDownDir(PadDir.FORWARD),
                                  And(COND_CPU_AI_ACTIVE, COND_CPU_RANDOM_BOOL_NORMAL)),
                               RequestStateLiteral(upName + "_GRAB_THROW"),
                               ActionGroup(new SetAnim("grab_attack"), ActionCode(Code.ResetGrabTimer),
                                           ACT_DISABLE_FLAG("_inv_critical"))));

        // These jump, evade and walk triggers match the hold state's, but each is limited to the
        // window where control is regained or the grab-walk animation is playing.
        if (aJumpState != null)
        {
            AddTriggerInfinite();
            AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                            CondCode(Code.ConditionIsGrabWalkAnim)));
            AddCondition(COND_HAS_BINDING_ENEMY);
            AddCondition(Or(IsPressedButton("jmp"),
                            And(COND_CPU_AI_ACTIVE, COND_ANIM_END, COND_CPU_RANDOM_BOOL_NORMAL)));
            AddAction(ActionIfElse(COND_CPU_AI_ACTIVE,
                                   ActionIf(COND_CPU_RANDOM_BOOL_NORMAL,
                                            RequestState(Str(aJumpState))),
                                   RequestState(Str(aJumpState))));
        }

        AddTriggerInfinite("Manual Evade Up");
        AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                        CondCode(Code.ConditionIsGrabWalkAnim)));
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(COND_IS_UP_DOUBLE_TAP);
        AddCondition(IsPressedDir(PadDir.UP));
        AddCondition(Not(IsDownBack));
        AddCondition(Not(IsDownForward));
        AddAction(RequestState("evade_up"));

        AddTriggerInfinite("Manual Evade Down");
        AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                        CondCode(Code.ConditionIsGrabWalkAnim)));
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(COND_IS_DOWN_DOUBLE_TAP);
        AddCondition(IsPressedDir(PadDir.DOWN));
        AddCondition(Not(IsDownBack));
        AddCondition(Not(IsDownForward));
        AddAction(RequestState("evade_down"));

        if (aEnableWalk)
        {
            AddTriggerInfinite();
            AddCondition(IsHumanControlled);
            AddCondition(Or(COND_REGAIN_CONTROL_FLAG,
                            CondCode(Code.ConditionIsGrabWalkAnim)));
            AddAction(ActionCode(Code.ActionHumanGrabWalk));
        }

        // GRAB FINAL ATTACK //

        state.InitialAnimation = "grab_final_attack";
        ComposeState(upName + "_GRAB_FINAL_ATTACK", "grab", state, PHYSIC_STAND);
        AddStartAction(new AddExtraPermittedTypes("sp_attack"));
        AddStartAction(ACT_SPEECH("grab_final_attack", ""));
        // Holding back as the final attack starts turns the character around.
        AddStartAction(ActionIf(IsDownBack, TurnFacing));
        if (aArmorMode) AddStartAction(ACT_ENABLE_TEMP_FLAG("_armor"));

        // This escape logic runs only for a CPU-controlled character, and only before the "hit"
        // trigger has been consumed.
        AddTriggerInfinite();
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddCondition(COND_CPU_AI_ACTIVE);
        AddCondition(Not(new WasTriggerConsumed("hit")));
        AddAction(ActionCode(Code.EnemyReleaseFromGrabLogic));

        AddTriggerInfinite();
        AddCondition(COND_PLAY_SOUND_FLAG);
        AddAction(ACT_PLAY_WIND_SOUND(Snd("grab_final_attack_wind_sound", "SND_WIND_STRONG")));

        AddTriggerOnce("hit");
        AddCondition(COND_HIT_REFRESH_FLAG);
        AddCondition(COND_HAS_BINDING_ENEMY);
        AddAction(new CustomActions.PlayTaggedSound(Snd("grab_final_attack", "SND_KICK"), "hit"));
        AddAction(ActionCode(Code.ShakeScreenTiny));
        // The damage is read from "<lowName>_grab_final_attack_damage" and defaults to 0.
        AddAction(new CustomActions.ApplyDamageToBindingEnemy(GlobalNumber(lowName + "_grab_final_attack_damage", 0f)));
        AddAction(ACT_NOTIFY_HIT(aGrabFinalAttackName));
        AddAction(new CustomActions.MakeAnimEffect(GlobalString(lowName + "_grab_final_attack_effect", "up_spark_ring"), GlobalNumber(lowName + "_grab_final_attack_effect_x", 25f), GlobalNumber(lowName + "_grab_final_attack_effect_y", -24f), Num(1), true));
        AddAction(new RemoveExtraPermittedTypes("sp_attack"));

        // This check is limited to before "first_anim_end". After the throw no enemy is bound, so
        // without the limit the character would be sent to stand at once and the end animation
        // would be cut short.
        AddTriggerOnce("cut grab");
        AddCondition(Not(new WasTriggerConsumed("first_anim_end")));
        AddCondition(Not(new IsTempFlagEnabled("dont_cut")));
        AddCondition(Not(COND_HAS_BINDING_ENEMY));
        AddAction(RequestState("stand"));

        // This needs "first_anim_end" to have been consumed, so it fires when the follow-up
        // "grab_final_attack_end" animation finishes.
        AddTriggerOnce();
        AddCondition(new WasTriggerConsumed("first_anim_end"));
        AddCondition(COND_ANIM_END);
        AddAction(RequestState(Str("stand")));

        // When the final attack animation first ends, the enemy is thrown with the aFinalRelease*
        // values. The character then plays the end animation, and anti_air, pre_jump and sp_attack
        // become allowed during that recovery.
        AddTriggerOnce("first_anim_end");
        AddCondition(COND_ANIM_END);
        AddAction(ACT_THROW_ENEMY(aFinalReleaseX, aFinalReleaseY, aFinalReleaseAnimType, Num(0), true, true, false, Num(aFinalReleaseVelX), Num(aFinalReleaseVelY), Num(0), false));
        AddAction(new SetAnim("grab_final_attack_end"));
        AddAction(new AddPermittedStatesByName("anti_air"));
        AddAction(new AddPermittedStatesByName("pre_jump"));
        AddAction(new AddExtraPermittedTypes("sp_attack"));
    }
}

}
