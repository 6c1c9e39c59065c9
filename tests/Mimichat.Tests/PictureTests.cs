/*
 * Exercises the profile-picture flow on the chat tests' logged-in app. Each upload writes a temp
 * file and puts its path in MEDIA_PICTURE. It then clicks a button on AddPicturePage and polls
 * until the page's BindingContext changes to the new picture URL. The tests check that the URL
 * reaches Settings.Profil, App.me and another peer, and that the server returns the same text.
 * They also check that a missing file or a failing upload changes nothing, and that tapping
 * avatars opens the ViewImage or AddPicturePage popup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Mimichat.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Mimichat.Tests
{
    /// <summary>The picture jobs, on the same logged-in app as the chat's.</summary>
    public partial class ChatTests
    {
        /// <summary>
        /// Writes the given text to a uniquely named .jpg in the temp folder, so every call gives a
        /// fresh path whose text can be compared with what the server later serves.
        /// </summary>
        static string Picture(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Looks only at direct Button children of the StackLayout inside the page's ScrollView;
        /// Single throws if no button or several buttons carry the text.
        /// </summary>
        static Button PictureButton(AddPicturePage page, string text) =>
            ((StackLayout)((ScrollView)page.Content).Content).Children.OfType<Button>().Single(b => b.Text == text);

        /// <summary>
        /// The view must have exactly one gesture recognizer and it must be a TapGestureRecognizer,
        /// or Single or the cast throws.
        /// </summary>
        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers.Single()).SendTapped(view);

        static View Avatar(Message message)
        {
            var list = Chat.FindByName<ListView>("MessagesListView");
            // Takes the cell at the message's index in ViewModel.Messages, so it relies on the
            // list's templated items following the collection's order.
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[ViewModel.Messages.IndexOf(message)];
            return ((Grid)cell.View).Children[0];
        }

        /// <summary>Clicks the button and waits for the page to show a new picture.</summary>
        static string Upload(AddPicturePage page, string button, string picture)
        {
            // BindingContext is an object, so the wait below compares references, and any newly
            // assigned string ends the wait.
            var before = page.BindingContext;
            Environment.SetEnvironmentVariable("MEDIA_PICTURE", picture);
            PictureButton(page, button).SendClicked();
            // Polls every 20 ms and fails the test after 10 seconds.
            TestPhone.Until(() => page.BindingContext != before);
            return (string)page.BindingContext;
        }

        [Fact]
        public void MyPhotoIsSentByCameraOrGallery()
        {
            // Profil is emptied so the waits on Profil below can only pass once the upload has
            // been stored.
            Settings.Profil = "";
            using (var bob = new Peer("m_bob"))
            {
                LogIn();
                ((IShellController)shell).OnFlyoutItemSelected(shell.Items[2]);
                var page = (AddPicturePage)shell.CurrentPage;
                Assert.Equal("https://api.adorable.io/avatars/115/abott@m_alice", page.BindingContext);

                // The camera and gallery buttons are both driven by the same MEDIA_PICTURE file.
                var url = Upload(page, "Envoyer ma photo via la caméra", Picture("shot"));
                Assert.StartsWith(Settings.ImagesUrl, url);
                TestPhone.Until(() => Settings.Profil == url);
                TestPhone.Until(() => App.me?.Profil == url);
                // The peer reads the new profile address through the server, keyed by this user's
                // App.myid.
                Assert.Equal(url, (string)bob.Users()[App.myid]["profil"]);
                // The served body equals the written text, so the file went up unchanged.
                Assert.Equal("shot", new HttpClient().GetStringAsync(url).Result);

                url = Upload(page, "Envoyer ma photo via ma galerie", Picture("pick"));
                Assert.Equal("pick", new HttpClient().GetStringAsync(url).Result);

                // A popup is pushed first so that Retour is shown to both return to PageChat and
                // empty the popup stack.
                PopupNavigation.Instance.PushAsync(new ViewImage(url));
                PictureButton(page, "Retour").SendClicked();
                Assert.IsType<PageChat>(shell.CurrentPage);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }
        }

        [Fact]
        public void MyPhotoChosenBeforeLogInIsKept()
        {
            // After logging out, a new launch builds the photo page with no profile loaded, and
            // the upload must still end up in Settings.Profil.
            LogOut();
            // A new launch, whose photo page is built with no profile loaded.
            var launched = TestPhone.Start(TestPhone.Server);
            ((IShellController)launched).OnFlyoutItemSelected(launched.Items[2]);
            var url = Upload((AddPicturePage)launched.CurrentPage, "Envoyer ma photo via ma galerie", Picture("pick"));
            TestPhone.Until(() => Settings.Profil == url);
        }

        [Fact]
        public void NoFileOrABadReplyChangesNothing()
        {
            LogIn();
            ((IShellController)shell).OnFlyoutItemSelected(shell.Items[2]);
            var page = (AddPicturePage)shell.CurrentPage;
            var before = page.BindingContext;
            var profil = Settings.Profil;
            var uploadUrl = Settings.UploadUrl;
            try
            {
                // With no file given, the camera click must leave the page and profile as they
                // were.
                Environment.SetEnvironmentVariable("MEDIA_PICTURE", null);
                PictureButton(page, "Envoyer ma photo via la caméra").SendClicked();
                Environment.SetEnvironmentVariable("MEDIA_PICTURE", Picture("shot"));
                // Points uploads at a missing path so the gallery upload gets a failing reply; the
                // finally block restores it for later tests on the same app.
                Settings.UploadUrl = Settings.ImagesUrl + "nowhere";
                PictureButton(page, "Envoyer ma photo via ma galerie").SendClicked();
                // No change is expected, so there is nothing to poll for; the pause gives any
                // background upload time to act before the checks.
                Thread.Sleep(500);
            }
            finally
            {
                Settings.UploadUrl = uploadUrl;
            }
            Assert.Same(before, page.BindingContext);
            Assert.Equal(profil, Settings.Profil);
        }

        [Fact]
        public void TappingAnIncomingAvatarShowsTheSendersPicture()
        {
            var picture = Settings.ImagesUrl + "bob.jpg";
            // The peer carries a picture address, which its messages' avatars show.
            using (var bob = new Peer("m_bob", picture))
            {
                LogIn();
                bob.Say("ma photo");
                Tap(Avatar(Received("ma photo")));

                var popup = Assert.IsType<ViewImage>(PopupNavigation.Instance.PopupStack.Single());
                Assert.Equal(picture, ((UriImageSource)popup.BindingContext).Uri.ToString());
                // The popup's only child closes it when tapped.
                Tap(((StackLayout)popup.Content).Children.Single());
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }
        }

        [Fact]
        public void TappingMyAvatarOpensMyPhotoPage()
        {
            LogIn();
            SendEntry.Text = "moi";
            SendEntry.SendCompleted();
            var mine = Received("moi");
            // The tap waits until the message's ObjAsv is set.
            TestPhone.Until(() => mine.ObjAsv != null);
            Tap(Avatar(mine));

            var popup = Assert.IsType<AddPicturePage>(PopupNavigation.Instance.PopupStack.Single());
            // The page is expected to be bound to the URI string that ASVConverter builds for
            // App.me with the ProfilPicture parameter.
            Assert.Equal(((UriImageSource)new Clients.UserApp.Converters.ASVConverter().Convert(App.me, null, "ProfilPicture", null)).Uri.ToString(), popup.BindingContext);
            var url = Upload(popup, "Envoyer ma photo via ma galerie", Picture("pick"));
            TestPhone.Until(() => Settings.Profil == url);
            PictureButton(popup, "Retour").SendClicked();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
