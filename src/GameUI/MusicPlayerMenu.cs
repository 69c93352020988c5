using System;
using System.Collections.Generic;
using BeatEmUpGame.Data;

namespace BeatEmUpGame.GameUI {

	/// <summary>
	/// Lets the player listen again to the music tracks already heard.
	/// </summary>
	internal class MusicPlayerMenu : GameCascadeMenu {
		const string UNKNOW_MUSIC = "???";

		private string[] mMusicNames;
		protected override void InitializeComponent() {

			AddHeader("MUSIC_PLAYER_MENU_TITLE", "", "", "");

			int n = AudioLoader.Inst.GetMusicCount ();
			mMusicNames = new string[n];

			for (int i = 0; i < n; i++) {
			
				string mn = TransformMusicName(i);
				mMusicNames[i] = mn;

				if (SaveData.Inst.IsMusicPlayed(AudioLoader.Inst.GetMusicName(i))) {
					mMusicNameToMusicAccess.Add (mn, AudioLoader.Inst.GetMusicAccessKey(i));
				} else {
					mMusicNameToMusicAccess.Add (mn, "");
				}

			}

			AddSelector("BGM", mMusicNames[0], mMusicNames, OnSelectMusic);

			AddDoneButton(null);

			AutoCenter();
		}

		/// <summary>
		/// Builds the selector label, which is also the dictionary key. Unheard tracks all share
		/// the "? ? ?" text, so the " :NN" suffix is what keeps keys unique for Dictionary.Add.
		/// </summary>
		private string TransformMusicName(int index) {
		
			string mn = AudioLoader.Inst.GetMusicName (index);

			string mnr = "\"";
			if (SaveData.Inst.IsMusicPlayed (mn)) {

				bool fu = true;
				for (int i = 0; i < mn.Length; i++) {
					char cch = mn [i];

					string cchs = " ";
					if (cch != '_') {
						if (fu) {
							cchs = cch.ToString ().ToUpperInvariant ();
						} else {
							cchs = cch.ToString ();
						}
						fu = false;
					} else {
						fu = true;
					}

					mnr += cchs;
				}

				mnr += "\"";
			} else {
				mnr = "     ? ? ?  ";
			}

			// Example: heard "boss_theme" at index 2 gives "\"Boss Theme\" :03".
			mnr = mnr + " :" + (index+1).ToString ("00");

			return mnr;
		}

		private void OnSelectMusic(string music) {
		
			string mpk = mMusicNameToMusicAccess [music];

			if (string.IsNullOrEmpty (mpk)) {
				return;
			} 
			Commands.MusicPlay (mpk);
		}

		/// <summary>
		/// Diccionario que, dado el nombre de una música, responde con la clave de carga de esa música,
		/// o con la cadena vacía si la música aún no se ha escuchado.
		/// </summary>
		private Dictionary<string, string> mMusicNameToMusicAccess = new Dictionary<string, string>();
	}
}
