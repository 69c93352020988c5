/*
 * Runs the OpenTK back end through App.Run with a one-state SimpleGame, so each test's checks
 * happen inside the running app through TestState's callbacks. The callbacks record what they see
 * in local variables and call App.Close. The asserts run once App.Run has returned. The display
 * test reads back the main surface's pixels, and the input tests drive the X server with xdotool
 * while watching Keyboard and Mouse. The audio tests play a generated WAV or a bundled OGG and
 * wait for it to stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using OpenTK_Implementation;
using Xunit;

namespace FightNRage.Tests
{
    /// <summary>
    /// The OpenTK back end under App.Run: a window on the X display (xvfb-run), sound on OpenAL (ALSOFT_DRIVERS=null).
    /// </summary>
    public class OpenTKBackEndTests
    {
        /// <summary>
        /// TestState closes the app after this many updates, so a test whose awaited event never
        /// comes ends instead of running on; its asserts then fail on the unset variables.
        /// </summary>
        private const int TIMEOUT_UPDATES = 600;
        /// <summary>
        /// Resolved beside the test assembly, so the path doesn't depend on the working directory.
        /// </summary>
        private static readonly string SILENT_OGG = Path.Combine(Path.GetDirectoryName(typeof(OpenTKBackEndTests).Assembly.Location), "Data", "silence.ogg");

        /// <summary>
        /// OnUpdate is given the number of updates run before this one, starting at 0. The count is
        /// raised after the callback, so the timeout closes the app on update 601 after its
        /// callback has run.
        /// </summary>
        private class TestState : IGameState
        {
            public Action OnInitialize;
            public Action<int> OnUpdate;
            public Action OnRender;
            private int mUpdates;

            public void Initialize()
            {
                if (OnInitialize != null)
                    OnInitialize();
            }

            public void Update(float aDeltaTime)
            {
                if (OnUpdate != null)
                    OnUpdate(mUpdates);
                mUpdates++;
                if (mUpdates > TIMEOUT_UPDATES)
                    App.Close();
            }

            public void Render(float aDeltaTime)
            {
                if (OnRender != null)
                    OnRender();
            }

            public void Dispose()
            {
            }
        }

        private static void Run(string aCaption, TestState aState)
        {
            AppDescriptor lDescriptor = AppDescriptor.Default;
            lDescriptor.Caption = aCaption;
            // Keeps the app from pausing when the test window lacks focus, which would stop the
            // updates the tests count on.
            lDescriptor.PauseWhenLosesFocus = false;
            lDescriptor.Listener = new SimpleGame(aState, 0, null, null) { UseDefaultTransition = false };
            App.Run(lDescriptor, new OTKCore(null), null);
        }

        private static Process Xdotool(string aArguments)
        {
            // Started without a shell and not waited for, so the app keeps updating while xdotool
            // works; only the key test's cleanup waits for its process.
            return Process.Start(new ProcessStartInfo("xdotool", aArguments) { UseShellExecute = false });
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr aName);
        [DllImport("libX11.so.6")]
        private static extern int XAutoRepeatOff(IntPtr aDisplay);
        [DllImport("libX11.so.6")]
        private static extern int XAutoRepeatOn(IntPtr aDisplay);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr aDisplay);

        /// <summary>
        /// Turns the X server's key repeat on or off (off, a key held while the machine is slow types its char once).
        /// </summary>
        private static void SetKeyRepeat(bool aOn)
        {
            // IntPtr.Zero opens the display named by the DISPLAY environment variable, the one
            // xvfb-run sets up.
            IntPtr lDisplay = XOpenDisplay(IntPtr.Zero);
            if (aOn)
                XAutoRepeatOn(lDisplay);
            else
                XAutoRepeatOff(lDisplay);
            // Auto-repeat is a server-wide setting, so it outlasts this connection; the key test
            // turns it back on in its finally.
            XCloseDisplay(lDisplay);
        }

        #region Display
        [Fact]
        public void AnImageDrawnIntoTheMainSurfaceReadsBackAsTheImage()
        {
            const int X = 10, Y = 20;
            // A 4x3 image with every pixel different: red grows by 60 per x, green by 100 per y,
            // blue stays 7, alpha is opaque.
            var lSource = new System.Drawing.Bitmap(4, 3, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 3; y++)
                    lSource.SetPixel(x, y, System.Drawing.Color.FromArgb(255, 60 * x, 100 * y, 7));
            // Encoded to PNG in memory and rewound, so CreateBitmap reads it from the start.
            var lPng = new MemoryStream();
            lSource.Save(lPng, System.Drawing.Imaging.ImageFormat.Png);
            lPng.Position = 0;

            IBitmap lImage = null;
            byte[] lPixels = null;
            int lSurfaceWidth = 0;
            var lState = new TestState();
            // Created in Initialize, once the display exists.
            lState.OnInitialize = () => lImage = App.Display.CreateBitmap(lPng);
            lState.OnRender = () =>
            {
                IDrawableSurface lSurface = App.Display.MainSurface;
                lSurface.Clear(Palette.BLUE);
                // Drawn at (10, 20) over blue, so the check below can tell image pixels from
                // background.
                lSurface.Draw(lImage, lImage.FullRect, Transformation.Create(X, Y), Vector2D.Zero);
            };
            lState.OnUpdate = aUpdate =>
            {
                // The frame drawn and presented before this update
                if (aUpdate == 2)
                {
                    lPixels = App.Display.MainSurface.GetBitmap().GetPixels();
                    lSurfaceWidth = App.Display.MainSurface.Width;
                    App.Close();
                }
            };
            Run("OTK draw test", lState);

            Assert.NotNull(lPixels);
            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    System.Drawing.Color lExpected = lSource.GetPixel(x, y);
                    // Pixels are 4 bytes each in rows of lSurfaceWidth. On a 320-wide surface, x 1
                    // and y 2 give ((20 + 2) * 320 + 10 + 1) * 4 = 28204.
                    int i = ((Y + y) * lSurfaceWidth + X + x) * 4;
                    // Bytes come back in B, G, R, A order, so the expected color is reordered to
                    // match.
                    Assert.Equal(new byte[] { lExpected.B, lExpected.G, lExpected.R, lExpected.A },
                        new[] { lPixels[i], lPixels[i + 1], lPixels[i + 2], lPixels[i + 3] });
                }
            }
            // The pixel one row above the image's top-left is background; it reads 255, 0, 0, 255,
            // which is blue in B, G, R, A order.
            int lOutside = ((Y - 1) * lSurfaceWidth + X) * 4;
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { lPixels[lOutside], lPixels[lOutside + 1], lPixels[lOutside + 2], lPixels[lOutside + 3] });
        }
        #endregion

        #region Input
        [Fact]
        public void AKeyHeldOnTheWindowReachesKeyboardUntilReleased()
        {
            bool lHeld = false, lReleased = false;
            string lTyped = "";
            var lState = new TestState();
            lState.OnUpdate = aUpdate =>
            {
                if (aUpdate == 1)
                    Xdotool("search --sync --onlyvisible --name \"OTK key test\" windowfocus --sync keydown x");
                // Typed chars pile up across updates; with auto-repeat off, the held key should
                // add a single x.
                lTyped += Keyboard.CurrentState.TypedChars;
                // Once x is seen down, xdotool releases it; the next update that sees it up closes
                // the app.
                if (!lHeld && Keyboard.IsDown(Key.X))
                {
                    lHeld = true;
                    Xdotool("keyup x");
                }
                else if (lHeld && !Keyboard.IsDown(Key.X))
                {
                    lReleased = true;
                    App.Close();
                }
            };
            // The finally turns auto-repeat back on even if the run throws.
            SetKeyRepeat(false);
            try
            {
                Run("OTK key test", lState);
            }
            finally
            {
                // Waits for a last release so x isn't left held on the X server after the test.
                Xdotool("keyup x").WaitForExit();
                SetKeyRepeat(true);
            }

            Assert.True(lHeld);
            Assert.True(lReleased);
            Assert.Equal("x", lTyped);
        }

        [Fact]
        public void TheMousePositionReachesMouseInMainSurfacePixels()
        {
            // The 640x480 window shows the 320x240 main surface scaled by 2
            Coord2D lPosition = Coord2D.Zero;
            var lState = new TestState();
            lState.OnUpdate = aUpdate =>
            {
                if (aUpdate == 1)
                    Xdotool("search --sync --onlyvisible --name \"OTK mouse test\" mousemove --window %1 100 60");
                // The first update with a non-zero X is taken as the moved position.
                if (Mouse.Pos.X != 0)
                {
                    lPosition = Mouse.Pos;
                    App.Close();
                }
            };
            Run("OTK mouse test", lState);

            Assert.Equal(50, lPosition.X);
            Assert.Equal(30, lPosition.Y);
        }
        #endregion

        #region Audio
        /// <summary>
        /// Writes a 16-bit mono PCM WAV of 2000 zero samples at 8000 Hz, a quarter second of
        /// silence, to the temp folder, overwriting any earlier copy.
        /// </summary>
        private static string WriteSilentWav()
        {
            const int SAMPLE_RATE = 8000, SAMPLES = 2000;
            string lPath = Path.Combine(Path.GetTempPath(), "otk_test_silence.wav");
            using (var lWriter = new BinaryWriter(File.Create(lPath)))
            {
                lWriter.Write("RIFF".ToCharArray());
                // RIFF size: the 36 header bytes after this field plus 4000 data bytes, 4036.
                lWriter.Write(36 + SAMPLES * 2);
                lWriter.Write("WAVEfmt ".ToCharArray());
                // fmt chunk: 16 bytes long, format 1 (PCM), one channel, 8000 samples a second,
                // 16000 bytes a second, 2-byte blocks, 16 bits a sample.
                lWriter.Write(16);
                lWriter.Write((short)1);
                lWriter.Write((short)1);
                lWriter.Write(SAMPLE_RATE);
                lWriter.Write(SAMPLE_RATE * 2);
                lWriter.Write((short)2);
                lWriter.Write((short)16);
                lWriter.Write("data".ToCharArray());
                lWriter.Write(SAMPLES * 2);
                // 4000 zero bytes of silence.
                lWriter.Write(new byte[SAMPLES * 2]);
            }
            return lPath;
        }

        [Theory]
        [InlineData(".wav")]
        [InlineData(".ogg")]
        public void ASoundPlaysThenStopsAtItsEnd(string aExtension)
        {
            string lPath = aExtension == ".wav" ? WriteSilentWav() : SILENT_OGG;
            Sound lSound = null;
            bool lPlaying = false, lStopped = false;
            var lState = new TestState();
            lState.OnInitialize = () =>
            {
                lSound = new Sound(lPath);
                lSound.Load();
                lSound.Play(0.5f, -0.5f, 1.5f);
                // Read right after Play, before any update, to show the sound started.
                lPlaying = lSound.Inst.IsPlaying;
            };
            lState.OnUpdate = aUpdate =>
            {
                // The first update that finds the sound stopped records it and closes the app.
                if (!lSound.Inst.IsPlaying)
                {
                    lStopped = true;
                    App.Close();
                }
            };
            Run("OTK sound test", lState);
            lSound.Dispose();

            Assert.True(lPlaying);
            Assert.True(lStopped);
        }

        [Fact]
        public void AMusicStreamsToItsEndThenStops()
        {
            Music lMusic = null;
            bool lPlaying = false;
            // Stays -1 unless an update sees the music stopped, which would fail the range check.
            int lStoppedAt = -1;
            var lState = new TestState();
            lState.OnInitialize = () =>
            {
                lMusic = new Music(SILENT_OGG);
                lMusic.Load();
                // Loop off, so the stream should stop at its end rather than start again.
                lMusic.Loop = false;
                lMusic.Play();
                lPlaying = lMusic.IsPlaying;
            };
            lState.OnUpdate = aUpdate =>
            {
                if (!lMusic.IsPlaying)
                {
                    lStoppedAt = aUpdate;
                    App.Close();
                }
            };
            Run("OTK music test", lState);
            lMusic.Dispose();

            Assert.True(lPlaying);
            // A quarter of a second long: it has played for a while, then ended
            Assert.InRange(lStoppedAt, 10, 120);
        }

        [Fact]
        public void ALoopingMusicPlaysOnPastItsEndUntilStopped()
        {
            Music lMusic = null;
            bool lPlayingPastEnd = false, lPaused = false, lResumed = false, lStopped = false;
            var lState = new TestState();
            lState.OnInitialize = () =>
            {
                lMusic = new Music(SILENT_OGG);
                lMusic.Load();
                // Loop is left at its default, which the test expects to keep playing past the
                // end.
                lMusic.Play();
            };
            lState.OnUpdate = aUpdate =>
            {
                // One second: four times its length
                if (aUpdate == 60)
                {
                    // Each state change is read right after the call that makes it, all within one
                    // update.
                    lPlayingPastEnd = lMusic.IsPlaying;
                    lMusic.Pause();
                    lPaused = !lMusic.IsPlaying;
                    lMusic.Resume();
                    lResumed = lMusic.IsPlaying;
                    lMusic.Stop();
                    lStopped = !lMusic.IsPlaying;
                    App.Close();
                }
            };
            Run("OTK looping music test", lState);
            lMusic.Dispose();

            Assert.True(lPlayingPastEnd);
            Assert.True(lPaused);
            Assert.True(lResumed);
            Assert.True(lStopped);
        }
        #endregion
    }
}
