/*
 * Chat page that binds to a view model, sends the entry's text when Enter is pressed, turns a tap
 * on an incoming message into a reply prefilled with the sender's nick, and keeps the list
 * scrolled to the newest message. Scroll requests come from collection changes, page appearance
 * and construction, and are debounced through a shared cancellation source: each request cancels
 * the previous one and then waits 500 ms, so a burst of changes ends in one scroll.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mimichat.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageChat : ContentPage
    {
        PageChatViewModel viewModel;

        /// <summary>
        /// Replaced on every scroll request; only the newest request's token is left uncancelled.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        public PageChat()
        {
            InitializeComponent();

            BindingContext = viewModel = new PageChatViewModel();

            // Every change to the message collection, including additions, asks for a scroll.
            viewModel.Messages.CollectionChanged += (sender, e) => RefreshScroll();

            Appearing += (sender, args) =>
            {
                this.OnAppearing();
                RefreshScroll();
            };

            // The entry itself is passed as the command parameter, and focus is restored so typing
            // can continue after each send.
            SendEntry.Completed += (object sender, System.EventArgs e) => {
                viewModel.SendCommand.Execute(SendEntry); 
                SendEntry.Focus();
            };

            RefreshScroll();
        }

        public void RequestFocus() 
        {
            // The Focused handler is added once, however many replies are started.
            SendEntry.Focused -= MoveCaretToEnd;
            SendEntry.Focused += MoveCaretToEnd;
            SendEntry.Focus();
        }

        /// <summary>
        /// Reassigning the same text leaves the caret after it, so a prefilled "nick &gt; " is
        /// followed directly by the caret.
        /// </summary>
        void MoveCaretToEnd(object sender, FocusEventArgs args)
        {
            var text = SendEntry.Text;
            SendEntry.Text = "";
            SendEntry.Text = text; // please (Cannot set caret index before layout cycle.)
        }

        /// <summary>
        /// Selection is cleared whether or not a reply was started, so the same row can be picked
        /// again; any exception from the cast is ignored.
        /// </summary>
        void MessagesListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (MessagesListView.SelectedItem != null && ((Message)MessagesListView.SelectedItem).IsIncoming)
                {
                    // A FromNick of "bob" yields "bob > ".
                    SendEntry.Text = ((Message)MessagesListView.SelectedItem).FromNick + " > ";
                    RequestFocus();
                }

            }
            catch (Exception)
            {
            }
            MessagesListView.SelectedItem = null;
        }

        void MessagesListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
        }

        async void RefreshScroll()
        {

            if (viewModel.Messages.Count > 0)
            {

                // Cancels any scroll still waiting in its 500 ms delay.
                cts.Cancel();
                cts = new CancellationTokenSource();
                // The 2500 ms timeout is longer than the 500 ms delay, so normally only a newer
                // request cancels this one.
                cts.CancelAfter(2500);

                await ScrollToLastMessageAsync(cts.Token);
            }

        }

        async Task<bool> ScrollToLastMessageAsync(CancellationToken ct)
        {
            Console.WriteLine("Scroll ASKED !");
            await Task.Delay(500);

            if (!ct.IsCancellationRequested)
            {
                Console.WriteLine("Scroll LAUNCHED !");
                try
                {
                    // Lists of ten or fewer messages are never scrolled, nor is a hidden list.
                    if (viewModel.Messages.Count > 10 && MessagesListView.IsVisible)
                    {
                        Message item = this.viewModel.Messages[viewModel.Messages.Count - 1];
                        MessagesListView.ScrollTo(item, ScrollToPosition.MakeVisible, true);
                    }
                }
                catch (Exception)
                {
                }

            }

            // The result is true whether or not a scroll happened.
            return true;
        }

    }
}
