/*
 * Gives every test class a known starting point. The constructor empties the program's tables and
 * routes message boxes, errors and edit dialogs to recorders and defaults. It also registers the
 * business processes. Helpers then run SQL, build a program database, the settings row and a task.
 * Parallel test runs are turned off for the assembly because all classes share one database, one
 * backup folder and the static message registrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiBackup.Tests {
    /// <summary>
    /// Each test starts on empty tables of the test database, with the dialogs answered by the
    /// test: message boxes are recorded (YesNo answers Respuesta) and errors are recorded.
    /// </summary>
    public abstract class clsPruebaBase : IDisposable {
        protected const string Servidor = "15/main";
        protected readonly List<string> Mensajes = new List<string>();
        protected readonly List<Exception> Errores = new List<Exception>();
        protected bool Respuesta = true;

        protected clsPruebaBase() {
            new clsBitacoraNav().Search();
            // RESTART IDENTITY resets the identity sequences so generated keys start over. CASCADE
            // also empties tables that reference these.
            Ejecutar("TRUNCATE Bitacora, Respaldo, TareaProgramadaDetBaseDeDatos, TareaProgramadaDetDestinoDeRespaldo, TareaProgramada, DestinoDeRespaldo, MiBackupStts RESTART IDENTITY CASCADE", "mibackup_test");
            // Every message box text is kept. The answer is Respuesta as it stands when the box is
            // shown, so a test can change it between steps.
            LibMessages.MessageBox.Register((t, m, c) => { lock (Mensajes) { Mensajes.Add(m); } return Respuesta; });
            LibMessages.RaiseError.Register((e, m) => { lock (Errores) { Errores.Add(e); } });
            // By default every edit dialog is declined. Tests register their own handler to answer
            // it.
            LibMessages.EditViewModel.Register(vm => false);
            clsProcesosDeNegocio.Registrar();
        }

        /// <summary>
        /// Waits, at most ten seconds, for what a process does in the background.
        /// </summary>
        protected static bool Esperar(Func<bool> valCondicion) {
            var vReloj = System.Diagnostics.Stopwatch.StartNew();
            // Polls every 50 ms for up to ten seconds, then checks once more. The result is
            // therefore the condition's latest value, true or false.
            while (!valCondicion() && vReloj.Elapsed.TotalSeconds < 10) {
                System.Threading.Thread.Sleep(50);
            }
            return valCondicion();
        }

        protected static void Ejecutar(string valSql, string valBaseDeDatos) {
            // With pooling off, disposing closes the server session. No idle session is left on a
            // database that a later DROP DATABASE targets.
            using (var vCnn = new NpgsqlConnection(clsBrlLibs.ConnectionString(Servidor, valBaseDeDatos, false, null, null) + ";Pooling=false")) {
                vCnn.Open();
                using (var vCmd = new NpgsqlCommand(valSql, vCnn)) {
                    vCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A database of one of the vendor's programs, with one data row.
        /// </summary>
        protected static void CrearBaseDeDatosDelPrograma(string valNombre) {
            // valNombre is joined into the SQL as is, so it must be a plain identifier. WITH
            // (FORCE) ends other sessions so the drop succeeds even while something is connected.
            Ejecutar("DROP DATABASE IF EXISTS " + valNombre + " WITH (FORCE)", "postgres");
            Ejecutar("CREATE DATABASE " + valNombre, "postgres");
            // The first table's row identifies the program and its versions. Empleado holds the
            // one row that the restore tests read back.
            Ejecutar("CREATE TABLE ProgramaCyretra (Siglas text, VersionDelPrograma text, VersionDeBaseDeDatos text); INSERT INTO ProgramaCyretra VALUES ('NOM', '1.0', '1.0');"
                + "CREATE TABLE Empleado (Nombre text); INSERT INTO Empleado VALUES ('Ana');", valNombre);
        }

        protected static object Consultar(string valSql, string valBaseDeDatos) {
            using (var vCnn = new NpgsqlConnection(clsBrlLibs.ConnectionString(Servidor, valBaseDeDatos, false, null, null) + ";Pooling=false")) {
                vCnn.Open();
                using (var vCmd = new NpgsqlCommand(valSql, vCnn)) {
                    return vCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// The settings row, with its backup folder made anew under the system's temporary folder.
        /// </summary>
        protected static string CrearConfiguracion(bool valBorrarRespaldosViejos = false) {
            // Every call wipes this same folder, so backups from an earlier test are gone.
            string vRuta = Path.Combine(Path.GetTempPath(), "mibackup_respaldos");
            if (Directory.Exists(vRuta)) {
                Directory.Delete(vRuta, true);
            }
            Directory.CreateDirectory(vRuta);
            new clsMiBackupSttsNav().DoAction(new List<MiBackupStts>() { new MiBackupStts() { Secuencial = 1, RutaLocalDeRespaldo = vRuta, BorrarRespaldosViejosAsBool = valBorrarRespaldosViejos } }, eAccionSR.Insertar);
            return vRuta;
        }

        /// <summary>
        /// The scheduled task that backs up the databases, made the current one.
        /// </summary>
        protected static TareaProgramada CrearTarea(eTipoDeRespaldo valTipo, params string[] valBasesDeDatos) {
            var vTarea = new TareaProgramada() { Nombre = "Tarea #1", TipoDeRespaldoAsEnum = valTipo, RespaldarLunesAsBool = true };
            foreach (string vBaseDeDatos in valBasesDeDatos) {
                vTarea.DetailTareaProgramadaDetBaseDeDatos.Add(new TareaProgramadaDetBaseDeDatos() { Nombre = vBaseDeDatos, Servidor = Servidor });
            }
            new clsTareaProgramadaNav().DoAction(new List<TareaProgramada>() { vTarea }, eAccionSR.Insertar);
            // The ID is stored in global values under TareaProgramada/IDTareaProgramada. Later
            // backups use it to link their rows to the task, as the IDTareaProgramada check in the
            // upload test expects.
            LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesAdd("TareaProgramada", "IDTareaProgramada", vTarea.ID);
            return vTarea;
        }

        public virtual void Dispose() {
        }
    }
}
