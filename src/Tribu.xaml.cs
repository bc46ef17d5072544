/*
 * Shows a kiosk info page in the web view, built from the user's employee number on each
 * appearance; if setting the source throws, the view reloads instead.
 */
using WellaTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tribu : ContentPage
    {
        public Tribu()
        {
            InitializeComponent();
    
        }

        protected override void OnAppearing()
          {
              base.OnAppearing();  
              try {
                  // Read on every appearance, so the current employee number is used.
                  this.webView.Source =  "https://kiosk.example/getinfokiosko?username="+User.employeeNumber;
    
            }
              catch (System.Exception) {
                this.webView.Reload();
            }
        }
    }
}
