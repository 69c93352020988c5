/*
 * Builds a pop-up as a CascadeMenu: a title, the message word-wrapped into one component per line,
 * and a button that closes and pops it and also takes CANCEL. After building, it centers itself.
 * Subclasses reuse AddMessage and CenterPopUp with their own buttons.
 */
using IxnoNix.Services;

namespace BeatEmUpGame.UI
{
    /// <summary>
    /// A pop-up with a title, a message and one button that closes it. Title and message are text keys
    /// formatted with the three arguments; aCenterX &lt; 0 centers it in its container.
    /// </summary>
    public class MessageBox : CascadeMenu
    {
        /// <summary>
        /// Fixed before building, so word wrapping uses it; SetTitle may widen it first.
        /// </summary>
        private const int DEFAULT_WIDTH = 192;

        private readonly string mTitleKey;
        private readonly string mMessageKey;
        private readonly string mButtonKey;
        private readonly string[] mArgs;
        private readonly int mCenterX;

        public MessageBox(string aTitleKey, string aMessageKey, string aButtonKey = "OK", string aArg0 = "", string aArg1 = "", string aArg2 = "", int aCenterX = -1)
        {
            Skin = UISkin.Default;
            Width = DEFAULT_WIDTH;

            mTitleKey = aTitleKey;
            mMessageKey = aMessageKey;
            mButtonKey = aButtonKey;
            mArgs = new[] { aArg0, aArg1, aArg2 };
            mCenterX = aCenterX;
        }

        protected override void InitializeComponent()
        {
            AddMessage();

            AddComponent(new TextItem(Skin, mButtonKey, true, true, false, CloseAndPop));
            SetLastAsCancelComponent();

            CenterPopUp();
        }

        protected void AddMessage()
        {
            // Runs before wrapping, so a title wider than DEFAULT_WIDTH also widens the message
            // lines.
            SetTitle(mTitleKey, mArgs[0], mArgs[1], mArgs[2]);

            string lMessage = string.Format(LocalizableTextManager.Inst.GetText(mMessageKey), mArgs[0], mArgs[1], mArgs[2]);
            // Wraps at Width / font width characters, e.g. 192 / 8 = 24 characters with a font 8
            // wide.
            string lWrapped = Commands.PutWordWraps(lMessage, Width / Skin.Font.Width, ' ');
            foreach (string lLine in lWrapped.Split('\n'))
            {
                // Each wrapped line becomes its own component, stacked by AddComponent.
                AddComponent(new TextItem(Skin, lLine, false, true, false, null));
            }

            // Adds a gap between the message and the buttons.
            Height += Skin.Margin;
        }

        protected void CenterPopUp()
        {
            UICommands.CenterComponent(this);
            // A non-negative mCenterX replaces X so the box's middle sits there. For example, 160
            // with width 192 gives X = 64.
            if (mCenterX >= 0)
            {
                X = mCenterX - Width / 2;
            }
        }
    }
}
