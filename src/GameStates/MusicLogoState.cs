/*
 * Shows a timed "music by" credit screen, then moves to the title screen. OnStart picks the
 * transitions and caches the localized heading, Update starts the logo music once and ends the
 * state, and Paint rebuilds every frame from StateTime alone. Two speakers slide in, a character
 * sprite animates under a lamp light, and the two text lines fade in on fixed time marks.
 * DrawSpeaker and DrawWithBorder are drawing helpers for Paint, and OldPaint is a separate
 * timeline that uses the same text field.
 */
namespace BeatEmUpGame.GameStates
{
	using BeatEmUpGame.Data;
	using IxnoNix.Core;
	using IxnoNix.Framework;
	using IxnoNix.Framework.Utils;
	using Math = System.Math;

	// MusicLogoState
	internal class MusicLogoState : GameStateWithPainter
	{
		/// <summary>
		/// Uppercased localized heading, set once in OnStart so Paint does not look it up every
		/// frame.
		/// </summary>
		string								mTxtMusicBy;

		/// <summary>
		/// Set on the first Update so the music starts once per state, not every frame.
		/// </summary>
		bool								mPlayedMusic;

		// -

		protected override void OnStart()
		{
			TransitionStart	= new Commands.TransitionMethod(Commands.TransitionFade);
			TransitionEnd	= new Commands.TransitionMethod(Commands.TransitionScreenCard);

			// If this is the first game state, end with a fade
			if (!FirstUpdateReached)
			{

				TransitionEnd		= new Commands.TransitionMethod(Commands.TransitionFade);
			}

			// Must run before any Paint or OldPaint, which both draw this field.
			mTxtMusicBy = Assets.TEXT_MANAGER.GetText("Music by").ToUpperInvariant();
		}

		// -

		public override void Update(float aDelta)
		{
			base.Update(aDelta);

			if (!mPlayedMusic)
			{
				// Stops the current music before starting the logo track so the two tracks do not
				// overlap.
				Commands.MusicStop(false);
				Commands.MusicPlay("music_logo", false);
				mPlayedMusic = true;
			}

			// End the state
			if(StateTime > 5.5f || StateTime > 3f && GameSession.Inst.IsPressedAnyAccept())
			{
				// && binds tighter than ||, so the state ends at 5.5 s, or earlier on an accept
				// press once 3 s have passed.
				Commands.GoToTitle();
			}
		}

		protected override void OnEnd() 
		{
		}

		protected override void Paint(Painter g)
		{
			float time = StateTime;

			const float SLIDE_TIME		= 2f;
			const float HILIGHT_TIME	= 2.775f;
			const float FLOAT_TIME		= 3.408f;

			float msgStart = HILIGHT_TIME;
			float msgEnd = msgStart + 0.125f;

			float roleStart = FLOAT_TIME;
			float roleEnd = roleStart + 0.125f;

			Image img = null;
			int x = 0;
			int y = 0;
			float yy = 0f;

			Color color;
			// Gray tint of speakers and character, driven by the last quarter second of the slide
			// (1.75 to 2 s).
			Color c = Palette.CreateGray(MathBasics.GetValuePortion(time, SLIDE_TIME-0.25f, SLIDE_TIME));
			float a = 1f;
			

			// The hue loops through GetLoopRad, and the other two components follow the slide
			// portion, the last one at half strength.
			Color colorPick = Palette.CreateColor(Commands.GetLoopRad(time, 10f), MathBasics.GetValuePortion(time, 0f, SLIDE_TIME), MathBasics.GetValuePortion(time, 0f, SLIDE_TIME) * 0.5f);
			// Tints the lamp and outline color toward sky blue between the highlight mark (2.775
			// s) and the float mark (3.408 s).
			colorPick = Color.BlendTint(colorPick, Palette.Nes.SKY_BLUE_LV1, MathBasics.GetValuePortion(time, HILIGHT_TIME, FLOAT_TIME));


			// Background
			g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, 1f);

			g.DrawGradient(new Rectangle(0, 64, 354, 16), true, Palette.BLACK, colorPick, 1, 0.5f);



			// Modifiers

			float yModifier = MathBasics.Sin(MathBasics.GetValuePortion(time, SLIDE_TIME, FLOAT_TIME) * MathBasics.Pi * 2f * 64f) * 0.1f;
			// Arguments run FLOAT_TIME then HILIGHT_TIME, the reverse of the order used in the
			// sine above.
			yModifier *= MathBasics.GetValuePortion(time, FLOAT_TIME, HILIGHT_TIME);
			// Offset to a multiplier around 1, which DrawSpeaker uses to scale the speaker cones.
			yModifier += 1f;

			x = 177;
			yy = Interpolation.EaseOutQuad(MathBasics.GetValuePortion(time, 0, SLIDE_TIME)) * 128f;
			// The eased slide reaches 128, so half of it moves x left by up to 64. At the end, x
			// is 177 - 64 - 50 = 63 and the second speaker sits at 213.
			x -= MathBasics.Round(yy*0.5f);

			x -= 50;
			y = 125;

			if (time > HILIGHT_TIME)
			{
				// Vertical hop after the highlight mark, built from the absolute value of the Jump
				// curve.
				y -= MathBasics.Round(System.Math.Abs(Interpolation.Jump(MathBasics.GetValuePortion(time, FLOAT_TIME, HILIGHT_TIME)*4f) *
					                      MathBasics.GetValuePortion(time, FLOAT_TIME, HILIGHT_TIME) * 8f));
			}

			// scaleX of -1 mirrors the left speaker, and its cone offset follows that sign.
			DrawSpeaker(g, x, y, -1, 1, yModifier, c, a);
			x += 150;

			DrawSpeaker(g, x, y, 1, 1, yModifier, c, a);

			y = -8;
			// Moves back to a point between the speakers. At the end of the slide this is 213 - 64
			// = 149.
			x -= MathBasics.Round(yy*0.5f);
			// The additive lamp image is drawn three times at the same spot so the glows stack
			// into a brighter light.
			g.AddBlendModeChange(BLEND_MODE.ADD);
			g.DrawImage(Assets.IMGLIB_BG_PROPS.GetImage("top_lamp_light"), x, y - 96, 3, 2, 0, colorPick, 1f);
			g.DrawImage(Assets.IMGLIB_BG_PROPS.GetImage("top_lamp_light"), x, y - 96, 3, 2, 0, colorPick, 1f);
			g.DrawImage(Assets.IMGLIB_BG_PROPS.GetImage("top_lamp_light"), x, y - 96, 3, 2, 0, colorPick, 1f);
			g.DrawImage(Assets.IMGLIB_BG_PROPS.GetImage("light_circle_128x128"), x, y+200 - 32, 2, 0.5f, 0f, colorPick, 1f);
			g.AddBlendModeChange(BLEND_MODE.NORMAL);

			string role = "jdoe_";
			if (time > SLIDE_TIME && time < HILIGHT_TIME)
			{
				// The cycle repeats every 0.25 s with five 0.05 s frames. For example, time 2.32
				// gives 4.64 % 0.5 = 0.14, so frame "1".
				float wiggleTime = (time * 2f)%0.5f;

				if         (wiggleTime < 0.1f) {
					role += "0";
				} else if (wiggleTime < 0.2f) {
					role += "1";
				} else if (wiggleTime < 0.3f) {
					role += "2";
				} else if (wiggleTime < 0.4f) {
					role += "3";
				} else {
					role += "4";
				}
			}
			else if (time > HILIGHT_TIME)
			{
 				// Plays once rather than looping. For example, time 2.9 gives (2.9 - 2.775) * 2 =
 				// 0.25, so "win_2", and from 3.025 s "win_5" is held.
 				float wiggleTime = time - HILIGHT_TIME;
				wiggleTime *= 2f;

				if         (wiggleTime < 0.1f) {
					role += "win_0";
				} else if (wiggleTime < 0.2f) {
					role += "win_1";
				} else if (wiggleTime < 0.3f) {
					role += "win_2";
				} else if (wiggleTime < 0.4f) {
					role += "win_3";
				} else if (wiggleTime < 0.5f) {
					role += "win_4";
				} else {
					role += "win_5";
				}
			}
			else
			{
				role += "0";
			}
			// The image name is built from the prefix plus the frame suffix chosen above.
			img = Assets.IMGLIB_HUD_PROPS.GetImage(role);
			// Drawn with a one-pixel outline in the lamp color, placed under the lamp at the same
			// x.
			DrawWithBorder(g, img, x, y + 200 - 32, 2, 2, 0f, c, colorPick, 1f);



			ImageFont FONT						= Assets.FNT_RAGE;			

			// MUSIC BY
			x = 255-6;
			y = 142;
			// One portion, rising over 2.775 to 2.9 s, sets both the fade and the slide.
			a = MathBasics.GetValuePortion(time, msgStart, msgEnd);
			// The text slides left into place while it fades in.
			x -= Commands.GetInterpolatedValue(a, 0f, 1f, new Interpolation.Function(Interpolation.EaseOutQuad), 8, 0);

			color = Palette.LIGHT_BLUE;
			Commands.DrawTextLine(g, mTxtMusicBy, FONT, x, y, color, a);
			g.AddBlendModeChange(BLEND_MODE.ADD);
			// An additive white flash over the same window, shaped by the Jump curve.
			Commands.DrawTextLine(g, mTxtMusicBy, FONT, x, y, Palette.WHITE, Interpolation.Jump(MathBasics.GetValuePortion(time, msgStart, msgEnd)));
			g.AddBlendModeChange(BLEND_MODE.NORMAL);


			// COMPOSER
			y += FONT.Height + 4;

			a = MathBasics.GetValuePortion(time, roleStart, roleEnd);
			// The x offset is added here, so this line slides in from the left, opposite to the
			// heading.
			x += Commands.GetInterpolatedValue(a, 0f, 1f, new Interpolation.Function(Interpolation.EaseOutQuad), 8, 0);

			color = Palette.VERY_DARK_BLUE;
			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			// A dark shadow one pixel down and right, drawn with the replace shader so only its
			// color shows.
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x+1, y+1, color, a);
			g.AddBlendModeChange(BLEND_MODE.ADD);
			g.AddShaderModeChange(null);
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x, y, Palette.WHITE, a);
			// A flash under the name during the half second after its fade-in ends.
			Commands.DrawFlashLight(g, x, y + 6, 200f, 16f, Palette.SKYBLUE, 
				Interpolation.Jump(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(time, roleEnd, roleEnd + 0.5f))));

			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x, y, Palette.WHITE, 
				Interpolation.Jump(MathBasics.GetValuePortion(time, roleStart, roleEnd)));
			g.AddShaderModeChange(null);

		}

		/// <summary>
		/// speakerScale affects only the two cones. The base keeps the plain scale, so the cones
		/// pulse while the cabinet stays still.
		/// </summary>
		void DrawSpeaker(Painter g, int x, int y, float scaleX, float scaleY, float speakerScale, Color color, float a)
		{
			Image img = Assets.IMGLIB_HUD_PROPS.GetImage("speaker_0");
			g.DrawImage(img, x, y, scaleX, scaleY, 0f, color, a);

			scaleX *= speakerScale;
			scaleY *= speakerScale;

			// Speakers
			img = Assets.IMGLIB_HUD_PROPS.GetImage("speaker_1");
			g.DrawImage(img, x, y-32, scaleX, scaleY, 0f, color, a);

			img = Assets.IMGLIB_HUD_PROPS.GetImage("speaker_2");
			// Math.Sign(scaleX) moves the top cone one pixel toward the facing side, so a mirrored
			// speaker shifts the other way.
			g.DrawImage(img, x+Math.Sign(scaleX), y - 67, scaleX, scaleY, 0f, color, a);
		}

		/// <summary>
		/// Four copies offset by one pixel in each direction, drawn with the replace shader, form
		/// the outline. The shader is reset before the main copy is drawn on top.
		/// </summary>
		void DrawWithBorder(Painter g, Image img, float x, float y, float scaleX, float scaleY, float angle, Color c, Color borderColor, float a)
		{
			// Border
			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			g.DrawImage(img, x-1, y, scaleX, scaleY, angle, borderColor, a);
			g.DrawImage(img, x+1, y, scaleX, scaleY, angle, borderColor, a);
			g.DrawImage(img, x, y-1, scaleX, scaleY, angle, borderColor, a);
			g.DrawImage(img, x, y+1, scaleX, scaleY, angle, borderColor, a);
			g.AddShaderModeChange(null);

			g.DrawImage(img, x, y, scaleX, scaleY, angle, c, a);
		}

		void OldPaint(Painter g)
		{
			// Uses a separate timeline started 1.25 s ahead of StateTime.
			float time = StateTime + 1.25f;

			int x = 0;
			int y = 0;
			float scaleX = 0.85f;
			float scaleY = 0.85f;
			float angle = 0f;
			Color c = Palette.WHITE;
			float a = 1f;
			Image img = Assets.IMGLIB_HUD_PROPS.GetImage("jdoe");

			x = 177;
			y = 92;


			g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.BLACK, 1f);

			// The band covers the screen from the top down to the image's bottom edge, found from
			// its height minus its axis.
			Rectangle r = new Rectangle(0, 0, 354, (y + img.Height)-(int)(img.Axis.Y));
			c = Palette.CreateColor((time * 8) + MathBasics.Pi, 0.5f, MathBasics.GetValuePortion(time, 0f, 3f) * 0.2f * 
				MathBasics.GetValuePortion(time, 4f, 3f));
			g.DrawRectangle(r, c, 1f);

			g.DrawGradient(r, true, Palette.BLACK, Palette.BLACK, 0, 1f);

			x +=Commands.GetInterpolatedValue(time, 0f, 4f, 
				new Interpolation.Function(Interpolation.EaseOutQuad), 64/2, 0);

			c = Palette.CreateColor((time * 8), MathBasics.GetValuePortion(time, 4.1f, 4f), MathBasics.GetValuePortion(time, 2f, 3.5f));

			g.AddSmoothingChange(true);

			// The scale grows from 0.75 toward 1 over the first 5 s of this timeline.
			scaleX = 0.75f + Interpolation.EaseOutQuad(MathBasics.GetValuePortion(time, 0f, 5f)) * 0.25f;
			scaleY = scaleX;

			// Extra light
			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			g.DrawImage(img, x+4, y, scaleX, scaleY, angle, Palette.Nes.SKY_BLUE_LV1, MathBasics.GetValuePortion(time, 4.5f, 5.5f));
			g.AddShaderModeChange(null);

			g.DrawImage(img, x, y, scaleX, scaleY, angle, c, a);

			g.AddSmoothingChange(false);



			g.DrawGradient(new Rectangle(0, (y + img.Height)-(int)(img.Axis.Y) - 64, 354, 64), true, Palette.BLACK, Palette.BLACK, 0, 1f);

			g.AddBlendModeChange(BLEND_MODE.ADD);
			g.DrawRectangle(Assets.SURFACE_INGAME.FullRect, Palette.DARK_SKYBLUE, Interpolation.Jump(MathBasics.GetValuePortion(time, 3.25f, 4.5f)));
			g.AddBlendModeChange(BLEND_MODE.NORMAL);

			ImageFont FONT = Assets.FNT_RAGE;			

			// MUSIC BY
			x = 255-78;
			y = 150;

			float wiggle = MathBasics.GetValuePortion(time, 3.0f, 4f);
			x -= Commands.GetInterpolatedValue(wiggle, 0f, 1f, new Interpolation.Function(Interpolation.EaseOutQuad), 64/8, 0);

			c = Palette.LIGHT_BLUE;
			Commands.DrawTextLine(g, mTxtMusicBy, FONT, x, y, c, wiggle);
			g.AddBlendModeChange(BLEND_MODE.ADD);
			Commands.DrawTextLine(g, mTxtMusicBy, FONT, x, y, Palette.WHITE, Interpolation.Jump(MathBasics.GetValuePortion(time, 4.0f, 4.5f)));
			g.AddBlendModeChange(BLEND_MODE.NORMAL);


			// COMPOSER
			x = 255-78;
			y = 150;
			y += FONT.Height + 4;

			wiggle = MathBasics.GetValuePortion(time, 4.0f, 5f);
			x += Commands.GetInterpolatedValue(wiggle, 0f, 1f, new Interpolation.Function(Interpolation.EaseOutQuad), 64/8, 0);

			c = Palette.VERY_DARK_BLUE;
			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x+1, y+1, c, wiggle);
			g.AddBlendModeChange(BLEND_MODE.ADD);
			g.AddShaderModeChange(null);
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x, y, Palette.WHITE, wiggle);
			// The flash is centered at the fixed x 177, not at the text's x.
			Commands.DrawFlashLight(g, 177, y+6, 200f, 16f, Palette.SKYBLUE, 
				Interpolation.Jump(Interpolation.EaseOutQuad(MathBasics.GetValuePortion(time, 4.25f, 5.5f))));

			g.AddShaderModeChange(Assets.SHADER_REPLACE);
			Commands.DrawTextLine(g, "JOHN DOE", FONT, x, y, Palette.WHITE, Interpolation.Jump(MathBasics.GetValuePortion(time, 5f, 5.5f)));
			g.AddShaderModeChange(null);
			g.AddBlendModeChange(BLEND_MODE.NORMAL);


		}
	}
}
