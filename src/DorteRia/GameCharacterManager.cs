/*
 * Runs a frame-by-frame simulation of game characters, visual effects and their collisions. Each
 * Update first advances effects and drops the finished ones. It then resolves pairwise pushing and
 * hits, updates the characters, applies the removals queued since the last frame and tells the
 * survivors, and finally rebuilds the list of things to draw. The manager also serves as the data
 * provider handed to each character: lookups go to delegates given at construction and return null
 * when a delegate is null. Ids come from a counter that starts at zero and is pre-incremented, so
 * the first id is 1.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using static IxnoNix.Framework.Utils.Painter;
using IxnoNix.Framework.Utils.Effects;
using IxnoNix.Framework.Utils.Gameplay;

namespace DorteRia{
    public class GameCharacterManager : GameCharacter.IDataProvider, IGameCharacterManager, IUpdateable {
        
	    /// <summary>
	    /// Lookup delegates that let the caller decide where descriptors, images, animations,
	    /// states and state dictionaries come from.
	    /// </summary>
	    public delegate GameCharacter.Descriptor CharacterDescriptorProvider(string key);
        public delegate ImageLibrary ImageLibraryProvider(string key);
        public delegate IDictionary<string, string> StateDictionaryProvider(string key);
        public delegate CharAnimationLibrary CharacterAnimationLibraryProvider(string key);
        public delegate StateDescriptor<GameCharacter, GameCharacter.StateDef> CharacterStateProvider(string key);
        private CharacterDescriptorProvider mDescProvider;
        private ImageLibraryProvider mImgLibraryProvider;
        private CharacterAnimationLibraryProvider mAnimLibraryProvider;
        private CharacterStateProvider mCharacterStateProvider;
        private StateDictionaryProvider mDictionaryProvider;
        private IFactory<IGameCharacterComponent, object> mComponentFactory;

        #region Members
        private List<IGameCharacter> mGameCharacters = new List<IGameCharacter>();
        /// <summary>
        /// Removal queue. Characters stay in mGameCharacters until Update has run their own Update
        /// for the frame, and are removed only after that.
        /// </summary>
        private List<IGameCharacter> mDeadGameCharacters = new List<IGameCharacter>();
        /// <summary>
        /// Team name to its members, kept alongside mGameCharacters. A team's list stays in the map
        /// even after its last member is removed.
        /// </summary>
        private Dictionary<string, List<IGameCharacter>> mTeamEntries = new Dictionary<string, List<IGameCharacter>>();
        private List<IDrawableWithPainterGameEffect> mEffects = new List<IDrawableWithPainterGameEffect>();
        private IGameCharactersRoom mField;
        /// <summary>
        /// Rebuilt from scratch at the end of each Update. DrawableEntities exposes this same list,
        /// so its contents change with every frame.
        /// </summary>
        private List<IDrawableEntity> mDrawablesEntities = new List<IDrawableEntity>();
        #endregion

        /// <summary>
        /// Seeded generator handed to characters through the Rnd property and replaced by
        /// InitializeRandom and ClearEntities.
        /// </summary>
        private Rnd mSafeRandom;

        public GameCharacterManager(
            CharacterDescriptorProvider aDescProvider,
            StateDictionaryProvider aDictionaryProvider,
            ImageLibraryProvider aImgLibraryProvider, 
            CharacterAnimationLibraryProvider aAnimLibraryProvider, 
            CharacterStateProvider aFighterStateProvider,
            IGameCharactersRoom aField,
            IFactory<IGameCharacterComponent, object> aComponentFactory,
            int aRndSeed
        ){
            mSafeRandom = new Rnd(aRndSeed);

            mDescProvider = aDescProvider;
            mDictionaryProvider = aDictionaryProvider;
            mImgLibraryProvider = aImgLibraryProvider;
            mAnimLibraryProvider = aAnimLibraryProvider;
            mCharacterStateProvider = aFighterStateProvider;
            mField = aField;
            mComponentFactory = aComponentFactory;

            Console.WriteLine();
        }   

		public void Update(float aDt){
            #region Effects
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet. A finished effect is removed and disposed without a final Update.
            for(int lIt1 = mEffects.Count - 1; lIt1 >= 0; --lIt1){
                IDrawableWithPainterGameEffect lEffect = mEffects[lIt1];

                if(lEffect.IsEnd){
                    mEffects.RemoveAt(lIt1);
                    lEffect.Dispose();
                    continue;
                }
                lEffect.Update(aDt);
                mEffects[lIt1] = lEffect;
            }
            #endregion
            // Interactions are resolved before characters update, using the positions and states
            // left from the previous frame.
            CheckInteractions();
            #region Fighter Updating 
            for(int lIt1 = 0; lIt1 < mGameCharacters.Count; ++lIt1){
                mGameCharacters[lIt1].Update(aDt);
            }

            // Applies queued removals from both the main list and the team map. A character queued
            // twice is removed once, but the loop below notifies about it twice.
            foreach(IGameCharacter lChar in mDeadGameCharacters){
                mGameCharacters.Remove(lChar);
                mTeamEntries[lChar.Team].Remove(lChar);
            }

            // Runs after the removal pass, so only survivors are notified, once for each dead
            // character.
            foreach(IGameCharacter lDeadFighter in mDeadGameCharacters){
                foreach(IGameCharacter lFighter in mGameCharacters){
                    lFighter.NotifyGameCharacterDead(lDeadFighter.Id);
                }
            }

            mDeadGameCharacters.Clear();
            #endregion

            #region Drawable Entities
            mDrawablesEntities.Clear();
            foreach(IGameCharacter lChar in mGameCharacters){
                // Each character and each of its emitters is cast to IDrawableEntity. An object
                // that does not implement it throws InvalidCastException here.
                mDrawablesEntities.Add((IDrawableEntity)lChar);
                for(int lIt1 = 0; lIt1 < lChar.EmitterCount; ++lIt1){
                    mDrawablesEntities.Add((IDrawableEntity)lChar.GetEmitter(lIt1));
                }
            }

            foreach(IDrawableWithPainterGameEffect lEfec in mEffects){
                mDrawablesEntities.Add((IDrawableEntity)lEfec);                
            }
            #endregion 
		}	
        #region Interaction Updates
        /// <summary>
        /// Visits every unordered pair of indices once, with the first index lower. With 3
        /// characters, lLoopEnd is 2 and the calls are (0,1), (0,2), then lInd2 reaches 3 &gt; 2,
        /// so lInd1 becomes 1 and the call is (1,2). Then 1+2 &gt; 2 makes lInd1 2 and the loop
        /// stops.
        /// </summary>
        private void CheckInteractions(){
            if(mGameCharacters.Count < 2){
                return;
            }

            int lInd2 = 1;
            int lInd1 = 0;
            int lLoopEnd = mGameCharacters.Count - 1;
            while(lInd1 < lLoopEnd){
                CalculateInteractionBetween(lInd1, lInd1 + lInd2);
                lInd2++;
                if(lInd2 + lInd1 > lLoopEnd){
                    lInd1++;
                    lInd2 = 1;
                }
            }
        }

        /// <summary>
        /// Pushing is applied first when both are in push mode, then hit rectangles are computed in
        /// both directions. If both hit each other and each is vulnerable to the other, all four
        /// events fire, active ones before passive ones. Otherwise only a single direction fires,
        /// the first one checked winning. The interaction requests are read before any event is
        /// generated and passed to the passive side.
        /// </summary>
        private void CalculateInteractionBetween(int aIndex1, int aIndex2){
            IGameCharacter lFighter1 = mGameCharacters[aIndex1];
            IGameCharacter lFighter2 = mGameCharacters[aIndex2];

            if(!lFighter1.IsAbleToInteract || !lFighter2.IsAbleToInteract){
                return;
            }

            if(lFighter1.PushMode && lFighter2.PushMode){
                TrySeparateCharacters(lFighter1, lFighter2);
            }

            Rectangle lF1F2Intersection = CheckInteractionBetween(lFighter1, lFighter2);            
            Rectangle lF2F1Intersection = CheckInteractionBetween(lFighter2, lFighter1);
            bool lIterSectOnBothSides = !lF1F2Intersection.IsEmpty  
                                        && !lF2F1Intersection.IsEmpty 
                                        && lFighter1.IsVulnerableTo(lFighter2.Id) 
                                        && lFighter2.IsVulnerableTo(lFighter1.Id);
            IInteractionRequest lInteractionRequest1 = lFighter1.InteractionRequest;
            IInteractionRequest lInteractionRequest2 = lFighter2.InteractionRequest;
            if(lIterSectOnBothSides){    
                lFighter1.GenerateActiveCollisionEvents(lFighter2, lIterSectOnBothSides, lF1F2Intersection);
                lFighter2.GenerateActiveCollisionEvents(lFighter1, lIterSectOnBothSides, lF2F1Intersection);
                lFighter2.GeneratePassiveCollisionEvents(lFighter1, lInteractionRequest1, lIterSectOnBothSides, lF1F2Intersection);
                lFighter1.GeneratePassiveCollisionEvents(lFighter2, 
                    lInteractionRequest2, 
                    lIterSectOnBothSides,
                    lF2F1Intersection);
            }else if(!lF1F2Intersection.IsEmpty && lFighter2.IsVulnerableTo(lFighter1.Id)){
                lFighter1.GenerateActiveCollisionEvents(lFighter2, lIterSectOnBothSides, lF1F2Intersection);
                lFighter2.GeneratePassiveCollisionEvents(lFighter1, lInteractionRequest1, lIterSectOnBothSides, lF1F2Intersection);
            }else if(!lF2F1Intersection.IsEmpty && lFighter1.IsVulnerableTo(lFighter2.Id)){
                lFighter2.GenerateActiveCollisionEvents(lFighter1, lIterSectOnBothSides, lF2F1Intersection);
                lFighter1.GeneratePassiveCollisionEvents(lFighter2, lInteractionRequest2, lIterSectOnBothSides, lF2F1Intersection);
            }
        }

        /// <summary>
        /// PushRect is offset by each character's position, truncated to int, to compare the
        /// rectangles in room space. Each character moves a quarter of the overlap width, at least
        /// 1, in opposite directions. For example, a width of 10 gives 10/4 = 2 each, and a width
        /// of 2 gives 0, raised to 1.
        /// </summary>
        private void TrySeparateCharacters(IGameCharacter aChar1, IGameCharacter aChar2){
            Rectangle lRect1 = aChar1.PushRect;
            Rectangle lRect2 = aChar2.PushRect;
            lRect1.X += (int)aChar1.X;
            lRect1.Y += (int)aChar1.Y;
            lRect2.X += (int)aChar2.X;
            lRect2.Y += (int)aChar2.Y;

            Rectangle lBothIntersection = Rectangle.Intersects(lRect1, lRect2);

            if(!lBothIntersection.IsEmpty){
                // The sign is negative when aChar1 is to the left, so it moves further left and
                // aChar2 moves right. At equal X the direction is random.
                int lSign = Math.Sign(aChar1.X - aChar2.X);
                if(lSign == 0){
                    lSign = Rnd.GetSign();
                }

                aChar1.MoveToRelativeWithoutDirection(
                    lSign * Math.Max(lBothIntersection.Width/4, 1)
                , 0, 0);

                aChar2.MoveToRelativeWithoutDirection(
                    -lSign * Math.Max(lBothIntersection.Width/4, 1)
                , 0, 0);
            }
        }

        /// <summary>
        /// One-directional test: it checks only whether aFighter1's active collider can hit
        /// aFighter2's passive collider. The depth tolerance uses aFighter1's sizes alone, so the
        /// two directions can disagree. Because &amp;&amp; binds tighter than ||, the SELF_TEAM and
        /// SPECIFIC_TEAM clauses are grouped correctly without extra parentheses.
        /// </summary>
        private Rectangle CheckInteractionBetween(IGameCharacter aFighter1, IGameCharacter aFighter2){
            if(Math.Abs(aFighter1.Z - aFighter2.Z) > aFighter1.DepthMidSize + aFighter1.DepthMidExtraSize){
                return Rectangle.Empty;
            }
            if(aFighter1.InteractionRequest != null
                && (aFighter1.InteractionAccess == GameCharacter.INTERACTION_ACCESS.ALL_TEAMS
                || (aFighter1.InteractionAccess == GameCharacter.INTERACTION_ACCESS.OTHER_TEAMS
                    && aFighter1.Team != aFighter2.Team)
                || aFighter1.InteractionAccess == GameCharacter.INTERACTION_ACCESS.SELF_TEAM
                    && aFighter1.Team == aFighter2.Team
                || aFighter1.InteractionAccess == GameCharacter.INTERACTION_ACCESS.SPECIFIC_TEAM
                    && aFighter1.SpecificTeamAccess == aFighter2.Team)){
                return aFighter1.ActiveCollider.GetIntersectionRectagle(aFighter2.PassiveCollider);
            }
            return Rectangle.Empty;
        }
        #endregion 

		public IEnumerable<IDrawableEntity> DrawableEntities{
			get{ return this.mDrawablesEntities;}
		}



        #region Loaders and Getters
        /// <summary>
        /// Wires the manager in as both character manager and data container and assigns the next
        /// id before Initialize runs, so the character sees them during initialization.
        /// </summary>
        public uint AddGameCharacter(GameCharacter.InitializationParameters aParams){
            GameCharacter lChar = new GameCharacter();
            aParams.CharacterManager = this;
            aParams.DataContainer = this;
            aParams.Id = ++mIdCount;
            lChar.Initialize(aParams); 
            return AddInitializedChar(lChar);
        }

        public uint AddGameCharacter(IGameCharacter aCharacter){
            aCharacter.Initialize(++mIdCount, this);
            return AddInitializedChar(aCharacter);
        }

        /// <summary>
        /// Creates a team's list the first time a member of that team is added.
        /// </summary>
        private uint AddInitializedChar(IGameCharacter c){
			mGameCharacters.Add(c);
            string lTeam = c.Team;
            if(!mTeamEntries.ContainsKey(lTeam)){
                mTeamEntries.Add(lTeam, new List<IGameCharacter>());
            }
            mTeamEntries[lTeam].Add(c);
            return c.Id;
        }

        /// <summary>
        /// Only queues the character. It stays visible to lookups, interactions and its own Update
        /// until the next Update finishes.
        /// </summary>
        public void RemoveGameCharacter(uint aId){
            IGameCharacter lChar = GetGameCharacterById(aId);
            mDeadGameCharacters.Add(lChar);
        }

        /// <summary>
        /// Ignores unknown ids and characters that are already queued, so repeated calls do not
        /// queue duplicates.
        /// </summary>
        public void TryRemoveGameCharacter(uint aId){
            IGameCharacter lChar = GetGameCharacterById(aId);
            if(lChar == null || mDeadGameCharacters.Contains(lChar)){
                return;
            }
            RemoveGameCharacter(aId);
        }

        /// <summary>
        /// Linear search over live characters. It returns null when none match, including
        /// characters already removed by Update.
        /// </summary>
        public IGameCharacter GetGameCharacterById(uint aFighterId){
            foreach(IGameCharacter lChar in mGameCharacters){
                if(lChar.Id == aFighterId){
                    return lChar;
                }
            }
            return null;
        }

        public GameCharacter.Descriptor GetGameCharacterDescriptor(string aKey){
            if(mDescProvider != null){
                return mDescProvider(aKey);
            }
            return null;
        }

        public ImageLibrary GetImageLibrary(string aKey){
            if(mImgLibraryProvider != null){
                return mImgLibraryProvider(aKey);
            }
            return null;
        }
        public CharAnimationLibrary GetAnimLibrary(string aKey){
            if(mAnimLibraryProvider != null){
                return mAnimLibraryProvider(aKey);
            }
            return null;
        }

        public StateDescriptor<GameCharacter, GameCharacter.StateDef> GetGameCharacterState(string aKey){
            if(mCharacterStateProvider != null){
                return mCharacterStateProvider(aKey);
            }
            return null;
        }

        public IDictionary<string, string> GetStateDictionary(string aKey){
            if(mDictionaryProvider != null){
                return mDictionaryProvider(aKey);
            }
            return null;
        }

        public IGameCharactersRoom GetCurrentField(){
            return mField;
        }

        /// <summary>
        /// Lazy iterators over the live list. Adding characters or running Update while one is
        /// being enumerated makes List throw InvalidOperationException.
        /// </summary>
        public IEnumerable<IGameCharacter> GetGameCharacters(Func<IGameCharacter, bool> aValidationFunc = null){
            if(aValidationFunc != null){
                foreach(IGameCharacter lIt in mGameCharacters){
                    if(aValidationFunc(lIt)){
                        yield return lIt;
                    }
                }
            }else{
                foreach(IGameCharacter lIt in mGameCharacters){
                    yield return lIt;
                }
            }

        }

		/// <summary>
		/// An unknown team yields nothing rather than throwing.
		/// </summary>
		public IEnumerable<IGameCharacter> GetGameCharactersByTeam(string aTeam, Func<IGameCharacter, bool> aValidationFunc = null) {
            if(mTeamEntries.ContainsKey(aTeam)){
                if(aValidationFunc != null){
                    foreach(IGameCharacter lIt in mTeamEntries[aTeam]){
                        if(aValidationFunc(lIt)){
                            yield return lIt;
                        }
                    }
                }else{
                    foreach(IGameCharacter lIt in mTeamEntries[aTeam]){
                        yield return lIt;
                    }
                }
            }
		}

		/// <summary>
		/// Includes teams whose members have all been removed, because their empty lists are never
		/// dropped.
		/// </summary>
		public IEnumerable<string> GetTeams(){
			foreach(string lTeamName in mTeamEntries.Keys){
				yield return lTeamName;
			}
		}

        #endregion

        /// <summary>
        /// Not reset by ClearEntities, so ids keep increasing across clears and are not reused.
        /// </summary>
        uint mIdCount;

        #region IGameCharacter.IDataProvider

            public void AddEffect(IDrawableWithPainterGameEffect aEmitter) {
                mEffects.Add(aEmitter);
            }

            public Rnd Rnd {
                get {
                    return mSafeRandom;
                }
            }

        #endregion


        public IFactory<IGameCharacterComponent, object> GetComponentFactory(){
            return mComponentFactory;
        }

        public void InitializeRandom(int seed) {
            mSafeRandom = new Rnd(seed);
        }
        

        public void ClearEntities(){
            mGameCharacters.Clear();
            mDeadGameCharacters.Clear();
            mTeamEntries.Clear();
            mEffects.Clear();
            mDrawablesEntities.Clear();
            // Reseeds from the current generator's next value, so the sequence after a clear still
            // follows from the original seed. It falls back to seed 0 only when no generator
            // exists.
            mSafeRandom = new Rnd(mSafeRandom == null ? 0 : mSafeRandom.Next());
        }

    }
}
