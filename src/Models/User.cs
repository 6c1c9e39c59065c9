namespace Mimichat.Models
{
    /// <summary>
    /// A user online in the chat, as the server's user list describes him.
    /// </summary>
    public class User
    {
        public string Nick { get; set; }
        public string Age { get; set; }
        public string Gender { get; set; }
        public string City { get; set; }
        public string Profil { get; set; }
    }
}
