/*
 * Carries one notification for a bindable list. Most fields are plain auto-properties with no
 * change events, while colorNot and showBall notify listeners when changed. Their backing values
 * are public auto-properties, so assigning _colorNot or _showBall directly changes the value
 * without raising PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WellaTor.Models
{
    public class NotificationVw : INotifyPropertyChanged
    {
        public int notificationTrnId { get; set; }
        public string titleNotification { get; set; }
        public string notificationDesc { get; set; }
        public string notificationDate { get; set; }
        public string notificationRead { get; set; }
        public string typeOfNot { get; set; }
        public int isReaded { get; set; }
        public string user { get; set; }
        public bool showBell { get; set; }
        public bool showNewsPaper { get; set; }
        public string textToShow { get; set; }
        public string colorNotification { get; set; }
        public string _colorNot { get; set; }
        public string colorNot {
            get { return _colorNot; }
            set {
                // Strings compare by value here, so assigning the same color text raises no event.
                if (_colorNot == value) return;
                _colorNot = value;
                this.OnPropertyChanged();
            }
        }
        public bool _showBall { get; set; }
        public bool showBall {
            get { return _showBall; }
            set
            {
                if (_showBall == value) return;
                _showBall = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies "colorNot" or "showBall" from whichever setter calls it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
