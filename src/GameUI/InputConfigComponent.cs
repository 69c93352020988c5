/*
 * Runs an interactive screen that binds nine game actions to keyboard keys or gamepad axes and
 * buttons, and keeps the results in the shared save data keyed by a device string. Process works
 * as a state machine driven by mInitialWaitInput, mKeyboardMode, mKeyboardIndex and mTouchCount:
 * it waits for any device, picks or creates a profile, captures one binding per call until the
 * profile is full, and then asks for confirmation. Escape steps back one binding, restarts a full
 * profile, or drops the device and goes back to waiting. Draw renders the same state as a
 * controller diagram plus text panels, and Update pops the component once it has been deselected
 * and its focus value has faded to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Core;
using BeatEmUpGame.Data;
using BeatEmUpGame.UI;
using IxnoNix.Services;
using BeatEmUpGame.GameStates;
using System.Xml;

namespace BeatEmUpGame.GameUI
{
	internal class InputConfigComponent : UIComponent
	{
		public enum ProfileInputDevices
		{
			KEYBOARD_1,
			KEYBOARD_2,
			KEYBOARD_3,
		}

		/// <summary>
		/// The order of these names fixes the slot numbers used in every Data.Indexs array (0 UP
		/// through 8 BACK), and their lower-case forms are the XML attribute names.
		/// </summary>
		public static readonly string[] OriginalIndexNames = new string[]
		{
			"UP", "DOWN", "LEFT", "RIGHT",
			"ATTACK", "JUMP", "SPECIAL",
			"START", "BACK",
		};
		/// <summary>
		/// Per-instance copy that InitializeTexts overwrites with localized labels; it is used only
		/// for display, while lookups and XML use OriginalIndexNames.
		/// </summary>
		public string[] IndexNames = new string[]
		{
			"UP", "DOWN", "LEFT", "RIGHT",
			"ATTACK", "JUMP", "SPECIAL",
			"START", "BACK",
		};

		/// <summary>
		/// One device profile: one binding per action slot plus the axis sign flags used by
		/// gamepads.
		/// </summary>
		public class Data
		{
			/// <summary>
			/// A value of -1 means unassigned. Keyboard profiles hold key codes; gamepad profiles
			/// hold an axis index in slots 0 to 3 and a button number in slots 4 to 8.
			/// </summary>
			public int[] Indexs { get; private set; }
			/// <summary>
			/// Set during capture when pressing the direction reads as the axis's negative side;
			/// Draw and GetBoolForKeyDisplay flip the polled side with it.
			/// </summary>
			public bool PositiveHorizontal;
			public bool PositiveVertical;
			public uint JoyID;
			public bool IsKeyboard;

			/// <summary>
			/// Fills every slot with a fixed key, so a profile built here passes IsValid at once.
			/// </summary>
			internal static Data CreateKeyboard()
			{
				Data retval = CreateEmptyKeyboard();
				int i = 0;
				retval.Indexs[i++] = (int)Key.Up;
				retval.Indexs[i++] = (int)Key.Down;
				retval.Indexs[i++] = (int)Key.Left;
				retval.Indexs[i++] = (int)Key.Right;
				retval.Indexs[i++] = (int)Key.X;
				retval.Indexs[i++] = (int)Key.C;
				retval.Indexs[i++] = (int)Key.Z;
				retval.Indexs[i++] = (int)Key.Enter;
				retval.Indexs[i++] = (int)Key.RSystem;
				return retval;
			}
			/// <summary>
			/// Every other factory starts from here, so each array has exactly
			/// OriginalIndexNames.Length slots, all at -1.
			/// </summary>
			internal static Data CreateEmpty()
			{
				Data retval = new Data();
				retval.Indexs = new int[OriginalIndexNames.Length];
				for(int i = 0; i < retval.Indexs.Length; ++i)
				{
					retval.Indexs[i] = -1;
				}
				retval.JoyID = 0;
				retval.IsKeyboard = false;
				return retval;
			}
			internal static Data CreateEmptyKeyboard()
			{
				Data retval = CreateEmpty();
				retval.IsKeyboard = true;
				return retval;
			}
			internal static Data CreateEmptyJoystick(uint aJoyID)
			{
				Data retval = CreateEmpty();
				retval.IsKeyboard = false;
				retval.JoyID = aJoyID;
				return retval;
			}

			/// <summary>
			/// The numbers are stored as written: slots 0 and 1 share one axis, slots 2 and 3 share
			/// another, and slots 4 to 8 hold button numbers.
			/// </summary>
			internal static Data CreateXboxGamePad(uint aId)
			{
				Data retval = CreateEmpty();

				int i = 0;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 0;
				retval.Indexs[i++] = 0;
				retval.Indexs[i++] = 2;
				retval.Indexs[i++] = 0;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 7;
				retval.Indexs[i++] = 6;

				retval.PositiveHorizontal = true;
				retval.PositiveVertical = true;
				retval.IsKeyboard = false;
				retval.JoyID = aId;
				return retval;
			}
			/// <summary>
			/// Same layout as CreateXboxGamePad, with different axis and button numbers.
			/// </summary>
			internal static Data CreatePs2Controller(uint aId)
			{
				Data retval = CreateEmpty();

				int i = 0;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 0;
				retval.Indexs[i++] = 0;
				retval.Indexs[i++] = 3;
				retval.Indexs[i++] = 2;
				retval.Indexs[i++] = 1;
				retval.Indexs[i++] = 10;
				retval.Indexs[i++] = 9;

				retval.PositiveHorizontal = true;
				retval.PositiveVertical = true;
				retval.IsKeyboard = false;
				retval.JoyID = aId;
				return retval;
			}

			/// <summary>
			/// ToArray gives the copy its own array, so capture edits to the live profile leave
			/// this copy intact for RestoreCurrent.
			/// </summary>
			internal Data GetCopy()
			{
				Data retval = new Data();
				retval.Indexs = this.Indexs.ToArray();
				retval.PositiveHorizontal = this.PositiveHorizontal;
				retval.PositiveVertical = this.PositiveVertical;
				retval.JoyID = this.JoyID;
				retval.IsKeyboard = this.IsKeyboard;
				return retval;
			}

			/// <summary>
			/// Writes one attribute per action, named by the lower-case original name, for example
			/// attack="4"; signs are written as "+" or "-".
			/// </summary>
			internal XmlElement CreateXMLElement(string key, XmlDocument xml)
			{
				XmlElement retval = xml.CreateElement("InputProfile");

				retval.SetAttribute("device", key);
				retval.SetAttribute("joy_id", this.JoyID.ToString());
				retval.SetAttribute("is_keyboard", this.IsKeyboard.ToString().ToLowerInvariant());
				retval.SetAttribute("sign_h", this.PositiveHorizontal ? "+" : "-");
				retval.SetAttribute("sign_v", this.PositiveVertical ? "+" : "-");
				for(int i = 0; i < OriginalIndexNames.Length; ++i)
				{
					retval.SetAttribute(OriginalIndexNames[i].ToLowerInvariant(), Indexs[i].ToString());
				}

				return retval;
			}

			/// <summary>
			/// Needs Indexs already allocated, so call it on an instance from one of the factories.
			/// A sign attribute that is missing or anything other than "-" reads as positive, while
			/// a missing joy_id, is_keyboard or action attribute makes the Parse calls throw.
			/// </summary>
			internal void ReadFromXML(XmlElement xml)
			{
				PositiveHorizontal = xml.GetAttribute("sign_h") != "-";
				PositiveVertical = xml.GetAttribute("sign_v") != "-";
				JoyID = uint.Parse(xml.GetAttribute("joy_id"));
				IsKeyboard = bool.Parse(xml.GetAttribute("is_keyboard"));
				for(int i = 0; i < OriginalIndexNames.Length; ++i)
				{
					Indexs[i] = int.Parse(xml.GetAttribute(OriginalIndexNames[i].ToLowerInvariant()));
				}
			}

			/// <summary>
			/// A profile counts as complete only when no slot is negative.
			/// </summary>
			internal bool IsValid()
			{
				for(int i = 0; i < Indexs.Length; ++i)
				{
					if (Indexs[i] < 0) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Static, yet SetValidKeys rebuilds it every time an instance starts.
		/// </summary>
		static List<int> mValidKeys;
		/// <summary>
		/// Reused buffer for CleanConfigs, so the dictionary is not changed while it is being
		/// enumerated.
		/// </summary>
		List<string> mTempList = new List<string>();
		bool mKeyboardMode;
		/// <summary>
		/// Index of the next slot to capture; when it equals IndexNames.Length the profile is full
		/// and the confirm prompt is shown.
		/// </summary>
		int mTouchCount;
		float mTime;
		string mShowText;
		string mShowWarningText;
		float mShowWarningTime;
		/// <summary>
		/// Copy of FocusedValue taken in Update; Draw uses it to fade and slide everything in.
		/// </summary>
		float mEnterValue;
		/// <summary>
		/// True while waiting for the first press that picks a device.
		/// </summary>
		bool mInitialWaitInput;
		/// <summary>
		/// Key into ConfigByType for the device being edited, such as "KEYBOARD_2" or a joystick
		/// description; an empty string means no device.
		/// </summary>
		string mJoystickType;
		uint mJoystickIndex;
		/// <summary>
		/// Zero while keyboard mode still has to choose which of the three keyboard profiles to
		/// edit; 1 to 3 once chosen.
		/// </summary>
		int mKeyboardIndex;
		/// <summary>
		/// Backup of the saved profile taken when editing starts; null means the profile was newly
		/// created and should be removed on cancel.
		/// </summary>
		Data mTemp;
		Dictionary<int, string> mKeyNames; 
		ImageFont mBigFont;

		/// <summary>
		/// Points straight at the save data, so every edit here changes the stored profiles with no
		/// separate commit step.
		/// </summary>
		private Dictionary<string, Data> ConfigByType { get { return SaveData.Inst.InputData; } }

		/// <summary>
		/// Removes every profile; later presses then rebuild defaults through Process.
		/// </summary>
		public void SetDefault()
		{
			ConfigByType.Clear();
		}

		// Textos editáveis
		string mTxtDeviceConfiguration = "DEVICE CONFIGURATION";
		string mTxtDeviceType = "DEVICE TYPE";
		string mTxtListeningAnyNewDevicesInput = "LISTENING ANY NEW DEVICES INPUT";
		string mTxtWaitingDeviceInput = "WAITING DEVICE INPUT";
		string mTxtCurrentKeyboardKeys = "CURRENT KEYBOARD KEYS";
		string mTxtCurrentGamepadButtons = "CURRENT GAMEPAD BUTTONS";
		string mTxtNoInputDeviceSelected = "NO INPUT DEVICE SELECTED";
		string mTxtRegisteredDevices = "REGISTERED DEVICES";
		string mTxtNoRegisteredDevices = "NO REGISTERED DEVICES";
		string mTxtPressAnyKeyOnAnyDevice = "PRESS ANY KEY ON ANY DEVICE";
		string mTxtWhenReadyPressEsc = "WHEN READY, PRESS 'ESC' KEY";
		string mTxtDeviceSelected = "{0} DEVICE SELECTED!";
		string mTxtConfigureFor2Players = "CONFIGURE FOR 2 PLAYERS?";
		string mTxtPress2or1 = "Press '2' to set 2P keys or press '1' to modify 1P keys";
		string mTxtConfigureForWichPlayers = "CONFIGURE FOR WHICH PLAYER?";
		string mTxtPress3or2or1 = "Choose which players\npressing '1', '2' OR '3' key";
		string mTxtDeviceSelectedLower = "{0} device selected!";
		string mTxtPressEscToCancel = "press 'ESC' key to cancel.";
		string mTxtIsThisConfigOk = "IS THIS CONFIGURATION OK?";
		string mTxtPressEnterOrEscape = "Press 'ENTER' to accept or 'ESCAPE' to config again";
		string mTxtPressXKey = "PRESS '{0}' KEY";
		string mTxtInvalidKey = "INVALID KEY!... choose another!";
		string mTxtAlreadyAssingedKeyX = "ALREADY ASSIGNED KEY \"{0}\"!";
		string mTxtAlreadyUsedOnXProfile = "ALREADY USED ON {0} PROFILE!";
		string mTxtPressUp = "PRESS 'UP' DIRECTION";
		string mTxtPressLeft = "PRESS 'LEFT' DIRECTION";
		string mTxtPressXButton = "PRESS '{0}' BUTTON";
		string mTxtAlreadySetButtonX = "ALREADY SET BUTTON '{0}'!";



		/// <summary>
		/// Callback supplied by the owner and run by DoEndAction when the screen is left.
		/// </summary>
		System.Action EndAction;

		public InputConfigComponent(System.Action OnLeave)
		{
			this.EndAction = OnLeave;
			this.Skin = UI.UISkin.Default;
			this.IsSelectable = true;
			OnStart();
		}

		/// <summary>
		/// Puts the state machine in its initial waiting state and builds the key tables; it must
		/// run before the first Process or Draw because both read mKeyNames and mValidKeys.
		/// </summary>
		protected void OnStart()
		{
			this.InitializeTexts();
			mKeyboardMode = true;
			mTouchCount = 0;
			mTime = 0;
			mShowText = "";
			mShowWarningText = "";
			mShowWarningTime = 0;
			mEnterValue = 0;
			mInitialWaitInput = true;
			mJoystickType = "";
			mKeyboardIndex = 0;
			mTemp = null;
			this.SetValidKeys();
		}

		/// <summary>
		/// Only keys added here can be bound; any other pressed key makes GetFirstPressedKey report
		/// -2. mKeyNames also maps -1 to "---" so Draw can show empty slots.
		/// </summary>
		void SetValidKeys()
		{
			InputConfigComponent.mValidKeys = new List<int>();
			mKeyNames = new Dictionary<int, string>();

			mKeyNames[-1] = "---";

			AddKey(Key.Up);
			AddKey(Key.Down); AddKey(Key.Left); AddKey(Key.Right);
			AddKey(Key.Space); AddKey(Key.Tab); AddKey(Key.Backspace);
			AddKey(Key.Subtract); AddKey(Key.Insert); AddKey(Key.Delete);
			AddKey(Key.End); AddKey(Key.Home);
			AddKey(Key.PageDown); AddKey(Key.PageUp);

			AddKey(Key.Enter); AddKey(Key.Numpad0);
			AddKey(Key.Numpad1); AddKey(Key.Numpad2); AddKey(Key.Numpad3);
			AddKey(Key.Numpad4); AddKey(Key.Numpad5); AddKey(Key.Numpad6);
			AddKey(Key.Numpad7); AddKey(Key.Numpad8); AddKey(Key.Numpad9);
			AddKey(Key.NumpadEnter); AddKey(Key.NumpadMinus);
			AddKey(Key.NumpadAdd); AddKey(Key.NumpadDecimal);
			AddKey(Key.NumpadDivide); AddKey(Key.NumpadMultiply);

			AddKey(Key.SemiColon); AddKey(Key.Slash);
			AddKey(Key.Tilde); AddKey(Key.LBracket);
			AddKey(Key.RBracket); AddKey(Key.Quote);
			AddKey(Key.RSystem); AddKey(Key.LSystem);
			AddKey(Key.Comma); AddKey(Key.Dash);
			AddKey(Key.Equal); AddKey(Key.Menu);
			AddKey(Key.Period); AddKey(Key.Pause);

			AddKey(Key.Num0); AddKey(Key.Num1);
			AddKey(Key.Num2); AddKey(Key.Num3);
			AddKey(Key.Num4); AddKey(Key.Num5);
			AddKey(Key.Num6); AddKey(Key.Num7);
			AddKey(Key.Num8); AddKey(Key.Num9);

			AddKey(Key.Q); AddKey(Key.W); AddKey(Key.E);
			AddKey(Key.R); AddKey(Key.T); AddKey(Key.Y);
			AddKey(Key.U); AddKey(Key.I); AddKey(Key.O);
			AddKey(Key.P); AddKey(Key.A); AddKey(Key.S);
			AddKey(Key.D); AddKey(Key.F); AddKey(Key.G);
			AddKey(Key.H); AddKey(Key.J); AddKey(Key.K);
			AddKey(Key.L); AddKey(Key.Z); AddKey(Key.X);
			AddKey(Key.C); AddKey(Key.V); AddKey(Key.B);
			AddKey(Key.N); AddKey(Key.M);
		}

		/// <summary>
		/// Dictionary.Add throws if the same code is added twice, so each key may appear only once
		/// in SetValidKeys.
		/// </summary>
		void AddKey(Key key)
		{
			InputConfigComponent.mValidKeys.Add((int)key);
			mKeyNames.Add((int)key, key.ToString().ToUpperInvariant());
		}

		/// <summary>
		/// The warning timer counts down to zero and stops there; Process and Draw only test
		/// whether it is above zero.
		/// </summary>
		public override void Update(float aDelta)
		{
			base.Update(aDelta);
			this.mEnterValue = this.FocusedValue;
			mTime += aDelta;
			mShowWarningTime -= aDelta;
			if (mShowWarningTime < 0) mShowWarningTime = 0;

			TitleState.HideTitle();
			// DoEndAction clears IsSelectable; once the focus animation reaches zero and this is
			// the top component, the title comes back and the component removes itself.
			if (!IsSelectable && FocusedValue == 0f && Container.TopComponent == this)
			{
				TitleState.ShowTitle();
				Container.Pop();
			}
		}

		/// <summary>
		/// Runs one step per call. The order of the branches below matters: device detection, then
		/// keyboard profile choice, then Escape handling, then the confirm prompt, and binding
		/// capture only after all of those.
		/// </summary>
		public override void Process(InputProvider input, float delta)
		{
			base.Process(input, delta);

			//ATENÇÃO: É a esperar o teclado ou o joystick
			if (mInitialWaitInput)
			{
				// Escape can leave from here only when at least one profile exists, so the first
				// run cannot exit without a configuration.
				mShowText = mTxtPressAnyKeyOnAnyDevice;
				if (ConfigByType.Count > 0)
				{
					SetShowWarning("(" + mTxtWhenReadyPressEsc + ")");
					if (Keyboard.IsPressed(Key.Escape))
					{
						this.DoEndAction();
						return;
					}
				}

				//verifica se alguma das teclas válidas foi pressionada
				foreach (int k in mValidKeys)
				{
					// Keyboard wins over gamepads on the same frame because this loop returns
					// first; the profile is not chosen yet, so mKeyboardIndex stays 0 and the next
					// call enters the profile-choice branch.
					if (Keyboard.IsPressed(k))
					{
						mInitialWaitInput = false;
						mKeyboardMode = true;
						mKeyboardIndex = 0;
						mJoystickType = "KEYBOARD";
						return;
					}
				}

				//verifica se um dos joystick detectados teve algum botão pressionado
				for (uint i = 0; i < 4; ++i)
				{
					// Scans pads 0 to 3 and buttons 0 to 15; the first pressed pair picks the
					// device and pad index.
					for (uint j = 0; j < 16; ++j)
					{
						if (Joypad.IsPressed(i, j))
						{
							mInitialWaitInput = false;
							mKeyboardMode = false;
							// The description string becomes the dictionary key, so two pads with
							// the same description share one profile.
							mJoystickType = Commands.GetCurrentJoyDescription(i);
							mJoystickIndex = i;
							SetShowWarning(string.Format(mTxtDeviceSelected, mJoystickType));

							//configura o joystick
							if (!ConfigByType.ContainsKey(mJoystickType))
							{
								// New pads get a full default profile (mTouchCount at the end), so
								// the next step is the confirm prompt; descriptions matching
								// neither prefix also get the CreateXboxGamePad layout.
								if (mJoystickType.StartsWith("[GAMEPAD[MAPPED]"))
								{//configuração padrão para joystick xbox
									ConfigByType.Add(mJoystickType, Data.CreateXboxGamePad(i));
									mTouchCount = IndexNames.Length;
								}
								else if (mJoystickType.StartsWith("[GAMEPAD[UNMAPPED]"))
								{//configuração padrão para controles PS2
									ConfigByType.Add(mJoystickType, Data.CreatePs2Controller(i));
									mTouchCount = IndexNames.Length;
								}
								else
								{
									ConfigByType.Add(mJoystickType, Data.CreateXboxGamePad(i));
									mTouchCount = IndexNames.Length;
								}
								mTemp = null;
							}
							//recupera configuração anterior
							else
							{
								// A saved profile is backed up in mTemp and goes straight to
								// confirmation; if any slot is unassigned it is replaced with an
								// empty profile and capture starts from slot 0 with no backup.
								Data saved = ConfigByType[mJoystickType];
								mTouchCount = IndexNames.Length;
								mTemp = saved.GetCopy();
								for (int k = 0; k < IndexNames.Length; ++k)
								{
									if (saved.Indexs[k] == -1)
									{
										mTouchCount = 0;//corrige dados defeituosos
										mTemp = null;//se corrigiu, ignora a configuração anterior, cancelando o clean ese algo ser apertado na config.
										ConfigByType[mJoystickType] = Data.CreateEmptyJoystick(i);
										break;
									}
								}
							}
							return;
						}
					}
				}
				return;
			}
			//se estiver esperando input do teclado, para iniciar configuração
			else if (!mInitialWaitInput && mKeyboardMode && mKeyboardIndex < 1)
			{
				// Escape before a keyboard profile is chosen returns to the waiting state and
				// drops every incomplete profile.
				if (Keyboard.IsPressed(Key.Escape))
				{
					//libera o componente para voltar ao título.
					mTouchCount = 0;
					mJoystickType = "";
					mJoystickIndex = 0;
					mKeyboardIndex = 0;
					mInitialWaitInput = true;
					mTemp = null;
					this.CleanConfigs();
					App.Inst.Log("Cancel Current Configuration");
					return;
				}
				//só faz pergunta 2 vezes, ninguém vai querer configurar mais que 3 personagens.

				if (!ConfigByType.ContainsKey("KEYBOARD_1"))
				{
					// With no KEYBOARD_1 the first profile is chosen without asking.
					mKeyboardIndex = 1;
					mTemp = null;
				}
				else
				{
					int wich;
					if (!ConfigByType.ContainsKey("KEYBOARD_2"))
					{
						// With only KEYBOARD_1 present, '1' edits it and '2' creates the second
						// profile; with no answer the method returns and asks again next frame.
						mShowText = mTxtConfigureFor2Players;
						SetShowWarning(mTxtPress2or1);
						if (Keyboard.IsPressed(Key.Num1))
						{
							wich = 1;
							mTemp = null;
							App.Inst.Log("Choose Modify Player 1 Keys");
						}
						else if (Keyboard.IsPressed(Key.Num2))
						{
							wich = 2;
							mTemp = null;
							App.Inst.Log("Choose Sets Player 2 Keys");
						}
						else
						{
							return;
						}
					}
					else
					{
						// With KEYBOARD_2 present, all three profiles are offered even if
						// KEYBOARD_3 does not exist yet.
						mShowText = mTxtConfigureForWichPlayers;
						SetShowWarning(mTxtPress3or2or1);
						if (Keyboard.IsPressed(Key.Num1))
						{
							wich = 1;
							mTemp = null;
							App.Inst.Log("Choose Modify Player 1 Keys");
						}
						else if (Keyboard.IsPressed(Key.Num2))
						{
							wich = 2;
							mTemp = null;
							App.Inst.Log("Choose Modify Player 2 Keys");
						}
						else if (Keyboard.IsPressed(Key.Num3))
						{
							wich = 3;
							mTemp = null;
							App.Inst.Log("Choose Modify Player 3 Keys");
						}
						else
						{
							return;
						}
					}
					mKeyboardIndex = wich;
				}

				//configura o kbd
				mJoystickType = "KEYBOARD_" + mKeyboardIndex;
				SetShowWarning(string.Format(mTxtDeviceSelectedLower, mJoystickType));
				
				if (!ConfigByType.ContainsKey(mJoystickType))
				{
					// Default keys skip the cross-profile duplicate check, so they are used only
					// when slot 1 is new and no other keyboard profile exists; in every other case
					// the new profile starts empty and every key is captured.
					if (mKeyboardIndex == 1 && !ConfigByType.ContainsKey("KEYBOARD_2") && !ConfigByType.ContainsKey("KEYBOARD_3"))
					{
						ConfigByType.Add(mJoystickType, Data.CreateKeyboard());
						mTouchCount = IndexNames.Length;
						App.Inst.Log("Setup default keyboard config");
					}
					else
					{
						ConfigByType.Add(mJoystickType, Data.CreateEmptyKeyboard());
						App.Inst.Log("Setup empty keyboard config");
						mTouchCount = 0;
					}
				}
				else
				{
					// Same backup-or-reset handling as for a saved gamepad profile above.
					Data saved = ConfigByType[mJoystickType];
					mTouchCount = IndexNames.Length;
					mTemp = saved.GetCopy();
					for (int k = 0; k < IndexNames.Length; ++k)
					{
						if (saved.Indexs[k] == -1)
						{
							mTouchCount = 0;//corrige dados defeituosos
							mTemp = null;//se corrigiu, ignora a configuração anterior, cancelando o clean se algo ser apertado na config.
							ConfigByType[mJoystickType] = Data.CreateEmptyKeyboard();
							break;
						}
					}
				}
				return;
			}

			//mostra o aviso para cancelar
			if(!mInitialWaitInput && mTouchCount == 0)
			{
				// Applies during capture of an empty profile. The XOR lets other warnings run out
				// first, then shows the cancel hint and keeps refreshing it each frame while it is
				// showing, so it stays visible.
				if(!mKeyboardMode || mKeyboardIndex >= 1)
				{
					if((mShowWarningText == mTxtPressEscToCancel) ^ (mShowWarningTime <= 0))
					{
						SetShowWarning(mTxtPressEscToCancel);
					}
				}
			}

			//verifica se deseja recuar
			if (Keyboard.IsPressed(Key.Escape))
			{
				// A full profile restarts at slot 0; a partial one steps back one slot; an empty
				// one is restored from mTemp or removed, and the screen goes back to waiting.
				if (mTouchCount >= IndexNames.Length)
				{
					//zera, caso pressione esc, para poder repetir a configuração
					mTouchCount = 0;
				}
				else if (mTouchCount > 0)
				{
					//esc reverte contagem...
					mTouchCount--;
					if (mTouchCount < 0)
					{
						mTouchCount = 0;
					}
				}
				else
				{
					//libera o componente para voltar ao título.
					RestoreCurrent();
					mTouchCount = 0;
					mJoystickType = "";
					mJoystickIndex = 0;
					mKeyboardIndex = 0;
					mInitialWaitInput = true;
					this.CleanConfigs();
					return;
				}
				// Gamepad directions are captured in pairs, so landing on slot 1 or 3 steps back
				// once more. Example: at slot 4, Escape gives 3 and then 2, and LEFT and RIGHT are
				// both cleared.
				if (!mKeyboardMode)
				{//Pula H e V. Por conta do esc
					if (mTouchCount == 1 || mTouchCount == 3)
					{
						mTouchCount--;//pula horizontal positive e vertical positive.
					}
				}
				//elimina tudo que estiver nas teclas seguidas...
				Data dt = ConfigByType[mJoystickType];
				for (int i = mTouchCount; i < dt.Indexs.Length; ++i)
				{
					dt.Indexs[i] = -1;
				}
				return;
			}

			//verifica se configuração foi completa
			if (mTouchCount >= IndexNames.Length)
			{
				mShowText = mTxtIsThisConfigOk;
				SetShowWarning(mTxtPressEnterOrEscape);

				// Accepting resets the state, drops every incomplete profile, and then calls
				// DoEndAction, which starts the exit through Update.
				if (Keyboard.IsPressed(Key.Enter))
				{
					App.Inst.Log("Accept Configuration");
					mInitialWaitInput = true;
					mJoystickIndex = 0;
					mKeyboardIndex = 0;
					mJoystickType = "";
					mKeyboardMode = false;
					this.CleanConfigs();
					this.DoEndAction();
				}
				return;
			}
			
			// Reaching this point needs mJoystickType to name an existing profile; every branch
			// above that sets up a device also adds one.
			Data data = ConfigByType[mJoystickType];

			//verifica se o teclado detectou alguma com as teclas válidas

			if (mKeyboardMode)
			{
				mShowText = string.Format(mTxtPressXKey, IndexNames[mTouchCount]);
				// -1 means no key is down; -2 means the lowest-numbered pressed key is not
				// bindable, which is reported as a warning.
				int ip = GetFirstPressedKey();
				if (ip == -1)
				{
					return;
				}
				if (ip == -2)
				{
					App.Inst.Log("Try Configure Invalid Key");
					SetShowWarning(mTxtInvalidKey);
					return;//tecla inválida...
				}

				bool ignore = false;
				int which = 0;
				//verifica se já foi utilizado nas outras configurações
				for (int i = 1; i <= 3; ++i)
				{
					if (i != mKeyboardIndex)
					{
						Data d = null;
						if (ConfigByType.TryGetValue("KEYBOARD_" + i, out d))
						{
							for (int r = 0; r < IndexNames.Length; ++r)
							{
								if (ip == d.Indexs[r])
								{
									which = i;
									ignore = true;
									break;
								}
							}
						}
						if (ignore) break;
					}
				}

				//verifica se já foi utilizado nessa configuração
				for (int i = 0; i < mTouchCount; ++i)
				{
					if (ip == data.Indexs[i])
					{
						ignore = true;
						break;
					}
				}
				if (ignore)
				{
					// When which is still 0 the clash is inside this profile, and the key name
					// comes from mKeyNames.
					if (which == 0)
					{
						SetShowWarning(string.Format(mTxtAlreadyAssingedKeyX, mKeyNames[ip]));
						return;
					}
					SetShowWarning(string.Format(mTxtAlreadyUsedOnXProfile, "KEYBOARD_" + which));
					return;
				}

				data.Indexs[mTouchCount] = ip;
				++mTouchCount;
			}
			else
			{
				//ATENÇÃO: abaixo considera o mJoystickIndex como o último joystick pressionado...
				if (mTouchCount < 4)
				{
					// Slots 0 to 3 are axes: UP records one axis into both UP and DOWN, and LEFT
					// records one into both LEFT and RIGHT, so mTouchCount moves by two.
					if (mTouchCount < 2)
					{
						mShowText = mTxtPressUp;
						for (int i = 0; i < 10; i++)
						{
							// Checks axes 0 to 9 in each direction. If pressing up reads as
							// direction -1, PositiveVertical becomes true; Draw and
							// GetBoolForKeyDisplay then treat -1 as UP and +1 as DOWN.
							if (Joypad.IsHDirPressed(mJoystickIndex, i, -1))
							{
								data.Indexs[mTouchCount++] = i;
								data.Indexs[mTouchCount++] = i;
								data.PositiveVertical = true;
								return;
							}
							else if (Joypad.IsHDirPressed(mJoystickIndex, i, 1))
							{
								data.Indexs[mTouchCount++] = i;
								data.Indexs[mTouchCount++] = i;
								data.PositiveVertical = false;
								return;
							}
						}
					}
					else
					{
						mShowText = mTxtPressLeft;
						for (int i = 0; i < 10; ++i)
						{
							// The vertical axis is skipped so the horizontal binding cannot reuse
							// it.
							if (i != data.Indexs[0])
							{
								if (Joypad.IsHDirPressed(mJoystickIndex, i, -1))
								{
									
									data.Indexs[mTouchCount++] = i;
									data.Indexs[mTouchCount++] = i;
									data.PositiveHorizontal = true;
									return;
								}
								else if (Joypad.IsHDirPressed(mJoystickIndex, i, 1))
								{
									data.Indexs[mTouchCount++] = i;
									data.Indexs[mTouchCount++] = i;
									data.PositiveHorizontal = false;
									return;
								}
							}
						}
					}
				}
				else
				{
					mShowText = string.Format(mTxtPressXButton, IndexNames[mTouchCount]);
					for (uint i = 0; i < 16; ++i)
					{
						if (Joypad.IsPressed(mJoystickIndex, i))
						{
							// Button slots start at 4, so only earlier button bindings are
							// compared; axis numbers in slots 0 to 3 never clash with buttons.
							for (int r = 4; r < mTouchCount; ++r)
							{
								if (data.Indexs[r] == i)
								{
									SetShowWarning(string.Format(mTxtAlreadySetButtonX, i));
									return;
								}
							}
							data.Indexs[mTouchCount++] = (int)i;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clearing IsSelectable is what lets Update pop the component once its focus value falls
		/// to zero.
		/// </summary>
		private void DoEndAction()
		{
			if (EndAction != null) EndAction();
			IsSelectable = false;
			Commands.PlaySound(Skin.SoundSelect);
		}

		/// <summary>
		/// Puts back the profile saved in mTemp, or removes the entry entirely when editing began
		/// without a backup.
		/// </summary>
		private void RestoreCurrent()
		{
			if (this.mTemp == null)
			{
				this.ConfigByType.Remove(this.mJoystickType);
			}
			else
			{
				this.ConfigByType[this.mJoystickType] = this.mTemp;
			}
		}

		/// <summary>
		/// The key labels come from "KEY_" plus each original name; every other prompt uses its
		/// English text as the lookup key.
		/// </summary>
		private void InitializeTexts()
		{
			this.mBigFont = Assets.FNT_COMIC;

			for (int i = 0; i < OriginalIndexNames.Length; ++i)
			{
				IndexNames[i] = LocalizableTextManager.Inst.GetText("KEY_" + OriginalIndexNames[i]);
			}


			Translate(ref mTxtAlreadyAssingedKeyX);
			Translate(ref mTxtAlreadySetButtonX);
			Translate(ref mTxtAlreadyUsedOnXProfile);
			Translate(ref mTxtConfigureFor2Players);
			Translate(ref mTxtConfigureForWichPlayers);
			Translate(ref mTxtCurrentGamepadButtons);
			Translate(ref mTxtCurrentKeyboardKeys);
			Translate(ref mTxtDeviceConfiguration);
			Translate(ref mTxtDeviceSelected);
			Translate(ref mTxtDeviceSelectedLower);
			Translate(ref mTxtDeviceType);
			Translate(ref mTxtInvalidKey);
			Translate(ref mTxtIsThisConfigOk);
			Translate(ref mTxtListeningAnyNewDevicesInput);
			Translate(ref mTxtNoInputDeviceSelected);
			Translate(ref mTxtNoRegisteredDevices);
			Translate(ref mTxtPress2or1);
			Translate(ref mTxtPress3or2or1);
			Translate(ref mTxtPressAnyKeyOnAnyDevice);
			Translate(ref mTxtPressEnterOrEscape);
			Translate(ref mTxtPressEscToCancel);
			Translate(ref mTxtPressLeft);
			Translate(ref mTxtPressUp);
			Translate(ref mTxtPressXButton);
			Translate(ref mTxtPressXKey);
			Translate(ref mTxtRegisteredDevices);
			Translate(ref mTxtWaitingDeviceInput);
			Translate(ref mTxtWhenReadyPressEsc);
		}

		void Translate(ref string str)
		{
			str = LocalizableTextManager.Inst.GetText(str);
		}

		/// <summary>
		/// Removes every profile that still has a negative slot. A key can be listed once per empty
		/// slot, and the repeated Remove calls only find the entry the first time.
		/// </summary>
		private void CleanConfigs()
		{
			this.mTempList.Clear();
			foreach (var config in this.ConfigByType)
			{
				for (int i = 0; i < config.Value.Indexs.Length; ++i)
				{
					if (config.Value.Indexs[i] < 0)
					{
						this.mTempList.Add(config.Key);
					}
				}
			}
			foreach (string s in this.mTempList)
			{
				ConfigByType.Remove(s);
			}
		}

		/// <summary>
		/// Each warning lasts 1.5 seconds unless a later call replaces it.
		/// </summary>
		private void SetShowWarning(string aText)
		{
			this.mShowWarningText = aText;
			this.mShowWarningTime = 1.5f;
		}

		private int GetFirstPressedKey()
		{
			// Key codes are scanned in ascending order from 0 to 324, so only the lowest pressed
			// code is judged; a pressed invalid key with a lower code hides a valid one.
			for (int ik = 0; ik < 325; ik++)
			{
				if (Keyboard.IsPressed(ik))
				{
					if (mValidKeys.Contains(ik))
					{
						return ik;
					}
					else
					{
						return -2;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Every alpha is multiplied by the enter value, and several positions move by eased
		/// amounts of one minus it, so the panel slides and fades in as focus grows.
		/// </summary>
		public override void Draw(Painter mPainter, float time, int aOffsetX, int aOffsetY, float focusValue)
		{
			Painter P = mPainter;
			float mEV = this.mEnterValue;

			int w = 86;
			int ch_ws = 72;
			// With full focus cx is 104 + 72 = 176; as focus falls the diagram slides up to 48
			// pixels to the right.
			int cx = 104 + ch_ws + (int)(Interpolation.EaseInQuad(1 - this.mEnterValue) * 48);
			int cy = w;
			int offset = 12;
			int offsetById = 12;

			//desenha KBD:
			Rectangle dr = new Rectangle(cx - 24, cy - 21, 156, 48);
			P.DrawRectangleOutlinePointless(dr, Palette.WHITE, 1f * mEV);
			dr.Height += 4;
			P.DrawGradient(dr.X, dr.Y, dr.Width, dr.Height, true,
				Palette.Nes.VIOLET_LV1, Palette.BLACK, 0.75f * mEV);
			P.DrawRectangleOutlinePointless(dr, Palette.WHITE, 1f * mEV);

			//desenha o costume
			dr.X += dr.Width / 2;
			dr.Y -= 8;
			dr.Width = 4;
			dr.Height = 9;
			dr.X -= dr.Width / 2;
			P.DrawRectangleOutlinePointless(dr, Palette.WHITE, 0.5f * mEV);


			bool b = false;

			b = GetBoolForKeyDisplay("UP");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dir_up_" + (b ? "down" : "up")), cx, cy - offsetById, 1f, 1f, 0, Palette.WHITE, 1f * mEV);
			b = GetBoolForKeyDisplay("RIGHT");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dir_right_" + (b ? "down" : "up")), cx + offset, cy, 1f, 1f, 0, Palette.WHITE, 1f * mEV);

			b = GetBoolForKeyDisplay("LEFT");
			// LEFT reuses the right-arrow image mirrored by the -1 horizontal scale, just as BACK
			// reuses the start image below.
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dir_right_" + (b ? "down" : "up")), cx - offset + 1, cy, -1f, 1f, 0, Palette.WHITE, 1f * mEV);
			b = GetBoolForKeyDisplay("DOWN");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("dir_down_" + (b ? "down" : "up")), cx, cy + offsetById, 1f, 1f, 0, Palette.WHITE, 1f * mEV);



			cx += 50; cy += 10;
			offset = 12;

			b = GetBoolForKeyDisplay("BACK");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("start_" + (b ? "down" : "up")), cx - offset, cy, -1f, 1f, 0, Palette.WHITE, 1f * mEV);

			b = GetBoolForKeyDisplay("START");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("start_" + (b ? "down" : "up")), cx + offset, cy, 1f, 1f, 0, Palette.WHITE, 1f * mEV);



			cx += 38; cy -= 10;
			offset = 14; offsetById = 12;


			b = GetBoolForKeyDisplay("ATTACK");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("btn_" + (b ? "down" : "up")), cx, cy, 1f, 1f, 0, Palette.WHITE, 1f * mEV);
			b = GetBoolForKeyDisplay("SPECIAL");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("btn_" + (b ? "down" : "up")), cx + offset + offset, cy, 1f, 1f, 0, Palette.WHITE, 1f * mEV);
			b = GetBoolForKeyDisplay("JUMP");
			P.DrawImage(Assets.IMGLIB_HUD_PROPS.GetImage("btn_" + (b ? "down" : "up")), cx + offset, cy + offsetById, 1f, 1f, 0, Palette.WHITE, 1f * mEV);

			Commands.DrawTextOnPanel(P, mTxtDeviceConfiguration,
				mBigFont, 177, (int)(24 - Interpolation.EaseInQuad(1 - mEnterValue) * 24),
				Palette.DARK_GREEN, Palette.WHITE, Palette.WHITE, 0.5f * mEV, 1f * mEV);

			if (!mInitialWaitInput)
			{
				Commands.DrawTextOnPanel(P, mTxtDeviceType + ": " + mJoystickType,
					Assets.FONT_SMALL, 177, (int)(40 - Interpolation.EaseInQuad(1 - mEnterValue) * 24),
					Palette.DARK_VIOLET, Palette.MAGENTA, Palette.WHITE, 0.5f * mEV, 1f * mEV);
			}
			else
			{
				string s = "";
				if (ConfigByType.Count > 0) s = mTxtListeningAnyNewDevicesInput;
				else s = mTxtWaitingDeviceInput;
				// The brackets grow and shrink each second: under 0.25 one pair, under 0.5 two,
				// under 0.75 three, then two again.
				float tm = mTime % 1f;
				if (tm < 0.25f)
				{
					s = "  (" + s + ")  ";
				}
				else if (tm < 0.5f)
				{
					s = " ((" + s + ")) ";
				}
				else if (tm < 0.75f)
				{
					s = "(((" + s + ")))";
				}
				else s = " ((" + s + ")) ";
				Commands.DrawTextOnPanel(P, s, Assets.FONT_SMALL, 177, (int)(40 - Interpolation.EaseInQuad(1 - mEnterValue) * 24),
					Palette.VERY_DARK_GRAY, Palette.GRAY, Color.BlendTint(Palette.GRAY, Palette.WHITE, Interpolation.Jump(tm)),
					0.5f * mEV, 1f * mEV);
			}

			int ash = MathBasics.Round(MathBasics.Median(48, 0, Interpolation.EaseOutQuad(this.mEnterValue)));
			Commands.DrawTextOnPanel(P, mShowText, mBigFont, 177, 152 + ash,
				Palette.ORANGE, Palette.WHITE, Palette.WHITE, 0.5f * mEV, 1f * mEV);

			if (mShowWarningTime > 0)
			{
				// The warning stays fully visible until its last second, then fades with the
				// remaining time.
				float temp = Math.Min(mShowWarningTime, 1f) * mEV;
				Color c1 = Palette.CreateColor((mTime % 6.2831855f) * 2, 1, 0.5f);
				Color c2 = Palette.CreateGray(0.75f + MathBasics.Sin((mTime % 6.2831855f) * 16) * 0.25f);
				Commands.DrawTextOnPanel(P, mShowWarningText, mBigFont, 177, 168 + ash,
					c1, c2, c2, 0.5f * temp, 1f * temp);
			}

			string mCurrentInput = "";
			// Here < binds before ^, and ^ before &&: the binding list is shown for a keyboard
			// with a chosen profile, or for a gamepad while mKeyboardIndex is 0.
			if (mJoystickType != "" && mKeyboardMode ^ mKeyboardIndex < 1)
			{
				if (mKeyboardMode)
				{
					mCurrentInput = " -" + mTxtCurrentKeyboardKeys + "-  \n";
					Data data = ConfigByType[mJoystickType];
					for (int i = 0; i < data.Indexs.Length; ++i)
					{
						mCurrentInput += "\n";
						// Unassigned slots show "---" through the -1 entry in mKeyNames; the slot
						// being captured is wrapped in angle brackets.
						string keyname = IndexNames[i] + " = " + mKeyNames[data.Indexs[i]];
						if (mTouchCount == i)
						{
							mCurrentInput += "<" + keyname + ">";
						}
						else
						{
							mCurrentInput += " " + keyname;
						}
					}
				}
				else
				{
					mCurrentInput = " -" + mTxtCurrentGamepadButtons + "-  \n";
					Data data = ConfigByType[mJoystickType];
					for (int i = 0; i < data.Indexs.Length; ++i)
					{
						mCurrentInput += "\n";
						int button = data.Indexs[i];
						// Slots 0 to 3 read ANALOG and the rest BUTTON. With PositiveVertical
						// true, UP gets "-" and DOWN gets "+", matching the direction in which up
						// was captured.
						string keyname = IndexNames[i] + " = " + (button == -1 ? "---" : i < 4 ? ("ANALOG " + button) : ("BUTTON " + button));
						if (i >= 0 && button > -1)
						{
							if (i < 2)
							{
								if ((data.PositiveVertical ^ (i == 1)))
									keyname += "-";
								else keyname += "+";
							}
							else if (i < 4)
							{
								if ((data.PositiveHorizontal ^ (i == 3)))
									keyname += "-";
								else keyname += "+";
							}
						}
						if (mTouchCount == i)
						{
							mCurrentInput += "<" + keyname + ">";
						}
						else
						{
							mCurrentInput += " " + keyname;
						}
					}
				}
			}
			else
			{
				mCurrentInput = " -" + mTxtNoInputDeviceSelected + "- ";
				// Without a device, the list of saved profile keys is shown instead.
				if (ConfigByType.Count > 0)
				{
					mCurrentInput += "\n\n   -" + mTxtRegisteredDevices + ":";
					foreach (var kvp in ConfigByType)
					{
						mCurrentInput += "\n    -" + kvp.Key;
					}
				}
				else
				{
					mCurrentInput += "\n\n " + mTxtNoRegisteredDevices + ".";
				}
			}
			// The list is drawn at half alpha while no device is selected.
			Commands.DrawTextOnPanel(P, mCurrentInput, Assets.FONT_SMALL,
				(int)(12 - Interpolation.EaseInQuad(1 - mEnterValue) * 24), w - 28,
				Palette.Nes.VIOLET_LV1, Palette.Nes.SKY_BLUE_LV3, Palette.WHITE,
				0.5f * mEV, (mJoystickType == "" ? 0.5f : 1f) * mEV, -1);
		}



		/// <summary>
		/// Returns true while the bound input is held, or as a blink (on for 0.125 of each 0.25
		/// seconds) for the slot now being captured; it returns false before a device and profile
		/// are chosen.
		/// </summary>
		private bool GetBoolForKeyDisplay(string aKey)
		{
			if (mInitialWaitInput || mJoystickType == "")
			{
				return false;
			}
			if (mKeyboardMode && mKeyboardIndex < 1) return false;

			for (int i = 0; i < InputConfigComponent.OriginalIndexNames.Length; ++i)
			{
				if (InputConfigComponent.OriginalIndexNames[i] == aKey)
				{
					Data data = ConfigByType[mJoystickType];
					if (mKeyboardMode)
					{
						if (Keyboard.IsDown(data.Indexs[i])) return true;
						else return (mTouchCount == i && (mTime % 0.25f) < 0.125f);
					}
					else
					{
						int b = data.Indexs[i];
						if (b >= 0)
						{
							if (aKey == "UP" || aKey == "DOWN" ||
								aKey == "LEFT" || aKey == "RIGHT")
							{
								// The polled side follows the capture rule: with
								// PositiveHorizontal true, LEFT is polled at -1 and RIGHT at +1.
								int side = 1;
								if (aKey == "LEFT")
								{
									side = (data.PositiveHorizontal) ? -1 : 1;
								}
								else if (aKey == "UP")
								{
									side = (data.PositiveVertical) ? -1 : 1;
								}
								else if (aKey == "RIGHT")
								{
									side = (data.PositiveHorizontal) ? 1 : -1;
								}
								else if (aKey == "DOWN")
								{
									side = (data.PositiveVertical) ? 1 : -1;
								}
								if (Joypad.IsHDirDown(mJoystickIndex, b, side)) return true;
							}
							else
							{
								if (Joypad.IsDown(mJoystickIndex, (uint)b)) return true;
							}
						}
						// Unbound or idle inputs fall through to the capture blink.
						return (mTouchCount == i && (mTime % 0.25f) < 0.125f);
					}
				}
			}
			return false;
		}
	}
}
