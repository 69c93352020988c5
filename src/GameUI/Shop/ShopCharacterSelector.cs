/*
 * Shows a shop widget where the player scrolls left and right through the buyable characters and
 * buys or inspects the selected one. The constructor builds index-aligned lists of characters,
 * image libraries, face images and stand animations. Process moves the selection, plays the
 * selected character's animation and starts a tween toward the new index. Update advances the
 * animator and tween each frame. Draw paints a preview panel and then a wheel of faces whose
 * positions follow the tweened value rather than the raw index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRia;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using BeatEmUpGame.Scripts;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Animation;
using ValueAlignment = BeatEmUpGame.Alignment;

namespace BeatEmUpGame.GameUI.Shop
{
	class ShopCharacterSelector : BeatEmUpGame.UI.UIComponent
	{
		/// <summary>
		/// Index into mCharacterList and every parallel list below; Process keeps it within
		/// 0..Count-1 by wrapping.
		/// </summary>
		private int mSelectedIndex;

		/// <summary>
		/// Entry i of mImgLibraries, mFaces and mAnimations belongs to entry i of this list,
		/// because the constructor adds to all four in the same loop pass.
		/// </summary>
		private List<Constants.CHARACTER_TYPE> mCharacterList;
		private List<ImageLibrary> mImgLibraries;
		private List<Image> mFaces;
		private List<CharAnimation> mAnimations;
		private CharAnimator mAnimator;

		/// <summary>
		/// mTxtDefeated is a format string whose {0} receives a "count/requirement" pair in
		/// DrawCharacterPanel.
		/// </summary>
		private string mTxtDefeated, mTxtNotAvailable, mTxtShowInfo;

		/// <summary>
		/// Fractional wheel position that eases toward mSelectedIndex; DrawWheel lays faces out
		/// around this value, so the wheel slides instead of jumping.
		/// </summary>
		private Tweener<float> mTweener;

		public ShopCharacterSelector() : base()
		{
			mTxtDefeated = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_DEFEAT_COUNT{0}");
			mTxtNotAvailable = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_NOT_AVAILABLE");
			mTxtShowInfo = Assets.TEXT_MANAGER.GetText("SHOP_CHARACTER_SHOW_INFO");

			{
				Width = 177;
				Height = 24;
				Skin = BeatEmUpGame.UI.UISkin.Default;
				IsSelectable = true;
			}

			mTweener = new Tweener<float>(0, TweenerInterpolation);

			mCharacterList = new List<Constants.CHARACTER_TYPE>();
			mFaces = new List<Image>();
			mAnimations = new List<CharAnimation>();
			mImgLibraries = new List<ImageLibrary>();

			// Only characters outside MAIN_CHARACTERS are offered. RefreshSelected at the end
			// indexes entry 0, so at least one must pass this filter.
			foreach (var character in Constants.SELECTABLE_CHARACTERS)
				if (!Constants.MAIN_CHARACTERS.Contains(character))
				{
					mCharacterList.Add(character);

					string name = character.ToString().ToLowerInvariant();

					DorteRia.GameCharacter.Descriptor charDesc = CharacterDescriptors.Inst.GetDesc(name);

					string costumeKey = Constants.GetCostumeKey(character, 0);
					// Falls back to the lowercase enum name when no costume key exists for costume
					// 0.
					if (costumeKey == null)
						costumeKey = name;

					ImageLibrary imgLibrary = ImageLibraryCollections.Inst.Get(costumeKey);
					mImgLibraries.Add(imgLibrary);
					mFaces.Add(imgLibrary.GetImage("life_image"));
					mAnimations.Add(AnimLibraryCollections.Inst.Get(charDesc.AnimLibraryKey).GetAnim("stand"));
				}

			mAnimator = new CharAnimator();
			RefreshSelected();
		}

		private float TweenerInterpolation(float aFrom, float aTo, float aValue)
		{
			// Blends from aFrom to aTo using an accelerate-then-brake easing of aValue instead of
			// linear progress.
			return MathBasics.Median(aFrom, aTo, Commands.InterpolationAccelBrakeEx2(aValue));
		}

		private void RefreshSelected()
		{
			mAnimator.SetAnimAndPlay(mAnimations[mSelectedIndex]);
			// Starts a 0.35-second tween from the wheel's current position to the new index.
			mTweener.DisplaceTo(mSelectedIndex, 0.35f);
		}

		public override void Update(float delta)
		{
			base.Update(delta);

			mAnimator.Update(delta);
			mTweener.Update(delta);
		}

		public override void Process(InputProvider input, float delta)
		{
			base.Process(input, delta);

			int button = 0;

			// LEFT wins if both directions are pressed in the same frame, because RIGHT is only
			// tested when LEFT was not consumed.
			if (input.TryConsume(InputProvider.BTN.LEFT))
				button = -1;
			else if (input.TryConsume(InputProvider.BTN.RIGHT))
				button = 1;

			int count = mCharacterList.Count;
			int oldIndex = mSelectedIndex;

			if (button != 0)
			{
				mSelectedIndex += button;
				// On wrap-around, the tweened value is shifted by count before RefreshSelected
				// tweens to the new index. With count 5, moving right from 4 to 0 moves the value
				// from 4 to -1, so the tween runs -1→0 and covers one slot instead of sweeping
				// back through four.
				if (mSelectedIndex < 0)
				{
					mSelectedIndex = count - 1;
					mTweener.DisplaceTo(mTweener.CurrentValue + count);
				}
				else if (mSelectedIndex >= count)
				{
					mSelectedIndex = 0;
					mTweener.DisplaceTo(mTweener.CurrentValue - count);
				}

				// Unchanged only when count is 1, because stepping then wraps back to index 0,
				// which plays the cancel sound.
				if (oldIndex != mSelectedIndex)
				{
					RefreshSelected();
					UICommands.PlaySound(Skin.SoundMove);
				}
				else
					UICommands.PlaySound(Skin.SoundCancel);
			}

			Constants.CHARACTER_TYPE character = mCharacterList[mSelectedIndex];
			if (input.TryConsume(InputProvider.BTN.ACCEPT))
			{
				// Called on every accept, before the sold or available checks choose a branch.
				SaveData.Inst.ViewCharacter(character);
				// Owned characters open an info box. Available ones go to TryBuyCharacter. Others
				// open a box built from the number of defeats returned by
				// GetCharacterDefeatNeeded.
				if (SaveData.Inst.IsSoldCharacter(character))
				{
					Commands.PlaySound(UISkin.Default.SoundSelect);
					Container.Push(new MessageBox("SHOP_TITLE_CHARACTER_INFO", "SHOP_MSG_CHARACTER_INFO_" + character.ToString(), "OK", Commands.GetCharacterName(character)));
				}
				else
				{
					if (SaveData.Inst.IsCharacterAvailable(character))
					{
						SaveData.TryBuyCharacter(character, Container, null, null);
					}
					else
					{
						Commands.PlaySound(UISkin.Default.SoundCancel);
						Container.Push(new MessageBox("SHOP_TITLE_CHARACTER_NOT_AVAILABLE", "SHOP_MSG_CHARACTER_AVAILABLE_COUNT_{0}", "GOT_IT", SaveData.Inst.GetCharacterDefeatNeeded(character).ToString()));
					}
				}
			}
		}

		public override void Draw(Painter g, float time, int offsetX, int offsetY, float focusValue)
		{
			// The panel is drawn first so the face wheel and selection frame lie on top of it.
			DrawCharacterPanel(g, time, offsetX, offsetY, focusValue);
			DrawWheel(g, time, offsetX, offsetY, focusValue);
		}

		void DrawWheel(Painter g, float time, int offsetX, int offsetY, float focusValue)
		{
			Rectangle rect = new Rectangle(this.X + offsetX, this.Y + offsetY, this.Width, this.Height);

			// Oscillates between 0 and 1; it pulses the additive highlight on faces of new
			// characters.
			float newValue = 0.5f + MathBasics.Sin(Commands.GetLoopRad(time, 8)) * 0.5f;

			float faceSize = 1;

			int faceX = rect.Left, faceY = rect.Top + 2;

			Color color = Palette.WHITE;

			Color imgColor = Palette.WHITE;
			float alpha = focusValue;

			float scaleX = 1;
			float scaleY = 1;

			int radius = 7;

			int count = mFaces.Count;
			g.AddSmoothingChange(true);
				int face, index;
				Image faceData;
				Constants.CHARACTER_TYPE character;
				bool available, isNew, isSold;
				// Walks face slots from high to low, starting radius slots past the selection plus
				// one full lap. Each slot maps back to a list index, so several slots can show the
				// same character.
				for (face = count - 1 + mSelectedIndex + radius; face >= -8; face--)
				{
					index = face;
					if (index < 0)
						index += count;
					index %= count;
					faceData = mFaces[index];

					// Places the slot inside the window CurrentValue±radius. Only slots strictly
					// inside that window are drawn, and faceX spreads them from rect.Left to
					// rect.Right - 16.
					faceSize = MathBasics.GetValuePortion(face, mTweener.CurrentValue - radius, mTweener.CurrentValue + radius);
					faceX = Commands.GetInterpolatedValue(faceSize, 0, 1, Interpolation.EaseInOutQuad, rect.Left, rect.Right - 16);
					alpha = Interpolation.Jump(faceSize);

					if (faceSize > 0 && faceSize < 1)
					{
						character = mCharacterList[index];
						available = SaveData.Inst.IsCharacterAvailable(character);
						isNew = SaveData.Inst.IsNewCharacter(character);
						isSold = SaveData.Inst.IsSoldCharacter(character);

						// Maps the jump curve's value from 0..1 onto scaleX 0.1..1, scaleY 0.5..1
						// and alpha 0.25..1. At the window edges a face is a thin, faint sliver.
						scaleX = 0.1f + alpha * (1 - 0.1f);
						scaleY = 0.5f + alpha * (1 - 0.5f);
						alpha = 0.25f + alpha * (1 - 0.25f);

						// White for owned characters, dark gray for ones that are available but
						// unsold, black for unavailable ones.
						color = available ? isSold ? Palette.WHITE : Palette.DARK_GRAY : Palette.BLACK;
						// The (1 - scaleX) * 8 shift keeps a narrowed face centred in its 16-pixel
						// slot.
						g.DrawImage(faceData, faceX + (1 - scaleX) * 8, faceY, scaleX, scaleY, 0, color, alpha);
						if (isNew)
						{
							color = IxnoNix.Core.Palette.WHITE;
							g.AddBlendModeChange(BLEND_MODE.ADD);
							// A second draw with the ADD blend mode brightens a new character's
							// face by the pulsing newValue. The blend mode is then reset so later
							// draws are unaffected.
							g.DrawImage(faceData, faceX + (1 - scaleX) * 8, faceY, scaleX, scaleY, 0, color, alpha * newValue);
							g.AddBlendModeChange(BLEND_MODE.NORMAL);
						}

					}
				}
			g.AddSmoothingChange(false);

			// FINAL SELECTED

			color = IxnoNix.Core.Palette.WHITE;

			// Fixed 20x20 frame at the wheel's centre; it marks the selection whatever the tween
			// is doing.
			rect = new Rectangle(rect.CenterX - 10, faceY - 2, 20, 20);

			if (Focused)
			{
				// Turns a 4-period sine into a rounded amount between 1 and -2, which Constrain
				// applies to the frame to make it pulse while focused.
				int div = MathBasics.Round(MathBasics.Median(1, -2, MathBasics.GetProportionAt(MathBasics.Sin(Commands.GetLoopRad(time, 4)), -1, 1)));
				rect = Rectangle.Constrain(rect, div);
			}

			alpha = focusValue;
			color = IxnoNix.Core.Palette.WHITE;
			imgColor = color;
			int pivotLargeSize = 4, pivotThinSize = 2, pivotHeight = -4;
			int shadow = 1;
			Color columnColor = IxnoNix.Core.Palette.BLUE;
			if (Focused)
			{
				imgColor = columnColor;
				// Each side arrow is drawn twice: first in blue offset by the shadow pixel, then
				// in white on top.
				g.DrawVertexQuad(rect.Left - pivotThinSize - pivotLargeSize + shadow, rect.CenterY + shadow, rect.Left - pivotThinSize + shadow, rect.CenterY - pivotHeight + shadow, rect.Left - pivotThinSize + shadow, rect.CenterY + shadow, rect.Left - pivotThinSize + shadow, rect.CenterY + pivotHeight + shadow, imgColor, imgColor, imgColor, imgColor, alpha);
				imgColor = color;
				g.DrawVertexQuad(rect.Left - pivotThinSize - pivotLargeSize, rect.CenterY, rect.Left - pivotThinSize, rect.CenterY - pivotHeight, rect.Left - pivotThinSize, rect.CenterY, rect.Left - pivotThinSize, rect.CenterY + pivotHeight, imgColor, imgColor, imgColor, imgColor, alpha);

				imgColor = columnColor;
				g.DrawVertexQuad(rect.Right + pivotThinSize + pivotLargeSize + shadow, rect.CenterY + shadow, rect.Right + pivotThinSize + shadow, rect.CenterY - pivotHeight + shadow, rect.Right + pivotThinSize + shadow, rect.CenterY + shadow, rect.Right + pivotThinSize + shadow, rect.CenterY + pivotHeight + shadow, imgColor, imgColor, imgColor, imgColor, alpha);
				imgColor = color;
				g.DrawVertexQuad(rect.Right + pivotThinSize + pivotLargeSize, rect.CenterY, rect.Right + pivotThinSize, rect.CenterY - pivotHeight, rect.Right + pivotThinSize, rect.CenterY, rect.Right + pivotThinSize, rect.CenterY + pivotHeight, imgColor, imgColor, imgColor, imgColor, alpha);
			}
			// Without focus there are no arrows and the frame outline is dark gray.
			if (!Focused)
				color = IxnoNix.Core.Palette.DARK_GRAY;
			g.DrawRectangleOutlinePointless(rect, color, alpha);

			// Show text new
			if (SaveData.Inst.IsNewCharacter(mCharacterList[mSelectedIndex]))
			{
				Commands.DrawNew(g, time, rect.CenterX, rect.Top - 8, alpha, 0);
			}
		}

		void DrawCharacterPanel(Painter g, float time, int offsetX, int offsetY, float focusValue)
		{
			int rectY = offsetY + 16;

			// Bottom edge of the panel; characterY and the price or info text are placed relative
			// to it.
			int height = rectY + this.Y - 16 - 2 - 4;

			int rectLeft = this.X + offsetX, rectRight = rectLeft + this.Width;

			Rectangle panelRect = Rectangle.CreateFromLRTB(rectLeft, rectRight, rectY, height);

			float alpha = focusValue;

			bool available = SaveData.Inst.IsCharacterAvailable(mCharacterList[mSelectedIndex]);
			bool isSold = SaveData.Inst.IsSoldCharacter(mCharacterList[mSelectedIndex]);

			// The background gradient is added at 35% of focusValue. Its colours show whether the
			// character is owned, available or locked.
			alpha = 0.35f * focusValue;
			g.AddBlendModeChange(BLEND_MODE.ADD);
			if (available)
			{
				if (isSold)
					g.DrawGradient(panelRect, true, Palette.DARK_VIOLET, Palette.CORNFLOWER_BLUE, alpha, alpha);
				else
					g.DrawGradient(panelRect, true, Palette.DARK_BLUE, Palette.DARK_GRAY, alpha, alpha);
			}
			else
				g.DrawGradient(panelRect, true, Palette.BLACK, Palette.GRAY, alpha, alpha);
			g.AddBlendModeChange(BLEND_MODE.NORMAL);

			alpha = focusValue;

			int characterX = rectLeft + Width / 4;

			int characterY = height - 9;

			Color newColor = available ? (isSold ? Palette.WHITE : Palette.DARK_GRAY) : Palette.VERY_DARK_GRAY;

			// Drop shadow: the current animation frame drawn in black at half alpha, offset 4
			// pixels right and down.
			mAnimator.CurrentFrame.DrawSingle(g, characterX + 4, characterY + 4, 1, 1, IxnoNix.Core.Palette.BLACK, alpha * 0.5f, "Character", mImgLibraries[mSelectedIndex]);

			int ovalRadius = 25, ovalThickness = 4;

			characterX += 2;
			characterY += 3;

			// Trapezoid pedestal under the character. This first black copy is shifted (+2, +3) as
			// a shadow, then the radius shrinks by 2 and the position returns for the visible,
			// shaded copy.
			g.DrawVertexQuad(characterX - ovalRadius, characterY - ovalThickness,
				   characterX + ovalRadius, characterY - ovalThickness,
				   characterX + ovalRadius + ovalThickness * 2, characterY + ovalThickness,
				   characterX - ovalRadius - ovalThickness * 2, characterY + ovalThickness, Palette.BLACK, Palette.BLACK, Palette.BLACK, Palette.BLACK, alpha * 0.75f);

			ovalRadius -= 2;

			characterX -= 2;
			characterY -= 3;

			g.DrawVertexQuad(characterX - ovalRadius, characterY - ovalThickness,
				characterX + ovalRadius, characterY - ovalThickness,
				characterX + ovalRadius + ovalThickness * 2, characterY + ovalThickness,
				characterX - ovalRadius - ovalThickness * 2, characterY + ovalThickness,
				isSold ? Palette.VERY_DARK_GRAY : Palette.BLACK,
				isSold ? Palette.VERY_DARK_GRAY : Palette.BLACK,
				isSold ? Palette.DARK_GRAY : Palette.VERY_DARK_GRAY,
				isSold ? Palette.GRAY : IxnoNix.Core.Palette.DARK_GRAY,
				alpha);

			g.AddBlendModeChange(BLEND_MODE.ADD);
			// Additive flash on the front edge of the pedestal.
			Commands.DrawFlashLight(g, characterX - ovalRadius / 2, characterY + ovalThickness, 34, 3, IxnoNix.Core.Palette.WHITE, alpha, true, true);
			g.AddBlendModeChange(BLEND_MODE.NORMAL);

			ImageFont fnt = Assets.FNT_CLEARLY;

			// Locked characters keep their name hidden.
			string msg = available ? Commands.GetCharacterName(mCharacterList[mSelectedIndex]) : "? ? ?";

			int w = fnt.MeasureStringWidth(msg) + 16;

			// Name tag: a slanted half-alpha black shadow shifted 2 pixels down and right, then
			// the coloured tag, with the width taken from the measured text plus 16.
			g.DrawVertexQuad(rectRight - w + 2, rectY + 9, rectRight, rectY + 9, rectRight, rectY + 9 + fnt.Height + 1, rectRight - w - fnt.Height + 2, rectY + 9 + fnt.Height + 1, 
				Palette.BLACK, Palette.BLACK, Palette.BLACK, Palette.BLACK, alpha * 0.5f);

			g.DrawVertexQuad(rectRight - w, rectY + 7, rectRight, rectY + 7, rectRight, rectY + 7 + fnt.Height + 1,
				rectRight - w - fnt.Height, rectY + 7 + fnt.Height + 1, 
				Palette.Nes.CYAN_LV1,
				Palette.BLACK, Palette.BLACK, available ? Palette.WHITE : Palette.GRAY, alpha);

			// A locked character's figure is drawn through the replace shader, which is cleared
			// straight afterwards.
			if (!available)
				g.AddShaderModeChange(Assets.SHADER_REPLACE);
			mAnimator.CurrentFrame.DrawSingle(g, characterX, characterY, 1, 1, newColor, alpha, "Character", mImgLibraries[mSelectedIndex]);
			if (!available)
				g.AddShaderModeChange(null);

			// Unsold characters get a faint noise overlay whose tile offset changes with time.
			if (!isSold)
				g.DrawImageTiles(Assets.IMGLIB_BG_PROPS.GetImage("noise_64x64"), panelRect, 
					new Coord2D(MathBasics.Round(time % 1 * 6000), MathBasics.Round(time % 1 * 6000)),
					Palette.WHITE, alpha * 0.1f);

			newColor = available ? (isSold ? Palette.WHITE : Palette.LIGHT_GRAY) : Palette.GRAY;

			Commands.DrawTextLine(g, msg, fnt, rectRight - 8, rectY + 8, newColor, alpha, ValueAlignment.RIGHT);

			characterX = rectRight - 8;
			characterY = height - 16;

			// The bottom-right text shows "show info" for owned characters and the price for
			// available ones. Locked ones get the not-available text plus a defeat counter in the
			// panel's top-left corner.
			if (isSold)
			{
				msg = mTxtShowInfo;
				Commands.DrawTextLineHighLighted(g, time, msg, fnt, characterX, characterY, IxnoNix.Core.Palette.GREEN, alpha, ValueAlignment.RIGHT, Focused);
			}
			else
			{
				if (available)
				{
					msg = "$ " + Constants.GetCharacterPrice(mCharacterList[mSelectedIndex]);
					Commands.DrawTextLineHighLighted(g, time, msg, fnt, characterX, characterY, IxnoNix.Core.Palette.YELLOW, alpha, ValueAlignment.RIGHT, Focused);
				}
				else
				{
					msg = mTxtNotAvailable;
					Commands.DrawTextLine(g, msg, fnt, characterX, characterY, IxnoNix.Core.Palette.ORANGE, alpha, ValueAlignment.RIGHT);
					// For example, 3 defeats against a requirement of 10 fills the format with
					// "3/10".
					msg = string.Format(mTxtDefeated, SaveData.Inst.GetCharacterDefeatCount(mCharacterList[mSelectedIndex]).ToString() 
						+ "/" + Constants.GetCharacterDefeatRequeriment(mCharacterList[mSelectedIndex]));
					fnt = Assets.FNT_SCORE;
					characterX = panelRect.Left + 1;
					characterY = panelRect.Top + 1;
					Commands.DrawTextOnPanel(g, msg, fnt, characterX, characterY, Palette.BLACK, Palette.DARK_GRAY, Palette.WHITE, 0.8f, 1, -1, null);
				}
			}
		}
	}
}
