using Xamarin.Forms;

namespace Mimichat
{
    /// <summary>
    /// Incoming messages get the incoming cell, all others the outgoing one.
    /// </summary>
    public class MyDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate incoming = new DataTemplate(typeof(IncomingViewCell));
        readonly DataTemplate outgoing = new DataTemplate(typeof(OutgoingViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ((Message)item).IsIncoming ? incoming : outgoing;
        }
    }
}
