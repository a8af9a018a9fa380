/*
 * A scheduled backup task with its two detail lists, as clsTareaProgramadaNav stores them. It
 * holds the days and hour to back up, the backup form and compression, how to sign in to SQL
 * Server, which servers and databases to back up and to which destinations.
 */
using System;
using System.Collections.ObjectModel;

namespace Cyretra.Backup.Ccl.MiBackup {
    [Serializable]
    public class TareaProgramada {
        #region Propiedades
        public string ID { get; set; }
        public string Nombre { get; set; }
        public bool RespaldarLunesAsBool { get; set; }
        public bool RespaldarMartesAsBool { get; set; }
        public bool RespaldarMiercolesAsBool { get; set; }
        public bool RespaldarJuevesAsBool { get; set; }
        public bool RespaldarViernesAsBool { get; set; }
        public bool RespaldarSabadoAsBool { get; set; }
        public bool RespaldarDomingoAsBool { get; set; }
        public TimeSpan RespaldarALaHora { get; set; }
        public eTipoDeRespaldo TipoDeRespaldoAsEnum { get; set; }
        public bool ComprimirCopiaDeSeguridadAsBool { get; set; }
        public eModoDeAutenticacion ModoDeAutenticacionSQLServerAsEnum { get; set; }
        public string UsuarioSQLServer { get; set; }
        /// <summary>
        /// DES-encrypted, as the scheduled-task view stores it.
        /// </summary>
        public string ClaveSQLServer { get; set; }
        public string NombreOperador { get; set; }
        public DateTime FechaUltimaModificacion { get; set; }
        /// <summary>
        /// Set from the database on read and after each save; Parametros never writes it.
        /// </summary>
        public long fldTimeStamp { get; set; }
        /// <summary>
        /// Both lists start empty, so a new task has no null list; a null assigned later is still
        /// saved as empty.
        /// </summary>
        public ObservableCollection<TareaProgramadaDetBaseDeDatos> DetailTareaProgramadaDetBaseDeDatos { get; set; } = new ObservableCollection<TareaProgramadaDetBaseDeDatos>();
        public ObservableCollection<TareaProgramadaDetDestinoDeRespaldo> DetailTareaProgramadaDetDestinoDeRespaldo { get; set; } = new ObservableCollection<TareaProgramadaDetDestinoDeRespaldo>();
        #endregion //Propiedades
    }

    [Serializable]
    public class TareaProgramadaDetBaseDeDatos {
        public string IDTareaProgramada { get; set; }
        /// <summary>
        /// Renumbered from 1 in list order on every save.
        /// </summary>
        public int Consecutivo { get; set; }
        public string Servidor { get; set; }
        public string Nombre { get; set; }
    }

    [Serializable]
    public class TareaProgramadaDetDestinoDeRespaldo {
        public string IDTareaProgramada { get; set; }
        /// <summary>
        /// Saved as given; only IDTareaProgramada is overwritten on save.
        /// </summary>
        public int ConsecutivoDestinoDeRespaldo { get; set; }
    }
}
