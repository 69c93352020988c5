/*
 * Builds the gameplay settings menu: difficulty, then friendly hit with more than one player or
 * the extra HUD otherwise, then speed and a done button.
 */
using System;
using BeatEmUpGame.Data;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;
using IxnoNix.Core;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    class GameplaySettingsMenu : GameCascadeMenu
    {
		private bool mMoreThatOnePlayer;
		
        public GameplaySettingsMenu(bool aMoreThanOnePlayer)
        {
			mMoreThatOnePlayer = aMoreThanOnePlayer;
        }

        protected override void InitializeComponent()
        {
            AddHeader("GAMEPLAY_SETTINGS", "", "","");
	
			AddDifficultySelector();
			
			if(mMoreThatOnePlayer)
			{
				int lFriendlyFireIndex;
				string lFriendlyFireString;
				GameUICommands.GetCsvEnumData<Constants.FRIENDLY_HIT_MODE>(
					SaveData.Inst.CurrentFriendlyHitMode.ToString(), 
					out lFriendlyFireIndex, 
					out lFriendlyFireString
				);
				
				
				Selector FriendlyHitSelector = new Selector(Skin, "FRIENDLY_HIT", true,
					SaveData.Inst.CurrentFriendlyHitMode.ToString(), 
					GameUICommands.SetFriendlyHit, lFriendlyFireString.Split(new char[]{ ',' }), Width);
				
				AddComponent(FriendlyHitSelector);
			}
			else
			{
				AddExtraHudSelector();
			}
			
			AddSpeedSelector();

			Commands.SetForcedEndingFlags("CLEAR");

			if(Program.FORCE_FIRST_STAGE != null && Program.FORCE_FIRST_STAGE.StartsWith("ending"))
			{
                Commands.SetForcedEndingFlags("HOSTAGE_DEATH");
                Commands.SetForcedEndingFlags("GIRLS_IN_CELL");
                Commands.SetForcedEndingFlags("THROUGH_CAVE");
				
                AddSelector("EVENT_1", "HOSTAGE_DEATH", 
                    new[] { "HOSTAGE_DEATH", "HOSTAGE_SAVED", "DRAMATIC_GIRL_DEATH", "REFUGE_SAVED", "REFUGE_TORCHED"},
                    Commands.SetForcedEndingFlags);

                AddSelector("EVENT_2", "GIRLS_IN_CELL", 
                    new[] { "GIRLS_IN_CELL", "GIRLS_SAVED"},
                    Commands.SetForcedEndingFlags);

                AddSelector("EVENT_3", "THROUGH_CAVE", 
                    new[] { "THROUGH_CAVE", "SPY_SAVED", "SPY_DEATH"},
                    Commands.SetForcedEndingFlags);				
			}

            AddDoneButton("GO_FOR_IT");
            AutoCenter();
			Y += 32;
        }

    }
}
