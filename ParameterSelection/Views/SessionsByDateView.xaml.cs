/*
 * Code-behind for the sessions-by-date screen. It fills both hour pickers, keeps the calendar from
 * paging past today, filters the session grid by name or id, numbers grid rows and matches typed
 * user names to the view model's user list. Almost every control change first clears the search
 * box, so a new query or an export never starts with a stale text filter.
 */
using Common.Models;
using ParameterSelection.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ParameterSelection.Views
{
    /// <summary>
    /// Interaction logic for SessionsByDateView.xaml
    /// </summary>
    public partial class SessionsByDateView : UserControl
    {
        /// <summary>
        /// Second test combined with the name match; it accepts every item, so an empty search box
        /// leaves all rows visible.
        /// </summary>
        readonly Predicate<object> _typeFilter = o => true;
        public SessionsByDateView()
        {
            InitializeComponent();
            // Sets the calendar's display range to end now, so the user cannot page to later
            // months.
            start_calendar.DisplayDateEnd = DateTime.Now;
            start_calendar.IsTodayHighlighted = false;

            // Builds 24 labels from "00:00" to "23:00"; hours below 10 get a leading zero, so 7
            // becomes "07:00". Both hour pickers share this one list.
            List<string> hours_from_00_to_23 = new List<string>();
            for (int i = 0; i < 10; i++)
            {
                hours_from_00_to_23.Add("0" + i.ToString() + ":00");
            }
            for (int i = 10; i<24; i++)
            {
                hours_from_00_to_23.Add(i.ToString() + ":00");
            }

            start_hours.ItemsSource = hours_from_00_to_23;
            end_hours.ItemsSource = hours_from_00_to_23;
        }

        private void ClearSearchChannelNameTxtBox()
        {
            SearchNameText.Text = string.Empty;
        }

        private void Start_calendar_SelectedDatesChanged_1(object sender, SelectionChangedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();

            // Fix for bug with popup intercepting mouse clicks - to take effect after second try
            Mouse.Capture(null);
        }

        /// <summary>
        /// With an empty box this defers to _typeFilter. Otherwise a named session matches when its
        /// name contains the text, ignoring case ("ab" matches "LAB-1"), and an unnamed session
        /// matches when its id contains the text (id 1234 matches "23"). Items that are not
        /// BasicSessionInfo are hidden.
        /// </summary>
        private bool FilterByName(object item)
        {
            if (string.IsNullOrEmpty(SearchNameText.Text))
            {
                return _typeFilter(item);
            }

            if (! (item is BasicSessionInfo sessionInfo))
                return false;

            var sessionName = sessionInfo.session_name;
            return ((!string.IsNullOrEmpty(sessionName) && sessionName.ToLower().Contains(SearchNameText.Text.ToLower()))
                   || (string.IsNullOrEmpty(sessionName) && sessionInfo.session_id.ToString().Contains(SearchNameText.Text)))
                   && _typeFilter(sessionInfo);
        }

        private void SearchNameText_OnTyping(object sender, KeyEventArgs e)
        {
            // Reassigning Filter makes the view re-evaluate its items. The arguments are ignored,
            // which lets other handlers call this with nulls to re-run the filter.
            if (SessionsByDate?.ItemsSource is ICollectionView view)
            {
                // add filter to collection view
                view.Filter = FilterByName;
            }
        }

        private void SearchRangeInSessionsBtn_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
        }

        private void SyncUsersBtn_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
        }

        private void last3hoursButton_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            start_calendar.DisplayDate = DateTime.Now.Date;
        }

        private void last8hoursButton_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            start_calendar.DisplayDate = DateTime.Now.Date;
        }

        private void PriorityComboBoxName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            SearchNameText_OnTyping(null, null);
        }

        private void TypeComboBoxName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            SearchNameText_OnTyping(null, null);
        }

        private void ExportReportBtn_Click(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            // The box is now empty, so re-running the filter shows every row before the report is
            // exported.
            SearchNameText_OnTyping(null, null);
            if (DataContext is SessionsByDateViewModel vm)
            {
                vm.ExportReportCommand.Execute();
            }
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            ClearSearchChannelNameTxtBox();
            SearchNameText_OnTyping(null, null);
        }

        private void SessionsByDate_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is headed "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void UsersComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // On focus loss, selects the user whose name equals the typed text, ignoring case. The
            // counter is a position in vm.Users, so it picks the right item only while the combo
            // box lists vm.Users in the same order.
            ComboBox cmb = sender as ComboBox;
            TextBox txt = cmb.Template.FindName("PART_EditableTextBox", cmb) as TextBox;

            int i = 0;
            if (DataContext is SessionsByDateViewModel vm)
            {
                foreach (User user in vm.Users)
                {
                    if (user.user_name.ToUpper().Equals(txt.Text.ToUpper()))
                    {
                        cmb.SelectedIndex = i;
                        return;
                    }
                    i++;
                }
                // With no match and a valid selection whose name differs from the text, it beeps
                // and restores that user's name with the caret at the end.
                if ((this.users.SelectedIndex >= 0) && (vm.Users.Count > this.users.SelectedIndex))
                {
                    if (!vm.Users[this.users.SelectedIndex].user_name.ToUpper().Equals(txt.Text.ToUpper()))
                    {
                        SystemSounds.Beep.Play();
                        txt.Text = vm.Users[this.users.SelectedIndex].user_name;
                        txt.CaretIndex = txt.Text.Length;
                    }
                }
            }
        }

        private void UsersComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter starts the lookup. Unlike the focus-loss handler, an unmatched name beeps
            // and is left as typed.
            if (e.Key != Key.Return) return;

            ComboBox cmb = sender as ComboBox;
            TextBox txt = cmb.Template.FindName("PART_EditableTextBox", cmb) as TextBox;
            bool found = false;

            if (DataContext is SessionsByDateViewModel vm)
            {
                int i = 0;
                foreach (User user in vm.Users)
                {
                    if (user.user_name.ToUpper().Equals(txt.Text.ToUpper()))
                    {
                        cmb.SelectedIndex = i;
                        found = true;
                        break;
                    }
                    i++;
                }
                if (!found) SystemSounds.Beep.Play();
            }
        }
    }
}
