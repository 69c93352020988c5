/*
 * Runs the refuge stage's scripted scenes. Initialize limits the play area from the stage's first
 * custom spot and then builds one of two cutscenes, chosen by the EVENT given at construction, as
 * a sequence of Helper steps that branch on which characters are playing. The default intro ends
 * by opening a timed decision window. Update counts mHelpTimeOut down while the stage is not
 * passive. A human player passing X 236, or entering escape_attack once the intro has set
 * onlyMaster, starts the help cutscene. Running out of time starts the passive one instead. Both
 * enable passive mode first and end the stage.
 */
using System;

using IxnoNix.Framework.Utils;

using DorteRia;

using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;

namespace BeatEmUpGame.Scripts.StageListeners {

    //###################################################################

    class HumanRefugeListener : StagePlayer.Listener {

        /// <summary>
        /// NONE selects the refuge intro and its decision countdown. BIKES selects the bikes intro,
        /// whose per-frame handler is empty.
        /// </summary>
        public enum EVENT { NONE, BIKES }

        /// <summary>
        /// Time left in the decision window, in the units of Update's aDelta. NormalUpdate
        /// subtracts each frame's delta and clamps the value to 0 when it runs out. DoIntro also
        /// passes the value to the waiting message, so the message and the countdown share the
        /// starting 5 only if nothing has decremented it before that call.
        /// </summary>
        private float mHelpTimeOut = 5f;
        /// <summary>
        /// Set only by DoIntro's lone-master branch. When true, NormalUpdate ignores the X 236
        /// trigger and instead starts the help cutscene when a human player is in the escape_attack
        /// state.
        /// </summary>
        private bool onlyMaster;

        /// <summary>
        /// Fixed at construction. Initialize and Update both switch on it, so one listener never
        /// mixes the two scenes.
        /// </summary>
        private EVENT mEvent;

        /// <summary>
        /// Defaults to NONE, the refuge intro with its help-or-wait decision.
        /// </summary>
        public HumanRefugeListener( EVENT ev = EVENT.NONE ) {

            mEvent = ev;
        }

        //-------------------------------------

        public override void Initialize() {

            //Establecemos algunos cortes de area que restringen el avance del jugador.
            StageData.CustomSpot spot = StagePlayer.Inst.GetFirstCustomSpot( 0 );

            // Runs for both events, before either cutscene is built. Only the X and Z of custom
            // spot 0 are used.
            GameField.Inst.SetBorderCut( spot.X, spot.Z, -1 );

            // A value outside the two cases builds no cutscene, but the border cut above still
            // applies.
            switch( mEvent ) {
            
                case EVENT.NONE:
                    DoIntro();
                break;

                case EVENT.BIKES:
                    DoBikesIntro();
                break;

            }
        }

        //-------------------------------------

        private void DoBikesIntro() {

            // Each cutscene makes its own Helper. Conditions read from it, such as
            // IsMinotaurThere, are evaluated once while this method runs, and they pick which
            // steps get issued.
            Helper hh = new Helper();

            // Set before any other step. This scene closes with EndStage, not End.
            hh.SetFinalDestination( "bikes_test", Commands.TransitionPaperQuads );

            // "start" is issued first. "start_late" comes only after WaitUntilAllPlayersReady,
            // followed by a one-second wait.
            hh.MusicalEvent( "start" );

            String nIris = "girl";

            // The first value steps 0.45, 0.55, 0.65 for P1 to P3 and the second is 0.50, 0.30,
            // 0.70, so the three are placed apart. All face left, toward Iris at 0.20.
            hh.PlayerWarpToScreenZone( hh.P1, 0.45f, 0.50f, FacingDirection.LEFT );
            hh.PlayerWarpToScreenZone( hh.P2, 0.55f, 0.30f, FacingDirection.LEFT );
            hh.PlayerWarpToScreenZone( hh.P3, 0.65f, 0.70f, FacingDirection.LEFT );

            // Spawned at 0.20 in the first value, left of every player, and put straight into the
            // crouch act.
            hh.SpawnActorNonParticipative( nIris, "bravegirl", "stand", false, 0.20f, 0f, 0.50f );
            hh.ActorAct( nIris, Constants.ACT_ANIM.CROUCH );

            // The dialogue that follows is held back by WaitUntilAllPlayersReady below.
            hh.MakePlayersEnterFromSide( true, true, 0.75f );

            hh.WaitUntilAllPlayersReady();

			hh.MusicalEvent( "start_late" );

			hh.Wait( 1f );

            // Tested in this order, so at most one apology line is issued. The minotaur takes
            // priority over the gal, and the master speaks only when IsMasterOnly is true.
            if ( hh.IsMinotaurThere ) {

                hh.PlayerTalk( hh.MINOTAUR , "Iris... lo siento..." );

            } else if ( hh.IsGalThere ) {

                hh.PlayerTalk( hh.GAL, "Lo siento pequeña." );

            } else if ( hh.IsMasterOnly ) {

                hh.PlayerTalk( hh.MASTER, "Tal vez, si me hubiese soltado a tiempo, podría haberlos derrotado antes." );
            }

            hh.ActorTalk( nIris, "Ya no importa... debimos haber tomado el camión..." );

            hh.ActorTalk( nIris, "Debimos atacarlos usando el camión antes que ellos nos encontrasen." );

            hh.PlayerTalk( hh.MINOTAUR, "Iris..." );

            hh.ActorTalk( nIris, "Ahora... el camión está destruido, y han muerto casi todos." );

            String nMan = "man";

            // Spawned at 1.1 in the first value, beyond every other placement here, all of which
            // are below 1. He is then walked to 0.85 and waited on before speaking.
            hh.SpawnActorNonParticipative( nMan, "man", "stand", false, 1.1f, 0f, 0.50f, "c3" );
            hh.ActorTalk( nMan, "^¡Iris!", true, false );

            // Short staggered waits turn P1, P2 and P3 toward the man one after another rather
            // than all at once. Iris stands and turns after them.
            hh.Wait( 0.2f );
            hh.PlayerFaceRight( hh.P1 );
            hh.Wait( 0.1f );
            hh.PlayerFaceRight( hh.P2 );
            hh.Wait( 0.1f );
            hh.PlayerFaceRight( hh.P3 );
            hh.Wait( 0.1f );

            hh.ActorAnimate( nIris, "stand" );
            hh.Wait( 0.25f );
            hh.ActorFaceRight( nIris );

            // WaitUntilActorReady holds the man's next lines until his walk to 0.85 is done.
            hh.ActorWalkToScreenZone( nMan, 0.85f, 0.50f );
            hh.WaitUntilActorReady( nMan );

            hh.ActorTalk( nMan, "Aquí ya no estaremos seguros." );
            hh.ActorTalk( nMan, "Parece que se avecinan más desde el horizonte." );

            hh.ActorTalk( nIris, "^!" );
            hh.ActorTalk( nIris, "Si tuviesemos algo con qué distraerlos... podríamos ganar un poco de tiempo." );
            hh.ActorTalk( nMan, "!" );

            // One line per player count: OnlyOnePlayer, then IsOnlyTwoPlayers, and any other case
            // gets the three-bike line.
            if ( hh.OnlyOnePlayer ) {

                hh.ActorTalk( nMan, "Una de las ratas... dejó una moto en la entrada." );

            } else if ( hh.IsOnlyTwoPlayers ) {

                hh.ActorTalk( nMan, "Dos ratas dejaron sus motos en la entrada." );

            } else {

                hh.ActorTalk( nMan, "Tres de las ratas dejaron sus motos en la entrada." );
            }

            // The players turn back left, toward Iris at 0.20, before she proposes taking the
            // bikes.
            hh.PlayerFaceLeft( hh.P1 );
            hh.PlayerFaceLeft( hh.P2 );
            hh.PlayerFaceLeft( hh.P3 );

            // Singular wording for one player, plural otherwise.
            if ( hh.OnlyOnePlayer ) {

                hh.ActorTalk( nIris, "Tal vez podría tomar esa moto... ¡y dispersarlos mientras ustedes escapan!" );
                
            } else {

                hh.ActorTalk( nIris, "Tal vez podríamos tomar esas motos... ¡y dispersarlos para cubrir el escape de demás!" );
            }

            // Same priority as the opening apology: minotaur first, then gal, then a lone master.
            // The inner MoreThanOnePlayer check picks "us" or "me" wording.
            if ( hh.IsMinotaurThere ) {

                if ( hh.MoreThanOnePlayer ) {

                    hh.PlayerTalk( hh.MINOTAUR, "Déjanos a nosotros mejor." );

                } else {
                    
                    hh.PlayerTalk( hh.MINOTAUR, "Déjamelo a mí." );
                }

                hh.PlayerTalk( hh.MINOTAUR, "Tu tienes que escapar junto con los demás." );

                hh.ActorTalk( nIris, "Ricardo..." );

                hh.PlayerTalk( hh.MINOTAUR, "Yo los cubriré mientras ustedes escapan." );

                hh.ActorTalk( nIris, "...De acuerdo... por favor... cuídate." );

                hh.PlayerTalk( hh.MINOTAUR, "No te preocupes, estaré bien." );
                hh.PlayerTalk( hh.MINOTAUR, "Cuídate tú también." );

            } else if ( hh.IsGalThere ) {

                if ( hh.MoreThanOnePlayer ) {

                    hh.PlayerTalk( hh.GAL, "Déjanos a nosotros mejor." );

                } else {
                    
                    hh.PlayerTalk( hh.GAL, "Déjamelo a mí." );
                }

                hh.PlayerTalk( hh.GAL, "Mejor cuida de los demás y escapa de aquí." );
                hh.PlayerTalk( hh.GAL, "Yo los cubriré para que puedan escapar." );

                hh.ActorTalk( nIris, "...De acuerdo... por favor... encuentra a Ricardo por mí." );

                hh.PlayerTalk( hh.GAL, "No te preocupes." );

            } else if ( hh.IsMasterOnly ) {

                hh.PlayerTalk( hh.MASTER, "Déjame a mí." );
                hh.PlayerTalk( hh.MASTER, "Con una moto es suficiente para hacerlos pedazos." );
                hh.PlayerTalk( hh.MASTER, "Yo los cubriré, mientras aprovechen para escapar." );

                hh.ActorTalk( nIris, "De acuerdo... pero... por favor... encuentra a Ricardo por mí." );

                hh.PlayerTalk( hh.MASTER, "Dalo por hecho." );
            }

            // All three leave, and WaitUntilAllPlayersLeaveScreen blocks the following steps. The
            // music end, the fade and EndStage therefore come only after everyone is off screen.
            hh.PlayerLeaveScreen( hh.P1, true );
            hh.PlayerLeaveScreen( hh.P2, true );
            hh.PlayerLeaveScreen( hh.P3, true );
            hh.WaitUntilAllPlayersLeaveScreen();

            hh.MusicalEvent( "end" );

            hh.FadeOut();

            hh.EndStage();
        }

        
        //-------------------------------------

        private void DoIntro() {

            // The scene splits into two large branches on whether the minotaur is present. Both
            // leave Iris as the only actor, at screen zone (0.85, 0.15). The shared tail then
            // freezes team AI, shows the timed decision message and ends with End, leaving
            // NormalUpdate to choose between DoHelpEvent and DoPassiveEvent.
            Helper hh = new Helper();

            // "girl" is also the handle the bikes intro and both decision cutscenes use for the
            // bravegirl actor.
            String nElder = "elder";
            String nWoman = "woman";
            String nMan   = "man";
            String nIris  = "girl";

            // With the minotaur present, start positions get MINOTAUR, MASTER, GAL in that order.
            // Otherwise only GAL and MASTER are passed.
            if ( hh.IsMinotaurThere ) {

                hh.RehubicateStartPositions( hh.MINOTAUR, hh.MASTER, hh.GAL );

            } else {

                hh.RehubicateStartPositions( hh.GAL, hh.MASTER );
            }

            // A lone master gets its own opening music event. Every other line-up uses "start".
            if ( hh.IsMasterOnly ) {

                hh.MusicalEvent( "start_with_only_master" );

            } else {

                hh.MusicalEvent( "start" );
            }

            // A lone master is posed caught instead of lying down. onlyMaster is set through a
            // Helper step rather than assigned here directly. That flag switches NormalUpdate's
            // trigger from crossing X 236 to entering escape_attack.
            if ( hh.IsOnlyOnePlayer && hh.IsMasterThere ) {
                
                hh.PlayerAct( hh.MASTER, Constants.ACT_ANIM.CAUGHT );

                hh.Do( () => onlyMaster = true );

            } else {

                // All three slots are posed lying down. The branches below raise characters later
                // with rise_front, rise or stand requests.
                hh.PlayerAct( hh.P1, Constants.ACT_ANIM.LIEDOWN_FIXED );
                hh.PlayerAct( hh.P2, Constants.ACT_ANIM.LIEDOWN_FIXED );
                hh.PlayerAct( hh.P3, Constants.ACT_ANIM.LIEDOWN_FIXED );
            }

            // Minotaur branch: Iris starts at 0.60 among the villagers, and the minotaur wakes
            // first and tells what happened.
            if ( hh.IsMinotaurThere ) {

                hh.SpawnActorNonParticipative( nIris, "bravegirl", "stand", false, 0.60f, 0f, 0.50f );
                hh.SpawnActorNonParticipative( nMan,  "man",       "stand", false, 0.75f, 0, 0.65f, "c4" );
                hh.SpawnActorNonParticipative( nWoman, "woman",    "stand", false, 0.70f, 0, 0.25f );
                hh.SpawnActorNonParticipative( nElder, "elder",    "stand", false, 0.85f, 0, 0.15f );

                hh.Wait( 1.5f );

                hh.ActorTalk( nIris, "Ricardo...", -12 );

                // The elder's remark follows the line-up: three players first, then gal present,
                // then master present, otherwise the last line.
                if ( hh.IsThreePlayers ) {

                    hh.ActorTalk( nElder, "Tal parece, que pudo rescatar solo a estos dos..." );

                } else if ( hh.IsGalThere ) {

                    hh.ActorTalk( nElder, "Al menos parece que pudo rescatar a esta chica." );
                    hh.ActorTalk( nWoman, "Parece provenir de los criaderos.", -12 );

                } else if ( hh.IsMasterThere ) {

                    hh.ActorTalk( nElder, "¿Acaso... solo pudo rescatar a este hombre?" );
                    hh.ActorTalk( nWoman, "No parece de fiar... se asemeja mucho a los ninjas de la antigua orden.", -12 );
                    hh.ActorFaceAnother( nIris, nWoman );
                    hh.ActorTalk( nIris, "Debemos confiar en Ricardo.", -12 );
                    
                } else {

                    hh.ActorTalk( nElder, "Tal parece, que las cosas no salieron bien." );
                    hh.ActorTalk( nIris, "...", -12 );

                }

                hh.ActorTalk( nMan, "¡Está despertando!", -12 );

                // The minotaur rises before Iris turns toward him and reacts.
                hh.PlayerAnimate( hh.MINOTAUR, "rise_front" );

                hh.ActorFaceToPlayer( nIris, hh.MINOTAUR );
                hh.ActorTalk( nIris, "^!", -12 );

                hh.PlayerTalk( hh.MINOTAUR , "Ugh... mi cabeza..." );
                hh.ActorTalk( nElder, "Por favor Ricardo... cuéntanos qué sucedió." ); 
                hh.PlayerTalk( hh.MINOTAUR , "Yo... lo siento..." );
                hh.PlayerTalk( hh.MINOTAUR , "Las cosas no salieron como lo planeamos." );
                hh.PlayerTalk( hh.MINOTAUR , "Cuando estaba llevando a cabo la misión de rescate..." );
                hh.PlayerTalk( hh.MINOTAUR , "Estalló una bomba..." );
                hh.PlayerTalk( hh.MINOTAUR , "La situación se salió de control." );
                hh.PlayerTalk( hh.MINOTAUR , "El depósito se incendió... y apenas pude escapar." );

                

                // Tested as IsMinotaurOnly, IsThreePlayers, IsGalThere, IsMasterThere. With three
                // players the gal-only and master-only scenes are therefore skipped.
                if ( hh.IsMinotaurOnly ) {

                    hh.PlayerTalk( hh.MINOTAUR , "Ya había más mutantes vigilando en las afueras, y mataron a todos." );

                    hh.ActorTalk( nIris, "...Ricardo...", -12 );

                } else if ( hh.IsThreePlayers ) {

                    hh.PlayerTalk( hh.GAL, "¡Dejen... de discutir... y duerman de una vez!...", true, false, 0, 16, -1 );

                    hh.Wait( 0.5f );

                    // The minotaur is put into stand and turned toward the gal, who has not been
                    // raised at this point.
                    hh.PlayerRequestState( hh.MINOTAUR, "stand" );
                    hh.PlayerFaceAnother( hh.MINOTAUR, hh.GAL );

                    hh.PlayerTalk( hh.GAL, "^¡Par de imbéciles!", true, true, 0, 16, -1 );
                    hh.PlayerTalk( hh.GAL, "zzzzz...", true, true, 0, 16, -1 );

                    hh.PlayerRequestState( hh.MASTER, "rise" );

                    hh.PlayerTalk( hh.MASTER, "¿Eh?... ¿Alguien... me llamó?", true, true, 0, 0, -1 );
                    hh.PlayerFaceAnother( hh.MINOTAUR, hh.MASTER );

                    hh.PlayerTalk( hh.MINOTAUR , "..." );
                    hh.PlayerFaceRight( hh.MINOTAUR );
                    hh.PlayerTalk( hh.MINOTAUR , "Como les decía... solo pudieron sobrevivir ellos dos." );

                    // The master's walk starts here, but WaitUntilPlayerReady comes only after the
                    // next dialogue line. That line is issued while he may still be walking, and
                    // the tired act waits for him to arrive.
                    hh.PlayerWalkAgainstPlayer( hh.MASTER, hh.GAL, 0, -1, 0 );

                    hh.PlayerTalk( hh.MINOTAUR , "No sé si se podría decir que los salvé...", true, false );
                    hh.WaitUntilPlayerReady( hh.MASTER );

                    hh.PlayerAct( hh.MASTER, Constants.ACT_ANIM.TIRED );

                    hh.PlayerTalk( hh.MINOTAUR , "O que ellos me salvaron a mí." );
                    hh.PlayerTalk( hh.MASTER, "Eh tú... despierta de una vez." );

                    // The gal's escape_attack and the master's jump_backwards are requested back
                    // to back, with no wait between them.
                    hh.PlayerRequestState( hh.GAL, "escape_attack" );
                    hh.PlayerRequestState( hh.MASTER, "jump_backwards" );

                    hh.PlayerFaceAnother( hh.MINOTAUR, hh.GAL );

                    hh.PlayerTalk( hh.GAL, "^¡Cuidado! ¡Enemigos!" );
                    hh.PlayerTalk( hh.MASTER, "¿¡Pero qué te pasa!?" );

                    hh.PlayerTalk( hh.MINOTAUR, "..." );
                    hh.PlayerFaceRight( hh.MINOTAUR );
                    hh.PlayerFaceRight( hh.MASTER );
                
                } else if ( hh.IsGalThere ) {

                    hh.PlayerTalk( hh.MINOTAUR , "Solo se pudo salvar esta chica..." );
                    hh.PlayerTalk( hh.MINOTAUR , "No fue necesario siquiera defenderla." );

                    hh.PlayerTalk( hh.GAL, "Ugh...", -12, 12 );

                    hh.PlayerRequestState( hh.MINOTAUR, "stand" );
                    hh.PlayerFaceAnother( hh.MINOTAUR, hh.GAL );

                    hh.PlayerAnimate( hh.GAL, "rise_front" );
                    hh.Wait( 0.5f );

                    hh.PlayerTalk( hh.GAL, "¿Dónde... estamos?" );
                
                } else if ( hh.IsMasterThere ) {

                    hh.PlayerTalk( hh.MINOTAUR , "Solo se pudo salvar este hombre..." );
                    hh.PlayerTalk( hh.MINOTAUR , "Ellos lo tenían cautivo pero él pudo escapar por su cuenta." );
                    hh.PlayerTalk( hh.MINOTAUR , "Creo que es un desertor de la antigua orden." );
                    
                    hh.PlayerFaceAnother( hh.MINOTAUR, hh.MASTER );
                    hh.PlayerRequestState( hh.MINOTAUR, "stand" );
                    hh.PlayerRequestState( hh.MASTER, "rise" );

                    hh.PlayerTalk( hh.MASTER, "Ahora... entiendo porqué insistías tanto para que descanse.", true, true, 0, 0, -1 );
                    hh.PlayerTalk( hh.MASTER, "Tú fuiste quien dirigió aquel rescate.", true, true, 0, 0, -1 );
                    hh.PlayerTalk( hh.MASTER, "¿Cómo pensabas rescatar a alguien con una explosión de tales magnitudes?", true, true, 0, 0, -1 );
                    hh.PlayerTalk( hh.MINOTAUR, "Nosotros no pusimos ninguna bomba ni provocamos el incendio...", true, true, 0, 0, -1 );
                }

                

                // Shared ending of the minotaur branch, issued for every line-up that includes
                // him.
                hh.ActorAct( nElder, Constants.ACT_ANIM.TIRED );
                hh.Wait( 0.5f );

                hh.ActorTalk( nElder, "... Ya veo...", true, false );
                hh.Wait( 0.5f );

                hh.PlayerFaceAnother( hh.MINOTAUR, nElder );

                hh.ActorTalk( nElder, "Tal parece... que nuestros enemigos ya sabían de la operación." );
                hh.ActorFaceAnother( nMan, nElder );

                hh.Wait( 0.5f );

                hh.ActorTalk( nMan, "^!?" );
                hh.ActorTalk( nMan, "¡Eso es imposible!" );

                hh.ActorFaceRight( nElder );

                
                hh.Wait( 0.5f );

                hh.ActorTalk( nElder, "Debemos planear nuestro escape antes que sea demasiado tarde." );

                hh.ActorLeaveScreen( nElder );

                hh.Wait( 0.5f );

                hh.ActorFaceLeft( nMan );

                // Everything between FadeOut and FadeIn happens while faded. The other three
                // actors are destroyed and Iris is warped to (0.85, 0.15), the spot where the
                // non-minotaur branch spawns her.
                hh.FadeOut();

                hh.ActorDestroy( nWoman );
                hh.ActorDestroy( nMan );
                hh.ActorDestroy( nElder );

                hh.ActorWarpToScreenZone( nIris, 0.85f, 0.15f );

                hh.FadeIn();

                // Only a lone minotaur gets the exchange of thanks. With company, Iris just
                // pauses.
                if ( hh.IsMinotaurOnly ) {

                    hh.ActorTalk( nIris, "Yo confío en ti... ¿lo sabes?" );

                    hh.PlayerTalk( hh.MINOTAUR, "Gracias Iris..." );

                } else {

                    hh.Wait( 0.5f );
                    hh.ActorTalk( nIris, "..." );
                }


                hh.ActorTalk( nIris, "No sé que piensas... pero no creo que sea buena idea la del anciano.", -12 );

                hh.PlayerTalk( hh.MINOTAUR, "?" );

                hh.ActorTalk( nIris, "Me refiero... a lo que dijo de planear un escape.", -12 );
                hh.ActorTalk( nIris, "Si ellos saben nuestros movimientos... ya deben estar por encontrarnos.", -12 );
                hh.ActorTalk( nIris, "Tenemos que anticiparnos... ¡y atacarlos primero!", -12 );
                hh.ActorTalk( nIris, "Tengo un plan..." );
                hh.ActorTalk( nIris, "¿Vienes?" );

                // All three characters are requested to stand before the shared tail.
                hh.PlayerRequestState( hh.MINOTAUR, "stand" );
                hh.PlayerRequestState( hh.GAL, "stand" );
                hh.PlayerRequestState( hh.MASTER, "stand" );

                hh.PassiveModeDisable();
                
            } else {

                // Non-minotaur branch: the elder is nearest at 0.65, and Iris is farthest at
                // (0.85, 0.15), where she stays for the decision phase.
                hh.SpawnActorNonParticipative( nElder, "elder",    "stand", false, 0.65f,  0f, 0.50f );
                hh.SpawnActorNonParticipative( nMan,   "man",      "stand", false, 0.75f,  0f, 0.65f, "c4" );
                hh.SpawnActorNonParticipative( nWoman, "woman",    "stand", false, 0.70f,  0f, 0.25f );
                hh.SpawnActorNonParticipative( nIris,  "bravegirl","stand", false, 0.85f,  0f, 0.15f );

                hh.Wait( 1.5f );

                hh.ActorTalk( nElder, "Tal parece que... Ricardo no regresó..." );

                // For one player, IsGalMainPlayer picks the gal's wake-up and any other case picks
                // the master's. More players play the gal-and-master scene.
                if ( hh.IsOnlyOnePlayer ) {

                    if ( hh.IsGalMainPlayer ) {

                        hh.ActorTalk( nMan, "Entonces... ¿Solo logró rescatarla a ella?", -12 );
                        hh.ActorTalk( nWoman, "Parece una chica de los criaderos.", -12 );
                        hh.ActorTalk( nIris, "Miren, ¡ella está despertando!", -12 );
                        hh.PlayerTalk( hh.GAL , "Ugh... mi... cabeza...", -12, 12 );
                        hh.PlayerAnimate( hh.GAL, "rise_front" );
                        hh.Wait( 0.5f );
                        hh.PlayerTalk( hh.GAL , "¿Dónde estoy?" );
                        hh.ActorTalk( nElder, "Tranquila, estás en un refugio de humanos." );
                        hh.ActorTalk( nWoman, "Necesitamos que nos digas qué pasó.", -12 );
                        hh.PlayerTalk( hh.GAL, "?" );
                        hh.ActorTalk( nElder, "¿Vienes del depósito cierto?" );
                        hh.ActorTalk( nElder, "Necesitamos que nos cuentes, qué pasó allí." );

                        // PROUD, DRAMATIC, PROUD acts bracket the gal's account of the explosion.
                        hh.PlayerAct( hh.GAL, Constants.ACT_ANIM.PROUD );
                        hh.PlayerTalk( hh.GAL, "El depósito... sí... hubo una explosión..." );

                        hh.ActorTalk( nElder, "!?", 8 );

                        hh.PlayerAct( hh.GAL, Constants.ACT_ANIM.DRAMATIC );

                        hh.PlayerTalk( hh.GAL, "Muchos intentaron huir, pero fueron asesinados." );

                        hh.ActorTalk( nIris, "~No puede ser... acaso Ricardo...", -12 );

                        hh.PlayerAct( hh.GAL, Constants.ACT_ANIM.PROUD );
                        

                    } else {

                        hh.ActorTalk( nElder, "Me pregunto qué hacía un ninja de la antigua orden aquí." );
                        hh.ActorTalk( nWoman, "¿Qué importa?... deberíamos deshacernos de él.", -12 );
                        hh.ActorTalk( nMan, "¿Será realmente de la antigua orden?", -12 );
                        hh.ActorTalk( nIris, "Miren, ¡él está despertando!", -12 );
                        
                        hh.PlayerTalk( hh.MASTER , "..." );
                        hh.PlayerTalk( hh.MASTER, "Me podrían decir quién tuvo el gusto de capturarme esta vez." );
                        hh.PlayerTalk( hh.MASTER, "~Whew... ya no estoy para esto." );

                        hh.ActorTalk( nElder, "Primero, dinos tú quién éres." );
                        hh.ActorTalk( nElder, "¿Qué hacía un ninja de la antigua orden merodeando por aquí?" );

                        hh.PlayerTalk( hh.MASTER, "Déjame adivinar..." );
                        hh.PlayerTalk( hh.MASTER, "Evidentemente estoy en un refugio de humanos..." );
                        hh.PlayerTalk( hh.MASTER, "Mi intenso sueño al llegar a este lugar, no fue casualidad y..." );
                        hh.PlayerTalk( hh.MASTER, "Mientras estaba profundamente dormido, ustedes me trajeron hasta aquí." );
                        hh.PlayerTalk( hh.MASTER, "Probablemente, estaban esperando a alguien más..." );
                        hh.PlayerTalk( hh.MASTER, "A juzgar por lo que sucedió en el depósito de humanos, no muy lejos de aquí." );

                        hh.ActorTalk( nMan, "^¡Está hablando del depósito!", -12 );
                        hh.ActorTalk( nElder, "¿Qué sucedió ahí?" );

                        hh.PlayerTalk( hh.MASTER, "De repente, explotó una bomba cuando se estaba llevando a cabo un rescate." );

                        hh.ActorTalk( nIris, "¿¿¡Una bomba!??", -12 );
                        
                        hh.PlayerTalk( hh.MASTER, "No se que pensaban al intentar liberar a alguien con una bomba de ese calibre." );
                        hh.ActorTalk( nWoman, "Está mintiendo, nuestro rescate no fue con una bomba." );
                    }
                    
                } else {

                    // Several players without the minotaur: the gal wakes first, then walks over
                    // to wake the master.
                    hh.ActorTalk( nElder, "Al parecer... se sacrificó para salvar la vida de estos dos." );
                    
                    hh.ActorTalk( nIris, "... Ricardo... él no pudo haber...", -12 );
                    hh.ActorTalk( nWoman, "Solo dos personas... las cosas no podrían haber ido peor.", -12 );
                    hh.ActorTalk( nMan, "¡Miren! ¡La chica está despertando!", -12 );

                    hh.PlayerTalk( hh.GAL , "Ugh... mi... cabeza...", -12, 12 );
                    hh.PlayerAnimate( hh.GAL, "rise_front" );

                    hh.Wait( 0.5f );

                    hh.PlayerTalk( hh.GAL , "¿Dónde estoy?" );
                    hh.ActorTalk( nElder, "Tranquila, estás en un refugio de humanos." );
                    hh.ActorTalk( nWoman, "Necesitamos que nos digas qué pasó.", -12 );
                    hh.PlayerTalk( hh.GAL, "?" );
                    hh.ActorTalk( nElder, "¿Vienen del depósito cierto?" );
                    hh.ActorTalk( nElder, "Necesitamos que nos cuenten, qué pasó allí." );

                    hh.PlayerTalk( hh.GAL, "El depósito... sí... hubo una explosión..." );

                    hh.ActorTalk( nElder, "!?", 8 );

                    hh.PlayerTalk( hh.GAL, "Muchos intentaron huir, pero fueron asesinados." );
                    hh.PlayerTalk( hh.GAL, "... Espera un momento." );
                    // WaitUntilPlayerReady holds the gal's next line until her walk toward the
                    // master is done.
                    hh.PlayerWalkAgainstPlayer( hh.GAL, hh.MASTER, 48, -1, -1 );
                    hh.WaitUntilPlayerReady( hh.GAL );
                    hh.PlayerTalk( hh.GAL, "Eh... viejo... ¡despierta!" );
                    
                    // The master is raised and the gal returned to stand before their exchange.
                    hh.PlayerRequestState( hh.MASTER, "rise" );
                    hh.PlayerRequestState( hh.GAL, "stand" );

                    hh.PlayerTalk( hh.MASTER, "\\0¿Eh?... ¿Qué pasó?... ¿Dónde?..." );
                    hh.PlayerTalk( hh.GAL, "¡Dijiste que no ibas a dormir!" );
                    hh.PlayerTalk( hh.GAL, "Y fuimos capturados en un refugio de humanos." );
                    hh.PlayerFaceAnother( hh.GAL, nElder );
                    hh.PlayerTalk( hh.GAL, "Perdón anciano... ¿Qué más necesitas saber?" );
                    hh.ActorTalk( nElder, "Lamentablemente... ya has dado toda la información que necesitabamos." );
                    hh.ActorTalk( nWoman, "?", -12 );
                    hh.ActorTalk( nElder, "Así que..." );
                }

                

                // Shared ending of the non-minotaur branch.
                hh.ActorAct( nElder, Constants.ACT_ANIM.TIRED );
                hh.Wait( 0.5f );

                hh.ActorTalk( nElder, "... Ya veo..." );
                hh.ActorTalk( nElder, "Tal parece... que nuestros enemigos ya sabían de la operación." );
                hh.ActorTalk( nMan, "^!?", -12 );
                hh.ActorTalk( nMan, "¡Eso es imposible!", -12 );

                hh.ActorFaceRight( nElder );

                hh.Wait( 0.5f );

                hh.ActorTalk( nElder, "Ya hemos perdido a Ricardo." );
                hh.ActorTalk( nElder, "Debemos planear nuestro escape antes que sea demasiado tarde." );
                hh.ActorLeaveScreen( nElder );

                hh.Wait( 0.5f );

                // Woman, man and Iris turn right in turn, with waits of 0.25 and 0.35 between
                // them. Iris then turns back left.
                hh.ActorFaceRight( nWoman );
                hh.Wait( 0.25f );
                hh.ActorFaceRight( nMan );
                hh.Wait( 0.35f );
                hh.ActorFaceRight( nIris );

                hh.Wait( 0.5f );

                hh.ActorFaceLeft( nIris );

                hh.Wait( 0.25f );
                hh.ActorTalk( nIris, "¿Planear nuestro escape dice?", -12 );
                hh.ActorTalk( nIris, "¿Y qué pasará con Ricardo?", -12 );
                hh.ActorTalk( nWoman, "...", 12 );
                hh.ActorTalk( nMan, "...", 12 );
                hh.ActorTalk( nIris, "¡Tenemos que ayudarlo!", -12 );
                hh.ActorTalk( nIris, "¡Estoy segura que él sigue con vida!", -12 );

                hh.ActorAct( nWoman, Constants.ACT_ANIM.SAD );
                hh.ActorTalk( nWoman, "Iris... lo siento..." );

                // The hurt voice plays right before Iris crouches.
                hh.SoundPlay( Assets.VOICE_HURT1_FEMALE2 );

                hh.ActorAct( nIris, Constants.ACT_ANIM.CROUCH );

                // After the slow fade the other three actors are destroyed, so only Iris is left
                // when FadeIn runs.
                hh.FadeOutSlow();

                hh.ActorDestroy( nWoman );
                hh.ActorDestroy( nElder );
                hh.ActorDestroy( nMan );

                hh.FadeIn();

                hh.ActorTalk( nIris, "No es justo...", 0, 12  );
                hh.ActorTalk( nIris, "Tenemos que ir a rescatar a Ricardo.", 0, 12  );
                hh.ActorTalk( nIris, "^¡Él siempre lo ha dado todo por nosotros!", 0, 12  );
                hh.ActorTalk( nIris, "^¡No estaríamos aquí de no ser por él!", 0, 12  );

                // A lone player answers Iris. The master goes back to the literal MASTER_CAUGHT
                // state, matching the caught pose the intro gave him, and the gal just stands.
                if ( hh.IsOnlyOnePlayer ) {

                    if ( hh.IsMasterThere ) {

                        hh.PlayerTalk( hh.MASTER , "~..." );
                        hh.PlayerRequestStateLiteral( hh.MASTER, "MASTER_CAUGHT" );
                        
                    } else if ( hh.IsGalThere ) {

                        hh.PlayerTalk( hh.GAL, "..." );
                        hh.PlayerRequestState( hh.GAL, "stand" );
                    }
                }

            }

            // Issued as a Helper step, so the freeze for all three team names happens at this
            // point of the cutscene. Its 5 is a separate literal from mHelpTimeOut; changing one
            // leaves the other as it is.
            hh.Do( () => {

                    Data.Code.Utils.FreezeTeamAI( 5f, "team1" );
                    Data.Code.Utils.FreezeTeamAI( 5f, "team2" );
                    Data.Code.Utils.FreezeTeamAI( 5f, "team3" );
                }
            );

            // Takes mHelpTimeOut's value as read when this line runs.
            hh.CreateCustomWaitingMessage( mHelpTimeOut, "DECIDE_NOW", false );
            // NormalUpdate counts down only while StagePlayer.Inst.PassiveMode is false.
            hh.PassiveModeDisable();

            // The decision music mirrors the opening: a lone master gets its own event.
            if ( hh.IsMasterOnly ) {

                hh.MusicalEvent( "decide_with_only_master" );

            } else {

                hh.MusicalEvent( "decide" );
            }

            // Ends with End, not EndStage, so the stage goes on. NormalUpdate later starts
            // DoHelpEvent or DoPassiveEvent, and each of those ends the stage.
            hh.End();
        }

        //-------------------------------------

        public override void Update( float aDelta ) {

            // Same dispatch as Initialize. Values outside the two cases do nothing each frame.
            switch( mEvent ) {
            
                case EVENT.NONE:
                    NormalUpdate( aDelta );
                break;

                case EVENT.BIKES:
                    BikesUpdate( aDelta );
                break;

            }
        }

        //-------------------------------------

        private void BikesUpdate( float aDelta ) {

        }

        //-------------------------------------

        private void NormalUpdate( float aDelta ) {

            // Nothing here runs while the stage is passive. Both outcome cutscenes enable passive
            // mode first, and nothing here resets mHelpTimeOut.
            if ( !StagePlayer.Inst.PassiveMode ) {

                // Example at 60 frames per second: 5 minus 1/60 per frame reaches 0 after about
                // 300 frames, roughly five seconds.
                mHelpTimeOut -= aDelta;

                if ( mHelpTimeOut > 0f ) {

                    // Player indices 0 to 2. Null slots and characters not under HUMAN control are
                    // skipped, so only a human-controlled player can start the help cutscene.
                    for( int i = 0 ; i < 3 ; i++ ) {

                        GameCharacter player = StagePlayer.Inst.GetPlayerByIndex( i );

                        if ( player != null && player.ControlMode == GameCharacter.CONTROL_MODE.HUMAN ) {

                            // Lone-master mode: the help trigger is being in escape_attack rather
                            // than reaching a position.
                            if ( onlyMaster ) {

                                // Happens only at the very end of the window. 1/30 is about 0.033,
                                // so at 60 frames per second the flag is set when less than that
                                // remains, typically the final one or two frames before expiry.
                                if ( mHelpTimeOut < 1f / 30f ) {

                                    player.SetTempFlag( "border_case_hack", true );
                                }

                                // Checked on every frame of the window, not just once.
                                if ( player.IsStateEquals("escape_attack") ) {

                                    DoHelpEvent();
                                }

                            } else {

                                // Strictly greater: a human at X 240 triggers help, one at exactly
                                // 236 does not.
                                if ( player.X > 236f ) {

                                    DoHelpEvent();
                                }
                            }
                        }
                    }
                
                } else {

                    // Clamped so the remainder never stays negative, then the passive outcome is
                    // started.
                    mHelpTimeOut = 0f;

                    DoPassiveEvent();
                }
            }
        }

        //-------------------------------------

        private void DoPassiveEvent() {

            // Enabled before the cutscene is built. NormalUpdate does nothing while
            // StagePlayer.Inst.PassiveMode is true.
            StagePlayer.Inst.EnablePassiveMode();

            Helper hh = new Helper();

            hh.MusicalEvent( "wait_decision" );

            String nIris  = "girl";
            // This Helper spawns no actor. The handle "girl" is bound through
            // WaitUntilAssignNeutralByType with type "bravegirl", the type the intros spawn under
            // that handle, before any step addresses it.
            hh.WaitUntilAssignNeutralByType( nIris, "bravegirl", 0, true );

            // The passive outcome goes to "human_refuge_elder_way". DoHelpEvent sets
            // "human_refuge_girl_way" instead.
            hh.SetFinalDestination( "human_refuge_elder_way" , Commands.TransitionNone , Commands.TransitionFade );

            // With the minotaur present, Iris gives in to the elder's plan. Otherwise she calls
            // everyone cowards.
            if ( hh.IsMinotaurThere ) {

                hh.WaitUntilAllPlayersReady();

                hh.PlayerFaceBetween( hh.MINOTAUR, nIris );
                hh.ActorTalk( nIris, "Está bien Ricardo... te entiendo...");

                hh.PlayerTalk( hh.MINOTAUR , "..." );

                hh.ActorTalk( nIris , "Tal vez deberíamos planear un escape... como dijo el anciano." );

            } else {

                // The wait for all players is skipped only when IsMasterOnly is true.
                if ( !hh.IsMasterOnly ) {

                    hh.WaitUntilAllPlayersReady();
                }

                hh.ActorTalk( nIris, "Ya veo que todos aquí son unos cobardes." );

            }

            // Sad music, a slow fade, then the stage ends.
            hh.MusicalEvent( "sad_fadeout" );

            hh.FadeOutSlow();

            hh.EndStage();
        }

        //-------------------------------------

        private void DoHelpEvent() {

            // Opens like DoPassiveEvent: passive mode, music, Iris bound by type, and a wait for
            // all players, after which this outcome's own destination is set.
            StagePlayer.Inst.EnablePassiveMode();

            Helper hh = new Helper();

            hh.MusicalEvent( "help_decision" );

            String nIris  = "girl";
            hh.WaitUntilAssignNeutralByType( nIris, "bravegirl", 0, true );
            hh.WaitUntilAllPlayersReady();

            // Help outcome destination, with its own pair of transitions.
            hh.SetFinalDestination( "human_refuge_girl_way" , Commands.TransitionSliceQuads , Commands.TransitionScreenCard );

            // With the minotaur present, all three slots walk toward Iris. Otherwise the scene
            // splits by player count and, for one player, by IsGalMainPlayer.
            if ( hh.IsMinotaurThere ) {

                // The first offset steps -96, -160, -204 and the second is 0, -24, 24, so the
                // three stop at separate spots relative to Iris. Only the minotaur's arrival is
                // waited on.
                hh.PlayerWalkAgainstActorAndFaceIt( hh.MINOTAUR, nIris , -96, 0 );
                hh.PlayerWalkAgainstActorAndFaceIt( hh.GAL, nIris , -160, -24 );
                hh.PlayerWalkAgainstActorAndFaceIt( hh.MASTER, nIris , -204, 24 );

                hh.WaitUntilPlayerReady( hh.MINOTAUR );

                hh.PlayerTalk( hh.MINOTAUR , "Dime... ¿Cuál es tu plan Iris?" );

                hh.ActorTalk( nIris, "¡Yay! ¡Sabía que confiarías en mí!", true, true, 0, 0, -1 );
                
                hh.ActorTalk( nIris, "Propongo, que tomemos el camión y nos anticipemos.", true, true, 0, 0, -1 );
                hh.ActorTalk( nIris, "Ellos deben estar buscando la entrada al refugio ahora mismo.", true, true, 0, 0, -1 );
                hh.ActorTalk( nIris, "¡Tenemos que salir con el camión y aplastarlos antes que nos encuentren!", true, true, 0, 0, -1 );

                hh.PlayerTalk( hh.MINOTAUR , "Pero... el camión no está listo aún." );

                hh.ActorTalk( nIris, "Le hice unos cuantos ajustes mientras estabas ausente.", true, true, 0, 0, -1 );
                hh.ActorTalk( nIris, "¡Debería funcionar ahora!", true, true, 0, 0, -1 );

                hh.PlayerTalk( hh.MINOTAUR , "Siempre tan ingeniosa... me gusta tu idea Iris." );

                hh.ActorTalk( nIris, "~<3", true, true, 0, 0, -1 );
                hh.ActorTalk( nIris, "^¡Vamos a por ellos!", true, true, 0, 0, -1 );

            } else if ( hh.IsOnlyOnePlayer ) {

                // A lone gal walks to offset (-48, 0) from Iris before speaking. A lone master
                // speaks once, then makes the same walk and is waited on before his next line.
                if ( hh.IsGalMainPlayer ) {

                    hh.PlayerWalkAgainstActorAndFaceIt( hh.GAL, nIris, -48, 0 );
                    hh.WaitUntilPlayerReady( hh.GAL );

                    hh.PlayerTalk( hh.GAL , "Hey... tranquila pequeña..." );
                    hh.PlayerTalk( hh.GAL , "Te ayudaré a encontrar a ese tal Ricardo." );
                    hh.PlayerTalk( hh.GAL , "¿Tienes algún plan?" );

                    hh.ActorAnimate( nIris, "stand" );

                    hh.ActorTalk( nIris, "Hmm... tendríamos que \"tomar prestado\" el camión.", -12 );

                    hh.PlayerTalk( hh.GAL , "¿Camión?" );
                    
                    hh.ActorTalk( nIris, "¡Sí!| Hace tiempo que le estoy haciendo unos ajustes aquí y allá.", -12 );
                    hh.ActorTalk( nIris, "...¡Debería funcionar!", -12 );
                    
                    hh.ActorTalk( nIris, "¡Sígueme!", -12 );

                } else{

                    hh.ActorAnimate( nIris, "stand" );
                    hh.ActorTalk( nIris, "^!!!" );

                    hh.PlayerTalk( hh.MASTER , "Estoy cansado de ver tanta cobardía también." );

                    hh.PlayerWalkAgainstActorAndFaceIt( hh.MASTER, nIris, -48, 0 );
                    hh.WaitUntilPlayerReady( hh.MASTER );

                    hh.PlayerTalk( hh.MASTER , "Creo que por fin entiendo lo que sucedió." );
                    hh.PlayerTalk( hh.MASTER , "Dime donde podría encontrar a ese \"Ricardo\"." );

                    hh.ActorTalk( nIris, "E... él tenía planeado liberar a unos cuantos en el depósito...", -12 );
                    hh.ActorTalk( nIris, "Y luego seguiría su camino hacia el matadero de humanos.", -12 );

                    hh.PlayerTalk( hh.MASTER , "¿Sabes cómo podría llegar hasta ahí?" );

                    hh.ActorTalk( nIris, "...Estamos muy lejos... deberíamos \"tomar prestado\" el camión.", -12 );

                    hh.PlayerTalk( hh.MASTER , "¿Un camión?... esto se está poniendo bueno." );

                    hh.ActorTalk( nIris, "¡Sí!| Hace tiempo que le estoy haciendo unos ajustes aquí y allá.", -12 );
                    hh.ActorTalk( nIris, "...¡Debería funcionar!", -12 );
                    
                    hh.ActorTalk( nIris, "¡Vamos!", -12 );
                }
                
            } else {

                // Two or more players without the minotaur: the gal goes to (-48, -16) and the
                // master to (-96, 16) from Iris, and only the gal is waited on.
                hh.PlayerWalkAgainstActorAndFaceIt( hh.GAL, nIris, -48, -16 );
                hh.PlayerWalkAgainstActorAndFaceIt( hh.MASTER, nIris , -96, 16 );
                hh.WaitUntilPlayerReady( hh.GAL );

                hh.PlayerTalk( hh.GAL , "Hey... tranquila pequeña..." );
                hh.PlayerTalk( hh.GAL , "Te ayudaremos a encontrar a ese tal Ricardo." );

                hh.ActorTalk( nIris, "Lo... ¿lo díces enserio?", 0, 12 );

                hh.PlayerTalk( hh.GAL , "¡Claro!" );
                hh.PlayerFaceAnother( hh.GAL, hh.MASTER );
                hh.PlayerTalk( hh.MASTER , "Pueden contar conmigo también." );
                
                hh.PlayerFaceAnother( hh.GAL, nIris );

                hh.PlayerTalk( hh.GAL , "¿Tienes algún plan?" );

                hh.ActorAnimate( nIris, "stand" );

                hh.ActorTalk( nIris, "Hmm... tendríamos que \"tomar prestado\" el camión.", -12 );

                hh.PlayerTalk( hh.MASTER , "Wow... eso suena muy bien." );
                hh.PlayerTalk( hh.GAL , "¿Tienen un camión aquí?" );
                
                hh.ActorTalk( nIris, "¡Sí!| Hace tiempo que le estoy haciendo unos ajustes aquí y allá.", -12 );
                hh.ActorTalk( nIris, "...¡Debería funcionar!", -12 );
                
                hh.ActorTalk( nIris, "¡Síganme!", -12 );
            }

            // Every branch ends the stage here. This cutscene issues no fade step of its own.
            hh.EndStage();
        }

        //-------------------------------------

        public override void PerformEvent( int aIndex ) {
            
        }

        //-------------------------------------

        public override String GetWarpName( int aIndex ) {

            // Returns the same name for every index; aIndex is not used.
            return ">#Warp-Join?";
        }
        
        //-------------------------------------

        public override void CustomDraw( Painter g ) {

            // Adds no drawing of its own.
            base.CustomDraw( g );
        }

    }

}
