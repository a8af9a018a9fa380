using System.Collections.Generic;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;

namespace Cyretra.Backup.Brl.MiBackup {
    /// <summary>
    /// The rows are written by clsTareaProgramadaNav together with their task.
    /// </summary>
    public class clsTareaProgramadaDetBaseDeDatosNav : ILibBusinessDetailComponent<IList<TareaProgramadaDetBaseDeDatos>, IList<TareaProgramadaDetBaseDeDatos>> {
    }

    /// <summary>
    /// The rows are written by clsTareaProgramadaNav together with their task.
    /// </summary>
    public class clsTareaProgramadaDetDestinoDeRespaldoNav : ILibBusinessDetailComponent<IList<TareaProgramadaDetDestinoDeRespaldo>, IList<TareaProgramadaDetDestinoDeRespaldo>> {
    }
}
