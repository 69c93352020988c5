/*
 * Registers one animation library per name. The constructor loads a library for each listed
 * character, then the weapon, items, breakables and effects libraries, each keyed by name in the
 * AssetCollection. Character and weapon libraries load XML with Assets.INDEX_SOURCE, while items,
 * breakables and effects get no image library. Only one instance may be constructed.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;

namespace BeatEmUpGame.Scripts
{
    class AnimLibraryCollections : AssetCollection<CharAnimationLibrary>
    {
        private static AnimLibraryCollections mInst;
        /// <summary>
        /// The first read constructs the instance, whose constructor stores itself in mInst; later
        /// reads return that instance, and constructing another throws.
        /// </summary>
        public static AnimLibraryCollections Inst { get { return mInst == null ? new AnimLibraryCollections() : mInst; } }

        private AnimLibraryCollections()
        {
            if (mInst != null) throw new Exception("Unable to create more than once");
            mInst = this;

            AddCharacterLibrary("gal");
            AddCharacterLibrary("minotaur");
            AddCharacterLibrary("master");
            AddCharacterLibrary("pugicat"); 
            AddCharacterLibrary("rat");
            AddCharacterLibrary("sumopig");
            AddCharacterLibrary("ninjadove");
            AddCharacterLibrary("leadgirl");
            AddCharacterLibrary("judog");
            AddCharacterLibrary("wolf");
            AddCharacterLibrary("fly");
            AddCharacterLibrary("monkey");
            AddCharacterLibrary("doberman");
            AddCharacterLibrary("thaichick");
            AddCharacterLibrary("generaltiger");
            AddCharacterLibrary("bison");
            AddCharacterLibrary("colonel");
            AddCharacterLibrary("fatcat");
            AddCharacterLibrary("cheeta");
            AddCharacterLibrary("turtle");
            AddCharacterLibrary("bat");
            AddCharacterLibrary("leader");
            AddCharacterLibrary("slavegirl");
            AddCharacterLibrary("man");
            AddCharacterLibrary("woman");
            AddCharacterLibrary("bravegirl");
            AddCharacterLibrary("elder");


            EndDefinition();
        }

        private void EndDefinition()
        {
            // The weapon library lives in the characters folder but is not a character, so it is
            // added directly rather than through AddCharacterLibrary.
            Add("weapon", new CharAnimationLibrary("assets/anims/characters/weapon.xml", Assets.INDEX_SOURCE));

            //only alphas
            Add("items", new CharAnimationLibrary("assets/anims/items.xml", (ImageLibrary)null, null));
            Add("breakables", new CharAnimationLibrary("assets/anims/breakables.xml", (ImageLibrary)null, null));
            Add("effects", new CharAnimationLibrary("assets/anims/effects.xml", (ImageLibrary)null, null));

        }

        private void AddCharacterLibrary(string aName)
        {
            // The key stays as given while a few names map to differently spelled files, e.g.
            // "gal" loads girl.xml and "generaltiger" loads general_tiger.xml.
            string anim = aName;
            if (anim == "gal") anim = "girl";
            if (anim == "leadgirl") anim = "lead_girl";
            if (anim == "slavegirl") anim = "slave_girl";
            if (anim == "generaltiger") anim = "general_tiger";

            Add(aName, new CharAnimationLibrary("assets/anims/characters/" + anim + ".xml", Assets.INDEX_SOURCE));
        }
    }
}
