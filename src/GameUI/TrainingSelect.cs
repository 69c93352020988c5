/*
 * Lists three training levels for one character: level 1 is always selectable, and levels 2 and 3
 * only when Commands reports them available; otherwise they are shown as plain text. Picking level
 * n sets training grade n−1 and closes the menu.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;



namespace BeatEmUpGame.GameUI
{
    class TrainingSelect : GameCascadeMenu
    {
        private BeatEmUpGame.Constants.CHARACTER_TYPE mCharacterType;

        public TrainingSelect(Constants.CHARACTER_TYPE aCharacter)
        {
            mCharacterType = aCharacter;
        }

        protected override void InitializeComponent()
        {
            AddHeader("TITLE_TRAINING_SELECTOR", "", "", "");

            AddOption("OPTION_TRAINING_1", ToTraining1);

            //training 2
            if (Commands.IsTraining2Available(mCharacterType))
            {
                AddOption("OPTION_TRAINING_2", ToTraining2);
            }
            else
            {
                AddComponent(new UI.TextItem(Skin, "OPTION_TRAINING_2", true, false, false, null));
            }

            //training 3
            if (Commands.IsTraining3Available(mCharacterType))
            {
                AddOption("OPTION_TRAINING_3", ToTraining3);
            }
            else
            {
                AddComponent(new UI.TextItem(Skin, "OPTION_TRAINING_3", true, false, false, null));
            }

            AutoCenter();
            Y += 32; //offset top
        }

        private void ToTraining3() 
        {
            Commands.SetTrainingGrade(2);
            CloseAndPop();
        }

        private void ToTraining2()
        {
            Commands.SetTrainingGrade(1);
            CloseAndPop();
        }

        private void ToTraining1()
        {
            Commands.SetTrainingGrade(0);
            CloseAndPop();
        }
        
    }
}
