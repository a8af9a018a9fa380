using System.Collections.Generic;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Brl.MiBackup {
    public interface ITareaProgramadaPdn {
        /// <summary>
        /// Every task with both detail collections; the first is the one the program runs.
        /// </summary>
        List<TareaProgramada> ObtenerTareasProgramadas();
        /// <summary>
        /// Inserts one task ("Tarea #1") when there is none; true when a task exists afterwards.
        /// </summary>
        bool InsertDefaultRecord();
        /// <summary>
        /// Servidor of the task's row for valBaseDeDatos, else of its first database row, else
        /// empty.
        /// </summary>
        string ObtenerNombreDelServidor(string valIDTareaProgramada, string valBaseDeDatos);
        /// <summary>
        /// TipoDeRespaldo of the current task (global value TareaProgramada.IDTareaProgramada),
        /// else of the first task, else RespaldarAmbos.
        /// </summary>
        eTipoDeRespaldo GetTipoDeRespaldoActual();
    }
}
