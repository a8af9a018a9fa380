/*
 * Edits the single backup settings record rather than listing many. When it is constructed it
 * loads the one row through the stored procedure "MiBackupSttsGET", inserting a default row first
 * if none exists, and shows it as CurrentItem in detail mode. The ribbon loses its insert, delete,
 * query, search and print-list commands. Update rebuilds the item in update mode from a fresh
 * read, runs the base update, then reloads the record. No report data or list report is supplied.
 */
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using System.Collections.Generic;
using System.Linq;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.Base.Report;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class MiBackupSttsMngViewModel : LibMngViewModel<MiBackupSttsViewModel, MiBackupStts> {
        #region Constructores

        public override string ModuleName {
            get { return "Configuración"; }
        }

        /// <summary>
        /// SearchItems runs in the constructor, so the record is read as soon as this view model
        /// exists.
        /// </summary>
        public MiBackupSttsMngViewModel() {
            Title = "Buscar " + ModuleName;
            SearchItems();
        }
        #endregion //Constructores

        #region Funciones

        protected override MiBackupSttsViewModel CreateNewElement(MiBackupStts valModel, eAccionSR valAction) {
            if (valModel == null) {
                valModel = new MiBackupStts();
            }
            return new MiBackupSttsViewModel(valModel, valAction);
        }

        protected override ILibBusinessComponentWithSearch<IList<MiBackupStts>, IList<MiBackupStts>> GetBusinessComponent() {
            return new clsMiBackupSttsNav();
        }

        /// <summary>
        /// No report data source is offered; the list report below is null as well.
        /// </summary>
        protected override ILibReportInfo GetDataRetrievesInstance() {
            return null;
        }

        protected override ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibCyretra.Aos.Base.LibGpParams valParams) {
            return null;
        }

        protected override void InitializeCommands() {
            base.InitializeCommands();
        }
        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            // Controls are removed only when the base ribbon built at least one tab.
            if (RibbonData.TabDataCollection != null && RibbonData.TabDataCollection.Count > 0) {
                RibbonData.RemoveRibbonControl("Administrar", "Insertar");
                RibbonData.RemoveRibbonControl("Administrar", "Eliminar");
                RibbonData.RemoveRibbonControl("Consultas", "Consultar");
                RibbonData.RemoveRibbonControl("Consultas", "Buscar");
                RibbonData.RemoveRibbonControl("Consultas", "Imprimir Lista");
            }
        }
        /// <summary>
        /// Replaces the list search with a load of the one record; if the read fails or finds
        /// nothing, CurrentItem keeps its previous value.
        /// </summary>
        protected override void SearchItems() {
            MiBackupStts mibackupstts = FindCurrentRecord();
            if (mibackupstts != null) {
                CurrentItem = new MiBackupSttsViewModel(mibackupstts, eAccionSR.Detail);
            }
        }

        protected override bool CanExecuteUpdateCommand() {
            return CanUpdate;
        }
        /// <summary>
        /// The record is re-read so the editor starts from stored values; afterwards SearchItems
        /// swaps in a detail-mode item for the record as it now stands. With no record, nothing
        /// happens.
        /// </summary>
        protected override void ExecuteUpdateCommand() {
            MiBackupStts mibackupstts = FindCurrentRecord();
            if (mibackupstts != null) {
                CurrentItem = new MiBackupSttsViewModel(mibackupstts, eAccionSR.Update);
                base.ExecuteUpdateCommand();
                this.SearchItems();
            }
        }
        /// <summary>
        /// Calls the procedure with no parameters and keeps the first row. If there is none, the
        /// component is cast to IMiBackupSttsPdn to insert a default row, and a true result
        /// triggers a second read with First. Any exception other than AccessViolationException,
        /// including a failed cast or an empty second read, is shown to the user and null is
        /// returned.
        /// </summary>
        private MiBackupStts FindCurrentRecord() {
            MiBackupStts result = null;
            try {
                result = BusinessComponent.GetData(eProcessMessageType.SpName, "MiBackupSttsGET", null).FirstOrDefault();
                if (result == null && ((IMiBackupSttsPdn)BusinessComponent).InsertDefaultRecord()) {
                    result = BusinessComponent.GetData(eProcessMessageType.SpName, "MiBackupSttsGET", null).First();
                }
            }
            catch (System.AccessViolationException) {
                throw;
            }
            catch (System.Exception exc) {
                LibMessages.RaiseError.ShowError(exc);
            }
            return result;
        }
        #endregion //Funciones
    }
}
