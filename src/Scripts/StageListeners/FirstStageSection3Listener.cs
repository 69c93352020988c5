/*
 * Scripts one stage section from start to end: an intro in which the player breaks a door, a
 * sub-boss fight, a boss fight, and an ending that branches on whether a neutral "slavegirl"
 * character survived. Initialize sets up background groups and hides the players. Update runs per
 * frame, driving camera offsets, tints and a rain and lightning storm from flags (mShowingDoor,
 * silence, startRain, stageClear) that cutscene steps flip through Do callbacks. PerformEvent
 * starts the cutscenes, which chain through Do: sub-boss intro, then DoPreBoss, then
 * GirlReleaseEvaluation and OnBossDead. Warps 0 and 1 are disabled in the intro and re-enabled
 * only in the rescue ending, where they lead to DoIgnoreHer or DoFollowHer.
 */
using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.Code;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Scripts.StageListeners {
    /// <summary>
    /// Overrides the StagePlayer.Listener hooks. Initialize and Update touch GameField and
    /// StagePlayer singletons directly, while the longer sequences are queued on Cutscene.Helper
    /// instances.
    /// </summary>
    class FirstStageSection3Listener : StagePlayer.Listener {

        /// <summary>
        /// Event indices named by GetEventName and dispatched by PerformEvent. EV_PRE_BOSS appears
        /// in neither; the pre-boss scene is reached only through the Do(DoPreBoss) step at the end
        /// of DoSubBossIntro.
        /// </summary>
        const int EV_INTRO = 0;
        const int EV_PRE_BOSS = 1;
        const int EV_SUB_BOSS_INTRO = 2;

        /// <summary>
        /// DoIntro hands this index to PlayerBreakDoor, and PerformEvent maps it to
        /// DoDoorBreakEffect, so the door-break visuals arrive through the event path instead of
        /// being called directly.
        /// </summary>
        const int EV_BREAK_DOOR=999;

        /// <summary>
        /// Custom spot ids read with GetFirstCustomSpot. SPOT_COVER places the border cut in
        /// Initialize. SPOT_DOOR is the rat's run target and the origin of the door-break effect.
        /// SPOT_BOSS_POSITION only has a name here.
        /// </summary>
        const int SPOT_COVER=0;
        const int SPOT_BOSS_POSITION = 1;
        const int SPOT_DOOR = 2;

        /// <summary>
        /// Indices into Background.GroupControls. Initialize gives each one a name and a start
        /// state, and Update animates their tint, alpha, visibility and offset.
        /// </summary>
        const int GROUP_OVERLAY=1;
        const int GROUP_DOOR=2;
        const int GROUP_RAIN = 3;
        const int GROUP_FIRE = 4;
        const int GROUP_OVERLAY_2 = 5;
        const int GROUP_LIGHTING_0 = 6;
        const int GROUP_LIGHTING_1 = 7;
        const int GROUP_SECRET_DOOR = 8;

        /// <summary>
        /// Seconds accumulated by Update from its delta. It drives the five-second camera pan-in
        /// and the background colour flicker.
        /// </summary>
        float mTime;

        /// <summary>
        /// startRain becomes true once the defeated sub-boss lies down, and from then on Update
        /// ramps the rain in. silence makes Update request musical silence every frame. storm is
        /// recomputed every frame from rain alpha and stageClear.
        /// </summary>
        bool startRain;
        bool silence;
        bool storm;

        /// <summary>
        /// Countdowns in seconds to the next soft and big lightning flash. They start at zero, so
        /// the first storm frame drives them negative and re-rolls them at once.
        /// </summary>
        float mSoftLightingTime;
        float mBigLightingTime;

        /// <summary>
        /// Resets mTime and startRain, sets camera limits, hooks the ground effect provider and
        /// selects the fire post effect. It leaves FIRE visible at alpha 1, RAIN hidden at alpha 0
        /// and SECRET DOOR hidden, which is the state Update's rain ramp and OpenSecretEntrance
        /// start from.
        /// </summary>
        public override void Initialize() {
            Commands.SetColorization(-0.75f, 1f, 1f, 1f);
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;
            GameField.Inst.WaterAlpha = 0.5f;
            // Every ground effect request now goes through EffectProviderFunction, which adds
            // water splashes only once the rain is almost fully in.
            GameField.Inst.ExtraEffectProvider = EffectProviderFunction;
            GameField.Inst.BackgroundPostEffect = GameField.BG_EFFECT.FIRE;
            mTime = 0;
            startRain = false;
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Name = "OVERLAY 1";
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Tint = Palette.WHITE;
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Alpha = 1;
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY_2].Name = "OVERLAY 2";
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY_2].Tint = Palette.WHITE;
            GameField.Inst.Background.GroupControls[GROUP_DOOR].Name = "DOOR";
            GameField.Inst.Background.GroupControls[GROUP_DOOR].Tint = Palette.WHITE;
            GameField.Inst.Background.GroupControls[GROUP_DOOR].Alpha = 1;
            GameField.Inst.Background.GroupControls[GROUP_RAIN].Name = "RAIN";
            // The rain ramp in Update adds to this alpha, so starting at 0 makes it take 5 seconds
            // to reach 1 after startRain.
            GameField.Inst.Background.GroupControls[GROUP_RAIN].Visible = false;
            GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha = 0;
            GameField.Inst.Background.GroupControls[GROUP_FIRE].Name = "FIRE";
            GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha = 1;
            GameField.Inst.Background.GroupControls[GROUP_FIRE].Visible = true;
            GameField.Inst.Background.GroupControls[GROUP_LIGHTING_0].Name = "LIGHTING 1";
            GameField.Inst.Background.GroupControls[GROUP_LIGHTING_1].Name = "LIGHTING 2";
            GameField.Inst.Background.GroupControls[GROUP_SECRET_DOOR].Name = "SECRET DOOR";
            GameField.Inst.Background.GroupControls[GROUP_SECRET_DOOR].Visible = false;
            // Cuts the field border at the cover spot's X and Z.
            StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot(SPOT_COVER);
            GameField.Inst.SetBorderCut(spot.X, spot.Z);

            // Players stay hidden through a one-shot cutscene until DoDoorBreakEffect makes them
            // visible again at the moment of the break.
            Cutscene.Helper cutscene = new Cutscene.Helper();
            cutscene.PlayerSetVisible(cutscene.P1, false);
            cutscene.PlayerSetVisible(cutscene.P2, false);
            cutscene.PlayerSetVisible(cutscene.P3, false);
            cutscene.End();
        }

        /// <summary>
        /// Returns true only when rain alpha is above 0.9, y is not less than GetFloorAt(x, z), and
        /// MakeFloorEffectOnWaterSurface returns true. Because &amp;&amp; short-circuits, the water
        /// effect command is not called at all while the rain is thinner or the point is below that
        /// floor value.
        /// </summary>
        bool EffectProviderFunction(GameField.GROUND_EFFECT_TYPE effectType, DorteRia.GameCharacter who, int x, int y, int z, int direction) {
            return GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha > 0.9f
                && y >= GameField.Inst.GetFloorAt(x,z)
                && Commands.MakeFloorEffectOnWaterSurface(effectType, who, x, y, z, direction);
        }

        /// <summary>
        /// mShowingDoor is set once by ShowDoor, queued in DoIntro. From then on Update adds every
        /// frame's delta to mShowingDoorTime.
        /// </summary>
        bool mShowingDoor;
        float mShowingDoorTime;

        void ShowDoor() {
            mShowingDoor = true;
        }

        /// <summary>
        /// Per-frame driver. It advances the timers, sets camera offsets, applies silence, tints
        /// the overlays and background, ramps rain and fire after startRain, and animates lightning
        /// and shadows while the storm is active.
        /// </summary>
        public override void Update(float aDelta) {
            mTime += aDelta;
            if (mShowingDoor) {
                mShowingDoorTime += aDelta;
            }

#region DoorShowEffect
            {
                // The door pan is eased by EaseInOutQuad over the first second of
                // mShowingDoorTime. Before ShowDoor runs, that time stays 0.
                float t = MathBasics.GetValuePortion(mShowingDoorTime, 0, 1);
                t = Interpolation.EaseInOutQuad(t);

                // This block assigns the offsets and the next block adds to them with +=.
                // Reordering the blocks, or turning these lines into +=, would drop the pan-in
                // term or let the offsets pile up across frames.
                GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(64, 0, t));
                GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Median(-8, 0, t));
            }
            {
                // A second camera term, eased by EaseOutQuad over the first 5 seconds of mTime
                // since Initialize. It is added on top of the door term.
                float t = MathBasics.GetValuePortion(mTime, 0, 5);
                t = Interpolation.EaseOutQuad(t);

                GameField.Inst.CameraOffsetX += MathBasics.Round(MathBasics.Median(128, 0, t));
                GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(0, 0, t));
            }
#endregion

            // Re-requested every frame while the flag is set. It is set by the door break and
            // cleared near the end of the intro.
            if (silence) {
                MusicPlayer.Inst.RequestSilence(0.5f);
            }

            // pct is the camera's X position measured against a 0 to 240 range. It blends overlay
            // 1 between red and white.
            float pct = MathBasics.GetValuePortion(GameField.Inst.Camera.X, 0, 240);
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY].Tint = Color.BlendTint(Palette.RED, Palette.WHITE, pct);

            // mTime % (1/15) < 1/30 picks yellow for the first half of each 1/15 s period and
            // light red for the second half. For example, at mTime 0.08 the remainder is about
            // 0.013, giving yellow, and at 0.05 it is 0.05, giving light red. The blend weight is
            // pct times (1 - fire alpha), so the flicker has zero weight while the fire is fully
            // opaque and grows as the fire fades.
            GameField.Inst.BgColor = Color.BlendTint(
                mTime % (1 / 15f) < (1 / 30f) ? Palette.YELLOW : Palette.LIGHT_RED,
                Palette.WHITE, pct*(1-GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha)
            );

            // Rain alpha rises by 0.2 per second, so it goes from 0 to 1 in 5 s. Only after it has
            // been clamped at 1 does fire alpha fall by 0.1 per second, reaching 0 about 10 s
            // later, where it is clamped again.
            if (startRain) {
                float rainAlpha = GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha;
                GameField.Inst.Background.GroupControls[GROUP_RAIN].Visible = true;
                rainAlpha += aDelta * 0.2f;
                if (rainAlpha > 1) {
                    rainAlpha = 1;

                    GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha -= aDelta*0.1f;
                    if (GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha < 0) {
                        GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha = 0;
                    }
                }
                GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha = rainAlpha;
                // The fire layer's vertical offset follows EaseInSin of (1 - fire alpha), scaled
                // by 64, so the layer shifts further as the fire fades.
                GameField.Inst.Background.GroupControls[GROUP_FIRE].AbsoluteOffsetY = Interpolation.EaseInSin(1 - GameField.Inst.Background.GroupControls[GROUP_FIRE].Alpha)*64;
            }

            // Overlay 2's tint blends between two fixed RGB colours by rain alpha, tracking the
            // rain ramp.
            GameField.Inst.Background.GroupControls[GROUP_OVERLAY_2].Tint = Color.BlendTint(new Color(223, 32, 112), new Color(128, 48, 96), GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha);

            // The storm starts once rain alpha passes 0.75, about 3.75 s after startRain when the
            // ramp begins at 0. It stops for good once OnBossDead sets stageClear.
            storm = GameField.Inst.Background.GroupControls[GROUP_RAIN].Alpha > 0.75f && !stageClear;

            if (storm) {
                // Lightning timing and sound variation draw from the stage manager's random
                // source.
                Rnd r = StagePlayer.Inst.Manager.Rnd;

                float BIG_LIGHTING_TIME = 0.25f;
                float BIG_LIGHTING_PEAK = 1f;
                // The comparison is taken before the decrement so the thunder block runs only on
                // the frame where the timer crosses BIG_LIGHTING_TIME going down. For example, a
                // timer of 0.26 with a delta of 0.02 drops to 0.24: lastBigLightning is false and
                // the timer is now at most 0.25, so the sounds play once.
                bool lastBigLightning = mBigLightingTime <= BIG_LIGHTING_TIME;
                mBigLightingTime -= aDelta;
                if (mBigLightingTime < 0) {
                    // On expiry the timer is re-rolled: with probability 0.05 it gets a short gap
                    // of 0.25 to 1 s, otherwise a gap of 3 to 10 s.
                    mBigLightingTime = r.GetBool(0.05f) ? r.GetFloatBetween(0.25f, 1f) : r.GetFloatBetween(3, 10);
                } else if (!lastBigLightning && mBigLightingTime <= BIG_LIGHTING_TIME) {
                    // Thunder is built from layered punch sounds with a randomly jittered third
                    // argument. When r.GetBool() is true, two more layers are added.
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1f, 0.25f + r.GetFloatBetween(-0.05f, 0.05f));
                    Commands.PlaySound(Assets.SND_PUNCH_1, 1f, 0.2f + r.GetFloatBetween(-0.1f, 0.1f));
                    if (r.GetBool()) {
                        Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 0.4f + r.GetFloatBetween(-0.1f, 0.1f));
                        Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1, 0.4f + r.GetFloatBetween(-0.1f, 0.1f));
                    }
                }

                // When the soft timer expires, a quiet punch sound may play. The timer is then
                // reset: with probability 0.2 to a quick 0.2 to 0.35 s, otherwise to 2 to 6 s.
                mSoftLightingTime -= aDelta;
                if (mSoftLightingTime < 0) {
                    if (r.GetBool()) {
                        Commands.PlaySound(Assets.SND_PUNCH_1, 1f, 0.125f + r.GetFloatBetween(-0.05f, 0.05f));
                    }
                    mSoftLightingTime = r.GetBool(0.2f) ? r.GetFloatBetween(0.2f, 0.35f) : r.GetFloatBetween(2, 6);
                }

                const float SOFT_LIGHTING_TIME = 0.1f;

                // softA holds during the last 0.1 s before the soft timer expires. Lighting 0's
                // alpha comes from Interpolation.Jump over that window, measured from 0.1 down to
                // 0, and is 0 outside it.
                bool softA = mSoftLightingTime < SOFT_LIGHTING_TIME;
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_0].Visible = true;
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_0].Alpha = softA
                    ? Interpolation.Jump(MathBasics.GetValuePortion(mSoftLightingTime, SOFT_LIGHTING_TIME, 0))
                    : 0;

                // Lighting 1 is hidden during any soft flash, so the two lighting groups are never
                // visible together.
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_1].Visible = !softA;

                bool bigA = mBigLightingTime < BIG_LIGHTING_TIME;
                // Only Initialize sets the FIRE post effect, so after the first big flash the
                // background post effect stays NONE for the rest of the section.
                if (bigA) {
                    GameField.Inst.BackgroundPostEffect = GameField.BG_EFFECT.NONE;
                }
                // During the final 0.25 s of the big timer, alpha is EaseOutQuad of that remaining
                // portion times the peak of 1, and 0 otherwise.
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_1].Alpha = bigA
                    ? Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mBigLightingTime, 0, BIG_LIGHTING_TIME)) * BIG_LIGHTING_PEAK
                    : 0;

                // During a soft flash the shadow scale flips to -0.25 and Y displacement turns on.
                // Shadow alpha is 1 minus the big flash alpha, so a full big flash removes shadows
                // entirely.
                GameField.Inst.ShadowScale = softA ? -0.25f : 0.25f;
                GameField.Inst.ShadowDisplacementY = softA;
                GameField.Inst.ShadowAlpha = 1 - GameField.Inst.Background.GroupControls[GROUP_LIGHTING_1].Alpha;
            } else {
                // When the storm is off, the shadow settings return to the values used outside
                // flashes and both lighting groups are hidden.
                GameField.Inst.ShadowAlpha = 1;
                GameField.Inst.ShadowScale = 0.25f;
                GameField.Inst.ShadowDisplacementY = false;
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_0].Visible = false;
                GameField.Inst.Background.GroupControls[GROUP_LIGHTING_1].Visible = false;
            }
        }

        /// <summary>
        /// Display names for this section's spot ids. Any other id falls back to the base listener.
        /// </summary>
        public override string GetCustomSpotName(int aId) {
            switch (aId) {
                case SPOT_COVER: return "COVER";
                case SPOT_BOSS_POSITION: return "BOSS POSITION";
                case SPOT_DOOR: return "DOOR";
                default: return base.GetCustomSpotName(aId);
            }
        }

        /// <summary>
        /// Only the intro and sub-boss events get names here. EV_BREAK_DOOR and other indices use
        /// the base name.
        /// </summary>
        public override string GetEventName(int aIndex) {
            switch (aIndex) {
                case EV_INTRO: return "INTRO";
                case EV_SUB_BOSS_INTRO: return "SUB BOSS INTRO";
                default: return base.GetEventName(aIndex);
            }
        }

        /// <summary>
        /// There is no default case, so an index not listed here does nothing.
        /// </summary>
        public override void PerformEvent(int aIndex) {
            switch (aIndex) {
                case EV_INTRO: DoIntro(); break;
                case EV_SUB_BOSS_INTRO: DoSubBossIntro(); break;
                case EV_BREAK_DOOR: DoDoorBreakEffect(); break;
            }
        }

        /// <summary>
        /// Each call appends a step to the helper's sequence, so every Wait/WaitUntil call holds
        /// back the steps after it. Bounds stay locked until the area is cleared and passive mode
        /// is entered, then unlock so the players can walk forward.
        /// </summary>
        void DoSubBossIntro() {
            Cutscene.Helper my = new Cutscene.Helper();

            my.BoundsLock();

            my.WaitUntilNoEnemies();
            my.WaitBeforeEnterPassiveMode();
            my.CameraModeSetLead();

            my.MusicalEvent("pre_sub_boss_walk");
            my.WaitUntilAllPlayersReady();

            my.BoundsUnlock();
            my.Wait(0.25f);

            // Each player slot gets its own advance target, spreading the players apart.
            my.PlayerAdvanceToNextLimit(my.P1, 0.5f, 0.5f, true);
            my.PlayerAdvanceToNextLimit(my.P2, 0.25f, 0.25f, true);
            my.PlayerAdvanceToNextLimit(my.P3, 0.37f, 0.75f, true);

            string girl = "leadGirl";

            // The label "leadGirl" binds to the first enemy of the LEADGIRL type. Every later step
            // addresses her through this label.
            my.WaitUntilAssignEnemyByType(girl, Constants.GetKeyName(Constants.CHARACTER_TYPE.LEADGIRL), 0);

            // Keeping the corpse, tough AI and 100 extra life make her last as a sub-boss and
            // leave her body in place for the lie-down wait below.
            my.ActorFlagEnable(girl, "_keep_corpse");
            my.ActorFlagEnable(girl, "_ai_tough");
            my.ActorIncrementLifeByCharacterAmount(girl, 100);

            my.Wait(0.2f);
            my.WaitUntilAllActorsReady();
            my.ActorAnimate(girl, "angry_start");
            my.ActorRequestCameraFocus(girl, true);
            my.ActorTalk(girl, "^\\0¡Alto!");
            my.ActorAnimate(girl, "angry_end");
            my.CameraFocusCancel();

            // Dialogue branches on who is playing: a solo minotaur, a solo gal, or any other case.
            // In the last case GetFirstAvailable picks the first of MINOTAUR, MASTER and GAL that
            // is present to answer.
            if (my.IsMinotaurMainPlayer && my.IsOnlyOnePlayer) {
                my.PlayerTalk(my.P1, "Déjame pasar, no tengo intenciones de hacerte daño.");
                my.ActorTalk(girl, "Idiota... estoy de parte de los mutantes.");
                my.ActorTalk(girl, "Desertores como tú no merecen vivir.");
            } else if (my.IsGalMainPlayer && my.IsOnlyOnePlayer) {
                my.ActorTalk(girl, "Tú no deberías estar aquí.");
                my.PlayerTalk(my.GAL, "Apártate. No te metas en esto.");
                my.ActorTalk(girl, "Ingrata... te daré tu merecido.");
            } else {
                my.ActorTalk(girl, "Simples humanos no pueden estar aquí.");
                my.PlayerTalk(my.GetFirstAvailable(my.MINOTAUR, my.MASTER, my.GAL), "¿Y qué hay de ti?");
                my.ActorTalk(girl, "Idiota... yo pertenezco a otra categoría.");
            }

            my.ActorAnimate(girl, "whip_start");
            my.MusicalEvent("sub_boss_yell");
            // The battle cry switches between plural and singular wording depending on
            // MoreThanOnePlayer.
            if (my.MoreThanOnePlayer) {
                my.ActorTalk(girl, "^\\1¡Prepárense a morir!");
            } else {
                my.ActorTalk(girl, "^\\1¡Prepárate a morir!");
            }

            my.ActorAnimate(girl, "whip_end");
            my.Wait(0.25f);

            my.CameraModeSetNormal();
            my.PassiveModeDisable();

            my.MusicalEvent("sub_boss_fight");
            my.ActorRegisterAsBoss(girl);

            my.BoundsLock();
            my.EarnTips(Constants.TIP.LONG_RANGE_SLOW_ENEMIES, Constants.TIP.BASIC_ESCAPE_ATTACKS, Constants.TIP.TARGET_THROW, Constants.TIP.BASIC_MOVEMENT_RULES);

            // Starts the reinforcement script as its own Cutscene.Helper sequence at this point,
            // with its own waits on her energy.
            my.Do(LeadGirlCallEnemies);

            my.WaitUntilActorDead(girl);
            my.MakeEffectSubBossDead();
            // Her death clears all remaining enemies, including any reinforcements that are still
            // alive.
            my.KillAllEnemies();

            my.MusicalEvent("sub_boss_defeated");
            // _something_to_do stays set while she falls and is cleared only after she has been
            // unregistered as boss.
            my.ActorFlagEnable(girl, "_something_to_do");
            my.WaitUntilActorDeadLiedown(girl);
            // Wrapping the flag change in Do makes the rain start when the sequence reaches this
            // step, after she lies down. A plain assignment would have started it as soon as
            // DoSubBossIntro was called.
            my.Do(() => {
                startRain = true;
            });
            my.ActorUnregisterAsBoss(girl);
            my.ActorFlagDisable(girl, "_something_to_do");

            my.WaitUntilNoEnemies();
            my.WaitBeforeEnterPassiveMode();
            my.BoundsUnlock();
            // The pre-boss scene is queued only after the area is clear and bounds are unlocked.
            my.Do(DoPreBoss);

            my.End();
        }

        /// <summary>
        /// Reinforcement waves tied to the lead girl's energy, waited for at 0.9, 0.75 and 0.5 in
        /// that order. Each wave waits until her call-enemies state is requested and then spawns
        /// two fast enemies at mirrored positions (0.75/0.25, 0.45/0.55, 0.05/0.95). It uses its
        /// own label "lg", since labels belong to each helper.
        /// </summary>
        void LeadGirlCallEnemies() {
            Cutscene.Helper my = new Cutscene.Helper();
            string girl = "lg";

            my.WaitUntilAssignEnemyByType(girl, "leadgirl", 0);
            my.WaitUntilActorLoseEnergy(girl, 0.9f);
            my.WaitUntilActorReady(girl);
            my.WaitUntilActorTryRequestStateLiteral(girl, "LEADGIRL_CALL_ENEMIES", true);

            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.75f);
            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.25f);

            // The taunt's wording depends on whether there is one player, and if so on whether the
            // main player is the gal.
            if (my.IsOnlyOnePlayer) {
                if (my.IsGalMainPlayer) {
                    my.ActorTalk(girl, "^\\0¡A por ella chicos!");
                } else {
                    my.ActorTalk(girl, "^\\0¡A por él chicos!");
                }
            } else {
                my.ActorTalk(girl, "^\\0¡A por ellos chicos!");
            }

            my.WaitUntilActorLoseEnergy(girl, 0.75f);
            my.WaitUntilActorTryRequestStateLiteral(girl, "LEADGIRL_CALL_ENEMIES", true);

            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.45f);
            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.55f);

            my.ActorTalk(girl, "^\\0¡Vamos, ayúdenme!");

            my.WaitUntilActorLoseEnergy(girl, 0.5f);
            my.WaitUntilActorTryRequestStateLiteral(girl, "LEADGIRL_CALL_ENEMIES", true);

            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.05f);
            my.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:stand", true, -0.1f, 0, 0.95f);

            my.ActorTalk(girl, "^\\0¡Hagan algo inútiles!");

            my.End();
        }

        /// <summary>
        /// Warps 0 and 1 are disabled here and stay off until ReactivateWarps in the rescue ending.
        /// </summary>
        void DoIntro() {
            StagePlayer.Inst.WarpDisable(0);
            StagePlayer.Inst.WarpDisable(1);

            Cutscene.Helper my = new Cutscene.Helper();

            my.MusicalEvent("start");

            string rat = "rat";
            string rat2 = "rat2";
            string boss = "boss";

            // The boss is spawned non-participative and sent into a scripted entrance state.
            // DoPreBoss later binds the "boss" label again in its own helper.
            my.SpawnActorNonParticipative(boss, "generaltiger", "stand", false, 0.8f, 0.0f, 0.125f);
            my.ActorRequestStateLiteral(boss, "GENERALTIGER_FIRST_CUTSCENE_ENTRANCE");

            // The two rats are bound by index 0 and 1. DoDoorBreakEffect binds them the same way
            // to reuse the same actors.
            my.WaitUntilAssignEnemyByType(rat, "rat", 0);
            my.WaitUntilAssignEnemyByType(rat2, "rat", 1);

            my.Wait(1);
            my.ActorTalk(boss, "^\\1¡Ustedes dos!", true, false);
            my.Wait(0.2f);
            my.ActorFaceRight(rat2);
            my.Wait(0.2f);
            my.ActorFaceRight(rat);
            my.ActorTalk(boss, "^\\1¡Cubran esta salida!", true, false);

            my.Wait(0.75f);
            // ShowDoor runs partway through the boss's line, so the door pan starts while the text
            // is still on screen.
            my.Do(ShowDoor);
            my.WaitUntilTextEnds();

            my.ActorRequestStateLiteral(boss, "GENERALTIGER_FIRST_CUTSCENE_LEAVE");
            my.ActorFaceLeft(rat);
            my.Wait(0.2f);
            my.ActorFaceLeft(rat2);
            my.Wait(0.5f);

            // An off-screen beating built from sounds and screen shakes, with the mix chosen by
            // the main player character. The minotaur variant uses the power shake. If none of the
            // three applies, the scene goes straight to the rat's run.
            if (my.IsGalMainPlayer) {
                my.SoundPlay(Assets.VOICE_GAL_ATTACK_1, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_PUNCH);
                my.Do(Effects.ShakeScreenTiny);
                my.ActorTalk(rat, "?", false, false, 16);
                my.Wait(0.1f);
                my.SoundPlay(Assets.VOICE_GAL_ATTACK_3, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_KICK);
                my.Wait(0.1f);
                my.SoundPlay(Assets.VOICE_GAL_ATTACK_4, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_FINAL_KICK);
                my.Do(Effects.ShakeScreenTiny);
                my.SoundPlay(Assets.VOICE_CAT_MEOW_1);
                my.Wait(0.1f);
            } else if (my.IsMasterMainPlayer) {
                my.SoundPlay(Assets.SND_PUNCH);
                my.Do(Effects.ShakeScreenTiny);
                my.ActorTalk(rat, "?", false, false, 16);
                my.Wait(0.1f);
                my.SoundPlay(Assets.VOICE_MASTER_ATTACK_2, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_PUNCH, 1, 0.8f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.VOICE_MASTER_ATTACK_3, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_FINAL_KICK, 1, 0.8f);
                my.Do(Effects.ShakeScreenTiny);
                my.SoundPlay(Assets.VOICE_CAT_MEOW_1);
                my.Wait(0.6f);
            } else if (my.IsMinotaurMainPlayer) {
                my.SoundPlay(Assets.VOICE_MINOTAUR_ATTACK_1, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_FINAL_PUNCH, 1, 0.8f);
                my.Do(Effects.ShakeScreenTiny);
                my.ActorTalk(rat, "?", false, false, 16);
                my.Wait(0.1f);
                my.SoundPlay(Assets.VOICE_MINOTAUR_ATTACK_2, 0.5f);
                my.Wait(0.1f);
                my.SoundPlay(Assets.SND_FINAL_KICK, 1, 0.8f);
                my.Do(Effects.ShakeScreenPower);
                my.SoundPlay(Assets.VOICE_CAT_MEOW_1);
                my.Wait(0.6f);
            }

            // The rat runs in two short relative hops and then to a point relative to SPOT_DOOR,
            // waiting until it is ready after each move.
            my.ActorRunRelative(rat, -16, 0, 0);
            my.WaitUntilActorReady(rat);
            my.Wait(0.05f);
            my.ActorRunRelative(rat, -8, 0, 0);
            my.WaitUntilActorReady(rat);
            my.Wait(0.05f);
            my.ActorRunToCustomSpot(rat, SPOT_DOOR, 32, 0, -1);
            my.WaitUntilActorReady(rat);

            my.Wait(0.2f);
            my.ActorFaceRight(rat);
            my.Wait(0.1f);
            my.ActorSetVelX(rat2, -120f);

            my.ActorTalk(rat, "^\\1!?", true, true, 16);
            // The break passes EV_BREAK_DOOR, which comes back through PerformEvent to
            // DoDoorBreakEffect.
            my.PlayerBreakDoor(my.P1, EV_BREAK_DOOR);
            my.ActorFaceLeft(rat);

            my.WaitUntilAllPlayersReady();

            // Every player slot walks 64 units along X, and the scene waits until all of them are
            // ready.
            my.PlayerWalkRelative(my.P1, 64, 0, 0, false);
            my.PlayerWalkRelative(my.P2, 64, 0, 0, false);
            my.PlayerWalkRelative(my.P3, 64, 0, 0, false);
            my.WaitUntilAllPlayersReady();

            // Clearing silence through Do ends Update's per-frame silence requests only once the
            // walk-in has finished.
            my.Do(() => {
                silence = false;
            });

            my.PassiveModeDisable();

            my.End();
        }

        /// <summary>
        /// Runs at once when the break event fires. It hides the door group, plays an echoed burst
        /// of sounds, and sets silence so Update starts requesting silence. It then queues a short
        /// helper sequence for the actors.
        /// </summary>
        void DoDoorBreakEffect() {
            GameField.Inst.Background.GroupControls[GROUP_DOOR].Alpha = 0;

            StageData.CustomSpot node = StagePlayer.Inst.GetFirstCustomSpot(SPOT_DOOR);
            Commands.SetEchoSounds();
            // Echo is turned on for the effect, voice and punch layers and turned off right after
            // them.
            Effects.MakeDoorBreakEffect(node, false);
            Commands.PlayVoice(Assets.VOICE_CAT_MEOW_1, 1f, 1.2f);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1f, 0.6f);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1f, 0.5f);
            Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 1f, 0.49f);
            silence = true;
            Commands.DisableEchoSounds();

            // Re-binds the two rats from the intro by the same indices, sends them flying, and
            // adds a lifeless NPC launched with them.
            Cutscene.Helper my = new Cutscene.Helper();

            string deadNpc = "deadNpc";
            string rat = "rat";
            string rat2 = "rat2";

            my.WaitUntilAssignEnemyByType(rat, "rat", 0);
            my.WaitUntilAssignEnemyByType(rat2, "rat", 1);
            my.ActorTalk(rat2, "^\\1!", true, false, 16);
            my.ActorSetVelX(rat2, -240f);

            my.ActorRequestState(rat, "damage_air");
            my.ActorSetFlag(rat, "_rebound");
            my.ActorSetVelX(rat, -120f);
            my.ActorSetVelY(rat, -190);

            my.SpawnNpc(deadNpc, "pugicat", "damage_air", false, 0.25f, 0.0f, 0.25f, "c2");
            // Life set to 0 right after spawning, then the NPC is launched.
            my.ActorSetLife(deadNpc, 0);
            my.ActorSetVelX(deadNpc, -170);
            my.ActorSetVelY(deadNpc, -210);

            // Undoes the hiding done in Initialize, so the players appear at the moment the door
            // breaks.
            my.PlayerSetVisible(my.P1, true);
            my.PlayerSetVisible(my.P2, true);
            my.PlayerSetVisible(my.P3, true);

            my.Wait(0.1f);
            // Slow motion starts 0.1 s into the sequence, through Do.
            my.Do(() => {
                GameField.Inst.SetSlowMotion(1.5f, 0.35f);
            });
            my.MusicalEvent("on_break_door");

            my.End();
        }

        /// <summary>
        /// The camera stays locked until no enemies remain and passive mode is on. After that,
        /// players advance and the "generaltiger" enemy is bound as "boss".
        /// </summary>
        void DoPreBoss() {
            string host = "boss";

            Cutscene.Helper my = new Cutscene.Helper();

            my.CameraLock();
            my.WaitUntilNoEnemies();
            my.PassiveModeEnable();

            my.MusicalEvent("pre_boss_walk");
            my.WaitUntilAllPlayersReady();

            my.CameraUnlock();
            my.PlayerAdvanceToNextLimit(my.P1, 0.4f, 0.5f, false);
            my.PlayerAdvanceToNextLimit(my.P2, 0.3f, 0.25f, false);
            my.PlayerAdvanceToNextLimit(my.P3, 0.2f, 0.75f, false);
            my.CameraModeSetLead();

            my.Wait(0.25f);
            my.WaitUntilAssignEnemyByType(host, "generaltiger", 0);
            my.NewEntriesLock(); // <- No more enemies while the pre boss event exist.

            my.WaitUntilAllPlayersReady();
            my.ActorFlagEnable(host, "_something_to_do");
            my.ActorFlagEnable(host, "_keep_corpse");
            my.ActorFlagEnable(host, "_ai_tough");
            // Same toughening as the sub-boss, plus _something_to_do for as long as the scripted
            // part lasts.
            my.ActorIncrementLifeByCharacterAmount(host, 100);

            my.ActorSetVelX(host, -120f);
            my.ActorRequestCameraFocus(host, true);
            my.ActorTalk(host, "^¡Atrás!");
            if (my.MoreThanOnePlayer) {
                my.ActorTalk(host, "^¡Si se acercan juro que la mataré!");
            } else {
                my.ActorTalk(host, "^¡Si te acercas juro que la mataré!");
            }
            my.CameraFocusCancel();
            my.PassiveModeDisable();

            my.CameraLock();
            // Boss registration waits on WaitUntilActorHasNotBindingEnemy for the host.
            my.WaitUntilActorHasNotBindingEnemy(host);
            my.ActorRegisterAsBoss(host);

            // GirlReleaseEvaluation runs once here, when the fight starts.
            my.Do(GirlReleaseEvaluation);
            my.MusicalEvent("boss_fight");
            my.EarnTips(Constants.TIP.LONG_RANGE_SLOW_ENEMIES, Constants.TIP.GET_UP_ATTACKS_ENEMIES, Constants.TIP.BASIC_ESCAPE_ATTACKS, Constants.TIP.WEAPON_RULES);

            // New entries stay locked from the lock above until the host reaches the 0.75 energy
            // threshold.
            my.WaitUntilActorLoseEnergy(host, 0.75f);
            my.NewEntriesUnlock();

            // After the host dies, the battle is won, stage clear is shown, and OnBossDead is
            // called.
            my.WaitUntilActorDead(host);
            my.WinBossBattle(false);
            my.ShowStageClear(false);
            my.Do(OnBossDead);

            my.End();
        }

        /// <summary>
        /// Does anything only if neutral "slavegirl" index 0 exists. It then plays a scream, shake,
        /// slow motion and kinetic lines, and runs a tiny cutscene where the boss is displaced and
        /// reacts. If the character is null, nothing happens.
        /// </summary>
        void GirlReleaseEvaluation() {
            DorteRia.GameCharacter unhappyGirl = StagePlayer.Inst.TryGetCharacterNeutral("slavegirl", 0);
            if (unhappyGirl != null) {
                Commands.PlayVoice(Assets.VOICE_WOMAN_SCREAM);
                Commands.PlaySound(Assets.SND_CUT, 1f, 0.5f);
                Commands.PlaySound(Assets.SND_FINAL_KICK, 0.5f, 0.5f);
                GameField.Inst.ShakeWorld(0.75f);
                GameField.Inst.SetSlowMotion(1.5f, 0.4f);
                GameField.Inst.MakeCineticLines(Palette.WHITE, BLEND_MODE.NORMAL, 1, 4, 1 / 15f);

                string host = "boss";
                Cutscene.Helper my = new Cutscene.Helper();
                my.WaitUntilAssignEnemyByType(host, "generaltiger", 0);
                my.ActorDisplace(host, 0, -2);
                my.ActorTalk(host, "^\\0¿¡Que!?");
                my.End();
            }
        }

        /// <summary>
        /// Set by OnBossDead. Once it is true, Update turns the storm off.
        /// </summary>
        bool stageClear=false;

        /// <summary>
        /// saved is read when OnBossDead is called, before the waits below run, so the branch
        /// reflects whether the neutral character existed at that moment.
        /// </summary>
        void OnBossDead() {
            stageClear = true;

            Cutscene.Helper my = new Cutscene.Helper();

            DorteRia.GameCharacter saved = StagePlayer.Inst.TryGetCharacterNeutral("slavegirl", 0);
            string deadBoss = "boss";
            my.WaitUntilAssignDeadEnemyByType(deadBoss, "generaltiger", 0);
            my.WaitUntilActorDeadLiedown(deadBoss);
            my.PassiveModeEnable();

            my.WaitUntilAllPlayersReady();

            if (saved == null) {
                // Path where the girl is dead: a story event is recorded, the destination becomes
                // "abandoned_city", and players and the boss are warped into screen zones during a
                // fade.
                GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.FIRST_GIRL_DEAD);

                my.SetFinalDestination("abandoned_city");
                my.FadeOut();
                my.PlayerWarpToScreenZone(my.P1, 0.5f, 0.5f, DorteRia.FacingDirection.RIGHT);
                my.PlayerWarpToScreenZone(my.P2, 0.25f, 0.25f, DorteRia.FacingDirection.RIGHT);
                my.PlayerWarpToScreenZone(my.P3, 0.35f, 0.75f, DorteRia.FacingDirection.RIGHT);
                my.ActorWarpToScreenZone(deadBoss, 0.75f, 0.2f, DorteRia.FacingDirection.LEFT);
                my.ActorAnimate(deadBoss, "defeated");
                my.ActorSetProperty(deadBoss, "_physic", "stand");
                my.MusicalEvent("boss_end_talk");
                my.FadeIn();

                my.Wait(0.5f);
                my.PlayerTalk(my.P1, "¿Eso es lo mejor que tienes?");
                my.ActorTalk(deadBoss, "Grr...");
                my.PlayerTalk(my.P1, "Ahora dime... ¿Dónde está tu líder?");
                my.ActorTalk(deadBoss, "Ja ja ja!... *cough*");

                if (my.OnlyOnePlayer) {
                    my.ActorTalk(deadBoss, "No sabes en lo que te estás metiendo...");
                } else {
                    my.ActorTalk(deadBoss, "No saben en lo que se están metiendo...");
                }

                my.ActorTalk(deadBoss, "Ya enviamos emisarios al este.");
                my.ActorTalk(deadBoss, "Él sabrá lo que hicieron. Y los aplastará a todos.");
                my.PlayerTalk(my.GetFirstAvailable(my.MINOTAUR, my.P1), "¿Así que al este eh?");

                // The checks run in order. A present minotaur gets its exchange first. Otherwise a
                // solo gal or a solo master gets their own lines. Every other case gets the group
                // lines.
                if (my.IsMinotaurThere) {
                    my.ActorTalk(deadBoss, "Das pena... un mutante como tú...");
                    my.ActorTalk(deadBoss, "Ayudando a esa maldita especie que nos torturó por tantos siglos.");
                    my.ActorTalk(deadBoss, "Debería darte vergüenza. *cough*");

                    my.PlayerTalk(my.MINOTAUR, "Las cosas no son tan simples...");
                    my.PlayerTalk(my.MINOTAUR, "Lamento que no seas capaz de ver más allá de tu odio.");
                } else if (my.OnlyOnePlayer) {
                    if (my.IsGalMainPlayer) {
                        my.ActorTalk(deadBoss, "Estúpida... solo tuviste suerte con tus trucos cobardes...");
                        my.ActorTalk(deadBoss, "Cualquiera de nosotros... podría acabar contigo... solo eres otra simple chica.");
                        my.ActorTalk(deadBoss, "^\\0¡No tienes la fuerza para vencer a nadie!... *cough*");
                        my.PlayerTalk(my.GAL, "Piensa lo que quieras idiota.");
                        my.PlayerTalk(my.GAL, "Esta \"simple chica\" le va a patear el trasero a tu adorado líder también.");
                    } else if (my.IsMasterMainPlayer) {
                        my.ActorTalk(deadBoss, "Estúpido... solo tuviste suerte por pelear como un cobarde...");
                        my.ActorTalk(deadBoss, "Pero no vas a durar mucho ninja traidor.");
                        my.ActorTalk(deadBoss, "Así como te atrapamos una vez, podemos volver a hacerlo.");
                        my.ActorTalk(deadBoss, "Y la próxima vez... no seremos tan compasivos...");

                        my.PlayerTalk(my.MASTER, "Bien... eso deja las cosas más fáciles.");
                        my.ActorTalk(deadBoss, "^!?");
                        // The master's finisher walks up to the boss and grabs it. It turns off
                        // _ai_tough and turns on _broken_body before the throw state is requested.
                        my.PlayerWalkAgainstActor(my.MASTER, deadBoss, 0, 0, 0);
                        my.WaitUntilPlayerReady(my.MASTER);
                        my.PlayerGrabActor(my.MASTER, deadBoss, "grab");
                        my.PlayerTalk(my.MASTER, "\\3Tampoco tendré piedad con quien se cruce en mi camino.");
                        my.ActorFlagDisable(deadBoss, "_ai_tough");
                        my.ActorFlagEnable(deadBoss, "_broken_body");
                        my.PlayerRequestState(my.MASTER, "grab_jump_throw");
                        my.ActorFlagDisable(deadBoss, "_something_to_do");
                        my.WaitUntilAllActorsReady();
                        my.Wait(0.5f);
                    }
                } else {
                    my.ActorTalk(deadBoss, "Estúpidos... solo tuvieron suerte con sus trucos cobardes.");
                    my.ActorTalk(deadBoss, "Un ninja traidor... y una simple chica... no...");
                    my.ActorTalk(deadBoss, "^\\0¡No tienen la fuerza para vencer a nadie!... *cough*");
                    my.PlayerTalk(my.GAL, "Ya \"probaremos suerte\" pateándole el trasero a tu querido líder.");
                    my.PlayerTalk(my.MASTER, "Espero que dé un poco más de pelea que la que diste tú.");
                }

                // All player slots leave the screen, then the sequence plays the end music, fades
                // out slowly and ends the stage.
                my.PlayerLeaveScreen(my.P1, true, false);
                my.PlayerLeaveScreen(my.P2, true, false);
                my.PlayerLeaveScreen(my.P3, true, false);
                my.Wait(0.5f);
                my.MusicalEvent("end");
                my.FadeOutSlow();
                my.EndStage();
            } else {
                // Path where the girl is saved: a story event is recorded and the players gather
                // around her at fixed offsets.
                GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.FIRST_GIRL_SAVED);

                string girl = "girl";

                my.WaitUntilAssignNeutralByType(girl, "slavegirl", 0);

                my.WaitUntilAllPlayersReady();

                my.MusicalEvent("girl_scene");

                my.PlayerWalkAgainstActorAndFaceIt(my.P1, girl, -48, -4, true);
                my.PlayerWalkAgainstActorAndFaceIt(my.P2, girl, 48, -16, true);
                my.PlayerWalkAgainstActorAndFaceIt(my.P3, girl, 64, 16, true);

                // The boss body is given a landing state, then loses _something_to_do and
                // _keep_corpse.
                my.ActorRequestState(deadBoss, "damage_air_land");
                my.Wait(0.1f);
                my.ActorFlagDisable(deadBoss, "_something_to_do");
                my.ActorFlagDisable(deadBoss, "_keep_corpse");

                my.WaitUntilAllPlayersReady();

                my.PlayerTalkReversed(my.P1, "Hey... ¿Estás bien?");
                my.ActorAnimate(girl, "afraid_2");
                my.ActorFaceToPlayer(girl, my.P1);
                my.Wait(0.5f);
                // A vertical offset of -8 passed to each of her lines.
                int additionalOffset = -8;
                my.ActorTalk(girl, "S.. Sí...", true, true, additionalOffset);
                my.ActorAnimate(girl, "act_thanks");
                my.Wait(0.5f);
                my.ActorTalk(girl, "Gracias.", true, true, additionalOffset);
                // Her thanks use singular wording when PlayerCount is 1 and plural wording
                // otherwise.
                if (my.PlayerCount == 1) {
                    my.ActorTalk(girl, "Supongo que estoy en deuda contigo.", true, true, additionalOffset);
                } else {
                    my.ActorTalk(girl, "Supongo que estoy en deuda con ustedes.", true, true, additionalOffset);
                }

                my.PlayerTalkReversed(my.P1, "¿Sabes dónde se encuentra el líder?");
                my.ActorTalk(girl, "Nope... pero ahora que lo mencionas...", true, true, additionalOffset);
                my.ActorTalk(girl, "Ellos estaban hablando de un pasaje subterráneo.", true, true, additionalOffset);
                my.ActorFaceRight(girl);
                my.ActorTalk(girl, "Creo saber donde podría estar...", true, true, additionalOffset);
                my.ActorFaceLeft(girl);
                my.ActorTalk(girl, "Hmmm... \\0¡Espera!", true, true, additionalOffset);
                my.ActorWalkToScreenZone(girl, 0.8f, 0.65f, 0, false);

                my.PlayerTalk(my.P1, "?", true, false);

                my.WaitUntilActorReady(girl);
                my.ActorFaceLeft(girl);
                my.PlayerFaceAnother(my.P2, girl);
                my.PlayerFaceAnother(my.P3, girl);

                if (my.OnlyOnePlayer) {
                    my.ActorTalk(girl, "¡Ven conmigo!, creo que es por aquí.", true, true, additionalOffset);
                } else {
                    my.ActorTalk(girl, "¡Síganme!, creo que es por aquí.", true, true, additionalOffset);
                }
                my.PassiveModeDisable();

                // With the warps re-enabled, the players can choose. Otherwise, after the 5-second
                // message and the 5 s wait, DoFollowHer runs. If a warp has already enabled
                // passive mode by then, DoFollowHer returns at its guard.
                my.Do(ReactivateWarps);
                my.CreateCustomWaitingMessage(5, "DECIDE_NOW", false);
                my.PassiveModeDisable();
                my.Wait(5f);
                my.Do(DoFollowHer);
                my.End();
            }
        }

        /// <summary>
        /// Undoes the WarpDisable calls made at the start of DoIntro.
        /// </summary>
        static void ReactivateWarps() {
            StagePlayer.Inst.WarpEnable(0);
            StagePlayer.Inst.WarpEnable(1);
        }

        /// <summary>
        /// Labels for the two warps. Other indices use the base names.
        /// </summary>
        public override string GetWarpName(int aIndex) {
            switch (aIndex) {
                case 0: return ">#Warp-Ignore?";
                case 1: return ".#Warp-Follow?";
                default: return base.GetWarpName(aIndex);
            }
        }

        /// <summary>
        /// Warp 0 leads to DoIgnoreHer and warp 1 to DoFollowHer. Other indices go to the base
        /// listener.
        /// </summary>
        public override void PerformWarp(int aIndex, DorteRia.GameCharacter p) {
            switch (aIndex) {
                case 0: DoIgnoreHer(); break;
                case 1: DoFollowHer(); break;
                default: base.PerformWarp(aIndex, p); break;
            }
        }

        /// <summary>
        /// Passive mode is enabled at once, not as a queued step. Because of that, the guard makes
        /// any later call to this method or to DoFollowHer return while passive mode is still on.
        /// The destination here is "abandoned_city".
        /// </summary>
        void DoIgnoreHer() {
            if (StagePlayer.Inst.PassiveMode) {
                return;
            }

            StagePlayer.Inst.EnablePassiveMode();
            Cutscene.Helper my = new Cutscene.Helper();
            my.SetFinalDestination("abandoned_city");
            my.PassiveModeEnable();

            string girl = "girl";

            my.WaitUntilAssignNeutralByType(girl, "slavegirl", 0);
            my.Wait(1f);
            my.MakePlayersLeaveScreen(false);
            my.Wait(2f);

            my.ActorFaceRight(girl);
            my.ActorTalk(girl, "...", true, true, 12);
            my.ActorTalk(girl, "?", true, true, 12);
            my.Wait(0.5f);
            my.FadeOut();
            my.EndStage();
        }

        /// <summary>
        /// Uses the same passive-mode guard as DoIgnoreHer. It heads for "dungeon" with the
        /// pixelated transition.
        /// </summary>
        void DoFollowHer() {
            if (StagePlayer.Inst.PassiveMode) {
                return;
            }

            StagePlayer.Inst.EnablePassiveMode();
            Cutscene.Helper my = new Cutscene.Helper();
            my.SetFinalDestination("dungeon", Commands.TransitionPixelated);
            my.PassiveModeEnable();

            string girl = "girl";

            my.WaitUntilAssignNeutralByType(girl, "slavegirl", 0);
            my.ActorWalkToScreenZone(girl, 0.925f, 0.7f, -1, false);

            my.PlayerWalkToScreenZone(my.P1, 0.65f, 0.65f, +1, false);
            my.PlayerWalkToScreenZone(my.P2, 0.45f, 0.75f, +1, false);
            my.PlayerWalkToScreenZone(my.P3, 0.55f, 0.55f, +1, false);

            my.WaitUntilAllActorsReady();

            my.ActorTalk(girl, "¡Por aquí!", true, true, 0);
            // The secret door group appears while the girl says her line.
            my.Do(OpenSecretEntrance);
            my.PlayerTalk(my.P1, "!", true, false);

            my.Wait(1.5f);
            // The fade starts as an action step and the players walk into the same screen zone.
            // The condition step holds EndStage until IsFadeReady reports true.
            my.Sequence.AddActionCode(StagePlayer.Inst.FadeOut);
            my.Wait(0.6f);
            my.PlayerWalkToScreenZone(my.P1, 0.8f, 0.675f, 0, false);
            my.PlayerWalkToScreenZone(my.P2, 0.8f, 0.675f, 0, false);
            my.PlayerWalkToScreenZone(my.P3, 0.8f, 0.675f, 0, false);
            my.Sequence.AddConditionCode(StagePlayer.Inst.IsFadeReady);
            my.EndStage();
        }

        /// <summary>
        /// Shows the secret door group hidden in Initialize and plays an echoed sound.
        /// </summary>
        void OpenSecretEntrance() {
            GameField.Inst.Background.GroupControls[GROUP_SECRET_DOOR].Visible = true;
            Commands.PlayEchoSound(Assets.SND_TAKE, 4, 0.5f, 0.1f);
        }
    }
}
