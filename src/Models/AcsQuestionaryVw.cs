/*
 * Holds one questionnaire row for a bindable view. Plain auto-properties carry the question data
 * and the numeric response, while hasValue, legend and isCheckedEnabled raise PropertyChanged only
 * when their value actually changes. Assign derives the two display fields from questionResp, so
 * it has to run after questionResp is set for the row to show its answer.
 */
using System;
using System.ComponentModel;

namespace WellaTor.Models
{
    public class AcsQuestionaryVw: INotifyPropertyChanged
    {
        public int headerId { get; set; }
        public int questionId { get; set; }
        public Single questionResp { get; set; }
        public string question { get; set; }
        public int questionNum { get; set; }
        public Single pointsVal { get; set; }
        public string questionCode { get; set; }
        public int dtlId { get; set; }
        public bool hasValue
        {
            get { return _hasValue; }
            set
            {
                // Returning early on an equal value means re-setting the same state raises no
                // event, so bound views are not refreshed needlessly.
                if (_hasValue == value) return;
                _hasValue = value;
                this.OnPropertyChanged();
            }
        }
        public string comment { get; set; }
        public string legend
        {

            get { return _legend; }
            set
            {
                if (_legend == value) return;
                _legend = value;
                this.OnPropertyChanged();
            }
        }
        public bool isCheckedEnabled
        {

            get { return _isCheckEnabled; }
            set
            {
                if (_isCheckEnabled == value) return;
                _isCheckEnabled = value;
                this.OnPropertyChanged();
            }
        }

        private string _legend = null;
        private bool _hasValue = false;
        private bool _isCheckEnabled;
        /// <summary>
        /// Any nonzero response, including a negative or fractional one such as 0.5, counts as
        /// answered and gives hasValue true with legend AppConstants.SI. Exactly 0 gives false and
        /// AppConstants.NO.
        /// </summary>
        public void Assign()
        {
            //hasValue
            //true => 1
            //false => 0
            if (questionResp != 0)
            {
                hasValue = true;
            }
            else
            {
                hasValue = false;
            }

            if (questionResp != 0)
            {
                legend = AppConstants.SI;
            }
            else
            {
                legend = AppConstants.NO;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so each setter notifies
        /// under its own name without passing it.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
