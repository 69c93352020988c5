/*
 * Builds a message box with YES and NO buttons, where the constructor flag picks the default. NO
 * is always the cancel component, so a first CANCEL moves to NO and a second answers NO.
 */
using System;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A message box answered with YES or NO: it closes, pops itself and then calls the answer's action.
    /// </summary>
    public class ConfirmationPopUp : MessageBox
    {
        private readonly bool mYesByDefault;
        private readonly Action mYesAction;
        private readonly Action mNoAction;

        public ConfirmationPopUp(string aTitleKey, string aMessageKey, bool aYesByDefault, Action aYesAction, Action aNoAction = null, int aCenterX = -1, string aArg0 = "", string aArg1 = "", string aArg2 = "")
            : base(aTitleKey, aMessageKey, null, aArg0, aArg1, aArg2, aCenterX)
        {
            mYesByDefault = aYesByDefault;
            mYesAction = aYesAction;
            mNoAction = aNoAction;
        }

        protected override void InitializeComponent()
        {
            AddMessage();

            AddComponent(new TextItem(Skin, "YES", true, true, false, () => Answer(mYesAction)));
            if (mYesByDefault)
            {
                SetLastAsDefault();
            }

            AddComponent(new TextItem(Skin, "NO", true, true, false, () => Answer(mNoAction)));
            if (!mYesByDefault)
            {
                SetLastAsDefault();
            }
            SetLastAsCancelComponent();

            CenterPopUp();
        }

        private void Answer(Action aAction)
        {
            // The pop-up is popped before the answer's action runs, so anything the action pushes
            // lands above the layer below this one. A null action just closes.
            Close(() =>
            {
                Container.Pop();
                if (aAction != null)
                {
                    aAction();
                }
            });
        }
    }
}
