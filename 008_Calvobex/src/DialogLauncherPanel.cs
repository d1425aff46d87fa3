/*
 * Builds a small WPF panel that opens a registration dialog and reports the outcome. The
 * constructor lays out a grid holding a button and a text block, then wires the button's click
 * handler. ExtractText stores a string produced by the serializer, and the click handler later
 * passes that string to the dialog. After an accepted dialog, the handler maps the returned
 * LabelKind to a message and a colour through ShowStatus. Sizes, indices and flags are looked up
 * in ResourceTable.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

internal class DialogLauncherPanel : UserControl
{
	private readonly Grid layoutGrid;

	private readonly Button actionButton;

	private readonly global::System.Windows.Controls.TextBlock statusText;

	private readonly global::EnvelopeSerializer serializer;

	private string companyName;

	internal DialogLauncherPanel()
	{
		layoutGrid = new global::System.Windows.Controls.Grid();
		// AddChild sets the grid as this UserControl's content, so every other element is placed
		// inside the grid.
		this.AddChild(layoutGrid);
		actionButton = new global::System.Windows.Controls.Button
		{
			Width = ResourceTable.GetDouble(27),
			Height = ResourceTable.GetDouble(28),
			Margin = new global::System.Windows.Thickness(ResourceTable.GetDouble(29)),
			Content = StringDecryptor.DecryptString("", 58096)
		};
		layoutGrid.Children.Add(actionButton);
		statusText = new global::System.Windows.Controls.TextBlock
		{
			IsEnabled = (ResourceTable.GetInt(0) != 0),
			TextWrapping = (global::System.Windows.TextWrapping)ResourceTable.GetInt(3),
			Margin = new global::System.Windows.Thickness(ResourceTable.GetDouble(29))
		};
		layoutGrid.Children.Add(statusText);
		// There are three rows and two columns, so any index read from ResourceTable below must be
		// 0–2 for rows and 0–1 for columns, or the indexer throws.
		layoutGrid.RowDefinitions.Add(new global::System.Windows.Controls.RowDefinition());
		layoutGrid.RowDefinitions.Add(new global::System.Windows.Controls.RowDefinition());
		layoutGrid.RowDefinitions.Add(new global::System.Windows.Controls.RowDefinition());
		layoutGrid.ColumnDefinitions.Add(new global::System.Windows.Controls.ColumnDefinition());
		layoutGrid.ColumnDefinitions.Add(new global::System.Windows.Controls.ColumnDefinition());
		layoutGrid.RowDefinitions[ResourceTable.GetInt(0)].Height = new global::System.Windows.GridLength(ResourceTable.GetDouble(6), (global::System.Windows.GridUnitType)ResourceTable.GetInt(3));
		layoutGrid.RowDefinitions[ResourceTable.GetInt(1)].Height = new global::System.Windows.GridLength(ResourceTable.GetDouble(6), (global::System.Windows.GridUnitType)ResourceTable.GetInt(0));
		layoutGrid.RowDefinitions[ResourceTable.GetInt(3)].Height = new global::System.Windows.GridLength(ResourceTable.GetDouble(6), (global::System.Windows.GridUnitType)ResourceTable.GetInt(3));
		layoutGrid.ColumnDefinitions[ResourceTable.GetInt(0)].Width = new global::System.Windows.GridLength(ResourceTable.GetDouble(6), (global::System.Windows.GridUnitType)ResourceTable.GetInt(0));
		layoutGrid.ColumnDefinitions[ResourceTable.GetInt(1)].Width = new global::System.Windows.GridLength(ResourceTable.GetDouble(6), (global::System.Windows.GridUnitType)ResourceTable.GetInt(3));
		global::System.Windows.Controls.Grid.SetRow(actionButton, ResourceTable.GetInt(1));
		System.Windows.Controls.Grid.SetColumn(actionButton, ResourceTable.GetInt(0));
		System.Windows.Controls.Grid.SetRow(statusText, ResourceTable.GetInt(0));
		System.Windows.Controls.Grid.SetColumn(statusText, ResourceTable.GetInt(1));
		// The text block spans several rows beside the button, leaving room for wrapped status
		// messages.
		System.Windows.Controls.Grid.SetRowSpan(statusText, ResourceTable.GetInt(2));
		serializer = new global::EnvelopeSerializer();
		// Starting with an empty string means a click before ExtractText passes an empty name, not
		// null, to the dialog.
		companyName = string.Empty;
		actionButton.Click += OnActionButtonClick;
	}

	/// <summary>
	/// Replaces companyName with the serializer's result even when that result is empty. A null or
	/// empty result also puts a fixed message into the status text.
	/// </summary>
	internal void ExtractText(CacheEntry entry)
	{
		DialogLauncherPanel panel = this;
		string text = serializer.SerializeRequest(entry);
		panel.companyName = text;
		if (string.IsNullOrEmpty(companyName))
		{
			statusText.Text = StringDecryptor.DecryptString("", 59558);
		}
	}

	private void ShowStatus(string text, bool isError)
	{
		statusText.Text = text;
		// A new brush is created on every call: red when isError is true, blue otherwise.
		statusText.Foreground = new SolidColorBrush(isError ? Colors.Red : Colors.Blue);
	}

	private void OnActionButtonClick(object sender, RoutedEventArgs routedEventArgs)
	{
		global::RegistrationWindow window = new global::RegistrationWindow
		{
			CompanyName = companyName
		};
		// ShowDialog returns a nullable bool, so a null result never equals the bool it is
		// compared with and always takes the early return.
		bool? dialogResult = window.ShowDialog();
		bool accepted = ResourceTable.GetInt(1) != 0;
		if (dialogResult != accepted)
		{
			return;
		}
		// Status is read only after an accepted dialog, so a cancelled dialog leaves the previous
		// status text unchanged.
		global::LabelKind status = window.Status;
		// When activation was chosen, the three connection and server failures share one message.
		// In the other branch only ConnectionFailed has its own message, and ServerUnavailable and
		// ServerRejected fall through to the default message.
		if (window.IsActivateChosen)
		{
			switch (status)
			{
			case global::LabelKind.Success:
				// Only the Success cases pass a flag looked up at index 0; every failure and the
				// default pass one looked up at index 1.
				ShowStatus(StringDecryptor.DecryptString("", 57662), ResourceTable.GetInt(0) != 0);
				return;
			case global::LabelKind.InvalidCode:
				ShowStatus(StringDecryptor.DecryptString("", 58845), ResourceTable.GetInt(1) != 0);
				return;
			case global::LabelKind.ConnectionFailed:
			case global::LabelKind.ServerUnavailable:
			case global::LabelKind.ServerRejected:
				ShowStatus(StringDecryptor.DecryptString("", 57948), ResourceTable.GetInt(1) != 0);
				return;
			default:
				ShowStatus(StringDecryptor.DecryptString("", 63416), ResourceTable.GetInt(1) != 0);
				return;
			}
		}
		switch (status)
		{
		case global::LabelKind.Success:
			ShowStatus(StringDecryptor.DecryptString("", 57662), ResourceTable.GetInt(0) != 0);
			return;
		case global::LabelKind.InvalidCode:
			// InvalidCode shows a different message here than in the activation branch, while
			// Success reuses the same key.
			ShowStatus(StringDecryptor.DecryptString("", 60577), ResourceTable.GetInt(1) != 0);
			return;
		case global::LabelKind.ConnectionFailed:
			ShowStatus(StringDecryptor.DecryptString("", 62186), ResourceTable.GetInt(1) != 0);
			return;
		default:
			ShowStatus(StringDecryptor.DecryptString("", 63416), ResourceTable.GetInt(1) != 0);
			return;
		}
	}
}
