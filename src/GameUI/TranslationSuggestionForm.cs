/*
 * Lets a player propose a new translation by showing the original text wrapped to the menu width
 * and a text box prefilled with the part after the first colon. A submitted entry is appended to a
 * per-language feedback file in the user's personal folder before the form closes, while a null
 * entry just closes it. With an accept callback, closing pops the parent and then runs the
 * callback.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.UI;
using System.IO;



namespace BeatEmUpGame.GameUI
{
    class TranslationSuggestionForm : GameCascadeMenu
    {
        private string mOriginalText;
        private Action mAcceptEvent;

        public TranslationSuggestionForm(string aOriginalText, Action aAcceptEvent)
        {
            mOriginalText = aOriginalText;
            mAcceptEvent = aAcceptEvent;
        }

        protected override void InitializeComponent()
        {
            AddHeader("SUGGEST_A_BETTER_TRANSLATION", "", "", "");

            if (mOriginalText != null)
            {
                //text
                var wrapped = Commands.PutWordWraps(mOriginalText, Width / Skin.Font.CharSize.X, ' ');
                var lines = wrapped.Split('\n');
                foreach (var line in lines)
                {
                    AddComponent(new TextItem(Skin, line, false, true, false, null));
                }

                Height += 8;

                //input text
                AddComponent(new TextBoxItem(Skin, OnEnterText, 
                    48, 4, mOriginalText.Substring(mOriginalText.IndexOf(':')+2) ));

            }

            AutoCenter();
        }

        private void OnEnterText(string obj)
        {
            if (obj == null)
            {
                Console.WriteLine("NOT ENTERED TEXT");
                CloseAndPop();
            }
            else
            {
                Console.WriteLine("ENTERED: " + obj);

                //record feedback
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/fightnrage_feedback/";
                // For example, language "es" with crew "QA" gives
                // translation_feedback_es_by_qa.txt, and an empty crew name becomes "somebody".
                string fileName = dir+ "translation_feedback_"+
                    Assets.TEXT_MANAGER.SelectedLang+"_by_"+
                    (Program.TESTING_CREW=="" ? "somebody" : Program.TESTING_CREW.ToLowerInvariant()) +".txt";

                string fileFolder = dir;

                if (!Directory.Exists(fileFolder))
                    Directory.CreateDirectory(fileFolder);

                if (!File.Exists(fileName))
                    File.Create(fileName).Close();

                // Each entry is one line: the V_AUTO_LOAD_ACCESS global, the original text, then
                // the suggestion.
                File.AppendAllText(fileName, 
                    Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS)+
                    ": "+mOriginalText+" ---> "+ obj+"\n");
                Commands.ShowDebugThanks();

                //close
                Action ac = null;

                if (mAcceptEvent != null)
                {
                    if (ac == null)
                    {
                        ac = () =>
                        {
                            Container.Pop();
                            mAcceptEvent();
                        };
                    }
                    Close(ac);
                }
                else
                {
                    CloseAndPop();
                }
            }
        }

    }
}
