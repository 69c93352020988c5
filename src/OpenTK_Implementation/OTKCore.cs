/*
 * Runs the engine core on OpenTK: the window, the GL setup, the display and audio engines, input,
 * and presenting the frame. Initialize must come first. Each frame then calls ProcessEvents, which
 * fires the window handlers that fill the keyboard, mouse and typed-character fields and also
 * polls the joypads; the Get*State methods read those fields, and Present scales the main surface
 * into the window. Closing only sets a flag, and Dispose tears everything down.
 */
using System;
using System.Text;
using IxnoNix.Core;
using IxnoNix.Framework;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK_Implementation.otkTypes;
using Rectangle = IxnoNix.Core.Rectangle;
using Color = IxnoNix.Core.Color;

namespace OpenTK_Implementation
{
    public class OTKCore : ICoreEngine
    {
        #region Fields
        private readonly System.Drawing.Icon mIcon;
        private Toolkit mToolkit;
        private GameWindow mWindow;
        private AppDescriptor mDescriptor;
        /// <summary>
        /// Set by Close or by the window's close button; the window itself stays open.
        /// </summary>
        private bool mIsClosing;

        private OTKDisplayEngine mDisplayEngine;
        /// <summary>
        /// A frame-buffer object standing for the window; Present resizes it to the client area on
        /// every frame.
        /// </summary>
        private OTKFrameBuffer mBackBuffer;
        private OTKAudioEngine mAudioEngine;

        /// <summary>
        /// Updated by the key events and handed out by GetKeyboardState.
        /// </summary>
        private KeyboardState mKeyboardState;
        /// <summary>
        /// Characters typed since the last GetKeyboardState.
        /// </summary>
        private readonly StringBuilder mTypedChars = new StringBuilder();
        private MouseState mMouseState;
        /// <summary>
        /// Mouse position in window client pixels; GetMouseState maps it onto the main surface.
        /// </summary>
        private int mMouseX, mMouseY;
        /// <summary>
        /// One slot per possible joypad, refreshed by ProcessEvents.
        /// </summary>
        private readonly JoypadState[] mJoypadStates = new JoypadState[Joypad.MAX_JOYPAD_COUNT];
        #endregion

        /// <param name="aIcon">Icon of the window, null for the default one.</param>
        public OTKCore(System.Drawing.Icon aIcon)
        {
            mIcon = aIcon;
        }

        #region ICoreEngine
        public IDisplayEngine DisplayEngine
        {
            get { return mDisplayEngine; }
        }

        public IAudioEngine AudioEngine
        {
            get { return mAudioEngine; }
        }

        public bool Focused
        {
            get { return mWindow.Focused; }
        }

        public bool IsClosing
        {
            get { return mIsClosing; }
        }

        public void Initialize(AppDescriptor aDescriptor)
        {
            mDescriptor = aDescriptor;
            // Toolkit.Init runs before any OpenTK window is created.
            mToolkit = Toolkit.Init();
            // The key map is filled in before the first key event can arrive.
            OTKKeyMap.InitializeValues();

            // Window
            mWindow = new GameWindow((int)aDescriptor.DisplayWidth, (int)aDescriptor.DisplayHeight,
                GraphicsMode.Default, aDescriptor.Caption);
            if (mIcon != null)
            {
                mWindow.Icon = mIcon;
            }
            mWindow.VSync = aDescriptor.Vsync ? VSyncMode.On : VSyncMode.Off;
            mWindow.KeyDown += Window_KeyDown;
            mWindow.KeyUp += Window_KeyUp;
            mWindow.KeyPress += Window_KeyPress;
            mWindow.MouseMove += Window_MouseMove;
            mWindow.MouseDown += Window_MouseDown;
            mWindow.MouseUp += Window_MouseUp;
            mWindow.FocusedChanged += Window_FocusedChanged;
            mWindow.Closing += Window_Closing;
            mWindow.Visible = true;
            if (aDescriptor.FullscreenAtStart)
            {
                // Fullscreen is set after the handlers are attached and the window is visible.
                SetFullscreen(true);
            }

            // Display
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.ScissorTest);
            // A new context starts with frame buffer 0 and program 0 bound, so the helper's cache
            // is reset to match.
            GLHelper.mLastFrameBufferId = 0;
            GLHelper.SetProgram(0);

            mDisplayEngine = new OTKDisplayEngine();
            mDisplayEngine.Initialize((int)aDescriptor.MainSurfaceWidth, (int)aDescriptor.MainSurfaceHeight);
            mBackBuffer = OTKFrameBuffer.CreateBackBufferObject(mWindow.ClientSize.Width, mWindow.ClientSize.Height);

            // Audio
            mAudioEngine = new OTKAudioEngine();

            // Input
            mKeyboardState = KeyboardState.Empty;
            mMouseState = MouseState.Empty;
            for (int i = 0; i < mJoypadStates.Length; i++)
            {
                mJoypadStates[i] = JoypadState.Empty;
            }
        }

        public void ProcessEvents()
        {
            // Pumping window events runs the handlers below; joypads have no events here, so they
            // are polled afterwards.
            mWindow.ProcessEvents();

            for (int i = 0; i < mJoypadStates.Length; i++)
            {
                mJoypadStates[i] = ReadJoypad(i);
            }
        }

        public KeyboardState GetKeyboardState()
        {
            // The result takes the typed characters, then the buffer is emptied so each character
            // is delivered once, and KeyRepeat is cleared so it reports only repeats since the
            // last read.
            KeyboardState lState = new KeyboardState(mKeyboardState);
            lState.TypedChars = mTypedChars.ToString();

            mTypedChars.Clear();
            mKeyboardState.KeyRepeat = false;

            return lState;
        }

        public MouseState GetMouseState()
        {
            Rectangle lRect = GetPresentRect();
            MouseState lState = new MouseState(mMouseState);
            // Maps window pixels to surface pixels through the present rect: with a 1280x720
            // window, a 320x180 surface and a rect at (0,0,1280,720), a mouse at (640,360) maps to
            // (160,90). Points outside the rect map below 0 or past the surface size, and Max(1)
            // avoids dividing by zero when the rect is empty.
            lState.SetPos(
                (mMouseX - lRect.X) * mDisplayEngine.MainSurface.Width / Math.Max(1, lRect.Width),
                (mMouseY - lRect.Y) * mDisplayEngine.MainSurface.Height / Math.Max(1, lRect.Height));
            return lState;
        }

        public JoypadState GetJoypadState(int aIndex)
        {
            // aIndex must be below Joypad.MAX_JOYPAD_COUNT.
            return mJoypadStates[aIndex];
        }

        public void Present()
        {
            int lWindowWidth = mWindow.ClientSize.Width;
            int lWindowHeight = mWindow.ClientSize.Height;
            IDrawableSurface lMainSurface = mDisplayEngine.MainSurface;
            Rectangle lRect = GetPresentRect();

            // The back buffer follows the current window size and is cleared to black, which
            // colors the bars around the present rect.
            mBackBuffer.SetSize(lWindowWidth, lWindowHeight);
            mBackBuffer.ClipRect = new Rectangle(0, 0, lWindowWidth, lWindowHeight);
            mBackBuffer.Clear(new Color(0, 0, 0));
            // The descriptor's SmoothScale picks linear or nearest filtering for the scaled
            // surface.
            mBackBuffer.Smoothing = mDescriptor.SmoothScale;
            // The whole main surface is drawn at the rect's position, scaled by the rect's size
            // over the surface's size.
            mBackBuffer.Draw(lMainSurface.GetBitmap(), lMainSurface.FullRect,
                Transformation.Create(lRect.X, lRect.Y,
                    (float)lRect.Width / lMainSurface.Width, (float)lRect.Height / lMainSurface.Height),
                Vector2D.Zero);

            mWindow.SwapBuffers();
        }

        public void Close()
        {
            // Only raises the flag; the app loop is expected to check IsClosing and then call
            // Dispose.
            mIsClosing = true;
        }

        public void Dispose()
        {
            // Audio and display are released before the window that holds the GL context, and the
            // toolkit goes last.
            mAudioEngine.Dispose();
            mDisplayEngine.Dispose();
            mWindow.Dispose();
            mToolkit.Dispose();
        }
        #endregion

        #region Window modes
        public bool IsFullscreen
        {
            get { return mWindow.WindowState == WindowState.Fullscreen; }
        }

        public void SetFullscreen(bool aFullscreen)
        {
            mWindow.WindowState = aFullscreen ? WindowState.Fullscreen : WindowState.Normal;
        }

        public void SetWindowSize(int aWidth, int aHeight)
        {
            mWindow.ClientSize = new System.Drawing.Size(aWidth, aHeight);
        }
        #endregion

        #region Scaling
        /// <summary>
        /// Computes where, and how large, the main surface appears in the window, centered. With a
        /// 1000x600 window and a 320x180 surface the scales are 3.125 and 3.33: any unlisted mode
        /// stretches to 1000x600, NO_SCALE gives 320x180 at (340,210), KEEP_PIXEL_ASPECT gives
        /// 1000x562 at (0,19), and with IntegerScale the latter becomes 960x540 at (20,30).
        /// </summary>
        private Rectangle GetPresentRect()
        {
            int lWindowWidth = mWindow.ClientSize.Width;
            int lWindowHeight = mWindow.ClientSize.Height;
            int lSurfaceWidth = mDisplayEngine.MainSurface.Width;
            int lSurfaceHeight = mDisplayEngine.MainSurface.Height;

            float lScaleX = (float)lWindowWidth / lSurfaceWidth;
            float lScaleY = (float)lWindowHeight / lSurfaceHeight;
            // Any mode not listed here keeps the two separate scales and fills the window.
            switch (mDescriptor.ScaleMode)
            {
                case AppDescriptor.SCALE_MODE.NO_SCALE:
                    lScaleX = lScaleY = 1f;
                    break;
                case AppDescriptor.SCALE_MODE.KEEP_PIXEL_ASPECT:
                    lScaleX = lScaleY = Math.Min(lScaleX, lScaleY);
                    break;
                case AppDescriptor.SCALE_MODE.KEEP_ASPECT_RATIO:
                    // The display's aspect ratio
                    float lAspect = (float)mDescriptor.DisplayWidth / mDescriptor.DisplayHeight;
                    float lWidth = Math.Min(lWindowWidth, lWindowHeight * lAspect);
                    lScaleX = lWidth / lSurfaceWidth;
                    lScaleY = lWidth / lAspect / lSurfaceHeight;
                    break;
            }

            if (mDescriptor.IntegerScale)
            {
                // Rounds down, but never below 1, so a window smaller than the surface still shows
                // it at 1x and crops it.
                lScaleX = Math.Max(1f, (float)Math.Floor(lScaleX));
                lScaleY = Math.Max(1f, (float)Math.Floor(lScaleY));
            }

            int lRectWidth = (int)(lSurfaceWidth * lScaleX);
            int lRectHeight = (int)(lSurfaceHeight * lScaleY);
            // When the rect is larger than the window, the offsets go negative and the surface
            // overflows evenly on both sides.
            return new Rectangle((lWindowWidth - lRectWidth) / 2, (lWindowHeight - lRectHeight) / 2, lRectWidth, lRectHeight);
        }
        #endregion

        #region Window events
        private void Window_KeyDown(object aSender, OpenTK.Input.KeyboardKeyEventArgs aArgs)
        {
            int lKey = OTKKeyMap.GetKey(aArgs.Key);
            // Keys the map returns as 0 are ignored.
            if (lKey != 0)
            {
                mKeyboardState.SetKey(lKey, true);
                // The repeat flag stays up until the next GetKeyboardState clears it.
                if (aArgs.IsRepeat)
                {
                    mKeyboardState.KeyRepeat = true;
                }
            }
        }

        private void Window_KeyUp(object aSender, OpenTK.Input.KeyboardKeyEventArgs aArgs)
        {
            int lKey = OTKKeyMap.GetKey(aArgs.Key);
            if (lKey != 0)
            {
                mKeyboardState.SetKey(lKey, false);
            }
        }

        private void Window_KeyPress(object aSender, KeyPressEventArgs aArgs)
        {
            // Characters pile up until GetKeyboardState hands them over.
            mTypedChars.Append(aArgs.KeyChar);
        }

        private void Window_MouseMove(object aSender, OpenTK.Input.MouseMoveEventArgs aArgs)
        {
            mMouseX = aArgs.X;
            mMouseY = aArgs.Y;
        }

        private void Window_MouseDown(object aSender, OpenTK.Input.MouseButtonEventArgs aArgs)
        {
            SetMouseButton(aArgs.Button, true);
        }

        private void Window_MouseUp(object aSender, OpenTK.Input.MouseButtonEventArgs aArgs)
        {
            SetMouseButton(aArgs.Button, false);
        }

        private void SetMouseButton(OpenTK.Input.MouseButton aButton, bool aState)
        {
            // Mouse buttons not listed here are ignored.
            switch (aButton)
            {
                case OpenTK.Input.MouseButton.Left:
                    mMouseState.SetKey((int)MouseButtons.Left, aState);
                    break;
                case OpenTK.Input.MouseButton.Right:
                    mMouseState.SetKey((int)MouseButtons.Right, aState);
                    break;
                case OpenTK.Input.MouseButton.Middle:
                    mMouseState.SetKey((int)MouseButtons.Middle, aState);
                    break;
                case OpenTK.Input.MouseButton.Button1:
                    mMouseState.SetKey((int)MouseButtons.XButton1, aState);
                    break;
                case OpenTK.Input.MouseButton.Button2:
                    mMouseState.SetKey((int)MouseButtons.XButton2, aState);
                    break;
            }
        }

        private void Window_FocusedChanged(object aSender, EventArgs aArgs)
        {
            // Keys and buttons released while the window is unfocused never report it
            if (!mWindow.Focused)
            {
                // Clearing on focus loss means no key or button stays held while the app is in the
                // background.
                mKeyboardState = KeyboardState.Empty;
                mMouseState = MouseState.Empty;
            }
        }

        private void Window_Closing(object aSender, System.ComponentModel.CancelEventArgs aArgs)
        {
            // The window lives on until Dispose, so that the app can end its frame
            aArgs.Cancel = true;
            // IsClosing now reports true, and the app's loop decides when to Dispose.
            mIsClosing = true;
        }
        #endregion

        #region Joypads
        private static JoypadState ReadJoypad(int aIndex)
        {
            // A joypad that is not connected reads as the empty state.
            OpenTK.Input.JoystickState lState = OpenTK.Input.Joystick.GetState(aIndex);
            if (!lState.IsConnected)
            {
                return JoypadState.Empty;
            }

            OpenTK.Input.JoystickCapabilities lCapabilities = OpenTK.Input.Joystick.GetCapabilities(aIndex);
            JoypadState lJoypad = JoypadState.Empty;
            lJoypad.IsConnected = true;
            lJoypad.Description = OpenTK.Input.GamePad.GetName(aIndex);
            // Buttons beyond BUTTON_COUNT and axes beyond STICK_COUNT are dropped; the loop index
            // is cast straight to OpenTK's button and axis enums.
            for (int i = 0; i < Math.Min(lCapabilities.ButtonCount, JoypadState.BUTTON_COUNT); i++)
            {
                lJoypad.ButtonStates[i] = lState.IsButtonDown((OpenTK.Input.JoystickButton)i);
            }
            for (int i = 0; i < Math.Min(lCapabilities.AxisCount, JoypadState.STICK_COUNT); i++)
            {
                lJoypad.StickStates[i] = lState.GetAxis((OpenTK.Input.JoystickAxis)i);
            }
            return lJoypad;
        }
        #endregion
    }
}
