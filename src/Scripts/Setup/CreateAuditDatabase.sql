IF DB_ID(N'<<NGAuditDB>>') IS NULL
    CREATE DATABASE [<<NGAuditDB>>]
    ON (NAME = N'<<NGAuditDB>>', FILENAME = N'<<SQLDataPath>>\<<NGAuditDB>>.mdf')
    LOG ON (NAME = N'<<NGAuditDB>>_log', FILENAME = N'<<SQLLogPath>>\<<NGAuditDB>>_log.ldf')
GO
USE [<<NGAuditDB>>]
GO
CREATE TABLE dbo.AuditSetup (BranchCode INT NOT NULL, CreatedOn DATETIME NOT NULL)
GO
INSERT INTO dbo.AuditSetup (BranchCode, CreatedOn) VALUES (<<DefaultBranchCode>>, '<<CurrentDateTime>>')
GO
