// Stand-in for the maker's framework (LibCyretra.Aos.UI.Mvvm.*): property notification, commands,
// ribbon data, grid columns and validation attributes, written from the program's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using LibCyretra.Aos.Base;

namespace LibCyretra.Aos.UI.Mvvm {
    public abstract class ViewModelBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression) {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }

    public static class LibEnumHelper<T> where T : struct {
        public static T[] GetValuesInArray() {
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Command {
    public class RelayCommand : ICommand {
        readonly Action _Execute;
        readonly Func<bool> _CanExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action initExecute, Func<bool> initCanExecute = null) {
            _Execute = initExecute;
            _CanExecute = initCanExecute;
        }

        public bool CanExecute(object parameter) {
            return _CanExecute == null || _CanExecute();
        }

        public void Execute(object parameter) {
            _Execute();
        }

        public void RaiseCanExecuteChanged() {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Ribbon {
    public class LibRibbonControlData {
        public string Label { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipDescription { get; set; }
        public Uri LargeImage { get; set; }
        public ICommand Command { get; set; }
    }

    public class LibRibbonButtonData : LibRibbonControlData {
    }

    public class LibRibbonGroupData {
        public string Header { get; private set; }
        public List<LibRibbonControlData> ControlDataCollection { get; } = new List<LibRibbonControlData>();

        public LibRibbonGroupData(string initHeader) {
            Header = initHeader;
        }

        public void AddRibbonControlData(LibRibbonControlData valControlData) {
            ControlDataCollection.Add(valControlData);
        }
    }

    public class LibRibbonTabData {
        public List<LibRibbonGroupData> GroupDataCollection { get; } = new List<LibRibbonGroupData>();

        public void AddTabGroupData(LibRibbonGroupData valGroupData) {
            GroupDataCollection.Add(valGroupData);
        }
    }

    /// <summary>
    /// The tabs of a screen's ribbon; groups and controls are found by header and label.
    /// </summary>
    public class LibRibbonData {
        public List<LibRibbonTabData> TabDataCollection { get; } = new List<LibRibbonTabData>();

        public void RemoveRibbonGroup(string valGroupHeader) {
            TabDataCollection.ForEach(t => t.GroupDataCollection.RemoveAll(g => g.Header == valGroupHeader));
        }

        public void RemoveRibbonControl(string valGroupHeader, string valLabel) {
            foreach (LibRibbonGroupData vGroup in TabDataCollection.SelectMany(t => t.GroupDataCollection).Where(g => g.Header == valGroupHeader)) {
                vGroup.ControlDataCollection.RemoveAll(c => c.Label == valLabel);
            }
        }

        public LibRibbonControlData GetRibbonControlData(string valGroupHeader, string valLabel) {
            return TabDataCollection.SelectMany(t => t.GroupDataCollection).Where(g => g.Header == valGroupHeader)
                .SelectMany(g => g.ControlDataCollection).FirstOrDefault(c => c.Label == valLabel);
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Helpers {
    public enum eGridColumType { Text, Date, DateTime, Enum, Boolean }

    /// <summary>
    /// Marks a property as a column of the list grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LibGridColumAttribute : Attribute {
        public string Header { get; private set; }
        public eGridColumType ColumType { get; private set; }
        public int Width { get; set; }
        public string BindingStringFormat { get; set; }
        public string PrintingMemberPath { get; set; }
        public bool IsForSearch { get; set; } = true;

        public LibGridColumAttribute(string initHeader, eGridColumType initColumType = eGridColumType.Text) {
            Header = initHeader;
            ColumType = initColumType;
        }
    }

    public static class LibEnumExtensions {
        /// <summary>
        /// The value's Description attribute, else its name.
        /// </summary>
        public static string GetDescription(this Enum valValue) {
            var vField = valValue.GetType().GetField(valValue.ToString());
            var vDescription = vField == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(vField, typeof(DescriptionAttribute));
            return vDescription == null ? valValue.ToString() : vDescription.Description;
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Interfaces {
    public interface ILibGridColumn {
        string Header { get; }
        string DisplayMemberPath { get; }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Printing {
    /// <summary>
    /// A visible column of a list, as it is shown, printed and exported.
    /// </summary>
    public class LibGridColumnInfo : Interfaces.ILibGridColumn {
        public string Header { get; set; }
        public string DisplayMemberPath { get; set; }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.SearchEngine {
    public static class LibSearchExtensions {
        public static bool S1IsEqualToS2(this string valS1, string valS2) {
            return LibString.S1IsEqualToS2(valS1, valS2);
        }
    }
}

namespace LibCyretra.Aos.UI.Mvvm.Validation {
    /// <summary>
    /// The property may not be blank; with IsEnabledPropertyName, only while that bool property
    /// is true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LibRequiredAttribute : Attribute {
        public string ErrorMessage { get; set; }
        public string IsEnabledPropertyName { get; set; }
    }

    /// <summary>
    /// Names the view model's method (no arguments, returning a ValidationResult) that validates
    /// the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LibCustomValidationAttribute : Attribute {
        public string MethodName { get; private set; }

        public LibCustomValidationAttribute(string initMethodName) {
            MethodName = initMethodName;
        }
    }
}
