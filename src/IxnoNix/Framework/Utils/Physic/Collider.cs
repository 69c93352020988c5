using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Physic
{
	/// <summary>
	/// Llamar siempre al método Dispose al destruir una instancia (Sobrecargado). <para />
	/// Es una colección de rectángulos de collision para chequear collisiones entre
	/// los mismos.
	/// </summary>
	public class Collider : IDisposable
	{
		#region Attributes

		/// <summary>
		/// We need to store them if all the objects have a collider setted in their Draw
		/// because we want always to update the collider with the position in his Update
		/// </summary>
		private Vector2D pos;
		private Vector2D scale;
		private Rectangle[] mRectangleList;

		#endregion

		#region Properties

		public Vector2D Pos
		{
			get { return pos; }
			set { pos = value; }
		}
		public Vector2D Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		#endregion

		#region Constructors

		#region Default
		public Collider()
		{
			Init(Vector2D.Zero, new Rectangle[0]);
		}
		public Collider(Vector2D aPos)
		{
			Init(aPos, new Rectangle[0]);
		}
		public Collider(List<Rectangle> aRectangleList)
		{
			Init(Vector2D.Zero, aRectangleList);
		}
		#endregion

		#region Optimized

		/// <summary>
		/// This bypasses Init and stores the rectangle directly. An empty rectangle leaves the
		/// collider with no rectangles, so it never collides.
		/// </summary>
		public Collider(Rectangle aRectangle)
		{
			pos = Vector2D.Zero;
			scale = Vector2D.One;

			SetCollisionData(aRectangle);
		}
		/// <summary>
		/// The rectangle is centred on the local origin: halves 8 and 4 give a rectangle at (-8,
		/// -4) sized 16 by 8.
		/// </summary>
		public Collider(int aHalfX, int aHalfY)
		{
			pos = Vector2D.Zero;
			scale = Vector2D.One;

			SetCollisionData(new Rectangle(-aHalfX, -aHalfY, aHalfX * 2, aHalfY * 2));
		}

		#endregion

		#endregion

		#region Methods

		#region Default Interface Implementation
		/// <summary>
		/// A null list throws at ToArray, so the null branch of SetCollisionData is not reached
		/// from the constructors.
		/// </summary>
		private void Init(Vector2D aPos, IEnumerable<Rectangle> aRectangleList)
		{
			pos = aPos;
			scale = Vector2D.One;
			mRectangleList = aRectangleList.ToArray();
			SetCollisionData(aRectangleList);
		}
		/// <summary>
		/// After Dispose the list is null, so collision queries return false or Empty and Draw does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			mRectangleList = null;
		}
		#endregion
		/// <summary>
		/// Retorna true si: <para />
		/// Los rectangulos se tocán entre si. <para />
		/// Devuelve false aún si los rectángulos están vacíos.
		/// </summary>
		/// <param name="aOther"></param>
		/// <returns></returns>
		public bool IsCollideWith(Collider aOther)
		{
			// Each pair is compared in world space and the first overlap decides. The cost is at
			// most the product of both list sizes.
			if (mRectangleList != null && aOther.mRectangleList != null &&
				mRectangleList.Count() > 0 && aOther.mRectangleList.Count() > 0)
			{
				foreach (Rectangle rect in mRectangleList)
				{
					Rectangle r = GetRealRectangle(rect);

					foreach (Rectangle otherRect in aOther.mRectangleList)
					{
						Rectangle rOther = aOther.GetRealRectangle(otherRect);

						if (r.Intersects(rOther))
							return true;
					}
				}
			}

			return false;
		}
		/// <summary>
		/// Retorna el rectángulo de intersección entre estos dos Collider, en el primer encuentro. <para />
		/// Devuelve Empty si hay un error o Collider no colisionan.
		/// </summary>
		/// <param name="aOther"></param>
		/// <returns></returns>
		public Rectangle GetIntersectionRectagle(Collider aOther)
		{
			if (this.mRectangleList == null || aOther.mRectangleList == null)
				return Rectangle.Empty;

			if (this.mRectangleList.Count() > 0 && aOther.mRectangleList.Count() > 0)
			{
				// Pairs are visited in list order, so with several overlaps only the first pair's
				// intersection is returned.
				foreach (Rectangle rect in this.mRectangleList)
				{
					Rectangle r = GetRealRectangle(rect);

					foreach (Rectangle otherRect in aOther.mRectangleList)
					{
						Rectangle rOther = aOther.GetRealRectangle(otherRect);

						if (r.Intersects(rOther))
						{
							Rectangle result = Rectangle.Intersects(r, rOther);
							return result;
						}
					}
				}
			}

			return Rectangle.Empty;
		}

		/// <summary>
		/// Sizes scale by the absolute scale and are rounded, while a negative scale mirrors the
		/// position about the local origin. With scale 1 and Pos.X 100, X -10 width 20 gives X 90.
		/// With scale -1 and Pos 0, X 0 width 20 gives X -20 width 20.
		/// </summary>
		private Rectangle GetRealRectangle(Rectangle aRect)
		{
			double twidth  = Math.Round(aRect.Width  * Math.Abs(scale.X));
			double theight = Math.Round(aRect.Height * Math.Abs(scale.Y));

			int tx = (int)Math.Floor((aRect.X + twidth / 2)   * scale.X + pos.X - twidth / 2);
			int ty = (int)Math.Floor((aRect.Y + theight / 2 ) * scale.Y + pos.Y - theight / 2);

			return new Rectangle(tx, ty, (int)Math.Floor(twidth), (int)Math.Floor(theight));
		}

		/// <summary>
		/// Establece el rectángulo de collision del componente
		/// </summary>
		/// <param name="aRectangleList"></param>
		public void SetCollisionData(IEnumerable<Rectangle> aRectangleList)
		{
			if (aRectangleList == null)
			{
				mRectangleList = null;
				return;
			}
			mRectangleList = aRectangleList.ToArray();
		}

		/// <summary>
		/// Establece el rectángulo de collisión del componente a uno particular,
		/// tomando la posición en x e y desde el centro, respetando su width y height
		/// </summary>
		/// <param name="aRectangle"></param>
		public void SetCollisionData(Rectangle aRectangle)
		{
			// An empty rectangle clears the collider rather than being stored.
			if (!(aRectangle.IsEmpty))
			{
				mRectangleList = new Rectangle[1] { aRectangle };
			}
			else
				ClearCollision();
		}

		/// <summary>
		/// Establece un rectángulo de collisión del component a uno particular,
		/// tomando la posición desde el centro, respetando su width y height
		/// </summary>
		public void SetCollisionData(int aHalfX, int aHalfY)
		{
			// There is no emptiness check here: zero halves store a zero-size rectangle, unlike
			// the Rectangle overload.
			mRectangleList = new Rectangle[1] 
			{
				new Rectangle(-aHalfX, -aHalfY, aHalfX * 2, aHalfY * 2)
			};
		}

		/// <summary>
		/// Elimina el collider
		/// </summary>
		public void ClearCollision()
		{
			mRectangleList = null;
		}

		/// <summary>
		/// Retorna el rectángulo de colisión global, el que encierra a todos los hijos.
		/// </summary>
		/// <returns></returns>
		public Rectangle GetGlobalRectangle()
		{
			if (mRectangleList == null)
				return Rectangle.Empty;
			else if (mRectangleList.Count() > 0)
			{
				if (mRectangleList.Count() == 1)
					return GetRealRectangle(mRectangleList[0]);

				// The union is built in local space and mapped once, so Scale and Pos apply to the
				// bounding box as a whole.
				Rectangle result = new Rectangle(
							mRectangleList[0].X,
							mRectangleList[0].Y,
							mRectangleList[0].Width,
							mRectangleList[0].Height);
				for (int i = 1; i < mRectangleList.Count(); i++)
				{
					result = Rectangle.Union(result, mRectangleList[i]);
				}

				return GetRealRectangle(result);
			}
			else
				return Rectangle.Empty;
		}

		public void Draw(Painter aPainter, int aOffsetX, int aOffsetY,
			Color aFillColor, Color aLineColor, float aAlpha)
		{
			if (mRectangleList == null)
				return;

			for (int i = 0; i < mRectangleList.Count(); i++)
			{
				var rect = GetRealRectangle(mRectangleList[i]);
				// Offsets are added after the mapping, so they shift the drawing regardless of
				// Scale.
				rect.X += aOffsetX;
				rect.Y += aOffsetY;
				aPainter.DrawRectangleWithOutline(rect, aFillColor, aLineColor, aAlpha);
			}
		}

		#endregion
	}
}
