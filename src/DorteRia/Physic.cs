/*
 * Defines physics actions for a GameCharacter: setting, pushing, scaling and limiting velocity,
 * gravity, friction and bounce values, relative moves, facing changes, freeze time, stuck-time
 * reset and turning off animation-driven displacement. Most values are held as number trigger
 * variables and resolved against the character each time Apply runs. Side friction, the bounce
 * values, displacement and freeze time are fixed when the action is built. Only ApplyForceX and
 * VelScaleX multiply by the character's DirectionValue, so the result depends on which way the
 * character faces. Each Apply changes the target character through one call or property write.
 */
#region Using Statements

using System;

using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils.Gameplay;

#endregion

namespace DorteRia
{
    public static partial class Actions
    { 
        public static class Physic
        {
            /// <summary>
            /// Sets X velocity from a number trigger variable resolved at apply time; the four
            /// constructors differ only in how that variable is built.
            /// </summary>
            public struct SetVelX : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelX;

                public SetVelX(float aVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVelX);
                }

                /// <summary>
                /// Hands the text to TriggerVariableNumber, which decides how the string is read.
                /// </summary>
                public SetVelX(string aVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVelX);
                }

                /// <summary>
                /// Passes a variable name together with a default value to TriggerVariableNumber.
                /// </summary>
                public SetVelX(string aVarVelX, float aDefaultVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVarVelX, aDefaultVelX);
                }

                public SetVelX(ITriggerVariable<float> aVarVelX)
                {
                    this.mVelX = aVarVelX;
                }

                public void Apply(GameCharacter aObject)
                {
                    // The value is passed as is, without the DirectionValue factor that
                    // ApplyForceX and VelScaleX use.
                    aObject.SetVelX(mVelX.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetVelX{" + mVelX + "}";
                }
            }

            /// <summary>
            /// Y counterpart of SetVelX, with the same four ways to build the value.
            /// </summary>
            public struct SetVelY : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelY;

                public SetVelY(float aVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVelY);
                }

                public SetVelY(string aVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVelY);
                }

               public SetVelY(string aVarVelY, float aDefaultVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVarVelY, aDefaultVelY);
                }

                public SetVelY(ITriggerVariable<float> aVelY)
                {
                    this.mVelY = aVelY;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetVelY(mVelY.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetVelY{" + mVelY + "}";
                }
            }

            /// <summary>
            /// Z counterpart of SetVelX, with the same four ways to build the value.
            /// </summary>
            public struct SetVelZ : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelZ;

                public SetVelZ(float aVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVelZ);
                }

                public SetVelZ(string aVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVelZ);
                }

                public SetVelZ(string aVarVelZ, float aDefaultVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVarVelZ, aDefaultVelZ);
                }
                
                public SetVelZ(ITriggerVariable<float> aVelZ)
                {
                    this.mVelZ = aVelZ;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetVelZ(mVelZ.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetVelZ{" + mVelZ + "}";
                }
            }

            /// <summary>
            /// Applies a force along X, relative to the way the character faces.
            /// </summary>
            public struct ApplyForceX : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelX;

                public ApplyForceX(float aVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVelX);
                }

                public ApplyForceX(ITriggerVariable<float> aVelX)
                {
                    this.mVelX = aVelX;
                }

                public void Apply(GameCharacter aObject)
                {
                    // The force is multiplied by the character's DirectionValue, so a value of 3
                    // on a character with DirectionValue -1 is applied as -3; the Y and Z parts
                    // are zero.
                    aObject.ApplyForce(mVelX.GetValue(aObject) * aObject.DirectionValue, 0, 0);
                }

                public override string ToString()
                {
                    return "ApplyForceX{" + mVelX + "}";
                }
            }

            public struct ApplyForceY : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelY;

                public ApplyForceY(float aVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVelY);
                }

               public ApplyForceY(ITriggerVariable<float> aVelY)
                {
                    this.mVelY = aVelY;
                }

                public void Apply(GameCharacter aObject)
                {
                    // The Y force is not multiplied by DirectionValue, and the X and Z parts are
                    // zero.
                    aObject.ApplyForce(0, mVelY.GetValue(aObject), 0);
                }

                public override string ToString()
                {
                    return "ApplyForceY{" + mVelY + "}";
                }
            }

            public struct ApplyForceZ : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelZ;


                public ApplyForceZ(float aVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVelZ);
                }

                public ApplyForceZ(ITriggerVariable<float> aVelZ)
                {
                    this.mVelZ = aVelZ;
                }

                public void Apply(GameCharacter aObject)
                {
                    // The Z force is not multiplied by DirectionValue, and the X and Y parts are
                    // zero.
                    aObject.ApplyForce(0, 0, mVelZ.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "ApplyForceZ{" + mVelZ + "}";
                }
            }

            /// <summary>
            /// Holds a plain float, so unlike gravity it cannot come from a trigger variable;
            /// ToString labels it SetFriction.
            /// </summary>
            public struct SetSideFriction : IAction<GameCharacter>
            {
                private float mFriction;

                public SetSideFriction(float aFriction)
                {
                    this.mFriction = aFriction;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SideFriction = mFriction;
                }

                public override string ToString()
                {
                    return "SetFriction{" + mFriction + "}";
                }
            }

            /// <summary>
            /// Sets gravity from a number trigger variable resolved on each Apply.
            /// </summary>
            public struct SetGravity : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mGravity;

                public SetGravity(float aGravity)
                {
                    this.mGravity = new TriggerVariableNumber(aGravity);
                }

                public SetGravity(ITriggerVariable<float> aGravity)
                {
                    this.mGravity = aGravity;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetGravity(mGravity.GetValue(aObject));
                }

                public override string ToString()
                {
                    return "SetGravity{" + mGravity + "}";
                }
            }

            /// <summary>
            /// Replaces all three bounce values at once with a fixed vector.
            /// </summary>
            public struct SetBounceValues : IAction<GameCharacter>
            {
                private Vector3D mBounceValues;
                public SetBounceValues(Vector3D aBounceValues)
                {
                    mBounceValues = aBounceValues;
                }
                public void Apply(GameCharacter aObject)
                {
                    aObject.BounceValues = mBounceValues;
                }
                public override string ToString()
                {
                    return "SetBounceValues{" + mBounceValues + "}";
                }
            }

            public struct SetBounceValueX : IAction<GameCharacter>
            {
                private float mBounceValueX;
                public SetBounceValueX(float aBounceValueX)
                {
                    mBounceValueX = aBounceValueX;
                }
                public void Apply(GameCharacter aObject)
                {
                    // Rebuilds the vector from the character's current Y and Z and the new X, so
                    // only X changes. The Y and Z actions below do the same for their own axis.
                    aObject.BounceValues = new Vector3D(mBounceValueX, aObject.BounceValues.Y, aObject.BounceValues.Z);
                }
                public override string ToString()
                {
                    return "SetBounceValueX{" + mBounceValueX + "}";
                }
            }

            public struct SetBounceValueY : IAction<GameCharacter>
            {
                private float mBounceValueY;
                public SetBounceValueY(float aBounceValueY)
                {
                    mBounceValueY = aBounceValueY;
                }
                public void Apply(GameCharacter aObject)
                {
                    aObject.BounceValues = new Vector3D(aObject.BounceValues.X, mBounceValueY, aObject.BounceValues.Z);
                }
                public override string ToString()
                {
                    return "SetBounceValueY{" + mBounceValueY + "}";
                }
            }

            public struct SetBounceValueZ : IAction<GameCharacter>
            {
                private float mBounceValueZ;
                public SetBounceValueZ(float aBounceValueZ)
                {
                    mBounceValueZ = aBounceValueZ;
                }
                public void Apply(GameCharacter aObject)
                {
                    aObject.BounceValues = new Vector3D(aObject.BounceValues.X, aObject.BounceValues.Y, mBounceValueZ);
                }
                public override string ToString()
                {
                    return "SetBounceValueZ{" + mBounceValueZ + "}";
                }
            }

            /// <summary>
            /// Scales X velocity by a factor resolved on each Apply.
            /// </summary>
            public struct VelScaleX : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelX;

                public VelScaleX(float aVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVelX);
                }

                public VelScaleX(string aVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVelX);
                }                

                public VelScaleX(string aVarVelX, float aDefaultVelX)
                {
                    this.mVelX = new TriggerVariableNumber(aVarVelX, aDefaultVelX);
                }

                public void Apply(GameCharacter aObject)
                {
                    // Multiplies the factor by the current X velocity and by DirectionValue. For
                    // example, a factor of 0.5 with VelX 4 and DirectionValue -1 passes -2 to
                    // SetVelX.
                    aObject.SetVelX(mVelX.GetValue(aObject) * (aObject.VelX * aObject.DirectionValue));
                }

                public override string ToString()
                {
                    return "VelScaleX{" + mVelX + "}";
                }
            }

            /// <summary>
            /// Takes only a literal limit and forwards it to LimitVelX. It has no ToString, so it
            /// prints as its type name.
            /// </summary>
            public struct VelLimitX : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mLimitX;

                public VelLimitX(float aClampX)
                {
                    this.mLimitX = new TriggerVariableNumber(aClampX);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.LimitVelX(mLimitX.GetValue(aObject));
                }

            }


            public struct VelScaleY : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelY;

                public VelScaleY(float aVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVelY);
                }

                public VelScaleY(string aVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVelY);
                }

                public VelScaleY(string aVarVelY, float aDefaultVelY)
                {
                    this.mVelY = new TriggerVariableNumber(aVarVelY, aDefaultVelY);
                }

                public void Apply(GameCharacter aObject)
                {
                    // Multiplies the factor by the current Y velocity, with no facing term: a
                    // factor of 0.5 with VelY -6 gives -3.
                    aObject.SetVelY(mVelY.GetValue(aObject) * (aObject.VelY));
                }

                public override string ToString()
                {
                    return "VelScaleY{" + mVelY + "}";
                }
            }

            public struct VelScaleZ : IAction<GameCharacter>
            {
                private ITriggerVariable<float> mVelZ;

                public VelScaleZ(float aVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVelZ);
                }

                public VelScaleZ(string aVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVelZ);
                }

                public VelScaleZ(string aVarVelZ, float aDefaultVelZ)
                {
                    this.mVelZ = new TriggerVariableNumber(aVarVelZ, aDefaultVelZ);
                }


                public void Apply(GameCharacter aObject)
                {
                    // Multiplies the factor by the current Z velocity, with no facing term, as the
                    // Y version does.
                    aObject.SetVelZ(mVelZ.GetValue(aObject) * (aObject.VelZ));
                }

                public override string ToString()
                {
                    return "VelScaleZ{" + mVelZ + "}";
                }
            }

            /// <summary>
            /// Stores integer offsets as a Vector3D and passes them to MoveToRelative on each
            /// Apply.
            /// </summary>
            public struct DisplaceTo : IAction<GameCharacter>
            {
                private Vector3D mPos;

                public DisplaceTo(int aX, int aY, int aZ)
                {
                    this.mPos = new Vector3D(aX, aY, aZ);
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.MoveToRelative(mPos.X, mPos.Y, mPos.Z);
                }

                public override string ToString()
                {
                    return "DisplaceTo{" + mPos + "}";
                }
            }

            /// <summary>
            /// The override flag defaults to false and is handed to ReverseDirection unchanged.
            /// </summary>
            public struct TurnFacing : IAction<GameCharacter>
            {
                private bool mOverride;

                public TurnFacing(bool aOverride = false)
                {
                    mOverride = aOverride;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.ReverseDirection(mOverride);
                }

                public override string ToString()
                {
                    return "TurnFacing(" + mOverride + ")";
                }
            }

            /// <summary>
            /// Turns the character toward the direction of the named dpad via SetDirectionToDpad.
            /// </summary>
            public struct TurnToDpad : IAction<GameCharacter>
            {
                private String mDpadName;

                public TurnToDpad(String aDpadName)
                {
                    this.mDpadName = aDpadName;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetDirectionToDpad(mDpadName);
                }

                public override string ToString()
                {
                    return "TurnToDpad(" + mDpadName +")";
                }
            }

            /// <summary>
            /// Passes the integer unchanged to SetDirectionByValue.
            /// </summary>
            public struct SetDirection : IAction<GameCharacter>
            {
                private int mDirectionValue;

                public SetDirection(int aDirectionValue)
                {
                    this.mDirectionValue = aDirectionValue;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.SetDirectionByValue(mDirectionValue);
                }

                public override string ToString()
                {
                    return "SeDirection(" + mDirectionValue + ")";
                }
            }

            /// <summary>
            /// Faces the character toward the enemy with the given alias.
            /// </summary>
            public struct FaceToEnemy : IAction<GameCharacter>
            {
                private string mEnemyAlias;

                public FaceToEnemy(string aEnemyAlias)
                {
                    this.mEnemyAlias = aEnemyAlias;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.FaceToEnemy(mEnemyAlias);
                }

                public override string ToString()
                {
                    return "FaceToEnemy(" + mEnemyAlias + ")";
                }
            }

            /// <summary>
            /// Faces the character toward the nearest enemy matching the alias, through a separate
            /// character call.
            /// </summary>
            public struct FaceToNearestEnemy : IAction<GameCharacter>
            {
                private string mEnemyAlias;

                public FaceToNearestEnemy(string aEnemyAlias)
                {
                    this.mEnemyAlias = aEnemyAlias;
                }

                public void Apply(GameCharacter aObject)
                {
                    aObject.FaceToNearestEnemy(mEnemyAlias);
                }

                public override string ToString()
                {
                    return "FaceToNearestEnemy(" + mEnemyAlias + ")";
                }
            }

            public struct SetFreezeTicks : IAction<GameCharacter>
            {
                private float mFreezeTime;

                /// <summary>
                /// Converts ticks to seconds at 60 ticks per second: 30 ticks gives 0.5 seconds and
                /// 0 gives 0.
                /// </summary>
                public SetFreezeTicks(uint aFreezeTicks)
                {
                    mFreezeTime = (1.0f / 60.0f) * aFreezeTicks;
                }

                /// <summary>
                /// Writes the same PauseTime property as Gameplay.SetPauseTime, but from a tick
                /// count fixed at construction.
                /// </summary>
                public void Apply(GameCharacter aObject)
                {
                    aObject.PauseTime = mFreezeTime;
                }

                public override string ToString()
                {
                    // Prints the converted seconds, not the original tick count.
                    return "SetFreezeTicks{" + mFreezeTime + "}";
                }
            }

            public struct ResetStuckTime : IAction<GameCharacter>
            {
                public void Apply(GameCharacter aObject)
                {
                    // Zeroes all three axes of StuckTime at once.
                    aObject.StuckTime = Vector3D.Zero;
                }

                public override string ToString()
                {
                    return "ResetStuckTime";
                }
            }

            public struct DisableAnimDisplacement : IAction<GameCharacter>
            {
                public void Apply(GameCharacter aObject)
                {
                    // Turns animation displacement off; this action cannot turn it back on.
                    aObject.UseAnimDisplacement = false;
                }

                public override string ToString()
                {
                    return "DisableAnimDisplacement";
                }
            }
        }
    }
}
