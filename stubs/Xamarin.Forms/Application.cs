// Stand-in for Xamarin.Forms: the application, its pages and page navigation (no renderer).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms application and page navigation without drawing anything.
    /// </summary>
    public class Application
    {
        Page mainPage;

        public Application()
        {
            Current = this;
            if (File.Exists(Host.PropertiesPath))
                foreach (var line in File.ReadAllLines(Host.PropertiesPath))
                    Properties[line.Substring(0, line.IndexOf('\t'))] = line.Substring(line.IndexOf('\t') + 1);
        }

        public static Application Current { get; set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        // Setting it shows the page: the page shown gets OnAppearing.
        public Page MainPage
        {
            get => mainPage;
            set { mainPage = value; ((value as NavigationPage)?.CurrentPage ?? value).SendAppearing(); }
        }

        public Task SavePropertiesAsync()
        {
            File.WriteAllLines(Host.PropertiesPath, Properties.Select(p => p.Key + "\t" + p.Value));
            return Task.CompletedTask;
        }
    }

    public interface INavigation
    {
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task PopToRootAsync(bool animated);
    }

    public class Page : VisualElement
    {
        bool isBusy;

        public INavigation Navigation { get; internal set; }

        // While a page is busy, the device waits for the app to settle.
        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; if (value) Interlocked.Increment(ref Host.Busy); else Interlocked.Decrement(ref Host.Busy); }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            // Returns at once, where Xamarin.Forms completes only when the alert is dismissed.
            Host.Shown.Enqueue("alert: " + title + ": " + message.Replace("\n", " ") + " [" + cancel + "]");
            return Task.CompletedTask;
        }

        protected virtual void OnAppearing() { }

        internal void SendAppearing() => OnAppearing();
    }

    public class ContentPage : Page { }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            stack.Add(root);
            root.Navigation = this;
        }

        public Page CurrentPage => stack[stack.Count - 1];
        public Page RootPage => stack[0];

        public static void SetHasNavigationBar(Page page, bool value) { }

        public Task PushAsync(Page page, bool animated)
        {
            page.Navigation = this;
            stack.Add(page);
            Show();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var page = CurrentPage;
            stack.Remove(page);
            Show();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (stack.Count > 1)
            {
                stack.RemoveRange(1, stack.Count - 1);
                Show();
            }
            return Task.CompletedTask;
        }

        void Show()
        {
            if (Application.Current?.MainPage == this)
                CurrentPage.SendAppearing();
        }
    }
}
