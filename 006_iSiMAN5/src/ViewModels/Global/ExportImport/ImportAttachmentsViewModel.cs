/*
 * Offers a dialog that lets the user pick a folder or individual files and attaches each file to
 * the project's inventory item whose tag matches the file name. The constructor builds the scope
 * choices and preselects the whole project. ChooseDirectory and ChooseFiles remember where the
 * user looked, then pass the paths to Import. Import runs on a background task: it loads tags for
 * the chosen scope once, inserts one attachment per matched file, saves every 50 inserts, then
 * reports the count and closes the dialog with Ok.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using static iSiMAN5.App.ExportImport.DataExport;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Repositories;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AttachmentData = iSiMAN5.Data.Models.AttachmentData;
using AttachmentThumbnail = iSiMAN5.Data.Models.AttachmentThumbnail;
using DialogResult = iSiMAN5.App.Controls.Dialogs.DialogResult;
using InventoryItemAttachment = iSiMAN5.Data.Models.InventoryItemAttachment;
using ProgressState = CalroNia.Wpf.Tools.ProgressState;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
	internal class ImportAttachmentsViewModel : DialogViewModelBase
	{
		private readonly ProjectDto _project;
		private readonly List<Guid> _levels;
		private readonly Dictionary<string, List<Guid>> _selectedData;
		public ImportAttachmentsViewModel(IDatabase database, ProjectDto project, List<Guid> levels, Dictionary<string, List<Guid>> selectedData) : base(database)
		{
			Title = LocalizationHelper.GetLocalized("ImportAttachments");
			_project = project;
			_levels = levels;
			_selectedData = selectedData;

			Options = new List<ListBoxTextItem<ExportOptions>>
			{
				new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Project, Text = LocalizationHelper.GetLocalized("ImportAttachmentsProject"), ToolTip = LocalizationHelper.GetLocalized("ImportAttachmentsToolTip.Project") },
			};

			// Levels and Selected are offered only when the caller passed non-empty data, so
			// choosing them from this list never meets an empty scope.
			if (_levels != null && _levels.Count > 0)
			{
				Options.Add(new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Levels, Text = LocalizationHelper.GetLocalized("ImportAttachmentsLevels"), ToolTip = LocalizationHelper.GetLocalized("ImportAttachmentsToolTip.Levels") });
			}
			if (_selectedData != null && _selectedData.Count > 0)
			{
				Options.Add(new ListBoxTextItem<ExportOptions> { Value = ExportOptions.Selected, Text = LocalizationHelper.GetLocalized("ImportAttachmentsSelected"), ToolTip = LocalizationHelper.GetLocalized("ImportAttachmentsToolTip.Selected") });
			}

			// Project is always added first, so it becomes the default choice.
			SelectedOption = Options.FirstOrDefault();
		}

		private List<ListBoxTextItem<ExportOptions>> _options;

		public List<ListBoxTextItem<ExportOptions>> Options
		{
			get => _options;
			set
			{
				if (Equals(Options, value)) return;

				_options = value;
				OnPropertyChanged();
			}
		}

		private ListBoxTextItem<ExportOptions> _selectedOption;

		public ListBoxTextItem<ExportOptions> SelectedOption
		{
			get => _selectedOption;
			set
			{
				if (Equals(SelectedOption, value)) return;

				_selectedOption = value;
				OnPropertyChanged();
			}
		}

		public async void ChooseDirectory()
		{
			try
			{
				using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = GetInitialDirectory() })
				{
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						Program.Settings.LastAttachmentsImportLocation = dialog.SelectedPath;

						// The pattern keeps only names containing a dash. ChooseFiles has no such
						// filter, so Import also skips names without a usable tag.
						var files = Directory.GetFiles(dialog.SelectedPath, "*-*").ToList();
						await Import(files);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
				await ShowErrorDialog(e.Message);
			}
		}

		public async void ChooseFiles()
		{
			try
			{
				var dialog = new OpenFileDialog()
				{
					Multiselect = true,
					ValidateNames = false,
					InitialDirectory = GetInitialDirectory()
				};

				// ShowDialog returns a nullable bool, so cancel and null are both treated as no
				// selection.
				if (dialog.ShowDialog() == true)
				{
					var files = new List<string>(dialog.FileNames);
					if (files.Count > 0)
					{
						Program.Settings.LastAttachmentsImportLocation = Path.GetDirectoryName(files.First());
					}

					await Import(files);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
				await ShowErrorDialog(e.Message);
			}
		}

		private async Task Import(List<string> files)
		{

			// The progress dialog opens before the background task. The counters are captured by
			// the lambda, and imported is read after it completes.
			ProgressDialogController pd = await ShowProgressDialog(null, LocalizationHelper.GetLocalized("Messages.MultimediaProcessingFiles"));
			int cnt = files.Count;
			int i = 0;
			int imported = 0;
			try
			{
			await Task.Run(async () =>
			{

				IRepository repository = Database.GetRepository();
				try
				{

				// Preberi šifre in GUID-e iz baze.
				IQueryable<Data.Models.InventoryItem> query = repository.GetQueryable<Data.Models.InventoryItem>()
					.Where(x => x.ProjectGuid == _project.Guid);
				// If Selected is chosen but the dictionary has no InventoryItem key, no filter is
				// added and the whole project is used.
				if (SelectedOption.Value == ExportOptions.Levels)
				{
					query = query.Where(x => _levels.Contains(x.LevelGuid));
				}
				else if (SelectedOption.Value == ExportOptions.Selected && _selectedData.ContainsKey(nameof(Data.Models.InventoryItem)))
				{
					var list = _selectedData[nameof(Data.Models.InventoryItem)];
					query = query.Where(x => list.Contains(x.Guid));
				}
				// Only Guid and Tag are loaded, once, so each file is matched in memory rather
				// than by a query per file.
				var items = await query
					.Select(x => new { x.Guid, x.Tag })
					.ToListAsync();

				foreach (string file in files)
				{
					// Progress is reported before a file is handled, so i counts the files already
					// finished.
					pd.ProgressReporter.Report(ProgressState.Create(cnt, i, 100, 0, 0));

					string fileName = Path.GetFileNameWithoutExtension(file);
					string fileTag = fileName.HeadFirst("-");
					// Files ending in _thumb are skipped so thumbnails are not imported as
					// attachments of their own.
					if (!fileName.EndsWith("_thumb") && !string.IsNullOrWhiteSpace(fileTag))
					{
						fileTag = fileTag.Trim();
						// Leading zeros are dropped so a tag " 0042 " becomes "42" and matches the
						// stored tag. A tag of only zeros becomes empty.
						fileTag = fileTag.TrimStart('0');

						// If two items share a tag, the first one returned gets the attachment.
						var item = items.FirstOrDefault(x => x.Tag == fileTag);
						if (item != null)
						{
							AttachmentDto attachmentDto = AttachmentDto.FromFile(file);
							// Files that yield no DTO are skipped and not counted.
							if (attachmentDto != null)
							{
								InventoryItemAttachment a = new InventoryItemAttachment { InventoryItemGuid = item.Guid };
								a.Data = new AttachmentData();
								a.Thumbnail = new AttachmentThumbnail();
								attachmentDto.MapToModelObject(a);

								Database.Multimedia.SaveData(a, file, _project.ModelObject, item.Tag);

								repository.Insert(a);

								imported++;
								// Every 50 inserts the changes are saved and the repository
								// replaced. With 120 imports, saves happen at 50 and 100, and the
								// last 20 are saved after the loop.
								if (imported % 50 == 0)
								{
									await repository.SaveAsync();
									repository.Dispose();
									repository = Database.GetRepository();
								}
							}
						}
					}

					i++;
				}

				await repository.SaveAsync();
				}
				finally
				{
					repository.Dispose();
				}
			});
			}
			finally
			{
				pd.CloseDialog();
			}
			await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ImportAttachmentsFinished", imported.ToString()));
			Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
		}

		private string GetInitialDirectory()
		{
			// The last used location wins. Otherwise the folder of an SQLite database file is
			// used, else an empty path.
			if (!string.IsNullOrEmpty(Program.Settings.LastAttachmentsImportLocation))
			{
				return Program.Settings.LastAttachmentsImportLocation;
			}
			SQLite sqlLite = Database as SQLite;
			if (sqlLite != null)
			{
				return Path.GetDirectoryName(sqlLite.Path);
			}
			return string.Empty;
		}
	}
}
