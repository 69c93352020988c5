/*
 * Declares an empty GameConfig class in the BeatEmUpGame namespace, with no members.
 */
using IxnoNix.Framework;
using GFW = IxnoNix.Framework;

using BeatEmUpGame.Data;
using BeatEmUpGame.Tests;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.GameStates;


namespace BeatEmUpGame
{
    #region GameConfig Class

    public class GameConfig
    {
    }
    #endregion
}
