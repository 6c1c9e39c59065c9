/*
 * Checks how a chat cell shows a message's sender and which cell a message gets. The tests cover
 * what ASVConverter gives for each parameter, including a message whose sender is still null, and
 * which cell type MyDataTemplateSelector creates for incoming and outgoing messages.
 */
using Mimichat;
using Mimichat.Clients.UserApp.Converters;
using Mimichat.Models;
using Xamarin.Forms;
using Xunit;

namespace Mimichat.Tests
{
    public class ChatCellTests
    {
        readonly ASVConverter converter = new ASVConverter();

        // Image sources and cells need the platform, and the cells the app's resources.
        public ChatCellTests() => TestPhone.Start();

        /// <summary>
        /// Calls the converter as a binding would; ASVConverter ignores the target type and
        /// culture, so any values do.
        /// </summary>
        object Convert(User user, string parameter) => converter.Convert(user, typeof(object), parameter, null);

        [Fact]
        public void PictureIsTheProfilOrTheGeneratedAvatar()
        {
            var picture = (UriImageSource)Convert(new User { Nick = "m_bob", Profil = "http://www.media.example/v2/images/a.jpg" }, "ProfilPicture");
            Assert.Equal("http://www.media.example/v2/images/a.jpg", picture.Uri.ToString());
            Assert.True(picture.CachingEnabled);
            // An empty Profil falls back to the avatar built from the nick, so "m_bob" gives
            // .../avatars/115/abott@m_bob.
            picture = (UriImageSource)Convert(new User { Nick = "m_bob", Profil = "" }, "ProfilPicture");
            Assert.Equal("https://api.adorable.io/avatars/115/abott@m_bob", picture.Uri.ToString());
        }

        [Fact]
        public void GenderGivesOneColourEach()
        {
            var man = Convert(new User { Gender = "Homme" }, "Gender");
            var woman = Convert(new User { Gender = "Femme" }, "Gender");
            Assert.NotEqual(man, woman);
            Assert.NotEqual(Color.Gray, man);
            Assert.NotEqual(Color.Gray, woman);
            // Only "Homme" and "Femme" have colours of their own; any other value, "?" here, falls
            // through to gray.
            Assert.Equal(Color.Gray, Convert(new User { Gender = "?" }, "Gender"));
        }

        [Fact]
        public void NoSenderGivesNoPictureGrayAndEmptyTexts()
        {
            // With no sender the converter reads the user through ?. and ??, so it gives a null
            // picture, gray and empty texts rather than throwing.
            Assert.Null(Convert(null, "ProfilPicture"));
            Assert.Equal(Color.Gray, Convert(null, "Gender"));
            Assert.Equal("", Convert(null, "Age"));
            Assert.Equal("", Convert(null, "City"));
            Assert.Equal("Lyon", Convert(new User { City = "Lyon" }, "City"));
            Assert.Equal("31", Convert(new User { Age = "31" }, "Age"));
        }

        [Fact]
        public void SelectorPicksTheCellByDirection()
        {
            var selector = new MyDataTemplateSelector();
            // CreateContent builds the cell itself, so this checks the cell type each template
            // makes, not just that some template came back.
            Assert.IsType<IncomingViewCell>(selector.SelectTemplate(new Message { IsIncoming = true }, null).CreateContent());
            Assert.IsType<OutgoingViewCell>(selector.SelectTemplate(new Message { IsIncoming = false }, null).CreateContent());
        }
    }
}
