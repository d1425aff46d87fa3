/*
 * Helpers that copy inventory data into the lite database. ExportData writes any sequence of rows
 * into one target table using a single prepared, parameterized INSERT inside the caller's
 * transaction, numbering rows and reporting progress as it goes. Its mapping delegates call the
 * value helpers below, which resolve address lines, contractor codes, user-defined values,
 * pathogens, state letters and media types. Those helpers share the _dictContractor and _dictUdf
 * lookups. Over-long texts and failed conversions are logged through AddToExportLog instead of
 * stopping the export.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using iSiMAN5.App.Localization;
using static iSiMAN5.Data.Models.Lookuptables.PathogenLocation;
using ImageProcessor;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using CalroNia.Wpf.Data;
using CalroNia.Wpf.Extensions;
using Microsoft.Win32;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Models.Lookuptables;
using Attachment = iSiMAN5.Data.Models.Attachment;

namespace iSiMAN5.App.ExportImport
{
	public partial class IsiLiteExport : IDisposable
	{
		private async Task ExportData<T>(IEnumerable<T> data
                                       , DbTransaction transaction
                                       , string targetTable
                                       , Dictionary<string, (Func<T, object> expression, int? maxLength)> mapping
                                       , string idColumn = "ID"
                                       , IProgress<int> progress = null)
        {
			// An empty sequence writes nothing and reports no progress.
			if (data.Count() > 0)
			{
				using (var command = transaction.Connection.CreateCommand())
				{
					command.Transaction = transaction;
					
					// The ID column, when given, comes first, then the mapping keys in dictionary
					// order. Each parameter is named after its column, so the row loop can find it
					// by name.
					var columns = new List<string>();
					if (!string.IsNullOrEmpty(idColumn))
					{
						columns.Add(idColumn);
					}
					columns.AddRange(mapping.Keys);

					foreach (var column in columns)
					{
						var parameter = command.CreateParameter();
						parameter.ParameterName = $"@{column}";
						command.Parameters.Add(parameter);
					}

					command.CommandText = $"INSERT INTO [{targetTable}] ({string.Join(",", columns.Select(x => $"[{x}]"))}) VALUES ({string.Join(",", columns.Select(x => $"@{x}"))})";
					// The command is prepared once and reused for every row; only the parameter
					// values change.
					command.Prepare();

					// IDs restart at 0 on every call, so each exported table is numbered from 0
					// independently.
					int id = 0;

					// reportAmount never exceeds the row count, so the integer divisor below is at
					// least 1. With 1000 rows: reportAmount is 300 and 1000/300 is 3, so the
					// increment is 33.33. Reports happen at rows 300, 600 and 900, giving 34, 67
					// and 100. With 50 rows, one report of 100 is made at row 50.
					int reportAmount = Math.Min(300, data.Count());
					decimal progressIncrement = 100 / (decimal)(data.Count() / reportAmount);
					decimal currentProgress = 0;
					int lastReportedProgress = 0;

					int i = 0;
					foreach (var rowData in data)
					{
						// Because of short-circuiting, i only counts rows when a progress sink is
						// supplied.
						if (progress != null && ++i % reportAmount == 0)
						{
							currentProgress += progressIncrement;
							int progressReport = (int)Math.Ceiling(currentProgress);

							if (lastReportedProgress != progressReport)
							{
								progress.Report(progressReport);
								lastReportedProgress = progressReport;
							}
						}

						foreach (var column in columns)
						{
							var parameter = command.Parameters[$"@{column}"];

							// When idColumn is null or empty it was never added to columns, so
							// every column goes through the mapping.
							if (column == idColumn)
							{
								parameter.Value = id++;
							}
							else if (mapping.ContainsKey(column))
							{
								var value = mapping[column].expression(rowData);
								//Issue handling null dates
								if (value is DateTime dateValue)
                                {
									// DateTime.MinValue is treated as "no date" and written as
									// null.
									if (dateValue == DateTime.MinValue)
                                    {
										value = null;
                                    }
                                }
								// Only string values whose mapping declares a maxLength are
								// length-checked.
								if (mapping[column].maxLength.HasValue && value is string stringValue)
								{
									value = CheckLength(stringValue, targetTable, column, mapping[column].maxLength.Value);
								}

								parameter.Value = value;
							}
						}

						command.ParametersNullToDbNull();

						await command.ExecuteNonQueryAsync();
					}
				}
			}
		}

		/// <summary>
		/// index is 1-based. The first three street lines are kept separately, any further lines
		/// are appended to the third, and Town comes last. For Street "A\nB\nC\nD" the list is A,
		/// B, "C\nD", Town, so index 4 returns Town and index 5 returns null. The position of Town
		/// therefore depends on how many street lines exist.
		/// </summary>
		private string GetContractorAddress(Contractor contractor, int index)
        {
			var streets = contractor.Street?.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			if (streets != null)
			{
				var temp = new List<string>();
				int count = 0;

				foreach (var x in streets)
				{
					if ((count) > 2)
					{
						temp[2] += $"{Environment.NewLine}{x}";
					}
					else
					{
						temp.Add(x);
					}

					count++;
				}

				temp.Add(contractor.Town);

				if (temp.Count >= index)
				{
					return temp[index - 1];
				}
				else
				{
					return null;
				}
			}
			else
			{
				if (index == 1)
				{
					return contractor.Town;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The first contractor to claim a code keeps it, so call order decides which contractors
		/// get suffixes. For example, if "ABCD" is taken the next gets "ABCD1", then "ABCD2"; the
		/// suffix is always appended to the base code.
		/// </summary>
		private string GetCnCode(Contractor contractor)
		{
			string code = contractor.CnCode;
			if (string.IsNullOrEmpty(code))
			{
				code = contractor.Name.Truncate(4).ToUpper();  //Standard is to have unique names and so unique codes
			}

			//uniqueness check
			int i = 1;
			string hold = code;
			while (_dictContractor.ContainsKey(code))
			{
				code = hold + i.ToString();
				i++;
			}

			_dictContractor.Add(code, contractor.Guid);

			//autosetting as suggestion
			contractor.CnCode = code; 
			return code;
		}

		/// <summary>
		/// Null or empty values pass through unchanged. Longer values are cut to maxLength, and the
		/// full original is logged with its table and column.
		/// </summary>
		private string CheckLength(string value, string tableName, string columnName, int maxLength)
        {
			if (!String.IsNullOrEmpty(value))
			{
				if (value.Length <= maxLength)
				{
					return value;
				}
				else
				{
					string temp = value.Truncate(maxLength);
					AddToExportLog(LocalizationHelper.GetLocalized("Messages.ExportWarningTruncation", value, tableName, columnName, maxLength.ToString()), false);
					return temp;
				}

			}
			else
			{
				return value;
			}
		}

		private T ConvertValue<T>(object input, T failValue, string tableName, string columnName)
		{
			if (input == null)
			{
				// A null input yields default(T), not failValue, and is not logged.
				return default; 
			}
			else
			{
				T result;

				try
				{
					result = input.Convert<T>();
				}
				catch (Exception)
				{
					AddToExportLog(LocalizationHelper.GetLocalized("Messages.ExportWarningConversion", input.ToString(), tableName, columnName), false);
					result = failValue;
				}

				return result;
			}
		}

        /// <summary>
        /// Returns null when the item has no entries, the key is unknown, or the value is empty.
        /// When several entries match the setting, the one with the lowest RecordState wins.
        /// </summary>
        private object GetUdfValue(string key, InventoryItem inventoryItem, Dictionary<Guid, List<InventoryItemUdfData>> udfData)
        {
            if (udfData.ContainsKey(inventoryItem.Guid))
            {
				var udfSettingsGuid = _dictUdf.GetValue(key);
				
				if (udfSettingsGuid != null)
                {
					var userData = udfData[inventoryItem.Guid].Where(x => x.UdfSettingsGuid == udfSettingsGuid.Value).OrderBy(x => x.RecordState).FirstOrDefault();
					if (userData != null && !String.IsNullOrEmpty(userData.Value))
                    {
						// Keys starting with "n" are numeric. A failed parse is logged under the
						// T_STROM column derived from the key (for example "n3" becomes UDF_N_3)
						// and returns null.
						if (key.StartsWith("n"))
                        {
							var converted = userData.Value.TryConvertToInvariantDecimal();

							if (converted == null)
                            {
								AddToExportLog(LocalizationHelper.GetLocalized("Messages.ExportWarningConversion", userData.Value, "T_STROM", $"UDF_N_{key.Replace("n", "")}"), false);
                            }
							
							return converted;
						}
						else
						{ 
							return userData.Value;
						}
					}
                }				
            }

			return null;
        }

		private string GetPathogen(ImportLocations importLocations, Tree tree, Dictionary<Guid, List<TreePathogen>> pathogens)
		{
			if (pathogens.ContainsKey(tree.Guid))
			{
				// Picks the pathogen at the requested import location, preferring the lowest
				// RecordState when several match.
				var pathogenObject = pathogens[tree.Guid].Where(x => x.PathogenLocation != null && x.PathogenLocation.ImportLocation == importLocations).OrderBy(x => x.RecordState).FirstOrDefault();

				if (pathogenObject != null)
				{
					return pathogenObject.Pathogen.ScientificName;
				}
			}

			return null;
		}

		private string GetSmazat(Data.Models.Base.TrackedEntity entity)
		{
			var work = entity as Work;

			// Deleted gives "Z" for works and "X" for anything else. Active works give "X" once
			// they have a DoneDate; all other active entities give null.
			switch (entity.RecordState)
			{
				case RecordStates.Deleted:
					{
						if (work != null)
						{
							return "Z";
						}

						return "X";
					}
				case RecordStates.Active:
				default:
					{
						if (work != null)
						{
							return work.DoneDate != null ? "X" : null;
						}
						else
						{
							return null;
						}						
					}
			}
		}

		private string GetMultimediaType(Attachment.AttachmentDataTypes attachmentDataType)
		{
			switch (attachmentDataType)
            {
				case Attachment.AttachmentDataTypes.Image:
                {
					return "A";
                }				
				case Attachment.AttachmentDataTypes.Video:
                {
					return "V";
                }				
				// Attachment types other than Image and Video produce null.
				default:
                    return null;
            }
		}

		/// <summary>
		/// Only existing files on disk are checked, so a name counts as taken only once its file
		/// has been written. If "photo.jpg" exists, the tries are "photo-1.jpg", then
		/// "photo-2.jpg", and so on.
		/// </summary>
		private string GetUniqueAttachmentPath(string attachmentsPath, string filename)
		{
			var path = Path.Combine(attachmentsPath, filename);
			int i = 1;

			while (File.Exists(path))
			{
				path = Path.Combine(attachmentsPath, $"{Path.GetFileNameWithoutExtension(filename)}-{i}{Path.GetExtension(filename)}");
				i++;
			}

			return path;
		}

		public void Dispose()
		{
			// The target database is released before the temporary database is deleted.
			_targetDatabase?.Dispose();
			DeleteTempDatabase();
		}
	}
}
