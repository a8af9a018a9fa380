using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// Shares a backup with the vendor (CompartirRespaldoViewModel).
    /// </summary>
    public partial class CompartirRespaldoView : UserControl
    {
        public CompartirRespaldoView()
        {
            InitializeComponent();
        }
    }
}
