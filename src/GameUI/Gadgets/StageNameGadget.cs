/*
 * Plays the stage intro: a "ROUND" word slides in from the right, and the round number's one or
 * two digits drop in, shrinking from 6x to 2x, with whooshes and hit sounds. The stage name then
 * fades in below, and the word and digits slide off over the last half second. OnAdded checkpoints
 * the session, increments the round and disables the GO animation; Update puts that flag back when
 * the gadget finishes after 4.25 s. Update drives the sounds, the hit flash and the shake timer
 * from LifeTime, and Paint and its three draw helpers read those fields to place and fade each
 * element.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.Code;
using TEXT_ALIGN = BeatEmUpGame.Alignment;

namespace BeatEmUpGame.GameUI.Gadgets
{
    class StageNameGadget : StagePlayer.Gadget
    {
		/// <summary>
		/// Timeline in seconds of LifeTime: the ROUND word animates over 0 to 0.75, the first digit
		/// falls over 0.5 to 1.0 and a second digit runs 0.125 s later, the name starts at 1.25 and
		/// the gadget ends after 4.25. ROUND_END_TIME is also reused as a plain 0.75 weight in
		/// DrawRoundText and as the outline alpha factor in DrawSubText.
		/// </summary>
		private const float ROUND_START_TIME      =  0f;
		private const float ROUND_END_TIME        =  0.75f;
		
		private const float ROUND_NUMBER_START_TIME       =  0.50f;
		private const float ROUND_NUMBER_EXTRA_DIGIT_TIME =  0.125f;
		private const float ROUND_NUMBER_END_TIME         =  1f;
		
		private const float NAME_START_TIME       = 1.25f;
		
		private const float MAX_TIME       = 4.25f;

        private ImageFont mRoundFont;

        private string mTxtRound;
        private Vector2D mRoundPos;

        private string mTxtRoundNumber;
        private Vector2D mNumberPos;
		
		private string mTxtTopBanner;

        /// <summary>
        /// Built once in OnAdded from the font glyphs of the round string's first two characters.
        /// mDigit2 stays null for one-digit rounds, and that null check decides the extra 0.125 s
        /// delay, the second wind sound and which landing gets the loud hit.
        /// </summary>
        private Image mDigit1, mDigit2;

        private ImageFont mNameFont;

        private string mStageName;
        private Vector2D mNamePos;
		
		/// <summary>
		/// mFlashAlpha is recomputed from zero on every Update. mShakeTime starts counting only
		/// once the last digit has landed, and it is what switches on the shadows and the banner in
		/// the draw helpers.
		/// </summary>
		private float mFlashAlpha;
        /// <summary>
        /// Keeps StagePlayer's GO animation flag as it was on entry, so Update can restore it when
        /// the intro ends.
        /// </summary>
        private bool mPrevEnableGOAnimation;

		private float mShakeTime;

        public override void OnAdded()
        {
            base.OnAdded();
			
			mPrevEnableGOAnimation = StagePlayer.Inst.EnabledGOAnimation;
			StagePlayer.Inst.EnabledGOAnimation = false;
			
			// The checkpoint is taken before Round is incremented, so the increment comes after
			// whatever the checkpoint records.
			GameSession.Inst.CheckPointNow();
			
			GameSession.Inst.Round++;

            mTxtRoundNumber = GameSession.Inst.Round.ToString();
			mRoundFont = Assets.FNT_POWER_GOLD;
            mTxtRound = Assets.TEXT_MANAGER.GetText("ROUND").ToUpperInvariant();
            mRoundPos = new Vector2D(177f, 66f);
            // Centres the whole "ROUND  N" string, with its two spaces, on x = 177 so the word and
            // number are balanced together; for example, a 100-px-wide string puts the word at x =
            // 127. The Y step lifts the text by half a character height minus 4 px.
            mRoundPos.X -= mRoundFont.MeasureStringWidth(mTxtRound + "  " + mTxtRoundNumber) / 2;
            mRoundPos.Y -= (mRoundFont.CharSize.Y / 2) - 4;

            // Each digit is its own centre-anchored Image so DrawRoundNumber can scale it around
            // its middle.
            mDigit1 = new Image(mRoundFont.GetImage(mTxtRoundNumber[0]));
            mDigit1.SetAxis(AXIS_SPECIFICS.CENTER);

            if (mTxtRoundNumber.Length > 1)
            {
                mDigit2 = new Image(mRoundFont.GetImage(mTxtRoundNumber[1]));
                mDigit2.SetAxis(AXIS_SPECIFICS.CENTER);
            }

            // The number starts where the digits would follow the word and its two spaces, so a
            // landed digit fills the gap reserved by the centring above. Y is the raw 66 because
            // the images are centre-anchored.
            mNumberPos.X = mRoundPos.X + mRoundFont.MeasureStringWidth(mTxtRound + "  ");
            mNumberPos.Y = 66f;
        }

        public StageNameGadget(string aStageName)
        {
            TopMost = true;

            mNameFont = Assets.FNT_COMIC;
            

            // The name is looked up once, wrapped in dashes, centred on x = 177 and moved 16 px
            // below the centre of y = 100. DrawSubText draws it left-aligned from this pre-centred
            // point.
            mStageName = Assets.TEXT_MANAGER.GetText(aStageName);
			mStageName = "- " + mStageName + " -";
			
            mNamePos = new Vector2D(177f, 100f);
            mNamePos.X -= mNameFont.MeasureStringWidth(mStageName) / 2;
            mNamePos.Y -= mNameFont.CharSize.Y / 2;
			mNamePos.Y += 16;	
			
			// A stage-specific "<key>_banner" text takes priority over the default banner; either
			// one is upper-cased and gets a trailing space.
			if(Assets.TEXT_MANAGER.HasText(aStageName + "_banner"))
			{
				mTxtTopBanner = Assets.TEXT_MANAGER.GetText(aStageName + "_banner");
			}
			else
			{
				mTxtTopBanner = Assets.TEXT_MANAGER.GetText("DEFAULT_STAGE_INTRO_TOP_BANNER");
			}
			mTxtTopBanner = mTxtTopBanner.ToUpperInvariant();
			mTxtTopBanner += " ";
        }

        public override void Update(float aDelta)
        {
            // While a passive-mode cutscene skip is being requested, the whole update is skipped,
            // base.Update included, so no sound cue, flash or finish can happen that frame.
            if (StagePlayer.Inst.PassiveMode && StagePlayer.Inst.IsTryingSkipCutscene)
            {
                return;
            }

            base.Update(aDelta);
            
            // Sound cues are keyed to LifeTime marks through MathBasics.PassedTime with this
            // frame's delta: the whip at 0, then a tagged wind whoosh at 0.5 for the first digit
            // and, with two digits, again at 0.625.
            if(MathBasics.PassedTime(LifeTime, aDelta, ROUND_START_TIME))
            {
                Commands.PlaySound(Assets.SND_WHIPLASH_STRONG);
            }

            if (MathBasics.PassedTime(LifeTime, aDelta, ROUND_NUMBER_START_TIME)
                || ((mDigit2 != null) && MathBasics.PassedTime(LifeTime, aDelta, ROUND_NUMBER_START_TIME + ROUND_NUMBER_EXTRA_DIGIT_TIME)))
            {
                Commands.PlaySound(Assets.SND_WIND_STRONG_2, 1, 1, "number_wind");
            }
			
			// pTime is when the last digit lands: 1.0 for one digit, 1.125 for two. From then on
			// the shake timer runs and the flash plays a first curve over the next 0.25 s; once
			// that curve is under 0.01, a second Jump-shaped curve over the following 0.25 s takes
			// over. For round 7 the windows are 1.0 to 1.25 and 1.25 to 1.5.
			float pTime = 1 + ((mDigit2 != null) ? ROUND_NUMBER_EXTRA_DIGIT_TIME : 0);
			mFlashAlpha = 0;
			if(LifeTime > pTime)
			{
				mShakeTime += aDelta;
				mFlashAlpha = Interpolation.Inverse(Interpolation.EaseInSin(MathBasics.GetValuePortion(LifeTime, pTime, pTime + 0.25f)));
				if(mFlashAlpha < 0.01f)
				{
					mFlashAlpha = Interpolation.Jump(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(LifeTime, pTime + 0.25f, pTime + 0.25f + 0.25f)));
				}
			}
            
            bool pDoSoundHit = false;
            bool pDoLoudSoundHit = false;

            // Every digit landing stops the tagged wind whoosh, and only the last landing is loud,
            // with screen shake, layered kicks and the stage's musical event. With two digits, the
            // first landing at 1.0 plays a plain punch and the loud hit comes at 1.125.
            if (MathBasics.PassedTime(LifeTime, aDelta, ROUND_NUMBER_END_TIME))
            {
                pDoSoundHit = true;

                if (mDigit2 == null)
                    pDoLoudSoundHit = true;
            }

            if (
                (mDigit2 != null)
                && MathBasics.PassedTime(LifeTime, aDelta, ROUND_NUMBER_END_TIME + ROUND_NUMBER_EXTRA_DIGIT_TIME))
            {
                pDoSoundHit = true;
                pDoLoudSoundHit = true;
            }


            if (pDoSoundHit)
            {
                Commands.StopSoundTag("number_wind");
                
                if (pDoLoudSoundHit)
                {
                    Effects.ShakeScreenMaxPower();
                    Commands.PlaySound(Assets.SND_FINAL_KICK);
                    Commands.PlaySound(Assets.SND_FINAL_KICK_2);
                    Commands.PlaySound(Assets.SND_BONE_CRUSHED);
                    Commands.PlaySound(Assets.SND_FINAL_KICK, 0.75f, 0.5f, null);
                    Commands.PerformMusicalEventByCurrentStage("stage_name_number_hit");
                }
                else
                {
                    Commands.PlaySound(Assets.SND_FINAL_PUNCH);
                }
            }

            // Past 4.25 s, Done is set on every frame and the GO animation flag is restored from
            // the value saved in OnAdded.
            if(LifeTime > MAX_TIME)
            {
				Done = true;
				StagePlayer.Inst.EnabledGOAnimation = mPrevEnableGOAnimation;
            }
        }

        public override void Paint(Painter g)
        {
            base.Paint(g);

            if (Program.DISABLE_GAMEPLAY_HUD)
                return;

            // The bounds are given in reverse order, which makes this an exit factor that drops
            // toward 0 as LifeTime runs from 3.75 to 4.25. The helpers use it both as alpha and to
            // slide the round word left and the digits right by up to 128 px.
            float pSlide = MathBasics.GetValuePortion(LifeTime, MAX_TIME, MAX_TIME - 0.5f);

            int pOffsetX = 0;
            int pOffsetY = 0;

            // Shake offsets trace a circle of radius up to 2 px at 64 rad/s, scaled by a factor
            // that falls from 1 to 0 over the first second of mShakeTime. Only the ROUND word
            // receives these offsets; the digits are passed zeros.
            if (mShakeTime > 0)
            {
                float pExp = MathBasics.GetValuePortion(mShakeTime, 1, 0f);

                pOffsetX += MathBasics.Round(
                    MathBasics.Sin(mShakeTime * 64) * 2 * pExp);

                pOffsetY += MathBasics.Round(
                    MathBasics.Cos(mShakeTime * 64) * 2 * pExp);
            }
            
            DrawRoundText(g, pSlide, pOffsetX, pOffsetY);

            DrawRoundNumber(g, pSlide, true, 0, 0);

            if(mDigit2 != null)
            {
                DrawRoundNumber(g, pSlide, false, 0, 0);
            }
			
			// Alpha is reset to full before the name is drawn; DrawSubText passes its own alpha on
			// each call.
			g.Alpha = 1f;
			DrawSubText(g);
			
			// The flash is a half-strength additive cyan fill over the whole in-game surface.
			// Blending is set back to NORMAL so later painting is not added.
			g.AddBlendModeChange(BLEND_MODE.ADD);
			g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.Nes.CYAN_LV3, mFlashAlpha * 0.5f);
			g.AddBlendModeChange(BLEND_MODE.NORMAL);
        }

        private void DrawRoundText(Painter g, float pAlpha, int aOffsetX, int aOffsetY)
        {
            bool pDoShake = mShakeTime > 0;
            // pTime is the word's progress over 0 to 0.75 s. Its alpha fades in over the first
            // quarter of that, about 0.19 s, and is multiplied by the exit factor.
            float pTime = MathBasics.GetValuePortion(LifeTime, ROUND_START_TIME, ROUND_END_TIME);
            
			Color pColor = Palette.WHITE;

            float pSlide = MathBasics.GetValuePortion(pTime, 0f, 0.25f) * pAlpha;
            
            // pRatio starts at 1, which puts the word 128 px right of its place, and reaches 0 at
            // 1.25 s. Three quarters of the travel follow the word's own eased progress and the
            // last quarter follows progress toward NAME_START_TIME, so the word keeps creeping
            // left after it has mostly arrived. At LifeTime 0.75 the first term is a full 0.75 and
            // the second is 0.25 times EaseOutQuad(0.6), or 0.21, which leaves pRatio at 0.04,
            // about 5 px.
            float pRatio = 1f - ((
                Interpolation.EaseOutQuad(Interpolation.EaseOutQuad(pTime)) * ROUND_END_TIME)
                + (Interpolation.EaseOutQuad(MathBasics.GetValuePortion(LifeTime, 0, NAME_START_TIME)) * 0.25f));
            float pX = mRoundPos.X + (pRatio * 128);
            float pY = mRoundPos.Y;

            pX += aOffsetX;
            pY += aOffsetY;

            // The exit factor moves the word left by up to 128 px, and rounding keeps it on whole
            // pixels.
            pX += (1f - Interpolation.EaseOutQuad(pAlpha)) * -128;
            pX = MathBasics.Round(pX);
            pY = MathBasics.Round(pY);
			
			// After the last digit lands, a banner stroke is drawn behind the word at x = 177, red
			// from difficulty 3 upward and blue below, and a black copy 3 px down and right serves
			// as a shadow.
			if(pDoShake)
			{
				g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("back_stroke"),  
						177f, 
						mRoundPos.Y + 20,
						1, 1, 0,
						((int)SaveData.Inst.CurrentDifficulty >= 3) ? 
							Palette.Nes.RED_LV1 : Palette.Nes.BLUE_LV1, 
						pSlide * (0.5f + StagePlayer.Inst.HudEnterValue * 0.5f)); 
				
				g.DrawText(mTxtRound, mRoundFont, new Vector2D(pX + 3, pY + 3), 0, Palette.BLACK, pSlide);
			}
			
			g.DrawText(mTxtRound, mRoundFont, new Vector2D(pX, pY), 0, pColor, pSlide);
        }

        private void DrawRoundNumber(Painter g, float pAlpha, bool firstDigit, int aOffsetX, int aOffsetY)
        {
            Image lImg = firstDigit ? mDigit1 : mDigit2;
            // The second digit runs the same timeline 0.125 s later and sits two character widths
            // to the right.
            float pIncTime = firstDigit ? 0 : ROUND_NUMBER_EXTRA_DIGIT_TIME;
            float pTime = MathBasics.GetValuePortion(LifeTime, ROUND_NUMBER_START_TIME + pIncTime, ROUND_NUMBER_END_TIME + pIncTime);

            // A double quadratic ease-in makes the digit start slowly and slam down at the end.
            // Alpha fades in over the first quarter of that eased progress, and the scale goes
            // from 6x to 2x. At LifeTime 0.75 the first digit's portion is 0.5, which eases to
            // 0.0625, so the scale is 5.75 and alpha is 0.25.
            pTime = Interpolation.EaseInQuad(Interpolation.EaseInQuad(pTime));
            float pRatio = MathBasics.GetValuePortion(pTime, 0f, 0.25f);
            Color pColor = Palette.WHITE;

            float pSlide = pRatio * pAlpha;
            float pConst = 0;

            float pX = mNumberPos.X + pConst;
            float pY = mNumberPos.Y;

            float pScale = 6f - (pTime * 4);

            // Unlike the word, the digits exit to the right.
            pX += (1f - Interpolation.EaseOutQuad(pAlpha)) * 128;

            if (!firstDigit)
                pX += mRoundFont.CharSize.X * 2;

            bool pEnhance = false;
            // Once the digit has landed, pTime is reused as progress through the 0.25 s after
            // landing. The digit jitters by 2 px, flipping every 1/30 s horizontally and every
            // 1/15 s vertically, and the jitter shrinks to nothing as pTime reaches 1.
            if(pTime >= 1f)
            {
                pTime = MathBasics.GetValuePortion(LifeTime, ROUND_NUMBER_END_TIME + pIncTime, ROUND_NUMBER_END_TIME + pIncTime + 0.25f);
                pEnhance = true;
                pX += ((LifeTime % (1f/15)) < (1f/30) ? -2f : 2f) * (1f-pTime);
                pY += ((LifeTime % (2f/15)) < 0.5f*(2f/15) ? -2f : 2f) * (1f-pTime);
            }

            pX += aOffsetX;
            pY += aOffsetY;

            pX = MathBasics.Round(pX);
            pY = MathBasics.Round(pY);

            bool pDoShake = mShakeTime > 0;

            if (pDoShake)
            {
                
                g.DrawImage(lImg, pX + 3, pY + 3,
                    pScale, pScale, 0,
                    Palette.BLACK, pSlide);
            }

            g.DrawImage(lImg, pX, pY,
                pScale, pScale, 0,
                pColor, pSlide);
				
			// The additive tinted copy fades from full at landing to zero halfway through the 0.25
			// s window. The shader and blend mode are both reset afterwards so they do not carry
			// into later draws.
			if(pEnhance)
			{
				pSlide = MathBasics.GetValuePortion(pTime, 0.5f, 0f) * pAlpha;
				g.AddBlendModeChange(BLEND_MODE.ADD);
				
				g.AddShaderModeChange(Assets.SHADER_ADDITIVE_TINT);
				g.DrawImage(lImg, pX, pY,
					pScale, pScale, 0,
					pColor, pSlide);
				
				g.AddShaderModeChange(null);
				
				g.AddBlendModeChange(BLEND_MODE.NORMAL);
			}
        }

        private void DrawSubText(Painter g)
        {
            float pX = mNamePos.X;
            float pY = mNamePos.Y;
            float pSlide;
			// The name's timeline maps 1.25 to 4.25 s onto 0 to 1. Alpha comes from Jump of that
			// progress, and pPerc shifts the name horizontally by 16 px per unit.
			float pTime = MathBasics.GetValuePortion(LifeTime, NAME_START_TIME, MAX_TIME);
			
			pSlide = Interpolation.EaseInOutQuad(MathBasics.Clamp(Interpolation.Jump(pTime) * 2f, 0, 1));
			float pPerc = MathBasics.Median(-1f, 1f, Interpolation.EaseMid(pTime));
			
			pX += pPerc * 16f;

            // Drawing order: a black copy at the exact position, then eight black copies at the
            // 1-px neighbours at 75% of the name's alpha to form an outline, then the white text
            // on top.
            g.DrawText(mStageName, mNameFont, new Vector2D(pX, pY),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide);

			float pSlide2 = pSlide * ROUND_END_TIME;
            g.DrawText(mStageName, mNameFont, new Vector2D(pX-1, pY-1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX-1, pY),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX-1, pY+1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX+1, pY+1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX+1, pY),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX+1, pY-1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX, pY-1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
            g.DrawText(mStageName, mNameFont, new Vector2D(pX, pY+1),
                        (int)TEXT_ALIGN.LEFT, Palette.BLACK, pSlide2);
                        

            g.DrawText(mStageName, mNameFont, new Vector2D(pX, pY), 
                        (int)TEXT_ALIGN.LEFT, Palette.WHITE, pSlide);
        }
    }
}
