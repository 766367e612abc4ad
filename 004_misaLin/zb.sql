-- Schema of zb.sqlite (the sqlite_pfad database of 004_misaLin, read by 003_alviRen too).
CREATE TABLE IF NOT EXISTS empfaenger (id INTEGER PRIMARY KEY AUTOINCREMENT, mail TEXT NOT NULL, betreff TEXT DEFAULT '', inhalt TEXT DEFAULT '');
