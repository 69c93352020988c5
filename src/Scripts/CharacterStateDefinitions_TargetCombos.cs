/*
 * Builds one state of a character's standing target-combo chain through the composer's
 * order-dependent API. ComposeState opens the state, and the start actions, triggers, conditions
 * and actions added after it are read in call order, so their sequence matters. Each call defines
 * one hit. Hits before aLastHit write the next attack's state name into "_next_stand_attack" when
 * they connect, and the first hit reads that property to jump straight to attack 2.
 */
using System;
using DorteRia;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Timing;
using static DorteRia.Actions.Animation;
using static DorteRia.Conditions.Gameplay;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        #region Public Part

        private void DefineTargetComboHeader(string aCharacter, string aWeapon, int aHitIndex, int aLastHit, string aAnim, bool aThrowCancel, string aCustomNextAttack, params IAction<GameCharacter>[] aStartActions)
        {
            // With aCharacter "axel" and aWeapon "knife", the state prefix becomes "AXEL_KNIFE".
            // The hit name uses only the character, for example "axel_target_combo2", so weapon
            // and bare-hand variants share hit names.
            string characterFull = aCharacter.ToUpperInvariant();
            bool isWeapon = !String.IsNullOrEmpty(aWeapon);
            aCharacter = characterFull + (isWeapon ? ("_" + aWeapon.ToUpperInvariant()) : "");
            string hitName = characterFull.ToLowerInvariant() + "_target_combo" + aHitIndex;

            GameCharacter.StateDef stateDef = GameCharacter.StateDef.Default;
            stateDef.SpritePriority = 1;
            // Hit 1 is named "AXEL_ATTACK" with no suffix, and hit 3 is named "AXEL_ATTACK_3".
            ComposeState(aCharacter + "_ATTACK" + (aHitIndex == 1 ? "" : "_" + aHitIndex), "attack", stateDef, PHYSIC_STAND);

            AddPermittedTypes("sp_attack");
            AddStartAction(new SetAnim(aAnim));
            // Only non-final hits may start a jump from their first frame.
            if (aHitIndex < aLastHit)
            {
                AddStartAction(new AddPermittedStatesByName("pre_jump"));
            }
            if (!isWeapon)
            {
                AddStartAction(ACT_ENABLE_TEMP_FLAG("_boomerang_take_exception"));
            }
            else
            {
                AddStartAction(new AddPermittedStatesByName("weapon_throw"));
            }
            AddStartAction(ACT_STOP_WALK_VEL);
            // Non-final hits reset "_combo_timer" here; a connecting hit extends it further down.
            if (aHitIndex != aLastHit)
            {
                AddStartAction(ActionIf(COND_GLOBAL_BOOL("enemies_do_chain_combo", false), ACT_ENABLE_TEMP_FLAG("_no_autocombo")));

                AddStartAction(new AddTimer("_combo_timer", 0));
            }
            else
            {
                AddStartAction(ActionIf(CondCode(Code.IsInvincibleOnLastHits), ACT_ENABLE_TEMP_FLAG("_inv_against_normals")));
            }

            if (aThrowCancel)
            {
                // When up or down is held, or the AI's random throw check passes, a grab named
                // from the character alone (for example "AXEL_GRAB_THROW") is created instead of
                // the opening hit.
                AddStartAction(ActionIf(Or(IsDownDir(PadDir.DOWN), IsDownDir(PadDir.UP), CondCode(Code.AI.GetThrowRandom)),
                new CustomActions.CreateGrab(characterFull + "_GRAB_THROW", false, false)));
            }
            else if (isWeapon)
            {
                AddStartAction(new CustomActions.CreateCustomWeaponHit(hitName, aIsForward: true));
            }
            else
            {
                AddStartAction(new CustomActions.CreateCustomHit(hitName, aIsForward: true));
            }
            if (aHitIndex == 1)
            {

                // Runs before the reset below. If the last connecting hit left attack 2 queued,
                // this state redirects there. Otherwise the property falls back to the base attack
                // name, restarting the chain.
                AddStartAction(ActionIf(new IsPropertyEquals("_next_stand_attack", aCharacter + "_ATTACK_2"),
                RequestStateLiteral(aCharacter + "_ATTACK_2")));
            }
            AddStartAction(new SetProperty("_next_stand_attack", aCharacter + "_ATTACK"));

            foreach (IAction<GameCharacter> act in aStartActions)
            {
                AddStartAction(act);
            }

            // The next three triggers re-create the hit on flag changes. The refresh flag with alt
            // flag 1 spawns the normal hit forward. The refresh flag with hit-alt flag 1 spawns
            // the "_alt1" hit forward. The change flag with hit-alt flag 1 spawns the "_alt1" hit
            // backward.
            AddTriggerOnce();
            AddCondition(COND_HIT_REFRESH_FLAG);
            AddCondition(COND_ALT_FLAG_1);
            if (!isWeapon)
            {
                AddAction(new CustomActions.CreateCustomHit(hitName, aIsForward: true));
            }
            else
            {
                AddAction(new CustomActions.CreateCustomWeaponHit(hitName, aIsForward: true));
            }
            AddTriggerOnce();
            AddCondition(COND_HIT_REFRESH_FLAG);
            AddCondition(COND_HIT_ALT_FLAG_1);

            if (!isWeapon)
            {
                AddAction(new CustomActions.CreateCustomHit(hitName + "_alt1", aIsForward: true));
            }
            else
            {
                AddAction(new CustomActions.CreateCustomWeaponHit(hitName + "_alt1", aIsForward: true));
            }
            AddTriggerOnce();
            AddCondition(COND_HIT_CHANGE_FLAG);
            AddCondition(COND_HIT_ALT_FLAG_1);

            if (!isWeapon)
            {
                AddAction(new CustomActions.CreateCustomHit(hitName + "_alt1", aIsForward: false));
            }
            else
            {
                AddAction(new CustomActions.CreateCustomWeaponHit(hitName + "_alt1", aIsForward: false));
            }
            // A throw-cancel state may have spawned a grab at start instead of a hit, so the plain
            // hit is spawned again on refresh.
            if (aThrowCancel)
            {
                AddTriggerOnce();
                AddCondition(COND_HIT_REFRESH_FLAG);
                if (!isWeapon)
                {
                    AddAction(new CustomActions.CreateCustomHit(hitName, aIsForward: true));
                }
                else
                {
                    AddAction(new CustomActions.CreateCustomWeaponHit(hitName, aIsForward: true));
                }
            }
            AddTriggerOnce("back to stand");
            AddCondition(COND_ANIM_END);
            AddAction(new RequestState(Str("stand")));

            if (aHitIndex < aLastHit)
            {
                // On a connecting hit, the combo window is extended by the global "combo_time"
                // (0.5 by default). The next attack becomes index + 1, or aCustomNextAttack when
                // one is given.
                AddTriggerOnce();
                AddCondition(new IsTempFlagEnabled("_hit"));
                AddAction(new AddTimer("_combo_timer", GlobalNumber("combo_time", 0.5f)));

                if (String.IsNullOrEmpty(aCustomNextAttack))
                {
                    AddAction(new SetProperty("_next_stand_attack", aCharacter + "_ATTACK_" + (aHitIndex + 1)));
                }
                else
                {
                    AddAction(new SetProperty("_next_stand_attack", aCustomNextAttack));
                }
                AddAction(ACT_SET_VEL_X(0));
                AddAction(ActionIf(IsHumanControlled, ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES_ACTIONS)));
                AddAction(ACT_CPU_AUTO_COMBO_ALWAYS);
            }
            else
            {
                // The final hit instead unlocks anti-air and jump states and ends player
                // invincibility once it connects.
                AddTriggerOnce();
                AddCondition(new IsTempFlagEnabled("_hit"));

                AddAction(ACT_SET_VEL_X(0));
                AddAction(new AddPermittedStatesByName("anti_air"));
                AddAction(new AddPermittedStatesByName("pre_jump"));
                DisablePlayerInvincibiltyAfterHitConnect();
            }
            // When control returns to a human player, any action can cancel this state, and the
            // "_inv_against_normals" flag set at start on last hits is cleared.
            AddTriggerOnce();
            AddCondition(COND_REGAIN_CONTROL_FLAG);
            AddCondition(IsHumanControlled);
            AddAction(ACT_ENABLE_CANCEL_INTO(Code.ALL_STATE_TYPES_ACTIONS));
            AddAction(ActionIf(CondCode(Code.IsInvincibleOnLastHits), ACT_DISABLE_TEMP_FLAG("_inv_against_normals")));
        }
        #endregion
    }
}
