/*
 * Drives the create flow for a backup destination. The registered edit handler acts as the dialog:
 * it first saves a Local destination with no path, which is rejected with the required-path
 * message. It then fills in a temp folder and saves again. Afterwards exactly one destination is
 * listed, pointing at that folder, shown as connected and not in use.
 */
using System.IO;
using System.Linq;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Xunit;

namespace MiBackup.Tests {
    public class DestinoDeRespaldoTests : clsPruebaBase {
        [Fact]
        public void CrearUnDestinoLoListaTrasUnRechazoDeValidacion() {
            string vCarpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mibackup_destino")).FullName;
            int vIntentos = 0;
            LibMessages.EditViewModel.Register(vm => {
                var vDestino = (DestinoDeRespaldoViewModel)vm;
                vDestino.Tipo = eTipoDestinoDeRespaldo.Local;
                vDestino.ExecuteActionCommand.Execute(null);
                vIntentos++;
                vDestino.Locacion = vCarpeta;
                vDestino.ExecuteActionCommand.Execute(null);
                return vDestino.DialogResult == true;
            });
            var vMng = new DestinoDeRespaldoMngViewModel();

            vMng.CreateCommand.Execute(null);

            Assert.Equal(1, vIntentos);
            Assert.Contains("El campo Ruta es requerido.", Mensajes);
            var vListado = Assert.Single(vMng.Items);
            Assert.Equal(vCarpeta, vListado.Locacion);
            Assert.Equal("Conectado", vListado.Status);
            Assert.False(vListado.EnUso);
        }
    }
}
