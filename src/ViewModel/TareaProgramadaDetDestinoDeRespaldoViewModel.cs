/*
 * Wraps one backup-destination row of a scheduled task, which stores only the destination's
 * consecutive number. During initialization the row looks that number up through
 * clsDestinoDeRespaldoNav and keeps a DestinoDeRespaldoViewModel, from which Locacion and
 * IconoDelDestino are read. Saving goes through clsTareaProgramadaDetDestinoDeRespaldoNav.
 */
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Brl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class TareaProgramadaDetDestinoDeRespaldoViewModel : LibInputDetailViewModel<TareaProgramadaDetDestinoDeRespaldo> {
        public override string ModuleName {
            get {
                return "Destino del Respaldo";
            }
        }

		/// <summary>
		/// IDTareaProgramada and ConsecutivoDestinoDeRespaldo write straight to the model without
		/// notification or IsDirty, so changing the number alone does not reload DestinoDeRespaldo.
		/// </summary>
		public string IDTareaProgramada {
			get { return Model.IDTareaProgramada; }
			set {
				if (Model.IDTareaProgramada != value){
					Model.IDTareaProgramada = value;
				}
			}
		}

		public int ConsecutivoDestinoDeRespaldo {
			get { return Model.ConsecutivoDestinoDeRespaldo; }
			set {
				if (Model.ConsecutivoDestinoDeRespaldo != value){
					Model.ConsecutivoDestinoDeRespaldo = value;
				}
			}
		}

		public const string LocacionPropertyName = "Locacion";
		public const string DestinoDeRespaldoPropertyName = "DestinoDeRespaldo";
		DestinoDeRespaldoViewModel _DestinoDeRespaldo;
		/// <summary>
		/// Locacion is computed from this object, so its change notice is raised here as well.
		/// </summary>
		public DestinoDeRespaldoViewModel DestinoDeRespaldo {
			get {
				return _DestinoDeRespaldo;
			} 
			set {
				if(_DestinoDeRespaldo != value) {
					_DestinoDeRespaldo = value;
					RaisePropertyChanged(DestinoDeRespaldoPropertyName);
					RaisePropertyChanged(LocacionPropertyName);
				}
			}
		}

		/// <summary>
		/// Null when DestinoDeRespaldo has not been loaded, for example on a new row or when the
		/// consecutivo is not found.
		/// </summary>
		public string Locacion { 
			get {
				return DestinoDeRespaldo?.Locacion;
			}
		}
		/// <summary>
		/// Null, like Locacion, until a destination has been loaded.
		/// </summary>
		public Uri IconoDelDestino {
			get {
				return DestinoDeRespaldo?.IconoDelDestino;
			}
		}

        public TareaProgramadaViewModel Master { get; set; }
		public TareaProgramadaDetDestinoDeRespaldoViewModel(TareaProgramadaViewModel initMaster): this(initMaster, new TareaProgramadaDetDestinoDeRespaldo(), eAccionSR.Insertar) {
		}
		public TareaProgramadaDetDestinoDeRespaldoViewModel(TareaProgramadaViewModel initMaster, TareaProgramadaDetDestinoDeRespaldo initModel, eAccionSR initAction): base(initModel, initAction) {
			Master = initMaster;
		}

		protected override void InitializeLookAndFeel(TareaProgramadaDetDestinoDeRespaldo valModel) {
			base.InitializeLookAndFeel(valModel);
		}

		/// <summary>
		/// The destination is looked up only when the consecutive number is above zero, so a blank
		/// new row skips the query. If the lookup finds nothing, DestinoDeRespaldo is left unset
		/// and the derived properties stay null.
		/// </summary>
		public override void InitializeViewModel(eAccionSR valAction, string valCustomAction) {
			base.InitializeViewModel(valAction, valCustomAction);
			if (this.Model != null && this.Model.ConsecutivoDestinoDeRespaldo > 0) {
				IDestinoDeRespaldoPdn vDestinoDeRespaldoNav = new clsDestinoDeRespaldoNav();
				var vModel = vDestinoDeRespaldoNav.GetByConsecutivo(this.ConsecutivoDestinoDeRespaldo);
				if (vModel != null)
					DestinoDeRespaldo = new DestinoDeRespaldoViewModel(vModel, Action);
			}
		}
		protected override ILibBusinessDetailComponent<IList<TareaProgramadaDetDestinoDeRespaldo>, IList<TareaProgramadaDetDestinoDeRespaldo>> GetBusinessComponent() {
			return new clsTareaProgramadaDetDestinoDeRespaldoNav();
		}
	}
}
