CREATE TABLE IF NOT EXISTS customs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    firstname TEXT,
    lastname TEXT,
    username TEXT,
    password TEXT,
    picture TEXT,
    room INTEGER NOT NULL DEFAULT 0
);
