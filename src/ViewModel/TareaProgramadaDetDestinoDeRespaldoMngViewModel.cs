/*
 * Holds the list of backup-destination rows of a scheduled task, each wrapped in its detail view
 * model. It passes the same Master to every row; rows built from existing detail use the action
 * given, and rows added through the list are always inserts.
 */
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using System.Collections.ObjectModel;
using Cyretra.Backup.Ccl.MiBackup;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class TareaProgramadaDetDestinoDeRespaldoMngViewModel : LibMngDetailViewModel<TareaProgramadaDetDestinoDeRespaldoViewModel, TareaProgramadaDetDestinoDeRespaldo> {
        public override string ModuleName {
            get {
                return "Destino del Respaldo";
            }
        }
        public TareaProgramadaViewModel Master { get; set; }

        public TareaProgramadaDetDestinoDeRespaldoMngViewModel(TareaProgramadaViewModel initMaster) {
			Master = initMaster;
            Title = "Buscar " + this.ModuleName;
        }

		/// <summary>
		/// Creates and initializes one row view model per existing detail item with the given
		/// action, so each row can load its destination during initialization.
		/// </summary>
		public TareaProgramadaDetDestinoDeRespaldoMngViewModel(TareaProgramadaViewModel initMaster, ObservableCollection<TareaProgramadaDetDestinoDeRespaldo> initDetail, eAccionSR initAction): base() {
			Master = initMaster;
            foreach (var item in initDetail) {
				TareaProgramadaDetDestinoDeRespaldoViewModel viewModel = new TareaProgramadaDetDestinoDeRespaldoViewModel(Master, item, initAction);
				viewModel.InitializeViewModel(initAction);
				this.Add(viewModel);
			}
		}
		/// <summary>
		/// A null model gives a blank row in insert mode.
		/// </summary>
		protected override TareaProgramadaDetDestinoDeRespaldoViewModel CreateNewElement(TareaProgramadaDetDestinoDeRespaldo valModel) {
			TareaProgramadaDetDestinoDeRespaldo vItemModel = valModel;
			if (vItemModel == null) {
				vItemModel = new TareaProgramadaDetDestinoDeRespaldo();
			}
			return new TareaProgramadaDetDestinoDeRespaldoViewModel(Master, vItemModel, eAccionSR.Insertar);
		}

		/// <summary>
		/// Sets Master on the new row right before raising its creation event, so handlers always
		/// see the owning task.
		/// </summary>
		protected override void RaiseOnCreatedEvent(TareaProgramadaDetDestinoDeRespaldoViewModel valViewModel) {
			valViewModel.Master = Master;
			base.RaiseOnCreatedEvent(valViewModel);
		}
	}
}
