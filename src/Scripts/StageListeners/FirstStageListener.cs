
/*
 * Scripts the first stage. Initialize sets up the camera, background and corpses, and resets the
 * elapsed-time counter and the explosion flag that Update reads each frame to animate the
 * background colour, layers and camera offset. Numbered stage events, custom spots and warps map
 * to cutscene sequences built with Cutscene.Helper and to display names. The intro sequence sets
 * the explosion flag from a queued callback, which switches Update from a plain white background
 * to a pulsing one. The integer constants at the top are the shared keys for events and spot ids.
 */
using BeatEmUpGame.Data;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using DorteRia;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class FirstStageListener : StagePlayer.Listener
    {
        /// <summary>
        /// Spot ids are compared against CustomSpot.Id and are passed to GetFirstCustomSpot.
        /// </summary>
        const int SPOT_EXIT = 0;
        const int SPOT_COVER = 1;
        const int SPOT_CORPSE_A = 2;
        const int SPOT_CORPSE_B = 3;
        const int SPOT_WINDOW = 4;

        /// <summary>
        /// Event indices are dispatched by PerformEvent and labelled by GetEventName, so both
        /// switches must cover the same values.
        /// </summary>
        const int EV_INTRO = 0;
        const int EV_LEAVE = 1;
        const int EV_NPC_ESCAPE_1 = 2;
        const int EV_NPC_ESCAPE_2 = 3;
        const int EV_NPC_ESCAPE_3 = 4;
        const int EV_WINDOW_EXPLODE = 5;

        /// <summary>
        /// This value is shared by Update's camera curve and DoRealEntrance's waits, so changing it
        /// moves both the camera motion and the explosion cue.
        /// </summary>
        const float WAIT_FOR_FIRST_CAMERA_MOVE = 6f;
        const float FAST_CAMERA_MOVE_DURATION = 2f;

        /// <summary>
        /// Seconds accumulated by Update since Initialize zeroed it.
        /// </summary>
        float mTime = 0;
        bool mWin;
        /// <summary>
        /// The intro callback sets this flag, and Update then stops painting the background white
        /// and pulses it instead.
        /// </summary>
        bool mBombExplodes;
        int levelAdjust;

        public override void Initialize()
        {
            mBombExplodes = false;
            GameField.Inst.BackgroundPostEffect = GameField.BG_EFFECT.NONE;

            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;

            GameField.Inst.CameraOffsetY = -240;

            mTime = 0;
            mWin = false;
            // Only the first spot with the COVER id is used, and its X and Z position the border
            // cut.
            StageData.CustomSpot cover = StagePlayer.Inst.GetFirstCustomSpot(SPOT_COVER);

            GameField.Inst.SetBorderCut(cover.X, cover.Z, 1);

            Cutscene.Helper cs = new Cutscene.Helper();
            cs.MusicalEvent("start");
            // Every custom spot is scanned. Each CORPSE_A spot gets a MAN corpse with argument 0
            // and each CORPSE_B spot gets a SLAVEGIRL corpse with argument 2. Duplicate ids
            // produce one corpse per spot, and spots with other ids are ignored.
            foreach (StageData.CustomSpot i in StagePlayer.Inst.Data.CustomSpots)
            {
                if (i.Id == SPOT_CORPSE_A)
                    cs.CreateCorpse(Constants.CHARACTER_TYPE.MAN, 0, i, true);
                if (i.Id == SPOT_CORPSE_B)
                    cs.CreateCorpse(Constants.CHARACTER_TYPE.SLAVEGIRL, 2, i, true);
            }
            cs.End();
        }

        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
        }

        public override void Update(float aDelta)
        {
            mTime += aDelta;
            if(mBombExplodes)
            {
                // (mTime % 1) * 2π * 12 completes 12 sine cycles per second, and 0.5 + sin * 0.5
                // maps the sine to a 0 to 1 blend weight. For example, at mTime = 1/48 s the sine
                // is 1, so the weight is 1.
                GameField.Inst.BgColor = Color.BlendTint(new Color(255, 255, 0), new Color(255, 15, 0), 0.5f + MathBasics.Sin((mTime % 1f) * MathBasics.TWO_PI * 12) * 0.5f);
            }
            else
                GameField.Inst.BgColor = Palette.WHITE;
            // Group control 1's alpha comes from mTime through GetValuePortion with bounds 8 and
            // 10, then eased by EaseInOutQuad.
            GameField.Inst.Background.GroupControls[1].Alpha = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mTime, 8f, 10f));

            // The slope is only written during the first 8 seconds. For example, at 2.5 s x = 150,
            // giving a slope of 150 and an offset of -150. After 8 seconds the last value written,
            // about 480, stays in place.
            if(mTime < 8)
            {
                int x = MathBasics.Round(mTime * 60);
                GameField.Inst.Background.GroupControls[15].SlopeH = x;
                GameField.Inst.Background.GroupControls[15].OffsetX = -x;
                GameField.Inst.Background.GroupControls[15].Tint = new Color(8, 32, 64);
            }

            // The offset is a linear term scaled by -30 (bounds 6 and 0) plus an eased term scaled
            // by -260 (bounds 8 and 6). It overwrites the -240 set in Initialize from the first
            // Update onward.
            GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.GetValuePortion(mTime, WAIT_FOR_FIRST_CAMERA_MOVE, 0f) * -30f + Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mTime, 8, WAIT_FOR_FIRST_CAMERA_MOVE)) * -260);
        }

        public override void PerformEvent(int aIndex)
        {
            // An index without a case does nothing here.
            switch (aIndex)
            {
                case EV_INTRO:
                    DoRealEntrance();
                    break;
                case EV_LEAVE:
                    DoLeave();
                    break;
                case EV_NPC_ESCAPE_1:
                    DoNpcEscape(true, 1);
                    break;
                case EV_NPC_ESCAPE_2:
                    DoNpcEscape(false, 1);
                    break;
                case EV_NPC_ESCAPE_3:
                    DoNpcEscape(true, 3);
                    break;
                case EV_WINDOW_EXPLODE:
                    DoWindowExplode();
                    break;
            }
        }
        private void DoWindowExplode()
        {
            // If the stage has no WINDOW spot, the event has no effect at all.
            StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(SPOT_WINDOW);
            if (spot != null)
            {
                Commands.PlaySound(Assets.SND_BROKEN_WINDOW, 1, 1);
                int y = GameField.Inst.GetFloorAt(spot.X, spot.Z);
                // The effect is placed at the floor height at the spot minus the spot's altitude.
                Code.Effects.CreateParticleEffect("breaking_window", spot.X, y - spot.Altitude, spot.Z, 0, 1);

                GameField.Inst.MakeBackFlash(Palette.WHITE, BLEND_MODE.ADD, 0.75f, 8);
                GameField.Inst.ShakeWorld(0.25f);
            }
        }
        private void DoLeave()
        {
            // The exit sequence sets the next destination first, locks the bounds and waits until
            // there are no enemies and every player is ready. Players then walk to their spots,
            // the camera switches to lead mode and the bounds are unlocked. The players leave 0.2
            // s apart before the fade and EndStage.
            Cutscene.Helper cs = new Cutscene.Helper();

            cs.SetFinalDestination("warehouse_on_fire_2", Commands.TransitionPaperQuads);
            cs.BoundsLock();

            cs.Wait(0.5f);
            cs.WaitUntilNoEnemies();
            cs.WaitBeforeEnterPassiveMode();
            cs.WaitUntilAllPlayersReady();

            cs.MusicalEvent("end_cutscene");

            cs.PlayerWalkToCustomSpot(cs.P1, 0, 0, 0, -1);
            cs.PlayerWalkToCustomSpot(cs.P2, 0, -48, -16, 1);
            cs.PlayerWalkToCustomSpot(cs.P3, 0, -96, 16, 1);
            cs.CameraModeSetLead();

            cs.BoundsUnlock();

            cs.WaitUntilPlayerReady(cs.P1);
            cs.MusicalEvent("leave");
            cs.Wait(1f);
            cs.WaitUntilAllActorsReady();
            cs.PlayerLeaveScreen(cs.P1, true);
            cs.Wait(0.2f);
            cs.PlayerLeaveScreen(cs.P2, true);
            cs.Wait(0.2f);
            cs.PlayerLeaveScreen(cs.P3, true);

            cs.Wait(0.5f);
            cs.FadeOut();
            cs.EndStage();
        }
        /// <summary>
        /// Any index other than the six events falls back to the base class.
        /// </summary>
        public override string GetEventName(int aIndex)
        {
            switch (aIndex)
            {
                case EV_INTRO:
                    return "INTRO";
                case EV_LEAVE:
                    return "LEAVE";

                case EV_NPC_ESCAPE_1:
                    return "NPC_ESCAPE_A";
                case EV_NPC_ESCAPE_2:
                    return "NPC_ESCAPE_B";
                case EV_NPC_ESCAPE_3:
                    return "NPC_ESCAPE_C";

                case EV_WINDOW_EXPLODE:
                    return "WINDOW_EXPLODE";
            }

            return base.GetEventName(aIndex);
        }

        int rAdjust = 100;
        int gAdjust = 100;
        int bAdjust = 100;

        /// <summary>
        /// Passive mode is enabled immediately, outside the helper. It is only turned off later
        /// when the queued PassiveModeDisable step runs.
        /// </summary>
        private void DoRealEntrance()
        {
            StagePlayer.Inst.EnablePassiveMode();
            string boss = "boss";
            Cutscene.Helper cs = new Cutscene.Helper();
            string act1 = "ex1";
            string act2 = "ex2";
            string act3 = "ex3";
            string act4 = "ex4";
            cs.SpawnActorNonParticipative(boss, "generaltiger", "stand", false, 0.75f, 0, 0.25f);
            cs.ActorRequestStateLiteral(boss, "GENERALTIGER_FIRST_CUTSCENE_ENTRANCE");

            // Four escapees are spawned with skin suffixes c2, c2, c3 and c4.
            cs.SpawnActorNonParticipative(act1, "slavegirl", "stand", false, 0.87f, 0, 0.5f, "c2");
            cs.SpawnActorNonParticipative(act2, "man", "stand", false, 0.76f, 0, 0.2f, "c2");
            cs.SpawnActorNonParticipative(act3, "slavegirl", "stand", false, 0.9f, 0, 0.75f, "c3");
            cs.SpawnActorNonParticipative(act4, "slavegirl", "stand", false, 0.6f, 0, 0.75f, "c4");

            float showTitleTime = 2f;
            cs.Wait(showTitleTime);
            cs.ShowStageTitle(false);
            // This waits 6 - (2 + 1) = 3 s, so the explosion callback follows 5 s of queued
            // waiting after the sequence starts.
            cs.Wait(WAIT_FOR_FIRST_CAMERA_MOVE - (showTitleTime + 1));
            // Besides the flashes and sounds, this callback sets the fire post effect, replacing
            // the NONE set in Initialize, and sets mBombExplodes so Update starts the pulsing
            // colour.
            cs.Do(() => {
                Code.Effects.ShakeScreenBombPower();
                Commands.PlaySound(Assets.SND_DOOR_BREAK, 1, 0.5f);
                Commands.PlaySound(Assets.SND_DRUM_BREAK, 1, 0.25f);
                Commands.PlaySound(Assets.SND_PUNCH_4, 1, 0.75f);
                Commands.PlaySound(Assets.SND_PUNCH_4, 1, 0.5f);
                Commands.PlaySound(Assets.SND_PUNCH_4, 1, 0.25f);
                Commands.PlaySound(Assets.SND_FINAL_KICK, 0.75f, 0.25f);
                Commands.PlaySound(Assets.SND_FINAL_KICK_2, 0.75f, 0.25f);
                Commands.PlaySound(Assets.SND_CONCRETE_IMPACT, 1f, 1f);
                Commands.PlaySound(Assets.SND_SHOTGUN_01, 1, 0.5f);
                GameField.Inst.MakeFlash(Palette.YELLOW, BLEND_MODE.ADD, 0.5f, 4);
                GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.ADD, 0.25f, 1, 0.1f);
                GameField.Inst.BackgroundPostEffect = GameField.BG_EFFECT.FIRE;
                mBombExplodes = true;
            });
            cs.Wait(0.1f);
            cs.Do(() => GameField.Inst.MakeFlash(Palette.ORANGE, BLEND_MODE.ADD, 0.75f, 1f));
            cs.MusicalEvent("first_explosion");
            cs.Wait(1);
            cs.ActorWalkToScreenZone(act1, -0.25f, 0.5f, 0);
            cs.ActorWalkToScreenZone(act2, -0.25f, 0.8f, 0);
            cs.ActorWalkToScreenZone(act3, -0.25f, 0.9f, 0);
            cs.ActorWalkToScreenZone(act4, -0.25f, 0.85f, 0);
            // Only act1 to act3 get a custom escaping animation, so act4 walks with its default
            // one.
            cs.ActorSetCustomSpeed(act1, 0.85f);
            cs.ActorSetCustomSpeed(act2, 0.95f);
            cs.ActorSetCustomSpeed(act3, 1f);
            cs.ActorSetCustomSpeed(act4, 0.75f);
            cs.ActorSetCustomAnim(act1, "escaping_2");
            cs.ActorSetCustomAnim(act2, "escaping");
            cs.ActorSetCustomAnim(act3, "escaping");
            cs.SoundPlay(Assets.VOICE_GIRL_SCREAM, 0.5f, 1f);
            cs.Wait(0.2f);
            cs.SoundPlay(Assets.VOICE_WOMAN_SCREAM, 0.5f, 1f);
            cs.Wait(0.2f);
            cs.SoundPlay(Assets.VOICE_MAN_SCREAM_01, 0.75f, 0.95f);
            cs.Wait(1f);
            cs.ActorTalk(boss, "Rápido, no los dejen escapar.", true, true);
            cs.ActorTalk(boss, "^\\1¡Mátenlos a todos!", true, true);
            cs.ActorRequestStateLiteral(boss, "GENERALTIGER_FIRST_CUTSCENE_LEAVE");
            // Play resumes before the escapees finish walking. Each escapee is destroyed in turn
            // once it reports ready, in the order act1 to act4.
            cs.PassiveModeDisable();
            cs.MusicalEvent("start_action");
            cs.EarnTips(Constants.TIP.BASIC_ESCAPE_ATTACKS, Constants.TIP.BASIC_MOVEMENT_RULES, Constants.TIP.TARGET_THROW);
            cs.WaitUntilActorReady(act1);
            cs.ActorDestroy(act1);
            cs.WaitUntilActorReady(act2);
            cs.ActorDestroy(act2);
            cs.WaitUntilActorReady(act3);
            cs.ActorDestroy(act3);
            cs.WaitUntilActorReady(act4);
            cs.ActorDestroy(act4);
            cs.End();
        }
        /// <summary>
        /// The girl flag selects the slavegirl model, the escaping_2 animation and a woman's
        /// scream, otherwise man, escaping and a boy's scream. skinIndex 0 gives no skin, otherwise
        /// "c" + (skinIndex + 1), so the events' values 1 and 3 give "c2" and "c4".
        /// </summary>
        private void DoNpcEscape(bool girl, int skinIndex)
        {
            Cutscene.Helper cs = new Cutscene.Helper();
            string act = "npc";
            cs.SpawnActorNonParticipative(act, girl ? "slavegirl" : "man", "stand", false, 1.25f, 0, 0.75f, skinIndex == 0 ? null : ("c" + (skinIndex + 1)));
            cs.ActorLeaveScreen(act, false);
            cs.ActorSetCustomAnim(act, girl ? "escaping_2" : "escaping");
            cs.Wait(0.75f);
            if (girl)
                cs.SoundPlay(Assets.VOICE_WOMAN_SCREAM, 0.5f, 1f);
            else
                cs.SoundPlay(Assets.VOICE_BOY_SCREAM, 0.75f, 0.95f);
            cs.WaitUntilActorReady(act);
            cs.ActorDestroy(act);
            cs.End();
        }
        public override string GetWarpName(int aIndex)
        {
            // Only warp 0 has its own name, and other indices use the base name.
            if (aIndex == 0)
                return "<#Warp-Escape?";
            return base.GetWarpName(aIndex);
        }
        public override void PerformWarp(int aIndex, GameCharacter p)
        {
            // aIndex is not used, so every warp enters "escape_way".
            Code.Utils.EnterWarp(p, -1, true, "escape_way", null);
        }
        public override string GetCustomSpotName(int aId)
        {
            // SPOT_WINDOW has no case here and falls back to the base name.
            switch (aId)
            {
                case SPOT_EXIT:
                    return "EXIT";
                case SPOT_COVER:
                    return "COVER";
                case SPOT_CORPSE_A:
                    return "CORPSE A";
                case SPOT_CORPSE_B:
                    return "CORPSE B";
            }
            return base.GetCustomSpotName(aId);
        }
    }
}
