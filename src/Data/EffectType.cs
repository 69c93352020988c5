/*
 * Declares the EffectType values and ICustomEffect, a contract for an effect that draws itself
 * through a Painter and reports integer X, Y, Z and a horizontal draw offset.
 */
namespace BeatEmUpGame.Data
{
	// ____________________________________________________________________________________
	public enum EffectType
	{
		NONE,
		FAST_PUNCH,
		HARD_PUNCH,
		FAST_KICK,
		HARD_KICK,
		KNIFE_CUT,
		SWORD_CUT,
		CUSTOM,
		CURRENT_WEAPON,
	}
	// ____________________________________________________________________________________
	public interface ICustomEffect
	{
		bool UseShadow { get; }
		/// <summary>
		/// aBlendMode is nullable, so a caller may pass no blend mode at all.
		/// </summary>
		void Draw(IxnoNix.Framework.Utils.Painter g, IxnoNix.Core.Coord2D aPosition, IxnoNix.Core.Vector2D aScale, float aRotation, IxnoNix.Core.Color aTintColor, float aAlpha, IxnoNix.Framework.BLEND_MODE? aBlendMode, IxnoNix.Core.Perspective.Function aPerspective);
		int X { get; }
		int Y { get; }
		int Z { get; }
		int DrawOffsetX { get; }
	}
}
