/*
 * Runs a presentation stage: three fixed players fight an endless stream of demo enemies while the
 * keyboard steps through text slides drawn over the field. Update reads keys to change a
 * brightness level and to ask for the next or previous slide. It fades the current slide out over
 * mDisappearTime before AdvanceToNext loads the new one, and it tints background group 1 from the
 * fade state and brightness. CustomDraw slides the title and wrapped description in using the same
 * fade values. Each enemy's helper sequence spawns a replacement when that enemy dies.
 */
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using System;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners
{
    class InteractivePresentationStageListener : StagePlayer.Listener
    {
        /// <summary>
        /// Enemy types are taken in turn through mEnemyIndex, wrapping after the fifth.
        /// </summary>
        private static readonly string[] ENEMIES 
            = new string[] { "RAT_NORMAL", "PUGICAT_NORMAL", "WOLF_NORMAL", "JUDOG_NORMAL", "SUMOPIG_NORMAL" };

        private int mEnemyIndex;
        /// <summary>
        /// Brightness level from 0 to 10, starting at 5; it scales the background tint.
        /// </summary>
        private float mScreenBrightness = 5;
        private static readonly string BAD_TITLE = "PUNTO MALO ";
        private static readonly string GOOD_TITLE = "PUNTO BUENO ";
        /// <summary>
        /// Five slides; in each entry the text before the first newline is the heading and the rest
        /// is the body.
        /// </summary>
        private static readonly string[] BAD_POINTS = new string[]
        {
	        "ESTRUCTURADO PARA JUEGO OFFLINE\n   El motor está estructurado para juego offline... si bien esto trae muchas ventajas a la hora de desarrollar, también imposibilita el poder implementar un modo online.",
            "LA HISTORIA DEL DISCO DURO ROTO\n   Perder una semana de trabajo por rotura de disco duro tras no haber respaldado regularmente fue uno de los momentos más frustrantes del desarrollo.",
            "ESTIMANDO COMO UN NEWBIE\n   Casi todo ha llevado mucho más tiempo del que estimaba, especialmente durante el primer año.",
            "AUTO-DISCIPLINA INCONSTANTE\n   Los periodos de baja auto-disciplina y estancamiento por no saber cómo lidiar con los nuevos problemas y decisiones críticas, retrasaron el proyecto aún más.",
            "MIRANDO PARA ATRÁS\n   Esto tal vez no es algo que \"salió mal\", pero conforme pasaba el tiempo mi nivel como artista iba mejorando en algunos aspectos, teniendo que volver a corregir algunos detalles en animaciones de los protagonistas y en algunos fondos para que estuviesen a la altura de los nuevos contenidos."
        };
        /// <summary>
        /// Eight slides; they follow the five BAD_POINTS slides and their numbering restarts at 1.
        /// </summary>
        private static readonly string[] GOOD_POINTS = new string[]
        {
            "MI PROPIO LENGUAJE DE SCRIPT\n   Pensaba que haber creado un lenguaje de script propio tal vez sería algo innecesario hasta que comencé a aprovechar su verdadero potencial.",
	        "EVITANDO LA MONOTONÍA\n   El haber invertido tiempo en crear facilidades para sobrellevar todo lo que pudiese ser tedioso fue importantísimo, y un factor clave para no desear abandonar los proyectos y convertir cada tarea aburrida en un ingenioso desafío de productividad.",
	        "EDITORES PROPIOS PARA CASI TODO\n   Utilizar editores propios de niveles, fondos y animaciones; en lugar de optar por adaptar editores existentes, fue una decisión acertada y una experiencia genial. (Hubiese sido muy complicado adaptar editores existentes para todas las necesidades específicas de este juego.)",
	        "APRENDIENDO A DIBUJAR SOBRE LA MARCHA\n   Durante el desarrollo me di cuenta de que no sabía dibujar fondos, pero aún así logré aprender lo que hacía falta para tener unos fondos que se vieran con la calidad que estaba buscando.",
	        "SISTEMA DE LOCALIZACIÓN DE TEXTOS\n   El sistema de localización lo implementé desde el principio, y hoy por hoy no sé qué haría si no lo hubiese hecho así.",
	        "INTELIGENCIA ARTIFICIAL\n   El modo cooperativo con aliados controlados por el CPU. Pensaba que iba a ser una basura, pero (luego de muchos ajustes) quedó muy divertido.",
	        "SISTEMA DE REPLAYS\n   Fue genial poder testear el juego a distancia con un sistema de input-replays, esto me permitió ver cómo la gente entendía el juego en su forma más pura.",
            "LO MÁS IMPORTANTE: JUGABILIDAD\n   El hecho de hacer un juego difícil sin recurrir a trampas de usabilidad, el haber creado un sistema de juego ameno tanto para nuevos jugadores como para jugadores experimentados, es un gran logro para mí.\n" +
            "Es un juego con un rango de dificultad tan amplio, que me permite seguir disfrutando de jugar partidas después de más de un año de tenerlo en calidad final.",
        };
        /// <summary>
        /// Text for the closing slide shown after all the points.
        /// </summary>
        private static readonly string SOCIAL_MEDIA 
            = "LINKS DE INTERÉS\nMI TWITTER = TWITTER.COM/EXAMPLEDEV\n\nMI BLOG: DEVBLOG.EXAMPLE\n\nCORREO DE CONTACTO: CONTACTO@STUDIO.EXAMPLE\n\nLA MÚSICA DE F.A.R.M. ES UNA CREACIÓN DE JUAN PÉREZ (COMPOSITOR.EXAMPLE)";

        /// <summary>
        /// Slide index: -1 means no slide, 0-4 are bad points, 5-12 are good points and 13 is the
        /// closing slide.
        /// </summary>
        private int mProgress = -1;
        private bool mNext = true;
        private bool mRequestOther;
        /// <summary>
        /// mAppearTime counts up from the last change. mDisappearTime is 1 while a slide is shown
        /// and counts down to 0 once a change is requested.
        /// </summary>
        private float mAppearTime;
        private float mDisappearTime;
        private ImageFont mTitleFont = Assets.FNT_POWER_GOLD;
        private ImageFont mFont = Assets.FNT_CLEARLY;
        private string mTitleText;
        private string[] mDescriptionText;

        /// <summary>
        /// Forces demo settings and a fixed three-player lineup, all active, before the stage is
        /// built.
        /// </summary>
        public override void PreInitialization()
        {
            base.PreInitialization();
            Commands.SetDemoModeGlobals();
            GameSession.Inst.PlayerTypes[0] = "gal";
            GameSession.Inst.PlayerTypes[1] = "minotaur";
            GameSession.Inst.PlayerTypes[2] = "master";
            for (int i = 0; i < 3; i++)
            {
                GameSession.Inst.ActivePlayers[i] = true;
            }
        }

        /// <summary>
        /// Starts six self-renewing enemy sequences, so six demo enemies are kept coming.
        /// </summary>
        public override void Initialize()
        {
            StagePlayer.Inst.UseDefaultHud = false;
            for (int i = 0; i < 6; i++)
            {
                InstantiateDemoEnemy();
            }
            StagePlayer.Inst.MinCameraY = -30;
            StagePlayer.Inst.MaxCameraY = 30;
            StagePlayer.Inst.PassiveMode = false;
        }

        public override void Update(float aDelta)
        {
            // The else-if chain applies at most one brightness change per frame; the value is
            // clamped further down.
            if (Keyboard.IsPressed(Key.Q))
            {
                mScreenBrightness++;
            }
            else if (Keyboard.IsPressed(Key.A))
            {
                mScreenBrightness--;
            }
            else if (Keyboard.IsPressed(Key.W))
            {
                mScreenBrightness = 5;
            }

            // Tab asks for the next slide and Shift+Tab for the previous one.
            if (Keyboard.IsPressed(Key.Tab))
            {
                if (Keyboard.IsDown(Key.LShift) || Keyboard.IsDown(Key.RShift))
                {
                    mNext = false;
                }
                else
                {
                    mNext = true;
                }
                mRequestOther = true;
            }

            if (mRequestOther)
            {
                // From the empty state mDisappearTime is already 0, so the first request advances
                // on the next frame with no fade-out.
                mDisappearTime -= aDelta;
                if (mDisappearTime < 0)
                {
                    mDisappearTime = 0;
                    AdvanceToNext();
                }
            }

            mAppearTime += aDelta;

            mScreenBrightness = MathBasics.Clamp(mScreenBrightness, 0, 10);

            // Example: with a slide fully shown, both portions are 1 and the factor gives 0.25;
            // with no slide it gives 1. At brightness 5 these become 0.125 and 0.5.
            float aValue = MathBasics.Median(1, 0.25f, MathBasics.GetValuePortion(mAppearTime, 0, 1) * MathBasics.GetValuePortion(mDisappearTime, 0, 1));
            aValue *= MathBasics.GetValuePortion(mScreenBrightness, 0, 10);
            GameField.Inst.Background.GroupControls[1].Tint = Palette.CreateGray(aValue);
        }

        public override void PerformEvent(int aIndex)
        {
        
        }

        /// <summary>
        /// Moves mProgress one step and loads the title and wrapped lines for that slide. It then
        /// resets the fade timers so the new slide fades in.
        /// </summary>
        private void AdvanceToNext()
        {
            if (mNext) { mProgress++; }
            else { mProgress--; }

            // Stepping back from -1 stays at -1.
            if (mProgress < -1)
            {
                mProgress = -1;
            }

            string tempText = null;
            // Going past the last point clamps at 13, the closing slide.
            if (mProgress >= BAD_POINTS.Length + GOOD_POINTS.Length)
            {
                mTitleText = "PREGUNTAS?";
                tempText = SOCIAL_MEDIA;
                mProgress = BAD_POINTS.Length + GOOD_POINTS.Length;
            }
            else if (mProgress < 0)
            {
                mTitleText = null;
            }
            else if (mProgress < BAD_POINTS.Length)
            {
                mTitleText = BAD_TITLE + (mProgress + 1);
                tempText = BAD_POINTS[mProgress];
            }
            else
            {
                // Example: mProgress 6 gives the good-point title number 2 and the text
                // GOOD_POINTS[1].
                mTitleText = GOOD_TITLE + (mProgress + 1 - BAD_POINTS.Length);
                tempText = GOOD_POINTS[mProgress - BAD_POINTS.Length];
            }

            if (tempText == null)
            {
                mDescriptionText = null;
            }
            else
            {
                // The wrap width in characters leaves one glyph of margin on each side of 354
                // pixels; with a 6-pixel-wide glyph that is (354 - 12) / 6 = 57 characters.
                mDescriptionText = Commands.PutWordWraps(tempText, (354 - (mFont.Width * 2)) / mFont.Width).Split('\n');
            }
            mRequestOther = false;
            mAppearTime = 0;
            // Only a real slide gets a fade-out time; at -1 mDisappearTime stays 0.
            if (mProgress >= 0)
            {
                mDisappearTime = 1;
            }
        }

        /// <summary>
        /// Spawns one demo enemy with 50 life. The sequence waits for its death and calls itself
        /// again, so each of the six chains keeps replacing its enemy.
        /// </summary>
        private void InstantiateDemoEnemy()
        {
            Helper h = new Helper();
            Rnd rnd = StagePlayer.Inst.Manager.Rnd;
            // When the camera is past the middle of the stage the enemy is flipped. Its X argument
            // then falls between -0.5 and -0.1 instead of between 1.1 and 1.5.
            bool flipped = StagePlayer.Inst.CurrentCameraPos > (StagePlayer.Inst.RightWall/2);
            h.SpawnEnemyEntry(
                "enemy",
                ENEMIES[mEnemyIndex++ % ENEMIES.Length], "default",
                flipped, 0.5f + (rnd.GetFloatBetween(0.6f, 1) * (flipped ? -1 : 1)), 0, rnd.GetFloatBetween(0, 1));
            h.ActorSetLife("enemy", 50);
            h.WaitUntilActorDead("enemy");
            h.Do(InstantiateDemoEnemy);
            h.End();
        }

        /// <summary>
        /// Draws the current slide over the field. The title falls in from 100 pixels above, the
        /// first description line slides in from the left and the remaining lines come from the
        /// right.
        /// </summary>
        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
            float a = 0;
            float x = 0;
            float y = 0;
            float tempX = 0;
            float tempY = 0;
            Color mainColor = Palette.WHITE;
            ImageFont font = Assets.FNT_CLEARLY;

            a = MathBasics.GetValuePortion(mAppearTime, 0, 1) * MathBasics.GetValuePortion(mDisappearTime, 0, 1);
            // The title is null only at -1; in every other state the description was also set, and
            // Split returns at least one line.
            if (mTitleText == null) { return; }
            x = 177;
                    
            font = mTitleFont;
            tempY = MathBasics.Median(-100, 0, Interpolation.EaseInSin(a));
            y = 16; 
            Commands.DrawTextLine(g, mTitleText, font, MathBasics.Round(x + tempX), MathBasics.Round(y + tempY), mainColor, a);
            y += font.Height;
            
            font = mFont;
            y += 16;
            mainColor = Palette.YELLOW;
            tempY = 0;

            // The first wrapped line is drawn in yellow and, for short headings, holds the point's
            // heading.
            tempX = MathBasics.Median(-300, 0, Interpolation.EaseInSin(a));
            Commands.DrawTextLine(g, mDescriptionText[0], font, MathBasics.Round(x + tempX), MathBasics.Round(y + tempY), mainColor, a);
            y += font.Height;
            mainColor = Palette.WHITE;
            x = font.Width;
            // The remaining lines are left-aligned one glyph from the edge and slide in from the
            // opposite side.
            tempX = -tempX;
            for (int i = 1; i < mDescriptionText.Length; i++)
            {
                // Adding the height before each remaining line, on top of the step after the first
                // line, leaves a blank line between the first line and the rest.
                y += font.Height;
                g.DrawText(mDescriptionText[i], font, new Vector2D(MathBasics.Round(x + tempX), MathBasics.Round(y + tempY)), Alignment.LEFT, mainColor, a);
            }
        }
    }
}
