// Stand-in for the maker's framework (LibCyretra.Aos.UI.Mvvm view models): the ribbon, the editor
// and list flows, validation from the attributes, and the save through the business component.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Base.Report;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UI.Mvvm.Interfaces;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Printing;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UI.Mvvm.Validation;
using LibCyretra.Aos.UI.Mvvm.ViewModel;

namespace LibCyretra.Aos.UI.Mvvm.Interfaces {
    public interface ILibInputViewModel<T> {
        T GetModel();
        void InitializeViewModel(eAccionSR valAction);
    }
}

namespace LibCyretra.Aos.UI.Mvvm.ViewModel {
    /// <summary>
    /// A screen: its title, ribbon and the request to close it.
    /// </summary>
    public abstract class LibViewModel : ViewModelBase {
        string _Title;
        LibRibbonData _RibbonData;

        public abstract string ModuleName { get; }

        public string Title {
            get { return _Title ?? ModuleName; }
            set {
                if (_Title != value) {
                    _Title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public LibRibbonData RibbonData {
            get { return _RibbonData; }
            protected set {
                _RibbonData = value;
                RaisePropertyChanged("RibbonData");
            }
        }

        public bool? DialogResult { get; set; }
        public RelayCommand CloseCommand { get; private set; }
        public event EventHandler RequestClose;

        protected virtual void InitializeCommands() {
            CloseCommand = new RelayCommand(RaiseRequestCloseEvent);
        }

        /// <summary>
        /// One tab whose group "Acciones" holds "Salir".
        /// </summary>
        protected virtual void InitializeRibbon() {
            RibbonData = NewRibbon(new LibRibbonGroupData("Acciones"));
            RibbonData.TabDataCollection[0].GroupDataCollection[0].AddRibbonControlData(new LibRibbonButtonData() { Label = "Salir", Command = CloseCommand });
        }

        protected static LibRibbonData NewRibbon(params LibRibbonGroupData[] valGroups) {
            var vRibbon = new LibRibbonData();
            var vTab = new LibRibbonTabData();
            vTab.GroupDataCollection.AddRange(valGroups);
            vRibbon.TabDataCollection.Add(vTab);
            return vRibbon;
        }

        public void RaiseRequestCloseEvent() {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when the screen may close.
        /// </summary>
        public virtual bool OnClosing() {
            return true;
        }
    }

    /// <summary>
    /// Edits one record: validation from the attributes, and the action (insert, update, delete)
    /// saved through the business component.
    /// </summary>
    public abstract class LibInputViewModelBase<T, TBc> : LibViewModel, IDataErrorInfo, ILibInputViewModel<T>
        where T : class
        where TBc : class, ILibBusinessComponent<IList<T>, IList<T>> {
        TBc _BusinessComponent;

        protected LibInputViewModelBase(T initModel, eAccionSR initAction) {
            Model = initModel;
            Action = initAction;
            InitializeCommands();
        }

        public T Model { get; protected set; }
        public eAccionSR Action { get; private set; }
        public bool IsDirty { get; set; }
        public string DefaultFocusedPropertyName { get; set; }
        public bool CloseOnActionComplete { get; set; }
        public bool IsVisibleLastModifiedRegion { get; set; } = true;
        public RelayCommand ExecuteActionCommand { get; private set; }

        public bool IsReadOnly {
            get { return Action != eAccionSR.Insertar && !IsUpdate(Action); }
        }

        protected TBc BusinessComponent {
            get { return _BusinessComponent ?? (_BusinessComponent = GetBusinessComponent()); }
        }

        public T GetModel() {
            return Model;
        }

        protected abstract TBc GetBusinessComponent();
        protected abstract T FindCurrentRecord(T valModel);

        protected virtual void InitializeLookAndFeel(T valModel) {
        }

        protected override void InitializeCommands() {
            base.InitializeCommands();
            ExecuteActionCommand = new RelayCommand(ExecuteAction, CanExecuteAction);
        }

        /// <summary>
        /// The action's button ("Insertar", "Modificar" or "Eliminar") goes before "Salir".
        /// </summary>
        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            string vLabel = Action == eAccionSR.Insertar ? "Insertar" : Action == eAccionSR.Eliminar ? "Eliminar" : IsUpdate(Action) ? "Modificar" : null;
            if (vLabel != null) {
                RibbonData.TabDataCollection[0].GroupDataCollection[0].ControlDataCollection.Insert(0, new LibRibbonButtonData() { Label = vLabel, Command = ExecuteActionCommand });
            }
        }

        public virtual void InitializeViewModel(eAccionSR valAction) {
            InitializeViewModel(valAction, null);
        }

        /// <summary>
        /// Except for an insert, the record is read again from storage first.
        /// </summary>
        public virtual void InitializeViewModel(eAccionSR valAction, string valCustomAction) {
            Action = valAction;
            if (valAction != eAccionSR.Insertar) {
                T vRecord = FindCurrentRecord(Model);
                if (vRecord != null) {
                    Model = vRecord;
                }
            }
            InitializeLookAndFeel(Model);
            InitializeRibbon();
            IsDirty = false;
        }

        protected virtual bool CanExecuteAction() {
            return !IsReadOnly || Action == eAccionSR.Eliminar;
        }

        /// <summary>
        /// An insert or update with validation errors is refused with a warning; a save closes
        /// the screen when CloseOnActionComplete.
        /// </summary>
        protected virtual void ExecuteAction() {
            try {
                string vErrors = Action == eAccionSR.Eliminar ? string.Empty : Error;
                if (!string.IsNullOrEmpty(vErrors)) {
                    LibMessages.MessageBox.Warning(this, vErrors, ModuleName);
                } else if (BusinessComponent.DoAction(new List<T>() { Model }, Action)) {
                    IsDirty = false;
                    ExecuteProcessAfterAction();
                    if (CloseOnActionComplete) {
                        DialogResult = true;
                        RaiseRequestCloseEvent();
                    }
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx, ModuleName);
            }
        }

        protected virtual void ExecuteProcessAfterAction() {
        }

        protected virtual bool ExecuteSpecialAction(string valCustomAction) {
            return false;
        }

        /// <summary>
        /// Writes the record as it is now, whatever the screen's action.
        /// </summary>
        protected void UpdateRecord() {
            BusinessComponent.DoAction(new List<T>() { Model }, eAccionSR.Modificar);
            IsDirty = false;
        }

        static bool IsUpdate(eAccionSR valAction) {
            return valAction == eAccionSR.Modificar || valAction == eAccionSR.Update || valAction == eAccionSR.Actualizar || valAction == eAccionSR.Autorizar || valAction == eAccionSR.AsyGuardarCausadoQueHayan;
        }

        #region Validation
        public string this[string columnName] {
            get { return string.Join(Environment.NewLine, ValidateProperty(GetType().GetProperty(columnName))); }
        }

        public virtual string Error {
            get { return string.Join(Environment.NewLine, BuildValidationErrors()); }
        }

        protected IEnumerable<string> BuildValidationErrors() {
            return GetType().GetProperties().SelectMany(ValidateProperty).ToList();
        }

        /// <summary>
        /// LibRequired (while its IsEnabledPropertyName is true), the DataAnnotations attributes
        /// and LibCustomValidation, in that order.
        /// </summary>
        IEnumerable<string> ValidateProperty(PropertyInfo valProperty) {
            var vErrors = new List<string>();
            if (valProperty == null || valProperty.GetIndexParameters().Length > 0) {
                return vErrors;
            }
            var vAttributes = valProperty.GetCustomAttributes(true);
            if (!vAttributes.Any(a => a is LibRequiredAttribute || a is ValidationAttribute || a is LibCustomValidationAttribute)) {
                return vErrors;
            }
            object vValue = valProperty.GetValue(this, null);
            foreach (LibRequiredAttribute vRequired in vAttributes.OfType<LibRequiredAttribute>()) {
                bool vEnabled = vRequired.IsEnabledPropertyName == null || (bool)GetType().GetProperty(vRequired.IsEnabledPropertyName).GetValue(this, null);
                if (vEnabled && string.IsNullOrWhiteSpace(Convert.ToString(vValue))) {
                    vErrors.Add(vRequired.ErrorMessage ?? "El campo " + valProperty.Name + " es requerido.");
                }
            }
            foreach (ValidationAttribute vValidation in vAttributes.OfType<ValidationAttribute>()) {
                if (!vValidation.IsValid(vValue)) {
                    vErrors.Add(vValidation.FormatErrorMessage(valProperty.Name));
                }
            }
            foreach (LibCustomValidationAttribute vCustom in vAttributes.OfType<LibCustomValidationAttribute>()) {
                MethodInfo vMethod = GetType().GetMethod(vCustom.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var vResult = (ValidationResult)vMethod.Invoke(this, null);
                if (vResult != ValidationResult.Success && vResult != null) {
                    vErrors.Add(vResult.ErrorMessage);
                }
            }
            return vErrors;
        }
        #endregion //Validation
    }

    /// <summary>
    /// Lists the records of a module, sorted by OrderByMember (a property of the model), and opens
    /// the editor for each command.
    /// </summary>
    public abstract class LibMngViewModelBase<TVM, T, TBc> : LibViewModel
        where TVM : class, ILibInputViewModel<T>
        where T : class
        where TBc : class, ILibBusinessComponentWithSearch<IList<T>, IList<T>> {
        TBc _BusinessComponent;
        ObservableCollection<TVM> _Items;
        TVM _CurrentItem;
        string _OrderByMember;
        string _OrderByDirection = "ASC";

        protected LibMngViewModelBase() {
            InitializeCommands();
            InitializeRibbon();
        }

        public ObservableCollection<TVM> Items {
            get { return _Items; }
            private set {
                _Items = value;
                RaisePropertyChanged("Items");
            }
        }

        public TVM CurrentItem {
            get { return _CurrentItem; }
            set {
                if (_CurrentItem != value) {
                    _CurrentItem = value;
                    RaisePropertyChanged("CurrentItem");
                    ExecuteCommandsRaiseCanExecuteChanged();
                }
            }
        }

        public string OrderByMember {
            get { return _OrderByMember; }
            set {
                _OrderByMember = value;
                SortItems();
            }
        }

        /// <summary>
        /// "ASC" or "DESC".
        /// </summary>
        public string OrderByDirection {
            get { return _OrderByDirection; }
            set {
                _OrderByDirection = value;
                SortItems();
            }
        }

        public bool CanCreate { get { return HasAccessToModule(); } }
        public bool CanRead { get { return HasAccessToModule(); } }
        public bool CanUpdate { get { return HasAccessToModule(); } }
        public bool CanDelete { get { return HasAccessToModule(); } }
        protected bool UseInterop { get { return false; } }

        public RelayCommand CreateCommand { get; private set; }
        public RelayCommand ReadCommand { get; private set; }
        public RelayCommand UpdateCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand SearchCommand { get; private set; }

        /// <summary>
        /// The grid's columns: the view model's properties marked with LibGridColum.
        /// </summary>
        public List<ILibGridColumn> VisibleColumns {
            get {
                return typeof(TVM).GetProperties().Where(p => p.IsDefined(typeof(LibGridColumAttribute), true))
                    .Select(p => (ILibGridColumn)new LibGridColumnInfo() { Header = ((LibGridColumAttribute)p.GetCustomAttributes(typeof(LibGridColumAttribute), true)[0]).Header, DisplayMemberPath = p.Name }).ToList();
            }
        }

        protected TBc BusinessComponent {
            get { return _BusinessComponent ?? (_BusinessComponent = GetBusinessComponent()); }
        }

        protected abstract TVM CreateNewElement(T valModel, eAccionSR valAction);
        protected abstract TBc GetBusinessComponent();
        protected abstract ILibReportInfo GetDataRetrievesInstance();
        protected abstract ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibGpParams valParams);

        protected override void InitializeCommands() {
            base.InitializeCommands();
            CreateCommand = new RelayCommand(ExecuteCreateCommand, CanExecuteCreateCommand);
            ReadCommand = new RelayCommand(ExecuteReadCommand, CanExecuteReadCommand);
            UpdateCommand = new RelayCommand(ExecuteUpdateCommand, CanExecuteUpdateCommand);
            DeleteCommand = new RelayCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            SearchCommand = new RelayCommand(SearchItems, CanExecuteSearchCommand);
        }

        /// <summary>
        /// Group "Administrar" (Insertar, Modificar, Eliminar) and group "Consultas" (Consultar).
        /// </summary>
        protected override void InitializeRibbon() {
            var vAdministrar = new LibRibbonGroupData("Administrar");
            vAdministrar.AddRibbonControlData(new LibRibbonButtonData() { Label = "Insertar", Command = CreateCommand });
            vAdministrar.AddRibbonControlData(new LibRibbonButtonData() { Label = "Modificar", Command = UpdateCommand });
            vAdministrar.AddRibbonControlData(new LibRibbonButtonData() { Label = "Eliminar", Command = DeleteCommand });
            var vConsultas = new LibRibbonGroupData("Consultas");
            vConsultas.AddRibbonControlData(new LibRibbonButtonData() { Label = "Consultar", Command = ReadCommand });
            RibbonData = NewRibbon(vAdministrar, vConsultas);
        }

        protected virtual bool HasAccessToModule() {
            return true;
        }

        protected virtual bool CanExecuteCreateCommand() {
            return CanCreate;
        }

        protected virtual bool CanExecuteReadCommand() {
            return CanRead && CurrentItem != null;
        }

        protected virtual bool CanExecuteUpdateCommand() {
            return CanUpdate && CurrentItem != null;
        }

        protected virtual bool CanExecuteDeleteCommand() {
            return CanDelete && CurrentItem != null;
        }

        protected virtual bool CanExecuteSearchCommand() {
            return true;
        }

        protected virtual void ExecuteCreateCommand() {
            ShowEditorFor(null, eAccionSR.Insertar);
        }

        protected virtual void ExecuteReadCommand() {
            ShowEditorFor(CurrentItem, eAccionSR.Consultar);
        }

        protected virtual void ExecuteUpdateCommand() {
            ShowEditorFor(CurrentItem, eAccionSR.Modificar);
        }

        /// <summary>
        /// The business component may refuse the deletion before the editor opens.
        /// </summary>
        protected virtual void ExecuteDeleteCommand() {
            try {
                if (CurrentItem != null && BusinessComponent.CanBeChoosen(new List<T>() { CurrentItem.GetModel() }, eAccionSR.Eliminar)) {
                    ShowEditorFor(CurrentItem, eAccionSR.Eliminar);
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx, ModuleName);
            }
        }

        /// <summary>
        /// The list is read again when the editor is accepted.
        /// </summary>
        void ShowEditorFor(TVM valItem, eAccionSR valAction) {
            try {
                if (valAction != eAccionSR.Insertar && valItem == null) {
                    return;
                }
                TVM vViewModel = CreateNewElement(valItem == null ? null : valItem.GetModel(), valAction);
                vViewModel.InitializeViewModel(valAction);
                if (LibMessages.EditViewModel.ShowEditor(vViewModel, true) && valAction != eAccionSR.Consultar) {
                    SearchItems();
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception vEx) {
                LibMessages.RaiseError.ShowError(vEx, ModuleName);
            }
        }

        protected virtual void SearchItems() {
            Items = new ObservableCollection<TVM>(BusinessComponent.Search().Select(m => CreateNewElement(m, eAccionSR.Consultar)));
            SortItems();
            CurrentItem = Items.FirstOrDefault();
        }

        void SortItems() {
            PropertyInfo vMember = _OrderByMember == null ? null : typeof(T).GetProperty(_OrderByMember);
            if (Items == null || vMember == null) {
                return;
            }
            Func<TVM, object> vKey = i => vMember.GetValue(i.GetModel(), null);
            Items = new ObservableCollection<TVM>(LibString.S1IsEqualToS2(_OrderByDirection, "DESC") ? Items.OrderByDescending(vKey) : Items.OrderBy(vKey));
        }

        protected virtual void ExecuteCommandsRaiseCanExecuteChanged() {
            CreateCommand.RaiseCanExecuteChanged();
            ReadCommand.RaiseCanExecuteChanged();
            UpdateCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
            SearchCommand.RaiseCanExecuteChanged();
        }

        protected virtual void ExecuteInteropAction() {
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm {
    /// <summary>
    /// A screen with no record of its own.
    /// </summary>
    public abstract class LibGenericViewModel : LibViewModel {
        protected LibGenericViewModel() {
            InitializeCommands();
            InitializeRibbon();
        }
    }

    /// <summary>
    /// One row of a detail; its master writes it.
    /// </summary>
    public abstract class LibInputDetailViewModel<T> : ViewModelBase where T : class {
        protected LibInputDetailViewModel(T initModel, eAccionSR initAction) {
            Model = initModel;
            Action = initAction;
        }

        public abstract string ModuleName { get; }
        public T Model { get; private set; }
        public eAccionSR Action { get; private set; }
        public bool IsDirty { get; set; }

        protected abstract ILibBusinessDetailComponent<IList<T>, IList<T>> GetBusinessComponent();

        protected virtual void InitializeLookAndFeel(T valModel) {
        }

        public void InitializeViewModel(eAccionSR valAction) {
            InitializeViewModel(valAction, null);
        }

        public virtual void InitializeViewModel(eAccionSR valAction, string valCustomAction) {
            Action = valAction;
            InitializeLookAndFeel(Model);
        }
    }

    public abstract class LibMngViewModel<TVM, T> : LibMngViewModelBase<TVM, T, ILibBusinessComponentWithSearch<IList<T>, IList<T>>>
        where TVM : class, ILibInputViewModel<T>
        where T : class {
    }

    public abstract class LibMngMasterViewModel<TVM, T> : LibMngViewModelBase<TVM, T, ILibBusinessMasterComponentWithSearch<IList<T>, IList<T>>>
        where TVM : class, ILibInputViewModel<T>
        where T : class {
        protected bool ShowEditor(TVM valViewModel, bool isMasterEditor) {
            return LibMessages.EditViewModel.ShowEditor(valViewModel, true);
        }
    }

    /// <summary>
    /// The rows of one detail of a master.
    /// </summary>
    public abstract class LibMngDetailViewModel<TVM, T> : ViewModelBase where TVM : class {
        public abstract string ModuleName { get; }
        public string Title { get; set; }
        public ObservableCollection<TVM> Items { get; } = new ObservableCollection<TVM>();

        public bool HasItems {
            get { return Items.Count > 0; }
        }

        public void Add(TVM valViewModel) {
            Items.Add(valViewModel);
        }

        protected abstract TVM CreateNewElement(T valModel);

        protected virtual void RaiseOnCreatedEvent(TVM valViewModel) {
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Validation {
    public abstract class LibInputViewModel<T> : LibInputViewModelBase<T, ILibBusinessComponentWithSearch<IList<T>, IList<T>>> where T : class {
        protected LibInputViewModel(T initModel, eAccionSR initAction) : base(initModel, initAction) {
        }
    }

    /// <summary>
    /// A record with details, read and written together.
    /// </summary>
    public abstract class LibInputMasterViewModel<T> : LibInputViewModelBase<T, ILibBusinessMasterComponentWithSearch<IList<T>, IList<T>>> where T : class {
        protected LibInputMasterViewModel(T initModel, eAccionSR initAction) : base(initModel, initAction) {
        }

        public bool UseDetail {
            get { return true; }
        }

        protected abstract void InitializeDetails();

        /// <summary>
        /// The details are built again from the record just read.
        /// </summary>
        public override void InitializeViewModel(eAccionSR valAction, string valCustomAction) {
            base.InitializeViewModel(valAction, valCustomAction);
            if (valAction != eAccionSR.Insertar) {
                InitializeDetails();
            }
        }
    }
}
