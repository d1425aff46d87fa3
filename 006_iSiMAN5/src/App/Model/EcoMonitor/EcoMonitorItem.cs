/*
 * Wraps one surveyed inventory item for the carbon estimate. FromInventoryItems copies each table
 * DTO's measurements, resolves the plant species from the project's lookup table and runs
 * Calculate right away. Calculate clears earlier results and lets FindModel pick a
 * CalculationModel and density factor from the botanical name. It then combines the shared and
 * per-model coefficients with the mean stem diameter, height and stem count to fill C and CO2.
 * Setters raise change notifications, and the diameter and species setters also announce the
 * derived StemCount, MidStemDiam and Genus so bound views refresh.
 */
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.App.Model.Dto.TableView;
using iSiMAN5.Data.Models;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.App.Model.EcoMonitor
{
	public class EcoMonitorItem : NotifyPropertyChangedBase
	{
		private Guid _guid;
		private int? _number;
		private string _tag;
		private InventoryItemTypes _type;
		private decimal? _height;
		private decimal? _stemDiam_1;
		private decimal? _stemDiam_2;
		private decimal? _stemDiam_3;
		private ProjectDto _project;
		private Dictionary<string, LevelDto> _levels;
		private PlantSpeciesDto _plantSpeciesDto;
		private CalculationModel _model;
		/// <summary>
		/// Backs the DC property: the density factor chosen by FindModel, possibly replaced by a
		/// user setting.
		/// </summary>
		private double? _df;
		private double? _c;
		private double? _cO2;

		public Guid Guid
		{
			get => _guid;
			private set
			{
				if (_guid == value) return;

				_guid = value;
				OnPropertyChanged(nameof(Guid));
			}
		}

		public int? Number
		{
			get => _number;
			set
			{
				if (_number == value) return;

				_number = value;
				OnPropertyChanged(nameof(Number));
			}
		}

		public string Tag
		{
			get => _tag;
			set
			{
				if (_tag == value) return;

				_tag = value;
				OnPropertyChanged(nameof(Tag));
			}
		}

		public InventoryItemTypes Type
		{
			get => _type;
			private set
			{
				if (_type == value) return;

				_type = value;
				OnPropertyChanged(nameof(Type));
			}
		}

		public decimal? Height
		{
			get => _height;
			set
			{
				if (_height == value) return;

				_height = value;
				OnPropertyChanged(nameof(Height));
			}
		}

		public decimal? StemDiam1
		{
			get => _stemDiam_1;
			set
			{
				if (_stemDiam_1 == value) return;

				_stemDiam_1 = value;
				// A diameter change alters which stems count and their mean, so the derived
				// StemCount and MidStemDiam are announced too.
				OnPropertyChanged(nameof(StemCount));
				OnPropertyChanged(nameof(MidStemDiam));
				OnPropertyChanged(nameof(StemDiam1));
			}
		}

		public decimal? StemDiam2
		{
			get => _stemDiam_2;
			set
			{
				if (_stemDiam_2 == value) return;

				_stemDiam_2 = value;
				OnPropertyChanged(nameof(StemCount));
				OnPropertyChanged(nameof(MidStemDiam));
				OnPropertyChanged(nameof(StemDiam2));
			}
		}

		public decimal? StemDiam3
		{
			get => _stemDiam_3;
			set
			{
				if (_stemDiam_3 == value) return;

				_stemDiam_3 = value;
				OnPropertyChanged(nameof(StemCount));
				OnPropertyChanged(nameof(MidStemDiam));
				OnPropertyChanged(nameof(StemDiam3));
			}
		}

		public ProjectDto Project
		{
			get => _project;
			private set
			{
				if (Equals(_project, value)) return;

				_project = value;
				OnPropertyChanged(nameof(Project));
			}
		}

		public Dictionary<string, LevelDto> Levels
		{
			get
			{
				// Created on first read so callers never get null; FromInventoryItems assigns
				// _levels straight from the DTO, and if that was null an empty dictionary replaces
				// it here.
				if (_levels is null)
					_levels = new Dictionary<string, LevelDto>();

				return _levels;
			}
		}

		public PlantSpeciesDto PlantSpeciesDto
		{
			get => _plantSpeciesDto;
			set
			{
				if (Equals(_plantSpeciesDto, value)) return;

				_plantSpeciesDto = value;
				// Genus is derived from the species, so its change is announced here as well.
				OnPropertyChanged(nameof(Genus));
				OnPropertyChanged(nameof(PlantSpeciesDto));
			}
		}

		public int StemCount
		{
			get
			{
				// Counts stems by which diameters are non-null; a diameter of 0 still counts as a
				// stem.
				int result = 0;
				if (StemDiam1 is not null)
					result++;

				if (StemDiam2 is not null)
					result++;

				if (StemDiam3 is not null)
					result++;

				return result;
			}
		}

		public double? MidStemDiam
		{
			get
			{
				int stemCount = StemCount;
				if (stemCount == 0) return null;

				// Null diameters add 0 but are left out of the divisor: 30, null, 40 gives (30 + 0
				// + 40) / 2 = 35.
				var midStemDiam = (double)((StemDiam1 ?? 0) + (StemDiam2 ?? 0) + (StemDiam3 ?? 0)) / stemCount;
				return midStemDiam;
			}
		}

		/// <summary>
		/// Null when there is no species or no botanical name; FindModel matches on the full
		/// BotanicalName, not on this value.
		/// </summary>
		public string Genus => PlantSpeciesDto?.BotanicalName?.HeadFirst(" ");

		public CalculationModel Model
		{
			get => _model;
			private set
			{
				if (Equals(_model, value)) return;

				_model = value;
				OnPropertyChanged(nameof(Model));
			}
		}

		public double? DC
		{
			get => _df;
			private set
			{
				// Compares through the getter, i.e. against _df; for double?, null equals null, so
				// clearing an already-null value raises no notification.
				if (DC == value) return;

				_df = value;
				OnPropertyChanged(nameof(DC));
			}
		}

		public double? C
		{
			get => _c;
			private set
			{
				if (C == value) return; 

				_c = value;
				OnPropertyChanged(nameof(C));
			}
		}

		public double? CO2
		{
			get => _cO2;
			private set
			{
				if (CO2 == value) return;

				_cO2 = value;
				OnPropertyChanged(nameof(CO2));
			}
		}

		public void Calculate()
		{
			// Clearing first means a failed lookup or missing measurement leaves every output null
			// instead of stale values from an earlier run.
			Model = null;
			DC = C = CO2 = null;

			FindModel();

			// FindModel sets Model and DC together, so both stay null for items that are not
			// Normal, have no botanical name, or are excluded.
			if (Model is  null || DC is null) return;

			if (Height is null) return;

			if (MidStemDiam is null || PlantSpeciesDto is null) return;			

			// Math.Log with base Math.E is the natural log; a mean diameter of 0 gives -Infinity,
			// so Math.Exp(sum) is 0 and C and CO2 come out as 0.
			var sum = Model.Alpha
				+ Model.AHe
				+ Model.ABa
				+ (Model.Beta + Model.BBa) * Math.Log(MidStemDiam.Value, Math.E)
				+ (Model.Gamma + Model.CBa) * (double)Height.Value;

			// Example: if Math.Exp(sum) is 500, DC is 0.83 and two stems are measured, value = 500
			// × 1.0121 × 0.83 × 2 = 840.043; for a broadleaf C = 840.043 × 0.48 / 1000 ≈ 0.4032
			// and CO2 ≈ 0.4032 × 3.67 ≈ 1.480.
			var value = Math.Exp(sum) * 1.0121 * DC.Value * StemCount;
			C = value * (PlantSpeciesDto.IsConifer ? 0.51 : 0.48) / 1000;
			CO2 = C * 3.67;
		}

		/// <summary>
		/// Checked before any model lookup; a botanical name starting with any of these
		/// (case-insensitive, current culture) gets no model and therefore no result.
		/// </summary>
		private static readonly IReadOnlyList<string> _excludedSpecies = new List<string>
		{
			"Amelanchier",
			"Aralia",
			"Aronia",
			"Buxus",
			"Campsis",
			"Caragana",
			"Caryopteris",
			"Clematis",
			"Colutea",
			"Cornus",
			"Corylus",
			"Cotoneaster",
			"Crataegus",
			"Elaeagnus",
			"Euonymus",
			"Hedera",
			"Hibiscus",
			"Hippophae",
			"Juniperus",
			"Laburnum",
			"Microbiota",
			"Parrotia",
			"Parthenocissus",
			"Philadelphus",
			"Ptelea",
			"Rhus",
			"Sambucus",
			"Sorbaria",
			"Syringa",
			"Tamarix",
			"Viburnum"
		};

		private bool IsExcluded()
		{			
			// Relies on FindModel having already checked PlantSpeciesDto and BotanicalName for
			// null.
			return _excludedSpecies.Any(x => PlantSpeciesDto.BotanicalName.StartsWith(x, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Entries are matched as prefixes of the full botanical name and the first hit wins, so
		/// species entries must come before their genus: "Acer campestre" gets FieldMaple only
		/// because it precedes "Acer", and the Tilia species likewise precede "Tilia". The element
		/// names in the literals are not part of the list's type, so the code reads Item1 (prefix),
		/// Item2 (model) and Item3 (density factor).
		/// </summary>
		private static readonly IReadOnlyList<(string, CalculationModel.Models, double)> _modelMapping = new List<(string, CalculationModel.Models, double)>
		{
			(species: "Abies", model: CalculationModel.Models.Fir, df: 1),
			(species: "Acer campestre", model: CalculationModel.Models.FieldMaple, df:1),
			(species: "Acer monspessulanum", model: CalculationModel.Models.FieldMaple, df:1),
			(species: "Acer pseudoplatanus", model: CalculationModel.Models.SycamoreMaple, df: 1),
			(species: "Acer", model: CalculationModel.Models.NorwayMaple, df: 1),
			(species: "Aesculus", model: CalculationModel.Models.HorseChestnut, df:1),
			(species: "Ailanthus", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Alnus", model: CalculationModel.Models.NorwayMaple, df:0.83),
			(species: "Betula", model: CalculationModel.Models.Birch, df:1),
			(species: "Calocedrus", model: CalculationModel.Models.Spruce, df:1),
			(species: "Carpinus", model: CalculationModel.Models.EuropeanHornbeam, df:1),
			(species: "Carya", model: CalculationModel.Models.Ash, df:1),
			(species: "Castanea", model: CalculationModel.Models.HorseChestnut, df:1),
			(species: "Catalpa", model: CalculationModel.Models.NorwayMaple, df:0.64),
			(species: "Cedrus", model: CalculationModel.Models.Spruce, df:1),
			(species: "Celtis", model: CalculationModel.Models.Ash, df:1),
			(species: "Cephalotaxus", model: CalculationModel.Models.Spruce, df:1),
			(species: "Cercidiphylum", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Cercis", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Cryptomeria", model: CalculationModel.Models.Spruce, df:1),
			(species: "Cupressocyparis", model: CalculationModel.Models.Spruce, df:1),
			(species: "Cupressus", model: CalculationModel.Models.Spruce, df:1),
			(species: "Cydonia", model: CalculationModel.Models.NorwayMaple, df:0.83),
			(species: "Evodia", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Fagus", model: CalculationModel.Models.EuropeanBeech, df:1),
			(species: "Fraxinus", model: CalculationModel.Models.Ash, df:1),
			(species: "Ginkgo", model: CalculationModel.Models.NorwayMaple, df:0.64),
			(species: "Gleditsia", model: CalculationModel.Models.Robinia, df:1),
			(species: "Gymnocladus", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Chamaecyparis", model: CalculationModel.Models.Spruce, df:1),
			(species: "Ilex", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Juglans", model: CalculationModel.Models.Ash, df:1),
			(species: "Koelreuteria", model: CalculationModel.Models.Robinia, df:1),
			(species: "Larix", model: CalculationModel.Models.DouglasFir, df:1),
			(species: "Liquidambar", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Liriodendron", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Maclura", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Magnolia", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Malus", model: CalculationModel.Models.FieldMaple, df:1),
			(species: "Mespilus", model: CalculationModel.Models.FieldMaple, df:1),
			(species: "Metasequoia", model: CalculationModel.Models.Spruce, df:1),
			(species: "Morus", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Nothofagus", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Ostrya", model: CalculationModel.Models.EuropeanHornbeam, df:1),
			(species: "Paulownia", model: CalculationModel.Models.EuropeanHornbeam, df:1),
			(species: "Phellodendron", model: CalculationModel.Models.NorwayMaple, df:1),
			(species: "Picea", model: CalculationModel.Models.Spruce, df:1),
			(species: "Pinus", model: CalculationModel.Models.Pine, df:1),
			(species: "Platanus", model: CalculationModel.Models.Plane, df:1),
			(species: "Populus", model: CalculationModel.Models.NorwayMaple, df:0.64),
			(species: "Prunus", model: CalculationModel.Models.WildCherry, df:1),
			(species: "Pseudolarix", model: CalculationModel.Models.DouglasFir, df:1),
			(species: "Pseudotsuga", model: CalculationModel.Models.DouglasFir, df:1),
			(species: "Pterocarya", model: CalculationModel.Models.Ash, df:1),
			(species: "Pyrus", model: CalculationModel.Models.NorwayMaple, df:0.83),
			(species: "Quercus", model: CalculationModel.Models.Oak, df:1),
			(species: "Robinia", model: CalculationModel.Models.Robinia, df:1),
			(species: "Salix", model: CalculationModel.Models.NorwayMaple, df:0.64),
			(species: "Sciadopitys", model: CalculationModel.Models.Spruce, df:1),
			(species: "Sequoiadendron", model: CalculationModel.Models.Spruce, df:1),
			(species: "Sophora", model: CalculationModel.Models.Robinia, df:1),
			(species: "Sorbus", model: CalculationModel.Models.WildCherry, df:1),
			(species: "Taxodium", model: CalculationModel.Models.Spruce, df:1),
			(species: "Taxus", model: CalculationModel.Models.Spruce, df:1),
			(species: "Thuja", model: CalculationModel.Models.Spruce, df:1),
			(species: "Thujopsis", model: CalculationModel.Models.Spruce, df:1),
			(species: "Tilia euchlora", model: CalculationModel.Models.CrimeanLimeTree, df:1),
			(species: "Tilia europea", model: CalculationModel.Models.CrimeanLimeTree, df:1),
			(species: "Tilia x euchlora", model: CalculationModel.Models.CrimeanLimeTree, df:1),
			(species: "Tilia", model: CalculationModel.Models.SmallLeavedLime, df:1),
			(species: "Tsuga", model: CalculationModel.Models.Spruce, df:1),
			(species: "Ulmus", model: CalculationModel.Models.Oak, df:1),
			(species: "Zelkova", model: CalculationModel.Models.EuropeanHornbeam, df:1)
		};
		

		/// <summary>
		/// Only trees with a botanical name are considered. Built-in exclusions come first,
		/// then the first user setting whose Species prefixes the name may exclude the item.
		/// Otherwise the mapping table, or a conifer/broadleaf fallback, sets Model and DC, and
		/// finally a DC from the user setting replaces the chosen one.
		/// </summary>
		private void FindModel()
		{
			if (Type != InventoryItemTypes.Tree
				|| PlantSpeciesDto is null
				|| PlantSpeciesDto.BotanicalName is null || IsExcluded())
				return;

			// Only the first matching setting is used, so when prefixes overlap (a genus and one
			// of its species), the order of EcoMonitorSpeciesSettings decides which one applies.
			var settings = Program.Settings.EcoMonitorSpeciesSettings
				.FirstOrDefault(x => PlantSpeciesDto.BotanicalName.StartsWith(x.Species, StringComparison.CurrentCultureIgnoreCase));
			if (settings != null && settings.IsExcluded)
				return;


			var modelWithDf = _modelMapping.FirstOrDefault(x => PlantSpeciesDto.BotanicalName.StartsWith(x.Item1, StringComparison.CurrentCultureIgnoreCase));

			// With no match, FirstOrDefault yields the default tuple (null, SycamoreMaple, 0);
			// every table entry has a non-null prefix, so the default never equals a real entry.
			if (modelWithDf != default)
			{
				Model = CalculationModel.GetModel(modelWithDf.Item2);
				DC = modelWithDf.Item3;
			}
			else
			{
				// Unmapped genera fall back by IsConifer to Spruce or NorwayMaple, always with DC
				// 1.
				if (PlantSpeciesDto.IsConifer)
				{
					Model = CalculationModel.GetModel(CalculationModel.Models.Spruce);					
					DC = 1;
				}
				else
				{
					Model = CalculationModel.GetModel(CalculationModel.Models.NorwayMaple);					
					DC = 1;
				}
			}
			if (settings != null)
			{
				// The override applies to mapped and fallback models alike, e.g. Populus maps to
				// 0.64 but a setting with DC 0.7 makes it 0.7; a setting without DC keeps the
				// table or fallback value.
				if (settings.DC.HasValue)
				{
					DC = (double)settings.DC.Value;
				}
			}
		}
		

		/// <summary>
		/// Builds and calculates one item per DTO in input order; an empty list gives an empty
		/// result.
		/// </summary>
		public static List<EcoMonitorItem> FromInventoryItems(List<InventoryItemTableDto> inventoryItems)
		{
			List<EcoMonitorItem> result = new List<EcoMonitorItem>();

			foreach (var dto in inventoryItems)
			{
				// The initializer goes through the private setters, raising PropertyChanged before
				// anyone can subscribe. _levels is assigned directly, sharing the DTO's
				// dictionary, and a species GUID requires dto.Project to be non-null because the
				// lookup is called on it.
				var item = new EcoMonitorItem()
				{
					Guid = dto.Guid,
					Number = dto.Number,
					Tag = dto.Tag,
					Type = dto.Type,
					Height = dto.Height,
					StemDiam1 = dto.StemDiam1,
					StemDiam2 = dto.StemDiam2,
					StemDiam3 = dto.StemDiam3,
					Project = dto.Project,
					_levels = dto.Levels,	

					PlantSpeciesDto = dto.PlantSpeciesGuid.HasValue
						? dto.Project.GetLookuptableValue<PlantSpeciesDto>(dto.PlantSpeciesGuid.Value)
						: null,
				};
				// Calculating here hands callers items whose Model, DC, C and CO2 are already
				// filled wherever the data allows.
				item.Calculate();
				result.Add(item);
			}

			return result;
		}
	}
}
