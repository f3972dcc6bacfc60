using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Program.Tests;

/// <summary>Dashboard jobs (JOBS.md Z7-Z10, Z13) through HeadlessHost and the portal stand-in.</summary>
public class DashboardJobTests
{
    static Client SignIn(Portal portal, string email, string password, string name)
    {
        var client = Client.Start(portal);
        client.SignIn(email, password);
        client.WaitFor($"Welcome back, {name}!");
        return client;
    }

    /// <summary>Waits (through the host's wait) until TEXT is on the current screen; returns the position after it.</summary>
    static int See(Client client, string text, int from = 0)
    {
        client.Send($"wait {text} 30");
        return client.WaitFor($"wait: \"{text}\" appeared", 40, from);
    }

    /// <summary>The NavBar's worked-time counter as the screen shows it now.</summary>
    static TimeSpan Counter(Client client)
    {
        int from = client.Output.Length;
        client.Send("show");
        int at = client.WaitFor("Label timerLabel: ", 20, from);
        return TimeSpan.Parse(client.Output.Substring(at, 8), CultureInfo.InvariantCulture);
    }

    [Fact]
    public void Z7_DayViewShowsShiftAttendanceAndMovesBetweenDays()
    {
        var seed = JsonNode.Parse(Portal.DefaultSeed)!;
        // Nimal has a shift of his own every day, each day's different, listed from today on so that
        // every other day comes after today's.
        DateTime today = DateTime.UtcNow.Date, yesterday = today.AddDays(-1);
        int Start(DateTime day) => 25200 + (int)day.DayOfWeek * 1800;
        int End(DateTime day) => Start(day) + 32400;
        var en = CultureInfo.InvariantCulture;
        string Clock(int seconds) => DateTime.MinValue.AddSeconds(seconds).ToString("hh:mm tt", en);
        var shifts = new JsonArray();
        for (DateTime day = today; day < today.AddDays(7); day = day.AddDays(1))
            shifts.Add(JsonNode.Parse($"{{\"shiftStart\":{{\"day\":\"{day.ToString("ddd", en)}\",\"time\":{Start(day)}}},\"shiftEnd\":{{\"day\":\"{day.ToString("ddd", en)}\",\"time\":{End(day)}}},\"minWorkHours\":8}}"));
        seed["users"]![0]!["workSchedule"]!["shifts"] = shifts;
        // Ruwan (no schedule) worked four hours yesterday.
        seed["workStatusLogs"]!.AsArray().Add(JsonNode.Parse("{\"userId\":\"usr-3\",\"dayOffset\":-1,\"workStatus\":\"START\",\"time\":32400}"));
        seed["workStatusLogs"]!.AsArray().Add(JsonNode.Parse("{\"userId\":\"usr-3\",\"dayOffset\":-1,\"workStatus\":\"STOP\",\"time\":46800}"));
        using var portal = Portal.Start(seed.ToJsonString());

        using (var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera"))
        {
            See(client, $"ShiftInTime: {Clock(Start(today))}");
            See(client, $"shiftOutTime: {Clock(End(today))}");
            See(client, "ActualOutTime: -");
            See(client, "taskStatus: Incomplete");
            See(client, $"MonthLabel: {today.ToString("MMMM yyyy", en)}");

            client.Send("tap left.png");
            int at = See(client, $"datePicker: {today.AddDays(-7):yyyy-MM-dd}");
            See(client, "ActualInTime: -");
            client.Send("tap calendar.png");
            client.Send($"date datePicker {yesterday:yyyy-MM-dd}");
            at = See(client, "ActualInTime: 08:35 AM", at);
            See(client, "ActualOutTime: 05:40 PM");
            See(client, "taskStatus: Complete");
            See(client, $"MonthLabel: {yesterday.ToString("MMMM yyyy", en)}");
            DateTime monday = yesterday.AddDays(-(((int)yesterday.DayOfWeek + 6) % 7));
            client.Send("show");
            client.WaitFor($"Label: Mon\nLabel: {monday:dd}\nLabel: Tue\nLabel: {monday.AddDays(1):dd}", 20, at);
            client.Send("tap right.png");
            See(client, $"datePicker: {yesterday.AddDays(7):yyyy-MM-dd}");
            // Later weekdays than today show their own shifts.
            foreach (DateTime later in new[] { today.AddDays(1), today.AddDays(2) })
            {
                client.Send($"date datePicker {later:yyyy-MM-dd}");
                at = See(client, $"ShiftInTime: {Clock(Start(later))}", at);
                See(client, $"shiftOutTime: {Clock(End(later))}");
            }

            int schedules = Regex.Matches(portal.Output, "GET /api/users/usr-1/work-schedules").Count;
            client.Send("tap rotateImage");
            See(client, "=== Dashboard over Dashboard");
            Assert.True(Regex.Matches(portal.Output, "GET /api/users/usr-1/work-schedules").Count > schedules);
        }

        using (var client = SignIn(portal, "ruwan@example.com", "Ruwan@2024", "Ruwan Fernando"))
        {
            // No schedule: the company default shift.
            See(client, "ShiftInTime: 09:00 AM");
            See(client, "shiftOutTime: 05:00 PM");
            See(client, "ActualOutTime: -");
            client.Send("tap left.png");
            See(client, "ActualInTime: -");
            client.Send($"date datePicker {yesterday:yyyy-MM-dd}");
            See(client, "ActualInTime: 09:00 AM");
            See(client, "ActualOutTime: 01:00 PM");
            See(client, "taskStatus: Incomplete");
        }
    }

    /// <summary>The user signs in on another machine and takes the session over, so the client's token is revoked.</summary>
    static void SignInElsewhere(Portal portal, string email, string password)
    {
        using var http = new HttpClient();
        var answer = http.PostAsync($"http://127.0.0.1:{portal.Port}/api/client-login-mac", new StringContent(
            $"{{\"email\":\"{email}\",\"password\":\"{password}\",\"macAddress\":\"0A:1B:2C:3D:4E:5F\",\"isForceLogoutDevices\":\"true\"}}",
            System.Text.Encoding.UTF8, "application/json")).Result;
        Assert.True(answer.IsSuccessStatusCode);
    }

    [Fact]
    public void Z7_DayViewInTheCompanyZoneWithAnEmptyFirstProject()
    {
        // A company zone whose day is not this machine's (UTC) day at this hour.
        string zone = DateTime.UtcNow.Hour >= 10 ? "Pacific/Kiritimati" : "Pacific/Pago_Pago";
        DateTime companyToday = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(zone)).Date;
        var seed = JsonNode.Parse(Portal.DefaultSeed)!;
        seed["company"]!["timezone"] = zone;
        int Start(DateTime day) => 25200 + (int)day.DayOfWeek * 1800;
        var en = CultureInfo.InvariantCulture;
        var shifts = new JsonArray();
        for (DateTime day = companyToday; day < companyToday.AddDays(7); day = day.AddDays(1))
            shifts.Add(JsonNode.Parse($"{{\"shiftStart\":{{\"day\":\"{day.ToString("ddd", en)}\",\"time\":{Start(day)}}},\"shiftEnd\":{{\"day\":\"{day.ToString("ddd", en)}\",\"time\":{Start(day) + 32400}}},\"minWorkHours\":8}}"));
        seed["users"]![0]!["workSchedule"]!["shifts"] = shifts;
        // Every task of the first project is overdue, so its Current tab is empty at start.
        foreach (var task in seed["projects"]![0]!["tasks"]!.AsArray()) task!["dueInDays"] = -3;
        using var portal = Portal.Start(seed.ToJsonString());
        using var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera");

        // Today's shift is the one of the company's day.
        int at = See(client, $"ShiftInTime: {DateTime.MinValue.AddSeconds(Start(companyToday)).ToString("hh:mm tt", en)}");

        // The picker goes on changing the list, back to the first project too. Each change waits
        // until the list's loading calls are answered, since a rebuild started meanwhile is dropped.
        portal.WaitQuiet();
        client.Send("pick ProjectDropdown Mobile App");
        at = See(client, "Label: Login screen", at);
        portal.WaitQuiet();
        client.Send("tap Previous");
        at = See(client, "Label: Crash report review", at);
        portal.WaitQuiet();
        client.Send("pick ProjectDropdown Website Redesign");
        at = See(client, "Label: Landing page layout", at);

        // Completing the running task stops its timer: the tabs are free again afterwards.
        portal.WaitQuiet();
        client.Send("pick ProjectDropdown Mobile App");
        at = See(client, "Label: Crash report review", at);
        portal.WaitQuiet();
        client.Send("tap miniplay.png");
        at = See(client, "ImageButton: minipause.png", at);
        client.Send("tap tick.png");
        at = See(client, "MessageLabel: Are you sure to mark this task as completed?", at);
        client.Send("tap OK, Mark as Completed");
        int put = portal.WaitFor("task-spent-time task=tsk-22 user=usr-1 spentTime=");
        Assert.Contains("hasCompleted=true", portal.Output[put..]);
        at = See(client, "=== PopupPageSuccess over", at);
        client.Send("tap Close");
        at = See(client, "=== Dashboard ===", at);
        portal.WaitQuiet();
        client.Send("tap Current");
        at = See(client, "Label: Login screen", at);

        // Signed in elsewhere meanwhile: the attendance request fails and the day shows none.
        SignInElsewhere(portal, "nimal@example.com", "Nimal@2024");
        client.Send($"date datePicker {DateTime.UtcNow.Date.AddDays(-1):yyyy-MM-dd}");
        See(client, "ActualInTime: -", at);
    }

    [Fact]
    public void Z8_TasksPlayPauseCompleteAndGuard()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera");
        See(client, "Label: Landing page layout");
        portal.WaitQuiet();

        // Play the first row (Landing page layout, 01:30:00 saved).
        client.Send("tap miniplay.png");
        int at = See(client, "ImageButton: minipause.png");
        client.Send("tap Previous");
        at = See(client, "MessageLabel: Offline task in running please pause the timer", at);
        client.Send("tap Close");
        See(client, "=== Dashboard ===");
        client.Send("tap rotateImage");
        at = See(client, "MessageLabel: Offline task in running please pause the timer", at);
        client.Send("tap Close");
        See(client, "=== Dashboard ===");
        Thread.Sleep(1500);
        client.Send("tap minipause.png");
        int put = portal.WaitFor("task-spent-time task=tsk-11 user=usr-1 spentTime=");
        Assert.True(int.Parse(Regex.Match(portal.Output[put..], @"^\d+").Value) > 5400);
        Assert.Contains("hasCompleted=false", portal.Output[put..]);

        client.Send("tap arrow.png");
        See(client, "Label: Build the new landing page");
        client.Send("tap Previous");
        See(client, "Label: Old banner cleanup");
        client.Send("pick ProjectDropdown Mobile App");
        See(client, "Label: Crash report review");
        client.Send("tap Current");
        See(client, "Label: Login screen");

        client.Send("tap tick.png");
        See(client, "MessageLabel: Are you sure to mark this task as completed?");
        client.Send("tap OK, Mark as Completed");
        portal.WaitFor("task-spent-time task=tsk-21 user=usr-1 spentTime=1800 hasCompleted=true");
        See(client, "=== PopupPageSuccess over");
        See(client, "MessageLabel: The task has been marked as complete and your progress has been saved.");
    }

    [Fact]
    public void Z9_AddTaskCreatesOfflineAndMeetingTasksAndRejectsMistakes()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using (var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera"))
        {
            client.Send("tap AddTaskImg");
            See(client, "=== AddTask over");
            (string command, string message)[] mistakes =
            {
                ("", "Please select a relevant task type"),
                ("pick taskTypePicker Offline/Manual Task", "Please select a relevant project"),
                ("pick projectTypePicker2 Website Redesign", "Please enter a title for the task"),
                ("type LBLtitle Write release notes", "Estimation days cannot be empty"),
                ("type daysEntry 1", "Estimation hours cannot be empty"),
                ("type hoursEntry 30", "Estimation minutes cannot be empty"),
                ("type minutesEntry 70", "Hours cannot extend 23"),
                ("type hoursEntry 2", "Minutes cannot extend 59"),
            };
            int at = 0;
            foreach (var (command, message) in mistakes)
            {
                if (command != "") client.Send(command);
                client.Send("tap Add");
                at = See(client, message, at);
            }
            // Back from Meetings to an offline task, the days can be entered again.
            client.Send("pick taskTypePicker Meetings");
            client.Send("pick taskTypePicker Offline/Manual Task");
            at = See(client, "Entry daysEntry: [1]", at);
            // A cleared days field counts as no days.
            client.Send("type daysEntry");
            client.Send("type minutesEntry 30");
            client.Send("tap Add");
            See(client, "MessageLabel: The Offline/Manual task has been created successfully");
            portal.WaitFor("project=prj-1 user=usr-1 title=\"Write release notes\"");
            client.Send("tap Close");
            See(client, "=== Dashboard ===");

            client.Send("tap AddTaskImg");
            // The project list loads after the page opens; a pick before it has no item to take.
            See(client, "Picker projectTypePicker2: Select a Project of [Select a Project, Website Redesign, Mobile App]", client.Output.Length);
            client.Send("pick taskTypePicker Meetings");
            client.Send("pick projectTypePicker2 Mobile App");
            See(client, "Picker projectTypePicker2: Mobile App of [Select a Project, Website Redesign, Mobile App]");
            client.Send("type LBLtitle Sprint review");
            client.Send("type hoursEntry 1");
            client.Send("type minutesEntry 0");
            client.Send("tap Add");
            See(client, "MessageLabel: The Meeting task has been created successfully!");
            portal.WaitFor("task-created MEETING_TASK_TYPE");
            portal.WaitFor("project=prj-2 user=usr-1 title=\"Sprint review\"");
            client.Send("tap Close");
            See(client, "=== Dashboard ===");

            // The new task is in its project.
            client.Send("tap rotateImage");
            See(client, "Label: Write release notes");

            // Signed in elsewhere meanwhile: the portal refuses the task and the page says so.
            at = client.Output.Length;
            client.Send("tap AddTaskImg");
            at = See(client, "Picker projectTypePicker2: Select a Project of [Select a Project, Website Redesign, Mobile App]", at);
            SignInElsewhere(portal, "nimal@example.com", "Nimal@2024");
            client.Send("pick taskTypePicker Offline/Manual Task");
            client.Send("pick projectTypePicker2 Website Redesign");
            client.Send("type LBLtitle Update screenshots");
            client.Send("type hoursEntry 1");
            client.Send("type minutesEntry 0");
            client.Send("tap Add");
            at = See(client, "An error occurred while creating the task. Please try again.", at);
            // The project list cannot load now: the page asks for a project instead of sending none.
            client.Send("tap Cancel");
            client.Send("tap AddTaskImg");
            at = See(client, "=== AddTask over", at);
            client.Send("pick taskTypePicker Offline/Manual Task");
            client.Send("type LBLtitle Update screenshots");
            client.Send("type hoursEntry 1");
            client.Send("type minutesEntry 0");
            client.Send("tap Add");
            See(client, "Please select a relevant project", at);
        }

        using (var client = SignIn(portal, "ruwan@example.com", "Ruwan@2024", "Ruwan Fernando"))
        {
            client.Send("tap AddTaskImg");
            See(client, "MessageLabel: User hasn't allowed to creating offline tasks");
        }
    }

    [Fact]
    public void Z10_WorkTimerBreaksAndResumes()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera");
        portal.WaitFor("work-status-log START user=usr-1");

        client.Send("tap playPauseButton");
        See(client, "Picker reasonPicker: Select a reason of [Select a reason, Lunch, Tea Break, Other]");
        client.Send("tap Take a Break");
        client.WaitFor("Label header: ERROR\nLabel MessageLabel: Please Select a valid break reason", 20);
        client.Send("tap Close");
        See(client, "=== BreakReasonPopup over");
        client.Send("pick reasonPicker Lunch");
        client.Send("tap Take a Break");
        See(client, "MessageLabel: Timer has been paused.");
        int breakAt = portal.WaitFor("work-status-log BREAK user=usr-1");
        portal.WaitFor("reason=\"Lunch\"", from: breakAt);
        client.Send("tap Close");
        See(client, "ImageButton playPauseButton: play.png");

        // A page opened during the break builds its own NavBar: the timer stays paused there.
        client.Send("tap Insights");
        int insights = See(client, "=== Insights over Dashboard ===");
        TimeSpan paused = Counter(client);
        Thread.Sleep(2500);
        Assert.Equal(paused, Counter(client));
        Assert.DoesNotContain("playPauseButton: pause.png", client.Output[insights..]);

        client.Send("tap playPauseButton");
        portal.WaitFor("work-status-log START user=usr-1", from: breakAt);
        See(client, "ImageButton playPauseButton: pause.png");
        TimeSpan counter = Counter(client);
        Thread.Sleep(2500);
        Assert.True(Counter(client) > counter);

        client.Send("tap playPauseButton");
        See(client, "=== BreakReasonPopup over");
        client.Send("pick reasonPicker Other");
        See(client, "Editor OtherBreak");
        client.Send("type OtherBreak Doctor visit");
        client.Send("tap Take a Break");
        portal.WaitFor("reason=\"Other_ Doctor visit\"");
        See(client, "MessageLabel: Timer has been paused.");
    }

    [Fact]
    public void Z13_NavBarMovesBetweenPagesAndAsksWhileATaskRuns()
    {
        using var portal = Portal.Start(Portal.DefaultSeed);
        using var client = SignIn(portal, "nimal@example.com", "Nimal@2024", "Nimal Perera");
        See(client, "Label: Landing page layout");

        client.Send("tap Insights");
        See(client, "=== Insights over Dashboard ===");
        client.Send("tap Settings");
        See(client, "=== Settings over Insights over Dashboard ===");
        client.Send("tap Home");
        See(client, "=== Dashboard over Settings over Insights over Dashboard ===");
        portal.WaitQuiet();
        client.Send("tap miniplay.png");
        See(client, "ImageButton: minipause.png");
        client.Send("tap Insights");
        See(client, "MessageLabel: Navigating to the Insight page will pause the task timer, are you sure you want to proceed?");
        client.Send("tap Do not Naviagte");
        See(client, "=== Dashboard over Settings over Insights over Dashboard ===");
        client.Send("tap Settings");
        See(client, "MessageLabel: Navigating to the Setting page will pause the task timer, are you sure you want to proceed?");
        client.Send("tap Yes, Navigate");
        See(client, "=== Settings over");
        portal.WaitFor("task-spent-time task=tsk-11 user=usr-1");
    }
}
