/*
 * Shows a speedrun result popup that lists each recorded stage's time and its difference from a
 * comparison, followed by the current stage and play time. The stat component sizes itself from
 * GameSession's stage time list, and while drawing it reads the parallel name and performance
 * lists at the same index.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using System;

namespace BeatEmUpGame.GameUI
{
    class SpeedrunResultPopup : GameCascadeMenu
    {
        protected override void InitializeComponent()
        {
            AddHeader("TITLE_SPEEDRUN_RESULT");

            AddComponent(new SpeedrunStatComponent());

            AddDoneButton();

            AutoCenter();
        }
    }

    class SpeedrunStatComponent : UIComponent
    {
        public SpeedrunStatComponent() : base()
        {
            this.Skin = UISkin.Default;
            Width = 177;
            // One text row per recorded stage plus one for the current stage, with 4 pixels of
            // padding.
            Height = (GameSession.Inst.CurrentTimesByStage.Count + 1) * Assets.FONT_SMALL_PLAIN.Height + 4;
            IsSelectable = false;
        }

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            // Nothing is drawn while the popup has no focus value.
            if (focusValue <= 0)
                return;
            ImageFont font = Assets.FONT_SMALL_PLAIN;
            int x = X + offsetX - 2;
            int y = Y + offsetY - 2;

            String lastTimeDisplay = "";
            String timeDiference = "";
            String stageName = "";
            int j = 0; ;
            if (GameSession.Inst.CurrentTimesByStage != null)
            {
                Rectangle r = new Rectangle(x, y, Width + 4, Height + 1);
                g.DrawRectangle(r, Palette.BLACK, 0.85f);
                g.DrawRectangleOutlinePointless(r, Palette.GRAY, 1.00f);
                y += 3;
                for (int i = 0; i < GameSession.Inst.CurrentTimesByStage.Count; i++)
                {
                    int horizontalDisplayIndex = i; 

                    Color textColor = Palette.GRAY;
                    Color negativeColor = textColor;
                    Color positiveColor = textColor;

                    if (horizontalDisplayIndex >= 0 && horizontalDisplayIndex < GameSession.Inst.CurrentTimesByStage.Count)
                    {
                        Tuple<String, float> stageTime = GameSession.Inst.CurrentTimesByStage[horizontalDisplayIndex];
                        int timeDiff = GameSession.Inst.SpeedrunPerformanceReport[horizontalDisplayIndex];
                        stageName = GameSession.Inst.SpeedrunNames[horizontalDisplayIndex];


                        // A positive difference gets "+" and orange, a negative one gets "-" and
                        // green, and zero shows "--"; for example, -5 shows "-" followed by the
                        // formatted 5.
                        if (timeDiff != 0)
                        {
                            timeDiference = (timeDiff > 0 ?
                                "+" : "-")
                                + Commands.GetTimeStringHMS(Math.Abs(timeDiff), true);

                            negativeColor = timeDiff < 0 ? Palette.GREEN : Palette.ORANGE;
                        }
                        else
                            timeDiference = "--";

                        lastTimeDisplay = Commands.GetTimeStringHMS(stageTime.Item2, true);
                    }

                    // Rows are numbered from 1, and the difference column sits 56 pixels left of
                    // the time column.
                    Commands.DrawTextLine(g, (j+1) + ": " + stageName, font, x + 4, y, textColor, 1, -1);
                    Commands.DrawTextLine(g, timeDiference, font, x + Width - 56, y, negativeColor, 1, 1);
                    Commands.DrawTextLine(g, " --- " + lastTimeDisplay, font, x + Width, y, positiveColor, 1, 1);


                    y += font.Height;
                    j++;
                }

                // After the loop j equals the stage count, so the current stage is numbered one
                // past the last recorded stage.
                Commands.DrawTextLine(g, (j+1) + ": " + GameSession.Inst.CurrentStageDisplayName, 
                    font, x + 4, y, Palette.WHITE, 1, -1);
                Commands.DrawTextLine(g, " --- " + Commands.GetTimeStringHMS(GameSession.Inst.CurrentPlayTime, true),
                    font, x + Width, y, Palette.GREEN, 1, 1);
            }

        }
    }
}
