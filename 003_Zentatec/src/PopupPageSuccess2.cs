/*
 * A modal MAUI page that shows a message with a header, fading in a dimmed black background and
 * sliding its content up once the page has loaded. The constructor stores the texts and a close
 * callback, and the Loaded handler then fills the labels and starts the entry animation.
 * PoppingOut reverses both animations and returns a task that completes when the slide-out ends.
 * Close awaits that task before popping the modal.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Zentatec
{
    public partial class PopupPageSuccess2 : ContentPage
    {
        /// <summary>
        /// Callback supplied by the creator and run when the button is tapped; it may be null.
        /// </summary>
        private Action _onClose;

        public PopupPageSuccess2(string message, string header, Action onClose)
        {
            InitializeComponent();
            Message = message;
            head = header;
            // The labels and the Window are only usable after loading, so filling the text and
            // animating wait for this event.
            Loaded += Page_Loaded; // Subscribe to the Loaded event
            _onClose = onClose;
        }
        public string Message { get; set; }

        public string head { get; set; }

        private void Page_Loaded(object sender, EventArgs e)
        {
            // Unsubscribing makes the labels fill and the entry animation start only once, even if
            // Loaded fires again.
            Loaded -= Page_Loaded; // Unsubscribe after handling the event
            DisplayMessage(); // Call DisplayMessage inside Page_Loaded
            PoppingIn(); // Call PoppingIn inside Page_Loaded
        }





        private void DisplayMessage()
        {
            // Display the message in the popup
            MessageLabel.Text = Message;
            // A null header falls back to "Success", while an empty string is shown as it is.
            if (head != null)
            {
                headers.Text = head;
            }
            else
            {
                headers.Text = "Success";
            }
           
        }

        public void PoppingIn()
        {
            // Animate the entry of the modal content
            var frameSize = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);

            // The measured height, margins included, is the slide distance: with 400, the content
            // animation moves TranslationY from 400 down to 0.
            double contentHeight = frameSize.Request.Height;
            double windowHeight = this.Window.Height;
            // This initial offset only lasts until the first frame of the content animation
            // overwrites it.
            Content.TranslationY = (windowHeight - contentHeight) / 2; // Centering vertically

            // Animate the appearance of the modal content
            this.Animate("Background",
                callback: v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                start: 0,
                end: 0.7,
                rate: 32,
                length: 350,
                easing: Easing.CubicOut,
                finished: (v, k) =>
                {
                    this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0.7f));
                });

            this.Animate("Content",
                callback: v => Content.TranslationY = (int)(contentHeight - v),
                start: 0,
                end: contentHeight,
                rate: 16,
                length: 500,
                easing: Easing.CubicInOut,
                finished: (v, k) =>
                {
                    // Snaps the content to its resting place, because the int cast in the callback
                    // truncates fractional steps.
                    Content.TranslationY = 0; // Ensure content is in the correct position
                });
        }

        public Task PoppingOut()
        {
            // Only the 500 ms content animation completes this task; the 350 ms background fade
            // has already ended by then.
            var done = new TaskCompletionSource();
            var frameSize = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins);

            double contentHeight = frameSize.Request.Height;

            // Animate the disappearance of the modal content
            this.Animate("Background",
                callback: v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                start: 0.7,
                end: 0,
                rate: 32,
                length: 350,
                easing: Easing.CubicIn,
                finished: (v, k) =>
                {
                    this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0));
                });

            // As v runs from contentHeight to 0, TranslationY rises from 0 to contentHeight, so
            // with 400 the content ends 400 units lower.
            this.Animate("Content",
                callback: v => Content.TranslationY = (int)(contentHeight - v),
                start: contentHeight,
                end: 0,
                rate: 16,
                length: 500,
                easing: Easing.CubicInOut,
                finished: (v, k) =>
                {
                    Content.TranslationY = contentHeight;
                    // TrySetResult does not throw if the task is already complete.
                    done.TrySetResult();
                });

            return done.Task;
        }

        private async Task Close()
        {
            // Popping without animation after the slide-out keeps the two transitions from
            // overlapping.
            await PoppingOut();
            await Navigation.PopModalAsync(false);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Invoke the callback to hide the popup
            _onClose?.Invoke();

            // Pops the top modal of the main page with the default animation and without running
            // PoppingOut.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

    }
}
