-- PriveBex Time Management: the tables and routines that the module reads and writes (SQL Server).
-- Dates are VARCHAR yyyyMMdd, times of change yyyyMMddHHmmss.

-- the signed-in users: sign-in, outside this module, stores the token of each session
CREATE TABLE dbo.[PCMUSERTOKEN] (
    [Token] VARCHAR(100) NOT NULL,
    [UserName] VARCHAR(50) NULL,
    [EmployeeID] VARCHAR(20) NULL,
    [LangId] VARCHAR(10) NULL,
    CONSTRAINT [PK_PCMUSERTOKEN] PRIMARY KEY ([Token])
);

-- the employees that each user may see in each menu
CREATE TABLE dbo.[PCMAUTHEMP] (
    [UserID] VARCHAR(50) NOT NULL,
    [MenuID] VARCHAR(20) NOT NULL,
    [EmployeeID] VARCHAR(20) NOT NULL,
    CONSTRAINT [PK_PCMAUTHEMP] PRIMARY KEY ([UserID], [MenuID], [EmployeeID])
);

-- the messages, each under its code and language
CREATE TABLE dbo.[PCMMESSAGE] (
    [MessageID] VARCHAR(20) NOT NULL,
    [LangId] VARCHAR(10) NOT NULL,
    [MessageType] VARCHAR(20) NULL,
    [MessageText] VARCHAR(1000) NULL,
    CONSTRAINT [PK_PCMMESSAGE] PRIMARY KEY ([MessageID], [LangId])
);

-- general parameters
CREATE TABLE dbo.[PCMEPGENPARAM] (
    [Parameter] VARCHAR(50) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [Value1] VARCHAR(4000) NULL
);

-- workflow parameters
CREATE TABLE dbo.[PCMWFCUSTPARAM] (
    [ID] VARCHAR(50) NULL,
    [Value] VARCHAR(100) NULL
);

-- day types; Flag WORK marks a work day
CREATE TABLE dbo.[PHRTMDAYTYP] (
    [DayType] VARCHAR(20) NULL,
    [Flag] VARCHAR(20) NULL
);

-- work-schedule rotations: the day type of each day of the sequence
CREATE TABLE dbo.[PHRTMWSGEN] (
    [WorkScheduleType] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [SequenceDay] VARCHAR(20) NULL,
    [DayType] VARCHAR(20) NULL
);

-- public holidays; a fixed one falls each year on Date (MMdd)
CREATE TABLE dbo.[PHRTMPUBHOL] (
    [PublicHoliday] VARCHAR(20) NULL,
    [Date] VARCHAR(8) NULL,
    [Fixed] VARCHAR(10) NULL,
    [PublicHolidayDesc] VARCHAR(100) NULL
);

-- holiday calendar of each country
CREATE TABLE dbo.[PHRTMHOLCAL] (
    [Date] VARCHAR(8) NULL,
    [Country] VARCHAR(20) NULL,
    [PublicHoliday] VARCHAR(20) NULL,
    [DayType] VARCHAR(20) NULL
);

-- work-schedule calendar
CREATE TABLE dbo.[PHRTMWSCAL] (
    [Country] VARCHAR(20) NOT NULL,
    [WorkScheduleType] VARCHAR(20) NOT NULL,
    [Year] VARCHAR(4) NULL,
    [DateSpecified] VARCHAR(8) NOT NULL,
    [DayType] VARCHAR(20) NULL,
    [PublicHoliday] VARCHAR(20) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL,
    CONSTRAINT [PK_PHRTMWSCAL] PRIMARY KEY ([Country], [WorkScheduleType], [DateSpecified])
);

-- employee names
CREATE TABLE dbo.[PHRPA0001] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [FullName] VARCHAR(100) NULL
);

-- employee organization
CREATE TABLE dbo.[PHRPA0002] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [MovementType] VARCHAR(20) NULL,
    [MovementReason] VARCHAR(20) NULL,
    [CompanyID] VARCHAR(20) NULL,
    [CostCenter] VARCHAR(20) NULL,
    [EmployeeArea] VARCHAR(20) NULL,
    [EmployeeOffice] VARCHAR(20) NULL,
    [EmployeeStatus] VARCHAR(20) NULL,
    [EmployeeType] VARCHAR(20) NULL,
    [EmployeeSubType] VARCHAR(20) NULL,
    [PayrollGroup] VARCHAR(20) NULL,
    [Organization] VARCHAR(20) NULL,
    [Position] VARCHAR(20) NULL,
    [Job] VARCHAR(20) NULL
);

-- employee payroll data
CREATE TABLE dbo.[PHRPA0003] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [PayrollType] VARCHAR(20) NULL,
    [PayrollArea] VARCHAR(20) NULL,
    [PayrollClass] VARCHAR(20) NULL,
    [PayrollGrade] VARCHAR(20) NULL
);

-- payroll wage types of an employee
CREATE TABLE dbo.[PHRPA0005] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [WageType] VARCHAR(20) NULL,
    [Number] DECIMAL(18,2) NULL,
    [Amount] DECIMAL(18,2) NULL,
    [Currency] VARCHAR(10) NULL,
    [RateCurrency] VARCHAR(10) NULL,
    [Flag] VARCHAR(20) NULL,
    [Overwrite] VARCHAR(20) NULL,
    [Notes] VARCHAR(500) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL
);

-- employee communication (mail addresses)
CREATE TABLE dbo.[PHRPA0012] (
    [EmployeeID] VARCHAR(20) NULL,
    [CommunicationType] VARCHAR(20) NULL,
    [CommunicationDescription] VARCHAR(100) NULL
);

-- employee hiring date
CREATE TABLE dbo.[PHRPA0015] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [HiringDate] VARCHAR(8) NULL
);

-- employee absence quotas
CREATE TABLE dbo.[PHRPA0017] (
    [EmployeeID] VARCHAR(20) NOT NULL,
    [StartDate] VARCHAR(8) NOT NULL,
    [EndDate] VARCHAR(8) NOT NULL,
    [AbsenceQuotaType] VARCHAR(20) NOT NULL,
    [StartDeduction] VARCHAR(8) NULL,
    [EndDeduction] VARCHAR(8) NULL,
    [OriginalQuota] INT NULL,
    [RemainQuota] INT NULL,
    CONSTRAINT [PK_PHRPA0017] PRIMARY KEY ([EmployeeID], [StartDate], [EndDate], [AbsenceQuotaType])
);

-- employee absences
CREATE TABLE dbo.[PHRPA0018] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [AbsenceType] VARCHAR(20) NULL
);

-- employee attendance (times hhmm)
CREATE TABLE dbo.[PHRPA0019] (
    [EmployeeID] VARCHAR(20) NOT NULL,
    [StartDate] VARCHAR(8) NOT NULL,
    [EndDate] VARCHAR(8) NOT NULL,
    [AttendanceType] VARCHAR(20) NOT NULL,
    [StartTime] VARCHAR(4) NULL,
    [EndTime] VARCHAR(4) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL,
    CONSTRAINT [PK_PHRPA0019] PRIMARY KEY ([EmployeeID], [StartDate], [EndDate], [AttendanceType])
);

-- employee work-schedule assignment
CREATE TABLE dbo.[PHRPA0025] (
    [EmployeeID] VARCHAR(20) NULL,
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [WorkScheduleType] VARCHAR(20) NULL
);

-- employee dates by date type
CREATE TABLE dbo.[PHRPA0039] (
    [EmployeeID] VARCHAR(20) NULL,
    [DateType] VARCHAR(20) NULL,
    [Date] VARCHAR(8) NULL
);

-- personal work schedule
CREATE TABLE dbo.[PHRPA0125] (
    [EmployeeID] VARCHAR(20) NOT NULL,
    [StartDate] VARCHAR(8) NOT NULL,
    [EndDate] VARCHAR(8) NOT NULL,
    [DayType] VARCHAR(20) NULL,
    [PublicHoliday] VARCHAR(20) NULL,
    [Noted] VARCHAR(500) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL,
    CONSTRAINT [PK_PHRPA0125] PRIMARY KEY ([EmployeeID], [StartDate], [EndDate])
);

-- wage type definitions
CREATE TABLE dbo.[PHRPYCU0300] (
    [WageTypeDefinition] VARCHAR(20) NULL,
    [Valuation] VARCHAR(20) NULL,
    [Overwrite] VARCHAR(20) NULL
);

-- TM-to-payroll figures of each variant
CREATE TABLE dbo.[PHRPYTMTOPY] (
    [StartDate] VARCHAR(8) NULL,
    [EndDate] VARCHAR(8) NULL,
    [Figure] VARCHAR(50) NULL,
    [FieldTarget] VARCHAR(50) NULL,
    [FieldReference] VARCHAR(50) NULL,
    [Sequence] INT NULL,
    [Extended] VARCHAR(20) NULL,
    [DLLName] VARCHAR(100) NULL,
    [NameSpace] VARCHAR(100) NULL,
    [MethodName] VARCHAR(100) NULL,
    [Status] VARCHAR(1) NULL,
    [Payroll] VARCHAR(1) NULL,
    [WageType] VARCHAR(20) NULL,
    [Flag] VARCHAR(20) NULL,
    [Currency] VARCHAR(10) NULL,
    [AbsenceQuota] VARCHAR(1) NULL,
    [AbsenceType] VARCHAR(20) NULL,
    [RefStore] VARCHAR(100) NULL,
    [Format] VARCHAR(20) NULL,
    [Variant] VARCHAR(20) NULL,
    [Notes] VARCHAR(500) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL
);

-- TM data staged for payroll; figures write their values into the AdditionalField columns
CREATE TABLE dbo.[PHRPYTR0800] (
    [EmployeeID] VARCHAR(20) NOT NULL,
    [StartDate] VARCHAR(8) NOT NULL,
    [EndDate] VARCHAR(8) NOT NULL,
    [CompanyID] VARCHAR(20) NULL,
    [EmployeeArea] VARCHAR(20) NULL,
    [EmployeeOffice] VARCHAR(20) NULL,
    [EmployeeStatus] VARCHAR(20) NULL,
    [EmployeeType] VARCHAR(20) NULL,
    [EmployeeSubType] VARCHAR(20) NULL,
    [PayrollGroup] VARCHAR(20) NULL,
    [PayrollType] VARCHAR(20) NULL,
    [PayrollArea] VARCHAR(20) NULL,
    [PayrollClass] VARCHAR(20) NULL,
    [PayrollGrade] VARCHAR(20) NULL,
    [WorkScheduleType] VARCHAR(20) NULL,
    [AdditionalField1] VARCHAR(100) NULL,
    [AdditionalField2] VARCHAR(100) NULL,
    [AdditionalField3] VARCHAR(100) NULL,
    [AdditionalField4] VARCHAR(100) NULL,
    [AdditionalField5] VARCHAR(100) NULL,
    [AdditionalField6] VARCHAR(100) NULL,
    [AdditionalField7] VARCHAR(100) NULL,
    [AdditionalField8] VARCHAR(100) NULL,
    [AdditionalField9] VARCHAR(100) NULL,
    [AdditionalField10] VARCHAR(100) NULL,
    [AdditionalField11] VARCHAR(100) NULL,
    [Variant] VARCHAR(20) NOT NULL,
    [Payroll] VARCHAR(1) NULL,
    [PayrollDate] VARCHAR(8) NULL,
    [TM] VARCHAR(1) NULL,
    [CreateBy] VARCHAR(50) NULL,
    [CreateDate] VARCHAR(14) NULL,
    [ChangeBy] VARCHAR(50) NULL,
    [ChangeDate] VARCHAR(14) NULL,
    CONSTRAINT [PK_PHRPYTR0800] PRIMARY KEY ([EmployeeID], [StartDate], [EndDate], [Variant])
);

GO

-- The employees that the user may see in the menu.
CREATE PROCEDURE dbo.GETEMPIDAUTHBYMENU
    @MenuID VARCHAR(20),
    @UserID VARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT a.[EmployeeID] FROM dbo.[PCMAUTHEMP] AS a WHERE a.[MenuID] = @MenuID AND a.[UserID] = @UserID;
END
GO

-- The date in the pattern, whose yyyy, mm, dd, hh, MM, ss stand for year, month, day, hour, minute and second.
CREATE FUNCTION dbo.fn_formatdatetime (@value DATETIME, @pattern VARCHAR(50))
RETURNS VARCHAR(50)
AS
BEGIN
    DECLARE @result VARCHAR(50) = @pattern COLLATE Latin1_General_CS_AS;
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'yyyy', CONVERT(CHAR(4), DATEPART(year, @value)));
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'mm', RIGHT('0' + CONVERT(VARCHAR(2), DATEPART(month, @value)), 2));
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'dd', RIGHT('0' + CONVERT(VARCHAR(2), DATEPART(day, @value)), 2));
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'hh', RIGHT('0' + CONVERT(VARCHAR(2), DATEPART(hour, @value)), 2));
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'MM', RIGHT('0' + CONVERT(VARCHAR(2), DATEPART(minute, @value)), 2));
    SET @result = REPLACE(@result COLLATE Latin1_General_CS_AS, 'ss', RIGHT('0' + CONVERT(VARCHAR(2), DATEPART(second, @value)), 2));
    RETURN @result;
END
GO
