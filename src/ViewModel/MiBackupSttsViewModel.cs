/*
 * Edit form for the backup settings record. Most properties forward to Model, set IsDirty and
 * raise change notification, and the RaisePropertyChanged override also re-queries the save
 * command. Changing the tax ID, or opening the form, starts a background web lookup that fills the
 * customer label and product list. Saving copies the stored timestamp into the model before the
 * base save, and afterwards sends a Cliente message built from the tax ID, country and
 * notification contacts. Tax ID validation depends on the country and on the
 * DISABLEIDFISCALVALIDATE app setting.
 */
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UI.Mvvm.Validation;
using LibCyretra.Web.ServicesClients;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class MiBackupSttsViewModel : LibInputViewModel<MiBackupStts> {
        #region Constructores

        /// <summary>
        /// A parameterless construction starts in insert mode on a new, empty record.
        /// </summary>
        public MiBackupSttsViewModel()
            : this(new MiBackupStts(), eAccionSR.Insertar) {
        }

        /// <summary>
        /// Focus starts on the tax ID field, and CloseOnActionComplete makes the form close once
        /// the save action completes.
        /// </summary>
        public MiBackupSttsViewModel(MiBackupStts initModel, eAccionSR initAction)
            : base(initModel, initAction) {
            DefaultFocusedPropertyName = IdFiscalDelClientePropertyName;
            CloseOnActionComplete = true;
        }
        #endregion //Constructores

        #region Propiedades
        public const string RutaLocalDeRespaldoPropertyName = "RutaLocalDeRespaldo";
        public const string BorrarRespaldosViejosPropertyName = "BorrarRespaldosViejos";
        public const string IdFiscalDelClientePropertyName = "IdFiscalDelCliente";
        public const string EnviarNotificacionesPropertyName = "EnviarNotificaciones";
        public const string EmailParaNotificacionesPropertyName = "EmailParaNotificaciones";
        public const string TelefonoParaNotificacionesPropertyName = "TelefonoParaNotificaciones";
        public const string NombreOperadorPropertyName = "NombreOperador";
        public const string FechaUltimaModificacionPropertyName = "FechaUltimaModificacion";
        public const string ClienteCyretraLabelPropertyName = "ClienteCyretraLabel";
        public const string IsVisibleProductInfoPropertyName = "IsVisibleProductInfo";
        public const string ProductListPropertyName = "ProductList";
        public const string EsClienteCyretraPropertyName = "EsClienteCyretra";
        /// <summary>
        /// The two labels are what the customer lookup places in ClienteCyretraLabel.
        /// </summary>
        public const string NoEsClienteCyretraLabel = "No es cliente Gálac";
        public const string EsClienteCyretraLabel = "Es cliente Gálac";


        /// <summary>
        /// These fields hold lookup results only, not Model data, so their setters leave IsDirty
        /// alone.
        /// </summary>
        private string _ClienteCyretraLabel;
        private bool _IsVisibleProductInfo;
        private string _ProductList;
        private bool _EsClienteCyretra = false;

        public override string ModuleName {
            get {
                return "Configuración";
            }
        }

        /// <summary>
        /// Unlike the other setters, changing Secuencial neither marks the form dirty nor raises a
        /// notification.
        /// </summary>
        public int Secuencial {
            get {
                return Model.Secuencial;
            }
            set {
                if (Model.Secuencial != value) {
                    Model.Secuencial = value;
                }
            }
        }

        /// <summary>
        /// The pattern requires a drive letter, colon and backslash, followed by segments without
        /// &lt;&gt;:\|?* and with no space or dot before a backslash; "C:\Respaldos" and "C:\"
        /// pass, "\\servidor\carpeta" fails.
        /// </summary>
        [LibRequired(ErrorMessage = "El campo Ruta local de respaldo es requerido.")]
        [RegularExpression(@"^[a-zA-Z]:\\(((?![<>:\\|?*]).)+((?<![ .])\\)?)*$")]
        public string RutaLocalDeRespaldo {
            get {
                return Model.RutaLocalDeRespaldo;
            }
            set {
                if (Model.RutaLocalDeRespaldo != value) {
                    Model.RutaLocalDeRespaldo = value;
                    IsDirty = true;
                    RaisePropertyChanged(RutaLocalDeRespaldoPropertyName);
                }
            }
        }

        public bool BorrarRespaldosViejos {
            get {
                return Model.BorrarRespaldosViejosAsBool;
            }
            set {
                if (Model.BorrarRespaldosViejosAsBool != value) {
                    Model.BorrarRespaldosViejosAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(BorrarRespaldosViejosPropertyName);
                }
            }
        }

        [LibCustomValidation("IsValidIdFiscalDelCliente")]
        public string IdFiscalDelCliente {
            get {
                return Model.IdFiscalDelCliente;
            }
            set {
                if (Model.IdFiscalDelCliente != value) {
                    Model.IdFiscalDelCliente = value;
                    IsDirty = true;
                    RaisePropertyChanged(IdFiscalDelClientePropertyName);

                    // The task is not awaited, so the setter returns at once and the result
                    // arrives later through the label and product properties; the lookup drops
                    // answers for IDs that have since changed.
                    Task.Run(() => ChequeaSiEsClienteCyretraAsync(Model.IdFiscalDelCliente));
                }
            }
        }

        /// <summary>
        /// Email and phone notifications are raised too, because their required rules are enabled
        /// by this flag and need to be checked again.
        /// </summary>
        public bool EnviarNotificaciones {
            get {
                return Model.EnviarNotificacionesAsBool;
            }
            set {
                if (Model.EnviarNotificacionesAsBool != value) {
                    Model.EnviarNotificacionesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(EnviarNotificacionesPropertyName);
                    RaisePropertyChanged(EmailParaNotificacionesPropertyName);
                    RaisePropertyChanged(TelefonoParaNotificacionesPropertyName);
                }
            }
        }

        [LibRequired(ErrorMessage = "El campo Email para notificaciones es requerido.",IsEnabledPropertyName = EnviarNotificacionesPropertyName)]
        [RegularExpression(@"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$", ErrorMessage = "Email inválido")]
        public string EmailParaNotificaciones {
            get {
                return Model.EmailParaNotificaciones;
            }
            set {
                if (Model.EmailParaNotificaciones != value) {
                    Model.EmailParaNotificaciones = value;
                    IsDirty = true;
                    RaisePropertyChanged(EmailParaNotificacionesPropertyName);
                }
            }
        }
        /// <summary>
        /// Also required only while notifications are on. The pattern allows an optional plus and
        /// up to two country digits, a three-digit area code that may be in parentheses, then 3, 2
        /// and 2 digits with optional separators; "+58 (212) 555-12-34" passes.
        /// </summary>
        [LibRequired(ErrorMessage = "El campo Teléfono para notificaciones es requerido.", IsEnabledPropertyName = EnviarNotificacionesPropertyName)]
        [RegularExpression(@"\+?\d{0,2} ?\(?\d{3}\)?[ -.]?\d{3}[ -.]?\d{2}[ -.]?\d{2}$", ErrorMessage = "Teléfono inválido")]
        public string TelefonoParaNotificaciones {
            get {
                return Model.TelefonoParaNotificaciones;
            }
            set {
                if (Model.TelefonoParaNotificaciones != value) {
                    Model.TelefonoParaNotificaciones = value;
                    IsDirty = true;
                    RaisePropertyChanged(TelefonoParaNotificacionesPropertyName);
                }
            }
        }

        public string NombreOperador {
            get {
                return Model.NombreOperador;
            }
            set {
                if (Model.NombreOperador != value) {
                    Model.NombreOperador = value;
                    IsDirty = true;
                    RaisePropertyChanged(NombreOperadorPropertyName);
                }
            }
        }

        public DateTime FechaUltimaModificacion {
            get {
                return Model.FechaUltimaModificacion;
            }
            set {
                if (Model.FechaUltimaModificacion != value) {
                    Model.FechaUltimaModificacion = value;
                    IsDirty = true;
                    RaisePropertyChanged(FechaUltimaModificacionPropertyName);
                }
            }
        }

        /// <summary>
        /// Venezuela gets the R.I.F. label, Ecuador and Peru the RUC label, and any other country a
        /// generic one.
        /// </summary>
        public string IdFiscalLabel { get { return LibDefGen.ProgramInfo.IsCountryVenezuela() ? "Número R.I.F. del cliente" : LibDefGen.ProgramInfo.IsCountryEcuador() || IsCountryPeru() ? "Número RUC del cliente" : "Identificador Fiscal"; } }
        /// <summary>
        /// The disable setting wins over country: it yields 20 everywhere. Otherwise Venezuela
        /// gives 10 (one letter plus nine digits), Ecuador 13, Peru 11 and other countries 20,
        /// matching the lengths checked in IsValidIdFiscalDelCliente.
        /// </summary>
        public int IdFiscalLength { get { return IsActiveParameter("DISABLEIDFISCALVALIDATE") ? 20 : LibDefGen.ProgramInfo.IsCountryVenezuela() ? 10 : LibDefGen.ProgramInfo.IsCountryEcuador() ? 13 : IsCountryPeru() ? 11 : 20; } }

        public string ClienteCyretraLabel {
            get { return _ClienteCyretraLabel; }
            set {
                if (_ClienteCyretraLabel != value) {
                    _ClienteCyretraLabel = value;
                    RaisePropertyChanged(ClienteCyretraLabelPropertyName);
                }
            }
        }

        public bool IsVisibleProductInfo {
            get { return _IsVisibleProductInfo; }
            set {
                if (_IsVisibleProductInfo != value) {
                    _IsVisibleProductInfo = value;
                    RaisePropertyChanged(IsVisibleProductInfoPropertyName);
                }
            }
        }

        public string ProductList {
            get { return _ProductList; }
            set {
                if (_ProductList != value) {
                    _ProductList = value;
                    RaisePropertyChanged(ProductListPropertyName);
                }
            }
        }

        public bool EsClienteCyretra {
            get { return _EsClienteCyretra; }
            set {
                if (_EsClienteCyretra != value) {
                    _EsClienteCyretra = value;
                    RaisePropertyChanged(EsClienteCyretraPropertyName);
                }
            }
        }

        public override string Error {
            get { return base.Error; }
        }

        #endregion //Propiedades

        #region Funciones públicas 
        /// <summary>
        /// The base setup runs before the ribbon is adjusted. A blank path gets the default through
        /// the setter, which also sets IsDirty, so the default counts as an unsaved change. The tax
        /// ID notification refreshes its validation display, and the lookup is started directly
        /// because the setter starts one only when the value changes.
        /// </summary>
        public override void InitializeViewModel(eAccionSR valAction) {
            base.InitializeViewModel(valAction);
            InitializeRibbon();
            if (string.IsNullOrWhiteSpace(RutaLocalDeRespaldo)) {
                RutaLocalDeRespaldo = GetRutaDeRespaldoPorDefecto();
            }

            RaisePropertyChanged(IdFiscalDelClientePropertyName);
            Task.Run(() => ChequeaSiEsClienteCyretraAsync(IdFiscalDelCliente));
        }

        /// <summary>
        /// Apart from the null check, valModel is not used: the query always asks for Secuencial 1
        /// and returns null when no row comes back.
        /// </summary>
        protected override MiBackupStts FindCurrentRecord(MiBackupStts valModel) {
            if (valModel == null) {
                return null;
            }
            LibGpParams Params = new LibGpParams();
            Params.AddInInteger("Secuencial", 1);
            return BusinessComponent.GetData(eProcessMessageType.SpName, "MiBackupSttsGET", Params.Get()).FirstOrDefault();
        }

        protected override ILibBusinessComponentWithSearch<IList<MiBackupStts>, IList<MiBackupStts>> GetBusinessComponent() {
            return new clsMiBackupSttsNav();
        }

        /// <summary>
        /// The exit and save-and-exit buttons are removed and Modificar is relabelled as a plain
        /// save, since CloseOnActionComplete already closes the form after saving.
        /// </summary>
        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            if (RibbonData.TabDataCollection != null && RibbonData.TabDataCollection.Count > 0) {
                RibbonData.RemoveRibbonControl("Acciones", "Modificar y Salir");
                RibbonData.RemoveRibbonControl("Acciones", "Salir");
                LibRibbonControlData data = RibbonData.GetRibbonControlData("Acciones", "Modificar");
                if (data != null) {
                    data.Label = "Guardar";
                    data.ToolTipTitle = "Guardar";
                    data.ToolTipDescription = "Guarda los cambios realizados";
                }
            }
        }

        /// <summary>
        /// Returns true unconditionally; the RaiseCanExecuteChanged call in RaisePropertyChanged
        /// only makes the command ask again.
        /// </summary>
        protected override Boolean CanExecuteAction() {
            return true;
        }

        /// <summary>
        /// Runs the same Secuencial 1 query without an instance, for callers that need the settings
        /// without opening the form; null when no row exists.
        /// </summary>
        public static MiBackupStts ChooseCurrent() {
            LibGpParams Params = new LibGpParams();
            Params.AddInInteger("Secuencial", 1);
            return new clsMiBackupSttsNav().GetData(eProcessMessageType.SpName, "MiBackupSttsGET", Params.Get()).FirstOrDefault();
        }

        /// <summary>
        /// The stored row is read again so the base save runs with its current fldTimeStamp instead
        /// of the one loaded when the form opened. If that read returns null, the resulting
        /// exception is shown and nothing is saved; AccessViolationException is rethrown.
        /// </summary>
        protected override void ExecuteAction() {
            try {
                MiBackupStts CurrentModelFromDB = FindCurrentRecord(Model);
                Model.fldTimeStamp = CurrentModelFromDB.fldTimeStamp;
                base.ExecuteAction();
            }
            catch (System.AccessViolationException) {
                throw;
            }
            catch (System.Exception exc) {
                LibMessages.RaiseError.ShowError(exc);
            }
        }

        /// <summary>
        /// The null check covers notifications raised before the command exists, such as during
        /// initialization.
        /// </summary>
        protected override void RaisePropertyChanged(String propertyName) {
            base.RaisePropertyChanged(propertyName);
            if (this.ExecuteActionCommand != null) {
                this.ExecuteActionCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// After a successful save, a Cliente message tagged "ActualizarOInsertarCliente" carries
        /// the saved tax ID, country and contact settings to whatever listens for that token.
        /// </summary>
        protected override void ExecuteProcessAfterAction() {
            base.ExecuteProcessAfterAction();
            LibMessages.Notification.Send<Cliente>(new Cliente() { IdFiscal = IdFiscalDelCliente, Pais = LibDefGen.ProgramInfo.Country, EnviarNotificaciones=EnviarNotificaciones, Email=EmailParaNotificaciones, Telefono=TelefonoParaNotificaciones }, "ActualizarOInsertarCliente");
        }

        #region Validaciones
        /// <summary>
        /// With the disable setting active, anything passes. An empty or whitespace value gets the
        /// required message, worded with IdFiscalLabel. Otherwise the country's pattern must match
        /// somewhere in the value: "J123456789" passes for Venezuela and "12345" fails for Ecuador.
        /// Countries other than these three accept any non-empty value.
        /// </summary>
        private ValidationResult IsValidIdFiscalDelCliente() {
            ValidationResult result = ValidationResult.Success;
            if (IsActiveParameter("DISABLEIDFISCALVALIDATE")) {
                return result;
            }
            if (LibString.IsNullOrEmpty(IdFiscalDelCliente, true)) {
                result = new ValidationResult("El campo " + IdFiscalLabel + " es requerido.");
            }
            else if (LibDefGen.ProgramInfo.IsCountryVenezuela()) {
                if (!Regex.IsMatch(IdFiscalDelCliente, @"[jvpgzneJVPGZNE]{1}[0-9]{9}")) {
                    result = new ValidationResult("Formato de número RIF inválido.");
                }
            }
            else if (LibDefGen.ProgramInfo.IsCountryEcuador()) {
                if (!Regex.IsMatch(IdFiscalDelCliente, "[0-9]{13}")) {
                    result = new ValidationResult("Formato de número RUC inválido.");
                }
            }
            else if (IsCountryPeru()) {
                if (!Regex.IsMatch(IdFiscalDelCliente, "[0-9]{11}")) {
                    result = new ValidationResult("Formato de número RUC inválido.");
                }
            }
            return result;
        }
        #endregion //Validaciones
        #endregion //Funciones públicas

        #region Funciones privadas
        private static string GetRutaDeRespaldoPorDefecto() {
            // Uses the root of the current directory's drive. With current directory "D:\Apps\X",
            // the result is "D:\Cyretra Software\" followed by the program name.
            return Path.Combine(Directory.GetDirectoryRoot(Environment.CurrentDirectory), "Cyretra Software", LibDefGen.ProgramInfo.ProgramName);
        }
        #region Metodos para buscar si un cliente es Cyretra
        /// <summary>
        /// The fields are cleared without a web call when the ID is empty or when the validation
        /// indexer reports an error for it, so only IDs that pass validation are looked up. On a
        /// hit, the product names are joined with ", ": a list holding A and B becomes "A, B".
        /// </summary>
        private async Task ChequeaSiEsClienteCyretraAsync(string valIdFiscalDelCliente) {
            if(LibString.IsNullOrEmpty(valIdFiscalDelCliente, true) || !string.IsNullOrWhiteSpace(this[IdFiscalDelClientePropertyName])) {
                EsClienteCyretra = false;
                IsVisibleProductInfo = false;
                ClienteCyretraLabel = string.Empty;
                ProductList = string.Empty;
                return;
            }
            LibWebClientBase webClient = new LibWebClientBase();
            List<string> listProduct = await webClient.GetProductByIdFiscalAsync(valIdFiscalDelCliente);
            // An answer for an ID that has since changed is dropped; the newer lookup sets the
            // status.
            if (valIdFiscalDelCliente != Model.IdFiscalDelCliente) {
                return;
            }
            if (listProduct == null || listProduct.Count == 0) {
                EsClienteCyretra = false;
                IsVisibleProductInfo = false;
                // The not-a-customer label is shown only for Venezuela. Other countries show no
                // label.
                if (LibDefGen.ProgramInfo.IsCountryVenezuela()) {
                    ClienteCyretraLabel = NoEsClienteCyretraLabel;
                } else {
                    ClienteCyretraLabel = string.Empty;
                }
                ProductList = string.Empty;
                return;
            }
            EsClienteCyretra = true;
            IsVisibleProductInfo = true;
            ClienteCyretraLabel = EsClienteCyretraLabel;
            ProductList = string.Join(", ", listProduct.ToArray());
        }

        /// <summary>
        /// An absent or empty setting reads as false; any other text is converted by
        /// LibConvert.SNToBool.
        /// </summary>
        private Boolean IsActiveParameter(string valParameterName) {
            Boolean defaultValue = false;
            string parameterValue = LibAppSettings.ReadAppSettingsKey(valParameterName);
            if (!LibString.IsNullOrEmpty(parameterValue)) {
                defaultValue = LibConvert.SNToBool(parameterValue);
            }
            return defaultValue;
        }
        /// <summary>
        /// The country is upper-cased before comparing, so "Perú", "peru" and "pe" all count as
        /// Peru.
        /// </summary>
        private Boolean IsCountryPeru() {
            string pais = LibDefGen.ProgramInfo.Country.ToUpper();
            return LibString.S1IsEqualToS2(pais, "PERU") || LibString.S1IsEqualToS2(pais, "PERÚ") || LibString.S1IsEqualToS2(pais, "PE");
        }
        #endregion //Metodos para buscar si un cliente es Cyretra
        #endregion //Funciones privadas 

    }
}
