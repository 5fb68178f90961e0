using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Licensemanager.Tests
{
    public class ManageFormTests
    {
        /// <summary>Opens ManageForm from the main window's Manage button and runs act on it.</summary>
        static List<string> Manage(Action<ManageForm> act, string path = null)
        {
            using (var main = new LicenseManager())
            {
                main.Show();
                return Ui.Run(() => Ui.Click(main, "btnManage"), act, path);
            }
        }

        static void Fill(ManageForm form, string name = "Jane Doe", string email = "jane@example.com", string key = "AB CD\tEF")
        {
            Ui.Get<TextBox>(form, "tbCompany").Text = "ACME";
            Ui.Get<TextBox>(form, "tbName").Text = name;
            Ui.Get<TextBox>(form, "tbEmail").Text = email;
            Ui.Get<TextBox>(form, "tbKey").Text = key;
        }

        static string Status(ManageForm form) => Ui.Get<ToolStripStatusLabel>(form, "statusLbl").Text;

        static string LastLogLine() => File.Exists("error.log") ? File.ReadLines("error.log").Last() : "";

        [Theory]
        [InlineData("btnActivate", " 54 ")]
        [InlineData("btnTrial", " 61 ")]
        public void RefusedActivationOrTrialIsLoggedAndNotReportedAsActiveTrial(string button, string loggedCode)
        {
            Manage(form =>
            {
                Fill(form);
                Ui.Click(form, button);
                Assert.Equal("Not activated", Status(form));
                Assert.Contains(loggedCode, LastLogLine());
                Assert.True(Ui.Get<Button>(form, "btnActivate").Enabled);
            });
        }

        [Fact]
        public void OfflineRequestHoldsProductKeyAndTypedMetadata()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            Manage(form =>
            {
                Fill(form);
                Ui.Click(form, "btnReq");
                Assert.Equal(path + " created", Status(form));
            }, path);
            string request = File.ReadAllText(path);
            foreach (var part in new[] { "PRODUCT_ID_PLACEHOLDER", "ABCDEF", "Jane Doe", "jane@example.com", "ACME" })
                Assert.Contains(part, request);
        }

        [Fact]
        public void AppliedOfflineActivationIsRefused()
        {
            string path = Path.GetTempFileName();
            Manage(form =>
            {
                Ui.Click(form, "btnOfflineAct");
                Assert.Equal("Error: 56", Status(form));
                Assert.Equal("Not activated", Ui.Get<Label>(form, "lblLic").Text);
            }, path);
        }

        [Theory]
        [InlineData("btnActivate", "", "jane@example.com", "KEY", "Enter name")]
        [InlineData("btnTrial", "Jane Doe", "jane@example", "KEY", "Enter valid e-mail")]
        [InlineData("btnReq", "Jane Doe", "jane@example.com", " ", "Enter license key")]
        public void InvalidInputShowsItsMessageAndAttemptsNothing(string button, string name, string email, string key, string message)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string log = LastLogLine();
            var messages = Manage(form =>
            {
                Fill(form, name, email, key);
                Ui.Click(form, button);
                Assert.Equal("", Status(form));
            }, path);
            Assert.Equal(new[] { message }, messages);
            Assert.Equal(log, LastLogLine());
            Assert.False(File.Exists(path));
        }
    }
}
