using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    /// <summary>
    /// Backups (pg_dump in custom format, alone or inside a .zip) and restores (pg_restore) of the
    /// databases of the local instances, with the credentials of the current scheduled task.
    /// </summary>
    public class clsBackupManagerProcess : IBackupManagerPdn {
        #region Variables
        /// <summary>
        /// The longest a pg_dump or pg_restore may run.
        /// </summary>
        const int _TiempoMaximoEnMilisegundos = 10 * 60 * 1000;
        const string _FormatoDeFecha = "yyyyMMddHHmmss";
        const string _ExtensionDelRespaldo = ".bak";
        const string _ExtensionDelZip = ".zip";
        #endregion //Variables

        #region IBackupManagerPdn
        /// <summary>
        /// pg_dump --format=custom of valBaseDeDatos to valRuta/valBaseDeDatos_yyyyMMddHHmmss.bak
        /// (valRuta is created when missing). On success refBackupFileName is the full path; on
        /// failure the result is false, refError holds pg_dump's error output (or the exception
        /// message) and no file is left behind.
        /// </summary>
        public bool ExecuteCopiaDeSeguridad(string valServidor, string valBaseDeDatos, string valRuta, ref string refBackupFileName, ref string refError) {
            string vTemporal = null;
            try {
                string vArchivo = NombreDelArchivo(valRuta, valBaseDeDatos, _ExtensionDelRespaldo);
                vTemporal = ArchivoTemporal(vArchivo);
                string vError;
                if (!Respaldar(valServidor, valBaseDeDatos, vTemporal, out vError)) {
                    refError = vError;
                    return false;
                }
                MoverArchivo(vTemporal, vArchivo);
                vTemporal = null;
                refBackupFileName = vArchivo;
                return true;
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                refError = vEx.Message;
                return false;
            } finally {
                BorrarArchivo(vTemporal);
            }
        }

        /// <summary>
        /// The same dump as ExecuteCopiaDeSeguridad, kept as the only entry
        /// (valBaseDeDatos_yyyyMMddHHmmss.bak) of valRuta/valBaseDeDatos_yyyyMMddHHmmss.zip; the
        /// dump itself is not kept. refBackupFileName is the full path of the .zip.
        /// </summary>
        public bool ExecuteRespaldoZip(string valServidor, string valBaseDeDatos, string valRuta, ref string refBackupFileName, ref string refError) {
            string vTemporalBak = null;
            string vTemporalZip = null;
            try {
                DateTime vFecha = DateTime.Now;
                string vArchivoZip = NombreDelArchivo(valRuta, valBaseDeDatos, _ExtensionDelZip, vFecha);
                string vNombreDeLaEntrada = Path.GetFileName(NombreDelArchivo(valRuta, valBaseDeDatos, _ExtensionDelRespaldo, vFecha));
                vTemporalBak = ArchivoTemporal(vArchivoZip + _ExtensionDelRespaldo);
                string vError;
                if (!Respaldar(valServidor, valBaseDeDatos, vTemporalBak, out vError)) {
                    refError = vError;
                    return false;
                }
                vTemporalZip = ArchivoTemporal(vArchivoZip);
                using (ZipArchive vZip = ZipFile.Open(vTemporalZip, ZipArchiveMode.Create)) {
                    vZip.CreateEntryFromFile(vTemporalBak, vNombreDeLaEntrada, CompressionLevel.Optimal);
                }
                MoverArchivo(vTemporalZip, vArchivoZip);
                vTemporalZip = null;
                refBackupFileName = vArchivoZip;
                return true;
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                refError = vEx.Message;
                return false;
            } finally {
                BorrarArchivo(vTemporalBak);
                BorrarArchivo(vTemporalZip);
            }
        }

        /// <summary>
        /// Whether the instance has the database, asked with the current task's credentials.
        /// Throws when the instance cannot be reached.
        /// </summary>
        public bool ExisteBaseDeDatos(string valServidor, string valBaseDeDatos) {
            clsCredenciales vCredenciales = clsCredenciales.DeLaTareaActual();
            using (NpgsqlConnection vCnn = clsBrlLibs.AbrirConexionDeMantenimiento(valServidor, vCredenciales.UseSqlAuthentication, vCredenciales.Usuario, vCredenciales.Clave)) {
                return ExisteBaseDeDatos(vCnn, valBaseDeDatos);
            }
        }

        /// <summary>
        /// Restores the custom-format dump valRutaDelRespaldo into valNombreParaRestaurar on
        /// valServidor, with the current task's credentials: once pg_restore --list has read the
        /// file, an existing database of that name is dropped (its sessions ended), then it is
        /// created afresh from template0 and filled by pg_restore --no-owner. valBaseDeDatosOriginal
        /// and valMismoNombre only describe the request. False with refError on failure.
        /// </summary>
        public bool ExecuteRestaurarRespaldo(string valRutaDelRespaldo, string valServidor, string valBaseDeDatosOriginal, string valNombreParaRestaurar, bool valMismoNombre, ref string refError) {
            try {
                if (string.IsNullOrWhiteSpace(valNombreParaRestaurar)) {
                    refError = "No se indicó el nombre de la base de datos a restaurar.";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(valRutaDelRespaldo) || !File.Exists(valRutaDelRespaldo)) {
                    refError = string.Format("No se encontró el archivo de respaldo {0}.", valRutaDelRespaldo);
                    return false;
                }
                clsCredenciales vCredenciales = clsCredenciales.DeLaTareaActual();
                string vPgRestore = RutaDelPrograma("pg_restore", valServidor);
                string vError;
                // The file is read first (its table of contents), so that a file that is not a
                // custom-format dump does not cost the existing database.
                if (!EjecutarPrograma(vPgRestore, new List<string> { "--list", valRutaDelRespaldo }, valServidor, vCredenciales, out vError)) {
                    refError = vError;
                    return false;
                }
                using (NpgsqlConnection vCnn = clsBrlLibs.AbrirConexionDeMantenimiento(valServidor, vCredenciales.UseSqlAuthentication, vCredenciales.Usuario, vCredenciales.Clave)) {
                    string vNombre = clsBrlLibs.QuoteIdentifier(valNombreParaRestaurar);
                    if (ExisteBaseDeDatos(vCnn, valNombreParaRestaurar)) {
                        // FORCE ends the other sessions on it first (fails when the user may not
                        // end them, e.g. a superuser's, leaving the database as it was).
                        EjecutarSql(vCnn, "DROP DATABASE IF EXISTS " + vNombre + " WITH (FORCE)");
                    }
                    EjecutarSql(vCnn, "CREATE DATABASE " + vNombre + " TEMPLATE template0");
                }
                List<string> vArgumentos = new List<string> { "--no-owner", "--no-password" };
                vArgumentos.AddRange(ArgumentosDeConexion(valServidor, valNombreParaRestaurar, vCredenciales));
                vArgumentos.Add(valRutaDelRespaldo);
                if (!EjecutarPrograma(vPgRestore, vArgumentos, valServidor, vCredenciales, out vError)) {
                    refError = vError;
                    return false;
                }
                return true;
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                refError = vEx.Message;
                return false;
            }
        }
        #endregion //IBackupManagerPdn

        #region Metodos
        /// <summary>
        /// pg_dump --format=custom of the database to valArchivo, with the current task's
        /// credentials.
        /// </summary>
        static bool Respaldar(string valServidor, string valBaseDeDatos, string valArchivo, out string outError) {
            if (string.IsNullOrWhiteSpace(valBaseDeDatos)) {
                outError = "No se indicó la base de datos a respaldar.";
                return false;
            }
            clsCredenciales vCredenciales = clsCredenciales.DeLaTareaActual();
            List<string> vArgumentos = new List<string> { "--format=custom", "--no-password", "--file=" + valArchivo };
            vArgumentos.AddRange(ArgumentosDeConexion(valServidor, valBaseDeDatos, vCredenciales));
            return EjecutarPrograma(RutaDelPrograma("pg_dump", valServidor), vArgumentos, valServidor, vCredenciales, out outError);
        }

        /// <summary>
        /// Host, port and user from the same mapping as clsBrlLibs.ConnectionString; the database
        /// goes inside a conninfo string, so that a name holding "=" is not taken for one.
        /// </summary>
        static List<string> ArgumentosDeConexion(string valServidor, string valBaseDeDatos, clsCredenciales valCredenciales) {
            NpgsqlConnectionStringBuilder vCnn = new NpgsqlConnectionStringBuilder(clsBrlLibs.ConnectionString(valServidor, valBaseDeDatos,
                valCredenciales.UseSqlAuthentication, valCredenciales.Usuario, valCredenciales.Clave));
            return new List<string> {
                "--host=" + vCnn.Host,
                "--port=" + vCnn.Port,
                "--username=" + vCnn.Username,
                "--dbname=dbname=" + ValorConninfo(valBaseDeDatos)
            };
        }

        /// <summary>
        /// A value for a libpq conninfo string: in single quotes, with ' and \ escaped.
        /// </summary>
        static string ValorConninfo(string valValor) {
            return "'" + (valValor ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        }

        /// <summary>
        /// /usr/lib/postgresql/&lt;version&gt;/bin/&lt;program&gt; for the instance's version when it
        /// exists, else the program on PATH (Debian's wrapper, told the cluster by PGCLUSTER).
        /// </summary>
        static string RutaDelPrograma(string valPrograma, string valServidor) {
            string vVersion = clsBrlLibs.VersionDeInstancia(valServidor);
            if (vVersion.Length > 0 && vVersion.All(char.IsDigit)) {
                string vRuta = Path.Combine("/usr/lib/postgresql", vVersion, "bin", valPrograma);
                if (File.Exists(vRuta)) {
                    return vRuta;
                }
            }
            return valPrograma;
        }

        /// <summary>
        /// Runs a program with its error output read, at most _TiempoMaximoEnMilisegundos; true
        /// when it ends with exit code 0, else false with its error output in outError. For SQL
        /// Server authentication the password goes in PGPASSWORD of the child only.
        /// </summary>
        static bool EjecutarPrograma(string valPrograma, IList<string> valArgumentos, string valServidor, clsCredenciales valCredenciales, out string outError) {
            ProcessStartInfo vInfo = new ProcessStartInfo(valPrograma, string.Join(" ", valArgumentos.Select(Entrecomillar))) {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = false,
                CreateNoWindow = true
            };
            vInfo.EnvironmentVariables.Remove("PGPASSWORD");
            vInfo.EnvironmentVariables.Remove("PGCLUSTER");
            if (valCredenciales.UseSqlAuthentication) {
                vInfo.EnvironmentVariables["PGPASSWORD"] = valCredenciales.Clave ?? string.Empty;
            }
            vInfo.EnvironmentVariables["PGCONNECT_TIMEOUT"] = "30";
            if (!Path.IsPathRooted(valPrograma)) {
                string vInstancia = clsBrlLibs.NombreDeInstancia(valServidor);
                if (clsBrlLibs.ListLocalSqlInstances().Contains(vInstancia, StringComparer.OrdinalIgnoreCase)) {
                    vInfo.EnvironmentVariables["PGCLUSTER"] = vInstancia;
                }
            }
            try {
                using (Process vProceso = Process.Start(vInfo)) {
                    Task<string> vSalidaDeError = vProceso.StandardError.ReadToEndAsync();
                    Task<string> vSalida = vProceso.StandardOutput.ReadToEndAsync();
                    if (!vProceso.WaitForExit(_TiempoMaximoEnMilisegundos)) {
                        try {
                            vProceso.Kill();
                            vProceso.WaitForExit(10000);
                        } catch (InvalidOperationException) {
                        }
                        outError = string.Format("{0} no terminó en {1} minutos y fue detenido.", Path.GetFileName(valPrograma), _TiempoMaximoEnMilisegundos / 60000);
                        return false;
                    }
                    vProceso.WaitForExit();
                    string vError = vSalidaDeError.Wait(10000) ? vSalidaDeError.Result.Trim() : string.Empty;
                    vSalida.Wait(10000);
                    if (vProceso.ExitCode != 0) {
                        outError = vError.Length > 0 ? vError : string.Format("{0} terminó con el código {1}.", Path.GetFileName(valPrograma), vProceso.ExitCode);
                        return false;
                    }
                    outError = string.Empty;
                    return true;
                }
            } catch (System.ComponentModel.Win32Exception vEx) {
                outError = string.Format("No se pudo ejecutar {0}: {1}", valPrograma, vEx.Message);
                return false;
            }
        }

        /// <summary>
        /// An argument in double quotes with " and \ escaped, as Mono splits a command line.
        /// </summary>
        static string Entrecomillar(string valArgumento) {
            StringBuilder vResult = new StringBuilder("\"");
            foreach (char vCaracter in valArgumento ?? string.Empty) {
                if (vCaracter == '"' || vCaracter == '\\') {
                    vResult.Append('\\');
                }
                vResult.Append(vCaracter);
            }
            return vResult.Append('"').ToString();
        }

        static bool ExisteBaseDeDatos(NpgsqlConnection valCnn, string valBaseDeDatos) {
            using (NpgsqlCommand vCmd = new NpgsqlCommand("SELECT 1 FROM pg_catalog.pg_database WHERE datname = @Nombre", valCnn)) {
                vCmd.Parameters.AddWithValue("Nombre", valBaseDeDatos ?? string.Empty);
                return vCmd.ExecuteScalar() != null;
            }
        }

        static void EjecutarSql(NpgsqlConnection valCnn, string valSql) {
            using (NpgsqlCommand vCmd = new NpgsqlCommand(valSql, valCnn)) {
                vCmd.ExecuteNonQuery();
            }
        }

        static string NombreDelArchivo(string valRuta, string valBaseDeDatos, string valExtension) {
            return NombreDelArchivo(valRuta, valBaseDeDatos, valExtension, DateTime.Now);
        }

        /// <summary>
        /// valRuta/valBaseDeDatos_yyyyMMddHHmmss + valExtension, valRuta created when missing;
        /// characters a file name cannot hold become "_".
        /// </summary>
        static string NombreDelArchivo(string valRuta, string valBaseDeDatos, string valExtension, DateTime valFecha) {
            if (string.IsNullOrWhiteSpace(valRuta)) {
                throw new ArgumentException("No se indicó la carpeta del respaldo.", nameof(valRuta));
            }
            if (!Directory.Exists(valRuta)) {
                Directory.CreateDirectory(valRuta);
            }
            char[] vInvalidos = Path.GetInvalidFileNameChars();
            string vBase = new string((valBaseDeDatos ?? string.Empty).Select(c => vInvalidos.Contains(c) ? '_' : c).ToArray());
            return Path.GetFullPath(Path.Combine(valRuta, vBase + "_" + valFecha.ToString(_FormatoDeFecha, System.Globalization.CultureInfo.InvariantCulture) + valExtension));
        }

        /// <summary>
        /// A file name next to valArchivo, unique, for writing before the move to valArchivo.
        /// </summary>
        static string ArchivoTemporal(string valArchivo) {
            return Path.Combine(Path.GetDirectoryName(valArchivo), "." + Path.GetFileName(valArchivo) + "." + Guid.NewGuid().ToString("N") + ".tmp");
        }

        static void MoverArchivo(string valOrigen, string valDestino) {
            if (File.Exists(valDestino)) {
                File.Delete(valDestino);
            }
            File.Move(valOrigen, valDestino);
        }

        static void BorrarArchivo(string valArchivo) {
            try {
                if (!string.IsNullOrEmpty(valArchivo) && File.Exists(valArchivo)) {
                    File.Delete(valArchivo);
                }
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }
        #endregion //Metodos

        #region Clases
        /// <summary>
        /// The SQL credentials of the current scheduled task (global value
        /// TareaProgramada.IDTareaProgramada, else the first task); Windows authentication when
        /// there is no task.
        /// </summary>
        sealed class clsCredenciales {
            public bool UseSqlAuthentication { get; private set; }
            public string Usuario { get; private set; }
            public string Clave { get; private set; }

            public static clsCredenciales DeLaTareaActual() {
                string vID = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("TareaProgramada", "IDTareaProgramada");
                StringBuilder vParametros = null;
                if (!string.IsNullOrWhiteSpace(vID)) {
                    LibGpParams vParams = new LibGpParams();
                    vParams.AddInString("ID", vID, 100);
                    vParametros = vParams.Get();
                }
                TareaProgramada vTarea = new clsTareaProgramadaNav().GetData(eProcessMessageType.SpName, "TareaProgramadaGET", vParametros, false).FirstOrDefault();
                clsCredenciales vResult = new clsCredenciales { UseSqlAuthentication = false, Usuario = string.Empty, Clave = string.Empty };
                if (vTarea != null && vTarea.ModoDeAutenticacionSQLServerAsEnum == eModoDeAutenticacion.AutenticacionDeSQLServer) {
                    vResult.UseSqlAuthentication = true;
                    vResult.Usuario = vTarea.UsuarioSQLServer ?? string.Empty;
                    vResult.Clave = Descifrar(vTarea.ClaveSQLServer);
                }
                return vResult;
            }

            /// <summary>
            /// The clear password; empty when the stored one is empty or cannot be decrypted.
            /// </summary>
            static string Descifrar(string valClave) {
                if (string.IsNullOrEmpty(valClave)) {
                    return string.Empty;
                }
                try {
                    return valClave.SymDecryptDES();
                } catch (FormatException) {
                    return string.Empty;
                } catch (System.Security.Cryptography.CryptographicException) {
                    return string.Empty;
                }
            }
        }
        #endregion //Clases
    }
}
