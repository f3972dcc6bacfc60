using Microcharts;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Timers;
using Zentatec.Models;
using Microsoft.Maui.Graphics;
using System.Text.Json.Nodes;
using Zentatec.Utilities;
using TimeZoneConverter;
using Zentatec.Utility;

namespace Zentatec;

public partial class Dashboard : ContentPage
{
    private async Task loadUserSchedule()
    {
        /*
        * this is all about getting the shift time of an user 
        */

        string defaultShiftInRaw = StateStorage.GetCurrentState<string>("COMPANY_DEFAULT_SHIFT_IN");
        // Both defaults are stored as decimal strings of seconds past midnight; int.Parse throws
        // when a value is missing or not numeric.
        string defaultShiftOutRaw = StateStorage.GetCurrentState<string>("COMPANY_DEFAULT_SHIFT_OUT");

        // Convert the retrieved string to an integer (seconds past midnight)
        int newDefaultShiftInSeconds = int.Parse(defaultShiftInRaw); // e.g., 32400
        int newDefaultShiftOutSeconds = int.Parse(defaultShiftOutRaw); // e.g., 61200

        // Create TimeSpan from the seconds value
        TimeSpan defaultShiftInTimeSpan = TimeSpan.FromSeconds(newDefaultShiftInSeconds);
        TimeSpan defaultShiftOutTimeSpan = TimeSpan.FromSeconds(newDefaultShiftOutSeconds);

        // Format the TimeSpan to the 12-hour format
        string formatedShiftIn = FormatTimeSpanTo12Hour(defaultShiftInTimeSpan);
        string formatedShiftOut = FormatTimeSpanTo12Hour(defaultShiftOutTimeSpan);
        defaultShiftIn = formatedShiftIn;
        defaultShiftOut = formatedShiftOut;


        // Retrieve the company timezone
        string companyDateTimeZone = StateStorage.GetCurrentState<string>("COMPANY_TIMEZONE");

        // The stored zone may carry extra text after a space; only the first token is an IANA id
        // that FindSystemTimeZoneById can resolve.
        if (!string.IsNullOrEmpty(companyDateTimeZone) && companyDateTimeZone.Contains(' '))
        {
            // Split the string by space and take the first part (e.g., "Asia/Ulaanbaatar")
            companyDateTimeZone = companyDateTimeZone.Split(' ')[0];
        }
        //Fetch the Users schedule
        // Retrive the userDetails 
        string userId = StateStorage.GetCurrentState<UserSession>("USER_SESSION").Id;
        ApiService apiService = new ApiService();
        var response = await apiService.GetUserSchedule(userId);

        // On a failed request the company default shift is shown and stored, so the later hours
        // check uses MIN_WORKING_HOURS.
        if (response.IsError())
        {
            // there was Error Happended 
            // operations and Fallbacks
            // show the Lets Do it button 

            ShiftInTime.Text = formatedShiftIn;
            shiftOutTime.Text = formatedShiftOut;
            // setting the state to shift_out
            StateStorage.Set("SHIFT_OUT", formatedShiftOut);
            isDefaultShift = true;
            return;
        }
        var raw = response.getData();
        String rawString = raw.ToString();
        // The server reports an empty schedule as a message in the payload rather than as an
        // error, so it is caught by matching the text.
        if (rawString.Contains("No work schedules found!"))
        {
            //Fallback showLektady button
            ShiftInTime.Text = formatedShiftIn;
            shiftOutTime.Text = formatedShiftOut;
            //Setting State to shift_out time
            StateStorage.Set("SHIFT_OUT", formatedShiftOut);
            isDefaultShift = true;
            return;
        }
        // An empty payload leaves the labels unchanged; only the default-shift flag is set.
        if (rawString == "{}")
        {
            // show lektady btn only
            isDefaultShift = true;
            return;
        }
        JsonElement jsonDoc = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(rawString);

        // Navigate to data.workSchedule.schedule.shifts
        JsonElement shiftsElement;

        if (jsonDoc.TryGetProperty("data", out JsonElement dataElement) &&
            dataElement.TryGetProperty("workSchedule", out JsonElement workScheduleElement))
        {
            JsonElement scheduleElement = workScheduleElement.GetProperty("schedule");
            raw = scheduleElement.GetProperty("shifts");
            JsonElement.ArrayEnumerator shifts = raw.EnumerateArray();
            //Parsing data
            // Define the format for 12-hour time format
            string timeFormat = "hh:mm tt";

            // Entries from an earlier load are cleared so that days missing from this schedule are
            // not left over.
            shiftsData.Clear();
            var companyTimeZone = TimeZoneInfo.FindSystemTimeZoneById(companyDateTimeZone);
            // Shift times are seconds past midnight in company time, so today's shift is the one of
            // the company's current day, which can differ from this machine's day.
            var today = TimeZoneInfo.ConvertTime(DateTime.UtcNow, companyTimeZone).DayOfWeek.ToString();
            // The flag describes this load, not an earlier one.
            shiftFoundForToday = false;
           
            foreach (var item in shifts)
            {
                raw = item.GetProperty("shiftStart");
                raw = raw.GetProperty("day");
                String day = raw.GetString();
                raw = item.GetProperty("shiftStart");
                raw = raw.GetProperty("time");
                long startTimeUnix = raw.GetInt64();

                raw = item.GetProperty("shiftEnd");
                raw = raw.GetProperty("time");
                long endTimeUnix = raw.GetInt64();

                raw = item.GetProperty("minWorkHours");
                // minWorkHours keeps the value from the last shift read up to today's shift, so it is
                // today's minimum when one was found.
                if (!shiftFoundForToday) minWorkHours = raw.GetInt32();
                // Convert Unix timestamp to DateTime
                DateTime startTime = DateTimeOffset.FromUnixTimeSeconds(startTimeUnix).UtcDateTime;
                DateTime endTime = DateTimeOffset.FromUnixTimeSeconds(endTimeUnix).UtcDateTime;

                // Extract time of day
                TimeSpan shiftStartTime = startTime.TimeOfDay;
                TimeSpan shiftEndTime = endTime.TimeOfDay;

                string shiftStartFormatted = startTime.ToString(timeFormat);
                string shiftEndFormatted = endTime.ToString(timeFormat);

                // SHIFT_OUT is overwritten on every pass up to today's shift, so it ends up holding
                // the end of today's shift when one was found; else the default is stored below.
                if (!shiftFoundForToday) StateStorage.Set("SHIFT_OUT", shiftEndFormatted);
                // Store the shift data for the day
                shiftsData[day] = (ShiftStart: shiftStartFormatted, ShiftEnd: shiftEndFormatted);

                //checking if the shift is found for today
                string todayShort = today.Substring(0, 3); // This gives "Sun"

                // Set output labels for shift
                if (!shiftFoundForToday && day == todayShort)
                {
                    ShiftInTime.Text = shiftStartFormatted;
                    shiftOutTime.Text = shiftEndFormatted;
                    shiftFoundForToday = true;
                }
            }
            isDefaultShift = !shiftFoundForToday;
            // No entry matched today, so the company default times are shown instead.
            if (!shiftFoundForToday)
            {
                ShiftInTime.Text = formatedShiftIn;
                shiftOutTime.Text = formatedShiftOut;
                StateStorage.Set("SHIFT_OUT", formatedShiftOut);
            }
        }
    }
    /// <summary>
    /// Produces a zero-padded 12-hour label such as "09:00 AM". Only the Hours and Minutes
    /// components are read, so whole days are dropped and seconds are truncated; 61200 seconds
    /// gives "05:00 PM".
    /// </summary>
    public static string FormatTimeSpanTo12Hour(TimeSpan timeSpan)
    {
        // Extract hours and minutes
        int hours = timeSpan.Hours;
        int minutes = timeSpan.Minutes;

        // Format AM/PM
        string period = hours >= 12 ? "PM" : "AM";

        // Convert to 12-hour format
        hours = hours % 12;
        // Hours 0 and 12 both become 12, so midnight is shown as "12:00 AM" and noon as "12:00
        // PM".
        if (hours == 0) hours = 12;

        // Return the formatted string
        return $"{hours:D2}:{minutes:D2} {period}";
    }

    private void loadActualTime() {
        string actualTime = StateStorage.GetCurrentState<string>("ACTUALIN");
        ActualInTime.Text = actualTime;
    }

    public async Task<Response> UpdateAttendanceDate(long date)
    {
        UserSession userSession = await UserSessionManager.GetCurrentUserSessionAsync();
        if (userSession == null)
        {
            return new Response(true, StatusCode.SESSION_INVALID, "Session Invalid");
        }
        string companyId = userSession.CompanyId;
        string userId = userSession.Id;

        string companyDateTimeZone = StateStorage.GetCurrentState<string>("COMPANY_TIMEZONE");

        if (!string.IsNullOrEmpty(companyDateTimeZone) && companyDateTimeZone.Contains(' '))
        {
            // Split the string by space and take the first part (e.g., "Asia/Ulaanbaatar")
            companyDateTimeZone = companyDateTimeZone.Split(' ')[0];
        }

        // Get the timezone object based on the company's timezone
        TimeZoneInfo companyTimeZone = TimeZoneInfo.FindSystemTimeZoneById(companyDateTimeZone);

        // Convert the provided date (Unix timestamp) to a date range in the time zone
        DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(date);

        // Get the user's LocalDate based on the company's timezone
        DateTimeOffset localDateTime = TimeZoneInfo.ConvertTime(dateTimeOffset, companyTimeZone);

        // Get the LocalDate in the company's time zone (keeping date part only)
        DateTime localDate = localDateTime.Date;

        // Create DateTimeOffset for the start of the day (00:00) in the company's time zone
        DateTimeOffset dateLTE = new DateTimeOffset(localDate, companyTimeZone.GetUtcOffset(localDate));

        // To adjust dateLTE to be the end of the day (23:59:59):
        DateTimeOffset dateGTE = dateLTE.AddDays(1).AddSeconds(-1);  // Move to the next day and subtract 1 second to get the last second of the day

        // For a company zone at UTC+8 on a date whose midnight is 1700000000 UTC seconds, this
        // bound is 1700000000 and the next one is 1700086399.
        long dateLTEUnix = dateLTE.ToUnixTimeSeconds(); // This will give you 00:00:00 in Unix timestamp
        long dateGTEUnix = dateGTE.ToUnixTimeSeconds(); // This gives you 23:59:59 in Unix timestamp

        //For Today 
        // Get the current time in the user's time zone
        DateTimeOffset today = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, companyTimeZone);

        // Get today's timestamp
        long todayTimestamp = today.ToUnixTimeSeconds();

        //fetching the data 
        // No record for the day or a failed request shows no attendance and returns the error.
        AttendanceWidgetData data;
        Response result = new Response(false, StatusCode.SUCCESS, "");
        try
        {
            data = await GetAttendanceWidgetDataAsync(companyId, userId, dateLTEUnix.ToString(), dateGTEUnix.ToString(), todayTimestamp.ToString());
        }
        catch (Exception ex)
        {
            data = new AttendanceWidgetData();
            result = new Response(true, StatusCode.APPLICATION_ERROR, ex.Message);
        }

        actualIn = Zentatec.Utility.TimeUtility.GetHumanReadableTime(data.startWorking, companyDateTimeZone);
        actualOut = Zentatec.Utility.TimeUtility.GetHumanReadableTime(data.endWorking, companyDateTimeZone);
        ActualInTime.Text = actualIn;
        ActualOutTime.Text = actualOut;
        getTaskStatus();

        return result;
    }

    /// <summary>
    /// Returns the first attendance record only; an error response, an empty array or a JSON parse
    /// failure are all raised as exceptions to the caller.
    /// </summary>
    public async Task<AttendanceWidgetData> GetAttendanceWidgetDataAsync(string companyId, string userId, string fromDate, string toDate, string today)
    {
        var apiService = new ApiService();
        var response = await apiService.CallGetUserAttendanceDataAsync(companyId, userId, fromDate, toDate, today);

        if (response.IsError())
        {
            throw new Exception(response.Message);
        }

        JsonElement responseItem = response.getData();

        try
        {
            using var jsonDocument = JsonDocument.Parse(responseItem.GetRawText());
            var root = jsonDocument.RootElement.GetProperty("data");
            JsonElement userAttendance = root.GetProperty("userAttendance");
            //we do not need to choose a date range because we only now we are filtering a specifc user data
            //if we needed something like attendance for each day So we would have handled this in the frontend
            if (userAttendance.GetArrayLength() > 0)
            {
                // A missing or null startWorking or endWorking becomes a null DateTime rather than
                // an error, but a missing isHoliday throws.
                JsonElement firstAttendance = userAttendance[0];
                return new AttendanceWidgetData
                {
                    startWorking = firstAttendance.TryGetProperty("startWorking", out var for_in_time)
                        && for_in_time.ValueKind != JsonValueKind.Null
                        ? DateTimeOffset.FromUnixTimeSeconds(for_in_time.GetInt64()).UtcDateTime
                        : (DateTime?)null,
                    endWorking = firstAttendance.TryGetProperty("endWorking", out var for_out_time)
                        && for_out_time.ValueKind != JsonValueKind.Null
                        ? DateTimeOffset.FromUnixTimeSeconds(for_out_time.GetInt64()).UtcDateTime
                        : (DateTime?)null,
                    Status = firstAttendance.GetProperty("isHoliday").GetBoolean() ? Status.Holiday : Status.Present
                };
            }
            else
            {
                throw new Exception("No Attendance data Found");
            }

        }
        catch (JsonException ex)
        {
            throw new Exception("Failed to parse attendance data.", ex);
        }
    }
    /// <summary>
    /// "-" in both times means no clock-in is recorded. Either time failing to parse counts as
    /// Incomplete.
    /// </summary>
    public void getTaskStatus()
    {
        if (actualIn == "-" && actualOut == "-")
        {
            taskStatus.Text = "Incomplete";
        }
        else
        {
            if (DateTime.TryParse(actualIn, out DateTime intime) && DateTime.TryParse(actualOut, out DateTime outtime))
            {
                // Both values are parsed as times on the same date, so a shift that crosses
                // midnight gives a negative duration.
                TimeSpan workDuration = outtime - intime;
                // A schedule entry for today supplies its own minimum; otherwise the company
                // MIN_WORKING_HOURS is used. The comparison is strict, so working exactly the
                // minimum is Incomplete, and a minimum of zero never yields Complete.
                if (!isDefaultShift && shiftFoundForToday)
                {
                    if (workDuration.TotalHours > minWorkHours && minWorkHours != 0)
                    {
                        taskStatus.Text = "Complete";
                    }
                    else
                    {
                        taskStatus.Text = "Incomplete";
                    }
                }
                else
                {
                    if (double.TryParse(StateStorage.GetCurrentState<string>("MIN_WORKING_HOURS"), out var min_work_hour))
                    {
                        if (workDuration.TotalHours > min_work_hour && min_work_hour != 0)
                        {
                            taskStatus.Text = "Complete";
                        }
                        else
                        {
                            taskStatus.Text = "Incomplete";
                        }
                    }
                    else
                    {
                        taskStatus.Text = "Incomplete";
                    }
                }
            }
            else
            {
                taskStatus.Text = "Incomplete";
            }
        }
    }
    /// <summary>
    /// Stops the timer for the stored TASK_ID, adds the elapsed run to its total and sends the
    /// total in whole seconds.
    /// </summary>
    public async Task putUserTaskUpdate()
    {
        //stopping the IndproccessTimer
        string taskID = StateStorage.GetCurrentState<string>("TASK_ID");
        isPlayButtonClicked = false;
        if (_taskTimers.ContainsKey(taskID))
        {
            _taskTimers[taskID].Stop();
            // The running span is added before the timer is removed, because a later start resets
            // _startTimes for this task.
            _accumulatedTimes[taskID] += DateTime.Now - _startTimes[taskID];
            _taskTimers[taskID].Dispose();
            _taskTimers.Remove(taskID);
            // Seconds are cut off, not rounded, when sent, but the full TimeSpan stays accumulated
            // locally.
            int totalSeconds  = (int)_accumulatedTimes[taskID].TotalSeconds;
            string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

            ApiService apiService = new();
            Response response = await apiService.ProjectTaskUpdate(taskID, authToken, false, totalSeconds);
            if (response.IsError())
            {
                // Determine error message
                string message = response.Message.Contains("Bad Request") ?
                    "Task update failed due to a network issue or invalid request." :
                    "Unable to update task details. Please contact the administrator.";

                // Navigate to popup page with the correct message
                PopupPage popup = new PopupPage(message, "Update Failed");

                await Navigation.PushModalAsync(popup);

                // On failure the running flag is left set; the timer has already been removed, so
                // the time is kept only in _accumulatedTimes.
                return;
            }
        }
        _isPlayPauseRunning = false;
    }

    /// <summary>
    /// Does nothing unless a task is running and its button is known; the button image stays on
    /// pause if the server update fails.
    /// </summary>
    public async Task PauseCurrentTaskIfRunning()
    {
        if (_isPlayPauseRunning && _currentPlayButton != null)
        {
            var button = _currentPlayButton;
            var taskId = GetTaskIdFromButton(button);
            if (_taskTimers.ContainsKey(taskId))
            {
                _taskTimers[taskId].Stop();
                _accumulatedTimes[taskId] += DateTime.Now - _startTimes[taskId];
                _taskTimers[taskId].Dispose();
                _taskTimers.Remove(taskId);
                int totalSeconds = (int)_accumulatedTimes[taskId].TotalSeconds;
                string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

                ApiService apiService = new();
                Response response = await apiService.ProjectTaskUpdate(taskId, authToken, false, totalSeconds);
                if (response.IsError())
                {
                    // Determine error message
                    string message = response.Message.Contains("Bad Request") ?
                        "Task update failed due to a network issue or invalid request." :
                        "Unable to update task details. Please contact the administrator.";

                    // Navigate to popup page with the correct message
                    PopupPage popup = new PopupPage(message, "Update Failed");

                    await Navigation.PushModalAsync(popup);

                    return;
                }
                button.Source = "miniplay.png";
            }
            _isPlayPauseRunning = false;
            button.Source = "miniplay.png";
            isPlayButtonClicked = false;
        }
    }

    /// <summary>
    /// A timer is created only when none exists for the task, and the start time is reset on every
    /// call so that paused time is not counted.
    /// </summary>
    public async Task PlayCurrentTaskIfPasuse()
    {
        var button = _currentPlayButton;
        var taskId = GetTaskIdFromButton(button);
        if (!_taskTimers.ContainsKey(taskId))
        {
            // Start a new timer for the task
            isPlayButtonClicked = true;
            InitializeTimer(taskId);
        }
        _startTimes[taskId] = DateTime.Now;
        _taskTimers[taskId].Start();
        button.Source = "minipause.png";
        _isPlayPauseRunning = true; //to make the _isPlayPausedRunning for the other task
        _currentPlayButton = button;
    }
}
