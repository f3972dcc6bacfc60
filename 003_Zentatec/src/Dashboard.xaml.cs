/*
 * Drives a home page that shows a Monday-first week strip around a chosen date, the shift times
 * for that weekday, and the tasks of the project picked in a dropdown, split into current and
 * previous tabs by due date. A one-second System.Timers.Timer is started in the constructor,
 * restarted on each appearance and stopped on disappearance. On each tick it moves to the main
 * thread and, for each running task in SharedTaskTimer, refreshes the elapsed time, writes it into
 * the label registered for that task and fires the task's callbacks. Project and task data come
 * from ApiService calls that use the user id and token read from StateStorage. The results are
 * cached in dictionaries that the populate methods later match against the dropdown selection. The
 * static isPlayButtonClicked flag makes the tab and refresh handlers show an error popup instead
 * of acting while an offline task runs.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Layouts;
using System.IO.Pipes;
using Microsoft.Maui.Storage;

namespace Zentatec;

public partial class Dashboard : ContentPage, INotifyPropertyChanged
{

    /// <summary>
    /// The one-second ticker behind OnPlayPauseTimerElapsed; it is created in the constructor, so
    /// OnAppearing and OnDisappearing can start and stop it without a null check.
    /// </summary>
    private System.Timers.Timer _playPauseTimer;
    private double rotationAngle = 0;
    private bool isDatePickerVisible = false;
    /// <summary>
    /// Set by every constructor call, so it always points at the newest Dashboard, including the
    /// one built by the refresh handler.
    /// </summary>
    public static Dashboard CurrentDashboard { get; set; }
    public ObservableCollection<TaskItem> Tasks { get; set; } = new ObservableCollection<TaskItem>();
    private System.Timers.Timer playPauseTimer;
    private DateTime startTime;
    private TimeSpan accumulatedTime = TimeSpan.Zero;
    private bool isPlayPauseRunning = false;
    private DateTime _lastApperaingTime = DateTime.MinValue;
    private DateTime _lastDisappearingTime = DateTime.MinValue;
    /// <summary>
    /// Overwritten for each running task during a tick, so with several tasks running it ends up
    /// holding the id enumerated last.
    /// </summary>
    public string taskid = string.Empty;
    /// <summary>
    /// Chooses the due-date filter in PopulateTasksForSelectedProject: false keeps tasks due today
    /// or later, and true keeps tasks due before today.
    /// </summary>
    public bool IsNotcurrentTab = false;
    /// <summary>
    /// Keyed by projectId and rebuilt by GetProjectDataAsync; the populate methods search its
    /// values by project name, not by key.
    /// </summary>
    private Dictionary<string, Project> projectDictionary = new Dictionary<string, Project>();
    private Dictionary<string, ProjectTask> projectTaskDictionary = new Dictionary<string, ProjectTask>();
    private Dictionary<string, System.Timers.Timer> taskTimers = new Dictionary<string, System.Timers.Timer>();
    private Dictionary<string, TimeSpan> accumulatedTimes = new Dictionary<string, TimeSpan>();
    public Dictionary<string, Label> _taskLabels = new Dictionary<string, Label>();
    private readonly Dictionary<string, System.Timers.Timer> _taskTimers = new Dictionary<string, System.Timers.Timer>();
    private readonly Dictionary<string, DateTime> _startTimes = new Dictionary<string, DateTime>();
    private Dictionary<string, TimeSpan> _accumulatedTimes = new Dictionary<string, TimeSpan>();
    private bool isLoading;
    /// <summary>
    /// Keyed by the three-letter English weekday name produced by DayOfWeek.ToString().Substring(0,
    /// 3), such as "Mon"; a day with no entry falls back to defaultShiftIn and defaultShiftOut.
    /// </summary>
    private Dictionary<string, (string shiftIn, string shiftOut)> shiftsData = new Dictionary<string, (string shiftIn, string shiftOut)>();
    private bool isLabelVisible;
    private bool isCurrenttaskVisible;
    private bool isnoData;
    private const int ThrottleMilliseconds = 1000;
    private bool noTask = false;
    /// <summary>
    /// Raises PropertyChanged only when the value actually changes, unlike IsnoData and
    /// IsLabelVisible, which raise it on every assignment.
    /// </summary>
    public bool IsCurrenttaskVisible
    {
        get => _isCurrenttaskVisible;
        set
        {
            if (_isCurrenttaskVisible != value)
            {
                _isCurrenttaskVisible = value;
                OnPropertyChanged(nameof(IsCurrenttaskVisible));
            }
        }
    }
    public bool IsnoData
    {
        get => isnoData;
        set
        {
            isnoData=value;
            OnPropertyChanged(nameof(IsnoData));
        }

    }
    public bool IsLabelVisible
    {
        get => isLabelVisible;
        set
        {
            isLabelVisible = value;
            OnPropertyChanged(nameof(IsLabelVisible));
        }
    }
    private string defaultShiftIn;
    private string defaultShiftOut;
    private string actualIn;
    private string actualOut;
    public event PropertyChangedEventHandler PropertyChanged;
    private int minWorkHours;
    /// <summary>
    /// Raises the PropertyChanged event declared on this class with the given name; the
    /// null-conditional call skips raising when nothing has subscribed.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Keeps the empty-state image and the task list mutually exclusive: an empty Tasks collection
    /// shows only the image, and any item shows only the list.
    /// </summary>
    private void UpdateTaskVisibility()
    {      
        NoTasksImage.IsVisible = Tasks.Count == 0;
        TaskListContainer.IsVisible = Tasks.Count > 0;
    }
    public string ArrowImageSource
    {
        get => arrowImageSource;
        set
        {
            arrowImageSource = value;
            OnPropertyChanged(nameof(ArrowImageSource));
        }
    }
    /// <summary>
    /// Resumes the label refresh when the page returns; the ticker already exists because the
    /// constructor created it.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _playPauseTimer.Start();
    }
    /// <summary>
    /// Stops the per-second UI updates while the page is hidden; OnAppearing starts them again.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        _playPauseTimer.Stop();
    }


    public Dashboard()
    {
        InitializeComponent();
        App.DashboardInstance = this;
        CurrentDashboard = this;
        // Makes the XAML bindings resolve against the properties of this page.
        BindingContext = this;
        PopulatedefaultPicker();
        loader pageLoader = new loader();
        pageLoader.Close();
        // Elapsed fires on a thread-pool thread, which is why the handler queues all of its UI
        // work through MainThread.BeginInvokeOnMainThread.
        _playPauseTimer = new System.Timers.Timer(1000); 
        _playPauseTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnPlayPauseTimerElapsed);
        _playPauseTimer.Start();
        NavBarInstance.SelectHomeTab();
        var uemail = StateStorage.GetCurrentState<string>("uemail") ?? null;
        var uPassword = StateStorage.GetCurrentState<string>("uPassword") ?? null;
        var hashedPassword = uPassword;
        // Builds the week strip around today before any date has been picked.
        UpdateDaysOfWeek(DateTime.Now);
        IsLabelVisible = false;
        IsCurrenttaskVisible = true;
        ArrowImageSource = "arrowdown.png";
        IsnoData = false;
        playPauseTimer = new System.Timers.Timer(1);
        // Styles the Current tab as selected and the Previous tab as plain, matching
        // IsNotcurrentTab being false.
        currentBorder.BackgroundColor = Color.FromArgb("#E2F2FF");
        currentBorder.StrokeThickness = 0.2;
        IsnoData = false;
        IsCurrenttaskVisible = true;
        IsNotcurrentTab = false;
        currentBorder.BackgroundColor = Color.FromArgb("#E2F2FF");
        currentBorder.StrokeThickness = 0.2;
        previousBorder.BackgroundColor = Colors.Transparent;
        previousBorder.StrokeThickness = 0;
        var scrollView = new ScrollView();
        scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
        loadUserSchedule();
        loadActualTime();
        // Sends the current instant as UTC Unix seconds, whereas the date picker handler sends
        // local midnight of the picked day.
        long attendanceDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        UpdateAttendanceDate(attendanceDate);
        pageLoader.Close();
        NoTasksImage.IsVisible = false;
        // Changes nothing if projectDictionary holds no project whose name matches the dropdown's
        // current selection.
        PopulateTasksForSelectedProject();
    }

    /// <summary>
    /// The TimeSpan hh specifier is the hours component only, so days are dropped: 25 hours and 3
    /// minutes shows as "01:03:00".
    /// </summary>
    private void UpdateTimerLabel(string taskId, TimeSpan elapsed)
    {
        var label = GetTimerLabelForTask(taskId);
        if (label != null)
        {
            label.Text = elapsed.ToString(@"hh\:mm\:ss");
        }
    }
    /// <summary>
    /// Static, so the value is shared by every Dashboard instance, including one created by a
    /// refresh.
    /// </summary>
    public static bool isPlayButtonClicked = false;
    public static bool isDefaultShift = false;
    private static DateTime? disapearStartTimer = null;
    public static bool shiftFoundForToday = false;
    private bool _isAppearingHandled = false;
    private bool _isDisappearingHandled = false;
    public static TimeSpan disapearDuration = TimeSpan.Zero; 
    /// <summary>
    /// Queues all of the tick's work to the main thread because it writes label text and button
    /// state.
    /// </summary>
    public void OnPlayPauseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
           
            foreach (var taskId in SharedTaskTimer.GetAllTaskIds())
            {
                if (SharedTaskTimer.IsTimerRunning(taskId))
                {                   
                  DateTime now = DateTime.Now;
                    var taskStartTime = SharedTaskTimer.GetStartTime(taskId)?? null;
                    var elapsed = (now - taskStartTime).Value;
                    // Updates the shared elapsed value before it is read back, so the label shows
                    // this tick's time rather than the previous one.
                    SharedTaskTimer.UpdateElapsedTime(taskId);
                    taskid = taskId;
                    // The label may be absent when no row for this task is registered; the
                    // callbacks below still fire in that case.
                    var timerLabel = GetTimerLabelForTask(taskId);
                    if (timerLabel != null)
                    {
                        timerLabel.Text = SharedTaskTimer.GetElapsedTime(taskId).ToString(@"hh\:mm\:ss");
                    }
                        SharedTaskTimer.InvokeTaskElapsedCallbacks(taskId);  

                    // The sender is this timer, not a button, so the button stays the one of the
                    // running task that the play click recorded.
                    UpdatePauseImageVisibility(true);                 
                 }
                else
                {                   
                    // Both branches pass true, so every tick leaves the recorded button visible
                    // and showing the pause image.
                    UpdatePauseImageVisibility(true);                   
                }


            }
        });
    }
    /// <summary>
    /// Reads the static SharedTaskTimer.DashboardUIElements map and returns null for ids without a
    /// registered label, which every caller here checks for.
    /// </summary>
    public Label GetTimerLabelForTask(string taskId)
    {
        if (SharedTaskTimer.DashboardUIElements.ContainsKey(taskId))
        {
            return SharedTaskTimer.DashboardUIElements[taskId];
        }
        return null;
    }
    private ImageButton _currentPlayButton;
    private bool _isCurrenttaskVisible;
    /// <summary>
    /// Affects only the button of the task last played; with none recorded, nothing changes.
    /// </summary>
    public void UpdatePauseImageVisibility(bool isVisible)
    {
        if (_currentPlayButton != null)
        {
            _currentPlayButton.IsVisible = isVisible;
            _currentPlayButton.Source = isVisible ? "minipause.png" : "miniplay.png";
        }
    }
    /// <summary>
    /// Focusing the picker opens its date selection; the chosen date then reaches OnDateSelected.
    /// </summary>
    private void OnCalendarImageTapped(object sender, EventArgs e)
    {
        datePicker.Focus();
    }

    private void OnDateSelected(object sender, DateChangedEventArgs e)
    {
        UpdateDaysOfWeek(e.NewDate.Value);
    }
    /// <summary>
    /// Clears and rebuilds all seven day columns from the Monday on or before the selected date.
    /// The selected day gets an outlined circle, filled if it is also today. Today, when not
    /// selected, gets a filled circle, and every other day gets a plain label.
    /// </summary>
    private void UpdateDaysOfWeek(DateTime selectedDate)
    {
        DaysOfWeekLayout.Children.Clear();
        var startOfWeek = StartOfWeek(selectedDate, DayOfWeek.Monday);
        for (int i = 0; i < 7; i++)
        {
            var day = startOfWeek.AddDays(i);
            // Pads to two digits, so the 5th shows as "05".
            string dayNumber = day.Day.ToString("00");
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5
            };
            // Uses the English enum name rather than the current culture, so the header reads
            // "Wed" for Wednesday.
            stackLayout.Children.Add(new Label
            {
                Text = day.DayOfWeek.ToString().Substring(0, 3),
                TextColor = Microsoft.Maui.Graphics.Colors.Black,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            if (day.Date == selectedDate.Date)
            {
                stackLayout.Children.Add(CreateDayBorder(dayNumber, day.Date == DateTime.Now.Date));
            }
            else if (day.Date == DateTime.Now.Date)
            {
                stackLayout.Children.Add(CreateDayBorder(dayNumber, true));
            }
            else
            {
                stackLayout.Children.Add(new Label
                {
                    Text = dayNumber,
                    TextColor = Microsoft.Maui.Graphics.Colors.Black,
                    FontSize = 14,
                    FontFamily = "ManropeBold",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding=10,
                    WidthRequest =40,
                    HeightRequest = 40
                });
            }
            DaysOfWeekLayout.Children.Add(stackLayout);

        }
        // Uses the selected date, not the Monday, so a week that spans two months shows the month
        // of the selected day.
        MonthLabel.Text = selectedDate.ToString("MMMM yyyy");
    }
    /// <summary>
    /// Every border gets the same outline, but only today gets the fill and white text; a corner
    /// radius of 40 on a 40 by 40 box draws a circle.
    /// </summary>
    private Border CreateDayBorder(string dayNumber, bool isToday)
    {
        var border = new Border
        {
            StrokeThickness = 2,
        };
        border.BackgroundColor = isToday ? Color.FromArgb("#3E97FF") : Microsoft.Maui.Graphics.Colors.Transparent;
        border.Stroke = Color.FromArgb("#3E97FF");
        border.Content = new Label
        {
            Text = dayNumber,
            TextColor = isToday ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Colors.Black,
            FontSize = 14,
            FontFamily = "ManropeBold",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        border.WidthRequest = 40;
        border.HeightRequest = 40;
        border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
        {
            CornerRadius = new CornerRadius(40)
        };
        return border;
    }
    /// <summary>
    /// Adding 7 keeps the left operand non-negative, because the C# remainder keeps the sign. For a
    /// Sunday with a Monday start: (7 + (0 - 1)) % 7 = 6, which steps back six days to Monday. A
    /// Monday gives 0, and .Date drops the time of day.
    /// </summary>
    private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
    {
        int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
        return dt.AddDays(-1 * diff).Date;
    }
    /// <summary>
    /// Setting Date raises the picker's date change, which rebuilds the week strip, so the arrows
    /// need no rebuild of their own.
    /// </summary>
    private void OnLeftArrowTapped(object sender,EventArgs e)
    {
        datePicker.Date = datePicker.Date.Value.AddDays(-7);
    }
    private void OnRightArrowTapped(object sender,EventArgs e)
    {
        datePicker.Date = datePicker.Date.Value.AddDays( 7);
    }
    /// <summary>
    /// The replacement Dashboard is constructed before the loader is shown, so its constructor work
    /// runs first. The icon then spins for one second, the loader closes, and the new page is
    /// pushed modally on top of this one.
    /// </summary>
    private async void OnRotateImageTapped(object sender, EventArgs e)
    {
        if (isPlayButtonClicked == true)
        {
            PopupPage popupPage = new PopupPage("Offline task in running please pause the timer", "Error");
            await Navigation.PushModalAsync(popupPage);
            return;
        }
        loader showloader = new loader();
        Dashboard reload = new Dashboard();
        await Navigation.PushModalAsync(showloader,false);
        await rotateImage.RotateTo((rotateImage.Rotation - 180), 1000, Easing.Linear);
        // After the spin, Rotation is already 180 degrees lower. Starting from 0 it is -180, and
        // (-180 - 180) % 360 gives 0, so each tap ends with the icon back at 0.
        rotateImage.Rotation = ((rotateImage.Rotation - 180) % 360);
        await showloader.Close();
        await Navigation.PushModalAsync(reload, false);
    }
    /// <summary>
    /// Switches to the due-today-or-later filter, swaps the tab highlight and repopulates the list.
    /// </summary>
    private async void OnCurrentLabelTapped(object sender, EventArgs e)
    {
        if (isPlayButtonClicked == true)
        {
            PopupPage popupPage = new PopupPage("Offline task in running please pause the timer", "Error");
            await Navigation.PushModalAsync(popupPage);
            return;
        }
        IsnoData = false;
        IsNotcurrentTab = false;
        IsCurrenttaskVisible = true;
        currentBorder.BackgroundColor = Color.FromArgb("#E2F2FF");
        currentBorder.StrokeThickness = 0.2;
        previousBorder.BackgroundColor = Colors.Transparent;
        previousBorder.StrokeThickness = 0;
        PopulateTasksForSelectedProject();
    }
    private async void OnPreviousLabelTapped(object sender, EventArgs e)
    {
        if (isPlayButtonClicked == true )
        {
            PopupPage popupPage = new PopupPage("Offline task in running please pause the timer", "Error");
            await Navigation.PushModalAsync(popupPage);
            return;
        }    
        // Selects the before-today filter, so PopulateTasksForSelectedProject keeps only tasks
        // whose due date is earlier than today's UTC midnight.
        IsNotcurrentTab = true;
        IsCurrenttaskVisible = false;
        previousBorder.BackgroundColor = Color.FromArgb("#E2F2FF");
        previousBorder.StrokeThickness = 0.2;
        currentBorder.BackgroundColor = Colors.Transparent;
        currentBorder.StrokeThickness = 0;
        IsnoData = true;
        PopulateTasksForSelectedProject();
    }
    private async void datePicker_BindingContextChanged(object sender, EventArgs e)
    {
       
        // Takes the date part of the picker value, then rebuilds the strip, looks up that
        // weekday's shift and reports the attendance date.
        DateTime selectedDate = datePicker.Date.Value.Date;
        UpdateDaysOfWeek(selectedDate);
        string selectedDayName = selectedDate.DayOfWeek.ToString().Substring(0, 3);     
        if (shiftsData.TryGetValue(selectedDayName, out var shiftTimes))
        {           
            ShiftInTime.Text = shiftTimes.shiftIn;
            shiftOutTime.Text = shiftTimes.shiftOut;
        }       
        else
        {
            ShiftInTime.Text = defaultShiftIn;
            shiftOutTime.Text = defaultShiftOut;
        }
        // DateTimeOffset treats a date without a UTC kind as local time, so this sends local
        // midnight of the picked day in Unix seconds.
        long attendanceDate = new DateTimeOffset(selectedDate).ToUnixTimeSeconds();
        var response = await UpdateAttendanceDate(attendanceDate);
        int statusCode = (int)response.StatusCode;
    }
    private async void TapGestureRecognizer_Tapped_1(object sender, TappedEventArgs e)
    {
       // Compares against the exact strings "True" and "False"; any other value, including null,
       // leaves the tap with no effect.
       var offlineTask = StateStorage.GetCurrentState<string>("IS_ALLOW_OFFLINE_TASK");
        if (offlineTask == "True")
        {
            AddTask addTask = new AddTask();
            await Navigation.PushModalAsync(addTask);
        }
        else if (offlineTask == "False")
        {
            PopupPage popupPage = new PopupPage("User hasn't allowed to creating offline tasks", "Error");
            await Navigation.PushModalAsync(popupPage);
        }
    }
    private string arrowImageSource;
    /// <summary>
    /// Flips the label visibility and sets the arrow image to match, so both always agree after
    /// each click.
    /// </summary>
    private void OnArrowClicked(object sender, EventArgs e)
    {
        IsLabelVisible = !IsLabelVisible;
        ArrowImageSource = IsLabelVisible ? "arrow.png" : "arrowdown.png";
    }
    private void OnPickerSelectedIndexChangedTwo(object sender, EventArgs e)
    {
        // Index 0 is treated like no selection: the text turns grey and the list is not
        // repopulated.
        if (ProjectDropdown.SelectedIndex != -1 && ProjectDropdown.SelectedIndex != 0)
        {
            ProjectDropdown.TextColor = Color.FromRgb(0, 0, 0);
            PopulateTasksForSelectedProject();
        }
        else ProjectDropdown.TextColor = Color.FromRgb(211, 211, 211);
    }
    private bool _isPlayPauseRunning = false;
    private bool _isPopulateTask = false;
    /// <summary>
    /// Fetches the user's projects and rebuilds projectDictionary from the data array. An error
    /// whose message contains "Error occured" shows a popup and returns null. Other errors fall
    /// through to getData.
    /// </summary>
    public async Task<Dictionary<string, Project>> GetProjectDataAsync()
    {
        var userId = StateStorage.GetCurrentState<string>("suserId") ?? String.Empty;
        var authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? String.Empty;
        var apiService = new ApiService();
        var apiResponse = await apiService.ProjectById(userId, authToken);

        if (apiResponse.IsError() && apiResponse.Message.Contains("Error occured"))
        {
            PopupPage popupPage = new PopupPage("There are no projects assigned for you", "Project Data");
            await Navigation.PushModalAsync(popupPage);
            return null;
        }
        var data = apiResponse.getData();

        // The dictionary is cleared only for an object payload; otherwise the contents from the
        // previous call are returned unchanged.
        if (data.ValueKind == JsonValueKind.Object)
        {
            var dataArray = data.GetProperty("data").EnumerateArray();
            projectDictionary.Clear();
            foreach (var project in dataArray)
            {
                var projectId = project.GetProperty("projectId").GetString();
                var projectName = project.GetProperty("projectName").GetString();
                var projectCode = project.GetProperty("projectCode").GetString();
                // A repeated projectId keeps the first name and code and appends its tasks to that
                // same entry.
                if (!projectDictionary.ContainsKey(projectId))
                {
                    projectDictionary[projectId] = new Project
                    {
                        ProjectId = projectId,
                        ProjectName = projectName,
                        ProjectCode = projectCode,
                        Tasks = new List<Tasks>()
                    };
                }
                // tasks is optional per project, as are taskDescription and spentTime below, whose
                // defaults are empty and 0. taskEstimate and taskDueDate are read with
                // GetProperty, which throws if either is missing.
                if (project.TryGetProperty("tasks", out var tasksArray) && tasksArray.ValueKind == JsonValueKind.Array)
                {
                    foreach (var task in tasksArray.EnumerateArray())
                    {
                        var taskId = task.GetProperty("taskId").GetString();
                        var taskTitle = task.GetProperty("taskTitle").GetString();
                        var taskDescription = task.TryGetProperty("taskDescription", out var descriptionProperty)
                                              ? descriptionProperty.GetString()
                                              : string.Empty;
                        var taskspentTime = task.TryGetProperty("spentTime", out var spentTimeProperty)
                                              ? spentTimeProperty.GetInt64()
                                              : 0;
                        var projectTask = new Tasks
                        {
                            TaskId = taskId,
                            TaskTitle = taskTitle,
                            TaskEstimate = task.GetProperty("taskEstimate").GetInt64(),
                            TaskDueDate = task.GetProperty("taskDueDate").GetInt64(),
                            taskspentTime = taskspentTime,
                            Descriptions = taskDescription // Assign the description here
                        };
                        projectDictionary[projectId].Tasks.Add(projectTask);
                    }
                }
                 
            }
        }
        return projectDictionary;
    }
    /// <summary>
    /// Any API error returns null and leaves projectTaskDictionary as it was. A successful call
    /// clears the dictionary before checking the payload shape, so an unexpected shape returns it
    /// empty.
    /// </summary>
    public async Task<Dictionary<string, ProjectTask>> GetProjectTaskDataAsync()
    {
        var userId = StateStorage.GetCurrentState<string>("suserId") ?? String.Empty;
        var authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? String.Empty;
        var apiService = new ApiService();
        var apiResponse = await apiService.ProjectTask(userId, authToken);

        if (apiResponse.IsError())
        {
            return null;
        }

        var data = apiResponse.getData();
        projectTaskDictionary.Clear();
        if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty("data", out var dataArray) && dataArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var project in dataArray.EnumerateArray())
            {
                var projectId = project.GetProperty("id").GetString();
                var projectName = project.GetProperty("name").GetString();
                var projectCode = project.GetProperty("code").GetString();
                var taskDescription = project.GetProperty("description").GetString();
                // A duplicate id keeps its first entry; id, name, code and description are each
                // required on every item.
                if (!projectTaskDictionary.ContainsKey(projectId))
                {
                    projectTaskDictionary[projectId] = new ProjectTask
                    {
                        ProjectTaskId = projectId,
                        ProjectTaskName = projectName,
                        ProjectTaskCode = projectCode,
                        TaskDescription = taskDescription,
                    };
                }
            }
        }
        return projectTaskDictionary;
    }
    /// <summary>
    /// Finds the first project whose name equals the selected dropdown text and clears the task
    /// rows before filtering. With no matching project the current rows stay untouched.
    /// </summary>
    private void PopulateTasksForSelectedProject()
    {
        var selectedProjectName = ProjectDropdown.SelectedItem as string;
        var project = projectDictionary.Values.FirstOrDefault(p => p.ProjectName == selectedProjectName);
        if (project != null)
        {
            Stack.Children.Clear();

            var filteredTasks = project.Tasks?.Where(task =>
            {
                // DateTime.UtcNow.Date has UTC kind, so this is today's UTC midnight in seconds. A
                // task due exactly at that second counts as current, and one due a second earlier
                // counts as previous.
                long currentDate = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();
                bool isCurrentTask = task.TaskDueDate >= currentDate;
                return IsNotcurrentTab ? !isCurrentTask : isCurrentTask;
            }).ToList();

           
            // A null task list or an empty filter result shows the empty-state image and returns
            // with the rows already cleared; PopulateTasks is not called.
            if (filteredTasks == null || filteredTasks.Count == 0)
            {
                NoTasksImage.IsVisible = true;
                IsCurrenttaskVisible = false;
                return;
            }
            else
            {               
                NoTasksImage.IsVisible = false;
                IsCurrenttaskVisible = true;
                // Passes only the project id, so PopulateTasks receives no filtered list from this
                // method.
                PopulateTasks(project.ProjectId);
            }
        }
    }
    /// <summary>
    /// Skips the due-date filter and calls PopulateTasks with the project id once for every task in
    /// the project; a project with no tasks leaves the rows cleared.
    /// </summary>
    private void PopulateTasksForSelectedProjectdefault()
    {
        var selectedProjectName = ProjectDropdown.SelectedItem as string;
        var project = projectDictionary.Values.FirstOrDefault(p => p.ProjectName == selectedProjectName);
        if (project != null)
        {
            Stack.Children.Clear();
            foreach (var task in project.Tasks)
            {
                PopulateTasks(project.ProjectId);
            }
        }
    }
    /// <summary>
    /// Unlike OnPickerSelectedIndexChangedTwo, this repopulates on any selection, including the
    /// first item. A selection that names no cached project changes nothing.
    /// </summary>
    private void  OnPickerSelectedIndexChanged(object sender, EventArgs e)
    {
        PopulateTasksForSelectedProject();
    }
}
