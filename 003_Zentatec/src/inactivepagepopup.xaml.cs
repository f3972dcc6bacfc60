/*
 * Shows a message page whose header and message text are filled in on first load, then slides the
 * content up while darkening the background. Close runs the reverse animation, pops the page if
 * the modal stack holds anything, and completes the task handed out by WaitForClose.
 * _isPopupDisplayed is set by PoppingIn and cleared on closing, so repeated Close or button calls
 * after the first do nothing. Callers can await WaitForClose to learn when the page is dismissed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace Zentatec;

public partial class inactivepagepopup : ContentPage
{
    public string Message { get; set; }
    public string head { get; set; }
    public bool _isPopupDisplayed = false;
    /// <summary>
    /// Completed by Close and then replaced, so each close releases whoever awaits the current
    /// task.
    /// </summary>
    private TaskCompletionSource<bool> _popupClosedTCS = new TaskCompletionSource<bool>();
    private bool _isPageLoaded = false;

    public inactivepagepopup(string message, string header)
    {
        InitializeComponent();
        Message = message;
        head = header;

        // Attach Loaded handler
        this.Loaded += Page_Loaded;
    }

    private void Page_Loaded(object sender, EventArgs e)
    {
        // Only run this animation once
        if (_isPageLoaded)
            return;
        _isPageLoaded = true;
        // Unsubscribing together with the flag keeps the text setup and entrance animation from
        // repeating if Loaded fires again.
        this.Loaded -= Page_Loaded;

        DisplayMessage();
        PoppingIn();
    }

    private void DisplayMessage()
    {
        MessageLabel.Text = Message;
        MessageLabel.FontSize = 12;
        header.Text = head;

    }


    public static string GetStoredTaskId()
    {
        // Returns an empty string when no "RunningTaskId" preference has been saved.
        return Preferences.Get("RunningTaskId", string.Empty);
    }

    public Task WaitForClose()
    {
        return _popupClosedTCS.Task;
    }

    public void PoppingIn()
    {
        _isPopupDisplayed = true;

        // The measured height sets both the starting offset and the slide distance.
        var contentHeight = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins).Request.Height;
        var windowHeight = Window.Height;

        // The slide animation soon replaces this offset: as v runs from 0 to contentHeight,
        // TranslationY goes from contentHeight down to 0. For example, it moves from 400 to 0 over
        // 500 ms while the background alpha rises to 0.7 over 350 ms.
        Content.TranslationY = (windowHeight - contentHeight) / 2;

        // animate popper
        this.Animate("Background", v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
            0, 0.7, 32, 350, Easing.CubicOut, (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0.7f)));

        // animate content
        this.Animate("Content", v => Content.TranslationY = (int)(contentHeight - v),
            0, contentHeight, 16, 500, Easing.CubicInOut, (v, k) => Content.TranslationY = 0);


    }

    public Task PoppingOut()
    {
        _isPopupDisplayed = false;

        var done = new TaskCompletionSource();

        // Measures against the main page's window, falling back to 300 by 600 when any link in
        // that chain is null.
        var contentHeight = Content.Measure(Application.Current?.MainPage?.Window?.Width ?? 300,
            Application.Current?.MainPage?.Window?.Height ?? 600, MeasureFlags.IncludeMargins).Request.Height;

        // animate popper
        this.Animate("Background", v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
            0.7, 0, 32, 350, Easing.CubicIn, (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0)));

        // animate content
        this.Animate("Content", v => Content.TranslationY = (int)(v + 50),
            0, contentHeight, 16, 500, Easing.CubicInOut, (v, k) =>
            {
                // The content slides from 50 to contentHeight + 50. This finish callback pins the
                // final offset and completes the task that Close awaits.
                Content.TranslationY = contentHeight + 50;
                done.TrySetResult();
            });

        return done.Task;
    }

    public async Task Close()
    {
        if (_isPopupDisplayed == false)
            return;

        _isPopupDisplayed = false;

        await PoppingOut();

        if (Navigation.ModalStack.Count > 0)
        {
            // Pops only when a modal page exists.
            await Navigation.PopModalAsync(animated: false); // No animation since PoppingOut() handles that
        }

        _popupClosedTCS.TrySetResult(true);
        // Awaiters holding the old task are released, and later WaitForClose calls get a fresh
        // task for the next close.
        _popupClosedTCS = new TaskCompletionSource<bool>(); // Reset for next use
    }



    /// <summary>
    /// Because this handler is async void, any exception from Close is caught here and written to
    /// the console rather than propagated.
    /// </summary>
    private async void Button_Clicked_1(object sender, EventArgs e)
    {
        if (_isPopupDisplayed == false)
            return;

        try
        {
            await this.Close();
        }
        catch (Exception ex)
        {
            // Log or display the error message if needed
            Console.WriteLine("Error: " + ex.Message);
        }
    }



}
