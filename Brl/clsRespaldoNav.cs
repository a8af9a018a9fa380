/*
 * Stores the record of each backup made in the Respaldo table, keyed by a text ID. GetData and
 * Search serve the generic search contract and ObtenerUltimosRespaldos returns the ten newest, all
 * reading through Leer. DoAction passes each record to Grabar, which fills a missing ID, builds
 * the parameters with Parametros and saves through GrabarFila.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    public class clsRespaldoNav : ILibBusinessComponentWithSearch<IList<Respaldo>, IList<Respaldo>>, IRespaldoPdn {
        #region Variables
        /// <summary>
        /// ID, the key, is listed here and also passed separately to GrabarFila; fldTimeStamp is
        /// only read back from the saved row.
        /// </summary>
        static readonly string[] _Columnas = { "ID", "IDTareaProgramada", "Fecha", "BaseDeDatos", "ServidorDeOrigen", "TipoDeRespaldo", "TamanoDelRespaldo", "TiempoDeSubida",
            "ConsecutivoDestinoDeRespaldo", "Destino", "NombreDelRespaldo", "Locacion", "VersionDelPrograma", "VersionDeBaseDeDatos", "VersionDeMiBackup", "AlojadoEnLaNube", "CompartidoConCyretra" };
        const string _Select = "SELECT * FROM Respaldo";
        #endregion //Variables

        #region ILibBusinessComponentWithSearch
        public IList<Respaldo> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters) {
            if (valProcessMessage != "RespaldoGET") {
                throw new ArgumentException("Consulta desconocida: " + valProcessMessage, nameof(valProcessMessage));
            }
            string vID = clsBrlDb.LeerParametro(valParameters, "ID");
            // Without an ID parameter every backup comes back. The ID is passed as text without
            // parsing, so any value is accepted.
            if (vID == null) {
                return Search();
            }
            return clsBrlDb.Consultar(_Select + " WHERE ID = @ID", Leer, clsBrlDb.Prm("ID", vID));
        }

        public IList<Respaldo> Search() {
            // Rows come in ascending fldTimeStamp, the same column that orders
            // ObtenerUltimosRespaldos.
            return clsBrlDb.Consultar(_Select + " ORDER BY fldTimeStamp", Leer);
        }

        /// <summary>
        /// An insert with an empty ID gives the record a new GUID.
        /// </summary>
        public bool DoAction(IList<Respaldo> refRecord, eAccionSR valAction) {
            // valAction applies to every record in the list.
            return clsBrlDb.GrabarEnTransaccion(refRecord, (vCnn, vTrn, vItem) => Grabar(vCnn, vTrn, vItem, valAction));
        }

        public bool CanBeChoosen(IList<Respaldo> valRecord, eAccionSR valAction) {
            // No condition is set on any action.
            return true;
        }
        #endregion //ILibBusinessComponentWithSearch

        #region IRespaldoPdn
        public List<Respaldo> ObtenerUltimosRespaldos() {
            // Descending fldTimeStamp with LIMIT 10 gives at most ten rows, highest stamps first;
            // with four stored, four come back.
            return clsBrlDb.Consultar(_Select + " ORDER BY fldTimeStamp DESC LIMIT 10", Leer);
        }
        #endregion //IRespaldoPdn

        #region Metodos
        static bool Grabar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, Respaldo valItem, eAccionSR valAction) {
            // The ID is filled before Parametros runs, so the new GUID is both saved and left on
            // the caller's record. An ID made only of spaces is replaced as well.
            if (valAction == eAccionSR.Insertar && string.IsNullOrWhiteSpace(valItem.ID)) {
                // Guid.ToString gives the 36-character hyphenated form.
                valItem.ID = Guid.NewGuid().ToString();
            }
            object[] vFila = clsBrlDb.GrabarFila(valCnn, valTrn, valAction, "Respaldo", _Columnas, "ID", Parametros(valItem));
            if (vFila != null) {
                // Index 1 of the saved row is the timestamp. Index 0, the key, is not read back
                // because the ID is already known.
                valItem.fldTimeStamp = (long)vFila[1];
            }
            return vFila != null;
        }

        static NpgsqlParameter[] Parametros(Respaldo valItem) {
            return new[] {
                clsBrlDb.Prm("ID", valItem.ID),
                clsBrlDb.Prm("IDTareaProgramada", valItem.IDTareaProgramada),
                clsBrlDb.Prm("Fecha", valItem.Fecha),
                clsBrlDb.Prm("BaseDeDatos", valItem.BaseDeDatos),
                clsBrlDb.Prm("ServidorDeOrigen", valItem.ServidorDeOrigen),
                clsBrlDb.Prm("TipoDeRespaldo", valItem.TipoDeRespaldoAsEnum),
                clsBrlDb.Prm("TamanoDelRespaldo", valItem.TamanoDelRespaldo),
                clsBrlDb.Prm("TiempoDeSubida", valItem.TiempoDeSubida),
                clsBrlDb.Prm("ConsecutivoDestinoDeRespaldo", valItem.ConsecutivoDestinoDeRespaldo),
                clsBrlDb.Prm("Destino", valItem.DestinoAsString),
                clsBrlDb.Prm("NombreDelRespaldo", valItem.NombreDelRespaldo),
                clsBrlDb.Prm("Locacion", valItem.Locacion),
                clsBrlDb.Prm("VersionDelPrograma", valItem.VersionDelPrograma),
                clsBrlDb.Prm("VersionDeBaseDeDatos", valItem.VersionDeBaseDeDatos),
                clsBrlDb.Prm("VersionDeMiBackup", valItem.VersionDeMiBackup),
                clsBrlDb.Prm("AlojadoEnLaNube", valItem.AlojadoEnLaNubeAsBool),
                clsBrlDb.Prm("CompartidoConCyretra", valItem.CompartidoConCyretraAsBool)
            };
        }

        static Respaldo Leer(NpgsqlDataReader valReader) {
            return new Respaldo {
                ID = clsBrlDb.Texto(valReader, "ID"),
                IDTareaProgramada = clsBrlDb.Texto(valReader, "IDTareaProgramada"),
                Fecha = clsBrlDb.Valor<DateTime>(valReader, "Fecha"),
                BaseDeDatos = clsBrlDb.Texto(valReader, "BaseDeDatos"),
                ServidorDeOrigen = clsBrlDb.Texto(valReader, "ServidorDeOrigen"),
                TipoDeRespaldoAsEnum = (eTipoDeRespaldo)clsBrlDb.Valor<int>(valReader, "TipoDeRespaldo"),
                TamanoDelRespaldo = clsBrlDb.Valor<long>(valReader, "TamanoDelRespaldo"),
                TiempoDeSubida = clsBrlDb.Valor<long>(valReader, "TiempoDeSubida"),
                ConsecutivoDestinoDeRespaldo = clsBrlDb.Valor<int>(valReader, "ConsecutivoDestinoDeRespaldo"),
                DestinoAsString = clsBrlDb.Texto(valReader, "Destino"),
                NombreDelRespaldo = clsBrlDb.Texto(valReader, "NombreDelRespaldo"),
                Locacion = clsBrlDb.Texto(valReader, "Locacion"),
                VersionDelPrograma = clsBrlDb.Texto(valReader, "VersionDelPrograma"),
                VersionDeBaseDeDatos = clsBrlDb.Texto(valReader, "VersionDeBaseDeDatos"),
                VersionDeMiBackup = clsBrlDb.Texto(valReader, "VersionDeMiBackup"),
                AlojadoEnLaNubeAsBool = clsBrlDb.Valor<bool>(valReader, "AlojadoEnLaNube"),
                CompartidoConCyretraAsBool = clsBrlDb.Valor<bool>(valReader, "CompartidoConCyretra"),
                fldTimeStamp = clsBrlDb.Valor<long>(valReader, "fldTimeStamp")
            };
        }
        #endregion //Metodos
    }
}
