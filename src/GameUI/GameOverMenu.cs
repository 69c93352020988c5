/*
 * Builds the end-of-game menu, choosing its header and options by game mode; training offers a
 * next-training option until the last grade.
 */
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    class GameOverMenu : GameCascadeMenu
    {
        protected override void InitializeComponent()
        {
			if(GameSession.Inst.GameMode == GameSession.GAME_MODE.STORY)
			{
				AddHeader("TITLE_GAME_OVER_MENU", "", "","");
			
				if(Commands.IsFirstStoryLevel())
				{
					AddOption("RESTART_GAME", Commands.RestartGame);
					AddInGameBackToTitleOption(true);
				}
				else
				{
					AddOption("RETRY", Commands.Retry);
					AddInGameBackToTitleOption(false);
				}
			}
			else
			{	
				AddHeader("TITLE_GAME_END_MENU", "","","");
            	
				if(GameSession.Inst.GameMode == GameSession.GAME_MODE.VS)
				{			
					AddOption("RETRY", Commands.StartVsMode);
                	AddOption("CHARACTER_CHANGE", Commands.VsModeChangeCharacters);
					
					AddInGameBackToTitleOption(false);
				}
				else if(GameSession.Inst.GameMode == GameSession.GAME_MODE.TRAINING)
				{
					if(Commands.GetTrainingGrade() < Constants.LAST_TRAINING)
					{
						AddOption("NEXT_TRAINING", ToNextTraining);
    					SetLastAsDefault();
					}
					AddOption("RETRY", Commands.StartTrainingMode);
					
					AddInGameBackToTitleOption(true);
					SetLastAsCancelComponent();
				}
				else if(GameSession.Inst.GameMode == GameSession.GAME_MODE.SCORE_ATTACK)
				{
					AddOption("RETRY", Commands.StartScoreAttackMode);
                	AddOption("CHARACTER_CHANGE", Commands.StartSelectionScreenScoreAttack);
					AddInGameBackToTitleOption(true);
				}
				else
				{	
					AddInGameBackToTitleOption(false);
				}
			}
			
            AutoCenter();
        }
		
		/// <summary>
		/// Raises the training grade by one, then restarts training.
		/// </summary>
		private static void ToNextTraining()
			{
				Commands.SetTrainingGrade(Commands.GetTrainingGrade() + 1);
				Commands.StartTrainingMode();
			}

        private void GoToVsMenu()
        {
            Container.Push(new VsModeSelectionMenu());
        }
    }
}
