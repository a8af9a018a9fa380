/*
 * Manages one scheduled-task record rather than a browsable list. Searching reads the stored
 * record through the navigation business component, inserting a default record when none exists,
 * and wraps it in a consult-mode view model as CurrentItem. Updating opens a copy of that record
 * in an editor and reloads it when ShowEditor returns true. The ribbon loses its consult, insert
 * and delete controls and its queries group. CreateTareaProgramadaIfNecessary lets callers start
 * that update when the current item reports it needs one.
 */
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Base.Report;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class TareaProgramadaMngViewModel : LibMngMasterViewModel<TareaProgramadaViewModel, TareaProgramada> {

        public override string ModuleName {
            get {
                return "Tarea Programada";
            }
        }

        public TareaProgramadaMngViewModel()
            : base() {
            Title = ModuleName;
        }

        /// <summary>
        /// A null model is replaced by a new one. A default name is set only on insert with an
        /// empty name, using the item count: with 3 items the name becomes "Tarea #4", and with
        /// Items null it is "Tarea #1".
        /// </summary>
        protected override TareaProgramadaViewModel CreateNewElement(TareaProgramada valModel, eAccionSR valAction) {
            TareaProgramada tareaProgramada = valModel;
            if (tareaProgramada == null) {
                tareaProgramada = new TareaProgramada();
            }
            if (LibString.IsNullOrEmpty(tareaProgramada.Nombre) && valAction == eAccionSR.Insertar) {
                int vNumeroDeTarea = 1;
                if (Items != null) {
                    vNumeroDeTarea = Items.Count + 1;
                }
                tareaProgramada.Nombre = "Tarea #" + vNumeroDeTarea;
            }
            return new TareaProgramadaViewModel(this, tareaProgramada, valAction);
        }

        protected override ILibBusinessMasterComponentWithSearch<IList<TareaProgramada>, IList<TareaProgramada>> GetBusinessComponent() {
            return new clsTareaProgramadaNav();
        }

        protected override ILibReportInfo GetDataRetrievesInstance() {
            return null;
        }

        protected override ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibGpParams valParams) {
            return null;
        }

        /// <summary>
        /// CurrentItem is replaced only when a record comes back; on null, such as after an error
        /// shown by FindCurrentRecord, the previous CurrentItem stays.
        /// </summary>
        protected override void SearchItems() {
            TareaProgramada record = FindCurrentRecord();
            if (record != null) {
                CurrentItem = new TareaProgramadaViewModel(this, record, eAccionSR.Consultar);
            }
        }

        protected override void InitializeCommands() {
            base.InitializeCommands();
        }

        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            // The remove calls run only when the base setup produced at least one tab.
            if (RibbonData.TabDataCollection != null && RibbonData.TabDataCollection.Count > 0) {
                RibbonData.RemoveRibbonControl("Administrar", "Consultar");
                RibbonData.RemoveRibbonControl("Administrar", "Insertar");
                RibbonData.RemoveRibbonControl("Administrar", "Eliminar");
                RibbonData.RemoveRibbonGroup("Consultas");
            }
        }

        protected override bool HasAccessToModule() {
            return true;
        }

        /// <summary>
        /// Takes the first row from the TareaProgramadaGET procedure. If there is none, the
        /// component, which must implement ITareaProgramadaPdn for the cast to work, inserts a
        /// default and the row is read again. First throws if the table is still empty; the general
        /// catch then shows the error and null is returned.
        /// </summary>
        TareaProgramada FindCurrentRecord() {
            TareaProgramada result = null;
            try {
                result = BusinessComponent.GetData(eProcessMessageType.SpName, "TareaProgramadaGET", null, true).FirstOrDefault();
                if (result == null && ((ITareaProgramadaPdn)BusinessComponent).InsertDefaultRecord()) {
                    result = BusinessComponent.GetData(eProcessMessageType.SpName, "TareaProgramadaGET", null, true).First();
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex);
            }

            return result;
        }

        #region Commands
        #region UpdateCommand        

        protected override bool CanExecuteUpdateCommand() {
            return CurrentItem != null;
        }

        protected override void ExecuteUpdateCommand() {
            try {
                if (UseInterop) {
                    ExecuteInteropAction();
                } else {
                    if (CurrentItem != null) {
                        // The editor receives a new view model built from the current model, not
                        // CurrentItem itself; with Actualizar, CreateNewElement assigns no default
                        // name.
                        var result = CreateNewElement(CurrentItem.GetModel(), eAccionSR.Actualizar);
                        result.InitializeViewModel(eAccionSR.Actualizar);
                        // A true result triggers SearchItems, which reloads the record so
                        // CurrentItem matches the saved data.
                        if (ShowEditor(result, isMasterEditor: true)) {
                            SearchItems();
                        }
                    } else {
                        // The warning appears only when there are items to choose from; with no
                        // CurrentItem and a null or empty list, nothing happens.
                        if (Items != null && Items.Count > 0) {
                            LibMessages.MessageBox.Warning(this, "Debe seleccionar un elemento de la lista para ejecutar la acción.", Title);
                        }
                    }
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception ex) {
                LibMessages.RaiseError.ShowError(ex, ModuleName);
            }
        }

        public void CreateTareaProgramadaIfNecessary() {
            // The update flow runs only when CurrentItem exists and its IsRequiredUpdate returns
            // true; otherwise the call does nothing.
            if (CurrentItem != null && CurrentItem.IsRequiredUpdate()) {
                ExecuteUpdateCommand();
            }
        }
        #endregion UpdateCommand
        #endregion Commands
    }
}
