-- The tables of the host's database that the library reads, for the SQLite database proxy.
CREATE TABLE GWSnapshotConfig (
    ID INTEGER PRIMARY KEY,
    SnapshotName TEXT NOT NULL,
    SnapshotLevelMin INTEGER NOT NULL,
    SnapshotLevelMax INTEGER NOT NULL,
    IconRes TEXT,
    IsShow INTEGER NOT NULL DEFAULT 1
);
CREATE TABLE Administrator (
    Administrator TEXT PRIMARY KEY,
    MobileTel TEXT
);
CREATE TABLE AlarmProc (
    Proc_Code INTEGER PRIMARY KEY,
    Proc_Module TEXT NOT NULL,
    Proc_Name TEXT
);
CREATE TABLE SetParm (
    equip_no INTEGER NOT NULL,
    set_no INTEGER NOT NULL,
    set_nm TEXT,
    PRIMARY KEY (equip_no, set_no)
);
