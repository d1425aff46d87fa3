/*
 * Holds the project-settings page of the project edit dialog: report logo, evaluate button labels,
 * tag duplication and attachment image quality. The constructor copies the parent's model
 * ProjectSettings into these properties. The user edits them here, and Save copies them back, so
 * the model is unchanged until Save runs. The logo comes from a user-picked file and is shrunk
 * before display. ClearAttachments deletes the project's multimedia after the user confirms, then
 * closes the parent dialog with Ok.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageProcessor;
using ImageProcessor.Imaging;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Project.Edit
{
	internal class ProjectEditProjectSettingsViewModel : ViewModelBase, IChild<ProjectEditViewModel>
	{
		private ProjectEditViewModel _parent;
		private BitmapImage _reportLogo;
		private string _evaluateButton0Label;
		private string _evaluateButton2Label;
		private string _evaluateButton3Label;
		private string _evaluateButton4Label;
		private string _evaluateButton5Label;
		private bool _duplicateTags;
		private ImageQuality _attachmentImageQuality;

		public ProjectEditProjectSettingsViewModel(ProjectEditViewModel parent, IDatabase database)
			: base(database)
		{
			Parent = parent;

			// Loads the current settings into the properties through their setters; edits stay
			// local to this view model until Save maps them back.
			Parent.ProjectDto.ModelObject.ProjectSettings.MapTo(this);
		}

		public ProjectEditViewModel Parent
		{
			get => _parent;
			private set
			{
				if (Equals(_parent, value))
					return;

				_parent = value;
				OnPropertyChanged();
			}
		}

		public BitmapImage ReportLogo
		{
			get => _reportLogo;
			set
			{
				if (Equals(_reportLogo, value))
					return;

				_reportLogo = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Each label carries a localized max-length validation with a limit of 4.
		/// </summary>
		[MaxLengthLocalized(4)]
		public string EvaluateButton0Label
		{
			get => _evaluateButton0Label;
			set
			{
				if (string.Equals(_evaluateButton0Label, value, StringComparison.Ordinal))
					return;

				_evaluateButton0Label = value;
				OnPropertyChanged();
			}
		}

		[MaxLengthLocalized(4)]
		public string EvaluateButton2Label
		{
			get => _evaluateButton2Label;
			set
			{
				if (string.Equals(_evaluateButton2Label, value, StringComparison.Ordinal))
					return;

				_evaluateButton2Label = value;
				OnPropertyChanged();
			}
		}

		[MaxLengthLocalized(4)]
		public string EvaluateButton3Label
		{
			get => _evaluateButton3Label;
			set
			{
				if (string.Equals(_evaluateButton3Label, value, StringComparison.Ordinal))
					return;

				_evaluateButton3Label = value;
				OnPropertyChanged();
			}
		}

		[MaxLengthLocalized(4)]
		public string EvaluateButton4Label
		{
			get => _evaluateButton4Label;
			set
			{
				if (string.Equals(_evaluateButton4Label, value, StringComparison.Ordinal))
					return;

				_evaluateButton4Label = value;
				OnPropertyChanged();
			}
		}

		[MaxLengthLocalized(4)]
		public string EvaluateButton5Label
		{
			get => _evaluateButton5Label;
			set
			{
				if (string.Equals(_evaluateButton5Label, value, StringComparison.Ordinal))
					return;

				_evaluateButton5Label = value;
				OnPropertyChanged();
			}
		}

		public bool DuplicateTags
		{
			get => _duplicateTags;
			set
			{
				if (_duplicateTags == value)
					return;

				_duplicateTags = value;
				OnPropertyChanged();
			}
		}

		public ImageQuality AttachmentImageQuality
		{
			get => _attachmentImageQuality;
			set
			{
				if (_attachmentImageQuality == value)
					return;

				_attachmentImageQuality = value;
				// The index property is derived from this enum, so its change is raised here too;
				// a control bound to the index then follows direct changes to the enum, such as
				// those made when settings are loaded.
				OnPropertyChanged(nameof(AttachmentImageQualitySelectedIndex));
				OnPropertyChanged();
			}
		}

		public int AttachmentImageQualitySelectedIndex
		{
			// The index is the enum's underlying number, so list items must be in enum order;
			// selecting index 2 stores (ImageQuality)2.
			get => (int)AttachmentImageQuality;
			set
			{
				if (AttachmentImageQualitySelectedIndex == value)
					return;

				// Goes through the enum setter, which already raises both change events; the raise
				// below repeats the index notification.
				AttachmentImageQuality = (ImageQuality)value;
				OnPropertyChanged();
			}
		}

		public void Save()
		{
			// Runs in the opposite direction to the constructor: view model values overwrite the
			// model's ProjectSettings.
			this.MapTo(Parent.ProjectDto.ModelObject.ProjectSettings);
		}

		public async void ChooseLogo()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Filter = $"{LocalizationHelper.GetLocalized("ImageFiles")}|*.jpg;*.jpeg;*.png;*.bmp"
			};

			// ShowDialog gives false or null when the user cancels, and only true proceeds, so
			// cancelling keeps the current logo.
			bool? result = openFileDialog.ShowDialog();

			if (result == true)
			{
				try
				{
					// Width is capped at 500 and height 0 lets ImageProcessor keep the aspect
					// ratio; with Upscale false, smaller images are left as they are. For example,
					// 1000x400 becomes 500x200, while 300x100 stays 300x100.
					ImageFactory image = new BitmapImage(new Uri(openFileDialog.FileName)).ToImageFactory()
						.Resize(new ResizeLayer(new System.Drawing.Size(500, 0)) { Upscale = false });
					ReportLogo = image.ToBitmapImage();
				}
				catch (Exception e)
				{
					Log.Warn("Could not open report logo.", e);

					await Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.ReportLogoError"));
					// A file that fails to load clears any earlier logo instead of keeping it.
					ReportLogo = null;
				}
			}
		}

		public void RemoveLogo()
		{
			ReportLogo = null;
		}

		public async void ClearAttachments()
		{
			try
			{
				var result = await Parent.ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"),
					LocalizationHelper.GetLocalized("Messages.ConfirmClearAttachments"));

				// Nothing is deleted unless the user answers Yes.
				if (result.Type == DialogResultType.Yes)
				{
					ProgressDialogController pd =
						await Parent.ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.Processing"));
					// Deletion runs on a thread-pool thread so the UI thread stays free to show
					// the progress dialog.
					try
					{
						await Task.Run(async () =>
						{
							await Database.Multimedia.DeleteAll(Parent.ProjectDto.ModelObject);
						});
					}
					finally
					{
						pd.CloseDialog(null);
					}
					await Parent.ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.FinishedSuccessfully"));

					// Once the attachments are gone, the whole edit dialog closes with Ok instead
					// of returning to this page.
					Parent.Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
				}
			}
			catch (Exception e)
			{
				// A failure in confirming, deleting or showing dialogs is logged, and its message
				// is shown to the user.
				Log.Error(e);
				await Parent.ShowErrorDialog(e.Message);
			}
		}
	}
}
