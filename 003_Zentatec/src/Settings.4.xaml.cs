using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace Zentatec;

public partial class Settings : ContentPage {

    private static DataTemplate CreateShiftDayTemplate() {
        // The factory runs once per row, so each row gets its own view tree bound to that row's
        // item.
        return new DataTemplate(() => {
            var shiftDayColumnDefinition = new ColumnDefinition();
            // Only the day column's width comes from each row's item, so rows can widen or
            // collapse it while the other four columns split the remaining width equally at 2*
            // each.
            shiftDayColumnDefinition.SetBinding(ColumnDefinition.WidthProperty, new Binding("ShiftDayColumnWidth"));

            var template = new Grid {
                ColumnDefinitions = {
                            shiftDayColumnDefinition,
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                        },
                Padding = 0
            };

            var shiftDayDayStackLayout = new Frame {
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Colors.Transparent,

            };
            Grid.SetColumn(shiftDayDayStackLayout, 0);
            // The frame and its label are both bound to IsShiftDayVisible. Hiding them does not
            // free column 0, which keeps whatever width ShiftDayColumnWidth gives it.
            shiftDayDayStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShiftDayVisible"));

            var shiftDayLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 13,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(shiftDayLabel, 0);
            shiftDayLabel.SetBinding(Label.TextProperty, new Binding("ShiftDay"));
            shiftDayLabel.SetBinding(Label.TextColorProperty, new Binding("ShiftDayColor"));
            shiftDayLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShiftDayVisible"));
            shiftDayDayStackLayout.Content = shiftDayLabel;

            var shiftStackLayout = new Frame {
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Colors.Transparent,
                Content = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 13,
                    TextColor = Color.FromArgb("#101828"),
                },

            };
            Grid.SetColumn(shiftStackLayout, 1);

            // Content is typed as View, so the binding is set on it directly rather than on a
            // typed label variable. An Index of 2 shows as "Shift - 2".
            shiftStackLayout.Content.SetBinding(Label.TextProperty, new Binding("Index", stringFormat: "Shift - {0}"));

            var shiftStartStackLayout = new Frame {
                HasShadow = false,
                Padding = new Thickness(20),
                BackgroundColor = Colors.Transparent,
                Content = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    TextColor = Color.FromArgb("#101828"),
                    Margin = new Thickness(0, 0, 0, 0),

                }
            };
            Grid.SetColumn(shiftStartStackLayout, 2);
            shiftStartStackLayout.Content.SetBinding(Label.TextProperty, new Binding("Day"));

            var shiftEndLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 13,
                TextColor = Color.FromArgb("#101828"),
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(shiftEndLabel, 3);
            var shiftEndStackLayout = new Frame {
                HasShadow = false,
                Padding = new Thickness(20),
                BackgroundColor = Colors.Transparent,
                Content = shiftEndLabel
            };
            Grid.SetColumn(shiftEndStackLayout, 3);
            shiftEndLabel.SetBinding(Label.TextProperty, new Binding("ShiftEnd"));

            var workingHoursStackLayout = new Frame {
                HasShadow = false,
                Padding = new Thickness(5),
                BackgroundColor = Colors.Transparent,

            };
            Grid.SetColumn(workingHoursStackLayout, 4);

            // Unlike the other columns, working hours are centred horizontally.
            Label workingHoursLabel = new Label() { 
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    TextColor = Color.FromArgb("#101828"),
                    Margin = new Thickness(0, 0, 0, 0)

            };
            workingHoursLabel.SetBinding(Label.TextProperty, new Binding("WorkingHours"));
            workingHoursStackLayout.Content = workingHoursLabel;

            // Stacks the row grid above a divider, so the template's root is this layout rather
            // than the grid.
            var column1111StackLayout = new StackLayout { };
            // Cell position comes from Grid.SetColumn, not from the order children are added. This
            // order only sets which child draws on top.
            template.Children.Add(shiftDayDayStackLayout);
            template.Children.Add(shiftStackLayout);
            template.Children.Add(shiftStartStackLayout);
            template.Children.Add(shiftEndStackLayout);
            template.Children.Add(workingHoursStackLayout);

            // A one-unit line under every row. The right margin of 20 stops it short of the right
            // edge.
            var numOfDaysFrame = new BoxView {HeightRequest = 1, Color = Color.FromArgb("#EAECF0"), Margin = new Thickness(0, 0, 20, 0), HorizontalOptions = LayoutOptions.FillAndExpand };

            column1111StackLayout.Children.Add(template);
            column1111StackLayout.Children.Add(numOfDaysFrame);

            return column1111StackLayout;
        });
    }
}
