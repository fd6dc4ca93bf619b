using System;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;

namespace DebuggerShared.Discoverability
{
    /// <summary>
    /// A hint window's content (shown beside a data tip to make a feature known): its title and text, a close button
    /// and "don't show again", which the settings keep under the hint's name once the window closes.
    /// </summary>
    public abstract class DiscoverabilityViewModelBase : ObservableObject
    {
        private readonly string _viewName;
        private bool _shouldNotShowAgain;

        protected DiscoverabilityViewModelBase(string viewName, Action close)
        {
            _viewName = viewName;
            CloseCommand = new RelayCommand(_ => close());
        }

        public abstract string Title { get; }

        public abstract string Text { get; }

        public ICommand CloseCommand { get; }

        public bool ShouldNotShowAgain
        {
            get => _shouldNotShowAgain;
            set => Set(ref _shouldNotShowAgain, value);
        }

        /// <summary>Keeps "don't show again" in the settings, when it is checked.</summary>
        public void SaveShouldNotShowAgain()
        {
            if (!ShouldNotShowAgain)
            {
                return;
            }
            BugAidSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary[_viewName] = true;
            BugAidSettings.Default.Save();
        }
    }
}
