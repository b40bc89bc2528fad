-- Capacitor database of 002 (DC-link capacitor monitoring), read and written by 002 and the web (004).
CREATE DATABASE IF NOT EXISTS capacitor DEFAULT CHARACTER SET utf8mb4;
USE capacitor;

-- Columns 1-10: other factors; columns 11-20: ripple factor of drive 0-9 (DataCalcu reads by position).
CREATE TABLE IF NOT EXISTS factor (
  idfactor INT NOT NULL PRIMARY KEY,
  factor1 DOUBLE DEFAULT 1, factor2 DOUBLE DEFAULT 1, factor3 DOUBLE DEFAULT 1, factor4 DOUBLE DEFAULT 1, factor5 DOUBLE DEFAULT 1,
  factor6 DOUBLE DEFAULT 1, factor7 DOUBLE DEFAULT 1, factor8 DOUBLE DEFAULT 1, factor9 DOUBLE DEFAULT 1, factor10 DOUBLE DEFAULT 1,
  ripple_factor_cu0 DOUBLE DEFAULT 1, ripple_factor_cu1 DOUBLE DEFAULT 1, ripple_factor_cu2 DOUBLE DEFAULT 1, ripple_factor_cu3 DOUBLE DEFAULT 1,
  ripple_factor_cu4 DOUBLE DEFAULT 1, ripple_factor_cu5 DOUBLE DEFAULT 1, ripple_factor_cu6 DOUBLE DEFAULT 1, ripple_factor_cu7 DOUBLE DEFAULT 1,
  ripple_factor_cu8 DOUBLE DEFAULT 1, ripple_factor_cu9 DOUBLE DEFAULT 1
);
INSERT IGNORE INTO factor (idfactor) VALUES (1);

-- Capacitor configuration per drive (number 1-10 is drive 0-9), written by the web's configurator.
CREATE TABLE IF NOT EXISTS asset (
  number INT NOT NULL PRIMARY KEY,
  ip_address VARCHAR(45) DEFAULT '', bus_number VARCHAR(45) DEFAULT '0', device_name VARCHAR(100) DEFAULT '',
  cu_name VARCHAR(100) DEFAULT '', rect_name VARCHAR(100) DEFAULT '', device_12 VARCHAR(45) DEFAULT '',
  axis0_name VARCHAR(100) DEFAULT '', axis1_name VARCHAR(100) DEFAULT '', axis2_name VARCHAR(100) DEFAULT '',
  axis3_name VARCHAR(100) DEFAULT '', axis4_name VARCHAR(100) DEFAULT '', axis5_name VARCHAR(100) DEFAULT ''
);
INSERT IGNORE INTO asset (number) VALUES (1),(2),(3),(4),(5),(6),(7),(8),(9),(10);

-- Drive IPs; ip_control '1' tells the capacitor thread to reload them.
CREATE TABLE IF NOT EXISTS ip_address (
  ip_addresscol VARCHAR(45) NOT NULL PRIMARY KEY, ip_control VARCHAR(45) DEFAULT '0',
  ip_cu0 VARCHAR(45) DEFAULT '', ip_cu1 VARCHAR(45) DEFAULT '', ip_cu2 VARCHAR(45) DEFAULT '', ip_cu3 VARCHAR(45) DEFAULT '',
  ip_cu4 VARCHAR(45) DEFAULT '', ip_cu5 VARCHAR(45) DEFAULT '', ip_cu6 VARCHAR(45) DEFAULT '', ip_cu7 VARCHAR(45) DEFAULT '',
  ip_cu8 VARCHAR(45) DEFAULT '', ip_cu9 VARCHAR(45) DEFAULT ''
);
INSERT IGNORE INTO ip_address (ip_addresscol) VALUES ('1');

-- Suggestions per KPI result (K1-K4), Chinese and English.
CREATE TABLE IF NOT EXISTS indicator (indicator_num VARCHAR(10), indicator_result VARCHAR(45), suggestion TEXT);
CREATE TABLE IF NOT EXISTS indicator_en (indicator_num VARCHAR(10), indicator_result VARCHAR(45), suggestion TEXT);

-- Run hours per drive and axis (row 1), written once a day by the capacitor thread.
CREATE TABLE IF NOT EXISTS run_time_info (record_num INT NOT NULL PRIMARY KEY);
INSERT IGNORE INTO run_time_info (record_num) VALUES (1);

DELIMITER //
CREATE PROCEDURE IF NOT EXISTS make_tables()
BEGIN
  DECLARE c INT DEFAULT 0;
  DECLARE a INT;
  WHILE c < 10 DO
    -- RC record per drive: line voltage, 63.2 % and 86.3 % marks, times to them (rc_time1 is scored).
    SET @s = CONCAT('CREATE TABLE IF NOT EXISTS rc_info_', c, ' (record_num INT AUTO_INCREMENT PRIMARY KEY, ',
      'line_voltage DOUBLE, voltage_632 DOUBLE, voltage_863 DOUBLE, rc_time1 DOUBLE, rc_time2 DOUBLE, date_info VARCHAR(20))');
    PREPARE st FROM @s; EXECUTE st; DEALLOCATE PREPARE st;
    SET a = 0;
    WHILE a < 6 DO
      SET @s = CONCAT('ALTER TABLE run_time_info ADD COLUMN IF NOT EXISTS run_time_cu', c, '_axis', a, ' DOUBLE DEFAULT 0');
      PREPARE st FROM @s; EXECUTE st; DEALLOCATE PREPARE st;
      -- Daily peak power unit temperature (r0037[0]) per axis.
      SET @s = CONCAT('CREATE TABLE IF NOT EXISTS run_data_cu', c, '_axis', a, ' (record_num INT AUTO_INCREMENT PRIMARY KEY, ',
        'r370_max DOUBLE, date_info VARCHAR(20))');
      PREPARE st FROM @s; EXECUTE st; DEALLOCATE PREPARE st;
      -- Daily scores in percent (sum_score in points of 100); row 1 of 100s caps the first scores.
      SET @s = CONCAT('CREATE TABLE IF NOT EXISTS score_info_cu', c, '_axis', a, ' (record_num INT AUTO_INCREMENT PRIMARY KEY, ',
        'rc_score DOUBLE, temp_score DOUBLE, ripple_score DOUBLE, sum_score DOUBLE, date_info VARCHAR(20))');
      PREPARE st FROM @s; EXECUTE st; DEALLOCATE PREPARE st;
      SET @s = CONCAT('INSERT IGNORE INTO score_info_cu', c, '_axis', a, ' VALUES (1, 100, 100, 100, 100, '''')');
      PREPARE st FROM @s; EXECUTE st; DEALLOCATE PREPARE st;
      SET a = a + 1;
    END WHILE;
    SET c = c + 1;
  END WHILE;
END //
DELIMITER ;
CALL make_tables();
DROP PROCEDURE make_tables;
