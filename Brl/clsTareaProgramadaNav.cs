/*
 * Reads and writes scheduled backup tasks in PostgreSQL through the clsBrlDb helpers. Each task is
 * a TareaProgramada row plus two detail tables keyed by IDTareaProgramada. Reads go through Leer
 * for the master rows, then LeerDetalles, which loads both detail tables for all fetched tasks at
 * once and hands each task its own rows. Writes go through Grabar inside a transaction: the master
 * row is saved first and its new fldTimeStamp copied back, then GrabarDetalles replaces the
 * details. A few point queries sit beside these: the server for a database, the current backup
 * type and the one-time default task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    public class clsTareaProgramadaNav : ILibBusinessMasterComponentWithSearch<IList<TareaProgramada>, IList<TareaProgramada>>, ITareaProgramadaPdn {
        #region Variables
        /// <summary>
        /// Columns written by GrabarFila, named and ordered like the parameters Parametros builds.
        /// fldTimeStamp is not among them, so it is only ever read back and never written from the
        /// object.
        /// </summary>
        static readonly string[] _Columnas = { "ID", "Nombre", "RespaldarLunes", "RespaldarMartes", "RespaldarMiercoles", "RespaldarJueves", "RespaldarViernes", "RespaldarSabado",
            "RespaldarDomingo", "RespaldarALaHora", "TipoDeRespaldo", "ComprimirCopiaDeSeguridad", "ModoDeAutenticacionSQLServer", "UsuarioSQLServer", "ClaveSQLServer",
            "NombreOperador", "FechaUltimaModificacion" };
        /// <summary>
        /// Leer asks for each column by name, so SELECT * does not tie it to the table's column
        /// order.
        /// </summary>
        const string _Select = "SELECT * FROM TareaProgramada";
        /// <summary>
        /// The order of the tasks; the first is the one the program runs.
        /// </summary>
        const string _Orden = " ORDER BY Nombre, ID";
        #endregion //Variables

        #region ILibBusinessMasterComponentWithSearch
        /// <summary>
        /// Same as the overload with valUseDetail true: a task is always read with its details, so
        /// that saving it back does not drop them.
        /// </summary>
        public IList<TareaProgramada> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters) {
            return GetData(valType, valProcessMessage, valParameters, true);
        }

        /// <summary>
        /// Only the message TareaProgramadaGET is known; any other throws ArgumentException.
        /// Without an ID parameter all tasks come back in _Orden order; with one, at most that
        /// task. With valUseDetail false, each task keeps the empty detail collections a new
        /// TareaProgramada starts with, and GrabarDetalles would write those as no details at all.
        /// </summary>
        public IList<TareaProgramada> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters, bool valUseDetail) {
            if (valProcessMessage != "TareaProgramadaGET") {
                throw new ArgumentException("Consulta desconocida: " + valProcessMessage, nameof(valProcessMessage));
            }
            string vID = clsBrlDb.LeerParametro(valParameters, "ID");
            List<TareaProgramada> vResult = vID == null
                ? clsBrlDb.Consultar(_Select + _Orden, Leer)
                : clsBrlDb.Consultar(_Select + " WHERE ID = @ID", Leer, clsBrlDb.Prm("ID", vID));
            if (valUseDetail) {
                LeerDetalles(vResult);
            }
            return vResult;
        }

        /// <summary>
        /// Every task with its details.
        /// </summary>
        public IList<TareaProgramada> Search() {
            return ObtenerTareasProgramadas();
        }

        /// <summary>
        /// Writes the tasks and both detail collections in one transaction. An insert with an
        /// empty ID gives the task a new GUID; the details are replaced, with IDTareaProgramada
        /// set to the task's ID and the database rows numbered 1, 2, ... in Consecutivo.
        /// </summary>
        public bool DoAction(IList<TareaProgramada> refRecord, eAccionSR valAction) {
            // Every item goes through Grabar with the connection and transaction
            // GrabarEnTransaccion supplies, and the whole list shares one valAction.
            return clsBrlDb.GrabarEnTransaccion(refRecord, (vCnn, vTrn, vItem) => Grabar(vCnn, vTrn, vItem, valAction));
        }

        /// <summary>
        /// Never vetoes: every record and action is accepted.
        /// </summary>
        public bool CanBeChoosen(IList<TareaProgramada> valRecord, eAccionSR valAction) {
            return true;
        }
        #endregion //ILibBusinessMasterComponentWithSearch

        #region ITareaProgramadaPdn
        /// <summary>
        /// Reads all tasks in _Orden order, then fills their details with two more queries, however
        /// many tasks there are.
        /// </summary>
        public List<TareaProgramada> ObtenerTareasProgramadas() {
            List<TareaProgramada> vResult = clsBrlDb.Consultar(_Select + _Orden, Leer);
            LeerDetalles(vResult);
            return vResult;
        }

        /// <summary>
        /// Creates the task named Tarea #1 only when the table has no rows. When a row already
        /// exists, it returns true without writing.
        /// </summary>
        public bool InsertDefaultRecord() {
            return clsBrlDb.EnTransaccion((vCnn, vTrn) => {
                // EXCLUSIVE mode conflicts with itself and is held until the transaction ends, so
                // a second caller waits here until the first commits. Without it, two callers
                // could both see an empty table and both insert a default task.
                clsBrlDb.Ejecutar(vCnn, vTrn, "LOCK TABLE TareaProgramada IN EXCLUSIVE MODE");
                if (clsBrlDb.Escalar(vCnn, vTrn, "SELECT 1 FROM TareaProgramada LIMIT 1") == null) {
                    // The day flags stay false, the hour stays TimeSpan.Zero and compression stays
                    // off, all at their default values.
                    TareaProgramada vTarea = new TareaProgramada {
                        ID = Guid.NewGuid().ToString(),
                        Nombre = "Tarea #1",
                        TipoDeRespaldoAsEnum = eTipoDeRespaldo.Archivo,
                        ModoDeAutenticacionSQLServerAsEnum = eModoDeAutenticacion.AutenticacionDeWindows,
                        UsuarioSQLServer = string.Empty,
                        ClaveSQLServer = string.Empty,
                        NombreOperador = string.Empty,
                        FechaUltimaModificacion = DateTime.Now
                    };
                    // The detail collections are empty, so saving them deletes nothing and inserts
                    // nothing.
                    return Grabar(vCnn, vTrn, vTarea, eAccionSR.Insertar);
                }
                return true;
            });
        }

        /// <summary>
        /// Rows whose Nombre equals valBaseDeDatos sort first (true before false; a null Nombre
        /// counts as false through COALESCE), then the rest by Consecutivo. Example: with details
        /// (1, A, db2) and (2, B, db1), asking for db1 gives B, and asking for db9 falls back to A.
        /// Null arguments become empty strings. A task with no database details yields an empty
        /// string.
        /// </summary>
        public string ObtenerNombreDelServidor(string valIDTareaProgramada, string valBaseDeDatos) {
            object vResult = clsBrlDb.Escalar("SELECT Servidor FROM TareaProgramadaDetBaseDeDatos WHERE IDTareaProgramada = @ID"
                + " ORDER BY COALESCE(Nombre = @BaseDeDatos, false) DESC, Consecutivo LIMIT 1",
                clsBrlDb.Prm("ID", valIDTareaProgramada ?? string.Empty), clsBrlDb.Prm("BaseDeDatos", valBaseDeDatos ?? string.Empty));
            return vResult == null ? string.Empty : (string)vResult;
        }

        /// <summary>
        /// Picks the task whose ID is in the global value IDTareaProgramada. When that value is
        /// missing or matches no task, it takes the first task in Nombre, ID order, as _Orden does.
        /// An empty table gives RespaldarAmbos. The column is cast to int and then to the enum, so
        /// the result depends on the enum's stored numbers.
        /// </summary>
        public eTipoDeRespaldo GetTipoDeRespaldoActual() {
            string vID = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("TareaProgramada", "IDTareaProgramada");
            object vResult = clsBrlDb.Escalar("SELECT TipoDeRespaldo FROM TareaProgramada ORDER BY (ID = @ID) DESC, Nombre, ID LIMIT 1",
                clsBrlDb.Prm("ID", vID ?? string.Empty));
            return vResult == null ? eTipoDeRespaldo.RespaldarAmbos : (eTipoDeRespaldo)(int)vResult;
        }
        #endregion //ITareaProgramadaPdn

        #region Metodos
        /// <summary>
        /// On insert, a null, empty or all-space ID is replaced before Parametros runs, so the new
        /// GUID is both written to the row and kept on valItem. When GrabarFila yields no row, the
        /// result is false and neither the time stamp nor the details are touched.
        /// </summary>
        static bool Grabar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, TareaProgramada valItem, eAccionSR valAction) {
            if (valAction == eAccionSR.Insertar && string.IsNullOrWhiteSpace(valItem.ID)) {
                valItem.ID = Guid.NewGuid().ToString();
            }
            // A deleted task's details go with it (ON DELETE CASCADE).
            object[] vFila = clsBrlDb.GrabarFila(valCnn, valTrn, valAction, "TareaProgramada", _Columnas, "ID", Parametros(valItem));
            if (vFila != null && valAction != eAccionSR.Eliminar) {
                // The second value of the row GrabarFila returns becomes the object's
                // fldTimeStamp.
                valItem.fldTimeStamp = (long)vFila[1];
                // Details are written only after the master row exists, since every detail row
                // carries its ID.
                GrabarDetalles(valCnn, valTrn, valItem);
            }
            return vFila != null;
        }

        /// <summary>
        /// Replaces rather than merges: both detail tables lose every row of the task, then get one
        /// row per item, in collection order. A null collection counts as empty. Each command gets
        /// its own Clone of the ID parameter, because an Npgsql parameter can belong to only one
        /// command's parameter collection.
        /// </summary>
        static void GrabarDetalles(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, TareaProgramada valItem) {
            NpgsqlParameter vID = clsBrlDb.Prm("ID", valItem.ID);
            clsBrlDb.Ejecutar(valCnn, valTrn, "DELETE FROM TareaProgramadaDetBaseDeDatos WHERE IDTareaProgramada = @ID", vID.Clone());
            clsBrlDb.Ejecutar(valCnn, valTrn, "DELETE FROM TareaProgramadaDetDestinoDeRespaldo WHERE IDTareaProgramada = @ID", vID.Clone());
            int vConsecutivo = 0;
            foreach (TareaProgramadaDetBaseDeDatos vDetalle in valItem.DetailTareaProgramadaDetBaseDeDatos ?? new ObservableCollection<TareaProgramadaDetBaseDeDatos>()) {
                // The in-memory details are updated too, so after saving they match the rows: a
                // list once numbered 4, 7, 9 now reads 1, 2, 3.
                vDetalle.IDTareaProgramada = valItem.ID;
                vDetalle.Consecutivo = ++vConsecutivo;
                clsBrlDb.Ejecutar(valCnn, valTrn, "INSERT INTO TareaProgramadaDetBaseDeDatos (IDTareaProgramada, Consecutivo, Servidor, Nombre) VALUES (@ID, @Consecutivo, @Servidor, @Nombre)",
                    vID.Clone(), clsBrlDb.Prm("Consecutivo", vDetalle.Consecutivo), clsBrlDb.Prm("Servidor", vDetalle.Servidor), clsBrlDb.Prm("Nombre", vDetalle.Nombre));
            }
            foreach (TareaProgramadaDetDestinoDeRespaldo vDetalle in valItem.DetailTareaProgramadaDetDestinoDeRespaldo ?? new ObservableCollection<TareaProgramadaDetDestinoDeRespaldo>()) {
                // Destination rows keep the ConsecutivoDestinoDeRespaldo they were given; only the
                // task ID is set.
                vDetalle.IDTareaProgramada = valItem.ID;
                clsBrlDb.Ejecutar(valCnn, valTrn, "INSERT INTO TareaProgramadaDetDestinoDeRespaldo (IDTareaProgramada, ConsecutivoDestinoDeRespaldo) VALUES (@ID, @Consecutivo)",
                    vID.Clone(), clsBrlDb.Prm("Consecutivo", vDetalle.ConsecutivoDestinoDeRespaldo));
            }
        }

        /// <summary>
        /// Fills both detail collections of the tasks.
        /// </summary>
        static void LeerDetalles(List<TareaProgramada> refTareas) {
            // An empty list returns at once, without querying. Otherwise each detail table is read
            // once for all task IDs, passed as one array parameter to ANY, and the rows are split
            // per task in memory.
            if (refTareas.Count == 0) {
                return;
            }
            NpgsqlParameter vIDs = clsBrlDb.Prm("IDs", refTareas.Select(i => i.ID).ToArray());
            List<TareaProgramadaDetBaseDeDatos> vBasesDeDatos = clsBrlDb.Consultar("SELECT * FROM TareaProgramadaDetBaseDeDatos WHERE IDTareaProgramada = ANY(@IDs) ORDER BY Consecutivo",
                r => new TareaProgramadaDetBaseDeDatos {
                    IDTareaProgramada = clsBrlDb.Texto(r, "IDTareaProgramada"),
                    Consecutivo = clsBrlDb.Valor<int>(r, "Consecutivo"),
                    Servidor = clsBrlDb.Texto(r, "Servidor"),
                    Nombre = clsBrlDb.Texto(r, "Nombre")
                }, vIDs.Clone());
            List<TareaProgramadaDetDestinoDeRespaldo> vDestinos = clsBrlDb.Consultar("SELECT * FROM TareaProgramadaDetDestinoDeRespaldo WHERE IDTareaProgramada = ANY(@IDs) ORDER BY ConsecutivoDestinoDeRespaldo",
                r => new TareaProgramadaDetDestinoDeRespaldo {
                    IDTareaProgramada = clsBrlDb.Texto(r, "IDTareaProgramada"),
                    ConsecutivoDestinoDeRespaldo = clsBrlDb.Valor<int>(r, "ConsecutivoDestinoDeRespaldo")
                }, vIDs.Clone());
            // Every task gets new collections, empty when it has no rows, replacing what it held.
            // Where keeps the query order, so databases stay sorted by Consecutivo and
            // destinations by ConsecutivoDestinoDeRespaldo.
            foreach (TareaProgramada vTarea in refTareas) {
                vTarea.DetailTareaProgramadaDetBaseDeDatos = new ObservableCollection<TareaProgramadaDetBaseDeDatos>(vBasesDeDatos.Where(i => i.IDTareaProgramada == vTarea.ID));
                vTarea.DetailTareaProgramadaDetDestinoDeRespaldo = new ObservableCollection<TareaProgramadaDetDestinoDeRespaldo>(vDestinos.Where(i => i.IDTareaProgramada == vTarea.ID));
            }
        }

        /// <summary>
        /// One parameter per entry of _Columnas, with the same name; the day flags go in as bools
        /// and the two enums as enum values.
        /// </summary>
        static NpgsqlParameter[] Parametros(TareaProgramada valItem) {
            return new[] {
                clsBrlDb.Prm("ID", valItem.ID),
                clsBrlDb.Prm("Nombre", valItem.Nombre),
                clsBrlDb.Prm("RespaldarLunes", valItem.RespaldarLunesAsBool),
                clsBrlDb.Prm("RespaldarMartes", valItem.RespaldarMartesAsBool),
                clsBrlDb.Prm("RespaldarMiercoles", valItem.RespaldarMiercolesAsBool),
                clsBrlDb.Prm("RespaldarJueves", valItem.RespaldarJuevesAsBool),
                clsBrlDb.Prm("RespaldarViernes", valItem.RespaldarViernesAsBool),
                clsBrlDb.Prm("RespaldarSabado", valItem.RespaldarSabadoAsBool),
                clsBrlDb.Prm("RespaldarDomingo", valItem.RespaldarDomingoAsBool),
                clsBrlDb.Prm("RespaldarALaHora", valItem.RespaldarALaHora),
                clsBrlDb.Prm("TipoDeRespaldo", valItem.TipoDeRespaldoAsEnum),
                clsBrlDb.Prm("ComprimirCopiaDeSeguridad", valItem.ComprimirCopiaDeSeguridadAsBool),
                clsBrlDb.Prm("ModoDeAutenticacionSQLServer", valItem.ModoDeAutenticacionSQLServerAsEnum),
                clsBrlDb.Prm("UsuarioSQLServer", valItem.UsuarioSQLServer),
                clsBrlDb.Prm("ClaveSQLServer", valItem.ClaveSQLServer),
                clsBrlDb.Prm("NombreOperador", valItem.NombreOperador),
                clsBrlDb.Prm("FechaUltimaModificacion", valItem.FechaUltimaModificacion)
            };
        }

        /// <summary>
        /// Maps one reader row to a task. The two enums are read as int and cast, so a number
        /// outside the enum still yields a value rather than an error. The detail collections stay
        /// empty until LeerDetalles fills them.
        /// </summary>
        static TareaProgramada Leer(NpgsqlDataReader valReader) {
            return new TareaProgramada {
                ID = clsBrlDb.Texto(valReader, "ID"),
                Nombre = clsBrlDb.Texto(valReader, "Nombre"),
                RespaldarLunesAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarLunes"),
                RespaldarMartesAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarMartes"),
                RespaldarMiercolesAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarMiercoles"),
                RespaldarJuevesAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarJueves"),
                RespaldarViernesAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarViernes"),
                RespaldarSabadoAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarSabado"),
                RespaldarDomingoAsBool = clsBrlDb.Valor<bool>(valReader, "RespaldarDomingo"),
                RespaldarALaHora = clsBrlDb.Valor<TimeSpan>(valReader, "RespaldarALaHora"),
                TipoDeRespaldoAsEnum = (eTipoDeRespaldo)clsBrlDb.Valor<int>(valReader, "TipoDeRespaldo"),
                ComprimirCopiaDeSeguridadAsBool = clsBrlDb.Valor<bool>(valReader, "ComprimirCopiaDeSeguridad"),
                ModoDeAutenticacionSQLServerAsEnum = (eModoDeAutenticacion)clsBrlDb.Valor<int>(valReader, "ModoDeAutenticacionSQLServer"),
                UsuarioSQLServer = clsBrlDb.Texto(valReader, "UsuarioSQLServer"),
                ClaveSQLServer = clsBrlDb.Texto(valReader, "ClaveSQLServer"),
                NombreOperador = clsBrlDb.Texto(valReader, "NombreOperador"),
                FechaUltimaModificacion = clsBrlDb.Valor<DateTime>(valReader, "FechaUltimaModificacion"),
                fldTimeStamp = clsBrlDb.Valor<long>(valReader, "fldTimeStamp")
            };
        }
        #endregion //Metodos
    }
}
