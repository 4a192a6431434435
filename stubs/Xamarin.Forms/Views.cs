// Stand-in for Xamarin.Forms: the views that BrareVia's XAML and code use, without a renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms views the app uses, without layout or rendering.
    /// </summary>
    public class Element
    {
        internal readonly Dictionary<string, Element> names = new Dictionary<string, Element>();

        public Element Parent { get; internal set; }
        public string StyleId { get; set; }
        public IList<Element> LogicalChildren { get; } = new List<Element>();

        public T FindByName<T>(string name) where T : class => names.TryGetValue(name, out var element) ? element as T : null;
    }

    public class VisualElement : Element
    {
        public bool IsVisible { get; set; } = true;
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public Rectangle Bounds { get; private set; }
        public event EventHandler SizeChanged;

        internal void Layout(Rectangle bounds)
        {
            Bounds = bounds;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class View : VisualElement
    {
        public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
    }

    public class Layout : View { }
    public class StackLayout : Layout { }
    public class Grid : Layout { }
    public class ScrollView : Layout { }
    public class AbsoluteLayout : Layout { }
    public class RelativeLayout : Layout { }
    public class ViewCell : Element { }

    public class BoxView : View
    {
        public Color Color { get; set; }
    }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public bool IsPassword { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        /// <summary>
        /// Raises Clicked only, where Xamarin.Forms also runs the button's Command.
        /// </summary>
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Image : View
    {
        static readonly HttpClient http = new HttpClient();
        ImageSource source;

        // A picture from a URI is downloaded; its pixel size becomes the image's Bounds.
        public ImageSource Source
        {
            get => source;
            set
            {
                source = value;
                if (value is UriImageSource uri)
                    Download(uri.Uri);
            }
        }

        /// <summary>
        /// Bounds are set only here, from the downloaded file, since this stub has no layout pass.
        /// </summary>
        async void Download(Uri uri)
        {
            Interlocked.Increment(ref Host.Busy);
            try
            {
                var png = await http.GetByteArrayAsync(uri).ConfigureAwait(false);
                int Read(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
                Device.BeginInvokeOnMainThread(() => Layout(new Rectangle(0, 0, Read(16), Read(20))));
            }
            catch (Exception) { }
            Interlocked.Decrement(ref Host.Busy);
        }
    }

    public class ListView : View
    {
        object selectedItem;

        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public bool IsRefreshing { get; set; }
        public event EventHandler Refreshing;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem == value) return;
                selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void BatchBegin() { }
        public void BatchCommit() { }
    }

    // Keeps the template's XAML so that a row can be made for an item, its {Binding X} read from that item.
    public class DataTemplate
    {
        readonly XElement xaml;
        readonly Element root;

        internal DataTemplate(XElement xaml, Element root)
        {
            this.xaml = xaml;
            this.root = root;
        }

        public Element CreateContent(object item) => Xaml.Extensions.Create(xaml, root, item);
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) => SelectedItem = selectedItem;

        public object SelectedItem { get; }
    }

    public class GestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public ICommand Command { get; set; }
    }

    public class Command : ICommand
    {
        readonly Action execute;

        public Command(Action execute) => this.execute = execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute();
    }
}
