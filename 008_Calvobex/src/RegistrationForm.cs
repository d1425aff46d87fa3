/*
 * Runs a modal registration dialog that collects a product key and an email address entered twice,
 * lets the user pick one of two registration modes, and submits a serialized envelope through an
 * uploader. On load, the envelope built in the constructor is serialized into a read-only text box
 * and the uploader is started. On Register, the input is validated and the envelope is stamped
 * with the current UTC time and serialized again. A periodic progress animation then starts, and
 * one of two submit methods is called depending on the selected radio button. Result callbacks are
 * passed to the form's thread with BeginInvoke, where the returned LabelKind is stored in
 * LicenseResult and the dialog closes with OK.
 */
using System;
using System.ComponentModel; // required to utilize Control Containers, etc.
using System.Drawing; // required to utilize the Drawing Functions
using System.Diagnostics; // required to use Debug function
using System.Windows.Forms; // required to utilize Control objects, etc.
using Calvobex.GoogleMap.Properties;

/// <summary>
/// Requests Product Registration from the End-User.
/// </summary>
internal partial class RegistrationForm : Form
{

#region - - - - T h e   R e g i s t r a t i o n   F o r m   C l a s s   D e c l a r a t i o n - - - -

    /// <summary>
    /// Holds the value delivered by whichever submit callback completes; it starts as (LabelKind)1
    /// from the constructor and keeps that value if the dialog is cancelled.
    /// </summary>
    internal LabelKind LicenseResult
    {
        get
        {
            return licenseResult;
        }
        private set
        {
            licenseResult = value;
        }
    }

    /// <summary>
    /// Each submission sends this value, not the product key text box, which is read into keyInput
    /// instead; it stays empty unless a caller sets it before Register is clicked.
    /// </summary>
    internal string ProductKey
    {
        get
        {
            return productKey;
        }
        set
        {
            productKey = value;
        }
    }

    internal bool OnlineSelected
    {
        get
        {

            // The same check RegisterButton_Click uses to choose SubmitSecondReport over
            // SubmitFirstReport.
            return onlineRadioButton.Checked;
        }
    }

    // default constructor the only constructor of this class.
    // it sets up the handlers and events of the form.
    internal RegistrationForm()
    {
        InitializeComponent();

        // These delegates are created once here so that every BeginInvoke call reuses them.
        progressHandler = new SignalHandler(UpdateProgress);
        firstResultHandler = new ResultCallback(CompleteFirst);
        secondResultHandler = new ResultCallback(CompleteSecond);
        serializer = new EnvelopeSerializer();

        // Progress ticks reach OnProgressTick, and uploader results reach OnFirstResult and
        // OnSecondResult; all three marshal to the form's thread before touching controls.
        progressTask = new PeriodicTask { Callback = new SignalHandler(OnProgressTick) };
        dwk = new FormUploader { PrimaryCallback = new ResultCallback(OnFirstResult), SecondaryCallback = new ResultCallback(OnSecondResult) };

        // This replaces the title set in InitializeComponent.
        this.Text = "Google Map Registration";
        productKey = string.Empty;
        keyInput = string.Empty;
        email = string.Empty;
        confirmEmail = string.Empty;
        progressMessage = "Registering Product (please wait until it is finished) ";
        // The same envelope instance is serialized for display on Load and then stamped and
        // serialized again on Register.
        dwl = EnvelopeSerializerBase.CreateEnvelope();
        LicenseResult = (LabelKind)1;
        // Both radio buttons have AutoCheck off, so their checked state only changes through this
        // code and the click handlers.
        offlineRadioButton.Checked = false;
        onlineRadioButton.Checked = true;

        // Events are wired after InitializeComponent, because the controls must exist first.
        Load += new EventHandler(RegistrationForm_Load);
        FormClosing += new FormClosingEventHandler(RegistrationForm_FormClosing);
        offlineRadioButton.Click += new EventHandler(OfflineRadioButton_Click);
        onlineRadioButton.Click += new EventHandler(OnlineRadioButton_Click);
        registerButton.Click += new EventHandler(RegisterButton_Click);
        cancelButton.Click += new EventHandler(CancelButton_Click);
    }


    private void ShowInfo(string a, bool b)
    {
        infoLabel.Text = a;
        // Red marks validation errors and blue marks neutral or progress text.
        infoLabel.ForeColor = b ? Color.Red : Color.Blue;
    }

    // tries parse all registration information and varifies the format of the information.
    private bool ValidateInput()
    {
        string strError = string.Empty;
        // Checks run in order and stop at the first failure, so only one message shows; for
        // example, a filled key with an empty email shows the email message.
        ShowInfo(strError, false);

        keyInput = productKeyTextBox.Text;
        if (string.IsNullOrEmpty(keyInput))
        {
            ShowInfo("Please provide a valid product key", true);
            return false;
        }

        email = emailTextBox.Text; // the email is stored
        if (string.IsNullOrEmpty(email))
        {
            ShowInfo("Please provide a valid email address", true);
            return false;
        }

        confirmEmail = confirmEmailTextBox.Text;// the confirm email stored
        if (string.IsNullOrEmpty(confirmEmail))
        {
            ShowInfo("Please confirm your email address", true);
            return false;

        }

        if (email != confirmEmail)
        {
            ShowInfo("Please provide a valid email address that matches the confirm email address", true);
            return false;
        }



        // The format check runs only after both entries are present and identical.
        if (!StringValidators.IsValidEmail(email))
        {
            ShowInfo("The email address, that you have entered, is not of a valid format. Please try again.", true);
            return false;
        }

        return true;
    }

    private void OnProgressTick()
    {

        if (!ControlStateExtensions.IsUsable(this))
        {
            return;
        }
        // The tick is queued on the form's thread; when the usability check fails, nothing is
        // queued.
        BeginInvoke(progressHandler);
    }

    private void UpdateProgress()
    {
        // Starting at 55 characters, each tick appends 24 spaces: 55, 79, ..., 199, 223; at 223
        // the test fails and the text resets to 55.
        if (progressMessage.Length < 211)
        {
            progressMessage += "                        ";
        }
        else
        {
            progressMessage = "Registering Product (please wait until it is finished) ";
        }

        ShowInfo(progressMessage, false);
    }

    private void OnFirstResult(LabelKind bv)
    {

        if (!ControlStateExtensions.IsUsable(this))
        {
            return;
        }
        // The LabelKind is passed through as the delegate's single argument.
        BeginInvoke(firstResultHandler,
                    bv);
    }

    private void CompleteFirst(LabelKind bvb)
    {
        LicenseResult = bvb;
        // Setting DialogResult on a modal form closes it, which runs RegistrationForm_FormClosing.
        DialogResult = DialogResult.OK;
    }

    private void OnSecondResult(LabelKind m)
    {

        if (!ControlStateExtensions.IsUsable(this))
        {
            return;
        }
        BeginInvoke(secondResultHandler, m);
    }

    private void CompleteSecond(LabelKind p)
    {
        LicenseResult = p;
        DialogResult = DialogResult.OK;
    }

    private void RegistrationForm_Load(object bw, EventArgs bx)
    {
        // This text is produced before any timestamp is set on the envelope.
        dataTextBox.Text = serializer.SerializeEnvelope(dwl);

        // The uploader is started once here and stopped in RegistrationForm_FormClosing.
        dwk.Attempt();
    }

    private void RegistrationForm_FormClosing(object a, FormClosingEventArgs b)
    {
        // If the form is closing then we disable it first so it cannot be closed by the user.
        Enabled = false;

        // Both background workers are stopped before the form finishes closing; the sleep then
        // blocks the UI thread for one second.
        progressTask.Stop();
        dwk.Stop();
        System.Threading.Thread.Sleep(1000);
    }


    // the user registration radio button control is selected.
    private void OfflineRadioButton_Click(object a, EventArgs b)
    {
        // With AutoCheck off, these handlers keep exactly one of the two buttons checked.
        offlineRadioButton.Checked = true;
        onlineRadioButton.Checked = false;
    }

    // the demo registration radio button control is selected.
    private void OnlineRadioButton_Click(object a, EventArgs b)
    {
        offlineRadioButton.Checked = false;
        onlineRadioButton.Checked = true;
    }

    private void RegisterButton_Click(object a, EventArgs b)
    {
        // The button stays disabled after a submission until the dialog closes; each early return
        // below re-enables it so the user can retry.
        registerButton.Enabled = false;

        // parses the user information that was entered in to the form
        bool available = ValidateInput();
        if (!available)
        {
            registerButton.Enabled = true;
            return;
        }



        // if all information is properly submitted, the submission date is captured.
        dwl.Timestamp = DateTime.UtcNow;

        // The envelope is serialized again so the submitted text includes the new timestamp.
        string f = serializer.SerializeEnvelope(dwl);
        if (string.IsNullOrEmpty(f))
        {
            ShowInfo("The registration data could not be created. Please try again.", true);
            registerButton.Enabled = true;
            return;

        }

        // The progress animation starts only after validation and serialization have both
        // succeeded.
        progressTask.Attempt();

        // The online button (labelled "Demo Registration") selects SubmitSecondReport, and the
        // other button selects SubmitFirstReport.
        if (onlineRadioButton.Checked)
        {

            dwk.SubmitSecondReport(email, productKey, f, keyInput);
        }
        else
        {

            dwk.SubmitFirstReport(email, productKey, f, keyInput);
        }
    }

    // signifies that the user clicked the cancel button and Cancel result is submitted.
    private void CancelButton_Click(object a, EventArgs b)
    {
        // Closing with Cancel leaves LicenseResult at its current value.
        DialogResult = DialogResult.Cancel;
    }

#endregion


#region - - - - T h e   P R I V A T E   V A R I A B L E _ D E C L A R A T I O N S - - - - - -

    private const string RegisterHint =
    "CALVOBEX Google Map WinForms (Commercial Edition) Register - Please provide valid email address, to which the license key will be sent.";
    private const string ProgressText =
    "Registering Product (please wait until it is finished) ";
    private readonly SignalHandler progressHandler;
    private ResultCallback firstResultHandler;
    private readonly ResultCallback secondResultHandler;
    private readonly EnvelopeSerializer serializer;
    private readonly PeriodicTask progressTask;
    private readonly FormUploader dwk;
    /// <summary>
    /// This is the single envelope instance that is serialized on Load and on Register.
    /// </summary>
    private readonly CacheEntry2 dwl;
    private string productKey;
    private string keyInput;
    private string email;
    private string confirmEmail;
    private string progressMessage;
    private LabelKind licenseResult;
    #endregion

    /// <summary>
    /// Disposes the designer's component container along with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    private IContainer components;
    private GroupBox registrationGroupBox;
    private TextBox dataTextBox;
    private Label dataLabel;
    private TextBox confirmEmailTextBox;
    private TextBox emailTextBox;
    private Label confirmEmailLabel;
    private Label emailLabel;
    private TextBox productKeyTextBox;
    private Label productKeyLabel;
    private Button cancelButton;
    private Button registerButton;
    private Label infoLabel;
    private RadioButton onlineRadioButton;
    private RadioButton offlineRadioButton;
    private Label chooseLabel;

#region - - - - T h e   F o r m   D e s i g n e r   Components    



    /// <summary>
    /// Creates every control and places most of them inside the group box, with layout suspended
    /// while properties are set; both radio buttons get AutoCheck off, which the click handlers
    /// depend on.
    /// </summary>
    private void InitializeComponent()
    {
        var zc = new System.ComponentModel.ComponentResourceManager(typeof(RegistrationForm));
        registrationGroupBox = new GroupBox();
        onlineRadioButton = new RadioButton();
        offlineRadioButton = new RadioButton();
        chooseLabel = new Label();
        dataTextBox = new TextBox();
        dataLabel = new Label();
        confirmEmailTextBox = new TextBox();
        emailTextBox = new TextBox();
        confirmEmailLabel = new Label();
        emailLabel = new Label();
        productKeyTextBox = new TextBox();
        productKeyLabel = new Label();
        cancelButton = new Button();
        registerButton = new Button();
        infoLabel = new Label();
        registrationGroupBox.SuspendLayout();
        SuspendLayout();

        // G r o u p  B o x 1    

        registrationGroupBox.Controls.Add(onlineRadioButton);
        registrationGroupBox.Controls.Add(offlineRadioButton);
        registrationGroupBox.Controls.Add(chooseLabel);
        registrationGroupBox.Controls.Add(dataTextBox);
        registrationGroupBox.Controls.Add(dataLabel);
        registrationGroupBox.Controls.Add(confirmEmailTextBox);
        registrationGroupBox.Controls.Add(emailTextBox);
        registrationGroupBox.Controls.Add(confirmEmailLabel);
        registrationGroupBox.Controls.Add(emailLabel);
        registrationGroupBox.Controls.Add(productKeyTextBox);
        registrationGroupBox.Controls.Add(productKeyLabel);
        registrationGroupBox.Location = new Point(40, 18);
        registrationGroupBox.Name = "dgnilnGeaimpEvodcooahm";
        registrationGroupBox.Size = new Size(287, 288);
        registrationGroupBox.TabIndex = 6;
        registrationGroupBox.TabStop = false;

        // R a d i o  B u t t o n 1    

        onlineRadioButton.AutoCheck = false;
        onlineRadioButton.AutoSize = true;
        onlineRadioButton.Location = new Point(289, 48);
        onlineRadioButton.Name = "CplbieedyRtaoooSynCe";
        onlineRadioButton.Size = new Size(166, 41);
        onlineRadioButton.TabIndex = 37;
        onlineRadioButton.TabStop = true;
        onlineRadioButton.Text = "Demo Registration";
        onlineRadioButton.UseVisualStyleBackColor = true;

        // R a d i o  B u t t o n 2    

        offlineRadioButton.AutoCheck = false;
        offlineRadioButton.AutoSize = true;
        offlineRadioButton.Location = new Point(156, 48);
        offlineRadioButton.Name = "lRbicvnUnacheocSt";
        offlineRadioButton.Size = new Size(171, 41);
        offlineRadioButton.TabIndex = 36;
        offlineRadioButton.Text = "User Registration";
        offlineRadioButton.UseVisualStyleBackColor = true;

        // L a b e l    4 

        chooseLabel.AutoSize = true;
        chooseLabel.Location = new Point(15, 48);
        chooseLabel.Name = "rcLtauuPuobRoskdeegct";
        chooseLabel.Size = new Size(107, 38);
        chooseLabel.TabIndex = 35;
        chooseLabel.Text = "Choose";
        chooseLabel.TextAlign = ContentAlignment.MiddleLeft;

        // T e x t B o x 4    

        dataTextBox.Location = new Point(156, 290);
        dataTextBox.Multiline = true;
        dataTextBox.Name = "vHtoeityaoTguxPr";
        dataTextBox.ReadOnly = true;
        dataTextBox.Size = new Size(291, 108);
        dataTextBox.TabIndex = 20;

        // L a b e l    3 

        dataLabel.AutoSize = true;
        dataLabel.Location = new Point(15, 292);
        dataLabel.Name = "ClbPiacellanyyrGah";
        dataLabel.Size = new Size(119, 38);
        dataLabel.TabIndex = 31;
        dataLabel.Text = "User Name";

        // T e x t B o x 3    

        confirmEmailTextBox.Location = new Point(156, 293);
        confirmEmailTextBox.Name = "Tcerolxoeftaukx3Us";
        confirmEmailTextBox.Size = new Size(291, 42);
        confirmEmailTextBox.TabIndex = 19;

        // T e x t B o x 2    

        emailTextBox.Location = new Point(156, 229);
        emailTextBox.Name = "tekxxetnaTc2x";
        emailTextBox.Size = new Size(291, 42);
        emailTextBox.TabIndex = 14;

        // L a b e l    1 

        confirmEmailLabel.AutoSize = true;
        confirmEmailLabel.Location = new Point(15, 293);
        confirmEmailLabel.Name = "emeebhlpCtoaonfr1Ail";
        confirmEmailLabel.Size = new Size(123, 38);
        confirmEmailLabel.TabIndex = 18;
        confirmEmailLabel.Text = "Confirm Email";

        // L a b e l   y u o b D g r p 2    

        emailLabel.AutoSize = true;
        emailLabel.Location = new Point(15, 232);
        emailLabel.Name = "eiowtrenlubEasamycofptDz2";
        emailLabel.Size = new Size(59, 38);
        emailLabel.TabIndex = 12;
        emailLabel.Text = "Email";

        // T e x t B o x 4    

        productKeyTextBox.Location = new Point(156, 82);
        productKeyTextBox.Multiline = true;
        productKeyTextBox.Name = "Tnbaeoeaxlegtu0yfar3koStx";
        productKeyTextBox.Size = new Size(291, 27);
        productKeyTextBox.TabIndex = 6;

        // L a b e l    4 

        productKeyLabel.AutoSize = true;
        productKeyLabel.Location = new Point(15, 84);
        productKeyLabel.Name = "ceeilalrh4mLibLpabus";
        productKeyLabel.Size = new Size(134, 38);
        productKeyLabel.TabIndex = 2;
        productKeyLabel.Text = "Product Key";

        // B u t t o n 1    

        cancelButton.Image = Calvobex.GoogleMap.Properties.Resources.Bitmap05;
        cancelButton.Location = new Point(294, 295);
        cancelButton.Name = "nbelsCylutc1Butaotoa3x";
        cancelButton.Size = new Size(161, 57);
        cancelButton.TabIndex = 14;
        cancelButton.Text = "Cancel";
        cancelButton.TextAlign = ContentAlignment.MiddleLeft;
        cancelButton.TextImageRelation = TextImageRelation.TextBeforeImage;
        cancelButton.UseVisualStyleBackColor = true;

        // B u t t o n 2    

        registerButton.Image = Calvobex.GoogleMap.Properties.Resources.Bitmap10;
        registerButton.Location = new Point(296, 295);
        registerButton.Name = "Buotuctor2noBc4t";
        registerButton.Size = new Size(161, 57);
        registerButton.TabIndex = 18;
        registerButton.Text = "Register";
        registerButton.TextAlign = ContentAlignment.MiddleLeft;
        registerButton.TextImageRelation = TextImageRelation.TextBeforeImage;
        registerButton.UseVisualStyleBackColor = true;

        // L a b e l    1 

        infoLabel.AutoSize = true;
        infoLabel.Location = new Point(52, 297);
        infoLabel.Name = "eb0laLlxo1Caellb3Cl";
        infoLabel.Size = new Size(53, 38);
        infoLabel.TabIndex = 12;
        infoLabel.Text = "Info";

        // m    R e g i s t r a t i o n    F o r m 1 

        AutoScaleDimensions = new SizeF(8F, 9F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(298, 299);
        Controls.Add(infoLabel);
        Controls.Add(cancelButton);
        Controls.Add(registerButton);
        Controls.Add(registrationGroupBox);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = (Icon)zc.GetObject("NpyrCezooRo5o5Io.Iecbao");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "pgeaemRRgrenieeutugsaIt";
        Text = "CALVOBEX.Google Map Registration 1";
        registrationGroupBox.ResumeLayout(false);
        registrationGroupBox.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

#endregion
}
