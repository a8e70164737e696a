# Makes the SQLite file that the OleDb stand-in opens, from a checked-in schema-and-rows script:
# python3 makedb.py <script.sql> <database file>
import os, sqlite3, sys
if os.path.exists(sys.argv[2]):
    os.remove(sys.argv[2])
db = sqlite3.connect(sys.argv[2])
with open(sys.argv[1], encoding="utf-8") as f:
    db.executescript(f.read())
db.commit()
db.close()
