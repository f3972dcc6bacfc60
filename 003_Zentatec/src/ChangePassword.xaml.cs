/*
 * Backs a change-password page with three masked entries (old, new, confirm), a pair of eye icons
 * per entry that toggle masking, and an error label under each entry. Blur handlers show per-field
 * messages as the user leaves a field. The button handler repeats the required checks, compares
 * new and confirm and enforces an 8-character minimum before calling the view model. On a failed
 * call the server message is read from JSON if it can be, and shown in a popup; on success a flag
 * is stored under "isPasschanged" and a success popup offers a way back to login.
 */
#nullable disable
using System.Linq;
using System.Text.Json;
using Dalmenix.Presentation.ViewModel;
using System.Text.RegularExpressions;
namespace Zentatec;


public partial class ChangePassword : ContentPage
{
    /// <summary>
    /// Each field starts masked with its "show" icon visible. The eye pairs (1/2 old, 3/4 new, 5/6
    /// confirm) are kept opposite, so one icon per field is visible, and the tap handlers below
    /// keep that pairing.
    /// </summary>
    public ChangePassword()
    {
        InitializeComponent();
        cpass.IsPassword = true;
        npass.IsPassword = true;
        opass.IsPassword = true;
        eye1.IsVisible = true;
        eye2.IsVisible = false;
        eye3.IsVisible = true;
        eye4.IsVisible = false;
        eye5.IsVisible = true;
        eye6.IsVisible = false;
    }
    /// <summary>
    /// Checks run in a fixed nested order and stop at the first failure, so each click updates only
    /// one field's label. Old, new and confirm must be non-blank, confirm must equal new exactly,
    /// and both must have at least 8 characters. The uppercase, lowercase, digit and
    /// special-character rules shown on blur are not checked here, so a value such as "abcdefgh"
    /// passes this handler.
    /// </summary>
    async void Button_Clicked(object sender, EventArgs e)
    {
        loader loder=new loader();
        string oldpass = opass.Text;
        string newpass = npass.Text;
        string confirmpassword = cpass.Text;
        // IsNullOrWhiteSpace treats a value of only spaces as missing, whereas the blur handlers
        // use IsNullOrEmpty and accept it.
        if (!string.IsNullOrWhiteSpace(oldpass))
        {
            currentpass.IsVisible = false;
            if (!string.IsNullOrWhiteSpace(newpass))
            {
                Newpass.IsVisible = false;
                if (!string.IsNullOrWhiteSpace(confirmpassword))
                {
                    if (confirmpassword == newpass)
                    {
                        // Count() is LINQ over the string's chars, so it equals Length. Both
                        // strings are equal at this point, so either test alone decides the
                        // result.
                        if (confirmpassword.Count() >= 8 && newpass.Count() >= 8)
                        {
                            confirmpass.IsVisible = false;


                            // The loader is pushed modally before the awaited request. It is
                            // closed on both the error path and the success path before a popup is
                            // pushed.
                            await Navigation.PushModalAsync(loder);

                           

                            LoginViewModelNew viewModel = new LoginViewModelNew();
                            var newResponse=await viewModel.HandleChangeInitialPassword(oldpass, newpass,confirmpassword );
                            confirmpass.IsVisible = false;
                         
                            if (newResponse.IsError())
                            {
                                // The error message is read as JSON that carries "error",
                                // "status", "message" and "data". A message that is not JSON or
                                // lacks one of them is shown as it is.
                                var message = newResponse.Message;
                                try
                                {
                                    using (JsonDocument doc = JsonDocument.Parse(newResponse.Message))
                                    {
                                        JsonElement root = doc.RootElement;
                                        var error = root.GetProperty("error").GetBoolean();
                                        var status = root.GetProperty("status").GetInt32();
                                        message = root.GetProperty("message").GetString();
                                        var data = root.GetProperty("data");
                                    }
                                }
                                catch (Exception)
                                {
                                    message = newResponse.Message;
                                }

                                // Half a second passes before the loader is closed and the error
                                // popup is pushed.
                                await Task.Delay(500);
                                await loder.Close();
                                PopupPage popupPage = new PopupPage(message,"Change Password");
                                await Navigation.PushModalAsync(popupPage);
                            }
                            else
                            {
                                // The flag is stored before the loader closes, so it is already
                                // set when the success popup appears.
                                SetResetPasswordStatus(true);
                                await loder.Close();
                                string messages = "Successfully reset your password. Please login with your new password.";
                                string heading = "Success";
                                PopupPageSuccess popupPage = new PopupPageSuccess(messages, heading,"Back to Login");
                                await Navigation.PushModalAsync(popupPage);

                            }

                            
                        }
                        else
                        {
                            charecterNewpass.Text = "Password must be at least 8 characters long";
                            charecterNewpass.IsVisible = true;
                        }
                    }
                    else
                    {
                        confirmpass.Text = "Password does not match.";
                        confirmpass.IsVisible = true;
                    }
                    
                }
                else {
                    confirmpass.Text = "Confirm Password is requried";
                    confirmpass.IsVisible = true;
                }
                   
            }
            else
            {
                Newpass.Text = "New Password is required";
                Newpass.IsVisible = true;
                charecterNewpass.IsVisible = false;
            }
        }
        else
        {
            currentpass.Text = "Old Password is required";
            currentpass.IsVisible = true;
        }
    }

    /// <summary>
    /// Writes the bool to StateStorage under the key "isPasschanged". This class only ever passes
    /// true.
    /// </summary>
    void SetResetPasswordStatus(bool status)
    {
        StateStorage.Set("isPasschanged", status);
    }
    /// <summary>
    /// Tapped_1/2 unmask and re-mask the old password, 3/4 the new one, and 5/6 the confirmation,
    /// each swapping its eye pair.
    /// </summary>
    private void TapGestureRecognizer_Tapped_1(object sender, TappedEventArgs e)
    {
        eye1.IsVisible = false;
        eye2.IsVisible = true;
        opass.IsPassword = false;
    }

    private void TapGestureRecognizer_Tapped_2(object sender, TappedEventArgs e)
    {
        opass.IsPassword = true;
        eye1.IsVisible = true;
        eye2.IsVisible = false;
    }

    private void TapGestureRecognizer_Tapped_3(object sender, TappedEventArgs e)
    {
        npass.IsPassword = false;
        eye3.IsVisible = false;
        eye4.IsVisible = true;
    }

    private void TapGestureRecognizer_Tapped_4(object sender, TappedEventArgs e)
    {
        npass.IsPassword = true;
        eye3.IsVisible = true;
        eye4.IsVisible = false;
    }

    private void TapGestureRecognizer_Tapped_5(object sender, TappedEventArgs e)
    {
        cpass.IsPassword = false;
        eye5.IsVisible = false;
        eye6.IsVisible = true;
    }

    private void TapGestureRecognizer_Tapped_6(object sender, TappedEventArgs e)
    {
        cpass.IsPassword = true;
        eye5.IsVisible = true;
        eye6.IsVisible = false;
    }

    /// <summary>
    /// Runs when the old-password entry loses focus and only toggles the required message: an empty
    /// or null value shows it, and anything else hides it.
    /// </summary>
    private void opass_Unfocused1(object sender, FocusEventArgs e)
    {
        string valid = opass.Text;
        if (string.IsNullOrEmpty(valid))
        {
            currentpass.Text = "Old Password is required";
            currentpass.IsVisible = true;
        }
        else
        {
            currentpass.IsVisible = false;
        }
    }

    /// <summary>
    /// Runs on blur of the new-password entry. After the empty check it tests the rules in order
    /// and shows only the first that fails: length, uppercase, lowercase, digit, then a character
    /// from the listed punctuation set. For example, "abc12345" has 8 characters but no uppercase
    /// letter, so the uppercase message appears even though the value also lacks a special
    /// character.
    /// </summary>
    private void opass_Unfocused2(object sender, FocusEventArgs e)
    {
        Newpass.IsVisible = false;
        string password = npass.Text;

        // Check if the password is empty
        if (string.IsNullOrEmpty(password))
        {
            Newpass.Text = "New Password is required";
            Newpass.IsVisible = true;
            charecterNewpass.IsVisible = false;
            return; // No need to proceed further
        }

        


        Newpass.IsVisible = false;
        // Check for different conditions and display error messages accordingly
        bool hasUpperCase = Regex.IsMatch(password, @"[A-Z]");
        bool hasLowerCase = Regex.IsMatch(password, @"[a-z]");
        bool hasDigit = Regex.IsMatch(password, @"[0-9]");
        // Only the punctuation listed inside the brackets counts, so characters such as '-', '_'
        // or a space do not satisfy this test.
        bool hasSpecialChar = Regex.IsMatch(password, @"[!@#$%^&*(),.?\"":{}|<>]");

        if (password.Length < 8)
        {
            charecterNewpass.Text = "Password must be at least 8 characters long";
            charecterNewpass.IsVisible = true;
        }
        else if (!hasUpperCase)
        {
            charecterNewpass.Text = "Password must contain at least one uppercase letter";
            charecterNewpass.IsVisible = true;
        }
        else if (!hasLowerCase)
        {
            charecterNewpass.Text = "Password must contain at least one lowercase letter";
            charecterNewpass.IsVisible = true;
        }
        else if (!hasDigit)
        {
            charecterNewpass.Text = "Password must contain at least one digit";
            charecterNewpass.IsVisible = true;
        }
        else if (!hasSpecialChar)
        {
            charecterNewpass.Text = "Password must contain at least one special character";
            charecterNewpass.IsVisible = true;
        }
        else
        {
            // Password is valid
            charecterNewpass.IsVisible = false;
        }


    }
    /// <summary>
    /// Only the confirm entry's emptiness is checked here; whether it matches the new password is
    /// checked on button click.
    /// </summary>
    private void opass_Unfocused3(object sender, FocusEventArgs e)
    {
        string valid = cpass.Text;
        string oldpassword = opass.Text;
        string newpassword = npass.Text;
        string confirmpassword = cpass.Text;
        if (string.IsNullOrEmpty(valid))
        {
            confirmpass.Text = "Confirm password is required ";
            confirmpass.IsVisible = true;
        }
        else
        {
            confirmpass.IsVisible = false;
        }
        
    }

    /// <summary>
    /// Compares the confirmation with the new password using an ordinal, case-sensitive comparison.
    /// If they differ, it returns false and shows the label under the new-password entry; otherwise
    /// it returns true without touching any label. It does not check emptiness or length.
    /// </summary>
    public bool ValidateChangePasswordForm()
    {
        string oldpassword = opass.Text;
        string confirmpassword = cpass.Text;
        string newpassword = npass.Text;
        if (!confirmpassword.Equals(newpassword))
        {
            Newpass.Text = "New Password is required";
            Newpass.IsVisible = true;
            return false;
        }

        return true;
    }
}
