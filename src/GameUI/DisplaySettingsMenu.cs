/*
 * Builds a display settings menu whose selectors read and write saved video options, plus an entry
 * resetting them to defaults.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    class DisplaySettingsMenu : GameCascadeMenu
    {
        bool mShowExtraHudSettings;

        public DisplaySettingsMenu(bool showExtraHudSettings = false):base()
        {
            mShowExtraHudSettings = showExtraHudSettings;
        }



        protected override void InitializeComponent()
        {
            

            AddHeader("DISPLAY_SETTINGS");
            AddSelector("SCREEN_MODE", SaveData.Inst.CurrentVideoMode, Constants.VIDEO_MODE, SaveData.Inst.SetVideoMode);
            Selector effect = AddSelector("SCREEN_EFFECT", SaveData.Inst.CurrentVideoEffect, Constants.VIDEO_EFFECT, SaveData.Inst.SetVideoEffect);
            Selector scanlines_mode = AddSelector("SCANLINES_MODE", SaveData.Inst.CurrentScanlinesMode, Constants.SCANLINES_MODE, SaveData.Inst.SetScanlinesMode);
            Selector hdr_mode = AddSelector("HDR_LEVEL", SaveData.Inst.CurrentHDRMode, Constants.HDR_MODE, SaveData.Inst.SetHDRMode);
            Selector color_mode = AddSelector("COLOR_MODE", SaveData.Inst.CurrentColorMode, Constants.COLOR_MODE, SaveData.Inst.SetColorMode);
            Selector extraHud = null;
            if (mShowExtraHudSettings)
            {
                extraHud = AddExtraHudSelector();
            }

            


            AddComponent(new TextItem(this.Skin, "DEFAULT_SETTINGS", true, true, true, new System.Action(() =>
            {
                effect.TrySelect("POST_EFFECT_CRT_TV_OLD");
                scanlines_mode.TrySelect("SCANLINES_SLIGHT");
                hdr_mode.TrySelect("HDR_LOW");
                color_mode.TrySelect("COLOR_NORMAL");
                if(extraHud != null)
                    extraHud.TrySelect(Constants.EXTRA_HUD_MODE.EXTRA_HUD_EMPTY.ToString());

            })));
            AddDoneButton();
            AutoCenter();
        }
    }
}
