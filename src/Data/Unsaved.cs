namespace BeatEmUpGame.Data
{
    /// <summary>
    /// Keeps what the game saves between runs: the save data file the host reads at the start and hands to Program.Run.
    /// </summary>
    static class Unsaved
    {
        /// <summary>
        /// In the working folder, beside the replays and key.pass.
        /// </summary>
        public const string SAVE_DATA_FILE = "save_data.xml";

        /// <summary>
        /// Writes the save data, unless this run does not store settings (Program.DISABLED_SETTING_STORAGE).
        /// </summary>
        public static void SaveData()
        {
            if (Program.DISABLED_SETTING_STORAGE)
            {
                return;
            }

            // Each call rebuilds the XML from SaveData.Inst, so the file holds only what is in
            // memory at this moment.
            global::BeatEmUpGame.Data.SaveData.Inst.CreateXML().Save(SAVE_DATA_FILE);
        }
    }
}
