namespace Cyretra.Backup.Brl {
    /// <summary>
    /// Marker of the log's lookup projection (FkBitacoraViewModel); it has no members.
    /// </summary>
    public interface IFkBitacoraViewModel {
    }
}
