/*
 * Checks restoring a recorded local backup through the backup manager view models. One helper
 * makes the database dump, records its folder destination and backup row, and returns a loaded
 * manager. Another helper runs the restore command and waits for it. Each test answers the restore
 * dialog by registering a handler on LibMessages.EditViewModel, which receives the dialog view
 * model. Message boxes are answered through the inherited Respuesta flag and recorded in Mensajes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Xunit;

namespace MiBackup.Tests {
    public class RestaurarRespaldoTests : clsPruebaBase {
        /// <summary>
        /// Needs CrearBaseDeDatosDelPrograma first, because the dump of mbk_nomina is asserted to
        /// succeed. The backup row points Locacion at the dump file and names it without its
        /// extension. The search fills the manager, so its restore command acts on that row.
        /// </summary>
        RespaldoMngViewModel RespaldoEnCarpeta(eTipoDeRespaldo valTipo) {
            string vRuta = CrearConfiguracion();
            CrearTarea(valTipo, "mbk_nomina");
            string vArchivo = string.Empty, vError = string.Empty;
            Assert.True(new clsBackupManagerProcess().ExecuteCopiaDeSeguridad(Servidor, "mbk_nomina", vRuta, ref vArchivo, ref vError), vError);
            var vDestino = new DestinoDeRespaldo() { TipoAsEnum = eTipoDestinoDeRespaldo.Local, Locacion = vRuta };
            new clsDestinoDeRespaldoNav().DoAction(new List<DestinoDeRespaldo>() { vDestino }, eAccionSR.Insertar);
            new clsRespaldoNav().DoAction(new List<Respaldo>() { new Respaldo() { Fecha = DateTime.Now, BaseDeDatos = "mbk_nomina", ServidorDeOrigen = Servidor, TipoDeRespaldoAsEnum = valTipo,
                DestinoAsEnum = eTipoDestinoDeRespaldo.Local, ConsecutivoDestinoDeRespaldo = vDestino.Consecutivo, Locacion = vArchivo, NombreDelRespaldo = Path.GetFileNameWithoutExtension(vArchivo) } }, eAccionSR.Insertar);
            var vMng = new RespaldoMngViewModel();
            vMng.SearchCommand.Execute(null);
            return vMng;
        }

        static void Restaurar(RestaurarRespaldoViewModel valRestaurar) {
            valRestaurar.RestaurarCommand.Execute(null);
            var vReloj = Stopwatch.StartNew();
            // The restore runs in the background while IsDownloading is true. The loop polls every
            // 100 ms for at most 60 seconds, then returns either way, and the later asserts judge
            // the outcome.
            while (valRestaurar.IsDownloading && vReloj.Elapsed.TotalSeconds < 60) {
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void SeRestauraConElMismoNombreSiSeAceptaYConOtroNombre() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            Ejecutar("DROP DATABASE IF EXISTS mbk_nomina_copia", "postgres");
            RespaldoMngViewModel vMng = RespaldoEnCarpeta(eTipoDeRespaldo.Archivo);
            // Emptying the table after the dump lets the later read of the employee name prove
            // that a restore put the row back.
            Ejecutar("DELETE FROM Empleado", "mbk_nomina");
            var vResultados = new List<bool?>();
            LibMessages.EditViewModel.Register(vm => {
                var vRestaurar = (RestaurarRespaldoViewModel)vm;
                // The first attempt declines the overwrite question, so DialogResult stays null.
                // The second accepts and expects true, which gives the { null, true } checked
                // below.
                Respuesta = false;
                Restaurar(vRestaurar);
                vResultados.Add(vRestaurar.DialogResult);
                Respuesta = true;
                Restaurar(vRestaurar);
                vResultados.Add(vRestaurar.DialogResult);
                return vRestaurar.DialogResult == true;
            });

            vMng.RestaurarCommand.Execute(null);
            Assert.Equal("Ana", Consultar("SELECT Nombre FROM Empleado", "mbk_nomina"));

            // The restore under a new name targets mbk_nomina_copia, which was dropped at the
            // start. The two "ya existe" messages counted below come from the first dialog's two
            // attempts on the existing database.
            LibMessages.EditViewModel.Register(vm => {
                var vRestaurar = (RestaurarRespaldoViewModel)vm;
                vRestaurar.RestaurarConOtroNombre = true;
                vRestaurar.NombreParaRestaurar = "mbk_nomina_copia";
                Restaurar(vRestaurar);
                return vRestaurar.DialogResult == true;
            });
            vMng.RestaurarCommand.Execute(null);

            Assert.Equal(new bool?[] { null, true }, vResultados);
            Assert.Equal(2, Mensajes.Count(m => m.StartsWith("La base de datos mbk_nomina ya existe")));
            Assert.Equal("Ana", Consultar("SELECT Nombre FROM Empleado", "mbk_nomina_copia"));
            Assert.Equal(2, Mensajes.Count(m => m == "El respaldo ha sido restaurado con éxito."));
        }

        [Fact]
        public void UnRespaldoZipNoSeRestauraAqui() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            RespaldoMngViewModel vMng = RespaldoEnCarpeta(eTipoDeRespaldo.CompresorZip);
            bool vAbrio = false;
            // Any opening of the restore dialog would set vAbrio. A zip backup is expected to be
            // refused with a message before that happens.
            LibMessages.EditViewModel.Register(vm => vAbrio = true);

            vMng.RestaurarCommand.Execute(null);

            Assert.False(vAbrio);
            Assert.Contains(Mensajes, m => m.StartsWith("Los archivos de respaldo .zip sólo pueden ser restaurados"));
        }
    }
}
