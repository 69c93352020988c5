/*
 * Shared float math: angle constants and conversions, clamping, picking by proportion, bit
 * packing, rounding, small geometry, stepping toward a target, and checks for whether a running
 * time crossed a threshold. Degree directions run counterclockwise from right, while the radian
 * directions and DegToRad flip the sign, so DegToRad(DEG_UP) equals RAD_UP at -π/2. Everything is
 * static and stateless, and several members are extension methods on int or float.
 */
using System;
using System.Linq;

namespace IxnoNix.Core
{
	public static class MathBasics
	{
		#region Constants
		public const float PI = (float)Math.PI;
		public const float TWO_PI = PI * 2;
		public const float PI_OVER_TWO = PI * 0.5f;
		/// <summary>
		/// Alternate names for the same three values above.
		/// </summary>
		public const float Pi = PI;
		public const float TAU = TWO_PI;
		public const float PI2 = TWO_PI;
		public const float PI_X2 = TWO_PI;
		public const float HALF_PI = PI_OVER_TWO;
		public const float PI_HALF = PI_OVER_TWO;

		/// <summary>
		/// Reciprocals of 15, 30 and 60.
		/// </summary>
		public const float TICK_15 = 1.0f / 15.0f;
		public const float TICK_30 = 1.0f / 30.0f;
		public const float TICK_60 = 1.0f / 60.0f;
		#endregion

		#region Directions
		public const int DEG_UP = 90;
		public const int DEG_DOWN = 270;
		public const int DEG_LEFT = 180;
		public const int DEG_RIGHT = 0;

		public const int DEG_UP_LEFT = 135;
		public const int DEG_UP_RIGHT = 45;

		public const int DEG_DOWN_LEFT = 225;
		public const int DEG_DOWN_RIGHT = 315;

		/// <summary>
		/// Here negative means up, in line with the sign flip in DegToRad.
		/// </summary>
		public const float RAD_UP = -PI_OVER_TWO;
		public const float RAD_DOWN = PI_OVER_TWO;
		public const float RAD_LEFT = PI;
		public const float RAD_RIGHT = 0f;
		#endregion

        #region Angles Conversions
		public static float RadToDeg(float aRad)
		{
			// π/2 gives 90; % keeps the sign of the dividend, so -π/2 gives -90 rather than 270.
			return (aRad / TWO_PI)*360 % 360;
		}

        public static float DegToRad(float aDeg)
        {
            // 90 gives -π/2, and 180 gives -π.
            return ((float)aDeg/360f)*-TWO_PI;
        }

		public static float GetRefractedDeg(float aIncidenceDeg, float aWallDeg)
		{
			float normalizedDeg = (aIncidenceDeg - aWallDeg) % 360f;
			// Reflects the incidence across the wall angle: 45 on wall 90 gives normalized -45,
			// then (90 + 405) % 360 = 135.
			return (aWallDeg + (360 - normalizedDeg)) % 360;
		}

		public static float GetRefractedRad(float aIncidenceRad, float aWallRad)
		{
			float normalizedDeg = (aIncidenceRad - aWallRad) % TWO_PI;
			// The same reflection, in radians.
			return (aWallRad + (TWO_PI - normalizedDeg))%TWO_PI;
		}

		#endregion

		#region Numeric Operations

        public static float Clamp(float aValue, float aMin, float aMax)
        {
            if(aValue < aMin)
            {
                return aMin;
            }
            else if(aValue > aMax)
            {
                return aMax;
            }
            else
            {
                return aValue;
            }
        }

        public static int Clamp(this int aValue, int aMin, int aMax)
        {
            if(aValue < aMin)
            {
                return aMin;
            }
            else if(aValue > aMax)
            {
                return aMax;
            }
            else
            {
                return aValue;
            }
        }

		public static T GetByProportion<T>(float aX, params T[] aItems)
		{
			// Scales the proportion to an index and truncates it: three items with aX 0.5 give
			// 1.5, so index 1; aX 1 gives 3, which clamps to 2. An empty collection yields index
			// -1 and throws.
			int selectedIndex = (int)(Clamp (aX * aItems.Count(), 0, aItems.Count() - 1));
			return aItems [selectedIndex];
		}

		public static T GetByProportion<T>(float aX, System.Collections.Generic.List<T> aItems)
		{
			int selectedIndex = (int)(Clamp (aX * aItems.Count(), 0, aItems.Count() - 1));
			return aItems [selectedIndex];
		}

        public static float GetProportionAt(float value, float aMin, float aMax)
        {
            // Inverse of Median: 15 between 10 and 20 gives 0.5; equal bounds divide by zero and
            // give infinity or NaN.
            return (value - aMin)/(aMax - aMin);
        }

        public static float GetValueFromByte(this byte aByte)
        {
            return (aByte / 255f);
        }

        public static bool GetBitIndex(uint aNumber, int aBitIndex)
        {
            // Shifts the wanted bit down to position 0 and tests it.
            return (((aNumber >> aBitIndex) & 1) != 0);
        }

        public static int GetIntFromAmountOfBits(int aBits)
        {
            return (int)Math.Pow(2, aBits);
        }

		#endregion

        #region Numbers
        
        public static int GetIntFromBits(params bool[] aBits)
        {
            var result = 0;
            var factor = 1;

            // aBits[0] is the least significant bit: (true, false, true) gives 1 + 4 = 5.
            for(int index = 0; index < aBits.Length; index++)
            {
                if (aBits[index])
                {
                    result += factor;
                }
                factor *= 2;
            }

            return result;
        }

		public static float Sin(float aNum)
		{
			return (float)Math.Sin(aNum);
		}

		public static float Cos(float aNum)
		{
			return (float)Math.Cos(aNum);
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Pow(float x, float y)
		{
			return (float) Math.Pow (x, y);
		}

		// Int Conversions
		public static int GetMinutes(float aTime)
		{
			// Truncates to whole seconds first, then integer-divides: 125.7 gives 2.
			return (int) ((int)aTime / 60);
		}
        
        public static int GetHours(float aTime)
        {
            // Built on whole minutes: 7300 gives 121 minutes, then 2.
            return (int) (GetMinutes(aTime) / 60);
        }

        public static int GetMinutes(double aTime)
        {
            return (int) ((int)aTime / 60);
        }
        
        public static int GetHours(double aTime)
        {
            return (int) (GetMinutes(aTime) / 60);
        }
        
		public static bool IsBetween(this int aValueToCheck, int aLimitA, int aLimitB, bool aIncludeLimits)
		{
            // The limits may come in either order; (1, 10) and (10, 1) behave the same.
            int lowerLimit = Math.Min(aLimitA, aLimitB);
			int higherLimit = lowerLimit == aLimitA ? aLimitB : aLimitA;

			if (aIncludeLimits == true) 
			{
				return (aValueToCheck >= lowerLimit && aValueToCheck <= higherLimit);
			}
			else 
			{
				return (aValueToCheck > lowerLimit && aValueToCheck < higherLimit);
			}
		}

		public static bool IsBetween(this float aValueToCheck, float aLimitA, float aLimitB, bool aIncludeLimits)
		{
			float lowerLimit = Math.Min(aLimitA, aLimitB);
			float higherLimit = lowerLimit == aLimitA ? aLimitB : aLimitA;
			
			if (aIncludeLimits == true) 
			{
				return (aValueToCheck >= lowerLimit && aValueToCheck <= higherLimit);
			}
			else 
			{
				return (aValueToCheck > lowerLimit && aValueToCheck < higherLimit);
			}
		}

		public static int Round(float aNum)
		{
			int floor = (int)Math.Floor(aNum);
			// Exact halves round down: 2.5 gives 2 and -2.5 gives -3, while 2.6 gives 3.
			if(floor + .5f < aNum)
			{
				return floor + 1;
			}
			else
			{
				return floor;
			}
		}

        public static int Ceil(float aNum)
        {
            // The int cast truncates toward zero, which is already the ceiling for negatives: -1.5
            // gives -1, while 1.2 gives 2.
            if((int)aNum < aNum)
            {
                return (int)aNum + 1;
            }
            else
            {
                return (int)aNum;
            }
        }

		public static bool IsPair(int num)
		{
			return num%2 == 0;
		}

		public static bool IsPair(float num)
		{
			// True only for whole even values: 4.0 counts, but 4.5 and 3.0 do not.
			return num%2 == 0;
		}
		#endregion
		#region Geometry
		public static float GetTriangleArea(Vector2D p1, Vector2D p2, Vector2D p3)
		{
			float p1p2 = (p1-p2).Length();
			float p2p3 = (p2-p3).Length();
			float p3p1 = (p3-p1).Length();
			
			float perimeter = p1p2 + p2p3 + p3p1;
			float sideTerm1 = p2p3 + p3p1 - p1p2;
			float sideTerm2 = p1p2 + p3p1 - p2p3;
			float sideTerm3 = p1p2 + p2p3 - p3p1;
			
			// Heron's formula in product form; sides 3, 4 and 5 give sqrt(12·6·4·2)/4 = 6.
			return Sqrt(perimeter * sideTerm1 * sideTerm2 * sideTerm3)/4;
		}

		public static Vector2D GetBezier2D(Vector2D p1, Vector2D modifier, Vector2D p2, float x)
		{
			// Quadratic Bézier with one control point; x = 0.5 weights p1, modifier and p2 by
			// 0.25, 0.5 and 0.25.
			return new Vector2D ()
			{
				X = p1.X*Square(1-x) + modifier.X*2*x*(1-x) + p2.X*x*x,
				Y = p1.Y*Square(1-x) + modifier.Y*2*x*(1-x) + p2.Y*x*x,
			};
		}

		public static float Square(float value)
		{
			return value*value;
		}

		public static float Nearest(float value, params float[] nums)
		{
			if (nums.Length == 0) 
			{
				throw new ArgumentException("Must have at least one value.", "nums");
			}
			
			float nearestEdge = nums[0];
			float nearestEdgeDelta = System.Math.Abs(value - nums[0]);
			
			for (int c = 1; c < nums.Length; c++) 
			{
				float currentEdgeDelta = System.Math.Abs(value - nums[c]);
				
				// Strict less-than keeps the earliest of equally near values.
				if (currentEdgeDelta < nearestEdgeDelta)
				{
					nearestEdge = nums[c];
					nearestEdgeDelta = currentEdgeDelta;
				}
			}
			
			return nearestEdge;
		}
		#endregion

		#region Move Value
		public static float MoveValue(float aFrom, float aDestination, float aStep)
		{
			// Steps toward the target without overshooting: 3 toward 10 by 4 gives 7, then 10;
			// equal values return unchanged.
			if(aFrom > aDestination)
			{
				aFrom -= aStep;
				if(aFrom < aDestination)
					aFrom = aDestination;
			}
			else if(aFrom < aDestination)
			{
				aFrom += aStep;
				if(aFrom > aDestination)
					aFrom = aDestination;
			}
			
			return aFrom;
		}
		#endregion

		public static float Median(float aFrom, float aTo, float aValue)
		{
			// Linear interpolation: 10 to 20 at 0.25 gives 12.5; values outside 0..1 extrapolate.
			return aFrom + ((aTo - aFrom) * aValue);
		}
        
        #region Time
        public static bool PassedTime(this float aCurrentTime, float aLastTimeLapse, float aTimeLimit)
        {
            // True on the step that reaches the limit: current 5.1 with lapse 0.2 and limit 5
            // passes, since 4.9 <= 5; at 5.3 the previous time, 5.1, is already past the limit.
            return (aCurrentTime - aLastTimeLapse <= aTimeLimit && aCurrentTime >= aTimeLimit);
        }

        public static bool PassedTimePrecise(float aPrevTime, float aCurrentTime, float aTimeLimit)
        {
            // True only when aPrevTime <= aTimeLimit < aCurrentTime.
            return (aPrevTime <= aTimeLimit && aCurrentTime > aTimeLimit);
        }

        public static bool PassedTimeLoop(this float aCurrentTime, float aLastTimeLapse, float aLoopValue)
        {            
            // True when the lapse spans a whole loop, or when the position within the loop
            // wrapped: loop 1, current 2.1 and lapse 0.2 give 0.9 > 0.1.
            return aLastTimeLapse >= aLoopValue || (aCurrentTime - aLastTimeLapse)%aLoopValue > (aCurrentTime%aLoopValue);
        }
        #endregion

        #region Progress
        public static float GetValuePortion(this float value, float from, float to)
        {
            // The result is clamped to 0..1, so 25 between 10 and 20 gives 1.
            return Clamp(GetProportionAt(value, from, to), 0f,1f);
        }
        #endregion
    }
}
