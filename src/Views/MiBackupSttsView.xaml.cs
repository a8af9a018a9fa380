using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The settings editor (MiBackupSttsViewModel).
    /// </summary>
    public partial class MiBackupSttsView : UserControl
    {
        public MiBackupSttsView()
        {
            InitializeComponent();
        }
    }
}
