using System;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Physic
{
	/// <summary>
	/// Partícula de movimiento con roso, gravedad, velocidad máxima, aceleración y masa
	/// </summary>
	public class Particle : IUpdateable, I3DPositionable, IResetable
	{
		#region Attributes

		/// <summary>
		/// Forces accumulate between updates and are consumed by the next Update, which integrates
		/// position and velocity.
		/// </summary>
		private Vector3D mPos;
		private Vector3D mPrevPos;
		private Vector3D mVel;
		private Vector3D mG;
		private Vector3D mNetForce;
		private float mFriction;
		private float mInverseMass;
		private float mMaxSpeed;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public Particle()
		{
			// Defaults are zero vectors, no friction and mass 1. Reset restores these same values.
			Create(new Vector3D(), new Vector3D(), new Vector3D(), 0, 1, 1.7014117e+38f);
		}

		#endregion

		#region Methods
		#region Default Interface Implementation
		/// <summary>
		/// Inicializador por defecto
		/// </summary>
		/// <param name="aPos">Posición incial</param>
		/// <param name="aVel">Velocidad inicial</param>
		/// <param name="aG">Gravedad</param>
		/// <param name="aFriction">Friccion</param>
		/// <param name="aMass">Masa</param>
		/// <param name="aMaxSpeed">Velocidad maxima</param>
		private void Create(Vector3D aPos, Vector3D aVel, Vector3D aG, float aFriction,
			float aMass, float aMaxSpeed)
		{
			mPos = aPos;
			mVel = aVel;
			mMaxSpeed = aMaxSpeed;
			mG = aG;
			mNetForce = new Vector3D();
			// These are set through the properties so the non-negative friction clamp and the
			// inverse mass apply.
			Friction = aFriction;
			Mass = aMass;
		}
		public void Reset()
		{
			Create(Vector3D.Zero, Vector3D.Zero, Vector3D.Zero, 0, 1, 1.7014117e+38f);
		}


		/// <summary>
		/// Trunca un vector al valor máximo respetando la dirección
		/// </summary>
		/// <param name="aDisp"></param>
		/// <param name="aMag"></param>
		/// <returns></returns>
		private Vector3D Truncate(Vector3D aDisp, float aMag)
		{
			// Squared lengths avoid a square root unless clamping is needed. A zero vector is
			// returned unchanged, so nothing divides by zero. For example, (3, 4) with limit 2 is
			// scaled by 2/5 to (1.2, 1.6).
			float mag2 = aDisp.LengthSquared();

			if (mag2 > aMag * aMag)
			{
				float mag = (float)(aMag / Math.Sqrt(mag2));
				aDisp *= mag;
			}

			return aDisp;
		}


		/// <summary>
		/// Actualiza fisica de esta partícula
		/// </summary>
		public virtual void Update(float aDt)
		{
			// This is saved before any change, so GetPreviousPos gives the position from the start
			// of this step.
			mPrevPos = mPos;

			// Calcular aceleración - Newtons' Second Law
			Vector3D acceleration = mNetForce * mInverseMass + mG;
			// Forces last one step only and must be reapplied before every Update. Gravity is
			// added after the mass scaling, so it accelerates all masses alike.
			mNetForce = Vector3D.Zero;

			// Actualizar posición
			Vector3D disp = acceleration * 0.5f * aDt * aDt;
			disp += mVel * aDt;
			// The move uses the velocity from before this step and is capped at MaxSpeed times dt.
			// A MaxSpeed of zero freezes the particle.
			disp = Truncate(disp, mMaxSpeed * aDt);
			mPos += disp;

			// Update velocity.
			mVel += acceleration * aDt;

			// Put on the brakes.
			float frictionAmount = mFriction * aDt;
			// Friction removes a fixed amount of speed per step. When the speed is at most that
			// amount the velocity snaps to zero instead of reversing, which also keeps Normalize
			// off a zero vector. For example, friction 10 with dt 0.1 removes 1, so speed 3
			// becomes 2 and speed 0.8 becomes 0.
			if (mVel.LengthSquared() > frictionAmount * frictionAmount)
			{
				Vector3D frictionVelMod = mVel;
				frictionVelMod.Normalize();
				mVel += frictionVelMod * -frictionAmount;
				// Clamp velocity to max speed.
				mVel = Truncate(mVel, mMaxSpeed);
			}
			else
			{
				mVel = Vector3D.Zero;
			}

		}
		#endregion

		#region Accesors

		#region Position

		/// <summary>
		/// Establece la posición de la partícula.
		/// </summary>
		/// <param name="aPos">Nueva posición</param>
		public void SetPos(Vector3D aPos)
		{
			mPos = aPos;
		}


		/// <summary>
		/// Only X and Y change and Z is kept. Setting the position never updates the previous
		/// position.
		/// </summary>
		public void SetPos(Vector2D aPos)
		{
			mPos.X = aPos.X;
			mPos.Y = aPos.Y;
		}


		public void SetPos(float aX, float aY)
		{
			mPos.X = aX;
			mPos.Y = aY;
		}


		public void SetPos(float aX, float aY, float aZ)
		{
			mPos.X = aX;
			mPos.Y = aY;
			mPos.Z = aZ;
		}



		/// <summary>
		/// Obtiene la posición de esta partícula
		/// </summary>
		public Vector3D GetPos()
		{
			return mPos;
		}


		public Vector2D GetPos2D()
		{
			return new Vector2D(mPos.X, mPos.Y);
		}


		public float X
		{
			get
			{
				return mPos.X;
			}
			set
			{
				mPos.X = value;
			}
		}


		public float Y
		{
			get
			{
				return mPos.Y;
			}
			set
			{
				mPos.Y = value;
			}
		}


		public float Z
		{
			get
			{
				return mPos.Z;
			}
			set
			{
				mPos.Z = value;
			}
		}



		public Vector3D GetPreviousPos()
		{
			return mPrevPos;
		}

		public Vector2D GetPreviousPos2D()
		{
			return new Vector2D(mPrevPos.X, mPrevPos.Y);
		}

		public float PreviousX
		{
			get { return mPrevPos.X; }
			set { mPrevPos.X = value; }
		}

		public float PreviousY
		{
			get { return mPrevPos.Y; }
			set { mPrevPos.Y = value; }
		}

		public float PreviousZ
		{
			get { return mPrevPos.Z; }
			set { mPrevPos.Z = value; }
		}


		#endregion

		#region Velocity


		/// <summary>
		/// Establece la velocidad de la partícula eliminando la velocidad actual.
		/// </summary>
		/// <param name="aVel">Velocidad</param>
		public void SetVel(Vector2D aVel)
		{
			// This clears the whole accumulated force, so forces applied before this call have no
			// effect on the next Update.
			mVel.X = aVel.X;
			mVel.Y = aVel.Y;
			mVel.Z = 0;
			mVel = Truncate(mVel, mMaxSpeed);
			// cancelar fuerzas
			mNetForce.Set(0, 0, 0);
		}

		public void SetVel(Vector3D aVel)
		{
			mVel = Truncate(aVel, mMaxSpeed);
			mNetForce.Set(0, 0, 0);
		}

		public void SetVel(float aVelX, float aVelY)
		{
			mVel.X = aVelX;
			mVel.Y = aVelY;
			mVel.Z = 0;
			mVel = Truncate(mVel, mMaxSpeed);
			mNetForce.Set(0, 0, 0);
		}

		public void SetVel(float aVelX, float aVelY, float aVelZ)
		{
			mVel.X = aVelX;
			mVel.Y = aVelY;
			mVel.Z = aVelZ;
			mVel = Truncate(mVel, mMaxSpeed);

			// cancelar fuerzas
			mNetForce.Set(0, 0, 0);
		}


		/// <summary>
		/// Obtiene la velocidad de la partícula
		/// </summary>
		public Vector3D GetVel()
		{
			return mVel;
		}

		public Vector2D GetVel2D()
		{
			return new Vector2D(mVel.X, mVel.Y);
		}

		public float VelX
		{
			get
			{
				return mVel.X;
			}
			set
			{
				// Only the matching force component is cleared, unlike the SetVel overloads.
				mVel.X = value;
				mVel = Truncate(mVel, mMaxSpeed);
				mNetForce.X = 0;
			}
		}

		public float VelY
		{
			get
			{
				return mVel.Y;
			}
			set
			{
				mVel.Y = value;
				mVel = Truncate(mVel, mMaxSpeed);
				mNetForce.Y = 0;
			}
		}

		public float VelZ
		{
			get
			{
				return mVel.Z;
			}
			set
			{
				mVel.Z = value;
				mVel = Truncate(mVel, mMaxSpeed);
				mNetForce.Z = 0;
			}
		}



		#endregion

		#region Gravity

		public void SetGravity(Vector2D aGravity)
		{
			mG.X = aGravity.X;
			mG.Y = aGravity.Y;
			mG.Z = 0;
		}

		public void SetGravity(Vector3D aGravity)
		{
			mG = aGravity;
		}

		public void SetGravity(float aGravity)
		{
			// A single value is taken as gravity along Y only.
			mG.X = 0;
			mG.Y = aGravity;
			mG.Z = 0;
		}

		public void SetGravity(float aGravX, float aGravY)
		{
			mG.X = aGravX;
			mG.Y = aGravY;
			mG.Z = 0;
		}

		public void SetGravity(float aGravX, float aGravY, float aGravZ)
		{
			mG.X = aGravX;
			mG.Y = aGravY;
			mG.Z = aGravZ;
		}


		public Vector3D GetGravity()
		{
			return mG;
		}

		public Vector2D GetGravity2D()
		{
			return new Vector2D(mG.X, mG.Y);
		}

		public float GravityX
		{
			get
			{
				return mG.X;
			}
			set
			{
				mG.X = value;
			}
		}

		public float GravityY
		{
			get
			{
				return mG.Y;
			}
			set
			{
				mG.Y = value;
			}
		}

		public float GravityZ
		{
			get
			{
				return mG.Z;
			}
			set
			{
				mG.Z = value;
			}
		}

		#endregion

		#region Friction

		public float Friction
		{
			get
			{
				return mFriction;
			}
			set
			{
				mFriction = Math.Max(0, value);
			}
		}

		#endregion

		#region Mass

		public float Mass
		{
			get
			{
				// Mass is stored inverted so Update multiplies instead of dividing. A non-positive
				// inverse reads back as float.MaxValue.
				if (mInverseMass > 0)
				{
					return 1 / mInverseMass;
				}
				else
				{
					return float.MaxValue;
				}
			}
			set
			{
				mInverseMass = 1.0f / Math.Max(float.MinValue, value);
			}
		}

		#endregion

		#region Max Speed

		public float MaxSpeed
		{
			get
			{
				return mMaxSpeed;
			}
			set
			{
				mMaxSpeed = Math.Max(0, value);
			}
		}

		#endregion

		#region Forces

		/// <summary>
		/// Incremente a la fuerza el vector en cuestión
		/// </summary>
		public void ApplyForce(Vector2D aForce)
		{
			// The 2D overloads leave the Z force unchanged.
			mNetForce.X += aForce.X;
			mNetForce.Y += aForce.Y;
		}

		/// <summary>
		/// Incremente a la fuerza el vector en cuestión
		/// </summary>
		public void ApplyForce(Vector3D aForce)
		{
			mNetForce += aForce;
		}

		/// <summary>
		/// Incremente a la fuerza el vector en cuestión
		/// </summary>
		public void ApplyForce(float aForceX, float aForceY)
		{
			mNetForce.X += aForceX;
			mNetForce.Y += aForceY;
		}

		/// <summary>
		/// Incremente a la fuerza incremente el vector en cuestión
		/// </summary>
		public void ApplyForce(float aForceX, float aForceY, float aForceZ)
		{
			mNetForce.X += aForceX;
			mNetForce.Y += aForceY;
			mNetForce.Z += aForceZ;
		}
		#endregion
		#endregion
		#endregion
	}
}
