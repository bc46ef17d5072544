/*
 * Draws a five-star rating from two image paths. The constructor creates the five Image children
 * once, each with its own tap handler. After that only UpdateStars touches them: any change of
 * size, of either image or of SelectedStarValue resizes every star and picks its image again. A
 * tap writes the star's number into SelectedStarValue, whose default binding mode is TwoWay, so a
 * bound source receives it. It then runs Command, but only if one is set and CanExecute agrees.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace WellaTor
{
    /// <summary>
    /// Five stars in a row. Tapping star n sets SelectedStarValue to n, fills stars 1..n and
    /// executes Command with n as its parameter.
    /// </summary>
    public class RattingBar : StackLayout
    {
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(RattingBar), 25.0,
            propertyChanged: (b, o, n) => ((RattingBar)b).UpdateStars());
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(RattingBar), 25.0,
            propertyChanged: (b, o, n) => ((RattingBar)b).UpdateStars());
        public static readonly BindableProperty FillStarImageProperty = BindableProperty.Create(nameof(FillStarImage), typeof(string), typeof(RattingBar), null,
            propertyChanged: (b, o, n) => ((RattingBar)b).UpdateStars());
        public static readonly BindableProperty EmptyStarImageProperty = BindableProperty.Create(nameof(EmptyStarImage), typeof(string), typeof(RattingBar), null,
            propertyChanged: (b, o, n) => ((RattingBar)b).UpdateStars());
        /// <summary>
        /// Any int is accepted. A value of 0 or less leaves all five stars empty and 5 or more
        /// fills all five; the default 0 starts the bar empty.
        /// </summary>
        public static readonly BindableProperty SelectedStarValueProperty = BindableProperty.Create(nameof(SelectedStarValue), typeof(int), typeof(RattingBar), 0,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RattingBar)b).UpdateStars());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RattingBar));

        public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }
        public double ImageHeight { get => (double)GetValue(ImageHeightProperty); set => SetValue(ImageHeightProperty, value); }
        public string FillStarImage { get => (string)GetValue(FillStarImageProperty); set => SetValue(FillStarImageProperty, value); }
        public string EmptyStarImage { get => (string)GetValue(EmptyStarImageProperty); set => SetValue(EmptyStarImageProperty, value); }
        public int SelectedStarValue { get => (int)GetValue(SelectedStarValueProperty); set => SetValue(SelectedStarValueProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public RattingBar()
        {
            Orientation = StackOrientation.Horizontal;
            for (int i = 1; i <= 5; i++)
            {
                // Copies the loop variable so each handler keeps its own number. A for variable is
                // shared by all iterations, so without the copy every handler would see 6 once the
                // loop ends.
                int star = i;
                var image = new Image();
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    // Setting the value it already has raises no propertyChanged, so tapping the
                    // last lit star again redraws nothing; Command below still runs.
                    SelectedStarValue = star;
                    if (Command != null && Command.CanExecute(star))
                        Command.Execute(star);
                };
                image.GestureRecognizers.Add(tap);
                Children.Add(image);
            }
            // This first draw is needed because propertyChanged does not fire for default values.
            // Both image paths are still null at this point.
            UpdateStars();
        }

        void UpdateStars()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                var image = (Image)Children[i];
                image.WidthRequest = ImageWidth;
                image.HeightRequest = ImageHeight;
                // Star index i is filled when i < SelectedStarValue. With 3, stars 0, 1 and 2 get
                // FillStarImage, and stars 3 and 4 get EmptyStarImage.
                image.Source = i < SelectedStarValue ? FillStarImage : EmptyStarImage;
            }
        }
    }
}
