/*
 * Restores a remembered login at startup and shows a loading page modally. Initialize reads
 * Authentication entries from source.xml in the user's Documents folder. When the remember-me flag
 * is true, it copies the token, user id and device id into StateStorage and hands them to
 * LoginViewModelNew.OnSkipLogin. ShowLoaderAsync makes sure a main page exists and then pushes the
 * loader page over it.
 */
using Dalmenix.Presentation.ViewModel;
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Zentatec;

namespace Zentatec
{
    class SSO
    {
        /// <summary>
        /// Inside SSO this nested enum hides the Zentatec.StateName class of constants, so an
        /// unqualified StateName here means the enum.
        /// </summary>
        public enum StateName
        {
            IsLogout,
            AUTH_TOKEN,
            USER_SESSION,
            COMPANY_SETTINGS
        }
        public static string GetUserDocumentPath()
        {
            // Get the user's document path
            string UserDocumentPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // Define the source.xml file path
            return Path.Combine(UserDocumentPath, "Dalmenix Client", "source.xml");
        }
        /// <summary>
        /// Every path returns false, including the one that runs OnSkipLogin. Any exception from
        /// reading or parsing the file is caught and also yields false, and a missing file goes
        /// straight to the final return.
        /// </summary>
        public async Task<bool> Initialize()
        {
            try
            {
                string path = GetUserDocumentPath();
                if (File.Exists(path))
                {
                    try
                    {
                        IEnumerable<XElement> authElements = XDocument.Load(path).Descendants("Authentication");
                        string? authToken = "";
                        string? userId = "";
                        string? deviceId = "";
                        string? Rememberme = "";
                        bool Checked = false;
                        // With several Authentication elements the values of the last one win. The
                        // inner loop walks the whole list again each time, so Checked always
                        // reflects the last element's Rememberme. That text is parsed with
                        // bool.TryParse, so "true" in any letter case counts, and anything else,
                        // empty or missing counts as false.
                        foreach (var authElement in authElements)
                        {
                            authToken = authElement.Element("AUTH_TOKEN")?.Value;
                            var Email = authElement.Element("Email")?.Value;
                            userId = authElement.Element("User_Id")?.Value;
                            deviceId = authElement.Element("Device_Id")?.Value;
                            foreach (var rememberElement in authElements)
                            {
                                Rememberme = rememberElement.Element("Rememberme")?.Value;
                                Checked = !string.IsNullOrEmpty(Rememberme) && bool.TryParse(Rememberme, out bool result) && result;
                            }
                        }
                        // The strings start empty rather than null, so with no Authentication
                        // element they pass the null checks, but Checked stays false and the
                        // method returns false. A missing child element gives null and also fails.
                        if (authToken != null && userId != null && deviceId != null && Checked)
                        {
                            StateStorage.Set<string>("sauthToken", authToken);
                            StateStorage.Set<string>("suserId", userId);
                            StateStorage.Set<string>("sdeviceId", deviceId);
                            StateStorage.Set("Ischecked", Checked);
                            LoginViewModelNew loginViewModelNew = new();
                            await loginViewModelNew.OnSkipLogin(userId, authToken, deviceId);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        public async Task ShowLoaderAsync()
        {
            try
            {
                // STEP 1: Ensure MainPage is correctly initialized
                if (Application.Current.MainPage == null)
                {
                    // A NavigationPage is set here so the first branch below applies.
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                }
                

                // STEP 2: Force modal navigation on the correct page
                if (Application.Current.MainPage is NavigationPage navigationPage)
                {
                    var loaderPage = new loader();
                    await navigationPage.Navigation.PushModalAsync(loaderPage);

                }
                else
                {
                    // If for any reason the main page isn't a NavigationPage, force navigation manually
                    if (Application.Current.MainPage.Navigation != null)
                    {
                        var loaderPage = new loader();
                        await Application.Current.MainPage.Navigation.PushModalAsync(loaderPage);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, such as Application.Current being null, are written to the console and
                // not rethrown, so the caller's task completes either way.
                Console.WriteLine("Error showing loader: " + ex.Message);
            }
        }

    }
}
