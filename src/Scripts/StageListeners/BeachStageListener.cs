/*
 * Scripts one beach stage in three sections, chosen when the listener is built: a sandy coast, a
 * second coast with a fight against three turtle actors, and a surfing run. Each overridden entry
 * point (Initialize, Update, PerformEvent, the custom drawing and event naming) switches on the
 * stored section and hands the call to that section's methods. Cutscenes are scripted as ordered
 * Cutscene.Helper calls. In the second coast's boss scene, Do steps flip shared fields (bubbling,
 * surf leave), and UpdateCoast2 and DrawCoast2CustomSample read those fields every frame. One
 * stage clock, mTime, is advanced in Update and drives the colour fades, camera sway and bobbing
 * in every section.
 */
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI.Gadgets;

namespace BeatEmUpGame.Scripts.StageListeners
{
    /// <summary>
    /// The section is passed to the constructor and mZone is assigned nowhere else, so one instance
    /// serves exactly one part of the stage.
    /// </summary>
    internal class BeachStageListener : Data.StagePlayer.Listener
    {
        /// <summary>
        /// Each value maps onto one group of methods below: Coast, Coast2 or Surfing.
        /// </summary>
        public enum Section
        {
            COAST,
            SURFING,
            COAST_2
        }

        private Section mZone;
        /// <summary>
        /// Splash animator shared by StartBubbling, BackSplash, Update (which advances it) and
        /// custom sample 1 (which draws it). It is created lazily by the first two, so it stays
        /// null in sections other than the second coast.
        /// </summary>
        private CharAnimator mTempAnimator;
        /// <summary>
        /// Seconds accumulated across every Update call, passive mode included. It is the time base
        /// for every fade, sway and bob below.
        /// </summary>
        private float mTime;
        private float mActiveTime;
        /// <summary>
        /// Set once any player slot records a combo above zero, so the fighting music event fires a
        /// single time per listener.
        /// </summary>
        private bool mStartingMusic;
        /// <summary>
        /// While true, UpdateCoast2 replays the tiny splash each time it ends, and sample 1 draws
        /// it shifted by the random offset. BackSplash clears it.
        /// </summary>
        private bool mCoast2StartBubbling = true;
        /// <summary>
        /// Random shift given to each tiny splash. It is re-rolled on every replay and added to the
        /// draw position only while bubbling.
        /// </summary>
        private Coord2D mCoast2BubblingOffset = Coord2D.Zero;
        /// <summary>
        /// Set by MakeSurfLeave. From then on, UpdateCoast2 pushes the players along x, and the
        /// surf tables are drawn at the players instead of at the sample position.
        /// </summary>
        private bool mCoast2SurfLeave;

        public BeachStageListener(Section zone)
        {           
            mZone = zone;
        }

        public override void Initialize()
        {
            switch (mZone)
            {
                case Section.COAST: InitializeCoast(); break;
                case Section.COAST_2: InitializeCoast2(); break;
                case Section.SURFING: InitializeSurfing(); break;
            }
            Commands.PerformMusicalEventByCurrentStage("start");
        }

        public override void Update(float aDelta)
        {
            // The animator is advanced before the section update, so the IsEndOfPlaying check in
            // UpdateCoast2 sees this frame's progress.
            if (mTempAnimator != null)
            {
                mTempAnimator.Update(aDelta);
            }
            mTime += aDelta;
            if(!Data.StagePlayer.Inst.PassiveMode)
            {
                mActiveTime += aDelta;
            }
            switch (mZone)
            {
                case Section.COAST: UpdateCoast(aDelta); break;
                case Section.COAST_2: UpdateCoast2(aDelta); break;
                case Section.SURFING: UpdateSurfing(aDelta); break;
            }
        }

        public override void PerformEvent(int aIndex)
        {
            switch (mZone)
            {
                case Section.COAST: PerformCoastEvent(aIndex); break;
                case Section.COAST_2: PerformCoast2Event(aIndex); break;
                case Section.SURFING: PerformSurfingEvent(aIndex); break;
            }
        }

        /// <summary>
        /// The base drawing always runs first. Only the second coast adds its own samples on top,
        /// selected by id.
        /// </summary>
        public override void DrawCustomSample(Painter g, int id, Vector2D pos, Color c, float a, Data.CollageBackground.ObjectInstance aInstance)
        {
            base.DrawCustomSample(g, id, pos, c, a, aInstance);
            switch (mZone)
            {
                case Section.COAST_2:
                {
                    DrawCoast2CustomSample(g, id, pos, c, a);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the second coast supplies its own event names. Every other section falls back to
        /// the base names.
        /// </summary>
        public override string GetEventName(int aIndex)
        {
            switch (mZone)
            {
                case Section.COAST_2: return GetCoast2EventName(aIndex);
                default: return base.GetEventName(aIndex);
            }
        }

        /// <summary>
        /// Narrows the camera's vertical range and turns on the global surf-table flag. With new
        /// entries locked, the camera snaps instantly to offset (400, -270), the title shows
        /// between two one-second waits, and the camera eases back over four seconds. Passive mode
        /// then ends and entries unlock.
        /// </summary>
        private void InitializeSurfing()
        {
            StagePlayer.Inst.MinCameraY = -56;
            StagePlayer.Inst.MaxCameraY = 16;
            StagePlayer.Inst.CameraVerticalAligmentOffset = 0;
            Globals.SetGlobalBool("use_surf_tables", true);
            Cutscene.Helper h = new Cutscene.Helper();
            h.NewEntriesLock();
            h.CameraOffsetDisplace
            (
                400, -60 - 210, 0, false, null
            );
            h.MusicalEvent("start");
            h.Wait(1f);
            h.ShowStageTitle(false);
            h.Wait(1f);

            h.CameraOffsetRestore(4f, null, true);
            h.PassiveModeDisable();

            h.NewEntriesUnlock();
            h.End();
        }

        private void UpdateSurfing(float aDelta)
        {
            // p comes from mTime over the 3 to 6 second span. In the alpha, the fractional second
            // times 2π times 15 gives 15 sine cycles per second, and 0.75 + 0.25·sin keeps the
            // flicker between 0.5 and 1.0. The factor 1 - p then scales the flicker down as p
            // grows. The same p sets the sway amounts between 2 and 12 on x and between 6 and 16
            // on y.
            float p = MathBasics.GetValuePortion(mTime, 3f, 6f);
            GameField.Inst.Background.GroupControls[1].Alpha = (1f - p) * ((0.75f + MathBasics.Sin(mTime % 1f * (MathBasics.PI * 2f) * 15f) * 0.25f));
            GameField.Inst.CameraOscilationValueX = MathBasics.Median(2f, 12f, p);
            GameField.Inst.CameraOscilationVelX = 2f;
            GameField.Inst.CameraOscilationValueY = MathBasics.Median(6f, 16f, p);
            GameField.Inst.CameraOscilationVelY = 1f;
        }

        /// <summary>
        /// Any index ends the surfing run. Once no enemies remain, the results gadget is added
        /// under the key "results" and awaited in passive mode. The destination is then set, the
        /// camera pans away, and the stage fades out.
        /// </summary>
        private void PerformSurfingEvent(int aIndex)
        {
            Cutscene.Helper h = new Cutscene.Helper();

            h.WaitUntilNoEnemies();
            h.AddGadjet(new StageResultsGadget(false), "results");
            h.PassiveModeEnable();
            h.WaitForGadjet("results");
            h.SetFinalDestination("death_island_coast");
            h.CameraOffsetDisplace(-400, +0, 4f, false, Interpolation.EaseInQuad);
            h.CameraOffsetDisplace(+0, -32, 3f, false, null);
            h.MusicalEvent("fade_out");
            h.FadeOutSlow();
            h.EndStage();
        }

        #region COAST

        /// <summary>
        /// Sand floor effects apply across this whole section. Players start hidden while the
        /// camera snaps to (320, -64) and eases back over four seconds. The side-entry callback
        /// makes all three visible again, so they appear only as they walk in.
        /// </summary>
        private void InitializeCoast()
        {
            StagePlayer.Inst.MinCameraY = -64;
            StagePlayer.Inst.MaxCameraY = 32;
            GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnSand;
            Cutscene.Helper h = new Cutscene.Helper();
            h.CameraOffsetDisplace(320, -64, 0f, true, null);
            h.PlayerSetVisible(h.P1, false);
            h.PlayerSetVisible(h.P2, false);
            h.PlayerSetVisible(h.P3, false);
            h.CameraOffsetRestore(4f, Interpolation.EaseOutQuad, false);
            h.Wait(1f);
            h.ShowStageTitle(false);
            h.MakePlayersEnterFromSide(
                false, false, 0f,
                () =>
                {
                    h.PlayerSetVisible(h.P1, true);
                    h.PlayerSetVisible(h.P2, true);
                    h.PlayerSetVisible(h.P3, true);
                });
            h.PassiveModeDisable();
            h.End();
        }

        private void UpdateCoast(float aDelta)
        {
            if (!mStartingMusic)
            {
                // Scans the three combo slots and stops at the first non-zero one. The check is
                // skipped entirely once the flag is set.
                for (int p = 0; p < 3; p++)
                {
                    if (GameSession.Inst.MaxCombo[p] > 0)
                    {
                        mStartingMusic = true;
                        break;
                    }
                }
                if (mStartingMusic)
                {
                    Commands.PerformMusicalEventByCurrentStage("fighting_start");
                }
            }
            // k comes from mTime over the 0 to 45 second span. That one fraction drives both the
            // orange-to-white tint of background group 1 and all four colorization values, so they
            // shift together.
            float k = MathBasics.GetValuePortion(mTime, 0f, 45f);
            GameField.Inst.Background.GroupControls[1].Tint =
                Color.BlendTint(Palette.ORANGE, Palette.WHITE, k);
            Commands.SetColorization
            (
                MathBasics.Median(-0.25f, -1f, k),
                MathBasics.Median(1.75f, 1f, k),
                MathBasics.Median(-1f, 1f, k),
                MathBasics.Median(-1f, 1f, k)
            );
        }

        /// <summary>
        /// Any coast event finishes the section. After enemies are cleared and every player is
        /// ready, the players walk off screen, and two seconds later the stage fades out with
        /// beach_2 as its destination.
        /// </summary>
        private void PerformCoastEvent(int aIndex)
        {
            Cutscene.Helper h = new Cutscene.Helper();
            h.SetFinalDestination("beach_2");
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.WaitUntilAllPlayersReady();
            h.MakePlayersLeaveScreen(false, false);
            h.Wait(2f);
            h.FadeOut();
            h.EndStage();
        }

        #endregion

        #region COAST 2

        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
        }

        /// <summary>
        /// Follows the first coast's intro, but starts the camera at (64, -200) and shows no title.
        /// ClampAltitudeRight uses x = 354 (352 + 2), the same x that MakeFloorEffectOnCoast2
        /// samples for the floor.
        /// </summary>
        private void InitializeCoast2()
        {
            StagePlayer.Inst.MinCameraY = -64;
            StagePlayer.Inst.MaxCameraY = 32;
            StagePlayer.Inst.CameraVerticalAligmentOffset = -8;
            GameField.Inst.ExtraEffectProvider = MakeFloorEffectOnCoast2;
            GameField.Inst.ClampAltitudeRight = 352 + 2;
            Cutscene.Helper h = new Cutscene.Helper();
            h.CameraOffsetDisplace(64, -64 - 136, 0f, true, null);
            h.PlayerSetVisible(h.P1, false);
            h.PlayerSetVisible(h.P2, false);
            h.PlayerSetVisible(h.P3, false);
            h.CameraOffsetRestore(4f, Interpolation.EaseOutQuad, false);
            h.MakePlayersEnterFromSide(
                false, false, 0f,
                () =>
                {
                    h.PlayerSetVisible(h.P1, true);
                    h.PlayerSetVisible(h.P2, true);
                    h.PlayerSetVisible(h.P3, true);
                });
            h.PassiveModeDisable();
            h.End();
        }

        /// <summary>
        /// Uses sand effects when y is greater than the floor sampled at x 354, z 0, plus 8, and
        /// default effects otherwise. For example, with that floor at 100, y = 109 gives sand and y
        /// = 108 gives default.
        /// </summary>
        private bool MakeFloorEffectOnCoast2(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            if (y > GameField.Inst.GetFloorAt(352 + 2, 0) + 8)
            {
                return Commands.MakeFloorEffectOnSand(effectType, who, x, y, z, direction);
            }
            return Commands.MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
        }

        private void UpdateCoast2(float aDelta)
        {
            // The splash only restarts when it exists and has ended, so it loops until BackSplash
            // clears the flag.
            if (mCoast2StartBubbling && mTempAnimator != null && mTempAnimator.IsEndOfPlaying)
            {
                mTempAnimator.Play();
                // GetIntBetween(-8, 8) gives each new splash a fresh random offset on both axes.
                mCoast2BubblingOffset.X = Rnd.Inst.GetIntBetween(-8, 8);
                mCoast2BubblingOffset.Y = Rnd.Inst.GetIntBetween(-8, 8);
                Commands.PlaySound(Assets.SND_WATER_WAVE_STEP);
            }
            if (mCoast2SurfLeave)
            {
                // True on frames where the 1/15-second loop over mTime fires. It gates the wave
                // spawns so they do not appear every frame.
                bool makeEf = MathBasics.PassedTimeLoop(mTime, aDelta, 1.0f / 15f);
                for (int i = 0; i < 3; i++)
                {
                    GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);
                    if (p != null)
                    {
                        // The flag is set again every frame for each present player, not only
                        // once.
                        p.SetFlag("_ignore_camera_limits", true);
                        if (makeEf)
                        {
                            // Two waves are spawned 8 back on x, at z - 8 and z + 8, one on each
                            // side of the player.
                            Data.Code.Effects.CreateAnimEffect("water_surf_wave", p.IntX - 8, p.IntY, p.IntZ - 8);
                            Data.Code.Effects.CreateAnimEffect("water_surf_wave", p.IntX - 8, p.IntY, p.IntZ + 8);
                        }
                        // The force shrinks by 200 per slot: 1800, 1600 and 1400 for slots 0, 1
                        // and 2.
                        p.ApplyForce(1800 - i * 200, 0, 0);
                    }
                }
            }
        }

        private void PerformCoast2Event(int aIndex)
        {
            // Only index 0 has a scene. Any other index does nothing.
            switch (aIndex)
            {
                case 0: DoCoast2PreBoss(); break;
            }
        }

        private void DoCoast2PreBoss()
        {
            Cutscene.Helper h = new Cutscene.Helper();
            // The entry lock lasts through the approach and is released just after the tiny splash
            // starts and the player reacts, before the boss appears.
            h.NewEntriesLock();
            // LANDED DEMON //
            h.WaitUntilNoEnemies();
            h.WaitBeforeEnterPassiveMode();
            h.WaitUntilAllPlayersReady();
            h.MusicalEvent("pre_boss");
            // 1/2
            h.PlayerAdvanceToNextLimit(h.P1, 0.65f, 0.2f, false);
            h.PlayerAdvanceToNextLimit(h.P2, 0.5f , 0.05f, false);
            h.PlayerAdvanceToNextLimit(h.P3, 0.4f , 0.30f, false);
            // 3/4
            h.CameraOffsetDisplace(0, -32, 2, true, null);
            // - STAND
            h.Do(StartBubbling);
            // The StartBubbling step just before this wait starts the looping tiny splash that
            // marks where the boss will surface.
            h.WaitUntilAllPlayersReady();
            h.PlayerTalk(h.P1, "?", true, true, 0, 0, 1);
            h.NewEntriesUnlock();
            h.Wait(0.95f);
            // - JUMP
            h.Do(Flash);
            // Aliases for the three turtle actors. The first is bound by type and index 0 right
            // after the flash. The other two are bound only after the players have turned around.
            const string BOSS1 = "boss1";
            const string BOSS2 = "boss2";
            const string BOSS3 = "boss3";
            h.WaitUntilAssignEnemyByType(BOSS1, "turtle", 0);
            h.ActorFaceLeft(BOSS1);
            h.Do(BackSplash);
            h.MusicalEvent("boss_jump");
            h.CameraOffsetRestore(1f, null, false);
            h.PlayerTalk(h.P1, "^\\0!?", false, false, 0, 0, 1);
            h.Wait(1f);
            h.PlayerFaceLeft(h.P1);
            h.Wait(0.1f);
            h.PlayerFaceLeft(h.P2);
            h.Wait(0.1f);
            h.PlayerFaceLeft(h.P3);
            h.Wait(0.75f);
            h.PlayerFaceRight(h.P1);
            // - BOMB
            h.WaitUntilAssignEnemyByType(BOSS2, "turtle", 1);
            h.WaitUntilAssignEnemyByType(BOSS3, "turtle", 2);
            // Each boss gets extra life scaled by character amount, boss registration and both
            // flags before the opening line. All three stay addressed by alias after death, since
            // the after-fight steps warp them again.
            h.ActorIncrementLifeByCharacterAmount(BOSS1, 100);
            h.ActorIncrementLifeByCharacterAmount(BOSS2, 100);
            h.ActorIncrementLifeByCharacterAmount(BOSS3, 100);
            h.ActorRegisterAsBoss(BOSS1);
            h.ActorRegisterAsBoss(BOSS2);
            h.ActorRegisterAsBoss(BOSS3);
            h.ActorFlagEnable(BOSS1, "_keep_corpse");
            h.ActorFlagEnable(BOSS2, "_keep_corpse");
            h.ActorFlagEnable(BOSS3, "_keep_corpse");
            h.ActorFlagEnable(BOSS1, "_something_to_do");
            h.ActorFlagEnable(BOSS2, "_something_to_do");
            h.ActorFlagEnable(BOSS3, "_something_to_do");
            h.WaitUntilActorReady(BOSS1);
            // This condition is checked while the scene is being built. It picks the plural or the
            // singular wording of the same line.
            if (h.MoreThanOnePlayer)
            {
                h.ActorTalk(BOSS1, "Ahora conocerán el PODER RADICAL de los... ¡BATTLE-TURTLES!", true, true, 0, 0, 1);
            }
            else
            {
                h.ActorTalk(BOSS1, "Ahora conocerás el PODER RADICAL de los... ¡BATTLE-TURTLES!", true, true, 0, 0, 1);
            }
            h.PassiveModeDisable();
            // - FIGHT
            h.MusicalEvent("boss_fight");
            // All three deaths are awaited before the win and stage-clear steps run.
            h.WaitUntilActorDead(BOSS1);
            h.WaitUntilActorDead(BOSS2);
            h.WaitUntilActorDead(BOSS3);
            h.WinBossBattle(false);
            h.ShowStageClear(false, new string[0]);
            h.WaitUntilAllPlayersReady();
            // AFTER FIGHT
            h.MusicalEvent("start_talk");
            // The scene is rearranged behind the fade. The camera is locked, and players and
            // bosses are warped to fractions of the screen with set facings before the fade-in.
            h.FadeOut();
            h.CameraLock();
            h.PlayerWarpToScreenZone(h.P1, 0.5f, 0.25f, FacingDirection.LEFT);
            h.PlayerWarpToScreenZone(h.P2, 0.75f, 0.05f, FacingDirection.LEFT);
            h.PlayerWarpToScreenZone(h.P3, 0.625f, 0.45f, FacingDirection.LEFT);
            h.ActorWarpToScreenZone(BOSS1, 0.25f, 0.4f, FacingDirection.RIGHT);
            h.ActorWarpToScreenZone(BOSS2, 0.45f, 0.05f, FacingDirection.RIGHT);
            h.ActorWarpToScreenZone(BOSS3, 0.75f, 0.8f, FacingDirection.LEFT);
            h.FadeIn();
            if (h.MoreThanOnePlayer)
            {
                h.ActorTalk(BOSS1, "Ok... ustedes ganan.#Solo... por favor, no se lleven nuestras tablas de surfear.", true, true, 0, -8, -1);
            }
            else
            {
                h.ActorTalk(BOSS1, "Ok... tú ganas.#Solo... por favor, no te lleves nuestras tablas de surfear.", true, true, 0, -8, -1);
            }

            // At most one of these characters reacts, the first found in this order. With none
            // present, the scene goes straight to the destination change.
            if (h.IsGalThere)
            {
                h.PlayerFaceRight(h.GAL);
                h.PlayerTalk(h.GAL, "¿Hmmm?... ¡Buena idea, colega!", true, false, 0 , 0 , 1);
                h.Wait(0.75f);
                h.PlayerFaceAnother(h.GAL, BOSS1, true);
                h.WaitForTextDissappear();
            }
            else if (h.IsMasterThere)
            {
                h.PlayerFaceAnother(h.MASTER, BOSS1, true);
                h.PlayerTalk(h.MASTER, "No te preocupes, no me las llevaré... ellas me llevarán a mí.", true, false, 0, 0, 1);
                h.Wait(0.75f);
                h.PlayerFaceRight(h.MASTER);
                h.WaitForTextDissappear();
            }
            else if (h.IsMinotaurThere)
            {
                h.PlayerFaceRight(h.MINOTAUR);
                h.PlayerTalk(h.MINOTAUR, "Lo siento, pero debo continuar.", true, true, 0, 0, 1);
            }
            // The destination becomes the surfing section before the walk to the boards.
            h.SetFinalDestination("beach_surfing");
            h.WaitUntilAllPlayersReady();
            h.MusicalEvent("end_scene");
            h.CameraUnlock();
            h.ForceFreeCameraEnable();
            // Free camera is forced on, so the walk spots and later pans are not held by the
            // locked view.
            h.PlayerWalkToCustomSpot(h.P1, 0, 0, 0);
            h.PlayerWalkToCustomSpot(h.P2, 0, -32, -32);
            h.PlayerWalkToCustomSpot(h.P3, 0, -24 + 40, 48);
            h.CameraOffsetDisplace(64, 32, 2, false, null);
            h.WaitUntilAllPlayersReady();
            h.Wait(1f);
            h.MusicalEvent("jump_on_table");
            // Each player in turn requests jump_forward, and after a zero-length wait
            // SetJumpOnTable replaces their velocity. The three jumps are spaced 0.5 s apart.
            h.PlayerRequestState(h.P1, "jump_forward");
            h.Wait(0);
            h.PlayerDoSomething(h.P1, SetJumpOnTable);
            h.Wait(0.5f);
            h.PlayerRequestState(h.P2, "jump_forward");
            h.Wait(0);
            h.PlayerDoSomething(h.P2, SetJumpOnTable);
            h.Wait(0.5f);
            h.PlayerRequestState(h.P3, "jump_forward");
            h.Wait(0);
            h.PlayerDoSomething(h.P3, SetJumpOnTable);
            h.WaitUntilAllPlayersReady();
            // Flipping the surf-leave flag here makes UpdateCoast2 start pushing the players and
            // spawning waves.
            h.Do(MakeSurfLeave);
            h.MusicalEvent("surfing");
            // - SURF START;
            h.CameraOffsetDisplace(800, 0, 2f, false, null);
            h.Wait(0.5f);
            h.CameraOffsetDisplace(0, 64, 2f, false, null);
            h.CameraOffsetDisplace(0, -264, 3f, false, null);
            h.CameraOffsetDisplace(800, 0, 5f, false, null);
            h.Do(SurfSound);
            h.MusicalEvent("fade_out");
            h.FadeOutSlow();
            h.EndStage();
        }

        /// <summary>
        /// Turns the loop on and plays the tiny splash. An animator left from an earlier call is
        /// reused rather than replaced.
        /// </summary>
        private void StartBubbling()
        {
            mCoast2StartBubbling = true;
            if (mTempAnimator == null)
            {
                mTempAnimator = new CharAnimator();
            }
            mTempAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get("effects").GetAnim("water_splash_tiny"));
            Commands.PlaySound(Assets.SND_WATER_WAVE_LAND);
        }

        private void Coast2FinalCutscene()
        {
            
        }

        private void SurfSound()
        {
            // Both surf sound helpers layer a water sound with two flame-thrower sounds, passing
            // different argument pairs.
            Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.5f, 0.25f);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 1f, 0.25f);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 0.5f, 0.5f);
        }

        private void MakeSurfLeave()
        {
            mCoast2SurfLeave = true;
            Commands.PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, 0.25f);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 0.75f, 0.25f);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 0.25f, 0.5f);
        }

        /// <summary>
        /// Fixed launch velocity of (110, -260, 0). Each player jumps with the same values, with z
        /// velocity cleared.
        /// </summary>
        private void SetJumpOnTable(GameCharacter ch)
        {
            ch.SetVelX(110f);
            ch.SetVelY(-260f);
            ch.SetVelZ(0f);
        }

        private void Flash()
        {
            // Full white additive flash, used just before the first turtle is bound.
            GameField.Inst.MakeFlash(Palette.WHITE, BLEND_MODE.ADD, 1f, 4f);
        }

        /// <summary>
        /// Clears bubbling first, so UpdateCoast2 stops restarting splashes and the draw drops the
        /// random offset. The big splash then plays once from the same animator.
        /// </summary>
        private void BackSplash()
        {
            if (mTempAnimator == null)
            {
                mTempAnimator = new CharAnimator();
            }
            mCoast2StartBubbling = false;
            mTempAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get("effects").GetAnim("water_splash_big"));
            Commands.PlaySound(Assets.SND_WATER_WAVE_LAND);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 0.5f, 2f);
            Commands.PlaySound(Assets.SND_FLAME_THROWER, 0.5f, 0.5f);
        }

        /// <summary>
        /// Event 0 has a fixed name. Any other index is reported with its number appended.
        /// </summary>
        private string GetCoast2EventName(int aIndex)
        {
            switch (aIndex)
            {
                case 0: return "PRE BOSS";
                default: return "UNKNOW " + aIndex;
            }
        }

        private void DrawCoast2CustomSample(Painter g, int id, Vector2D pos, Color c, float a)
        {
            // Sample 0 draws one surf table for each present player, using that character's own
            // surf_table image.
            if (id == 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    GameCharacter p = StagePlayer.Inst.GetPlayerByIndex(i);
                    if (p != null)
                    {
                        Image img = p.ImageLibrary.GetImage("surf_table");
                        if (img != null)
                        {
                            
                            if (mCoast2SurfLeave)
                            {
                                // After surf leave, the table follows its player. The position is
                                // projected with perspective, then the camera position and camera
                                // offset are subtracted to give screen coordinates.
                                Vector3D wPos = p.Position;
                                Coord2D gPos = GameField.Perspective(wPos.ToCoord3DRounded());
                                gPos.X -= GameField.Inst.Camera.X;
                                gPos.Y -= GameField.Inst.Camera.Y;
                                gPos.X -= GameField.Inst.CameraOffsetX;
                                gPos.Y -= GameField.Inst.CameraOffsetY;
                                // A bob of at most 1 unit, phase-shifted by the slot index so the
                                // boards do not move in step.
                                gPos.Y += MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(mTime + i, 1f)) * 1f);
                                g.DrawImage(img, gPos.X, gPos.Y);
                            }
                            else
                            {
                                // Before surf leave, the tables sit around the sample position
                                // with offsets (16, 0), (-16, -16) and (0, 24) for slots 0, 1 and
                                // 2.
                                Coord2D offset = Coord2D.Zero;
                                if (i == 0) offset.X = 16;
                                else if (i == 1) { offset.X = -16; offset.Y = -16; }
                                else if (i == 2) { offset.X = 0; offset.Y = 24; }
                                // The resting bob is twice as large (±2) as while surfing, and
                                // also offset per slot by adding i to mTime.
                                offset.Y += MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(mTime + i, 1f)) * 2f);
                                g.DrawImage(img, pos.X + offset.X, pos.Y + offset.Y);
                            }
                        }
                    }
                }
            }
            else if (id == 1)
            {
                // Sample 1 draws the splash only while it is playing, at rounded coordinates,
                // using the sample's colour and alpha.
                if (mTempAnimator != null && !mTempAnimator.IsEndOfPlaying)
                {
                    if (mCoast2StartBubbling)
                    {
                        pos += mCoast2BubblingOffset.ToVector2D();
                    }
                    mTempAnimator.CurrentFrame.DrawOptimized(g, MathBasics.Round(pos.X), MathBasics.Round(pos.Y), 1f, 1f, c, a);
                }
            }
            else if (id == 2)
            {
                // Smoothing is switched on only around these draws and switched off again after
                // the loop.
                g.AddSmoothingChange(true);
                for (int i = 0; i < 3; i++)
                {
                    if (StagePlayer.Inst.GetPlayerByIndex(i) == null)
                    {
                        // Sample 2 draws a turtle's board for each empty player slot. The library
                        // name is "turtle" for slot 0, "turtle_c2" for slot 1 and "turtle_c3" for
                        // slot 2, and each board is shifted 16 to the left per slot.
                        Image img = ImageLibraryCollections.Inst.Get("turtle" + (i != 0 ? "_c" + (i + 1) : "")).GetImage("surf_table");
                        g.DrawImage(img, pos.X - i * 16, pos.Y, 1f, 1, -MathBasics.PI / 4f, Palette.WHITE, 1);
                    }
                }
                
                g.AddSmoothingChange(false);
            }
        }

        #endregion
    }
}
