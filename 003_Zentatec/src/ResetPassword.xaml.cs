/*
 * A .NET MAUI page collects an email address, checks it against a simple pattern and sends a
 * forgotten-password request through a view model. On a button click it validates the input,
 * stores the email in StateStorage, shows a loader modally, awaits SubmitForgetpasscode, closes
 * the loader and then pushes either an error popup or a success popup. The success path first
 * records the reset flag and the popup text in shared state. Losing focus on the email field runs
 * the same checks to show inline feedback in the validater label. Helper methods write an
 * isResetPassword flag into an XML file under the user's Documents folder.
 */
using Microsoft.Maui.Controls;
using System;
using System.Text.Json;
using Dalmenix.Presentation.ViewModel;
using System.Xml.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Microsoft.Maui.Layouts;

namespace Zentatec;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ResetPassword : ContentPage
{
    private static readonly Regex EmailRegex = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    public static bool IsValidEmail(string email)
    {
        // Null, empty or whitespace-only input returns false before the regex runs, so IsMatch
        // never receives null.
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        return EmailRegex.IsMatch(email);
    }


    public ResetPassword()
    {
        InitializeComponent();
        validater.IsVisible=false;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        validater.IsVisible = false;
        // Clearing the text means each return to the page starts with an empty field and no
        // leftover message.
        emailvalue.Text = string.Empty;
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // The "//" prefix makes this an absolute Shell route rather than a push onto the current
        // stack.
        await Shell.Current.GoToAsync("//MainPage");
    }

    private void SetResetPasswordStatus(bool status)
    {
        StateStorage.Set("IsResetPassword", status);
    }
    private async void Button_Clicked(object sender, EventArgs e)
    {

        // The loader is created before any branch runs, so either result path can close it before
        // showing its popup.
        var showloader = new loader();

        var email = emailvalue.Text;
        var emailIsValid = IsValidEmail(email);
        // Whitespace-only input passes this test but fails IsValidEmail, so it shows "Invalid
        // email address." rather than "Email is required.".
        if (!string.IsNullOrEmpty(email) )
        {
            validater.IsVisible = false;
            if (emailIsValid)
            {

                // The email is stored before the request is sent, so it stays in StateStorage even
                // when the request fails.
                StateStorage.Set("email",email);
                try
                {
                    await this.Navigation.PushModalAsync(showloader);
                    var viewmodel = new LoginViewModelNew();
                    var response = await viewmodel.SubmitForgetpasscode(email);
                     if (response.IsError())
                    {
                        // An error body that is not JSON, or lacks one of these keys, is shown as
                        // it is (a network failure gives a plain text message).
                        var messages = response.Message;
                        try
                        {
                            // Parse the JSON string to a JsonDocument
                            using (JsonDocument doc = JsonDocument.Parse(response.Message))
                            {
                                // Access the root element
                                JsonElement root = doc.RootElement;

                                // Access properties
                                var error = root.GetProperty("error").GetBoolean();
                                var status = root.GetProperty("status").GetInt32();
                                // If "message" holds JSON null, GetString returns null and the
                                // popup gets null as its text.
                                messages = root.GetProperty("message").GetString();
                                var data = root.GetProperty("data");
                            }
                        }
                        catch (Exception)
                        {
                            messages = response.Message;
                        }
                        // The loader is closed before the popup is pushed, so the popup is not
                        // stacked under the loader.
                        await showloader.Close();
                        var showPopuppage = new PopupPage(messages, "Reset Password");
                        await this.Navigation.PushModalAsync(showPopuppage);
                    
                    return;
                    }
                    else
                    {
                        // The flag and the three AppState fields are set before the popup is
                        // built, and the popup takes its text from those fields.
                        SetResetPasswordStatus(true);
                        AppState.Instance.ShowPopup = true;
                        AppState.Instance.PopupMessage =
                            "Password reset successful! Please login with your new password.";
                        AppState.Instance.PopupHeader = "Password Reset Successful";
                        var successPopup = new PopupPageSuccess(
                            AppState.Instance.PopupMessage,
                            AppState.Instance.PopupHeader,
                            "Back to Login"
                        );
                        try
                        {
                            await showloader.Close();
                            await this.Navigation.PushModalAsync(successPopup);
                            return;
                        }
                        catch (Exception ) { }
                 
                        return;
                    }

                }
                catch (Exception ) { }
            }
            else
            {
                validater.IsVisible = true;
                validater.Text = "Invalid email address.";
                validater.TextColor = Microsoft.Maui.Graphics.Color.FromHex("#FF0000");
                validater.FontSize = 10;
            }
        
        }
        else
        {
            validater.IsVisible = true;
            validater.Text = "Email is required.";
            validater.TextColor = Microsoft.Maui.Graphics.Color.FromHex("#FF0000");
            validater.FontSize = 10;


        }

    }


    /// <summary>
    /// These checks repeat the button's validation so the user sees feedback without submitting,
    /// but unlike the button they treat whitespace-only input as empty only via the regex.
    /// </summary>
    private void EmailInput_Unfocused(object sender, FocusEventArgs e)
   {
       // Check if the user field is empty
       var email = emailvalue.Text;
       var emailIsValid = IsValidEmail(email);
       if (string.IsNullOrEmpty(email))
       {
           // Handle empty input here
           validater.IsVisible = true;
           validater.Text = "Email is required.";
           validater.TextColor = Microsoft.Maui.Graphics.Color.FromHex("#FF0000");
           validater.FontSize = 10;

       }

       else if (!emailIsValid)
       {
           validater.IsVisible = true;
           validater.Text = "Invalid email address.";
           validater.TextColor = Microsoft.Maui.Graphics.Color.FromHex("#FF0000");
           validater.FontSize = 10;
       }

       else
       {
           validater.IsVisible = false;

       }

   }


    public static string GetUserDocumentPath()
    {
        string userDocPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // The result is the Documents folder joined with a fixed subfolder and "source.xml".
        return Path.Combine(userDocPath, "Dalmenix Client", "source.xml");
    }
    private void WriteXmlDocument()
    {
        // Load the existing XML file if it exists
        string sourceFilePath = GetUserDocumentPath();
        XDocument xmlDoc;
        // A missing file is replaced by a new in-memory document whose root is Authentication;
        // nothing is written until Save.
        if (File.Exists(sourceFilePath))
        {
            xmlDoc = XDocument.Load(sourceFilePath);
        }
        else
        {
            // Create a new XML document if file doesn't exist
            xmlDoc = new XDocument(new XElement("Authentication"));
        }

        // Find the 'Authentication' element
        var authElement = xmlDoc.Element("Authentication");

        // Element only inspects the document's root, so this branch is reached only when a loaded
        // file's root has a different name.
        if (authElement == null)
        {
            authElement = new XElement("Authentication");
            xmlDoc.Add(authElement);
        }

        // Update or add the elements with new values
        SetElementValue(authElement, "isResetPassword", "true");


        // Save the updated XML document
        xmlDoc.Save(sourceFilePath);
    }
    /// <summary>
    /// An existing child has its text replaced, and otherwise one is appended, so repeated calls
    /// keep a single element; Element matches only the first child with that name.
    /// </summary>
    private void SetElementValue(XElement root, string elementName, string value)
    {
        var element = root.Element(elementName);
        if (element != null)
        {
            element.Value = value;
        }
        else
        {
            root.Add(new XElement(elementName, value));
        }
    }
}
