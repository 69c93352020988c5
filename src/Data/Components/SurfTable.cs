/*
 * Draws a board image that bobs under a character. Update advances a private clock scaled by
 * TimeScale, and Draw turns that clock into a vertical offset of whole pixels. It answers no
 * questions and ignores commands.
 */
using System;

using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.Data.Components
{
    /// <summary>
    /// The surf table a character rides on the water: its "surf_table" image, bobbing under its feet.
    /// </summary>
    public class SurfTable : IGameCharacterComponent
    {
        private const string IMAGE_NAME = "surf_table";
        private const float BOB_SECONDS = 1f;
        private const float BOB_PIXELS = 1f;

        private float mTimeScale = 1f;
        private float mTime;

        public float TimeScale
        {
            get { return mTimeScale; }
            set { mTimeScale = value; }
        }

        public void Update(float aDelta, GameCharacter aOwner)
        {
            mTime += aDelta * mTimeScale;
        }

        public bool IsTrue(object aQuestion, GameCharacter aOwner)
        {
            return false;
        }

        public void DoSomething(string aCommand, GameCharacter aOwner)
        {
        }

        public void Draw(Painter aPainter, Coord2D aPosition, GameCharacter aOwner)
        {
            Image lImage;
            // Without an image library, or without the image in it, the draw is skipped rather
            // than failing.
            if (aOwner.ImageLibrary == null || !aOwner.ImageLibrary.TryGetImage(IMAGE_NAME, out lImage))
            {
                return;
            }
            // One sine cycle takes BOB_SECONDS and is rounded to whole pixels, so with BOB_PIXELS
            // 1 the offset is only -1, 0 or 1. For example, at mTime 0.25 sin is 1, so the image
            // is drawn at Y + 1.
            float lBob = (float)Math.Round(Math.Sin(mTime * Math.PI * 2 / BOB_SECONDS) * BOB_PIXELS);
            aPainter.DrawImage(lImage, aPosition.X, aPosition.Y + lBob, aOwner.DirectionValue, 1f, 0f);
        }

        public void Dispose()
        {
        }
    }
}
