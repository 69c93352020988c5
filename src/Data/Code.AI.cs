/*
 * Turns an AI decision type, usually drawn at random from a per-character reaction list, into a
 * concrete action for a game character: requesting a named state, adding a wait timer, or setting
 * a free chase target. PerformDecision is the hub; the Perform*Reaction methods pick a decision
 * for a distance band and send it through it. TryPerformState and TryPerformStateLiteral gate
 * every state request on the character not being linked to another and on the state being
 * permitted. Successful decisions are recorded in the P_LAST_AI_DECISION property. The remaining
 * helpers cover patience, safe rising, attack licences, danger memory, auto combos and food
 * seeking, reading the shared StagePlayer, GameSession, CommonData and Globals singletons.
 */
using DorteRia;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using BeatEmUpGame.Scripts;

namespace BeatEmUpGame.Data
{
    public static partial class Code
    {
        public static partial class AI
        {
            /// <summary>
            /// Returns true when the decision counts as taken and false when it was blocked or fell
            /// through; on false the last-decision property is set to "---". Standing characters
            /// get the full decision table. Non-standing characters can only try aerial attacks for
            /// ATTACK, or, with a pending walk movement request, the movement subset.
            /// </summary>
            public static bool PerformDecision(GameCharacter c, DECISION_TYPE aType, DISTANCE_TYPE aDistance = DISTANCE_TYPE.ANY)
            {
                // Player-team characters decide nothing unless the stage is in its PLAY state; the
                // passive-mode and reach-place checks stop every character.
                if(Code.IsPlayerTeam(c) && StagePlayer.Inst.State != StagePlayer.STATE.PLAY) return false;
                if(StagePlayer.Inst.PassiveMode) return false;
                if(c.IsFlagEnabled(FLAG_TRYING_TO_REACH_PLACE)) return false;
                // The override flag bypasses this, and so does any explicit distance: the close,
                // mid, far, side and danger reactions pass their band, while the going-out and
                // winning reactions pass ANY and are therefore dropped mid-walk.
                if(!c.IsAnyFlagEnabled(AI_FLAG_OVERRIDE_FREQUENCY_DECISIONS) && c.IsStateEquals("walk") && aDistance == DISTANCE_TYPE.ANY) return false;  //Evita que un enemigo este cambiando de estados constantemente mientras camina.

                // A smart-action behaviour gets the first say; if it queued a next state the
                // decision is done, otherwise the requested type still runs below.
                if(aType == DECISION_TYPE.SMART_ACTION && c.HasBehavior(AI_BEHAVIOR_SMART_ACTION))
                {
                    c.PerformBehavior(AI_BEHAVIOR_SMART_ACTION);
                    if(c.HasNextState()) return true;
                }

                // Stand branch. Cases that only add a wait timer or set a chase target break out
                // of the switch and fall through to the walk check below rather than returning.
                if(CharacterStateDefinitions.COND_IS_PHYSIC_STAND.IsTrue(c))
                {
                    switch(aType)
                    {
                        // A taunt that cannot be requested becomes a half-second wait instead.
                        case DECISION_TYPE.TAUNT: if(TryPerformState(c, "taunt")) { c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } else Wait(c, 0.5f); break;
                        case DECISION_TYPE.TINY_WAIT: if(c.IsAnyFlagEnabled(AI_FLAG_OVERRIDE_FREQUENCY_DECISIONS)) { Wait(c, 0f); } else { Wait(c, c.Rnd.GetFloatBetween(0.25f, 0.5f)); } break;
                        case DECISION_TYPE.WAIT: Wait(c, c.Rnd.GetFloatBetween(0.5f, 2f)); break;
                        case DECISION_TYPE.WAIT_LONG: Wait(c, c.Rnd.GetFloatBetween(2f, 3f)); break;
                        // The SEEK_* and STALK_* cases pass true to the spot selectors, while the
                        // MOVE_TO_* cases below pass false to the same selectors.
                        case DECISION_TYPE.SEEK_CLOSE_ATTACK: Code.ActionCpuSelectNearAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_MID_ATTACK: Code.ActionCpuSelectMidAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_FAR_ATTACK: Code.ActionCpuSelectFarAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_FREE_SIDE: Code.ActionCpuSelectFreeSideSpot(c, true); break;
                        case DECISION_TYPE.STALK_FRONT: Code.ActionCpuSelectStalkSpot(c, true); break;
                        case DECISION_TYPE.STALK_BACK: Code.ActionCpuSelectStalkBackSpot(c, true); break;
                        case DECISION_TYPE.EVADE_ATTACK_LINE: Code.ActionCpuSelectFleeSpot(c, false); break;
                        case DECISION_TYPE.RANDOM_WALK: Code.ActionCpuSelectRandomWalkSpot(c); break;
                        case DECISION_TYPE.ATTACK:
                            // With the disable_ai_attacks global set, ATTACK requests nothing and
                            // falls through to the walk check.
                            if(!Globals.GetGlobalBool("disable_ai_attacks", false))
                            { 
                                switch(aDistance)
                                {
                                    // Each distance band maps to its own state key; a successful
                                    // request resets attack temptation and records the decision.
                                    // DANGER has no case here, so ATTACK with that distance
                                    // requests no attack state.
                                    case DISTANCE_TYPE.CLOSE: if(TryPerformState(c, "close_attack")) { Code.ActionCpuResetAttackTemptation(c); c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } break;
                                    case DISTANCE_TYPE.MID: if(TryPerformState(c, "mid_attack")) { Code.ActionCpuResetAttackTemptation(c); c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } break;
                                    case DISTANCE_TYPE.FAR: if(TryPerformState(c, "far_attack")) { Code.ActionCpuResetAttackTemptation(c); c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } break;
                                    case DISTANCE_TYPE.ANY: if(TryPerformState(c, "free_attack")) { Code.ActionCpuResetAttackTemptation(c); c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } break;
                                    case DISTANCE_TYPE.SIDE: if(TryPerformState(c, "side_attack")) { Code.ActionCpuResetAttackTemptation(c); c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true; } break;
                                }
                            }
                            break;
                        case DECISION_TYPE.MOVE_TO_SIDE_FRONT: Code.ActionCpuSelectStalkSpot(c, false); break;
                        case DECISION_TYPE.MOVE_TO_CLOSE: Code.ActionCpuSelectNearAttackSpot(c, false); break;
                        case DECISION_TYPE.MOVE_TO_MID: Code.ActionCpuSelectMidAttackSpot(c, false); break;
                        case DECISION_TYPE.MOVE_TO_FAR: Code.ActionCpuSelectFarAttackSpot(c, false); break;
                        case DECISION_TYPE.MOVE_TO_SAFE_POS: Code.ActionCpuSelectRandomWalkSpot(c); break;
                        case DECISION_TYPE.TINY_MOVE_UP: PerformTinyMoveUp(c); break;
                        case DECISION_TYPE.TINY_MOVE_DOWN: PerformTinyMoveDown(c); break;
                        // Free chase point 48 units opposite to DirectionValue in X and 30 units
                        // up or down in Z at random (plus or minus 15 times 2), at 1.2 times walk
                        // speed; the same settings PerformTinyDiagonalEscape applies.
                        case DECISION_TYPE.TINY_DIAGONAL_ESCAPE: c.SetChaseMode(GameCharacter.CHASE_MODE.FREE); c.SetChasePosition(c.X - c.DirectionValue * 48, c.Y, c.Z + (c.Rnd.GetBool() ? 15 : -15) * 2); c.ChasePositionOffset = Vector3D.Zero; c.SetChaseVel(Code.GetWalkVel(c) * 1.2f); c.SetChaseVelScale(1f); c.ChaseZScale = 1f; break;
                        case DECISION_TYPE.TINY_MOVE_BACK: PerformTinyMoveBack(c); break;
                        case DECISION_TYPE.TINY_MOVE_FORWARD: PerformTinyMoveForward(c); break;
                        // The custom attack variants below also require attacks to be enabled and
                        // a current CPU enemy.
                        case DECISION_TYPE.CUSTOM: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(TryPerformState(c, "ai_custom")) return true; break;
                        case DECISION_TYPE.CUSTOM_2: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(TryPerformState(c, "ai_custom_2")) return true; break;
                        case DECISION_TYPE.CUSTOM_3: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(TryPerformState(c, "ai_custom_3")) return true; break;
                        case DECISION_TYPE.CUSTOM_4: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(TryPerformState(c, "ai_custom_4")) return true; break;
                        case DECISION_TYPE.CUSTOM_ATTACK: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(!Globals.GetGlobalBool("disable_ai_attacks", false) && Code.AI.HasTarget(c) && TryPerformState(c, "ai_custom_attack")) return true; break;
                        case DECISION_TYPE.CUSTOM_ATTACK_2: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(!Globals.GetGlobalBool("disable_ai_attacks", false) && Code.AI.HasTarget(c) && TryPerformState(c, "ai_custom_attack_2")) return true; break;
                        case DECISION_TYPE.CUSTOM_ATTACK_3: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(!Globals.GetGlobalBool("disable_ai_attacks", false) && Code.AI.HasTarget(c) && TryPerformState(c, "ai_custom_attack_3")) return true; break;
                        case DECISION_TYPE.CUSTOM_ATTACK_4: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); if(!Globals.GetGlobalBool("disable_ai_attacks", false) && Code.AI.HasTarget(c) && TryPerformState(c, "ai_custom_attack_4")) return true; break;
                        // In the stand branch NONE succeeds without requesting any state or timer.
                        case DECISION_TYPE.NONE: c.SetProperty(P_LAST_AI_DECISION, aType.ToString()); return true;    //Retorna true para que no se interrumpa ningún test
                    }

                    // Any case that broke out (a wait, a chase target or a failed state request)
                    // still returns true if the character now needs to walk, whether or not the
                    // walk state was accepted.
                    if(Code.ConditionNeedToWalk(c))
                    {
                        TryPerformState(c, "walk");
                        c.SetProperty(P_LAST_AI_DECISION, aType.ToString());
                        return true;
                    }
                }
                else
                if(aType == DECISION_TYPE.ATTACK)
                {
                    // Not standing: aerial attacks only for ANY or MID distance. Two random bools
                    // choose one of three orderings of the air states, and within an ordering the
                    // first state that is accepted ends the decision.
                    if(!Globals.GetGlobalBool("disable_ai_attacks", false))
                        if(aDistance == DISTANCE_TYPE.ANY || aDistance == DISTANCE_TYPE.MID)  //Ataque aéreo
                    {
                        if(c.Rnd.GetBool())
                        {
                            if(TryPerformState(c, "air_attack")) return true;
                            if(TryPerformState(c, "air_down_attack")) return true;
                        }
                        else
                        if(c.Rnd.GetBool())
                        {
                            if(TryPerformState(c, "air_jump")) return true;
                            if(TryPerformState(c, "air_down_attack")) return true;
                            if(TryPerformState(c, "air_attack")) return true;
                        }
                        else
                        {
                            if(TryPerformState(c, "air_down_attack")) return true;
                            if(TryPerformState(c, "air_attack")) return true;
                        }

                        c.SetProperty(P_LAST_AI_DECISION, aType.ToString());
                    }
                }
                else
                if(c.IsTempFlagEnabled(FLAG_WALK_AI_MOVEMENT_REQUEST))
                {
                    // Not standing and not attacking: a pending walk movement request lets
                    // movement-type decisions add a wait or set a chase target. The request flag
                    // is cleared only when one of them ran, so any other type leaves it set for a
                    // later decision.
                    bool nextTryActionPerformed = true;

                    switch(aType)
                    {
                        case DECISION_TYPE.TINY_WAIT: Wait(c, c.Rnd.GetFloatBetween(0.25f, 0.5f)); break;
                        case DECISION_TYPE.WAIT: Wait(c, c.Rnd.GetFloatBetween(0.5f, 2f)); break;
                        case DECISION_TYPE.WAIT_LONG: Wait(c, c.Rnd.GetFloatBetween(2f, 3f)); break;
                        case DECISION_TYPE.SEEK_CLOSE_ATTACK: Code.ActionCpuSelectNearAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_MID_ATTACK: Code.ActionCpuSelectMidAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_FAR_ATTACK: Code.ActionCpuSelectFarAttackSpot(c, true); break;
                        case DECISION_TYPE.SEEK_FREE_SIDE: Code.ActionCpuSelectFreeSideSpot(c, true); break;
                        case DECISION_TYPE.STALK_FRONT: Code.ActionCpuSelectStalkSpot(c, true); break;
                        case DECISION_TYPE.STALK_BACK: Code.ActionCpuSelectStalkBackSpot(c, true); break;
                        case DECISION_TYPE.EVADE_ATTACK_LINE: Code.ActionCpuSelectFleeSpot(c, false); break;
                        case DECISION_TYPE.RANDOM_WALK: Code.ActionCpuSelectRandomWalkSpot(c); break;
                        case DECISION_TYPE.TINY_MOVE_UP: PerformTinyMoveUp(c); break;
                        case DECISION_TYPE.TINY_MOVE_DOWN: PerformTinyMoveDown(c); break;
                        case DECISION_TYPE.TINY_DIAGONAL_ESCAPE: PerformTinyDiagonalEscape(c); break;
                        case DECISION_TYPE.TINY_MOVE_BACK: PerformTinyMoveBack(c); break;
                        case DECISION_TYPE.TINY_MOVE_FORWARD: PerformTinyMoveForward(c); break;

                        default: nextTryActionPerformed = false; break;
                    }

                    if(nextTryActionPerformed)
                    {
                        c.SetTempFlag(FLAG_WALK_AI_MOVEMENT_REQUEST, false);
                        c.SetProperty(P_LAST_AI_DECISION, aType.ToString());
                        return true;
                    }
                }

                // Every path that did not return reaches this, including a disabled or rejected
                // attack and failed state requests.
                c.SetProperty(P_LAST_AI_DECISION, "---");
                return false;
            }

            private static void PerformTinyMoveUp(GameCharacter c)
            {
                PerformTinyMovement(c, -1);
            }

            private static void PerformTinyMoveDown(GameCharacter c)
            {
                PerformTinyMovement(c, +1);
            }

            /// <summary>
            /// Sets a free chase target relative to the character: vDir -1 steps down in Z, +1 up,
            /// 0 only along X. When Code.Utils.IsOutOfScreen is true the step is larger and moves
            /// at a fixed 240, and the character steers relative to its CPU enemy.
            /// </summary>
            private static void PerformTinyMovement(GameCharacter c, int vDir)
            {
                c.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
                bool ouched = Code.Utils.IsOutOfScreen(c);
                bool inEnemyLine = false;
                // The line check is widened by 8, so a Z gap up to 23 counts, and it is skipped
                // when the enemy is more than 118 away in X.
                if(ouched) inEnemyLine = Code.AI.IsInEnemyLine(c, 8, 118);
                float xPos = 0;
                // X offset: vDir 0 gives 48 times DirectionValue, or 64 when ouched; vertical
                // moves get 15 times DirectionValue only when ouched and no X step otherwise.
                if(vDir == 0)xPos = (ouched ? 64f : 48f) * c.DirectionValue;
                    else if(ouched) xPos = 15 * c.DirectionValue;
                        else xPos = 0f;
                float zPos = 0;

                if(ouched)
                {
                    if(inEnemyLine) //Escapa de la línea enemiga.
                    {
                        // A forward or back move that is in line with the enemy picks a random Z
                        // side; the X offset is halved, e.g. 64 becomes 32, or 15 becomes 7.5 for
                        // a vertical move.
                        if(vDir == 0) vDir = c.Rnd.GetBool() ? -1 : 1;
                        zPos = 60 * vDir;
                        xPos *= 0.5f;
                    }
                    else
                    if(vDir != 0) //Intenta rodear a la amenaza (prioridad).
                    {
                        // Heads to the Z side away from the enemy, unless the enemy is more than
                        // 64 away in X, which flips it toward the enemy's side; the X step then
                        // becomes 64 times DirectionValue. Without an enemy the original vDir and
                        // X step remain. Ouched, not in line, with vDir 0: the Z offset stays 0.
                        var en = c.GetCpuEnemy();
                        if(en != null)
                        {
                            vDir = en.Z > c.Z ? -1 : 1;
                            if(System.Math.Abs(en.X - c.X) > 64)
                            {
                                vDir = -vDir;   //El enemigo está muy lejano en X, aprovecho y me alejo en X.
                            }
                            xPos = 64f * c.DirectionValue;
                        }
                        zPos = 60 * vDir;
                    }
                }
                else
                {
                    // On screen the Z step is 30 per unit of vDir, so 0 for the forward and back
                    // moves.
                    zPos = 30 * vDir;
                }

                c.SetChasePosition(c.X + xPos, c.Y, c.Z + zPos);
                c.ChasePositionOffset = Vector3D.Zero;

                if(ouched)  //Si esta fuera de la pantalla, aumenta su velocidad.
                {
                    c.SetChaseVel(240);
                }
                else
                {
                    c.SetChaseVel(Code.GetWalkVel(c) * 1.2f);
                }

                c.SetChaseVelScale(1f);
                // The Z scale is 0 only when vDir ends as 0, which the in-line branch never
                // leaves.
                c.ChaseZScale = (vDir == 0 ? 0 : 1);
            }

            private static void PerformTinyDiagonalEscape(GameCharacter c)
            {
                c.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
                c.SetChasePosition(c.X - c.DirectionValue * 48, c.Y, c.Z + (c.Rnd.GetBool() ? 15 : -15) * 2);
                c.ChasePositionOffset = Vector3D.Zero;
                c.SetChaseVel(Code.GetWalkVel(c) * 1.2f);
                c.SetChaseVelScale(1f);
                c.ChaseZScale = 1;
            }

            /// <summary>
            /// The calls after PerformTinyMovement set chase mode, target, offset, velocity and Z
            /// scale again, so the final target is 48 units opposite to DirectionValue at the
            /// current Z, at 1.2 times walk speed.
            /// </summary>
            private static void PerformTinyMoveBack(GameCharacter c)
            {
                PerformTinyMovement(c, 0);
                c.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
                c.SetChasePosition(c.X - c.DirectionValue * 48, c.Y, c.Z);
                c.ChasePositionOffset = Vector3D.Zero;
                c.SetChaseVel(Code.GetWalkVel(c) * 1.2f);
                c.SetChaseVelScale(1f);
                c.ChaseZScale = 1;
            }

            private static void PerformTinyMoveForward(GameCharacter c)
            {
                PerformTinyMovement(c, 0);
            }

            /// <summary>
            /// Each reaction helper picks one decision at random from the list CommonData holds for
            /// this character's AI key and band and passes that band as the distance; the close,
            /// mid, far, side and danger helpers reset attack temptation when PerformDecision
            /// returns true.
            /// </summary>
            public static void PerformCloseReaction(GameCharacter c)
            {
                if(PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetCloseReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.CLOSE)) Code.ActionCpuResetAttackTemptation(c);
            }

            public static void PerformMidReaction(GameCharacter c)
            {
                if(PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetMidReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.MID)) Code.ActionCpuResetAttackTemptation(c);
            }

            public static void PerformFarReaction(GameCharacter c)
            {
                if(PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetFarReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.FAR)) Code.ActionCpuResetAttackTemptation(c);
            }

            public static void PerformSideReaction(GameCharacter c)
            {
                if(PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetSideReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.SIDE)) Code.ActionCpuResetAttackTemptation(c);
            }

            public static void PerformDangerReaction(GameCharacter c)
            {
                if(PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetDangerReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.DANGER)) Code.ActionCpuResetAttackTemptation(c);
            }

            /// <summary>
            /// The going-out and winning reactions pass ANY and never reset temptation.
            /// </summary>
            public static void PerformGoingOutReaction(GameCharacter c)
            {
                PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetGoingOutReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.ANY);
            }

            public static void PerformWinningReaction(GameCharacter c)
            {
                PerformDecision(c, c.Rnd.Choose(CommonData.Inst.GetWinningReactionsArray(GetAIKey(c), true)), DISTANCE_TYPE.ANY);
            }

            /// <summary>
            /// Attacks the current CPU enemy only when it is within 15 in Z and not flagged to skip
            /// anti-air: first an anti-air, then a super combo, then the stored next attack or the
            /// default attack state. If none was accepted the character is sent back to
            /// PHYSIC_STAND.
            /// </summary>
            public static void PerformBestStandAttack(GameCharacter c)
            {
                var en = c.GetCpuEnemy() as GameCharacter;
                bool performed = false;
                // The super combo is tried on a coin flip, only for a story protagonist with a
                // ready SP meter and a super_combo state; an enemy whose PROPERTY_PHYSIC equals
                // PHYSIC_FLOOR cancels it.
                bool x2combo = IsStoryProtagonist(c) && IsSpMeterReady(c) && c.HasStateKey("super_combo") && c.Rnd.GetBool(0.5f);

                if(en != null && !en.IsTempFlagEnabled(AI_FLAG_DONT_ANTIAIR_THIS) && System.Math.Abs(en.Z - c.Z) <= 15)
                {
                    if(en.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_FLOOR)) x2combo = false;
                    // Anti-air is tried when the enemy's Y is more than 16 below the character's
                    // and there is no dangerous fall within 64 in front.
                    if(en.Y < c.Y - 16 && !Code.Utils.IsInFrontOfDangerousFall(c, 64))    //Si el enemigo está en el aire, realiza un anti-aéreo primero.
                        performed = TryPerformState(c, "cpu_antiair");
                    if(!performed)
                    {
                        if(x2combo)
                            performed = TryPerformStateLiteral(c, c.StateDictionary["super_combo"]);
                    }
                    // P_NEXT_ATTACK falls back to the state mapped from STATE_TYPE_ATTACK; this
                    // name and super_combo are full state names resolved through the state
                    // dictionary, hence the literal request.
                    if(!performed)
                        performed = TryPerformStateLiteral(c, c.GetProperty(P_NEXT_ATTACK, c.StateDictionary[STATE_TYPE_ATTACK]));
                }

                // Temptation resets whether or not an attack was accepted, including when there is
                // no enemy in range.
                Code.ActionCpuResetAttackTemptation(c);

                if(!performed)
                    c.RequestState(PHYSIC_STAND);
            }

            public static void StartPrepareAttackState(GameCharacter c)
            {
                // The timer length comes from GetCurrentAttackPrepareTime, and
                // IsEndAttackPreparation reads the same timer.
                c.AddTimer(TIMER_CPU_PREPARE_ATTACK, GetCurrentAttackPrepareTime(c));
            }

            /// <summary>
            /// Works with the character's own state keys, so a character lacking e.g. "taunt"
            /// simply gets false; true means the request was made, not that the state has begun.
            /// </summary>
            public static bool TryPerformState(GameCharacter c, string aState)
            {
                if(c.IsLinkedToOther) return false;
                if(!c.HasStateKey(aState)) return false;

                if(c.IsPermittedState(aState))
                {
                    c.RequestState(aState);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Takes a full state name instead of a key: it must exist in
            /// CharacterStateDefinitions, and permission is checked by the state's category rather
            /// than by its name.
            /// </summary>
            public static bool TryPerformStateLiteral(GameCharacter c, string aState)
            {
                if(c.IsLinkedToOther) return false;
                if(!CharacterStateDefinitions.Inst.DefinedStates.ContainsKey(aState)) return false;

                if(c.IsPermittedType(c.GetStateByNameLiteral(aState).GetCategory()))
                {
                    c.RequestStateLiteral(aState, false);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Needs standing physics, enough life per ConditionHasLifeForEscapeAttack and no link;
            /// on success the temp absorb-hits flag is set.
            /// </summary>
            public static bool TryDoEscapeAttack(GameCharacter c)
            {
                if(!CharacterStateDefinitions.COND_IS_PHYSIC_STAND.IsTrue(c)) return false;
                if(!Code.ConditionHasLifeForEscapeAttack(c)) return false;

                if(c.IsLinkedToOther) return false;
                if(TryPerformState(c, "escape_attack"))
                {
                    c.SetTempFlag(FLAG_ABSORB_HITS, true);
                    return true;
                }

                return false;
            }

            public static void Wait(GameCharacter c, float aTime)
            {
                // Chase movement stops while the CPU wait timer runs.
                c.SetChaseMode(GameCharacter.CHASE_MODE.NONE);
                c.AddTimer(TIMER_CPU_WAIT, aTime);
                
            }

            public static bool HasTarget(GameCharacter c)
            {
                return c.GetCpuEnemy() != null;
            }

            /// <summary>
            /// No enemy, or one with the invincible flag, means no attackable target.
            /// </summary>
            public static bool HasAttackableTarget(GameCharacter c)
            {
                var en = c.GetCpuEnemy() as GameCharacter;
                if(en == null) return false;
                if(en.IsAnyFlagEnabled(FLAG_INVINCIBLE)) return false;

                return true;
            }

            public static bool IsEndAttackPreparation(GameCharacter c)
            {
                // Player-team characters never wait for preparation.
                if(Code.IsPlayerTeam(c)) return true;

                // Preparation is over when the timer is not running or ends on this check.
                return !c.IsTimerRunning(TIMER_CPU_PREPARE_ATTACK) || c.IsTimerEndNow(TIMER_CPU_PREPARE_ATTACK);
            }

            public static float GetCurrentAttackPrepareTime(GameCharacter c)
            {
                // Scales the character's attack delay (default 0.2) by one minus the difficulty
                // and by a random factor from 0.1 to 1. Example: delay 0.2, difficulty 0.5, roll
                // 0.6 gives 0.2 × 0.5 × 0.6 = 0.06; a difficulty of 1 gives 0.
                float diffVal = 1f - GameSession.Inst.DifficultyValue;
                return c.GetNum(NUM_ATTACK_DELAY, 0.2f) * diffVal * c.Rnd.GetFloatBetween(0.1f, 1f);
            }

            internal static void ResetPatienceValue(GameCharacter o)
            {
                // Player-controlled characters keep their patience value untouched.
                if(o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER) return;

                o.SetNum(AI_NUM_PATIENCE_VALUE, 0f);
            }
            /// <summary>
            /// Each call adds 0.05 to the patience of tough CPU characters. Characters that are not
            /// enemies per IsAnEnemy try an escape attack once patience exceeds the escape limit
            /// (default 1, roughly twenty calls from zero) and restart at 0 if it is accepted;
            /// otherwise patience keeps growing.
            /// </summary>
            internal static void IncrementPatienceValue(GameCharacter o)
            {
                if(o.ControlMode == GameCharacter.CONTROL_MODE.PLAYER) return;
                if(!IsTough(o)) return;
                float value = o.GetNum(AI_NUM_PATIENCE_VALUE, 0f);

                value += 0.05f;

                if(!Code.IsAnEnemy(o))
                    if(value > o.GetNum(AI_NUM_ESCAPE_PATIENCE_LIMIT, 1))
                        if(TryDoEscapeAttack(o)) value = 0;

                o.SetNum(AI_NUM_PATIENCE_VALUE, value);
            }


            internal static bool IsTough(GameCharacter o)
            {
                // Tough when the all_enemies_tough global is set, for every player-team character,
                // or with the character-level tough flag.
                return Globals.GetGlobalBool("all_enemies_tough", false) || Code.IsPlayerTeam(o) || o.IsFlagEnabled(AI_FLAG_TOUGH, GameCharacter.FlagType.CHARACTER);
            }

            internal static bool IsBoss(GameCharacter o)
            {
                return o.IsFlagEnabled(AI_FLAG_BOSS, GameCharacter.FlagType.CHARACTER);
            }

            /// <summary>
            /// Decides whether a rising character uses ai_safe_rise. It needs active CPU AI, the
            /// tough or safe-rise flag and a CPU enemy. Player team: X gap under a per-descriptor
            /// global (default 64), Z gap under 30 and a ready SP meter. Others: X gap under the
            /// extra distance plus the enemy's attack range, Z gap under 22.5 and enough life.
            /// Example: extra 10 and an enemy range of 40 mean rising within 50 in X.
            /// </summary>
            internal static bool MustRiseWithSpecialAttack(GameCharacter o)
            {
                if(!CpuAiActive(o)) return false;
                if(!IsTough(o) && !o.IsFlagEnabled(AI_FLAG_SAFE_RISE)) return false;
                var en = o.GetCpuEnemy() as GameCharacter;
                if(en == null) return false;

                bool isPlayerTeam = Code.IsPlayerTeam(o);

                if(isPlayerTeam)
                {
                    if(System.Math.Abs(en.X - o.X) < Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_safe_rise_distance", 64)  
                                                                      && System.Math.Abs(en.Z - o.Z) < 30 
                                                                      && o.HasStateKey("ai_safe_rise") && Code.IsSpMeterReady(o))
                        return true;
                }
                else     
                {
                    if(System.Math.Abs(en.X - o.X) < o.GetNum(AI_NUM_EXTRA_H_DIST, 0) + GetAttackDist(en) 
                                                                              && System.Math.Abs(en.Z - o.Z) < 22.5
                                                                              && o.HasStateKey("ai_safe_rise") && Code.ConditionHasLifeForEscapeAttack(o))
                        return true;
                }

                return false;
            }

            private static float GetAttackDist(GameCharacter en)
            {
                // Armed enemies use the weapon range; a missing value counts as 0.
                if(Code.HasWeapon(en)) return en.GetNum(AI_NUM_ATTACK_RANGE_WITH_WEAPON, 0);
                return en.GetNum(AI_NUM_ATTACK_RANGE, 0);
            }

            /// <summary>
            /// Only requests ai_safe_rise; when it is not required the current state is left as it
            /// is.
            /// </summary>
            internal static void BackToStandAction(GameCharacter o)
            {
                if(MustRiseWithSpecialAttack(o))
                    o.RequestState("ai_safe_rise");
            }

            /// <summary>
            /// Stores this character's id as the danger attacker in each enemy's memory, for
            /// CondDangerDetected to consume.
            /// </summary>
            internal static void DoDangerousAttack(GameCharacter o)
            {
                foreach(GameCharacter en in o.GetEnemies())
                {
                    en.SetMemorizedId(ID_DANGER_ATTACKER, o.Id);
                }
            }

            internal static bool IsInEnemyLine(GameCharacter o)
            {
                return IsInEnemyLine(o, 0);
            }

            /// <summary>
            /// A hDistanceToIgnore of 0 or less disables the X cut-off; without an enemy the result
            /// is false.
            /// </summary>
            internal static bool IsInEnemyLine(GameCharacter o, int extraDistance, int hDistanceToIgnore = -1)
            {
                var en = o.GetCpuEnemy() as GameCharacter;
                if(en == null) return false;
                if(hDistanceToIgnore > 0 && System.Math.Abs(en.X - o.X) > hDistanceToIgnore) return false;
                return IsInLineWith(o, en, extraDistance);
            }

            internal static bool IsInLineWith(GameCharacter o, GameCharacter en, int extraDistance)
            {
                // Z values are truncated to ints before comparing; e.g. 10.9 and 25.2 become 10
                // and 25, a gap of 15, which is in line with extra distance 0.
                int thisZ = (int)o.Z;
                int otherZ = (int)en.Z;

                bool isInLine = System.Math.Abs(otherZ - thisZ) <= 15 + extraDistance;
                return isInLine;
            }

            internal static bool CondDangerDetected(GameCharacter o)
            {
                // The memorized attacker is cleared on every read, so a danger is reported at most
                // once; it counts only when that attacker is the current CPU enemy, and an id of 0
                // means none.
                if(!o.HasMemorizedId(ID_DANGER_ATTACKER)) return false;
                uint lastAttacker = o.GetMemorizedId(ID_DANGER_ATTACKER);
                o.ClearMemorizedId(ID_DANGER_ATTACKER);
                if(lastAttacker == 0) return false;

                if(lastAttacker == o.CpuEnemyId) return true;

                return false;
            }

            internal static bool CondNearToOpponent(GameCharacter o)
            {
                // Player-team characters always count as near. Others check player indexes 0 to 2
                // and are near when any is closer in X than the per-descriptor global (default
                // 84).
                if(Code.IsPlayerTeam(o)) return true;

                for(int i = 0; i < 3; i++)
                {
                    var pj = StagePlayer.Inst.GetPlayerByIndex(i);
                    if(pj == null) continue;

                    if(System.Math.Abs(pj.X - o.X) < Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_inital_near_x", 84))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Neutral characters skip licences. A state flagged to request a licence asks the
            /// stage for one on each call; being in the damage_air state hands it back.
            /// </summary>
            internal static void ManageAttackLicenceLogic(GameCharacter o)
            {
                if(o.Team == TEAM_NEUTRAL) return;

                if(o.IsFlagEnabled(STATE_FLAG_REQUEST_ATTACK_LICENCE, GameCharacter.FlagType.STATE))
                {
                    StagePlayer.Inst.AskForAttackLicence(o);
                    return;
                }

                if(o.CurrentState == o.GetStateByName("damage_air"))
                {
                    ReturnAttackLicence(o);
                }
            }

            internal static void ReturnAttackLicence(GameCharacter o)
            {
                StagePlayer.Inst.RefundAttackLicence(o);
            }

            /// <summary>
            /// Tough or auto-combo CPU characters chain straight into P_NEXT_ATTACK whenever it is
            /// set.
            /// </summary>
            internal static void CpuAutoComboAlways(GameCharacter o)
            {
                if(o.ControlMode == GameCharacter.CONTROL_MODE.CPU)
                {
                    if(IsTough(o) || o.IsFlagEnabled(AI_FLAG_AUTO_COMBO) || o.IsTempFlagEnabled(AI_FLAG_AUTO_COMBO))
                    {
                        string nextAtk = o.GetProperty(P_NEXT_ATTACK);
                        if(nextAtk == null) return;

                        o.RequestStateLiteral(nextAtk, false);
                    }
                }
            }

            /// <summary>
            /// The out values default to the character's own position. Returns false when NeedFood
            /// says no; otherwise takes the first food item, in manager order, with a positive life
            /// amount lying more than 16 inside both stage walls.
            /// </summary>
            internal static bool GetFoodPosIfNeeded(GameCharacter c, out int x, out int z)
            {
                x = (int)c.X;
                z = (int)c.Z;

                if(!NeedFood(c)) return false;

                foreach(GameCharacter fd in c.CurrentManager.GetGameCharactersByTeam(TEAM_ITEMS))
                {
                    if(fd == null) continue;
                    if(!fd.IsPropertyEquals(P_TYPE, TYPE_FOOD)) continue;
                    if(fd.GetNum(NUM_ITEM_LIFE_AMOUNT, 0) <= 0 || fd.IntX < StagePlayer.Inst.LeftWall + 16 || fd.IntX > StagePlayer.Inst.RightWall - 16) continue;    //descarta items que dañan o que están fuera del escenario

                    x = (int)fd.X;
                    z = (int)fd.Z;
                    return true;
                }

                return false;
            }

        }
    }
}
