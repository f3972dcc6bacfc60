/*
 * Backs a login screen: bindable input, error and dirty-flag properties raise PropertyChanged,
 * while async methods turn user input into JSON bodies for AuthenticationModule and hand back its
 * Response. Login, force login, forgot-password and logout pass the module's result through,
 * rewriting one exact not-found message into an invalid-credentials text and turning any exception
 * into an APPLICATION_ERROR response. Logout and the password change first read the session token
 * from source.xml under the user's Documents folder, located by GetUserDocumentPath. Login bodies
 * carry MAC address, IPv4 address, host and user names from GetMacAddress and GetLocalIPAddress,
 * and a successful skip-login navigates to the Dashboard route.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Path = System.IO.Path;
using Zentatec;
using System.Net.NetworkInformation;
using System.Linq;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;

namespace Dalmenix.Presentation.ViewModel
{
    public class LoginViewModelNew : INotifyPropertyChanged
    {
        private string _email;
        private string _passcode;

        private bool isEmailTxtInputDirty;
        private bool isPasswordTxtInputDirty;
        private string emailTxtInput;
        private string passwordTxtInput;
        private string passwordShowTxtInput;
        private string emailFieldErrorTxt;
        private string passwordErrorTxt;
        private readonly AppValidator appValidator = new AppValidator();

        /// <summary>
        /// Starts every text at an empty string and both dirty flags at false, so bound views read
        /// no null until a caller assigns one.
        /// </summary>
        public LoginViewModelNew()
        {
            isEmailTxtInputDirty = false;
            isPasswordTxtInputDirty = false;
            emailTxtInput = string.Empty;
            passwordTxtInput = string.Empty;
            passwordShowTxtInput = string.Empty;
            emailFieldErrorTxt = string.Empty;
            passwordErrorTxt = string.Empty;
        }

        public string EmailTxtInput
        {
            get => emailTxtInput;
            // Raises PropertyChanged on every assignment with no equality check, so assigning the
            // same text still notifies bindings; the other setters below behave the same way.
            set
            {
                emailTxtInput = value;
                OnPropertyChanged(nameof(EmailTxtInput));
            }
        }

        public string PasswordTxtInput
        {
            get => passwordTxtInput;
            set
            {
                passwordTxtInput = value;
                OnPropertyChanged(nameof(PasswordTxtInput));
            }
        }

        public string PasswordShowTxtInput
        {
            get => passwordShowTxtInput;
            set
            {
                passwordShowTxtInput = value;
                OnPropertyChanged(nameof(PasswordShowTxtInput));
            }
        }

        public string EmailFieldErrorTxt
        {
            get => emailFieldErrorTxt;
            set
            {
                emailFieldErrorTxt = value;
                OnPropertyChanged(nameof(EmailFieldErrorTxt));
            }
        }

        public string PasswordErrorTxt
        {
            get => passwordErrorTxt;
            set
            {
                passwordErrorTxt = value;
                OnPropertyChanged(nameof(PasswordErrorTxt));
            }
        }

        public bool IsEmailTxtInputDirty
        {
            get => isEmailTxtInputDirty;
            set
            {
                isEmailTxtInputDirty = value;
                OnPropertyChanged(nameof(IsEmailTxtInputDirty));
            }
        }

        public bool IsPasswordTxtInputDirty
        {
            get => isPasswordTxtInputDirty;
            set
            {
                isPasswordTxtInputDirty = value;
                OnPropertyChanged(nameof(IsPasswordTxtInputDirty));
            }
        }

        /// <summary>
        /// Sends a normal login: credentials plus machine details, with platform, OS major and
        /// minor version and isForceLogoutDevices as empty strings and the client version fixed at
        /// 3.0.1. The Response comes back as the module built it apart from the not-found rewrite;
        /// any exception, including a null response when its Message is read, becomes an
        /// APPLICATION_ERROR response carrying the exception text.
        /// </summary>
        public async Task<Response> SubmitLoginBtnAsync(string email, string passcode)
        {
            try
            {
                string macAddress = GetMacAddress();
                // Sends the whole OSVersion text, which includes platform and version numbers,
                // whereas OnSkipLogin sends only the platform name.
                string osName = Environment.OSVersion.ToString();
                string clientVersion = "3.0.1";
                string machineName = System.Net.Dns.GetHostName();
                string machineUserName = Environment.UserName;
                string ipAddress = GetLocalIPAddress(); // Ensure this is IPv4

                var body = new JObject
                {
                    { "username", email },
                    { "password", passcode },
                    { "macAddress", macAddress },
                    { "ipAddress", ipAddress }, // IPv4 address
                    { "machineName", machineName },
                    { "machineUserName", machineUserName },
                    { "platform", "" },
                    { "version", clientVersion },
                    { "osName", osName },
                    { "osVersionMajor", "" },
                    { "osVersionMinor", "" },
                    { "isForceLogoutDevices", "" }
                };

                AuthenticationModule authenticationModule = new AuthenticationModule();
                Response response = await authenticationModule.HandleUserLoginAsync(body);
                // Only this exact text is replaced; any other failure message reaches the caller
                // as the module produced it.
                if (response.Message == "HTTP Error: NotFound, Reason: Not Found")
                {
                    response.Message = "Your email or password is invalid. Please try again.";
                }

                return response;
            }
            catch (Exception ex)
            {
                return new Response(true, StatusCode.APPLICATION_ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Asks the module to log in while logging out other devices: the body holds only
        /// credentials, the MAC address and isForceLogoutDevices as the string "true", not a JSON
        /// boolean. Result and error handling match SubmitLoginBtnAsync.
        /// </summary>
        public async Task<Response> FourceLoginClick(string email, string passcode)
        {
            try
            {
                string macAddress = GetMacAddress();
                string osName = Environment.OSVersion.ToString();

                var body = new JObject
                {
                    { "username", email },
                    { "password", passcode },
                    { "macAddress", macAddress },
                    { "isForceLogoutDevices", "true" }
                };

                AuthenticationModule authenticationModule = new AuthenticationModule();
                Response response = await authenticationModule.HandleUserForceLoginAsync(body);
                if (response.Message == "HTTP Error: NotFound, Reason: Not Found")
                {
                    response.Message = "Your email or password is invalid. Please try again.";
                }

                return response;
            }
            catch (Exception ex)
            {
                return new Response(true, StatusCode.APPLICATION_ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Logs out by sending the MAC address and the stored token. When source.xml is absent the
        /// request is still sent with an empty token; a malformed file throws in XDocument.Load and
        /// becomes an APPLICATION_ERROR response.
        /// </summary>
        public async Task<Response> LogoutUser()
        {
            try
            {
                String authToken = "", rememberMe = "";
                string xmlFilePath = GetUserDocumentPath();
                if (File.Exists(xmlFilePath))
                {
                    XDocument doc = XDocument.Load(xmlFilePath);
                    IEnumerable<XElement> AutheticationNode = doc.Descendants("Authentication");
                    IEnumerable<XElement> rememberMeNode = doc.Descendants("Autheritation");

                    foreach (XElement auth in AutheticationNode)
                    {
                        // Each Authentication element overwrites authToken, so with several the
                        // last in document order wins; a missing AUTH_TOKEN child makes it null.
                        authToken = auth.Element("AUTH_TOKEN")?.Value;
                        var email = auth.Element("Email")?.Value;
                        var userId = auth.Element("User_Id")?.Value;
                        var deviceId = auth.Element("Device_Id")?.Value;

                        foreach (XElement autheritation in rememberMeNode)
                        {
                            rememberMe = autheritation.Element("Rememberme")?.Value;
                            bool rememberMeValue = !string.IsNullOrEmpty(rememberMe) && bool.TryParse(rememberMe, out _);
                        }
                    }
                }

                string macAddress = GetMacAddress();
                var body = new JObject
                {
                    { "macAddress", macAddress },
                    { "authToken", authToken }
                };

                AuthenticationModule authenticationModule = new AuthenticationModule();
                Response response = await authenticationModule.HandleUserLogout(body);
                if (response.Message == "HTTP Error: NotFound, Reason: Not Found")
                {
                    response.Message = "Your email or password is invalid. Please try again.";
                }

                return response;
            }
            catch (Exception ex)
            {
                return new Response(true, StatusCode.APPLICATION_ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Starts a forgotten-password request with only the username in the body; nothing is
        /// validated here, so an empty email goes straight to the module.
        /// </summary>
        public async Task<Response> SubmitForgetpasscode(string email)
        {
            try
            {
                var body = new JObject
                {
                    { "username", email }
                };

                AuthenticationModule authenticationModule = new AuthenticationModule();
                Response response = await authenticationModule.HandleForgetpasscode(body);
                if (response.Message == "HTTP Error: NotFound, Reason: Not Found")
                {
                    response.Message = "Your email or password is invalid. Please try again.";
                }

                return response;
            }
            catch (Exception ex)
            {
                return new Response(true, StatusCode.APPLICATION_ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Location of the saved session file, for example Documents\Dalmenix Client\source.xml
        /// under the current user's profile. The folder is not created here.
        /// </summary>
        public static string GetUserDocumentPath()
        {
            string documentPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return Path.Combine(documentPath, "Dalmenix Client", "source.xml");
        }

        /// <summary>
        /// Changes the password from the saved session: reads token, user id and device id from
        /// source.xml, validates the three passwords together with that session data, and only then
        /// calls the module. A missing file, a validation failure or a server error each stop the
        /// flow.
        /// </summary>
        public async Task<Response> HandleChangeInitialPassword(string currentPassword, string password, string confirmPassword)
        {
            try
            {
                string xmlFilePath = GetUserDocumentPath();
                if (File.Exists(xmlFilePath))
                {
                    // read user credentials from xml
                    XDocument doc = XDocument.Load(xmlFilePath);
                    IEnumerable<XElement> AutheticationNode = doc.Descendants("Authentication");

                    // These start as empty strings rather than null, so a file with no
                    // Authentication element still passes the null check below and reaches the
                    // validator with an empty user id and token.
                    string authToken = "";
                    string uId = "";
                    string deviceId = "";

                    foreach (XElement auth in AutheticationNode)
                    {
                        authToken = auth.Element("AUTH_TOKEN")?.Value;
                        var email = auth.Element("Email")?.Value;
                        uId = auth.Element("User_Id")?.Value;
                        deviceId = auth.Element("Device_Id")?.Value;
                    }

                    // Only a missing child element, which yields null, stops the request here;
                    // empty values are not rejected at this point.
                    if (authToken != null && uId != null && deviceId != null)
                    {
                        var body = new JObject
                        {
                            { "currentPassword", currentPassword },
                            { "password", password },
                            { "confirmPassword", confirmPassword },
                            { "userId", uId },
                            { "token", authToken }
                        };

                        AppValidator _appValidator = new AppValidator();
                        // Validation runs before any network call, and its error Response is
                        // returned unchanged so the caller sees the validator's message.
                        Response validationResponse = _appValidator.ValidateChangePasswordDetails(body);
                        if (validationResponse.IsError())
                        {
                            return validationResponse;
                        }

                        AuthenticationModule authenticationModule = new AuthenticationModule();
                        Response response = await authenticationModule.HandleChangepasscode(body);
                        if (response.IsError())
                        {
                            return response;
                        }
                        // On success the module's own message is replaced by this fixed text.
                        return new Response(false, StatusCode.SUCCESS, "Successfully changed password");
                    }
                }

                // Without the saved session no request is sent, so the password is not changed.
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while changing initial password");
            }
            catch (Exception ex)
            {
                // The exception text is dropped and the same generic message as the no-session
                // case is returned, so callers cannot tell the two apart.
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while changing initial password");
            }
        }

        /// <summary>
        /// Resumes a saved session without a password: sends the stored token, device id, user id
        /// and machine details, then navigates to Dashboard only when the module reports success.
        /// Nothing is returned and every exception, including the one thrown when Shell.Current is
        /// null, is swallowed, so on failure no navigation happens and the caller is not told.
        /// </summary>
        public async Task OnSkipLogin(string userId, string authToken, string deviceId)
        {
            try
            {
                string macAddress = this.GetMacAddress();
                // Platform enum name only, such as Win32NT, and this one value fills both platform
                // and osName.
                string osName = Environment.OSVersion.Platform.ToString();
                string clientVersion = "3.0.1";
                // Uses Environment.MachineName, while the normal login sends Dns.GetHostName, so
                // the two requests can carry different names for one machine.
                string machineName = Environment.MachineName;
                string machineUserName = Environment.UserName;
                string ipAddress = GetLocalIPAddress(); // Ensure this is IPv4
                // The token goes inside the body with a Bearer prefix, e.g. abc becomes "Bearer
                // abc".
                string bearerToken = $"Bearer {authToken}";

                var body = new JObject
                {
                    { "authToken", bearerToken },
                    { "deviceId", deviceId },
                    { "macAddress", macAddress },
                    { "ipAddress", ipAddress },
                    { "machineName", machineName },
                    { "machineUserName", machineUserName },
                    { "platform", osName },
                    { "version", clientVersion },
                    { "osName", osName },
                    { "osVersionMajor", "" },
                    { "clientAppVersion", clientVersion },
                    { "osVersionMinor", "" },
                    { "userId", userId }
                };

                AuthenticationModule authenticationModule = new AuthenticationModule();
                Response response = await authenticationModule.HandleSkipUserLoginAsync(body);
                // Checked after the request is sent, so the server call has already happened even
                // when navigation is impossible.
                if (Shell.Current == null)
                {
                    throw new InvalidOperationException("Shell.Current is not initialized.");
                }

                if (response.IsError())
                {
                    return;
                }
                // Navigate to dashboard
                await Shell.Current.GoToAsync("//Dashboard");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Finds the MAC of the adapter that owns the host's first resolved address: takes
        /// AddressList[0], IPv4 or IPv6 depending on resolver order, and looks for the interface
        /// with that unicast address. An empty address list, no matching adapter or a lookup error
        /// is logged to the console and the fixed fallback below is returned, so callers always get
        /// a string.
        /// </summary>
        public string GetMacAddress()
        {
            try
            {
                // Get the IP address of the machine
                var ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];

                // Find the network interface that matches the IP address
                var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses
                        .Any(addr => addr.Address.Equals(ipAddress)));

                if (networkInterface == null)
                {
                    throw new Exception("Network interface not found.");
                }

                // BitConverter gives hyphen-separated hex pairs, for example bytes 0x0A,0x1B,0x2C
                // give 0A-1B-2C, which becomes 0A:1B:2C; an adapter with no physical address
                // yields an empty string.
                return BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":").ToUpper();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error retrieving MAC address: {ex.Message}");
                return "00:00:00:00:00:00";
            }
        }

        /// <summary>
        /// Returns the first IPv4 (InterNetwork) address in the order Dns.GetHostAddresses lists
        /// them, skipping IPv6; an empty string means the host has none.
        /// </summary>
        private string GetLocalIPAddress()
        {
            try
            {
                string ipAddress = string.Empty;
                foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipAddress = ip.ToString();
                        break;
                    }
                }
                return ipAddress;
            }
            catch (Exception)
            {
                // Any DNS failure falls back to the loopback address rather than an empty string.
                return "127.0.0.1";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed, though every
        /// setter here passes nameof explicitly; the null-conditional call means raising with no
        /// subscribers does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
