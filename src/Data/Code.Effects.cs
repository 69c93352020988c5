/*
 * Thin helpers that trigger screen shakes and register visual effects with the current stage's
 * effect manager. MakeEffectsByName splits a comma-separated list and sends each entry either to a
 * particle effect (entries prefixed with an asterisk) or to a simple animated sprite. The
 * CreateAnimEffect overloads return the sprite they register so callers can adjust it afterwards.
 */
using System;
using DorteRia;
using IxnoNix;
using IxnoNix.Core;

namespace BeatEmUpGame.Data
{
	public static partial class Code
	{
		internal static partial class Effects
		{
			internal static void ShakeScreenBombPower()
			{
				GameField.Inst.ShakeWorld(1.5000001f);
			}
			internal static void ShakeScreenMaxPower()
			{
				GameField.Inst.ShakeWorld(0.8000001f);
			}
			internal static void ShakeScreenPower()
			{
				GameField.Inst.ShakeWorld(0.40000004f);
			}
			internal static void ShakeScreenTiny()
			{
				GameField.Inst.ShakeWorld(0.20000002f);
			}
			internal static void ShakeGround()
			{
				GameField.Inst.ShakeGround(0.5f, 3);
			}
			internal static void CreateParticleEffect(string effect, int x, int y, int z, int depth, int direction)
			{
				// A direction of zero is treated as 1 so the effect never gets a zero horizontal
				// component.
				if (direction == 0)
					direction = 1;
				ParticleEffect aeff;
				// The direction becomes the x component of the Vector2D passed to the effect, with
				// y fixed at 1.
				aeff = new ParticleEffect(CommonData.Inst.GetEffect(effect), new Coord3D(x, y, z), new Vector2D(direction, 1), ((depth))
					, null);
				StagePlayer.Inst.Manager.AddEffect(aeff);
			}
			internal static void MakeEffectsByName(string aEffectNames, int x, int y, int z, int depth, int direction)
			{
				MakeEffectsByName(aEffectNames, x, y, z, depth, direction, Palette.WHITE, 1f);
			}
			internal static void MakeEffectsByName(string aEffectNames, int x, int y, int z, int depth, int direction, Color
				 aColor, float aAlpha)
			{
				if (direction == 0)
					direction = 1;
				// Empty entries from doubled or trailing commas are skipped; e.g. "*sparks,,dust"
				// creates one particle effect named sparks and one anim effect named dust.
				// Particle entries do not use aColor or aAlpha.
				foreach (string n in aEffectNames.Split(','))
				{
					if ((n) != "")
					{
						if (n.StartsWith("*"))
						{
							CreateParticleEffect(n.Substring(1), x, y, z, depth, direction);
						}
						else
						{
							StagePlayer.Inst.Manager.AddEffect(new SimpleAnimEffect(n, x, y, z, direction, false, depth, aColor, aAlpha, null));
						}
					}
				}
			}
			/// <summary>
			/// Registers a white, fully opaque animated effect and returns it.
			/// </summary>
			internal static SimpleAnimEffect CreateAnimEffect(string aEffectName, int x, int y, int z, int depth = 0, int direction = 1)
			{
				return CreateAnimEffect(aEffectName, x, y, z, depth, direction, Palette.WHITE, 1f);
			}
			internal static SimpleAnimEffect CreateAnimEffect(string aEffectName, int x, int y, int z, int depth, int direction, Color
				 aColor, float aAlpha)
			{
				SimpleAnimEffect aeff;
				aeff = new SimpleAnimEffect(aEffectName, x, y, z, direction, false, depth, aColor, aAlpha, null);
				StagePlayer.Inst.Manager.AddEffect(aeff);
				return aeff;
			}
			/// <summary>
			/// Truncates the thrower's position to whole units, then forwards it with the same
			/// offsets, velocities and direction to the coordinate overload.
			/// </summary>
			internal static GameCharacter ThrowPhysicEffect(string anim, GameCharacter aWhoThrows, int xOffset, int yOffset, int zOffset, float xVel
				, float yVel, float zVel, FacingDirection dir, string animSource = null, string imageSource = null)
			{
				return ThrowPhysicEffect(anim, (int)aWhoThrows.X, (int)aWhoThrows.Y, (int)aWhoThrows.Z, xOffset, yOffset, zOffset, xVel, yVel, zVel
					, dir, animSource, imageSource);
			}
		}
	}
}
