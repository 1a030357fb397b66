-- Schema of the product's database, in its plainest form (SQLite through stubs/SqlServer).
CREATE TABLE PGT_Servicios (
    ID INTEGER PRIMARY KEY,
    Configuracion TEXT
);

CREATE TABLE REC_TipoRecursos (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE REC_Recursos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDTipoRecurso INTEGER NOT NULL REFERENCES REC_TipoRecursos (ID),
    IDRecursoPadre INTEGER REFERENCES REC_Recursos (ID),
    Configuracion TEXT
);

CREATE TABLE REC_Incidencias (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Fecha DATETIME NOT NULL,
    IDRecurso INTEGER REFERENCES REC_Recursos (ID),
    IDTipoIncidencia INTEGER,
    Descripcion TEXT
);
