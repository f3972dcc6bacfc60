/*
 * A modal page asks the user why they are pausing work and records a BREAK work-status entry. The
 * constructor fills the picker from the company configuration's break reasons, with a placeholder
 * at index 0 and "Other" at the end. Choosing "Other" shows a free-text field and enlarges the
 * popup border. On confirm, the picker index is mapped back to a configured reason or to an ad hoc
 * "Other" reason, and the entry is recorded. On success the nav bar is switched to its play image.
 * Cancel restarts the shared timer and closes the page only when that timer is not running.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Layouts;
using Zentatec;

namespace Zentatec;

public partial class BreakReasonPopup : ContentPage
{
    /// <summary>
    /// The order of BreakReasons must match the picker items shifted by one, because both
    /// populatePicker and BTNBreak_Clicked rely on that offset.
    /// </summary>
    private CompanyConfiguration appDataCompanyConfiguration;
    private readonly WorkStatusUtility _workStatusUtility;
    private NavBar _navBar;
    public BreakReasonPopup(CompanyConfiguration configuration,WorkStatusUtility workStatusUtility, NavBar navBar)
    {
        InitializeComponent();
        appDataCompanyConfiguration = configuration;
        _workStatusUtility = workStatusUtility;
        _navBar = navBar;
        populatePicker();
         OtherBreak.IsVisible = false;
    }
    private void OnPickerSelectedIndexChanged(object sender, EventArgs e)
    {
        if (sender is Picker picker)
        {
            int selectedIndex = picker.SelectedIndex;

            // Check if the first index is selected
            if (selectedIndex == 0)
            {
                LBLComment.IsVisible = false;
                OtherBreak.IsVisible = false;
                Border popupBorder = this.Content.FindByName<Border>("PopupBorder");
        if (popupBorder != null)
        {
            // 231 is the height used whenever the comment field is hidden, and 421 the height used
            // when it is shown.
            popupBorder.HeightRequest = 231; // Set the height as needed
        }

            }

            // A SelectedIndex of -1 means nothing is selected, so visibility and height are left
            // as they are.
            if ( selectedIndex != -1 )
            {
                

                // With three configured reasons the picker holds five items, so "Other" sits at
                // index 4.
                if (selectedIndex == picker.Items.Count - 1) // 0-based index
                {
                    LBLComment.IsVisible = true;
                    OtherBreak.IsVisible = true;
                    
                    Border popupBorder = this.Content.FindByName<Border>("PopupBorder");
        if (popupBorder != null)
        {
            popupBorder.HeightRequest = 421; // Set the height as needed
        }
                }
                else

            {
                LBLComment.IsVisible = false;
                OtherBreak.IsVisible = false;
                Border popupBorder = this.Content.FindByName<Border>("PopupBorder");
        if (popupBorder != null)
        {
            popupBorder.HeightRequest = 231;
        }

            }
            }
        }
    }

   private async void BTNBreak_Clicked(object sender, EventArgs e)
{
    try
    {
        // The start time is the moment the button is pressed, in Unix seconds UTC.
        long startTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        WorkStatusLog.LogWorkStatus status = WorkStatusLog.LogWorkStatus.BREAK;
         int selectedPickerIndex = reasonPicker.SelectedIndex;

        // Use the adjusted index to find the corresponding BreakReason
        BreakReason breakReason = null;
        
        int totalBreakReasons = appDataCompanyConfiguration.BreakReasons?.Count ?? 0;
        // Index 0 is the placeholder, so breakReason stays null and the user gets the "select a
        // valid reason" popup.
        if (selectedPickerIndex > 0)
        {
            // For example, picker index 2 maps to adjustedIndex 1, the second configured reason.
            // With three reasons, index 4 maps to 3, which equals the total and so means "Other".
            int adjustedIndex = selectedPickerIndex - 1;

            if (adjustedIndex < totalBreakReasons)
            {
                // Get the corresponding break reason
                breakReason = appDataCompanyConfiguration.BreakReasons[adjustedIndex];
            }
            else if (adjustedIndex == totalBreakReasons)
            {
                // The "Other" reason is built here and carries the text typed into OtherBreak as
                // is.
                breakReason = new BreakReason
                {
                    Title = "Other",
                    OtherReason = OtherBreak.Text
                };
            }
            else{
                breakReason = null;
                }


        }
        if(breakReason!=null){

        
        Response response = await WorkStatusUtility.RecordWorkStatusLogAsync(startTime, status, breakReason);

        if(!response.IsError())
        // Display success message
        {PopupPageSuccess2 popup = new PopupPageSuccess2("Timer has been paused." , "Timer has been paused",
           async () =>
           {
            // The success popup's callback switches both nav bar images to play and pops a modal
            // page.
            _navBar.updatePlayPauseButtonImage("play.png");
            _navBar.setPlayButtonImage("play.png");
            await Application.Current.MainPage.Navigation.PopModalAsync();
            
           });
        await Application.Current.MainPage.Navigation.PushModalAsync(popup);}
        else{
            PopupPage popup =  new PopupPage("ERROR","OK");
            await this.Navigation.PushModalAsync(popup);
        }
        }else{
             PopupPage popup =  new PopupPage("Please Select a valid break reason","ERROR");

            await this.Navigation.PushModalAsync(popup);
        }
    }
    catch (Exception)
    {
        // Any exception thrown by the recording call or by navigation ends up at this generic
        // error popup.
        PopupPage popup =  new PopupPage("","Error");
            await this.Navigation.PushModalAsync(popup);
    }
}

    private async void BTNCancel_Clicked(object sender, EventArgs e)
    {if (!SharedTimer.IsRunning)
            {
                // Start the timer 
                SharedTimer.StartTimer();
                _navBar.startTimer();
                await Application.Current.MainPage.Navigation.PopModalAsync();
                _navBar.updatePlayPauseButtonImage("pause.png");
            }
    }
    private void populatePicker()
    {
        if (appDataCompanyConfiguration?.BreakReasons != null)
        {
           

            // The picker is cleared first so items are not added twice. Setting index 0 afterwards
            // fires the selection handler, which hides the comment field.
            reasonPicker.Items.Clear();

            // Add the additional item at the beginning
            reasonPicker.Items.Add("Select a reason");
            foreach (var reason in appDataCompanyConfiguration.BreakReasons)
            {
                reasonPicker.Items.Add(reason.Title);
            }
            reasonPicker.Items.Add("Other"); // "Other" is the last item
            // Set the SelectedIndex to the first item
            reasonPicker.SelectedIndex = 0;
        }
    }
}
