-- Schema of a new iSiMAN5 SQLite database at DB_VERSION 0.0.9: the tables the entity classes map, with
-- their keys and foreign keys, and the V_LevelLeaf view (each level paired with itself and every level
-- above it, with that level's columns and Depth).
CREATE TABLE "D_Attachment"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Type" INTEGER NOT NULL,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"Name" TEXT NOT NULL,
	"Extension" TEXT NOT NULL,
	"DiskStorageFileName" TEXT NULL,
	"Comments" TEXT NULL,
	"DataType" INTEGER NOT NULL,
	"BrinonorId" INTEGER NULL,
	"Data" BLOB NULL,
	"Thumbnail" BLOB NULL,
	"InventoryItemGuid" TEXT NULL,
	"LevelGuid" TEXT NULL,
	"ProjectGuid" TEXT NULL,
	"WorkGuid" TEXT NULL,
	"WorkOrderGuid" TEXT NULL,
	CONSTRAINT "FK_D_Attachment_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid"),
	CONSTRAINT "FK_D_Attachment_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES "D_Level" ("Guid"),
	CONSTRAINT "FK_D_Attachment_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid"),
	CONSTRAINT "FK_D_Attachment_WorkGuid" FOREIGN KEY ("WorkGuid") REFERENCES "D_Work" ("Guid"),
	CONSTRAINT "FK_D_Attachment_WorkOrderGuid" FOREIGN KEY ("WorkOrderGuid") REFERENCES "D_WorkOrder" ("Guid")
);

CREATE TABLE "D_InventoryItem"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Type" INTEGER NOT NULL,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"LevelGuid" TEXT NOT NULL,
	"AmenityValueGuid" TEXT NULL,
	"HabitatGuid" TEXT NULL,
	"HabitatValueGuid" TEXT NULL,
	"InspectionCycleGuid" TEXT NULL,
	"Number" INTEGER NOT NULL,
	"Tag" TEXT NULL,
	"Height" NUMERIC NULL,
	"TotalResult" INTEGER NULL,
	"InspectionDate" TIMESTAMP NULL,
	"FirstInspectionDate" TIMESTAMP NULL,
	"FellingDate" TEXT NULL,
	"Comments" TEXT NULL,
	"Inspector" TEXT NULL,
	"FirstInspector" TEXT NULL,
	"Vigor" INTEGER NULL,
	"PlantingYear" INTEGER NULL,
	"Age" INTEGER NULL,
	"EcoValue" INTEGER NULL,
	"MoneyValue" NUMERIC NULL,
	"PlantSpeciesGuid" TEXT NULL,
	"ShrubHeightClassGuid" TEXT NULL,
	"ShrubDamageGuid" TEXT NULL,
	"ShrubTypeGuid" TEXT NULL,
	"GpsLatitude" NUMERIC NULL,
	"GpsLongitude" NUMERIC NULL,
	"GpsHeight" NUMERIC NULL,
	"GroupCanopyCoverage" NUMERIC NULL,
	"LocationGuid" TEXT NULL,
	"GroupTypeGuid" TEXT NULL,
	"GroupGeometry" TEXT NULL,
	"GroupLength" NUMERIC NULL,
	"GroupWidth" NUMERIC NULL,
	"AgeClassGuid" TEXT NULL,
	"LongevityGuid" TEXT NULL,
	"CodominantsDescriptionGuid" TEXT NULL,
	"CompactionGuid" TEXT NULL,
	"SurfaceSealingGuid" TEXT NULL,
	"TreeSiteGuid" TEXT NULL,
	"SafetyExpectationGuid" TEXT NULL,
	"TrafficFrequencyGuid" TEXT NULL,
	"HistoricalValueGuid" TEXT NULL,
	"ProtectionStatusGuid" TEXT NULL,
	"OwnerGuid" TEXT NULL,
	"NeighborhoodGuid" TEXT NULL,
	"HealthHazardGuid" TEXT NULL,
	"ShootLengthGuid" TEXT NULL,
	"ShootGrowthGuid" TEXT NULL,
	"StemGrowthGuid" TEXT NULL,
	"ShootPatternGuid" TEXT NULL,
	"BudQuantityGuid" TEXT NULL,
	"CrownSectorGuid" TEXT NULL,
	"CrownLevelGuid" TEXT NULL,
	"StemFluxGuid" TEXT NULL,
	"StemSpreclesGuid" TEXT NULL,
	"DefoliationGuid" TEXT NULL,
	"BarkGuid" TEXT NULL,
	"BranchesGuid" TEXT NULL,
	"CrownShapeGuid" TEXT NULL,
	"RootSystemGuid" TEXT NULL,
	"BioticDamageGuid" TEXT NULL,
	"AbioticDamageGuid" TEXT NULL,
	"TreeAssociateGuid" TEXT NULL,
	"StemHeight" NUMERIC NULL,
	"CrownDiam" NUMERIC NULL,
	"CrownDiam1" NUMERIC NULL,
	"CrownDiam2" NUMERIC NULL,
	"CrownDiam3" NUMERIC NULL,
	"CrownDiam4" NUMERIC NULL,
	"StemDiam1" NUMERIC NULL,
	"StemDiam2" NUMERIC NULL,
	"StemDiam3" NUMERIC NULL,
	"Vitality" INTEGER NULL,
	"Deadwood" INTEGER NULL,
	"Codominants" INTEGER NULL,
	"DamageDegree" INTEGER NULL,
	"Cabling" INTEGER NULL,
	"PublicSafety" INTEGER NULL,
	"StemCount" INTEGER NULL,
	"BarkThickness" NUMERIC NULL,
	"CrownBase" NUMERIC NULL,
	"CrownWounds" INTEGER NULL,
	"CrownBarkDamage" INTEGER NULL,
	"CrownDecay" INTEGER NULL,
	"CrownCracks" INTEGER NULL,
	"CrownGrowthDeficits" INTEGER NULL,
	"CrownbaseWounds" INTEGER NULL,
	"CrownbaseBarkDamage" INTEGER NULL,
	"CrownbaseDecay" INTEGER NULL,
	"CrownbaseCracks" INTEGER NULL,
	"CrownbaseGrowthDeficits" INTEGER NULL,
	"StemWounds" INTEGER NULL,
	"StemBarkDamage" INTEGER NULL,
	"StemDecay" INTEGER NULL,
	"StemCracks" INTEGER NULL,
	"StemGrowthDeficits" INTEGER NULL,
	"RootWounds" INTEGER NULL,
	"RootBarkDamage" INTEGER NULL,
	"RootDecay" INTEGER NULL,
	"RootCracks" INTEGER NULL,
	"RootGrowthDeficits" INTEGER NULL,
	"ReducedStability" INTEGER NULL,
	"DamageFoliage" INTEGER NULL,
	"DamageTwigs" INTEGER NULL,
	"DamageBranches" INTEGER NULL,
	"DamageScaffolds" INTEGER NULL,
	"SecondaryCrownGrowth" INTEGER NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_D_InventoryItem_AbioticDamageGuid" FOREIGN KEY ("AbioticDamageGuid") REFERENCES "L_AbioticDamage" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_AgeClassGuid" FOREIGN KEY ("AgeClassGuid") REFERENCES "L_AgeClass" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_AmenityValueGuid" FOREIGN KEY ("AmenityValueGuid") REFERENCES "L_AmenityValue" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_BarkGuid" FOREIGN KEY ("BarkGuid") REFERENCES "L_Bark" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_BioticDamageGuid" FOREIGN KEY ("BioticDamageGuid") REFERENCES "L_BioticDamage" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_BranchesGuid" FOREIGN KEY ("BranchesGuid") REFERENCES "L_Branches" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_BudQuantityGuid" FOREIGN KEY ("BudQuantityGuid") REFERENCES "L_BudQuantity" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_CodominantsDescriptionGuid" FOREIGN KEY ("CodominantsDescriptionGuid") REFERENCES "L_CodominantsDescription" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_CompactionGuid" FOREIGN KEY ("CompactionGuid") REFERENCES "L_Compaction" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_CrownLevelGuid" FOREIGN KEY ("CrownLevelGuid") REFERENCES "L_CrownLevel" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_CrownSectorGuid" FOREIGN KEY ("CrownSectorGuid") REFERENCES "L_CrownSector" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_CrownShapeGuid" FOREIGN KEY ("CrownShapeGuid") REFERENCES "L_CrownShape" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_DefoliationGuid" FOREIGN KEY ("DefoliationGuid") REFERENCES "L_Defoliation" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_GroupTypeGuid" FOREIGN KEY ("GroupTypeGuid") REFERENCES "L_GroupType" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_HabitatGuid" FOREIGN KEY ("HabitatGuid") REFERENCES "L_Habitat" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_HabitatValueGuid" FOREIGN KEY ("HabitatValueGuid") REFERENCES "L_HabitatValue" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_HealthHazardGuid" FOREIGN KEY ("HealthHazardGuid") REFERENCES "L_HealthHazard" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_HistoricalValueGuid" FOREIGN KEY ("HistoricalValueGuid") REFERENCES "L_HistoricalValue" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_InspectionCycleGuid" FOREIGN KEY ("InspectionCycleGuid") REFERENCES "L_InspectionCycle" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES "D_Level" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_LocationGuid" FOREIGN KEY ("LocationGuid") REFERENCES "L_Location" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_LongevityGuid" FOREIGN KEY ("LongevityGuid") REFERENCES "L_Longevity" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_NeighborhoodGuid" FOREIGN KEY ("NeighborhoodGuid") REFERENCES "L_Neighborhood" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_OwnerGuid" FOREIGN KEY ("OwnerGuid") REFERENCES "L_Owner" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_PlantSpeciesGuid" FOREIGN KEY ("PlantSpeciesGuid") REFERENCES "L_PlantSpecies" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ProtectionStatusGuid" FOREIGN KEY ("ProtectionStatusGuid") REFERENCES "L_ProtectionStatus" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_RootSystemGuid" FOREIGN KEY ("RootSystemGuid") REFERENCES "L_RootSystem" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_SafetyExpectationGuid" FOREIGN KEY ("SafetyExpectationGuid") REFERENCES "L_SafetyExpectation" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShootGrowthGuid" FOREIGN KEY ("ShootGrowthGuid") REFERENCES "L_ShootGrowth" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShootLengthGuid" FOREIGN KEY ("ShootLengthGuid") REFERENCES "L_ShootLength" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShootPatternGuid" FOREIGN KEY ("ShootPatternGuid") REFERENCES "L_ShootPattern" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShrubDamageGuid" FOREIGN KEY ("ShrubDamageGuid") REFERENCES "L_ShrubDamage" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShrubHeightClassGuid" FOREIGN KEY ("ShrubHeightClassGuid") REFERENCES "L_ShrubHeightClass" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_ShrubTypeGuid" FOREIGN KEY ("ShrubTypeGuid") REFERENCES "L_ShrubType" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_StemFluxGuid" FOREIGN KEY ("StemFluxGuid") REFERENCES "L_StemFlux" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_StemGrowthGuid" FOREIGN KEY ("StemGrowthGuid") REFERENCES "L_StemGrowth" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_StemSpreclesGuid" FOREIGN KEY ("StemSpreclesGuid") REFERENCES "L_StemSprecles" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_SurfaceSealingGuid" FOREIGN KEY ("SurfaceSealingGuid") REFERENCES "L_SurfaceSealing" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_TrafficFrequencyGuid" FOREIGN KEY ("TrafficFrequencyGuid") REFERENCES "L_TrafficFrequency" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_TreeAssociateGuid" FOREIGN KEY ("TreeAssociateGuid") REFERENCES "L_TreeAssociate" ("Guid"),
	CONSTRAINT "FK_D_InventoryItem_TreeSiteGuid" FOREIGN KEY ("TreeSiteGuid") REFERENCES "L_TreeSite" ("Guid")
);

CREATE TABLE "D_InventoryItemGroupSpecies"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"InventoryItemGuid" TEXT NOT NULL,
	"PlantSpeciesGuid" TEXT NOT NULL,
	"Count" INTEGER NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_D_InventoryItemGroupSpecies_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid"),
	CONSTRAINT "FK_D_InventoryItemGroupSpecies_PlantSpeciesGuid" FOREIGN KEY ("PlantSpeciesGuid") REFERENCES "L_PlantSpecies" ("Guid")
);

CREATE TABLE "D_InventoryItemHistory"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"InventoryItemGuid" TEXT NOT NULL,
	"Date" TIMESTAMP NOT NULL,
	"Author" TEXT NOT NULL,
	"RelatedEntityGuid" TEXT NULL,
	"EntityType" INTEGER NOT NULL,
	"EntityState" INTEGER NOT NULL,
	"PropertyName" TEXT NULL,
	"OldValue" TEXT NULL,
	"OldValueGuid" TEXT NULL,
	"NewValue" TEXT NULL,
	"NewValueGuid" TEXT NULL,
	CONSTRAINT "FK_D_InventoryItemHistory_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid")
);

CREATE TABLE "D_InventoryItemNote"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"InventoryItemGuid" TEXT NOT NULL,
	"PropertyName" TEXT NOT NULL,
	"Note" TEXT NULL,
	CONSTRAINT "FK_D_InventoryItemNote_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid")
);

CREATE TABLE "D_Level"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ParentGuid" TEXT NULL,
	"LevelSettingsGuid" TEXT NOT NULL,
	"Name" TEXT NOT NULL,
	"Comments" TEXT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_D_Level_LevelSettingsGuid" FOREIGN KEY ("LevelSettingsGuid") REFERENCES "D_LevelSettings" ("Guid"),
	CONSTRAINT "FK_D_Level_ParentGuid" FOREIGN KEY ("ParentGuid") REFERENCES "D_Level" ("Guid")
);

CREATE TABLE "D_LevelSettings"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectSettingsGuid" TEXT NOT NULL,
	"Depth" INTEGER NOT NULL,
	"Name" TEXT NOT NULL,
	CONSTRAINT "FK_D_LevelSettings_ProjectSettingsGuid" FOREIGN KEY ("ProjectSettingsGuid") REFERENCES "D_ProjectSettings" ("Guid")
);

CREATE TABLE "D_Project"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"Name" TEXT NOT NULL,
	"Code" TEXT NULL,
	"CreatedDate" TIMESTAMP NOT NULL,
	"LastOpenedDate" TIMESTAMP NULL,
	"Description" TEXT NULL,
	"Elevation" INTEGER NULL,
	"Comments" TEXT NULL,
	"TableComments" TEXT NULL,
	"State" TEXT NULL,
	"County" TEXT NULL,
	"BrinonorId" INTEGER NULL
);

CREATE TABLE "D_ProjectSettings"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"EvaluateButton0Label" TEXT NOT NULL,
	"EvaluateButton2Label" TEXT NOT NULL,
	"EvaluateButton3Label" TEXT NOT NULL,
	"EvaluateButton4Label" TEXT NOT NULL,
	"EvaluateButton5Label" TEXT NOT NULL,
	"AttachmentImageQuality" INTEGER NOT NULL,
	"ReportLogo" BLOB NULL,
	"TreeMandatoryFields" TEXT NULL,
	"TreeGroupMandatoryFields" TEXT NULL,
	"ShrubMandatoryFields" TEXT NULL,
	"ShrubGroupMandatoryFields" TEXT NULL,
	"DuplicateTags" INTEGER NOT NULL,
	"MapSettings" TEXT NULL,
	CONSTRAINT "FK_D_ProjectSettings_Guid" FOREIGN KEY ("Guid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "D_TreePathogen"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"InventoryItemGuid" TEXT NOT NULL,
	"PathogenGuid" TEXT NOT NULL,
	"PathogenLocationGuid" TEXT NOT NULL,
	"PathogenDirectionGuid" TEXT NULL,
	"PathogenImpactGuid" TEXT NULL,
	"Index" INTEGER NOT NULL,
	"Quantity" INTEGER NULL,
	"Attachment" BLOB NULL,
	"AttachmentName" TEXT NULL,
	CONSTRAINT "FK_D_TreePathogen_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid"),
	CONSTRAINT "FK_D_TreePathogen_PathogenDirectionGuid" FOREIGN KEY ("PathogenDirectionGuid") REFERENCES "L_PathogenDirection" ("Guid"),
	CONSTRAINT "FK_D_TreePathogen_PathogenGuid" FOREIGN KEY ("PathogenGuid") REFERENCES "L_Pathogen" ("Guid"),
	CONSTRAINT "FK_D_TreePathogen_PathogenImpactGuid" FOREIGN KEY ("PathogenImpactGuid") REFERENCES "L_PathogenImpact" ("Guid"),
	CONSTRAINT "FK_D_TreePathogen_PathogenLocationGuid" FOREIGN KEY ("PathogenLocationGuid") REFERENCES "L_PathogenLocation" ("Guid")
);

CREATE TABLE "D_UdfData"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Type" INTEGER NOT NULL,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"Value" TEXT NULL,
	"InventoryItemGuid" TEXT NULL,
	"UdfSettingsGuid" TEXT NULL,
	"LevelGuid" TEXT NULL,
	CONSTRAINT "FK_D_UdfData_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid"),
	CONSTRAINT "FK_D_UdfData_LevelGuid" FOREIGN KEY ("LevelGuid") REFERENCES "D_Level" ("Guid"),
	CONSTRAINT "FK_D_UdfData_UdfSettingsGuid" FOREIGN KEY ("UdfSettingsGuid") REFERENCES "D_UdfSettings" ("Guid")
);

CREATE TABLE "D_UdfOption"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"UdfSettingsGuid" TEXT NOT NULL,
	"Value" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_D_UdfOption_UdfSettingsGuid" FOREIGN KEY ("UdfSettingsGuid") REFERENCES "D_UdfSettings" ("Guid")
);

CREATE TABLE "D_UdfSettings"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Type" INTEGER NOT NULL,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"Name" TEXT NOT NULL,
	"Mode" INTEGER NOT NULL,
	"LevelSettingsGuid" TEXT NULL,
	"ProjectSettingsGuid" TEXT NULL,
	"Code" TEXT NULL,
	"ForTree" INTEGER NULL,
	"ForTreeGroup" INTEGER NULL,
	"ForShrub" INTEGER NULL,
	"ForShrubGroup" INTEGER NULL,
	CONSTRAINT "FK_D_UdfSettings_LevelSettingsGuid" FOREIGN KEY ("LevelSettingsGuid") REFERENCES "D_LevelSettings" ("Guid"),
	CONSTRAINT "FK_D_UdfSettings_ProjectSettingsGuid" FOREIGN KEY ("ProjectSettingsGuid") REFERENCES "D_ProjectSettings" ("Guid")
);

CREATE TABLE "D_Work"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"InventoryItemGuid" TEXT NOT NULL,
	"TechnologyGuid" TEXT NULL,
	"PriorityGuid" TEXT NULL,
	"ExecutionGuid" TEXT NULL,
	"WorkOrderGuid" TEXT NULL,
	"ToolAdviceGuid" TEXT NULL,
	"AccessGuid" TEXT NULL,
	"WorkLimitationsGuid" TEXT NULL,
	"CreatedDate" TIMESTAMP NOT NULL,
	"DoneDate" TIMESTAMP NULL,
	"PlannedDate" TIMESTAMP NULL,
	"AcceptanceDate" TIMESTAMP NULL,
	"Author" TEXT NULL,
	"Acceptor" TEXT NULL,
	"Worker" TEXT NULL,
	"TimeRequirements" NUMERIC NULL,
	"Quantity" NUMERIC NULL,
	"Cost" NUMERIC NULL,
	"Account" TEXT NULL,
	"Comments" TEXT NULL,
	"Repetition" INTEGER NULL,
	"GeoTags" TEXT NULL,
	"BrinonorId" INTEGER NULL,
	"BrinonorWoId" INTEGER NULL,
	CONSTRAINT "FK_D_Work_AccessGuid" FOREIGN KEY ("AccessGuid") REFERENCES "L_Access" ("Guid"),
	CONSTRAINT "FK_D_Work_ExecutionGuid" FOREIGN KEY ("ExecutionGuid") REFERENCES "L_Execution" ("Guid"),
	CONSTRAINT "FK_D_Work_InventoryItemGuid" FOREIGN KEY ("InventoryItemGuid") REFERENCES "D_InventoryItem" ("Guid"),
	CONSTRAINT "FK_D_Work_PriorityGuid" FOREIGN KEY ("PriorityGuid") REFERENCES "L_Priority" ("Guid"),
	CONSTRAINT "FK_D_Work_TechnologyGuid" FOREIGN KEY ("TechnologyGuid") REFERENCES "L_Technology" ("Guid"),
	CONSTRAINT "FK_D_Work_ToolAdviceGuid" FOREIGN KEY ("ToolAdviceGuid") REFERENCES "L_ToolAdvice" ("Guid"),
	CONSTRAINT "FK_D_Work_WorkLimitationsGuid" FOREIGN KEY ("WorkLimitationsGuid") REFERENCES "L_WorkLimitations" ("Guid"),
	CONSTRAINT "FK_D_Work_WorkOrderGuid" FOREIGN KEY ("WorkOrderGuid") REFERENCES "D_WorkOrder" ("Guid")
);

CREATE TABLE "D_WorkOrder"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"ContractorGuid" TEXT NULL,
	"Number" TEXT NOT NULL,
	"Author" TEXT NULL,
	"CreatedDate" TIMESTAMP NOT NULL,
	"TenderDate" TIMESTAMP NULL,
	"DoneDate" TIMESTAMP NULL,
	"Account" TEXT NULL,
	"CostNetto" NUMERIC NULL,
	"CostBrutto" NUMERIC NULL,
	"CostVat" NUMERIC NULL,
	"InvoiceNumber" TEXT NULL,
	"InvoiceDate" TIMESTAMP NULL,
	"Locked" INTEGER NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_D_WorkOrder_ContractorGuid" FOREIGN KEY ("ContractorGuid") REFERENCES "L_Contractor" ("Guid"),
	CONSTRAINT "FK_D_WorkOrder_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "I_BrinonorService"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"ProjectGuid" TEXT NOT NULL,
	"Parameter" TEXT NULL,
	"Value" TEXT NULL
);

CREATE TABLE "I_Chart"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Name" TEXT NOT NULL,
	"Author" TEXT NOT NULL,
	"Description" TEXT NULL,
	"Chart" TEXT NULL
);

CREATE TABLE "I_DatabaseSettings"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Key" TEXT NOT NULL,
	"Value" TEXT NOT NULL
);

CREATE TABLE "I_Query"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NULL,
	"Name" TEXT NOT NULL,
	"Author" TEXT NOT NULL,
	"Category" TEXT NOT NULL,
	"Description" TEXT NULL,
	"Distinct" INTEGER NOT NULL,
	"Query" TEXT NULL,
	"Sql" TEXT NULL,
	"Report" TEXT NULL,
	"Chart" TEXT NULL
);

CREATE TABLE "I_Version"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"Version" TEXT NOT NULL,
	"UserName" TEXT NOT NULL,
	"Date" TIMESTAMP NOT NULL
);

CREATE TABLE "L_AbioticDamage"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_AbioticDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Access"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Access_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_AgeClass"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_AgeClass_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_AmenityValue"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_AmenityValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Bark"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Bark_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_BioticDamage"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_BioticDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Branches"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Branches_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_BudQuantity"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_BudQuantity_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Codominants"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Codominants_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_CodominantsDescription"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_CodominantsDescription_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Compaction"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Compaction_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Contractor"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Name" TEXT NOT NULL,
	"Street" TEXT NULL,
	"Town" TEXT NULL,
	"Zip" TEXT NULL,
	"OwnerName" TEXT NULL,
	"RepresentativeName" TEXT NULL,
	"TelOffice" TEXT NULL,
	"TelMobile" TEXT NULL,
	"TelPrivate" TEXT NULL,
	"Fax" TEXT NULL,
	"Email1" TEXT NULL,
	"Email2" TEXT NULL,
	"Website" TEXT NULL,
	"Comments" TEXT NULL,
	"CnCode" TEXT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Contractor_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_CrownLevel"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_CrownLevel_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_CrownSector"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_CrownSector_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_CrownShape"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_CrownShape_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_DamageDegree"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_DamageDegree_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Deadwood"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Deadwood_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Defoliation"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Defoliation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_EcoValue"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_EcoValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Execution"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Execution_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_GroupType"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_GroupType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Habitat"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Habitat_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_HabitatValue"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_HabitatValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_HealthHazard"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_HealthHazard_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_HistoricalValue"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_HistoricalValue_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_InspectionCycle"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Months" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_InspectionCycle_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Location"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Location_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Longevity"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Longevity_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Neighborhood"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Neighborhood_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Owner"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Name" TEXT NOT NULL,
	"Street" TEXT NULL,
	"Town" TEXT NULL,
	"Zip" TEXT NULL,
	"Tel1" TEXT NULL,
	"Tel2" TEXT NULL,
	"Email" TEXT NULL,
	"Comments" TEXT NULL,
	CONSTRAINT "FK_L_Owner_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Pathogen"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"PathogenTypeGuid" TEXT NULL,
	"ScientificName" TEXT NOT NULL,
	"LocalizedName" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Pathogen_PathogenTypeGuid" FOREIGN KEY ("PathogenTypeGuid") REFERENCES "L_PathogenType" ("Guid"),
	CONSTRAINT "FK_L_Pathogen_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_PathogenDirection"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_PathogenDirection_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_PathogenImpact"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_PathogenImpact_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_PathogenLocation"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"ImportLocation" INTEGER NULL,
	CONSTRAINT "FK_L_PathogenLocation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_PathogenType"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_PathogenType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_PlantSpecies"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"BotanicalName" TEXT NOT NULL,
	"LocalizedName" TEXT NOT NULL,
	"ForTree" INTEGER NOT NULL,
	"ForTreeGroup" INTEGER NOT NULL,
	"ForShrub" INTEGER NOT NULL,
	"ForShrubGroup" INTEGER NOT NULL,
	"IsConifer" INTEGER NOT NULL,
	"IsFavorite" INTEGER NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_PlantSpecies_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Priority"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"Months" NUMERIC NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Priority_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ProtectionStatus"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ProtectionStatus_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ReducedStability"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ReducedStability_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_RootSystem"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_RootSystem_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_SafetyExpectation"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_SafetyExpectation_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShootGrowth"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShootGrowth_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShootLength"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShootLength_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShootPattern"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShootPattern_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShrubDamage"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShrubDamage_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShrubHeightClass"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShrubHeightClass_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ShrubType"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ShrubType_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_StemFlux"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_StemFlux_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_StemGrowth"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_StemGrowth_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_StemSprecles"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_StemSprecles_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_SurfaceSealing"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_SurfaceSealing_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Technology"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"ShortDescription" TEXT NOT NULL,
	"LongDescription" TEXT NOT NULL,
	"Cost" NUMERIC NULL,
	"ForTree" INTEGER NOT NULL,
	"ForTreeGroup" INTEGER NOT NULL,
	"ForShrub" INTEGER NOT NULL,
	"ForShrubGroup" INTEGER NOT NULL,
	"IsFavorite" INTEGER NOT NULL,
	"AutoArchive" INTEGER NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_Technology_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_ToolAdvice"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_ToolAdvice_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_TotalResult"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_TotalResult_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_TrafficFrequency"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_TrafficFrequency_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_TreeAssociate"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_TreeAssociate_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_TreeSite"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	"BrinonorId" INTEGER NULL,
	CONSTRAINT "FK_L_TreeSite_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Vigor"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Vigor_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Vitality"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Code" INTEGER NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_Vitality_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_WorkLimitations"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Description" TEXT NOT NULL,
	CONSTRAINT "FK_L_WorkLimitations_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE TABLE "L_Worker"
(
	"Guid" TEXT NOT NULL PRIMARY KEY,
	"LastChange" TIMESTAMP NOT NULL,
	"RecordState" INTEGER NOT NULL,
	"ProjectGuid" TEXT NOT NULL,
	"Name" TEXT NOT NULL,
	CONSTRAINT "FK_L_Worker_ProjectGuid" FOREIGN KEY ("ProjectGuid") REFERENCES "D_Project" ("Guid")
);

CREATE VIEW "V_LevelLeaf" AS
WITH RECURSIVE "Chain" ("LeafGuid", "LevelGuid") AS
(
	SELECT "Guid", "Guid" FROM "D_Level"
	UNION ALL
	SELECT "Chain"."LeafGuid", "D_Level"."ParentGuid" FROM "Chain" JOIN "D_Level" ON "D_Level"."Guid" = "Chain"."LevelGuid" WHERE "D_Level"."ParentGuid" IS NOT NULL
)
SELECT "Chain"."LeafGuid", "D_LevelSettings"."Depth", "D_Level".*
FROM "Chain"
JOIN "D_Level" ON "D_Level"."Guid" = "Chain"."LevelGuid"
JOIN "D_LevelSettings" ON "D_LevelSettings"."Guid" = "D_Level"."LevelSettingsGuid";
