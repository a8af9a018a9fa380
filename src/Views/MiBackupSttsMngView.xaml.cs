/*
 * WPF code-behind whose constructor only builds the control tree declared in the matching XAML
 * markup.
 */
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The settings, read-only (MiBackupSttsMngViewModel).
    /// </summary>
    public partial class MiBackupSttsMngView : UserControl
    {
        public MiBackupSttsMngView()
        {
            InitializeComponent();
        }
    }
}
