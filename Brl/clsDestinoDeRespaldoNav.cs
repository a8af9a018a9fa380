/*
 * Stores backup destinations in the DestinoDeRespaldo table and guards their deletion. The generic
 * search methods and the IDestinoDeRespaldoPdn queries all read through Leer, and saves go through
 * Grabar with the columns in _Columnas. CanBeChoosen asks DestinoEnUso, which looks the
 * destination up among the scheduled task's destination links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.Catching;
using Npgsql;

namespace Cyretra.Backup.Brl.MiBackup {
    public class clsDestinoDeRespaldoNav : ILibBusinessComponentWithSearch<IList<DestinoDeRespaldo>, IList<DestinoDeRespaldo>>, IDestinoDeRespaldoPdn {
        #region Variables
        /// <summary>
        /// Consecutivo and fldTimeStamp are not listed: the key goes to GrabarFila separately and
        /// the timestamp is only read back.
        /// </summary>
        static readonly string[] _Columnas = { "Tipo", "Locacion", "KeyHash", "GuardarCredenciales", "Cuenta", "Clave", "ConfirmarClave" };
        const string _Select = "SELECT * FROM DestinoDeRespaldo";
        #endregion //Variables

        #region ILibBusinessComponentWithSearch
        public IList<DestinoDeRespaldo> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters) {
            if (valProcessMessage != "DestinoDeRespaldoGET") {
                throw new ArgumentException("Consulta desconocida: " + valProcessMessage, nameof(valProcessMessage));
            }
            string vConsecutivo = clsBrlDb.LeerParametro(valParameters, "Consecutivo");
            // No Consecutivo parameter means every destination; a non-numeric value makes
            // int.Parse throw.
            if (vConsecutivo == null) {
                return Search();
            }
            return clsBrlDb.Consultar(_Select + " WHERE Consecutivo = @Consecutivo", Leer, clsBrlDb.Prm("Consecutivo", int.Parse(vConsecutivo)));
        }

        public IList<DestinoDeRespaldo> Search() {
            return ObtenerDestinosDeRespaldos();
        }

        public bool DoAction(IList<DestinoDeRespaldo> refRecord, eAccionSR valAction) {
            // valAction applies to every record in the list.
            return clsBrlDb.GrabarEnTransaccion(refRecord, (vCnn, vTrn, vItem) => Grabar(vCnn, vTrn, vItem, valAction));
        }

        /// <summary>
        /// A destination that a scheduled task uses cannot be deleted: that throws an alert.
        /// </summary>
        public bool CanBeChoosen(IList<DestinoDeRespaldo> valRecord, eAccionSR valAction) {
            // Only deletes are checked, and null lists and null items are skipped. One destination
            // in use blocks the whole batch by throwing rather than by returning false.
            if (valAction == eAccionSR.Eliminar && valRecord != null && valRecord.Any(i => i != null && DestinoEnUso(i.Consecutivo))) {
                throw new CyretraAlertException("El destino de respaldo está en uso por la tarea programada y no puede ser eliminado.");
            }
            return true;
        }
        #endregion //ILibBusinessComponentWithSearch

        #region IDestinoDeRespaldoPdn
        public List<DestinoDeRespaldo> ObtenerDestinosDeRespaldos() {
            return clsBrlDb.Consultar(_Select + " ORDER BY Consecutivo", Leer);
        }

        /// <summary>
        /// Same list as ObtenerDestinosDeRespaldos, ordered by Consecutivo.
        /// </summary>
        public List<DestinoDeRespaldo> GetData() {
            return ObtenerDestinosDeRespaldos();
        }

        public DestinoDeRespaldo GetByConsecutivo(int valConsecutivo) {
            // Null when no destination has that Consecutivo.
            return clsBrlDb.Consultar(_Select + " WHERE Consecutivo = @Consecutivo", Leer, clsBrlDb.Prm("Consecutivo", valConsecutivo)).FirstOrDefault();
        }

        public bool DestinoEnUso(int valConsecutivo) {
            // EXISTS always yields one boolean, so the cast never meets an empty result. Any link
            // row in TareaProgramadaDetDestinoDeRespaldo counts as in use.
            return (bool)clsBrlDb.Escalar("SELECT EXISTS (SELECT 1 FROM TareaProgramadaDetDestinoDeRespaldo WHERE ConsecutivoDestinoDeRespaldo = @Consecutivo)",
                clsBrlDb.Prm("Consecutivo", valConsecutivo));
        }
        #endregion //IDestinoDeRespaldoPdn

        #region Metodos
        static bool Grabar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, DestinoDeRespaldo valItem, eAccionSR valAction) {
            object[] vFila = clsBrlDb.GrabarFila(valCnn, valTrn, valAction, "DestinoDeRespaldo", _Columnas, "Consecutivo", Parametros(valItem));
            // Index 0 of the returned row is the stored Consecutivo and index 1 its timestamp;
            // both are copied back onto the record.
            if (vFila != null) {
                valItem.Consecutivo = (int)vFila[0];
                valItem.fldTimeStamp = (long)vFila[1];
            }
            return vFila != null;
        }

        static NpgsqlParameter[] Parametros(DestinoDeRespaldo valItem) {
            return new[] {
                clsBrlDb.Prm("Consecutivo", valItem.Consecutivo),
                clsBrlDb.Prm("Tipo", valItem.TipoAsEnum),
                clsBrlDb.Prm("Locacion", valItem.Locacion),
                clsBrlDb.Prm("KeyHash", valItem.KeyHash),
                clsBrlDb.Prm("GuardarCredenciales", valItem.GuardarCredencialesAsBool),
                clsBrlDb.Prm("Cuenta", valItem.Cuenta),
                clsBrlDb.Prm("Clave", valItem.Clave),
                clsBrlDb.Prm("ConfirmarClave", valItem.ConfirmarClave)
            };
        }

        static DestinoDeRespaldo Leer(NpgsqlDataReader valReader) {
            return new DestinoDeRespaldo {
                Consecutivo = clsBrlDb.Valor<int>(valReader, "Consecutivo"),
                TipoAsEnum = (eTipoDestinoDeRespaldo)clsBrlDb.Valor<int>(valReader, "Tipo"),
                Locacion = clsBrlDb.Texto(valReader, "Locacion"),
                KeyHash = clsBrlDb.Texto(valReader, "KeyHash"),
                GuardarCredencialesAsBool = clsBrlDb.Valor<bool>(valReader, "GuardarCredenciales"),
                Cuenta = clsBrlDb.Texto(valReader, "Cuenta"),
                Clave = clsBrlDb.Texto(valReader, "Clave"),
                ConfirmarClave = clsBrlDb.Texto(valReader, "ConfirmarClave"),
                fldTimeStamp = clsBrlDb.Valor<long>(valReader, "fldTimeStamp")
            };
        }
        #endregion //Metodos
    }
}
