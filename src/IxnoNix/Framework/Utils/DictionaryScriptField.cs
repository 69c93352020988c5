/*
 * Builds named dictionaries from a script run once: a subclass implements OnScript, calling
 * DefineDictionary to open a dictionary and then Add to fill it, and Initialize runs that script
 * and blocks a second run. A dictionary may name a parent, whose entries it copies as its starting
 * content. Lookups go through GetDictionary by name.
 */
using System;
using System.Collections.Generic;
namespace IxnoNix.Framework.Utils
{
    public abstract class DictionaryScriptField<TKEY,TVALUE> : IInitializable
    {

        /// <summary>
        /// Indica si ya fue inicializada
        /// </summary>
        private bool mInitialized;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DictionaryScriptField()
        {

        }

        /// <summary>
        /// Se ejecuta cuando el miembro inicializa.
        /// </summary>
        protected abstract void OnScript();

        /// <summary>
        /// Holds every dictionary defined so far, keyed by the name given to DefineDictionary.
        /// </summary>
        private Dictionary<string, Dictionary<TKEY, TVALUE>> mDictionaries = new Dictionary<string, Dictionary<TKEY, TVALUE>>();

        /// <summary>
        /// The dictionary Add writes into; Add must follow a DefineDictionary call, since this
        /// stays null until then.
        /// </summary>
        private Dictionary<TKEY,TVALUE> mLastDefined;

        protected void DefineDictionary(string aKeyName)
        {
            DefineDictionary(aKeyName, "");
        }

        /// <summary>
        /// Names must be unique, because Dictionary.Add throws on a repeated name. A parent must
        /// already be defined, or the indexer throws KeyNotFoundException. The copy is taken now,
        /// so entries added to the parent afterwards do not reach the child.
        /// </summary>
        protected void DefineDictionary(string aKeyName, string aParent)
        {
            Dictionary<TKEY,TVALUE> newDic;

            if (aParent != "")
            {
                // copia los valores del padre
                newDic = new Dictionary<TKEY, TVALUE>(mDictionaries[aParent]);
            }
            else
            {
                newDic = new Dictionary<TKEY, TVALUE>();
                
            }

            mDictionaries.Add(aKeyName, newDic);

            mLastDefined = newDic;
        }

        /// <summary>
        /// Overwrites an existing key rather than throwing, so a child can replace a value
        /// inherited from its parent.
        /// </summary>
        protected void Add(TKEY aKey, TVALUE aValue)
        {
            if(mLastDefined.ContainsKey(aKey))
            {
                mLastDefined[aKey] = aValue;
            }
            else
            {
                mLastDefined.Add(aKey, aValue);
            }
            
        }

        private IEnumerable<TVALUE> mValueValidations;
        private IEnumerable<TKEY> mKeyValidations;

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by a caller are seen by later
        /// lookups.
        /// </summary>
        public IDictionary<TKEY, TVALUE> GetDictionary(string aDictionaryKey)
        {
            if(!mDictionaries.ContainsKey(aDictionaryKey))
            {
                throw new Exception("No existe un diccionario de nombre \"" + aDictionaryKey + "\".");
            }
            return mDictionaries[aDictionaryKey];
        }

        /// <summary>
        /// Se llama para inicializar el miembro.
        /// </summary>
        public void Initialize()
        {
            // The flag is set only after OnScript returns, so if OnScript throws, the instance is
            // still marked uninitialized.
            if (mInitialized)
                throw new Exception("La instancia ya a sido inicializada.");

            OnScript();
            
            mInitialized = true;
        }

        public void setKeyValidation(IEnumerable<TKEY> aKeyValidations)
        {
            mKeyValidations = aKeyValidations;
        }

        public void SetValueValidation(IEnumerable<TVALUE> aValueValidations)
        {
            mValueValidations = aValueValidations;
        }
    }
}
