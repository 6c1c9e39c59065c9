/*
 * Stores the user's profile and the server addresses as named values in the platform settings
 * store supplied by the Settings plugin. Each property reads its value under a fixed key constant
 * and falls back to the paired default when nothing is stored. It writes by adding the value under
 * that key or replacing the one already there. ClearSettings drops every stored value, after which
 * all getters return their defaults again.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Mimichat
{
    public static class Settings
    {

        #region Setting Constants

        /// <summary>
        /// Values are saved under these key strings. Renaming one leaves values saved under the old
        /// name unreachable, so the getter returns the default.
        /// </summary>
        private const string pseudo = "pseudo";
        private static readonly string pseudodefault = string.Empty;

        private const string age = "age";
        private static readonly string agedefault = string.Empty;

        private const string sexe = "sexe";
        /// <summary>
        /// The only integer setting; with nothing stored it reads as 0.
        /// </summary>
        private static readonly int sexedefault = 0;

        private const string ville = "ville";
        private static readonly string villedefault = string.Empty;
        
        private const string profil = "profil";
        private static readonly string profildefault = string.Empty;

        private const string session = "session";
        private static readonly string sessiondefault = string.Empty;

        private const string chatserver = "chatserver";
        /// <summary>
        /// These default endpoints apply only while no value is stored under the matching key,
        /// including after ClearSettings.
        /// </summary>
        private static readonly string chatserverdefault = "wss://chat-server.example:8443/proxy";

        private const string uploadurl = "uploadurl";
        private static readonly string uploadurldefault = "https://www.media.example/v2/upload.php";

        private const string imagesurl = "imagesurl";
        private static readonly string imagesurldefault = "http://www.media.example/v2/images/";

        #endregion

        /// <summary>
        /// Resolved from CrossSettings.Current on every access rather than cached in a field.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }


        public static string Pseudo
        {
            get => AppSettings.GetValueOrDefault(pseudo, pseudodefault);
            // AddOrUpdateValue overwrites an existing value under the key, so each setter replaces
            // what was stored.
            set => AppSettings.AddOrUpdateValue(pseudo, value);
        }

        public static string Age
        {
            get => AppSettings.GetValueOrDefault(age, agedefault);
            set => AppSettings.AddOrUpdateValue(age, value);
        }

        public static int Sexe
        {
            get => AppSettings.GetValueOrDefault(sexe, sexedefault);
            set => AppSettings.AddOrUpdateValue(sexe, value);
        }

        public static string Ville
        {
            get => AppSettings.GetValueOrDefault(ville, villedefault);
            set => AppSettings.AddOrUpdateValue(ville, value);
        }
        public static string Profil
        {
            get => AppSettings.GetValueOrDefault(profil, profildefault);
            set => AppSettings.AddOrUpdateValue(profil, value);
        }

        public static string Session
        {
            get => AppSettings.GetValueOrDefault(session, sessiondefault);
            set => AppSettings.AddOrUpdateValue(session, value);
        }

        public static string ChatServer
        {
            get => AppSettings.GetValueOrDefault(chatserver, chatserverdefault);
            set => AppSettings.AddOrUpdateValue(chatserver, value);
        }

        public static string UploadUrl
        {
            get => AppSettings.GetValueOrDefault(uploadurl, uploadurldefault);
            set => AppSettings.AddOrUpdateValue(uploadurl, value);
        }

        public static string ImagesUrl
        {
            get => AppSettings.GetValueOrDefault(imagesurl, imagesurldefault);
            set => AppSettings.AddOrUpdateValue(imagesurl, value);
        }

        public static void ClearSettings()
        {
            AppSettings.Clear();
        }

    }
}
