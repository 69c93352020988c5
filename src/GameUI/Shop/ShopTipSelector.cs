/*
 * Presents a grid of tip slots with the selected tip's name on a title panel, and opens a tip view
 * when one is accepted. Process moves a column/row selection, with columns wrapping and rows
 * clamped, then turns it into a list index through GetIndex. Draw and the accept handler both
 * reach the tip list through that same mapping. Availability and newness are read from the save
 * data each frame, while the displayed names are computed once in the constructor.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using System;

namespace BeatEmUpGame.GameUI.Shop
{
    public class ShopTipSelector : UIComponent
    {
        /// <summary>
        /// Grid dimensions, 8 by 4 unless given, fixed for the component's lifetime.
        /// </summary>
        readonly int COLUMNS;
        readonly int ROWS;

        Coord2D mSelection;
        Constants.TIP [] mTipList;
        String[] mTipNames;
        int mTitleSize;
        int mSelectionIndex;
        /// <summary>
        /// Total height used to lay out the grid in Draw, separate from the one-line Height of the
        /// component.
        /// </summary>
        int mHeight;

        public ShopTipSelector(Constants.TIP[] tipList, int columns = 8, int rows = 4) : base()
        {
            this.COLUMNS = columns; 
            this.ROWS = rows;

            mSelection = Coord2D.Zero;
            mSelectionIndex = 0;
            this.Skin = UISkin.Default;

            mTipList = tipList;

            Width = 288;
            Height = Skin.Font.Height + 4;
            mHeight = 100;
            mTitleSize = Skin.Font.Height + 4;

            // Names are resolved once, so a tip that becomes available later keeps its placeholder
            // until a new selector is built.
            mTipNames = new String[mTipList.Length];
            for (int i = 0; i < mTipList.Length; i++)
                if (BeatEmUpGame.Data.SaveData.Inst.IsTipAvailable(mTipList[i]))
                    mTipNames[i] = Assets.TEXT_MANAGER.GetText(String.Format("TIP_{0}_NAME", mTipList[i].ToString()));
                else
                    mTipNames[i] = " ? ? ? ";


            this.IsSelectable = true;
            Enabled = true;
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        public override void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);

            Coord2D lastSelection = mSelection;
            if (input.TryConsume(InputProvider.BTN.LEFT))
            {
                mSelection.X--;
                if (mSelection.X < 0)
                {
                    mSelection.X = COLUMNS - 1;
                }
            }
            else if (input.TryConsume(InputProvider.BTN.RIGHT))
            {
                mSelection.X++;
                if (mSelection.X >= COLUMNS)
                    mSelection.X = 0;
            }

            // Rows clamp instead of wrapping; because of the && order, UP is not consumed on the
            // top row and DOWN is not consumed on the bottom row.
            if(mSelection.Y > 0 && input.TryConsume(InputProvider.BTN.UP))
                mSelection.Y--;
            else if(mSelection.Y < ROWS - 1 && input.TryConsume(InputProvider.BTN.DOWN))
                mSelection.Y++;

            if(lastSelection != mSelection)
                UICommands.PlaySound(this.Skin.SoundMove);

            // The index is recomputed every frame so that Draw and the accept branch below agree
            // on the tip.
            mSelectionIndex = GetIndex(mSelection.X, mSelection.Y);

            if (input.TryConsume(InputProvider.BTN.ACCEPT))
            {
                UICommands.PlaySound(this.Skin.SoundSelect);
                Constants.TIP tip = mTipList[mSelectionIndex];
                // Available tips are marked viewed and opened; any other tip opens the
                // TIP_NOT_AVAILABLE entry instead.
                if (BeatEmUpGame.Data.SaveData.Inst.IsTipAvailable(tip))
                {
                    SaveData.Inst.ViewTip(tip);
                    this.Container.Push(new TipContainer(tip));
                }
                else
                {
                    this.Container.Push(new TipContainer(Constants.TIP.TIP_NOT_AVAILABLE));
                }
            }
        }

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            Commands.DrawTextOnPanel(g, mTipNames[mSelectionIndex], Skin.Font,
                X + offsetX + Width / 2, Y + offsetY + 2,
                Palette.BLACK, Palette.GREEN, Palette.WHITE, 0.5f * focusValue, focusValue, 0);

            // Cells divide the width and the space under the title evenly; with the default 8
            // columns, 288 / 8 = 36 pixels per cell, and the first centers sit half a cell in.
            int xadv = Width / COLUMNS;
            int yadv = (mHeight - mTitleSize) / ROWS;
            int xInit = X + offsetX + xadv / 2;
            int yInit = Y + offsetY + mTitleSize + yadv / 2;
            int xx = xInit;
            int yy = yInit;
            for (int j = 0; j < ROWS; j++)
            {
                for (int i = 0; i < COLUMNS; i++)
                {
                    Color boxColor = Palette.BLACK;
                    Color textColor = Palette.DARK_GRAY;
                    int boxSize = 8;

                    int currentIndex = GetIndex(i, j);

                    bool avail = SaveData.Inst.IsTipAvailable(mTipList[currentIndex]);
                    bool isnew = SaveData.Inst.IsNewTip(mTipList[currentIndex]);

                    if(avail)
                        textColor = Palette.DARK_GREEN;
                    else
                        textColor = Palette.DARK_RED;

                    int sel = 0;
                    bool selected = mSelection.X == i && mSelection.Y == j;
                    if (Focused)
                    {
                        

                        // The selected cell bobs by -2..2 at three cycles per time unit, and its
                        // box pulses between 8 and 12 pixels at two cycles.
                        if (selected )
                        {
                            sel = MathBasics.Round(MathBasics.Sin((time % 1) * MathBasics.PI * 2 * 3) * 2);

                            boxSize = 10 + MathBasics.Round(MathBasics.Sin((time % 1) * MathBasics.PI * 2 * 2) * 2);

                            if(avail)
                            {
                                boxColor = Palette.VERY_DARK_GREEN;
                                textColor = Palette.YELLOW;
                            }
                            else
                            {
                                boxColor = Palette.VERY_DARK_RED;
                                textColor = Palette.LIGHT_ORANGE;
                            }
                        }
                    }

                    

                    yy += sel;

                    g.DrawRectangle(boxSize, boxSize, new Vector2D(xx, yy), boxColor, focusValue * 0.5f);
                    // The outline is drawn one pixel smaller than the filled box, and that reduced
                    // size also scales the flash lights.
                    boxSize--;
                    g.DrawRectangleOutline(boxSize, boxSize, new Vector2D(xx, yy), textColor, focusValue);


                    if (Focused)
                    {
                        if (selected )
                        {
                            
                            // The flash lights use additive blending, which is reset to normal
                            // right after so later drawing is unaffected.
                            g.AddBlendModeChange(BLEND_MODE.ADD);
                            Commands.DrawFlashLight(g, xx, yy, boxSize * 2, boxSize * 2, Palette.WHITE, focusValue * 0.5f, true, true);
                            Commands.DrawFlashLight(g, xx, yy, 3, boxSize * 3, Palette.WHITE, focusValue, true, true);
                            Commands.DrawFlashLight(g, xx, yy, boxSize * 3, 3, Palette.WHITE, focusValue, true, true);
                            g.AddBlendModeChange(BLEND_MODE.NORMAL);
                        }
                    }
                    
                    g.DrawImage(Assets.FNT_CLEARLY.GetImage('?'), xx - Assets.FNT_CLEARLY.Width / 2, yy - Assets.FNT_CLEARLY.Height / 2, 1, 1, 0, textColor, focusValue);

                    if (isnew)
                        Commands.DrawNew(g, time, xx, yy + 4,focusValue,0);

                    // Undoes the bob offset so the next cell in the row starts at the row's
                    // baseline.
                    yy -= sel;
                    xx += xadv;
                }
                yy += yadv;
                xx = xInit;
            }
        }

        int GetIndex(int col, int row)
        {
            // Row-major index wrapped by the list length: with 8 columns and 20 tips, cell (1, 3)
            // gives 1 + 24 = 25, which maps to tip 5, so cells repeat tips when the grid is larger
            // than the list.
            return (col + row * COLUMNS) % mTipList.Length;
        }

    }
}
