/*
 * Defines the cutscene steps that a sequential script applies to a Cutscene. Each class stores its
 * arguments when the script is built and does its work in Apply when playback reaches that step.
 * The spawn steps create characters through the stage manager, placing them either by screen
 * proportion or by world coordinates, and bind them to actor names with SetActor. Later steps find
 * those characters again by name with GetActor, through the cutscene's main actor, or by player
 * index. Several steps return without effect when the actor or player they need is absent.
 */
using System;
using System.Linq;
using DorteRia;
using IxnoNix.Framework;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.PlatformGame;


namespace BeatEmUpGame.Data
{
    partial class Cutscene
    {
        /// <summary>
        /// Test Actions for cutscenes.
        /// </summary>
        public class Actions
        {
            /// <summary>
            /// Spawns a anonymous npc in the battlefield.
            /// </summary>
            public class SpawnNpc : IAction<Cutscene>
            {

                /// <summary>
                /// Name under which the spawned character is registered in the cutscene; SetActor
                /// adds it to a dictionary, so the name must not already be assigned in that
                /// cutscene.
                /// </summary>
                String mActorName;
                String mCharacterType;
                /// <summary>
                /// mX and mZ hold screen proportions or world coordinates, depending on
                /// mUseRealPos.
                /// </summary>
                float mX;
                float mZ;
                float mAltitude;
                bool mFacingRight;
                String mInitialState;
                String mSkin;

                /// <summary>
                /// Derived from mTeam in the constructor rather than passed in.
                /// </summary>
                String mCharacterAlias;
                String mTeam;

                /// <summary>
                /// When true, mX and mZ are world coordinates and the floor is looked up directly,
                /// instead of being converted from screen proportions.
                /// </summary>
                bool mUseRealPos;

                /// <summary>
                /// The argument order is X, altitude, Z, while the fields are assigned in a
                /// different order; callers in Helper follow this same order.
                /// </summary>
                public SpawnNpc(String aActorName, String aCharacterType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, String aTeam, String aSkin, bool aRealPos=false)
                {
                    mActorName = aActorName;
                    mCharacterType = aCharacterType;
                    mX = aScreenX;
                    mAltitude = aAltitude;
                    mZ = aScreenZ;
                    mFacingRight = aFacingRight;
                    mInitialState = aInitialState;
                    // An empty or null initial state falls back to "default", so the character
                    // always starts in a named state.
                    if (String.IsNullOrEmpty(mInitialState))
                    {
                        mInitialState = "default";
                    }
                    mSkin = aSkin;
                    mTeam = aTeam;

                    // All three player teams share the alias "player", so team1 through team3
                    // spawn alike apart from the team string.
                    if (mTeam == "team1" || mTeam == "team2" || mTeam == "team3")
                    {
                        mCharacterAlias = "player";
                    }
                    else if (mTeam == "neutral")
                    {
                        mCharacterAlias = "neutral";
                    }
                    else if (mTeam == "enemies")
                    {
                        mCharacterAlias = "enemy";
                    }
                    else if(mTeam == "items")
                    {
                        mCharacterAlias = "item";
                    }
                    else
                    {
                        // Any team not listed here, including null, gets the alias "unknow".
                        mCharacterAlias = "unknow";
                    }
                    mUseRealPos = aRealPos;
                }

                /// <summary>
                /// Works out a position, creates the character with the team and alias prepared by
                /// the constructor, applies the optional skin, and then binds the actor name.
                /// </summary>
                public void Apply(Cutscene cs)
                {
                    int X, Y, Z;
                    // With world coordinates, Y is taken from the floor below (X, Z) with walls
                    // ignored, minus the altitude; for example, floor 200 and altitude 16 give Y =
                    // 184.
                    if (mUseRealPos)
                    {
                        X = (int)mX;
                        Z = (int)mZ;
                        Y = GameField.Inst.GetFloorAtWithoutWalls(X, Z, true) - (int)mAltitude;
                    }
                    else
                    {
                        // Otherwise the screen proportions and altitude are converted to world
                        // coordinates at the moment the step runs, so the result depends on the
                        // current camera.
                        Commands.GetXYZByScreenProportion(mX, mZ, mAltitude, out X, out Y, out Z);
                    }
                    // The facing comes from mFacingRight, and the remaining arguments are passed
                    // as null.
                    GameCharacter.InitializationParameters initParams = new GameCharacter.InitializationParameters(mCharacterType, X, Y, Z, mFacingRight ? FacingDirection.RIGHT : FacingDirection.LEFT, mInitialState, null, mTeam, mCharacterAlias, null, null);
                    var manager = StagePlayer.Inst.Manager;
                    // The manager returns an id, and the character object is fetched back through
                    // that id.
                    var id = manager.AddGameCharacter(initParams);
                    GameCharacter c = manager.GetGameCharacterById(id) as GameCharacter;
                    // A skin selects another image library by appending "_" and the skin to the
                    // descriptor's key; for example, key "thug" and skin "red" give "thug_red".
                    if (!String.IsNullOrEmpty(mSkin))
                    {
                        c.ChangeImageLibrary(c.CurrentDescriptor.ImageLibraryKey + "_" + mSkin);
                    }
                    // Registration happens last, so the actor name is available only to steps that
                    // run after this one.
                    cs.SetActor(mActorName, c);
                }
            }

            /// <summary>
            /// Spawns a character by its object type. These types are defined in the Globals stream.
            /// </summary>
            public class SpawnObjectType : IAction<Cutscene>
            {

                /// <summary>
                /// Actor name to bind; it may be null, in which case the spawned object stays
                /// anonymous.
                /// </summary>
                String mActorName;
                /// <summary>
                /// Key into the stage entry definitions; it is kept so that Apply can pass it to
                /// the enemy value initialisation.
                /// </summary>
                String mObjectTypeAccess;
                float mX;
                float mZ;
                float mAltitude;
                bool mFacingRight;
                String mInitialState;
                /// <summary>
                /// Resolved once, in the constructor, so the definition must already be loaded when
                /// the script is built.
                /// </summary>
                StageData.ObjectType mObjectType;
                String mTeam;
                String mCharacterAlias;
                /// <summary>
                /// Unlike SpawnNpc, real coordinates here take mAltitude as the final Y without any
                /// floor lookup.
                /// </summary>
                bool mUseRealCoords;

                /// <summary>
                /// Team and alias depend on the object type's group. A group not covered by these
                /// four branches leaves both fields null.
                /// </summary>
                public SpawnObjectType(String aActorName, String aObjectType, String aInitialState, bool aFacingRight, float aScreenX, float aAltitude, float aScreenZ, bool aUseRealCoords)
                {
                    mActorName = aActorName;
                    mObjectTypeAccess = aObjectType;
                    // The lookup is done at build time, so a key that does not resolve fails when
                    // this step is created rather than when it runs.
                    mObjectType = Scripts.StageEntriesDefinitions.Inst.Get(mObjectTypeAccess);
                    if (mObjectType.Group == StageData.ObjectType.GROUP_TYPE.CHARACTER)
                    {
                        mTeam = "enemies";
                        mCharacterAlias = "enemy";
                    }
                    else if (mObjectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
                    {
                        mTeam = "neutral";
                        mCharacterAlias = "breakable";
                    }
                    else if (mObjectType.Group == StageData.ObjectType.GROUP_TYPE.ITEM)
                    {
                        mTeam = "items";
                        mCharacterAlias = "item";
                    }
                    else if (mObjectType.Group == StageData.ObjectType.GROUP_TYPE.EFFECT)
                    {
                        // Effects get no team and the alias "unknow".
                        mTeam = null;
                        mCharacterAlias = "unknow";
                    }
                    mInitialState = aInitialState;
                    mX = aScreenX;
                    mZ = aScreenZ;
                    mAltitude = aAltitude;
                    mFacingRight = aFacingRight;
                    mUseRealCoords = aUseRealCoords;
                }

                /// <summary>
                /// Computes a spawn point, creates the character from the object type's character
                /// type, initialises its enemy values, and then binds the actor name if one was
                /// given.
                /// </summary>
                public void Apply(Cutscene cs)
                {
                    int aX, aY, aZ;
                    // With real coordinates, X, Z and Y are used directly;
                    // Helper.SpawnEnemyEntryAtFixedPos has already subtracted the altitude from
                    // the floor when absolute altitude is not requested.
                    if (mUseRealCoords)
                    {
                        aX = (int)mX;
                        aZ = (int)mZ;
                        aY = (int)mAltitude;
                    }
                    else
                    {
                        // WIDTH is the span that mX scales over.
                        const int WIDTH = 354;
                        // -WIDTH / 2 is integer division and gives -177. So mX = 0 lands 177 units
                        // left of CurrentCameraPos, mX = 0.5 lands on it, and mX = 1 lands 177
                        // units right of it.
                        aX = (int)(StagePlayer.Inst.CurrentCameraPos + (-WIDTH / 2) + (WIDTH * mX));
                        GameField.CollisionMap.OptimizationCell cell = GameField.Inst.GetCellAt(aX);
                        // The median of the cell's top limit, its bottom limit and mZ keeps Z
                        // inside the walkable band of the column at aX; mZ is used as a world Z
                        // here, not as a proportion.
                        aZ = (int)MathBasics.Median(cell.TopLimit, cell.BottomLimit, mZ);
                        // Y is the floor of that cell at the clamped Z, minus the altitude.
                        aY = (int)(cell.GetFloorAt(aZ) - mAltitude);
                    }
                    GameCharacter.InitializationParameters initParams = new GameCharacter.InitializationParameters(mObjectType.CharacterType, aX, aY, aZ, mFacingRight ? FacingDirection.RIGHT : FacingDirection.LEFT, mInitialState, null, mTeam, mCharacterAlias, null, null);
                    var manager = StagePlayer.Inst.Manager;
                    var id = manager.AddGameCharacter(initParams);
                    GameCharacter c = manager.GetGameCharacterById(id) as GameCharacter;
                    // Initialisation is keyed by the object type key, not by the character type,
                    // so entries that share a character type can still differ.
                    Code.Utils.InitializeEnemyValues(c, mObjectTypeAccess);
                    // A null actor name spawns the object without registering it, so no later step
                    // can address it by name.
                    if (mActorName != null)
                    {
                        cs.SetActor(mActorName, c);
                    }
                }
            }

            /// <summary>
            /// Makes one actor hold another: it marks the holder, binds the victim under the
            /// "Enemy" binding, and forces the grab state.
            /// </summary>
            public class ActorGrabActor : IAction<Cutscene>
            {
                String mActor;
                String mVictim;
                String mState;

                public ActorGrabActor(String aActor, String aVictim, String aState)
                {
                    mActor = aActor;
                    mVictim = aVictim;
                    mState = aState;
                }

                /// <summary>
                /// If either name is unassigned, the step does nothing and the cutscene moves on.
                /// </summary>
                public void Apply(Cutscene c)
                {
                    var actor = c.GetActor(mActor);
                    if (actor == null)
                        return;
                    var victim = c.GetActor(mVictim);
                    if(victim == null)
                        return;
                    // The flag is set before the binding and the state change, so the state
                    // entered next can already see it.
                    actor.SetFlag("_acting_grab", true);
                    // The binding key "Enemy" is the same one that
                    // Helper.WaitUntilActorHasNotBindingEnemy waits on.
                    actor.BindCharacter((int)victim.Id, "Enemy");
                    // ForceRequestState is used here where other steps call RequestState.
                    actor.ForceRequestState(mState);
                }
            }

            /// <summary>
            /// Defines an actor using a player character. The "index" relates to the player's id. 0=player 1, 1=player 2...
            /// </summary>
            public class AssignActorPlayer : IAction<Cutscene>
            {
                /// <summary>
                /// mIndex is the raw player index passed to GetPlayerByIndex, with no check for
                /// absent players.
                /// </summary>
                String mActorName;
                int mIndex;

                public AssignActorPlayer(String aActorName, int aPlayerIndex)
                {
                    mActorName = aActorName;
                    mIndex = aPlayerIndex;
                }

                public void Apply(Cutscene cs)
                {
                    // The character is looked up when the step runs, so it is whoever holds that
                    // index at that moment.
                    var ch = StagePlayer.Inst.GetPlayerByIndex(mIndex);
                    cs.SetActor(mActorName, ch);
                }
            }

            /// <summary>
            /// Instead of defining a new actor, mark a old one to be the main actor.
            /// If this wasn't a cutscene, we were saying which char is the "activeChar".
            /// </summary>
            public class AssignMainActorToFirstPlayer : IAction<Cutscene>
            {
                /// <summary>
                /// Makes the first active player's character the main actor, which
                /// DoSomethingWithMainActor and the main-actor conditions then use.
                /// </summary>
                public void Apply(Cutscene cs)
                {
                    int i = GameSession.Inst.GetFirstActivePlayer();
                    // This replaces any main actor set earlier, for example by CreateBasicEntry.
                    cs.mMainActor = StagePlayer.Inst.GetPlayerByIndex(i);
                }
            }

            /// <summary>
            /// Permit a named actor to execute a sequence of actions.
            /// </summary>
            public class ActorDoSomething : IAction<Cutscene>
            {
                /// <summary>
                /// The actions run in array order against a single actor, all within one step.
                /// </summary>
                String mActorName;
                IAction<GameCharacter>[] mActions;

                public ActorDoSomething(String aActorName, params IAction<GameCharacter>[] aActions)
                {
                    mActorName = aActorName;
                    mActions = aActions;
                }

                /// <summary>
                /// Delegates to Cutscene.ActorDoSomething, which reports through Debug.Fail when
                /// the name is unknown.
                /// </summary>
                public void Apply(Cutscene cs)
                {
                    cs.ActorDoSomething(mActorName, mActions);
                }
            }

            /// <summary>
            /// Permit a named actor to execute a sequence of actions. If the actor is not defined, this sequence of actions is skiped.
            /// </summary>
            public class ActorDoSomethingIfExists : IAction<Cutscene>
            {
                String mActorName;
                IAction<GameCharacter>[] mActions;

                public ActorDoSomethingIfExists(String aActorName, params IAction<GameCharacter>[] aActions)
                {
                    mActorName = aActorName;
                    mActions = aActions;
                }

                public void Apply(Cutscene cs)
                {
                    // Only the presence of the key is tested, so a name registered with a null
                    // character still goes on to ActorDoSomething.
                    if (!cs.mActors.ContainsKey(mActorName))
                    {
                        return;
                    }
                    cs.ActorDoSomething(mActorName, mActions);
                }
            }

            //
            // Game Stage Editor Actions
            //

            public class CreateBasicEntry : IAction<Cutscene>
            {
                /// <summary>
                /// The stage entry this step creates; its X, Y, start velocities and Flip are read
                /// again when the character is created.
                /// </summary>
                readonly StageData.ObjectEntry mEntry;
                /// <summary>
                /// Set true only when the constructor reaches its end; every early return leaves it
                /// false, and Apply then does nothing.
                /// </summary>
                bool mMustCreate;

                /// <summary>
                /// Adds the character using the initParams prepared in the constructor, initialises
                /// its enemy values from the entry type, and for characters and breakables sets the
                /// drop item and start values.
                /// </summary>
                GameCharacter CreateNextEntry(StageData.ObjectEntry entry)
                {
                    var manager = StagePlayer.Inst.Manager;
                    var id = manager.AddGameCharacter(initParams);
                    GameCharacter c = manager.GetGameCharacterById(id) as GameCharacter;
                    Code.Utils.InitializeEnemyValues(c, entry.Type);
                    // Drops and start values apply only to characters and breakable objects; items
                    // and effects are returned as created.
                    if (objType.Group == StageData.ObjectType.GROUP_TYPE.CHARACTER || objType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
                    {
                        // enableDrop was cleared in the constructor when the entry exceeded the
                        // player count but was still created.
                        if (enableDrop)
                        {
                            if (entry.DropItem != "")
                            {
                                var itemType = Scripts.StageEntriesDefinitions.Inst.Get(entry.DropItem);
                                if (itemType != null)
                                {
                                    //
                                    //Don't drop disabled stuff
                                    //
                                    bool dont = false;
                                    // The drop item's "_type" property decides which global switch
                                    // can suppress it, using the same rule the constructor applies
                                    // to item entries.
                                    var itemDesc = Scripts.CharacterDescriptors.Inst.GetDesc(itemType.CharacterType);
                                    String itemAlias = itemDesc.GetDefaultProperty("_type");
                                    // Each switch defaults to true, so drops of a given type are
                                    // removed only when its global is explicitly false.
                                    if (itemAlias == "food" && !Globals.GetGlobalBool("enable_food", true))
                                    {
                                        dont = true;
                                    }
                                    else if (itemAlias == "weapon" && !Globals.GetGlobalBool("enable_weapons", true))
                                    {
                                        dont = true;
                                    }
                                    else if (itemAlias == "power_up" && !Globals.GetGlobalBool("enable_powerups", true))
                                    {
                                        dont = true;
                                    }
                                    if (!dont)
                                    {
                                        // The drop is stored as the item's character type, not as
                                        // the entry key.
                                        c.SetProperty("_drop_item", itemType.CharacterType);
                                    }
                                }
                            }
                        }
                        //Init values
                        c.SetNum("_start_offset_y", mEntry.Y);
                        // Start velocities are stored as numbers on the character; which code
                        // reads them is outside this step.
                        c.SetNum("_start_vel_x", mEntry.InitialVelX);
                        c.SetNum("_start_vel_y", mEntry.InitialVelY);
                        c.SetNum("_start_vel_z", mEntry.InitialVelZ);
                        // Flip negates the direction chosen in the constructor, so a character
                        // entry with X > 0 that faces left ends up facing right.
                        if (mEntry.Flip)
                        {
                            c.SetDirectionByValue(-c.DirectionValue);
                        }
                    }
                    // The caller stores this character as the cutscene's main actor.
                    return c;
                }

                /// <summary>
                /// World position worked out in the constructor and already placed into initParams.
                /// </summary>
                int x;
                int y;
                int z;

                /// <summary>
                /// Group data for the entry; it selects team, alias, facing and drop rules.
                /// </summary>
                StageData.ObjectType objType;
                String team;
                String alias;
                bool enableDrop;

                GameCharacter.Descriptor desc;
                GameCharacter.InitializationParameters initParams;

                /// <summary>
                /// Does all placement and filtering at build time, so Apply only has to create the
                /// character. countAsEnemy is set to true only for character entries that will
                /// actually be created; it is left untouched otherwise.
                /// </summary>
                public CreateBasicEntry(StageData.ObjectEntry aEntry, int aPosX, ref bool countAsEnemy)
                {
                    mEntry = aEntry;
                    var entry = aEntry;
                    // This flag stays false on every early return below, which makes Apply a
                    // no-op.
                    mMustCreate = false;
                    // Entry X is relative to aPosX; Z is clamped inside the cell at the resulting
                    // X, and Y is the floor there.
                    x = aPosX + entry.X;
                    z = GameField.Inst.GetCellAt(x).GetClampZ(entry.Z);
                    y = GameField.Inst.GetFloorAt(0, x, z, false);

                    objType = Scripts.StageEntriesDefinitions.Inst.Get(entry.Type);
                    alias = null;

                    enableDrop = true;

                    // The player count is at least 1, so a session reporting 0 players behaves
                    // like a session with one player.
                    int plyCount = Math.Max(1, GameSession.Inst.GetPlayerAmount());
                    switch (objType.Group)
                    {
                        case StageData.ObjectType.GROUP_TYPE.CHARACTER:
                            // Example: with 1 player and a requirement of 2, the enemy is skipped
                            // unless "always_max_enemies" is set; if it is set, the enemy is
                            // created without a drop.
                            if (plyCount < entry.PlayerRequeriment)
                            {
                                if (!Globals.GetGlobalBool("always_max_enemies", false))
                                {
                                    return;
                                }
                                enableDrop = false;
                            }
                            team = "enemies";
                            alias = "enemy";
                            // Reached only when creation goes ahead, so skipped enemies are not
                            // counted.
                            countAsEnemy = true;
                            break;
                        case StageData.ObjectType.GROUP_TYPE.ITEM:
                            // Items above the player count are never created.
                            if (plyCount < entry.PlayerRequeriment)
                            { //Doesn't even bother creating
                                return;
                            }
                            // The item's "_type" property decides whether a global switch removes
                            // it; food, weapons and power-ups each have their own switch, and all
                            // three default to true.
                            var itemDesc = Scripts.CharacterDescriptors.Inst.GetDesc(objType.CharacterType);
                            String itemAlias = itemDesc.GetDefaultProperty("_type");
                            if (itemAlias == "food" && !Globals.GetGlobalBool("enable_food", true))
                            {
                                return;
                            }
                            else if (itemAlias == "weapon" && !Globals.GetGlobalBool("enable_weapons", true))
                            {
                                return;
                            }
                            else if (itemAlias == "power_up" && !Globals.GetGlobalBool("enable_powerups", true))
                            {
                                return;
                            }
                            team = "items";
                            alias = "item";
                            break;
                        case StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT:
                            // Breakables are always created; exceeding the player count only
                            // removes their drop.
                            if (plyCount < entry.PlayerRequeriment)
                            {
                                enableDrop = false;
                            }
                            team = "neutral";
                            alias = "breakable";
                            break;
                        // Effects above the player count are skipped; the others get an empty team
                        // string and the alias "effect".
                        case StageData.ObjectType.GROUP_TYPE.EFFECT:
                            if (plyCount < entry.PlayerRequeriment)
                            {
                                return;
                            }
                            team = "";
                            alias = "effect";
                            break;
                        // Any other group throws NotSupportedException while the script is being
                        // built.
                        default:
                            throw new NotSupportedException();
                    }

                    // "default" is used unless the entry's start mode names a state in the
                    // descriptor's state dictionary.
                    String initialMode = "default";

                    desc = Scripts.CharacterDescriptors.Inst.GetDesc(objType.CharacterType);
                    if (Scripts.CharacterStateDictionaries.Inst.GetDictionary(desc.StateDictionary).ContainsKey(entry.StartMode))
                    {
                        initialMode = entry.StartMode;
                    }
                    // For breakables, a forced first state overrides even a valid start mode.
                    if (objType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT && objType.ForcedFirstState != null)
                    {
                        initialMode = objType.ForcedFirstState; //Force first state
                    }
                    // Characters placed to the right of aPosX (entry X > 0) face left; everything
                    // else, including characters with X ≤ 0, faces right.
                    initParams = new GameCharacter.InitializationParameters(objType.CharacterType, x, y, z,
                        ((entry.X > 0 && objType.Group == StageData.ObjectType.GROUP_TYPE.CHARACTER) ? FacingDirection.LEFT : FacingDirection.RIGHT), initialMode, null, team, alias, null, null);

                    // Reached only by entries that passed every filter above.
                    mMustCreate = true;
                }

                /// <summary>
                /// Creates the prepared entry and makes it the main actor, so a following
                /// DoSomethingWithMainActor targets it.
                /// </summary>
                public void Apply(Cutscene cs)
                {
                    if (!mMustCreate)
                        return;
                    // The main actor is replaced even if it was already set.
                    cs.mMainActor = CreateNextEntry(mEntry);
                }
            }

            /// <summary>
            /// Triggers the boss death effect when this step runs; the cutscene is not used.
            /// </summary>
            public class MakeBossDeadEffect : IAction<Cutscene>
            {
                public void Apply(Cutscene aObject)
                {
                    Code.MakeBossDeadEffect();
                }
            }

            /// <summary>
            /// Applies one character action to whatever main actor is set when the step runs.
            /// </summary>
            public class DoSomethingWithMainActor : IAction<Cutscene>
            {
                IAction<GameCharacter> mAction;

                public DoSomethingWithMainActor(IAction<GameCharacter> aAction)
                {
                    mAction = aAction;
                }

                public void Apply(Cutscene aObject)
                {
                    // With no main actor, Debug.Fail reports it and the step is skipped, so the
                    // script continues.
                    if (aObject.mMainActor == null)
                    {
                        Debug.Fail("There's no main actor!");
                        return;
                    }

                    // The main actor is read at run time, so it reflects the latest
                    // CreateBasicEntry or AssignMainActorToFirstPlayer step.
                    mAction.Apply(aObject.mMainActor);
                }
            }

            /// <summary>
            /// Choose a player, aplies a custom action to it. This is useful when you want to, let's say, throw some items to all players
            /// </summary>
            public class TryPlayerDoSomething : IAction<Cutscene>
            {
                /// <summary>
                /// Raw player index passed to GetPlayerByIndex.
                /// </summary>
                int mPlayerIndex;
                IAction<GameCharacter> mAction;

                public TryPlayerDoSomething(int aPlayerIndex, IAction<GameCharacter> aAction)
                {
                    mPlayerIndex = aPlayerIndex;
                    mAction = aAction;
                }

                public void Apply(Cutscene aObject)
                {
                    var ch = StagePlayer.Inst.GetPlayerByIndex(mPlayerIndex);
                    // An absent player, or one for whom ConditionHasLife is false, is skipped
                    // without error.
                    if (ch == null || !Code.ConditionHasLife(ch))
                        return;
                    mAction.Apply(ch);
                }
            }

            /// <summary>
            /// Choose a specific player, aplies a custom action to it.
            /// In case that player was disabled, then the action is executed on the next player..
            /// </summary>
            public class TryFirstPlayerDoSomething : IAction<Cutscene>
            {
                /// <summary>
                /// Holds the skip count: how many living players to pass over before acting.
                /// </summary>
                int mActiveIndex;
                IAction<GameCharacter> mAction;
                /// <summary>
                /// When true and there are too few living players, the action goes to the last
                /// living player found.
                /// </summary>
                bool mUseReplacement;

                /// <summary>
                /// Constructs the action object.
                /// </summary>
                /// <param name="aSkipAmount">How many players must be skiped at least, 0 means first player.</param>
                /// <param name="aAction"></param>
                public TryFirstPlayerDoSomething(int aSkipAmount, IAction<GameCharacter> aAction, bool aUseReplacement = false)
                {
                    mActiveIndex = aSkipAmount;
                    mAction = aAction;
                    mUseReplacement = aUseReplacement;
                }

                public void Apply(Cutscene aObject)
                {
                    // Starts at -1 so that the first living player brings it to 0, which matches a
                    // skip count of 0.
                    int playerAlives = -1;
                    GameCharacter replacement = null;
                    // Only player indices 0, 1 and 2 are scanned.
                    for (int i = 0; i < 3; ++i)
                    {
                        var ch = StagePlayer.Inst.GetPlayerByIndex(i);
                        // Absent players and players without life neither count nor become the
                        // replacement.
                        if (ch == null || !Code.ConditionHasLife(ch))
                            continue;
                        replacement = ch;
                        ++playerAlives;
                        // Example: player 0 dead, players 1 and 2 alive, skip count 1. Player 1
                        // brings the counter to 0 and player 2 brings it to 1, so the action
                        // applies to player 2.
                        if (playerAlives == mActiveIndex)
                        {
                            mAction.Apply(ch);
                            return;
                        }
                    }
                    // Example: skip count 2 with only players 0 and 1 alive. The loop ends without
                    // a match, and with replacement enabled, player 1 (the last living one found)
                    // receives the action.
                    if (mUseReplacement && replacement != null)
                    {
                        mAction.Apply(replacement);
                    }
                }
            }

            /// <summary>
            /// Makes the actor faces towards another actor.
            /// </summary>
            public class ActorFaceAnother : IAction<Cutscene>
            {
                String mActor;
                String mAnotherActor;
                bool mFront;

                public ActorFaceAnother(String aActor, String aAnotherActor, bool aFront)
                {
                    mActor = aActor;
                    mAnotherActor = aAnotherActor;
                    mFront = aFront;
                }

                public void Apply(Cutscene cs)
                {
                    GameCharacter ch = cs.GetActor(mActor);
                    GameCharacter anotherCh = cs.GetActor(mAnotherActor);

                    // Example: if ch is to the left of anotherCh and mFront is true, the direction
                    // becomes 1 (facing the other); if mFront is false it becomes -1 (turned
                    // away). When the two X values are equal, the else branch is taken.
                    if (ch.X < anotherCh.X)
                    {
                        ch.SetDirectionByValue(mFront ? 1 : -1);
                    }
                    else
                    {
                        ch.SetDirectionByValue(mFront ? -1 : 1);
                    }
                }
            }

            /// <summary>
            /// Execute a short jump to a giving direction. This is used to move away from the players at all times.
            /// In specific, we're very keen on this one assuming that the enemies don't stop overlapping to the camera limits.
            /// </summary>
            public class ActorMoveAwayOfAnother : IAction<Cutscene>
            {
                String mActor;
                String mAnotherActor;
                int mDistance;

                public ActorMoveAwayOfAnother(String aActor, String aAnotherActor, int aDistance)
                {
                    mActor = aActor;
                    mAnotherActor = aAnotherActor;
                    mDistance = aDistance;
                }

                public void Apply(Cutscene cs)
                {
                    GameCharacter ch = cs.GetActor(mActor);
                    GameCharacter anotherCh = cs.GetActor(mAnotherActor);

                    // A positive distance makes this a proximity check: an actor already farther
                    // away than mDistance is left alone. A distance of 0 or less always goes on to
                    // jump.
                    if (mDistance > 0 && Math.Abs(ch.X - anotherCh.X) > mDistance)
                    {
                        return;
                    }

                    //Updates the enemy direction accordingly to another character
                    if (ch.X < anotherCh.X)
                    {
                        // The actor first turns toward the other; the target point below lies
                        // behind this facing.
                        ch.SetDirectionByValue(1);
                    }
                    else
                    {
                        ch.SetDirectionByValue(-1);
                    }

                    //Calculate if it is a valid jump (no walls on the way)
                    float newX = ch.X - (ch.DirectionValue * mDistance * 0.25f);
                    // SupposeMove reports where the actor would end up moving toward newX, without
                    // moving it. newX lies a quarter of mDistance behind the actor; for mDistance
                    // 32 that is 8 units.
                    PhysicCollisionResult<object> result = GameField.Inst.SupposeMove(ch, ch.Position, new Vector3D(newX, ch.Y, ch.Z));
                    // fit is true when the supposed move stops more than 1 unit away from newX,
                    // which means something is in the way.
                    bool fit = Math.Abs(result.DestX - newX) > 1;

                    //If no, move to another direction.
                    if (fit)
                    {
                        // If the way back is blocked, the facing is flipped before the jump is
                        // requested.
                        ch.SetDirectionByValue(-ch.DirectionValue);
                    }

                    //Executes a jump to the direction requested.
                    ch.RequestState("jump_backwards");

                }
            }

            /// <summary>
            /// Passes the animation name to TrySetAnim on the named actor.
            /// </summary>
            public class ActorTrySetAnim : IAction<Cutscene>
            {
                String mActor;
                String mAnimation;

                public ActorTrySetAnim(String aActor, String aAnimation)
                {
                    mActor = aActor;
                    mAnimation = aAnimation;
                }

                public void Apply(Cutscene cs)
                {
                    GameCharacter actor = cs.GetActor(mActor);
                    actor.TrySetAnim(mAnimation);
                }
            }

            /// <summary>
            /// Starts an actor moving toward another actor's position plus an offset, and marks it
            /// as travelling.
            /// </summary>
            public class ActingMoveToOther : IAction<Cutscene>
            {
                String mActor;
                String mOtherActor;
                int mOffsetX;
                int mOffsetZ;

                public ActingMoveToOther(String aActor, String aOtherActor, int aOffsetX, int aOffsetZ)
                {
                    mActor = aActor;
                    mOtherActor = aOtherActor;
                    mOffsetX = aOffsetX;
                    mOffsetZ = aOffsetZ;
                }

                public void Apply(Cutscene cs)
                {
                    GameCharacter actor = cs.GetActor(mActor);
                    GameCharacter otherActor = cs.GetActor(mOtherActor);
                    if (actor == null || otherActor == null)
                        return;
                    // The target uses the other actor's X and Z plus the offsets, but keeps the
                    // mover's own Y. Positions are read once, so the target does not follow the
                    // other actor if it moves later.
                    actor.SetChasePosition(otherActor.X + mOffsetX, actor.Y, otherActor.Z + mOffsetZ);
                    // While this flag is set, Cutscene.IsActorReadyForActing returns false, so
                    // readiness waits hold until it is cleared.
                    actor.SetFlag("_trying_to_reach_point", true);
                }
            }

            /// <summary>
            /// Plays a sound or voice with the given volume and pitch when the step runs.
            /// </summary>
            public class PlaySound : IAction<Cutscene>
            {
                Sound mSound;
                float mVolume;
                float mPitch;

                public PlaySound(Sound aSound, float aVolume, float aPitch)
                {
                    mSound = aSound;
                    mVolume = aVolume;
                    mPitch = aPitch;
                }

                public void Apply(Cutscene aObject)
                {
                    // Sounds recognised as voices go through the voice channel; all others through
                    // the normal sound path.
                    if (Commands.IsVoice(mSound))
                    {
                        Commands.PlayVoice(mSound, mVolume, mPitch, null);
                    }
                    else
                    {
                        Commands.PlaySound(mSound, mVolume, mPitch, null);
                    }
                }
            }

            /// <summary>
            /// Runs one cutscene step only if a condition holds at that moment; it does not wait
            /// for the condition.
            /// </summary>
            public class Conditional : IAction<Cutscene>
            {
                ICondition<Cutscene> mCondition;
                IAction<Cutscene> mAction;

                public Conditional(ICondition<Cutscene> aCondition, IAction<Cutscene> aAction)
                {
                    mCondition = aCondition;
                    mAction = aAction;
                }

                public void Apply(Cutscene aObject)
                {
                    // A false condition skips the wrapped action for good; this step is not
                    // retried.
                    if (mCondition.IsTrue(aObject))
                    {
                        mAction.Apply(aObject);
                    }
                }
            }
        }
    }
}
