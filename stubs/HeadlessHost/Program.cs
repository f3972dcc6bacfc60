// Stand-in for the MAUI platform, screen and input (the WinUI desktop head and its window), which MAUI
// does not have on Linux. It sets the platform services (one UI thread with dispatcher timers, in-memory
// Preferences, AppInfo, DeviceInfo, FileSystem), creates the app's window from MauiProgram.CreateMauiApp(),
// prints the visible screen as text whenever it changes and takes the user's input as typed commands on stdin:
//   show | type NAME TEXT | tap NAME-or-TEXT | pick NAME TEXT-or-INDEX | date NAME yyyy-MM-dd
//   check NAME true|false | sleep | resume | wait TEXT [seconds] | quit
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

static class HeadlessHost
{
    static readonly UiLoop Ui = new();
    static Window window = null!;
    static string printed = "", lastSeen = "";
    static readonly ConditionalWeakTable<ItemsView, List<(object Item, View View)>> realized = new();
    static (string Title, string? Message, string[] Buttons, TaskCompletionSource<string?> Answer)? dialog;

    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        DispatcherProvider.SetCurrent(Ui);
        SetEssentials();
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create); // as a user profile has it
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Console.WriteLine("=== exited ===");
        Ui.Invoke(Start);
        var poll = new Timer(_ => Ui.Dispatch(() => PrintIfChanged(false)), null, 100, 100);
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit") break;
            if (line.Length == 0) continue;
            if (line.StartsWith("wait ")) { Wait(line[5..]); continue; }
            try { Ui.Invoke(() => { if (line != "show") PrintIfChanged(true); Execute(line); }); }
            catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
        }
        Environment.Exit(0);
    }

    // Essentials on plain net10.0 throws NotImplementedInReferenceAssemblyException until a platform
    // gives it its implementations through these internal setters.
    static void SetEssentials()
    {
        void Set(Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, args);
        Set(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !Ui.IsDispatchRequired), (Action<Action>)(a => Ui.Dispatch(a)));
        Set(typeof(Preferences), "SetDefault", new MemoryPreferences());
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem());
    }

    static void Start()
    {
        var mauiApp = Zentatec.MauiProgram.CreateMauiApp();
        var services = new HostServices(mauiApp.Services, new AnimationManager(new UiTicker(Ui)));
        foreach (var init in mauiApp.Services.GetServices<IMauiInitializeService>()) init.Initialize(services);
        var context = new MauiContext(services);
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        var appHandler = new HeadlessHandler<IApplication>(new CommandMapper<IApplication, HeadlessHandler<IApplication>>
        {
            ["Terminate"] = (h, v, a) => Environment.Exit(0),
        });
        appHandler.SetMauiContext(context);
        app.Handler = appHandler;
        window = (Window)app.CreateWindow(new ActivationState(context));
        var windowHandler = new HeadlessHandler<IWindow>();
        windowHandler.SetMauiContext(context);
        window.Handler = windowHandler;
        var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
        alerts.GetType().GetMethod("Subscribe", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(alerts, null);
        IWindow w = window;
        w.FrameChanged(new Rect(0, 0, 1280, 800));
        w.Created();
        w.Activated();
        Render();
    }

    // What a renderer does: the shown ShellContent's page is created when Shell shows it, and each
    // page shown gets a handler (so it is platform-enabled) and its Loaded event.
    static void Render()
    {
        if (window.Page is Shell shell)
        {
            shell.Navigated -= OnNavigated;
            shell.Navigated += OnNavigated;
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null) ((IShellContentController)content).GetOrCreateContent();
        }
        foreach (var page in Layers())
        {
            if (page.Handler == null)
            {
                var handler = new HeadlessViewHandler();
                handler.SetMauiContext(window.Handler!.MauiContext!);
                page.Handler = handler;
            }
            if (!page.IsLoaded) typeof(VisualElement).GetMethod("SendLoaded", BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)!.Invoke(page, null);
        }
    }

    static void OnNavigated(object? sender, ShellNavigatedEventArgs e) => Render();

    static Page? BasePage()
    {
        var page = window.Page;
        while (true)
        {
            if (page is Shell s)
            {
                // The shown section's stack (its root is null there), not Shell.CurrentPage, which is the top modal.
                var section = s.CurrentItem?.CurrentItem;
                page = section?.Navigation.NavigationStack.LastOrDefault(p => p != null) ?? (section?.CurrentItem as IShellContentController)?.Page;
            }
            else if (page is NavigationPage n) page = n.CurrentPage;
            else if (page is FlyoutPage f) page = f.Detail;
            else return page;
        }
    }

    // Modal pages first, topmost first, then the page under them.
    static List<Page> Layers()
    {
        var layers = window.Navigation.ModalStack.Reverse().ToList();
        if (BasePage() is Page page) layers.Add(page);
        return layers;
    }

    static string Screen()
    {
        Render();
        var layers = Layers();
        var sb = new StringBuilder();
        sb.AppendLine("=== " + (dialog != null ? "Alert over " : "") + string.Join(" over ", layers.Select(p => p.GetType().Name)) + " ===");
        if (dialog is var (title, message, buttons, _))
        {
            sb.AppendLine($"[alert] {title}");
            if (!string.IsNullOrEmpty(message)) sb.AppendLine($"Label: {message}");
            foreach (var b in buttons) sb.AppendLine($"Button: {b}");
        }
        foreach (var page in layers)
        {
            if (layers.Count > 1 || dialog != null) sb.AppendLine($"[{(page == layers[^1] ? "page" : "modal")} {page.GetType().Name}]");
            foreach (var e in Visible(page))
                if (Describe(e) is string d) sb.AppendLine(d);
        }
        return sb.ToString();
    }

    static void PrintIfChanged(bool now)
    {
        string screen;
        try { screen = Screen(); } catch (Exception e) { screen = "screen: " + e.Message + "\n"; }
        // Printed once it has held still for a poll; a change of digits alone (a running counter) is not reprinted.
        string key = new string(screen.Select(c => char.IsDigit(c) ? '#' : c).ToArray());
        if ((now || key == lastSeen) && key != printed) { printed = key; Console.Write(screen); }
        lastSeen = key;
    }

    static IEnumerable<Element> Visible(Element e)
    {
        if (e is VisualElement v && !v.IsVisible) yield break;
        yield return e;
        IEnumerable<IVisualTreeElement> children = e is ItemsView items ? Realize(items) : ((IVisualTreeElement)e).GetVisualChildren();
        foreach (var child in children.OfType<Element>().ToList())
            foreach (var d in Visible(child)) yield return d;
    }

    // A CollectionView/ListView has no rows without a platform: they are made from its ItemTemplate here.
    static IEnumerable<IVisualTreeElement> Realize(ItemsView items)
    {
        var list = realized.GetOrCreateValue(items);
        var source = items.ItemsSource?.Cast<object>().ToList() ?? new();
        if (!source.SequenceEqual(list.Select(r => r.Item)))
        {
            foreach (var r in list) items.RemoveLogicalChild(r.View);
            list.Clear();
            foreach (var item in source)
            {
                var template = items.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, items) : items.ItemTemplate;
                if (template?.CreateContent() is not View view) continue;
                view.BindingContext = item;
                items.AddLogicalChild(view);
                list.Add((item, view));
            }
        }
        return list.Select(r => (IVisualTreeElement)r.View);
    }

    static string? Describe(Element e)
    {
        string name = string.IsNullOrWhiteSpace(e.StyleId) ? "" : " " + e.StyleId.Trim();
        string? text = e switch
        {
            Label l => l.Text ?? l.FormattedText?.ToString(),
            Button b => b.Text,
            ImageButton ib => (ib.Source as FileImageSource)?.File ?? ib.Source?.ToString(),
            InputView i => Typed(i),
            Picker p => $"{p.Items.ElementAtOrDefault(p.SelectedIndex) ?? "(" + p.Title + ")"} of [{string.Join(", ", p.Items)}]",
            DatePicker d => d.Date?.ToString("yyyy-MM-dd"),
            CheckBox c => c.IsChecked ? "true" : "false",
            _ => null,
        };
        if (string.IsNullOrEmpty(text) && name == "" || !(e is Label or Button or ImageButton or InputView or Picker or DatePicker or CheckBox)) return null;
        if (e is VisualElement { IsEnabled: false }) name += " (disabled)";
        return $"{e.GetType().Name}{name}: {text}";
    }

    static string Typed(InputView i)
    {
        string text = i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text ?? "";
        return string.IsNullOrEmpty(i.Placeholder) ? $"[{text}]" : $"[{text}] ({i.Placeholder})";
    }

    static IEnumerable<Element> Elements() => Layers().SelectMany(Visible);

    static T Find<T>(string name) where T : Element =>
        Elements().OfType<T>().FirstOrDefault(e => e.StyleId?.Trim() == name)
        ?? throw new InvalidOperationException($"no visible {typeof(T).Name} named {name}");

    static void Execute(string line)
    {
        var (verb, rest) = Split(line);
        var (name, arg) = Split(rest);
        switch (verb)
        {
            case "show":
                var screen = Screen();
                printed = lastSeen = new string(screen.Select(c => char.IsDigit(c) ? '#' : c).ToArray());
                Console.Write(screen);
                break;
            case "type":
                var input = Find<InputView>(name);
                // As a user: focus the field, type, leave it.
                ((IView)input).IsFocused = true;
                input.Text = arg;
                ((IView)input).IsFocused = false;
                break;
            case "tap": Tap(rest); break;
            case "pick":
                var picker = Find<Picker>(name);
                picker.SelectedIndex = int.TryParse(arg, out int index) ? index : picker.Items.IndexOf(arg) is int i and >= 0 ? i
                    : throw new InvalidOperationException($"{name} has no item {arg}");
                break;
            case "date":
                Find<DatePicker>(name).Date = DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                break;
            case "check": Find<CheckBox>(name).IsChecked = bool.Parse(arg); break;
            case "sleep": ((IWindow)window).Deactivated(); ((IWindow)window).Stopped(); break;
            case "resume": ((IWindow)window).Resumed(); ((IWindow)window).Activated(); break;
            default: throw new InvalidOperationException($"unknown command {verb}");
        }
    }

    // DisplayAlert / DisplayActionSheet: shown on the screen until one of its buttons is tapped.
    public static async Task<string?> Ask(string title, string? message, IEnumerable<string?> buttons)
    {
        var answer = new TaskCompletionSource<string?>();
        dialog = (title, message, buttons.OfType<string>().ToArray(), answer);
        return await answer.Task;
    }

    static void Tap(string target)
    {
        if (dialog is var (_, _, buttons, answer))
        {
            if (!buttons.Contains(target)) throw new InvalidOperationException($"the alert has no button {target}");
            dialog = null;
            answer.SetResult(target);
            return;
        }
        var all = Elements().ToList();
        var element = all.FirstOrDefault(e => e.StyleId?.Trim() == target)
            ?? all.FirstOrDefault(e => e is Button b && b.Text == target || e is Label l && (l.Text ?? l.FormattedText?.ToString()) == target
                || e is ImageButton { Source: FileImageSource f } && f.File == target || e is Image { Source: FileImageSource g } && g.File == target)
            ?? throw new InvalidOperationException($"nothing visible named or showing {target}");
        if (element is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"{target} is disabled");
        if (element is IButton button) { button.Pressed(); button.Released(); button.Clicked(); return; }
        // Else the tap goes to the nearest TapGestureRecognizer on the element or around it.
        for (Element? e = element; e != null && e is not Page; e = e.Parent)
            if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
                send.Invoke(tap, send.GetParameters().Select((p, i) => i == 0 ? (object?)view : null).ToArray());
                return;
            }
        throw new InvalidOperationException($"{target} does not take taps");
    }

    static void Wait(string rest)
    {
        var (text, seconds) = (rest.Trim(), 15.0);
        int space = text.LastIndexOf(' ');
        if (space > 0 && double.TryParse(text[(space + 1)..], CultureInfo.InvariantCulture, out double s)) (text, seconds) = (text[..space], s);
        text = text.Trim('"');
        var until = DateTime.UtcNow.AddSeconds(seconds);
        bool seen;
        while (!(seen = Ui.Invoke(() => Screen()).Contains(text)) && DateTime.UtcNow < until) Thread.Sleep(100);
        Ui.Invoke(() => PrintIfChanged(true));
        Console.WriteLine(seen ? $"wait: \"{text}\" appeared" : $"wait: \"{text}\" did not appear within {seconds}s");
    }

    static (string, string) Split(string s)
    {
        s = s.Trim();
        int i = s.IndexOf(' ');
        return i < 0 ? (s, "") : (s[..i], s[(i + 1)..].Trim());
    }
}

// The one UI thread: a queue of work, its SynchronizationContext (so awaits come back to it), and the dispatcher.
sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;

    public UiLoop()
    {
        thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("unhandled on UI thread: " + e); }
            }
        }) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public bool Dispatch(Action action) { queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => queue.Add(action)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher? GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object? state) => queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.Add(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }
}

sealed class UiTimer(UiLoop ui) : IDispatcherTimer
{
    Timer? timer;
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        var interval = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        timer = new Timer(_ => ui.Dispatch(Fire), null, interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
    }

    void Fire()
    {
        if (timer == null) return;
        if (!IsRepeating) Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }

    public void Stop() { timer?.Dispose(); timer = null; }
}

// Animation frames on the UI thread, as a platform's display link gives them.
sealed class UiTicker(UiLoop ui) : ITicker
{
    Timer? timer;
    public bool IsRunning => timer != null;
    public bool SystemEnabled => true;
    public int MaxFps { get; set; } = 60;
    public Action? Fire { get; set; }
    public void Start() => timer ??= new Timer(_ => ui.Dispatch(() => Fire?.Invoke()), null, 0, 16);
    public void Stop() { timer?.Dispose(); timer = null; }
}

// The app's services, with the animation manager and the alert dialogs a platform gives its window.
sealed class HostServices(IServiceProvider inner, IAnimationManager animations) : IKeyedServiceProvider
{
    public object? GetService(Type type) => type == typeof(IAnimationManager) ? animations : inner.GetService(type);

    public object? GetKeyedService(Type type, object? key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)(async (page, a) =>
            await HeadlessHost.Ask(a.Title, a.Message, new[] { a.Accept, a.Cancel }) == a.Accept),
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string?>>)((page, a) =>
            HeadlessHost.Ask(a.Title, null, a.Buttons.Append(a.Destruction).Append(a.Cancel))),
        _ => (inner as IKeyedServiceProvider)?.GetKeyedService(type, key),
    };

    public object GetRequiredKeyedService(Type type, object? key) =>
        GetKeyedService(type, key) ?? throw new InvalidOperationException($"no keyed service {type} {key}");
}

sealed class HeadlessHandler<T>(CommandMapper? commands = null)
    : ElementHandler<T, object>(new PropertyMapper<T, HeadlessHandler<T>>(), commands) where T : class, IElement
{
    protected override object CreatePlatformElement() => new();
}

sealed class HeadlessViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, HeadlessViewHandler>())
{
    protected override object CreatePlatformView() => new();
}

// Named font sizes (FontSize="Caption" etc.) as the WinUI platform gives them.
sealed class NamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 15.667, NamedSize.Small => 18.667, NamedSize.Medium => 22.667, NamedSize.Large => 32,
        NamedSize.Body => 14, NamedSize.Caption => 12, NamedSize.Header => 46, NamedSize.Subtitle => 20, NamedSize.Title => 24,
        _ => 14,
    };
}

sealed class MemoryPreferences : IPreferences
{
    readonly ConcurrentDictionary<(string?, string), object?> values = new();
    public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey((sharedName, key));
    public void Remove(string key, string? sharedName = null) => values.TryRemove((sharedName, key), out _);
    public void Clear(string? sharedName = null) { foreach (var k in values.Keys.Where(k => k.Item1 == sharedName)) values.TryRemove(k, out _); }
    public void Set<T>(string key, T value, string? sharedName = null) => values[(sharedName, key)] = value;
    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        values.TryGetValue((sharedName, key), out var v) ? v is T t ? t : (T)Convert.ChangeType(v, typeof(T))! : defaultValue;
}

sealed class HostAppInfo : IAppInfo
{
    static readonly AssemblyName App = typeof(Zentatec.MauiProgram).Assembly.GetName();
    public string PackageName => App.Name!;
    public string Name => App.Name!;
    public string VersionString => Version.ToString(3);
    public Version Version => App.Version ?? new Version(1, 0, 0);
    public string BuildString => Version.Build.ToString();
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Headless";
    public string Manufacturer => "Headless";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create(Environment.OSVersion.Platform.ToString());
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

sealed class HostFileSystem : IFileSystem
{
    static readonly string Root = Path.Combine(
        Environment.GetEnvironmentVariable("HOME") is { Length: > 0 } home ? home : Path.GetTempPath(), ".headlesshost");
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(
        PackageFile(filename) ?? throw new FileNotFoundException("no app package file " + filename, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(PackageFile(filename) != null);

    // The app's Resources/Raw files, copied to the output.
    static string? PackageFile(string filename) =>
        new[] { Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", filename), Path.Combine(AppContext.BaseDirectory, filename) }
            .FirstOrDefault(File.Exists);
}
