// Stand-in for the maker's framework (LibCyretra.Aos.Cnf): settings read from the running program's
// .config.
using System.Configuration;

namespace LibCyretra.Aos.Cnf {
    public static class LibAppSettings {
        /// <summary>
        /// Empty when the key is missing.
        /// </summary>
        public static string ReadAppSettingsKey(string valKey) {
            return ConfigurationManager.AppSettings[valKey] ?? string.Empty;
        }
    }

    public class LibAppConfig {
        /// <summary>
        /// The program's connection string, in SQL Server form.
        /// </summary>
        public string ReadCnn() {
            ConnectionStringSettings vCnn = ConfigurationManager.ConnectionStrings["MiBackup"];
            return vCnn == null ? string.Empty : vCnn.ConnectionString;
        }
    }
}
