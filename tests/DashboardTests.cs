/*
 * Checks that the dashboard's success and failure totals count only cloud-upload log entries
 * inside the selected period. The period is the day by default, or the week or month when those
 * toggles are set. Entries are inserted 0, 3, 3, 20 and 40 days back. After each toggle change,
 * Actualizar lets the background recomputation finish before refreshing the totals again. Dispose
 * unregisters the dashboard from background-worker messages so that it does not receive them after
 * the test.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Xunit;

namespace MiBackup.Tests {
    public class DashboardTests : clsPruebaBase {
        readonly DashboardViewModel _Dashboard = new DashboardViewModel();

        public override void Dispose() {
            LibMessages.BackgroundWorker.Unregister(_Dashboard);
        }

        void Subida(int valDiasAtras, eResultado valResultado) {
            new clsBitacoraNav().InsertarBitacora(new Bitacora() { Fecha = DateTime.Now.AddDays(-valDiasAtras), BaseDeDatos = "ventas", TipoDeEventoAsEnum = eTipoDeEvento.SubidaALaNube, ResultadoAsEnum = valResultado });
        }

        /// <summary>
        /// Each period toggle also recomputes on a worker thread; those runs end before the
        /// dashboard is updated once more.
        /// </summary>
        async Task Actualizar() {
            Thread.Sleep(1000);
            await _Dashboard.ActualizarDashboard();
        }

        [Fact]
        public async Task LosTotalesSonDelDiaLaSemanaOElMes() {
            Subida(0, eResultado.Exito);
            Subida(3, eResultado.Exito);
            Subida(3, eResultado.Fallido);
            Subida(20, eResultado.Fallido);
            Subida(40, eResultado.Exito);

            await Actualizar();
            // Day view: only the success from 0 days back counts, giving 1 and 0.
            Assert.Equal(new[] { 1, 0 }, new[] { _Dashboard.TotalRespaldosExitosos, _Dashboard.TotalRespaldosFallidos });
            _Dashboard.IsCheckedSemana = true;
            await Actualizar();
            // The week view adds the two entries from 3 days back, giving 2 successes and 1
            // failure.
            Assert.Equal(new[] { 2, 1 }, new[] { _Dashboard.TotalRespaldosExitosos, _Dashboard.TotalRespaldosFallidos });
            _Dashboard.IsCheckedSemana = false;
            _Dashboard.IsCheckedMes = true;
            await Actualizar();
            // The month view adds the failure from 20 days back, while the success from 40 days
            // back stays outside, giving 2 and 2.
            Assert.Equal(new[] { 2, 2 }, new[] { _Dashboard.TotalRespaldosExitosos, _Dashboard.TotalRespaldosFallidos });
            // No backup destination was created, so the status is expected to report missing
            // destinations.
            Assert.Equal(eStatusDashboard.FaltanDestinos, _Dashboard.Status);
            Assert.True(_Dashboard.NoHayNoticias);
            Assert.Empty(Errores);
        }
    }
}
