/*
 * Resolves what happens when one character's attack request touches another. HumanPassiveReaction
 * accepts only HitDef requests and hands them to ProcessHumanHit. That method first settles
 * mutual-hit ties, then either routes grabs to ProcessGrab or runs the hit path. The hit path is
 * gated by CanReceiveHits, decides parries, tunes pause and damage, calls ProcessDamage to change
 * life and score, and puts the victim into a parry, armor or damage reaction with sounds and
 * effects. Weapons and breakable objects have their own passive reactions. All shared state lives
 * in flags, numbers, vars and memorized ids on the characters and in the StagePlayer, GameSession,
 * SaveData and Globals singletons, so the order of these writes and reads matters.
 */
using BeatEmUpGame.Data;
using DorteRia;
using static DorteRia.Actions.Aesthetics;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;

namespace BeatEmUpGame.Scripts
{
	/// <summary>
	/// Holds no fields of its own; every value one call leaves for a later call is stored on a
	/// GameCharacter or in a global singleton.
	/// </summary>
	public static class CharacterMethods
	{
		/// <summary>
		/// Does nothing, so in this file a touch is acted on only from the receiving side, through
		/// HumanPassiveReaction.
		/// </summary>
		public static void HumanActiveReaction(IGameCharacter aObj, IGameCharacter aOther, bool aDraw, Rectangle aCollisionArea)
		{

		}
		
		/// <summary>
		/// Both characters must be GameCharacter instances, because the results of the as casts are
		/// used without a null check.
		/// </summary>
		public static void HumanPassiveReaction(IGameCharacter aReceiver, IGameCharacter aAttacker, object otherRequest, bool aCollisionTie, Rectangle aCollisionArea)
		{
			// This is an exact type comparison, so a request whose runtime type derives from
			// HitDef is ignored just like a non-hit request.
			if (otherRequest.GetType() != typeof(HitDef)) return;
			var aggresorHit = (HitDef)otherRequest;

			var victim = aReceiver as GameCharacter;
			var aggresor = aAttacker as GameCharacter;

			// A hit whose GuiltyId equals the victim's own Id never affects that victim.
			if (aggresorHit.GuiltyId == victim.Id) return;
			
			// The friendly-fire rule is checked here before any tie handling, and CanReceiveHits
			// and CanReceiveGrabs check it again on the paths they guard.
			if (!FriendlyFireAllowed(victim, aggresor, aggresorHit)) return;

			ProcessHumanHit(victim, aggresor, aggresorHit, aCollisionTie, aCollisionArea);
		}

		/// <summary>
		/// Returns true in VS mode and for any victim that is not a player. Only a player victim
		/// can have a hit refused here.
		/// </summary>
		static bool FriendlyFireAllowed(GameCharacter victim, GameCharacter aggresor, HitDef aggresorHit)
		{
			if (GameSession.Inst.GameMode == GameSession.GAME_MODE.VS) return true;
			
			if (StagePlayer.Inst.IsPlayer(victim))
			{
				var isAggressorHuman = StagePlayer.Inst.IsPlayer(aggresor);
				// A human grabbing a human player is refused when the grab ignores airborne
				// targets, or when the grabber is not under HUMAN control.
				if (isAggressorHuman && aggresorHit.DamageType == DamageType.GRAB)
				{
					if (aggresorHit.IgnoreGrabOnAir) return false;
					if (aggresor.ControlMode != GameCharacter.CONTROL_MODE.HUMAN) return false;
				}
			
				// When the global friendly_hit is false (its default is true), a player victim
				// rejects hits from a player.
				var ffState = Globals.GetGlobalBool("friendly_hit", true);
				if (!ffState)
				{
					if (isAggressorHuman) return false;
			
					// The GuiltyId lookup also rejects hits whose touching character is not a
					// player but which are credited to one.
					var aggressorReal = StagePlayer.Inst.GetPlayerById(aggresorHit.GuiltyId);
					if (aggressorReal != null && StagePlayer.Inst.IsPlayer(aggressorReal))
					{
						return false;
					}
				}
			}

			return true;
		}
		
		/// <summary>
		/// Returns false at the first failing check. If every check passes, it returns the
		/// friendly-fire result. ProcessHumanHit calls it with swapped arguments when it tests
		/// whether the victim's own tied attack could land.
		/// </summary>
		public static bool CanReceiveHits(GameCharacter victim, GameCharacter aggresor, HitDef aggresorHit)
		{
			// A character whose TotalLifeTime is still below 0.016666668 refuses every hit.
			if (victim.TotalLifeTime < 0.016666668f) return false;
			if (StagePlayer.Inst.PassiveMode && !StagePlayer.Inst.AllowHitsOnPassiveMode) return false;

			// Counts as a parry only when a parry marker (temp flag or parry/air_parry state) is
			// present and IsPerformParry also agrees. A parrying victim skips the invulnerability
			// checks below, so the hit reaches ProcessHumanHit and can be parried there.
			var performingParry = (victim.IsTempFlagEnabled("_performed_parry") || victim.IsStateEqualsSafe("parry") || victim.IsStateEqualsSafe("air_parry"))
			                      && victim.IsPerformParry();
			if (!performingParry)
			{
				// The _inv_against_normals check is skipped only for a bomb hit on a victim with
				// _vuln_against_bombs. Any other combination applies it.
				if (!aggresorHit.IsBomb || !victim.IsAnyFlagEnabled("_vuln_against_bombs"))
				{
					if (victim.IsAnyFlagEnabled("_inv_against_normals")) return false;
				}
				if (victim.IsTimerRunning("_inv_time")) return false;
				if (victim.IsAnyFlagEnabled("_absorb")) return false;
			}

			// _hr is set on a victim by the damage branch of ProcessHumanHit. While it is enabled,
			// it blocks hits even during a parry.
			if (victim.IsAnyFlagEnabled("_hr")) return false;

			// For the story protagonist, the check below limits who can continue a hit sequence.
			// Projectile attackers, and the global enable_mix_combos_over_players, bypass it.
			if (victim.IsStoryProtagonist() && !aggresor.IsPropertyEquals("_type", "projectile")
			    && !Globals.GetGlobalBool("enable_mix_combos_over_players", false))
			{
				if (victim.IsStateEquals("damage_stand") || victim.IsStateEquals("damage_air"))
				{
					// _id_last_real_aggressor is written by ProcessDamage, so while the victim is
					// in damage_stand or damage_air, only the character that hit it last may hit
					// it again.
					if (victim.GetMemorizedId("_id_last_real_aggressor") != aggresor.Id) return false;
				}
			}
			
			return FriendlyFireAllowed(victim, aggresor, aggresorHit);
		}

		/// <summary>
		/// Every check only refuses; the grab succeeds only if all of them pass and friendly fire
		/// allows it. Both ProcessHumanHit (for tie checks) and ProcessGrab call it.
		/// </summary>
		public static bool CanReceiveGrabs(GameCharacter victim, GameCharacter aggressor, HitDef aggressorHit)
		{
			// Same fresh-spawn guard as CanReceiveHits.
			if (victim.TotalLifeTime < 0.016666668f) return false;
			// A victim that is itself holding someone through an Enemy binding, as ProcessGrab
			// creates, cannot be grabbed.
			if (victim.HasBindingCharacter("Enemy")) return false;
			if (victim.IsLinkedToOther) return false;
			// Only horizontal distance is measured. With GrabDistance 24, a gap of 30 units on X
			// refuses the grab whatever the Y or Z difference.
			if (System.Math.Abs(aggressor.X - victim.X) > aggressorHit.GrabDistance) return false;
			// An aggressor with a state change already pending cannot start a grab.
			if (aggressor.HasNextState()) return false;

			// ProcessGrab sets _gi on the grabber, so a character already in a grab cannot start
			// another.
			if (aggressor.IsAnyFlagEnabled("_gi")) return false;
			if (aggressor.IsAnyFlagEnabled("_hr")) return false;

			if (victim.IsAnyFlagEnabled("_gi")) return false;
			if (victim.IsAnyFlagEnabled("_inv_against_normals")) return false;
			if (victim.IsTimerRunning("_inv_time")) return false;
			if (victim.IsFlagEnabled("_broken_body")) return false;
			// Broken bones alone do not block a grab; Code.TooMuchExtraDamage must also return
			// true.
			if (victim.IsFlagEnabled("_broken_bones") && Code.TooMuchExtraDamage(victim)) return false;
			if (victim.IsAnyFlagEnabled("_hr")) return false;
			// An enabled _grabable flag refuses the grab, as does a running _ignore_grabs_timer
			// below.
			if (victim.IsAnyFlagEnabled("_grabable")) return false;
			if (victim.IsTimerRunning("_ignore_grabs_timer")) return false;

			if (Code.IsHyperMode(victim)) return false;

			if (victim.IsStateFlagEnabled("_ride_on_bike")) return false;

			// A hit marked IgnoreGrabOnAir can only take a victim that is grounded and close in
			// height to the grabber.
			if (aggressorHit.IgnoreGrabOnAir)
			{
				if (victim.IsPropertyEquals("_physic", "air")) return false;
				// For example, a victim at Y 100 and a grabber at Y 110 differ by 10, which
				// exceeds 8 and refuses the grab.
				if (System.Math.Abs(victim.Y - aggressor.Y) > 8f) return false;
				// A victim reeling in damage_stand from another aggressor cannot be grabbed by
				// this one.
				if (victim.IsStateEquals("damage_stand") && victim.GetMemorizedId("_id_last_real_aggressor") != aggressor.Id) return false;
			}

			// The opposite restriction: IgnoreGrabOnFloor accepts only airborne victims.
			if (aggressorHit.IgnoreGrabOnFloor)
			{
				if (!victim.IsPropertyEquals("_physic", "air")) return false;
			}

			// CPU grabbers, like story-mode hitters in CanReceiveHits, cannot take a victim that
			// is still reeling from someone else's hit.
			if (aggressor.ControlMode == GameCharacter.CONTROL_MODE.CPU)
			{
				if (victim.IsStateEquals("damage_stand") || victim.IsStateEquals("damage_air"))
				{
					if (victim.GetMemorizedId("_id_last_real_aggressor") != aggressor.Id) return false;
				}
			}
			
			// Runs last, so friendly fire is judged only for grabs that are otherwise possible.
			return FriendlyFireAllowed(victim, aggressor, aggressorHit);
		}

		/// <summary>
		/// Settles the tie, then runs either the grab path or the hit path. On the hit path it
		/// changes fields of hit (PauseTime, Damage, ShakeType, AffectTime, push forces, effect and
		/// sound) before reading them, so each later step sees values already tuned by the earlier
		/// ones.
		/// </summary>
		public static void ProcessHumanHit(GameCharacter victim, GameCharacter aggresor, HitDef hit, bool aCollisionTie, Rectangle aCollisionArea)
		{
			// A tie means both characters struck each other in the same collision. It is honored
			// only if the victim's own pending request is also a HitDef.
			var tie = aCollisionTie;
			if (tie)
			{
				if (victim.InteractionRequest == null || victim.InteractionRequest.GetType() != typeof(HitDef)) tie = false;
			}
			
			// An attacker whose _type property is weapon never takes part in a tie.
			if (tie && aggresor.GetProperty("_type") == "weapon") tie = false;

			// On the grab path, a tie survives only if the victim's own request could itself land
			// on the grabber. ProcessGrab then uses the resulting tie to compare priorities.
			if (hit.DamageType == DamageType.GRAB)
			{
				if (tie)
				{
					var request = (HitDef) victim.InteractionRequest;
					if (request.DamageType == DamageType.GRAB)
					{
						// The arguments are swapped here: the grabber is tested as the target of
						// the victim's request.
						if (!CanReceiveGrabs(aggresor, victim, request)) tie = false;
					}
					else
					{
						if (!CanReceiveHits(aggresor, victim, request)) tie = false;
					}
				}

				ProcessGrab(victim, aggresor, hit, tie, aCollisionArea);
			}
			else
			{
				// On the hit path, a victim whose own request is a grab never ties with an
				// incoming strike.
				if (tie)
				{
					var request = (HitDef) victim.InteractionRequest;
					// Clearing tie here also keeps the later HitDef cast of the victim's request
					// from running for grab requests.
					if (request.DamageType == DamageType.GRAB) tie = false;
				}

				// tie cancelled
				if (tie && !CanReceiveHits(aggresor, victim, (HitDef) victim.InteractionRequest))
				{
					// Even if the victim's counter-hit could not land, the tie is kept when the
					// aggressor was last hit by this victim and still carries the _hr tick flag.
					if (aggresor.GetMemorizedId("_id_last_real_aggressor") != victim.Id ||
					    !aggresor.IsTickFlagEnabled("_hr"))
					{
						tie = false;
					}
				}

				// This must come before CanReceiveHits, because an absorbing victim (when not
				// parrying) is refused there, and the method would return before the aggressor is
				// ignored.
				if (victim.IsAnyFlagEnabled("_absorb") && aggresor != null)
				{
					victim.IgnoreGameCharacterInteractions(aggresor.Id);
				}
				
				// From here on the hit is known to land in some form: a parry, an armored absorb,
				// or real damage.
				if (!CanReceiveHits(victim, aggresor, hit)) return;

				// Parry starts from IsPerformParry, but an aggressor with _unstoppable cannot be
				// parried that way.
				var victimHasLife = victim.ConditionHasLife();
				var parry = victim.IsPerformParry() && !aggresor.IsAnyFlagEnabled("_unstoppable");

				if (!parry)
				{
					// An automatic parry is chosen at random when the victim has a factor number
					// and the matching parry state. For example, with _auto_parry_factor 0.3 on
					// the ground, the parry happens when Rnd.GetFloat() returns less than 0.3.
					if (victim.ConditionIsPhysicAir())
					{
						if (victim.HasNum("_auto_parry_factor_air") && victim.HasStateKey("air_parry"))
						{
							var factor = victim.GetNum("_auto_parry_factor_air");
							if (victim.Rnd.GetFloat() < factor)
							{
								parry = true;
							}
						}
					}
					else
					{
						if (victim.HasNum("_auto_parry_factor") && victim.HasStateKey("parry"))
						{
							var factor = victim.GetNum("_auto_parry_factor");
							if (victim.Rnd.GetFloat() < factor)
							{
								parry = true;
							}
						}
					}
				}

				// A victim whose life condition fails can never parry, even automatically.
				if (!victimHasLife) parry = false;

				// Unblockable hits can be parried only by the player team; anyone else loses the
				// parry.
				if (hit.Unblockable)
				{
					if (parry)
					{
						if (!victim.IsPlayerTeam()) parry = false;
					}
				}

				// If the aggressor has just parried (tick flag) and the victim is not parrying,
				// the hit is dropped without effect.
				if (!parry && aggresor.IsTickFlagEnabled("_performed_parry"))
				{
					return;
				}

				// In a tie the hit is also dropped when the aggressor is currently parrying.
				if (tie && !parry)
				{
					if (aggresor.IsPerformParry()) return;
				}
				
				// When the player team is hit, the aggressor's AI patience value is reset.
				if (victim.IsPlayerTeam())
				{
					Code.AI.ResetPatienceValue(aggresor);
				}
				
				// Records on the aggressor that it landed a hit, plus its state time and the stage
				// time under lh_st and lh_tm. BreakableBreak writes the same fields.
				aggresor.SetTempFlag("_hit", true);
				aggresor.SetTickFlag("_hit", true);
				aggresor.SetNum("lh_st", aggresor.StateTime);
				aggresor.SetNum("lh_tm", StagePlayer.Inst.Time);

				// Armor and hyper are read now, before ProcessDamage runs, and these saved values
				// choose the reaction branch later.
				var victimIsArmor = victim.IsArmorMode();
				var victimIsHyper = victim.IsHyperMode();

				// Short pauses are lengthened by half and capped at 0.2. For example, 0.1 becomes
				// 0.15, and 0.15 becomes 0.2 instead of 0.225.
				if (Constants.OLD_SCHOOL_MODE)
				{
					if (hit.PauseTime > 0 && hit.PauseTime < 0.2f)
					{
						hit.PauseTime = System.Math.Min(hit.PauseTime * 1.5f, 0.2f);
					}
				}
				
				if (!GameSession.Inst.IsVsMode)
				{
					if (!parry)
					{
						// The cap is 0.25 in passive mode, and otherwise 0.25 times
						// RealSpeedValue. With RealSpeedValue 1, a 0.1 pause on a player hit by a
						// non-player doubles to 0.2, while 0.2 is capped at 0.25. Either way the
						// shake is upgraded to a power shake.
						var friendPauseLimit = 0.25f * (StagePlayer.Inst.PassiveMode ? 1f : SaveData.Inst.RealSpeedValue);
						if (hit.PauseTime > 0 && hit.PauseTime < friendPauseLimit && victim.IsPlayer() && !aggresor.IsPlayer())
						{
							hit.PauseTime = System.Math.Min(hit.PauseTime * 2f, friendPauseLimit);

							if (hit.DamageType == DamageType.KNOCK_DOWN)
							{
								hit.ShakeType = ShakeType.POWER_WITH_SCREEN;
							}
							else
							{
								hit.ShakeType = ShakeType.POWER;
							}
						}
					}
				}

				
				// When tieAsArmor is true, a tie is handled like armor: the victim stays in its
				// state instead of entering a damage state.
				var tieAsArmor = (GameSession.Inst.IsVsMode || Globals.GetGlobalBool("hit_tie_like_armor_mode", false));
				// A hyper aggressor cuts the pause to at most 0.050000004 and doubles how long the
				// hit's effect lasts.
				if (aggresor.IsHyperMode())
				{
					hit.PauseTime = System.Math.Min(0.050000004f, hit.PauseTime);
					hit.AffectTime *= 2f;
				}
				
				// Non-player-team attackers have AffectTime scaled by DifficultyValue.
				if (!aggresor.IsPlayerTeam())
				{
					hit.AffectTime *= GameSession.Inst.DifficultyValue;
				}
				
				// A hyper victim takes no damage and no push.
				if (victimIsHyper)
				{
					hit.Damage = 0;
					hit.AirPushForce = 0f;
					hit.GroundPushForce = 0f;
				}

				// This runs after the hyper zeroing, so in VS mode DamageVs replaces the damage.
				// Outside VS mode, damage that is already zero stays zero because of the
				// greater-than-zero test.
				if (GameSession.Inst.IsVsMode)
				{
					hit.Damage = hit.DamageVs;
				}
				else if (hit.Damage > 0 && Code.IsEnemyGuilty(aggresor))
				{
					// Damage credited to an enemy uses DamageAsEnemy. If no _id_guilty is
					// memorized, it is scaled by _attack_power_scale (default 1), rounded, and
					// kept at least 1. For example, 6 with scale 1.5 gives 9, and 1 with scale 0.4
					// gives 0, which is raised to 1.
					hit.Damage = hit.DamageAsEnemy;
					if (hit.Damage > 0 && !aggresor.HasMemorizedId("_id_guilty"))
					{
						hit.Damage = MathBasics.Round(aggresor.GetNum("_attack_power_scale", 1f) * hit.Damage);
						if (hit.Damage < 1) hit.Damage = 1;
					}
				}

				// VICTIM IS FACING RIGHT: 1
				// VICTIM IS FACING LEFT: -1
				var victimHDirection = victim.DirectionValue;
				// victimHDirection is the direction the victim will face in its reaction. opposite
				// records that this direction or relation differs from the victim's current
				// facing, and oppositeFacing is used for the back/front animation choice.
				bool opposite = false, oppositeFacing = false;
				// BY_POSITION turns the victim toward the aggressor: if the victim is left of the
				// aggressor it faces right (1), otherwise left (-1).
				if (hit.ForceDirection == ForcedDirection.BY_POSITION)
				{
					if (victim.X < aggresor.X)
					{
						victimHDirection = 1;
					}
					else
					{
						victimHDirection = -1;
					}

					if (victimHDirection != victim.DirectionValue)
					{
						opposite = true;
						oppositeFacing = true;
					}
				}
				else if (hit.ForceDirection == ForcedDirection.BY_DIRECTION)
				{
					// BY_DIRECTION makes the victim face against the aggressor's facing, whatever
					// their positions.
					if (aggresor.Direction == FacingDirection.RIGHT)
					{
						victimHDirection = -1;
					}
					else
					{
						victimHDirection = 1;
					}

					if (victimHDirection != victim.DirectionValue)
					{
						opposite = true;
					}
				}
				else
				{
					// With no forced direction, the victim keeps its facing. The hit counts as
					// opposite, a hit from behind, when both characters face the same way.
					opposite = oppositeFacing = victim.DirectionValue == aggresor.DirectionValue;
				}

				
				// toAir selects air push force, the damage_air state and the air damage counter.
				// It is true for airborne victims and for knock-down hits.
				var targetInAir = victim.IsPropertyEquals("_physic", "air");
				var toAir = targetInAir || hit.DamageType == DamageType.KNOCK_DOWN;
				var biggerShake = true;
				var aggresorIsHuman = aggresor.IsPlayer();
				var isTargetHuman = victim.IsPlayerTeam();
				var isHardToPunish = victim.IsFlagEnabled("_hard_to_punish");
				// punish starts true only for an airborne victim with _hard_to_punish, hit by
				// something that cannot explode it. The counters below can clear it again.
				var punish = !targetInAir || hit.CanExplodeVictim ? false : isHardToPunish;
				// A parry turns the hit into a fixed 0.2 pause with no damage and no sound, so the
				// sound block later is skipped. Only the effect name differs between player team
				// and others.
				if (parry)
				{
					hit.PauseTime = 0.2f;
					hit.Damage = 0;
					if (isTargetHuman)
					{
						hit.CustomEffectType = "*parry";
					}
					else
					{
						hit.CustomEffectType = "blow_circle";
					}
					hit.Sound = null;
				}
				else
				{
					// An _inv_critical aggressor deals reduced damage and turns off biggerShake.
					// It sets the aggressor's own pause here, so the biggerShake block below does
					// not set it a second time.
					if (aggresor.IsAnyFlagEnabled("_inv_critical"))
					{
						biggerShake = false;
						hit.Damage = Code.GetUncriticalDamage(hit.Damage);
						if (!tie || parry)
						{
							if (!aggresor.IsTempFlagEnabled("_hr"))
							{	
								// DEFENSIVE -> DEFENSIVE IS RUINED
								if (aggresorIsHuman && aggresor.IsTickFlagEnabled("_hit")
								                    && Globals.GetGlobalBool("defense_pause_advantage", false))
								{
									aggresor.PauseTime = System.Math.Max(aggresor.PauseTime, hit.PauseTime);
								}
								else
								{
									aggresor.PauseTime = hit.PauseTime;
								}
							}
						}
					}
				}
				
				// Outside a tie, the aggressor freezes for the hit's pause unless it carries the
				// _hr temp flag. If defense_pause_advantage is on and the aggressor already has
				// its _hit tick flag, the longer of the two pauses is kept.
				if (biggerShake)
				{
					if (!tie || parry)
					{
						if (!aggresor.IsTempFlagEnabled("_hr"))
						{
							// DEFENSIVE -> DEFENSIVE IS RUINED
							if (aggresor.IsTickFlagEnabled("_hit")
							    && Globals.GetGlobalBool("defense_pause_advantage", false))
							{
								aggresor.PauseTime = System.Math.Max(aggresor.PauseTime, hit.PauseTime);
							}
							else
							{
								aggresor.PauseTime = hit.PauseTime;
							}
						}
					}
				}
				
				// Broken bones are sampled before ProcessDamage, so a change made during this hit
				// can be told apart from bones that were already broken.
				var victimHasBrokenBones = victim.IsFlagEnabled("_broken_bones");
				var aggresorFromDoer = Code.Utils.GetGuilty(aggresor);

				if (hit.Damage > 0)
				{
					// Armor that is not permanent divides damage by 4 for the player team and by 2
					// for others, truncated and kept at least 1. For example, 10 becomes 2 or 5,
					// and 3 becomes 0, which is raised to 1, for the player team.
					if (victim.IsArmorMode())
					{
						if (!victim.IsAlwaysArmorMode())
						{
							// ARMOR REDUCE
							hit.Damage = System.Math.Max(1, System.Math.Max(0, (int) (hit.Damage * (isTargetHuman ? 1f/4 : 1f/2))));
						}
					}
					
					// A hard-to-punish airborne victim whose air damage count is already above 96
					// takes half damage (at least 1). The count is read before this hit's damage
					// is added to it below.
					if (targetInAir)
					{
						if (isHardToPunish)
						{
							// ROLL REDUCE
							if (victim.GetNum("_on_air_damage_count") > 96f)
							{
								hit.Damage = System.Math.Max(1, (int) (hit.Damage / 2));
							}
						}
					}
				}
				
				// Damage counts as critical when biggerShake is set, and it is never capped to
				// keep the victim alive. doDown is true when the victim's life reached zero.
				var doDown = ProcessDamage(aggresor, victim, hit.Damage, biggerShake,
					false, tie, 1, true);
				
				// SCORE FOR BROKEN BONES
				var brokenBonesJustCreated = false;
				// Exactly when this hit creates broken bones, the guilty attacker scores 100.
				if (!victimHasBrokenBones && victim.IsFlagEnabled("_broken_bones"))
				{
					brokenBonesJustCreated = true;
					StagePlayer.Inst.AddScore(aggresorFromDoer, 100);	
				}

				// A hit able to explode the victim marks _broken_body on any victim with broken
				// bones. It grants 500 more points and a floating score unless ResistExplode
				// returns true.
				if (victimHasBrokenBones || brokenBonesJustCreated)
				{
					if (hit.CanExplodeVictim)
					{
						victim.SetFlag("_broken_body", true);
						if (!victim.ResistExplode())
						{
							StagePlayer.Inst.AddScore(aggresorFromDoer, 500);
							Commands.AddFloatingScoreAt(500, victim);
						}
					}
				}

				// A defeated victim always takes the air reaction.
				if (doDown)
				{
					toAir = true;
				}

				// The air counter adds damage, and punish stays cleared until the counter reaches
				// 96. For example, 90 plus 10 gives 100, which keeps punish. The floor counter
				// adds one per grounded hit, and above MAX_FLOOR_DAMAGE_TO_RUIN_COMBOS it launches
				// the victim into the air.
				if (isHardToPunish)
				{
					if (toAir)
					{
						victim.SetNum("_on_floor_damage_count", 0f);
						victim.SetNumRelative("_on_air_damage_count", hit.Damage);
						if (victim.GetNum("_on_air_damage_count") < 96f)
						{
							punish = false;
						}
					}
					else
					{
						victim.SetNum("_on_air_damage_count", 0f);
						victim.SetNumRelative("_on_floor_damage_count", 1f);
						if (victim.GetNum("_on_floor_damage_count") > Constants.MAX_FLOOR_DAMAGE_TO_RUIN_COMBOS)
						{
							toAir = true;
							punish = false;
						}
					}
				}
				
				// Horizontal force is set only for the X and X_FRONT displacement types; for any
				// other type it stays 0.
				var forceX = 0f;
				var forceY = 0f;

				// Air push force applies whenever toAir is true, including when it was turned on
				// by defeat or the floor counter.
				var frontForce = toAir ? hit.AirPushForce : hit.GroundPushForce;
				// Example: a victim facing right (1), hit from the front with no forced direction
				// and front force 60, gets 60 times -1 times 1, which is -60.
				if (hit.DisplaceType == DisplaceType.X)
				{
					forceX = opposite ? frontForce * victimHDirection : frontForce * -victimHDirection;
					forceX *= victim.DirectionValue;
				}
				else if (hit.DisplaceType == DisplaceType.X_FRONT)
				{
					// X_FRONT flips the force when the victim is more than 24 units past the
					// aggressor in the direction the aggressor faces.
					var invert = false;
					if (aggresor.Direction == FacingDirection.RIGHT)
					{
						if (victim.X > aggresor.X + 24f) invert = true;
					}
					else
					{
						if (victim.X < aggresor.X - 24f) invert = true;
					}

					forceX = opposite ? frontForce * victimHDirection : frontForce * -victimHDirection;
					forceX *= victim.DirectionValue;
					
					if (invert)
					{
						forceX = -forceX;
					}
				}

				// Raise forces are stored negated, so a positive raise becomes a negative forceY.
				if (targetInAir)
				{
					forceY = -hit.AirRaiseForce;
				}
				else
				{
					forceY = -hit.GroundRaiseForce;
				}

				// X_FRONT limits lift against victims above the aggressor. With an aggressor at Y
				// 100 and Tallness 40, a victim at Y 55 gets no lift, and one at Y 75 gets half.
				if (forceY < 0)
				{
					if (hit.DisplaceType == DisplaceType.X_FRONT)
					{
						if (victim.Y < aggresor.Y - aggresor.Tallness)
						{
							forceY = 0;
						}
						else if (victim.Y < aggresor.Y - aggresor.Tallness * 0.5f)
						{
							forceY *= 0.5f;
						}
					}	
				}

				// Horizontal force is halved when the aggressor is closing in
				// (_trying_get_close_to_enemy) and is still more than 24 units away on X.
				if (aggresor.IsTempFlagEnabled("_trying_get_close_to_enemy") && System.Math.Abs(aggresor.X - victim.X) > 24f)
				{
					forceX *= 0.5f;
				}

				// Effects are placed at the center of the collision rectangle.
				var center = aCollisionArea.Center;
				var vicyfix = victim.Y;
				var center2 = victim.CuboidForY;
				var cubdim2 = center2.Size;
				// The victim's Y minus half its cuboid height, truncated to an integer. Its
				// difference from the collision center Y is passed to the animation chooser.
				var victimCoordToSort = (int) (vicyfix - cubdim2.Y / 2);

				// Parry reaction, used only when the victim survived.
				if (!doDown && parry)
				{
					// The victim blinks for half the pause, but never less than 0.06666667.
					victim.SetBlinkTime(System.Math.Max(hit.PauseTime * 0.5f, 0.06666667f));							
					Code.PerformParryLogic(victim, opposite);

					victim.SetTickFlag("_inv_against_normals", true);
					
					var aggresorIsPlayer = aggresor.IsPlayer();

					var pt = (hit.PauseTime);
					victim.PauseTime = pt;
					victim.ShakeTime = victim.PauseTime;
					victim.ShakeForce = 1;

					var victimIsPlayer = victim.IsPlayer();
					// The parrying victim slides by the horizontal force, reduced to a fifth when
					// the aggressor is not human.
					victim.SetVelX(forceX * victimHDirection * victim.DirectionValue * (aggresorIsHuman ? 1f : 0.2f));
							
					// DEFENSIVE -> DEFENSIVE IS RUINED
					if (aggresorIsPlayer)
					{
						// A player aggressor that already has its _hit tick flag keeps the shorter
						// pause when defense_pause_advantage is off. CPU aggressors instead get an
						// extra 0.13333334 of pause and shake for half of it.
						if (aggresor.IsTickFlagEnabled("_hit") && !Globals.GetGlobalBool("defense_pause_advantage", false))
						{
							aggresor.PauseTime = System.Math.Min(aggresor.PauseTime, pt + (victimIsPlayer ? 0f : 0.033333335f));
						}
						else
						{
							aggresor.PauseTime = pt + (victimIsPlayer ? 0f : 0.033333335f);
						}
					}
					else
					{
						aggresor.PauseTime = pt + 0.13333334f;
						aggresor.ShakeForce = 2;
						aggresor.ShakeTime = aggresor.PauseTime * 0.5f;
					}

					// Clearing the victim's request means that tie checks on later collisions find
					// no pending hit from this victim.
					victim.ChangeInteractionRequest(null);

					victim.SetNum("_hit_affect_time", hit.AffectTime);
					victim.SetNum("_hit_push_time", hit.PushTime);
				}
				else if (!doDown && (victimIsArmor || victimIsHyper || tie && (tieAsArmor || victim.IsTempFlagEnabled("_priority_attack"))))
				{
					// TIE ARMOR
					victim.PauseTime = hit.PauseTime + 0.06666667f;

					// Armor, hyper or tie-as-armor reaction: the victim keeps its state but pauses
					// for hit pause plus 0.06666667. Outside a tie, player-team victims are capped
					// at 0.06666667 (a 0.1 pause would give 0.16666667, capped to 0.06666667).
					if (!tie && victim.PauseTime > 0.06666667f)
					{
						if (Code.IsPlayerTeam(victim))
						{
							victim.PauseTime = 0.06666667f;
						}
					}
					
					// In a tie where the victim has _priority_attack, the pause is recomputed from
					// Constants.TIE_PAUSE_FRAMES, and the small-break visuals below are enabled.
					var canSmallBreak = false;
					if (tie)
					{
						if (victim.IsTempFlagEnabled("_priority_attack"))
						{
							victim.PauseTime = hit.PauseTime + 0.016666668f * Constants.TIE_PAUSE_FRAMES;
							canSmallBreak = true;
						}
					}
					
					// An explosive hit on an armored or tied victim pushes harder and tints the
					// victim with a different color.
					if (hit.CanExplodeVictim)
					{
						victim.ShakeTime = victim.PauseTime;
						victim.ShakeForce = 2;

						if (!tie)
						{
							// Outside a tie, the aggressor recoils by 1.125 times the force (0.75
							// times 1.5), in the opposite sign.
							aggresor.PushVel = forceX * -victimHDirection * 0.75f * 1.5f;
							aggresor.PushFriction = 600f;
						}

						// The ground raise force is added in the direction of forceX. For example,
						// forceX -60 with raise 40 gives -100 before the facing factor.
						victim.PushVel = (forceX + hit.GroundRaiseForce * System.Math.Sign(forceX)) * victimHDirection;
						victim.PushFriction = 3000f;

						Code.SetBlinkValues(victim, new Color(0.5f, 0.25f, 0.1f), Assets.SHADER_ADDITIVE_TINT, 0.033333335f);
						victim.SetBlinkTime(0.13333334f);
					}
					else
					{
						victim.ShakeTime = victim.PauseTime;
						victim.ShakeForce = 2;
								
						// In a tie, an armored victim pushes the aggressor back, while any other
						// victim slides itself with low friction. Outside a tie, an armored victim
						// also pushes the aggressor, and the victim slides by half the force.
						if (tie)
						{
							if (victimIsArmor)
							{
								aggresor.PushVel = forceX * -victimHDirection;
								aggresor.PushFriction = 600f;
							}
							else
							{
								victim.PushVel = forceX * victimHDirection;
								victim.PushFriction = 240f;
							}
						}
						else
						{
							if (victimIsArmor)
							{
								aggresor.PushVel = forceX * -victimHDirection;
								aggresor.PushFriction = 600f;
							}
							victim.PushVel = forceX * victimHDirection * 0.5f;
							victim.PushFriction = 600f;
						}

						Code.SetBlinkValues(victim, new Color(0.5f, 0.1f, 0.1f), Assets.SHADER_ADDITIVE_TINT, 0.033333335f);
						victim.SetBlinkTime(0.06666667f);
					}

					// Small-break visuals replace the shake and blink just set, and they shake the
					// aggressor for the victim's pause.
					if (canSmallBreak)
					{
						victim.ShakeTime = victim.PauseTime;
						victim.ShakeForce = 1;
						Code.SetBlinkValues(victim, new Color(0.5f, 0.125f, 0.125f), null, 0.06666667f);
						victim.SetBlinkTime(victim.PauseTime * 0.75f);

						aggresor.ShakeForce = 1;
						aggresor.ShakeTime = victim.PauseTime;
					}
				}
				else
				{
					// DAMAGE
					if (tie)
					{
						// In a tie that is not treated as armor (or that knocked the victim down),
						// the victim gets the tie pause and the screen shakes. hit.PauseTime is
						// then zeroed, so the shake and the state pause below use 0. Riders with
						// _ride_on_bike skip this.
						if (doDown || !tieAsArmor)
						{
							if (!victim.IsStateFlagEnabled("_ride_on_bike"))
							{
								victim.PauseTime = hit.PauseTime + 0.016666668f * Constants.TIE_PAUSE_FRAMES;
								Code.Effects.ShakeScreenTiny();
								hit.PauseTime = 0f;
							}
						}
					}
					else
					{
						// Outside a tie, the victim's pause is cleared here because the damage
						// state request carries its own pause.
						victim.PauseTime = 0f;
					}
					
					// These _hr flags make CanReceiveHits and CanReceiveGrabs refuse this victim
					// while they remain enabled.
					victim.SetTempFlag("_hr", true);
					victim.SetTickFlag("_hr", true);
					victim.SetFlag("_must_release_weapon", true);
				
					// damage_stand and damage_air are the states that CanReceiveHits and
					// CanReceiveGrabs test for. The state is forced with actions that set the new
					// facing, the chosen animation, the pause, the velocities, hit timings, the
					// _faceup flag, sprite priority (the opposite sign of the aggressor's), the
					// screen-keeping flags and a 1.25 state speed for spin-up hits.
					var damageRequest = "damage_" + (toAir ? "air" : "stand");
				
					// Shake time follows the hit's pause. POWER and POWER_WITH_SCREEN use force 2,
					// and other shake types use force 1.
					if (hit.ShakeType != ShakeType.NONE)
					{
						victim.ShakeTime = hit.PauseTime;
						if (hit.ShakeType == ShakeType.POWER || hit.ShakeType == ShakeType.POWER_WITH_SCREEN)
						{
							victim.ShakeForce = 2;
						}
						else
						{
							victim.ShakeForce = 1;
						}
					}

					// A tie overrides the shake with force 2 for the whole victim pause.
					if (tie)
					{
						victim.ShakeForce = 2;
						victim.ShakeTime = victim.PauseTime;
					}

					// The aggressor's _keep_enemy_on_screen flag or hyper mode keeps the victim on
					// screen. This is skipped only for air reactions while the
					// always_keep_enemies_on_screen global is on.
					var keepMeOnScreen = false;
					var keepOnScreenForceVariable = Globals.GetGlobalBool("always_keep_enemies_on_screen", false);
					if (!toAir || !keepOnScreenForceVariable)
					{
						if (aggresor != null)
						{
							if (aggresor.IsTempFlagEnabled("_keep_enemy_on_screen") || aggresor.IsHyperMode())
							{
								keepMeOnScreen = true;
							}
						}	
					}

					// Border bounce is on when the global is set, or when the hit cannot explode
					// the victim and the victim is not being kept on screen.
					var borderBounce = keepOnScreenForceVariable || !hit.CanExplodeVictim && !keepMeOnScreen;
					
					// The state pause starts from hit.PauseTime, which is already zero for a tie
					// handled above.
					var victimPauseTime = hit.PauseTime;
					
					// This condition is read as punish, or (too much extra damage and no bones
					// broken by this hit). It halves the pause and the lift, and caps lift at -60.
					// For example, -200 becomes -100 and is capped to -60, while -80 becomes -40.
					if (punish || Code.TooMuchExtraDamage(victim) && !brokenBonesJustCreated)
					{
						victimPauseTime = victimPauseTime * 0.5f;
						if (forceY < 0)
						{
							forceY *= 0.5f;
							if (forceY < -60f)
							{
								forceY = -60f;
							}
						}
					}
					
					// INCREASE HITS RECEIVED 
					if (!aggresor.IsAnyFlagEnabled("_dont_inc_patience"))
					{
						// The victim's AI patience rises with each damaging hit unless the
						// aggressor has _dont_inc_patience.
						Code.AI.IncrementPatienceValue(victim);						
					}
					
					// USE THE DISPLACE EVADE
					if (toAir && hit.AirPushForce >= 0 || !toAir && hit.GroundPushForce >= 0)
					{
						// When push is not negative and a standing aggressor is within 12 units on
						// X, the victim is moved 4 units in the sign of forceX times its facing.
						if (System.Math.Abs(aggresor.X - victim.X) < 12f && aggresor.ConditionIsPhysicStand())
						{
							victim.MoveToRelativeWithoutDirection(4 * System.Math.Sign(forceX) * victim.DirectionValue, 0, 0);
						}
					}
					
					// BULLET HELL BOUNCE CHECK
					// -------------------------------------------------------------
					if (toAir)
					{
						// An airborne, unpunished victim with a mild lift (between -120 and 0)
						// that is more than 12 units above the floor is moved 4 units in negative
						// Y.
						if (targetInAir &&
						    !punish &&
						    forceY > -120f && forceY < 0)
						{
							var floor = GameField.Inst.GetFloorAtWithoutWalls(victim.IntX, victim.IntZ, true);
							if (floor < victim.Y - 12f)
							{
								victim.MoveToRelativeWithoutDirection(0f, -4f, 0f);
							}
						}
					}
					// -------------------------------------------------------------

					victim.ForceRequestStateWithActions(damageRequest,
						new SetDirection(victimHDirection),
						GetHumanAnimationByHit(hit, oppositeFacing, toAir, victimCoordToSort - center.Y, out var visualDown, out var invisualDown, out var speedup),
						new SetPauseTime(victimPauseTime),
						new SetVelX(forceX),
						new SetVelY(forceY),
						new SetVelZ(0.0f),
						new SetNum("_hit_affect_time", hit.AffectTime),
						new SetNum("_hit_push_time", hit.PushTime),
						new SetTempFlag("_rebound", true),
						new SetFlag("_faceup", invisualDown || visualDown ^ opposite),
						new SetSpritePriority(aggresor.SpritePriority > 0 ? -1 : aggresor.SpritePriority < 0 ? 1 : 0),
						new SetTempFlag("_keep_me_on_screen", keepMeOnScreen),
						new SetTempFlag("_border_bounce", borderBounce),
						new SetStateVel(speedup ? 1.25f : 1f),
						StateScriptField<GameCharacter, GameCharacter.StateDef>.ActionCode(Code.Utils.OnHitDamageBy(hit, victim))
					);
				}

				// This runs after every reaction branch, parry included.
				victim.IgnoreGameCharacterInteractions(aggresor.Id);
				
				// The sound block is skipped when hit.Sound is null, which includes every parried
				// hit.
				var effectPosition = center;
				// SOUNDS:
				if (hit.Sound != null)
				{
					// Any sound tagged wind is stopped before the impact sounds play.
					Commands.StopSoundTag("wind");

					// An armored victim that survived plays fixed paired sounds instead of the
					// hit's own sound. The spark_yellow_tiny effect selects the lighter pair.
					if (victimIsArmor && !doDown)
					{
						if (hit.CustomEffectType != "spark_yellow_tiny")
						{
							Commands.PlaySound(Assets.SND_BODY_FALL, 2f, 2f, "hit0");
							Commands.PlaySound(Assets.SND_FINAL_KICK, 0.75f, 2f, "hit1");
						}
						else
						{
							Commands.PlaySound(Assets.SND_BODY_FALL, 1f, 2f, "hit0");
							Commands.PlaySound(Assets.SND_KICK_3, 0.75f, 2f, "hit1");
						}
					}
					else
					{
						// The pitch is random within the sound's configured range. A tie plays
						// without the hit tag and adds five layered tie sounds.
						var vary = CommonData.Inst.GetSoundPitchRange(hit.Sound);
						Commands.PlaySound(hit.Sound, 1f, Rnd.Inst.GetFloatBetween(vary.X, vary.Y)
							, tie ? null : "hit");
					}

					if (tie)
					{
						Commands.PlaySound(Assets.SND_METAL_PIPE, 0.6f, 2f, "hit_tie-0");
						Commands.PlaySound(Assets.SND_WIND_STRONG_2, 1f, 0.5f, "hit_tie-1");
						Commands.PlaySound(Assets.SND_SWORD_BOUNCE, 0.9f, 1.5f, "hit_tie-2");
						Commands.PlaySound(Assets.SND_SWORD_BOUNCE, 0.75f, 1.75f, "hit_tie-3");
						Commands.PlaySound(Assets.SND_PUNCH_2, 1f, 0.75f, "hit_tie-4");
					}
				}
				
				// Read after the parry branch, so a parry uses the effect name assigned there.
				var customEffectType = hit.CustomEffectType;
				if (biggerShake)
				{
					victim.SetTickFlag("_received_critical", true);
				}
				
				// The screen shake is allowed when either side is human-controlled, when neither
				// side is a player, or when player 0 is CPU-controlled.
				if (aggresor.ControlMode == GameCharacter.CONTROL_MODE.HUMAN
				    || victim.ControlMode == GameCharacter.CONTROL_MODE.HUMAN
				    || (!aggresor.IsPlayer() && !victim.IsPlayer())
				    || StagePlayer.Inst.GetPlayerByIndex(0).ControlMode == GameCharacter.CONTROL_MODE.CPU)
				{
					if (hit.ShakeType == ShakeType.POWER_WITH_SCREEN)
					{
						Code.ShakeScreenPower(aggresor);
					}
				}
				
				// An extra effect marks the moment bones break. Like the main effect, it faces the
				// victim's direction when the hit is opposite, and the reverse direction
				// otherwise.
				if (brokenBonesJustCreated)
				{
					MakeEffectByName("blue_explosion,*explotion", effectPosition,
						aggresor, victim, opposite ? victim.DirectionValue : -victim.DirectionValue,
						Palette.WHITE, 0.75f);
				}

				MakeEffectByName(customEffectType, effectPosition,
					aggresor, victim,
					opposite ? victim.DirectionValue : -victim.DirectionValue, Palette.WHITE, 1f);
				
				// Every hit that reaches this point is logged under the hit's name for the
				// aggressor.
				StagePlayer.Inst.AddComboLog(aggresor, hit.Name, false);
			}
		}

		/// <summary>
		/// Effects are drawn one depth below the lower of the two characters (depths 5 and 3 give
		/// 2) and at the higher of their rounded Z values.
		/// </summary>
		static void MakeEffectByName(string aFxName, Coord2D aPos, GameCharacter aAggressor, GameCharacter aVictim, int aHDir, Color aColor, float aAlpha)
		{
			var hiding =  System.Math.Min(aAggressor.Depth, aVictim.Depth) - 1;
			var aboveAllow = System.Math.Max(aAggressor.RoundedZ, aVictim.RoundedZ);
			Code.Effects.MakeEffectsByName(aFxName, aPos.X, aPos.Y, aboveAllow, hiding, aHDir);
		}
		
		/// <summary>
		/// Returns a SetOneAnim built from four names in this order: a strike-specific animation
		/// (or an alternate spin one), a fall chosen by aim and side, a front fall at the other
		/// height, and dmg_ground_high_front. aHighAim, aAlwaysFrontFall and speedup feed the
		/// _faceup flag and the state speed in ProcessHumanHit.
		/// </summary>
		public static SetOneAnim GetHumanAnimationByHit(HitDef hit, bool backHit, bool air, int altitudeDifference,
			out bool aHighAim, out bool aAlwaysFrontFall, out bool speedup)
		{
			// altDiff stays null except for the spin strikes, which replace the strike-specific
			// name.
			string altDiff = null;
			
			aAlwaysFrontFall = false;
			
			// WHEN THE FALL WILL BE REAL SLOW MOTION INSTEAD!
			// SHOULD BE REAL SPEED FOR FRONT FACING!
			speedup = false;

			// Strikes to the head count as high aim, and a high hit from the front forces a front
			// fall.
			string aim;
			switch (hit.StrikeType)
			{
				case StrikeType.NONE:
				case StrikeType.HEAD_BLOW:
				case StrikeType.JAW_BLOW:
				case StrikeType.SPIN_H:
				case StrikeType.HEAD_CUT:

					aim = "_high_";
					aHighAim = true;
					
					if (!backHit)
					{
						aAlwaysFrontFall = true;
					}
					
					break;

				// SPIN_V and SPIN_UP force a front fall whatever the side of the hit, and they use
				// their own air spin animations.
				case StrikeType.SPIN_V:
					aim = "_high_";
					aHighAim = true;
					aAlwaysFrontFall = true;
					altDiff = "dmg_air_spin";
					break;
				
				// Only SPIN_UP sets speedup, which ProcessHumanHit turns into a 1.25 state speed.
				case StrikeType.SPIN_UP:
					aim = "_high_";
					aHighAim = true;
					aAlwaysFrontFall = true;
					
					altDiff = "dmg_air_spin_up";
					speedup = true;
					break;
				
				// Body-level strikes aim mid in the air and low on the ground.
				case StrikeType.BODY_BLOW:
				case StrikeType.LEG_BLOW:
				case StrikeType.UPPERCUT:
				case StrikeType.FORCE_TO_GROUND:
				case StrikeType.POSITION_BASED:
				case StrikeType.BODY_CUT:
					aim = air ? "_mid_" : "_low_";
					aHighAim = false;
					break;

				default:
					aim = "_high_";
					aHighAim = true;
					break;
			}

			// Example for a grounded front BODY_BLOW: the fall is dmg_ground_low_front, and
			// frontFall switches to the other height, dmg_ground_high_front.
			var fall = "dmg_" + (air ? "air" : "ground") + aim + (backHit ? "back" : "front");
			// A high aim picks _mid_front in the air or _low_front on the ground; any other aim
			// picks _high_front.
			var frontFall = "dmg_" + (air ? "air" : "ground") + (aHighAim ? (air ? "_mid_front" : "_low_front") : "_high_front");

			var strike = altDiff;
			if (strike == null)
			{
				// The name comes from the enum text in lowercase, so the same BODY_BLOW example
				// gives dmg_ground_body_blow_front.
				strike = "dmg_" + (air ? "air_" : "ground_") + hit.StrikeType.ToString().ToLowerInvariant() + "_" + (backHit ? "back" : "front");
			}

			string[] damage = new[]
			{
				strike,
				fall,
				frontFall,
				"dmg_ground_high_front"
			};

			return new SetOneAnim(damage);
		}

		/// <summary>
		/// Starts a grab after the passive-mode, button, tie-priority and CanReceiveGrabs checks.
		/// It then marks and binds the grabber and sends it to the hit's grab state.
		/// </summary>
		public static void ProcessGrab(GameCharacter victim, GameCharacter aggressor, HitDef aggressorHit, bool aTie, Rectangle aCollisionArea)
		{
			// Outside passive mode, a human grabber holding spc is not allowed to grab.
			if (StagePlayer.Inst.PassiveMode && !StagePlayer.Inst.AllowHitsOnPassiveMode) return;
			if (!StagePlayer.Inst.PassiveMode && aggressor.ControlMode == GameCharacter.CONTROL_MODE.HUMAN 
			                                  && aggressor.IsPressedButton("spc")) return;
			
			if (aTie)
			{
				// tie is true only when the victim's request was already found to be a HitDef, so
				// the request is not null here.
				if (victim.InteractionRequest.GetType() == typeof(HitDef))
				{
					var victimRequest = (HitDef) victim.InteractionRequest;
					// A tie lets the grab through only against a victim's grab with lower
					// priority. For example, priority 3 beats 2, while equal priorities cancel the
					// grab.
					if (victimRequest.DamageType != DamageType.GRAB || aggressorHit.Priority <= victimRequest.Priority)
					{
						return;
					}
				}
			}
			
			if (!CanReceiveGrabs(victim, aggressor, aggressorHit)) return;

			// _gi and the Enemy binding are what later CanReceiveGrabs calls check to refuse a
			// second grab.
			aggressor.SetTempFlag("_gi", true);
			// OnChangeStateOnHuman releases this binding when the grabber leaves a grab-category
			// state.
			aggressor.BindCharacter((int) victim.Id, "Enemy");

			// UseLiteralStateName chooses between RequestStateLiteral and RequestState for
			// GrabState.
			if (aggressorHit.UseLiteralStateName)
			{
				aggressor.RequestStateLiteral(aggressorHit.GrabState);
			}
			else
			{
				aggressor.RequestState(aggressorHit.GrabState);
			}

			// The grabber's pause, its escape patience and its grab timer start fresh.
			aggressor.PauseTime = 0f;
			aggressor.SetNum("ai_escape_patience", 0f);
			Code.ResetGrabTimer(aggressor);
			Commands.PlaySound(Assets.SND_TAKE, 1f, 1f, null);
		}

		/// <summary>
		/// Lowers the victim's _life and updates combo, score, statistics and energy-bar data. It
		/// returns true when life ends at zero or below, and false otherwise.
		/// </summary>
		public static bool ProcessDamage(GameCharacter aAggressor, GameCharacter aVictim, float aDamageAmount, bool aCritical,
			bool aDontKill = false, bool aTieMode = false, int hitCount = 1, bool aPlayDeathVoice = true)
		{
			// hasDamage is taken before damage can be disabled, so combo resets and hit scoring
			// still follow the original amount.
			var hasDamage = aDamageAmount > 0f;

			// CHANGE DAMAGE WITH THE GLOBAL VALUES
			if (Code.IsDamageDisabled(aVictim)) aDamageAmount = 0;
			
			// A character without _life is treated as having 0.
			var previousLife = aVictim.GetNum("_life", 0f);

			var life = previousLife;
			
			// Any non-critical hit sets _bad_hit_received on the victim.
			if (!aCritical)
			{
				aVictim.SetFlag("_bad_hit_received", true);
			}
            
			//Calculate Damage
			if (aAggressor != null && aAggressor != aVictim)
			{
				// Damage on the victim resets its combo unless the global damage_breaks_combo
				// (default true) is off.
				if (hasDamage && Globals.GetGlobalBool("damage_breaks_combo", true))
				{
					StagePlayer.Inst.ResetCombo(aVictim);
				}

				// This records the character that touched the victim. The next line replaces
				// aAggressor with the guilty character, and later uses, including
				// _id_last_aggressor, refer to that one.
				aVictim.MemorizeId("_id_last_real_aggressor", aAggressor.Id);
				aAggressor = Code.Utils.GetGuilty(aAggressor);
			
				// Scaling applies only above 1 damage, so a hit of exactly 1 is never changed. In
				// VS mode the damage is multiplied by a per-character global, with a minimum of 1.
				if (aAggressor != null && aDamageAmount > 1)
				{
					if (GameSession.Inst.IsVsMode)
					{
						// 1-SAFE
						aDamageAmount *= Globals.GetGlobalFloat("vs_mode_" + aAggressor.CurrentDescriptor.Name + "_power", 1f);
                        
						if (aDamageAmount < 1f)
						{
							aDamageAmount = 1f;
						}
					}
					else if (Code.IsPlayerTeam(aAggressor) && Code.IsPlayerTeam(aVictim))
					{
						// 1-SAFE
						if (Globals.GetGlobalBool("friendly_hit_reduced_damage", true))
						{
							// Between player-team members, the default friendly_hit_reduced_damage
							// setting makes any hit deal 1. Otherwise the hit deals half, at least
							// 1; for example, 7 becomes 3.5.
							aDamageAmount = 1f;
						}
						else
						{
							// APPLIES HALF DAMAGE
							aDamageAmount = aDamageAmount * 0.5f;
							if (aDamageAmount < 1f)
							{
								aDamageAmount = 1f;
							}
						}
					}
					else if (!Code.IsPlayerTeam(aAggressor))
					{
						// ENEMY->PLAYER
						// MAKE IT REACTS TO GAME DIFFICULTY!
						aDamageAmount = (int)
							(aDamageAmount * (0.75f + GameSession.Inst.DifficultyValue * 0.25f));
                        
						// Enemy damage is multiplied by 0.75 plus 0.25 times difficulty and
						// truncated. At difficulty 2, 10 becomes 12 (from 12.5).
						if (aDamageAmount < 1f)
						{
							aDamageAmount = 1f;
						}
					}
				}
			}
			
			// Life may go negative here; it is clamped below before being stored.
			life -= aDamageAmount;

			// aDontKill keeps a victim that had at least 1 life at 1. Otherwise one_hit_kill
			// zeroes the life of non-player-team victims on any damage, and disable_deaths keeps
			// victims at 1.
			if (aDontKill)
			{
				if (previousLife >= 1f && life < 1f)
				{
					life = 1f;
				}
			}
			else
			{
				if (Globals.GetGlobalBool("one_hit_kill", false) && !Code.IsPlayerTeam(aVictim))
				{
					if (aDamageAmount > 0)
					{
						life = 0;
					}
				}
				else if (Globals.GetGlobalBool("disable_deaths", false))
				{
					if (life < 1f)
					{
						life = 1f;
					}
				}
			}

			// Any damage spoils the player's NoDamage record.
			if (aDamageAmount > 0)
			{
				if (aVictim.IsPlayer())
				{
					GameSession.Inst.NoDamage[StagePlayer.Inst.GetPlayerIndex(aVictim)] = false;
				}
				
				// Damage from someone else clears the recovery mark and blinks if it was positive.
				// Self-inflicted damage lowers the mark instead; for example, a mark of 10 with 4
				// damage leaves 6.
				if (aAggressor != aVictim)
				{
					// THE DAMAGE DONE IN GROUND REMOVE LIFE FROM RECOVERED
					if (aVictim.GetNum("_life_recovery_mark", 0f) > 0)
					{
						Code.MakeExtraDamageBlink(aVictim);
					}
					aVictim.SetNum("_life_recovery_mark", 0f);
				}
				else
				{
					// SELF-INFLICTED LIFE DAMAGE WILL COUNT AS RECOVERED
					var num = aVictim.GetNum("_life_recovery_mark", 0f);
					num -= aDamageAmount;
					aVictim.SetNum("_life_recovery_mark", num);
				}
			}
			
			// GetPlayerIndex gives -1 for a non-player, and the guilty character is the one looked
			// up.
			var playerIndex = StagePlayer.Inst.GetPlayerIndex(aAggressor);
			var aggressorIsHuman = playerIndex != -1;
			
			if (aAggressor != null && aAggressor != aVictim)
			{
				if (aDamageAmount > 0)
				{
					aAggressor.SetFlag("_at_least_one_hit", true);
				}
				
				aVictim.MemorizeId("_id_last_aggressor", aAggressor.Id);

				// Hyper aggressors subtract a truncated tenth (25 becomes 23). This happens after
				// life is computed, so it only affects the item drop test and the _dead_damage
				// amount.
				if (Code.IsHyperMode(aAggressor))
				{
					aDamageAmount -= (int)(aDamageAmount * 0.1f);
					if (aDamageAmount > 0)
					{
						// Item drops need opposite teams plus one of the two globals. A victim
						// linked to another character drops the item at the aggressor.
						if (aVictim.Team != aAggressor.Team)
						{
							if (Globals.GetGlobalBool("use_death_items", false)
							    || Globals.GetGlobalBool("throw_items_on_hyper_mode", false))
							{
								if (aVictim.IsLinkedToOther)
								{
									Code.CreateItem(aAggressor, "default", 1f);
								}
								else
								{
									Code.CreateItem(aVictim, "default", 1f, false);
								}
							}
						}
					}
				}

				if (aggressorIsHuman)
				{
					// A human aggressor damaging another team scores 10 and counts the hits. In a
					// tie, its own combo is reset.
					if (hasDamage && hitCount > 0)
					{
						if (aVictim.Team != aAggressor.Team)
						{
							StagePlayer.Inst.AddScore(aAggressor, 10);
							StagePlayer.Inst.CountHit(aAggressor, hitCount);
				
							if (aTieMode)
							{
								StagePlayer.Inst.ResetCombo(aAggressor);
							}
						}
					}

					var lifeImage = (IxnoNix.Framework.Image) null;
					if (!aVictim.ImageLibrary.TryGetImage("life_image", out lifeImage)) lifeImage = null;

					var prevData = aAggressor.VarTryGetValue<EnergyBar.UpdateData>("_var_dmg_en");
					var nextData = Code.GetEnemyEnergyBarData(aVictim, previousLife, life, lifeImage, aCritical);
					
					// The stored bar is replaced when its Life is 0, or when the new bar shows a
					// lower positive life. For example, stored 40 and new 25 replaces it, while
					// new 0 does not.
					if (prevData.Life == 0 || (nextData.Life > 0 && (nextData.Life < prevData.Life)))
					{
						aAggressor.VarStore("_var_dmg_en", nextData);	
					}
				}
				else
				{
					// An enemy hitting the player team stores its own bar on the victim, showing
					// its current life as both before and after.
					if (aVictim.IsPlayerTeam() && aAggressor.GetNum("_max_life", 0f) > 0f)
					{
						var lifeImage = (IxnoNix.Framework.Image) null;
						if (!aAggressor.ImageLibrary.TryGetImage("life_image", out lifeImage)) lifeImage = null;

						var value = aAggressor.GetNum("_life");
						aVictim.VarStore("_var_dmg_en", Code.GetEnemyEnergyBarData(aAggressor, value, value, lifeImage));
					}
				}
			}
			
			// Zero is stored and _almost_dead is set. A victim that already had 0 life only adds
			// to _dead_damage and gets a bone-break effect, without counting a second defeat.
			if (life <= 0)
			{
				life = 0;
				aVictim.SetNum("_life", life);
				aVictim.SetFlag("_almost_dead", true);
				if (previousLife == 0)
				{
					aVictim.SetNumRelative("_dead_damage", aDamageAmount);
					Code.MakeBoneBreakEffect(aVictim);
				}
				else
				{
					if (aPlayDeathVoice)
					{
						Code.PlayDeathVoice(aVictim);
					}

					// playerIndex belongs to the guilty aggressor, and DefeatedEnemies is indexed
					// by it. SaveData is left unchanged in demo mode.
					if (Code.IsPlayer(aAggressor))
					{
						GameSession.Inst.DefeatedEnemies[playerIndex]++;
						if (!Commands.IsDemoMode())
						{
							SaveData.Inst.DefeatedCount++;
							SaveData.Inst.NotifyEnemyDead(aVictim.CurrentDescriptor.Name);
						}
					}

					// In story mode a defeated player gets a recovery wait of 15 and loses its
					// NoMiss record.
					if (Code.IsPlayer(aVictim))
					{
						if (GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY)
						{
							aVictim.SetNum("_recovery_wait", 15);
							GameSession.Inst.NoMiss[StagePlayer.Inst.GetPlayerIndex(aVictim)] = false;
							Code.MakePlayerDeadEffect();
						}
					}
				}

				return true;
			}
			else
			{
				aVictim.SetNum("_life", life);
			}
			
			return false;
		}

		/// <summary>
		/// Adds life up to _max_life. -1 is used as the default to mean the number is absent:
		/// without _life nothing changes, and without _max_life there is no cap. For example, 40
		/// plus 30 with a maximum of 60 stores 60.
		/// </summary>
		public static void CureDamage(GameCharacter aCharacter, float aCuration)
		{
			var life = aCharacter.GetNum("_life", -1f);

			if (life == -1f) return;

			life += aCuration;
            
			var maxLife = aCharacter.GetNum("_max_life", -1f);
			if (maxLife != -1f)
			{
				if (life > maxLife)
				{
					life = maxLife;
				}
			}
			aCharacter.SetNum("_life", life);
		}

		/// <summary>
		/// Calls Kill on the item, and nothing else.
		/// </summary>
		internal static void ProcessItem(GameCharacter item, GameCharacter o)
		{
			item.Kill();
		}

		/// <summary>
		/// Lets a hit stop a weapon: the weapon must be a GameCharacter carrying _can_stop_weapons,
		/// and the request must be exactly a HitDef.
		/// </summary>
		internal static void WeaponPassiveReaction(IGameCharacter obj, IGameCharacter other, object otherRequest, bool aDraw, Rectangle aCollisionArea)
		{
			var wpn = obj as GameCharacter;
			
			if (wpn == null) return;
			if (otherRequest.GetType() != typeof(HitDef)) return;
			var request = (HitDef) otherRequest;
			
			if (!wpn.IsTempFlagEnabled("_can_stop_weapons")) return;

			// The weapon enters released with the hit's pause, and the attacker, if it is a
			// GameCharacter, shares that pause and is ignored by the weapon afterward.
			wpn.RequestStateWithActions("released", new SetPauseTime(request.PauseTime));

			var agg = other as GameCharacter;
			Commands.PlaySound(Assets.SND_PUNCH, 1f, 1f, null);

			if (agg != null)
			{
				wpn.IgnoreGameCharacterInteractions(agg.Id);
				agg.PauseTime = request.PauseTime;
			}
		}

		/// <summary>
		/// Called on state changes: leaving any state outside the grab category releases the enemy
		/// bound by ProcessGrab.
		/// </summary>
		internal static void OnChangeStateOnHuman(GameCharacter c)
		{
			if (c.CurrentState.GetCategory() != "grab")
			{
				if (c.HasBindingCharacter("Enemy"))
				{
					Code.AutoReleaseEnemy(c);
				}
			}
		}

		/// <summary>
		/// Filters a hit on a breakable object, then passes it to BreakableBreak.
		/// </summary>
		internal static void BreakablePassiveReaction(IGameCharacter obj, IGameCharacter other, object otherRequest, bool aDraw, Rectangle aCollisionArea)
		{
			var breakable = obj as GameCharacter;
			
			if (breakable == null) return;
			if (breakable.IsAnyFlagEnabled("_inv_against_normals")) return;
			
			var who = other as GameCharacter;
			if (who == null) return;
			// A breakable drawn behind (_draw_on_back) ignores attackers that carry
			// _disable_back_breakable_interaction.
			if (breakable.IsAnyFlagEnabled("_draw_on_back") && who.IsAnyFlagEnabled("_disable_back_breakable_interaction")) return;

			if (breakable.IsFlagEnabled("_breakable_not_side_break"))
			{
				// _breakable_not_side_break accepts only attackers inside a depth band. With
				// breakable Z 50, DepthMidSize 4 and attacker DepthMidExtraSize 3, integer Z
				// values 43 to 57 pass, while 42 and below or 58 and above are ignored.
				if ((int) who.Z >= (int) breakable.Z + who.DepthMidExtraSize + breakable.DepthMidSize + 1 ||
				    (int) who.Z <= (int) breakable.Z - who.DepthMidExtraSize - breakable.DepthMidSize - 1) return;
			}

			// The request type is checked only after the position filters.
			if (otherRequest.GetType() != typeof(HitDef)) return;
			var request = (HitDef) otherRequest;
			
			BreakableBreak(who, breakable, request, aCollisionArea);
		}

		/// <summary>
		/// Grabs never break objects. Other hits record the breakable on the attacker, push the
		/// object, make the attacker recoil, add score, sound and effects, then lower the object's
		/// life or send it straight to its broken state.
		/// </summary>
		internal static void BreakableBreak(GameCharacter who, GameCharacter breakable, HitDef hit, Rectangle aCollisionArea)
		{
			if (hit.DamageType == DamageType.GRAB) return;
			{
				who.SetProperty("_info_request", breakable.CurrentDescriptor.Name);
				who.SetProperty("_info_request_type", "breakable");
				who.SetTempFlag("_hit", true);
				who.SetTickFlag("_hit", true);
				who.SetNum("lh_st", who.StateTime);
				who.SetNum("lh_tm", StagePlayer.Inst.Time);

				var breakableIsImmovable = breakable.IsAnyFlagEnabled("_breakable_immovable");
				// BY_POSITION uses the sign of the attacker's X minus the object's X; otherwise it
				// uses the opposite of the attacker's facing.
				var directionForBreakable = hit.ForceDirection == ForcedDirection.BY_POSITION
					? System.Math.Sign(who.X - breakable.X)
					: -who.DirectionValue;
				
				// Movable objects face that direction unless _breakable_fixed is set, and they are
				// thrown away from it. For example, an attacker to the right (sign 1) gives a
				// grounded object VelX -30 and VelY -90.
				if (!breakableIsImmovable)
				{
					if (!breakable.IsFlagEnabled("_breakable_fixed"))
					{
						breakable.SetSafeDirectionByValue(directionForBreakable);	
					}

					if (breakable.IsSupportedByFloor())
					{
						breakable.VelX = directionForBreakable * -30f;
						breakable.VelY = -90f;
					}
					else
					{
						breakable.VelX = directionForBreakable * -60f;
						breakable.VelY = -80f;
					}
				}

				who.PauseTime = hit.PauseTime;
				// Only a standing attacker recoils. Against an immovable object it uses the air
				// push force times 1.5 with friction 1200; otherwise it uses the ground push force
				// with friction 600.
				if (who.ConditionIsPhysicStand())
				{
					if (breakableIsImmovable)
					{
						who.PushVel = hit.AirPushForce * -who.DirectionValue;
						who.PushVel *= 1.5f;
						who.PushFriction = 1200f;
					}
					else
					{
						who.PushVel = hit.GroundPushForce * -who.DirectionValue;
						who.PushFriction = 600f;
					}
				}
				
				var aggresorFromDoer = Code.Utils.GetGuilty(who);
				// CountHit falls back to the attacker itself when no guilty character is found.
				StagePlayer.Inst.CountHit(aggresorFromDoer == null ? who : aggresorFromDoer);
				StagePlayer.Inst.AddScore(aggresorFromDoer, 10);
				
				// MAKE IMPACT
				var hmiddle = aCollisionArea.Center;

				// MAKE EFFECTS
				// -------------------------------------------
				var similarSound =
					CommonData.Inst.GetSound(
						Globals.GetGlobalString("snd_" + breakable.CurrentDescriptor.Name + "_break"));
				
				// A _custom_sound property replaces the global snd_<name>_break sound and halves
				// its volume. A found sound plays twice at two pitch ranges; otherwise the hit's
				// own sound is used.
				var soundMultiplier = 1f;
				if (breakable != null && breakable.HasProperty("_custom_sound"))
				{
					similarSound = CommonData.Inst.GetSound(breakable.GetProperty("_custom_sound"));
					soundMultiplier = 0.5f;
				}

				if (similarSound != null)
				{
					Commands.StopSoundTag("wind");
					Commands.PlaySound(similarSound, soundMultiplier, Rnd.Inst.GetFloatBetween(0.75f, 1.25f));
					Commands.PlaySound(similarSound, soundMultiplier, Rnd.Inst.GetFloatBetween(0.5f, 0.6f));
				}
				else if (hit.Sound != null)
				{
					Commands.StopSoundTag("wind");
					Commands.PlaySound(hit.Sound, soundMultiplier, Rnd.Inst.GetFloatBetween(0.75f, 1.25f), "hit");
				}

				var customEffectType_2 = hit.CustomEffectType;

				// Power-with-screen hits shake the screen strongly, and immovable objects get a
				// tiny shake instead.
				if (hit.ShakeType == ShakeType.POWER_WITH_SCREEN)
				{
					Code.ShakeScreenPower(who);
				}
				else if (breakableIsImmovable)
				{
					Code.Effects.ShakeScreenTiny();
				}

				// The effect faces opposite to the direction the object was pushed.
				MakeEffectByName(customEffectType_2, hmiddle,
					who,
					breakable,
					-directionForBreakable, Palette.WHITE, 1f);

				// After a break, the object ignores further interactions from this attacker.
				breakable.IgnoreGameCharacterInteractions(who.Id);
				// -------------------------------------------
				
				if (breakableIsImmovable)
				{
					// Immovable objects lose life by the hit's damage, floored at 0. For example,
					// 5 life with 8 damage stores 0 and requests broken; a hit that leaves life
					// above 0 requests damaged.
					var life = breakable.GetNum("_life", 0f);
					life -= hit.Damage;
					bool kill = false;
					if (life <= 0)
					{
						life = 0;
						kill = true;
					}

					breakable.SetNum("_life", life);
					if (kill)
					{
						breakable.RequestState("broken");
					}
					else
					{
						breakable.RequestState("damaged");
					}
				}
				else
				{
					breakable.RequestStateWithActions("broken", new SetPauseTime(hit.PauseTime));	
				}
			}
		}
	}
}
