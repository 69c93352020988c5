/*
 * Builds one shop folder from its section. The main folder links to every other section, and each
 * other folder shows a selector or buy items for its section, plus a done button. Links and items
 * carry a check for unseen content read from the save data, and IsAnyNewInMain combines these
 * checks across all sections.
 */
using System;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI.Shop
{
    /// <summary>
    /// A folder of the shop: the main one links to the others, each of which shows its selector or its items.
    /// </summary>
    class ShopFolder : GameCascadeMenu
    {
        public enum SECTION_TYPE
        {
            MAIN,
            GAL_COSTUMES,
            MINOTAUR_COSTUMES,
            MASTER_COSTUMES,
            EXTRA_CHARACTERS,
            EXTRA_SETTINGS,
            TIPS,
        }

        private readonly SECTION_TYPE mSection;

        public ShopFolder(SECTION_TYPE aSection)
        {
            mSection = aSection;
        }

        protected override void InitializeComponent()
        {
            switch (mSection)
            {
                case SECTION_TYPE.MAIN:
                    AddHeader("SHOP_INVENTORY");
                    AddFolderLink(SECTION_TYPE.GAL_COSTUMES);
                    AddFolderLink(SECTION_TYPE.MINOTAUR_COSTUMES);
                    AddFolderLink(SECTION_TYPE.MASTER_COSTUMES);
                    AddFolderLink(SECTION_TYPE.EXTRA_CHARACTERS);
                    AddFolderLink(SECTION_TYPE.EXTRA_SETTINGS);
                    AddFolderLink(SECTION_TYPE.TIPS);
                    AddCancelButton();
                    break;

                case SECTION_TYPE.GAL_COSTUMES:
                    AddHeader(GetLinkKey(mSection));
                    AddComponent(new ShopSkinSelector(Constants.CHARACTER_TYPE.GAL));
                    AddDoneButton();
                    break;

                case SECTION_TYPE.MINOTAUR_COSTUMES:
                    AddHeader(GetLinkKey(mSection));
                    AddComponent(new ShopSkinSelector(Constants.CHARACTER_TYPE.MINOTAUR));
                    AddDoneButton();
                    break;

                case SECTION_TYPE.MASTER_COSTUMES:
                    AddHeader(GetLinkKey(mSection));
                    AddComponent(new ShopSkinSelector(Constants.CHARACTER_TYPE.MASTER));
                    AddDoneButton();
                    break;

                case SECTION_TYPE.EXTRA_CHARACTERS:
                    AddHeader(GetLinkKey(mSection));
                    AddComponent(new ShopCharacterSelector());
                    AddDoneButton();
                    break;

                case SECTION_TYPE.EXTRA_SETTINGS:
                    AddHeader(GetLinkKey(mSection));
                    foreach (Constants.SHOP_ITEM lItem in Constants.SHOP_EXTRA_SETTINGS)
                    {
                        Constants.SHOP_ITEM lSnap = lItem;
                        AddComponent(new ShopTextItem(Skin, "SHOP_ITEM_NAME_" + lSnap,
                            () => SaveData.TryBuy(Container, lSnap, Constants.GetShopItemPrice(lSnap), null, null),
                            () => SaveData.Inst.IsNewItem(lSnap)));
                    }
                    AddDoneButton();
                    break;

                case SECTION_TYPE.TIPS:
                    AddHeader(GetLinkKey(mSection));
                    AddComponent(new ShopTipSelector(Constants.SHOP_TIPS));
                    AddDoneButton();
                    break;
            }

            AutoCenter();
        }

        private void AddFolderLink(SECTION_TYPE aSection)
        {
            // Each link pushes a new ShopFolder for its section over this one, marked when that
            // section has something new.
            AddComponent(new ShopTextItem(Skin, GetLinkKey(aSection), () => Container.Push(new ShopFolder(aSection)), () => IsAnyNew(aSection)));
        }

        private static string GetLinkKey(SECTION_TYPE aSection)
        {
            // The enum name forms the text key, for example SHOP_LINK_TO_TIPS, so renaming a
            // section also needs a matching text key.
            return "SHOP_LINK_TO_" + aSection;
        }

        private static bool IsAnyNew(SECTION_TYPE aSection)
        {
            switch (aSection)
            {
                case SECTION_TYPE.GAL_COSTUMES:
                    // The costume count comes from each character's shop list, checked by index.
                    return IsAnyNewCostume(Constants.CHARACTER_TYPE.GAL, Constants.SHOP_COSTUMES_GAL.Length);
                case SECTION_TYPE.MINOTAUR_COSTUMES:
                    return IsAnyNewCostume(Constants.CHARACTER_TYPE.MINOTAUR, Constants.SHOP_COSTUMES_MINOTAUR.Length);
                case SECTION_TYPE.MASTER_COSTUMES:
                    return IsAnyNewCostume(Constants.CHARACTER_TYPE.MASTER, Constants.SHOP_COSTUMES_MASTER.Length);
                case SECTION_TYPE.EXTRA_CHARACTERS:
                    return SaveData.Inst.IsAnyNewCharacter();
                case SECTION_TYPE.EXTRA_SETTINGS:
                    return Array.Exists(Constants.SHOP_EXTRA_SETTINGS, SaveData.Inst.IsNewItem);
                case SECTION_TYPE.TIPS:
                    return SaveData.Inst.AreNewTips();
                default:
                    // MAIN is the default case and asks whether any other section has something
                    // new.
                    return IsAnyNewInMain();
            }
        }

        private static bool IsAnyNewCostume(Constants.CHARACTER_TYPE aCharacter, int aCount)
        {
            for (int i = 0; i < aCount; i++)
            {
                if (SaveData.Inst.IsNewCostume(aCharacter, i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether any folder of the main one has something new.
        /// </summary>
        public static bool IsAnyNewInMain()
        {
            foreach (SECTION_TYPE lSection in Enum.GetValues(typeof(SECTION_TYPE)))
            {
                // MAIN is skipped because IsAnyNew sends it back here, which would recurse without
                // end.
                if (lSection != SECTION_TYPE.MAIN && IsAnyNew(lSection))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
