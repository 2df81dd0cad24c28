-- Plainest SQL Server schema for the direct SQL of the enrollment screens (DeleteStudentPage,
-- AddStudentForm, NewStudentViewModel, BulkInsertViewModel). The connection string is
-- ConnectionStrings:SchoolDb in appsettings.json.

IF DB_ID(N'SchooleasyDb') IS NULL
    CREATE DATABASE SchooleasyDb;
GO

USE SchooleasyDb;
GO

IF OBJECT_ID(N'dbo.asst_StudentMaster', N'U') IS NULL
CREATE TABLE dbo.asst_StudentMaster
(
    StudentId      INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    StudentNumber  NVARCHAR(50)  NOT NULL UNIQUE,
    FirstName      NVARCHAR(100) NULL,
    LastName       NVARCHAR(100) NULL,
    OtherName      NVARCHAR(100) NULL,
    Gender         NVARCHAR(20)  NULL,
    DateOfBirth    DATETIME      NULL,
    DefaultClass   NVARCHAR(50)  NULL,
    DefaultStream  NVARCHAR(50)  NULL,
    DefaultSection NVARCHAR(50)  NULL,
    DefaultHouse   NVARCHAR(50)  NULL,
    LIN            NVARCHAR(50)  NULL,
    PaymentCode    NVARCHAR(50)  NULL,
    Category       NVARCHAR(50)  NULL,
    Status         NVARCHAR(20)  NULL,
    Username       NVARCHAR(100) NULL,
    EntryDate      DATETIME      NULL,
    ModifiedDate   DATETIME      NULL
);
GO

-- Permanently deletes one student (DeleteStudentPage). The master record is the only related
-- table in this schema.
CREATE OR ALTER PROCEDURE dbo.sp_DeleteStudentWithRelatedRecords
    @StudentId INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.asst_StudentMaster WHERE StudentId = @StudentId;
END
GO
