/*
 * Shows a popup page with a header and a message, and animates it in once it has first loaded: a
 * black backdrop fades in while the content slides up into place. The constructor only stores the
 * two strings; the labels are filled in the Loaded handler. PoppingOut runs the reverse animation
 * and returns a Task that completes when the slide ends. Close awaits that Task and then pops
 * whichever navigation stack holds the page, while the close button handler pops the page at once,
 * with no exit animation.
 */
namespace Zentatec
{
    public partial class PopupPage_Idle : ContentPage
    {
        public string Message { get; set; }
        public string head { get; set; }
        /// <summary>
        /// The strings are kept in properties rather than put into the labels here, because
        /// DisplayMessage copies them across only after the page has loaded.
        /// </summary>
        public PopupPage_Idle(string message, string header)
        {
            InitializeComponent();
            Message = message;
            this.head = header;
            this.Loaded += Page_Loaded;

        }

        private void Page_Loaded(object? sender, EventArgs e)
        {
            // Unsubscribing first means the intro runs only once, even if Loaded fires again when
            // the page re-enters the visual tree.
            Loaded -= Page_Loaded;
            DisplayMessage();
            PoppingIn();
        }
        void DisplayMessage()
        {
            MessageLabel.Text = Message; // Set the message to the label
            MessageLabel.FontSize = 12;
            header.Text = this.head;
        }
        public void PoppingIn()
        {
            // Measuring needs Window, which is set once the page is loaded, so this is called from
            // Page_Loaded and not from the constructor.
            var contentHeight = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins).Request.Height;
            var windowHeight = Window.Height;
            Content.TranslationY = (windowHeight - contentHeight) / 2;

            // The two animations have different handle names, so they run at the same time; the
            // same names are reused in PoppingOut, so a later exit replaces an intro that is still
            // running.
            this.Animate(
                "Background",
                v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                0, 0.7, 32, 350,
                Easing.CubicOut,
                finished: (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0.7f)));

            // Animate the content offscreen to onscreen at the same time
            this.Animate(
                "Content",
                v => Content.TranslationY = (int)(contentHeight - v),
                0, contentHeight,
                16, 500, Easing.CubicInOut,
                finished: (v, k) => Content.TranslationY = 0);
        }
        public Task PoppingOut()
        {
            // The Task is completed only by the Content animation's finished callback, so callers
            // wait for the 500 ms slide and not for the shorter 350 ms fade.
            var done = new TaskCompletionSource();
            var contentHeight = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins).Request.Height;

            this.Animate(
                "Background",
                v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                0.7, 0, 32, 350,
                Easing.CubicIn,
                finished: (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0f)));
            // Here v runs from contentHeight down to 0, so TranslationY goes from 0 to
            // contentHeight and the content moves down out of view.
            this.Animate(
                "Content",
                v => Content.TranslationY = (int)(contentHeight - v),
                contentHeight,
                0,
                16, 500, Easing.CubicInOut,
                finished: (f, V) =>
                {

                    Content.TranslationY = contentHeight;
                    done.TrySetResult();
                });
            return done.Task;
        }


        // Function to Close the Popup
        private async Task Close()
        {

            await PoppingOut();

            // Pops the modal stack first, then a pushed page, and otherwise goes back to root;
            // animation is off because PoppingOut has already moved the content away.
            if (Navigation.ModalStack.Count > 0)
            {
                // If a modal page is present, pop it
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                // If a pushed page is present, pop it
                await Navigation.PopAsync(false);
            }
            else
            {

                await Navigation.PopToRootAsync(false);
            }
        }

        // Event Handler for Close Button
        private async void Button_Clicked_1(object sender, EventArgs e)
        {

            // Uses the same pop order as Close but does not await PoppingOut, so the popup
            // disappears without the exit animation.
            if (Navigation.ModalStack.Count > 0)
            {
                // If a modal page is present, pop it
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                // If a pushed page is present, pop it
                await Navigation.PopAsync(false);
            }
            else
            {

                await Navigation.PopToRootAsync(false);
            }
        }
    }
}
