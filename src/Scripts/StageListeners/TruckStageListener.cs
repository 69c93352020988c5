/*
 * Runs a stage set on a moving truck. Initialize sets the road altitude, camera limits and opening
 * flags and starts the intro. Update then runs every frame: it sways and shifts the camera,
 * animates background groups, and pushes characters whose Y passes the road altitude off to the
 * left. The scripted sequences built on Helper (the intro, a second intro, and a two-phase boss
 * fight that ends in the leave sequence) only flip listener flags such as mShowingTruckFront,
 * mShowingBloodFront and mTruckLeave. Update reads those flags to ease the camera and to decide
 * how characters on the road are removed. PerformEvent starts the boss fight for index 0 and the
 * second intro for index 1.
 */
namespace BeatEmUpGame.Scripts.StageListeners
{
    using System;
    using System.Collections.Generic;
    using BeatEmUpGame;
    using BeatEmUpGame.Data;
    using Helper = BeatEmUpGame.Data.Cutscene.Helper;
    using DorteRia;
    using static DorteRia.Actions.Physic;
    using IxnoNix.Core;
    using IxnoNix.Framework.Utils;
    using IxnoNix.Framework.Utils.Gameplay;
    internal class TruckStageListener : BeatEmUpGame.Data.StagePlayer.Listener
    {
        #region Fields
        /// <summary>
        /// Y past which a character counts as on the road: one less than the floor altitude of cell
        /// 0, and also handed to GameField as the danger altitude.
        /// </summary>
        private int mRoadAltitude;
        /// <summary>
        /// Characters currently carried by the road; membership decides whether Update pushes them
        /// each frame, and entries leave once they climb back, pass the left edge or are removed by
        /// the truck front.
        /// </summary>
        private List<IGameCharacter> mCharactersOnRoad;
        /// <summary>
        /// Seconds since Initialize, driving the camera sway, the opening pan and the background
        /// flicker.
        /// </summary>
        private float mTime;
        /// <summary>
        /// Set when a fighter is hit while the blood front is on; makes background group 4 visible.
        /// </summary>
        private bool mBloodOnTruck;
        /// <summary>
        /// Target flag for the truck-front camera view; the matching value below is moved toward 1
        /// or 0 at half a unit per second.
        /// </summary>
        private bool mShowingTruckFront;
        private float mShowingTruckValue;
        /// <summary>
        /// Blood-front flag: it both drives a camera term and switches Update's road removals from
        /// plain kills to launches.
        /// </summary>
        private bool mShowingBloodFront;
        private float mShowingBloodValue;
        /// <summary>
        /// Raised by EventLeave; mTruckLeaveVel then heads toward the per-frame road speed and
        /// mTruckLeaveValue accumulates it as an extra camera X offset.
        /// </summary>
        private bool mTruckLeave;
        private float mTruckLeaveValue;
        private float mTruckLeaveVel;
        #endregion Fields

        #region Methods

        public override void Initialize()
        {
            this.mTime = 0;
            this.mBloodOnTruck = false;
            this.mCharactersOnRoad = new List<IGameCharacter>();

            // Cell 0's floor minus one, so in Update any character whose Y exceeds this is treated
            // as on the road.
            this.mRoadAltitude = GameField.Inst.GetCellAt(0).FloorAltitude - 1;
            GameField.Inst.DangerAltitude = this.mRoadAltitude;

            StagePlayer.Inst.MinCameraY = -48;
            StagePlayer.Inst.MaxCameraY = 48;
            GameField.Inst.IgnoreLeftLimits = true;

            // The truck-front view starts fully shown; the blood value also starts at 1 but its
            // flag is off, so it eases toward 0 until DoIntro raises the flag.
            this.mShowingTruckFront = true;
            this.mShowingTruckValue = 1;
            this.mShowingBloodFront = false;
            this.mShowingBloodValue = 1;
            this.DoIntro();
        }
        /// <summary>
        /// Opening: records the story event, snaps the camera, locks new entries while the music
        /// starts and the title shows, then after the waits raises mShowingBloodFront and unlocks
        /// entries.
        /// </summary>
        private void DoIntro()
        {
            GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED);
            Helper code = new Helper();
            code.CameraAjustSuddenly();
            code.NewEntriesLock();
            code.MusicalEvent("start");
            code.Wait(1);
            code.ShowStageTitle(false);
            code.Wait(1.5f);
            // The flag is set inside a delegate given to Do, so that it takes its place in the
            // sequence after the waits instead of being set when DoIntro is called.
            code.Do(delegate()
            {
                this.mShowingBloodFront = true;
            });
            code.NewEntriesUnlock();
            code.End();
        }
        /// <summary>
        /// Two-phase boss script. Phase one waits for the field to clear. It then binds the
        /// existing generaltiger and leadgirl enemies to the keys boss1 and boss2, registers both
        /// as bosses and lets them talk; once both die, a fake win and a fake stage clear are
        /// shown. Phase two spawns two FLY_BOSS enemies under new keys, fights them for real, then
        /// hands over to EventLeave.
        /// </summary>
        private void EventBossFight()
        {
            GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.CONFRONT_FLY_BROTHERS);
            Helper code = new Helper();
            code.NewEntriesLock();
            code.WaitUntilNoEnemies();
            code.PassiveModeEnable();
            code.WaitUntilAllPlayersReady();
            code.NewEntriesUnlock();

            // The keys name actors inside the script, so later steps refer back to the same enemy.
            string tigerGenKey = "boss1";
            string girlGenKey = "boss2";
            code.WaitUntilAssignEnemyByType(tigerGenKey, "generaltiger", 0);
            code.ActorFaceToPlayer(tigerGenKey, code.P1);
            code.WaitUntilAssignEnemyByType(girlGenKey, "leadgirl", 0);
            code.ActorFaceToPlayer(girlGenKey, code.P1);
            code.NewEntriesLock();
            code.ActorRegisterAsBoss(tigerGenKey);
            // Both first bosses get _keep_corpse, _ai_tough and
            // ActorIncrementLifeByCharacterAmount with 100.
            code.ActorFlagEnable(tigerGenKey, "_keep_corpse");
            code.ActorFlagEnable(tigerGenKey, "_ai_tough");
            code.ActorIncrementLifeByCharacterAmount(tigerGenKey, 100);
            code.ActorRegisterAsBoss(girlGenKey);
            code.ActorFlagEnable(girlGenKey, "_keep_corpse");
            code.ActorFlagEnable(girlGenKey, "_ai_tough");
            code.ActorIncrementLifeByCharacterAmount(girlGenKey, 100);
            code.MusicalEvent("boss_fight_fake");

            code.PlayerFaceAnother(code.P1, tigerGenKey);
            code.PlayerFaceAnother(code.P2, tigerGenKey);
            code.PlayerFaceAnother(code.P3, tigerGenKey);
            code.ActorTalk(tigerGenKey, "^¡Les ha llegado su hora malditos!");
            code.PlayerFaceAnother(code.P1, girlGenKey);
            code.PlayerFaceAnother(code.P2, girlGenKey);
            code.PlayerFaceAnother(code.P3, girlGenKey);
            code.ActorTalk(girlGenKey, "^¡Prepárense para morir!");

            code.NewEntriesUnlock();
            code.PassiveModeDisable();
            // Fake end?
            code.WaitUntilActorDead(tigerGenKey);
            code.WaitUntilActorDead(girlGenKey);
            code.FakeWinBossBattle();
            code.ShowFakeStageClear();
            code.MusicalEvent("pre_real_boss");

            // The first pair leaves the boss registry before the real bosses are registered, so
            // the second fight registers only realBoss and realBoss2.
            code.ActorUnregisterAsBoss(tigerGenKey);
            code.ActorUnregisterAsBoss(girlGenKey);

            string boss1KeyStr = "realBoss";
            string boss2KeyStr = "realBoss2";

            code.PassiveModeEnable();
            code.WaitUntilAllPlayersReady();
            // Both real bosses use the FLY_BOSS type, one entering from the back and one from the
            // front.
            code.SpawnEnemyEntry(boss1KeyStr, "FLY_BOSS", "entry:jump_from_back", true, 0);
            code.SpawnEnemyEntry(boss2KeyStr, "FLY_BOSS", "entry:jump_from_front", true, 1);
            // Players are walked to three distinct fixed spots while the bosses enter.
            code.PlayerWalkToCustomSpot(code.P1, 0, 64, 24);
            code.PlayerWalkToCustomSpot(code.P2, 0, 96, 64);
            code.PlayerWalkToCustomSpot(code.P3, 0, 128, 8);
            code.WaitUntilActorReady(boss1KeyStr);
            code.ActorFaceToPlayer(boss1KeyStr, code.P1);
            code.ActorTalk(boss1KeyStr, "^¡No tan rápido!");
            code.ActorTalk(boss1KeyStr, "^¿¡Pensabas que esto sería tan fácil!?");
            code.ActorTalk(boss1KeyStr, "^¡Ahora te las verás con nosotros!");

            code.ActorRegisterAsBoss(boss1KeyStr);
            code.ActorRegisterAsBoss(boss2KeyStr);
            code.MusicalEvent("boss_fight");
            code.PassiveModeDisable();
            code.WaitUntilActorDead(boss1KeyStr);
            code.WaitUntilActorDead(boss2KeyStr);
            code.WinBossBattle(false);

            code.ShowStageClear(false);
            // EventLeave is passed to Do, so its sequence is built only after the stage clear
            // step.
            code.Do(this.EventLeave);
            code.End();
        }

        /// <summary>
        /// Closing script: sets the next destination and waits for all players. It then raises
        /// mTruckLeave, so Update ramps up the background speed and pans the camera away. After the
        /// music and two engine sounds a quarter second apart, it fades out and ends the stage.
        /// </summary>
        private void EventLeave()
        {
            Helper code = new Helper();
            code.SetFinalDestination("slaughterhouse");
            code.PassiveModeEnable();
            code.WaitUntilAllPlayersReady();
            code.Do(delegate()
            {
                this.mTruckLeave = true;
            });
            code.MusicalEvent("leave");
            code.Wait(0.25f);
            code.SoundPlay(Assets.SND_BIKE_MOTOR, 1.0f, 0.25f);
            code.Wait(0.25f);
            code.SoundPlay(Assets.SND_BIKE_MOTOR, 1.0f, 0.25f);
            code.Wait(2);
            code.FadeOut();
            code.EndStage();
        }
        /// <summary>
        /// truckSpeed is the distance the road moves this frame, e.g. -8 at aDelta 1/60. It feeds
        /// the leave velocity, the background speed and the push on road characters. Camera offsets
        /// are built in order: sway, opening pan, truck and blood views, then the leave distance.
        /// </summary>
        public override void Update(float aDelta)
        {
            mTime += aDelta;
            float truckSpeed = -480 * aDelta;
            if (mTruckLeave)
            {
                // Once leaving, the velocity heads toward truckSpeed at a rate of 3 per second, so
                // departure ramps up instead of jumping.
                mTruckLeaveVel = MathBasics.MoveValue(mTruckLeaveVel, truckSpeed, aDelta * 3);
            }
            mTruckLeaveValue += mTruckLeaveVel;

            // Portion of the leave velocity between truckSpeed and 0. BgSpeedScale is 1 + (1 -
            // portion) * 3, so a portion of 1 gives 1 and a portion of 0 gives 4; the sway below
            // is scaled by the same portion.
            float truckLeavePortion = MathBasics.GetValuePortion(mTruckLeaveVel, truckSpeed, 0);
            GameField.Inst.BgSpeedScale = 1 + (1 - truckLeavePortion) * 3;

            // Sway of up to 8 units in X and 16 in Y, following the cosine and sine of mTime.
            GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Cos(mTime) * 8 * truckLeavePortion);
            GameField.Inst.CameraOffsetY = MathBasics.Round(MathBasics.Sin(mTime) * 16 * truckLeavePortion);

            // Opening pan of up to 500 units, driven by EaseInQuad over the portion of mTime
            // between 3 and 0.
            GameField.Inst.CameraOffsetX += MathBasics.Round(Interpolation.EaseInQuad(MathBasics.GetValuePortion(mTime, 3, 0)) * 500);

            mShowingTruckValue = MathBasics.MoveValue(mShowingTruckValue, this.mShowingTruckFront ? 1 : 0, aDelta * 0.5f);
            mShowingBloodValue = MathBasics.MoveValue(mShowingBloodValue, this.mShowingBloodFront ? 1 : 0, aDelta);
            // At a truck value of 1 this adds 481 - Camera.X, so the result no longer depends on
            // the camera's own X; it also lifts Y by 32, and the blood view adds up to 48.
            GameField.Inst.CameraOffsetX += MathBasics.Round(Interpolation.EaseInOutQuad(mShowingTruckValue) * (-GameField.Inst.Camera.X + 480 + 1));
            GameField.Inst.CameraOffsetY -= MathBasics.Round(Interpolation.EaseInOutQuad(mShowingTruckValue) * 32);
            GameField.Inst.CameraOffsetY += MathBasics.Round(Interpolation.EaseInOutQuad(mShowingBloodValue) * 48);
            // Accumulated leave distance; it grows negative once mTruckLeave is set.
            GameField.Inst.CameraOffsetX += MathBasics.Round(mTruckLeaveValue);

            // Road jolt: within each 0.25 s, for the first 0.20 s the offset alternates between 1
            // and 0 every 0.05 s, then it stays 0. E.g. mTime 0.03 gives 1, 0.07 gives 0 and 0.22
            // gives 0. Groups 2 and 4 copy group 1 so they jolt together.
            GameField.Inst.Background.GroupControls[1].OffsetY = (mTime % 0.25f) < 0.20f ? (((mTime % 0.1f) < 0.05f) ? 1 : 0) : 0;
            GameField.Inst.Background.GroupControls[2].OffsetY = GameField.Inst.Background.GroupControls[1].OffsetY;
            GameField.Inst.Background.GroupControls[4].OffsetY = GameField.Inst.Background.GroupControls[1].OffsetY;
            // Alpha swings between 0.5 and 1.
            GameField.Inst.Background.GroupControls[2].Alpha = 0.75f + MathBasics.Sin((mTime % MathBasics.PI2) * 16) * 0.25f;

            // Group 3 is visible for the first 1/30 s of each 1/15 s.
            GameField.Inst.Background.GroupControls[3].Visible = ((mTime % (1.0f / 15.0f)) < (1.0f / 30.0f));
            GameField.Inst.Background.GroupControls[4].Visible = mBloodOnTruck;

            // Read once, so every character in this pass sees the same flag.
            bool bloodFront = this.mShowingBloodFront;
            foreach (IGameCharacter entry in StagePlayer.Inst.Manager.GetGameCharacters(null))
            {
                DorteRia.GameCharacter gChar = entry as DorteRia.GameCharacter;

                bool isPlayer = false;
                if (gChar != null)
                {
                    // Linked characters and those flagged _ignore_all_limits are left alone
                    // entirely.
                    if (gChar.IsLinkedToOther || gChar.IsAnyFlagEnabled("_ignore_all_limits"))
                    {
                        continue;
                    }
                    isPlayer = StagePlayer.Inst.IsPlayer(gChar);
                }
                // A character already on the road stays there until it is standing or on the floor
                // with Y back under the road altitude.
                bool mustGo = mCharactersOnRoad.Contains(entry);
                if (mustGo)
                {
                    if (gChar != null)
                    {
                        if ((Code.ConditionIsPhysicStand(gChar) || Code.ConditionIsPhysicFloor(gChar)) && gChar.Y < mRoadAltitude)
                        {
                            mCharactersOnRoad.Remove(entry);
                            mustGo = false;
                        }
                    }
                }
                else
                {
                    // New road entries are anything past the altitude that is not a game
                    // character, one neither airborne nor on a bike, or one in damage_air_rebound;
                    // by operator precedence the rebound check alone is enough.
                    if (entry.Y > mRoadAltitude)
                    {
                        if (gChar == null || (!Code.ConditionIsPhysicAir(gChar) && !gChar.IsFlagEnabled("_ride_on_bike") || gChar.IsStateEqualsSafe("damage_air_rebound")))
                        {
                            mCharactersOnRoad.Add(entry);
                            mustGo = true;
                        }
                    }
                }
                if (mustGo)
                {
                    if (gChar != null)
                    {
                        float gCharLastX = gChar.X;
                        // The push is a relative move, and gCharLastX shows when the character
                        // could not move at all.
                        gChar.MoveToRelativeWithoutDirection(truckSpeed, 0, 0);

                        // Removal happens past X -16, or, while the blood front is on, when the
                        // push moved the character zero distance.
                        if (gChar.X < -16 || ((bloodFront) && gCharLastX == gChar.X))
                        {
                            // Players are placed at (177, -200), stopped, dealt a third of
                            // _max_life (e.g. 40 of 120) and put in outside_death. The death voice
                            // plays when ProcessDamage returns false.
                            if (isPlayer)
                            {
                                gChar.Position = new Vector3D(177, -200, gChar.Z);
                                gChar.SetVelX(0);
                                gChar.SetVelY(0);
                                gChar.SetVelZ(0);
                                bool daed = CharacterMethods.ProcessDamage(null, gChar, (int)(gChar.GetNum("_max_life") / 3), true, false, false, 0, true);
                                if (!daed)
                                {
                                    Code.PlayDeathVoice(gChar);
                                }
                                gChar.RequestState("outside_death");
                                mCharactersOnRoad.Remove(gChar);
                            }
                            else
                            {
                                // With the blood front on, a fighter is launched (unless on a
                                // bike) and the truck is marked bloody. Otherwise a fighter with
                                // life left takes 99999 damage credited to its _id_last_aggressor.
                                if (gChar.IsPropertyEquals("_type", "fighter"))
                                {
                                    if (bloodFront)
                                    {
                                        if (!gChar.IsFlagEnabled("_ride_on_bike"))
                                        {
                                            gChar.SetFlag("_broken_body", true);
                                            gChar.SetVelX(-truckSpeed * 1.5f);
                                            gChar.SetVelY(-200);
                                            gChar.ForceRequestStateWithActions("damage_air", new SetVelX(-truckSpeed * 2.5f), new SetVelY(-180));
                                        }
                                        this.mBloodOnTruck = true;
                                        Code.PlayDeathVoice(gChar);
                                    }
                                    else
                                    {
                                        if (Code.ConditionHasLife(gChar))
                                        {
                                            uint aggroId = gChar.GetMemorizedId("_id_last_aggressor");
                                            DorteRia.GameCharacter agent = StagePlayer.Inst.Manager.GetGameCharacterById(aggroId) as DorteRia.GameCharacter;
                                            CharacterMethods.ProcessDamage(agent, gChar, 99999, true, false, false, 0, true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Other types react to the blood front only in the bike bounce
                                    // state, which is switched to the explode state.
                                    if (bloodFront)
                                    {
                                        if (gChar.CurrentState != null && gChar.CurrentState.Name == "PROJECTILE_BIKE_AIR_RELEASE_BOUNCE")
                                        {
                                            gChar.RequestStateLiteral("PROJECTILE_BIKE_EXPLODE");
                                        }
                                    }
                                }
                                // Without the blood front, every non-player removed here also gets
                                // Suicide.
                                if (!(bloodFront))
                                {
                                    Code.Specifics.Suicide(gChar);
                                }
                                mCharactersOnRoad.Remove(gChar);
                            }
                        }
                    }
                    else
                    {
                        // Non-GameCharacter entries are moved directly and killed past X -16.
                        entry.X += truckSpeed;
                        if (entry.X < -16)
                        {
                            entry.Kill();
                            mCharactersOnRoad.Remove(entry);
                        }
                    }
                }
                if (!mustGo)
                {
                    // A character thrown into damage_air while the blood front is on gets the same
                    // launch; for those not on a bike, _broken_body keeps it from repeating.
                    if (bloodFront && gChar != null && !gChar.IsFlagEnabled("_broken_body") && gChar.IsStateEqualsSafe("damage_air"))
                    {
                        if (!gChar.IsFlagEnabled("_ride_on_bike"))
                        {
                            gChar.SetFlag("_broken_body", true);
                            gChar.SetVelX(-truckSpeed * 1.5f);
                            gChar.SetVelY(-200);
                            gChar.ForceRequestStateWithActions("damage_air", new SetVelX(-truckSpeed * 2.5f), new SetVelY(-180));
                        }
                        this.mBloodOnTruck = true;
                        Code.PlayDeathVoice(gChar);
                    }
                }
            }
        }
        /// <summary>
        /// Indexes other than 0 and 1 do nothing.
        /// </summary>
        public override void PerformEvent(int aIndex)
        {
            if (aIndex == 0)
            {
                this.EventBossFight();
            }
            if (aIndex == 1)
            {
                this.EventIntro2();
            }
        }
        /// <summary>
        /// Second intro: once no enemies remain, it clears both view flags, so Update eases those
        /// camera terms back to 0 (the truck one over 2 s). It then disables passive mode and
        /// unlocks entries a second apart.
        /// </summary>
        private void EventIntro2()
        {
            Helper code = new Helper();
            code.NewEntriesLock();
            code.WaitUntilNoEnemies();
            code.Do(delegate()
            {
                this.mShowingTruckFront = false;
                this.mShowingBloodFront = false;
            });
            code.Wait(1);
            code.PassiveModeDisable();
            code.Wait(1);
            code.NewEntriesUnlock();
            code.End();
        }
        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
        }
        #endregion Methods
    }
}
