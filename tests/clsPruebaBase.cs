using System;
using System.Collections.Generic;
using Cyretra.Backup.Brl.MiBackup;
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
            Ejecutar("TRUNCATE Bitacora, Respaldo, TareaProgramadaDetBaseDeDatos, TareaProgramadaDetDestinoDeRespaldo, TareaProgramada, DestinoDeRespaldo, MiBackupStts RESTART IDENTITY CASCADE", "mibackup_test");
            LibMessages.MessageBox.Register((t, m, c) => { lock (Mensajes) { Mensajes.Add(m); } return Respuesta; });
            LibMessages.RaiseError.Register((e, m) => { lock (Errores) { Errores.Add(e); } });
            LibMessages.EditViewModel.Register(vm => false);
        }

        protected static void Ejecutar(string valSql, string valBaseDeDatos) {
            using (var vCnn = new NpgsqlConnection(clsBrlLibs.ConnectionString(Servidor, valBaseDeDatos, false, null, null))) {
                vCnn.Open();
                using (var vCmd = new NpgsqlCommand(valSql, vCnn)) {
                    vCmd.ExecuteNonQuery();
                }
            }
        }

        public virtual void Dispose() {
        }
    }
}
