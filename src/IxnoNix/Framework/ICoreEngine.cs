/*
 * Platform engine contract: owns display and audio engines, is initialized from an AppDescriptor,
 * processes events, reports keyboard, mouse and per-index joypad state, presents, and closes.
 */
using System;

namespace IxnoNix.Framework
{
    public interface ICoreEngine : IDisposable
    {
        IDisplayEngine DisplayEngine { get; }
        IAudioEngine AudioEngine { get; }

        bool Focused { get; }
        bool IsClosing { get; }

        void Initialize(AppDescriptor aDescriptor);
        void ProcessEvents();

        KeyboardState GetKeyboardState();
        MouseState GetMouseState();
        JoypadState GetJoypadState(int aIndex);

        void Present();
        void Close();
    }
}
