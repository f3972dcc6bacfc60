/*
 * Runs the app's startup and lifecycle. On start it makes sure a desktop shortcut exists, then
 * asks a version service whether an update is available. When no update is taken, it restores a
 * remembered session from an XML settings file in the user's Documents folder and starts a
 * periodic timer. Each timer tick calls OnRunning; its first tick with a company configuration
 * starts idle detection and an endless loop that keeps asking checkGracePeriod whether the stored
 * shift-out time plus a grace period has passed. Static flags and one semaphore keep a second
 * shift-end prompt from opening while one is shown. A small static class reads appsettings.json
 * once and supplies the API base address.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Security.Authentication;
using System.Xml.Linq;
using Zentatec.Converters;
using Microsoft.Maui.ApplicationModel;
using static Zentatec.WorkStatusLog;
using Microsoft.Maui.Dispatching;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Zentatec
{

    public partial class App : Application
    {
        /// <summary>
        /// Set by OnUserIdle and cleared by CloseIdlePopup once popped, so a non-null value means
        /// an idle prompt was pushed and not yet closed through that method.
        /// </summary>
        public PopupPage_Idle IdlePopupInstance { get; set; } // Publicly accessible popup instance
        /// <summary>
        /// OnUserIdle uses this to pause a running task and skips that step while it is null; the
        /// internal setter means code in this assembly assigns it.
        /// </summary>
        public static Dashboard DashboardInstance { get; internal set; }  // Store instance globally
        /// <summary>
        /// Created in the constructor and used by OnResume to report an online status.
        /// </summary>
        private WebSocketService _webSocketService;
        private Timer _periodicTimer; // API calling timer

        /// <summary>
        /// 3 minutes plus 10 seconds, that is 190 seconds between OnRunning ticks; every start or
        /// restart of the timer in this class reuses this interval.
        /// </summary>
        private readonly TimeSpan _timerInterval = TimeSpan.FromMinutes(3).Add(TimeSpan.FromSeconds(10));

        private SSO _ssoService;
        private string defaultShiftOut;

        public static bool _isDownloading { get; set; } = false;

        /// <summary>
        /// Set together with isPopupInProgress when the shift-end prompt opens and cleared together
        /// with it in the prompt's finally block; both the loop and checkGracePeriod skip a new
        /// prompt while either is true.
        /// </summary>
        private static bool isPopupDisplayed = false;
        private static bool isPopupInProgress = false;
        /// <summary>
        /// Set by the first loop round so the initial grace-period wait happens only before the
        /// first check; nothing in this class sets it back to false.
        /// </summary>
        private static bool hasCheckingGracePeriod = false;
        private static DateTime lastRunTime = DateTime.MinValue;
        private bool _isUpdateInProgress = false; // Prevent multiple update checks
        /// <summary>
        /// One-slot semaphore serialising rounds of the check loop; it is held for the whole round,
        /// including the wait for the prompt's outcome and the 30 second pause.
        /// </summary>
        private static readonly SemaphoreSlim popupSemaphore = new SemaphoreSlim(1, 1);

        private static DateTime lastPopUpTime = DateTime.MinValue;
        /// <summary>
        /// The companion process found after launching the shortcut; it stays null if no process
        /// with that name is running two seconds after the launch.
        /// </summary>
        private Process? _shortcutProcess;



        public App()
        {
            InitializeComponent();

            MainPage = new AppShell();
            _webSocketService = new WebSocketService();
            // Resets the stored tab index to the first tab on each launch.
            Preferences.Set("ActiveTabKey", 0);
        }

        /// <summary>
        /// async void, so no caller can observe exceptions from this method; the catch below
        /// handles those raised by the version check.
        /// </summary>
        protected async override void OnStart()
        {
            base.OnStart();
            try
            {
                // RunPowerShellScript inside CheckFirstRun is async void and not awaited, so the
                // version check can start before the shortcut script has run.
                CheckFirstRun();
                // SetupAppAsync runs from inside this check when availability is false or the
                // update is declined; on the other paths, an accepted update among them, the check
                // returns without running it.
                await checkClientAppLatestVersion();
            }
            catch (Exception)
            {
                // A failed version check goes on with the start, as declining the update does.
                await SetupAppAsync();
            }
        }


        private IdleDetectionService _idleService;
        public bool _hasShownIdlePopup = false;
        /// <summary>
        /// Starts the companion application through its Start-menu shortcut via the shell, then
        /// finds it by process name, because the handle from Process.Start is not kept. A missing
        /// shortcut file means nothing happens, and any failure is swallowed.
        /// </summary>
        public void startBackgroundSerivece()
        {
            string shortcutPath = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs"),
                "DalmeNix_3.0.1.lnk"
            );

            if (File.Exists(shortcutPath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = shortcutPath,
                        UseShellExecute = true,
                        Verb = "open"
                    });
                    // Wait() blocks the calling thread for the two seconds instead of yielding it.
                    Task.Delay(2000).Wait(); // Give it time to start

                   
                    var processes = Process.GetProcessesByName("Evvorio.Dalmenix.MainApplication");
                    
                    if (processes.Length > 0)
                    {
                        // When several processes match, only the first is kept;
                        // stopBackgroundService kills the others by name anyway.
                        _shortcutProcess = processes[0]; 
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Kills the remembered process if it is still running, then each process with the
        /// companion's name, so instances this app did not start are ended too. An exception stops
        /// the loop at that process and is swallowed.
        /// </summary>
        public void stopBackgroundService()
        {
            try
            {
                if (_shortcutProcess != null && !_shortcutProcess.HasExited)
                {
                    _shortcutProcess.Kill();
                }
                foreach (var process in Process.GetProcessesByName("Evvorio.Dalmenix.MainApplication"))
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// When the root element holds a Rememberme child whose text is True in any letter case, it
        /// initialises single sign-on, shows any pending AppState message and starts the timer with
        /// an immediate first tick. Otherwise it only pops the top modal page, if there is one. If
        /// source.xml is missing or malformed, XDocument.Load throws, the catch swallows it, and no
        /// timer starts.
        /// </summary>
        public async Task SetupAppAsync()
        {
            try
            {
                XDocument configFile = XDocument.Load(GetUserDocumentPath());
                // Check if "Rememberme" exists in source file
                var rememberMe = configFile.Root?.Element("Rememberme");

                // "Rememberme" exists in source file to run the application with session alive
                if (rememberMe != null &&
                     rememberMe.Value.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    _ssoService = new SSO();
                    await _ssoService.Initialize();
                    AppState appState = AppState.Instance;
                    if (appState.ShowPopup)
                    {
                        PopupPageSuccess popup = new PopupPageSuccess(appState.PopupMessage, appState.PopupHeader, "");
                        await Shell.Current.Navigation.PushModalAsync(popup);
                        // Cleared after showing, so OnResume does not show the same message again.
                        appState.ShowPopup = false;
                    }

                    // Maintain periodic API calling 
                    _periodicTimer = new Timer(OnRunning, null, TimeSpan.Zero, _timerInterval);
                }
                else
                {
                    // Without remember-me, the topmost modal page is removed when the stack is not
                    // empty.
                    if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        /// <summary>
        /// On return to the foreground it closes a loader, resumes any loader still on the modal
        /// stack, reports an online status over the WebSocket, shows a pending AppState message and
        /// fires the timer at once. A failure stops the sequence at that step and is swallowed; for
        /// example, a failed status send also skips the timer restart.
        /// </summary>
        protected async override void OnResume()
        {
            try
            {
                base.OnResume();
                loader loaderPage = new loader();
                await loaderPage.Close();

                var modalLoader = Shell.Current.Navigation.ModalStack.OfType<loader>().FirstOrDefault();
                modalLoader?.ResumeLoader();


                // Send a signal to the backend via Websocket
                await _webSocketService.SendUserStatus("online");

                AppState appState = AppState.Instance;
                if (appState.ShowPopup)
                {
                    PopupPageSuccess popup = new PopupPageSuccess(appState.PopupMessage, appState.PopupHeader, "");
                    await Shell.Current.Navigation.PushModalAsync(popup);
                    appState.ShowPopup = false;
                }

                // Change with a zero due time fires OnRunning at once and then every 190 seconds;
                // when no timer was created, the null-conditional skips this.
                _periodicTimer?.Change(TimeSpan.Zero, _timerInterval);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It acts only on the first tick that finds a
        /// configuration while idle detection has not started yet. It creates the idle detector and
        /// then loops forever, so that callback never returns, and later ticks fall through the
        /// null check on _idleService. The loop's delays keep the gracePeriod value read here.
        /// </summary>
        private async void OnRunning(object state)
        {
            try
            {
                var instance = Application.Current as App;
                if (instance == null)
                    return;

                var configuration = StateStorage.GetCurrentState<CompanyConfiguration>("COMPANY_CONFIGURATION");
                // The idle detector and the check loop start once, on the first tick that finds a
                // configuration; later ticks and resumes find them running.
                if (configuration != null && _idleService == null)
                {
                    int gracePeriod = configuration.IdleGracePeriod;
                    int popUpTimer = configuration.AppIdleTime;

                    // AppIdleTime is taken as minutes; for example, 5 means five idle minutes
                    // before OnUserIdle is called.
                    _idleService = new IdleDetectionService(TimeSpan.FromMinutes(popUpTimer), OnUserIdle);
                    _idleService.Start();

                    // This loop never ends on its own.
                    while (true)
                    {
                        // Because the semaphore is held while the user's answer is awaited, no
                        // other round can start a check while a prompt is open.
                        await popupSemaphore.WaitAsync();
                        try
                        {
                            if (!isPopupDisplayed && !isPopupInProgress)
                            {
                                if (!hasCheckingGracePeriod)
                                {
                                    // Only the first round waits here: with gracePeriod 60, that
                                    // is a 60 000 ms delay before the first check.
                                    hasCheckingGracePeriod = true;
                                    await Task.Delay(gracePeriod * 1000);
                                }

                                // checkGracePeriod is started without awaiting its Task; the round
                                // waits on this completion source instead, which each path of
                                // checkGracePeriod completes unless the process exits first.
                                TaskCompletionSource<bool> popupCompletion = new TaskCompletionSource<bool>();
                                instance.checkGracePeriod(popupCompletion);
                                await popupCompletion.Task;
                                lastPopUpTime = DateTime.Now;

                                // After a check the round pauses 30 seconds while still holding
                                // the semaphore, so with gracePeriod 60 a round takes about 30 s,
                                // plus the check, plus the 60 s sleep below.
                                await Task.Delay(30000);
                            }
                        }
                        finally
                        {
                            popupSemaphore.Release();
                        }

                        // Between rounds the loop sleeps the grace period, in seconds as in the
                        // first wait.
                        await Task.Delay(TimeSpan.FromSeconds(gracePeriod));
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Decides whether the shift has ended and, if so, asks the user. It completes
        /// popupCompletion at once when the window is minimised or inactive, when SHIFT_OUT does
        /// not parse as a 12-hour time such as "5:30 PM", or when now is not yet past shift-out
        /// plus IdleGracePeriod seconds. Otherwise it queues the prompt on the main thread and
        /// leaves completion to the prompt's finally block, so the returned Task ends before the
        /// prompt does.
        /// </summary>
        public async Task checkGracePeriod(TaskCompletionSource<bool> popupCompletion)
        {
            try
            {
                if (MauiProgram.hasAppMinimized ||
                   !MauiProgram.hasAppActiveWindow)
                {
                    popupCompletion.TrySetResult(true);
                    return;
                }

                DateTime currentTime = DateTime.Now;
                // Parse a valid date time from the captured shift out time
                if (!DateTime.TryParseExact(StateStorage.GetCurrentState<string>("SHIFT_OUT"), "h:mm tt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var time))
                {
                    // Unlike the other paths this sets false, but the waiting loop ignores the
                    // value; completing the source only ends the round.
                    popupCompletion.SetResult(false);
                    return;
                }

                // Only the time of day is kept and placed on today's date: "5:30 PM" with
                // IdleGracePeriod 120 gives 17:32:00 today, and the prompt becomes due once the
                // clock passes that.
                time = DateTime.Today.Add(time.TimeOfDay);
                // IdleGracePeriod is read again here, as seconds; a missing configuration throws,
                // and the catch completes the round.
                TimeSpan localGracePeriod = TimeSpan.FromSeconds(StateStorage.GetCurrentState<CompanyConfiguration>("COMPANY_CONFIGURATION").IdleGracePeriod);
                DateTime gracePeriodTime = time.Add(localGracePeriod);


                if (currentTime > gracePeriodTime)
                {
                    if (isPopupDisplayed == false && isPopupInProgress == false)
                    {
                        isPopupInProgress = true;
                        isPopupDisplayed = true;

                        // The prompt pushes a modal page, so it runs on the main thread; the flags
                        // were set before queuing, so a check that runs in between skips.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                Popupconfirm popupConfirm = new Popupconfirm("Your shift time has passed. Are you still working?", "Shift time has passed", "Yes, I'm still working", "No, End my shift");
                                await Shell.Current.Navigation.PushModalAsync(popupConfirm);
                                var userResponseTask = popupConfirm.GetUserResponseAsync();

                                // Wait for 50 seconds asynchronously
                                var delayTask = Task.Delay(50000);
                                // Races the user's answer against a 50 second delay; the delay
                                // does not close the prompt, it only decides which branch runs.
                                var completedTask = await Task.WhenAny(userResponseTask, delayTask);
                                if (completedTask == userResponseTask)
                                {
                                    // The task has already completed here, so reading Result does
                                    // not block.
                                    if (userResponseTask.Result)
                                    {
                                        await Shell.Current.Navigation.PopModalAsync();
                                    }
                                    else
                                    {
                                        // "No" waits for the prompt's logout step and then ends
                                        // the process.
                                        await popupConfirm.WaitForResponseLOgoutAsync();
                                        Environment.Exit(0);
                                    }
                                }
                                else
                                {
                                    // No answer within 50 seconds. With remember-me set, a STOP
                                    // status is recorded, an error page is shown if recording
                                    // fails, the companion is stopped and the process exits.
                                    // Without remember-me, the companion is stopped and the
                                    // prompt's logout step awaited before exit.
                                    XDocument configFile = XDocument.Load(GetUserDocumentPath());
                                    // Check if "Rememberme" exists in source file
                                    var rememberMe = configFile.Root?.Element("Rememberme");

                                    // "Rememberme" exists in source file to run the application with session alive
                                    if (rememberMe != null &&
                                         rememberMe.Value.Equals("True", StringComparison.OrdinalIgnoreCase))
                                    {

                                        // Whole seconds since the Unix epoch in UTC, the timestamp
                                        // the status log is given.
                                        long unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                                        LogWorkStatus workStatus = LogWorkStatus.STOP;
                                        BreakReason? breakReason = null;

                                        var response = await WorkStatusUtility.RecordWorkStatusLogAsync(unixTimestamp, workStatus, breakReason);
                                        if (response.IsError())
                                        {
                                            PopupPage popup = new PopupPage("ERROR", "");
                                            await Application.Current.MainPage.Navigation.PushModalAsync(popup);
                                        }
                                        await Task.Delay(500);

                                        await Task.Delay(500);
                                        stopBackgroundService();
                                        Environment.Exit(0);
                                    }
                                    else
                                    {
                                        await Task.Delay(500);
                                        stopBackgroundService();
                                        await Task.Delay(500);
                                        await popupConfirm.WaitForResponseLOgoutAsync();
                                        Environment.Exit(0);
                                    }
                                }
                            }
                            finally
                            {
                                // Clearing both flags and completing the source ends the loop's
                                // round and lets a later check open a new prompt; this runs after
                                // a Yes answer and when the prompt code throws.
                                isPopupInProgress = false;
                                isPopupDisplayed = false;
                                popupCompletion.TrySetResult(true);
                            }
                        });
                    }
                    else
                    {
                        // A prompt is already open or opening, so this check finishes without a
                        // second one.
                        popupCompletion.TrySetResult(true);
                    }
                }
                else
                {
                    popupCompletion.TrySetResult(true);
                }
            }
            catch (Exception)
            {
                popupCompletion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Uses only the Hours and Minutes components, so whole days are dropped: 13:05 gives
        /// "01:05 PM", 0:30 gives "12:30 AM", and one day plus 13:05 also gives "01:05 PM".
        /// </summary>
        public static string FormatTimeSpanTo12Hour(TimeSpan timeSpan)
        {
            int hours = timeSpan.Hours;
            int minutes = timeSpan.Minutes;
            string ampm = hours >= 12 ? "PM" : "AM";
            hours %= 12;
            hours = hours == 0 ? 12 : hours; // Adjust for midnight
            return $"{hours:D2}:{minutes:D2} {ampm}";
        }

        /// <summary>
        /// Sends the app version, cut to MAJOR.MINOR.BUILD, and branches on data.availability. When
        /// that is true and data.latestVersion differs, it stores the version and the Windows
        /// download address in StateStorage and asks the user: declining runs SetupAppAsync, and
        /// accepting returns with both values left stored. When availability is false, it runs
        /// setup and makes sure the timer exists. Any error, an API error response included, is
        /// rethrown wrapped, which sends OnStart to its catch.
        /// </summary>
        public async Task checkClientAppLatestVersion()
        {
            // Prevent multiple simultaneous update checks
            if (_isUpdateInProgress) return;

            // The flag is reset in finally, so a failed or declined check does not block later
            // ones; a second call made while the prompt is open returns at once without running
            // setup.
            _isUpdateInProgress = true;

            try
            {
                // A four-part version string is cut to its first three parts; one with fewer than
                // three parts throws here.
                string currentVersion = NormalizeVersion(AppInfo.VersionString);
                ApiService apiService = new ApiService();
                var response = await apiService.getClientAppLatestVersion(currentVersion);
                if (response.IsError()) throw new Exception(response.Message);

                var jsonData = response.Data;
                if (jsonData.TryGetProperty("data", out var dataElement))
                {
                    if (dataElement.TryGetProperty("availability", out var updateAvailable) && updateAvailable.GetBoolean())
                    {
                        // Extract latest version
                        if (dataElement.TryGetProperty("latestVersion", out var latestVersionElement))
                        {
                            // Stored even when it equals the current version.
                            string latestVersion = latestVersionElement.GetString();
                            // Store the update version
                            StateStorage.Set("DOWNLOAD_VERSION", latestVersion);

                            // Check if an update is available. Ensure update performs only if there is a new version
                            if (latestVersion != currentVersion)
                            {
                                // Extract download URL
                                if (dataElement.TryGetProperty("downloadURLs", out var downloadURLs))
                                {
                                    // GetProperty throws when there is no windows key, and the
                                    // exception reaches the catch below.
                                    string downloadURl = downloadURLs.GetProperty("windows").GetString();
                                    StateStorage.Set("AUTO_UPDATE_URL", downloadURl);

                                    Popupconfirm popupConfirm = new Popupconfirm("New Update is available please confirm to download and update?", "New Update is available", "Yes, Update", "No");
                                    await Application.Current.MainPage.Navigation.PushModalAsync(popupConfirm);

                                    // Awaiting the answer here keeps _isUpdateInProgress set while
                                    // the prompt is open.
                                    if (!await popupConfirm.GetUserResponseAsync())
                                    {
                                        await SetupAppAsync();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no update available, SetupAppAsync runs and the timer is started
                        // here unless SetupAppAsync already started it (remember-me set).
                        await SetupAppAsync();
                        _periodicTimer ??= new Timer(OnRunning, null, TimeSpan.Zero, _timerInterval); // Start Timer
                    }
                }
                // The paths reaching here outside the no-update branch do not run SetupAppAsync;
                // one example is availability true with matching versions.
                return;
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException; the new message is only the
                // prefix.
                throw new Exception("Error: ", ex);
            }
            finally
            {
                _isUpdateInProgress = false;
            }
        }

        public string NormalizeVersion(string version)
        {
            var parts = version.Split('.');
            if (parts.Length < 3)
                throw new ArgumentException("Version string must contain at least MAJOR, MINOR and BUILD segments.");

            // Ensure MAJOR.MINOR.BUILD format
            return $"{parts[0]}.{parts[1]}.{parts[2]}";
        }

        /// <summary>
        /// Returns the path of source.xml in an app folder under the user's Documents. It creates
        /// the folder but not the file, so loading the path throws until the file exists.
        /// </summary>
        public static string GetUserDocumentPath()
        {
            string userDataFolder = Path.Combine(
                   Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                   "Dalmenix Client"
            );

            // Define the XML file path
            string configFilePath = Path.Combine(userDataFolder, "source.xml");

            // Ensure the directory exists
            if (!Directory.Exists(userDataFolder))
            {
                Directory.CreateDirectory(userDataFolder);
            }

            return configFilePath;
        }

        // Method to start the timer
        public void startPeriodicTimer()
        {
            // Disposing first keeps the old timer from ticking alongside the new one; the new
            // timer fires at once and then every 190 seconds.
            _periodicTimer?.Dispose();
            _periodicTimer = new Timer(OnRunning, null, TimeSpan.Zero, _timerInterval);
        }

        // Method to stop the timer
        public void stopPeriodicTimer()
        {
            // This pauses the timer without disposing it, so a later Change call can restart it.
            // startPeriodicTimer instead disposes it and starts a new instance.
            _periodicTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }


        /// <summary>
        /// Only when none of the known desktop shortcuts exists does it start the shortcut script,
        /// delete the user's desktop shortcut if one is there, and write a marker file in local
        /// application data. The script is started without awaiting it, so the check and delete
        /// below run while the script may still be starting.
        /// </summary>
        private void CheckFirstRun()
        {
            if (!VerifyShortcutCreated())
            {
                RunPowerShellScript();
                string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Dalmenix_3.0.1.lnk");
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);

                string markerFile = Path.Combine(
                   Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DalmenixShortcutCreated.txt"
                );

                File.WriteAllText(markerFile, "true");
            }
        }

        /// <summary>
        /// Copies the script packaged with the app into the cache folder, then starts it through
        /// cmd with the execution policy bypassed and the runas verb, which asks Windows for
        /// elevation. It does not wait for the script, and any error, a declined elevation prompt
        /// included, is swallowed.
        /// </summary>
        public static async void RunPowerShellScript()
        {
            try
            {
                string scriptName = "CreateShortcut.ps1";
                string outputPath = Path.Combine(FileSystem.CacheDirectory, scriptName);

                using (Stream stream = await FileSystem.OpenAppPackageFileAsync(scriptName))
                using (FileStream outputStream = File.Create(outputPath))
                {
                    await stream.CopyToAsync(outputStream);

                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = $"/c powershell -ExecutionPolicy Bypass -File \"{outputPath}\"",
                        UseShellExecute = true,
                        Verb = "runas"  // Run with elevated privileges
                    };
                    Process.Start(psi);
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Returns true as soon as one of five candidate shortcut paths exists: the public desktop,
        /// the user's desktop, and three synced desktop folders under the profile that use a
        /// different file name. Any exception counts as not found.
        /// </summary>
        private static bool VerifyShortcutCreated()
        {
            try
            {
                var possiblePaths = new[]
                {
                    Path.Combine("C:\\Users\\Public\\Desktop", "Dalmenix_3.0.1.lnk"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Dalmenix_3.0.1.lnk"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive\\Desktop\\Dalmenix_3.0.1.msix.lnk"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive - Personal\\Desktop\\Dalmenix_3.0.1.msix.lnk"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive - Company\\Desktop\\Dalmenix_3.0.1.msix.lnk")
                };

                foreach (var path in possiblePaths)
                {
                    if (File.Exists(path)) return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Idle detector callback. The public flag allows one idle prompt, and nothing in this
        /// class clears it. The method stops the shared timer, shows the prompt and records a
        /// BREAK; only if recording succeeds does it stop the companion process and pause the
        /// dashboard task when play was clicked.
        /// </summary>
        private async void OnUserIdle()
        {
            if (_hasShownIdlePopup) return;
            _hasShownIdlePopup = true;
            SharedTimer.StopTimer();

            string message = "Are you still actively working on the application?";

            IdlePopupInstance = new PopupPage_Idle(message, "Yes");
            await MainPage.Navigation.PushModalAsync(IdlePopupInstance);


            // Submit the break status to track.
            long unixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var workStatus = LogWorkStatus.BREAK;
            BreakReason? breakReason = null;
            var response = await WorkStatusUtility.RecordWorkStatusLogAsync(unixTimestamp, workStatus, breakReason);
            if (!response.IsError())
            {
                var instance = Application.Current as App;
                instance?.stopBackgroundService();
                if (Dashboard.isPlayButtonClicked && DashboardInstance != null)
                {
                    await DashboardInstance.PauseCurrentTaskIfRunning();
                }
            }
        }

        /// <summary>
        /// Pops the top modal only when the idle prompt is somewhere on the stack; PopModalAsync
        /// removes the topmost page, which is the idle prompt only if nothing was pushed over it.
        /// </summary>
        public async Task CloseIdlePopup()
        {
            if (IdlePopupInstance != null && Application.Current.MainPage.Navigation.ModalStack.Contains(IdlePopupInstance))
            {
                await MainPage.Navigation.PopModalAsync();
                IdlePopupInstance = null; // Clear reference after closing
            }
        }
    }

    /// <summary>
    /// Builds the configuration from appsettings.json on first access and shares it afterwards,
    /// using Lazy's default thread-safe mode. A missing file is allowed, and ApiUrl then falls back
    /// to the built-in address.
    /// </summary>
    public static class AppConfiguration
    {
        static readonly Lazy<IConfiguration> lazyConfiguration = new Lazy<IConfiguration>(() =>
        {
            return new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .Build();
        });

        public static IConfiguration Configuration => lazyConfiguration.Value;
        public static string ApiUrl => Configuration["ApiUrl"] ?? "https://portal.timetracker.example/api"; // Default value if missing
    }
}
