/*
 * Exercises the log screen end to end: entries are inserted through clsBitacoraNav, a new
 * BitacoraMngViewModel loads them, and its export command writes a semicolon-separated file to the
 * program's data folder. The first test checks the listing order, the success message naming the
 * file, and the file's header, line count and row layout. The second test blocks the export path
 * so the write fails, then expects exactly one error and no message.
 */
using System;
using System.IO;
using System.Linq;
using Cyretra.Backup.Brl.MiBackup;
using Cyretra.Backup.Ccl.MiBackup;
using Cyretra.Backup.Uil.MiBackup.ViewModel;
using LibCyretra.Aos.DefGen;
using Xunit;

namespace MiBackup.Tests {
    public class BitacoraTests : clsPruebaBase {
        [Fact]
        public void LaBitacoraSeListaDeLaMasRecienteYSeExportaACsv() {
            IBitacoraPdn vNav = new clsBitacoraNav();
            vNav.InsertarBitacora(new Bitacora() { Fecha = DateTime.Now.AddHours(-1), BaseDeDatos = "ventas", Detalle = "primero", TipoDeEventoAsEnum = eTipoDeEvento.Respaldo, ResultadoAsEnum = eResultado.ExitoEnCopiaDeSeguridad });
            // Its Detalle holds a newline, which the exported row is expected to carry as a space
            // so that the entry stays on one CSV line.
            vNav.InsertarBitacora(new Bitacora() { Fecha = DateTime.Now, BaseDeDatos = "nomina", Detalle = "segundo\nlinea", TipoDeEventoAsEnum = eTipoDeEvento.SubidaALaNube, ResultadoAsEnum = eResultado.Fallido });
            string vArchivo = Path.Combine(LibDefGen.DataPath(LibDefGen.ProgramInfo.ProgramInitials), "Bitácora de Mi-BackÚp.csv");

            var vMng = new BitacoraMngViewModel();
            vMng.ExportarExcelCommand.Execute(null);

            // Newest first: the entry stamped now comes before the one from an hour ago, which is
            // the reverse of insertion order.
            Assert.Equal(new[] { "segundo\nlinea", "primero" }, vMng.Items.Select(i => i.Detalle));
            Assert.Contains("Bitácora exportada a: " + vArchivo, Mensajes);
            // The file is read as ISO-8859-1 so that the accented header names compare equal. The
            // header plus two entries gives the three lines checked below.
            string[] vLineas = File.ReadAllLines(vArchivo, System.Text.Encoding.GetEncoding("iso-8859-1"));
            Assert.Equal("Fecha;Tipo de evento;Resultado;Detalle;Base de datos;Tamaño;Tiempo de subida;Subido a;Programa;Versión programa;Versión BDD;Nombre", vLineas[0]);
            Assert.Equal(3, vLineas.Length);
            Assert.Contains(";SubidaALaNube;Fallido;segundo linea;nomina;0 KB;0 seg.;", vLineas[1]);
        }

        [Fact]
        public void UnaExportacionQueFallaMuestraElError() {
            new clsBitacoraNav().InsertarBitacora(new Bitacora() { Fecha = DateTime.Now, BaseDeDatos = "ventas", TipoDeEventoAsEnum = eTipoDeEvento.Respaldo, ResultadoAsEnum = eResultado.ExitoEnCopiaDeSeguridad });
            string vArchivo = Path.Combine(LibDefGen.DataPath(LibDefGen.ProgramInfo.ProgramInitials), "Bitácora de Mi-BackÚp.csv");
            File.Delete(vArchivo);
            // A directory at the file's path makes the export's write fail, which drives the error
            // branch. The finally block removes it so that later exports can still create the
            // file.
            Directory.CreateDirectory(vArchivo);
            try {
                new BitacoraMngViewModel().ExportarExcelCommand.Execute(null);

                Assert.Single(Errores);
                Assert.Empty(Mensajes);
            } finally {
                Directory.Delete(vArchivo);
            }
        }
    }
}
