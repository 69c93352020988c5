/*
 * Disposable shader contract: sets named parameters of one to four floats and named bitmap
 * textures; GetBaseShader returns another IShader.
 */
using System;

namespace IxnoNix.Framework
{
    public interface IShader : IDisposable
    {
        IShader GetBaseShader();

        void SetParameter(string name, float x);
        void SetParameter(string name, float x, float y);
        void SetParameter(string name, float x, float y, float z);
        void SetParameter(string name, float x, float y, float z, float w);
        void SetTexture(string name, IBitmap texture);
    }
}
