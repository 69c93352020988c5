/*
 * Provides three visuals for the game scene: a floating score label, a still copy of a character's
 * frame, and an on-screen energy bar. The two effects share one interface: Update advances their
 * own timers, and Draw gets a painter, a screen offset and a perspective function that maps world
 * coordinates to the screen. The energy bar is fed by SetData, typically once per hit. It is
 * advanced by Update each frame and drawn by Draw, which reads the eased values Update produced.
 * Life above MaxWidth is shown as stacked bars, and each full bar under the current one counts as
 * an extra life.
 */
using IxnoNix.Core;
using IxnoNix.Core.Perspective;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using static IxnoNix.Framework.Utils.Animation.CharAnimation;
using IxnoNix.Framework.Utils.Effects;
using static IxnoNix.Framework.Utils.Painter;
using DorteRia;
using BeatEmUpGame;
using System;

namespace BeatEmUpGame.Data
{
    public class ScoreEffect : IDrawableWithPainterGameEffect
    {
        private float mTime;
        private float mMaxTime;
        private float mFadeStart;

        private Coord3D mPos;
        private string mText;
        private ImageFont mFont = Assets.FONT_SMALL;

        public ScoreEffect(string aText, int aX, int aY, int aZ)
        {
            mText = aText;
            // Subtracts half the measured text width so the label is centered horizontally on aX.
            mPos = new Coord3D(aX - mFont.MeasureStringWidth(mText) / 2, aY, aZ);
            mTime = 0;
            mMaxTime = 1.0f;
            mFadeStart = mMaxTime - 0.75f;
        }

        public bool IsEnd
        {
            // The test is strictly greater, so the label is still drawn on the update where mTime
            // reaches exactly mMaxTime.
            get { return mTime > mMaxTime; }
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
        }

        public void Dispose()
        {
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPos;
        }

        public int Depth
        {
            get { return mPos.Z; }
        }

        public int UnderDepth
        {
            get { return 0; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, Function aPerspective)
        {
            aPosition += aPerspective(mPos);
            // Expresses elapsed time against the 0..mMaxTime range; every curve below is driven by
            // this one value.
            float aTimeValue = MathBasics.GetProportionAt(mTime, 0, mMaxTime);
            // Lifts the label upward by up to 32 pixels, fast at first and slowing near the end.
            aPosition.Y -= (int)(Interpolation.EaseOutQuad(aTimeValue) * 32);
            aAlpha *= Interpolation.Jump(aTimeValue);
            // Horizontal drift combines a Jump term scaled by -32 with an ease-in term scaled by
            // 16.
            aPosition.X += (int)(Interpolation.Jump(aTimeValue) * -32.0f + Interpolation.EaseInQuad(aTimeValue) * 16);
            // Color moves from white toward yellow as the effect ages.
            Color auxColor = Color.BlendTint(Palette.WHITE, Palette.YELLOW, aTimeValue);
            aPainter.DrawText(mText, mFont, aPosition.ToVector2D(), 0, auxColor, aAlpha);
        }
    }

    public class SimpleFrameEffect : IDrawableWithPainterGameEffect
    {
        private Coord3D mPos;

        private int mDepth;
        private int mUnderDepth;

        private Frame mFrame;
        private ImageLibrary mImageLibrary;
        private int mDir;
        private Color mFirstColor;
        private Color mLastColor;
        private Color mColor;

        private float mFadeColorTime;
        private float mFadeColorTimeValue;

        /// <summary>
        /// Reads the character's position, depth, frame, image library and direction once. These
        /// fields are not refreshed afterwards, so later changes to the character are not followed.
        /// </summary>
        public SimpleFrameEffect(GameCharacter aCharacter, Color aFirstColor, Color aLastColor, float aFadeColorTime)
        {
            mPos = aCharacter.GetVisualWorldPosition();
            mDepth = aCharacter.Depth;
            mUnderDepth = aCharacter.UnderDepth;
            mFrame = aCharacter.CurrentFrame;
            mImageLibrary = aCharacter.ImageLibrary;
            mDir = aCharacter.DirectionValue;
            mFirstColor = aFirstColor;
            mLastColor = aLastColor;
            mColor = mFirstColor;
            mFadeColorTime = aFadeColorTime;
            mFadeColorTimeValue = 0.0f;
        }

        /// <summary>
        /// First and last colors are the same and the fade time is zero, so Update never changes
        /// mColor for this form.
        /// </summary>
        public SimpleFrameEffect(Coord3D aPos, int aDepth, int aUnderDepth, Frame aFrame, ImageLibrary aImageLibrary, int aDir, Color aColor)
        {
            mPos = aPos;
            mDepth = aDepth;
            mUnderDepth = aUnderDepth;
            mFrame = aFrame;
            mImageLibrary = aImageLibrary;
            mDir = aDir;
            mFirstColor = aColor;
            mLastColor = aColor;
            mColor = mFirstColor;
            mFadeColorTime = 0.0f;
            mFadeColorTimeValue = 0.0f;
        }

        /// <summary>
        /// Always false, so this effect never finishes on its own.
        /// </summary>
        public bool IsEnd
        {
            get { return false; }
        }

        public void Update(float aDelta)
        {
            // The guard skips the blend when there is no fade, which also avoids dividing by zero
            // below.
            if (mFadeColorTime > 0)
            {
                mFadeColorTimeValue += aDelta;
                if (mFadeColorTimeValue > mFadeColorTime)
                {
                    // Clamping holds the blend factor at 1 once the fade is done. For example,
                    // with a fade time of 0.5, after 0.25 seconds the factor is 0.5.
                    mFadeColorTimeValue = mFadeColorTime;
                }
                mColor = Color.BlendTint(mFirstColor, mLastColor, mFadeColorTimeValue / mFadeColorTime);
            }
        }

        public void Dispose()
        {
            // Draw dereferences mFrame, so it must not run after Dispose.
            mFrame = null;
            mImageLibrary = null;
        }

        public Coord3D GetVisualWorldPosition()
        {
            return mPos;
        }

        public int Depth
        {
            get { return mDepth; }
        }

        public int UnderDepth
        {
            get { return mUnderDepth; }
        }

        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, Function aPerspective)
        {
            // Without a perspective function the plain 2D projection of the stored position is
            // used.
            Coord2D auxPos = aPerspective == null ? mPos.Get2D() : mPos.Get2D(aPerspective);
            // The stored fade color is blended with the caller's tint before the frame is drawn at
            // the offset position.
            mFrame.DrawSingle(aPainter, auxPos.X + aPosition.X, auxPos.Y + aPosition.Y, mDir, 1, Color.BlendTint(mColor, aTintColor), 1, "Character", mImageLibrary);
        }
    }

    public class EnergyBar
    {
        /// <summary>
        /// Used both as pixels per bar and as life units per bar; life beyond it stacks into extra
        /// bars.
        /// </summary>
        public int MaxWidth = 120;
        public int Height = 6;
        public Color ColorBorder1 = Palette.WHITE;
        public Color ColorBorder2 = Palette.SKYBLUE;
        public Color ColorBorderShadow = Palette.BLACK;
        public Color ColorDanger = Palette.DARK_RED;
        public Color ColorLife = Palette.YELLOW;
        public Color ColorDamage = Palette.RED;
        public Color ColorDamageProgress = Palette.ORANGE;
        public Color ColorRecoveryProgress = Palette.WHITE;
        public Color ColorExtraLife = Palette.GREEN;
        public Color ColorExtraDamage = Palette.VERY_DARK_GREEN;
        public Color ColorExtraDamageProgress = Palette.DARK_GREEN;
        public Color ColorExtraRecoveryProgress = Palette.LIGHT_GREEN;
        public Color ColorExtraFill = Palette.WHITE;
        public bool ShowNumbers = true;
        /// <summary>
        /// EaseDist, MaxEaseDist, MaxVel and MinVel set how fast the trailing shown life catches
        /// up; see Update.
        /// </summary>
        public float EaseDist = 8;
        public float MaxEaseDist = 64;
        public float MaxVel = 180;
        public float MinVel = 20;
        /// <summary>
        /// After damage, the trailing segment waits this many seconds before it starts shrinking.
        /// </summary>
        public float WaitTime = 0.5f;
        public float DangerValue = 40;
        /// <summary>
        /// Seconds the bar stays fully opaque after a SetData call whose Life is above zero.
        /// </summary>
        public float MaxInactiveTime = 3;
        public bool UseBlink = true;

        /// <summary>
        /// Zero means no target is assigned: Update does nothing and IsVisible is false.
        /// </summary>
        private uint mCurrentId = 0;
        public string Name;
        private int mMaxLife = 0;
        /// <summary>
        /// mRealLife is the target, mLifeValue moves toward it at MaxVel, and mShowLife trails
        /// mLifeValue after the wait.
        /// </summary>
        private int mRealLife = 0;
        private float mLifeValue = 0;
        private float mShowLife = 0;
        /// <summary>
        /// 1 means fully shown; the value drops by one per second once the bar is idle.
        /// </summary>
        private float mFadeValue = 0;
        private float mWaitTime = 0;
        private bool mUpdated;

        /// <summary>
        /// mLastRectangleWidth is the width of the topmost partial bar, and
        /// mLastRectangleWidthValue is its animated counterpart used as the right cut.
        /// </summary>
        private float mLastRectangleWidthValue = 0;
        private int mLastRectangleWidth = 0;

        private float mExtraFillValue = 0;
        public float ExtraFillValue
        {
            get { return mExtraFillValue; }
        }

        private float mMarkValue = 0;
        public float MarkValue
        {
            get { return mMarkValue; }
        }

        public Image CharacterImage = null;
        private int mLifeNum;
        private int mMaxLifeNum;
        public bool RightSideImage = false;
        public int PortraitOffsetY = 0;
        public int TextOffsetX = 0;
        public int TextOffsetY = 0;
        public ImageFont Font = null;
        private float mWaitForFade;
        private float mHighlightValue = 0.0f;
        public int LifeNum
        {
            get { return mLifeNum; }
        }

        public void Update(float aDelta)
        {
            if (mCurrentId != 0)
            {
                // The red highlight set by SpecialBlink fades out in a tenth of a second.
                mHighlightValue -= aDelta * 10.0f;
                if (mHighlightValue < 0)
                {
                    mHighlightValue = 0;
                }
                if ((mWaitTime -= aDelta) <= 0)
                {
                    mWaitTime = 0;
                    float aAuxDist = Math.Abs(mShowLife - mLifeValue);
                    // The speed grows with the gap. For a gap of 32: 32 > 8, so the speed is
                    // max(180*32/64, 20) = 90. For a gap of 4 the speed is MinVel, 20.
                    float aVel = aAuxDist > EaseDist ? Math.Max(MaxVel * (aAuxDist / MaxEaseDist), MinVel) : MinVel;
                    mShowLife = MathBasics.MoveValue(mShowLife, mLifeValue, aDelta * aVel);
                }
                mWaitForFade -= aDelta;
                if (mWaitForFade < 0)
                {
                    mWaitForFade = 0;
                }
                // The bar is held fully opaque while waiting, while still inside the inactive
                // period, or when flagged this frame. mUpdated is cleared here, so KeepAlive must
                // be called every frame to hold the bar.
                if (mWaitTime > 0 || mUpdated || mWaitForFade > 0)
                {
                    mFadeValue = 1;
                    mUpdated = false;
                }
                else
                {
                    mFadeValue -= aDelta;
                    if (mFadeValue < 0)
                    {
                        mFadeValue = 0;
                    }
                }
                mLifeValue = MathBasics.MoveValue(mLifeValue, mRealLife, aDelta * MaxVel);
                // Integer division floors mMaxLife to a multiple of MaxWidth. With max 300 and
                // width 120 this gives 240, so life above 239 is on the last bar and the cut eases
                // toward the last bar's width; otherwise it eases toward a full bar.
                if (mLifeValue > ((mMaxLife / MaxWidth) * MaxWidth) - 1) 
                {
                    mLastRectangleWidthValue = MathBasics.MoveValue(mLastRectangleWidthValue, mLastRectangleWidth, aDelta * MaxVel);
                }
                else
                {
                    mLastRectangleWidthValue = MathBasics.MoveValue(mLastRectangleWidthValue, MaxWidth, aDelta * MaxVel);
                }
                ScreenConsole.Inst.WatchField("last rect width", mLastRectangleWidthValue);
            }
        }

        public void KeepAlive()
        {
            mUpdated = true;
        }

        public struct UpdateData
        {
            public uint Id;
            public string Name;
            public int Life;
            public int PrevLife;
            public int MaxLife;
            public Image CharacterImage;
            public bool SpecialBlink;
            public float ExtraFillValue;
            public float MarkValue;
            public int RealLife;
            public int RealMaxLife;
        }
        /// <summary>
        /// The id, life and fade fields are refreshed on every call, even when the early return
        /// below skips the rest.
        /// </summary>
        public void SetData(UpdateData aData)
        {
            mUpdated = true;
            mLifeNum = aData.RealLife;
            mMaxLifeNum = aData.RealMaxLife;
            if (aData.SpecialBlink)
            {
                mHighlightValue = 1.0f;
            }
            if (aData.Life > 0)
            {
                mWaitForFade = MaxInactiveTime;
            }
            else
            {
                // A target with no life left fades after half a second instead of MaxInactiveTime.
                mWaitForFade = 0.5f;
            }
            CharacterImage = aData.CharacterImage;
            mExtraFillValue = aData.ExtraFillValue;
            mMarkValue = aData.MarkValue;
            if (mCurrentId == aData.Id && mMaxLife == aData.MaxLife && Name == aData.Name && mRealLife == aData.Life)
            {
                return;
            }
            // Shown values resync to PrevLife when the target or max changes, when the bar's life
            // differs from PrevLife, or when the wait has ended. Hits that land during the wait
            // therefore extend the existing trailing segment. A negative PrevLife skips the
            // resync.
            if (mCurrentId != aData.Id || mMaxLife != aData.MaxLife || mRealLife != aData.PrevLife || mWaitTime <= 0)
            {
                if (aData.PrevLife >= 0)
                {
                    mShowLife = aData.PrevLife;
                    mLifeValue = mShowLife;
                }
            }
            mCurrentId = aData.Id;
            Name = aData.Name;
            if (aData.MaxLife != mMaxLife)
            {
                mMaxLife = aData.MaxLife;
                // Gives the width of the topmost bar in the range 1..MaxWidth. Max 300 gives 60,
                // while 240 and 120 both give 120.
                mLastRectangleWidth = ((mMaxLife - 1) % MaxWidth) + 1;
            }
            mRealLife = aData.Life;
            // Only damage (shown above real) starts the wait; healing starts moving at once.
            if (mShowLife > mRealLife)
            {
                mWaitTime = WaitTime;
            }
            else
            {
                mWaitTime = 0;
            }

            // Keeps the trailing value on the same bar as the real life. For real 100 and shown
            // 250 with width 120, bar 2 > bar 0, so shown becomes 119.
            if ((int)mShowLife / MaxWidth > ((int)mRealLife / MaxWidth))
            {
                mShowLife = ((1 + ((int)mRealLife / MaxWidth)) * MaxWidth) - 1;
            }
        }

        public bool IsVisible()
        {
            return mCurrentId != 0 && mFadeValue > 0;
        }

        public void Draw(Painter g, int aX, int aY, float aAlpha, float aTimeValue)
        {
            if (!IsVisible())
            {
                return ;
            }
            int aAuxShowLife = (int)mShowLife;
            // While life is zero or less, the bar is skipped for the first half of each 1/15
            // second period, so it blinks.
            if (UseBlink && mRealLife <= 0 && (aTimeValue % (1.0f / 15.0f)) < (1.0f / 15.0f) * 0.5f)
            {
                return;
            }
            // Counts the full bars under the shown value, capped at the bar count the max allows.
            // Shown 250 with max 300 gives min(2, 2) = 2.
            int aExtraLives = Math.Min(aAuxShowLife / MaxWidth, (mMaxLife - 1) / MaxWidth);
            Color colLife;
            Color colDamage;
            Color colProgress;
            EvaluateColors(out colLife, out colDamage, out colProgress, aAuxShowLife, aExtraLives, (int)mLifeValue, aTimeValue);
            Rectangle rect;
            Rectangle lifeRect;
            Rectangle progressRect;
            EvaluateRectangleValues(out rect, out lifeRect, out progressRect, aAuxShowLife, (int)mLifeValue, mMaxLife, aX, aY);
            float auxAlpha = aAlpha * mFadeValue;
            // Outer frame: a shadow outline, then a gradient split into two mirrored halves. The
            // right half adds Width % 2 so odd widths are covered.
            Rectangle auxRect2 = Rectangle.Constrain(rect, -2);
            g.DrawRectangleOutlinePointless(auxRect2, ColorBorderShadow, auxAlpha);
            auxRect2 = Rectangle.Constrain(auxRect2, 1);
            g.DrawGradient(auxRect2.X, auxRect2.Y, auxRect2.Width / 2, auxRect2.Height, false, ColorBorder1, ColorBorder2, auxAlpha);
            g.DrawGradient(auxRect2.X + auxRect2.Width / 2, auxRect2.Y, (auxRect2.Width / 2) + auxRect2.Width % 2, auxRect2.Height, false, ColorBorder2, ColorBorder1, auxAlpha);

            // The damage background is drawn one pixel inset top and bottom, and rect is restored
            // afterwards for the outline and corner pixels.
            rect.Y += 1;
            rect.Height -= 2;
            g.DrawRectangle(rect, colDamage, auxAlpha);
            rect.Y -= 1;
            rect.Height += 2;
            g.DrawRectangle(lifeRect, colLife, auxAlpha);
            g.DrawRectangle(progressRect, colProgress, auxAlpha);

            // Darkens the lower half of the bar.
            g.DrawGradient(new Rectangle(rect.X, rect.Y + rect.Height / 2, rect.Width, rect.Height / 2), true, Palette.BLACK, Palette.BLACK, auxAlpha * 0.75f, 0.0f);

            // Corner pixels at two alpha levels soften the bar's corners.
            g.DrawPixel(rect.X, rect.Y, ColorBorderShadow, auxAlpha * 0.75f);
            g.DrawPixel(rect.Right + 1, rect.Y, ColorBorderShadow, auxAlpha * 0.75f);
            g.DrawPixel(rect.X, rect.Bottom + 1, ColorBorderShadow, auxAlpha * 0.75f);
            g.DrawPixel(rect.Right + 1, rect.Bottom + 1, ColorBorderShadow, auxAlpha * 0.75f);

            g.DrawPixel(rect.X + 1, rect.Y + 1, ColorBorderShadow, auxAlpha * 0.5f);
            g.DrawPixel(rect.Right, rect.Y + 1, ColorBorderShadow, auxAlpha * 0.5f);
            g.DrawPixel(rect.X + 1, rect.Bottom, ColorBorderShadow, auxAlpha * 0.5f);
            g.DrawPixel(rect.Right, rect.Bottom, ColorBorderShadow, auxAlpha * 0.5f);

            g.DrawRectangleOutlinePointless(rect, ColorBorderShadow, auxAlpha);
            if (mLifeValue > 1)
            {
                // A flash sits at the right edge of the life fill. Its alpha runs between 0 and 1
                // four times per unit of aTimeValue.
                Commands.DrawFlashLight(g, lifeRect.Right, rect.CenterY, 4, rect.Height + 4, Palette.WHITE, ((.5f + (MathBasics.Sin(((aTimeValue % 1.0f) * MathBasics.PI * 2) * 4) * .5f))) * auxAlpha);
            }

            if (Font != null)
            {
                Vector2D auxPos = new Vector2D(auxRect2.X, auxRect2.Y + 1);
                // The extra-life count goes left of the bar when the portrait is on the right,
                // otherwise to its right; X is reset afterwards for the name.
                if (aExtraLives > 0)
                {
                    if (RightSideImage)
                    {
                        auxPos.X -= (Font.CharSize.X * 2) + 2;
                        g.DrawText(aExtraLives + "x", Font, auxPos, 0, Palette.WHITE, auxAlpha);
                    }
                    else
                    {
                        auxPos.X += rect.Width + 4;
                        g.DrawText("x" + aExtraLives, Font, auxPos, 0, Palette.WHITE, auxAlpha);
                    }
                    auxPos.X = auxRect2.X;
                }
                // The name sits one character height plus two pixels above the frame.
                auxPos.Y -= Font.CharSize.Y + 2;
                if (RightSideImage)
                {
                    // Right-aligns the name to the frame's right edge with one character of
                    // margin.
                    auxPos.X = auxRect2.Right - (Font.CharSize.X * (Name.Length + 1));
                }
                else
                {
                    auxPos.X += Font.CharSize.X;
                }
                auxPos.X += TextOffsetX;
                auxPos.Y += TextOffsetY;
                g.DrawText(Name, Font, auxPos, 0, Palette.WHITE, auxAlpha);
            }

            if (mHighlightValue > 0)
            {
                g.DrawRectangle(Rectangle.Constrain(rect, -2), Palette.RED, mHighlightValue);
            }

            if (mExtraFillValue > 0)
            {
                // The extra fill alternates between full and half of aAlpha every 1/15 second, and
                // does not use the bar's fade.
                g.DrawRectangle(new Rectangle(rect.X, rect.Y, (int)(rect.Width * mExtraFillValue), rect.Height), ColorExtraFill, aAlpha * ((aTimeValue % (1.0f / 15.0f)) < (1.0f / 15.0f) * 0.5f ? 1.0f : 0.5f));
            }
            if (mMarkValue > 0)
            {
                // Mark alpha swings between 0.5 and 1.0 once per time unit, and the marker line
                // extends 2 to 4 pixels past the bar.
                float auxMarkAlpha = 0.75f + (MathBasics.Sin(aTimeValue * MathBasics.PI * 2) * 0.25f);
                int auxMarkExtraSize = (int)(auxMarkAlpha * 4.0f);
                g.DrawVLine(rect.X + (int)(mMarkValue * rect.Width - 1.0f), rect.Top - auxMarkExtraSize, rect.Height + (auxMarkExtraSize * 2), Palette.WHITE, aAlpha * auxMarkAlpha);
            }

            if (ShowNumbers && Font != null)
            {
                g.DrawText(mLifeNum.ToString() + "/" + mMaxLifeNum, Font, new Vector2D(rect.X, rect.Y), 0, Palette.WHITE);
            }

            if (CharacterImage != null)
            {
                int auxX;
                if (RightSideImage)
                {
                    // On the right side the image is placed past the frame by its own width and
                    // drawn with a -1 horizontal scale, which mirrors it.
                    auxX = auxRect2.Right + 2 + CharacterImage.Width;
                }
                else
                {
                    auxX = auxRect2.X - CharacterImage.Width - 2;
                }
                Color auxColor = Color.BlendTint(Palette.WHITE, Palette.RED, mHighlightValue);
                g.DrawImage(CharacterImage, auxX, auxRect2.Bottom - CharacterImage.Height + PortraitOffsetY, RightSideImage ? -1.0f : 1.0f, 1.0f, 0.0f, auxColor, auxAlpha);
            }
        }

        private void EvaluateColors(out Color colLife, out Color colDamage, out Color colProgress, int showLife, int extraLives, int aLife, float aTimeValue)
        {
            // Extra bars use the green color set. Only the last bar uses the life and damage
            // colors and the danger pulse.
            if (extraLives > 0)
            {
                colLife = ColorExtraLife;
                colDamage = ColorExtraDamage;
                if (showLife < aLife)
                {
                    colProgress = ColorExtraRecoveryProgress;
                }
                else
                {
                    colProgress = ColorExtraDamageProgress;
                }
            }
            else
            {
                colLife = ColorLife;
                colDamage = ColorDamage;
                if (aLife < DangerValue)
                {
                    // Below DangerValue, the damage color leans toward ColorDanger by one minus
                    // life's proportion of DangerValue, times a 0..1 sine pulse whose speed also
                    // scales with that factor.
                    colDamage = Color.BlendTint(colDamage, ColorDanger, (1.0f - MathBasics.GetProportionAt(aLife, 0, DangerValue)) * ((.5f + MathBasics.Sin(aTimeValue * (1.0f - MathBasics.GetProportionAt(aLife, 0, DangerValue)) * 60.0f) * .5f)));
                }
                // The progress segment shows recovery when the trailing value is below life, and
                // damage otherwise.
                if (showLife < aLife)
                {
                    colProgress = ColorRecoveryProgress;
                }
                else
                {
                    colProgress = ColorDamageProgress;
                }
            }
        }

        private void EvaluateRectangleValues(out Rectangle rect, out Rectangle lifeRect, out Rectangle progressRect, int showLife, int life, int maxLife, int aX, int aY)
        {
            rect = new Rectangle();
            rect.X = aX;
            rect.Y = aY;
            rect.Height = Height;
            // Index of the last bar: max 300 gives 299 / 120 = 2, so bars 0, 1 and 2.
            int auxLastBar = (maxLife - 1) / MaxWidth;
            int aAuxExtraLives = Math.Min(showLife / MaxWidth, auxLastBar);
            int aAuxLifeExtraLives = Math.Min(life / MaxWidth, auxLastBar);
            int auxCut = (int)(mLastRectangleWidthValue + aX);
            // The first bar is at most MaxWidth wide, the last bar uses the partial width, and
            // middle bars are full.
            if (aAuxExtraLives == 0)
            {
                rect.Width = Math.Min(maxLife, MaxWidth);
            }
            else if (aAuxExtraLives == auxLastBar)
            {
                rect.Width = mLastRectangleWidth;
            }
            else
            {
                rect.Width = MaxWidth;
            }
            int auxShowLife = showLife - aAuxExtraLives * MaxWidth;
            int auxLife = life - aAuxLifeExtraLives * MaxWidth;
            // Life sits on a higher bar than the shown value, which happens while healing crosses
            // a bar: the fill covers the shown offset and progress fills the rest.
            if (aAuxLifeExtraLives > aAuxExtraLives)
            {
                progressRect = rect;
                progressRect.Width -= auxShowLife;
                progressRect.X += auxShowLife;
                lifeRect = rect;
                lifeRect.Width = auxShowLife;
            }
            else if (aAuxLifeExtraLives < aAuxExtraLives)
            {
                progressRect = rect;
                progressRect.Width = auxShowLife;
                lifeRect = Rectangle.Empty;
            }
            else
            {
                // Same bar: the fill runs to the lower of the two offsets, and progress spans
                // their difference.
                int auxAux = Math.Min(auxLife, auxShowLife);
                progressRect = rect;
                progressRect.X += auxAux;
                progressRect.Width = Math.Abs(life - showLife);
                lifeRect = rect;
                lifeRect.Width = auxAux;
            }
            // All three rectangles are trimmed with CutRight at aX plus the animated last-bar
            // width.
            rect.CutRight(auxCut);
            progressRect.CutRight(auxCut);
            lifeRect.CutRight(auxCut);

            // On the right side, shorter bars shift so their right edge lines up with a full-width
            // bar.
            if (RightSideImage && rect.Width < MaxWidth)
            {
                int auxAddition = MaxWidth - rect.Width;
                rect.X += auxAddition;
                progressRect.X += auxAddition;
                lifeRect.X += auxAddition;
            }

            // Centers a full-width bar on aX.
            rect.X -= MaxWidth / 2;
            progressRect.X -= MaxWidth / 2;
            lifeRect.X -= MaxWidth / 2;

            // Both fill rectangles are inset one pixel top and bottom, inside the outline.
            progressRect.Y += 1;
            progressRect.Height -= 2;
            lifeRect.Y += 1;
            lifeRect.Height -= 2;
        }
    }
}
