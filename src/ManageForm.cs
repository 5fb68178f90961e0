/*
 * Provides a dialog that activates, deactivates or starts a trial of a license through the
 * Cryptlex LexActivator library, either online or through offline request and response files. Each
 * action handler calls SetContext to pass product data and product id to the library, may store
 * metadata from the text boxes, calls the library, writes a result to the status strip and then
 * calls RefreshUiState. RefreshUiState queries license and trial state again, rewrites both status
 * labels and enables only the buttons that fit that state. The caller's callback runs after
 * state-changing calls that do not throw. Every text is shown in German or English, depending on
 * the constructor flag.
 */
using System;
using System.Windows.Forms;

namespace Licensemanager
{
    /// <summary>
    /// The form keeps no license state of its own: each refresh asks the library again instead of
    /// relying on the values it was given.
    /// </summary>
    public class ManageForm : Form
    {
        System.ComponentModel.IContainer components;
        /// <summary>
        /// Set once from isGerman. Every user-visible string picks its German or English variant
        /// from this flag.
        /// </summary>
        readonly bool bDe;
        /// <summary>
        /// Supplies the product name for the title, the starting status texts, and the product data
        /// and id that SetContext hands to the library.
        /// </summary>
        readonly ActivationForm.LicenseInfo _lic;
        /// <summary>
        /// Caller-supplied callback invoked after activation, deactivation, trial start and offline
        /// activation. Some handlers read _lic.Status into lblLic right after it.
        /// </summary>
        readonly Action _refresh;

        Label lblCompany, lblName, lblEmail, lblKey;
        TextBox tbCompany, tbName, tbEmail, tbKey;
        Button btnActivate, btnDeactivate, btnTrial, btnReq, btnDReq, btnOfflineAct;
        StatusStrip statusStrip1;
        ToolStripStatusLabel statusLbl;
        Label lblLicTitle, lblLic, lblTrialTitle, lblTrial;

        public ManageForm(ActivationForm.LicenseInfo lic, Action refresh, bool isGerman)
        {
            _lic = lic;
            _refresh = refresh;
            bDe = isGerman;

            // The controls must exist before the texts below are assigned. InitializeComponent
            // only sets English placeholders, which these lines overwrite.
            InitializeComponent();

            Text = (bDe ? "Lizenz verwalten – " : "Manage license – ") + lic.Product;
            lblLicTitle.Text = bDe ? "Status Lizenz:" : "Status license:";
            lblTrialTitle.Text = bDe ? "Status Trial:" : "Status trial:";
            lblCompany.Text = bDe ? "Firma:" : "Company:";
            // These values from _lic are shown only briefly, because RefreshUiState at the end of
            // the constructor replaces them with library results.
            lblLic.Text = _lic.Status;
            lblTrial.Text = _lic.TrialStatus;
            btnActivate.Text = bDe ? "Aktivieren" : "Activate";
            btnDeactivate.Text = bDe ? "Deaktivieren" : "Deactivate";
            btnTrial.Text = bDe ? "Trial starten" : "Start trial";
            btnReq.Text = bDe ? "Erzeuge Offline Aktivierung Datei" : "Generate Offline Activate Request";
            btnDReq.Text = bDe ? "Erzeuge Offline Deaktivierung Datei" : "Generate Offline Deactivate Request";
            btnOfflineAct.Text = bDe ? "Offline Aktivierung anwenden" : "Apply Offline Activation";

            RefreshUiState();
        }

        /// <summary>
        /// A thrown library exception is folded into its code, so each query ends as an int in
        /// which only 0 counts as genuine. Activate, offline request and offline apply are enabled
        /// only while not activated. Deactivate and the offline deactivation request are enabled
        /// only while activated. Trial is enabled only when neither the license nor the trial is
        /// genuine.
        /// </summary>
        private void RefreshUiState()
        {
            // Product data and id are set before both queries, the same as each handler does
            // before its own library calls.
            SetContext();
            int lic = 0;
            try { lic = Cryptlex.LexActivator.IsLicenseGenuine(); }
            catch (Cryptlex.LexActivatorException ex) { lic = ex.Code; LicenseManager.LogError(ex); }

            int trial = 0;
            try { trial = Cryptlex.LexActivator.IsTrialGenuine(); }
            catch (Cryptlex.LexActivatorException ex) { trial = ex.Code; LicenseManager.LogError(ex); }

            bool activated = (lic == 0);
            bool trialActive = (trial == 0);

            lblLic.Text = activated
                ? (bDe ? "Aktiviert" : "Activated")
                : (bDe ? "Nicht aktiviert" : "Not activated");

            // Trial codes map as follows: 0 is active, 69 is bad system time, 25 or 26 is expired,
            // and any other code, thrown or returned, reads as not activated. For example, an
            // exception carrying code 26 shows "Trial expired".
            if (trial == 0) lblTrial.Text = (bDe ? "Trial aktiv" : "Trial active");
            else if (trial == 69) lblTrial.Text = (bDe ? "Systemzeit weicht ab" : "Bad system time");
            else if (trial == 25 || trial == 26)
                lblTrial.Text = (bDe ? "Trial abgelaufen" : "Trial expired");
            else lblTrial.Text = (bDe ? "Nicht aktiviert" : "Not activated");

            btnActivate.Enabled = !activated;
            btnDeactivate.Enabled = activated;
            // Example: with no license and a trial query that yields 25, trialActive is false, so
            // Start trial stays enabled.
            btnTrial.Enabled = (!activated && !trialActive);
            btnReq.Enabled = !activated;
            btnDReq.Enabled = activated;
            btnOfflineAct.Enabled = !activated;
        }

        /// <summary>
        /// A return of 59 reads as license not found, 0 as deactivated, and any other code is
        /// appended to the failure text. An exception skips the callback and the lblLic update, but
        /// RefreshUiState still runs after the try.
        /// </summary>
        private void deactivateBtn_Click(object sender, EventArgs e)
        {
            try
            {
                SetContext();
                int ret = Cryptlex.LexActivator.DeactivateLicense();
                statusLbl.Text = ret == 59
                    ? (bDe ? "Lizenz nicht gefunden." : "License not found.")
                    : ret == 0
                        ? (bDe ? "Lizenz deaktiviert." : "License deactivated.")
                        : (bDe ? "Deaktivierung fehlgeschlagen: " : "Deactivation failed: ") + ret;
                _refresh();
                lblLic.Text = _lic.Status;
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                statusLbl.Text = Error(ex);
            }
            RefreshUiState();
        }

        /// <summary>
        /// If SetActivationMetadata fails, it has already shown a message box or error text, and
        /// the return leaves without calling RefreshUiState.
        /// </summary>
        private void activateBtn_Click(object sender, EventArgs e)
        {
            // Takes the exception's code if the call throws. A failed validation returns early,
            // before this point.
            int code = 0;
            try
            {
                SetContext();
                if (!SetActivationMetadata()) return;
                code = Cryptlex.LexActivator.ActivateLicense();
                _refresh();
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                // Code 92 shows two extra message boxes, one about VMs and one about system time,
                // before the shared error handling below.
                if (ex.Code == 92)
                {
                    MessageBox.Show(bDe
                        ? "Es sieht so aus als ob Sie das Programm in einer VM aktivieren möchten.\r\r Bitte verwenden Sie die Offline Aktivierung in einer VM!"
                        : "It looks like you are trying to activate a product in a VM.\r\r Please use the offline activation inside a VM!");
                    MessageBox.Show(bDe
                        ? "Falls Sie nicht in einer VM arbeiten stellen Sie sicher das die Systemzeit richtig ist!"
                        : "If you are not working in a VM, make sure the systemtime is correct!");
                }
                code = ex.Code;
                LicenseManager.LogError(ex);
                statusLbl.Text = Error(ex);
            }

            // This replaces the error text set in the catch block.
            statusLbl.Text = code == 0
                ? (bDe ? "Trial aktiv" : "Trial active")
                : code == 69
                    ? (bDe ? "Systemzeit weicht ab" : "Bad system time")
                    : code == 25 || code == 26
                        ? (bDe ? "Trial abgelaufen" : "Trial expired")
                        : (bDe ? "Nicht aktiviert" : "Not activated");
            RefreshUiState();
        }

        /// <summary>
        /// Unlike online activation, the metadata here is validated and stored before SetContext
        /// runs. The final status uses the same code-to-text mapping as the trial label in
        /// RefreshUiState.
        /// </summary>
        private void activateTrialBtn_Click(object sender, EventArgs e)
        {
            int code = 0;
            try
            {
                if (!SetTrialMetadata()) return;
                SetContext();
                code = Cryptlex.LexActivator.ActivateTrial();
                _refresh();
            }
            catch (Cryptlex.LexActivatorException ex)
            {
                code = ex.Code;
                LicenseManager.LogError(ex);
                statusLbl.Text = Error(ex);
            }

            statusLbl.Text = code == 0
                ? (bDe ? "Trial aktiv" : "Trial active")
                : code == 69
                    ? (bDe ? "Systemzeit weicht ab" : "Bad system time")
                    : code == 25 || code == 26
                        ? (bDe ? "Trial abgelaufen" : "Trial expired")
                        : (bDe ? "Nicht aktiviert" : "Not activated");
            RefreshUiState();
        }

        /// <summary>
        /// Runs the same name, e-mail and key checks as online activation before a path is asked
        /// for. The status text depends only on whether the chosen file exists after the call.
        /// </summary>
        private void buttonGenOfflineActivation_Click(object sender, EventArgs e)
        {
            if (!SetActivationMetadata()) return;
            var dlg = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt" };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            SetContext();
            Cryptlex.LexActivator.GenerateOfflineActivationRequest(dlg.FileName);
            statusLbl.Text = System.IO.File.Exists(dlg.FileName)
                ? (bDe ? dlg.FileName + " erstellt" : dlg.FileName + " created")
                : (bDe ? "Datei nicht erstellt" : "Not created");
            RefreshUiState();
        }

        /// <summary>
        /// Needs no form input: only the target path is asked for.
        /// </summary>
        private void buttonGenOfflineDeactivation_Click(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt" };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            SetContext();
            Cryptlex.LexActivator.GenerateOfflineDeactivationRequest(dlg.FileName);
            statusLbl.Text = System.IO.File.Exists(dlg.FileName)
                ? (bDe ? dlg.FileName + " erstellt" : dlg.FileName + " created")
                : (bDe ? "Datei nicht erstellt" : "Not created");
            RefreshUiState();
        }

        /// <summary>
        /// A return of 0 reports success, and any other code is shown as its number. The callback
        /// and the lblLic update run whatever the result is.
        /// </summary>
        private void buttonOfflineActivation_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "DAT files (*.dat)|*.dat|All files (*.*)|*.*" };
            if (dlg.ShowDialog() != DialogResult.OK) return;
            SetContext();
            int ret = Cryptlex.LexActivator.ActivateLicenseOffline(dlg.FileName);
            statusLbl.Text = ret == 0
                ? (bDe ? "Offline-Aktivierung OK" : "Offline activation OK")
                : (bDe ? "Fehler: " + ret : "Error: " + ret);
            _refresh();
            lblLic.Text = _lic.Status;
            RefreshUiState();
        }

        /// <summary>
        /// Each handler and RefreshUiState call this before using the library. The id is registered
        /// with the LA_USER permission flag.
        /// </summary>
        private void SetContext()
        {
            Cryptlex.LexActivator.SetProductData(_lic.Config.ProductData);
            Cryptlex.LexActivator.SetProductId(_lic.Config.ProductId, Cryptlex.LexActivator.PermissionFlags.LA_USER);
        }

        /// <summary>
        /// Checks only that "@" and "." both appear somewhere, so "a.b@c" passes and "a@b" fails.
        /// </summary>
        private bool ValidateEmail(string e) => e.Contains("@") && e.Contains(".");

        /// <summary>
        /// The name must not be blank and the e-mail must pass ValidateEmail. Company may be empty.
        /// On failure, focus moves to the offending box and false is returned. Five keys are
        /// stored: name, email, company, machine_name and cpu_count.
        /// </summary>
        private bool SetTrialMetadata()
        {
            if (string.IsNullOrWhiteSpace(tbName.Text))
            { MessageBox.Show(bDe ? "Bitte Namen eingeben" : "Enter name"); tbName.Focus(); return false; }
            if (!ValidateEmail(tbEmail.Text))
            { MessageBox.Show(bDe ? "Bitte gültige E-Mail eingeben" : "Enter valid e-mail"); tbEmail.Focus(); return false; }
            try
            {
                Cryptlex.LexActivator.SetTrialActivationMetadata("name", tbName.Text);
                Cryptlex.LexActivator.SetTrialActivationMetadata("email", tbEmail.Text);
                Cryptlex.LexActivator.SetTrialActivationMetadata("company", tbCompany.Text);
                Cryptlex.LexActivator.SetTrialActivationMetadata("machine_name", Environment.MachineName);
                Cryptlex.LexActivator.SetTrialActivationMetadata("cpu_count", Environment.ProcessorCount.ToString());
                return true;
            }
            catch (Cryptlex.LexActivatorException ex) { statusLbl.Text = Error(ex); return false; }
        }

        /// <summary>
        /// Runs the same checks as SetTrialMetadata plus a non-blank key check, then stores the
        /// same five keys as activation metadata. A library exception sets the status text and
        /// returns false, which makes callers stop.
        /// </summary>
        private bool SetActivationMetadata()
        {
            if (string.IsNullOrWhiteSpace(tbName.Text))
            { MessageBox.Show(bDe ? "Bitte Namen eingeben" : "Enter name"); tbName.Focus(); return false; }
            if (!ValidateEmail(tbEmail.Text))
            { MessageBox.Show(bDe ? "Bitte gültige E-Mail eingeben" : "Enter valid e-mail"); tbEmail.Focus(); return false; }
            if (string.IsNullOrWhiteSpace(tbKey.Text))
            { MessageBox.Show(bDe ? "Bitte Lizenzschlüssel eingeben" : "Enter license key"); tbKey.Focus(); return false; }
            try
            {
                Cryptlex.LexActivator.SetActivationMetadata("name", tbName.Text);
                Cryptlex.LexActivator.SetActivationMetadata("email", tbEmail.Text);
                Cryptlex.LexActivator.SetActivationMetadata("company", tbCompany.Text);
                Cryptlex.LexActivator.SetActivationMetadata("machine_name", Environment.MachineName);
                Cryptlex.LexActivator.SetActivationMetadata("cpu_count", Environment.ProcessorCount.ToString());
                // Tabs and spaces are removed, so "AB CD\tEF" becomes "ABCDEF".
                Cryptlex.LexActivator.SetLicenseKey(tbKey.Text.Replace("\t", "").Replace(" ", ""));
                return true;
            }
            catch (Cryptlex.LexActivatorException ex) { statusLbl.Text = Error(ex); return false; }
        }

        /// <summary>
        /// Produces, for example, "Error 26: " followed by the exception message.
        /// </summary>
        private string Error(Cryptlex.LexActivatorException ex) =>
            (bDe ? "Fehler " : "Error ") + $"{ex.Code}: {ex.Message}";

        /// <summary>
        /// Only the components container is disposed here. Child controls in Controls are disposed
        /// by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the controls by hand. Labels sit at X=12 and inputs at X=140, with each input 3
        /// px higher than its label. Rows are 35 apart from y=12, so the status rows are at 12 and
        /// 47 and the input rows at 82, 117, 152 and 187. A 50 px gap after the key row puts the
        /// button rows at 237 and 282. Buttons are 165 wide with 10 px gaps, so the columns start
        /// at 12, 187 and 362, ending at 527 inside the 540 px client width.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblLicTitle = new System.Windows.Forms.Label();
            this.lblLic = new System.Windows.Forms.Label();
            this.lblTrialTitle = new System.Windows.Forms.Label();
            this.lblTrial = new System.Windows.Forms.Label();

            // Zeilen: Company, Name, Email, Key
            this.lblCompany = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.lblKey = new System.Windows.Forms.Label();

            this.tbCompany = new System.Windows.Forms.TextBox();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.tbKey = new System.Windows.Forms.TextBox();

            this.btnActivate = new System.Windows.Forms.Button();
            this.btnDeactivate = new System.Windows.Forms.Button();
            this.btnTrial = new System.Windows.Forms.Button();

            this.btnReq = new System.Windows.Forms.Button();
            this.btnDReq = new System.Windows.Forms.Button();
            this.btnOfflineAct = new System.Windows.Forms.Button();

            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            // Koordinaten: Label-Spalte bei X=12, Input-Spalte bei X=140
            int X1 = 12, X2 = 140;
            int y = 12;

            // Status Lizenz/Trial
            this.lblLicTitle.AutoSize = true;
            this.lblLicTitle.Location = new System.Drawing.Point(X1, y);
            this.lblLicTitle.Text = "Status License:";
            this.lblLicTitle.Width = X2;

            this.lblLic.AutoSize = true;
            this.lblLic.Location = new System.Drawing.Point(X2, y);
            this.lblLic.Width = X2;
            y += 35;

            this.lblTrialTitle.AutoSize = true;
            this.lblTrialTitle.Location = new System.Drawing.Point(X1, y);
            this.lblTrialTitle.Text = "Status Trial:";
            this.lblTrialTitle.Width = X2;

            this.lblTrial.AutoSize = true;
            this.lblTrial.Location = new System.Drawing.Point(X2, y);
            this.lblTrial.Width = X2;
            y += 35;

            // Company
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(X1, y);
            this.lblCompany.Text = "Company:";
            this.tbCompany.Location = new System.Drawing.Point(X2, y - 3);
            this.tbCompany.Width = 370;
            y += 35;

            // Name
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(X1, y);
            this.lblName.Text = "Name:";
            this.tbName.Location = new System.Drawing.Point(X2, y - 3);
            this.tbName.Width = 370;
            y += 35;

            // Email
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(X1, y);
            this.lblEmail.Text = "Email:";
            this.tbEmail.Location = new System.Drawing.Point(X2, y - 3);
            this.tbEmail.Width = 370;
            y += 35;

            // Key
            this.lblKey.AutoSize = true;
            this.lblKey.Location = new System.Drawing.Point(X1, y);
            this.lblKey.Text = "Key:";
            this.tbKey.Location = new System.Drawing.Point(X2, y - 3);
            this.tbKey.Width = 370;
            y += 50;

            // Buttons Zeile 1
            int yb1 = y;
            int xBtn = 12;
            int wBtn = 165;

            this.btnActivate.Text = "Activate";
            this.btnActivate.Location = new System.Drawing.Point(xBtn, yb1);
            this.btnActivate.Click += new System.EventHandler(this.activateBtn_Click);
            this.btnActivate.Width = wBtn;
            this.btnActivate.Height = 30;

            this.btnDeactivate.Text = "Deactivate";
            this.btnDeactivate.Location = new System.Drawing.Point(xBtn + wBtn + 10, yb1);
            this.btnDeactivate.Click += new System.EventHandler(this.deactivateBtn_Click);
            this.btnDeactivate.Width = wBtn;
            this.btnDeactivate.Height = 30;

            this.btnTrial.Text = "Start Trial";
            this.btnTrial.Location = new System.Drawing.Point(xBtn + wBtn * 2 + 20, yb1);
            this.btnTrial.Click += new System.EventHandler(this.activateTrialBtn_Click);
            this.btnTrial.Width = wBtn;
            this.btnTrial.Height = 30;

            // Buttons Zeile 2
            y += 45;
            int yb2 = y;

            this.btnReq.Text = "Generate Offline Activate Request";
            this.btnReq.Location = new System.Drawing.Point(xBtn, yb2);
            this.btnReq.Click += new System.EventHandler(this.buttonGenOfflineActivation_Click);
            this.btnReq.Width = wBtn;
            this.btnReq.Height = 50;

            this.btnDReq.Text = "Generate Offline Deactivate Request";
            this.btnDReq.Location = new System.Drawing.Point(xBtn + wBtn + 10, yb2);
            this.btnDReq.Click += new System.EventHandler(this.buttonGenOfflineDeactivation_Click);
            this.btnDReq.Width = wBtn;
            this.btnDReq.Height = 50;

            this.btnOfflineAct.Text = "Apply Offline Activation";
            this.btnOfflineAct.Location = new System.Drawing.Point(xBtn + wBtn * 2 + 20, yb2);
            this.btnOfflineAct.Click += new System.EventHandler(this.buttonOfflineActivation_Click);
            this.btnOfflineAct.Width = wBtn;
            this.btnOfflineAct.Height = 50;

            // Statusstrip
            this.statusStrip1.Items.Add(this.statusLbl);
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;

            // Formgröße
            ClientSize = new System.Drawing.Size(540, 365);

            // Controls
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblCompany, lblName, lblEmail, lblKey,
                this.lblLicTitle, this.lblLic, this.lblTrialTitle, this.lblTrial,
                this.tbCompany, this.tbName, this.tbEmail, this.tbKey,
                this.btnActivate, this.btnDeactivate, this.btnTrial, this.btnReq, this.btnDReq, this.btnOfflineAct,
                this.statusStrip1
            });

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage";

            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
