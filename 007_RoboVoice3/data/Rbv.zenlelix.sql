-- Rbv.zenlelix: the phrase database of RoboVoice3. One row per item the panel's voice board says;
-- NomeFile is the name of its .csw file, TestoProg the text to say (from the panel programming or
-- the user), Testo the item's own label. Rows are read in IdRecord order and each table holds at
-- least the largest count of any panel model. Off Windows the build makes the SQLite file
-- Rbv.zenlelix from this script (stubs/OleDb).
CREATE TABLE InitTable (IdRecord INTEGER PRIMARY KEY, InitText TEXT UNIQUE, InitVal TEXT);
CREATE TABLE Canali (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT, Tipo INTEGER);
CREATE TABLE Linee (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT);
CREATE TABLE Utenti (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT);
CREATE TABLE Gruppi (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT);
CREATE TABLE Espansioni (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT);
CREATE TABLE Sirene (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER, Testo TEXT, NomeFile TEXT, TestoProg TEXT, Wlink BOOLEAN);
CREATE TABLE Vocaboli (IdRecord INTEGER PRIMARY KEY, NomeFile TEXT, Italiano TEXT NOT NULL, Inglese TEXT NOT NULL);
CREATE TABLE Sistema (IdRecord INTEGER PRIMARY KEY, NomeFile TEXT, Testo TEXT, TestoProg TEXT, Italiano TEXT NOT NULL, Inglese TEXT NOT NULL);

INSERT INTO InitTable (InitText, InitVal) VALUES ('TipoCentrale', '2');

WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 80)
INSERT INTO Canali (NumProg, Testo, NomeFile, Tipo) SELECT i, 'Canale ' || i, printf('C%03d', i), 0 FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 16)
INSERT INTO Linee (NumProg, Testo, NomeFile) SELECT i, 'Linea ' || i, printf('L%03d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 32)
INSERT INTO Utenti (NumProg, Testo, NomeFile) SELECT i, 'Utente ' || i, printf('U%03d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Gruppi (NumProg, Testo, NomeFile) SELECT i, 'Gruppo ' || i, printf('G%03d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Espansioni (NumProg, Testo, NomeFile) SELECT i, 'Espansione ' || i, printf('E%03d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Sirene (NumProg, Testo, NomeFile, Wlink) SELECT i, 'Sirena ' || i, printf('R%03d', i), FALSE FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 16)
INSERT INTO Sirene (NumProg, Testo, NomeFile, Wlink) SELECT i, 'Sirena Wlink ' || i, printf('W%03d', i), TRUE FROM n;

INSERT INTO Vocaboli (NomeFile, Italiano, Inglese) VALUES
 ('V001', 'allarme', 'alarm'), ('V002', 'sistema', 'system'), ('V003', 'inserito', 'armed'),
 ('V004', 'disinserito', 'disarmed'), ('V005', 'linea', 'line'), ('V006', 'canale', 'channel'),
 ('V007', 'utente', 'user'), ('V008', 'gruppo', 'group'), ('V009', 'sirena', 'siren'),
 ('V010', 'manomissione', 'tamper'), ('V011', 'batteria bassa', 'low battery'), ('V012', 'rete assente', 'mains failure');

INSERT INTO Sistema (NomeFile, Testo, Italiano, Inglese) VALUES
 ('S001', 'Nome installatore', 'Nome installatore', 'Installer name'),
 ('S002', 'Nome sistema', 'Nome sistema', 'System name'),
 ('S003', 'Testo base SMS', 'Testo base SMS', 'SMS base text');
