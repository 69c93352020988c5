/*
 * Holds the identity and lifecycle of a stage character. Initialize builds it from a descriptor
 * fetched through an IDataProvider: it copies the descriptor's numbers, properties, flags and
 * components, places the character and requests its initial state. Update advances one frame in a
 * fixed order: counters and previous position first, then timers, components, blink and shake.
 * Animation, chase and physics follow unless the character is paused, then triggers and the
 * pending state change, and the expiry of old tick flags comes last. Kill marks the character
 * dead, cuts its links and components and asks its manager to remove it. NotifyGameCharacterDead
 * drops every reference this character holds to another character's id.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Effects;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Input;

namespace DorteRia
{
    /// <summary>
    /// A being of the stage (fighter, item, weapon, breakable, effect): its body, its animation and the state
    /// machine that drives it, all described by a Descriptor and a set of StateDescriptors.
    /// </summary>
    public partial class GameCharacter : IGameCharacter, Painter.IDrawableEntity
    {
        #region Nested Types
        public enum CONTROL_MODE
        {
            NONE,
            HUMAN,
            CPU,
            PLAYER
        }

        public enum INTERACTION_ACCESS
        {
            ALL_TEAMS,
            OTHER_TEAMS,
            SELF_TEAM,
            SPECIFIC_TEAM
        }

        public enum CHASE_MODE
        {
            NONE,
            FREE,
            CHARACTER_ID
        }

        public enum FlagType
        {
            CHARACTER,
            STATE,
            TEMP,
            TICK
        }

        public delegate void InteractionActiveReaction(IGameCharacter aSelf, IGameCharacter aOther, bool aTie, Rectangle aArea);

        public delegate void InteractionPassiveReaction(IGameCharacter aSelf, IGameCharacter aOther, object aRequest, bool aTie, Rectangle aArea);

        /// <summary>
        /// The data every state carries.
        /// </summary>
        public struct StateDef
        {
            public string InitialAnimation;
            public int SpritePriority;
            public float SpeedScale;

            /// <summary>
            /// A fresh StateDef has SpeedScale 0 because struct fields start zeroed, so Default
            /// goes through Reset to get a scale of 1.
            /// </summary>
            public static StateDef Default
            {
                get
                {
                    StateDef lDef = new StateDef();
                    lDef.Reset();
                    return lDef;
                }
            }

            public void Reset()
            {
                InitialAnimation = null;
                SpritePriority = 0;
                SpeedScale = 1f;
            }
        }

        /// <summary>
        /// Where a character takes its descriptor, libraries, states and surroundings from.
        /// </summary>
        public interface IDataProvider
        {
            Descriptor GetGameCharacterDescriptor(string aKey);

            ImageLibrary GetImageLibrary(string aKey);

            CharAnimationLibrary GetAnimLibrary(string aKey);

            StateDescriptor<GameCharacter, StateDef> GetGameCharacterState(string aKey);

            IDictionary<string, string> GetStateDictionary(string aKey);

            IGameCharactersRoom GetCurrentField();

            IFactory<IGameCharacterComponent, object> GetComponentFactory();

            void AddEffect(IDrawableWithPainterGameEffect aEffect);

            Rnd Rnd { get; }
        }

        /// <summary>
        /// Arguments of the first Initialize overload. The id, manager and data container are set
        /// through properties because the constructor does not take them.
        /// </summary>
        public class InitializationParameters
        {
            public string DescriptorKey;
            public int X;
            public int Y;
            public int Z;
            public FacingDirection Direction;
            public string InitialState;
            public VirtualController Controller;
            public string Team;
            public string Alias;
            public IAction<GameCharacter>[] StartActions;
            public string ImageLibraryKey;

            public GameCharacterManager CharacterManager { get; set; }
            public IDataProvider DataContainer { get; set; }
            public uint Id { get; set; }

            /// <param name="aInitialState">A key of the character's state dictionary.</param>
            /// <param name="aController">The controller of a human-driven character, null for the CPU.</param>
            /// <param name="aStartActions">Actions applied once the initial state has started.</param>
            /// <param name="aImageLibraryKey">An image library used instead of the descriptor's one.</param>
            public InitializationParameters(string aDescriptorKey, int aX, int aY, int aZ, FacingDirection aDirection,
                string aInitialState, VirtualController aController, string aTeam, string aAlias,
                IAction<GameCharacter>[] aStartActions = null, string aImageLibraryKey = null)
            {
                DescriptorKey = aDescriptorKey;
                X = aX;
                Y = aY;
                Z = aZ;
                Direction = aDirection;
                InitialState = aInitialState;
                Controller = aController;
                Team = aTeam;
                Alias = aAlias;
                StartActions = aStartActions;
                ImageLibraryKey = aImageLibraryKey;
            }
        }
        #endregion

        #region Members
        private uint mId;
        private string mTeam = "";
        private string mAlias = "";
        private Descriptor mDescriptor;
        private GameCharacterManager mManager;
        private IDataProvider mDataContainer;
        private IGameCharactersRoom mField;

        private bool mDead;
        /// <summary>
        /// Number of updates run so far. It is the stamp used for tick flags and timer ends in
        /// GameCharacter.Variables.
        /// </summary>
        private long mUpdateCount;
        private float mTotalLifeTime;
        private float mCurrentDelta;
        #endregion

        #region Identity
        public uint Id
        {
            get { return mId; }
        }

        public string Team
        {
            get { return mTeam; }
        }

        public Descriptor CurrentDescriptor
        {
            get { return mDescriptor; }
        }

        public bool HasAlias(string aAlias)
        {
            return mAlias == aAlias;
        }

        public GameCharacterManager CurrentManager
        {
            get { return mManager; }
        }

        public Rnd Rnd
        {
            // Reads through mDataContainer, which is null until one of the Initialize overloads
            // has set it.
            get { return mDataContainer.Rnd; }
        }

        public float TotalLifeTime
        {
            get { return mTotalLifeTime; }
        }

        public float CurrentDelta
        {
            get { return mCurrentDelta; }
        }

        public bool IsDead
        {
            get { return mDead; }
        }
        #endregion

        #region Lifecycle
        public void Initialize(InitializationParameters aParams)
        {
            mId = aParams.Id;
            mManager = aParams.CharacterManager;
            mDataContainer = aParams.DataContainer;
            mField = mDataContainer.GetCurrentField();
            // A null team or alias is stored as an empty string, matching the field defaults.
            mTeam = aParams.Team ?? "";
            mAlias = aParams.Alias ?? "";

            mDescriptor = mDataContainer.GetGameCharacterDescriptor(aParams.DescriptorKey);
            // Every following step needs the descriptor, so a missing key fails here with an
            // ArgumentException that names the key.
            if (mDescriptor == null)
            {
                throw new ArgumentException("There is no character descriptor \"" + aParams.DescriptorKey + "\".");
            }

            mStateDictionary = mDataContainer.GetStateDictionary(mDescriptor.StateDictionary);
            ChangeAnimLibrary(mDescriptor.AnimLibraryKey);
            ChangeImageLibrary(aParams.ImageLibraryKey ?? mDescriptor.ImageLibraryKey);

            // Descriptor values are assigned by key, overwriting any entry of the same name
            // already present.
            foreach (KeyValuePair<string, float> lNum in mDescriptor.GetNumValues())
            {
                mNums[lNum.Key] = lNum.Value;
            }
            foreach (KeyValuePair<string, string> lProperty in mDescriptor.GetPropertyValues())
            {
                mProperties[lProperty.Key] = lProperty.Value;
            }
            foreach (string lFlag in mDescriptor.GetActiveFlags())
            {
                mFlags.Add(lFlag);
            }
            foreach (KeyValuePair<string, string> lComponent in mDescriptor.GetComponents())
            {
                mComponents[lComponent.Key] = CreateComponent(lComponent.Value);
            }

            // The previous position starts at the spawn point, not at the origin.
            mPosition = new Vector3D(aParams.X, aParams.Y, aParams.Z);
            mPreviousPosition = mPosition;
            mDirection = aParams.Direction;

            InitializeControl(aParams.Controller);

            // Null start actions become an empty array. The request is then followed by
            // ApplyNextStates inside Initialize, the same pair that Update ends with, instead of
            // waiting for the first Update.
            RequestStateWithActions(aParams.InitialState, aParams.StartActions ?? new IAction<GameCharacter>[0]);
            ApplyNextStates();
        }

        /// <summary>
        /// Joins an already initialized character to a manager under a new id.
        /// </summary>
        public void Initialize(uint aId, GameCharacterManager aManager)
        {
            // Only the id, manager, data container and field are replaced; descriptor, state and
            // stored values are kept. The manager itself becomes the data container, so
            // GameCharacterManager must be assignable to IDataProvider.
            mId = aId;
            mManager = aManager;
            mDataContainer = aManager;
            mField = aManager.GetCurrentField();
        }

        public void Update(float aDelta)
        {
            // A killed character does nothing on update, so its timers, state time and physics
            // stay frozen.
            if (mDead)
            {
                return;
            }

            // The counter goes up first, so every flag and timer stamp made during this update
            // carries the new number.
            mUpdateCount++;
            mCurrentDelta = aDelta;
            mTotalLifeTime += aDelta;
            // Saved before physics moves the character, so it holds the position this update
            // started from.
            mPreviousPosition = mPosition;
            mLandedNow = false;

            // The pause is read once, so the timers and the skipped block agree even when
            // mPauseTime drops to zero within this update. Example: with mPauseTime at 0.01 and a
            // delta of 0.016, this update is paused and clamps mPauseTime to 0, and the next
            // update runs normally.
            bool lPaused = mPauseTime > 0f;

            UpdateTimers(aDelta, lPaused);
            UpdateComponents(aDelta);
            UpdateBlinkAndShake(aDelta);

            if (lPaused)
            {
                mPauseTime = Math.Max(0f, mPauseTime - aDelta);
            }
            else
            {
                mStateTime += aDelta;
                UpdateAnimation(aDelta);
                UpdateChase();
                UpdatePhysics(aDelta);
            }
            UpdateUnmovedTime(aDelta);
            UpdateEmitters(aDelta);

            // Triggers see the result of this update's movement, and the state they request is
            // applied right after.
            ProcessTriggers();
            ApplyNextStates();

            // Runs last, so tick flags set by this update's triggers stay present through the
            // whole next update.
            ClearOldTickFlags();
        }

        /// <summary>
        /// Removes the character from its manager at the end of the current update.
        /// </summary>
        public void Kill()
        {
            // A second Kill returns here, so unbinding, recycling and the removal request happen
            // once.
            if (mDead)
            {
                return;
            }
            mDead = true;

            // Iterates a copy of the slot names. Each bound character has its link back cleared
            // before the bindings are emptied.
            foreach (string lSlot in new List<string>(mBindings.Keys))
            {
                GameCharacter lBound = GetBindingCharacter(lSlot);
                if (lBound != null)
                {
                    lBound.mLinkedToId = 0;
                }
            }
            mBindings.Clear();
            mLinkedToId = 0;

            foreach (IGameCharacterComponent lComponent in mComponents.Values)
            {
                RecycleComponent(lComponent);
            }
            mComponents.Clear();
            foreach (IGameCharacterComponent lComponent in mDrawableComponents.Values)
            {
                RecycleComponent(lComponent);
            }
            mDrawableComponents.Clear();

            // A character that has not joined a manager is only marked dead and stripped.
            if (mManager != null)
            {
                mManager.TryRemoveGameCharacter(mId);
            }
        }

        public void NotifyGameCharacterDead(uint aId)
        {
            // A copy of the keys is iterated because slots are removed from mBindings inside the
            // loop. Example: with slots holding ids 4 and 9, a notice for 4 removes only the slot
            // holding 4.
            foreach (string lSlot in new List<string>(mBindings.Keys))
            {
                if (mBindings[lSlot] == aId)
                {
                    mBindings.Remove(lSlot);
                }
            }
            if (mLinkedToId == aId)
            {
                mLinkedToId = 0;
            }
            if (mCpuEnemyId == aId)
            {
                mCpuEnemyId = 0;
            }
            // Together with the steps above, this clears each reference this character kept to
            // aId: bindings, link, CPU enemy and ignore list.
            mIgnoredCharacters.Remove(aId);
        }

        private GameCharacter GetCharacterById(uint aId)
        {
            // Id 0 stands for no character. A character the manager returns that is not a
            // GameCharacter also yields null.
            if (aId == 0 || mManager == null)
            {
                return null;
            }
            return mManager.GetGameCharacterById(aId) as GameCharacter;
        }
        #endregion
    }
}
