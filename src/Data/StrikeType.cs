/*
 * Enumerates strike kinds; NONE is first, so it is zero and the default of any uninitialized
 * StrikeType.
 */
namespace BeatEmUpGame.Data
{
	// ____________________________________________________________________________________
	public enum StrikeType
	{
		NONE,
		HEAD_BLOW,
		JAW_BLOW,
		BODY_BLOW,
		LEG_BLOW,
        UPPERCUT,
		FORCE_TO_GROUND,
		SPIN_H,
		SPIN_V,
		SPIN_UP,
		POSITION_BASED,
		BODY_CUT,
		HEAD_CUT
	}
	// ____________________________________________________________________________________
}
