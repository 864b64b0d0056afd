-- A curriculum database, named by curricula.database in index.db.
-- subject_ids is the grade's comma-separated list of subject ids.
CREATE TABLE grades (id INTEGER PRIMARY KEY, name TEXT NOT NULL, subject_ids TEXT NOT NULL DEFAULT '');
CREATE TABLE subjects (id INTEGER PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE standards (id INTEGER PRIMARY KEY, subject_id INTEGER NOT NULL REFERENCES subjects (id), grade_id INTEGER NOT NULL REFERENCES grades (id), code TEXT NOT NULL, description TEXT NOT NULL);
