/*
 * Runs the shop screen. OnStart loads the background, sets the transitions and builds a skinned
 * component container and a shop main window. The window gets three callbacks: one sets the girl's
 * speech, one sets the scrolling banner, and one triggers the exit blink. Update advances the
 * timers, fires the shop audio event and a welcome line once, and routes input first to the
 * container and then to the main window. Paint composes the background through a second painter
 * and an overlay shader, then draws the animated shopkeeper, sparkles, speech balloon, banner,
 * coins, help panel and a start-up fade.
 */
using System;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.UI;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameStates
{
	class ShopState : GameStateWithPainter
	{	

		protected override void OnStart()	
		{
			// Counts shop entries in the save data; Update compares it with 1 to pick the
			// first-visit welcome line.
			SaveData.Inst.TotalGalleryTime++;
			mBackground = Commands.CreateEmptyBackground();
			mBackground.ApplyXML(PathIndexer.GetXml(Commands.GetAutoFileName("bg", "shop_bg")));
		
			TransitionStart = new Commands.TransitionMethod(Commands.TransitionScreenCard);
			TransitionEnd = new Commands.TransitionMethod(Commands.TransitionSliceQuads);	

			mTxtNavigate = Assets.TEXT_MANAGER.GetText("PAD_HELP_NAVIGATE_OVER_OPTIONS");

			mInputProvider = new InputProvider();
			// The skin's back-cover settings are changed on the object returned by GetCopy, not on
			// UISkin.Default itself.
			var lSkin = UISkin.GetCopy(UISkin.Default);		
			lSkin.BackCoverAlpha = 1;
			lSkin.ColorBackCover1 = Palette.VERY_DARK_VIOLET;
			lSkin.ColorBackCover2 = Palette.Nes.CYAN_LV1;
			mContainer = new ComponentLayerGroup(lSkin, 0, 0, 354, 200);	
			// The three callbacks are the shop window's only route back into this state's speech,
			// banner and exit-blink state.
			mMainMenu = new GameUI.Shop.ShopMainWindow(mContainer, SetGirlText, SetBannerText, MakeExitBlink);
			mMainMenu.OnAddedAsComponent(null);
		}

		void MakeBlink()
		{
			mGirlBlink = true;
		}

		/// <summary>
		/// Besides freezing the eyes, setting mExit stops the welcome event if it has not fired
		/// yet, and in that case input is never polled.
		/// </summary>
		void MakeExitBlink()
		{
			MakeBlink();
			mExit = true;
		}
		 
		public override void Update(float aDelta)	
		{		
			base.Update(aDelta);
			mBackground.Update(aDelta);
			mBannerTime += aDelta;

			// Fires once, 0.5 s after the state starts, unless exit was already requested.
			if (!mExit && !mMusicalEvent && StateTime > 0.5f)
			{
				mMusicalEvent = true;
				AudioLoader.Inst.PerformAction("misc_ev_shop");

				// After the OnStart increment, a count of 1 or less gives the plain first-visit
				// greeting.
				if (SaveData.Inst.TotalGalleryTime <= 1)
				{
					SetGirlText(Assets.TEXT_MANAGER.GetText("SHOP_WELCOME"));
				}
				else
				{
					// mEnterCount is static, so the rotation carries over between visits: 2 gives
					// "SHOP_WELCOME_2", and so on up to 6; 7 wraps to 1, which gives the plain
					// "SHOP_WELCOME" key.
					mEnterCount++;
					if (mEnterCount > 6)
					{
						mEnterCount = 1;
					}
					SetGirlText(Assets.TEXT_MANAGER.GetText("SHOP_WELCOME" + (mEnterCount == 1 ? "": "_"+ mEnterCount)));
				}
			}

			
			// Speech time advances only once a line exists, because Paint uses it for the balloon
			// fade.
			if (mGirlTextLines != null)
			{
				mGirlTextTime += aDelta;
			}

			Commands.UpdateCoinAnimation(aDelta);

			// No input reaches any UI until the welcome event has fired.
			if (mMusicalEvent)
			{
				mInputProvider.ProcessInput(aDelta);
			}
			mMainMenu.Update(aDelta);
			mContainer.Update(aDelta);

			// With a component on top of the container, that component consumes the input and the
			// buttons are cleared, so the main window is still processed but sees no presses.
			if (mContainer.TopComponent != null)
			{
				mContainer.Process(mInputProvider, aDelta);
				mInputProvider.ClearAllButtons();

				mMainMenu.Process(mInputProvider, aDelta);
				
			}
			else
			{
				mMainMenu.Process(mInputProvider, aDelta);
			}
		}

		protected override void OnEnd()
		{
		}
		
		protected override void Paint(Painter g)
		{
			var lFont = Assets.FNT_COMIC;
			var lTextRect = new Rectangle();
			var lImage = (Image)null;
			var lTextOpacity = 1f;



			// A single extra painter is created on first paint and reused on later frames.
			var lInBgPainter = mAltPainter;
			if (lInBgPainter == null)
			{
				lInBgPainter = mAltPainter = new Painter();
			}
			var lInBgSurface = Assets.SURFACE_INGAME_BG;
			var lInImgGrayscale = Assets.SURFACE_INGAME_ALT_2;

			var lLayerIt = 0;
			// Every layer but the last is rendered into the in-game background surface, which
			// becomes the overlay shader's mask.
			while (lLayerIt < mBackground.LayerCount - 1)
			{				
				mBackground.GetLayer(lLayerIt).Draw(lInBgPainter, Coord2D.Zero, 1, StateTime);				   
				++lLayerIt;
			}

			lInBgPainter.Draw(lInBgSurface, 0);

			
			// The last layer is drawn over a gray-cleared surface; that surface is then drawn full
			// screen through the overlay shader, and the shader is reset afterwards.
			lInImgGrayscale.Clear(Palette.GRAY);
			mBackground.GetLayer(mBackground.LayerCount - 1).Draw(lInBgPainter, Coord2D.Zero, 1, StateTime);
			lInBgPainter.Draw(lInImgGrayscale, 0);

			Assets.SHADER_OVERLAY.SetTexture("mask", lInBgSurface.GetBitmap());
			g.AddShaderModeChange(Assets.SHADER_OVERLAY);

			g.DrawBitmap(lInImgGrayscale.GetBitmap(), 0, 0, 1, 1, Palette.WHITE, 1);
			g.AddShaderModeChange(null);


			var lPosX = MathBasics.Round(MathBasics.Median(0, 354, 0.75f));
		    var lPosY = 212;
			var lAnimIndex = 0;
			// The first 0.4 s of each 3.5 s cycle is scaled to six steps, and %3 folds them into
			// frames 0–2, so the tail runs its three frames twice and then rests on frame 0.
			var lTailAnim = (int)(MathBasics.GetValuePortion(StateTime % 3.5f, 0, 0.40000004f) * 6f);

			lTailAnim %= 3;
			if (lTailAnim > 2)
			{
				lTailAnim = 0;
			}

			lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_tails_" + lTailAnim);
			g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);

			lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_body_base");
			g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);

			//eyes
			if (!mGirlBlink)
			{
				// Of each 10.5 s cycle, the eyes are animated for 8.5 s and held on frame 2 for
				// the last 2 s.
				if (StateTime % 10.5f < 8.5f)
				{
					// If the 3.7 s sample gives frame 0 or 2, a second sample offset by 0.2 s on a
					// 7.2 s cycle can add an extra blink.
					lAnimIndex = GetEyeFrame(StateTime % 3.7f);
					if (lAnimIndex == 0 || lAnimIndex == 2)
					{
						lAnimIndex = GetEyeFrame((StateTime + 0.2f) % 7.2f);
					}
				}
				else
				{
					lAnimIndex = 2;
				}

				lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_eye_r_" + lAnimIndex);
				g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);
				lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_eye_l_" + lAnimIndex);
				g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);
			}
			else
			{
				// While blinking is forced, the eyes show mismatched frames, right 1 and left 0.
				lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_eye_r_1");
				g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);
				lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_eye_l_0");
				g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);
			}

			//hair
			lAnimIndex = (int)(MathBasics.GetValuePortion(StateTime % 0.20000002f, 0, 0.20000002f) * 3f);
			if (lAnimIndex > 2)
			{
				lAnimIndex = 2;
			}
			// The hair cycles through frames 0–2 every 0.2 s; the clamp keeps index 3 from being
			// requested at the end of the window.
			lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_hair_" + lAnimIndex);
			g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);

			//ears
			var lMoving = StateTime % 2.25f < 0.1f || (StateTime + 0.15f) % 4.5f < 0.05f;
			// The ears twitch for 0.1 s every 2.25 s, and again in a 0.05 s window of a 4.5 s
			// cycle offset by 0.15 s.
			lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_ears_" + (lMoving ? "1" : "0"));
			g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);

			//hand
			lMoving = StateTime % 4.2f < 0.2f || (StateTime + 0.4f) % 8.4f < 0.2f;
			// The hand moves for 0.2 s of every 4.2 s and in a second 0.2 s window of an 8.4 s
			// cycle offset by 0.4 s.
			lImage = Assets.IMGLIB_HUD_PROPS.GetImage("shop_girl_hand_" + (lMoving ? "1" : "0"));
			g.DrawImage(lImage, lPosX, lPosY, 1, 1, 0, Palette.WHITE, lTextOpacity);
		
			var lBlinkAngle = 0f;
			var lBlinkScale = 1f;
			var lBlinkX = 0;
			var lBlinkY = 0;
			//blink
			lImage = Assets.IMGLIB_BG_PROPS.GetImage("blink_128x128");
			// The sparkles are drawn additively, and NORMAL is restored after the last one.
			g.AddBlendModeChange(BLEND_MODE.ADD);

			//explosion - center
			var lBlinkRepeat = 8.75f;

			// Each sparkle shifts time by a fraction of the 8.75 s period and shows only while its
			// progress lies in (0, 1]. For example, an offset of 0.5 × 8.75 = 4.375 shows it for
			// StateTime in (4.375, 5.375].
			var lBlinkProgress = (StateTime + (0 * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 2;
				lBlinkY = lPosY - 53;
				// Opacity, scale and rotation all come from the same progress; the rotation eases
				// through half a turn.
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.5f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}			

			lBlinkProgress = (StateTime + (0.5f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 4;
				lBlinkY = lPosY - 83;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.5f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}		

			lBlinkProgress = (StateTime + (0.25f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 20;
				lBlinkY = lPosY - 92;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.75f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}	

			lBlinkProgress = (StateTime + (0.35f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 8;
				lBlinkY = lPosY - 65;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 1;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}		

			lBlinkProgress = (StateTime + (0.55f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 1;
				lBlinkY = lPosY - 43;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.5f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}

			//explosion - edges
			lBlinkProgress = (StateTime + (0.5f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 6;
				lBlinkY = lPosY - 39;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.75f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}	

			lBlinkProgress = (StateTime + (0.45f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX - 9;
				lBlinkY = lPosY - 35;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.50f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}	

			lBlinkProgress = (StateTime + (0.45f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX + 8;
				lBlinkY = lPosY - 61;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.25f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}				

			lBlinkProgress = (StateTime + (0.475f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX + 2;
				lBlinkY = lPosY - 61;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 0.25f;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}	

			lBlinkProgress = (StateTime + (0.75f * lBlinkRepeat)) % lBlinkRepeat;

			if (lBlinkProgress > 0 && lBlinkProgress <= 1)
			{
				lBlinkX = lPosX + 1;
				lBlinkY = lPosY - 112;
				lTextOpacity = MathBasics.GetValuePortion(Interpolation.Jump(lBlinkProgress), 0, 0.5f);
				lBlinkAngle = Interpolation.EaseInOutQuad(lBlinkProgress) * (float)Math.PI;
				lBlinkScale = Interpolation.Jump(lBlinkProgress) * 1;

				g.DrawImage(lImage, lBlinkX, lBlinkY, lBlinkScale, lBlinkScale, lBlinkAngle, Palette.WHITE, lTextOpacity);
			}	
			g.AddBlendModeChange(BLEND_MODE.NORMAL);
		


			// Resets the opacity that the sparkles reused, before the UI and the balloon are
			// drawn.
			lTextOpacity = 1f;



			// The main window is drawn over the girl and under the speech balloon.
			mMainMenu.Draw(g, StateTime);

			lTextRect.X = 189;
			lTextRect.Y = 16;
			lTextRect.Width = 150;
			lTextRect.Height = 31;


			if (mGirlTextLines != null)
			{
				// A rise over the first 0.2 s is multiplied by a factor whose range runs from 3.5
				// down to 3, so the balloon fades out about 3–3.5 s after SetGirlText resets the
				// timer.
				lTextOpacity = MathBasics.GetValuePortion(mGirlTextTime, 0, 0.2f) * MathBasics.GetValuePortion(mGirlTextTime, 3.5f, 3);
				
				if (lTextOpacity > 0)
				{
					//draw text balloon					
					Commands.DrawCustomTextBalloon(g, lTextRect, Palette.BLACK, 0.5f * lTextOpacity, Palette.WHITE, lTextOpacity, 0.8f, lTextRect.Right - 46, lTextRect.Bottom + 16);
					
					var lTextX = lTextRect.CenterX;
					var lTextY = lTextRect.Y + 3;

						lFont = Assets.FNT_COMIC;
					
					// Centers the text vertically: two lines start half a line lower, one line
					// starts a full line lower, and three or more start at the top.
					if (mGirlTextLines.Length == 2) 
					{
						lTextY += lFont.Height / 2;
					}
					else if (mGirlTextLines.Length == 1)
					{
						lTextY += lFont.Height * 1;
					}
					
					for (var i = 0; i < mGirlTextLines.Length; i++)
					{
						var lCurText = mGirlTextLines[i];
						// A black copy offset by one pixel is drawn under the white text as a
						// shadow.
						Commands.DrawTextLine(g, lCurText, lFont, lTextX + 1, lTextY + 1, Palette.BLACK, lTextOpacity, Alignment.CENTER);
						Commands.DrawTextLine(g, lCurText, lFont, lTextX, lTextY, Palette.WHITE, lTextOpacity, Alignment.CENTER);

						lTextY += lFont.Height;
					}			
					
				}
			}
			
			lTextRect.X = 0;
			// Places the banner strip so that it ends at y = 187, with a 3-pixel black bar below
			// it.
			lTextRect.Y = 187 - lFont.Height;
			lTextRect.Width = 237;
			lTextRect.Height = lFont.Height;

			g.DrawRectangle(new Rectangle(lTextRect.X, lTextRect.Y + lTextRect.Height, lTextRect.Width, 3), Palette.BLACK, 1);

		

			// Clips at the strip width so the scrolling text cannot spill past 237 pixels.
			g.ClipCutRight(lTextRect.Width);

			// The text scrolls left 60 pixels per second. Its color fades from black to a
			// time-based color between 0.1 and 1.1 s after the banner text last changed.
			Commands.DrawTextBanner(g, lFont, mBannerTxt, (int)(StateTime * -60f), lTextRect.Y, Palette.BLACK, 1, 
				
				Color.BlendTint(Palette.BLACK, Palette.CreateColor(StateTime), MathBasics.GetValuePortion(mBannerTime, 0.1f, 1.1f)),
				1, 1, 1);

			g.RestoreFullClipRegion();

			
			// Two black gradients over the strip's right half and the 48 pixels beyond it fade the
			// scrolling text out toward its right end.
			lTextRect.Y -= 1;
			lTextRect.Height += 2;
			lTextRect.Width /= 2;
			lTextRect.X += lTextRect.Width + 1;
			lTextRect.Height += 2;
			g.DrawGradient(lTextRect, false, Palette.BLACK, Palette.BLACK, 0, 1);

			lTextRect.X += lTextRect.Width;
			lTextRect.Width = 48;
			g.DrawGradient(lTextRect, false, Palette.BLACK, Palette.BLACK, 1, 0);

			mContainer.Draw(g, StateTime);

			Commands.DrawCoins(g);

			// The help panel slides from y 176 toward 200 as the container's focus value rises.
			Commands.DrawInputHelpPanel(g, 354, 176 + 
							MathBasics.Round(MathBasics.Median(0, 24, Interpolation.EaseInQuad(mContainer.FocusedValue))), 1, StateTime, "x", mTxtNavigate, null, null);
			
			// Multiplies the screen by gray for the first 1.25 s, lightening from 0.25 to 1
			// between 0.5 and 1.25 s to fade the scene in.
			if (StateTime < 1.25f)
			{
				g.AddBlendModeChange(BLEND_MODE.MULTIPLY);
				g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.CreateGray(MathBasics.Median(0.25f, 1, MathBasics.GetValuePortion(StateTime, 0.5f, 1.25f))), 1);
				g.AddBlendModeChange(BLEND_MODE.NORMAL);
			}
         }

		/// <summary>
		/// Maps six steps of a 0.2 s window to eye frames: step 0 gives 0, steps 1–2 give 1, steps
		/// 3–5 give 2, and step 6 at the window's end gives 0.
		/// </summary>
		static int GetEyeFrame(float aTime)
		{
			var lFrame = (int)(MathBasics.GetValuePortion(aTime, 0, 0.20000002f) * 6f);
			if (lFrame > 0 && lFrame < 3)
			{
				return 1;
			}
			if (lFrame > 5)
			{
				return 0;
			}
			if (lFrame > 2)
			{
				return 2;
			}
			return lFrame;
		}

		void SetGirlText(string aText)
		{			
			mGirlOriginalText = aText;
			// Wraps the text at 142 pixels, counted as whole FNT_COMIC character widths, then
			// splits it into the lines Paint stacks in the balloon.
			mGirlTextLines = Commands.PutWordWraps(aText, 142 / Assets.FNT_COMIC.Width, ' ').Split('\n');
			
			// Resetting the time restarts the balloon's fade-in and its later fade-out.
			mGirlTextTime = 0;			
		}

		private string mBannerTxt = "";
		private string mLastBannerText = "";

		/// <summary>
		/// Passing the same text again returns early, so the banner's color fade is not restarted;
		/// a new text gets two trailing spaces.
		/// </summary>
		void SetBannerText(string aText)
		{
			if (aText == mLastBannerText)
			{
				return;
			}
			
			mLastBannerText = aText;
			mBannerTxt = aText + "  ";
			mBannerTime = 0;
		}

		/// <summary>
		/// Static, so the welcome rotation survives between shop visits.
		/// </summary>
		static int mEnterCount = 1;

		private InputProvider mInputProvider;
		private UIComponent mMainMenu;
		private ComponentLayerGroup mContainer;
		private string mTxtNavigate;
		private float mGirlTextTime;
		private string mGirlOriginalText;
		private string[] mGirlTextLines;
		private float mBannerTime;
		private Data.CollageBackground mBackground;
		private bool mMusicalEvent;
		private bool mGirlBlink;
		private bool mExit;
		private Painter mAltPainter;
	}
}
