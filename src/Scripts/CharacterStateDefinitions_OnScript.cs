/*
 * Builds the whole state table of game characters when the composer runs OnScript. That run first
 * creates the shared condition and action objects, then composes each group of states in turn. The
 * composer's state table then answers GetDefinedState lookups by literal name. Each group composes
 * a state and attaches start actions and triggers to it. Triggers combine conditions such as pad
 * input, flags, state time and landing with actions such as velocity changes and state requests.
 * HUMAN_PERSISTENT, HUMAN_CONTROL and CPU_CONTROL hold the per-frame bookkeeping and the input or
 * AI decisions. The physic states set the stand or air property and its fall rules, and most other
 * states name one of them. Small static helpers provide the code-based conditions and actions used
 * by the triggers.
 */
using System;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using DorteRia;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using static DorteRia.Actions.Timing;
using static DorteRia.Conditions.Animation;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Interaction;
using static DorteRia.Conditions.Physics;
using static DorteRia.Conditions.Timing;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        #region Script
        protected override void OnScript()
        {
            // The shared COND_ and ACT_ fields are assigned first, because every later Define call
            // passes them while composing; if it ran later, they would still be unset during
            // composition.
            DefineCommonActionsAndConditions();
            DefinePhysicStates();
            DefineHumanControlStates();
            DefineHumanStates();
            DefineHumanDamageStates();
            DefineHumanActingStates();
            DefineHumanEntryStates();
            DefineFighterStates();
            // Fighters come after the human states, so their attack, grab and throw states are
            // added on top of the common movement and damage ones.
            DefineObjectStates();
        }

        /// <summary>
        /// State provider of the character manager: the state defined by that literal name, or null.
        /// </summary>
        public StateDescriptor<GameCharacter, GameCharacter.StateDef> GetDefinedState(string aStateName)
        {
            StateDescriptor<GameCharacter, GameCharacter.StateDef> lState;
            // TryGetValue leaves lState at its default, null, for an unknown name, which is the
            // null this method documents.
            DefinedStates.TryGetValue(aStateName, out lState);
            return lState;
        }
        #endregion

        #region Common actions and conditions
        private void DefineCommonActionsAndConditions()
        {
            // NOT of Always is a condition that never holds, kept as a ready-made field.
            COND_NEVER = Not(Always);
            COND_HAS_LIFE = new IsNumberGreaterThan("_life", 0f);
            COND_CAN_JUMP_FREELY = CondCode(Code.Utils.CanJumpFreely);
            COND_IN_FRONT_OF_NEAR_CLIFF = CondCode(Code.Utils.IsInFrontOfNearDangerousFall);
            COND_IN_FRONT_OF_MID_CLIFF = CondCode(Code.Utils.IsInFrontOfMidDangerousFall);
            COND_IN_FRONT_OF_FAR_CLIFF = CondCode(Code.Utils.IsInFrontOfFarDangerousFall);
            // A human may jump when free jumping is allowed, or else only when there is no
            // dangerous fall right in front; CPU characters never pass this condition.
            COND_HUMAN_CAN_JUMP = And(IsHumanControlled, Or(COND_CAN_JUMP_FREELY, Not(COND_IN_FRONT_OF_NEAR_CLIFF)));
            COND_HAS_AGGRESSOR = CondCode(Code.HasLastAggressor);
            COND_HAS_WEAPON = new HasBindingCharacter("Weapon");
            COND_HAS_BINDING_ENEMY = new HasBindingCharacter("Enemy");
            COND_HAS_NEXT_STATE = new HasNextState();
            COND_HAS_CPU_TARGET = CondCode(Code.AI.HasTarget);
            // True when the bound enemy has "_life" of zero or less.
            COND_BINDING_ENEMY_IS_DEAD = new WithBindingCharacterCondition("Enemy", Not(COND_HAS_LIFE));

            // The FirstEnabled flags fire once, on the first frame the animation raises them; the
            // plain IsAnimFlagEnabled ones hold for as long as the flag stays up.
            COND_HIT_REFRESH_FLAG = new IsAnimFlagFirstEnabled("HitRefresh", false);
            COND_REGAIN_CONTROL_FLAG = new IsAnimFlagEnabled("RegainControl");
            COND_PLAY_SOUND_FLAG = new IsAnimFlagFirstEnabled("PlaySound", false);
            COND_PLAY_VOICE_FLAG = new IsAnimFlagFirstEnabled("PlayVoice", false);
            COND_MAKE_EFFECT_FLAG = new IsAnimFlagFirstEnabled("MakeEffect", false);
            COND_PHYSIC_EVENT = new IsAnimFlagFirstEnabled("PhysicEvent", false);
            COND_ALT_FLAG_1 = new IsAnimFlagEnabled("Alt1");
            COND_ALT_FLAG_2 = new IsAnimFlagEnabled("Alt2");
            COND_ALT_FLAG_3 = new IsAnimFlagEnabled("Alt3");
            COND_HIT_ALT_FLAG_1 = new IsAnimFlagEnabled("HitAlt1");
            COND_HIT_ALT_FLAG_2 = new IsAnimFlagEnabled("HitAlt2");
            COND_HIT_CHANGE_FLAG = new IsAnimFlagFirstEnabled("HitChange", false);

            // Landing means standing on the floor while not moving up (VelY >= 0); see IsLanding.
            COND_FALL_TO_FLOOR = CondCode(IsLanding);
            COND_IS_PHYSIC_STAND = new IsPropertyEquals(Code.PROPERTY_PHYSIC, Code.PHYSIC_STAND);
            COND_IS_OVER_FLOOR = new IsSupportedByFloor();
            COND_IS_PHYSIC_AIR = new IsPropertyEquals(Code.PROPERTY_PHYSIC, Code.PHYSIC_AIR);
            COND_IS_ATTACK_PERMITTED = new IsPermittedType("attack");

            // Each double-tap or command condition needs the component to exist and to answer true
            // for that direction.
            COND_IS_FORWARD_DOUBLE_TAP = IsComponentAnswer("double_tap", PadDir.FORWARD);
            COND_IS_BACKWARDS_DOUBLE_TAP = IsComponentAnswer("double_tap", PadDir.BACK);
            COND_IS_UP_DOUBLE_TAP = IsComponentAnswer("double_tap", PadDir.UP);
            COND_IS_DOWN_DOUBLE_TAP = IsComponentAnswer("double_tap", PadDir.DOWN);
            COND_IS_PERFORM_ANTI_AIR_COMMAND = IsComponentAnswer(Code.COMPONENT_ANTI_AIR_SEQUENCE, PadDir.UP);
            COND_IS_PERFORM_THROW_COMMAND_FRONT = IsComponentAnswer(Code.COMPONENT_THROW_SEQUENCE, PadDir.FORWARD);
            COND_IS_PERFORM_THROW_COMMAND_BACK = IsComponentAnswer(Code.COMPONENT_THROW_SEQUENCE, PadDir.BACK);
            // A run attack is a forward double tap plus the attack button, and the back variant
            // uses a backward double tap.
            COND_IS_PERFORM_RUN_ATTACK_COMMAND = And(COND_IS_FORWARD_DOUBLE_TAP, IsPressedButton("atk"));
            COND_IS_PERFORM_RUN_ATTACK_COMMAND_BACK = And(COND_IS_BACKWARDS_DOUBLE_TAP, IsPressedButton("atk"));

            COND_IS_WAIT_TIMER_ACTIVE = new IsTimerRunning(Code.TIMER_CPU_WAIT);
            COND_GAMEOVER = CondCode(Code.IsGameOver);
            COND_CPU_AI_ACTIVE = CondCode(Code.CpuAiActive);
            COND_CPU_IN_LINE_WITH_ENEMY = CondCode(Code.AI.IsInEnemyLine);
            COND_CPU_IN_FRONT_OF_ENEMY = And(COND_CPU_IN_LINE_WITH_ENEMY, CondCode(IsFacingCpuEnemy));
            // Three odds of a random test are prepared: 0.5, 0.25 and 0.1.
            COND_CPU_RANDOM_BOOL_NORMAL = COND_CPU_RANDOM_BOOL(0.5f);
            COND_CPU_RANDOM_BOOL_LOW = COND_CPU_RANDOM_BOOL(0.25f);
            COND_CPU_RANDOM_BOOL_VERY_LOW = COND_CPU_RANDOM_BOOL(0.1f);
            COND_CAN_CPU_ATTACK = And(COND_CPU_AI_ACTIVE, CondCode(Code.AI.HasAttackableTarget), CondCode(Code.AI.IsEndAttackPreparation));

            COND_ANIM_END = new IsAnimEnd();
            COND_BIG_JUMP_INPUT = And(IsPressedButton("jmp"), IsDownDir(PadDir.UP));
            COND_IS_PASSIVE_MODE = CondCode(Code.Utils.IsPassiveMode);
            // Projectiles stop on either wall or on the floor; weapons only on walls, so a thrown
            // weapon flying low is not stopped by the ground.
            COND_PROJECTILE_STAGE_CONTACT = Or(new IsAgainstForwardWall(), new IsAgainstBackWall(), new IsSupportedByFloor());
            COND_WEAPON_STAGE_CONTACT = Or(new IsAgainstForwardWall(), new IsAgainstBackWall());

            ACT_STOP_VEL_X = new SetVelX(0f);
            ACT_STOP_VEL_Y = new SetVelY(0f);
            ACT_STOP_VEL_Z = new SetVelZ(0f);
            // Stops only X and Z, so a jump or fall keeps its vertical speed.
            ACT_STOP_WALK_VEL = ActionGroup(new SetVelX(0f), new SetVelZ(0f));
            ACT_RESTORE_SPEED_SCALE = new SetStateVel(1f);
            ACT_RESTORE_GRAVITY = new SetGravity(Constants.DEFAULT_GRAVITY);
            // Requests "stand" when over the floor and "fall" otherwise.
            ACT_REQUEST_FALL_OR_STAND = ActionIfElse(COND_IS_OVER_FLOOR, new RequestState("stand"), new RequestState("fall"));
            ACT_CRITICAL_HIT = ACT_ENABLE_TEMP_FLAG("_inv_critical");
            ACT_CHARACTER_KILL = new Kill();
            // CreateCorpseAndDie drops the death items, then kills the character unless
            // "_keep_corpse" is set.
            ACT_CREATE_CORPSE_AND_DIE = ActionCode(CreateCorpseAndDie);
            ACT_CPU_AUTO_COMBO_ALWAYS = ActionCode(Code.AI.CpuAutoComboAlways);
            ACT_CPU_AUTO_FACE_ENEMY = ActionCode(Code.AI.FaceToEnemy);
            ACT_MAKE_RECOVERY_BLINK = ActionCode(Code.MakeRecoveryBlink);
        }

        private static ICondition<GameCharacter> IsComponentAnswer(string aComponent, PadDir aQuestion)
        {
            // Both parts are needed: the component must exist and must give a true answer for the
            // direction.
            return And(new HasComponent(aComponent), new IsComponentTrueAnswer(aComponent, aQuestion));
        }

        private static bool IsLanding(GameCharacter o)
        {
            // Y grows downward (jumps use negative VelY), so VelY >= 0 excludes the rising part of
            // a jump that passes through a floor.
            return o.IsSupportedByFloor() && o.VelY >= 0f;
        }

        private static bool IsFallenOut(GameCharacter o)
        {
            // A character is fallen out once it is deeper than the field's danger altitude, unless
            // "_ignore_all_limits" is enabled (OUTSIDE_DEATH sets it, so this fires once).
            return o.IntY > GameField.Inst.DangerAltitude && !o.IsAnyFlagEnabled("_ignore_all_limits");
        }

        private static bool IsFacingCpuEnemy(GameCharacter o)
        {
            GameCharacter lEnemy = o.GetCpuEnemy() as GameCharacter;
            // The sign of the X gap must match the facing value; at an equal X the sign is 0, so
            // the test is false for a facing of ±1.
            return lEnemy != null && Math.Sign(lEnemy.X - o.X) == o.DirectionValue;
        }

        private static void CreateCorpseAndDie(GameCharacter o)
        {
            // Items are dropped before the kill, and the guard inside DropDeathItems prevents a
            // second drop if the character comes back here.
            DropDeathItems(o);
            if (!o.IsFlagEnabled("_keep_corpse"))
            {
                o.Kill();
            }
        }

        private static void DropDeathItems(GameCharacter o)
        {
            // The flag makes death items drop at most once per character, whether the caller is a
            // broken prop or a dying fighter.
            if (!o.IsFlagEnabled(Code.FLAG_ALREADY_THROW_DEATH_ITEMS))
            {
                Code.ThrowDeathItems(o);
                Code.DropEnemyCurrentItem(o);
                o.SetFlag(Code.FLAG_ALREADY_THROW_DEATH_ITEMS, true);
            }
        }

        private static GameCharacter.StateDef GetStateDef(string aInitialAnimation)
        {
            // A copy of the default definition is changed, assuming StateDef is a struct; the only
            // field set here is the initial animation, and null means the state's start actions
            // choose it.
            GameCharacter.StateDef lDef = GameCharacter.StateDef.Default;
            lDef.InitialAnimation = aInitialAnimation;
            return lDef;
        }
        #endregion

        #region Physic states
        private void DefinePhysicStates()
        {
            ComposeState(PHYSIC_STAND, "", GetStateDef(null));
            AddStartAction(new SetProperty(Code.PROPERTY_PHYSIC, Code.PHYSIC_STAND));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_AUTO_FALL));
            // Characters that are not human-controlled get FLAG_DONT_FALL on every stand start;
            // humans clear it again when walking or jumping.
            AddStartAction(ActionIf(Not(IsHumanControlled), ACT_ENABLE_TEMP_FLAG(Code.FLAG_DONT_FALL)));
            // While auto fall is enabled, the character is not linked to another and there is no
            // floor under it, "fall" is requested every frame until it goes through.
            AddTriggerInfinite("auto fall");
            AddCondition(new IsTempFlagEnabled(Code.FLAG_AUTO_FALL));
            AddCondition(Not(new IsLinkedToOther()));
            AddCondition(Not(COND_IS_OVER_FLOOR));
            AddAction(new RequestState("fall"));
            // A cutscene order (CustomActions.Acting*, Code.Utils.SetFollowDestination) sets the place to reach.
            AddTriggerInfinite("reach place");
            AddCondition(new IsFlagEnabled(Code.FLAG_TRYING_TO_REACH_PLACE));
            // The walk to a place starts only from a free ("basic") state with no other state
            // pending, so a cutscene order waits for a running attack or hit to end.
            AddCondition(new IsPermittedType("basic"));
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddAction(RequestStateLiteral("HUMAN_COMMAND_WALK"));

            ComposeState(PHYSIC_AIR, "", GetStateDef(null));
            AddStartAction(new SetProperty(Code.PROPERTY_PHYSIC, Code.PHYSIC_AIR));
            AddStartAction(ACT_RESTORE_GRAVITY);
            // Being linked to another character, such as a grab, blocks the fall-out death; the
            // trigger fires once per air state.
            AddTriggerOnce("fall out");
            AddCondition(Not(new IsLinkedToOther()));
            AddCondition(CondCode(IsFallenOut));
            AddAction(new RequestState("outside_death"));
        }
        #endregion

        #region Control states
        private void DefineHumanControlStates()
        {
            // Always running: life, special meter, parry, hyper mode and combo bookkeeping.
            ComposeState("HUMAN_PERSISTENT", "", GetStateDef(null));
            // InitializeHuman runs once at start; the update group below runs every frame in this
            // fixed order.
            AddStartAction(ActionCode(Code.InitializeHuman));
            AddTriggerInfinite("update");
            AddCondition(Always);
            AddAction(ActionCode(Code.UpdateHuman));
            AddAction(ActionCode(Code.UpdateSpMeter));
            AddAction(ActionCode(Code.ProcessParryLogic));
            AddAction(ActionCode(Code.UpdateComboTimer));
            AddAction(ActionCode(Code.Utils.WaterInOutControl));
            // Hyper mode is updated only while FLAG_HYPER_MODE is set.
            AddTriggerInfinite("hyper mode");
            AddCondition(new IsFlagEnabled(Code.FLAG_HYPER_MODE));
            AddAction(ActionCode(Code.UpdateHyperMode));

            // Pad input of human players: requests the moves the current state permits.
            ComposeState("HUMAN_CONTROL", "", GetStateDef(null));
            AddTriggerInfinite("take item");
            // Taking an item needs the attack button on the ground, a permitted "taking" state and
            // a successful TryTakeItem; the take is attempted inside the condition.
            AddConditionsForHumanCommand(IsPressedButton("atk"), COND_IS_PHYSIC_STAND, COND_IS_PERMITTED_STATE_SAFE("taking"), CondCode(TryTakeItem));
            AddAction(new RequestState("taking"));

            AddTriggerInfinite("weapon throw");
            AddConditionsForHumanCommand(CondCode(Code.IsPerformThrowWeaponCommand), COND_HAS_WEAPON, COND_IS_PERMITTED_STATE_SAFE("weapon_throw"));
            AddAction(new RequestState("weapon_throw"));

            // Super combo and escape attack both use the special button; super combo also needs
            // down-forward and a ready special meter, and it is listed first.
            AddTriggerInfinite("super combo");
            AddConditionsForHumanCommand(IsPressedButton("spc"), IsDownForward, COND_IS_PHYSIC_STAND, CondCode(Code.IsSpMeterReady), COND_IS_PERMITTED_STATE_SAFE("super_combo"));
            AddAction(new RequestState("super_combo"));

            AddTriggerInfinite("escape attack");
            AddConditionsForHumanCommand(IsPressedButton("spc"), COND_IS_PHYSIC_STAND, CondCode(Code.IsReadyForSpecial), COND_IS_PERMITTED_STATE_SAFE("escape_attack"));
            AddAction(new RequestState("escape_attack"));

            AddTriggerInfinite("air escape attack");
            AddConditionsForHumanCommand(IsPressedButton("spc"), COND_IS_PHYSIC_AIR, CondCode(Code.IsReadyForSpecial), COND_IS_PERMITTED_STATE_SAFE("air_escape_attack"));
            AddAction(new RequestState("air_escape_attack"));

            // The anti-air check comes before the plain attack, and both use the attack button.
            AddTriggerInfinite("anti air");
            AddConditionsForHumanCommand(IsPressedButton("atk"), COND_IS_PERFORM_ANTI_AIR_COMMAND, COND_IS_PHYSIC_STAND, COND_IS_PERMITTED_STATE_SAFE("anti_air"));
            AddAction(new RequestState("anti_air"));

            AddTriggerInfinite("attack");
            AddConditionsForHumanCommand(IsPressedButton("atk"), COND_IS_PHYSIC_STAND, COND_IS_ATTACK_PERMITTED);
            // The next combo hit is chosen by Code.RequestNextAttackIfRequired rather than by a
            // fixed state name.
            AddAction(ActionCode(Code.RequestNextAttackIfRequired));

            AddTriggerInfinite("air attack");
            AddConditionsForHumanCommand(IsPressedButton("atk"), COND_IS_PHYSIC_AIR, COND_IS_ATTACK_PERMITTED);
            // Down plus attack in the air gives the down attack only when the character's
            // dictionary has that key; otherwise it falls back to the normal air attack.
            AddAction(ActionIfElse(And(IsDownDir(PadDir.DOWN), COND_CONTAINS_STATE_KEY("air_down_attack")),
                                   new RequestState("air_down_attack"),
                                   new RequestState("air_attack")));

            AddTriggerInfinite("jump");
            AddConditionsForHumanCommand(IsPressedButton("jmp"), COND_IS_PHYSIC_STAND, COND_IS_PERMITTED_STATE_SAFE("pre_jump"));
            AddAction(new RequestState("pre_jump"));

            // Running needs a forward double tap with forward still held, on the ground.
            AddTriggerInfinite("run");
            AddConditionsForHumanCommand(COND_IS_FORWARD_DOUBLE_TAP, IsDownForward, COND_IS_PHYSIC_STAND, COND_IS_PERMITTED_STATE_SAFE("run"));
            AddAction(new RequestState("run"));

            // Computer control: decisions and reactions of Code.AI while the character is free.
            ComposeState("CPU_CONTROL", "", GetStateDef(null));
            // The attack licence is managed every frame, even while the AI is not deciding.
            AddTriggerInfinite("attack licence");
            AddCondition(Always);
            AddAction(ActionCode(Code.AI.ManageAttackLicenceLogic));

            // Decision, reactions and danger handling share the guards of
            // AddConditionsForCpuDecision, so they all stop while another state is pending or the
            // character is linked.
            AddTriggerInfinite("decide");
            AddConditionsForCpuDecision();
            AddAction(ActionCode(Code.AI.DecideNextAction));

            AddTriggerInfinite("reactions");
            AddConditionsForCpuDecision();
            AddCondition(COND_HAS_CPU_TARGET);
            AddAction(ActionCode(UpdateCpuReactions));

            AddTriggerInfinite("danger");
            AddConditionsForCpuDecision();
            AddCondition(CondCode(Code.AI.CondDangerDetected));
            AddAction(ActionCode(Code.AI.PerformDangerReaction));

            // The winning reaction plays once, when the game is over.
            AddTriggerOnce("winning");
            AddConditionsForCpuDecision();
            AddCondition(COND_GAMEOVER);
            AddAction(ActionCode(Code.AI.PerformWinningReaction));
        }

        private void AddConditionsForHumanCommand(params ICondition<GameCharacter>[] aConditions)
        {
            // Every human command is blocked while a state request is pending, while linked to
            // another character, or in passive mode; the pad conditions are checked after these.
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddCondition(Not(new IsLinkedToOther()));
            AddCondition(Not(COND_IS_PASSIVE_MODE));
            foreach (ICondition<GameCharacter> lCondition in aConditions)
            {
                AddCondition(lCondition);
            }
        }

        /// <summary>
        /// The CPU decides while free on the floor, or in the air while it can still attack (a jump).
        /// </summary>
        private void AddConditionsForCpuDecision()
        {
            AddCondition(COND_CPU_AI_ACTIVE);
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddCondition(Not(new IsLinkedToOther()));
            // On the ground the CPU needs a "basic" permitted state; in the air it needs attack to
            // be permitted.
            AddCondition(Or(And(COND_IS_PHYSIC_STAND, new IsPermittedType("basic")),
                            And(COND_IS_PHYSIC_AIR, COND_IS_ATTACK_PERMITTED)));
        }

        private static bool TryTakeItem(GameCharacter o)
        {
            // The three true arguments are passed unchanged to Code.TryTakeItem.
            return Code.TryTakeItem(o, true, true, true);
        }

        /// <summary>
        /// Temptation to react grows while the enemy stays at a distance; when it reaches its maximum, Code.AI reacts.
        /// </summary>
        private static void UpdateCpuReactions(GameCharacter o)
        {
            // Without a CPU enemy the temptation counters are left unchanged.
            GameCharacter lEnemy = o.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }

            float lDistanceX = Math.Abs(lEnemy.X - o.X);
            // Out of line (in depth), only the near range counts and leads to the side reaction; a
            // far enemy out of line gives nothing.
            if (!Code.AI.IsInLineWith(o, lEnemy, 0))
            {
                if (lDistanceX <= o.GetNum("_ai_near_attack_x", 26f))
                {
                    UpdateTemptation(o, "side", Code.AI.PerformSideReaction);
                }
            }
            else if (lDistanceX <= o.GetNum("_ai_near_attack_x", 26f))
            {
                // In line, the first range that holds wins: near up to 26, mid up to 96, far up to
                // 160 by default. Example: an X gap of 50 updates only the "mid" temptation;
                // beyond 160 nothing is updated.
                UpdateTemptation(o, "near", Code.AI.PerformCloseReaction);
            }
            else if (lDistanceX <= o.GetNum("_ai_mid_attack_x", 96f))
            {
                UpdateTemptation(o, "mid", Code.AI.PerformMidReaction);
            }
            else if (lDistanceX <= o.GetNum("_ai_far_attack_x", 160f))
            {
                UpdateTemptation(o, "far", Code.AI.PerformFarReaction);
            }
        }

        private static void UpdateTemptation(GameCharacter o, string aDistance, Action<GameCharacter> aReaction)
        {
            // The temptation grows by the frame time, so with the default maximum of 1 the
            // reaction fires after about one second in the same range.
            float lTemptation = o.GetNum("_ai_attack_tempt_" + aDistance, 0f) + o.CurrentDelta;
            if (lTemptation >= o.GetNum("_ai_max_tempt_" + aDistance, 1f))
            {
                // On reaching the maximum, the counter is reset to "ai_attack_tempt_reset" (0 by
                // default) before the reaction runs, so the next reaction needs a new build-up.
                o.SetNum("_ai_attack_tempt_" + aDistance, o.GetNum("ai_attack_tempt_reset", 0f));
                aReaction(o);
            }
            else
            {
                // Below the maximum the new value is only stored; the counters of the other ranges
                // keep their values.
                o.SetNum("_ai_attack_tempt_" + aDistance, lTemptation);
            }
        }
        #endregion

        #region Human states
        private void DefineHumanStates()
        {
            ComposeState("HUMAN_STAND", "basic", GetStateDef("stand"), PHYSIC_STAND);
            AddPermittedTypes(Code.PERMITTED_TYPES_FOR_BASIC);
            // Stand and walk ask for the attack licence through this state flag.
            AddFlags(Code.STATE_FLAG_REQUEST_ATTACK_LICENCE);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_RESTORE_SPEED_SCALE);
            // Standing ends any chase set up by a CPU walk.
            AddStartAction(ActionCode(StopChase));
            // A human walks when any direction is held; the same guards as human commands apply,
            // so a pending request or passive mode keeps it standing.
            AddTriggerInfinite("walk");
            AddCondition(IsHumanControlled);
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddCondition(Not(new IsLinkedToOther()));
            AddCondition(Not(COND_IS_PASSIVE_MODE));
            AddCondition(Or(IsDownDir(PadDir.UP), IsDownDir(PadDir.DOWN), IsDownForward, IsDownBack));
            AddAction(new RequestState("walk"));
            // While the AI is active, the character turns to its enemy every frame.
            AddTriggerInfinite("face enemy");
            AddCondition(COND_CPU_AI_ACTIVE);
            AddAction(ACT_CPU_AUTO_FACE_ENEMY);
            // When a non-stand animation set on this state ends, it returns to "stand" so the
            // state keeps looping its own animation.
            AddTriggerInfinite("back to stand animation");
            AddCondition(COND_ANIM_END);
            AddCondition(Not(COND_IS_ANIM_NAME_EQUALS("stand")));
            AddAction(new SetAnim("stand"));

            ComposeState("HUMAN_WALK", "basic", GetStateDef("walk"), PHYSIC_STAND);
            AddPermittedTypes(Code.PERMITTED_TYPES_FOR_BASIC);
            AddFlags(Code.STATE_FLAG_REQUEST_ATTACK_LICENCE);
            // Entering the walk sets up a grab, so walking into an enemy can grab it.
            AddStartAction(ActionCode(CreateWalkGrab));
            // Humans clear FLAG_DONT_FALL so they can walk off edges; CPU characters start chasing
            // instead and keep the flag.
            AddStartAction(ActionIfElse(IsHumanControlled, ACT_DISABLE_TEMP_FLAG(Code.FLAG_DONT_FALL), ActionCode(StartChase)));
            AddTriggerInfinite("turn");
            AddCondition(IsHumanControlled);
            AddAction(new TurnToDpad("dpad"));
            AddTriggerInfinite("forward");
            AddCondition(IsHumanControlled);
            AddCondition(Or(IsDownForward, IsDownBack));
            // Forward or back sets X to "_pl_wlk_spd" (60 by default); the direction comes from
            // the facing that TurnToDpad set.
            AddAction(ACT_SET_VEL_X(VarNum("_pl_wlk_spd", 60f)));
            AddTriggerInfinite("stop x");
            AddCondition(IsHumanControlled);
            AddCondition(Not(IsDownForward));
            AddCondition(Not(IsDownBack));
            AddAction(ACT_STOP_VEL_X);
            AddTriggerInfinite("up");
            AddCondition(IsHumanControlled);
            AddCondition(IsDownDir(PadDir.UP));
            // Depth moves at half the walk speed: up gives -30 and down +30 with the default
            // speed.
            AddAction(ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(-0.5f))));
            AddTriggerInfinite("down");
            AddCondition(IsHumanControlled);
            AddCondition(IsDownDir(PadDir.DOWN));
            AddAction(ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(0.5f))));
            AddTriggerInfinite("stop z");
            AddCondition(IsHumanControlled);
            AddCondition(Not(IsDownDir(PadDir.UP)));
            AddCondition(Not(IsDownDir(PadDir.DOWN)));
            AddAction(ACT_STOP_VEL_Z);
            AddTriggerInfinite("stop");
            AddCondition(IsHumanControlled);
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddCondition(Not(new IsLinkedToOther()));
            // A human stops on passive mode or when no direction is held, under the usual request
            // and link guards.
            AddCondition(Or(COND_IS_PASSIVE_MODE, Not(Or(IsDownDir(PadDir.UP), IsDownDir(PadDir.DOWN), IsDownForward, IsDownBack))));
            AddAction(new RequestState("stand"));
            AddTriggerInfinite("cpu stop");
            AddCondition(Not(IsHumanControlled));
            AddCondition(Not(COND_HAS_NEXT_STATE));
            AddCondition(Not(new IsLinkedToOther()));
            // The CPU stops when it no longer needs to walk or when IsWalkBlocked reports it
            // stuck.
            AddCondition(Or(Not(CondCode(Code.ConditionNeedToWalk)), CondCode(IsWalkBlocked)));
            AddAction(new RequestState("stand"));
            AddTriggerInfinite("underwater");
            AddCondition(Always);
            AddAction(ActionCode(Code.Utils.ApplyUnderwaterVelScale));
            // The floor step effect is tied to the walk state's rectangles.
            MakeFloorEffectsOnRectangles(GameField.GROUND_EFFECT_TYPE.STEP_WALK);

            // The run goes to "stand" when it ends, to "run_attack" as its attack and to
            // "pre_jump" as its jump.
            DefineClassicRun("HUMAN_RUN", "run", "stand", "run_attack", "pre_jump");

            ComposeState("HUMAN_PRE_JUMP", "action", GetStateDef("pre_jump"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_CPU_AUTO_FACE_ENEMY);
            // The default next jump is straight up for humans and forward for the CPU.
            AddStartAction(ActionIfElse(IsHumanControlled, new SetProperty(Code.P_NEXT_JUMP, "jump_up"), new SetProperty(Code.P_NEXT_JUMP, "jump_forward")));
            AddTriggerInfinite("select jump");
            AddCondition(IsHumanControlled);
            // Humans may change the jump kind every frame of the crouch, so the direction held
            // when the jump fires decides it.
            AddAction(ActionCode(Code.SelectAppropiateNextJump));
            AddTriggerOnce("jump");
            // The jump fires after four frames of state time.
            AddCondition(COND_IS_STATETIME_GREATER_THAN(4f * Constants.SECONDS_BY_FRAME));
            AddAction(ActionCode(RequestNextJump));

            DefineJump("HUMAN_JUMP_UP", "jump_up", 0f);
            DefineJump("HUMAN_JUMP_FORWARD", "jump_forward", 1.5f);
            DefineJump("HUMAN_JUMP_BACKWARDS", "jump_backwards", -1.5f);

            ComposeState("HUMAN_LAND", "action", GetStateDef("land"), PHYSIC_STAND);
            AddPermittedTypes(Code.PERMITTED_TYPES_FOR_ACTION);
            AddStartAction(ACT_STOP_WALK_VEL);
            MakeFloorEffectsOnRectanglesAtStart(GameField.GROUND_EFFECT_TYPE.STEP_LAND);
            // The landing lasts six frames and then gives "stand".
            ChangeStateByStateTime("stand", 6f * Constants.SECONDS_BY_FRAME);

            ComposeState("HUMAN_FALL", "action", GetStateDef("fall"), PHYSIC_AIR);
            // Attacks and specials are permitted in the fall.
            AddPermittedTypes("attack", "sp_attack");
            ChangeStateWhenLand("land", Not(COND_HAS_NEXT_STATE));

            ComposeState("HUMAN_TAKING", "action", GetStateDef("take"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("end");
            AddCondition(Or(COND_ANIM_END, COND_IS_STATETIME_GREATER_THAN(0.25f)));
            AddAction(new RequestState("stand"));

            ComposeState("HUMAN_WEAPON_THROW", "attack", GetStateDef("weapon_throw"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_NOTIFY_ACTION("Weapon Throw"));
            AddTriggerOnce("release");
            // The weapon is released once, on the HitRefresh animation flag or after 0.1 s, and
            // only while one is still bound.
            AddCondition(COND_HAS_WEAPON);
            AddCondition(Or(COND_HIT_REFRESH_FLAG, COND_IS_STATETIME_GREATER_THAN(0.1f)));
            // The thrower's id is stored on the weapon first, because the weapon is found through
            // the binding that the next action releases.
            AddAction(ActionCode(MarkWeaponThrower));
            // The weapon is released into its "thrown" state with the given offset and facing.
            AddAction(new ReleaseBindingCharacter("Weapon", "thrown", 16, -24, 1, FacingDirection.RIGHT));
            AddTriggerOnce("regain control");
            AddCondition(COND_REGAIN_CONTROL_FLAG);
            AddCondition(IsHumanControlled);
            AddAction(ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES_ACTIONS));
            ChangeStateWhenAnimEnd("stand");

            ComposeState("HUMAN_PARRY", "action", GetStateDef("parry"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            // The parry flags are refreshed every frame of the parry.
            AddTriggerInfinite("parry flags");
            AddCondition(Always);
            AddAction(ActionCode(Code.SetParryStateFlags));
            // After 0.1 s every action type may cancel the parry, which is the counter window; the
            // parry itself ends at 0.4 s or when its animation ends.
            AddTriggerOnce("counter");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.1f));
            AddAction(ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES_ACTIONS));
            AddTriggerOnce("end");
            AddCondition(Or(COND_ANIM_END, COND_IS_STATETIME_GREATER_THAN(0.4f)));
            AddAction(new RequestState("stand"));

            ComposeState("HUMAN_AIR_PARRY", "action", GetStateDef("air_parry"), PHYSIC_AIR);
            AddPermittedTypes("attack", "sp_attack");
            AddStartAction(ACT_STOP_VEL_X);
            // An air parry stops X and lifts the character at 90.
            AddStartAction(ACT_SET_VEL_Y(-90f));
            AddTriggerInfinite("parry flags");
            AddCondition(Always);
            AddAction(ActionCode(Code.SetParryStateFlags));
            ChangeStateWhenLand("land");

            // Up is -1 and down +1 in depth.
            DefineEvade("HUMAN_EVADE_UP", "evade_up", -1f);
            DefineEvade("HUMAN_EVADE_DOWN", "evade_down", 1f);

            // A failed grab is a damage state; it ends at 0.5 s or when its animation ends.
            ComposeState("HUMAN_GRAB_FAIL", "damage", GetStateDef("grab_fail"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("end");
            AddCondition(Or(COND_ANIM_END, COND_IS_STATETIME_GREATER_THAN(0.5f)));
            AddAction(new RequestState("stand"));

            ComposeState("HUMAN_GRAB_FAIL_AIR", "damage", GetStateDef("grab_fail_air"), PHYSIC_AIR);
            ChangeStateWhenLand("land");

            // The escape throws the character into the air, safe from normal hits until it lands.
            ComposeState("HUMAN_GRAB_ESCAPE", "action", GetStateDef("grab_escape"), PHYSIC_AIR);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            ChangeStateWhenLand("land");

            ComposeState("HUMAN_TAUNT", "action", GetStateDef("taunt"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_CPU_AUTO_FACE_ENEMY);
            ChangeStateWhenAnimEnd("stand");
        }

        private void DefineJump(string aStateName, string aAnimation, float aForwardScale)
        {
            ComposeState(aStateName, "action", GetStateDef(aAnimation), PHYSIC_AIR);
            // Attacks and specials may be done during the jump.
            AddPermittedTypes("attack", "sp_attack");
            AddStartAction(ACT_SET_JUMP_VEL_BY_TIME(0.75f));
            // The forward speed is the walk speed times the scale: 90 for forward and -90 for
            // backwards with the default of 60, and 0 for up.
            AddStartAction(ACT_SET_VEL_X(VarNum("_pl_wlk_spd", 60f).Multiply(Num(aForwardScale))));
            // A human holding up gets a depth speed of -30 and one holding down +30; the CPU, or a
            // human holding neither, gets no depth speed.
            AddStartAction(ActionIfElse(And(IsHumanControlled, IsDownDir(PadDir.UP)), ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(-0.5f))),
                                        ActionIfElse(And(IsHumanControlled, IsDownDir(PadDir.DOWN)), ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(0.5f))), ACT_STOP_VEL_Z)));
            AddStartAction(ActionIf(IsHumanControlled, ACT_DISABLE_TEMP_FLAG(Code.FLAG_DONT_FALL)));
            AddStartAction(ACT_MAKE_FLOOR_EFFECT(GameField.GROUND_EFFECT_TYPE.STEP_JUMP));
            ChangeStateWhenLand("land");
        }

        private void DefineEvade(string aStateName, string aAnimation, float aDepthDirection)
        {
            ComposeState(aStateName, "action", GetStateDef(aAnimation), PHYSIC_STAND);
            AddStartAction(ACT_STOP_VEL_X);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            // The depth speed is twice the walk speed: -120 for up and +120 for down with the
            // default of 60.
            AddStartAction(ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(2f * aDepthDirection))));
            AddTriggerOnce("end");
            AddCondition(Or(COND_ANIM_END, COND_IS_STATETIME_GREATER_THAN(0.3f)));
            // The evade stops all walking speed before asking for "stand", so no slide carries
            // into the next state.
            AddAction(ACT_STOP_WALK_VEL);
            AddAction(new RequestState("stand"));
        }

        /// <summary>
        /// Walking into an enemy standing on the floor grabs it (the grab state of this character's dictionary).
        /// </summary>
        private static void CreateWalkGrab(GameCharacter o)
        {
            if (o.HasStateKey("grab"))
            {
                // The grab uses the "grab" state of the character's own dictionary; characters
                // without that key get no grab.
                new CustomActions.CreateGrab(o.StateDictionary["grab"], true, false).Apply(o);
            }
        }

        /// <summary>
        /// A walk against a wall or a limit: no move for a while.
        /// </summary>
        private static bool IsWalkBlocked(GameCharacter o)
        {
            // All three times must pass 0.5 s, so a fresh walk or a walk that still moves on
            // either axis is not blocked.
            return o.StateTime > 0.5f && o.UnmovedTime.X > 0.5f && o.UnmovedTime.Z > 0.5f;
        }

        private static void StartChase(GameCharacter o)
        {
            // The chase is turned on before facing, so the turn uses the chase target.
            o.UseChase = true;
            o.FaceToChase();
        }

        /// <summary>
        /// Walks to the chase position itself (an order may only set the position, Cutscene.Actions.ActingMoveToOther).
        /// </summary>
        private static void StartFreeChase(GameCharacter o)
        {
            // Free mode is set for command walks, whose position may come from a cutscene order.
            o.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
        }

        private static void StopChase(GameCharacter o)
        {
            o.UseChase = false;
        }

        private static void RequestNextJump(GameCharacter o)
        {
            // The pre-jump stores the jump name; "jump_up" is used if the property is missing.
            o.RequestState(o.GetProperty(Code.P_NEXT_JUMP, "jump_up"));
        }

        private static void MarkWeaponThrower(GameCharacter o)
        {
            GameCharacter lWeapon = o.GetBindingCharacter("Weapon");
            if (lWeapon != null)
            {
                // The weapon keeps its thrower as ID_GUILTY; with no weapon bound nothing happens.
                lWeapon.MemorizeId(Code.ID_GUILTY, o.Id);
            }
        }
        #endregion

        #region Damage states
        private void DefineHumanDamageStates()
        {
            ComposeState("HUMAN_DAMAGE_STAND", "damage", GetStateDef("dmg_ground_high_front"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_VEL_Z);
            AddTriggerOnce("stop push");
            // The push stops at "_hit_push_time" (0.1 s by default) and the character recovers at
            // "_hit_affect_time" (0.25 s by default), both read from the character.
            AddCondition(COND_IS_STATETIME_GREATER_THAN_NUM("_hit_push_time", 0.1f));
            AddAction(ACT_STOP_VEL_X);
            AddTriggerOnce("recover");
            AddCondition(COND_IS_STATETIME_GREATER_THAN_NUM("_hit_affect_time", 0.25f));
            AddAction(new RequestState("stand"));

            ComposeState("HUMAN_DAMAGE_AIR", "damage", GetStateDef("dmg_air_high_front"), PHYSIC_AIR);
            AddDamageAirTriggers();
            // An air recovery needs life, no floor under the character, at least 0.2 s in the
            // state and the recovery command.
            AddTriggerInfinite("air recovery");
            AddCondition(COND_HAS_LIFE);
            AddCondition(Not(COND_IS_OVER_FLOOR));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.2f));
            AddCondition(CondCode(Code.Specifics.CmdAirRecovery));
            AddAction(new RequestState("air_recovery"));
            AddTriggerOnce("land");
            AddCondition(COND_FALL_TO_FLOOR);
            // Either rebound flag bounces the character off the floor once before it lies down;
            // otherwise it lies at once.
            AddAction(ActionIfElse(Or(new IsTempFlagEnabled("_rebound"), new IsTempFlagEnabled(Code.FLAG_MUST_REBOUND)),
                                   new RequestState("damage_air_rebound"),
                                   new RequestState("damage_air_land")));

            ComposeState("HUMAN_DAMAGE_AIR_REBOUND", "damage", GetStateDef(null), PHYSIC_AIR);
            // The bounce speed is clamped by Code.Specifics, then X is halved.
            AddStartAction(ActionCode(Code.Specifics.HumanClampFloorBounceVel));
            AddStartAction(new VelScaleX(0.5f));
            AddStartAction(ACT_MAKE_FLOOR_EFFECT(GameField.GROUND_EFFECT_TYPE.BODY_FALL));
            AddDamageAirTriggers();
            AddTriggerOnce("land");
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(new RequestState("damage_air_land"));

            // Lying on the floor: rises while alive, else blinks and dies (or stays as a corpse).
            ComposeState("HUMAN_DAMAGE_AIR_LAND", "damage", GetStateDef(null));
            // Lying sets the floor physic instead of stand or air, so the stand auto fall and the
            // air fall-out rules do not run here.
            AddStartAction(new SetProperty(Code.PROPERTY_PHYSIC, Code.PHYSIC_FLOOR));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            // The lying animation follows the "_faceup" flag.
            AddStartAction(ActionIfElse(new IsFlagEnabled("_faceup"), new SetAnim("lying_back"), new SetAnim("lying_front")));
            AddStartAction(ACT_MAKE_FLOOR_EFFECT(GameField.GROUND_EFFECT_TYPE.BODY_FALL));
            // While the character is dead, the dead time and the body explosion check run every
            // frame.
            AddTriggerInfinite("dead");
            AddCondition(Not(COND_HAS_LIFE));
            AddAction(ActionCode(Code.UpdateDeadTime));
            AddAction(ActionCode(Code.TryBodyExplode));
            // A dead character blinks from 1 s unless it keeps its corpse; in versus mode neither
            // the blink nor the death happen.
            AddTriggerOnce("dead blink");
            AddCondition(Not(COND_HAS_LIFE));
            AddCondition(Not(new IsFlagEnabled("_keep_corpse")));
            AddCondition(Not(CondCode(Code.Utils.IsVsMode)));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1f));
            AddAction(ACT_ENABLE_TEMP_FLAG("_deading_blink"));
            // At 2 s a dead character drops its items and is removed, unless "_keep_corpse" keeps
            // the body.
            AddTriggerOnce("die");
            AddCondition(Not(COND_HAS_LIFE));
            AddCondition(Not(CondCode(Code.Utils.IsVsMode)));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(2f));
            AddAction(ACT_CREATE_CORPSE_AND_DIE);
            // A living character rises after 0.5 s, unless it is playing dead.
            AddTriggerOnce("rise");
            AddCondition(COND_HAS_LIFE);
            AddCondition(Not(CondCode(Code.Utils.IsPlayAsDead)));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.5f));
            AddAction(new RequestState("rise"));

            ComposeState("HUMAN_RISE", "damage", GetStateDef("rise"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            AddStartAction(ActionCode(Code.Utils.ResetHardToPunishValues));
            AddStartAction(ActionCode(Code.AI.BackToStandAction));
            AddTriggerOnce("end");
            AddCondition(COND_ANIM_END);
            // Characters of the player team get one second of invincibility when they stand up;
            // others get none.
            AddAction(RequestStateWithActions(Str("stand"), ActionIf(CondCode(Code.IsPlayerTeam), ACT_SET_INVINCIBLE_TIME(1f))));

            ComposeState("HUMAN_AIR_RECOVERY", "action", GetStateDef("jump_up"), PHYSIC_AIR);
            AddPermittedTypes("attack", "sp_attack");
            // An air recovery lifts the character at 120, blinks it briefly and permits attacks
            // until landing.
            AddStartAction(ACT_SET_VEL_Y(-120f));
            AddStartAction(ActionCode(Code.MakeTinyBlink));
            ChangeStateWhenLand("land");

            ComposeState("HUMAN_OUTSIDE_DEATH", "damage", GetStateDef("dmg_air_high_front"));
            // The death voice plays only if the character still had life; the order matters,
            // because _life is set to 0 on the next start action.
            AddStartAction(ActionIf(COND_HAS_LIFE, ActionCode(PlayDramaticDeathVoice)));
            AddStartAction(new SetNum("_life", 0f));
            AddStartAction(new SetFlag("_almost_dead", true));
            // "_ignore_all_limits" also turns off IsFallenOut, so the fall-out trigger does not
            // request this state again.
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_all_limits"));
            AddTriggerOnce("die");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1f));
            AddAction(ACT_CHARACTER_KILL);
        }

        private void AddDamageAirTriggers()
        {
            // While hit in the air, the character is kept on screen when the rule allows, and the
            // final process runs every frame.
            AddTriggerInfinite("keep on screen");
            AddCondition(CondCode(Code.Specifics.RuleForKeepOnScreen));
            AddAction(ActionCode(Code.TryKeepOnScreen));
            AddTriggerInfinite("final process");
            AddCondition(Always);
            AddAction(ActionCode(Code.Specifics.HumanDamageAirFinalProcess));
        }

        private static void PlayDramaticDeathVoice(GameCharacter o)
        {
            Code.Effects.PlayDeathVoice(o, true);
        }
        #endregion

        #region Acting states
        private void DefineHumanActingStates()
        {
            // These four states only stand still with AI disabled; NPC_FIXED and NPC_ACTING keep
            // whatever animation is set on them.
            DefineNpcState("NPC_DO_NOTHING", "stand");
            DefineNpcState("NPC_FIXED", null);
            DefineNpcState("NPC_ACTING", null);
            DefineNpcState("HUMAN_AFRAID", "afraid");

            // Every frame the NPC faces the main player and follows the screen.
            DefineNpcState("NPC_FOLLOW_SCROLL", "stand");
            AddTriggerInfinite("follow");
            AddCondition(Always);
            AddAction(ActionCode(Code.Utils.FaceToMainPlayer));
            AddAction(ActionCode(Code.Utils.NpcFollowScreen));

            // The NPC walks to the screen's center under Code.Utils control, ignoring walls.
            ComposeState("NPC_FOLLOWING_CENTER_X", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddTriggerInfinite("move");
            AddCondition(Always);
            AddAction(ActionCode(Code.Utils.NpcMoveToCenterUpdate));

            // Both door states walk into the depth and then hide the character.
            DefineEnterDoorState("NPC_ENTER_TO_NORTH_WARP");
            DefineEnterDoorState("NPC_ENTER_TO_BACK_DOOR");

            // Walks of cutscenes (Code.Utils.SetFollowDestination and the end of stage) up to the chase position.
            ComposeState("HUMAN_COMMAND_WALK", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            // The free chase is set before the cutscene walk starts, so the walk goes to the chase
            // position that was set.
            AddStartAction(ActionCode(StartFreeChase));
            AddStartAction(ActionCode(Code.ActionStartHumanCutsceneWalk));
            AddTriggerInfinite("walk");
            AddCondition(Always);
            AddAction(ActionCode(Code.UpdateHumanCommandWalk));

            // This state differs from HUMAN_COMMAND_WALK only in how the walk starts: it targets
            // the end spot instead of a free chase.
            ComposeState("HUMAN_COMMAND_WALK_TO_END_SPOT", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ActionCode(Code.ActionHumanStartWalkingToEndSpot));
            AddStartAction(ActionCode(Code.ActionStartHumanCutsceneWalk));
            AddTriggerInfinite("walk");
            AddCondition(Always);
            AddAction(ActionCode(Code.UpdateHumanCommandWalk));

            // The character leaves past walls and camera limits and is removed after 3 s.
            ComposeState("HUMAN_COMMAND_LEAVE_ARENA", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            AddTriggerInfinite("leave");
            AddCondition(Always);
            AddAction(ActionCode(Code.ActionLeaveUpdate));
            AddTriggerOnce("gone");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(3f));
            AddAction(ACT_CHARACTER_KILL);

            ComposeState("HUMAN_COMMAND_BREAK_DOOR", "action", GetStateDef("attack_1"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("break");
            // The door event fires once, on the HitRefresh animation flag or after 0.2 s.
            AddCondition(Or(COND_HIT_REFRESH_FLAG, COND_IS_STATETIME_GREATER_THAN(0.2f)));
            AddAction(ActionCode(PerformBreakDoorEvent));
            ChangeStateWhenAnimEnd("stand");

            // The state waits with AI disabled; only "basic" moves are permitted, and it faces the
            // level's direction.
            ComposeState("HUMAN_END_WAIT_ORDERS", "", GetStateDef("stand"), PHYSIC_STAND);
            AddPermittedTypes("basic");
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ActionCode(StopChase));
            AddStartAction(ActionCode(Code.FaceToLevelDirection));

            ComposeState("HUMAN_END_BIG_JUMP", "action", GetStateDef("jump_forward"), PHYSIC_AIR);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ActionCode(Code.FaceToLevelDirection));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            // A VelY of -400 makes a high jump, with X at twice the walk speed (120 by default).
            AddStartAction(ACT_SET_VEL_Y(-400f));
            AddStartAction(ACT_SET_VEL_X(VarNum("_pl_wlk_spd", 60f).Multiply(Num(2f))));
            AddStartAction(ACT_STOP_VEL_Z);
            ChangeStateWhenLand("land");
        }

        /// <summary>
        /// A still state of cutscenes: no AI, no moves but the ones of a free character ("basic").
        /// </summary>
        private void DefineNpcState(string aStateName, string aAnimation)
        {
            // Every NPC state permits only "basic", has no AI, stands still and ends any chase.
            ComposeState(aStateName, "", GetStateDef(aAnimation), PHYSIC_STAND);
            AddPermittedTypes("basic");
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ActionCode(StopChase));
        }

        private void DefineEnterDoorState(string aStateName)
        {
            ComposeState(aStateName, "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG(Code.FLAG_DISABLED_AI));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_STOP_VEL_X);
            // The character walks away in depth at -30 (half of the default walk speed) for 1 s.
            AddStartAction(ACT_SET_VEL_Z(VarNum("_pl_wlk_spd", 60f).Multiply(Num(-0.5f))));
            AddTriggerOnce("inside");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1f));
            AddAction(ACT_STOP_WALK_VEL);
            // The character is hidden instead of killed, and the stand animation is set so it does
            // not walk in place while hidden.
            AddAction(new SetFlag("_not_visible", true));
            AddAction(new SetAnim("stand"));
        }

        private static void PerformBreakDoorEvent(GameCharacter o)
        {
            // The event index is read from "_temp_event_index"; without it, event 0 is performed.
            StagePlayer.Inst.PerformEvent((int)o.GetNum("_temp_event_index", 0f));
        }
        #endregion

        #region Entry states
        private void DefineHumanEntryStates()
        {
            ComposeState("HUMAN_ENTRY_FAST_WALK", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            // The entry walk goes at twice "_wlk_spd" (120 by default); it ends after 0.25 s, once
            // the character is on screen.
            AddStartAction(ACT_SET_VEL_X(VarNum("_wlk_spd", 60f).Multiply(Num(2f))));
            AddTriggerOnce("inside");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.25f));
            AddCondition(Not(CondCode(IsOutOfScreen)));
            AddAction(new RequestState("stand"));

            // Jump on: VelY -240 with X at 90 and no depth. From the back: -300, X 30 and depth
            // +60. From the front: the same, with depth -60.
            DefineEntryJump("HUMAN_ENTRY_JUMP_ON", -240f, 1.5f, 0f, ActionVoid);
            DefineEntryJump("HUMAN_ENTRY_JUMP_FROM_BACK", -300f, 0.5f, 1f, ActionCode(Code.Utils.MakeEffectWhenJumpFromBackPoint));
            DefineEntryJump("HUMAN_ENTRY_JUMP_FROM_FRONT", -300f, 0.5f, -1f, ActionVoid);

            ComposeState("HUMAN_ENTRY_JUMP_FROM_POINT", "action", GetStateDef("jump_forward"), PHYSIC_AIR);
            AddFlags("_use_initial_vel", "_use_initial_altitude");
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            // The stored offset and speed are applied once, on the first check of the state.
            AddTriggerOnce("initial velocity");
            AddCondition(Always);
            AddAction(ActionCode(Code.Utils.ApplyFirstOffsetAndVel));
            // Landing counts only after 0.1 s, so a jump that starts at floor height is not ended
            // at once.
            ChangeStateWhenLand("land", COND_IS_STATETIME_GREATER_THAN(0.1f));

            ComposeState("HUMAN_ENTRY_FROM_BACK_DOOR", "action", GetStateDef("walk"), PHYSIC_STAND);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_walls"));
            AddStartAction(ACT_STOP_VEL_X);
            AddStartAction(ACT_SET_VEL_Z(VarNum("_wlk_spd", 60f).Multiply(Num(0.5f))));
            // The back-door entry walks in depth at +30 and becomes "stand" after 0.75 s.
            ChangeStateByStateTime("stand", 0.75f);

            // The wait ends when Code.AI finds the opponent near; the screen wait ends once the
            // character is on screen.
            ComposeState("HUMAN_ENTRY_WAIT_NEAR", "action", GetStateDef("stand"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("near");
            AddCondition(CondCode(Code.AI.CondNearToOpponent));
            AddAction(new RequestState("stand"));

            ComposeState("HUMAN_ENTRY_WAIT_SCREEN", "action", GetStateDef("stand"), PHYSIC_STAND);
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("on screen");
            AddCondition(Not(CondCode(IsOutOfScreen)));
            AddAction(new RequestState("stand"));
        }

        private void DefineEntryJump(string aStateName, float aVelY, float aForwardScale, float aDepthDirection, IAction<GameCharacter> aStartAction)
        {
            ComposeState(aStateName, "action", GetStateDef("jump_forward"), PHYSIC_AIR);
            // The caller's action runs first (ActionVoid for no action), then the camera flag and
            // the speeds are set.
            AddStartAction(aStartAction);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_ignore_camera_limits"));
            AddStartAction(ACT_SET_VEL_Y(aVelY));
            AddStartAction(ACT_SET_VEL_X(VarNum("_wlk_spd", 60f).Multiply(Num(aForwardScale))));
            // The depth speed uses a fixed 60 per unit of direction, not "_wlk_spd" as X does.
            AddStartAction(ACT_SET_VEL_Z(aDepthDirection * 60f));
            ChangeStateWhenLand("land");
        }

        private static bool IsOutOfScreen(GameCharacter o)
        {
            // Wrapped in a method of this class so it can be passed to CondCode.
            return Code.Utils.IsOutOfScreen(o);
        }
        #endregion
    }
}
