/*
 * Formats the text, selection state and failure message of a foreach iteration button and tells
 * bound views when they change through PropertyChanged. The view model starts as "Unknown" with no
 * data. After each UpdateForEachData call, Text reads "Iteration N of M" and the failure
 * properties are recalculated from the stored ForeachStatementData.
 */
using System;
using System.ComponentModel;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach
{
    internal class ForEachShowButtonViewModel : INotifyPropertyChanged
    {
        private string _text;
        private bool _isSelected;
        private ForeachStatementData _updatedData;

        const string UNKNOWN_TEXT = "Unknown";
        const string UNKNOWN_TOTAL_ITERATIONS = "???";

        public ForEachShowButtonViewModel()
        {
            Text = UNKNOWN_TEXT;
            IsSelected = false;
            _updatedData = null;
        }

        /// <summary>
        /// updatedData must be non-null because it is dereferenced right after being stored. For
        /// example, a CurrentIteration of -1 with null TotalIterations shows "Iteration 0 of ???",
        /// and a CurrentIteration of 2 with 5 total shows "Iteration 2 of 5".
        /// </summary>
        public void UpdateForEachData(ForeachStatementData updatedData)
        {
            _updatedData = updatedData;
            int currentIteration = updatedData.CurrentIteration;
            string totalIterationsText = UNKNOWN_TOTAL_ITERATIONS;

            if (updatedData.TotalIterations != null)
            {
                totalIterationsText = updatedData.TotalIterations.ToString();
            }

            Text = String.Format("Iteration {0} of {1}", Math.Max(0, currentIteration), totalIterationsText);
            // IsFailed and FailureReason have no setters and are computed from _updatedData, so
            // they are announced here by hand.
            PropertyChanged.Fire(this, GetString.Of(() => IsFailed));
            PropertyChanged.Fire(this, GetString.Of(() => FailureReason));
        }

        [UsedImplicitly]
        public int LineHeight => VisualStudioServices.VsTextManager.GetLastActiveCodeView().GetLineHeight();

        public string Text
        {
            get { return _text; }
            private set
            {
                _text = value;
                PropertyChanged.Fire(this, GetString.Of(() => Text));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged.Fire(this, GetString.Of(() => IsSelected));
            }
        }

        [UsedImplicitly]
        public bool IsFailed => _updatedData == null || !string.IsNullOrEmpty(_updatedData.FailureReason);

        [UsedImplicitly]
        public string FailureReason
        {
            get
            {
                string reason = null;

                // Returns null, not a message, while no data has arrived, even though IsFailed is
                // true then.
                if (_updatedData != null && IsFailed)
                {
                    reason = "Failure: " + _updatedData.FailureReason;
                }

                return reason;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
