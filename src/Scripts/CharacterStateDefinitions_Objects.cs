/*
 * Composes the states of non-fighter objects: items, weapons, breakable props, projectiles and the
 * bikes of one stage. DefineObjectStates calls the four groups in turn. Each state is built as a
 * chain of start actions and triggers on the state composed last. The shared helpers
 * AddLyingObjectPhysic and DisappearByStateTime append common trigger blocks. DefineThrownWeapon
 * and DefineBikeState leave their state current so the caller can add more triggers. Small static
 * methods pick animations from character properties or apply custom hits, and they run as action
 * code inside these states.
 */
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;
using DorteRia;
using static DorteRia.Actions.Animation;
using static DorteRia.Actions.Gameplay;
using static DorteRia.Actions.Physic;
using static DorteRia.Conditions.Gameplay;
using static DorteRia.Conditions.Interaction;
using static DorteRia.Conditions.Physics;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public partial class CharacterStateDefinitions : GameCharacterStateComposer
    {
        #region Objects
        private void DefineObjectStates()
        {
            // Each group composes literal state names, so the order only matters if two groups
            // reuse a name.
            DefineItemStates();
            DefineWeaponStates();
            DefineBreakableStates();
            DefineProjectileStates();
        }

        private void DefineItemStates()
        {
            // The animation is chosen at start by SetItemAnimation rather than fixed here, so one
            // state serves every item.
            ComposeState("ITEM_NORMAL", "", GetStateDef(null));
            AddStartAction(ActionCode(SetItemAnimation));
            // Items only need gravity and a stop on the floor; they have no expiry.
            AddLyingObjectPhysic();

            // This state has no start actions and only runs the blink code while the item is not
            // linked to another character.
            ComposeState("ITEM_PERSISTENT", "", GetStateDef(null));
            AddTriggerInfinite("blink");
            AddCondition(Not(new IsLinkedToOther()));
            AddAction(ActionCode(Code.Specifics.ItemUpdateBlink));

            ComposeState("BONUS_ITEM_NORMAL", "", GetStateDef("bonus"));
            AddLyingObjectPhysic();

            // A loose physics effect falls, bounces once, rests and disappears after 1.5 s.
            ComposeState("PHYSIC_EFFECT_NORMAL", "", GetStateDef(null));
            AddStartAction(ActionCode(Code.Specifics.PhysicEffectInitialize));
            AddStartAction(ACT_RESTORE_GRAVITY);
            // The 0.05 s delay keeps an effect spawned on the floor from counting its first frame
            // as a landing.
            AddTriggerOnce("bounce");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.05f));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(ActionCode(PlayCustomSound));
            // The bounce sends it up at 60 (negative Y is upward) and halves its X and Z speed,
            // e.g. 80 becomes 40.
            AddAction(ACT_SET_VEL_Y(-60f));
            AddAction(new VelScaleX(0.5f));
            AddAction(new VelScaleZ(0.5f));
            // "rest" runs every frame only after "bounce" has been consumed, so the first landing
            // always bounces instead of stopping.
            AddTriggerInfinite("rest");
            AddCondition(new WasTriggerConsumed("bounce"));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(ACT_STOP_WALK_VEL);
            // With 1.5 s the effect starts blinking at 1.125 s and is killed at 1.5 s.
            DisappearByStateTime(1.5f);
        }

        private void DefineWeaponStates()
        {
            // A weapon lying in its normal state drops any interaction and just falls and rests
            // like an item.
            ComposeState("WEAPON_NORMAL", "", GetStateDef("stand"));
            AddStartAction(new ClearInteraction());
            AddLyingObjectPhysic();

            ComposeState("WEAPON_PERSISTENT", "", GetStateDef(null));
            AddTriggerInfinite("blink");
            AddCondition(Not(new IsLinkedToOther()));
            AddAction(ActionCode(Code.Specifics.ItemUpdateBlink));

            // Dropped by its holder or stopped by a hit: bounces and lies, or vanishes when used up.
            ComposeState("WEAPON_RELEASED", "", GetStateDef("fall"));
            AddStartAction(new ClearInteraction());
            AddStartAction(ACT_RESTORE_GRAVITY);
            // Scaling X by -0.25 reverses and cuts the speed, e.g. a weapon flying at 240 bounces
            // back at -60, while VelY -120 pops it up.
            AddStartAction(new VelScaleX(-0.25f));
            AddStartAction(ACT_SET_VEL_Y(-120f));
            AddTriggerOnce("land");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.05f));
            AddCondition(COND_FALL_TO_FLOOR);
            // On landing, a used-up weapon goes to WEAPON_VANISH; any other weapon returns to its
            // "normal" state and can be picked up again.
            AddAction(ActionIfElse(CondCode(Code.Specifics.IsWeaponConsumed), new RequestStateLiteral("WEAPON_VANISH"), new RequestState("normal")));

            // The vanish animation gets 0.5 s before the weapon is killed.
            ComposeState("WEAPON_VANISH", "", GetStateDef("vanish"));
            AddStartAction(new ClearInteraction());
            AddStartAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("gone");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.5f));
            AddAction(ACT_CHARACTER_KILL);

            // Both straight throws end the same way, on a hit, on wall contact or after 1.5 s, and
            // then go to "released".
            DefineThrownWeapon("WEAPON_THROWN", "thrown");
            AddThrownWeaponEnd();
            DefineThrownWeapon("WEAPON_THROWN_SPIN", "spin");
            AddThrownWeaponEnd();

            // The boomerang uses the thrown setup but replaces the end rule: it never ends on a
            // hit, only on wall contact or after 1.5 s.
            DefineThrownWeapon("BOOMERANG_THROWN", "spin");
            AddTriggerOnce("return");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.4f));
            // After 0.4 s it turns around and is set to 240 again, so it flies back toward where
            // it came from.
            AddAction(new TurnFacing(true));
            AddAction(ACT_SET_VEL_X(240f));
            // The catch logic is checked every frame, but only once the return has happened.
            AddTriggerInfinite("catch");
            AddCondition(new WasTriggerConsumed("return"));
            AddAction(ActionCode(Code.Specifics.TakeBoomerangLogic));
            AddTriggerOnce("end");
            AddCondition(Or(COND_WEAPON_STAGE_CONTACT, COND_IS_STATETIME_GREATER_THAN(1.5f)));
            AddAction(new RequestState("released"));
        }

        /// <summary>
        /// A weapon flying after its holder threw it (weapon_throw), hitting with its own "&lt;weapon&gt;_thrown" hit.
        /// </summary>
        private void DefineThrownWeapon(string aStateName, string aAnimation)
        {
            // The flight is straight: gravity, VelY and VelZ are zeroed and VelX is set to 240.
            ComposeState(aStateName, "attack", GetStateDef(aAnimation));
            AddStartAction(new SetGravity(0f));
            AddStartAction(ACT_SET_VEL_X(240f));
            AddStartAction(ACT_STOP_VEL_Y);
            AddStartAction(ACT_STOP_VEL_Z);
            AddStartAction(new SetNumRelative("w_uses", 1f));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_can_stop_weapons"));
            // The hit is applied at the start, so it is active for the whole flight and uses the
            // "thrown" hit of the weapon's type.
            AddStartAction(ActionCode(ApplyThrownWeaponHit));
            AddTriggerOnce("out");
            // Leaving the screen hands the weapon to Code.WeaponOutOfBounds once, whatever the
            // other triggers do.
            AddCondition(CondCode(IsOutOfScreen));
            AddAction(ActionCode(Code.WeaponOutOfBounds));
        }

        private void AddThrownWeaponEnd()
        {
            AddTriggerOnce("end");
            // Whichever comes first ends the flight: a connected hit, contact with a forward or
            // back wall, or 1.5 s.
            AddCondition(Or(new IsTempFlagEnabled("_hit"), COND_WEAPON_STAGE_CONTACT, COND_IS_STATETIME_GREATER_THAN(1.5f)));
            AddAction(new RequestState("released"));
        }

        private void DefineBreakableStates()
        {
            ComposeState("BREAKABLE_NORMAL", "", GetStateDef(null));
            // Normal and broken breakables pick their animation at start from properties, so one
            // state fits every prop.
            AddStartAction(ActionCode(SetBreakableNormalAnimation));
            AddLyingObjectPhysic();

            ComposeState("BREAKABLE_BROKEN", "", GetStateDef(null));
            AddStartAction(ActionCode(SetBreakableBrokenAnimation));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            // DropDeathItems is guarded by FLAG_ALREADY_THROW_DEATH_ITEMS, so a prop drops its
            // items only once even if this state is entered again.
            AddStartAction(ActionCode(DropDeathItems));
            // After 0.1 s, any floor contact stops the horizontal and depth speed; the delay lets
            // the broken prop leave the floor first.
            AddTriggerInfinite("on floor");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.1f));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(ACT_STOP_WALK_VEL);
            // A prop flagged "_breakable_fixed" stays broken on the field; any other prop blinks
            // from 1 s and is killed at 1.5 s.
            AddTriggerOnce("blink");
            AddCondition(Not(new IsFlagEnabled("_breakable_fixed")));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1f));
            AddAction(ACT_ENABLE_TEMP_FLAG("_deading_blink"));
            AddTriggerOnce("gone");
            AddCondition(Not(new IsFlagEnabled("_breakable_fixed")));
            AddCondition(COND_IS_STATETIME_GREATER_THAN(1.5f));
            AddAction(ACT_CHARACTER_KILL);

            // The drum rolls forward at 90 and goes back to "default" when it hits a forward wall
            // or after 4 s.
            ComposeState("BREAKABLE_DRUM_ROLLING", "", GetStateDef("drum_roll"));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddStartAction(ACT_SET_VEL_X(90f));
            AddTriggerOnce("stop");
            AddCondition(Or(new IsAgainstForwardWall(), COND_IS_STATETIME_GREATER_THAN(4f)));
            AddAction(new RequestState("default"));

            // Background props set no gravity or floor physic; the flag "_draw_on_back" keeps them
            // behind the characters.
            ComposeState("BACK_BREAKABLE_NORMAL", "", GetStateDef(null));
            AddStartAction(ActionCode(SetBreakableNormalAnimation));
            AddStartAction(new SetFlag("_draw_on_back", true));

            // A hit shows the hit animation and blinks, then the prop returns to "default" after
            // 0.25 s.
            ComposeState("BACK_BREAKABLE_DAMAGED", "", GetStateDef(null));
            AddStartAction(ActionCode(SetBreakableHitAnimation));
            AddStartAction(ActionCode(Code.Specifics.BreakableDamageBlink));
            ChangeStateByStateTime("default", 0.25f);

            ComposeState("BACK_BREAKABLE_BROKEN", "", GetStateDef(null));
            AddStartAction(ActionCode(SetBreakableBrokenAnimation));
            AddStartAction(ACT_ENABLE_TEMP_FLAG("_inv_against_normals"));
            AddStartAction(ActionCode(DropDeathItems));
        }

        private void DefineProjectileStates()
        {
            // Projectiles fly with zero gravity and the speed they were given at spawn.
            ComposeState("PROJECTILE_NORMAL", "attack", GetStateDef("red_dot"));
            AddStartAction(new SetGravity(0f));
            AddTriggerOnce("end");
            // The stage contact includes standing on the floor, so it counts only after 0.1 s;
            // otherwise a projectile spawned on the floor would end at once.
            AddCondition(Or(new IsTempFlagEnabled("_hit"),
                            And(COND_IS_STATETIME_GREATER_THAN(0.1f), COND_PROJECTILE_STAGE_CONTACT),
                            COND_IS_STATETIME_GREATER_THAN(3f),
                            CondCode(IsOutOfScreen)));
            // A projectile with an end animation property plays it in PROJECTILE_END; without one
            // it is killed on the spot.
            AddAction(ActionIfElse(new HasProperty(Code.P_PROJECTILE_END_ANIM), new RequestStateLiteral("PROJECTILE_END"), ACT_CHARACTER_KILL));

            // Interaction and movement stop, and the projectile is killed when the end animation
            // finishes.
            ComposeState("PROJECTILE_END", "", GetStateDef(null));
            AddStartAction(new ClearInteraction());
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(ACT_STOP_VEL_Y);
            AddStartAction(ActionCode(SetProjectileEndAnimation));
            AddTriggerOnce("gone");
            AddCondition(COND_ANIM_END);
            AddAction(ACT_CHARACTER_KILL);

            // The bikes of the truck stage: thrown by a crashed rider, they bounce on the floor and explode.
            DefineBikeState("PROJECTILE_BIKE_FLOOR_RELEASE");
            // After 0.1 s in the air, the first landing starts the bounce state.
            AddTriggerOnce("land");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.1f));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(new RequestStateLiteral("PROJECTILE_BIKE_AIR_RELEASE_BOUNCE"));

            // This state is built exactly like the floor release, with the same landing rule.
            DefineBikeState("PROJECTILE_BIKE_AIR_RELEASE");
            AddTriggerOnce("land");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.1f));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(new RequestStateLiteral("PROJECTILE_BIKE_AIR_RELEASE_BOUNCE"));

            // The bounce sends the bike up at 90 with half its X speed. It rests on the next
            // landings and explodes 2 s after the bounce started.
            ComposeState("PROJECTILE_BIKE_AIR_RELEASE_BOUNCE", "attack", GetStateDef(null));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddStartAction(ACT_SET_VEL_Y(-90f));
            AddStartAction(new VelScaleX(0.5f));
            AddTriggerInfinite("rest");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.1f));
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(ACT_STOP_WALK_VEL);
            AddTriggerOnce("explode");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(2f));
            AddAction(new RequestStateLiteral("PROJECTILE_BIKE_EXPLODE"));

            // The bike becomes invisible, makes the explosion effect and applies the explosion hit
            // at once, then is killed after 0.25 s.
            ComposeState("PROJECTILE_BIKE_EXPLODE", "attack", GetStateDef(null));
            AddStartAction(ACT_STOP_WALK_VEL);
            AddStartAction(new SetFlag("_not_visible", true));
            AddStartAction(ActionCode(Code.Utils.MakeExplosion));
            AddStartAction(ActionCode(ApplyBikeExplosionHit));
            AddTriggerOnce("gone");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(0.25f));
            AddAction(ACT_CHARACTER_KILL);
        }

        private void DefineBikeState(string aStateName)
        {
            // The "hit" trigger has the Always condition, so the bike hit is applied on the first
            // check of the state, and only once.
            ComposeState(aStateName, "attack", GetStateDef(null));
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddTriggerOnce("hit");
            AddCondition(Always);
            AddAction(ActionCode(ApplyBikeHit));
        }

        private void AddLyingObjectPhysic()
        {
            // Restores default gravity and stops X and Z speed every frame the object lands; its Y
            // speed is left to the landing.
            AddStartAction(ACT_RESTORE_GRAVITY);
            AddTriggerInfinite("on floor");
            AddCondition(COND_FALL_TO_FLOOR);
            AddAction(ACT_STOP_WALK_VEL);
        }

        private void DisappearByStateTime(float aTime)
        {
            AddTriggerOnce("blink");
            // The blink starts at three quarters of the time, e.g. 1.125 s for 1.5 s, and the kill
            // comes at the full time.
            AddCondition(COND_IS_STATETIME_GREATER_THAN(aTime * 0.75f));
            AddAction(ACT_ENABLE_TEMP_FLAG("_deading_blink"));
            AddTriggerOnce("gone");
            AddCondition(COND_IS_STATETIME_GREATER_THAN(aTime));
            AddAction(ACT_CHARACTER_KILL);
        }

        private static void SetItemAnimation(GameCharacter o)
        {
            // Items without an "_item_anim" property use the "default" animation.
            o.SetAnim(o.GetProperty("_item_anim", "default"));
        }

        private static void SetBreakableNormalAnimation(GameCharacter o)
        {
            // The normal animation falls back to the descriptor's name, so a prop whose animation
            // matches its name needs no property.
            o.SetAnim(o.GetProperty("_break_anim_normal", o.CurrentDescriptor.Name));
        }

        private static void SetBreakableHitAnimation(GameCharacter o)
        {
            // Lookup order: "_break_anim_hit", then "_break_anim_normal", then the descriptor's
            // name.
            o.SetAnim(o.GetProperty("_break_anim_hit", o.GetProperty("_break_anim_normal", o.CurrentDescriptor.Name)));
        }

        private static void SetBreakableBrokenAnimation(GameCharacter o)
        {
            // The fallback adds "_broken" to the descriptor's name, e.g. "barrel" becomes
            // "barrel_broken".
            o.SetAnim(o.GetProperty("_break_anim_break", o.CurrentDescriptor.Name + "_broken"));
        }

        private static void SetProjectileEndAnimation(GameCharacter o)
        {
            // This runs only from PROJECTILE_END, which is entered only when this property exists.
            o.SetAnim(o.GetProperty(Code.P_PROJECTILE_END_ANIM));
        }

        private static void ApplyThrownWeaponHit(GameCharacter o)
        {
            // The three apply methods differ only in the hit suffix ("thrown", "bike",
            // "bike_explosion") looked up for the character's type.
            Code.Utils.ApplyCustomHitByCharacterType(o, "thrown", false, false);
        }

        private static void ApplyBikeHit(GameCharacter o)
        {
            Code.Utils.ApplyCustomHitByCharacterType(o, "bike", false, false);
        }

        private static void ApplyBikeExplosionHit(GameCharacter o)
        {
            Code.Utils.ApplyCustomHitByCharacterType(o, "bike_explosion", false, false);
        }

        private static void PlayCustomSound(GameCharacter o)
        {
            // With no custom sound property, an empty name is looked up; when that yields no
            // sound, nothing plays.
            Sound lSound = CommonData.Inst.GetSound(o.GetProperty(Code.P_CUSTOM_SOUND, ""));
            if (lSound != null)
            {
                // The sound plays at half volume, with a random factor between 0.9 and 1.1 so
                // repeated bounces do not sound the same.
                Commands.PlaySound(lSound, 0.5f, o.Rnd.GetFloatBetween(0.9f, 1.1f));
            }
        }
        #endregion
    }
}
