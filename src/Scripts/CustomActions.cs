/*
 * Provides the custom actions a character script can run on a GameCharacter: each struct takes its
 * settings in its constructor, does its work in Apply and names itself in ToString. Hit actions
 * build a HitDef, copy into it the id the acting character memorized under Code.ID_GUILTY, and
 * make it the character's interaction request; SetGuiltyValueToBindingEnemy is the action that
 * writes that id into another character. Acting actions turn a fixed position, an offset or a
 * screen zone into world coordinates, using GetScreenZone for zones, and pass them to ActTo, which
 * sets the chase target and the flags involved. Sound, effect, notification and talk actions hand
 * their settings on to Commands, Code, Code.Effects and StagePlayer.Inst.
 */
using System;

using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Scripts
{
    public static class CustomActions
    {
        #region Sound
        /// <summary>
        /// Plays a sound under a tag (the previous one of the tag stops), with the character's id in the tag if
        /// aUseSelfId, at a pitch between aMinPitch and aMaxPitch.
        /// </summary>
        public struct PlayTaggedSound : IAction<GameCharacter>
        {
            private Sound mSound;
            /// <summary>
            /// When this is non-null it takes precedence over mSound in Apply. The constructor
            /// taking a Sound sets it to null.
            /// </summary>
            private ITriggerVariable<string> mSoundKey;
            private string mTag;
            private bool mUseSelfId;
            private float mMinPitch;
            private float mMaxPitch;
            private float mVolume;

            public PlayTaggedSound(Sound aSound, string aTag, bool aUseSelfId = false, float aMinPitch = 1f, float aMaxPitch = 1f, float aVolume = 1f)
            {
                mSound = aSound;
                mSoundKey = null;
                mTag = aTag;
                mUseSelfId = aUseSelfId;
                mMinPitch = aMinPitch;
                mMaxPitch = aMaxPitch;
                mVolume = aVolume;
            }

            /// <param name="aSoundKey">The key of the sound in CommonData (several keys separated by commas pick one at random).</param>
            /// <param name="aResolveOnce">Whether the key is resolved the first time only.</param>
            public PlayTaggedSound(ITriggerVariable<string> aSoundKey, string aTag, bool aUseSelfId = false, float aMinPitch = 1f, float aMaxPitch = 1f, float aVolume = 1f, bool aResolveOnce = false)
            {
                mSound = null;
                // With aResolveOnce, the key variable is wrapped so that it is asked for its value
                // only until it first gives a non-null string.
                mSoundKey = aResolveOnce ? new ResolvedOnce(aSoundKey) : aSoundKey;
                mTag = aTag;
                mUseSelfId = aUseSelfId;
                mMinPitch = aMinPitch;
                mMaxPitch = aMaxPitch;
                mVolume = aVolume;
            }

            /// <summary>
            /// Picks the overload by which constructor filled the struct: the key variable if
            /// present, otherwise the Sound object.
            /// </summary>
            public void Apply(GameCharacter aObject)
            {
                if (mSoundKey != null)
                {
                    Commands.PlayTaggedSound(aObject, mSoundKey, mTag, mUseSelfId, mMinPitch, mMaxPitch, mVolume);
                }
                else
                {
                    Commands.PlayTaggedSound(aObject, mSound, mTag, mUseSelfId, mMinPitch, mMaxPitch, mVolume);
                }
            }

            public override string ToString()
            {
                // Shows the key variable when there is one, otherwise the sound's Info, or "null"
                // when neither is set.
                return "PlayTaggedSound(" + (mSoundKey != null ? mSoundKey.ToString() : (mSound == null ? "null" : mSound.Info)) + ", " + mTag + ")";
            }

            /// <summary>
            /// ResolvedOnce is a class, so every copy of the enclosing struct shares one instance,
            /// and therefore one cached value.
            /// </summary>
            private class ResolvedOnce : ITriggerVariable<string>
            {
                private ITriggerVariable<string> mKey;
                private string mValue;

                public ResolvedOnce(ITriggerVariable<string> aKey)
                {
                    mKey = aKey;
                }

                /// <summary>
                /// The cache is not kept per character. The first non-null value, read from
                /// whichever character came first, is returned for every later character. A null
                /// result is not cached, so the key is asked again on the next call.
                /// </summary>
                public string GetValue(GameCharacter aObject)
                {
                    if (mValue == null)
                    {
                        mValue = mKey.GetValue(aObject);
                    }
                    return mValue;
                }

                public override string ToString()
                {
                    return mKey.ToString();
                }
            }
        }
        #endregion

        #region Damage And Hits
        /// <summary>Damages the character held as "Enemy"; a negative amount damages without killing.</summary>
        public struct ApplyDamageToBindingEnemy : IAction<GameCharacter>
        {
            private ITriggerVariable<float> mDamage;

            public ApplyDamageToBindingEnemy(float aDamage)
            {
                // A constant amount is wrapped in a TriggerVariableNumber so that Apply reads both
                // constructors' values the same way.
                mDamage = new TriggerVariableNumber(aDamage);
            }

            public ApplyDamageToBindingEnemy(ITriggerVariable<float> aDamage)
            {
                mDamage = aDamage;
            }

            public void Apply(GameCharacter aObject)
            {
                GameCharacter lEnemy = aObject.GetBindingCharacter("Enemy");
                // Nothing is done when no character is bound as "Enemy"; the damage variable is
                // not even evaluated.
                if (lEnemy == null)
                {
                    return;
                }
                float lDamage = mDamage.GetValue(aObject);
                // The magnitude is passed as the amount and the sign as a flag. For example, -5
                // gives an amount of 5 with true as the last argument, and 5 gives 5 with false.
                CharacterMethods.ProcessDamage(aObject, lEnemy, Math.Abs(lDamage), true, lDamage < 0f);
            }

            public override string ToString()
            {
                return "ApplyDamageToBindingEnemy(" + mDamage + ")";
            }
        }

        /// <summary>Makes the character held as "Enemy" remember this one as the guilty of what it does next.</summary>
        public struct SetGuiltyValueToBindingEnemy : IAction<GameCharacter>
        {
            public void Apply(GameCharacter aObject)
            {
                GameCharacter lEnemy = aObject.GetBindingCharacter("Enemy");
                if (lEnemy != null)
                {
                    // Writes this character's id into the enemy under Code.ID_GUILTY. SetHit,
                    // CreateSelfHitByThrow and CreateGrab read that slot from the character that
                    // acts, so the enemy's later hits carry this id as their GuiltyId.
                    lEnemy.MemorizeId(Code.ID_GUILTY, aObject.Id);
                }
            }

            public override string ToString()
            {
                return "SetGuiltyValueToBindingEnemy";
            }
        }

        /// <summary>
        /// Makes the hit of the globals "hitdef_&lt;name&gt;_*" the character's interaction request, renewing it
        /// (so those it already reached can be reached again) if aIsForward.
        /// </summary>
        public struct CreateCustomHit : IAction<GameCharacter>
        {
            private string mHitName;
            private bool mIsForward;

            public CreateCustomHit(string aHitName, bool aIsForward)
            {
                mHitName = aHitName;
                mIsForward = aIsForward;
            }

            public void Apply(GameCharacter aObject)
            {
                SetHit(aObject, mHitName, mIsForward);
            }

            public override string ToString()
            {
                return "CreateCustomHit(" + mHitName + (mIsForward ? ", forward)" : ")");
            }
        }

        /// <summary>As CreateCustomHit, with the hit "&lt;name&gt;_with_&lt;weapon&gt;" of the weapon the character holds.</summary>
        public struct CreateCustomWeaponHit : IAction<GameCharacter>
        {
            private string mHitName;
            private bool mIsForward;

            public CreateCustomWeaponHit(string aHitName, bool aIsForward)
            {
                mHitName = aHitName;
                mIsForward = aIsForward;
            }

            public void Apply(GameCharacter aObject)
            {
                GameCharacter lWeapon = aObject.GetBindingCharacter("Weapon");
                // The weapon's descriptor name is appended to the hit name. For example, "punch"
                // with a bound weapon named "knife" looks up "punch_with_knife", and with no
                // weapon bound it looks up plain "punch".
                SetHit(aObject, lWeapon == null ? mHitName : mHitName + "_with_" + lWeapon.CurrentDescriptor.Name, mIsForward);
            }

            public override string ToString()
            {
                return "CreateCustomWeaponHit(" + mHitName + (mIsForward ? ", forward)" : ")");
            }
        }

        /// <summary>
        /// Shared by CreateCustomHit and CreateCustomWeaponHit. The guilty id comes from the acting
        /// character's own memory, not from the character it hits.
        /// </summary>
        private static void SetHit(GameCharacter aObject, string aHitName, bool aRenew)
        {
            HitDef lHit = HitDef.CreateByGlobalDefinition(aHitName, HitDef.DEFAULT);
            lHit.GuiltyId = aObject.GetMemorizedId(Code.ID_GUILTY);
            // RefreshInteractionRequest is used when aRenew is true; otherwise
            // ChangeInteractionRequest replaces the request.
            if (aRenew)
            {
                aObject.RefreshInteractionRequest(lHit);
            }
            else
            {
                aObject.ChangeInteractionRequest(lHit);
            }
        }

        /// <summary>A thrown character hits everybody but the one who threw it (its guilty).</summary>
        public struct CreateSelfHitByThrow : IAction<GameCharacter>
        {
            public void Apply(GameCharacter aObject)
            {
                HitDef lHit = HitDef.CreateByGlobalDefinition("self_hit_by_throw", HitDef.DEFAULT);
                lHit.GuiltyId = aObject.GetMemorizedId(Code.ID_GUILTY);
                // Access is widened to all teams before the request is set, so the throw-hit can
                // also reach the thrower's side; the GuiltyId set above is what tells the thrower
                // apart.
                aObject.InteractionAccess = GameCharacter.INTERACTION_ACCESS.ALL_TEAMS;
                aObject.RefreshInteractionRequest(lHit);
            }

            public override string ToString()
            {
                return "CreateSelfHitByThrow";
            }
        }

        /// <summary>A grab hit: the character it reaches becomes held and this one goes to aGrabState (a state name).</summary>
        public struct CreateGrab : IAction<GameCharacter>
        {
            private string mGrabState;
            private bool mIgnoreGrabOnAir;
            private bool mIgnoreGrabOnFloor;

            public CreateGrab(string aGrabState, bool aIgnoreGrabOnAir, bool aIgnoreGrabOnFloor)
            {
                mGrabState = aGrabState;
                mIgnoreGrabOnAir = aIgnoreGrabOnAir;
                mIgnoreGrabOnFloor = aIgnoreGrabOnFloor;
            }

            public void Apply(GameCharacter aObject)
            {
                // Starts from HitDef.DEFAULT and overrides the fields a grab needs: no damage of
                // any kind, no sound, and the grab state as both Name and GrabState.
                HitDef lHit = HitDef.DEFAULT;
                lHit.Name = mGrabState;
                lHit.DamageType = DamageType.GRAB;
                lHit.Damage = 0;
                lHit.DamageVs = 0;
                lHit.DamageAsEnemy = 0;
                lHit.Sound = null;
                lHit.GrabState = mGrabState;
                // float.MaxValue as the distance puts no practical bound on how far the grabbed
                // character may be.
                lHit.GrabDistance = float.MaxValue;
                // Set so that mGrabState is used as given, as the state name the summary
                // describes.
                lHit.UseLiteralStateName = true;
                lHit.IgnoreGrabOnAir = mIgnoreGrabOnAir;
                lHit.IgnoreGrabOnFloor = mIgnoreGrabOnFloor;
                lHit.GuiltyId = aObject.GetMemorizedId(Code.ID_GUILTY);
                aObject.RefreshInteractionRequest(lHit);
            }

            public override string ToString()
            {
                return "CreateGrab(" + mGrabState + ")";
            }
        }
        #endregion

        #region Effects
        /// <summary>Makes the named effect at (x, y) from the character (x forward), aDepth in front of it.</summary>
        public struct MakeAnimEffect : IAction<GameCharacter>
        {
            private ITriggerVariable<string> mEffectName;
            private ITriggerVariable<float> mX;
            private ITriggerVariable<float> mY;
            private ITriggerVariable<float> mDepth;
            private bool mForward;

            public MakeAnimEffect(ITriggerVariable<string> aEffectName, ITriggerVariable<float> aX, ITriggerVariable<float> aY, ITriggerVariable<float> aDepth, bool aForward)
            {
                mEffectName = aEffectName;
                mX = aX;
                mY = aY;
                mDepth = aDepth;
                mForward = aForward;
            }

            public void Apply(GameCharacter aObject)
            {
                // DirectionValue is the sign applied to the x offset and to the effect's facing.
                // For example, with RoundedX 100, an x of 20 and direction -1, the effect goes at
                // 80.
                int lDirection = aObject.DirectionValue;
                // Each variable is read and truncated to an int before use, so 20.7 becomes 20.
                // The z coordinate is the character's own, with no offset, and the depth is
                // reduced by mDepth.
                Code.Effects.MakeEffectsByName(mEffectName.GetValue(aObject),
                    aObject.RoundedX + (int)mX.GetValue(aObject) * lDirection,
                    aObject.RoundedY + (int)mY.GetValue(aObject),
                    aObject.RoundedZ,
                    aObject.Depth - (int)mDepth.GetValue(aObject),
                    mForward ? lDirection : -lDirection);
            }

            public override string ToString()
            {
                return "MakeAnimEffect(" + mEffectName + ")";
            }
        }

        /// <summary>Plays one of the character's own animations as an effect at (x, y, z) from it.</summary>
        public struct MakeSelfAnimEffect : IAction<GameCharacter>
        {
            private string mAnim;
            private int mX;
            private int mY;
            private int mZ;
            private bool mForward;
            private bool mAdditive;
            private int mDepth;
            private float mAlpha;

            public MakeSelfAnimEffect(string aAnim, int aX, int aY, int aZ, bool aForward, bool aAdditive, int aDepth, float aAlpha)
            {
                mAnim = aAnim;
                mX = aX;
                mY = aY;
                mZ = aZ;
                mForward = aForward;
                mAdditive = aAdditive;
                mDepth = aDepth;
                mAlpha = aAlpha;
            }

            public void Apply(GameCharacter aObject)
            {
                // Always drawn with Palette.WHITE as the colour, at the given alpha.
                Code.MakeSelfAnimEffect(aObject, mAnim, mX, mY, mZ, mForward, mAdditive, mDepth, Palette.WHITE, mAlpha);
            }

            public override string ToString()
            {
                return "MakeSelfAnimEffect(" + mAnim + ")";
            }
        }

        /// <summary>As MakeSelfAnimEffect, at the current frame's "MiscEffects" rectangles.</summary>
        public struct MakeSelfAnimEffectByFrameRect : IAction<GameCharacter>
        {
            private string mAnim;
            private bool mForward;
            private bool mAdditive;
            private int mDepth;

            public MakeSelfAnimEffectByFrameRect(string aAnim, bool aForward, bool aAdditive, int aDepth)
            {
                mAnim = aAnim;
                mForward = aForward;
                mAdditive = aAdditive;
                mDepth = aDepth;
            }

            public void Apply(GameCharacter aObject)
            {
                // This overload gets no coordinates or alpha from the action; it is given the
                // animation, facing, additive flag, depth and colour only.
                Code.MakeSelfAnimEffect(aObject, mAnim, mForward, mAdditive, mDepth, Palette.WHITE);
            }

            public override string ToString()
            {
                return "MakeSelfAnimEffectByFrameRect(" + mAnim + ")";
            }
        }
        #endregion

        #region Notifications
        /// <summary>Adds the hit to the combo log of the stage.</summary>
        public struct NotifyHit : IAction<GameCharacter>
        {
            private string mHitName;

            public NotifyHit(string aHitName)
            {
                mHitName = aHitName;
            }

            public void Apply(GameCharacter aObject)
            {
                // The final false marks the log entry as a hit; NotifyAction passes true for the
                // same call.
                StagePlayer.Inst.AddComboLog(aObject, mHitName, false);
            }

            public override string ToString()
            {
                return "NotifyHit(" + mHitName + ")";
            }
        }

        /// <summary>Adds the action to the combo log of the stage.</summary>
        public struct NotifyAction : IAction<GameCharacter>
        {
            private string mActionName;

            public NotifyAction(string aActionName)
            {
                mActionName = aActionName;
            }

            public void Apply(GameCharacter aObject)
            {
                StagePlayer.Inst.AddComboLog(aObject, mActionName, true);
            }

            public override string ToString()
            {
                return "NotifyAction(" + mActionName + ")";
            }
        }
        #endregion

        #region Acting
        /// <summary>Scales the speed of the character's scripted walks and (or) of its animation in them.</summary>
        public struct SetCustomSpeed : IAction<GameCharacter>
        {
            private float mSpeed;
            private bool mWalk;
            private bool mAnimation;

            public SetCustomSpeed(float aSpeed, bool aWalk, bool aAnimation)
            {
                mSpeed = aSpeed;
                mWalk = aWalk;
                mAnimation = aAnimation;
            }

            public void Apply(GameCharacter aObject)
            {
                // Each flag writes its own number independently, so both can be set, or neither
                // when both flags are false.
                if (mWalk)
                {
                    aObject.SetNum(Code.NUM_CUSTOM_AUTO_WALK_SPEED, mSpeed);
                }
                if (mAnimation)
                {
                    aObject.SetNum(Code.NUM_CUSTOM_AUTO_ANIM_SPEED, mSpeed);
                }
            }

            public override string ToString()
            {
                return "SetCustomSpeed(" + mSpeed + ")";
            }
        }

        /// <summary>The animation the character keeps in its scripted walks and rests.</summary>
        public struct SetCustomAnim : IAction<GameCharacter>
        {
            private string mAnim;

            public SetCustomAnim(string aAnim)
            {
                mAnim = aAnim;
            }

            public void Apply(GameCharacter aObject)
            {
                // The flag and property are set first, then the animation is tried at once, so the
                // custom animation is in effect even before any scripted walk starts.
                aObject.SetFlag(Code.FLAG_USE_CUSTOM_ANIM, true);
                aObject.SetProperty(Code.P_CUSTOM_ANIM, mAnim);
                aObject.TrySetAnim(mAnim);
            }

            public override string ToString()
            {
                return "SetCustomAnim(" + mAnim + ")";
            }
        }

        /// <summary>Puts the character at (x, z), aAltitude over the floor there.</summary>
        public struct WarpTo : IAction<GameCharacter>
        {
            private int mX;
            private int mZ;
            private int mAltitude;

            public WarpTo(int aX, int aZ, int aAltitude)
            {
                mX = aX;
                mZ = aZ;
                mAltitude = aAltitude;
            }

            public void Apply(GameCharacter aObject)
            {
                // The altitude is subtracted from the floor value found at (x, z) ignoring walls.
                // For example, a floor of 200 and an altitude of 30 give a y of 170.
                aObject.WarpTo(mX, GameField.Inst.GetFloorAtWithoutWalls(mX, mZ) - mAltitude, mZ);
            }

            public override string ToString()
            {
                return "WarpTo(" + mX + ", " + mZ + ", " + mAltitude + ")";
            }
        }

        /// <summary>Shows the text as said by the character.</summary>
        public struct Talk : IAction<GameCharacter>
        {
            private string mText;
            private int mOffsetX;
            private int mOffsetY;
            private int mDirection;

            public Talk(string aText, int aOffsetX, int aOffsetY, int aDirection)
            {
                mText = aText;
                mOffsetX = aOffsetX;
                mOffsetY = aOffsetY;
                mDirection = aDirection;
            }

            public void Apply(GameCharacter aObject)
            {
                StagePlayer.Inst.ShowTalk(aObject, mText, mOffsetX, mOffsetY, mDirection);
            }

            public override string ToString()
            {
                return "Talk(\"" + mText + "\")";
            }
        }

        /// <summary>Makes the character walk (or run) to (x, z).</summary>
        public struct ActingMoveToPos : IAction<GameCharacter>
        {
            private int mX;
            private int mZ;
            private bool mTryRun;

            public ActingMoveToPos(int aX, int aZ, bool aTryRun)
            {
                mX = aX;
                mZ = aZ;
                mTryRun = aTryRun;
            }

            public void Apply(GameCharacter aObject)
            {
                ActTo(aObject, mX, mZ, mTryRun);
            }

            public override string ToString()
            {
                return "ActingMoveToPos(" + mX + ", " + mZ + ")";
            }
        }

        /// <summary>Makes the character walk (or run) by (x, z) from where it is.</summary>
        public struct ActingMoveRelative : IAction<GameCharacter>
        {
            private int mDisplacementX;
            private int mDisplacementZ;
            private bool mTryRun;

            public ActingMoveRelative(int aDisplacementX, int aDisplacementZ, bool aTryRun)
            {
                mDisplacementX = aDisplacementX;
                mDisplacementZ = aDisplacementZ;
                mTryRun = aTryRun;
            }

            public void Apply(GameCharacter aObject)
            {
                // The offset is added to the character's position at the moment Apply runs, not
                // when the action was built.
                ActTo(aObject, aObject.X + mDisplacementX, aObject.Z + mDisplacementZ, mTryRun);
            }

            public override string ToString()
            {
                return "ActingMoveRelative(" + mDisplacementX + ", " + mDisplacementZ + ")";
            }
        }

        /// <summary>
        /// Makes the character walk (or run) to a zone of the screen: x from 0 (left border) to 1 (right border),
        /// z from 0 (top of the floor) to 1 (bottom).
        /// </summary>
        public struct ActingMoveToScreenZone : IAction<GameCharacter>
        {
            private float mZoneX;
            private float mZoneZ;
            private bool mTryRun;

            public ActingMoveToScreenZone(float aZoneX, float aZoneZ, bool aTryRun)
            {
                mZoneX = aZoneX;
                mZoneZ = aZoneZ;
                mTryRun = aTryRun;
            }

            public void Apply(GameCharacter aObject)
            {
                int lX;
                int lZ;
                GetScreenZone(mZoneX, mZoneZ, out lX, out lZ);
                ActTo(aObject, lX, lZ, mTryRun);
            }

            public override string ToString()
            {
                return "ActingMoveToScreenZone(" + mZoneX + ", " + mZoneZ + ")";
            }
        }

        /// <summary>As ActingMoveToScreenZone, with x counted from the side the stage advances to when not aRight.</summary>
        public struct ActingAdvanceTo : IAction<GameCharacter>
        {
            private bool mRight;
            private float mZoneX;
            private float mZoneZ;
            private bool mTryRun;

            public ActingAdvanceTo(bool aRight, float aZoneX, float aZoneZ, bool aTryRun)
            {
                mRight = aRight;
                mZoneX = aZoneX;
                mZoneZ = aZoneZ;
                mTryRun = aTryRun;
            }

            public void Apply(GameCharacter aObject)
            {
                int lX;
                int lZ;
                // When aRight is false the zone is mirrored. For example, a zone x of 0.2 becomes
                // 0.8, measured from the left border.
                GetScreenZone(mRight ? mZoneX : 1f - mZoneX, mZoneZ, out lX, out lZ);
                ActTo(aObject, lX, lZ, mTryRun);
            }

            public override string ToString()
            {
                return "ActingAdvanceTo(" + mZoneX + ", " + mZoneZ + ")";
            }
        }

        /// <summary>Puts the character at a zone of the screen (see ActingMoveToScreenZone), on the floor.</summary>
        public struct ActingWarpToScreenZone : IAction<GameCharacter>
        {
            private float mZoneX;
            private float mZoneZ;

            public ActingWarpToScreenZone(float aZoneX, float aZoneZ)
            {
                mZoneX = aZoneX;
                mZoneZ = aZoneZ;
            }

            public void Apply(GameCharacter aObject)
            {
                int lX;
                int lZ;
                GetScreenZone(mZoneX, mZoneZ, out lX, out lZ);
                // Lands on the floor, which is the same as WarpTo with an altitude of 0.
                aObject.WarpTo(lX, GameField.Inst.GetFloorAtWithoutWalls(lX, lZ), lZ);
            }

            public override string ToString()
            {
                return "ActingWarpToScreenZone(" + mZoneX + ", " + mZoneZ + ")";
            }
        }

        /// <summary>Makes the character walk (or run) out of the screen, forward (the way the stage advances) or backwards.</summary>
        public struct ActingLeaveScreen : IAction<GameCharacter>
        {
            /// <summary>
            /// How far past the camera's edge the target is placed, so the character ends fully off
            /// screen.
            /// </summary>
            private const int MARGIN = 64;

            private bool mForward;
            private bool mTryRun;

            public ActingLeaveScreen(bool aForward, bool aTryRun)
            {
                mForward = aForward;
                mTryRun = aTryRun;
            }

            public void Apply(GameCharacter aObject)
            {
                // The stage direction is negated for backwards. A positive result targets past the
                // camera's right edge; otherwise the target is past its left edge.
                int lDirection = mForward ? StagePlayer.Inst.Direction : -StagePlayer.Inst.Direction;
                Rectangle lCamera = GameField.Inst.Camera;
                // For example, a camera whose Right is 1320 gives a target x of 1384 when the
                // direction is positive.
                int lX = lDirection > 0 ? lCamera.Right + MARGIN : lCamera.Left - MARGIN;
                // The flag is raised before the move is set; the character keeps its current z.
                aObject.SetFlag(Code.FLAG_WANT_LEAVE_SCREEN, true);
                ActTo(aObject, lX, aObject.Z, mTryRun);
            }

            public override string ToString()
            {
                return "ActingLeaveScreen(" + (mForward ? "forward" : "backwards") + ")";
            }
        }

        /// <summary>
        /// Zone values are scaled without clamping, so values below 0 or above 1 land outside the
        /// camera or the floor cell. For example, a camera Left of 1000 and Width of 320 with an x
        /// of 0.5 gives 1160; a cell from 100 to 200 with a z of 0.25 gives 125.
        /// </summary>
        private static void GetScreenZone(float aZoneX, float aZoneZ, out int aX, out int aZ)
        {
            Rectangle lCamera = GameField.Inst.Camera;
            aX = lCamera.Left + (int)(lCamera.Width * aZoneX);
            // The z range is taken from the collision cell at the computed x, so the same zone z
            // can give different world z values along the stage.
            GameField.CollisionMap.OptimizationCell lCell = GameField.Inst.GetCellAt(aX);
            aZ = lCell.TopLimit + (int)((lCell.BottomLimit - lCell.TopLimit) * aZoneZ);
        }

        /// <summary>Sets the chase to (x, z); the character's walk states take it there while it tries to reach it.</summary>
        private static void ActTo(GameCharacter aObject, float aX, float aZ, bool aTryRun)
        {
            aObject.SetChaseMode(GameCharacter.CHASE_MODE.FREE);
            // The chase keeps the character's current Y, and any earlier chase offset is cleared,
            // so it heads for exactly (x, z).
            aObject.SetChasePosition(aX, aObject.Y, aZ);
            aObject.ChasePositionOffset = Vector3D.Zero;
            aObject.SetFlag(Code.FLAG_TRYING_TO_REACH_PLACE, true);
            // The custom-animation flag is true only when running is asked for and the character
            // has a "run" animation. Otherwise it is cleared, even if SetCustomAnim set it
            // earlier.
            aObject.SetFlag(Code.FLAG_USE_CUSTOM_ANIM, aTryRun && aObject.HasAnimation("run"));
            if (aTryRun && aObject.HasAnimation("run"))
            {
                // The property is written only in the running case. When the flag is cleared, any
                // earlier custom animation name stays stored but unused.
                aObject.SetProperty(Code.P_CUSTOM_ANIM, "run");
            }
        }
        #endregion
    }
}
