/*
 * Drives the backup dashboard. ActualizarDashboard loads the latest backups and the destinations,
 * then derives a status from them and from the cloud upload log. It then counts successes and
 * failures for the selected period and fetches news over HTTP, awaiting each step in that order
 * because ActualizarStatus reads the Destinos that the previous step sets. Most steps run on
 * worker threads through Task.Run and assign bindable properties from there. A ribbon button
 * starts the scheduled backup through a business-process call. Progress messages registered in the
 * constructor drive the progress-bar properties on the UI dispatcher, and a busy flag keeps a
 * second run from starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Brl;
using System.Windows;
using System.Threading.Tasks;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Uil.MiBackup;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.DefGen;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class DashboardViewModel : LibGenericViewModel {

        #region Statics
        /// <summary>
        /// Reads the server base address from the app settings key and falls back to a built-in
        /// default when the settings helper reports it empty. It then makes sure the address ends
        /// with a slash. Without that slash, HttpClient would replace the last path segment of the
        /// base address with the relative news path instead of appending the path after it.
        /// </summary>
        public static string GetServerUrl() {
            string url = LibAppSettings.ReadAppSettingsKey("MiBackupServerUrl");
            if (LibString.IsNullOrEmpty(url, true)) {
                url = "https://portal.example:60443/miBackupWeb.Portal";
            }
            if (!url.EndsWith("/")) {
                url = url + "/";
            }
            return url;
        }
        #endregion //Statics

        #region Constants
        /// <summary>
        /// Property-name strings passed to RaisePropertyChanged; bindings must use exactly these
        /// names to receive the notifications.
        /// </summary>
        public const string NoticiasPropertyName = "Noticias";
        public const string DestinosPropertyName = "Destinos";
        public const string UltimosRespaldosPropertyName = "UltimosRespaldos";
        public const string StatusPropertyName = "Status";
        public const string StatusTituloPropertyName = "StatusTitulo";
        public const string StatusIconPropertyName = "StatusIcon";
        public const string IsCheckedDiaPropertyName = "IsCheckedDia";
        public const string IsCheckedSemanaPropertyName = "IsCheckedSemana";
        public const string IsCheckedMesPropertyName = "IsCheckedMes";
        public const string TotalRespaldosExitososPropertyName = "TotalRespaldosExitosos";
        public const string TotalRespaldosFallidosPropertyName = "TotalRespaldosFallidos";
        public const string IsVisibleProgressBarPropertyName = "IsVisibleProgressBar";
        public const string ProgressBarPrimaryMessagePropertyName = "ProgressBarPrimaryMessage";
        public const string ProgressBarSecondaryMessagePropertyName = "ProgressBarSecondaryMessage";
        public const string ProgressBarValuePropertyName = "ProgressBarValue";
        public const string ReportProgressBarIsIndeterminatePropertyName = "ReportProgressBarIsIndeterminate";
        #endregion //Constants

        #region Properties
        private List<NoticiaModel> _Noticias;
        private List<DestinoDeRespaldoViewModel> _Destinos;
        private List<RespaldoViewModel> _UltimosRespaldos;
        private bool _IsCheckedSemana;
        private bool _IsCheckedMes;
        private int _TotalRespaldosExitosos;
        private int _TotalRespaldosFallidos;
        private eStatusDashboard _Status;
        private bool _IsVisibleProgressBar;
        private String _ProgressBarPrimaryMessage;
        private String _ProgressBarSecondaryMessage;
        private Decimal _ProgressBarValue;
        private Boolean _ReportProgressBarIsIndeterminate;
        private Boolean _IsBusy;
        /// <summary>
        /// Guards ActualizarTotales so that recomputations started by the period toggles and by a
        /// dashboard refresh do not interleave their query and the two counter assignments.
        /// </summary>
        private readonly object _LockTotales = new object();


        public override string ModuleName {
            get {
                return "Dashboard";
            }
        }

        public eStatusDashboard Status {
            get { return _Status; }
            set {
                if (_Status != value) {
                    _Status = value;
                    // StatusTitulo and StatusIcon have no backing field and are computed from
                    // Status, so a status change must announce all three names for the view to
                    // refresh the text and the icon.
                    RaisePropertyChanged(StatusPropertyName);
                    RaisePropertyChanged(StatusTituloPropertyName);
                    RaisePropertyChanged(StatusIconPropertyName);
                }
            }
        }

        /// <summary>
        /// Maps each status to the banner text; any value not listed yields an empty string.
        /// </summary>
        public string StatusTitulo {
            get {
                switch (Status) {
                    case eStatusDashboard.OK:
                        return "Sus bases de datos están respaldadas.";
                    case eStatusDashboard.Alerta:
                        return "Mi-BackÚp tiene más de 7 días sin subir respaldos a la nube.";
                    case eStatusDashboard.FaltanDestinos:
                        return "Falta configurar destinos para los respaldos.";
                    case eStatusDashboard.Error:
                        return "Algunas de sus bases de datos no han sido respaldadas.";
                    case eStatusDashboard.FaltaAutorizarDestinos:
                        return "Falta autorizar destinos de respados.";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The three warning-level statuses share one icon, Error has its own, and OK or any
        /// unlisted value gets the check icon; all are pack URIs into this assembly's Images
        /// folder.
        /// </summary>
        public Uri StatusIcon {
            get {
                switch (Status) {
                    case eStatusDashboard.OK:
                        return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_check_white.png", UriKind.Relative);
                    case eStatusDashboard.Alerta:
                    case eStatusDashboard.FaltanDestinos:
                    case eStatusDashboard.FaltaAutorizarDestinos:
                        return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_warning.png", UriKind.Relative);
                    case eStatusDashboard.Error:
                        return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_error.png", UriKind.Relative);
                    default:
                        return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_check_white.png", UriKind.Relative);
                }
            }
        }

        /// <summary>
        /// Day is the initial period, so until another toggle is chosen the totals cover today
        /// only, with both bounds equal to today.
        /// </summary>
        private bool _IsCheckedDia = true;
        public bool IsCheckedDia {
            get { return _IsCheckedDia; }
            set {
                if (_IsCheckedDia != value) {
                    _IsCheckedDia = value;
                    RaisePropertyChanged(IsCheckedDiaPropertyName);
                    // Each period toggle recomputes the totals on a worker thread; a radio switch
                    // flips two flags and so starts two recomputations, run one after the other.
                    System.Threading.Tasks.Task.Run(() => ActualizarTotales());
                }
            }
        }

        public bool IsCheckedSemana {
            get { return _IsCheckedSemana; }
            set {
                if (_IsCheckedSemana != value) {
                    _IsCheckedSemana = value;
                    RaisePropertyChanged(IsCheckedSemanaPropertyName);
                    System.Threading.Tasks.Task.Run(() => ActualizarTotales());
                }
            }
        }

        public bool IsCheckedMes {
            get { return _IsCheckedMes; }
            set {
                if (_IsCheckedMes != value) {
                    _IsCheckedMes = value;
                    RaisePropertyChanged(IsCheckedMesPropertyName);
                    System.Threading.Tasks.Task.Run(() => ActualizarTotales());
                }
            }
        }

        /// <summary>
        /// True both when the list was never loaded (null) and when it loaded empty; the Destinos
        /// setter raises this name so the view updates with the list.
        /// </summary>
        public bool FaltaConfigurarDestinos {
            get {
                return Destinos == null || Destinos.Count == 0;
            }
        }

        /// <summary>
        /// The Noticias setter does not raise this name; ActualizarNoticias raises it explicitly
        /// after its request.
        /// </summary>
        public bool NoHayNoticias {
            get {
                return Noticias == null || Noticias.Count == 0;
            }
        }

        public int TotalRespaldosExitosos {
            get { return _TotalRespaldosExitosos; }
            set {
                if (_TotalRespaldosExitosos != value) {
                    _TotalRespaldosExitosos = value;
                    RaisePropertyChanged(TotalRespaldosExitososPropertyName);
                }
            }
        }

        public int TotalRespaldosFallidos {
            get { return _TotalRespaldosFallidos; }
            set {
                if (_TotalRespaldosFallidos != value) {
                    _TotalRespaldosFallidos = value;
                    RaisePropertyChanged(TotalRespaldosFallidosPropertyName);
                }
            }
        }

        public List<NoticiaModel> Noticias {
            get { return _Noticias; }
            set {
                // Equality here is by reference, so assigning a new list with the same items still
                // notifies, while mutating the current list in place does not.
                if (_Noticias != value) {
                    _Noticias = value;
                    RaisePropertyChanged(NoticiasPropertyName);
                }
            }
        }

        public List<DestinoDeRespaldoViewModel> Destinos {
            get { return _Destinos; }
            set {
                if (_Destinos != value) {
                    _Destinos = value;
                    RaisePropertyChanged(DestinosPropertyName);                    
                    // FaltaConfigurarDestinos is derived from Destinos, so it is raised here
                    // through the expression overload.
                    RaisePropertyChanged(() => FaltaConfigurarDestinos);
                }
            }
        }

        public List<RespaldoViewModel> UltimosRespaldos {
            get { return _UltimosRespaldos; }
            set {
                if (_UltimosRespaldos != value) {
                    _UltimosRespaldos = value;
                    RaisePropertyChanged(UltimosRespaldosPropertyName);
                }
            }
        }

        /// <summary>
        /// The ribbon builders read these properties, so the buttons only get commands if
        /// InitializeCommands has run before InitializeRibbon.
        /// </summary>
        public RelayCommand AgregarDestinoCommand { get; private set; }
        public RelayCommand ActualizarDashboardCommand { get; private set; }
        public RelayCommand EjecutarTareaProgramadaCommand { get; private set; }

        /// <summary>
        /// The progress-bar properties below are written by OnReportProgress and
        /// OnReportProgressCompleted, always inside a dispatcher callback.
        /// </summary>
        public bool IsVisibleProgressBar {
            get { return _IsVisibleProgressBar; }
            set {
                if (_IsVisibleProgressBar != value) {
                    _IsVisibleProgressBar = value;
                    this.RaisePropertyChanged(IsVisibleProgressBarPropertyName);
                }
            }
        }
        public String ProgressBarPrimaryMessage {
            get { return _ProgressBarPrimaryMessage; }
            set {
                if (_ProgressBarPrimaryMessage != value) {
                    _ProgressBarPrimaryMessage = value;
                    this.RaisePropertyChanged(ProgressBarPrimaryMessagePropertyName);
                }
            }
        }
        public String ProgressBarSecondaryMessage {
            get { return _ProgressBarSecondaryMessage; }
            set {
                if (_ProgressBarSecondaryMessage != value) {
                    _ProgressBarSecondaryMessage = value;
                    this.RaisePropertyChanged(ProgressBarSecondaryMessagePropertyName);
                }
            }
        }
        /// <summary>
        /// Filled from the reported PercentProgress cast to decimal, and reset to 0 when progress
        /// completes.
        /// </summary>
        public Decimal ProgressBarValue {
            get { return _ProgressBarValue; }
            set {
                if (_ProgressBarValue != value) {
                    _ProgressBarValue = value;
                    this.RaisePropertyChanged(ProgressBarValuePropertyName);
                }
            }
        }
        public Boolean ReportProgressBarIsIndeterminate {
            get { return _ReportProgressBarIsIndeterminate; }
            set {
                if (_ReportProgressBarIsIndeterminate != value) {
                    _ReportProgressBarIsIndeterminate = value;
                    this.RaisePropertyChanged(ReportProgressBarIsIndeterminatePropertyName);
                }
            }
        }
        /// <summary>
        /// Only cloud destinations (OneDrive, Google Drive, Dropbox) that require authorization
        /// count. Destinos
        /// must not be null here; ActualizarStatus only reads this after FaltaConfigurarDestinos
        /// has ruled that out.
        /// </summary>
        public bool FaltaAutorizarDestinos {
            get {                
                return Destinos.Count(c => c.RequiereAutorizacion && (c.Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || c.Tipo == eTipoDestinoDeRespaldo.DropBox || c.Tipo == eTipoDestinoDeRespaldo.GoogleDrive)) > 0;
            }
        }

        #endregion //Properties

        #region Constructor
        public DashboardViewModel()
            : base() {
            // Subscribes this instance to the application's background-worker progress and
            // completion messages, which feed the two handlers at the end of the class.
            LibMessages.BackgroundWorker.RegisterReportProgress(this, OnReportProgress);
            LibMessages.BackgroundWorker.RegisterReportProgressCompleted(this, OnReportProgressCompleted);
        }

        #endregion //Constructors

        #region Overrides
        protected override void InitializeCommands() {
            base.InitializeCommands();
            AgregarDestinoCommand = new RelayCommand(ExecuteAgregarDestinoCommand);
            ActualizarDashboardCommand = new RelayCommand(ExecuteActualizarDashboardCommand);
            // Only the scheduled-task command has a CanExecute, and that check always returns
            // true; repeated runs are blocked by _IsBusy instead.
            EjecutarTareaProgramadaCommand = new RelayCommand(ExecuteEjecutarTareaProgramadaCommand, CanExecuteEjecutarTareaProgramadaCommand);
        }

        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            // Removes the Salir button from the Acciones group and appends the refresh and backup
            // buttons to the first group of the first tab.
            RibbonData.RemoveRibbonControl("Acciones", "Salir");
            RibbonData.TabDataCollection[0].GroupDataCollection[0].AddRibbonControlData(ActualizarDashboardRibbonButton());
            RibbonData.TabDataCollection[0].GroupDataCollection[0].AddRibbonControlData(EjecutarTareaProgramadaRibbonButton());
        }
        #endregion //Overrides


        #region Public Flow
        /// <summary>
        /// The steps are awaited in sequence because ActualizarStatus reads the Destinos set by
        /// ListarDestinosDeRespaldos; reordering them would compute the status from stale or null
        /// destinations. Any exception other than AccessViolationException is shown to the user and
        /// skips the remaining steps.
        /// </summary>
        public async Task ActualizarDashboard() {
            try {
                await ListarUltimosRespaldos();
                await ListarDestinosDeRespaldos();
                await ActualizarStatus();
                await ActualizarTotales();
                await ActualizarNoticias();
            } catch (AccessViolationException) {
                throw;
            } catch (Exception exc) {
                LibMessages.RaiseError.ShowError(exc);
            }
        }

        private async Task ListarUltimosRespaldos() {
            await System.Threading.Tasks.Task.Run(() => {
                var result = new clsRespaldoNav().ObtenerUltimosRespaldos();
                // A null result leaves the previous list in place instead of clearing it.
                if (result != null) {
                    UltimosRespaldos = result.ConvertAll(i => new RespaldoViewModel(i, eAccionSR.Buscar));
                }
            });
        }

        private async Task ListarDestinosDeRespaldos() {
            await System.Threading.Tasks.Task.Run(() => {
                var result = new clsDestinoDeRespaldoNav().ObtenerDestinosDeRespaldos();
                if (result != null) {
                    Destinos = result.ConvertAll(i => new DestinoDeRespaldoViewModel(i, eAccionSR.Buscar));                   
                    // ObtenerInformacion runs on each item after the list has been published
                    // through the setter, still on the worker thread.
                    Destinos.ForEach(i => i.ObtenerInformacion());
                }
            });
        }

        /// <summary>
        /// Precedence: missing destinations, then unauthorized destinations, then the cloud upload
        /// log. OK remains only when the log has a success, has no failure, and one of its
        /// successes is less than seven days old.
        /// </summary>
        private async Task ActualizarStatus() {
            await System.Threading.Tasks.Task.Run(() => {
                // Status starts at OK and is overwritten by the first matching condition. Because
                // the setter only notifies on a change, a refresh that ends on an earlier non-OK
                // status still raises notifications twice, once for the passing OK and once for
                // the return.
                Status = eStatusDashboard.OK;
                if (FaltaConfigurarDestinos) {
                    Status = eStatusDashboard.FaltanDestinos;
                } else if (FaltaAutorizarDestinos) {
                    Status = eStatusDashboard.FaltaAutorizarDestinos;
                } else {
                    // Worked example: a log with one success dated three days ago and no failures
                    // stays OK. A log whose only success is ten days old gives Alerta. An empty
                    // log has no success and gives Error. A stale success together with a failure
                    // gives Alerta, because that branch is checked first.
                    var bitacora = new clsBitacoraNav().ObtenerUltimosEventosDeRespaldoEnLaNube();
                    var existeExito = bitacora.Any(i => i.ResultadoAsEnum == eResultado.Exito);
                    var existeError = bitacora.Any(i => i.ResultadoAsEnum == eResultado.Fallido);
                    // The alert triggers when the log has successes but none newer than today
                    // minus 7 days.
                    if (existeExito && !bitacora.Any(i => i.ResultadoAsEnum == eResultado.Exito && i.Fecha > System.DateTime.Today.AddDays(-7))) {
                        Status = eStatusDashboard.Alerta;
                    } else if (existeError || !existeExito) {
                        Status = eStatusDashboard.Error;
                    }
                }
            });
        }

        private async Task ActualizarTotales() {
            await System.Threading.Tasks.Task.Run(() => {
                // One recomputation at a time, so the last one reads the flags as they end up.
                lock (_LockTotales) {
                    // Day leaves both bounds at today, Semana moves min back seven days, and Mes
                    // moves it back one calendar month, which .NET clamps to the month's last day
                    // (March 31 gives February 28 or 29). Semana is checked first, so if both
                    // flags are set the week wins. With no flag set, the range is today only.
                    DateTime min = System.DateTime.Today;
                    DateTime max = System.DateTime.Today;
                    if (IsCheckedSemana) {
                        min = System.DateTime.Today.AddDays(-7);
                    } else if (IsCheckedMes) {
                        min = System.DateTime.Today.AddMonths(-1);
                    }

                    // Entries whose result is neither success nor failure are counted in neither
                    // total.
                    var data = new clsBitacoraNav().ObtenerRespaldosDelPeriodo(min, max);
                    TotalRespaldosExitosos = data.Where(i => i.ResultadoAsEnum == eResultado.Exito).Count();
                    TotalRespaldosFallidos = data.Where(i => i.ResultadoAsEnum == eResultado.Fallido).Count();
                }
            });
        }

        private async Task ActualizarNoticias() {
            try {
                using (var client = new HttpClient()) {
                    client.BaseAddress = new Uri(GetServerUrl());
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The relative path is resolved against the base address, which GetServerUrl
                    // has ended with a slash.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "api/mibackup/news");

                    var result = await client.SendAsync(request);

                    // A non-success status leaves Noticias unchanged. Any exception, such as a
                    // failed connection or malformed JSON, is discarded by the empty catch, in
                    // which case NoHayNoticias is not raised.
                    if (result.IsSuccessStatusCode) {
                        Noticias = JsonConvert.DeserializeObject<List<NoticiaModel>>(await result.Content.ReadAsStringAsync());
                    }
                }
                RaisePropertyChanged(() => NoHayNoticias);
            } catch (Exception) {
            }
        }
        #endregion //Public Flow

        #region Execute Commands
        private void ExecuteAgregarDestinoCommand() {
            try {
                // The editor is opened on a new, empty DestinoDeRespaldo in insert mode.
                var viewModel = new DestinoDeRespaldoViewModel(new DestinoDeRespaldo(), eAccionSR.Insertar);
                viewModel.InitializeViewModel(eAccionSR.Insertar);
                if (LibMessages.EditViewModel.ShowEditor(viewModel, true)) {
                    // The dashboard reloads only when the editor reports that it was accepted.
                    ExecuteActualizarDashboardCommand();
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception exc) {
                LibMessages.RaiseError.ShowError(exc);
            }
        }

        /// <summary>
        /// This is async void, so no caller can observe an exception from it; errors are therefore
        /// caught and shown here, including any that escape ActualizarDashboard's own handling.
        /// </summary>
        private async void ExecuteActualizarDashboardCommand() {
            try {                
                await ActualizarDashboard();
            } catch (AccessViolationException) {
                throw;
            } catch (Exception exc) {
                LibMessages.RaiseError.ShowError(exc);
            }
        }
        #endregion //Execute commands

        #region Private

        private LibRibbonControlData ActualizarDashboardRibbonButton() {
            LibRibbonButtonData localButton = new LibRibbonButtonData();
            localButton.Label = "Actualizar";
            localButton.ToolTipTitle = "Actualizar Dashboard";
            localButton.ToolTipDescription = "Actualiza la información del Dashboard.";
            localButton.LargeImage = new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/Refresh.png", UriKind.Relative);
            localButton.Command = ActualizarDashboardCommand;
            return localButton;
        }

        /// <summary>
        /// Unlike the refresh button, this one sets no tooltip.
        /// </summary>
        private LibRibbonControlData EjecutarTareaProgramadaRibbonButton() {
            LibRibbonButtonData localButton = new LibRibbonButtonData();
            localButton.Label = "Respaldar";
            localButton.LargeImage = new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_cloud_upload_white.png", UriKind.Relative);
            localButton.Command = EjecutarTareaProgramadaCommand;
            return localButton;
        }

        private bool CanExecuteEjecutarTareaProgramadaCommand() {
            return true;
        }

        /// <summary>
        /// _IsBusy blocks a second run while one is in progress. It is set only after a scheduled
        /// task is found, and cleared by the completion callback or when the call fails.
        /// </summary>
        private void ExecuteEjecutarTareaProgramadaCommand() {
            if (_IsBusy) {
                LibMessages.MessageBox.Alert(this, "Ya se está ejecutando el respaldo de sus bases de datos, por favor espere.", "Respaldar");
            } else {
                try {
                    // Only the first scheduled task is run. A null or empty list, or a null first
                    // entry, shows the same configuration alert and leaves _IsBusy false.
                    var tareasProgramadas = new clsTareaProgramadaNav().ObtenerTareasProgramadas();
                    if (tareasProgramadas != null && tareasProgramadas.Count > 0) {
                        var tareaProgramada = tareasProgramadas.FirstOrDefault<TareaProgramada>();
                        if (tareaProgramada != null) {
                            _IsBusy = true;
                            LibBusinessProcessMessage message = new LibBusinessProcessMessage() {
                                Content = tareaProgramada,
                                Callback = () => {
                                    // When the business process reports back, the callback resets
                                    // the progress bar and clears _IsBusy.
                                    OnReportProgressCompleted(null);
                                    _IsBusy = false;
                                }
                            };
                            LibBusinessProcess.Call("EjecutarTareaProgramada", message);
                        } else {
                            LibMessages.MessageBox.Alert(this, "Por favor, complete la configuración necesaria para realizar el respaldo.", "Respaldar");
                        }
                    } else {
                        LibMessages.MessageBox.Alert(this, "Por favor, complete la configuración necesaria para realizar el respaldo.", "Respaldar");
                    }
                    // The return inside try still runs finally, so OnReportProgressCompleted(null)
                    // executes on every exit from the try, including right after the
                    // business-process call starts.
                    return;
                } catch (AccessViolationException) {
                    throw;
                } catch (Exception exc) {
                    // On this failure path _IsBusy is cleared directly, because the completion
                    // callback will never be invoked.
                    _IsBusy = false;
                    LibMessages.RaiseError.ShowError(exc);
                } finally {
                    OnReportProgressCompleted(null);
                }
            }
        }

        private void OnReportProgress(LibReportProgressEventArgs valArgs) {
            // Progress messages can arrive off the UI thread, so the bound properties are updated
            // through BeginInvoke on the application dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                IsVisibleProgressBar = true;
                ReportProgressBarIsIndeterminate = valArgs.IsIndeterminate;
                ProgressBarValue = (Decimal)valArgs.PercentProgress;
                ProgressBarPrimaryMessage = valArgs.PrimaryMessage;
                ProgressBarSecondaryMessage = valArgs.SecondaryMessage;
            }));
        }

        /// <summary>
        /// Called with null from the command's own paths and with event args from the registered
        /// completion message; only the latter can show the success box.
        /// </summary>
        private void OnReportProgressCompleted(LibProgressCompletedEventArgs valArgs) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                IsVisibleProgressBar = false;
                ReportProgressBarIsIndeterminate = false;
                ProgressBarValue = 0;
                ProgressBarPrimaryMessage = string.Empty;
                ProgressBarSecondaryMessage = string.Empty;
            }));
            // Only a Result string equal to the fixed success text shows the information box and
            // clears _IsBusy; null args or any other result just reset the bar.
            if (valArgs != null && LibString.S1IsEqualToS2(valArgs.Result as string, "Respaldos subidos a la nube con éxito.")) {
                LibMessages.MessageBox.Information(this, "Respaldos subidos a la nube con éxito.", "Respaldar");
                _IsBusy = false;
            }
        }
        #endregion //Private

    } //End of class DashboardViewModel

} //End of namespace Cyretra.Backup.Uil.MiBackup.ViewModel
