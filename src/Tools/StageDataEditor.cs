/*
 * Edits a stage's StageData inside the running game. Each frame the caller runs Update for timers
 * and animated colours, ProcessInput to read keys and mouse and change the data, and DrawHud to
 * draw markers, sector brackets and entry lists over the scene. ProcessInput is a state machine
 * over EDIT_MODE: Escape climbs back from entries to waves to sectors to the main mode. Each
 * Evaluate* call tests a key and also appends a line to the help text, so the help lists exactly
 * what was checked that frame. The selected sector, wave and entry are index/object pairs that the
 * AutoSelect* cascade keeps in range, wrapping at both ends.
 */
using System;
using System.Linq;
using System.IO;
using BeatEmUpGame.Data;
using BeatEmUpGame.Scripts;
using DorteRia;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Physic;
using Image = IxnoNix.Framework.Image;
using Shortcut = IxnoNix.Framework.Keyboard.Shortcut;

namespace BeatEmUpGame.Tools
{
	/// <summary>
	/// Owns no stage data of its own: every edit goes straight into the StageData passed to the
	/// constructor, and Load and Save move that same object to and from the file.
	/// </summary>
	public class StageDataEditor
	{
		/// <summary>
		/// Sub-modes return to their parent on Escape: START_SPOTS, CUSTOM_SPOTS and END_SPOTS go
		/// back to MAIN, WAVES goes back to SECTORS, and ENTRIES goes back to WAVES.
		/// </summary>
		private enum EDIT_MODE {MAIN, START_SPOTS, END_SPOTS, CUSTOM_SPOTS, SECTORS, WAVES, ENTRIES };

		/// <summary>
		/// Invoked by ProcessInput with 0 when the test-changes key is pressed, right before it
		/// returns true.
		/// </summary>
		public delegate void Restart(int aPassedZones);
		public ImageFont FNT_CONSOLE = Assets.FONT_DEFAULT;
		public ImageFont FNT_ENTRY_INFO = Assets.FONT_SMALL;

		/// <summary>
		/// Chooses which block of ProcessInput runs and which markers DrawHud draws.
		/// </summary>
		private EDIT_MODE mEditMode;
		private StageData mStageData;
		/// <summary>
		/// Rebuilt from empty at the start of every ProcessInput, then grown by each Evaluate* call
		/// in the order the checks run.
		/// </summary>
		private string mShortcutHelp;
		/// <summary>
		/// Set by EvaluateMoveKeys whenever a mouse button is accepted, and read by DrawHud to draw
		/// a crosshair at the mouse.
		/// </summary>
		private bool mEvaluatingMouse;
		private bool mShowHelp;
		/// <summary>
		/// Slide progress of the help panel between 0 (hidden) and 1 (shown), moved toward
		/// mShowHelp by Update.
		/// </summary>
		private float mShowHelpValue;
		private Color mSelectionColor;
		private Color mSelectionWarningColor;
		private Color mWarningColor;
		/// <summary>
		/// Editor-local clock in seconds; it drives the selection colour cycle, the warning blinks
		/// and the particle preview loop.
		/// </summary>
		private float mTime;
		private Restart mRestartMethod;
		public float ScrollOffsetX { get; set; }
		public float ScrollOffsetY { get; set; }

		#region SHORTCUTS
		public Shortcut VIEW_ON_PLAYER_1_MODE= Shortcut.Single(Key.Num1);
		public Shortcut VIEW_ON_PLAYER_2_MODE= Shortcut.Single(Key.Num2);
		public Shortcut VIEW_ON_PLAYER_3_MODE= Shortcut.Single(Key.Num3);
		public Shortcut KEY_LOAD= Shortcut.Ctrl(Key.W);
		public Shortcut KEY_SAVE= Shortcut.Ctrl(Key.S);
		public Shortcut KEY_COPY= Shortcut.Ctrl(Key.C);
		public Shortcut KEY_PASTE= Shortcut.Ctrl(Key.V);
		public Shortcut KEY_BACK= Shortcut.Single(Key.Escape);
		public Shortcut KEY_TOGGLE_HELP= Shortcut.Single(Key.F1);
		public Shortcut KEY_ENTER= Shortcut.Single(Key.Enter);
		public Shortcut KEY_DELETE= Shortcut.Ctrl(Key.Delete);
		public Shortcut KEY_ADD_NEW= Shortcut.Single(Key.Plus);
		public Shortcut KEY_SELECT_NEXT= Shortcut.Single(Key.Tab);
		public Shortcut KEY_SELECT_PREVIOUS= Shortcut.Shift(Key.Tab);
		public Shortcut KEY_SINGLE_VIEW_NEXT= Shortcut.Single(Key.Right);
		public Shortcut KEY_SINGLE_VIEW_PREVIOUS= Shortcut.Single(Key.Left);
		public Shortcut KEY_FOCUS_SCROLL= Shortcut.Ctrl(Key.Space);
		public Shortcut KEY_EDIT_START_SPOTS_MODE= Shortcut.Single(Key.S);
		public Shortcut KEY_EDIT_END_SPOTS_MODE= Shortcut.Single(Key.E);
		public Shortcut KEY_EDIT_CUSTOM_SPOTS_MODE= Shortcut.Single(Key.P);
		public Shortcut KEY_SET_NEXT_CUTSCENE_MODE= Shortcut.Single(Key.C);
		public Shortcut KEY_SET_PREV_CUTSCENE_MODE= Shortcut.Shift(Key.C);
		public Shortcut KEY_SET_NEXT_MODE= Shortcut.Single(Key.M);
		public Shortcut KEY_SET_PREVIOUS_MODE= Shortcut.Shift(Key.M);
		public Shortcut KEY_SET_NEXT_ITEM= Shortcut.Single(Key.I);
		public Shortcut KEY_SET_PREVIOUS_ITEM= Shortcut.Shift(Key.I);
		public Shortcut KEY_DECREASE_PLAYER_REQUERIMENT= Shortcut.Shift(Key.P);
		public Shortcut KEY_INCREASE_PLAYER_REQUERIMENT= Shortcut.Single(Key.P);
		public Shortcut KEY_EDIT_ORDER_UP= Shortcut.Single(Key.PageUp);
		public Shortcut KEY_EDIT_ORDER_DOWN= Shortcut.Single(Key.PageDown);
        public Shortcut KEY_CHANGE_VEL= Shortcut.Single(Key.V);
        public Shortcut KEY_CHANGE_VEL_VERTICAL= Shortcut.Single(Key.B);
	    public Shortcut KEY_TEST_CHANGES= Shortcut.Single(Key.F5);
		public Shortcut KEY_EDIT_SECTORS_MODE= Shortcut.Single(Key.Z);
		public Key KEY_SCROLL_LEFT= Key.J;
		public Key KEY_SCROLL_RIGHT= Key.L;
		public Key KEY_PRECISE= Key.RShift;
		public Key KEY_FAST= Key.LShift;
		#endregion

		/// <summary>
		/// Index 0..2 of the player spot being edited; the start-spot and end-spot modes share it.
		/// </summary>
		private int mSpotIndex;
		/// <summary>
		/// Start modes taken from the "human" state dictionary keys that begin with "entry:". If
		/// there are none, Split on the empty string still yields one empty element, so the array
		/// is never empty.
		/// </summary>
		private string[] mPlayerEntryMode;
		private string[] mPlayerEndMode;
		/// <summary>
		/// Selected custom spot; ProcessInput clamps it into range each frame before it is used,
		/// because deletions can leave it one past the end.
		/// </summary>
		private int mCustomSpotIndex;
		/// <summary>
		/// Three one-axis particles that replay an entry's initial velocity for the preview: X is
		/// horizontal, Y is vertical with gravity, and Z is depth.
		/// </summary>
		private UnidimensionalParticle mTestParticleX= new UnidimensionalParticle();
		private UnidimensionalParticle mTestParticleY= new UnidimensionalParticle();
		private UnidimensionalParticle mTestParticleZ= new UnidimensionalParticle();
		
		/// <summary>
		/// Selection chain: each index is -1 exactly when its object is null, and AutoSelectSector,
		/// AutoSelectWave and AutoSelectEntry restore that pairing after every change.
		/// </summary>
		int mSelectedSectorIndex;
		StageData.Sector mSelectedSector;
		int mSelectedWaveIndex;
		StageData.Wave mSelectedWave;
		int mSelectedEntryIndex;
		StageData.ObjectEntry mSelectedEntry;
		string[] mEntryTypes;
		string[] mItemTypes;
		private int mPlayerAmount;
		/// <summary>
		/// Separator placed between a description and its key in the help text.
		/// </summary>
		private string mNexus;
		/// <summary>
		/// Created on the first copy and then refilled with CopyValues, so it holds its own values
		/// rather than a reference to the selected entry.
		/// </summary>
		private StageData.ObjectEntry mClipboardObjectEntry;
		/// <param name="aStageData">Data to be editable.</param>
		/// <param name="autoLoad">Load data automatically from file before start.</param>
		/// <param name="aRestartMethod">Method to call for restart stage test.</param>
		public StageDataEditor(StageData aStageData, bool autoLoad, Restart aRestartMethod)
		{
			// The editor starts in MAIN mode with one player assumed and the help panel fully
			// hidden.
			mStageData= aStageData;

			mShowHelp= false;
			mShowHelpValue= mShowHelp? 1: 0;

			mEditMode= EDIT_MODE.MAIN;
			mPlayerAmount= 1;

			mSpotIndex= 0;
			mNexus= " = ";
			mRestartMethod= aRestartMethod;

			// The keys are joined into comma-separated strings and then split back. For example,
			// keys "entry:stand", "end:x" and "entry:jump_on" give the start list
			// "entry:stand,entry:jump_on"; keys matching neither prefix are ignored.
			string playerStateList= "";
			string playerEndList= "";
			var charDict= CharacterStateDictionaries.Inst.GetDictionary("human");
			foreach (var pair in charDict)
			{
				if (pair.Key.StartsWith("entry:"))
				{
					if (playerStateList.Length> 0)
					{
						playerStateList+= ",";
					}
					playerStateList+= pair.Key;
				}
				else if (pair.Key.StartsWith("end:"))
				{
					if (playerEndList.Length> 0)
					{
						playerEndList+= ",";
					}
					playerEndList+= pair.Key;
				}
			}
			mPlayerEntryMode= playerStateList.Split(new []{','});
			mPlayerEndMode= playerEndList.Split(new []{','});
			
			// Every entry type can be chosen for an entry, but only the ITEM group can be chosen
			// as a drop item.
			mEntryTypes= StageEntriesDefinitions.Inst.GetKeys();
			mItemTypes= StageEntriesDefinitions.Inst.GetKeysByGroup(StageData.ObjectType.GROUP_TYPE.ITEM).ToArray();

			// Load also runs AutoSelectSector, so the selection is valid as soon as construction
			// ends.
			if (autoLoad)
			{
				Load();
			}
		}

		public void Update(float aDelta)
		{
			// The colour formulas below depend on this growing clock; mTime%1 restarts the blink
			// phase every second.
			mTime+= aDelta;
			// Hue turns with time, giving the cycling selection colour used for valid positions.
			mSelectionColor= Palette.CreateColor(mTime*MathBasics.PI, 0.5f, 1f);
			// Sin of the seconds fraction times 2π·4 blinks four times per second between red and
			// yellow; the 0.5+0.5·sin form keeps the blend factor within 0..1.
			mSelectionWarningColor= Color.BlendTint(Palette.RED, Palette.YELLOW, 0.5f+MathBasics.Sin((mTime%1.0f)*MathBasics.PI*2.0f*4.0f)*0.5f);
			// Same blend as above at twelve cycles per second, used for items placed on invalid
			// positions.
			mWarningColor= Color.BlendTint(Palette.RED, Palette.ORANGE, 0.5f+MathBasics.Sin((mTime%1.0f)*MathBasics.PI*2.0f*12.0f)*0.5f);

			if (mShowHelp)
			{
				// At a rate of 3 per second the panel takes about a third of a second to slide
				// fully in or out, and it is clamped to 0..1.
				mShowHelpValue+= aDelta*3;
				if (mShowHelpValue> 1)
				{
					mShowHelpValue= 1;
				}
			}
			else
			{
				mShowHelpValue-= aDelta*3;
				if (mShowHelpValue< 0)
				{
					mShowHelpValue= 0;
				}
			}

			// Restarts the velocity preview whenever PassedTimeLoop reports true for the 1.0
			// period, so the trajectory replays over and over.
			if (mTime.PassedTimeLoop(aDelta, 1.0f))
			{
				ResetParticleSimulation();
			}
			
			mTestParticleX.Update(aDelta);
			mTestParticleY.Update(aDelta);
			// Gravity is assigned after Update, so it takes effect from the next frame's step.
			mTestParticleY.Force= Constants.DEFAULT_GRAVITY;
			mTestParticleZ.Update(aDelta);
		}

		/// <summary>
		/// Returns all three preview particles to the origin. Y's velocity is zeroed first so that,
		/// with no selected entry, it does not keep falling from an old speed; X and Z keep their
		/// last velocities in that case.
		/// </summary>
		private void ResetParticleSimulation()
		{
			mTestParticleX.X= 0;
			
			mTestParticleY.X= 0;
			mTestParticleY.Vel= 0;

			mTestParticleZ.X= 0;

			if (mSelectedEntry != null)
			{
				mTestParticleX.Vel= mSelectedEntry.InitialVelX;
				mTestParticleY.Vel= mSelectedEntry.InitialVelY;
				mTestParticleZ.Vel= mSelectedEntry.InitialVelZ;
			}
		}

		//keyboard handling
		public bool ProcessInput()
		{
			// Returns true when the caller should leave the editor: either Escape in MAIN or a
			// test restart. Every other path returns false.
			mShortcutHelp= "";
			mEvaluatingMouse= false;

			// Help toggle, test restart, player count, load and save are checked before the mode
			// switch, so they work in every mode.
			if (EvaluateShortcut(KEY_TOGGLE_HELP, "Toggle Help"))
			{
				mShowHelp= !mShowHelp;
			}
			
			if (EvaluateShortcut(KEY_TEST_CHANGES, "Test Changes"))
			{
				mRestartMethod(0);
				return true;
			}
			
			// EvaluateShortcutList gives -1 when no key is pressed, which becomes 0 and is
			// ignored; index 0..2 becomes 1..3 players. Pressing Num2 sets the count to 2.
			var tempPlayerAmountValue= EvaluateShortcutList("Change Player Amount", VIEW_ON_PLAYER_1_MODE, VIEW_ON_PLAYER_2_MODE, VIEW_ON_PLAYER_3_MODE)+1;
			if (tempPlayerAmountValue > 0)
			{
				mPlayerAmount= tempPlayerAmountValue;
			}
			
			if (EvaluateShortcut(KEY_LOAD, "LOAD"))
			{
				Load();
			}
			
			if (EvaluateShortcut(KEY_SAVE, "SAVE"))
			{
				Save();
			}

			// Mode changes return at once, so the rest of the frame does not read keys meant for
			// the new mode. In an else-if chain the later checks are skipped, and their help lines
			// are missing for that frame.
			if (mEditMode == EDIT_MODE.MAIN)
			{
				if (EvaluateShortcut(KEY_BACK, "Close Editor"))
				{
					return true;
				}
				else if (EvaluateShortcut(KEY_EDIT_START_SPOTS_MODE, "Start Spot Edit Mode"))
				{
					mEditMode= EDIT_MODE.START_SPOTS;
					return false;
				}
				else if (EvaluateShortcut(KEY_EDIT_CUSTOM_SPOTS_MODE, "Custom Spot Edit Mode"))
				{
					mEditMode= EDIT_MODE.CUSTOM_SPOTS;
					return false;
				}
				else if (EvaluateShortcut(KEY_EDIT_SECTORS_MODE, "Sector Edit Mode"))
				{
					mEditMode= EDIT_MODE.SECTORS;
					AutoSelectSector();
					return false;
				}
			}
			else if (mEditMode == EDIT_MODE.START_SPOTS)
			{
				if (EvaluateShortcut(KEY_BACK, "Close Spot Editor"))
				{
					mEditMode= EDIT_MODE.MAIN;
					return false;
				}
				else
				{
					// Exactly three start spots exist, one per player, so selection wraps 0→1→2→0
					// in both directions.
					if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Spot"))
					{
						mSpotIndex++;
						if (mSpotIndex >= 3)
						{
							mSpotIndex= 0;
						}
					}
					if (EvaluateShortcut(KEY_SELECT_PREVIOUS, "Select Previous Spot"))
					{
						mSpotIndex--;
						if (mSpotIndex < 0)
						{
							mSpotIndex= 2;
						}
					}

					if (EvaluateShortcut(KEY_FOCUS_SCROLL, "Focus on Selected Spot"))
					{
						// Scrolls so the spot lies 177 units to the right of the view's left edge,
						// the same offset FocusOnSector uses for sectors.
						ScrollOffsetX= mStageData.GetStartSpot(mSpotIndex).X-177;
					}
					
					//LTRB
					var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.Up, Key.Down, true, true, "Move Current Spot", MouseButtons.Left);
					var startSpot= mStageData.GetStartSpot(mSpotIndex);
					startSpot.X+= (int)selection.X;
					startSpot.Z+= (int)selection.Y;

					// If the current mode is not in the list, the search ends at index == Length,
					// and (Length+1)%Length selects the second mode. With 3 modes, index 3 gives
					// 4%3 = 1.
					if (EvaluateShortcut(KEY_SET_NEXT_MODE, "Change Mode (Next)"))
					{
						int index= 0;
						for (; index< mPlayerEntryMode.Length; index++)
						{
							var entryMode= mPlayerEntryMode[index];
							if (entryMode == startSpot.Mode)
							{
								break;
							}
						}
						
						startSpot.Mode= mPlayerEntryMode[(index+1)%mPlayerEntryMode.Length];
					}
					
					if (EvaluateShortcut(KEY_SET_PREVIOUS_MODE, "Change Mode (Previous)"))
					{
						int index= 0;
						for (; index< mPlayerEntryMode.Length; index++)
						{
							var entryMode= mPlayerEntryMode[index];
							if (entryMode == startSpot.Mode)
							{
								break;
							}
						}
						// The first mode steps back to the last one. A mode not found ends with
						// index Length, so index-1 also lands on the last one.
						if (index == 0)
						{
							startSpot.Mode= mPlayerEntryMode[mPlayerEntryMode.Length-1];
						}
						else
						{
							startSpot.Mode= mPlayerEntryMode[(index-1)%mPlayerEntryMode.Length];
						}
					}
				}
			}
			else if (mEditMode == EDIT_MODE.CUSTOM_SPOTS)
			{
				if (EvaluateShortcut(KEY_BACK, "Close Spot Editor"))
				{
					mEditMode= EDIT_MODE.MAIN;
					return false;
				}
				else
				{
					if (EvaluateShortcut(KEY_ADD_NEW, "Add New Spot"))
					{
						// A new spot starts at the camera's horizontal centre with default Z, and
						// it becomes the selected spot.
						mStageData.CustomSpots.Add(new StageData.CustomSpot{X= GameField.Inst.Camera.CenterX});
						mCustomSpotIndex= mStageData.CustomSpots.Count-1;
					}

					if (mStageData.CustomSpots.Count > 0)
					{
						// Clamping here also repairs the index after a deletion in an earlier
						// frame, for example 3 spots, index 2 deleted, clamped to 1.
						mCustomSpotIndex= mCustomSpotIndex.Clamp(0, mStageData.CustomSpots.Count-1);

						if (EvaluateShortcut(KEY_DELETE, "Delete Spot"))
						{
							// Returns right after removal so nothing below indexes the list with
							// the now stale index.
							mStageData.CustomSpots.RemoveAt(mCustomSpotIndex);
							return false;
						}
						else
						{
							if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Spot"))
							{
								mCustomSpotIndex++;
								if (mCustomSpotIndex >= mStageData.CustomSpots.Count)
								{
									mCustomSpotIndex= 0;
								}
							}
							if (EvaluateShortcut(KEY_SELECT_PREVIOUS, "Select Previous Spot"))
							{
								mCustomSpotIndex--;
								if (mCustomSpotIndex < 0)
								{
									mCustomSpotIndex= mStageData.CustomSpots.Count-1;
								}
							}

							if (EvaluateShortcut(KEY_FOCUS_SCROLL, "Focus on Selected Spot"))
							{
								ScrollOffsetX= mStageData.CustomSpots[mCustomSpotIndex].X-177;
							}

							//LTRB
							var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.Up, Key.Down, true, true, "Move Current Spot", MouseButtons.Left);
							var customSpot= mStageData.CustomSpots[mCustomSpotIndex];
							customSpot.X+= (int)selection.X;
							customSpot.Z+= (int)selection.Y;

							// PageDown and PageUp are passed as the left/right pair, so only the X
							// component carries the altitude change; PageUp raises it.
							customSpot.Altitude+= (int) EvaluateMoveKeys(Key.PageDown, Key.PageUp, Key.None, Key.None, true, true, "Modify Altitude").X;
							
							if (EvaluateShortcut(KEY_SET_NEXT_MODE, "Change Mode (Next)"))
							{
								// The Id is changed without bounds; the name shown for it comes
								// from StagePlayer.GetCustomSpotName.
								customSpot.Id+= 1;
							}
							
							if (EvaluateShortcut(KEY_SET_PREVIOUS_MODE, "Change Mode (Previous)"))
							{
								customSpot.Id-= 1;
							}
						}
					}
				}
			}
			else if (mEditMode == EDIT_MODE.END_SPOTS)
			{
				if (EvaluateShortcut(KEY_BACK, "Close Spot Editor"))
				{
					mEditMode= EDIT_MODE.MAIN;
					return false;
				}
				else
				{
					if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Spot"))
					{
						mSpotIndex++;
						if (mSpotIndex >= 3)
						{
							mSpotIndex= 0;
						}
					}
					if (EvaluateShortcut(KEY_SELECT_PREVIOUS, "Select Previous Spot"))
					{
						mSpotIndex--;
						if (mSpotIndex < 0)
						{
							mSpotIndex= 2;
						}
					}
					
					if (EvaluateShortcut(KEY_FOCUS_SCROLL, "Focus on Selected Spot"))
					{
						ScrollOffsetX= mStageData.GetEndSpot(mSpotIndex).X-177;
					}

					// Unlike the start-spot and custom-spot modes, no mouse button is passed here,
					// so end spots move with the keyboard only.
					var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.Up, Key.Down, true, true, "Move Current Spot");
					var endSpot= mStageData.GetEndSpot(mSpotIndex);
					endSpot.X+= (int)selection.X;
					endSpot.Z+= (int)selection.Y;

					// Cycles through the "end:" modes with the same wraparound rules as the start
					// modes.
					if (EvaluateShortcut(KEY_SET_NEXT_MODE, "Change Mode (Next)"))
					{
						int index= 0;
						for (; index < mPlayerEndMode.Length; index++)
						{
							var endMode= mPlayerEndMode[index];
							if (endMode == endSpot.Mode)
							{
								break;
							}
						}
						
						endSpot.Mode= mPlayerEndMode[(index+1)%mPlayerEndMode.Length];
					}
					
					if (EvaluateShortcut(KEY_SET_PREVIOUS_MODE, "Change Mode (Previous)"))
					{
						int index= 0;
						for (; index < mPlayerEndMode.Length; index++)
						{
							var endMode= mPlayerEndMode[index];
							if (endMode == endSpot.Mode)
							{
								break;
							}
						}
						if (index == 0)
						{
							endSpot.Mode= mPlayerEndMode[mPlayerEndMode.Length-1];
						}
						else
						{
							endSpot.Mode= mPlayerEndMode[(index-1)%mPlayerEndMode.Length];
						}
					}
				}
			}
			else if (mEditMode == EDIT_MODE.SECTORS)
			{
				if (EvaluateShortcut(KEY_BACK, "Back To Main Editor"))
				{
					mEditMode= EDIT_MODE.MAIN;
					return false;
				}
				else
				{
					// AddNewSector works even with no sector selected. The other sector actions
					// below need a selection.
					if (EvaluateShortcut(KEY_ADD_NEW, "Add New Sector"))
					{
						AddNewSector();
					}

					if (mSelectedSector != null)
					{
						if (EvaluateShortcut(KEY_DELETE, "Delete Sector"))
						{
							DeleteSector();
						}
					}

					// Next and previous are offered only with two or more sectors; a focus jump to
					// the new selection follows each change.
					if (mStageData.Sectors.Count > 1)
					{
						if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Sector"))
						{
							SelectNextSector();
							FocusOnSector();
						}
						if (EvaluateShortcut(KEY_SELECT_PREVIOUS, mSelectedSectorIndex <= 0 ? "Select Last Sector" : "Select Previous Sector"))
						{
							SelectPreviousSector();
							FocusOnSector();
						}
					}

					if (mSelectedSector != null)
					{
						if (EvaluateShortcut(KEY_FOCUS_SCROLL, "Focus on Selected"))
						{
							FocusOnSector();
						}

						bool changePosition= false;
						//LEFT-RIGHT
						var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.None, Key.None, true, true, "Translate Line");
						// The sector line can be dragged with the keyboard only, and it never goes
						// below 177, the position AddNewSector gives the first sector.
						int horizontalPosMove= (int)selection.X;
						if (horizontalPosMove != 0)
						{
							changePosition= true;
							mSelectedSector.Position+= horizontalPosMove;
							if (mSelectedSector.Position < 177)
							{
								mSelectedSector.Position= 177;
							}
						}
						//LEFT-RIGHT
						var selectionLimitLeft= EvaluateMoveKeys(Key.Q, Key.W, Key.None, Key.None, true, true, "Translate Left Limit");
						// The sign is inverted so that Q (-1) widens the left limit: TrimLeft
						// grows by 1, and DrawSector's left edge, Position-177-TrimLeft, moves
						// left.
						horizontalPosMove= (int)selectionLimitLeft.X;
						if (horizontalPosMove != 0)
						{
							mSelectedSector.TrimLeft-= horizontalPosMove;
							if (mSelectedSector.TrimLeft < 0)
							{
								mSelectedSector.TrimLeft= 0;
							}
						}
						horizontalPosMove= (int)EvaluateMoveKeys(Key.E, Key.R, Key.None, Key.None, true, true, "Translate Right Limit").X;
						if (horizontalPosMove != 0)
						{
							// R widens and E narrows the right limit; TrimRight, like TrimLeft,
							// never goes below 0.
							mSelectedSector.TrimRight+= horizontalPosMove;
							if (mSelectedSector.TrimRight < 0)
							{
								mSelectedSector.TrimRight= 0;
							}
						}

						// Sorting happens only when the position moved; trim changes leave the
						// list order alone, and SortSectors keeps the same sector selected.
						if (changePosition)
						{
							SortSectors();
						}

						if (EvaluateShortcut(KEY_ENTER, "Edit Waves"))
						{
							mEditMode= EDIT_MODE.WAVES;
							return false;
						}
					}
				}
			}
			else if (mEditMode == EDIT_MODE.WAVES)
			{
				if (EvaluateShortcut(KEY_BACK, "Back To Sector Editor"))
				{
					mEditMode= EDIT_MODE.SECTORS;
					return false;
				}
				else
				{
					if (EvaluateShortcut(KEY_ADD_NEW, "Add New Wave"))
					{
						AddNewWave();
					}

					if (mSelectedWave != null)
					{
						if (EvaluateShortcut(KEY_DELETE, "Delete Wave"))
						{
							DeleteWave();
							return false;
						}
					}
					
					// Next and previous can cross into other sectors: AdvanceToNextWave and
					// MoveToPreviousWave go looking for the nearest sector that has waves.
					if (mSelectedSector != null && mSelectedSector.Waves.Count > 0)
					{
						if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Wave"))
						{
							AdvanceToNextWave();
						}
						if (EvaluateShortcut(KEY_SELECT_PREVIOUS, mSelectedSectorIndex <= 0 ? "Select Last Wave" : "Select Previous Wave"))
						{
							MoveToPreviousWave();
						}
					}
					
					if (mSelectedWave != null)
					{
						if (mSelectedSector.Waves.Count > 1)
						{
							// Swap with the neighbour. With waves [A,B] and B selected at index 1,
							// SelectPreviousWave selects A at 0, the two slots are exchanged to
							// give [B,A], and AutoSelectWave reloads index 0. The selection stays
							// on B at its new place.
							if (mSelectedWaveIndex > 0 && EvaluateShortcut(KEY_EDIT_ORDER_UP, "Order Swap Previous"))
							{
								int index= mSelectedWaveIndex;
								var selection= mSelectedWave;
								SelectPreviousWave();
								mSelectedSector.Waves[index]= mSelectedWave;
								mSelectedSector.Waves[mSelectedWaveIndex]= selection;
								AutoSelectWave();
							}
							if (mSelectedWaveIndex < mSelectedSector.Waves.Count-1 && EvaluateShortcut(KEY_EDIT_ORDER_DOWN, "Order Swap Next"))
							{
								int index= mSelectedWaveIndex;
								var selection= mSelectedWave;
								SelectNextWave();
								mSelectedSector.Waves[index]= mSelectedWave;
								mSelectedSector.Waves[mSelectedWaveIndex]= selection;
								AutoSelectWave();
							}
						}

						// MaxActiveEntries can only go down while above 1, so a wave always allows
						// at least one active entry.
						if (EvaluateShortcut(Shortcut.Single(Key.A), "Increase Active Enemies"))
						{
							mSelectedWave.MaxActiveEntries+= 1;
						}
						
						if (mSelectedWave.MaxActiveEntries > 1)
						{
							if (EvaluateShortcut(Shortcut.Shift(Key.A), "Decrease Active Enemies"))
							{
								mSelectedWave.MaxActiveEntries-= 1;
							}
						}
						

						// MinActiveRequerimentToClear is only lowered while positive, so it stays
						// at 0 or above.
						if (EvaluateShortcut(Shortcut.Single(Key.F), "Increase Free Enemies"))
						{
							mSelectedWave.MinActiveRequerimentToClear+= 1;
						}
						
						if (mSelectedWave.MinActiveRequerimentToClear > 0)
						{
							if (EvaluateShortcut(Shortcut.Shift(Key.F), "Decrease Free Enemies"))
							{
								mSelectedWave.MinActiveRequerimentToClear-= 1;
							}
						}

						if (EvaluateShortcut(KEY_ENTER, "Edit Entries"))
						{
							mEditMode= EDIT_MODE.ENTRIES;
							return false;
						}
					}
				}
			}
			else if (mEditMode == EDIT_MODE.ENTRIES)
			{
				if (EvaluateShortcut(KEY_BACK, "Back To Wave Editor"))
				{
					mEditMode= EDIT_MODE.WAVES;
					return false;
				}
				else
				{
					if (EvaluateShortcut(KEY_ADD_NEW, "Add New Entry"))
					{
						AddNewEntry();
					}

					if (mClipboardObjectEntry != null)
					{
						if (EvaluateShortcut(KEY_PASTE, "Paste Entry"))
						{
							// Paste inserts a new entry after the selected one and then overwrites
							// it with the clipboard values.
							AddNewEntry();
							mSelectedEntry.CopyValues(mClipboardObjectEntry);
						}
					}
					if (mSelectedEntry != null)
					{
						if (EvaluateShortcut(KEY_DELETE, "Delete Entry"))
						{
							DeleteEntry();
							return false;
						}
					}

					// Entry selection wraps within the current wave only. Unlike waves, it does
					// not cross into other waves or sectors.
					if (mSelectedWave != null && mSelectedWave.ObjectEntries.Count > 1)
					{
						if (EvaluateShortcut(KEY_SELECT_NEXT, "Select Next Entry"))
						{
							SelectNextEntry();
						}
						
						if (EvaluateShortcut(KEY_SELECT_PREVIOUS, mSelectedSectorIndex <= 0 ? "Select Last Entry" : "Select Previous Entry"))
						{
							SelectPreviousEntry();
						}
					}

					if (mSelectedEntry != null)
					{
						if (EvaluateShortcut(KEY_COPY, "Copy Selected Entry"))
						{
							if (mClipboardObjectEntry == null)
							{
								mClipboardObjectEntry= new StageData.ObjectEntry();
							}
							mClipboardObjectEntry.CopyValues(mSelectedEntry);
						}

						if (EvaluateShortcut(KEY_SET_NEXT_CUTSCENE_MODE, "Change Entry Category (Next)"))
						{
							// Category is kept as the enum's name string; these keys step it
							// through CutsceneMethods.CUTSCENE_TYPE and store the result back as
							// text.
							mSelectedEntry.Category= Commands.NextEnum<CutsceneMethods.CUTSCENE_TYPE>(mSelectedEntry.Category, 1).ToString();
						}
						if (EvaluateShortcut(KEY_SET_PREV_CUTSCENE_MODE, "Change Entry Category (Previous)"))
						{
							mSelectedEntry.Category= Commands.NextEnum<CutsceneMethods.CUTSCENE_TYPE>(mSelectedEntry.Category, -1).ToString();
						}

						// These flags collect which edit blocks below apply to the category.
						// evalUsePos starts true, so position editing runs for every category
						// unless the velocity drag mode turns it off.
						bool evalEntryType= false;
						bool evalStartMode= false;
						bool evalEntryPos= false;
						bool evalEntryAltitude= false;
						bool evalEntryIniVel= false;
						bool evalUsePos= true;

						CutsceneMethods.CUTSCENE_TYPE cutsceneCategory= CutsceneMethods.CUTSCENE_TYPE.UNKNOW;
						// The stored string is parsed into the enum so that exactly one of the
						// category blocks below can run.
						Enum.TryParse(mSelectedEntry.Category, out cutsceneCategory);

						if (cutsceneCategory == CutsceneMethods.CUTSCENE_TYPE.DEFAULT)
						{
							evalUsePos= true;
							evalEntryPos= true;

							// T and Shift+T cycle the entry type through every definition key,
							// using the same wraparound as the player modes.
							if (EvaluateShortcut(Shortcut.Single(Key.T), "Change Type (Next)"))
							{
								int index= 0;
								for (; index < mEntryTypes.Length; index++)
								{
									var entryType = mEntryTypes[index];
									if (entryType == mSelectedEntry.Type)
									{
										break;
									}
								}
								mSelectedEntry.Type = mEntryTypes[(index + 1) % mEntryTypes.Length];
							}
							
							if (EvaluateShortcut(Shortcut.Shift(Key.T), "Change Type (Previous)"))
							{
								int index= 0;
								for (; index < mEntryTypes.Length; index++)
								{
									var entryType = mEntryTypes[index];
									if (entryType == mSelectedEntry.Type)
									{
										break;
									}
								}
								if (index == 0)
								{
									mSelectedEntry.Type= mEntryTypes.Last();
								}
								else
								{
									mSelectedEntry.Type= mEntryTypes[(index-1)%mEntryTypes.Length];
								}
							}
							
							// The group of the current type decides which further fields apply. It
							// is read after the type change above, so a type change affects the
							// choices in this same frame.
							var objectType= StageEntriesDefinitions.Inst.Get(mSelectedEntry.Type);
							
							// Only enemies choose a start mode, and they choose it from the
							// "entry:" list built from the "human" dictionary.
							if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
							{
								if (EvaluateShortcut(KEY_SET_NEXT_MODE, "Change Mode (Next)"))
								{
									int index = 0;
									for (; index < mPlayerEntryMode.Length; index++)
									{
										var entryMode = mPlayerEntryMode[index];
										if (entryMode == mSelectedEntry.StartMode)
										{
											break;
										}
									}
									mSelectedEntry.StartMode = mPlayerEntryMode[(index + 1) % mPlayerEntryMode.Length];
								}

								if (EvaluateShortcut(KEY_SET_PREVIOUS_MODE, "Change Mode (Previous)"))
								{
									int index = 0;
									for (; index < mPlayerEntryMode.Length; index++)
									{
										var entryMode = mPlayerEntryMode[index];
										if (entryMode == mSelectedEntry.StartMode)
										{
											break;
										}
									}
									if (index == 0)
									{
										mSelectedEntry.StartMode = mPlayerEntryMode.Last();
									}
									else
									{
										mSelectedEntry.StartMode = mPlayerEntryMode[(index - 1) % mPlayerEntryMode.Length];
									}

								}
							}
							
							// Enemies and breakables get wait-frame editing. Velocity and altitude
							// editing are added only when their initial state carries the matching
							// flag.
							if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY || objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
							{
								evalStartMode = true;

								if (EntryUseCustomVel(mSelectedEntry))
								{
									evalEntryIniVel = true;
								}

								if (EntryUseCustomAltitude(mSelectedEntry))
								{
									evalEntryAltitude = true;
								}
							}

							if (objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT || objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
							{
								evalEntryType= true;
								
								// The empty string acts as a "no drop" slot between the last item
								// and the first. With items [a,b], the order is "" → a → b → "".
								if (EvaluateShortcut(KEY_SET_NEXT_ITEM, "Change Drop Item (Next)"))
								{
									int index = 0;
									for (; index < mItemTypes.Length; index++)
									{
										var entryType = mItemTypes[index];
										if (entryType == mSelectedEntry.DropItem)
										{
											break;
										}
									}

									if (index == mItemTypes.Length - 1 && mSelectedEntry.DropItem != "")
									{
										mSelectedEntry.DropItem = "";
									}
									else if (mSelectedEntry.DropItem == "")
									{
										mSelectedEntry.DropItem = mItemTypes[0];
									}
									else
									{
										mSelectedEntry.DropItem = mItemTypes[(index + 1)%mItemTypes.Length];
									}
								}
								
								// Backward order with items [a,b]: b → a → "" → b. The empty
								// string is not in the list, so its search ends at Length, and the
								// else branch picks index Length-1, the last item.
								if (EvaluateShortcut(KEY_SET_PREVIOUS_ITEM, "Change Drop Item (Previous)"))
								{
									int index = 0;
									for (; index < mItemTypes.Length; index++)
									{
										var entryType = mItemTypes[index];
										if (entryType == mSelectedEntry.DropItem)
										{
											break;
										}
									}
									if (index == 0)
									{
										if (mSelectedEntry.DropItem == "")
										{
											mSelectedEntry.DropItem = mItemTypes.Last();
										}
										else
										{
											mSelectedEntry.DropItem = "";
										}
									}
									else
									{
										mSelectedEntry.DropItem = mItemTypes[(index - 1) % mItemTypes.Length];
									}
								}
							}
						}
						else if (cutsceneCategory == CutsceneMethods.CUTSCENE_TYPE.WARP)
						{
							// Warp entries are placed by position but cannot be flipped. T changes
							// the destination index without bounds, and its name is looked up in
							// StagePlayer when drawn.
							evalUsePos = true;

							if (EvaluateShortcut(Shortcut.Single(Key.T), "Change Destination (Next)"))
							{
								mSelectedEntry.WarpDestination+= 1;
							}
							
							if (EvaluateShortcut(Shortcut.Shift(Key.T), "Change Destination (Previous)"))
							{
								mSelectedEntry.WarpDestination-= 1;
							}

							// Z/X change the width and Q/A change the depth of the warp area; both
							// stay at least 1.
							var warpSizeV2= EvaluateMoveKeys(Key.Z, Key.X, Key.Q, Key.A, true, true, "Change Size");
							var warpSizeC2= warpSizeV2.ToCoord2D();
							mSelectedEntry.WarpSizeX+= warpSizeC2.X;
							if (mSelectedEntry.WarpSizeX < 1)
							{
								mSelectedEntry.WarpSizeX= 1;
							}
							mSelectedEntry.WarpSizeZ+= warpSizeC2.Y;
							if (mSelectedEntry.WarpSizeZ < 1)
							{
								mSelectedEntry.WarpSizeZ= 1;
							}
						}
						else if (cutsceneCategory == CutsceneMethods.CUTSCENE_TYPE.GLOBAL_EFFECT)
						{
							evalStartMode= true;
						}
						else if (cutsceneCategory == CutsceneMethods.CUTSCENE_TYPE.LOCAL_EFFECT)
						{
							evalUsePos= true;
							evalEntryPos= true;

							evalEntryAltitude= true;

							evalStartMode= true;
						}
						else if (cutsceneCategory == CutsceneMethods.CUTSCENE_TYPE.EVENT)
						{
							if (EvaluateShortcut(Shortcut.Single(Key.T), "Change Type (Next)"))
							{
								mSelectedEntry.EventIndex+= 1;
							}
							
							if (EvaluateShortcut(Shortcut.Shift(Key.T), "Change Type (Previous)"))
							{
								mSelectedEntry.EventIndex-= 1;
							}
						}

						// P raises and Shift+P lowers the number of players the entry needs, kept
						// within 1..3.
						if (evalEntryType)
						{
							if (EvaluateShortcut(KEY_DECREASE_PLAYER_REQUERIMENT, "Decrease Player Requeriment"))
							{
								if (mSelectedEntry.PlayerRequeriment > 1)
								{
									mSelectedEntry.PlayerRequeriment-= 1;
									if (mSelectedEntry.PlayerRequeriment < 1)
									{
										mSelectedEntry.PlayerRequeriment= 1;
									}
								}
							}
							if (EvaluateShortcut(KEY_INCREASE_PLAYER_REQUERIMENT, "Increase Player Requeriment"))
							{
								if (mSelectedEntry.PlayerRequeriment < 3)
								{
									mSelectedEntry.PlayerRequeriment+= 1;
									if (mSelectedEntry.PlayerRequeriment > 3)
									{
										mSelectedEntry.PlayerRequeriment= 3;
									}
								}
							}
						}

						if (evalStartMode)
						{
							// Q/W change WaitFrames, which never drops below 0. In this mode these
							// keys do not touch sector trims, because that block only runs in
							// SECTORS.
							var moveDelay = EvaluateMoveKeys(Key.Q, Key.W, Key.None, Key.None, true, true, "Change Wait Frames");
							int moveVer = (int) moveDelay.X;
							mSelectedEntry.WaitFrames+= moveVer;
							if (mSelectedEntry.WaitFrames < 0)
							{
								mSelectedEntry.WaitFrames= 0;
							}
						}

						if (evalEntryIniVel)
						{
							bool reset= false;

							bool mouseMod= false;
							bool verticalMod= false;

							// The velocity mode stays on only while V or B is held. V edits the
							// horizontal plane (X and Z), and B edits X and the vertical Y.
							if (EvaluateShortcutDown(KEY_CHANGE_VEL, "Edit Initial Vel Mode (Horizontal)"))
							{
								mouseMod= true;
								verticalMod= false;
							}
							else if (EvaluateShortcutDown(KEY_CHANGE_VEL_VERTICAL, "Edit Initial Vel Mode (Vertical)"))
							{
								mouseMod= true;
								verticalMod= true;
							}
							
							if (mouseMod)
							{
								// While dragging velocity, the arrows and mouse must not also move
								// the entry, so position editing is turned off for this frame.
								evalUsePos= false;
								var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.Up, Key.Down, true, true, "Move Vel Values", MouseButtons.Left);
								Coord2D selectMove= selection.ToCoord2D();

								// The preview restarts only when the velocity really changed, so
								// the new arc shows at once rather than at the next periodic
								// restart.
								if (selectMove != Coord2D.Zero)
								{
									reset = true;
								}

								mSelectedEntry.InitialVelX += selectMove.X;
								if (verticalMod)
								{
									mSelectedEntry.InitialVelY+= selectMove.Y;
								}
								else
								{
									mSelectedEntry.InitialVelZ+= selectMove.Y;
								}
								// R zeroes all three velocity components; the preview then picks
								// them up at its next restart.
								if (EvaluateShortcut(Shortcut.Single(Key.R), "Reset Vel"))
								{
									mSelectedEntry.InitialVelX= 0;
									mSelectedEntry.InitialVelY= 0;
									mSelectedEntry.InitialVelZ= 0;
								}

								if (reset)
								{
									ResetParticleSimulation();
								}
							}
						}

						// Reordering works like the wave swap: the neighbour is selected, the two
						// slots are exchanged, and AutoSelectEntry reloads the moved entry at its
						// new index.
						if (mSelectedWave.ObjectEntries.Count > 1)
						{
							if (mSelectedEntryIndex > 0 && EvaluateShortcut(KEY_EDIT_ORDER_UP, "Order Swap Previous"))
							{
								int index= mSelectedEntryIndex;
								var selection= mSelectedEntry;
								SelectPreviousEntry();
								mSelectedWave.ObjectEntries[index]= mSelectedEntry;
								mSelectedWave.ObjectEntries[mSelectedEntryIndex]= selection;
								AutoSelectEntry();
							}
							if (mSelectedEntryIndex < mSelectedWave.ObjectEntries.Count-1 && EvaluateShortcut(KEY_EDIT_ORDER_DOWN, "Order Swap Next"))
							{
								int index= mSelectedEntryIndex;
								var selection= mSelectedEntry;
								SelectNextEntry();
								mSelectedWave.ObjectEntries[index]= mSelectedEntry;
								mSelectedWave.ObjectEntries[mSelectedEntryIndex]= selection;
								AutoSelectEntry();
							}
						}

						if (evalUsePos)
						{
							// Entry X is relative to the sector position: DrawClassicEntry adds
							// Position to X before placing the marker.
							var selection= EvaluateMoveKeys(Key.Left, Key.Right, Key.Up, Key.Down, true, true, "Move Current Entry", MouseButtons.Left);
							mSelectedEntry.X+= (int)selection.X;
							mSelectedEntry.Z+= (int)selection.Y;

							if (evalEntryAltitude)
							{
								// A and Z change the altitude Y, which is capped at 0, so it can
								// only be 0 or negative.
								float moveVer= EvaluateMoveKeys(Key.A, Key.Z, Key.None, Key.None, true, true, "Move Current Entry Altitude").X;
								mSelectedEntry.Y+= (int)moveVer;
								if (mSelectedEntry.Y > 0)
								{
									mSelectedEntry.Y= 0;
								}
							}
						}

						if (evalEntryPos)
						{
							// Flip is offered only where evalEntryPos is set, which is DEFAULT and
							// LOCAL_EFFECT entries.
							if (EvaluateShortcut(Shortcut.Shift(Key.F), "Flip Current Entry"))
							{
								mSelectedEntry.Flip= !mSelectedEntry.Flip;
							}
						}
					}
				}
			}
			
			{
				// Scrolling runs in every mode that did not return early. J/L scroll sideways; a
				// right-button drag is negated, so the view moves against the drag. Y can only
				// change through the mouse, because no vertical keys are given.
				var scrollMove= EvaluateMoveKeys(KEY_SCROLL_LEFT, KEY_SCROLL_RIGHT, Key.None, Key.None, true, true, "Move Scroll", MouseButtons.Right, true).ToCoord2D();
				ScrollOffsetX+= scrollMove.X;
				ScrollOffsetY+= scrollMove.Y;
			}
			
			if (mShortcutHelp == "")
			{
				mShortcutHelp= "WAIT";
			}

			return false;
		}

		private void SortSectors()
		{
			// Sorting can move the selected sector, so its index is found again by reference
			// before the chain is refreshed.
			mStageData.Sectors.Sort(StageData.Sector.SortFunction);

			if (mSelectedSector != null)
			{
				mSelectedSectorIndex= mStageData.Sectors.IndexOf(mSelectedSector);
				AutoSelectSector();
			}
		}

		/// <summary>
		/// Save all data to a file.
		/// </summary>
		private void Save()
		{
			// File.CreateText replaces any existing file. The using block disposes the writer, so
			// the XML is flushed even if Save throws.
			using (var mTextWriter= File.CreateText(GetAutoFileName()))
			{
				mStageData.CreateXML().Save(mTextWriter);
			}
		}
		/// <summary>
		/// Load all data from a file.
		/// </summary>
		private void Load()
		{
			// After loading, the old indexes are reapplied to the new lists, and AutoSelectSector
			// wraps or clears them as needed.
			var xml= PathIndexer.GetXml(GetAutoFileName());
			mStageData.LoadFromXml(xml);
			AutoSelectSector();
		}
		/// <summary>
		/// Get formatted file name of the stage data.
		/// </summary>
		/// <returns></returns>
		private static string GetAutoFileName()
		{
			// The same name serves Load and Save, so a save can be read back with Load.
			return Commands.GetAutoFileName("st", null);
		}

		/// <summary>
		/// Reset the all the selected data.
		/// </summary>
		private void Reset()
		{
			// After the data is cleared, the selection is refreshed so it does not keep pointing
			// at removed sectors.
			mStageData.Reset();
			AutoSelectSector();
		}

		/// <summary>
		/// Keeps the selected sector in range with wraparound. With 3 sectors, index 3 becomes 0
		/// and index -1 becomes 2; with none, the result is -1 and null. Every branch continues to
		/// AutoSelectWave, so the whole chain is refreshed.
		/// </summary>
		private void AutoSelectSector()
		{
			var sectorCount= mStageData.Sectors.Count;
			if (mSelectedSectorIndex >= 0 && mSelectedSectorIndex < sectorCount)
			{
				mSelectedSector= mStageData.Sectors[mSelectedSectorIndex];
				AutoSelectWave();
			}
			else if (sectorCount > 0)
			{
				if (mSelectedSectorIndex < 0)
				{
					mSelectedSectorIndex = sectorCount - 1;
				}
				else
				{
					mSelectedSectorIndex = 0;
				}

				mSelectedSector= mStageData.Sectors[mSelectedSectorIndex];
				AutoSelectWave();
			}
			else
			{
				mSelectedSectorIndex= -1;
				mSelectedSector= null;
				AutoSelectWave();
			}
		}
		private void SelectPreviousSector()
		{
			// From 0 the index becomes -1, and AutoSelectSector turns that into the last sector,
			// so stepping back wraps around.
			if (mSelectedSectorIndex < 0)
			{
				mSelectedSectorIndex = mStageData.Sectors.Count - 1;
			}
			else
			{
				mSelectedSectorIndex--;
			}
			AutoSelectSector();
		}
		private void SelectNextSector()
		{
			// Past the end, AutoSelectSector wraps the index to 0.
			mSelectedSectorIndex++;
			AutoSelectSector();
		}

		/// <summary>
		/// Same wrap rules as sectors, applied to the selected sector's waves. A sector with no
		/// waves, or no sector at all, clears the wave and the entry.
		/// </summary>
		private void AutoSelectWave()
		{
			if (mSelectedSector != null)
			{
				var sectorWaveCount= mSelectedSector.Waves.Count;
				if (sectorWaveCount == 0)
				{
					mSelectedWaveIndex = -1;
					mSelectedWave = null;
					AutoSelectEntry();
					return;
				}

				if (mSelectedWaveIndex >= 0 && mSelectedWaveIndex < sectorWaveCount)
				{
					mSelectedWave= mSelectedSector.Waves[mSelectedWaveIndex];
					AutoSelectEntry();
				}
				else
				{
					if (mSelectedWaveIndex < 0)
					{
						mSelectedWaveIndex = sectorWaveCount - 1;
					}
					else
					{
						mSelectedWaveIndex = 0;
					}

					if (mSelectedWaveIndex >= 0)
					{
						mSelectedWave = mSelectedSector.Waves[mSelectedWaveIndex];
					}
					else
					{
						mSelectedWave= null;
					}
					{
						AutoSelectEntry();
					}
				}
			}
			else
			{
				mSelectedWaveIndex = -1;
				mSelectedWave = null;
				AutoSelectEntry();
			}
		}

		/// <summary>
		/// The entry index is kept when the wave changes, so moving between waves stays on the same
		/// slot when the new wave has enough entries.
		/// </summary>
		private void AutoSelectEntry()
		{
			if (mSelectedWave != null)
			{
				var waveEntryCount= mSelectedWave.ObjectEntries.Count;
				if (waveEntryCount == 0)
				{
					mSelectedEntryIndex = -1;
					mSelectedEntry = null;
					return;
				}
				
				if (mSelectedEntryIndex >= 0 && mSelectedEntryIndex < waveEntryCount)
				{
					mSelectedEntry= mSelectedWave.ObjectEntries[mSelectedEntryIndex];
				}
				else
				{
					if (mSelectedEntryIndex < 0)
					{
						mSelectedEntryIndex = waveEntryCount - 1;
					}
					else
					{
						mSelectedEntryIndex = 0;
					}

					if (mSelectedEntryIndex >= 0)
					{
						mSelectedEntry = mSelectedWave.ObjectEntries[mSelectedEntryIndex];
					}
					else
					{
						mSelectedEntry= null;
					}
				}
			}
			else
			{
				mSelectedEntryIndex = -1;
				mSelectedEntry = null;
			}
		}

		public void DrawHud(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, Coord2D aAbsoluteOffset)
		{
			float alphaLow= 0.5f;

			// Dims the whole screen first so that later markers and text stand out.
			g.DrawRectangle(App.Display.MainSurface.FullRect, Palette.BLACK, aAlpha*0.5f);
			if (mEditMode == EDIT_MODE.MAIN)
			{
				// MAIN shows the start spots and custom spots faded at alpha 0.5 and with time 0,
				// so their diamonds do not rotate; it also draws a tick at the screen centre.
				DrawStartSpots(g, alphaLow, 0, aHudScale, aCameraOffset, aAbsoluteOffset);
				DrawCustomSpots(g, alphaLow, 0, aHudScale, aCameraOffset, aAbsoluteOffset);
				g.DrawVLine(Constants.SCREEN_WIDTH/2, Constants.SCREEN_HEIGHT/2 - 8, 16, Palette.WHITE, aAlpha);
			}
			else if (mEditMode == EDIT_MODE.START_SPOTS)
			{
				DrawStartSpots(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, aAbsoluteOffset);
			}
			else if (mEditMode == EDIT_MODE.CUSTOM_SPOTS)
			{
				DrawCustomSpots(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, aAbsoluteOffset);
			}
			else if (mEditMode == EDIT_MODE.END_SPOTS)
			{
				DrawEndSpots(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, aAbsoluteOffset);
			}
			else if (mEditMode == EDIT_MODE.SECTORS)
			{
				DrawCenterGrips(g, aAlpha);
				// SECTORS and WAVES draw the same view; only ENTRIES passes an entry index, which
				// DrawSector uses to fade the entries before it.
				DrawSector(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, mSelectedSector, aAbsoluteOffset, true, true, true, mSelectedWaveIndex, -1);
			}
			else if (mEditMode == EDIT_MODE.WAVES)
			{
				DrawSector(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, mSelectedSector, aAbsoluteOffset, true, true, true, mSelectedWaveIndex, -1);
			}
			else if (mEditMode == EDIT_MODE.ENTRIES)
			{
				DrawSector(g, aAlpha, aTimeValue, aHudScale, aCameraOffset, mSelectedSector, aAbsoluteOffset, true, true, true, mSelectedWaveIndex, mSelectedEntryIndex);
			}
			Commands.DrawTextOnPanel(g, "EDIT MODE: "+mEditMode.ToString(), Assets.FONT_DEFAULT, Constants.SCREEN_WIDTH-10, 10, Palette.DARK_BLUE, Palette.WHITE, Palette.WHITE, aAlpha*0.95f, aAlpha, 1);

			if (mShortcutHelp != null)
			{
				if (mShowHelpValue > 0)
				{
					// The help panel slides in from the left: it is offset by
					// EaseInQuad(1-value)·SCREEN_WIDTH, fully off-screen at 0 and in place at 1.
					// The hint below moves the opposite way, so the two swap places.
					Commands.DrawTextOnPanel(g, mShortcutHelp, Assets.FONT_DEFAULT, 10 - (int)(Interpolation.EaseInQuad(1-mShowHelpValue)*Constants.SCREEN_WIDTH), 10, Palette.BLACK, Palette.DARK_GREEN, Palette.LIGHT_GREEN, aAlpha*0.95f, aAlpha, -1);
				}
				if (mShowHelpValue < 1)
				{
					Commands.DrawTextOnPanel(g, KEY_TOGGLE_HELP.ToString()+ ": Open Shortcut List", Assets.FONT_DEFAULT, 10 - (int)(Interpolation.EaseInQuad(mShowHelpValue)*Constants.SCREEN_WIDTH), 10, Palette.BLACK, Palette.DARK_SKYBLUE, Palette.LIGHT_SKYBLUE, aAlpha*0.95f, aAlpha, -1);
				}
			}
			if (mEvaluatingMouse)
			{
				// The crosshair follows the mouse when the last ProcessInput accepted mouse input.
				var mPos= Mouse.Pos;
				g.DrawHLine(mPos.X- 4, 9, mPos.Y, Palette.WHITE, 1.0f);
				g.DrawVLine(mPos.X, mPos.Y- 4,9, Palette.WHITE, 1.0f);
			}
		}

		/// <summary>
		/// Draw grip lines at the top and bottom of the horizontal center of the screen.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="aAlpha"></param>
		private void DrawCenterGrips(Painter g, float aAlpha)
		{
			// Draws two pairs of lines, two pixels apart, at the top and bottom edges around the
			// screen centre, to help line up a sector with the centre.
			int cX= Constants.SCREEN_WIDTH/2;
			g.DrawVLine(cX-1, 0, 16, Palette.WHITE, aAlpha);
			g.DrawVLine(cX+1, 0, 16, Palette.WHITE, aAlpha);
			
			g.DrawVLine(cX-1, Constants.SCREEN_HEIGHT-16, 16, Palette.WHITE, aAlpha);
			g.DrawVLine(cX+1, Constants.SCREEN_HEIGHT-16, 16, Palette.WHITE, aAlpha);
		}

		private void DrawSectorWave(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, Coord2D aAbsoluteOffset, StageData.Sector aSector, int aWaveIndex, int aEnemyIndex)
		{
			if (aSector == null)
			{
				return;
			}

			if (aWaveIndex < 0)
			{
				return;
			}

			if (aWaveIndex >= aSector.Waves.Count)
			{
				return;
			}

			{
				var wave= aSector.Waves[aWaveIndex];
				
				int posSector= (int) (((aSector.Position-aCameraOffset.X)*aHudScale));
			}
		}

		private void DrawSector(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, StageData.Sector aSector, Coord2D aAbsoluteOffset, bool aShowData= false, bool aShowWaves= false, bool aShowAllWaveEntries= false, int aWaveIndex= -1, int aEnemyIndex= -1)
		{
			if (aSector == null)
			{
				return;
			}

			// Squaring the alpha makes this layer fade faster than the rest. lightAlpha pulses
			// between 0.5 and 1.0 times that value, eight radians per time unit.
			float alpha2= aAlpha*aAlpha;
			float lightAlpha= (0.75f+MathBasics.Sin((aTimeValue%MathBasics.PI2)*8)*0.25f)*alpha2;
			
			// World-to-screen transform for X. Position 400, camera X 223, scale 1 and no offset
			// give column 177.
			int posSector= (int) (((aSector.Position-aCameraOffset.X)*aHudScale));
			posSector+= aAbsoluteOffset.X;

			int index= mStageData.Sectors.IndexOf(aSector);

			g.DrawVLine(posSector, 0, Constants.SCREEN_HEIGHT, Palette.WHITE, lightAlpha);

			int height= 32;
			// The covered range is Position±177 widened by the trims, with the left edge clamped
			// at 0. Position 300 with trims 50/20 spans 73..497.
			int posX0= aSector.Position- 177 -aSector.TrimLeft;
			if (posX0 < 0)
			{
				posX0= 0;
			}
			int posX1= aSector.Position + 177 +aSector.TrimRight;

			if (aShowData)
			{
				int posX0S= (int) (((posX0-aCameraOffset.X)*aHudScale))+1;
				posX0S+= aAbsoluteOffset.X;
				int posX1S= (int) (((posX1-aCameraOffset.X)*aHudScale))-1;
				posX1S+= aAbsoluteOffset.X;

				g.DrawHLine(posX0S, posX1S-posX0S, height, Palette.WHITE, lightAlpha);

				// The bracket legs end 4 pixels higher for each sector index, so brackets of
				// neighbouring sectors do not cover one another.
				g.DrawVLine(posX0S, height, Constants.SCREEN_HEIGHT-8-index*4-height, Palette.WHITE, lightAlpha);
				g.DrawVLine(posX1S, height, Constants.SCREEN_HEIGHT-8-index*4-height, Palette.WHITE, lightAlpha);

				g.DrawHLine(posX0S, 8, Constants.SCREEN_HEIGHT-8-index*4, Palette.WHITE, lightAlpha);
				g.DrawHLine(posX1S-8, 8, Constants.SCREEN_HEIGHT-8-index*4, Palette.WHITE, lightAlpha);
			}

			string data= " SECTOR "+index +" AT " + aSector.Position + " [" + aSector.TrimLeft +","+ aSector.TrimRight+"] WITH "+ aSector.Waves.Count+" WAVES ";

			int wavesSize= aSector.Waves.Count;

			StageData.ObjectEntry showFullEntry= null;
			bool showFullEntryInstantCreated= false;
			bool showFullEntryName= false;

			bool enableDrawing= true;
			// Only the selected wave's entries are drawn, but every wave adds a summary line. The
			// selected wave is wrapped in arrows while in WAVES or ENTRIES mode.
			for (int i= 0; i < wavesSize; i++)
			{
				int requeriment= 0;
				
				bool isWaveSelected= aWaveIndex == i;

				var wave= aSector.Waves[i];

				string waveStack= "WAVE :" + i + " [" + wave.ObjectEntries.Count+" ENTRIES] ["+wave.MaxActiveEntries;
				waveStack+= " AT "+mPlayerAmount+"-PLAYER"+(mPlayerAmount > 1 ? "S" : "")+" = "+wave.GetFinalActiveEnemies(mPlayerAmount)+" ACTIVE]";
				waveStack+= " ["+wave.MinActiveRequerimentToClear+" FREE]";

				if (isWaveSelected)
				{
					if (mEditMode == EDIT_MODE.WAVES || mEditMode == EDIT_MODE.ENTRIES)
					{
						data+= "\n=> "+waveStack+ " <=";
					}
					else
					{
						data+= "\n   "+waveStack;
					}
				}
				else
				{
					data+= "\n   "+waveStack;
				}
				
				if (aShowWaves)
				{
					if (isWaveSelected)
					{
						int idX= Math.Max(aEnemyIndex, 0);

						int entriesCount = wave.ObjectEntries.Count;
						for (int ii= 0; ii < entriesCount; ii++)
						{
							bool instantCreated= false;
							
							var entry= wave.ObjectEntries[ii];

							bool createAsIndependentEntry = entry.Category == CutsceneMethods.CUTSCENE_TYPE.DEFAULT.ToString();
							var objectType = StageEntriesDefinitions.Inst.Get(entry.Type);

							if (enableDrawing)
							{
								//only affects if createAsIndependentEntry
								if (createAsIndependentEntry && objectType != null)
								{
									// Counts eligible enemies against the wave's final active
									// limit. With limit 2 and three enemies, entries 0 and 1 pass,
									// and entry 2 reaches the limit: it is flagged instantCreated
									// and drawing stops for everything after it. That one flagged
									// entry later gets a separator line.
									if (requeriment >= wave.GetFinalActiveEnemies(mPlayerAmount))
									{
										enableDrawing = false;
										instantCreated = true;
									}
							
									if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
									{
										if (createAsIndependentEntry && entry.PlayerRequeriment <= mPlayerAmount)
										{
											requeriment++;
										}
									}
								}
							}

								// The selected entry is held back and drawn after the loop, so its
								// full marker and details panel appear on top of the others.
								if (mSelectedEntry == entry && mEditMode == EDIT_MODE.ENTRIES)
								{
									showFullEntry= entry;
									showFullEntryInstantCreated= enableDrawing;
									showFullEntryName= instantCreated;
								}
								else
								{
									if (enableDrawing)
									{
										// Entries in the first batch are drawn with sprites,
										// except CHARACTER-group entries before the selected one.
										// Entries past the limit are drawn with no sprite, and
										// only the flagged one gets the separator line.
										DrawEntry(g, ii < idX ? aAlpha*0.25f : aAlpha, 0, aHudScale, aSector, aCameraOffset, aAbsoluteOffset,
											entry, ii, true, false, enableDrawing, true, mSelectedEntryIndex > ii && objectType.Group == StageData.ObjectType.GROUP_TYPE.CHARACTER, false);
									}
									else
									{
										DrawEntry(g, ii < idX ? aAlpha*0.25f : aAlpha, 0, aHudScale, aSector, aCameraOffset, aAbsoluteOffset,
											entry, ii, true, false, enableDrawing, true, true, instantCreated);
									}
								}
						}
					}
				}
			}

			if (showFullEntry != null && mEditMode == EDIT_MODE.ENTRIES)
			{
				// The selected entry is drawn in full mode (not minimal) and marked as selected.
				DrawEntry(g, aAlpha, aTimeValue, aHudScale, aSector, aCameraOffset, aAbsoluteOffset,
					showFullEntry, mSelectedEntryIndex, false, true, showFullEntryInstantCreated, true, false, showFullEntryName);
			}

			if (aShowData)
			{
				Commands.DrawStickText(g, data, posSector, height, Palette.WHITE, alpha2);
			}
		}

		private void DrawEntry(Painter g, float aAlpha, float aTimeValue, float aHudScale, StageData.Sector aSector, Coord2D aCameraOffset, Coord2D aAbsoluteOffset, StageData.ObjectEntry entry, int aEntryIndex, bool aMinimalMode, bool aSelected, bool aInstantlyCreated, bool aThumbnail, bool aDisableSprite, bool aMarkedWithLine)
		{
				Image entryImage = null;
				string entryStickText= "";
				
				CutsceneMethods.CUTSCENE_TYPE chooseCategory = CutsceneMethods.CUTSCENE_TYPE.UNKNOW;
				Enum.TryParse(entry.Category, out chooseCategory);
				if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.DEFAULT)
				{
					DrawClassicEntry(g, aAlpha, aTimeValue, aHudScale, aSector, aCameraOffset, aAbsoluteOffset, entry, aEntryIndex,
						aMinimalMode, aSelected, aInstantlyCreated, aThumbnail, aDisableSprite, 
						ref entryImage, ref entryStickText);
					// Every DEFAULT entry is drawn through DrawClassicEntry. The other categories
					// only set a label; WARP also draws its area.
					entryStickText= "<ENTRY: "+entryStickText+" >";
				}
				else if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.WARP)
				{
					DrawWarp(g, aAlpha, aTimeValue, aHudScale, aSector, aCameraOffset, aAbsoluteOffset, entry, aEntryIndex,
						aMinimalMode, aSelected);
					entryStickText= "<WARP TO "+ StagePlayer.Inst.GetWarpName(entry.WarpDestination)+">";
				}
				else if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.GLOBAL_EFFECT)
				{
					entryStickText= "<GLOBAL EFFECT: "+entry.EffectType+">";
				}
				else if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.LOCAL_EFFECT)
				{
					entryStickText= "<LOCAL EFFECT: "+entry.EffectType+">";
				}
				else if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.EVENT)
				{
					entryStickText= "<EVENT: "+StagePlayer.Inst.GetEventName(entry.EventIndex)+">";
				}
				else
				{
					entryStickText= "<UNKNOW-OR-DISABLED>";
				}

				//ADD OVER THE SPRITE AN AREA IF CONSIDERED IN WARNING
				if (aThumbnail)
				{
					// Thumbnail rows are indented by required players: 2 pixels each when met, 16
					// each when not. A requirement of 2 gives x = 20 with 3 players and x = 48
					// with 1 player.
					int thumbX= 16;
					if (mPlayerAmount >= entry.PlayerRequeriment)
					{
						thumbX+= 2*entry.PlayerRequeriment;
					}
					else
					{
						thumbX+= 16*entry.PlayerRequeriment;
					}

					// Each entry takes a 16-pixel row from y = 48. Entries outside the first batch
					// drop 8 more pixels, so the batch boundary shows as a gap.
					int thumbY= 48+aEntryIndex*16;
					
					Color tColor= aSelected ? Palette.WHITE : Palette.GRAY;
					float alpha= entry.PlayerRequeriment > mPlayerAmount ? 0.5f : 1;

					bool error= false;
					
					if (!aInstantlyCreated)
					{
						thumbY+= 8;
					}
					
					if (entry.WaitFrames > 0)
					{
						entryStickText+= " (AFTER "+entry.WaitFrames+" FRAMES)";
					}

					// Placement warnings apply only to DEFAULT entries whose player requirement is
					// met by the current player count.
					if (chooseCategory == CutsceneMethods.CUTSCENE_TYPE.DEFAULT && entry.PlayerRequeriment <= mPlayerAmount)
					{
						var initialState= GetEntryInitialState(entry);
						if (initialState == null)
						{
							error= true;
							entryStickText+= " HAS INVALID STATE??";
						}
						else if (EntryIsInsideSectorBounds(entry))
						{
							//not valid exception
							bool instantInvalid= (initialState.HasFlag("_valid_instant_appear") || WaveIsCreatedAtFirstStart(mSelectedSectorIndex, mSelectedWaveIndex));
							// In C#, ^ binds tighter than &&, so this reads !instantInvalid &&
							// ((!aInstantlyCreated) ^ insideFirstScreen). The warning appears when
							// an entry in the first batch lies inside ±177, or when a held-back
							// entry lies outside it but still within the trimmed bounds.
							if (!instantInvalid && !aInstantlyCreated^EntryIsInsideSectorFirstScreen(entry))
							{
								error= true;
								entryStickText+= " MAY SUDDENLY APPEAR!";
							}
						}
						else
						{
							// Outside the trimmed bounds, a state flagged "_waiting" gets a
							// warning.
							if (initialState.HasFlag("_waiting"))
							{
								error= true;
								entryStickText+= " CAN WAIT FOREVER!";
							}
						}
					}

					if (error)
					{
						tColor= aSelected ? Palette.ORANGE : Palette.RED;
					}

					if (entryImage != null)
					{
						// Only enemies set an entryImage, so only they get an icon, with the text
						// moved 16 pixels to the right of it.
						g.DrawImage(entryImage, thumbX, thumbY, 1, 1, 0, tColor, alpha);
						Commands.DrawStickText(g, entryStickText, thumbX+16, thumbY, tColor, alpha);
					}
					else
					{
						Commands.DrawStickText(g, entryStickText, thumbX, thumbY, tColor, alpha);
					}
					
					if (aMarkedWithLine)
					{
						// A white line with a black one just below it, above the thumbnail, marks
						// the first entry held back by the active limit.
						g.DrawHLine(16, 48, thumbY-4, Palette.WHITE, 1);
						g.DrawHLine(16, 48, thumbY-3, Palette.BLACK, 1);
					}
				}
		}

		/// <summary>
		/// True only for wave 0 of the sector that opens the stage. In forward direction that is
		/// the first sector, and only when it sits at 177, its lowest allowed position. In reverse
		/// direction it is the last sector, and only when its TrimRight is 0.
		/// </summary>
		private bool WaveIsCreatedAtFirstStart(int sectorIndex, int waveIndex)
		{
			//get if is the first wave
			if (waveIndex != 0)
			{
				return false;
			}
		
			//get if is the first sector
			if (mStageData.ReverseDirection)
			{
				var selectedSector = mStageData.Sectors.Last();
				return selectedSector.TrimRight == 0 && mStageData.Sectors[sectorIndex] == selectedSector;
			}
			else
			{
				var selectedSector= mStageData.Sectors.First();
				return selectedSector.Position == 177 && mStageData.Sectors[sectorIndex] == selectedSector;
			}
		}

		private bool EntryCanWaitForever(StageData.ObjectEntry entry)
		{
			// True for the two waiting start modes when the entry lies outside the selected
			// sector's trimmed bounds.
			return (entry.StartMode == "entry:wait_screen" || entry.StartMode == "entry:wait_near")
					&& !EntryIsInsideSectorBounds(entry);
		}

		private bool EntryIsInsideSectorBounds(StageData.ObjectEntry entry)
		{
			// Uses the selected sector's trims with strict bounds: with TrimLeft 40, X must be
			// greater than -217.
			return entry.X > -177-mSelectedSector.TrimLeft && entry.X < 177+mSelectedSector.TrimRight;
		}

		private bool EntryIsInsideSectorFirstScreen(StageData.ObjectEntry entry)
		{
			// The untrimmed range around the sector line, from -177 to 177 exclusive.
			return entry.X > -177 && entry.X < 177;
		}

		private bool EntryWillSuddenlyAppear(StageData.ObjectEntry entry)
		{
			// Lists the start modes that count as appearing suddenly; any other mode gives false.
			switch (entry.StartMode)
			{
				case "entry:stand":
				case "entry:fast_walk":
				case "entry:jump_on":
				case "entry:wait_near":
				case "entry:wait_screen":
					return true;
			}
			return false;
		}

		private bool EntryIsInitialStateFlagActive(StageData.ObjectEntry entry, params string[] aFlags)
		{
			// An entry with no resolvable initial state counts as having none of the flags.
			StateDescriptor<GameCharacter, GameCharacter.StateDef> initialState= GetEntryInitialState(entry);
			if (initialState == null)
			{
				return false;
			}
			return initialState.HasFlags(aFlags);
		}

		/// <summary>
		/// Follows the chain from entry type to character descriptor to state dictionary to state
		/// name to state definition. Only enemies and breakables resolve; every other group, or an
		/// unknown type, returns null.
		/// </summary>
		private StateDescriptor<GameCharacter, GameCharacter.StateDef> GetEntryInitialState(StageData.ObjectEntry entry)
		{
			var objectType= StageEntriesDefinitions.Inst.Get(entry.Type);

			if (objectType == null || (objectType.Group != StageData.ObjectType.GROUP_TYPE.ENEMY && objectType.Group != StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT))
			{
				return null;
			}

			var descriptor= CharacterDescriptors.Inst.GetDesc(objectType.CharacterType);
			string stateDictionaryKey;
			if (objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
			{
				// Breakables start in their type's forced first state, or "default" when there is
				// none. Enemies use their own StartMode as the dictionary key.
				stateDictionaryKey= objectType.ForcedFirstState ?? "default";
			}
			else
			{
				stateDictionaryKey= entry.StartMode;
			}
			var statesDict= CharacterStateDictionaries.Inst.GetDictionary(descriptor.StateDictionary);
			var stateName= statesDict[stateDictionaryKey];

			var stateDef= CharacterStateDefinitions.Inst.GetDefinedState(stateName);
			return stateDef;
		}

		private bool EntryUseCustomVel(StageData.ObjectEntry entry)
		{
			return EntryIsInitialStateFlagActive(entry, "_use_initial_vel");
		}

		private bool EntryUseCustomAltitude(StageData.ObjectEntry entry)
		{
			return EntryIsInitialStateFlagActive(entry, "_use_initial_altitude");
		}

		private void DrawWarp(Painter g, float aAlpha, float aTimeValue, float aHudScale, StageData.Sector aSector,
			Coord2D aCameraOffset, Coord2D aAbsoluteOffset, StageData.ObjectEntry entry, int aEntryIndex, bool aMinimalMode, bool aSelected)
		{
			// Same world-to-screen path as the other markers: add the sector position to X, take
			// the floor height at X,Z, apply the perspective, subtract the camera, scale, and add
			// the absolute offset.
			int objectX= entry.X+aSector.Position;
			int objectZ= entry.Z;
			
			var cell= GameField.Inst.GetCellAt(objectX);
			var isValidPos= cell.IsValidPos(objectZ);
			
			int objectFloor= GameField.Inst.GetFloorAtWithoutWalls(objectX, objectZ);

			var floorCoord3D= new Coord3D(objectX, objectFloor, objectZ);
			Coord2D screenPos= GameField.Perspective(floorCoord3D);
			screenPos-= aCameraOffset;
			screenPos*= aHudScale;
			screenPos+= aAbsoluteOffset;
			
			Color tColor= aSelected ? mSelectionColor : Palette.GRAY;
			// Depth is halved on screen, matching the 0.5 depth factor the velocity preview uses.
			g.DrawRectangleOutline(entry.WarpSizeX*aHudScale, entry.WarpSizeZ*0.5f*aHudScale, new Vector2D(screenPos.X, screenPos.Y), tColor, aAlpha);
		}
		
		private void DrawClassicEntry(Painter g, float aAlpha, float aTimeValue, float aHudScale, StageData.Sector aSector, Coord2D aCameraOffset, Coord2D aAbsoluteOffset, StageData.ObjectEntry entry, int aEntryIndex, bool aMinimalMode, bool aSelected, bool aInstantlyCreated, bool aThumbnail, bool aDisableSprite,
			ref Image rImage, ref string rStickText)
		{
			int objectX= entry.X+aSector.Position;
			int objectZ= entry.Z;
			
			var cell= GameField.Inst.GetCellAt(objectX);
			var isValidPos= cell.IsValidPos(objectZ);
			
			int objectFloor= GameField.Inst.GetFloorAtWithoutWalls(objectX, objectZ);

			var floorCoord3D= new Coord3D(objectX, objectFloor, objectZ);
			Coord2D screenPos= GameField.Perspective(floorCoord3D);
			screenPos-= aCameraOffset;
			screenPos*= aHudScale;
			screenPos+= aAbsoluteOffset;
			
			var entryId = entry.Type;
			
			var objectType= StageEntriesDefinitions.Inst.Get(entryId);
			if (objectType == null)
			{
				DrawPosError(g, screenPos, "INVALID TYPE!: \""+entryId+"\"");
				return;
			}
			
			// Sprites come from the image library of the type's first palette.
			var library= ImageLibraryCollections.Inst.Get(objectType.Palettes[0]);
			
			var imageKey= objectType.EditorImage;
			Image image = null;
			Color tColor= Palette.DARK_GRAY;
			// Colour depends on group and position validity. Selected entries use the cycling
			// colour, or the blinking red-yellow when the position is invalid. Unselected invalid
			// enemies turn red, and invalid items blink red-orange.
			if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
			{
				library.TryGetImage(imageKey ?? "life_image", out image);

				tColor= aSelected ? (isValidPos ? mSelectionColor : mSelectionWarningColor) : (isValidPos ? Palette.GRAY : Palette.RED);
			}
			else if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ITEM)
			{
				library.TryGetImage(imageKey ?? "normal", out image);
				
				tColor= aSelected ? (isValidPos ? mSelectionColor : mSelectionWarningColor) : (isValidPos ? Palette.DARK_SKYBLUE : mWarningColor);
			}
			else
			{
				tColor= aSelected ? (isValidPos ? mSelectionColor : mSelectionWarningColor) : Palette.BLUE;

				// Types other than enemies and items fall back to the library's first image when
				// neither EditorImage nor "default" is found.
				if (!library.TryGetImage(imageKey ?? "default", out image))
				{
					var first= library.GetElementAt(0);
					image= first.Value;
				}
			}

			if (!aDisableSprite)
			{
				// A diamond (4 sides, radius 16) turning with time marks the floor point, with a
				// short stem rising from it.
				g.DrawPoligonCenter(screenPos.X, screenPos.Y, 16, 4, aTimeValue*2, tColor, aAlpha, 1, 0.25f);
				g.DrawVLine(screenPos.X, screenPos.Y-8, 8, tColor, aAlpha);

				int altitude = 0;
				// With a custom altitude, a second diamond is drawn offset by Y, which is zero or
				// negative.
				if (EntryUseCustomAltitude(entry))
				{
					altitude += (int) (entry.Y*aHudScale);
					g.DrawPoligonCenter(screenPos.X, screenPos.Y+altitude, 16, 4, aTimeValue*2, tColor, aAlpha, 1, 0.25f);
				}

				if (aSelected && EntryUseCustomVel(entry))
				{
					// The preview draws a ground shadow at (X, Z·0.5) and a body point that also
					// adds Y. Min(…,0) keeps the body at or above floor level on screen.
					g.DrawCircle(screenPos.X + mTestParticleX.X*aHudScale, screenPos.Y + mTestParticleZ.X*0.5f*aHudScale, 4, tColor, aAlpha*0.75f);
					g.DrawCircle(screenPos.X + mTestParticleX.X*aHudScale, screenPos.Y + (Math.Min(mTestParticleY.X*aHudScale+altitude, 0)+mTestParticleZ.X*0.5f*aHudScale), 4, tColor, aAlpha);
				}
			}
			
			if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
			{
				// Only enemy images go back to DrawEntry for the thumbnail icon.
				rImage = image;
			}

			rStickText= objectType.DisplayNames[0].ToUpperInvariant();
			if (image != null && !aDisableSprite)
			{
				// A negative horizontal scale mirrors the sprite when the entry is flipped.
				g.DrawImage(image, screenPos.X, screenPos.Y, aHudScale*(entry.Flip? -1: 1), aHudScale, 0, aSelected ? Palette.WHITE : Palette.GRAY, aAlpha);
			}

			if (aDisableSprite)
			{
				// Sprite-less entries stop here, without the index label or details panel.
				return;
			}
				
			{
				string itemName = "<NONE>";
				if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY || objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
				{
					if (entry.DropItem != "")
					{
						var dropItemType= StageEntriesDefinitions.Inst.Get(entry.DropItem);
						itemName= dropItemType.DisplayNames[0];

						var itemLib = ImageLibraryCollections.Inst.Get(dropItemType.Palettes[0]);
						var itemImageKey= dropItemType.EditorImage;

						Image itemImage = null;
						itemLib.TryGetImage(itemImageKey ?? "normal", out itemImage);
						if (itemImage != null)
						{
							// The drop item is drawn at half scale over the entry's sprite.
							g.DrawImage(itemImage, screenPos.X, screenPos.Y, aHudScale*0.5f, aHudScale*0.5f, 0, aSelected ? Palette.WHITE : Palette.GRAY, aAlpha);
						}
					}
				}
				screenPos.Y+= 16;
				Commands.DrawStickText(g, "["+aEntryIndex+"]-" + objectType.DisplayNames[0].ToUpperInvariant(), screenPos.X, screenPos.Y, tColor, aAlpha);

				// Minimal mode draws only the label; the details panel below is for the fully
				// drawn selected entry.
				if (aMinimalMode)
				{
					return;
				}
			
				Color tColorEntry= Palette.BLACK;
				string data= "<OBJECT ENTRY [" + aEntryIndex + "]>               "; //<- space to fit an enter for when warning or info added
				data+= "\nAT{"+entry.X+","+entry.Z+"}";
				if (entry.Flip)
				{
					data+= " (FLIPPED)";
				}
				// The panel colour shows the requirement: dark green for 2 players, dark orange
				// for 3 or more, black otherwise.
				if (entry.PlayerRequeriment > 1)
				{
					if (entry.PlayerRequeriment == 2)
					{
						tColorEntry= Palette.VERY_DARK_GREEN;
					}
					else
					{
						tColorEntry= Palette.DARK_ORANGE;
					}
					if (objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
					{
						data+= "\n" + entry.PlayerRequeriment + " PLAYERS REQUIRED FOR DROP!";
					}
					else
					{
						data+= "\n" + entry.PlayerRequeriment + " PLAYERS REQUIRED!";
					}
				}
				
				data+= "\nCATEGORY: "+objectType.Group;
				data+= "\nTYPE: " + objectType.DisplayNames[0];
				
				if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY)
				{
					data+= "\nSTART MODE: " + entry.StartMode;

					string temp = null;
					var chardescr = CharacterDescriptors.Inst.GetDesc(objectType.CharacterType);
					if (chardescr != null)
					{
						var entryStateDictionary = CharacterStateDictionaries.Inst.GetDictionary(chardescr.StateDictionary);
						if (entryStateDictionary != null)
						{
							// Shows the state the start mode maps to in this character's own
							// dictionary, or "UNKNOW!" when the descriptor, dictionary or key is
							// missing.
							entryStateDictionary.TryGetValue(entry.StartMode, out temp);
						}
					}

					if (temp == null)
					{
						temp = "UNKNOW!";
					}
					data+= "\n<"+temp+">";
				}

				if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY || objectType.Group == StageData.ObjectType.GROUP_TYPE.EFFECT)
				{
					data+= "\nWAIT FRAMES: " + entry.WaitFrames;
				}

				if (objectType.Group == StageData.ObjectType.GROUP_TYPE.ENEMY || objectType.Group == StageData.ObjectType.GROUP_TYPE.BREAKABLE_OBJECT)
				{
					data+= "\nDROP ITEM: " + itemName;
				}

				Commands.DrawTextOnPanel(g, data, Assets.FONT_DEFAULT, Constants.SCREEN_WIDTH-32, Constants.SCREEN_HEIGHT/4*3-16, tColorEntry, Palette.WHITE, Palette.WHITE, 0.5f*aAlpha, aAlpha, 1);
			}
		}

		private void DrawPosError(Painter g, Coord2D screenPos, string p)
		{
			Commands.DrawStickText(g, p, screenPos.X, screenPos.Y, Palette.RED, 1);
		}

		private void DrawStartSpots(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, Coord2D aAbsoluteOffset)
		{
			// Always draws exactly three start spots, labelled P1 to P3. Only the selected one,
			// and only in START_SPOTS mode, gets the highlight colour.
			for (int i= 0; i < 3; i++)
			{
				var spot= mStageData.GetStartSpot(i);
				
				int objectX= spot.X;
				int objectZ= spot.Z;
			
				var cell= GameField.Inst.GetCellAt(objectX);
				var isValidPos= cell.IsValidPos(objectZ);
			
				int objectFloor= GameField.Inst.GetFloorAtWithoutWalls(objectX, objectZ);

				var floorCoord3D= new Coord3D(objectX, objectFloor, objectZ);
				Coord2D screenPos= GameField.Perspective(floorCoord3D);
				screenPos-= aCameraOffset;
				screenPos*= aHudScale;
				screenPos+= aAbsoluteOffset;
				
				Color tColor = Palette.DARK_GRAY;
				if (mEditMode == EDIT_MODE.START_SPOTS && mSpotIndex == i)
				{
					if (isValidPos)
					{
						tColor= mSelectionColor;
					}
					else
					{
						tColor= mSelectionWarningColor;
					}
				}
				g.DrawPoligonCenter(screenPos.X, screenPos.Y, 16, 4, aTimeValue*2, tColor, aAlpha, 1, 0.25f);
				g.DrawVLine(screenPos.X, screenPos.Y-8, 8, tColor, aAlpha);
			
				screenPos.Y-= 16;
				// An exclamation mark after the coordinates marks a position the field cell
				// rejects.
				Commands.DrawStickText(g, "P"+(i+1)+" START AT {"+objectX+","+objectZ+ (isValidPos ? "" : "!") +"} [MODE: "+spot.Mode.ToUpperInvariant()+"]", screenPos.X, screenPos.Y, tColor, aAlpha);
			}
		}

		private void DrawCustomSpots(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, Coord2D aAbsoluteOffset)
		{
			for (int i= 0; i < mStageData.CustomSpots.Count; i++)
			{
				var spot= mStageData.CustomSpots[i];
				
				int objectX= spot.X;
				int objectZ= spot.Z;
			
				var cell= GameField.Inst.GetCellAt(objectX);
				var isValidPos= cell.IsValidPos(objectZ);
			
				int objectFloor= GameField.Inst.GetFloorAtWithoutWalls(objectX, objectZ);

				var floorCoord3D= new Coord3D(objectX, objectFloor, objectZ);
				Coord2D screenPos= GameField.Perspective(floorCoord3D);
				screenPos-= aCameraOffset;
				screenPos*= aHudScale;
				screenPos+= aAbsoluteOffset;
				
				Color tColor= Palette.DARK_GRAY;
				if (mEditMode == EDIT_MODE.CUSTOM_SPOTS && mCustomSpotIndex == i)
				{
					if (isValidPos)
					{
						tColor= mSelectionColor;
					}
					else
					{
						tColor= mSelectionWarningColor;
					}
				}

				g.DrawPoligonCenter(screenPos.X, screenPos.Y, 16, 4, aTimeValue*2, tColor, aAlpha, 1, 0.25f);
				g.DrawVLine(screenPos.X, screenPos.Y-8, 8, tColor, aAlpha);

				// A second, half-transparent diamond is drawn Altitude units above the floor
				// point, scaled with the HUD.
				g.DrawPoligonCenter(screenPos.X, screenPos.Y-spot.Altitude*aHudScale, 16, 4, aTimeValue*2, tColor, aAlpha*0.5f, 1, 0.25f);
			
				screenPos.Y-= 16;
				string data = StagePlayer.Inst.GetCustomSpotName(spot.Id)+" AT "+objectX + ","+ objectZ+" [A: "+spot.Altitude+"]";
				Commands.DrawStickText(g, data, screenPos.X, screenPos.Y, tColor, aAlpha);
			}
		}

		private void DrawEndSpots(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aCameraOffset, Coord2D aAbsoluteOffset)
		{
			for (int i= 0; i < 3; i++)
			{
				var spot= mStageData.GetEndSpot(i);
				
				int objectX= spot.X;
				int objectZ= spot.Z;

				// End spots are drawn without a validity check, so the selected one always gets
				// the plain cycling colour.
				int objectFloor= GameField.Inst.GetFloorAtWithoutWalls(objectX, objectZ);

				var floorCoord3D= new Coord3D(objectX, objectFloor, objectZ);
				Coord2D screenPos= GameField.Perspective(floorCoord3D);
				screenPos-= aCameraOffset;
				screenPos*= aHudScale;
				screenPos+= aAbsoluteOffset;
				
				Color tColor= Palette.DARK_GRAY;
				if (mEditMode == EDIT_MODE.END_SPOTS && mSpotIndex == i)
				{
					tColor= mSelectionColor;
				}
				g.DrawPoligonCenter(screenPos.X, screenPos.Y, 16, 4, aTimeValue*2, tColor, aAlpha, 1, 0.25f);
				g.DrawVLine(screenPos.X, screenPos.Y-8, 8, tColor, aAlpha);
			
				screenPos.Y-= 16;
				Commands.DrawStickText(g, "P"+(i+1)+" END AT {"+spot.X+","+spot.Z+"} [MODE: "+spot.Mode.ToUpperInvariant()+"]", screenPos.X, screenPos.Y, tColor, aAlpha);
			}
		}

		/// <summary>
		/// Evaluate a shortcut and add the <paramref name="aShortcut"/>-<paramref name="aDescription"/> to the help.
		/// </summary>
		/// <param name="aShortcut"></param>
		/// <param name="aDescription"></param>
		/// <returns></returns>
		public bool EvaluateShortcut(Shortcut aShortcut, string aDescription)
		{
			// The help line is added before the key is tested, so it appears whether or not the
			// key fires.
			ShortcutHeader();
			mShortcutHelp+= aDescription+mNexus+aShortcut;
			return Keyboard.IsPressed(aShortcut);
		}

		/// <summary>
		/// Evaluate a shortcut and add the <paramref name="aShortcut"/>-<paramref name="aDescription"/> to the help.
		/// </summary>
		/// <param name="aShortcut"></param>
		/// <param name="aDescription"></param>
		/// <returns></returns>
		public bool EvaluateShortcutDown(Shortcut aShortcut, string aDescription)
		{
			// Same as EvaluateShortcut, but the key is tested with Keyboard.IsDown instead of
			// IsPressed; the velocity edit mode uses this.
			ShortcutHeader();
			mShortcutHelp+= aDescription+mNexus+aShortcut;
			return Keyboard.IsDown(aShortcut);
		}

		/// <summary>
		/// Returns the index of the first pressed shortcut, or -1. It returns early, so the help
		/// line lists keys only up to the one pressed.
		/// </summary>
		public int EvaluateShortcutList(string aDescription, params Shortcut[] aShortcuts)
		{
			ShortcutHeader();
			mShortcutHelp+= aDescription+mNexus;
			for (int i= 0; i < aShortcuts.Length; i++)
			{
				if (i == 0)
				{
					mShortcutHelp+= aShortcuts[i];
				}
				else
				{
					mShortcutHelp+= ", "+aShortcuts[i];
				}
				if (Keyboard.IsPressed(aShortcuts[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Evaluate a vector from keyboard. <paramref name="aUsePreciseKeys"/> add a slower speed, <paramref name="aUseSpeedKeys"/> add a faster speed.
		/// </summary>
		/// <param name="aLeftKey"></param>
		/// <param name="aRightKey"></param>
		/// <param name="aUpKey"></param>
		/// <param name="aDownKey"></param>
		/// <param name="aUsePreciseKeys"></param>
		/// <param name="aUseSpeedKeys"></param>
		/// <param name="aDescription"></param>
		/// <returns></returns>
		public Vector2D EvaluateMoveKeys(Key aLeftKey, Key aRightKey, Key aUpKey, Key aDownKey, bool aUsePreciseKeys,
			bool aUseSpeedKeys, string aDescription, MouseButtons? mb= null, bool reverseMouse= false)
		{
			ShortcutHeader();
			mShortcutHelp+= aDescription+mNexus;
			Vector2D res= new Vector2D();
			// Both modifiers are read whatever the two bool parameters say; those parameters only
			// change the help text.
			bool precise= Keyboard.IsDown(KEY_PRECISE);
			bool fast= Keyboard.IsDown(KEY_FAST);
			if (aLeftKey != Key.None || aRightKey != Key.None)
			{
				mShortcutHelp+= (aLeftKey)+","+(aRightKey);
				// With the precise key down, each axis steps once per IsPressed; otherwise it
				// moves on every frame the key IsDown. Opposite keys cancel to 0.
				if (precise)
				{
					if (Keyboard.IsPressed(aLeftKey))
						res.X+= -1;
					if (Keyboard.IsPressed(aRightKey))
						res.X+= 1;
				}
				else
				{
					if (Keyboard.IsDown(aLeftKey))
						res.X+= -1;
					if (Keyboard.IsDown(aRightKey))
						res.X+= 1;
				}
			}
			if (aUpKey != Key.None || aDownKey != Key.None)
			{
				if (aLeftKey != Key.None || aRightKey != Key.None)
				{
					mShortcutHelp+= ",";
				}
				mShortcutHelp+= (aUpKey)+","+(aDownKey);
				if (precise)
				{
					if (Keyboard.IsPressed(aUpKey))
						res.Y+= -1;
					if (Keyboard.IsPressed(aDownKey))
						res.Y+= 1;
				}
				else
				{
					if (Keyboard.IsDown(aUpKey))
						res.Y+= -1;
					if (Keyboard.IsDown(aDownKey))
						res.Y+= 1;
				}
			}
			if (aUsePreciseKeys && aUseSpeedKeys)
			{
				mShortcutHelp+= " + ["+KEY_PRECISE+" or "+KEY_FAST+"]";
			}
			else if (aUsePreciseKeys)
			{
				mShortcutHelp+= " + ["+KEY_PRECISE+"]";
			}
			else if (aUseSpeedKeys)
			{
				mShortcutHelp+= " + ["+KEY_FAST+"]";
			}
			// Fast doubles the key result, so fast combined with precise gives ±2 per press. The
			// mouse delta is added afterwards and is never doubled.
			if (fast)
			{
				res*= 2;
			}
			if (mb.HasValue)
			{
				mEvaluatingMouse= true;
				mShortcutHelp+= " (OR DRAG WITH MOUSE "+mb.Value+")";
				if (Mouse.IsDown(mb.Value))
				{
					// The drag adds this frame's mouse movement in pixels; reverseMouse negates it
					// first.
					Coord2D mouseMove= Mouse.Pos-Mouse.PreviousPos;
					if (reverseMouse)
					{
						mouseMove*= -1;
					}
					res.X+= mouseMove.X;
					res.Y+= mouseMove.Y;
				}
			}
			return res;
		}

		private void ShortcutHeader()
		{
			// The first line of each frame gets the "SHORTCUTS:" header, and each later call
			// starts a new line.
			if (mShortcutHelp == "")
			{
				mShortcutHelp= "SHORTCUTS:\n";
			}
			else
			{
				mShortcutHelp+= "\n";
			}
		}

		//CURRENT SECTOR CHOOSED

		private void FocusOnSector()
		{
			if (mSelectedSector != null)
			{
				ScrollOffsetX = mSelectedSector.Position- 177;
				ScrollOffsetY = 0;
			}
		}

		private void AddNewSector()
		{
			var newSector= new StageData.Sector();
			// A new sector sits at 177 when none is selected, otherwise 88 to the right of the
			// selected one. It is appended without sorting and then selected.
			if (mSelectedSector == null)
			{
				newSector.Position= 177;
			}
			else
			{
				newSector.Position= mSelectedSector.Position+88;
			}
			mStageData.Sectors.Add(newSector);
			mSelectedSectorIndex= mStageData.Sectors.Count-1;
			AutoSelectSector();
		}

		private void DeleteSector()
		{
			if (mSelectedSector == null)
			{
				return;
			}

			mStageData.Sectors.Remove(mSelectedSector);
			// Deleting the last sector moves back one. With 3 sectors and index 2, the index
			// becomes 1; with only one sector, it becomes -1, and AutoSelectSector clears the
			// selection.
			if (mSelectedSectorIndex >= mStageData.Sectors.Count)
			{
				mSelectedSectorIndex--;
			}
			AutoSelectSector();
		}

		private void AddNewEntry()
		{
			var entry = new StageData.ObjectEntry();
			// A new entry copies the type and start mode of the selected entry, or takes the first
			// of each list in an empty wave.
			if (mSelectedEntry == null)
			{
				entry.Type= mEntryTypes[0];
				entry.StartMode = mPlayerEntryMode[0];
			}
			else
			{
				entry.Type= mSelectedEntry.Type;
				entry.StartMode = mSelectedEntry.StartMode;
			}

			// Inserts right after the selection, then selects it. In an empty wave, index -1
			// inserts at 0 and selection moves to 0.
			mSelectedWave.ObjectEntries.Insert(mSelectedEntryIndex+1, entry);
			SelectNextEntry();
		}

		private void DeleteEntry()
		{
			if (mSelectedWave == null)
			{
				return;
			}

			// Removing the last entry moves back one; otherwise the same index now points to the
			// entry that followed the removed one.
			mSelectedWave.ObjectEntries.Remove(mSelectedEntry);
			if (mSelectedEntryIndex == mSelectedWave.ObjectEntries.Count)
			{
				SelectPreviousEntry();
			}
			AutoSelectEntry();
		}
		
		private void SelectNextEntry()
		{
			// Past the end, AutoSelectEntry wraps to 0.
			mSelectedEntryIndex++;
			AutoSelectEntry();
		}
		private void SelectPreviousEntry()
		{
			// From 0 the index becomes -1, which AutoSelectEntry turns into the last entry.
			mSelectedEntryIndex--;
			AutoSelectEntry();
		}

		
		private void AdvanceToNextWave()
		{
			if (mSelectedSector == null)
			{
				SelectNextSector();
				SelectNextWave();
			}
			else
			{
				// Past the last wave, sectors are stepped forward with wraparound up to Count
				// times until one has waves, and its first wave is selected. With S0 (2 waves), S1
				// (none) and S2 (1 wave), going on from S0's second wave reaches S2's wave 0.
				mSelectedWaveIndex++;
				if (mSelectedWaveIndex >= mSelectedSector.Waves.Count)
				{
					//search in all sectors for waves
					for (int i= 0; i < mStageData.Sectors.Count; i++)
					{
						SelectNextSector();
					
						if (mSelectedSector.Waves.Count > 0)
						{
							mSelectedWaveIndex= 0;
							AutoSelectWave();
							AutoSelectEntry();
							FocusOnSector();
							return;
						}
					}
				}
				AutoSelectWave();
			}
		}
		
		private void MoveToPreviousWave()
		{
			if (mSelectedSector == null)
			{
				SelectPreviousSector();
				SelectPreviousWave();
			}
			else
			{
				// Mirror of AdvanceToNextWave: before the first wave it searches backward through
				// sectors and picks the last wave of the first sector found with waves.
				mSelectedWaveIndex--;
				if (mSelectedWaveIndex < 0)
				{
					for (int i= 0; i < mStageData.Sectors.Count; i++)
					{
						SelectPreviousSector();
					
						if (mSelectedSector.Waves.Count > 0)
						{
							mSelectedWaveIndex= mSelectedSector.Waves.Count-1;
							AutoSelectWave();
							FocusOnSector();
							return;
						}
					}
				}
				AutoSelectWave();
			}
		}

		private void AddNewWave()
		{
			if (mSelectedSector == null)
			{
				return;
			}

			// New waves allow one active entry, need none left free, and have zero easy, hard and
			// per-player adjustments.
			var wave = new StageData.Wave();
			wave.MaxActiveEntries= 1;
			wave.ActiveEntriesDecrementOnEasy= 0;
			wave.ActiveEntriesIncrementOnHard= 0;
			wave.ActiveEntriesIncrementByPlayer= 0;
			wave.MinActiveRequerimentToClear= 0;
			
			mSelectedSector.Waves.Add(wave);
			// Advances the selection by one index. In an empty sector that moves from -1 to 0, the
			// new wave.
			SelectNextWave();
		}

		private void DeleteWave()
		{
			if (mSelectedSector == null)
			{
				return;
			}
			if (mSelectedWave == null)
			{
				return;
			}

			mSelectedSector.Waves.Remove(mSelectedWave);
			// Removing the last wave moves back one. Otherwise the same index now selects the wave
			// that followed the removed one.
			if (mSelectedWaveIndex >= mSelectedSector.Waves.Count)
			{
				SelectPreviousWave();
			}
			else
			{
				AutoSelectWave();
			}
		}

		private void SelectNextWave()
		{
			// Wraps through AutoSelectWave, so past the last wave it returns to wave 0 of the same
			// sector.
			mSelectedWaveIndex++;
			AutoSelectWave();
		}
		private void SelectPreviousWave()
		{
			mSelectedWaveIndex--;
			AutoSelectWave();
		}
	}
}
