/*
 * Displays a product-key registration status in a read-only, multi-line text box and lets the user
 * rerun registration through a dialog. Deserialize takes the key from a cache entry via the
 * serializer; ChooseCustomUri passes that key to the registration form and, after an OK result,
 * maps the reported outcome to a message through SetCustomUri. SetCustomUri colours failures red
 * and success blue. Deserialize must run first, or the dialog receives an empty key.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Panel that shows the registration state of the product key.
/// </summary> 
internal class LocationInputPanel : UserControl
{
	#region Fields

	private readonly EnvelopeSerializer m_serializer;
	private string m_CustomUriName;
	private IContainer components;
	private System.Windows.Forms.Button customUriPromptButton;
	private System.Windows.Forms.TextBox customUriNameTextBox;
	private TableLayoutPanel tableLayoutPanel1;

	#endregion Fields

	#region Constructors

	public LocationInputPanel()
	{
		InitializeComponent();
		m_serializer = new EnvelopeSerializer();
		m_CustomUriName = string.Empty;
	}

	/// <summary>
	/// Only a null or empty key changes the text box, filling it with a fixed message; a non-empty
	/// key is stored silently, leaving any earlier text shown.
	/// </summary>
	internal void Deserialize(CacheEntry entry)
	{
		m_CustomUriName = m_serializer.SerializeRequest(entry);
		if (string.IsNullOrEmpty(m_CustomUriName))
		{
			customUriNameTextBox.Text = StringDecryptor.DecryptString("", 61782);
		}
	}

	private void ChooseCustomUri(object sender, EventArgs e)
	{
		// show the registration dialog for the current product key

		RegistrationForm registrationForm = new RegistrationForm();
		registrationForm.ProductKey = m_CustomUriName;

		// Cancelling or closing the dialog leaves the current text and colour unchanged.
		if (registrationForm.ShowDialog() != DialogResult.OK)
		{
			return;
		}

		// Online and offline registration map outcomes to different messages; only the online
		// branch groups the three connection and server outcomes under one message, and both
		// branches share the success and fallback texts.
		if (registrationForm.OnlineSelected)
		{
			switch (registrationForm.LicenseResult)
			{
				case LabelKind.Success:
					SetCustomUri(StringDecryptor.DecryptString("", 57944), false);
					break;
				case LabelKind.InvalidCode:
					SetCustomUri(StringDecryptor.DecryptString("", 58508), true);
					break;
				case LabelKind.ConnectionFailed:
				case LabelKind.ServerUnavailable:
				case LabelKind.ServerRejected:
					SetCustomUri(StringDecryptor.DecryptString("", 58052), true);
					break;
				default:
					SetCustomUri(StringDecryptor.DecryptString("", 62045), true);
					break;
			}
		}
		else
		{
			switch (registrationForm.LicenseResult)
			{
				case LabelKind.Success:
					SetCustomUri(StringDecryptor.DecryptString("", 57944), false);
					break;
				case LabelKind.InvalidCode:
					SetCustomUri(StringDecryptor.DecryptString("", 57473), true);
					break;
				case LabelKind.ConnectionFailed:
					SetCustomUri(StringDecryptor.DecryptString("", 57518), true);
					break;
				default:
					SetCustomUri(StringDecryptor.DecryptString("", 62045), true);
					break;
			}
		}
	}

	/// <summary>
	/// Failures show red and success blue, replacing the designer's default WindowText colour.
	/// </summary>
	private void SetCustomUri(string customUriName, bool failed)
	{ 
		customUriNameTextBox.Text = customUriName;
		if (failed)
		{
			customUriNameTextBox.ForeColor = System.Drawing.Color.Red;
		}
		else
		{
			customUriNameTextBox.ForeColor = System.Drawing.Color.Blue; 
		}

	}

	#endregion Constructors

	#region Methods

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	#endregion Methods

	#region Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.customUriPromptButton = new System.Windows.Forms.Button();
		this.customUriNameTextBox = new System.Windows.Forms.TextBox();
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// customUriPromptButton
		// 
		this.customUriPromptButton.Image = global::Calvobex.GoogleMap.Properties.Resources.Bitmap10;
		this.customUriPromptButton.Location = new System.Drawing.Point(12, 59);
		this.customUriPromptButton.Margin = new System.Windows.Forms.Padding(12);
		this.customUriPromptButton.Name = "customUriPromptButton";
		this.customUriPromptButton.Size = new System.Drawing.Size(161, 57);
		this.customUriPromptButton.TabIndex = 0;
		this.customUriPromptButton.Text = "&Change";
		this.customUriPromptButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.customUriPromptButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
		this.customUriPromptButton.UseVisualStyleBackColor = true;
		this.customUriPromptButton.Click += new System.EventHandler(this.ChooseCustomUri);
		// 
		// customUriNameTextBox
		// 
		this.customUriNameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.customUriNameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
		this.customUriNameTextBox.Location = new System.Drawing.Point(176, 12);
		this.customUriNameTextBox.Margin = new System.Windows.Forms.Padding(12);
		this.customUriNameTextBox.Multiline = true;
		this.customUriNameTextBox.Name = "customUriNameTextBox";
		this.customUriNameTextBox.ReadOnly = true;
		this.tableLayoutPanel1.SetRowSpan(this.customUriNameTextBox, 2);
		this.customUriNameTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.customUriNameTextBox.Size = new System.Drawing.Size(98, 104);
		this.customUriNameTextBox.TabIndex = 1;
		// 
		// tableLayoutPanel1
		// 
		this.tableLayoutPanel1.ColumnCount = 2;
		this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanel1.Controls.Add(this.customUriNameTextBox, 1, 0);
		this.tableLayoutPanel1.Controls.Add(this.customUriPromptButton, 0, 1);
		this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		this.tableLayoutPanel1.RowCount = 2;
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 65.51471F));
		this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanel1.Size = new System.Drawing.Size(286, 138);
		this.tableLayoutPanel1.TabIndex = 3;
		// 
		// LocationInputPanel
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 9F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanel1);
		this.Name = "CustomUri";
		this.Size = new System.Drawing.Size(286, 138);
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.ResumeLayout(false);

	}

	#endregion
}
