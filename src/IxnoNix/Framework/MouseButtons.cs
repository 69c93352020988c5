/*
 * Mouse buttons: left, right, middle and the two extra X buttons.
 */
namespace IxnoNix.Framework
{
    public enum MouseButtons { Left, Right, Middle, XButton1, XButton2 }
}
