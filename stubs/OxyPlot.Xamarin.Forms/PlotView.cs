// Stand-in for the OxyPlot.Xamarin.Forms package (not served by the registry): a view that holds
// the PlotModel it is given; the model itself comes from the real OxyPlot.Core. Nothing is drawn.
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView), null);

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
