// Stand-in for the Android device that starts BrareVia: it launches the MainLauncher activity as
// Android does, delivers the user's touches and the system's events (one a line), and after each,
// once the app has settled, prints the screen: the page shown and its visible elements, any alert
// or URI opened, and the notification shade. BRAREVIA_DOMAIN points the app's cloud at this machine.
using System.Reflection;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice;

/// <summary>
/// Drives the app as an Android device would: it starts the main launcher activity, applies one
/// event per text line, runs the queued main-thread work until the app is quiet, and returns the
/// screen as text.
/// </summary>
public class Phone
{
    readonly Assembly app = typeof(BrareVia.Droid.MainActivity).Assembly;
    readonly Dictionary<Type, Service> services = new();

    public Phone(string folder)
    {
        Directory.CreateDirectory(Context.DeviceDir = folder);
        BrareVia.GlobalClass.brareViaDomain = Environment.GetEnvironmentVariable("BRAREVIA_DOMAIN") ?? "http://127.0.0.1";
    }

    public string Launch()
    {
        var activity = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        activity.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Activator.CreateInstance(activity), new object?[] { null });
        return Settle();
    }

    // One event: type NAME TEXT, tap NAME, tap LIST ROW, select LIST ROW, pull LIST, back,
    // push KEY=VALUE..., token or show. An event that cannot be applied changes nothing.
    public string Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "type":
                    Find<Entry>(words[1]).Text = string.Join(' ', words.Skip(2));
                    break;
                case "tap" when words.Length == 3:
                    // A tap on a row makes a fresh row from the template for that item and clicks
                    // its first visible button, not a row already on a screen.
                    Collect(Find<ListView>(words[1]).ItemTemplate.CreateContent(Row(words[1], words[2])), new List<string>(), out var button);
                    (button ?? throw new ArgumentException("no button in that row")).SendClicked();
                    break;
                case "tap":
                    var view = Find<View>(words[1]);
                    if (view is Button clicked)
                        clicked.SendClicked();
                    else
                        view.GestureRecognizers.OfType<TapGestureRecognizer>().First().Command.Execute(null);
                    break;
                case "select":
                    Find<ListView>(words[1]).SelectedItem = Row(words[1], words[2]);
                    break;
                case "pull":
                    var list = Find<ListView>(words[1]);
                    if (!list.IsPullToRefreshEnabled)
                        throw new ArgumentException(words[1] + " cannot be pulled");
                    list.BeginRefresh();
                    break;
                case "back":
                    var navigation = (NavigationPage)Application.Current.MainPage;
                    if (navigation.CurrentPage == navigation.RootPage)
                        throw new ArgumentException("nothing to go back to");
                    navigation.PopAsync();
                    break;
                case "push":
                    var data = new Dictionary<string, string>();
                    var key = "";
                    foreach (var word in words.Skip(1))
                        if (word.Contains('='))
                            data[key = word.Split('=')[0]] = word.Substring(key.Length + 1);
                        else
                            data[key] += " " + word;
                    var messaging = (FirebaseMessagingService)Start("com.google.firebase.MESSAGING_EVENT");
                    Task.Run(() => messaging.OnMessageReceived(new RemoteMessage(data)));
                    break;
                case "token":
                    FirebaseInstanceId.Instance.DeleteInstanceId();
                    var instanceId = (FirebaseInstanceIdService)Start("com.google.firebase.INSTANCE_ID_EVENT");
                    Task.Run(instanceId.OnTokenRefresh);
                    break;
                case "show":
                    break;
                default:
                    throw new ArgumentException("unknown event");
            }
        }
        catch (Exception e)
        {
            return "cannot " + line + ": " + (e.InnerException ?? e).Message + "\n" + Screen();
        }
        return Settle();
    }

    // The app sleeps: its Properties are saved.
    public void Quit() => Application.Current.SavePropertiesAsync();

    // The service that receives the action, created (OnCreate) on its first use.
    Service Start(string action)
    {
        var type = app.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        if (!services.TryGetValue(type, out var service))
        {
            services[type] = service = (Service)Activator.CreateInstance(type)!;
            service.OnCreate();
        }
        return service;
    }

    static Page Shown() => (Application.Current.MainPage as NavigationPage)?.CurrentPage ?? Application.Current.MainPage;

    static T Find<T>(string name) where T : Element
    {
        var element = Shown().FindByName<T>(name) ?? throw new ArgumentException("no " + name + " on this page");
        for (Element? e = element; e != null; e = e.Parent)
            if (e is VisualElement { IsVisible: false })
                throw new ArgumentException(name + " is not shown");
        return element;
    }

    /// <summary>
    /// Rows are numbered from 1.
    /// </summary>
    static object Row(string list, string row) => Find<ListView>(list).ItemsSource.Cast<object>().ElementAt(int.Parse(row) - 1);

    // Runs the main thread's work until the app has been idle for a moment and no page is busy.
    static string Settle()
    {
        // Stops after 500 ms with no queued work and no busy count, or after 20 seconds in any
        // case; exceptions from queued work are written to standard error and the loop goes on.
        var start = DateTime.Now;
        var quiet = start;
        while (DateTime.Now - start < TimeSpan.FromSeconds(20))
        {
            if (Host.MainQueue.TryTake(out var action, 50))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                quiet = DateTime.Now;
            }
            else if (Volatile.Read(ref Host.Busy) > 0)
                quiet = DateTime.Now;
            else if (DateTime.Now - quiet > TimeSpan.FromMilliseconds(500))
                break;
        }
        return Screen();
    }

    public static string Screen()
    {
        var page = Shown();
        var lines = new List<string> { "== " + page.GetType().Name + " ==" };
        Collect(page, lines, out _);
        while (Host.Shown.TryDequeue(out var shown))
            lines.Add(shown);
        lines.AddRange(NotificationManager.Instance.Shade().Select(n => "shade: " + n));
        return string.Join("\n", lines) + "\n\n";
    }

    // The visible elements in order, with the first visible button.
    static void Collect(Element element, List<string> lines, out Button? button)
    {
        button = null;
        if (element is VisualElement { IsVisible: false })
            return;
        var name = element.StyleId == null ? "" : " " + element.StyleId;
        switch (element)
        {
            case Label label:
                lines.Add("label" + name + ": " + label.Text);
                break;
            case Entry entry:
                lines.Add("entry" + name + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + " [" + entry.Placeholder + "]");
                break;
            case Button shown:
                lines.Add("button" + name + ": " + shown.Text);
                button = shown;
                break;
            case BoxView box:
                lines.Add("box " + box.Color);
                break;
            case Image image:
                var size = image.Bounds.Size;
                lines.Add("image" + name + ": " + image.Source + (size.Width > 0 ? $" {size.Width}x{size.Height}" : "")
                    + (image.TranslationX != 0 || image.TranslationY != 0 ? $" at {image.TranslationX},{image.TranslationY}" : ""));
                break;
            case ListView list:
                lines.Add("list" + name + ":");
                var number = 0;
                foreach (var item in list.ItemsSource.Cast<object>().ToList())
                {
                    var row = new List<string>();
                    Collect(list.ItemTemplate.CreateContent(item), row, out _);
                    lines.Add($"  {++number}: " + string.Join(" | ", row));
                }
                break;
        }
        foreach (var child in element.LogicalChildren)
        {
            Collect(child, lines, out var inChild);
            button ??= inChild;
        }
    }
}
