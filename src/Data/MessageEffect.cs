/*
 * Shows a short-lived text popup in the game world that flickers between two colors, shifts by an
 * eased offset and fades, with an optional blinking warning triangle. Update advances the clock,
 * IsEnd reports when it has run out, and Draw projects the world position through the passed
 * perspective function before drawing outlined text.
 */
using IxnoNix.Core;
using IxnoNix.Core.Perspective;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Effects;

namespace BeatEmUpGame.Data
{
	class MessageEffect : IDrawableWithPainterGameEffect
	{
		public MessageEffect(string aText, int aX, int aY, int aZ, Color c1, Color c2, int aDispX = 0, int aDispY = 0, bool aWarningMode = false)
		{
			mText = aText;
			// Half the text width: subtracting it centers the text on aX, and in warning mode Draw
			// adds it back to put the triangle at the text's middle.
			mWarningOffset = mFont.MeasureStringWidth(mText) / 2;
			mPos = new Vector3D(aX - mWarningOffset, aY,  aZ);
			mTime = 0;
			mMaxTime = 0.75f;

			if(aWarningMode) {
				// Warning popups last 1.0 s instead of 0.75 s.
				mMaxTime += 0.25f;
			}

			mFadeStart = mMaxTime - 0.75f;

			mDisplacement = new Vector2D(aDispX, aDispY);

			mColor1 = c1;
			mColor2 = c2;

			mWarningMode = aWarningMode;
		}

		public bool IsEnd {
			// Strict comparison, so the effect is still drawn at exactly mMaxTime.
			get { return mTime > mMaxTime; }
		}

		public void Update(float aDelta)
		{
			mTime += aDelta;
		}

		public void Dispose()
		{
			mText = null;
		}

		public Coord3D GetVisualWorldPosition()
		{
			return mPos.ToCoord3DRounded();
		}

		public int Depth
		{
			get { return (int)mPos.Z; }
		}

		public int UnderDepth
		{
			get { return 0; }
		}

		public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, Function aPerspective)
		{
			// Dispose clears the text, so drawing afterwards does nothing.
			if(mText == null) { return; }

			aPosition += aPerspective(this.GetVisualWorldPosition());

			float interpol = MathBasics.GetProportionAt(mTime, 0, mMaxTime);

			// The period is 1/15 s and mColor1 fills the first half, so the color switches 30
			// times a second.
			Color actualColor = ((mTime % (1f / 15f)) < (1f / 30f)) ? mColor1 : mColor2;

			// The offset comes from the eased proportion of elapsed time and mDisplacement,
			// rounded to whole pixels.
			aPosition.X += MathBasics.Round(MathBasics.Median(0, mDisplacement.X, Interpolation.EaseOutQuad(interpol)));
			aPosition.Y += MathBasics.Round(MathBasics.Median(0, mDisplacement.Y, Interpolation.EaseOutQuad(interpol)));
			float alpha = (aAlpha * MathBasics.GetValuePortion(interpol, 1, 0.75f));

			if(mWarningMode) {
				aPosition.X += mWarningOffset;
				aPosition.Y += (mFont.Height / 2);

				// The triangle switches between black and red every 0.1 s.
				Color warningTriangleColor = ((mTime % 0.2f) < 0.1f) ? Palette.BLACK : Palette.RED;

				aPainter.DrawVertexTriangle(
				aPosition.X, aPosition.Y + 8,
				aPosition.X + 8, aPosition.Y - 8,
				aPosition.X - 8, aPosition.Y - 8,
				warningTriangleColor, warningTriangleColor, warningTriangleColor,
				(alpha * 0.75f));

				aPainter.DrawLine(aPosition.X, (aPosition.Y + 8), (aPosition.X + 8), (aPosition.Y - 8), actualColor, alpha);
				aPainter.DrawLine((aPosition.X + 8), (aPosition.Y - 8), (aPosition.X - 8), (aPosition.Y - 8), actualColor, alpha);
				aPainter.DrawLine((aPosition.X - 8), (aPosition.Y - 8), (aPosition.X), (aPosition.Y + 8), actualColor, alpha);

				// Undoes the centering shift so the text is drawn at its own position.
				aPosition.X -= mWarningOffset;
				aPosition.Y -= (mFont.Height / 2);
			}

			// Four black copies, each offset one unit, form an outline under the colored text
			// drawn last.
			aPainter.DrawText(mText, mFont, (aPosition.ToVector2D() + Vector2D.Up), 0, Palette.BLACK, alpha);
			aPainter.DrawText(mText, mFont, (aPosition.ToVector2D() + Vector2D.Down) , 0, Palette.BLACK, alpha);
			aPainter.DrawText(mText, mFont, (aPosition.ToVector2D() + Vector2D.Left) , 0, Palette.BLACK, alpha);
			aPainter.DrawText(mText, mFont, (aPosition.ToVector2D() + Vector2D.Right) , 0, Palette.BLACK, alpha);

			aPainter.DrawText(mText, mFont, aPosition.ToVector2D(), 0, actualColor, alpha);
		}

		Vector3D mPos;

		string mText;

		float mTime;
		float mMaxTime;
		float mFadeStart;

		Vector2D mDisplacement;

		Color mColor1;
		Color mColor2;

		bool mWarningMode;
		int mWarningOffset;

		/// <summary>
		/// Field initializers run before the constructor body, so the font is set when the
		/// constructor measures the text.
		/// </summary>
		ImageFont mFont = Assets.FONT_SMALL_PLAIN;
	}
}
