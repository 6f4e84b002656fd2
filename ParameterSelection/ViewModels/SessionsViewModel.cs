/*
 * Keeps the sessions tab's child views and, when a different child is selected, publishes that
 * child's SelectedView on the ViewActivated event. The constructor builds the only child, a
 * by-date view, and assigns it through SelectedChild rather than the field, so the first selection
 * goes through the same publish step.
 */
using System.Collections.ObjectModel;
using Common;

namespace ParameterSelection.ViewModels
{
    /// <summary>
    /// The sessions tab: holds the session views and activates the one the user selects.
    /// </summary>
    public class SessionsViewModel : BaseViewModel
    {
        private BaseSessionsViewModel _selectedChild;

        public ObservableCollection<BaseSessionsViewModel> Children { get; }

        public BaseSessionsViewModel SelectedChild
        {
            get => _selectedChild;
            set
            {
                // Null publishes nothing, and neither does re-selecting the current child, because
                // SetProperty then reports no change.
                if (value == null || !SetProperty(ref _selectedChild, value)) return;
                _eventService.GetEvent<ViewActivated>().Publish(value.SelectedView);
            }
        }

        public SessionsViewModel()
        {
            var byDate = new SessionsByDateViewModel();
            byDate.SetViewCode(1);
            Children = new ObservableCollection<BaseSessionsViewModel> { byDate };
            SelectedChild = byDate;
        }

        protected override void InitializeCommands() { }

        protected override void SubscribeToEvents() { }
    }
}
