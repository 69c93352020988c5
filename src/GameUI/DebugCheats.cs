/*
 * Shows a paged debug menu. Page zero grants coins, resets saves and unlocks endings; later pages
 * list eight requirements each. Moving between pages replaces this menu.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.UI;
using IxnoNix.Framework.Utils;
using System;

namespace BeatEmUpGame.GameUI
{
    class DebugCheats : GameCascadeMenu
    {
        int mPage;

        public DebugCheats(int page = 0)
        {
            mPage = page;
        }

        protected override void InitializeComponent()
        {
            Skin = UISkin.GetCopy(UISkin.Default);
            Skin.Font = Assets.FONT_SMALL;

            AddHeader("DEBUG CHEATS PAGE N-" + (mPage + 1), "", "", "");

            var MAX_PER_PAGE = 8;
            var counter = 0;

            if (mPage > 0)
            {
                AddOption("<- TO PREVIOUS PAGE", () =>
                {
                    Close(() =>
                    {
                        Container.Pop();
                        Container.Push(new DebugCheats(mPage - 1));
                    });
                });
            }
            else
            {
                AddOption("ADD 500 COINS", () =>
                {
                    SaveData.Inst.AddCoins(500);
                    TitleState.ShowCoins();
                });

                AddOption("RESET_SAVE_DATA", () =>
                {
                    SaveData.Inst.Reset();
                });

                foreach (var c in "ABCDEFGH")
                {
                    var snap = c;
                    AddOption("ACTIVATE ENDINGS " + snap, () =>
                    {
                        SaveData.Inst.RegisterEnding(snap, true, false, false);
                        SaveData.Inst.RegisterEnding(snap, false, true, false);
                        SaveData.Inst.RegisterEnding(snap, false, false, true);
                        SaveData.Inst.RegisterEnding(snap, true, true, false);
                        SaveData.Inst.RegisterEnding(snap, true, false, true);
                        SaveData.Inst.RegisterEnding(snap, false, true, true);
                        SaveData.Inst.RegisterEnding(snap, true, true, true);
                        CloseAndPop();
                    });
                }
            }

            if (mPage > 0)
            {
                foreach (var req in Enum.GetValues(typeof(Constants.REQ)))
                {
                    if (counter >= (mPage - 1) * MAX_PER_PAGE && counter < (mPage - 1) * MAX_PER_PAGE + MAX_PER_PAGE)
                    {
                        var txt = "ACTIVATE " + req;

                        var reqSnap = (Constants.REQ)req;

                        if (SaveData.Inst.IsMeetsRequeriments(reqSnap))
                        {
                            AddComponent(new TextItem(Skin, txt, true, false, false));
                        }
                        else
                        {
                            AddOption(txt, () =>
                            {
                                SaveData.Inst.MeetNewRequeriment(reqSnap);
                                CloseAndPop();
                            });
                        }
                    }

                    counter++;
                }
            }

            AddOption("TO NEXT PAGE ->", () =>
            {
                Close(() =>
                {
                    Container.Pop();
                    Container.Push(new DebugCheats(mPage + 1));
                });
            });

            AddDoneButton();

            AutoCenter();
        }

        public override void Update(float delta)
        {
            base.Update(delta);

            TitleState.ShowCoins();
        }
    }
}
