using System;
using System.Collections.Generic;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Brl.MiBackup {
    public interface IBitacoraPdn {
        bool InsertarBitacora(Bitacora valBitacora);
        /// <summary>
        /// For each database, its latest log entry of type SubidaALaNube.
        /// </summary>
        List<Bitacora> ObtenerUltimosEventosDeRespaldoEnLaNube();
        /// <summary>
        /// Entries whose date (without time) lies between the dates of valMin and valMax,
        /// inclusive.
        /// </summary>
        List<Bitacora> ObtenerRespaldosDelPeriodo(DateTime valMin, DateTime valMax);
    }
}
