/*
 * Runs a continue countdown: a large number built from dots counts down from 9 to 0. Pressing
 * start before it ends plays the continue effects and calls Commands.Retry after a delay.
 * Otherwise a game-over title appears, and accept or cancel then returns to the main state. Update
 * advances the clocks and the count, Process reads input and issues commands, and Draw layers
 * seven passes that all read the shared clocks mTime, mCountTime, mGameOverTime and
 * mContinuedTime. The dot layouts and images are static and are built once, by the first instance.
 */
using System.Collections.Generic;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI
{
    class ContinueScreen : UIComponent
    {
        /// <summary>
        /// Each glyph in N is N_WIDTH columns by N_HEIGHT rows, and InitializePixels uses N_HEIGHT
        /// to detect where a glyph ends.
        /// </summary>
        private const int N_WIDTH = 5, N_HEIGHT = 5;
        /// <summary>
        /// Holds ten glyphs of N_HEIGHT rows each, where every row is preceded by "\r\n" and glyphs
        /// are separated by an extra "\r\n". An 'O' marks a dot and a space marks an empty cell,
        /// and glyph k becomes Pixels[k], which DrawNumber looks up by mCount.
        /// </summary>
        private const string N =
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\nO   O" +
            "\r\nO   O" +
            "\r\n OOO " +

            "\r\n" +
            "\r\n  O  " +
            "\r\n OO  " +
            "\r\n  O  " +
            "\r\n  O  " +
            "\r\n OOO " +

            "\r\n" +
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\n   O " +
            "\r\n OO  " +
            "\r\nOOOOO" +

            "\r\n" +
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\n  OO " +
            "\r\nO   O" +
            "\r\n OOO " +

            "\r\n" +
            "\r\n  OO " +
            "\r\n O O " +
            "\r\nO  O " +
            "\r\nOOOOO" +
            "\r\n   O " +

            "\r\n" +
            "\r\nOOOO " +
            "\r\nO    " +
            "\r\nOOOO " +
            "\r\n    O" +
            "\r\nOOOO " +

            "\r\n" +
            "\r\n OOO " +
            "\r\nO    " +
            "\r\nOOOO " +
            "\r\nO   O" +
            "\r\n OOO " +

            "\r\n" +
            "\r\nOOOOO" +
            "\r\n    O" +
            "\r\n OOO " +
            "\r\n  O  " +
            "\r\n  O  " +

            "\r\n" +
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\n OOO " +

            "\r\n" +
            "\r\n OOO " +
            "\r\nO   O" +
            "\r\n OOOO" +
            "\r\n    O" +
            "\r\n OOO " +
            "\r\n";

        /// <summary>
        /// All values are in seconds and are compared against clocks that grow by delta in Update.
        /// Each count step lasts COUNT_TIME_LEAVE_END, so the first step, from the hidden 10 to 9,
        /// lands at about 0.5 + 1.25 = 1.75 s.
        /// </summary>
        private const float INITIAL_WAIT                    = 0.5f,
                            BLINK_DURATION                  = 0.25f,
                            FAST_ENTER_DURATION             = 0.5f,
                            GAME_OVER_APPEARING_START       = 0f,
                            GAME_OVER_APPEARING_END         = 3f,
                            COUNT_TIME_APPEAR_DURATION      = 0.25f,
                            COUNT_TIME_LEAVE_START          = 0.75f,
                            COUNT_TIME_LEAVE_END            = 1.25f;

        /// <summary>
        /// mTxtChallenge2 stays null unless the chosen challenge text contains '|'. The
        /// initializers are text keys: the constructor translates the first two in place and
        /// replaces mTxtSurprise.
        /// </summary>
        private string 
                mTxtChallenge1,
                mTxtChallenge2,
                mTxtGameOver = "GAME_OVER",
                mTxtContinue = "CONTINUE?",
                mTxtSurprise = "CONTINUE_PHRASE_1";

        /// <summary>
        /// mTime runs from creation, and mCountTime restarts at each count step. mGameOverTime and
        /// mContinuedTime advance only once their state is set, so they stay 0 until then, and the
        /// draw passes rely on that to stay hidden.
        /// </summary>
        private float mTime, mCountTime, mGameOverTime, mContinuedTime;
        /// <summary>
        /// Starts one above the highest glyph index, 9, so no number is drawn until the first step.
        /// </summary>
        private int mCount = 10;

        /// <summary>
        /// These are static and shared by every instance, and InitializePixels returns early once
        /// Pixels is set.
        /// </summary>
        private static Vector2D[][] Pixels;
        private static Image ImgPixel, ImgLeader, ImgLeaderFace;

        /// <summary>
        /// At most one of these becomes true, because game over requires !mContinued and start is
        /// only accepted while neither is set.
        /// </summary>
        private bool mContinued, mGameOver;
        /// <summary>
        /// Set by a cancel press in Process and cleared at the end of every Update, so one press
        /// advances the count by at most one step.
        /// </summary>
        private bool mRequestSkip = true;

        public ContinueScreen()
        {
            Skin = UISkin.Default;

            InitializePixels();
            IsSelectable = true;

            // Translate rewrites the key strings in place through ref.
            Assets.TEXT_MANAGER.Translate(ref mTxtGameOver);
            Assets.TEXT_MANAGER.Translate(ref mTxtContinue);

            // Picks a random challenge key, and a '|' in its text splits it in two. Only parts 0
            // and 1 are kept, and DrawPhrase switches to the second once mCount drops below 7.
            int phrase = Rnd.Inst.GetIntBetween(1, 9);
            mTxtChallenge1 = Assets.TEXT_MANAGER.GetText("CHALLENGE_PHRASE_" + phrase);
            mTxtChallenge2 = null;
            if (mTxtChallenge1.Contains("|"))
            {
                var divided = mTxtChallenge1.Split('|');
                mTxtChallenge1 = divided[0];
                mTxtChallenge2 = divided[1];
            }

            // Replaces the challenge text in DrawPhrase once the player continues.
            phrase = Rnd.Inst.GetIntBetween(1, 7);
            mTxtSurprise = Assets.TEXT_MANAGER.GetText("CONTINUE_PHRASE_" + phrase);

            AudioLoader.Inst.PerformAction("misc_ev_continue_screen");
        }

        private void InitializePixels()
        {
            // Ensures the shared dot table is parsed only once.
            if (Pixels != null)
                return;
            ImgPixel = Assets.IMGLIB_HUD_PROPS.GetImage("ball");
            ImgLeader = Assets.IMGLIB_HUD_PROPS.GetImage("gameover_body");
            ImgLeaderFace = Assets.IMGLIB_HUD_PROPS.GetImage("gameover_surprised");


            var listN = new List<Vector2D[]>();
            var listDigit = new List<Vector2D>();
            // x is the column within the current row and y the row within the glyph. Rows run y =
            // 1..5, because each row starts with a '\n' that increments y.
            int x = 0, y = 0, i = 0;
            const float SIZE_X = 0.2f, SIZE_Y = 0.2f;
            // Column 2 and row 3 map to 0, so each glyph is centred on the origin with offsets
            // from -0.4 to 0.4 in steps of 0.2; for example, a dot at x=0, y=1 becomes (-0.4,
            // -0.4).
            const float PIXEL_OFFSET_X = 2f, PIXEL_OFFSET_Y = 3f;

            // Starts at index 1 to skip the leading '\r'. '\r' has no case, so it is ignored and
            // never advances x.
            for (i = 1; i < N.Length; i++)
            {
                var c = N[i];
                switch (c)
                {
                    case ' ':
                        x++; break;
                    case 'O':
                        float posX = (x - PIXEL_OFFSET_X) * SIZE_X;
                        float posY = (y - PIXEL_OFFSET_Y) * SIZE_Y;
                        // Depending on MathBasics.IsPair of the number of finished glyphs, each
                        // dot is inserted at the front or appended at the back, which changes only
                        // the order in which DrawNumber draws them.
                        if (MathBasics.IsPair(listN.Count))
                            listDigit.Insert(0, new Vector2D(posX, posY));
                        else
                            listDigit.Add(new Vector2D(posX, posY));
                        x++;
                        break;
                    case '\n':
                        x = 0;
                        y++;
                        // The '\n' after a glyph's fifth row makes y 6 and closes the glyph. The
                        // i++ then steps past the '\r' of the next "\r\n", so the following '\n'
                        // starts the next glyph at y 1.
                        if (y > N_HEIGHT)
                        {
                            listN.Add(listDigit.ToArray());
                            listDigit.Clear();
                            y = 0;
                            i++;
                        }
                        break;
                }
            }
            // The final "\r\n" in N closes the last glyph, so the table holds all ten glyphs.
            Pixels = listN.ToArray();
            listN.Clear();
            listDigit.Clear();
        }

        override public void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);

            // Input is ignored during the screen's first second.
            if (mTime < 1f) return;

            // A cancel press asks Update to cut the current count step short.
            if (GameSession.Inst.IsPressedAnyCancelation())
                mRequestSkip = true;

            if (mGameOver)
            {
                // Leaving is allowed only after the title's GAME_OVER_APPEARING_END entrance has
                // passed.
                if (mGameOverTime > GAME_OVER_APPEARING_END)
                {
                    if (input.IsPressed(InputProvider.BTN.ACCEPT) || input.IsPressed(InputProvider.BTN.CANCEL))
                    {
                        Commands.BackToMainState();
                    }
                }
            }
            else if (mContinued)
            {
                // Waits 1.5 s so the flash and the leader's shake can play before Retry.
                if (mContinuedTime > 1.5f)
                {
                    Commands.Retry();
                }
            }
            else
            {
                // Start is only read while the countdown runs, since this branch requires that
                // neither state is set.
                if (GameSession.Inst.IsPressedAnyStart())
                {
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH, 0.5f);
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH_2, 0.5f);

                    Commands.PlaySound(Assets.SND_FINAL_KICK, 0.35f, 0.5f);
                    Commands.PlaySound(Assets.SND_FINAL_KICK_2, 0.35f, 1f);//volume, pitch

                    AudioLoader.Inst.PerformAction("misc_ev_continue_screen_continue");

                    mContinued = true;
                    SaveData.Inst.UsedContinues++;
                    // UsedContinues always counts, but a credit is charged only when
                    // GameSession.Inst.Round is above 1.
                    if (GameSession.Inst.Round > 1)
                        GameSession.Inst.CreditsUsed++;
                }
            }
        }

        override public void Update(float delta)
        {
            base.Update(delta);

            mTime += delta;
            // The count clock starts after INITIAL_WAIT and stops on continue. After game over it
            // keeps running, which lets DrawNumber fade the last glyph.
            if (!mContinued && mTime > INITIAL_WAIT)
            {
                mCountTime += delta;
                // The mCount < 10 check keeps the tick silent before the first number appears.
                if (mCount<10 && mCountTime.PassedTime(delta, BLINK_DURATION))
                {
                    Commands.PlaySound(Assets.SND_PUNCH_2);
                }
                if (mCount > 0 && !mGameOver)
                {
                    // Steps on a skip request or after COUNT_TIME_LEAVE_END, and stops at 0.
                    // Resetting mCountTime replays the entrance animation for each new number.
                    if (mRequestSkip || mCountTime > COUNT_TIME_LEAVE_END)
                    {
                        mCountTime = 0f;
                        mCount--;
                        Commands.PlaySound(Assets.SND_WIND_STRONG_2);
                    }
                }
            }


            // Fires COUNT_TIME_LEAVE_START after the count reaches 0, so the last glyph is visible
            // for 0.75 s first. The mGameOver check keeps the save counters from incrementing
            // twice.
            if (!mGameOver && !mContinued && mCount <= 0 && mCountTime > COUNT_TIME_LEAVE_START)
            {
                //Game OVER
                mGameOver = true;

                AudioLoader.Inst.PerformAction("misc_ev_game_over_screen");
                SaveData.Inst.GameOverCount++;
                SaveData.Inst.MeetNewRequeriment(Constants.REQ.PLAY_COUNT_1);
            }

            if (mContinued)
                mContinuedTime += delta;

            if (mGameOver)
                mGameOverTime += delta;

            // Clearing the flag here limits each cancel press to a single tick.
            mRequestSkip = false;
        }

        /// <summary>
        /// Later passes draw over earlier ones, so the multiply tint goes first and the additive
        /// flash goes last.
        /// </summary>
        override public void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            DrawBackCover(g);
            DrawLeader(g);
            DrawNumber(g);
            DrawGameOver(g);
            DrawContinue(g);
            DrawPhrase(g);
            DrawContinueFlash(g);
        }

        private void DrawBackCover(Painter g)
        {
            if (mContinued)
                return;
            if (mGameOverTime <= 0f)
                return;

            // During the first second of game over, the multiplier moves from white, which leaves
            // pixels unchanged under MULTIPLY, toward violet, darkening what is already drawn.
            float time = mGameOverTime.GetValuePortion(GAME_OVER_APPEARING_START, 1f);
            Color col = Color.BlendTint(Palette.WHITE, Palette.Nes.VIOLET_LV3, time);

            g.AddBlendModeChange(BLEND_MODE.MULTIPLY);
            g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, col, 1f);
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }
        private void DrawContinueFlash(Painter g)
        {
            if (!mContinued)
                return;

            // Builds three 0.1 s pulses and then a 0.15 s pulse, each passed through Jump.
            // Starting at -0.025 s, the windows are [-0.025, 0.075], [0.075, 0.175], [0.175,
            // 0.275] and [0.275, 0.425].
            int repeats = 3;
            float alpha = 0f;
            float flashDuration = 0.1f;
            float start = -flashDuration * 0.25f;
            for (int i = 0; i < repeats; i++)
            {
                alpha += mContinuedTime.GetValuePortion(start, start + flashDuration).Jump();
                start += flashDuration;
            }
            alpha += mContinuedTime.GetValuePortion(start, start + flashDuration * 1.5f).Jump();

            
            g.AddBlendModeChange(BLEND_MODE.ADD);
            // The summed pulses are scaled by 0.25 and added as white.
            g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.WHITE, alpha * 0.25f);
            g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }
        private void DrawContinue(Painter g)
        {
            if (mContinued)
                return;

            var font = Assets.FNT_RAGE;

            string text = mTxtContinue;
            int x = 16, y = 16;
            float alpha = 1f;
            // The first factor covers the screen's first BLINK_DURATION. The second is read from
            // mGameOverTime, with FAST_ENTER_DURATION as start and GAME_OVER_APPEARING_START as
            // end, so the label responds to game over.
            float time = mTime.GetValuePortion(0f, BLINK_DURATION) * mGameOverTime.GetValuePortion(FAST_ENTER_DURATION, GAME_OVER_APPEARING_START);
            time = time.EaseOutQuad();

            // Shifts the label left of x 16 by up to 64 pixels; for example, time 0.5 gives x = 16
            // - 32 = -16.
            x += MathBasics.Round((1f - time) * -64f);
            alpha = time;
            Color col = Palette.Nes.GREEN_LV2;

            // Skips the draw when the combined factor gives no alpha.
            if (alpha <= 0f)
                return;
            Commands.DrawTextLine(g, text, font, x, y, col, alpha, -1);
        }
        private void DrawPhrase(Painter g)
        {
            var font = Assets.FNT_CLEARLY;

            string text = mTxtChallenge1;
            // After continuing, the surprise phrase is shown. Otherwise a split challenge moves to
            // its second part once mCount is below 7.
            if (mContinued)
                text = mTxtSurprise;
            else if (mTxtChallenge2 != null && mCount < 7)
                text = mTxtChallenge2;
            

            int x = 177;
            // Places the text one font height above y 192.
            int y = 192 - font.Height;
            float alpha = 1f;
            alpha *= mTime.GetValuePortion(INITIAL_WAIT, COUNT_TIME_LEAVE_START);
            alpha *= mGameOverTime.GetValuePortion(FAST_ENTER_DURATION, GAME_OVER_APPEARING_START);

            var colA = Palette.Nes.RED_LV2;
            var colB = Palette.Nes.RED_LV4;

            // The panel background is drawn at half the text's alpha.
            Commands.DrawTextOnPanel(g, text, font, x, y, Palette.BLACK, colA, colB, alpha * 0.5f, alpha, 0);
        }
        private void DrawLeader(Painter g)
        {
            int x = 177;
            int y = 100;
            if (mContinued)
            {
                // On continue, the leader shakes around its spot with a radius of up to 4 pixels
                // driven by mTime. The radius is weighted by mContinuedTime over its first second.
                float time = mContinuedTime.GetValuePortion(1f, 0f);
                x += MathBasics.Round( MathBasics.Cos(mTime * 64f) * 4f * time);
                y += MathBasics.Round(MathBasics.Sin(mTime * 64f) * 4f * time);
            }
            // Adds a vertical offset of up to 32 pixels, eased, taken from mTime between
            // INITIAL_WAIT and GAME_OVER_APPEARING_START.
            y += MathBasics.Round(MathBasics.GetValuePortion(mTime, INITIAL_WAIT, GAME_OVER_APPEARING_START).EaseInQuad() * 32f);

            // The grey level follows mTime over the first second. A red tint (game over, over 2 s)
            // or a blue tint (continue, over 1 s) is then blended on top.
            var col = Palette.CreateGray(mTime.GetValuePortion(0f, 1f).EaseOutQuad());
            if (mGameOver)
                col = Color.BlendTint(col, Palette.Nes.RED_LV2, mGameOverTime.GetValuePortion(0f, 2f));
            else if (mContinued)
                col = Color.BlendTint(col, Palette.Nes.BLUE_LV3, mContinuedTime.GetValuePortion(0f, 1f));
            float alpha = 1f;
            // Fades in over INITIAL_WAIT. The surprised face is layered on the body only after
            // continuing, at the same position, colour and alpha.
            alpha *= mTime.GetValuePortion(0f, INITIAL_WAIT);
            g.DrawImage(ImgLeader, x, y, 1f, 1f, 0f, col, alpha);
            if (mContinued)
                g.DrawImage(ImgLeaderFace, x, y, 1f, 1f, 0f, col, alpha);

        }
        private void DrawGameOver(Painter g)
        {
            // Stays hidden until game over starts its clock.
            if (mGameOverTime <= 0f)
                return;

            float time = 0f;
            int x = 0, y = 0;
            float alpha = 0f;
            Color col = default(Color);
            string text = null;
            ImageFont font = null;

            //phases
            if (mGameOverTime < 0f) { return; }
            else
            {
                // Over the 3 s entrance, the title's y moves between 100 and 100 plus one font
                // height, and the title fades in with EaseInSin.
                time = mGameOverTime.GetValuePortion(GAME_OVER_APPEARING_START, GAME_OVER_APPEARING_END);
                font = Assets.FNT_POWER_GOLD;
                text = mTxtGameOver;
                x = 177; 
                y = MathBasics.Round(MathBasics.Median(100, 100 + font.Height * 1f, time.EaseOutQuad()));
                col = Palette.Nes.RED_LV3;
                alpha = time.EaseInSin();
                Commands.DrawTextLine(g, text, font, x, y, col, alpha, 0);
                
                //Glow
                time = mGameOverTime.GetValuePortion(GAME_OVER_APPEARING_END, GAME_OVER_APPEARING_END + 0.5f);
                // A second pass through the additive tint shader flashes the same text in red
                // during the half second after the entrance. The shader is reset to null
                // afterwards.
                alpha = time.Jump() * 1f;
                col = Palette.RED;
                g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
                Commands.DrawTextLine(g, text, font, x, y, col, alpha, 0);
                g.AddShaderModeChange(null);
                
            }
        }

        public void DrawNumber(Painter g)
        {
            // Hidden after continuing and while mCount is still the initial 10.
            if (mContinued) return;

            if (mCount < 0 || mCount > 9)
                return;
            
            int pixelId = mCount;
            
            //Calculating
            int x = 177;
            int y = 132;
            
            float scaleX = 59f;
            float scaleY = 66f;
            // scalePixel is the scale of the dot image, starting from the value of
            // COUNT_TIME_LEAVE_START.
            float scalePixel = COUNT_TIME_LEAVE_START;

            var pixel = Pixels[pixelId];
            // Over COUNT_TIME_APPEAR_DURATION, the eased entrance value scales the 59 by 66 pixel
            // spread, shifts the glyph vertically and sets the rotation, with Jump adding extra
            // scale and turn.
            float time = mCountTime.GetValuePortion(0f, COUNT_TIME_APPEAR_DURATION);
            scaleX *= time.EaseInQuad() + time.Jump() * COUNT_TIME_LEAVE_START;
            scaleY *= time.EaseInQuad() + time.Jump() * COUNT_TIME_LEAVE_START;
            y += MathBasics.Round(MathBasics.Median(-16, 0f, time.EaseInOutQuad()));
            scalePixel *= (COUNT_TIME_LEAVE_START + time * 0.25f);
            
            //rotation
            
            float rotation = (time.EaseOutQuad() + time.Jump() * 0.125f) * MathBasics.HALF_PI;

            // For numbers above 0, the exit window runs between COUNT_TIME_LEAVE_END and
            // COUNT_TIME_LEAVE_START. The last glyph uses 6.25 instead of COUNT_TIME_LEAVE_END.
            if (mCount > 0) {
                //Dissappear
                time = mCountTime.GetValuePortion(COUNT_TIME_LEAVE_END, COUNT_TIME_LEAVE_START);
            } else {
                time = mCountTime.GetValuePortion(6.25f, COUNT_TIME_LEAVE_START);
            }
            y += MathBasics.Round(MathBasics.Median(-16, 0f, time.EaseInOutQuad()));
            scaleX *= time.EaseInQuad();
            scaleY *= time.EaseInQuad();
            scalePixel *= 0.5f + time * 0.5f;

            rotation += (1f - time).EaseOutQuad() * MathBasics.HALF_PI;
            

            //Color
            time = mCountTime.GetValuePortion(COUNT_TIME_APPEAR_DURATION, COUNT_TIME_LEAVE_START);

            // The colour moves from red to yellow between the end of the entrance and
            // COUNT_TIME_LEAVE_START.
            Color colOrigin = Palette.Nes.RED_LV2;
            Color colDest = Palette.YELLOW;
            Color col = Color.BlendTint(colOrigin, colDest, time.EaseOutQuad().Jump());

            //DRAWING
            float alpha = 1f;
            // Only the last glyph gets this extra fade, driven by mCountTime, which keeps running
            // after game over.
            if (mCount <= 0) {
                alpha *= mCountTime.GetValuePortion(2.25f, COUNT_TIME_LEAVE_START);
            }

            foreach (var vec in pixel)
            {
                // Stretches each dot's unit offset to pixels, then turns it into an angle and a
                // distance so the whole glyph rotates around (x, y).
                var vecMod = new Vector2D(vec.X * scaleX, vec.Y * scaleY);

                float angle = rotation;
                float dist;
                // A zero offset has no direction, so the centre dot stays at distance 0 and Angle
                // is not called on it.
                if(!vecMod.IsZero()){
                    angle += vecMod.Angle(); dist = vecMod.Length(); 
                }else{
                    dist = 0f;
                }

                // Places the dot at distance dist from the glyph centre (x, y), in the direction
                // given by angle.
                float offsetX = MathBasics.Sin(angle) * dist;
                float offsetY = MathBasics.Cos(angle) * dist;
                offsetX += x;
                offsetY += y;
                g.DrawImage(ImgPixel, offsetX, offsetY, scalePixel, scalePixel, 0f, col, alpha);
            }
        }
    }
}
