/*
 * Provides the game's shared static toolkit: HUD and panel drawing helpers, a keyboard and gamepad
 * test overlay, full-screen transition effects, game-state navigation, per-mode setup written into
 * Globals, sound playback with stage echo, floor-contact effects per ground type, achievement
 * checks and assorted parsing and formatting helpers. Mode entry points such as StartStoryMode,
 * StartVsMode and Retry first write Globals, then store the requested transitions in static fields
 * exposed through RequestedTransitionStart and RequestedTransitionEnd, and finally queue a new
 * GameplayState. Sound helpers funnel into PlaySound or PlayDelayedSound, which add echo copies
 * tagged "~rN" from StagePlayer's reverb settings so StopSoundTag can cancel them together. Static
 * state is shared across calls: the lazily built key layout, the transition requests, the coin HUD
 * counters that UpdateCoinAnimation must fill before DrawCoins draws anything, the echo switch and
 * the one-shot how-to-play callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxnoNix.Core;
using IxnoNix.Framework;
using DorteRia;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameUI;
using BeatEmUpGame.UI;
using BeatEmUpGame.GameStates;
using static BeatEmUpGame.Data.Code;
using BeatEmUpGame.Scripts.StageListeners;
using BeatEmUpGame.Tests;

namespace BeatEmUpGame
{
    /// <summary>
    /// Every member is static; besides the pure helpers, the class keeps mutable static state (key
    /// layout cache, transition requests, coin counters, the echo switch and the how-to-play
    /// callback) that persists across game states until something overwrites it.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// One key cap of the keyboard test overlay: rect is relative to the overlay's top-left
        /// corner and keyName is the label drawn on it. Instances are only created by AddKeyRect.
        /// </summary>
        private class KeyboardKey
        {
            public Rectangle rect;
            public string keyName;

            /// <summary>
            /// Draws the cap at (x, y) plus rect, shaded by keyState as DrawInput computes it: -1
            /// released this frame, 0 idle, +1 pressed this frame, +2 held. The background colour
            /// shows which keyboard profile in SaveData binds k, so mappings can be checked while
            /// pressing keys.
            /// </summary>
            internal void Draw(Painter g, int x, int y, int keyState, Key k)
            {
                // Offsets give a press animation: a released key pops one pixel up-left, a fresh
                // press sinks two pixels down-right and a held key rests one pixel down-right.
                if (keyState == -1)
                {
                    x -= 1;
                    y -= 1;
                }
                else if(keyState == +1)
                {
                    x += 2;
                    y += 2;
                }
                else if (keyState == +2)
                {
                    x += 1;
                    y += 1;
                }
                Rectangle r = new Rectangle(x + rect.X, y + rect.Y, rect.Width, rect.Height);
                // Only the pressed and held states count as down; a just-released key is drawn at
                // half alpha like an idle one and differs only by its offset.
                bool isDown = keyState > 0;
                float alpha = (isDown ? 1f : 0.5f);
                Color bgColor = Palette.BLACK;
                // Scans profiles in the dictionary's enumeration order and stops at the first of
                // KEYBOARD_1, KEYBOARD_2 or KEYBOARD_3 whose index list contains k; other profile
                // names are skipped, and a key bound nowhere keeps the black background. A key
                // bound in two profiles takes the colour of whichever is enumerated first.
                foreach (var kvp in SaveData.Inst.InputData)
                {
                    if (kvp.Key == "KEYBOARD_1")
                    {
                        // continue rather than break, so a profile that does not bind this key
                        // lets the scan move on to the next profile.
                        if (!kvp.Value.Indexs.Contains((int)k))
                            continue;
                        bgColor = Palette.VIOLET;
                        break;
                    }
                    else if (kvp.Key == "KEYBOARD_2")
                    {
                        if (!kvp.Value.Indexs.Contains((int)k))
                            continue;
                        bgColor = Palette.RED;
                        break;
                    }
                    else if (kvp.Key == "KEYBOARD_3")
                    {
                        if (!kvp.Value.Indexs.Contains((int)k))
                            continue;
                        bgColor = Palette.DARK_GREEN;
                        break;
                    }
                }
                // Down keys are tinted toward white, keeping the profile colour visible but
                // brightened.
                if (isDown)
                    bgColor = Color.BlendTint(bgColor, Palette.WHITE);
                g.DrawRectangle(r, bgColor, alpha);
                g.DrawRectangleOutline(r, Palette.WHITE, alpha);

                ImageFont f = Assets.FONT_SMALL;
                // With the small font not loaded only the label is skipped; the cap fill and
                // outline have already been drawn.
                if (!f.IsLoaded)
                    return;
                // Centres the label on the cap: for a cap centred at (40, 20), a 12-pixel-wide
                // label and 6-pixel-tall glyphs, the text starts at (34, 16), the extra -1 lifting
                // it one pixel.
                int mx = f.MeasureStringWidth(keyName);
                g.DrawText(keyName, f, new Vector2D(r.CenterX - mx / 2, r.CenterY - f.CharSize.Y / 2 - 1), 0, isDown ? Palette.WHITE : Palette.DARK_GRAY, 1f);
            }
        }

        /// <summary>
        /// Groups the achievement checks that compare save data against a whole collection. Each
        /// method returns at once when its requirement is already met, returns at the first missing
        /// item, and calls MeetNewRequeriment only after every item passed, so calling them
        /// repeatedly is harmless.
        /// </summary>
        public class AchievementControl
        {
            /// <summary>
            /// Requires every selectable character's score-attack record to reach the threshold
            /// GetRankScore gives for rank index 0; a single character below it leaves the
            /// requirement unmet for now.
            /// </summary>
            internal static void RefreshScoreRank()
            {
                if (SaveData.Inst.IsMeetsRequeriments(Constants.REQ.SCORE_RANK_S_ALL))
                    return;
                foreach (Constants.CHARACTER_TYPE ch in Constants.SELECTABLE_CHARACTERS)
                {
                    string chName = ch.ToString();
                    int rankScore = Constants.GetRankScore(chName, 0);
                    if (SaveData.Inst.GetScoreAttackScore(chName) < rankScore)
                        return;
                }
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.SCORE_RANK_S_ALL);
            }

            /// <summary>
            /// Only the three character types mapped below have a costume requirement; any other
            /// type returns without checking. Ownership is tested by costume index from 0 up to the
            /// length of that character's costume list.
            /// </summary>
            internal static void RefreshCostumesByCharacter(Constants.CHARACTER_TYPE ch)
            {
                Constants.REQ req;
                if (ch == Constants.CHARACTER_TYPE.GAL)
                    req = Constants.REQ.ALL_COSTUMES_GAL;
                else if (ch == Constants.CHARACTER_TYPE.MINOTAUR)
                    req = Constants.REQ.ALL_COSTUMES_MINOTAUR;
                else if (ch == Constants.CHARACTER_TYPE.MASTER)
                    req = Constants.REQ.ALL_COSTUMES_MASTER;
                else
                    return;
                if (SaveData.Inst.IsMeetsRequeriments(req))
                    return;
                int costumeCount = Constants.GetCostumeList(ch).Count();
                for (int i = 0; i < costumeCount; i++)
                {
                    if (!SaveData.Inst.IsCostumeOwned(ch, i))
                        return;
                }
                SaveData.Inst.MeetNewRequeriment(req);
            }

            /// <summary>
            /// Met once every item in SHOP_EXTRA_SETTINGS reports sold; with an empty list the loop
            /// never returns early and the requirement is met straight away.
            /// </summary>
            internal static void RefreshItemSold()
            {
                if (SaveData.Inst.IsMeetsRequeriments(Constants.REQ.ALL_COMPLEMENTS_SOLD))
                    return;
                foreach (Constants.SHOP_ITEM item in Constants.SHOP_EXTRA_SETTINGS)
                {
                    if (!SaveData.Inst.IsSold(item))
                        return;
                }
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ALL_COMPLEMENTS_SOLD);
            }

            /// <summary>
            /// Same pattern for purchasable characters: every entry of SHOP_CHARACTERS must report
            /// sold before the requirement is recorded.
            /// </summary>
            internal static void RefreshCharacterSold()
            {
                if (SaveData.Inst.IsMeetsRequeriments(Constants.REQ.ALL_CHARACTERS_SOLD))
                    return;
                foreach (Constants.CHARACTER_TYPE ch in Constants.SHOP_CHARACTERS)
                {
                    if (!SaveData.Inst.IsSoldCharacter(ch))
                        return;
                }
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ALL_CHARACTERS_SOLD);
            }
        }

        /// <summary>
        /// Free-text label of the current play mode, written by callers and read here only when
        /// StartStoryMode writes its start summary to the log.
        /// </summary>
        public static string CurrentPlayModeDescription;

        /// <summary>
        /// Shared painter that DrawTransition hands to the transition methods and uses to composite
        /// their surfaces; everything queued on it is submitted by the Draw call at the end of each
        /// DrawTransition.
        /// </summary>
        private static Painter p = new Painter();

        /// <summary>
        /// Draws text over a filled, outlined panel and returns the outline rectangle so callers
        /// can place neighbouring elements. aX is the left edge, centre or right edge depending on
        /// aAlign; the fill uses aPanelAlpha while the outline and text share aTextAlpha.
        /// </summary>
        public static Rectangle DrawTextOnPanel(Painter g, string aText, ImageFont aFont, int aX, int aY, Color aPanelColor, Color aPanelBorderColor, Color aTextColor, float aPanelAlpha, float aTextAlpha = 1f, int aAlign = -1, Shader aTextShader = null)
        {
            string s = aText;
            Coord2D size = aFont.MeasureString(s);
            Coord2D location = new Coord2D(aX, aY);
            Rectangle r = new Rectangle(location, size);
            // Only CENTER and RIGHT move the text; any other value, including the default -1,
            // keeps aX as the left edge. For a 40-pixel-wide string at aX = 100, CENTER starts
            // both panel and text at 80 and RIGHT at 60.
            if (aAlign == Alignment.CENTER)
            {
                r.X -= r.Width / 2;
                location.X -= r.Width / 2;
            }
            else if (aAlign == Alignment.RIGHT)
            {
                r.X -= r.Width;
                location.X -= r.Width;
            }
            // The fill covers the text rectangle constrained by -3, and the border is drawn on
            // that result constrained by a further 1, so fill and border use different extents
            // around the same text.
            r = Rectangle.Constrain(r, -3);

            g.DrawRectangle(r, aPanelColor, aPanelAlpha);
            r = Rectangle.Constrain(r, 1);
            g.DrawRectangleOutlinePointless(r, aPanelBorderColor, aTextAlpha);
            Shader S = null;
            // When a text shader is given, the last shader change is remembered and re-applied
            // after the text, so the shader affects only this string and not later draws on the
            // same painter.
            if (aTextShader != null)
            {
                S = g.GetLastAddedShaderChange();
                g.AddShaderModeChange(aTextShader);
            }
            g.DrawText(s, aFont, location.ToVector2D(), 0, aTextColor, aTextAlpha);
            if (aTextShader != null)
                g.AddShaderModeChange(S);
            return r;
        }

        /// <summary>
        /// Variant used for HUD counters: a pill-shaped panel one pixel wider than the text on each
        /// side, an optional drop shadow, an optional fading colour bar on the lower half, and a
        /// one-pixel panel-coloured text shadow when the bar is drawn. Unlike DrawTextOnPanel it
        /// returns the unpadded text rectangle.
        /// </summary>
        public static Rectangle DrawTextOnPanelSingle(Painter g, string aText, ImageFont aFont, int aX, int aY, Color aPanelColor, Color aGradientColor, Color aShadowColor, Color aTextColor, float aPanelAlpha, float aTextAlpha, int aAlign = -1, Shader aTextShader = null)
        {
            string s = aText;
            Coord2D size = aFont.MeasureString(s);
            Coord2D location = new Coord2D(aX, aY);
            Rectangle r = new Rectangle(location, size);
            if (aAlign == Alignment.CENTER)
            {
                r.X -= r.Width / 2;
                location.X -= r.Width / 2;
            }
            else if (aAlign == Alignment.RIGHT)
            {
                r.X -= r.Width;
                location.X -= r.Width;
            }
            // rr keeps the aligned text bounds before any padding; it is what the method returns,
            // so the later edits to r never reach callers.
            Rectangle rr = r;
            r.X -= 1;
            r.Width += 2;
            // A fully transparent shadow colour disables the shadow; otherwise the panel shape is
            // drawn at +2, +2 first and r is moved back so the main panel lands on top at its own
            // spot.
            if (aShadowColor.A > 0)
            {
                r.X += 2;
                r.Y += 2;

                g.DrawRectangle(r, aShadowColor, aPanelAlpha);
                // The two horizontal lines, two pixels shorter than the panel and placed one row
                // above and at the bottom, extend it by a row each way with the corners cut, which
                // gives the rounded pill outline.
                g.DrawHLine(r.X + 1, r.Width - 2, r.Top - 1, aShadowColor, aPanelAlpha);
                g.DrawHLine(r.X + 1, r.Width - 2, r.Bottom, aShadowColor, aPanelAlpha);
                r.X -= 2;
                r.Y -= 2;
            }
            g.DrawRectangle(r, aPanelColor, aPanelAlpha);
            g.DrawHLine(r.X + 1, r.Width - 2, r.Top - 1, aPanelColor, aPanelAlpha);
            g.DrawHLine(r.X + 1, r.Width - 2, r.Bottom, aPanelColor, aPanelAlpha);
            // The bar is skipped when the gradient colour is invisible or equal to the panel
            // colour, since it would not show; the same flag decides whether the text gets its
            // offset shadow.
            bool canColorBar = aGradientColor.A > 0 && !aGradientColor.IsEquals(aPanelColor);
            if (canColorBar)
            {
                r.X += 1;
                r.Width -= 2;
                // Narrows the bar by one pixel per side and keeps the lower half: with Height 10
                // the bar starts 4 rows down and is 5 rows tall; Height - Height/2 keeps the odd
                // row when the height is odd.
                r.Y += r.Height / 2 - 1;
                r.Height -= r.Height /2;
                // Same colour at both ends with alpha going from aPanelAlpha to 0, so the bar
                // fades out instead of changing hue.
                g.DrawGradient(r, true, aGradientColor, aGradientColor, aPanelAlpha, 0f);
            }
            Shader S = null;
            if (aTextShader != null)
            {
                S = g.GetLastAddedShaderChange();
                g.AddShaderModeChange(aTextShader);
            }
            Vector2D drawPos = location.ToVector2D();
            if (canColorBar)
            {
                // The shadow copy is drawn one pixel down-right in the panel colour, then the
                // position is restored so the real text sits on top.
                drawPos.X += 1;
                drawPos.Y += 1;
                g.DrawText(s, aFont, drawPos, 0, aPanelColor, aTextAlpha);
                drawPos.X -= 1;
                drawPos.Y -= 1;
            }
            g.DrawText(s, aFont, drawPos, 0, aTextColor, aTextAlpha);
            if (aTextShader != null)
                g.AddShaderModeChange(S);
            return rr;
        }
        /// <summary>
        /// Plain aligned text with no panel. A null string draws nothing and returns
        /// Rectangle.Empty; otherwise the returned rectangle is the aligned text bounds, using the
        /// same CENTER/RIGHT shift as DrawTextOnPanel.
        /// </summary>
        public static Rectangle DrawTextLine(Painter g, string aText, ImageFont aFont, int aX, int aY, Color aTextColor, float aTextAlpha, int aAlign = -1)
        {
            if (aText == null)
                return Rectangle.Empty;
            string s = aText;
            Coord2D size = aFont.MeasureString(s);
            Coord2D location = new Coord2D(aX, aY);
            Rectangle r = new Rectangle(location, size);
            if (aAlign == Alignment.CENTER)
            {
                r.X -= r.Width / 2;
                location.X -= r.Width / 2;
            }
            else if (aAlign == Alignment.RIGHT)
            {
                r.X -= r.Width;
                location.X -= r.Width;
            }
            g.DrawText(s, aFont, location.ToVector2D(), 0, aTextColor, aTextAlpha);
            return r;
        }
        /// <summary>
        /// Draws a coloured name tab sitting on aRectangle's top-left corner and a coloured outline
        /// around aRectangle, each with a black 75%-alpha shadow one pixel down-right. aRectangle
        /// is a value copy, so moving it for the shadow does not affect the caller.
        /// </summary>
        public static void DrawStickPanel(Painter g, string aPanelName, Color aPanelColor, float aAlpha, Rectangle aRectangle)
        {
            string s = aPanelName;
            Coord2D size = Assets.FONT_SMALL_PLAIN.MeasureString(s);
            // The label starts one pixel right of the rectangle's left edge and exactly its own
            // height above the top, so the tab rests on the outline.
            Coord2D location = new Coord2D(aRectangle.X + 1, aRectangle.Y - size.Y);
            Rectangle r = new Rectangle(location, size);
            r = Rectangle.Constrain(r, -1);
            // The -1 and +1 on Y cancel; with X + 1 the black tab ends one pixel right of the
            // constrained label box, and the later X - 1, Y - 1 puts the coloured tab one pixel
            // up-left of it, keeping the shadow down-right.
            r.Y -= 1;
            r.X += 1;
            r.Y += 1;

            g.DrawRectangle(r, Palette.BLACK, aAlpha * 0.75f);
            r.X -= 1;
            r.Y -= 1;
            g.DrawRectangle(r, aPanelColor, aAlpha);
            g.DrawText(s, Assets.FONT_SMALL_PLAIN, location.ToVector2D(), 0, Palette.BLACK, aAlpha);

            aRectangle.X += 1;
            aRectangle.Y += 1;
            g.DrawRectangleOutline(aRectangle, Palette.BLACK, aAlpha * 0.75f);
            aRectangle.X -= 1;
            aRectangle.Y -= 1;
            g.DrawRectangleOutline(aRectangle, aPanelColor, aAlpha);
        }
        /// <summary>
        /// Small coloured tag with black text; the text and its box are both shifted one pixel
        /// down-right of (aX, aY).
        /// </summary>
        public static void DrawStickText(Painter g, string aText, int aX, int aY, Color aStickColor, float aAlpha)
        {
            Coord2D size = Assets.FONT_SMALL_PLAIN.MeasureString(aText);
            Coord2D location = new Coord2D(aX, aY);
            location += Coord2D.One;
            Rectangle r = new Rectangle(location, size);
            r = Rectangle.Constrain(r, -1);
            g.DrawRectangle(r, aStickColor, aAlpha);
            g.DrawText(aText, Assets.FONT_SMALL_PLAIN, location.ToVector2D(), 0, Palette.BLACK, aAlpha);
        }
        /// <summary>
        /// One-pixel horizontal gauge centred on aX: a background line of aSize pixels, then the
        /// filled part. For aSize 40 and aFillValue 0.5 the bar spans aX-20 to aX+20 and the fill
        /// covers its first 20 pixels; any value above 1 draws a full bar in aOverFillColor
        /// instead.
        /// </summary>
        public static void DrawLineBar(Painter g, int aX, int aY, int aSize, float aFillValue, Color aBgColor, Color aFillColor, Color aOverFillColor)
        {
            int x = aX - aSize / 2;
            int u = (int)(aFillValue * aSize);
            Color c = aFillColor;
            if (aFillValue > 1f)
            {
                u = aSize;
                c = aOverFillColor;
            }
            g.DrawHLine(x, aSize, aY, aBgColor);
            g.DrawHLine(x, u, aY, c);
        }
        /// <summary>
        /// Returns the enum member offset positions away from the member named aValue, wrapping:
        /// any index below zero becomes the last member and any index past the end becomes the
        /// first. With members A, B, C: ("C", +1) gives A, ("A", -1) gives C, and text that does
        /// not parse gives A. Parsing is case-sensitive; a non-enum T throws ArgumentException.
        /// </summary>
        public static T NextEnum<T>(string aValue, int offset) where T : struct
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException(string.Format("Argumnent " + typeof(T).FullName + " is not an Enum"));

            T[] arr = (T[])Enum.GetValues(enumType);
            T cValue;
            if (!Enum.TryParse<T>(aValue, false, out cValue))
                return arr[0];
            int index = Array.IndexOf(arr, cValue) + offset;
            if (index < 0)
                index = arr.Length - 1;
            if (arr.Length > index)
                return arr[index];
            return arr[0];
        }
        /// <summary>
        /// True when aValue parses as a T. Parsing is case-sensitive, and Enum.TryParse also
        /// accepts numeric text, so "5" succeeds even when no member has that value.
        /// </summary>
        public static bool EnumContains<T>(string aValue) where T : struct
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException(string.Format("Argumnent " + typeof(T).FullName + " is not an Enum"));

            T cValue;
            return Enum.TryParse<T>(aValue, false, out cValue);
        }

        /// <summary>
        /// Key cap layout for DrawInput, built once on first use and kept for the life of the
        /// process. Keys missing from it are still polled by DrawInput but never drawn.
        /// </summary>
        private static Dictionary<Key, KeyboardKey> mKeyRects = null;

        /// <summary>
        /// Lays out a compact keyboard in overlay-relative pixels: 16x16 caps with one pixel of
        /// spacing, rows 17 pixels apart, wider caps for modifiers, then an arrow cluster, an
        /// editing cluster and a numeric pad to the right. AddKeyRect moves x past each key, so
        /// only row starts and gaps are set here.
        /// </summary>
        private static void InitializeKeyRects()
        {
            if (mKeyRects != null)
                return;
            mKeyRects = new Dictionary<Key, KeyboardKey>();
            int x = 5;
            int y = 0;
            int h = 16;
            int w = 16;
            int finalX = 0;
            AddKeyRect(ref x, y, Key.Escape, "Esc", w, h);
            // Integer arithmetic: w / 3 * 2 + 1 is 16/3 = 5, times 2, plus 1, an 11-pixel gap
            // between Esc and F1; the later gaps of w / 2 add 8 pixels between the function key
            // groups.
            x += w / 3 * 2 + 1;
            AddKeyRect(ref x, y, Key.F1, null, w, h);
            AddKeyRect(ref x, y, Key.F2, null, w, h);
            AddKeyRect(ref x, y, Key.F3, null, w, h);
            AddKeyRect(ref x, y, Key.F4, null, w, h);
            x += w / 2;
            AddKeyRect(ref x, y, Key.F5, null, w, h);
            AddKeyRect(ref x, y, Key.F6, null, w, h);
            AddKeyRect(ref x, y, Key.F7, null, w, h);
            AddKeyRect(ref x, y, Key.F8, null, w, h);
            x += w / 2;
            AddKeyRect(ref x, y, Key.F9, null, w, h);
            AddKeyRect(ref x, y, Key.F10, null, w, h);
            AddKeyRect(ref x, y, Key.F11, null, w, h);
            AddKeyRect(ref x, y, Key.F12, null, w, h);
            x = 0;
            y += h + 1;
            AddKeyRect(ref x, y, Key.Tilde, "~", w, h);
            AddKeyRect(ref x, y, Key.Num1, "1", w, h);
            AddKeyRect(ref x, y, Key.Num2, "2", w, h);
            AddKeyRect(ref x, y, Key.Num3, "3", w, h);
            AddKeyRect(ref x, y, Key.Num4, "4", w, h);
            AddKeyRect(ref x, y, Key.Num5, "5", w, h);
            AddKeyRect(ref x, y, Key.Num6, "6", w, h);
            AddKeyRect(ref x, y, Key.Num7, "7", w, h);
            AddKeyRect(ref x, y, Key.Num8, "8", w, h);
            AddKeyRect(ref x, y, Key.Num9, "9", w, h);
            AddKeyRect(ref x, y, Key.Num0, "0", w, h);
            AddKeyRect(ref x, y, Key.Dash, "-", w, h);
            AddKeyRect(ref x, y, Key.Plus, "+", w, h);
            AddKeyRect(ref x, y, Key.Backspace, "<-", w * 2 - 1, h);
            // finalX keeps the right edge of the number row after Backspace; the arrow cluster is
            // placed from it further down.
            finalX = x;
            x = 0;
            y += h + 1;
            // Row caps are widened so the row ends roughly line up: Tab is w / 2 * 3 + 1 = 25
            // pixels and Backslash 22.
            AddKeyRect(ref x, y, Key.Tab, "Tab", w / 2 * 3 + 1, h);
            AddKeyRect(ref x, y, Key.Q, null, w, h);
            AddKeyRect(ref x, y, Key.W, null, w, h);
            AddKeyRect(ref x, y, Key.E, null, w, h);
            AddKeyRect(ref x, y, Key.R, null, w, h);
            AddKeyRect(ref x, y, Key.T, null, w, h);
            AddKeyRect(ref x, y, Key.Y, null, w, h);
            AddKeyRect(ref x, y, Key.U, null, w, h);
            AddKeyRect(ref x, y, Key.I, null, w, h);
            AddKeyRect(ref x, y, Key.O, null, w, h);
            AddKeyRect(ref x, y, Key.P, null, w, h);
            AddKeyRect(ref x, y, Key.LBracket, "[", w, h);
            AddKeyRect(ref x, y, Key.RBracket, "]", w, h);
            AddKeyRect(ref x, y, Key.BackSlash, "\\", w / 2 * 3 - 2, h);

            // The home row starts at 29 pixels with nothing to its left, leaving the space a
            // caps-lock cap would take; Enter gets 36 pixels.
            x = w / 2 * 3 + 5;
            y += h + 1;
            AddKeyRect(ref x, y, Key.A, null, w, h);
            AddKeyRect(ref x, y, Key.S, null, w, h);
            AddKeyRect(ref x, y, Key.D, null, w, h);
            AddKeyRect(ref x, y, Key.F, null, w, h);
            AddKeyRect(ref x, y, Key.G, null, w, h);
            AddKeyRect(ref x, y, Key.H, null, w, h);
            AddKeyRect(ref x, y, Key.J, null, w, h);
            AddKeyRect(ref x, y, Key.K, null, w, h);
            AddKeyRect(ref x, y, Key.L, null, w, h);
            AddKeyRect(ref x, y, Key.SemiColon, ";", w, h);
            AddKeyRect(ref x, y, Key.Quote, "'", w, h);
            AddKeyRect(ref x, y, Key.Enter, "Enter", w * 2 + 4, h);

            x = 0;
            y += h + 1;
            AddKeyRect(ref x, y, Key.LShift, "Shift", w * 2 + 5, h);
            AddKeyRect(ref x, y, Key.Z, null, w, h);
            AddKeyRect(ref x, y, Key.X, null, w, h);
            AddKeyRect(ref x, y, Key.C, null, w, h);
            AddKeyRect(ref x, y, Key.V, null, w, h);
            AddKeyRect(ref x, y, Key.B, null, w, h);
            AddKeyRect(ref x, y, Key.N, null, w, h);
            AddKeyRect(ref x, y, Key.M, null, w, h);
            AddKeyRect(ref x, y, Key.Comma, ",", w, h);
            AddKeyRect(ref x, y, Key.Period, ".", w, h);
            AddKeyRect(ref x, y, Key.Slash, "/", w, h);
            AddKeyRect(ref x, y, Key.RShift, "Shift", w * 2 + 12, h);

            x = 0;
            y += h + 1;
            AddKeyRect(ref x, y, Key.LControl, "Ctrl", w / 2 * 3 + 1, h);
            AddKeyRect(ref x, y, Key.LAlt, "Alt", w / 3 * 4, h);
            // Space is a fixed 100 pixels with an empty label, so its label draw measures an empty
            // string.
            AddKeyRect(ref x, y, Key.Space, "", 100, h);
            AddKeyRect(ref x, y, Key.RAlt, "Alt", w / 3 * 4, h);
            AddKeyRect(ref x, y, Key.RControl, "Ctrl", w / 2 * 3 + 1, h);

            // Arrow cluster: starts half a cap right of the number row's end, on the shift row. Up
            // is placed one column in; after AddKeyRect moves x past it, subtracting two columns
            // plus spacing puts Left one column before Up, so Down lands directly below Up and
            // Right after it.
            x = finalX + w / 2;
            y -= h + 1;
            h = w;
            x += w + 1;

            AddKeyRect(ref x, y, Key.Up, "UP", w, h);
            x -= w * 2 + 2;
            int arrowX = x;
            y += h + 1;
            AddKeyRect(ref x, y, Key.Left, "LF", w, h);
            AddKeyRect(ref x, y, Key.Down, "DN", w, h);
            AddKeyRect(ref x, y, Key.Right, "RG", w, h);

            // The editing cluster reuses the arrow cluster's left edge but jumps back to the
            // number row (y = h + 1), giving two rows of three keys above the arrows.
            x = arrowX;
            y = h + 1;
            int finalY = y;
            AddKeyRect(ref x, y, Key.Insert, "INS", w, h);
            AddKeyRect(ref x, y, Key.Home, "HOM", w, h);
            AddKeyRect(ref x, y, Key.PageUp, "PUP", w, h); 
            x = arrowX;
            y += h + 1;
            AddKeyRect(ref x, y, Key.Delete, "DEL", w, h);
            AddKeyRect(ref x, y, Key.End, "END", w, h);
            AddKeyRect(ref x, y, Key.PageDown, "PDN", w, h);


            // Numpad: finalX now marks its left edge, half a cap right of the editing cluster. The
            // operator row starts one column further right on the editing cluster's top row; Add
            // and Enter are two rows tall (2h + 1 = 33) and 0 spans two columns.
            x += w / 2;
            finalX = x;
            x += w + 1;
            y = finalY;
            AddKeyRect(ref x, y, Key.NumpadDivide, "/", w, h);
            AddKeyRect(ref x, y, Key.NumpadMultiply, "*", w, h);
            AddKeyRect(ref x, y, Key.NumpadMinus, "-", w, h);
            x = finalX;
            y += h + 1;
            AddKeyRect(ref x, y, Key.Numpad7, "7", w, h);
            AddKeyRect(ref x, y, Key.Numpad8, "8", w, h);
            AddKeyRect(ref x, y, Key.Numpad9, "9", w, h);
            AddKeyRect(ref x, y, Key.NumpadAdd, "+", w, h * 2 + 1);
            y += h + 1;
            x = finalX;
            AddKeyRect(ref x, y, Key.Numpad4, "4", w, h);
            AddKeyRect(ref x, y, Key.Numpad5, "5", w, h);
            AddKeyRect(ref x, y, Key.Numpad6, "6", w, h);
            y += h + 1;
            x = finalX;
            AddKeyRect(ref x, y, Key.Numpad1, "1", w, h);
            AddKeyRect(ref x, y, Key.Numpad2, "2", w, h);
            AddKeyRect(ref x, y, Key.Numpad3, "3", w, h);
            AddKeyRect(ref x, y, Key.NumpadEnter, "EN", w, h * 2 + 1);
            y += h + 1;
            x = finalX;
            AddKeyRect(ref x, y, Key.Numpad0, "0", w * 2 + 1, h);
            AddKeyRect(ref x, y, Key.NumpadDecimal, ".", w, h);
            y += h + 1;
        }

        /// <summary>
        /// Registers one cap at (x, y) and moves x past it plus one pixel of spacing. A null label
        /// falls back to the enum name, such as "F5" or "Q". Dictionary.Add throws on a repeated
        /// key, so each key can appear only once in the layout.
        /// </summary>
        private static void AddKeyRect(ref int x, int y, Key k, string keyName, int keyWidth, int keyHeight)
        {
            if (keyName == null)
                keyName = k.ToString();
            mKeyRects.Add(k, new KeyboardKey{rect = new Rectangle(x, y, keyWidth, keyHeight), keyName = keyName});
            x += keyWidth + 1;
        }

        /// <summary>
        /// Builds the name under which a gamepad slot's profile is stored in SaveData.InputData:
        /// the uppercased device description in brackets plus the slot, so description "gamepad" at
        /// slot 2 gives "[GAMEPAD] AT 2". An empty slot is reported as the bare "NONE" for callers
        /// to compare against. Because the slot is part of the key, the same pad in another slot
        /// looks like a different device.
        /// </summary>
        public static string GetCurrentJoyDescription(uint joyId)
        {
            JoypadState joyState = Joypad.GetCurrentState(joyId);
            string gamepadName = joyState.Description.ToUpperInvariant();
            if (gamepadName == "NONE")
                return gamepadName;
            return "[" + gamepadName + "] AT " + joyId;
        }

        /// <summary>
        /// Diagnostic drawing of one gamepad slot: a header with slot and description, an 80x24 box
        /// with a vertical gauge per stick axis and a square per button, then the indices of
        /// pressed buttons below. Elements bound in the slot's saved profile are highlighted; an
        /// empty slot draws at half alpha and a slot without a profile uses gray text.
        /// </summary>
        public static void DrawJoystick(Painter g, uint joyId, int x, int y)
        {
            JoypadState joyState = Joypad.GetCurrentState(joyId);
            float a = 1f;
            string gamepadName = GetCurrentJoyDescription(joyId);
            if (gamepadName == "NONE")
                a = 0.5f;
            InputConfigComponent.Data aData;
            // aData stays null when no profile is stored under this slot's description, which
            // switches the drawing to its unconfigured colours.
            SaveData.Inst.InputData.TryGetValue(gamepadName, out aData);
            ImageFont f = Assets.FONT_SMALL;
            if (!f.IsLoaded)
                f = null;

            // If the font is not loaded all text is skipped while the box and gauges still draw,
            // and the layout drops the header row.
            if (f != null)
                g.DrawText("[" + joyId + "] = " + gamepadName, Assets.FONT_SMALL, new Vector2D(x, y), 0, (aData == null) ? Palette.GRAY : Palette.WHITE, a);
            x += 4;
            int originalX = x;
            int originalY = y;
            string pressedButtons = "";

            if (f != null)
                y += Assets.FONT_SMALL.CharSize.Y;
            y += 4;

            g.DrawRectangleWithOutline(new Rectangle(x - 4, y - 4, 80, 24), Palette.BLACK, (aData == null) ? Palette.GRAY : Palette.WHITE, 0.9f * a);

            // Each axis is a 16-pixel vertical line, 4 pixels from the next, with a 3-pixel marker
            // at y + 8 + value * 8: a value of 0 sits in the middle, 1 at the bottom end and -1 at
            // the top end.
            for (int c = 0; c < joyState.StickStates.Length; c++)
            {
                int xLen = 4;
                bool isJustConfiged = false;
                if (aData != null)
                {
                    // Axis bindings are read from Indexs[0] and Indexs[2], the even entries of the
                    // first four; the axis is highlighted if either matches its index.
                    for (int i = 0; i < 2; i++)
                    {
                        if (aData.Indexs[i * 2] == c)
                        {
                            isJustConfiged = true;
                            break;
                        }
                    }
                }
                g.DrawVLine(x, y, 16, isJustConfiged ? Palette.DARK_GREEN : Palette.DARK_GRAY, a);
                g.DrawHLine(x - 1, 3, y + 8 + (int)(joyState.StickStates[c] * 8f), isJustConfiged ? Palette.WHITE : Palette.GRAY, a);
                x += xLen;
            }
            x += 1;
            // Buttons alternate between two rows: even indices on the lower row (y + 4), odd
            // indices on the upper row, and x advances 4 pixels after each odd button so each
            // column holds one pair.
            bool rowFlag = false;
            for (int c = 0; c < joyState.ButtonStates.Length; c++)
            {
                bool state = joyState.ButtonStates[c];
                bool isJustConfiged = false;
                if (aData != null)
                {
                    // Button bindings are looked up from Indexs[4] onward, the entries after the
                    // axis section.
                    for (int i = 4; i < aData.Indexs.Length; i++)
                    {
                        if (aData.Indexs[i] == c)
                        {
                            isJustConfiged = true;
                            break;
                        }
                    }
                }
                g.DrawRectangleOutline(new Rectangle(x, (rowFlag) ? y : y + 4, 3, 3), isJustConfiged ? Palette.DARK_GREEN : Palette.DARK_GRAY, a);
                if (state)
                {
                    g.DrawRectangle(new Rectangle(x, (rowFlag) ? y : y + 4, 3, 3), Palette.WHITE, a);
                    pressedButtons += "[" + c + "] ";
                }

                if (rowFlag)
                    x += 4;
                rowFlag = !rowFlag;                
            }
            if (f != null)
                g.DrawText(pressedButtons, Assets.FONT_SMALL, new Vector2D(originalX, originalY + 32), 0, (aData == null) ? Palette.DARK_GRAY : Palette.WHITE, a);
        }

        /// <summary>
        /// Debug overlay of all input: a keyboard diagram with each key's state and profile colour,
        /// the held keys listed above it, four gamepad panels along the bottom, and replay progress
        /// at the top-left while a replay is loaded.
        /// </summary>
        public static void DrawInput(Painter g)
        {
            ImageFont f = Assets.FONT_SMALL;
            if (!f.IsLoaded)
                f = null;
            string strState = "";
            InitializeKeyRects();
            // The 388x102 box is first centred on screen, then moved 110 pixels right and up by an
            // eighth of the screen height plus 86.
            int w = 388;
            int h = 102;
            int x = Constants.SCREEN_WIDTH / 2 - w / 2;
            int y = Constants.SCREEN_HEIGHT / 2 - h / 2;

            x += 110;
            y -= Constants.SCREEN_HEIGHT / 8 + 86;

            g.DrawRectangleWithOutline(new Rectangle(x - 4, y - 4, w + 8, h + 8), Palette.BLACK, Palette.WHITE, 0.5f);
            // Polls every Key value, not only the laid-out ones, so the held-keys text also lists
            // keys that have no cap.
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                int keyState = 0;
                // IsPressed being true for a down key marks its first frame (+1); a key down since
                // earlier frames is held (+2). A key up now but down in the previous state was
                // just released (-1).
                if (Keyboard.IsDown(k))
                {
                    if (Keyboard.IsPressed(k))
                        keyState = +1;
                    else
                        keyState = +2;
                    strState += k + " ";
                }
                else if (Keyboard.PreviousState.IsDown(k))
                {
                    keyState = -1; 
                }
                KeyboardKey r = null;
                if (mKeyRects.TryGetValue(k, out r))
                    r.Draw(g, x, y, keyState, k);
            }
            if (f != null)
                g.DrawText(strState, f, new Vector2D(x, y - 12), 0, Palette.WHITE, 1f);

            g.DrawRectangle(new Rectangle(0, Constants.SCREEN_HEIGHT - 44, Constants.SCREEN_WIDTH, 48), Palette.BLACK, 0.5f);
            for (uint c = 0; c < 4; c++)
            {
                // Slots 0 to 3 each get a quarter of the screen width; each panel starts 40 pixels
                // left of its quarter's centre, half the 80-pixel box width.
                DrawJoystick(g, c, Constants.SCREEN_WIDTH / 4 * (int)c + Constants.SCREEN_WIDTH / 8 - 40, Constants.SCREEN_HEIGHT - 40);
            }
            // Replay status shows only while a replay is loaded and not being recorded; while
            // playing it adds the total length, a frame counter and a coloured progress bar,
            // otherwise the line reads END AT with the elapsed time.
            if (App.Inst.ReplayInstance != null && !App.Inst.IsSavingReplay)
            {
                ulong aTotalFrames = App.Inst.GetReplayLenght();
                ulong aSpentFrames = App.Inst.GetUpdateCount();
                // Progress is the fraction of replay frames already updated, clamped to 0..1 so
                // running past the end does not overdraw the bar.
                float progress = MathBasics.Clamp(MathBasics.GetProportionAt(aSpentFrames, 0f, aTotalFrames), 0f, 1f);
                strState = App.Inst.IsPlayingReplay ? "PLAYING " : "END AT ";
                int minutes = MathBasics.GetMinutes(Constants.SECONDS_BY_FRAME * aSpentFrames);
                string minStr = minutes.ToString("00");
                // The seconds field divides frames by 60 and wraps at 60, so 4500 frames show 15
                // seconds; minutes come from MathBasics.GetMinutes of the elapsed seconds.
                ulong seconds = (aSpentFrames / 60) % 60;
                string segStr = seconds.ToString("00");
                strState += minStr + ":" + segStr;
                if (App.Inst.IsPlayingReplay)
                {
                    int minutes2 = MathBasics.GetMinutes(Constants.SECONDS_BY_FRAME * aTotalFrames);
                    minStr = minutes2.ToString("00");
                    ulong seconds2 = (aTotalFrames / 60) % 60;
                    segStr = seconds2.ToString("00");
                    strState += " of " + minStr + ":" + segStr + " - [" + aSpentFrames + "/" + aTotalFrames + "]";

                    g.DrawRectangleWithOutline(new Rectangle(4, 10, 202, 6), Palette.BLACK, Palette.WHITE);
                    // Bar width grows to 200 pixels at completion, while the colour's first
                    // argument sweeps a full turn and the other two shift from 0.5 and 0.5 toward
                    // 0 and 1.
                    g.DrawRectangle(new Rectangle(5, 11, (int)(progress * 200f), 4), Palette.CreateColor(progress * MathBasics.TWO_PI, 0.5f - progress * 0.5f, 0.5f + progress * 0.5f));
                }

                if (f != null)
                    g.DrawText(strState, f, new Vector2D(4f, 2f), 0, Palette.WHITE, 1f);
            }
        }

        /// <summary>
        /// Transitions the next gameplay state should use. Unset requests fall back to fade for the
        /// start and pixelate for the end. The backing fields are only overwritten, never cleared
        /// here, so a caller that sets only the start request, like StartStoryMode(false) or
        /// StartScoreAttackMode, keeps whatever end transition was requested before.
        /// </summary>
        public static TransitionMethod RequestedTransitionStart { get { return mRequestedTransitionStart == null ? new TransitionMethod(TransitionFade) : mRequestedTransitionStart; } }
        public static TransitionMethod RequestedTransitionEnd { get { return mRequestedTransitionEnd == null ? new TransitionMethod(TransitionPixelated) : mRequestedTransitionEnd; } }

        private static TransitionMethod mRequestedTransitionStart = null;
        /// <summary>
        /// Unlike the start request, the end request is a public field and can be assigned from
        /// outside this class.
        /// </summary>
        public static TransitionMethod mRequestedTransitionEnd = null;

        /// <summary>
        /// Signature shared by every transition effect: draw src onto dst, or through the painter
        /// g, for the progress value the effect eases with.
        /// </summary>
        public delegate void TransitionMethod(IBitmap src, Surface dst, float value, Painter g);
        /// <summary>
        /// Runs one transition method and writes the result into SURFACE_INGAME. In end mode the
        /// method animates SURFACE_TRANSITION's bitmap onto the alternate surface cleared to
        /// TRANSITION_COLOR; otherwise it animates SURFACE_INGAME's own bitmap onto the uncleared
        /// alternate surface and SURFACE_TRANSITION's bitmap is laid underneath. A null method
        /// falls back to TransitionFade.
        /// </summary>
        internal static void DrawTransition(float value, TransitionMethod aMethod, bool aEndMode)
        {
            if (aMethod == null)
                aMethod = TransitionFade;
            Surface s = aEndMode ? Assets.SURFACE_TRANSITION : Assets.SURFACE_INGAME;
            IBitmap b = s.GetBitmap();

            Surface t = Assets.SURFACE_INGAME_ALT;
            Surface org = Assets.SURFACE_INGAME;
            if (aEndMode)
                t.Clear(Constants.TRANSITION_COLOR);
            // The alternate surface is shared, so its shader, tint, matrix and clip are reset
            // before each use; otherwise state left by an earlier effect, such as
            // TransitionPixelated's shader, would carry into this one.
            t.Shader = null;
            t.Color = Palette.WHITE;
            t.ResetMatrix();
            t.ClipRect = t.FullRect;
            aMethod(b, t, value, p);

            // Compositing order matters: the backdrop (start mode only), then the animated layer,
            // then Draw submits both to SURFACE_INGAME.
            if (!aEndMode)
                p.DrawBitmap(Assets.SURFACE_TRANSITION.GetBitmap(), 0f, 0f, 1f, 1f, Palette.WHITE, 1f); 
            p.DrawBitmap(t.GetBitmap(), 0f, 0f, 1f, 1f, Palette.WHITE, 1f);
            p.Draw(org, 0f);
        }
        /// <summary>
        /// Runs an end and a start transition together: the end method animates
        /// SURFACE_TRANSITION's bitmap with reversed progress on an alternate surface cleared to
        /// TRANSITION_COLOR, the start method animates SURFACE_INGAME's bitmap on a second
        /// alternate surface, and both are stacked into SURFACE_INGAME. Null methods default to
        /// fade for the start and pixelate for the end.
        /// </summary>
        internal static void DrawTransition(float value, TransitionMethod aStartMethod, TransitionMethod aEndMethod)
        {
            if (aStartMethod == null)
                aStartMethod = TransitionFade;
            if (aEndMethod == null)
                aEndMethod = TransitionPixelated;
            Surface endSurface = Assets.SURFACE_INGAME_ALT;
            Surface org = Assets.SURFACE_INGAME;
            // GetValuePortion(value, 1, 0) runs backwards, so the end effect plays in reverse
            // while the start plays forward: value 0.25 gives endValue 0.75 and startValue 0.25.
            float endValue = MathBasics.GetValuePortion(value, 1f, 0f);
            Surface s = Assets.SURFACE_TRANSITION;
            IBitmap b = s.GetBitmap();
            endSurface.Clear(Constants.TRANSITION_COLOR);
            endSurface.Shader = null;
            endSurface.Color = Palette.WHITE;
            endSurface.ResetMatrix();
            endSurface.ClipRect = endSurface.FullRect;
            aEndMethod(b, endSurface, endValue, p);

            Surface startSurface = Assets.SURFACE_INGAME_ALT_2;
            // The start layer is cleared to transparent on every call so that, when startValue is
            // 0 and the start method is skipped, only the end layer shows.
            startSurface.Clear(Color.Transparent);
            float startValue = MathBasics.GetValuePortion(value, 0f, 1f);
            if (startValue > 0f)
            {
                s = Assets.SURFACE_INGAME;
                b = s.GetBitmap();
                startSurface.Shader = null;
                startSurface.Color = Palette.WHITE;
                startSurface.ResetMatrix();
                startSurface.ClipRect = startSurface.FullRect;
                aStartMethod(b, startSurface, startValue, p);
            }
            p.DrawBitmap(endSurface.GetBitmap(), 0f, 0f, 1f, 1f, Palette.WHITE, 1f);
            p.DrawBitmap(startSurface.GetBitmap(), 0f, 0f, 1f, 1f, Palette.WHITE, 1f);
            p.Draw(org, 0f);
        }
        /// <summary>
        /// Copies src unchanged at full opacity; value is ignored.
        /// </summary>
        internal static void TransitionNone(IBitmap src, Surface dst, float value, Painter g)
        {
            dst.Color = Palette.WHITE;
            dst.Draw(src, src.FullRect, Transformation.Default, Vector2D.Zero);
        }
        /// <summary>
        /// Alpha follows EaseOutQuad(value): invisible at 0, fully opaque at 1, rising fastest
        /// early on.
        /// </summary>
        internal static void TransitionFade(IBitmap src, Surface dst, float value, Painter g)
        {
            dst.Color = new Color(1f, 1f, 1f, Interpolation.EaseOutQuad(value));
            dst.Draw(src, src.FullRect, Transformation.Default, Vector2D.Zero);
        }

        /// <summary>
        /// Experimental effect: fills with blue, then redraws src as 32-pixel tiles whose offset,
        /// spin and stretch are scaled by 1 - value while their size follows value, so they gather
        /// into place as value grows. Each tile samples its own area of src through normalised
        /// texture coordinates.
        /// </summary>
        internal static void TransitionTest(IBitmap bmp, Surface surface, float value, Painter g)
        {
            surface.Clear(Palette.BLUE);
            value = Interpolation.EaseOutQuad(value);
            float inverValue = 1f - value;
            float size = 32f;

            // Reciprocals of the surface size turn pixel positions into 0..1 texture coordinates;
            // tiles reaching past the edge wrap because of TextureAddressingMode.Wrap.
            float sizeX = 1f / surface.Width;
            float sizeY = 1f / surface.Height;

            float vx = 0f;
            float vy = 0f;
            for (float x = 0f; x < surface.Width; x += size)
            {
                // Per-tile spread factor i = vy * vx * 0.05: vy grows by 4 per column while vx
                // restarts at 4 and grows by 1 per row, so the first tile gets 4 * 5 * 0.05 = 1.0
                // and the first tile of the second column 2.0, sending later tiles further away.
                vy += 4f;
                vx = 4f;
                for (float y = 0f; y < surface.Height; y += size)
                {
                    vx += 1f;
                    float i = vy * vx;
                    i *= 0.05f;
                    float sx1 = sizeX * x;
                    float sx2 = sizeX * (x + size);
                    float sy1 = sizeY * y;
                    float sy2 = sizeY * (y + size);
                    surface.ResetMatrix();
                    surface.ApplyMatrixTransformation(Transformation.Create(x + size * 0.5f +
                                                             i * inverValue * 48f -
                                                             Interpolation.Jump(inverValue) * 20f * i,
                                                             y + size * 0.5f + i * inverValue * 24f -
                                                             Interpolation.Jump(inverValue) * 12f * i, value,
                                                             value, inverValue * MathBasics.TWO_PI));
                    surface.ApplyMatrixTransformation(Transformation.Create(0, 0, 1f + inverValue * 0.25f,
                                                             1f + inverValue * 0.1f));
                    // Quad corners are centred on the origin so the transformation scales and
                    // rotates each tile about its own centre before moving it into place.
                    float rx1 = -size * 0.5f;
                    float ry1 = -size * 0.5f;
                    float rx2 = rx1 + size;
                    float ry2 = ry1 + size;
                    surface.DrawVertexs(bmp,
                                        PrimitiveType.Quads, TextureAddressingMode.Wrap,
                                        new Vertex2D(rx1, ry1, sx1, sy1),
                                        new Vertex2D(rx2, ry1, sx2, sy1),
                                        new Vertex2D(rx2, ry2, sx2, sy2),
                                        new Vertex2D(rx1, ry2, sx1, sy2)
                        );
                }
            }

            // Leaves the surface matrix at identity for whatever draws on it next.
            surface.ResetMatrix();
        }

        /// <summary>
        /// Paper-tile effect: src is cut into 32-pixel tiles, each delayed by its distance to the
        /// bottom-right corner; a tile starts at double size and upside down, then shrinks, turns
        /// and drops into place over a shadow, with an outline flash and a white pulse. Tile alpha
        /// builds over the first quarter of value. The painter parameter is named p and hides the
        /// static p.
        /// </summary>
        internal static void TransitionPaperQuads(IBitmap bmp, Surface surface, float value, Painter p)
        {
            surface.Smoothing = true;
            float tranTime = MathBasics.GetValuePortion(value, 0f, 0.25f);
            float inverTranTime = tranTime * 0.5f;
            float size = 32f;
            float sizeX = 1f / surface.Width;
            float sizeY = 1f / surface.Height;

            for (float cx = 0f; cx < surface.Width; cx += size)
            {
                for (float cy = 0f; cy < surface.Height; cy += size)
                {
                    float sx1 = sizeX * cx;
                    float sx2 = sizeX * (cx + size);
                    float sy1 = sizeY * cy;
                    float sy2 = sizeY * (cy + size);
                    // Delay grows toward the top-left: on a 354x200 surface the tile at (0, 0)
                    // gets (354 + 200) / 354 * 0.4 ≈ 0.63, the tile at (352, 192) only ≈ 0.01.
                    float enterFactor = (surface.Width - cx + (surface.Height - cy)) * sizeX * 0.4f;

                    //Toning Transition
                    float delay = enterFactor;
                    float spdEnter = enterFactor + 1f;
                    // Median blends from its first to its second argument by the third, so this is
                    // delay + value clamped to 0..1: the tile's own progress, ahead of value by
                    // its delay.
                    float valueEnter =
                        MathBasics.Clamp(
                            MathBasics.Median(delay,
                                              spdEnter,
                                              value), 0f, 1f
                            );
                    // pulseEnter rises from 0 to 1 over the last quarter of the tile's progress
                    // and times the flash effects.
                    float pulseEnter =
                        MathBasics.Clamp(MathBasics.GetProportionAt(valueEnter, 0.75f, 1f),
                                         0f, 1f
                            );

                    float jump = Interpolation.Jump(pulseEnter);
                    // Recomputed as delay + 0.25 + 0.75 * value, clamped: 0.25 ahead of the first
                    // curve at value 0 and meeting it at value 1, so motion, scale and rotation
                    // lead the flash timing.
                    valueEnter =
                        MathBasics.Clamp(
                            MathBasics.Median(delay + 0.25f,
                                              spdEnter,
                                              value), 0f, 1f
                            );

                    float valueExit = 1f - valueEnter;
                    // enterScale goes from 2 before the tile has entered (valueEnter 0) to 1 once
                    // it has (valueEnter 1).
                    float enterScale = 1f + Interpolation.EaseInQuad(valueExit);
                    surface.Color = new Color(enterScale, enterScale, enterScale, enterScale);

                    //Rotation Transition
                    float rx1 = -size * 0.5f;
                    float ry1 = -size * 0.5f;
                    float rx2 = rx1 + size;
                    float ry2 = ry1 + size;
                    // Shadow distance is 0 at scale 2 and 8 pixels at scale 1, so the shadow
                    // separates as the tile lands.
                    float shadowOffset = 8f + (1f -enterScale) * 8f;
                    float alpha = inverTranTime;
                    // Rotation starts at half a turn and EaseInQuad adds another half turn as the
                    // tile enters, with a Jump term scaled by -π/4 tilting it along the way.
                    float rotVal = (float)Math.PI + Interpolation.EaseInQuad(valueEnter) * (float)Math.PI + Interpolation.Jump(valueEnter) * -(float)Math.PI * 0.25f;
                    float posX = cx + size * 0.5f +
                                 Interpolation.EaseInQuad(valueExit * 32) +
                                 Interpolation.Jump(Interpolation.EaseInQuad(valueEnter)) * -48f;
                    float posY = cy + size * 0.5f + Interpolation.EaseOutQuad(valueExit * 16) + Interpolation.Jump(enterScale) * 48f + jump * -4;
                    
                    //Shadow
                    surface.ResetMatrix();
                    surface.ApplyMatrixTransformation(Transformation.Create(posX + shadowOffset, posY + shadowOffset,
                                                             enterScale, enterScale, rotVal)); 
                    surface.Color = Palette.WHITE;

                    ColorF baseColorF = Constants.TRANSITION_SHADOWS_COLOR.ToColorF();
                    float r = baseColorF.R;
                    float g = baseColorF.G;
                    float b = baseColorF.B;
                    // Shadow pass: the same tile with vertex colour TRANSITION_SHADOWS_COLOR at
                    // half the tile alpha, offset by shadowOffset in both directions.
                    surface.DrawVertexs(bmp,
                                        PrimitiveType.Quads, TextureAddressingMode.Wrap,
                                        new Vertex2D(rx1, ry1, sx1, sy1, r, g, b, alpha),
                                        new Vertex2D(rx2, ry1, sx2, sy1, r, g, b, alpha),
                                        new Vertex2D(rx2, ry2, sx2, sy2, r, g, b, alpha),
                                        new Vertex2D(rx1, ry2, sx1, sy2, r, g, b, alpha)
                        );

                    //Tray
                    surface.ResetMatrix();
                    surface.ApplyMatrixTransformation(Transformation.Create(posX, posY, enterScale, enterScale, rotVal));
                    alpha = tranTime;
                    // Tile pass at its real position with white vertices and alpha tranTime, which
                    // is 1 at value 0.25.
                    surface.DrawVertexs(bmp,
                                        PrimitiveType.Quads, TextureAddressingMode.Wrap,
                                        new Vertex2D(rx1, ry1, sx1, sy1, 1f, 1f, 1f, alpha),
                                        new Vertex2D(rx2, ry1, sx2, sy1, 1f, 1f, 1f, alpha),
                                        new Vertex2D(rx2, ry2, sx2, sy2, 1f, 1f, 1f, alpha),
                                        new Vertex2D(rx1, ry2, sx1, sy2, 1f, 1f, 1f, alpha)
                        );
                    
                    //Color Toner
                    jump *= 0.5f*alpha;
                    // Untextured white outline whose alpha is the earlier jump scaled by half the
                    // tile alpha, flashing the tile edges as it settles.
                    surface.DrawVertexs(null,
                                    PrimitiveType.LineLoop, TextureAddressingMode.Wrap,
                                    new Vertex2D(rx1, ry1, sx1, sy1, 1f, 1f, 1f, jump),
                                    new Vertex2D(rx2, ry1, sx2, sy1, 1f, 1f, 1f, jump),
                                    new Vertex2D(rx2, ry2, sx2, sy2, 1f, 1f, 1f, jump),
                                    new Vertex2D(rx1, ry2, sx1, sy2, 1f, 1f, 1f, jump)
                        );

                    // Untextured white fill for a brief highlight over the tile, at a quarter of
                    // the Jump of the eased pulse.
                    jump = Interpolation.Jump(Interpolation.EaseInOutQuad(pulseEnter)) * 0.25f;
                    surface.DrawVertexs(null,
                                        PrimitiveType.Quads, TextureAddressingMode.Wrap,
                                        new Vertex2D(rx1, ry1, sx1, sy1, 1f, 1f, 1f, jump),
                                        new Vertex2D(rx2, ry1, sx2, sy1, 1f, 1f, 1f, jump),
                                        new Vertex2D(rx2, ry2, sx2, sy2, 1f, 1f, 1f, jump),
                                        new Vertex2D(rx1, ry2, sx1, sy2, 1f, 1f, 1f, jump)
                        );
                }
            }

            surface.ResetMatrix();
        }

        /// <summary>
        /// Stretch reveal drawn through the painter: rows above value * height are copied as they
        /// are, and the single row at that boundary is stretched over the rest of the screen. With
        /// height 200 and value 0.25, rows 0 to 49 are normal and row 50 fills the remaining 150
        /// pixels; g.Draw then submits it to surface.
        /// </summary>
        internal static void TransitionNG(IBitmap bmp, Surface surface, float value, Painter g)
        {
            g.DrawBitmapPart(bmp, 0, 0, 1f, 1f, new Rectangle(0, 0, bmp.Width, (int)(value * bmp.Height)), Palette.WHITE, 1f);
            g.DrawBitmapPart(bmp, 0f, (int)(value*bmp.Height), 1f, (1f - value) * bmp.Height, new Rectangle(0, (int)(value*bmp.Height), bmp.Width, 1), Palette.WHITE, 1f);
            g.Draw(surface, 0f);
        }

        /// <summary>
        /// Two-bar wipe over the full src: the top-half bar in TRANSITION_COLOR starts covering its
        /// row and slides right off during the first half of value, then the bottom-half bar's
        /// right edge moves left to nothing during the second half.
        /// </summary>
        internal static void TransitionTest3(IBitmap bmp, Surface surface, float value, Painter g)
        {
            g.DrawBitmap(bmp, 0f, 0f, 1f, 1f, Palette.WHITE, 1f);
            float vp = MathBasics.GetValuePortion(value, 0f, 0.5f);
            g.DrawRectangle(new Rectangle((int)(vp * surface.Width), 0, surface.Width, surface.Height / 2), Constants.TRANSITION_COLOR, 1f);
            vp = MathBasics.GetValuePortion(value, 0.5f, 1f);
            g.DrawRectangle(new Rectangle(0, surface.Height / 2, surface.Width - (int)(vp * surface.Width), surface.Height / 2), Constants.TRANSITION_COLOR, 1f);
            g.Draw(surface, 0f);
        }

        /// <summary>
        /// Tiles zoom and spin in from nothing, then a white grid flashes and retracts. Each tile
        /// has its own window on value, [0.25 - path / 4, 0.75 - path / 4] with path = (x / width)
        /// * (y / height), so tiles on the top and left edges animate during 0.25..0.75 and the
        /// bottom-right tile during about 0..0.5.
        /// </summary>
        internal static void TransitionSliceQuads(IBitmap bmp, Surface surface, float value, Painter g)
        {
            surface.Smoothing = true;
            int SIZE = 32;
            float sizeX = 1f / surface.Width;
            float sizeY = 1f / surface.Height;

            float aValue = Interpolation.EaseInQuad(MathBasics.GetValuePortion(value, 0f, 0.75f));
            for (float x = 0f; x < surface.Width; x += SIZE)
            {
                for (float y = 0f; y < surface.Height; y += SIZE)
                {
                    float path = x/surface.Width*(y/surface.Height);
                    aValue = MathBasics.GetValuePortion(value, 0.25f - path * 0.25f, 0.75f - path * 0.25f);
                    float sx1 = sizeX * x;
                    float sx2 = sizeX * (x + SIZE);
                    float sy1 = sizeY * y;
                    float sy2 = sizeY * (y + SIZE);

                    float rx1 = -SIZE * 0.5f;
                    float ry1 = -SIZE * 0.5f;
                    float rx2 = rx1 + SIZE;
                    float ry2 = ry1 + SIZE;
                    // At aValue 0 a tile has scale 0, a full turn of rotation and an offset of
                    // +32, -16 pixels; as aValue reaches 1 these settle to scale 1, no rotation
                    // and the tile's own grid cell.
                    float ca = (1f - aValue)* MathBasics.TWO_PI;
                    float cx = x + SIZE*0.5f + 32f*(1f-Interpolation.EaseOutQuad(aValue));
                    float cy = y + SIZE*0.5f - 16f*(1f-Interpolation.EaseOutQuad(aValue));
                    float cs = aValue;

                    surface.ResetMatrix();
                    surface.ApplyMatrixTransformation(Transformation.Create(cx, cy, cs, cs, ca));
                    surface.DrawVertexs(bmp,
                                        PrimitiveType.Quads, TextureAddressingMode.Wrap,
                                        new Vertex2D(rx1, ry1, sx1, sy1),
                                        new Vertex2D(rx2, ry1, sx2, sy1),
                                        new Vertex2D(rx2, ry2, sx2, sy2),
                                        new Vertex2D(rx1, ry2, sx1, sy2)
                        );
                }
            }
            surface.ResetMatrix();

            // Grid overlay: lines span the screen until value 0.9, then shrink toward the top and
            // left edges over the last tenth. Their alpha builds by a quarter between 0.6 and 0.9
            // and adds 0.75 times a Jump-shaped pulse from 0.8 on.
            aValue = Interpolation.EaseOutQuad(MathBasics.GetValuePortion(value, 0.9f, 1f));
            Color aColor = Palette.WHITE;
            float aPulseEnd = 0.25f * MathBasics.GetValuePortion(value, 0.6f, 0.9f) + Interpolation.Jump(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(value, 0.8f, 1f))) * 0.75f;
            // One extra line closes the far edge: a 354-pixel-wide surface gets 354 / 32 + 1 = 12
            // vertical lines, at 0, 32, … 352.
            int iLenX = (surface.Width/SIZE) + 1;
            for (int i = 0; i < iLenX; i++)
            {
                float aLen = 1f - MathBasics.GetValuePortion(aValue, 0f, 1f);
                g.DrawVLine(i * SIZE, 0, (int)(aLen * surface.Height), aColor, aPulseEnd);
            }
            int iLenY = (surface.Height/SIZE) + 1;
            for (int i = 0; i < iLenY; i++)
            {
                float aLen = 1f - MathBasics.GetValuePortion(aValue, 0f, 1f);
                g.DrawHLine(0, (int)(aLen * surface.Width), i * SIZE, aColor, aPulseEnd);
            }

            g.Draw(surface, 0f);
        }

        /// <summary>
        /// Card effect: during the first 35% of value the image slides in from the right; from 35%
        /// to 100% it grows from half size, straightens from an eighth of a turn and drops from 32
        /// pixels above onto its shadow, while additive gradients shade its face and four edge
        /// gradients fade out.
        /// </summary>
        internal static void TransitionScreenCard(IBitmap bmp, Surface surface, float value, Painter g)
        {
            surface.Smoothing = true;
            float aValue = Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(value, 0.35f, 1f));
            // GetValuePortion(value, 0.35, 0) runs backwards, so aValueMove is 1 at value 0 and 0
            // by value 0.35, moving the card's centre from 1.5 image widths to the middle.
            float aValueMove = Interpolation.EaseInQuad(MathBasics.GetValuePortion(value, 0.35f, 0f));

            float aPosX = bmp.Width / 2 + aValueMove * bmp.Width;
            float aPosY = bmp.Height / 2;
            float aScale = MathBasics.Median(0.5f, 1f, aValue);
            // The second scale is aScale times the same blend, that is aScale squared: 0.25
            // against 0.5 at the start, both 1 at the end.
            float aWidth = aScale * MathBasics.Median(0.5f, 1f, aValue);
            float aRot = (1f - aValue) * MathBasics.PI_HALF * 0.5f;

            surface.ResetMatrix();
            surface.ApplyMatrixTransformation(Transformation.Create(aPosX, aPosY, aScale, aWidth, 0f));
            surface.Color = new Color(Constants.TRANSITION_SHADOWS_COLOR, 0.125f);
            // Shadow pass: an untextured draw at 12.5% alpha of TRANSITION_SHADOWS_COLOR, placed
            // before the card and not lifted, so the lift opens a gap between card and shadow.
            surface.Draw(null, surface.FullRect, Transformation.Create(0, 0, 1f, 1f, aRot), surface.FullRect.Center.ToVector2D());

            surface.ResetMatrix();
            surface.ApplyMatrixTransformation(Transformation.Create(aPosX, aPosY - (1f-aValue)*32f, aScale, aWidth, 0f));
            surface.Color = Palette.WHITE;
            surface.Draw(bmp, surface.FullRect, Transformation.Create(0, 0, 1f, 1f, aRot), surface.FullRect.Center.ToVector2D());
            // The painter overlays are rotated with the card and drawn additively around the
            // origin; rotation is set back to 0 afterwards so later use of the painter is not
            // rotated.
            g.Rotation = aRot;
            g.AddBlendModeChange(BLEND_MODE.ADD);
            g.DrawGradient(-surface.Width / 2, -surface.Height / 2, surface.Width, surface.Height, true, Palette.CreateGray(aValue), Palette.CreateGray(1f - aValue), (1f - aValue) * 0.25f + Interpolation.Jump(aValue) * 0.75f);
            g.DrawGradient(-surface.Width / 2, -surface.Height / 2, 4, surface.Height, false, Palette.GRAY, Palette.BLACK, 1f - value);
            g.DrawGradient(-surface.Width / 2, -surface.Height / 2, surface.Width, 4, true, Palette.GRAY, Palette.BLACK, 1f - value);
            g.DrawGradient(surface.Width / 2 - 4, -surface.Height / 2, 4, surface.Height, false, Palette.GRAY, Palette.BLACK, 1f - value);
            g.DrawGradient(-surface.Width / 2, surface.Height / 2 - 4, surface.Width, 4, true, Palette.GRAY, Palette.BLACK, 1f - value);
            g.Draw(surface, 0f);
            g.Rotation = 0f;
            surface.ResetMatrix();

        }
        /// <summary>
        /// Input is inverted, so value 1 shows the image sharp and opaque and value 0 fully
        /// pixelated and transparent. Pixel size scales up to 0.05 and alpha rises from 0 at input
        /// 0 to 1 at input 0.5.
        /// </summary>
        internal static void TransitionPixelated(IBitmap bmp, Surface surface, float value, Painter g)
        {
            surface.Smoothing = true;
            value = 1f - value;
            float aFade = value;
            value = Interpolation.EaseOutQuad(value);

            // Very small values turn the shader off entirely, so the finished state draws without
            // the pixelate pass.
            if (value < 0.0028248588f)
                surface.Shader = null;
            else
                surface.Shader = Assets.SHADER_PIXELATE;
            // SHADER_PIXELATE is a shared asset, so this parameter applies to every surface using
            // that shader.
            Assets.SHADER_PIXELATE.SetParameter("pixelSize", value * 0.05f);
            surface.Color = new Color(1f, 1f, 1f, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(aFade, 1f, 0.5f)));
            surface.Draw(bmp, bmp.FullRect, Transformation.Default, Vector2D.Zero);
        }
        /// <summary>
        /// Stores both requested transitions, including nulls that fall back to the defaults,
        /// writes the stage name global and queues a new GameplayState, in that order so requests
        /// and stage are in place before the state is created.
        /// </summary>
        internal static void GoToStage(string aStage, TransitionMethod aTransitionEnd, TransitionMethod aTransitionNewStageStart)
        {
            Commands.mRequestedTransitionStart = aTransitionNewStageStart;
            Commands.mRequestedTransitionEnd = aTransitionEnd;
            Commands.SetStageFile(aStage);
            StartGameplayState();
        }

        internal static void BackToMainStateByDecision()
        {
            App.Inst.Log("Back to Menu.");
            GoToTitle();
        }
        /// <summary>
        /// Restarts from the logo screen and stops the music with a fade.
        /// </summary>
        internal static void BackToMainState()
        {
            SimpleGame.Inst.StateManager.SetNextState(new LogoState(null));
            MusicStop(true);
        }
        internal static void GoToMusicLogo()
        {
            SimpleGame.Inst.StateManager.SetNextState(new MusicLogoState());
            MusicStop(true);
        }
        internal static void GoToTitle()
        {
            SimpleGame.Inst.StateManager.SetNextState(new TitleState());
            MusicStop(true);
        }
        /// <summary>
        /// Unlike the other navigation helpers this keeps the music playing and fires the shop's
        /// audio event instead.
        /// </summary>
        internal static void GoToShop()
        {
            SimpleGame.Inst.StateManager.SetNextState(new ShopState());
            AudioLoader.Inst.PerformAction("misc_ev_shop_start");
        }

        /// <summary>
        /// Returns to the existing TitleState instance when it reports it can continue, so the
        /// title keeps its last menu position; otherwise a fresh title screen is built.
        /// </summary>
        internal static void GoBackToTitleLastPosition()
        {
            if (TitleState.MustContinue())
            {
                SimpleGame.Inst.StateManager.SetNextState(TitleState.Inst);
                Commands.MusicStop(true);
            }
            else
                GoToTitle();
        }

        private static bool firstLoad = false;

        /// <summary>
        /// Starts at LoadingState when firstLoad is false and USE_LOADING_SCREEN is set, otherwise
        /// at the logo screen.
        /// </summary>
        internal static IGameState GetInitialState()
        {
            if(!firstLoad && Program.USE_LOADING_SCREEN)
                return new LoadingState();
            else
                return new LogoState(null);
        }

        /// <summary>
        /// Counts stored input profiles usable right now: each must pass IsValid; keyboard profiles
        /// then always count, while a gamepad profile counts only if one of slots 0 to 3 currently
        /// reports exactly its key as description. Since the key includes the slot, a pad moved to
        /// another slot no longer counts for its old profile.
        /// </summary>
        internal static int GetConnectedInputAmount()
        {
            int amount = 0;
            foreach (var kvp in SaveData.Inst.InputData)
            {
                if(!kvp.Value.IsValid())
                    continue;
                if (!kvp.Value.IsKeyboard)
                {
                    bool existsConfiguredJoyStick = false;
                    for (uint i = 0; i < 4; i++)
                    {
                        if(GetCurrentJoyDescription(i) == kvp.Key)
                        {
                            existsConfiguredJoyStick = true;
                            break;
                        }
                    }
                    if (!existsConfiguredJoyStick)
                        continue;
                }
                amount++;
            }
            return amount;
        }

        /// <summary>
        /// Takes the last character of the profile key as the slot digit: "[GAMEPAD] AT 2" gives 2.
        /// int.TryParse writes 0 on failure, so a key not ending in a digit returns 0 rather than
        /// -1, and an empty key makes Last() throw. Only single-digit slots fit this scheme.
        /// </summary>
        internal static int GetInputGamepadIndex(string aKeyName, InputConfigComponent.Data aData)
        {
            int indexGamepad = -1;
            int.TryParse(aKeyName.Last().ToString(), out indexGamepad);
            return indexGamepad;
        }

        private static ImageLibrary mEffectsImageLib = null;
        private static CharAnimationLibrary mEffectsAnimLib = null;

        /// <summary>
        /// Effects image and animation libraries, fetched from their collections on first access
        /// and cached; a null lookup is simply retried on the next access.
        /// </summary>
        public static ImageLibrary EffectsImgLib
        {
            get
            {
                if (mEffectsImageLib == null)
                    mEffectsImageLib = ImageLibraryCollections.Inst.Get("effects");
                return mEffectsImageLib;
            }
        }

        public static CharAnimationLibrary EffectsAnimLib
        {
            get
            {
                if (mEffectsAnimLib == null)
                    mEffectsAnimLib = AnimLibraryCollections.Inst.Get("effects");
                return mEffectsAnimLib;
            }
        }

        /// <summary>
        /// True once the update counter is past REPLAY_START_FRAME plus the offset; a positive
        /// offset moves the threshold that many frames later.
        /// </summary>
        internal static bool IsEndReplaySkip(int aOffsetFramesToCompare = 0)
        {
            return App.Inst.GetUpdateCount() > (ulong)(Program.REPLAY_START_FRAME + aOffsetFramesToCompare);
        }

        /// <summary>
        /// Alphabet that keypass values index into. Its order defines the decoding, so any change
        /// to it invalidates every keypass built against it.
        /// </summary>
        private static string keychars = "Q9O%6YJH48SFILTPÉ.ÚN@GEÑ5V RÓBMDA-2Z1UX_Ü7C0ÁÍK3W";
        /// <summary>
        /// Decodes and checks a keypass. The text is read as two-digit hexadecimal values, each
        /// reduced by a position-dependent offset and used as an index into keychars. The last
        /// value marks where the user name ends; characters before it form the name and those from
        /// it to the second-last form a decimal checksum that must equal GetCustomString of the
        /// name with a fixed suffix. aUserName stays null on every failure except the reserved name
        /// checked last.
        /// </summary>
        public static bool IsValidKeypass(string aKeypass, out string aUserName)
        {
            aUserName = null;
            // debe tener largo par
            if (!MathBasics.IsPair(aKeypass.Length))
                return false;
            // One index per hex pair: a 20-character keypass yields 10 indices.
            int[] indexs = new int[aKeypass.Length / 2];
            int i = 0;
            int j = 0;
            while (i < aKeypass.Length)
            {
                int n = -1;
                // Each pair must be valid hexadecimal; "1A" gives 26, while a pair like "G1"
                // rejects the whole keypass.
                if (!int.TryParse(aKeypass[i].ToString() + aKeypass[i + 1].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out n))
                    return false;
                // Position j subtracts (j * 3) % 13: 0 at position 0, 3 at position 1, 15 % 13 = 2
                // at position 5, so "1A" at position 1 becomes index 23. The result must fall
                // inside keychars or the keypass is rejected.
                n -= (j * 3) % 13;
                if (n < 0 || n >= keychars.Length)
                    return false;

                indexs[j] = n;
                i += 2;
                j++;
            }
            int indexFinal = indexs.Last();
            // The last index is the split point, not a character: at least 8, so names have eight
            // or more characters, and at most the index count minus one; at exactly that bound the
            // checksum section is empty and its parse below fails.
            if (indexFinal < 8 || indexFinal > indexs.Length - 1)
                return false;

            string nameSection = "";
            bool isRequeridedNumber = false;
            bool isRequeridedDomain = false;
            bool isMustNotHaveSpace = false;
            // Name rules: at most one '@' (a second rejects), and a name containing '@' must have
            // no space and end with ".COM". Names without '@' may contain spaces.
            for (i = 0; i < indexFinal; i++)
            {
                char cChar = keychars[indexs[i]];
                if (!isRequeridedNumber)
                {
                    if (Char.IsDigit(cChar))
                    {
                        isRequeridedNumber = true;
                    }
                }
                if (cChar == '@')
                {
                    if (isRequeridedDomain)
                        return false;
                    isRequeridedDomain = true;
                }
                if (cChar == ' ')
                    isMustNotHaveSpace = true;
                nameSection += cChar;
            }

            if (isRequeridedDomain)
            {
                if (isMustNotHaveSpace)
                    return false;
                if (!nameSection.EndsWith(".COM"))
                    return false;
            }

            string lastSection = "";
            // Checksum digits run from the split index up to the second-last value, leaving out
            // the split marker itself; together they must parse as a decimal int.
            for (i = indexFinal; i < indexs.Length - 1; i++)
            {
                char cChar = keychars[indexs[i]];
                lastSection += cChar;
            }
            int n2 = -1;
            if (!int.TryParse(lastSection, out n2))
                return false;


            // The checksum covers the name plus a fixed suffix, so a name and checksum taken from
            // different keypasses do not match.
            if (GetCustomString(nameSection + " authorized by Jordan Vale") != n2)
                return false;
            // aUserName is assigned before the reserved-name test, so that one rejection still
            // hands the name back through the out parameter.
            aUserName = nameSection;
            // One specific name is refused even when its checksum matches.
            if (aUserName == "CONCURSO VIDEOJUEGOS")
                return false;
            return true;
        }

        /// <summary>
        /// Checksum: starts at 2387 and adds each ASCII byte minus 8 times its 1-based position.
        /// "AB" gives 2387 + (65 - 8) + (66 - 16) = 2494. Encoding.ASCII turns characters outside
        /// ASCII into '?' (63), and because the subtraction grows with position, long strings can
        /// reach a negative total.
        /// </summary>
        private static int GetCustomString(string p)
        {
            int r = 2387;
            int o = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(p))
            {
                r += b;
                o -= 8;
                r += o;
            }
            return r;
        }
        /// <summary>
        /// Builds the default UI skin from fonts, palette colours, sounds and timing constants and
        /// installs it as UISkin.Default; each call creates a new UISkin and replaces the previous
        /// default wholesale.
        /// </summary>
        internal static void InitialzeMainUISkin()
        {
            UISkin r = new UISkin();

            // TEXT
            r.Font = Assets.FNT_COMIC;
            r.ColorTextEnabled = Palette.GRAY;
            r.ColorTextSelected = Palette.WHITE;
            r.ColorTextDisabled = Palette.DARK_GRAY;

            // INPUT COLORS
            r.ColorBgEnabled = Palette.Nes.BLUE_LV1;
            r.ColorBgSelected = Palette.Nes.BLUE_LV2;
            r.ColorBgDisabled = Palette.VERY_DARK_GRAY;
            r.BgAlpha = 1f;

            r.ColorActiveBorder1 = Palette.WHITE;
            r.ColorActiveBorder2 = Palette.Nes.BLUE_LV4;
            r.ColorActiveContainter1 = Palette.Nes.BLUE_LV2;
            r.ColorActiveContainter2 = Palette.Nes.BLUE_LV3;
            r.ColorActiveContainterBg1 = Palette.VERY_DARK_GRAY;
            r.ColorActiveContainterBg2 = Palette.DARK_GRAY;
            r.ContainerBgAlpha = 0.25f;

            r.ColorInactiveBorder1 = Palette.GRAY;
            r.ColorInactiveBorder2 = Palette.DARK_GRAY;
            r.ColorInactiveContainter1 = Palette.DARK_GRAY;
            r.ColorInactiveContainter2 = Palette.VERY_DARK_GRAY;
            r.ColorInactiveContainterBg1 = Palette.BLACK;
            r.ColorInactiveContainterBg2 = Palette.VERY_DARK_GRAY;

            // BACK COVER
            r.ColorBackCover1 = Palette.Nes.AQUAMARINE_LV1;
            r.ColorBackCover2 = Palette.CORNFLOWER_BLUE;
            r.BackCoverAlpha = 1f;
            r.BackCoverBlendMode = BLEND_MODE.MULTIPLY;

            // TEMPO
            r.Margin = 2;
            r.MarginBig = 4;
            r.BorderSize = 2;
            r.FocusSpeed = 8f;
            // The focus curves are method groups from Interpolation, so any easing with the same
            // signature can be swapped in.
            r.FocusInterpolation = Interpolation.EaseInOutQuad;
            r.FocusOffsetX = -2;
            r.FocusOffsetY = -1;

            r.FocusBigSpeed = 4f;
            r.FocusBigInterpolation = Interpolation.EaseOutQuad;
            r.FocusBigOffsetX = 0;
            r.FocusBigOffsetY = 32;

            r.LoopTimeFast = 0.25f;
            r.LoopTimeSlow = 1f;

            r.ShadowShortDistance = 1;
            r.ShadowLongDistance = 4;
            r.ShadowAlpha = 0.75f;

            r.SoundMove = Assets.SND_MENU_MOVE;
            r.SoundSelect = Assets.SND_MENU_SELECT;
            r.SoundCancel = Assets.SND_MENU_CANCEL;

            UI.UISkin.Default = r;
        }

        /// <summary>
        /// Validates and writes the player character keys into Globals. Every given key must exist
        /// in CharacterDescriptors and player 3 requires player 2; a violation throws
        /// ArgumentException before anything is written. Each active player's skin global is reset
        /// to empty, unused slots get their active flag set false, and their name globals keep
        /// whatever they held before.
        /// </summary>
        public static void SetActivePlayers(string aPlayer1, string aPlayer2 = null, string aPlayer3 = null)
        {
            if (!CharacterDescriptors.Inst.Contains(aPlayer1))
                throw new ArgumentException("Invalid Player 1 Key.");
            if(aPlayer2 != null && !CharacterDescriptors.Inst.Contains(aPlayer2))
                throw new ArgumentException("Invalid Player 2 Key.");
            if(aPlayer3 != null && !CharacterDescriptors.Inst.Contains(aPlayer3))
                throw new ArgumentException("Invalid Player 3 Key.");
            if (aPlayer2 == null && aPlayer3 != null)
                throw new ArgumentException("Player 2 must exists if Player 3 does.");

            Globals.SetGlobalString("player1", aPlayer1);
            Globals.SetGlobalBool("active_player1", true);

            Globals.SetGlobalString("skin_player1", "");
            if (aPlayer2 == null)
            {
                Globals.SetGlobalBool("active_player2", false);
                Globals.SetGlobalBool("active_player3", false);
                return;
            }

            Globals.SetGlobalString("player2", aPlayer2);
            Globals.SetGlobalBool("active_player2", true);
            Globals.SetGlobalString("skin_player2", "");
            if (aPlayer3 == null)
            {
                Globals.SetGlobalBool("active_player3", false);
                return;
            }

            Globals.SetGlobalString("player3", aPlayer3);
            Globals.SetGlobalBool("active_player3", true);
            Globals.SetGlobalString("skin_player3", "");
        }

        /// <summary>
        /// Marks CPU control from the last slot backwards: 1 makes only player 3 a CPU, 2 players 2
        /// and 3, 3 or more all three, and 0 or less none.
        /// </summary>
        public static void SetCpuPlayers(int aCpuPlayers)
        {
            Globals.SetGlobalBool("player1_cpu", aCpuPlayers >= 3);
            Globals.SetGlobalBool("player2_cpu", aCpuPlayers >= 2);
            Globals.SetGlobalBool("player3_cpu", aCpuPlayers >= 1);
        }

        public static void SetAllCpuPlayers()
        {
            SetCpuPlayers(3);
        }

        /// <summary>
        /// Writes the Globals that tune enemies. For EASY, NORMAL, HARD, HARDEST, INSANE and
        /// UNFAIR, difficulty_value is 0.25, 0.5, 0.75, 1, 1, 1 and attack licences per player 1,
        /// 2, 3, 3, 3, 99; extra licences are 1 except INSANE (2) and UNFAIR (99). HARDEST adds
        /// chain combos, INSANE also keeps enemies at maximum, UNFAIR turns every enemy flag on.
        /// Food, weapons and power-ups stay enabled throughout. Any other difficulty writes
        /// nothing.
        /// </summary>
        public static void SetDifficultyValues(Constants.DIFFICULTY aDifficulty)
        {
            if (aDifficulty == Constants.DIFFICULTY.NORMAL)
            {
                Globals.SetGlobalNumber("difficulty_value", 0.5f);
                Globals.SetGlobalNumber("attack_licences_by_player", 2f);
                Globals.SetGlobalNumber("extra_attack_licences", 1f);
                Globals.SetGlobalBool("all_enemies_tough", false);
                Globals.SetGlobalBool("enemies_ignore_mercy", false);
                Globals.SetGlobalBool("enemies_attack_always", false);
                Globals.SetGlobalBool("enemies_do_chain_combo", false);
                Globals.SetGlobalBool("always_max_enemies", false);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
            else if (aDifficulty == Constants.DIFFICULTY.HARD)
            {
                Globals.SetGlobalNumber("difficulty_value", .75f);
                Globals.SetGlobalNumber("attack_licences_by_player", 3f);
                Globals.SetGlobalNumber("extra_attack_licences", 1f);
                Globals.SetGlobalBool("all_enemies_tough", false);
                Globals.SetGlobalBool("enemies_ignore_mercy", false);
                Globals.SetGlobalBool("enemies_attack_always", false);
                Globals.SetGlobalBool("enemies_do_chain_combo", false);
                Globals.SetGlobalBool("always_max_enemies", false);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
            else if (aDifficulty == Constants.DIFFICULTY.HARDEST)
            {
                Globals.SetGlobalNumber("difficulty_value", 1f);
                Globals.SetGlobalNumber("attack_licences_by_player", 3f);
                Globals.SetGlobalNumber("extra_attack_licences", 1f);
                Globals.SetGlobalBool("all_enemies_tough", false);
                Globals.SetGlobalBool("enemies_ignore_mercy", false);
                Globals.SetGlobalBool("enemies_attack_always", false);
                Globals.SetGlobalBool("enemies_do_chain_combo", true);
                Globals.SetGlobalBool("always_max_enemies", false);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
            else if (aDifficulty == Constants.DIFFICULTY.INSANE)
            {
                Globals.SetGlobalNumber("difficulty_value", 1f);
                Globals.SetGlobalNumber("attack_licences_by_player", 3f);
                Globals.SetGlobalNumber("extra_attack_licences", 2f);
                Globals.SetGlobalBool("all_enemies_tough", false);
                Globals.SetGlobalBool("enemies_ignore_mercy", false);
                Globals.SetGlobalBool("enemies_attack_always", false);
                Globals.SetGlobalBool("enemies_do_chain_combo", true);
                Globals.SetGlobalBool("always_max_enemies", true);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
            else if (aDifficulty == Constants.DIFFICULTY.UNFAIR)
            {
                Globals.SetGlobalNumber("difficulty_value", 1f);
                Globals.SetGlobalNumber("attack_licences_by_player", 99f);
                Globals.SetGlobalNumber("extra_attack_licences", 99f);
                Globals.SetGlobalBool("all_enemies_tough", true);
                Globals.SetGlobalBool("enemies_ignore_mercy", true);
                Globals.SetGlobalBool("enemies_attack_always", true);
                Globals.SetGlobalBool("enemies_do_chain_combo", true);
                Globals.SetGlobalBool("always_max_enemies", true);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
            else if (aDifficulty == Constants.DIFFICULTY.EASY)
            {
                Globals.SetGlobalNumber("difficulty_value", 0.25f);
                Globals.SetGlobalNumber("attack_licences_by_player", 1f);
                Globals.SetGlobalNumber("extra_attack_licences", 1f);
                Globals.SetGlobalBool("all_enemies_tough", false);
                Globals.SetGlobalBool("enemies_ignore_mercy", false);
                Globals.SetGlobalBool("enemies_attack_always", false);
                Globals.SetGlobalBool("enemies_do_chain_combo", false);
                Globals.SetGlobalBool("always_max_enemies", false);

                Globals.SetGlobalBool("enable_food", true);
                Globals.SetGlobalBool("enable_weapons", true);
                Globals.SetGlobalBool("enable_powerups", true);
            }
        }

        /// <summary>
        /// DISABLED turns friendly hits off; LOW_DAMAGE turns them on with reduced damage; any
        /// other mode turns them on at full damage.
        /// </summary>
        public static void SetFriendlyHit(Constants.FRIENDLY_HIT_MODE aMode)
        {
            Globals.SetGlobalBool("friendly_hit", aMode != Constants.FRIENDLY_HIT_MODE.DISABLED);
            Globals.SetGlobalBool("friendly_hit_reduced_damage", aMode == Constants.FRIENDLY_HIT_MODE.LOW_DAMAGE);
        }

        /// <summary>
        /// The stage name lives in the Globals entry named by V_AUTO_LOAD_ACCESS; GetAutoFileName
        /// and PerformMusicalEventByCurrentStage read it back from there.
        /// </summary>
        public static void SetStageFile(string aStage)
        {
            Globals.SetGlobalString(Constants.V_AUTO_LOAD_ACCESS, aStage);
        }

        /// <summary>
        /// Attract-mode setup: story mode with all three players as invincible CPUs, the HUD
        /// hidden, friendly hits off and normal difficulty. It sets its flags directly instead of
        /// through InitializeCommonGlobals, and leaves infinite_weapons as it was.
        /// </summary>
        public static void SetDemoModeGlobals()
        {
            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.STORY);
            SetAllCpuPlayers();
            Globals.SetGlobalBool("invincible_players", true);
            Globals.SetGlobalBool("disable_damage", false);
            Globals.SetGlobalBool("hud_visible", false);
            Globals.SetGlobalBool("full_sp_meter", false);
            Globals.SetGlobalBool("combo_challenge_mode", false);
            Globals.SetGlobalBool("friendly_hit", false);
            Globals.SetGlobalBool("friendly_hit_reduced_damage", true);

            SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
        }

        /// <summary>
        /// Detected purely from the CPU flags, so any setup with all three slots on CPU, such as
        /// SetCpuPlayers(3), reads as demo mode.
        /// </summary>
        public static bool IsDemoMode()
        {
            return Globals.GetGlobalBool("player1_cpu", false) &&
                Globals.GetGlobalBool("player2_cpu", false) &&
                Globals.GetGlobalBool("player3_cpu", false);
        }

        /// <summary>
        /// Starts from the common baseline, then applies story values with the saved friendly-hit
        /// mode and difficulty. SetDifficultyValues runs twice, NORMAL inside the baseline and then
        /// the saved difficulty, and the second call wins. This is the only mode setup here that
        /// also resets infinite_weapons.
        /// </summary>
        public static void SetStoryModeGlobals()
        {
            InitializeCommonGlobals();
            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.STORY);

            Globals.SetGlobalBool("invincible_players", false);
            Globals.SetGlobalBool("disable_damage", false);
            Globals.SetGlobalBool("infinite_weapons", false);

            Globals.SetGlobalBool("hud_visible", true);
            Globals.SetGlobalBool("full_sp_meter", false);
            Globals.SetGlobalBool("combo_challenge_mode", false);
            Globals.SetGlobalBool("friendly_hit", SaveData.Inst.CurrentFriendlyHitMode != Constants.FRIENDLY_HIT_MODE.DISABLED);
            Globals.SetGlobalBool("friendly_hit_reduced_damage", SaveData.Inst.CurrentFriendlyHitMode == Constants.FRIENDLY_HIT_MODE.LOW_DAMAGE);

            SetDifficultyValues(SaveData.Inst.CurrentDifficulty);
        }

        /// <summary>
        /// Training setup without the common baseline: invincible players, no damage, a full
        /// special meter and combo challenges at normal difficulty.
        /// </summary>
        public static void SetTrainingModeGlobals()
        {
            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.TRAINING);
            Globals.SetGlobalBool("invincible_players", true);
            Globals.SetGlobalBool("disable_damage", true);

            Globals.SetGlobalBool("hud_visible", true);
            Globals.SetGlobalBool("full_sp_meter", true);
            Globals.SetGlobalBool("combo_challenge_mode", true);

            SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
        }
        
        /// <summary>
        /// The grade is stored as a Globals number and read back truncated to int, with 0 when
        /// unset.
        /// </summary>
        public static void SetTrainingGrade(int aGrade)
        {
            Globals.SetGlobalNumber("training_grade", aGrade);
        }

        public static int GetTrainingGrade()
        {
            return (int)Globals.GetGlobalFloat("training_grade", 0f);
        }

        public static void SetVsModeGlobals()
        {
            InitializeCommonGlobals();
            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.VS);
            Globals.SetGlobalBool("invincible_players", false);
            Globals.SetGlobalBool("disable_damage", false);

            Globals.SetGlobalBool("hud_visible", true);
            Globals.SetGlobalBool("full_sp_meter", false);
            Globals.SetGlobalBool("combo_challenge_mode", false);

            SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
        }

        /// <summary>
        /// True when at least x input profiles are usable right now, as counted by
        /// GetConnectedInputAmount.
        /// </summary>
        public static bool CheckXInputProfiles(int x)
        {
            if (GetConnectedInputAmount() < x)
                return false;
            return true;
        }

        /// <summary>
        /// Counts humans from the running stage's players, so StagePlayer.Inst and its players must
        /// exist when this is called.
        /// </summary>
        public static void VsModeChangeCharacters()
        {
            App.Inst.Log("Decide to change characters.");
            StartSelectionScreenVs(Commands.CountHumanPlayers());
        }

        /// <summary>
        /// Resets both win counters before a fresh VS selection, then opens a two-player selection
        /// that allows the same character twice and enemy characters, with StartVsMode as its
        /// choose event.
        /// </summary>
        public static void StartSelectionScreenVs(int aHumanPlayers)
        {
            VsModeListener.VictoryCountP1 = 0;
            VsModeListener.VictoryCountP2 = 0;
            StartSelectionScreen(GameSession.GAME_MODE.VS, new Action(StartVsMode), 2, aHumanPlayers, true, true, false);
        }

        /// <summary>
        /// Queues a SelectionScreen with the given limits; chooseEvent is handed to it and not
        /// invoked here.
        /// </summary>
        public static void StartSelectionScreen(GameSession.GAME_MODE aMode, Action chooseEvent, int maxPlayers, int humanPlayers, bool allowSamePlayer = false, bool allowEnemies = false, bool solitaireMode = false)
        {
            SimpleGame.Inst.StateManager.SetNextState(new SelectionScreen(aMode, maxPlayers, humanPlayers, allowSamePlayer, allowEnemies, chooseEvent, solitaireMode));
        }

        /// <summary>
        /// Single-player score attack selection that allows repeats and enemy characters, with
        /// StartScoreAttackMode as the choose event.
        /// </summary>
        public static void StartSelectionScreenScoreAttack()
        {
            Commands.StartSelectionScreen(GameSession.GAME_MODE.SCORE_ATTACK, new Action(StartScoreAttackMode), 1, 1, true, true);
        }

        /// <summary>
        /// Fresh story run: clears the game-over tips, starts from the first stage, writes a start
        /// summary to the log and counts one more arcade play. The log lines read the players from
        /// Globals set before this call, after the gameplay state has only been queued.
        /// </summary>
        public static void StartStoryMode()
        {
            CommonData.TipListForGameOver.Clear();
            StartStoryMode(false);
            App.Inst.Log("Start Story Mode");
            App.Inst.Log("[" + Globals.GetGlobalString("player1", "") + " as player 1]");
            App.Inst.Log("[Mode = " + CurrentPlayModeDescription + "]");
            if (Globals.GetGlobalBool("active_player2", false))
                App.Inst.Log("[" + Globals.GetGlobalString("player2", "") + " as player 2]");
            if (Globals.GetGlobalBool("active_player3", false))
                App.Inst.Log("[" + Globals.GetGlobalString("player3", "") + " as player 3]");
            App.Inst.Log("[Difficulty = " + SaveData.Inst.CurrentDifficulty + "]");
            App.Inst.Log("[Speed = " + SaveData.Inst.CurrentSpeed + "]");
            SaveData.Inst.ArcadeModePlayCount++;
        }

        /// <summary>
        /// Debug entry: story globals, a single human gal player and the paper-tile start
        /// transition on any stage name, which also becomes the checkpoint so retries return to it.
        /// </summary>
        public static void StartTestStage(string aStage)
        {
            SetStoryModeGlobals();
            mRequestedTransitionStart = TransitionPaperQuads;
            SetActivePlayers("gal");
            SetCpuPlayers(0);
            SetStageFile(aStage);
            GameSession.Inst.CheckpointStage = aStage;
            StartGameplayState();
        }

        /// <summary>
        /// Story start. A retry uses pixelate for the end and the card for the start; a fresh start
        /// sets only the start transition, so the end one stays as last requested. The stage is
        /// fixed unless a testing, editor or stage-selection build sets FORCE_FIRST_STAGE. It also
        /// becomes the checkpoint that Retry and IsFirstStoryLevel read.
        /// </summary>
        public static void StartStoryMode(bool aRetryMode)
        {
            SetStoryModeGlobals();
            
            if (aRetryMode)
            {
                mRequestedTransitionEnd = TransitionPixelated;
                mRequestedTransitionStart = TransitionScreenCard;
            }
            else
                mRequestedTransitionStart = TransitionPaperQuads;

            string stage = "warehouse_on_fire";
            if (Program.TESTING_VERSION || Program.ENABLE_EDITORS || Program.ENABLE_STAGE_SELECTION)
            {
                if (Program.FORCE_FIRST_STAGE != null)
                    stage = Program.FORCE_FIRST_STAGE;
            }
            SetStageFile(stage);
            GameSession.Inst.CheckpointStage = stage;
            StartGameplayState();
        }

        /// <summary>
        /// The round counter starts at 0; ContinueVsMode increments it and logs it counting from 1.
        /// </summary>
        public static void StartVsMode()
        {
            App.Inst.Log("Start VS Mode.");
            SetVsModeGlobals();

            VsModeListener.Round = 0;

            mRequestedTransitionEnd = TransitionSliceQuads;
            mRequestedTransitionStart = TransitionPaperQuads;
            SetStageFile("bloody_cage");
            StartGameplayState();
        }

        /// <summary>
        /// Next VS round on the same stage: VS globals again, with a fade out and the card effect
        /// in.
        /// </summary>
        public static void ContinueVsMode()
        {
            VsModeListener.Round++;
            App.Inst.Log("Continue VS Mode to Round " + (VsModeListener.Round + 1));

            SetVsModeGlobals();

            mRequestedTransitionEnd = TransitionFade;
            mRequestedTransitionStart = TransitionScreenCard;
            SetStageFile("bloody_cage");
            StartGameplayState();
        }

        private static void StartGameplayState()
        {
            SimpleGame.Inst.StateManager.SetNextState(new GameplayState());
        }

        /// <summary>
        /// Inserts line breaks so lines stay within maxColumns where possible. counter tracks
        /// characters on the current line and breakIndex the last space seen after some text;
        /// spaces before any text on a line are not break points. On overflow that space becomes a
        /// newline, or without one a newline is inserted one character back. "ab cd" at 2 becomes
        /// "ab" newline "cd", and "abcdef" at 3 becomes "abc" newline "def". Existing newlines
        /// restart the count.
        /// </summary>
        public static string PutWordWraps(string text, int maxColumns, char space = ' ')
        {
            // initially counter (used to process text) is set at 0 and breakIndex as -1.
            int counter = 0, breakIndex = -1;

            bool textFlag = false;


            // text.Length is re-read on each pass, so characters added by Insert are included in
            // the loop.
            for (int i = 0; i < text.Length; ++i)
            {
                // while the counter is within the maximum limit
                if (counter <= maxColumns)
                {
                    // if the break value is found in the string, update the breakIndex.
                    if (text[i] == space)
                    {
                        if (textFlag || breakIndex != -1)
                            breakIndex = i;
                    }
                    // If new line character is found  before counter goes out of bound, make breakIndex as -1.
                    else if (text[i] == '\n')
                    {
                        breakIndex = -1;
                        // counter is set to -1 because the increment at the end of the pass brings
                        // it to 0 for the next line.
                        counter = -1;
                        textFlag = false;
                    }
                    else
                    {
                        textFlag = true;
                    }
                }
                // If the counter goes outside the upper limit, replace the character at breakIndex with a linebreak character.
                else
                {
                    // If no space character was found between the start and counter limit, insert a new line and
                    // follow the process from there on.
                    if (breakIndex == -1)
                    {
                        // Inserting before i - 1 moves the previous character onto the new line;
                        // counter restarts at 0, the trailing increment counts that character, and
                        // the character that caused the overflow is read again on the next pass.
                        text = text.Insert(i - 1, "\n");
                        counter = 0;
                    }
                    else
                    {
                        // Position on breakIndex, delete the space and add a new line.
                        text = text.Remove(breakIndex, 1).Insert(breakIndex, "\n");

                        //Text is broken at breakIndex. Hence text from breakIndex to counter should be counted in new line.
                        counter = i - breakIndex - 1;

                        // reset the breakIndex 
                        breakIndex = -1;
                    }
                }
                ++counter;
            }

            // to catch cases where text has still gone beyond the maxColumns and there are breakIndex to be replaced.
            if (counter > maxColumns && breakIndex >= 0)
                text = text.Remove(breakIndex, 1).Insert(breakIndex, "\n");

            return text;
        }

        internal static void GoToInputConfigState()
        {
        }

        /// <summary>
        /// Resolves the XML file for one part of a stage: "st" is the stage data, "bg" the
        /// background and "ps" the collision map. The name defaults to the current stage global and
        /// is mapped through CommonData (data mapping for "st", background mapping otherwise). An
        /// empty mapped name uses temp/&lt;type&gt;.xml; otherwise the path is
        /// assets/stages/&lt;name&gt;[&lt;type&gt;].xml, and a missing file is first created with
        /// an empty default.
        /// </summary>
        internal static string GetAutoFileName(string type, string name = null)
        {
            if (name == null)
                name = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
            if (type != "st")
                name = CommonData.GetCurrentBackground(name);
            else
                name = CommonData.GetCurrentData(name);
            if (name == "")
                return PathIndexer.GetPath("temp/" + type + ".xml", true);
            else
            {
                string s = PathIndexer.GetPath("assets/stages/" + name + "[" + type + "].xml", true);
                if (!File.Exists(s))
                {
                    // Only reached for a missing file, so an unknown type throws ArgumentException
                    // only when no such file exists yet.
                    switch (type)
                    {
                        case "bg":
                            CollageBackground bg = CreateEmptyBackground();
                            bg.CreateXML().Save(s);
                            break;
                        case "ps":
                            GameField.CollisionMap ps = CreateEmptyPhysic();
                            ps.CreateXML().Save(s);
                            break;
                        case "st":
                            StageData st = CreateEmptyStageData();
                            st.CreateXML().Save(s);
                            break;
                        default:
                            throw new ArgumentException("Invalid type \"" + type + "\"");
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Template for a new stage: walls at 0 and 1062, three start spots in standing mode near
        /// the left and three end spots with mode "end:wait_orders".
        /// </summary>
        internal static StageData CreateEmptyStageData()
        {
            StageData aStageData = new StageData();
            aStageData.LeftWall = 0;
            aStageData.RightWall = 1062;
            aStageData.StartSpot1.X = 96;
            aStageData.StartSpot1.Z = 0;
            aStageData.StartSpot1.Mode = "stand";
            aStageData.StartSpot2.X = 64;
            aStageData.StartSpot2.Z = -16;
            aStageData.StartSpot2.Mode = "stand";
            aStageData.StartSpot3.X = 64;
            aStageData.StartSpot3.Z = 16;
            aStageData.StartSpot3.Mode = "stand";
            aStageData.EndSpot1.X = 379;
            aStageData.EndSpot1.Z = -40;
            aStageData.EndSpot1.Mode = "end:wait_orders";
            aStageData.EndSpot2.X = 335;
            aStageData.EndSpot2.Z = -23;
            aStageData.EndSpot2.Mode = "end:wait_orders";
            aStageData.EndSpot3.X = 430;
            aStageData.EndSpot3.Z = 16;
            aStageData.EndSpot3.Mode = "end:wait_orders";
            return aStageData;
        }

        internal static GameField.CollisionMap CreateEmptyPhysic()
        {
            return new GameField.CollisionMap();
        }

        /// <summary>
        /// Empty background with the standard layer names, CommonData's sample and shader providers
        /// and the fixed arguments 354, 200 and 16.
        /// </summary>
        internal static CollageBackground CreateEmptyBackground()
        {
            return new CollageBackground(Constants.BG_LAYER_NAMES, 354, 200, CommonData.BackgroundSampleProvider, CommonData.BackgroundShaderProvider, 16);
        }

        internal static bool IsVoice(Sound mSound)
        {
            return CommonData.Inst.IsVoice(mSound);
        }

        /// <summary>
        /// Voices are dropped entirely while the stage disables them; otherwise the volume is
        /// scaled by the saved voice setting before the normal sound path, echoes included.
        /// </summary>
        internal static void PlayVoice(Sound snd, float vol = 1f, float pitch = 1f, string tag = null)
        {
            if (StagePlayer.Inst.DisableVoices)
                return;
            vol *= SaveData.Inst.GetVoiceScaleValue();
            PlaySound(snd, vol, pitch, tag);
        }
        /// <summary>
        /// Scaled by the saved voice setting like PlayVoice, then scheduled through
        /// PlayDelayedSound together with its echoes.
        /// </summary>
        internal static void PlayDelayedVoice(float delay, Sound snd, float vol = 1f, float pitch = 1f, string tag = null)
        {
            vol *= SaveData.Inst.GetVoiceScaleValue();
            PlayDelayedSound(delay, snd, vol, pitch, tag);
        }

        /// <summary>
        /// Schedules snd after delay, then, while a stage exists, SoundReverbCount echo copies at
        /// delay + distance * k with volume multiplied by the gain each time. With SetEchoSounds
        /// (3, 0.4, 0.15) and vol 1, echoes play at +0.15 with 0.4, +0.30 with 0.16 and +0.45 with
        /// 0.064. Echo tags get "~r1", "~r2" and so on for StopSoundTag; nothing plays while a
        /// replay is skipping ahead.
        /// </summary>
        internal static void PlayDelayedSound(float delay, Sound snd, float vol = 1f, float pitch = 1f, string tag = null)
        {
            if (IsSkippingReplay())
                return;
            SoundPlayer.Inst.RequestPlay(delay, snd, vol, pitch, 0f, tag);
            if (StagePlayer.Inst != null)
            {
                for (int aCount = 1; aCount <= StagePlayer.Inst.SoundReverbCount; aCount++)
                {
                    vol *= StagePlayer.Inst.SoundReverbGain;
                    SoundPlayer.Inst.RequestPlay(StagePlayer.Inst.SoundReverbDistance * aCount + delay, snd, vol, pitch, 0f, (tag == null) ? null : tag + "~r" + aCount);
                }
            }
        }

        /// <summary>
        /// True while a replay plays back and the update counter has not yet reached
        /// REPLAY_START_FRAME; the sound helpers check it to stay silent during that stretch.
        /// </summary>
        internal static bool IsSkippingReplay()
        {
            return App.Inst.IsPlayingReplay && Program.REPLAY_START_FRAME > (int)App.Inst.GetUpdateCount();
        }

        /// <summary>
        /// Immediate playback plus echo copies like PlayDelayedSound, starting at distance * k from
        /// now. TempDisabledEcho suppresses only the echoes, and no echoes are added without a
        /// StagePlayer instance.
        /// </summary>
        internal static void PlaySound(Sound snd, float vol = 1f, float pitch = 1f, string tag = null)
        {
            if (IsSkippingReplay())
                return;
            SoundPlayer.Inst.PlaySingle(snd, vol, pitch, 0f, tag);
            if (TempDisabledEcho)
                return;
            if (StagePlayer.Inst != null)
            {
                for (int aCount = 1; aCount <= StagePlayer.Inst.SoundReverbCount; aCount++)
                {
                    vol *= StagePlayer.Inst.SoundReverbGain;
                    SoundPlayer.Inst.RequestPlay(StagePlayer.Inst.SoundReverbDistance * aCount, snd, vol, pitch, 0f, (tag == null) ? null : tag + "~r" + aCount);
                }
            }
        }

        /// <summary>
        /// Set around a single PlaySound call for the bone-fall sounds and cleared right after;
        /// while true, PlaySound skips its echo copies.
        /// </summary>
        public static bool TempDisabledEcho { get; set; }

        /// <summary>
        /// Stops the main tagged sound at once and requests stops at each echo's delay for the
        /// "~rN" copies, matching the tags the play helpers create.
        /// </summary>
        internal static void StopSoundTag(string tag)
        {
            SoundPlayer.Inst.StopTag(tag);
            if (StagePlayer.Inst != null)
            {
                for (int aCount = 1; aCount <= StagePlayer.Inst.SoundReverbCount; aCount++)
                {
                    SoundPlayer.Inst.RequestStop(StagePlayer.Inst.SoundReverbDistance * aCount, tag + "~r" + aCount);
                }
            }
        }

        /// <summary>
        /// Echo with explicit count, gain and spacing instead of the stage's reverb. Each echo
        /// multiplies volume by gain and adds pitchVar to pitch, and echoes whose pitch drops to
        /// 0.01 or below are skipped: pitch 1 with pitchVar -0.4 gives echoes at 0.6 and 0.2, and
        /// the third at -0.2 is skipped. Echoes still need a StagePlayer instance.
        /// </summary>
        internal static void PlayEchoSound(Sound snd, int count, float gain, float distance, float vol = 1, float pitch = 1, string tag = null, float pitchVar = 0f)
        {
            if (IsSkippingReplay())
                return;
            SoundPlayer.Inst.PlaySingle(snd, vol, pitch, 0f, tag);
            if (StagePlayer.Inst != null)
            {
                for (int aCount = 1; aCount <= count; aCount++)
                {
                    vol *= gain;
                    pitch += pitchVar;
                    if (pitch > 0.01f)
                        SoundPlayer.Inst.RequestPlay(distance * aCount, snd, vol, pitch, 0f, (tag == null) ? null : tag + "~r" + aCount);
                }
            }
        }

        /// <summary>
        /// Ground-contact handler for water: sounds only, plus a splash for BONE_FALL; BODY_WALL is
        /// handed to the default ground. Every floor handler here returns true.
        /// </summary>
        internal static bool MakeFloorEffectOnWater(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            if (effectType == GameField.GROUND_EFFECT_TYPE.BODY_WALL)
                return MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);

            // Random pitch between 0.8 and 1.1 varies repeated steps; heavy impacts use a fixed
            // pitch of 1.
            float pitchVar = IxnoNix.Core.Rnd.Inst.GetFloatBetween(0.8f, 1.1f);
            int dropHeight = 4;
            switch (effectType)
            {
                case GameField.GROUND_EFFECT_TYPE.DASH_START:
                case GameField.GROUND_EFFECT_TYPE.DASH_STOP:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.5f, pitchVar);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_WALK:
                case GameField.GROUND_EFFECT_TYPE.STEP_RUN:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, pitchVar, "step");
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_LAND:
                case GameField.GROUND_EFFECT_TYPE.SOUND_ONLY_STEP_LAND:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 1f, pitchVar, "step2");
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.75f, 1f, "body_fall");
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_JUMP:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 1f, pitchVar, "jump");
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
                case GameField.GROUND_EFFECT_TYPE.BODY_WALL:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.75f, 1f, "body_fall");
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.75f, 1f, "body_fall");
                    break;
                case GameField.GROUND_EFFECT_TYPE.BONE_FALL:
                    Commands.PlaySound(Assets.SND_WATER_WAVE_LAND, 0.5f, pitchVar, "step_land");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Void ground produces no sound or effect but still reports true.
        /// </summary>
        internal static bool MakeFloorEffectOnVoid(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            // NOTHING TO DO HERE
            // IGNORE BY DEFAULT
            return true;
        }

        /// <summary>
        /// Default ground: step and dash sounds with tiny dust, ground shake on heavy landings and
        /// body falls, a ring effect for wall hits. BONE_FALL plays its sound without echo, and not
        /// at all when the character has a "_custom_sound" property.
        /// </summary>
        internal static bool MakeFloorEffectOnDefault(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            float pitchVar = IxnoNix.Core.Rnd.Inst.GetFloatBetween(0.8f, 1.1f);
            switch (effectType)
            {
                case GameField.GROUND_EFFECT_TYPE.DASH_CONTINUE:
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.DASH_START:
                case GameField.GROUND_EFFECT_TYPE.DASH_STOP:
                    PlaySound(Assets.SND_STEP, 0.5f, pitchVar, "step");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_WALK:
                case GameField.GROUND_EFFECT_TYPE.STEP_RUN:
                    PlaySound(Assets.SND_STEP, 0.5f, pitchVar, "step");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.SOUNDLESS_STEP:
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_LAND:
                case GameField.GROUND_EFFECT_TYPE.SOUND_ONLY_STEP_LAND:
                    PlaySound(Assets.SND_LAND_STEP, 1f, pitchVar, "step2");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
                    Effects.ShakeGround();
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_JUMP:
                    PlaySound(Assets.SND_JUMP, 1f, pitchVar, "jump");
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
                    Effects.ShakeGround();
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_WALL:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("ring_vertical", x, y, z - 2, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BONE_FALL:
                    if (who == null || !who.HasProperty("_custom_sound"))
                    {
                        // Echo is disabled for just this one call and switched back on right
                        // after.
                        TempDisabledEcho = true;
                        PlaySound(Assets.SND_BONE_FALL, 0.75f, 1f, "body_fall");
                        TempDisabledEcho = false;
                    }
                    Effects.CreateAnimEffect("dust_tiny", x, y, z, 0, direction);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sand ground: like the default but with sand puffs placed 2 units lower on z and no
        /// ground shake.
        /// </summary>
        internal static bool MakeFloorEffectOnSand(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            float pitchVar = IxnoNix.Core.Rnd.Inst.GetFloatBetween(0.8f, 1.1f);
            z -= 2;
            switch (effectType)
            {
                case GameField.GROUND_EFFECT_TYPE.DASH_CONTINUE:
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.DASH_START:
                case GameField.GROUND_EFFECT_TYPE.DASH_STOP:
                    PlaySound(Assets.SND_STEP, 0.5f, pitchVar, "step");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_WALK:
                case GameField.GROUND_EFFECT_TYPE.STEP_RUN:
                    PlaySound(Assets.SND_STEP, 0.5f, pitchVar, "step");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.SOUNDLESS_STEP:
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_LAND:
                case GameField.GROUND_EFFECT_TYPE.SOUND_ONLY_STEP_LAND:
                    PlaySound(Assets.SND_LAND_STEP, 1f, pitchVar, "step2");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_JUMP:
                    PlaySound(Assets.SND_JUMP, 1f, pitchVar, "jump");
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_WALL:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
                    PlaySound(Assets.SND_BODY_FALL, 0.75f, 1f, "body_fall");
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
                case GameField.GROUND_EFFECT_TYPE.BONE_FALL:
                    if (who == null || !who.HasProperty("_custom_sound"))
                    {
                        TempDisabledEcho = true;
                        PlaySound(Assets.SND_BONE_FALL, 0.75f, 1f, "body_fall");
                        TempDisabledEcho = false;
                    }
                    Effects.CreateAnimEffect("sand_step", x, y, z, 0, direction);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Shallow water: splashes and ripples tinted with the field's water colour and alpha, with
        /// wave sounds. SOUNDLESS_STEP_LAND gives only a ripple and SOUND_ONLY_STEP_LAND only a
        /// sound.
        /// </summary>
        internal static bool MakeFloorEffectOnWaterSurface(GameField.GROUND_EFFECT_TYPE effectType, GameCharacter who, int x, int y, int z, int direction)
        {
            if (effectType == GameField.GROUND_EFFECT_TYPE.BODY_WALL)
                return MakeFloorEffectOnDefault(effectType, who, x, y, z, direction);
            float pitchVar = IxnoNix.Core.Rnd.Inst.GetFloatBetween(0.8f, 1.1f);
            int dropHeight = 4;
            int dropSize = -16;
            int waterZ = z;
            int zIndex = -1;
            // When background objects sit behind the normal layer, ripples go to draw layer 0 and
            // 4 units further back on z; otherwise they use layer -1 at the contact z.
            if (GameField.Inst.BackgroundObjectsBehindNormalLayer)
            {
                zIndex = 0;
                waterZ = z - 4;
            }
            switch (effectType)
            {
                case GameField.GROUND_EFFECT_TYPE.DASH_CONTINUE:
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.DASH_START:
                case GameField.GROUND_EFFECT_TYPE.DASH_STOP:
                    PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, pitchVar, "step");
                    Effects.MakeEffectsByName("water_splash_tiny", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_WALK:
                case GameField.GROUND_EFFECT_TYPE.STEP_RUN:
                    PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, pitchVar, "step");
                    Effects.MakeEffectsByName("water_splash_tiny", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.SOUNDLESS_STEP:
                    Effects.MakeEffectsByName("water_splash_tiny", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.SOUNDLESS_STEP_LAND:
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_LAND:
                    PlaySound(Assets.SND_WATER_WAVE_LAND, 0.5f, pitchVar, "step_land");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.SOUND_ONLY_STEP_LAND:
                    PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, pitchVar, "step");
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_JUMP:
                    PlaySound(Assets.SND_WATER_WAVE_STEP, 0.5f, pitchVar, "step");
                    PlaySound(Assets.SND_JUMP, 1f, pitchVar, "jump");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.STEP_HEAVY_LAND:
                case GameField.GROUND_EFFECT_TYPE.BODY_FALL:
                    Effects.ShakeGround();
                    PlaySound(Assets.SND_WATER_WAVE_LAND, 0.75f, 1f, "body_fall");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.BODY_SLAM:
                    Effects.ShakeGround();
                    PlaySound(Assets.SND_WATER_WAVE_LAND, 0.75f, 1f, "body_fall");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
                case GameField.GROUND_EFFECT_TYPE.BONE_FALL:
                    PlaySound(Assets.SND_WATER_WAVE_LAND, 0.5f, pitchVar, "step_land");
                    Effects.MakeEffectsByName("water_splash_mid", x, y, z, dropHeight, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha);
                    Effects.CreateAnimEffect("water_circle_a", x, y, waterZ, dropSize, direction, GameField.Inst.WaterTint, GameField.Inst.WaterAlpha).DrawLayer = zIndex;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Creates a profile for every connected gamepad slot that has none yet, keyed by its slot
        /// description. Descriptions starting with "GAMEPAD[UNMAPPED]" (the leading bracket comes
        /// from GetCurrentJoyDescription) get one default layout and all other pads the second.
        /// Existing profiles are never overwritten.
        /// </summary>
        internal static void AutoInitializeControllers()
        {
            for (uint i = 0; i < 4; i++)
            {
                string gamepadName = GetCurrentJoyDescription(i);
                if (gamepadName == "NONE")
                    continue;
                if (!SaveData.Inst.InputData.ContainsKey(gamepadName))
                {
                    if (gamepadName.StartsWith("[GAMEPAD[UNMAPPED]"))
                        SaveData.Inst.InputData.Add(gamepadName, InputConfigComponent.Data.CreatePs2Controller(i));
                    else SaveData.Inst.InputData.Add(gamepadName, InputConfigComponent.Data.CreateXboxGamePad(i));
                }
            }
        }

        /// <summary>
        /// Counts human-controlled characters among the stage's player slots; empty slots are
        /// skipped.
        /// </summary>
        internal static int CountHumanPlayers()
        {
            int aHumanPlayers = 0;
            for (int i = 0; i < Constants.MAX_PLAYERS; i++)
            {
                GameCharacter c = StagePlayer.Inst.GetPlayerByIndex(i);
                if (c != null && c.ControlMode == GameCharacter.CONTROL_MODE.HUMAN)
                    aHumanPlayers++;
            }
            return aHumanPlayers;
        }

        /// <summary>
        /// Restarts from the checkpoint: every player slot is reset with default lives and zero
        /// score, the round goes back to the checkpoint round and temporary story events are
        /// cleared before the checkpoint stage is queued with slice-out and card-in transitions.
        /// </summary>
        internal static void Retry()
        {
            if (GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY)
                App.Inst.Log("Retry.");
            for (int i = 0; i < Constants.MAX_PLAYERS; i++)
            {
                GameSession.Inst.ResetValuesForPlayer(i);
                GameSession.Inst.Lives[i] = GetDefaultLives();
                GameSession.Inst.ResetScore(i);
            }
            GameSession.Inst.Round = GameSession.Inst.CheckPointRound;
            GameSession.Inst.ClearTempStoryEvents();
            GoToStage(GameSession.Inst.CheckpointStage, TransitionSliceQuads, TransitionScreenCard);
        }

        /// <summary>
        /// Two spare lives, none on UNFAIR.
        /// </summary>
        internal static int GetDefaultLives()
        {
            if (SaveData.Inst.CurrentDifficulty != Constants.DIFFICULTY.UNFAIR)
                return 2;
            return 0;
        }

        internal static bool IsFirstStoryLevel()
        {
            return GameSession.Inst.CheckpointStage == "warehouse_on_fire";
        }

        /// <summary>
        /// Only story mode restarts from the first level; other modes ignore the call.
        /// </summary>
        internal static void RestartGame()
        {
            if (GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY)
            {
                App.Inst.Log("Retry first level.");
                StartStoryMode(true);
            }
        }

        /// <summary>
        /// Training run in the cage stage: common baseline, training mode, every player slot reset
        /// with no lives, then the training overrides. The audio event fires after the state has
        /// been queued.
        /// </summary>
        internal static void StartTrainingMode()
        {
            InitializeCommonGlobals();

            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.TRAINING);
            for (int i = 0; i < Constants.MAX_PLAYERS; i++)
            {
                GameSession.Inst.ResetValuesForPlayer(i);
                GameSession.Inst.Lives[i] = 0;
                GameSession.Inst.ResetScore(i);
            }

            Globals.SetGlobalBool("invincible_players", true);
            Globals.SetGlobalBool("disable_damage", true);
            Globals.SetGlobalBool("hud_visible", true);
            Globals.SetGlobalBool("full_sp_meter", true);
            Globals.SetGlobalBool("combo_challenge_mode", true);
            SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
            mRequestedTransitionStart = TransitionPaperQuads;
            SetStageFile("bloody_cage");
            StartGameplayState();

            AudioLoader.Inst.PerformAction("misc_ev_challenge_mode");
        }

        /// <summary>
        /// Baseline for the modes: vulnerable players, damage on, HUD visible, normal special
        /// meter, no combo challenge and normal difficulty; callers override what they need
        /// afterwards.
        /// </summary>
        private static void InitializeCommonGlobals()
        {
            Globals.SetGlobalBool("invincible_players", false);
            Globals.SetGlobalBool("disable_damage", false);
            Globals.SetGlobalBool("hud_visible", true);
            Globals.SetGlobalBool("full_sp_meter", false);
            Globals.SetGlobalBool("combo_challenge_mode", false);
            SetDifficultyValues(Constants.DIFFICULTY.NORMAL);
        }

        internal static void StartScoreAttackMode()
        {
            InitializeCommonGlobals();

            GameSession.Inst.SetGameMode(GameSession.GAME_MODE.SCORE_ATTACK);

            mRequestedTransitionStart = TransitionPaperQuads;
            SetStageFile("score_attack");
            StartGameplayState();
        }

        internal static void StopReplay()
        {
        }

        internal static void InitializeSafeGlobals()
        {
            Globals.SetGlobalBool("use_surf_tables", false);
            Globals.SetGlobalBool("use_death_items", false);
        }

        /// <summary>
        /// Replaces each leading '0' with ch and keeps the rest: "00012" with '_' gives "___12"; an
        /// all-zero string is replaced entirely and an empty string stays empty.
        /// </summary>
        internal static string ReplaceLeadZeros(string s, char ch)
        {
            string checkZero = "";
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '0')
                    break;
                checkZero += ch;
            }
            return checkZero + s.Substring(checkZero.Length);
        }

        /// <summary>
        /// Echo presets read by PlaySound, PlayDelayedSound and StopSoundTag: three copies at gain
        /// 0.4 spaced 0.15 apart; the low preset uses two at 0.25 spaced 0.1; disabling sets the
        /// count to 0 so the echo loops do nothing.
        /// </summary>
        internal static void SetEchoSounds()
        {
            StagePlayer.Inst.SoundReverbCount = 3;
            StagePlayer.Inst.SoundReverbGain = 0.4f;
            StagePlayer.Inst.SoundReverbDistance = 0.15f;

        }

        internal static void SetEchoSoundsLow()
        {
            StagePlayer.Inst.SoundReverbCount = 2;
            StagePlayer.Inst.SoundReverbGain = 0.25f;
            StagePlayer.Inst.SoundReverbDistance = 0.1f;
        }

        internal static void DisableEchoSounds()
        {
            StagePlayer.Inst.SoundReverbCount = 0;
            StagePlayer.Inst.SoundReverbGain = 1f;
            StagePlayer.Inst.SoundReverbDistance = 0f;
        }

        /// <summary>
        /// Prefixes the event with the current stage: stage "bloody_cage" and event "boss" perform
        /// "bloody_cage_ev_boss". Nothing happens once the stage is in its LOSE state.
        /// </summary>
        internal static void PerformMusicalEventByCurrentStage(string eventName)
        {
            if (StagePlayer.Inst.State == StagePlayer.STATE.LOSE)
                return;
            eventName = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "") + "_ev_" + eventName;
            Console.WriteLine("Perform Musical Event: " + eventName);
            AudioLoader.Inst.PerformAction(eventName);
        }

        /// <summary>
        /// Picks a value by GameSession's difficulty: below 0.5 it blends easy toward normal by
        /// twice the value, above 0.5 normal toward hard by twice the excess, and exactly 0.5
        /// returns normal. 0.25 gives the midpoint of easy and normal, 0.75 the midpoint of normal
        /// and hard.
        /// </summary>
        internal static float GetEasyNormalHardValue(float easy, float normal, float hard)
        {
            float diffVal = GameSession.Inst.DifficultyValue;
            if (diffVal < 0.5f)
                return MathBasics.Median(easy, normal, diffVal * 2);
            else if (diffVal > 0.5f)
                return MathBasics.Median(normal, hard, (diffVal - 0.5f) * 2);
            return normal;
        }

        /// <summary>
        /// Advances only particle and simple animation effects, leaving characters and other
        /// drawables untouched.
        /// </summary>
        internal static void UpdateAllGameEffectsOnly(GameCharacterManager m, float delta)
        {
            foreach (Painter.IDrawableEntity e in m.DrawableEntities)
            {
                ParticleEffect p = e as ParticleEffect;
                if (p != null)
                    p.Update(delta);
                else
                {
                    SimpleAnimEffect a = e as SimpleAnimEffect;
                    if (a != null)
                        a.Update(delta);
                }
            }
        }

        /// <summary>
        /// Editor test entry: a single human gal in story setup, then the "debug" Globals include
        /// is loaded before the stage name is read from editor_stage.
        /// </summary>
        internal static void GoToTestStage()
        {
            SetActivePlayers("gal");
            SetCpuPlayers(0);
            SetStoryModeGlobals();
            Globals.Include("debug");
            SetStageFile(Globals.GetGlobalString("editor_stage", ""));
            SimpleGame.Inst.StateManager.SetNextState(new TestState());
        }

        /// <summary>
        /// The stage manager's random source; Speech rolls on it while the sound helpers use the
        /// global Rnd.Inst.
        /// </summary>
        public static Rnd GameRnd { get { return StagePlayer.Inst.Manager.Rnd; } }

        /// <summary>
        /// Converts a screen-relative spot to world coordinates: x spans the 354 pixels around the
        /// camera (0 is camera - 177, 1 is camera + 177), z blends the collision cell's top and
        /// bottom limits by aScreenZ, and y is the floor at that z minus aAltitude. With the camera
        /// at 500 and aScreenX 0.25, x is 500 - 177 + 88.5 truncated to 411.
        /// </summary>
        internal static void GetXYZByScreenProportion(float aScreenX, float aScreenZ, float aAltitude, out int x, out int y, out int z)
        {
            x = (int)(StagePlayer.Inst.CurrentCameraPos - 177f + 354f * aScreenX);
            GameField.CollisionMap.OptimizationCell c = GameField.Inst.GetCellAt(x);
            z = (int)MathBasics.Median(c.TopLimit, c.BottomLimit, aScreenZ);
            y = (int)(c.GetFloorAt(z) - aAltitude);
        }

        /// <summary>
        /// Spot position with y taken from the floor height at (x, z), ignoring walls.
        /// </summary>
        internal static void GetXYZFromSpot(StageData.SceneSpot spot, out int x, out int y, out int z)
        {
            x = spot.X;
            z = spot.Z;
            y = GameField.Inst.GetFloorAtWithoutWalls(x, z, true);
        }

        internal static void GetXYZFromSpot(StageData.CustomSpot spot, out int x, out int y, out int z)
        {
            x = spot.X;
            z = spot.Z;
            y = GameField.Inst.GetFloorAtWithoutWalls(x, z, true);
        }

        internal static void PlayTaggedSound(GameCharacter ch, ITriggerVariable<string> soundAccess, string tag, bool useSelfId, float minPitch, float maxPitch, float vol)
        {
            PlayTaggedSoundComplex(ch, soundAccess, null, tag, useSelfId, minPitch, maxPitch, vol);
        }

        internal static void PlayTaggedSound(GameCharacter ch, Sound soundDirect, string tag, bool useSelfId, float minPitch, float maxPitch, float vol)
        {
            PlayTaggedSoundComplex(ch, null, soundDirect, tag, useSelfId, minPitch, maxPitch, vol);
        }

        /// <summary>
        /// Chooses the sound source: an ITriggerVariable resolved on the character when both are
        /// given, otherwise the direct sound, which may be null and then only stops the tag. With
        /// useSelfId the character id is appended to the tag so each character has its own channel.
        /// </summary>
        internal static void PlayTaggedSoundComplex(GameCharacter ch, ITriggerVariable<string> soundAccess, Sound soundDirect, string tag, bool useSelfId, float minPitch, float maxPitch, float vol)
        {
            uint id = 0;
            if (useSelfId && ch != null)
                id = ch.Id;

            if (soundAccess != null && ch != null)
                PlayTaggedSoundFromString(soundAccess.GetValue(ch),
                                          tag,
                                          minPitch,
                                          maxPitch,
                                          vol,
                                          id);
            else
                PlayTaggedSoundDirectly(soundDirect, tag, vol, minPitch, maxPitch, id);
        }

        /// <summary>
        /// Interprets a sound key: a comma list picks one entry at random, "|" means silence but
        /// still stops the tag, "_" returns without touching anything, and any other key is looked
        /// up in CommonData. A null key also only stops the tag. For "hit_a,hit_b" each call picks
        /// one of the two.
        /// </summary>
        internal static void PlayTaggedSoundFromString(string soundKey, string tag, float minPitch, float maxPitch, float vol, uint id)
        {
            Sound snd = null;
            if (soundKey != null)
            {
                if (soundKey.Contains(','))
                    soundKey = Rnd.Inst.Choose(soundKey.Split(','));
                if (soundKey == "|")
                    snd = null;
                else if (soundKey == "_")
                    return;
                else
                    snd = CommonData.Inst.GetSound(soundKey);
            }
            PlayTaggedSoundDirectly(snd, tag, vol, minPitch, maxPitch, id);
        }

        /// <summary>
        /// Pitch is random between the limits only for a real sound with differing limits. A
        /// non-zero id is appended to the tag, so "voice" for id 42 becomes "voice42". Untagged
        /// sounds just play; tagged ones first stop the previous sound on the same tag so a
        /// character never overlaps itself, and the "voice" tag routes through PlayVoice for voice
        /// volume and muting.
        /// </summary>
        private static void PlayTaggedSoundDirectly(Sound snd, string tag, float vol, float minPitch, float maxPitch, uint id)
        {
            float pitch = minPitch;
            if (snd != null && minPitch != maxPitch)
                pitch = Rnd.Inst.GetFloatBetween(minPitch, maxPitch);
            string tagResult = tag;
            if (id != 0)
                tagResult += id;
            if (tag == null && snd != null)
                PlaySound(snd, vol, pitch);
            else
            {
                StopSoundTag(tagResult);
                if (snd != null)
                {
                    if (tag == "voice")
                        PlayVoice(snd, vol, pitch, tagResult);
                    else
                        PlaySound(snd, vol, pitch, tagResult);
                }
            }
        }

        /// <summary>
        /// Speaks a line with the given chance, rolled on the stage random source. The sound key
        /// comes from the Globals entry "snd_&lt;who&gt;_voice_&lt;aVoice&gt;", where who is the
        /// descriptor name unless the "_voice_access" property overrides it; a missing entry
        /// defaults to "_" and stays silent. For gal and "hurt" the key is snd_gal_voice_hurt.
        /// </summary>
        internal static void Speech(GameCharacter o,
                                   string aVoice,
                                   float volume = 1, float pitch = 1, float chance = 1)
        {
            if (!GameRnd.GetBool(chance))
                return;
            string who = o.CurrentDescriptor.Name;
            string voiceAccess = o.GetProperty("_voice_access", "");
            if (voiceAccess != "")
                who = voiceAccess;
            PlayTaggedSoundFromString(
                Globals.GetGlobalString("snd_" + who + "_voice_" + aVoice, "_"),
                "voice",
                pitch,
                pitch,
                volume,
                o.Id);
        }

        internal static void RememberTranslationHelp()
        {
            if (!Program.ENABLE_TEXT_SUGGESTION)
                return;
            InfoLayer.Inst.ShowInfo(Assets.TEXT_MANAGER.GetText("#PRESS_F1_TO_HELP_WITH_TRANSLATION"));
        }

        internal static void ShowDebugThanks()
        {
            InfoLayer.Inst.ShowInfo(Assets.TEXT_MANAGER.GetText("#INFORMAL_THANKS"));
        }

        /// <summary>
        /// Alt and Control on either side count; Shift does not.
        /// </summary>
        internal static bool AnyKeyboardModifierIsDown()
        {
            return Keyboard.IsDown(Key.LAlt) ||
                Keyboard.IsDown(Key.RAlt) ||
                Keyboard.IsDown(Key.LControl) ||
                Keyboard.IsDown(Key.RControl);
        }

        /// <summary>
        /// For each named animated background sample, calls Play and then Stop on its animator;
        /// names that are not found or not animated are logged and skipped.
        /// </summary>
        internal static void StopBackgroundSamples(params string[] sampleNames)
        {
            foreach (string sn in sampleNames)
            {
                CollageBackground.AnimObjectSample aos = GameField.Inst.Background.GetSampleSafe(sn) as CollageBackground.AnimObjectSample;
                if (aos == null)
                {
                    Console.WriteLine("Can't find anim sample \"" + sn + "\"\n");
                    continue;
                }
                aos.Animator.Play();
                aos.Animator.Stop();
            }
        }

        /// <summary>
        /// Restarts the named animated samples; with onlyStopped, only samples whose animation has
        /// reached its end are restarted. Unknown names are logged and skipped.
        /// </summary>
        internal static void ReanimateBackgroundSamples(bool onlyStopped, params string[] sampleNames)
        {
            foreach (string sn in sampleNames)
            {
                CollageBackground.AnimObjectSample aos = GameField.Inst.Background.GetSampleSafe(sn) as CollageBackground.AnimObjectSample;
                if (aos == null)
                {
                    Console.WriteLine("Can't find anim sample \"" + sn + "\"\n");
                    continue;
                }
                if (onlyStopped)
                {
                    if (aos.Animator.IsEndOfPlaying)
                        aos.Animator.Play();
                }
                else aos.Animator.Play();
            }
        }

        /// <summary>
        /// Scrolling text band across a 354-pixel-wide area: x is wrapped into 0..w-1 of the text
        /// width and each glyph is drawn every w pixels so the band stays filled. With w 100 and x
        /// -30, x wraps to 70 and each glyph is drawn at offsets -30, 70, 170, 270 and 370. Glyphs
        /// advance by the scaled character width.
        /// </summary>
        internal static void DrawTextBanner(Painter g, ImageFont fnt, string txt, int x, int y, Color txColor, float txAlpha, Color bannerColor, float bannerAlpha, float txScaleX = 1, float txScaleY = 1)
        {
            int w = (int)(fnt.MeasureStringWidth(txt) * txScaleX);
            int tw = (int)(fnt.CharSize.X * txScaleX);
            int th = (int)(fnt.CharSize.Y * txScaleY);
            x = x % w;
            if (x < 0)
                x += w;
            g.DrawRectangle(new Rectangle(0, y - (int)txScaleY, 354, th + (int)(txScaleY * 2)), bannerColor, bannerAlpha);
            foreach (char ch in txt)
            {
                Image fChar = fnt.GetImage(ch);
                for (int i = 0; i < 354 + w; i += w)
                {                   
                    g.DrawImage(fChar, x + i - w, y, txScaleX, txScaleY, 0, txColor, txAlpha);
                }
                x += tw;
            }
        }

        /// <summary>
        /// Vertical counterpart: glyphs are spaced by character height minus vertical spacing, the
        /// text period w is that spacing times the length, y wraps into 0..w-1, and a column band
        /// 200 pixels tall sits behind the text. The copy loop uses the same 354 + w bound as the
        /// horizontal version.
        /// </summary>
        internal static void DrawTextBannerVertical(Painter g, ImageFont fnt, string txt, int x, int y, Color txColor, float txAlpha, Color bannerColor, float bannerAlpha, float txScaleX = 1, float txScaleY = 1)
        {
            int tw = (int)(fnt.CharSize.X * txScaleX);
            int th = (int)((fnt.CharSize.Y - fnt.VerticalSpacing) * txScaleY);
            int w = th * txt.Length;
            y = y % w;
            if (y < 0)
                y += w;
            g.DrawRectangle(new Rectangle(x - (int)(1 * txScaleX), 0, tw + (int)(2 * txScaleX), 200), bannerColor, bannerAlpha);
            foreach (char ch in txt)
            {
                Image fChar = fnt.GetImage(ch);
                for (int i = 0; i < 354 + w; i += w)
                {
                    g.DrawImage(fChar, x, y + i - w, txScaleX, txScaleY, 0, txColor, txAlpha);
                }
                y += th;
            }
        }

        /// <summary>
        /// Compact help strip: optional icon and text, an optional separator, then a second icon
        /// and text. Width is 16 per icon, the measured text widths, 8 for the separator when any
        /// second part exists and 8 of margin per side, so one icon with a 20-pixel label is 52
        /// pixels. Icons alternate between the given axis image and "help_axis_n" every quarter
        /// second.
        /// </summary>
        internal static void DrawInputHelpPanel(Painter g, int x, int y, int align, float time, string aFirstAxisAccess, string aFirstDescription, string aSecondAxisAccess, string aSecondDescription)
        {
            ImageFont f = Assets.FONT_SMALL_PLAIN;
            Image img1 = null, img2 = null;
            int len = 0;
            int h = 17;
            int time2 = 0;
            bool flash = time % 0.5f < 0.25f;
            int iWSize = 16;
            if (aFirstAxisAccess != null)
            {
                // TryGetImage leaves the image null when missing; the icon width is still reserved
                // so the layout does not jump.
                Assets.IMGLIB_HUD_PROPS.TryGetImage("help_axis_" + (flash ? aFirstAxisAccess : "n"), out img1);
                len += iWSize;
            }
            if (aFirstDescription != null)
                len += time2 = f.MeasureStringWidth(aFirstDescription);
            bool haveSeparator = false;
            if (aSecondAxisAccess != null)
            {
                Assets.IMGLIB_HUD_PROPS.TryGetImage("help_axis_" + (flash ? aSecondAxisAccess : "n"), out img2);
                len += iWSize;
                haveSeparator = true;
            }
            if (aSecondDescription != null)
            {
                haveSeparator = true;
                len += f.MeasureStringWidth(aSecondDescription);
            }
            int iWSeparator = 8;
            if (haveSeparator)
                len += iWSeparator;
            int iWMargin = 8;
            len += iWMargin * 2;
            if (align != Alignment.LEFT)
            {
                if (align == Alignment.RIGHT)
                    x -= len;
                else x -= len / 2;
            }
            Rectangle r = new Rectangle(x, y, len, h);
            float blackAlpha = 0f;
            float invAlpha = 1;
            // The fade at each open end is at most 32 pixels and never more than half the panel.
            int gradLen = Math.Min(32, len / 2);
            // Left-aligned panels fade out on the right, right-aligned ones on the left and
            // centred ones on both sides; the two white rules fade toward the same open ends.
            if (align == Alignment.LEFT)
            {
                g.DrawRectangle(new Rectangle(r.X, r.Y, r.Width - gradLen, r.Height), Palette.BLACK, 1);
                g.DrawGradient(new Rectangle(r.Right - gradLen, r.Y, gradLen, r.Height), false, Palette.BLACK, Palette.BLACK, 1, 0);
                g.DrawRectangle(new Rectangle(r.X, r.Y + 1, r.Width / 2, 1), Palette.WHITE, invAlpha);
                g.DrawRectangle(new Rectangle(r.X, r.Y + r.Height - 2, r.Width / 2, 1), Palette.WHITE, invAlpha);
                g.DrawGradient(new Rectangle(r.X + r.Width / 2, r.Y + 1, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, invAlpha, blackAlpha);
                g.DrawGradient(new Rectangle(r.X + r.Width / 2, r.Y + r.Height - 2, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, invAlpha, blackAlpha);
            }
            else if(align == Alignment.RIGHT)
            {
                g.DrawGradient(new Rectangle(r.X, r.Y, gradLen, r.Height), false, Palette.BLACK, Palette.BLACK, 0, 1);
                g.DrawRectangle(new Rectangle(r.X + gradLen, r.Y, r.Width - gradLen, r.Height), Palette.BLACK, 1);
                g.DrawGradient(new Rectangle(r.X, r.Y + 1, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, blackAlpha, invAlpha);
                g.DrawGradient(new Rectangle(r.X, r.Y + r.Height - 2, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, blackAlpha, invAlpha);
                g.DrawRectangle(new Rectangle(r.X + r.Width / 2, r.Y + 1, r.Width / 2, 1), Palette.WHITE, invAlpha);
                g.DrawRectangle(new Rectangle(r.X + r.Width / 2, r.Y + r.Height - 2, r.Width / 2, 1), Palette.WHITE, invAlpha);
            }
            else
            {
                g.DrawRectangle(new Rectangle(r.X + gradLen, r.Y, r.Width - gradLen*2, r.Height), Palette.BLACK, 1);
                g.DrawGradient(new Rectangle(r.X + r.Width - gradLen, r.Y, gradLen, r.Height), false, Palette.BLACK, Palette.BLACK, 1, 0);
                g.DrawGradient(new Rectangle(r.X, r.Y, gradLen, r.Height), false, Palette.BLACK, Palette.BLACK, 0, 1);
                g.DrawGradient(new Rectangle(r.X, r.Y + 1, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, blackAlpha, invAlpha);
                g.DrawGradient(new Rectangle(r.X, r.Y + r.Height - 2, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, blackAlpha, invAlpha);
                g.DrawGradient(new Rectangle(r.X + r.Width / 2, r.Y + 1, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, invAlpha, blackAlpha);
                g.DrawGradient(new Rectangle(r.X + r.Width / 2, r.Y + r.Height - 2, r.Width / 2, 1), false, Palette.WHITE, Palette.WHITE, invAlpha, blackAlpha);
            }
            x += iWMargin;
            int mx = 6;
            int my = 8;
            int ty = 6;
            if (img1 != null)
            {
                g.DrawImage(img1, x + mx, y + my, 1, 1, 0, Palette.WHITE, 1);
                x += iWSize;
            }
            if (aFirstDescription != null)
            {
                g.DrawText(aFirstDescription, f, new Vector2D(x, y + ty), 0, Palette.WHITE, 1);
                x += time2;
            }
            // Without a second part there is no separator or further content to draw.
            if (!haveSeparator)
                return;
            g.DrawVLine(x + iWSeparator/2, r.Top + 3, r.Height - 6, Palette.WHITE, 1f);
            x += iWSeparator;
            if (img2 != null)
            {
                g.DrawImage(img2, x + mx, y + my, 1, 1, 0, Palette.WHITE, 1);
                x += iWSize;
            }
            if (aSecondDescription != null)
            {
                g.DrawText(aSecondDescription, f, new Vector2D(x, y + ty), 0, Palette.WHITE, 1);
            }
        }

        /// <summary>
        /// Sound cues for a running transition pair. The end transition is passed with aReverse
        /// true, on which UpdateTransitionSound returns at once, so only the start transition makes
        /// sound.
        /// </summary>
        internal static void UpdateTransitionSounds(float prevTime, float time, TransitionMethod tStart, TransitionMethod tEnd)
        {
            UpdateTransitionSound(prevTime, time, tEnd, true);
            UpdateTransitionSound(prevTime, time, tStart, false);
        }

        private static void UpdateTransitionSound(float prevTime, float time, TransitionMethod t, bool aReverse)
        {
            if (aReverse)
                return;
            float dur = 1f;
            float lv = 0.5f;
            // Delegates to the same static method compare equal, which is how the requested effect
            // is recognised here.
            if (t == TransitionScreenCard)
            {
                const float splitTime = 0.25f;
                // The card effect plays one wind sound when time crosses a quarter of its
                // duration.
                if (!aReverse && MathBasics.PassedTimePrecise(prevTime, time, dur * splitTime))
                {
                    Commands.PlaySound(Assets.SND_WIND_STRONG_2, lv);
                }
            }
            else if (t == TransitionPaperQuads)
            {
                if (time < dur * 0.25f)
                    return;
                if (time > dur * 0.9f)
                    return;
                // Paper tiles: up to 16 high-pitched wind ticks at multiples of 1/14, only while
                // time is between 0.25 and 0.9, so marks such as 1/14 ≈ 0.07 or 13/14 ≈ 0.93 fall
                // outside the window.
                const float count = 16;
                for (int i = 1; i <= count; i++)
                {
                    float timex = dur * 1f / (count-2) * i;
                    if (MathBasics.PassedTimePrecise(prevTime, time, timex))
                    {
                        Commands.PlaySound(Assets.SND_WIND_STRONG_2, lv, 2.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Checkpoints at every section only in story mode on EASY or NORMAL.
        /// </summary>
        internal static bool MustCheckPointEverySection()
        {
            if (GameSession.Inst.GameMode != GameSession.GAME_MODE.STORY)
                return false;
            if (SaveData.Inst.CurrentDifficulty == Constants.DIFFICULTY.NORMAL)
                return true;
            if (SaveData.Inst.CurrentDifficulty == Constants.DIFFICULTY.EASY)
                return true;
            return false;
        }

        /// <summary>
        /// Coin amount by difficulty: a win gives half the amount of a loss, and both fall as
        /// difficulty rises, from 500/1000 on EASY to 50/100 on UNFAIR; any other value gives 100.
        /// </summary>
        internal static int GetPriceOfCoins(bool aWin)
        {
            switch(SaveData.Inst.CurrentDifficulty)
            {
                case Constants.DIFFICULTY.EASY:
                    return aWin ? 500 : 1000;
                case Constants.DIFFICULTY.NORMAL:
                    return aWin ? 400 : 800;
                case Constants.DIFFICULTY.HARD:
                    return aWin ? 300 : 600;
                case Constants.DIFFICULTY.HARDEST:
                    return aWin ? 200 : 400;
                case Constants.DIFFICULTY.INSANE:
                    return aWin ? 100 : 200;
                case Constants.DIFFICULTY.UNFAIR:
                    return aWin ? 50 : 100;
                default:
                    return 100;
            }
        }

        /// <summary>
        /// Restarts the HUD coin hop from the beginning.
        /// </summary>
        internal static void MakeJumpCoin()
        {
            mMustCoinJump = true;
            mJumpCoinValue = 0f;
        }

        /// <summary>
        /// Per-frame HUD coin update. The first call copies the saved coin count into the display
        /// value; later calls step it toward the real count with DisplaceInt. The hop advances 3
        /// per second and ends after a third of a second, and the coin animator is created on the
        /// first call, so DrawCoins draws nothing until this has run.
        /// </summary>
        internal static void UpdateCoinAnimation(float aDelta)
        {
            if (mCoinDisplayValue < 0)
                mCoinDisplayValue = SaveData.Inst.Coins;
            else DisplaceInt(ref mCoinDisplayValue, SaveData.Inst.Coins);
            if (mMustCoinJump)
            {
                mJumpCoinValue += aDelta * 3f;
                if (mJumpCoinValue > 1)
                {
                    mJumpCoinValue = 0;
                    mMustCoinJump = false;
                }
            }
            else mJumpCoinValue = 0;
            mCoinTime += aDelta;

            if (mCoinAnimator == null)
            {
                mCoinAnimator = new CharAnimator();
                mCoinAnimator.SetAnimAndPlay(Assets.ANIMS_HUD_PROPS.GetAnim("coin"));
            }
            else mCoinAnimator.Update(aDelta);
        }

        /// <summary>
        /// Moves value toward destination in steps of 100 while more than 100 away, 10 while more
        /// than 10 away, else 1. From 0 to 250 the counter shows 100, 200, 210, 220, 230, 240 and
        /// then counts by one, reaching 250 after 16 calls.
        /// </summary>
        private static void DisplaceInt(ref int value, int destination)
        {
            int finalDiff = destination - value;
            if (finalDiff == 0)
                return;
            int signDiff = Math.Sign(finalDiff);
            int absDiff = Math.Abs(finalDiff);
            if (absDiff > 100)
                value += 100 * signDiff;
            else if (absDiff > 10)
                value += 10 * signDiff;
            else value += signDiff;
        }

        private static float mCoinTime = 0f;
        private static CharAnimator mCoinAnimator = null;
        private static float mJumpCoinValue = 0f;
        private static bool mMustCoinJump = false;
        /// <summary>
        /// -1 means not yet synced; UpdateCoinAnimation replaces it with the saved coin count on
        /// its next call.
        /// </summary>
        private static int mCoinDisplayValue = -1;
        /// <summary>
        /// Draws the coin counter right-aligned at x 354, y 162 with the coin icon inside the
        /// panel's padding. transition slides it in from 64 pixels to the right and fades it in
        /// over its first fifth. Nothing draws until UpdateCoinAnimation has created the animator
        /// and it has a frame.
        /// </summary>
        internal static void DrawCoins(Painter g, float transition = 1f)
        {
            if (mCoinAnimator == null)
                return;
            if (mCoinAnimator.CurrentFrame == null)
                return;
            int rx = 354;
            int y = 162;
            rx += MathBasics.Round(MathBasics.Median(64, 0, InterpolationAccelBrake(transition)));
            // (mJumpCoinValue * 3) % 1 repeats the hop three times during one jump, each lifting
            // the counter by Jump times 4 pixels.
            y += MathBasics.Round(Interpolation.Jump((mJumpCoinValue * 3f) % 1f) * -4);
            float a = MathBasics.GetValuePortion(transition, 0f, 0.2f);
            ImageFont f = Assets.FNT_CLEAN_BOLD;
            // The colour pulses between yellow and white, looping twice per second of mCoinTime.
            Color c = Color.BlendTint(Palette.Nes.YELLOW_LV3, Palette.WHITE, 0.5f + MathBasics.Sin(GetLoopRad(mCoinTime, 2)) * 0.5f);
            // Five trailing spaces leave room inside the panel for the coin icon drawn at rx - 16.
            DrawTextOnPanelSingle(g, mCoinDisplayValue + "     ", f, rx, y, c, Palette.Nes.RED_LV2, Palette.BLUE, Palette.BLACK, a, a, Alignment.RIGHT);

            y++;
            mCoinAnimator.CurrentFrame.DrawOptimized(g, rx - 16 + 2, y + 2, 1f, 1f, Palette.BLACK, a * 0.5f);
            mCoinAnimator.CurrentFrame.DrawOptimized(g, rx - 16, y, 1f, 1f, Palette.WHITE, a * 1f);
        }
        internal static void EndGame()
        {
            SimpleGame.Inst.StateManager.SetNextState(new BeatEmUpGame.GameStates.EndGameState());
        }

        /// <summary>
        /// Draws the "new" marker with an additive tint shader: its colour's first argument cycles
        /// four times per unit of time, it bobs 2 pixels up and down twice per unit, and the shader
        /// is reset to none afterwards.
        /// </summary>
        internal static void DrawNew(Painter g, float time, int x, int y, float focusValue, int align = Alignment.CENTER)
        {
            g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT, new Shader.Params[0]);
            time %= 1.0f;
            Color c = Palette.CreateColor(time*MathBasics.TWO_PI*4, 1f, 0.25f);
            y += MathBasics.Round(MathBasics.Sin(time * MathBasics.TWO_PI * 2) * 2f);
            DrawTextLine(g, Constants.TXT_NEW, Assets.FONT_SMALL, x, y, c, focusValue, align);
            g.AddShaderModeChange(null, new Shader.Params[0]);
        }

        /// <summary>
        /// Resets the saved gameplay options to normal difficulty, normal speed and friendly hits
        /// off.
        /// </summary>
        internal static void RestoreGameplaySettings()
        {
            SaveData.Inst.SetDifficulty(Constants.DIFFICULTY.NORMAL);
            SaveData.Inst.SetSpeed(Constants.SPEED.SPEED_NORMAL);
            SaveData.Inst.CurrentFriendlyHitMode = Constants.FRIENDLY_HIT_MODE.DISABLED;
        }

        /// <summary>
        /// Joins items with commas using their string form; null items become empty fields and an
        /// empty sequence gives an empty string.
        /// </summary>
        internal static string GetCsv<T>(IEnumerable<T> list)
        {
            string result = "";
            bool firstFlag = true;
            foreach (T item in list)
            {
                if (!firstFlag)
                    result += ",";
                result += item;
                firstFlag = false;
            }
            return result;
        }

        /// <summary>
        /// Appends the enum values parsed from a comma list, skipping entries that fail to parse; a
        /// null csv leaves the list unchanged. Parsing is case-sensitive.
        /// </summary>
        internal static void LoadEnumCsv<T>(string csv, List<T> list) where T : struct
        {
            if (csv == null)
                return;
            string[] strs = csv.Split(new char[] { ',' });
            foreach (string item in strs)
            {
                T t = default(T);
                if (Enum.TryParse<T>(item, out t))
                    list.Add(t);
            }
        }
        
        /// <summary>
        /// Same for integers; entries that fail to parse are skipped and the rest are appended in
        /// order.
        /// </summary>
        internal static void LoadIntCsv(string csv, List<int> list)
        {
            if (csv == null)
                return;
            string[] strs = csv.Split(new char[] { ',' });
            foreach (string item in strs)
            {
                int t = -1;
                if (int.TryParse(item, out t))
                    list.Add(t);
            }
        }

        /// <summary>
        /// Debug panel of lifetime statistics from SaveData: times, counts, character preference
        /// shares, arcade run outcome shares and coin totals. Does nothing without save data.
        /// </summary>
        internal static void DrawStadistics(Painter g)
        {
            if (SaveData.Inst == null)
                return;
            string res = string.Format("TotalTime: {0}", GetTimeStringBySeconds(SaveData.Inst.TotalTime));
            res += string.Format("\nStartCount: {0}", SaveData.Inst.StartCount);

            res += "\n";
            res += string.Format("\nPlayingTime: {0}", GetTimeStringBySeconds(SaveData.Inst.PlayingTime));
            res += string.Format("\nCutsceneTime: {0}", GetTimeStringBySeconds(SaveData.Inst.CutsceneTime));

            res += "\n";
            res += string.Format("\nGalSelectedCount: {0}", SaveData.Inst.GalSelectedCount);
            res += string.Format("\nMinotaurSelectedCount: {0}", SaveData.Inst.MinotaurSelectedCount);
            res += string.Format("\nMasterSelectedCount: {0}", SaveData.Inst.MasterSelectedCount);

            res += "\n";
            res += string.Format("\nArcadeModePlayCount: {0}", SaveData.Inst.ArcadeModePlayCount);
            res += string.Format("\nDefeatedCount: {0}", SaveData.Inst.DefeatedCount);
            res += string.Format("\nWinGameCount: {0}", SaveData.Inst.WinGameCount);
            res += string.Format("\nGameOverCount: {0}", SaveData.Inst.GameOverCount);
            res += string.Format("\nUsedContinues: {0}", SaveData.Inst.UsedContinues);

            res += "\n\nPlayer Preference:";
            uint totalPreferenceCount = SaveData.Inst.GalSelectedCount + SaveData.Inst.MinotaurSelectedCount + SaveData.Inst.MasterSelectedCount;

            res += string.Format("\nGal: {0}%\nRicardo: {1}%\nF.Norris: {2}%",
                GetPercent(SaveData.Inst.GalSelectedCount, totalPreferenceCount),
                GetPercent(SaveData.Inst.MinotaurSelectedCount, totalPreferenceCount),
                GetPercent(SaveData.Inst.MasterSelectedCount, totalPreferenceCount));

            res += "\n\nPlayer Performace:";
            // Runs that ended neither in a win nor a game over are reported as manual leaves.
            uint failGames = SaveData.Inst.ArcadeModePlayCount - SaveData.Inst.GameOverCount - SaveData.Inst.WinGameCount;
            res += string.Format("\nManualLeave: {0}%", GetPercent(failGames, SaveData.Inst.ArcadeModePlayCount));
            res += string.Format("\nWin: {0}%", GetPercent(SaveData.Inst.WinGameCount, SaveData.Inst.ArcadeModePlayCount));
            res += string.Format("\nGameOver: {0}%", GetPercent(SaveData.Inst.GameOverCount, SaveData.Inst.ArcadeModePlayCount));

            res += "\n";
            res += string.Format("\nTotalEarnedCoins: ${0}", SaveData.Inst.TotalEarnedCoins);
            res += string.Format("\nTotalSpendCoins: ${0}", SaveData.Inst.TotalSpendCoins);

            Commands.DrawTextOnPanel(g, res, Assets.FONT_DEFAULT, 8, 8, Palette.BLACK, 
                Palette.GREEN, Palette.LIGHT_GREEN, 0.5f, 1f, Alignment.LEFT);
        }

        /// <summary>
        /// Truncating percentage with 0 for an empty total: 1 of 3 gives 33.
        /// </summary>
        private static int GetPercent(uint x, uint y)
        {
            if (y == 0) return 0;
            return (int)(x / (float)y * 100);
        }

        /// <summary>
        /// Formats whole seconds as h:mm'ss with unpadded hours, so 3725 seconds reads 1:02'05.
        /// </summary>
        private static string GetTimeStringBySeconds(uint p)
        {
            int h = MathBasics.GetHours(p);
            int m = MathBasics.GetMinutes(p) % 60;
            uint s = p % 60;
            string ss = "{0}:{1}'{2}";
            ss = string.Format(ss, h, m.ToString("00"), s.ToString("00"));
            return ss;
        }

        /// <summary>
        /// Records story-completion requirements. Only story runs count: the next tip is unlocked,
        /// then the clear for the exact difficulty, an extra-speed clear, a one-credit clear on
        /// NORMAL or above, and cumulative clears where each higher difficulty also grants the
        /// lower ones. Three-player runs stop there; one or two players add the shared 1P/2P clear,
        /// and a single player also gets the chain for the character in slot 0. The &gt;= tests
        /// rely on the DIFFICULTY enum's declared order.
        /// </summary>
        internal static void PerformWinGame()
        {
            if (GameSession.Inst.GameMode != GameSession.GAME_MODE.STORY)
                return;
            SaveData.Inst.UnlockNextTip();
            int cons = StagePlayer.Inst.GetPlayerCount();
            bool noCreditsUsed = GameSession.Inst.CreditsUsed == 0;
            // The direct-clear requirement for the exact difficulty exists only for EASY through
            // HARDEST.
            switch (SaveData.Inst.CurrentDifficulty)
            {
                case Constants.DIFFICULTY.EASY:
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.DIRECT_CLEAR_EASY);
                    break;
                case Constants.DIFFICULTY.NORMAL:
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.DIRECT_CLEAR_NORMAL);
                    break;
                case Constants.DIFFICULTY.HARD:
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.DIRECT_CLEAR_HARD);
                    break;
                case Constants.DIFFICULTY.HARDEST:
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.DIRECT_CLEAR_HARDEST);
                    break;
            }
            if (SaveData.Inst.CurrentSpeed != Constants.SPEED.SPEED_NORMAL)
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_EXTRA_SPEED);
            if (noCreditsUsed && SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.NORMAL)
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_1CC);
            SaveData.Inst.MeetNewRequeriment(Constants.REQ.PLAY_COUNT_1);

            if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.NORMAL)
            {
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_NORMAL);
                if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.HARD)
                {
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_HARD);
                    if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.HARDEST)
                    {
                        SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_HARDEST);
                        if (noCreditsUsed)
                            SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_1CC_HARDEST);
                        if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.INSANE)
                            SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_INSANE);
                    }
                }
            }
            // Everything below needs fewer than three players.
            if (cons == 3)
                return;

            if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.NORMAL)
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_NORMAL_1P_OR_2P);
            if (cons == 1)
            {
                if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.HARDEST)
                    SaveData.Inst.MeetNewRequeriment(Constants.REQ.ANY_CLEAR_HARDEST_1P);
                // Only gal, minotaur and master map to per-character requirements; any other
                // character in slot 0 returns without them.
                GameCharacter p1 = StagePlayer.Inst.GetPlayerByIndex(0);
                Constants.REQ reqClear, reqNormal, reqHard, reqHardest, reqInsane;
                if (p1.CurrentDescriptor.Name == "gal")
                {
                    reqClear = Constants.REQ.GAL_CLEAR;
                    reqNormal = Constants.REQ.GAL_CLEAR_NORMAL;
                    reqHard = Constants.REQ.GAL_CLEAR_HARD;
                    reqHardest = Constants.REQ.GAL_CLEAR_HARDEST;
                    reqInsane = Constants.REQ.GAL_CLEAR_INSANE;
                }
                else if (p1.CurrentDescriptor.Name == "minotaur")
                {
                    reqClear = Constants.REQ.MINOTAUR_CLEAR;
                    reqNormal = Constants.REQ.MINOTAUR_CLEAR_NORMAL;
                    reqHard = Constants.REQ.MINOTAUR_CLEAR_HARD;
                    reqHardest = Constants.REQ.MINOTAUR_CLEAR_HARDEST;
                    reqInsane = Constants.REQ.MINOTAUR_CLEAR_INSANE;
                }
                else if (p1.CurrentDescriptor.Name == "master")
                {
                    reqClear = Constants.REQ.MASTER_CLEAR;
                    reqNormal = Constants.REQ.MASTER_CLEAR_NORMAL;
                    reqHard = Constants.REQ.MASTER_CLEAR_HARD;
                    reqHardest = Constants.REQ.MASTER_CLEAR_HARDEST;
                    reqInsane = Constants.REQ.MASTER_CLEAR_INSANE;
                }
                else return;
                SaveData.Inst.MeetNewRequeriment(reqClear);
                if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.NORMAL)
                {
                    SaveData.Inst.MeetNewRequeriment(reqNormal);
                    if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.HARD)
                    {
                        SaveData.Inst.MeetNewRequeriment(reqHard);
                        if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.HARDEST)
                        {
                            SaveData.Inst.MeetNewRequeriment(reqHardest);
                            if (SaveData.Inst.CurrentDifficulty >= Constants.DIFFICULTY.INSANE)
                            {
                                SaveData.Inst.MeetNewRequeriment(reqInsane);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a condition that checks the save each time it runs, so it reflects purchases
        /// made after it was created.
        /// </summary>
        internal static Func<bool> ConditionIsSold(Constants.SHOP_ITEM item)
        {
            return new Func<bool>(delegate()
            {
                return SaveData.Inst.IsSold(item);
            });
        }

        /// <summary>
        /// Formats seconds after truncating to whole milliseconds: an hour or more as HH:MM:SS', a
        /// minute or more (or with alwaysShowMinutes) as MM:SS', otherwise plain seconds with '.
        /// 75.9 gives 01:15' and 9.5 gives 9'.
        /// </summary>
        internal static string GetTimeStringHMS(float aTime, bool alwaysShowMinutes = false)
        {
            aTime = GetTimeFixedByMS(aTime);
            if (aTime >= Constants.SECONDS_BY_HOUR)
            {
                return string.Format("{0}:{1}:{2}'", MathBasics.GetHours(aTime).ToString("00"),
                                                    (MathBasics.GetMinutes(aTime) % 60).ToString("00"),
                                                    ((int)(aTime % 60f)).ToString("00"));
            }
            else if(alwaysShowMinutes || aTime >= Constants.SECONDS_BY_MINUTE)
                return string.Format("{0}:{1}'", MathBasics.GetMinutes(aTime).ToString("00"),
                                                ((int)(aTime % 60f)).ToString("00"));
            else
                return string.Format("{0}'", ((int)aTime).ToString());
        }

        /// <summary>
        /// Formats as MM:SS'CC" with hundredths. Negative times and times over 5999.99 are shown as
        /// 5999.99, which keeps minutes within two digits. 83.456 gives 01:23'45".
        /// </summary>
        internal static string GetTimeStringMSH(float aTime)
        {
            float maxValue = 5999.99f;
            if (aTime < 0f)
                aTime = maxValue;
            else if(aTime > maxValue)
                aTime = maxValue;
            aTime = GetTimeFixedByMS(aTime);
            return string.Format("{0}:{1}'{2}\"", MathBasics.GetMinutes(aTime).ToString("00"),
                                                ((int)(aTime % 60f)).ToString("00"),
                                                ((int)((aTime % 1f) * 100)).ToString("00"));
        }

        /// <summary>
        /// Truncates toward zero to whole milliseconds through an int, so 1.23456 becomes 1.234.
        /// </summary>
        internal static float GetTimeFixedByMS(float aTime)
        {
            return 0.001f * GetMilliseconds(aTime);
        }

        internal static int GetMilliseconds(float aTime)
        {
            return (int)(aTime * 1000);
        }

        internal static float GetTimeByMS(int ms)
        {
            return 0.001f * ms;
        }

        /// <summary>
        /// Maps a belt to its HUD image; a belt not listed formats an empty colour into the image
        /// name.
        /// </summary>
        internal static Image GetBeltImage(Constants.BELT aCurrentBelt)
        {
            string imgName = null;
            switch (aCurrentBelt)
            {
                case Constants.BELT.WHITE:
                    imgName = "white";
                    break;
                case Constants.BELT.YELLOW:
                    imgName = "yellow";
                    break;
                case Constants.BELT.RED:
                    imgName = "red";
                    break;
                case Constants.BELT.PURPLE:
                    imgName = "purple";
                    break;
                case Constants.BELT.BLACK:
                    imgName = "black";
                    break;
            }
            return Assets.IMGLIB_HUD_PROPS.GetImage(string.Format("belt_part_belt_{0}", imgName));
        }

        /// <summary>
        /// Sums the three characters' belt values: 0 is beginner, 1 to 3 amateur, 12 expert,
        /// otherwise semi-professional while any character is below 3 and professional once all are
        /// at 3 or more. Belts 3, 3, 2 (sum 8) are semi-professional; 4, 4, 3 (sum 11)
        /// professional.
        /// </summary>
        internal static string GetTrainingRankName()
        {
            int aGalScore = (int)SaveData.Inst.GetBelt("GAL");
            int aMenotaurScore = (int)SaveData.Inst.GetBelt("MINOTAUR");
            int aMaskedMasterScore = (int)SaveData.Inst.GetBelt("MASTER");
            int points = aGalScore + aMenotaurScore + aMaskedMasterScore;
            if (points == 0) return "RANK_BEGINNER";
            else if (points < 4) return "RANK_AMATEUR";
            else if (points == 12) return "RANK_EXPERT";
            else if (aGalScore < 3 || aMenotaurScore < 3 || aMaskedMasterScore < 3)
                return "RANK_SEMI_PROFESSIONAL";
            return "RANK_PROFESSIONAL";
        }

        /// <summary>
        /// Grade 2 unlocks once the character's training time at index 0 is recorded as zero or
        /// more, grade 3 likewise at index 1; ENABLED_ALL_CONTENT unlocks both.
        /// </summary>
        internal static bool IsTraining2Available(Constants.CHARACTER_TYPE mCharacterType)
        {
            if (Program.ENABLED_ALL_CONTENT)
                return true;
            return SaveData.Inst.GetTrainingTime(((Constants.CHARACTER_TYPE)mCharacterType).ToString(), 0) >= 0f;
        }

        internal static bool IsTraining3Available(Constants.CHARACTER_TYPE mCharacterType)
        {
            if (Program.ENABLED_ALL_CONTENT)
                return true;
            return SaveData.Inst.GetTrainingTime(((Constants.CHARACTER_TYPE)mCharacterType).ToString(), 1) >= 0f;
        }

        /// <summary>
        /// False at the last grade; otherwise the first player's recorded time at the current grade
        /// index must be zero or more.
        /// </summary>
        internal static bool IsNextTrainingAvailable()
        {
            if (GetTrainingGrade() >= Constants.LAST_TRAINING)
                return false;
            if (Program.ENABLED_ALL_CONTENT)
                return true;
            return SaveData.Inst.GetTrainingTime(GameSession.Inst.PlayerTypes[0], GetTrainingGrade()) >= 0f;
        }

        /// <summary>
        /// Installs the desaturate shader on the stage player and sets its levels; the defaults
        /// leave all colour channels at 1 with no desaturation.
        /// </summary>
        internal static void SetColorization(float desaturatedLevel = 0, float rLevel = 1, float gLevel = 1, float bLevel = 1)
        {
            StagePlayer.Inst.Shader = Assets.SHADER_DESATURATE_SHADOWS;
            Assets.SHADER_DESATURATE_SHADOWS.SetParameter("desaturate_level", desaturatedLevel);
            Assets.SHADER_DESATURATE_SHADOWS.SetParameter("r_level", rLevel);
            Assets.SHADER_DESATURATE_SHADOWS.SetParameter("g_level", gLevel);
            Assets.SHADER_DESATURATE_SHADOWS.SetParameter("b_level", bLevel);
        }

        /// <summary>
        /// Debug and cheat keys read as never pressed unless the matching Program switch is on.
        /// </summary>
        internal static bool IsDebugKeyPressed(Key key)
        {
            if (!Program.ENABLE_EDITORS)
                return false;
            return Keyboard.IsPressed(key);
        }

        internal static bool IsCheatKeyPressed(Key key)
        {
            if (!Program.ENABLE_CHEAT_KEYS)
                return false;
            return Keyboard.IsPressed(key);
        }

        internal static bool IsDebugKeyDown(Key key)
        {
            if (!Program.ENABLE_EDITORS)
                return false;
            return Keyboard.IsDown(key);
        }

        /// <summary>
        /// Story mode shows the end-of-game result screen in game-over mode; other modes get the
        /// plain game-over menu.
        /// </summary>
        internal static UIComponent GetCurrentGameOverMenu()
        {
            if (GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY)
                return new EndGameResult(EndGameResult.Mode.GAME_OVER);
            else
                return new GameOverMenu();
        }

        /// <summary>
        /// Reads alternating key and value entries from a comma list into dict: "a,1,b,x,c" adds a
        /// = 1 and b = -1 (unparsable, so the default) and drops the unpaired trailing c. A null
        /// csv adds nothing, and a key already present makes Dictionary.Add throw.
        /// </summary>
        internal static void FillDictionary(Dictionary<string, int> dict, string aCsv, int defaultValue = -1)
        {
            if (aCsv == null)
                return;
            string[] s = aCsv.Split(',');
            string temp = null;
            for (int i = 0; i < s.Length; i++)
            {
                if(temp == null)
                {
                    temp = s[i];
                    continue;
                }

                int value;
                if (!int.TryParse(s[i], out value))
                    value = defaultValue;
                dict.Add(temp, value);
                temp = null;
            }
        }

        /// <summary>
        /// Extension helpers on int and float that forward to MathBasics.
        /// </summary>
        public static bool IsBetween(this int n, int limitA, int limitB, bool includeLimits)
        {
            return MathBasics.IsBetween(n, limitA, limitB, includeLimits);
        }

        public static float GetDisplaced(this float n, float destination, float step)
        {
            return MathBasics.MoveValue(n, destination, step);
        }

        /// <summary>
        /// Pads the score to eight digits and replaces the leading zeros with the character U+0001,
        /// so 1234 becomes four U+0001 characters followed by "1234" and 0 becomes eight of them.
        /// Scores with more than eight digits are shown in full.
        /// </summary>
        internal static string GetScoreScring(int aScore)
        {
            return ReplaceLeadZeros(aScore.ToString("00000000"), '\u0001');
        }

        /// <summary>
        /// Maps value's position between valueStart and valueEnd through func, blends from from to
        /// to by the result and rounds to int.
        /// </summary>
        internal static int GetInterpolatedValue(float value, float valueStart, float valueEnd, Interpolation.Function func, int from, int to)
        {
            return MathBasics.Round(MathBasics.Median(from, to, func(MathBasics.GetValuePortion(value, valueStart, valueEnd))));
        }

        /// <summary>
        /// Editor-only timeline at the top: a 354-pixel bar, a cursor at value's portion between
        /// start and end, and a white tick for each mark.
        /// </summary>
        internal static void DrawTestTimeBar(Painter g, float value, float start, float end, params float[] marks)
        {
            if (!Program.ENABLE_EDITORS)
                return;
            value = MathBasics.GetValuePortion(value, start, end);
            Rectangle r = new Rectangle();
            r.X = -1;
            r.Y = 1;
            r.Width = 3;
            r.Height = 8;
            g.DrawRectangle(new Rectangle(0, 2, 354, 4), Palette.BLUE, 0.75f);
            r.X += MathBasics.Round(354f * value);
            g.DrawRectangleOutline(r, Palette.BLACK, 1f);
            foreach (float aMark in marks)
            {
                float ff = aMark;
                g.DrawVLine(MathBasics.Round(MathBasics.Median(0f, 354f, MathBasics.GetValuePortion(ff, start, end))), 2, 4, Palette.WHITE, 0.75f);
            }
            r.X -= 1;
            r.Y -= 1;
            g.DrawRectangleOutline(r, Palette.WHITE, 1f);
        }

        /// <summary>
        /// Fractional part of value * scale as an angle in radians: value 1.3 with scale 2 gives
        /// 0.6 of a full turn. Negative products give a negative angle, since C#'s % keeps the
        /// sign.
        /// </summary>
        internal static float GetLoopRad(float value, float scale)
        {
            return ((value * scale) % 1f) * MathBasics.TWO_PI;
        }

        /// <summary>
        /// Chooses the special-meter image. Up to 1, the value times 8 picks sp_meter_0 to
        /// sp_meter_7 (0.5 gives sp_meter_4, 1 gives sp_meter_7). Above 1 the excess loops with a
        /// period of 1 + 2/3 and is spread over 0..12, picking sp_meter_full_0 to sp_meter_full_9,
        /// with 9 to 12 all on the last image: 1.5 maps to 0.5 / (5/3) * 12 = 3.6, so
        /// sp_meter_full_3.
        /// </summary>
        internal static Image GetSpMeterImage(float meterValue)
        {
            Image srcImg = null;

            if (meterValue > 1)
            {
                meterValue--;
                meterValue %= 1f + 2f/3f;
                meterValue = Interpolation.Linear(MathBasics.GetValuePortion(meterValue, 0f, 1f + 2f / 3f)) * 12;
                srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_0");
                if (meterValue < 1)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_0");
                }
                else if (meterValue < 2)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_1");
                }
                else if (meterValue < 3)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_2");
                }
                else if (meterValue < 4)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_3");
                }
                else if (meterValue < 5)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_4");
                }
                else if (meterValue < 6)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_5");
                }
                else if (meterValue < 7)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_6");
                }
                else if (meterValue < 8)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_7");
                }
                else if (meterValue < 9)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_8");
                }
                else
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_full_9");
                }
            }
            else
            {
                meterValue *= 8;
                if (meterValue < 1)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_0");
                }
                else if (meterValue < 2)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_1");
                }
                else if (meterValue < 3)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_2");
                }
                else if (meterValue < 4)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_3");
                }
                else if (meterValue < 5)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_4");
                }
                else if (meterValue < 6)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_5");
                }
                else if (meterValue < 7)
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_6");
                }
                else
                {
                    srcImg = Assets.IMGLIB_HUD_PROPS.GetImage("sp_meter_7");
                }
            }
            return srcImg;
        }

        /// <summary>
        /// Position at a fraction of a polyline given as relative (x, y) steps from the offset.
        /// Each step is weighted by its squared length and progress selects the step and the point
        /// within it. Steps (10, 0) and (0, 10) weigh 100 each, so progress 0.75 reaches 150 and
        /// lands halfway along the second step, at offset + (10, 5). An odd count of values returns
        /// the offset; a non-null painter also draws the path in magenta.
        /// </summary>
        internal static Coord2D GetPathPos(Painter g,float offsetX, float offsetY, float progress, params float[] v)
        {
            Coord2D res = new Coord2D(MathBasics.Round(offsetX), MathBasics.Round(offsetY));
            if (!MathBasics.IsPair(v.Length))
                return res;
            float currentX = offsetX;
            float currentY = offsetY;
            float lenFinal = 0f;
            int i;
            for (i = 0; i < v.Length; i+=2)
            {
                Vector2D s = new Vector2D(v[i], v[i + 1]);
                float h = s.LengthSquared();
                if (g != null)
                    g.DrawLine(currentX, currentY, currentX + s.X, currentY + s.Y, Palette.MAGENTA);
                currentX += s.X;
                currentY += s.Y;
                lenFinal += h;
            }
            currentX = offsetX;
            currentY = offsetY;
            float value = 0f;
            progress *= lenFinal;
            for (int j = 0; j < v.Length; j += 2)
            {
                Vector2D s = new Vector2D(v[j], v[j + 1]);
                float h = s.LengthSquared();
                value += h;
                if (value > progress)
                {
                    float svalue = MathBasics.GetProportionAt(progress, value - h, value);
                    currentX += s.X * svalue;
                    currentY += s.Y * svalue;
                    res.X = MathBasics.Round(currentX);
                    res.Y = MathBasics.Round(currentY);
                    return res;
                }
                else
                {
                    currentX += s.X;
                    currentY += s.Y;
                }
            }
            return res;
        }

        /// <summary>
        /// Easing built from twice the ease-out minus an ease-in-out that starts at 5% of the
        /// input, giving a fast rise and a softer settle; the Ex2 variant weights them 3 and -2 for
        /// a stronger swing.
        /// </summary>
        public static float InterpolationAccelBrake(float x)
        {
            return Interpolation.EaseOutQuad(x)*2f + Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(x, 0.05f, 1f))*-1f;
        }

        public static float InterpolationAccelBrakeEx2(float x)
        {
            return Interpolation.EaseOutQuad(x) * 3f + Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(x, 0.05f, 1f)) * -2f;
        }

        /// <summary>
        /// Colour per rank: the first argument steps by a fixed amount per rank and the second
        /// blends from 1 at rank 0 to 0.5 at rank 6.
        /// </summary>
        internal static Color GetRankColor(int r)
        {
            return Palette.CreateColor(5.34070730209f + (0.31415927410f) * r, MathBasics.Median(1, 0.5f, MathBasics.GetValuePortion(r, 0, 6)), 1);
        }

        /// <summary>
        /// Looks up the character's descriptor by lowercase type name and reads its default
        /// "_name"; values starting with "CH_NAME" are text keys and get translated, anything else
        /// is shown as it is.
        /// </summary>
        internal static string GetCharacterName(Constants.CHARACTER_TYPE ch)
        {
            GameCharacter.Descriptor aDesc = CharacterDescriptors.Inst.GetDesc(ch.ToString().ToLowerInvariant());
            string defValue = aDesc.GetDefaultProperty("_name");
            if (defValue.StartsWith("CH_NAME"))
                defValue = Assets.TEXT_MANAGER.GetText(defValue);
            return defValue;
        }

        /// <summary>
        /// True when either mode that lets players use enemy characters has been bought.
        /// </summary>
        internal static bool IsAvailableAnyEnemyPlayableMode()
        {
            return SaveData.Inst.IsSold(Constants.SHOP_ITEM.VS_MODE) ||
                SaveData.Inst.IsSold(Constants.SHOP_ITEM.SCORE_ATTACK);
        }

        /// <summary>
        /// Diamond-shaped glow centred on (x, y): each quad runs from transparent outer tips to the
        /// full colour at the centre, reaching halfWidth sideways and halfHeight up and down. With
        /// the one-pixel options the quarters are drawn separately and shifted by a pixel around
        /// the centre; otherwise two quads cover the left and right halves.
        /// </summary>
        internal static void DrawFlashLight(Painter g, int x, int y, float halfWidth, float halfHeight, Color c, float a, bool onePxCenterX=true, bool onePxCenterY=true)
        {
            Color cc = c;
            cc.A = 0;
            if (onePxCenterX || onePxCenterY)
            {
                g.DrawVertexQuad(x - halfWidth, y, x, y - halfHeight, x, y, x, y, cc, cc, c, c, a);
                if (onePxCenterX)
                    x--;
                g.DrawVertexQuad(x + halfWidth, y, x, y - halfHeight, x, y, x, y, cc, cc, c, c, a);
                if (onePxCenterX)
                    x++;
                if (onePxCenterY)
                    y--;
                g.DrawVertexQuad(x - halfWidth, y, x, y + halfHeight, x, y, x, y, cc, cc, c, c, a);
                if (onePxCenterX)
                    x--;
                g.DrawVertexQuad(x + halfWidth, y, x, y + halfHeight, x, y, x, y, cc, cc, c, c, a);
            }
            else
            {
                g.DrawVertexQuad(x - halfWidth, y, x, y - halfHeight, x, y, x, y + halfHeight, cc, cc, c, cc, a);
                g.DrawVertexQuad(x + halfWidth, y, x, y - halfHeight, x, y, x, y + halfHeight, cc, cc, c, cc, a);
            }
        }
        /// <summary>
        /// Optionally lights text with an additive glow behind it. The glow is centred on the text,
        /// so posX moves by half the text width for left or right alignment; it is 16 pixels wider
        /// than the text and its brightness pulses eight times per unit of time.
        /// </summary>
        internal static void DrawTextLineHighLighted(Painter g, float time, string txt, ImageFont fnt, int x, int y, Color color, float a, int align, bool highlighted=true)
        {
            if (highlighted)
            {
                Color cc = Palette.CreateColor(time,
                    0.4f,
                    0.65f + MathBasics.Sin(GetLoopRad(time, 8)) * 0.35f);
                int length = fnt.MeasureStringWidth(txt);
                int posX = x;
                if (align == Alignment.LEFT)
                    posX += length / 2;
                else if (align == Alignment.RIGHT)
                    posX -= length / 2;

                g.AddBlendModeChange(BLEND_MODE.ADD);
                Commands.DrawFlashLight(g, posX, y + fnt.Height / 2, length + 16, fnt.Height, cc, a);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);
            }
            Commands.DrawTextLine(g, txt, fnt, x, y, color, a, align);
        }

        /// <summary>
        /// Speech balloon: a body with cut corners, a one-pixel border and a pointer from the
        /// bottom edge to (pointDestX, pointDestY). pointStartX places the pointer from 8 pixels
        /// inside the left edge (0) to 8 inside the right (1); the bottom border leaves a gap 6
        /// pixels each side of it, filled by a background quad and two lines to the tip. With the
        /// bordered box spanning 0..100 and pointStartX 0.5, the pointer base runs from 44 to 56.
        /// </summary>
        internal static void DrawCustomTextBalloon(Painter g, Rectangle rect, Color bgColor, float bgAlpha, Color lineColor, float lineAlpha, float pointStartX, int pointDestX, int pointDestY)
        {
            Rectangle r = rect;
            r.Y += 1;
            r.Height -= 2;
            Color c = bgColor;
            float a = bgAlpha;
            rect.Height += 1;
            r.Height += 1;
            g.DrawRectangle(r, bgColor, a);
            g.DrawHLine(rect.X + 1, rect.Width - 2, rect.Y, c, a);
            g.DrawHLine(rect.X + 1, rect.Width - 2, rect.Bottom - 1, c, a);
            rect.Height -= 1;
            r = Rectangle.Constrain(rect, 1);
            c = lineColor;
            a = lineAlpha;
            int pointSize = 8;
            int pointCenterX = MathBasics.Round(MathBasics.Median(r.Left + pointSize, r.Right - pointSize, pointStartX));
            pointSize -= 2;
            g.DrawHLine(r.Left + 1, r.Width - 2, r.Top, c, a);
            g.DrawVLine(r.Left, r.Top + 1, r.Height - 2, c, a);
            g.DrawVLine(r.Right - 1, r.Top + 1, r.Height - 2, c, a);
            int l = pointCenterX - pointSize;
            int k = pointCenterX + pointSize;
            g.DrawHLine(r.Left + 1, l - r.Left, r.Bottom - 1, c, a);
            g.DrawHLine(k + 1, r.Right - 2 - k, r.Bottom - 1, c, a);
            int cy = r.Bottom - 1;
            cy += 3;
            g.DrawVertexQuad(l - 2, cy, k + 3, cy, pointDestX + 3, pointDestY + 2, pointDestX - 2, pointDestY + 2, bgColor, bgColor, bgColor, bgColor, bgAlpha);
            cy -= 2;
            g.DrawLine(l, cy, pointDestX, pointDestY, c, a);
            g.DrawLine(k, cy, pointDestX, pointDestY, c, a);
        }

        /// <summary>
        /// Spark that rises and fades on a loop: hidden before aStartTime, then replayed every
        /// aLoopTime and shown for aDuration. It rises 60 * aVel pixels with ease-in, fades in over
        /// the first 10% and out from 50% with a 7.5-per-unit flicker, and steps through
        /// light_spark0 to light_spark4. With start 1, loop 3 and duration 1, time 7 begins a cycle
        /// and time 8.5 is hidden.
        /// </summary>
        internal static void DrawBrightParticle(Painter g, float aTime, int aX, int aY, float aStartTime = 0, float aLoopTime = 3, float aVel = 1f, float aDuration = 1f, float aColorVel = 1f, float aScale = 1f)
        {
            if (aTime < aStartTime)
                return;
            float mTime = aTime - aStartTime;
            mTime %= aLoopTime;
            if (mTime > aDuration)
                return;
            float mVal = MathBasics.GetValuePortion(mTime, 0, aDuration);
            float mX = aX;
            float mY = aY;
            mY += -60f * Interpolation.EaseInQuad(mVal) * aVel;
            Color mColor = Palette.CreateColor(MathBasics.TWO_PI * mTime * aColorVel, 0.25f, 1);
            float mAlpha = Interpolation.EaseInQuad(MathBasics.GetValuePortion(mVal, 0f, 0.1f)) *
                                        Interpolation.EaseInQuad(MathBasics.GetValuePortion(mVal, 1f, 0.5f)) *
                                        (0.75f + MathBasics.Sin(aTime * MathBasics.TWO_PI * 7.5f) * 0.25f);

            ImageLibrary lib = ImageLibraryCollections.Inst.Get("effects");
            string aName = ("light_spark");
            int frame = MathBasics.Round(MathBasics.Median(0, 4, Interpolation.EaseInQuad(mVal)));

            Image mImage = lib.GetImage(aName + frame);

            g.AddShaderModeChange(Assets.SHADER_COLORIZED);
            g.AddBlendModeChange(BLEND_MODE.ADD);
            g.DrawImage(mImage, MathBasics.Round(mX), MathBasics.Round(mY), 1f, 1f, 0f, mColor, mAlpha);
            g.AddShaderModeChange(null);
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }

        /// <summary>
        /// Writes a bug line with the current frame to the console; outside replay playback it also
        /// goes to the gameplay log, the replay is flagged REPLAY_BUG and Program.FoundBugs is set.
        /// </summary>
        internal static void BugReport(string p)
        {
            p = "BUG: " + p + "(AT FRAME " + BaseGameState.frameCount + ")";
            Console.WriteLine(p);
            if (App.Inst.IsPlayingReplay)
                return;
            App.Inst.GameplayLog(p);
            App.Inst.SetReplayFlag("REPLAY_BUG");
            Program.FoundBugs = true;
        }

        /// <summary>
        /// A fade speed of zero or less stops at once; otherwise the speed is stored on the player
        /// before a fading stop. The bool overloads use 0.5 as the fade speed.
        /// </summary>
        internal static void MusicStop(float fadeVel)
        {
            if (fadeVel <= 0)
                MusicPlayer.Inst.Stop(false);
            else
            {
                MusicPlayer.Inst.FadeVel = fadeVel;
                MusicPlayer.Inst.Stop(true);
            }
        }
        internal static void MusicStop(bool fadeOut)
        {
            MusicStop(fadeOut ? 0.5f : -1f);
        }

        /// <summary>
        /// Same rule for starting a song: zero or negative plays at once, a positive speed fades
        /// in.
        /// </summary>
        internal static void MusicPlay(string song, float fadeVel = -1f)
        {
            if (fadeVel <= 0)
                MusicPlayer.Inst.Play(song, false);
            else
            {
                MusicPlayer.Inst.FadeVel = fadeVel;
                MusicPlayer.Inst.Play(song, true);
            }
        }
        internal static void MusicPlay(string song, bool fadeIn)
        {
            MusicPlay(song, fadeIn ? 0.5f : -1f);
        }

        /// <summary>
        /// Ending stage with fades both ways; the music is stopped with a fade after the state is
        /// queued.
        /// </summary>
        internal static void GoToEnding()
        {
            GoToStage("ending", TransitionFade, TransitionFade);
            MusicStop(true);
        }

        /// <summary>
        /// Previous entry before key: ["a", "b", "c"] with "b" gives "a". When key is first or
        /// missing, loop gives the last entry and no loop the first. A null or empty array returns
        /// key.
        /// </summary>
        internal static string GetPreviousFromArray(string key, bool loop, string[] array)
        {
            if (array == null || array.Length == 0)
                return key;
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i] == key)
                    return array[i - 1];
            }
            return array[loop ? array.Length - 1 : 0];
        }

        /// <summary>
        /// Next entry after key: "a" gives "b"; when key is last or missing, loop gives the first
        /// entry and no loop the last. A null or empty array returns key.
        /// </summary>
        internal static string GetNextFromArray(string key, bool loop, string[] array)
        {
            if (array == null || array.Length == 0)
                return key;
            for (int i = 0; i < array.Length-1; i++)
            {
                if (array[i] == key)
                    return array[i + 1];
            }
            return array[loop ? 0 : (array.Length - 1)];
        }

        /// <summary>
        /// Story event flags forced for testing endings, filled by SetForcedEndingFlags.
        /// </summary>
        internal static Dictionary<Constants.STORY_EVENT,bool> TEST_ENDING_FLAGS = new Dictionary<Constants.STORY_EVENT, bool>();
        /// <summary>
        /// Applies a named test preset. Each preset writes only its own group of events (first girl
        /// and refuge, slaughterhouse girls, or spy), so presets from different groups combine over
        /// several calls. "CLEAR" empties the dictionary and unknown names do nothing.
        /// </summary>
        internal static void SetForcedEndingFlags(string obj)
        {
            switch(obj)
            {
                case "CLEAR":
                    TEST_ENDING_FLAGS.Clear();
                    break;
                case "HOSTAGE_DEATH":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_DEAD] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_SAVED] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED] = false;
                    break;
                case "HOSTAGE_SAVED":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_SAVED] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED] = false;
                    break;
                case "DRAMATIC_GIRL_DEATH":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_SAVED] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED] = false;
                    break;
                case "REFUGE_SAVED":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_SAVED] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED] = true;
                    break;
                case "REFUGE_TORCHED":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_SAVED] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_DEAD] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.REFUGE_PEOPLE_SAVED] = false;
                    break;
                case "GIRLS_IN_CELL":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SLAUGHTERHOUSE_GIRLS_SAVED] = false;
                    break;
                case "GIRLS_SAVED":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SLAUGHTERHOUSE_GIRLS_SAVED] = true;
                    break;
                case "THROUGH_CAVE":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_SAVED] = false;
                    break;
                case "SPY_SAVED":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_DEAD] = false;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_SAVED] = true;
                    break;
                case "SPY_DEATH":
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_DEAD] = true;
                    TEST_ENDING_FLAGS[Constants.STORY_EVENT.SPY_SAVED] = false;
                    break;
            }
        }

        /// <summary>
        /// One-shot callback run when how-to-play ends.
        /// </summary>
        private static Action EndHowToPlayAction = null;

        /// <summary>
        /// Runs the stored callback once, then clears it so a later call does nothing.
        /// </summary>
        internal static void EndHowToPlay()
        {
            if (EndHowToPlayAction == null)
                return;
            EndHowToPlayAction();
            EndHowToPlayAction = null;
        }

        /// <summary>
        /// Returns a deferred action: nothing happens until it is invoked, and then it stores
        /// endAction and starts the tutorial stage.
        /// </summary>
        internal static Action GoToHowToPlay(Action endAction)
        {
            return new Action(delegate()
            {
                EndHowToPlayAction = endAction;
                StartHowToPlay();
            });
        }

        /// <summary>
        /// Tutorial setup: a single human gal player with the other slots inactive, then the
        /// tutorial stage with fades both ways.
        /// </summary>
        private static void StartHowToPlay()
        {
            Globals.SetGlobalString("player1", "gal");
            Globals.SetGlobalBool("active_player1", true);
            Globals.SetGlobalBool("active_player2", false);
            Globals.SetGlobalBool("active_player3", false);
            Globals.SetGlobalBool("player1_cpu", false);
            GoToStage("how_to_play", TransitionFade, TransitionFade);
        }

        /// <summary>
        /// Shows the score value p as a floating message at the character's horizontal position,
        /// half its height above its y, at z + 2.
        /// </summary>
        internal static void AddFloatingScoreAt(int p, GameCharacter item)
        {
            Effects.CreateMessageEffect(p.ToString(), 
                item.RoundedX,
                item.RoundedY - item.Tallness / 2,
                item.RoundedZ + 2,
                true, false);
        }
    }
}
