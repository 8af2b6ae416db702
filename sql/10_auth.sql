-- Users, roles and permissions for the MySQL login (MySqlAuthenticator / MySqlUserManagement, LoginService).
-- user_password_hash = lowercase hex SHA-256 of UTF-8 (password + user_login). Run into the welravik database at start.
-- utf8mb4, not the client's utf8mb3, for the text the procedures return: MySql.Data 6.9 does not know utf8mb3
SET NAMES utf8mb4;

CREATE TABLE IF NOT EXISTS auth_user (
	user_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	user_login VARCHAR(64) NOT NULL UNIQUE,
	user_password_hash CHAR(64) NOT NULL,
	user_f_name VARCHAR(64) NOT NULL DEFAULT '',
	user_l_name VARCHAR(64) NOT NULL DEFAULT '',
	user_email VARCHAR(128) NOT NULL DEFAULT '',
	user_sms_phone_number VARCHAR(32) NOT NULL DEFAULT '',
	user_gender TINYINT UNSIGNED NOT NULL DEFAULT 0,
	user_image BLOB NULL,
	user_last_success_login DATETIME NULL,
	user_prelast_success_login DATETIME NULL,
	user_create_date DATETIME NOT NULL,
	user_login_failed_attempts TINYINT UNSIGNED NOT NULL DEFAULT 0,
	user_last_failed_date DATETIME NULL,
	user_disabled BOOL NOT NULL DEFAULT FALSE,
	user_visible BOOL NOT NULL DEFAULT TRUE
);

CREATE TABLE IF NOT EXISTS auth_role (
	role_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	role_name VARCHAR(64) NOT NULL UNIQUE,
	role_info VARCHAR(255) NOT NULL DEFAULT '',
	role_visible BOOL NOT NULL DEFAULT TRUE
);

CREATE TABLE IF NOT EXISTS auth_user_role_ (
	user_idf INT NOT NULL,
	role_idf INT NOT NULL,
	PRIMARY KEY (user_idf, role_idf),
	FOREIGN KEY (user_idf) REFERENCES auth_user (user_id) ON DELETE CASCADE,
	FOREIGN KEY (role_idf) REFERENCES auth_role (role_id) ON DELETE CASCADE
);

-- what a role may do: a permission on a resource, e.g. ('server', 'login')
CREATE TABLE IF NOT EXISTS auth_role_permission (
	role_idf INT NOT NULL,
	resource VARCHAR(64) NOT NULL,
	permission VARCHAR(64) NOT NULL,
	PRIMARY KEY (role_idf, resource, permission),
	FOREIGN KEY (role_idf) REFERENCES auth_role (role_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS auth_group (
	group_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	group_name VARCHAR(64) NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS auth_user_group_ (
	user_idf INT NOT NULL,
	group_idf INT NOT NULL,
	PRIMARY KEY (user_idf, group_idf),
	FOREIGN KEY (user_idf) REFERENCES auth_user (user_id) ON DELETE CASCADE,
	FOREIGN KEY (group_idf) REFERENCES auth_group (group_id) ON DELETE CASCADE
);

-- the server asks for ('server', 'login') and ('server', 'shutdown')
INSERT IGNORE INTO auth_role (role_name, role_info) VALUES
	('admin', 'Logs in to the server and shuts it down'),
	('operator', 'Logs in to the server');
INSERT IGNORE INTO auth_role_permission (role_idf, resource, permission)
	SELECT role_id, 'server', 'login' FROM auth_role WHERE role_name IN ('admin', 'operator')
	UNION SELECT role_id, 'server', 'shutdown' FROM auth_role WHERE role_name = 'admin';

DELIMITER //

DROP PROCEDURE IF EXISTS Auth_User_SelectPermissions //
CREATE PROCEDURE Auth_User_SelectPermissions(IN userId INT)
BEGIN
	SELECT DISTINCT p.resource, p.permission
		FROM auth_user_role_ ur JOIN auth_role_permission p ON p.role_idf = ur.role_idf
		WHERE ur.user_idf = userId;
END //

-- 1: accountExists, verified, verified_tag, varified_message, uFailedAttempts;
-- when verified also 2: the user row, 3: resource/permission, 4: groupid/name, 5: roleid/name
DROP PROCEDURE IF EXISTS Auth_User_Verify //
CREATE PROCEDURE Auth_User_Verify(IN userName VARCHAR(64), IN passHash CHAR(64))
BEGIN
	DECLARE uId INT DEFAULT (SELECT user_id FROM auth_user WHERE user_login = userName);
	DECLARE vVerified BOOL DEFAULT FALSE;
	DECLARE vTag VARCHAR(32);
	DECLARE vMessage VARCHAR(255);

	IF uId IS NULL THEN
		SET vTag = 'UNKNOWN_USER', vMessage = 'Unknown user';
	ELSEIF (SELECT user_disabled FROM auth_user WHERE user_id = uId) THEN
		SET vTag = 'DISABLED', vMessage = 'The account is disabled';
	ELSEIF (SELECT user_password_hash FROM auth_user WHERE user_id = uId) <> passHash THEN
		SET vTag = 'WRONG_PASSWORD', vMessage = 'Wrong password';
		UPDATE auth_user SET user_login_failed_attempts = LEAST(user_login_failed_attempts + 1, 255),
			user_last_failed_date = NOW() WHERE user_id = uId;
	ELSE
		SET vVerified = TRUE, vTag = 'OK', vMessage = 'Login successful';
		UPDATE auth_user SET user_prelast_success_login = user_last_success_login, user_last_success_login = NOW(),
			user_login_failed_attempts = 0 WHERE user_id = uId;
	END IF;

	SELECT uId IS NOT NULL AS accountExists, vVerified AS verified, vTag AS verified_tag, vMessage AS varified_message,
		(SELECT user_login_failed_attempts FROM auth_user WHERE user_id = uId) AS uFailedAttempts;

	IF vVerified THEN
		SELECT user_id, user_login userlogin, user_email email, user_gender gender, user_sms_phone_number phone,
			user_f_name fname, user_l_name lname, user_image image, user_last_success_login lsldate,
			user_prelast_success_login plsldate, user_create_date creationdate, user_login_failed_attempts lfattempts,
			user_last_failed_date lfdate, user_disabled disabled, user_visible visible
			FROM auth_user WHERE user_id = uId;
		CALL Auth_User_SelectPermissions(uId);
		SELECT g.group_id AS groupid, g.group_name AS name
			FROM auth_user_group_ ug JOIN auth_group g ON g.group_id = ug.group_idf WHERE ug.user_idf = uId;
		SELECT r.role_id AS roleid, r.role_name AS name
			FROM auth_user_role_ ur JOIN auth_role r ON r.role_id = ur.role_idf WHERE ur.user_idf = uId;
	END IF;
END //

-- change_flag, change_tag, change_message
DROP PROCEDURE IF EXISTS Auth_User_SetPassword2 //
CREATE PROCEDURE Auth_User_SetPassword2(IN userId INT, IN newPassHash CHAR(64))
BEGIN
	IF EXISTS (SELECT 1 FROM auth_user WHERE user_id = userId) THEN
		UPDATE auth_user SET user_password_hash = newPassHash WHERE user_id = userId;
		SELECT TRUE AS change_flag, 'OK' AS change_tag, 'Password set' AS change_message;
	ELSE
		SELECT FALSE AS change_flag, 'UNKNOWN_USER' AS change_tag, 'Unknown user' AS change_message;
	END IF;
END //

DROP PROCEDURE IF EXISTS Auth_User_ChangePassword //
CREATE PROCEDURE Auth_User_ChangePassword(IN userId INT, IN oldPassHash CHAR(64), IN newPassHash CHAR(64))
BEGIN
	IF EXISTS (SELECT 1 FROM auth_user WHERE user_id = userId AND user_password_hash = oldPassHash) THEN
		UPDATE auth_user SET user_password_hash = newPassHash WHERE user_id = userId;
		SELECT TRUE AS change_flag, 'OK' AS change_tag, 'Password changed' AS change_message;
	ELSE
		SELECT FALSE AS change_flag, 'WRONG_PASSWORD' AS change_tag, 'Wrong user or old password' AS change_message;
	END IF;
END //

DELIMITER ;
