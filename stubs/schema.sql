-- STAND-IN schema for the school registration database that the GDPR tool reads and erases,
-- in SQLite's dialect: the SQL Server stand-in (stubs/SqlServer) runs it when its file is new.
-- Only the tables and columns that the tool uses; no rows: the data is the user's.

CREATE TABLE Students (
    StudentId INTEGER PRIMARY KEY, Adno int, LastName char(40), Firstname char(40), FormId int,
    RegGroup char(2), RegGroupUpdateable char(1), PinCode char(6), IsActive char(1),
    FPrintSG binary(400), Connx char(1), RegQuality int, RegSecurity int, VerifySecurity int,
    MISId nvarchar(40), FormName nvarchar(16), Year int, EnrolledDigit int, DOB datetime,
    Gender char(1), EMA char(1), FreeLunch char(1), IsBoarder char(1), Ethnicity char(5),
    Imported char(1), IPin nvarchar(6), PhotoBase64 image, Photo image, FPrintNT binary(1000),
    MISId2 nvarchar(25), CustomId nvarchar(25), LunchType nvarchar(10), PreAdmission char(1),
    IPinRegistration char(1), LastEnrolment datetime, MISPhotoUpdated char(1), LunchEntitlement char(1),
    LessonActive char(1), Flag1 int, Flag2 int, CashlessActive char(1), FPrintWW1 image,
    FPrintWW2 image, FPrintWW3 image, StartedOn datetime, LeftOn datetime, FPrintWW binary(4000),
    FPrintWWLen int, ExamNumber nvarchar(25), UpdatedOffline char(1), CardSerialNb nvarchar(20),
    SecServerId int, FPrintNTSize int, UPN nvarchar(20), ImportSource char(1), Username nvarchar(25),
    ExternalID nvarchar(36), MISSystemId int, OnlinePaymentId nvarchar(40),
    ContactEmailAddress nvarchar(100), PhotoImportSource char(1), BioConsent char(1),
    FreeBreakfast char(1), CardSerialNb2 nvarchar(20), EnrolmentStatus char(1), FSMEver6 char(1),
    PupilPremium char(1), LRPhotoVersion int, MISPhotoVersion int, OriginalPhotoSize int,
    MaxPhotoSize int, HomeSiteId int
);
CREATE TABLE LR_Staff (
    StaffId INTEGER PRIMARY KEY, MISStaffId nvarchar(20), LastName nvarchar(40), FirstName nvarchar(40),
    Title nvarchar(15), StaffType char(1), IsActive char(1), Username nvarchar(25),
    FPrintSG binary(400), EnrolledDigit int, RegQuality int, RegSecurity int, VerifySecurity int,
    SecurityLevel int, MatchingGroup nvarchar(2), MatchingGroupUpdateable char(1), Imported char(1),
    IPin nvarchar(6), Initials nvarchar(15), PhotoBase64 image, Photo image, FPrintNT binary(1000),
    LastEnrolment datetime, IPinRegistration char(1), MISPhotoUpdated char(1), AllowLunches char(1),
    CashlessActive char(1), TeachingStaff char(1), StaffRegistration int, PinCode nvarchar(6),
    MISStaffId2 nvarchar(20), CardSerialNb nvarchar(20), SecServerId int, FPrintNTSize int,
    EmailAddress nvarchar(100), ImportSource char(1), AllowTaskScheduler char(1), DefaultGroup int,
    ExternalID nvarchar(36), MISSystemId int, PhotoImportSource char(1), LunchEntitlement char(1),
    FutureStaff char(1), CardSerialNb2 nvarchar(20), StaffCode nvarchar(10),
    OnlinePaymentId nvarchar(40), LRPhotoVersion int, MISPhotoVersion int, OriginalPhotoSize int,
    MaxPhotoSize int, HomeSiteId int, UserCode nvarchar(50), PartTime char(1)
);
CREATE TABLE ACCESS_Visitor (
    VisitorId INTEGER PRIMARY KEY, LastName nvarchar(40), FirstName nvarchar(40), Title nvarchar(15),
    IsActive char(1), IPin nvarchar(6), IPinEnabled char(1), ValidFrom datetime, ValidTo datetime,
    VisitorType int, Gender char(1), CRBChecked char(1), RegQuality int, RegSecurity int,
    VerifySecurity int, EnrolledDigit int, LastEnrolment datetime, CardSerialNb nvarchar(20),
    PhotoBase64 image, Photo image, Organisation nvarchar(50), CRBDate datetime, CRBRef nvarchar(25),
    Telephone nvarchar(25), VehicleReg nvarchar(15), LastBadgePrinted datetime, NextVisitStart datetime,
    NextVisitEnd datetime, CardSerialNb2 nvarchar(20), DBSCheckedBy nvarchar(50),
    CustomField1 nvarchar(50), CustomField2 nvarchar(50)
);
CREATE TABLE SystemVariables (Parameter nvarchar(50), sValue nvarchar(255));
CREATE TABLE StudentTemplates (StudentId int, FPrintVF image, FPrintFC image);
CREATE TABLE StaffTemplates (StaffId int, FPrintVF image, FPrintFC image);
CREATE TABLE BiometricTemplates (Id INTEGER PRIMARY KEY, PersonId int, PersonType char(1), Template image);
CREATE TABLE VM_PhotoHistory (Id INTEGER PRIMARY KEY, VisitorId int, TakenAt datetime, Photo image);
CREATE TABLE VM_Visit (Id INTEGER PRIMARY KEY, VisitorId int, DateOfVisit datetime, SignedInAt datetime, SignedOutAt datetime,
    LastName nvarchar(40), FirstName nvarchar(40), Organisation nvarchar(50), Reason nvarchar(100), VehicleReg nvarchar(15),
    DBSNo nvarchar(25), Telephone nvarchar(25), CustomField1 nvarchar(50), CustomField2 nvarchar(50));
CREATE TABLE AUDIT_BS_UserDetails (Id INTEGER PRIMARY KEY, PersonType char(1), PersonId int, Details nvarchar(1000));

-- Stored procedures, as T-SQL bodies that the stand-in runs with the call's parameters.
CREATE TABLE StandInProcedures (Name nvarchar(128) PRIMARY KEY, Body nvarchar(4000));
-- Deletes one person's biometric templates: every place that the tool's template count reads.
INSERT INTO StandInProcedures VALUES ('WA_DeletePersonTemplates',
    'DELETE FROM BiometricTemplates WHERE PersonId = @PersonId AND PersonType = @PersonType;
     DELETE FROM StudentTemplates WHERE @PersonType = ''S'' AND StudentId = @PersonId;
     DELETE FROM StaffTemplates WHERE @PersonType = ''T'' AND StaffId = @PersonId;
     UPDATE Students SET FPrintSG = NULL, FPrintNT = NULL, FPrintNTSize = NULL, FPrintWW1 = NULL, FPrintWW2 = NULL,
         FPrintWW3 = NULL, FPrintWW = NULL, FPrintWWLen = NULL WHERE @PersonType = ''S'' AND StudentId = @PersonId;
     UPDATE LR_Staff SET FPrintSG = NULL, FPrintNT = NULL, FPrintNTSize = NULL WHERE @PersonType = ''T'' AND StaffId = @PersonId');
