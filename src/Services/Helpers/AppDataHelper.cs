using System;
using System.IO;

namespace BoruSatisProgrami.Services.Helpers
{
    /// <summary>
    /// The program's folder under the user's local application data, which holds the database and
    /// the Logs folder.
    /// </summary>
    public static class AppDataHelper
    {
        public static string GetAppDataPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BoruSatisProgrami");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetDatabasePath()
        {
            return Path.Combine(GetAppDataPath(), "BoruSatisProgrami.db");
        }
    }
}
