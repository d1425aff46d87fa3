/*
 * Holds the schema upgrade steps for the application's databases as a static lookup keyed by
 * schema version, where each version maps to one SQL script per database engine. The SQLite and
 * PostgreSQL scripts for a version make the same change in each dialect: TEXT versus uuid keys,
 * BLOB versus bytea, INTEGER versus boolean flags, and tables qualified with the isiman schema on
 * PostgreSQL only. On PostgreSQL, primary and foreign keys are added by separate ALTER TABLE
 * statements, while SQLite declares them inside CREATE TABLE. Nothing is executed here; the table
 * is only read through Scripts, and later scripts build on earlier ones, so they work only in
 * ascending version order.
 */
using System;
using System.Collections.Generic;

namespace iSiMAN5.Data.Databases
{
    /// <summary>
    /// Static and internal, so the upgrade table is built once per application domain, on first
    /// access to the type, and is not visible outside the data assembly. A duplicate Version key in
    /// the initializer makes Dictionary.Add throw while the type initializes, which surfaces as a
    /// TypeInitializationException on every later access, so each version may appear only once.
    /// Each string holds several semicolon-separated statements that belong to one upgrade step.
    /// </summary>
    internal static class UpdateScripts
    {
        /// <summary>
        /// Entries are written newest first, but Dictionary enumeration order is not guaranteed, so
        /// sequential use needs a sort on the Version key, which compares components numerically
        /// (0.0.10 after 0.0.9). Order matters: 0.0.5 drops D_Attachment.Data and 0.0.6 re-adds it
        /// as nullable, and the 0.0.3 PostgreSQL script drops the GPS columns 0.0.2 creates. SQLite
        /// 0.0.3 removes them by copying rows into D_Work_X with GeoTags NULL, dropping D_Work,
        /// renaming the copy and recreating the indexes the drop discarded; stored GPS values are
        /// lost. New NOT NULL columns carry defaults so existing rows get a value.
        /// </summary>
        public static Dictionary<Version, List<(DatabaseType, string)>> Scripts { get; } = new Dictionary<Version, List<(DatabaseType, string)>>
        {
            {
                // ver 0.9
                new Version("0.0.9"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
CREATE TABLE ""L_Worker""
(
	""Guid"" TEXT NOT NULL PRIMARY KEY,
	""LastChange"" TIMESTAMP NOT NULL,
	""RecordState"" INTEGER NOT NULL,
	""ProjectGuid"" TEXT NOT NULL,
	""Name"" TEXT NOT NULL,
	CONSTRAINT ""FK_L_Worker_D_Project"" FOREIGN KEY (""ProjectGuid"") REFERENCES ""D_Project"" (""Guid"") ON DELETE No Action ON UPDATE No Action
)
;

CREATE INDEX ""IXFK_L_Worker_D_Project""
 ON ""L_Worker"" (""ProjectGuid"" ASC)
;

CREATE INDEX ""IDX_L_Worker_RecordState""
 ON ""L_Worker"" (""RecordState"" ASC)
;
"),
                    (DatabaseType.PostgreSQL, @"
CREATE TABLE isiman.""L_Worker""
(
	""Guid"" uuid NOT NULL,
	""LastChange"" timestamp without time zone NOT NULL,
	""RecordState"" integer NOT NULL,
	""ProjectGuid"" uuid NOT NULL,
	""Name"" text NOT NULL
)
;

ALTER TABLE isiman.""L_Worker"" ADD CONSTRAINT ""PK_L_Worker""
	PRIMARY KEY (""Guid"")
;

CREATE INDEX ""IXFK_L_Worker_D_Project"" ON isiman.""L_Worker"" (""ProjectGuid"" ASC)
;

CREATE INDEX ""IDX_L_Worker_RecordState"" ON isiman.""L_Worker"" (""RecordState"" ASC)
;

ALTER TABLE isiman.""L_Worker"" ADD CONSTRAINT ""FK_L_Worker_D_Project""
	FOREIGN KEY (""ProjectGuid"") REFERENCES isiman.""D_Project"" (""Guid"") ON DELETE No Action ON UPDATE No Action
;
"),
                }
            },
            {
                // ver 0.8
                new Version("0.0.8"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_Work"" ADD COLUMN ""AcceptanceDate"" TIMESTAMP NULL;
ALTER TABLE ""D_Work"" ADD COLUMN ""Author"" TEXT NULL;
ALTER TABLE ""D_Work"" ADD COLUMN ""Acceptor"" TEXT NULL;
ALTER TABLE ""D_Work"" ADD COLUMN ""Worker"" TEXT NULL;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""AcceptanceDate"" timestamp without time zone NULL;
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""Author"" text NULL;
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""Acceptor"" text NULL;
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""Worker"" text NULL;
"),
                }
            },
            {
                // ver 0.7
                new Version("0.0.7"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_ProjectSettings"" ADD COLUMN ""AttachmentImageQuality"" INTEGER NOT NULL DEFAULT 1;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_ProjectSettings"" ADD COLUMN ""AttachmentImageQuality"" integer NOT NULL DEFAULT 1;
"),
                }
            },
            {
                // ver 0.6
                new Version("0.0.6"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_Attachment"" ADD COLUMN ""Extension"" TEXT NOT NULL DEFAULT '';
ALTER TABLE ""D_Attachment"" DROP COLUMN ""FileName"";
ALTER TABLE ""D_Attachment"" ADD COLUMN ""DiskStorageFileName"" TEXT NULL;
ALTER TABLE ""D_Attachment"" ADD COLUMN ""Data"" BLOB NULL;
ALTER TABLE ""D_Attachment"" ADD COLUMN ""Thumbnail"" BLOB NULL;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_Attachment"" ADD COLUMN ""Extension"" text NOT NULL DEFAULT '';
ALTER TABLE isiman.""D_Attachment"" DROP COLUMN ""FileName"";
ALTER TABLE isiman.""D_Attachment"" ADD COLUMN ""DiskStorageFileName"" text NULL;
ALTER TABLE isiman.""D_Attachment"" ADD COLUMN ""Data"" bytea NULL;
ALTER TABLE isiman.""D_Attachment"" ADD COLUMN ""Thumbnail"" bytea NULL;
"),
                }
            },
            {
                // ver 0.5
                new Version("0.0.5"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_Attachment"" DROP COLUMN ""Data"";
ALTER TABLE ""D_Attachment"" ADD COLUMN ""Name"" TEXT NOT NULL DEFAULT '';

CREATE TABLE ""I_DatabaseSettings""
(
	""Guid"" TEXT NOT NULL PRIMARY KEY,
	""Key"" TEXT NOT NULL,
	""Value"" TEXT NOT NULL
);
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_Attachment"" DROP COLUMN ""Data"";
ALTER TABLE isiman.""D_Attachment"" ADD COLUMN ""Name"" text NOT NULL DEFAULT '';

CREATE TABLE isiman.""I_DatabaseSettings""
(
	""Guid"" uuid NOT NULL,
	""Key"" text NOT NULL,
	""Value"" text NOT NULL
);
ALTER TABLE isiman.""I_DatabaseSettings"" ADD CONSTRAINT ""PK_I_DatabaseSettings"" PRIMARY KEY (""Guid"");
"),
                }
            },
            {
                // ver 0.4
                new Version("0.0.4"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_ProjectSettings"" ADD COLUMN ""DuplicateTags"" INTEGER NOT NULL DEFAULT false;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_ProjectSettings"" ADD COLUMN ""DuplicateTags"" boolean NOT NULL DEFAULT false;
"),
                }
            },
            {
                // ver 0.3
                new Version("0.0.3"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
CREATE TABLE 'D_Work_X'
(
	'Guid' TEXT NOT NULL PRIMARY KEY,
	'LastChange' TIMESTAMP NOT NULL,
	'RecordState' INTEGER NOT NULL,
	'InventoryItemGuid' TEXT NOT NULL,
	'TechnologyGuid' TEXT NULL,
	'PriorityGuid' TEXT NULL,
	'ExecutionGuid' TEXT NULL,
	'WorkOrderGuid' TEXT NULL,
	'ToolAdviceGuid' TEXT NULL,
	'AccessGuid' TEXT NULL,
	'WorkLimitationsGuid' TEXT NULL,
	'CreatedDate' TIMESTAMP NOT NULL,
	'DoneDate' TIMESTAMP NULL,
	'PlannedDate' TIMESTAMP NULL,
	'TimeRequirements' NUMERIC NULL,
	'Quantity' NUMERIC NULL,
	'Cost' NUMERIC NULL,
	'Account' TEXT NULL,
	'Comments' TEXT NULL,
	'Repetition' INTEGER NULL,
	'GeoTags' TEXT NULL,
	'BrinonorId' INTEGER NULL,
	'BrinonorWoId' INTEGER NULL,
	FOREIGN KEY ('InventoryItemGuid') REFERENCES 'D_InventoryItem' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('WorkOrderGuid') REFERENCES 'D_WorkOrder' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('AccessGuid') REFERENCES 'L_Access' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('ExecutionGuid') REFERENCES 'L_Execution' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('PriorityGuid') REFERENCES 'L_Priority' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('TechnologyGuid') REFERENCES 'L_Technology' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('ToolAdviceGuid') REFERENCES 'L_ToolAdvice' ('Guid') ON DELETE No Action ON UPDATE No Action,
	FOREIGN KEY ('WorkLimitationsGuid') REFERENCES 'L_WorkLimitations' ('Guid') ON DELETE No Action ON UPDATE No Action
)
;

INSERT INTO 'D_Work_X'
	SELECT ""Guid"",""LastChange"",""RecordState"",""InventoryItemGuid"",""TechnologyGuid"",""PriorityGuid"",""ExecutionGuid"",
	""WorkOrderGuid"",""ToolAdviceGuid"",""AccessGuid"",""WorkLimitationsGuid"",""CreatedDate"",""DoneDate"",""PlannedDate"",""TimeRequirements"",""Quantity"",""Cost"",
	""Account"",""Comments"",""Repetition"",NULL as ""GeoTags"",""BrinonorId"",""BrinonorWoId""
	FROM 'D_Work';

DROP TABLE 'D_Work';

ALTER TABLE 'D_Work_X' RENAME TO 'D_Work';

CREATE INDEX 'IXFK_D_Work_D_InventoryItem'
 ON 'D_Work' ('InventoryItemGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_D_WorkOrder'
 ON 'D_Work' ('WorkOrderGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_Access'
 ON 'D_Work' ('AccessGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_Execution'
 ON 'D_Work' ('ExecutionGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_Priority'
 ON 'D_Work' ('PriorityGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_Technology'
 ON 'D_Work' ('TechnologyGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_ToolAdvice'
 ON 'D_Work' ('ToolAdviceGuid' ASC)
;

CREATE INDEX 'IXFK_D_Work_L_WorkLimitations'
 ON 'D_Work' ('WorkLimitationsGuid' ASC)
;

CREATE INDEX 'IDX_D_Work_RecordState'
 ON 'D_Work' ('RecordState' ASC)
;

CREATE INDEX 'IDX_D_Work_RecordStateIIGuid'
 ON 'D_Work' ('RecordState' ASC,'InventoryItemGuid' ASC)
;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_Work"" DROP COLUMN ""GpsLatitude"", DROP COLUMN ""GpsLongitude"";
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""GeoTags"" text NULL;
"),
                }
            },
            {
                // ver 0.2
                new Version("0.0.2"),
                new List<(DatabaseType, string)>
                {
                    (DatabaseType.SQLite, @"
ALTER TABLE ""D_Work"" ADD COLUMN ""GpsLatitude"" numeric NULL;
ALTER TABLE ""D_Work"" ADD COLUMN ""GpsLongitude"" numeric NULL;
"),
                    (DatabaseType.PostgreSQL, @"
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""GpsLatitude"" numeric NULL;
ALTER TABLE isiman.""D_Work"" ADD COLUMN ""GpsLongitude"" numeric NULL;
"),
                }
            },
        };
    }
}
