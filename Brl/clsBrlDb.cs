using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using Npgsql;
using NpgsqlTypes;

namespace Cyretra.Backup.Brl.MiBackup {
    /// <summary>
    /// Opens the program's database (the SQL Server connection string of the .config, mapped to
    /// PostgreSQL), creating it and its schema on the first open in the process, and runs SQL.
    /// </summary>
    internal static class clsBrlDb {
        #region Variables
        const string _Secuencia = "nextval('MiBackupTimeStamp')";
        static readonly object _Lock = new object();
        static readonly HashSet<string> _Preparadas = new HashSet<string>();
        #endregion //Variables

        #region Conexion
        /// <summary>
        /// The Npgsql connection string of the program's database.
        /// </summary>
        internal static string CadenaDeConexion() {
            string vCnn = new LibAppConfig().ReadCnn();
            if (string.IsNullOrWhiteSpace(vCnn)) {
                throw new InvalidOperationException("No se encontró la cadena de conexión \"MiBackup\" en el archivo de configuración.");
            }
            SqlConnectionStringBuilder vSql = new SqlConnectionStringBuilder(vCnn);
            return clsBrlLibs.ConnectionString(vSql.DataSource, vSql.InitialCatalog, !vSql.IntegratedSecurity, vSql.UserID, vSql.Password);
        }

        /// <summary>
        /// An open connection to the program's database. The first time in the process, the
        /// database is created when missing and Schema.sql is run.
        /// </summary>
        internal static NpgsqlConnection Abrir() {
            string vCnn = CadenaDeConexion();
            lock (_Lock) {
                if (!_Preparadas.Contains(vCnn)) {
                    Preparar(vCnn);
                    _Preparadas.Add(vCnn);
                }
            }
            NpgsqlConnection vResult = new NpgsqlConnection(vCnn);
            vResult.Open();
            return vResult;
        }

        static void Preparar(string valCnn) {
            using (NpgsqlConnection vCnn = new NpgsqlConnection(valCnn)) {
                try {
                    vCnn.Open();
                } catch (PostgresException vEx) when (vEx.SqlState == PostgresErrorCodes.InvalidCatalogName) {
                    CrearBaseDeDatos(valCnn);
                    vCnn.Open();
                }
                using (NpgsqlTransaction vTrn = vCnn.BeginTransaction()) {
                    // Two processes starting together apply the schema one after the other.
                    Ejecutar(vCnn, vTrn, "SELECT pg_advisory_xact_lock(7317001)");
                    Ejecutar(vCnn, vTrn, LeerEsquema());
                    vTrn.Commit();
                }
            }
        }

        static void CrearBaseDeDatos(string valCnn) {
            NpgsqlConnectionStringBuilder vBuilder = new NpgsqlConnectionStringBuilder(valCnn);
            string vBaseDeDatos = vBuilder.Database;
            vBuilder.Database = "postgres";
            using (NpgsqlConnection vCnn = new NpgsqlConnection(vBuilder.ConnectionString)) {
                vCnn.Open();
                try {
                    Ejecutar(vCnn, null, "CREATE DATABASE " + clsBrlLibs.QuoteIdentifier(vBaseDeDatos));
                } catch (PostgresException vEx) when (vEx.SqlState == PostgresErrorCodes.DuplicateDatabase) {
                }
            }
        }

        static string LeerEsquema() {
            using (Stream vStream = typeof(clsBrlDb).Assembly.GetManifestResourceStream("Cyretra.Backup.Brl.MiBackup.Schema.sql"))
            using (StreamReader vReader = new StreamReader(vStream, Encoding.UTF8)) {
                return vReader.ReadToEnd();
            }
        }
        #endregion //Conexion

        #region Ejecucion
        internal static NpgsqlCommand Comando(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, string valSql, params NpgsqlParameter[] valParametros) {
            NpgsqlCommand vResult = new NpgsqlCommand(valSql, valCnn, valTrn);
            vResult.Parameters.AddRange(valParametros);
            return vResult;
        }

        /// <summary>
        /// A parameter: null as DBNull, enums as integer, DateTime as timestamp without zone.
        /// </summary>
        internal static NpgsqlParameter Prm(string valNombre, object valValor) {
            if (valValor == null) {
                return new NpgsqlParameter(valNombre, DBNull.Value);
            }
            if (valValor is Enum) {
                return new NpgsqlParameter(valNombre, Convert.ToInt32(valValor));
            }
            if (valValor is DateTime) {
                DateTime vFecha = (DateTime)valValor;
                if (vFecha.Kind == DateTimeKind.Utc) {
                    vFecha = vFecha.ToLocalTime();
                }
                return new NpgsqlParameter(valNombre, NpgsqlDbType.Timestamp) { Value = DateTime.SpecifyKind(vFecha, DateTimeKind.Unspecified) };
            }
            return new NpgsqlParameter(valNombre, valValor);
        }

        internal static int Ejecutar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, string valSql, params NpgsqlParameter[] valParametros) {
            using (NpgsqlCommand vCmd = Comando(valCnn, valTrn, valSql, valParametros)) {
                return vCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first column of the first row; null when there is no row or the value is null.
        /// </summary>
        internal static object Escalar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, string valSql, params NpgsqlParameter[] valParametros) {
            using (NpgsqlCommand vCmd = Comando(valCnn, valTrn, valSql, valParametros)) {
                object vResult = vCmd.ExecuteScalar();
                return vResult == DBNull.Value ? null : vResult;
            }
        }

        internal static List<T> Consultar<T>(string valSql, Func<NpgsqlDataReader, T> valLeer, params NpgsqlParameter[] valParametros) {
            List<T> vResult = new List<T>();
            using (NpgsqlConnection vCnn = Abrir())
            using (NpgsqlCommand vCmd = Comando(vCnn, null, valSql, valParametros))
            using (NpgsqlDataReader vReader = vCmd.ExecuteReader()) {
                while (vReader.Read()) {
                    vResult.Add(valLeer(vReader));
                }
            }
            return vResult;
        }

        internal static object Escalar(string valSql, params NpgsqlParameter[] valParametros) {
            using (NpgsqlConnection vCnn = Abrir()) {
                return Escalar(vCnn, null, valSql, valParametros);
            }
        }

        /// <summary>
        /// Runs valAccion in one transaction, committed when it returns without an exception.
        /// </summary>
        /// <summary>
        /// Writes every record in one transaction; true when each was written.
        /// </summary>
        internal static bool GrabarEnTransaccion<T>(IList<T> valRegistros, Func<NpgsqlConnection, NpgsqlTransaction, T, bool> valGrabar) {
            return EnTransaccion((vCnn, vTrn) => valRegistros.Aggregate(true, (vResult, vItem) => valGrabar(vCnn, vTrn, vItem) & vResult));
        }

        internal static T EnTransaccion<T>(Func<NpgsqlConnection, NpgsqlTransaction, T> valAccion) {
            using (NpgsqlConnection vCnn = Abrir())
            using (NpgsqlTransaction vTrn = vCnn.BeginTransaction()) {
                T vResult = valAccion(vCnn, vTrn);
                vTrn.Commit();
                return vResult;
            }
        }
        #endregion //Ejecucion

        #region Sql
        /// <summary>
        /// Writes one row of valTabla as valAction says: an insert of valColumnas (parameters of
        /// the same names) or an update by the key valClave, each with a new fldTimeStamp from the
        /// sequence, or a delete by the key. Returns the row's key and fldTimeStamp as written (for
        /// a delete, as they were), or null when no row was written.
        /// </summary>
        internal static object[] GrabarFila(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, eAccionSR valAction, string valTabla, string[] valColumnas, string valClave, NpgsqlParameter[] valParametros) {
            string vSql;
            if (valAction == eAccionSR.Insertar) {
                vSql = "INSERT INTO " + valTabla + " (" + string.Join(", ", valColumnas) + ", fldTimeStamp) VALUES (@" + string.Join(", @", valColumnas) + ", " + _Secuencia + ")";
            } else if (EsModificar(valAction)) {
                vSql = "UPDATE " + valTabla + " SET " + string.Join(", ", valColumnas.Where(c => c != valClave).Select(c => c + " = @" + c))
                    + ", fldTimeStamp = " + _Secuencia + " WHERE " + valClave + " = @" + valClave;
            } else if (valAction == eAccionSR.Eliminar) {
                vSql = "DELETE FROM " + valTabla + " WHERE " + valClave + " = @" + valClave;
            } else {
                return null;
            }
            using (NpgsqlCommand vCmd = Comando(valCnn, valTrn, vSql + " RETURNING " + valClave + ", fldTimeStamp", valParametros))
            using (NpgsqlDataReader vReader = vCmd.ExecuteReader()) {
                return vReader.Read() ? new[] { vReader.GetValue(0), vReader.GetValue(1) } : null;
            }
        }

        internal static bool EsModificar(eAccionSR valAction) {
            return valAction == eAccionSR.Modificar || valAction == eAccionSR.Update || valAction == eAccionSR.Actualizar || valAction == eAccionSR.Autorizar;
        }
        #endregion //Sql

        #region Lectura
        /// <summary>
        /// The value of a parameter made by LibGpParams, or null when valParametros is null or
        /// lacks it.
        /// </summary>
        internal static string LeerParametro(StringBuilder valParametros, string valNombre) {
            if (valParametros == null || valParametros.Length == 0) {
                return null;
            }
            XElement vElemento = XElement.Parse(valParametros.ToString()).Element(valNombre);
            return vElemento == null ? null : vElemento.Value;
        }

        internal static string Texto(NpgsqlDataReader valReader, string valColumna) {
            object vValor = valReader[valColumna];
            return vValor == DBNull.Value ? null : (string)vValor;
        }

        internal static T Valor<T>(NpgsqlDataReader valReader, string valColumna) {
            object vValor = valReader[valColumna];
            return vValor == DBNull.Value ? default(T) : (T)vValor;
        }
        #endregion //Lectura
    }
}
