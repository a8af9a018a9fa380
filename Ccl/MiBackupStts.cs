/*
 * General settings: the local backup folder and whether old backups are deleted, the client's
 * IdFiscal, and whether and where notifications go by email and phone, with who changed them last.
 */
using System;

namespace Cyretra.Backup.Ccl.MiBackup {
    [Serializable]
    public class MiBackupStts {
        #region Propiedades
        public int Secuencial { get; set; }
        public string RutaLocalDeRespaldo { get; set; }
        public bool BorrarRespaldosViejosAsBool { get; set; }
        public string IdFiscalDelCliente { get; set; }
        public bool EnviarNotificacionesAsBool { get; set; }
        public string EmailParaNotificaciones { get; set; }
        public string TelefonoParaNotificaciones { get; set; }
        public string NombreOperador { get; set; }
        public DateTime FechaUltimaModificacion { get; set; }
        public long fldTimeStamp { get; set; }
        #endregion //Propiedades
    }
}
