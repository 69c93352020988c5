/*
 * Pushes the display, gameplay and input sub-menus, and edits the save data's audio volumes
 * directly.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// The main menu's settings: the display, gameplay and input configuration screens, and the audio volumes.
    /// </summary>
    class SettingsMenu : GameCascadeMenu
    {
        protected override void InitializeComponent()
        {
            AddHeader("SETTINGS");

            AddOption("DISPLAY_SETTINGS", () => Container.Push(new DisplaySettingsMenu(true)));
            AddOption("GAMEPLAY_SETTINGS", () => Container.Push(new GameplaySettingsMenu(true)));
            AddOption("INPUT_CONFIGURATION", () => Container.Push(new InputConfigComponent(null)));

            AddComponent(new ValueItem(Skin, "MASTER_VOLUME", true, SaveData.Inst.CurrentMasterVolume, SaveData.Inst.SetMasterVolume));
            AddSelector("BGM_VOLUME", SaveData.Inst.CurrentBgmVolume, new[] { "BGM_MUTED", "BGM_LOW", "BGM_NORMAL" }, SaveData.Inst.SetBgmVolume);
            AddSelector("SFX_VOLUME", SaveData.Inst.CurrentSfxVolume, new[] { "SFX_MUTED", "SFX_LOW", "SFX_NORMAL" }, SaveData.Inst.SetSfxVolume);
            AddSelector("VOICE_VOLUME", SaveData.Inst.CurrentVoiceVolume, new[] { "VOICE_MUTED", "VOICE_LOW", "VOICE_NORMAL" }, SaveData.Inst.SetVoiceVolume);

            AddDoneButton();
            AutoCenter();
        }
    }
}
