/*
 * Keeps a snapshot of a run (stage and checkpoint keys, round numbers, per-character stats, used
 * continues, save date and story events) and turns it to and from one '|'-separated string.
 * RefreshData copies the live GameSession.Inst state into the snapshot, and ProcessDefeat rewinds
 * it to the last checkpoint after a loss; both stamp today's date and bump Progress. GetData
 * writes the fields in a fixed order that ReadData reads back in the same order. FromString wraps
 * ReadData and returns null for text that fails to parse or names a stage MustBeIgnored rejects.
 */
using System;
using System.Collections.Generic;

namespace BeatEmUpGame.Data
{

    public class SavedSession {

		////////////////////////////////////////////////////////////////////////
		// STATIC
		////////////////////////////////////////////////////////////////////////
 
		private const string SEPARATOR = "|";
		/// <summary>
		/// Energies are saved as whole numbers scaled by this factor, so 0.75 is written as 75000
		/// and read back as 75000 / 100000 = 0.75.
		/// </summary>
		private const int FLOAT_SCALE = 100000;

		////////////////////////////////////////////////////////////////////////
		// ATTRIBUTES
		////////////////////////////////////////////////////////////////////////

		// No $ achievemente
		public int UsedContinues = 0;

		// Date
		public int Year;
		public int Month;
		public int Day;

		// Current stage
		public string StageKey = "";
		public string CheckpointStageKey = "";

		public bool New = false;
		public bool Finished = false;
		/// <summary>
		/// Incremented by every RefreshData and ProcessDefeat call; GetData does not write it.
		/// </summary>
		public int Progress = 0;

		// PLAYERS DATA (0,1,2)
		public readonly int[] Lives = new int[3];
		/// <summary>
		/// These per-player arrays are indexed by character (0 gal, 1 minotaur, 2 master, as mapped
		/// in RefreshData), not by session slot; a character not in play keeps the reset values,
		/// with Lives and Scores at -1.
		/// </summary>
		public readonly int[] Scores = new int[3];
		public readonly float[] Energies = new float[3];
		public readonly string[] Weapons = new string[3];
		public readonly int[] WeaponUses = new int[3];
		public readonly bool[] NoDamage = new bool[3];
		public readonly bool[] NoMiss = new bool[3];

		public readonly int[] EnemyDefeated = new int[3];
		public readonly int[] EnemyExploded = new int[3];
		public readonly int[] MaxCombo = new int[3];

		// STAGE DATA
		public int RoundNumber = -1;
		public int CheckpointRoundNumber = -1;

        public readonly List<Constants.STORY_EVENT> StoryEvents = new List<Constants.STORY_EVENT>();
        /// <summary>
        /// Saved after the '?' marker; ProcessDefeat empties it but re-reads StoryEvents from the
        /// session.
        /// </summary>
        public readonly List<Constants.STORY_EVENT> TempStoryEvents = new List<Constants.STORY_EVENT>();

		////////////////////////////////////////////////////////////////////////
		// LOGIC
		////////////////////////////////////////////////////////////////////////

		public void RefreshData() {

			GameSession session = GameSession.Inst;

			StageKey = Globals.GetGlobalString(Constants.V_AUTO_LOAD_ACCESS, "");
			CheckpointStageKey = session.CheckpointStage;

			// Resetting first means an inactive character is saved with the -1 markers instead of
			// values left from an earlier refresh.
			ResetPlayerValues();

			for (int i = 0; i < 3; i++) {

				if (session.ActivePlayers[i]) {

					string scope = session.PlayerTypes[i];
					int idx = -1; 

					// A minotaur in slot 0 lands at index 1; if two active slots share a type, the
					// later slot overwrites the earlier one.
					if (scope == "gal") {
						idx = 0;
					}
					else if (scope == "minotaur") {
						idx = 1;
					}
					else if (scope == "master") {
						idx = 2;
					}

					// An unrecognised type ends the whole loop, so later slots keep their reset
					// values.
					if (idx == -1) {
						break;
					}

					Lives[idx] = session.Lives[i];
					Scores[idx] = session.GetScore(i);
					Energies[idx] = session.LifeValue[i];
					Weapons[idx] = session.CurrentWeapon[i];
					WeaponUses[idx] = session.CurrentWeaponUses[i];
					NoDamage[idx] = session.NoDamage[i];
					NoMiss[idx] = session.NoMiss[i];
					EnemyDefeated[idx] = session.DefeatedEnemies[i];
					EnemyExploded[idx] = session.CrushedEnemies[i];
					MaxCombo[idx] = session.MaxCombo[i];
				}
			}

			StoryEvents.Clear();
			StoryEvents.AddRange(session.GetStoryEventsCollection());
			TempStoryEvents.Clear();
			TempStoryEvents.AddRange(session.GetTempStoryEventsCollection());

			RoundNumber = session.Round;
			CheckpointRoundNumber = session.CheckPointRound;

			RefreshDate();
			Progress++;
		}


		private void RefreshDate() {

			DateTime now = DateTime.Now;

			Year = now.Year;
			Month = now.Month;
			Day = now.Day;
		}

		public void ProcessDefeat() {

			Console.WriteLine("!-!-!- SESSION FAILURE!");

			UsedContinues++;

			ResetPlayerValues();

			RefreshDate();

			// Stage and round both rewind to the checkpoint and all character stats are reset, so
			// a load after a defeat restarts there with default values.
			StageKey = GameSession.Inst.CheckpointStage;

			RoundNumber = GameSession.Inst.CheckPointRound;
			CheckpointRoundNumber = GameSession.Inst.CheckPointRound;

			StoryEvents.Clear();
			StoryEvents.AddRange(GameSession.Inst.GetStoryEventsCollection());
			TempStoryEvents.Clear();

			Progress++;
		}

		private void ResetPlayerValues() {

			for (int i = 0; i < 3; i++) {
				Lives[i] = -1;
				Scores[i] = -1;
				Energies[i] = 1;
				Weapons[i] = "";
				WeaponUses[i] = 0;
				NoDamage[i] = true;
				NoMiss[i] = true;
				EnemyDefeated[i] = 0;
				EnemyExploded[i] = 0;
				MaxCombo[i] = 0;
			}
		}

		public static SavedSession FromString(string data) {

			SavedSession session = new SavedSession();
			if (!session.ReadData(data)) {
				return null;
			}

			if (session.MustBeIgnored()) {
				return null;
			}

			return session;
		}

		/// <summary>
		/// To prevent unfinished stages from being loaded, some keys are ignored
		/// </summary>
		/// <returns></returns>
		public bool MustBeIgnored() {

			return (StageKey == "warehouse_on_fire" || StageKey == "escape_way");
		}

		public bool ReadData(string data) {

			// Only the first character of SEPARATOR is used. Stage keys and weapon names must not
			// contain '|', or every later field would shift by one.
			string[] datos = data.Split(SEPARATOR [0]);

			// A missing field or unparsable value throws and is caught below, returning false;
			// fields read before the failure keep their new values.
			try {

				// Read strictly in GetData's order: 4 header fields, ten groups of three
				// per-character values, continues and the date, 38 fixed fields before the story
				// events.
				int i = 0;

				StageKey = datos [i++];
				CheckpointStageKey = datos [i++];
				RoundNumber = int.Parse(datos [i++]);
				CheckpointRoundNumber = int.Parse(datos [i++]);

				for (int it = 0; it < 3; it++) {
					Lives [it] = int.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					Scores [it] = int.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					Energies [it] = int.Parse(datos [i++]) / (float)FLOAT_SCALE;
				}

				for (int it = 0; it < 3; it++) {
					Weapons [it] = datos [i++];
				}

				for (int it = 0; it < 3; it++) {
					WeaponUses [it] = int.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					NoDamage [it] = bool.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					NoMiss [it] = bool.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					EnemyDefeated [it] = int.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					EnemyExploded [it] = int.Parse(datos [i++]);
				}

				for (int it = 0; it < 3; it++) {
					MaxCombo [it] = int.Parse(datos [i++]);
				}

				UsedContinues = int.Parse(datos [i++]);

				Year = int.Parse(datos [i++]);
				Month = int.Parse(datos [i++]);
				Day = int.Parse(datos [i++]);

				StoryEvents.Clear();
				// Story events run up to the '?' marker, and i moves past it, so '...|Day|X|Y|?|Z'
				// gives StoryEvents X, Y and TempStoryEvents Z.
				for (int it = i; it < datos.Length; it++) {

					if (datos[it] == "?") {
						//ignorar
						i = it+1;
						break;
					}

					// Each token must name a STORY_EVENT value; an unknown name throws and fails
					// the whole read.
					StoryEvents.Add( (Constants.STORY_EVENT) Enum.Parse(typeof(Constants.STORY_EVENT), datos[it]));
				}

				TempStoryEvents.Clear();
				for (int it = i; it < datos.Length; it++) {

					TempStoryEvents.Add((Constants.STORY_EVENT)Enum.Parse(typeof(Constants.STORY_EVENT), datos[it]));
				}

				return true;
			}
			catch (Exception ex) {

				Console.WriteLine("ERROR READING DATA: "+ex.Message);
			}

			return false;
		}

		public string GetData() {

			// Any field added here needs the matching read at the same position in ReadData.
			string data = "";
			data += StageKey;
			data += "|" + CheckpointStageKey;
			data += "|" + RoundNumber;
			data += "|" + CheckpointRoundNumber;
			for (int i = 0; i < 3; i++) {
				data += "|" + Lives [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + Scores [i];
			}
			for (int i = 0; i < 3; i++) {
				// The cast truncates, e.g. 0.333333 becomes 33333 and reads back as 0.33333.
				data += "|" + (int)(Energies [i] * FLOAT_SCALE);
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + Weapons [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + WeaponUses [i];
			}
			for (int i = 0; i < 3; i++) {
				// Concatenating a bool writes 'True' or 'False', which bool.Parse in ReadData
				// accepts.
				data += "|" + NoDamage [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + NoMiss [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + EnemyDefeated [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + EnemyExploded [i];
			}
			for (int i = 0; i < 3; i++) {
				data += "|" + MaxCombo [i];
			}

			data += "|" + UsedContinues;

			data += "|" + Year;
			data += "|" + Month;
			data += "|" + Day;

			foreach (Constants.STORY_EVENT ev in StoryEvents) {

				data += "|" + ev;
			}
			// The marker is written even with no events, so a snapshot without events ends in
			// '|?'.
			data += "|" + "?";
			foreach (Constants.STORY_EVENT ev in TempStoryEvents) {

				data += "|" + ev;
			}

			return data;
		}
    }
}
