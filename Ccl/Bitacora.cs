/*
 * One log entry: when, on which Equipo and for which database a backup or upload event happened,
 * its result and detail text, the backup's size, upload time, destination and name, the versions
 * involved, and who changed it last.
 */
using System;

namespace Cyretra.Backup.Ccl.MiBackup {
    [Serializable]
    public class Bitacora {
        #region Propiedades
        public int Consecutivo { get; set; }
        public DateTime Fecha { get; set; }
        public string Equipo { get; set; }
        public string BaseDeDatos { get; set; }
        public eTipoDeEvento TipoDeEventoAsEnum { get; set; }
        public eResultado ResultadoAsEnum { get; set; }
        public string Detalle { get; set; }
        public long TamanoDelRespaldo { get; set; }
        public long TiempoDeSubida { get; set; }
        public string SubidoA { get; set; }
        public string SiglasDelPrograma { get; set; }
        public string VersionDelPrograma { get; set; }
        public string VersionDeBaseDeDatos { get; set; }
        public string NombreDelRespaldo { get; set; }
        public string VersionDeMiBackup { get; set; }
        public string NombreOperador { get; set; }
        public DateTime FechaUltimaModificacion { get; set; }
        public long fldTimeStamp { get; set; }
        #endregion //Propiedades
    }
}
