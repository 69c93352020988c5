/*
 * Abstract frame sequence with a playback rate and a loop start; a negative LoopIndex means no
 * looping.
 */
namespace IxnoNix.Framework.Utils.Animation {
	public abstract class Animation<F> where F : IFrame {
		public abstract F[] Frames { get; }
		public abstract int Fps { get; set; }
		public abstract int LoopIndex { get; set; }
		public bool IsLoop {
			get { return LoopIndex >= 0; }
		}
	}
}
