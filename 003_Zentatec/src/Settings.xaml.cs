/*
 * Code-behind for a settings page with two tabs: a password-change form and a read-only work
 * schedule. The constructor reads the stored password and profile from StateStorage and wires the
 * three password entries to one TextChanged handler, which checks only the entry that changed. The
 * reset button runs all three checks again and sends the change request only when no error label
 * is visible; on success a popup callback logs the user out and opens MainPage. Selecting the
 * schedule tab fetches the user's schedule, builds UserShift rows from the JSON and works out each
 * shift's length with calculterWorkingHours. The three visibility flags and uPassword are shared
 * between the handlers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zentatec.Models;
using System.Net.NetworkInformation;
using Dalmenix.Presentation.ViewModel;
using System.Threading.Tasks;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Collections.ObjectModel;


namespace Zentatec;

public partial class Settings : ContentPage
{
    HttpClient httpClient = new HttpClient();
    /// <summary>
    /// Created in the constructor; the reset handler sends the password change through it.
    /// </summary>
    private readonly LoginViewModelNew loginViewModelNew;
    ApiService apiService;
    /// <summary>
    /// Each flag tracks whether its entry shows plain text. The toggle methods flip the flags and
    /// the cancel handler resets them, so the flags, IsPassword and the eye icons change together.
    /// </summary>
    private bool isCurrentPwdVisible = false;
    private bool isNewPwdVisible = false;
    private bool isConfirmPwdVisible = false;
    private string? companyDateTimeZone;
    /// <summary>
    /// Holds the value stored under "uPassword" at construction. validateCurrentPassword compares
    /// the typed current password with it using ordinary string equality.
    /// </summary>
    private string? uPassword;
    public Settings()
	{
		InitializeComponent();
        // The page opens on the password tab. The schedule panel stays hidden until its tab button
        // is pressed, and that is also the only place that loads the schedule.
        WorkScheduleContentView.IsVisible = false;

        loginViewModelNew = new LoginViewModelNew();
        apiService = new ApiService();

        LBLworkNF.IsVisible = false;
        // This must run before anything is typed, because validateCurrentPassword compares against
        // uPassword. If the stored value is null, every non-empty current password is reported as
        // incorrect.
        getUserPassword();

        // Hidden until the user edits any entry (see OnTextChanged).
        BTNcancel.IsVisible = false;

        // All three entries share one handler, which picks the validator by comparing the sender.
        TXTCurrentPwd.TextChanged += OnTextChanged;
        TXTNewPwd.TextChanged += OnTextChanged;
        TXTConfirmPwd.TextChanged += OnTextChanged;

        // Hides the user name in the embedded navbar; showUserProfile shows the name and email on
        // the page itself.
        setNavbarUserNameVisibility(false);
        showUserProfile();
        
    }

    /// <summary>
    /// Highlights the pressed tab's border and shows its panel. A sender that is neither tab button
    /// changes nothing. The schedule is fetched again each time its tab is selected.
    /// </summary>
    private void onTabButtonClicked(object sender, EventArgs e)
    {
        if (sender == PasswordTabButton) {
            PasswordTabBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.LightGray;
            WorkScheduleTabBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            PasswordContentView.IsVisible = true;
            WorkScheduleContentView.IsVisible = false;
        } else if (sender == WorkScheduleTabButton)
        {
             PasswordTabBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
             WorkScheduleTabBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.LightGray;
             PasswordContentView.IsVisible= false;
             WorkScheduleContentView.IsVisible= true;
             // The method is async void and is not awaited, so the tab switch finishes at once and
             // the table fills when the request returns.
             loadUserSchedule();
        }
    }

    /// <summary>
    /// Returns the form to its starting state: empty entries, hidden errors, masked text and "eye"
    /// icons.
    /// </summary>
    private async void onCancelButtonClicked(object sender, EventArgs e)
    {
        TXTCurrentPwd.Text = string.Empty;
        TXTNewPwd.Text = string.Empty;
        TXTConfirmPwd.Text = string.Empty;
        // These lines must come after the clears. Each cleared entry raises TextChanged, its
        // validator would show a "required" message, and these lines hide those messages again.
        errorCFpwd.IsVisible = false;
        errorCpwd.IsVisible=false;
        errorNpwd.IsVisible=false;
        toggleTXTCurrentPwd.Source = "eye.png";
        toggleTXTNewPwd.Source = "eye.png";
        toggleTXTConfirmPwd.Source = "eye.png";
        TXTCurrentPwd.IsPassword = true;
        TXTNewPwd.IsPassword= true;
        TXTConfirmPwd.IsPassword= true;
        isCurrentPwdVisible = false;
        isNewPwdVisible = false;
        isConfirmPwdVisible = false;
        // This must come last: the TextChanged events raised by the clears made the button visible
        // again.
        BTNcancel.IsVisible = false;
    }
    private async void onResetButtonClicked(object sender, EventArgs e)
    {
        // All three checks run again here because typing only checks the entry being edited. For
        // example, changing the new password after filling the confirm field never re-checks the
        // match. The gate below reads the error labels' IsVisible, so those labels are the only
        // record of validity.
        validateCurrentPassword();
        validateNewPassword();
        validateConfirmPassword();

        if (errorCpwd.IsVisible || errorNpwd.IsVisible || errorCFpwd.IsVisible) {
            return;
        }

        var loader = new loader();

        string currentPassword = TXTCurrentPwd.Text;
        string newPassword = TXTNewPwd.Text;
        string confirmPassword = TXTConfirmPwd.Text;
        // Sends all three values. The returned object is only inspected through IsError.
        var response = await loginViewModelNew.HandleChangeInitialPassword(currentPassword, newPassword, confirmPassword);
        if (response.IsError()){
            PopupPage popupPage = new PopupPage("Password Reset Failed", "Error");
            // Show Popup Page
            await Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
            // Clearing the entries raises TextChanged, which sets the validators' "required"
            // messages. The lines after this blank the message text but leave the labels'
            // IsVisible unchanged.
            TXTCurrentPwd.Text = "";
            TXTNewPwd.Text = "";
            TXTConfirmPwd.Text = "";
            errorCpwd.Text = "";
            errorCFpwd.Text = "";
            errorNpwd.Text = "";
        } else {
            // The callback logs out through Popupconfirm.ResponseLogut, pushes a new MainPage as a
            // modal, and calls SelectHomeTab on a newly created NavBar.
            PopupPageSuccess2 popupPage = new PopupPageSuccess2("The password has been updated successfully!, Please login with your new password", "Success", async () =>
            {
                var logout = new Popupconfirm();
                await logout.ResponseLogut();
                await Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                NavBar navBar = new NavBar();
                navBar.SelectHomeTab();
            });
            // The await covers only the push of the popup, not its callback, so the fields below
            // are cleared right after the popup is shown.
            await Application.Current.MainPage.Navigation.PushModalAsync(popupPage);

            TXTCurrentPwd.Text = "";
            TXTNewPwd.Text = "";
            TXTConfirmPwd.Text = "";
            TXTConfirmPwd.Text = "";
            errorCpwd.Text = "";
            errorCFpwd.Text = "";
            errorNpwd.Text = "";
            
            
        }
        
    }

    /// <summary>
    /// The three eye-button handlers each pass straight to the matching toggle method.
    /// </summary>
    private void toggleTXTCurrentPwdClicked(object sender, EventArgs e)
    {
        TXTCurrentPwdtoggle();
    }
    private void toggleTXTNewPwdClicked(object sender, EventArgs e)
    {
        TXTNewPwdtoggle();
    }
    private void toggleTXTConfirmPwdClicked(object sender, EventArgs e)
    {
        TXTConfirmPwdtoggle();
    }

    /// <summary>
    /// Fetches the user's schedule and fills workingScheduleTable. Any exception, such as a missing
    /// session, missing JSON property or bad number, ends in the catch below.
    /// </summary>
    public async void loadUserSchedule()
    {
        try
        {
            string? companyConfig = StateStorage.GetCurrentState<string>("COMPANY_CONFIGURATION");
            string? companyTimezone = StateStorage.GetCurrentState<string>("COMPANY_TIMEZONE");
            // For example, "Region/City extra" becomes "Region/City".
            if (!string.IsNullOrEmpty(companyTimezone) && companyTimezone.Contains(' '))
            {
                // Keep only the part before the first space
                companyTimezone = companyTimezone.Split(' ')[0];
            }
            // If no USER_SESSION is stored, reading Id throws NullReferenceException, which goes
            // to the catch block.
            string userId = StateStorage.GetCurrentState<UserSession>("USER_SESSION").Id;

            ApiService apiService = new ApiService();
            var response = await apiService.GetUserSchedule(userId);
            // On an API error the table is emptied and the schedule name label is left as it was.
            if (response.IsError())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    workingScheduleTable.ItemsSource = new List<UserShift>(); // Clear existing items
                });
                return;
            }
            // Check if the response contains the "No work schedules found!" message or if the work schedule data is empty `{}`
            string? contentWork;
            JsonElement innerData, contentData;
            JsonElement data = response.getData();
            // The data is turned back into raw JSON text. The checks below match on that text: a
            // substring test for the message and an exact comparison with "{}" for an empty
            // object.
            contentWork = data.ToString();
            // There is no return in this branch, so after showing the company defaults the code
            // continues to the "{}" check and the parsing below.
            if (contentWork.Contains("No work schedules found!"))
            {
                LBLworkNF.IsVisible = true;
                // Retrieve the current state values
                var defaultShiftIn = StateStorage.GetCurrentState<string>("COMPANY_DEFAULT_SHIFT_IN");
                var defaultShiftOut = StateStorage.GetCurrentState<string>("COMPANY_DEFAULT_SHIFT_OUT");

                // Parse the retrieved values to integers
                int shiftInSeconds = int.Parse(defaultShiftIn);
                int shiftOutSeconds = int.Parse(defaultShiftOut);

                // Convert seconds to TimeSpan
                TimeSpan shiftInTimeSpan = TimeSpan.FromSeconds(shiftInSeconds);
                TimeSpan shiftOutTimeSpan = TimeSpan.FromSeconds(shiftOutSeconds);

                // Format the TimeSpan using the helper method
                string formattedShiftInTime = FormatTimeSpanTo12Hour(shiftInTimeSpan);
                string formattedShiftOutTime = FormatTimeSpanTo12Hour(shiftOutTimeSpan);
                workingScheduleTable.IsVisible = false;
                scheduleNameDisplay.Text = $"Schedule Name - General / {formattedShiftInTime} - {formattedShiftOutTime}";
            }
            // Exact text match only. An object with whitespace inside does not match and falls
            // through to parsing.
            if (contentWork == "{}")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    workingScheduleTable.ItemsSource = new List<UserShift>(); // Clear existing items
                });

                return;
            }

            // Deserialize the JSON content to extract work schedule details
            var jsonContent = JsonSerializer.Deserialize<JsonElement>(contentWork);
            if (jsonContent.TryGetProperty("data", out innerData) && innerData.TryGetProperty("workSchedule", out contentData))
            {
                // Extract schedule name
                var scheduleName = contentData.GetProperty("name");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Interpolating the JsonElement uses its ToString, so a string value appears
                    // without quotes.
                    scheduleNameDisplay.Text = $"Schedule Name - {scheduleName}";
                });
                // Extract shift type and schedule details
                data = contentData.GetProperty("type");
                string? scheduleType = data.GetString();
                JsonElement scheduleDetails = contentData.GetProperty("schedule");
                data = scheduleDetails.GetProperty("shifts");
                var shiftsArray = data.EnumerateArray();

                // Create a list to hold UserShift objects
                var shifts = new List<UserShift>();
                // Define the expected date format
                string dateformat = "hh:mm tt";

                // Check if the shift type is dynamic and adjust the column width
                bool isDynamicSchedule = scheduleType != "STATIC_SHIFT";
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isDynamicSchedule)
                    {
                        columnShiftDay.IsVisible = true;
                        colummShoftDayDef.Width = new GridLength(2, GridUnitType.Star);
                    }
                    else
                    {
                        colummShoftDayDef.Width = new GridLength(0, GridUnitType.Star);
                        columnShiftDay.IsVisible = false;
                        // Called from inside this main-thread action, so it queues a further
                        // main-thread action that updates the rows bound at that moment.
                        UpdateColoumWidth(false);
                    }

                    // Force UI refresh
                    var originalItems = workingScheduleTable.ItemsSource;
                    workingScheduleTable.ItemsSource = originalItems;
                });

                // Single group for static schedules, group shifts by day for dynamic shifts
                List<IGrouping<string, JsonElement>> shiftGroups;
                if (!isDynamicSchedule)
                {
                    // For static shifts, group everything together using an empty string as the key
                    shiftGroups = new List<IGrouping<string, JsonElement>>();
                    // A constant key puts every shift in one group. If the shifts array is empty,
                    // First() throws InvalidOperationException and the catch shows the error
                    // popup.
                    shiftGroups.Add(shiftsArray.GroupBy(_ => "").First()); // Add a single group with all the shifts
                }
                else
                {
                    // Group shifts by the shift start day for dynamic shifts
                    shiftGroups = shiftsArray.GroupBy(shift => shift.GetProperty("shiftStart").GetProperty("day").GetString()).ToList();
                }


                // shiftSerial counts across all groups and is used for static numbering.
                // shiftInGroupSerial restarts for each day and is used for dynamic numbering. For
                // example, a dynamic schedule with two Mon shifts and one Tue shift is numbered 1,
                // 2, 1; a static schedule with three shifts is numbered 1, 2, 3.
                int shiftSerial = 1;
                foreach (var group in shiftGroups)
                {
                    var shiftInGroupSerial = 1; // Initialize counter for each group (to reset it for each day)

                    // Check if the shift type is dynamic and assign the group key as ShiftDay, otherwise assign an empty string
                    foreach (var shift in group)
                    {
                        var shiftDay = isDynamicSchedule ? group.Key : string.Empty;

                        var shiftStartDate = shift.GetProperty("shiftStart").GetProperty("day").GetString();
                        var shiftEndDay = shift.GetProperty("shiftEnd").GetProperty("day").GetString();

                        var shIftStartTime = shift.GetProperty("shiftStart").GetProperty("time").GetInt64();
                        var shiftEndTime = shift.GetProperty("shiftEnd").GetProperty("time").GetInt64();

                        // Convert epoch time to DateTime without converting to local timezone
                        var shiftStartUTC = DateTimeOffset.FromUnixTimeSeconds(shIftStartTime).UtcDateTime;
                        var shiftEndUTC = DateTimeOffset.FromUnixTimeSeconds(shiftEndTime).UtcDateTime;

                        // Format as hh:mm tt for display in 12-hour format
                        var shiftStartDateTimeString = shiftStartUTC.ToString(dateformat);
                        var shiftEndDateTimeString = shiftEndUTC.ToString(dateformat);

                        // The day names and raw seconds, not the formatted strings, feed the
                        // duration calculation.
                        string totalWorkingHour = calculterWorkingHours(shiftStartDate, shIftStartTime, shiftEndDay, shiftEndTime);

                        bool isShiftDayVisible = isDynamicSchedule;

                        // The first shift of each group gets the dark background, the others white
                        Microsoft.Maui.Graphics.Color rowColor = (shiftInGroupSerial == 1)
                            ? Microsoft.Maui.Graphics.Color.FromHex("#3F4254")
                            : Microsoft.Maui.Graphics.Colors.White;

                        // Create a new UserShift object and add it to the list
                        shifts.Add(new UserShift(isDynamicSchedule ? $@"{shiftInGroupSerial}" : $@"{shiftSerial}", shiftDay, $"{shiftStartDate} {shiftStartDateTimeString}", $"{shiftEndDay} {shiftEndDateTimeString}", $@"{totalWorkingHour}", isShiftDayVisible, rowColor));

                        shiftInGroupSerial++; // Increment for the next shift within the group
                        shiftSerial++;
                    }
                }

                // Update the CollectionView's ItemsSource
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // A new collection replaces whatever was bound before, including any rows
                    // UpdateColoumWidth changed.
                    workingScheduleTable.ItemsSource = new ObservableCollection<UserShift>(shifts);
                });
            }
        }
        catch (Exception exError)
        {
            // The exception detail is discarded; the user sees only a generic "ERROR" popup.
            var _ = exError;
            PopupPage popupPage = new PopupPage($"ERROR", "OK");
            await this.Navigation.PushModalAsync(popupPage);
        }
    }

    private void UpdateColoumWidth(bool isDynamicSchedule)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            // This runs over the rows currently bound, not the ones built later in
            // loadUserSchedule; with nothing bound yet there are none.
            foreach (var item in workingScheduleTable.ItemsSource?.OfType<UserShift>() ?? Enumerable.Empty<UserShift>())
            {
                // Star width 2 shows the day column, and 0 collapses it.
                item.ShiftDayColumnWidth = isDynamicSchedule ? new GridLength(2, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                item.IsShiftDayVisible = isDynamicSchedule;
            }

            // Force refresh the CollectionView
            workingScheduleTable.ItemsSource = workingScheduleTable.ItemsSource;
        });
    }

    /// <summary>
    /// Works out a shift's length from three-letter day names ("Mon".."Sun") and seconds since
    /// midnight, and returns it as "X hrs Y mins". An unknown day name gets index -1; two unknown
    /// names count as the same day.
    /// </summary>
    public string calculterWorkingHours(string shiftStartDate, long shIftStartTime, string shiftEndDay, long shiftEndTime)
    {
        // Define an array of day names for indexing
        string[] days = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };

        // Get indices for start and end days
        int startIndex = Array.IndexOf(days, shiftStartDate);
        int endIndex = Array.IndexOf(days, shiftEndDay);

        // Calculate total seconds difference
        long totalSeconds;

        // Case 1: Shift starts and ends on the same day
        if (startIndex == endIndex)
        {
            // If end time is on the same day, subtract start time from end time
            if (shiftEndTime >= shIftStartTime)
            {
                totalSeconds = shiftEndTime - shIftStartTime;
            }
            else
            {
                // Shift ends on the same day but crosses over to the next logical day (e.g., overnight shift)
                totalSeconds = (86400 - shIftStartTime) + shiftEndTime;
            }
        }
        else if (endIndex > startIndex) // Case 2: Shift spans multiple days forward (e.g., Monday to Tuesday)
        {
            // For example, Mon 22:00 to Tue 06:00 gives 1 * 86400 - 79200 + 21600 = 28800.
            totalSeconds = (endIndex - startIndex) * (24 * 3600) - shIftStartTime + shiftEndTime;
        }
        else // Case 3: Shift wraps around the end of the week (e.g., Friday to Monday)
        {
            // For example, Sun (index 6) 22:00 to Mon (index 0) 06:00 gives (7 - 6 + 0) * 86400 -
            // 79200 + 21600 = 28800.
            totalSeconds = ((7 - startIndex + endIndex) * 24 * 3600) - shIftStartTime + shiftEndTime;
        }

        // Convert total seconds to hours and minutes
        long hours = totalSeconds / 3600;
        long minutes = (totalSeconds % 3600) / 60;

        // Return the result in "X hrs Y mins" format
        return $"{hours} hrs {minutes} mins";




    }
    /// <summary>
    /// Uses only the Hours and Minutes parts, so whole days and seconds are dropped. For example,
    /// 25 hours becomes "01:00 AM", 0 becomes "12:00 AM" and 13:05 becomes "01:05 PM".
    /// </summary>
    public static string FormatTimeSpanTo12Hour(TimeSpan timeSpan)
    {
        int hours = timeSpan.Hours;
        int minutes = timeSpan.Minutes;

        string period = hours >= 12 ? "PM" : "AM";
        hours = hours % 12;
        hours = hours == 0 ? 12 : hours; // Convert 0 hours to 12 for 12-hour format

        // Return the formatted time as hh:mm AM/PM
        return $"{hours:D2}:{minutes:D2} {period}";
    }

    private void getUserPassword()
    {
        // Read once at construction; later changes to the stored value are not seen by the
        // current-password check.
        this.uPassword = StateStorage.GetCurrentState<string>("uPassword");
        
    }

    /// <summary>
    /// An empty entry is reported before the comparison, so the "incorrect" message only appears
    /// for non-empty input.
    /// </summary>
    private void validateCurrentPassword() 
    {
        string currentPassword = TXTCurrentPwd.Text;

        if (string.IsNullOrEmpty(currentPassword)) 
        {
            errorCpwd.Text = "Current password is required";
            errorCpwd.IsVisible = true;
        } else if (uPassword != currentPassword)
        {
            errorCpwd.Text = "Current password is incorrect";
            errorCpwd.IsVisible = true;
        }
        else 
        { 
            errorCpwd.IsVisible= false; 
        }
    }
    /// <summary>
    /// Rules are checked in order and the first one that fails sets the only message shown. Length
    /// is checked last, so "aA1!" passes every character rule and is then rejected for being
    /// shorter than 8. The letter classes match ASCII letters only.
    /// </summary>
    private void validateNewPassword() 
    {
        string newPassword = TXTNewPwd.Text;

        if (string.IsNullOrEmpty(newPassword))
        {
            errorNpwd.Text = "New password is required";
            errorNpwd.IsVisible = true;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(newPassword, @"[A-Z]")) // Uppercase letters must have
        {
            errorNpwd.Text = "New Password Should have at least one upper case letter";
            errorNpwd.IsVisible = true;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(newPassword, @"[a-z]")) // Lowercase letters must have
        {
            errorNpwd.Text = "New Password Should have at least one lower case letter";
            errorNpwd.IsVisible = true;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(newPassword, @"[0-9]")) // Number must have
        {
            errorNpwd.Text = "New Password Should have at least one digit";
            errorNpwd.IsVisible = true;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(newPassword, @"[!@#$%^&*(),.?\"":{}|<>]")) // Special character must have
        {
            errorNpwd.Text = "New Password Should have at least one special character";
            errorNpwd.IsVisible = true;
        }
        else if (newPassword.Length < 8) // Length must have 8 and greater characters
        {
            errorNpwd.Text = "New Password should have atleast 8 characters";
            errorNpwd.IsVisible = true;
        }
        else
        {
            errorNpwd.IsVisible = false; // No error found, just hide the error message
        }
    }

    /// <summary>
    /// Compares against whatever the new-password entry holds now, using exact, case-sensitive
    /// equality.
    /// </summary>
    private void validateConfirmPassword() 
    {
        string newPassword = TXTNewPwd.Text;
        string confirmPassword = TXTConfirmPwd.Text;
        

        if (string.IsNullOrEmpty(confirmPassword))
        {
            errorCFpwd.Text = "Confirm new password is required";
            errorCFpwd.IsVisible = true;
        }
        else if (newPassword != confirmPassword) 
        {
            errorCFpwd.Text = "Password does not match";
            errorCFpwd.IsVisible= true;
        }
        else
        {
            errorCFpwd.IsVisible= false;
        }
    }

    /// <summary>
    /// Any text change, including one made in code, shows the cancel button; only the entry that
    /// changed is checked.
    /// </summary>
    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        BTNcancel.IsVisible = true;
        var entry = sender as Entry;
        if (entry == null)
        {
            return;
        }

        // Perform validation based on which Entry triggered the event
        if (entry == TXTCurrentPwd)
        {
            validateCurrentPassword();
        }
        else if (entry == TXTNewPwd)
        {
            validateNewPassword();
        }
        else if (entry == TXTConfirmPwd)
        {
            validateConfirmPassword();
        }
    }

    private void TXTCurrentPwdtoggle()
    {
        // IsPassword is the opposite of the flag, and the icon shows "eyeslash.png" while the text
        // is visible.
        isCurrentPwdVisible = !isCurrentPwdVisible;
        TXTCurrentPwd.IsPassword = !isCurrentPwdVisible;
        if (isCurrentPwdVisible)
        {
            toggleTXTCurrentPwd.Source = "eyeslash.png";
        }
        else
        {
            toggleTXTCurrentPwd.Source = "eye.png";
        }
    }
    private void TXTNewPwdtoggle()
    {
        isNewPwdVisible = !isNewPwdVisible;
        TXTNewPwd.IsPassword = !isNewPwdVisible ;
        if (isNewPwdVisible )
        {
            toggleTXTNewPwd.Source = "eyeslash.png";
        }
        else
        {
            toggleTXTNewPwd.Source = "eye.png";
        }
    }
    private void TXTConfirmPwdtoggle()
    {
        isConfirmPwdVisible = !isConfirmPwdVisible;
        TXTConfirmPwd.IsPassword = !isConfirmPwdVisible ;
        if (isConfirmPwdVisible)
        {
            toggleTXTConfirmPwd.Source = "eyeslash.png";
        }
        else
        {
            toggleTXTConfirmPwd.Source = "eye.png";
        }
    }


    private void weekPicker_DateSelected(object sender, DateChangedEventArgs e)
    {
    }

    private void setNavbarUserNameVisibility(bool isVisible)
    {
        // Takes the first NavBar child of main2. If there is none, the cast of null gives null and
        // nothing happens.
        var navbar = (NavBar)main2.Children.FirstOrDefault(child => child is NavBar);
        navbar?.SetUserNameVisibility(isVisible); // Call the existing method in NavBar
    }

    private void showUserProfile()
    {
        // Both values come from StateStorage as stored; null leaves the labels empty.
        string name = StateStorage.GetCurrentState<string>("username");
        string email = StateStorage.GetCurrentState<string>("uemail");

        LBLName2.Text = name;
        LBLEmail.Text = email;
    }

    /// <summary>
    /// Sends the MAC address and stored auth token to the logout endpoint. A missing token is sent
    /// as an empty string. Success shows nothing. An error shows a popup, replacing any message
    /// containing "Bad Request" with a generic one, and an exception shows its own message.
    /// </summary>
    public async Task ResponseLogut()
    {
        try
        {
            string apiToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;
            string macAddress = GetMacAddress();
            var seData = new JObject
            {
                {"macAddress", macAddress },
                { "authToken",  apiToken},
            };
            var signOutModule = new AuthenticationModule();
            Response signOut = await signOutModule.HandleUserLogout(seData);
            
            if (signOut.IsError())
            {
                string errorMSG = signOut.Message;
                if (errorMSG.Contains("Bad Request"))
                {
                    errorMSG = "Somthing went wrong. Please try again.";
                    PopupPage popupPage = new PopupPage(errorMSG, "Logout Failed");
                    // Show Popup Page
                    await this.Navigation.PushModalAsync(popupPage);
                } else
                {
                    PopupPage popupPage = new PopupPage(errorMSG, "Logout Failed");
                    // Show Popup Page
                    await this.Navigation.PushModalAsync(popupPage);
                }
            }
        }
        catch (Exception e)
        {
            PopupPage popupPage = new PopupPage(e.Message, "Error accured");
            await this.Navigation.PushModalAsync(popupPage);
        }
    }
}
