/*
 * Base for resources that are described first and loaded later: Load runs the subclass's OnLoad,
 * marks the asset loaded, then raises OnLoadEvent; Dispose runs OnDispose only on a loaded asset.
 */
using System;

namespace IxnoNix.Framework
{
    /// <summary>
    /// A resource that is described first and loaded (and released) later.
    /// </summary>
    public abstract class Asset : IDisposable
    {
        public string Info { get; protected set; }

        public bool IsLoaded { get; private set; }

        public event Action OnLoadEvent;

        protected abstract void OnLoad();
        protected abstract void OnDispose();

        public void Load()
        {
            // If OnLoad throws, IsLoaded stays false and the event is not raised.
            OnLoad();
            IsLoaded = true;

            if (OnLoadEvent != null)
                OnLoadEvent();
        }

        public void Dispose()
        {
            if (!IsLoaded)
                return;

            OnDispose();
            IsLoaded = false;
        }
    }
}
