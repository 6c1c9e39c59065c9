/*
 * Covers app launch and the new-item page. Each test builds a fresh app with TestPhone.Start. The
 * first stores profile fields and launches twice, then checks that the session survives, the login
 * page is filled from Settings and a disconnect message is sent. The second saves and then cancels
 * a NewItemPage, checking MockDataStore and the modal stack.
 */
using System.Collections.Generic;
using Mimichat.Models;
using Mimichat.Services;
using Mimichat.Views;
using Xamarin.Forms;
using Xunit;

namespace Mimichat.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchKeepsTheSessionAndOpensTheFilledLoginPage()
        {
            Settings.Pseudo = "bob";
            Settings.Age = "31";
            Settings.Sexe = 1;
            Settings.Ville = "69001";
            var asked = new List<string>();
            // Subscribes before launching, so messages sent during startup are recorded.
            MessagingCenter.Subscribe<Application, string>(this, "msg.ui", (sender, arg) => asked.Add(arg));

            var shell = TestPhone.Start();
            var session = Settings.Session;
            // A second launch with the same settings must not replace the stored session.
            TestPhone.Start();

            Assert.NotEqual("", session);
            Assert.Equal(session, Settings.Session);
            var login = Assert.IsType<LoginPage>(shell.CurrentPage);
            Assert.Contains("disconnect_and_empty", asked);
            Assert.Equal("bob", login.FindByName<Entry>("Pseudo").Text);
            Assert.Equal("31", login.FindByName<Entry>("Age").Text);
            Assert.Equal(1, login.FindByName<Picker>("Sexe").SelectedIndex);
            Assert.Equal("69001", login.FindByName<Entry>("Ville").Text);
            Assert.IsType<FlyoutHeader>(shell.FlyoutHeader);
            MessagingCenter.Unsubscribe<Application, string>(this, "msg.ui");
        }

        [Fact]
        public void NewItemIsKeptOnSaveAndNotOnCancel()
        {
            var shell = TestPhone.Start();
            var page = new NewItemPage();
            shell.Navigation.PushModalAsync(page);
            // Toolbar item 1 saves the item and item 0 cancels.
            page.Item.Text = "Pain";
            ((IMenuItemController)page.ToolbarItems[1]).Activate();

            // The store is taken from DependencyService, the same lookup the page's save goes
            // through.
            var store = DependencyService.Get<MockDataStore>();
            Assert.Contains(page.Item, store.Items);
            Assert.Empty(shell.Navigation.ModalStack);

            // The count is taken after the save, so the cancel must add nothing to it.
            var count = store.Items.Count;
            page = new NewItemPage();
            shell.Navigation.PushModalAsync(page);
            ((IMenuItemController)page.ToolbarItems[0]).Activate();
            Assert.Equal(count, store.Items.Count);
            Assert.Empty(shell.Navigation.ModalStack);
        }
    }
}
