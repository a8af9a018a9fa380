/*
 * Drives a three-step form for one scheduled backup task. The user picks the days and time, a
 * local SQL Server instance with its databases, and one or more backup destinations. Saving writes
 * those choices into the model's two detail lists and registers a Windows Task Scheduler task.
 * Setters write straight through to the TareaProgramada model and raise notifications, and the
 * overridden RaisePropertyChanged re-queries the save command on every one. CurrentIndex (0 to 2)
 * gates the Back, Next, database-listing and new-destination commands. Picking a server reloads
 * the database list, whose items drive the tri-state AllDatabaseAreSelected and dirtiness, and
 * initialization queues LoadValues to restore or preset the selections.
 */
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UI.Mvvm.SearchEngine;
using LibCyretra.Aos.UI.Mvvm.Validation;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    /// <summary>
    /// Master view model for one TareaProgramada record: Model is the record being edited and
    /// Action the eAccionSR mode the form was opened in.
    /// </summary>
    public class TareaProgramadaViewModel : LibInputMasterViewModel<TareaProgramada> {
        #region Propiedades
        /// <summary>
        /// These names are passed to RaisePropertyChanged and to LibRequired, so each must match
        /// its property name exactly or bound controls will not refresh.
        /// </summary>
        public const string NombrePropertyName = "Nombre";
        public const string RespaldarLunesPropertyName = "RespaldarLunes";
        public const string RespaldarMartesPropertyName = "RespaldarMartes";
        public const string RespaldarMiercolesPropertyName = "RespaldarMiercoles";
        public const string RespaldarJuevesPropertyName = "RespaldarJueves";
        public const string RespaldarViernesPropertyName = "RespaldarViernes";
        public const string RespaldarSabadoPropertyName = "RespaldarSabado";
        public const string RespaldarDomingoPropertyName = "RespaldarDomingo";
        public const string RespaldarALaHoraPropertyName = "RespaldarALaHora";
        public const string TipoDeRespaldoPropertyName = "TipoDeRespaldo";
        public const string ComprimirCopiaDeSeguridadPropertyName = "ComprimirCopiaDeSeguridad";
        public const string UseSqlAuthenticationPropertyName = "UseSqlAuthentication";
        public const string ModoDeAutenticacionSQLServerPropertyName = "ModoDeAutenticacionSQLServer";
        public const string UsuarioSQLServerPropertyName = "UsuarioSQLServer";
        public const string ClaveSQLServerPropertyName = "ClaveSQLServer";
        public const string SeccionBaseDeDatosPropertyName = "SeccionBaseDeDatos";
        public const string SeccionDestinosDelRespaldoPropertyName = "SeccionDestinosDelRespaldo";
        public const string NombreOperadorPropertyName = "NombreOperador";
        public const string FechaUltimaModificacionPropertyName = "FechaUltimaModificacion";
        public const string ProgramacionPropertyName = "Programacion";
        public const string BackButtonTestPropertyName = "BackButtonTest";
        public const string NextButtonTextPropertyName = "NextButtonText";
        public const string SaveButtonTextPropertyName = "SaveButtonText";
        public const string CurrentIndexPropertyName = "CurrentIndex";
        public const string ArrayInstancesPropertyName = "ArrayInstances";
        public const string ArrayBasesDeDatosPropertyName = "ArrayBasesDeDatos";
        public const string AuthenticationModePropertyName = "AuthenticationMode";
        public const string ServidorPropertyName = "Servidor";
        public const string DestinoDeRespaldoManagerPropertyName = "DestinoDeRespaldoManager";
        public const string AllDatabaseAreSelectedPropertyName = "AllDatabaseAreSelected";
        /// <summary>
        /// Wizard page index, 0 to 2; Back and Next keep it in that range and the other commands
        /// compare against it.
        /// </summary>
        private int _CurrentIndex;
        private string _BackButtonTest = "Anterior";
        private string _NextButtonText = "Siguiente";
        private string _SaveButtonText = "Guardar";
        private string[] _ArrayInstances;
        private ObservableCollection<DatabaseViewModel> _ArrayBasesDeDatos;
        private string _Servidor;
        /// <summary>
        /// Tri-state flag: true when every listed database is checked, false when none is, null
        /// when only some are; it starts false to match an empty list.
        /// </summary>
        private bool? _AllDatabaseAreSelected = false;
        #endregion
        #region Constructores
        /// <summary>
        /// Opens a fresh TareaProgramada in insert mode.
        /// </summary>
        public TareaProgramadaViewModel(TareaProgramadaMngViewModel initManager) : this(initManager, new TareaProgramada(), eAccionSR.Insertar) { }
        public TareaProgramadaViewModel(TareaProgramadaMngViewModel initManager, TareaProgramada initModel, eAccionSR initAction)
            : base(initModel, initAction) {
            CloseOnActionComplete = true;
            Manager = initManager;
            DefaultFocusedPropertyName = TareaProgramadaViewModel.NombrePropertyName;
            InitializeDetails();
            InitializeLookAndFeel(initModel);
            // A record opened for deletion is initialized once more with Consultar, which reruns
            // the instance lookup and queues LoadValues again.
            if (Action == eAccionSR.Eliminar) {
                InitializeViewModel(eAccionSR.Consultar);
            }
        }
        #endregion Constructores

        #region Metodos Generados

        #region Title
        public override string ModuleName {
            get { return "Tarea Programada"; }
        }
        #endregion Title

        protected override void InitializeLookAndFeel(TareaProgramada valModel) {
            base.InitializeLookAndFeel(valModel);
        }

        /// <summary>
        /// Re-reads the record by ID through the TareaProgramadaGET procedure, passing the ID as a
        /// string parameter of up to 50 characters; a null model or no matching row yields null.
        /// </summary>
        protected override TareaProgramada FindCurrentRecord(TareaProgramada valModel) {
            if (valModel == null) {
                return null;
            }
            LibGpParams vParam = new LibGpParams();
            vParam.AddInString("ID", valModel.ID, 50);
            return BusinessComponent.GetData(eProcessMessageType.SpName, "TareaProgramadaGET", vParam.Get(), UseDetail).FirstOrDefault();
        }

        #region Propiedades de la Clase
        /// <summary>
        /// Unlike the other model-backed setters, this one neither marks the form dirty nor raises
        /// a notification.
        /// </summary>
        public string ID {
            get { return Model.ID; }
            set {
                if(Model.ID != value) {
                    Model.ID = value;
                }
            }
        }
        /// <summary>
        /// Model-backed setters share one pattern: write only on a real change, set IsDirty so
        /// CanExecuteAction allows saving, then notify, which through the override also re-queries
        /// the save command.
        /// </summary>
        public string Nombre {
            get { return Model.Nombre; }
            set {
                if(Model.Nombre != value) {
                    Model.Nombre = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.NombrePropertyName);
                }
            }
        }
        /// <summary>
        /// The seven day flags feed Programacion, RespaldarDiariamente, ObtenerDiasDeLaSemana and
        /// the at-least-one-day rule in Error.
        /// </summary>
        public bool RespaldarLunes {
            get { return Model.RespaldarLunesAsBool; }
            set {
                if(Model.RespaldarLunesAsBool != value) {
                    Model.RespaldarLunesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarLunesPropertyName);
                }
            }
        }
        public bool RespaldarMartes {
            get { return Model.RespaldarMartesAsBool; }
            set {
                if(Model.RespaldarMartesAsBool != value) {
                    Model.RespaldarMartesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarMartesPropertyName);
                }
            }
        }
        public bool RespaldarMiercoles {
            get { return Model.RespaldarMiercolesAsBool; }
            set {
                if(Model.RespaldarMiercolesAsBool != value) {
                    Model.RespaldarMiercolesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarMiercolesPropertyName);
                }
            }
        }
        public bool RespaldarJueves {
            get { return Model.RespaldarJuevesAsBool; }
            set {
                if(Model.RespaldarJuevesAsBool != value) {
                    Model.RespaldarJuevesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarJuevesPropertyName);
                }
            }
        }
        public bool RespaldarViernes {
            get { return Model.RespaldarViernesAsBool; }
            set {
                if(Model.RespaldarViernesAsBool != value) {
                    Model.RespaldarViernesAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarViernesPropertyName);
                }
            }
        }
        public bool RespaldarSabado {
            get { return Model.RespaldarSabadoAsBool; }
            set {
                if(Model.RespaldarSabadoAsBool != value) {
                    Model.RespaldarSabadoAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarSabadoPropertyName);
                }
            }
        }
        public bool RespaldarDomingo {
            get { return Model.RespaldarDomingoAsBool; }
            set {
                if(Model.RespaldarDomingoAsBool != value) {
                    Model.RespaldarDomingoAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarDomingoPropertyName);
                }
            }
        }
        /// <summary>
        /// Time of day the backup starts; its ticks are turned into a DateTime for display and into
        /// a TimeSpan string for the trigger's StartBoundary.
        /// </summary>
        public TimeSpan RespaldarALaHora {
            get { return Model.RespaldarALaHora; }
            set {
                if(Model.RespaldarALaHora != value) {
                    Model.RespaldarALaHora = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.RespaldarALaHoraPropertyName);
                }
            }
        }
        public eTipoDeRespaldo TipoDeRespaldo {
            get { return Model.TipoDeRespaldoAsEnum; }
            set {
                if(Model.TipoDeRespaldoAsEnum != value) {
                    Model.TipoDeRespaldoAsEnum = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.TipoDeRespaldoPropertyName);
                }
            }
        }
        public bool ComprimirCopiaDeSeguridad {
            get { return Model.ComprimirCopiaDeSeguridadAsBool; }
            set {
                if(Model.ComprimirCopiaDeSeguridadAsBool != value) {
                    Model.ComprimirCopiaDeSeguridadAsBool = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.ComprimirCopiaDeSeguridadPropertyName);
                    // The "Si"/"No" text is derived from this flag, so it must be notified here as
                    // well or it would show the old value.
                    RaisePropertyChanged("ComprimirCopiaDeSeguridadStr");
                }
            }
        }
        /// <summary>
        /// The setter does not set IsDirty. It notifies UseSqlAuthentication because that property
        /// is derived from this one and the credential validation depends on it. It clears the
        /// listed databases because they were read with the previous mode's credentials.
        /// </summary>
        public eModoDeAutenticacion ModoDeAutenticacionSQLServer {
            get { return Model.ModoDeAutenticacionSQLServerAsEnum; }
            set {
                if(Model.ModoDeAutenticacionSQLServerAsEnum != value) {
                    Model.ModoDeAutenticacionSQLServerAsEnum = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.ModoDeAutenticacionSQLServerPropertyName);
                    ListDatabasesCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(TareaProgramadaViewModel.UseSqlAuthenticationPropertyName);
                    if(ArrayBasesDeDatos != null) {
                        ArrayBasesDeDatos.Clear();
                    }
                }
            }
        }
        /// <summary>
        /// The requirement is tied to UseSqlAuthentication through IsEnabledPropertyName, so the
        /// user name counts as missing only for SQL Server authentication.
        /// </summary>
        [LibRequired(ErrorMessage = "El campo Usuario es requerido.", IsEnabledPropertyName = UseSqlAuthenticationPropertyName)]
        public string UsuarioSQLServer {
            get { return Model.UsuarioSQLServer; }
            set {
                if(Model.UsuarioSQLServer != value) {
                    Model.UsuarioSQLServer = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.UsuarioSQLServerPropertyName);
                    // Credentials are part of CanExecuteListDatabasesCommand, so each edit
                    // re-evaluates whether listing is allowed.
                    ListDatabasesCommand.RaiseCanExecuteChanged();
                }
            }
        }
        [LibRequired(ErrorMessage = "El campo Password es requerido.", IsEnabledPropertyName = UseSqlAuthenticationPropertyName)]
        public string ClaveSQLServer {
            get { return Model.ClaveSQLServer; }
            set {
                if(Model.ClaveSQLServer != value) {
                    Model.ClaveSQLServer = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.ClaveSQLServerPropertyName);
                    ListDatabasesCommand.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Derived from the mode on every read; it has no backing field of its own.
        /// </summary>
        public bool UseSqlAuthentication {
            get {
                return ModoDeAutenticacionSQLServer == eModoDeAutenticacion.AutenticacionDeSQLServer;
            }
        }

        public string ComprimirCopiaDeSeguridadStr {
            get {
                if (ComprimirCopiaDeSeguridad) {
                    return "Si";
                } else {
                    return "No";
                }
            }
        }

		/// <summary>
		/// Example: Monday and Wednesday at 14:30 gives "Lunes, Miércoles a las 02:30 PM." (the
		/// AM/PM text follows the current culture); all seven days, or none, give "Diariamente a
		/// las ...". The TimeSpan ticks become a DateTime on day one only so the hh:mm tt format
		/// can be applied.
		/// </summary>
		public string Programacion {
            get {
                return string.Format("{0} a las {1:hh:mm tt}.", ObtenerDiasDeBackup(), new DateTime(RespaldarALaHora.Ticks));
            }
		}
		public string NombreOperador {
            get { return Model.NombreOperador; }
            set {
                if(Model.NombreOperador != value) {
                    Model.NombreOperador = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.NombreOperadorPropertyName);
                }
            }
        }
        public DateTime FechaUltimaModificacion {
            get { return Model.FechaUltimaModificacion; }
            set {
                if(Model.FechaUltimaModificacion != value) {
                    Model.FechaUltimaModificacion = value;
                    IsDirty = true;
                    RaisePropertyChanged(TareaProgramadaViewModel.FechaUltimaModificacionPropertyName);
                }
            }
        }
        /// <summary>
        /// Every eTipoDeRespaldo value, built afresh on each read for use as a choice list.
        /// </summary>
        public eTipoDeRespaldo[] ArrayTipoDeRespaldo {
            get {
                return LibEnumHelper<eTipoDeRespaldo>.GetValuesInArray();
            }
        }

        /// <summary>
        /// Detail managers wrap the model's detail collections; they are created in
        /// InitializeDetails and read when restoring saved databases and the server.
        /// </summary>
        public TareaProgramadaDetBaseDeDatosMngViewModel DetailTareaProgramadaDetBaseDeDatos { get; set; }
        public TareaProgramadaDetDestinoDeRespaldoMngViewModel DetailTareaProgramadaDetDestinoDeRespaldo { get; set; }
        /// <summary>
        /// Replaced wholesale by ListDatabases when a server returns databases, and cleared in
        /// place when the server or authentication mode changes.
        /// </summary>
        public ObservableCollection<DatabaseViewModel> ArrayBasesDeDatos {
            get { return _ArrayBasesDeDatos; }
            set {
                if (_ArrayBasesDeDatos != value) {
                    _ArrayBasesDeDatos = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.ArrayBasesDeDatosPropertyName);
                }
            }
        }
        public string SaveButtonText {
            get { return _SaveButtonText; }
            set {
                if (_SaveButtonText != value) {
                    _SaveButtonText = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.SaveButtonTextPropertyName);
                }
            }
        }
        public string BackButtonTest {
            get { return _BackButtonTest; }
            set {
                if (_BackButtonTest != value) {
                    _BackButtonTest = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.BackButtonTestPropertyName);
                }
            }
        }
        public string NextButtonText {
            get { return _NextButtonText; }
            set {
                if (_NextButtonText != value) {
                    _NextButtonText = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.NextButtonTextPropertyName);
                }
            }
        }
        /// <summary>
        /// Changing the server resets the whole database step: the command is re-queried, the old
        /// list is emptied, the tri-state flag is reset and databases are listed again without an
        /// alert.
        /// </summary>
        public string Servidor {
            get { return _Servidor; }
            set {
                if (_Servidor != value) {
                    _Servidor = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.ServidorPropertyName);
                    ListDatabasesCommand.RaiseCanExecuteChanged();
                    // Cleared first because ListDatabases only replaces the collection when the
                    // new server returns databases; without this, the previous server's databases
                    // would stay listed.
                    if(ArrayBasesDeDatos != null) {
                        ArrayBasesDeDatos.Clear();
                    }
                    AllDatabaseAreSelected = false;
                    ListDatabases(false);
                }
            }
        }
        public string[] ArrayInstances {
            get { return _ArrayInstances; }
            set {
                if (_ArrayInstances != value) {
                    _ArrayInstances = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.ArrayInstancesPropertyName);
                }
            }
        }
        public eModoDeAutenticacion[] ArrayModoDeAutenticacion {
            get {
                return LibEnumHelper<eModoDeAutenticacion>.GetValuesInArray();
            }
        }
        /// <summary>
        /// Each page change re-queries every command whose availability depends on the page.
        /// </summary>
        public int CurrentIndex {
            get { return _CurrentIndex; }
            set {
                if (_CurrentIndex != value) {
                    _CurrentIndex = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.CurrentIndexPropertyName);
                    BackButtonCommand.RaiseCanExecuteChanged();
                    NextButtonCommand.RaiseCanExecuteChanged();
                    ListDatabasesCommand.RaiseCanExecuteChanged();
                    InsertarDestinoDeRespaldoCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Checked database names joined with ";", for example "A;B"; it is set only in
        /// ExecuteAction and then read into the scheduler task's description.
        /// </summary>
        public string BasesDeDatos { get; private set; }

        public TareaProgramadaMngViewModel Manager { get; private set; }
        /// <summary>
        /// Every stored backup destination, each wrapped with a Seleccionado flag; it is an
        /// auto-property, so replacing it needs an explicit notification.
        /// </summary>
        public List<DestinoDeRespaldoViewModel> DestinoDeRespaldoManager { get; private set; }
        #endregion Propiedades de la Clase

        #region Validaciones
        /// <summary>
        /// Combines the attribute-based errors with three form rules (a checked database, a
        /// selected destination, a chosen day) into one newline-separated text; it is empty when
        /// all rules hold.
        /// </summary>
        public override string Error {
            get {
                List<string> vErrors = new List<string>(BuildValidationErrors());
                if (ArrayBasesDeDatos == null || !ArrayBasesDeDatos.Any(i => i.IsChecked)) {
                    vErrors.Add("Por favor seleccione por lo menos una base de datos para respaldar.");
                }
                if (DestinoDeRespaldoManager == null || !DestinoDeRespaldoManager.Any(i => i.Seleccionado)) {
                    vErrors.Add("Por favor seleccione por lo menos un destino del respaldo.");
                }
                if (!SeleccionadoAlmenosUnDia()) {
                    vErrors.Add("Por favor seleccione por lo menos un día de respaldo.");
                }
                return string.Join(Environment.NewLine, vErrors);
            }
        }
        #endregion Validaciones

        #region Commands

        public RelayCommand BackButtonCommand { get; set; }
        public RelayCommand NextButtonCommand { get; set; }
        public RelayCommand ChooseInstanceCommand { get; set; }
        public RelayCommand ListDatabasesCommand { get; set; }
        public RelayCommand InsertarDestinoDeRespaldoCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// ChooseInstanceCommand has no CanExecute delegate, so it is always enabled; the others
        /// depend on CurrentIndex and, for listing, on the server and credentials.
        /// </summary>
        protected override void InitializeCommands() {
            base.InitializeCommands();
            BackButtonCommand = new RelayCommand(ExecuteBackButtonCommand, CanExecuteBackButtonCommand);
            NextButtonCommand = new RelayCommand(ExecuteNextButtonCommand, CanExecuteNextButtonCommand);
            ChooseInstanceCommand = new RelayCommand(ExecuteChooseInstanceCommand);
            ListDatabasesCommand = new RelayCommand(ExecuteListDatabasesCommand, CanExecuteListDatabasesCommand);
            InsertarDestinoDeRespaldoCommand = new RelayCommand(ExecuteInsertarDestinoDeRespaldoCommand, CanExecuteInsertarDestinoDeRespaldoCommand);
        }

        /// <summary>
        /// Supplies clsTareaProgramadaNav as this form's business component.
        /// </summary>
        protected override  ILibBusinessMasterComponentWithSearch<IList<TareaProgramada>,IList<TareaProgramada>> GetBusinessComponent() {
            return new clsTareaProgramadaNav();
        }

        /// <summary>
        /// Wraps the model's two detail lists in manager view models and loads every stored
        /// destination, so all of them can be offered with the saved ones marked later in
        /// LoadValues.
        /// </summary>
        protected override  void InitializeDetails() {
            DetailTareaProgramadaDetBaseDeDatos = new TareaProgramadaDetBaseDeDatosMngViewModel(this, Model.DetailTareaProgramadaDetBaseDeDatos, Action);
            DetailTareaProgramadaDetDestinoDeRespaldo = new TareaProgramadaDetDestinoDeRespaldoMngViewModel(this, Model.DetailTareaProgramadaDetDestinoDeRespaldo, Action);
            IDestinoDeRespaldoPdn pdn = new clsDestinoDeRespaldoNav();
            DestinoDeRespaldoManager = pdn.GetData().ConvertAll<DestinoDeRespaldoViewModel>(i => new DestinoDeRespaldoViewModel(i, Action));
       
        }

        /// <summary>
        /// On insert all seven days default to true. The instance lookup then sets Servidor, which
        /// lists its databases, before LoadValues applies the saved or default selections.
        /// </summary>
        public override void InitializeViewModel(eAccionSR valAction) {
            base.InitializeViewModel(valAction);
            if (Action == eAccionSR.Insertar) {
                RespaldarLunes = true;
                RespaldarMartes = true;
                RespaldarMiercoles = true;
                RespaldarJueves = true;
                RespaldarViernes = true;
                RespaldarSabado = true;
                RespaldarDomingo = true;
            }
            ExecuteChooseInstanceCommand();
            // Queued on the caller's (UI) thread, which the bound lists and commands belong to.
            Task.Factory.StartNew(() => {
                LoadValues();
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, System.Threading.SynchronizationContext.Current == null ? System.Threading.Tasks.TaskScheduler.Default : System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
       
        /// <summary>
        /// Removes the ribbon's Modificar action and adds a group with the new-destination button
        /// to the first tab.
        /// </summary>
        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            RibbonData.RemoveRibbonControl("Acciones", "Modificar");
            RibbonData.TabDataCollection[0].AddTabGroupData(ListDatabasesRibbonButton());
        }

        /// <summary>
        /// The group holds only the "Nuevo destino" button bound to
        /// InsertarDestinoDeRespaldoCommand, so it is enabled only on page 2.
        /// </summary>
        LibRibbonGroupData ListDatabasesRibbonButton() {
            LibRibbonGroupData vLibRibbonGroupData = new LibRibbonGroupData("");
            vLibRibbonGroupData.AddRibbonControlData(new LibRibbonButtonData() {
                Label = "Nuevo destino",
                LargeImage = new Uri("/LibCyretra.Aos.UI.WpfRD;component/Images/add.png", System.UriKind.Relative),
                Command = InsertarDestinoDeRespaldoCommand,
                ToolTipTitle = "Nuevo destino",
                ToolTipDescription = "Agrega un nuevo destino de respaldo",
            });
            return vLibRibbonGroupData;
        }

        #region Command Methods
        /// <summary>
        /// Saving additionally requires unsaved changes; IsDirty is raised by the setters and by
        /// any change on a listed database item.
        /// </summary>
        protected override bool CanExecuteAction() {
            return base.CanExecuteAction() && IsDirty;
        }

        protected override void ExecuteAction() {
            try {
                // The database detail is rebuilt only when databases are listed; with an empty or
                // null list the model keeps whatever database detail it already had.
                if (ArrayBasesDeDatos != null && ArrayBasesDeDatos.Count > 0) {
                    // Filled before saving so CrearOActualizarTareaProgramada, which runs after
                    // the save, can put the names into the task description.
                    BasesDeDatos = string.Join(";", ArrayBasesDeDatos.Where(i => i.IsChecked).Select(i => i.Name));
                    Model.DetailTareaProgramadaDetBaseDeDatos = new ObservableCollection<TareaProgramadaDetBaseDeDatos>();
                    foreach(DatabaseViewModel i in ArrayBasesDeDatos) {
                        if (i.IsChecked) {
                            // Each checked database is stored with the server currently chosen,
                            // which ExecuteChooseInstanceCommand reads back from the first saved
                            // row on the next edit.
                            Model.DetailTareaProgramadaDetBaseDeDatos.Add(new TareaProgramadaDetBaseDeDatos() {
                                                                              IDTareaProgramada = Model.ID,
                                                                              Nombre = i.Name,
                                                                              Servidor = Servidor
                                                                          });
                        }
                    }
                }


                // The destination detail is always rebuilt from the Seleccionado flags, so
                // unselected destinations are dropped from the model.
                if (DestinoDeRespaldoManager != null) {
                    Model.DetailTareaProgramadaDetDestinoDeRespaldo = new ObservableCollection<TareaProgramadaDetDestinoDeRespaldo>();
                    foreach (DestinoDeRespaldoViewModel destino in DestinoDeRespaldoManager) {
                        if (destino.Seleccionado) {
                            Model.DetailTareaProgramadaDetDestinoDeRespaldo.Add(new TareaProgramadaDetDestinoDeRespaldo() {
                                ConsecutivoDestinoDeRespaldo = destino.Consecutivo,
                                IDTareaProgramada = ID
                            });
                        }
                    }
                }

                // The base save runs only after both detail collections reflect the current
                // choices.
                base.ExecuteAction();
            } catch (AccessViolationException) {
                // This exception is rethrown, while any other is shown to the user and swallowed;
                // the same pattern recurs in the command handlers below.
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
        }

        /// <summary>
        /// Because CanExecuteAction depends on IsDirty, every notification re-queries the save
        /// command; the null check covers notifications raised before InitializeCommands has
        /// created it.
        /// </summary>
        protected override void RaisePropertyChanged(string propertyName) {
            base.RaisePropertyChanged(propertyName);
            if (ExecuteActionCommand != null) {
                ExecuteActionCommand.RaiseCanExecuteChanged();
            }
        }

        protected override void ExecuteProcessAfterAction() {
            base.ExecuteProcessAfterAction();
            // The && means a deletion never touches the scheduler; the summary appears only when
            // registration returned true.
            if (Action != eAccionSR.Eliminar && CrearOActualizarTareaProgramada()) {
                // Same text as Programacion, wrapped in parentheses for the sentence below, e.g.
                // "(Diariamente a las 02:30 PM)."
                string programacion = string.Format("({0} a las {1:hh:mm tt}).", ObtenerDiasDeBackup(), new DateTime(RespaldarALaHora.Ticks));
                StringBuilder message = new StringBuilder();
                message.AppendLine("Ya se tiene toda la información necesaria para trabajar.");
                message.AppendFormat("Los respaldos se copiaran hacia los destinos configurados en el horario establecido {0}.", programacion);
                message.AppendLine();
                message.AppendLine();
                message.AppendLine("Podrá revisar el historial de respaldo en la bitácora");
                LibMessages.MessageBox.Information(this, message.ToString(), "¡Configuración Exitosa!");
            }
        }
        /// <summary>
        /// Back is available on pages 1 and 2, Next on pages 0 and 1.
        /// </summary>
        private bool CanExecuteBackButtonCommand() {
            return CurrentIndex > 0;
        }

        private bool CanExecuteNextButtonCommand() {
            return CurrentIndex < 2;
        }

        /// <summary>
        /// Listing needs a non-blank server that appears in ArrayInstances (compared with
        /// S1IsEqualToS2), both credentials when SQL Server authentication is used, and page 1.
        /// </summary>
        private bool CanExecuteListDatabasesCommand() {
            bool result = !string.IsNullOrWhiteSpace(Servidor) && ArrayInstances.Where(i => i.S1IsEqualToS2(Servidor)).Count() > 0;
            if (result && UseSqlAuthentication) {
                result = result && !string.IsNullOrWhiteSpace(UsuarioSQLServer);
                result = result && !string.IsNullOrWhiteSpace(ClaveSQLServer);
            }
            return result && CurrentIndex == 1;
        }

        /// <summary>
        /// New destinations can be added only on the destination page, index 2.
        /// </summary>
        private bool CanExecuteInsertarDestinoDeRespaldoCommand() {
            return CurrentIndex == 2;
        }
		private void ExecuteBackButtonCommand() {
            try {
                if (CurrentIndex > 0) {
                    CurrentIndex--;
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
		}
		private void ExecuteNextButtonCommand() {
            try {
                if (CurrentIndex < 2) {
                    CurrentIndex++;
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
        }
        /// <summary>
        /// Fills ArrayInstances with the local SQL Server instances and picks one. An existing task
        /// reuses the server of its first saved database; otherwise the instance named in the
        /// application's connection string is preferred, falling back to the first instance found.
        /// Each assignment to Servidor also lists that server's databases.
        /// </summary>
        private void ExecuteChooseInstanceCommand() {
            try {
                ArrayInstances = clsBrlLibs.ListLocalSqlInstances().ToArray();
                if (ArrayInstances != null && ArrayInstances.Length > 0) {
                    if (DetailTareaProgramadaDetBaseDeDatos != null && DetailTareaProgramadaDetBaseDeDatos.HasItems) {
                        TareaProgramadaDetBaseDeDatosViewModel vDatabase = DetailTareaProgramadaDetBaseDeDatos.Items.FirstOrDefault();
                        if (vDatabase != null) {
                            Servidor = vDatabase.Servidor;
                        }
                    } else {
                        // Example: a DataSource of "PC\SQLEXPRESS" splits into two parts and gives
                        // "SQLEXPRESS"; a DataSource without a backslash leaves the name empty, so
                        // the first instance is chosen.
                        SqlConnectionStringBuilder vCnn = new SqlConnectionStringBuilder(new LibAppConfig().ReadCnn());
                        string vInstanceName = string.Empty;
                        var vDefaultDataSource = vCnn.DataSource.Split('\\');
                        if (vDefaultDataSource != null && vDefaultDataSource.Length > 1) {
                            vInstanceName = vDefaultDataSource[1];
                        }
                        // This match uses exact, case-sensitive string equality, unlike the
                        // S1IsEqualToS2 checks elsewhere.
                        var vServidor = ArrayInstances.Where(i => i == vInstanceName).FirstOrDefault();
                        if (!LibString.IsNullOrEmpty(vServidor, true)) {
                            Servidor = vServidor;
                        } else {
                            Servidor = ArrayInstances[0];
                        }
                    }
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
        }

        private void ExecuteListDatabasesCommand() {
            try {
                ListDatabases();
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs the destination module's own create command, then reloads every destination. The
        /// reloaded list holds new view models, so the selections are restored from the model's
        /// destination detail before the list is notified.
        /// </summary>
        private void ExecuteInsertarDestinoDeRespaldoCommand() {
            try {
                DestinoDeRespaldoMngViewModel destinoManager = new DestinoDeRespaldoMngViewModel();
                if (destinoManager.CreateCommand.CanExecute(null)) {
                    destinoManager.CreateCommand.Execute(null);
                    IDestinoDeRespaldoPdn pdn = new clsDestinoDeRespaldoNav();
                    DestinoDeRespaldoManager = pdn.GetData().ConvertAll<DestinoDeRespaldoViewModel>(i => new DestinoDeRespaldoViewModel(i, Action));
                    if(Model != null && Model.DetailTareaProgramadaDetDestinoDeRespaldo != null) {
                        foreach (TareaProgramadaDetDestinoDeRespaldo vDestino in Model.DetailTareaProgramadaDetDestinoDeRespaldo) {
                            DestinoDeRespaldoViewModel dataDestino = DestinoDeRespaldoManager.Where(i => i.Consecutivo == vDestino.ConsecutivoDestinoDeRespaldo).FirstOrDefault();
                            if(dataDestino != null) {
                                dataDestino.Seleccionado = true;
                            }
                        }
                    }
                    // DestinoDeRespaldoManager has no notifying setter, so the new list reaches
                    // the view only through this explicit notification.
                    RaisePropertyChanged(() => DestinoDeRespaldoManager);
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
		}
        #endregion Command Methods
        #endregion Metodos Generados

        #region Metodos de apoyo
        /// <summary>
        /// Registers or replaces the Windows Task Scheduler task that runs the backup, returning
        /// true on success. With no listed databases it returns false before touching the
        /// scheduler; failures are shown and also give false.
        /// </summary>
        private bool CrearOActualizarTareaProgramada() {
            bool result = false;
            if(ArrayBasesDeDatos == null || ArrayBasesDeDatos.Count == 0) {
                return false;
            }
            try {
                // A connection to the local Task Scheduler service; the task is registered in the
                // root folder "\".
                TaskScheduler.TaskScheduler scheduler = new TaskScheduler.TaskScheduler();
                scheduler.Connect();

                TaskScheduler.ITaskFolder taskFolder = scheduler.GetFolder(@"\");
                TaskScheduler.ITaskDefinition task = scheduler.NewTask(0);
                task.RegistrationInfo.Description = "Ejecuta repaldo de las bases de datos Cyretra. \n" +
                                                    $"Bases de datos a respaldar: {BasesDeDatos}. \n" +
                                                    $"Ubicación de respaldos: {clsBackupManager.GetRutaLocalDeRespaldo()}";
                task.RegistrationInfo.Author = Environment.UserName;
                // Runs with the highest run level, is left enabled and visible, and ignores a new
                // start while an instance is still running.
                task.Principal.RunLevel = TaskScheduler._TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                task.Settings.Enabled = true;
                task.Settings.Hidden = false;
                task.Settings.Compatibility = TaskScheduler._TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2;
                task.Settings.MultipleInstances = TaskScheduler._TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;
                // The task runs on battery and may be started on demand. A failed run is retried
                // up to 3 times, 10 minutes apart (ISO 8601 duration). A missed start runs as soon
                // as possible.
                task.Settings.StopIfGoingOnBatteries = false;
                task.Settings.DisallowStartIfOnBatteries = false;
                task.Settings.AllowDemandStart = true;
                task.Settings.RestartCount = 3;
                task.Settings.RestartInterval = "PT10M";
                task.Settings.StartWhenAvailable = true;
                TaskScheduler.ITriggerCollection triggers = task.Triggers;

                // All seven days give a daily trigger; any other combination gives a weekly
                // trigger whose day mask comes from ObtenerDiasDeLaSemana.
                if (RespaldarDiariamente()) {
                    TaskScheduler.IDailyTrigger trigger = triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY) as TaskScheduler.IDailyTrigger;
                    trigger.Enabled = true;
                    // The start boundary is today's date, then "T" and the time, e.g. "…T14:30:00"
                    // for 14:30; the time is later repeated on each scheduled day.
                    trigger.StartBoundary = DateTime.Today.ToString("yyyy-MM-dd") + "T" + new TimeSpan(RespaldarALaHora.Ticks).ToString();
                    // The Task Scheduler's own default limit, so a long backup is not stopped.
                    trigger.ExecutionTimeLimit = "PT72H";
                } else {
                    TaskScheduler.IWeeklyTrigger trigger = triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY) as TaskScheduler.IWeeklyTrigger;
                    trigger.Enabled = true;
                    trigger.StartBoundary = DateTime.Today.ToString("yyyy-MM-dd") + "T" + new TimeSpan(RespaldarALaHora.Ticks).ToString();
                    trigger.DaysOfWeek = ObtenerDiasDeLaSemana();
                }

                TaskScheduler.IActionCollection actions = task.Actions;
                TaskScheduler.IExecAction action = actions.Create(TaskScheduler._TASK_ACTION_TYPE.TASK_ACTION_EXEC) as TaskScheduler.IExecAction;
                // The action runs MiBackup.exe from the application's own directory. Its arguments
                // look like "task=<ID> backup=A,B", with the checked database names separated by
                // commas.
                action.Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MiBackup.exe");
                action.Arguments = string.Format("task={0} backup={1}", ID, string.Join(",", ArrayBasesDeDatos.Where(i => i.IsChecked).Select(i => i.Name)));
                // The task name is fixed and the flags combine create and update, so every save
                // replaces the same single task rather than adding another.
                taskFolder.RegisterTaskDefinition("CyretraMiBackUpV2_BackupDatabaseTask", task, (int)TaskScheduler._TASK_CREATION.TASK_UPDATE | (int)TaskScheduler._TASK_CREATION.TASK_CREATE, null, null, TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
                result = true;
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }
            return result;
        }

        /// <summary>
        /// True only when all seven days are chosen.
        /// </summary>
        private bool RespaldarDiariamente() {
            return RespaldarLunes && RespaldarMartes && RespaldarMiercoles && RespaldarJueves && RespaldarViernes && RespaldarSabado && RespaldarDomingo;
        }

        /// <summary>
        /// Builds the Task Scheduler day mask: Sunday 1, Monday 2, Tuesday 4, up to Saturday 64.
        /// Example: Monday, Wednesday and Friday give 2|8|32 = 42.
        /// </summary>
        private Int16 ObtenerDiasDeLaSemana() {
            int result = 0;
            if (RespaldarDomingo) {
                result = 1;
            }
            if (RespaldarLunes) {
                result |= 2;
            }
            if (RespaldarMartes) {
                result |= 4;
            }
            if (RespaldarMiercoles) {
                result |= 8;
            }
            if (RespaldarJueves) {
                result |= 16;
            }
            if (RespaldarViernes) {
                result |= 32;
            }
            if (RespaldarSabado) {
                result |= 64;
            }
            // With no day chosen the mask becomes 127, all seven bits, i.e. every day.
            if (result == 0) {
                result = 127;
            }
            return Convert.ToInt16(result);
        }

        /// <summary>
        /// Lists the chosen day names in Monday-to-Sunday order, e.g. "Lunes, Viernes". When every
        /// day is chosen the list is skipped, and both that case and the no-day case return
        /// "Diariamente".
        /// </summary>
        private string ObtenerDiasDeBackup() {
            List<string> result = new List<string>();
            if (!RespaldarDiariamente()) {
                if (RespaldarLunes) {
                    result.Add("Lunes");
                }
                if (RespaldarMartes) {
                    result.Add("Martes");
                }
                if (RespaldarMiercoles) {
                    result.Add("Miércoles");
                }
                if (RespaldarJueves) {
                    result.Add("Jueves");
                }
                if (RespaldarViernes) {
                    result.Add("Viernes");
                }
                if (RespaldarSabado) {
                    result.Add("Sábado");
                }
                if (RespaldarDomingo) {
                    result.Add("Domingo");
                }
            }
            if (result.Count > 0) {
                return string.Join(", ", result.ToArray());
            }
            return "Diariamente";
        }


        /// <summary>
        /// Attached to every listed database so that any change on an item, such as checking it,
        /// enables saving.
        /// </summary>
        private void OnDatabasePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            IsDirty = true;
        }

        /// <summary>
        /// Detaches the dirty handler from the old items, queries the server's databases and
        /// replaces the collection only when some come back, then reattaches the handler. With
        /// valShowAlert true, an empty result shows an alert instead.
        /// </summary>
        private void ListDatabases(bool valShowAlert = true) {
            if(ArrayBasesDeDatos != null) {
                ArrayBasesDeDatos.ToList().ForEach(i => i.PropertyChanged -= OnDatabasePropertyChanged);
            }
            string vClave = string.Empty;
            try {
                // The stored password goes through SymDecryptDES; if that throws, an empty
                // password is used instead.
                vClave = ClaveSQLServer.SymDecryptDES();
            } catch(Exception) {
            }
            string[] result = new clsMiBackupSttsNav().GetBasesDeDatosDelServidor(Servidor, UseSqlAuthentication, UsuarioSQLServer, vClave);
            if (result != null && result.Length > 0) {
                // Each new item first gets the handler that keeps AllDatabaseAreSelected in step
                // with its IsChecked.
                ArrayBasesDeDatos = new ObservableCollection<DatabaseViewModel>(result.Select(i => RegisterIsCheckedChanged(new DatabaseViewModel() { Name = i })).ToList());
            }
            if (ArrayBasesDeDatos == null || ArrayBasesDeDatos.Count == 0) {
                if (valShowAlert) {
                    LibMessages.MessageBox.Alert(this, "No se encontraron bases de datos Gálac en el servidor " + Servidor, "Listar Bases de Datos");
                }
            } else {
                if (ArrayBasesDeDatos != null) {
                    ArrayBasesDeDatos.ToList().ForEach(i => i.PropertyChanged += OnDatabasePropertyChanged);
                }
            }
        }
        /// <summary>
        /// Set while AllDatabaseAreSelected pushes one value to every item, so the per-item
        /// handlers skip recounting until the bulk update ends.
        /// </summary>
        private bool _IsCheckingAll = false;

        /// <summary>
        /// Hooks a handler that recomputes the tri-state after each IsChecked change. Example with
        /// 5 databases: 3 checked gives null, 5 gives true, 0 gives false. Any exception inside the
        /// handler is swallowed.
        /// </summary>
        private DatabaseViewModel RegisterIsCheckedChanged(DatabaseViewModel valViewModel) {
            if(valViewModel != null) {
                valViewModel.PropertyChanged += (s, e) => {
                    try {
                        if(!_IsCheckingAll && e.PropertyName.S1IsEqualToS2(DatabaseViewModel.IsCheckedPropertyName)) {
                            int vCountCheck = ArrayBasesDeDatos.Where(i => i.IsChecked == true).Count();
                            if(vCountCheck > 0 && vCountCheck != ArrayBasesDeDatos.Count) {
                                AllDatabaseAreSelected = null;
                            } else if(vCountCheck == ArrayBasesDeDatos.Count) {
                                AllDatabaseAreSelected = true;
                            } else if(vCountCheck == 0) {
                                AllDatabaseAreSelected = false;
                            }
                        }
                    } catch(Exception) {
                    }
                };
            }
            return valViewModel;
        }

        /// <summary>
        /// Setting true or false checks or unchecks every listed database; null, which the item
        /// handlers set for a partial selection, leaves the items unchanged.
        /// </summary>
        public bool? AllDatabaseAreSelected {
            get { return _AllDatabaseAreSelected; }
            set {
                if(_AllDatabaseAreSelected != value) {
                    _AllDatabaseAreSelected = value;
                    RaisePropertyChanged(TareaProgramadaViewModel.AllDatabaseAreSelectedPropertyName);
                    OnAllDatabaseAreSelectedChanged();
                }
            }
        }

        private void OnAllDatabaseAreSelectedChanged() {
            if(ArrayBasesDeDatos != null) {
                if(AllDatabaseAreSelected.HasValue) {
                    bool vIsChecked = AllDatabaseAreSelected.Value;
                    // Without the flag, each item change in the loop would recount a partial
                    // selection, set the tri-state to null and reenter this method.
                    _IsCheckingAll = true;
                    ArrayBasesDeDatos.ToList().ForEach(i => i.IsChecked = vIsChecked);
                    _IsCheckingAll = false;
                }
            }
        }

        /// <summary>
        /// Runs after initialization has been queued. For an existing task it lists the saved
        /// server's databases and checks the saved ones, then marks the saved destinations. For a
        /// new task it checks every database and destination. Finally it re-notifies Servidor.
        /// </summary>
        private void LoadValues() {
            if (Action != eAccionSR.Insertar) {
                if (!string.IsNullOrWhiteSpace(Servidor) && ArrayInstances.Where(i => i.S1IsEqualToS2(Servidor)).Count() > 0) {
                    ListDatabases(false);
                }
                if (ArrayBasesDeDatos != null) {
                    // The dirty handler is detached while saved choices are restored, so loading a
                    // record does not count as an edit.
                    ArrayBasesDeDatos.ToList().ForEach(i => i.PropertyChanged -= OnDatabasePropertyChanged);
                    foreach (TareaProgramadaDetBaseDeDatosViewModel vDatabase in DetailTareaProgramadaDetBaseDeDatos.Items) {
                        DatabaseViewModel dataDatabase = ArrayBasesDeDatos.Where(i => i.Name.S1IsEqualToS2(vDatabase.Nombre)).FirstOrDefault();
                        if (dataDatabase != null) {
                            dataDatabase.IsChecked = true;
                        }
                    }
                    ArrayBasesDeDatos.ToList().ForEach(i => i.PropertyChanged += OnDatabasePropertyChanged);
                }
                if (Model != null && Model.DetailTareaProgramadaDetDestinoDeRespaldo != null) {
                    foreach (TareaProgramadaDetDestinoDeRespaldo vDestino in Model.DetailTareaProgramadaDetDestinoDeRespaldo) {
                        DestinoDeRespaldoViewModel dataDestino = DestinoDeRespaldoManager.Where(i => i.Consecutivo == vDestino.ConsecutivoDestinoDeRespaldo).FirstOrDefault();
                        if (dataDestino != null) {
                            dataDestino.Seleccionado = true;
                        }
                    }
                }
            } else {
                if (ArrayBasesDeDatos != null) {
                    // For a new task the dirty handler stays attached, so pre-checking every
                    // database marks the form dirty and allows saving.
                    ArrayBasesDeDatos.ToList().ForEach(i => i.IsChecked = true);
                }
                if (DestinoDeRespaldoManager != null) {
                    DestinoDeRespaldoManager.ToList().ForEach(i => i.Seleccionado = true);
                }
            }
            // Re-notifies Servidor so bindings pick up the server that may have been set while the
            // view was still initializing.
            RaisePropertyChanged(TareaProgramadaViewModel.ServidorPropertyName);
        }

        /// <summary>
        /// True only when both detail lists, saved databases and saved destinations, are empty.
        /// </summary>
        public bool IsRequiredUpdate() {
            return DetailTareaProgramadaDetBaseDeDatos.Items.Count == 0 && DetailTareaProgramadaDetDestinoDeRespaldo.Items.Count == 0;
        }

        /// <summary>
        /// Backs the at-least-one-day rule in Error.
        /// </summary>
        private bool SeleccionadoAlmenosUnDia() {
            return RespaldarDomingo || RespaldarLunes || RespaldarMartes ||
                    RespaldarMiercoles || RespaldarJueves || RespaldarViernes ||
                    RespaldarSabado;
        }
        #endregion Metodos de apoyo
    }
}
