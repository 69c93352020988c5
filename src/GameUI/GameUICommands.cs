/*
 * Static helpers used by the game menus. They build a component layer of a fixed 354 by 200 size
 * and center components on it. They log the player's chosen difficulty, speed, HUD mode and
 * friendly-hit setting, then write each one to SaveData. They also build option lists for
 * selectors. Each list builder walks an enum in declaration order and keeps only the values
 * SaveData reports as available, then returns them as one comma-separated string plus the position
 * of the current value in that string. The message-box helpers push pop-ups onto a container that
 * the caller supplies.
 */
using System;
using BeatEmUpGame.UI;
using BeatEmUpGame.Scripts;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Services;
using BeatEmUpGame.Data;
using IxnoNix.Core;

namespace BeatEmUpGame.GameUI
{
    static class GameUICommands
    {
        public static ComponentLayerGroup CreateComponentLayer(UIComponent aFirstComponent, UISkin aSkin = null)
        {
            // A null skin falls back to UISkin.Default, so callers may leave the argument out.
            if (aSkin == null) aSkin = UISkin.Default;
            ComponentLayerGroup group = new ComponentLayerGroup(aSkin, 0, 0, 354, 200);

            // With a null first component the group is returned empty, and components can be
            // pushed onto it later.
            if (aFirstComponent != null)
            {
                group.Push(aFirstComponent);
            }

            return group;
        }

        public static void CenterComponentInScreen(UIComponent aComponent)
        {
            // 177 and 100 are half of the 354 by 200 size that CreateComponentLayer uses.
            UICommands.CenterComponent(aComponent, 177, 100);
        }

        internal static void SetDifficulty(string difficultyKey)
        {
            App.Inst.Log("Sets Difficulty to: " + difficultyKey);
            // Constants.GetDifficulty turns the key string into an enum value before SaveData
            // stores it.
            SaveData.Inst.SetDifficulty(Constants.GetDifficulty(difficultyKey));
        }

        /// <summary>
        /// matchIndex counts how many available values come before the current difficulty. Example:
        /// with three available values A, B and C and C current, csvEnum becomes "A,B,C" and
        /// matchIndex becomes 2 (A adds 1, B adds 1, C sets matched). If the current value is not
        /// available, matchIndex ends equal to the number of listed values. If no value is
        /// available, csvEnum stays null and matchIndex stays 0.
        /// </summary>
        internal static void GetAvailableDifficultyKeys(out int matchIndex, out string csvEnum)
        {
            var difficulties = Enum.GetValues(typeof(Constants.DIFFICULTY));
            csvEnum = null;
            matchIndex = 0;
            bool matched = false;
            foreach (Constants.DIFFICULTY i in difficulties)
            {
                if (SaveData.Inst.IsDifficultyAvailable(i))
                {
                    // Once matched is set, the increment below stops, so matchIndex stays at the
                    // current value's position.
                    if (!matched && i == SaveData.Inst.CurrentDifficulty)
                        matched = true;

                    // A null csvEnum marks the first listed value, so no leading comma is written.
                    if (csvEnum == null)
                    {
                        csvEnum = i.ToString();
                    }
                    else
                    {
                        csvEnum += "," + i.ToString();
                    }

                    if (!matched)
                        matchIndex++;
                }
            }
        }

        internal static void SetSpeed(string speedKey)
        {
            App.Inst.Log("Sets Speed to: " + speedKey);
            SaveData.Inst.SetSpeed(Constants.GetSpeed(speedKey));
        }

        internal static void SetExtraHud(string extraHud)
        {
            App.Inst.Log("Set ExtraHud to: " + extraHud);
            SaveData.Inst.SetExtraHud(Constants.GetExtraHudMode(extraHud));
        }

        /// <summary>
        /// Uses the same scheme as GetAvailableDifficultyKeys, applied to SPEED values and the
        /// current speed.
        /// </summary>
        internal static void GetAvailableSpeedKeys(out int matchIndex, out string csvEnum)
        {
            var speeds = Enum.GetValues(typeof(Constants.SPEED));
            csvEnum = null;
            matchIndex = 0;
            bool matched = false;
            foreach (Constants.SPEED i in speeds)
            {
                if (SaveData.Inst.IsSpeedAvailable(i))
                {
                    if (!matched && i == SaveData.Inst.CurrentSpeed)
                        matched = true;

                    if (csvEnum == null)
                    {
                        csvEnum = i.ToString();
                    }
                    else
                    {
                        csvEnum += "," + i.ToString();
                    }

                    if (!matched)
                        matchIndex++;
                }
            }
        }

        /// <summary>
        /// Uses the same scheme again for EXTRA_HUD_MODE values against the current HUD mode.
        /// </summary>
        internal static void GetAvailableExtraHud(out int matchIndex, out string csvEnum)
        {
            var values = Enum.GetValues(typeof(Constants.EXTRA_HUD_MODE));
            csvEnum = null;
            matchIndex = 0;
            bool matched = false;
            foreach (Constants.EXTRA_HUD_MODE i in values)
            {
                if (SaveData.Inst.IsExtraHudAvailable(i))
                {
                    if (!matched && i == SaveData.Inst.CurrentExtraHudMode)
                        matched = true;

                    if (csvEnum == null)
                    {
                        csvEnum = i.ToString();
                    }
                    else
                    {
                        csvEnum += "," + i.ToString();
                    }

                    if (!matched)
                        matchIndex++;
                }    
            }
        }

        /// <summary>
        /// Generic form of the builders above. Availability is checked by value name, and the
        /// current value is found by comparing each name with current, which is case-sensitive
        /// string equality. A null current, or one that matches no available name, leaves
        /// matchIndex equal to the count of listed values.
        /// </summary>
        internal static void GetCsvEnumData<TEnum>(string current, out int matchIndex, out string csvEnum) where TEnum : struct
        {
            var values = Enum.GetValues(typeof(TEnum));
            csvEnum = null;
            matchIndex = 0;
            bool matched = false;
            foreach (TEnum i in values)
            {
                if (SaveData.Inst.IsEnumValueAvailable<TEnum>(i.ToString()))
                {
                    if (!matched && i.ToString() == current)
                        matched = true;

                    if (csvEnum == null)
                    {
                        csvEnum = i.ToString();
                    }
                    else
                    {
                        csvEnum += "," + i.ToString();
                    }

                    if (!matched)
                        matchIndex++;
                }
            }
        }

        #region FRIENDLY HIT
        internal static void SetFriendlyHit(string friendlyHitKey)
        {
            App.Inst.Log("Sets Friendly Hit to: " + friendlyHitKey);
            SaveData.Inst.CurrentFriendlyHitMode = GetFriendlyHit(friendlyHitKey);
        }

        internal static Constants.FRIENDLY_HIT_MODE GetFriendlyHit(string friendlyHitKey)
        {
            Constants.FRIENDLY_HIT_MODE fhm = Constants.FRIENDLY_HIT_MODE.DISABLED;
            // If the key is null or does not parse, TryParse returns false and sets fhm to the
            // enum's zero value, and that value is what gets returned.
            Enum.TryParse<Constants.FRIENDLY_HIT_MODE>(friendlyHitKey, out fhm);
            return fhm;
        }
        #endregion
        #region MESSAGE BOXES
        /// <summary>
        /// Returns true after pushing a pop-up when fewer input devices are connected than needed,
        /// so the caller can stop what it was doing. Otherwise it pushes nothing and returns false.
        /// The message key carries the count, so a neededAmount of 2 selects
        /// NOT_ENOUGH_DEVICES_MESSAGE_2. The pop-up's callback pushes an InputConfigComponent onto
        /// the same container.
        /// </summary>
        internal static bool CreateConfigInputRequestConfirmation(IUIContainer container, int neededAmount)
        {
            if (Commands.GetConnectedInputAmount() < neededAmount)
            {
                container.Push(new ConfirmationPopUp("NOT_ENOUGH_DEVICES_TITLE", "NOT_ENOUGH_DEVICES_MESSAGE_" + neededAmount, true, () => { container.Push(new InputConfigComponent(null)); }));
                return true;
            }

            return false;
        }


        internal static void ShowUnderConstructionMessage(IUIContainer container)
        {
            container.Push(new MessageBox("NOT_IMPLEMENTED_TITLE", "NOT_IMPLEMENTED_MESSAGE"));
        }
        #endregion
    }
}
