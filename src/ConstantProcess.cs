/*
 * Wires static handlers into the app's update, render, debug-key and focus events, and uses them
 * to drive the display shader parameters, the audio volumes, playtime counting and replay-only
 * debug shortcuts. Each update eases smoothed copies of the saved display settings toward their
 * targets and pushes them into the TV-frame shader. It also picks music, effects and master
 * volumes from the mute, turbo and focus state, then ticks the music and sound players. Key
 * handlers set the modifier flags and debug toggles that the update and replay frame-capture code
 * read. Outside replay playback, each update clears most of those toggles again.
 */
using System;
using System.IO;
using BeatEmUpGame.GameUI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame
{
    public class ConstantProcess
    {
        /// <summary>
        /// Must run once before the events fire, since each call adds another subscription to every
        /// event. The debug-key handlers are attached only when the app is not saving a replay,
        /// while the focus handlers are always attached.
        /// </summary>
        public static void Initialize()
        {
            App.Inst.OnUpdate += Inst_OnUpdate;
            App.Inst.OnRender += Inst_OnRender;
            if (!App.Inst.IsSavingReplay)
            {
                App.Inst.OnPressDebugKey += Inst_OnPressDebugKey;
                App.Inst.OnReleaseDebugKey += Inst_OnReleaseDebugKey;
            }

            App.Inst.OnLosesFocus += Inst_OnLosesFocus;
            App.Inst.OnRegainFocus += Inst_OnRegainFocus;
        }

        /// <summary>
        /// Clears the modifier and save-key flags on release. Unlike the press handler, it does not
        /// check for replay playback, so a flag set during playback is still cleared after playback
        /// ends.
        /// </summary>
        static void Inst_OnReleaseDebugKey(int key)
        {
            if (key == (int)Key.LControl || key == (int)Key.RControl)
            {
                CtrlDown = false;
            }
            else if (key == (int)Key.LShift || key == (int)Key.RShift)
            {
                ShiftDown = false;
            }
            else if (key == (int)Key.LAlt || key == (int)Key.RAlt)
            {
                AltDown = false;
            }
            else if (key == (int)Key.S)
            {
                SaveKeyDown = false;
            }
        }

        /// <summary>
        /// Set once the cheat file has been applied, and never cleared in this class.
        /// </summary>
        public static bool CheatsUsed = false;

        /// <summary>
        /// These flags reflect held keys as seen by the two debug-key handlers, and are read both
        /// for key combinations and for frame capture in ReplayUpdate.
        /// </summary>
        static bool ShiftDown = false;
        static bool CtrlDown = false;
        static bool SaveKeyDown = false;
        static bool AltDown = false;

        /// <summary>
        /// Acts only while a replay is playing. Modifier and S keys just set their flags and
        /// return, so they never trigger an action themselves. The checks after that are separate
        /// ifs, so M, B and E toggle whether or not a modifier is held. Everything after the
        /// DebugPause check applies only while paused.
        /// </summary>
        static void Inst_OnPressDebugKey(int key)
        {
            if (!App.Inst.IsPlayingReplay)
            {
                return;
            }

            if (key == (int)Key.LControl || key == (int)Key.RControl)
            {
                CtrlDown = true;
                return;
            }
            else if (key == (int)Key.LShift || key == (int)Key.RShift)
            {
                ShiftDown = true;
                return;
            }
            else if (key == (int)Key.LAlt || key == (int)Key.RAlt)
            {
                AltDown = true;
                return;
            }
            else if (key == (int)Key.S)
            {
                SaveKeyDown = true;
                return;
            }

            if (AltDown)
            {
                if (key == (int)Key.Enter)
                {
                    App.Inst.CallEvent((int)EventType.SWITCH_FULLSCREEN);
                    InfoLayer.Inst.ShowInfoNow("SWITCH FULLSCREEN");
                }

                if (key == (int)Key.F3)
                {
                    App.Inst.CallEvent((int)EventType.SWITCH_WINDOW_SIZE);
                }

                // Alt+F4 returns right after closing, so no later shortcut runs on that key press.
                if (key == (int)Key.F4)
                {
                    App.Close();
                    return;
                }
            }

            if (key == (int)Key.M)
            {
                Muted = !Muted;

                if (Muted)
                {
                    InfoLayer.Inst.ShowInfoNow("MUTE ON");
                }
                else
                {
                    InfoLayer.Inst.ShowInfoNow("MUTE OFF");
                }
            }

            if (key == (int)Key.B)
            {
                Debugging.MutedBgm = !Debugging.MutedBgm;
                if (Debugging.MutedBgm)
                {
                    InfoLayer.Inst.ShowInfoNow("BGM OFF");
                }
                else
                {
                    InfoLayer.Inst.ShowInfoNow("BGM ON");
                }
            }

            if (key == (int)Key.E)
            {
                Debugging.DisableShaders = !Debugging.DisableShaders;
                if (Debugging.DisableShaders)
                {
                    InfoLayer.Inst.ShowInfoNow("SCREEN EFFECTS OFF");
                }
                else
                {
                    InfoLayer.Inst.ShowInfoNow("SCREEN EFFECTS ON");
                }
            }

            // Ctrl+Left/Right changes the frame-skip level and Ctrl+Down/Up changes the debug
            // master volume. Frame skip has a lower bound of 0 and no upper bound here. Volume
            // stays in 0..10 and is shown as a percentage, for example 7 shows "VOLUME 70%". The
            // message is shown even when a bound blocks the change.
            if (CtrlDown)
            {
                bool show = false;
                if (key == (int)Key.Left)
                {
                    if (Debugging.FastForwardLevel > 0)
                    {
                        Debugging.FastForwardLevel--;
                    }
                    show = true;
                }
                else if (key == (int)Key.Right)
                {
                    Debugging.FastForwardLevel++;
                    show = true;
                }
                if (show)
                {
                    InfoLayer.Inst.ShowInfoNow(string.Format("SET FRAME SKIP TO: {0}", Debugging.FastForwardLevel));
                }

                show = false;
                if (key == (int)Key.Down)
                {
                    if (Debugging.MasterVolume > 0)
                    {
                        Debugging.MasterVolume--;
                    }
                    show = true;
                }
                else if (key == (int)Key.Up)
                {
                    if (Debugging.MasterVolume < 10)
                    {
                        Debugging.MasterVolume++;
                    }
                    show = true;
                }
                if (show)
                {
                    InfoLayer.Inst.ShowInfoNow(string.Format("VOLUME {0}%", Debugging.MasterVolume * 10));
                }
            }

            if (key == (int)Key.Comma)
            {
                Debugging.ShowKeyboardInput = !Debugging.ShowKeyboardInput;
            }

            if (key == (int)Key.C)
            {
                Debugging.ShowGameControls = !Debugging.ShowGameControls;
            }

            if (key == (int)Key.D)
            {
                Debugging.ShowStadistics = !Debugging.ShowStadistics;
            }

            if (key == (int)Key.F)
            {
                Program.DISPLAY_FPS = !Program.DISPLAY_FPS;
            }

            if (key == (int)Key.PageDown)
            {
                App.Inst.SkipToNextReplayInput();
            }

            if (key == (int)Key.F1)
            {
                Debugging.ShowReplayCommands = !Debugging.ShowReplayCommands;
            }

            // The shortcuts below need the replay to be debug-paused.
            if (!App.Inst.DebugPause)
            {
                return;
            }

            if (key == (int)Key.F8)
            {
                Globals.ApplyCheatFile();
                CheatsUsed = true;
            }

            // Ctrl picks the whole main surface instead of the in-game surface. The file name is
            // built from Program.GetDateString() under a "capture" folder, which is created first
            // so Save has a directory to write to.
            if (key == (int)Key.F12)
            {
                string nameOfTheFile = Program.GetDateString();
                Directory.CreateDirectory("capture");

                if (CtrlDown)
                {
                    nameOfTheFile = "capture/full_shot_" + nameOfTheFile + ".png";
                    App.Display.MainSurface.GetBitmap().Save(nameOfTheFile);
                }
                else
                {
                    nameOfTheFile = "capture/small_shot_" + nameOfTheFile + ".png";
                    Assets.SURFACE_INGAME.GetBitmap().Save(nameOfTheFile);
                }

                InfoLayer.Inst.ShowInfoNow("SCREENSHOT TAKEN AT: \"" + nameOfTheFile + "\"");
            }

            // Ends playback and hands control over. It restores the debug toggles to their neutral
            // values, with volume 10 being the top of the 0..10 range used above.
            if (key == (int)Key.F5)
            {
                App.Inst.StopReplayPlayer();
                App.Inst.DebugPause = false;
                Debugging.ShowKeyboardInput = false;
                Debugging.ShowStadistics = false;
                Debugging.ShowGameControls = false;
                Debugging.DisableShaders = false;
                Debugging.FastForwardLevel = 0;
                Debugging.ShowStadistics = false;
                Debugging.MasterVolume = 10;
                Debugging.MutedBgm = false;
            }
        }

        private static int ScreenshotCount = 0;

        /// <summary>
        /// Builds the replay shortcut help text line by line and draws it on a panel at (8, 8)
        /// using the default font and the yellow palette colours.
        /// </summary>
        internal static void DrawReplayCommands(Painter g)
        {
            string txt = "---< REPLAY SHORT CUTS >---";

            txt += "\n   PAUSE/RESUME ----------------------------: F10";

            txt += "\n\n<ONLY WHEN PAUSED>";
            txt += "\n   -FRAME ADVANCE --------------------------: F9";
            txt += "\n   -APPLY CHEAT FILE ('cheats.valnetix') -: F8";
            txt += "\n   -END REPLAY AND TAKE CONTROL ------------: F5";
            txt += "\n   -TAKE CLEAN SCREENSHOT ------------------: F12";
            txt += "\n   -TAKE FULL SCREENSHOT -------------------: CTRL + F12";

            txt += "\n\n<ALWAYS>";
            txt += "\n   -CHANGE PLAYBACK SPEED ---------: CTRL + Left or Right";
            txt += "\n   -CHANGE MASTER VOLUME ----------: CTRL + Up or Down";
            txt += "\n   -ENABLED/DISABLED SCREEN SHADER : E";
            txt += "\n   -MUTE/UNMUTE AUDIO -------------: M";
            txt += "\n   -MUTE/UNMUTE BGM ---------------: B";
            txt += "\n   -SHOW IN-GAME CONTROLS ---------: C";
            txt += "\n   -SHOW ALL INPUT AND PROGRESS ---: SPACE";
            txt += "\n   -SKIP TO NEXT INPUT ------------: Page Down";
            txt += "\n   -TOGGLE GAME STADISTICS --------: D";
            txt += "\n   -TOGGLE FPS DISPLAY ------------: F";
            txt += "\n   -SWITCH FULLSCREEN -------------: Alt + Enter";
            txt += "\n   -SWITCH WINDOW SIZE ------------: Alt + F3";
            txt += "\n   -CLOSE GAME --------------------: Alt + F4";

            Commands.DrawTextOnPanel(g, txt,
                Assets.FONT_DEFAULT, 8, 8, Palette.BLACK, Palette.YELLOW, Palette.LIGHT_YELLOW, 0.75f, 1, -1, null);
        }

        /// <summary>
        /// Smoothed display values that persist between updates. Each one trails its saved setting
        /// through MoveValue, so a settings change eases in over several frames.
        /// </summary>
        static float mCurve = 0;
        static float mScanlines = 0;
        static float mSaturation = 0;
        static float mGain = 0;
        static float mBrightness = 0;
        static float mSecondCounter = 0;

        /// <summary>
        /// The whole shader and audio block is skipped while there is no save data, but the players
        /// still tick. Shader-disable overrides are applied to local copies only, after the
        /// smoothed fields are updated. The fields therefore keep tracking the settings, and
        /// re-enabling effects resumes from current values.
        /// </summary>
        static void Inst_OnUpdate(float aDeltaTime)
        {

            if (Data.SaveData.Inst != null)
            {
                // The counter adds up delta time and converts it to whole seconds of playtime. For
                // example, two 0.6 s updates reach 1.2, which adds one second and leaves 0.2. At
                // most one second is added per call, and any excess carries over. The strict >
                // means exactly 1.0 waits for the next update.
                mSecondCounter += aDeltaTime;
                if (mSecondCounter > 1)
                {
                    mSecondCounter--;
                    Data.SaveData.Inst.TotalTime++;
                }

                // Step rate handed to MoveValue for every display setting. At 60 updates per
                // second it is about 0.067 per update.
                float moveSpeed = 4 * aDeltaTime;


                // -- CURVE SHADERS

                float pc = MathBasics.GetProportionAt(Data.SaveData.Inst.CurrentDisplayCurve, 0, 10);
                pc = mCurve = MathBasics.MoveValue(mCurve, pc, moveSpeed);

                // HdrValue is eased before the shader null check, so it keeps updating even when
                // the TV-frame shader has no base shader.
                float nhv = MathBasics.GetProportionAt(Data.SaveData.Inst.CurrentHDRValue, 0, 100);
                HdrValue = MathBasics.MoveValue(HdrValue, nhv, moveSpeed);

                if (Debugging.DisableShaders)
                {
                    pc = 0;
                }

                if (Assets.SHADER_TV_FRAME.GetBaseShader() != null)
                {
                    Assets.SHADER_TV_FRAME.SetParameter("curveValue", MathBasics.Median(0, 2, pc));
                    Assets.SHADER_TV_FRAME.SetParameter("bleedValue", MathBasics.Median(0, 1, pc));

                    // -- SCANLINES SHADERS

                    float ps = MathBasics.GetProportionAt(Data.SaveData.Inst.CurrentDisplayScanlines, 0, 10);
                    ps = mScanlines = MathBasics.MoveValue(mScanlines, ps, moveSpeed);

                    if (Debugging.DisableShaders)
                    {
                        ps = 0;
                    }

                    Assets.SHADER_TV_FRAME.SetParameter("scanlinesValue", MathBasics.Median(0, 1, ps));
                    Assets.SHADER_TV_FRAME.SetParameter("colorGain", MathBasics.Median(0, 0.75f, ps));

                    // -- SATURATION SHADERS

                    float sat = MathBasics.GetProportionAt(Data.SaveData.Inst.CurrentDisplayColor, 0, 10);
                    sat = mSaturation = MathBasics.MoveValue(mSaturation, sat, moveSpeed);

                    if (Debugging.DisableShaders)
                    {
                        sat = 1;
                    }

                    Assets.SHADER_TV_FRAME.SetParameter("grayscaleValue", MathBasics.Median(1, 0, sat));

                    // -- CONTRAST / BRIGHTNESS SHADERS

                    float gain = MathBasics.GetValuePortion(Data.SaveData.Inst.CurrentDisplayContrast, 0, 10);
                    gain = mGain = MathBasics.MoveValue(mGain, gain, moveSpeed);

                    // The contrast proportion is split into two halves, each rescaled to a 0..1
                    // argument. A value of 0.25 becomes 0.5 in the low branch, which is then
                    // scaled by 0.85. A value of 0.75 becomes 0.5 in the high branch, which spans
                    // 1.5..3.
                    if (gain < 0.50)
                    {
                        gain = MathBasics.Median(0.9f, 1.5f, (gain * 2f));
                        gain *= 0.85f;
                    }
                    else
                    {
                        gain = MathBasics.Median(1.5f, 3f, ((gain - 0.5f) * 2f));
                    }

                    if (Debugging.DisableShaders)
                    {
                        gain = 1;
                    }

                    Assets.SHADER_TV_FRAME.SetParameter("contrast", gain);

                    float brightness = MathBasics.GetValuePortion(Data.SaveData.Inst.CurrentDisplayContrast, 0, 2);
                    brightness = mBrightness = MathBasics.MoveValue(mBrightness, brightness, moveSpeed);

                    if (Debugging.DisableShaders)
                    {
                        brightness = 1;
                    }
                    Assets.SHADER_TV_FRAME.SetParameter("brightness", MathBasics.Median(0.1f, 0, brightness));
                }

                // -- SOUND

                bool isTurbo = Commands.IsSkippingReplay();

                // While the replay is being skipped, or BGM is muted, music is cut at once.
                // Otherwise it eases back toward the saved BGM volume at twice the delta per
                // update, while sound effects jump straight to their saved volume.
                if (Debugging.MutedBgm || isTurbo)
                {
                    MusicPlayer.Inst.Volume = 0f;
                }
                else
                {
                    MusicPlayer.Inst.Volume = MathBasics.MoveValue(MusicPlayer.Inst.Volume, Data.SaveData.Inst.FinalBgmVolume, aDeltaTime * 2f);
                }
                
                SoundPlayer.Inst.Volume = isTurbo ? 0 : Data.SaveData.Inst.FinalSfxVolume;

                // Si el audio principal esta mute o el foco NO esta en el juego
                // el volumen principal sera '0', en caso contrario se lo restituira
                if (Muted)
                {
                    App.Audio.MasterVolume = 0;
                }
                else if (isTurbo)
                {
                    App.Audio.MasterVolume = 0;
                }
                else if (SimpleGame.Inst.Focused == false)
                {
                    App.Audio.MasterVolume = 0;
                }
                else
                {
                    RestoreMasterVolume();
                }
            }

            // Both players are ticked every update, including before save data exists.
            MusicPlayer.Inst.Update(aDeltaTime);
            SoundPlayer.Inst.Update(aDeltaTime);

            if (App.Inst.IsPlayingReplay)
            {
                ReplayUpdate(aDeltaTime);
                return;
            }

            // Outside playback these replay-only toggles and Muted are cleared on every update, so
            // they cannot persist into live play. DisableShaders and MutedBgm are left as they
            // are.
            Debugging.ShowKeyboardInput = false;
            Debugging.ShowGameControls = false;
            Debugging.FastForwardLevel = 0;
            Debugging.ShowStadistics = false;
            Muted = false;
        }

        /// <summary>
        /// Multiplies the saved master volume by the debug master volume, with each value taken
        /// against a 0..10 range.
        /// </summary>
        private static void RestoreMasterVolume()
        {
            App.Audio.MasterVolume = (
                MathBasics.GetValuePortion(Data.SaveData.Inst.CurrentMasterVolume, 0, 10) *
                MathBasics.GetValuePortion(Debugging.MasterVolume, 0, 10));
        }

        /// <summary>
        /// While this class's Focused flag is false, master volume drops by 1/30 per render call
        /// and stops at 0, so a full volume of 1 reaches silence after 30 renders. InfoLayer is
        /// advanced by a fixed 1/60 each render, whatever the delta.
        /// </summary>
        static void Inst_OnRender(float aDeltaTime)
        {
            if (Focused == false)
            {
                float vol = App.Audio.MasterVolume;
                vol -= (1f / 30f);
                if (vol < 0)
                {
                    vol = 0;
                }
                App.Audio.MasterVolume = vol;
            }

            if (InfoLayer.Inst != null)
            {
                InfoLayer.Inst.Update(1f / 60f);
            }
        }

        static int LastSavedImageIndex = 0;
        /// <summary>
        /// Holds the update count of the last captured frame. Because it starts at 0, the first
        /// capture needs an update count above 0.
        /// </summary>
        static ulong ReplayScreenSavePosition = 0;

        public static bool Muted = false;
        public static float HdrValue = 0;

        /// <summary>
        /// While Ctrl and S are held during playback, saves at most one image per app update: the
        /// position check skips updates already captured. Shift picks the main surface instead of
        /// the in-game surface.
        /// </summary>
        static void ReplayUpdate(float aDelta)
        {
            if (CtrlDown && SaveKeyDown)
            {
                if (ReplayScreenSavePosition < App.Inst.GetUpdateCount())
                {
                    ReplayScreenSavePosition = App.Inst.GetUpdateCount();

                    IBitmap bitmap = ShiftDown
                        ? App.Display.MainSurface.GetBitmap()
                        : Assets.SURFACE_INGAME.GetBitmap();

                    Directory.CreateDirectory("capture");
                    // The index is taken modulo 100000 and padded to five digits, so frame 123 is
                    // saved as frame_00123.png, and index 100000 wraps back to frame_00000.png,
                    // overwriting it.
                    bitmap.Save("capture/frame_" + (LastSavedImageIndex % 100000).ToString("00000") + ".png");
                    Console.WriteLine("Saved Frame: " + LastSavedImageIndex + " from frame number " + ReplayScreenSavePosition);

                    App.Inst.IgnoreCurrentFrameSkip = true;
                    LastSavedImageIndex++;
                }
            }
        }

        /// <summary>
        /// Tracks window focus from the focus events. It is read only by the render-time volume
        /// fade, not by the update's focus check, which uses SimpleGame.Inst.Focused.
        /// </summary>
        public static bool Focused = true;

        static void Inst_OnRegainFocus()
        {
            Focused = true; // <- Tiene sonido
        }

        static void Inst_OnLosesFocus()
        {
            Focused = false; // <- NO tiene sonido
        }
    }
}
