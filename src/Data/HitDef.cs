/*
 * A value type holding what a hit does to whoever it reaches: damage, timings, push and raise
 * forces, category enums, sound and grab settings. CreateBase gives hard-coded values, and
 * CreateByGlobalDefinition overlays script globals named "hitdef_<key>_<field>" on a fallback.
 * InitializeGlobals rebuilds DEFAULT that way, so it must run after the globals are set; until
 * then DEFAULT holds the CreateBase values. Because the type is a struct, the copy in lHit never
 * changes the fallback the caller passed.
 */
using System;

using DorteRia;
using IxnoNix.Framework;

namespace BeatEmUpGame.Data
{
    // ____________________________________________________________________________________
    /// <summary>
    /// A hit: what an attack does to the character it reaches. The scripts define them through the globals
    /// "hitdef_&lt;name&gt;_&lt;field&gt;".
    /// </summary>
    public struct HitDef : IInteractionRequest
    {
        public string Name;

        public int Damage;
        public int DamageVs;
        public int DamageAsEnemy;

        public float PauseTime;
        public float AffectTime;
        public float PushTime;
        public float AirPushForce;
        public float GroundPushForce;
        public float AirRaiseForce;
        public float GroundRaiseForce;

        public DamageType DamageType;
        public DisplaceType DisplaceType;
        public ShakeType ShakeType;
        public StrikeType StrikeType;
        public ForcedDirection ForceDirection;
        public AttackPriority Priority;

        public Sound Sound;
        public string CustomEffectType;

        public bool CanExplodeVictim;
        public bool IgnoreGrabOnAir;
        public bool IgnoreGrabOnFloor;
        public bool Unblockable;
        public bool IsBomb;

        public uint GuiltyId;
        public string GrabState;
        public bool UseLiteralStateName;
        public float GrabDistance;

        /// <summary>The hit of the globals "hitdef_default_*" once InitializeGlobals ran.</summary>
        public static HitDef DEFAULT = CreateBase();

        private static HitDef CreateBase()
        {
            HitDef lHit = new HitDef();
            lHit.Name = "default";
            lHit.Damage = 10;
            lHit.DamageVs = 10;
            lHit.DamageAsEnemy = 10;
            lHit.PauseTime = 0.1f;
            lHit.AffectTime = 0.3f;
            lHit.PushTime = 0.1f;
            lHit.AirPushForce = 60f;
            lHit.GroundPushForce = 60f;
            lHit.AirRaiseForce = 120f;
            lHit.GroundRaiseForce = 0f;
            lHit.DamageType = DamageType.NORMAL;
            lHit.DisplaceType = DisplaceType.X;
            lHit.ShakeType = ShakeType.TINY;
            lHit.StrikeType = StrikeType.NONE;
            lHit.ForceDirection = ForcedDirection.NONE;
            lHit.Priority = AttackPriority.NORMAL;
            lHit.Sound = null;
            lHit.CustomEffectType = "";
            lHit.GrabState = "";
            lHit.GrabDistance = 32f;
            return lHit;
        }

        /// <summary>Reads DEFAULT from the globals; called once the global scripts ran.</summary>
        public static void InitializeGlobals()
        {
            // CreateBase is the fallback here, not the current DEFAULT, so a second call starts
            // from the hard-coded values again instead of building on the first result.
            DEFAULT = CreateByGlobalDefinition("default", CreateBase());
        }

        /// <summary>
        /// The hit the globals "hitdef_&lt;aKey&gt;_*" define (name, damage, damage_type, displace_type, force_direction,
        /// pause_time, affect_time, air/ground_push_force, air/ground_raise_force, shake_type, strike_type,
        /// connect_sound, custom_effect_type, can_explode_victims), aFallback giving what they leave unset.
        /// </summary>
        public static HitDef CreateByGlobalDefinition(string aKey, HitDef aFallback)
        {
            string lPrefix = "hitdef_" + aKey + "_";
            // Fields read from no global keep the fallback's values through this copy: PushTime,
            // Priority, Unblockable, IsBomb, the IgnoreGrab flags, GuiltyId and the grab fields.
            HitDef lHit = aFallback;

            // The name defaults to the key itself, so key "uppercut" gives Name "uppercut" unless
            // "hitdef_uppercut_name" is set.
            lHit.Name = Globals.GetGlobalString(lPrefix + "name", aKey);
            // The damage global is read as a float and cast, so a value of 12.7 becomes 12.
            lHit.Damage = (int)Globals.GetGlobalFloat(lPrefix + "damage", aFallback.Damage);
            // Only one damage global exists, so the fallback's own DamageVs and DamageAsEnemy are
            // always overwritten with Damage.
            lHit.DamageVs = lHit.Damage;
            lHit.DamageAsEnemy = lHit.Damage;
            lHit.PauseTime = Globals.GetGlobalFloat(lPrefix + "pause_time", aFallback.PauseTime);
            lHit.AffectTime = Globals.GetGlobalFloat(lPrefix + "affect_time", aFallback.AffectTime);
            lHit.AirPushForce = Globals.GetGlobalFloat(lPrefix + "air_push_force", aFallback.AirPushForce);
            lHit.GroundPushForce = Globals.GetGlobalFloat(lPrefix + "ground_push_force", aFallback.GroundPushForce);
            lHit.AirRaiseForce = Globals.GetGlobalFloat(lPrefix + "air_raise_force", aFallback.AirRaiseForce);
            lHit.GroundRaiseForce = Globals.GetGlobalFloat(lPrefix + "ground_raise_force", aFallback.GroundRaiseForce);
            lHit.DamageType = GetGlobalEnum(lPrefix + "damage_type", aFallback.DamageType);
            lHit.DisplaceType = GetGlobalEnum(lPrefix + "displace_type", aFallback.DisplaceType);
            lHit.ForceDirection = GetGlobalEnum(lPrefix + "force_direction", aFallback.ForceDirection);
            lHit.ShakeType = GetGlobalEnum(lPrefix + "shake_type", aFallback.ShakeType);
            lHit.StrikeType = GetGlobalEnum(lPrefix + "strike_type", aFallback.StrikeType);
            // A null CustomEffectType in the fallback becomes the empty string when the global is
            // unset.
            lHit.CustomEffectType = Globals.GetGlobalString(lPrefix + "custom_effect_type", aFallback.CustomEffectType ?? "");
            lHit.CanExplodeVictim = Globals.GetGlobalBool(lPrefix + "can_explode_victims", aFallback.CanExplodeVictim);

            // The sound is replaced only when "connect_sound" is non-empty; otherwise the
            // fallback's Sound is kept.
            string lSound = Globals.GetGlobalString(lPrefix + "connect_sound", "");
            if (lSound != "")
            {
                lHit.Sound = CommonData.Inst.GetSound(lSound);
            }
            return lHit;
        }

        private static T GetGlobalEnum<T>(string aName, T aFallback) where T : struct
        {
            // The fallback's enum name is the default text, so an unset global always parses. Text
            // matches names ignoring case, and anything unrecognised throws a FormatException
            // naming the global and the enum type.
            string lValue = Globals.GetGlobalString(aName, aFallback.ToString());
            T lResult;
            if (!Enum.TryParse(lValue, true, out lResult))
            {
                throw new FormatException("The global \"" + aName + "\" is \"" + lValue + "\", not a " + typeof(T).Name + ".");
            }
            return lResult;
        }

        public override string ToString()
        {
            return "HitDef(" + Name + ")";
        }
    }
    // ____________________________________________________________________________________
}
