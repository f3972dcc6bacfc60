/*
 * Shows a modal confirmation popup whose header, message and button captions come from the
 * constructor, fading a dark backdrop in when the page loads and out before it closes.
 * Accept_Clicked and Decline_Clicked choose a branch by testing the header, the accept caption,
 * the decline caption or substrings of the message. A branch may complete the shared
 * TaskCompletionSource that callers await through GetUserResponseAsync, log out through
 * ResponseLogut, rewrite the saved login XML, open another page, or end the process. Each branch
 * first pushes a loader page modally, closes it later, and dismisses this popup with
 * closemethodimplement, which waits for the fade-out before popping navigation.
 */
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Linq;


namespace Zentatec;

public partial class Popupconfirm : ContentPage
{
    public string Message { get; set; }
    public String Header { get; set; }
    public String Accept { get; set; }
    public String Decline { get; set; }
    /// <summary>
    /// Set to true by the four-argument constructor once the XAML has loaded. The parameterless
    /// constructor leaves it false.
    /// </summary>
    public bool _isPopupDisplayed;
    /// <summary>
    /// Created once per popup, so its Task can complete only once. A caller awaiting
    /// GetUserResponseAsync resumes with true from accept branches and false from decline branches,
    /// but only some branches set it.
    /// </summary>
    private TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();
    /// <summary>
    /// Null captions are allowed because DisplayMessage substitutes defaults. The controls are
    /// filled in Page_Loaded, not here, so the properties assigned below are what gets shown.
    /// </summary>
    public Popupconfirm(string message, string header, String accept, String decline)
    {
        try
        {
            InitializeComponent();
            _isPopupDisplayed = true;
        }
        catch (Exception ex)
        {
            // Rethrows unchanged, so a XAML load failure reaches whoever constructs the popup and
            // the properties are never assigned.
            throw;
        }
        Message = message;
        Header = header;
        Accept = accept;
        Decline = decline;
        // Deferring to Loaded means the named controls exist and the page is attached before the
        // texts are set and the fade starts.
        Loaded += Page_Loaded;
    }

    /// <summary>
    /// Builds only the XAML. With no Loaded handler, no texts are filled and no fade-in runs, and
    /// Message and the captions stay null unless set afterwards.
    /// </summary>
    public Popupconfirm()
    {
        InitializeComponent();
    }

    void Page_Loaded(object sender, EventArgs e)
    {
        // Unsubscribes first so that, if the page is loaded again, the texts and the fade-in are
        // not applied a second time.
        Loaded -= Page_Loaded;
        DisplayMessage();
        PoppingIn();
    }



    void DisplayMessage()
    {
        MessageLabel.Text = Message;
        // The ?? defaults apply only to null: an empty string is shown as empty. The property
        // itself stays null, so a null Accept shows "Yes" but does not match the Accept == "Yes"
        // test in Accept_Clicked.
        headers.Text = Header ?? "Success";
        accept.Text = Accept ?? "Yes";
        decline.Text = Decline ?? "No";
    }
    public void PoppingIn()
    {
        // Starts fully transparent so the animation below has a defined starting point.
        Background = new SolidColorBrush(Colors.Black.WithAlpha(0f));
        // Animates the backdrop alpha from 0 to 0.7 over 350 ms, with a 16 ms frame rate and cubic
        // ease-out. PoppingOut uses the same animation name "Background", so it replaces a fade-in
        // that is still running.
        this.Animate("Background", v =>
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v)),
            0, 0.7, 32, 350, Easing.CubicOut, null, null
        );
    }

    public Task PoppingOut()
    {
        // The non-generic TaskCompletionSource gives a plain Task that completes in the finished
        // callback, so callers can await the end of the fade.
        var done = new TaskCompletionSource();

        // Reverses PoppingIn: alpha goes from 0.7 to 0 over 350 ms with cubic ease-in.
        this.Animate("Background", v =>
        {
            Background = new SolidColorBrush(Colors.Black.WithAlpha((float)v));
        }, 0.7, 0.0, 32, 350, Easing.CubicIn,
        (v, c) =>
        {
            // Forces alpha to exactly 0 when the animation finishes. TrySetResult does not throw
            // if the callback runs more than once.
            Background = new SolidColorBrush(Colors.Black.WithAlpha(0f));
            done.TrySetResult();

    }
        );
        return done.Task;
    }
    /// <summary>
    /// Performs the same dismissal as closemethodimplement but has no try/catch, so a fade or
    /// navigation error reaches the caller.
    /// </summary>
    public async Task Close()
    {
        await PoppingOut();

        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync(false);
        }
        else if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync(false);
        }
        else
        {
            await Navigation.PopToRootAsync(false); 
        }
    }

    /// <summary>
    /// Branch order matters. The header test and the Accept == "Yes" test come before every message
    /// test, so a popup whose Accept is "Yes" takes the logout-and-exit path even when its message
    /// matches a later branch.
    /// </summary>
    private async void Accept_Clicked(object sender, EventArgs e)

    {
        try
        {
            // The loader is pushed modally before any work starts, and each branch below closes it
            // before or around dismissing the popup.
            loader showloader = new loader();
            await Navigation.PushModalAsync(showloader);
            if (Header != null && Header.Contains("Account Already Active"))
            {
                MainPage mainPage = new MainPage();
                // Calls forcelogin on a freshly constructed MainPage that is not pushed here. This
                // branch does not complete the TaskCompletionSource.
                await mainPage.forcelogin();
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Accept == "Yes")
            {
                // Logs out on the server, closes the loader and the popup, pops one more modal
                // page, sets IsLogout, pushes a new MainPage on the main thread, and then ends the
                // process. The cast of Shell.Current.CurrentPage to MainPage throws
                // InvalidCastException, handled by the catch below, when the current Shell page is
                // another type.
                await ResponseLogut();
                await showloader.Close();
                await closemethodimplement();
                await Navigation.PopModalAsync(false);
                StateStorage.Set("IsLogout", true);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
                // Exit code 0 ends the process right after the success popup is requested, so
                // nothing queued after this point runs.
                System.Environment.Exit(0);
            }
            else if (Message == "next time?")
            {
                // This branch compares Message with "next time?" using exact equality rather than
                // Contains.
                await ResponseLogut();
                await showloader.Close();
                await closemethodimplement();
                // Removes the saved Autheritation and Rememberme entries and then rewrites the
                // file. WriteXmlDocument adds Rememberme "True" back only when the token, user id,
                // device id and Ischecked values are all non-empty.
                RemoveAutheritationElement();
                WriteXmlDocument();
                StateStorage.Set("IsLogout", true);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
            }
            else if (Message.Contains("mark this task as completed?"))
            {
                // Answers the awaiting caller with true before the popup closes. SetResult throws
                // InvalidOperationException if the Task has already completed, and the catch below
                // would then show that message.
                _taskCompletionSource.SetResult(true);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Message.Contains("Your shift time has passed. Are you still working?"))
            {
                _taskCompletionSource.SetResult(true);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Message.Contains("If you close the application now, you will be logged out. Do you want to proceed?"))
            {
                await ResponseLogut();
                await showloader.Close();
                await closemethodimplement();
                await Navigation.PopModalAsync(false);
                // "//MainPage" is an absolute Shell route. It resets Shell navigation to that page
                // before the cast below reads Shell.Current.CurrentPage.
                await Shell.Current.GoToAsync("//MainPage");
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();

            }
            else if (Message.Contains("Do you want to log in to the same account next time?"))
            {
                // The loader is closed before the network calls, so it is not shown while the
                // session, work-log and status requests run.
                await showloader.Close();
                var userId = StateStorage.GetCurrentState<string>("USER_ID");
                var apiService = new ApiService();

                // Errors from the session-state call and the offline-status call are ignored. Only
                // a work-log failure shows a popup, and none of the failures stops the sequence.
                Response backSessionResponse = await apiService.sendClientSessionState();

                if (backSessionResponse.IsError())
                {
                }
                // The timestamp is the current time in whole seconds since the Unix epoch, in UTC.
                // The call records a STOP status with no break reason.
                Response workLogResponse = await WorkStatusUtility.RecordWorkStatusLogAsync(actionTimestamp: DateTimeOffset.UtcNow.ToUnixTimeSeconds(), workStatus: WorkStatusLog.LogWorkStatus.STOP, breakReason: null);
                if (workLogResponse.IsError())
                {
                    PopupPage popup = new PopupPage("ERROR", "");
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(popup);
                }
                Response statusResponse = await apiService.sendUserStatus(userId, "offline");

                if (statusResponse.IsError())
                {
                }

                await Task.Delay(TimeSpan.FromMilliseconds(500));

                // Started after a 500 ms pause and not awaited. The one-second delay that follows
                // gives its 350 ms fade time to run before the background service stops and the
                // app closes.
                closemethodimplement();

                await Task.Delay(TimeSpan.FromSeconds(1));
                if (Microsoft.Maui.Controls.Application.Current is App app)
                {
                    app.stopBackgroundService();
                }
                // On a platform where closeApplication throws, the exception reaches the catch
                // below and is shown in an alert.
                closeApplication();
              
            }
            else if (Message.Contains("New Update is available please confirm to download and update?"))
            {
                await showloader.Close();
                // The loader is already closed at this point, so this pops whatever modal page is
                // now on top of the main page's stack.
                if (Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage?.Navigation.PopModalAsync(false);


                }
                // The popup's own dismissal is not awaited, so it runs alongside the push of
                // AutoUpdateChecker.
                closemethodimplement();
                AutoUpdateChecker autoUpdate = new AutoUpdateChecker();

                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(autoUpdate, true);
            }
            else if (Message.Contains("Are you sure you want to cancel the ongoing update process"))
            {
                
                _taskCompletionSource.SetResult(true);
                await showloader.Close();
                await closemethodimplement();
                }

            else if(Message.Contains("Navigating to the Insight page will pause the task timer"))
            {

                _taskCompletionSource.SetResult(true);
                await showloader.Close();
                await closemethodimplement();
                // Clears Dashboard.isPlayButtonClicked before Insights opens modally without
                // animation. The caller awaiting the response has already received true.
                Dashboard.isPlayButtonClicked = false;
                Insights insight = new Insights();
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(insight, false);
            }
            else if (Message.Contains("Navigating to the Setting page will pause the task timer"))
            {
                _taskCompletionSource.SetResult(true);
                await showloader.Close();
                await closemethodimplement();
                Dashboard.isPlayButtonClicked = false;
                Settings setting = new Settings();
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(setting, false);
            }
            else
            {
                // Any message that no earlier branch matches is treated as a logout confirmation.
                // This branch sets IsLogout and returns to MainPage but makes no server logout
                // call.
                await showloader.Close();
                await closemethodimplement();
                StateStorage.Set("IsLogout", true);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
            }
        }
        catch (Exception ex)
        {
            loader showloader = new loader();
            await showloader.Close();
            await closemethodimplement();

            // Shows the exception text after the popup has been dismissed.
            await DisplayAlert("Error", ex.Message, "OK");

        }
    }



    /// <summary>
    /// Every decline clears a true Ischecked flag before any message test runs, whichever message
    /// was shown.
    /// </summary>
    private async void Decline_Clicked(object sender, EventArgs e)
    {
        loader showloader = new loader();
        var IsLogedin = StateStorage.GetCurrentStateAsBool("IsLoged");
        var Ischecked = StateStorage.GetCurrentStateAsBool("Ischecked");
        try
        {
            await Navigation.PushModalAsync(showloader);
            if (Ischecked == true)
            {
                StateStorage.Set("Ischecked", false);
            }
            // This test includes a space before the question mark, unlike the accept-side text. A
            // message without that space falls through to the broader "Are you sure" branch, which
            // also answers false.
            if (Message.Contains("Are you sure you want to cancel the ongoing update process ?"))
            {
                _taskCompletionSource.SetResult(false);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Message.Contains("Are you sure"))
            {
                // Also answers a caller that awaits the response, such as the mark-task-completed
                // confirm, whose message this branch matches.
                _taskCompletionSource.TrySetResult(false);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Decline.Contains("No, use a different account"))
            {
                // Reached only when the message contains no "Are you sure". A null Decline throws
                // on the Contains call and ends in the error alert. This path logs out and removes
                // the saved Rememberme entries without rewriting them, then exits the process.
                await ResponseLogut();
                RemoveAutheritationElement();
                await showloader.Close();
                await closemethodimplement();
                StateStorage.Set("IsLogout", true);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }

                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();


                System.Environment.Exit(0);
            }
            else if (Message.Contains("mark the Task as complete?"))
            {
                // The wording "mark the Task as complete?" differs from the accept side's "mark
                // this task as completed?", so each handler matches only its own text.
                _taskCompletionSource.SetResult(false);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Message.Contains("Your shift time has passed. Are you still working?"))
            {
                // Declining the shift question logs out and returns to MainPage without exiting
                // the process. Unlike the other logout paths, it does not set IsLogout.
                await ResponseLogut();
                await showloader.Close();
                await closemethodimplement();
                await Navigation.PopModalAsync(false);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
            }
            else if (Message.Contains("If you close the application now, you will be logged out. Do you want to proceed?"))
            {
                _taskCompletionSource.SetResult(false);
                await showloader.Close();
                closemethodimplement();
            }
            else if (Message.Contains("Do you want to log in to the same account next time?"))
            {
                // ResponseLogut here, and PopModalAsync below, start without await, so Shell
                // navigation can begin while the logout request and the pop are still in flight.
                ResponseLogut();
                await showloader.Close();
                closemethodimplement();
                Navigation.PopModalAsync(false);
                await Shell.Current.GoToAsync("//MainPage");
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
            }
            else if (Message.Contains("New Update is available please confirm to download and update?"))
            {
                _taskCompletionSource.SetResult(false);
                await showloader.Close();
                closemethodimplement();

            }
            else if (Message.Contains("Navigating to the Insight page will pause the task timer"))
            {
                _taskCompletionSource.SetResult(false);
                await showloader.Close();
                await closemethodimplement();
            }
            else if (Message.Contains("Navigating to the Setting page will pause the task timer"))
            {
                _taskCompletionSource.SetResult(false);
                await showloader.Close();

                await closemethodimplement();
            }
            else
            {
                // Unmatched messages decline into the same logout screen as the accept fallback,
                // again without a server logout call. Here the popup is dismissed before the
                // loader is closed.
                await closemethodimplement();
                await showloader.Close();
                StateStorage.Set("IsLogout", true);
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(new MainPage());
                    });
                }
                ((MainPage)Shell.Current.CurrentPage).ShowLogoutSuccessPopup();
            }
        }
        catch (Exception ex)
        {
            // Closes the loader this handler created, then reports the error.
            await showloader.Close();
            await DisplayAlert("Error", ex.Message, "OK");
        }

    }

    /// <summary>
    /// Returns the same Task on every call. Await it after pushing the popup; it completes only in
    /// branches that set a result on it.
    /// </summary>
    public Task<bool> GetUserResponseAsync()
    {
        return _taskCompletionSource.Task;
    }






    /// <summary>
    /// Sends the stored auth token, or an empty string when none exists, together with this
    /// machine's MAC address to HandleUserLogout. Error responses are shown in a PopupPage pushed
    /// on this page's Navigation instead of being thrown, so callers carry on after a failed
    /// logout.
    /// </summary>
    public async Task ResponseLogut()
    {
        try
        {

            var sauthToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;

            var macAddress = GetMacAddress();

            var Data = new JObject
            {
               { "macAddress", macAddress },
               { "authToken", sauthToken}

            };
            var module = new AuthenticationModule();
            var response = await module.HandleUserLogout(Data);
            if (response.IsError())
            {
                var errorMessage = response.Message;
                // A message containing "Bad Request" is replaced with a generic retry text. Any
                // other server message is shown as it is. Both popups use the "Logout Failed"
                // header.
                if (errorMessage.Contains("Bad Request"))
                {
                    errorMessage = "Somthing went wrong. Please try again.";
                    var popup = new PopupPage(errorMessage, "Logout Failed");
                    await Navigation.PushModalAsync(popup);
                    return;
                }
                var serverMessagePopup = new PopupPage(errorMessage, "Logout Failed");
                await Navigation.PushModalAsync(serverMessagePopup);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from building the request or from the logout call are caught here rather
            // than propagated.
            var popup = new PopupPage(ex.Message, "Error accured");

        }

    }


    /// <summary>
    /// Runs ResponseLogut on a thread-pool thread and mirrors its outcome into tcs. Because
    /// ResponseLogut catches its own errors, the SetException path runs only if something escapes
    /// that catch.
    /// </summary>
    public Task WaitForResponseLOgoutAsync()
    {
        var tcs = new TaskCompletionSource<bool>();

        Task.Run(async () =>
        {
            try
            {

                await ResponseLogut();

                // Signal that the task has completed
                tcs.SetResult(true);
            }
            catch (Exception ex)
            {
                // If an exception occurs, set the exception to the TaskCompletionSource
                tcs.SetException(ex);
            }
        });

        // Return the Task that represents the asynchronous operation
        return tcs.Task;
    }

    /// <summary>
    /// Takes the first address DNS returns for the host name, finds the network interface that owns
    /// that unicast address, and formats the interface's bytes. For example, bytes 0A 1B 2C 3D 4E
    /// 5F become "0A-1B-2C-3D-4E-5F" from BitConverter and then "0A:1B:2C:3D:4E:5F".
    /// </summary>
    public string GetMacAddress()
    {
        try
        {
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];

            // Get the NetworkInterface associated with this IP address
            NetworkInterface networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses.Any(addr => addr.Address.Equals(ipAddress)));

            if (networkInterface == null)
            {
                // Thrown only to reach the catch below, so a missing interface produces the same
                // result as any other failure.
                throw new Exception("Network interface not found.");
            }

            // Get the physical address (MAC address) of the network interface
            PhysicalAddress macAddress = networkInterface.GetPhysicalAddress();
            return BitConverter.ToString(macAddress.GetAddressBytes()).Replace("-", ":").ToUpper();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error retrieving MAC address: " + ex.Message);
            // Any failure returns a constant string instead of throwing, so the logout request
            // still carries a macAddress value.
            return "00:00:00:00:00:00";
        }
    }


    /// <summary>
    /// Uses the same steps as Close, but errors from the fade or the pops are swallowed. Callers,
    /// including those that do not await it, never see these errors.
    /// </summary>
    public async Task closemethodimplement()
    {
        try
        {


            await PoppingOut();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync(false);
            }
            else
            {
                await Navigation.PopToRootAsync(false);
            }
        }
        catch (Exception e)
        {
        }

    }

    ////Login credentials path
    /// <summary>
    /// Get the path to the user's Document directory in which source.xml is stored
    /// </summary>
    /// <returns>path to source.xml</returns>
    public static string GetUserDocumentPath()
    {
        // Resolves to the "Dalmenix Client" folder under the user's Documents directory, ending in
        // source.xml.
        return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dalmenix Client", "source.xml");
    }

    /// <summary>
    /// Loads source.xml, or starts a new document with an Authentication root, and saves it back to
    /// the same path. The containing folder is not created here, so it must already exist for Save
    /// to succeed.
    /// </summary>
    private void WriteXmlDocument()
    {
        string xmlFilePath = GetUserDocumentPath();

        // Load or create the XML document
        XDocument document;
        if (File.Exists(xmlFilePath))
        {
            document = XDocument.Load(xmlFilePath);
        }
        else
        {
            document = new XDocument(
                new XElement("Authentication")
            );
        }

        // Access or create the <Authentication> element
        XElement authenticationElement = document.Element("Authentication");
        if (authenticationElement == null)
        {
            authenticationElement = new XElement("Authentication");
            document.Add(authenticationElement);
        }

        // Retrieve current state values
        string authToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;
        string userId = StateStorage.GetCurrentState<string>("suserId") ?? string.Empty;
        string email = StateStorage.GetCurrentState<string>("semail") ?? string.Empty;
        string deviceId = StateStorage.GetCurrentState<string>("sdeviceId") ?? string.Empty;
        string Ischecked = StateStorage.GetCurrentState<string>("Ischecked") ?? string.Empty;

        // Update XML only if all values are non-empty
        if (!string.IsNullOrEmpty(authToken) &&
           !string.IsNullOrEmpty(userId) &&
          !string.IsNullOrEmpty(deviceId) &&
           !string.IsNullOrEmpty(Ischecked))
        {
            // Email is not part of the check above, so it may be written as an empty element. When
            // the check fails, the document is still saved, either unchanged or as a new empty
            // root.
            SetElementValue(authenticationElement, "AUTH_TOKEN", authToken);
            SetElementValue(authenticationElement, "Email", email);
            SetElementValue(authenticationElement, "User_Id", userId);
            SetElementValue(authenticationElement, "Device_Id", deviceId);
            SetElementValue(authenticationElement, "Rememberme", "True");
        }

        // Save the document
        document.Save(xmlFilePath);
    }

    /// <summary>
    /// Updates the first child with the given name, or appends one when none exists. Existing
    /// duplicates beyond the first are left as they are.
    /// </summary>
    private void SetElementValue(XElement root, string elementName, string value)
    {
        XElement element = root.Element(elementName);
        if (element != null)
        {
            element.Value = value;
        }
        else
        {
            root.Add(new XElement(elementName, value));
        }
    }
    /// <summary>
    /// Does nothing when the file or its Authentication root is missing. It removes every
    /// Autheritation and Rememberme child and keeps all other entries, such as AUTH_TOKEN.
    /// </summary>
    private void RemoveAutheritationElement()
    {
        string xmlFilePath = GetUserDocumentPath();

        if (File.Exists(xmlFilePath))
        {
            // Load the XML document
            XDocument document = XDocument.Load(xmlFilePath);

            // Access the <Authentication> element
            XElement authenticationElement = document.Element("Authentication");
            if (authenticationElement != null)
            {
                // Remove the Authentication element
                foreach (XElement element in authenticationElement.Elements("Autheritation").ToList())
                {
                    // The ToList snapshot taken above means removing elements does not disturb the
                    // enumeration.
                    element.Remove();
                }
                foreach (XElement element in authenticationElement.Elements("Rememberme").ToList())
                {
                    element.Remove();
                }

                // Save the modified document back to the file
                document.Save(xmlFilePath);
            }
        }
    }

    public async void ImageButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            await PoppingOut();
            // Restarts SharedTimer after the fade and before the pop. This path sets no result, so
            // a caller awaiting GetUserResponseAsync receives none from it.
            SharedTimer.StartTimer();
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync(false);
            }
            else
            {
                await Navigation.PopToRootAsync(false);
            }
        }
        catch (Exception Ex)
        {
        }

    }

    private async void TapGestureRecognizer_Tapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        loader showloader = new loader();
        // Only pushes a new loader page modally; the popup itself stays open.
        await Navigation.PushModalAsync(showloader);
    }
    /// <summary>
    /// Closes the application.
    /// This method determines the platform and uses the appropriate method to forcefully close the application.
    /// </summary>
    public void closeApplication()
    {

        // On Windows (and Linux, where HeadlessHost stands in for it) the process exits immediately.
        // On macOS the call returns without closing anything, and every other platform throws.
        if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
        {
            Environment.Exit(0);  // Forcefully closes the application on Windows
        }
        else if (!OperatingSystem.IsMacOS())
        {
            throw new PlatformNotSupportedException("This platform is not supported for application closure.");
        }
    }


}
