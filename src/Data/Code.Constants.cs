/*
 * Gathers the string keys that gameplay code uses to read and write the named values a
 * GameCharacter carries: teams, properties, flags, numbers, memorized ids and timers. It also
 * holds a few effect names and the enumerations used by the CPU decision tables. The keys work
 * only by being passed to character calls such as GetNum, SetFlag, GetProperty, AddTimer or
 * GetMemorizedId, so two constants with the same text address the same stored value. Changing a
 * string changes which stored value every caller reaches, including any script or data that writes
 * the same text.
 */
namespace BeatEmUpGame.Data
{
    public static partial class Code
    {
        #region TEAMS
        /// <summary>
        /// Team names are compared with GameCharacter.Team by plain string equality.
        /// BelongsToPlayerTeam and ActionCpuSelectEnemy each test the three player teams
        /// explicitly, so a fourth player team would need both updated.
        /// </summary>
        public const string TEAM_PLAYER_1 = "team1";
        public const string TEAM_PLAYER_2 = "team2";
        public const string TEAM_PLAYER_3 = "team3";
        public const string TEAM_ENEMIES = "enemies";
        /// <summary>
        /// TryTakeItem only scans characters on this team for pickups. SpawnCharacter gives this
        /// team the "item" alias, and DropItem puts every dropped item on it.
        /// </summary>
        public const string TEAM_ITEMS = "items";
        public const string TEAM_NEUTRAL = "neutral";
        #endregion

        #region TYPES AND STATES
        /// <summary>
        /// Read with GetProperty on item characters. TryTakeItem compares it with TYPE_FOOD,
        /// TYPE_WEAPON and the literal "power_up" to decide whether an item heals, is held or
        /// starts the hyper mode.
        /// </summary>
        public const string P_TYPE = "_type";
        public const string TYPE_FOOD = "food";
        public const string TYPE_WEAPON = "weapon";
        public const string TYPE_PROJECTILE = "projectile";

        public const string STATE_TYPE_ACTION = "action";
        /// <summary>
        /// Used in two roles. It is a key of a character's StateDictionary, which ReleaseWeapon
        /// uses to restore the plain attack. It is also the category a state reports through
        /// GetCategory, which CabaretGuardAltCondition checks.
        /// </summary>
        public const string STATE_TYPE_ATTACK = "attack";
        public const string STATE_TYPE_SP_ATTACK = "sp_attack";
        public const string STATE_FLAG_REQUEST_ATTACK_LICENCE = "_request_atk_licence";

        /// <summary>
        /// The physic property holds one of the three values that follow. The ConditionIsPhysic
        /// checks compare it by string equality, so a character whose property holds anything else
        /// passes none of them.
        /// </summary>
        public const string PROPERTY_PHYSIC = "_physic";
        public const string PHYSIC_STAND = "stand";
        public const string PHYSIC_AIR = "air";
        public const string PHYSIC_FLOOR = "floor";
        /// <summary>
        /// Name of the state that ReleaseCharacter and AutoHitCharacter send a character to. It is
        /// a state name, not one of the physic values above it.
        /// </summary>
        public const string DAMAGE_AIR = "damage_air";

        /// <summary>
        /// InitializeEnemyValues writes both names. GetEnemyEnergyBarData reads only the upper-case
        /// one and falls back to the descriptor name in upper case when it is missing.
        /// </summary>
        public const string PROPERTY_DISPLAY_NAME = "_name";
        public const string PROPERTY_DISPLAY_NAME_UPPER = "_name_upper";
        #endregion

        #region INPUT AND COMPONENTS
        /// <summary>
        /// Pad and button names passed to the character's input checks, as in IsDownDir(PAD_DPAD,
        /// PadDir.FORWARD) in ActionHumanGrabWalk.
        /// </summary>
        public const string PAD_DPAD = "dpad";
        public const string BTN_JMP = "jmp";
        public const string BTN_SPC = "spc";

        public const string COMPONENT_PARRY = "parry";
        public const string COMPONENT_ANTI_AIR_SEQUENCE = "anti_air";
        public const string COMPONENT_THROW_SEQUENCE = "back_forward";
        public const string COMPONENT_SURF_TABLE = "surf_table";
        #endregion

        #region FLAGS
        /// <summary>
        /// Keys of boolean flags, read with IsFlagEnabled or IsAnyFlagEnabled and written with
        /// SetFlag. The stored text need not match the constant's name: FLAG_INVINCIBLE stores
        /// "_inv_against_normals" and FLAG_IGNORE_GRABS stores "_gi". When tracing where a flag is
        /// set from script or data, search by its value.
        /// </summary>
        public const string FLAG_ABSORB_HITS = "_absorb";
        public const string FLAG_AFFECT_BY_BREAKABLES = "_affect_by_breakables";
        /// <summary>
        /// Set by Suicide before Kill. ConditionHasLife treats any character with this flag as
        /// lifeless, even if its life number is still above zero.
        /// </summary>
        public const string FLAG_ALMOST_DEAD = "_almost_dead";
        public const string FLAG_ALREADY_THROW_DEATH_ITEMS = "_already_throw_death_items";
        public const string FLAG_ARMOR_MODE = "_armor";
        public const string FLAG_AUTO_BREAK_BREAKABLES = "_break_breakables";
        public const string FLAG_AUTO_FALL = "_auto_fall";
        public const string FLAG_BLEND_ADD = "_blend_add";
        public const string FLAG_BOOMERANG_TAKE_EXCEPTION = "_boomerang_take_exception";
        public const string FLAG_BORDER_BOUNCE = "_border_bounce";
        public const string FLAG_BROKEN_BODY = "_broken_body";
        public const string FLAG_BROKEN_BONES = "_broken_bones";
        public const string FLAG_CAN_USE_WEAPONS = "_can_use_weapons";
        public const string FLAG_DISABLED_AI = "_disabled_ai";
        public const string FLAG_DISABLE_AIR_PARRY = "_disable_air_parry";
        public const string FLAG_DISABLE_INVINCIBILITY_ON_LAST_HITS = "_disable_inv_on_last_hits";
        public const string FLAG_DISABLE_PARRY = "_disable_parry";
        public const string FLAG_DISABLE_RECOVERY = "_disable_recovery";
        public const string FLAG_DISABLE_STAND_PARRY = "_disable_stand_parry";
        public const string FLAG_DONT_FALL = "_dont_fall";
        public const string FLAG_FACEUP_FALL = "_faceup";
        public const string FLAG_FREEZE_SP_METER = "_freeze_sp_meter";
        public const string FLAG_HARD_TO_PUNISH = "_hard_to_punish";
        public const string FLAG_HIT_CONNECTED = "_hit";
        public const string FLAG_HYPER_MODE = "_hyper_mode";
        public const string FLAG_HYPER_MODE_TIME_FORCED = "_hyper_mode_time_forced";
        public const string FLAG_IGNORE_ALL_LIMITS = "_ignore_all_limits";
        public const string FLAG_IGNORE_GRABS = "_gi";
        public const string FLAG_IGNORE_OBSTACLES = "_ignore_obstacles";
        public const string FLAG_IGNORE_WALLS = "_ignore_walls";
        public const string FLAG_INVINCIBLE = "_inv_against_normals";
        public const string FLAG_KEEP_CORPSE = "_keep_corpse";
        public const string FLAG_LAST_DIR_IS_UP = "_last_dir_is_up";
        public const string FLAG_MUST_REBOUND = "_rebound";
        public const string FLAG_MUST_RELEASE_WEAPON = "_must_release_weapon";
        public const string FLAG_PERFORMED_PARRY = "_performed_parry";
        public const string FLAG_PLAY_DEAD = "_play_dead";
        public const string FLAG_REQUEST_CAMERA_ATTENTION = "_request_camera_focus";
        public const string FLAG_RIDE_ON_BIKE = "_ride_on_bike";
        public const string FLAG_SOMETHING_TO_DO_BEFORE_DIE = "_something_to_do";
        public const string FLAG_SP_LIKE = "_sp_like";
        public const string FLAG_TRYING_TO_REACH_PLACE = "_trying_to_reach_point";
        public const string FLAG_UNBREAKABLE_BODY = "_unbreakable_body";
        public const string FLAG_USE_CUSTOM_ANIM = "_use_custom_anim";
        public const string FLAG_WALK_AI_MOVEMENT_REQUEST = "_walk_ai_movement_request";
        public const string FLAG_WANT_LEAVE_SCREEN = "_want_leave_screen";

        public const string TICK_FLAG_PARRY = "_parry_request";
        #endregion

        #region NUMS
        /// <summary>
        /// Keys of numeric values, read with GetNum(key, default). Each caller supplies its own
        /// default, so one key can fall back to different numbers at different call sites. For
        /// example, NUM_LIFE_MAX defaults to 1 in NeedFood but to 0 in CabaretGuardAltCondition.
        /// </summary>
        public const string NUM_ALTITUDE_LIMIT = "_altitude_limit";
        public const string NUM_ATTACK_DELAY = "atk_delay";
        public const string NUM_CUSTOM_AUTO_ANIM_SPEED = "_custom_auto_anim_speed";
        public const string NUM_CUSTOM_AUTO_WALK_SPEED = "_custom_auto_walk_speed";
        public const string NUM_DEAD_DAMAGE = "_dead_damage";
        public const string NUM_DEAD_TIME = "_dead_time";
        public const string NUM_END_DIRECTION = "_end_direction";
        public const string NUM_ESCAPE_ATTACK_SELF_DAMAGE_BY_TIMES = "_sp_atk_self_dmg_by_times";
        public const string NUM_HYPER_MODE_TIME = "_hyper_mode_time";
        /// <summary>
        /// Fraction of the taker's maximum life that a food item restores. TryTakeItem multiplies
        /// it by NUM_LIFE_MAX, rounds the result and caps the new life at the maximum: 0.5 with a
        /// maximum of 80 adds 40.
        /// </summary>
        public const string NUM_ITEM_LIFE_AMOUNT = "i_life";
        public const string NUM_LAST_HIT_GLOBAL_TIME = "lh_tm";
        public const string NUM_LAST_HIT_STATE_TIME = "lh_st";
        public const string NUM_LIFE = "_life";
        public const string NUM_LIFE_MAX = "_max_life";
        public const string NUM_LIFE_RECOVERY_MARK = "_life_recovery_mark";
        public const string NUM_ON_AIR_DAMAGE_COUNT = "_on_air_damage_count";
        public const string NUM_ON_FLOOR_DAMAGE_COUNT = "_on_floor_damage_count";
        public const string NUM_PLAYER_UNDERWATER_AFFECT = "_pl_underwater_affect";
        public const string NUM_RELEASE_ENEMY_X = "_release_enemy_x";
        public const string NUM_RELEASE_ENEMY_Y = "_release_enemy_y";
        public const string NUM_SP_METER_RECOVERY_SPEED = "_sp_meter_recovery_speed";
        public const string NUM_SP_METER_VALUE = "_sp_meter_value";
        public const string NUM_START_OFFSET_Y = "_start_offset_y";
        public const string NUM_START_VEL_X = "_start_vel_x";
        public const string NUM_START_VEL_Y = "_start_vel_y";
        public const string NUM_START_VEL_Z = "_start_vel_z";
        public const string NUM_WEAPON_USES = "w_uses";
        public const string NUM_WALK_SPEED = "_wlk_spd";
        public const string NUM_PLAYER_WALK_SPEED = "_pl_wlk_spd";
        #endregion

        #region PROPERTIES AND IDS
        /// <summary>
        /// Keys of string properties, read with GetProperty(key, default) and written with
        /// SetProperty. P_NEXT_ATTACK holds a value taken from StateDictionary; BindWeapon,
        /// TrySetIdealWeaponNextAttack and ReleaseWeapon switch it.
        /// </summary>
        public const string P_AI_KEY_ACCESS = "_ai_key_access";
        public const string P_CUSTOM_ANIM = "_custom_anim";
        public const string P_CUSTOM_SOUND = "_custom_sound";
        public const string P_DROP_ITEM = "_drop_item";
        public const string P_END_MODE = "_end_mode";
        public const string P_LAST_AI_DECISION = "_last_ai_d";
        public const string P_NEXT_ATTACK = "_next_stand_attack";
        public const string P_NEXT_JUMP = "_next_jump";
        public const string P_PROJECTILE_END_ANIM = "_projectile_end_anim";
        public const string P_VOICE_ACCESS = "_voice_access";

        /// <summary>
        /// Character ids kept in the memorized-id store. GetGuilty reads ID_GUILTY and treats 0 as
        /// "no other culprit", returning the character itself.
        /// </summary>
        public const string ID_DANGER_ATTACKER = "_id_danger_attacker";
        public const string ID_GUILTY = "_id_guilty";
        public const string ID_LAST_AGGRESSOR = "_id_last_aggressor";
        public const string ID_LAST_PROJECTILE = "_id_last_projectile";
        public const string ID_LAST_REAL_AGGRESSOR = "_id_last_real_aggressor";
        #endregion

        #region TIMERS
        /// <summary>
        /// Timer names passed to AddTimer. FreezeTeamAI starts TIMER_CPU_WAIT on every member of a
        /// team and also clears its chase.
        /// </summary>
        public const string TIMER_COMBO = "_combo_timer";
        public const string TIMER_CPU_GRAB_DISCARD = "_cpu_grab_discard";
        public const string TIMER_CPU_PREPARE_ATTACK = "_cpu_prepare_attack";
        public const string TIMER_CPU_WAIT = "_cpu_wait";
        public const string TIMER_INVENCIBLE = "_inv_time";
        public const string T_FAIL_SP_EFFECT = "_fail_sp_effect";

        public const float HALF_A_SECOND_TIME = 0.5f;
        #endregion

        #region AI
        /// <summary>
        /// AI_FLAG_ keys are flags and AI_NUM_ keys are numbers, kept in the same stores as the
        /// other flags and nums. The two escape-patience keys have no leading underscore, so their
        /// text must be matched exactly as written.
        /// </summary>
        public const string AI_BEHAVIOR_SMART_ACTION = "_ai_behavior_smart_action";
        public const string AI_BEHAVIOR_PERSISTENT = "_ai_behavior_persistent";

        public const string AI_FLAG_AUTO_AIR_RECOVERY = "_ai_auto_air_recovery";
        public const string AI_FLAG_AUTO_COMBO = "_ai_auto_combo";
        public const string AI_FLAG_BOSS = "_ai_boss";
        public const string AI_FLAG_DONT_ANTIAIR_THIS = "_ai_dont_antiair_this";
        public const string AI_FLAG_FREELANCE_ATTACKER = "_ai_freelance_attacker";
        public const string AI_FLAG_HAS_ATTACK_LICENCE = "_ai_has_atk_licence";
        public const string AI_FLAG_OVERRIDE_FREQUENCY_DECISIONS = "_ai_override_frequency_decisions";
        public const string AI_FLAG_SAFE_RISE = "_ai_safe_rise";
        /// <summary>
        /// LeadgirlBoss sets this flag when its rage starts.
        /// </summary>
        public const string AI_FLAG_TOUGH = "_ai_tough";

        public const string AI_NUM_ATTACK_RANGE = "_ai_attack_range";
        public const string AI_NUM_ATTACK_RANGE_WITH_WEAPON = "_ai_attack_range_with_weapon";
        public const string AI_NUM_ESCAPE_PATIENCE_LIMIT = "ai_escape_patience_limit";
        public const string AI_NUM_EXTRA_H_DIST = "_ai_extra_h_dist";
        public const string AI_NUM_FORCED_GRAB_ESCAPE_TIME = "_ai_forced_grab_escape_time";
        /// <summary>
        /// InitializeEnemyValues writes this only when the entry type's AIFrequency is zero or
        /// more. LeadgirlBoss halves it, defaulting to 0.5 when unset, so an unset value becomes
        /// 0.25.
        /// </summary>
        public const string AI_NUM_FREQUENCY = "_ai_frequency";
        public const string AI_NUM_FREQUENCY_TIME = "_ai_frequency_time";
        public const string AI_NUM_FREQUENCY_VAR = "_ai_frequency_var";
        public const string AI_NUM_PATIENCE_VALUE = "ai_escape_patience";
        #endregion

        #region STAGE REQUESTS
        public const string QUESTION_WATER_AT_BACK = "q_water_at_back";
        public const string REQUEST_NUM_WATER_JUMP_OFFSET = "rn_water_jump_offset";
        #endregion

        #region EFFECT NAMES
        /// <summary>
        /// Effects.Initialize registers every animation of the "effects" library under its own key.
        /// These names therefore resolve to effects only if that library has an animation with the
        /// same name.
        /// </summary>
        public const string ANIM_BLOW_CIRCLE = "blow_circle";
        public const string ANIM_ROCK_BIG_GREEN = "rock_big_green";
        public const string ANIM_ROCK_MID_GREEN = "rock_mid_green";
        public const string ANIM_ROCK_SMALL_GREEN = "rock_small_green";
        public const string ANIM_WOOD_0 = "wood_0";
        public const string ANIM_WOOD_1 = "wood_1";
        public const string SFX_EXPLOTION = "explotion";
        #endregion

        public static partial class AI
        {
            /// <summary>
            /// Decisions an AI table can list (parsed by name from the scripts).
            /// </summary>
            public enum DECISION_TYPE
            {
                /// <summary>
                /// Member order fixes the underlying int values, with NONE as 0. Renaming a member
                /// changes which script text matches it, and inserting a member shifts the int
                /// value of every member after it.
                /// </summary>
                NONE,
                WAIT,
                WAIT_LONG,
                TINY_WAIT,
                TAUNT,
                ATTACK,
                SMART_ACTION,
                SEEK_CLOSE_ATTACK,
                SEEK_MID_ATTACK,
                SEEK_FAR_ATTACK,
                SEEK_FREE_SIDE,
                STALK_FRONT,
                STALK_BACK,
                EVADE_ATTACK_LINE,
                RANDOM_WALK,
                MOVE_TO_CLOSE,
                MOVE_TO_MID,
                MOVE_TO_FAR,
                MOVE_TO_SAFE_POS,
                MOVE_TO_SIDE_FRONT,
                TINY_MOVE_UP,
                TINY_MOVE_DOWN,
                TINY_MOVE_BACK,
                TINY_MOVE_FORWARD,
                TINY_DIAGONAL_ESCAPE,
                CUSTOM,
                CUSTOM_2,
                CUSTOM_3,
                CUSTOM_4,
                CUSTOM_ATTACK,
                CUSTOM_ATTACK_2,
                CUSTOM_ATTACK_3,
                CUSTOM_ATTACK_4
            }

            /// <summary>
            /// The distance at which a reaction is decided.
            /// </summary>
            public enum DISTANCE_TYPE
            {
                /// <summary>
                /// ANY is 0, so it is the default value of any field of this type.
                /// </summary>
                ANY,
                CLOSE,
                MID,
                FAR,
                SIDE,
                DANGER
            }
        }
    }
}
