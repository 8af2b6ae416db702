-- MySql.Data 6.9.12 (the connector the code uses) reads every SHOW COLLATION id as an int when it opens a
-- connection; MariaDB 10.10+ lists its uca1400 collations with a NULL id, which makes every Open() throw.
-- NO_NULL_COLLATION_IDS is MariaDB's switch for such connectors (set for the running server, every start).
SET GLOBAL old_mode = CONCAT_WS(',', NULLIF(@@global.old_mode, ''), 'NO_NULL_COLLATION_IDS');
