using BeatEmUpGame.Data.GameField;
using IxnoNix.Framework;
using IxnoNix.Core;
using IxnoNix.BeatEmUpEngine;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using IxnoNix.Framework.Resources;

namespace BeatEmUpGame.Tools
{
    public class EffectsEditor
    {
        public EffectsEditor()
        {
        }
    }
}
