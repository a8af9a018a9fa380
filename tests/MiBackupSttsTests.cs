/*
 * Covers the program settings. The first test shows that the manager has a current item as soon as
 * it is built, and that editing it through the registered dialog handler stores the path, fiscal
 * ID and old-backup flag. The theory sets the program's country and reads the fiscal-ID validation
 * message through the view model's indexer, where an empty message means the ID is valid.
 */
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.DefGen;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Xunit;

namespace MiBackup.Tests {
    public class MiBackupSttsTests : clsPruebaBase {
        [Fact]
        public void LaConfiguracionSeCreaAlUsarlaYSeGuarda() {
            LibMessages.EditViewModel.Register(vm => {
                var vStts = (MiBackupSttsViewModel)vm;
                vStts.RutaLocalDeRespaldo = @"C:\Respaldos";
                vStts.IdFiscalDelCliente = "J123456789";
                vStts.BorrarRespaldosViejos = true;
                vStts.ExecuteActionCommand.Execute(null);
                return vStts.DialogResult == true;
            });
            var vMng = new MiBackupSttsMngViewModel();
            Assert.NotNull(vMng.CurrentItem);

            vMng.UpdateCommand.Execute(null);

            Assert.Equal(@"C:\Respaldos", vMng.CurrentItem.RutaLocalDeRespaldo);
            Assert.Equal("J123456789", vMng.CurrentItem.IdFiscalDelCliente);
            Assert.True(vMng.CurrentItem.BorrarRespaldosViejos);
        }

        [Theory]
        [InlineData("Venezuela", "J12345", false)]
        [InlineData("Venezuela", "v123456789", true)]
        [InlineData("Ecuador", "123456789012", false)]
        [InlineData("Perú", "12345678901", true)]
        [InlineData("Colombia", "900.123", true)]
        [InlineData("Colombia", " ", false)]
        public void ElIdFiscalSigueLaReglaDelPais(string valPais, string valIdFiscal, bool valEsValido) {
            string vPais = LibDefGen.ProgramInfo.Country;
            try {
                // Country is global program state, so the original value is saved beforehand and
                // restored in finally to keep other tests unaffected.
                LibDefGen.ProgramInfo.Country = valPais;
                var vStts = new MiBackupSttsViewModel();
                vStts.IdFiscalDelCliente = valIdFiscal;
                // The indexer returns the validation message for the named property. For example,
                // "J12345" fails for Venezuela while "v123456789" passes, and a lone space fails
                // for Colombia.
                Assert.Equal(valEsValido, string.IsNullOrEmpty(vStts[MiBackupSttsViewModel.IdFiscalDelClientePropertyName]));
            } finally {
                LibDefGen.ProgramInfo.Country = vPais;
            }
        }
    }
}
