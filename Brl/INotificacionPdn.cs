/*
 * Contract for sending a message to the operator, with a reply text.
 */
namespace Cyretra.Backup.Brl.MiBackup {
    public interface INotificacionPdn {
        bool EnviadaNotificacionAlOperador(string valServidor, string valBaseDeDatos, string valMensaje, out string outMensaje);
    }
}
