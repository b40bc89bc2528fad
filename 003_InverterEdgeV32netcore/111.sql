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

-- written by the web in this column order (18 values, then the id); the web reads the names
-- 设备名称, 控制单元名称, 整流单元名称, 逆变器1名称 … 逆变器6名称
CREATE TABLE IF NOT EXISTS inverterconfig (
  设备名称 VARCHAR(255), deviceType VARCHAR(255), deviceIP VARCHAR(255), 控制单元名称 VARCHAR(255), 整流单元名称 VARCHAR(255),
  逆变器1名称 VARCHAR(255), 逆变器2名称 VARCHAR(255), 逆变器3名称 VARCHAR(255), 逆变器4名称 VARCHAR(255),
  逆变器5名称 VARCHAR(255), 逆变器6名称 VARCHAR(255), isRegenerating VARCHAR(255), trace1AxisName VARCHAR(255),
  trace2AxisName VARCHAR(255), trace2Speed VARCHAR(255), UpdateFlag VARCHAR(255), traceon VARCHAR(255), dataon VARCHAR(255),
  ID INT AUTO_INCREMENT PRIMARY KEY
);

-- ---- web back end: configuration, knowledge answers, inspection, energy, evaluation ----
-- rows the web updates in place: the language (id 1, left out of the settings table) and the log-in-free switch
INSERT IGNORE INTO systemconfig (id, configname, configvalue, configtext) VALUES
  (1, 'languageoption', '中文', 'system language'), (2, 'loginfree', 'false', 'log in without a password');

-- real data of the drives, written by 003 in the column order of MySQL.cs; monthly copies realdatayyyy_MM
CREATE TABLE IF NOT EXISTS realdata (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64),
  控制字 VARCHAR(64), 状态字 VARCHAR(64), 直流母线电压 VARCHAR(64), 速度给定值 VARCHAR(64), 速度实际值 VARCHAR(64), 实际电流 VARCHAR(64), 转矩给定 VARCHAR(64),
  转矩实际值 VARCHAR(64), 变频器进风口温度 VARCHAR(64), 电机温度 VARCHAR(64), 变频器温度 VARCHAR(64), 实际功率 VARCHAR(64), 实际励磁电流 VARCHAR(64), 实际转矩电流 VARCHAR(64),
  实际运行时间 VARCHAR(64), 变频器散热器温度 VARCHAR(64), 变频器负荷率 VARCHAR(64), 电机负荷率 VARCHAR(64), 脉冲频率 VARCHAR(64), 电动能量消耗 VARCHAR(64), 回馈能量消耗 VARCHAR(64)
);

-- upload protocols, by row position: 0 HTTP, 1 MQTT; [2] isactive, [3] cycle, [4..] parameters (also read by 003 and CMS)
CREATE TABLE IF NOT EXISTS protocoloptions (
  ID INT AUTO_INCREMENT PRIMARY KEY, protocol VARCHAR(32), isactive VARCHAR(8), cycle VARCHAR(16),
  parameter1 VARCHAR(255), parameter2 VARCHAR(255), parameter3 VARCHAR(255), parameter4 VARCHAR(255), parameter5 VARCHAR(255),
  parameter6 VARCHAR(255), parameter7 VARCHAR(255), parameter8 VARCHAR(255), parameter9 VARCHAR(255), parameter10 VARCHAR(255)
);
INSERT IGNORE INTO protocoloptions (ID, protocol, isactive, cycle) VALUES (1, 'HTTP', '0', '15m'), (2, 'MQTT', '0', '15m');

-- uploaded variables, by position: [3] variablename, [4] type (KPI, MOMO, ALM, SLM), [5] isactive
CREATE TABLE IF NOT EXISTS protocolpost (
  ID INT AUTO_INCREMENT PRIMARY KEY, recordname VARCHAR(64), devicetype VARCHAR(32), variablename VARCHAR(255),
  variabletype VARCHAR(16), isactive VARCHAR(8)
);

-- user-defined parameters, by position: [1] device [2] inverter [5] CU [6] drive object [7] parameter [8] index [9] data type
CREATE TABLE IF NOT EXISTS userdataconfig (
  ID INT AUTO_INCREMENT PRIMARY KEY, 设备名称 VARCHAR(255), 变频器名称 VARCHAR(255), 参数名称 VARCHAR(255), 单位 VARCHAR(32),
  控制单元名称 VARCHAR(255), 驱动对象号 VARCHAR(16), 参数号 VARCHAR(16), 参数下标 VARCHAR(16), 数据类型 VARCHAR(16),
  位 VARCHAR(16), 备注 VARCHAR(255)
);

-- limit thresholds: id, device, inverter, date, three limits
CREATE TABLE IF NOT EXISTS monitoringthreshold (
  ID INT AUTO_INCREMENT PRIMARY KEY, 设备名称 VARCHAR(255), 变频器名称 VARCHAR(255), 日期 VARCHAR(16),
  阈值1 VARCHAR(64), 阈值2 VARCHAR(64), 阈值3 VARCHAR(64)
);

-- knowledge answers by 知识编号
CREATE TABLE IF NOT EXISTS knowledgepool (
  id INT AUTO_INCREMENT PRIMARY KEY, 知识编号 VARCHAR(64), 问题 TEXT, 回答 TEXT
);

-- inspection: the parameters that can be checked (recordname is a column of the table of its devicetype) and the saved tables
CREATE TABLE IF NOT EXISTS inspectionconfig (
  id INT AUTO_INCREMENT PRIMARY KEY, recordname VARCHAR(64), variablename VARCHAR(255), devicetype VARCHAR(16), isactive VARCHAR(8)
);
INSERT IGNORE INTO inspectionconfig (id, recordname, variablename, devicetype, isactive) VALUES
  (1, '直流母线电压', '直流母线电压', 'MOMO', '1'), (2, '实际电流', '实际电流', 'MOMO', '1'), (3, '电机温度', '电机温度', 'MOMO', '1'),
  (4, '变频器温度', '变频器温度', 'MOMO', '1'), (5, '网侧频率', '网侧频率', 'ALM', '0'), (6, '线电压UV', '线电压UV', 'SLM', '0');
CREATE TABLE IF NOT EXISTS inspectionrecords (
  id INT AUTO_INCREMENT PRIMARY KEY, tableid VARCHAR(16), date VARCHAR(16), time VARCHAR(16), inspector VARCHAR(64),
  devicename VARCHAR(255), axisname VARCHAR(255), data1 VARCHAR(255), data2 VARCHAR(255), data3 VARCHAR(255), data4 VARCHAR(255), data5 VARCHAR(255), data6 VARCHAR(255), data7 VARCHAR(255), data8 VARCHAR(255), data9 VARCHAR(255), data10 VARCHAR(255), data11 VARCHAR(255), data12 VARCHAR(255), data13 VARCHAR(255), data14 VARCHAR(255), data15 VARCHAR(255), data16 VARCHAR(255), data17 VARCHAR(255), data18 VARCHAR(255), data19 VARCHAR(255), data20 VARCHAR(255)
);

-- daily records per axis (energy, KPI); 日期 is yyyy/MM/dd
CREATE TABLE IF NOT EXISTS datarecord (
  ID INT AUTO_INCREMENT PRIMARY KEY, 设备名称 VARCHAR(255), 变频器名称 VARCHAR(255), 日期 VARCHAR(16),
  data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64), data9 VARCHAR(64), data10 VARCHAR(64), data11 VARCHAR(64), data12 VARCHAR(64), data13 VARCHAR(64), data14 VARCHAR(64), data15 VARCHAR(64), data16 VARCHAR(64), data17 VARCHAR(64), data18 VARCHAR(64), data19 VARCHAR(64), data20 VARCHAR(64), data21 VARCHAR(64), data22 VARCHAR(64), data23 VARCHAR(64), data24 VARCHAR(64), data25 VARCHAR(64), data26 VARCHAR(64), data27 VARCHAR(64), data28 VARCHAR(64), data29 VARCHAR(64), data30 VARCHAR(64), data31 VARCHAR(64), data32 VARCHAR(64), data33 VARCHAR(64), data34 VARCHAR(64), data35 VARCHAR(64), data36 VARCHAR(64), data37 VARCHAR(64), data38 VARCHAR(64), data39 VARCHAR(64), data40 VARCHAR(64), data41 VARCHAR(64), data42 VARCHAR(64), data43 VARCHAR(64), data44 VARCHAR(64), data45 VARCHAR(64), data46 VARCHAR(64), data47 VARCHAR(64), data48 VARCHAR(64), data49 VARCHAR(64), data50 VARCHAR(64), data51 VARCHAR(64), data52 VARCHAR(64), data53 VARCHAR(64), data54 VARCHAR(64), data55 VARCHAR(64), data56 VARCHAR(64), data57 VARCHAR(64), data58 VARCHAR(64), data59 VARCHAR(64), data60 VARCHAR(64), data61 VARCHAR(64), data62 VARCHAR(64), data63 VARCHAR(64), data64 VARCHAR(64), data65 VARCHAR(64), data66 VARCHAR(64), data67 VARCHAR(64), data68 VARCHAR(64), data69 VARCHAR(64), data70 VARCHAR(64), data71 VARCHAR(64), data72 VARCHAR(64), data73 VARCHAR(64), data74 VARCHAR(64), data75 VARCHAR(64), data76 VARCHAR(64), data77 VARCHAR(64), data78 VARCHAR(64), data79 VARCHAR(64), data80 VARCHAR(64), data81 VARCHAR(64)
);

-- health indicators per axis and day, and the advice for them (by position: [3] assessment, [4] measure)
CREATE TABLE IF NOT EXISTS ohirecord (
  ID INT AUTO_INCREMENT PRIMARY KEY, 设备名称 VARCHAR(255), 变频器名称 VARCHAR(255), 日期 VARCHAR(16),
  data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64), data9 VARCHAR(64), data10 VARCHAR(64), data11 VARCHAR(64), data12 VARCHAR(64), data13 VARCHAR(64), data14 VARCHAR(64), data15 VARCHAR(64), data16 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS ohisolution (
  Id INT AUTO_INCREMENT PRIMARY KEY, 指标序号 VARCHAR(32), 指标结果 VARCHAR(64), 评价结果 TEXT, 解决措施 TEXT
);
CREATE TABLE IF NOT EXISTS ohisolution_en LIKE ohisolution;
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
