-- MsgConnect.mdb: the messages of RallaDex, one row per message id, one column per language.
-- Off Windows the build makes the SQLite file MsgConnect.mdb from this script (stubs/OleDb).
CREATE TABLE TbMsg (
    IdMessaggio INTEGER PRIMARY KEY,
    Italiano TEXT NOT NULL,
    Inglese TEXT NOT NULL
);
INSERT INTO TbMsg (IdMessaggio, Italiano, Inglese) VALUES
 (10, 'Indietro', 'Back'),
 (509, 'Accesso al cloud non riuscito: controllare nome utente e password.', 'Cloud login failed: check the user name and password.'),
 (10000, 'Eliminare la cartella e tutto il suo contenuto?', 'Delete the folder and everything in it?'),
 (10001, 'Eliminare il file?', 'Delete the file?');
