-- index.db: the standards index.
CREATE TABLE version (version TEXT NOT NULL);
CREATE TABLE countries (id INTEGER PRIMARY KEY, code TEXT NOT NULL UNIQUE, name TEXT NOT NULL);
CREATE TABLE authorities (id INTEGER PRIMARY KEY, country_id INTEGER NOT NULL REFERENCES countries (id), name TEXT NOT NULL);
-- database is the file name of the curriculum's database.
CREATE TABLE curricula (id INTEGER PRIMARY KEY, authority_id INTEGER NOT NULL REFERENCES authorities (id), name TEXT NOT NULL, database TEXT NOT NULL);
