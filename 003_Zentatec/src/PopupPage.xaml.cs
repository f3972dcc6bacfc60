/*
 * Shows a modal-style popup with a header and message and animates it in and out. When the page
 * first loads, it fills the labels and starts two animations: the backdrop fades to 70% black
 * while the content slides up into place. PoppingOut runs the reverse, and its task completes when
 * the slide finishes, so Close can await the animation before removing the page from whichever
 * navigation stack holds it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Zentatec;

public partial class PopupPage : ContentPage
{
    public string Message { get; set; }
    public string head { get; set; }
    public PopupPage(string message, string header)
    {
        InitializeComponent();
        Message = message;
        head = header;
        Loaded += Page_Loaded;
    }

    private void Page_Loaded(object sender, EventArgs e)
    {
        // Unsubscribing first keeps the fill and animation to a single run, even if Loaded fires
        // again.
        Loaded -= Page_Loaded;
        DisplayMessage();
        PoppingIn();
    }

    private void DisplayMessage()
    {
        MessageLabel.Text = Message;
        MessageLabel.FontSize = 12;
        header.Text = head;
    }

    public void PoppingIn()
    {

        // This runs from Loaded, when Window is available to measure against.
        double contentHeight = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins).Request.Height;


        double windowHeight = Window.Height;

        Content.TranslationY = (windowHeight - contentHeight) / 2;

        this.Animate("Background", v =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v));
        }, 0, 0.7, 32, 350, Easing.CubicOut, (v, k) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)0.7));
        });

        this.Animate("Content", v =>
        {
            // v climbs from 0 to contentHeight, so with a height of 400 the offset goes from 400
            // to 0 and the content rises into place.
            Content.TranslationY = (int)(contentHeight - v);
        }, 0, contentHeight, 16, 500, Easing.CubicInOut, (v, k) =>
        {
            Content.TranslationY = 0;
        });

    }
    public Task PoppingOut()
    {
        // The completion source turns the callback-based animation end into an awaitable task.
        TaskCompletionSource done = new TaskCompletionSource();

        double contentHeight = Content.Measure(Window.Width, Window.Height, MeasureFlags.IncludeMargins).Request.Height;
        this.Animate("Background", v =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v));
        }, 0.7, 0, 32, 350, Easing.CubicIn, (v, k) =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)0));
        });

        this.Animate("Content", v =>
        {
            // v falls from contentHeight to 0, so the offset grows from 0 back to contentHeight.
            Content.TranslationY = (int)(contentHeight - v);
        }, contentHeight, 0, 16, 500, Easing.CubicInOut, (v, k) =>
        {
            Content.TranslationY = contentHeight;
            done.TrySetResult();
        });

        return done.Task;
    }

    private async Task Close()
    {
        // Awaiting the slide-out first lets it play before the page is popped without a
        // transition.
        await PoppingOut();
        // Проверяем, есть ли модальные страницы
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync(false);
        }
        // Если нет модальных страниц, проверяем стек навигации
        else if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync(false);
        }
        // Если нет других страниц, возвращаемся на корневую
        else
        {
            await Navigation.PopToRootAsync(false);
        }
    }

    /// <summary>
    /// Pops straight away, with no exit animation, checking the modal stack before the navigation
    /// stack.
    /// </summary>
    private async void Button_Clicked_1(object sender, EventArgs e)
    {
        if (Navigation.ModalStack.Count > 0)
        {
            // Если модальная страница, закрываем её модально
            await Navigation.PopModalAsync(false);
        }
        else if (Navigation.NavigationStack.Count > 1)
        {
            // Если стек навигации, возвращаемся назад
            await Navigation.PopAsync(false);
        }
        else
        {
            await Navigation.PopToRootAsync(false);
        }

    }
}
