/*
 * Extends the Xamarin.Forms map with a bindable Pin held in the property system, so a vehicle
 * marker can be set or bound from code or XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace WellaTor
{
    public class CustomMapUpg : Map
    {
       

        public CustomMapUpg()
        {
            
            // Gives each map its own Pin; otherwise maps would use the single default Pin that the
            // static field creates once.
            vehiclePosition = new Pin();
        }

        public static readonly BindableProperty VehiclePinProperty = BindableProperty.Create(propertyName: "vehiclePosition",
                                                         returnType: typeof(Pin),
                                                         declaringType: typeof(CustomMapUpg),
                                                         defaultValue: new Pin());

        public Pin vehiclePosition
        {
            get { return (Pin)GetValue(VehiclePinProperty); }
            set { SetValue(VehiclePinProperty, value); }
        }

    }
}
