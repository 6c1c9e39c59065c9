/*
 * Holds one chat message for data binding. Each settable property stores into a private field
 * through SetProperty, which raises a change notification only when the value differs. The display
 * time and the attachment flag are read-only and derived from stored fields on each read. The chat
 * view model fills ObjAsv later by looking up UniqIds in its user list.
 */
using System;
using Xamarin.Forms;
using MvvmHelpers;
using ImageCircle.Forms.Plugin.Abstractions;
using Humanizer;
using Mimichat.Services;
using Mimichat.Models;

namespace Mimichat
{
    public class Message : ObservableObject
    {
        private string text;
        private DateTime messageDateTime;
        private bool isIncoming;
        private string attachementUrl;
        private string fromNick;
        private bool tome;
        private User objasv;

        public string Text
        {
            get => this.text;
            set => SetProperty(ref this.text, value);
        }

        public DateTime MessageDateTime
        {
            get => this.messageDateTime;
            set => SetProperty(ref this.messageDateTime, value);
        }

        public string MessageTimeDisplay
        {
            // Humanize turns the stored time into wording relative to the current time, so the
            // text depends on when it is read as well as on MessageDateTime.
            get => this.MessageDateTime.Humanize();
        }

        public bool IsIncoming
        {
            get => this.isIncoming;
            set => SetProperty(ref this.isIncoming, value);
        }

        /// <summary>
        /// True for any non-empty URL; null and "" both count as no attachment.
        /// </summary>
        public bool HasAttachement => !string.IsNullOrEmpty(this.attachementUrl);

        public string AttachementUrl
        {
            get => this.attachementUrl;
            set => SetProperty(ref this.attachementUrl, value);
        }

        public string FromNick
        {
            get => this.fromNick;
            set => SetProperty(ref this.fromNick, value);
        }

        public string ToNick
        {
            get => this.toNick;
            set => SetProperty(ref this.toNick, value);
        }
        public bool ToMe
        {
            get => this.tome;
            set => SetProperty(ref this.tome, value);
        }

        public string UniqIds
        {
            get => this.uniqids;
            set => SetProperty(ref this.uniqids, value);
        }

        public User ObjAsv
        {
            get => this.objasv;
            set => SetProperty(ref this.objasv, value);
        }
        public Color GenderColor
        {
            get => this.gendercolor;
            set => SetProperty(ref this.gendercolor, value);
        }

        /// <summary>
        /// These three start with a value: ToNick and UniqIds as an empty string rather than null,
        /// GenderColor as gray.
        /// </summary>
        private string toNick = "";
        private string uniqids = "";
        private Color gendercolor = Color.Gray;
    }
}
