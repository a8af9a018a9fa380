/*
 * Lists backup destinations, building one DestinoDeRespaldoViewModel per DestinoDeRespaldo and
 * reaching the data through clsDestinoDeRespaldoNav. The ribbon drops its modify, search and
 * print-list buttons and gains an "Acciones" group holding an "Autorizar" button bound to
 * AutorizarCommand. That command is enabled only while the selected item's Status equals "Requiere
 * autorización". Create and authorize each open an editor, and reload the list with SearchItems
 * only when the editor reports success.
 */
using System;
using System.Collections.Generic;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.DefGen;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.UI.Mvvm.ViewModel;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.Cnf;
using LibCyretra.Aos.DefGen.ExtMethods;
using LibCyretra.Aos.Base.Report;
namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
	public class DestinoDeRespaldoMngViewModel:LibMngViewModel<DestinoDeRespaldoViewModel,DestinoDeRespaldo> {

		public override string ModuleName {
			get { return "Destino del Respaldo"; }
		}

		public RelayCommand AutorizarCommand { get; private set;}

		public DestinoDeRespaldoMngViewModel()
		 :base(){
			Title = "Buscar " + ModuleName;
			// Names the member that the listed items are ordered by.
			OrderByMember = "Consecutivo";	
		}

		 protected override DestinoDeRespaldoViewModel CreateNewElement(DestinoDeRespaldo valModel, eAccionSR valAction) {
			// A null model becomes an empty DestinoDeRespaldo, so the view model is never built
			// around null.
			if (valModel==null) {
				valModel = new DestinoDeRespaldo(); 
			}
			return new DestinoDeRespaldoViewModel(valModel, valAction);
		}

		protected override ILibBusinessComponentWithSearch<IList<DestinoDeRespaldo>, IList<DestinoDeRespaldo>> GetBusinessComponent() {
			return new clsDestinoDeRespaldoNav();
		}

		protected override ILibReportInfo GetDataRetrievesInstance(){
			return null;
		}

		protected override LibCyretra.Aos.Base.ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibGpParams valParams) {
			return null;
		}

		protected override void InitializeCommands() {
			base.InitializeCommands();
			
			AutorizarCommand = new RelayCommand(ExecuteAutorizarCommand, CanExecuteAutorizarCommand);
		}

		protected override void InitializeRibbon() {
			base.InitializeRibbon();
			// Ribbon edits run only when the base built at least one tab, and the new group always
			// goes on the first tab.
			if ( (RibbonData.TabDataCollection!=null) && (RibbonData.TabDataCollection.Count>0) ) {
				RibbonData.RemoveRibbonControl("Administrar","Modificar");
				RibbonData.RemoveRibbonControl("Consultas","Buscar");
				RibbonData.RemoveRibbonControl("Consultas","Imprimir Lista");
				RibbonData.TabDataCollection[0].AddTabGroupData(AccionesRibbonGroup());
			}
		}

		LibRibbonGroupData AccionesRibbonGroup() {
			LibRibbonGroupData mGroupData = new LibRibbonGroupData("Acciones");
			// The button keeps the AutorizarCommand reference it is given here, so the command
			// should already be assigned when this group is built.
			mGroupData.AddRibbonControlData(new LibRibbonButtonData{
				Label = "Autorizar", LargeImage = new Uri(@"/Cyretra.Backup.Uil.MiBackup;component/Images/Refresh.png", UriKind.Relative),Command = AutorizarCommand,ToolTipTitle="Autorizar",ToolTipDescription="Permite autorizar, el destino de respaldo que lo requiera."});
			return mGroupData;
		}

		protected override bool HasAccessToModule() {
			return true;
		}

		protected override bool CanExecuteCreateCommand(){
			return true;
		}

		protected override bool CanExecuteUpdateCommand() {
			// Update, read and delete need both their permission flag and a selected item.
			return CanUpdate && (CurrentItem!=null);
		}

		protected override bool CanExecuteReadCommand(){
			return CanRead && (CurrentItem!=null);
		}

		protected override bool CanExecuteDeleteCommand() {
			return CanDelete && (CurrentItem!=null);
		}

		protected override bool CanExecuteSearchCommand() {
			return true;
		}
		
		protected override void ExecuteCreateCommand() {
			try { 
				var viewModel = CreateNewElement(new DestinoDeRespaldo(), eAccionSR.Insertar);
				viewModel.InitializeViewModel(eAccionSR.Insertar);
				// The list is searched again only when the editor returns true, so a cancelled
				// insert leaves the grid unchanged.
				if (this.ShowEditor(viewModel, true)) {
					SearchItems();
				}
			} catch (AccessViolationException) {
				throw;
			} catch (Exception ex) {
				LibMessages.RaiseError.ShowError(ex,ModuleName);
			}
		}
		
		private void ExecuteAutorizarCommand() {
			try { 
				// The status is checked again here, apart from CanExecute. The comparison is
				// ordinal and case-sensitive, so "requiere autorización" does not match.
				if (CurrentItem != null && (CurrentItem.Status == "Requiere autorización")) {
					IList<DestinoDeRespaldo> mList = new List<DestinoDeRespaldo>();
					mList.Add(CurrentItem.GetModel());
					// The business component vets a one-item list for the Autorizar action, and a
					// refusal ends the command without any message from this method.
					if (BusinessComponent.CanBeChoosen(mList, eAccionSR.Autorizar)) {
						var viewModel = CreateNewElementForChangeAutorizar(CurrentItem.GetModel(), eAccionSR.Autorizar);
						viewModel.InitializeViewModel(eAccionSR.Autorizar);
						if (LibMessages.EditViewModel.ShowEditor(viewModel)) {
							SearchItems();
						}
					}
				}
			} catch (AccessViolationException) {
				throw;
			} catch (Exception ex) {
				LibMessages.RaiseError.ShowError(ex,ModuleName);
			}
		}

		protected override void ExecuteCommandsRaiseCanExecuteChanged() {
			base.ExecuteCommandsRaiseCanExecuteChanged();
			// Refreshes the Autorizar button whenever the base refreshes its own commands, so the
			// button follows selection changes.
			AutorizarCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Unlike CreateNewElement, this passes the model through as given, with no null
		/// replacement.
		/// </summary>
		protected DestinoDeRespaldoViewModel CreateNewElementForChangeAutorizar(DestinoDeRespaldo valModel, eAccionSR valAction) {
			return new DestinoDeRespaldoViewModel(valModel, valAction);
		}

		#region ExecuteAutorizarCommand
		private bool CanExecuteAutorizarCommand() {
			bool mResult = false;
			if (CurrentItem != null) {
				// With Status "Requiere autorización" this yields true. Any other value, or no
				// selected item, leaves the result false.
				mResult = CurrentItem.Status == "Requiere autorización";
			}
			return mResult;

		}
		#endregion //ExecuteAutorizarCommand

	}
}
