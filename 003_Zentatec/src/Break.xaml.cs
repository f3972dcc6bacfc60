/*
 * Shows a message page with a dimmed backdrop and a content panel that slides up from below. The
 * constructor stores the message and hooks Loaded, and the first Loaded fills the label and starts
 * PoppingIn, which needs Window and Content to exist. PoppingOut plays the reverse and returns a
 * Task that Close awaits before popping the page. The button handler pops after a fixed delay
 * without that animation.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Shapes;


namespace Zentatec;
public partial class Break : ContentPage
{
    public string Message { get; set; }

    public Break(string message)
    {
        InitializeComponent();
        Message = message;
        Loaded += Page_Loaded;
    }

    private void Page_Loaded(object sender, EventArgs e)
    {
        // Detaching first keeps the label fill and the pop-in from running again if Loaded fires a
        // second time.
        Loaded -= Page_Loaded;
        DisplayMessage();
        PoppingIn();
    }

    private void DisplayMessage()
    {
        MessageLabel.Text = Message;
    }
    public void PoppingIn()

    {
        // ensure always starts off screen, even if control was visible already

        var measure = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);
        var contentHeight = measure.Request.Height;
                    var windowHeight = Window.Height;
        // With a window of 800 and content of 300 this sets the offset to 250, and the slide below
        // then drives it from 300 to 0.
        Content.TranslationY = (windowHeight - contentHeight) / 2;

        // animate it on screen

        this.Animate(
            "Background",
            v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
            0,
            0.7,
            32,
            350,
            Easing.CubicOut,
            (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(.7f)));

        // The two animations have different names, so the backdrop fade and the slide run
        // together. v climbs from 0 to the content height, so TranslationY falls from that height
        // to 0 over 500 ms, truncated to whole units.
        this.Animate(
            "Content",
            v => Content.TranslationY = (int)(contentHeight - v),
            0,
            contentHeight,
            16,
            500,
            Easing.CubicInOut,
            (v, k) => Content.TranslationY = 0);
    }
    /// <summary>
    /// The returned Task completes only in the slide's finished callback, after about 500 ms, and
    /// the 350 ms backdrop fade is not awaited.
    /// </summary>
    public Task PoppingOut()
    {
        var done = new TaskCompletionSource();

        var measure = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);
        var contentHeight = measure.Request.Height;


        this.Animate(
            "Background",
            v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
            0.7,
            0,
            32,
            350,
            Easing.CubicIn,
            (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0)));

        this.Animate(
            "Content",
            v => Content.TranslationY = (int)(contentHeight - v),
            measure.Request.Height,
            0,
            16,
            500,
            Easing.CubicInOut,
            (v, k) =>
            {
                Content.TranslationY = contentHeight;
                done.TrySetResult();
            });
        return done.Task;
    }
    private async Task Close()
    {
        await PoppingOut();
        await Task.Delay(500); // Wait for the animation to finish before popping the page

        // Pops a modal if one is open, otherwise a pushed page if there is more than the root,
        // otherwise returns to the root, each without the platform transition.
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync(false);
        }
        else if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync(false);
        }
        else
        {
            await Navigation.PopToRootAsync(false);
        }
    }
    private async void Button_Clicked_1(object sender, EventArgs e)
    {
        await Task.Delay(500);
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync(false);
        }
        else if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync(false);
        }
        else
        {
            await Navigation.PopToRootAsync(false);
        }
    }
}
