using System.Xml.Linq;
using Dalmenix.Presentation.ViewModel;

namespace Zentatec;

/// <summary>
/// The sign-in page: email, password and Remember me, through LoginViewModelNew.
/// </summary>
public partial class MainPage : ContentPage
{
    private readonly LoginViewModelNew viewModel = new LoginViewModelNew();

    public MainPage()
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private void TogglePassword_Clicked(object sender, EventArgs e)
    {
        passwordEntry.IsPassword = !passwordEntry.IsPassword;
        togglePassword.Source = passwordEntry.IsPassword ? "eye.png" : "eyeslash.png";
    }

    private async void ForgotPassword_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("//ResetPassword");
    }

    private async void Login_Clicked(object sender, EventArgs e)
    {
        // The credentials and the Remember me choice are kept first, so that a forced sign-in
        // from the "Account Already Active" confirm can use them.
        StateStorage.Set("uemail", viewModel.EmailTxtInput);
        StateStorage.Set("uPassword", viewModel.PasswordTxtInput);
        StateStorage.Set("Ischecked", rememberMe.IsChecked);

        Response response = await viewModel.SubmitLoginBtnAsync(viewModel.EmailTxtInput, viewModel.PasswordTxtInput);

        if (response.IsError() && response.Message != null && response.Message.Contains("already active"))
        {
            await Navigation.PushModalAsync(new Popupconfirm(response.Message, "Account Already Active", "Yes", "No"));
            return;
        }
        await CompleteLogin(response);
    }

    /// <summary>
    /// Signs in again with the stored email and password, ending the session on the other device.
    /// </summary>
    public async Task forcelogin()
    {
        string email = StateStorage.GetCurrentState<string>("uemail");
        string password = StateStorage.GetCurrentState<string>("uPassword");
        Response response = await viewModel.FourceLoginClick(email, password);
        await CompleteLogin(response);
    }

    private async Task CompleteLogin(Response response)
    {
        if (response.IsError())
        {
            await Shell.Current.Navigation.PushModalAsync(new PopupPage(response.Message, "Login Failed"));
            return;
        }

        StateStorage.Set("IsLoged", true);
        if (StateStorage.GetCurrentStateAsBool("Ischecked") == true)
        {
            string path = App.GetUserDocumentPath();
            XDocument configFile = XDocument.Load(path);
            configFile.Root.SetElementValue("Rememberme", "True");
            configFile.Save(path);
        }

        (Application.Current as App)?.startPeriodicTimer();
        // The work timer runs from each sign-in; only the first NavBar of the app starts it.
        SharedTimer.StartTimer();
        if (StateStorage.GetCurrentStateAsBool("isNewUser") == true)
        {
            await Shell.Current.GoToAsync("//ChangePassword");
        }
        else
        {
            await Shell.Current.GoToAsync("//Dashboard");
        }
    }

    public async void ShowLogoutSuccessPopup()
    {
        await Navigation.PushModalAsync(new PopupPageSuccess("You have been logged out successfully.", "Logged Out", "OK"));
    }
}
