/*
 * Scripts four cutscene variants of one village story arc, chosen by the EVENT value passed to the
 * constructor. Initialize sets the camera limits and the background groups, then builds a Helper
 * script for the selected variant. Each script is one ordered sequence of helper steps, with Wait
 * and WaitUntil steps spacing them in time. Update runs every frame: it rebuilds the camera
 * offsets from mTime and from eased pan values that the scripts switch on and off through Do
 * steps, and it fades or hides background groups per event. PerformEvent starts the boss script,
 * but only for NEXT_DAY with index 0.
 */
using IxnoNix.Core;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using BeatEmUpGame.Scripts.StageListeners.Utils;
using Constants = BeatEmUpGame.Constants;

namespace BeatEmUpGame.Scripts.StageListeners
{
    /// <summary>
    /// Technical listener for the mysterious village stage.
    /// </summary>
    class MysteriousVillageListener : StagePlayer.Listener
    {
        /// <summary>
        /// Selects which script Initialize builds and which camera and background effects Update
        /// applies. Only the constructor assigns mCurrentEvent, so the choice is fixed for the
        /// listener's lifetime.
        /// </summary>
        public enum EVENT
        {
            BEFORE_ARRIVING = 0,
            ARRIVING = 1,
            STAY_NIGHT = 2,
            NEXT_DAY = 3,
        }

        EVENT mCurrentEvent;
        /// <summary>
        /// Skin ids passed to SpawnNpc and SpawnActorNonParticipative, so the man and the woman get
        /// the same skins in both the ARRIVING and NEXT_DAY scripts.
        /// </summary>
        string MAN_SKIN = "c5";
        string WOMAN_SKIN = "c2";
        /// <summary>
        /// Created only in the NEXT_DAY branch of Initialize. Update checks it for null, so every
        /// other event runs without a storm.
        /// </summary>
        StormController mStorm = null;

        /// <summary>
        /// Seconds accumulated by Update since the listener started. It drives the timed camera
        /// moves and the alpha pulses.
        /// </summary>
        float mTime;
        /// <summary>
        /// State for the horizontal pan. Update moves mCameraOffsetXValue toward 1 or 0 depending
        /// on mCameraOffsetXEnabled, with a step of aDelta times this velocity. DoArrivingIntro
        /// sets 320 and 0.5, and DoNextDayIntro sets 160 and 1.
        /// </summary>
        float mCameraOffsetXVel;
        float mCameraOffsetXValue = 0;
        float mCameraOffsetXAmount;
        bool mCameraOffsetXEnabled = false;
        /// <summary>
        /// State for the vertical leave move. StartLeaveCamera switches it on, and Update adds it
        /// to the Y offset for every event except BEFORE_ARRIVING.
        /// </summary>
        bool mStartLeavingCameraEnabled = false;
        float mStartLeavingCameraValue = 0;
        float mStartLeavingCameraVel = 0;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public MysteriousVillageListener(EVENT aEvent)
        {
            mCurrentEvent = aEvent;
        }

        /// <summary>
        /// In charge of initializing the main properties the stage should have from the beginning.
        /// </summary>
        public override void Initialize()
        {
            // STAY_NIGHT keeps whatever vertical camera limits the stage already has. Every other
            // event clamps camera Y to the range -32..32.
            if (mCurrentEvent != EVENT.STAY_NIGHT)
            {
                StagePlayer.Inst.MinCameraY = -32;
                StagePlayer.Inst.MaxCameraY = 32;
            }

            // Each case builds one Helper script. ARRIVING and NEXT_DAY reset the background
            // groups first, because what follows assumes a known starting visibility.
            switch (mCurrentEvent)
            {
                // Slave girl talking to Minotaur player
                case EVENT.BEFORE_ARRIVING:

                DoBeforeArrivingIntro();
                break;

                // Entering in the village
                case EVENT.ARRIVING:

                // Runs before DoArrivingIntro, so groups 1 to 5 begin with only group 1 shown.
                InitializeVisualGroups();
                DoArrivingIntro();
                break;

                // Staying night
                case EVENT.STAY_NIGHT:

                DoStayNightIntro();
                break;

                // Next day saving slave girl
                case EVENT.NEXT_DAY:
                // Order matters here: SwitchNight and SwitchRain toggle visibility rather than set
                // it, so they depend on this reset. Traced: after the reset, group 1 is on and
                // groups 2 and 3 are off. SwitchNight then turns 1 off and 2 on, and SwitchRain
                // turns 3 on.
                InitializeVisualGroups();
                SwitchNight();
                SwitchRain();

                // The only storm instance. Once it exists, Update advances it every frame.
                mStorm = new StormController(5, 4);
                mStorm.Enabled = true;

                DoNextDayIntro();
                break;
            }
        }

        /// <summary>
        /// Sets the initial visibility of the background groups.
        /// </summary>
        private void InitializeVisualGroups()
        {
            // Groups 1 to 5 are forced to a fixed state. Group 15, which Update fades, is not
            // touched here.
            GameField.Inst.Background.GroupControls[1].Visible = true;
            GameField.Inst.Background.GroupControls[2].Visible = false;
            GameField.Inst.Background.GroupControls[3].Visible = false;

            GameField.Inst.Background.GroupControls[4].Visible = false;
            GameField.Inst.Background.GroupControls[5].Visible = false;
        }

        /// <summary>
        /// Builds the BEFORE_ARRIVING script. It sets mysterious_village_2 as the next destination,
        /// shows the sign, runs the girl's dialogue, and ends with everyone leaving, a fade out and
        /// EndStage.
        /// </summary>
        private void DoBeforeArrivingIntro()
        {
            Helper _tHelper = new Helper();

            _tHelper.SetFinalDestination("mysterious_village_2");
            _tHelper.MusicalEvent("start");

            _tHelper.EffectCreateSingleImageByScreenProportion("wood_sign", 0.6f, 0f, 0f);

            // Make players enter from the left
            if (_tHelper.IsThreePlayers)
            {
                // With three players the start slots are reassigned in GAL, MINOTAUR, MASTER
                // order. With two players, the missing character's slot gets null. With one player
                // neither branch runs, and the default slots stay.
                _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MINOTAUR, _tHelper.MASTER);
            }
            else if (_tHelper.IsOnlyTwoPlayers)
            {
                if (_tHelper.IsMinotaurAndGalOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MINOTAUR, null);
                }
                else if (_tHelper.IsMinotaurAndMasterOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.MASTER, _tHelper.MINOTAUR, null);
                }
                else if (_tHelper.IsGalAndMaster)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MASTER, null);
                }
            }
            // Placed after the slot reassignment, so the players enter from the reordered
            // positions.
            _tHelper.MakePlayersEnterFromSide(false, false, 0.5f);

            // Spawn a slave girl
            string _tID = "girl";
            _tHelper.SpawnNpc(_tID, "slavegirl", "stand", true, -0.1f, 0f, 0.1f);

            // Walk to right-center
            _tHelper.ActorWalkToScreenZone(_tID, 0.5f, 0.1f);

            // Holds the dialogue until the girl finishes her walk to the screen zone.
            _tHelper.WaitUntilActorReady(_tID);

            _tHelper.ActorTalk(_tID, "¿Y esto?");
            _tHelper.ActorTalk(_tID, "¿¿Aldea de la... esperanza??");

            // GetFirstAvailable gets all three characters as candidates, with MINOTAUR first, to
            // pick who answers the girl.
            _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.MINOTAUR, _tHelper.GAL, _tHelper.MASTER), "¿Qué hay con eso?");

            _tHelper.ActorFaceLeft(_tID);

            _tHelper.ActorTalk(_tID, "¿No lo sabes?");
            _tHelper.ActorTalk(_tID, "Hay una aldea de humanos conocida con ese nombre.");
            _tHelper.ActorTalk(_tID, "Ellos tienen un tratado de paz con los mutantes.");

            _tHelper.ActorTalk(_tID, "¡Allí podríamos estar a salvo!");

            // One line per character. The Helper is given each speaker without checking whether
            // that character is in the party.
            _tHelper.PlayerTalk(_tHelper.MINOTAUR, "No sabía nada de eso.");
            _tHelper.PlayerTalk(_tHelper.MASTER, "Esto es muy extraño.");
            _tHelper.PlayerTalk(_tHelper.GAL, "Tendré que verlo para creerlo.");
            _tHelper.ActorTalk(_tID, "¡Según este cartel no estamos muy lejos!");
            _tHelper.ActorTalk(_tID, "¡Vamos!");

            _tHelper.ActorLeaveScreen(_tID);

            // The players leave after the girl. The fade and EndStage then close the stage toward
            // the destination set at the top.
            _tHelper.MakePlayersLeaveScreen(false, false);
            _tHelper.FadeOut();
            _tHelper.EndStage();
        }

        /// <summary>
        /// Builds the ARRIVING script. It first primes the horizontal pan at 320 units with
        /// velocity 0.5. If MoveValue advances by its full step each frame, the pan takes about 2
        /// seconds each way.
        /// </summary>
        private void DoArrivingIntro()
        {
            mCameraOffsetXAmount = 320;
            mCameraOffsetXVel = 0.5f;

            Helper _tHelper = new Helper();

            _tHelper.SetFinalDestination("mysterious_village_3");
            _tHelper.MusicalEvent("start");

            _tHelper.Wait(2f);

            if (_tHelper.IsThreePlayers)
            {
                // Same reordering as the other intros, but MINOTAUR takes the third slot. In the
                // two-player cases that include MINOTAUR, the middle slot is null.
                _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MASTER, _tHelper.MINOTAUR);
            }
            else if (_tHelper.IsOnlyTwoPlayers)
            {
                if (_tHelper.IsMinotaurAndGalOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, null, _tHelper.MINOTAUR);
                }
                else if (_tHelper.IsMinotaurAndMasterOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.MASTER, null, _tHelper.MINOTAUR);
                }
                else if (_tHelper.IsGalAndMaster)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MASTER, null);
                }
            }

            // Spawn a slave girl
            string _tGirlID = "girl";
            _tHelper.SpawnNpc(_tGirlID, "slavegirl", "stand", true, -0.5f, 0f, 0.9f);

            // Walk to output
            _tHelper.ActorWalkToCustomSpot(_tGirlID, 0, 0, 0, 0);

            // Enter player
            _tHelper.MakePlayersEnterFromSide(false, false, 0.5f);

            // Spawn the first woman npc
            string _tWomanID = "woman";
            // Both villagers are spawned and then warped to custom spot 1 with different offsets
            // and opposite last arguments, so they stand on either side of it.
            _tHelper.SpawnNpc(_tWomanID, "woman", "stand", false, 2f, 0f, 0.5f, WOMAN_SKIN);
            _tHelper.ActorWarpToCustomSpot(_tWomanID, 1, -24, 0, 1);

            // Spawn the first man npc
            string _tManID = "man";
            _tHelper.SpawnNpc(_tManID, "man", "stand", false, 2f, 0f, 0.5f, MAN_SKIN);
            _tHelper.ActorWarpToCustomSpot(_tManID, 1, 24, 8, -1);

            // Every actor must be in place before the pan starts.
            _tHelper.WaitUntilAllActorsReady();

            // EnableOffsetX is handed to Do as a delegate, so the flag flips at this step of the
            // sequence. From then on, Update eases the X offset toward 320.
            _tHelper.Do(EnableOffsetX);

            _tHelper.Wait(1.78f);

            // Talking ...
            _tHelper.ActorTalk(_tManID, "^!");
            _tHelper.ActorTalk(_tWomanID, "?");

            _tHelper.ActorFaceLeft(_tWomanID);

            _tHelper.Wait(1f);

            // Clearing the flag makes Update ease the X offset back toward 0 during the waits that
            // follow.
            _tHelper.Do(DisableOffsetX);

            _tHelper.Wait(0.75f);

            // Hide them ...
            _tHelper.FadeOut();
            // The villagers are moved between FadeOut and FadeIn, so the jump to the new screen
            // zones happens while the screen is dark.
            _tHelper.ActorWarpToScreenZone(_tWomanID, 0.75f, 0.5f, -1);
            _tHelper.ActorWarpToScreenZone(_tManID, 0.85f, 0.6f, -1);
            _tHelper.Wait(0.5f);
            _tHelper.FadeIn();

            // Now the slave girl starts to thank ...
            _tHelper.ActorTalk(_tWomanID, "...");

            // Walks the girl 132 units from where she stands. WaitUntilActorReady holds the thanks
            // animation until she arrives.
            _tHelper.ActorWalkRelative(_tGirlID, 132, 0, 0);

            _tHelper.WaitUntilActorReady(_tGirlID);
            _tHelper.ActorAnimate(_tGirlID, "act_thanks");
            _tHelper.Wait(1.25f);

            _tHelper.ActorTalk(_tGirlID, "Por favor necesitamos ayuda... escapamos de un depósito de humanos...");

            // The girl turns to credit MINOTAUR only when he is in the party, and the wording
            // depends on whether more than one player is present. Without MINOTAUR, P1 answers
            // instead.
            if (_tHelper.IsMinotaurThere)
            {
                _tHelper.ActorFaceLeft(_tGirlID);

                if (_tHelper.MoreThanOnePlayer)
                {
                    _tHelper.ActorTalk(_tGirlID, "Este mutante nos ayudó a escapar.");
                }
                else
                {
                    _tHelper.ActorTalk(_tGirlID, "Este mutante me salvó la vida.");
                }

                _tHelper.ActorFaceRight(_tGirlID);
            }
            else
            {
                _tHelper.PlayerTalk(_tHelper.P1, "...");
            }

            _tHelper.PlayerTalk(_tHelper.MINOTAUR, "~No se asustaron al verme...");
            _tHelper.PlayerTalk(_tHelper.MINOTAUR, "~¿Realmente viven en paz con los mutantes?");

            // In the MINOTAUR branch she already faced right, and in the other branch she never
            // turned. This call leaves her facing right on both paths.
            _tHelper.ActorFaceRight(_tGirlID);

            _tHelper.ActorTalk(_tGirlID, "Ustedes están en paz con los mutantes, ¿verdad?");
            _tHelper.ActorTalk(_tManID, "...");
            _tHelper.ActorTalk(_tWomanID, "S... sí, claro.");
            _tHelper.ActorTalk(_tManID, "Si quieren, pueden quedarse todo el tiempo que deseen.");
            _tHelper.ActorTalk(_tManID, "Hay lugar en las cabañas y...");
            _tHelper.ActorTalk(_tManID, "Podrían ayudarnos con las cosechas.");

            _tHelper.ActorFaceBetween(_tWomanID, _tManID, true);

            _tHelper.ActorTalk(_tWomanID, "¿¡De nuevo pensando en quitarte trabajo de encima!?");

            _tHelper.ActorFaceLeft(_tWomanID);

            _tHelper.ActorTalk(_tWomanID, "Disculpen a este inepto.");
            _tHelper.ActorTalk(_tWomanID, "Es demasiado pronto para pensar en esas cosas.");

            // A party of only GAL gets the feminine plural; any other party gets the masculine
            // one.
            if (_tHelper.IsGalOnly)
            {
                _tHelper.ActorTalk(_tWomanID, "Deben estar muy cansadas...");
            }
            else
            {
                _tHelper.ActorTalk(_tWomanID, "Deben estar muy cansados...");
            }
            
            _tHelper.ActorTalk(_tWomanID, "¿Por qué no pasan aquí la noche?");

            _tHelper.MusicalEvent("end");

            // StartLeaveCamera starts the vertical leave move in Update. At velocity 0.125 the
            // eased value needs about 8 seconds to reach 1, which overlaps the slow fade and the
            // end of the stage.
            _tHelper.Do(StartLeaveCamera);

            _tHelper.FadeOutSlow();
            _tHelper.EndStage();
        }

        /// <summary>
        /// Builds the STAY_NIGHT script. Groups 2 and 3 start hidden and are revealed later by Do
        /// steps, each placed while the screen is faded. The destination is set with
        /// Commands.TransitionFade.
        /// </summary>
        private void DoStayNightIntro()
        {
            GameField.Inst.Background.GroupControls[2].Visible = false;
            GameField.Inst.Background.GroupControls[3].Visible = false;

            Helper _tHelper = new Helper();

            _tHelper.SetFinalDestination("mysterious_village_4", Commands.TransitionFade);

            if (_tHelper.IsThreePlayers)
            {
                _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MASTER, _tHelper.MINOTAUR);
            }
            else if (_tHelper.IsOnlyTwoPlayers)
            {
                if (_tHelper.IsMinotaurAndGalOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, null, _tHelper.MINOTAUR);
                }
                else if (_tHelper.IsMinotaurAndMasterOnly)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.MASTER, null, _tHelper.MINOTAUR);
                }
                else if (_tHelper.IsGalAndMaster)
                {
                    _tHelper.RehubicateStartPositions(_tHelper.GAL, _tHelper.MASTER, null);
                }
            }

            // Spawn the slave girl
            string _tGirlID = "girl";
            _tHelper.SpawnNpc(_tGirlID, "slavegirl", "stand", true, 0.65f, 0f, 0.5f);

            _tHelper.MusicalEvent("start");

            _tHelper.Wait(2f);

            _tHelper.ActorTalk(_tGirlID, "Aún no puedo creer que estemos a salvo.");
            _tHelper.ActorFaceLeft(_tGirlID);

            // Single-player dialogue branches by character; its fallback only has P1 reply.
            // Multiplayer dialogue runs in the else branch and splits on whether MINOTAUR is
            // present.
            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorTalk(_tGirlID, "Fue increíble como me salvaste.");

                _tHelper.PlayerTalk(_tHelper.GAL, "No fue nada.");
                _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Solo hice lo que debía hacer.");
                _tHelper.PlayerTalk(_tHelper.MASTER, "Gajes del oficio...");
                _tHelper.ActorTalk(_tGirlID, "En aquel momento... cuando el general me amenazaba con su cuchillo...");
                _tHelper.ActorTalk(_tGirlID, "Estaba segura que iba a morir... ¿sabes?");
                _tHelper.ActorTalk(_tGirlID, "Pero de repente, llegaste tú y me salvaste...");

                if (_tHelper.IsGalOnly)
                {
                    _tHelper.ActorTalk(_tGirlID, "Aún no entiendo... ¿Cómo haces para ser tan fuerte?");
                    _tHelper.ActorTalk(_tGirlID, "Me refiero a que... éres como yo y las otras... ¿cierto?");
                    _tHelper.ActorTalk(_tGirlID, "Osea... ¿Tú también fuiste criada por ellos?");

                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.PROUD);
                    _tHelper.PlayerTalk(_tHelper.GAL, "Es una larga historia.");
                    _tHelper.PlayerTalk(_tHelper.GAL, "Digamos que... cuando ellos me capturaron, yo ya no era una niña.");
                    _tHelper.ActorTalk(_tGirlID, "Acaso... ¿tú eras la chica elegida como regalo para el líder?");
                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.DRAMATIC);
                    _tHelper.PlayerTalk(_tHelper.GAL, "... Sí...");
                    _tHelper.PlayerTalk(_tHelper.GAL, "Irónicamente, parece que ellos ven algo especial en las chicas criadas en libertad.");
                    _tHelper.ActorTalk(_tGirlID, "Eso... es horrible.");
                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.PROUD);
                    _tHelper.PlayerTalk(_tHelper.GAL, "Ya no importa... Aprovechemos este momento para descansar.");
                    _tHelper.ActorTalk(_tGirlID, "... Tienes razón...");
                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.TIRED);
                    _tHelper.PlayerTalk(_tHelper.GAL, "Toda esta locura, pronto terminará... ya lo verás.");
                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.LIEDOWN);

                    _tHelper.Wait(2f);
                    _tHelper.ActorFaceRight(_tGirlID);
                    _tHelper.ActorTalk(_tGirlID, "...");
                    _tHelper.ActorTalk(_tGirlID, "Eso espero...");
                }
                else if (_tHelper.IsMinotaurOnly)
                {
                    _tHelper.ActorTalk(_tGirlID, "Jamás creí que vería a un mutante haciendo algo así.");
                    _tHelper.ActorTalk(_tGirlID, "Había visto a muchos pelear entre sí...");
                    _tHelper.ActorTalk(_tGirlID, "Pero jamás para salvar a una persona...");
                    _tHelper.ActorTalk(_tGirlID, "No sé como puedo agradecértelo.");

                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "No tienes que hacerlo.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "No es justo por lo que están pasando ustedes, solo por su condición de humanos.");
                    _tHelper.ActorTalk(_tGirlID, "...");
                    _tHelper.ActorTalk(_tGirlID, "Y... ¿si lo fuera?");
                    _tHelper.ActorTalk(_tGirlID, "Siempre me han dicho... que antes, era la humanidad quien dominaba a los animales.");
                    _tHelper.ActorTalk(_tGirlID, "Que esto... no es más que una venganza por lo que hicimos los humanos.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Lo que hicieron los humanos en el pasado no es lo importante.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Tú no eres culpable de eso.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Incluso, si llevásemos la culpa de nuestros ancestros...");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Tanto humanos como mutantes, seríamos culpables de algo.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "La venganza debe acabar... solo sufren inoncentes, por los pecados de quienes ya ni siquiera existen.");
                    _tHelper.ActorTalk(_tGirlID, "...");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Deberíamos descansar... ha sido un largo día.");
                    _tHelper.ActorTalk(_tGirlID, "Tienes razón...");
                }
                else if (_tHelper.IsMasterOnly)
                {
                    _tHelper.ActorTalk(_tGirlID, "Pasó todo tan deprisa...");
                    _tHelper.ActorTalk(_tGirlID, "Sinceramente... cuando el depósito se incendió... pensé que escaparías con los demás.");
                    _tHelper.ActorTalk(_tGirlID, "Pero no lo hiciste...");
                    _tHelper.ActorTalk(_tGirlID, "...");

                    _tHelper.PlayerTalk(_tHelper.MASTER, "...");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Esta pesadilla... pronto terminará.");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Para todos...");

                    // The girl walks up to MASTER with an offset of 32. Each wait keeps the next
                    // lines until that walk ends.
                    _tHelper.ActorWalkAgainstPlayer(_tGirlID, _tHelper.MASTER, 32, 0, -1);
                    _tHelper.WaitUntilActorReady(_tGirlID);

                    _tHelper.ActorTalk(_tGirlID, "Yo solo quería... darte las gracias... por protegerme.");

                    _tHelper.PlayerWalkRelative(_tHelper.MASTER, -32, -16, -1);
                    _tHelper.WaitUntilPlayerReady(_tHelper.MASTER);

                    _tHelper.PlayerTalk(_tHelper.MASTER, "Solo hice lo que tenía que hacer.");
                    _tHelper.ActorTalk(_tGirlID, "Ni siquiera... sé tu nombre...");

                    _tHelper.PlayerTalk(_tHelper.MASTER, "Norris...");

                    _tHelper.PlayerFaceRight(_tHelper.MASTER);

                    _tHelper.PlayerTalk(_tHelper.MASTER, "F.Norris... ¿y tú...?");
                    _tHelper.ActorTalk(_tGirlID, "Jennifer...");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Descansemos esta noche Jennifer...");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Aún no sabemos que sorpresas nos traerá el día de mañana.");
                    _tHelper.ActorTalk(_tGirlID, "...");
                    _tHelper.ActorTalk(_tGirlID, "Tienes razón.");

                    // This branch lays the girl down during its own slow fade and starts the rain
                    // music. It then falls through to the shared ending below, which sets the
                    // lying pose and fires start_rain again.
                    _tHelper.FadeOutSlow();
                    _tHelper.MusicalEvent("start_rain");
                    _tHelper.ActorAct(_tGirlID, Constants.ACT_ANIM.LIEDOWN_FIXED);
                    _tHelper.ActorAnimate(_tGirlID, "lying_front");
                    _tHelper.PlayerWalkAgainstActor(_tHelper.MASTER, _tGirlID, 0, -8, 1);
                    _tHelper.WaitUntilPlayerReady(_tHelper.MASTER);

                    _tHelper.PlayerAct(_tHelper.MASTER, Constants.ACT_ANIM.TIRED);
                    _tHelper.FadeInSlow();
                    _tHelper.Wait(1f);

                    _tHelper.PlayerTalk(_tHelper.MASTER, "~Te pareces... tanto a ella...");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "~Espero que pronto puedas vivir una vida feliz... Jennifer...");

                    _tHelper.FadeOutSlow();

                    // MASTER is moved to a screen zone facing right before the shared ending,
                    // which every branch reaches.
                    _tHelper.PlayerWarpToScreenZone(_tHelper.MASTER, 0.3f, 0.1f, DorteRia.FacingDirection.RIGHT);
                }
                else
                {
                    _tHelper.PlayerTalk(_tHelper.P1, "...");
                }
            }
            else
            {
                _tHelper.ActorTalk(_tGirlID, "Fue increíble como me salvaron.");
                _tHelper.ActorTalk(_tGirlID, "En aquel momento... cuando el general me amenazaba con su cuchillo...");
                _tHelper.ActorTalk(_tGirlID, "Estaba segura que iba a morir... ¿saben?");
                _tHelper.ActorTalk(_tGirlID, "Pero de repente, llegaron ustedes y me salvaron...");
                _tHelper.ActorTalk(_tGirlID, "No sé como agradecerles...");

                _tHelper.PlayerTalk(_tHelper.MINOTAUR, "No tienes que hacerlo.");
                _tHelper.PlayerTalk(_tHelper.GAL, "No fue nada.");
                _tHelper.PlayerTalk(_tHelper.MASTER, "Son gajes del oficio.");

                _tHelper.ActorTalk(_tGirlID, "¿Creen... que podamos adaptarnos a vivir aquí?");

                if (_tHelper.IsMinotaurThere)
                {
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Sin duda que ustedes podrán... pero yo tengo que seguir mi camino.");
                    _tHelper.ActorTalk(_tGirlID, "?");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Lo siento, pero tengo que acabar con el líder.");
                    _tHelper.PlayerTalk(_tHelper.MINOTAUR, "Mañana al amanecer continuaré...");

                    _tHelper.PlayerFaceBetween(_tHelper.GAL, _tHelper.MINOTAUR, true);
                    _tHelper.PlayerTalk(_tHelper.GAL, "Yo te sigo...");

                    _tHelper.PlayerFaceBetween(_tHelper.MASTER, _tHelper.MINOTAUR, true);
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Cuenta conmigo para eso.");
                }
                else
                {
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Ustedes se adaptarán bien aquí, yo seguiré mi camino.");

                    _tHelper.PlayerFaceBetween(_tHelper.MASTER, _tHelper.GAL, true);
                    _tHelper.PlayerTalk(_tHelper.GAL, "Ni lo sueñes viejo...");
                    _tHelper.PlayerTalk(_tHelper.GAL, "No tengo intenciones de quedarme aquí.");
                    _tHelper.PlayerTalk(_tHelper.GAL, "Mis puños tienen un asunto pendiente con el líder.");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Bueno... ya somos dos.");
                }

                // All three characters are turned right, whoever is present, before the girl's
                // closing lines.
                _tHelper.PlayerFaceRight(_tHelper.GAL);
                _tHelper.PlayerFaceRight(_tHelper.MINOTAUR);
                _tHelper.PlayerFaceRight(_tHelper.MASTER);

                _tHelper.ActorTalk(_tGirlID, "Entonces... ¿ninguno de ustedes se quedará aquí?");
                _tHelper.ActorTalk(_tGirlID, "...");
                _tHelper.ActorTalk(_tGirlID, "Por favor... cuídense.");
                _tHelper.ActorTalk(_tGirlID, "Yo les prometo que daré lo mejor de mí aquí...");

                // These calls pass null as the third candidate, so MASTER is never offered as a
                // speaker for these lines.
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.GAL, _tHelper.MINOTAUR, null), "No te preocupes, estaremos bien.");
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.MINOTAUR, _tHelper.GAL, null), "Mejor aprovechemos este momento para descansar.");
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.MINOTAUR, _tHelper.GAL, null), "Hoy hemos tenido un día agotador.");
                _tHelper.ActorTalk(_tGirlID, "Tienes razón.");
            }

            // The ending shared by every party: players and girl are set lying down while the
            // screen is faded out.
            _tHelper.FadeOut();

            _tHelper.PlayerAct(_tHelper.P1, Constants.ACT_ANIM.LIEDOWN_FIXED);
            
            _tHelper.PlayerAct(_tHelper.P2, Constants.ACT_ANIM.LIEDOWN_FIXED);
            _tHelper.PlayerAct(_tHelper.P3, Constants.ACT_ANIM.LIEDOWN_FIXED);

            _tHelper.ActorAct(_tGirlID, Constants.ACT_ANIM.LIEDOWN_FIXED);
            _tHelper.ActorFaceLeft(_tGirlID);
            _tHelper.ActorAnimate(_tGirlID, "lying_front");

            _tHelper.MusicalEvent("start_rain");

            // Revealed through Do so the change lands at this step, after FadeOut and before
            // FadeInSlow.
            _tHelper.Do(new System.Action(() => {
                GameField.Inst.Background.GroupControls[2].Visible = true;
            }));

            _tHelper.Wait(0.5f);

            _tHelper.FadeInSlow();

            _tHelper.Wait(4f);

            _tHelper.FadeOutSlow();

            _tHelper.MusicalEvent("before_girl_scream");

            _tHelper.Wait(2f);

            // The scream plays while the screen is faded out. The players are stood up and the
            // girl is destroyed before the next FadeIn, so she is gone when the screen returns.
            _tHelper.SoundPlay(Assets.VOICE_GIRL_SCREAM);

            _tHelper.PlayerRequestState(_tHelper.P1, "stand");
            _tHelper.PlayerRequestState(_tHelper.P2, "stand");
            _tHelper.PlayerRequestState(_tHelper.P3, "stand");
            _tHelper.ActorDestroy(_tGirlID);

            _tHelper.Wait(2f);

            // Group 3 becomes visible here, before FadeIn. Update never sets its visibility for
            // STAY_NIGHT.
            _tHelper.Do(new System.Action(() => {
                GameField.Inst.Background.GroupControls[3].Visible = true;
            }));

            _tHelper.FadeIn();
            _tHelper.Wait(0.5f);

            _tHelper.PlayerTalk(_tHelper.P1, "^!?");

            // Every player walks 200 units while the music ends and EndStage runs. The same true
            // flag is passed for each of them.
            _tHelper.PlayerWalkRelative(_tHelper.P1, 200, 0, 0, true);
            _tHelper.PlayerWalkRelative(_tHelper.P2, 200, 0, 0, true);
            _tHelper.PlayerWalkRelative(_tHelper.P3, 200, 0, 0, true);

            _tHelper.Wait(0.5f);
            _tHelper.MusicalEvent("end");
            _tHelper.EndStage();
        }

        /// <summary>
        /// Builds the NEXT_DAY intro. Before the script starts, it sets the X pan to 160 at
        /// velocity 1, activates the story event, installs the water floor effect and turns off GO
        /// animation.
        /// </summary>
        private void DoNextDayIntro()
        {
            mCameraOffsetXAmount = 160;
            mCameraOffsetXVel = 1f;

            GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.FIRST_GIRL_TRAGIC_DEAD);
            GameField.Inst.ExtraEffectProvider = Commands.MakeFloorEffectOnWaterSurface;
            StagePlayer.Inst.EnabledGOAnimation = false;

            Helper _tHelper = new Helper();

            // Locked here and unlocked near the end of this script, so no new entries come in
            // during the cutscene.
            _tHelper.NewEntriesLock();

            string _tWomanID = "woman";
            _tHelper.SpawnActorNonParticipative(_tWomanID, "woman", "stand", true, -1f, 0f, 0f, WOMAN_SKIN);
            _tHelper.ActorWarpToCustomSpot(_tWomanID, 0, 0, 0, 0);

            string _tManID = "man";
            _tHelper.SpawnActorNonParticipative(_tManID, "man", "stand", true, -1f, 0f, 0f, MAN_SKIN);
            _tHelper.ActorWarpToCustomSpot(_tManID, 0, -32, 16, 0);

            // The corpse is placed at the first custom spot with index 1. The players walk to that
            // same spot below, and DoNextDayBoss reuses it for the flies effect and the final
            // warps.
            _tHelper.CreateCorpse(Constants.CHARACTER_TYPE.SLAVEGIRL, 0, StagePlayer.Inst.GetFirstCustomSpot(1), true, 
            "lying_front_funny");

            _tHelper.MusicalEvent("start");

            _tHelper.Wait(1f);
            _tHelper.WaitUntilAllPlayersReady();

            _tHelper.PlayerTalk(_tHelper.P1, "¿¡Pero qué!?");

            _tHelper.PlayerFaceLeft(_tHelper.P1);
            _tHelper.PlayerFaceLeft(_tHelper.P2);
            _tHelper.PlayerFaceLeft(_tHelper.P3);

            _tHelper.PlayerTalk(_tHelper.P1, "¿¡Qué está pasando aquí!?");

            _tHelper.ActorAct(_tWomanID, Constants.ACT_ANIM.SAD);

            _tHelper.ActorTalk(_tWomanID, "...");

            _tHelper.ActorLeaveScreen(_tManID, false);
            _tHelper.MusicalEvent("bad_news");

            _tHelper.ActorTalk(_tWomanID, "Lo... siento...");
            _tHelper.ActorTalk(_tWomanID, "No teníamos otra opción...");

            _tHelper.PlayerFaceRight(_tHelper.P1);
            _tHelper.PlayerFaceRight(_tHelper.P2);
            _tHelper.PlayerFaceRight(_tHelper.P3);

            _tHelper.PlayerTalk(_tHelper.P1, "^!!!");

            _tHelper.MusicalEvent("run_to_body");

            // The players spread around spot 1: P1 at 0,-2, P2 at 48,-8 and P3 at -48,16. Only P1
            // is waited for before the checking animation.
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P1, 1, 0, -2, 1, true);
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P2, 1, 48, -8, -1, true);
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P3, 1, -48, 16, 1, true);

            _tHelper.WaitUntilPlayerReady(_tHelper.P1);

            _tHelper.PlayerAct(_tHelper.P1, Constants.ACT_ANIM.CHECKING_GROUND);

            _tHelper.MusicalEvent("dead_body");

            if (_tHelper.IsMasterOnly)
            {
                _tHelper.PlayerTalk(_tHelper.MASTER, "¡Jennifer!");
            }

            _tHelper.PlayerTalk(_tHelper.P1, ".|.|.");
            _tHelper.PlayerTalk(_tHelper.P1, "Está... muerta...");

            _tHelper.PlayerAct(_tHelper.P1, Constants.ACT_ANIM.DRAMATIC);

            _tHelper.Wait(1f);

            // Adds one extra second when P1 is GAL, making two seconds of pause after DRAMATIC.
            if (_tHelper.P1 == _tHelper.GAL)
            {
                _tHelper.Wait(1f);
            }

            string _tBossID = "boss";
            _tHelper.SpawnEnemy(_tBossID, "colonel", "stand", false, 1.1f, 0f, 0.5f);

            // P2 and P3 turn toward the boss while P1 stays at the body.
            _tHelper.PlayerFaceAnother(_tHelper.P2, _tBossID, true);
            _tHelper.PlayerFaceAnother(_tHelper.P3, _tBossID, true);

            _tHelper.ActorWalkToCustomSpot(_tBossID, 1, 128, 0, -1, true);
            _tHelper.WaitUntilActorReady(_tBossID);

            _tHelper.ActorTalk(_tBossID, "¿Creyeron que podrían escapar después de lo que hicieron en el depósito?");

            _tHelper.PlayerTalk(_tHelper.P1, "Ella... no tenía la culpa de eso.");

            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorTalk(_tBossID, "No deberías preopcuparte por esta simple mujerzuela...");
                _tHelper.ActorTalk(_tBossID, "^¡Ya que pronto te reunirás con ella!");
            }
            else
            {
                _tHelper.ActorTalk(_tBossID, "No deberían preocuparse por esta simple mujerzuela...");
                _tHelper.ActorTalk(_tBossID, "^¡Pronto se reunirán con ella!");
            }

            _tHelper.PlayerTalk(_tHelper.P1, "Pensé... que tenían un tratado de paz con esta aldea.");

            _tHelper.SoundPlay(Assets.VOICE_HE_HE_HE_1);
            _tHelper.ActorTalk(_tBossID, "Y lo tenemos... siempre y cuando...");
            _tHelper.ActorTalk(_tBossID, "Nos entreguen a desertores como ustedes.");

            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorAct(_tBossID, Constants.ACT_ANIM.CHALLENGE);

                if (_tHelper.IsGalOnly)
                {
                    _tHelper.ActorTalk(_tBossID, "^¡Mátenla a ella también!", true, false);
                }
                else
                {
                    _tHelper.ActorTalk(_tBossID, "^¡Mátenlo a él también!", true, false);
                }
            }
            else
            {
                _tHelper.ActorAct(_tBossID, Constants.ACT_ANIM.CHALLENGE);
                _tHelper.ActorTalk(_tBossID, "^¡Acaben con ellos!", true, false);
            }

            // Three entries are spawned with indices 2, 3 and 4. They get null ids, so no later
            // step refers to them.
            _tHelper.SpawnEnemyEntry(null, "PUGICAT_FAST", "entry:jump_on", false, 2);
            _tHelper.SpawnEnemyEntry(null, "PUGICAT_NORMAL", "entry:jump_on", true, 3);
            _tHelper.SpawnEnemyEntry(null, "RAT_FAST", "entry:jump_on", true, 4);

            _tHelper.Wait(3f);

            // The boss walks 200 units off and is destroyed together with both villagers. None of
            // the cutscene actors remain when the fight begins.
            _tHelper.ActorWalkRelative(_tBossID, 200, 0, 0, true);
            _tHelper.WaitUntilActorReady(_tBossID);
            _tHelper.ActorDestroy(_tBossID);
            _tHelper.ActorDestroy(_tWomanID);
            _tHelper.ActorDestroy(_tManID);

            // In order: P1 is stood up, entries are unlocked, passive mode ends, each player's
            // hyper mode timer starts, the stage title shows, and the script ends.
            _tHelper.PlayerRequestState(_tHelper.P1, "stand");
            _tHelper.NewEntriesUnlock();
            _tHelper.PassiveModeDisable();
            _tHelper.PlayerDoSomething(_tHelper.P1, BeatEmUpGame.Data.Code.StartHyperModeTimer);
            _tHelper.PlayerDoSomething(_tHelper.P2, BeatEmUpGame.Data.Code.StartHyperModeTimer);
            _tHelper.PlayerDoSomething(_tHelper.P3, BeatEmUpGame.Data.Code.StartHyperModeTimer);
            _tHelper.ShowStageTitle(false);
            _tHelper.End();
        }

        /// <summary>
        /// Toggles groups 1 and 2 rather than setting them, so the result depends on their current
        /// state. Initialize calls it once, after InitializeVisualGroups.
        /// </summary>
        public void SwitchNight()
        {
            GameField.Inst.Background.GroupControls[1].Visible = !GameField.Inst.Background.GroupControls[1].Visible;
            GameField.Inst.Background.GroupControls[2].Visible = !GameField.Inst.Background.GroupControls[2].Visible;
        }

        /// <summary>
        /// Toggles group 3 only. Like SwitchNight, it depends on the prior state.
        /// </summary>
        public void SwitchRain()
        {
            GameField.Inst.Background.GroupControls[3].Visible = !GameField.Inst.Background.GroupControls[3].Visible;
        }

        /// <summary>
        /// Called only through Do steps, so the flag changes at its point in the script rather than
        /// when the script is built.
        /// </summary>
        void EnableOffsetX()
        {
            mCameraOffsetXEnabled = true;
        }

        void DisableOffsetX()
        {
            mCameraOffsetXEnabled = false;
        }

        /// <summary>
        /// Sets the flag and the velocity together. Update scales the step by
        /// mStartLeavingCameraVel, which starts at 0, so the flag alone would not move the camera.
        /// </summary>
        void StartLeaveCamera()
        {
            mStartLeavingCameraEnabled = true;
            mStartLeavingCameraVel = 0.125f;
        }

        /// <summary>
        /// Runs every frame. Both camera offsets are reset to 0 first, so every term below is
        /// rebuilt from state instead of piling up across frames.
        /// </summary>
        public override void Update(float aDelta)
        {
            mTime += aDelta;

            GameField.Inst.CameraOffsetX = 0;
            GameField.Inst.CameraOffsetY = 0;

            if (mCurrentEvent == EVENT.BEFORE_ARRIVING)
            {
                // BEFORE_ARRIVING only: two timed moves from mTime. X uses the span 0 to 7 and Y
                // uses 0 to 4, both eased with EaseOutQuad and rounded to whole units.
                GameField.Inst.CameraOffsetX += MathBasics.Round(MathBasics.Median(256, 0, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mTime, 0, 7))));
                GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(64, 0, Interpolation.EaseOutQuad(MathBasics.GetValuePortion(mTime, 0, 4))));
            }
            else
            {
                // ARRIVING and STAY_NIGHT each add one timed vertical move. NEXT_DAY adds none
                // here.
                if (mCurrentEvent == EVENT.ARRIVING)
                {
                    // The span handed to GetValuePortion starts at 0.75, and Median receives -256
                    // and 0 as its bounds.
                    GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(-256, 0, Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mTime, 0.75f, 6))));
                }
                else if (mCurrentEvent == EVENT.STAY_NIGHT)
                {
                    GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(-64, 0, Interpolation.EaseInOutQuad(MathBasics.GetValuePortion(mTime, 0, 2))));
                }

                // The leave move is added on top of the timed Y move. MoveValue gets a target of 1
                // while the flag is on and 0 otherwise. At 60 frames a second and velocity 0.125,
                // the step is about 0.0021 per frame.
                mStartLeavingCameraValue = MathBasics.MoveValue(mStartLeavingCameraValue, mStartLeavingCameraEnabled ? 1f : 0f, aDelta * mStartLeavingCameraVel);
                GameField.Inst.CameraOffsetY += MathBasics.Round(MathBasics.Median(0, -256, Interpolation.EaseInOutQuad(mStartLeavingCameraValue)));

                // X uses plain assignment, replacing the value set at the top. With velocity 0.5
                // and aDelta of 1/60, each frame steps about 0.0083.
                mCameraOffsetXValue = MathBasics.MoveValue(mCameraOffsetXValue, mCameraOffsetXEnabled ? 1f : 0f, aDelta * mCameraOffsetXVel);
                GameField.Inst.CameraOffsetX = MathBasics.Round(MathBasics.Median(0, mCameraOffsetXAmount, Interpolation.EaseInOutQuad(mCameraOffsetXValue)));
            }
            // Only NEXT_DAY creates a storm, so this call is skipped for the other events.
            if (mStorm != null)
            {
                mStorm.Update(aDelta);
            }

            if (mCurrentEvent == EVENT.STAY_NIGHT)
            {
                // Pulses group 1 alpha between 0.8 and 1.0. mTime is wrapped at 6.2831855 before
                // scaling. Since 16 times that span is a whole number of sine periods, the wrap
                // leaves the wave continuous.
                GameField.Inst.Background.GroupControls[1].Alpha = 0.9f + MathBasics.Sin((mTime % 6.2831855f) * 16) * 0.1f;
            }

            if (mCurrentEvent == EVENT.ARRIVING)
            {
                // Alpha is the camera Y portion between -64 and -256 times a pulse from 0 to 1
                // (0.5 + 0.5·sin). It reads the CameraOffsetY computed above, so it must stay
                // after the offset code.
                GameField.Inst.Background.GroupControls[15].Alpha = MathBasics.GetValuePortion(GameField.Inst.CameraOffsetY, -64, -256) *
                    (0.5f + MathBasics.Sin((mTime % 6.2831855f) * 128) * 0.5f);
            }
            else if (mCurrentEvent == EVENT.NEXT_DAY)
            {
                // NEXT_DAY hides group 15 every frame instead of fading it.
                GameField.Inst.Background.GroupControls[15].Visible = false;
            }
        }

        /// <summary>
        /// Call this when the camera reaches certain position.
        /// </summary>
        /// <param name="aIndex"> Index of the event to execute. </param>
        public override void PerformEvent(int aIndex)
        {
            // Only index 0 during NEXT_DAY starts the boss script. Any other index or event does
            // nothing.
            if ((mCurrentEvent == EVENT.NEXT_DAY) && (aIndex == 0))
            {
                DoNextDayBoss();
            }
        }

        /// <summary>
        /// Builds the boss script. It locks entries, waits until no enemies remain, enters passive
        /// mode, walks the players to spot 5 and spawns the boss at entry 5. After the fight it
        /// stages the aftermath around spot 1 and ends the stage toward dark_forest_rainy.
        /// </summary>
        void DoNextDayBoss()
        {
            Helper _tHelper = new Helper();

            _tHelper.SetFinalDestination("dark_forest_rainy");
            _tHelper.NewEntriesLock();
            _tHelper.WaitUntilNoEnemies();
            _tHelper.WaitBeforeEnterPassiveMode();
            _tHelper.PassiveModeEnable();

            _tHelper.WaitUntilAllActorsReady();

            // Players line up at spot 5, 48 units apart in X (-200, -248, -296) and staggered in Y
            // (0, 16, -16).
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P1, 5, -200, 0, 1, false);
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P2, 5, -248, 16, 1, false);
            _tHelper.PlayerWalkToCustomSpot(_tHelper.P3, 5, -296, -16, 1, false);
            _tHelper.WaitUntilAllPlayersReady();


            string _tBossID = "boss";
            _tHelper.SpawnEnemyEntry(_tBossID, "COLONEL_NORMAL", "entry:jump_on", false, 5);  
            // The flags are set right after the spawn step, before the wait for the boss to be
            // ready and the dialogue.
            _tHelper.ActorFlagEnable(_tBossID, "_something_to_do");
            _tHelper.ActorFlagEnable(_tBossID, "_keep_corpse");
            _tHelper.ActorFlagEnable(_tBossID, "_ai_tough");  

            _tHelper.WaitUntilActorReady(_tBossID);
            
            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorTalk(_tBossID, "Ahora entiendo porqué mi estúpido hermano no fue capaz de acabar contigo.");

                if (_tHelper.IsGalOnly)
                {
                    _tHelper.ActorTalk(_tBossID, "No eres una chica ordinaria...");

                    _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.CHALLENGE);
                    _tHelper.Wait(0.5f);
                    _tHelper.PlayerTalk(_tHelper.GAL, "¡Déjate de charlas y pelea, cobarde!");
                }
                else if (_tHelper.IsMasterOnly)
                {
                    _tHelper.ActorTalk(_tBossID, "Tú realmente dominas la técnica secreta...");
                    _tHelper.PlayerTalk(_tHelper.MASTER, "Lo suficiente como para acabar con ustedes.");
                    _tHelper.ActorTalk(_tBossID, "Grrr...");
                    _tHelper.ActorTalk(_tBossID, "^¡Prepárate a morir!");
                }
                else
                {
                    _tHelper.ActorTalk(_tBossID, "Parece que tendré que acabar contigo personalmente.");

                    _tHelper.PlayerTalk(_tHelper.P1, "¿Así que eres el hermano de aquel general?");
                    _tHelper.PlayerTalk(_tHelper.P1, "^¡Te enviaré junto con él ahora mismo!");
                }
            }
            else
            {
                _tHelper.ActorTalk(_tBossID, "Ya veo porqué mi estúpido hermano no fue capaz de vencerlos.");
                _tHelper.ActorTalk(_tBossID, "^¡Prepárense para morir!");
            }

            _tHelper.PlayerRequestState(_tHelper.P1, "stand");
            _tHelper.PlayerRequestState(_tHelper.P2, "stand");
            _tHelper.PlayerRequestState(_tHelper.P3, "stand");

            // The boss's life is raised and it is registered as boss before passive mode ends, so
            // the fight starts with the boosted amount.
            _tHelper.ActorIncrementLifeByCharacterAmount(_tBossID, 100);
            _tHelper.ActorRegisterAsBoss(_tBossID);
            _tHelper.PassiveModeDisable();

            // Entries stay locked until the boss passes the 0.75 threshold given to
            // WaitUntilActorLoseEnergy; only then can new entries come in.
            _tHelper.WaitUntilActorLoseEnergy(_tBossID, 0.75f);
            _tHelper.NewEntriesUnlock();

            _tHelper.WaitUntilActorDead(_tBossID);
            _tHelper.WinBossBattle(false);
            _tHelper.ShowStageClear(false);

            // After the win, each player steps 32 units away from the boss before the closing
            // exchange.
            _tHelper.PlayerMoveAwayFromOther(_tHelper.P1, _tBossID, 32);
            _tHelper.PlayerMoveAwayFromOther(_tHelper.P2, _tBossID, 32);
            _tHelper.PlayerMoveAwayFromOther(_tHelper.P3, _tBossID, 32);

            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorTalk(_tBossID, "^¡Espera!", true, false);
            }
            else
            {
                _tHelper.ActorTalk(_tBossID, "^¡Esperen!", true, false);
            }
            _tHelper.Wait(0.5f);

            _tHelper.PlayerFaceAnother(_tHelper.P1, _tBossID, true);
            _tHelper.PlayerFaceAnother(_tHelper.P2, _tBossID, true);
            _tHelper.PlayerFaceAnother(_tHelper.P3, _tBossID, true);

            if (_tHelper.IsOnlyOnePlayer)
            {
                _tHelper.ActorTalk(_tBossID, "¡Aún no he acabado contigo!");
            }
            else
            {
                _tHelper.ActorTalk(_tBossID, "¡Aún no he acabado con ustedes!");
            }

            // MASTER is named as the speaker for these lines regardless of who is in the party.
            _tHelper.PlayerTalk(_tHelper.MASTER, "No tiene sentido que sigas hablando.");

            _tHelper.PlayerFaceAnother(_tHelper.MASTER, _tBossID, false);

            _tHelper.PlayerTalk(_tHelper.MASTER, "Tú... ya estás muerto...");
            
            // The dead animation waits until the boss is lying down. ActorDestroy comes only after
            // the slow fade out.
            _tHelper.WaitUntilActorDeadLiedown(_tBossID);
            _tHelper.ActorAnimate(_tBossID, "dead");

            _tHelper.Wait(1f);
            
            _tHelper.SoundPlay(Assets.VOICE_DEAD2);

            _tHelper.Wait(0.75f);

            _tHelper.SoundPlay(Assets.VOICE_MAN_PUNCHED_05);

            _tHelper.FadeOutSlow();

            _tHelper.ActorDestroy(_tBossID);

            // The flies effect is placed at custom spot 1, where DoNextDayIntro left the corpse.
            _tHelper.EffectCreateAnimEffect("flyes", StagePlayer.Inst.GetFirstCustomSpot(1), 0, -16, 4, true, false);

            // Limits are lifted before the warps to spot 1.
            _tHelper.PlayerIgnoreLimits(_tHelper.P1);
            _tHelper.PlayerIgnoreLimits(_tHelper.P2);
            _tHelper.PlayerIgnoreLimits(_tHelper.P3);

            // With only MASTER or only MINOTAUR, P1 warps to the spot with an X offset of 0;
            // otherwise P1 goes to -48. P2 and P3 go to 48 and -96.
            if (_tHelper.IsMasterOnly || _tHelper.IsMinotaurOnly)
            {
                _tHelper.PlayerWarpToCustomSpot(_tHelper.P1, 1, 0, -4, 1);
            }
            else
            {
                _tHelper.PlayerWarpToCustomSpot(_tHelper.P1, 1, -48, -4, 1);
            }
            _tHelper.PlayerWarpToCustomSpot(_tHelper.P2, 1, 48, -8, -1);
            _tHelper.PlayerWarpToCustomSpot(_tHelper.P3, 1, -96, 16, 1);

            _tHelper.Wait(1f);
            
            _tHelper.FadeIn();

            if (_tHelper.IsGalOnly)
            {
                _tHelper.PlayerAct(_tHelper.GAL, Constants.ACT_ANIM.DRAMATIC);
                _tHelper.Wait(2f);
                _tHelper.PlayerTalk(_tHelper.GAL, "~Acabaré con todo esto...");
                _tHelper.PlayerTalk(_tHelper.GAL, "~Aunque sea lo último que haga...");
                _tHelper.PlayerTalk(_tHelper.GAL, "~Te lo prometo...");
            }
            else if (_tHelper.IsMasterOnly)
            {
                _tHelper.PlayerAct(_tHelper.MASTER, Constants.ACT_ANIM.CROUCH);
                _tHelper.Wait(2f);
                _tHelper.PlayerTalk(_tHelper.MASTER, "~Finalmente....");
                _tHelper.PlayerTalk(_tHelper.MASTER, "~Le has dado a mis puños una razón más para seguir luchando.");
                _tHelper.PlayerTalk(_tHelper.MASTER, "~Descansa en paz... Jennifer...");
            }
            else if (_tHelper.IsMinotaurOnly)
            {
                _tHelper.PlayerAct(_tHelper.MINOTAUR, Constants.ACT_ANIM.CROUCH);
                _tHelper.Wait(2f);
                _tHelper.PlayerTalk(_tHelper.MINOTAUR, "~Realmente... no merecías esto pequeña...");
                _tHelper.PlayerTalk(_tHelper.MINOTAUR, "~Ten por seguro que seguiré luchando...");
                _tHelper.PlayerTalk(_tHelper.MINOTAUR, "~Por un mundo donde puedan vivir más personas como tú...");
            }
            else
            {
                // Multiplayer closing lines: the first goes to MINOTAUR or GAL, and the next two
                // go to GAL or MASTER.
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.MINOTAUR, _tHelper.GAL, null), "Ella no mercía esto...");
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.GAL, _tHelper.MASTER, null), "Hay que acabar con el líder...");
                _tHelper.PlayerTalk(_tHelper.GetFirstAvailable(_tHelper.GAL, _tHelper.MASTER, null), "Es la única forma de vengarla.");
            }

            // Same ending as ARRIVING: the leave camera starts alongside the slow fade, then the
            // stage ends.
            _tHelper.Do(StartLeaveCamera);
            _tHelper.FadeOutSlow();
            _tHelper.EndStage();
        }

        /// <summary>
        /// Adds nothing to the base drawing.
        /// </summary>
        public override void CustomDraw(Painter g)
        {
            base.CustomDraw(g);
        }
    }
}
