/*
 * A value type that holds a 2D position, a per-axis scale and a rotation, which the drawing code
 * takes as one parameter. Every Create overload starts from Default, so any part it doesn't set
 * stays at zero offset, unit scale and no rotation.
 */
namespace IxnoNix.Framework {
	public struct Transformation {
		private IxnoNix.Core.Vector2D position;
		private IxnoNix.Core.Vector2D scale;
		private float rotation;

		public IxnoNix.Core.Vector2D Position {
			get { return position; }
			set { position = value; }
		}
		public float X {
			get { return position.X; }
			set { position.X = value; }
		}
		public float Y {
			get { return position.Y; }
			set { position.Y = value; }
		}

		public IxnoNix.Core.Vector2D Scale {
			get { return scale; }
			set { scale = value; }
		}
		public float ScaleX {
			get { return scale.X; }
			set { scale.X = value; }
		}
		public float ScaleY {
			get { return scale.Y; }
			set { scale.Y = value; }
		}

		public float Rotation {
			get { return rotation; }
			set { rotation = value; }
		}

		/// <summary>
		/// Starts from Default instead of new Transformation() because the zeroed struct would not
		/// carry Vector2D.One as its scale.
		/// </summary>
		public static Transformation Create(int aX, int aY) {
			Transformation ret = Default;
			ret.X = aX;
			ret.Y = aY;
			return ret;
		}
		public static Transformation Create(int aX, int aY, float aScaleX, float aScaleY) {
			Transformation ret = Default;
			ret.X = aX;
			ret.Y = aY;
			ret.ScaleX = aScaleX;
			ret.ScaleY = aScaleY;
			return ret;
		}
		public static Transformation Create(int aX, int aY, float aScaleX, float aScaleY, float aRotation) {
			Transformation ret = Default;
			ret.X = aX;
			ret.Y = aY;
			ret.ScaleX = aScaleX;
			ret.ScaleY = aScaleY;
			ret.Rotation = aRotation;
			return ret;
		}
		public static Transformation Create(float aX, float aY, float aScaleX, float aScaleY, float aRotation) {
			Transformation ret = Default;
			ret.X = aX;
			ret.Y = aY;
			ret.ScaleX = aScaleX;
			ret.ScaleY = aScaleY;
			ret.Rotation = aRotation;
			return ret;
		}
		public static Transformation Create(IxnoNix.Core.Vector2D aPos) {
			Transformation ret = Default;
			ret.position = aPos;
			return ret;
		}

		public static Transformation Default {
			get {
				return new Transformation() {
					position = Core.Vector2D.Zero,
					scale = Core.Vector2D.One,
					rotation = 0
				};
			}
		}
		/// <summary>
		/// Negates position and rotation and divides One by scale. For example, position (10, -4)
		/// with rotation 30 gives (-10, 4) and -30. Each part is inverted on its own, and all three
		/// fields are set, so nothing from the zeroed start value remains.
		/// </summary>
		public Transformation Reverse {
			get {
				Transformation ret = new Transformation();
				ret.position = position * -1;
				ret.scale = Core.Vector2D.One.Divide(scale);
				ret.rotation = -rotation;
				return ret;
			}
		}
	}
}
