/*
 * Collects a link and a message in a dialog and posts them as JSON to the share endpoint on the
 * server whose address comes from DashboardViewModel. The client's fiscal id is read from global
 * values and sent with them. A ribbon button inserted at the front of the first group runs the
 * command that sends the request. On success the dialog closes with DialogResult true; on any
 * failure an error is shown and the dialog stays open.
 */
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.UI.Mvvm;
using LibCyretra.Aos.UI.Mvvm.Command;
using LibCyretra.Aos.UI.Mvvm.Ribbon;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Windows;

namespace Cyretra.Backup.Uil.MiBackup.ViewModel
{
    public class CompartirRespaldoViewModel : LibGenericViewModel
    {

        #region Constantes
        public const string EnlacePropertyName = "Enlace";
        public const string MensajePropertyName = "Mensaje";
        #endregion

        #region Variables

        /// <summary>
        /// Backing fields for the two bound inputs; both start as null.
        /// </summary>
        private string _Enlace;
        private string _Mensaje;

        #endregion

        #region Propiedades
        public override string ModuleName
        {
            get
            {
                return "Compartir Respaldo";
            }
        }
        public string Enlace
        {
            get
            {
                return _Enlace;
            }
            set
            {
                if (_Enlace != value)
                {
                    _Enlace = value;
                    RaisePropertyChanged(EnlacePropertyName);
                }
            }
        }
        public string Mensaje
        {
            get
            {
                return _Mensaje;
            }
            set
            {
                if (_Mensaje != value)
                {
                    _Mensaje = value;
                    RaisePropertyChanged(MensajePropertyName);
                }
            }
        }
        #endregion //Propiedades

        #region Comandos

        public RelayCommand CompartirCommand { get; private set; }

        #endregion

        #region Metodos Generados
        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // The command must exist before CompartirRibbonButton runs, because the button copies
            // the command reference when it is created.
            CompartirCommand = new RelayCommand(ExecuteCompartirCommand, CanExecuteCompartirCommand);
        }
        protected override void InitializeRibbon()
        {
            base.InitializeRibbon();
            // Assumes the base ribbon already has at least one tab containing at least one group;
            // the new button goes in front of the existing controls.
            RibbonData.TabDataCollection[0].GroupDataCollection[0].ControlDataCollection.Insert(0, CompartirRibbonButton());
        }
        #endregion
        #region Metodos

        /// <summary>
        /// Always enabled, so empty or null text is still sent.
        /// </summary>
        private bool CanExecuteCompartirCommand()
        {
            return true;
        }

        /// <summary>
        /// Sends the link and the message to the portal; the dialog then closes as accepted.
        /// </summary>
        private async void ExecuteCompartirCommand()
        {
            // Because the method is async void, exceptions are caught here rather than returned to
            // the caller. Any failed request or non-success status ends in the catch block.
            try
            {
                using (HttpClient vClient = new HttpClient())
                {
                    vClient.BaseAddress = new Uri(DashboardViewModel.GetServerUrl());
                    // The anonymous object fixes the JSON field names to enlace, mensaje and
                    // idFiscal.
                    string vJson = JsonConvert.SerializeObject(new { enlace = Enlace, mensaje = Mensaje, idFiscal = LibGlobalValues.Instance.GetAppMemInfo().GlobalValuesGetString("MiBackupStts", "IdFiscalDelCliente") });
                    HttpResponseMessage vResponse = await vClient.PostAsync("api/mibackup/share", new StringContent(vJson, Encoding.UTF8, "application/json"));
                    // A non-success HTTP status throws here, skipping the close below.
                    vResponse.EnsureSuccessStatusCode();
                }
                DialogResult = true;
                RaiseRequestCloseEvent();
            }
            catch (Exception vEx)
            {
                LibMessages.RaiseError.ShowError(vEx, ModuleName);
            }
        }

        private LibRibbonControlData CompartirRibbonButton()
        {
            LibRibbonButtonData CompartirRibbonButton = new LibRibbonButtonData();
            CompartirRibbonButton.Label = "Compartir";
            // Relative pack URI into the resources of the LibCyretra.Aos.UI.WpfRD assembly. That
            // assembly must be loadable for the image to appear.
            CompartirRibbonButton.LargeImage = new Uri("/LibCyretra.Aos.UI.WpfRD;component/Images/share.png", UriKind.Relative);
            CompartirRibbonButton.Command = CompartirCommand;
            return CompartirRibbonButton;
        }
        #endregion

    } //End of class CompartirRespaldoViewModel
}
