/*
 * Keeps a fixed-length, most-recent-first list of file names in user-scoped application settings.
 * The constructor makes sure the array exists. AddFilename moves a name to the front and shifts
 * the names that were ahead of it back by one slot; a name not already in the list pushes the last
 * entry out.
 */
using System.Configuration;
namespace WarpMapMaker2
{
    /// <summary>
    /// アプリケーション設定クラス。
    /// </summary>
    public class ApplicationSetting : ApplicationSettingsBase
    {
        /// <summary>
        /// Length of the recent-file list. AddFilename indexes slots 0 to 9 without checking the
        /// array length, so it assumes at least this many slots.
        /// </summary>
        private const int NUM_OF_FILENAME = 10;

        /// <summary>
        /// Initializes a new instance of the ApplicationSetting class.
        /// </summary>
        public ApplicationSetting()
        {
            // An array loaded from saved user settings is kept as is; only a missing value is
            // replaced by ten null slots.
            if (LastUsedFileNames == null)
            {
                this.LastUsedFileNames = new string[NUM_OF_FILENAME];
            }
        }

        [UserScopedSetting]
        public string[] LastUsedFileNames
        {
            get { return ((string[])(this["LastUsedFileNames"])); }
            set { this["LastUsedFileNames"] = value; }
        }

        /// <summary>
        /// ファイル名を登録する
        /// </summary>
        /// <param name="fileName"></param>
        public void AddFilename(string fileName)
        {
            bool existUsedFlag = false;

            for (int i = 0; i < NUM_OF_FILENAME; i++)
            {
                // Known name at slot i: entries 0..i-1 move down one slot and overwrite slot i, so
                // the name is never stored twice. Example: [a,b,c], add c, gives [a,a,b], then
                // slot 0 becomes c, giving [c,a,b].
                if(LastUsedFileNames[i] == fileName)
                {
                    for (int j = i; j > 0; j--)
                    {
                        LastUsedFileNames[j] = LastUsedFileNames[j - 1];
                    }
                    existUsedFlag = true;
                    break;
                }
            }

            if (!existUsedFlag)
            {
                // New name: every entry shifts back one slot and the name in the last slot is
                // dropped, leaving slot 0 free for the new name.
                for (int i = NUM_OF_FILENAME - 1; i > 0; i--)
                {
                    LastUsedFileNames[i] = LastUsedFileNames[i - 1];
                }
                existUsedFlag = true;
            }

            if (existUsedFlag)
            {
                LastUsedFileNames[0] = fileName;
            }
        }
    }
}
