/*
 * Input contract: a Process step, button state queries by button name, and stick direction and
 * position queries by stick name.
 */
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Input
{
    public interface IController
    {
        void Process();

        bool IsDown(string aButton);
        bool IsPressed(string aButton);
        bool IsReleased(string aButton);

        int GetDir(string aStick, bool aHorizontal);
        Vector2D GetPos(string aStick);
    }
}
