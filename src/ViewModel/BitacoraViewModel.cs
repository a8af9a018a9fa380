/*
 * Presents one backup log entry, a Bitacora model, to an input form and to search grids. Each
 * editable property reads and writes straight through base.Model. Setters act only when the value
 * differs; they then set IsDirty and raise PropertyChanged with the matching name constant. Two
 * read-only text properties turn the stored byte count and tick count into readable sizes and
 * durations for the grid. A record is reloaded by its Consecutivo through the business component
 * from GetBusinessComponent, and Fecha is checked by a validation method named in an attribute. A
 * separate plain class carries a reduced set of fields for lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UI.Mvvm.Validation;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.DefGen;
using Cyretra.Backup.Brl;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel
{
    /// <summary>
    /// Holds no state of its own: every value lives in base.Model, so replacing the model replaces
    /// everything the view shows.
    /// </summary>
    public class BitacoraViewModel :LibInputViewModel<Bitacora>
    {
        #region Constantes
        /// <summary>
        /// These strings are passed to RaisePropertyChanged, so each must match its property name
        /// exactly or bindings will not refresh.
        /// </summary>
        public const string FechaPropertyName = "Fecha";
        public const string HoraPropertyName = "Hora";
        public const string EquipoPropertyName = "Equipo";
        public const string BaseDeDatosPropertyName = "BaseDeDatos";
        public const string TipoDeEventoPropertyName = "TipoDeEvento";
        public const string ResultadoPropertyName = "Resultado";
        public const string DetallePropertyName = "Detalle";
        public const string TamanoDelRespaldoPropertyName = "TamanoDelRespaldo";
        public const string TiempoDeSubidaPropertyName = "TiempoDeSubida";
        public const string SubidoAPropertyName = "SubidoA";
        public const string SiglasDelProgramaPropertyName = "SiglasDelPrograma";
        public const string VersionDelProgramaPropertyName = "VersionDelPrograma";
        public const string VersionDeBaseDeDatosPropertyName = "VersionDeBaseDeDatos";
        public const string NombreDelRespaldoPropertyName = "NombreDelRespaldo";
        public const string VersionDeMiBackupPropertyName = "VersionDeMiBackup";
        public const string NombreOperadorPropertyName = "NombreOperador";
        public const string FechaUltimaModificacionPropertyName  = "FechaUltimaModificacion";
        #endregion //Constantes

        #region Variables

        #endregion //Variables

        #region Propiedades

        public override string ModuleName
        {
            get { return "Bitácora"; }
        }

        /// <summary>
        /// Unlike the other setters, this one neither marks the view model dirty nor raises a
        /// change notification. It is the key FindCurrentRecord uses to reload the row.
        /// </summary>
        public int Consecutivo
        {
            get { return base.Model.Consecutivo; }
            set
            {
                if(base.Model.Consecutivo != value)
                {
                    base.Model.Consecutivo = value;
                }
            }
        }

        /// <summary>
        /// The string in LibCustomValidation names the private FechaValidating method, so renaming
        /// that method breaks validation. The grid shows date and time on a 12-hour clock with an
        /// AM/PM marker.
        /// </summary>
        [LibCustomValidation("FechaValidating")]
            [LibGridColum("Fecha" , eGridColumType.Date, BindingStringFormat="dd/MM/yyyy hh:mm tt", Width = 140)]
        public DateTime Fecha
        {
            get { return base.Model.Fecha; }
            set
            {
                if(base.Model.Fecha != value)
                {
                    base.Model.Fecha = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(FechaPropertyName);
                }
            }
        }

        public string Equipo
        {
            get { return base.Model.Equipo; }
            set
            {
                if(base.Model.Equipo != value)
                {
                    base.Model.Equipo = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(EquipoPropertyName);
                }
            }
        }

        /// <summary>
        /// Binds to the model's enum-typed accessor, while printing uses the TipoDeEventoStr member
        /// named in PrintingMemberPath.
        /// </summary>
        [LibGridColum("Tipo de evento", eGridColumType.Enum , Width = 100 , PrintingMemberPath="TipoDeEventoStr")]
        public eTipoDeEvento TipoDeEvento{
            get { return base.Model.TipoDeEventoAsEnum; }
            set
            {
                if(base.Model.TipoDeEventoAsEnum != value)
                {
                    base.Model.TipoDeEventoAsEnum = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(TipoDeEventoPropertyName);
                }
            }
        }

        /// <summary>
        /// Same pattern as TipoDeEvento: the enum accessor is used for editing and ResultadoStr for
        /// printing.
        /// </summary>
        [LibGridColum("Resultado", eGridColumType.Enum , Width = 75 , PrintingMemberPath="ResultadoStr")]
        public eResultado Resultado{
            get { return base.Model.ResultadoAsEnum; }
            set
            {
                if(base.Model.ResultadoAsEnum != value)
                {
                    base.Model.ResultadoAsEnum = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(ResultadoPropertyName);
                }
            }
        }

        [LibGridColum("Detalle" , Width = 390)]
        public string Detalle
        {
            get { return base.Model.Detalle; }
            set
            {
                if(base.Model.Detalle != value)
                {
                    base.Model.Detalle = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(DetallePropertyName);
                }
            }
        }

        [LibGridColum("Base de datos")]
        public string BaseDeDatos
        {
            get { return base.Model.BaseDeDatos; }
            set
            {
                if(base.Model.BaseDeDatos != value)
                {
                    base.Model.BaseDeDatos = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(BaseDeDatosPropertyName);
                }
            }
        }

        /// <summary>
        /// Read-only display text, shown in the grid but excluded from search. It raises no change
        /// notification of its own.
        /// </summary>
        [LibGridColum("Tamaño" , Width = 130 , IsForSearch = false)]
        public string TamanoDelRespaldoStr
        {
            get
            {
                // The byte count is a long divided by the int 1048576, so the division is integral
                // and truncates before the result becomes a double. For example, 5,000,000 bytes
                // gives 4, shown as "4 MB".
                double mb = base.Model.TamanoDelRespaldo / (1024*1024);
                // Anything under 1,048,576 bytes truncates to 0 MB and is shown in KB with two
                // decimals instead. For example, 500,000 / 1024.0 = 488.28125, shown as "488.28
                // KB".
                if(mb == 0)
                {
                    return Math.Round(base.Model.TamanoDelRespaldo / 1024.0 , 2) + " KB";
                }
                return mb + " MB";
            }
        }

        public long TamanoDelRespaldo
        {
            get { return base.Model.TamanoDelRespaldo; }
            set
            {
                if(base.Model.TamanoDelRespaldo != value)
                {
                    base.Model.TamanoDelRespaldo = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(TamanoDelRespaldoPropertyName);
                }
            }
        }

        /// <summary>
        /// The stored value is used as a TimeSpan tick count (100-nanosecond units), as
        /// TiempoDeSubidaStr shows.
        /// </summary>
        public long TiempoDeSubida
        {
            get { return base.Model.TiempoDeSubida; }
            set
            {
                if(base.Model.TiempoDeSubida != value)
                {
                    base.Model.TiempoDeSubida = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(TiempoDeSubidaPropertyName);
                }
            }
        }

        [LibGridColum("Tiempo de subida" , Width = 130 , IsForSearch = false)]
        public string TiempoDeSubidaStr
        {
            get
            {
                // For example, 200,000,000 ticks is 20 seconds, or about 0.33 minutes.
                double totalMinutes = new TimeSpan(this.TiempoDeSubida).TotalMinutes;
                // When the minutes convert to integer 0, the duration is shown in seconds instead,
                // so 20 seconds is shown as "20 seg.". At 90 seconds, 1.5 minutes converts to a
                // nonzero value and is shown as "1.5 min.".
                if(LibConvert.ToInt(totalMinutes) == 0)
                {
                    return Math.Round(new TimeSpan(this.TiempoDeSubida).TotalSeconds, 2) + " seg.";
                }
                return Math.Round(totalMinutes, 2) + " min.";
            }
        }

        [LibGridColum("Subido a")]
        public string SubidoA
        {
            get { return base.Model.SubidoA; }
            set
            {
                if(base.Model.SubidoA != value)
                {
                    base.Model.SubidoA = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(SubidoAPropertyName);
                }
            }
        }

        [LibGridColum("Programa")]
        public string SiglasDelPrograma
        {
            get { return base.Model.SiglasDelPrograma; }
            set
            {
                if(base.Model.SiglasDelPrograma != value)
                {
                    base.Model.SiglasDelPrograma = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(SiglasDelProgramaPropertyName);
                }
            }
        }

        [LibGridColum("Versión programa" , Width = 130 , IsForSearch = false)]
        public string VersionDelPrograma
        {
            get { return base.Model.VersionDelPrograma; }
            set
            {
                if(base.Model.VersionDelPrograma != value)
                {
                    base.Model.VersionDelPrograma = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(VersionDelProgramaPropertyName);
                }
            }
        }

        [LibGridColum("Versión BDD" , Width = 130 , IsForSearch = false)]
        public string VersionDeBaseDeDatos
        {
            get { return base.Model.VersionDeBaseDeDatos; }
            set
            {
                if(base.Model.VersionDeBaseDeDatos != value)
                {
                    base.Model.VersionDeBaseDeDatos = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(VersionDeBaseDeDatosPropertyName);
                }
            }
        }

        [LibGridColum("Nombre", Width = 130, IsForSearch = false)]
        public string NombreDelRespaldo
        {
            get { return base.Model.NombreDelRespaldo; }
            set
            {
                if (base.Model.NombreDelRespaldo != value)
                {
                    base.Model.NombreDelRespaldo = value;
                    base.IsDirty = true;
                    RaisePropertyChanged(NombreDelRespaldoPropertyName);
                }
            }
        }

        public string VersionDeMiBackup
        {
            get { return base.Model.VersionDeMiBackup; }
            set
            {
                if(base.Model.VersionDeMiBackup != value)
                {
                    base.Model.VersionDeMiBackup = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(VersionDeMiBackupPropertyName);
                }
            }
        }

        public string NombreOperador
        {
            get { return base.Model.NombreOperador; }
            set
            {
                if(base.Model.NombreOperador != value)
                {
                    base.Model.NombreOperador = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(NombreOperadorPropertyName);
                }
            }
        }
        public DateTime FechaUltimaModificacion
        {
            get { return base.Model.FechaUltimaModificacion; }
            set
            {
                if(base.Model.FechaUltimaModificacion != value)
                {
                    base.Model.FechaUltimaModificacion = value;
                    base.IsDirty  = true;
                    RaisePropertyChanged(FechaUltimaModificacionPropertyName);
                }
            }
        }

        /// <summary>
        /// Returns the enum's values as an array from LibEnumHelper, for controls that list the
        /// choices. A new call is made on each read.
        /// </summary>
        public eTipoDeEvento[] ArrayTipoDeEvento
        {
            get { return LibEnumHelper<eTipoDeEvento>.GetValuesInArray(); }
        }

        public eResultado[] ArrayResultado
        {
            get { return LibEnumHelper<eResultado>.GetValuesInArray(); }
        }
        #endregion //Propiedades

        #region Constructores
        /// <summary>
        /// A blank Bitacora in insert mode.
        /// </summary>
        public BitacoraViewModel()
            : this(new Bitacora() , eAccionSR.Insertar)
        {
        }

        public BitacoraViewModel(Bitacora initModel, eAccionSR initAction)
            : base(initModel,initAction)
        {
            // Puts initial focus on the Fecha field.
            DefaultFocusedPropertyName = FechaPropertyName;
        }
        #endregion //Constructores

        #region Metodos Generados
        protected override void InitializeLookAndFeel(Bitacora valModel)
        {
            base.InitializeLookAndFeel(valModel);
        }

        /// <summary>
        /// Reloads the row with the stored procedure BitacoraGET, keyed only by Consecutivo. It
        /// returns null for a null model and also when no row comes back, through FirstOrDefault.
        /// </summary>
        protected override Bitacora FindCurrentRecord(Bitacora valModel)
        {
            if (valModel == null) { return null; }
            LibGpParams theParams = new LibGpParams();
            theParams.AddInInteger("Consecutivo", valModel.Consecutivo);
            return BusinessComponent.GetData(eProcessMessageType.SpName, "BitacoraGET", theParams.Get()).FirstOrDefault();
        }
        #endregion //Metodos Generados
        #region Metodos Overrides
        /// <summary>
        /// Creates a new navigation component on every call.
        /// </summary>
        protected override ILibBusinessComponentWithSearch<IList<Bitacora>, IList<Bitacora>> GetBusinessComponent() {
            return new clsBitacoraNav();
        }      
        #endregion //Metodos Overrides

        #region Validating

        /// <summary>
        /// Returns Success in view and print modes, so the date rule applies only while editing or
        /// inserting.
        /// </summary>
        private ValidationResult FechaValidating()
        {
            ValidationResult errorInfo = ValidationResult.Success;
            if ( Action == eAccionSR.Consultar || Action == eAccionSR.Imprimir )
            {
                return ValidationResult.Success;
            }						
            // LibDefGen decides whether Fecha is past the date allowed for entering data in the
            // current action. If it is, the returned error text comes from LibDefGen as well.
            if ( LibDefGen.DateIsGreaterThanDateLimitForEnterData( Fecha, false, Action ))
            {
                errorInfo = new ValidationResult(LibDefGen.TooltipMessageDateRestrictionDemoProgram( FechaPropertyName ));
            }			
						
            return errorInfo;
        }
        #endregion //Validating

    } //End of class BitacoraViewModel

    /// <summary>
    /// A flat holder with auto-properties and no change notification, unlike BitacoraViewModel.
    /// Here Hora is a separate TimeSpan, while the main class keeps date and time together in
    /// Fecha.
    /// </summary>
    public class FkBitacoraViewModel : IFkBitacoraViewModel
    {
        #region Propiedades

        public int Consecutivo { get; set; }
        [LibGridColum("Fecha")]
        public DateTime Fecha { get; set; }

        [LibGridColum("Hora")]
        public TimeSpan Hora { get; set; }

        [LibGridColum("Base de datos")]
        public string BaseDeDatos { get; set; }

        [LibGridColum("Tipo de evento")]
        public eTipoDeEvento TipoDeEvento { get; set; }

        [LibGridColum("Resultado")]
        public eResultado Resultado { get; set; }

        [LibGridColum("Detalle")]
        public string Detalle { get; set; }
        #endregion //Propiedades
    } //End of class FkBitacoraViewModel
}
