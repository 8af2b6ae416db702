-- The database and the login the sample config (config/configure.xml) uses on the local MariaDB
CREATE DATABASE IF NOT EXISTS welravik;
CREATE USER IF NOT EXISTS 'welravik'@'127.0.0.1' IDENTIFIED BY 'welravik';
CREATE USER IF NOT EXISTS 'welravik'@'localhost' IDENTIFIED BY 'welravik';
GRANT ALL PRIVILEGES ON welravik.* TO 'welravik'@'127.0.0.1';
GRANT ALL PRIVILEGES ON welravik.* TO 'welravik'@'localhost';
