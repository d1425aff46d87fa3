-- Schema of a new iSiMAN5 PostgreSQL database at DB_VERSION 0.0.9, in schema isiman: the tables the
-- entity classes map, with their keys and foreign keys, and the V_LevelLeaf view (each level paired
-- with itself and every level above it, with that level's columns and Depth).
CREATE SCHEMA isiman;

CREATE TABLE isiman."D_Attachment"
(
	"Guid" uuid NOT NULL,
	"Type" integer NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"Name" text NOT NULL,
	"Extension" text NOT NULL,
	"DiskStorageFileName" text NULL,
	"Comments" text NULL,
	"DataType" integer NOT NULL,
	"BrinonorId" integer NULL,
	"Data" bytea NULL,
	"Thumbnail" bytea NULL,
	"InventoryItemGuid" uuid NULL,
	"LevelGuid" uuid NULL,
	"ProjectGuid" uuid NULL,
	"WorkGuid" uuid NULL,
	"WorkOrderGuid" uuid NULL,
	CONSTRAINT "PK_D_Attachment" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_InventoryItem"
(
	"Guid" uuid NOT NULL,
	"Type" integer NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"LevelGuid" uuid NOT NULL,
	"AmenityValueGuid" uuid NULL,
	"HabitatGuid" uuid NULL,
	"HabitatValueGuid" uuid NULL,
	"InspectionCycleGuid" uuid NULL,
	"Number" integer NOT NULL,
	"Tag" text NULL,
	"Height" numeric NULL,
	"TotalResult" integer NULL,
	"InspectionDate" timestamp without time zone NULL,
	"FirstInspectionDate" timestamp without time zone NULL,
	"FellingDate" text NULL,
	"Comments" text NULL,
	"Inspector" text NULL,
	"FirstInspector" text NULL,
	"Vigor" integer NULL,
	"PlantingYear" integer NULL,
	"Age" integer NULL,
	"EcoValue" integer NULL,
	"MoneyValue" numeric NULL,
	"PlantSpeciesGuid" uuid NULL,
	"ShrubHeightClassGuid" uuid NULL,
	"ShrubDamageGuid" uuid NULL,
	"ShrubTypeGuid" uuid NULL,
	"GpsLatitude" numeric NULL,
	"GpsLongitude" numeric NULL,
	"GpsHeight" numeric NULL,
	"GroupCanopyCoverage" numeric NULL,
	"LocationGuid" uuid NULL,
	"GroupTypeGuid" uuid NULL,
	"GroupGeometry" text NULL,
	"GroupLength" numeric NULL,
	"GroupWidth" numeric NULL,
	"AgeClassGuid" uuid NULL,
	"LongevityGuid" uuid NULL,
	"CodominantsDescriptionGuid" uuid NULL,
	"CompactionGuid" uuid NULL,
	"SurfaceSealingGuid" uuid NULL,
	"TreeSiteGuid" uuid NULL,
	"SafetyExpectationGuid" uuid NULL,
	"TrafficFrequencyGuid" uuid NULL,
	"HistoricalValueGuid" uuid NULL,
	"ProtectionStatusGuid" uuid NULL,
	"OwnerGuid" uuid NULL,
	"NeighborhoodGuid" uuid NULL,
	"HealthHazardGuid" uuid NULL,
	"ShootLengthGuid" uuid NULL,
	"ShootGrowthGuid" uuid NULL,
	"StemGrowthGuid" uuid NULL,
	"ShootPatternGuid" uuid NULL,
	"BudQuantityGuid" uuid NULL,
	"CrownSectorGuid" uuid NULL,
	"CrownLevelGuid" uuid NULL,
	"StemFluxGuid" uuid NULL,
	"StemSpreclesGuid" uuid NULL,
	"DefoliationGuid" uuid NULL,
	"BarkGuid" uuid NULL,
	"BranchesGuid" uuid NULL,
	"CrownShapeGuid" uuid NULL,
	"RootSystemGuid" uuid NULL,
	"BioticDamageGuid" uuid NULL,
	"AbioticDamageGuid" uuid NULL,
	"TreeAssociateGuid" uuid NULL,
	"StemHeight" numeric NULL,
	"CrownDiam" numeric NULL,
	"CrownDiam1" numeric NULL,
	"CrownDiam2" numeric NULL,
	"CrownDiam3" numeric NULL,
	"CrownDiam4" numeric NULL,
	"StemDiam1" numeric NULL,
	"StemDiam2" numeric NULL,
	"StemDiam3" numeric NULL,
	"Vitality" integer NULL,
	"Deadwood" integer NULL,
	"Codominants" integer NULL,
	"DamageDegree" integer NULL,
	"Cabling" boolean NULL,
	"PublicSafety" boolean NULL,
	"StemCount" integer NULL,
	"BarkThickness" numeric NULL,
	"CrownBase" numeric NULL,
	"CrownWounds" integer NULL,
	"CrownBarkDamage" integer NULL,
	"CrownDecay" integer NULL,
	"CrownCracks" integer NULL,
	"CrownGrowthDeficits" integer NULL,
	"CrownbaseWounds" integer NULL,
	"CrownbaseBarkDamage" integer NULL,
	"CrownbaseDecay" integer NULL,
	"CrownbaseCracks" integer NULL,
	"CrownbaseGrowthDeficits" integer NULL,
	"StemWounds" integer NULL,
	"StemBarkDamage" integer NULL,
	"StemDecay" integer NULL,
	"StemCracks" integer NULL,
	"StemGrowthDeficits" integer NULL,
	"RootWounds" integer NULL,
	"RootBarkDamage" integer NULL,
	"RootDecay" integer NULL,
	"RootCracks" integer NULL,
	"RootGrowthDeficits" integer NULL,
	"ReducedStability" integer NULL,
	"DamageFoliage" boolean NULL,
	"DamageTwigs" boolean NULL,
	"DamageBranches" boolean NULL,
	"DamageScaffolds" boolean NULL,
	"SecondaryCrownGrowth" boolean NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_InventoryItem" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_InventoryItemGroupSpecies"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"InventoryItemGuid" uuid NOT NULL,
	"PlantSpeciesGuid" uuid NOT NULL,
	"Count" integer NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_InventoryItemGroupSpecies" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_InventoryItemHistory"
(
	"Guid" uuid NOT NULL,
	"InventoryItemGuid" uuid NOT NULL,
	"Date" timestamp without time zone NOT NULL,
	"Author" text NOT NULL,
	"RelatedEntityGuid" uuid NULL,
	"EntityType" integer NOT NULL,
	"EntityState" integer NOT NULL,
	"PropertyName" text NULL,
	"OldValue" text NULL,
	"OldValueGuid" uuid NULL,
	"NewValue" text NULL,
	"NewValueGuid" uuid NULL,
	CONSTRAINT "PK_D_InventoryItemHistory" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_InventoryItemNote"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"InventoryItemGuid" uuid NOT NULL,
	"PropertyName" text NOT NULL,
	"Note" text NULL,
	CONSTRAINT "PK_D_InventoryItemNote" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_Level"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ParentGuid" uuid NULL,
	"LevelSettingsGuid" uuid NOT NULL,
	"Name" text NOT NULL,
	"Comments" text NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_Level" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_LevelSettings"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectSettingsGuid" uuid NOT NULL,
	"Depth" integer NOT NULL,
	"Name" text NOT NULL,
	CONSTRAINT "PK_D_LevelSettings" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_Project"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"Name" text NOT NULL,
	"Code" text NULL,
	"CreatedDate" timestamp without time zone NOT NULL,
	"LastOpenedDate" timestamp without time zone NULL,
	"Description" text NULL,
	"Elevation" integer NULL,
	"Comments" text NULL,
	"TableComments" text NULL,
	"State" text NULL,
	"County" text NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_Project" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_ProjectSettings"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"EvaluateButton0Label" text NOT NULL,
	"EvaluateButton2Label" text NOT NULL,
	"EvaluateButton3Label" text NOT NULL,
	"EvaluateButton4Label" text NOT NULL,
	"EvaluateButton5Label" text NOT NULL,
	"AttachmentImageQuality" integer NOT NULL,
	"ReportLogo" bytea NULL,
	"TreeMandatoryFields" text NULL,
	"TreeGroupMandatoryFields" text NULL,
	"ShrubMandatoryFields" text NULL,
	"ShrubGroupMandatoryFields" text NULL,
	"DuplicateTags" boolean NOT NULL,
	"MapSettings" text NULL,
	CONSTRAINT "PK_D_ProjectSettings" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_TreePathogen"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"InventoryItemGuid" uuid NOT NULL,
	"PathogenGuid" uuid NOT NULL,
	"PathogenLocationGuid" uuid NOT NULL,
	"PathogenDirectionGuid" uuid NULL,
	"PathogenImpactGuid" uuid NULL,
	"Index" integer NOT NULL,
	"Quantity" integer NULL,
	"Attachment" bytea NULL,
	"AttachmentName" text NULL,
	CONSTRAINT "PK_D_TreePathogen" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_UdfData"
(
	"Guid" uuid NOT NULL,
	"Type" integer NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"Value" text NULL,
	"InventoryItemGuid" uuid NULL,
	"UdfSettingsGuid" uuid NULL,
	"LevelGuid" uuid NULL,
	CONSTRAINT "PK_D_UdfData" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_UdfOption"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"UdfSettingsGuid" uuid NOT NULL,
	"Value" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_UdfOption" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_UdfSettings"
(
	"Guid" uuid NOT NULL,
	"Type" integer NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"Name" text NOT NULL,
	"Mode" integer NOT NULL,
	"LevelSettingsGuid" uuid NULL,
	"ProjectSettingsGuid" uuid NULL,
	"Code" text NULL,
	"ForTree" boolean NULL,
	"ForTreeGroup" boolean NULL,
	"ForShrub" boolean NULL,
	"ForShrubGroup" boolean NULL,
	CONSTRAINT "PK_D_UdfSettings" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_Work"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"InventoryItemGuid" uuid NOT NULL,
	"TechnologyGuid" uuid NULL,
	"PriorityGuid" uuid NULL,
	"ExecutionGuid" uuid NULL,
	"WorkOrderGuid" uuid NULL,
	"ToolAdviceGuid" uuid NULL,
	"AccessGuid" uuid NULL,
	"WorkLimitationsGuid" uuid NULL,
	"CreatedDate" timestamp without time zone NOT NULL,
	"DoneDate" timestamp without time zone NULL,
	"PlannedDate" timestamp without time zone NULL,
	"AcceptanceDate" timestamp without time zone NULL,
	"Author" text NULL,
	"Acceptor" text NULL,
	"Worker" text NULL,
	"TimeRequirements" numeric NULL,
	"Quantity" numeric NULL,
	"Cost" numeric NULL,
	"Account" text NULL,
	"Comments" text NULL,
	"Repetition" integer NULL,
	"GeoTags" text NULL,
	"BrinonorId" integer NULL,
	"BrinonorWoId" integer NULL,
	CONSTRAINT "PK_D_Work" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."D_WorkOrder"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"ContractorGuid" uuid NULL,
	"Number" text NOT NULL,
	"Author" text NULL,
	"CreatedDate" timestamp without time zone NOT NULL,
	"TenderDate" timestamp without time zone NULL,
	"DoneDate" timestamp without time zone NULL,
	"Account" text NULL,
	"CostNetto" numeric NULL,
	"CostBrutto" numeric NULL,
	"CostVat" numeric NULL,
	"InvoiceNumber" text NULL,
	"InvoiceDate" timestamp without time zone NULL,
	"Locked" boolean NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_D_WorkOrder" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."I_BrinonorService"
(
	"Guid" uuid NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Parameter" text NULL,
	"Value" text NULL,
	CONSTRAINT "PK_I_BrinonorService" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."I_Chart"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Name" text NOT NULL,
	"Author" text NOT NULL,
	"Description" text NULL,
	"Chart" text NULL,
	CONSTRAINT "PK_I_Chart" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."I_DatabaseSettings"
(
	"Guid" uuid NOT NULL,
	"Key" text NOT NULL,
	"Value" text NOT NULL,
	CONSTRAINT "PK_I_DatabaseSettings" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."I_Query"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NULL,
	"Name" text NOT NULL,
	"Author" text NOT NULL,
	"Category" text NOT NULL,
	"Description" text NULL,
	"Distinct" boolean NOT NULL,
	"Query" text NULL,
	"Sql" text NULL,
	"Report" text NULL,
	"Chart" text NULL,
	CONSTRAINT "PK_I_Query" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."I_Version"
(
	"Guid" uuid NOT NULL,
	"Version" text NOT NULL,
	"UserName" text NOT NULL,
	"Date" timestamp without time zone NOT NULL,
	CONSTRAINT "PK_I_Version" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_AbioticDamage"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_AbioticDamage" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Access"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Access" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_AgeClass"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_AgeClass" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_AmenityValue"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_AmenityValue" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Bark"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Bark" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_BioticDamage"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_BioticDamage" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Branches"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Branches" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_BudQuantity"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_BudQuantity" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Codominants"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Codominants" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_CodominantsDescription"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_CodominantsDescription" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Compaction"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Compaction" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Contractor"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Name" text NOT NULL,
	"Street" text NULL,
	"Town" text NULL,
	"Zip" text NULL,
	"OwnerName" text NULL,
	"RepresentativeName" text NULL,
	"TelOffice" text NULL,
	"TelMobile" text NULL,
	"TelPrivate" text NULL,
	"Fax" text NULL,
	"Email1" text NULL,
	"Email2" text NULL,
	"Website" text NULL,
	"Comments" text NULL,
	"CnCode" text NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Contractor" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_CrownLevel"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_CrownLevel" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_CrownSector"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_CrownSector" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_CrownShape"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_CrownShape" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_DamageDegree"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_DamageDegree" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Deadwood"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Deadwood" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Defoliation"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Defoliation" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_EcoValue"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_EcoValue" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Execution"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Execution" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_GroupType"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_GroupType" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Habitat"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Habitat" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_HabitatValue"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_HabitatValue" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_HealthHazard"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_HealthHazard" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_HistoricalValue"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_HistoricalValue" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_InspectionCycle"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Months" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_InspectionCycle" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Location"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Location" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Longevity"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Longevity" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Neighborhood"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Neighborhood" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Owner"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Name" text NOT NULL,
	"Street" text NULL,
	"Town" text NULL,
	"Zip" text NULL,
	"Tel1" text NULL,
	"Tel2" text NULL,
	"Email" text NULL,
	"Comments" text NULL,
	CONSTRAINT "PK_L_Owner" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Pathogen"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"PathogenTypeGuid" uuid NULL,
	"ScientificName" text NOT NULL,
	"LocalizedName" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Pathogen" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_PathogenDirection"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_PathogenDirection" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_PathogenImpact"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_PathogenImpact" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_PathogenLocation"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"ImportLocation" integer NULL,
	CONSTRAINT "PK_L_PathogenLocation" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_PathogenType"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_PathogenType" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_PlantSpecies"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"BotanicalName" text NOT NULL,
	"LocalizedName" text NOT NULL,
	"ForTree" boolean NOT NULL,
	"ForTreeGroup" boolean NOT NULL,
	"ForShrub" boolean NOT NULL,
	"ForShrubGroup" boolean NOT NULL,
	"IsConifer" boolean NOT NULL,
	"IsFavorite" boolean NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_PlantSpecies" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Priority"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"Months" numeric NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Priority" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ProtectionStatus"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ProtectionStatus" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ReducedStability"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ReducedStability" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_RootSystem"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_RootSystem" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_SafetyExpectation"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_SafetyExpectation" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShootGrowth"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShootGrowth" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShootLength"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShootLength" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShootPattern"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShootPattern" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShrubDamage"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShrubDamage" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShrubHeightClass"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShrubHeightClass" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ShrubType"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ShrubType" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_StemFlux"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_StemFlux" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_StemGrowth"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_StemGrowth" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_StemSprecles"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_StemSprecles" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_SurfaceSealing"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_SurfaceSealing" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Technology"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"ShortDescription" text NOT NULL,
	"LongDescription" text NOT NULL,
	"Cost" numeric NULL,
	"ForTree" boolean NOT NULL,
	"ForTreeGroup" boolean NOT NULL,
	"ForShrub" boolean NOT NULL,
	"ForShrubGroup" boolean NOT NULL,
	"IsFavorite" boolean NOT NULL,
	"AutoArchive" boolean NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_Technology" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_ToolAdvice"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_ToolAdvice" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_TotalResult"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_TotalResult" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_TrafficFrequency"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_TrafficFrequency" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_TreeAssociate"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_TreeAssociate" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_TreeSite"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" text NOT NULL,
	"Description" text NOT NULL,
	"BrinonorId" integer NULL,
	CONSTRAINT "PK_L_TreeSite" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Vigor"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Vigor" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Vitality"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Code" integer NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_Vitality" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_WorkLimitations"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Description" text NOT NULL,
	CONSTRAINT "PK_L_WorkLimitations" PRIMARY KEY ("Guid")
);

CREATE TABLE isiman."L_Worker"
(
	"Guid" uuid NOT NULL,
	"LastChange" timestamp without time zone NOT NULL,
	"RecordState" integer NOT NULL,
	"ProjectGuid" uuid NOT NULL,
	"Name" text NOT NULL,
	CONSTRAINT "PK_L_Worker" PRIMARY KEY ("Guid")
);

ALTER TABLE isiman."D_Attachment" ADD CONSTRAINT "FK_D_Attachment_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_Attachment" ADD CONSTRAINT "FK_D_Attachment_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES isiman."D_Level" ("Guid");
ALTER TABLE isiman."D_Attachment" ADD CONSTRAINT "FK_D_Attachment_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."D_Attachment" ADD CONSTRAINT "FK_D_Attachment_WorkGuid" FOREIGN KEY ("WorkGuid") REFERENCES isiman."D_Work" ("Guid");
ALTER TABLE isiman."D_Attachment" ADD CONSTRAINT "FK_D_Attachment_WorkOrderGuid" FOREIGN KEY ("WorkOrderGuid") REFERENCES isiman."D_WorkOrder" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_AbioticDamageGuid" FOREIGN KEY ("AbioticDamageGuid") REFERENCES isiman."L_AbioticDamage" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_AgeClassGuid" FOREIGN KEY ("AgeClassGuid") REFERENCES isiman."L_AgeClass" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_AmenityValueGuid" FOREIGN KEY ("AmenityValueGuid") REFERENCES isiman."L_AmenityValue" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_BarkGuid" FOREIGN KEY ("BarkGuid") REFERENCES isiman."L_Bark" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_BioticDamageGuid" FOREIGN KEY ("BioticDamageGuid") REFERENCES isiman."L_BioticDamage" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_BranchesGuid" FOREIGN KEY ("BranchesGuid") REFERENCES isiman."L_Branches" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_BudQuantityGuid" FOREIGN KEY ("BudQuantityGuid") REFERENCES isiman."L_BudQuantity" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_CodominantsDescriptionGuid" FOREIGN KEY ("CodominantsDescriptionGuid") REFERENCES isiman."L_CodominantsDescription" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_CompactionGuid" FOREIGN KEY ("CompactionGuid") REFERENCES isiman."L_Compaction" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_CrownLevelGuid" FOREIGN KEY ("CrownLevelGuid") REFERENCES isiman."L_CrownLevel" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_CrownSectorGuid" FOREIGN KEY ("CrownSectorGuid") REFERENCES isiman."L_CrownSector" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_CrownShapeGuid" FOREIGN KEY ("CrownShapeGuid") REFERENCES isiman."L_CrownShape" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_DefoliationGuid" FOREIGN KEY ("DefoliationGuid") REFERENCES isiman."L_Defoliation" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_GroupTypeGuid" FOREIGN KEY ("GroupTypeGuid") REFERENCES isiman."L_GroupType" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_HabitatGuid" FOREIGN KEY ("HabitatGuid") REFERENCES isiman."L_Habitat" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_HabitatValueGuid" FOREIGN KEY ("HabitatValueGuid") REFERENCES isiman."L_HabitatValue" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_HealthHazardGuid" FOREIGN KEY ("HealthHazardGuid") REFERENCES isiman."L_HealthHazard" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_HistoricalValueGuid" FOREIGN KEY ("HistoricalValueGuid") REFERENCES isiman."L_HistoricalValue" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_InspectionCycleGuid" FOREIGN KEY ("InspectionCycleGuid") REFERENCES isiman."L_InspectionCycle" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES isiman."D_Level" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_LocationGuid" FOREIGN KEY ("LocationGuid") REFERENCES isiman."L_Location" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_LongevityGuid" FOREIGN KEY ("LongevityGuid") REFERENCES isiman."L_Longevity" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_NeighborhoodGuid" FOREIGN KEY ("NeighborhoodGuid") REFERENCES isiman."L_Neighborhood" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_OwnerGuid" FOREIGN KEY ("OwnerGuid") REFERENCES isiman."L_Owner" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_PlantSpeciesGuid" FOREIGN KEY ("PlantSpeciesGuid") REFERENCES isiman."L_PlantSpecies" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ProtectionStatusGuid" FOREIGN KEY ("ProtectionStatusGuid") REFERENCES isiman."L_ProtectionStatus" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_RootSystemGuid" FOREIGN KEY ("RootSystemGuid") REFERENCES isiman."L_RootSystem" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_SafetyExpectationGuid" FOREIGN KEY ("SafetyExpectationGuid") REFERENCES isiman."L_SafetyExpectation" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShootGrowthGuid" FOREIGN KEY ("ShootGrowthGuid") REFERENCES isiman."L_ShootGrowth" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShootLengthGuid" FOREIGN KEY ("ShootLengthGuid") REFERENCES isiman."L_ShootLength" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShootPatternGuid" FOREIGN KEY ("ShootPatternGuid") REFERENCES isiman."L_ShootPattern" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShrubDamageGuid" FOREIGN KEY ("ShrubDamageGuid") REFERENCES isiman."L_ShrubDamage" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShrubHeightClassGuid" FOREIGN KEY ("ShrubHeightClassGuid") REFERENCES isiman."L_ShrubHeightClass" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_ShrubTypeGuid" FOREIGN KEY ("ShrubTypeGuid") REFERENCES isiman."L_ShrubType" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_StemFluxGuid" FOREIGN KEY ("StemFluxGuid") REFERENCES isiman."L_StemFlux" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_StemGrowthGuid" FOREIGN KEY ("StemGrowthGuid") REFERENCES isiman."L_StemGrowth" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_StemSpreclesGuid" FOREIGN KEY ("StemSpreclesGuid") REFERENCES isiman."L_StemSprecles" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_SurfaceSealingGuid" FOREIGN KEY ("SurfaceSealingGuid") REFERENCES isiman."L_SurfaceSealing" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_TrafficFrequencyGuid" FOREIGN KEY ("TrafficFrequencyGuid") REFERENCES isiman."L_TrafficFrequency" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_TreeAssociateGuid" FOREIGN KEY ("TreeAssociateGuid") REFERENCES isiman."L_TreeAssociate" ("Guid");
ALTER TABLE isiman."D_InventoryItem" ADD CONSTRAINT "FK_D_InventoryItem_TreeSiteGuid" FOREIGN KEY ("TreeSiteGuid") REFERENCES isiman."L_TreeSite" ("Guid");
ALTER TABLE isiman."D_InventoryItemGroupSpecies" ADD CONSTRAINT "FK_D_InventoryItemGroupSpecies_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_InventoryItemGroupSpecies" ADD CONSTRAINT "FK_D_InventoryItemGroupSpecies_PlantSpeciesGuid" FOREIGN KEY ("PlantSpeciesGuid") REFERENCES isiman."L_PlantSpecies" ("Guid");
ALTER TABLE isiman."D_InventoryItemHistory" ADD CONSTRAINT "FK_D_InventoryItemHistory_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_InventoryItemNote" ADD CONSTRAINT "FK_D_InventoryItemNote_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_Level" ADD CONSTRAINT "FK_D_Level_LevelSettingsGuid" FOREIGN KEY ("LevelSettingsGuid") REFERENCES isiman."D_LevelSettings" ("Guid");
ALTER TABLE isiman."D_Level" ADD CONSTRAINT "FK_D_Level_ParentGuid" FOREIGN KEY ("ParentGuid") REFERENCES isiman."D_Level" ("Guid");
ALTER TABLE isiman."D_LevelSettings" ADD CONSTRAINT "FK_D_LevelSettings_ProjectSettingsGuid" FOREIGN KEY ("ProjectSettingsGuid") REFERENCES isiman."D_ProjectSettings" ("Guid");
ALTER TABLE isiman."D_ProjectSettings" ADD CONSTRAINT "FK_D_ProjectSettings_Guid" FOREIGN KEY ("Guid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."D_TreePathogen" ADD CONSTRAINT "FK_D_TreePathogen_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_TreePathogen" ADD CONSTRAINT "FK_D_TreePathogen_PathogenDirectionGuid" FOREIGN KEY ("PathogenDirectionGuid") REFERENCES isiman."L_PathogenDirection" ("Guid");
ALTER TABLE isiman."D_TreePathogen" ADD CONSTRAINT "FK_D_TreePathogen_PathogenGuid" FOREIGN KEY ("PathogenGuid") REFERENCES isiman."L_Pathogen" ("Guid");
ALTER TABLE isiman."D_TreePathogen" ADD CONSTRAINT "FK_D_TreePathogen_PathogenImpactGuid" FOREIGN KEY ("PathogenImpactGuid") REFERENCES isiman."L_PathogenImpact" ("Guid");
ALTER TABLE isiman."D_TreePathogen" ADD CONSTRAINT "FK_D_TreePathogen_PathogenLocationGuid" FOREIGN KEY ("PathogenLocationGuid") REFERENCES isiman."L_PathogenLocation" ("Guid");
ALTER TABLE isiman."D_UdfData" ADD CONSTRAINT "FK_D_UdfData_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_UdfData" ADD CONSTRAINT "FK_D_UdfData_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES isiman."D_Level" ("Guid");
ALTER TABLE isiman."D_UdfData" ADD CONSTRAINT "FK_D_UdfData_UdfSettingsGuid" FOREIGN KEY ("UdfSettingsGuid") REFERENCES isiman."D_UdfSettings" ("Guid");
ALTER TABLE isiman."D_UdfOption" ADD CONSTRAINT "FK_D_UdfOption_UdfSettingsGuid" FOREIGN KEY ("UdfSettingsGuid") REFERENCES isiman."D_UdfSettings" ("Guid");
ALTER TABLE isiman."D_UdfSettings" ADD CONSTRAINT "FK_D_UdfSettings_LevelSettingsGuid" FOREIGN KEY ("LevelSettingsGuid") REFERENCES isiman."D_LevelSettings" ("Guid");
ALTER TABLE isiman."D_UdfSettings" ADD CONSTRAINT "FK_D_UdfSettings_ProjectSettingsGuid" FOREIGN KEY ("ProjectSettingsGuid") REFERENCES isiman."D_ProjectSettings" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_AccessGuid" FOREIGN KEY ("AccessGuid") REFERENCES isiman."L_Access" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_ExecutionGuid" FOREIGN KEY ("ExecutionGuid") REFERENCES isiman."L_Execution" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES isiman."D_InventoryItem" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_PriorityGuid" FOREIGN KEY ("PriorityGuid") REFERENCES isiman."L_Priority" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_TechnologyGuid" FOREIGN KEY ("TechnologyGuid") REFERENCES isiman."L_Technology" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_ToolAdviceGuid" FOREIGN KEY ("ToolAdviceGuid") REFERENCES isiman."L_ToolAdvice" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_WorkLimitationsGuid" FOREIGN KEY ("WorkLimitationsGuid") REFERENCES isiman."L_WorkLimitations" ("Guid");
ALTER TABLE isiman."D_Work" ADD CONSTRAINT "FK_D_Work_WorkOrderGuid" FOREIGN KEY ("WorkOrderGuid") REFERENCES isiman."D_WorkOrder" ("Guid");
ALTER TABLE isiman."D_WorkOrder" ADD CONSTRAINT "FK_D_WorkOrder_ContractorGuid" FOREIGN KEY ("ContractorGuid") REFERENCES isiman."L_Contractor" ("Guid");
ALTER TABLE isiman."D_WorkOrder" ADD CONSTRAINT "FK_D_WorkOrder_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_AbioticDamage" ADD CONSTRAINT "FK_L_AbioticDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Access" ADD CONSTRAINT "FK_L_Access_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_AgeClass" ADD CONSTRAINT "FK_L_AgeClass_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_AmenityValue" ADD CONSTRAINT "FK_L_AmenityValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Bark" ADD CONSTRAINT "FK_L_Bark_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_BioticDamage" ADD CONSTRAINT "FK_L_BioticDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Branches" ADD CONSTRAINT "FK_L_Branches_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_BudQuantity" ADD CONSTRAINT "FK_L_BudQuantity_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Codominants" ADD CONSTRAINT "FK_L_Codominants_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_CodominantsDescription" ADD CONSTRAINT "FK_L_CodominantsDescription_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Compaction" ADD CONSTRAINT "FK_L_Compaction_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Contractor" ADD CONSTRAINT "FK_L_Contractor_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_CrownLevel" ADD CONSTRAINT "FK_L_CrownLevel_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_CrownSector" ADD CONSTRAINT "FK_L_CrownSector_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_CrownShape" ADD CONSTRAINT "FK_L_CrownShape_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_DamageDegree" ADD CONSTRAINT "FK_L_DamageDegree_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Deadwood" ADD CONSTRAINT "FK_L_Deadwood_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Defoliation" ADD CONSTRAINT "FK_L_Defoliation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_EcoValue" ADD CONSTRAINT "FK_L_EcoValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Execution" ADD CONSTRAINT "FK_L_Execution_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_GroupType" ADD CONSTRAINT "FK_L_GroupType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Habitat" ADD CONSTRAINT "FK_L_Habitat_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_HabitatValue" ADD CONSTRAINT "FK_L_HabitatValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_HealthHazard" ADD CONSTRAINT "FK_L_HealthHazard_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_HistoricalValue" ADD CONSTRAINT "FK_L_HistoricalValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_InspectionCycle" ADD CONSTRAINT "FK_L_InspectionCycle_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Location" ADD CONSTRAINT "FK_L_Location_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Longevity" ADD CONSTRAINT "FK_L_Longevity_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Neighborhood" ADD CONSTRAINT "FK_L_Neighborhood_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Owner" ADD CONSTRAINT "FK_L_Owner_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Pathogen" ADD CONSTRAINT "FK_L_Pathogen_PathogenTypeGuid" FOREIGN KEY ("PathogenTypeGuid") REFERENCES isiman."L_PathogenType" ("Guid");
ALTER TABLE isiman."L_Pathogen" ADD CONSTRAINT "FK_L_Pathogen_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_PathogenDirection" ADD CONSTRAINT "FK_L_PathogenDirection_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_PathogenImpact" ADD CONSTRAINT "FK_L_PathogenImpact_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_PathogenLocation" ADD CONSTRAINT "FK_L_PathogenLocation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_PathogenType" ADD CONSTRAINT "FK_L_PathogenType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_PlantSpecies" ADD CONSTRAINT "FK_L_PlantSpecies_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Priority" ADD CONSTRAINT "FK_L_Priority_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ProtectionStatus" ADD CONSTRAINT "FK_L_ProtectionStatus_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ReducedStability" ADD CONSTRAINT "FK_L_ReducedStability_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_RootSystem" ADD CONSTRAINT "FK_L_RootSystem_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_SafetyExpectation" ADD CONSTRAINT "FK_L_SafetyExpectation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShootGrowth" ADD CONSTRAINT "FK_L_ShootGrowth_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShootLength" ADD CONSTRAINT "FK_L_ShootLength_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShootPattern" ADD CONSTRAINT "FK_L_ShootPattern_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShrubDamage" ADD CONSTRAINT "FK_L_ShrubDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShrubHeightClass" ADD CONSTRAINT "FK_L_ShrubHeightClass_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ShrubType" ADD CONSTRAINT "FK_L_ShrubType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_StemFlux" ADD CONSTRAINT "FK_L_StemFlux_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_StemGrowth" ADD CONSTRAINT "FK_L_StemGrowth_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_StemSprecles" ADD CONSTRAINT "FK_L_StemSprecles_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_SurfaceSealing" ADD CONSTRAINT "FK_L_SurfaceSealing_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Technology" ADD CONSTRAINT "FK_L_Technology_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_ToolAdvice" ADD CONSTRAINT "FK_L_ToolAdvice_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_TotalResult" ADD CONSTRAINT "FK_L_TotalResult_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_TrafficFrequency" ADD CONSTRAINT "FK_L_TrafficFrequency_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_TreeAssociate" ADD CONSTRAINT "FK_L_TreeAssociate_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_TreeSite" ADD CONSTRAINT "FK_L_TreeSite_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Vigor" ADD CONSTRAINT "FK_L_Vigor_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Vitality" ADD CONSTRAINT "FK_L_Vitality_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_Worker" ADD CONSTRAINT "FK_L_Worker_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");
ALTER TABLE isiman."L_WorkLimitations" ADD CONSTRAINT "FK_L_WorkLimitations_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES isiman."D_Project" ("Guid");

CREATE VIEW isiman."V_LevelLeaf" AS
WITH RECURSIVE "Chain" ("LeafGuid", "LevelGuid") AS
(
	SELECT "Guid", "Guid" FROM isiman."D_Level"
	UNION ALL
	SELECT "Chain"."LeafGuid", "D_Level"."ParentGuid" FROM "Chain" JOIN isiman."D_Level" ON "D_Level"."Guid" = "Chain"."LevelGuid" WHERE "D_Level"."ParentGuid" IS NOT NULL
)
SELECT "Chain"."LeafGuid", "D_LevelSettings"."Depth", "D_Level".*
FROM "Chain"
JOIN isiman."D_Level" ON "D_Level"."Guid" = "Chain"."LevelGuid"
JOIN isiman."D_LevelSettings" ON "D_LevelSettings"."Guid" = "D_Level"."LevelSettingsGuid";
