/*
 * Turns a character's state into pictures: sort depth, shake offset, blink color, drawable
 * components and the current animation frame, plus collider outlines, afterimages and particle
 * emitters. Draw and MakeAfterImage use the same visual position (rounded coordinates shifted by
 * DrawOffsetX) and the same Depth, so afterimages line up with the sprite. UpdateBlinkAndShake
 * counts down the blink and shake timers, while mTotalLifeTime gives their on and off phases.
 * Emitters live in a list that UpdateEmitters advances and prunes.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Effects;
using IxnoNix.Framework.Utils.Physic;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Nested Types
        /// <summary>
        /// Ties an emitter to its optional identifier, which AddEmitter uses to replace it, and to
        /// whether RemoveSingleStateEmitters drops it.
        /// </summary>
        private class EmitterEntry
        {
            public string Identifier;
            public TinyEmitter Emitter;
            public bool SingleStateMode;
        }
        #endregion

        #region Members
        private int mSpritePriority;

        private Color mBlinkColor = Color.White;
        private Shader mBlinkShader;
        private float mBlinkFrequency;
        private float mBlinkTime;

        private float mShakeTime;
        private int mShakeForce;

        /// <summary>
        /// Starts at float.MinValue so that the first MakeAfterImage call always passes the
        /// frequency check.
        /// </summary>
        private float mLastAfterImageTime = float.MinValue;

        private List<EmitterEntry> mEmitters = new List<EmitterEntry>();
        #endregion

        #region Depth And Position
        /// <summary>Priority of the sprite among those at the same depth; the state sets it when it starts.</summary>
        public int SpritePriority
        {
            get { return mSpritePriority; }
            set { mSpritePriority = value; }
        }

        /// <summary>Drawing order among entities at the same Z: the higher, the further back.</summary>
        public int Depth
        {
            get
            {
                CharAnimation.Frame lFrame = CurrentFrame;
                // Sprite and frame priorities are added and the sum negated, so a higher priority
                // draws further forward: a priority of 2 with a frame priority of 3 gives -5.
                // Without a frame only the sprite priority counts.
                return -(mSpritePriority + (lFrame == null ? 0 : lFrame.Priority));
            }
        }

        public int UnderDepth
        {
            // One step further back than Depth, e.g. -4 for a Depth of -5.
            get { return Depth + 1; }
        }

        /// <summary>The horizontal offset of the shake.</summary>
        public int DrawOffsetX
        {
            get
            {
                if (mShakeTime <= 0f || mShakeForce == 0)
                {
                    return 0;
                }
                // The side flips every sixtieth of a second of life time: at 0.50 s, 30 is even
                // and the offset is +force; at 0.52 s, 31 is odd and it is -force.
                return ((int)(mTotalLifeTime * 60f)) % 2 == 0 ? mShakeForce : -mShakeForce;
            }
        }

        public Coord3D GetVisualWorldPosition()
        {
            return new Coord3D(RoundedX, RoundedY, RoundedZ);
        }

        public Coord2D GetDrawPos(Coord2D aOffset, IxnoNix.Core.Perspective.Function aPerspective)
        {
            return GetDrawPos(GetVisualWorldPosition(), aOffset, aPerspective);
        }

        public Coord2D GetDrawPos(Coord3D aWorldPosition, Coord2D aOffset, IxnoNix.Core.Perspective.Function aPerspective)
        {
            // A null perspective falls back to Coord3D.Get2D; aOffset is added after the
            // projection.
            Coord2D lPos = aPerspective == null ? aWorldPosition.Get2D() : aPerspective(aWorldPosition);
            return new Coord2D(lPos.X + aOffset.X, lPos.Y + aOffset.Y);
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draws the drawable components and the current frame's "Character" sprites at the perspective of the
        /// visual position (shake included), plus aPosition.
        /// </summary>
        public void Draw(Painter aPainter, Coord2D aPosition, Vector2D aScale, float aRotation, Color aTintColor, float aAlpha, BLEND_MODE? aBlendMode, IxnoNix.Core.Perspective.Function aPerspective)
        {
            Coord3D lWorld = GetVisualWorldPosition();
            // The shake is added to world X before projecting, so it goes through the perspective
            // like the position does.
            lWorld.X += DrawOffsetX;
            Coord2D lPos = GetDrawPos(lWorld, aPosition, aPerspective);

            // Components are drawn first, and even when there is no frame or image library.
            foreach (IGameCharacterComponent lComponent in mDrawableComponents.Values)
            {
                lComponent.Draw(aPainter, lPos, this);
            }

            CharAnimation.Frame lFrame = CurrentFrame;
            if (lFrame == null || mImageLibrary == null)
            {
                return;
            }

            Color lColor = aTintColor;
            Shader lShader = null;
            // Blinking replaces the tint color and may add a shader; alpha still comes from
            // aAlpha.
            if (IsBlinkOn)
            {
                lColor = mBlinkColor;
                lShader = mBlinkShader;
            }

            // The painter's last shader and blend mode are read before they change, so they can be
            // put back after the sprite; otherwise everything drawn later would inherit them.
            Shader lPreviousShader = aPainter.GetLastAddedShaderChange();
            BLEND_MODE lPreviousBlend = aPainter.GetLastAddedBlendMode();
            if (lShader != null)
            {
                aPainter.AddShaderModeChange(lShader);
            }
            if (aBlendMode.HasValue)
            {
                aPainter.AddBlendModeChange(aBlendMode.Value);
            }

            // Multiplying the X scale by DirectionValue mirrors the frame when the character faces
            // left.
            lFrame.DrawSingle(aPainter, lPos.X, lPos.Y, DirectionValue * aScale.X, aScale.Y, lColor, aAlpha, SPRITE_TYPE, mImageLibrary);

            // Restored in reverse order of the changes: blend mode first, then shader.
            if (aBlendMode.HasValue)
            {
                aPainter.AddBlendModeChange(lPreviousBlend);
            }
            if (lShader != null)
            {
                aPainter.AddShaderModeChange(lPreviousShader);
            }
        }

        public Color ColorActiveColliderFill { get; set; }

        public Color ColorActiveColliderLine { get; set; }

        public Color ColorPassiveColliderFill { get; set; }

        public Color ColorPassiveColliderLine { get; set; }

        /// <summary>Draws the passive and the active colliders where the character is drawn.</summary>
        public void DrawRectangles(Painter aPainter, Coord2D aOffset, float aAlpha, BLEND_MODE aBlendMode, IxnoNix.Core.Perspective.Function aPerspective)
        {
            // Projects world X and Y of zero at the character's rounded Z, not the character's own
            // X and Y; both colliders are drawn from that origin.
            Coord2D lOrigin = GetDrawPos(new Coord3D(0, 0, RoundedZ), aOffset, aPerspective);
            BLEND_MODE lPreviousBlend = aPainter.GetLastAddedBlendMode();
            aPainter.AddBlendModeChange(aBlendMode);
            PassiveCollider.Draw(aPainter, lOrigin.X, lOrigin.Y, ColorPassiveColliderFill, ColorPassiveColliderLine, aAlpha);
            // The active collider is drawn only while an interaction request exists.
            if (mInteractionRequest != null)
            {
                ActiveCollider.Draw(aPainter, lOrigin.X, lOrigin.Y, ColorActiveColliderFill, ColorActiveColliderLine, aAlpha);
            }
            aPainter.AddBlendModeChange(lPreviousBlend);
        }
        #endregion

        #region Blink And Shake
        /// <summary>
        /// While the blink time lasts, the character is drawn with aColor (through aShader, if any) during the
        /// first aFrequency seconds of every two.
        /// </summary>
        public void SetBlinkValues(Color aColor, Shader aShader, float aFrequency)
        {
            mBlinkColor = aColor;
            mBlinkShader = aShader;
            mBlinkFrequency = aFrequency;
        }

        public void SetBlinkTime(float aTime)
        {
            mBlinkTime = aTime;
        }

        public float GetBlinkTime()
        {
            return mBlinkTime;
        }

        /// <summary>
        /// Off once the blink time has run out, and steadily on for a zero or negative frequency.
        /// Otherwise, with a frequency of 0.1, a life time of 0.25 gives phase 2 (on) and 0.35
        /// gives phase 3 (off).
        /// </summary>
        private bool IsBlinkOn
        {
            get
            {
                if (mBlinkTime <= 0f)
                {
                    return false;
                }
                if (mBlinkFrequency <= 0f)
                {
                    return true;
                }
                return ((int)(mTotalLifeTime / mBlinkFrequency)) % 2 == 0;
            }
        }

        /// <summary>Time the character keeps shaking.</summary>
        public float ShakeTime
        {
            get { return mShakeTime; }
            set { mShakeTime = value; }
        }

        /// <summary>Pixels the shake moves the sprite to each side.</summary>
        public int ShakeForce
        {
            get { return mShakeForce; }
            set { mShakeForce = value; }
        }

        private void UpdateBlinkAndShake(float aDelta)
        {
            // Both timers stop at zero instead of going negative, so the <= 0 checks in IsBlinkOn
            // and DrawOffsetX mean finished.
            mBlinkTime = Math.Max(0f, mBlinkTime - aDelta);
            mShakeTime = Math.Max(0f, mShakeTime - aDelta);
        }
        #endregion

        #region After Images
        public void MakeAfterImage(float aLifeTime, Color aColor, Color aLastColor, bool aUseLastColor, float aAlpha, BLEND_MODE aBlend, int aDepth, float aFrequency, Interpolation.Function aAlphaFunction)
        {
            MakeAfterImage(aLifeTime, aColor, aLastColor, aUseLastColor, aAlpha, aBlend, aDepth, aFrequency, aAlphaFunction, null);
        }

        /// <summary>
        /// Leaves a copy of the current frame that fades out in aLifeTime seconds (its color going to aLastColor if
        /// aUseLastColor), aDepth behind the character. Called every frame, it leaves one every aFrequency seconds.
        /// </summary>
        public void MakeAfterImage(float aLifeTime, Color aColor, Color aLastColor, bool aUseLastColor, float aAlpha, BLEND_MODE aBlend, int aDepth, float aFrequency, Interpolation.Function aAlphaFunction, Shader aShader)
        {
            CharAnimation.Frame lFrame = CurrentFrame;
            if (lFrame == null || mImageLibrary == null)
            {
                return;
            }
            // With aFrequency 0.1, a call at 1.0 s makes an image, one at 1.05 s is skipped, and
            // one at 1.2 s makes the next.
            if (mTotalLifeTime - mLastAfterImageTime < aFrequency)
            {
                return;
            }
            mLastAfterImageTime = mTotalLifeTime;

            Coord3D lPos = GetVisualWorldPosition();
            lPos.X += DrawOffsetX;
            // Both depths of the afterimage are offset from the character's by aDepth, and a
            // positive aDepth puts it behind; without aUseLastColor it keeps aColor from start to
            // end.
            mDataContainer.AddEffect(new GameCharacterAfterImage(
                lPos, Depth + aDepth, UnderDepth + aDepth, lFrame, mImageLibrary, DirectionValue,
                aLifeTime, aColor, aUseLastColor ? aLastColor : aColor, aAlpha, aBlend, aAlphaFunction, aShader));
        }
        #endregion

        #region Emitters
        /// <summary>
        /// Throws the emitter's particles from (aX, aY) of the character (aX forward and the particles thrown
        /// forward if aUseCharacterFacing). An identified emitter replaces the one with its identifier; a single
        /// state one ends with the state.
        /// </summary>
        public void AddEmitter(string aIdentifier, TinyEmitter.Desc aDesc, int aX, int aY, bool aUseCharacterFacing, bool aSingleStateMode, int aDepth)
        {
            // A null or empty identifier never replaces anything, so such emitters pile up until
            // each one ends.
            if (!string.IsNullOrEmpty(aIdentifier))
            {
                mEmitters.RemoveAll(lEntry => lEntry.Identifier == aIdentifier);
            }
            if (aUseCharacterFacing)
            {
                // Facing left turns an aX of 10 into -10, mirroring the spawn point.
                aX *= DirectionValue;
                aDesc.Facing = DirectionValue;
            }

            EmitterEntry lEntry = new EmitterEntry();
            lEntry.Identifier = aIdentifier;
            lEntry.SingleStateMode = aSingleStateMode;
            // The spawn point uses mPosition, not the rounded visual position or the shake; a
            // field that isn't an ISolidableAtPoint passes null through the as cast.
            lEntry.Emitter = new TinyEmitter(aDesc, new Vector3D(mPosition.X + aX, mPosition.Y + aY, mPosition.Z),
                Depth + aDepth, mField as ISolidableAtPoint, mDataContainer.Rnd);
            mEmitters.Add(lEntry);
        }

        public int EmitterCount
        {
            get { return mEmitters.Count; }
        }

        /// <summary>
        /// Indexes run from 0 to EmitterCount - 1 and shift when UpdateEmitters removes ended
        /// emitters.
        /// </summary>
        public TinyEmitter GetEmitter(int aIndex)
        {
            return mEmitters[aIndex].Emitter;
        }

        private void UpdateEmitters(float aDelta)
        {
            // Walking backwards lets RemoveAt drop an entry without skipping the next one. An
            // emitter is removed only when it is found ended at the start of a call, so one that
            // ends during its Update stays listed until the next call.
            for (int lIt1 = mEmitters.Count - 1; lIt1 >= 0; --lIt1)
            {
                EmitterEntry lEntry = mEmitters[lIt1];
                if (lEntry.Emitter.IsEnd)
                {
                    mEmitters.RemoveAt(lIt1);
                    continue;
                }
                lEntry.Emitter.Update(aDelta);
            }
        }

        private void RemoveSingleStateEmitters()
        {
            mEmitters.RemoveAll(lEntry => lEntry.SingleStateMode);
        }
        #endregion
    }
}
