/*
 * Builds the state set of every fighter, plus a few one-off cutscene states, from calls that
 * attach triggers, conditions and actions to the state composed last. DefineFighterStates walks
 * the fighter keys and calls DefineFighter for each one, then DefineCharacterCutsceneStates.
 * DefineFighter names each state from the upper-cased key and each hit from the key itself. It
 * composes the combo headers, the single-hit attacks through DefineFighterAttack, the grab and the
 * throws. The protagonist test decides the combo length and whether a super combo exists. The two
 * static helpers DropCaughtBait and LeapToMainPlayer run as action code inside the cutscene
 * states.
 */
using System.Collections.Generic;
using IxnoNix.Framework.Utils.Gameplay;
using DorteRia;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using static DorteRia.Conditions.Gameplay;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        #region Fighters
        /// <summary>
        /// Keys of the fighters that own a state set: every "fighter" descriptor but the clones, which use their original's.
        /// </summary>
        internal static IEnumerable<string> GetFighterKeys()
        {
            // The enumeration is lazy, so descriptors are read only while the caller iterates; a
            // descriptor added to CharacterDescriptors before DefineFighterStates runs is
            // included.
            foreach (KeyValuePair<string, GameCharacter.Descriptor> lPair in CharacterDescriptors.Inst.GetAll())
            {
                GameCharacter.Descriptor lDesc = lPair.Value;
                // Both tests must hold: the default "_type" property equals "fighter", and the
                // animation library key equals the descriptor's own name, so a fighter whose
                // library key names another descriptor is skipped.
                if (lDesc.GetDefaultProperty("_type") == "fighter" && lDesc.AnimLibraryKey == lDesc.Name)
                {
                    yield return lDesc.Name;
                }
            }
        }

        internal static bool IsProtagonist(string aCharacter)
        {
            // A character is a protagonist when its key equals the key name of any entry of
            // Constants.MAIN_CHARACTERS; the comparison is exact and case-sensitive.
            foreach (Constants.CHARACTER_TYPE lType in Constants.MAIN_CHARACTERS)
            {
                if (Constants.GetKeyName(lType) == aCharacter)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hits of the stand combo (the protagonists chain five, HowToPlay requests GAL_ATTACK_2 to GAL_ATTACK_5).
        /// </summary>
        internal static int GetComboLength(string aCharacter)
        {
            // Any character that is not a protagonist, including an unknown key, gets three hits.
            return IsProtagonist(aCharacter) ? 5 : 3;
        }

        private void DefineFighterStates()
        {
            // The cutscene states are composed after the fighters and are literal names, so they
            // do not depend on any fighter key.
            foreach (string lCharacter in GetFighterKeys())
            {
                DefineFighter(lCharacter);
            }
            DefineCharacterCutsceneStates();
        }

        private void DefineFighter(string aCharacter)
        {
            string lUpName = aCharacter.ToUpperInvariant();
            // One global number per fighter, defaulting to 12, is shared by the front and back
            // throws below.
            ITriggerVariable<float> lThrowDamage = GlobalNumber(aCharacter + "_throw_damage", 12f);

            int lComboLength = GetComboLength(aCharacter);
            // For a protagonist the loop composes the headers of attack_1 to attack_5; only the
            // fifth gets the last-hit flag. Any other fighter gets attack_1 to attack_3, with the
            // third as last.
            for (int lHit = 1; lHit <= lComboLength; lHit++)
            {
                DefineTargetComboHeader(aCharacter, null, lHit, lComboLength, "attack_" + lHit, lHit == lComboLength, null);
            }
            // The weapon combo always has three headers that share the "weapon_attack" animation,
            // and none of them is marked last.
            for (int lHit = 1; lHit <= 3; lHit++)
            {
                DefineTargetComboHeader(aCharacter, "weapon", lHit, 3, "weapon_attack", false, null);
            }

            // With the key "bat", this composes the state "BAT_RUN_ATTACK" with the hit
            // "bat_run_attack". The four calls that follow add to this state, because
            // DefineFighterAttack leaves it as the current one.
            DefineFighterAttack(lUpName + "_RUN_ATTACK", STATE_CATEGORY.ATTACK, false, "run_attack", aCharacter + "_run_attack", ACT_NOTIFY_ACTION("Run Attack"));
            // After 0.15 s of state time the horizontal speed carried from the run is cut once, so
            // the dash slides only briefly.
            AddTriggerOnce("slow down");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.15f));
            AddAction(ACT_STOP_VEL_X);
            ChangeStateWhenAnimEnd("stand");

            // The anti-air command is reset on entry, so it does not fire again from the same
            // input sequence.
            DefineFighterAttack(lUpName + "_ANTI_AIR", STATE_CATEGORY.ATTACK, false, "anti_air", aCharacter + "_anti_air", ACT_STOP_WALK_VEL, ActionCode(Code.ResetAntiAirCommand), ACT_NOTIFY_ACTION("Anti Air"));
            ChangeStateWhenAnimEnd("stand");

            DefineFighterAttack(lUpName + "_AIR_ATTACK", STATE_CATEGORY.ATTACK, true, "air_attack", aCharacter + "_air_attack", ACT_NOTIFY_ACTION("Air Attack"));
            ChangeStateWhenLand("land");

            // A positive VelY pushes the fighter downward; the escape states below use a negative
            // value to lift it.
            DefineFighterAttack(lUpName + "_AIR_DOWN_ATTACK", STATE_CATEGORY.ATTACK, true, "air_attack_down", aCharacter + "_air_down_attack", ACT_SET_VEL_Y(120f), ACT_NOTIFY_ACTION("Air Down Attack"));
            ChangeStateWhenLand("land");

            // Both escape attacks are specials: they make the fighter invulnerable to normal hits
            // for the state and call DoTriggerSelfDamageBySpecial.
            DefineFighterAttack(lUpName + "_ESCAPE_ATTACK", STATE_CATEGORY.SPECIAL, false, "escape_attack", aCharacter + "_escape_attack",
                ACT_STOP_WALK_VEL, ACT_ENABLE_TEMP_FLAG("_inv_against_normals"), ACT_SPEECH("escape_attack"), ACT_NOTIFY_ACTION("Escape Attack"));
            DoTriggerSelfDamageBySpecial();
            ChangeStateWhenAnimEnd("stand");

            DefineFighterAttack(lUpName + "_AIR_ESCAPE_ATTACK", STATE_CATEGORY.SPECIAL, true, "air_escape_attack", aCharacter + "_air_escape_attack",
                ACT_ENABLE_TEMP_FLAG("_inv_against_normals"), ACT_SET_VEL_Y(-120f), ACT_SPEECH("escape_attack"), ACT_NOTIFY_ACTION("Air Escape Attack"));
            DoTriggerSelfDamageBySpecial();
            ChangeStateWhenLand("land");

            // Only protagonists get a super combo state; for other fighters the "super_combo"
            // request has no state of theirs to reach.
            if (IsProtagonist(aCharacter))
            {
                DefineFighterAttack(lUpName + "_SUPER_COMBO", STATE_CATEGORY.SPECIAL, false, "super_combo", aCharacter + "_super_combo",
                    ACT_STOP_WALK_VEL, ActionCode(Code.SpecialPerform), ActionCode(Code.MakeSuperComboEffect), ACT_SPEECH("super_combo"), ACT_NOTIFY_ACTION("Super Combo"));
                ChangeStateWhenAnimEnd("stand");
            }

            // The first five values after the character describe the grab attack release and the
            // next five the final attack release; the flags close the call.
            DefineClassicGrab(aCharacter, 8, -16, 120f, -120f, THROW_RELEASE_ANIM.HEAD_PAIN,
                              16, -24, 150f, -180f, THROW_RELEASE_ANIM.SPIN_V,
                              "Grab", "Grab Attack", "Grab Final Attack", null, false, true);

            // The front and back throws mirror their horizontal offset (24 and -24). They use the
            // same release speeds and the same shared throw damage.
            DefineThrowState(aCharacter, lComboLength, "grab_throw", "grab_throw_back", null,
                ACT_THROW_ENEMY(24, -16, THROW_RELEASE_ANIM.SPIN_V, lThrowDamage, false, false, true, Num(150f), Num(-200f), Num(0f), true),
                ACT_THROW_ENEMY(-24, -16, THROW_RELEASE_ANIM.REVERSED, lThrowDamage, true, true, true, Num(150f), Num(-200f), Num(0f), true));
        }

        /// <summary>
        /// An attack of one animation and one hit, cancelable into the permitted moves once it connects.
        /// </summary>
        private void DefineFighterAttack(string aStateName, STATE_CATEGORY aCategory, bool aAirPhysic, string aAnimation, string aHitName, params IAction<GameCharacter>[] aStartActions)
        {
            // The state is cancelable from the start. Its category and its air or stand physic
            // come from the caller.
            ComposeSimpleState(aStateName, aAirPhysic, aCategory, true, GetStateDef(aAnimation));
            foreach (IAction<GameCharacter> lAction in aStartActions)
            {
                AddStartAction(lAction);
            }
            // The custom hit is added after the caller's start actions, so a velocity set or
            // stopped by them is already in place when the hit is created.
            AddStartAction(new CustomActions.CreateCustomHit(aHitName, aIsForward: true));

            // Once the hit connects (temp flag "_hit"), a jump becomes permitted, which gives
            // every fighter attack a jump cancel on contact.
            AddTriggerOnce("hit");
            AddCondition(new IsTempFlagEnabled("_hit"));
            AddAction(new AddPermittedStatesByName("pre_jump"));
            // Only human-controlled fighters get the broad cancel, and only when the animation
            // raises its RegainControl flag; computer fighters finish the move.
            AddTriggerOnce("regain control");
            AddCondition(COND_REGAIN_CONTROL_FLAG);
            AddCondition(IsHumanControlled);
            AddAction(ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES_ACTIONS));
        }

        /// <summary>
        /// Literal states that the stage listeners request on one character.
        /// </summary>
        private void DefineCharacterCutsceneStates()
        {
            // Each of these six states only stops the character, disables its AI and shows the
            // given animation.
            DefineNpcState("MASTER_CAUGHT", "act_caught");
            DefineNpcState("GENERALTIGER_FIRST_CUTSCENE_ENTRANCE", "stand");
            DefineNpcState("LEADER_SIT_DOWN_WAITING", "sit_down_waiting");
            DefineNpcState("LEADER_SIT_DOWN_LAUGH", "sit_down_laugh");
            DefineNpcState("LEADER_SIT_DOWN_THINKING", "sit_down_thinking");
            DefineNpcState("LEADER_SIT_DOWN_SURPRISED", "sit_down_surprised");

            // The rise ends in "stand" when its animation ends, which hands the character back to
            // its normal states.
            ComposeState("LEADER_SIT_DOWN_RISE", "action", GetStateDef("sit_down_rise"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_STOP_WALK_VEL);
            ChangeStateWhenAnimEnd("stand");

            // The walk speed is 1.5 times "_wlk_spd"; with the default of 60 that is 90 units per
            // second. Walls and camera limits are ignored so the character can walk off screen,
            // and it is killed after 3 s.
            ComposeState("GENERALTIGER_FIRST_CUTSCENE_LEAVE", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            AddStartAction(ActionCode(Code.FaceToLevelDirection));
            AddStartAction(ACT_SET_VEL_X(VarNum("_wlk_spd", 60f).Multiply(Num(1.5f))));
            AddTriggerOnce("gone");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(3f));
            AddAction(ACT_CHARACTER_KILL);

            // cave_interior_2: the bat waits on high while the players look away, then leaps onto P1 and knocks him down (the cutscene waits for his damage_air).
            ComposeState("BAT_FIRST_INTRO", "action", GetStateDef("jump_forward"), PHYSIC_AIR);
            // Gravity is set to zero and VelY is stopped, so the bat hangs in place for the first
            // second.
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            AddStartAction(new SetGravity(0f));
            AddStartAction(ACT_STOP_VEL_Y);
            AddTriggerOnce("leap");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1f));
            // Gravity is restored before LeapToMainPlayer runs, because that method computes VelY
            // for a flight under the default gravity.
            AddAction(ACT_RESTORE_GRAVITY);
            AddAction(ActionCode(LeapToMainPlayer));
            AddTriggerOnce("land");
            AddCondition(COND_FALL_TO_FLOOR);
            // Landing chains straight into a literal state, so that state must exist for the bat.
            AddAction(RequestStateLiteral("BAT_ATTACK_3"));

            // Both call states share the taunt setup; only the second one adds an action, which
            // spawns the bait.
            DefineCallState("LEADGIRL_CALL_ENEMIES");
            DefineCallState("CHEETA_CATCH_INTRO", ActionCode(DropCaughtBait));
        }

        /// <summary>
        /// cabaret_trap: Attary comes down with the bait he caught and slashed; she lies at his feet, still breathing (the end cutscene looks for her).
        /// </summary>
        private static void DropCaughtBait(GameCharacter o)
        {
            // The spawn point is always 32 units toward negative X, whatever the facing, at the
            // same Y and Z. The spawned character is on the neutral team.
            GameCharacter lGirl = Code.Utils.SpawnCharacter((int)o.X - 32, (int)o.Y, (int)o.Z, "slavegirl", false, Code.TEAM_NEUTRAL, "default");
            lGirl.SetFlag(Code.FLAG_INVINCIBLE, true);
            // NPC_ACTING is composed with no initial animation, so the lying animation set next is
            // the one shown.
            lGirl.RequestStateLiteral("NPC_ACTING");
            lGirl.SetAnim("act_liedown_fixed");
        }

        /// <summary>
        /// A jump that lands just in front of the first player, facing him.
        /// </summary>
        private static void LeapToMainPlayer(GameCharacter o)
        {
            // TIME is the flight duration in seconds that the three velocities are solved for.
            const float TIME = 0.75f;
            GameCharacter lPlayer = StagePlayer.Inst.GetFirstValidPlayer();
            if (lPlayer == null)
            {
                return;
            }
            // lSide is -1 when the bat starts left of the player and 1 otherwise, so the target
            // point is 24 units on the bat's own side and the bat faces the player.
            int lSide = o.X < lPlayer.X ? -1 : 1;
            o.SetDirectionByValue(-lSide);
            // Example: bat at X 100 and player at X 200 give lSide -1 and a target of 176, so VelX
            // = 76 / 0.75 ≈ 101.3.
            o.VelX = (lPlayer.X + lSide * 24f - o.X) / TIME;
            o.VelZ = (lPlayer.Z - o.Z) / TIME;
            // The value comes from y = y0 + v·t + ½·g·t² solved for v, so the jump ends at the
            // player's height after TIME seconds under Constants.DEFAULT_GRAVITY.
            o.VelY = (lPlayer.Y - o.Y) / TIME - 0.5f * Constants.DEFAULT_GRAVITY * TIME;
        }

        private void DefineCallState(string aStateName, params IAction<GameCharacter>[] aStartActions)
        {
            // The state stops walking and faces an enemy on entry, then adds any extra start
            // actions after that setup.
            ComposeState(aStateName, "action", GetStateDef("taunt"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_CPU_AUTO_FACE_ENEMY);
            foreach (IAction<GameCharacter> lAction in aStartActions)
            {
                AddStartAction(lAction);
            }
            ChangeStateWhenAnimEnd("stand");
        }
        #endregion
    }
}
