using System.Collections.Generic;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Brl.MiBackup {
    public interface IRespaldoPdn {
        /// <summary>
        /// The 10 newest backups by fldTimeStamp, newest first.
        /// </summary>
        List<Respaldo> ObtenerUltimosRespaldos();
    }
}
