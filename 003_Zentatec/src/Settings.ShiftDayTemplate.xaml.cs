/*
 * Builds the row template for a shift list on the Settings page, entirely in code.
 * CreateShiftDayTemplate returns a DataTemplate whose factory builds a five-column grid of framed
 * labels, with a thin divider under it. Every label and the first column's width are bound by
 * property name to whatever object becomes the row's BindingContext, so the item type must expose
 * ShiftDay, ShiftDayColor, IsShiftDayVisible, ShiftDayColumnWidth, Index, Day, ShiftEnd and
 * WorkingHours. ShiftDayTemplateLoader.LoadDataTemplate turns that template into one ready row
 * view on demand.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
namespace Zentatec;

public partial class Settings : ContentPage {

    /// <summary>
    /// Returns a template rather than a view so the list can stamp out as many rows as it needs.
    /// Nothing is shared between rows: every control, binding and column definition is created
    /// inside the factory lambda.
    /// </summary>
    private static DataTemplate CreateShiftDayTemplate() {
        // The lambda runs once for each CreateContent call, so each row gets its own visual tree.
        // Bindings are given only as paths, so they resolve against the row's BindingContext at
        // runtime, and a misspelled path fails quietly instead of at compile time.
        return new DataTemplate(() => {
            var shiftDayColumnDefinition = new ColumnDefinition();
            // The first column's width comes from the item's ShiftDayColumnWidth, so the day
            // column can be sized per row while the other four keep their fixed proportions.
            shiftDayColumnDefinition.SetBinding(ColumnDefinition.WidthProperty, new Binding("ShiftDayColumnWidth"));

            // The four 2* columns always share the space left after the first column equally. For
            // example, if ShiftDayColumnWidth is 1*, the total is 9 stars, so the first column
            // takes 1/9 of the width and each other column takes 2/9.
            var rowGrid = new Grid {
                ColumnDefinitions = {
                            shiftDayColumnDefinition,
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                        },
                Padding = 0
            };

            // This is a transparent, shadowless Frame used only as a cell wrapper around the day
            // label. Unlike the start and end cells, it sets no Padding of its own.
            var shiftDayDayStackLayout = new Frame {
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Colors.Transparent,

            };
            Grid.SetColumn(shiftDayDayStackLayout, 0);
            // Hiding the frame hides the whole day cell. The column still keeps the width given by
            // ShiftDayColumnWidth, so the other cells stay in place in rows where the day is not
            // shown.
            shiftDayDayStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShiftDayVisible"));

            var shiftDayLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 13,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(shiftDayLabel, 0);
            shiftDayLabel.SetBinding(Label.TextProperty, new Binding("ShiftDay"));
            // This is the only label whose colour comes from the item. The other labels use a
            // fixed dark colour.
            shiftDayLabel.SetBinding(Label.TextColorProperty, new Binding("ShiftDayColor"));
            // Visibility is bound here as well as on the frame, so both follow IsShiftDayVisible
            // together.
            shiftDayLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShiftDayVisible"));
            // The day label becomes the frame's only content. Only the frame is added to the grid.
            shiftDayDayStackLayout.Content = shiftDayLabel;

            // The inline Label is reached later through Content to attach its binding, because
            // this cell keeps no separate variable for it.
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

            // stringFormat wraps the bound value. An Index of 3 shows as "Shift - 3". SetBinding
            // works through Content because Content is typed as a View, which is a bindable
            // object.
            shiftStackLayout.Content.SetBinding(Label.TextProperty, new Binding("Index", stringFormat: "Shift - {0}"));

            // This cell has 20 units of padding on every side, which pushes its text in from the
            // column edges. The label is vertically centred, while the first two cells align to
            // the top.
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
            // The third column shows the item's Day value, even though the variable is named for
            // the shift start.
            shiftStartStackLayout.Content.SetBinding(Label.TextProperty, new Binding("Day"));

            var shiftEndLabel = new Label {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 13,
                TextColor = Color.FromArgb("#101828"),
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(shiftEndLabel, 3);
            // This frame wraps the label built just above and uses the same 20-unit padding as the
            // third column, so the two middle columns line up.
            var shiftEndStackLayout = new Frame {
                HasShadow = false,
                Padding = new Thickness(20),
                BackgroundColor = Colors.Transparent,
                Content = shiftEndLabel
            };
            Grid.SetColumn(shiftEndStackLayout, 3);
            // The binding is attached after the label is already inside the frame. That works
            // because the label picks up the row's BindingContext through the frame once the row
            // is bound, not at construction.
            shiftEndLabel.SetBinding(Label.TextProperty, new Binding("ShiftEnd"));

            // The working-hours cell uses a smaller 5-unit padding, and its label is centred both
            // ways rather than start-aligned like the others.
            var workingHoursStackLayout = new Frame {
                HasShadow = false,
                Padding = new Thickness(5),
                BackgroundColor = Colors.Transparent,

            };
            Grid.SetColumn(workingHoursStackLayout, 4);

            Label workingHoursLabel = new Label() { 
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    TextColor = Color.FromArgb("#101828"),
                    Margin = new Thickness(0, 0, 0, 0)

            };
            workingHoursLabel.SetBinding(Label.TextProperty, new Binding("WorkingHours"));
            workingHoursStackLayout.Content = workingHoursLabel;

            // The outer StackLayout stacks the grid and the divider vertically, giving each row a
            // bottom rule.
            var rowStackLayout = new StackLayout { };
            // Which column each cell lands in comes from the Grid.SetColumn calls above, not from
            // the order they are added. The adding order only sets the drawing order.
            rowGrid.Children.Add(shiftDayDayStackLayout);
            rowGrid.Children.Add(shiftStackLayout);
            rowGrid.Children.Add(shiftStartStackLayout);
            rowGrid.Children.Add(shiftEndStackLayout);
            rowGrid.Children.Add(workingHoursStackLayout);

            // This is a one-unit-high rule in a light grey. Its 20-unit right margin stops it
            // short of the right edge, and FillAndExpand stretches it across the rest of the row.
            var rowDivider = new BoxView {HeightRequest = 1, Color = Color.FromArgb("#EAECF0"), Margin = new Thickness(0, 0, 20, 0), HorizontalOptions = LayoutOptions.FillAndExpand };

            rowStackLayout.Children.Add(rowGrid);
            // The divider is added after the grid, so it sits below the row content.
            rowStackLayout.Children.Add(rowDivider);

            // The StackLayout is the root of the template content, and it is the object
            // CreateContent hands back.
            return rowStackLayout;
        });
    }

    /// <summary>
    /// Carries what InitializeComponent hands to the shift list's template and builds each row.
    /// </summary>
    private class ShiftDayTemplateLoader {
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope0, _scope1, _scope2, _scope3, _scope4, _scope5, _scope6, _scope7, _scope8, _scope9;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope10, _scope11, _scope12, _scope13, _scope14, _scope15, _scope16, _scope17, _scope18, _scope19;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope20, _scope21, _scope22, _scope23, _scope24, _scope25, _scope26, _scope27, _scope28, _scope29;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope30, _scope31, _scope32, _scope33, _scope34, _scope35, _scope36, _scope37, _scope38, _scope39;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope40, _scope41, _scope42, _scope43, _scope44, _scope45, _scope46, _scope47, _scope48, _scope49;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope50, _scope51, _scope52, _scope53, _scope54, _scope55, _scope56, _scope57, _scope58, _scope59;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope60, _scope61, _scope62, _scope63, _scope64, _scope65, _scope66, _scope67, _scope68, _scope69;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope70, _scope71, _scope72, _scope73, _scope74, _scope75, _scope76, _scope77, _scope78, _scope79;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope80, _scope81, _scope82, _scope83, _scope84, _scope85, _scope86, _scope87, _scope88, _scope89;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope90, _scope91, _scope92, _scope93, _scope94, _scope95, _scope96, _scope97, _scope98, _scope99;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope100, _scope101, _scope102, _scope103, _scope104, _scope105, _scope106, _scope107, _scope108, _scope109;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope110, _scope111, _scope112, _scope113, _scope114, _scope115, _scope116, _scope117, _scope118, _scope119;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope120, _scope121, _scope122, _scope123, _scope124, _scope125, _scope126, _scope127, _scope128, _scope129;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope130, _scope131, _scope132, _scope133, _scope134, _scope135, _scope136, _scope137, _scope138, _scope139;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope140, _scope141, _scope142, _scope143, _scope144, _scope145, _scope146, _scope147, _scope148, _scope149;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope150, _scope151, _scope152, _scope153, _scope154, _scope155, _scope156, _scope157, _scope158, _scope159;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope160, _scope161, _scope162, _scope163, _scope164, _scope165, _scope166, _scope167, _scope168, _scope169;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope170, _scope171, _scope172, _scope173, _scope174, _scope175, _scope176, _scope177, _scope178, _scope179;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope180, _scope181, _scope182, _scope183, _scope184, _scope185, _scope186, _scope187, _scope188, _scope189;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope190, _scope191, _scope192, _scope193, _scope194, _scope195, _scope196, _scope197, _scope198, _scope199;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope200, _scope201, _scope202, _scope203, _scope204, _scope205, _scope206, _scope207, _scope208, _scope209;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope210, _scope211, _scope212, _scope213, _scope214, _scope215, _scope216, _scope217, _scope218, _scope219;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope220, _scope221, _scope222, _scope223, _scope224, _scope225, _scope226, _scope227, _scope228, _scope229;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope230, _scope231, _scope232, _scope233, _scope234, _scope235, _scope236, _scope237, _scope238, _scope239;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope240, _scope241, _scope242, _scope243, _scope244, _scope245, _scope246, _scope247, _scope248, _scope249;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope250, _scope251, _scope252, _scope253, _scope254, _scope255, _scope256, _scope257, _scope258, _scope259;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope260, _scope261, _scope262, _scope263, _scope264, _scope265, _scope266, _scope267, _scope268, _scope269;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope270, _scope271, _scope272, _scope273, _scope274, _scope275, _scope276, _scope277, _scope278, _scope279;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope280, _scope281, _scope282, _scope283, _scope284, _scope285, _scope286, _scope287, _scope288, _scope289;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope290, _scope291, _scope292, _scope293, _scope294, _scope295, _scope296, _scope297, _scope298, _scope299;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope300, _scope301, _scope302, _scope303, _scope304, _scope305, _scope306, _scope307, _scope308, _scope309;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope310, _scope311, _scope312, _scope313, _scope314, _scope315, _scope316, _scope317, _scope318, _scope319;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope320, _scope321, _scope322, _scope323, _scope324, _scope325, _scope326, _scope327, _scope328, _scope329;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope330, _scope331, _scope332, _scope333, _scope334, _scope335, _scope336, _scope337, _scope338, _scope339;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope340, _scope341, _scope342, _scope343, _scope344, _scope345, _scope346, _scope347, _scope348, _scope349;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope350, _scope351, _scope352, _scope353, _scope354, _scope355, _scope356, _scope357, _scope358, _scope359;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope360, _scope361, _scope362, _scope363, _scope364, _scope365, _scope366, _scope367, _scope368, _scope369;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope370, _scope371, _scope372, _scope373, _scope374, _scope375, _scope376, _scope377, _scope378, _scope379;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope380, _scope381, _scope382, _scope383, _scope384, _scope385, _scope386, _scope387, _scope388, _scope389;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope390, _scope391, _scope392, _scope393, _scope394, _scope395, _scope396, _scope397, _scope398, _scope399;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope400, _scope401, _scope402, _scope403, _scope404, _scope405, _scope406, _scope407, _scope408, _scope409;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope410, _scope411, _scope412, _scope413, _scope414, _scope415, _scope416, _scope417, _scope418, _scope419;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope420, _scope421, _scope422, _scope423, _scope424, _scope425, _scope426, _scope427, _scope428, _scope429;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope430, _scope431, _scope432, _scope433, _scope434, _scope435, _scope436, _scope437, _scope438, _scope439;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope440, _scope441, _scope442, _scope443, _scope444, _scope445, _scope446, _scope447, _scope448, _scope449;
        public global::Microsoft.Maui.Controls.Internals.NameScope _scope450, _scope451, _scope452;
        public object[] parentValues;
        public Settings root;

        /// <summary>
        /// Each call builds a fresh DataTemplate and runs its factory once, returning a new,
        /// unbound row view. The caller must set its BindingContext before any of the labels show
        /// data.
        /// </summary>
        public object LoadDataTemplate() {
            return CreateShiftDayTemplate().CreateContent();
        }
    }
}
