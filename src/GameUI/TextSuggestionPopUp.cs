/*
 * Collects recent text lines in a shared static list and shows them as options. Choosing one asks
 * for confirmation, then opens a translation suggestion form for that text.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using System;
using System.Collections.Generic;

namespace BeatEmUpGame.GameUI
{
    class TextSuggestionPopUp : GameCascadeMenu
    {
        static readonly List<String> mTextLines = new List<String>();
        /// <summary>
        /// Removes digits, backslashes, tildes and carets, and keeps at most 12 lines by dropping
        /// the oldest first.
        /// </summary>
        public static void AddTextLine(String aText)
        {
            String text = "";
            for (int i = 0; i < aText.Length; ++i)
            {
                char ch = aText[i];
                if (char.IsDigit(ch) || ch == '\\' || ch == '~' || ch == '^')
                    continue;
                text += ch;
            }
            if (mTextLines.Count >= 12)
                mTextLines.RemoveAt(0);
            mTextLines.Add(text);
        }

        public TextSuggestionPopUp() : base()
        {
            // Works on a skin obtained from UISkin.GetCopy, then switches that skin to the small
            // font.
            this.Skin = UISkin.GetCopy(UISkin.Default);
            Skin.Font = Assets.FONT_SMALL;
        }

        protected override void InitializeComponent()
        {
            

            AddHeader("REVIEW_TEXTS");

            if (mTextLines.Count > 0)
            {
                foreach(String str in mTextLines)
                {
                    AddTextToTranslate(str);
                }
                SetLastAsDefault();
            }

            AddDoneButton();

            AutoCenter();
        }

        void AddTextToTranslate(String text)
        {
            int sizeForDisplay = 80;
            String dispText;
            // Long texts are cut to 75 characters plus "{...}", 80 in all; the full text still
            // goes to the action.
            if(text.Length > sizeForDisplay)
            {
                dispText = text.Substring(0, sizeForDisplay-5) +"{...}";
            }
            else
            {
                dispText = text;
            }

            AddOption(dispText, ModifyText(text));
        }

        Action ModifyText(String text)
        {
            return () =>
            {
                this.Container.Push(new ConfirmationPopUp(
                    "IS_THIS_TEXT_OK?",
                    text, 
                    true, 
                    null,
                    EnterSuggestion(text)));
            };
        }

        Action EnterSuggestion(String text)
        {
            return () =>
            {
                this.Container.Push(new TranslationSuggestionForm(
                    text, CloseAndPop));
            };
        }
    }
}
