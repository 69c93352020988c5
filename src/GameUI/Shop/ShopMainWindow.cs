/*
 * Shop menu built as a roulette of categories: costumes for three characters, extra characters,
 * extra settings and tips, plus an exit entry. Each category entry reports how many items in its
 * Constants array SaveData marks as owned, sold or available, out of the array's total. Each entry
 * also reports whether any of those items is new. Selecting a category replaces the roulette's
 * list with one sellable entry per array element, followed by a back entry. Dialogue, quick help,
 * pop-ups and leaving the shop all go through the container and callbacks given to the
 * constructor, which every entry built here shares.
 */
using System;
using System.Collections.Generic;
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using BeatEmUpGame.UI;
using IxnoNix.Core;
using IxnoNix.Services;

namespace BeatEmUpGame.GameUI.Shop
{
    internal class ShopMainWindow : GameCascadeMenu
    {
        /// <summary>
        /// Container that sellable items open their pop-ups in; it is passed to every SoldableItem
        /// factory call.
        /// </summary>
        private IUIContainer mPopUpContainer;
        /// <summary>
        /// Must be non-null, because Exit invokes it directly.
        /// </summary>
        private Action<string> TalkAction;
        private Action<string> QuickHelpAction;
        /// <summary>
        /// Optional; Exit skips it when it is null.
        /// </summary>
        private Action ExitAction;

        public ShopMainWindow(IUIContainer aPopUpContainer, Action<string> aTalkAction, Action<string> aQuickHelpAction, Action aExitAction)
        {
            Skin = UISkin.Default;
            mPopUpContainer = aPopUpContainer;
            TalkAction = aTalkAction;
            QuickHelpAction = aQuickHelpAction;
            ExitAction = aExitAction;
        }

        /// <summary>
        /// Builds one RouletteSelector whose top level holds six category entries followed by the
        /// entry from CreateExit. Each category pairs a PerformAction that swaps in a sub-list with
        /// a CountMethod and a NewEvaluator that read SaveData. The characters and tips entries use
        /// SaveData methods directly as their new flag. The roulette's OnExit calls
        /// Commands.GoBackToTitleLastPosition. X and Y are assigned after AutoCenter, so the values
        /// 24 and 16 override any position AutoCenter set.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.MarkSelected = false;
            this.AddHeader("SHOP_INVENTORY");

            this.AddComponent(
                new RouletteSelector(
                    this, //parentRoulette
                    new RouletteSelector.IItem[] 
                    {
                        new RouletteSelector.GenericItem()
                            {
                                Image = ImageLibraryCollections.Inst.Get("gal").GetImage("big_portrait"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_GAL_COSTUMES"),
                                Icon = ImageLibraryCollections.Inst.Get("gal").GetImage("life_image"),
                                PerformAction = GoToGalCostumes,
                                CountMethod = CountGalCostumes,
                                NewEvaluator = IsAnyNewGalCostume,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_GAL_COSTUMES"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        new RouletteSelector.GenericItem()
                            {
                                Image = ImageLibraryCollections.Inst.Get("minotaur").GetImage("big_portrait"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_MINOTAUR_COSTUMES"),
                                Icon = ImageLibraryCollections.Inst.Get("minotaur").GetImage("life_image"),
                                PerformAction = GoToMinotaurCostumes,
                                CountMethod = CountMinotaurCostumes,
                                NewEvaluator = IsAnyNewMinotaurCostume,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_MINOTAUR_COSTUMES"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        new RouletteSelector.GenericItem()
                            {
                                Image = ImageLibraryCollections.Inst.Get("master").GetImage("big_portrait"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_MASTER_COSTUMES"),
                                Icon = ImageLibraryCollections.Inst.Get("master").GetImage("life_image"),
                                PerformAction = GoToMasterCostumes,
                                CountMethod = CountMasterCostumes,
                                NewEvaluator = IsAnyNewMasterCostume,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_MASTER_COSTUMES"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        new RouletteSelector.GenericItem()
                            {
                                Image = ImageLibraryCollections.Inst.Get("thaichick").GetImage("knee_0"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_EXTRA_CHARACTERS"),
                                Icon = Assets.IMGLIB_HUD_PROPS.GetImage("sign_characters_small"),
                                PerformAction = InitializeCharactersFolder,
                                NewEvaluator = SaveData.Inst.IsAnyNewCharacter,
                                CountMethod = CountCharacters,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_EXTRA_CHARACTERS"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        new RouletteSelector.GenericItem()
                            {
                                Image = Assets.IMGLIB_HUD_PROPS.GetImage("sign_extra_big"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_EXTRA_SETTINGS"),
                                Icon = Assets.IMGLIB_HUD_PROPS.GetImage("sign_extra_small"),
                                PerformAction = InitializeExtraFolder,
                                NewEvaluator = IsAnyNewExtraSetting,
                                CountMethod = CountExtraSettings,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_EXTRA_SETTINGS"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        new RouletteSelector.GenericItem()
                            {
                                Image = Assets.IMGLIB_HUD_PROPS.GetImage("sign_tip_big"),
                                Name = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_TIPS"),
                                Icon = Assets.IMGLIB_HUD_PROPS.GetImage("sign_tip_small"),
                                DisableBorder = true,
                                PerformAction = InitializeTipFolder,
                                NewEvaluator = SaveData.Inst.AreNewTips,
                                CountMethod = CountTips,
                                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_LINK_TO_TIPS"),
                                Talk = TalkAction,
                                QuickHelp = QuickHelpAction,
                            },
                        CreateExit(),
                    }
                ) 
                { 
                    OnExit = Commands.GoBackToTitleLastPosition
                }
            );

            this.AutoCenter();
            this.X = 24;
            this.Y = 16;
        }

        /// <summary>
        /// Returns true at the first new costume index. It checks the same index range, 0 up to the
        /// master costume array length, that CountMasterCostumes and GoToMasterCostumes use. An
        /// empty array gives false.
        /// </summary>
        private static bool IsAnyNewMasterCostume()
        {
            for (int i = 0; i < Constants.SHOP_COSTUMES_MASTER.Length; i++)
            {
                if (SaveData.Inst.IsNewCostume(Constants.CHARACTER_TYPE.MASTER, i))
                    return true;
            }

            return false;
        }

        private static bool IsAnyNewMinotaurCostume()
        {
            for (int i = 0; i < Constants.SHOP_COSTUMES_MINOTAUR.Length; i++)
            {
                if (SaveData.Inst.IsNewCostume(Constants.CHARACTER_TYPE.MINOTAUR, i))
                    return true;
            }

            return false;
        }

        private static bool IsAnyNewGalCostume()
        {
            for (int i = 0; i < Constants.SHOP_COSTUMES_GAL.Length; i++)
            {
                if (SaveData.Inst.IsNewCostume(Constants.CHARACTER_TYPE.GAL, i))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each count method sets max to the array length and amount to the number of entries that
        /// pass the SaveData check. For example, 5 tips with 2 available give amount 2 and max 5.
        /// Tips count availability, extra settings and characters count sales, and costumes count
        /// ownership by index.
        /// </summary>
        private void CountTips(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_TIPS.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsTipAvailable(Constants.SHOP_TIPS[i]))
                    amount++;
        }

        private void CountExtraSettings(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_EXTRA_SETTINGS.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsSold(Constants.SHOP_EXTRA_SETTINGS[i]))
                    amount++;
        }

        private void CountCharacters(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_CHARACTERS.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsSoldCharacter(Constants.SHOP_CHARACTERS[i]))
                    amount++;
        }

        private void CountGalCostumes(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_COSTUMES_GAL.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsCostumeOwned(Constants.CHARACTER_TYPE.GAL, i))
                    amount++;
        }

        private void CountMinotaurCostumes(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_COSTUMES_MINOTAUR.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsCostumeOwned(Constants.CHARACTER_TYPE.MINOTAUR, i))
                    amount++;
        }

        private void CountMasterCostumes(out int amount, out int max)
        {
            amount = 0;
            max = Constants.SHOP_COSTUMES_MASTER.Length;
            for (int i = 0; i < max; i++)
                if (SaveData.Inst.IsCostumeOwned(Constants.CHARACTER_TYPE.MASTER, i))
                    amount++;
        }

        /// <summary>
        /// Swaps the roulette to one costume entry per index of the gal costume array, then a back
        /// entry. The minotaur and master variants below differ only in character type and array.
        /// </summary>
        private void GoToGalCostumes(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            for (int i = 0; i < Constants.SHOP_COSTUMES_GAL.Length; i++)
            {
                items.Add(RouletteSelector.SoldableItem.CreateCostume(Constants.CHARACTER_TYPE.GAL, i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            // ToArray copies the entries, so clearing the list and setting it to null on the next
            // line leave the array given to ReplaceList untouched.
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        private void GoToMinotaurCostumes(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            for (int i = 0; i < Constants.SHOP_COSTUMES_MINOTAUR.Length; i++)
            {
                items.Add(RouletteSelector.SoldableItem.CreateCostume(Constants.CHARACTER_TYPE.MINOTAUR, i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        private void GoToMasterCostumes(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            for (int i = 0; i < Constants.SHOP_COSTUMES_MASTER.Length; i++)
            {
                items.Add(RouletteSelector.SoldableItem.CreateCostume(Constants.CHARACTER_TYPE.MASTER, i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        /// <summary>
        /// Replaces the roulette's list with a single back entry.
        /// </summary>
        private void FolderTest(RouletteSelector r)
        {
            r.ReplaceList(new RouletteSelector.IItem[]
                              {
                                  CreateBack()
                              });
        }

        /// <summary>
        /// The tip, extra-setting and character folders follow the costume pattern, except that
        /// they pass each array element itself, not its index, to the SoldableItem factory.
        /// </summary>
        private void InitializeTipFolder(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            foreach (var i in Constants.SHOP_TIPS)
            {
                items.Add(RouletteSelector.SoldableItem.CreateTip(i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        private void InitializeExtraFolder(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            foreach (var i in Constants.SHOP_EXTRA_SETTINGS)
            {
                items.Add(RouletteSelector.SoldableItem.CreateItem(i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        private void InitializeCharactersFolder(RouletteSelector r)
        {
            List<RouletteSelector.IItem> items = new List<RouletteSelector.IItem>();
            foreach (var i in Constants.SHOP_CHARACTERS)
            {
                items.Add(RouletteSelector.SoldableItem.CreateCharacter(i, mPopUpContainer, TalkAction, QuickHelpAction));
            }
            items.Add(CreateBack());
            r.ReplaceList(items.ToArray());
            items.Clear(); items = null;
        }

        /// <summary>
        /// Runs four steps in order. It shows a goodbye line whose key ends in a suffix Rnd chooses
        /// from 1, 2 and 3. It empties the roulette's list, then runs the optional exit callback,
        /// then plays the shop-leave sound.
        /// </summary>
        private void Exit(RouletteSelector obj)
        {
            TalkAction.Invoke(Assets.TEXT_MANAGER.GetText("SHOP_SEE_YOU_LATER_" + Rnd.Inst.Choose("1", "2", "3")));
            obj.ReplaceList(new RouletteSelector.IItem[0]);
            if (ExitAction != null)
                ExitAction.Invoke();
            AudioLoader.Inst.PerformAction("misc_ev_shop_leave");
        }

        /// <summary>
        /// A back entry has no description, count, new flag or Talk callback. Its action calls Back
        /// on the roulette that triggered it.
        /// </summary>
        private RouletteSelector.GenericItem CreateBack()
        {
            return new RouletteSelector.GenericItem()
            {
                Image = Assets.IMGLIB_HUD_PROPS.GetImage("sign_back_big"),
                Name = Assets.TEXT_MANAGER.GetText("SHOP_BACK"),
                Icon = Assets.IMGLIB_HUD_PROPS.GetImage("sign_back_small"),
                PerformAction = (r) => { r.Back(); },
            };
        }

        /// <summary>
        /// The exit entry reuses the back images but runs Exit instead of Back. It has a
        /// description and quick help but no Talk callback.
        /// </summary>
        private RouletteSelector.GenericItem CreateExit()
        {
            return new RouletteSelector.GenericItem()
            {
                Image = Assets.IMGLIB_HUD_PROPS.GetImage("sign_back_big"),
                Name = Assets.TEXT_MANAGER.GetText("SHOP_EXIT"),
                Icon = Assets.IMGLIB_HUD_PROPS.GetImage("sign_back_small"),
                SelectDescription = Assets.TEXT_MANAGER.GetText("SHOP_EXIT"),
                PerformAction = Exit,
                QuickHelp = QuickHelpAction,
            };
        }

        /// <summary>
        /// Returns true as soon as any extra setting is new; an empty array gives false.
        /// </summary>
        private static bool IsAnyNewExtraSetting()
        {
            foreach (var i in Constants.SHOP_EXTRA_SETTINGS)
                if (SaveData.Inst.IsNewItem(i))
                    return true;

            return false;
        }
    }
}
