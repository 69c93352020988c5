/*
 * Shows one character's shop costumes as a row of icons under an 80-pixel preview panel, and lets
 * the player browse, buy or inspect them. The constructor loads the character's stand animation
 * and one image library per costume. Process moves a wrapping selection index and, on accept,
 * routes to an owned notice, the purchase flow or a requirement message. Draw reads ownership and
 * availability from the save data every frame, so state changes appear without rebuilding the
 * component; only the costume names are fixed at construction.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using System;
using System.Collections.Generic;

namespace BeatEmUpGame.GameUI.Shop
{
    class ShopSkinSelector : UIComponent
    {
        Constants.CHARACTER_TYPE mCharacter;
        CharAnimator mAnimator;
        ImageLibrary mImgLib;
        List<Image> mImgList;
        List<ImageLibrary> mImgLibs;
        List<String> mNames;
        /// <summary>
        /// Index into the costume lists, kept in 0..mSlots-1 by the wrapping in Process.
        /// </summary>
        int mSelectedIndex;
        /// <summary>
        /// Total pixel width of the icon strip, used by Draw to center the strip under the panel.
        /// </summary>
        int mPanelWidth;
        int mPanelSep;
        int mSlots;
        /// <summary>
        /// Height of the info panel, which is drawn above the component's own bounds.
        /// </summary>
        int mTopHeight;
        String mTxtOwned;
        String mTxtViewRequeriments;
        Color mBgColor;

        public ShopSkinSelector(Constants.CHARACTER_TYPE aCharacter)
        {
            mTxtOwned = Assets.TEXT_MANAGER.GetText("SHOP_COSTUME_OWNED");
            mTxtViewRequeriments = Assets.TEXT_MANAGER.GetText("SHOP_VIEW_REQUERIMENTS");

            mCharacter = aCharacter; 
            mPanelSep = 8;
            mSelectedIndex = 0;
            mAnimator = new CharAnimator();
            mImgList = new List<Image>();
            mImgLibs = new List<ImageLibrary>();
            mTopHeight = 80;
            string[] costumeList;
            // Each supported character selects its stand animation, base image library, costume
            // name list and tinted panel color; any other character throws.
            if (aCharacter == Constants.CHARACTER_TYPE.GAL)
            {
                mAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get("gal").GetAnim("stand"));
                mImgLib = ImageLibraryCollections.Inst.Get("gal");
                costumeList = Constants.SHOP_COSTUMES_GAL;
                mBgColor = Color.BlendTint(Palette.Nes.GREEN_LV1, Palette.BLACK, 0.5f);
            }
            else if (aCharacter == Constants.CHARACTER_TYPE.MINOTAUR)
            {
                mAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get("minotaur").GetAnim("stand"));
                mImgLib = ImageLibraryCollections.Inst.Get("minotaur");
                costumeList = Constants.SHOP_COSTUMES_MINOTAUR;
                mBgColor = Color.BlendTint(Palette.Nes.RED_LV1, Palette.BLACK, 0.5f);
            }
            else if (aCharacter == Constants.CHARACTER_TYPE.MASTER)
            {
                mAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get("master").GetAnim("stand"));
                mImgLib = ImageLibraryCollections.Inst.Get("master");
                costumeList = Constants.SHOP_COSTUMES_MASTER;
                mBgColor = Color.BlendTint(Palette.Nes.ORANGE_LV1, Palette.BLACK, 0.25f);
            }
            else
            {
                throw new ArgumentOutOfRangeException("aCharacter");
            }


            // Each costume name maps to an image library; its life_image becomes the strip icon,
            // and the library itself is passed to the preview draw when that costume is selected.
            foreach (String costumeName in costumeList)
            {
                ImageLibrary imgLib = ImageLibraryCollections.Inst.Get(costumeName);
                mImgLibs.Add(imgLib);
                mImgList.Add(imgLib.GetImage("life_image"));
            }

            mSlots = costumeList.Length;
            // Slots are 16 pixels wide with an 8-pixel gap and no trailing gap: for 5 costumes, 5
            // * (16 + 8) - 8 = 112.
            mPanelWidth = mSlots * (16 + mPanelSep) - mPanelSep;
            mNames = new List<String>();
            for (int i = 0; i < mSlots; i++)
            {
                // Locked costumes get a placeholder name, and this list is not rebuilt if
                // availability changes later.
                if (SaveData.Inst.IsCostumeAvailable(mCharacter, i))
                    mNames.Add(Assets.TEXT_MANAGER.GetText("COSTUME_NAME_" + mCharacter.ToString() + "_" + i));
                else
                    mNames.Add("? ? ?");
            }

            Width = 177;
            Height = 24;


            Skin = BeatEmUpGame.UI.UISkin.Default;
            IsSelectable = true;
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            mAnimator.Update(delta);
        }

        public override void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);
            int inc = 0;
            if (input.TryConsume(InputProvider.BTN.LEFT))
                inc = -1;
            else if (input.TryConsume(InputProvider.BTN.RIGHT))
                inc = +1;
            if (inc != 0)
            {
                // Stepping past either end wraps: left from 0 goes to mSlots - 1, and right from
                // the last slot goes to 0.
                mSelectedIndex += inc;
                if (mSelectedIndex < 0) mSelectedIndex = mSlots - 1;
                else if (mSelectedIndex >= mSlots) mSelectedIndex = 0;
                UICommands.PlaySound(this.Skin.SoundMove);
            }

            if (input.TryConsume(InputProvider.BTN.ACCEPT))
            {
                // ViewCostume is called for every accepted slot, whichever branch follows.
                BeatEmUpGame.Data.SaveData.Inst.ViewCostume(mCharacter, mSelectedIndex);

                if (BeatEmUpGame.Data.SaveData.Inst.IsCostumeOwned(mCharacter, mSelectedIndex))
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    this.Container.Push(new MessageBox(
                    "SHOP_TITLE_ALREADY_HAVE_THIS_COSTUME",
                    "SHOP_MSG_ALREADY_HAVE_THIS_COSTUME",
                    "OK", "", "", "",
                    -1));


                }
                else if (BeatEmUpGame.Data.SaveData.Inst.IsCostumeAvailable(mCharacter, mSelectedIndex))
                {
                    // Purchase handling, including any popups on the given container, is delegated
                    // to SaveData.TryBuyCostume.
                    BeatEmUpGame.Data.SaveData.TryBuyCostume(mCharacter, mSelectedIndex, Container, null, null);
                }
                else
                {
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    // The requirement's text, looked up through its REQ_ key, is passed along with
                    // the format message for the locked costume.
                    this.Container.Push(new MessageBox(
                    "SHOP_TITLE_ITEM_NOT_AVAILABLE",
                    "SHOP_MSG_ITEM_AVAILABLE_WHEN_{0}",
                    "GOT_IT", Assets.TEXT_MANAGER.GetText("REQ_" + BeatEmUpGame.Data.SaveData.Inst.GetCostumeRequeriment(mCharacter, mSelectedIndex).ToString()), "", "",
                    -1));
                }
            }
        }

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            bool avail = BeatEmUpGame.Data.SaveData.Inst.IsCostumeAvailable(mCharacter, mSelectedIndex);
            bool owned = BeatEmUpGame.Data.SaveData.Inst.IsCostumeOwned(mCharacter, mSelectedIndex);

            int charX = X + offsetX;
            int charY = Y + offsetY;
            // The info panel sits mTopHeight plus 4 pixels above the component's Y.
            charY -= mTopHeight;
            charY -= 4;
            float alpha = focusValue;
            Rectangle rectInfo = new Rectangle(charX, charY, Width, mTopHeight);
            rectInfo = Rectangle.Constrain(rectInfo, 2);
            // The gradient runs toward the character's color when the costume is available,
            // otherwise toward very dark gray.
            g.DrawGradient(rectInfo, true, Palette.BLACK,
                avail ? mBgColor : Palette.VERY_DARK_GRAY,
                alpha, alpha);
            rectInfo = Rectangle.Constrain(rectInfo, 1);
            g.DrawRectangleOutlinePointless(rectInfo, Palette.WHITE, alpha);

            // The preview anchor moves to the horizontal center and ends 12 pixels above the
            // component's Y.
            charX += Width / 2;
            charY += mTopHeight;
            charY -= 8;
            Color color = Palette.WHITE;

            // Locked and unowned costumes both tint the preview dark gray; locked ones also get
            // the replace shader below.
            if (!avail)
                color = Palette.DARK_GRAY;
            else if (!owned)
                color = Palette.DARK_GRAY;


            // The shader is switched only around this one draw and reset to null right after, so
            // later draws use the default mode.
            if(!avail)
                g.AddShaderModeChange(Assets.SHADER_REPLACE);

            mAnimator.CurrentFrame.DrawSingle(g, charX - Width / 4, charY, 1, 1, "Character",
                mImgLibs[mSelectedIndex], color);

            if (!avail)
                g.AddShaderModeChange(null);

            Commands.DrawTextLine(g, mNames[mSelectedIndex], Assets.FNT_COMIC, rectInfo.Right - 4, rectInfo.Top + 2, Palette.WHITE, alpha, 1);
            // Owned shows the owned label, available shows "$ " and the price, and locked shows
            // the view-requirements label.
            String costPrice = owned ? mTxtOwned
                            : (avail ? ("$ "+ BeatEmUpGame.Data.SaveData.Inst.GetCostumePrice(mCharacter, mSelectedIndex)) : mTxtViewRequeriments);
            Commands.DrawTextLine(g, costPrice, Assets.FNT_COMIC, rectInfo.CenterX + rectInfo.Width / 4, rectInfo.CenterY, Palette.WHITE, alpha, 0);

            // The strip starts half its width left of center and 16 pixels lower, which puts it 4
            // pixels below the component's Y.
            charX -= mPanelWidth / 2;
            charY += 16;

            bool up = false;
            for (int i = 0; i < mSlots; i++)
            {
                Image img = mImgList[i];
                bool availCostume = BeatEmUpGame.Data.SaveData.Inst.IsCostumeAvailable(mCharacter, i);
                bool ownedCostume = BeatEmUpGame.Data.SaveData.Inst.IsCostumeOwned(mCharacter, i);
                int off = 0;
                // Icon tint encodes state: white for owned, dark gray for available but unbought,
                // black for locked.
                if (ownedCostume)
                {
                    color = Palette.WHITE;
                }
                else if (availCostume)
                {
                    color = Palette.DARK_GRAY;
                }
                else
                {
                    color = Palette.BLACK;
                }
                bool isNew = false;
                // The focused, selected slot bobs: the sine at three cycles per time unit, times 2
                // and rounded, gives an offset in -2..2 that is undone at the end of the loop.
                if (Focused && mSelectedIndex == i)
                {
                    off = MathBasics.Round(MathBasics.Sin((time % 1) * MathBasics.PI * 2 * 3) * 2);
                    charY += off;

                    Rectangle rectArrowSelect = new Rectangle(charX, charY, 16, 16);
                    rectArrowSelect = Rectangle.Constrain(rectArrowSelect,
                        (int)(-1 + MathBasics.Round(Interpolation.Jump((time % 1) * 2) * -4)));

                    g.DrawGradient(rectArrowSelect, true, Palette.WHITE, Palette.BLACK, 0.5f * alpha, 0.5f * alpha);
                    g.DrawRectangleOutlinePointless(rectArrowSelect, Palette.WHITE, alpha);
                }
                if (SaveData.Inst.IsNewCostume(mCharacter, i))
                {
                    isNew = true;
                }
                if(!availCostume)
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);

                g.DrawImage(img, charX, charY, 1, 1, 0, color, alpha);
                if (!availCostume)
                    g.AddShaderModeChange(null);

                // New-costume markers alternate from slot to slot between 12 below and 4 above the
                // icon, starting below.
                if (isNew)
                    Commands.DrawNew(g, time, charX + 8, charY + (up ? -4 : 12), focusValue, 0);
                // Advances by one slot width plus the gap, matching the spacing used for
                // mPanelWidth.
                charX += 16 + mPanelSep;
                charY -= off;
                up = !up;
            }
        }

    }
}
