using System;
using System.Linq;
using IxnoNix.Framework.Utils.Gameplay;
using DorteRia;

namespace BeatEmUpGame.Data
{
    partial class Cutscene
    {
        /// <summary>
        /// Set of test conditions to be used into the cutscene states.
        /// </summary>
        public class Conditions
        {
            /// <summary>
            /// Define a state wait (when a specific actor gets to a specific state)
            /// </summary>
            public class ActorWait : ICondition<Cutscene>
            {
                String mActorName;
                ICondition<GameCharacter> mCondition;

                public ActorWait(String aActorName, ICondition<GameCharacter> aCondition)
                {
                    mActorName = aActorName;
                    mCondition = aCondition;
                }

                public bool IsTrue(Cutscene cs)
                {
                    return cs.IsActorConditionTrue(mActorName, mCondition);
                }
            }

            public class TryAssignActor : ICondition<Cutscene>
            {
                readonly String mActorName;
                readonly String mCharacterType;
                readonly bool mIgnoreDead;
                readonly int mOccurrenceIndex;
                readonly String mTeam;

                public TryAssignActor(String aActorName, String aCharacterType, String aTeam, int aOccurrenceIndex = 0, bool aIgnoreDead = true)
                {
                    mActorName = aActorName;
                    mCharacterType = aCharacterType;
                    mIgnoreDead = aIgnoreDead;
                    mOccurrenceIndex = aOccurrenceIndex;
                    mTeam = aTeam;
                }

                public bool IsTrue(Cutscene cs)
                {
                    // This returns false until a matching character exists, so the state keeps
                    // waiting. Each time it returns true it binds the actor name again.
                    var ch = StagePlayer.Inst.TryGetCharacter(mCharacterType, mTeam, mIgnoreDead, mOccurrenceIndex);
                    if (ch == null)
                        return false;
                    cs.SetActor(mActorName, ch);
                    return true;
                }
            }

            /// <summary>
            /// Define a anonymous character an a variable, the order of the players is irrelevant ( for them all fool enough to be overlooked)
            /// </summary>
            public class TryAssignNextPlayerActor : ICondition<Cutscene>
            {
                readonly String mActorName;

                public TryAssignNextPlayerActor(String aActorName)
                {
                    mActorName = aActorName;
                }

                public bool IsTrue(Cutscene cs)
                {
                    // Only player slots 0 to 2 are scanned, and empty slots are skipped. The first
                    // player not yet bound to any actor name is taken. If every present player is
                    // already an actor, this returns false.
                    for (int i = 0; i < 3; ++i)
                    {
                        var ch = StagePlayer.Inst.GetPlayerByIndex(i);
                        if (ch == null) continue;
                        if (!cs.mActors.ContainsValue(ch))
                        {
                            cs.SetActor(mActorName, ch);
                            return true;
                        }
                    }
                    return false;
                }
            }

            public class MainActorIsDeadOrNull : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene cs)
                {
                    return cs.mMainActor == null || cs.mMainActor.IsDead || !Code.ConditionHasLife(cs.mMainActor);
                }
            }

            public class MainActorIsDeadLiedownOrNull : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene cs)
                {
                    // The && binds tighter than ||, so a living main actor passes only when it has
                    // the "_almost_dead" flag and is also in "damage_air_land".
                    return cs.mMainActor == null || cs.mMainActor.IsDead || cs.mMainActor.IsFlagEnabled("_almost_dead") && cs.mMainActor.IsStateEqualsSafe("damage_air_land");
                }
            }

            /// <summary>
            /// Checks if the actor is still available in the manager (ie not removed or not died ).
            /// </summary>
            public class ActorExists : ICondition<Cutscene>
            {
                String mActorName;

                public ActorExists(String aActorName)
                {
                    mActorName = aActorName;
                }

                public bool IsTrue(Cutscene cs)
                {
                    GameCharacter actor = cs.GetActor(mActorName);
                    // The actor's Id is looked up in the manager, so an actor that is still bound
                    // but has been removed from the stage counts as missing.
                    return actor != null && StagePlayer.Inst.Manager.GetGameCharacterById(actor.Id) != null;
                }
            }

            /// <summary>
            /// The state condition valids only when there were exactly a number of enemies.
            /// </summary>
            public class EnemyCount : ICondition<Cutscene>
            {
                int mCount;

                public EnemyCount(int aCount)
                {
                    mCount = aCount;
                }

                public bool IsTrue(Cutscene aObject)
                {
                    // The count must match exactly. EnemyCount(0) holds only when no live enemy is
                    // left.
                    return StagePlayer.Inst.GetLiveEnemyCount() == mCount;
                }
            }

            public class IsBossFightDone : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene aObject)
                {
                    // An enemy is finished when it is dead, or when it has "_almost_dead" and is
                    // in "damage_air_land". Any other enemy blocks the fight from ending. Entries
                    // that are not GameCharacter are ignored. An empty team counts as done.
                    foreach (var i in StagePlayer.Inst.Manager.GetGameCharactersByTeam("enemies"))
                    {
                        GameCharacter e = i as GameCharacter;
                        if (e != null)
                        {
                            if(!e.IsDead)
                            if (!e.IsFlagEnabled("_almost_dead") || (!e.IsStateEqualsSafe("damage_air_land")))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// The state condition is applied only when all players are out of combat state.
            /// </summary>
            public class AllPlayersReady : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene aObject)
                {
                    bool someExist = false;
                    for (int i = 0; i < 3; i++)
                    {
                        GameCharacter ch = StagePlayer.Inst.GetPlayerByIndex(i);
                        if (ch != null)
                        {
                            if (!IsActorReadyForActing(ch))
                                return false;
                            someExist = true;
                        }
                    }
                    // This is false when no player slot holds a character, so an empty party never
                    // counts as ready.
                    return someExist;
                }
            }

            /// <summary>
            /// The state condition is applied only when all actors (defined in cutscene) are out of combat state.
            /// </summary>
            public class AllActorsReady : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene aObject)
                {
                    // Null and dead actors are skipped. With no actors bound at all, the condition
                    // holds.
                    foreach (var kvp in aObject.mActors)
                    {
                        var ent = kvp.Value;
                        if (ent != null && !ent.IsDead && !IsActorReadyForActing(ent))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// The condition waits until the specified actor is ready for acting.
            /// </summary>
            public class ActorReady : ICondition<Cutscene>
            {
                String mActor;

                public ActorReady(String aActor)
                {
                    mActor = aActor;
                }

                public bool IsTrue(Cutscene cs)
                {
                    GameCharacter ch = cs.GetActor(mActor);
                    return IsActorReadyForActing(ch);
                }
            }

            /// <summary>
            /// Waits until all message boxes are consumed by the engine (normally before actions that are affected by pressed buttons).
            /// </summary>
            public class WaitForTextDissappear : ICondition<Cutscene>
            {
                public bool IsTrue(Cutscene aObject)
                {
                    return StagePlayer.Inst.IsTextReady();
                }
            }
        }
    }
}
