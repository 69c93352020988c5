/*
 * Shows a scrolling credits panel. The constructor lays out a fixed list of text and image
 * entries, giving each a Y offset taken from the running total in mScrollHeight. Process moves
 * mScrollY forward each frame, faster while down, start or back are held. Once the scroll passes
 * the total height, or, outside full mode, accept or cancel is pressed, Process clears
 * IsSelectable and calls the end callback, and Update then pops the component after its focus has
 * faded. Draw shifts every entry by the scroll, holds entries at or past the end mark in place,
 * and masks the top and bottom edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeatEmUpGame.UI;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using IxnoNix.Services;
using BeatEmUpGame.GameStates;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameUI
{
    class CreditsComponent : UIComponent
    {
        /// <summary>
        /// TINY_MARGIN is added after every entry, and MARGIN is the default blank gap.
        /// </summary>
        const int TINY_MARGIN = 4;
        const int MARGIN = 8;
        const int MARGIN_BIG = 12;

        /// <summary>
        /// Running layout height: each Add call records the current value as the new entry's Y,
        /// then grows it. It is also the scroll distance at which the credits end.
        /// </summary>
        int mScrollHeight;
        /// <summary>
        /// Starts at -Height, so the entry at Y 0 first appears at the panel's bottom edge and
        /// scrolls up.
        /// </summary>
        float mScrollY;
        /// <summary>
        /// Layout Y set by AddEndMark. Entries at or past it stop scrolling; int.MaxValue means no
        /// entry is held if it is never set.
        /// </summary>
        int mEndMark = int.MaxValue;
        readonly List<Entry> mEntries = new List<Entry>();
        /// <summary>
        /// Full mode uses a larger panel with no background or clipping, ignores accept/cancel, and
        /// has gentler fast-forward speeds.
        /// </summary>
        bool mFullMode;
        Action mEndCallback;

        public CreditsComponent(bool aFullMode = false, Action aEndCallback = null)
        {
            
            mFullMode = aFullMode;
            mEndCallback = aEndCallback;
            Skin = UISkin.Default;

            IsSelectable = true;
            UseBigFocusSpeed = true;

            if (mFullMode)
            {
                Width = 354;
                Height = 200;
            }
            else
            {
                Width = 264;
                Height = 150;
            }

            // Centers the panel on (177, 100); for example, a width of 264 and height of 150 give
            // X = 45 and Y = 25.
            X = 177 - Width / 2;
            Y = 100 - Height / 2;

            mScrollY = -Height;

            // The same name is reused for several roles below.
            var ownerName = "Tomás Ledesma";

            AddTextLine("FIGHT'N RAGE", false,Assets.FNT_RAGE, Palette.Nes.RED_LV2);
            AddMargin();

            AddSeparation();

            // Lines passed true are looked up through the localization manager; names and links
            // pass false and are shown as written.
            AddTextLine( "Credits", true);
            AddMargin();
            AddTextLine( "A Game Created by", true);
            AddTextLine( ownerName, false);

            AddMargin();
            AddTextLine( "Music by", true);
            AddTextLine( "Martín Quiroga", false);
            AddTinyTextLine( "mquiroga.example".ToUpperInvariant(), false);

            AddMargin();
            AddMargin();
            AddTextLine( "Graphics", true);
            AddTextLine( ownerName, false);

            AddMargin();
            AddTextLine( "Programmer", true);
            AddTextLine( ownerName, false);

            AddMargin();
            AddTextLine( "Software Development", true);
            AddTextLine( ownerName, false);

            AddMargin();
            AddTextLine( "Sound Effects", true);
            AddTextLine( ownerName, false);
            AddMargin();

            AddSeparation();

            AddTextLine( "Graphics Engine", true);
            AddTextLine( "OpenGL/OpenTK", false);

            AddMargin();

            AddSeparation();

            AddTextLine( "Audio Engine", true);
            AddTextLine( "FMOD By Firefly technologies", false);

            AddMargin();

            AddSeparation();
            AddTextLine( "Royalty Free Resources", true);
            AddMargin();
            AddTextLine( "LIRA MONTES", false);
            AddTinyTextLine( "http://www.liramontes.example/casting".ToUpperInvariant(), false);

            AddMargin();
            AddTextLine( "BRASSTONE & LOWHUM", false);
            AddTinyTextLine( "www.brasstone.example".ToUpperInvariant(), false);

            AddMargin();
            AddTextLine( "Fighting Game Voice Pack", false);
            AddTinyTextLine( "http://harrowcompositions.example/".ToUpperInvariant(), false);

            AddMargin();
            AddTinyTextLine( "http://www.freesfx.co.uk".ToUpperInvariant(), false);
            AddTinyTextLine( "https://www.freesound.org".ToUpperInvariant(), false);
            AddTinyTextLine( "http://opengameart.org".ToUpperInvariant(), false);

            AddMargin();
            AddTextLine( "Audio Kit SFX VO", false);
            
            AddMargin();

            AddSeparation();
            AddTextLine( "Volunteer Testers", true);
            AddMargin();
            AddTextLine( "Andrés Peralta", false);
            AddTextLine( "Pablo Viera", false);
            AddTextLine( "Diego Viera", false);
            AddTextLine( "Lucía Benítez", false);

            AddMargin();

            AddSeparation();
            AddTextLine( "Special Thanks to", true);
            AddMargin();
            AddTextLine( "Carla Méndez", false);
            AddTextLine( "Martín Quiroga", false);
            AddTextLine( "Andrés Peralta", false);

            AddMargin();
            AddTextLine( "AND YOU", true);

            AddMargin();

            AddSeparation();
            // Everything added after this point, the closing presented-by block, is held at a
            // fixed spot by Draw instead of scrolling off.
            AddEndMark();

            AddMargin();
            AddTextLine( "PRESENTED BY", true);
            AddImage( "veldaria_logo_small");
            AddTextLine( "© NORTHWIND PIXEL STUDIO", false, Assets.FNT_CLEARLY, Palette.WHITE);
            AddTextLine( "2014-2017", false, Assets.FNT_CLEARLY, Palette.WHITE);
            AddTinyTextLine( "HTTP://NORTHWINDPIXEL.EXAMPLE", false);

            AddMargin();
            AddMargin();
        }

        private void AddEndMark()
        {
            mEndMark = mScrollHeight;
        }

        public override void Update(float delta)
        {
            base.Update(delta);

            // Called every frame so the title stays hidden while the credits are up.
            TitleState.HideTitle();

            // After Process has ended the credits, the component waits until its focus value has
            // faded to 0 and it is the top component, then removes itself.
            if (IsSelectable == false)
            {
                if (FocusedValue == 0 && Container.TopComponent == this)
                {
                    //pop self
                    Container.Pop();
                }
            }
        }
        public override void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);

            // Base speed in pixels per 1/60 of delta.
            float speed = 0.25f;

            
            if (GameSession.Inst != null)
            {
                // Counts how many of the down, start and back groups are held, from 0 to 3.
                int counter = 0;

                if (GameSession.Inst.IsDownAnyDown())
                    counter++;

                if (GameSession.Inst.IsDownAnyStart())
                    counter++;

                if (GameSession.Inst.IsDownAnyBack())
                    counter++;

                if (counter > 0)
                {
                    // Clears accept and cancel so that buttons held to fast-forward cannot dismiss
                    // the panel through the TryConsume check below.
                    input.SetButtonState(InputProvider.BTN.ACCEPT, false);
                    input.SetButtonState(InputProvider.BTN.CANCEL, false);

                    // One, two or three held groups step the speed up: 2, 4 and 6 normally, or
                    // 1.25, 1.5 and 2 in full mode.
                    if (counter == 1)
                        speed = mFullMode ? 1.25f : 2f;
                    else if (counter == 2)
                        speed = mFullMode ? 1.5f : 4f;
                    else
                        speed = mFullMode ? 2f : 6;
                }
            }

            // For example, with delta = 1/60 and speed 4, the scroll moves 4 pixels this frame.
            mScrollY += delta * speed * 60;

            if (mScrollY > mScrollHeight ||
                    (!mFullMode && (input.TryConsume(InputProvider.BTN.ACCEPT) || input.TryConsume(InputProvider.BTN.CANCEL))))
            {
                // Clearing IsSelectable starts the pop path in Update.
                IsSelectable = false;

                if (mEndCallback != null)
                    mEndCallback();
            }
        }
        /// <summary>
        /// Default line in the comic font, white.
        /// </summary>
        private void AddTextLine(
                string txt, bool translated)
        {
            AddTextLine(
                txt,
                translated,
                Assets.FNT_COMIC,
                Palette.WHITE);
        }
        /// <summary>
        /// Small-font line, used for links.
        /// </summary>
        private void AddTinyTextLine(
                string txt, bool translated)
        {
            AddTextLine(txt, translated, Assets.FONT_SMALL, Palette.WHITE);
        }
        /// <summary>
        /// Places the entry at the current layout height, then advances by its height plus 4. A
        /// line with 16-pixel characters at Y 0 puts the next entry at Y 20.
        /// </summary>
        private void AddTextLine(
                string txt, bool translated, ImageFont font, Color c)
        {
            var entry = Entry.CreateTextLine(
                    txt, mScrollHeight, translated, c, font);
            mScrollHeight += entry.Height + TINY_MARGIN;
            mEntries.Add(entry);
        }
        /// <summary>
        /// Image from the HUD props library, laid out like a text line.
        /// </summary>
        private void AddImage(string imageKey)
        {
            var entry = Entry.CreateImageEntry(Assets.IMGLIB_HUD_PROPS.GetImage(imageKey), mScrollHeight);
            mScrollHeight += entry.Height + TINY_MARGIN;
            mEntries.Add(entry);
        }

        /// <summary>
        /// Adds blank space without creating an entry.
        /// </summary>
        private void AddMargin(int aAmount = MARGIN)
        {
            mScrollHeight += aAmount;
        }
        /// <summary>
        /// Adds an 8-pixel gap, a gray dash line, then a 16-pixel gap.
        /// </summary>
        private void AddSeparation()
        {
            AddMargin();
            AddTextLine("-------", false, Assets.FNT_COMIC, Palette.GRAY);
            AddMargin();
            AddMargin();
        }

        public override void Draw(
                Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            var bounds = GetBoundsAt(offsetX, offsetY);
            // Used as alpha for every element, so the whole panel fades with both its own focus
            // and its parent's.
            var bigFocusValue = FocusedValue * focusValue;

            if (!mFullMode)
            {
                g.DrawRectangle(
                        bounds, Palette.BLACK, bigFocusValue * (mFullMode ? 0.1f : 0.75f));

                g.DrawRectangleOutlinePointless(
                        bounds, Palette.WHITE, bigFocusValue);
            }

            var centerX = bounds.CenterX;

            // Saves the current clip so it can be restored after drawing.
            var lastClip = g.GetLastClipRegion(Assets.SURFACE_INGAME.FullRect);
           
            if (!mFullMode)
            {
                // Outside full mode, entries are clipped to the panel so they don't spill past it.
                bounds = Rectangle.Constrain(bounds, 1);
                g.SetClipRegion(bounds);
            }

            foreach (var e in mEntries)
            {
                var finalScroll = (int)mScrollY;

                // Caps the scroll for held entries. With the cap at mEndMark − 24, an entry at
                // mEndMark is drawn at Top + 24 and stays there while the rest keeps scrolling
                // until mScrollY passes mScrollHeight.
                if (e.Y >= mEndMark)
                    finalScroll = Math.Min(mEndMark - (mFullMode? 3 * 16 : 1 * 24), finalScroll);

                // Screen Y of layout position 0; each entry adds its own Y to this.
                var finalY = bounds.Top - finalScroll;
              
                // Entry.Draw skips entries that lie wholly outside top..bottom.
                e.Draw(g, centerX, finalY, bounds.Top, bounds.Bottom, bigFocusValue);
            }
           
            //draw scroll mask

            g.DrawRectangle(
                    new Rectangle(bounds.X, bounds.Y, bounds.Width, 8),
                    Palette.BLACK, bigFocusValue);
            // The 8-pixel black bars at the top and bottom hide entries as they reach the panel
            // edges.
            g.DrawRectangle(
                    new Rectangle(bounds.X, bounds.Bottom - 8, bounds.Width, 8),
                    Palette.BLACK, bigFocusValue);

            //draw separation gradient
            bounds.Y += 8;
            // Shrinks bounds to the area between the bars, then lays a 16-pixel gradient against
            // each bar, with the alpha order reversed between top and bottom.
            bounds.Height -= (8 * 2);
            g.DrawGradient(
                    bounds.X, bounds.Y, bounds.Width, 2 * 8,
                    true, Palette.BLACK, Palette.BLACK,
                    bigFocusValue, 0);
            g.DrawGradient(
                    bounds.X, bounds.Bottom - 2 * 8, bounds.Width, 2 * 8,
                    true, Palette.BLACK, Palette.BLACK,
                    0, bigFocusValue);

            // Restores the clip saved above.
            if (!mFullMode)
                g.SetClipRegion(lastClip);
        }

        /// <summary>
        /// One laid-out item, either a text line or an image. X is −Width/2, so adding the panel's
        /// centerX centers it horizontally.
        /// </summary>
        private class Entry
        {
            private enum TYPE
            {
                IMAGE,
                TEXT_LINE,
            }

            private TYPE mType;
            private ImageFont mFont;
            private Image mImage;
            private string mText;
            private Color mColor;

            public int X;
            public int Y;
            public int Width;
            public int Height;

            /// <summary>
            /// realY is the layout Y plus the screen offset. The item is skipped once it is a full
            /// height above top or starts below bottom.
            /// </summary>
            public void Draw(Painter g, int aX, int aY, int top, int bottom, float alpha)
            {
                var realY = Y + aY;

                if (mType == TYPE.IMAGE)
                {
                    if (realY < top - mImage.Height)
                        return;
                    if (realY > bottom)
                        return;

                    g.DrawImage(mImage, X + aX, realY, 1, 1, 0, mColor, alpha);
                }
                else
                {
                    if (realY < top - mFont.CharSize.Y)
                        return;
                    if (realY > bottom)
                        return;

                    g.DrawText(mText, mFont, new Vector2D(X + aX, realY), 0, mColor, alpha);
                }
            }

            internal static Entry CreateTextLine(string txt, int y, bool translated = true)
            {
                return CreateTextLine(
                        txt, y, translated, Palette.WHITE, Assets.FNT_COMIC);
            }
            /// <summary>
            /// Localizes the text before measuring, so the width and centering match the text
            /// actually drawn.
            /// </summary>
            internal static Entry CreateTextLine(string aText, int y, bool aTranslated, Color c, ImageFont font)
            {
                Entry e = new Entry();

                e.mType = TYPE.TEXT_LINE;
                e.mText = aText;
                e.mFont = font;

                if (aTranslated)
                    e.mText = LocalizableTextManager.Inst.GetText(e.mText);

                //measure text
                e.Width = font.MeasureStringWidth(e.mText);
                e.Height = font.CharSize.Y;
                // For example, a width of 100 gives X = −50, so the text is drawn from centerX −
                // 50.
                e.X = -e.Width / 2;
                e.Y = y;
                e.mColor = c;

                return e;
            }

            /// <summary>
            /// Image entries are always drawn with a white tint.
            /// </summary>
            internal static Entry CreateImageEntry(Image aImg, int y)
            {
                Entry e = new Entry();

                e.mType = TYPE.IMAGE;
                e.mImage = aImg;
                e.Width = aImg.Width;
                e.Height = aImg.Height;
                e.X = -e.Width / 2;
                e.Y = y;
                e.mColor = Palette.WHITE;

                return e;
            }
        }
    }
}
