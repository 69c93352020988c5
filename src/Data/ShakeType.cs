/*
 * Enumerates shake kinds; NONE comes first, so it is the default value.
 */
namespace BeatEmUpGame.Data {
	public enum ShakeType {
		NONE,
		TINY,
		POWER,
		POWER_WITH_SCREEN,
	}
}
