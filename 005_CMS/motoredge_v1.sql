-- Schema of database motoredge_v1 (CMS, its analysis 001 and the web back end), plainest working form.
-- Monthly tables are made by the code with CREATE TABLE <base>yyyy_MM LIKE <base>
-- (realdata, processdata, message; the spectrum tables acceleration_/envelope_/velocity_channel1..4
-- are all made LIKE acceleration_channel). Rows are inserted by position: every column but Id, in order.
CREATE DATABASE IF NOT EXISTS motoredge_v1 DEFAULT CHARACTER SET utf8mb4;
USE motoredge_v1;

-- read by position: [1] 产线名称 [2] 设备名称 [3] 模块IP [6] [8] [10] [12] channel 1..4 names (blank: no channel)
CREATE TABLE IF NOT EXISTS asset (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 模块IP VARCHAR(64), 模块名称 VARCHAR(64), 模块型号 VARCHAR(64),
  通道1名称 VARCHAR(64), 通道1传感器 VARCHAR(64), 通道2名称 VARCHAR(64), 通道2传感器 VARCHAR(64),
  通道3名称 VARCHAR(64), 通道3传感器 VARCHAR(64), 通道4名称 VARCHAR(64), 通道4传感器 VARCHAR(64),
  机械类型 VARCHAR(64)
);

-- RealThread: DKW, aRMS, vRMS, aPeak per channel (-1 for a channel not configured)
CREATE TABLE IF NOT EXISTS realdata (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  轴承指标Channel1 FLOAT, 振动加速度Channel1 FLOAT, 振动速度Channel1 FLOAT, 振动加速度峰值Channel1 FLOAT,
  轴承指标Channel2 FLOAT, 振动加速度Channel2 FLOAT, 振动速度Channel2 FLOAT, 振动加速度峰值Channel2 FLOAT,
  轴承指标Channel3 FLOAT, 振动加速度Channel3 FLOAT, 振动速度Channel3 FLOAT, 振动加速度峰值Channel3 FLOAT,
  轴承指标Channel4 FLOAT, 振动加速度Channel4 FLOAT, 振动速度Channel4 FLOAT, 振动加速度峰值Channel4 FLOAT,
  机械类型 VARCHAR(64)
);

-- per day of the realdata month tables (data3 '0'), kept by CMS's MySQL writer: first Id (data1) and last Id (data2)
CREATE TABLE IF NOT EXISTS datelist (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  日期 VARCHAR(64), data1 VARCHAR(64), data2 VARCHAR(64), data3 VARCHAR(64)
);

-- ProcessThread: speed, messages, per channel DKW/aRMS/vRMS x (Monitoring Status, Alarm Level, Warning Level, Quality),
-- then per channel the three spectra statuses; 67 values
CREATE TABLE IF NOT EXISTS processdata (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  当前速度 FLOAT, 信息 TEXT,
  DKW状态Channel1 VARCHAR(16), DKW报警等级Channel1 VARCHAR(16), DKW警告等级Channel1 VARCHAR(16), DKW质量Channel1 VARCHAR(16), aRMS状态Channel1 VARCHAR(16), aRMS报警等级Channel1 VARCHAR(16), aRMS警告等级Channel1 VARCHAR(16), aRMS质量Channel1 VARCHAR(16), vRMS状态Channel1 VARCHAR(16), vRMS报警等级Channel1 VARCHAR(16), vRMS警告等级Channel1 VARCHAR(16), vRMS质量Channel1 VARCHAR(16),
  DKW状态Channel2 VARCHAR(16), DKW报警等级Channel2 VARCHAR(16), DKW警告等级Channel2 VARCHAR(16), DKW质量Channel2 VARCHAR(16), aRMS状态Channel2 VARCHAR(16), aRMS报警等级Channel2 VARCHAR(16), aRMS警告等级Channel2 VARCHAR(16), aRMS质量Channel2 VARCHAR(16), vRMS状态Channel2 VARCHAR(16), vRMS报警等级Channel2 VARCHAR(16), vRMS警告等级Channel2 VARCHAR(16), vRMS质量Channel2 VARCHAR(16),
  DKW状态Channel3 VARCHAR(16), DKW报警等级Channel3 VARCHAR(16), DKW警告等级Channel3 VARCHAR(16), DKW质量Channel3 VARCHAR(16), aRMS状态Channel3 VARCHAR(16), aRMS报警等级Channel3 VARCHAR(16), aRMS警告等级Channel3 VARCHAR(16), aRMS质量Channel3 VARCHAR(16), vRMS状态Channel3 VARCHAR(16), vRMS报警等级Channel3 VARCHAR(16), vRMS警告等级Channel3 VARCHAR(16), vRMS质量Channel3 VARCHAR(16),
  DKW状态Channel4 VARCHAR(16), DKW报警等级Channel4 VARCHAR(16), DKW警告等级Channel4 VARCHAR(16), DKW质量Channel4 VARCHAR(16), aRMS状态Channel4 VARCHAR(16), aRMS报警等级Channel4 VARCHAR(16), aRMS警告等级Channel4 VARCHAR(16), aRMS质量Channel4 VARCHAR(16), vRMS状态Channel4 VARCHAR(16), vRMS报警等级Channel4 VARCHAR(16), vRMS警告等级Channel4 VARCHAR(16), vRMS质量Channel4 VARCHAR(16),
  加速度频谱状态Channel1 VARCHAR(16), 包络频谱状态Channel1 VARCHAR(16), 速度频谱状态Channel1 VARCHAR(16),
  加速度频谱状态Channel2 VARCHAR(16), 包络频谱状态Channel2 VARCHAR(16), 速度频谱状态Channel2 VARCHAR(16),
  加速度频谱状态Channel3 VARCHAR(16), 包络频谱状态Channel3 VARCHAR(16), 速度频谱状态Channel3 VARCHAR(16),
  加速度频谱状态Channel4 VARCHAR(16), 包络频谱状态Channel4 VARCHAR(16), 速度频谱状态Channel4 VARCHAR(16),
  机械类型 VARCHAR(64)
);

-- RealThread: one row per module message (tab separated: date, time, type, text); message holds the latest only
CREATE TABLE IF NOT EXISTS message (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  信息日期 VARCHAR(10), 信息时间 VARCHAR(32), 信息类型 VARCHAR(32), 信息内容 VARCHAR(512),
  机械类型 VARCHAR(64)
);

-- Paint: one row per spectrum line (X frequency, Y amplitude, as the web reads them); 编号 0 = 12-hour snapshot, 1 = warning, 2 = fault
CREATE TABLE IF NOT EXISTS acceleration_channel (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  X FLOAT, Y FLOAT, 编号 INT, 故障次数 INT,
  机械类型 VARCHAR(64)
);

-- spectrum requests: [1] 产线名称 [2] 设备名称 [5] type (e.g. aRMS警告) [6] channel; deleted by Id once recorded
CREATE TABLE IF NOT EXISTS spetrigger (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32),
  事件类型 VARCHAR(64), 通道号 VARCHAR(8), 状态 VARCHAR(8)
);

-- 001: daily max, min, average per channel; [3] 日期
CREATE TABLE IF NOT EXISTS realdatacalcu (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10),
  轴承指标最大值Channel1 FLOAT, 轴承指标最小值Channel1 FLOAT, 轴承指标平均值Channel1 FLOAT, 振动加速度最大值Channel1 FLOAT, 振动加速度最小值Channel1 FLOAT, 振动加速度平均值Channel1 FLOAT, 振动速度最大值Channel1 FLOAT, 振动速度最小值Channel1 FLOAT, 振动速度平均值Channel1 FLOAT, 振动加速度峰值最大值Channel1 FLOAT, 振动加速度峰值最小值Channel1 FLOAT, 振动加速度峰值平均值Channel1 FLOAT,
  轴承指标最大值Channel2 FLOAT, 轴承指标最小值Channel2 FLOAT, 轴承指标平均值Channel2 FLOAT, 振动加速度最大值Channel2 FLOAT, 振动加速度最小值Channel2 FLOAT, 振动加速度平均值Channel2 FLOAT, 振动速度最大值Channel2 FLOAT, 振动速度最小值Channel2 FLOAT, 振动速度平均值Channel2 FLOAT, 振动加速度峰值最大值Channel2 FLOAT, 振动加速度峰值最小值Channel2 FLOAT, 振动加速度峰值平均值Channel2 FLOAT,
  轴承指标最大值Channel3 FLOAT, 轴承指标最小值Channel3 FLOAT, 轴承指标平均值Channel3 FLOAT, 振动加速度最大值Channel3 FLOAT, 振动加速度最小值Channel3 FLOAT, 振动加速度平均值Channel3 FLOAT, 振动速度最大值Channel3 FLOAT, 振动速度最小值Channel3 FLOAT, 振动速度平均值Channel3 FLOAT, 振动加速度峰值最大值Channel3 FLOAT, 振动加速度峰值最小值Channel3 FLOAT, 振动加速度峰值平均值Channel3 FLOAT,
  轴承指标最大值Channel4 FLOAT, 轴承指标最小值Channel4 FLOAT, 轴承指标平均值Channel4 FLOAT, 振动加速度最大值Channel4 FLOAT, 振动加速度最小值Channel4 FLOAT, 振动加速度平均值Channel4 FLOAT, 振动速度最大值Channel4 FLOAT, 振动速度最小值Channel4 FLOAT, 振动速度平均值Channel4 FLOAT, 振动加速度峰值最大值Channel4 FLOAT, 振动加速度峰值最小值Channel4 FLOAT, 振动加速度峰值平均值Channel4 FLOAT,
  机械类型 VARCHAR(64)
);

-- 001: one row per message (same columns as eventrecord in inverteredge_v4_0_1)
CREATE TABLE IF NOT EXISTS eventrecord (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  设备名称 VARCHAR(64), 变频器名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32), 事件类型 VARCHAR(255), 事件类型_en VARCHAR(255),
  故障代码 VARCHAR(32), 报警代码 VARCHAR(32), 事件等级 VARCHAR(8), 机械类型 VARCHAR(64)
);

-- 001: where message reading resumes: [1] message table [2] Id
CREATE TABLE IF NOT EXISTS messageindex (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  表名 VARCHAR(64), 起始Id INT
);

-- 001: one open (事件确认 '0') warning/fault event per line, device, type, channel; updated [3] 日期 [4] 时间 [7] onset count, [8] read as text; [9]-[12] written blank
CREATE TABLE IF NOT EXISTS eventdatacalcu (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 日期 VARCHAR(10), 时间 VARCHAR(32), 事件类型 VARCHAR(64), 通道号 VARCHAR(8),
  事件次数 INT, 事件确认 VARCHAR(8), 备注1 VARCHAR(64), 备注2 VARCHAR(64), 备注3 VARCHAR(64), 备注4 VARCHAR(64),
  机械类型 VARCHAR(64)
);

-- 001: where processdata reading resumes per line and device: [3] processdata table [4] last Id read
CREATE TABLE IF NOT EXISTS processdataindex (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  产线名称 VARCHAR(64), 设备名称 VARCHAR(64), 表名 VARCHAR(64), 起始Id INT
);

-- CMS licence: [1] encrypted serial [4] CPU IP; isvalidate and lifedays are written by the check
CREATE TABLE IF NOT EXISTS licensekey (
  id INT AUTO_INCREMENT PRIMARY KEY,
  keystring TEXT, isvalidate VARCHAR(8), lifedays VARCHAR(16), CUIP VARCHAR(64)
);

-- motor type and serial number, written by the web's configurator (updateConfig) and read by its loadDTconfig; after CMS's columns
ALTER TABLE asset ADD COLUMN IF NOT EXISTS 电机型号 VARCHAR(64), ADD COLUMN IF NOT EXISTS 电机序列号 VARCHAR(64);
