#!/usr/bin/env bash
# Stand-in for the ERP's SQL Server databases (see README.md, "Stand-ins"): prints the SQL that makes
# the c, t and y databases of client CLIENT_NO (1) and year CLIENT_YEAR (2026) with the tables and
# columns the project uses, and the change capture the real databases hold: a <schema>_<table>_Changes
# table with triggers on each source table, and the log of ApprovalRemarks.HandledByUserId updates.
no=${CLIENT_NO:-1}
c=fennotor_c_$no t=fennotor_t_$no y=fennotor_y_${no}_${CLIENT_YEAR:-2026}

changes() { # database schema table key
  local name=$1.$2_$3_Changes
  echo "CREATE TABLE $name (Id INT AUTO_INCREMENT PRIMARY KEY, AffectedId INT NOT NULL, ChangeType VARCHAR(10) NOT NULL,
    SyncStatus SMALLINT NOT NULL DEFAULT 0, SyncStatusText TEXT, SyncDate DATETIME);"
  for op in insert:NEW update:NEW delete:OLD; do
    echo "CREATE TRIGGER ${name}_${op%:*} AFTER ${op%:*} ON $1.\`$3\` FOR EACH ROW
    INSERT INTO $name (AffectedId, ChangeType) VALUES (${op#*:}.$4, '${op%:*}');"
  done
}

cat <<SQL
CREATE USER 'sync'@'127.0.0.1' IDENTIFIED BY 'sync';
GRANT ALL ON *.* TO 'sync'@'127.0.0.1';
CREATE DATABASE $c;
CREATE DATABASE $t;
CREATE DATABASE $y;
CREATE TABLE $c.c_Name (ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100));
CREATE TABLE $c.DEBITOR (Kontonr INT PRIMARY KEY, NameID INT);
CREATE TABLE $c.tl_Employee (EmployeeNumber INT PRIMARY KEY, NameID INT);
CREATE TABLE $c.ORDRE (Ordrenr INT PRIMARY KEY, Kommentarer VARCHAR(255), Kundenavn VARCHAR(100));
CREATE TABLE $y.LN_EmployeeDetails (EmpNo INT PRIMARY KEY);
CREATE TABLE $t.Activities (ActivityID INT PRIMARY KEY, ActivityName VARCHAR(100), WorkPlanWeb_IsVisible BOOL NOT NULL DEFAULT 1);
CREATE TABLE $t.WorkPlans (Id INT AUTO_INCREMENT PRIMARY KEY, Type INT NOT NULL DEFAULT 0, StartDate DATETIME, EndDate DATETIME,
  AdmUserRef INT, LastEdit DATETIME, Description VARCHAR(255), OrderRef INT, EmployeeRef INT, CustomerRef INT, HourActivityRef INT,
  Dim1 VARCHAR(20), Dim2 VARCHAR(20), Dim3 VARCHAR(20), Dim4 VARCHAR(20), Dim5 VARCHAR(20), Dim6 VARCHAR(20), Dim7 VARCHAR(20),
  Dim8 VARCHAR(20), Dim9 VARCHAR(20), Dim10 VARCHAR(20), Reference VARCHAR(50));
CREATE TABLE $t.\`Rows\` (Id INT AUTO_INCREMENT PRIMARY KEY, WorkPlanRef INT NOT NULL, Status INT NOT NULL DEFAULT 0,
  IsFinalized BOOL NOT NULL DEFAULT 0, Date DATETIME NOT NULL, Amount DECIMAL(18,2) NOT NULL DEFAULT 0, FromTime DATETIME,
  ToTime DATETIME, Description VARCHAR(255));
CREATE TABLE $t.Approval (RowId INT PRIMARY KEY, IsConfirmed BOOL, ConfirmationDate DATETIME, ConfirmedByUserId INT,
  IsApproved BOOL, EmployeeApprovalStatus INT, CompanyApprovalStatus INT);
CREATE TABLE $t.ApprovalRemarks (Id INT AUTO_INCREMENT PRIMARY KEY, RowId INT NOT NULL, Message TEXT, CreatedByEmployeeRef INT,
  CreatedDateTime DATETIME(6) NOT NULL, FromTime DATETIME(6), ToTime DATETIME(6), LastEdit DATETIME(6) NOT NULL,
  HandledByUserId INT, HandledByUserName VARCHAR(100));
CREATE TABLE $t.ApprovalSyncChanges (Id INT AUTO_INCREMENT PRIMARY KEY, ChangeType VARCHAR(10) NOT NULL, TableName VARCHAR(128) NOT NULL,
  ColumnName VARCHAR(128) NOT NULL, RecordId INT NOT NULL, ChangedDateTime DATETIME(6) NOT NULL);
CREATE TRIGGER $t.ApprovalRemarks_HandledByUserId AFTER UPDATE ON $t.ApprovalRemarks FOR EACH ROW
  INSERT INTO $t.ApprovalSyncChanges (ChangeType, TableName, ColumnName, RecordId, ChangedDateTime)
  SELECT 'UPDATE', 'ApprovalRemarks', 'HandledByUserId', NEW.Id, UTC_TIMESTAMP(6) FROM DUAL
  WHERE NOT NEW.HandledByUserId <=> OLD.HandledByUserId;
SQL
changes $c dbo DEBITOR Kontonr
changes $c dbo tl_Employee EmployeeNumber
changes $c dbo ORDRE Ordrenr
changes $t dbo Activities ActivityID
changes $t WorkPlan WorkPlans Id
changes $t WorkPlan Rows Id
