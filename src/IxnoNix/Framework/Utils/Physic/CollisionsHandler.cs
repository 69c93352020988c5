using System;
using System.Collections.Generic;
using IxnoNix.Core;
using System.Diagnostics;

namespace IxnoNix.Framework.Utils.Physic
{
	/// <summary>
	/// Administra las collisiones entre ICollisionables bajo X categorías compatibles entre sí,
	/// mediante la comprobación de dos rectángulos AABB
	/// </summary>
	public class CollisionsHandler : IDisposable, IUpdateable
	{
		#region Attributes

		private int mCategories;
		private List<List<int>> mCategoriesInteraction;
		private List<List<ICollisionable>> mColisionableInstances;
		private bool mCloseEntries;

		#endregion

		#region Constructors

		public CollisionsHandler(int aCategories)
		{
			Init(aCategories);
		}

		#endregion

		#region Methods

		#region Default Interface Implementation
		/// <summary>
		/// Category ids run from 0 to aCategories - 1. With zero categories, Update does nothing.
		/// </summary>
		private void Init(int aCategories)
		{
			mCategories = aCategories;
			mCategoriesInteraction = new List<List<int>>(mCategories);
			mColisionableInstances = new List<List<ICollisionable>>(mCategories);
			mCloseEntries = false;
			for (int i = 0; i < mCategories; i++)
			{
				mCategoriesInteraction.Add(new List<int>());
				mColisionableInstances.Add(new List<ICollisionable>());
			}
		}

		/// <summary>
		/// After this, any call that indexes a category throws, because the lists are empty.
		/// </summary>
		public void Dispose()
		{
			mColisionableInstances.Clear();
			mCategoriesInteraction.Clear();
		}

		/// <summary>
		/// Detecta las collisiones entre cada categoría que tenga alguna interación y luego
		/// ejecuta el evento de collisión ICollisionable.OnCollideEvent()
		/// </summary>
		public void Update(float aDt)
		{
			// Si hay ahora alguna collisíon (Que no deberia) arrojara:
			// "deleted from vector, enumerator no longer usable"
			mCloseEntries = true;
			int otroCount = 0;
			for (int myCategory = 0; myCategory < mCategories; myCategory++)
			{
				for (int myCategoryColIndex = 0;
					myCategoryColIndex < mCategoriesInteraction[myCategory].Count;
					myCategoryColIndex++)
				{
					// Despite its name, this holds the id of the interacting category, not a
					// count.
					otroCount = mCategoriesInteraction[myCategory][myCategoryColIndex];

					if (mColisionableInstances[myCategory].Count > 0)
						for (int myInstanceIndex = mColisionableInstances[myCategory].Count - 1;
							myInstanceIndex >= 0; myInstanceIndex--)
						{
							// Instances whose collider is null take no part in this pass but stay
							// registered.
							if (mColisionableInstances[myCategory][myInstanceIndex].GetCollider(this) != null)
								for (int otherInstanceIndex = mColisionableInstances[otroCount].Count - 1;
									otherInstanceIndex >= 0; otherInstanceIndex--)
								{
									// Within one category, a pair is tested only when the other
									// index is lower, so each pair is checked once and an instance
									// is never tested against itself. Across two categories every
									// pair is tested.
									if ((otroCount != myCategory || otherInstanceIndex < myInstanceIndex) &&
										mColisionableInstances[otroCount][otherInstanceIndex].GetCollider(this) != null &&
										mColisionableInstances[myCategory][myInstanceIndex].GetCollider(
										this).IsCollideWith(
										mColisionableInstances[otroCount][otherInstanceIndex].GetCollider(this)))
									{
										// Both sides are notified, each with the other's category
										// id, so one hit raises two events.
										mColisionableInstances[myCategory][myInstanceIndex].OnCollideEvent(this,
											mColisionableInstances[otroCount][otherInstanceIndex],
											otroCount);

										mColisionableInstances[otroCount][otherInstanceIndex].OnCollideEvent(this,
											mColisionableInstances[myCategory][myInstanceIndex],
											myCategory);
									}
								}
						}
				}
			}
		}
		#endregion

		/// <summary>
		/// Agrega una interación entre categorias para detectar colisiones entre ellas
		/// </summary>
		/// <param name="aCategory1">Id de la categoria 1</param>
		/// <param name="aCategory2">Id de la categoria 2</param>
		public void AddInteractionBetween(int aCategory1, int aCategory2)
		{
			// The flag is set by the first Update and never cleared, so every interaction must be
			// added before updating starts.
			if (mCloseEntries)
				throw new Exception("Ya no pueden alterarse las interacciones entre categorias.");

			if (mCategoriesInteraction[aCategory1] == null)
				throw new Exception("No existe la categoria " + aCategory1 + " en " +
					mCategories + "!\nSe debe especificar un numero de categorias correcto.");
			if (mCategoriesInteraction[aCategory2] == null)
				throw new Exception("No existe la categoria " + aCategory2 + " en " +
					mCategories + "!\nSe debe especificar un numero de categorias correcto.");

			// Interactions are stored in one direction only, and the reverse order is rejected
			// too, so each pair of categories is scanned once per Update. A category may be paired
			// with itself.
			if (mCategoriesInteraction[aCategory1].Contains(aCategory2) ||
				mCategoriesInteraction[aCategory2].Contains(aCategory1))
				throw new Exception("Interaccion redundante.\nYa existe esa interaccion, en ese orden o no.");
			else
				mCategoriesInteraction[aCategory1].Add(aCategory2);
		}

		/// <summary>
		/// Agrega una instancia colisionable a una categoria específica para detectar collisiones
		/// con ella
		/// </summary>
		/// <param name="aInstance">Instancia colisionable</param>
		/// <param name="aCategory">Categoría</param>
		public void AddColisionableInstance(ICollisionable aInstance, int aCategory)
		{
			// Duplicates are checked only within one category, so the same instance may be added
			// to several categories.
			if (mColisionableInstances[aCategory].Contains(aInstance))
				throw new Exception("Se intento agregar a la coleccion una misma instancia dos veces.");

			mColisionableInstances[aCategory].Add(aInstance);
		}

		/// <summary>
		/// Elimina una instancia colisionable de una categoria específica
		/// </summary>
		/// <param name="aInstance">Instancia</param>
		/// <param name="aCategory">Categoria</param>
		public void RemoveColisionableInstance(ICollisionable aInstance, int aCategory)
		{
			if (!mColisionableInstances[aCategory].Contains(aInstance))
				throw new Exception("No existe la instancia " + aInstance + " en la lista.");

			mColisionableInstances[aCategory].Remove(aInstance);
		}

		/// <summary>
		/// Retorna el primer ICollisionable que encuentre en la categoria especificada
		/// </summary>
		/// <param name="aCategory">Categoria que se esta buscando</param>
		/// <returns></returns>
		public ICollisionable GetFirst(int aCategory)
		{
			if (mColisionableInstances[aCategory] == null)
				throw new Exception("No existe la categoria " + aCategory + " en " +
					mCategories + "!\nSe debe especificar un numero de categorias correcto.");

			return (mColisionableInstances[aCategory].Count > 0) ? mColisionableInstances[aCategory][0] : null;
		}

		/// <summary>
		/// Retorna la cantidad de ICollisionable's que hay en la categoría especificada
		/// </summary>
		/// <param name="aCategory">Categoria</param>
		public int GetCount(int aCategory)
		{
			return mColisionableInstances[aCategory].Count;
		}

		/// <summary>
		/// Retorna una copia de todos los elementos que hay en la categoria
		/// </summary>
		/// <param name="aCategory">Categoria</param>
		/// <returns></returns>
		public ICollisionable[] GetCategory(int aCategory)
		{
			// The array is a snapshot, so later adds and removals do not change it.
			return mColisionableInstances[aCategory].ToArray();
		}
		
		public ICollisionable GetNearest(Vector2D aPos, int aOtherCategory)
		{
			ICollisionable result = null;
			float minDist = float.MaxValue;
			float dist = 0;

			foreach (ICollisionable colIns in mColisionableInstances[aOtherCategory])
			{
				if (colIns.GetCollider(this) == null)
					continue;
				// Distance is measured to the collider's Pos. On equal distances, the earliest
				// instance in the list wins.
				dist = Vector2D.Distance(aPos, colIns.GetCollider(this).Pos);
				if (dist < minDist)
				{
					minDist = dist;
					result = colIns;
				}
			}

			// This is null when the category is empty or when no instance has a collider.
			return result;
		}


		/// <summary>
		/// Outside DEBUG builds, calls to this method are removed along with their arguments.
		/// </summary>
		[Conditional("DEBUG")]
		private void CheckCategory(int aCategory)
		{
			if (mColisionableInstances[aCategory] == null)
				throw new Exception("No existe la categoria " + aCategory + ".");
		}

		#endregion
	}
}
