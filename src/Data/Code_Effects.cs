/*
 * Produces the visual and audio feedback for gameplay events: flying debris, floor dust, floating
 * text, death voices, flashes, screen shakes and HUD blinks. Debris comes from ThrowPhysicEffect,
 * which the door and wall break effects call in loops. Those loops draw random offsets and
 * velocities from the stage manager's random source, and some of them chain SetFlag on the
 * returned character. Floor effects pick a random point in a rectangle placed relative to a
 * character and pass it to GameField. Text popups go through CreateMessageEffect: the character
 * overload works out a head-relative position and then calls the coordinate overload.
 */
using System;
using System.Linq;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using DorteRia;

namespace BeatEmUpGame.Data
{
	public static partial class Code
	{
		internal static partial class Effects //this static class is auto-generated. Use Edition > Create/Push Code
		{


            //This is custom code! Edit from here and beyond this comment (Section 29)************************************Callbacks
            //User Functions
            internal static GameCharacter ThrowPhysicEffect(string anim, int x, int y, int z, int xOffset, int yOffset, int zOffset,
                float xVel, float yVel, float zVel, FacingDirection dir, string animSource = null, string imageSource = null)
            {
                // The new character is built at the given world position, facing dir. The offsets
                // are applied separately further down, so that they are relative to that spawn
                // point.
                var info = new GameCharacter.InitializationParameters("physic_effect", x, y, z, dir, "default", null, "?", "effect", null, null);
                // The manager returns only an id, so the character is fetched back by that id. The
                // cast means g is null if the stored object is not a GameCharacter.
                uint id = StagePlayer.Inst.Manager.AddGameCharacter(info);
                var g = StagePlayer.Inst.Manager.GetGameCharacterById(id) as GameCharacter;

                // The anim and image libraries are swapped only when a source is given. This
                // happens before TrySetAnim so that anim is looked up in the chosen library.
                if (animSource != null)
                    g.ChangeAnimLibrary(animSource);
                if (imageSource != null)
                    g.ChangeImageLibrary(imageSource);

                // The offset is applied without regard to facing. A negative yOffset therefore
                // always lifts the piece, whichever way it faces.
                g.MoveToRelativeWithoutDirection(xOffset, yOffset, zOffset);
                g.VelX = xVel;
                g.VelY = yVel;
                g.VelZ = zVel;
                // The character is returned so callers can chain extra setup, as the break effects
                // do with SetFlag(FLAG_IGNORE_WALLS, true).
                g.TrySetAnim(anim);
                return g;
            }
            //User Functions
            internal static void PlayDeathVoice(GameCharacter aCharacter, bool aDramaticEcho)
            {
                Sound snd = null;
                float pitch = 1.0f;
                // The descriptor name is the default sound keyword. A non-empty P_VOICE_ACCESS
                // property replaces it, which lets several characters share one set of voice
                // globals.
                string keyword = aCharacter.CurrentDescriptor.Name;
                var voiceAccess = aCharacter.GetProperty(P_VOICE_ACCESS, "");
                if (voiceAccess != "")
                {
                    keyword = voiceAccess;
                }
                // The global "snd_<keyword>_voice_death" holds comma-separated sound names, and
                // Rnd.Inst.Choose picks among the split entries. GetSound may give back null,
                // which the check below handles.
                snd = CommonData.Inst.GetSound(Rnd.Inst.Choose(Globals.GetGlobalString("snd_" + keyword + "_voice_death", "|").Split(',')));
                var aIsPlayerTeam = IsPlayerTeam(aCharacter);
                if (!aIsPlayerTeam)
                {
                    // The variation global is halved into a ± range. With the 0.2 default this
                    // gives 0.1, so the pitch falls between 0.9 and 1.1. Player-team characters
                    // skip this and keep a fixed pitch of 1.
                    var variation = Globals.GetGlobalFloat("snd_" + keyword + "_voice_death_pitch_variation", 0.2f) * 0.5f;
                    if (variation > 0)
                        pitch = aCharacter.Rnd.GetFloatBetween(1.0f - variation, 1.0f + variation);
                }
                // A per-keyword base pitch multiplies the result, whether it is randomized or
                // fixed.
                pitch *= Globals.GetGlobalFloat("snd_" + keyword + "_voice_death_pitch", 1.0f);
                if (snd != null)
                {
                    // The tag includes the character id, so each character's voice is tracked
                    // separately.
                    Commands.PlayVoice(snd, 1.0f, pitch, "voice" + aCharacter.Id);
                    if (aDramaticEcho)
                    {
                        var pitchSeparationFactor = Globals.GetGlobalFloat("snd_" + keyword + "_voice_death_echo_distance", 0.5f);
                        // Player-team echoes keep the original pitch. The others shift it down by
                        // default by 5% per repeat.
                        float echoPitch = aIsPlayerTeam ? 0 : Globals.GetGlobalFloat("snd_" + keyword + "_voice_death_echo_pitch_change", -0.05f);
                        float echoVol = Globals.GetGlobalFloat("snd_" + keyword + "_voice_death_echo_volume_change", -0.3f);
                        // Two echoes, with k = 1 and 2. Using the defaults, they start 0.5 and 1.0
                        // after the voice, at volumes 0.7 and 0.4 and at pitch × 0.95 and pitch ×
                        // 0.9.
                        for (int k = 1; k < 3; ++k)
                        {
                            Commands.PlayDelayedVoice(pitchSeparationFactor * k, snd, 1.0f + echoVol * k, pitch * (1f + echoPitch * k));
                        }
                    }
                }
            }

            //User Functions
            internal static void MakeFloorEffect(GameCharacter o, Rectangle zone, GameField.GROUND_EFFECT_TYPE effectType)
            {
                var x = o.RoundedX;
                var y = o.RoundedY;
                // Z is nudged by 1 so the effect sorts just in front of the character.
                var z = o.RoundedZ + 1;

                // The random horizontal offset is mirrored by facing, so a zone from -4 to 4 sits
                // on the side the character faces.
                x += o.Rnd.GetIntBetween(zone.Left, zone.Right) * o.DirectionValue;
                y += o.Rnd.GetIntBetween(zone.Top, zone.Bottom) * o.DirectionValue;
                
                GameField.Inst.MakeEffectAt(effectType, o, x, y, z, o.DirectionValue);
            }

            //Pyro
            internal static void MakeDoorBreakEffect(StageData.CustomSpot effSpot, bool aLeft)
            {
                ShakeScreenMaxPower();
                Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1);
                Commands.PlaySound(Assets.SND_DOOR_BREAK, 1, 1);
                // The shake, the two sounds and the flash fire once. After them, eight wood pieces
                // are thrown from the floor at the spot.
                GameField.Inst.MakeFlash(Palette.VERY_DARK_GRAY, BLEND_MODE.ADD, HALF_A_SECOND_TIME, 4);
                int dir = (aLeft) ? -1 : 1;
                // Debris starts at floor height under the spot. The character-id argument is 0
                // here.
                int floorAlt = GameField.Inst.GetFloorAt(0, effSpot.X, effSpot.Z, true);
                var rnd = StagePlayer.Inst.Manager.Rnd;
                for (int i = 0; i < 4; ++i)
                {
                    // First batch: four pieces, two of ANIM_WOOD_1 and then two of ANIM_WOOD_0.
                    // Each starts 20–60 above the floor and flies outward in dir at 48–240 while
                    // rising at 48–240. A random Z speed of up to ±60 spreads them in depth.
                    Code.Effects.ThrowPhysicEffect(i < 2 ? ANIM_WOOD_1 : ANIM_WOOD_0,
                        effSpot.X, floorAlt, effSpot.Z,
                        aLeft ? rnd.GetIntBetween(-20, 16) : rnd.GetIntBetween(-16, 20),
                        rnd.GetIntBetween(- 20 - 40, - 20),
                        rnd.GetIntBetween(-40, 40),
                        rnd.GetFloatBetween(0.2f, 1) * 4 * 60 * dir, rnd.GetFloatBetween(0.2f, 1) * -4 * 60,
                        rnd.GetFloatBetween(-1, 1) * 60,
                        aLeft ? FacingDirection.LEFT : FacingDirection.RIGHT);
                }
                // Second batch: four more pieces, 32–60 above the floor. They move against dir at
                // 24–120 and downward at 24–120, with no Z speed, and they ignore walls.
                for (int i = 0; i < 4; ++i)
                {
                    Code.Effects.ThrowPhysicEffect(i < 2 ? ANIM_WOOD_1 : ANIM_WOOD_0,
                        effSpot.X, floorAlt, effSpot.Z,
                        aLeft ? rnd.GetIntBetween(-20, 16) : rnd.GetIntBetween(-16, 20),
                        rnd.GetIntBetween(- 20 - 40, - 24 - 8),
                        rnd.GetIntBetween(-40, 40),
                        rnd.GetFloatBetween(0.2f, 1) * -2 * 60 * dir, rnd.GetFloatBetween(0.2f, 1) * 2 * 60,
                        0,
                        aLeft ? FacingDirection.LEFT : FacingDirection.RIGHT).SetFlag(FLAG_IGNORE_WALLS, true);
                }
            }

            //Pyro
            internal static void MakeWallBreakEffect(StageData.CustomSpot effSpot, bool aLeft)
            {
                // Forwards the spot's X and Z to the coordinate overload.
                MakeWallBreakEffect(effSpot.X, effSpot.Z, aLeft);
            }

            internal static void MakeWallBreakEffect(int aX, int aZ, bool aLeft)
            {
                ShakeScreenMaxPower();
                Commands.PlaySound(Assets.SND_FINAL_KICK_2, 1, 1);
                Commands.PlaySound(Assets.SND_CONCRETE_IMPACT, 1, 1);
                int dir = (aLeft) ? -1 : 1;
                int floorAlt = GameField.Inst.GetFloorAt(0, aX, aZ,true);
                var rnd = StagePlayer.Inst.Manager.Rnd;
                // Two explosions are stacked 48 and 24 above the floor before the rocks are
                // thrown.
                CreateParticleEffect(Code.SFX_EXPLOTION, aX, floorAlt - 48, aZ, 0, -1);
                CreateParticleEffect(Code.SFX_EXPLOTION, aX, floorAlt - 24, aZ, 0, -1);
                //Smoke and shake effect
                for (int i = 0; i < 4; ++i)
                {
                    // Four big rocks start 20–60 above the floor. They fly outward in dir at
                    // 48–240, rise at 48–240 and spread up to ±60 in Z.
                    Code.Effects.ThrowPhysicEffect(Code.ANIM_ROCK_BIG_GREEN, 
                        aX, floorAlt, aZ, 
                        aLeft ? rnd.GetIntBetween(-20, 16) : rnd.GetIntBetween(-16, 20),
                        rnd.GetIntBetween(- 20 - 40, - 20),
                        rnd.GetIntBetween(-40, 40),
                        rnd.GetFloatBetween(0.2f, 1) * 4 * 60 * dir, rnd.GetFloatBetween(0.2f, 1) * -4 * 60,
                        rnd.GetFloatBetween(-1, 1) * 60,
                        aLeft ? FacingDirection.LEFT : FacingDirection.RIGHT);
                }
                // Eight more rocks, the first four mid-sized and the rest small. They move at half
                // the speed of the big rocks (24–120, outward and upward), with no Z speed, and
                // they ignore walls.
                for (int i = 0; i < 8; ++i)
                {
                    Code.Effects.ThrowPhysicEffect(i < 4 ? Code.ANIM_ROCK_MID_GREEN : Code.ANIM_ROCK_SMALL_GREEN, 
                        aX, floorAlt, aZ,
                        aLeft ? rnd.GetIntBetween(-20, 16) : rnd.GetIntBetween(-16, 20),
                        rnd.GetIntBetween(-20 - 40, -24 - 8),
                        rnd.GetIntBetween(-40, 40),
                        rnd.GetFloatBetween(0.2f, 1) *  2 * 60 * dir, rnd.GetFloatBetween(0.2f, 1) * -2 * 60,
                        0,
                        aLeft ? FacingDirection.LEFT : FacingDirection.RIGHT).SetFlag(FLAG_IGNORE_WALLS, true);
                }
                GameField.Inst.MakeFlash(Palette.WHITE, BLEND_MODE.ADD, HALF_A_SECOND_TIME * 1.5f, 4);
            }

            //NinjaHuman
            internal static void MakeFailSpAttack(GameCharacter o)
            {
                // Almost-dead characters get no feedback at all.
                if (o.IsFlagEnabled(FLAG_ALMOST_DEAD))
                    return;
                SetBlinkValues(o, Palette.BLACK, null, 0.06666667f);
                o.SetBlinkTime(0.13333334f);
                
                // The blink and the HUD blink repeat on every failed attempt. The message and the
                // sound are rate-limited by the timer check that follows.
                StagePlayer.Inst.BlinkHud(o, Palette.DARK_RED, 1, 15);
                if (o.IsTimerRunning(T_FAIL_SP_EFFECT))
                    return;
                // The half-second timer lets only the first failure in each window show the popup
                // and play the cancel sound.
                o.AddTimer(T_FAIL_SP_EFFECT, HALF_A_SECOND_TIME, false);
                CreateMessageEffect("MSG_SP_NOT_AVAILABLE", o, false);
                Commands.PlaySound(Assets.SND_MENU_CANCEL,1,1);

            }
            //ExtraCommon
            internal static void CreateMessageEffect(string msg, GameCharacter o, bool good = false)
            {
                // Good messages appear at full height and others at three quarters of it. With
                // Tallness 64, y is IntY - 64 or IntY - 48. Z + 4 draws the text in front of the
                // character.
                CreateMessageEffect(msg, o.IntX, o.IntY + (good ? -o.Tallness : (int)(-o.Tallness * 0.75f)), o.IntZ + 4, good);
            }
            
            //ExtraCommon
            internal static void CreateMessageEffect(string msg, int x, int y, int z, bool good, bool autoTranslated = true)
            {
                // msg is treated as a text key and translated unless the caller passes
                // autoTranslated = false.
                if (autoTranslated)
                    msg = Assets.TEXT_MANAGER.GetText(msg);
                Color color1 = Palette.WHITE;
                Color color2 = Palette.GREEN;
                if (!good)
                {
                    color1 = Palette.LIGHT_GRAY;
                    color2 = Palette.ORANGE;
                }
                // Good messages use white/green and are given -16 for that argument. Bad ones use
                // light gray/orange and 8, and they pass true in the final flag.
                var message = new MessageEffect(msg, x, y, z, color1, color2, 0, good ? -16 : 8, !good);
                StagePlayer.Inst.Manager.AddEffect(message);
            }

            //ExtraCommon
            internal static void MakeFillSpMeterEffect(GameCharacter o)
            {
                // Only characters that are registered players and are under player control blink
                // the HUD. CPU-controlled or demo players are skipped.
                if (!StagePlayer.Inst.IsPlayer(o)||o.ControlMode != GameCharacter.CONTROL_MODE.PLAYER)
                    return;
                StagePlayer.Inst.BlinkHud(o, Palette.Nes.SKY_BLUE_LV3, 0.25f, 15);
            }

            //Selfdesture
            internal static void CharacterShake(GameCharacter o)
            {
                // A short, weak shake lasting a little over a tenth of a second.
                o.ShakeForce = 1;
                o.ShakeTime = 0.06666667f;
            }

            //CommonCore
           internal static void NinjaSmokeBomb(GameCharacter o)
           {
               // One explosion at the feet and one 32 higher, both at Z + 2 so they draw in front
               // of the character.
               MakeEffectsByName("*" + Code.SFX_EXPLOTION, o.RoundedX, o.RoundedY, o.RoundedZ + 2, 0, o.DirectionValue);
               MakeEffectsByName("*" + Code.SFX_EXPLOTION, o.RoundedX, o.RoundedY - 32, o.RoundedZ + 2, 0, o.DirectionValue);
               Commands.PlayTaggedSound(o, Assets.SND_FLAME_THROWER, "", false, 2f, 2.5f, 0.5f);
               Commands.PlayTaggedSound(o, Assets.SND_PUNCH, "", false, 0.25f, 0.5f, 0.5f);
           }

			//This is custom code! Edit upper this comment (Section 29)*******************************************Callbacks
			
		}
	}
}
