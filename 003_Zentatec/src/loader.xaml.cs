namespace Zentatec;

public partial class loader : ContentPage
{
    /// <summary>
    /// Static, so every loader instance shares one content reference and one set of measurements;
    /// the last page loaded wins.
    /// </summary>
    public static View? LoaderContent { get; private set; }
    public static double ContentHeight { get; private set; }
    public static double WindowHeight { get; private set; }

    public loader()
    {
        InitializeComponent();
        Loaded += Page_Loaded;
        loadingImage.IsVisible = true;
    }

    private void Page_Loaded(object? sender, EventArgs e)
    {
        // Unsubscribes first so the pop-in runs only on the first load.
        Loaded -= Page_Loaded;

        LoaderContent = Content;
        MeasureContentSize();

        PoppingIn();
        StartLoadingAnimation();
    }

    private void MeasureContentSize()
    {
        // Measurements are kept unchanged until the page is attached to a window.
        if (LoaderContent != null && Window != null)
        {
            var sizeRequest = LoaderContent.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);
            ContentHeight = sizeRequest.Request.Height;
            WindowHeight = Window.Height; // Capture current window height
        }
    }

    private async void StartLoadingAnimation()
    {
        // Loops until PoppingOut stops the indicator. Each pass spins a full turn in one second,
        // then snaps back to 0 so the next RotateTo turns again instead of staying put.
        while (loadingImage.IsRunning)
        {
            await loadingImage.RotateTo(360, 1000);
            loadingImage.Rotation = 0;
        }
    }

    public void PoppingIn()
    {
        // Returns without animating before the page has a window.
        if (LoaderContent == null || Window == null) return;

        MeasureContentSize(); // Always recalculate before animation
        var height = ContentHeight;
        var windowHeight = WindowHeight;

        // Example: a 900-unit window with 100-unit content starts it 400 units down.
        LoaderContent.TranslationY = (windowHeight - height) / 2;

        // Fades the dim layer from transparent to 70% black over 350 ms.
        this.Animate("Background", v => Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)), 0, 0.7, 32, 350, Easing.CubicOut);
        // Slides the content up by its own height, then pins it at 0 when finished.
        this.Animate("Content", v => LoaderContent.TranslationY = (int)(height - v),
            0, height, 16, 500, Easing.CubicInOut, (v, k) => LoaderContent.TranslationY = 0);
    }

    public Task PoppingOut()
    {
        // Completes when the slide-out finishes, or right away when there is nothing to animate.
        var done = new TaskCompletionSource();

        if (LoaderContent == null || Window == null)
        {
            done.TrySetResult();
            return done.Task;
        }

        MeasureContentSize(); // Ensure correct values
        var height = ContentHeight;
        var windowHeight = WindowHeight;

        this.Animate("BackgroundFadeOut", v => Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)), 0.7, 0, 32, 350, Easing.CubicIn);
        this.Animate("Content", v => LoaderContent.TranslationY = (int)(windowHeight - v),
            windowHeight, 0, 16, 500, Easing.CubicInOut,
            (v, k) =>
            {
                LoaderContent.TranslationY = windowHeight; // Move fully off-screen
                done.TrySetResult();
            });

        // Hide the loader
        loadingImage.IsRunning = false;
        loadingImage.IsVisible = false;
        Background = new SolidColorBrush(Colors.Black.WithAlpha(0));

        return done.Task;
    }

    public async Task Close()
    {
        try
        {
            await PoppingOut();
            Task.Delay(5000);

            // Pops a modal page first, then a pushed page, and otherwise returns to the root.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(animated: false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync(animated: false);
            }
            else
            {
                await Navigation.PopToRootAsync(animated: false);
            }
        }
        catch (Exception)
        {
        }
    }

    public async Task closemethodimplement()
    {
        try
        {
            await PoppingOut();
            await Navigation.PopModalAsync(false);
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Shows the content at rest and starts the spin loop again when it has stopped.
    /// </summary>
    public void ResumeLoader()
    {
        // Ensure the content is visible again
        if (LoaderContent != null)
        {
            LoaderContent.TranslationY = 0;  // Reset translation to its original position
            loadingImage.IsVisible = true;  // Make the loading image visible

            if (!loadingImage.IsRunning)
            {
                loadingImage.IsRunning = true;
                StartLoadingAnimation();  // Start the image rotation again
            }
        }

        // Restore the background
        Background = new SolidColorBrush(Colors.Black.WithAlpha(0.7f));
    }
}
