/*
 * Wraps one Respaldo record as a read-only row for the backup list: every property delegates to
 * Model, and none has a setter. LibGridColum attributes pick the columns, captions, widths and
 * formats the grid shows, while the ...Str properties turn raw byte counts and tick counts into
 * readable text. Destino and IconoDelDestino turn the stored destination into an enum value and an
 * icon. FindCurrentRecord reloads the record by ID through clsRespaldoNav, and FechaValidating is
 * the custom check attached to Fecha.
 */
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Catching;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UI.Mvvm.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class RespaldoViewModel : LibInputViewModel<Respaldo> {

        #region Constantes
        public const string FechaPropertyName = nameof(Fecha);
        public const string BaseDeDatosPropertyName = nameof(BaseDeDatos);
        public const string ServidorDeOrigenPropertyName = nameof(ServidorDeOrigen);
        public const string TipoDeRespaldoPropertyName = nameof(TipoDeRespaldo);
        public const string LocacionPropertyName = nameof(Locacion);
        public const string NombreDelRespaldoPropertyName = nameof(NombreDelRespaldo);
        public const string TamanoDelRespaldoPropertyName = nameof(TamanoDelRespaldo);
        public const string TiempoDeSubidaPropertyName = nameof(TiempoDeSubida);
        /// <summary>
        /// Written as a literal rather than nameof because this class has no InitialsOfProgram
        /// property.
        /// </summary>
        public const string InitialsOfProgramPropertyName = "InitialsOfProgram";
        public const string VersionDelProgramaPropertyName = nameof(VersionDelPrograma);
        public const string VersionDeBaseDeDatosPropertyName = nameof(VersionDeBaseDeDatos);
        public const string VersionDeMiBackupPropertyName = nameof(VersionDeMiBackup);
        public const string AlojadoEnLaNubePropertyName = nameof(AlojadoEnLaNube);
        public const string DestinoPropertyName = nameof(Destino);
        public const string CompartidoConCyretraPropertyName = nameof(CompartidoConCyretra);
        #endregion Constantes

        #region Propiedades
        public override string ModuleName {
            get { return "Respaldo"; }
        }

        public string ID {
            get { return Model.ID; }
        }

        public string IDTareaProgramada {
            get { return Model.IDTareaProgramada; }
        }

        /// <summary>
        /// FechaValidating is bound by name, so renaming that method breaks this validation link.
        /// </summary>
        [LibCustomValidation("FechaValidating")]
        [LibGridColum(FechaPropertyName, eGridColumType.DateTime, Width = 140, BindingStringFormat = "dd/MM/yyyy hh:mm tt")]
        public DateTime Fecha {
            get { return Model.Fecha; }
        }

        [LibGridColum("Base de datos", Width = 100)]
        public string BaseDeDatos {
            get { return Model.BaseDeDatos; }
        }

        public string ServidorDeOrigen {
            get { return Model.ServidorDeOrigen; }
        }

        [LibGridColum("Tipo", eGridColumType.Enum, PrintingMemberPath = "TipoDeRespaldoStr", Width = 140)]
        public eTipoDeRespaldo TipoDeRespaldo {
            get { return Model.TipoDeRespaldoAsEnum; }
        }

        /// <summary>
        /// Model.TamanoDelRespaldo is integral, so both divisions drop the remainder. For 5,500,000
        /// bytes: 5,500,000 / 1,048,576 = 5, giving "5 MB". For 512,000 bytes the MB result is 0,
        /// so it falls back to 512,000 / 1024 = 500, giving "500 KB". Because the KB value is
        /// already whole, Math.Round adds no decimals.
        /// </summary>
        [LibGridColum("Tamaño", Width = 130, IsForSearch = false)]
        public string TamanoDelRespaldoStr {
            get {
                double vResult = Model.TamanoDelRespaldo / (1024 * 1024);
                if (vResult == 0) {
                    vResult = Model.TamanoDelRespaldo / 1024;
                    return Math.Round(vResult, 2) + " KB";
                }
                return vResult + " MB";
            }
        }

        public long TamanoDelRespaldo {
            get { return Model.TamanoDelRespaldo; }
        }

        [LibGridColum("Tiempo de subida", Width = 130, IsForSearch = false)]
        public string TiempoDeSubidaStr {
            // The value is shown in seconds when LibConvert.ToInt of the minutes is 0, otherwise
            // in minutes. For example, 150,000,000 ticks is 15 s, or 0.25 min, which gives "15
            // seg.". 900,000,000 ticks is 1.5 min, which gives "1.5 min.".
            get {
                double vResult = TimeSpan.FromTicks(TiempoDeSubida).TotalMinutes;
                if (LibConvert.ToInt(vResult) == 0) {
                    return Math.Round(TimeSpan.FromTicks(TiempoDeSubida).TotalSeconds, 2) + " seg.";
                } else {
                    return Math.Round(vResult, 2) + " min.";
                }
            }
        }

        [LibGridColum("Ubicación")]
        public eTipoDestinoDeRespaldo? Destino {
            // Null when the stored destination text is null or empty, so DestinoAsEnum is read
            // only when there is text to convert.
            get {
                if (LibString.IsNullOrEmpty(Model.DestinoAsString)) {
                    return null;
                }
                return Model.DestinoAsEnum;
            }
        }
        [LibGridColum("Nombre")]
        public string NombreDelRespaldo {
            get { return Model.NombreDelRespaldo; }
        }

        public string Locacion {
            get { return Model.Locacion; }
        }

        public long TiempoDeSubida {
            get { return Model.TiempoDeSubida; }
        }

        [LibGridColum("Versión programa", Width = 100)]
        public string VersionDelPrograma {
            get { return Model.VersionDelPrograma; }
        }

        [LibGridColum("Versión BDD", Width = 100)]
        public string VersionDeBaseDeDatos {
            get { return Model.VersionDeBaseDeDatos; }
        }

        [LibGridColum("Versión de Mi-BackÚp", IsForSearch = false)]
        public string VersionDeMiBackup {
            get { return Model.VersionDeMiBackup; }
        }

        public bool AlojadoEnLaNube {
            get { return Model.AlojadoEnLaNubeAsBool; }
        }
        public bool CompartidoConCyretra {
            get { return Model.CompartidoConCyretraAsBool; }
        }

        /// <summary>
        /// Maps each known destination to a blue icon packed in this assembly; a null Destino, or a
        /// value outside the five cases, gives no icon.
        /// </summary>
        public Uri IconoDelDestino {
            get {
                if (Destino != null) {
                    switch (Destino) {
                        case eTipoDestinoDeRespaldo.MicrosoftOneDrive:
                            return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_onedrive_blue.png", UriKind.Relative);
                        case eTipoDestinoDeRespaldo.GoogleDrive:
                            return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_googledrive_blue.png", UriKind.Relative);
                        case eTipoDestinoDeRespaldo.DropBox:
                            return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_dropbox_blue.png", UriKind.Relative);
                        case eTipoDestinoDeRespaldo.FTP:
                            return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_ftp_blue.png", UriKind.Relative);
                        case eTipoDestinoDeRespaldo.Local:
                            return new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_folder_blue.png", UriKind.Relative);
                        default:
                            break;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The values of eTipoDeRespaldo as an array, for binding lists of choices.
        /// </summary>
        public eTipoDeRespaldo[] ArrayTipoDeRespaldo {
            get {
                return LibEnumHelper<eTipoDeRespaldo>.GetValuesInArray();
            }
        }

        public eTipoDestinoDeRespaldo[] ArrayTipoDestinoDeRespaldo {
            get {
                return LibEnumHelper<eTipoDestinoDeRespaldo>.GetValuesInArray();
            }
        }

        #endregion //Propiedades

        public RespaldoViewModel()
            : this(new Respaldo(), eAccionSR.Insertar) {
        }

        /// <summary>
        /// Focus starts on Fecha when the view opens.
        /// </summary>
        public RespaldoViewModel(Respaldo initModel, eAccionSR initAction)
            : base(initModel, initAction) {
            DefaultFocusedPropertyName = FechaPropertyName;
        }

        protected override void InitializeLookAndFeel(Respaldo valModel) {
            base.InitializeLookAndFeel(valModel);
            // The last-modified area of the view is hidden for this record.
            IsVisibleLastModifiedRegion = false;
        }

        /// <summary>
        /// Reloads the record through the "RespaldoGET" stored procedure, passing the ID as a
        /// string parameter of size 50. It returns null when no model is given or no row comes
        /// back.
        /// </summary>
        protected override Respaldo FindCurrentRecord(Respaldo valModel) {
            if (valModel == null) {
                return null;
            }
            LibGpParams vParam = new LibGpParams();
            vParam.AddInString("ID", valModel.ID, 50);
            return BusinessComponent.GetData(eProcessMessageType.SpName, "RespaldoGET", vParam.Get()).FirstOrDefault();
        }

        protected override ILibBusinessComponentWithSearch<System.Collections.Generic.IList<Respaldo>, System.Collections.Generic.IList<Respaldo>> GetBusinessComponent() {
            return new clsRespaldoNav();
        }

        /// <summary>
        /// No date check is made for delete or print actions. For any other action, a Fecha beyond
        /// LibDefGen's date limit for entering data gives an error carrying LibDefGen's
        /// date-restriction tooltip text for the Fecha field.
        /// </summary>
        private ValidationResult FechaValidating() {
            ValidationResult vResult = ValidationResult.Success;
            if (Action == eAccionSR.Eliminar || Action == eAccionSR.Imprimir) {
                return ValidationResult.Success;
            }
            if (LibDefGen.DateIsGreaterThanDateLimitForEnterData(Fecha, false, Action)) {
                vResult = new ValidationResult(LibDefGen.TooltipMessageDateRestrictionDemoProgram(FechaPropertyName));
            }
            return vResult;
        }

        /// <summary>
        /// Adds no behaviour of its own; the base action runs unchanged.
        /// </summary>
        protected override void ExecuteAction() {
            base.ExecuteAction();
        }

        /// <summary>
        /// Custom actions are passed straight to the base class and its result is returned.
        /// </summary>
        protected override bool ExecuteSpecialAction(string valCustomAction) {
            return base.ExecuteSpecialAction(valCustomAction);
        }
    } // End of class RespaldoViewModel

} // End of namespace Cyretra.Backup.Uil.MiBackup.ViewModel
