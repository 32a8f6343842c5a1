-- The tables of essaver.sqlite, as the program's SQL names them.
CREATE TABLE IF NOT EXISTS tblCharacteristics (CPUName TEXT, CPUWatt REAL, CPUUsage INTEGER, Watt REAL);
CREATE TABLE IF NOT EXISTS tblHardwareInfo (Category TEXT, Name TEXT, Value TEXT);
CREATE TABLE IF NOT EXISTS tblOccuranceLog (UserName TEXT, Organisation TEXT, Datum TEXT, NumberOfSeconds INTEGER,
    SaveKind TEXT, SavedKWH REAL, SavedCarbon REAL, SavedEuro REAL);
CREATE TABLE IF NOT EXISTS tblProcessUsages (UserName TEXT, Organisation TEXT, FirstDatum TEXT, LastDatum TEXT,
    ShutdownDatum TEXT, ProcessName TEXT, Memory REAL, KWHTotal REAL, CarbonTotal REAL, EuroTotal REAL, CPUCurrent REAL);
CREATE TABLE IF NOT EXISTS tblProcessUsagesPUE (Datum TEXT, DayNumber INTEGER, MinuteNumber INTEGER, MonitorTime INTEGER,
    TotalProcessorTime INTEGER, PPUE REAL, ProcessName TEXT, MemoryUsage REAL, MemoryWatt REAL, CPUUsage REAL, CPUWatt REAL,
    KWHCurrent REAL, CarbonCurrent REAL, EuroCurrent REAL, NICUsage REAL, NICWatt REAL, FanUsage TEXT, FanWatt REAL,
    DiskIO REAL, DiskIOWatt REAL);
CREATE TABLE IF NOT EXISTS tblUsages (UserName TEXT, Organisation TEXT, Datum TEXT, UsageHardware REAL, UsageProcess REAL,
    UsageUsers REAL, SaveHardware REAL, SaveProcesses REAL, SaveUsers REAL, MonitorTime INTEGER, IdleTime INTEGER,
    SavingsTime INTEGER, SaveSetting REAL, SentToWeb INTEGER);
