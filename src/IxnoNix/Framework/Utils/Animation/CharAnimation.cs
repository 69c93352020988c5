/*
 * Defines a character animation whose frames each hold a list of sprites plus timing, priority,
 * displacement, flags and named rectangle sets, and draws those frames through a Painter. A
 * sprite's Type either picks its image library from a dictionary or filters which sprites are
 * drawn. OptimizeFrames can resolve the images of one sprite type once and cache them on the
 * sprites, so that DrawOptimized and DrawSingle skip the library lookup. Every draw path places a
 * sprite the same way: it scales the offset by the caller's scale and reverses the rotation when
 * exactly one axis is mirrored.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Core;

namespace IxnoNix.Framework.Utils.Animation {
	public class CharAnimation : Animation<CharAnimation.Frame>, IDisposable, INameable {
		public class Frame : IFrame, IDisposable {
			public class Sprite {
				private string mType;
				private string mImageKey;
				private int mOffsetX;
				private int mOffsetY;
				private float mScaleX;
				private float mScaleY;
				private float mRotation;
				private float mAlpha;

				public string Type {
					get { return mType; }
					set { mType = value; }
				}
				public string Image {
					get { return mImageKey; }
					set { mImageKey = value; }
				}
				private int mIndexedType = -1;
				public int IndexedType {
					get { return mIndexedType; }
					set { mIndexedType = value; }
				}
				/// <summary>
				/// Integer image id that the combo Draw uses instead of Image when the frame is
				/// Indexed; it is -1 until set.
				/// </summary>
				private int mIndexedImageKey = -1;
				public int IndexedImage {
					get { return mIndexedImageKey; }
					set { mIndexedImageKey = value; }
				}
				/// <summary>
				/// Filled by OptimizeSprites; Optimized marks that this cached image should be
				/// used.
				/// </summary>
				public Image OptimizedImage { get; set; }
				public bool Optimized { get; set; }
				public int OffsetX {
					get { return mOffsetX; }
					set { mOffsetX = value; }
				}
				public int OffsetY {
					get { return mOffsetY; }
					set { mOffsetY = value; }
				}
				public float ScaleX {
					get { return mScaleX; }
					set { mScaleX = value; }
				}
				public float ScaleY {
					get { return mScaleY; }
					set { mScaleY = value; }
				}
				public float Rotation {
					get { return mRotation; }
					set { mRotation = value; }
				}
				public float Alpha {
					get { return mAlpha; }
					set { mAlpha = value; }
				}
			}

			private List<Sprite> mSprites = new List<Sprite>();

			/// <summary>
			/// Animator multiplies this by 1/Fps to get how long the frame lasts.
			/// </summary>
			private int mDuration;
			private int mPriority;
			private int mDisplacementX;
			private int mDisplacementY;

			private bool mIndexed;

			private List<string> mFlags = new List<string>();
			private Dictionary<string, Rectangle[]> mRects = new Dictionary<string, Rectangle[]>();

			public int Duration {
				get { return mDuration; }
				set { mDuration = value; }
			}
			public int Priority {
				get { return mPriority; }
				set { mPriority = value; }
			}

			public int DisplacementX {
				get { return mDisplacementX; }
				set { mDisplacementX = value; }
			}
			public int DisplacementY {
				get { return mDisplacementY; }
				set { mDisplacementY = value; }
			}

			public bool Indexed {
				get { return mIndexed; }
				set { mIndexed = value; }
			}

			public List<Sprite> Sprites {
				get { return mSprites; }
			}
			public List<string> Flags {
				get { return mFlags; }
			}
			public Dictionary<string, Rectangle[]> Rects {
				get { return mRects; }
			}

			/// <summary>
			/// Returns null, not an empty array, when no rectangles are stored for aType.
			/// </summary>
			public Rectangle[] GetRectangles(string aType) {
				if (Rects.ContainsKey(aType)) {
					return Rects[aType];
				}
				return null;
			}
			/// <summary>
			/// The collections are set to null, so the frame cannot be used after Dispose.
			/// </summary>
			public void Dispose() {
				this.mSprites.Clear();
				this.mSprites = null;
				this.mFlags.Clear();
				this.mFlags = null;
				this.mRects.Clear();
				this.mRects = null;
			}

			/// <summary>
			/// Only sprites of aSprType are resolved. A missing key prints a warning and leaves
			/// that sprite unoptimized, so DrawSingle falls back to a library lookup and
			/// DrawOptimized skips it.
			/// </summary>
			public void OptimizeSprites(string aSprType, ImageLibrary aImgLibrary) {
				foreach (Sprite spr in mSprites) {
					if (spr.Type == aSprType) {
						Image img = null;
						if (aImgLibrary.TryGetImage(spr.Image, out img)) {
							spr.OptimizedImage = img;
							spr.Optimized = true;
						} else {
							System.Console.WriteLine("WARNING: Inexistent sprite key{\"" + spr.Image + "\"}.");
						}
					}
				}
			}
			/// <summary>
			/// The integer directions act as scales, so -1 mirrors the sprite on that axis and 1
			/// draws it as is, in white and fully opaque.
			/// </summary>
			public void DrawSingle(Painter aPainter, int aX, int aY, int aDirH, int aDirV, string aSprType, ImageLibrary aImgLibrary) {
				DrawSingle(aPainter, aX, aY, aDirH, aDirV, Color.White, 1.0f, aSprType, aImgLibrary);
			}
			public void DrawSingle(Painter aPainter, int aX, int aY, int aDirH, int aDirV, string aSprType, ImageLibrary aImgLibrary, Color aColor) {
				DrawSingle(aPainter, aX, aY, aDirH, aDirV, aColor, 1.0f, aSprType, aImgLibrary);
			}
			public void DrawSingle(Painter aPainter, int aX, int aY, float aScaleX, float aScaleY, Color aColor, float aAlpha, string aSprType, ImageLibrary aImgLibrary) {
				foreach (Sprite spr in mSprites) {
					if (spr.Type == aSprType) {
						// Uses the cached image when OptimizeSprites found one; otherwise it looks
						// up the key in aImgLibrary on every call.
						Image image = spr.Optimized ? spr.OptimizedImage : aImgLibrary.GetImage(spr.Image);
						if (image != null) {
							float SCALE_X = aScaleX * spr.ScaleX;
							float SCALE_Y = aScaleY * spr.ScaleY;
							// Offsets scale with the caller's scale but not with the sprite's own.
							// For example, aX 100, OffsetX 10 and aScaleX -1 give X 90.
							float X = aX + spr.OffsetX * aScaleX;
							float Y = aY + spr.OffsetY * aScaleY;
							// Multiplying by both scale signs reverses rotation under a single
							// mirror: rotation 30 with scales (-1, 1) draws at -30, and with (-1,
							// -1) at 30. A zero scale gives zero rotation.
							aPainter.DrawImage(image, X, Y, SCALE_X, SCALE_Y, spr.Rotation * Math.Sign(aScaleX) * Math.Sign(aScaleY), aColor, aAlpha * spr.Alpha);
						}
					}
				}
			}
			/// <summary>
			/// Draws every cached sprite regardless of type and skips sprites that were never
			/// optimized.
			/// </summary>
			public void DrawOptimized(Painter aPainter, int aX, int aY, float aScaleX, float aScaleY, Color aColor, float aAlpha) {
				foreach (Sprite spr in mSprites) {
					if (spr.Optimized) {
						Image image = spr.OptimizedImage;
						if (image != null) {
							float SCALE_X = aScaleX * spr.ScaleX;
							float SCALE_Y = aScaleY * spr.ScaleY;
							float X = aX + spr.OffsetX * aScaleX;
							float Y = aY + spr.OffsetY * aScaleY;
							aPainter.DrawImage(image, X, Y, SCALE_X, SCALE_Y, spr.Rotation * Math.Sign(aScaleX) * Math.Sign(aScaleY), aColor, aAlpha * spr.Alpha);
						}
					}
				}
			}
			public void Draw(Painter aPainter, int aX, int aY, int aDirH, int aDirV, IDictionary<string, ImageLibrary> aDictionary) {
				Draw(aPainter, aX, aY, aDirH, aDirV, Color.White, 1.0f, aDictionary);
			}
			/// <summary>
			/// Each sprite is drawn with the library its Type maps to. Sprites whose Type is absent
			/// or maps to null are skipped, and the cache is not used.
			/// </summary>
			public void Draw(Painter aPainter, int aX, int aY, float aScaleX, float aScaleY, Color aColor, float aAlpha, IDictionary<string, ImageLibrary> aDictionary) {
				foreach (Sprite spr in mSprites) {
					if (aDictionary.ContainsKey(spr.Type)) {
						ImageLibrary lib = aDictionary[spr.Type];
						if (lib != null) {
							Image image = lib.GetImage(spr.Image);
							if (image != null) {
								float SCALE_X = aScaleX * spr.ScaleX;
								float SCALE_Y = aScaleY * spr.ScaleY;
								float X = aX + spr.OffsetX * aScaleX;
								float Y = aY + spr.OffsetY * aScaleY;
								aPainter.DrawImage(image, X, Y, SCALE_X, SCALE_Y, spr.Rotation * Math.Sign(aScaleX) * Math.Sign(aScaleY), aColor, aAlpha * spr.Alpha);
							}
						}
					}
				}
			}
			/// <summary>
			/// Each combo listed for a sprite's Type draws that sprite once more, so the library,
			/// tint and alpha layers stack. The alphas multiply, so 1 * 0.5 * 0.8 gives 0.4.
			/// </summary>
			public void Draw(Painter aPainter, int aX, int aY, float aScaleX, float aScaleY, Color aColor, float aAlpha, IDictionary<string, ComboImageLibraryColorAlpha[]> aDictionary) {
				foreach (Sprite spr in mSprites) {
					if (aDictionary.ContainsKey(spr.Type)) {
						ComboImageLibraryColorAlpha[] combos = aDictionary[spr.Type];
						foreach (ComboImageLibraryColorAlpha combo in combos) {
							ImageLibrary lib = combo.imageLibrary;
							if (lib != null) {
								// Indexed frames look up images by IndexedImage instead of by the
								// Image key.
								Image image = Indexed ? lib.GetIndexedImage(spr.IndexedImage) : lib.GetImage(spr.Image);
								if (image != null) {
									float SCALE_X = aScaleX * spr.ScaleX;
									float SCALE_Y = aScaleY * spr.ScaleY;
									float X = aX + spr.OffsetX * aScaleX;
									float Y = aY + spr.OffsetY * aScaleY;
									aPainter.DrawImage(image, X, Y, SCALE_X, SCALE_Y, spr.Rotation * Math.Sign(aScaleX) * Math.Sign(aScaleY), aColor.Blend(combo.color), aAlpha * combo.alpha * spr.Alpha);
								}
							}
						}
					}
				}
			}
		}

		private string mName;
		private int mFps;
		private int mLoopIndex;

		private List<Frame> mFrames = new List<Frame>();

		public CharAnimation() {
		}

		public string Name {
			get { return mName; }
			set { mName = value; }
		}
		public override int Fps {
			get { return mFps; }
			set { mFps = value; }
		}
		public override int LoopIndex {
			get { return mLoopIndex; }
			set { mLoopIndex = value; }
		}

		public List<Frame> FrameList {
			get { return mFrames; }
		}

		/// <summary>
		/// Builds a new array from FrameList on each access, so changes to FrameList show on the
		/// next read.
		/// </summary>
		public override Frame[] Frames {
			get { return mFrames.ToArray(); }
		}

		/// <summary>
		/// Disposes every frame before dropping the list; the animation cannot be used afterwards.
		/// </summary>
		public void Dispose() {
			foreach (Frame f in mFrames) {
				f.Dispose();
			}
			mFrames.Clear();
			mFrames = null;
		}

		public void OptimizeFrames(string aSprType, ImageLibrary aImgLib) {
			foreach (Frame f in mFrames) {
				f.OptimizeSprites(aSprType, aImgLib);
			}
		}
	}
}
