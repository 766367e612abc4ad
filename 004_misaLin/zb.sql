-- Schema of zb.sqlite (the sqlite_pfad database of 004_misaLin, read by 003_alviRen too).
CREATE TABLE IF NOT EXISTS empfaenger (id INTEGER PRIMARY KEY AUTOINCREMENT, mail TEXT NOT NULL, betreff TEXT DEFAULT '', inhalt TEXT DEFAULT '');
-- The mailboxes: one IMAP client per row; postfaecher inserts (id) alone and then updates the row.
CREATE TABLE IF NOT EXISTS email (id INTEGER PRIMARY KEY, active INTEGER DEFAULT 1, partner_id INTEGER DEFAULT 0, email TEXT DEFAULT '', imap TEXT DEFAULT '', port INTEGER DEFAULT 0, user TEXT DEFAULT '', passw TEXT DEFAULT '', webserver TEXT DEFAULT '', autoResponse INTEGER DEFAULT 1);
-- The senders (active with their code, or waiting for it) and their flags.
CREATE TABLE IF NOT EXISTS whitelist (id INTEGER PRIMARY KEY AUTOINCREMENT, returnpath TEXT DEFAULT '', received TEXT DEFAULT '', mfrom TEXT DEFAULT '', code INTEGER DEFAULT 0, active INTEGER DEFAULT 0, zertifikat TEXT DEFAULT '', mdn INTEGER DEFAULT 0, ndr INTEGER DEFAULT 0, zippassw TEXT DEFAULT '', view INTEGER DEFAULT 0, datum TEXT DEFAULT '');
-- The mails in Quarantaene/ of senders not yet active.
CREATE TABLE IF NOT EXISTS mailliste (id INTEGER PRIMARY KEY AUTOINCREMENT, whitelist_id INTEGER, betreff TEXT DEFAULT '', datum TEXT DEFAULT '', mailname TEXT DEFAULT '', absender TEXT DEFAULT '', empfaenger TEXT DEFAULT '');
