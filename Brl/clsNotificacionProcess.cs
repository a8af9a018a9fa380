using System;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Brl.MiBackup {
    /// <summary>
    /// The operator is told through the program's log: the notice is a Bitacora entry of a
    /// failed backup.
    /// </summary>
    public class clsNotificacionProcess : INotificacionPdn {
        #region INotificacionPdn
        /// <summary>
        /// Records valMensaje as a log entry (TipoDeEvento Respaldo, Resultado
        /// FalloEnCopiaDeSeguridad) for valBaseDeDatos; outMensaje says so. valServidor is not
        /// recorded: the log has no column for it. A failure to write the entry throws.
        /// </summary>
        public bool EnviadaNotificacionAlOperador(string valServidor, string valBaseDeDatos, string valMensaje, out string outMensaje) {
            DateTime vAhora = DateTime.Now;
            Bitacora vBitacora = new Bitacora {
                Fecha = vAhora,
                Equipo = Environment.MachineName,
                BaseDeDatos = valBaseDeDatos ?? string.Empty,
                TipoDeEventoAsEnum = eTipoDeEvento.Respaldo,
                ResultadoAsEnum = eResultado.FalloEnCopiaDeSeguridad,
                Detalle = valMensaje ?? string.Empty,
                NombreOperador = Environment.UserName,
                FechaUltimaModificacion = vAhora
            };
            ((IBitacoraPdn)new clsBitacoraNav()).InsertarBitacora(vBitacora);
            outMensaje = string.Format("La notificación al operador quedó registrada en la bitácora (entrada {0}).", vBitacora.Consecutivo);
            return true;
        }
        #endregion //INotificacionPdn
    }
}
