/*
 * The two horizontal facings a character can take: right or left.
 */
namespace DorteRia
{
    public enum FacingDirection
    {
        RIGHT,
        LEFT
    }
}
