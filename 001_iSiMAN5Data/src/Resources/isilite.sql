-- ISiLite export database (SQL Server Compact): the tables and columns that IsiLiteExport writes and
-- IsiLiteImport reads, with the types the import reads them as, and the format version (PDS_INTERNI.VERZE)
-- that the import checks. Batches are separated by GO lines.
CREATE TABLE [PDS_INTERNI] (
	[VERZE] nvarchar(20) NULL
)
GO

CREATE TABLE [S_GENERAL] (
	[ID] nvarchar(50) NOT NULL PRIMARY KEY,
	[VALUE] nvarchar(100) NULL
)
GO

CREATE TABLE [S_PROJECTS] (
	[MESTO_ID] int NULL,
	[ID] int NULL,
	[VYSKA] bit NULL,
	[PRUMER1] bit NULL,
	[PRUMER2] bit NULL,
	[PRUMER3] bit NULL,
	[PERSPEKTIVA] bit NULL,
	[GPS_A] bit NULL,
	[GPS_B] bit NULL,
	[VYSKA_KORUNY] bit NULL,
	[PRUMET_KORUNY] bit NULL,
	[FYZIOLOGICKE_STARI] bit NULL,
	[RFID] bit NULL,
	[KORENOVA_MISA] bit NULL,
	[ASFALT] bit NULL,
	[ZHUTNENI] bit NULL,
	[SADOVNICKA_HODNOTA] bit NULL,
	[T1] bit NULL,
	[T2] bit NULL,
	[T3] bit NULL,
	[T4] bit NULL,
	[T5] bit NULL,
	[T6] bit NULL,
	[N1] bit NULL,
	[N2] bit NULL,
	[N3] bit NULL,
	[N4] bit NULL,
	[N5] bit NULL,
	[N6] bit NULL
)
GO

CREATE TABLE [T_MESTO] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO] nvarchar(100) NULL,
	[MESTO_ID] int NULL,
	[PROJEKT] nvarchar(40) NULL,
	[DATUM_ZPRACOVANI] datetime NULL,
	[NADMORSKA_VYSKA] smallint NULL,
	[KRAJ] nvarchar(40) NULL,
	[POZNAMKA] ntext NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL
)
GO

CREATE TABLE [S_LABELS] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL
)
GO

CREATE TABLE [C_UDF_T] (
	[ID] int NOT NULL PRIMARY KEY,
	[NUMBER] int NULL,
	[TEXT] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [ISI_PARAM] (
	[PARAMETER] nvarchar(100) NULL,
	[VALUE] nvarchar(100) NULL
)
GO

CREATE TABLE [C_ASFALT] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_CONTRACT] (
	[ID] int NOT NULL PRIMARY KEY,
	[CNCODE] nvarchar(8) NULL,
	[NAME] nvarchar(50) NULL,
	[POSTCODE] nvarchar(12) NULL,
	[TEL] nvarchar(16) NULL,
	[FAX] nvarchar(16) NULL,
	[EMAIL] nvarchar(40) NULL,
	[CONTACTNAME] nvarchar(50) NULL,
	[ADDITIONAL] ntext NULL,
	[ADDRESS1] nvarchar(50) NULL,
	[ADDRESS2] nvarchar(50) NULL,
	[ADDRESS3] nvarchar(50) NULL,
	[ADDRESS4] nvarchar(50) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_DEF_VETVENI] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] int NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_FYZ_STA] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_FYZ_STAA] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_KORENOVA_MISA] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_NAL_ZAS] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_SAD_HODNOTA] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_SKUDCI] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_SUCH_VYH] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_TAXONY] (
	[ID] int NOT NULL PRIMARY KEY,
	[TAXON] nvarchar(255) NULL,
	[TAXON_LOCAL] nvarchar(255) NULL,
	[TAXON_TYP] tinyint NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_TECHNOL] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] ntext NULL,
	[SHORT_TEXT] nvarchar(100) NULL,
	[KC] int NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [C_ZHUTNENI] (
	[ID] int NOT NULL PRIMARY KEY,
	[CODE] nvarchar(50) NULL,
	[CAPTION] nvarchar(255) NULL,
	[EXTERNAL_ID] int NULL
)
GO

CREATE TABLE [T_STROM] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[STROM_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[CISLO] int NULL,
	[RFID] nvarchar(18) NULL,
	[GPS_A] nvarchar(50) NULL,
	[GPS_B] nvarchar(50) NULL,
	[TAXON] nvarchar(255) NULL,
	[VYSKA] smallint NULL,
	[VYSKA_KORUNY] smallint NULL,
	[PRUMER1] smallint NULL,
	[PRUMER2] smallint NULL,
	[PRUMER3] smallint NULL,
	[PRUMET_KORUNY] float NULL,
	[FYZIOLOGICKE_STARI] tinyint NULL,
	[PERSPEKTIVA] nvarchar(1) NULL,
	[VITALITA] tinyint NULL,
	[SUCHE_VYHONY] tinyint NULL,
	[DEFEKTY_VETVENI] tinyint NULL,
	[ZDRAVOTNI_STAV] tinyint NULL,
	[ZHUTNENI] tinyint NULL,
	[ASFALT] tinyint NULL,
	[KORENOVA_MISA] tinyint NULL,
	[SADOVNICKA_HODNOTA] tinyint NULL,
	[HODNOCENO] datetime NULL,
	[POZNAMKA] ntext NULL,
	[BEZP_STAV] bit NULL,
	[INSPECTOR] nvarchar(255) NULL,
	[UDF_T_1] nvarchar(100) NULL,
	[UDF_T_2] nvarchar(100) NULL,
	[UDF_T_3] nvarchar(100) NULL,
	[UDF_T_4] nvarchar(100) NULL,
	[UDF_T_5] nvarchar(100) NULL,
	[UDF_T_6] nvarchar(100) NULL,
	[UDF_N_1] float NULL,
	[UDF_N_2] float NULL,
	[UDF_N_3] float NULL,
	[UDF_N_4] float NULL,
	[UDF_N_5] float NULL,
	[UDF_N_6] float NULL,
	[SKUPINA] nvarchar(1) NULL,
	[PLOCHA_SKUPINY] float NULL
)
GO

CREATE TABLE [T_NEMECKA] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[STROM_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[SV_RANY_PO_REZU] tinyint NULL,
	[SV_POSKOZENI_KURY] tinyint NULL,
	[SV_OTEVRENE_DUTINY] tinyint NULL,
	[SV_TRHLINY] tinyint NULL,
	[SV_RUSTOVE_DEFICITY] tinyint NULL,
	[SV_SKUDCI] nvarchar(100) NULL,
	[KV_RANY_PO_REZU] tinyint NULL,
	[KV_POSKOZENI_KURY] tinyint NULL,
	[KV_OTEVRENE_DUTINY] tinyint NULL,
	[KV_TRHLINY] tinyint NULL,
	[KV_RUSTOVE_DEFICITY] tinyint NULL,
	[KV_SKUDCI] nvarchar(100) NULL,
	[KMEN_RANY_PO_REZU] tinyint NULL,
	[KMEN_POSKOZENI_KURY] tinyint NULL,
	[KMEN_OTEVRENE_DUTINY] tinyint NULL,
	[KMEN_TRHLINY] tinyint NULL,
	[KMEN_RUSTOVE_DEFICITY] tinyint NULL,
	[KMEN_SKUDCI] nvarchar(100) NULL,
	[BK_RANY_PO_REZU] tinyint NULL,
	[BK_POSKOZENI_KURY] tinyint NULL,
	[BK_OTEVRENE_DUTINY] tinyint NULL,
	[BK_TRHLINY] tinyint NULL,
	[BK_RUSTOVE_DEFICITY] tinyint NULL,
	[BK_SKUDCI] nvarchar(100) NULL,
	[STAT_VYZN_SYMPTOMY] tinyint NULL,
	[PO_OLISTENI] nvarchar(1) NULL,
	[PO_JEMNE_VETVE] nvarchar(1) NULL,
	[PO_SILNE_VETVE] nvarchar(1) NULL,
	[PO_KOSTERNI_VETVE] nvarchar(1) NULL,
	[SV_SKUDCI_INDEX] nvarchar(100) NULL,
	[KV_SKUDCI_INDEX] nvarchar(100) NULL,
	[KMEN_SKUDCI_INDEX] nvarchar(100) NULL,
	[BK_SKUDCI_INDEX] nvarchar(100) NULL
)
GO

CREATE TABLE [T_STROM_SKUPINA] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[STROM_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[TAXON] nvarchar(255) NULL,
	[POCET] int NULL
)
GO

CREATE TABLE [G_STROM_SKUPINA] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[STROM_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[_COLOR] int NULL,
	[_SYMBOL] int NULL,
	[_SELECT] int NULL,
	[OGIS_C] ntext NULL
)
GO

CREATE TABLE [T_OSETRENI] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[STROM_ID] int NULL,
	[OSETRENI_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[OSETRENI_ZADANO] datetime NULL,
	[TECHNOLOGIE] nvarchar(10) NULL,
	[NALEHAVOST] tinyint NULL,
	[CASOVA_NAROCNOST] numeric(18,4) NULL,
	[MATERIAL] numeric(18,4) NULL,
	[VYRAZENO_OSETRENI] datetime NULL,
	[WORKER] nvarchar(255) NULL,
	[OSETRENI_POZNAMKA] ntext NULL,
	[REALIZOVAL] nvarchar(8) NULL,
	[AUTHOR] nvarchar(255) NULL,
	[ACCEPTOR] nvarchar(255) NULL,
	[ACCEPTANCE_DATE] datetime NULL,
	[OPAKOVANI] int NULL
)
GO

CREATE TABLE [T_WO_PRIKAZ] (
	[WO_ID] int NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[WORKSORDERNO] nvarchar(50) NULL,
	[DATE] datetime NULL,
	[CONTRACTOR] nvarchar(8) NULL,
	[ACCOUNT] nvarchar(50) NULL,
	[JOBCOST] numeric(18,4) NULL,
	[INVOICE_NUMBER] nvarchar(50) NULL,
	[INVOICED_AMOUNT] numeric(18,4) NULL,
	[INVOICE_DATE] datetime NULL,
	[ARCHIVE] int NULL,
	[LOCKED] int NULL
)
GO

CREATE TABLE [T_WO_PRACE] (
	[WO_ID] int NULL,
	[JOBNO] int NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[OSETRENI_ID] int NULL,
	[STROM_ID] int NULL,
	[DONEDATED] datetime NULL,
	[COST] numeric(18,4) NULL
)
GO

CREATE TABLE [T_STROM_FOTKA] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[STROM_ID] int NULL,
	[FOTKA_ID] int NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL,
	[POPIS] nvarchar(100) NULL,
	[ZDROJ] nvarchar(250) NULL,
	[MULTIMEDIA] nvarchar(1) NULL
)
GO

CREATE TABLE [T_KU] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU] nvarchar(100) NULL,
	[KU_ID] int NULL,
	[POZNAMKA] ntext NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL
)
GO

CREATE TABLE [T_TYP] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[KU_ID] int NULL,
	[TYP] nvarchar(1) NULL,
	[POPIS] nvarchar(100) NULL,
	[TYP_ID] int NULL,
	[POZNAMKA] nvarchar(255) NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL
)
GO

CREATE TABLE [T_PLOCHA] (
	[ID] int NOT NULL PRIMARY KEY,
	[MESTO_ID] int NULL,
	[PLOCHA] nvarchar(100) NULL,
	[KU_ID] int NULL,
	[TYP_ID] int NULL,
	[PLOCHA_ID] int NULL,
	[POZNAMKA] ntext NULL,
	[SMAZAT] nvarchar(1) NULL,
	[EXTERNAL_ID] int NULL,
	[GUID] nvarchar(50) NULL
)
GO

INSERT INTO [PDS_INTERNI] ([VERZE]) VALUES ('2.9')
GO
