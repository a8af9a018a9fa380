using System.Collections.Generic;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Brl.MiBackup {
    public interface IDestinoDeRespaldoPdn {
        List<DestinoDeRespaldo> ObtenerDestinosDeRespaldos();
        /// <summary>
        /// Same as ObtenerDestinosDeRespaldos.
        /// </summary>
        List<DestinoDeRespaldo> GetData();
        /// <summary>
        /// Null when there is no such destination.
        /// </summary>
        DestinoDeRespaldo GetByConsecutivo(int valConsecutivo);
        /// <summary>
        /// True when a scheduled task copies to this destination.
        /// </summary>
        bool DestinoEnUso(int valConsecutivo);
    }
}
