/*
 * Logs a user in through one of three server login calls (normal, skip and force), copies the
 * returned token, user, company and company-configuration data into StateStorage, and saves them
 * to an XML file in the user's documents folder. Each login handler follows the same path. It
 * calls ApiService and turns an error reply's JSON into a Response. It then reads data.token and
 * data.user, fetches the company record and builds its configuration through
 * InitCompanyConfiguration. When the user has a company, it writes the XML. When the success reply
 * has no message, it starts the app's background service, records a START work status log and
 * reports the user online. Logout runs the reverse order, and the parameterless XML writer reads
 * back the sauthToken, suserId, semail and sdeviceId keys that the other writers put in
 * StateStorage, so it depends on one of them having run first. The password reset and change
 * handlers only forward to ApiService and pass its reply on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Maui.Storage;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zentatec.Models;
using TimeZoneConverter;


namespace Zentatec
{
    /**
     * This module contains functionality related to handling user authentication and company configuration.
     */
    public class AuthenticationModule
    {
        /// <summary>
        /// Static, so this one count is shared by every AuthenticationModule instance in the
        /// process; it starts at zero.
        /// </summary>
        private static int _loginCallCount = 0;
        /// <summary>
        /// Static flag shared across all instances, initialised to false.
        /// </summary>
        private static bool _isLoginProcessing = false;
        /// <summary>
        /// Static readonly object shared by all instances, for use with lock statements.
        /// </summary>
        private static readonly object _loginLock = new object();
        /*
         * Perform user login.
         *
         * @param {Object} loginDetails - an associative array containing user login details.
         */
        public async Task<Response> HandleUserLoginAsync(JObject loginDetails)
        {
            // Every exception from validation through status reporting lands in the catch below,
            // which replaces it with APPLICATION_ERROR and a generic message, so the
            // InvalidOperationException texts thrown here never reach the caller.
            try
            {
                // Validate login details
                AppValidator validator = new AppValidator();
                // AppValidator checks the login input before any network call is made.
                Response loginDetailsValidationResults = validator.ValidateLoginDetails(loginDetails);
                // A failed validation is returned unchanged, with the validator's own status and
                // message, and the login API is never called.
                if (loginDetailsValidationResults.IsError() || loginDetailsValidationResults.IsError())
                {
                    Console.WriteLine("Error: " + loginDetailsValidationResults.Message);
                    return loginDetailsValidationResults;
                }
                // This one ApiService instance is reused for the login call, the company fetch and
                // the configuration fetch below.
                ApiService httpRequestCaller = new ApiService();

                // Call user login API
                Response apiResponse = await httpRequestCaller.CallUserLogin(loginDetails);
                // On an error reply, Message is expected to hold the server's JSON body. Parse
                // throws on non-JSON text, and GetProperty throws when error, status, message or
                // data is missing; both end in the catch.
                if (apiResponse.IsError())
                {
                    Console.WriteLine("Error: " + apiResponse.Message);
                    using (JsonDocument document = JsonDocument.Parse(apiResponse.Message))
                    {
                        JsonElement root = document.RootElement;
                        bool error = root.GetProperty("error").GetBoolean();
                        // The integer status is cast straight into StatusCode. For example, a body
                        // with "status": 401 gives (StatusCode)401, whether or not the enum names
                        // that value.
                        StatusCode statusCode = (StatusCode)root.GetProperty("status").GetInt32();
                        string message = root.GetProperty("message").GetString();
                        JsonElement data = root.GetProperty("data");
                        return new Response(error, statusCode, message, data);
                    }
                }

                // Extract data from API response
                JToken jsonObject = JToken.Parse(apiResponse.Data.ToString());
                string? userAuthToken = jsonObject["data"]?["token"]?.ToString();
                // A reply without data.token aborts the login through the catch, before anything
                // is stored.
                if (userAuthToken == null)
                {
                    throw new InvalidOperationException("Token not found in response data.");
                }

                List<AppData> _list = new List<AppData>();
                AppData _authToken = new AppData("AUTH_TOKEN", userAuthToken);
                _list.Add(_authToken);
                // AUTH_TOKEN is stored before the user data is checked, so a later failure leaves
                // this token in StateStorage.
                StateStorage.Set("AUTH_TOKEN", userAuthToken);

                // Parse user object from JSON
                JToken? userData = jsonObject["data"]?["user"];
                // Missing name parts become empty strings, and Trim removes the spare space. For
                // example, firstName "Ana" with no lastName gives "Ana ", which trims to "Ana".
                // With both missing the result is "".
                string fullname = (userData["firstName"]?.ToString() + " " + userData["lastName"]?.ToString()).Trim();
                StateStorage.Set("username", fullname);

                JToken? userdevice = jsonObject["data"]?["user"]?["device"];

                string? isnewusers = jsonObject["data"]?["user"]?["isClientActive"].ToString();
                string? isClientActive = jsonObject["data"]?["user"]?["isClientActive"].ToString();
                // isNewUser is derived from isClientActive. A JSON true becomes the text "True",
                // which bool.TryParse accepts (the check ignores case), so the flag is true.
                // "False", "" or any other text yields false.
                bool isnewuser = !string.IsNullOrEmpty(isnewusers) && bool.TryParse(isnewusers, out bool userStatus) && userStatus;
                StateStorage.Set("isNewUser", isnewuser);
                // IS_CLIENT_ACTIVE keeps the raw text of the field, not the parsed boolean stored
                // under isNewUser.
                StateStorage.Set("IS_CLIENT_ACTIVE", isClientActive);
                
                string? isallowofflineTasks = jsonObject["data"]?["user"]?["isAllowOfflineTask"].ToString();
                // IS_ALLOW_OFFLINE_TASK is likewise stored as raw text, for example "True" or
                // "False", and is not converted to a bool.
                StateStorage.Set("IS_ALLOW_OFFLINE_TASK", isallowofflineTasks);

                if (userData == null)
                {
                    throw new InvalidOperationException("User data not found in response data.");
                }

                // Extract user details
                var userId = userData["id"]?.ToString();
                var email = userData["email"]?.ToString();
                // USER_ID is written before the empty checks below, so an empty id is still stored
                // when the login then fails.
                StateStorage.Set("USER_ID", userId);
                // The device id comes from data.user.device.loggedInDevice.deviceId. It can be
                // null, and a null is carried on into the session and the XML.
                string? device = userdevice["loggedInDevice"]?["deviceId"]?.ToString();
                // An empty user id or email aborts the login through the catch, after the earlier
                // StateStorage keys have already been set.
                if (string.IsNullOrEmpty(userId))
                {
                    throw new InvalidOperationException("User ID is null or empty.");
                }

                if (string.IsNullOrEmpty(email))
                {
                    throw new InvalidOperationException("Email is null or empty.");
                }

                // Construct USER_SESSION array
                UserSession? userSession = userData.ToObject<UserSession>();
                if (userSession == null) {
                    throw new InvalidOperationException("Error Passing user Session data");
                }
                userSession.DeviceId = device;
                // USER_SESSION is stored as an AppData wrapper around the session's JSON text, not
                // as the UserSession object.
                AppData _userSession = new AppData("USER_SESSION", JsonConvert.SerializeObject(userSession));
                StateStorage.Set("USER_SESSION", _userSession);

                // Extract company settings
                JToken? companyData = userData["company"];
                // Everything company-related, including the XML file, is skipped when
                // data.user.company is absent. In that case no company keys are set and the flow
                // continues to the message check.
                if (companyData != null)
                {
                    // The company embedded in the login reply supplies COMPANY_SETTINGS and the
                    // shift and working-hours keys. The separately fetched record below supplies
                    // USER_COMPANY_INSTANCE and the timezone.
                    Company? companySettings = companyData.ToObject<Company>();
                    AppData _companySettings = new AppData("COMPANY_SETTINGS", JsonConvert.SerializeObject(companySettings));
                    StateStorage.Set("COMPANY_SETTINGS", _companySettings);

                    // Set default times for the machine
                    string defalutShiftIn = companySettings.StartShift.ToString();
                    // Shift times and minimum working hours are stored as ToString text, so their
                    // format follows the Company property types.
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_IN", defalutShiftIn);
                    string defalutShiftOut = companySettings.EndShift.ToString();
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_OUT", defalutShiftOut);
                    string? minWorkingHours = companySettings?.MinWorkingHours.ToString();
                    StateStorage.Set("MIN_WORKING_HOURS", minWorkingHours);

                    // Fetch company instance from API
                    Response companyResponse = await httpRequestCaller.callGetCompany(userSession.CompanyId);
                    if (companyResponse.IsError())
                    {
                        return companyResponse;
                    }
                    // The company record sits under data in the reply, so a reply without data is
                    // treated as a failure.
                    JToken? companyObject = JObject.Parse(companyResponse.Data.ToString())["data"];
                    if (companyObject == null)
                    {
                        throw new InvalidOperationException("Company object not found in API response data");
                    }
                    Company? companyInstance = companyObject.ToObject<Company>();
                    AppData _companyInstance = new AppData("USER_COMPANY_INSTANCE", JsonConvert.SerializeObject(companyInstance));
                    StateStorage.Set("USER_COMPANY_INSTANCE", _companyInstance);

                    // Init Company Configuration
                    CompanyConfiguration? companyConfigurationInstance = await InitCompanyConfiguration(companyInstance,httpRequestCaller);
                    // With ReferenceLoopHandling.Ignore, a property that points back to an object
                    // already being serialized is left out. Under the default setting, the
                    // serializer would throw instead.
                    var settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore // Ignore circular references
                    };
                    var companyConfigurationJson = JsonConvert.SerializeObject(companyConfigurationInstance, settings);
                    AppData _companyConfiguration = new AppData("COMPANY_CONFIGURATION", companyConfigurationJson);
                    StateStorage.Set("COMPANY_CONFIGURATION", _companyConfiguration);

                    // COMPANY_TIMEZONE comes from the fetched company record, not from the
                    // settings embedded in the login reply.
                    var timezone = companyInstance.Timezone;
                    StateStorage.Set("COMPANY_TIMEZONE", timezone);
                    
                    string userTimeZone = TimeZoneInfo.Local.Id;
                    // The local Windows time-zone id is mapped to its IANA name for the world
                    // region "001". For example, "Eastern Standard Time" becomes
                    // "America/New_York". An id the library does not recognise as Windows makes it
                    // throw, which ends in the catch.
                    userTimeZone = TimeZoneConverter.TZConvert.WindowsToIana(userTimeZone, "001");
                    // After this key is set, the eight-argument writer rebuilds the XML file from
                    // scratch, so any earlier Rememberme element disappears on a normal login.
                    StateStorage.Set("USER_TIMEZONE", userTimeZone);

                    // Write XML document
                    WriteXmlDocument(userAuthToken, email, userId, device, JsonConvert.SerializeObject(userSession), 
                        JsonConvert.SerializeObject(companySettings), JsonConvert.SerializeObject(companyInstance), 
                        JsonConvert.SerializeObject(companyConfigurationInstance));
                
                }
                // A success reply with a non-empty message is returned here as is. In that case,
                // the background service, the work status log and the online status below are not
                // run.
                if (!string.IsNullOrEmpty(apiResponse.Message))
                {
                    return apiResponse;
                }

                // The current instant in whole UTC seconds since the Unix epoch. It is not rounded
                // to a day.
                long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                WorkStatusLog.LogWorkStatus status = WorkStatusLog.LogWorkStatus.START;
                // START Background Service
                App app = (App)App.Current;
                // App.Current is cast to App, and the cast throws if it is some other Application
                // type. When Current is null, the ?. call skips starting the service.
                app?.startBackgroundSerivece();
                // END Background Service

                BreakReason? breakReason = null;

                // AddWorkStatusLog
                Response isRecorded = await WorkStatusUtility.RecordWorkStatusLogAsync(today, status, breakReason);
                // By the time a failed work-status record is reported as NETWORK_ERROR, the
                // background service has already been started.
                if (isRecorded.IsError())
                    return new Response(true,StatusCode.NETWORK_ERROR,"Error occurred while login");
                ApiService httpService = new ApiService();
                // The result of the online status call is not inspected, so the login still
                // reports success if that call returns an error.
                await httpService.sendUserStatus(userId,"online");
                return new Response(false, StatusCode.SUCCESS, "User login successful");
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }

        /**
         * Writes user authentication details to an XML document.
         *
         * @param string $userAuthToken   User authentication token.
         * @param string $email           User email address.
         * @param string $user            User ID.
         * @param string $device          Device ID.
         */
        private void WriteXmlDocument(string userAuthToken, string email, string user, string device, string userSession, 
            string companySettings, string userCompanyInstance, string userCompanyConfiguration)
        {
            // Four values are mirrored into the s-prefixed StateStorage keys that the
            // parameterless WriteXmlDocument reads back later, for example at logout.
            StateStorage.Set("sauthToken", userAuthToken);
            StateStorage.Set("suserId", user);
            StateStorage.Set("semail", email);
            StateStorage.Set("sdeviceId", device);
            // The machine details are a JSON string built by machineDetails and stored as the text
            // of one element.
            string machineDetails = this.machineDetails();
            // The new document has an Authentication root with nine child elements and no
            // Rememberme element. A null argument, such as a missing device id, produces an empty
            // element.
            XDocument xdoc = new XDocument(
                new XElement("Authentication",
                    new XElement("AUTH_TOKEN",userAuthToken),
                    new XElement("Email",email),
                    new XElement("User_Id",user),
                    new XElement("Device_Id",device),
                    new XElement("USER_SESSION",userSession),
                    new XElement("COMPANY_SETTINGS",companySettings),
                    new XElement("USER_COMPANY_INSTANCE",userCompanyInstance),
                    new XElement("COMPANY_CONFIGURATION",userCompanyConfiguration),
                    new XElement("LOGGED_IN_DEVICE_SETTINGS",machineDetails)
                )
            );
            string userDocumentPath = GetUserDocumentPath();
            // Saving replaces any existing file at the path, so values from earlier runs are lost.
            xdoc.Save(userDocumentPath);
        }
        /// <summary>
        /// Like WriteXmlDocument, but this version keeps the existing file. It loads the file,
        /// updates or adds each element in place, and sets Rememberme to "True". Elements it does
        /// not name are kept.
        /// </summary>
        private void WriteXmlDocumentRemined(string userAuthToken, string email, string user, string device, string userSession,
            string companySettings, string userCompanyInstance, string userCompanyConfiguration)
        {
            StateStorage.Set("sauthToken", userAuthToken);
            StateStorage.Set("suserId", user);
            StateStorage.Set("semail", email);
            StateStorage.Set("sdeviceId", device);
            string userDocumentPath = GetUserDocumentPath();
            string machineDetails = this.machineDetails();

            XDocument xdoc;
            // An existing file is loaded and edited in place. Malformed XML makes Load throw, and
            // that exception reaches the calling login's catch.
            if (File.Exists(userDocumentPath))
            {
                xdoc = XDocument.Load(userDocumentPath);
            }
            else
            {
                xdoc = new XDocument(
                    new XElement("Authentication")
                );
            }

            // The null branch runs only when a loaded file has a root with another name. An
            // XDocument can hold only one root element, so adding a second one throws.
            XElement authElement = xdoc.Element("Authentication");
            if (authElement == null)
            {
                authElement = new XElement("Authentication");
                xdoc.Add(authElement);
            }

            // Update or add elements
            SetElementValue(authElement, "AUTH_TOKEN", userAuthToken);
            SetElementValue(authElement, "Email", email);
            SetElementValue(authElement, "User_Id", user);
            SetElementValue(authElement, "Device_Id", device);
            // The Rememberme element with the text "True" is written only by this writer and the
            // parameterless one.
            SetElementValue(authElement, "Rememberme", "True");
            SetElementValue(authElement, "USER_SESSION", userSession);
            SetElementValue(authElement, "COMPANY_SETTINGS", companySettings);
            SetElementValue(authElement, "USER_COMPANY_INSTANCE", userCompanyInstance);
            SetElementValue(authElement, "COMPANY_CONFIGURATION", userCompanyConfiguration);
            SetElementValue(authElement, "LOGGED_IN_DEVICE_SETTINGS", machineDetails);

            xdoc.Save(userDocumentPath);
        }

        /// <summary>
        /// Only the first direct child with the given name is updated, and deeper or duplicate
        /// elements are left alone. Setting Value replaces all of the element's content with text.
        /// A null value throws when the element already exists, but gives an empty element when it
        /// has to be added.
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

        /**
         * Retrieves the path to the user document.
         *
         * @return string The path of user document path.
         */
        public static string GetUserDocumentPath()
        {
            // The folder is a fixed subfolder of the user's MyDocuments directory.
            string myDocuments = Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
    "Dalmenix Client"
);;
            // The file name is fixed, so every writer and reader in this class shares one file.
            string userDocumentPath = Path.Combine(myDocuments, "source.xml");
            // The folder is created when missing, so the parent directory always exists on return.
            // The file itself may still not exist, which is why the loading writers check
            // File.Exists.
            if(!Directory.Exists(myDocuments))
            {
                Directory.CreateDirectory(myDocuments);
            }
            return userDocumentPath;
        }

        /*
         * Handles the login request.
         *
         * @param {Request} request - an associative array containing the sign-in credentials.
         */
        public async Task<Response> HandleSkipUserLoginAsync(JObject inputData)
        {
            // The same flow as HandleUserLoginAsync, except that input validation is skipped,
            // isNewUser is not set, and the XML step depends on the Ischecked flag.
            try
            {
                // Call user login API
                ApiService httpRequestCaller = new ApiService();
                // The skip-login endpoint takes the input object unchanged. Its error replies are
                // unpacked the same way as a normal login.
                Response apiResponse = await httpRequestCaller.CallUserSkipLogin(inputData);
                if (apiResponse.IsError())
                {
                    Console.WriteLine("Error: " + apiResponse.Message);
                    using (JsonDocument document = JsonDocument.Parse(apiResponse.Message))
                    {
                        JsonElement root = document.RootElement;
                        bool error = root.GetProperty("error").GetBoolean();
                        StatusCode statusCode = (StatusCode)root.GetProperty("status").GetInt32();
                        string message = root.GetProperty("message").GetString();
                        JsonElement data = root.GetProperty("data");
                        return new Response(error, statusCode, message, data);
                    }
                }

                // Extract data from API response
                JToken jsonObject = JToken.Parse(apiResponse.Data.ToString());
                // The token and user are read from the same data.token and data.user paths as the
                // normal login.
                string? userAuthToken = jsonObject["data"]?["token"]?.ToString();
                if (userAuthToken == null)
                {
                    throw new InvalidOperationException("Token not found in response data.");
                }

                List<AppData> _list = new List<AppData>();
                AppData _authToken = new AppData("AUTH_TOKEN", userAuthToken);
                _list.Add(_authToken);
                StateStorage.Set("AUTH_TOKEN", userAuthToken);

                // Parse user object from JSON
                JToken? userData = jsonObject["data"]?["user"];
                string fullname = (userData["firstName"]?.ToString() + " " + userData["lastName"]?.ToString()).Trim();
                // The display name is built and trimmed the same way as in HandleUserLoginAsync.
                StateStorage.Set("username", fullname);
                JToken? userdevice = jsonObject["data"]?["user"]?["device"];

                if (userData == null)
                {
                    throw new InvalidOperationException("User data not found in response data.");
                }

                // Extract user details
                var userId = userData["id"]?.ToString();
                var email = userData["email"]?.ToString();

                // USER_ID is stored before the empty checks, so a failed login can leave an empty
                // id in StateStorage.
                StateStorage.Set("USER_ID", userId);
                string? device = userdevice["loggedInDevice"]?["deviceId"]?.ToString();

                if (string.IsNullOrEmpty(userId))
                {
                    throw new InvalidOperationException("User ID is null or empty.");
                }

                if (string.IsNullOrEmpty(email))
                {
                    throw new InvalidOperationException("Email is null or empty.");
                }
                // Ischecked is read from StateStorage, where a missing or unreadable value counts
                // as false. The flag decides which XML writer runs further down.
                bool Ischecked = StateStorage.GetCurrentStateAsBool("Ischecked") ?? false;
                
                var isClientActive = jsonObject["data"]?["user"]?["isClientActive"].ToString();
                // Both flags are stored as the raw text of the JSON values, for example "True",
                // and not as booleans.
                StateStorage.Set("IS_CLIENT_ACTIVE", isClientActive);
                var isallowofflineTask = jsonObject["data"]?["user"]?["isAllowOfflineTask"].ToString();
                StateStorage.Set("IS_ALLOW_OFFLINE_TASK", isallowofflineTask);
                // Construct USER_SESSION array
                UserSession? userSession = userData.ToObject<UserSession>();
                if (userSession == null) { 
                    throw new InvalidOperationException("Error Passing user Session data");
                }
                // The nested device id replaces whatever DeviceId came from mapping the user
                // object.
                userSession.DeviceId = device;
                AppData _userSession = new AppData("USER_SESSION", JsonConvert.SerializeObject(userSession));
                StateStorage.Set("USER_SESSION", _userSession);

                // Extract company settings
                JToken? companyData = userData["company"];
                if (companyData != null)
                {

                    Company? companySettings = companyData.ToObject<Company>();
                    AppData _companySettings = new AppData("COMPANY_SETTINGS", JsonConvert.SerializeObject(companySettings));
                    StateStorage.Set("COMPANY_SETTINGS", _companySettings);

                    // Set default times for the machine
                    string defalutShiftIn = companySettings.StartShift.ToString();
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_IN", defalutShiftIn);
                    string defalutShiftOut = companySettings.EndShift.ToString();
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_OUT", defalutShiftOut);
                    string? minWorkingHours = companySettings?.MinWorkingHours.ToString();
                    StateStorage.Set("MIN_WORKING_HOURS", minWorkingHours);

                    // Fetch company instance from API
                    Response companyResponse = await httpRequestCaller.callGetCompany(userSession.CompanyId);
                    if (companyResponse.IsError())
                    {
                        return companyResponse;
                    }
                    JToken? companyObject = JObject.Parse(companyResponse.Data.ToString())["data"];
                    if (companyObject == null)
                    {
                        throw new InvalidOperationException("Company object not found in API response data");
                    }
                    Company? companyInstance = companyObject.ToObject<Company>();
                    AppData _companyInstance = new AppData("USER_COMPANY_INSTANCE", JsonConvert.SerializeObject(companyInstance));
                    StateStorage.Set("USER_COMPANY_INSTANCE", _companyInstance);

                    // Init Company Configuration
                    CompanyConfiguration? companyConfigurationInstance = await InitCompanyConfiguration(companyInstance,httpRequestCaller);
                    var settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore // Ignore circular references
                    };
                    var companyConfigurationJson = JsonConvert.SerializeObject(companyConfigurationInstance, settings);
                    AppData _companyConfiguration = new AppData("COMPANY_CONFIGURATION", companyConfigurationJson);
                    StateStorage.Set("COMPANY_CONFIGURATION", _companyConfiguration);
                    var timezone = companyInstance.Timezone;
                    // The timezone comes from the fetched company instance.
                    StateStorage.Set("COMPANY_TIMEZONE", timezone);


                    string userTimeZone = TimeZoneInfo.Local.Id;
                    userTimeZone = TimeZoneConverter.TZConvert.WindowsToIana(userTimeZone, "001");
                    StateStorage.Set("USER_TIMEZONE", userTimeZone);
                    // When Ischecked is true, the merging writer updates the file and adds
                    // Rememberme, and the parameterless writer runs a second pass from
                    // StateStorage. When it is false, the file is overwritten without Rememberme.
                    if (Ischecked)
                    {
                        WriteXmlDocumentRemined(userAuthToken, email, userId, device, JsonConvert.SerializeObject(userSession), 
                        JsonConvert.SerializeObject(companySettings), JsonConvert.SerializeObject(companyInstance), 
                        JsonConvert.SerializeObject(companyConfigurationInstance));
                        // This second pass only writes anything when sauthToken, suserId,
                        // sdeviceId and Ischecked are all non-empty in StateStorage.
                        WriteXmlDocument();
                    } else
                    {
                        // When Ischecked is false, the file is fully rewritten, which drops any
                        // Rememberme element saved by an earlier checked login.
                        WriteXmlDocument(userAuthToken, email, userId, device, JsonConvert.SerializeObject(userSession), 
                        JsonConvert.SerializeObject(companySettings), JsonConvert.SerializeObject(companyInstance), 
                        JsonConvert.SerializeObject(companyConfigurationInstance));
                    }
                    
                }
                // A non-empty success message returns early, skipping the background service, the
                // work log and the online status.
                if (!string.IsNullOrEmpty(apiResponse.Message))
                {
                    return apiResponse;
                }
                long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                WorkStatusLog.LogWorkStatus status = WorkStatusLog.LogWorkStatus.START;

                // START Background Service
                App app = (App)App.Current;
                // The background service is started before the work status is recorded, so it is
                // running even when that record fails.
                app?.startBackgroundSerivece();
                // END Background Service

                BreakReason breakReason = null;

                // AddWorkStatusLog
                Response isRecorded = await WorkStatusUtility.RecordWorkStatusLogAsync(today, status, breakReason);
                // Only a failed work-status record turns this login into an error. The online
                // status result below is not checked.
                if (isRecorded.IsError())
                    return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while login");
                ApiService httpService = new ApiService();
                await httpService.sendUserStatus(userId,"online");
                return new Response(false, StatusCode.SUCCESS, "User login successful");
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }
        /// <summary>
        /// Rebuilds the remember-me entries from StateStorage instead of from parameters. Logout
        /// calls it, and so do the two login handlers after the merging writer.
        /// </summary>
        private void WriteXmlDocument()
        {
            string userDocumentPath = GetUserDocumentPath();

            XDocument xdoc;
            if (File.Exists(userDocumentPath))
            {
                // Any existing file is loaded so that elements this method does not touch are
                // kept.
                xdoc = XDocument.Load(userDocumentPath);
            }
            else
            {
                xdoc = new XDocument(
                    new XElement("Authentication")
                );
            }

            XElement authElement = xdoc.Element("Authentication");
            if (authElement == null)
            {
                authElement = new XElement("Authentication");
                xdoc.Add(authElement);
            }

            // Retrieve values from StateStorage
            string machineDetails = this.machineDetails();
            string userAuthToken = StateStorage.GetCurrentState<string>("sauthToken") ?? string.Empty;
            string user = StateStorage.GetCurrentState<string>("suserId") ?? string.Empty;
            string email = StateStorage.GetCurrentState<string>("semail") ?? string.Empty;
            string device = StateStorage.GetCurrentState<string>("sdeviceId") ?? string.Empty;
            // Ischecked is read here as a string, so any non-empty stored text meets the
            // condition. The login handlers read the same key as a bool.
            string Ischecked = StateStorage.GetCurrentState<string>("Ischecked") ?? string.Empty;
            string userSession = StateStorage.GetCurrentState<string>("USER_SESSION") ?? string.Empty;
            string companySettings = StateStorage.GetCurrentState<string>("COMPANY_SETTINGS") ?? string.Empty;
            string userCompanyInstance = StateStorage.GetCurrentState<string>("USER_COMPANY_INSTANCE") ?? string.Empty;
            // A missing key becomes an empty string rather than null, so the checks below only
            // have to test for emptiness.
            string userCompanyConfiguration = StateStorage.GetCurrentState<string>("COMPANY_CONFIGURATION") ?? string.Empty;

            // Check if user data and Ischecked have values
            if (!string.IsNullOrEmpty(userAuthToken) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(device) && !string.IsNullOrEmpty(Ischecked))
            {
                // Email is not part of the condition, so an empty email can still be written when
                // the other four values are present.
                SetElementValue(authElement, "AUTH_TOKEN", userAuthToken);
                SetElementValue(authElement, "Email", email);
                SetElementValue(authElement, "User_Id", user);
                SetElementValue(authElement, "Device_Id", device);
                SetElementValue(authElement, "Rememberme", "True");
                SetElementValue(authElement, "USER_SESSION", userSession);
                SetElementValue(authElement, "COMPANY_SETTINGS", companySettings);
                SetElementValue(authElement, "USER_COMPANY_INSTANCE", userCompanyInstance);
                SetElementValue(authElement, "COMPANY_CONFIGURATION", userCompanyConfiguration); SetElementValue(authElement, "LOGGED_IN_DEVICE_SETTINGS", machineDetails);
            }

            // The file is saved in every case. When the condition fails, an existing file is
            // rewritten unchanged, and a missing one is created with an empty Authentication root.
            xdoc.Save(userDocumentPath);
        }


        /// <summary>
        /// Forwards the input to the forgot-password request and passes its error or message
        /// straight back.
        /// </summary>
        public async Task<Response> HandleForgetpasscode(JObject inputdatas)
        {
            try
            {
                // No input validation is done here; the JObject goes to ApiService as it is.
                ApiService httpRequestCaller = new ApiService();

                Response forgetPasswordReq = await httpRequestCaller.CallForgetPasswordRequest(inputdatas);
                // An error reply is returned unchanged, without the JSON unpacking used by the
                // login handlers.
                if (forgetPasswordReq.IsError())
                {
                    return forgetPasswordReq;
                }

                // Extract data from API response
                JToken.Parse(forgetPasswordReq.Data.ToString());
                // The Data parse above keeps no result. Its only effect is that non-JSON Data
                // throws into the catch. A non-empty server message is returned as is; otherwise a
                // fixed success Response is built.
                if (!string.IsNullOrEmpty(forgetPasswordReq.Message))
                {
                    return forgetPasswordReq;
                }
                return new Response(false, StatusCode.SUCCESS, "User login successful");
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }

        /// <summary>
        /// Forwards the input to the change-password request and passes its error or message
        /// straight back.
        /// </summary>
        public async Task<Response> HandleChangepasscode(JObject inputdatas)
        {
            try
            {
                ApiService httpRequestCaller = new ApiService();

                Response changePasswordResponse = await httpRequestCaller.CallUserChangePassword(inputdatas);
                // An error reply from the change-password call is returned exactly as ApiService
                // produced it.
                if (changePasswordResponse.IsError())
                {
                    return changePasswordResponse;
                }

                // Extract data from API response
                JToken.Parse(changePasswordResponse.Data.ToString());
                // As in HandleForgetpasscode, the Data parse above only checks that Data is valid
                // JSON. A non-empty message wins over the fixed success text.
                if (!string.IsNullOrEmpty(changePasswordResponse.Message))
                {
                    return changePasswordResponse;
                }
                return new Response(false, StatusCode.SUCCESS, "Password has been reset successfully.");
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }



        /// <summary>
        /// Fetches the configuration that the company's ConfigurationId points to and maps its data
        /// object, field by field, onto a CompanyConfiguration. Failures are thrown, not returned.
        /// </summary>
        public async Task<CompanyConfiguration> InitCompanyConfiguration(Company company, ApiService httpRequestCaller)
        {
            // Both ids come from the fetched company record; if either is null, it is passed to
            // the request as null.
            string companyId = company.Id;
            string configurationId = company.ConfigurationId;

            Response companyConfigurationsRequest = await httpRequestCaller.callGetCompanyConfigurations(companyId, configurationId);

            if (companyConfigurationsRequest.IsError())
            {
                // An error reply becomes a plain Exception carrying the reply message, which the
                // login handlers turn into APPLICATION_ERROR.
                throw new Exception(companyConfigurationsRequest.Message);
            }
            // The reply text is parsed into a JObject, and the configuration is expected under its
            // data property.
            JObject companyConfigurationRequestResult = JsonConvert.DeserializeObject<JObject>(companyConfigurationsRequest.Data.ToString());
            JToken? dataToken = companyConfigurationRequestResult["data"];

            if (dataToken == null)
            {
                throw new InvalidOperationException("Data token not found in response data");
            }
            
            // Integer flags become true only for the value 1, and a missing or other value gives
            // false. Missing numbers become 0. For example,
            // {"appIdleTime":300,"IsScreenCapturing":1} maps to AppIdleTime 300 and
            // IsScreenCapturing true, with every other flag false and every other number 0. Key
            // lookups are case-sensitive, so IsScreenCapturing must keep its capital I. A
            // non-numeric value makes ToObject throw. BreakReasons stays null when absent.
            return new CompanyConfiguration
        {
            Id = dataToken["id"]?.ToString(),
            AppIdleTime = dataToken["appIdleTime"]?.ToObject<int>() ?? 0,
            IsScreenCapturing = dataToken["IsScreenCapturing"]?.ToObject<int>() == 1,
            NumberOfScreenShotsPerHour = dataToken["screenShotsPerHour"]?.ToObject<int>() ?? 0,
            IsTrackWithinShift = dataToken["isTrackWithinShift"]?.ToObject<int>() == 1,
            AllowUsersToAddBreakReasons = dataToken["allowUsersToAddBreakReasons"]?.ToObject<int>() == 1,
            BreakReasons = dataToken["breakReasons"]?.ToObject<List<BreakReason>>(),
            AllowNotification = dataToken["allowNotification"]?.ToObject<int>() == 1,
            CreatedAt = dataToken["createdAt"]?.ToObject<long>() ?? 0,
            UpdatedAt = dataToken["updatedAt"]?.ToObject<long>() ?? 0,
            ActiveSilentTracking = dataToken["activeSilentTracking"]?.ToObject<int>() == 1,
            IdleGracePeriod = dataToken["idleGracePeriod"]?.ToObject<int>() ?? 0
        };
        }

        /// <summary>
        /// The same flow as HandleSkipUserLoginAsync, but through the force-login endpoint. Like
        /// the normal login, it also sets isNewUser.
        /// </summary>
        public async Task<Response> HandleUserForceLoginAsync(JObject loginDetails)
        {
            try
            {
                ApiService httpRequestCaller = new ApiService();

                // Call user login API
                Response apiResponse = await httpRequestCaller.CallForceUserLogin(loginDetails);
                // Error replies from the force-login call are unpacked from Message the same way
                // as the other logins.
                if (apiResponse.IsError())
                {
                    Console.WriteLine("Error: " + apiResponse.Message);
                    using (JsonDocument document = JsonDocument.Parse(apiResponse.Message))
                    {
                        JsonElement root = document.RootElement;
                        bool error = root.GetProperty("error").GetBoolean();
                        StatusCode statusCode = (StatusCode)root.GetProperty("status").GetInt32();
                        string message = root.GetProperty("message").GetString();
                        JsonElement data = root.GetProperty("data");
                        return new Response(error, statusCode, message, data);
                    }
                }

                // Extract data from API response
                JToken jsonObject = JToken.Parse(apiResponse.Data.ToString());
                string? userAuthToken = jsonObject["data"]?["token"]?.ToString();
                if (userAuthToken == null)
                {
                    throw new InvalidOperationException("Token not found in response data.");
                }
                // sauthToken is set here, earlier than in the other logins, so it already holds
                // the new token even if a later step fails.
                StateStorage.Set("sauthToken", userAuthToken);
                List<AppData> _list = new List<AppData>();
                AppData _authToken = new AppData("AUTH_TOKEN", userAuthToken);
                _list.Add(_authToken);
                StateStorage.Set("AUTH_TOKEN", userAuthToken);
                // Parse user object from JSON
                JToken? userData = jsonObject["data"]?["user"];
                string fullname = (userData["firstName"]?.ToString() + " " + userData["lastName"]?.ToString()).Trim();
                StateStorage.Set("username", fullname);
                JToken? userdevice = jsonObject["data"]?["user"]?["device"];
                string? isnewusers = jsonObject["data"]?["user"]?["isClientActive"].ToString();
                string? isClientActive = jsonObject["data"]?["user"]?["isClientActive"].ToString();
                

                // isNewUser is derived from isClientActive: "True", in any letter case, gives
                // true, and anything else gives false.
                bool isnewuser = !string.IsNullOrEmpty(isnewusers) && bool.TryParse(isnewusers, out bool userStatus) && userStatus;
                StateStorage.Set("isNewUser", isnewuser);
                StateStorage.Set("IS_CLIENT_ACTIVE", isClientActive);
                string? isallowofflineTasks = jsonObject["data"]?["user"]?["isAllowOfflineTask"].ToString();
                StateStorage.Set("IS_ALLOW_OFFLINE_TASK", isallowofflineTasks);
                if (userData == null)
                {
                    throw new InvalidOperationException("User data not found in response data.");
                }

                // Extract user details
                var userId = userData["id"]?.ToString();
                var email = userData["email"]?.ToString();

                // USER_ID is stored before it is checked for emptiness.
                StateStorage.Set("USER_ID", userId);

                // Retrieving Device ID
                string? device = userdevice["loggedInDevice"]?["deviceId"]?.ToString();

                if (string.IsNullOrEmpty(userId))
                {
                    throw new InvalidOperationException("User ID is null or empty.");
                }

                if (string.IsNullOrEmpty(email))
                {
                    throw new InvalidOperationException("Email is null or empty.");
                }
                // A missing Ischecked value counts as false, which selects the full overwrite of
                // the XML file below.
                bool Ischecked = StateStorage.GetCurrentStateAsBool("Ischecked") ?? false;

                

                // Construct USER_SESSION array
                UserSession? userSession = userData.ToObject<UserSession>();
                if (userSession == null)
                {
                    throw new InvalidOperationException("Error Passing user Session data");
                }
                userSession.DeviceId = device;
                AppData _userSession = new AppData("USER_SESSION", JsonConvert.SerializeObject(userSession));
                StateStorage.Set("USER_SESSION", _userSession);

                // Extract company settings
                JToken? companyData = userData["company"];
                if (companyData != null)
                {


                    Company? companySettings = companyData.ToObject<Company>();
                    AppData _companySettings = new AppData("COMPANY_SETTINGS", JsonConvert.SerializeObject(companySettings));
                    StateStorage.Set("COMPANY_SETTINGS", _companySettings);

                    // Set default times for the machine
                    string defalutShiftIn = companySettings.StartShift.ToString();
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_IN", defalutShiftIn);
                    string defalutShiftOut = companySettings.EndShift.ToString();
                    StateStorage.Set("COMPANY_DEFAULT_SHIFT_OUT", defalutShiftOut);
                    string? minWorkingHours = companySettings?.MinWorkingHours.ToString();
                    StateStorage.Set("MIN_WORKING_HOURS", minWorkingHours);

                    // Fetch company instance from API
                    Response companyResponse = await httpRequestCaller.callGetCompany(userSession.CompanyId);
                    if (companyResponse.IsError())
                    {
                        return companyResponse;
                    }
                    JToken? companyObject = JObject.Parse(companyResponse.Data.ToString())["data"];
                    if (companyObject == null)
                    {
                        throw new InvalidOperationException("Company object not found in API response data");
                    }
                    Company? companyInstance = companyObject.ToObject<Company>();
                    AppData _companyInstance = new AppData("USER_COMPANY_INSTANCE", JsonConvert.SerializeObject(companyInstance));
                    StateStorage.Set("USER_COMPANY_INSTANCE", _companyInstance);

                    // Init Company Configuration
                    CompanyConfiguration? companyConfigurationInstance = await InitCompanyConfiguration(companyInstance, httpRequestCaller);
                    var settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore // Ignore circular references
                    };
                    var companyConfigurationJson = JsonConvert.SerializeObject(companyConfigurationInstance, settings);
                    AppData _companyConfiguration = new AppData("COMPANY_CONFIGURATION", companyConfigurationJson);
                    StateStorage.Set("COMPANY_CONFIGURATION", _companyConfiguration);
                    var timezone = companyInstance.Timezone;
                    StateStorage.Set("COMPANY_TIMEZONE", timezone);
                    string userTimeZone = TimeZoneInfo.Local.Id;
                    userTimeZone = TimeZoneConverter.TZConvert.WindowsToIana(userTimeZone, "001");
                    StateStorage.Set("USER_TIMEZONE", userTimeZone);
                    // With Ischecked set, the merge writer adds Rememberme and the parameterless
                    // writer runs a second pass from StateStorage. Otherwise the file is
                    // overwritten without Rememberme.
                    if (Ischecked)
                    {
                        WriteXmlDocumentRemined(userAuthToken, email, userId, device, JsonConvert.SerializeObject(userSession),
                        JsonConvert.SerializeObject(companySettings), JsonConvert.SerializeObject(companyInstance),
                        JsonConvert.SerializeObject(companyConfigurationInstance));
                        // This second pass reads the values just mirrored into StateStorage, so it
                        // runs after the merge writer.
                        WriteXmlDocument();
                    }
                    else
                    {
                        WriteXmlDocument(userAuthToken, email, userId, device, JsonConvert.SerializeObject(userSession),
                        JsonConvert.SerializeObject(companySettings), JsonConvert.SerializeObject(companyInstance),
                        JsonConvert.SerializeObject(companyConfigurationInstance));
                    }
                }
                // A non-empty success message is returned before the background service, work log
                // and online status steps.
                if (!string.IsNullOrEmpty(apiResponse.Message))
                {
                    return apiResponse;
                }
                long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                WorkStatusLog.LogWorkStatus status = WorkStatusLog.LogWorkStatus.START;

                // START Background Service
                App app = (App)App.Current;
                // The background service starts only when a current App exists; otherwise the ?.
                // call skips it.
                app?.startBackgroundSerivece();
                // END Background Service

                BreakReason breakReason = null;

                // AddWorkStatusLog
                Response isRecorded = await WorkStatusUtility.RecordWorkStatusLogAsync(today, status, breakReason);
                // A failed START record is reported as NETWORK_ERROR even though login data has
                // already been stored and the service started.
                if (isRecorded.IsError())
                    return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while login");
                ApiService httpService = new ApiService();
                await httpService.sendUserStatus(userId, "online");
                return new Response(false, StatusCode.SUCCESS, "User login successful");
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }

        /// <summary>
        /// Logs out in a fixed order. It records a STOP work status, reports the user offline and
        /// rewrites the XML from StateStorage. Then it calls the logout API and, only after a
        /// non-error reply, stops the background service.
        /// </summary>
        public async Task<Response> HandleUserLogout(JObject loginDetails)
        {

            try
            {
                // USER_ID is whatever the last login stored and can be null. It is passed on as is
                // to the offline status call.
                string userId = StateStorage.GetCurrentState<string>("USER_ID");

                long today = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                WorkStatusLog.LogWorkStatus status = WorkStatusLog.LogWorkStatus.STOP;
                BreakReason? Reason = null;
                // The STOP record is made before the server logout, so it is attempted even when
                // the logout call later fails.
                Response workStatusLogResponse = await WorkStatusUtility.RecordWorkStatusLogAsync(today, status, Reason);
                ApiService httpService = new ApiService();
                // The offline status result is not inspected, and logout goes on either way.
                await httpService.sendUserStatus(userId, "offline");
                // This refresh keeps remember-me data only when the s-prefixed keys and Ischecked
                // are still set. Otherwise the file is saved unchanged.
                WriteXmlDocument();
                // A failed STOP record only shows a modal popup; logout still continues. The popup
                // needs App.Current.MainPage to be set, or the push throws into the catch.
                if (workStatusLogResponse.IsError())
                {
                    PopupPage alert = new PopupPage("ERROR","");
                    await App.Current.MainPage.Navigation.PushModalAsync(alert);
                }

                ApiService httpRequestCaller = new ApiService();
                // The logout request receives the same JObject that was passed into this method.
                var response = await httpRequestCaller.userlogout(loginDetails);

                if (response.IsError())
                {
                    // Unlike the login handlers, the error path here parses response.Data, not
                    // Message. Missing fields throw into the catch.
                    using (JsonDocument document = JsonDocument.Parse(response.Data.ToString()))
                    {
                        JsonElement root = document.RootElement;
                        bool error = root.GetProperty("error").GetBoolean();
                        StatusCode statusCode = (StatusCode)root.GetProperty("status").GetInt32();
                        string message = root.GetProperty("message").GetString();
                        JsonElement data = root.GetProperty("data");
                        return new Response(error, statusCode, message, data);
                    }
                }
                App app = (App)App.Current;
                // The background service is stopped only after a non-error logout reply. An error
                // reply leaves it running.
                app?.stopBackgroundService();

                // Process response data
                using (JsonDocument document = JsonDocument.Parse(response.Data.ToString()))
                {
                    JsonElement root = document.RootElement;
                    bool error = root.GetProperty("error").GetBoolean();
                    StatusCode statusCode = (StatusCode)root.GetProperty("status").GetInt32();
                    string message = root.GetProperty("message").GetString();
                    JsonElement data = root.GetProperty("data");
                    return new Response(error, statusCode, message, data);
                }
            }
            catch (Exception)
            {
                // Handle exceptions and return appropriate response
                return new Response(true, StatusCode.APPLICATION_ERROR, "Error occurred while login");
            }
        }


        /**
         * Retrieves details about the machine from which the application is being run and
         * returns a JSON string representing these details.
         *
         * @return string A JSON string representing the user's machine details.
         */
        public string machineDetails()
        {
            // Any failure not caught by the inner blocks returns a fixed error JSON, so callers
            // always get a string.
            try
            {
                var machineInfo = new Dictionary<string, string>();
                string ipAddress;
                try
                {
                    // The first IPv4 address of the host is used. When there is none, or when the
                    // DNS lookup throws, the value is "Unknown".
                    ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                    .FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "Unknown";
                }
                catch
                {
                    ipAddress = "Unknown";
                }

                machineInfo["ipAddress"] = ipAddress;

                // Try to retrieve MAC Address
                string macAddress;
                try
                {
                    // The adapter whose unicast addresses include that IPv4 text is chosen. With
                    // "Unknown", nothing matches, so the zero MAC is used.
                    var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                                                          .FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses
                                                                                .Any(addr => addr.Address.ToString() == ipAddress));
                    // BitConverter joins the bytes with hyphens, which are then turned into
                    // colons. For example, bytes 0x0A and 0xFF give "0A-FF" and then "0A:FF".
                    macAddress = networkInterface != null
                                 ? BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":").ToUpper()
                                 : "00:00:00:00:00:00";
                }
                catch
                {
                    macAddress = "00:00:00:00:00:00";
                }

                machineInfo["macAddress"] = macAddress;

                machineInfo["machineName"] = Environment.MachineName;
                machineInfo["machineUserName"] = Environment.UserName;
                // Platform, app version and device strings come from the MAUI DeviceInfo and
                // AppInfo helpers.
                machineInfo["platform"] = DeviceInfo.Platform.ToString();
                machineInfo["version"] = AppInfo.VersionString;
                machineInfo["osName"] = DeviceInfo.Name; // OS Name
                machineInfo["osVersion"] = DeviceInfo.VersionString; // OS Version
                // Each pair is written as "key": "value", joined with ", " and wrapped in braces.
                // For example, {"ipAddress": "Unknown", "macAddress": "00:00:00:00:00:00", ...}.
                string jsonMachineInfo = string.Join(", ", machineInfo.Select(kvp => $"\"{kvp.Key}\": \"{kvp.Value}\""));
                return "{" + jsonMachineInfo + "}";
            }
            catch (Exception ex)
            {
                // The error is logged to the console, and a fixed JSON object with one error field
                // is returned instead of throwing.
                Console.WriteLine($"Error retrieving machine details: {ex.Message}");
                return "{\"error\": \"Failed to retrieve machine details.\"}";
            }
        }

    }
}
