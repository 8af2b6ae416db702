-- Tables that DbStorageService ("db-storage") writes in the sample config (config/configure.xml).
-- MySqlProvider inserts `date` plus the configured columns and adds a missing column itself
-- (ALTER TABLE ... ADD), but it never creates a table: each <table name=".."> must exist.
CREATE TABLE IF NOT EXISTS `climate` (
	`id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	`date` DATETIME NOT NULL,
	`temperature` FLOAT NULL,
	`humidity` FLOAT NULL,
	`light` FLOAT NULL
);

-- <logger table="log" level=".."/>: one row per log message at or above the level (DbLogger).
CREATE TABLE IF NOT EXISTS `log` (
	`id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	`date` DATETIME NOT NULL,
	`thread_id` INT NULL,
	`from` VARCHAR(255) NULL,
	`level` VARCHAR(16) NULL,
	`text` TEXT NULL
);
