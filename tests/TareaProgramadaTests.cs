/*
 * Drives the scheduled-task wizard end to end. It saves a task through the task manager view model
 * and checks the task scheduler definition file written for it. It then edits the task to run
 * every day and checks the file again. The dialog is answered by an EditViewModel handler, and
 * CreateTareaProgramadaIfNecessary runs with the temporary folder as the current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Xunit;

namespace MiBackup.Tests {
    public class TareaProgramadaTests : clsPruebaBase {
        [Fact]
        public void ElAsistenteGuardaLaTareaYLaRegistraEnElProgramadorDeTareas() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            CrearConfiguracion();
            var vDestino = new DestinoDeRespaldo() { TipoAsEnum = eTipoDestinoDeRespaldo.Local, Locacion = Path.GetTempPath() };
            new clsDestinoDeRespaldoNav().DoAction(new List<DestinoDeRespaldo>() { vDestino }, eAccionSR.Insertar);
            // Fixed path where the scheduler definition is expected. Deleting it first means the
            // later load reads only a file written by this run.
            string vArchivoDeTarea = "/tmp/mibackup_test/tareas/CyretraMiBackUpV2_BackupDatabaseTask.xml";
            File.Delete(vArchivoDeTarea);
            string vErrorSinSeleccion = null;
            LibMessages.EditViewModel.Register(vm => {
                var vTarea = (TareaProgramadaViewModel)vm;
                // The wizard loads servers and databases in the background. The pause lets that
                // finish and lets Error be read while nothing is selected yet.
                Thread.Sleep(1500);
                vErrorSinSeleccion = vTarea.Error;
                Assert.Equal(Servidor, vTarea.Servidor);
                DatabaseViewModel vNomina = vTarea.ArrayBasesDeDatos.Single(b => b.Name == "mbk_nomina");
                Assert.Equal("Nómina (mbk_nomina)", vNomina.ProgramName);
                vNomina.IsChecked = true;
                // Only one destination was inserted, so Single picks it.
                vTarea.DestinoDeRespaldoManager.Single().Seleccionado = true;
                vTarea.RespaldarLunes = true;
                vTarea.RespaldarJueves = true;
                vTarea.RespaldarALaHora = new TimeSpan(22, 30, 0);
                vTarea.ExecuteActionCommand.Execute(null);
                return vTarea.DialogResult == true;
            });
            var vMng = new TareaProgramadaMngViewModel();
            vMng.SearchCommand.Execute(null);

            // The current directory is switched for this call and restored in finally, so later
            // tests run from the original folder.
            string vDirectorio = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try {
                vMng.CreateTareaProgramadaIfNecessary();
            } finally {
                Environment.CurrentDirectory = vDirectorio;
            }

            Assert.Contains("Por favor seleccione por lo menos una base de datos para respaldar.", vErrorSinSeleccion);
            Assert.Contains("Por favor seleccione por lo menos un día de respaldo.", vErrorSinSeleccion);
            TareaProgramada vGuardada = new clsTareaProgramadaNav().ObtenerTareasProgramadas().Single();
            Assert.Equal(new[] { "mbk_nomina" }, vGuardada.DetailTareaProgramadaDetBaseDeDatos.Select(d => d.Nombre));
            Assert.Equal(vDestino.Consecutivo, vGuardada.DetailTareaProgramadaDetDestinoDeRespaldo.Single().ConsecutivoDestinoDeRespaldo);
            Assert.Contains(Mensajes, m => m.StartsWith("Ya se tiene toda la información necesaria para trabajar."));
            XElement vRegistrada = XElement.Load(vArchivoDeTarea);
            // The registered command passes the task's ID and the database name as arguments to
            // MiBackup.exe, located next to the test assembly.
            Assert.Equal("task=" + vGuardada.ID + " backup=mbk_nomina", (string)vRegistrada.Descendants("Arguments").Single());
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MiBackup.exe"), (string)vRegistrada.Descendants("Path").Single());
            // The days and start time reflect the Monday, Thursday and 22:30 choices made in the
            // dialog.
            Assert.Equal("18", (string)vRegistrada.Descendants("DaysOfWeek").Single());
            Assert.EndsWith("T22:30:00", (string)vRegistrada.Descendants("StartBoundary").Single());

            // Edited to every day: the stored database is checked again and the daily trigger
            // lets a long backup run.
            LibMessages.EditViewModel.Register(vm => {
                var vTarea = (TareaProgramadaViewModel)vm;
                // Reopening must mark the saved database again. The check waits because the list
                // loads in the background.
                Assert.True(Esperar(() => vTarea.ArrayBasesDeDatos.Single(b => b.Name == "mbk_nomina").IsChecked));
                vTarea.RespaldarMartes = vTarea.RespaldarMiercoles = vTarea.RespaldarViernes = vTarea.RespaldarSabado = vTarea.RespaldarDomingo = true;
                vTarea.ExecuteActionCommand.Execute(null);
                return vTarea.DialogResult == true;
            });
            vMng.UpdateCommand.Execute(null);
            // PT72H is an ISO 8601 duration of 72 hours, the limit expected once every day is
            // selected.
            Assert.Equal("PT72H", (string)XElement.Load(vArchivoDeTarea).Descendants("ExecutionTimeLimit").Single());
        }
    }
}
