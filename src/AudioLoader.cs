/*
 * Loads a script that registers background music and jingles with the music player, and turns its
 * stage-scoped event variables into music actions. The singleton constructor binds script
 * functions, then runs the script. Each call to $set_stage first converts the pending "ev_"
 * variables into actions keyed by the stage that was active until then, then switches stage. After
 * the script ends, one last evaluation picks up the final stage's variables. PerformAction later
 * runs a stored action by its combined key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using ValneTix;

namespace BeatEmUpGame
{
    class AudioLoader
    {
        /// <summary>
        /// Backing field for Inst. Building the instance parses and runs the script, so the first
        /// access does all loading.
        /// </summary>
        public static AudioLoader mInst;
        public static AudioLoader Inst
        {
            get
            {
                if (mInst == null)
                {
                    mInst = new AudioLoader();
                }
                return mInst;
            }
        }

        /// <summary>
        /// Stage name used as the prefix of action keys. While it is empty, evaluation stores no
        /// actions.
        /// </summary>
        private string mActualStage = "";
        private readonly Dictionary <string, Action> mActions = new Dictionary<string, Action>();

        private AudioLoader()
        {
            Console.WriteLine("Start Audio Loader Initialization...");

            // The functions must be bound before Run, because the script calls them while it
            // executes.
            mContext = new GlobalContext(null, 65536);
            Parser ruleParser = new Parser();
            CompiledCode compiledCode = ruleParser.ParseString(PathIndexer.ReadAllText(PathIndexer.GetPath("assets/scripts/musical_events.valnetix")), 1, 1);

            mContext.BindFunction("$include_bgm", FuncIncludeBgm, "key_name,file_name");
            mContext.BindFunction("$include_jingle", FuncIncludeJingle, "key_name,file_name");

            mContext.BindFunction("$set_stage", FuncSetStage, "stage_name");

            compiledCode.Run(mContext);
            // Without this call, the events declared after the last $set_stage would never be
            // turned into actions.
            EvaluateCurrentVariables();
        }

        private IValue FuncSetStage(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateArgumentCount(aValues.Length, 1);

            // The old stage name is still set here, so variables gathered since the previous
            // $set_stage are keyed to that stage and not to the new one.
            EvaluateCurrentVariables();

            mActualStage = aValues[0].AsString;
            return null;
        }

        private void EvaluateCurrentVariables()
        {
            // This covers the script before its first $set_stage. It clears the two names and
            // builds nothing; Flush is skipped on this path.
            if (string.IsNullOrWhiteSpace(mActualStage))
            {
                mContext.ClearVariable("$include_bgm");
                mContext.ClearVariable("$include_jingle");

                return;
            }

            foreach (string varName in mContext.GetValueNames())
            {
                if (varName.StartsWith("ev_"))
                {
                    string quantum = mContext.GetString(varName);
                    Action action = null;

                    // Each variable value selects a music command. The delegate is built now and
                    // only invoked later through PerformAction.
                    switch (quantum)
                    {
                        case "FADE_OUT":
                            action = delegate
                                {
                                    Console.WriteLine("Music Fade Out");
                                    Commands.MusicStop(true);
                                };
                            break;
                        case "FADE_OUT_FAST":
                            action = delegate
                            {
                                Console.WriteLine("Music Fade Out Fast");
                                Commands.MusicStop(1f);
                            };
                            break;
                        case "FADE_OUT_VERY_FAST":
                            action = delegate
                            {
                                Console.WriteLine("Music Fade Out Very Fast");
                                Commands.MusicStop(2f);
                            };
                            break;
                        case "STOP":
                            action = delegate
                            {
                                Console.WriteLine("Music Stop");
                                Commands.MusicStop(false);
                            };
                            break;
                        default:
                            {
                                // The song name is the text after the first colon.
                                // "STOP_FADE_IN:boss" gives song "boss", played with fade-in after
                                // stopping the current music; "FADE_IN:boss" skips the stop.
                                if (quantum.StartsWith("STOP_FADE_IN:") || quantum.StartsWith("FADE_IN:"))
                                {
                                    string finalStr = quantum.Substring(quantum.IndexOf(':') + 1);

                                    action = GeneratePlaySongAction(finalStr, true, false, quantum.StartsWith("STOP"));
                                }
                                else if (quantum.StartsWith("RESTART:"))
                                {
                                    string finalStr = quantum.Substring(quantum.IndexOf(':') + 1);

                                    action = GeneratePlaySongAction(finalStr, true, true);
                                }
                                else if (quantum == "")
                                {
                                    action = delegate
                                        {
                                            Console.WriteLine("Don't change");
                                        };
                                }
                                else
                                {
                                    // Any other value is taken as a song name and played without
                                    // fading.
                                    action = GeneratePlaySongAction(quantum, false, false);

                                }
                                break;
                            }
                    }

                    // A stage "forest" with variable "ev_boss" yields key "forest_ev_boss".
                    // Dictionary.Add throws if the same stage and variable name are evaluated
                    // twice.
                    mActions.Add(mActualStage + "_" + varName, action);
                }

            }

            // Presumably clears the evaluated variables so the next stage starts without them; the
            // existing entries stay in mActions.
            mContext.Flush();
        }

        /// <summary>
        /// Whether the song exists is checked when the action is built, so the $include call for a
        /// song must run before the stage that uses it is evaluated.
        /// </summary>
        private Action GeneratePlaySongAction(string song, bool fadeIn, bool restart, bool stopPrevious = false)
        {
            if (!MusicPlayer.Inst.HasMusic(song))
            {
                Console.WriteLine("ERROR: Music \"" + song + "\" not found.");

                return delegate
                {
                    Console.WriteLine("WARNING: Trying to play invalid music \"" + song + "\"");
                };
            }

            if (restart)
            {
                // A restart stops the current music at once and calls MusicPlay with -1f, so the
                // fadeIn flag plays no part on this path.
                return delegate
                {
                    Console.WriteLine("Music Restart: \"" + song + "\" ");
                    Commands.MusicStop(false);
                    Commands.MusicPlay(song, -1f);
                };
            }

            return delegate
            {
                Console.WriteLine("Music Play: \"" + song + "\" " + (fadeIn ? "with Fade In" : "Instantly") + (stopPrevious ? " stopping previous." : ""));
                if (stopPrevious)
                    Commands.MusicStop(false);
                Commands.MusicPlay(song, fadeIn);
            };
        }

        private GlobalContext mContext;

        /// <summary>
        /// Differs from FuncIncludeBgm only in passing false instead of true as the fourth AddMusic
        /// argument. Missing files are skipped with a warning.
        /// </summary>
        private IValue FuncIncludeJingle(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateArgumentCount(aValues.Length, 2);

            string finalPath;

            if (EvaluateFileExistence(aValues[1].AsString, out finalPath))
            {
                MusicPlayer.Inst.AddMusic(aValues[0].AsString, finalPath, 1f, false, 1f);
            }

            return null;
        }

        private IValue FuncIncludeBgm(GlobalContext aContext, params IValue[] aValues)
        {
            aContext.ValidateArgumentCount(aValues.Length, 2);

            string finalPath;

            if (EvaluateFileExistence(aValues[1].AsString, out finalPath))
            {
                MusicPlayer.Inst.AddMusic(aValues[0].AsString, finalPath, 1f, true, 1f);
            }

            return null;
        }

        private bool EvaluateFileExistence(string value, out string fileName)
        {
            // A value of "town" becomes "assets/bgm/town.ogg". The existence check uses the
            // resolved path, but the caller receives this relative form.
            fileName = "assets/bgm/" + value + ".ogg";

            if (File.Exists(PathIndexer.GetPath(fileName)))
            {
                return true;
            }
            else
            {
                Console.WriteLine("WARNING: Included Music File \"" + fileName + "\" not found!");
                return false;
            }
        }

        /// <summary>
        /// Calling this through Inst forces the loader, and therefore the script, to be built at a
        /// chosen moment.
        /// </summary>
        internal void Peek()
        {
            Console.WriteLine("Audio Loader was Initialized!");
        }

        public void PerformAction(string key)
        {
            Action v;

            // An unknown key only logs a warning, so callers get no error and no music change.
            if (!mActions.TryGetValue(key, out v))
            {
                Console.WriteLine("WARNING: MUSICAL ACTION \"" + key + "\" NOT FOUND!");
                return;
            }

            v();
        }
    }
}
