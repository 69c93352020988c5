/*
 * Builds a pause-style test menu with resume, settings, difficulty, volume, screenshot and quit
 * entries.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using System;

namespace BeatEmUpGame.GameUI
{
    class TestMenu : CascadeMenu
    { 
        protected override void InitializeComponent()
        {
            this.Skin = UISkin.Default;
            this.SetTitle("GAME PAUSED!", "", "", "");
            this.AddComponent(new TextItem(Skin, "Resume", true, true, true, new Action(() =>
            {
                Close(Commands.BackToMainState);
            })));
            this.AddComponent(new TextItem(Skin, "Options", true, true, true, new Action(GoToSettings)));
            this.AddComponent(new Selector(Skin, "Difficulty", true, 0, null, "EASY,NORMAL,HARD,HARDEST,INSANE,UNFAIR", 0));
            this.AddComponent(new ValueItem(Skin, "Music Volume:", true, 0, null));
            this.AddComponent(new ValueItem(Skin, "Sound Volume:", true, 0, null));
            this.AddComponent(new TextItem(Skin, "Take a Screenshot", true, true, true, null));
            this.AddComponent(new TextItem(Skin, "Quit", true, true, true, new Action(() =>
            {
                Close(this.Container.Pop);
            })));
        }

        private void GoToSettings()
        {
            this.Container.Push(new TestMenu());
        }
    }
}
