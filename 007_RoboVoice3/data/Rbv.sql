-- Rbv.zenlelix: RoboVoice3's phrase database, the template that ships with the program. Each list
-- holds one row per item of the largest panel model, in IdRecord order (the code takes the rows
-- by position); NomeFile names the item's .csw file, TestoProg is the text to speak (filled from
-- the panel's programming), Testo describes the item. Sistema is spoken from Testo.
-- Off Windows the build makes the SQLite file Rbv.zenlelix from this script (stubs/OleDb).
CREATE TABLE InitTable (IdRecord INTEGER PRIMARY KEY, InitText TEXT NOT NULL UNIQUE, InitVal TEXT);
INSERT INTO InitTable (InitText, InitVal) VALUES ('TipoCentrale', '2');

CREATE TABLE Canali (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT, Tipo INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Linee (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT);
CREATE TABLE Utenti (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT);
CREATE TABLE Gruppi (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT);
CREATE TABLE Espansioni (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT);
CREATE TABLE Sirene (IdRecord INTEGER PRIMARY KEY, NumProg INTEGER NOT NULL, Testo TEXT NOT NULL, NomeFile TEXT NOT NULL, TestoProg TEXT, Wlink BOOLEAN NOT NULL);
CREATE TABLE Vocaboli (IdRecord INTEGER PRIMARY KEY, NomeFile TEXT NOT NULL, Italiano TEXT NOT NULL);
CREATE TABLE Sistema (IdRecord INTEGER PRIMARY KEY, NomeFile TEXT NOT NULL, Testo TEXT NOT NULL, TestoProg TEXT, Italiano TEXT NOT NULL);

-- 80 channels, 16 lines, 32 users, 8 groups, 8 I-plus expansions, 8 RS-485 and 16 Wlink sirens.
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 80)
INSERT INTO Canali (NumProg, Testo, NomeFile) SELECT i, 'Canale ' || i, printf('CAN%02d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 16)
INSERT INTO Linee (NumProg, Testo, NomeFile) SELECT i, 'Linea ' || i, printf('LIN%02d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 32)
INSERT INTO Utenti (NumProg, Testo, NomeFile) SELECT i, 'Utente ' || i, printf('UTE%02d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Gruppi (NumProg, Testo, NomeFile) SELECT i, 'Gruppo ' || i, printf('GRU%02d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Espansioni (NumProg, Testo, NomeFile) SELECT i, 'Espansione ' || i, printf('ESP%02d', i) FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO Sirene (NumProg, Testo, NomeFile, Wlink) SELECT i, 'Sirena ' || i, printf('SIR%02d', i), FALSE FROM n;
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 16)
INSERT INTO Sirene (NumProg, Testo, NomeFile, Wlink) SELECT i, 'Sirena Wlink ' || i, printf('SIW%02d', i), TRUE FROM n;

INSERT INTO Vocaboli (NomeFile, Italiano) VALUES
 ('VOC01', 'allarme'), ('VOC02', 'inserito'), ('VOC03', 'disinserito'), ('VOC04', 'linea'),
 ('VOC05', 'canale'), ('VOC06', 'utente'), ('VOC07', 'gruppo'), ('VOC08', 'sirena'),
 ('VOC09', 'espansione'), ('VOC10', 'sabotaggio'), ('VOC11', 'guasto'), ('VOC12', 'batteria bassa'),
 ('VOC13', 'mancanza rete'), ('VOC14', 'ripristino'), ('VOC15', 'codice errato'), ('VOC16', 'premere');

INSERT INTO Sistema (NomeFile, Testo, Italiano) VALUES
 ('SIS01', 'Installatore', 'Nome dell''installatore'),
 ('SIS02', 'Impianto', 'Nome dell''impianto'),
 ('SIS03', 'Messaggio di allarme', 'Testo base degli SMS'),
 ('SIS04', 'Impianto inserito', 'Conferma di inserimento'),
 ('SIS05', 'Impianto disinserito', 'Conferma di disinserimento'),
 ('SIS06', 'Allarme in corso', 'Chiamata di allarme'),
 ('SIS07', 'Premere uno per confermare', 'Richiesta di conferma');
