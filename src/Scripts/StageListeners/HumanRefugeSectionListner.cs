/*
 * Runs one stage section in one of two variants, chosen at construction. The calm variant plays a
 * cutscene in which a truck starts up and drives off, then ends the stage. The danger variant
 * starts with a fire effect, corpses and a camera pan before play begins. Initialize sets up the
 * background groups for the variant and queues its intro on a cutscene Helper. Update animates
 * each frame from flags that the queued Do callbacks flip, so the script sets the timing while
 * Update does the motion. Any stage event starts a two-boss fight, and defeating both queues an
 * exit to another stage.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class HumanRefugeSection2Listener : StagePlayer.Listener
    {
        /// <summary>
        /// Fixed for the listener's lifetime: it is set only in the constructor and picks the
        /// branch in both Initialize and Update.
        /// </summary>
        private bool mDanger;
        /// <summary>
        /// Indices into Background.GroupControls; each names a layer group that is hidden, tinted,
        /// moved or faded below.
        /// </summary>
        private int BG_GROUP_FIRE = 1;
        private int BG_GROUP_NORMAL = 0;
        private int BG_GROUP_LIGHTS = 2;
        private int BG_GROUP_TRUCK = 3;
        private int BG_GROUP_TRUCK_WHEELS = 4;
        private int BG_GROUP_TRUCK_WHEELS_SPINNING = 5;
        private int BG_GROUP_TRUCK_LIGHTS = 6;
        private int BG_GROUP_TRUCK_SHOW = 7;
        /// <summary>
        /// Horizontal offset shared by the body, wheel and light groups; it grows by mTruckVel on
        /// every update once the truck starts.
        /// </summary>
        private float mTruckOffset;
        /// <summary>
        /// Either 0 or 1, used as the vertical offset of the truck body and lights to make them
        /// judder.
        /// </summary>
        private float mTruckShake;
        private float mTruckLights;
        private bool mTruckShow;
        /// <summary>
        /// Ramps between 0 and 1; it drives both the camera lift and the alpha of the TRUCK_SHOW
        /// group.
        /// </summary>
        private float mTruckShowValue;
        private bool mTruckOn;
        private bool mTruckLightsOn;
        private bool mTruckStart;
        private float mTruckVel;
        private float mTruckOnTime;

        /// <summary>
        /// Set by ShowDisaster from the danger intro; until then mShowDisasterTime stays 0, so the
        /// pan in DangerUpdate does not move.
        /// </summary>
        private bool mShowDisaster;
        private float mShowDisasterTime;

        public HumanRefugeSection2Listener(bool aDanger)
        {
            mDanger = aDanger;
        }

        public override void Initialize()
        {
            StagePlayer.Inst.MinCameraY = -32;
            StagePlayer.Inst.MaxCameraY = 32;
            if (mDanger)
            {
                GameField.Inst.BackgroundPostEffect = GameField.BG_EFFECT.FIRE;
                // The danger variant warms the base layer and the lights, and hides the truck
                // lights and spinning wheels.
                GameField.Inst.Background.GroupControls[BG_GROUP_NORMAL].Tint = new Color(1f, 0.75f, 0.5f);
                GameField.Inst.Background.GroupControls[BG_GROUP_LIGHTS].Tint = Palette.ORANGE;
                GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_LIGHTS].Visible = false;
                GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_WHEELS_SPINNING].Visible = false;
                GameField.Inst.ShadowScale = -0.15f;
                DoDangerIntro();
            }
            else
            {
                // Both variants hide the spinning wheels at first, because TruckIntroUpdate shows
                // them only while the truck moves fast.
                GameField.Inst.Background.GroupControls[BG_GROUP_FIRE].Visible = false;
                GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_WHEELS_SPINNING].Visible = false;
                DoTruckIntro();
            }
        }

        /// <summary>
        /// Queues the calm cutscene: players enter and talk with the girl, the scene fades to the
        /// truck, and Do callbacks flip the truck flags in timed order. Two townsfolk then react
        /// and the stage ends toward the "truck" destination.
        /// </summary>
        private void DoTruckIntro()
        {
            Helper h = new Helper();
            h.MusicalEvent("start");
            h.SetFinalDestination("truck", Commands.TransitionNone, Commands.TransitionScreenCard);
            h.PlayerIgnoreLimits(h.P1);
            h.PlayerIgnoreLimits(h.P2);
            h.PlayerIgnoreLimits(h.P3);
            h.RehubicateStartPositions(h.P1, h.P2, h.P3);
            h.CameraModeSetLead();

            string girl = "girl";
            h.SpawnActorNonParticipative(girl, "bravegirl", "stand", false, -1, 0, 0.5f);
            h.ActorWarpToCustomSpot(girl, 0, 0, 0, -1);
            h.MakePlayersEnterFromSide(false, true, 0);
            h.ActorTalk(girl, "¡Vamos!");
            // Only the first matching branch runs, so when several characters are present the
            // Master lines take priority, then Gal, then Minotaur.
            if (h.IsMasterThere)
            {
                h.PlayerTalk(h.MASTER, "Wow... ¿Este armatoste funciona?");
                h.ActorTalk(girl, "¡Debería hacerlo!");
                h.PlayerTalk(h.MASTER, "Esto se va a poner muy bueno.");
            }
            else if (h.IsGalThere)
            {
                h.PlayerTalk(h.GAL, "¿Sabes manejar esta cosa?");
                h.ActorTalk(girl, "¡Por supuesto!");
                h.PlayerTalk(h.GAL, "¡Genial!");
            }
            else if (h.IsMinotaurThere)
            {
                h.PlayerTalk(h.MINOTAUR, "Increíble... se ve como nuevo.");
                h.ActorTalk(girl, "¡Gracias! <3");
            }
            h.ActorTalk(girl, "Rápido, ¡no hay tiempo que perder!");

            // Everyone is hidden during the fade, so after the fade-in only the truck background
            // is on screen.
            h.FadeOut();
            h.ActorSetVisible(girl, false);
            h.PlayerSetVisible(h.P1, false);
            h.PlayerSetVisible(h.P2, false);
            h.PlayerSetVisible(h.P3, false);
            h.FadeIn();

            // Truck timeline from this point: shown at 0 s, lights at 2 s, engine and shaking at 3
            // s, departure at 5 s.
            h.Do(() => { mTruckShow = true; });
            h.Wait(2);
            h.Do(() => { mTruckLightsOn = true; });
            h.MusicalEvent("truck_lights_on");
            h.Wait(1);
            h.Do(() => { mTruckOn = true; });
            h.MusicalEvent("truck_engine_on");
            h.SoundPlay(Assets.SND_BIKE_MOTOR, 1, 0.25f);
            h.Wait(1);
            h.SoundPlay(Assets.SND_BIKE_MOTOR, 1, 0.25f);
            h.Wait(1);
            h.Do(() => { mTruckStart = true; });
            h.MusicalEvent("truck_leave");
            h.SoundPlay(Assets.SND_BIKE_MOTOR, 1, 0.25f);
            h.Wait(0.25f);
            h.SoundPlay(Assets.SND_BIKE_MOTOR, 1, 0.25f);
            // Clearing the flag ramps mTruckShowValue back to 0 over one second, lowering the
            // camera while the truck keeps accelerating away.
            h.Do(() => { mTruckShow = false; });

            string npc = "man";
            h.SpawnActorNonParticipative(npc, "man", "stand", true, -0.1f, 0, 0.5f, "c4");
            h.ActorWalkToScreenZone(npc, 0.5f, 0.25f, aEndDirection: 1);
            h.Wait(0.25f);
            h.ActorTalk(npc, "^!");
            h.ActorTalk(npc, "^¡El camión!", true, false);
            h.WaitUntilActorReady(npc);
            h.Wait(1.25f);
            h.ActorTalk(npc, "^¡Iris se ha llevado el camión!", true, false);
            h.Wait(1.5f);

            string npc2 = "elder";
            h.SpawnActorNonParticipative(npc2, "elder", "stand", true, -0.1f, 0, 0.5f);
            h.ActorWalkToScreenZone(npc2, 0.1f, 0.5f, aEndDirection: 1);
            h.WaitUntilActorReady(npc2);
            h.Wait(0.5f);
            h.ActorAct(npc2, Constants.ACT_ANIM.TIRED);

            h.MusicalEvent("fade_out");
            h.FadeOut();
            h.EndStage();
        }

        /// <summary>
        /// Queues the danger intro. It starts from black, places corpses, fades in and starts the
        /// disaster pan. The players walk in and passive mode ends, so normal play starts after the
        /// title.
        /// </summary>
        private void DoDangerIntro()
        {
            // The story event is set at once, when the intro is built, not when the queued
            // sequence reaches this point.
            GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD);
            Helper h = new Helper();
            h.MusicalEvent("start");
            h.FadeOutSuddenly();

            int counter = 0;
            // Only custom spots with Id 0 get a corpse. The first four of them get the elder,
            // woman and two palettes of man; any further ones keep the RAT default with palette 0.
            foreach (StageData.CustomSpot spot in StagePlayer.Inst.Data.CustomSpots)
            {
                if (spot.Id == 0)
                {
                    Constants.CHARACTER_TYPE character = Constants.CHARACTER_TYPE.RAT;
                    int paletteIndex = 0;
                    switch (counter++)
                    {
                        case 0: character = Constants.CHARACTER_TYPE.ELDER; break;
                        case 1: character = Constants.CHARACTER_TYPE.WOMAN; break;
                        case 2: character = Constants.CHARACTER_TYPE.MAN; paletteIndex = 4; break;
                        case 3: character = Constants.CHARACTER_TYPE.MAN; paletteIndex = 1; break;
                    }
                    // IsPair receives the counter after the switch has incremented it, so the
                    // first corpse is passed 1, the second 2, and so on.
                    h.CreateCorpse(character, paletteIndex, spot, MathBasics.IsPair(counter));
                }
            }
            h.SoundPlay(Assets.SND_CONCRETE_IMPACT, 1, 1f);
            h.SoundPlay(Assets.SND_CONCRETE_IMPACT, 1, 0.5f);
            h.SoundPlay(Assets.SND_CONCRETE_IMPACT, 0.75f, 0.75f);
            h.Wait(1);
            h.PlayerSetVisible(h.P1, false);
            h.PlayerSetVisible(h.P2, false);
            h.PlayerSetVisible(h.P3, false);
            h.FadeIn();
            // ShowDisaster starts the 8-second pan; the 4.5-second wait lets the players enter
            // while the camera is still moving.
            h.Do(ShowDisaster);
            h.Wait(4.5f);

            // The callback makes the players visible again, since they were hidden before the
            // fade-in.
            h.MakePlayersEnterFromSide(false, true, 0.5f, delegate { h.PlayerSetVisible(h.P1, true); h.PlayerSetVisible(h.P2, true); h.PlayerSetVisible(h.P3, true); });
            h.PlayerTalk(h.P1, "¿¡Pero qué!?");
            h.PassiveModeDisable();
            h.MusicalEvent("title_start");
            h.ShowStageTitle(false);
            h.End();
        }

        private void ShowDisaster()
        {
            mShowDisaster = true;
        }

        public override void Update(float aDelta)
        {
            if (mDanger)
            {
                DangerUpdate(aDelta);
            }
            else
            {
                TruckIntroUpdate(aDelta);
            }
        }

        /// <summary>
        /// Advances the truck animation from the flags set by the intro script and writes the
        /// results to the camera and the truck groups every frame.
        /// </summary>
        private void TruckIntroUpdate(float aDelta)
        {
            if (mTruckShow)
            {
                // Ramps at 1 per second, so showing or hiding the truck takes one second.
                mTruckShowValue += aDelta;
                if (mTruckShowValue > 1) { mTruckShowValue = 1; }
            }
            else
            {
                mTruckShowValue -= aDelta;
                if (mTruckShowValue < 0) { mTruckShowValue = 0; }
            }
            if (mTruckLightsOn)
            {
                // Ramps at 4 per second, so the lights reach full alpha in 0.25 s.
                mTruckLights += aDelta * 4;
                if (mTruckLights > 1) { mTruckLights = 1; }
            }
            if (mTruckOn)
            {
                mTruckOnTime += aDelta;
                // For the first second the shake toggles every 0.05 s (a 0.1 s cycle); after that
                // it slows to a 0.2 s cycle, flipping every 0.1 s.
                if (mTruckOnTime < 1) { mTruckShake = (mTruckOnTime % 0.1f) < 0.05f ? 1 : 0; }
                else { mTruckShake = (mTruckOnTime % 0.2f) < 0.1f ? 1 : 0; }
            }
            if (mTruckStart)
            {
                // Velocity grows by 2 per second, but the offset adds the whole velocity on each
                // update without scaling by aDelta, so the distance covered depends on how many
                // updates run.
                mTruckVel += aDelta * 2;
                mTruckOffset += mTruckVel;
            }
            // Example: at mTruckShowValue 1 the eased value is 1 and the camera offset is -128; at
            // 0 the offset is 0.
            GameField.Inst.CameraOffsetY = MathBasics.Round((Interpolation.EaseInOutQuad(mTruckShowValue) * -128));
            // The chained assignment keeps all four truck groups at the same X, so body, wheels
            // and lights move as one.
            GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK].AbsoluteOffsetX
                = GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_WHEELS].AbsoluteOffsetX
                = GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_WHEELS_SPINNING].AbsoluteOffsetX
                = GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_LIGHTS].AbsoluteOffsetX
                = mTruckOffset;
            // Spinning wheels appear once velocity passes 0.5, which is 0.25 s after the start,
            // and blink on the same 0.2 s cycle as the shake.
            GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_WHEELS_SPINNING].Visible = mTruckVel > 0.5f ? (mTruckOnTime % 0.2f) < 0.1f : false;
                
            // Only the body and the lights shake; the wheel groups keep their vertical position.
            GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK].AbsoluteOffsetY
                = GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_LIGHTS].AbsoluteOffsetY
                = mTruckShake;
            GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_LIGHTS].Alpha
                = mTruckLights;
            GameField.Inst.Background.GroupControls[BG_GROUP_TRUCK_SHOW].Alpha
                = mTruckShowValue;
        }

        private void DangerUpdate(float aDelta)
        {
            // The clock advances only after ShowDisaster, and GetValuePortion over 0..8 makes the
            // pan last 8 seconds.
            if (mShowDisaster) { mShowDisasterTime += aDelta; }
            
            float valuePos = MathBasics.GetValuePortion(mShowDisasterTime, 0, 8);
            valuePos = Interpolation.EaseInOutQuad(valuePos);
            // The eased portion sets the camera offsets between 500 and 0 on X and between -48 and
            // 0 on Y; rounding keeps the camera on whole pixels.
            GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(500, 0, valuePos));
            GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-48, 0, valuePos));
        }

        /// <summary>
        /// aIndex is ignored, so every stage event starts the boss sequence.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {
            PreBoss();
        }

        /// <summary>
        /// Queues the boss encounter. It holds the players in bounds until the remaining enemies
        /// are cleared and everyone is ready, then walks the players forward. It binds the two boss
        /// actors, toughens them and waits for both to die.
        /// </summary>
        private void PreBoss()
        {
            Helper h = new Helper();
            h.BoundsLock();
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.WaitUntilAllPlayersReady();
            h.BoundsUnlock();
            h.MusicalEvent("pre_boss_walk");

            h.CameraModeSetLead();
            h.PlayerAdvanceToNextLimit(h.P1, aScreenSectorX: 0.5f, aScreenSectorZ: 0.5f);
            h.PlayerAdvanceToNextLimit(h.P2, aScreenSectorX: 0.25f, aScreenSectorZ: 0.25f);
            h.PlayerAdvanceToNextLimit(h.P3, aScreenSectorX: 0.37f, aScreenSectorZ: 0.75f);

            string boss1 = "boss1";
            string boss2 = "boss2";
            // Binds the names boss1 and boss2 to the first enemies of those types, so the later
            // calls can address them.
            h.WaitUntilAssignEnemyByType(boss1, "generaltiger", 0);
            h.WaitUntilAssignEnemyByType(boss2, "leadgirl", 0);
            // New entries stay locked from here until passive mode ends, so no other enemy joins
            // during the exchange.
            h.NewEntriesLock();
            h.WaitUntilAllActorsReady();
            
            h.ActorTalk(boss2, "Ya quedan pocos.");
            h.ActorTalk(boss1, "Acabemos esto de una vez.");
            h.ActorRegisterAsBoss(boss1);
            h.ActorFlagEnable(boss1, "_keep_corpse");
            h.ActorFlagEnable(boss1, "_ai_tough");
            // Each boss gets more life, a kept corpse and the tough AI flag before the fight
            // begins.
            h.ActorIncrementLifeByCharacterAmount(boss1, 100);
            h.ActorRegisterAsBoss(boss2);
            h.ActorFlagEnable(boss2, "_keep_corpse");
            h.ActorFlagEnable(boss2, "_ai_tough");
            h.ActorIncrementLifeByCharacterAmount(boss2, 100);

            h.PassiveModeDisable();
            h.NewEntriesUnlock();
            h.CameraModeSetNormal();

            h.MusicalEvent("boss_fight");
            // The sequence waits on boss1 and then boss2, so the win only follows once both are
            // dead.
            h.WaitUntilActorDead(boss1);
            h.WaitUntilActorDead(boss2);
            h.MusicalEvent("boss_defeat");
            h.WinBossBattle(false);
            h.ShowStageClear(false, new string[0]);
            // OnBossDefeated runs only after the stage-clear display has finished in the queued
            // order.
            h.Do(OnBossDefeated);
            h.End();
        }

        /// <summary>
        /// Builds a new Helper sequence that sets the next stage and fades the music. The players
        /// walk off screen in passive mode before the final fade ends the stage.
        /// </summary>
        private void OnBossDefeated()
        {
            Helper h = new Helper();
            h.SetFinalDestination("human_refuge_elder_way_2", Commands.TransitionNone, Commands.TransitionPixelated);
            h.MusicalEvent("fade_out");
            h.PassiveModeEnable();
            h.PlayerLeaveScreen(h.P1, aTryRun: false);
            h.PlayerLeaveScreen(h.P2, aTryRun: false);
            h.PlayerLeaveScreen(h.P3, aTryRun: false);
            h.FadeOut();
            h.EndStage();
        }
    }
}
