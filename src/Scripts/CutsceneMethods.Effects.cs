using BeatEmUpGame.Data;
using IxnoNix.Framework.Utils.Gameplay;
using static BeatEmUpGame.Data.StageData;

namespace BeatEmUpGame.Scripts
{
    static partial class CutsceneMethods
    {
        /// <summary>
        /// Plays the entry's effects in the middle of the screen after its wait.
        /// </summary>
        static void ComposeGlobalEffect(SequentialScript<Cutscene> s, ObjectEntry aParams, Sector aSector)
        {
            // WaitFrames counts 60 frames per second, so 30 frames become a 0.5 wait.
            s.AddWait(aParams.WaitFrames / 60f);
            s.AddActionCode(delegate
            {
                // The camera is read when the action runs, not when the script is composed. The
                // effect lands wherever the camera is at that moment.
                int lX = StagePlayer.Inst.CurrentCameraPosRounded;
                int lZ = GameField.Inst.GetCenterZ(lX);
                Code.Effects.MakeEffectsByName(aParams.EffectType, lX, GameField.Inst.Camera.CenterY - lZ / 2, lZ, 0, aParams.Flip ? -1 : 1);
            });
        }

        /// <summary>
        /// Plays the entry's effects at its place of the sector (its altitude over the floor) after its wait.
        /// </summary>
        static void ComposeLocalEffect(SequentialScript<Cutscene> s, ObjectEntry aParams, Sector aSector)
        {
            // Here X is fixed at compose time as the sector position plus the entry offset.
            int lX = aSector.Position + aParams.X;
            s.AddWait(aParams.WaitFrames / 60f);
            s.AddActionCode(delegate
            {
                // Height is the floor at that spot, ignoring walls, plus the entry's Y. Flip turns
                // direction 1 into -1.
                Code.Effects.MakeEffectsByName(aParams.EffectType, lX, GameField.Inst.GetFloorAtWithoutWalls(lX, aParams.Z, true) + aParams.Y, aParams.Z, 0, aParams.Flip ? -1 : 1);
            });
        }
    }
}
