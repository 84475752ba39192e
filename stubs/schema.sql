-- Schema of the product's database, Webcafe.mdb, as the SQLite file that the Jet stand-in opens:
-- sqlite3 Webcafe.mdb < schema.sql
CREATE TABLE GenericSetup (FieldName TEXT PRIMARY KEY, FieldValue TEXT);
INSERT INTO GenericSetup (FieldName, FieldValue) VALUES ('DownloadedVersion', '');
