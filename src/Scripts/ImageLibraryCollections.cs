/*
 * Registers each image library the game loads under a string key, through one shared instance. The
 * libraries are character sprite sets with numbered palette variants, weapon sets, and four shared
 * sheets. Character keys are built from the name given, while the file names may differ.
 * GetAllKeysByCharacterType later finds all keys for a character by that naming pattern. All
 * registration happens inside the private constructor, so the set is fixed once the instance
 * exists.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using System;
using System.Collections.Generic;

namespace BeatEmUpGame.Scripts
{
    class ImageLibraryCollections : AssetCollection<ImageLibrary>
    {
        static ImageLibraryCollections mInst;
        public static ImageLibraryCollections Inst
        {
            // The first access runs the constructor, which stores the new instance in mInst; later
            // accesses return that stored instance.
            get
            {
                if (mInst == null)
                    return new ImageLibraryCollections();
                else return mInst;
            }
        }
        private ImageLibraryCollections()
        {
            // Throws on a second construction, since the constructor is the only place mInst is
            // set.
            if (mInst != null)
                throw new Exception("Unable to create more than once");
            mInst = this;

            AddCharacterLibrary("gal", 10);
            AddCharacterLibrary("minotaur", 10);
            AddCharacterLibrary("master", 10);
            AddCharacterLibrary("pugicat", 6);
            AddCharacterLibrary("rat", 7);
            AddCharacterLibrary("sumopig", 5);
            AddCharacterLibrary("ninjadove", 2);
            AddCharacterLibrary("leadgirl", 4);
            AddCharacterLibrary("judog", 4);
            AddCharacterLibrary("wolf", 4);
            AddCharacterLibrary("fly", 5);
            AddCharacterLibrary("monkey", 2);
            AddCharacterLibrary("doberman", 2);
            AddCharacterLibrary("thaichick", 2);
            AddCharacterLibrary("generaltiger", 3);
            AddCharacterLibrary("bison", 3);
            AddCharacterLibrary("colonel", 2);
            AddCharacterLibrary("fatcat", 3);
            AddCharacterLibrary("cheeta", 2);
            AddCharacterLibrary("turtle", 3);
            AddCharacterLibrary("bat", 2);
            AddCharacterLibrary("leader", 2);
            AddCharacterLibrary("slavegirl", 4);
            AddCharacterLibrary("man", 5);
            AddCharacterLibrary("woman", 3);
            AddCharacterLibrary("bravegirl");
            AddCharacterLibrary("elder");

            AddWeaponLibrary("sword");
            AddWeaponLibrary("pipe");
            AddWeaponLibrary("boomerang");
            AddWeaponLibrary("knife");
            AddWeaponLibrary("ninjastar");

            EndDefinition();
        }
        void EndDefinition()
        {
            // These shared sheets pass null where the weapon and character libraries pass
            // Assets.INDEX_SOURCE.
            Add("items", new ImageLibrary("assets/images",
                "items", null));

            Add("breakables", new ImageLibrary("assets/images",
                "breakables", null));

            Add("effects", new ImageLibrary("assets/images",
                "effects", null));

            Add("misc_props", new ImageLibrary("assets/images",
                "misc_props", null));
        }
        void AddWeaponLibrary(string aName)
        {
            Add(aName, new ImageLibrary("assets/images/weapons",
                aName, Assets.INDEX_SOURCE));
        }
        void AddCharacterLibrary(string aName, int aPaletteAmount = 1)
        {
            // handle miss matching names
            string handledName = aName;
            if (handledName == "gal")
            {
                handledName = "girl";
            }

            if (handledName == "leadgirl")
            {
                handledName = "lead_girl";
            }

            if (handledName == "slavegirl")
            {
                handledName = "slave_girl";
            }

            if (handledName == "generaltiger")
            {
                handledName = "general_tiger";
            }

            for (int i = 1; i <= aPaletteAmount; i++)
            {
                string paletteIdName;
                // Palette 1 has no suffix, and later palettes add "_c" and their number. For
                // example, "rat" with 7 palettes registers rat, then rat_c2 up to rat_c7, while
                // the default amount of 1 registers only the bare name.
                if (i == 1)
                    paletteIdName = "";
                else paletteIdName = "_c" + i;

                // The key keeps aName while the file uses handledName, so the key "gal_c2" loads
                // the file "girl_c2" from the characters folder.
                Add(aName + paletteIdName, new ImageLibrary("assets/images/characters",
                     handledName + paletteIdName, Assets.INDEX_SOURCE));
            }
        }

        public IEnumerable<string> GetAllKeysByCharacterType(Constants.CHARACTER_TYPE ch)
        {
            // The enum name is lower-cased before matching, so a member name must equal a
            // registered key apart from case.
            return GetAllKeysByCharacterType(ch.ToString().ToLowerInvariant());
        }
        public IEnumerable<string> GetAllKeysByCharacterType(string ch)
        {
            // A key matches only if it equals the name or starts with the name plus an underscore.
            // So "rat" matches rat and rat_c3 but would not match a key such as "ratking".
            string barCh = ch + "_";
            foreach (var item in GetAll())
            {
                if(item.Key == ch || item.Key.StartsWith(barCh))
                    yield return item.Key;
            }
        }
    }
}
