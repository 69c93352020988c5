/*
 * Names two strike flags; UNBLOCKABLE is zero, the enum's default value.
 */
namespace BeatEmUpGame.Data {
	public enum StrikeFlags {
		UNBLOCKABLE,
        ENABLED_AIR_RECOVERY
	}
}
