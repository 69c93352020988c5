/*
 * Wraps a drawing surface that App.Display creates at the constructor's size when the asset loads,
 * and that is released when the asset is disposed. Every IDrawableSurface member forwards to that
 * inner surface, so none of them can be used before OnLoad has run or after OnDispose has cleared
 * the reference. ResetSettings puts the matrix, color, smoothing and blend mode back to their
 * starting values.
 */
using System;

using IxnoNix.Core;

namespace IxnoNix.Framework {
	public class Surface : Asset, IDrawableSurface {
		/// <summary>
		/// Inner surface that every member forwards to; it is null until OnLoad and null again
		/// after OnDispose.
		/// </summary>
		private IDrawableSurface mSurface;

		/// <summary>
		/// Requested size, kept only for OnLoad; Width and Height report the inner surface instead.
		/// </summary>
		private int mCreatedWidth;
		private int mCreatedHeight;

		public Surface(int aWidth, int aHeight) {
			mCreatedWidth = aWidth;
			mCreatedHeight = aHeight;
		}

		/// <summary>
		/// Loading twice throws instead of replacing the first inner surface.
		/// </summary>
		protected override void OnLoad() {
			if (mSurface != null) {
				throw new Exception("The Surface already has been loaded.");
			}
			mSurface = App.Display.CreateSurface(mCreatedWidth, mCreatedHeight);
		}

		protected override void OnDispose() {
			mSurface.Dispose();
			mSurface = null;
		}
		
		/// <summary>
		/// Leaves ClipRect and Shader untouched. Only the matrix, tint color, smoothing and blend
		/// mode go back to identity, white, off and normal.
		/// </summary>
		public void ResetSettings() {
			ResetMatrix();
			Color = Palette.WHITE;
			Smoothing = false;
			BlendMode = BLEND_MODE.NORMAL;
		}

		#region IDrawableSurface

		//state
		public int Width {
			get { return mSurface.Width; }
		}

		public int Height {
			get { return mSurface.Height; }
		}

		public Rectangle FullRect {
			get { return mSurface.FullRect; }
		}

		public Rectangle ClipRect {
			get { return mSurface.ClipRect; }
			set { mSurface.ClipRect = value; }
		}


		/// <summary>
		/// Clears to fully transparent, not to the current Color.
		/// </summary>
		public void Clear() {
			mSurface.Clear(Palette.TRANSPARENT);
		}

		public void Clear(Color aColor) {
			mSurface.Clear(aColor);
		}


		//matrix
		public void ResetMatrix() {
			mSurface.ResetMatrix();
		}

		public object GetMatrix() {
			return mSurface.GetMatrix();
		}

		public void SetMatrix(object aMatrixObj) {
			mSurface.SetMatrix(aMatrixObj);
		}

		public void ApplyMatrixTransformation(Transformation aTransformation) {
			mSurface.ApplyMatrixTransformation(aTransformation);
		}



		//color & style
		public Color Color {
			get { return mSurface.Color; }
			set { mSurface.Color = value; }
		}

		public BLEND_MODE BlendMode {
			get { return mSurface.BlendMode; }
			set { mSurface.BlendMode = value; }
		}

		public bool Smoothing {
			get { return mSurface.Smoothing; }
			set { mSurface.Smoothing = value; }
		}


		//drawing
		public void Draw(IBitmap aBitmap, Rectangle aSourceRect, Transformation aTransformation, Vector2D aAxis) {
			mSurface.Draw(aBitmap, aSourceRect, aTransformation, aAxis);
		}

		public void DrawVertexs(IBitmap aBitmap, PrimitiveType aPrimitiveType, TextureAddressingMode aTextureAddressingMode, params Vertex2D[] aVertexs) {
			mSurface.DrawVertexs(aBitmap, aPrimitiveType, aTextureAddressingMode, aVertexs);
		}

		public IBitmap GetBitmap() {
			return mSurface.GetBitmap();
		}


		public void Renderize() {
			mSurface.Renderize();
		}

		public IDrawableSurface GetBaseSurface() {
			return mSurface.GetBaseSurface();
		}


		public int LastDrawCallsCount {
			get { return mSurface.LastDrawCallsCount; }
		}

		public IShader Shader {
			get { return mSurface.Shader; }
			set { mSurface.Shader = value; }
		}


		#endregion
	}
}
