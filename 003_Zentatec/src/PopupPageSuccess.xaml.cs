/*
 * Shows a success message as a popup page that slides its content up over a fading black backdrop
 * and slides it back down before leaving. The constructor stores the texts, and the first Loaded
 * event fills the labels and starts the opening animation. PoppingIn saves the measured content
 * height and the window height in StateStorage, and PoppingOut casts them back to double, so
 * closing relies on opening having run first. The button closes the popup, then goes to the
 * Dashboard route or pushes a new MainPage modally, depending on the message text.
 */
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Zentatec;

public partial class PopupPageSuccess : ContentPage
{
    public string Message { get; set; }
    public string Header { get; set; }
    public string Button { get; set; }

    public PopupPageSuccess(string message, string header , string buttton)
    {
        InitializeComponent();
        Message = message;
        Header = header;
        Button = buttton;

        // Subscribe to the Loaded event
        this.Loaded += Page_Loaded;
    }

    /// <summary>
    /// Loaded can fire again if the page is re-attached, so the handler detaches itself and the
    /// opening animation plays once.
    /// </summary>
    private void Page_Loaded(object sender, EventArgs e)
    {
        // Unsubscribe from the Loaded event to prevent multiple calls
        this.Loaded -= Page_Loaded;

        // Execute the code you want on loaded
        DisplayMessage();
        PoppingIn();
    }

    private void DisplayMessage()
    {

        MessageLabel.Text = Message;
        // A null header or button text falls back to a default, but an empty string is shown as
        // is.
        headers.Text = Header != null ? Header : "Success";
        btnname.Text = Button != null ? Button : "Back to Login";
    }
    public void PoppingIn()
    {
        // The window size is the measuring limit, so the request height is what the content wants
        // within the window.
        var contentSize = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);
        var contentHeight = contentSize.Request.Height;
        var windowHeight = Window.Height;

        StateStorage.SetValue("ContentHeight", contentHeight);
        StateStorage.SetValue("WindowHeight", windowHeight);
        // The Content animation below sets TranslationY on every tick, so this centring value only
        // lasts until the first tick.
        Content.TranslationY = (windowHeight - contentHeight) / 2;

        this.Animate("Background", (v) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v));
        }, 0, 0.70, 32, 350, Easing.CubicOut, (v, k) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float).70));
        });

        // With v running from 0 to contentHeight, TranslationY is contentHeight - v; for a height
        // of 400 it moves from 400 to 0 over 500 ms, truncated to whole units by the int cast.
        this.Animate("Content", (v) =>
        {
            Content.TranslationY = (int)(contentHeight - v);
        }, 0, contentHeight, 16, 500, Easing.CubicInOut, (v, k) =>
        {
            Content.TranslationY = 0;
        });
    }

    /// <summary>
    /// The returned task completes only when the slide-down finishes, which lets callers wait
    /// before popping the page.
    /// </summary>
    public Task PoppingOut() // will animate the popout function
    {
        var done = new TaskCompletionSource();
        var contentHeight = (double)StateStorage.GetValue("ContentHeight");
        var windowHeight = (double)StateStorage.GetValue("WindowHeight");

        this.Animate("Background", (v) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v));
        }, .70, 0, 32, 350, Easing.CubicIn, (v, k) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)0));
        });

        this.Animate("Content", (v) =>
        {
            // With v running from windowHeight to 0, TranslationY = windowHeight - v moves the
            // content from 0 down to the full window height, off the bottom edge.
            Content.TranslationY = (int)(windowHeight - v);
        }, windowHeight, 0, 16, 500, Easing.CubicInOut, (v, k) =>
        {
            Content.TranslationY = windowHeight;
            done.TrySetResult();
        });

        return done.Task;
    }
    async Task Close()
    {
        await PoppingOut();
        // The pop follows the stack in use: a modal page first, then a pushed page, and
        // PopToRootAsync when only the root is left.
        if (Navigation.ModalStack.Count > 0)
            await Navigation.PopModalAsync(false);
        else if (Navigation.NavigationStack.Count > 1)
            await Navigation.PopAsync(false);
        else
            await Navigation.PopToRootAsync(false);
    }
    private async void Button_Clicked_1(object sender, EventArgs e)
    {
        // The message text picks the destination: a message containing "progress has been saved"
        // goes to the Dashboard, and any other message opens a new MainPage.
        if (!string.IsNullOrEmpty(Message) && Message.Contains("progress has been saved"))
        {
            var showloader = new loader();
            if (showloader != null)
            {
                if (closemethodimplement != null)
                {
                    // The popup is closed before showloader.Close is awaited.
                    await closemethodimplement();
                    await showloader.Close();

                    // Navigate back if Shell navigation is happening
                    if (Shell.Current != null)
                    {
                        // The leading // makes this an absolute Shell route.
                        await Shell.Current.GoToAsync("//Dashboard");
                    }
                }
            }
        }

        else
        {
        var showloader = new loader();
        if (showloader != null)
        {
            if (closemethodimplement != null)
            {
                await closemethodimplement();
                await showloader.Close();

                if (Application.Current?.MainPage != null)
                {
                    // The push runs through the main thread, because navigation calls must run on
                    // the UI thread.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });

                }
                
            }
        }
        }


    }
    /// <summary>
    /// Exceptions from animating or popping are swallowed here, so the click handler still goes on
    /// to navigate when closing fails.
    /// </summary>
    public async Task closemethodimplement()
    {
        try
        {
            await PoppingOut();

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
        catch (Exception)
        {
        }
    }

        


}
