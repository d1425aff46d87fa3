/*
 * Holds the fixed regression coefficients behind the carbon estimate. One set of terms (Alpha,
 * Beta, Gamma, AHe) is the same in every instance, and each model adds its own offsets (ABa, BBa,
 * CBa), which EcoMonitorItem.Calculate sums with the shared terms. The static constructor builds
 * exactly one instance per Models value. GetModel hands out those shared instances, so all items
 * using a model point to the same object. Outside code cannot create or change instances, because
 * the constructor and every setter are private. Name turns the enum member into a localized
 * display string.
 */
using iSiMAN5.App.Localization;
using System.Collections.Generic;

namespace iSiMAN5.App.Model.EcoMonitor
{
	public class CalculationModel
	{
		/// <summary>
		/// One shared instance per Models value, filled once by the static constructor; only
		/// GetModel reads it and nothing writes to it afterwards.
		/// </summary>
		private static readonly Dictionary<Models, CalculationModel> _models;

		/// <summary>
		/// Calculate uses Alpha + AHe + ABa as the intercept, Beta + BBa as the slope on ln(mean
		/// stem diameter) and Gamma + CBa as the slope on height.
		/// </summary>
		public double Alpha { get; private set; } = -1.50880299476642;
		public double Beta { get; private set; } = 2.02328825419749;
		public double Gamma { get; private set; } = 0.0348729721732469;
		public double AHe { get; private set; } = 0.154171366290225;

		private CalculationModel(Models type)
		{
			Type = type;
		}

		static CalculationModel()
		{
			// Every Models member has an entry here; a member added without an entry makes
			// GetModel throw KeyNotFoundException for it.
			_models = new Dictionary<Models, CalculationModel>
			{
				{ Models.SycamoreMaple, new CalculationModel(Models.SycamoreMaple){ ABa = -0.00222975779116964, BBa = 0.0160194381643745, CBa = -0.000787585155537828 } },
				{ Models.Birch, new CalculationModel(Models.Birch){ ABa = -0.051954105613523, BBa = -0.019895742949664, CBa = -0.000169750022853547 } },
				{ Models.EuropeanBeech, new CalculationModel(Models.EuropeanBeech){ ABa = -0.019017480554658, BBa = 0.0505422480455501, CBa = 0.00330931105015729 } },
				{ Models.DouglasFir, new CalculationModel(Models.DouglasFir){ ABa = -0.0942374062213779, BBa = -0.0133678687771105, CBa = -0.00441462319893429 } },
				{ Models.Oak, new CalculationModel(Models.Oak){ ABa = 0.0131867197552775, BBa = 0.0416400888151294, CBa = 0.0011694695319007 } },
				{ Models.Ash, new CalculationModel(Models.Ash){ ABa = 0.128362627740496, BBa = 0.0154222796263514, CBa = 0.00142562270610182 } },
				{ Models.FieldMaple, new CalculationModel(Models.FieldMaple){ ABa = 0.0477176107620425, BBa = 0.0121665370058504, CBa = 0.000146780586615517 } },
				{ Models.Spruce, new CalculationModel(Models.Spruce){ ABa = 0.188343453993015, BBa = -0.104196512673637, CBa = -0.00453254255825633 } },
				{ Models.EuropeanHornbeam, new CalculationModel(Models.EuropeanHornbeam){ ABa = 0.0121971916335243, BBa = 0.0154333495556597, CBa = 0.00199588199043669 } },
				{ Models.Pine, new CalculationModel(Models.Pine){ ABa = -0.281000917256574, BBa = -0.0044069265252342, CBa = 0.000266497599412171 } },
				{ Models.CrimeanLimeTree, new CalculationModel(Models.CrimeanLimeTree){ ABa = -0.0276850221656236, BBa = -0.0259407754657438, CBa = 0.000116371167604544 } },
				{ Models.Plane, new CalculationModel(Models.Plane){ ABa = -0.017105521351122, BBa = -0.0326616133913942, CBa = 0.000537564086854368 } },
				{ Models.Robinia, new CalculationModel(Models.Robinia){ ABa = 0.136794206116566, BBa = 0.0432808726471563, CBa = 0.000660059120864807 } },
				{ Models.HorseChestnut, new CalculationModel(Models.HorseChestnut){ ABa = 0.00104764973112638, BBa = 0.0228695446123149, CBa = 0.000376435760011115 } },
				{ Models.AmericanRedOak, new CalculationModel(Models.AmericanRedOak){ ABa = 0.0459007819219982, BBa = 0.0222178133961461, CBa = 0.00133849729006218 } },
				{ Models.NorwayMaple, new CalculationModel(Models.NorwayMaple){ ABa = 0.0256760745577912, BBa = 0.00815752566656603, CBa = 0.00147408968653884 } },
				{ Models.Fir, new CalculationModel(Models.Fir){ ABa = -0.0370556961734664, BBa = -0.0247044957679506, CBa = -0.00202494768083682 } },
				{ Models.WildCherry, new CalculationModel(Models.WildCherry){ ABa = 0.0312688827301887, BBa = 0.00939128998926608, CBa = -0.000167820081026967 } },
				{ Models.SmallLeavedLime, new CalculationModel(Models.SmallLeavedLime){ ABa = -0.10020929179799, BBa = -0.0319670519731181, CBa = -0.000719311879086647 } },
			};
		}

		/// <summary>
		/// Per-model offsets are set only through the object initializers in the static constructor
		/// and otherwise default to 0.
		/// </summary>
		public double ABa { get; private set; }
		public double BBa { get; private set; }
		public double CBa { get; private set; }
		
		public Models Type { get; private set; }

		public string Name
		{
			get
			{				
				// The enum member name, e.g. "NorwayMaple", serves as the localization key.
				return LocalizationHelper.GetLocalized(Type.ToString(), true);				
			}
		}

		public static CalculationModel GetModel(Models model)
		{
			// Returns the shared instance from the table rather than a new one.
			return _models[model];
		}

		public enum Models
		{
			SycamoreMaple,
			Birch,					//Береза
			EuropeanBeech,			//Бук
			DouglasFir,				//Дуглас
			Oak,					//Дуб
			Ash,					//Ясень
			FieldMaple,				//Клен полевой
			Spruce,					//Ель
			EuropeanHornbeam,		//Граб европейский
			Pine,					//Сосна
			CrimeanLimeTree,		//Липа крымская			Lind_Tilia
			Plane,					//Платан
			Robinia,				//Белая акация
			HorseChestnut,			//Каштан
			AmericanRedOak,			//Дуб красный
			NorwayMaple,			//Клен норвежский
			Fir,					//Пихта
			WildCherry,				//Дикая вишня
			SmallLeavedLime,		//Липа мелколистная 
		}
	}
}
