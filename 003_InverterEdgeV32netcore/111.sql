-- Schema of database inverteredge_v4_0_1 (InverterEdge, web back end, CMS), plainest working form.
-- Monthly tables are made by the code with CREATE TABLE <base>yyyy_MM LIKE <base>.
CREATE DATABASE IF NOT EXISTS inverteredge_v4_0_1 DEFAULT CHARACTER SET utf8mb4;
USE inverteredge_v4_0_1;

-- read by position: [1] username [2] password [3] rights [4] realname [5] phone
CREATE TABLE IF NOT EXISTS usermanagement (
  id INT AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(64), password VARCHAR(128), userrights VARCHAR(32), realname VARCHAR(64), phone VARCHAR(32)
);

CREATE TABLE IF NOT EXISTS systemconfig (
  id INT AUTO_INCREMENT PRIMARY KEY,
  configname VARCHAR(128), configvalue VARCHAR(1024), configtext VARCHAR(1024)
);

-- read by position: [2] isvalidate [3] lifedays
CREATE TABLE IF NOT EXISTS licensekey (
  id INT AUTO_INCREMENT PRIMARY KEY,
  keystring TEXT, isvalidate VARCHAR(8), lifedays VARCHAR(16), CUnumber VARCHAR(16),
  keytype VARCHAR(32), versiontype VARCHAR(32), softwarestate VARCHAR(32), licensetype VARCHAR(32)
);

-- written by the web in this column order (18 values, then the id)
CREATE TABLE IF NOT EXISTS inverterconfig (
  deviceName VARCHAR(255), deviceType VARCHAR(255), deviceIP VARCHAR(255), cuName VARCHAR(255), rectifierName VARCHAR(255),
  inverter1Name VARCHAR(255), inverter2Name VARCHAR(255), inverter3Name VARCHAR(255), inverter4Name VARCHAR(255),
  inverter5Name VARCHAR(255), inverter6Name VARCHAR(255), isRegenerating VARCHAR(255), trace1AxisName VARCHAR(255),
  trace2AxisName VARCHAR(255), trace2Speed VARCHAR(255), UpdateFlag VARCHAR(255), traceon VARCHAR(255), dataon VARCHAR(255),
  ID INT AUTO_INCREMENT PRIMARY KEY
);

-- CU days seen at the last licence check, read by position: [2] CU days [3] date of that check
CREATE TABLE IF NOT EXISTS licensekeyculifeday (
  id INT AUTO_INCREMENT PRIMARY KEY,
  keyname VARCHAR(64), culifedays VARCHAR(16), checkdate VARCHAR(32)
);

-- the configuration the collectors read (inverterconfig as passed by the licence check), same columns
CREATE TABLE IF NOT EXISTS inverterconfigfilter LIKE inverterconfig;

-- written by position (12 values, then the id); CMS's analysis (001) writes warnings and alarms here
CREATE TABLE IF NOT EXISTS faultrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  data1 VARCHAR(64), data2 VARCHAR(255), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64),
  机械类型 VARCHAR(64)
);

-- template of eventrecordyyyy_MM, written by position (10 values, then the id)
CREATE TABLE IF NOT EXISTS eventrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32), 事件类型 VARCHAR(255), 事件类型_en VARCHAR(255),
  故障代码 VARCHAR(32), 报警代码 VARCHAR(32), 事件等级 VARCHAR(8), 机械类型 VARCHAR(64)
);
