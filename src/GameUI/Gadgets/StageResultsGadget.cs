/*
 * Shows a "RESULTS" panel at the end of a stage with one box per player growing below it. In
 * passive mode it hands over to a ResultStatsGadget that it owns, updating and painting it itself.
 * The fake variant plays an impact instead and then drops the panel off screen. OnAdded raises
 * StagePlayer's DontSkipRequestCount, and each finishing path lowers it once, guarded by Done.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using static BeatEmUpGame.Data.Code;

namespace BeatEmUpGame.GameUI.Gadgets
{
    class StageResultsGadget : StagePlayer.Gadget
    {
        private const float APPEAR_WAIT_TIME = 0f;
        private const float FADE_IN_TIME = 0.25f;
        private const float MESSAGE_DURATION = 0.50f;

        private ResultStatsGadget mSubGadjet;

        /// <summary>
        /// Counts from 0 to 1 once the message has shown for 0.5 s and is then pinned at 1. Paint
        /// eases it to place the panel and grow the player boxes.
        /// </summary>
        private float mPassiveTime;

        protected string mStageClearText;

        /// <summary>
        /// Read once at construction; it sets the number and spacing of the boxes in Paint.
        /// </summary>
        private int mPlayerAmount;

        private float mFadeValue;
		private bool mFake;
		
        /// <summary>
        /// Advanced only in fake mode; a value of zero marks the frame on which the impact effects
        /// fire.
        /// </summary>
        private float mFakeTime;

        public StageResultsGadget(bool aFake = false)
        {
            mStageClearText = Assets.TEXT_MANAGER.GetText("RESULTS");

            mPlayerAmount = GameSession.Inst.GetPlayerAmount();

            mFadeValue = 1f;
			mFake = aFake;
        }

        public override void OnAdded()
        {
            base.OnAdded();
			// This increment is undone when Done is first set, either by the fake timer or after
			// the stats fade-out.
			StagePlayer.Inst.DontSkipRequestCount++;

			if(!mFake)
			{
				GameSession.Inst.StageClearCheck = true;
			}
        }

        public override void Update(float aDelta)
        {
            // Hurry mode triples delta before anything else, so every timer below runs three times
            // as fast.
            if (StagePlayer.Inst.IsHurry)
                aDelta *= 3f;

            base.Update(aDelta);

#region Summoning the sub gadjet
            if (mSubGadjet == null)
            {
                // Outside passive and fake mode, no stats gadget is created here. After 0.5 s plus
                // one more second, the fake variant fires its impact once and finishes a second
                // later. The real variant builds the stats gadget and calls its OnAdded directly,
                // since this gadget updates and paints it.
                if (StagePlayer.Inst.PassiveMode || mFake)
                {
                    if (LifeTime > MESSAGE_DURATION)
                    {
                        mPassiveTime += aDelta;

                        if (mPassiveTime > 1f)
                        {
							if(mFake)
							{
								if(mFakeTime == 0)
								{
									Commands.PlaySound(Assets.SND_BONE_CRUSHED, vol:1);
									Commands.PlayEchoSound(Assets.SND_FINAL_KICK_2, 4, gain:0.5f, distance:0.1f, vol:1);		
                                    GameField.Inst.MakeFlash(Palette.YELLOW, BLEND_MODE.ADD, 1, 16);
                                        Effects.ShakeScreenMaxPower();									
								}
								mFakeTime += aDelta;
								if(!Done && mFakeTime > 1)
								{
									StagePlayer.Inst.DontSkipRequestCount--;
									Done = true;
								}
							}
							else
							{
                            	mSubGadjet = new ResultStatsGadget();
                            	mSubGadjet.OnAdded();
							}

                            mPassiveTime = 1;
                        }
                    }
                }
            }
#endregion

#region After the sub gadjet is summoned
            if (mSubGadjet != null)
            {
                mSubGadjet.Update(aDelta);

                // Once the stats are done, the panel fades at 2 units per second, about 0.5 s, and
                // Done is set when the fade reaches 0.
                if (mSubGadjet.Done)
                {
                    mFadeValue -= aDelta * 2f;

                    if (mFadeValue < 0)
                    {
                        mFadeValue = 0;

						if(!Done)
						{
                        	StagePlayer.Inst.DontSkipRequestCount--;
						}
	
                        Done = true;
                    }
                }
            }
#endregion

            // Until the stats are done, the HUD is kept and CutSkip is called on every frame.
            if ((mSubGadjet == null) || (!mSubGadjet.Done))
            {
                StagePlayer.Inst.KeepHudRequest();
                StagePlayer.Inst.CutSkip();
            }
        }

        public override void Paint(Painter g)
        {
            base.Paint(g);
            if (LifeTime < 0)
                return;

            // Alpha fades in over the first 0.25 s and is multiplied by the exit fade.
            float pAlpha = MathBasics.GetValuePortion(LifeTime, APPEAR_WAIT_TIME, FADE_IN_TIME);
            pAlpha *= mFadeValue;

            // Cycles through the three colour sets four times a second, 1/12 s each; LifeTime 0.2
            // gives 2.4, which picks the red set. The third colour also flashes white for half of
            // every 1/15 s.
            float pColorSeed = (LifeTime % 1f) * 12 % 3;

            Color lColor1, lColor2, lColor3;

            if (pColorSeed > 2)
            {
                lColor1 = Palette.RED;
                lColor2 = Palette.ORANGE;
                lColor3 = Palette.YELLOW;
            }
            else if (pColorSeed > 1)
            {
                lColor1 = Palette.DARK_GREEN;
                lColor2 = Palette.GREEN;
                lColor3 = Palette.LIGHT_GREEN;
            }
            else
            {
                lColor1 = Palette.BLUE;
                lColor2 = Palette.SKYBLUE;
                lColor3 = Palette.CYAN;
            }

            if (LifeTime % (1f / 15) < (1f / 30))
                lColor3 = Palette.WHITE;

            float pMul = Interpolation.EaseInOutQuad(mPassiveTime);

            int pYOffset = MathBasics.Round(MathBasics.Median(74, 38, pMul));

            if (mFake)
            {
                // The fake panel makes a Jump-shaped hop on a 32-px scale over the first 0.5 s,
                // then falls with the cube of mFakeTime: 75 px at 0.5 s and 600 px at 1 s, when
                // the gadget finishes.
                pYOffset += MathBasics.Round(Interpolation.Jump(MathBasics.GetValuePortion(mFakeTime, 0f, 0.5f)) * -32f);
                pYOffset += MathBasics.Round(mFakeTime * mFakeTime * mFakeTime * 600f);
            }

            Rectangle pRect = Commands.DrawTextOnPanel(
                    g, mStageClearText, Assets.FNT_CLEARLY,
                    177,
                    pYOffset,
                    lColor1,
                    lColor2,
                    lColor3,
                    0.20f * pAlpha,
                    pAlpha
                    );

            // While the panel fades out, the boxes shrink with the eased fade.
            if ((mSubGadjet != null) && (mSubGadjet.Done))
            {
                pMul *= Interpolation.EaseOutQuad(mFadeValue);
            }


            // Boxes sit 2 px under the panel, 102 px wide and up to 127 px tall, each centred in
            // an equal slice of a 354-px width. With two players the slices are 177 px and the
            // boxes start at x = 37 and x = 214. A box whose centre lies outside the panel's
            // horizontal span gets an elbow line from the panel's middle height down to the box's
            // top.
            if (pMul > 0)
            {
                pAlpha *= 0.5f;
                int pXLeft = pRect.Left;
                int pXRight = pRect.Right;

                int pY = pRect.CenterY;
                pRect.Y = pRect.Bottom + 2;
                pRect.Height = MathBasics.Round(pMul * 127f);
                int pDenom = 354 / mPlayerAmount;
                pRect.Width = 102;
                pRect.X = pDenom / 2;
                pRect.X -= pRect.Width / 2;

                for (int i = 0; i < mPlayerAmount; i++)
                {

                    if (pRect.CenterX < pXLeft)
                    {
                        g.DrawHLine(pRect.CenterX, pXLeft - pRect.CenterX, pY, lColor2, pAlpha);
                        g.DrawVLine(pRect.CenterX, pY+1, pRect.Top - 1 - pY, lColor2, pAlpha);
                    }
                    else if (pRect.CenterX > pXRight)
                    {
                        g.DrawHLine(pRect.CenterX, pXRight - pRect.CenterX, pY, lColor2, pAlpha);
                        g.DrawVLine(pRect.CenterX, pY + 1, pRect.Top - 1 - pY, lColor2, pAlpha);
                    }

                    g.DrawRectangleWithOutline(pRect, Palette.BLACK, lColor2, pAlpha);
                    pRect.X += pDenom;
                }
            }

            // The stats gadget paints last, over the panel and the boxes.
            if (mSubGadjet != null)
                mSubGadjet.Paint(g);
        }
    }
}
