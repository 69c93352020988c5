/*
 * Runs a scripted dungeon section that ends in a boss fight. Initialize sets the camera's vertical
 * bounds and echo sounds, then PerformIntro queues a long sequence of steps on a Helper: players
 * walk in, the girl points out the exit, the camera advances in stages, the minotaur boss fight
 * runs, and EndScene is queued to lead everyone out. The exit-reveal camera pan is a small state
 * machine in Update, driven by mShowingStairStep. The script starts it through StartShowingStair
 * and blocks on WaitUntilStairWasShowed, so that field is the shared handshake between the queued
 * script and the per-frame code.
 */
using System;

using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework.Utils;

using BeatEmUpGame.Data;
using Helper = BeatEmUpGame.Data.Cutscene.Helper;
using static BeatEmUpGame.Data.Code;

namespace BeatEmUpGame.Scripts.StageListeners {
  class DungeonStageSection2Listener : StagePlayer.Listener {
    /// <summary>
    /// Stage of the exit-reveal pan: 0 is idle, 1 pans toward the exit, 2 holds, 3 pans back, and
    /// then it returns to 0.
    /// </summary>
    private int mShowingStairStep;
    /// <summary>
    /// Starts at 1, so while the pan is idle the Y offset begins at -128 and eases to 0 as Update
    /// decays this value.
    /// </summary>
    private float mScrollOffsetValueY = 1;
    /// <summary>
    /// Progress of the horizontal pan, kept between 0 and 1.
    /// </summary>
    private float mScrollOffsetValueX;
    /// <summary>
    /// Seconds spent holding in step 2. The hold ends once this passes one second.
    /// </summary>
    private float mWait;

    public override void Initialize() {
      // Vertical camera range for this section.
      StagePlayer.Inst.MaxCameraY = 20;
      StagePlayer.Inst.MinCameraY = -64;

      // Se cambia el sonido de los gritos de los personajes:
      Commands.SetEchoSounds();

      // The whole cutscene and fight are queued here, so they start as soon as the listener
      // initializes.
      PerformIntro();
    }

    private void PerformIntro() {
      GameSession.Inst.ActivateStoryEvent(Constants.STORY_EVENT.CONFRONT_STONE_MINOTAUR);

      // -----------------------------------------------------------------------------------------
      Helper helper = new Helper();
      // Keys that later Helper calls use to refer to the boss and the girl.
      String BOSS = "boss",
        GIRL = "girl";

      // Ignora limites:
      helper.PlayerIgnoreLimits(helper.P1);
      helper.PlayerIgnoreLimits(helper.P2);
      helper.PlayerIgnoreLimits(helper.P3);

      // Los jugadores entran al nivel
      helper.Wait(0);

      // Each player is moved 354 units left and later walks 354 units right, so they enter from
      // the left with no net change in position. Limits are ignored beforehand so this is allowed.
      helper.PlayerDisplace(helper.P1, -354, 0, 0);
      helper.PlayerDisplace(helper.P2, -354, 0, 0);
      helper.PlayerDisplace(helper.P3, -354, 0, 0);
      helper.Wait(0.1f);

      // Se spawnea el NPC y desde la esquina lejana se le pide que se acerque más
      helper.SpawnActorNonParticipative(GIRL, "slavegirl", "stand", true, -0.2f, 0, 0.1f);

      helper.MusicalEvent("start");

      helper.PlayerWalkRelative(helper.P1, 354, 0, 0);
      helper.PlayerWalkRelative(helper.P2, 354, 0, 0);
      helper.PlayerWalkRelative(helper.P3, 354, 0, 0);
      helper.Wait(1);

      helper.ActorWalkToScreenZone(GIRL, 0.5f, 0.1f, 0);
      helper.WaitUntilAllPlayersReady();

      // Limits are restored only after every player has finished the walk-in.
      helper.PlayerActiveLimits(helper.P1);
      helper.PlayerActiveLimits(helper.P2);
      helper.PlayerActiveLimits(helper.P3);
      helper.WaitUntilActorReady(GIRL);

      // El NPC ve a la salida:
      helper.ActorRequestStateLiteral(GIRL, "NPC_DO_NOTHING");
      helper.MusicalEvent("first_talk");
      helper.ActorTalk(GIRL, "¡Mira!");
      helper.ActorTalk(GIRL, "¡Una salida!");

      // The order matters. mShowingStairStep is already 0 before this call, so checking the wait
      // condition before StartShowingStair ran would pass at once. The wait clears only after
      // Update has gone through steps 1 to 3 and back to 0.
      helper.Do(StartShowingStair);
      helper.WaitForCondition(WaitUntilStairWasShowed);

      helper.MusicalEvent("walk_to_exit");

      // Se camina hasta la salida sin que comience la cámara scroll....
      helper.PlayerWalkRelative(helper.P1, 250, 0, 0);
      helper.PlayerWalkRelative(helper.P2, 250, 0, 0);
      helper.PlayerWalkRelative(helper.P3, 250, 0, 0);

      // El NPC activa el scroll y lo sigue:
      helper.ActorRequestStateLiteral(GIRL, "NPC_FOLLOW_SCROLL");

      // Se bloquean los nuevos accesos
      helper.NewEntriesLock();

      // La cámara comienza a avanzar cuando todos llegaron a esa posición %15%:
      helper.WaitForCondition(FirstZoneReached);

      // Se bloquea el scroll :
      helper.CameraLock();

      // Caída al agujero:
      helper.Do(Effects.ShakeScreenPower);
      // Each impact is three layered sounds with different final arguments, followed by a short
      // wait before the next shake.
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 1);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.5f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.25f);
      helper.Wait(0.2f);

      helper.Do(Effects.ShakeScreenPower);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 1);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.5f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.25f);
      helper.Wait(0.1f);

      helper.SoundPlay(Assets.VOICE_MONSTER, 0.75f, 0.8f);
      helper.MusicalEvent("first_fear");

      // La muchacha se asusta:
      helper.ActorTalk(GIRL, "¿Y ese ruido?");

      // Se desbloqea el scroll:
      helper.CameraUnlock();

      // Nuevo avance de algunos metros...
      helper.PlayerWalkRelative(helper.P1, 150, 0, 0);
      helper.PlayerWalkRelative(helper.P2, 150, 0, 0);
      helper.PlayerWalkRelative(helper.P3, 150, 0, 0);

      // La cámara comienza a avanzar cuando todos llegaron a esa posición %15%:
      helper.WaitForCondition(SecondZoneReached);

      // Se bloquea el scroll :
      helper.CameraLock();

      // Planta derrumbada:
      helper.Do(Effects.ShakeScreenPower);

      helper.SoundPlay(Assets.SND_SLAP, 1, 0.5f);
      helper.SoundPlay(Assets.SND_BODY_FALL);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.75f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.5f);
      helper.Wait(0.2f);

      helper.Do(Effects.ShakeScreenMaxPower);
      helper.SoundPlay(Assets.SND_SLAP, 1, 0.5f);
      helper.SoundPlay(Assets.SND_BODY_FALL);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.75f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.5f);

      helper.Wait(0.3f);

      // El minotauro llora
      // le bicho hambriento y ella otra vez se asusta:
      helper.SoundPlay(Assets.VOICE_MONSTER);
      helper.SoundPlay(Assets.VOICE_MONSTER, 1, 0.9f);
      helper.ActorTalk(GIRL, "¡Otra vez!");

      helper.MusicalEvent("near_to_boss");

      helper.ActorTalk(GIRL, "¿Tú también lo escuchaste?");
      helper.PlayerFaceAnother(helper.P1, GIRL, true);
      helper.PlayerTalk(helper.P1, "Hmm... Algo no anda bien...");
      helper.CameraUnlock();

      helper.WaitUntilAllPlayersReady();

      float pp, pp2, pp3;
      pp = 0.75f;
      pp2 = 0.35f;
      pp3 = 0.45f;
      helper.PlayerAdvanceToNextLimit(helper.P1, pp, 0.5f);
      helper.PlayerAdvanceToNextLimit(helper.P2, pp2, 0.2f);
      helper.PlayerAdvanceToNextLimit(helper.P3, pp3, 0.8f);

      helper.WaitUntilAllPlayersReady();
      helper.PlayerTalk(helper.P1, "?", true, false);
      helper.Wait(0.5f);
      helper.PlayerTalk(helper.P1, "^\\0!!!", true, false);
      helper.Wait(0.5f);

      // New entries reopen before the boss is assigned by type and are locked again after its
      // setup below.
      helper.NewEntriesUnlock();
      // Las distintas ondas de ataque del Minotauro las pauta el control del script:
      helper.WaitUntilAssignEnemyByType(BOSS, "brute_minotaur");

      // Impactos del jefe demoledor contra el techo golpeándose cabeza:
      helper.Do(Effects.ShakeScreenMaxPower);
      helper.SoundPlay(Assets.SND_SLAP, 1, 0.5f);
      helper.SoundPlay(Assets.SND_BODY_FALL);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.75f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.5f);
      helper.SoundPlay(Assets.SND_CONCRETE_IMPACT);
      // The boss gets extra life on top of its base amount before the fight starts.
      helper.ActorIncrementLifeByCharacterAmount(BOSS, 100);

      helper.ActorFlagEnable(BOSS, "_keep_corpse");
      helper.ActorFlagEnable(BOSS, "_ai_tough");
      helper.NewEntriesLock();
      helper.Wait(0.5f);

      helper.MusicalEvent("boss_fight");

      helper.PlayerRequestState(helper.P1, "jump_backwards");
      helper.ActorRequestStateLiteral(GIRL, "NPC_DO_NOTHING");
      helper.ActorAnimate(GIRL, "afraid");

      // The fight setup continues only once the boss's _physic property reads "stand".
      helper.WaitUntilActorCondition(BOSS, new DorteRia.Conditions.Gameplay.IsPropertyEquals("_physic", "stand"));

      helper.Do(Effects.ShakeScreenMaxPower);
      helper.SoundPlay(Assets.SND_SLAP, 1, 0.5f);
      helper.SoundPlay(Assets.SND_BODY_FALL);
      helper.SoundPlay(Assets.SND_BODY_FALL, 1, 0.75f);
      helper.SoundPlay(Assets.SND_PUNCH_3, 1, 0.5f);

      helper.SoundPlay(Assets.VOICE_MONSTER);
      helper.SoundPlay(Assets.VOICE_MONSTER, 1, 1.2f);

      helper.WaitUntilAllPlayersReady();
      helper.PassiveModeDisable();

      helper.EarnTips(Constants.TIP.GRAB_ESCAPE_EXCEPTIONS, Constants.TIP.GET_UP_ATTACKS_ENEMIES, Constants.TIP.LONG_RANGE_SLOW_ENEMIES,
        Constants.TIP.TARGET_THROW);

      helper.ActorRegisterAsBoss(BOSS);
      helper.BoundsLock();
      // New entries stay locked from the boss setup until this energy wait with 0.75 is satisfied.
      helper.WaitUntilActorLoseEnergy(BOSS, 0.75f);
      helper.NewEntriesUnlock();

      helper.WaitUntilActorDead(BOSS);

      // After the win and stage-clear display, EndScene is queued; it builds its own Helper to
      // continue the sequence.
      helper.WinBossBattle(false);
      helper.ShowStageClear(false);
      helper.Do(EndScene);
      helper.End();
    }

    private void EndScene() {
      Helper helper = new Helper();

      // Destino:
      if (!Program.EVENT_DEMO)
        helper.SetFinalDestination("mysterious_village", Commands.TransitionScreenCard);

      helper.WaitUntilAllPlayersReady();

      String GIRL = "girl";
      // This Helper is new, so the "girl" key is bound again here by type before any actor call
      // uses it.
      helper.WaitUntilAssignNeutralByType(GIRL, "slavegirl", 0, true);

      helper.MusicalEvent("end_scene");

      // Se posicionan frente a frente:
      helper.PlayerWalkAgainstActor(helper.P1, GIRL, 48, 0, -1);
      helper.PlayerWalkAgainstActor(helper.P2, GIRL, 96, 0, 1);
      helper.PlayerWalkAgainstActor(helper.P3, GIRL, -48, 0, -1);
      helper.WaitUntilAllPlayersReady();

      helper.PlayerTalk(helper.P1, "Vamos... salgamos de aquí de una vez.");

      helper.ActorAnimate(GIRL, "rise_from_afraid");
      helper.WaitUntilActorCondition(GIRL, new DorteRia.Conditions.Animation.IsAnimEnd());

      helper.ActorRequestStateLiteral(GIRL, "NPC_FOLLOW_SCROLL");

      helper.ActorTalk(GIRL, "S... sí...");

      // **Por défault la pantalla no avanza, pero se pone scroll free para ir a la salida:
      helper.ForceFreeCameraEnable();
      helper.PlayerAdvanceToNextLimit(helper.P1, 0.85f, 0.5f);
      helper.PlayerAdvanceToNextLimit(helper.P2, 0.7f, 0.1f);
      helper.PlayerAdvanceToNextLimit(helper.P3, 0.75f, 0.9f);
      helper.WaitUntilAllPlayersReady();

      helper.MusicalEvent("leave");

      // Los jugadores saltan a la salida:
      helper.PlayerRequestState(helper.P1, "end:big_jump");

      // Jumps are staggered 0.2 s apart, and P2 and P3 jump only when those players are in the
      // game.
      if (helper.MoreThanOnePlayer) {
        helper.Wait(0.2f);
        helper.PlayerRequestState(helper.P2, "end:big_jump");

        if (helper.IsThreePlayers) {
          helper.Wait(0.2f);
          helper.PlayerRequestState(helper.P3, "end:big_jump");
        }
      }

      helper.Wait(0.5f);
      helper.ActorWalkToScreenZone(GIRL, 0.85f, 0.5f, 0, false);

      helper.MusicalEvent("end");

      helper.Wait(0.2f);
      helper.FadeOut();
      helper.EndStage();
    }

    private void StartShowingStair() {
      mShowingStairStep = 1;
    }

    private bool WaitUntilStairWasShowed() {
      return mShowingStairStep == 0;
    }

    private bool FirstZoneReached() {
      // True once the camera position is past 273 (177 + 96). For example, a position of 274 gives
      // 97 > 96.
      return StagePlayer.Inst.CurrentCameraPos - 177 > 96;
    }

    private bool SecondZoneReached() {
      // True once the camera position is past 433 (177 + 256). A position of 433 gives exactly
      // 256, which is still false.
      return StagePlayer.Inst.CurrentCameraPos - 177 > 256;
    }

    public override void Update(float aDelta) {
      // Decays at 0.25 per second, so it goes from 1 to 0 in four seconds and is then clamped at
      // 0.
      mScrollOffsetValueY -= aDelta * 0.25f;
      if (mScrollOffsetValueY < 0) mScrollOffsetValueY = 0;

      bool affectCameraX = false;
      // In the idle step, the Y offset follows the decaying value: at 1 it is EaseInOutQuad(1) ×
      // -128 = -128, and at 0 it is 0.
      if (mShowingStairStep == 0) {
        GameField.Inst.CameraOffsetY = MathBasics.Round(Interpolation.EaseInOutQuad(mScrollOffsetValueY) * -128);
      } else if (mShowingStairStep == 1) {
        // Pans out at 0.5 per second, taking two seconds. On reaching 1, it moves to the hold step
        // and fires the "exit_show" musical event once.
        mScrollOffsetValueX += aDelta * 0.5f;
        if (mScrollOffsetValueX > 1) {
          mScrollOffsetValueX = 1;
          mShowingStairStep++;
          Commands.PerformMusicalEventByCurrentStage("exit_show");
        }
        affectCameraX = true;
      } else if (mShowingStairStep == 2) {
        // During the hold, affectCameraX stays false, so the offsets keep the values from the end
        // of step 1.
        mWait += aDelta;
        if (mWait > 1) {
          mShowingStairStep++;
        }
      } else if (mShowingStairStep == 3) {
        // Pans back at 1 per second, so the return takes one second. Landing on 0 releases
        // WaitUntilStairWasShowed.
        mScrollOffsetValueX -= aDelta;
        if (mScrollOffsetValueX < 0) {
          mScrollOffsetValueX = 0;
          mShowingStairStep = 0;
        }
        affectCameraX = true;
      }

      if (affectCameraX) {
        // At full progress, X reaches 640. Y is eased from MathBasics.GetValuePortion of the
        // progress with 0.25 and 1, then scaled by -32. During steps 1 and 3 this replaces the
        // idle-step Y offset.
        GameField.Inst.CameraOffsetX = MathBasics.Round(Interpolation.EaseInOutQuad(mScrollOffsetValueX) * 640);
        GameField.Inst.CameraOffsetY = MathBasics.Round(Interpolation.EaseInOutQuad(
          MathBasics.GetValuePortion(mScrollOffsetValueX, 0.25f, 1)) * -32);
      }
    }

    public override void PerformEvent(int aIndex) {
    }
  }
}
