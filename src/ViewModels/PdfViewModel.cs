/*
 * Holds a Uri string given at construction for data binding.
 */
using System;
using System.ComponentModel;

namespace WellaTor.ViewModels
{
    public class PdfViewModel: INotifyPropertyChanged
    {
        public string Uri { get; set; }

        public PdfViewModel(string uri) => Uri = uri;

        /// <summary>
        /// Never raised here, so later changes to Uri don't reach bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
