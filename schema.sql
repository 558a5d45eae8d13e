-- TesseractOCR データベース定義（SQLite）
-- 作成例: sqlite3 bin/TesseractOCR.db < schema.sql

-- OCRジョブ基本
CREATE TABLE T_OCRJobBasic (
    intJobId            INTEGER PRIMARY KEY,
    intReportId         INTEGER,
    txtJobName          TEXT,
    txtStatus           TEXT,
    txtDownloadDateTime TEXT,
    txtStartDateTime    TEXT,
    txtEndDateTime      TEXT,
    txtRemarks          TEXT,
    txtInsertDateTime   TEXT
);

-- OCRジョブ詳細（ファイル）
CREATE TABLE T_OCRJobDetail (
    intJobId          INTEGER,
    intFileId         INTEGER,
    txtFileName       TEXT,
    txtFilePath       TEXT,
    txtStatus         TEXT,
    txtStartDateTime  TEXT,
    txtEndDateTime    TEXT,
    txtInsertDateTime TEXT,
    PRIMARY KEY (intJobId, intFileId)
);

-- OCR実行指示（項目ごとの読取結果）
CREATE TABLE T_OCRAction (
    intJobId          INTEGER,
    intFileId         INTEGER,
    intItemId         INTEGER,
    txtItemName       TEXT,
    txtFilePath       TEXT,
    txtResult         TEXT,
    txtFirstResult    TEXT,
    txtConfidence     TEXT,
    txtReadType       TEXT,
    txtReadWhiteList  TEXT,
    txtReadBlackList  TEXT,
    intReturnEnable   INTEGER,
    txtStatus         TEXT,
    txtStartDateTime  TEXT,
    txtEndDateTime    TEXT,
    txtInsertDateTime TEXT,
    PRIMARY KEY (intJobId, intFileId, intItemId)
);

-- 帳票レイアウト基本
CREATE TABLE T_ReportLayoutBasic (
    intReportId    INTEGER PRIMARY KEY,
    txtReportTitle TEXT,
    txtRemarks     TEXT
);

-- 帳票レイアウト詳細（読取枠）
CREATE TABLE T_ReportLayoutDetail (
    intReportId      INTEGER,
    intItemId        INTEGER,
    txtItemName      TEXT,
    txtReadType      TEXT,
    txtReadWhiteList TEXT,
    txtReadBlackList TEXT,
    intReturnEnable  INTEGER,
    intX             INTEGER,
    intY             INTEGER,
    intWidth         INTEGER,
    intHeight        INTEGER,
    txtRemarks       TEXT,
    PRIMARY KEY (intReportId, intItemId)
);

-- OCRオプション
CREATE TABLE M_OCROption (
    intId       INTEGER PRIMARY KEY,
    txtItemName TEXT,
    txtValue    TEXT,
    txtRemarks  TEXT
);
INSERT INTO M_OCROption (intId, txtItemName, txtValue, txtRemarks) VALUES (1, '最大読取件数', '10', 'OCRの最大同時実行数');

-- 採番
CREATE TABLE M_DistributionReportId (intReportId INTEGER);
CREATE TABLE M_DistributionItemId (intReportId INTEGER PRIMARY KEY, intItemId INTEGER);
CREATE TABLE M_DistributionJobId (intJobId INTEGER);
CREATE TABLE M_DistributionFileId (intJobId INTEGER PRIMARY KEY, intFileId INTEGER);
