/*
 * Two request messages that each name a backup destination. One asks for a backup under a given
 * name; the other asks for the destination's authorization or usage information, chosen by
 * InfoType. Their properties are set only in the constructors.
 */
using Cyretra.Backup.Ccl.MiBackup;
using LibCyretra.Aos.Base;

namespace Cyretra.Backup.Uil.MiBackup {
	public class RequestRespaldoMessage {

    public DestinoDeRespaldo Destino { get; private set; }
    public string NombreDelRespaldo { get; private set; }

    public RequestRespaldoMessage(DestinoDeRespaldo initDestino, string initNombreDelRespaldo) {
      Destino = initDestino;
      NombreDelRespaldo = initNombreDelRespaldo;
    }
	}

  public class RequestDestinoDeRespaldoInfoMessage {
    public enum InfoType { Authorization, Usage }

    public DestinoDeRespaldo Destino { get; private set; }
    public InfoType TipoDeInformacion { get; private set; }
    public RequestDestinoDeRespaldoInfoMessage(DestinoDeRespaldo initDestino, InfoType initTipoDeInformacion) {
      Destino = initDestino;
      TipoDeInformacion = initTipoDeInformacion;
    }
  }
}
