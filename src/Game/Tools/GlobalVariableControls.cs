using BeatEmUpGame.Data;
using BeatEmUpGame.Data.Character;
using IxnoNix.Framework;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Debugging;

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
