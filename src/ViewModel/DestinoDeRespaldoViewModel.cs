/*
 * Drives the edit form for one backup destination record: it wraps a DestinoDeRespaldo model and
 * exposes its type, location, authorization key and optional saved credentials to the view.
 * Changing the destination type re-raises the labels, icon, visibility flags and ribbon button
 * caption, and resets the location and credential fields. A connection test either writes a
 * throw-away file into a local or network folder, or passes the model to the
 * AutorizarServicioEnLaNube business process. That process's callback stores the returned key, may
 * post the credentials to a remote account service, and saves the record when it already exists.
 * Validation methods named in LibCustomValidation attributes require a location, an email for
 * cloud types, a key and matching passwords.
 */
using System;
using System.Collections.Generic;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using System.Linq.Expressions;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Validation;
using System.ComponentModel.DataAnnotations;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.Catching;
using Cyretra.Backup.Brl.MiBackup;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using LibCyretra.Aos.Brl;
using System.Linq;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.Cnf;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class DestinoDeRespaldoViewModel : LibInputViewModel<Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo> {
        #region Constantes Property Names

        public const string TipoPropertyName = "Tipo";
        public const string LocacionPropertyName = "Locacion";
        public const string KeyHashPropertyName = "KeyHash";
        public const string ConectarLabelPropertyName = "ConectarLabel";
        public const string IconoDelDestinoPropertyName = "IconoDelDestino";
        public const string LocacionLabelPropertyName = "LocacionLabel";
        public const string ConexionValidadPropertyName = "ConexionValidad";
        /// <summary>
        /// User-facing status texts written into ConexionMessage after a connection test or an
        /// authorization callback; they are not property names.
        /// </summary>
        public const string ConexionValidadMessage = "Conexión exitosa";
        public const string ConexionInvalidadMessage = "Error de conexión";
        public const string ConexionMessagePropertyName = "ConexionMessage";
        public const string EsVisibleEscogerRutadeRedPropertyName = "EsVisibleEscogerRutadeRed";
        public const string IsReadOnlyLocacionPropertyName = "IsReadOnlyLocacion";
        public const string SeleccionadoPropertyName = "Seleccionado";
        public const string TotalRespaldosPropertyName = "TotalRespaldos";
        public const string EspacioDisponiblePropertyName = "EspacioDisponible";
        public const string GuardarCredencialesPropertyName = "GuardarCredenciales";
        public const string ClavePropertyName = "Clave";
        public const string ConfirmarClavePropertyName = "ConfirmarClave";
        public const string EsVisibleIngresarClaveName = "EsVisibleIngresarClave";
        public const string EsVisibleGuardarCredencialesName = "EsVisibleGuardarCredenciales";

        #endregion //Constantes Property Names
        #region Variables

        /// <summary>
        /// Backing fields for state that lives only in the view model and is never written to the
        /// model, so changing them does not set IsDirty.
        /// </summary>
        bool _ConexionValidad;
        string _ConexionMessage;
        bool _Seleccionado;
        long _TotalRespaldos;
        long _EspacioDisponible;

        #endregion //Variables
        #region Propiedades

        public override string ModuleName {
            get { return "Destino del Respaldo"; }
        }

        /// <summary>
        /// Writes straight through to the model without setting IsDirty or raising a notification.
        /// AutorizarServicioEnLaNube uses a value above zero to decide that the record already
        /// exists and can be updated.
        /// </summary>
        public int Consecutivo {
            get { return Model.Consecutivo; }
            set {
                if (Model.Consecutivo != value) {
                    Model.Consecutivo = value;
                }
            }
        }

        [LibGridColum("Tipo", eGridColumType.Text, PrintingMemberPath = "TipoStr", Width = 150)]
        public eTipoDestinoDeRespaldo Tipo {
            get { return Model.TipoAsEnum; }
            set {
                if (Model.TipoAsEnum != value) {
                    Model.TipoAsEnum = value;
                    IsDirty = true;
                    RaisePropertyChanged(TipoPropertyName);
                    RaisePropertyChanged(ConectarLabelPropertyName);
                    RaisePropertyChanged(IconoDelDestinoPropertyName);
                    RaisePropertyChanged(LocacionLabelPropertyName);
                    RaisePropertyChanged(LocacionPropertyName);
                    RaisePropertyChanged(EsVisibleEscogerRutadeRedPropertyName);
                    RaisePropertyChanged(IsReadOnlyLocacionPropertyName);
                    RaisePropertyChanged(() => LocacionHeight);
                    RaisePropertyChanged(GuardarCredencialesPropertyName);
                    RaisePropertyChanged(EsVisibleGuardarCredencialesName);
                    OnTipoChanged();
                }
            }
        }

        [LibCustomValidation("LocacionValidation")]
        [LibGridColum("Locación", Width = 400)]
        public string Locacion {
            get { return Model.Locacion; }
            set {
                // Raising RequiereAutorizacion and refreshing ProbarConexionCommand keeps the
                // authorize state and the test button in step with the edited location. For cloud
                // types CanExecuteProbarConexionCommand checks this value as an email.
                if (Model.Locacion != value) {
                    Model.Locacion = value;
                    IsDirty = true;
                    RaisePropertyChanged(LocacionPropertyName);
                    RaisePropertyChanged(() => RequiereAutorizacion);
                    this.ProbarConexionCommand.RaiseCanExecuteChanged();
                }
            }
        }

        [LibCustomValidation("KeyHashValidation")]
        public string KeyHash {
            get { return Model.KeyHash; }
            set {
                if (Model.KeyHash != value) {
                    Model.KeyHash = value;
                    IsDirty = true;
                    RaisePropertyChanged(KeyHashPropertyName);
                    RaisePropertyChanged(() => RequiereAutorizacion);
                }
            }
        }

        public Uri IconoDelDestino {
            // Pack URIs relative to this assembly's Images folder. Types without a case get null,
            // so the view shows no icon.
            get {
                switch (Tipo) {
                    case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                        return new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/fa_onedrive_blue.png", UriKind.Relative);
                    case eTipoDestinoDeRespaldo.GoogleDrive:
                        return new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/fa_googledrive_blue.png", UriKind.Relative);
                    case eTipoDestinoDeRespaldo.DropBox:
                        return new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/fa_dropbox_blue.png", UriKind.Relative);
                    case eTipoDestinoDeRespaldo.FTP:
                        return new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/fa_ftp_blue.png", UriKind.Relative);
                    case eTipoDestinoDeRespaldo.Local:
                        return new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/fa_folder_blue.png", UriKind.Relative);
                    default:
                        return null;
                }
            }
        }

        public string ConectarLabel {
            // Caption of the connect button, reused by ProbarConexionRibbonButton and refreshed on
            // the ribbon by OnTipoChanged. For example, GoogleDrive gives "Autorizar" and Local
            // gives "Probar".
            get {
                switch (Tipo) {
                    case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                    case eTipoDestinoDeRespaldo.GoogleDrive:
                    case eTipoDestinoDeRespaldo.DropBox:
                        return "Autorizar";
                    case eTipoDestinoDeRespaldo.FTP:
                        return "Conectar";
                    case eTipoDestinoDeRespaldo.Local:
                        return "Probar";
                    default:
                        return "Conectar";
                }
            }
        }

        public string LocacionLabel {
            // Caption of the location field, which also names the field in LocacionValidation's
            // "required" message. For example, cloud types get "El campo Email es requerido.".
            get {
                switch (Tipo) {
                    case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                    case eTipoDestinoDeRespaldo.GoogleDrive:
                    case eTipoDestinoDeRespaldo.DropBox:
                        return "Email";
                    case eTipoDestinoDeRespaldo.FTP:
                        return "Servidor";
                    case eTipoDestinoDeRespaldo.Local:
                        return "Ruta";
                    default:
                        return "Ruta";
                }
            }
        }

        public bool ConexionValidad {
            get {
                return _ConexionValidad;
            }
            set {
                if (_ConexionValidad != value) {
                    _ConexionValidad = value;
                    RaisePropertyChanged(ConexionValidadPropertyName);
                }
            }
        }

        public string ConexionMessage {
            get {
                return _ConexionMessage;
            }
            set {
                if (_ConexionMessage != value) {
                    _ConexionMessage = value;
                    RaisePropertyChanged(ConexionMessagePropertyName);
                }
            }
        }

        public int LocacionHeight {
            // Local destinations get the taller field; every other type gets the single-line
            // height.
            get {
                if (Tipo == eTipoDestinoDeRespaldo.Local) {
                    return 69;
                } else {
                    return 23;
                }
            }
        }

        public eTipoDestinoDeRespaldo[] ArrayTipoDestinoDeRespaldo {
            // Only OneDrive, Google Drive and Local are offered for selection, even though other
            // members of the switch statements handle DropBox and FTP.
            get {
                return new List<eTipoDestinoDeRespaldo>() {
                eTipoDestinoDeRespaldo.MicrosoftOneDrive,
                eTipoDestinoDeRespaldo.GoogleDrive,
                eTipoDestinoDeRespaldo.Local,
            }.ToArray();
            }
        }

        public bool EsVisibleEscogerRutadeRed {
            // The folder-browse button is shown only for Local, which pairs with
            // IsReadOnlyLocacion making the Local path field read-only, so that path is chosen
            // through EscogerRutadeRedCommand.
            get { return (Tipo == eTipoDestinoDeRespaldo.Local); }
        }

        public bool IsReadOnlyLocacion {
            get {
                if (this.IsReadOnly) {
                    return true;
                } else {
                    return (Tipo == eTipoDestinoDeRespaldo.Local);
                }
            }
        }

        [LibGridColum("Status")]
        public string Status {
            get {
                switch (Tipo) {
                    case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                    case eTipoDestinoDeRespaldo.GoogleDrive:
                    case eTipoDestinoDeRespaldo.DropBox:
                        if (this.EstaAutorizado) {
                            return "Autorizado";
                        } else {
                            return "Requiere autorización";
                        }
                    case eTipoDestinoDeRespaldo.FTP:
                        return string.Empty;
                    case eTipoDestinoDeRespaldo.Local:
                        if (ProbarConexionUnidadDeRed()) {
                            return "Conectado";
                        } else {
                            return "Desconectado";
                        }
                    default:
                        return string.Empty;
                }
            }
        }

        public bool EstaAutorizado {
            // True when KeyHash has content; cloud status, LocacionValidation and the authorize
            // flow all rely on this check.
            get {
                return !LibString.IsNullOrEmpty(this.KeyHash, true);
            }
        }

        public bool Seleccionado {
            get {
                return _Seleccionado;
            }
            set {
                if (_Seleccionado != value) {
                    _Seleccionado = value;
                    RaisePropertyChanged(SeleccionadoPropertyName);
                }
            }
        }

        [LibGridColum("En uso", eGridColumType.Boolean, Width = 50)]
        public bool EnUso {
            get {
                return ElDestinoEstaEnUso();
            }
        }

        public RelayCommand ProbarConexionCommand {
            get;
            private set;
        }

        public RelayCommand EscogerRutadeRedCommand {
            get;
            private set;
        }

        public long TotalRespaldos {
            get {
                return _TotalRespaldos;
            }
            set {
                if (_TotalRespaldos != value) {
                    _TotalRespaldos = value;
                    RaisePropertyChanged(TotalRespaldosPropertyName);
                }
            }
        }

        public long EspacioDisponible {
            get {
                return _EspacioDisponible;
            }
            set {
                if (_EspacioDisponible != value) {
                    _EspacioDisponible = value;
                    RaisePropertyChanged(EspacioDisponiblePropertyName);
                    RaisePropertyChanged(() => EspacioDisponibleStr);
                }
            }
        }

        public string EspacioDisponibleStr {
            get {
                return FormatBytes(EspacioDisponible);
            }
        }

        public bool RequiereAutorizacion {
            // Local and FTP need authorization while their location is not an existing directory.
            // Cloud types need it while KeyHash is empty. This value is the CanExecute of
            // AutorizarServicioEnLaNubeCommand.
            get {
                if (Tipo == eTipoDestinoDeRespaldo.Local || Tipo == eTipoDestinoDeRespaldo.FTP) {
                    return !LibIO.DirExists(Locacion);
                } else {
                    return LibString.IsNullOrEmpty(KeyHash);
                }
            }
        }

        public bool GuardarCredenciales {
            // Toggling this shows or hides the password fields through EsVisibleIngresarClave. It
            // also changes whether EsValidaConfiguracionCuenta demands a password, which is why
            // the test command is refreshed.
            get { return Model.GuardarCredencialesAsBool; }
            set {
                if (Model.GuardarCredencialesAsBool != value) {
                    Model.GuardarCredencialesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(GuardarCredencialesPropertyName);
                    RaisePropertyChanged(EsVisibleIngresarClaveName);
                    RaisePropertyChanged(() => RequiereAutorizacion);
                    this.ProbarConexionCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string Cuenta {
            // Like Consecutivo, this writes through without marking the record dirty or notifying
            // the view.
            get { return Model.Cuenta; }
            set {
                if (Model.Cuenta != value) {
                    Model.Cuenta = value;
                }
            }
        }

        [LibCustomValidation("ClaveValidation")]
        public string Clave {
            // Changes to either password field re-evaluate ProbarConexionCommand, because for
            // cloud types the button is enabled only when the two fields match.
            get { return Model.Clave; }
            set {
                if (Model.Clave != value) {
                    Model.Clave = value;
                    IsDirty = true;
                    RaisePropertyChanged(ClavePropertyName);
                    RaisePropertyChanged(() => RequiereAutorizacion);
                    this.ProbarConexionCommand.RaiseCanExecuteChanged();
                }
            }
        }

        [LibCustomValidation("ConfirmarClaveValidation")]
        public string ConfirmarClave {
            get { return Model.ConfirmarClave; }
            set {
                if (Model.ConfirmarClave != value) {
                    Model.ConfirmarClave = value;
                    IsDirty = true;
                    RaisePropertyChanged(ConfirmarClavePropertyName);
                    RaisePropertyChanged(() => RequiereAutorizacion);
                    this.ProbarConexionCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool EsVisibleIngresarClave {
            get { return GuardarCredenciales; }
        }

        public bool EsVisibleGuardarCredenciales {
            // Local destinations never offer credential saving.
            // InicializarValoresConfiguracionCuenta also clears the credentials when the type
            // switches to a non-cloud one.
            get { return Tipo != eTipoDestinoDeRespaldo.Local; }
        }

        public RelayCommand AutorizarServicioEnLaNubeCommand {
            get;
            private set;
        }



        #endregion //Propiedades
        #region Constructores

        /// <summary>
        /// A new, empty model always opens in insert mode.
        /// </summary>
        public DestinoDeRespaldoViewModel(): this(new Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo(), eAccionSR.Insertar) {
        } //DestinoDeRespaldoViewModel

        public DestinoDeRespaldoViewModel(Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo initModel, eAccionSR initAction): base(initModel, initAction) {
            // Focus starts on the type selector, because choosing a type resets the fields that
            // follow it. The form closes after the save action completes.
            DefaultFocusedPropertyName = TipoPropertyName;
            CloseOnActionComplete = true;
        } //DestinoDeRespaldoViewModel

        #endregion //Constructores
        #region Metodos Generados

        protected override void InitializeLookAndFeel(Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo valModel) {
            base.InitializeLookAndFeel(valModel);
        } //InitializeLookAndFeel

        public override void InitializeViewModel(eAccionSR valAction, string valCustomAction) {
            // The ribbon is built after base initialization, so Action already holds the mode that
            // InitializeRibbon checks.
            base.InitializeViewModel(valAction, valCustomAction);
            InitializeRibbon();
        } //InitializeViewModel

        protected override Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo FindCurrentRecord(Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo valModel) {
            // Reloads the stored record by its Consecutivo through the "DestinoDeRespaldoGET"
            // query. A null input or a query with no rows yields null.
            if (valModel == null) {
                return null;
            }
            LibGpParams vArgs = new LibGpParams();
            vArgs.AddInInteger("Consecutivo", valModel.Consecutivo);
            return BusinessComponent.GetData(
             eProcessMessageType.ProcessWithResult, "DestinoDeRespaldoGET", vArgs.Get()).FirstOrDefault();
        } //FindCurrentRecord

        protected override ILibBusinessComponentWithSearch<IList<Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo>, IList<Cyretra.Backup.Ccl.MiBackup.DestinoDeRespaldo>> GetBusinessComponent() {
            return new clsDestinoDeRespaldoNav();
        } //GetBusinessComponent

        protected override void InitializeCommands() {
            base.InitializeCommands();
            this.ProbarConexionCommand = new RelayCommand(ExecuteProbarConexionCommand, CanExecuteProbarConexionCommand);
            this.EscogerRutadeRedCommand = new RelayCommand(ExecuteEscogerRutadeRedCommand, CanExecuteEscogerRutadeRedCommand);
            this.AutorizarServicioEnLaNubeCommand = new RelayCommand(ExecuteAutorizarServicioEnLaNubeCommand, CanExecuteAutorizarServicioEnLaNubeCommand);
        } //InitializeCommands

        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            // The connect/test button is added only in the editing actions listed here. In every
            // mode the "Modificar" control is then removed from the "Acciones" group.
            if (Action == eAccionSR.Insertar || Action == eAccionSR.Modificar || Action == eAccionSR.AsyGuardarCausadoQueHayan) {
                RibbonData.TabDataCollection[0].GroupDataCollection.Add(ProbarConexionRibbonButton());
            }
            RibbonData.RemoveRibbonControl("Acciones", "Modificar");
        } //InitializeRibbon

        #endregion //Metodos Generados
        #region Metodos

        private bool CanExecuteProbarConexionCommand() {
            // Cloud types need a well-formed email in Locacion, plus a password and matching
            // confirmation when credentials are to be saved. Every other type needs only a
            // non-blank location.
            if (Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || Tipo == eTipoDestinoDeRespaldo.DropBox || Tipo == eTipoDestinoDeRespaldo.GoogleDrive) {
                return EmailValido(Locacion) && EsValidaConfiguracionCuenta();
            } else {
                return !LibString.IsNullOrEmpty(Locacion, true);
            }
        } //CanExecuteProbarConexionCommand

        private void ExecuteProbarConexionCommand() {
            try {
                // DropBox and FTP have no case here, so running the command for them does nothing.
                switch (Tipo) {
                    case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                        AutorizarServicioEnLaNube(eTipoDestinoDeRespaldo.MicrosoftOneDrive);
                        break;
                    case eTipoDestinoDeRespaldo.GoogleDrive:
                        AutorizarServicioEnLaNube(eTipoDestinoDeRespaldo.GoogleDrive);
                        break;
                    case eTipoDestinoDeRespaldo.Local:
                        if (ProbarConexionUnidadDeRed()) {
                            ConexionValidad = true;
                            ConexionMessage = ConexionValidadMessage;
                        } else {
                            ConexionValidad = false;
                            ConexionMessage = ConexionInvalidadMessage;
                        }
                        break;
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx);
            }
        } //ExecuteProbarConexionCommand

        private bool CanExecuteEscogerRutadeRedCommand() {
            return true;
        } //CanExecuteEscogerRutadeRedCommand

        private void ExecuteEscogerRutadeRedCommand() {
            try {
                // The folder chosen in the browser replaces Locacion through its setter, so
                // IsDirty and the command states update as if the user had typed the path.
                Locacion = LibMessages.FolderBrowser.Send(this, "Ruta de destino");
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx);
            }
        } //ExecuteEscogerRutadeRedCommand

        private bool ProbarConexionUnidadDeRed() {
            // Success means a file could be created in Locacion, not just that the path exists.
            return CanReadWriteToNetworkPath(Locacion);
        } //ProbarConexionUnidadDeRed

        private void AutorizarServicioEnLaNube(eTipoDestinoDeRespaldo valDestinoDeRespaldo) {
            // The email is captured now because the callback runs later, after the business
            // process returns. It is sent as correo while the current Locacion goes as cuenta.
            string vCorreo = Locacion;
            LibBusinessProcessMessage vMessage = new LibBusinessProcessMessage();
            vMessage.Content = new RequestDestinoDeRespaldoInfoMessage(this.Model, RequestDestinoDeRespaldoInfoMessage.InfoType.Authorization);
            // When the process returns a non-empty key, it is stored, credentials are optionally
            // posted to the server, and an existing record (Consecutivo above zero) is saved at
            // once. An empty result marks the connection as failed.
            vMessage.Callback = async delegate () {
                KeyHash = vMessage.Result as string;
                if (!LibString.IsNullOrEmpty(KeyHash, true)) {
                    ConexionValidad = true;
                    ConexionMessage = ConexionValidadMessage;
                    if (GuardarCredenciales) {
                        await UpdateBovedaAsync(vCorreo, Locacion, Clave, KeyHash);
                    }
                    if (Consecutivo > 0) {
                        UpdateRecord();
                    }
                } else {
                    ConexionValidad = false;
                    ConexionMessage = ConexionInvalidadMessage;
                }
            };
            LibBusinessProcess.Call("AutorizarServicioEnLaNube", vMessage);
        } //AutorizarServicioEnLaNube

        private LibRibbonGroupData ProbarConexionRibbonButton() {
            // The button's label is taken from ConectarLabel at build time. OnTipoChanged rewrites
            // it when the type changes afterwards.
            LibRibbonGroupData vProbarConexion = new LibRibbonGroupData("");
            vProbarConexion.AddRibbonControlData(new LibRibbonButtonData() {
                Label = ConectarLabel,
                LargeImage = new Uri("/LibCyretra.Aos.UI.WpfRD;component/Images/check.png", UriKind.Relative),
                Command = this.ProbarConexionCommand
            });
            return vProbarConexion;
        } //ProbarConexionRibbonButton

        private void OnTipoChanged() {
            // The guard checks only that a first tab exists, then writes into the first control of
            // that tab's second group. This requires the connect button group to sit at that
            // position.
            if (RibbonData != null && RibbonData.TabDataCollection != null && RibbonData.TabDataCollection.Count > 0) {
                RibbonData.TabDataCollection[0].GroupDataCollection[1].ControlDataCollection[0].Label = ConectarLabel;
                RaisePropertyChanged(() => RibbonData);
            }
            // This runs after the model already holds the new type, so the cloud-type test inside
            // InicializarValoresConfiguracionCuenta sees the new value.
            InicializarValoresConfiguracionCuenta();
        } //OnTipoChanged

        #endregion //Metodos
        #region Validaciones

        private ValidationResult LocacionValidation() {
            ValidationResult vResult = ValidationResult.Success;
            // A blank location always fails. For cloud types a value that is not an email is still
            // accepted once a key exists, so an authorized record whose location was stored in
            // another form passes.
            if (LibString.IsNullOrEmpty(Locacion, true)) {
                vResult = new ValidationResult("El campo " + LocacionLabel + " es requerido.");
            } else if (this.Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || this.Tipo == eTipoDestinoDeRespaldo.GoogleDrive || this.Tipo == eTipoDestinoDeRespaldo.DropBox) {
                if (!EmailValido(Locacion) && !EstaAutorizado) {
                    vResult = new ValidationResult("El valor no es un email válido.");
                }
            }
            return vResult;
        } //LocacionValidation

        private ValidationResult KeyHashValidation() {
            ValidationResult vResult = ValidationResult.Success;
            // Only cloud types require a key. Local and FTP always pass, whatever KeyHash holds.
            if (this.Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || this.Tipo == eTipoDestinoDeRespaldo.GoogleDrive || this.Tipo == eTipoDestinoDeRespaldo.DropBox) {
                if (LibString.IsNullOrEmpty(KeyHash)) {
                    vResult = new ValidationResult("Por favor autorice el acceso de Mi-BackÚp a su cuenta " + this.Tipo.GetDescription());
                }
            }
            return vResult;
        } //KeyHashValidation

        private bool EmailValido(string valEmail) {
            bool vResult = false;
            if (!LibString.IsNullOrEmpty(valEmail)) {
                string vPattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
                if (Regex.IsMatch(valEmail, vPattern)) {
                    vResult = true;
                }
            }
            return vResult;
        } //EmailValido

        /// <summary>
        /// Static helper, also used by Status and ProbarConexionUnidadDeRed. It succeeds only if
        /// the directory exists and a randomly named file can be created in it; DeleteOnClose
        /// removes that file when the using block disposes the stream. Any exception, including
        /// access denied, yields false.
        /// </summary>
        public static bool CanReadWriteToNetworkPath(string valPath) {
            bool vResult = false;
            try {
                if (LibIO.DirExists(valPath)) {
                    string vPath = Path.Combine(valPath, Path.GetRandomFileName());
                    using (File.Create(vPath, 1, FileOptions.DeleteOnClose)) { }
                    vResult = true;
                }
            } catch (Exception) {
            }
            return vResult;
        } //CanReadWriteToNetworkPath

        private bool CanExecuteAutorizarServicioEnLaNubeCommand() {
            // The authorize button is enabled only while RequiereAutorizacion holds, so it is
            // disabled once a key exists or a Local path already exists.
            return RequiereAutorizacion;
        } //CanExecuteAutorizarServicioEnLaNubeCommand

        private void ExecuteAutorizarServicioEnLaNubeCommand() {
            try {
                if (Tipo == eTipoDestinoDeRespaldo.GoogleDrive || Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive) {
                    AutorizarServicioEnLaNube(Tipo);
                } else if (Tipo == eTipoDestinoDeRespaldo.Local) {
                    ExecuteEscogerRutadeRedCommand();
                    UpdateRecord();
                } 
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx);
            }
        } //ExecuteAutorizarServicioEnLaNubeCommand
        
        /// <summary>
        /// Asks the business process for usage data. The callback expects an XElement whose child
        /// element names equal the TotalRespaldos and EspacioDisponible property-name constants,
        /// and an empty or missing result leaves both values unchanged.
        /// </summary>
        public void ObtenerInformacion() {
            LibBusinessProcessMessage vMessage = new LibBusinessProcessMessage();
            vMessage.Content = new RequestDestinoDeRespaldoInfoMessage(this.Model, RequestDestinoDeRespaldoInfoMessage.InfoType.Usage);
            vMessage.Callback = delegate () {
                XElement vContent = vMessage.Result as XElement;
                if (vContent != null && vContent.HasElements) {
                    TotalRespaldos = LibConvert.ToLong(vContent.Element(TotalRespaldosPropertyName).Value);
                    EspacioDisponible = LibConvert.ToLong(vContent.Element(EspacioDisponiblePropertyName).Value);
                }
            };
            LibBusinessProcess.Call("ObtenerInformacionDelServicioEnLaNube", vMessage);
        } //ObtenerInformacion
        
        /// <summary>
        /// Uses powers of 1000. The unit index is floor(log(bytes)/log(1000)); for example 1500000
        /// gives index 2 and "1.5 MB", and 999 gives index 0 and "999 Bytes". Zero or negative
        /// input returns "0 Byte", and any exception keeps that default.
        /// </summary>
        private string FormatBytes(long valBytes) {
            string vResult = "0 Byte";
            try {
                if (valBytes > 0) {
                    int vK = 1000;
                    string[] vSizes = new string[] { "Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                    int i = (int)Math.Floor(Math.Log(valBytes) / Math.Log(vK));
                    vResult = Math.Round(valBytes / Math.Pow(vK, i), 2) + " " + vSizes[i];
                }
            } catch (Exception) {
            }
            return vResult;
        } //FormatBytes

        /// <summary>
        /// Queries by the model's Consecutivo on each call. Errors other than
        /// AccessViolationException are shown and the result stays false.
        /// </summary>
        private bool ElDestinoEstaEnUso() {
            bool vResult = false;
            try {
                vResult = new clsDestinoDeRespaldoNav().DestinoEnUso(this.Model.Consecutivo);
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx);
            }
            return vResult;
        } //ElDestinoEstaEnUso
        
        private bool EsValidaConfiguracionCuenta() {
            // True when credentials are not being saved. Otherwise the password must be non-empty
            // and equal to its confirmation according to LibString.S1IsEqualToS2.
            bool vResult = true;
            if (GuardarCredenciales) {
                if (LibString.IsNullOrEmpty(Clave)) {
                    vResult = false;
                } else if (!LibString.S1IsEqualToS2(Clave, ConfirmarClave)) {
                    vResult = false;
                }
            }
            return vResult;
        } //EsValidaConfiguracionCuenta

        private void InicializarValoresConfiguracionCuenta() {
            // Credential fields survive a switch between cloud types but are cleared for any other
            // type. Locacion and the status message are always cleared, so a location entered for
            // one type never carries over.
            if (!this.EstoyConfigurandoDiscoVirtual()) {
                Clave = string.Empty;
                ConfirmarClave = string.Empty;
                GuardarCredenciales = false;
            }
            ConexionMessage = string.Empty;
            Locacion = string.Empty;
        } //InicializarValoresConfiguracionCuenta

        private bool EstoyConfigurandoDiscoVirtual() {
            return this.Tipo == eTipoDestinoDeRespaldo.MicrosoftOneDrive || this.Tipo == eTipoDestinoDeRespaldo.DropBox || this.Tipo == eTipoDestinoDeRespaldo.GoogleDrive;
        } //EstoyConfigurandoDiscoVirtual

        private ValidationResult ClaveValidation() {
            ValidationResult vResult = ValidationResult.Success;
            // Only cloud types that save credentials require the password.
            if (this.EstoyConfigurandoDiscoVirtual() && GuardarCredenciales && LibString.IsNullOrEmpty(Clave, true)) {
                vResult = new ValidationResult("El campo  Clave  es requerido.");
            }
            return vResult;
        } //ClaveValidation

        private ValidationResult ConfirmarClaveValidation() {
            ValidationResult vResult = ValidationResult.Success;
            // Reuses EsValidaConfiguracionCuenta, so an empty password also fails on the
            // confirmation field, not only a mismatch.
            if (!EsValidaConfiguracionCuenta()) {
                vResult = new ValidationResult("No hay coincidencia entre la clave y la confirmacion.");
            }
            return vResult;
        } //ConfirmarClaveValidation

        /// <summary>
        /// Posts a JSON object with id, correo, cuenta, clave and token to
        /// api/account/updateboveda. The id is read from global values under
        /// "MiBackupStts"/"UserId". The response is not inspected and every exception inside the
        /// try is discarded, so callers cannot tell whether the update happened.
        /// </summary>
        public static async Task UpdateBovedaAsync(string valCorreo, string valCuenta, string valClave, string valToken) {
            string vServidor = GetServerUrl();
            try {
                string vId = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("MiBackupStts", "UserId");
                using (HttpClient vClient = new HttpClient()) {
                    vClient.BaseAddress = new Uri(vServidor);
                    vClient.DefaultRequestHeaders.Accept.Clear();
                    vClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var vMessage = new HttpRequestMessage(HttpMethod.Post, "api/account/updateboveda");
                    string vJson = JsonConvert.SerializeObject(new { id = vId, correo = valCorreo, cuenta = valCuenta, clave = valClave, token = valToken });
                    vMessage.Content = new StringContent(vJson, Encoding.UTF8, "application/json");
                    await vClient.SendAsync(vMessage);
                }
            } catch (Exception) {
            }
        } //UpdateBovedaAsync

        public static string GetServerUrl() {
            // The app setting wins when it is not blank; otherwise a built-in default address is
            // used.
            string vServerUrl = LibAppSettings.ReadAppSettingsKey("MiBackupServerUrl");
            if (LibString.IsNullOrEmpty(vServerUrl, true)){
                vServerUrl = "https://mibackup.example:60443/miBackupWeb.Portal";
            }
            // HttpClient resolves "api/account/updateboveda" against BaseAddress. Without a
            // trailing slash, the last path segment of the base would be replaced instead of
            // extended.
            if (!vServerUrl.EndsWith("/")) {
                vServerUrl += "/";
            }
            return vServerUrl;
        } //GetServerUrl

        #endregion //Validaciones
        #region Interfaz

        public bool IsEnabled {
            // Fields bound to this can be edited only while inserting a new destination.
            get { return Action == eAccionSR.Insertar; }
        }

        #endregion //Interfaz

    } //class DestinoDeRespaldoViewModel
} //namespace Cyretra.Backup.Uil.MiBackup.ViewModel
