/*
 * Enum with the two texture addressing modes, CLAMP and Wrap.
 */
namespace IxnoNix.Framework
{
    public enum TextureAddressingMode { CLAMP, Wrap }
}
