/*
 * Lists each main character's saved time-attack record under the mode's name, showing dashes when
 * the time is not above zero.
 */
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;

namespace BeatEmUpGame.GameUI
{
    /// <summary>
    /// An extra mode's records: the best time of each main character.
    /// </summary>
    class ExtraModeMenu : GameCascadeMenu
    {
        private readonly GameSession.GAME_MODE mMode;

        public ExtraModeMenu(GameSession.GAME_MODE aMode)
        {
            mMode = aMode;
        }

        protected override void InitializeComponent()
        {
            AddHeader(mMode.ToString());

            foreach (Constants.CHARACTER_TYPE lCharacter in Constants.MAIN_CHARACTERS)
            {
                float lTime = SaveData.Inst.GetTimeAttackTime(lCharacter.ToString());
                string lRecord = lTime > 0 ? Commands.GetTimeStringMSH(lTime) : "--:--";
                AddComponent(new TextItem(Skin, Commands.GetCharacterName(lCharacter) + "  " + lRecord, false, true, false, null));
            }

            AddCancelButton();
            AutoCenter();
        }
    }
}
