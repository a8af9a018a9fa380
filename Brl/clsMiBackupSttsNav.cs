/*
 * Keeps the program's single settings row, Secuencial 1 of MiBackupStts, and looks up program data
 * inside other databases of a PostgreSQL instance. For the settings, Leer and Parametros map
 * columns and Grabar saves. ChooseCurrent copies the row into the application's global values, and
 * InsertDefaultRecord creates the row once. For the lookup, TablaProgramaCyretra finds the table
 * ProgramaCyretra in whatever case its name was stored, and its first row is read. The instance is
 * chosen by ServidorDeLaBaseDeDatos from the current scheduled task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    public class clsMiBackupSttsNav : ILibBusinessComponentWithSearch<IList<MiBackupStts>, IList<MiBackupStts>>, IMiBackupSttsPdn {
        #region Variables
        /// <summary>
        /// Secuencial is listed here and also passed as the key to GrabarFila; fldTimeStamp is only
        /// read back.
        /// </summary>
        static readonly string[] _Columnas = { "Secuencial", "RutaLocalDeRespaldo", "BorrarRespaldosViejos", "IdFiscalDelCliente", "EnviarNotificaciones", "EmailParaNotificaciones",
            "TelefonoParaNotificaciones", "NombreOperador", "FechaUltimaModificacion" };
        const string _Select = "SELECT * FROM MiBackupStts";
        const string _TablaProgramaCyretra = "ProgramaCyretra";
        /// <summary>
        /// Read in this order, so index 0 of ObtenerProgramaSegunBaseDeDatos is Siglas, index 1 the
        /// program version and index 2 the database version.
        /// </summary>
        static readonly string[] _ColumnasDelPrograma = { "Siglas", "VersionDelPrograma", "VersionDeBaseDeDatos" };
        #endregion //Variables

        #region ILibBusinessComponentWithSearch
        public IList<MiBackupStts> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters) {
            if (valProcessMessage != "MiBackupSttsGET") {
                throw new ArgumentException("Consulta desconocida: " + valProcessMessage, nameof(valProcessMessage));
            }
            string vSecuencial = clsBrlDb.LeerParametro(valParameters, "Secuencial");
            // No Secuencial parameter returns every row; a non-numeric value makes int.Parse
            // throw.
            if (vSecuencial == null) {
                return Search();
            }
            return LeerPorSecuencial(int.Parse(vSecuencial));
        }

        public IList<MiBackupStts> Search() {
            return clsBrlDb.Consultar(_Select + " ORDER BY Secuencial", Leer);
        }

        /// <summary>
        /// An insert with Secuencial 0 stores Secuencial 1, the one settings row.
        /// </summary>
        public bool DoAction(IList<MiBackupStts> refRecord, eAccionSR valAction) {
            return clsBrlDb.GrabarEnTransaccion(refRecord, (vCnn, vTrn, vItem) => Grabar(vCnn, vTrn, vItem, valAction));
        }

        public bool CanBeChoosen(IList<MiBackupStts> valRecord, eAccionSR valAction) {
            return true;
        }
        #endregion //ILibBusinessComponentWithSearch

        #region IMiBackupSttsPdn
        public bool ChooseCurrent() {
            // Only row 1 is read, and any other Secuencial is ignored.
            MiBackupStts vStts = LeerPorSecuencial(1).FirstOrDefault();
            if (vStts == null) {
                // Without a settings row nothing is published and the caller gets false.
                return false;
            }
            LibAppMemInfo vMemInfo = LibGlobalValues.Instance.GetAppMemInfo();
            vMemInfo.GlobalValuesAdd("MiBackupStts", "RutaLocalDeRespaldo", vStts.RutaLocalDeRespaldo);
            // Booleans are published as the texts S and N, so readers of these global values
            // compare text.
            vMemInfo.GlobalValuesAdd("MiBackupStts", "BorrarRespaldosViejos", vStts.BorrarRespaldosViejosAsBool ? "S" : "N");
            vMemInfo.GlobalValuesAdd("MiBackupStts", "IdFiscalDelCliente", vStts.IdFiscalDelCliente);
            vMemInfo.GlobalValuesAdd("MiBackupStts", "EnviarNotificaciones", vStts.EnviarNotificacionesAsBool ? "S" : "N");
            vMemInfo.GlobalValuesAdd("MiBackupStts", "EmailParaNotificaciones", vStts.EmailParaNotificaciones);
            vMemInfo.GlobalValuesAdd("MiBackupStts", "TelefonoParaNotificaciones", vStts.TelefonoParaNotificaciones);
            return true;
        }

        public bool InsertDefaultRecord() {
            return clsBrlDb.EnTransaccion((vCnn, vTrn) => {
                // The exclusive lock lasts until the transaction ends and makes a second caller
                // wait. Two callers therefore cannot both see the row missing and insert it twice.
                clsBrlDb.Ejecutar(vCnn, vTrn, "LOCK TABLE MiBackupStts IN EXCLUSIVE MODE");
                // A null scalar is taken as no row, the only case that inserts.
                if (clsBrlDb.Escalar(vCnn, vTrn, "SELECT 1 FROM MiBackupStts WHERE Secuencial = 1") == null) {
                    MiBackupStts vStts = new MiBackupStts {
                        Secuencial = 1,
                        RutaLocalDeRespaldo = string.Empty,
                        IdFiscalDelCliente = string.Empty,
                        EmailParaNotificaciones = string.Empty,
                        TelefonoParaNotificaciones = string.Empty,
                        NombreOperador = string.Empty,
                        FechaUltimaModificacion = DateTime.Now
                    };
                    return Grabar(vCnn, vTrn, vStts, eAccionSR.Insertar);
                }
                // An existing row counts as success and is left as it is.
                return true;
            });
        }

        public string GetSiglasDelProgramaSegunBaseDeDatos(string valBaseDeDatos) {
            // Empty text when the program data cannot be read.
            return ObtenerProgramaSegunBaseDeDatos(valBaseDeDatos)[0];
        }

        /// <summary>
        /// Siglas, VersionDelPrograma and VersionDeBaseDeDatos of the table ProgramaCyretra of
        /// valBaseDeDatos, read with Windows authentication on the instance that the current task
        /// gives for it (else the first of its databases), or else on the program's own instance;
        /// empty texts when they cannot be read.
        /// </summary>
        public string[] ObtenerProgramaSegunBaseDeDatos(string valBaseDeDatos) {
            string[] vResult = { string.Empty, string.Empty, string.Empty };
            // Blank names return three empty texts without connecting.
            if (string.IsNullOrWhiteSpace(valBaseDeDatos)) {
                return vResult;
            }
            try {
                // The connection passes no user or password of its own; the instance comes from
                // ServidorDeLaBaseDeDatos.
                using (NpgsqlConnection vCnn = clsBrlLibs.AbrirConexion(ServidorDeLaBaseDeDatos(valBaseDeDatos), valBaseDeDatos, false, null, null)) {
                    string vTabla = TablaProgramaCyretra(vCnn);
                    // A database without the table gives three empty texts.
                    if (vTabla == null) {
                        return vResult;
                    }
                    // The stored name is quoted because its case may differ from ProgramaCyretra.
                    // LIMIT 1 without ORDER BY takes whichever row the server returns first.
                    using (NpgsqlCommand vCmd = new NpgsqlCommand("SELECT * FROM public." + clsBrlLibs.QuoteIdentifier(vTabla) + " LIMIT 1", vCnn))
                    using (NpgsqlDataReader vReader = vCmd.ExecuteReader()) {
                        if (vReader.Read()) {
                            // GetOrdinal falls back to a case-insensitive match (Siglas or siglas).
                            vResult = _ColumnasDelPrograma.Select(c => vReader[c] == DBNull.Value ? string.Empty : Convert.ToString(vReader[c]).Trim()).ToArray();
                        }
                    }
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception) {
            }
            return vResult;
        }

        /// <summary>
        /// Sorted names of the databases of the instance valServidor (no templates, only those
        /// that accept connections) that have the table public.ProgramaCyretra, except the
        /// program's own database. valClave is the clear password. A wrong password or an
        /// unreachable instance throws; a database the user may not connect to is left out.
        /// </summary>
        public string[] GetBasesDeDatosDelServidor(string valServidor, bool valUseSqlAuthentication, string valUsuario, string valClave) {
            List<string> vBasesDeDatos = new List<string>();
            // The maintenance connection lists the candidates and is closed before any single
            // database is opened.
            using (NpgsqlConnection vCnn = clsBrlLibs.AbrirConexionDeMantenimiento(valServidor, valUseSqlAuthentication, valUsuario, valClave))
            using (NpgsqlCommand vCmd = new NpgsqlCommand("SELECT datname FROM pg_catalog.pg_database WHERE NOT datistemplate AND datallowconn AND datname <> @Propia ORDER BY datname", vCnn)) {
                vCmd.Parameters.AddWithValue("Propia", clsBrlLibs.BaseDeDatosDelPrograma());
                using (NpgsqlDataReader vReader = vCmd.ExecuteReader()) {
                    while (vReader.Read()) {
                        vBasesDeDatos.Add(vReader.GetString(0));
                    }
                }
            }
            List<string> vResult = new List<string>();
            // Each candidate opens its own connection there. A PostgresException only drops that
            // database, while other failures propagate.
            foreach (string vBaseDeDatos in vBasesDeDatos) {
                if (TieneTablaProgramaCyretra(valServidor, vBaseDeDatos, valUseSqlAuthentication, valUsuario, valClave)) {
                    vResult.Add(vBaseDeDatos);
                }
            }
            // Sorting again in ordinal order makes the result independent of the server's
            // collation: Zeta comes before alfa because Z sorts before every lower-case letter.
            return vResult.OrderBy(i => i, StringComparer.Ordinal).ToArray();
        }
        #endregion //IMiBackupSttsPdn

        #region Metodos
        /// <summary>
        /// The instance where valBaseDeDatos is looked for: the current task's (global value
        /// TareaProgramada.IDTareaProgramada), else the program's own.
        /// </summary>
        static string ServidorDeLaBaseDeDatos(string valBaseDeDatos) {
            string vResult = string.Empty;
            try {
                // An empty or missing task ID skips the lookup and falls back to the program's
                // instance.
                string vIDTareaProgramada = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("TareaProgramada", "IDTareaProgramada");
                if (!string.IsNullOrWhiteSpace(vIDTareaProgramada)) {
                    vResult = ((ITareaProgramadaPdn)new clsTareaProgramadaNav()).ObtenerNombreDelServidor(vIDTareaProgramada, valBaseDeDatos);
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception) {
                // Any lookup failure other than AccessViolationException is treated as no instance
                // found.
                vResult = string.Empty;
            }
            // A blank answer from the task, like a failure, ends on
            // clsBrlLibs.ServidorDelPrograma.
            return string.IsNullOrWhiteSpace(vResult) ? clsBrlLibs.ServidorDelPrograma() : vResult;
        }

        static bool TieneTablaProgramaCyretra(string valServidor, string valBaseDeDatos, bool valUseSqlAuthentication, string valUsuario, string valClave) {
            try {
                using (NpgsqlConnection vCnn = clsBrlLibs.AbrirConexion(valServidor, valBaseDeDatos, valUseSqlAuthentication, valUsuario, valClave)) {
                    return TablaProgramaCyretra(vCnn) != null;
                }
            } catch (PostgresException) {
                // No CONNECT privilege, dropped meanwhile, and the like.
                return false;
            }
        }

        /// <summary>
        /// The name as stored of the table public.ProgramaCyretra (quoted or folded to lower
        /// case when created), or null when the database lacks it.
        /// </summary>
        static string TablaProgramaCyretra(NpgsqlConnection valCnn) {
            // relkind r, p, v, m and f admit tables, partitioned tables, views, materialized views
            // and foreign tables, so a view named ProgramaCyretra also counts.
            using (NpgsqlCommand vCmd = new NpgsqlCommand("SELECT c.relname FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace"
                + " WHERE n.nspname = 'public' AND lower(c.relname) = lower(@Tabla) AND c.relkind IN ('r', 'p', 'v', 'm', 'f')"
                + " ORDER BY (c.relname = @Tabla) DESC LIMIT 1", valCnn)) {
                vCmd.Parameters.AddWithValue("Tabla", _TablaProgramaCyretra);
                object vResult = vCmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, and both null and DBNull map to
                // null.
                return vResult == null || vResult == DBNull.Value ? null : (string)vResult;
            }
        }

        static List<MiBackupStts> LeerPorSecuencial(int valSecuencial) {
            return clsBrlDb.Consultar(_Select + " WHERE Secuencial = @Secuencial", Leer, clsBrlDb.Prm("Secuencial", valSecuencial));
        }

        static bool Grabar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, MiBackupStts valItem, eAccionSR valAction) {
            // A zero or negative Secuencial on insert becomes 1, so a new settings record lands on
            // the row that ChooseCurrent reads.
            if (valAction == eAccionSR.Insertar && valItem.Secuencial <= 0) {
                valItem.Secuencial = 1;
            }
            object[] vFila = clsBrlDb.GrabarFila(valCnn, valTrn, valAction, "MiBackupStts", _Columnas, "Secuencial", Parametros(valItem));
            if (vFila != null) {
                // Only the timestamp is copied back, since the key was already set on the record
                // before saving.
                valItem.fldTimeStamp = (long)vFila[1];
            }
            return vFila != null;
        }

        static NpgsqlParameter[] Parametros(MiBackupStts valItem) {
            return new[] {
                clsBrlDb.Prm("Secuencial", valItem.Secuencial),
                clsBrlDb.Prm("RutaLocalDeRespaldo", valItem.RutaLocalDeRespaldo),
                clsBrlDb.Prm("BorrarRespaldosViejos", valItem.BorrarRespaldosViejosAsBool),
                clsBrlDb.Prm("IdFiscalDelCliente", valItem.IdFiscalDelCliente),
                clsBrlDb.Prm("EnviarNotificaciones", valItem.EnviarNotificacionesAsBool),
                clsBrlDb.Prm("EmailParaNotificaciones", valItem.EmailParaNotificaciones),
                clsBrlDb.Prm("TelefonoParaNotificaciones", valItem.TelefonoParaNotificaciones),
                clsBrlDb.Prm("NombreOperador", valItem.NombreOperador),
                clsBrlDb.Prm("FechaUltimaModificacion", valItem.FechaUltimaModificacion)
            };
        }

        static MiBackupStts Leer(NpgsqlDataReader valReader) {
            return new MiBackupStts {
                Secuencial = clsBrlDb.Valor<int>(valReader, "Secuencial"),
                RutaLocalDeRespaldo = clsBrlDb.Texto(valReader, "RutaLocalDeRespaldo"),
                BorrarRespaldosViejosAsBool = clsBrlDb.Valor<bool>(valReader, "BorrarRespaldosViejos"),
                IdFiscalDelCliente = clsBrlDb.Texto(valReader, "IdFiscalDelCliente"),
                EnviarNotificacionesAsBool = clsBrlDb.Valor<bool>(valReader, "EnviarNotificaciones"),
                EmailParaNotificaciones = clsBrlDb.Texto(valReader, "EmailParaNotificaciones"),
                TelefonoParaNotificaciones = clsBrlDb.Texto(valReader, "TelefonoParaNotificaciones"),
                NombreOperador = clsBrlDb.Texto(valReader, "NombreOperador"),
                FechaUltimaModificacion = clsBrlDb.Valor<DateTime>(valReader, "FechaUltimaModificacion"),
                fldTimeStamp = clsBrlDb.Valor<long>(valReader, "fldTimeStamp")
            };
        }
        #endregion //Metodos
    }
}
