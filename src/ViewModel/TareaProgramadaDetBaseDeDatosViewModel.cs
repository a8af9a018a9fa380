/*
 * Wraps one database row of a scheduled task, with a server and a name, for editing inside the
 * task's detail list. Edits to Servidor or Nombre mark the row dirty and notify the view, and
 * saving goes through clsTareaProgramadaDetBaseDeDatosNav.
 */
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class TareaProgramadaDetBaseDeDatosViewModel : LibInputDetailViewModel<TareaProgramadaDetBaseDeDatos> {
        public override string ModuleName {
            get {
                return "Base de Datos";
            }
        }

		/// <summary>
		/// The key fields IDTareaProgramada and Consecutivo write straight to the model without
		/// raising change notification or setting IsDirty, so changing them alone does not mark the
		/// row as edited.
		/// </summary>
		public string IDTareaProgramada {
			get { return Model.IDTareaProgramada; }
			set {
				if (Model.IDTareaProgramada != value){
					Model.IDTareaProgramada = value;
				}
			}
		}

		public int Consecutivo {
			get { return Model.Consecutivo; }
			set {
				if (Model.Consecutivo != value){
					Model.Consecutivo = value;
				}
			}
		}

		/// <summary>
		/// Setting IsDirty here is what marks the row as edited.
		/// </summary>
		public const string ServidorPropertyName = "Servidor";
		public string Servidor {
			get { return Model.Servidor; }
			set {
				if (Model.Servidor != value){
					Model.Servidor = value;
					IsDirty = true;
					RaisePropertyChanged(ServidorPropertyName);
				}
			}
		}

		public const string NombrePropertyName = "Nombre";
		public string Nombre {
			get { return Model.Nombre; }
			set {
				if (Model.Nombre != value){
					Model.Nombre = value;
					IsDirty = true;
					RaisePropertyChanged(NombrePropertyName);
				}
			}
		}

		public TareaProgramadaViewModel Master { get; set; }
		/// <summary>
		/// Starts a blank row in insert mode for the given task.
		/// </summary>
		public TareaProgramadaDetBaseDeDatosViewModel(TareaProgramadaViewModel initMaster): this(initMaster, new TareaProgramadaDetBaseDeDatos(), eAccionSR.Insertar) {
		}
		public TareaProgramadaDetBaseDeDatosViewModel(TareaProgramadaViewModel initMaster, TareaProgramadaDetBaseDeDatos initModel, eAccionSR initAction): base(initModel, initAction) {
			Master = initMaster;
		}

		protected override void InitializeLookAndFeel(TareaProgramadaDetBaseDeDatos valModel) {
			base.InitializeLookAndFeel(valModel);
		}

		/// <summary>
		/// The navigator that loads and saves this task's database rows.
		/// </summary>
		protected override ILibBusinessDetailComponent<IList<TareaProgramadaDetBaseDeDatos>, IList<TareaProgramadaDetBaseDeDatos>> GetBusinessComponent() {
			return new clsTareaProgramadaDetBaseDeDatosNav();
		}
	}
}
