using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using LibCyretra.Aos.Cnf;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    /// <summary>
    /// Helpers shared by the Brl: the mapping of a SQL Server "server" (a local PostgreSQL cluster)
    /// to an Npgsql connection string.
    /// </summary>
    public static class clsBrlLibs {
        #region Variables
        const int _PuertoPorDefecto = 5432;
        static readonly object _Lock = new object();
        static readonly Dictionary<string, int> _Puertos = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        #endregion //Variables

        #region Metodos
        /// <summary>
        /// Npgsql connection string for a database of a local cluster. valServidor is a SQL Server
        /// data source such as "(local)\15/main", or just the instance "15/main"; the instance is
        /// a cluster as pg_lsclusters names it, and its port comes from there (5432 when not
        /// found). Windows authentication is the current OS user over the local socket; SQL
        /// Server authentication is user and password over TCP on 127.0.0.1.
        /// </summary>
        public static string ConnectionString(string valServidor, string valBaseDeDatos, bool valUseSqlAuthentication, string valUsuario, string valClave) {
            NpgsqlConnectionStringBuilder vResult = new NpgsqlConnectionStringBuilder();
            vResult.Port = PuertoDelCluster(NombreDeInstancia(valServidor));
            vResult.Database = valBaseDeDatos;
            if (valUseSqlAuthentication) {
                vResult.Host = "127.0.0.1";
                vResult.Username = valUsuario;
                vResult.Password = valClave;
            } else {
                vResult.Host = "/var/run/postgresql";
                vResult.Username = Environment.UserName;
            }
            return vResult.ConnectionString;
        }

        /// <summary>
        /// The local instances: every cluster that pg_lsclusters lists, as "version/name" (e.g.
        /// "15/main"), in its order; empty when pg_lsclusters cannot be run.
        /// </summary>
        public static List<string> ListLocalSqlInstances() {
            return LeerClusters().Select(i => i[0] + "/" + i[1]).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The PostgreSQL major version of an instance ("15" for "(local)\15/main"); empty when
        /// the instance is not written as "version/name".
        /// </summary>
        internal static string VersionDeInstancia(string valServidor) {
            string vInstancia = NombreDeInstancia(valServidor);
            int vPos = vInstancia.IndexOf('/');
            return vPos > 0 ? vInstancia.Substring(0, vPos) : string.Empty;
        }

        /// <summary>
        /// An open connection, without pooling (a database read here may be dropped later by a
        /// restore), to a database of an instance, mapped as ConnectionString does.
        /// </summary>
        internal static NpgsqlConnection AbrirConexion(string valServidor, string valBaseDeDatos, bool valUseSqlAuthentication, string valUsuario, string valClave) {
            NpgsqlConnectionStringBuilder vBuilder = new NpgsqlConnectionStringBuilder(ConnectionString(valServidor, valBaseDeDatos, valUseSqlAuthentication, valUsuario, valClave)) {
                Pooling = false,
                Timeout = 30
            };
            NpgsqlConnection vResult = new NpgsqlConnection(vBuilder.ConnectionString);
            try {
                vResult.Open();
            } catch (Exception) {
                vResult.Dispose();
                throw;
            }
            return vResult;
        }

        /// <summary>
        /// An open connection to the maintenance database of an instance ("postgres", else
        /// "template1" when the former does not exist).
        /// </summary>
        internal static NpgsqlConnection AbrirConexionDeMantenimiento(string valServidor, bool valUseSqlAuthentication, string valUsuario, string valClave) {
            try {
                return AbrirConexion(valServidor, "postgres", valUseSqlAuthentication, valUsuario, valClave);
            } catch (PostgresException vEx) when (vEx.SqlState == PostgresErrorCodes.InvalidCatalogName) {
                return AbrirConexion(valServidor, "template1", valUseSqlAuthentication, valUsuario, valClave);
            }
        }

        /// <summary>
        /// Data Source of the program's own connection string (App.config, SQL Server form);
        /// empty when there is none.
        /// </summary>
        internal static string ServidorDelPrograma() {
            SqlConnectionStringBuilder vCnn = CadenaDelPrograma();
            return vCnn == null ? string.Empty : vCnn.DataSource ?? string.Empty;
        }

        /// <summary>
        /// Initial Catalog of the program's own connection string; empty when there is none.
        /// </summary>
        internal static string BaseDeDatosDelPrograma() {
            SqlConnectionStringBuilder vCnn = CadenaDelPrograma();
            return vCnn == null ? string.Empty : vCnn.InitialCatalog ?? string.Empty;
        }

        static SqlConnectionStringBuilder CadenaDelPrograma() {
            string vCnn = new LibAppConfig().ReadCnn();
            if (string.IsNullOrWhiteSpace(vCnn)) {
                return null;
            }
            return new SqlConnectionStringBuilder(vCnn);
        }

        /// <summary>
        /// The instance part of a data source: what follows the last backslash, else the whole.
        /// </summary>
        internal static string NombreDeInstancia(string valServidor) {
            string vServidor = (valServidor ?? string.Empty).Trim();
            int vPos = vServidor.LastIndexOf('\\');
            return vPos >= 0 ? vServidor.Substring(vPos + 1) : vServidor;
        }

        /// <summary>
        /// The lines of "pg_lsclusters --no-header", split on blanks (version name port status
        /// owner datadir logfile); empty when the command cannot be run.
        /// </summary>
        internal static List<string[]> LeerClusters() {
            List<string[]> vResult = new List<string[]>();
            try {
                ProcessStartInfo vInfo = new ProcessStartInfo("pg_lsclusters", "--no-header") {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process vProceso = Process.Start(vInfo)) {
                    string vSalida = vProceso.StandardOutput.ReadToEnd();
                    vProceso.WaitForExit();
                    foreach (string vLinea in vSalida.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                        string[] vColumnas = vLinea.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (vColumnas.Length >= 3) {
                            vResult.Add(vColumnas);
                        }
                    }
                }
            } catch (System.ComponentModel.Win32Exception) {
            } catch (InvalidOperationException) {
            }
            return vResult;
        }

        /// <summary>
        /// Port of the cluster "version/name"; 5432 when pg_lsclusters does not list it. Cached
        /// for the life of the process.
        /// </summary>
        internal static int PuertoDelCluster(string valInstancia) {
            string vInstancia = valInstancia ?? string.Empty;
            lock (_Lock) {
                int vResult;
                if (_Puertos.TryGetValue(vInstancia, out vResult)) {
                    return vResult;
                }
                vResult = _PuertoPorDefecto;
                foreach (string[] vCluster in LeerClusters()) {
                    int vPuerto;
                    if (string.Equals(vCluster[0] + "/" + vCluster[1], vInstancia, StringComparison.OrdinalIgnoreCase) && int.TryParse(vCluster[2], out vPuerto)) {
                        vResult = vPuerto;
                        break;
                    }
                }
                _Puertos[vInstancia] = vResult;
                return vResult;
            }
        }

        /// <summary>
        /// An identifier (e.g. a database name) in double quotes, inner quotes doubled.
        /// </summary>
        internal static string QuoteIdentifier(string valNombre) {
            return "\"" + (valNombre ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
        #endregion //Metodos
    }
}
