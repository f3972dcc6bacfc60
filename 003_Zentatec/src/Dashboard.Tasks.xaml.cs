/*
 * Builds and drives the dashboard's task list: one row per task of the chosen project, a per-task
 * stopwatch, and task completion. PopulateTasks picks which tasks to show by comparing each due
 * date with today's UTC midnight and checking the IsNotcurrentTab flag. It also records each row's
 * time label and starting time in _taskLabels and _accumulatedTimes. The play/pause handler
 * starts, pauses or switches a System.Timers.Timer held in _taskTimers; each tick adds the
 * wall-clock time since _startTimes to _accumulatedTimes on the main thread and refreshes the
 * label. Pausing and completing stop the timer and send whole seconds to
 * ApiService.ProjectTaskUpdate, while the picker methods fill ProjectDropdown and attach its
 * selection handler after the first selection.
 */
using System.Text.Json;
using Microsoft.Maui.Controls;
using Button = Microsoft.Maui.Controls.Button;
using Timer = System.Timers.Timer;

namespace Zentatec;

public partial class Dashboard : ContentPage
{
    /// <summary>
    /// Rebuilds the rows in Stack for the project keyed by projectId in projectDictionary; if the
    /// id is not in the dictionary, nothing is cleared and the current rows stay.
    /// </summary>
    private async Task PopulateTasks(string projectId)
    {
        // A call made while an earlier one is still awaiting returns at once, so two calls cannot
        // interleave their rows into the same Stack.
        if (_isPopulateTask)
        {
            return;
        }

        _isPopulateTask = true;

        try
        {
            // Its return value is not used here; it is awaited before projectDictionary is read.
            await GetProjectTaskDataAsync();

            if (projectDictionary.TryGetValue(projectId, out var project))
            {
                Stack.Children.Clear();

                // Stack has already been cleared, so no rows from the previously shown project
                // remain behind the placeholder image.
                if (project.Tasks.Count == 0)
                {
                    NoTasksImage.IsVisible = true;
                    noTask = true;
                    return; // Exit the method since no tasks to process
                }

                // Midnight of the current UTC day in Unix seconds; DateTime.UtcNow.Date keeps the
                // Utc kind, so the offset is zero. A task due at exactly this second counts as
                // current.
                long todayUnixTimestamp = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();

                foreach (var task in project.Tasks)
                {
                    // A timer is created here only the first time a task id is seen, so rebuilding
                    // the same project does not attach a second Elapsed handler to it.
                    if (!taskTimers.ContainsKey(task.TaskId))
                    {
                        taskTimers[task.TaskId] = new Timer { Interval = 1000 };
                        accumulatedTimes[task.TaskId] = TimeSpan.Zero;
                        // Each foreach iteration has its own task variable, so each closure ticks
                        // with its own task's id.
                        taskTimers[task.TaskId].Elapsed += (s, e) => OnTimerTick(task.TaskId);
                    }

                    // The seconds stored on the task become the starting value shown in the row.
                    TimeSpan timeSpent = TimeSpan.FromSeconds(task.taskspentTime);

                    // Determine if the task is current or not based on IsNotcurrentTab and task due date
                    bool isCurrentTask = task.TaskDueDate >= todayUnixTimestamp;
                    // This is overwritten for every task, so after the loop it holds the result
                    // for the last task in the list: true when that task is due today or later.
                    noTask = task.TaskDueDate >= todayUnixTimestamp;

                    // Check if the task should be displayed
                    if ((isCurrentTask && !IsNotcurrentTab) || (!isCurrentTask && IsNotcurrentTab))
                    {
                        // Reached only when the task's state matches the tab. With IsNotcurrentTab
                        // false, a task due tomorrow is shown and one due yesterday is skipped;
                        // with it true, the reverse. The six columns hold the icon, title and
                        // project, arrow, elapsed time, play/pause and complete.
                        var taskGrid = new Grid
                        {
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Auto }, // Icon column
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // Task details column
                                new ColumnDefinition { Width = GridLength.Auto }, // Arrow button
                                new ColumnDefinition { Width = GridLength.Auto }, // Timer column
                                new ColumnDefinition { Width = GridLength.Auto }, // Play/Pause button
                                new ColumnDefinition { Width = GridLength.Auto } // Check button
                            },
                            Margin = new Thickness(5, 5)
                        };

                        var icon = new Image
                        {
                            Source = "manual.png",
                            WidthRequest = 30,
                            Margin = 5,
                            VerticalOptions = LayoutOptions.Center
                        };
                        taskGrid.Children.Add(icon);
                        Grid.SetColumn(icon, 0);

                        var taskDetailsStack = new VerticalStackLayout
                        {
                            Children =
                            {
                                new Label
                                {
                                    // The title is cut at its end to fit one line.
                                    Text = task.TaskTitle,
                                    VerticalOptions = LayoutOptions.Start,
                                    TextColor = Colors.Black,
                                    FontSize = 14,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    MaxLines = 1
                                },
                                new Label
                                {
                                    Text = project.ProjectName,
                                    VerticalOptions = LayoutOptions.Start,
                                    TextColor = Colors.Gray,
                                    FontSize = 10,
                                    Margin = new Thickness(2, 0, 0, 0)
                                }
                            }
                        };
                        taskGrid.Children.Add(taskDetailsStack);
                        Grid.SetColumn(taskDetailsStack, 1);

                        var arrowButton = new ImageButton
                        {
                            Source = "arrow.png",
                            WidthRequest = 30,
                            HeightRequest = 30,
                            BackgroundColor = Colors.Transparent,
                            VerticalOptions = LayoutOptions.Center,
                        };

                        // Starts hidden and is toggled by the arrow button; it holds a divider and
                        // the description, with fallback text when the description is null or
                        // empty.
                        var detailsLayout = new VerticalStackLayout
                        {
                            IsVisible = false,
                            Children =
                            {
                                new BoxView
                                {
                                    BackgroundColor = Color.FromHex("#DADBF8"),
                                    HeightRequest = 1,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    WidthRequest = 550,
                                    VerticalOptions = LayoutOptions.Start,
                                    Opacity = 1,
                                    Margin = new Thickness(10, 2, 0, 0)
                                },
                                new Label
                                {
                                    Text = !string.IsNullOrEmpty(task.Descriptions) ? task.Descriptions : "No description available.",
                                    VerticalOptions = LayoutOptions.Start,
                                    TextColor = Colors.Gray,
                                    FontSize = 13,
                                    Padding = 10,
                                    Margin = new Thickness(10, 0, 0, 20),
                                }
                            }
                        };

                        // The lambda captures this row's detailsLayout, so each arrow opens and
                        // closes only its own panel.
                        arrowButton.Clicked += (sender, e) => OnToggleDetails(sender, detailsLayout);
                        taskGrid.Children.Add(arrowButton);
                        Grid.SetColumn(arrowButton, 2);

                        // "hh" is the hours component of the TimeSpan, so whole days are not
                        // shown; for example, 3725 seconds prints 01:02:05. ClassId carries the
                        // task id.
                        var timerLabel = new Label
                        {
                            Text = timeSpent.ToString(@"hh\:mm\:ss"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            FontSize = 12,
                            TextColor = Colors.Black,
                            ClassId = task.TaskId,
                        };
                        taskGrid.Children.Add(timerLabel);
                        Grid.SetColumn(timerLabel, 3);

                        // Registers the label so OnTimerTick can find it by task id; a rebuild
                        // replaces the entry with the new label.
                        _taskLabels[task.TaskId] = timerLabel;
                        // Every rebuild overwrites the stored total with the task's seconds from
                        // the data, replacing any time counted locally for this id.
                        _accumulatedTimes[task.TaskId] = timeSpent;

                        // GetTaskIdFromButton reads this ClassId back when a different task's
                        // button is clicked.
                        var playPauseButton = new ImageButton
                        {
                            Source = "miniplay.png",
                            WidthRequest = 30,
                            HeightRequest = 30,
                            BackgroundColor = Colors.Transparent,
                            VerticalOptions = LayoutOptions.Center,
                            ClassId = task.TaskId,
                        };
                        // The handler decides between pause and start by comparing this button
                        // with _currentPlayButton.
                        playPauseButton.Clicked += (sender, e) => OnPlayPauseButtonClicked(sender, e, task.TaskId);
                        taskGrid.Children.Add(playPauseButton);
                        Grid.SetColumn(playPauseButton, 4);

                        // The negative left margin pulls the tick button 20 units toward the
                        // play/pause column.
                        var checkButton = new ImageButton
                        {
                            Source = "tick.png",
                            WidthRequest = 30,
                            HeightRequest = 30,
                            BackgroundColor = Colors.Transparent,
                            VerticalOptions = LayoutOptions.Center,
                            ClassId = task.TaskId,
                            Margin = new Thickness(-20, 0, 0, 0)
                        };
                        checkButton.Clicked += (sender, e) => OnCompleteClick(sender, e, task.TaskId, task.TaskTitle);
                        taskGrid.Children.Add(checkButton);
                        Grid.SetColumn(checkButton, 5);

                        // The grid and its details panel share a vertical stack, so the
                        // description opens directly under its own row.
                        Stack.Children.Add(new VerticalStackLayout
                        {
                            Children =
                            {
                                taskGrid,
                                detailsLayout
                            }
                        });
                    }
                }
            }
        }
        finally
        {
            // Runs on every exit, including the early return for an empty task list and any
            // exception, so later calls are not blocked by the guard.
            _isPopulateTask = false;
        }
    }

    /// <summary>
    /// The sender is the arrow ImageButton; its icon follows the panel, showing arrowdown.png when
    /// open and arrow.png when closed.
    /// </summary>
    private void OnToggleDetails(object sender, VerticalStackLayout detailsLayout)
    {
        detailsLayout.IsVisible = !detailsLayout.IsVisible;
        ((ImageButton)sender).Source = detailsLayout.IsVisible ? "arrowdown.png" : "arrow.png";
    }

    /// <summary>
    /// Handles each Elapsed event of a task timer, raised about every 1000 ms off the UI thread.
    /// </summary>
    private void OnTimerTick(string taskId)
    {
        // The tick runs on the main thread, where pause, switch and complete change the same
        // dictionaries, so the two never interleave.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // A tick queued just before pause or complete removed the timer finds no entry and
            // does nothing, so the last interval is not counted twice.
            if (_taskTimers.ContainsKey(taskId))
            {
                // Adds the real wall-clock time since the last start or tick instead of a fixed
                // second, so a late tick loses nothing: a tick arriving 1.3 s after the previous
                // one adds 1.3 s. Resetting the start time next keeps each interval counted only
                // once.
                var elapsed = DateTime.Now - _startTimes[taskId];
                _accumulatedTimes[taskId] += elapsed;
                _startTimes[taskId] = DateTime.Now;

                // If no row was built for this id, only the total is updated.
                var timerLabel = _taskLabels.ContainsKey(taskId) ? _taskLabels[taskId] : null;
                if (timerLabel != null)
                {
                    timerLabel.Text = _accumulatedTimes[taskId].ToString(@"hh\:mm\:ss");
                }
            }
        });
    }
    /// <summary>
    /// Toggles the stopwatch for taskId. Clicking the running button pauses it and saves the time
    /// to the server. Clicking another task's button stops the running task, adding its time to the
    /// local total, and starts this one. With nothing running, the click starts this task.
    /// </summary>
    public async void OnPlayPauseButtonClicked(object sender, EventArgs e, string taskId)
    {
        // The id is stored under TASK_ID before putUserTaskUpdate is called.
        StateStorage.Set("TASK_ID", taskId);
        var button = (ImageButton)sender;
        // Decided before the update below, which can finish at once and clear the running flag.
        bool isPauseClick = _isPlayPauseRunning && _currentPlayButton == button;
        putUserTaskUpdate();

        // If a different play button is clicked, pause the currently running timer
        if (_currentPlayButton != null && _currentPlayButton != button)
        {
            isPlayButtonClicked = true;
            // The previous task's id comes from the ClassId that PopulateTasks set on its button.
            string previousTaskId = GetTaskIdFromButton(_currentPlayButton);
            if (_taskTimers.ContainsKey(previousTaskId))
            {
                // The timer is stopped and the interval since its last start added before it is
                // disposed and removed, so any late tick for that id is ignored in OnTimerTick.
                _taskTimers[previousTaskId].Stop();
                _accumulatedTimes[previousTaskId] += DateTime.Now - _startTimes[previousTaskId];
                _taskTimers[previousTaskId].Dispose();
                _taskTimers.Remove(previousTaskId);
            }

            // Reset the state of the previous button
            _isPlayPauseRunning = false;
            // The old button shows play again; _currentPlayButton is replaced below when this task
            // starts.
            _currentPlayButton.Source = "miniplay.png";
        }

        // Check if this click is to pause the timer
        if (isPauseClick)
        {
            isPlayButtonClicked = false;
            if (_taskTimers.ContainsKey(taskId))
            {
                _taskTimers[taskId].Stop();
                _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                _taskTimers[taskId].Dispose();
                _taskTimers.Remove(taskId);

                // The cast truncates toward zero, so a total of 125.9 s sends 125.
                int spentTimeInSeconds = (int)_accumulatedTimes[taskId].TotalSeconds;

                // A missing token becomes an empty string rather than null.
                string savedToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

                ApiService apiService = new();
                // false as the third argument, where OnCompleteClick passes true.
                Response response = await apiService.ProjectTaskUpdate(taskId, savedToken, false, spentTimeInSeconds);
                if (response.IsError())
                {
                    // The wording depends only on whether the server message contains "Bad
                    // Request"; every other error gets the generic text.
                    string message = response.Message.Contains("Bad Request")
                        ? "Task update failed due to a network issue or invalid request."
                        : "Unable to update task details. Please contact the administrator.";

                    PopupPage errorPopup = new PopupPage(message, "Update Failed");
                    await Navigation.PushModalAsync(errorPopup);
                    return;
                }

                button.Source = "miniplay.png";
            }

            // Runs even when no timer existed for this id, so the button still returns to its play
            // state.
            _isPlayPauseRunning = false;
            button.Source = "miniplay.png";
        }
        else
        {
            // Check if this is the first time this task is being timed
            if (!_taskTimers.ContainsKey(taskId))
            {
                // After a pause the timer has been removed, so resuming also comes through here;
                // InitializeTimer keeps the total already counted.
                isPlayButtonClicked = true;
                InitializeTimer(taskId);
            }

            // Start or resume the timer without resetting accumulated time
            _startTimes[taskId] = DateTime.Now;
            // The start time is set before Start, so the first tick measures from this click.
            _taskTimers[taskId].Start();
            button.Source = "minipause.png";
            _isPlayPauseRunning = true;
            // Remembered so the next click on this button counts as a pause and a click on another
            // button counts as a switch.
            _currentPlayButton = button;
        }

        button.WidthRequest = 30;
        button.HeightRequest = 30;
        string savedMasterAccountId = StateStorage.GetCurrentState<string>("suserId") ?? string.Empty;
        string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

        // Runs after every click; the response is only checked for an error.
        Response projectTaskSettings = await new ApiService().ProjectTask(savedMasterAccountId, authToken);
        if (projectTaskSettings.IsError()) { return; }
    }


    /// <summary>
    /// Asks for confirmation, then stops the task's timer if it is running, sends the total seconds
    /// with true as the completed flag, and on success shows a new Dashboard with a success popup
    /// on top. The resize and ProjectTask call at the end run whether the user confirms or cancels.
    /// </summary>
    private async void OnCompleteClick(object sender, EventArgs e, string taskId, string TaskTitle)
    {
        var showloader = new loader();
        var button = (ImageButton)sender;
        string message = "Are you sure to mark this task as completed?";
        string title = "Task Completion Confirmation";
        string confirmButtonText = "OK, Mark as Completed";
        string cancelButtonText = "Cancel";

        Popupconfirm popupPage = new Popupconfirm(message, title, confirmButtonText, cancelButtonText);
        await Navigation.PushModalAsync(popupPage);
        // Waits until the user answers the confirmation popup.
        var isConfirmed = await popupPage.GetUserResponseAsync();
        if (isConfirmed)
        {
            await Navigation.PushModalAsync(showloader);
            // A running timer is stopped first, so the time since its last tick is sent and it no
            // longer ticks or holds the running-task guard after completion.
            if (_taskTimers.ContainsKey(taskId))
            {
                _taskTimers[taskId].Stop();
                _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                _taskTimers[taskId].Dispose();
                _taskTimers.Remove(taskId);
                isPlayButtonClicked = false;
            }
            // The indexer expects an entry for this id, which PopulateTasks seeds for every row it
            // builds; a task never started sends that seeded value, for example 600 stored seconds
            // sends 600.
            int spentTimeInSeconds = (int)_accumulatedTimes[taskId].TotalSeconds;

            string savedToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

            ApiService apiService = new();
            // true marks the task as completed, unlike the false sent on pause.
            Response response = await apiService.ProjectTaskUpdate(taskId, savedToken, true, spentTimeInSeconds);
            if (response.IsError())
            {
                string errorMessage = response.Message.Contains("Bad Request")
                        ? "Task update failed due to a network issue or invalid request."
                        : "Unable to update task details. Please contact the administrator.";
                PopupPage errorPopup = new PopupPage(errorMessage, "Update Failed");
                // On error, the confirmation and loader are closed before the error popup is
                // shown.
                await popupPage.Close();
                await showloader.Close();
                await Navigation.PushModalAsync(errorPopup);
                return;
            }

            // An object payload must hold a data object with string id, taskId and userId and a
            // numeric spentTime; GetProperty and the typed getters throw if one is missing or has
            // another type.
            JsonElement jsonData = response.getData();
            if (jsonData.ValueKind == JsonValueKind.Object)
            {
                JsonElement data = jsonData.GetProperty("data");
                var id = data.GetProperty("id").GetString();
                var ptaskId = data.GetProperty("taskId").GetString();
                var pUserId = data.GetProperty("userId").GetString();
                var spentTime = data.GetProperty("spentTime").GetInt64();

                await popupPage.Close();
                await showloader.Close();
            }

            string successMessage = "The task has been marked as complete and your progress has been saved.";
            string successTitle = "Task Successfully Completed";

            PopupPageSuccess success = new PopupPageSuccess(successMessage, successTitle, "Close");
            await popupPage.Close();
            await showloader.Close();
            // The new Dashboard is pushed first, so the success popup appears above a freshly
            // built page.
            var page = new Dashboard();
            await Navigation.PushModalAsync(page);
            await Navigation.PushModalAsync(success);
            // With the running flag cleared, the next play click on any button starts a task
            // rather than pausing one.
            _isPlayPauseRunning = false;
        }

        button.WidthRequest = 30;
        button.HeightRequest = 30;
        string savedMasterAccountId = StateStorage.GetCurrentState<string>("suserId") ?? string.Empty;
        string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

        Response projectTaskSettings = await new ApiService().ProjectTask(savedMasterAccountId, authToken);
        if (projectTaskSettings.IsError()) { return; }
    }



    /// <summary>
    /// Seeds a zero total only when the id has none, so resuming continues from the stored time.
    /// Creates a fresh 1 s timer wired to OnTimerTick; the caller must set _startTimes before
    /// calling Start, as OnPlayPauseButtonClicked does.
    /// </summary>
    private void InitializeTimer(string taskId)
    {
        if (!_accumulatedTimes.ContainsKey(taskId))
        {
            _accumulatedTimes[taskId] = TimeSpan.Zero;
        }

        _taskTimers[taskId] = new Timer { Interval = 1000 };
        _taskTimers[taskId].Elapsed += (s, e) => OnTimerTick(taskId);
    }

    /// <summary>
    /// Works because PopulateTasks sets each play/pause button's ClassId to its task id.
    /// </summary>
    private string GetTaskIdFromButton(ImageButton button)
    {
        // Return the TaskId from ClassId
        return button.ClassId;
    }
    /// <summary>
    /// Fills ProjectDropdown from GetProjectDataAsync, selects the first project and filters its
    /// tasks by due date, showing the placeholder when none match. Any error along the way is shown
    /// in a popup instead of being thrown.
    /// </summary>
    public async Task PopulatePicker()
    {
        try
        {
            var showloader = new loader();
            await Navigation.PushModalAsync(showloader);
            // Cleared first, so calling this again does not add the same names twice.
            ProjectDropdown.Items.Clear();

            var projects = await GetProjectDataAsync();
            if (projects != null && projects.Any())
            {
                foreach (var project in projects.Values)
                {
                    ProjectDropdown.Items.Add(project.ProjectName);
                }
                // Selecting before the handler is attached (below) keeps this
                // programmatic selection from firing OnPickerSelectedIndexChanged.
                ProjectDropdown.SelectedIndex = 0;
                // The project is found by its display name, so if two projects share a name the
                // first match is used.
                string selectedProjectName = ProjectDropdown.SelectedItem as string;
                var selectedProject = projectDictionary.Values.FirstOrDefault(p => p.ProjectName == selectedProjectName);
                if (selectedProject != null)
                {
                    Stack.Children.Clear();
                    // Same rule as PopulateTasks: the current tab keeps tasks due on or after
                    // today's UTC midnight and the other tab keeps earlier ones. A null Tasks list
                    // gives a null result, which is treated as empty.
                    var filteredTasks = selectedProject.Tasks?.Where(task =>
                    {
                        // Get today's date as Unix timestamp
                        long todayUnixTimestamp = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();

                        // Determine if the task is current or closed (not current)
                        bool isCurrentTask = task.TaskDueDate >= todayUnixTimestamp;

                        // Return true if the task matches the condition
                        return IsNotcurrentTab ? !isCurrentTask : isCurrentTask;
                    }).ToList();

                    if (filteredTasks == null || filteredTasks.Count == 0)
                    {
                        NoTasksImage.IsVisible = true;
                        // Also hides the current-task section when nothing matches.
                        IsCurrenttaskVisible = false;
                        // The picker handler is attached before this return too, so choosing
                        // another project still updates the list.
                        ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                        return; // Exit the method early if no tasks match
                    }

                }
                ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
            }
            else
            {
                // With null or empty project data, an information popup is shown and no picker
                // handler is attached.
                var infoPopup = new PopupPage("No projects available.", "Information");
                await Navigation.PushModalAsync(infoPopup);
            }
        }
        catch (Exception ex)
        {
            // The exception's message is shown to the user in an error popup.
            var popupPage = new PopupPage("An error occurred: " + ex.Message, "Error");
            await Navigation.PushModalAsync(popupPage);

        }

    }


    /// <summary>
    /// populate default
    /// </summary>
    /// <returns></returns>
    public async Task PopulatedefaultPicker()

    {
        // Works like PopulatePicker but shows no loader and does not clear the items first; it
        // also calls PopulateTasksForSelectedProjectdefault after the first selection. When
        // GetProjectDataAsync returns no projects, it falls back to the project-task data.
        var projects = await GetProjectDataAsync();
        if (projects != null && projects.Any())
        {
            // The items are not cleared first, so these names are added after any entries already
            // in the picker.
            foreach (var project in projects.Values)
            {
                ProjectDropdown.Items.Add(project.ProjectName);
            }
            ProjectDropdown.SelectedIndex = 0;
            if (ProjectDropdown.SelectedIndex == 0)
            {
                PopulateTasksForSelectedProjectdefault();
                string selectedProjectName = ProjectDropdown.SelectedItem as string;
                // The project is found by display name in projectDictionary; the first match wins.
                var selectedProject = projectDictionary.Values.FirstOrDefault(p => p.ProjectName == selectedProjectName);
                if (selectedProject != null)
                {
                    Stack.Children.Clear();
                    var filteredTasks = selectedProject.Tasks?.Where(task =>
                    {
                        // Get today's date as Unix timestamp
                        long todayUnixTimestamp = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();

                        // Determine if the task is current or closed (not current)
                        bool isCurrentTask = task.TaskDueDate >= todayUnixTimestamp;

                        // Return true if the task matches the condition
                        return IsNotcurrentTab ? !isCurrentTask : isCurrentTask;
                    }).ToList();

                    // Like the other filters, a null or empty result shows the placeholder and
                    // hides the current-task section.
                    if (filteredTasks == null || filteredTasks.Count == 0)
                    {
                        NoTasksImage.IsVisible = true;
                        IsCurrenttaskVisible = false;
                        // The picker handler is attached before this return too.
                        ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                        return; // Exit the method early if no tasks match
                    }
                }
            }
            ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
        }
        else
        {
            // Fallback path: names come from ProjectTaskName and the lookup below uses
            // projectTaskDictionary instead of projectDictionary.
            var projectTasks = await GetProjectTaskDataAsync();
            if (projectTasks != null && projectTasks.Any())
            {
                foreach (var project in projectTasks.Values)
                {
                    ProjectDropdown.Items.Add(project.ProjectTaskName);
                }
                ProjectDropdown.SelectedIndex = 0;

                if (ProjectDropdown.SelectedIndex == 0)
                {
                    PopulateTasksForSelectedProjectdefault();
                    string selectedProjectName = ProjectDropdown.SelectedItem as string;
                    // The project task is found by display name; the first match wins.
                    var selectedProject = projectTaskDictionary.Values.FirstOrDefault(p => p.ProjectTaskName == selectedProjectName);
                    if (selectedProject != null)
                    {
                        Stack.Children.Clear();
                        var filteredTasks = selectedProject.Tasks?.Where(task =>
                        {
                            // Get today's date as Unix timestamp
                            long todayUnixTimestamp = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeSeconds();

                            // Determine if the task is current or closed (not current)
                            bool isCurrentTask = task.TaskDueDate >= todayUnixTimestamp;

                            // Return true if the task matches the condition
                            return IsNotcurrentTab ? !isCurrentTask : isCurrentTask;
                        }).ToList();

                        if (filteredTasks == null || filteredTasks.Count == 0)
                        {
                            NoTasksImage.IsVisible = true;
                            IsCurrenttaskVisible = false;
                            // The picker handler is attached before this return too.
                            ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                            return; // Exit the method early if no tasks match
                        }

                    }
                }
                // The handler is attached only when project-task data exists; with no data from
                // either source, nothing is attached.
                ProjectDropdown.SelectedIndexChanged += OnPickerSelectedIndexChanged;
            }
        }

    }
}
