/*
 * Holds one rating option's id, text and service type plus a user selection, and raises change
 * notifications only for hasValue.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WellaTor.Models
{
    public class RatingOptions : INotifyPropertyChanged
    {
        bool _hasValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ratingOptionId { get; set; }
        public string description { get; set; }
        public string serviceType { get; set; }

        /// <summary>
        /// Unlike hasValue, this setter raises no PropertyChanged, so bound views won't refresh
        /// when it changes in code.
        /// </summary>
        public int selectedOpt { get; set; }
        public bool hasValue {
            get { return _hasValue; }
            set
            {
                // Returning on an equal value avoids firing redundant change events.
                if (_hasValue == value) return;
                _hasValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, here "hasValue".
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
