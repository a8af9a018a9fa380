/*
 * Exercises the cloud and portal features against a local web server that a ServidorWeb instance
 * serves from a temporary folder. Accounts and portal data are written there as files before a
 * test, and results are read back from files the server writes. The constructor wipes the folder,
 * seeds two account files and starts the server, and Dispose stops it, so each test gets a fresh
 * server. Tests drive the view models and answer their dialogs by registering EditViewModel and
 * Notification handlers. They use Esperar to wait for work the view models finish in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Brl;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using MiBackup.Stubs.WebServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MiBackup.Tests {
    /// <summary>
    /// Runs the stand-in of the portal and the cloud services on 127.0.0.1:18765, in a folder of
    /// its own, with the accounts ana@correo.com (OneDrive) and luis@correo.com (Google Drive).
    /// </summary>
    public class ServiciosWebTests : clsPruebaBase {
        /// <summary>
        /// Every test uses this same folder. The constructor deletes and rebuilds it, so files from
        /// an earlier test do not carry over.
        /// </summary>
        readonly string _Carpeta = Path.Combine(Path.GetTempPath(), "mibackup_servidor");
        readonly ServidorWeb _Servidor;

        public ServiciosWebTests() {
            if (Directory.Exists(_Carpeta)) {
                Directory.Delete(_Carpeta, true);
            }
            // Each account file holds the password that the tests later pass to ObtenerToken.
            // Using another password is what the rejection check relies on.
            Guardar("onedrive/cuentas/ana@correo.com.txt", "clavé1");
            Guardar("googledrive/cuentas/luis@correo.com.txt", "clave2");
            // The seed files are written before the server starts, so the accounts exist from its
            // first request.
            _Servidor = new ServidorWeb(_Carpeta, "http://127.0.0.1:18765/");
            _Servidor.Iniciar();
        }

        /// <summary>
        /// Overrides the empty base Dispose to stop the server that this test instance started.
        /// </summary>
        public override void Dispose() {
            _Servidor.Detener();
        }

        /// <summary>
        /// valRuta is relative to the server folder and may include subfolders. They are created
        /// first because WriteAllText does not create missing folders.
        /// </summary>
        void Guardar(string valRuta, string valContenido) {
            string vArchivo = Path.Combine(_Carpeta, valRuta);
            Directory.CreateDirectory(Path.GetDirectoryName(vArchivo));
            File.WriteAllText(vArchivo, valContenido);
        }

        /// <summary>
        /// Inserts a destination row directly through the navigator, bypassing the view model.
        /// Callers then use its Consecutivo to link tasks and backups to it. A null valKeyHash
        /// leaves the destination without a token.
        /// </summary>
        static DestinoDeRespaldo Destino(eTipoDestinoDeRespaldo valTipo, string valLocacion, string valKeyHash = null) {
            var vDestino = new DestinoDeRespaldo() { TipoAsEnum = valTipo, Locacion = valLocacion, KeyHash = valKeyHash };
            new clsDestinoDeRespaldoNav().DoAction(new List<DestinoDeRespaldo>() { vDestino }, eAccionSR.Insertar);
            return vDestino;
        }

        /// <summary>
        /// Blocks on the token task through Result, so a failed request surfaces here as an
        /// AggregateException.
        /// </summary>
        static string Token(eTipoDestinoDeRespaldo valTipo, string valEmail, string valClave) {
            return clsServicioEnLaNube.ObtenerToken(valTipo, valEmail, valClave).Result;
        }

        [Fact]
        public void SeAutorizaOneDriveConSuClaveYGoogleDriveDesdeLaVentanaYUnaClaveErradaSeRechaza() {
            LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesAdd("MiBackupStts", "UserId", "J123456789");
            var vOneDrive = new DestinoDeRespaldoViewModel();
            vOneDrive.InitializeViewModel(eAccionSR.Insertar);
            vOneDrive.Locacion = "ana@correo.com";
            vOneDrive.GuardarCredenciales = true;
            vOneDrive.Clave = vOneDrive.ConfirmarClave = "clavé1";
            // Testing the connection with GuardarCredenciales set is expected to store the token
            // and password in the portal vault file. The stored token must equal the KeyHash that
            // the view model kept.
            vOneDrive.ProbarConexionCommand.Execute(null);
            Assert.True(Esperar(() => File.Exists(Path.Combine(_Carpeta, "portal/boveda/ana@correo.com.json"))));
            Assert.Equal("Autorizado", vOneDrive.Status);
            JObject vBoveda = JObject.Parse(File.ReadAllText(Path.Combine(_Carpeta, "portal/boveda/ana@correo.com.json")));
            Assert.Equal(new[] { vOneDrive.KeyHash, "clavé1" }, new[] { (string)vBoveda["token"], (string)vBoveda["clave"] });

            // This Google Drive destination is saved without a token, so the manager lists it as
            // needing authorization.
            DestinoDeRespaldo vGuardado = Destino(eTipoDestinoDeRespaldo.GoogleDrive, "luis@correo.com");
            // Authorization asks for a token by sending CloudServiceAuthorizationRequestMessage.
            // This handler answers through CallBack with a token obtained for the message's email
            // and the correct password.
            LibMessages.Notification.Register<CloudServiceAuthorizationRequestMessage>(m => m.CallBack(Token(eTipoDestinoDeRespaldo.GoogleDrive, m.Email, "clave2")));
            LibMessages.EditViewModel.Register(vm => {
                var vAutorizar = (DestinoDeRespaldoViewModel)vm;
                vAutorizar.AutorizarServicioEnLaNubeCommand.Execute(null);
                return Esperar(() => vAutorizar.EstaAutorizado);
            });
            var vMng = new DestinoDeRespaldoMngViewModel();
            vMng.SearchCommand.Execute(null);
            Assert.Equal("Requiere autorización", vMng.CurrentItem.Status);
            vMng.AutorizarCommand.Execute(null);
            // Authorization completes in the background, so the stored row is polled until its
            // KeyHash is set.
            Assert.True(Esperar(() => new clsDestinoDeRespaldoNav().GetByConsecutivo(vGuardado.Consecutivo).KeyHash != null));
            Assert.Equal("Autorizado", vMng.Items.Single().Status);

            var vErrada = new DestinoDeRespaldoViewModel();
            vErrada.InitializeViewModel(eAccionSR.Insertar);
            vErrada.Tipo = eTipoDestinoDeRespaldo.GoogleDrive;
            vErrada.Locacion = "luis@correo.com";
            vErrada.GuardarCredenciales = true;
            // The wrong password must make the view model report ConexionInvalidadMessage and
            // leave KeyHash null, so no token is kept.
            vErrada.Clave = vErrada.ConfirmarClave = "errada";
            vErrada.ProbarConexionCommand.Execute(null);
            Assert.True(Esperar(() => vErrada.ConexionMessage == DestinoDeRespaldoViewModel.ConexionInvalidadMessage));
            Assert.Null(vErrada.KeyHash);
        }

        [Fact]
        public void ElClienteSeBuscaPorSuIdFiscalEnElPortalYSeLeEnviaAlGuardar() {
            // The portal file named after the tax id lists the client's products. Its presence is
            // what marks the id as a known client.
            Guardar("portal/clientes/J123456789.json", "[\"Nómina\", \"Contabilidad\"]");
            var vCliente = new MiBackupSttsViewModel();
            vCliente.IdFiscalDelCliente = "J123456789";
            // Setting IdFiscalDelCliente starts a lookup in the background, hence the wait. The
            // product names come back joined with a comma and a space.
            Assert.True(Esperar(() => vCliente.EsClienteCyretra));
            Assert.Equal("Nómina, Contabilidad", vCliente.ProductList);
            Assert.Equal(MiBackupSttsViewModel.EsClienteCyretraLabel, vCliente.ClienteCyretraLabel);

            // An id with no portal file is expected to switch the label to the not-a-client text.
            vCliente.IdFiscalDelCliente = "V987654321";
            Assert.True(Esperar(() => vCliente.ClienteCyretraLabel == MiBackupSttsViewModel.NoEsClienteCyretraLabel));
            Assert.False(vCliente.EsClienteCyretra);

            // Saving the settings raises a Cliente notification. Registering this handler makes
            // the save also send the client data to the portal, which writes it under
            // clientes/datos.
            LibMessages.Notification.Register<Cliente>(clsProcesosDeNegocio.ActualizarOInsertarCliente, "ActualizarOInsertarCliente");
            LibMessages.EditViewModel.Register(vm => {
                var vStts = (MiBackupSttsViewModel)vm;
                vStts.RutaLocalDeRespaldo = @"C:\Respaldos";
                vStts.IdFiscalDelCliente = "J123456789";
                vStts.EnviarNotificaciones = true;
                vStts.EmailParaNotificaciones = "operador@correo.com";
                vStts.TelefonoParaNotificaciones = "+58 212 555 12 34";
                vStts.ExecuteActionCommand.Execute(null);
                return vStts.DialogResult == true;
            });
            new MiBackupSttsMngViewModel().UpdateCommand.Execute(null);
            string vEnviado = Path.Combine(_Carpeta, "portal/clientes/datos/J123456789.json");
            Assert.True(Esperar(() => File.Exists(vEnviado)));
            JObject vDatos = JObject.Parse(File.ReadAllText(vEnviado));
            Assert.Equal("operador@correo.com", (string)vDatos["Email"]);
            // The dialog never sets Pais, so the test expects the sent data to fill it in.
            Assert.Equal("Venezuela", (string)vDatos["Pais"]);
        }

        [Fact]
        public void LaTareaSeRespaldaYSeSubeALaNubeYAUnaCarpeta() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            string vRuta = CrearConfiguracion();
            string vCarpetaDestino = Directory.CreateDirectory(Path.Combine(_Carpeta, "carpeta")).FullName;
            // RespaldarAmbos is expected to produce both a .bak and a .zip, as the two-file checks
            // below show.
            TareaProgramada vTarea = CrearTarea(eTipoDeRespaldo.RespaldarAmbos, "mbk_nomina");
            // The task gets two destinations, an authorized OneDrive account and a local folder.
            // They are linked by Consecutivo before the task is saved again with Modificar.
            foreach (DestinoDeRespaldo vDestino in new[] { Destino(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com", Token(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com", "clavé1")), Destino(eTipoDestinoDeRespaldo.Local, vCarpetaDestino) }) {
                vTarea.DetailTareaProgramadaDetDestinoDeRespaldo.Add(new TareaProgramadaDetDestinoDeRespaldo() { ConsecutivoDestinoDeRespaldo = vDestino.Consecutivo });
            }
            new clsTareaProgramadaNav().DoAction(new List<TareaProgramada>() { vTarea }, eAccionSR.Modificar);
            var vProgreso = new List<string>();
            // Progress reports can arrive on background threads, so each add is done under a lock
            // on the list.
            LibMessages.BackgroundWorker.RegisterReportProgress(this, a => { lock (vProgreso) { vProgreso.Add(a.PrimaryMessage); } });
            var vTerminado = new ManualResetEventSlim();
            // Content is the task as read back from storage, with its detail rows. Callback sets
            // the event, so the test can block until the process ends.
            var vMensaje = new LibBusinessProcessMessage() { Content = new clsTareaProgramadaNav().ObtenerTareasProgramadas().First(), Callback = vTerminado.Set };
            try {
                LibBusinessProcess.Call("EjecutarTareaProgramada", vMensaje);
                Assert.True(vTerminado.Wait(60000));
            } finally {
                // Unregistering in finally keeps this progress handler from outliving the test
                // even when the wait fails.
                LibMessages.BackgroundWorker.Unregister(this);
            }

            Assert.Equal(clsProcesosDeNegocio.RespaldosSubidosConExito, vMensaje.Result);
            string[] vSubidos = Directory.GetFiles(Path.Combine(_Carpeta, "onedrive/archivos/ana@correo.com")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            // Only the extensions are compared because the names carry a generated part. After
            // sorting, .bak comes before .zip.
            Assert.Equal(new[] { ".bak", ".zip" }, vSubidos.Select(Path.GetExtension));
            Assert.Equal(vSubidos, Directory.GetFiles(vCarpetaDestino).Select(Path.GetFileName).OrderBy(n => n));
            // After the upload, the local copies are expected to be moved into BackedUp, leaving
            // no .bak in the backup folder itself.
            Assert.Equal(vSubidos, Directory.GetFiles(Path.Combine(vRuta, "BackedUp")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(vRuta, "*.bak"));
            IList<Respaldo> vRespaldos = new clsRespaldoNav().Search();
            // The test expects four backup rows. Two are cloud-hosted, carry the version seeded in
            // the program table ("1.0") and point to this task's ID.
            Assert.Equal(4, vRespaldos.Count);
            Assert.Equal(2, vRespaldos.Count(r => r.AlojadoEnLaNubeAsBool && r.VersionDelPrograma == "1.0" && r.IDTareaProgramada == vTarea.ID));
            Assert.Equal(4, new clsBitacoraNav().ObtenerRespaldosDelPeriodo(DateTime.Today, DateTime.Today).Count(b => b.TipoDeEventoAsEnum == eTipoDeEvento.SubidaALaNube && b.ResultadoAsEnum == eResultado.Exito));
            Assert.Contains(vProgreso, p => p.StartsWith("Subiendo mbk_nomina_"));
        }

        /// <summary>
        /// A OneDrive backup: shared with the vendor through the portal, then restored from the
        /// cloud under another name.
        /// </summary>
        [Fact]
        public void UnRespaldoEnLaNubeSeCompartePorElPortalYSeRestauraDesdeLaNube() {
            CrearBaseDeDatosDelPrograma("mbk_nomina");
            Ejecutar("DROP DATABASE IF EXISTS mbk_nomina_nube", "postgres");
            string vRuta = CrearConfiguracion();
            CrearTarea(eTipoDeRespaldo.Archivo, "mbk_nomina");
            string vArchivo = string.Empty, vError = string.Empty;
            // The dump is uploaded directly through clsServicioEnLaNube. It is then recorded with
            // AlojadoEnLaNubeAsBool set, so the manager treats it as a cloud backup.
            new clsBackupManagerProcess().ExecuteCopiaDeSeguridad(Servidor, "mbk_nomina", vRuta, ref vArchivo, ref vError);
            DestinoDeRespaldo vDestino = Destino(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com", Token(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com", "clavé1"));
            clsServicioEnLaNube.Subir(vDestino, vArchivo).Wait();
            new clsRespaldoNav().DoAction(new List<Respaldo>() { new Respaldo() { Fecha = DateTime.Now, BaseDeDatos = "mbk_nomina", ServidorDeOrigen = Servidor, DestinoAsEnum = eTipoDestinoDeRespaldo.MicrosoftOneDrive,
                ConsecutivoDestinoDeRespaldo = vDestino.Consecutivo, NombreDelRespaldo = Path.GetFileName(vArchivo), Locacion = vDestino.Locacion, AlojadoEnLaNubeAsBool = true } }, eAccionSR.Insertar);
            var vMng = new RespaldoMngViewModel();
            vMng.SearchCommand.Execute(null);
            LibMessages.EditViewModel.Register(vm => {
                var vCompartir = (CompartirRespaldoViewModel)vm;
                vCompartir.Mensaje = "Revisen este respaldo";
                vCompartir.CompartirCommand.Execute(null);
                // Sharing finishes in the background. The handler returns true only once the
                // dialog reports success within the wait.
                return Esperar(() => vCompartir.DialogResult == true);
            });

            vMng.CompartirConCyretraCommand.Execute(null);

            // The portal is expected to write exactly one shared-backup file. It holds the message
            // and a download link whose bytes must match the local dump.
            JObject vCompartido = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(_Carpeta, "portal/compartidos")).Single()));
            Assert.Equal("Revisen este respaldo", (string)vCompartido["mensaje"]);
            Assert.Equal(File.ReadAllBytes(vArchivo), new System.Net.WebClient().DownloadData((string)vCompartido["enlace"]));
            Assert.Contains("El respaldo se ha compartido con éxito, en poco tiempo le contactaremos.", Mensajes);
            Assert.True(new clsRespaldoNav().Search().Single().CompartidoConCyretraAsBool);

            LibMessages.EditViewModel.Register(vm => {
                var vRestaurar = (RestaurarRespaldoViewModel)vm;
                vRestaurar.RestaurarConOtroNombre = true;
                vRestaurar.NombreParaRestaurar = "mbk_nomina_nube";
                vRestaurar.RestaurarCommand.Execute(null);
                return Esperar(() => vRestaurar.DialogResult == true);
            });
            // A cloud restore downloads the file first. The check below expects it in the
            // Downloads folder under the backup folder.
            vMng.RestaurarCommand.Execute(null);

            Assert.Equal("Ana", Consultar("SELECT Nombre FROM Empleado", "mbk_nomina_nube"));
            Assert.True(File.Exists(Path.Combine(vRuta, "Downloads", Path.GetFileName(vArchivo))));
        }

        [Fact]
        public void ElDashboardMuestraElUsoLasNoticiasYElStatusSegunDestinosYBitacora() {
            Guardar("portal/news.json", "[{\"Titulo\":\"Versión nueva\",\"Mensaje\":\"Ya está disponible.\",\"Fecha\":\"2026-12-01T10:00:00\"}]");
            DestinoDeRespaldo vDestino = Destino(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com");
            var vDashboard = new DashboardViewModel();
            // Each status check runs ActualizarDashboard on a pool thread, waits for it, and then
            // reads Status.
            Func<eStatusDashboard> vStatus = () => { System.Threading.Tasks.Task.Run(() => vDashboard.ActualizarDashboard()).Wait(); return vDashboard.Status; };
            try {
                // The status sequence: an unauthorized destination gives FaltaAutorizarDestinos.
                // Once it is authorized and holds a file but the log has no upload, the status is
                // Error. A successful upload eight days old gives Alerta, and one from today gives
                // OK.
                Assert.Equal(eStatusDashboard.FaltaAutorizarDestinos, vStatus());
                vDestino.KeyHash = Token(eTipoDestinoDeRespaldo.MicrosoftOneDrive, "ana@correo.com", "clavé1");
                new clsDestinoDeRespaldoNav().DoAction(new List<DestinoDeRespaldo>() { vDestino }, eAccionSR.Modificar);
                string vArchivo = Path.Combine(_Carpeta, "nomina_20261201.bak");
                // A 1000-byte file, so the free space checked below is CuotaPorDefecto minus 1000.
                File.WriteAllBytes(vArchivo, new byte[1000]);
                clsServicioEnLaNube.Subir(vDestino, vArchivo).Wait();
                Assert.Equal(eStatusDashboard.Error, vStatus());
                new clsBitacoraNav().InsertarBitacora(new Bitacora() { Fecha = DateTime.Now.AddDays(-8), BaseDeDatos = "ventas", TipoDeEventoAsEnum = eTipoDeEvento.SubidaALaNube, ResultadoAsEnum = eResultado.Exito });
                Assert.Equal(eStatusDashboard.Alerta, vStatus());
                new clsBitacoraNav().InsertarBitacora(new Bitacora() { Fecha = DateTime.Now, BaseDeDatos = "nomina", TipoDeEventoAsEnum = eTipoDeEvento.SubidaALaNube, ResultadoAsEnum = eResultado.Exito });
                Assert.Equal(eStatusDashboard.OK, vStatus());

                DestinoDeRespaldoViewModel vUso = vDashboard.Destinos.First();
                Assert.Equal(1, vUso.TotalRespaldos);
                Assert.Equal(ServidorWeb.CuotaPorDefecto - 1000, vUso.EspacioDisponible);
                // This local destination points at the folder where the test wrote its one .bak
                // file, so it counts one backup and reports free space.
                Destino(eTipoDestinoDeRespaldo.Local, _Carpeta);
                Assert.Equal(eStatusDashboard.OK, vStatus());
                Assert.Equal(1, vDashboard.Destinos.Last().TotalRespaldos);
                Assert.True(vDashboard.Destinos.Last().EspacioDisponible > 0);
                Assert.Equal("Versión nueva", vDashboard.Noticias.Single().Titulo);
                Assert.False(vDashboard.NoHayNoticias);
            } finally {
                // Unregistering the dashboard from the background worker messages in finally keeps
                // it from receiving reports in later tests.
                LibMessages.BackgroundWorker.Unregister(vDashboard);
            }
        }
    }
}
