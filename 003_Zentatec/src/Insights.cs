using Microcharts;
using Microcharts.Maui;
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using System.Text.Json;
using System.Text.RegularExpressions;
using Zentatec.Models;


namespace Zentatec
{
    public partial class Insights : ContentPage
    {
        private DateTime weekStart; // Store the start of the week for chart labels
        private DateTime _pageAppearedTime;
        public Insights()
        {   

            InitializeComponent();
            // These calls are not awaited, so the constructor returns before the data arrives.
            // Both start with today's date.
            ConfigureChart(DateTime.Today);
            configureActivitySummaryChart(DateTime.Today);
            SelectedDateLabel.Text = DateTime.Now.ToString("d");
            SelectedDateLabelsum.Text = DateTime.Now.ToString("d");
          
        }

     

      
   

        private void OnCalendarImageTapped(object sender, EventArgs e)
        {
            // Show the DatePicker
            datePicker.Focus(); // Focuses the DatePicker to show the calendar UI
        }

        private void datePicker_BindingContextChanged(object sender, EventArgs e)
        {
            // .Date drops any time of day so the summary request is for the whole day.
            DateTime selectedDate = datePicker.Date.Value.Date;

            SelectedDateLabelsum.Text = selectedDate.ToString("d"); // "d" for short date format (e.g., 12/9/2024)
             configureActivitySummaryChart(selectedDate);
          
        }

        private void UpdateDaysOfWeek(DateTime selectedDate)
        {

            var startOfWeek = StartOfWeek(selectedDate, DayOfWeek.Monday); // Ensures the week starts on Monday or customize as needed
            for (int i = 0; i < 7; i++)
            {
                var dayDate = startOfWeek.AddDays(i);
                string dayNumber = dayDate.Day.ToString("00");
                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 5,
                    Children =
                    {
                        new Label
                        {
                            // The first three letters of the English enum name, such as "Mon".
                            Text = dayDate.DayOfWeek.ToString().Substring(0, 3),
                            TextColor = Colors.Gray,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        }
                    }
                };

                // The selected day gets a border. It is filled only when it is also today.
                if (dayDate.Date == selectedDate.Date)
                {
                    // A day that is both selected and today is handled here, so the today branch
                    // below is reached only for unselected days.
                    layout.Children.Add(CreateDayBorder(dayNumber, dayDate.Date == DateTime.Now.Date));
                }
                else if (dayDate.Date == DateTime.Now.Date)
                {
                    layout.Children.Add(CreateDayBorder(dayNumber, true)); // current date
                }
                else
                {
                    layout.Children.Add(new Label
                    {
                        Text = dayNumber,
                        TextColor = Colors.Black,
                        FontSize = 14,
                        FontFamily = "ManropeBold",
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 10,
                        WidthRequest = 40,
                        HeightRequest = 40,
                    });
                }
            }

         
        }

        private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)

        {
            // Days back to the chosen week start, kept in 0..6 by adding 7 before the modulo. With
            // a Monday start, a Sunday gives (7 + (0 - 1)) % 7 = 6, so it steps back six days, and
            // a Wednesday gives (7 + 2) % 7 = 2.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // Dropping the time part lets callers compare the result with other dates by .Date.
            return dt.AddDays(-1 * diff).Date;
        }

        private Border CreateDayBorder(string dayNumber,bool isToday)
        {
            return new Border
            {
                BackgroundColor = isToday ? Color.FromArgb("#3E97FF") : Colors.Transparent, 
                Stroke = Color.FromArgb("#3E97FF"),
                StrokeThickness = 2,
                Content = new Label
                {
                    Text = dayNumber,
                    TextColor = isToday ? Colors.White : Colors.Black,
                    FontSize = 14,
                    FontFamily = "ManropeBold",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                },
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = 40
                }
            };
        }

        public static string GetUserDocumentPath()
        {
            // A fixed file under the user's Documents folder. ConfigureChart does nothing when the
            // file is missing.
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dalmenix Client", "source.xml");
        }
        private float[] barValues = new float[4]; // Store 4 bar chart values
        private float barWidth = 50;
        private float padding = 20; // Space between bars

        private async Task ConfigureChart(DateTime selectedDate)
        {
            string document = GetUserDocumentPath();
            if (File.Exists(document))
            {
                var xdoc = System.Xml.Linq.XDocument.Load(document);
                var authElements = xdoc.Descendants("Authentication");
                string token = "";
                string id = "";
                string device = "";
                bool remember = false;
                // If several Authentication elements exist, the last one wins.
                foreach (var item in authElements)
                {
                    token = item.Element("AUTH_TOKEN")?.Value;
                    id = item.Element("User_Id")?.Value;
                    device = item.Element("Device_Id")?.Value;
                    bool.TryParse(item.Element("Rememberme")?.Value, out remember);
                }
                // Without a token and a user id the method returns with the chart and cards left
                // as they were.
                if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(id))
                {
                    StateStorage.Set("sauthToken", token);
                    StateStorage.Set("suserId", id);
                    StateStorage.Set("sdeviceId", device);

                    UserSession userSession = StateStorage.GetCurrentState<UserSession>(stateName: "USER_SESSION");
                    CompanySetting companySettings = StateStorage.GetCurrentState<CompanySetting>(stateName: "COMPANY_SETTINGS");

                    // Stops before any API call. The exception goes into the returned task, not to
                    // the caller's frame.
                    if (companySettings == null)
                    {
                        throw new Exception("Company settings are not available.");
                    }
                    var userTimezone = companySettings.Timezone;

                    // The session must be validated before CompanyId is read from it.
                    AppValidator.ValidateUserSession(userSession);
                    var companyId = userSession.CompanyId;
                    var response = await new ApiService().Productivity(token, companyId, selectedDate.Date, id,userTimezone);

                    // An answer for a date that is no longer the picked one is dropped, so a slow
                    // earlier request cannot overwrite the chart of the newer date.
                    if (selectedDate.Date != weekPicker.Date?.Date)
                    {
                        return;
                    }

                    if (response.IsError())
                    {
                        // The cards are cleared with the chart, so no figures of an earlier date
                        // stay under the new one.
                        ResetChart();
                        ShowNoDataMessage();
                        return;
                    }

                    var json = Newtonsoft.Json.Linq.JObject.Parse(response.Data.ToString());
                    Newtonsoft.Json.Linq.JToken productivityData = json["data"]["productivityData"];

                    if (productivityData != null && productivityData.Count() > 0)
                    {
                        // The user is matched by comparing the "id" as a string with the stored
                        // User_Id.
                        var currentUser = productivityData.FirstOrDefault(u => u["id"]?.ToString() == id);

                        if (currentUser != null)
                        {
                            // A missing "date", "duration", "percentage" or "status" field, or a
                            // date that does not parse, throws here. The exception ends the
                            // returned task and leaves the chart as it was.
                            var dailyDataList = currentUser["applicationDailyData"]?.Children<JObject>().SelectMany(dailyData =>
                                dailyData["applicationData"]?.Children<JObject>().Select(appData => new
                                {
                                    Date = DateTime.Parse(dailyData["date"].ToString()), 
                                    Duration = (int)appData["duration"],
                                    Percentage = (float)appData["percentage"],
                                    Status = appData["status"].ToString() 
                                })
                            ).ToList();

                            if (dailyDataList != null && dailyDataList.Count > 0)
                            {
                                // Percentages of every application entry with the same status are
                                // added up. Entries whose status is none of the four are ignored,
                                // and a sum can go past 100.
                                var productiveTime = dailyDataList.Where(d => d.Status == "PRODUCTIVE").Sum(d => d.Percentage);
                                var unproductiveTime = dailyDataList.Where(d => d.Status == "UNPRODUCTIVE").Sum(d => d.Percentage);
                                var neutralTime = dailyDataList.Where(d => d.Status == "NEUTRAL").Sum(d => d.Percentage);
                                var unratedTime = dailyDataList.Where(d => d.Status == "UNRATED").Sum(d => d.Percentage);
                                barValues = new float[] { productiveTime, unproductiveTime, neutralTime, unratedTime };
                                // Rounding happens before formatting, so the card always ends in
                                // ".0". For example, 42.6 shows as "43.0%".
                                double[] roundedValues = barValues.Select(value => Math.Round(value)).ToArray();
                                ProductivityValue.Text = $"{roundedValues[0]:0.0}%";
                                UnproductiveValue.Text = $"{roundedValues[1]:0.0}%";
                                NeutralValue.Text= $"{roundedValues[2]:0.0}%";
                                UnratedValue.Text = $"{roundedValues[3]:0.0}%";
                                // Taken from the first parsed entry, which is the first
                                // application of the first daily record.
                                weekStart = dailyDataList.First().Date;
                                canvasView.IsVisible = true;
                                canvasView.InvalidateSurface();
                            }
                            else
                            {
                                ResetChart();
                                ShowNoDataMessage();
                            }
                        }
                        else
                        {
                            ResetChart();
                            ShowNoDataMessage();
                        }
                    }
                    else
                    {
                        ResetChart();
                        ShowNoDataMessage();
                    }
                   
                }
            }
        }

        private void ResetChart()
        {
            // All zeros make PaintSurface draw "No Data" instead of bars.
            barValues = new float[] { 0, 0, 0, 0 };
            canvasView.InvalidateSurface();
        }

        private void ShowNoDataMessage()
        {
            ProductivityValue.Text = "0%";
            UnproductiveValue.Text = "0%";
            NeutralValue.Text = "0%";
            UnratedValue.Text = "0%";
            // The canvas stays visible so its own "No Data" text is drawn, while the cards read
            // 0%.
            canvasView.IsVisible = true;
            canvasView.InvalidateSurface();
        }


        private async Task ShowPopup(string message, string title)
        {
            var popup = new PopupPage(message, title);
            await Navigation.PushModalAsync(popup);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        private void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            int width = e.Info.Width;
            int height = e.Info.Height;

            canvas.Clear(); // Clear the canvas

            using (var paint = new SKPaint())
            {
                paint.StrokeWidth = 1;
                paint.IsAntialias = true;

                // Check if barValues is null or all values are 0
                if (barValues == null || barValues.All(v => v == 0))
                {
                    // Display "No Data" message
                    paint.Color = SKColors.Gray;
                    paint.TextSize = 50;
                    paint.TextAlign = SKTextAlign.Center;
                    float textX = width / 2;
                    float textY = height / 2;
                    canvas.DrawText("No Data", textX, textY, paint);
                    return;
                }

                const float yMax = 100; // Max Y-axis value
                // Leaves 50 px above the tallest bar and 50 px under the baseline for the labels
                // under the bars.
                float chartHeight = height - 100; // Chart height available for drawing
                float baseLineY = height - 50; // Base line for the bars

                // Define the starting X position of the Y-axis and spacing between the bars
                float startX = 100; // Starting X position of the Y-axis
                float barWidth = 40; // Width of each bar
                float gap = 60; // Fixed gap between the bars

                // Total width of the bars plus gaps
                float totalWidth = (barValues.Length * barWidth) + ((barValues.Length - 1) * gap);

                // Calculate the starting X position for the bars to be centered
                float barStartX = startX + (width - startX - totalWidth) / 2;

                // Define the solid color for the bars
                SKColor barColor = SKColor.Parse("#2884EF");

                for (int i = 0; i < barValues.Length; i++)
                {
                    // Scale the bar height based on its value (max 100)
                    float barHeight = (barValues[i] / yMax) * chartHeight;
                    // Percentages are sums and can be over 100. Clamping keeps such a bar inside
                    // the plotted area.
                    barHeight = Math.Min(barHeight, chartHeight); // Ensure height doesn't exceed chartHeight

                    // Calculate X and Y positions for each bar
                    float barX = barStartX + i * (barWidth + gap); // Adjust for space between bars
                    // For example, with a height of 400, chartHeight is 300 and a value of 50
                    // gives a 150 px bar that rises from y = 350.
                    SKRect bar = new SKRect(barX, baseLineY - barHeight, barX + barWidth, baseLineY);

                    // Define the gradient colors
                    SKColor gradientStartColor = SKColor.Parse("#2884EF");
                    SKColor gradientEndColor = SKColor.Parse("#56BEEE"); 

                    // Create vertical gradient shader
                    var gradientShader = SKShader.CreateLinearGradient(
                        new SKPoint(bar.Left, bar.Top),
                        new SKPoint(bar.Left, bar.Bottom),
                        new[] { gradientStartColor, gradientEndColor },
                        new float[] { 0.5f, 1f },
                        SKShaderTileMode.Clamp
                    );

                    // Apply the gradient to the bar
                    paint.Shader = gradientShader;
                    canvas.DrawRoundRect(bar, 8, 8, paint); // Rounded corners

                    // Reset shader for the next bar
                    paint.Shader = null;

                    // Draw label below the bar
                    paint.Color = SKColors.Gray;
                    paint.TextAlign = SKTextAlign.Center;
                    paint.TextSize = 16; // Adjust font size as needed

                    float labelOffset = 10;
                    string label = GetStatusLabel(i);
                    // The labels sit 40 px below the baseline, which fits inside the 50 px kept
                    // under it.
                    canvas.DrawText(label, barX + barWidth / 2, baseLineY + labelOffset + 30, paint);
                }

                // Draw Y-axis from the height of the X-axis to the 100 value on Y-axis
                paint.Color = SKColors.Black;
                paint.StrokeWidth = 2;

                float yAxisYStart = baseLineY; // Start from the base line of the bars
                // The axis is drawn 20 px left of startX, and the percent labels are right-aligned
                // 10 px further left.
                float yAxisXPosition = startX - 20; // Position the Y-axis slightly before the starting bar

                // Draw the Y-axis
                canvas.DrawLine(yAxisXPosition, yAxisYStart, yAxisXPosition, yAxisYStart - chartHeight, paint); // Vertical line for the Y-axis

                // Draw the X-axis (the solid line at the bottom)
                canvas.DrawLine(yAxisXPosition, baseLineY, width - 50, baseLineY, paint);

                // Draw Y-axis labels (0 to 100 for example)
                for (int i = 0; i <= 10; i++) // One step per 10%
                {
                    // This uses the same scale as the bars, so the line for i = 5 lines up with
                    // the top of a 50% bar.
                    float yValue = yAxisYStart - (chartHeight * i / 10);
                    string yLabel = (i * 10).ToString() + "%"; // Show values 0, 10, 20, ..., 100

                    // Draw the labels for the Y-axis
                    paint.TextAlign = SKTextAlign.Right;
                    paint.TextSize = 10; // Font size for the Y-axis labels
                    canvas.DrawText(yLabel, yAxisXPosition - 10, yValue + 5, paint);

                    // Draw the grid lines (dotted lines) for the Y-axis at each 10-unit interval
                    paint.Color = SKColors.LightGray; // Set color for the grid lines
                    paint.StrokeWidth = 1; // Thinner lines for the grid
                    paint.PathEffect = SKPathEffect.CreateDash(new float[] { 10, 5 }, 0);  // Dashed line effect
                    canvas.DrawLine(yAxisXPosition, yValue, width - 50, yValue, paint);   // Horizontal line (grid)
                    // Clearing the dash keeps the axis lines and the text drawn later solid.
                    paint.PathEffect = null; // Reset path effect for the next iteration
                }
            }
        }

        private string GetStatusLabel(int index)
        {
            // The index order must match the barValues order: productive, unproductive, neutral,
            // unrated. Any other index gives an empty label.
            switch (index)
            {
                case 0:
                    // The padding spaces move the centred text away from its neighbour.
                    return "Productive  ";
                case 1:
                    return "  Unproductive";
                case 2:
                    return "Neutral";
                case 3:
                    return "Unrated";
                default:
                    return "";
            }
        }

        private void weekPicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            var selectedDate = e.NewDate;

            SelectedDateLabel.Text = e.NewDate.Value.ToString("d"); // "d" for short date format (e.g., 12/9/2024)

                ConfigureChart(e.NewDate.Value);

        }

        public async Task<Response> GetUserActivitySummaryData(DateTime selectedDate)
        {
            try
            {
                UserSession userSession = StateStorage.GetCurrentState<UserSession>(stateName: "USER_SESSION");

                AppValidator.ValidateUserSession(userSession);

                string companyId = userSession.CompanyId;
                string userId = userSession.Id;

                // Format startDate and endDate
                var formattedDate = selectedDate.ToString("yyyy-MM-dd");

                ApiService api = new ApiService();
                Response response = await api.callGetUserActivitySummaryData(companyId, userId, formattedDate, formattedDate);

                if (response.IsError())
                {
                    throw new Exception(response.Message);
                }

                return response;
            }
            catch (Exception e)
            {
                // Every failure, including an API error message, comes out as this one exception
                // with the cause inside. The caller shows "No Data" for it.
                throw new Exception("Failed to parse Activity Summary data.", e);
            }
        }

        private readonly Dictionary<string, SKColor> labelColorMapping = new Dictionary<string, SKColor>();
        private readonly List<SKColor> availableColors = new List<SKColor>
        {
    
            SKColor.Parse("#2884EF"),
            SKColor.Parse("#A7E8FD"),
            SKColor.Parse("#A1E3CB"),
            SKColor.Parse("#95A4FC")
          
        };

        private int colorIndex = 0;
        private SKColor getColorForLabel(string label)
        {
            SKColor color = availableColors[colorIndex];
            // Wraps around the four colors, so a fifth entry reuses the first color.
            colorIndex = (colorIndex + 1) % availableColors.Count;
            return color;
        }
        private string GetRandomColor()
        {
            Random random = new Random();
            int nextInt = random.Next(0x1000000);
            return $"#{nextInt:X6}";
        }


        private async void configureActivitySummaryChart(DateTime selectedDate)
        {
            try
            {
                // Clear any previously displayed chart
                chartView.Chart = null;

                // Fetch user activity summary data for the selected date
                Response response = await GetUserActivitySummaryData(selectedDate);

                // Get the current time
                DateTime now = DateTime.Now;

                // This check runs only after the fetch. A picker date is midnight, so today is
                // never treated as a future date.
                if (selectedDate > now)
                {
                    // If the selected time is in the future, show the "No Data" message
                    ShowActivityNoDataMessage();
                    return; // Stop further execution for a future date
                }

                // Check if the response contains valid activity data for the selected date
                if (response != null && !response.IsError())
                {
                    JsonElement responseData = response.Data;

                    if (responseData.TryGetProperty("data", out JsonElement data) &&
                        data.TryGetProperty("dataList", out JsonElement dataList) &&
                        dataList.ValueKind == JsonValueKind.Array)
                    {
                        // Create chart entries for each non-zero activity value
                        var chartEntries = new List<ChartEntry>();

                        foreach (var dataItem in dataList.EnumerateArray())
                        {
                            int totalDuration = 0;

                            // Calculate the total duration by adding up the values for each status
                            foreach (var statusProperty in dataItem.EnumerateObject())
                            {
                                // Only numeric properties other than "user" count toward the
                                // total. Strings, objects and nulls are skipped.
                                if (statusProperty.Value.ValueKind == JsonValueKind.Number && statusProperty.Name != "user")
                                {
                                    // GetInt32 throws on fractions or on values outside the int
                                    // range. The outer catch then shows "No Data".
                                    totalDuration += statusProperty.Value.GetInt32();
                                }
                            }

                            // Calculate the percentage for each status
                            if (totalDuration > 0)
                            {
                                foreach (var statusProperty in dataItem.EnumerateObject())
                                {
                                    if (statusProperty.Value.ValueKind == JsonValueKind.Number && statusProperty.Name != "user")
                                    {
                                        int value = statusProperty.Value.GetInt32();
                                        string label = FormatLabelWithSpaces(statusProperty.Name);

                                        // Zero values are left out, so a donut is drawn only when
                                        // some status has time.
                                        if (value > 0)
                                        {
                                            // Calculate percentage for this status
                                            float percentage = ((float)value / totalDuration) * 100;

                                            // Colors go by call order and not by label, so a label
                                            // can change color between reloads. colorIndex also
                                            // carries over from one load to the next.
                                            SKColor color = getColorForLabel(label);

                                            chartEntries.Add(new ChartEntry((float?)(percentage))
                                            {
                                                Label = label,
                                                ValueLabel = $"{percentage:0} %",
                                                Color = color,
                                                ValueLabelColor = color

                                            });
                                        }
                                    }
                                }
                            }
                        }

                        // Sorting is by the rounded whole-number text in ValueLabel, not the exact
                        // value, so 12.4 and 11.6 both sort as 12. The space left after removing
                        // "%" is accepted by float.Parse's default trailing-whitespace rule.
                        var sortedChartEntries = chartEntries.OrderByDescending(e => float.Parse(e.ValueLabel.Replace("%", ""))).ToList();

                        // Limit to the top 5 entries and group the rest under "Other"
                        var limitedChartEntries = sortedChartEntries.Take(5).ToList();
                        if (sortedChartEntries.Count > 5)
                        {
                            // "Other" adds up the rounded labels, not the exact percentages. Three
                            // leftovers of 2.4 each give 2 + 2 + 2 = 6, not 7.2.
                            var otherEntries = sortedChartEntries.Skip(5).Sum(e => float.Parse(e.ValueLabel.Replace("%", "")));
                            limitedChartEntries.Add(new ChartEntry((float?)(otherEntries))
                            {
                                Label = "Other",
                                ValueLabel = $"{otherEntries:0} %",
                                Color = SKColor.Parse("#A8C5DA"), // Assign color for "Other" entries
                                ValueLabelColor = SKColor.Parse("#A8C5DA")
                            });
                        }




                        // Empty when no item had a positive total or a positive value.
                        if (limitedChartEntries.Count > 0)
                        {
                            // Generate the new chart
                            chartView.Chart = new DonutChart
                            {
                                Entries = limitedChartEntries,
                                HoleRadius = 0.5f,
                                LabelTextSize = 15,
                                IsAnimated = false,
                                Margin = 10,
                                BackgroundColor = SKColors.Transparent,
                                LabelMode = LabelMode.RightOnly,
                                Typeface = getFont()

                            };
                            // The chart and the "No Data" label are switched together, so only one
                            // is shown at a time.
                            chartView.IsVisible = true;
                            LBLPnoData.IsVisible = false;
                        }
                        else
                        {
                            ShowActivityNoDataMessage(); // Show "No Data" message if all values are 0
                        }
                    }
                    else
                    {
                        ShowActivityNoDataMessage(); // Show "No Data" message if data is not found
                    }
                }
                else
                {
                    ShowActivityNoDataMessage(); // Show "No Data" message if there is an error
                }
            }
            catch (Exception ex)
            {
                ShowActivityNoDataMessage();
            }
        }



        /// <summary>
        /// \B stops a space at the start of the string. "totalIdleTime" becomes "total Idle Time",
        /// and "IdleTime" becomes "Idle Time".
        /// </summary>
        private string FormatLabelWithSpaces(string label)
        {
            // Insert space before each uppercase letter
            return Regex.Replace(label, @"(\B[A-Z])", " $1");
        }


        private SKTypeface getFont()
        {
            // Use the correct resource path for embedded fonts
            using (var stream = FileSystem.OpenAppPackageFileAsync("Manrope-Regular.ttf").Result)
            {
                return SKTypeface.FromStream(stream);
            }

        }

        // Method to show the "No Data" message
        private void ShowActivityNoDataMessage()
        {
            chartView.IsVisible = false;
            LBLPnoData.IsVisible = true;
            // Hiding the chart view does not clear the last chart drawn in it. Chart was set to
            // null at the start of the load.
            chartView.InvalidateSurface();
        }

        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            weekPicker.Focus();
        }

        private string FormatLable(string label)
        {
            // Step 1: Insert a space before each uppercase letter that is not the first character
            string formatted = Regex.Replace(label, @"(?<!^)([A-Z])", " $1");

            // Step 2: Remove underscores and convert to Title Case
            formatted = formatted.Replace("_", "");
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(formatted.ToLower());

       
        }

        public class ApplicationData
        {
            public DateTime Date { get; set; }
            public int Duration { get; set; }
        }

        public class UserProductivityData
        {
            public string Id { get; set; }
            public List<ApplicationDailyData> ApplicationDailyData { get; set; }
        }

        public class ApplicationDailyData
        {
            public string Date { get; set; }
            public List<ApplicationDetail> ApplicationData { get; set; }
        }

        public class ApplicationDetail
        {
            public int Duration { get; set; }
        }


    }
}
