/*
 * Login screen that fills its fields from stored Settings, then on the button saves them back,
 * asks the shell to connect the chat and navigates to the "//main" route. Each time the page
 * appears it also broadcasts "disconnect_and_empty" on "msg.ui", so returning here goes with a
 * disconnect request.
 */
using System;
using Xamarin.Forms;
 
namespace Mimichat.Views
{
    public partial class LoginPage : ContentPage
    {
     public LoginPage()
        {
            InitializeComponent();

           // This runs on every appearance, not only the first, so the message is sent again each
           // time the user comes back to this page.
           Appearing += (sender, args) =>
            {
                OnAppearing();
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "msg.ui", "disconnect_and_empty");
            };
        try
            {
                Pseudo.Text = Settings.Pseudo;
                Age.Text = Settings.Age;
                Sexe.SelectedIndex = Settings.Sexe;
                Ville.Text = Settings.Ville;
            } 
        catch (Exception)
            {
                // If reading any stored value throws, the settings are cleared; fields already
                // filled before the throw keep their values.
                Settings.ClearSettings();
            }
        }
        
    protected async void OnClicked(object source, EventArgs args)
        {
            // Hide keyboard
            Pseudo.Unfocus();
            Age.Unfocus();
            Sexe.Unfocus();
            Ville.Unfocus();
            // Then save and connect
            Settings.Pseudo = Pseudo.Text.ToString();
            // A null Text throws here; an empty one is saved as it is.
            Settings.Age = Age.Text.ToString();
            Settings.Sexe = Sexe.SelectedIndex;
            Settings.Ville = Ville.Text.ToString();
            ((AppShell)Application.Current.MainPage)?.ConnectChat();

            // And go to main chat
            await Shell.Current.GoToAsync("//main");
        }
    }
} 
