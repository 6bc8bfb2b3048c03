-- The tables that the adapters of DataSetDd use.
CREATE TABLE DdDriverConfig (
    DriverID uniqueidentifier NOT NULL PRIMARY KEY,
    DriverType int NOT NULL,
    DriverName nvarchar(100),
    ComputerName nvarchar(100),
    IsService bit NOT NULL,
    DriverConfigXml nvarchar(max),
    Running bit NOT NULL,
    StartTime datetime,
    StopTime datetime,
    RunningConfirmation datetime
);

CREATE TABLE DdDrivers (
    DriverID uniqueidentifier NOT NULL PRIMARY KEY,
    ComputerName nvarchar(100),
    DriverType nvarchar(100),
    DriverName nvarchar(100)
);

CREATE TABLE DdPanel (
    DriverID uniqueidentifier NOT NULL,
    IP nvarchar(100) NOT NULL,
    AddressFamily int NOT NULL,
    Action int NOT NULL,
    ConnectionState int NOT NULL,
    Connected bit NOT NULL,
    IsActiveModule bit NOT NULL,
    LastConnectTry datetime,
    NextConnectTry datetime,
    Mac nvarchar(50),
    Hostname nvarchar(255),
    Error nvarchar(max),
    ErrorDetails nvarchar(max),
    ModulID uniqueidentifier,
    AccessPointName nvarchar(100),
    AccessPointAddress bigint,
    Latitude bigint,
    Longitude bigint,
    SignalStrength smallint,
    ModulStatus int,
    ModulAddress int,
    ModulVersion int,
    SerialNumber int,
    ManagerId uniqueidentifier,
    Timestamp rowversion,
    PRIMARY KEY (DriverID, IP)
);
