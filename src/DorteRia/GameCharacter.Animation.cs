/*
 * Runs a character's animation and collision boxes: libraries chosen by key, playing and switching
 * animations, and tracking of flags per frame. The animator's frame-changed event, hooked in the
 * constructor, records the previous frame, collects newly appearing flags into two pending sets
 * and applies frame displacement. SwapFirstEnabledAnimFlags moves the pending sets into the
 * checked sets that IsAnimFlagFirstEnabled reads, so queries see only the flags gathered before
 * the last swap. The collider properties rebuild their shared Collider objects from the current
 * frame on each read.
 */
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using IxnoNix.Framework.Utils.Physic;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private const string SPRITE_TYPE = "Character";
        private const string ACTIVE_RECTANGLES = "ActiveCollisions";
        private const string PASSIVE_RECTANGLES = "PassiveCollisions";

        private CharAnimator mAnimator = new CharAnimator();
        private CharAnimationLibrary mAnimLibrary;
        private ImageLibrary mImageLibrary;
        private string mImageLibraryKey;
        private float mAnimSpeed = 1f;

        private CharAnimation mShownAnim;
        private CharAnimation.Frame mShownFrame;
        private CharAnimation.Frame mPreviousFrame;

        // Flags of the frames shown since the last trigger pass, and those the current pass checks.
        private HashSet<string> mFirstFlagsThroughAnims = new HashSet<string>();
        private HashSet<string> mFirstFlagsInAnim = new HashSet<string>();
        private HashSet<string> mCheckedFirstFlagsThroughAnims = new HashSet<string>();
        private HashSet<string> mCheckedFirstFlagsInAnim = new HashSet<string>();

        private Collider mActiveCollider = new Collider();
        private Collider mPassiveCollider = new Collider();
        #endregion

        public GameCharacter()
        {
            // Without this handler, frame changes would record no previous frame, collect no flags
            // and apply no displacement.
            mAnimator.OnFrameChanged += OnAnimFrameChanged;
        }

        #region Libraries
        public void ChangeAnimLibrary(string aKey)
        {
            // If the new library has an animation with the current one's name, the animator's
            // ChangeAnim switches to it. Otherwise the old animation object keeps playing.
            mAnimLibrary = mDataContainer.GetAnimLibrary(aKey);
            CharAnimation lCurrent = mAnimator.Animation;
            if (lCurrent != null && mAnimLibrary != null && mAnimLibrary.HasAnim(lCurrent.Name))
            {
                mAnimator.ChangeAnim(mAnimLibrary.GetAnim(lCurrent.Name));
            }
        }

        public void ChangeImageLibrary(string aKey)
        {
            mImageLibraryKey = aKey;
            mImageLibrary = mDataContainer.GetImageLibrary(aKey);
        }

        public ImageLibrary ImageLibrary
        {
            get { return mImageLibrary; }
        }

        public string ImageLibraryKey
        {
            get { return mImageLibraryKey; }
        }
        #endregion

        #region Animation Control
        public bool HasAnimation(string aAnimName)
        {
            // A null name or a missing library gives false instead of throwing.
            return mAnimLibrary != null && aAnimName != null && mAnimLibrary.HasAnim(aAnimName);
        }

        /// <summary>Plays the animation from its first frame at normal speed.</summary>
        public void SetAnim(string aAnimName)
        {
            if (!HasAnimation(aAnimName))
            {
                throw new KeyNotFoundException("The animations of \"" + mDescriptor.Name + "\" have no \"" + aAnimName + "\".");
            }
            // Playing a new animation resets any speed scaled earlier; ChangeAnim leaves
            // mAnimSpeed as it is.
            mAnimSpeed = 1f;
            mAnimator.SetAnimAndPlay(mAnimLibrary.GetAnim(aAnimName));
        }

        public bool TrySetAnim(string aAnimName)
        {
            if (!HasAnimation(aAnimName))
            {
                return false;
            }
            SetAnim(aAnimName);
            return true;
        }

        /// <summary>Switches to the animation keeping the frame index and the time.</summary>
        public void ChangeAnim(string aAnimName)
        {
            if (!HasAnimation(aAnimName))
            {
                throw new KeyNotFoundException("The animations of \"" + mDescriptor.Name + "\" have no \"" + aAnimName + "\".");
            }
            mAnimator.ChangeAnim(mAnimLibrary.GetAnim(aAnimName));
        }

        /// <summary>Plays the first of aAnims the character has, or aDefaultAnim.</summary>
        public void SetAnimIfExists(string aDefaultAnim, string[] aAnims)
        {
            // aAnims must not be null. If none match and aDefaultAnim is missing too, SetAnim
            // throws KeyNotFoundException.
            foreach (string lAnim in aAnims)
            {
                if (HasAnimation(lAnim))
                {
                    SetAnim(lAnim);
                    return;
                }
            }
            SetAnim(aDefaultAnim);
        }

        public void SetAnimSpeed(float aSpeed)
        {
            mAnimSpeed = aSpeed;
        }

        public void ScaleAnimSpeed(float aScale)
        {
            // Scales compound: two calls with 0.5 give 0.25 until SetAnim or SetAnimSpeed sets the
            // speed again.
            mAnimSpeed *= aScale;
        }

        private void UpdateAnimation(float aDelta)
        {
            // The animator's time advances by delta times speed, so a delta of 0.016 at speed 2
            // moves it 0.032.
            mAnimator.Update(aDelta * mAnimSpeed);
        }
        #endregion

        #region Animation State
        public CharAnimation CurrentAnim
        {
            get { return mAnimator.Animation; }
        }

        public CharAnimation.Frame CurrentFrame
        {
            get { return mAnimator.CurrentFrame; }
        }

        /// <summary>The frame shown before the current one, maybe of another animation.</summary>
        public CharAnimation.Frame PreviousFrame
        {
            get { return mPreviousFrame; }
        }

        public bool IsAnimEnd()
        {
            return mAnimator.IsEndOfPlaying;
        }

        public bool IsAnimFlagEnabled(string aFlag)
        {
            CharAnimation.Frame lFrame = CurrentFrame;
            return lFrame != null && lFrame.Flags.Contains(aFlag);
        }

        /// <summary>
        /// Whether a frame that enables the flag began since the last update, the frame before it not having it.
        /// Through animations, the frame before may belong to another animation; otherwise a new animation
        /// always enables its flags anew.
        /// </summary>
        public bool IsAnimFlagFirstEnabled(string aFlag, bool aThroughAnimations)
        {
            if (aFlag == null)
            {
                return false;
            }
            if (aThroughAnimations)
            {
                return mCheckedFirstFlagsThroughAnims.Contains(aFlag);
            }
            return mCheckedFirstFlagsInAnim.Contains(aFlag);
        }

        private void OnAnimFrameChanged(int aFrameIndex, CharAnimation.Frame aFrame)
        {
            CharAnimation.Frame lOldFrame = mShownFrame;
            // mShownAnim still holds the animation of the last shown frame, so this detects a
            // switch since that frame.
            bool lAnimChanged = mShownAnim != mAnimator.Animation;
            mPreviousFrame = lOldFrame;
            mShownFrame = aFrame;
            mShownAnim = mAnimator.Animation;
            // A null frame still replaces mShownFrame, so every flag of the next real frame counts
            // as new.
            if (aFrame == null)
            {
                return;
            }

            // For example, old frame flags {hit} and new frame flags {hit, guard} in the same
            // animation: guard goes into both pending sets and hit into neither. If the animation
            // changed, hit also goes into the in-animation set.
            foreach (string lFlag in aFrame.Flags)
            {
                bool lInOldFrame = lOldFrame != null && lOldFrame.Flags.Contains(lFlag);
                if (!lInOldFrame)
                {
                    mFirstFlagsThroughAnims.Add(lFlag);
                }
                if (!lInOldFrame || lAnimChanged)
                {
                    mFirstFlagsInAnim.Add(lFlag);
                }
            }

            // Displacement is applied once per frame change, only when enabled. A positive X shift
            // is dropped unless forward displacement is allowed, while negative X and any Y shift
            // always apply.
            if (mUseAnimDisplacement && (aFrame.DisplacementX != 0 || aFrame.DisplacementY != 0))
            {
                int lDisplacementX = aFrame.DisplacementX;
                if (lDisplacementX > 0 && !mUseAnimForwardDisplacement)
                {
                    lDisplacementX = 0;
                }
                MoveToRelative(lDisplacementX, aFrame.DisplacementY, 0f);
            }
        }

        private void SwapFirstEnabledAnimFlags()
        {
            // Swapping reuses the two sets of each kind: the old checked set becomes the cleared
            // collecting set, so no set is allocated per pass.
            HashSet<string> lChecked = mCheckedFirstFlagsThroughAnims;
            mCheckedFirstFlagsThroughAnims = mFirstFlagsThroughAnims;
            mFirstFlagsThroughAnims = lChecked;
            mFirstFlagsThroughAnims.Clear();

            lChecked = mCheckedFirstFlagsInAnim;
            mCheckedFirstFlagsInAnim = mFirstFlagsInAnim;
            mFirstFlagsInAnim = lChecked;
            mFirstFlagsInAnim.Clear();
        }
        #endregion

        #region Colliders
        /// <summary>The current frame's "ActiveCollisions" rectangles, where the character reaches others.</summary>
        public Collider ActiveCollider
        {
            get
            {
                // The Collider object is shared, and each read overwrites its position, scale and
                // rectangles. A reference kept from an earlier read changes with the next read.
                PlaceCollider(mActiveCollider);
                CharAnimation.Frame lFrame = CurrentFrame;
                mActiveCollider.SetCollisionData(lFrame == null ? null : (IEnumerable<Rectangle>)lFrame.GetRectangles(ACTIVE_RECTANGLES));
                return mActiveCollider;
            }
        }

        /// <summary>
        /// The current frame's "PassiveCollisions" rectangles, where the character can be reached; the body
        /// (SideMidSize, Tallness) for a frame that doesn't define them.
        /// </summary>
        public Collider PassiveCollider
        {
            get
            {
                PlaceCollider(mPassiveCollider);
                CharAnimation.Frame lFrame = CurrentFrame;
                Rectangle[] lRectangles = lFrame == null ? null : lFrame.GetRectangles(PASSIVE_RECTANGLES);
                // The body rectangle is used only when the frame has no passive rectangles and
                // both sizes are positive; otherwise the collider gets null data.
                if (lRectangles == null && SideMidSize > 0 && Tallness > 0)
                {
                    lRectangles = new Rectangle[] { PushRect };
                }
                mPassiveCollider.SetCollisionData((IEnumerable<Rectangle>)lRectangles);
                return mPassiveCollider;
            }
        }

        private void PlaceCollider(Collider aCollider)
        {
            aCollider.Pos = new Vector2D(RoundedX, RoundedY);
            // An X scale of DirectionValue mirrors the frame's rectangles with the facing, around
            // the rounded position.
            aCollider.Scale = new Vector2D(DirectionValue, 1f);
        }
        #endregion
    }
}
