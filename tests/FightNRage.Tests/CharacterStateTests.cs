/*
 * Plays a small stage with the player character Gal and checks, update by update, the states that
 * input, hits, AI and items drive characters into. Stage wraps GameHost.PlayedStage. It adds
 * characters at offsets from Gal, feeds player 0's virtual controller and advances the game with
 * Step, while StepUntil waits a bounded number of updates for a condition. Requests use dictionary
 * keys such as "fall", while assertions compare the resolved state names such as HUMAN_FALL. The
 * class joins the GameHost collection, since the game and save data it touches are shared.
 */
using System;
using System.Linq;
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Input;
using Xunit;

namespace FightNRage.Tests
{
    [Collection(GameHost.COLLECTION)]
    public class CharacterStateTests
    {
        #region A stage with gal, played as GameplayContainer plays it

        class Stage : GameHost.PlayedStage
        {
            /// <summary>
            /// Before any test input, IgnoreDir is called on the dpad and IgnoreDown on each of the
            /// three buttons, then two updates run.
            /// </summary>
            public Stage() : base("character_state_tests", GameHost.EmptyStage(1600), 0, 5)
            {
                Pad.IgnoreDir("dpad");
                foreach (string lButton in new[] { "atk", "jmp", "spc" })
                {
                    Pad.IgnoreDown(lButton);
                }
                Step(2);
            }

            public VirtualController Pad
            {
                // Player.GetController(0) is looked up again on each access.
                get { return Player.GetController(0); }
            }

            public GameCharacter Add(string aType, string aState, int aOffsetX, string aTeam, string aAlias)
            {
                // Places the new character at Gal's current integer position shifted by aOffsetX
                // along x, facing her. An offset of 20 puts it on her right facing LEFT; 0 or a
                // negative offset faces RIGHT.
                GameCharacter lGal = Gal;
                uint lId = Manager.AddGameCharacter(new GameCharacter.InitializationParameters(aType, lGal.IntX + aOffsetX, lGal.IntY, lGal.IntZ,
                    aOffsetX > 0 ? FacingDirection.LEFT : FacingDirection.RIGHT, aState, null, aTeam, aAlias, null, null));
                // AddGameCharacter returns only an id, so the character is fetched back by that
                // id.
                return (GameCharacter)Manager.GetGameCharacterById(lId);
            }

            /// <summary>An enemy that doesn't think unless asked to.</summary>
            public GameCharacter AddEnemy(string aType, int aOffsetX, bool aThinking = false)
            {
                GameCharacter lEnemy = Add(aType, "stand", aOffsetX, Code.TEAM_ENEMIES, "enemy");
                // The flag is the inverse of aThinking, so by default the AI is disabled.
                lEnemy.SetFlag(Code.FLAG_DISABLED_AI, !aThinking);
                return lEnemy;
            }

            /// <summary>Holds the pad in a direction (pressed on the next update, held after it).</summary>
            public void HoldDir(int aX, int aY)
            {
                Pad.SetDir("dpad", aX, aY);
                Step();
                Pad.SetDir("dpad", aX, aY);
            }

            /// <summary>Walks Gal into a rat placed aOffsetX away until she grabs it; the rat.</summary>
            public GameCharacter GrabRat(int aOffsetX)
            {
                GameCharacter lRat = AddEnemy("rat", aOffsetX);
                // Math.Sign walks toward the rat: an offset of 30 holds right (1), and -30 holds
                // left (-1). The direction is still held when GrabRat returns.
                HoldDir(Math.Sign(aOffsetX), 0);
                // Fails the test if Gal does not reach GAL_GRAB within 120 updates.
                Assert.True(StepUntil(() => StateOf(Gal) == "GAL_GRAB", 120));
                return lRat;
            }

            public void Press(string aButton)
            {
                // Sets the button pressed, runs one update, then calls IgnoreDown on it, the same
                // call the constructor uses on each button.
                Pad.SetPressed(aButton, true);
                Step();
                Pad.IgnoreDown(aButton);
            }

            /// <summary>Steps until the condition holds (at most aMaxUpdates); whether it held.</summary>
            public bool StepUntil(Func<bool> aCondition, int aMaxUpdates = 600)
            {
                // The condition is checked before each step and once more after the last step.
                // With aMaxUpdates 3, it runs at most 3 updates and checks 4 times. A condition
                // already true returns without stepping.
                for (int i = 0; i < aMaxUpdates; i++)
                {
                    if (aCondition())
                    {
                        return true;
                    }
                    Step();
                }
                return aCondition();
            }
        }

        static string StateOf(GameCharacter aCharacter)
        {
            return aCharacter.CurrentState.Name;
        }

        #endregion

        #region Definitions

        [Fact]
        public void EveryDescriptorsDictionaryNamesDefinedStatesAndItsControlKeys()
        {
            foreach (var lPair in CharacterDescriptors.Inst.GetAll())
            {
                GameCharacter.Descriptor lDesc = lPair.Value;
                var lDictionary = CharacterStateDictionaries.Inst.GetDictionary(lDesc.StateDictionary);
                foreach (var lEntry in lDictionary)
                {
                    // Every state name a dictionary maps to must resolve to a defined state; the
                    // message shows the descriptor, the key and the state.
                    Assert.True(CharacterStateDefinitions.Inst.GetDefinedState(lEntry.Value) != null, lDesc.Name + ": " + lEntry.Key + " -> " + lEntry.Value);
                }
                // Every dictionary needs a "default" key. Each of the descriptor's persistent,
                // human-control and CPU-control keys must be null or present in the dictionary.
                Assert.True(lDictionary.ContainsKey("default"), lDesc.Name);
                foreach (string lKey in new[] { lDesc.PersistentState, lDesc.HumanControlState, lDesc.CpuControlState })
                {
                    Assert.True(lKey == null || lDictionary.ContainsKey(lKey), lDesc.Name + ": " + lKey);
                }
            }
            // An unknown name yields null, which is what lets the loop above catch a bad entry.
            Assert.Null(CharacterStateDefinitions.Inst.GetDefinedState("NO_SUCH_STATE"));
            Assert.True(CharacterStateDefinitions.COND_HAS_LIFE != null && CharacterStateDefinitions.ACT_CREATE_CORPSE_AND_DIE != null);
        }

        [Fact]
        public void EveryDescriptorStartsAndRunsInItsDefaultState()
        {
            Stage lStage = new Stage();
            foreach (var lPair in CharacterDescriptors.Inst.GetAll())
            {
                // Each descriptor is spawned 80 to Gal's right with its AI off and run for 20
                // updates. It must have died or still have a current state, and it is killed
                // before the next one is added.
                GameCharacter lCharacter = lStage.Add(lPair.Key, "default", 80, Code.TEAM_NEUTRAL, "neutral");
                lCharacter.SetFlag(Code.FLAG_DISABLED_AI, true);
                lStage.Step(20);
                Assert.True(lCharacter.IsDead || lCharacter.CurrentState != null, lPair.Key);
                lCharacter.Kill();
            }
        }

        #endregion

        #region Human player

        [Fact]
        public void PressingAttackGoesIntoTheAttackAndBackToStand()
        {
            Stage lStage = new Stage();
            // A fresh stage leaves Gal standing under player control.
            Assert.Equal("HUMAN_STAND", StateOf(lStage.Gal));

            lStage.Press("atk");
            // The attack state begins within the single update that Press runs.
            Assert.Equal("GAL_ATTACK", StateOf(lStage.Gal));
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "HUMAN_STAND", 120));
        }

        [Fact]
        public void HoldingTheDpadWalksAndLettingGoStands()
        {
            Stage lStage = new Stage();
            float lX = lStage.Gal.X;
            lStage.HoldDir(1, 0);
            // After 20 held updates, Gal is walking and has moved right of where she started.
            lStage.Step(20);
            Assert.Equal("HUMAN_WALK", StateOf(lStage.Gal));
            Assert.True(lStage.Gal.X > lX);

            // Once the dpad is released, one more update brings her back to standing.
            lStage.HoldDir(0, 0);
            lStage.Step();
            Assert.Equal("HUMAN_STAND", StateOf(lStage.Gal));
        }

        [Fact]
        public void AJumpLeavesTheFloorAndLands()
        {
            Stage lStage = new Stage();
            float lFloor = lStage.Gal.Y;

            lStage.Press("jmp");
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "HUMAN_JUMP_UP", 20));
            // Y falls as she rises, so rising more than 16 above the floor means Y < lFloor - 16.
            Assert.True(lStage.StepUntil(() => lStage.Gal.Y < lFloor - 16, 30));
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "HUMAN_LAND", 120));
            // She lands back on exactly the starting Y.
            Assert.Equal(lFloor, lStage.Gal.Y);
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "HUMAN_STAND", 30));
        }

        [Fact]
        public void AStateAskedForAsAFallLandsIsTheOneThatStarts()
        {
            Stage lStage = new Stage();
            GameCharacter lRat = lStage.AddEnemy("rat", 60);
            // ForceRequestState takes a dictionary key, and the rat's "fall" resolves to
            // HUMAN_FALL. RequestStateLiteral below takes the state's own name instead.
            lRat.ForceRequestState("fall");
            lStage.Step();
            Assert.Equal("HUMAN_FALL", StateOf(lRat));

            // it lands in the update that starts the cutscene's order
            lRat.RequestStateLiteral("NPC_ACTING");
            lStage.Step();
            Assert.Equal("NPC_ACTING", StateOf(lRat));
        }

        #endregion

        #region Hits

        [Fact]
        public void AHitPutsTheVictimIntoDamageAndTheComboGoesOn()
        {
            Stage lStage = new Stage();
            // An offset of 20 puts the rat within reach of Gal's first attack.
            GameCharacter lRat = lStage.AddEnemy("rat", 20);
            float lLife = lRat.GetNum(Code.NUM_LIFE);

            lStage.Press("atk");
            // Either damage state counts as the hit landing.
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_stand") || lRat.IsStateEqualsSafe("damage_air"), 30));
            Assert.True(lRat.GetNum(Code.NUM_LIFE) < lLife);

            // After two idle updates, a second press moves the combo on to GAL_ATTACK_2.
            lStage.Step(2);
            lStage.Press("atk");
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "GAL_ATTACK_2", 30));
        }

        [Fact]
        public void NoLifeLeftKnocksDownAndKillsTheVictim()
        {
            Stage lStage = new Stage();
            GameCharacter lRat = lStage.AddEnemy("rat", 20);
            // With 1 life the first hit is lethal. The rat is launched, lands with floor physics,
            // dies and is removed, so looking up its id gives null.
            lRat.SetNum(Code.NUM_LIFE, 1f);

            lStage.Press("atk");
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_air"), 30));
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_air_land"), 240));
            Assert.Equal(Code.PHYSIC_FLOOR, lRat.GetProperty(Code.PROPERTY_PHYSIC));
            Assert.True(lStage.StepUntil(() => lRat.IsDead, 240));
            Assert.Null(lStage.Manager.GetGameCharacterById(lRat.Id));
        }

        [Fact]
        public void TheLeadersLifeBarShowsTheTextOfHisNameKey()
        {
            Stage lStage = new Stage();
            GameCharacter lLeader = lStage.AddEnemy("leader", 60);

            // After the leader is set up from LEADER_NORMAL, his energy bar's Name must read
            // "LEADER".
            Code.Utils.InitializeEnemyValues(lLeader, "LEADER_NORMAL");
            Assert.Equal("LEADER", Code.GetEnemyEnergyBarData(lLeader, 0, 0, null).Name);
        }

        [Fact]
        public void AnEnemyThePlayerDefeatsCountsTowardItsCharacterInTheShop()
        {
            Stage lStage = new Stage();
            GameCharacter lRat = lStage.AddEnemy("rat", 20);
            lRat.SetNum(Code.NUM_LIFE, 1f);
            // SaveData.Inst persists across tests, so the counts are read first and checked as
            // increments.
            int lCount = SaveData.Inst.GetCharacterDefeatCount(Constants.CHARACTER_TYPE.RAT);
            uint lDefeated = SaveData.Inst.DefeatedCount;

            lStage.Press("atk");
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_air"), 30));
            // The count has already risen by the time the rat is in damage_air.
            Assert.Equal(lCount + 1, SaveData.Inst.GetCharacterDefeatCount(Constants.CHARACTER_TYPE.RAT));
            Assert.Equal(lDefeated + 1, SaveData.Inst.DefeatedCount);

            // the title's demo, whose players are all the CPU, counts none
            Commands.SetAllCpuPlayers();
            // With every player set to CPU, a 1000-damage blow from Gal on a second rat leaves the
            // rat count where it was.
            CharacterMethods.ProcessDamage(lStage.Gal, lStage.AddEnemy("rat", 40), 1000f, true);
            Assert.Equal(lCount + 1, SaveData.Inst.GetCharacterDefeatCount(Constants.CHARACTER_TYPE.RAT));
        }

        [Fact]
        public void WalkingIntoAnEnemyGrabsItAndAttackThrowsIt()
        {
            Stage lStage = new Stage();
            // The rat starts 30 to Gal's right, and GrabRat fails the test unless she reaches
            // GAL_GRAB.
            GameCharacter lRat = lStage.GrabRat(30);
            Assert.True(lStage.Gal.HasBindingCharacter("Enemy"));

            lStage.Step(2);
            lStage.Press("atk");
            // The throw starts in the same update as the press.
            Assert.Equal("GAL_GRAB_THROW", StateOf(lStage.Gal));
            lStage.HoldDir(0, 0);
            // The rat is let go within 120 updates and must then land or rise within 240. Gal then
            // returns to standing.
            Assert.True(lStage.StepUntil(() => !lStage.Gal.HasBindingCharacter("Enemy"), 120));
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_air_land") || lRat.IsStateEqualsSafe("rise"), 240));
            Assert.True(lStage.StepUntil(() => StateOf(lStage.Gal) == "HUMAN_STAND", 240));
            // thrown forward, it lands in front of her
            Assert.True(lRat.X > lStage.Gal.X);
        }

        [Fact]
        public void AnEnemyLetGoWhenTheHolderLeavesHerGrabFacesHer()
        {
            Stage lStage = new Stage();
            // Here the rat starts 30 to her left, so Gal walks left to grab it.
            GameCharacter lRat = lStage.GrabRat(-30);
            lStage.HoldDir(0, 0);

            // Forcing Gal back to "stand" breaks the grab. Within two updates the binding is gone,
            // and the rat, which is on her left, faces right toward her (DirectionValue 1).
            lStage.Gal.ForceRequestState("stand");
            lStage.Step(2);
            Assert.False(lStage.Gal.HasBindingCharacter("Enemy"));
            Assert.Equal(1, lRat.DirectionValue);
        }

        [Fact]
        public void HoldingBackAsSheThrowsTurnsHerAndTheEnemyLandsBehindWhereSheFaced()
        {
            Stage lStage = new Stage();
            GameCharacter lRat = lStage.GrabRat(30);
            // Gal's x at the moment of the grab is the reference for where the rat ends up.
            float lGrabX = lStage.Gal.X;

            lStage.Step(2);
            // With the rat on her right, holding -1 means holding back as the throw starts.
            lStage.HoldDir(-1, 0);
            lStage.Press("atk");
            Assert.Equal("GAL_GRAB_THROW", StateOf(lStage.Gal));
            Assert.True(lStage.StepUntil(() => !lStage.Gal.HasBindingCharacter("Enemy"), 120));
            // She ends facing left, and the rat lands left of where she grabbed it, behind the way
            // she first faced.
            Assert.Equal(-1, lStage.Gal.DirectionValue);
            Assert.True(lStage.StepUntil(() => lRat.IsStateEqualsSafe("damage_air_land") || lRat.IsStateEqualsSafe("rise"), 240));
            Assert.True(lRat.X < lGrabX);
        }

        #endregion

        #region CPU

        [Fact]
        public void ACpuEnemyPicksADecisionAndMoves()
        {
            Stage lStage = new Stage();
            // This rat has its AI left on and starts 120 to Gal's right.
            GameCharacter lRat = lStage.AddEnemy("rat", 120, true);
            Vector3D lStart = lRat.Position;

            // P_LAST_AI_DECISION is read with "---" as the fallback, so any other value means the
            // AI has recorded a decision. A change in X or Z then counts as moving.
            Assert.True(lStage.StepUntil(() => lRat.GetProperty(Code.P_LAST_AI_DECISION, "---") != "---", 600));
            Assert.True(lStage.StepUntil(() => lRat.Position.X != lStart.X || lRat.Position.Z != lStart.Z, 600));
        }

        #endregion

        #region Items

        [Fact]
        public void FoodIsPickedUpAndHeals()
        {
            Stage lStage = new Stage();
            GameCharacter lGal = lStage.Gal;
            // Life is lowered to 10 so that healing shows as a rise above it.
            lGal.SetNum(Code.NUM_LIFE, 10f);
            GameCharacter lFood = lStage.Add("food_big", "default", 4, Code.TEAM_ITEMS, "item");
            // Ten updates bring the food into ITEM_NORMAL before the pickup.
            lStage.Step(10);
            Assert.Equal("ITEM_NORMAL", StateOf(lFood));

            lStage.Press("atk");
            // One press starts HUMAN_TAKING; by the end of that same update the food is dead and
            // Gal's life has risen.
            Assert.Equal("HUMAN_TAKING", StateOf(lGal));
            Assert.True(lFood.IsDead);
            Assert.True(lGal.GetNum(Code.NUM_LIFE) > 10f);
        }

        [Fact]
        public void AWeaponIsTakenAttackedWithAndThrown()
        {
            Stage lStage = new Stage();
            GameCharacter lGal = lStage.Gal;
            GameCharacter lSword = lStage.Add("sword", "default", 4, Code.TEAM_ITEMS, "item");
            lStage.Step(10);

            lStage.Press("atk");
            // Taking the sword binds it to Gal as "Weapon"; while she holds it, the next attack
            // press gives the weapon attack.
            Assert.True(lGal.HasBindingCharacter("Weapon"));
            Assert.True(lStage.StepUntil(() => StateOf(lGal) == "HUMAN_STAND", 60));

            lStage.Press("atk");
            Assert.Equal("GAL_WEAPON_ATTACK", StateOf(lGal));
            Assert.True(lStage.StepUntil(() => StateOf(lGal) == "HUMAN_STAND", 120));

            // Attack and jump pressed together in one update throw the weapon. The binding drops
            // within 60 updates, and the sword is then in WEAPON_THROWN.
            lStage.Pad.SetPressed("atk", true);
            lStage.Pad.SetPressed("jmp", true);
            lStage.Step();
            Assert.Equal("HUMAN_WEAPON_THROW", StateOf(lGal));
            Assert.True(lStage.StepUntil(() => !lGal.HasBindingCharacter("Weapon"), 60));
            Assert.Equal("WEAPON_THROWN", StateOf(lSword));
            // The sword must then be destroyed or end up in WEAPON_RELEASED within 240 updates.
            Assert.True(lStage.StepUntil(() => lSword.IsDead || StateOf(lSword) == "WEAPON_RELEASED", 240));
        }

        [Fact]
        public void AHitBreaksABreakable()
        {
            Stage lStage = new Stage();
            // A neutral drum 20 ahead stands as BREAKABLE_NORMAL after 5 updates. A hit breaks it
            // within 30 updates, and it dies within 240.
            GameCharacter lDrum = lStage.Add("drum", "default", 20, Code.TEAM_NEUTRAL, "breakable");
            lStage.Step(5);
            Assert.Equal("BREAKABLE_NORMAL", StateOf(lDrum));

            lStage.Press("atk");
            Assert.True(lStage.StepUntil(() => StateOf(lDrum) == "BREAKABLE_BROKEN", 30));
            Assert.True(lStage.StepUntil(() => lDrum.IsDead, 240));
        }

        #endregion
    }
}
