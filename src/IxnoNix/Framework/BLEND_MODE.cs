/*
 * Blend modes a drawable surface takes through its BlendMode property.
 */
namespace IxnoNix.Framework
{
    public enum BLEND_MODE { NORMAL, ADD, MULTIPLY }
}
