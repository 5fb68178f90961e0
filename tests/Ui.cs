using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Licensemanager.Tests
{
    /// <summary>
    /// Drives the forms as a user does: reads their private controls, presses buttons, and answers
    /// the message boxes and file dialogs they open (under Mono these are modal Forms).
    /// </summary>
    static class Ui
    {
        public static T Get<T>(object form, string field) =>
            (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        public static void Click(Form form, string button) => Get<Button>(form, button).PerformClick();

        /// <summary>
        /// Calls open, which shows a TForm modally; runs act on it once it is shown, then closes it.
        /// Meanwhile every message box is closed and its text returned in order, and every file
        /// dialog is answered with path.
        /// </summary>
        public static List<string> Run<TForm>(Action open, Action<TForm> act, string path = null) where TForm : Form
        {
            var messages = new List<string>();
            Exception failure = null;
            bool shown = false;
            var answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) => Answer(messages, path);
            var script = new Timer { Interval = 200 };
            script.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                script.Stop();
                shown = true;
                try { act(form); }
                catch (Exception ex) { failure = ex; }
                form.Close();
            };
            answer.Start();
            script.Start();
            try { open(); }
            finally { answer.Dispose(); script.Dispose(); }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.True(shown, typeof(TForm).Name + " was not shown");
            return messages;
        }

        static void Answer(List<string> messages, string path)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    messages.Add((string)text.GetValue(form));
                    form.Close();
                    continue;
                }
                var controls = All(form).ToList();
                var name = controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                var ok = controls.OfType<Button>().FirstOrDefault(b => b.Text == "Save" || b.Text == "Open");
                if (name == null || ok == null) continue;
                name.Text = path;
                ok.PerformClick();
            }
        }

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
