-- Data of the stand-in for the Kactus application server, loaded into memory at each start.
CREATE TABLE users (code TEXT PRIMARY KEY, password TEXT NOT NULL, type TEXT NOT NULL);
INSERT INTO users VALUES ('ADMIN', 'kactus', 'A');
INSERT INTO users VALUES ('NOMINA', 'nomina', 'U');

CREATE TABLE programs (code TEXT PRIMARY KEY, path TEXT NOT NULL);
INSERT INTO programs VALUES ('KNmMnoat', 'C:\Kactus\Nomina\KNmMnoat.exe');
INSERT INTO programs VALUES ('KNmLiqui', 'C:\Kactus\Nomina\KNmLiqui.exe');
INSERT INTO programs VALUES ('KGeEmpre', 'C:\Kactus\General\KGeEmpre.exe');

CREATE TABLE exits (user_code TEXT, program TEXT, exit_time DATETIME);
CREATE TABLE rmt (number INTEGER PRIMARY KEY, company TEXT, data TEXT);
