/*
 * Shows one stored backup and restores it to the database server, optionally under a new database
 * name. Restaurar, reached from the ribbon button added by InitializeRibbon, first confirms any
 * overwrite. It then starts a BackgroundWorker that brings the backup file to a local Downloads
 * folder: from cloud storage through a business-process call, or by copying a network file. When
 * the worker completes, the local path goes to RestaurarRespaldo, which runs the restore and
 * closes the dialog on success. _Worker is shared by the command, the cloud wait loop and
 * OnClosing, whose cancellation ends a pending download.
 */
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Brl;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class RestaurarRespaldoViewModel : LibGenericViewModel {
        public override string ModuleName {
            get {
                return "Restaurar Respaldo";
            }
        }
        public const string RestaurarConOtroNombrePropertyName = "RestaurarConOtroNombre";
        private bool _RestaurarConOtroNombre;
        public bool RestaurarConOtroNombre {
            get {
                return _RestaurarConOtroNombre;
            }
            set {
                if (_RestaurarConOtroNombre != value) {
                    _RestaurarConOtroNombre = value;
                    RaisePropertyChanged(RestaurarConOtroNombrePropertyName);
                    OnRestaurarConOtroNombreChanged();
                }
            }
        }

        public const string NombreParaRestaurarPropertyName = "NombreParaRestaurar";
        private string _NombreParaRestaurar;
        public string NombreParaRestaurar {
            get {
                return _NombreParaRestaurar;
            }
            set {
                if (_NombreParaRestaurar != value) {
                    _NombreParaRestaurar = value;
                    RaisePropertyChanged(NombreParaRestaurarPropertyName);
                }
            }
        }
        public string BaseDeDatos {
            get{
                return RespaldoModel.BaseDeDatos;
            }
        }


        public eTipoDeRespaldo TipoDeRespaldo {
            get{
                return RespaldoModel.TipoDeRespaldoAsEnum;
            }
        }
        public string Locacion {
            get {
                return RespaldoModel.Locacion;
            }
        }
        /// <summary>
        /// Divides the stored size by 1,048,576; for example, 5,242,880 becomes 5.0.
        /// </summary>
        public double TamanoDelRespaldo {
            get{
                return RespaldoModel.TamanoDelRespaldo / (1024d * 1024);
            }
        }
        public string NombreDelRespaldo {
            get {
                return RespaldoModel.NombreDelRespaldo;
            }
        }
        public string VersionDelPrograma {
            get {
                return RespaldoModel.VersionDelPrograma;
            }
        }
        public string VersionDeBaseDeDatos {
            get {
                return RespaldoModel.VersionDeBaseDeDatos;
            }
        }
        public string ServidorDestino {
            get{
                return RespaldoModel.ServidorDeOrigen;
            }
        }
        /// <summary>
        /// Every value of the enum, for binding a selector.
        /// </summary>
        public eTipoDeRespaldo[] ArrayTipoDeRespaldo {
            get {
                return LibEnumHelper<eTipoDeRespaldo>.GetValuesInArray();
            }
        }

        /// <summary>
        /// One worker per download. It is checked for IsBusy before a new run, polled for
        /// CancellationPending while waiting on the cloud, and cancelled by OnClosing.
        /// </summary>
        private BackgroundWorker _Worker;

        public RelayCommand RestaurarCommand {
            get;
            private set;
        }

        public Respaldo RespaldoModel {
            get;
            private set;
        }

        public string RutaLocalDeDescarga {
            get;
            private set;
        }

        public const string IsDownloadingPropertyName = "IsDownloading";
        private bool _IsDownloading;
        public bool IsDownloading {
            get {
                return _IsDownloading;
            }
            set {
                if (_IsDownloading != value) {
                    _IsDownloading = value;
                    RaisePropertyChanged(IsDownloadingPropertyName);
                }
            }
        }

        public string RespaldoDescargado {
            get;
            private set;
        }

        /// <summary>
        /// Null when the backup has no destination text; otherwise the parsed enum. The completed
        /// handler uses it to choose its failure message.
        /// </summary>
        public eTipoDestinoDeRespaldo? Destino {
            get {
                return LibString.IsNullOrEmpty(RespaldoModel.DestinoAsString) ? null : RespaldoModel.DestinoAsEnum;
            }
        }

        public bool IsVisibleAdvancedOptions {
            get {
                return IsActiveParameterDevQABackdoor();
            }
        }

        public RestaurarRespaldoViewModel(Respaldo initRespaldo) : base() {
            this.RespaldoModel = initRespaldo;
            // By default the restore targets the backup's own database name.
            this.NombreParaRestaurar = BaseDeDatos;
            // Both the cloud and the network-drive paths write their copy into this Downloads
            // subfolder of the local backup path.
            RutaLocalDeDescarga = System.IO.Path.Combine(clsBackupManager.GetRutaLocalDeRespaldo(), "Downloads");
        }

        protected override void InitializeCommands() {
            base.InitializeCommands();
            RestaurarCommand = new RelayCommand(ExecuteRestaurarCommand, CanExecuteRestaurarCommand);
        }

        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            // Puts Restaurar first in the first group of the first tab, so the base ribbon must
            // already have at least one tab and one group.
            RibbonData.TabDataCollection[0].GroupDataCollection[0].ControlDataCollection.Insert(0, RestaurarRibbonButton());
        }

        private bool CanExecuteRestaurarCommand() {
            return true;
        }

        private void ExecuteRestaurarCommand() {
            try {
                // A second click while a download runs is ignored, so the single _Worker is never
                // replaced mid-run.
                if (_Worker != null && _Worker.IsBusy)
                    return;

                if (RespaldoModel.DestinoAsEnum == null)
                    return;

                IDestinoDeRespaldoPdn vNav = new clsDestinoDeRespaldoNav();
                DestinoDeRespaldo vDestino = vNav.GetByConsecutivo(RespaldoModel.ConsecutivoDestinoDeRespaldo);
                if (vDestino == null)
                    return;

                // The existence check runs only when restoring under the original name; with
                // RestaurarConOtroNombre set, no confirmation is asked.
                if (!RestaurarConOtroNombre && new clsBackupManagerProcess().ExisteBaseDeDatos(ServidorDestino, NombreParaRestaurar)) {
                    string vMsg = string.Format("La base de datos {0} ya existe y la misma será sobrescrita.\n\n¿Desea continuar con la restauración?", NombreParaRestaurar);
                    if (!LibMessages.MessageBox.YesNo(this, vMsg, ModuleName))
                        return;
                }

                _Worker = new BackgroundWorker();
                _Worker.WorkerSupportsCancellation = true;
                // Any destination other than DropBox, OneDrive, Google Drive or a folder leaves
                // e.Result null, and the completed handler then reports that the download failed.
                _Worker.DoWork += (s, e) => {
                    if (this.RespaldoModel.DestinoAsEnum == eTipoDestinoDeRespaldo.DropBox ||
                        this.RespaldoModel.DestinoAsEnum == eTipoDestinoDeRespaldo.MicrosoftOneDrive ||
                        this.RespaldoModel.DestinoAsEnum == eTipoDestinoDeRespaldo.GoogleDrive) {
                        e.Result = DescargarRespaldoDesdeLaNube(vDestino);
                    } else if (this.RespaldoModel.DestinoAsEnum == eTipoDestinoDeRespaldo.Local) {
                        e.Result = DescargarDesdeUnidadDeRed();
                    }
                };
                // BackgroundWorker raises this through the synchronization context captured at
                // RunWorkerAsync, so when it is started from the UI thread, the message boxes and
                // the restore run there.
                _Worker.RunWorkerCompleted += (s, e) => {
                    // e.Result may be read only when there is no e.Error: after a failure it
                    // throws.
                    if (e.Error != null) {
                        LibMessages.RaiseError.ShowError(e.Error, ModuleName);
                    } else if (LibString.IsNullOrEmpty(RespaldoDescargado = e.Result as string, true)) {
                        if (Destino == eTipoDestinoDeRespaldo.Local) {
                            LibMessages.MessageBox.Alert(this, "El archivo de respaldo ya no existe en la unidad de red.", ModuleName);
                        } else {
                            LibMessages.MessageBox.Alert(this, "No se pudo descargar el archivo de respaldo.", ModuleName);
                        }
                    } else {
                        RestaurarRespaldo(RespaldoDescargado);
                    }

                    // Reset after every branch, including after the synchronous restore, so the
                    // busy state lasts until the whole operation ends.
                    IsDownloading = false;
                };

                // Raised before the worker starts, so the view shows the busy state for the whole
                // download.
                IsDownloading = true;
                _Worker.RunWorkerAsync();
            } catch (AccessViolationException) {
                // Rethrown rather than shown in a message box; every other exception is reported
                // with ShowError.
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx);
            }

        }

        /// <summary>
        /// A missing file returns false with an empty valError, so RestaurarRespaldo shows no error
        /// for it. The last flag passed is true when restoring under the original name.
        /// </summary>
        private bool Restaurar(string valBackupPath, out string valError) {
            valError = string.Empty;

            if(!LibIO.FileExists(valBackupPath))
                return false;

            return new clsBackupManagerProcess().ExecuteRestaurarRespaldo(
                valBackupPath, ServidorDestino, BaseDeDatos,
                NombreParaRestaurar, !RestaurarConOtroNombre, ref valError
            );
        }

        private LibRibbonButtonData RestaurarRibbonButton() {
            LibRibbonButtonData vRibbonButton = new LibRibbonButtonData();
            vRibbonButton.Label = "Restaurar";
            vRibbonButton.LargeImage = new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_cloud_download_blue.png", UriKind.Relative);
            vRibbonButton.Command = RestaurarCommand;
            return vRibbonButton;
        }

        /// <summary>
        /// Turning the option off resets the target name to the backup name up to its last
        /// underscore, so "Nomina_A1" gives "Nomina". Turning it on leaves the current name for the
        /// user to edit.
        /// </summary>
        private void OnRestaurarConOtroNombreChanged() {
            if (!RestaurarConOtroNombre && !LibString.IsNullOrEmpty(NombreDelRespaldo, true)) {
                int vLastIdxDelGuionBajo = NombreDelRespaldo.LastIndexOf("_");
                NombreParaRestaurar = LibString.SubString(NombreDelRespaldo, 0, vLastIdxDelGuionBajo);
            }
        }

        /// <summary>
        /// Returns the path of a copy of Locacion placed in RutaLocalDeDescarga, overwriting any
        /// earlier copy. The result is empty if the source is gone or the copy fails, and the
        /// completed handler reports that as missing on the network drive.
        /// </summary>
        private string DescargarDesdeUnidadDeRed() {
            string vDownloadedPath = string.Empty;

            if (LibIO.FileExists(Locacion)) {
                if (!LibIO.DirExists(RutaLocalDeDescarga)) {
                    LibIO.CreateDir(RutaLocalDeDescarga);
                }

                string vDestPath = System.IO.Path.Combine(RutaLocalDeDescarga, System.IO.Path.GetFileName(Locacion));
                if (LibFile.CopyFile(Locacion, vDestPath, true)) {
                    vDownloadedPath = vDestPath;
                }
            }

            return vDownloadedPath;
        }

        /// <summary>
        /// Runs on the worker thread. It sends a download request for this backup's name, then
        /// spins until the callback clears vContinueDownloading or OnClosing requests cancellation.
        /// vResult is shared with the callback and is set only when no cancellation is pending.
        /// </summary>
        private string DescargarRespaldoDesdeLaNube(DestinoDeRespaldo valDestino) {
            string vResult = string.Empty;
            var vMessage = new LibBusinessProcessMessage() {
                Content = new RequestRespaldoMessage(valDestino, RespaldoModel.NombreDelRespaldo)
            };
            bool vContinueDownloading = true;
            vMessage.Callback = () => {
                vContinueDownloading = false;
                if (_Worker.CancellationPending)
                    return;

                vResult = vMessage.Result as string;
            };
            LibBusinessProcess.Call("DescargarRespaldoDesdeLaNube", vMessage);

            while (vContinueDownloading && !_Worker.CancellationPending) ;

            // After a cancellation the dialog is closing, so nothing is handed back.
            return vResult;
        }

        /// <summary>
        /// On success it shows a confirmation, sets DialogResult to true and asks the view to
        /// close. On failure it shows the error text only when one was returned.
        /// </summary>
        private void RestaurarRespaldo(string valFilePath) {
            if (LibString.IsNullOrEmpty(valFilePath, true))
                return;

            string vErrorMessage = string.Empty;
            if (Restaurar(valFilePath, out vErrorMessage)) {
                LibMessages.MessageBox.Information(this, "El respaldo ha sido restaurado con éxito.", ModuleName);
                DialogResult = true;
                RaiseRequestCloseEvent();
            } else if (!LibString.IsNullOrEmpty(vErrorMessage)) {
                LibMessages.MessageBox.Error(this, vErrorMessage, ModuleName);
            }
        }

        /// <summary>
        /// Cancelling lets the cloud wait loop exit, and the dialog closes without waiting for the
        /// download.
        /// </summary>
        public override bool OnClosing() {
            if (_Worker != null && _Worker.IsBusy)
                _Worker.CancelAsync();
            return base.OnClosing();
        }

        /// <summary>
        /// Advanced options show only when the DEVQABACKDOOR app setting is present and
        /// LibConvert.SNToBool accepts it as true; a missing or empty key gives false.
        /// </summary>
        private static bool IsActiveParameterDevQABackdoor() {
            bool vIsActive = false;
            string vActiveParameter = LibAppSettings.ReadAppSettingsKey("DEVQABACKDOOR");
            if (!LibString.IsNullOrEmpty(vActiveParameter))
                vIsActive = LibConvert.SNToBool(vActiveParameter);

            return vIsActive;
        }
    }
}
