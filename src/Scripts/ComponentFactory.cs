/*
 * Builds character components from a string key, with fixed settings for each key and the "dpad"
 * input name for the sequencers, and disposes components when they are handed back.
 */
using DorteRia;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Scripts
{
    class ComponentFactory : IFactory<IGameCharacterComponent, object>
    {
        public IGameCharacterComponent CreateNew(string aArgument, object aParameters)
        {
            switch (aArgument)
            {
                case "surf_table":
                    return new BeatEmUpGame.Data.Components.SurfTable();
                case "double_tap":
                    return new DorteRia.Components.SequencerDoubleTap("dpad");
                case "anti_air":
                    return new DorteRia.Components.SequencerDownUp("dpad");
                case "back_forward":
                    return new DorteRia.Components.SequencerLeftRight("dpad");
                case "parry":
                    return new DorteRia.Components.SequencerClassicDirectionalParry(
                        "dpad", 0.133333334f, 0.5f);
            }
            // A key that is not listed, null included, gives null instead of throwing, so callers
            // must check the result.
            return null;
        }

        public void Recycle(IGameCharacterComponent aObject)
        {
            aObject.Dispose();
        }
    }
}
