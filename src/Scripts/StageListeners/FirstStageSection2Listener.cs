/*
 * Sets up and scripts one stage section. Initialize sets the camera height bounds, echo sounds,
 * water reflection and the background, registers CustomEffect as the extra ground-effect provider,
 * then starts the entrance cutscene. Custom spot ids 0 to 2 and event indices 0 and 1 get names
 * here. PerformEvent sends event 0 to the exit cutscene and event 1 to the door-break effect. Each
 * cutscene is a sequence of Helper steps closed by End or EndStage.
 */
using System;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class FirstStageSection2Listener : StagePlayer.Listener
    {
        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;

            Commands.SetEchoSounds();

            GameField.Inst.UseEffectReflection = true;
            GameField.Inst.WaterAlpha = 0.75f;
            // Background group 1 starts opaque with a white tint. DoDoorBreakEffect later sets its
            // alpha to 0.
            GameField.Inst.Background.GroupControls[1].Tint = IxnoNix.Core.Palette.WHITE;
            GameField.Inst.Background.GroupControls[1].Alpha = 1;
            GameField.Inst.ExtraEffectProvider = CustomEffect;

            DoEntrance();
        }

        /// <summary>
        /// Matches the first spot with id 2 (WATER_POOL) lying strictly within 32 units on both X
        /// and Z; Y is ignored. With a spot at X=100, Z=50, an effect at x=131, z=20 matches, but
        /// x=132 does not. If no spot matches, it returns false; otherwise it returns the
        /// water-surface call's result.
        /// </summary>
        private bool CustomEffect(GameField.GROUND_EFFECT_TYPE effectType, DorteRia.GameCharacter who, int x, int y, int z, int direction)
        {
            foreach (StageData.CustomSpot spot in StagePlayer.Inst.Data.CustomSpots)
            {
                if (spot.Id == 2 &&
                    Math.Abs(spot.X - x) < 32 &&                    
                    Math.Abs(spot.Z - z) < 32)
                {
                    return Commands.MakeFloorEffectOnWaterSurface(effectType, who, x, y, z, direction);
                }
            }
            return false;
        }

        /// <summary>
        /// Nothing runs per frame; this section acts only through Initialize and the events.
        /// </summary>
        public override void Update(float aDelta)
        {
        }

        /// <summary>
        /// Ids outside 0 to 2 fall back to the base naming.
        /// </summary>
        public override string GetCustomSpotName(int aId)
        {
            if (aId == 0)
                return "EXIT";
            if (aId == 1)
                return "COVER";
            if (aId == 2)
                return "WATER_POOL";

            return base.GetCustomSpotName(aId);
        }

        /// <summary>
        /// These indices must stay in step with the switch in PerformEvent: 0 is the exit and 1 is
        /// the door break.
        /// </summary>
        public override string GetEventName(int aIndex)
        {
            switch (aIndex)
            {
                case 0: return "LEAVE STAGE";
                case 1: return "DOOR BREAK";
            }
    
            return base.GetEventName(aIndex);
        }

        /// <summary>
        /// Any other index does nothing.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {
            switch (aIndex)
            {                                       
                case 0:
                    DoExit();
                    break;
                case 1:
                    DoDoorBreakEffect();
                    break;
            }
        }

        private void DoEntrance()
        {
            Helper helper = new Helper();
            helper.MusicalEvent("start");

            helper.PlayerIgnoreLimits(helper.P1);
            helper.PlayerIgnoreLimits(helper.P2);
            helper.PlayerIgnoreLimits(helper.P3);

            // Players start 64 back on X and 128 back on Z, then walk the same distances forward,
            // so they finish where they began. Limits stay off until they arrive.
            int distanceX = 64;
            int distanceZ = distanceX * 2;

            helper.PlayerDisplace(helper.P1, -distanceX, -distanceZ, 0);
            helper.PlayerDisplace(helper.P2, -distanceX, -distanceZ, 0);
            helper.PlayerDisplace(helper.P3, -distanceX, -distanceZ, 0);

            // The three named actors are spread 16 units apart on X around MASTER.
            helper.PlayerDisplace(helper.MINOTAUR, -16, 0, 0);
            helper.PlayerDisplace(helper.MASTER, 0, 0, 0);
            helper.PlayerDisplace(helper.GAL, 16, 0, 0);

            helper.PlayerWalkRelative(helper.P1, distanceX, distanceZ, 0, false);
            helper.WaitUntilPlayerReady(helper.P1);

            // Each further player starts after the previous one is ready. After 0.2 seconds the
            // previous player moves to a screen zone to clear the way.
            if (helper.MoreThanOnePlayer)
            {
                helper.PlayerWalkRelative(helper.P2, distanceX, distanceZ, 0, false);
                helper.Wait(0.2f);
                helper.PlayerWalkToScreenZone(helper.P1, 0.35f, 0.5f, 0, false);

                helper.WaitUntilPlayerReady(helper.P2);

                if (helper.IsThreePlayers)
                {
                    helper.PlayerWalkRelative(helper.P3, distanceX, distanceZ, 0, false);
                    helper.Wait(0.2f);
                    helper.PlayerWalkToScreenZone(helper.P2, 0.25f, 0.75f, 0, false);

                    helper.WaitUntilPlayerReady(helper.P3);
                }

                helper.WaitUntilAllActorsReady();
            }

            // Limits are restored for all three players whatever the player count, mirroring the
            // calls that turned them off.
            helper.PlayerActiveLimits(helper.P1);
            helper.PlayerActiveLimits(helper.P2);
            helper.PlayerActiveLimits(helper.P3);

            helper.PassiveModeDisable();

            helper.End();
        }

        private void DoExit()
        {
            Helper helper = new Helper();

            // The destination is set first so that EndStage at the end of the sequence has it.
            helper.SetFinalDestination("warehouse_on_fire_3", Commands.TransitionPaperQuads);

            helper.Wait(0.5f);

            // The exit waits for enemies to be cleared and for passive mode to begin.
            helper.WaitUntilNoEnemies();
            helper.WaitBeforeEnterPassiveMode();

            helper.WaitUntilAllPlayersReady();
            // All three players head for spot 0. P2 and P3 are offset (-48,-16) and (-96,16) so
            // they line up behind P1.
            helper.PlayerWalkToCustomSpot(helper.P1, 0, 0, 0, 1, false);
            helper.PlayerWalkToCustomSpot(helper.P2, 0, -48, -16, 1, false);
            helper.PlayerWalkToCustomSpot(helper.P3, 0, -96, 16, 1, false);

            helper.CameraModeSetLead();

            helper.WaitUntilPlayerReady(helper.P1);

            helper.Wait(0.5f);

            helper.PlayerBreakDoor(helper.P1, 1);            

            helper.WaitUntilPlayerReady(helper.P1);

            helper.Wait(1);
            helper.WaitUntilAllActorsReady();

            helper.MusicalEvent("leave");
            // Players leave 0.2 seconds apart, between the "leave" and "end" music events.
            helper.PlayerLeaveScreen(helper.P1, true, false);
            helper.Wait(0.2f);
            helper.PlayerLeaveScreen(helper.P2, true, false);
            helper.Wait(0.2f);
            helper.PlayerLeaveScreen(helper.P3, true, false);
            helper.MusicalEvent("end");

            helper.Wait(0.5f);
            helper.FadeOut();

            helper.EndStage();
        }

        private void DoDoorBreakEffect()
        {
            // Spot 1 (COVER) positions the border cut and hides background group 1. Spot 0 (EXIT)
            // places the door effect.
            StageData.CustomSpot frontSpot = StagePlayer.Inst.GetFirstCustomSpot(1);
            GameField.Inst.SetBorderCut(frontSpot.X, frontSpot.Z, 1);
            GameField.Inst.Background.GroupControls[1].Alpha = 0;

            StageData.CustomSpot doorSpot = StagePlayer.Inst.GetFirstCustomSpot(0);

            Data.Code.Effects.MakeDoorBreakEffect(doorSpot, true);

            // The music cue runs as its own short Helper sequence, closed with End.
            Helper helper = new Helper();
            helper.MusicalEvent("on_break_door");
            helper.End();
        }
    }
}
