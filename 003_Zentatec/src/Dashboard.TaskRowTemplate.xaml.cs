/*
 * Builds the row template used to display each task in the dashboard's task list. Each row shows a
 * task number, a radio button, and a column holding the task title above its id. All values come
 * from bindings to the TaskNumber, TaskId and TaskTitle properties of each item's binding context.
 */
namespace Zentatec;

using System.Net.Http;
using Microcharts;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SkiaSharp;
using SocketIOClient;

public partial class Dashboard : ContentPage
{
    private DataTemplate LoadDataTemplate()
    {
        // The factory lambda runs for every row the list creates, so each row gets its own new
        // controls.
        return new DataTemplate(() =>
        {
            var taskNumberLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Colors.Black
            };
            taskNumberLabel.SetBinding(Label.TextProperty, new Binding("TaskNumber"));

            // Radio buttons that share this group name are mutually exclusive, so only one task
            // row can be checked at a time.
            var taskRadioButton = new RadioButton
            {
                GroupName = "WorkShiftGroup",
                VerticalOptions = LayoutOptions.Center
            };
            // Binding Value to TaskId means the checked button carries its task's id.
            taskRadioButton.SetBinding(RadioButton.ValueProperty, new Binding("TaskId"));

            var taskTitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                TextColor = Colors.Black,
                FontSize = 14
            };
            taskTitleLabel.SetBinding(Label.TextProperty, new Binding("TaskTitle"));

            var taskIdLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                TextColor = Colors.Gray,
                FontSize = 10,
                Margin = new Thickness(2,0,0,0)
            };
            // The same TaskId is shown again in small gray text under the title.
            taskIdLabel.SetBinding(Label.TextProperty, new Binding("TaskId"));

            // Spacing of 50 separates the number, the radio button and the text column.
            return new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 50,
                Margin = new Thickness(5),
                Children =
                {
                    taskNumberLabel,
                    taskRadioButton,
                    new VerticalStackLayout
                    {
                        Children =
                        {
                            taskTitleLabel,
                            taskIdLabel
                        }
                    }
                }
            };
        });
    }
}
