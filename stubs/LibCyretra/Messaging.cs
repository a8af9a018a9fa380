// Stand-in for the maker's framework (LibCyretra.Aos.UI.Mvvm.Messaging): every dialog is a handler
// that the program's start registers (a test registers its own).
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibCyretra.Aos.UI.Mvvm.Messaging {
    public enum eLibMessageBoxType { Information, Alert, Warning, Error, YesNo }

    public class LibReportProgressEventArgs : EventArgs {
        public int PercentProgress { get; set; }
        public string PrimaryMessage { get; set; }
        public string SecondaryMessage { get; set; }
        public bool IsIndeterminate { get; set; }
    }

    public class LibProgressCompletedEventArgs : EventArgs {
        public object Result { get; set; }
    }

    public static class LibMessages {
        public static LibRaiseErrorMessenger RaiseError { get; } = new LibRaiseErrorMessenger();
        public static LibMessageBoxMessenger MessageBox { get; } = new LibMessageBoxMessenger();
        public static LibEditViewModelMessenger EditViewModel { get; } = new LibEditViewModelMessenger();
        public static LibFolderBrowserMessenger FolderBrowser { get; } = new LibFolderBrowserMessenger();
        public static LibBackgroundWorkerMessenger BackgroundWorker { get; } = new LibBackgroundWorkerMessenger();
        public static LibNotificationMessenger Notification { get; } = new LibNotificationMessenger();
    }

    /// <summary>
    /// Without a handler, errors go to the standard error stream.
    /// </summary>
    public class LibRaiseErrorMessenger {
        Action<Exception, string> _Handler;

        public void Register(Action<Exception, string> valHandler) {
            _Handler = valHandler;
        }

        public void ShowError(Exception valException) {
            ShowError(valException, string.Empty);
        }

        public void ShowError(Exception valException, string valModuleName) {
            if (_Handler != null) {
                _Handler(valException, valModuleName);
            } else {
                Console.Error.WriteLine("{0}: {1}", valModuleName, valException);
            }
        }
    }

    /// <summary>
    /// The handler gets the kind, text and title and answers yes (true) or no; without one the
    /// answer is no.
    /// </summary>
    public class LibMessageBoxMessenger {
        Func<eLibMessageBoxType, string, string, bool> _Handler;

        public void Register(Func<eLibMessageBoxType, string, string, bool> valHandler) {
            _Handler = valHandler;
        }

        bool Show(eLibMessageBoxType valType, string valMessage, string valTitle) {
            return _Handler != null && _Handler(valType, valMessage, valTitle);
        }

        public void Information(object valSender, string valMessage, string valTitle) {
            Show(eLibMessageBoxType.Information, valMessage, valTitle);
        }

        public void Alert(object valSender, string valMessage, string valTitle) {
            Show(eLibMessageBoxType.Alert, valMessage, valTitle);
        }

        public void Warning(object valSender, string valMessage, string valTitle) {
            Show(eLibMessageBoxType.Warning, valMessage, valTitle);
        }

        public void Error(object valSender, string valMessage, string valTitle) {
            Show(eLibMessageBoxType.Error, valMessage, valTitle);
        }

        public bool YesNo(object valSender, string valMessage, string valTitle) {
            return Show(eLibMessageBoxType.YesNo, valMessage, valTitle);
        }
    }

    /// <summary>
    /// Shows a view model in its editor; the handler returns the editor's DialogResult.
    /// </summary>
    public class LibEditViewModelMessenger {
        Func<object, bool> _Handler;

        public void Register(Func<object, bool> valHandler) {
            _Handler = valHandler;
        }

        public bool ShowEditor(object valViewModel, bool valIsModal = true) {
            return _Handler != null && _Handler(valViewModel);
        }
    }

    /// <summary>
    /// The handler gets the title and returns the chosen folder, empty when none.
    /// </summary>
    public class LibFolderBrowserMessenger {
        Func<string, string> _Handler;

        public void Register(Func<string, string> valHandler) {
            _Handler = valHandler;
        }

        public string Send(object valSender, string valTitle) {
            return _Handler == null ? string.Empty : _Handler(valTitle);
        }
    }

    /// <summary>
    /// Progress of a background process, sent to every registered recipient.
    /// </summary>
    public class LibBackgroundWorkerMessenger {
        readonly List<KeyValuePair<object, Action<LibReportProgressEventArgs>>> _Progress = new List<KeyValuePair<object, Action<LibReportProgressEventArgs>>>();
        readonly List<KeyValuePair<object, Action<LibProgressCompletedEventArgs>>> _Completed = new List<KeyValuePair<object, Action<LibProgressCompletedEventArgs>>>();

        public void RegisterReportProgress(object valRecipient, Action<LibReportProgressEventArgs> valAction) {
            lock (_Progress) {
                _Progress.Add(new KeyValuePair<object, Action<LibReportProgressEventArgs>>(valRecipient, valAction));
            }
        }

        public void RegisterReportProgressCompleted(object valRecipient, Action<LibProgressCompletedEventArgs> valAction) {
            lock (_Completed) {
                _Completed.Add(new KeyValuePair<object, Action<LibProgressCompletedEventArgs>>(valRecipient, valAction));
            }
        }

        public void Unregister(object valRecipient) {
            lock (_Progress) {
                _Progress.RemoveAll(r => r.Key == valRecipient);
            }
            lock (_Completed) {
                _Completed.RemoveAll(r => r.Key == valRecipient);
            }
        }

        public void ReportProgress(int valPercentProgress, string valPrimaryMessage) {
            ReportProgress(valPercentProgress, valPrimaryMessage, string.Empty, false, false);
        }

        public void ReportProgress(int valPercentProgress, string valPrimaryMessage, string valSecondaryMessage, bool valCanCancel, bool valIsIndeterminate) {
            var vArgs = new LibReportProgressEventArgs() { PercentProgress = valPercentProgress, PrimaryMessage = valPrimaryMessage, SecondaryMessage = valSecondaryMessage, IsIndeterminate = valIsIndeterminate };
            List<Action<LibReportProgressEventArgs>> vActions;
            lock (_Progress) {
                vActions = _Progress.Select(r => r.Value).ToList();
            }
            vActions.ForEach(a => a(vArgs));
        }

        public void ReportProgressCompleted(object valResult) {
            var vArgs = new LibProgressCompletedEventArgs() { Result = valResult };
            List<Action<LibProgressCompletedEventArgs>> vActions;
            lock (_Completed) {
                vActions = _Completed.Select(r => r.Value).ToList();
            }
            vActions.ForEach(a => a(vArgs));
        }
    }

    /// <summary>
    /// Messages by type and token to the recipients registered for them.
    /// </summary>
    public class LibNotificationMessenger {
        readonly List<Tuple<Type, string, Delegate>> _Recipients = new List<Tuple<Type, string, Delegate>>();

        public void Register<T>(Action<T> valAction, string valToken = null) {
            lock (_Recipients) {
                _Recipients.Add(Tuple.Create(typeof(T), valToken, (Delegate)valAction));
            }
        }

        public void Send<T>(T valContent, string valToken = null) {
            List<Action<T>> vActions;
            lock (_Recipients) {
                vActions = _Recipients.Where(r => r.Item1 == typeof(T) && r.Item2 == valToken).Select(r => (Action<T>)r.Item3).ToList();
            }
            vActions.ForEach(a => a(valContent));
        }
    }
}
