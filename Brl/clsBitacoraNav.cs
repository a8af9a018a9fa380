/*
 * Reads and writes the Bitacora event log in PostgreSQL through the shared clsBrlDb helpers.
 * GetData and Search serve the generic search contract, and DoAction saves each record through
 * Grabar. Leer and Parametros map rows to Bitacora objects and back, column by column. The two
 * IBitacoraPdn queries return the latest cloud upload per database and the events in a date range.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;
using Npgsql;
using NpgsqlTypes;

namespace Cyretra.Backup.Brl.MiBackup {
    public class clsBitacoraNav : ILibBusinessComponentWithSearch<IList<Bitacora>, IList<Bitacora>>, IBitacoraPdn {
        #region Variables
        /// <summary>
        /// Columns written on insert or update. Consecutivo, the key, is passed separately to
        /// GrabarFila, and fldTimeStamp is only read back.
        /// </summary>
        static readonly string[] _Columnas = { "Fecha", "Equipo", "BaseDeDatos", "TipoDeEvento", "Resultado", "Detalle", "TamanoDelRespaldo", "TiempoDeSubida", "SubidoA",
            "SiglasDelPrograma", "VersionDelPrograma", "VersionDeBaseDeDatos", "NombreDelRespaldo", "VersionDeMiBackup", "NombreOperador", "FechaUltimaModificacion" };
        const string _Select = "SELECT * FROM Bitacora";
        #endregion //Variables

        #region ILibBusinessComponentWithSearch
        public IList<Bitacora> GetData(eProcessMessageType valType, string valProcessMessage, StringBuilder valParameters) {
            if (valProcessMessage != "BitacoraGET") {
                throw new ArgumentException("Consulta desconocida: " + valProcessMessage, nameof(valProcessMessage));
            }
            string vConsecutivo = clsBrlDb.LeerParametro(valParameters, "Consecutivo");
            // Without a Consecutivo parameter every row comes back; with one, int.Parse throws
            // FormatException when the value is not numeric.
            if (vConsecutivo == null) {
                return Search();
            }
            return clsBrlDb.Consultar(_Select + " WHERE Consecutivo = @Consecutivo", Leer, clsBrlDb.Prm("Consecutivo", int.Parse(vConsecutivo)));
        }

        public IList<Bitacora> Search() {
            return clsBrlDb.Consultar(_Select + " ORDER BY Consecutivo", Leer);
        }

        public bool DoAction(IList<Bitacora> refRecord, eAccionSR valAction) {
            // Each record goes to Grabar with the connection and transaction that
            // GrabarEnTransaccion supplies, and valAction applies to all of them.
            return clsBrlDb.GrabarEnTransaccion(refRecord, (vCnn, vTrn, vItem) => Grabar(vCnn, vTrn, vItem, valAction));
        }

        public bool CanBeChoosen(IList<Bitacora> valRecord, eAccionSR valAction) {
            // The event log sets no condition on any action.
            return true;
        }
        #endregion //ILibBusinessComponentWithSearch

        #region IBitacoraPdn
        public bool InsertarBitacora(Bitacora valBitacora) {
            return DoAction(new List<Bitacora> { valBitacora }, eAccionSR.Insertar);
        }

        public List<Bitacora> ObtenerUltimosEventosDeRespaldoEnLaNube() {
            // DISTINCT ON keeps the first row per BaseDeDatos in ORDER BY order, so the newest
            // Fecha wins and, on a tie, the higher Consecutivo. For example, rows 7 and 9 of one
            // database at the same moment give row 9.
            return clsBrlDb.Consultar("SELECT DISTINCT ON (BaseDeDatos) * FROM Bitacora WHERE TipoDeEvento = @TipoDeEvento ORDER BY BaseDeDatos, Fecha DESC, Consecutivo DESC",
                Leer, clsBrlDb.Prm("TipoDeEvento", eTipoDeEvento.SubidaALaNube));
        }

        public List<Bitacora> ObtenerRespaldosDelPeriodo(DateTime valMin, DateTime valMax) {
            // Both ends compare dates only and are inclusive. With valMin at 14:00 and valMax at
            // 9:00 on the same day, every event of that day is returned; a valMin after valMax
            // returns nothing.
            return clsBrlDb.Consultar(_Select + " WHERE CAST(Fecha AS date) BETWEEN @Min AND @Max ORDER BY Consecutivo", Leer,
                new NpgsqlParameter("Min", NpgsqlDbType.Date) { Value = valMin.Date },
                new NpgsqlParameter("Max", NpgsqlDbType.Date) { Value = valMax.Date });
        }
        #endregion //IBitacoraPdn

        #region Metodos
        static bool Grabar(NpgsqlConnection valCnn, NpgsqlTransaction valTrn, Bitacora valItem, eAccionSR valAction) {
            // The row GrabarFila returns holds the key at index 0 and the new timestamp at index
            // 1. A null row makes Grabar return false and leaves the record untouched.
            object[] vFila = clsBrlDb.GrabarFila(valCnn, valTrn, valAction, "Bitacora", _Columnas, "Consecutivo", Parametros(valItem));
            if (vFila != null) {
                // The stored Consecutivo and timestamp are copied back so the caller's object
                // matches the row.
                valItem.Consecutivo = (int)vFila[0];
                valItem.fldTimeStamp = (long)vFila[1];
            }
            return vFila != null;
        }

        static NpgsqlParameter[] Parametros(Bitacora valItem) {
            return new[] {
                clsBrlDb.Prm("Consecutivo", valItem.Consecutivo),
                clsBrlDb.Prm("Fecha", valItem.Fecha),
                clsBrlDb.Prm("Equipo", valItem.Equipo),
                clsBrlDb.Prm("BaseDeDatos", valItem.BaseDeDatos),
                clsBrlDb.Prm("TipoDeEvento", valItem.TipoDeEventoAsEnum),
                clsBrlDb.Prm("Resultado", valItem.ResultadoAsEnum),
                clsBrlDb.Prm("Detalle", valItem.Detalle),
                clsBrlDb.Prm("TamanoDelRespaldo", valItem.TamanoDelRespaldo),
                clsBrlDb.Prm("TiempoDeSubida", valItem.TiempoDeSubida),
                clsBrlDb.Prm("SubidoA", valItem.SubidoA),
                clsBrlDb.Prm("SiglasDelPrograma", valItem.SiglasDelPrograma),
                clsBrlDb.Prm("VersionDelPrograma", valItem.VersionDelPrograma),
                clsBrlDb.Prm("VersionDeBaseDeDatos", valItem.VersionDeBaseDeDatos),
                clsBrlDb.Prm("NombreDelRespaldo", valItem.NombreDelRespaldo),
                clsBrlDb.Prm("VersionDeMiBackup", valItem.VersionDeMiBackup),
                clsBrlDb.Prm("NombreOperador", valItem.NombreOperador),
                clsBrlDb.Prm("FechaUltimaModificacion", valItem.FechaUltimaModificacion)
            };
        }

        /// <summary>
        /// TipoDeEvento and Resultado are stored as integers and cast straight to their enums.
        /// </summary>
        static Bitacora Leer(NpgsqlDataReader valReader) {
            return new Bitacora {
                Consecutivo = clsBrlDb.Valor<int>(valReader, "Consecutivo"),
                Fecha = clsBrlDb.Valor<DateTime>(valReader, "Fecha"),
                Equipo = clsBrlDb.Texto(valReader, "Equipo"),
                BaseDeDatos = clsBrlDb.Texto(valReader, "BaseDeDatos"),
                TipoDeEventoAsEnum = (eTipoDeEvento)clsBrlDb.Valor<int>(valReader, "TipoDeEvento"),
                ResultadoAsEnum = (eResultado)clsBrlDb.Valor<int>(valReader, "Resultado"),
                Detalle = clsBrlDb.Texto(valReader, "Detalle"),
                TamanoDelRespaldo = clsBrlDb.Valor<long>(valReader, "TamanoDelRespaldo"),
                TiempoDeSubida = clsBrlDb.Valor<long>(valReader, "TiempoDeSubida"),
                SubidoA = clsBrlDb.Texto(valReader, "SubidoA"),
                SiglasDelPrograma = clsBrlDb.Texto(valReader, "SiglasDelPrograma"),
                VersionDelPrograma = clsBrlDb.Texto(valReader, "VersionDelPrograma"),
                VersionDeBaseDeDatos = clsBrlDb.Texto(valReader, "VersionDeBaseDeDatos"),
                NombreDelRespaldo = clsBrlDb.Texto(valReader, "NombreDelRespaldo"),
                VersionDeMiBackup = clsBrlDb.Texto(valReader, "VersionDeMiBackup"),
                NombreOperador = clsBrlDb.Texto(valReader, "NombreOperador"),
                FechaUltimaModificacion = clsBrlDb.Valor<DateTime>(valReader, "FechaUltimaModificacion"),
                fldTimeStamp = clsBrlDb.Valor<long>(valReader, "fldTimeStamp")
            };
        }
        #endregion //Metodos
    }
}
