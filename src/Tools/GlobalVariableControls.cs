/*
 * Declares a class with an empty constructor and a nested interface for components that expose
 * bounds, update over a delta, take input and paint.
 */
using BeatEmUpGame.Data;
using IxnoNix.Framework;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Tools
{
    public class GlobalVariableControls
    {
        public GlobalVariableControls()
        {
        }

        public interface IComponent
        {
            Rectangle Bounds { get; }

            void Update(float aDelta);
            void ProcessInput(float aInput);
            void Paint(Painter g, float aTotalTime);
        }
    }
}
