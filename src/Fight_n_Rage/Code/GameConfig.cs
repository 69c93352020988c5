using IxnoNix.Framework;
using GFW = IxnoNix.Framework;

using BeatEmUpGame.Data;
using BeatEmUpGame.Tests;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.GameStates;

using BeatEmUpGame.RageEngine;
using BeatEmUpGame.RageEngine.UI;

namespace BeatEmUpGame
{
    #region GameConfig Class

    public class GameConfig
    {
    }
    #endregion
}
