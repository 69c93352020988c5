/*
 * Sends one hit through the game's own human passive reaction once GameHost has loaded the game. A
 * brawler, a fighter copy given CharacterMethods.HumanPassiveReaction, stands within reach of the
 * test attacker, and the attacker's Hit requests are swapped for a HitDef of 20 damage. The victim
 * is expected to lose life, start the DAMAGE state and remember the attacker as its last real
 * aggressor.
 */
using BeatEmUpGame;
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using DorteRia;
using Xunit;

namespace FightNRage.Tests
{
    // The part of GameCharacterTests that goes through the game's own reactions (CharacterMethods, HitDef, Globals,
    // StagePlayer, CharacterStateDefinitions): it comes into the test build with the game side.
    [Collection(GameHost.COLLECTION)]
    public partial class GameCharacterTests
    {
        [Fact]
        public void HitDefThroughTheHumanPassiveReactionTakesTheVictimsLife()
        {
            GameHost.LoadGame();
            Assert.NotNull(CharacterStateDefinitions.Inst);
            var lStage = new StagePlayer();

            var lWorld = new World();
            var lBrawler = GameCharacter.Descriptor.GetCopy(lWorld.Descriptors["fighter"]);
            lBrawler.Name = "brawler";
            lBrawler.SetPassiveReactions(CharacterMethods.HumanPassiveReaction);
            lWorld.Descriptors["brawler"] = GameCharacter.Descriptor.GetLockedCopy(lBrawler);

            var lAttacker = lWorld.Add(0, "attack");
            var lVictim = (GameCharacter)lWorld.Manager.GetGameCharacterById(lWorld.Manager.AddGameCharacter(
                new GameCharacter.InitializationParameters("brawler", 14, 0, 0, FacingDirection.LEFT, "stand", null, "enemies", "enemy")));

            HitDef lHit = HitDef.DEFAULT;
            lHit.Damage = 20;
            lHit.DamageAsEnemy = 20;
            lHit.CustomEffectType = "";
            for (int i = 0; i < 30; i++)
            {
                lWorld.Run(1);
                // The ATTACK script issues a plain Hit on its HitRefresh frame; replacing it right
                // after that update makes the HitDef the request the victim's reaction receives.
                if (lAttacker.InteractionRequest is Hit)
                {
                    lAttacker.ChangeInteractionRequest(lHit);
                }
            }

            Assert.True(lVictim.GetNum("_life") < 100f);
            Assert.Contains(lVictim.Id + ":damaged", lWorld.States.Log);
            Assert.Equal(lAttacker.Id, lVictim.GetMemorizedId("_id_last_real_aggressor"));
        }
    }
}
