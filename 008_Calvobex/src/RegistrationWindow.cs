/*
 * Builds a fixed-size registration dialog entirely in code and sends the user's name and email to
 * a form uploader. When the window loads, it serializes a registration envelope into a read-only
 * box and calls the uploader's Attempt. Clicking the submit button validates the fields, stamps
 * the envelope with the current UTC time and serializes it again. It then starts a periodic
 * progress task and submits one of two reports, chosen by the radio buttons. Progress ticks and
 * uploader results are re-posted through a dispatcher, and each result stores its LabelKind in
 * Status and closes the dialog by setting DialogResult to true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// A window for registering the product.
/// </summary>
///
internal class RegistrationWindow : Window
{
	private const string RegistrationPromptText = "CALVOBEX Google Map WPF (Commercial Edition) Register - Please provide valid email address, to which the license key will be sent.";

	private const string RegisteringText = "Registering Product (please wait until it is finished) ";

	/// <summary>
	/// A SolidColorBrush of Blue.
	/// </summary>
	///
	private static readonly SolidColorBrush infoBrush = new SolidColorBrush(Colors.Blue);

	/// <summary>
	/// A SolidColorBrush of Red.
	/// </summary>
	///
	private static readonly SolidColorBrush errorBrush = new SolidColorBrush(Colors.Red);

	/// <summary>
	/// A base Grid.
	/// </summary>
	///
	private readonly Grid rootGrid;

	/// <summary>
	/// A GroupBox.
	/// </summary>
	///
	private readonly GroupBox groupBox;

	/// <summary>
	/// A Grid.
	/// </summary>
	///
	private readonly Grid formGrid;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label headerLabel;

	/// <summary>
	/// A RadioButton.
	/// </summary>
	///
	private readonly RadioButton registerOptionButton;

	/// <summary>
	/// A RadioButton.
	/// </summary>
	///
	private readonly RadioButton activateOptionButton;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label nameLabel;

	/// <summary>
	/// A TextBox.
	/// </summary>
	///
	private readonly TextBox nameTextBox;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label emailLabel;

	/// <summary>
	/// A TextBox.
	/// </summary>
	///
	private readonly TextBox emailTextBox;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label confirmEmailLabel;

	/// <summary>
	/// A TextBox.
	/// </summary>
	///
	private readonly TextBox confirmEmailTextBox;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label licenseLabel;

	/// <summary>
	/// A TextBox.
	/// </summary>
	///
	private readonly TextBox licenseTextBox;

	/// <summary>
	/// A Label.
	/// </summary>
	///
	private readonly Label statusLabel;

	/// <summary>
	/// A Button.
	/// </summary>
	///
	private readonly Button registerButton;

	/// <summary>
	/// A Button.
	/// </summary>
	///
	private readonly Button cancelButton;

	/// <summary>
	/// Bound to the parameterless UnloadWindow overload, which advances the progress text;
	/// OnProgressTick posts this delegate to the window's dispatcher on every tick.
	/// </summary>
	private readonly SignalHandler progressHandler;

	/// <summary>
	/// Bound to UpdatePackageLicenseRegistration; OnRequestForLicenseKey posts it with the
	/// uploader's result as its argument.
	/// </summary>
	private readonly ResultCallback firstResultCallback;

	/// <summary>
	/// Bound to UpdateRegistration; OnPackLicenseRegistered posts it with the uploader's result as
	/// its argument.
	/// </summary>
	private readonly ResultCallback secondResultCallback;

	/// <summary>
	/// Turns registrationEntry into the text shown in the license box and passed to the uploader as
	/// its hash argument.
	/// </summary>
	private readonly EnvelopeSerializer envelopeSerializer;

	/// <summary>
	/// Started by OnActivateLicense only after validation and serialization succeed, and stopped
	/// when the window unloads.
	/// </summary>
	private readonly PeriodicTask progressTask;

	/// <summary>
	/// Attempt is called on Loaded, a Submit method is called on each accepted click, and Stop is
	/// called on Unloaded.
	/// </summary>
	private readonly FormUploader formUploader;

	/// <summary>
	/// Created once per window; OnActivateLicense overwrites its Timestamp before each submission.
	/// </summary>
	private readonly CacheEntry2 registrationEntry;

	/// <summary>
	/// Set only through CompanyName and never validated; it stays empty unless a caller assigns it
	/// before submitting.
	/// </summary>
	private string companyName;

	private string contactName;

	private string email;

	private string confirmEmail;

	/// <summary>
	/// Grows by one space per progress tick until it reaches the configured maximum length.
	/// </summary>
	private string progressText;

	/// <summary>
	/// Stays Pending until an uploader result callback replaces it.
	/// </summary>
	private LabelKind status;

	/// <summary>
	/// Gets or sets the company name.
	/// </summary>
	///
	/// <value>
	/// The company name.
	/// </value>
	///
	internal string CompanyName
	{
		get
		{
			return companyName;
		}

		set
		{
			companyName = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether activation is chosen.
	/// </summary>
	///
	/// <value>
	/// true if activation is chosen, false if not.
	/// </value>
	///
	internal bool IsActivateChosen
	{
		get
		{
			// IsChecked is a nullable bool and Value throws if it is null; the constructor and
			// both click handlers only ever assign true or false.
			return activateOptionButton.IsChecked.Value;
		}
	}

	/// <summary>
	/// Gets the registration status.
	/// </summary>
	///
	/// <value>
	/// The registration status.
	/// </value>
	///
	internal LabelKind Status
	{
		get
		{
			return status;
		}

		private set
		{
			status = value;
		}
	}

	/// <summary>
	/// Initializes a new instance of the RegistrationWindow class.
	/// </summary>
	///
	internal RegistrationWindow()
	{
		// Sizes are read from ResourceTable by index. unitLength is the number in every row and
		// column GridLength, but WPF ignores the number for Auto lengths, so it only weights the
		// Star ones.
		double unitLength = ResourceTable.GetDouble(6);
		double fieldMargin = ResourceTable.GetDouble(29);
		double outerMargin = ResourceTable.GetDouble(17);
		double buttonHeight = ResourceTable.GetDouble(30);
		double buttonWidth = ResourceTable.GetDouble(31);
		double windowWidth = ResourceTable.GetDouble(32);
		double windowHeight = ResourceTable.GetDouble(33);

		rootGrid = new Grid();
		groupBox = new GroupBox
			{
				Margin = new Thickness(outerMargin)
			};
		formGrid = new Grid();
		headerLabel = new Label
			{
				Content = StringDecryptor.DecryptString("", 62267),
				Margin = new Thickness(fieldMargin)
			};
		registerOptionButton = new RadioButton
			{
				GroupName = StringDecryptor.DecryptString("", 60412),
				Content = StringDecryptor.DecryptString("", 60932),
				Margin = new Thickness(fieldMargin, outerMargin, fieldMargin, fieldMargin)
			};
		activateOptionButton = new RadioButton
			{
				GroupName = StringDecryptor.DecryptString("", 60412),
				Content = StringDecryptor.DecryptString("", 59060),
				Margin = new Thickness(fieldMargin, outerMargin, fieldMargin, fieldMargin)
			};

		nameLabel = new Label
			{
				Content = StringDecryptor.DecryptString("", 59263),
				Margin = new Thickness(fieldMargin)
			};
		nameTextBox = new TextBox
			{
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(fieldMargin)
			};
		emailLabel = new Label
			{
				Content = StringDecryptor.DecryptString("", 59658),
				Margin = new Thickness(fieldMargin)
			};
		emailTextBox = new TextBox
			{
				Margin = new Thickness(fieldMargin)
			};
		confirmEmailLabel = new Label
			{
				Content = "Confirm/Reenter key*",
				Margin = new Thickness(fieldMargin)
			};

		confirmEmailTextBox = new TextBox
			{
				Margin = new Thickness(fieldMargin)
			};
		licenseLabel = new Label
			{
				Content = "License *",
				Margin = new Thickness(fieldMargin)
			};
		licenseTextBox = new TextBox
			{
				IsReadOnly = true,
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(fieldMargin)
			};
		statusLabel = new Label
			{
				Height = buttonHeight,
				Margin = new Thickness(outerMargin)
			};
		registerButton = new Button
			{
				Width = buttonWidth,
				Height = buttonHeight,
				Content = "Click",
				Margin = new Thickness(outerMargin)
			};
		cancelButton = new Button
			{
				Width = buttonWidth,
				Height = buttonHeight,
				Content = "Register",
				Margin = new Thickness(outerMargin)
			};

		// Row 0 stretches to hold the group box across all three columns, row 1 holds the status
		// label, and row 2 holds the two buttons in the Auto columns 1 and 2. The Star column 0
		// pushes the buttons to the right edge.
		rootGrid.RowDefinitions.Add(new RowDefinition());
		rootGrid.RowDefinitions.Add(new RowDefinition());
		rootGrid.RowDefinitions.Add(new RowDefinition());
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
		rootGrid.RowDefinitions[0].Height = new GridLength(unitLength, GridUnitType.Star);
		rootGrid.RowDefinitions[1].Height = new GridLength(unitLength, GridUnitType.Auto);
		rootGrid.RowDefinitions[2].Height = new GridLength(unitLength, GridUnitType.Auto);
		rootGrid.ColumnDefinitions[0].Width = new GridLength(unitLength, GridUnitType.Star);
		rootGrid.ColumnDefinitions[1].Width = new GridLength(unitLength, GridUnitType.Auto);
		rootGrid.ColumnDefinitions[2].Width = new GridLength(unitLength, GridUnitType.Auto);
		rootGrid.Children.Add(groupBox);
		rootGrid.Children.Add(statusLabel);
		rootGrid.Children.Add(registerButton);
		rootGrid.Children.Add(cancelButton);
		Grid.SetRow(groupBox, 0);
		Grid.SetColumn(groupBox, 0);
		Grid.SetColumnSpan(groupBox, 3);
		Grid.SetRow(statusLabel, 1);
		Grid.SetColumn(statusLabel, 0);
		Grid.SetColumnSpan(statusLabel, 3);
		Grid.SetRow(registerButton, 2);
		Grid.SetColumn(registerButton, 1);
		Grid.SetRow(cancelButton, 2);
		Grid.SetColumn(cancelButton, 2);
		// AddChild makes rootGrid the window's content; the form grid goes inside the group box.
		AddChild(rootGrid);
		groupBox.Content = formGrid;

		// Labels go in column 0 and text boxes start in column 1, spanning three columns. Row 0
		// places the header and both radio buttons side by side. Rows 1 and 4 are Star, so the
		// name and license boxes take the spare height.
		formGrid.RowDefinitions.Add(new RowDefinition());
		formGrid.RowDefinitions.Add(new RowDefinition());
		formGrid.RowDefinitions.Add(new RowDefinition());
		formGrid.RowDefinitions.Add(new RowDefinition());
		formGrid.RowDefinitions.Add(new RowDefinition());
		formGrid.ColumnDefinitions.Add(new ColumnDefinition());
		formGrid.ColumnDefinitions.Add(new ColumnDefinition());
		formGrid.ColumnDefinitions.Add(new ColumnDefinition());
		formGrid.ColumnDefinitions.Add(new ColumnDefinition());
		formGrid.RowDefinitions[0].Height = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.RowDefinitions[1].Height = new GridLength(unitLength, GridUnitType.Star);
		formGrid.RowDefinitions[2].Height = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.RowDefinitions[3].Height = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.RowDefinitions[4].Height = new GridLength(unitLength, GridUnitType.Star);
		formGrid.ColumnDefinitions[0].Width = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.ColumnDefinitions[1].Width = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.ColumnDefinitions[2].Width = new GridLength(unitLength, GridUnitType.Auto);
		formGrid.ColumnDefinitions[3].Width = new GridLength(unitLength, GridUnitType.Star);

		formGrid.Children.Add(headerLabel);
		formGrid.Children.Add(registerOptionButton);
		formGrid.Children.Add(activateOptionButton);
		formGrid.Children.Add(nameLabel);
		formGrid.Children.Add(nameTextBox);
		formGrid.Children.Add(emailLabel);
		formGrid.Children.Add(emailTextBox);
		formGrid.Children.Add(confirmEmailLabel);
		formGrid.Children.Add(confirmEmailTextBox);
		formGrid.Children.Add(licenseLabel);
		formGrid.Children.Add(licenseTextBox);

		Grid.SetRow(headerLabel, 0);
		Grid.SetColumn(headerLabel, 0);
		Grid.SetRow(registerOptionButton, 0);
		Grid.SetColumn(registerOptionButton, 1);
		Grid.SetRow(activateOptionButton, 0);
		Grid.SetColumn(activateOptionButton, 2);
		Grid.SetRow(nameLabel, 1);
		Grid.SetColumn(nameLabel, 0);
		Grid.SetRow(nameTextBox, 1);
		Grid.SetColumn(nameTextBox, 1);
		Grid.SetColumnSpan(nameTextBox, 3);
		Grid.SetRow(emailLabel, 2);
		Grid.SetColumn(emailLabel, 0);
		Grid.SetRow(emailTextBox, 2);
		Grid.SetColumn(emailTextBox, 1);
		Grid.SetColumnSpan(emailTextBox, 3);
		Grid.SetRow(confirmEmailLabel, 3);
		Grid.SetColumn(confirmEmailLabel, 0);
		Grid.SetRow(confirmEmailTextBox, 3);
		Grid.SetColumn(confirmEmailTextBox, 1);
		Grid.SetColumnSpan(confirmEmailTextBox, 3);
		Grid.SetRow(licenseLabel, 4);
		Grid.SetColumn(licenseLabel, 0);
		Grid.SetRow(licenseTextBox, 4);
		Grid.SetColumn(licenseTextBox, 1);
		Grid.SetColumnSpan(licenseTextBox, 3);

		// Equal minimum and maximum values fix the window size.
		MinWidth = windowWidth;
		MaxWidth = windowWidth;
		MinHeight = windowHeight;
		MaxHeight = windowHeight;

		progressHandler = new SignalHandler(UnloadWindow);
		firstResultCallback = new ResultCallback(UpdatePackageLicenseRegistration);
		secondResultCallback = new ResultCallback(UpdateRegistration);
		envelopeSerializer = new EnvelopeSerializer();
		progressTask = new PeriodicTask
			{
				Callback = new SignalHandler(OnProgressTick)
			};
		// The uploader reports results through two callbacks; each forwards to the dispatcher and
		// then to a handler that closes the dialog.
		formUploader = new FormUploader
			{
				PrimaryCallback = new ResultCallback(OnRequestForLicenseKey),
				SecondaryCallback = new ResultCallback(OnPackLicenseRegistered)
			};

		Title = StringDecryptor.DecryptString("", 63016);
		// These fields start as empty strings, so the submit arguments are non-null unless
		// CompanyName is later set to null.
		companyName = string.Empty;
		contactName = string.Empty;
		email = string.Empty;
		confirmEmail = string.Empty;
		progressText = StringDecryptor.DecryptString("", 58749);
		registrationEntry = EnvelopeSerializerBase.CreateEnvelope();
		Status = LabelKind.Pending;

		// Activation is the default choice, so a submit without touching the radio buttons sends
		// the second report.
		registerOptionButton.IsChecked = false;
		activateOptionButton.IsChecked = true;

		Loaded += LoadWindow;
		Unloaded += UnloadWindow;
		registerOptionButton.Click += OnProductPurchased;
		activateOptionButton.Click += OnReset;
		registerButton.Click += OnActivateLicense;
		cancelButton.Click += OnEvaluate;
	}

	/// <summary>
	/// Shows a status message.
	/// </summary>
	/// <param name="message"> The message.</param>
	/// <param name="isError">True to show the message as an error.</param>

	private void LoadWindow(string message, bool isError)
	{
		statusLabel.Content = message;
		statusLabel.Foreground = isError ? errorBrush : infoBrush;
	}

	private bool Validate()
	{
		// Clears any message left by an earlier attempt before checking again.
		LoadWindow(string.Empty, false);

		contactName = nameTextBox.Text;
		if (string.IsNullOrEmpty(contactName))
		{
			LoadWindow("Email address is invalid", true);
			return false;
		}

		email = emailTextBox.Text;
		if (string.IsNullOrEmpty(email))
		{
			LoadWindow("Serial number is invalid", true);
			return false;
		}

		confirmEmail = confirmEmailTextBox.Text;
		if (string.IsNullOrEmpty(confirmEmail))
		{
			LoadWindow("Confirming Serial number is invalid", true);
			return false;
		}

		if (email != confirmEmail)
		{
			LoadWindow(StringDecryptor.DecryptString("", 57739), true);
			return false;
		}

		if (!StringValidators.IsValidEmail(email))
		{
			LoadWindow(StringDecryptor.DecryptString("", 60362), true);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Posts to this window's own Dispatcher, unlike the result callbacks, which use
	/// Application.Current.Dispatcher.
	/// </summary>
	private void OnProgressTick()
	{
		Dispatcher.BeginInvoke(progressHandler);
	}

	/// <summary>
	/// Advances the progress text.
	/// </summary>
	///
	private void UnloadWindow()
	{
		int progressLength = progressText.Length;
		int maximumLength = ResourceTable.GetInt(211);

		if (progressLength < maximumLength)
		{
			progressText += " ";
		}
		else
		{
			progressText = "Please enter your email address";
		}

		LoadWindow(progressText, false);
	}

	/// <summary>
	/// Posts the result asynchronously, so the status update and dialog close happen later on the
	/// application's UI thread.
	/// </summary>
	private void OnRequestForLicenseKey(LabelKind item)
	{
		Application.Current.Dispatcher.BeginInvoke(firstResultCallback, item);
	}

	/// <summary>
	/// Setting DialogResult closes the window and makes ShowDialog return true; WPF throws if the
	/// window was not opened with ShowDialog.
	/// </summary>
	private void UpdatePackageLicenseRegistration(LabelKind item)
	{
		Status = item;
		DialogResult = true;
	}

	private void OnPackLicenseRegistered(LabelKind item)
	{
		Application.Current.Dispatcher.BeginInvoke(secondResultCallback, item);
	}

	private void UpdateRegistration(LabelKind item)
	{
		Status = item;
		DialogResult = true;
	}

	/// <summary>
	/// Loaded handler: the envelope is shown before any click has set its Timestamp, then the
	/// uploader's Attempt is called.
	/// </summary>
	private void LoadWindow(object sender, RoutedEventArgs e)
	{
		licenseTextBox.Text = envelopeSerializer.SerializeEnvelope(registrationEntry);
		formUploader.Attempt();
	}

	/// <summary>
	/// Disables the window first so no further clicks start work while both background components
	/// are stopped. Thread.Sleep then blocks the UI thread for the configured number of
	/// milliseconds.
	/// </summary>
	private void UnloadWindow(object sender, RoutedEventArgs e)
	{
		IsEnabled = false;

		progressTask.Stop();
		formUploader.Stop();
		Thread.Sleep(ResourceTable.GetInt(21));
	}

	/// <summary>
	/// Sets both radio buttons explicitly so exactly one stays checked; they also share a
	/// GroupName.
	/// </summary>
	private void OnProductPurchased(object sender, RoutedEventArgs e)
	{
		registerOptionButton.IsChecked = true;
		activateOptionButton.IsChecked = false;
	}

	private void OnReset(object sender, RoutedEventArgs e)
	{
		registerOptionButton.IsChecked = false;
		activateOptionButton.IsChecked = true;
	}

	/// <summary>
	/// Disables the button at once so a second click cannot start a second submission. It is
	/// re-enabled only on the failure paths; after a successful submit it stays disabled until a
	/// result closes the dialog.
	/// </summary>
	private void OnActivateLicense(object sender, RoutedEventArgs e)
	{
		Button button = registerButton;
		button.IsEnabled = false;

		if (!Validate())
		{
			registerButton.IsEnabled = true;
			return;
		}

		// The timestamp is set before serializing, so the submitted text reflects this click's
		// time rather than the text shown on load.
		CacheEntry2 entry = registrationEntry;
		DateTime utcNowDateTime = DateTime.UtcNow;
		entry.Timestamp = utcNowDateTime;

		string sha256Hash = envelopeSerializer.SerializeEnvelope(registrationEntry);
		// A null or empty serialization aborts before the progress task starts or anything is
		// submitted.
		if (string.IsNullOrEmpty(sha256Hash))
		{
			LoadWindow("Please generate a SHA 256 Hash code", true);
			registerButton.IsEnabled = true;
			return;
		}

		progressTask.Attempt();

		// Both report methods receive the same arguments in the same order: email, company name,
		// serialized envelope and contact name.
		if (activateOptionButton.IsChecked.Value)
		{
			formUploader.SubmitSecondReport(email, companyName, sha256Hash, contactName);
			return;
		}

		formUploader.SubmitFirstReport(email, companyName, sha256Hash, contactName);
	}

	/// <summary>
	/// Closes the dialog with a false result without touching Status, which stays Pending unless a
	/// result has already arrived.
	/// </summary>
	private void OnEvaluate(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
	}
}
