// Stand-in for the CardsView package's PanCardView assembly (not served by the registry): the
// members the app uses. A carousel holds its items and a selected index; moving to an item raises
// ItemAppearing with that item's index. Nothing is drawn.
using System.Collections;
using System.Linq;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView.EventArgs
{
    public class ItemAppearingEventArgs : System.EventArgs
    {
        public ItemAppearingEventArgs(int index, object item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }
        public object Item { get; }
    }
}

namespace PanCardView
{
    public delegate void CardsViewItemAppearingHandler(CardsView view, ItemAppearingEventArgs args);

    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CardsView), null,
                propertyChanged: (b, o, n) => ((CardsView)b).SelectedIndex = 0);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1,
                coerceValue: (b, v) => ((CardsView)b).Coerce((int)v),
                propertyChanged: (b, o, n) => ((CardsView)b).OnItemAppearing((int)n));

        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), true);

        public event CardsViewItemAppearingHandler ItemAppearing;

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool IsCyclical
        {
            get { return (bool)GetValue(IsCyclicalProperty); }
            set { SetValue(IsCyclicalProperty, value); }
        }

        public object SelectedItem => SelectedIndex >= 0 && SelectedIndex < Count ? ItemsSource[SelectedIndex] : null;

        int Count => ItemsSource?.Count ?? 0;

        int Coerce(int index)
        {
            if (Count == 0)
                return -1;
            if (IsCyclical)
                return ((index % Count) + Count) % Count;
            return index < 0 ? 0 : index >= Count ? Count - 1 : index;
        }

        void OnItemAppearing(int index)
        {
            if (index >= 0)
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(index, ItemsSource[index]));
        }
    }

    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.Controls
{
    /// <summary>The dots under a carousel: one per item, the selected one marked.</summary>
    public class IndicatorsControl : ContentView
    {
        public string Dots
        {
            get
            {
                var cards = Parent as CardsView;
                int count = cards?.ItemsSource?.Count ?? 0;
                return string.Concat(Enumerable.Range(0, count).Select(i => i == cards.SelectedIndex ? "●" : "○"));
            }
        }
    }
}
