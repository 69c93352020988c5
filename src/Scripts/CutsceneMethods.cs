/*
 * Turns a stage object entry into a cutscene script based on its Category text. Some categories
 * add steps to the returned script, while others act on the stage player at once and leave the
 * script empty. The countAsActive flag is cleared on every call, and only the default category can
 * set it again.
 */
using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.StageData;
using System;
using IxnoNix.Framework.Utils.Gameplay;

namespace BeatEmUpGame.Scripts
{
    static partial class CutsceneMethods
    {
        internal enum CUTSCENE_TYPE
        {
            DEFAULT, WARP, UNKNOW, GLOBAL_EFFECT,
            LOCAL_EFFECT, BG_SPRITE, EVENT
        }
        static bool mInitialized;

        public static SequentialScript<Cutscene> GetNewCutscene(
            ObjectEntry aParams, Sector aSector, ref bool countAsActive)
        {
            TryInitialize();
            var mode = aParams.StartMode;
            // This is cleared first, so warp, event and effect entries come back as not active.
            countAsActive = false;

            var res = new SequentialScript<Cutscene>();

            CUTSCENE_TYPE category = CUTSCENE_TYPE.UNKNOW;
            // Parsing follows Enum.TryParse: a name must match its case exactly, and a numeric
            // string is also accepted. Any other text throws.
            if(!Enum.TryParse(aParams.Category, out category))
            {
                throw new NotImplementedException("Invalid cutscene type: \"" + aParams.Category + "\"");
            }
            switch (category)
            {
                case CUTSCENE_TYPE.DEFAULT: ComposeDefault(res, aParams, aSector, ref countAsActive); break;
                case CUTSCENE_TYPE.WARP: ComposeWarp(res, aParams, aSector); break;
                // The event fires at once, while the entry is being converted, and the returned
                // script stays empty.
                case CUTSCENE_TYPE.EVENT: StagePlayer.Inst.PerformEvent(aParams.EventIndex); break;
                case CUTSCENE_TYPE.GLOBAL_EFFECT: ComposeGlobalEffect(res, aParams, aSector); break;
                case CUTSCENE_TYPE.LOCAL_EFFECT: ComposeLocalEffect(res, aParams, aSector); break;
                case CUTSCENE_TYPE.BG_SPRITE: ComposeBgSprite(res, aParams, aSector); break;
            }

            // UNKNOW parses but matches no case, so it returns an empty script.
            return res;
        }
        static void ComposeBgSprite(SequentialScript<Cutscene> s, ObjectEntry aParams, Sector aSector)
        {
        }
        static void ComposeWarp(SequentialScript<Cutscene> s, ObjectEntry aParams, Sector aSector)
        {
            // Only X is offset by the sector's position; Z is used as given.
            StagePlayer.Inst.AddWarp(aParams.X + aSector.Position, aParams.Z,
                aParams.WarpDestination, aParams.WarpSizeX, aParams.WarpSizeZ);
        }
        static void ComposeDefault(SequentialScript<Cutscene> s, ObjectEntry aParams,
            Sector aSector, ref bool countAsActive)
        {
            s.AddActions(new Cutscene.Actions.CreateBasicEntry(aParams,
                aSector.Position, ref countAsActive));
            // When the created entry counts as active, a condition is added that checks whether
            // its main actor is dead, lying down or null.
            if(countAsActive)
                s.AddConditions(new Cutscene.Conditions.MainActorIsDeadLiedownOrNull());
        }
        static void TryInitialize()
        {
            if (mInitialized)
                return;
            mInitialized = true;
        }
    }
}
