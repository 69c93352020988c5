/*
 * Builds a language menu listing the saved language first, then the others, where picking one
 * saves it, applies it and returns to the title.
 */
using BeatEmUpGame.Data;
using IxnoNix.Services;

namespace BeatEmUpGame.GameUI
{
    class LanguageSelectionMenu : GameCascadeMenu
    {
        protected override void InitializeComponent()
        {
            AddHeader("LANGUAGE_SELECTION", "", "","");

            string currentLang = SaveData.Inst.CurrentLang;
            AddLangOption(currentLang);

            foreach (string aLang in LocalizableTextManager.Inst.GetLanguages())
            {
                if (aLang != currentLang)
                    AddLangOption(aLang);
            }
            AddCancelButton();
            AutoCenter();
        }

        void AddLangOption(string aLang)
        {
            AddOption(aLang, () =>
                          {
                              SaveData.Inst.CurrentLang = aLang;
                              LocalizableTextManager.Inst.TrySelectLanguage(aLang);
                              Commands.GoToTitle();
                          });
        }
    }
}
