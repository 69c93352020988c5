/*
 * Shows a horizontal carousel of IItem entries, enlarges the selected one above it, and lets item
 * actions open nested lists with ReplaceList or step back with Back. Update runs a fade value,
 * mEnterValue, down while a list change is pending in mNewList and swaps the list in once it
 * reaches zero; otherwise it fades back up and drives each item and the scroll tweener. Process
 * reads input only when no swap is pending and the fade is nearly complete. Draw paints the
 * selected card first and the wheel over it. TestItem, GenericItem and SoldableItem are the item
 * kinds; SoldableItem's factories plug per-kind delegates into one flip-card class backed by
 * SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeatEmUpGame.UI;
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using IxnoNix.Framework.Utils.Animation;

using Colors = IxnoNix.Core.Palette;

namespace BeatEmUpGame.GameUI
{
    //##################################################################################
    //===================================================================== ROULETTE MENU
    //##################################################################################
    class RouletteSelector : UIComponent
    {
        //----------------------------------------------------------------- FIELDS

        private int mSelectedIndex = 0;
        /// <summary>
        /// Scroll position of the wheel as a fractional index. DrawWheel centres the icon at its
        /// integer part, and it is not kept inside 0..count-1; wrap-arounds shift it by whole
        /// multiples of the item count instead.
        /// </summary>
        private Tweener<float> mTweener;
        /// <summary>
        /// Fade between 0 and 1 shared by input gating, wheel layout and the selected card's size;
        /// Update raises it when idle and lowers it while mNewList is pending.
        /// </summary>
        private float mEnterValue;
        /// <summary>
        /// Stack of every list pushed by ReplaceList; the last entry is the level being shown or
        /// switched to, and Back pops it to return to the one below.
        /// </summary>
        private List<List<IItem>> mLinkStack = new List<List<IItem>>();
        /// <summary>
        /// Runs parallel to mLinkStack: each entry is the selected index for that level, saved when
        /// a deeper list is pushed and restored by Update when the level becomes active again.
        /// </summary>
        private List<int> mIndexStack = new List<int>();
        /// <summary>
        /// The list drawn and driven right now. It starts empty rather than null, so the
        /// constructor's ReplaceList leaves the first list pending and Update swaps it in on the
        /// first frame.
        /// </summary>
        private List<IItem> mItems = new List<IItem>();
        /// <summary>
        /// Pending list; non-null means a transition is running. An empty pending list means exit:
        /// Update fades out slowly and then calls OnExit instead of swapping.
        /// </summary>
        private List<IItem> mNewList;
        /// <summary>
        /// Menu whose Width and Height place the enlarged selected card relative to the screen
        /// centre in DrawSelectedItem.
        /// </summary>
        private CascadeMenu mOwner;
        private bool mEnd = true;

        //----------------------------------------------------------------- CONSTRUCTOR

        public RouletteSelector(CascadeMenu menu, params IItem[] aItems)
        {
            // The tweener starts at index 0 and uses TweenerInterpolation, so every DisplaceTo
            // follows the same accelerate-and-brake curve.
            mTweener = new Tweener<float>(0, TweenerInterpolation);

            // Width starts at 141 and is nudged up by one whenever MathBasics.IsPair does not
            // accept it; DrawSelectedItem reuses Width for the card, so the card is as wide as the
            // wheel.
            Width = 141;
            if (!MathBasics.IsPair(Width)) Width += 1;
            // Height 128 covers the wheel strip; DrawSelectedItem sizes the card as Height - 32,
            // which is 96 pixels.
            Height = 128;
            Skin = UISkin.Default;

            // Marks the component as one that can take focus; DrawWheel's marker arrows and pulse
            // are drawn only while Focused.
            IsSelectable = true;

            mOwner = menu;

            // The first list goes through the same path as any nested one, so it is pushed on both
            // stacks with a saved index of 0.
            ReplaceList(aItems);
        }
        
        //----------------------------------------------------------------- CONST PROPERTIES

        private float TweenerInterpolation(float aFrom, float aTo, float aValue)
        {
            // Passes the tween's raw progress through Commands.InterpolationAccelBrakeEx2 and lets
            // MathBasics.Median combine that eased value with the two endpoints, giving the wheel
            // its eased spin.
            return MathBasics.Median(aFrom, aTo, Commands.InterpolationAccelBrakeEx2(aValue));
        }

        //----------------------------------------------------------------- UPDATE AND DRAW METHODS
        
        public override void OnAddedAsComponent(IUIContainer aContainer)
        {
            // Nothing is added to the base behaviour; the selector needs no setup when placed in a
            // container.
            base.OnAddedAsComponent(aContainer);
        }

        /// <summary>
        /// Empties and drops mItems; ReplaceList checks for this null state and installs a new list
        /// immediately instead of waiting for Update's fade.
        /// </summary>
        public override void Dispose()
        {
            mItems.Clear();
            mItems = null;
            
            base.Dispose();
        }

        /// <summary>
        /// Raised by Update once an empty pending list has finished fading out.
        /// </summary>
        public Action OnExit { get; set; }

        /// <summary>
        /// Per frame: advance or finish the list transition, then update every item, then the
        /// tweener. The early return on exit skips both.
        /// </summary>
        public override void Update(float delta)
        {
            base.Update(delta);

            if (mNewList != null)
            {
                // The fade falls at 3 per second when switching to a real list (about a third of a
                // second from 1) but at 0.5 per second when exiting (two seconds from 1).
                mEnterValue -= delta * (mNewList.Count > 0 ? 3 : 0.5f);

                // The swap happens only once the old wheel has fully faded, so the visible list
                // never changes while it is partly drawn.
                if (mEnterValue < 0)
                {
                    mEnterValue = 0;
                    // Exit case: mNewList stays as the empty list, so every later Update drops the
                    // fade below zero again and calls OnExit again until the selector is removed
                    // or given a new list.
                    if (mNewList.Count == 0)
                    {
                        if (OnExit != null) OnExit();
                        return;
                    }
                    else
                    {
                        // The pending list becomes current; clearing mNewList ends the transition
                        // and lets Process accept input again once the fade passes 0.9.
                        mItems = mNewList;
                        mNewList = null;

                        // For a pushed list this is the 0 that ReplaceList stored; after Back it
                        // is the index saved when the deeper list was opened.
                        mSelectedIndex = mIndexStack.Last();
                        // The wheel is first placed at count × 4 and then spun back to the
                        // selected slot, so every list enters with a spin. For 5 items and a saved
                        // index of 2 it goes from 20 down to 2.
                        mTweener.DisplaceTo(mItems.Count * 4, 0, null);
                        mTweener.DisplaceTo(mSelectedIndex, 0.75f, null);
                        // The restored item is told it is selected so it can reset its own state,
                        // as SoldableItem resets its flip and timer.
                        mItems[mSelectedIndex].OnSelect();
                    }
                }
            }
            else
            {
                // Fade-in at 3 per second capped at 1, so a list becomes fully visible about a
                // third of a second after the swap.
                mEnterValue += delta * 3;
                if (mEnterValue > 1) mEnterValue = 1;
            }

            // Every item is updated each frame with a flag telling it whether it is the selected
            // one; the shown item kinds animate only when that flag is true.
            for (int i = 0; i < mItems.Count; i++)
            {
                mItems[i].Update(delta, i == mSelectedIndex);
            }

            // The tweener advances after the items, so a DisplaceTo issued in this Update takes
            // effect in the same frame.
            mTweener.Update(delta);
        }

        /// <summary>
        /// Turns button presses into selection moves, vertical input for the selected item and
        /// accept calls; buttons are consumed, so other components won't see them.
        /// </summary>
        public override void Process(InputProvider input, float delta)
        {
            base.Process(input, delta);

            // No input during a list transition and until the fade reaches 0.9; starting from 0 at
            // 3 per second that is about 0.3 seconds after a swap.
            if (mNewList != null) return;
            if (mEnterValue < 0.9f) return;

            int elementsNum = mItems.Count;
            int prevIndex = mSelectedIndex;
            int horz = 0;
            int vert = 0;
            bool enter = false;

            // Left and right add -1 and +1, so pressing both in the same frame cancels to no move.
            if (input.TryConsume(InputProvider.BTN.LEFT)) horz--;
            if (input.TryConsume(InputProvider.BTN.RIGHT)) horz++;
            // Cancel acts as a jump to the last entry; if the last entry is already selected, it
            // accepts it instead. Lists that put their back or exit entry last get Cancel behaving
            // as back.
            if (input.TryConsume(InputProvider.BTN.CANCEL))
            {
                if (mSelectedIndex == elementsNum - 1)
                {
                    enter = true;
                }
                else
                {
                    // The jump replaces any left/right value rather than adding to it; with 6
                    // items and index 2, horz becomes 6 - 1 - 2 = 3 and the selection lands on
                    // index 5.
                    horz = elementsNum - 1 - mSelectedIndex;
                }
            }

            if (input.TryConsume(InputProvider.BTN.UP)) vert--;
            if (input.TryConsume(InputProvider.BTN.DOWN)) vert++;
            if (input.TryConsume(InputProvider.BTN.ACCEPT)) enter = true;

            // Up and down never move the wheel; they go only to the selected item, which
            // SoldableItem characters use to browse costumes.
            if (vert != 0) mItems[mSelectedIndex].OnMoveVertical(vert);

            if (horz != 0)
            {
                // The old item hears OnLeave before the index changes, even when the move ends on
                // the same entry.
                mItems[mSelectedIndex].OnLeave();

                mSelectedIndex += horz;

                // Wrapping left past 0 selects the last entry and shifts the tweener up by one
                // full lap, so the spin covers one slot instead of sweeping back across the list.
                // With 5 items at index 0 and tweener 0, the tweener jumps to 5 and then eases to
                // 4.
                if (mSelectedIndex < 0)
                {
                    mSelectedIndex = elementsNum - 1;
                    mTweener.DisplaceTo(mTweener.CurrentValue + elementsNum, 0, null);
                }
                else if (mSelectedIndex >= elementsNum)
                {
                    mSelectedIndex = 0;
                    mTweener.DisplaceTo(mTweener.CurrentValue - elementsNum, 0, null);
                }

                // The index can only stay the same when the list has one entry, since a one-step
                // move wraps back onto it; that case plays the cancel sound and does not call
                // OnSelect.
                if (prevIndex != mSelectedIndex)
                {
                    // A 0.35 second spin to the new index, shorter than the 0.75 second spin used
                    // when a list enters.
                    mTweener.DisplaceTo(mSelectedIndex, 0.35f, null);
                    UICommands.PlaySound(Skin.SoundMove);

                    mItems[mSelectedIndex].OnSelect();
                }
                else
                {
                    UICommands.PlaySound(Skin.SoundCancel);
                }
            }

            if (enter)
            {
                // The selector passes itself so an item's action can call ReplaceList or Back on
                // it.
                mItems[mSelectedIndex].OnAccept(this);
            }
        }

        //----------------------------------------------------------------- HIERARCHY METHODS

        public void ReplaceList(params IItem[] aNewItems)
        {
            mNewList = new List<IItem>(aNewItems);

            // The current wheel spins forward by 16 laps of its own length over the transition;
            // with 5 items that is 80 slots. With an empty current list the offset is 0.
            mTweener.DisplaceTo(mTweener.CurrentValue + mItems.Count * 16, 1f, null);

            // Items are initialised every time their list is pushed; SoldableItem uses this to
            // record whether it was already owned, so that buying it later triggers the purchase
            // speech.
            foreach (IItem item in mNewList)
            {
                item.Initialize();
            }

            mLinkStack.Add(mNewList);
            // The index of the level being left is saved into its slot before the new level's 0 is
            // pushed, so Back can return to the same entry.
            if (mIndexStack.Count > 0) mIndexStack[mIndexStack.Count - 1] = mSelectedIndex;
            mIndexStack.Add(0);
            // After Dispose, mItems is null, and the new list is installed at once without the
            // fade-out step.
            if (mItems == null)
            {
                mItems = mNewList;
                mNewList = null;
            }
        }

        /// <summary>
        /// Returns one level: drops the top list and its saved index, and makes the list below
        /// pending so Update fades to it and restores its saved index. The items are not
        /// initialised again.
        /// </summary>
        public void Back()
        {
            if (mLinkStack.Count > 1)
            {
                mLinkStack.RemoveAt(mLinkStack.Count - 1);
                mIndexStack.RemoveAt(mIndexStack.Count - 1);
                mNewList = mLinkStack.Last();
            }
            else
            {
                Console.WriteLine("EXIT SHOP!");
            }
        }

        //----------------------------------------------------------------- DRAW METHODS

        public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            // The enlarged card is drawn first, so the wheel and its marker are painted on top of
            // it.
            DrawSelectedItem(g, time, offsetX, offsetY, focusValue);

            DrawWheel(g, time, offsetX, offsetY, focusValue);
        }

        /// <summary>
        /// Draws the selected item as a large card that grows, lifts and settles while focusValue
        /// climbs. DrawContentMid is called in a transformed space centred on the card;
        /// DrawContentFront is called untransformed at the component's bounds.
        /// </summary>
        private void DrawSelectedItem(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            // When idle, the card's progress is the tween progress times the fade, so it grows
            // only as the wheel settles; during a transition only the fade counts, so the card
            // shrinks with the outgoing list.
            focusValue *= mNewList == null ? mTweener.CurrentProgress * mEnterValue : mEnterValue;
            if (focusValue <= 0) return;

            IItem item = mItems[mSelectedIndex];
            
            // Only the part of focusValue between 0.1 and 1 drives the card; values at or below
            // 0.1 leave nothing to draw.
            focusValue = MathBasics.GetValuePortion(focusValue, 0.1f, 1f);
            if (focusValue <= 0) return;
            
            // The shared scale comes from the upper half of the progress through two eased steps,
            // with 0.2 and 1 as its end values, and is then multiplied by an ease over the lower
            // half. Both axes start from this value.
            float scalingFactorX = Commands.InterpolationAccelBrake(MathBasics.Median(
                                    0.2f,
                                    1f,
                                    Interpolation.EaseInQuad(
                                        MathBasics.GetValuePortion(
                                            focusValue,
                                            0.5f,
                                            1f))));
            
            scalingFactorX *= Interpolation.EaseInOutQuad(
                                MathBasics.GetValuePortion(focusValue,
                                                            0,
                                                            0.5f));
            
            float scalingFactorY = scalingFactorX;

            // X alone is squeezed again by the stretch between 0.5 and 0.75, so the card narrows
            // and widens as it appears.
            scalingFactorX *= MathBasics.Median(
                                    0.2f,
                                    1f,
                                    Interpolation.EaseInOutQuad(
                                        MathBasics.GetValuePortion(
                                            focusValue,
                                            0.5f,
                                            0.75f)));
            
            // Y gets a bump from Interpolation.Jump over the stretch between 0.5 and 0.9, scaled
            // by -0.5, which gives the card a squash-and-stretch pulse that differs from X.
            scalingFactorY += Interpolation.Jump(
                                Interpolation.EaseInOutQuad(
                                    MathBasics.GetValuePortion(
                                        focusValue,
                                        0.5f,
                                        0.9f)))
                                        * -0.5f;
            
            // Both scales must be positive before any transformation is applied, since the undo
            // step divides by them and an early return between apply and undo would leave the
            // painter transformed.
            if (scalingFactorX <= 0 || scalingFactorY <= 0) return;

            // The card is placed relative to the owning menu's centre; the top also depends on
            // this component's Y and on centring the 96-pixel card within Height.
            int left = -(mOwner.Width / 2) + 1;
            int top = -(mOwner.Height / 2) + Y / 2 + (Height - 32) / 2;
            
            // A vertical offset with 96 and 0 as its end values, driven by the lower half of the
            // progress, slides the card into place.
            top += MathBasics.Round(
                        MathBasics.Median(
                            96,
                            0,
                            Interpolation.EaseInOutQuad(
                                MathBasics.GetValuePortion(
                                    focusValue,
                                    0,
                                    0.5f))));

            // A Jump-shaped lift of up to 24 pixels over the whole progress adds a hop on arrival.
            top += MathBasics.Round(
                        Interpolation.Jump(
                            Interpolation.EaseOutQuad(focusValue)) * -24);

            // Three transformations move the origin to the screen centre, then to the card
            // position, then scale it; lines after the draw undo them with inverse values in
            // reverse order.
            g.ApplyTransformation(Transformation.Create(Constants.SCREEN_WIDTH / 2, Constants.SCREEN_HEIGHT / 2));
            g.ApplyTransformation(Transformation.Create(left, top));
            g.ApplyTransformation(Transformation.Create(0, 0, scalingFactorX, scalingFactorY, 0));

            // The card is 142 by 96 and centred on the origin, so scaling grows it around its
            // middle.
            IxnoNix.Core.Rectangle bounds = new IxnoNix.Core.Rectangle(0, 0, Width, Height - 32);
            bounds.X -= bounds.Width / 2;
            bounds.Y -= bounds.Height / 2;

            item.DrawContentMid(g, time, bounds, focusValue);

            // The inverse scale uses the same factors checked above; the undo order mirrors the
            // apply order exactly.
            g.ApplyTransformation(Transformation.Create(0, 0, 1.0f / scalingFactorX, 1 / scalingFactorY, 0));
            g.ApplyTransformation(Transformation.Create(-left, -top));
            g.ApplyTransformation(Transformation.Create(-Constants.SCREEN_WIDTH / 2, -Constants.SCREEN_HEIGHT / 2));

            // The same rectangle is moved to the component's screen position, keeping its 142 by
            // 96 size, for the untransformed front layer.
            bounds.X = X + offsetX;
            bounds.Y = Y + offsetY;

            item.DrawContentFront(g, time, bounds, focusValue);
        }

        /// <summary>
        /// Draws the icon belt and the selection marker. Every icon slot within 4 of the tweener
        /// position is placed by its relative distance, repeating items when the list is shorter
        /// than the window, and is shaded by availability, ownership and novelty.
        /// </summary>
        private void DrawWheel(Painter g, float time, int offsetX, int offsetY, float focusValue)
        {
            IxnoNix.Core.Rectangle rect = new IxnoNix.Core.Rectangle(X + offsetX, Y + offsetY, Width, Height);

            // Oscillates between 0 and 1 with time; it pulses the additive highlight on new items.
            float sineValue = 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 8.0f)) * 0.5f;
            float modValue;

            int left = rect.X;
            int cY = rect.CenterY;
            int cX = rect.CenterX;

            Color color = Colors.WHITE;

            float blendAlpha = focusValue;
            float scalingX = 1;
            float scalingY = 1;

            float flipPercent = 0;

            int count = mItems.Count;
            // Number of slots drawn on each side of the centre position.
            int surplusSpace = 4;

            // The belt line sits between 24 and 12 pixels above the bottom, eased by the fade, so
            // icons drop in as the list appears.
            int beltBottom = rect.Bottom - 12;
            
            beltBottom = MathBasics.Round(
                            MathBasics.Median(
                                beltBottom - 12,
                                beltBottom,
                                Interpolation.EaseInQuad(
                                    mEnterValue)));

            // ROLLER DRAWING
            g.AddSmoothingChange(true);

            // Truncated scroll position; the loop below spans from 4 slots before it to count-1+4
            // slots after it.
            int centering = (int)mTweener.CurrentValue;

            int w;

            // Iterates from the highest index down, so lower indices are drawn last and overlap
            // those to their right. With 5 items and centering 2, it visits 10 down to -2.
            for (int index = count - 1 + centering + surplusSpace; index >= centering - surplusSpace; index--)
            {
                w = index;
                // Maps any index onto 0..count-1. For count 5: -7 gives -7 % 5 = -2, then 3, then
                // 3; -5 gives 0, then 5, then 0.
                if (w < 0)
                {
                    w = count + (w % count);
                }
                w %= count;

                Image img = mItems[w].Icon;

                // Position of this slot within the window from the tweener minus 4 to the tweener
                // plus 4, as a 0..1 value; the fractional tweener makes it slide smoothly between
                // slots.
                modValue = MathBasics.GetValuePortion(index,
                    mTweener.CurrentValue - surplusSpace,
                    mTweener.CurrentValue + surplusSpace);
                
                // Horizontal position eased across the rectangle with 8-pixel margins, so slots
                // bunch towards the edges.
                left = Commands.GetInterpolatedValue(modValue, 0, 1, Interpolation.EaseInOutQuad, rect.Left + 8, rect.Right - 8);
                // Slots are lifted from the belt line by Interpolation.InverseJump of their
                // position, up to 16 pixels, scaled by the fade so they flatten while fading.
                cY = beltBottom + MathBasics.Round(Interpolation.InverseJump(modValue) * -16 * mEnterValue);
                blendAlpha = Interpolation.Jump(modValue);

                // Combines the slot's x with the centre cX through the fade value, so the icons
                // gather towards the middle while a list fades in or out.
                left = MathBasics.Round(
                    MathBasics.Median(
                        cX,
                        left,
                        mEnterValue));

                // Only slots strictly inside the window are drawn; the extra iterations at both
                // ends just keep the wrap maths simple.
                if (modValue > 0 && modValue < 1)
                {
                    IItem item = mItems[w];
                    
                    bool available = item.IsAvailable;
                    bool cheat = item.IsNew;
                    bool sold = item.IsOwned;

                    // From blendAlpha 0 to 1, width goes from 0.1 to full and height from 0.5 to
                    // full, both then scaled by the fade.
                    scalingX = 0.1f + blendAlpha * 0.9f;
                    scalingY = 0.5f + blendAlpha * 0.5f;

                    scalingX *= mEnterValue;
                    scalingY *= mEnterValue;

                    // Alpha has a floor of 0.25 before the fade and the caller's focus are
                    // applied.
                    blendAlpha = 0.25f + blendAlpha * 0.75f;
                    blendAlpha *= mEnterValue * focusValue;

                    // Owned items draw in white; available but unowned ones are gray under the
                    // grayscale shader; unavailable ones are very dark gray under the replace
                    // shader.
                    color = available ? (sold ? Colors.WHITE : Colors.GRAY) : Colors.VERY_DARK_GRAY;
                    
                    if (!available)
                    {
                        g.AddShaderModeChange(Assets.SHADER_REPLACE);
                    }
                    else if (!sold)
                    {
                        g.AddShaderModeChange(Assets.SHADER_GRAYSCALE);
                    }
                    
                    g.DrawImage(img,
                        left,
                        cY,
                        scalingX,
                        scalingY,
                        flipPercent,
                        color,
                        blendAlpha);

                    // The shader is reset only in the two cases that set one, restoring the
                    // default before the next icon.
                    if (!available || !sold)
                    {
                        g.AddShaderModeChange(null);
                    }

                    // New items get a second additive pass under the replace shader whose strength
                    // pulses with sineValue; blend and shader are both restored afterwards.
                    if (cheat)
                    {
                        color = Colors.WHITE;
                        g.AddBlendModeChange(BLEND_MODE.ADD);
                        g.AddShaderModeChange(Assets.SHADER_REPLACE);
                        g.DrawImage(img,
                            left,
                            cY,
                            scalingX,
                            scalingY,
                            flipPercent,
                            color,
                            blendAlpha * sineValue);
                        g.AddBlendModeChange(BLEND_MODE.NORMAL);
                        g.AddShaderModeChange(null);
                    }
                }
            }

            g.AddSmoothingChange(false);

            cY = beltBottom;
            color = Colors.WHITE;

            // 20-pixel square centred on the belt line, marking the slot under the scroll
            // position.
            IxnoNix.Core.Rectangle belt = new IxnoNix.Core.Rectangle(rect.CenterX - 10, cY - 10, 20, 20);
            
            // While focused, the square is constrained by an amount between the ends 1 and -2 that
            // follows a sine of time, so it pulses in size.
            if (Focused)
            {
                belt = IxnoNix.Core.Rectangle.Constrain(belt, MathBasics.Round(
                    MathBasics.Median(1, -2,
                    MathBasics.GetProportionAt(MathBasics.Sin(
                    Commands.GetLoopRad(time, 4.0f)), -1, 1))));
            }
            
            // The marker shows only in the last quarter of the fade: the fade between 0.75 and 1
            // maps to alpha 0..1, times focus.
            blendAlpha = focusValue * MathBasics.GetValuePortion(mEnterValue, 0.75f, 1);
            Color flashColor = Colors.WHITE;

            // BORDES BELT
            color = flashColor;
            // Arrow geometry: the tip sits depth pixels outside the square, beyond an extra
            // 2-pixel gap; the negative length flips the vertex order. desp offsets the blue copy
            // by one pixel to act as a shadow.
            int beltLength = -4;
            int depth = 4;
            int extra = 2;
            int desp = 1;

            color = Colors.BLUE;

            if (Focused)
            {
                color = Colors.BLUE;
                // Each side gets a blue triangle one pixel down and right, then a white one on
                // top; the quad's third vertex lies on the base line, so each quad renders as a
                // triangle.
                g.DrawVertexQuad(
                    belt.Left - extra - depth + desp, belt.CenterY + desp,
                    belt.Left - extra + desp, belt.CenterY - beltLength + desp,
                    belt.Left - extra + desp, belt.CenterY + desp,
                    belt.Left - extra + desp, belt.CenterY + beltLength + desp,
                    color, color, color, color, blendAlpha);

                color = flashColor;
                g.DrawVertexQuad(
                    belt.Left - extra - depth, belt.CenterY,
                    belt.Left - extra, belt.CenterY - beltLength,
                    belt.Left - extra, belt.CenterY,
                    belt.Left - extra, belt.CenterY + beltLength,
                    color, color, color, color, blendAlpha);

                color = Colors.BLUE;
                g.DrawVertexQuad(
                    belt.Right + extra + depth + desp, belt.CenterY + desp,
                    belt.Right + extra + desp, belt.CenterY - beltLength + desp,
                    belt.Right + extra + desp, belt.CenterY + desp,
                    belt.Right + extra + desp, belt.CenterY + beltLength + desp,
                    color, color, color, color, blendAlpha);

                color = flashColor;
                g.DrawVertexQuad(
                    belt.Right + extra + depth, belt.CenterY,
                    belt.Right + extra, belt.CenterY - beltLength,
                    belt.Right + extra, belt.CenterY,
                    belt.Right + extra, belt.CenterY + beltLength,
                    color, color, color, color, blendAlpha);
            }

            // RECT BELT
            if (!Focused)
            {
                // Without focus, only the outline is drawn, in dark gray instead of blue.
                color = Colors.DARK_GRAY;
            }

            g.DrawRectangleOutlinePointless(belt,
                color, blendAlpha);

            // Add New!
            if (mItems[mSelectedIndex].IsNew)
            {
                Commands.DrawNew(g, time, belt.CenterX, belt.Top - 8, blendAlpha, 0);
            }
        }
        
        //##################################################################################
        //======================================================= ITEM FOR TESTING PURPOSES
        //##################################################################################
        public class TestItem : IItem
        {
            /// <summary>
            /// Flip progress: 1 is fully open, 0 is edge-on; the face toggles when it drops below
            /// 0.
            /// </summary>
            private float mFlipValue = 0;
            private bool mFlipped = false;
            private bool mFlipping = false;
            private IUIContainer mContainer;
            private IxnoNix.Framework.Image mImg;

            /// <summary>
            /// With no container, accepting flips the card instead of showing a message box.
            /// </summary>
            public TestItem(IUIContainer aContainer = null)
            {
                mContainer = aContainer;
            }

            public void Initialize() { /* NA */ }
            public void Dispose() { /* NA */ }
            
            /// <summary>
            /// Selecting resets to the front face fully open with no flip running.
            /// </summary>
            public void OnSelect() { mFlipValue = 1; mFlipped = false; mFlipping = false; }
            public void OnLeave() { /* NA */ }
            
            /// <summary>
            /// Animates only while selected. A flip runs the value down at 4 per second, switches
            /// face as it passes 0, and then climbs back to 1, so one flip takes about half a
            /// second.
            /// </summary>
            public void Update(float aDelta, bool aSelected)
            {
                if (!aSelected) return;

                if (mFlipping)
                {
                    mFlipValue -= aDelta * 4;
                    if (mFlipValue < 0)
                    {
                        mFlipping = false;
                        mFlipped = !mFlipped;
                    }
                }
                else
                {
                    mFlipValue += aDelta * 4;
                    if (mFlipValue > 1) mFlipValue = 1;
                }
            }

            public void OnMoveVertical(int aAmount) { /* NA */ }
            /// <summary>
            /// A container takes priority; otherwise the console line is written and a flip starts.
            /// </summary>
            public void OnAccept(RouletteSelector aParent)
            {
                if (mContainer != null)
                {
                    mContainer.Push(new MessageBox("TEST!", "ESTO ES UNA PRUEBA", "OK", "", "", "", -1));
                }
                else
                {
                    Console.WriteLine("DO NOTHING");
                    mFlipping = true;
                }
            }
            
            /// <summary>
            /// Tiles a noise image at a quarter of focus alpha, with its offset jumping by time % 1
            /// × 6000 pixels each frame.
            /// </summary>
            public void DrawBackground(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                float fillingValue = focusValue;
                
                g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("noise_64x64"),
                    bounds,
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time % 1 * 6000), MathBasics.Round(time % 1 * 6000)),
                    Colors.WHITE,
                    fillingValue * 0.25f);
            }
            
            /// <summary>
            /// Draws the flip card: width follows the eased flip value, both axes shrink towards
            /// 0.25, and the card tilts while half-turned. At flip value 0 the width is 0, so
            /// nothing is drawn.
            /// </summary>
            public void DrawContentMid(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                float fillingValue = Commands.InterpolationAccelBrake(mFlipValue);

                float scaleX = Interpolation.EaseOutQuad(fillingValue);
                float scaleY = 1f;

                float tempScaler = MathBasics.Median(0.25f, 1, Interpolation.EaseInQuad(fillingValue));
                scaleX *= tempScaler;
                scaleY *= tempScaler;

                if (scaleX <= 0 || scaleY <= 0) return;

                // The tilt is largest, 1.5707964 × 0.5 radians, when the flip value is 0 and
                // vanishes when it is 1; the sign changes with the face, so the two half-turns
                // tilt opposite ways.
                float angle = (1f - Interpolation.EaseInOutQuad(fillingValue)) * 1.5707964f * 0.5f * (mFlipped ? 1 : -1);

                // Scale and then rotation are applied; the last two lines of the method undo them
                // in reverse order.
                g.ApplyTransformation(Transformation.Create(0, 0, scaleX, scaleY));
                g.ApplyTransformation(Transformation.Create(0, 0, 1, 1, angle));
                
                    g.AddSmoothingChange(true);

                    g.DrawRectangle(bounds, mFlipped ? Colors.VERY_DARK_VIOLET : Colors.Nes.YELLOW_LV3, (mFlipped ? 1f : .25f) * focusValue);
                    g.DrawRectangleOutlinePointless(bounds, Colors.YELLOW, focusValue);
                    // Extra outlines at insets -2 to 3 fade in as the card narrows, giving the
                    // edge a thickness during the flip.
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, -2), Colors.YELLOW, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, -1), Colors.YELLOW, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 1, 0.5f)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 1), Colors.YELLOW, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 1, 0.5f)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 2), Colors.YELLOW, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 3), Colors.YELLOW, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);

                    ImageFont fnt = Assets.FNT_POWER_GOLD;

                    Commands.DrawTextOnPanelSingle(g, mFlipped ? "BACK" : "FRONT", fnt,
                            bounds.CenterX, bounds.CenterY - fnt.Height / 2,
                            Colors.BLACK, Colors.GRAY, Colors.DARK_GRAY, Colors.WHITE,
                            0.8f * focusValue, focusValue);
                    
                    // Additive white flash that peaks at the middle of the 0.25 to 0.75 flip
                    // stretch.
                    g.AddBlendModeChange(BLEND_MODE.ADD);
                    g.DrawRectangle(bounds, Colors.WHITE, Interpolation.Jump(MathBasics.GetValuePortion(fillingValue, 0.25f, 0.75f)) * focusValue * 0.25f);
                    g.AddBlendModeChange(BLEND_MODE.NORMAL);

                    g.AddSmoothingChange(false);
                
                g.ApplyTransformation(Transformation.Create(0, 0, 1, 1, -angle));
                g.ApplyTransformation(Transformation.Create(0, 0, 1 / scaleX, 1 / scaleY));
            }

            /// <summary>
            /// Nothing is drawn in the untransformed front layer for this item.
            /// </summary>
            public void DrawContentFront(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
            }

            /// <summary>
            /// The fixed values make the wheel draw this item in plain white with the pulsing new
            /// highlight and the New badge.
            /// </summary>
            public bool IsAvailable { get { return true; } }
            public bool IsNew { get { return true; } }
            public bool IsOwned { get { return true; } }
            public string TipDescription { get { return ""; } }
            
            /// <summary>
            /// The icon is built on first use from the "gal" library's life_image, centred, and
            /// then cached.
            /// </summary>
            public IxnoNix.Framework.Image Icon
            {
                get
                {
                    if (mImg == null)
                    {
                        mImg = new IxnoNix.Framework.Image(ImageLibraryCollections.Inst.Get("gal").GetImage("life_image"));
                        mImg.SetAxis(IxnoNix.Framework.AXIS_SPECIFICS.CENTER);
                    }

                    return mImg;
                }
            }
        }

        //##################################################################################
        //================================================ GENERIC ITEMS (NON-PLAYABLE ONES)
        //##################################################################################
        public class GenericItem : IItem
        {
            /// <summary>
            /// Supplies the current and maximum values that DrawContentFront shows as "amount/max".
            /// </summary>
            public delegate void COUNT_METHOD(out int amount, out int max);

            private Image mImage;

            /// <summary>
            /// Setting wraps the given image in a new Image and centres the axis of that wrapper,
            /// not of the caller's object; null clears it.
            /// </summary>
            public Image Image
            {
                get { return mImage; }
                set
                {
                    if (value != null)
                    {
                        mImage = new Image(value);
                        mImage.SetAxis(AXIS_SPECIFICS.CENTER);
                        
                    }
                    else
                    {
                        mImage = null;
                    }
                }
            }
            
            /// <summary>
            /// When true, DrawContentMid skips the four one-pixel white passes that outline the
            /// image.
            /// </summary>
            public bool DisableBorder { get; set; }

            public Action<string> Talk { get; set; }
            /// <summary>
            /// Receives SelectDescription each time the entry is selected.
            /// </summary>
            public Action<string> QuickHelp { get; set; }

            public COUNT_METHOD CountMethod { get; set; }

            public String Name = "";

            /// <summary>
            /// Optional; with no evaluator the entry is never new.
            /// </summary>
            public Func<bool> NewEvaluator;
            /// <summary>
            /// Optional; with no evaluator the entry is always available.
            /// </summary>
            public Func<bool> AvailabilityEvaluator;

            /// <summary>
            /// Runs on accept with the selector, for example to open a submenu with ReplaceList or
            /// go up with Back.
            /// </summary>
            public Action<RouletteSelector> PerformAction;

            public void Initialize() { /* NA */ }
            public void Dispose() { /* NA */ }

            public void Update(float aDelta, bool aSelected) { /* NA */ }

            public void OnMoveVertical(int aAmount) { }

            /// <summary>
            /// Nothing happens on select unless QuickHelp is set.
            /// </summary>
            public void OnSelect()
            {
                if (QuickHelp != null)
                {
                    QuickHelp.Invoke(SelectDescription);
                }
            }

            public void OnLeave() { /* NA */ }

            /// <summary>
            /// Without PerformAction, accepting does nothing, and no sound plays either.
            /// </summary>
            public void OnAccept(RouletteSelector aParent)
            {
                if (PerformAction != null)
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    PerformAction.Invoke(aParent);
                }
            }

            /// <summary>
            /// Background layer: the image tiled additively and scrolling at 30 pixels per second
            /// under a time-cycled tint, then a gradient over the lower half.
            /// </summary>
            public void DrawBackground(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                // The ease is applied before the check, so very low focus draws nothing.
                if (Image == null) return;

                focusValue = Interpolation.EaseInQuad(focusValue);
                if (focusValue <= 0) return;

                g.AddBlendModeChange(BLEND_MODE.ADD);
                Color tint = Palette.CreateColor(Commands.GetLoopRad(time + 0.5f, 0.25f), 1f, 1f);
                g.DrawImageTiles(Image,
                    bounds,
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time * 30), MathBasics.Round(time * 30)),
                    tint,
                    focusValue * 0.25f);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);

                // Moves to the bottom edge, halves the height and moves back up, which gives the
                // lower half; for Y 0 and height 96 the result spans 48 to 96.
                IxnoNix.Core.Rectangle gradientBounds = bounds;
                gradientBounds.Y += gradientBounds.Height;
                gradientBounds.Height /= 2;
                gradientBounds.Y -= gradientBounds.Height;

                tint = Palette.CreateColor(Commands.GetLoopRad(time + 0.25f, 0.25f), 1.0f, 0.05f);

                g.DrawGradient(gradientBounds, true,
                        tint,
                        tint,
                        0,
                        focusValue);

            }

            /// <summary>
            /// Draws the image centred and bobbing by 2 pixels: a black shadow offset by 8, an
            /// optional white outline, the image itself and a pulsing additive glow.
            /// </summary>
            public void DrawContentMid(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                int cX = bounds.CenterX;
                int cY = bounds.CenterY;

                cY += MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(time, 1.0f)) * 2);

                if (Image != null)
                {
                    g.DrawImage(Image,
                        cX + 8,
                        cY + 8,
                        1,
                        1,
                        0,
                        Colors.BLACK,
                        focusValue * 0.75f);

                    if (!DisableBorder)
                    {
                        // The replace shader turns the four one-pixel shifted copies into a flat
                        // white outline around the image.
                        g.AddShaderModeChange(Assets.SHADER_REPLACE);

                        g.DrawImage(Image,
                            cX - 1,
                            cY,
                            1,
                            1,
                            0,
                            Colors.WHITE,
                            focusValue);

                        g.DrawImage(Image,
                            cX + 1,
                            cY,
                            1,
                            1,
                            0,
                            Colors.WHITE,
                            focusValue);

                        g.DrawImage(Image,
                            cX,
                            cY - 1,
                            1,
                            1,
                            0,
                            Colors.WHITE,
                            focusValue);

                        g.DrawImage(Image,
                            cX,
                            cY + 1,
                            1,
                            1,
                            0,
                            Colors.WHITE,
                            focusValue);
                        
                        g.AddShaderModeChange(null);
                    }

                    g.DrawImage(Image,
                        cX + 0,
                        cY + 0,
                        1,
                        1,
                        0,
                        Colors.WHITE,
                        focusValue);

                    // From here focusValue holds a sine of time, so the glow pulses at full
                    // strength whatever the caller's focus was, and only while the sine is
                    // positive.
                    focusValue = MathBasics.Sin(Commands.GetLoopRad(time, 1.5f));

                    if (focusValue > 0)
                    {
                        g.AddBlendModeChange(BLEND_MODE.ADD);

                        g.DrawImage(Image,
                            cX,
                            cY,
                            1,
                            1,
                            0,
                            Colors.WHITE,
                            focusValue);

                        g.AddBlendModeChange(BLEND_MODE.NORMAL);
                    }

                    cY += Image.Height / 2;
                }
            }

            /// <summary>
            /// Front layer: an optional counter at the top right, a star when it is full, and the
            /// name below the centre sliding in from the right.
            /// </summary>
            public void DrawContentFront(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                // Only the upper half of the caller's focus drives this layer.
                focusValue = MathBasics.GetValuePortion(focusValue, 0.5f, 1);

                // Height (if has counter)
                int x = bounds.CenterX;
                int y = bounds.Top;
                
                float alpha = focusValue;

                // The counter appears only when CountMethod is set; it is asked for fresh values
                // on every draw.
                if (CountMethod != null)
                {
                    int amount;
                    int max;

                    CountMethod(out amount, out max);

                    string txt = amount.ToString() + "/" + max.ToString();
                    x = bounds.Right;
                    // A second remap, so the counter shows only for caller focus between 0.75 and
                    // 1; for example, 0.875 gives 0.75 after the first remap and 0.5 here.
                    alpha = MathBasics.GetValuePortion(alpha, 0.5f, 1);
                    Commands.DrawTextLine(g, txt, Assets.FONT_SMALL_PLAIN, x + 1, y + 1,
                        Colors.Nes.SKY_BLUE_LV2, alpha, 1);
                    Commands.DrawTextLine(g, txt, Assets.FONT_SMALL_PLAIN, x, y,
                        Colors.WHITE, alpha, 1);

                    // The star appears only on an exact match of amount and max, with an additive
                    // replace-shader copy pulsing over it.
                    if (amount == max)
                    {
                        g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("sign_star"), x - 16, y + 8, 1, 1, 0, Colors.WHITE, alpha);
                        g.AddBlendModeChange(BLEND_MODE.ADD);
                        g.AddShaderModeChange(Assets.SHADER_REPLACE);
                        g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("sign_star"), x - 16, y + 8, 1, 1, 0, Colors.WHITE, (0.25f + MathBasics.Sin(Commands.GetLoopRad(time, 4)) * 0.25f) * alpha);
                        g.AddBlendModeChange(BLEND_MODE.NORMAL);
                        g.AddShaderModeChange(null);
                    }
                }
                
                // Name
                x = bounds.CenterX;
                y = bounds.CenterY;
                // With an image, the name moves down by half its height to sit below it.
                if (Image != null) y += Image.Height / 2;
                ImageFont fnt = Assets.FNT_COMIC;

                // A horizontal offset with 32 and 0 as its end values, driven by the eased focus,
                // slides the name in from the right.
                x += MathBasics.Round(MathBasics.Median(32, 0, Interpolation.EaseOutQuad(focusValue)));
                y += 8;

                Commands.DrawTextOnPanelSingle(g, Name, fnt, x, y,
                    Palette.CreateColor(Commands.GetLoopRad(time, 0.25f), 0.25f, 1f),
                    Colors.DARK_GRAY,
                    Colors.Nes.SKY_BLUE_LV1,
                    Colors.BLACK,
                    focusValue,
                    focusValue);
            }

            public bool IsAvailable
            {
                // Null evaluator means available.
                get { return AvailabilityEvaluator == null ? true : AvailabilityEvaluator(); }
            }

            public bool IsNew
            {
                // Parsed as (evaluator set && available) ? evaluator : false, so an unavailable
                // entry is never new and the evaluator is not called for it.
                get { return NewEvaluator != null && IsAvailable ? NewEvaluator() : false; }
            }

            /// <summary>
            /// Always owned, so the wheel draws these entries in plain white without a shader.
            /// </summary>
            public bool IsOwned { get { return true; } }

            public string TipDescription { get; set; }

            private IxnoNix.Framework.Image mIcon;
            
            /// <summary>
            /// Same wrapping and centring as Image; the wheel draws this one.
            /// </summary>
            public IxnoNix.Framework.Image Icon
            {
                get { return mIcon; }
                set
                {
                    if (value != null)
                    {
                        mIcon = new IxnoNix.Framework.Image(value);
                        mIcon.SetAxis(IxnoNix.Framework.AXIS_SPECIFICS.CENTER);
                    }
                    else
                    {
                        mIcon = null;
                    }
                }
            }

            /// <summary>
            /// Text sent to QuickHelp on select.
            /// </summary>
            public string SelectDescription { get; set; }
        }

        //##################################################################################
        //===================================================== SOLDABLE ITEMS (SHOP ENTRIES)
        //##################################################################################
        public class SoldableItem : IItem
        {
            /// <summary>
            /// Speech key for purchases; while null, SHOP_BUY_SPEECH is the default.
            /// </summary>
            private string mCustomBuyTalk;
            /// <summary>
            /// Character back-face texts, built on the first back draw and kept.
            /// </summary>
            private string mTxtShopTitleCharacterInfo;
            private string mTxtShopMsgCharacterInfo;
            /// <summary>
            /// Wrapped lines for the back face; characters, items and tips each fill it from their
            /// own text the first time their back is drawn.
            /// </summary>
            private string[] mContentTxts;
            private Color mBgColor;
            private Color mBgColor2;
            /// <summary>
            /// Wrapped front-face title lines, built once with the bounds of the first draw.
            /// </summary>
            private string[] mTxtLongName;
            /// <summary>
            /// Flip state used like TestItem's, but at 3 units per second.
            /// </summary>
            private float mFlipValue;
            private bool mFlipped;
            private bool mFlipping;
            /// <summary>
            /// Receives MessageBoxes for unavailable items and is passed to the SaveData purchase
            /// calls.
            /// </summary>
            private IUIContainer mPopUpContainer;
            /// <summary>
            /// True once ownership is known from Initialize or a purchase has been celebrated; it
            /// keeps the cash sound and speech from repeating.
            /// </summary>
            private bool mAvailableAtStart;

            private string mTxtShowInfo = "";
            private string mTxtNotAvailable = "";
            private string mTxtDefeated = "";
            /// <summary>
            /// Format text that the factories fill with Price, so a price of 500 becomes "$ 500".
            /// </summary>
            private string mTxtPrice = "$ {0}";
            private string mTxtBack = "";
            private string mTxtName = "";
            private string mTxtViewRequeriments = "";
            private string mTxtRequerimentDescription = "";

            public Action<string> Talk { get; set; }
            public Action<string> QuickHelp { get; set; }
            
            public enum TYPE { CHARACTER, TIP, SKIN, GAME_MODE, DIFFICULTY, EXTRA_SETTING }
            public TYPE Type { get; set; }
            public int Price { get; set; }

            /// <summary>
            /// Costume index browsed with up and down on character cards; reset to 0 on each
            /// select.
            /// </summary>
            private int mSkinIndex { get; set; }

            public Constants.CHARACTER_TYPE Character { get; set; }
            public CharAnimator CharacterAnimator { get; set; }
            public ImageLibrary CharacterImages { get; set; }
            public Constants.TIP Tip { get; set; }
            public Constants.SHOP_ITEM Item { get; set; }
            
            /// <summary>
            /// Costume index for SKIN cards; for tips, the 1-based position in Constants.SHOP_TIPS,
            /// shown on the card.
            /// </summary>
            public int CustomIndex { get; set; }

            /// <summary>
            /// Seconds the card has been selected; OnLeave records a view only after more than 1.
            /// </summary>
            private float ActiveTime { get; set; }

            /// <summary>
            /// Builds a character card: texts, price, and the character delegates. The images are
            /// loaded before Icon, which reads from them, and the animator starts on the "stand"
            /// animation from the character's descriptor.
            /// </summary>
            public static SoldableItem CreateCharacter(
                Constants.CHARACTER_TYPE chType,
                IUIContainer popUpContainer,
                Action<string> aTalk,
                Action<string> aQuickHelp)
            {
                SoldableItem value = new SoldableItem(popUpContainer);
                value.Talk = aTalk;
                value.QuickHelp = aQuickHelp;

                // Defeat progress text such as "3/5", made from the saved defeat count and the
                // required count at creation time.
                value.mTxtDefeated = string.Format(
                    Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_DEFEAT_COUNT{0}"),
                    SaveData.Inst.GetCharacterDefeatCount(chType) + "/" + Constants.GetCharacterDefeatRequeriment(chType).ToString());
                value.mTxtNotAvailable = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_NOT_AVAILABLE");
                value.mTxtShowInfo = Assets.TEXT_MANAGER.GetText("SHOP_FLIP_CARD");
                value.Price = Constants.GetCharacterPrice(chType);
                value.mTxtPrice = string.Format(value.mTxtPrice, value.Price);
                value.mTxtBack = Assets.TEXT_MANAGER.GetText("SHOP_ITEM_FLIP_BACK");
                       
                value.Type = TYPE.CHARACTER;
                value.Character = chType;
                        
                value.AvailabiltyFunction = value.IsAvailableAsCharacter;
                value.CheckNewFunction = value.IsNewAsCharacter;
                value.CheckOwnedFunction = value.IsOwnedAsCharacter;
                value.OnSelectAction = value.SelectActionAsCharacter;
                value.OnLeaveAction = value.LeaveAsCharacter;
                value.OnAcceptAction = value.AcceptActionAsCharacter;
                
                // The character descriptor is found by the enum name in lower case; its
                // AnimLibraryKey selects the animation set.
                string key = ((Constants.CHARACTER_TYPE)chType).ToString().ToLowerInvariant();
                DorteRia.GameCharacter.Descriptor desc = CharacterDescriptors.Inst.GetDesc(key);

                // Depends on Character being set above and on mSkinIndex still being 0.
                RefreshCharacterImages(value);

                value.Icon = new Image(value.CharacterImages.GetImage("life_image"));
                value.Icon.SetAxis(AXIS_SPECIFICS.CENTER);
                value.CharacterAnimator = new CharAnimator();
                value.CharacterAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get(desc.AnimLibraryKey).GetAnim("stand"));

                value.OnDrawCardBack = value.DrawCardBackAsCharacter;
                value.OnDrawCardFront = value.DrawCardFrontAsCharacter;
                // Only character cards react to up and down, by cycling costumes.
                value.OnMoveVerticalAction = value.OnMoveVerticalAsCharacter;

                return value;
            }

            /// <summary>
            /// Loads the image library for the current costume; when Constants.GetCostumeKey
            /// returns null, the base character's lower-case name is used.
            /// </summary>
            private static void RefreshCharacterImages(SoldableItem item)
            {
                string key = Constants.GetCostumeKey(item.Character, item.mSkinIndex);
                if (key == null) key = ((Constants.CHARACTER_TYPE)item.Character).ToString().ToLowerInvariant();
                item.CharacterImages = ImageLibraryCollections.Inst.Get(key);
            }

            /// <summary>
            /// Builds a costume card for one character and index; it has no vertical action and
            /// uses the character's animations with the costume's images.
            /// </summary>
            public static SoldableItem CreateCostume(
                Constants.CHARACTER_TYPE chType,
                int index,
                IUIContainer popUpContainer,
                Action<string> aTalk,
                Action<string> aQuickHelp)
            {
                SoldableItem value = new SoldableItem(popUpContainer);
                value.Talk = aTalk;
                value.QuickHelp = aQuickHelp;
                       
                value.Type = TYPE.SKIN;
                value.Character = chType;
                value.CustomIndex = index;
                value.Price = SaveData.Inst.GetCostumePrice(chType, index);
                value.mTxtPrice = string.Format(value.mTxtPrice, value.Price);
                        
                value.mTxtNotAvailable = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_NOT_AVAILABLE");
                value.mTxtShowInfo = Assets.TEXT_MANAGER.GetText("SHOP_FLIP_CARD");
                value.mTxtBack = Assets.TEXT_MANAGER.GetText("SHOP_ITEM_FLIP_BACK");
                
                value.mTxtViewRequeriments = Assets.TEXT_MANAGER.GetText("SHOP_VIEW_REQUERIMENTS");
                // The requirement text comes from the key "REQ_" plus the costume's requirement
                // value, and is shown when accepting a locked costume.
                value.mTxtRequerimentDescription = Assets.TEXT_MANAGER.GetText(
                    "REQ_" + SaveData.Inst.GetCostumeRequeriment(chType, index).ToString());

                value.mTxtName = Assets.TEXT_MANAGER.GetText("COSTUME_NAME_" + chType.ToString() + "_" + index);

                value.AvailabiltyFunction = value.IsAvailableAsCostume;
                value.CheckOwnedFunction = value.IsOwnedAsCostume;
                value.CheckNewFunction = value.IsNewAsCostume;
                value.OnSelectAction = value.SelectActionAsCostume;
                value.OnLeaveAction = value.LeaveAsCostume;
                value.OnAcceptAction = value.AcceptActionAsCostume;

                // The descriptor and animations come from the base character, while the images
                // come from the costume key, falling back to the base name when it is null.
                string key = ((Constants.CHARACTER_TYPE)chType).ToString().ToLowerInvariant();
                DorteRia.GameCharacter.Descriptor desc = CharacterDescriptors.Inst.GetDesc(key);
                key = Constants.GetCostumeKey(chType, index);
                if (key == null) key = ((Constants.CHARACTER_TYPE)chType).ToString().ToLowerInvariant();
                value.CharacterImages = ImageLibraryCollections.Inst.Get(key);
                value.Icon = new Image(value.CharacterImages.GetImage("life_image"));
                value.Icon.SetAxis(AXIS_SPECIFICS.CENTER);
                value.CharacterAnimator = new CharAnimator();
                value.CharacterAnimator.SetAnimAndPlay(AnimLibraryCollections.Inst.Get(desc.AnimLibraryKey).GetAnim("stand"));

                value.OnDrawCardBack = value.DrawCardBackAsCostume;
                value.OnDrawCardFront = value.DrawCardFrontAsCostume;

                return value;
            }

            /// <summary>
            /// Builds a card for a shop unlock; the switch picks both the icon key and the Type. An
            /// item not in the switch keeps the empty key and Type's default value, CHARACTER.
            /// </summary>
            public static SoldableItem CreateItem(
                Constants.SHOP_ITEM itemType,
                IUIContainer popUpContainer,
                Action<string> aTalk,
                Action<string> aQuickHelp)
            {
                SoldableItem value = new SoldableItem(popUpContainer);
                value.Talk = aTalk;
                value.QuickHelp = aQuickHelp;

                value.mTxtName = Assets.TEXT_MANAGER.GetText("SHOP_ITEM_NAME_" + itemType.ToString());
                value.mTxtNotAvailable = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_NOT_AVAILABLE");
                value.mTxtShowInfo = Assets.TEXT_MANAGER.GetText("SHOP_FLIP_CARD");
                value.mTxtBack = Assets.TEXT_MANAGER.GetText("SHOP_ITEM_FLIP_BACK");
                
                value.Item = itemType;

                value.Price = Constants.GetShopItemPrice(itemType);
                value.mTxtPrice = string.Format(value.mTxtPrice, value.Price);
                
                string key = "";
                switch (itemType)
                {
                    case Constants.SHOP_ITEM.DIFFICULTY_EASY:
                        key = "sign_d_easy_small";
                        value.Type = TYPE.DIFFICULTY;
                        break;
                    case Constants.SHOP_ITEM.DIFFICULTY_HARDEST:
                        key = "sign_d_hardest_small";
                        value.Type = TYPE.DIFFICULTY;
                        break;
                    case Constants.SHOP_ITEM.DIFFICULTY_INSANE:
                        key = "sign_d_insane_small";
                        value.Type = TYPE.DIFFICULTY;
                        break;
                    case Constants.SHOP_ITEM.DIFFICULTY_UNFAIR:
                        key = "sign_d_unfair_small";
                        value.Type = TYPE.DIFFICULTY;
                        break;
                    case Constants.SHOP_ITEM.EXTRA_SPEEDS:
                        key = "sign_speeds_small";
                        value.Type = TYPE.EXTRA_SETTING;
                        break;
                    case Constants.SHOP_ITEM.STORY_CPU_PARTNERS:
                        key = "sign_cpu_partners_small";
                        value.Type = TYPE.EXTRA_SETTING;
                        break;
                    case Constants.SHOP_ITEM.STORY_SOLITAIRE_COOP:
                        key = "sign_solitaire_small";
                        value.Type = TYPE.EXTRA_SETTING;
                        break;
                    case Constants.SHOP_ITEM.SCORE_ATTACK:
                        key = "sign_score_attack_small";
                        value.Type = TYPE.GAME_MODE;
                        break;
                    case Constants.SHOP_ITEM.TRAINING:
                        key = "belt_part_belt_yellow";
                        value.Type = TYPE.GAME_MODE;
                        break;
                }
               
                value.Icon = new Image(Assets.IMGLIB_HUD_PROPS.GetImage(key));
                value.Icon.SetAxis(AXIS_SPECIFICS.CENTER);
                
                // Item cards set no select or vertical action, so OnSelect only resets the flip
                // and up/down do nothing.
                value.OnLeaveAction = value.LeaveAsItem;

                value.AvailabiltyFunction = value.IsAvailableAsItem;
                value.CheckNewFunction = value.IsNewAsItem;
                value.CheckOwnedFunction = value.IsOwnedAsItem;
                value.OnAcceptAction = value.AcceptActionAsItem;
                
                value.OnDrawCardFront = value.DrawCardFrontAsItem;
                value.OnDrawCardBack = value.DrawCardBackAsItem;

                return value;
            }
            
            /// <summary>
            /// Builds a tip card. Price is left at 0, so the purchase speech in Update never fires
            /// for tips, and accepting only flips an available tip.
            /// </summary>
            public static SoldableItem CreateTip(
                Constants.TIP tip,
                IUIContainer popUpContainer,
                Action<string> aTalk,
                Action<string> aQuickHelp)
            {
                SoldableItem value = new SoldableItem(popUpContainer);
                value.Talk = aTalk;
                value.QuickHelp = aQuickHelp;
                
                value.Tip = tip;
                value.mTxtNotAvailable = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_NOT_AVAILABLE");
                value.mTxtShowInfo = Assets.TEXT_MANAGER.GetText("SHOP_FLIP_CARD");
                value.mTxtBack = Assets.TEXT_MANAGER.GetText("SHOP_ITEM_FLIP_BACK");

                // CustomIndex becomes the 1-based position of the tip in SHOP_TIPS, so the third
                // entry gives 3; a tip not in the array keeps 0.
                for (int i = 0; i < Constants.SHOP_TIPS.Length; i++)
                {
                    if (tip == Constants.SHOP_TIPS[i])
                    {
                        value.CustomIndex = i + 1;
                        break;
                    }
                }

                value.Icon = new Image(Assets.IMGLIB_HUD_PROPS.GetImage("sign_scroll_small"));
                value.Icon.SetAxis(AXIS_SPECIFICS.CENTER);

                value.AvailabiltyFunction = value.IsAvailableAsTip;
                value.CheckOwnedFunction = value.IsOwnedAsTip;
                value.CheckNewFunction = value.IsNewAsTip;
                value.OnSelectAction = value.SelectActionAsTip;
                value.OnLeaveAction = value.LeaveAsTip;
                value.OnAcceptAction = value.AcceptActionAsTip;
                value.OnDrawCardBack = value.DrawCardBackAsTip;
                value.OnDrawCardFront = value.DrawCardFrontAsTip;
                 
                return value;
            }
            
            //=============================================================== UPDATE & PROCESS METHODS

            private SoldableItem(IUIContainer aPopUpContainer)
            {
                mPopUpContainer = aPopUpContainer;
            }
            
            /// <summary>
            /// Called by ReplaceList each time the list is pushed. It only sets the flag, so a card
            /// already owned never triggers the speech, and the flag is never cleared.
            /// </summary>
            public void Initialize()
            {
                // The delegate is tested directly because IsOwned defaults to true without one,
                // which would mark every such card as owned.
                if (CheckOwnedFunction != null && IsOwned)
                {
                    mAvailableAtStart = true;
                }
            }


            public void Dispose() { /* NA */ }
            /// <summary>
            /// Runs only while selected: advances ActiveTime and the animator, runs the flip at 3
            /// per second (about two thirds of a second for a full flip), then checks for a new
            /// purchase.
            /// </summary>
            public void Update(float aDelta, bool aSelected)
            {
                if (!aSelected) return;

                ActiveTime += aDelta;

                if (CharacterAnimator != null)
                {
                    CharacterAnimator.Update(aDelta);
                }

                if (mFlipping)
                {
                    mFlipValue -= aDelta * 3;
                    if (mFlipValue < 0)
                    {
                        mFlipping = false;
                        mFlipped = !mFlipped;
                    }
                }
                else
                {
                    mFlipValue += aDelta * 3;
                    if (mFlipValue > 1) mFlipValue = 1;
                }

                // Ownership is polled each frame, so a purchase finished through the pop-up is
                // noticed on the next Update while the card stays selected; free cards and cards
                // without Talk are skipped.
                if (!mAvailableAtStart && Price > 0 && Talk != null)
                {
                    if (CheckOwnedFunction != null && IsOwned)
                    {
                        if (Type != TYPE.TIP)
                        {
                            mAvailableAtStart = true;
                            Commands.PlaySound(Assets.SND_CASH);

                            // The speech key is chosen in layers: the default, then price tiers,
                            // then type-specific overrides. A 1200-coin DIFFICULTY_EASY card first
                            // gets GREAT_CHOICE from price, and then the switch resets it to
                            // SHOP_BUY_SPEECH.
                            string key = mCustomBuyTalk == null ?
                                "SHOP_BUY_SPEECH" : mCustomBuyTalk;

                            // 1000 or more selects GREAT_CHOICE and 500 to 999 selects
                            // GOOD_CHOICE; below 500 the default stays.
                            if (Price >= 1000)
                            {
                                key = "SHOP_BUY_SPEECH_GREAT_CHOICE";
                            }
                            else if (Price >= 500)
                            {
                                key = "SHOP_BUY_SPEECH_GOOD_CHOICE";
                            }

                            switch (Type)
                            {
                                case TYPE.DIFFICULTY:
                                    if (Item == Constants.SHOP_ITEM.DIFFICULTY_EASY)
                                    {
                                        key = "SHOP_BUY_SPEECH";
                                    }
                                    else if (
                                        Item == Constants.SHOP_ITEM.DIFFICULTY_UNFAIR ||
                                        Item == Constants.SHOP_ITEM.DIFFICULTY_INSANE ||
                                        Item == Constants.SHOP_ITEM.DIFFICULTY_HARDEST)
                                    {
                                        key = "SHOP_BUY_SPEECH_ARE_YOU_SERIOUS";
                                    }
                                    break;
                                    
                                case TYPE.GAME_MODE:
                                    if (Item == Constants.SHOP_ITEM.SCORE_ATTACK)
                                    {
                                        key = "SHOP_BUY_SPEECH_GREAT_CHOICE";
                                    }
                                    break;
                                
                                case TYPE.SKIN:
                                    // The GAL costume with index 4 always gets its own line,
                                    // whatever its price.
                                    if (Character == Constants.CHARACTER_TYPE.GAL && CustomIndex == 4)
                                    {
                                        key = "SHOP_BUY_SPEECH_FAVORITE_FEM";
                                    }
                                    break;
                            }

                            Talk.Invoke(Assets.TEXT_MANAGER.GetText(key));
                        }
                    }
                }
            }
            public Action<int> OnMoveVerticalAction { get; set; }
            /// <summary>
            /// Forwards to the per-kind delegate; only character cards set one.
            /// </summary>
            public void OnMoveVertical(int aAmount) { if (OnMoveVerticalAction != null) OnMoveVerticalAction(aAmount); }
            /// <summary>
            /// Cycles costumes on the front of an available character card; the index is not
            /// bounded, and any index for which GetCostumeKey returns null shows the base images.
            /// </summary>
            private void OnMoveVerticalAsCharacter(int aAmount)
            {
                if (!IsAvailable) return;
                if (mFlipped) return;

                mSkinIndex += aAmount;
                RefreshCharacterImages(this);
            }

            public Action OnSelectAction { get; set; }
            /// <summary>
            /// Each selection starts on the front face, fully open, with the timer at 0, before the
            /// kind-specific action.
            /// </summary>
            public void OnSelect()
            {
                ActiveTime = 0;

                mFlipped = false;
                mFlipping = false;
                mFlipValue = 1;

                if (OnSelectAction != null) OnSelectAction();
            }

            /// <summary>
            /// Reselecting a character always starts from the default costume.
            /// </summary>
            private void SelectActionAsCharacter()
            {
                mSkinIndex = 0;
                RefreshCharacterImages(this);
            }

            private void SelectActionAsTip()
            {
                // NA
            }

            private void SelectActionAsItem()
            {
                // Do nothing
            }

            private void SelectActionAsCostume()
            {
                // Do nothing
            }

            public Action OnLeaveAction { get; set; }
            /// <summary>
            /// Quick passes while scrolling do not count as a view; the card must have been
            /// selected for more than a second.
            /// </summary>
            public void OnLeave() { if (ActiveTime > 1f && OnLeaveAction != null) OnLeaveAction(); }
            private void LeaveAsCharacter() { SaveData.Inst.ViewCharacter(Character); }
            private void LeaveAsTip() { SaveData.Inst.ViewTip(Tip); }
            private void LeaveAsItem() { SaveData.Inst.ViewItem(Item); }
            private void LeaveAsCostume() { SaveData.Inst.ViewCostume(Character, CustomIndex); }

            public Action<RouletteSelector> OnAcceptAction { get; set; }
            /// <summary>
            /// Cards with no accept delegate ignore accept.
            /// </summary>
            public void OnAccept(RouletteSelector aParent) { if (OnAcceptAction == null) return; OnAcceptAction(aParent); }
            /// <summary>
            /// Owned characters flip to show their info; available ones go through
            /// SaveData.TryBuyCharacter with FailBuy for failure; locked ones show how many defeats
            /// are still needed.
            /// </summary>
            private void AcceptActionAsCharacter(RouletteSelector aParent)
            {
                Constants.CHARACTER_TYPE c = Character;
                SaveData.Inst.ViewCharacter(c);

                if (SaveData.Inst.IsSoldCharacter(c))
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    mFlipping = true;
                }
                else
                {
                    if (SaveData.Inst.IsCharacterAvailable(c))
                    {
                        // The view is recorded both before and after the purchase call.
                        SaveData.TryBuyCharacter(c, mPopUpContainer, null, FailBuy);
                        SaveData.Inst.ViewCharacter(Character);
                    }
                    else
                    {
                        Commands.PlaySound(UISkin.Default.SoundCancel);
                        mPopUpContainer.Push(new MessageBox(
                            "SHOP_TITLE_CHARACTER_NOT_AVAILABLE",
                            "SHOP_MSG_CHARACTER_AVAILABLE_COUNT_{0}",
                            "GOT_IT", SaveData.Inst.GetCharacterDefeatNeeded(c).ToString(), "", "", -1));
                    }
                }
            }

            /// <summary>
            /// Speaks the purchase line from mCustomBuyTalk or the default key; without Talk it
            /// returns silently.
            /// </summary>
            private void TalkBuy()
            {
                if (Talk == null) return;

                Talk.Invoke(Assets.TEXT_MANAGER.GetText(mCustomBuyTalk == null ?
                    "SHOP_BUY_SPEECH" : mCustomBuyTalk));
            }

            /// <summary>
            /// Tips have no purchase path here: an available tip is viewed and flipped, and an
            /// unavailable one gets a speech line, which requires Talk to be set.
            /// </summary>
            private void AcceptActionAsTip(RouletteSelector aParent)
            {
                if (SaveData.Inst.IsTipAvailable(Tip))
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    SaveData.Inst.ViewTip(Tip);
                    mFlipping = true;
                }
                else
                {
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    Talk.Invoke(Assets.TEXT_MANAGER.GetText("TIP_NOT_AVAILABLE_SPEECH"));
                }
            }

            /// <summary>
            /// Checks are ordered: locked items explain their requirement, unowned ones go to
            /// SaveData.TryBuy with the card's Price, and owned ones flip.
            /// </summary>
            private void AcceptActionAsItem(RouletteSelector aParent)
            {
                if (!IsAvailable)
                {
                    Commands.PlaySound(UISkin.Default.SoundCancel);
                    mPopUpContainer.Push(new MessageBox(
                        "SHOP_TITLE_ITEM_NOT_AVAILABLE",
                        "SHOP_MSG_ITEM_AVAILABLE_WHEN_{0}",
                        "GOT_IT", Assets.TEXT_MANAGER.GetText(
                            "REQ_" + Constants.GetShopItemRequeriment(Item).ToString()),
                        "", "", -1));
                }
                else if (!IsOwned)
                {
                    SaveData.TryBuy(mPopUpContainer, Item, Price, null, FailBuy);
                    SaveData.Inst.ViewItem(Item);
                }
                else
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    mFlipping = true;
                }
            }

            /// <summary>
            /// Same order as characters: owned flips, available tries to buy, locked shows the
            /// requirement text prepared by CreateCostume.
            /// </summary>
            private void AcceptActionAsCostume(RouletteSelector aParent)
            {
                SaveData.Inst.ViewCostume(Character, CustomIndex);

                if (SaveData.Inst.IsCostumeOwned(Character, CustomIndex))
                {
                    Commands.PlaySound(UISkin.Default.SoundSelect);
                    mFlipping = true;
                }
                else
                {
                    if (SaveData.Inst.IsCostumeAvailable(Character, CustomIndex))
                    {
                        SaveData.TryBuyCostume(Character, CustomIndex, mPopUpContainer, null, FailBuy);
                        SaveData.Inst.ViewCostume(Character, CustomIndex);
                    }
                    else
                    {
                        Commands.PlaySound(UISkin.Default.SoundCancel);
                        mPopUpContainer.Push(new MessageBox(
                            "SHOP_TITLE_ITEM_NOT_AVAILABLE",
                            "SHOP_MSG_ITEM_AVAILABLE_WHEN_{0}",
                            "GOT_IT", mTxtRequerimentDescription,
                            "", "", -1));
                    }
                }
            }
            
            /// <summary>
            /// Failure feedback for every purchase path: the invalid sound, a coin jump and one of
            /// three lines picked at random, two of them filled with the current coins or the
            /// price. Talk must be set.
            /// </summary>
            private void FailBuy()
            {
                Commands.PlaySound(Assets.SND_INVALID, 1, 1, "beep");
                Commands.MakeJumpCoin();
                switch (Rnd.Inst.Choose(new int[] { 1, 2, 3 }))
                {
                    case 1: Talk.Invoke(Assets.TEXT_MANAGER.GetText("YOU_NEED_MORE_COINS")); break;
                    case 2: Talk.Invoke(string.Format(Assets.TEXT_MANAGER.GetText("YOU_NEED_MORE_COINS_2"), SaveData.Inst.Coins)); break;
                    case 3: Talk.Invoke(string.Format(Assets.TEXT_MANAGER.GetText("YOU_NEED_MORE_COINS_3"), Price)); break;
                }
            }

            //=============================================================== DRAWING METHODS
            private delegate void DrawMethod(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue);
            
            // Background
            private DrawMethod OnDrawBackground { get; set; }
            /// <summary>
            /// None of the four Create methods assigns OnDrawBackground, so for their cards this
            /// draws nothing.
            /// </summary>
            public void DrawBackground(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                if (OnDrawBackground != null) OnDrawBackground(g, time, bounds, focusValue);
            }

            /// <summary>
            /// Same layering as GenericItem.DrawBackground, using Icon: additive scrolling tiles,
            /// then a gradient over the lower half.
            /// </summary>
            private void DrawBackgroundIconScroll(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                if (Icon == null) return;

                focusValue = Interpolation.EaseInQuad(focusValue);
                if (focusValue <= 0) return;

                g.AddBlendModeChange(BLEND_MODE.ADD);
                Color tint = Palette.CreateColor(Commands.GetLoopRad(time + 0.5f, 0.25f), 1f, 1f);
                g.DrawImageTiles(Icon,
                    bounds,
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time * 30), MathBasics.Round(time * 30)),
                    tint,
                    focusValue * 0.25f);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);

                // Bottom-half rectangle: down by the height, halve it, back up by the new height.
                IxnoNix.Core.Rectangle gradientBounds = bounds;
                gradientBounds.Y += gradientBounds.Height;
                gradientBounds.Height /= 2;
                gradientBounds.Y -= gradientBounds.Height;

                tint = Palette.CreateColor(Commands.GetLoopRad(time + 0.25f, 0.25f), 1.0f, 0.05f);

                g.DrawGradient(gradientBounds, true,
                        tint,
                        tint,
                        0,
                        focusValue);

            }

            // Content
            private DrawMethod OnDrawForeground { get; set; }
            private DrawMethod OnDrawCardFront { get; set; }
            private DrawMethod OnDrawCardBack { get; set; }
            /// <summary>
            /// Draws the card with the flip effect: width follows the eased flip value, the card
            /// shrinks to 0.25 and tilts, and it rises in an arc sideways, before the front or back
            /// face delegate draws inside the bounds.
            /// </summary>
            public void DrawContentMid(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                float fillingValue = Commands.InterpolationAccelBrake(mFlipValue);

                // Card Flipping Effect
                float scaleX = Interpolation.EaseOutQuad(fillingValue);
                float scaleY = 1f;

                float tempScaler = MathBasics.Median(0.25f, 1, Interpolation.EaseInQuad(fillingValue));
                scaleX *= tempScaler;
                scaleY *= tempScaler;

                // At the edge-on point the width is 0 and nothing is drawn; this return comes
                // before any transformation is applied.
                if (scaleX <= 0 || scaleY <= 0) return;

                bool inFlipping = mFlipValue < 1;
                float angle = (1f - Interpolation.EaseInOutQuad(fillingValue)) * 1.5707964f * 0.5f * (mFlipped ? 1 : -1);
                if (tempScaler > 1) angle = 0;

                // The arc offset uses the raw flip value: up to 24 pixels sideways and 32 up, with
                // direction set by the face and shape from Interpolation.Jump over the lower half
                // of the value.
                int offsetX = MathBasics.Round(Interpolation.Jump(MathBasics.GetValuePortion(mFlipValue, 0, 0.5f)) * 24.0f * mFlipValue * (mFlipped ? 1 : -1));
                int offsetY = MathBasics.Round(Interpolation.Jump(MathBasics.GetValuePortion(mFlipValue, 0, 0.5f)) * -32.0f * mFlipValue * (mFlipped ? 1 : -1));

                // Transformations and smoothing are used only while the card is not fully open; a
                // resting card is drawn directly in the caller's space.
                if (inFlipping)
                {
                    g.ApplyTransformation(Transformation.Create(offsetX, offsetY, 1, 1, 0));
                    g.ApplyTransformation(Transformation.Create(0, 0, scaleX, scaleY));
                    g.ApplyTransformation(Transformation.Create(0, 0, 1, 1, angle));
                    g.AddSmoothingChange(true);
                }

                if (mFlipped)
                {
                    if (OnDrawCardBack != null) OnDrawCardBack(g, time, bounds, focusValue);
                }
                else
                {
                    if (OnDrawCardFront != null) OnDrawCardFront(g, time, bounds, focusValue);
                }

                // A white frame is drawn for both faces, flipping or not.
                g.DrawRectangleOutline(bounds, Colors.WHITE, focusValue);

                if (inFlipping)
                {
                    // FLIPPING EDGES!
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, -2), Colors.WHITE, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, -1), Colors.WHITE, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 1, 0.5f)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 1), Colors.WHITE, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 1, 0.5f)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 2), Colors.WHITE, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);
                    g.DrawRectangleOutlinePointless(IxnoNix.Core.Rectangle.Constrain(bounds, 3), Colors.WHITE, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(fillingValue, 0.5f, 0)) * focusValue);

                    // The front gets an additive white flash and the back a black shade, both
                    // peaking mid-flip.
                    if (!mFlipped)
                    {
                        g.AddBlendModeChange(BLEND_MODE.ADD);
                        g.DrawRectangle(bounds, Colors.WHITE, Interpolation.Jump(MathBasics.GetValuePortion(fillingValue, 0.25f, 0.9f)) * focusValue * 0.5f);
                        g.AddBlendModeChange(BLEND_MODE.NORMAL);
                    }
                    else
                    {
                        g.DrawRectangle(bounds, Colors.BLACK, Interpolation.Jump(MathBasics.GetValuePortion(fillingValue, 0.25f, 0.9f)) * focusValue * 0.75f);
                    }

                    // The undo mirrors the apply order: rotation, scale, then offset.
                    g.AddSmoothingChange(false);
                    g.ApplyTransformation(Transformation.Create(0, 0, 1, 1, -angle));
                    g.ApplyTransformation(Transformation.Create(0, 0, 1 / scaleX, 1 / scaleY));
                    g.ApplyTransformation(Transformation.Create(-offsetX, -offsetY, 1, 1, 0));
                }
            }

            /// <summary>
            /// Character front: a state-coloured gradient, a floor platform with a shadowed
            /// animated figure, a title banner, the portrait, a price or info line and a two-digit
            /// roster number. Locked characters are hidden behind "? ? ?", the replace shader and
            /// noise.
            /// </summary>
            private void DrawCardFrontAsCharacter(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                g.DrawRectangle(bounds, Colors.BLACK, focusValue);

                // The rest is laid out inside a 4-pixel inset.
                bounds = IxnoNix.Core.Rectangle.Constrain(bounds, 4);

                int top = bounds.Top;
                int bottom = bounds.Bottom;
                int left = bounds.Left;
                int centerX = bounds.CenterX;
                int right = bounds.Right;

                IxnoNix.Core.Rectangle sqRect = bounds;

                Color cTmp;
                float alpha = focusValue;
                bool canBuy = IsAvailable;
                bool sold = IsOwned;

                alpha = 0.35f * focusValue;
                g.AddBlendModeChange(BLEND_MODE.ADD);
                // Only owned characters get the blue gradient; locked and unbought ones share
                // gray.
                if (!canBuy)
                {
                    g.DrawGradient(sqRect,
                        true,
                        Colors.BLACK,
                        Colors.GRAY,
                        alpha,
                        alpha);
                }
                else
                {
                    if (sold)
                    {
                        g.DrawGradient(sqRect,
                            true,
                            Colors.BLACK,
                            Colors.CORNFLOWER_BLUE,
                            alpha,
                            alpha);
                    }
                    else
                    {
                        g.DrawGradient(sqRect,
                            true,
                            Colors.BLACK,
                            Colors.GRAY,
                            alpha,
                            alpha);
                    }
                }
                g.AddBlendModeChange(BLEND_MODE.NORMAL);

                alpha = focusValue;

                // A
                int x = left + bounds.Width / 4;
                int y = bottom - 9;

                cTmp = canBuy ? (sold ? Colors.WHITE : Colors.DARK_GRAY) : Colors.DARK_GRAY;

                // Outline
                CharacterAnimator.CurrentFrame.DrawSingle(g, (x+4), (y+4), 1, 1, Colors.BLACK, alpha * 0.5f, "Character", CharacterImages);


                // Platform: a black quad offset by 2 and 3 pixels as its shadow, then a shaded top
                // that is lighter for owned characters.
                int w = 25;
                int h = 4;

                x += 2;
                y += 3;
                g.DrawVertexQuad(
                    x - w, y - h,
                    x + w, y - h,
                    x + w + h * 2, y + h,
                    x - w - h * 2, y + h,
                    Colors.BLACK, Colors.BLACK, Colors.BLACK, Colors.BLACK, alpha * 0.75f);

                w -= 2;
                x -= 2;
                y -= 3;
                
                g.DrawVertexQuad(
                    x - w, y - h,
                    x + w, y - h,
                    x + w + h * 2, y + h,
                    x - w - h * 2, y + h,
                    sold ? Colors.VERY_DARK_GRAY : Colors.BLACK,
                    sold ? Colors.VERY_DARK_GRAY : Colors.BLACK,
                    sold ? Colors.DARK_GRAY : Colors.VERY_DARK_GRAY,
                    sold ? Colors.GRAY : Colors.DARK_GRAY, alpha);

                if (canBuy)
                {
                    g.AddBlendModeChange(BLEND_MODE.ADD);

                    Commands.DrawFlashLight(g, x - w / 2 + 4, y + h, 34, 3, Colors.WHITE, alpha * (sold ? 0.5f : 0.25f), sold, true);
                    
                    g.AddBlendModeChange(BLEND_MODE.NORMAL);
                }

                // Title
                ImageFont fnt = Assets.FNT_CLEARLY;
                string title = canBuy ? Commands.GetCharacterName(Character) : "? ? ?";
                // The banner is the title's width plus 8 pixels of padding on each side, with a
                // slant as wide as the font height.
                int titleLen = fnt.MeasureStringWidth(title) + 8 + 8;
                cTmp = Colors.BLACK;
                g.DrawVertexQuad(
                    right - titleLen - fnt.Height, top,
                    right, top,
                    right, top + fnt.Height + 1 + 4,
                    right - titleLen, top + fnt.Height + 1 + 4,
                    cTmp, cTmp, cTmp, cTmp, alpha);

                cTmp = canBuy ? (sold ? Colors.Nes.CYAN_LV2 : Colors.DARK_GRAY) : Colors.BLACK;
                g.DrawVertexQuad(
                    right - titleLen - fnt.Height, top,
                    right, top,
                    right,
                    top + fnt.Height + 1,
                    right - titleLen, top + fnt.Height + 1,
                    Colors.BLACK, Colors.BLACK, cTmp, cTmp, alpha);

                cTmp = canBuy ? (sold ? Colors.WHITE : Colors.DARK_GRAY) : Colors.DARK_GRAY;

                // Drawing!
                if (!canBuy)
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                }
                else if (!sold)
                {
                    g.AddShaderModeChange(Assets.SHADER_GRAYSCALE);
                }

                // The portrait prefers big_portrait at scale 1 and falls back to life_image at
                // scale 3 when the library lacks it.
                if (canBuy)
                {
                    Image big;
                    bool resize = false;
                    if (!CharacterImages.TryGetImage("big_portrait", out big))
                    {
                        big = CharacterImages.GetImage("life_image");
                        resize = true;
                    }
                    g.DrawImage(big, (bounds.Right - 60), (bounds.Top + 20), resize ? 3 : 1, resize ? 3 : 1, 0, cTmp, alpha);
                }
                // The figure is drawn under whatever shader was set above, and the shader is reset
                // right after.
                CharacterAnimator.CurrentFrame.DrawSingle(g, x, y, 1, 1, cTmp, alpha, "Character", CharacterImages);
                
                g.AddShaderModeChange(null);

                if (!canBuy)
                {
                    g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("noise_64x64"),
                        bounds,
                        new IxnoNix.Core.Coord2D(MathBasics.Round(time % 1 * 6000), MathBasics.Round(time % 1 * 6000)),
                        Colors.WHITE,
                        alpha * 0.10f);
                }


                // Price Or Defeat Counter
                cTmp = canBuy ? (sold ? Colors.WHITE : Colors.GRAY) : Colors.DARK_GRAY;
                
                // Name
                Commands.DrawTextLine(g, title, fnt,
                    right - 8,
                    top + 1,
                    cTmp,
                    alpha, 1);

                // Flip card instructions (also if item is sold!)
                x = right - 8;
                y = bottom - 16;
                DrawPriceOr(g, mTxtShowInfo, time, bounds, alpha);

                // DEFEAT COUNTER "0/5"
                if (!sold && !canBuy)
                {
                    x = bounds.CenterX;

                    title = mTxtDefeated;
                    fnt = Assets.FNT_SCORE;
                    y = bounds.Bottom - 26;

                    Commands.DrawTextOnPanel(g, title, fnt, x, y, Colors.BLACK, Colors.DARK_GRAY, Colors.WHITE, 0.8f, 1);
                }

                // Number
                fnt = Assets.FONT_SMALL_PLAIN;
                // Roster number is the 1-based position in Constants.SHOP_CHARACTERS, shown as two
                // digits; a character not in the array gets the array length plus one.
                int ii = 0;
                for (; ii < Constants.SHOP_CHARACTERS.Length; ii++)
                {
                    if (Character == Constants.SHOP_CHARACTERS[ii])
                    {
                        break;
                    }
                }
                ii++;
                title = ii.ToString("00");
                Commands.DrawTextLine(g, title, fnt, bounds.Left, bounds.Top,
                    canBuy ? (sold ? Colors.WHITE : Colors.GRAY) : Colors.DARK_GRAY, alpha, -1);
            }

            /// <summary>
            /// Costume front: a per-character gradient when owned, the cropped portrait background,
            /// a framed portrait, the figure mirrored on the right and the costume name at the top
            /// right.
            /// </summary>
            private void DrawCardFrontAsCostume(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                // The crop is built on the first draw and reused afterwards.
                InitializeCustomBgImage(bounds);

                bool canBuy = IsAvailable;
                bool sold = IsOwned;

                Color color1 = Colors.VERY_DARK_GRAY;
                Color color2 = Colors.BLACK;
                float alpha = focusValue;

                // Only owned costumes get their character colours; others stay on dark gray to
                // black.
                if (sold)
                {
                    switch (Character)
                    {
                        case Constants.CHARACTER_TYPE.GAL:
                            {
                                color1 = Colors.DARK_ORANGE;
                                color2 = Colors.BLACK;
                            }
                            break;

                        case Constants.CHARACTER_TYPE.MINOTAUR:
                            {
                                color1 = Colors.VERY_DARK_GREEN;
                                color2 = Colors.BLACK;
                            }
                            break;

                        case Constants.CHARACTER_TYPE.MASTER:
                            { 
                                color1 = Colors.Nes.CYAN_LV1;
                                color2 = Colors.BLACK;
                            }
                            break;
                            
                    }
                }

                g.DrawRectangle(bounds, Colors.BLACK, alpha);
                g.DrawGradient(IxnoNix.Core.Rectangle.Constrain(bounds, 4), true, color1, color2, alpha, alpha);
                g.AddBlendModeChange(BLEND_MODE.ADD);
                if (!canBuy || !sold)
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                }
                // The background art is drawn additively at 0.1 alpha when owned and available,
                // and at 0.05 under the replace shader otherwise.
                g.DrawImage(mImgCustomBg, bounds.Left, bounds.Top, 1f, 1f, 0, Colors.WHITE, alpha * (canBuy && sold ? 0.1f : 0.05f));
                g.AddBlendModeChange(BLEND_MODE.NORMAL);
                g.AddShaderModeChange(null);

                if (!canBuy)
                {
                    g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("noise_64x64"),
                        bounds,
                        new Coord2D(MathBasics.Round(time % 1 * 6000), MathBasics.Round(time % 1 * 6000)),
                        Colors.WHITE,
                        alpha * 0.1f);
                }
                
                Image imgPortrait = CharacterImages.GetImage("big_portrait");
                g.DrawImage(imgPortrait,
                    bounds.Left + 8 + 2,
                    bounds.Top + 8 + 2,
                    1f,
                    1f,
                    0,
                    Colors.BLACK,
                    alpha * 0.5f);

                color1 = sold ? Colors.WHITE : Colors.DARK_GRAY;

                // The portrait frame is a black outline, the portrait itself, then a black and a
                // coloured outline, which is white when owned and dark gray otherwise.
                g.DrawRectangleOutline(new IxnoNix.Core.Rectangle(
                        bounds.Left + 8 - 2, bounds.Top + 8 - 2, 52, 52),
                        Colors.BLACK,
                        alpha);

                if (!canBuy)
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                }

                g.DrawImage(imgPortrait,
                    bounds.Left + 8,
                    bounds.Top + 8,
                    1f,
                    1f,
                    0,
                    color1,
                    alpha);

                g.AddShaderModeChange(null);

                g.DrawRectangleOutline(new IxnoNix.Core.Rectangle(
                        bounds.Left + 8, bounds.Top + 8, 51, 51),
                        Colors.BLACK,
                        alpha);

                g.DrawRectangleOutline(new IxnoNix.Core.Rectangle(
                        bounds.Left + 8 - 1, bounds.Top + 8-1, 50, 50),
                        color1,
                        alpha);

                int x;
                int y;

                x = bounds.Left;
                y = bounds.Bottom;

                // The figure stands a quarter of the width in from the right, 8 pixels above the
                // bottom; MINOTAUR is moved 6 more pixels left.
                x = bounds.Right;
                x -= bounds.Width / 4;
                y -= 8;

                if (Character == Constants.CHARACTER_TYPE.MINOTAUR)
                {
                    x -= 6;
                }
                
                // A negative x scale mirrors the figure; the black shadow is offset 4 and 2
                // pixels.
                CharacterAnimator.CurrentFrame.DrawSingle(g, x + 4, y + 2, -1, 1, Colors.BLACK, alpha * 0.5f, "Character", CharacterImages);
                
                if (canBuy)
                {
                    CharacterAnimator.CurrentFrame.DrawSingle(g, x, y, -1, 1, sold ? Colors.WHITE : Colors.DARK_GRAY, alpha, "Character", CharacterImages);
                }
                else
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                    CharacterAnimator.CurrentFrame.DrawSingle(g, x, y, -1, 1, Colors.DARK_GRAY, alpha, "Character", CharacterImages);
                    g.AddShaderModeChange(null);
                }

                DrawPriceOr(g, mTxtShowInfo, time, bounds, alpha);

                string title = mTxtName;
                color1 = sold ? Colors.WHITE : Colors.GRAY;
                ImageFont fnt = Assets.FNT_COMIC;

                g.AddSmoothingChange(false);

                Commands.DrawTextLine(g, title, fnt,
                    bounds.Right - 8 + 1,
                    bounds.Top + 8 + 1,
                    Colors.BLACK,
                    alpha, 1);

                Commands.DrawTextLine(g, title, fnt,
                    bounds.Right - 8,
                    bounds.Top + 8,
                    color1,
                    alpha, 1);
            }

            /// <summary>
            /// Item front: colours picked per item when available, tiled icon or noise, a bobbing
            /// big sign, the icon enlarged threefold with an outline and the uppercase name
            /// word-wrapped above the bottom.
            /// </summary>
            private void DrawCardFrontAsItem(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                bool canBuy = IsAvailable;
                bool sold = IsOwned;

                Color c1 = Colors.BLACK;
                Color c2 = Colors.VERY_DARK_GRAY;
                // Time-cycled colour for the name outline; the fill uses its complementary colour
                // blended halfway with white.
                Color c3 = Palette.CreateColor(Commands.GetLoopRad(time, 0.5f), 0.75f, 0.5f);

                if (canBuy)
                {
                    switch (Item)
                    {
                        case Constants.SHOP_ITEM.DIFFICULTY_EASY:
                            {
                                c1 = Colors.PINK;
                                c2 = Colors.LIGHT_SKYBLUE;
                            }
                            break;

                        case Constants.SHOP_ITEM.DIFFICULTY_HARDEST:
                            {
                                c1 = Colors.VERY_DARK_VIOLET;
                                c2 = Colors.DARK_SKYBLUE;
                            }
                            break;
                            
                        case Constants.SHOP_ITEM.DIFFICULTY_INSANE:
                            {
                                c1 = Colors.Nes.RED_LV1;
                                c2 = Colors.Nes.RED_LV2;
                                
                            }
                            break;

                        case Constants.SHOP_ITEM.DIFFICULTY_UNFAIR:
                            {
                                c1 = Colors.BLACK;
                                c2 = Colors.Nes.RED_LV1;
                            }
                            break;

                        case Constants.SHOP_ITEM.EXTRA_SPEEDS:
                            {
                                c1 = Colors.Nes.GREEN_LV1;
                                c2 = Colors.Nes.YELLOWISH_GREEN_LV2;
                            }
                            break;
                            
                        case Constants.SHOP_ITEM.STORY_CPU_PARTNERS:
                            {
                                c1 = Colors.VERY_DARK_SKYBLUE;
                                c2 = Colors.Nes.CYAN_LV2;
                            }
                            break;
                        
                        case Constants.SHOP_ITEM.STORY_SOLITAIRE_COOP:
                            {
                                c1 = Colors.Nes.VIOLET_LV1;
                                c2 = Colors.CORNFLOWER_BLUE;
                            }
                            break;
                        
                        case Constants.SHOP_ITEM.SCORE_ATTACK:
                            {
                                c1 = Colors.Nes.ORANGE_LV1;
                                c2 = Colors.Nes.SKY_BLUE_LV2;
                            }
                            break;

                        case Constants.SHOP_ITEM.TRAINING:
                            {
                                c1 = Colors.BLACK;
                                c2 = Colors.ORANGE;
                            }
                            break;
                            
                    }
                }

                float alpha = focusValue;

                g.DrawGradient(bounds,
                    true,
                    c1, c2,
                    alpha, alpha);

                // BACKGROUND ILLUSTRATION!

                if (canBuy)
                {
                    g.AddBlendModeChange(BLEND_MODE.ADD);
                    g.AddShaderModeChange(Assets.SHADER_GRAYSCALE);
                    g.DrawImageTiles(Icon,
                        bounds,
                        new Coord2D(MathBasics.Round(time * 15), MathBasics.Round(time * 15)),
                        Colors.WHITE,
                        alpha * 0.25f);
                    g.AddBlendModeChange(BLEND_MODE.NORMAL);
                    g.AddShaderModeChange(null);
                }
                else
                {
                    g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("noise_64x64"),
                        bounds,
                        new IxnoNix.Core.Coord2D(MathBasics.Round(time % 1 * 6000), MathBasics.Round(time % 1 * 6000)),
                        Colors.WHITE,
                        alpha * 0.20f);
                }

                g.DrawGradient(new IxnoNix.Core.Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height / 4),
                true,
                Colors.BLACK, Colors.BLACK,
                alpha, 0);
                
                g.AddSmoothingChange(false);

                // Bob of up to 5 pixels; the sign moves with it and the icon moves the other way.
                int y = MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(time, 1.0f)) * 5);

                int left = bounds.Left - 8;
                int top = bounds.Top - 8;
                
                if (canBuy)
                {
                    g.AddShaderModeChange(Assets.SHADER_COLORIZED);
                }
                else
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                    c2 = Colors.GRAY;
                }
                // Available items colour the sign with the item's second colour under the
                // colourising shader; locked ones get gray at a quarter alpha.
                g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("sign_extra_big"),
                    left,
                    top + y, 2, 2, 0,
                    c2, canBuy ? alpha :
                    alpha * 0.25f);
                g.AddShaderModeChange(null);

                left = bounds.CenterX + (bounds.Width / 4);
                top = bounds.CenterY - 16;

                float scale = 3f;

                top -= y;

                if (canBuy)
                {
                    // The icon is drawn three times larger: a black shadow, four one-pixel
                    // replace-shader copies for the outline, then the icon itself.
                    g.DrawImage(Icon,
                        left + 2,
                        top + 2,
                        scale,
                        scale,
                        0,
                        Colors.BLACK,
                        alpha);

                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                    g.DrawImage(Icon,
                        left - 1,
                        top,
                        scale,
                        scale,
                        0,
                        c2,
                        alpha);

                    g.DrawImage(Icon,
                        left + 1,
                        top,
                        scale,
                        scale,
                        0,
                        c2,
                        alpha);

                    g.DrawImage(Icon,
                        left,
                        top - 1,
                        scale,
                        scale,
                        0,
                        c2,
                        alpha);

                    g.DrawImage(Icon,
                        left,
                        top + 1,
                        scale,
                        scale,
                        0,
                        c2,
                        alpha);
                    g.AddShaderModeChange(null);
                }
                else
                {
                    g.AddShaderModeChange(Assets.SHADER_REPLACE);
                }

                g.DrawImage(Icon,
                    left,
                    top,
                    scale,
                    scale,
                    0,
                    canBuy ? Colors.WHITE : c2,
                    canBuy ? alpha :
                        alpha * 0.25f);

                left = bounds.CenterX;
                top = bounds.Bottom - 14;
                
                ImageFont fnt = Assets.FNT_RAGE;
                g.AddShaderModeChange(null);

                g.DrawGradient(new IxnoNix.Core.Rectangle(bounds.Left, bounds.CenterY + (bounds.Height / 4), bounds.Width, bounds.Height / 4),
                true,
                Colors.BLACK, Colors.BLACK,
                0, alpha);

                // The name wraps at (width - 16) / font width characters, so a 142-pixel card
                // wraps at 126 / fnt.Width; the lines are cached after the first draw.
                if (mTxtLongName == null)
                {
                    mTxtLongName = Commands.PutWordWraps(mTxtName.ToUpperInvariant(),
                        (bounds.Width - 16) / fnt.Width,
                        ' ').
                        Split(new char[] { '\n' });
                }

                top -= fnt.Height;

                if (canBuy)
                {
                    // The text block is moved up from the bottom by one line step per wrapped
                    // line, so longer names start higher.
                    top -= (fnt.Height + 2)* mTxtLongName.Length;
                    top += 1;
                    int top2 = top;

                    g.AddShaderModeChange(Assets.SHADER_REPLACE);

                    for (int i = 0; i < mTxtLongName.Length; i++)
                    {
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left + 3, top + 2, Colors.BLACK, alpha, 0);
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left - 2, top, c3, alpha, 0);
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left + 2, top, c3, alpha, 0);
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left, top - 1, c3, alpha, 0);
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left, top + 1, c3, alpha, 0);
                        
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left, top, c3, alpha, 0);
                        top += fnt.Height + 4;
                    }

                    g.AddShaderModeChange(null);
                    top = top2;

                    for (int i = 0; i < mTxtLongName.Length; i++)
                    {
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, left, top, Color.BlendTint(Palette.GetComplementary(c3), Palette.WHITE, 0.5f), alpha, 0);
                        top += fnt.Height + 4;
                    }
                }
                else
                {
                    top -= 8;
                    Commands.DrawTextLine(g, "? ? ?", fnt, left, top, Colors.GRAY, alpha, 0);
                }

                // Available but unbought items are dimmed with black at a fixed 0.8 alpha that is
                // not scaled by focus.
                if (canBuy && !sold)
                {
                    g.DrawRectangle(bounds, Colors.BLACK, 0.8f);
                }

                DrawPriceOr(g, mTxtShowInfo, time, bounds, alpha);
            }


            /// <summary>
            /// Tip front: a sky-blue framed gradient when available, gray otherwise, a tilted
            /// enlarged tip sign that bobs only when available, the wrapped tip name or "? ? ?",
            /// and the tip number.
            /// </summary>
            private void DrawCardFrontAsTip(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                bool available = IsAvailable;

                if (available)
                {
                    g.DrawRectangle(bounds, Colors.Nes.SKY_BLUE_LV1, focusValue);

                    g.DrawGradient(IxnoNix.Core.Rectangle.Constrain(bounds, 4),
                        true,
                        Colors.VERY_DARK_SKYBLUE,
                        Colors.Nes.AQUAMARINE_LV2,
                        focusValue, focusValue);
                }
                else
                {
                    g.DrawRectangle(bounds, Colors.VERY_DARK_GRAY, focusValue);
                }

                g.AddSmoothingChange(false);

                // DecorationS
                g.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("sign_tip_small"),
                    bounds.CenterX + 16,
                    bounds.CenterY - 48 + (available ? MathBasics.Round(MathBasics.Sin(Commands.GetLoopRad(time, 0.5f)) * 4) : 0),
                    4, 4, 0.3926991f, Colors.WHITE, focusValue * 0.25f);

                g.AddSmoothingChange(true);

                ImageFont fnt = Assets.FNT_CLEARLY;

                if (mTxtLongName == null)
                {
                    mTxtLongName = Commands.PutWordWraps(Assets.TEXT_MANAGER.
                        GetText("TIP_" + Tip + "_NAME"),
                        (bounds.Width - 16) / fnt.Width,
                        ' ').
                        Split(new char[] { '\n' });
                }

                int x = bounds.CenterX;
                int y = bounds.CenterY;

                if (available)
                {
                    // Vertically centres the block of wrapped lines on the card.
                    y -= fnt.Height * mTxtLongName.Length / 2;
                    for (int i = 0; i < mTxtLongName.Length; i++)
                    {
                        Commands.DrawTextLine(g, mTxtLongName[i], fnt, x, y, Colors.WHITE, focusValue, 0);
                        y += fnt.Height;
                    }
                }
                else
                {
                    y -= fnt.Height;
                    Commands.DrawTextLine(g, "? ? ?", fnt, x, y, Colors.LIGHT_GRAY, focusValue, 0);
                }

                // Shows CustomIndex as two digits, so the first tip in SHOP_TIPS reads " 01".
                Commands.DrawStickText(g, " " + (CustomIndex).ToString("00"),
                    bounds.Left, bounds.Top,
                    Colors.WHITE, focusValue);

                DrawPriceOr(g, mTxtShowInfo, time, bounds, focusValue);
            }
            /// <summary>
            /// Cropped portrait used by both costume faces; built once, so later draws with other
            /// bounds keep the first crop.
            /// </summary>
            private Image mImgCustomBg;

            /// <summary>
            /// Crops full_portrait_3 to the card size. Offsets start from the image axis plus a
            /// per-character shift; when positive, the source rectangle moves by that amount and
            /// the offset cancels to 0. For a 142-wide card, axis X 10 and GAL's 60, source X moves
            /// by 70 and the width is cut to 142.
            /// </summary>
            private void InitializeCustomBgImage(IxnoNix.Core.Rectangle bounds)
            {
                if (mImgCustomBg != null) return;

                int offsetX = 0;
                int offsetY = 0;
                Image bg = CharacterImages.GetImage("full_portrait_3");
                IxnoNix.Core.Rectangle rect = bg.SourceRectangle;

                offsetX = (int)bg.Axis.X;
                offsetY = (int)bg.Axis.Y;

                switch (Character)
                {
                    case Constants.CHARACTER_TYPE.GAL:
                        offsetX += 60;
                        offsetY += 14;
                        break;
                    case Constants.CHARACTER_TYPE.MASTER:
                        offsetX += 116;
                        offsetY += 20;
                        break;
                    case Constants.CHARACTER_TYPE.MINOTAUR:
                        offsetX += 84;
                        offsetY += 16;
                        break;
                }

                // Width and height start as the card size plus the offset, so they exceed the card
                // exactly when the offset is positive.
                rect.Width = bounds.Width + offsetX;
                rect.Height = bounds.Height + offsetY;

                if (rect.Width > bounds.Width)
                {
                    rect.X += offsetX;

                    // Adding bounds minus the enlarged width subtracts the whole offset, which
                    // leaves offsetX at 0.
                    offsetX += bounds.Width - rect.Width;
                    rect.Width = bounds.Width;

                    // The width is also cut at the source image's right edge and never goes
                    // negative.
                    if (rect.Right > bg.SourceRectangle.Right)
                    {
                        rect.Width += bg.SourceRectangle.Right - rect.Right;
                        if (rect.Width < 0) rect.Width = 0;
                    }
                }

                if (rect.Height > bounds.Height)
                {
                    rect.Y += offsetY;
                    
                    offsetY += bounds.Height - rect.Height;
                    rect.Height = bounds.Height;
                    
                    // The height is compared against the source height and trimmed to it, never
                    // below 0.
                    if (rect.Height > bg.SourceRectangle.Height)
                    {
                        rect.Height += bg.SourceRectangle.Height - rect.Height;
                        if (rect.Height < 0) rect.Height = 0;
                    }
                }

                mImgCustomBg = new Image(bg.Bitmap,
                    offsetX,
                    offsetY,
                    rect);
            }

            /// <summary>
            /// Bottom line of each face: an owned card shows the given text (or the back text when
            /// flipped) on a glowing blue panel; an available unowned one shows the price, gold
            /// when affordable and gray otherwise; a locked one shows the not-available text
            /// centred in orange.
            /// </summary>
            private void DrawPriceOr(Painter g, string txt, float time, IxnoNix.Core.Rectangle rect, float a)
            {
                // == binds tighter than ^, so this is mFlipped XOR (Type is SKIN): character
                // fronts use the right edge, their backs the left, and costumes the other way
                // round. The same test sets the text direction.
                int x = mFlipped ^ Type == TYPE.SKIN ? rect.Left + 8 : rect.Right - 8;
                int y = rect.Bottom - 16;
                int dir = mFlipped ^ Type == TYPE.SKIN ? -1 : 1;
                if (mFlipped) txt = mTxtBack;

                if (IsOwned)
                {
                    ImageFont fnt = Assets.FNT_COMIC;

                    Color glowColor = Color.BlendTint(Colors.DARK_SKYBLUE, Colors.BLACK, 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 8.0f)) * 0.5f);
                    Commands.DrawTextOnPanelSingle(g, txt, fnt,
                        x, y,
                        Colors.WHITE, Colors.DARK_SKYBLUE, Colors.VERY_DARK_SKYBLUE, glowColor, a, a, dir);
                }
                else
                {
                    // Unowned cards always show the price here, even on the back face.
                    if (IsAvailable)
                    {
                        txt = mTxtPrice;

                        ImageFont fnt = Assets.FNT_COMIC;

                        Color spainColor;
                        Color bgColor;
                        Color txtColor;
                        Color glowColor;

                        // The price panel turns gold and pulses only when the saved coins cover
                        // Price.
                        if (SaveData.Inst.Coins >= Price)
                        {
                            spainColor = Color.BlendTint(Colors.Nes.YELLOW_LV3, Colors.WHITE, 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 8.0f)) * 0.5f);
                            bgColor = Colors.DARK_ORANGE;
                            txtColor = Colors.VERY_DARK_ORANGE;
                            glowColor = Color.BlendTint(Colors.BLACK, Colors.VERY_DARK_ORANGE, 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 8.0f)) * 0.5f);
                        }
                        else
                        {
                            spainColor = Colors.LIGHT_GRAY;
                            bgColor = Colors.GRAY;
                            txtColor = Colors.DARK_GRAY;
                            glowColor = Colors.DARK_GRAY;
                        }

                        Commands.DrawTextOnPanelSingle(g, txt, fnt,
                            x, y,
                            spainColor, bgColor, txtColor, glowColor, a, a, dir);
                    }
                    else
                    {
                        x = rect.CenterX;
                        ImageFont fnt = Assets.FNT_CLEARLY;
                        txt = mTxtNotAvailable;

                        Commands.DrawTextLine(g, txt, fnt,
                            x, y,
                            Colors.ORANGE, a, 0);
                    }
                }
            }

            /// <summary>
            /// Character back: red-orange gradients, a black mirrored silhouette from the first
            /// animation frame, the name, a wrapped description and a strip with the saved defeat
            /// count.
            /// </summary>
            private void DrawCardBackAsCharacter(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                float t = focusValue;
                g.DrawGradient(
                    bounds,
                    true,
                    Colors.Nes.RED_LV1,
                    Colors.Nes.ORANGE_LV2,
                    t, t);

                bounds = IxnoNix.Core.Rectangle.Constrain(bounds, 4);

                g.DrawGradient(
                    bounds,
                    true,
                    Colors.BLACK,
                    Colors.Nes.RED_LV1,
                    t, t);

                int x = bounds.CenterX + (bounds.Width / 4);
                int y = bounds.Bottom - 7;
                CharacterAnimator.Animation.Frames[0].DrawSingle(g, x, y, -1f, 1f, Colors.BLACK, t, "Character", CharacterImages);

                ImageFont fnt = Assets.FNT_SCORE;

                // The name and description are fetched and wrapped on the first back draw; the
                // wrap width is the inset width over the font width, with no extra margin.
                if (mTxtShopTitleCharacterInfo == null)
                {
                    mTxtShopTitleCharacterInfo = Commands.GetCharacterName(Character);
                    mTxtShopMsgCharacterInfo = Assets.TEXT_MANAGER.GetText("SHOP_MSG_CHARACTER_INFO_" + Character);
                    mTxtShopMsgCharacterInfo = Commands.PutWordWraps(mTxtShopMsgCharacterInfo,
                        bounds.Width / fnt.Width,
                        ' ');
                    mContentTxts = mTxtShopMsgCharacterInfo.Split(new char[] { '\n' });
                }

                x = bounds.CenterX;
                y = bounds.Top + 6;

                fnt = Assets.FNT_COMIC;
                string txt = mTxtShopTitleCharacterInfo;
                Commands.DrawTextOnPanelSingle(g, txt, fnt,
                    x, y,
                    Colors.WHITE,
                    Colors.DARK_GREEN,
                    Colors.Nes.CYAN_LV1,
                    Colors.BLACK,
                    t, t);

                int initY = y + fnt.Height + 8;

                fnt = Assets.FNT_SCORE;
                // The description is centred vertically but never starts above the title, whose
                // bottom plus 8 pixels is the limit.
                y = bounds.CenterY;
                y -= mContentTxts.Length * fnt.Height / 2;
                if (y < initY) y = initY;

                g.AddSmoothingChange(false);
                for (int i = 0; i < mContentTxts.Length; i++)
                {
                    Commands.DrawTextLine(g, mContentTxts[i], fnt, x + 1, y + 1,
                        Colors.BLACK, t, 0);
                    Commands.DrawTextLine(g, mContentTxts[i], fnt, x, y,
                        Colors.LIGHT_GRAY, t, 0);
                    y += fnt.Height;
                }

                fnt = Assets.FONT_SMALL_PLAIN;
                // The defeat count is read from SaveData on every draw and placed right-aligned on
                // a half-alpha black strip.
                txt = " " + SaveData.Inst.GetCharacterDefeatCount(Character).ToString() + " ";
                x = bounds.Right - 7;
                y = bounds.Bottom - fnt.Height - 8;

                g.DrawRectangle(new IxnoNix.Core.Rectangle(bounds.Left, y - 1, bounds.Width, fnt.Height + 2),
                    Colors.BLACK, t * 0.5f);

                Commands.DrawTextLine(g, txt, fnt,
                    x, y, Colors.WHITE, t, 1);

                txt = "" + '\u0003';
                x -= 3;
                y -= 2;
                fnt = Assets.FNT_CLEARLY;
                Commands.DrawTextLine(g, txt, fnt,
                    x, y, Colors.WHITE, t, -1);

                DrawPriceOr(g, mTxtShowInfo, time, bounds, t);
            }

            /// <summary>
            /// Costume back: a per-character gradient and the cropped portrait mirrored from the
            /// right edge.
            /// </summary>
            private void DrawCardBackAsCostume(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                InitializeCustomBgImage(bounds);

                Color color1 = Colors.VERY_DARK_GRAY;
                Color color2 = Colors.BLACK;
                switch (Character)
                {
                    case Constants.CHARACTER_TYPE.GAL:
                        {
                            color1 = Colors.Nes.YELLOW_LV3;
                            color2 = Colors.Nes.RED_LV1;
                        }
                        break;

                    case Constants.CHARACTER_TYPE.MASTER:
                        {
                            color1 = Colors.Nes.SKY_BLUE_LV1;
                            color2 = Colors.BLACK;
                        }
                        break;

                    case Constants.CHARACTER_TYPE.MINOTAUR:
                        {
                            color1 = Colors.Nes.GREEN_LV3;
                            color2 = Colors.Nes.CYAN_LV1;
                        }
                        break;
                }

                g.DrawGradient(bounds, true, color2, color1, focusValue, focusValue);
                g.DrawImage(mImgCustomBg, bounds.Right, bounds.Top, -1, 1, 0, Colors.WHITE, focusValue);

                // Passing an empty text still shows the back label, since DrawPriceOr swaps in
                // mTxtBack whenever the card is flipped and owned.
                DrawPriceOr(g, "", time, bounds, focusValue);
            }

            /// <summary>
            /// Item back: a black card with colour bands fading in from the top and bottom, wiring
            /// tiles scrolling vertically, the wrapped item description centred and the name at the
            /// top.
            /// </summary>
            private void DrawCardBackAsItem(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                float t = focusValue;

                Color color2 = Colors.Nes.SKY_BLUE_LV1;
                Color color3 = Colors.BLACK;

                // STORY_CPU_PARTNERS and STORY_SOLITAIRE_COOP are not listed and keep the sky-blue
                // default; DIFFICULTY_EASY's colour swings between pink and sky blue with time.
                switch (Item)
                {
                    case Constants.SHOP_ITEM.DIFFICULTY_EASY: color2 = Color.BlendTint(Colors.Nes.PINK_LV1, Colors.Nes.SKY_BLUE_LV1, 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 1f)) * 0.5f); break;

                    case Constants.SHOP_ITEM.DIFFICULTY_HARDEST: color2 = Color.BlendTint(Colors.Nes.SKY_BLUE_LV1, Colors.BLACK, 0.5f); break;

                    case Constants.SHOP_ITEM.DIFFICULTY_INSANE: color2 = Colors.Nes.RED_LV1; break;

                    case Constants.SHOP_ITEM.DIFFICULTY_UNFAIR: color2 = Color.BlendTint(Colors.Nes.RED_LV1, Colors.BLACK, 0.5f); break;

                    case Constants.SHOP_ITEM.EXTRA_SPEEDS: color2 = Colors.Nes.GREEN_LV1; break;

                    case Constants.SHOP_ITEM.SCORE_ATTACK: color2 = Colors.Nes.VIOLET_LV1; break;
                    
                    case Constants.SHOP_ITEM.TRAINING: color2 = Colors.Nes.ORANGE_LV1; break;
                }

                g.DrawRectangle(bounds, color3, focusValue);

                g.DrawGradient(new IxnoNix.Core.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 4),
                true,
                color2,
                color2,
                1f * t, 0);

                g.DrawGradient(new IxnoNix.Core.Rectangle(bounds.X, bounds.CenterY + (bounds.Height / 4), bounds.Width, bounds.Height / 4),
                true,
                color2,
                color2,
                0, 1f * t);

                g.AddBlendModeChange(BLEND_MODE.ADD);
                // The x offset is always 0 because time is multiplied by 0, so the tiles scroll
                // only vertically.
                g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("wiring_64x64"),
                    bounds,
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time * 0), MathBasics.Round(time * 15)),
                    Colors.WHITE,
                    t * 0.25f);
                g.AddBlendModeChange(BLEND_MODE.NORMAL);

                ImageFont fnt = Assets.FONT_SMALL_PLAIN;

                // The description is fetched from SHOP_ITEM_DESCRIPTION_ plus the item name and
                // wrapped at (width - 16) / font width characters on the first draw.
                if (mContentTxts == null)
                {
                    mContentTxts = Commands.PutWordWraps(Assets.TEXT_MANAGER.
                        GetText("SHOP_ITEM_DESCRIPTION_" + Item),
                        (bounds.Width - 16) / fnt.Width,
                        ' ').
                        Split(new char[] { '\n' });
                }

                int x = bounds.CenterX;
                int y = bounds.CenterY;

                y -= (mContentTxts.Length * fnt.Height) / 2;

                for (int i = 0; i < mContentTxts.Length; i++)
                {
                    Commands.DrawTextLine(g, mContentTxts[i], fnt, x, y, Colors.WHITE, focusValue, 0);
                    y += fnt.Height;
                }

                DrawPriceOr(g, mTxtBack, time, bounds, t);

                g.AddSmoothingChange(false);

                fnt = Assets.FNT_COMIC;

                Commands.DrawTextLine(g, mTxtName, fnt, x, bounds.Top + 8, Colors.WHITE, t, 0);

            }

            /// <summary>
            /// Tip back: mist and cloud tiles scrolling additively inside a 4-pixel inset, a
            /// darkening gradient over the top half and the wrapped tip content with a one-pixel
            /// shadow.
            /// </summary>
            private void DrawCardBackAsTip(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
                g.DrawRectangle(bounds, Colors.VERY_DARK_SKYBLUE, focusValue);
                g.AddBlendModeChange(BLEND_MODE.ADD);
                g.AddSmoothingChange(false);
                g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("mist_128x64"),
                    IxnoNix.Core.Rectangle.Constrain(bounds, 4),
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time * 15), MathBasics.Round(time * 30)),
                    Colors.Nes.CYAN_LV1,
                    focusValue * 0.25f);

                g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("clouds"),
                    IxnoNix.Core.Rectangle.Constrain(bounds, 4),
                    new IxnoNix.Core.Coord2D(MathBasics.Round(time * 60), MathBasics.Round(time * 60)),
                    Colors.Nes.AQUAMARINE_LV1,
                    focusValue * 0.25f);

                g.AddBlendModeChange(BLEND_MODE.NORMAL);
                g.AddSmoothingChange(true);

                g.DrawGradient(new IxnoNix.Core.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2),
                true,
                Colors.BLACK,
                Colors.BLACK,
                focusValue * 0.75f, 0);
                
                ImageFont fnt = Assets.FONT_SMALL_PLAIN;

                if (mContentTxts == null)
                {
                    mContentTxts = Commands.PutWordWraps(Assets.TEXT_MANAGER.
                        GetText("TIP_" + Tip + "_CONTENT"),
                        (bounds.Width - 16) / fnt.Width,
                        ' ').
                        Split(new char[] { '\n' });
                }

                int x = bounds.CenterX;
                int y = bounds.CenterY - 8;

                // The content block is centred 8 pixels above the card's middle.
                y -= (mContentTxts.Length * fnt.Height) / 2;

                for (int i = 0; i < mContentTxts.Length; i++)
                {
                    Commands.DrawTextLine(g, mContentTxts[i], fnt, x + 1, y + 1, Colors.BLACK, focusValue, 0);
                    Commands.DrawTextLine(g, mContentTxts[i], fnt, x, y, Colors.WHITE, focusValue, 0);
                    y += fnt.Height;
                }

                DrawPriceOr(g, mTxtBack, time, bounds, focusValue);
            }

            /// <summary>
            /// Shop cards draw nothing in the untransformed front layer.
            /// </summary>
            public void DrawContentFront(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue)
            {
            }

            //=============================================================== PROPERTIES
            
            public Func<bool> AvailabiltyFunction { get; set; }
            /// <summary>
            /// Cards without an availability delegate count as available.
            /// </summary>
            public bool IsAvailable
            {
                get
                {
                    return AvailabiltyFunction == null ?
                        true :
                        AvailabiltyFunction();
                }
            }

            private bool IsAvailableAsCharacter()
            {
                return SaveData.Inst.IsCharacterAvailable(Character);
            }
            private bool IsAvailableAsTip()
            {
                return SaveData.Inst.IsTipAvailable(Tip);
            }
            private bool IsAvailableAsItem()
            {
                // An item is available once SaveData reports its shop requirement as met.
                return SaveData.Inst.IsMeetsRequeriments(Constants.GetShopItemRequeriment(Item));
            }
            private bool IsAvailableAsCostume()
            {
                return SaveData.Inst.IsCostumeAvailable(Character, CustomIndex);
            }

            public Func<bool> CheckNewFunction { get; set; }
            /// <summary>
            /// Cards without a novelty delegate are never new, so they get no highlight or badge on
            /// the wheel.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return CheckNewFunction == null ?
                        false :
                        CheckNewFunction();
                }
            }
            
            private bool IsNewAsCharacter()
            {
                return SaveData.Inst.IsNewCharacter(Character);
            }
            private bool IsNewAsTip()
            {
                return SaveData.Inst.IsNewTip(Tip);
            }
            private bool IsNewAsItem()
            {
                return SaveData.Inst.IsNewItem(Item);
            }
            private bool IsNewAsCostume()
            {
                return SaveData.Inst.IsNewCostume(Character, CustomIndex);
            }

            public Func<bool> CheckOwnedFunction { get; set; }
            /// <summary>
            /// Cards without an ownership delegate count as owned; Initialize and Update test the
            /// delegate directly so this default never triggers the purchase speech.
            /// </summary>
            public bool IsOwned
            {
                get
                {
                    return CheckOwnedFunction == null ?
                        true :
                        CheckOwnedFunction();
                }
            }

            private bool IsOwnedAsCharacter()
            {
                return SaveData.Inst.IsSoldCharacter(Character);
            }
            private bool IsOwnedAsTip()
            {
                return SaveData.Inst.IsTipSold(Tip);
            }
            private bool IsOwnedAsItem()
            {
                return SaveData.Inst.IsSold(Item);
            }
            private bool IsOwnedAsCostume()
            {
                return SaveData.Inst.IsCostumeOwned(Character, CustomIndex);
            }

            public string TipDescription { get; set; }
            
            /// <summary>
            /// Factories assign a centred copy of a library image; the wheel draws it.
            /// </summary>
            public IxnoNix.Framework.Image Icon { get; set; }
        }

        //##################################################################################
        //================================================================= ITEM INTERFACE
        //##################################################################################
        public interface IItem
        {
            /// <summary>
            /// Called by ReplaceList for every item each time its list is pushed.
            /// </summary>
            void Initialize();
            void Dispose();
            /// <summary>
            /// Called every frame for every item in the current list, with a flag for the selected
            /// one.
            /// </summary>
            void Update(float aDelta, bool aSelected);

            /// <summary>
            /// Receives -1 or +1 from up and down, only on the selected item.
            /// </summary>
            void OnMoveVertical(int aAmount);

            /// <summary>
            /// Called when an item becomes selected by moving or when its list is swapped in.
            /// </summary>
            void OnSelect();
            /// <summary>
            /// Called on the old item before each horizontal move, even if the selection ends up
            /// unchanged.
            /// </summary>
            void OnLeave();

            /// <summary>
            /// The selector passes itself so the item can open or leave nested lists.
            /// </summary>
            void OnAccept(RouletteSelector aParent);
            
            /// <summary>
            /// RouletteSelector itself never calls this layer.
            /// </summary>
            void DrawBackground(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue);
            /// <summary>
            /// Called in a space scaled around the card centre, with bounds centred on the origin.
            /// </summary>
            void DrawContentMid(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue);
            /// <summary>
            /// Called untransformed, with bounds at the component's screen position.
            /// </summary>
            void DrawContentFront(Painter g, float time, IxnoNix.Core.Rectangle bounds, float focusValue);
            
            /// <summary>
            /// Unavailable icons are drawn very dark under the replace shader.
            /// </summary>
            bool IsAvailable { get; }
            /// <summary>
            /// New items get a pulsing highlight on the wheel and, when selected, the New badge.
            /// </summary>
            bool IsNew { get; }
            /// <summary>
            /// Available but unowned icons are drawn gray under the grayscale shader.
            /// </summary>
            bool IsOwned { get; }

            String TipDescription { get; }

            /// <summary>
            /// Drawn on the wheel for every visible slot.
            /// </summary>
            IxnoNix.Framework.Image Icon { get; }
        }
    }
}
