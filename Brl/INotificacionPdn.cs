namespace Cyretra.Backup.Brl.MiBackup {
    public interface INotificacionPdn {
        bool EnviadaNotifcacionAlOperador(string valServidor, string valBaseDeDatos, string valMensaje, out string outMensaje);
    }
}
