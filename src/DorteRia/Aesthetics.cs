/*
 * Defines visual and audio actions for a GameCharacter: attaching particle emitters, spawning
 * after-images, playing a sound, blinking, shaking and setting sprite priority. Each struct stores
 * its settings when it is built. Its Apply forwards those settings to one GameCharacter method or
 * property. Apply never changes the struct's own fields, so the same instance can be applied to
 * many characters or many times. Only SetShake resolves trigger variables against the target at
 * apply time; the other actions pass stored literal values unchanged. ToString gives a readable
 * summary of each action for listings and debugging.
 */
#region Using Statements


using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Effects;

#endregion

namespace DorteRia
{
    public static partial class Actions
    {
        public static class Aesthetics
        {
            /// <summary>
            /// Adds an emitter to the character. Apply forwards every stored field to
            /// GameCharacter.AddEmitter in constructor order, splitting the stored position back
            /// into separate X and Y values.
            /// </summary>
            public struct AddEmitter : IAction<GameCharacter>
            {
                /// <summary>
                /// Emitter description passed to the character as is; ToString reads its Name, so
                /// it must be set before the action is printed.
                /// </summary>
                IxnoNix.Framework.Utils.Effects.TinyEmitter.Desc mDesc;
                private Coord2D mPos;
                private bool mUseCharFacing;
                private bool mSingleStateMode;
                private string mEmitterIndentifier;
                private int mDepth;

                /// <summary>
                /// Unnamed form: it stores an empty identifier, which ToString reports as "Without
                /// Identifier".
                /// </summary>
                public AddEmitter(IxnoNix.Framework.Utils.Effects.TinyEmitter.Desc aDesc, int aX, int aY, bool aUseCharFacing, bool aSingleStateMode, int aDepth)
                {
                    mDesc = aDesc;
                    mPos = new Coord2D(aX, aY);
                    mUseCharFacing = aUseCharFacing;
                    mSingleStateMode = aSingleStateMode;
                    mEmitterIndentifier = "";
                    mDepth = aDepth;
                }
                /// <summary>
                /// Named form: the identifier goes to the character as given, and any non-empty
                /// value appears quoted in ToString.
                /// </summary>
                public AddEmitter(string aEmitterIndentifier, IxnoNix.Framework.Utils.Effects.TinyEmitter.Desc aDesc, int aX, int aY, bool aUseCharFacing, bool aSingleStateMode, int aDepth)
                {
                    mDesc = aDesc;
                    mPos = new Coord2D(aX, aY);
                    mUseCharFacing = aUseCharFacing;
                    mSingleStateMode = aSingleStateMode;
                    mEmitterIndentifier = aEmitterIndentifier;
                    mDepth = aDepth;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.AddEmitter(mEmitterIndentifier, mDesc, mPos.X, mPos.Y, mUseCharFacing, mSingleStateMode, mDepth);
                }

                /// <summary>
                /// Builds a multi-line summary. It gives the emitter name and position, then
                /// optional notes for facing and single-state mode, then always one line about the
                /// identifier.
                /// </summary>
                public override string ToString()
                {
                    return "AddEmitter: " + mDesc.Name + "\n  At: " + mPos.X + "," + mPos.Y +
                    (mUseCharFacing ? " Using Character Facing" : "") +
                    (mSingleStateMode ? "\n  On SingleStateMode" : "") +
                    ((mEmitterIndentifier != "") ? "\n  With Identifier \"" + mEmitterIndentifier + "\"" : "\n  Without Identifier");
                }
            }
            /// <summary>
            /// Spawns an after-image of the character. It stores colors, alpha, blend mode, depth,
            /// repeat frequency in seconds and an optional alpha curve, and passes them all to
            /// GameCharacter.MakeAfterImage.
            /// </summary>
            public struct MakeAfterImage : IAction<GameCharacter>
            {
                private float mLifeTime;
                private IxnoNix.Core.Color mColor;
                private IxnoNix.Core.Color mLastColor;
                private float mAlpha;
                private BLEND_MODE mBlend;
                private int mDepth;

                private float mFrequency;
                private Interpolation.Function mAlphaFunction;
                private bool mUseSecondColor;

                /// <summary>
                /// Single-color form. The last color equals the first, the second color is off, the
                /// frequency is zero and no alpha function is stored, so Apply passes null for it.
                /// </summary>
                public MakeAfterImage(float aLifeTime, IxnoNix.Core.Color aColor, float aAlpha, BLEND_MODE aBlend, int aDepth)
                {
                    mLifeTime = aLifeTime;
                    mColor = aColor;
                    mLastColor = aColor;
                    mAlpha = aAlpha;
                    mBlend = aBlend;
                    mDepth = aDepth;

                    mFrequency = 0.0f;
                    mAlphaFunction = null;
                    mUseSecondColor = false;
                }

                /// <summary>
                /// Two-color form. Even when aUseLastColor is false the last color is still stored
                /// and passed on; the flag tells the character whether to use it.
                /// </summary>
                public MakeAfterImage(float aLifeTime, IxnoNix.Core.Color aColor, IxnoNix.Core.Color aLastColor, bool aUseLastColor, float aAlpha, BLEND_MODE aBlend, int aDepth, int aFrequencyInFrames, Interpolation.Function aAlphaFunction)
                {
                    mLifeTime = aLifeTime;
                    mColor = aColor;
                    mLastColor = aLastColor;
                    mAlpha = aAlpha;
                    mBlend = aBlend;
                    mDepth = aDepth;

                    // Converts frames to seconds at 60 frames per second: 6 frames gives 0.1
                    // seconds, 60 gives 1 and 0 gives 0.
                    mFrequency = (1.0f/60.0f) * aFrequencyInFrames;
                    mAlphaFunction = aAlphaFunction;
                    mUseSecondColor = aUseLastColor;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.MakeAfterImage(mLifeTime, mColor, mLastColor, mUseSecondColor, mAlpha, mBlend, mDepth, mFrequency, mAlphaFunction);
                }

                /// <summary>
                /// Prints only the action name, none of its settings.
                /// </summary>
                public override string ToString()
                {
                    return "MakeAfterImage";
                }
            }

            /// <summary>
            /// Plays the stored sound globally. Apply receives the character but does not use it.
            /// </summary>
            public struct PlayGlobalSound : IAction<GameCharacter>
            {
                private Sound mSound;

                public PlayGlobalSound(Sound aSound)
                {
                    this.mSound = aSound;
                }

                public void Apply(GameCharacter aObject)
                {
                    mSound.Play();
                }

                public override string ToString()
                {
                    // Uses the sound's Info text, so a null sound fails here as well as in Apply.
                    return "PlayGlobalSound(" + mSound.Info + ")";
                }
            }

            /// <summary>
            /// Makes the character blink with a color and shader at a given frequency for a given
            /// time.
            /// </summary>
            public struct SetBlink : IAction<GameCharacter>
            {
                Color mColor;
                Shader mBlendMode;
                float mFrequency;
                float mTime;
                public SetBlink(Color aColor, Shader aBlendMode, float aFrequency, float aTime)
                {
                    mColor = aColor;
                    mBlendMode = aBlendMode;
                    mFrequency = aFrequency;
                    mTime = aTime;
                }
                /// <summary>
                /// Sets the blink color, shader and frequency first, then the blink duration, as
                /// two separate character calls.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    aObject.SetBlinkValues(mColor, mBlendMode, mFrequency);
                    aObject.SetBlinkTime(mTime);
                }
                public override string ToString()
                {
                    return "SetBlink(" + mColor + ", " + mBlendMode + ", " + mFrequency + ", " + mTime + ")";
                }
            }

            /// <summary>
            /// Shakes the character, with duration and force held as trigger variables.
            /// </summary>
            public struct SetShake : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mShakeTime;
                private ITriggerVariable<float> mShakeForce;

                /// <summary>
                /// Literal form. Both numbers are wrapped in TriggerVariableNumber, so both
                /// constructors share the same Apply path.
                /// </summary>
                public SetShake(float aShakeTime, int aShakeForce)
                {
                    mShakeForce = new TriggerVariableNumber(aShakeForce);
                    mShakeTime = new TriggerVariableNumber(aShakeTime);
                }

                public SetShake(ITriggerVariable<float> aShakeTime, ITriggerVariable<float> aShakeForce)
                {
                    mShakeTime = aShakeTime;
                    mShakeForce = aShakeForce;
                }

                /// <summary>
                /// Both values are resolved against the character at apply time. The force is cast
                /// to int, which truncates toward zero: 3.7 becomes 3 and -3.7 becomes -3.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    aObject.ShakeTime = mShakeTime.GetValue(aObject);
                    aObject.ShakeForce = (int) mShakeForce.GetValue(aObject);
                }

                public override string ToString()
                {
                    return "SetShake(" + mShakeTime + ", " + mShakeForce + ")";
                }
            }

            /// <summary>
            /// Sets the character's SpritePriority to a fixed integer on every Apply.
            /// </summary>
            public struct SetSpritePriority : IAction<GameCharacter>
            {
                private int mSpritePriority;

                public SetSpritePriority(int aSpritePriority)
                {
                    this.mSpritePriority = aSpritePriority;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SpritePriority = mSpritePriority;
                }

                public override string ToString()
                {
                    return "SetSpritePriority(" + mSpritePriority + ")";
                }
            }
        }
    }
}
