/*
 * Easing curves that map a progress value, mostly between 0 and 1, to an output; each matches the
 * Function delegate, so callers can pass any of them as a curve. The Inverse variants mirror a
 * curve as 1 minus its value, and the trigonometric ones go through MathBasics.
 */
using System;
namespace IxnoNix.Core
{
    public static class Interpolation
    {
        public delegate float Function(float aX);

        public static float Linear(float aX)
        {
            return aX;
        }

        public static float Inverse(float aX)
        {
            return 1 - aX;
        }

        public static float InverseEaseInQuad(float aX)
        {
            return 1 - EaseInQuad(aX);
        }
        
        public static float InverseEaseOutQuad(float aX)
        {
            return 1 - EaseOutQuad(aX);
        }

        public static float InverseEaseInOutQuad(float aX)
        {
            return 1 - EaseInOutQuad(aX);
        }

        public static float EaseInQuad(this float aX)
        {
            return aX * aX;
        }        
        
        public static float EaseOutQuad(this float aX)
        {
            // Mirrors ease-in: 0.5 gives 1 - 0.25 = 0.75.
            aX = 1 - aX;
            return 1 - aX * aX;
        }

        public static float EaseInOutQuad(this float aX)
        {
            if(aX < 0.5f)
            {
                aX *= 2;
                return aX * aX * 0.5f;
            }
            
            // The second half mirrors the first: 0.75 maps to 0.5, so the result is 0.5 + 0.75 *
            // 0.5 = 0.875; both halves meet at 0.5.
            aX = 1 - (aX - 0.5f) * 2;
            return 0.5f + (1 - aX * aX) * 0.5f;
        }

        public static float Sin(float aX)
        {
            return (float)MathBasics.Sin(aX);
        }

        public static float Cos(float aX)
        {
            return (float)MathBasics.Cos(aX);
        }

        public static float EaseInSin(this float aX)
        {
            aX *= MathBasics.PI_OVER_TWO;
            // Subtracting 2π leaves the sine unchanged, so this equals sin(x·π/2): 0 gives 0, and
            // 1 gives 1.
            aX -= MathBasics.TWO_PI;
            return MathBasics.Sin(aX);
        }


		public static float EaseMid(float aX)
		{
			if (aX <= 0.5f) 
			{
				aX *= 2.0f;

				// Fast, then slow, then fast: 0.25 becomes 0.5, is eased out to 0.75, and is
				// halved to 0.375.
				return EaseOutQuad(aX) * 0.5f;
			} 
			else 
			{
				aX -= 0.5f;
				aX *= 2.0f;
				return EaseInQuad(aX) * 0.5f + 0.5f;
			}
		}

		public static float Jump(this float aX)
		{
			aX *= 0.5f;
			// Computes |sin(πx)|: 0 at 0 and 1, peak 1 at 0.5, repeating every unit.
			return Math.Abs(MathBasics.Sin(aX * MathBasics.TWO_PI));
		}

		public static float JumpSaw(float aX)
		{
			aX %= 1f;
			if(aX > 0.5f)
			{
				// Triangle wave of period 1: 0.25 and 0.75 both give 0.5.
				return 1 - (aX - 0.5f) * 2;
			}

			return aX * 2;
		}

        public static float InverseJump(float aX)
        {
            aX *= 0.5f;
            return 1 - Math.Abs(MathBasics.Sin(aX * MathBasics.TWO_PI));
        }
                
        public static float Zero(float aX)
        {
            return 0;
        }
        
        
        public static float One(float aX)
        {
            return 1;
        }
    }
}
