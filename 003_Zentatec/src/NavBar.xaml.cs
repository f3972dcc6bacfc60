/*
 * Runs a navigation bar with three tabs, a readout and play/pause button for the shared work
 * timer, a welcome message and a logout button. The selected tab lives in ActiveTab, and handlers
 * save it to Preferences under "ActiveTabKey" so the next NavBar restores it when built. The timer
 * readout and icon follow SharedTimer through its TimerTick and TimerStateChanged events.
 * Play/pause either stops the timer and opens a break-reason popup, or records a START work-status
 * log and restarts the timer once that succeeds. While Dashboard.isPlayButtonClicked is set,
 * moving to Insights or Settings asks for confirmation first.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using System;
using Microsoft.Maui.Controls;
using System.Linq.Expressions;
using Microsoft.Maui.Storage;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microcharts.Maui;
using Microsoft.Maui.Graphics;

namespace Zentatec;

public partial class NavBar : ContentView
{
    private readonly WorkStatusUtility _workStatusUtility;
    private string defaultShiftOut;
    /// <summary>
    /// True means the pause icon is shown because the timer runs; UpdatePlayPauseIcon reads this
    /// flag to choose the image.
    /// </summary>
    public bool playPauseButtonshow { get; set; } = true;
    /// <summary>
    /// Holds pages pushed through PushModalPageAsync so that ClearAddedModalPageAsync can pop them
    /// later.
    /// </summary>
    private readonly List<Page> _addedModalPage = new();
    private bool _isNavigating = false;

    // Define the Tab enum
    public enum Tab
    {
        Home,
        Insights,
        Settings
    }

    // Backing field for the ActiveTab property
    private Tab activeTab;

    // Property to manage the active tab
    public Tab ActiveTab
    {
        get => activeTab;
        set
        {
            // Restyling happens only on a real change: a new NavBar's activeTab already defaults
            // to Home, so assigning Home does not restyle anything, which is why
            // LoadActiveTabState calls UpdateActiveTab itself afterwards.
            if (activeTab != value)
            {
                activeTab = value;
                UpdateActiveTab();
            }
        }
    }
    public void UpdatePlayPauseIcon()
    {
        // Marshals onto the UI thread, since callers such as timer event handlers may not run
        // there.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (playPauseButton != null)
            {
                // Force refresh by clearing the source first
                playPauseButton.Source = null;
                Task.Delay(100);  // Just to trigger the change internally
                playPauseButton.Source = playPauseButtonshow ? "pause.png" : "play.png";
                OnPropertyChanged("playPauseButtonshow");  // Notify UI of property change
            }
        });
    }
    // Instance property for global access
    private static NavBar _instance;
    public static NavBar Instance
    {
        // Creates a NavBar only when none exists; the constructor also writes Instance, so it
        // always points at the most recently built NavBar.
        get => _instance ?? (_instance = new NavBar());
        set => _instance = value;
    }

    // Ensure navigation bar reloads every time it appears
    public void RefreshNavBar()
    {
        // InitializeComponent runs again here, rebuilding the named elements from the XAML, so the
        // tab highlight, the counter, the welcome message and the icon are set again after it.
        InitializeComponent();  // Reinitialize the UI components
        UpdateActiveTab();
        timerLabel.Text = SharedTimer.ElapsedTime.ToString(@"hh\:mm\:ss");
        userNamemessage.Text = "Welcome back, " + StateStorage.GetCurrentState<string>("username") + "!";
        playPauseButtonshow = SharedTimer.IsRunning;
        UpdatePlayPauseIcon();  // Refresh the button image
    }
    public NavBar()
    {

        // Must run before any named element such as timerLabel, the tab borders or playPauseButton
        // is touched below.
        InitializeComponent();

        // Store instance in a static property for easy access
        Instance = this;


        BindingContext = this;

        // Needs the borders from InitializeComponent, because restoring the tab restyles them.
        LoadActiveTabState();

        // Each constructed NavBar adds its own handler to the shared timer's event.
        SharedTimer.TimerTick += Timer_Tick;
        timerLabel.Text = SharedTimer.ElapsedTime.ToString(@"hh\:mm\:ss");
        var username = StateStorage.GetCurrentState<string>("username");
        if (username == null)
        {
            username = null;
        }
        // A null username joins as empty text, giving "Welcome back, !".
        userNamemessage.Text = "Welcome back, " + username + "!";

        // Only the first NavBar starts the shared timer; a later one keeps a paused timer paused
        // and shows its play icon.
        if (isFirstTime)
        {
            isFirstTime = false;
            playPauseButton.Source = "pause.png";
            SharedTimer.StartTimer();
        }
        // Reads the timer after the optional start above, so a first NavBar shows pause and a
        // later one mirrors whatever state the shared timer is in.
        playPauseButtonshow = SharedTimer.IsRunning;
        UpdatePlayPauseIcon();
        // From here on the icon follows start and stop events raised by SharedTimer.
        SharedTimer.TimerStateChanged += OnTimerStateChanged;
    }


    /// <summary>
    /// Sets only the image; playPauseButtonshow keeps its old value until something else updates
    /// it.
    /// </summary>
    private void OnTimerStateChanged(bool isRunning)
    {
        // Ensure this runs on the main thread
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                playPauseButton.Source = isRunning ? "pause.png" : "play.png";
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating ImageButton source: " + ex.Message);
            }
        });
    }

    private async void Timer_Tick(TimeSpan elapsedTime)
    {
        // Ticks come from the timer, so the label write is dispatched to the UI thread; for
        // example, 1 h 2 min 5 s shows as "01:02:05".
        this.Dispatcher.Dispatch(() =>
        {
            timerLabel.Text = elapsedTime.ToString(@"hh\:mm\:ss");
        });
    }

    // Load the saved active tab state
    private void LoadActiveTabState()
    {
        if (Preferences.ContainsKey("ActiveTabKey"))
        {
            // The tab is stored as its int value, so a saved 2 comes back as Tab.Settings.
            ActiveTab = (Tab)Preferences.Get("ActiveTabKey", (int)Tab.Home);
        }
        else
        {
            ActiveTab = Tab.Home; // Default tab
        }

        // Update the active tab immediately after loading
        UpdateActiveTab();
    }

    /// <summary>
    /// Clearing every border first leaves exactly one tab highlighted, the one matching ActiveTab.
    /// </summary>
    private void UpdateActiveTab()
    {
        // Reset all tab styles
        ResetTabStyles();

        // Set the active tab style
        switch (ActiveTab)
        {
            case Tab.Home:
                SetActiveStyle(homeBorder);
                break;
            case Tab.Insights:
                SetActiveStyle(insightsBorder);
                break;
            case Tab.Settings:
                SetActiveStyle(settingsBorder);
                break;
        }
    }

    private void ResetTabStyles()
    {
        // Reset to default style
        ResetBorderStyle(homeBorder);
        ResetBorderStyle(insightsBorder);
        ResetBorderStyle(settingsBorder);
    }

    private void ResetBorderStyle(Border border)
    {
        // ClearValue drops the values set by SetActiveStyle, so each border falls back to what its
        // XAML or style gives it.
        border.ClearValue(BackgroundProperty);
        border.ClearValue(WidthRequestProperty);
        border.ClearValue(HeightRequestProperty);
        border.ClearValue(Border.StrokeShapeProperty);
        border.ClearValue(Border.PaddingProperty);
    }


    /// <summary>
    /// Sets background, rounded shape and padding, the three properties that ResetBorderStyle
    /// clears again.
    /// </summary>
    private void SetActiveStyle(Border border)
    {
        // Update the visual style for the active tab
        border.Background = new SolidColorBrush(Color.FromArgb("#2884EF"));
        border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
        {
            CornerRadius = new CornerRadius(20) // Rounded tab effect
        };
        border.Padding = new Thickness(20, 0.1, 0.1, 0); // Adjust padding

    }

    /// <summary>
    /// Lets other code mark Home as active and persist it without pushing any page.
    /// </summary>
    public void SelectHomeTab()
    {
        ActiveTab = Tab.Home;
        SaveActiveTabState();
    }
    private async void OnHomeButtonClicked(object sender, EventArgs e)
    {
        ActiveTab = Tab.Home;
        SaveActiveTabState();
        // Add new page
        Dashboard newHomePage = new Dashboard();
        // Every click pushes a fresh Dashboard, without animation.
        await Navigation.PushModalAsync(newHomePage, false);
    }

    private async void OnInsightsButtonClicked(object sender, EventArgs e)
    {

        // While an offline task runs, leaving needs confirmation; this branch pushes no Insights
        // page of its own.
        if (Dashboard.isPlayButtonClicked)
        {
            var popupConfirm = new Popupconfirm(
                    "Navigating to the Insight page will pause the task timer, are you sure you want to proceed?",
                    "Pause the timer",
                    "Yes, Navigate",
                    "Do not Naviagte");
            await Navigation.PushModalAsync(popupConfirm);
            // Declining falls back to the Home tab and stops here, so putUserTaskUpdate is not
            // called.
            if (!await popupConfirm.GetUserResponseAsync())
            {
                ActiveTab = Tab.Home;
                SaveActiveTabState();
                return;
            }
            ActiveTab = Tab.Insights;
            SaveActiveTabState();
            // Runs only after the user agreed to navigate and the Insights tab has been saved.
            await Dashboard.CurrentDashboard.putUserTaskUpdate();
        }
        else
        {
            ActiveTab = Tab.Insights;
            SaveActiveTabState();
            // Add new page
            Insights insightsPage = new Insights();
            await Navigation.PushModalAsync(insightsPage,false);
        }
    }

    private async void OnSettingsButtonClicked(object sender, EventArgs e)
    {
        // Same confirmation flow as the Insights handler, with Settings as the target tab.
        if (Dashboard.isPlayButtonClicked)
        {
            var popupConfirm = new Popupconfirm(
                    "Navigating to the Setting page will pause the task timer, are you sure you want to proceed?",
                    "Pause the timer",
                    "Yes, Navigate",
                    "Do not Naviagte");
            await Navigation.PushModalAsync(popupConfirm);
            if (!await popupConfirm.GetUserResponseAsync())
            {
                ActiveTab = Tab.Home;
                SaveActiveTabState();
                return;
            }
            ActiveTab = Tab.Settings;
            SaveActiveTabState();
            await Dashboard.CurrentDashboard.putUserTaskUpdate();
        }
        else
        {
            ActiveTab = Tab.Settings;
            SaveActiveTabState();
            // Add new page
            Settings settingsPage = new Settings();
            await Navigation.PushModalAsync(settingsPage,false);
        }
    }

    /// <summary>
    /// For each tracked page still on the Shell modal stack, one modal page is popped; the list is
    /// then emptied even if nothing was popped.
    /// </summary>
    private async Task ClearAddedModalPageAsync()
    {
        foreach (var page in _addedModalPage)
        {
            //check if this page is present in the stack or not, only then pop the modal
            if (Shell.Current.Navigation.ModalStack.Contains(page))
                await Shell.Current.Navigation.PopModalAsync(false);
        }
        _addedModalPage.Clear();
    }

    private async Task PushModalPageAsync(Page page, bool animated = true)
    {
        // The page is recorded only after the push completes, so a push that throws leaves it
        // untracked.
        await Shell.Current.Navigation.PushModalAsync(page, animated);
        _addedModalPage.Add(page);
    }

    /// <summary>
    /// Checks run in order: a running offline task blocks the toggle, a running timer is stopped
    /// and a break reason asked for, otherwise work restarts.
    /// </summary>
    public async void OnPlayPauseButtonClicked(object sender, EventArgs e)
    {
        UpdatePlayPauseIcon();
        if (Dashboard.isPlayButtonClicked)
        {
            PopupPage popupPage = new PopupPage("Offline task in running please pause the timer", "Error");
            await Navigation.PushModalAsync(popupPage);
        }
        else if (SharedTimer.IsRunning)
        {
            // Timer is running, open the popup
            SharedTimer.StopTimer();
            // The break popup needs the company configuration; without it an alert is shown and
            // the timer stays stopped.
            var companyConfiguration = StateStorage.GetCurrentState<CompanyConfiguration>("COMPANY_CONFIGURATION");
            if (companyConfiguration != null)
            {
                var popup = new BreakReasonPopup(companyConfiguration, _workStatusUtility, this);
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(popup);
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", "Unable to fetch company configuration.", "OK");
            }
        }
        else
        {
            // The START record is stamped with the current UTC time in whole Unix seconds.
            var unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var status = WorkStatusLog.LogWorkStatus.START;
            var reason = default(BreakReason);
            // Timer is paused, start the timer
            var recordResult = await WorkStatusUtility.RecordWorkStatusLogAsync(unixTime, status, reason);
            // The timer and icon change only when recording succeeds; on error the timer stays
            // paused and an error page appears.
            if (!recordResult.IsError())
            {
                SharedTimer.StartTimer();
                playPauseButton.Source = "pause.png";
            }
            else
            {
                PopupPage popupPage = new PopupPage("ERROR", "ERROR");
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
            }
        }
    }
    /// <summary>
    /// Toggles the timer like OnPlayPauseButtonClicked but skips the offline-task check.
    /// </summary>
    public async void PngChanger()
    {
        UpdatePlayPauseIcon();
        if (SharedTimer.IsRunning)
        {
            // Timer is running, open the popup
            SharedTimer.StopTimer();
            var companyConfiguration = StateStorage.GetCurrentState<CompanyConfiguration>("COMPANY_CONFIGURATION");
            if (companyConfiguration != null)
            {
                var popup = new BreakReasonPopup(companyConfiguration, _workStatusUtility, this);
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(popup);
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", "Unable to fetch company configuration.", "OK");
            }
        }
        else
        {
            var unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var status = WorkStatusLog.LogWorkStatus.START;
            var reason = default(BreakReason);
            // Timer is paused, start the timer
            var recordResult = await WorkStatusUtility.RecordWorkStatusLogAsync(unixTime, status, reason);
            if (!recordResult.IsError())
            {
                SharedTimer.StartTimer();
                playPauseButton.Source = "pause.png";
            }
            else
            {
                PopupPage popupPage = new PopupPage("ERROR", "ERROR");
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
            }
        }
    }
    /// <summary>
    /// Shared by all instances, so only the first NavBar ever built starts the timer in its
    /// constructor.
    /// </summary>
    static bool isFirstTime = true;

    private void SaveActiveTabState()
    {
        Preferences.Set("ActiveTabKey", (int)ActiveTab);
    }

    /// <summary>
    /// Sets IsLogoutconfirm before showing the popup; the wording depends on whether the
    /// "Ischecked" state is true.
    /// </summary>
    public async void ImageButton_Clicked(object sender, EventArgs e)
    {
        if (Dashboard.isPlayButtonClicked)
        {
            PopupPage popupPage = new PopupPage("Offline task in running please pause the timer", "Error");
            await Navigation.PushModalAsync(popupPage);
        }
        else if (StateStorage.GetCurrentStateAsBool("Ischecked") == true)
        {
            StateStorage.Set("IsLogoutconfirm", true);
            var logoutPopup = new Popupconfirm(
                    "Do you want to log in to the same account next time?",
                    "Logout",
                    "Yes, remember me",
                    "No, use a different account");
            await Navigation.PushModalAsync(logoutPopup);
        }
        else
        {
            StateStorage.Set("IsLogoutconfirm", true);
            var logoutPopup = new Popupconfirm(
                    "Are you sure you want to terminate your daily work and log out?",
                    "Logout",
                    "Yes",
                    "No");
            await Navigation.PushModalAsync(logoutPopup);
        }

    }

    /// <summary>
    /// Starts the shared timer and shows pause without recording any work-status log.
    /// </summary>
    public void startTimer()
    {
        SharedTimer.StartTimer();
        playPauseButton.Source = "pause.png";
    }

    public void updatePlayPauseButtonImage(string imageSource)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Update your ImageButton source
                playPauseButton.Source = imageSource;  // For showing a play/pause icon
                // UpdatePlayPauseIcon sets the source again from playPauseButtonshow, so the flag
                // follows the imageSource just assigned.
                playPauseButtonshow = imageSource != "play.png";
                UpdatePlayPauseIcon();
        });
    }

    public void setPlayButtonImage(string imageSource)
    {
        playPauseButton.Source = "play.png";
    }

    /// <summary>
    /// Only shows or hides the welcome label; its text is left as set.
    /// </summary>
    public void SetUserNameVisibility(bool isvisibility)
    {
        userNamemessage.IsVisible = isvisibility;  // Show username on Dashboard page
    }
}
