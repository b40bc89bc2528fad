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

-- upload protocols, by row position: 0 HTTP, 1 MQTT; [2] isactive, [3] cycle (number and h, m or s), [4..] parameters (also read by 003 and CMS):
-- HTTP [4] URL [5] device id (eqpId); MQTT [4] broker host [5] port [6] user [7] password [8] topic
CREATE TABLE IF NOT EXISTS protocoloptions (
  ID INT AUTO_INCREMENT PRIMARY KEY, protocol VARCHAR(32), isactive VARCHAR(8), cycle VARCHAR(16),
  parameter1 VARCHAR(255), parameter2 VARCHAR(255), parameter3 VARCHAR(255), parameter4 VARCHAR(255), parameter5 VARCHAR(255),
  parameter6 VARCHAR(255), parameter7 VARCHAR(255), parameter8 VARCHAR(255), parameter9 VARCHAR(255), parameter10 VARCHAR(255)
);
INSERT IGNORE INTO protocoloptions (ID, protocol, isactive, cycle) VALUES (1, 'HTTP', '0', '15m'), (2, 'MQTT', '0', '15m');

-- uploaded variables, by position: [3] variablename, [4] type, [5] isactive; the web updates them by ID. 003 pairs a
-- group's rows with its values by position: groups in the order KPI (datarecord), MOMO (realdata), ALM, BLM, SLM
-- (realdata_alm, _blm, _slm), each in its table's column order (rows seeded at the end of this file)
CREATE TABLE IF NOT EXISTS protocolpost (
  ID INT AUTO_INCREMENT PRIMARY KEY, recordname VARCHAR(64), devicetype VARCHAR(32), variablename VARCHAR(255),
  variabletype VARCHAR(16), isactive VARCHAR(8)
);

-- user-defined parameters, by position: [1] device [2] inverter [5] CU [6] drive object [7] parameter [8] index [9] data type
-- [11] bit of a Bool (003 reads it there)
CREATE TABLE IF NOT EXISTS userdataconfig (
  ID INT AUTO_INCREMENT PRIMARY KEY, 设备名称 VARCHAR(255), 变频器名称 VARCHAR(255), 参数名称 VARCHAR(255), 单位 VARCHAR(32),
  控制单元名称 VARCHAR(255), 驱动对象号 VARCHAR(16), 参数号 VARCHAR(16), 参数下标 VARCHAR(16), 数据类型 VARCHAR(16),
  备注 VARCHAR(255), 位 VARCHAR(16)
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

-- written by position (12 values, then the id); CMS's analysis (001) writes warnings and alarms here;
-- 003 writes its fault history here too (code F…, value, come, go, …, duration in data7, then "-")
CREATE TABLE IF NOT EXISTS faultrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  data1 VARCHAR(64), data2 VARCHAR(255), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64),
  机械类型 VARCHAR(64)
);

-- latest fault and alarm per drive object (13 values, then the id), found by 设备名称 and 变频器名称; read by position:
-- [4] fault code [5] its time (ms) [6] its day, [7] alarm code [8] its time (ms) [9] its day (Simotion; S7 and USS keep their own order)
CREATE TABLE IF NOT EXISTS inforecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(32),
  data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64),
  data8 VARCHAR(64), data9 VARCHAR(64), data10 VARCHAR(64)
);

-- template of eventrecordyyyy_MM, written by position (10 values, then the id), by 001 and by 003
CREATE TABLE IF NOT EXISTS eventrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32), 事件类型 VARCHAR(255), 事件类型_en VARCHAR(255),
  故障代码 VARCHAR(32), 报警代码 VARCHAR(32), 事件等级 VARCHAR(8), 机械类型 VARCHAR(64)
);

-- Tables the InverterEdge collector (003) writes; values are written as text. Non-realdata tables are
-- written with every non-key column in table order, so the column count is the value count the code adds.
-- Monthly tables: realdata…, userdefined, inverterfaultrecord, infeedfaultrecord, eventrecord + yyyy_MM (LIKE the base).
-- real data, columns as MySQL.WriteInverterDataToMysql names them
CREATE TABLE IF NOT EXISTS realdata (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64), 控制字 VARCHAR(64), 状态字 VARCHAR(64), 直流母线电压 VARCHAR(64), 速度给定值 VARCHAR(64), 速度实际值 VARCHAR(64), 实际电流 VARCHAR(64), 转矩给定 VARCHAR(64), 转矩实际值 VARCHAR(64), 变频器进风口温度 VARCHAR(64), 电机温度 VARCHAR(64), 变频器温度 VARCHAR(64), 实际功率 VARCHAR(64), 实际励磁电流 VARCHAR(64), 实际转矩电流 VARCHAR(64), 实际运行时间 VARCHAR(64), 变频器散热器温度 VARCHAR(64), 变频器负荷率 VARCHAR(64), 电机负荷率 VARCHAR(64), 脉冲频率 VARCHAR(64), 电动能量消耗 VARCHAR(64), 回馈能量消耗 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS realdata_cu (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64), 控制单元负荷率 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS realdata_alm (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64), 控制字 VARCHAR(64), 状态字 VARCHAR(64), 直流母线电压 VARCHAR(64), 网侧频率 VARCHAR(64), 实际电流 VARCHAR(64), 实际功率 VARCHAR(64), 整流状态字 VARCHAR(64), 线电压UV VARCHAR(64), 线电压VW VARCHAR(64), 调制深度 VARCHAR(64), 电压给定 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS realdata_slm (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64), 控制字 VARCHAR(64), 状态字 VARCHAR(64), 直流母线电压 VARCHAR(64), 网侧频率 VARCHAR(64), 实际电流 VARCHAR(64), 实际功率 VARCHAR(64), 整流状态字 VARCHAR(64), 线电压UV VARCHAR(64), 线电压VW VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS realdata_blm (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 状态 VARCHAR(64), 故障代码 VARCHAR(64), 报警代码 VARCHAR(64), 控制字 VARCHAR(64), 状态字 VARCHAR(64), 直流母线电压 VARCHAR(64)
);
-- assets: 19 values a drive object
CREATE TABLE IF NOT EXISTS assetrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 设备类型 VARCHAR(64), 控制单元名称 VARCHAR(64), 整流单元名称 VARCHAR(64), 传动对象类型 VARCHAR(64), 控制单元型号 VARCHAR(64), 软件版本 VARCHAR(64), 生产日期 VARCHAR(64), firmware版本 VARCHAR(64), 装置订货号 VARCHAR(64), 装置序列号 VARCHAR(64), SN编号 VARCHAR(64), 电机序列号 VARCHAR(64), 电机厂商 VARCHAR(64), 电机型号 VARCHAR(64), 额定功率 VARCHAR(64), 功率单元类型 VARCHAR(64)
);
-- fixed parameters: name, axis, date, 24 values
CREATE TABLE IF NOT EXISTS inverterparameter (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64), data9 VARCHAR(64), data10 VARCHAR(64), data11 VARCHAR(64), data12 VARCHAR(64), data13 VARCHAR(64), data14 VARCHAR(64), data15 VARCHAR(64), data16 VARCHAR(64), data17 VARCHAR(64), data18 VARCHAR(64), data19 VARCHAR(64), data20 VARCHAR(64), data21 VARCHAR(64), data22 VARCHAR(64), data23 VARCHAR(64), data24 VARCHAR(64)
);
-- daily KPI rows read by 003's post and the web (data1…data81, numbers the web sums and averages)
CREATE TABLE IF NOT EXISTS datarecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), data1 DOUBLE, data2 DOUBLE, data3 DOUBLE, data4 DOUBLE, data5 DOUBLE, data6 DOUBLE, data7 DOUBLE, data8 DOUBLE, data9 DOUBLE, data10 DOUBLE, data11 DOUBLE, data12 DOUBLE, data13 DOUBLE, data14 DOUBLE, data15 DOUBLE, data16 DOUBLE, data17 DOUBLE, data18 DOUBLE, data19 DOUBLE, data20 DOUBLE, data21 DOUBLE, data22 DOUBLE, data23 DOUBLE, data24 DOUBLE, data25 DOUBLE, data26 DOUBLE, data27 DOUBLE, data28 DOUBLE, data29 DOUBLE, data30 DOUBLE, data31 DOUBLE, data32 DOUBLE, data33 DOUBLE, data34 DOUBLE, data35 DOUBLE, data36 DOUBLE, data37 DOUBLE, data38 DOUBLE, data39 DOUBLE, data40 DOUBLE, data41 DOUBLE, data42 DOUBLE, data43 DOUBLE, data44 DOUBLE, data45 DOUBLE, data46 DOUBLE, data47 DOUBLE, data48 DOUBLE, data49 DOUBLE, data50 DOUBLE, data51 DOUBLE, data52 DOUBLE, data53 DOUBLE, data54 DOUBLE, data55 DOUBLE, data56 DOUBLE, data57 DOUBLE, data58 DOUBLE, data59 DOUBLE, data60 DOUBLE, data61 DOUBLE, data62 DOUBLE, data63 DOUBLE, data64 DOUBLE, data65 DOUBLE, data66 DOUBLE, data67 DOUBLE, data68 DOUBLE, data69 DOUBLE, data70 DOUBLE, data71 DOUBLE, data72 DOUBLE, data73 DOUBLE, data74 DOUBLE, data75 DOUBLE, data76 DOUBLE, data77 DOUBLE, data78 DOUBLE, data79 DOUBLE, data80 DOUBLE, data81 DOUBLE
);
-- fault traces: name, axis, date, time, 8 trace values
CREATE TABLE IF NOT EXISTS inverterfaultrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS infeedfaultrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64)
);
-- current traces: name, axis, date, time, 4 trace values
CREATE TABLE IF NOT EXISTS currentrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64)
);
-- customer-defined data: 8 values then 8 bits
CREATE TABLE IF NOT EXISTS userdefined (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64), data4 VARCHAR(64), data5 VARCHAR(64), data6 VARCHAR(64), data7 VARCHAR(64), data8 VARCHAR(64), data9 VARCHAR(64), data10 VARCHAR(64), data11 VARCHAR(64), data12 VARCHAR(64), data13 VARCHAR(64), data14 VARCHAR(64), data15 VARCHAR(64), data16 VARCHAR(64)
);
-- per day and month table (data3 0..7 as the web's readDatesFromYM numbers them), kept by MySQL's writers: first Id (data1) and last Id (data2)
CREATE TABLE IF NOT EXISTS datelist (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  日期 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64)
);

-- Tables only the web back end reads and writes.
CREATE TABLE IF NOT EXISTS faultsolution (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备类型 VARCHAR(64), 故障报警代码 VARCHAR(64), 故障报警描述 TEXT, 故障报警原因 TEXT, 故障报警解决措施 TEXT, 找答案链接 TEXT, 备件建议 TEXT
);
CREATE TABLE IF NOT EXISTS faultsolution_en (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备类型 VARCHAR(64), 故障报警代码 VARCHAR(64), 故障报警描述 TEXT, 故障报警原因 TEXT, 故障报警解决措施 TEXT, 找答案链接 TEXT, 备件建议 TEXT
);
-- written by AlarmInfor in this column order
CREATE TABLE IF NOT EXISTS maintenancerecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(64), 时间 VARCHAR(64), 故障报警代码 VARCHAR(64), 故障报警描述 TEXT, 故障报警原因 TEXT, 故障报警解决措施 TEXT, 找答案链接 TEXT, 故障报警最终原因 TEXT, 整改措施 TEXT, 整改结果 TEXT, 整改完成日期 VARCHAR(64), 处理工程师 VARCHAR(64), 处理工程师联系方式 VARCHAR(64), 故障记录Id VARCHAR(64)
);

-- protocolpost rows, once: one a value of each uploaded table (see protocolpost above), switched off, named as the column
INSERT INTO protocolpost (recordname, devicetype, variablename, variabletype, isactive)
SELECT c.COLUMN_NAME, c.TABLE_NAME, c.COLUMN_NAME, g.t, '0' FROM information_schema.COLUMNS c
  JOIN (SELECT 1 n, 'datarecord' tb, 'KPI' t, 4 k UNION ALL SELECT 2, 'realdata', 'MOMO', 5 UNION ALL SELECT 3, 'realdata_alm', 'ALM', 5
        UNION ALL SELECT 4, 'realdata_blm', 'BLM', 5 UNION ALL SELECT 5, 'realdata_slm', 'SLM', 5) g ON c.TABLE_NAME = g.tb
WHERE c.TABLE_SCHEMA = 'inverteredge_v4_0_1' AND c.ORDINAL_POSITION > g.k AND NOT EXISTS (SELECT 1 FROM protocolpost)
ORDER BY g.n, c.ORDINAL_POSITION;
