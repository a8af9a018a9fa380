/*
 * Code-behind of the log view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// The log (BitacoraMngViewModel).
    /// </summary>
    public partial class BitacoraMngView : UserControl
    {
        public BitacoraMngView()
        {
            InitializeComponent();
        }
    }
}
