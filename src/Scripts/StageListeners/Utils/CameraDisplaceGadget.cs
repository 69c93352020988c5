/*
 * Eases the camera offset from zero to a fixed destination over a duration: each update maps
 * LifeTime through the given interpolation function and adds the blended X and Y to GameField's
 * offsets. Because it adds rather than assigns, OnAdded turns on the stage player's
 * AutoResetCameraOffset.
 */
namespace BeatEmUpGame.Scripts.StageListeners.Utils
{
    using BeatEmUpGame.Data;
    using IxnoNix.Core;
    internal class CameraDisplaceGadget : BeatEmUpGame.Data.StagePlayer.Gadget
    {
        private int mDestinationX;
        private int mDestinationY;
        private Interpolation.Function mFunction;
        /// <summary>
        /// Defaults to 1, but the constructor always overwrites it.
        /// </summary>
        private float mDuration = 1;
        public CameraDisplaceGadget(int aCameraOffsetX, int aCameraOffsetY, float aDuration, Interpolation.Function aFunction)
        {
            this.mDestinationX = aCameraOffsetX;
            this.mDestinationY = aCameraOffsetY;
            this.mDuration = aDuration;
            this.mFunction = aFunction;
        }
        public override void OnAdded()
        {
            base.OnAdded();
            StagePlayer.Inst.AutoResetCameraOffset = true;
        }
        public override void Update(float aDelta)
        {
            base.Update(aDelta);

            float truckV = this.mFunction(MathBasics.GetValuePortion(this.LifeTime, 0, this.mDuration));
            GameField.Inst.CameraOffsetX += MathBasics.Round(MathBasics.Median(0, this.mDestinationX, truckV));
            GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(0, this.mDestinationY, truckV));
        }
    }
}
