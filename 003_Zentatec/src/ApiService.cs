/*
 * Sends the desktop client's calls to its REST backend and hands each reply back as a Response.
 * Every public method builds an HttpRequest from path segments, optional query parameters, a JSON
 * body and an Authorization header, then awaits HttpAdapter.RequestAsync. The bearer token comes
 * from one of three places: the caller's arguments, the AUTH_TOKEN entry in StateStorage, or an
 * Authentication element in source.xml under the user's Documents folder. Most methods time the
 * call and append an entry through LogApiDetails, which passes the body through RedactSecrets;
 * exceptions go to LogError in the same text file. CallUserLogin, CallUserSkipLogin and
 * CallForgetPasswordRequest rethrow after logging, while the other methods turn exceptions and
 * missing prerequisites into an error Response carrying a StatusCode, so callers must handle both
 * styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SocketIOClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using Microsoft.Maui.Controls;
using System.Diagnostics;
using System.Xml.Linq;
using System.IO;

namespace Zentatec
{
    /// <summary>
    /// Holds no instance fields, so nothing carries over between calls. Each method reads its token
    /// again when it runs, which means a token replaced in StateStorage or source.xml is used by
    /// the next call without any reset.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// Top-level JSON property names whose values RedactSecrets masks before a body reaches the
        /// log file. They cover the login body and both fields of the change-password body.
        /// Matching is exact and case-sensitive, so a key spelled "Password" would be written out
        /// as sent.
        /// </summary>
        private static readonly string[] SecretBodyFields = { "password", "currentPassword", "newPassword" };

        /// <summary>
        /// Appends one entry per completed request to a text file in the application's folder under
        /// the user's Documents. It runs only after HttpAdapter.RequestAsync has returned, so a
        /// request that throws never gets an entry here; LogError records it instead.
        /// </summary>
        private void LogApiDetails(HttpRequest request, TimeSpan duration)
        {
            // Define directory and file path
            string logDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dalmenix Client");
            
            // Check if directory exists, and create if it doesn't
            if (!System.IO.Directory.Exists(logDirectory))
            {
                System.IO.Directory.CreateDirectory(logDirectory);  // Create directory if it doesn't exist
            }

            // The same file name is built in LogError, so request entries and error entries
            // interleave in one log. Renaming it in only one place would split them into two
            // files.
            string filePath = System.IO.Path.Combine(logDirectory, "ClientapplicationApiRequestLog.txt");

            // The endpoint is the path segments joined with "/". For example, { "users", "42",
            // "projects" } is written as users/42/projects. Query parameters and headers are never
            // written, so Authorization tokens stay out of the file, and only the body is
            // redacted. The duration is the stopwatch time the caller measured around the adapter
            // call, in fractional milliseconds.
            string logMessage = $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] " +
                    $"API Endpoint: {string.Join("/", request.PathSegments)}\n" +
                    $"Method: {request.HttpMethod}\n" +
                    $"Request Body: {RedactSecrets(request.Body)}\n" +
                    $"Duration: {duration.TotalMilliseconds} ms\n" +
                    $"-------------------------------------------\n";

            // AppendAllText opens and closes the file on every call. An I/O error here (the file
            // held open elsewhere) skips the entry, so a request that already succeeded still
            // returns its response.
            try
            {
                // Only IOException is swallowed. Any other failure, such as denied access to the
                // Documents folder, propagates into the calling method's catch block after the
                // request has already been sent. The response is then replaced by that method's
                // error Response, or rethrown by the three methods that rethrow.
                System.IO.File.AppendAllText(filePath, logMessage);
            }
            catch (IOException)
            {
            }
        }

        // Hide password values before a request body is written to the log
        private static string RedactSecrets(string body)
        {
            // A GET request carries no body, so it arrives here as null or empty and is logged
            // unchanged without a parse attempt.
            if (string.IsNullOrEmpty(body))
            {
                return body;
            }

            try
            {
                // Only a JSON object is rewritten. A top-level array, such as the serialized list
                // from CallPostCreateWorkStatusLogs, or a bare value parses without error and
                // falls through to return the original text unchanged.
                if (JToken.Parse(body) is JObject bodyObject)
                {
                    // Only top-level properties are checked. A password nested inside a child
                    // object or an array element would not be masked.
                    foreach (string field in SecretBodyFields)
                    {
                        if (bodyObject[field] != null)
                        {
                            // The masking swaps the value and keeps the key. For example,
                            // {"email":"a@b","password":"x1"} is logged as
                            // {"email":"a@b","password":"***"}, so the entry still shows which
                            // fields were sent.
                            bodyObject[field] = "***";
                        }
                    }
                    // The text is re-serialized by JObject.ToString, which indents it. The logged
                    // body can therefore differ in whitespace from the bytes actually sent, even
                    // when nothing was masked.
                    return bodyObject.ToString();
                }
                return body;
            }
            catch (JsonException)
            {
                // Text that is not valid JSON makes Parse throw a reader exception, which derives
                // from JsonException, so the raw body is logged as is instead of failing the
                // request.
                return body;
            }
        }

        /// <summary>
        /// Writes the exception message and stack trace. Every catch block in this class calls it
        /// before deciding whether to rethrow or to return an error Response.
        /// </summary>
        private void LogError(Exception ex)
        {
            // The same file as LogApiDetails, in the user's Documents folder, not the working
            // directory, which may not be writable.
            string logDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dalmenix Client");
            // CreateDirectory does nothing when the folder already exists, so no separate
            // existence check is needed here.
            System.IO.Directory.CreateDirectory(logDirectory);
            string filePath = System.IO.Path.Combine(logDirectory, "ClientapplicationApiRequestLog.txt");

            // The timestamp uses DateTime's default ToString, which follows the current culture.
            // Unlike LogApiDetails, it has no fixed format, so error lines and request lines can
            // show their times differently.
            string logMessage = $"[{DateTime.UtcNow}] ERROR: {ex.Message}\n" +
                                $"StackTrace: {ex.StackTrace}\n" +
                                $"-------------------------------------------\n";
            // An I/O error here skips the entry, so the caller's catch still returns its error
            // response.
            try
            {
                System.IO.File.AppendAllText(filePath, logMessage);
            }
            catch (IOException)
            {
            }
        }

        // call user login
        public async Task<Response> CallUserLogin(JObject loginDetails)
        {
            // Unlike most methods below, this one logs and then rethrows. The caller gets either
            // the adapter's Response or an exception, never an error Response built here.
            try
            {
                string[] urlPath = { "client-login-mac" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                // Each field goes through ?.ToString(). A missing key becomes null, which the
                // JObject below sends as a JSON null, and a JSON boolean becomes text: true in
                // loginDetails is sent as the string "True".
                string username = loginDetails["username"]?.ToString();
                string password = loginDetails["password"]?.ToString();
                string macAddress = loginDetails["macAddress"]?.ToString();
                string ipAddress = loginDetails["ipAddress"]?.ToString();  
                string machineName = loginDetails["machineName"]?.ToString();  
                string machineUserName = loginDetails["machineUserName"]?.ToString();
                string platform = loginDetails["platform"]?.ToString();
                string version = loginDetails["version"]?.ToString();
                string osName = loginDetails["osName"]?.ToString();
                string osVersionMajor = loginDetails["osVersionMajor"]?.ToString();
                string osVersionMinor = loginDetails["osVersionMinor"]?.ToString();
                string isForceLogoutDevices = loginDetails["isForceLogoutDevices"]?.ToString();

                // The caller's "username" value is sent under the key "email". The body's key
                // names differ from the input keys only here, and every other field keeps its
                // name.
                var loginData = new JObject
                {
                    { "email", username },
                    { "password", password },
                    { "macAddress", macAddress },
                    { "ipAddress", ipAddress },
                    { "machineName", machineName },
                    { "machineUserName", machineUserName },
                    { "platform", platform },
                    { "version", version },
                    { "osName", osName },
                    { "osVersionMajor", osVersionMajor },
                    { "osVersionMinor", osVersionMinor },
                    { "isForceLogoutDevices", isForceLogoutDevices }
                };

                // The body is indented JSON text from JObject.ToString. It is logged after the
                // response returns, with the password masked by RedactSecrets.
                httpRequest.SetBody(loginData.ToString());

                var stopwatch = Stopwatch.StartNew();
                // The stopwatch brackets only the awaited adapter call, so the logged duration
                // excludes building the body and writing the log.
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (Exception ex)
            {
                // Console output is in addition to the file entry. The bare throw keeps the
                // original stack trace for the caller.
                Console.WriteLine("#### httpAdapter Exceptions -----> " + ex.Message);
                LogError(ex);
                throw;
            }
        }

        // call api to skip login using auth token 
        public async Task<Response> CallUserSkipLogin(JObject inputData)
        {
            try
            {
                // Re-validates a stored token instead of taking credentials. The device details
                // sent are the same as in CallUserLogin, apart from the forced-logout flag, plus
                // ids and the client app version.
                string[] urlPath = { "validate-auth" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                // authToken is read from the input, not from StateStorage. It is sent only in the
                // Authorization header and never appears in the body.
                string authToken = inputData["authToken"]?.ToString();
                string userId = inputData["userId"]?.ToString();
                string deviceId = inputData["deviceId"]?.ToString();
                string macAddress = inputData["macAddress"]?.ToString();
                string ipAddress = inputData["ipAddress"]?.ToString();  
                string machineName = inputData["machineName"]?.ToString();  
                string machineUserName = inputData["machineUserName"]?.ToString();
                string platform = inputData["platform"]?.ToString();
                string version = inputData["version"]?.ToString();
                string osName = inputData["osName"]?.ToString();
                string osVersionMajor = inputData["osVersionMajor"]?.ToString();
                string osVersionMinor = inputData["osVersionMinor"]?.ToString();
                string clientAppVersion = inputData["clientAppVersion"]?.ToString();

                // userId and deviceId come straight from the input. They are not checked for null
                // here and are sent as JSON nulls when absent.
                var loginData = new JObject
                {
                    { "userId", userId },
                    { "deviceId", deviceId },
                    { "clientAppVersion", clientAppVersion },
                    { "macAddress", macAddress },
                    { "ipAddress", ipAddress },
                    { "machineName", machineName },
                    { "machineUserName", machineUserName },
                    { "platform", platform },
                    { "version", version },
                    { "osName", osName },
                    { "osVersionMajor", osVersionMajor },
                    { "osVersionMinor", osVersionMinor }
                };

                httpRequest.SetBody(loginData.ToString());
                // The token is sent as is, without the "Bearer " prefix every other authorized
                // call in this class adds. A caller must therefore pass the value in the exact
                // form this endpoint expects.
                httpRequest.AddHeader("Authorization", authToken);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (Exception ex)
            {
                Console.WriteLine("#### httpAdapter Exceptions -----> " + ex.Message);
                LogError(ex);
                // Like CallUserLogin, this rethrows after logging, so callers need their own
                // try/catch around it.
                throw;
            }
        }

        // Call api to reset password associated with email
        public async Task<Response> CallForgetPasswordRequest(JObject inputData)
        {
            try
            {
                // Needs no token: the body carries only the email address, taken from the input's
                // "username" key.
                string[] urlPath = { "reset-client-password" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                string username = inputData["username"]?.ToString();

                // A missing "username" key becomes a JSON null email. It is not rejected here, so
                // any validation is left to the server.
                var requestPayload = new JObject
                {
                    { "email", username }
                };

                httpRequest.SetBody(requestPayload.ToString());

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (Exception ex)
            {
                Console.WriteLine("#### httpAdapter Exceptions -----> " + ex.Message);
                LogError(ex);
                // Rethrows rather than returning an error Response, matching the two login-style
                // methods above.
                throw;
            }
        }

        // Call api to change password 
        public async Task<Response> CallUserChangePassword(JObject inputData)
        {
            try
            {
                // The token comes from StateStorage, while userId comes from the input and becomes
                // a path segment. Neither is checked for null or empty before the request is
                // built.
                string userId = inputData["userId"]?.ToString();
                string token = StateStorage.GetCurrentState<string>("AUTH_TOKEN");
                
                // The input's "password" key is sent as "newPassword". Both values are masked in
                // the log because both names are in SecretBodyFields.
                var requestPayload = new JObject
                {
                    { "currentPassword", inputData["currentPassword"]?.ToString() },
                    { "newPassword", inputData["password"]?.ToString() }
                };

                // The user's id sits in the middle of the path, giving
                // users/{userId}/change-client-password, and the method is PATCH rather than POST.
                string[] urlPath = { "users", userId, "change-client-password" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.PATCH, urlPath);

                httpRequest.SetBody(requestPayload.ToString());
                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (Exception ex)
            {
                LogError(ex);
                // From here on, failures are caught and returned as an error Response instead of
                // being rethrown.
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to get the worktime settings for a user
        public async Task<Response> GetUserSchedule(string userId)
        {
            try
            {
                // Extract auth token
                string token = StateStorage.GetCurrentState<string>("AUTH_TOKEN");

                // An empty or missing token returns APPLICATION_ERROR before any request is built,
                // so the server is never called without a token.
                if (string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found");
                }

                // userId is placed in the path unchecked, giving users/{userId}/work-schedules.
                string[] urlPath = { "users", userId, "work-schedules" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                // The duration is read from a stopwatch that is still running. Elapsed then
                // reports the time up to that read, which includes the adapter call.
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to get company data
        public async Task<Response> callGetCompany(string companyId)
        {
            try
            {
                // The request is built before the checks below, but nothing is sent until both of
                // them pass.
                string token = StateStorage.GetCurrentState<String>("AUTH_TOKEN");
                string[] urlPath = { "companies", companyId };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);
                var session = StateStorage.GetCurrentState<UserSession>("USER_SESSION");

                // The session is only tested for null and is not otherwise used. A logged-in state
                // therefore requires both a stored token and a stored session, and either one
                // missing yields the same "token not found" message.
                if (session == null || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found");
                }

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (HttpRequestException ex)
            {
                // Reached only if the adapter lets an HttpRequestException out. Its message is
                // passed back to the caller, whereas other exceptions get a fixed message.
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to get company configurations
        public async Task<Response> callGetCompanyConfigurations(string companyId, string configurationId)
        {
            try
            {
                string token = StateStorage.GetCurrentState<String>("AUTH_TOKEN");
                // Both ids become path segments. For example, companyId "c1" and configurationId
                // "cfg" give companies/c1/configurations/cfg.
                string[] urlPath = { "companies", companyId, "configurations", configurationId };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);
                var session = StateStorage.GetCurrentState<UserSession>("USER_SESSION");

                if (session == null || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found");
                }

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to do force login
        public async Task<Response> CallForceUserLogin(JObject loginDetails) // force login for same user
        {
            try
            {
                // Posts to the same endpoint as CallUserLogin but sends only four fields. It also
                // catches exceptions into a Response rather than rethrowing them.
                string[] urlPath = { "client-login-mac" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                string username = loginDetails["username"]?.ToString();
                string password = loginDetails["password"]?.ToString();
                string macAddress = loginDetails["macAddress"]?.ToString();
                string isForceLogoutDevices = loginDetails["isForceLogoutDevices"]?.ToString();

                // isForceLogoutDevices is passed through as text, so a JSON true in the input is
                // sent as "True", the same as in CallUserLogin.
                var loginData = new JObject
                {
                    { "email", username },
                    { "password", password },
                    { "macAddress", macAddress },
                    { "isForceLogoutDevices", isForceLogoutDevices }
                };

                httpRequest.SetBody(loginData.ToString());

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to logout user
        public async Task<Response> userlogout(JObject loginDetails)
        {
            try
            {
                string[] urlPath = { "client-logout" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                // Both values come from the input object, not from StateStorage, so logout works
                // with whatever token the caller supplies.
                string macAddress = loginDetails["macAddress"]?.ToString();
                string token = loginDetails["authToken"]?.ToString();

                // Either value missing or empty returns APPLICATION_ERROR without contacting the
                // server.
                if (string.IsNullOrEmpty(macAddress) || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Required fields are missing");
                }
                
                var loginData = new JObject
                {
                    { "macAddress", macAddress }
                };

                httpRequest.SetBody(loginData.ToString());
                // Only the MAC address travels in the body; the token goes in the Authorization
                // header as a bearer token.
                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }


        // Call api to get project data using userId
        public async Task<Response> ProjectById(string userId, string token)
        {
            try
            {
                // The token is a parameter here. An empty userId or token is rejected before a
                // request is built.
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "UserId or token is missing");
                }

                // The path segment projects-with-tasks asks for projects together with their
                // tasks, which distinguishes this call from ProjectTask's plain
                // users/{userId}/projects.
                string[] urlPath = { "users", userId, "projects-with-tasks" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to update project task spent time
        public async Task<Response> ProjectTaskUpdate(string projectTaskId, string token, bool hasCompleted, long timeSpent)
        {
            try
            {
                // Both the id, which forms the path, and the token must be non-empty; otherwise no
                // request is sent.
                if (string.IsNullOrEmpty(projectTaskId) || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Project Task ID or token is missing");
                }

                string[] urlPath = { "tasks", projectTaskId, "update-task-spent-time" };
                // Uses PUT, and the task id forms the path
                // tasks/{projectTaskId}/update-task-spent-time.
                HttpRequest httpRequest = new HttpRequest(HttpMethod.PUT, urlPath);

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                // Construct the request payload
                var requestPayload = new JObject
                {
                    { "spentTime", timeSpent },
                    { "hasCompleted", hasCompleted }
                };

                // timeSpent is sent as a JSON number and hasCompleted as a JSON boolean. The
                // caller's value is passed through without conversion of units or range.
                httpRequest.SetBody(requestPayload.ToString());

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }   
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }


        
        // Call api to get the projects of a user
        public async Task<Response> ProjectTask(string userId, string token)  
        {
            try
            {   
                // Same guard as ProjectById: empty userId or token returns APPLICATION_ERROR with
                // no request sent.
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "User ID or token is missing");
                }

                string[] urlPath = { "users", userId, "projects" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;

            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }


        /// <summary>
        /// Sends no Authorization header, so it works before login. It returns whatever the
        /// server's timestamp endpoint replies, without parsing it.
        /// </summary>
        public async Task<Response> callgetUTCtimestamp()
        {
            try
            {
                string[] urlPath = { "server-current-timestamp" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to create the work status logs for a user
        public async Task<Response> CallPostCreateWorkStatusLogs(string userId, List<WorkStatusLog> workStatusLogs)
        {
            try
            {
                // The token here is read from source.xml in the application's Documents folder,
                // not from StateStorage. That file must already have been written for this call to
                // proceed.
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                // A missing file skips everything inside and falls through to the NOT_FOUND
                // response after this block.
                if (File.Exists(xmlFilePath))
                {
                    XDocument xmlDocument = XDocument.Load(xmlFilePath);
                    // Descendants searches the whole tree, so the Authentication element may sit
                    // at any depth. When there are several, the first in document order is used.
                    var authDataElement = xmlDocument.Descendants("Authentication").FirstOrDefault();

                    if (authDataElement == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authentication data not found in configuration.");
                    }

                    // An element present with no AUTH_TOKEN child, or an empty one, both end up in
                    // the "missing" branch.
                    string token = authDataElement.Element("AUTH_TOKEN")?.Value;
                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token is missing.");
                    }

                    // The list is serialized as a JSON array. RedactSecrets logs array bodies
                    // unchanged, and an empty list is still sent as [].
                    var workStatusLogData = JsonConvert.SerializeObject(workStatusLogs);

                    // Construct HTTP request
                    string[] urlPath = { "users", userId, "work-status-log"};
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);
                    httpRequest.SetBody(workStatusLogData);
                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    var stopwatch = Stopwatch.StartNew();
                    Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                    stopwatch.Stop();

                    LogApiDetails(httpRequest, stopwatch.Elapsed);
                    return apiResponse;
                }
                    // Reached only when source.xml does not exist.
                    return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Malformed XML makes XDocument.Load throw, which lands here and gives this status
                // rather than NOT_FOUND.
                return new Response(true, StatusCode.APPLICATION_ERROR, "Failed to store workStatusLog in web");
            }
        }


        // Call api to create the task offline for a project
        public async Task<Response> CreateOfflineTask(ProjectTask projectTask)
        {
            try
            {
                // Define XML file path
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                // The checks run in order, file, Authentication element, token, then user session,
                // and each returns its own error message.
                if (File.Exists(xmlFilePath))
                {
                    XDocument xmlDocument = XDocument.Load(xmlFilePath);
                    var authDataElement = xmlDocument.Descendants("Authentication").FirstOrDefault();

                    if (authDataElement == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authentication data not found in configuration.");
                    }

                    // Extract authentication token
                    string token = authDataElement.Element("AUTH_TOKEN")?.Value;
                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token is missing.");
                    }

                    // The session supplies the employee id used in the path, so this call needs
                    // both the XML token and a stored session.
                    var session = StateStorage.GetCurrentState<UserSession>("USER_SESSION");
                    if (session == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "User session is invalid or not found.");
                    }

                    // Prepare request URL and payload
                    string[] urlPath = { "projects", projectTask.projectId, "employees", session.Id, "offline-tasks" };
                    // Builds projects/{projectId}/employees/{session.Id}/offline-tasks. A null
                    // projectTask throws while reading projectId and ends in the generic catch
                    // below.
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                    // The whole ProjectTask object is serialized, so every property its serializer
                    // settings include goes into the body.
                    string projectTaskData = JsonConvert.SerializeObject(projectTask);
                    httpRequest.SetBody(projectTaskData);
                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    // Execute API request
                    var stopwatch = Stopwatch.StartNew();
                    Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                    stopwatch.Stop();

                    LogApiDetails(httpRequest, stopwatch.Elapsed);
                    return apiResponse;
                }
                    return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Any unexpected exception, including one from loading the XML, is reported as
                // NETWORK_ERROR here.
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting to API.");
            }
        }

        // Call api to create a meeting task for a project
        public async Task<Response> CreateMeetingTask(ProjectTask projectTask)
        {
            try
            {
                // Define XML file path
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                // Follows the same steps as CreateOfflineTask and differs only in the final path
                // segment, meeting-tasks.
                if (File.Exists(xmlFilePath))
                {
                    XDocument xmlDocument = XDocument.Load(xmlFilePath);
                    var authDataElement = xmlDocument.Descendants("Authentication").FirstOrDefault();

                    if (authDataElement == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authentication data not found in configuration.");
                    }

                    // Extract authentication token
                    string token = authDataElement.Element("AUTH_TOKEN")?.Value;
                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token is missing.");
                    }

                    var session = StateStorage.GetCurrentState<UserSession>("USER_SESSION");
                    if (session == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "User session is invalid or not found.");
                    }

                    // Prepare request URL and payload
                    string[] urlPath = { "projects", projectTask.projectId, "employees", session.Id, "meeting-tasks" };
                    // Builds projects/{projectId}/employees/{session.Id}/meeting-tasks from the
                    // task's project id and the session user's id.
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                    string projectTaskData = JsonConvert.SerializeObject(projectTask);
                    httpRequest.SetBody(projectTaskData);
                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    // Execute API request
                    var stopwatch = Stopwatch.StartNew();
                    Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                    stopwatch.Stop();

                    LogApiDetails(httpRequest, stopwatch.Elapsed);
                    return apiResponse;
                }
                    return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting to API.");
            }
        }


        // Call api to get the attendance data for a user
        public async Task<Response> CallGetUserAttendanceDataAsync(string companyId, string userId, string from, string to, string today)
        {
            try
            {
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                // The token lookup matches CallPostCreateWorkStatusLogs: the first Authentication
                // element's AUTH_TOKEN child.
                if (File.Exists(xmlFilePath))
                {
                    XDocument xmlDocument = XDocument.Load(xmlFilePath);
                    var authDataElement = xmlDocument.Descendants("Authentication").FirstOrDefault();

                    if (authDataElement == null)
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authentication data not found in configuration.");
                    }

                    string token = authDataElement.Element("AUTH_TOKEN")?.Value;
                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token is missing.");
                    }


                    // Construct HTTP request
                    string[] urlPath = { "reports", "attendance" };
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);
                    // from, to and today are passed as the caller formatted them, with no parsing.
                    // The filter narrows the report to the single user id, and the range is fixed
                    // to "day".
                    httpRequest.AddQueryParameter("companyId", companyId);
                    httpRequest.AddQueryParameter("from", from);
                    httpRequest.AddQueryParameter("to", to);
                    httpRequest.AddQueryParameter("filterType", "users");
                    httpRequest.AddQueryParameter("filterIds", userId);
                    httpRequest.AddQueryParameter("range", "day");
                    httpRequest.AddQueryParameter("today", today);
                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    var stopwatch = Stopwatch.StartNew();
                    Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                    stopwatch.Stop();

                    LogApiDetails(httpRequest, stopwatch.Elapsed);
                    return apiResponse;
                }
                    // A missing source.xml gives NOT_FOUND before any request is built.
                    return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Any exception other than HttpRequestException, including one from reading the
                // XML, returns this fixed message.
                return new Response(true, StatusCode.APPLICATION_ERROR, "Failed to retrieve user attendance data.");
            }
        }

        // Call api to get the productivity percentage for a user
        public async Task<Response> Productivity(string token, string companyId, DateTime targetDate, string userId, string uatTimeZoneId)
        {
            try
            {
                // Takes the token as an argument and reads no file or state. An empty token is not
                // checked and is sent as "Bearer " followed by whatever was passed.
                string[] urlPath = { "reports", "application-productivity-client-widget" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                httpRequest.AddQueryParameter("companyId", companyId);
                // from and to are both the target day's date, so the report spans one day. The
                // invariant culture keeps the yyyy-MM-dd digits and separators the same on every
                // machine locale, and the time of day is dropped.
                httpRequest.AddQueryParameter("from", targetDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                httpRequest.AddQueryParameter("to", targetDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                httpRequest.AddQueryParameter("filterType", "users");
                httpRequest.AddQueryParameter("filterIds", userId);

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                var stopwatch = Stopwatch.StartNew();
                Response apiResponse = await HttpAdapter.RequestAsync(httpRequest);
                stopwatch.Stop();

                LogApiDetails(httpRequest, stopwatch.Elapsed);
                return apiResponse;
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Unlike most methods, the generic catch here includes the exception message in
                // the returned text.
                return new Response(true, StatusCode.APPLICATION_ERROR, "An error occurred: " + ex.Message);
            }
        }


        /// <summary>
        /// Reads the token from source.xml and returns the adapter's Response directly, with no
        /// timing or LogApiDetails entry.
        /// </summary>
        public async Task<Response> callGetUserActivitySummaryData(string companyId, string userId, string from, string to)
        {
            try
            {
                // Get the path of the XML file
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                // Check if the XML configuration file exists
                if (File.Exists(xmlFilePath))
                {
                    // Load the XML document
                    var xmlDocument = XDocument.Load(xmlFilePath);

                    // Get the Authentication elements that hold AUTH_TOKEN
                    var authDataElement = xmlDocument.Descendants("Authentication");
                    // Starts empty so that a file with no Authentication element reaches the
                    // "token not found" branch.
                    string token = "";

                    // Iterate over the elements to access AUTH_TOKEN
                    foreach (var element in authDataElement)
                    {
                        // Every element overwrites token, so the last Authentication element
                        // decides the result. If that last one lacks AUTH_TOKEN, token becomes
                        // null even when an earlier element had one.
                        token = element.Element("AUTH_TOKEN")?.Value;
                    }

                    // Check if the authentication token is available
                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found.");
                    }

                    string[] urlPath = { "reports", "application-activity" };
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                    httpRequest.AddQueryParameter("companyId", companyId);
                    httpRequest.AddQueryParameter("from", from);
                    httpRequest.AddQueryParameter("to", to);
                    httpRequest.AddQueryParameter("filterType", "users");
                    httpRequest.AddQueryParameter("filterIds", userId);
                    // Asks for the first page, which holds at most five activity entries.
                    httpRequest.AddQueryParameter("page", "0");
                    httpRequest.AddQueryParameter("limit", "5");

                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    // Send the API request using the HttpAdapter
                    return await HttpAdapter.RequestAsync(httpRequest);
                }

                return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // Any non-HTTP exception, such as malformed XML, returns this fixed message.
                return new Response(true, StatusCode.APPLICATION_ERROR, "Failed to store workStatusLog in web");
            }
        }



        /// <summary>
        /// Uses the same source.xml lookup as callGetUserActivitySummaryData, where the last
        /// Authentication element wins. It returns the response without logging it.
        /// </summary>
        public async Task<Response> getClientAppLatestVersion(string currentVersion)
        {
            try
            {
                string xmlFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Dalmenix Client",
                    "source.xml");

                if (File.Exists(xmlFilePath))
                {
                    var xmlDocument = XDocument.Load(xmlFilePath);

                    var authDataElement = xmlDocument.Descendants("Authentication");
                    string token = "";

                    // Iterate over the elements to access AUTH_TOKEN
                    foreach (var element in authDataElement)
                    {
                        // The loop leaves the last element's token in place. With none, token
                        // stays empty and the call stops below.
                        token = element.Element("AUTH_TOKEN")?.Value;
                    }

                    if (string.IsNullOrEmpty(token))
                    {
                        return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found.");
                    }

                    string[] urlPath = { "client-app-latest-version" };
                    HttpRequest httpRequest = new HttpRequest(HttpMethod.GET, urlPath);

                    // The caller's version string is sent as the query parameter "current-version"
                    // and is not parsed here.
                    httpRequest.AddQueryParameter("current-version", currentVersion);
                    httpRequest.AddHeader("Authorization", "Bearer " + token);

                    // Send the API request using the HttpAdapter
                    return await HttpAdapter.RequestAsync(httpRequest);
                }

                return new Response(true, StatusCode.NOT_FOUND, "Configuration file not found.");
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.APPLICATION_ERROR, "Failed to retrieve the latest client app version");
            }
        }

        // Call api to update user status
        public async Task<Response> sendUserStatus(string userId, string userStatus)
        {
            try
            {
                // Extract auth token
                string token = StateStorage.GetCurrentState<string>("AUTH_TOKEN");

                // The token comes from StateStorage. If it is empty, the call stops here without
                // contacting the server.
                if (string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found.");
                }

                string[] urlPath = { "users", userId, "online-status" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                // userId appears both in the path and in the body. userStatus is sent as given,
                // without checking its value.
                var requestBody = new JObject
                {
                    { "status", userStatus },
                    { "userId", userId }
                };

                httpRequest.SetBody(requestBody.ToString());

                httpRequest.AddHeader("Authorization", "Bearer " + token);

                // The adapter's response is returned without timing or a log entry, so status
                // updates leave no line in the request log.
                return await HttpAdapter.RequestAsync(httpRequest);
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }

        // Call api to save the user session state
        public async Task<Response> sendClientSessionState()
        {
            try
            {
                // Extract auth token
                string token = StateStorage.GetCurrentState<string>("AUTH_TOKEN");

                // Same StateStorage token guard as sendUserStatus.
                if (string.IsNullOrEmpty(token))
                {
                    return new Response(true, StatusCode.APPLICATION_ERROR, "Authorization token not found.");
                }

                string[] urlPath = { "client-session-state" };
                HttpRequest httpRequest = new HttpRequest(HttpMethod.POST, urlPath);

                // Prepare request payload
                var requestBody = new JObject
                {
                    { "rememberSession", true }
                };

                // The body always sets rememberSession to true; this method has no way to send
                // false.
                httpRequest.SetBody(requestBody.ToString());
                httpRequest.AddHeader("Authorization", "Bearer " + token);

                // Like sendUserStatus, this returns without timing or logging; only exceptions
                // reach the log file, through LogError.
                return await HttpAdapter.RequestAsync(httpRequest);
            }
            catch (HttpRequestException ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Network error: " + ex.Message);
            }
            catch (Exception ex)
            {
                LogError(ex);
                return new Response(true, StatusCode.NETWORK_ERROR, "Error occurred while connecting API");
            }
        }
    }

}
