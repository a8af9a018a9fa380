/*
 * Holds the list of database rows belonging to a scheduled task, each wrapped in its detail view
 * model. It shares the task's Master view model with every row: rows built from existing detail
 * keep the action given, while rows created through the list are always inserts.
 */
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using System.Collections.ObjectModel;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class TareaProgramadaDetBaseDeDatosMngViewModel : LibMngDetailViewModel<TareaProgramadaDetBaseDeDatosViewModel, TareaProgramadaDetBaseDeDatos> {
        public override string ModuleName {
            get {
                return "Base de Datos";
            }
        }
        public TareaProgramadaViewModel Master { get; set; }

        public TareaProgramadaDetBaseDeDatosMngViewModel(TareaProgramadaViewModel initMaster) {
			Master = initMaster;
            Title = "Buscar " + this.ModuleName;
        }

		/// <summary>
		/// Builds one row view model per existing detail item, initializes it with the same action
		/// and adds it, so the list reflects the loaded task.
		/// </summary>
		public TareaProgramadaDetBaseDeDatosMngViewModel(TareaProgramadaViewModel initMaster, ObservableCollection<TareaProgramadaDetBaseDeDatos> initDetail, eAccionSR initAction): base() {
			Master = initMaster;
            foreach (var item in initDetail) {
				TareaProgramadaDetBaseDeDatosViewModel viewModel = new TareaProgramadaDetBaseDeDatosViewModel(Master, item, initAction);
				viewModel.InitializeViewModel(initAction);
				this.Add(viewModel);
			}
		}
		/// <summary>
		/// A null model yields a blank row, so an add command can create an empty entry.
		/// </summary>
		protected override TareaProgramadaDetBaseDeDatosViewModel CreateNewElement(TareaProgramadaDetBaseDeDatos valModel) {
			TareaProgramadaDetBaseDeDatos vItemModel = valModel;
			if (vItemModel == null) {
				vItemModel = new TareaProgramadaDetBaseDeDatos();
			}
			return new TareaProgramadaDetBaseDeDatosViewModel(Master, vItemModel, eAccionSR.Insertar);
		}

		/// <summary>
		/// Assigns Master again just before the creation event so handlers always see the owning
		/// task.
		/// </summary>
		protected override void RaiseOnCreatedEvent(TareaProgramadaDetBaseDeDatosViewModel valViewModel) {
			valViewModel.Master = Master;
			base.RaiseOnCreatedEvent(valViewModel);
		}
	}
}
