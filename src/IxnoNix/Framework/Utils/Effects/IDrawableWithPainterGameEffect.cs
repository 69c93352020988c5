/*
 * Game effect that can be drawn, updated and disposed, and that reports when it has ended.
 */
using System;

namespace IxnoNix.Framework.Utils.Effects
{
    public interface IDrawableWithPainterGameEffect : Painter.IDrawableEntity, IUpdateable, IDisposable
    {
        bool IsEnd { get; }
    }
}
