/*
 * Builds the game's registry of named descriptors (fighters, fighter clones, simple effect and
 * item entries, foods, a power-up, weapons and breakable props) by filling one shared descriptor
 * at a time and handing each finished one to AddDesc. Every Compose and Define helper first calls
 * PrepareDesc, which commits the descriptor in progress and then starts a fresh or copied one.
 * Because of that, the Set* helpers and direct Desc calls that follow a helper act on the entry it
 * just started. OnScript runs the definitions in order and ends with EndDefinition, which commits
 * the last entry. Inst creates the single instance on first use.
 */
using System;

using DorteRia;

namespace BeatEmUpGame.Scripts
{
    /// <summary>
    /// Holds the definition sequence; the private constructor means outside code reaches it only
    /// through Inst.
    /// </summary>
    public class CharacterDescriptors : GameCharacterDescriptorComposer
    {
        /// <summary>
        /// The descriptor currently being filled, static and shared by every helper, and null from
        /// construction until the first PrepareDesc call. Any Set* helper or direct Desc call
        /// applies to whichever entry was started most recently, so such statements must sit after
        /// the Compose or Define call they belong to.
        /// </summary>
        private static GameCharacter.Descriptor Desc;
        /// <summary>
        /// Assigned by the constructor itself, so the object Inst returns on first access is also
        /// the one later accesses return.
        /// </summary>
        private static CharacterDescriptors mInstance;
        /// <summary>
        /// Desc is cleared before Initialize so that the first PrepareDesc call starts a new
        /// descriptor instead of committing one left over in the static field.
        /// </summary>
        private CharacterDescriptors() { mInstance = this; Desc = null; Initialize(); }
        /// <summary>
        /// Starts the next descriptor. On the first call Desc is null, so nothing is committed and
        /// a new descriptor, or a copy of aCopy, is created. Later calls first commit the current
        /// Desc under its Name through AddDesc. They then either replace it with a copy of aCopy or
        /// reset it in place and zero Tallness, so the next entry does not start with the previous
        /// entry's height. Since committing happens here, the final entry is registered only by
        /// EndDefinition.
        /// </summary>
        private void PrepareDesc(GameCharacter.Descriptor aCopy = null) { if (Desc == null) { if (aCopy != null) Desc = GameCharacter.Descriptor.GetCopy(aCopy);else  Desc = new GameCharacter.Descriptor(); } else { AddDesc(Desc.Name, Desc); if (aCopy != null) Desc = GameCharacter.Descriptor.GetCopy(aCopy);else { Desc.Reset(); Desc.Tallness = 0; } } }

        /// <summary>
        /// Definitions run top to bottom: each block starts with a Compose or Define call, and its
        /// indented lines tune that entry. Clones must come after their originals. The closing
        /// EndDefinition is what registers the last entry, the arcade_farm breakable.
        /// </summary>
        protected override void OnScript()
        {
            // Gal: tallness 46. Life 1.125 becomes 112 after the int truncation in SetFighterLife.
            // Walk speed 1.85 gives 60 * 1.85 = 111 for both player and CPU.
            ComposeFighter(Constants.CHARACTER_TYPE.GAL, 46, "Gal");
                SetFighterLife(1.125f);
                SetFighterWalkSpeed(1.85f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 2.5f);
                SetFighterAiDistances(22, 96, 160);
                Desc.SetNumValue("_sp_meter_recovery_speed", 1.1f);
                Desc.SetNumValue("_sp_atk_self_dmg_by_times", 9f);
                Desc.ActivateFlag("_can_use_weapons");
                Desc.SetNumValue("_talk_point_distance_x", 18f);
                Desc.SetNumValue("_ai_attack_range", 16f);
                Desc.SetNumValue("_ai_attack_range_with_weapon", 24f);
                Desc.SetNumValue("_ai_extra_h_dist", 8f);
                Desc.SetNumValue("_ai_attack_range", 32f);
                Desc.SetNumValue("_ai_attack_range_with_weapon", 48f);
            // Ricardo's AI distances (8, 38, 160) are near, mid and far, in the order
            // SetFighterAiDistances takes them.
            ComposeFighter(Constants.CHARACTER_TYPE.MINOTAUR, 66, "Ricardo");
                SetFighterLife(1.14f);
                SetFighterWalkSpeed(1.5f);
                SetFighterAiTemptations(0.1f, 0.1f, 0.5f, 2.5f);
                SetFighterAiDistances(8, 38, 160);
                Desc.SetNumValue("_sp_meter_recovery_speed", 1f);
                Desc.SetNumValue("_sp_atk_self_dmg_by_times", 10f);
                Desc.ActivateFlag("_can_use_weapons");
                // _pl_underwater_affect is set directly only for Ricardo and F.Norris; the other
                // fighters get no value for it from this file apart from what a clone copies.
                Desc.SetNumValue("_pl_underwater_affect", 0.5f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 56f);
                Desc.SetNumValue("_ai_attack_range_with_weapon", 80f);
            ComposeFighter(Constants.CHARACTER_TYPE.MASTER, 52, "F.Norris");
                SetFighterLife(1.1f);
                SetFighterWalkSpeed(1.6f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 2.5f);
                SetFighterAiDistances(32, 96, 160);
                Desc.SetNumValue("_sp_meter_recovery_speed", 0.9f);
                Desc.SetNumValue("_sp_atk_self_dmg_by_times", 9f);
                Desc.ActivateFlag("_can_use_weapons");
                Desc.SetNumValue("_talk_point_distance_x", 18f);
                Desc.SetNumValue("_pl_underwater_affect", 0.75f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 40f);
                Desc.SetNumValue("_ai_attack_range_with_weapon", 56f);
            ComposeFighter(Constants.CHARACTER_TYPE.PUGICAT, 48, "Pugicat");
                SetFighterLife(1f);
                // The two-argument form takes the player speed first and the CPU speed second: 1.6
                // gives _pl_wlk_spd 96 and 1.25 gives _wlk_spd 75.
                SetFighterWalkSpeed(1.6f, 1.25f);
                SetFighterAiTemptations(0.1f, 0.2f, 1.5f, 2.5f);
                SetFighterAiDistances(20, 64, 128);
                // SetFighterAiDelay stores the negated value, so ai_attack_tempt_reset becomes
                // -0.1 here. Fighters that skip this call keep the 0 default from ComposeFighter.
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 40f);
            ComposeFighter(Constants.CHARACTER_TYPE.RAT, 48, "Filcher");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.4f, 1f);
                SetFighterAiTemptations(0.1f, 0.2f, 0.5f, 2f);
                SetFighterAiDistances(32, 96, 128);
                SetFighterAiDelay(0.1f);
                // SetFighterAiAttackMaxDelay replaces the 0.35 atk_delay default from
                // ComposeFighter with 1 for Filcher.
                SetFighterAiAttackMaxDelay(1f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.SUMOPIG, 48, "Olga");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 0.85f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 1.5f);
                SetFighterAiDistances(28, 108, 320);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.NINJADOVE, 48, "Ryu");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 1.6f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 2.5f);
                SetFighterAiDistances(16, 96, 200);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.LEADGIRL, 48, "Tracy");
                SetFighterLife(1f);
                SetFighterWalkSpeed(2f, 1.6f);
                SetFighterAiTemptations(0.25f, 0.1f, 0.25f, 1f);
                SetFighterAiDistances(32, 64, 78);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 56f);
                Desc.SetNumValue("_ai_extra_h_dist", 8f);
                Desc.SetNumValue("_ai_attack_range", 96f);
            // Bolo sets no extra keys, so _ai_extra_h_dist 16, _ai_attack_range 32 and
            // _ai_attack_range_with_weapon 48 stay at ComposeFighter's defaults.
            ComposeFighter(Constants.CHARACTER_TYPE.JUDOG, 48, "Bolo");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 0.85f);
                SetFighterAiTemptations(0.1f, 0.2f, 2f, 2.5f);
                SetFighterAiDistances(16, 28, 96);
                SetFighterAiDelay(0.1f);
            ComposeFighter(Constants.CHARACTER_TYPE.WOLF, 54, "Wolfang");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.75f, 1.5f);
                SetFighterAiTemptations(0.1f, 0.2f, 2f, 2.5f);
                SetFighterAiDistances(48, 74, 96);
                SetFighterAiDelay(0.05f);
            ComposeFighter(Constants.CHARACTER_TYPE.FLY, 38, "Lt.Fleek");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.75f, 1.5f);
                SetFighterAiTemptations(0.1f, 0.2f, 2f, 2.5f);
                SetFighterAiDistances(28, 64, 96);
                SetFighterAiDelay(0.05f);
                Desc.SetNumValue("_ai_extra_h_dist", 8f);
                Desc.SetNumValue("_ai_attack_range", 32f);
            ComposeFighter(Constants.CHARACTER_TYPE.MONKEY, 54, "Brooky");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.75f, 1.75f);
                // The four temptation values go to near, mid, far and side in that order, so
                // Brooky's side value of 0.5 is below its mid and far values.
                SetFighterAiTemptations(0.05f, 1.5f, 2.5f, 0.5f);
                SetFighterAiDistances(22, 60, 1024);
                SetFighterAiDelay(1f);
                SetFighterAiAttackMaxDelay(0.05f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.DOBERMAN, 54, "Doberman");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.75f, 1.75f);
                SetFighterAiTemptations(0.05f, 1.5f, 2.5f, 0.5f);
                SetFighterAiDistances(24, 60, 1024);
                SetFighterAiDelay(1f);
                SetFighterAiAttackMaxDelay(0.05f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 40f);
                Desc.SetNumValue("_sp_meter_recovery_speed", 4f);
            ComposeFighter(Constants.CHARACTER_TYPE.THAICHICK, 54, "Tsong-Doo");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.75f, 1.75f);
                SetFighterAiTemptations(0.05f, 1.5f, 2.5f, 0.5f);
                SetFighterAiDistances(40, 70, 1024);
                SetFighterAiDelay(1f);
                SetFighterAiAttackMaxDelay(0.05f);
            ComposeFighter(Constants.CHARACTER_TYPE.GENERALTIGER, 48, "G.Tigar");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f);
                SetFighterAiTemptations(0.05f, 0.25f, 0.25f, 2.5f);
                SetFighterAiDistances(22, 74, 106);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 40f);
            ComposeFighter(Constants.CHARACTER_TYPE.BISON, 64, "T.Bison");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 0.85f);
                SetFighterAiTemptations(0.1f, 0.25f, 0.25f, 0.25f);
                SetFighterAiDistances(48, 52, 128);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_talk_point_distance_x", 48f);
                Desc.SetNumValue("_ai_extra_h_dist", 40f);
                Desc.SetNumValue("_ai_attack_range", 64f);
            // The display name is stored as given, so _name holds the literal CH_NAME_COLONEL and
            // _name_upper holds the same text, which is already uppercase.
            ComposeFighter(Constants.CHARACTER_TYPE.COLONEL, 58, "CH_NAME_COLONEL");
                SetFighterLife(1f);
                SetFighterWalkSpeed(2f);
                SetFighterAiTemptations(0.1f, 0.25f, 0.5f, 0.5f);
                SetFighterAiDistances(24, 32, 256);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_talk_point_distance_x", 42f);
                Desc.SetNumValue("_ai_extra_h_dist", 32f);
                Desc.SetNumValue("_ai_attack_range", 64f);
            ComposeFighter(Constants.CHARACTER_TYPE.FATCAT, 48, "O'Hara");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f);
                SetFighterAiTemptations(0.1f, 0.25f, 0.5f, 0.5f);
                SetFighterAiDistances(38, 64, 256);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.CHEETA, 64, "Attary");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 1.6f);
                SetFighterAiTemptations(0.01f, 0.01f, 0.5f, 0.5f);
                SetFighterAiDistances(20, 48, 128);
                SetFighterAiDelay(0.01f);
                Desc.SetNumValue("_talk_point_distance_x", 32f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeFighter(Constants.CHARACTER_TYPE.TURTLE, 64, "Battle-Turtle");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 1.6f);
                SetFighterAiTemptations(0.01f, 0.01f, 0.5f, 0.5f);
                SetFighterAiDistances(36, 50, 128);
                SetFighterAiDelay(0.01f);
                Desc.SetNumValue("_talk_point_distance_x", 32f);
                // Only Battle-Turtle sets _talk_point_distance_x_liedown in this file.
                Desc.SetNumValue("_talk_point_distance_x_liedown", 48f);
                Desc.SetNumValue("_ai_extra_h_dist", 24f);
                Desc.SetNumValue("_ai_attack_range", 80f);

            ComposeFighter(Constants.CHARACTER_TYPE.BAT, 64, "Raven");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 1.6f);
                SetFighterAiTemptations(0.1f, 0.2f, 2f, 2.5f);
                SetFighterAiDistances(32, 100, 200);
                SetFighterAiDelay(0.05f);

            ComposeFighter(Constants.CHARACTER_TYPE.LEADER, 84, "CH_NAME_LEADER");
                SetFighterLife(1f);
                // A walk speed of 3 gives 180 for both the player and the CPU key.
                SetFighterWalkSpeed(3f, 3f);
                SetFighterAiTemptations(0.1f, 0.2f, 1f, 2.5f);
                SetFighterAiDistances(32, 100, 200);
                SetFighterAiDelay(0.05f);
                Desc.SetNumValue("_talk_point_distance_x", 32f);
                Desc.SetNumValue("_ai_extra_h_dist", 8f);
                Desc.SetNumValue("_ai_attack_range", 64f);
                Desc.SetNumValue("_sp_meter_recovery_speed", 3f);

            // Clones
            ComposeClone(Constants.CHARACTER_TYPE.FURRY_GAL, Constants.CHARACTER_TYPE.GAL, "Diane");
                // Diane starts as a copy of the committed Gal descriptor, so every value not set
                // below (tallness, walk speed, temptations and so on) is whatever the copy carries
                // from Gal. Only the AI distances and these two keys are changed.
                SetFighterAiDistances(32, 64, 96);
                Desc.SetNumValue("_ai_extra_h_dist", 8f);
                Desc.SetNumValue("_ai_attack_range", 48f);
            ComposeClone(Constants.CHARACTER_TYPE.BRUTE_MINOTAUR, Constants.CHARACTER_TYPE.MINOTAUR, "Minotauro");
                // SetFighterLife(5) gives 500 for both _max_life and _life on this clone, five
                // times the base of 100.
                SetFighterLife(5f);
                Desc.ActivateFlag("_armor");
            ComposeClone(Constants.CHARACTER_TYPE.GENERIC_NINJA, Constants.CHARACTER_TYPE.MASTER, "Ninja");
                // The clone starts from F.Norris's settings, and its recovery speed becomes 1.5 in
                // place of the copied 0.9.
                Desc.SetNumValue("_sp_meter_recovery_speed", 1.5f);
                SetFighterAiDistances(20, 96, 160);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 40f);

            // Special Characters
            ComposeFighter(Constants.CHARACTER_TYPE.SLAVEGIRL, 50, "Slave Girl");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 0.85f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 2.5f);
                SetFighterAiDistances(32, 64, 96);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_talk_point_distance_x", 18f);
            ComposeFighter(Constants.CHARACTER_TYPE.MAN, 54, "Slave Man");
                SetFighterLife(1f);
                SetFighterWalkSpeed(1.6f, 0.85f);
                SetFighterAiTemptations(0.1f, 0.5f, 0.5f, 2.5f);
                SetFighterAiDistances(32, 64, 96);
                SetFighterAiDelay(0.1f);
                Desc.SetNumValue("_talk_point_distance_x", 18f);
            // Woman, Iris and Elder keep every ComposeFighter default except tallness and talk
            // distance, so their life stays 100 and both walk speeds stay 60.
            ComposeFighter(Constants.CHARACTER_TYPE.WOMAN, 48, "Woman");
                Desc.SetNumValue("_talk_point_distance_x", 16f);
            ComposeFighter(Constants.CHARACTER_TYPE.BRAVEGIRL, 42, "Iris");
                Desc.SetNumValue("_talk_point_distance_x", 16f);
            ComposeFighter(Constants.CHARACTER_TYPE.ELDER, 42, "Elder");
                Desc.SetNumValue("_talk_point_distance_x", 22f);

            // Simple descriptors use the key as both Name and StateDictionary, and aResources for
            // both libraries.
            DefineSimpleDescriptor("physic_effect", "effects");
            DefineSimpleDescriptor("bonus_item", "items");
            DefineSimpleDescriptor("projectile", "effects");
                // The "undefined" _type written by DefineSimpleDescriptor is replaced with
                // projectile for this entry alone.
                Desc.SetPropertyValue("_type", "projectile");

            // Foods register as food_big, food_medium, food_small and food_tiny. In DefineFood,
            // recovery values 1, 0.5, 0.25 and 0.1 map to scores 1000, 500, 250 and 100.
            DefineFood("big", "chicken", 1f);
            DefineFood("medium", "apple", 0.5f);
            DefineFood("small", "default", 0.25f);
            DefineFood("tiny", "default", 0.1f);

            DefinePowerUp("powerup_hyper", "p", "hyper");

            // Sword and pipe pass no dictionary and so use the shared weapon state dictionary; the
            // other three name their own.
            DefineWeapon(Constants.WEAPON_TYPE.SWORD, "SWORD");
            DefineWeapon(Constants.WEAPON_TYPE.PIPE, "PIPE");
            DefineWeapon(Constants.WEAPON_TYPE.BOOMERANG, "BOOMERANG", "boomerang");
            DefineWeapon(Constants.WEAPON_TYPE.KNIFE, "KNIFE", "knife");
            DefineWeapon(Constants.WEAPON_TYPE.NINJASTAR, "NINJASTAR", "ninjastar");

            // DefineBreakable takes width, depth and height: the drum is 32 wide (SideMidSize 16),
            // 13 deep and 28 tall.
            DefineBreakable("drum", 32, 13, 28);
            DefineBreakable("round_table", 52, 20, 22);
            DefineBreakable("chair", 30, 14, 13);
            // The normal and hit animations share one name, and the break animation is
            // prision_door_open.
            DefineBackBreakable("prision_door", "prision_door", "prision_door", "prision_door_open");
            // This runs after DefineBackBreakable, so it replaces the life of 0 set there with 100
            // for the door. Placed before that call, it would have been overwritten.
            SetBreakableLife(100);
            // The argument order differs from DefineBreakable: width 50, height 48, depth 10. As
            // the last entry, it is registered only by the EndDefinition call that follows.
            DefineFixedBreakable("arcade_farm", "arcade_farm", "arcade_broken", 50, 48, 10);
            // The end             
            EndDefinition();
        }

        /// <summary>
        /// Works like DefineBreakable but takes explicit animation names, uses a width, height,
        /// depth parameter order and adds the _breakable_fixed flag. Width is halved with integer
        /// division, so 50 gives SideMidSize 25 and an odd width drops its remainder.
        /// </summary>
        private void DefineFixedBreakable(string aName, string aNormalAnim, string aBrokenAnim, int aWidth, int aHeight, int aDepth)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "breakable");
                Desc.Name = aName;
                Desc.DepthMidSize = aDepth;
                Desc.SideMidSize = aWidth/2;
                Desc.Tallness = aHeight;
                Desc.AnimLibraryKey = "breakables";
                Desc.ImageLibraryKey = "breakables";
                Desc.StateDictionary = "breakable";
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.BreakablePassiveReaction)); 
                Desc.ActivateFlag("_breakable_fixed");
                Desc.SetPropertyValue("_break_anim_normal", aNormalAnim);
                Desc.SetPropertyValue("_break_anim_break", aBrokenAnim);
        }

        /// <summary>
        /// Width is given in full but stored as a half width, so 52 becomes SideMidSize 26 and 30
        /// becomes 15; depth is stored as given. The animation names come from the key, so "chair"
        /// uses chair and chair_broken.
        /// </summary>
        private void DefineBreakable(string aKeyName, int width, int depth, int height)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "breakable");
                Desc.Name = aKeyName;
                Desc.DepthMidSize = depth;
                Desc.SideMidSize = width/2;
                Desc.Tallness = height;
                Desc.AnimLibraryKey = "breakables";
                Desc.ImageLibraryKey = "breakables";
                Desc.StateDictionary = "breakable";
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.BreakablePassiveReaction)); 
                Desc.SetPropertyValue("_break_anim_normal", Desc.Name);
                Desc.SetPropertyValue("_break_anim_break", Desc.Name + "_broken");
        }
        
        /// <summary>
        /// Defines a back breakable with fixed dimensions (half width 16, depth 2, tallness 32),
        /// the back_breakable state dictionary, a separate hit animation and the
        /// _breakable_immovable flag. It sets life to 0, so a caller sets a different life by
        /// calling SetBreakableLife after it.
        /// </summary>
        private void DefineBackBreakable(string aKeyName, string aNormalAnim, string aHitAnim, string aBreakAnim)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "breakable");
                Desc.Name = aKeyName;
                Desc.DepthMidSize = 2;
                Desc.SideMidSize = 16;
                Desc.Tallness = 32;
                Desc.AnimLibraryKey = "breakables";
                Desc.ImageLibraryKey = "breakables";
                Desc.StateDictionary = "back_breakable";
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.BreakablePassiveReaction)); 
                Desc.SetPropertyValue("_break_anim_normal", aNormalAnim);
                Desc.SetPropertyValue("_break_anim_hit", aHitAnim);
                Desc.SetPropertyValue("_break_anim_break", aBreakAnim);
                Desc.ActivateFlag("_breakable_immovable");
                SetBreakableLife(0);
        }

        /// <summary>
        /// Sets max and current life to the same value on the current descriptor. It takes no key,
        /// so it must follow the Define call of the entry it belongs to.
        /// </summary>
        private void SetBreakableLife(int life)
        {
                Desc.SetNumValue("_max_life", life);
                Desc.SetNumValue("_life", life);
        }

        /// <summary>
        /// Name and image library both come from the weapon's key name, while every weapon shares
        /// the "weapon" animation library. When aCustomDictionary is given, it replaces the shared
        /// "weapon" state dictionary. w_uses starts at 0.
        /// </summary>
        private void DefineWeapon(Constants.WEAPON_TYPE aWeaponType, string aDisplayName, string aCustomDictionary = null)
        {
            string lWeaponKey = Constants.GetKeyName(aWeaponType);
            PrepareDesc();
                Desc.SetPropertyValue("_type", "weapon");
                Desc.DepthMidSize = 22;
                Desc.Name = lWeaponKey;
                Desc.AnimLibraryKey = "weapon";
                Desc.ImageLibraryKey = lWeaponKey;
                Desc.StateDictionary = aCustomDictionary != null ? aCustomDictionary : "weapon";
                Desc.PersistentState = "persistent_state";
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.WeaponPassiveReaction));
                Desc.SetPropertyValue("_name", aDisplayName);
                // ToUpperInvariant keeps the stored uppercase text independent of the machine's
                // culture.
                Desc.SetPropertyValue("_name_upper", aDisplayName.ToUpperInvariant());
                Desc.SetNumValue("w_uses", 0f);
        }

        /// <summary>
        /// Food entries share the item libraries, item state dictionary and persistent state. Each
        /// stores its recovery amount in i_life, a score derived from that amount in i_score, and
        /// its animation key in _item_anim.
        /// </summary>
        private void DefineFood(string aKeyName, string aAnimKey, float aRecoverValue)
        {
            PrepareDesc();
                // The prefix is applied before Name is assigned, so "big" is stored as food_big.
                aKeyName = "food_" + aKeyName;
                Desc.SetPropertyValue("_type", "food");
                Desc.Name = aKeyName;
                Desc.AnimLibraryKey = "items";
                Desc.ImageLibraryKey = "items";
                Desc.StateDictionary = "item";
                Desc.PersistentState = "persistent_state";
                Desc.DepthMidSize = 22;
                Desc.SetNumValue("i_life", aRecoverValue);
                // The score comes from the first threshold the recovery value reaches, checked
                // from the highest down: 0.6 scores 500, 0.3 scores 250, and anything under 0.1
                // keeps the default of 10.
                int lScoreValue = 10;
                if (aRecoverValue >= 1f) lScoreValue = 1000;else
                if (aRecoverValue >= 0.75f) lScoreValue = 750;else
                if (aRecoverValue >= 0.5f) lScoreValue = 500;else
                if (aRecoverValue >= 0.25f) lScoreValue = 250;else
                if (aRecoverValue >= 0.1f) lScoreValue = 100;
                Desc.SetNumValue("i_score", lScoreValue);
                Desc.SetPropertyValue("_item_anim", aAnimKey);
        }

        /// <summary>
        /// Power-up entries share the item libraries and state dictionary with food. The kind of
        /// power-up is recorded only in _powerup_type, and the animation only in _item_anim.
        /// </summary>
        private void DefinePowerUp(string aKeyName, string aAnimKey, string aPowerUpType)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "power_up");
                Desc.Name = aKeyName;
                Desc.AnimLibraryKey = "items";
                Desc.ImageLibraryKey = "items";
                Desc.StateDictionary = "item";
                Desc.PersistentState = "persistent_state";
                Desc.DepthMidSize = 22;
                Desc.SetPropertyValue("_powerup_type", aPowerUpType);
                Desc.SetPropertyValue("_item_anim", aAnimKey);
        }

        /// <summary>
        /// Base for entries that need only resources and a state dictionary: _type is "undefined"
        /// and DepthMidSize is 22, with no reactions or control states. Callers change _type
        /// afterwards when needed, as the projectile entry does.
        /// </summary>
        private void DefineSimpleDescriptor(string aKeyName, string aResources)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "undefined");
                Desc.DepthMidSize = 22;
                Desc.Name = aKeyName;
                Desc.AnimLibraryKey = aResources;
                Desc.ImageLibraryKey = aResources;
                Desc.StateDictionary = aKeyName;
        }

        /// <summary>
        /// Starts a fighter with defaults that the later Set* helpers and direct Desc calls
        /// replace: life 100, walk speed 60 for player and CPU, AI temptations, distances and
        /// ranges, atk_delay 0.35, and the double_tap, anti_air and parry components. The type's
        /// key name serves as Name, both library keys and the state dictionary, so each fighter
        /// type needs resources under that key.
        /// </summary>
        private void ComposeFighter(Constants.CHARACTER_TYPE aCharacterType, int aTallness, string aDisplayName)
        {
            PrepareDesc();
                String lTypeNameKey = Constants.GetKeyName(aCharacterType);
                Desc.SetPropertyValue("_type", "fighter");
                Desc.Name = lTypeNameKey;
                Desc.AnimLibraryKey = lTypeNameKey;
                Desc.ImageLibraryKey = lTypeNameKey;
                Desc.StateDictionary = lTypeNameKey;
                Desc.PersistentState = "persistent_state";
                Desc.HumanControlState = "human_control";
                Desc.CpuControlState = "cpu_control";
                Desc.SetActiveReactions(new GameCharacter.InteractionActiveReaction(CharacterMethods.HumanActiveReaction));
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.HumanPassiveReaction));
                Desc.OnChangeStateEvent = CharacterMethods.OnChangeStateOnHuman;
                Desc.SetPropertyValue("_name", aDisplayName);
                Desc.SetPropertyValue("_name_upper", aDisplayName.ToUpperInvariant());
                Desc.DepthMidSize = 22;
                Desc.Tallness = aTallness;

                Desc.SetNumValue("_max_life", 100f);
                Desc.SetNumValue("_life", 100f);

                Desc.SetNumValue("_wlk_spd", 60f);
                Desc.SetNumValue("_pl_wlk_spd", 60f);

                // The _ai_attack_tempt_* values start at 0. SetFighterAiTemptations writes only
                // the _ai_max_tempt_* keys, never these.
                Desc.SetNumValue("_ai_attack_tempt_near", 0);
                Desc.SetNumValue("_ai_attack_tempt_mid", 0);
                Desc.SetNumValue("_ai_attack_tempt_far", 0);
                Desc.SetNumValue("_ai_attack_tempt_side", 0);
                Desc.SetNumValue("_ai_max_tempt_near", 0.3f);
                Desc.SetNumValue("_ai_max_tempt_mid", 0.5f);
                Desc.SetNumValue("_ai_max_tempt_far", 1.5f);
                Desc.SetNumValue("_ai_max_tempt_side", 2.5f);
                Desc.SetNumValue("_ai_max_out_time", 0.1f);

                Desc.SetNumValue("ai_escape_patience", 0f);
                Desc.SetNumValue("_ai_near_attack_x", 26f);
                Desc.SetNumValue("_ai_mid_attack_x", 96f);
                Desc.SetNumValue("_ai_far_attack_x", 160f);
                Desc.SetNumValue("ai_attack_tempt_reset", 0f);
                Desc.SetNumValue("atk_delay", 0.35f);
                Desc.SetNumValue("_ai_extra_h_dist", 16f);
                Desc.SetNumValue("_ai_attack_range", 32f);
                Desc.SetNumValue("_ai_attack_range_with_weapon", 48f);
                Desc.AddComponent("double_tap", "double_tap");
                Desc.AddComponent("anti_air", "anti_air");
                Desc.AddComponent("parry", "parry");
        }

        /// <summary>
        /// Copies an already registered fighter under a new type key and display name. Contains is
        /// checked before PrepareDesc commits the entry in progress. At the moment of the check,
        /// the fighter defined immediately before has not yet passed through AddDesc, so the
        /// original must have been committed by a Compose or Define call that followed it.
        /// </summary>
        private void ComposeClone(Constants.CHARACTER_TYPE aCharacterType, Constants.CHARACTER_TYPE aOriginal, string aDisplayName)
        {
            String lOriginalTypeNameKey = Constants.GetKeyName(aOriginal);
            if (!Contains(lOriginalTypeNameKey))
                throw new ArgumentException("The original character \"" + lOriginalTypeNameKey + "\" is not defined.");
            PrepareDesc(GetDesc(lOriginalTypeNameKey));
            String lTypeNameKey = Constants.GetKeyName(aCharacterType);
            // Only Name, StateDictionary and the two name properties are changed. AnimLibraryKey
            // and ImageLibraryKey stay as copied, so a clone keeps the original's library keys
            // while using its own state dictionary.
            Desc.Name = lTypeNameKey;
            Desc.StateDictionary = lTypeNameKey;
            Desc.SetPropertyValue("_name", aDisplayName);
            Desc.SetPropertyValue("_name_upper", aDisplayName.ToUpperInvariant());
        }

        /// <summary>
        /// Scales the base life of 100 and truncates to int, so 1.125 gives 112 and 5 gives 500.
        /// Max and current life both get the result.
        /// </summary>
        private void SetFighterLife(float aValue) { int lValue = (int)(100f * aValue); Desc.SetNumValue("_max_life", lValue); Desc.SetNumValue("_life", lValue); }

        /// <summary>
        /// A single value sets the player and CPU speeds alike.
        /// </summary>
        private void SetFighterWalkSpeed(float aSpeedValue) { SetFighterWalkSpeed(aSpeedValue, aSpeedValue); }
        /// <summary>
        /// Speeds are multiples of 60: (2, 1.6) gives player 120 and CPU 96. The player value comes
        /// first in the parameters, although the CPU key _wlk_spd is written first.
        /// </summary>
        private void SetFighterWalkSpeed(float aPlayerSpeedValue, float aCpuSpeedValue)
        {
            Desc.SetNumValue("_wlk_spd", 60f * aCpuSpeedValue);
            Desc.SetNumValue("_pl_wlk_spd", 60f * aPlayerSpeedValue);
        }

        /// <summary>
        /// Writes the four _ai_max_tempt_* keys in near, mid, far, side order, replacing
        /// ComposeFighter's 0.3, 0.5, 1.5 and 2.5.
        /// </summary>
        private void SetFighterAiTemptations(float near, float mid, float far, float side)
        { Desc.SetNumValue("_ai_max_tempt_near", near); Desc.SetNumValue("_ai_max_tempt_mid", mid); Desc.SetNumValue("_ai_max_tempt_far", far); Desc.SetNumValue("_ai_max_tempt_side", side); }
        /// <summary>
        /// Replaces the default near, mid and far attack distances of 26, 96 and 160.
        /// </summary>
        private void SetFighterAiDistances(int near, int mid, int far)
        { Desc.SetNumValue("_ai_near_attack_x", near); Desc.SetNumValue("_ai_mid_attack_x", mid); Desc.SetNumValue("_ai_far_attack_x", far); }
        /// <summary>
        /// The value is stored negated, so 0.05 becomes -0.05.
        /// </summary>
        private void SetFighterAiDelay(float seconds) { Desc.SetNumValue("ai_attack_tempt_reset", -seconds); }
        /// <summary>
        /// Replaces the 0.35 atk_delay default from ComposeFighter.
        /// </summary>
        private void SetFighterAiAttackMaxDelay(float seconds) { Desc.SetNumValue("atk_delay", seconds); }

        /// <summary>
        /// Same as DefineWeapon, except that the key and image library are passed directly, the
        /// state dictionary is always "weapon" and no PersistentState is set.
        /// </summary>
        private void ComposeWeapon(string aKeyName, string aImageLibrary, string aDisplayName)
        {
            PrepareDesc();
                Desc.SetPropertyValue("_type", "weapon");
                Desc.Name = aKeyName;
                Desc.AnimLibraryKey = "weapon";
                Desc.ImageLibraryKey = aImageLibrary;
                Desc.StateDictionary = "weapon";
                Desc.SetPassiveReactions(new GameCharacter.InteractionPassiveReaction(CharacterMethods.WeaponPassiveReaction));
                Desc.SetPropertyValue("_name", aDisplayName);
                Desc.SetPropertyValue("_name_upper", aDisplayName.ToUpperInvariant());
                Desc.DepthMidSize = 22;
                Desc.SetNumValue("w_uses", 0f);
        }
        
        /// <summary>
        /// Commits the last descriptor, which no later PrepareDesc call would register. Without it,
        /// the final entry defined in OnScript would be missing.
        /// </summary>
        private void EndDefinition()
        {
            AddDesc(Desc.Name, Desc);
        }

        /// <summary>
        /// Creates the instance on first access. The constructor stores itself in mInstance, so
        /// later accesses return that same object.
        /// </summary>
        public static CharacterDescriptors Inst { get { if(mInstance == null) return new CharacterDescriptors();return mInstance; } }
    }
}
