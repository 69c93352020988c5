/*
 * Declares an editor class whose only member is an empty constructor.
 */
using IxnoNix.Framework;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.Tools
{
    public class EffectsEditor
    {
        public EffectsEditor()
        {
        }
    }
}
