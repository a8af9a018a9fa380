/*
 * Lists saved backups newest first (descending by fldTimeStamp) and offers restore and share
 * actions on the selected one. The base LibMngViewModel drives the list, using clsRespaldoNav for
 * data and CreateNewElement to wrap each Respaldo in a RespaldoViewModel. InitializeRibbon strips
 * the insert, modify, delete, print-list and search buttons and adds an "Acciones" group whose
 * Restaurar button is bound to RestaurarCommand, so the commands must be built in
 * InitializeCommands before that group is made. Both actions read CurrentItem, the row selected in
 * the list.
 */
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Base.Report;
using LibCyretra.Aos.Brl;
using LibCyretra.Aos.Catching;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Helpers;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using LibCyretra.Aos.UI.Mvvm.Printing;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.UtilGen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel {
    public class RespaldoMngViewModel : LibMngViewModel<RespaldoViewModel, Respaldo> {
        public override string ModuleName {
            get { return "Respaldo"; }
        }
        public LibCyretra.Aos.UI.Mvvm.Command.RelayCommand CompartirConCyretraCommand { get; private set; }
        public LibCyretra.Aos.UI.Mvvm.Command.RelayCommand RestaurarCommand { get; private set; }

        public RespaldoMngViewModel()
            : base() {
            Title = "Buscar " + ModuleName;
            OrderByDirection = "DESC";
            OrderByMember = "fldTimeStamp";
        }

        /// <summary>
        /// A null model from the base class is replaced by an empty Respaldo, so the row view model
        /// always has a model to read from.
        /// </summary>
        protected override RespaldoViewModel CreateNewElement(Respaldo valModel, eAccionSR valAction) {
            valModel = valModel != null ? valModel : new Respaldo();
            return new RespaldoViewModel(valModel, valAction);
        }

        protected override ILibBusinessComponentWithSearch<IList<Respaldo>, IList<Respaldo>> GetBusinessComponent() {
            return new clsRespaldoNav();
        }

        /// <summary>
        /// No report info is supplied here.
        /// </summary>
        protected override ILibReportInfo GetDataRetrievesInstance() {
            return null;
        }

        /// <summary>
        /// No report is built for printing the list.
        /// </summary>
        protected override LibCyretra.Aos.Base.ILibRpt GetReportForList(string valModuleName, ILibReportInfo valReportInfo, LibCollFieldFormatForGrid valFieldsFormat, LibGpParams valParams) {
            return null;
        }

        protected override void InitializeCommands() {
            base.InitializeCommands();
            CompartirConCyretraCommand = new LibCyretra.Aos.UI.Mvvm.Command.RelayCommand(ExecuteCompartirConCyretraCommand, CanExecuteCompartirConCyretraCommand);
            RestaurarCommand = new LibCyretra.Aos.UI.Mvvm.Command.RelayCommand(ExecuteRestaurarCommand, CanExecuteRestaurarCommand);
        }

        /// <summary>
        /// The removals and the new group run only when the base ribbon has at least one tab; the
        /// "Acciones" group goes on the first tab.
        /// </summary>
        protected override void InitializeRibbon() {
            base.InitializeRibbon();
            if (RibbonData.TabDataCollection != null && RibbonData.TabDataCollection.Count > 0) {
                RibbonData.RemoveRibbonControl("Administrar", "Insertar");
                RibbonData.RemoveRibbonControl("Administrar", "Modificar");
                RibbonData.RemoveRibbonControl("Administrar", "Eliminar");
                RibbonData.RemoveRibbonControl("Consultas", "Imprimir Lista");
                RibbonData.RemoveRibbonControl("Consultas", "Buscar");
                // AccionesRibbonGroup reads RestaurarCommand, which InitializeCommands must
                // already have set, or the button would bind to null.
                RibbonData.TabDataCollection[0].AddTabGroupData(AccionesRibbonGroup());
            }
        }

        /// <summary>
        /// Access to this module is granted with no permission check.
        /// </summary>
        protected override bool HasAccessToModule() {
            return true;
        }

        protected override bool CanExecuteReadCommand() {
            return CanRead && CurrentItem != null;
        }

        protected override bool CanExecuteDeleteCommand() {
            return CanDelete && CurrentItem != null;
        }

        /// <summary>
        /// Only a selection is required to enable sharing; whether the backup is in the cloud is
        /// checked when the command runs, so the user gets a message instead of a disabled button.
        /// </summary>
        bool CanExecuteCompartirConCyretraCommand() {
            return CurrentItem != null;
        }
        void ExecuteCompartirConCyretraCommand() {
            try {
                // Backups not hosted in the cloud stop here with an alert and no business call.
                if (!CurrentItem.AlojadoEnLaNube) {
                    LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.MessageBox.Alert(this, "Sólo puede compartir respaldos alojados en la nube.", "Compartir Respaldo");
                } else {
                    LibBusinessProcessMessage vMessage = new LibBusinessProcessMessage();
                    vMessage.Content = CurrentItem.GetModel();
                    // The callback runs once the "CompartirRespaldo" process has set
                    // vMessage.Result. A result that is not a LibResponse, or that is not
                    // successful, falls to the error message. On success the link from
                    // GetInformation is shown in CompartirRespaldoViewModel, and the success
                    // notice appears only if ShowEditor returns true.
                    vMessage.Callback = () => {
                        LibResponse vResponse = vMessage.Result as LibResponse;
                        if (vResponse != null && vResponse.Success) {
                            if (LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.EditViewModel.ShowEditor(new CompartirRespaldoViewModel() { Enlace = vResponse.GetInformation() }, true)) {
                                LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.MessageBox.Information(this, "El respaldo se ha compartido con éxito, en poco tiempo le contactaremos.", "Compartir Respaldo");
                            }
                        } else {
                            LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.MessageBox.Error(this, "Ha ocurrido un error al compartir el respaldos, por favor inténtelo más tarde.", "Compartir Respaldo");
                        }
                    };
                    LibCyretra.Aos.Brl.LibBusinessProcess.Call("CompartirRespaldo", vMessage);
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception exc) {
                LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.RaiseError.ShowError(exc);
            }
        }

        /// <summary>
        /// Always enabled, so ExecuteRestaurarCommand itself warns when nothing is selected.
        /// </summary>
        bool CanExecuteRestaurarCommand() {
            return true;
        }
        void ExecuteRestaurarCommand() {
            try {
                if (CurrentItem == null) {
                    LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.MessageBox.Warning(this, "Debe seleccionar un elemento de la lista para ejecutar la acción.", Title);
                } else {
                    // Zip-compressed backups are refused with an alert naming the product from
                    // LibDefGen.CyretraName(); any other type opens the restore editor built from
                    // the selected model.
                    if (CurrentItem.TipoDeRespaldo == eTipoDeRespaldo.CompresorZip) {
                        LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.MessageBox.Alert(this, "Los archivos de respaldo .zip sólo pueden ser restaurados por el utilitario provisto por " + LibCyretra.Aos.DefGen.LibDefGen.CyretraName(), ModuleName);
                    } else {
                        RestaurarRespaldoViewModel vRestaurar = new RestaurarRespaldoViewModel(CurrentItem.GetModel());
                        LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.EditViewModel.ShowEditor(vRestaurar, true);
                    }
                }
            } catch (AccessViolationException) {
                throw;
            } catch (Exception exc) {
                LibCyretra.Aos.UI.Mvvm.Messaging.LibMessages.RaiseError.ShowError(exc);
            }
        }

        /// <summary>
        /// Builds the "Acciones" ribbon group with a single Restaurar button bound to
        /// RestaurarCommand and an image taken from this assembly's resources.
        /// </summary>
        LibRibbonGroupData AccionesRibbonGroup() {
            LibRibbonGroupData vAccionesGroupData = new LibRibbonGroupData("Acciones");
            vAccionesGroupData.AddRibbonControlData(new LibRibbonButtonData() {
                Label = "Restaurar",
                LargeImage = new Uri("/Cyretra.Backup.Uil.MiBackup;component/Images/fa_cloud_download_white.png", UriKind.Relative),
                Command = RestaurarCommand,
                ToolTipTitle = "Restaurar",
                ToolTipDescription = "Permite restaurar el respaldo seleccionado",
            });
            return vAccionesGroupData;
        }

    } //End of class RespaldoMngViewModel
} //End of namespace Cyretra.Backup.Uil.MiBackup.ViewModel
