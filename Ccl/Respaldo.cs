/*
 * One stored backup: the task, database and server it came from, its type, size and upload time,
 * its destination, name and location, and the versions involved.
 */
using System;

namespace Cyretra.Backup.Ccl.MiBackup {
    [Serializable]
    public class Respaldo {
        #region Propiedades
        public string ID { get; set; }
        public string IDTareaProgramada { get; set; }
        public DateTime Fecha { get; set; }
        public string BaseDeDatos { get; set; }
        public string ServidorDeOrigen { get; set; }
        public eTipoDeRespaldo TipoDeRespaldoAsEnum { get; set; }
        public long TamanoDelRespaldo { get; set; }
        public long TiempoDeSubida { get; set; }
        public int ConsecutivoDestinoDeRespaldo { get; set; }
        /// <summary>
        /// Name of the destination type, or empty when the backup has none.
        /// </summary>
        public string DestinoAsString { get; set; }
        public eTipoDestinoDeRespaldo DestinoAsEnum {
            // The enum is kept by its name, so setting GoogleDrive stores "GoogleDrive". An empty
            // name reads as the default value, MicrosoftOneDrive, so only DestinoAsString can tell
            // "no destination" from OneDrive. A name that is not a member makes Enum.Parse throw.
            get { return string.IsNullOrEmpty(DestinoAsString) ? default(eTipoDestinoDeRespaldo) : (eTipoDestinoDeRespaldo)Enum.Parse(typeof(eTipoDestinoDeRespaldo), DestinoAsString); }
            set { DestinoAsString = value.ToString(); }
        }
        public string NombreDelRespaldo { get; set; }
        public string Locacion { get; set; }
        public string VersionDelPrograma { get; set; }
        public string VersionDeBaseDeDatos { get; set; }
        public string VersionDeMiBackup { get; set; }
        public bool AlojadoEnLaNubeAsBool { get; set; }
        public bool CompartidoConCyretraAsBool { get; set; }
        public long fldTimeStamp { get; set; }
        #endregion //Propiedades
    }
}
