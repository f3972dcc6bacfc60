/*
 * Runs a popup-style page for creating a task. The constructor fills the task type picker and
 * starts loading the user's projects into the project picker, and the Loaded event slides the
 * content up over a dimming background. Text-changed handlers keep the days, hours and minutes
 * entries to digits as the user types. On Add, ButtonAdd_Clicked checks the fields in a fixed
 * order, turns the estimate into seconds and the due date into Unix seconds, and sends a
 * ProjectTask through TaskCreateService, whose OnSucceeded handler shows a success popup and adds
 * the returned task to the chosen project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using System.Text.Json;

namespace Zentatec
{
    public partial class AddTask : ContentPage
    {
        /// <summary>
        /// Holds the task built by the latest Add submit; the OnSucceeded handler and
        /// UpdateProjecttaskList read this field, not a local, so they see whatever the most recent
        /// submit assigned.
        /// </summary>
        ProjectTask _projectTask;
        
        /// <summary>
        /// Re-entry guard for ButtonAdd_Clicked: set on entry and cleared only by ResetButtonState,
        /// so a second tap while a submit is running returns at once.
        /// </summary>
        private bool _isProcessing = false;
        /// <summary>
        /// Remembers the button that raised the click so ResetButtonState can re-enable it and
        /// restore its "Add" text after any return path.
        /// </summary>
        private Button _addButton;
        
        public string Message { get; set; }
        /// <summary>
        /// Project cache keyed by project id, filled by GetProjectDataAsync; it lives as long as
        /// the page, so a later call adds to the same entries and returns the same instance.
        /// </summary>
        Dictionary<string, Project> projectDictionary = new Dictionary<string, Project>();

        public AddTask()
        {
            InitializeComponent();
            
            // Index 0 is a placeholder prompt, index 1 maps to the "offline" type and index 2 is
            // Meetings; the validation and the days entry toggle rely on these positions.
            var taskTypes = new List<string> { "Select a type", "Offline/Manual Task", "Meetings" };
            taskTypePicker.ItemsSource = taskTypes;
            taskTypePicker.SelectedIndex = 0;

            // SelectedIndex was set to 0 on the line above, so this first branch is the one that
            // runs and both pickers start gray; projectTypePicker2 gets its gray before its items
            // arrive.
            if (taskTypePicker.SelectedIndex == 0)
            {
                taskTypePicker.TextColor = Color.FromRgb(211, 211, 211);
                projectTypePicker2.TextColor = Color.FromRgb(211, 211, 211);
            }
            else
            {
                taskTypePicker.TextColor = Color.FromRgb(0, 0, 0);
                projectTypePicker2.TextColor = Color.FromRgb(0, 0, 0);
            }

            // getUserProject is async void, so the constructor does not wait for it; the project
            // picker fills in later once the request returns.
            getUserProject();
            Message = "test"; 
            // The popup animation needs Window and a measured Content, which the constructor does
            // not yet have, so it is started from Loaded.
            this.Loaded += Page_Loaded;
        }

        /// <summary>
        /// Runs once per page instance, since the handler removes itself before doing anything
        /// else.
        /// </summary>
        private void Page_Loaded(object sender, EventArgs e)
        {
            // Unsubscribe to avoid memory leaks
            this.Loaded -= Page_Loaded;

            // Display the message passed
            DisplayMessage();
            // PoppingIn reads this.Window.Width and Height, which is why it runs from Loaded
            // rather than from the constructor.
            PoppingIn();
        }
        
        private void DisplayMessage()
        {
        }
        
        /// <summary>
        /// Runs two animations in parallel: the background fades from transparent to 70% black over
        /// 350 ms, and the content slides up from its own height below its resting place to zero
        /// over 500 ms.
        /// </summary>
        public void PoppingIn()
        {
            // Calculate the height of the content
            var contentHeight = this.Content.Measure(this.Window.Width, this.Window.Height, MeasureFlags.IncludeMargins).Request.Height;

            // Get the window height
            var windowHeight = this.Window.Height;

            // Calculate the adjusted position to align the content with the center of the screen
            var adjustedY = (windowHeight - contentHeight) / 2;

            // Set the TranslationY property of the content to the adjusted position
            this.Content.TranslationY = adjustedY;

            // Arguments after the callback are start 0, end 0.7, rate 32 ms, length 350 ms; the
            // finished callback pins the alpha at exactly 0.7 whatever value the last tick
            // produced.
            this.Animate("Background", v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                0, 0.7, 32, 350, Easing.CubicOut, (v, k) => this.Background =
                    new SolidColorBrush(Colors.Black.WithAlpha(0.7f)));

            // v runs from 0 to contentHeight, so TranslationY = contentHeight - v goes from
            // contentHeight down to 0; with a 400-unit content, v = 100 gives 300. This replaces
            // the centred offset set just above, and the finished callback sets 0 exactly.
            this.Animate("Content", v => this.Content.TranslationY = (int)(contentHeight - v), 0, contentHeight, 16, 500,
                Easing.CubicInOut, (v, k) => this.Content.TranslationY = 0);
        }

        /// <summary>
        /// Mirrors PoppingIn in reverse and returns a Task that completes when the slide-down
        /// animation's finished callback runs, so a caller can wait for the page to be off screen
        /// before popping it.
        /// </summary>
        public Task PoppingOut()
        {
            // Bridges the callback-based Animate API to an awaitable Task.
            var done = new TaskCompletionSource();

            // Measure the size of the popup content
            var contentHeight = this.Content.Measure(this.Window.Width, this.Window.Height, MeasureFlags.IncludeMargins).Request.Height;

            // Animate background fade out
            this.Animate("Background", v => this.Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
                0.7, 0, 32, 350, Easing.CubicIn, (v, k) => this.Background = new SolidColorBrush(Colors.Black.WithAlpha(0f)));

            // Animate content slide down
            this.Animate("Content", v => this.Content.TranslationY = (int)(contentHeight - v), contentHeight, 0, 16, 500, Easing.CubicInOut, (v, k) =>
            {
                // With v ending at 0, contentHeight - v equals contentHeight, so this leaves the
                // content one full height below its resting position.
                this.Content.TranslationY = contentHeight; // Ensure popup is off-screen
                // TrySetResult, not SetResult, so a second completion attempt on the same source
                // does nothing rather than throwing.
                done.TrySetResult();
            });

            // Completes only from the finished callback on the content animation; the background
            // fade has no effect on when it completes.
            return done.Task;
        }


        /// <summary>
        /// Plays the slide-out animation first, then removes the page: a modal page is popped if
        /// any is on the modal stack, else the top navigation page, else the stack is reset to its
        /// root.
        /// </summary>
        async Task Close()
        {
            // Handle closing logic, e.g., dismissing the popup
            await PoppingOut();
            // The modal stack is checked first because a page shown with PushModalAsync is not on
            // NavigationStack, and PopAsync would remove the wrong page.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync(false); // Close the popup page
            }
            else
            {
                await Navigation.PopToRootAsync(false); // Or navigate to Overview if needed
            }
        }
        
        /// <summary>
        /// Same dismissal order as Close but without awaiting PoppingOut, so the page disappears
        /// without the slide-down animation.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Close the popup page
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync(false); // Close the popup page
            }
            else
            {
                await Navigation.PopToRootAsync(false); // Or navigate to Overview if needed
            }
        }
        
        /// <summary>
        /// Turns the picker text black once a real type is chosen and gray for the placeholder or
        /// no selection.
        /// </summary>
        private void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected and 0 for the prompt, so only 1 and 2
            // count as a real choice.
            if (taskTypePicker.SelectedIndex != -1 && taskTypePicker.SelectedIndex!= 0)
            {
                taskTypePicker.TextColor = Color.FromRgb(0,0,0); //Color from #000000
                // Choosing Meetings disables the days entry because meeting estimates use only
                // hours and minutes; any other type enables it again.
                daysEntry.IsEnabled = taskTypePicker.SelectedIndex != 2;
            }
            else
            { 
                // The days entry keeps its current enabled state here; only choosing a real type
                // changes it.
                taskTypePicker.TextColor = Color.FromRgb(211,211,211); //LightGray Color from #d3d3d3
            }
        }

        /// <summary>
        /// Same color rule as the task type picker: black for a project, gray for the "Select a
        /// Project" placeholder or for -1 when no items are loaded.
        /// </summary>
        private void OnPickerSelectedIndexChangedTwo(object sender, EventArgs e)
        {
            if (projectTypePicker2.SelectedIndex != -1 && projectTypePicker2.SelectedIndex != 0)
            {
                projectTypePicker2.TextColor = Color.FromRgb(0, 0, 0); // Black Color from #000000
            }
            else
            {
                projectTypePicker2.TextColor = Color.FromRgb(211, 211, 211); // LightGray Color from #d3d3d3
            }
        }
        
        /// <summary>
        /// The date picker stays hidden until the calendar icon is tapped; making it visible before
        /// Focus lets the dialog open.
        /// </summary>
        private void OnCalendarTapped(object sender, EventArgs e)
        {
            dueDateDatePicker.IsVisible = true;

            dueDateDatePicker.Focus(); // Opens the date picker dialog
        }
        
        private void OnDateSelected(object sender, DateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the saved user id and token (empty string when missing), asks ApiService for the
        /// user's projects and parses the response's "data" array into the project cache, one
        /// Project per id with its Tasks list.
        /// </summary>
        public async Task<Dictionary<string, Project>> GetProjectDataAsync()
        {
            string userId = StateStorage.GetCurrentState<string>("suserId") ?? string.Empty;
            string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

            var apiService = new ApiService();
            var projectTaskResponse = await apiService.ProjectTask(userId, authToken);
            // The returned value is discarded, so an error response still goes on to the JSON
            // parsing below and yields no projects unless it has a "data" array.
            projectTaskResponse.IsError();
            var responseData = projectTaskResponse.getData();

            // Anything other than an object with a "data" array leaves the dictionary as it was,
            // so the caller sees whatever earlier calls stored or an empty dictionary.
            if (responseData.ValueKind == JsonValueKind.Object && responseData.TryGetProperty("data", out var dataElement))
            {
                if (dataElement.ValueKind == JsonValueKind.Array)
                {
                    foreach (var projectElement in dataElement.EnumerateArray())
                    {
                        // GetProperty throws KeyNotFoundException when "id", "name" or "code" is
                        // missing, which ends the loop and faults the returned Task.
                        var projectId = projectElement.GetProperty("id").GetString();
                        var projectName = projectElement.GetProperty("name").GetString();
                        var projectCode = projectElement.GetProperty("code").GetString();

                        // Only the first occurrence of an id creates a Project; a repeated id, in
                        // this response or a later call, adds its tasks to the existing entry's
                        // list. A JSON null id makes ContainsKey throw ArgumentNullException.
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

                        if (projectElement.TryGetProperty("tasks", out var tasksElement) && tasksElement.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var taskElement in tasksElement.EnumerateArray())
                            {
                                // taskId, taskTitle, taskEstimate and taskDueDate are required and
                                // throw when absent; taskDescription defaults to an empty string
                                // and spentTime to 0.
                                var taskId = taskElement.GetProperty("taskId").GetString();
                                var taskTitle = taskElement.GetProperty("taskTitle").GetString();
                                var taskDescription = taskElement.TryGetProperty("taskDescription", out var taskDescriptionProperty) ? taskDescriptionProperty.GetString() : string.Empty;
                                var spentTime = taskElement.TryGetProperty("spentTime", out var spentTimeProperty) ? spentTimeProperty.GetInt64() : 0;

                                var task = new Tasks
                                {
                                    TaskId = taskId,
                                    TaskTitle = taskTitle,
                                    TaskEstimate = taskElement.GetProperty("taskEstimate").GetInt64(),
                                    TaskDueDate = taskElement.GetProperty("taskDueDate").GetInt64(),
                                    taskspentTime = spentTime,
                                    Descriptions = taskDescription
                                };

                                // Tasks are appended without checking their ids, so calling the
                                // method again on the same page lists each task a second time.
                                projectDictionary[projectId].Tasks.Add(task);
                            }
                        }
                    }
                }
            }

            return projectDictionary;
        }
        
        /// <summary>
        /// Async void: any exception from GetProjectDataAsync escapes to the synchronization
        /// context instead of being caught here.
        /// </summary>
        private async void getUserProject()
        {
            var projectData = await GetProjectDataAsync();

            // With no projects the picker gets no items and keeps SelectedIndex -1, which the
            // project check in ButtonAdd_Clicked rejects through its <= 0 test.
            if (projectData != null && projectData.Any())
            {
                // Create a list of projects
                var projectList = new List<Project> { new Project { ProjectName = "Select a Project" } };
                // The placeholder Project sits at index 0 and carries only a name, so the real
                // projects start at index 1.
                projectList.AddRange(projectData.Values);

                // Set the ItemsSource of the picker to the list of projects
                projectTypePicker2.ItemsSource = projectList;

                // Set the selected index of the picker to 0
                projectTypePicker2.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Validates the form, builds a ProjectTask and submits it. Each failed check writes its
        /// message, clears the labels of the checks above it that passed, and returns; the finally
        /// block calls ResetButtonState on every exit, including those that already called it.
        /// </summary>
        private async void ButtonAdd_Clicked(object sender, EventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }
            
            _isProcessing = true;
            
            // Kept in a field so ResetButtonState can re-enable this button from the early returns
            // and from the finally block.
            _addButton = sender as Button;
            if (_addButton != null)
            {
                _addButton.IsEnabled = false;
                _addButton.Text = "Processing...";
            }

            try
            {
                // Never set to false, so the format block below is always entered once the earlier
                // checks pass.
                bool allFieldsCorrectType = true;

                // Validate Task Type
                if (taskTypePicker.SelectedIndex == 0)
                {
                    LBLErrorTType.Text = "Please select a relevant task type";
                    ResetButtonState();
                    return;
                }

                // Validate Project (-1 when the project list did not load)
                if (projectTypePicker2.SelectedIndex <= 0)
                {
                    // Clears the task type message because this point is only reached when a type
                    // was picked.
                    LBLErrorTType.Text = "";
                    LBLErrorProject.Text = "Please select a relevant project";
                    ResetButtonState();
                    return;
                }

                // Validate Title
                if (string.IsNullOrEmpty(LBLtitle.Text))
                {
                    LBLErrorTType.Text = "";
                    LBLErrorProject.Text = "";
                    LBLErrorTitle.Text = "Please enter a title for the task";
                    ResetButtonState();
                    return;
                }

                // Validate Time Estimation
                if (taskTypePicker.SelectedIndex != 2 && string.IsNullOrEmpty(daysEntry.Text) && string.IsNullOrEmpty(hoursEntry.Text) && string.IsNullOrEmpty(minutesEntry.Text))
                {
                    // For an offline task this fails only when all three entries are empty; days
                    // alone may still be empty because the next two checks require hours and
                    // minutes anyway.
                    LBLErrorTType.Text = "";
                    LBLErrorProject.Text = "";
                    LBLErrorTitle.Text = "";
                    LBLErrorEst.Text = "Estimation days cannot be empty";
                    ResetButtonState();
                    return;
                }

                // Applies to both task types, so hours and minutes are always required while days
                // is optional.
                if (string.IsNullOrEmpty(hoursEntry.Text))
                {
                    LBLErrorTType.Text = "";
                    LBLErrorProject.Text = "";
                    LBLErrorTitle.Text = "";
                    LBLErrorEst.Text = "Estimation hours cannot be empty";
                    ResetButtonState();
                    return;
                }

                if (string.IsNullOrEmpty(minutesEntry.Text))
                {
                    LBLErrorTType.Text = "";
                    LBLErrorProject.Text = "";
                    LBLErrorTitle.Text = "";
                    LBLErrorEst.Text = "Estimation minutes cannot be empty";
                    ResetButtonState();
                    return;
                }

                // Meetings get their own check: both fields must be digits and not both zero,
                // hours at most 23 and minutes at most 59.
                if (taskTypePicker.SelectedIndex == 2)
                {
                    // Check for Hours and Minutes specifically when taskTypePicker.SelectedIndex == 2
                    if (string.IsNullOrEmpty(hoursEntry.Text))
                    {
                        LBLErrorEst.Text = "Hours cannot be empty for this task type";
                        ResetButtonState();
                        return;
                    }

                    if (string.IsNullOrEmpty(minutesEntry.Text))
                    {
                        LBLErrorEst.Text = "Minutes cannot be empty for this task type";
                        ResetButtonState();
                        return;
                    }

                    // IsValidHourMinuteEntry fails when either field has a non-digit or when both
                    // fields are zero, so a meeting with "0" hours and "00" minutes is rejected.
                    if (!IsValidHourMinuteEntry(hoursEntry.Text, minutesEntry.Text))
                    {
                        LBLErrorEst.Text = "Please enter the correct format";
                        ResetButtonState();
                        return;
                    }

                    // TryParse guards the range test, so a value too large for int simply fails to
                    // parse and skips this message rather than throwing.
                    if (!string.IsNullOrWhiteSpace(hoursEntry.Text) &&
                        int.TryParse(hoursEntry.Text, out int hours) && hours > 23)
                    {
                        LBLErrorEst.Text = "Hours cannot extend 23";
                        ResetButtonState();
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(minutesEntry.Text) &&
                        int.TryParse(minutesEntry.Text, out int minutes) && minutes > 59)
                    {
                        LBLErrorEst.Text = "Minutes cannot extend 59";
                        ResetButtonState();
                        return;
                    }
                }

                // Validate Entry Format
                if (allFieldsCorrectType)
                {
                    // Regex.IsMatch throws on null and rejects "", so an untouched or cleared days
                    // field is set to "0" before IsValidTimeEntry reads it. For meetings the field
                    // is disabled and stays empty until this point.
                    if (string.IsNullOrEmpty(daysEntry.Text))
                    {
                        // Stores "0" in the entry itself, so the user sees the field change to 0
                        // after pressing Add.
                        daysEntry.Text = Convert.ToString(0);
                    }

                    // For offline tasks every field must be digits only and at least one must be
                    // nonzero; "0", "00" and "0" are rejected while "0", "1" and "0" pass.
                    if (taskTypePicker.SelectedIndex != 2 && !IsValidTimeEntry(daysEntry.Text, hoursEntry.Text, minutesEntry.Text))
                    {
                        LBLErrorTType.Text = "";
                        LBLErrorProject.Text = "";
                        LBLErrorTitle.Text = "";
                        LBLErrorEst.Text = "";
                        LBLErrorEst.Text = "Please enter the correct format";
                        ResetButtonState();
                        return;
                    }

                    // Validate Hours and Minutes Range
                    if (!string.IsNullOrWhiteSpace(hoursEntry.Text) &&
                        int.TryParse(hoursEntry.Text, out int parsedHours) && parsedHours > 23)
                    {
                        LBLErrorTType.Text = "";
                        LBLErrorProject.Text = "";
                        LBLErrorTitle.Text = "";
                        LBLErrorEst.Text = "Hours cannot extend 23";
                        ResetButtonState();
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(minutesEntry.Text) &&
                        int.TryParse(minutesEntry.Text, out int parsedMinutes) && parsedMinutes > 59)
                    {
                        LBLErrorTType.Text = "";
                        LBLErrorProject.Text = "";
                        LBLErrorTitle.Text = "";
                        LBLErrorEst.Text = "Minutes cannot extend 59";
                        ResetButtonState();
                        return;
                    }

                    // Clear error messages
                    LBLErrorTType.Text = "";
                    // All checks passed, so every error label is cleared before the request is
                    // sent.
                    LBLErrorProject.Text = "";
                    LBLErrorTitle.Text = "";
                    LBLErrorEst.Text = "";

                    // Proceed with API call or any other required action
                    bool isNewTask = true;
                    // Every Add creates a task, so each submit starts from a new object rather than
                    // the one sent by an earlier submit.
                    _projectTask = new ProjectTask();

                    // Handle project selection and task update
                    var companyProject = projectTypePicker2.SelectedItem as Project;

                    if (companyProject != null)
                    {
                        // SelectedIndex > 0 was checked above, so the selected item is a loaded
                        // Project rather than the nameless placeholder.
                        _projectTask.projectId = companyProject.ProjectId;
                        _projectTask.projectName = companyProject.ProjectName;
                    }
                    _projectTask.title = LBLtitle.Text;
                    _projectTask.description = taskTypeEditor.Text;

                    // Convert days to seconds
                    var days = !string.IsNullOrWhiteSpace(daysEntry.Text) ? int.Parse(daysEntry.Text) : 0;
                    var hours = !string.IsNullOrWhiteSpace(hoursEntry.Text) ? int.Parse(hoursEntry.Text) : 0;
                    var minutes = !string.IsNullOrWhiteSpace(minutesEntry.Text) ? int.Parse(minutesEntry.Text) : 0;

                    // Calculate total time in seconds
                    var daysInSeconds = TimeSpan.FromDays(days);
                    var hoursInSeconds = TimeSpan.FromHours(hours);
                    var minutesInSeconds = TimeSpan.FromMinutes(minutes);

                    // Sum of the three parts; 1 day, 2 hours and 30 minutes gives 86400 + 7200 +
                    // 1800 = 95400 seconds in estimate.
                    var totalSeconds = daysInSeconds + hoursInSeconds + minutesInSeconds;
                    _projectTask.estimate = (long)totalSeconds.TotalSeconds;

                    if (dueDateDatePicker.Date != DateTime.MinValue)
                    {
                        // Only the calendar day is kept and it is stamped as midnight UTC, so the
                        // time of day and the device's time zone do not change the value sent.
                        DateTime date = new DateTime(dueDateDatePicker.Date.Value.Year,dueDateDatePicker.Date.Value.Month,dueDateDatePicker.Date.Value.Day, 0, 0, 0, 0, DateTimeKind.Utc);
                        DateTimeOffset offsetUtcTime = new DateTimeOffset(date);
                        _projectTask.dueDate = offsetUtcTime.ToUnixTimeSeconds();
                    }

                    var tasktype = taskTypePicker.SelectedItem?.ToString();
                    if (!string.IsNullOrWhiteSpace(tasktype))
                    {
                        // Any selected text other than the offline label maps to the meeting type;
                        // with index 0 rejected above, that is only "Meetings".
                        _projectTask.type = tasktype == "Offline/Manual Task" ? "offline" : "MEETING_TASK_TYPE";
                    }

                    var userSession = StateStorage.GetCurrentState<UserSession>("USER_SESSION");

                    // A missing USER_SESSION makes userSession null and throws here, which the
                    // catch block reports as a generic error.
                    _projectTask.userId = userSession.Id;

                    var newTaskCommand = new TaskCreateService(_projectTask, isNewTask);

                    // Subscribed before Start so the handler is attached when the service raises
                    // it.
                    newTaskCommand.OnSucceeded += async (response) =>
                    {
                        string taskType = _projectTask.type;
                        bool isMeetingTask = !string.IsNullOrEmpty(taskType) && taskType == "MEETING_TASK_TYPE";
                        // An error whose message mentions the missing General project is sent down
                        // the success path, showing the popup while the list update below is
                        // skipped because IsError() is still true.
                        bool isMeetingTaskResponse = response.IsError() && !string.IsNullOrEmpty(response.Message)
                            && response.Message.Contains("General project does not exist");

                        if (response.IsError() && isMeetingTaskResponse == false)
                        {
                            Console.WriteLine("Error: " + response.Message);
                            LBLErrorEst.Text = "An error occurred while creating the task. Please try again.";
                        }
                        else
                        {
                            // Handle Meeting Task vs Offline/Manual Task logic
                            if (isMeetingTask)
                            {
                                // Handle Meeting Task popup
                                bool isOfflineTaskAllowed = userSession.IsAllowOfflineTask;

                                // The callback pops the modal through App.Current.MainPage, so it
                                // removes whichever modal is on top of that page's modal stack.
                                var popupPage = new PopupPageSuccess2("The Meeting task has been created successfully!", "Success", async () =>
                                {
                                    await App.Current.MainPage.Navigation.PopModalAsync();
                                });
                                await App.Current.MainPage.Navigation.PushModalAsync(popupPage);
                            }
                            else
                            {
                                // Handle Offline/Manual Task popup
                                var popupPage = new PopupPageSuccess2("The Offline/Manual task has been created successfully", "Success", async () =>
                                {
                                    await App.Current.MainPage.Navigation.PopModalAsync();
                                });
                                await App.Current.MainPage.Navigation.PushModalAsync(popupPage);
                            }

                            // Update project tasks if no error
                            if (!response.IsError())
                            {
                                // Undefined means the response carried no data, so there is
                                // nothing to deserialize into a task.
                                if (response.Data.ValueKind != JsonValueKind.Undefined)
                                {
                                    try
                                    {
                                        var createdTask = JsonSerializer.Deserialize<ProjectTask>(response.Data);
                                        // companyProject was captured when this submit started, so
                                        // the task is added to the project chosen at that moment
                                        // even if the picker has since changed.
                                        UpdateProjecttaskList(companyProject, createdTask, isNewTask);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A payload that does not fit ProjectTask is only logged;
                                        // the task was still created and the success popup is
                                        // already shown.
                                        Console.WriteLine("Error deserializing task data: " + ex.Message);
                                    }
                                }                                

                            }
                        }
                    };


                    // The finally block runs when this await ends; whether OnSucceeded has run by
                    // then depends on TaskCreateService.
                    await newTaskCommand.Start();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including parsing and a missing session,
                // shows this one generic message.
                LBLErrorEst.Text = "An error occurred while creating the task. Please try again.";
            }
            finally
            {
                ResetButtonState();
            }
        }
        
        /// <summary>
        /// Records a task returned by the server in the project's ProjectTask list, a separate list
        /// from the Tasks filled by GetProjectDataAsync; a null project does nothing.
        /// </summary>
        private void UpdateProjecttaskList(Project companyProject, ProjectTask createdTask, bool isNewTask)
        {
            if (companyProject == null) return;

            if (isNewTask)
            {
                companyProject.ProjectTask.Add(createdTask);
            }
            else
            {
                // The replace branch matches on projectId, not a task id, so it replaces the first
                // task of the same project and does nothing when none exists.
                var existingTask = companyProject.ProjectTask.FirstOrDefault(t => t.projectId == _projectTask.projectId);
                if (existingTask != null)
                {
                    companyProject.ProjectTask.Remove(existingTask);
                    companyProject.ProjectTask.Add(createdTask);
                }
            }
        }
        
        /// <summary>
        /// True when all three strings are digits only and at least one is not one of the zero
        /// forms IsZero recognises.
        /// </summary>
        private bool IsValidTimeEntry(string days, string hours, string minutes)
        {
            return IsNumeric(days) && IsNumeric(hours) && IsNumeric(minutes) && (!IsZero(days) || !IsZero(hours) || !IsZero(minutes));
        }
        
        /// <summary>
        /// Same rule as IsValidTimeEntry with days left out, used for meetings whose days field is
        /// disabled.
        /// </summary>
        private bool IsValidHourMinuteEntry(string hours, string minutes)
        {
            return IsNumeric(hours) && IsNumeric(minutes) && (!IsZero(hours) || !IsZero(minutes));
        }
        
        private bool IsNumeric(string str)
        {
            // Regex.IsMatch throws ArgumentNullException on null, and the + makes an empty string
            // fail, which is why callers check for empty first or fill days with "0".
            return System.Text.RegularExpressions.Regex.IsMatch(str, @"^\d+$");
        }
        
        private bool IsZero(string str)
        {
            // Only one to three zeros count as zero, so "0000" is treated as a nonzero value by
            // the checks that use this.
            return str == "0" || str == "00" || str == "000";
        }
        
        /// <summary>
        /// Filters every change to the days entry: non-digits and values above 366 are reverted to
        /// the previous text, and an empty field leaves the error label as it was.
        /// </summary>
        private void daysEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ensure only digits are allowed
            if (!string.IsNullOrEmpty(e.NewTextValue) && !IsNumericOnly(e.NewTextValue))
            {
                ((Entry)sender).Text = e.OldTextValue;  // Restore old value if input is non-numeric
                // The revert comes first; the restored text raises TextChanged again and that
                // nested call clears the label, so setting the message afterwards keeps it
                // visible.
                LBLErrorEst.Text = "Only numbers are allowed";
            }
            else if (int.TryParse(e.NewTextValue, out int result))
            {
                // Check if the value exceeds 366 (for days)
                if (result > 366)
                {
                    ((Entry)sender).Text = e.OldTextValue;  // Restore old value
                    LBLErrorEst.Text = "Days cannot be greater than 366";
                }
                else
                {
                    LBLErrorEst.Text = ""; // Clear error message if valid
                }
            }
        }

        /// <summary>
        /// Only filters non-digit input; the 23-hour limit is checked later in ButtonAdd_Clicked,
        /// not while typing.
        /// </summary>
        private void hoursEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ensure only digits are allowed
            if (!string.IsNullOrEmpty(e.NewTextValue) && !IsNumericOnly(e.NewTextValue))
            {
                ((Entry)sender).Text = e.OldTextValue;  // Restore old value if input is non-numeric
                LBLErrorEst.Text = "Only numbers are allowed";
            }
            else if (string.IsNullOrEmpty(e.NewTextValue) || IsNumericOnly(e.NewTextValue))
            {
                LBLErrorEst.Text = ""; // Clear error message if valid
            } 
        }

        /// <summary>
        /// Only filters non-digit input; the 59-minute limit is checked later in ButtonAdd_Clicked,
        /// not while typing.
        /// </summary>
        private void minutesEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ensure only digits are allowed
            if (!string.IsNullOrEmpty(e.NewTextValue) && !IsNumericOnly(e.NewTextValue))
            {
                ((Entry)sender).Text = e.OldTextValue;  // Restore old value if input is non-numeric
                LBLErrorEst.Text = "Only numbers are allowed";
            }
            else if (string.IsNullOrEmpty(e.NewTextValue) || IsNumericOnly(e.NewTextValue))
            {
                LBLErrorEst.Text = ""; // Clear error message if valid
            }
        }

        private bool IsNumericOnly(string input)
        {
            // char.IsDigit is used rather than a regex, and an empty string returns false, so
            // callers test for empty separately.
            return !string.IsNullOrEmpty(input) && input.All(char.IsDigit); // Check if all characters are digits
        }

        /// <summary>
        /// Clears the re-entry guard and returns the button to "Add"; when the click did not come
        /// from a Button, only the flag is reset.
        /// </summary>
        private void ResetButtonState()
        {
            _isProcessing = false;
            if (_addButton != null)
            {
                _addButton.IsEnabled = true;
                _addButton.Text = "Add";
            }
        }
    }
}
