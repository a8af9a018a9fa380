/*
 * A time picker built on one ListBox. It first lists the 24 whole hours; picking one sets
 * SelectedTime and switches DisplayMode to Minutes. The mode's change callback then refills the
 * list with that hour's twelve five-minute times, and picking one sets SelectedTime again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// What the picker lists: the hours of the day, or the minutes of the chosen hour.
    /// </summary>
    public enum TimePickerDisplayMode
    {
        Hours,
        Minutes
    }

    /// <summary>
    /// Picks a time of day: first the hour, then the minutes, in steps of five.
    /// </summary>
    public class TimePicker : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding receives the picked time without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Any change of mode, from code or a binding, refills the list.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(TimePickerDisplayMode), typeof(TimePicker),
            new PropertyMetadata(TimePickerDisplayMode.Hours, (d, e) => ((TimePicker)d).FillList()));

        private readonly ListBox _List = new ListBox() { MaxHeight = 220 };

        public TimePicker()
        {
            Content = _List;
            _List.SelectionChanged += OnSelectionChanged;
            // Fills the list in the default mode, Hours.
            FillList();
        }

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public TimePickerDisplayMode DisplayMode
        {
            get { return (TimePickerDisplayMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        private void FillList()
        {
            // Minutes mode uses only the hour of SelectedTime: with 14:37 selected, the list runs
            // 14:00, 14:05 … 14:55, so 37 cannot be picked again.
            _List.ItemsSource = DisplayMode == TimePickerDisplayMode.Hours
                ? Enumerable.Range(0, 24).Select(h => new TimeSpan(h, 0, 0)).ToList()
                : Enumerable.Range(0, 12).Select(m => new TimeSpan(SelectedTime.Hours, m * 5, 0)).ToList();
            // In a TimeSpan format, hh is the hour part 00–23 and the colon has to be escaped.
            _List.ItemStringFormat = "hh\\:mm";
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection fails the type test and is ignored. In Minutes mode the mode stays
            // as it is, so going back to the hours needs DisplayMode set from outside.
            if (_List.SelectedItem is TimeSpan vTime)
            {
                SelectedTime = vTime;
                if (DisplayMode == TimePickerDisplayMode.Hours)
                {
                    DisplayMode = TimePickerDisplayMode.Minutes;
                }
            }
        }
    }
}
