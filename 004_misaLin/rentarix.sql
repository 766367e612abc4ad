-- Schema of rentarix.sqlite (004_misaLin's mail store in its working folder; 001_rentarixUserVersion reads it as server_path\rentarix.sqlite).
CREATE TABLE IF NOT EXISTS eml (id INTEGER PRIMARY KEY AUTOINCREMENT, betreff TEXT, von TEXT, an TEXT, datum TEXT, maildate TEXT, gelesen INTEGER DEFAULT 0);
