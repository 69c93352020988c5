/*
 * Sets up and runs the dark forest stage in one of four variations, chosen when the listener is
 * built and held in mVariation, which every override branches on. Initialize sets the camera
 * limits, background layers and water, then writes an intro cutscene. Update eases in a camera
 * offset over the first seconds of stage time. In the rainy variation, Update also runs random
 * lightning timers that flash background layers, play thunder sounds and flip shadows.
 * PerformEvent maps stage event indices to exit and boss cutscenes, each written as a sequence of
 * Helper calls closed by End or EndStage.
 */
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    /// <summary>
    /// Stage hooks for the dark forest; the same class serves every variation, so each override
    /// checks mVariation before acting.
    /// </summary>
    class DarkForestListener : StagePlayer.Listener
    {
        public const string VARIATION_RAINY = "rainy";
        public const string VARIATION_LINEAL = "lineal";
        public const string VARIATION_SWAMP = "swamp";
        /// <summary>
        /// Null is the default constructor argument and is compared with ==. A null variation takes
        /// the two-ways paths. Any other unknown string gets the two-ways setup in Initialize's
        /// final else but matches no branch in Update or PerformEvent.
        /// </summary>
        public const string VARIATION_TWO_WAYS = null;

        private string mVariation;

        /// <summary>
        /// Lightning countdowns in seconds. A flash is on while its timer is below its duration
        /// (0.1 for soft, 0.25 for big). A negative timer is reset to a new random wait on the same
        /// frame.
        /// </summary>
        private float mSoftLightingTime;
        private float mBigLightingTime;
        /// <summary>
        /// Set by rainy event 0; mEndRainTime then counts seconds since that event and drives the
        /// lightning shutdown and the fade of layer 4.
        /// </summary>
        private bool mEndRain;
        private float mEndRainTime;

        public DarkForestListener(string aVariation = VARIATION_TWO_WAYS)
        {
            mVariation = aVariation;
        }

        public override void Initialize()
        {
            // Default vertical camera range of ±48; the rainy branch narrows it to ±30.
            StagePlayer.Inst.MinCameraY = -48;
            StagePlayer.Inst.MaxCameraY = 48;

            // Layer 1 is renamed in every variation; lineal hides it, and the rainy update drives
            // its alpha as the soft lightning flash.
            GameField.Inst.Background.GroupControls[1].Name = "CENTER_PATH";

            GameField.Inst.BackgroundObjectsBehindNormalLayer = true;

            if (mVariation == VARIATION_SWAMP)
            {
                GameField.Inst.BackgroundObjectsBehindNormalLayer = false;

                // The water level needs custom spot 0 as a pivot; if the stage has none, the swamp
                // runs without water but still plays its intro.
                StageData.CustomSpot vPivot = StagePlayer.Inst.GetFirstCustomSpot(0);
                if (vPivot != null) {
                    GameField.Inst.UseWater = true;
                    GameField.Inst.WaterCover = true;
                    // Water level is the floor height under the spot, ignoring walls, minus the
                    // spot's Altitude. For example, floor 100 and Altitude 20 give 80.
                    GameField.Inst.WaterLevel = GameField.Inst.GetFloorAtWithoutWalls(vPivot.X, vPivot.Z, true, 0u) - vPivot.Altitude;
                    GameField.Inst.WaterTint = new Color(127, 64, 32);
                    GameField.Inst.WaterLandEffect = 0.65f;
                }

                PerformSwampIntro();
            }
            else if (mVariation == VARIATION_RAINY)
            {
                GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnWaterSurface;

                StagePlayer.Inst.MinCameraY = -30;
                StagePlayer.Inst.MaxCameraY = 30;

                GameField.Inst.WaterTint = Palette.WHITE;
                GameField.Inst.WaterAlpha = 0.5f;

                GameField.Inst.BackgroundObjectsBehindNormalLayer = true;

                // PerformFirstIntro is used only by the rainy variation; it also shows the stage
                // title.
                PerformFirstIntro();
            }
            else if (mVariation == VARIATION_LINEAL)
            {
                // Warp 0 is the one labelled by GetWarpName and handled by PerformWarp; the lineal
                // variation turns it off and hides layer 1.
                StagePlayer.Inst.WarpDisable(0);

                GameField.Inst.Background.GroupControls[1].Visible = false;

                PerformSectionIntro();
            }
            else
            {
                // Also reached by any variation string not matched above.
                GameField.Inst.UseEffectReflection = true;

                GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnWaterSurface;
                GameField.Inst.WaterTint = Palette.WHITE;
                GameField.Inst.WaterAlpha = 0.25f;

                PerformSectionIntro();
            }
        }

        private void PerformSwampIntro()
        {
            Helper vHelper = new Helper();

            vHelper.MusicalEvent("start");

            vHelper.MakePlayersEnterFromSide(false, false, 1f);

            vHelper.WaitUntilAllPlayersReady();

            vHelper.PassiveModeDisable();

            vHelper.End();
        }

        private void PerformFirstIntro()
        {
            Helper vHelper = new Helper();

            vHelper.PlayerSetVisible(vHelper.P1, false);
            vHelper.PlayerSetVisible(vHelper.P2, false);
            vHelper.PlayerSetVisible(vHelper.P3, false);

            vHelper.MusicalEvent("start");

            vHelper.Wait(2f);

            vHelper.ShowStageTitle(false);

            vHelper.MakePlayersEnterFromSide(false, false, 1f, () =>
            {
                vHelper.PlayerSetVisible(vHelper.P1, true);
                vHelper.PlayerSetVisible(vHelper.P2, true);
                vHelper.PlayerSetVisible(vHelper.P3, true);
            });

            vHelper.WaitUntilAllPlayersReady();

            vHelper.PassiveModeDisable();

            // The story check runs while the script is being written in Initialize, so the line is
            // included or left out based on session state at stage start.
            if (GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD))
            {
                vHelper.PlayerTalk(vHelper.P1, "Esos bastardos pagarán por esto.", true);
            }

            vHelper.End();
        }

        private void PerformSectionIntro()
        {
            Helper vHelper = new Helper();

            vHelper.MusicalEvent("start");

            vHelper.MakePlayersEnterFromSide(false, false, 1f);

            vHelper.WaitUntilAllPlayersReady();

            vHelper.PassiveModeDisable();

            vHelper.End();
        }

        public override void Update(float aDelta)
        {
            if (mVariation == VARIATION_TWO_WAYS)
            {
                // The portion of the first 5 seconds of stage time, eased, sets the camera offset
                // from the start values 480 and -70 and the end value 0. The result is rounded to
                // whole units. The other variations use the same pattern with their own durations
                // (4, 6, 7) and start offsets.
                float vValLerp = MathBasics.GetValuePortion(StagePlayer.Inst.Time, 0, 5);
                vValLerp = Interpolation.EaseInOutQuad(vValLerp);

                GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(480, 0, vValLerp));
                GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-70, 0, vValLerp));
            }
            else if (mVariation == VARIATION_RAINY)
            {
                RainyUpdate(aDelta);
            }
            else if (mVariation == VARIATION_LINEAL)
            {
                float vValLerp = MathBasics.GetValuePortion(StagePlayer.Inst.Time, 0, 4);
                vValLerp = Interpolation.EaseOutQuad(vValLerp);

                GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(120, 0, vValLerp));
                GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-200, 0, vValLerp));
            }
            else if (mVariation == VARIATION_SWAMP)
            {
                float vValLerp = MathBasics.GetValuePortion(StagePlayer.Inst.Time, 0, 6);
                vValLerp = Interpolation.EaseOutQuad(vValLerp);

                GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(340, 0, vValLerp));
                GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-60, 0, vValLerp));
            }
        }

        /// <summary>
        /// Runs every rainy frame: camera ease-in, then two independent lightning timers, then
        /// layer and shadow updates that read both timers.
        /// </summary>
        private void RainyUpdate(float aDelta)
        {
            float vValLerp = MathBasics.GetValuePortion(StagePlayer.Inst.Time, 0, 7);
            vValLerp = Interpolation.EaseOutQuad(vValLerp);

            GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(320, 0, vValLerp));
            GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-80, 0, vValLerp));

            // After event 0, once 2 seconds have passed, each timer gains 2×delta here and loses
            // delta below, a net rise of delta per frame. Timers then climb past their flash
            // windows, never reach zero again, and lightning stops.
            if (mEndRain)
            {
                mEndRainTime += aDelta;

                if (mEndRainTime > 2f)
                {
                    mBigLightingTime += aDelta * 2f;
                    mSoftLightingTime += aDelta * 2f;
                }
            }

            // mEndRainTime stays 0 until event 0. The range is passed as 5 to 0, the reverse of
            // the other calls, so layer 4's alpha follows the end-of-rain time backwards over 5
            // seconds.
            float vValAlpha = MathBasics.GetValuePortion(mEndRainTime, 5, 0);
            GameField.Inst.Background.GroupControls[4].Alpha = vValAlpha;

            Rnd vRnd = StagePlayer.Inst.Manager.Rnd;

            //Big Lighting
            float vDlDuration = 0.25f;

            // Sampled before the decrement, so the sound branch below fires only on the frame the
            // timer crosses into the 0.25 s window. For example, going from 0.26 to 0.24 plays the
            // thunder once; later frames inside the window do not.
            bool vWasPlaying = mBigLightingTime <= vDlDuration;

            mBigLightingTime -= aDelta;

            // The timer starts at 0, so the first frame resets it. After that there is a 5% chance
            // of a short 0.25–1 s wait, giving quick repeat flashes, and otherwise a 3–10 s wait.
            if (mBigLightingTime < 0)
            {
                //Reset lighting timer
                if (vRnd.GetBool(0.05f)) mBigLightingTime = vRnd.GetFloatBetween(0.25f, 1);
                else mBigLightingTime = vRnd.GetFloatBetween(3, 10);
            }
            else if (!vWasPlaying && mBigLightingTime <= vDlDuration)
            {
                //Lightning just started

                Commands.PlaySound(Assets.SND_PUNCH_1, 1, 0.25f + vRnd.GetFloatBetween(-0.05f, 0.05f));
                // Thunder is two punch sounds with jittered third arguments, plus, on a
                // fifty-fifty roll, two heavier hit sounds.
                Commands.PlaySound(Assets.SND_PUNCH_1, 1, 0.20f + vRnd.GetFloatBetween(-0.1f, 0.1f));

                if (vRnd.GetBool())
                {
                    Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 0.4f + vRnd.GetFloatBetween(-0.1f, 0.1f));
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 0.4f + vRnd.GetFloatBetween(-0.1f, 0.1f));
                }
            }

            //Soft Lighting
            const float vSlDuration = 0.1f;

            // The soft timer has no crossing check: any sound for it is played only when it is
            // reset.
            mSoftLightingTime -= aDelta;

            if (mSoftLightingTime < 0)
            {
                //Reset lighting timer

                if (vRnd.GetBool())
                {
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1, 0.125f + vRnd.GetFloatBetween(-0.05f, 0.05f));
                }

                // A 20% chance of a 0.2–0.35 s wait and otherwise 2–6 s. Both are at least 0.2,
                // above the 0.1 duration, so the reset frame itself never flashes.
                if (vRnd.GetBool(0.2f))
                    mSoftLightingTime = vRnd.GetFloatBetween(0.2f, 0.35f);
                else
                    mSoftLightingTime = vRnd.GetFloatBetween(2f, 6f);
            }

            //Check whether playing
            bool vSoftIsPlaying = mSoftLightingTime < vSlDuration;

            // During the last 0.1 s before reset, layer 1 shows a Jump-shaped pulse of the
            // countdown. Outside that window it is fully transparent, and layer 2 is shown only
            // then.
            GameField.Inst.Background.GroupControls[1].Alpha =
                vSoftIsPlaying ? Interpolation.Jump(MathBasics.GetValuePortion(mSoftLightingTime, vSlDuration, 0)) : 0;

            GameField.Inst.Background.GroupControls[2].Visible = !vSoftIsPlaying;

            //Apply Lighting
            const float vDlAlphaTarget = 1;
            // Uses < here but <= in vWasPlaying, so at exactly 0.25 the sound can fire one frame
            // before layer 3 lights.
            bool vDlIsPlaying = mBigLightingTime < vDlDuration;

            // Layer 3's alpha follows EaseOutQuad of the big timer's portion of 0 to 0.25, and is
            // 0 outside the window.
            GameField.Inst.Background.GroupControls[3].Alpha =
                vDlIsPlaying ? Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mBigLightingTime, 0, vDlDuration)) * vDlAlphaTarget: 0;

            //Shadows
            GameField.Inst.ShadowScale = vSoftIsPlaying ? -0.25f : 0.25f;
            GameField.Inst.ShadowDisplacementY = vSoftIsPlaying;
            // Shadows fade out while the big flash is bright: alpha 1 at no flash, lower as layer
            // 3 rises.
            GameField.Inst.ShadowAlpha = 1 - GameField.Inst.Background.GroupControls[3].Alpha;
        }

        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
        }

        /// <summary>
        /// Only warp 0 has a custom label; other indices use the base label.
        /// </summary>
        public override string GetWarpName(int aIndex)
        {
            switch (aIndex)
            {
                case 0: return "^";
                default: return base.GetWarpName(aIndex);
            }
        }

        /// <summary>
        /// aIndex is ignored: any warp sends the character through entry 0 of "dark_forest_2".
        /// </summary>
        public override void PerformWarp(int aIndex, GameCharacter p)
        {
            BeatEmUpGame.Data.Code.Utils.EnterWarp(p, 0, false, "dark_forest_2");
        }

        public override void PerformEvent(int aIndex)
        {
            // Rainy event 0 only flags the end of rain for RainyUpdate. Event 1 is the exit once
            // enemies are cleared.
            if (mVariation == VARIATION_RAINY)
            {
                switch (aIndex)
                {
                    case 0:
                        mEndRain = true;
                        break;

                    case 1:
                        Helper vHelper = new Helper();

                        vHelper.WaitUntilNoEnemies();
                        vHelper.WaitBeforeEnterPassiveMode();

                        vHelper.SetFinalDestination("dark_forest");

                        vHelper.WaitUntilAllPlayersReady();

                        vHelper.MakePlayersLeaveScreen(false, false);

                        vHelper.MusicalEvent("leave");

                        vHelper.FadeOutSlow();
                        vHelper.EndStage();
                        break;
                }
            }
            else if (mVariation == VARIATION_LINEAL)
            {
                switch (aIndex)
                {
                    case 0:
                        PreBossWalk();
                        break;

                    // Lineal and swamp share the same event layout: 0 starts the pre-boss walk, 1
                    // starts the zone boss.
                    case 1:
                        LinealZoneBoss();
                        break;
                }
            }
            else if (mVariation == VARIATION_TWO_WAYS)
            {
                // Two-ways ignores aIndex; any event leads to the exit toward "dark_forest_swamp".
                Helper vHelper = new Helper();

                vHelper.WaitUntilNoEnemies();
                vHelper.WaitBeforeEnterPassiveMode();

                vHelper.SetFinalDestination("dark_forest_swamp");

                vHelper.WaitUntilAllPlayersReady();

                vHelper.MakePlayersLeaveScreen(false, false);

                vHelper.MusicalEvent("leave");

                vHelper.FadeOutSlow();
                vHelper.EndStage();
            }
            else if (mVariation == VARIATION_SWAMP)
            {
                switch (aIndex)
                {
                    case 0:
                        PreBossWalk();
                        break;

                    case 1:
                        SwampZoneBoss();
                        break;
                }
            }
        }

        private void SwampZoneBoss()
        {
            string vBossName;

            // The boss alternates by story state. The first run marks CONFRONT_BISONTE and fights
            // BISON_BOSS; once that is marked, later runs fight BRUTE_MINOTAUR_ENEMY and mark
            // CONFRONT_STONE_MINOTAUR. These calls go straight to GameSession when the method
            // runs, not as Helper steps.
            if (GameSession.Inst.IsStoryEventHappened(Constants.STORY_EVENT.CONFRONT_BISONTE))
            {
                vBossName = "BRUTE_MINOTAUR_ENEMY";
                GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.CONFRONT_STONE_MINOTAUR);
            }
            else
            {
                vBossName = "BISON_BOSS";
                GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.CONFRONT_BISONTE);
            }
            
            
            string vBossID = "boss";

            Helper vHelper = new Helper();

            vHelper.SetFinalDestination("cave_interior");
            // New entries stay locked from here until the boss passes the 0.8 energy check below.
            vHelper.NewEntriesLock();

            vHelper.SoundPlay(Assets.VOICE_MONSTER, 1f, 1f);

            vHelper.Wait(0.8f);

            vHelper.SoundPlay(Assets.SND_WIND_STRONG_2, 1f, 0.75f);
            vHelper.Wait(0.35f);

            vHelper.Do(BeatEmUpGame.Data.Code.Effects.ShakeScreenMaxPower);

            vHelper.SoundPlay(Assets.SND_FINAL_PUNCH_2, 1f, 0.75f);
            vHelper.SoundPlay(Assets.SND_FINAL_KICK, 1f, 0.5f);
            vHelper.SoundPlay(Assets.SND_FINAL_KICK, 1f, 0.75f);
            vHelper.SoundPlay(Assets.SND_FLAME_THROWER, 1f, 1.5f);
            vHelper.SoundPlay(Assets.SND_BONE_CRUSHED, 1f, 0.5f);


            string vSumoName = "victim_npc";

            // An NPC is spawned in a damage animation, then given zero life and negative X and Y
            // velocities so it arrives as a flung, defeated body before the boss appears.
            vHelper.SpawnNpc(vSumoName, "sumopig", "damage_air", true, 1.2f, 16, 0.25f, "c4");

            vHelper.ActorSetLife(vSumoName, 0);
            vHelper.ActorSetVelX(vSumoName, -300f);
            vHelper.ActorSetVelY(vSumoName, -300f);

            vHelper.SoundPlay(Assets.VOICE_PIG_5, 1, 1.1f);

            vHelper.MusicalEvent("boss_first_hit");

            vHelper.Wait(1);
            vHelper.PlayerFaceLeft(vHelper.P1);

            vHelper.Wait(1);
            vHelper.PlayerTalk(vHelper.P1, "^!", false, false);

            vHelper.PlayerFaceRight(vHelper.P1);

            vHelper.SpawnBoss(vBossID, vBossName, "jump_forward", false, 1.2f, 16, 0.25f);

            // Both boss flags are set before the actor is ready and registered as boss; the lineal
            // variation uses the same pair.
            vHelper.ActorSetFlag(vBossID, "_something_to_do", true);
            vHelper.ActorSetFlag(vBossID, "_keep_corpse", true);

            vHelper.WaitUntilActorReady(vBossID);

            vHelper.CameraModeSetNormal();
            vHelper.ActorRegisterAsBoss(vBossID);
            vHelper.PassiveModeDisable();

            vHelper.MusicalEvent("boss_fight");

            // Unlocking entries only after this wait keeps them locked through the first part of
            // the fight; the lineal boss uses 0.65 instead of 0.8.
            vHelper.WaitUntilActorLoseEnergy(vBossID, 0.8f);

            vHelper.NewEntriesUnlock();

            vHelper.WaitUntilActorDead(vBossID);
            vHelper.WinBossBattle();

            vHelper.ShowStageClear(false);

            vHelper.Wait(1f);
            vHelper.MakePlayersLeaveScreen(false, false);

            vHelper.MusicalEvent("leave");
            vHelper.Wait(1f);

            vHelper.FadeOutSlow();

            vHelper.EndStage();
        }

        /// <summary>
        /// Shared by lineal and swamp event 0. Bounds stay locked until no enemies remain and all
        /// players are ready. Then the camera switches to lead mode and each player walks to the
        /// next limit at its own screen position.
        /// </summary>
        private void PreBossWalk()
        {
            Helper vHelper = new Helper();

            vHelper.BoundsLock();

            vHelper.WaitUntilNoEnemies();
            vHelper.WaitBeforeEnterPassiveMode();

            vHelper.WaitUntilAllPlayersReady();

            vHelper.BoundsUnlock();
            vHelper.CameraModeSetLead();

            vHelper.MusicalEvent("pre_boss_walk");
            vHelper.PlayerAdvanceToNextLimit(vHelper.P1, 0.5f, 0.5f);
            vHelper.PlayerAdvanceToNextLimit(vHelper.P2, 0.3f, 0.35f);
            vHelper.PlayerAdvanceToNextLimit(vHelper.P3, 0.4f, 0.65f);

            vHelper.End();
        }

        /// <summary>
        /// Lineal boss: a challenge line, the fight, then a dialogue with the defeated boss, who is
        /// kept as a corpse and later set to an acting state.
        /// </summary>
        private void LinealZoneBoss()
        {
            string vBossID = "boss";

            Helper vHelper = new Helper();

            vHelper.SetFinalDestination("cabaret_entrance");
            vHelper.NewEntriesLock();

            vHelper.SpawnBoss(vBossID, "FURRY_GAL_NORMAL", "jump_forward", false, 1f, 0, 0.5f);

            vHelper.ActorSetFlag(vBossID, "_something_to_do", true);
            vHelper.ActorSetFlag(vBossID, "_keep_corpse", true);

            vHelper.WaitUntilActorReady(vBossID);

            vHelper.ActorAct(vBossID, Constants.ACT_ANIM.CHALLENGE);
            vHelper.Wait(0.5f);
            vHelper.ActorTalk(vBossID, "^¡Fuera de nuestro territorio!", true);

            vHelper.CameraModeSetNormal();

            vHelper.ActorRegisterAsBoss(vBossID);
            vHelper.PassiveModeDisable();

            vHelper.MusicalEvent("boss_fight");

            vHelper.WaitUntilActorLoseEnergy(vBossID, 0.65f);

            vHelper.NewEntriesUnlock();

            vHelper.WaitUntilActorDead(vBossID);
            vHelper.WinBossBattle();

            // The camera stays locked from the win through the dialogue and is released only
            // before the players leave.
            vHelper.CameraLock();

            vHelper.ShowStageClear(false);

            vHelper.WaitUntilActorDeadLiedown(vBossID);

            vHelper.WaitUntilAllPlayersReady();

            vHelper.MusicalEvent("boss_talk");


            // Players and boss are repositioned between FadeOut and FadeIn, so the jump to fixed
            // screen spots happens while the screen is dark.
            vHelper.FadeOut();

            vHelper.PlayerWarpToScreenZone(vHelper.P1, 0.5f, 0.5f, FacingDirection.RIGHT);
            vHelper.PlayerWarpToScreenZone(vHelper.P2, 0.25f, 0.3f, FacingDirection.RIGHT);
            vHelper.PlayerWarpToScreenZone(vHelper.P3, 0.375f, 0.7f, FacingDirection.RIGHT);

            vHelper.ActorWarpToScreenZone(vBossID, 0.75f, 0.45f, FacingDirection.LEFT);
            vHelper.ActorRequestStateLiteral(vBossID, "NPC_ACTING");

            vHelper.FadeIn();


            // The dialogue branches on whether the minotaur character is in the party. In the
            // minotaur branch the question line depends on who else is present; if none of the
            // three checks holds, no question line is written.
            if (vHelper.IsMinotaurThere)
            {
                vHelper.ActorAct(vBossID, Constants.ACT_ANIM.TIRED);
                vHelper.ActorFaceToPlayer(vBossID, vHelper.MINOTAUR, true);

                vHelper.ActorTalk(vBossID, "¡Hey... espera grandulón!", true);

                vHelper.PlayerFaceAnother(vHelper.MINOTAUR, vBossID, true);
                vHelper.PlayerFaceAnother(vHelper.GAL, vBossID, true);
                vHelper.PlayerFaceAnother(vHelper.MASTER, vBossID, true);

                vHelper.PlayerTalk(vHelper.MINOTAUR, "?", true);

                if (vHelper.IsThreePlayers) vHelper.ActorTalk(vBossID, "¿Por qué llevas a esos humanos contigo?", true);
                else if (vHelper.IsGalThere) vHelper.ActorTalk(vBossID, "¿Por qué llevas a esa humana contigo?", true);
                else if (vHelper.IsMasterThere) vHelper.ActorTalk(vBossID, "¿Por qué llevas a ese humano contigo?", true);

                vHelper.ActorTalk(vBossID, "¿Qué quieres de nosotros?", true);
                vHelper.PlayerTalk(vHelper.MINOTAUR, "...", true);
                vHelper.PlayerTalk(vHelper.MINOTAUR, "Solo estoy buscando al líder.", true);
            }
            else
            {
                vHelper.ActorTalk(vBossID, "No... es posible...", true, true, 0, 24);

                vHelper.PlayerFaceAnother(vHelper.GAL, vBossID, true);
                vHelper.PlayerFaceAnother(vHelper.MASTER, vBossID, true);

                vHelper.ActorAct(vBossID, Constants.ACT_ANIM.CHECKING_GROUND);

                if (vHelper.MoreThanOnePlayer) vHelper.ActorTalk(vBossID, "Vencida por humanos... yo...", true);
                else vHelper.ActorTalk(vBossID, "Yo... vencida por un humano...", true);

                vHelper.PlayerTalk(vHelper.P1, "¿Dónde se encuentra el líder?", true);

                vHelper.ActorFaceToPlayer(vBossID, vHelper.P1, true);

                vHelper.ActorAct(vBossID, Constants.ACT_ANIM.TIRED);
            }

            vHelper.ActorTalk(vBossID, "...", true);
            vHelper.ActorTalk(vBossID, "Si tanto deseas morir...", true);
            vHelper.ActorTalk(vBossID, "Solo sigue por este camino...", true);
            vHelper.ActorTalk(vBossID, "Llegarás a \"El Pisón de Buey\"...", true);
            // GetFirstAvailable picks P2 if available and otherwise P1, so this line has a speaker
            // even in single-player.
            vHelper.PlayerTalk(vHelper.GetFirstAvailable(vHelper.P2, vHelper.P1), "¿\"El Pisón de Buey\"?", true);
            vHelper.ActorTalk(vBossID, "Si... allí es donde se reúnen algunos generales...", true);
            vHelper.ActorTalk(vBossID, "Tal vez ahí, encuentres lo que estás buscando.", true);
            vHelper.ActorAct(vBossID, Constants.ACT_ANIM.LIEDOWN);

            vHelper.Wait(0.5f);
            vHelper.PlayerTalk(vHelper.GetFirstAvailable(vHelper.P2, vHelper.P1), "...", true);

            // The camera is unlocked and free camera forced before the players walk off, so the
            // camera does not hold them in view.
            vHelper.CameraUnlock();
            vHelper.ForceFreeCameraEnable();

            vHelper.MakePlayersLeaveScreen(false, false);

            vHelper.MusicalEvent("leave");

            vHelper.FadeOutSlow();

            vHelper.EndStage();
        }
    }
}
