/*
 * Keeps the password box in step with ClaveSQLServer of a TareaProgramadaViewModel DataContext,
 * since PasswordBox.Password cannot be data-bound. Each edit is encrypted with SymEncryptDES and
 * stored, and on Loaded the stored value is decrypted back into the box. Opening the popup resets
 * the time picker to hour selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LibCyretra.Aos.Base;
using LibCyretra.Aos.UI.Mvvm.Messaging;
using Cyretra.Backup.Uil.MiBackup.ViewModel;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// Interaction logic for GSTareaProgramadaView.xaml
    /// </summary>
    public partial class GSTareaProgramadaView : UserControl
    {
        public GSTareaProgramadaView()
        {
            InitializeComponent();
            txtPassword.PasswordChanged += (s, e) =>
            {
                try
                {
                    // Only a TareaProgramadaViewModel DataContext is updated, and any other
                    // DataContext is left alone.
                    if (this.DataContext is Cyretra.Backup.Uil.MiBackup.ViewModel.TareaProgramadaViewModel)
                    {
                        (this.DataContext as Cyretra.Backup.Uil.MiBackup.ViewModel.TareaProgramadaViewModel).ClaveSQLServer = LibCryptography.SymEncryptDES(txtPassword.Password);
                    }
                }
                catch (Exception)
                {
                }
            };

            this.Loaded += (s, e) =>
            {
                try
                {
                    if (this.DataContext is Cyretra.Backup.Uil.MiBackup.ViewModel.TareaProgramadaViewModel)
                    {
                        // Setting Password here raises PasswordChanged, which encrypts the same
                        // text again and writes it back to ClaveSQLServer.
                        txtPassword.Password = LibCryptography.SymDecryptDES((this.DataContext as Cyretra.Backup.Uil.MiBackup.ViewModel.TareaProgramadaViewModel).ClaveSQLServer);
                    }
                }
                catch (Exception)
                {
                }
            };
        }

        private void popup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Runs on every popup open, so each new choice of time starts at the hour view.
                tpRespaldarALaHora.DisplayMode = TimePickerDisplayMode.Hours;
            }
            catch (AccessViolationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LibMessages.RaiseError.ShowError(ex);
            }
        }
    }
}
