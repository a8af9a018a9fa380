/*
 * WPF code-behind with no logic of its own; its constructor only builds what its XAML declares.
 */
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// Restores a backup (RestaurarRespaldoViewModel).
    /// </summary>
    public partial class RestaurarRespaldoView : UserControl
    {
        public RestaurarRespaldoView()
        {
            InitializeComponent();
        }
    }
}
