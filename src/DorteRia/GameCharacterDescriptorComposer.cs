/*
 * Builds a keyed table of character descriptors that is filled once. A subclass supplies OnScript
 * and calls AddDesc from it, which stores whatever GetLockedCopy returns for each descriptor.
 * Initialize runs OnScript a single time. After that, callers use GetDesc, Contains or GetAll to
 * read the entries.
 */
using System;
using System.Collections.Generic;

using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace DorteRia{
public abstract class GameCharacterDescriptorComposer : IInitializable
{

    Dictionary<string, GameCharacter.Descriptor> mDescriptors = new Dictionary<string, GameCharacter.Descriptor>();
    private bool mInitialized = false;

    protected abstract void OnScript();

    /// <summary>
    /// Throws a plain Exception for an unknown key, so call Contains first when a key may be
    /// absent.
    /// </summary>
    public virtual GameCharacter.Descriptor GetDesc(string aKey){
        if(!mDescriptors.ContainsKey(aKey)){
            throw new Exception("There's no Descriptor by key");
        }
        return mDescriptors[aKey];
    }

    public IEnumerable<KeyValuePair<string, GameCharacter.Descriptor>> GetAll(){
        foreach(KeyValuePair<string, GameCharacter.Descriptor> lIt in mDescriptors){
            yield return lIt;
        }

    }

    protected void AddDesc(string aKey, GameCharacter.Descriptor aDesc)
    {
        // Dictionary.Add throws ArgumentException when the key is already present, so each key can
        // be registered only once.
        mDescriptors.Add(aKey, GameCharacter.Descriptor.GetLockedCopy(aDesc));
    }

    public bool Contains(string aKey){
        return mDescriptors.ContainsKey(aKey);
    }

	/// <summary>
	/// The flag is set only after OnScript returns. If OnScript throws, Initialize can run again,
	/// but keys it already added stay and will collide on re-adding.
	/// </summary>
	public void Initialize() {
        if(mInitialized){
            throw new Exception("This instance already has been initialized.");
        }
        OnScript();
        mInitialized = true;
	}
}
}
