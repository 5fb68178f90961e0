using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Licensemanager.Tests
{
    public class ActivationFormTests
    {
        /// <summary>Opens ActivationForm as a host does, through CheckLicense(true), and runs act on it.</summary>
        static List<string> Activation(Action<ActivationForm> act, string path = null) =>
            Ui.Run(() => ActivationForm.CheckLicense(true), act, path);

        static void Fill(ActivationForm form, string name = "Jane Doe", string email = "jane@example.com")
        {
            Ui.Get<TextBox>(form, "textBoxCompany").Text = "ACME";
            Ui.Get<TextBox>(form, "textBoxName").Text = name;
            Ui.Get<TextBox>(form, "textBoxEmail").Text = email;
            Ui.Get<TextBox>(form, "productKeyBox").Text = "AB CD EF";
        }

        static string Status(ActivationForm form) => Ui.Get<ToolStripStatusLabel>(form, "toolStripStatus").Text;

        [Fact]
        public void CheckLicenseWarnsOpensTheFormAndReturnsNotValid()
        {
            ActivationForm.LicenseInfo info = null;
            var messages = Ui.Run<ActivationForm>(() => info = ActivationForm.CheckLicense(true), form =>
            {
                Assert.Equal("Trial has not started or has been tampered: 1", Status(form));
                Assert.False(Ui.Get<Button>(form, "deactivateBtn").Enabled);
                Assert.False(Ui.Get<Button>(form, "buttonGenOfflineDeactivation").Enabled);
            });
            Assert.Single(messages);
            Assert.StartsWith("Your trail version has expired", messages[0]);
            Assert.Equal("Not activated", info.Status);
            Assert.False(info.Valid);
        }

        [Theory]
        [InlineData("activateBtn", "Error code: 54 ")]
        [InlineData("activateTrialBtn", "Error code: 61 ")]
        public void ActivationAndTrialAreRefused(string button, string status)
        {
            Activation(form =>
            {
                Fill(form);
                Ui.Click(form, button);
                Assert.StartsWith(status, Status(form));
            });
        }

        [Fact]
        public void OfflineActivationRequestIsWritten()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            Activation(form =>
            {
                Fill(form);
                Ui.Click(form, "buttonGenOfflineActivation");
                Assert.Equal(path + " successfully created!", Status(form));
            }, path);
            Assert.Contains("ABCDEF", File.ReadAllText(path));
        }

        [Fact]
        public void OfflineActivationIsRefused()
        {
            Activation(form =>
            {
                Ui.Click(form, "buttonOfflineActivation");
                Assert.Equal("Error activating the license: 56", Status(form));
            }, Path.GetTempFileName());
        }

        [Theory]
        [InlineData("activateBtn", "", "jane@example.com", "You have to enter a name first!")]
        [InlineData("activateTrialBtn", "Jane Doe", "jane.example.com", "You have to enter an email address first!")]
        public void InvalidInputShowsItsMessageAndCallsNothing(string button, string name, string email, string message)
        {
            var messages = Activation(form =>
            {
                Fill(form, name, email);
                Ui.Click(form, button);
                Assert.Equal("Trial has not started or has been tampered: 1", Status(form));
            });
            Assert.Equal(message, messages[messages.Count - 1]);
        }
    }
}
