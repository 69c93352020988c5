 /*
  * Shows a tip dialog whose header, wrapped body lines and optional image come from keys built as
  * TIP_<tip>_NAME, _CONTENT and _IMAGE; a missing body or image is skipped. While open it hides
  * the title every frame, and drawing offsets the menu when an image is shown.
  */
 using System;
using BeatEmUpGame.UI;
using IxnoNix.Framework;
using BeatEmUpGame.Data;
using BeatEmUpGame.GameStates;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

namespace BeatEmUpGame.GameUI
{
    class TipContainer : GameCascadeMenu
    {
        private string mTip;
        private IxnoNix.Framework.Image mImg;
        public TipContainer(BeatEmUpGame.Constants.TIP aTip)
        {
            mTip = aTip.ToString();
        }
        
        public TipContainer(string aTip)
        {
            mTip = aTip;
        }

        protected override void InitializeComponent()
        {
            AddHeader("TIP_" + mTip + "_NAME", "", "", "");

            var tipText = Assets.TEXT_MANAGER.GetText("TIP_" + mTip + "_CONTENT");
            if (tipText != null)
            {
                //text
                string carefullyprocessed = Commands.PutWordWraps(tipText, Width / Skin.Font.CharSize.X, ' ');
                
                //text lines
                string[] lines = carefullyprocessed.Split('\n');
                foreach (var line in lines)
                {
                    AddComponent(new TextItem(Skin, line, false, true, false, null));
                }
            }

            //image top
            string name = Globals.GetGlobalString("TIP_" + mTip + "_IMAGE", null);
            if (name != null)
            {
                IxnoNix.Framework.Image aux;
                if (Assets.IMGLIB_HUD_PROPS.TryGetImage(name,out aux))
                    mImg = aux;
            }

            Height += 8;//padding
            AddDoneButton("GOT_IT");
            AutoCenter();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            TitleState.HideTitle();
        }

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            if (mImg != null)
            {
                g.DrawImage(mImg, 177 + Commands.GetInterpolatedValue(FocusedValue, 1, 0, Interpolation.EaseInQuad, 0, 32), offsetY,
                    1, 1, 0, Color.White, focusValue * FocusedValue);
                offsetX = -177 + Width / 2 + 10;
            }
            base.Draw(g, time, offsetX, offsetY, focusValue);
        }

    }
}
