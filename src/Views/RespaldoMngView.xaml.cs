using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The list of backups (RespaldoMngViewModel).
    /// </summary>
    public partial class RespaldoMngView : UserControl
    {
        public RespaldoMngView()
        {
            InitializeComponent();
        }
    }
}
