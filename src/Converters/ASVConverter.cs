using System;
using System.Globalization;
using Mimichat.Models;
using Xamarin.Forms;

namespace Mimichat.Clients.UserApp.Converters
{
    /// <summary>
    /// Shows a message's sender (null until the user list names him) by the converter parameter:
    /// ProfilPicture, Gender, Age or City.
    /// </summary>
    public class ASVConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var user = value as User;
            switch (parameter as string)
            {
                case "ProfilPicture":
                    if (user == null)
                        return null;
                    // A user with no photo gets the same generated avatar as on his photo page.
                    var uri = string.IsNullOrEmpty(user.Profil) ? "https://api.adorable.io/avatars/115/abott@" + user.Nick : user.Profil;
                    return new UriImageSource { Uri = new Uri(uri), CachingEnabled = true };
                case "Gender":
                    return user?.Gender == "Homme" ? Color.Blue : user?.Gender == "Femme" ? Color.DeepPink : Color.Gray;
                case "Age":
                    return user?.Age ?? "";
                case "City":
                    return user?.City ?? "";
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
