/*
 * Holds a character's components in two maps keyed by name: plain ones, and drawable ones that
 * Draw also renders before the sprite. Drawable components are built by the data container's
 * component factory. Adding one under a key already in use sends the old one back to the factory
 * first. UpdateComponents advances the plain map first, then the drawable map, and hands each
 * component this character.
 */
using System.Collections.Generic;

using IxnoNix.Framework.Utils;

namespace DorteRia
{
    public partial class GameCharacter
    {
        #region Members
        private Dictionary<string, IGameCharacterComponent> mComponents = new Dictionary<string, IGameCharacterComponent>();
        private Dictionary<string, IGameCharacterComponent> mDrawableComponents = new Dictionary<string, IGameCharacterComponent>();
        #endregion

        #region Components
        public bool HasComponent(string aKey)
        {
            return mComponents.ContainsKey(aKey);
        }

        public IGameCharacterComponent GetComponent(string aKey)
        {
            IGameCharacterComponent lComponent;
            if (!mComponents.TryGetValue(aKey, out lComponent))
            {
                // Unlike TryGetComponent, a missing key is an error here; the message names the
                // character through its descriptor's Name.
                throw new KeyNotFoundException("The character \"" + mDescriptor.Name + "\" has no component \"" + aKey + "\".");
            }
            return lComponent;
        }

        public bool TryGetComponent(string aKey, out IGameCharacterComponent aComponent)
        {
            return mComponents.TryGetValue(aKey, out aComponent);
        }

        /// <summary>
        /// A missing key is ignored, so callers need not check HasComponent first.
        /// </summary>
        public void SetComponentTimeScale(string aKey, float aTimeScale)
        {
            IGameCharacterComponent lComponent;
            if (mComponents.TryGetValue(aKey, out lComponent))
            {
                lComponent.TimeScale = aTimeScale;
            }
        }

        /// <summary>Adds a component the character also draws (before its sprite), created from aFactoryArgument.</summary>
        public void AddDrawableComponent(string aKey, string aFactoryArgument)
        {
            IGameCharacterComponent lPrevious;
            if (mDrawableComponents.TryGetValue(aKey, out lPrevious))
            {
                // The replaced component goes back to the factory for reuse before the new one
                // takes its key.
                RecycleComponent(lPrevious);
            }
            mDrawableComponents[aKey] = CreateComponent(aFactoryArgument);
        }

        public bool HasDrawableComponent(string aKey)
        {
            return mDrawableComponents.ContainsKey(aKey);
        }

        /// <summary>
        /// The factory gets null as its second argument; a null result becomes a
        /// KeyNotFoundException naming aFactoryArgument.
        /// </summary>
        private IGameCharacterComponent CreateComponent(string aFactoryArgument)
        {
            IGameCharacterComponent lComponent = mDataContainer.GetComponentFactory().CreateNew(aFactoryArgument, null);
            if (lComponent == null)
            {
                throw new KeyNotFoundException("The component factory can't create \"" + aFactoryArgument + "\".");
            }
            return lComponent;
        }

        private void RecycleComponent(IGameCharacterComponent aComponent)
        {
            IFactory<IGameCharacterComponent, object> lFactory = mDataContainer.GetComponentFactory();
            // Without a factory the component is dropped, not recycled.
            if (lFactory != null)
            {
                lFactory.Recycle(aComponent);
            }
        }

        /// <summary>
        /// A component's Update must not add or remove entries of these maps, since changing a
        /// Dictionary while enumerating its Values throws.
        /// </summary>
        private void UpdateComponents(float aDelta)
        {
            foreach (IGameCharacterComponent lComponent in mComponents.Values)
            {
                lComponent.Update(aDelta, this);
            }
            foreach (IGameCharacterComponent lComponent in mDrawableComponents.Values)
            {
                lComponent.Update(aDelta, this);
            }
        }
        #endregion
    }
}
