/*
 * Holds the shared gameplay routines that character scripts call: conditions on life, physic state
 * and control mode, walk speed, CPU target and destination choice, grabbing and releasing,
 * dropping and taking items, hit helpers, per-type initialization and a few character-specific
 * behaviors. They all work through a GameCharacter's named stores, keyed by the constants of Code,
 * and through the singletons StagePlayer.Inst, GameField.Inst and Globals. CPU movement runs in a
 * fixed order. ActionCpuSelectEnemy records the target with SetCpuEnemy; the spot actions then
 * read it back with GetCpuEnemy and hand a destination to the chase system through SetSpot or
 * SetFreeSpot, with GetWalkVel giving the speed.
 */
using System;
using System.Linq;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using BeatEmUpGame.Scripts;

namespace BeatEmUpGame.Data
{
    public static partial class Code
    {
        #region CONDITIONS
        internal static bool ConditionHasLife(this GameCharacter o)
        {
            // All three checks must pass: not dead, not flagged almost dead, and a life above
            // zero. A missing life value counts as 0.
            return !o.IsDead && !o.IsFlagEnabled(FLAG_ALMOST_DEAD) && o.GetNum(NUM_LIFE, 0) > 0;
        }

        internal static bool ConditionHasLifeForEscapeAttack(GameCharacter o)
        {
            // Life must be strictly greater than GetLifeRequiredForEscapeAttack, so a character
            // with exactly that much life cannot use the escape attack.
            return ConditionHasLife(o) && o.GetNum(NUM_LIFE, 0) > GetLifeRequiredForEscapeAttack(o);
        }

        internal static bool ConditionIsPhysicStand(this GameCharacter o)
        {
            return o.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_STAND);
        }

        internal static bool ConditionIsPhysicFloor(GameCharacter o)
        {
            return o.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_FLOOR);
        }

        internal static bool ConditionIsPhysicAir(this GameCharacter o)
        {
            return o.IsPropertyEquals(PROPERTY_PHYSIC, PHYSIC_AIR);
        }

        /// <summary>
        /// A chasing character still has ground to walk to its destination.
        /// </summary>
        internal static bool ConditionNeedToWalk(GameCharacter c)
        {
            if (c.ChaseMode == GameCharacter.CHASE_MODE.NONE)
            {
                return false;
            }
            Vector3D lDestination = c.GetChaseFinalPos();
            // Arrival tolerance is wider on X than on Z. With the destination at X 100, Z 50, a
            // character at X 97, Z 51 counts as arrived, while one at X 95 or at Z 53 still walks.
            return Math.Abs(lDestination.X - c.X) > 4 || Math.Abs(lDestination.Z - c.Z) > 2;
        }

        internal static bool HasWeapon(GameCharacter c)
        {
            // A character holds a weapon when something is bound in its "Weapon" slot, the slot
            // that BindWeapon fills and ReleaseWeapon empties.
            return c.HasBindingCharacter("Weapon");
        }

        internal static bool BelongsToPlayerTeam(GameCharacter o)
        {
            return o.Team == TEAM_PLAYER_1 || o.Team == TEAM_PLAYER_2 || o.Team == TEAM_PLAYER_3;
        }

        internal static bool CpuAiActive(GameCharacter o)
        {
            // All three are required: CPU control, no disabled-AI flag, and the stage not in
            // passive mode.
            return o.ControlMode == GameCharacter.CONTROL_MODE.CPU && !o.IsAnyFlagEnabled(FLAG_DISABLED_AI) && !StagePlayer.Inst.PassiveMode;
        }

        /// <summary>
        /// CPU allies look for food when their life is low.
        /// </summary>
        internal static bool NeedFood(GameCharacter c)
        {
            // Life must be strictly below half the maximum. When the maximum is missing it
            // defaults to 1, giving a threshold of 0.5. The global enable_food turns food seeking
            // off and defaults to on.
            return c.ControlMode == GameCharacter.CONTROL_MODE.CPU && IsPlayerTeam(c)
                && Globals.GetGlobalBool("enable_food", true)
                && c.GetNum(NUM_LIFE, 0) < c.GetNum(NUM_LIFE_MAX, 1) * 0.5f;
        }
        #endregion

        #region WALK
        /// <summary>
        /// Walk velocity of a character: the players' or the CPU's, oscillating and easing as its entry type says.
        /// </summary>
        internal static float GetWalkVel(GameCharacter o)
        {
            // Players and CPU characters read separate speed keys, both defaulting to 60. The
            // three optional scalings below multiply the speed in turn, and each is skipped when
            // its key is zero or missing.
            float lVel = IsPlayer(o) ? o.GetNum(NUM_PLAYER_WALK_SPEED, 60) : o.GetNum(NUM_WALK_SPEED, 60);

            float lFrequency = o.GetNum("_wlk_osc_freq", 0);
            if (lFrequency > 0)
            {
                // lWave runs from 0 to 1 and back once per 1/frequency of TotalLifeTime. With
                // frequency 0.5 and a life time of 1.5, the phase is 0.75, the sine of 1.5π is -1,
                // and lWave is 0.
                float lWave = 0.5f + MathBasics.Sin((o.TotalLifeTime * lFrequency % 1f) * MathBasics.TWO_PI) * 0.5f;
                // Takes the median of min, max and the wave. With min 0.6 and max 1, a wave of 0
                // gives 0.6 and a wave of 0.8 gives 0.8, so the factor follows the wave but stays
                // between the two bounds.
                lVel *= MathBasics.Median(o.GetNum("_wlk_osc_min", 1), o.GetNum("_wlk_osc_max", 1), lWave);
            }

            float lAccelTime = o.GetNum("_wlk_accel_time", 0);
            if (lAccelTime > 0)
            {
                // Ramps the speed up from the start of the state, never below a quarter. With an
                // acceleration time of 0.4, a state time of 0.2 gives half speed, and 0.4 or more
                // gives full speed.
                lVel *= MathBasics.Clamp(o.StateTime / lAccelTime, 0.25f, 1f);
            }

            float lEaseDistance = o.GetNum("_wlk_ease_dist", 0);
            if (lEaseDistance > 0 && o.ChaseMode != GameCharacter.CHASE_MODE.NONE)
            {
                float lDistance = Math.Abs(o.GetChaseFinalPos().X - o.X);
                // Eases the speed near the chase destination, using only the X distance. With an
                // ease distance of 40, being 20 away gives half speed and 10 or less gives 0.25,
                // so the speed never drops to zero before arrival.
                lVel *= MathBasics.Clamp(lDistance / lEaseDistance, 0.25f, 1f);
            }
            return lVel;
        }
        #endregion

        #region CPU SPOTS
        /// <summary>
        /// Chooses the character the CPU fights: the nearest living one of the other side.
        /// </summary>
        internal static void ActionCpuSelectEnemy(GameCharacter c)
        {
            // Keeps the rival with the lowest weighted distance, where depth counts twice as much
            // as X. An enemy 20 away on X and 10 on Z scores 40, so it loses to one 35 away on X
            // on the same line.
            GameCharacter lBest = null;
            float lBestDistance = float.MaxValue;
            foreach (string lTeam in c.CurrentManager.GetTeams().ToArray())
            {
                // When IsPlayerTeam holds for c, only the enemy team is rival; otherwise the three
                // player teams are. Items and neutral characters are never chosen either way.
                bool lIsRival = IsPlayerTeam(c) ? lTeam == TEAM_ENEMIES : (lTeam == TEAM_PLAYER_1 || lTeam == TEAM_PLAYER_2 || lTeam == TEAM_PLAYER_3);
                if (!lIsRival || lTeam == c.Team)
                {
                    continue;
                }
                foreach (GameCharacter lOther in c.CurrentManager.GetGameCharactersByTeam(lTeam).OfType<GameCharacter>())
                {
                    // Skips lifeless characters and those flagged _do_not_attack_me.
                    if (!ConditionHasLife(lOther) || lOther.IsAnyFlagEnabled("_do_not_attack_me"))
                    {
                        continue;
                    }
                    float lDistance = Math.Abs(lOther.X - c.X) + Math.Abs(lOther.Z - c.Z) * 2;
                    if (lDistance < lBestDistance)
                    {
                        lBestDistance = lDistance;
                        lBest = lOther;
                    }
                }
            }
            // With no candidate, the CPU enemy is set to id 0. The spot actions below then find no
            // enemy and return without moving the character.
            c.SetCpuEnemy(lBest == null ? 0 : lBest.Id);
        }

        internal static void ActionCpuSelectNearAttackSpot(GameCharacter c, bool aSeek)
        {
            // The near, mid and far spots differ only in distance. Each is read from the
            // character's own _ai_near_attack_x, _ai_mid_attack_x or _ai_far_attack_x, defaulting
            // to 32, 64 and 112.
            SelectAttackSpot(c, aSeek, AI.GetNearDistance(c, c.GetCpuEnemy() as GameCharacter));
        }

        internal static void ActionCpuSelectMidAttackSpot(GameCharacter c, bool aSeek)
        {
            SelectAttackSpot(c, aSeek, AI.GetMidDistance(c, c.GetCpuEnemy() as GameCharacter));
        }

        internal static void ActionCpuSelectFarAttackSpot(GameCharacter c, bool aSeek)
        {
            SelectAttackSpot(c, aSeek, AI.GetFarDistance(c, c.GetCpuEnemy() as GameCharacter));
        }

        /// <summary>
        /// In front of the enemy, where it looks at.
        /// </summary>
        internal static void ActionCpuSelectStalkSpot(GameCharacter c, bool aSeek)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }
            // The X offset follows the enemy's facing: DirectionValue times the mid distance. The
            // Z offset is 30 units off the enemy's line, on the side of that line the character
            // already stands on.
            SetSpot(c, aSeek, lEnemy.DirectionValue * AI.GetMidDistance(c, lEnemy), c.Z > lEnemy.Z ? 30 : -30);
        }

        /// <summary>
        /// Behind the enemy.
        /// </summary>
        internal static void ActionCpuSelectStalkBackSpot(GameCharacter c, bool aSeek)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }
            // Uses the side opposite the enemy's facing, at near distance and on the enemy's own
            // line.
            SetSpot(c, aSeek, -lEnemy.DirectionValue * AI.GetNearDistance(c, lEnemy), 0);
        }

        /// <summary>
        /// The side of the enemy with fewer of this character's partners.
        /// </summary>
        internal static void ActionCpuSelectFreeSideSpot(GameCharacter c, bool aSeek)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }
            int lLeft = 0;
            int lRight = 0;
            // Counts this character's living teammates on each side of the enemy. A teammate at
            // exactly the enemy's X counts as right.
            foreach (GameCharacter lPartner in c.CurrentManager.GetGameCharactersByTeam(c.Team).OfType<GameCharacter>())
            {
                if (lPartner == c || !ConditionHasLife(lPartner))
                {
                    continue;
                }
                if (lPartner.X < lEnemy.X)
                {
                    lLeft++;
                }
                else
                {
                    lRight++;
                }
            }
            // On a tie the character keeps the side it already stands on; otherwise it goes to the
            // side with fewer partners. With two partners on the left and one on the right, lSide
            // is 1 (right).
            int lSide = lLeft == lRight ? Math.Sign(c.X - lEnemy.X) : (lLeft < lRight ? -1 : 1);
            // A character at exactly the enemy's X during a tie gets sign 0. That is turned into
            // the right side, so the offset never collapses to zero.
            SetSpot(c, aSeek, (lSide == 0 ? 1 : lSide) * AI.GetNearDistance(c, lEnemy), 0);
        }

        /// <summary>
        /// Out of the enemy's line.
        /// </summary>
        internal static void ActionCpuSelectFleeSpot(GameCharacter c, bool aSeek)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }
            int lSide = c.X < lEnemy.X ? -1 : 1;
            // Moves 16 units further away on X and 30 further away on Z. SetFreeSpot then clamps
            // the result to the camera and the floor.
            SetFreeSpot(c, c.X + lSide * 16, c.Z + (c.Z > lEnemy.Z ? 30 : -30));
        }

        internal static void ActionCpuSelectRandomWalkSpot(GameCharacter c)
        {
            float lCamera = StagePlayer.Inst.CurrentCameraPos;
            // Picks a random destination within 150 of the camera position on X and within 40 of
            // the current Z, using the character's own random source.
            SetFreeSpot(c, lCamera + c.Rnd.GetFloatBetween(-150, 150), c.Z + c.Rnd.GetFloatBetween(-40, 40));
        }

        internal static void ActionCpuResetAttackTemptation(GameCharacter c)
        {
            // All four temptation values restart from the same per-character value, which is 0
            // when unset.
            float lReset = c.GetNum("ai_attack_tempt_reset", 0);
            c.SetNum("_ai_attack_tempt_near", lReset);
            c.SetNum("_ai_attack_tempt_mid", lReset);
            c.SetNum("_ai_attack_tempt_far", lReset);
            c.SetNum("_ai_attack_tempt_side", lReset);
        }

        private static void SelectAttackSpot(GameCharacter c, bool aSeek, float aDistance)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            if (lEnemy == null)
            {
                return;
            }
            // Always uses the side the character already stands on, so it approaches without
            // crossing the enemy. A character at the enemy's exact X goes to the right.
            int lSide = c.X < lEnemy.X ? -1 : 1;
            SetSpot(c, aSeek, lSide * aDistance, 0);
        }

        /// <summary>
        /// Walks to a place relative to the enemy: following it when seeking, to the place it has now otherwise.
        /// </summary>
        private static void SetSpot(GameCharacter c, bool aSeek, float aOffsetX, float aOffsetZ)
        {
            GameCharacter lEnemy = c.GetCpuEnemy() as GameCharacter;
            // When seeking, the chase is tied to a character id with the offset, so the
            // destination moves with that character. The offset's Y is always 0.
            if (aSeek)
            {
                c.SetChaseMode(GameCharacter.CHASE_MODE.CHARACTER_ID);
                c.ChasePositionOffset = new Vector3D(aOffsetX, 0, aOffsetZ);
                c.SetChaseVel(GetWalkVel(c));
                c.SetChaseVelScale(1f);
                c.ChaseZScale = 1f;
            }
            else
            {
                // Non-seeking spots pass through SetFreeSpot, so they are clamped to the camera
                // and the floor. Seeking offsets get no such clamp here.
                SetFreeSpot(c, lEnemy.X + aOffsetX, lEnemy.Z + aOffsetZ);
            }
        }

        private static void SetFreeSpot(GameCharacter c, float aX, float aZ)
        {
            float lCamera = StagePlayer.Inst.CurrentCameraPos;
            // X is kept between the camera position minus 161 and plus 161. With the camera at
            // 400, a target at 600 becomes 561.
            int lX = (int)MathBasics.Clamp(aX, lCamera - 177 + 16, lCamera + 177 - 16);
            // Z is then clamped by the floor cell at the already-clamped X, so the Z limits come
            // from that column.
            int lZ = GameField.Inst.GetCellAt(lX).GetClampZ((int)aZ);
            c.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
            c.SetChasePosition(lX, c.Y, lZ);
            c.ChasePositionOffset = Vector3D.Zero;
            c.SetChaseVel(GetWalkVel(c));
            c.SetChaseVelScale(1f);
            c.ChaseZScale = 1f;
        }
        #endregion

        #region GRAB AND RELEASE
        internal static void ReleaseCharacter(GameCharacter o, string aSlot, string aState, Vector3D aRelease, int aDirection, bool aAbsoluteDirection = false)
        {
            o.ReleaseCharacter(aSlot, aState, aRelease, aDirection, aAbsoluteDirection);
        }

        internal static void AutoReleaseEnemy(GameCharacter o)
        {
            if (o.HasBindingCharacter("Enemy"))
            {
                // Releases a held enemy even if it is still alive, sending it to the air-damage
                // state with no release velocity and direction -1. AutoReleaseDeadEnemies does the
                // same only for a lifeless enemy.
                ReleaseCharacter(o, "Enemy", DAMAGE_AIR, Vector3D.Zero, -1);
            }
        }

        internal static void AutoReleaseDeadEnemies(GameCharacter o)
        {
            GameCharacter lEnemy = o.GetBindingCharacter("Enemy");
            if (lEnemy != null && !ConditionHasLife(lEnemy))
            {
                ReleaseCharacter(o, "Enemy", DAMAGE_AIR, Vector3D.Zero, -1);
            }
        }

        internal static void ResetGrabTimer(GameCharacter o)
        {
            // Grab duration is a global keyed by the descriptor name plus "_grab_time", falling
            // back to 2.
            o.AddTimer("_grab_timer", Globals.GetGlobalFloat(o.CurrentDescriptor.Name + "_grab_time", 2f), false);
        }

        /// <summary>
        /// A human holding an enemy walks slowly with the pad.
        /// </summary>
        internal static void ActionHumanGrabWalk(GameCharacter o)
        {
            float lVel = GetWalkVel(o) * 0.5f;
            // Walks at half speed. Forward takes priority over back and up over down, and up is
            // negative Z.
            float lVelX = o.IsDownDir(PAD_DPAD, PadDir.FORWARD) ? lVel : (o.IsDownDir(PAD_DPAD, PadDir.BACK) ? -lVel : 0);
            float lVelZ = o.IsDownDir(PAD_DPAD, PadDir.UP) ? -lVel : (o.IsDownDir(PAD_DPAD, PadDir.DOWN) ? lVel : 0);
            o.SetVelX(lVelX);
            o.SetVelZ(lVelZ);
            string lAnim = lVelX != 0 || lVelZ != 0 ? "grab_walk" : "grab";
            // Switches to grab_walk while moving, and back to grab only when leaving grab_walk. A
            // different current animation is left alone while standing still. The target animation
            // must exist and differ from the current one.
            if ((lAnim == "grab_walk" || o.CurrentAnim.Name == "grab_walk") && o.HasAnimation(lAnim) && o.CurrentAnim.Name != lAnim)
            {
                o.ChangeAnim(lAnim);
            }
        }
        #endregion

        #region ITEMS AND WEAPONS
        internal static GameCharacter DropItem(GameCharacter o, string aItemType, int x, int y, int z, float aVelX, float aVelY, float aVelZ)
        {
            // The x offset is mirrored by facing (x times DirectionValue); y and z are added as
            // given. The item joins the items team with the "item" alias and the "default" state.
            GameCharacter.InitializationParameters lParams = new GameCharacter.InitializationParameters(aItemType,
                o.IntX + x * o.DirectionValue, o.IntY + y, o.IntZ + z, o.Direction, "default", null, TEAM_ITEMS, "item", null, null);
            GameCharacter lItem = o.CurrentManager.GetGameCharacterById(o.CurrentManager.AddGameCharacter(lParams)) as GameCharacter;
            lItem.SetVelX(aVelX);
            lItem.SetVelY(aVelY);
            lItem.SetVelZ(aVelZ);
            return lItem;
        }

        /// <summary>
        /// A bonus item jumps out of a character; its value scales with the amount.
        /// </summary>
        internal static GameCharacter CreateItem(GameCharacter o, string aItemAnim, float aAmount, bool aForward = true)
        {
            // Spawns at minus half the character's height on Y, with Y velocity -150. X velocity
            // is 30 to 90 forward, or backward when aForward is false, and Z velocity is a random
            // value within ±30.
            GameCharacter lItem = DropItem(o, "bonus_item", 0, -o.Tallness / 2, 1, (aForward ? 1 : -1) * o.Rnd.GetFloatBetween(30, 90), -150, o.Rnd.GetFloatBetween(-30, 30));
            lItem.SetProperty("_item_anim", aItemAnim);
            // The score is the item's own i_score (100 when unset) times the amount, so an amount
            // of 2.5 gives 250.
            lItem.SetNum("i_score", lItem.GetNum("i_score", 100) * aAmount);
            return lItem;
        }

        /// <summary>
        /// Drops what the character was carrying to drop at its death.
        /// </summary>
        internal static void ThrowDeathItems(GameCharacter o)
        {
            string lItem = o.GetProperty(P_DROP_ITEM, "");
            if (lItem != "")
            {
                DropItem(o, lItem, 0, -o.Tallness / 2, 0, 0, -120, 0);
                // Clearing the property means a second call drops nothing from it. The global
                // bonus item below is still created on every call.
                o.SetProperty(P_DROP_ITEM, "");
            }
            if (Globals.GetGlobalBool("use_death_items", false))
            {
                CreateItem(o, "default", 1f);
            }
        }

        internal static void DropEnemyCurrentItem(GameCharacter o)
        {
            ReleaseWeapon(o);
        }

        internal static void BindWeapon(GameCharacter o, GameCharacter aWeapon, bool aPlayTakeSound)
        {
            o.BindCharacter((int)aWeapon.Id, "Weapon");
            // Sets the generic weapon attack first, then lets TrySetIdealWeaponNextAttack replace
            // it with a weapon-specific one when that key exists.
            o.SetProperty(P_NEXT_ATTACK, o.StateDictionary["weapon_attack"]);
            TrySetIdealWeaponNextAttack(o, aWeapon);
            if (aPlayTakeSound)
            {
                Commands.PlaySound(Assets.SND_TAKE, 1f, 1f, null);
            }
        }

        internal static void ReleaseWeapon(GameCharacter o)
        {
            // With no weapon bound, nothing is released and the next attack stays as it is.
            if (!o.HasBindingCharacter("Weapon"))
            {
                return;
            }
            // The weapon goes to its "released" state with the holder's facing, and the plain
            // attack is restored as the next attack.
            o.ReleaseCharacter("Weapon", "released", Vector3D.Zero, o.DirectionValue, false);
            o.SetFlag(FLAG_MUST_RELEASE_WEAPON, false);
            o.SetProperty(P_NEXT_ATTACK, o.StateDictionary[STATE_TYPE_ATTACK]);
        }

        /// <summary>
        /// Characters with an attack of their own for a weapon ("weapon_attack_" + weapon name) use it.
        /// </summary>
        internal static void TrySetIdealWeaponNextAttack(GameCharacter o, GameCharacter aWeapon)
        {
            if (aWeapon == null)
            {
                return;
            }
            string lKey = "weapon_attack_" + aWeapon.CurrentDescriptor.Name;
            if (o.StateDictionary.ContainsKey(lKey))
            {
                o.SetProperty(P_NEXT_ATTACK, o.StateDictionary[lKey]);
            }
        }

        /// <summary>
        /// Takes the nearest item of an allowed kind within reach: food heals, a weapon is held, a power-up starts the hyper mode.
        /// </summary>
        internal static bool TryTakeItem(GameCharacter c, bool aFood, bool aWeapon, bool aPowerUp)
        {
            GameCharacter lBest = null;
            float lBestDistance = float.MaxValue;
            foreach (GameCharacter lItem in c.CurrentManager.GetGameCharactersByTeam(TEAM_ITEMS).OfType<GameCharacter>())
            {
                // The reach box is within 24 on X, 12 on Z and 16 on Y. Dead items and items
                // linked to another character are ignored.
                if (lItem.IsDead || lItem.IsLinkedToOther || Math.Abs(lItem.X - c.X) > 24 || Math.Abs(lItem.Z - c.Z) > 12 || Math.Abs(lItem.Y - c.Y) > 16)
                {
                    continue;
                }
                string lType = lItem.GetProperty(P_TYPE, "");
                // A weapon is wanted only by a character that has none and that
                // Specifics.CanUseWeapons allows.
                bool lWanted = (aFood && lType == TYPE_FOOD) || (aPowerUp && lType == "power_up")
                    || (aWeapon && lType == TYPE_WEAPON && !HasWeapon(c) && Specifics.CanUseWeapons(c));
                // Among wanted items, the nearest on X wins; Z and Y only limit reach.
                float lDistance = Math.Abs(lItem.X - c.X);
                if (lWanted && lDistance < lBestDistance)
                {
                    lBest = lItem;
                    lBestDistance = lDistance;
                }
            }
            if (lBest == null)
            {
                return false;
            }

            string lTaken = lBest.GetProperty(P_TYPE, "");
            if (lTaken == TYPE_WEAPON)
            {
                // A weapon is bound and the method returns at once. It adds no score and the item
                // is not killed, since it stays held; BindWeapon plays the take sound.
                BindWeapon(c, lBest, true);
                return true;
            }
            if (lTaken == TYPE_FOOD)
            {
                float lMax = c.GetNum(NUM_LIFE_MAX, 1);
                // Food heals a fraction of the maximum. With i_life 0.5 and a maximum of 80, 40 is
                // added, and the result never exceeds the maximum.
                c.SetNum(NUM_LIFE, Math.Min(lMax, c.GetNum(NUM_LIFE, 0) + MathBasics.Round(lBest.GetNum(NUM_ITEM_LIFE_AMOUNT, 0) * lMax)));
                MakeRecoveryBlink(c);
            }
            else
            {
                // Any other wanted item reaching this point is a power-up, which starts the hyper
                // mode timer.
                StartHyperModeTimer(c);
            }
            StagePlayer.Inst.AddScore(c, (int)lBest.GetNum("i_score", 0));
            Commands.PlaySound(Assets.SND_TAKE, 1f, 1f, null);
            // Food and power-ups give their i_score (0 when unset) and are then removed from play.
            lBest.Kill();
            return true;
        }
        #endregion

        #region HITS
        internal static GameCharacter.INTERACTION_ACCESS GetAppropiateInteraction(GameCharacter o)
        {
            // In versus mode hits reach every team, including the hitter's own; otherwise they
            // reach only other teams.
            return GameSession.Inst.IsVsMode ? GameCharacter.INTERACTION_ACCESS.ALL_TEAMS : GameCharacter.INTERACTION_ACCESS.OTHER_TEAMS;
        }

        /// <summary>
        /// Hits made while the aggressor cannot receive critical hits do half damage.
        /// </summary>
        internal static int GetUncriticalDamage(int aDamage)
        {
            // Halves with integer division, rounding down, with a floor of 1: 7 gives 3 and 1
            // gives 1 rather than 0.
            return Math.Max(1, aDamage / 2);
        }

        /// <summary>
        /// What the life bar of a hit character shows to the one that hit it.
        /// </summary>
        internal static EnergyBar.UpdateData GetEnemyEnergyBarData(GameCharacter c, float aPreviousLife, float aLife, Image aLifeImage, bool aCritical = false)
        {
            // The maximum defaults to 1 and fills both MaxLife and RealMaxLife; Life and RealLife
            // both take aLife.
            int lMaxLife = (int)c.GetNum(NUM_LIFE_MAX, 1);
            return new EnergyBar.UpdateData
            {
                Id = c.Id,
                Name = c.GetProperty(PROPERTY_DISPLAY_NAME_UPPER, c.CurrentDescriptor.Name.ToUpperInvariant()),
                Life = (int)aLife,
                PrevLife = (int)aPreviousLife,
                MaxLife = lMaxLife,
                CharacterImage = aLifeImage,
                SpecialBlink = aCritical,
                RealLife = (int)aLife,
                RealMaxLife = lMaxLife
            };
        }

        internal static void Suicide(GameCharacter o)
        {
            // Life is zeroed and the almost-dead flag set before Kill, so two of
            // ConditionHasLife's checks already fail before Kill runs.
            o.SetNum(NUM_LIFE, 0);
            o.SetFlag(FLAG_ALMOST_DEAD, true);
            o.Kill();
        }

        internal static void PlayDeathVoice(GameCharacter c)
        {
            Effects.PlayDeathVoice(c, false);
        }
        #endregion

        public static partial class AI
        {
            public static float GetNearDistance(GameCharacter c, GameCharacter aEnemy)
            {
                // Each distance comes from the character's own value, with defaults of 32, 64 and
                // 112 when unset.
                return c.GetNum("_ai_near_attack_x", 32);
            }

            public static float GetMidDistance(GameCharacter c, GameCharacter aEnemy)
            {
                return c.GetNum("_ai_mid_attack_x", 64);
            }

            public static float GetFarDistance(GameCharacter c, GameCharacter aEnemy)
            {
                return c.GetNum("_ai_far_attack_x", 112);
            }

            public static float GetPatienceLimit(GameCharacter o)
            {
                return o.GetNum(AI_NUM_ESCAPE_PATIENCE_LIMIT, 1);
            }

            /// <summary>
            /// CPU throws go up or down as often as the entry type's throw probability says; How to Play's player throws when its listener sets _dummy_force_throw.
            /// </summary>
            public static bool GetThrowRandom(GameCharacter c)
            {
                // The forced flag wins for any control mode. Otherwise only CPU characters throw,
                // when a random float up to 1 falls below _ai_throw_probability (0.5 when unset).
                return c.IsFlagEnabled("_dummy_force_throw")
                    || c.ControlMode == GameCharacter.CONTROL_MODE.CPU && c.Rnd.GetFloat(1f) < c.GetNum("_ai_throw_probability", 0.5f);
            }

            public static class Behavior
            {
                /// <summary>
                /// Below half her life the gang leader gets tough and decides twice as fast.
                /// </summary>
                public static void LeadgirlBoss(GameCharacter c)
                {
                    // The rage flag makes this fire only once. With a maximum of 200, it fires on
                    // the first call after life drops to 100 or less.
                    if (c.IsFlagEnabled("_leadgirl_rage") || c.GetNum(NUM_LIFE, 0) > c.GetNum(NUM_LIFE_MAX, 1) * 0.5f)
                    {
                        return;
                    }
                    c.SetFlag("_leadgirl_rage", true);
                    c.SetFlag(AI_FLAG_TOUGH, true);
                    // With AI_NUM_FREQUENCY unset, the value becomes 0.25 (0.5 halved).
                    c.SetNum(AI_NUM_FREQUENCY, c.GetNum(AI_NUM_FREQUENCY, 0.5f) * 0.5f);
                    MakeLightingBlink(c);
                }
            }
        }

        internal static partial class Utils
        {
            internal static bool IsOutOfScreen(GameCharacter c, int aMargin = 0)
            {
                // Compares only X against the camera's left and right edges, widened on both sides
                // by the margin.
                return c.X < GameField.Inst.Camera.Left - aMargin || c.X > GameField.Inst.Camera.Right + aMargin;
            }

            /// <summary>
            /// Gives a character spawned from a stage entry the values of its entry type.
            /// </summary>
            internal static void InitializeEnemyValues(GameCharacter c, string aObjectTypeKey)
            {
                StageData.ObjectType lType = StageEntriesDefinitions.Inst.Get(aObjectTypeKey);

                int lVariation = 0;
                if (lType.Palettes.Length > 0)
                {
                    // Picks a random palette index. The clamp keeps it in range even if the random
                    // value reaches 1.
                    lVariation = MathBasics.Clamp((int)(c.Rnd.GetFloat(1f) * lType.Palettes.Length), 0, lType.Palettes.Length - 1);
                    c.ChangeImageLibrary(lType.Palettes[lVariation]);
                }
                if (lType.DisplayNames != null && lType.DisplayNames.Length > 0)
                {
                    // The name uses the palette's index, falling back to the last name when there
                    // are fewer names than palettes: palette 3 with two names uses the second.
                    string lName = lType.DisplayNames[Math.Min(lVariation, lType.DisplayNames.Length - 1)];
                    // Names starting with CH_NAME are text keys looked up in the text manager;
                    // others are used as written.
                    if (lName.StartsWith("CH_NAME"))
                        lName = Assets.TEXT_MANAGER.GetText(lName);
                    c.SetProperty(PROPERTY_DISPLAY_NAME, lName);
                    c.SetProperty(PROPERTY_DISPLAY_NAME_UPPER, lName.ToUpperInvariant());
                }
                if (lType.Life > 0)
                {
                    // Easy adds LifeDecrementAtEasy to the base and hard adds LifeIncrementAtHard.
                    // With base 100, -20 and +30, that gives 80, 100 and 130. Life and maximum are
                    // both set, so the character starts full.
                    float lLife = Commands.GetEasyNormalHardValue(lType.Life + lType.LifeDecrementAtEasy, lType.Life, lType.Life + lType.LifeIncrementAtHard);
                    c.SetNum(NUM_LIFE_MAX, MathBasics.Round(lLife));
                    c.SetNum(NUM_LIFE, MathBasics.Round(lLife));
                }
                if (lType.VoicePack != "")
                {
                    c.SetProperty(P_VOICE_ACCESS, c.CurrentDescriptor.Name + lType.VoicePack);
                }
                // Entries whose group is not CHARACTER stop here, after palette, name, life and
                // voice.
                if (lType.Group != StageData.ObjectType.GROUP_TYPE.CHARACTER)
                {
                    return;
                }

                // Scales the character's current walk speed (60 when unset), so calling this twice
                // scales it twice.
                c.SetNum(NUM_WALK_SPEED, c.GetNum(NUM_WALK_SPEED, 60) * lType.WalkVelScale);
                c.SetNum("_wlk_accel_time", lType.WalkVelAccelTime);
                c.SetNum("_wlk_ease_dist", lType.WalkDistanceToEase);
                c.SetNum("_wlk_osc_min", lType.WalkVelOscilationMin);
                c.SetNum("_wlk_osc_max", lType.WalkVelOscilationMax);
                c.SetNum("_wlk_osc_freq", lType.WalkVelOscilationFrequency);
                c.SetNum("_auto_parry_factor", lType.ParryProbability);
                c.SetNum("_auto_parry_factor_air", lType.ParryProbabilityAir);
                c.SetFlag(FLAG_DISABLE_STAND_PARRY, !lType.EnableParryStand);
                c.SetFlag(FLAG_DISABLE_AIR_PARRY, !lType.EnableParryAir);
                c.SetNum("_ai_throw_probability", lType.ThrowProbability);
                c.SetNum("_attack_power_scale", lType.AttackPowerScale);
                if (lType.UseForceGrabEscapeTime)
                {
                    c.SetNum(AI_NUM_FORCED_GRAB_ESCAPE_TIME, lType.GrabEscapeTime);
                }
                c.SetFlag(FLAG_HARD_TO_PUNISH, lType.HardToPunish);
                c.SetFlag(AI_FLAG_SAFE_RISE, lType.SafeRise);
                c.SetFlag(AI_FLAG_AUTO_AIR_RECOVERY, lType.AirRecovery);
                c.SetFlag(FLAG_ARMOR_MODE, lType.ArmorMode);
                c.SetFlag(FLAG_UNBREAKABLE_BODY, lType.UnbreakableBody);
                if (lType.AI != null)
                {
                    c.SetProperty(P_AI_KEY_ACCESS, lType.AI);
                }
                // A negative AIFrequency keeps whatever frequency the character already has.
                if (lType.AIFrequency >= 0)
                {
                    c.SetNum(AI_NUM_FREQUENCY, lType.AIFrequency);
                    c.SetNum(AI_NUM_FREQUENCY_VAR, lType.AIFrequencyVariation);
                }
                foreach (var lBehavior in lType.AIBehaviors)
                {
                    c.SetBehavior(lBehavior.Key, new ActionCode<GameCharacter>(lBehavior.Value));
                }
            }

            internal static void FreezeTeamAI(float aTime, string aTeam)
            {
                foreach (GameCharacter c in StagePlayer.Inst.Manager.GetGameCharactersByTeam(aTeam).OfType<GameCharacter>())
                {
                    // Applies to every member of the team whatever its state: its chase is cleared
                    // and it gets the wait timer.
                    c.SetChaseMode(GameCharacter.CHASE_MODE.NONE);
                    c.AddTimer(TIMER_CPU_WAIT, aTime, false);
                }
            }

            /// <summary>
            /// Makes a character walk to a place (within a random range) and then take the end mode (a state key, or a literal state).
            /// </summary>
            internal static void SetFollowDestination(GameCharacter o, int x, int z, string aEndMode, int rangeX = 0, string aCustomAnim = null, float aAnimSpeed = 1f, float aWalkSpeed = 1f, bool useRangeY = true)
            {
                int lX = x + (rangeX > 0 ? o.Rnd.GetIntBetween(-rangeX, rangeX) : 0);
                // X varies by up to ±rangeX. Unless useRangeY is false, Z varies by up to
                // ±rangeX/2 with integer division: rangeX 20 gives X ±20 and Z ±10. A rangeX of 0
                // turns off both.
                int lZ = z + (useRangeY && rangeX > 0 ? o.Rnd.GetIntBetween(-rangeX / 2, rangeX / 2) : 0);
                o.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
                o.SetChasePosition(lX, o.Y, lZ);
                o.SetProperty(P_END_MODE, aEndMode);
                o.SetFlag(FLAG_TRYING_TO_REACH_PLACE, true);
                // The flag is cleared when aCustomAnim is null, while a P_CUSTOM_ANIM stored by an
                // earlier call stays in place.
                o.SetFlag(FLAG_USE_CUSTOM_ANIM, aCustomAnim != null);
                if (aCustomAnim != null)
                {
                    o.SetProperty(P_CUSTOM_ANIM, aCustomAnim);
                }
                o.SetNum(NUM_CUSTOM_AUTO_ANIM_SPEED, aAnimSpeed);
                o.SetNum(NUM_CUSTOM_AUTO_WALK_SPEED, aWalkSpeed);
                o.RequestStateLiteral("HUMAN_COMMAND_WALK");
            }

            internal static GameCharacter SpawnCharacter(int x, int y, int z, string aType, bool aFacingLeft, string aTeam, string aState)
            {
                // Enemies, items and neutral each get their own alias. Any other team, including
                // the three player teams, gets "player".
                string lAlias = aTeam == TEAM_ENEMIES ? "enemy" : (aTeam == TEAM_ITEMS ? "item" : (aTeam == TEAM_NEUTRAL ? "neutral" : "player"));
                GameCharacter.InitializationParameters lParams = new GameCharacter.InitializationParameters(aType, x, y, z,
                    aFacingLeft ? FacingDirection.LEFT : FacingDirection.RIGHT, aState, null, aTeam, lAlias, null, null);
                IGameCharacterManager lManager = StagePlayer.Inst.Manager;
                return lManager.GetGameCharacterById(lManager.AddGameCharacter(lParams)) as GameCharacter;
            }

            internal static int GetDistanceToFloor(int x, int y, int z)
            {
                // Returns the floor value at x and z minus y, which is 0 at floor level.
                return GameField.Inst.GetFloorAt(x, z) - y;
            }

            /// <summary>
            /// The character a hit comes from: the thrower of a projectile, or the hitter itself.
            /// </summary>
            internal static GameCharacter GetGuilty(GameCharacter o)
            {
                uint lGuiltyId = o.GetMemorizedId(ID_GUILTY, 0);
                // An id of 0 means nothing is memorized, so the character is its own culprit. The
                // as cast yields null when the id resolves to something that is not a
                // GameCharacter.
                if (lGuiltyId == 0)
                {
                    return o;
                }
                return o.CurrentManager.GetGameCharacterById(lGuiltyId) as GameCharacter;
            }

            internal static void SpeedScaleByDifficulty(GameCharacter o, float aLow, float aMid, float aHigh)
            {
                o.SetAnimSpeed(GetNumByDifficulty(o, aLow, aMid, aHigh));
            }

            /// <summary>
            /// Throws a character as if it had been hit.
            /// </summary>
            internal static void AutoHitCharacter(GameCharacter o, float aVelX, float aVelY, float aVelZ, float aPauseTime)
            {
                // Forces the air-damage state with the three velocities as actions of that
                // request, then sets the pause time.
                o.ForceRequestStateWithActions(DAMAGE_AIR,
                    new DorteRia.Actions.Physic.SetVelX(aVelX),
                    new DorteRia.Actions.Physic.SetVelY(aVelY),
                    new DorteRia.Actions.Physic.SetVelZ(aVelZ));
                o.PauseTime = aPauseTime;
            }
        }

        public static partial class Specifics
        {
            internal static void Suicide(GameCharacter o)
            {
                Code.Suicide(o);
            }

            /// <summary>
            /// A guard stops waiting once it is hit or a player attacks near it.
            /// </summary>
            internal static bool CabaretGuardAltCondition(GameCharacter c)
            {
                // Any life below the maximum counts as being hit. With the maximum missing it
                // defaults to 0, so this test never triggers.
                if (c.GetNum(NUM_LIFE, 0) < c.GetNum(NUM_LIFE_MAX, 0))
                {
                    return true;
                }
                // Checks player indexes 0 to 2. A player counts only within 64 on X, with Z
                // ignored, and while its state's category is attack.
                for (int i = 0; i < 3; i++)
                {
                    GameCharacter lPlayer = StagePlayer.Inst.GetPlayerByIndex(i);
                    if (lPlayer != null && Math.Abs(lPlayer.X - c.X) < 64 && lPlayer.CurrentState.GetCategory() == STATE_TYPE_ATTACK)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal static partial class Effects
        {
            /// <summary>
            /// Makes every animation of the "effects" library a particle effect of the same name.
            /// </summary>
            internal static void Initialize()
            {
                foreach (var lAnim in AnimLibraryCollections.Inst.Get("effects").GetAnims())
                {
                    // Effects already registered under the same key are kept, so running
                    // Initialize again does not replace them.
                    if (CommonData.Inst.GetEffect(lAnim.Key) == null)
                    {
                        // Looping animations loop forever (-1); others play once.
                        CommonData.Inst.AddEffect(lAnim.Key, new ParticleEffect.Definition { Animation = lAnim.Value, LoopTimes = lAnim.Value.IsLoop ? -1 : 1 });
                    }
                }
            }
        }
    }
}
