-- Schema of the product's database, in its plainest form (SQLite through stubs/SqlServer).
CREATE TABLE PGT_Servicios (
    ID INTEGER NOT NULL,
    Tipo INTEGER NOT NULL DEFAULT 0,
    Configuracion TEXT,
    PRIMARY KEY (ID, Tipo)
);

CREATE TABLE REC_TipoRecursos (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    IDImagen INTEGER
);

CREATE TABLE REC_Recursos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDTipoRecurso INTEGER NOT NULL REFERENCES REC_TipoRecursos (ID),
    IDRecursoPadre INTEGER REFERENCES REC_Recursos (ID),
    Configuracion TEXT,
    NSerie TEXT,
    Descripcion TEXT,
    IDZona INTEGER REFERENCES PLA_Zonas (ID),
    IDPersona INTEGER REFERENCES PAC_Personas (ID),
    IDTipoEstadoRecurso INTEGER
);

CREATE TABLE REC_Incidencias (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Fecha DATETIME NOT NULL,
    IDRecurso INTEGER REFERENCES REC_Recursos (ID),
    IDTipoIncidencia INTEGER,
    Descripcion TEXT,
    FechaFinalizacion DATETIME
);

-- Notices (parts 016, 040...): live while Vivo, history after.
CREATE TABLE SBA_Avisos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Vivo BIT NOT NULL DEFAULT 0,
    FechaCreacion DATETIME NOT NULL,
    IDTipoAviso INTEGER NOT NULL DEFAULT 0,
    IDTipoAsignacion INTEGER NOT NULL DEFAULT 0,
    IDTipoOrigen INTEGER,
    IDOrigen INTEGER,
    IDTipoReferencia INTEGER,
    IDReferencia INTEGER,
    IDZona INTEGER,
    FechaFinalizacion DATETIME,
    Texto TEXT,
    TextoExtra TEXT,
    HoraFinEsperada DATETIME,
    Prioridad INTEGER NOT NULL DEFAULT 0,
    Destinos TEXT,
    Programacion TEXT,
    DatosXml TEXT,
    IDTipoMotivoAccion INTEGER,
    UUIDInterno TEXT,
    IDPersona_Alarma INTEGER,
    IDPersona_Atencion INTEGER,
    IDZona_Alarma INTEGER,
    IDZona_Atencion INTEGER
);

CREATE TABLE ACC_Accesos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Fecha DATETIME NOT NULL
);

CREATE TABLE VIS_Visitas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    FechaFin DATETIME
);

CREATE TABLE VIS_VisitaPersonas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDVisita INTEGER NOT NULL REFERENCES VIS_Visitas (ID)
);

CREATE TABLE PAC_Imagens (
    ID INTEGER PRIMARY KEY AUTOINCREMENT
);

-- Contractors' portal (part 019): companies, their entities, document types, uploaded documents, portal users.
CREATE TABLE CTT_Empresas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDTrabajador INTEGER REFERENCES TRA_Trabajador (IDPersona)
);

CREATE TABLE CTT_Entidades (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Tipo INTEGER NOT NULL,
    Nombre TEXT,
    IDEmpresa INTEGER NOT NULL REFERENCES CTT_Empresas (ID),
    Activa BIT NOT NULL DEFAULT 1
);

CREATE TABLE CTT_TipoDocumentos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    Avisar BIT,
    DiasAntelacion INTEGER
);

CREATE TABLE CTT_Errores (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE CTT_Imagens (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDEntidad INTEGER REFERENCES CTT_Entidades (ID),
    IDTipoDoc INTEGER REFERENCES CTT_TipoDocumentos (ID),
    IDEstado INTEGER,
    IDImagen INTEGER REFERENCES PAC_Imagens (ID),
    FechaSubida DATETIME,
    FechaInicio DATETIME,
    FechaFin DATETIME,
    Observaciones TEXT,
    Orden INTEGER,
    Vigente BIT,
    Error INTEGER NOT NULL DEFAULT 0,
    NotifError BIT DEFAULT 0,
    NotifRehusado BIT DEFAULT 0,
    NotifCaduca BIT DEFAULT 0
);

CREATE VIEW VCTT_DocsEntidadActivas AS
SELECT i.ID AS IDImagen, e.ID AS IDEntidad, e.Tipo AS Tipo, e.Nombre AS NombreEntidad, e.IDEmpresa AS IDEmpresa,
       i.IDTipoDoc AS IDTipoDoc, t.Nombre AS NombreDoc, i.IDEstado AS IDEstado, i.Error AS Error,
       i.FechaInicio AS FechaInicio, i.FechaFin AS FechaFin, i.Orden AS Orden, i.Vigente AS Vigente
FROM CTT_Imagens i JOIN CTT_Entidades e ON e.ID = i.IDEntidad JOIN CTT_TipoDocumentos t ON t.ID = i.IDTipoDoc
WHERE e.Activa = 1;

CREATE VIEW VCTT_DocsActualesEntidadActivas AS
SELECT d.IDImagen AS IDImagen, d.IDEntidad AS IDEntidad, d.Tipo AS Tipo, d.NombreEntidad AS NombreEntidad,
       d.IDEmpresa AS IDEmpresa, d.IDTipoDoc AS IDTipoDoc, d.NombreDoc AS NombreDoc, d.Error AS Error, r.Nombre AS Nombre,
       d.FechaFin AS FechaFin, t.Avisar AS Avisar, t.DiasAntelacion AS DiasAntelacion
FROM VCTT_DocsEntidadActivas d JOIN CTT_TipoDocumentos t ON t.ID = d.IDTipoDoc LEFT JOIN CTT_Errores r ON r.ID = d.Error
WHERE d.Vigente = 1;

CREATE TABLE AspNetUsers (
    Id TEXT PRIMARY KEY,
    Email TEXT
);

CREATE TABLE AspNetUserEmpresas (
    ApplicationUser_Id TEXT NOT NULL REFERENCES AspNetUsers (Id),
    IdEmpresa INTEGER NOT NULL REFERENCES CTT_Empresas (ID)
);

-- Presence (punches, schedules, profiles, notifications): part 051 with 015.
CREATE TABLE TRA_Trabajador (
    IDPersona INTEGER PRIMARY KEY,
    NombreCompleto TEXT,
    IDUsuario INTEGER
);

CREATE TABLE PREA_Perfil (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EsHorarioLibre BIT NOT NULL DEFAULT 0,
    TiempoNotificacionFichajePendiente INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PREA_Perfil_Trabajador (
    IDTrabajador INTEGER PRIMARY KEY REFERENCES TRA_Trabajador (IDPersona),
    IDPerfil INTEGER NOT NULL REFERENCES PREA_Perfil (ID)
);

CREATE TABLE PREA_TipoHora (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Descripcion TEXT
);

INSERT INTO PREA_TipoHora (ID, Descripcion) VALUES (-2, 'Error');

CREATE TABLE PREA_TipoIncidencia (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Descripcion TEXT,
    IDTipoAccion INTEGER NOT NULL DEFAULT 1,
    IDTipoHora INTEGER REFERENCES PREA_TipoHora (ID)
);

CREATE TABLE PREA_Fichaje (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTrabajador INTEGER NOT NULL,
    Fecha DATETIME NOT NULL,
    IDTipoIncidencia INTEGER REFERENCES PREA_TipoIncidencia (ID),
    EsFichajeManual BIT NOT NULL DEFAULT 0,
    Deshabilitado BIT
);

CREATE TABLE PREA_FichajeTeorico (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTrabajador INTEGER NOT NULL REFERENCES TRA_Trabajador (IDPersona),
    Fecha DATETIME NOT NULL,
    Minutos INTEGER NOT NULL,
    IDTipoIncidencia INTEGER NOT NULL REFERENCES PREA_TipoIncidencia (ID),
    IDFichajesTeoricos INTEGER NOT NULL DEFAULT 1,
    IDTipoHora INTEGER REFERENCES PREA_TipoHora (ID)
);

CREATE TABLE PREA_RelacionFichajes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDFichajeReal INTEGER NOT NULL REFERENCES PREA_Fichaje (ID),
    IDFichajeTeorico INTEGER NOT NULL REFERENCES PREA_FichajeTeorico (ID)
);

CREATE TABLE PREA_DiaEspecial (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTrabajador INTEGER NOT NULL,
    Fecha DATETIME NOT NULL,
    IDTipoHora INTEGER REFERENCES PREA_TipoHora (ID),
    Flexible BIT NOT NULL DEFAULT 0
);

CREATE TABLE PREA_Notificacion (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTipoEventoNotificacion INTEGER NOT NULL,
    IDFichajeTeorico INTEGER,
    IDFichajeReal INTEGER,
    FechaNotificacion DATETIME NOT NULL
);

CREATE TABLE PREA_ReglaNotificacion (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTipoEventoNotificacion INTEGER NOT NULL,
    IDFichajeTeorico INTEGER,
    IDTipoIncidencia INTEGER,
    Configuracion TEXT
);

-- Plans: zones under their parent; the root zone of every installation (PAAtributos.PlaZonaIDEspecial.RaizDePlanosCasa).
CREATE TABLE PLA_Zonas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDPadre INTEGER REFERENCES PLA_Zonas (ID),
    IDPlaza INTEGER,
    IDTipoZona INTEGER,
    Posicion INTEGER NOT NULL DEFAULT 0
);

INSERT INTO PLA_Zonas (ID, Nombre) VALUES (1, 'Centro');

-- Places given to clients (open while FechaFin is null).
CREATE TABLE PLA_AsignacionPlazas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDCliente INTEGER NOT NULL,
    IDPlaza INTEGER NOT NULL,
    FechaInicio DATETIME,
    FechaFin DATETIME
);

CREATE VIEW VPLA_ClienteZonas AS
    SELECT z.ID AS IDZona, a.IDCliente AS IDCliente, a.IDPlaza AS IDPlaza
    FROM PLA_Zonas z JOIN PLA_AsignacionPlazas a ON a.IDPlaza = z.IDPlaza
    WHERE a.FechaFin IS NULL;

CREATE TABLE PAC_Personas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NombreCompleto TEXT,
    PIN TEXT,
    Email TEXT,
    Nombre TEXT,
    Apellido1 TEXT,
    Apellido2 TEXT,
    Documento TEXT,
    FechaNacimiento DATETIME,
    Activo BIT
);

-- Nurse consoles (part 028): workers' groups and users' profiles, clients, cards, action reasons.
CREATE TABLE TRA_GrupoTrabajadors (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    IDPerfil INTEGER NOT NULL DEFAULT 0,
    IDTipoTrabajador INTEGER,
    EsSupervisorLocal INTEGER,
    EsSupervisorGlobal INTEGER
);

CREATE TABLE SAT_GrupoTrabajadors (
    IDGrupoTrabajador INTEGER PRIMARY KEY REFERENCES TRA_GrupoTrabajadors (ID),
    Configuracion TEXT
);

CREATE TABLE PGT_Usuarios (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Login TEXT
);

CREATE TABLE PGT_Usuario_Perfils (
    IDUsuario INTEGER NOT NULL REFERENCES PGT_Usuarios (ID),
    IDPerfil INTEGER NOT NULL,
    PRIMARY KEY (IDUsuario, IDPerfil)
);

CREATE TABLE CLI_Clientes (
    IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID)
);

CREATE VIEW VREC_Persona_Tarjetas AS
    SELECT IDPersona, NSerie AS Codigo FROM REC_Recursos WHERE IDPersona IS NOT NULL AND NSerie IS NOT NULL;

CREATE TABLE SBA_TipoMotivoAccions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    Activo BIT,
    IDTipoAccion INTEGER NOT NULL DEFAULT 0,
    IDPadre INTEGER
);

-- Notice engine (part 016): firings, pending and done actions, alarm repeats.
CREATE TABLE SBA_DisparoAvisos (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDAviso INTEGER NOT NULL REFERENCES SBA_Avisos (ID),
    Fecha DATETIME NOT NULL,
    Vivo BIT NOT NULL DEFAULT 1
);

CREATE TABLE SBA_AccionPendientes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDDisparoAviso INTEGER NOT NULL REFERENCES SBA_DisparoAvisos (ID),
    IDTipoAccion INTEGER NOT NULL,
    Fecha DATETIME NOT NULL,
    FechaFinEsperada DATETIME,
    Destinos TEXT
);

CREATE TABLE SBA_AccionRealizadas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDDisparoAviso INTEGER NOT NULL REFERENCES SBA_DisparoAvisos (ID),
    Fecha DATETIME NOT NULL,
    IDTipoAccion INTEGER NOT NULL,
    IDRealizador INTEGER NOT NULL,
    IDTipoRealizador INTEGER NOT NULL,
    IDTipoReferencia INTEGER,
    IDReferencia INTEGER,
    IDRecursoMedio INTEGER,
    IDMotivoAccion INTEGER,
    FechaFinEsperada DATETIME,
    Observaciones TEXT
);

CREATE TABLE SBA_RedisparoAlarmas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDAlarma INTEGER NOT NULL,
    Fecha DATETIME NOT NULL
);

-- Nurse consoles NX0418 (part 033): alarm rules, calendars, alarm types, reasons per action type, notices gathered.
CREATE TABLE SBA_TipoAlarmas (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    Prioridad INTEGER NOT NULL DEFAULT 0
);
INSERT INTO SBA_TipoAlarmas (ID, Nombre) VALUES (1, 'Alarma');

CREATE TABLE PAC_Calendarios (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT
);

CREATE TABLE PAC_CalendarioDias (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDCalendario INTEGER NOT NULL REFERENCES PAC_Calendarios (ID),
    Fecha DATETIME NOT NULL
);

CREATE TABLE SAT_ReglaAlarmas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Orden INTEGER NOT NULL DEFAULT 0,
    IDTipoAlarma INTEGER REFERENCES SBA_TipoAlarmas (ID),
    IDTipoRecurso INTEGER REFERENCES REC_TipoRecursos (ID),
    IDRecurso INTEGER REFERENCES REC_Recursos (ID),
    IDCalendario INTEGER REFERENCES PAC_Calendarios (ID),
    IDZona INTEGER REFERENCES PLA_Zonas (ID),
    Configuracion TEXT,
    Atender BIT,
    Codificar BIT
);

CREATE TABLE SBA_TipoMotivoAccion_TipoTrabajadors (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTipoMotivoAccion INTEGER NOT NULL REFERENCES SBA_TipoMotivoAccions (ID),
    IDTipoAccion INTEGER NOT NULL,
    IDTipoTrabajador INTEGER
);

CREATE VIEW VSBA_AvisoInformacionAgrupadas AS
    SELECT d.ID AS IDDisparoAviso, a.ID AS IDAviso, a.IDTipoAviso AS IDTipoAviso, d.Vivo AS DisparoVivo, d.Fecha AS FechaDisparo,
           a.IDZona AS IDZona, z.Nombre AS Zona, a.Texto AS TextoAviso, o.Nombre AS Origen, a.IDReferencia AS IDReferencia,
           a.IDTipoOrigen AS IDTipoOrigen, pr.NombreCompleto AS Referencia, r.Fecha AS FechaRealizacion, m.Nombre AS Motivo,
           r.Observaciones AS Observaciones, pa.NombreCompleto AS Realizador
    FROM SBA_DisparoAvisos d JOIN SBA_Avisos a ON a.ID = d.IDAviso
    LEFT JOIN PLA_Zonas z ON z.ID = a.IDZona
    LEFT JOIN REC_Recursos o ON o.ID = a.IDOrigen AND a.IDTipoOrigen = 3
    LEFT JOIN PAC_Personas pr ON pr.ID = a.IDReferencia
    LEFT JOIN SBA_AccionRealizadas r ON r.ID = (SELECT MAX(ID) FROM SBA_AccionRealizadas WHERE IDDisparoAviso = d.ID)
    LEFT JOIN SBA_TipoMotivoAccions m ON m.ID = r.IDMotivoAccion
    LEFT JOIN PAC_Personas pa ON pa.ID = r.IDRealizador AND r.IDTipoRealizador = 2;

-- Notice types, their steps (action types, in Orden), actor and assignment types (part 016).
CREATE TABLE SBA_TipoAvisos (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT,
    ExportarDatos BIT NOT NULL DEFAULT 0,
    Configuracion TEXT
);

CREATE TABLE SBA_TipoAccions (
    ID INTEGER PRIMARY KEY,
    IDTipoAviso INTEGER NOT NULL REFERENCES SBA_TipoAvisos (ID),
    Orden INTEGER NOT NULL DEFAULT 0,
    Nombre TEXT,
    Configuracion TEXT
);

INSERT INTO SBA_TipoAvisos (ID, Nombre) VALUES (1, 'Notificación'), (2, 'Tarea'), (3, 'Alarma');
INSERT INTO SBA_TipoAccions (ID, IDTipoAviso, Orden, Nombre) VALUES (2, 2, 1, 'Tarea'), (3, 3, 1, 'Aceptar'), (4, 3, 2, 'Atender'), (5, 3, 3, 'Codificar');

CREATE TABLE SBA_TipoActors (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE SBA_TipoAsignacions (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

-- Table function PLA_LeerZonasHijas(@IDZona): each zone (IDZona) with every zone above it (Parametro1).
CREATE VIEW PLA_LeerZonasHijas (Parametro1, IDZona) AS
    WITH RECURSIVE h (IDZonaSuperior, IDZona) AS (
        SELECT IDPadre, ID FROM PLA_Zonas WHERE IDPadre IS NOT NULL
        UNION
        SELECT h.IDZonaSuperior, z.ID FROM PLA_Zonas z JOIN h ON z.IDPadre = h.IDZona
    )
    SELECT IDZonaSuperior, IDZona FROM h;

CREATE VIEW VREC_CodigoRecursos AS
    SELECT ID AS IDRecurso, IDTipoRecurso, NSerie AS Codigo FROM REC_Recursos;

CREATE TABLE RON_DescargaNFC (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Fecha TEXT NOT NULL,
    GUID TEXT,
    IDPersona INTEGER REFERENCES PAC_Personas (ID),
    IdRecursoTag INTEGER REFERENCES REC_Recursos (ID),
    IdIncidencia INTEGER,
    Observaciones TEXT
);

CREATE TABLE RON_Descarga (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Fecha TEXT NOT NULL
);

CREATE TABLE RON_Paso (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDDescarga INTEGER NOT NULL REFERENCES RON_Descarga (ID),
    Fecha TEXT NOT NULL,
    Tipo INTEGER NOT NULL,
    Orden INTEGER NOT NULL,
    IDPersona INTEGER REFERENCES PAC_Personas (ID),
    IDRecurso INTEGER REFERENCES REC_Recursos (ID),
    CodigoRFID TEXT,
    IDIncidencia INTEGER,
    Observaciones TEXT
);

CREATE TABLE RON_Plantilla (
    ID INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE RON_MarcaPlantilla (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDPlantilla INTEGER NOT NULL REFERENCES RON_Plantilla (ID),
    IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID)
);

CREATE TABLE RON_Ronda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDDescarga INTEGER NOT NULL REFERENCES RON_Descarga (ID),
    IDPlantilla INTEGER REFERENCES RON_Plantilla (ID),
    IDPersona INTEGER REFERENCES PAC_Personas (ID),
    Manual BIT NOT NULL,
    PasoInicial INTEGER NOT NULL,
    PasoFinal INTEGER NOT NULL,
    FechaInicio TEXT,
    FechaFin TEXT,
    Minutos INTEGER,
    Incidencias INTEGER NOT NULL,
    Porcentaje INTEGER
);

-- Resource types of the 433 MHz wireless alarms (part 021) and the Tronic PLCs (part 037).
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-150, 'Concentrador NX8751');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-151, 'Detector inalámbrico');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-152, 'Mando inalámbrico');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-160, 'Autómata Tronic');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-161, 'Entrada cableada genérica');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-162, 'Botón de atendido');

-- Report notification (part 049): incidence notification rules, incidences with their names, saved reports.
CREATE TABLE REC_TipoIncidencias (
    ID INTEGER PRIMARY KEY,
    Nombre TEXT
);

CREATE TABLE REC_ReglaNotificacions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Orden INTEGER NOT NULL DEFAULT 0,
    IDTipoIncidencia INTEGER REFERENCES REC_TipoIncidencias (ID),
    IDTipoRecurso INTEGER REFERENCES REC_TipoRecursos (ID),
    Configuracion TEXT
);

CREATE VIEW VREC_Incidencias AS
    SELECT i.ID, i.Fecha AS FechaInicio, i.Fecha AS FechaUltimoMensaje, i.FechaFinalizacion, 1 AS Contador,
           i.IDTipoIncidencia, t.Nombre AS Incidencia, r.IDTipoRecurso, tr.Nombre AS TipoRecurso, r.Nombre AS Recurso,
           z.Nombre AS Zona, i.Descripcion AS Observaciones
    FROM REC_Incidencias i LEFT JOIN REC_TipoIncidencias t ON t.ID = i.IDTipoIncidencia
    LEFT JOIN REC_Recursos r ON r.ID = i.IDRecurso LEFT JOIN REC_TipoRecursos tr ON tr.ID = r.IDTipoRecurso
    LEFT JOIN PLA_Zonas z ON z.ID = r.IDZona;

CREATE TABLE PGT_Vistas (
    ID INTEGER PRIMARY KEY,
    Configuracion TEXT
);

CREATE TABLE PGT_Informes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDVista INTEGER NOT NULL REFERENCES PGT_Vistas (ID),
    Configuracion TEXT
);

-- Migrations (Servicio_Migracion): source object Objeto of table Tabla is IDQualeto here; medical tags and cards.
CREATE TABLE MIG_Migracion (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Tabla TEXT NOT NULL,
    Objeto TEXT NOT NULL,
    IDQualeto INTEGER NOT NULL,
    Migrado BIT NOT NULL DEFAULT 1
);

INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-205, 'Recurso Qualeto');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-201, 'Tarjeta Wiegand');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-202, 'Tarjeta MifareDESFire/UHF');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-203, 'TAG médico');

-- Laundry (parts 057, 039, 025). Garments, their deletions and the changes for the remote client carry a stamp that
-- grows with each insert or update, across the three tables (SQL Server's rowversion): LAV_Stamp holds the last one.
CREATE TABLE PLA_Plaza (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre TEXT,
    IDTipoPlaza INTEGER
);
CREATE TABLE LAV_Empresa (ID INTEGER PRIMARY KEY, Usuario TEXT NOT NULL DEFAULT '', Nombre TEXT, Pass TEXT);
CREATE TABLE LAV_Talla (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_Temporada (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_Color (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT, Color TEXT);
CREATE TABLE LAV_TipoPrenda (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_TipoLavado (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_TipoPlanchado (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_TipoSecado (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE LAV_TipoAntenaLog (ID INTEGER PRIMARY KEY, Nombre TEXT, TablaAsociada TEXT, Error BIT);
CREATE TABLE LAV_Prenda (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTag TEXT UNIQUE,
    IDEmpresa INTEGER,
    IDColor INTEGER,
    IDTemporada INTEGER,
    IDTipoLavado INTEGER,
    IDTipoPlanchado INTEGER,
    IDTipoPrenda INTEGER NOT NULL,
    IDTipoSecado INTEGER,
    NumLavados INTEGER,
    NumLavadosCiclo INTEGER,
    IDEstado INTEGER REFERENCES LAV_TipoAntenaLog (ID),
    IDTalla INTEGER,
    IDColorClasificacion INTEGER,
    IDPropietario INTEGER REFERENCES PAC_Personas (ID),
    Propietario TEXT,
    Situacion TEXT,
    CodigoClasificacion TEXT,
    FechaCompra DATETIME,
    FechaRegistro DATETIME,
    SituacionEspecial TEXT,
    AltaEnCliente BIT NOT NULL DEFAULT 0,
    Perdida BIT NOT NULL DEFAULT 0,
    IDPlaza INTEGER,
    IDPlazaReposo INTEGER,
    FechaUltimaDeteccion DATETIME,
    stamp INTEGER
);
CREATE TABLE LAV_TagBorrado (ID INTEGER PRIMARY KEY AUTOINCREMENT, IdTag TEXT, IDEmpresa INTEGER, stamp INTEGER);
CREATE TABLE LAV_CambiosCliente (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDTag TEXT, EsBorrado BIT NOT NULL DEFAULT 0, stamp INTEGER);
CREATE TABLE LAV_Log (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDPrenda INTEGER NOT NULL REFERENCES LAV_Prenda (ID),
    IDEstado INTEGER NOT NULL,
    Fecha DATETIME NOT NULL,
    IDAntena INTEGER REFERENCES REC_Recursos (ID),
    IDUsuario INTEGER,
    IDPlazaReposo INTEGER
);
CREATE TABLE LAV_Busqueda (ID INTEGER PRIMARY KEY AUTOINCREMENT, Titulo TEXT, Fecha DATETIME, Version INTEGER, Csv TEXT);
-- What each person may do on the handhelds.
CREATE TABLE LAV_Permiso (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), Permisos TEXT);
CREATE VIEW VLAV_Permiso AS
    SELECT p.ID AS Id, p.NombreCompleto AS NombreCompleto, p.PIN AS PIN, l.Permisos AS Permisos
    FROM LAV_Permiso l JOIN PAC_Personas p ON p.ID = l.IDPersona;
CREATE VIEW VLAV_Persona AS SELECT ID AS Id, NombreCompleto FROM PAC_Personas;
CREATE VIEW VLAV_Plaza AS SELECT ID AS Id, Nombre FROM PLA_Plaza;
CREATE VIEW VLAV_Prenda AS
    SELECT IDTag AS IdTag, ID AS Id, IDEmpresa, IDColor AS IdColor, IDTemporada AS IdTemporada, IDTipoLavado AS IdTipoLavado,
        IDTipoPlanchado AS IdTipoPlanchado, IDTipoPrenda AS IdTipoPrenda, IDTipoSecado AS IdTipoSecado, NumLavados, NumLavadosCiclo,
        IDEstado AS IdEstado, IDTalla AS IdTalla, IDColorClasificacion AS CodigoColor, IDPropietario AS IdPropietario, Propietario,
        Situacion, CodigoClasificacion, FechaCompra, FechaRegistro, SituacionEspecial, stamp, Perdida, IDPlaza, IDPlazaReposo
    FROM LAV_Prenda;
CREATE TABLE LAV_Stamp (Valor INTEGER NOT NULL);
INSERT INTO LAV_Stamp (Valor) VALUES (0);
CREATE TRIGGER LAV_Prenda_Alta AFTER INSERT ON LAV_Prenda BEGIN
    UPDATE LAV_Stamp SET Valor = Valor + 1; UPDATE LAV_Prenda SET stamp = (SELECT Valor FROM LAV_Stamp) WHERE ID = NEW.ID; END;
CREATE TRIGGER LAV_Prenda_Cambio AFTER UPDATE ON LAV_Prenda BEGIN
    UPDATE LAV_Stamp SET Valor = Valor + 1; UPDATE LAV_Prenda SET stamp = (SELECT Valor FROM LAV_Stamp) WHERE ID = NEW.ID; END;
CREATE TRIGGER LAV_Prenda_Baja AFTER DELETE ON LAV_Prenda BEGIN
    INSERT INTO LAV_TagBorrado (IdTag, IDEmpresa) VALUES (OLD.IDTag, OLD.IDEmpresa); END;
CREATE TRIGGER LAV_TagBorrado_Alta AFTER INSERT ON LAV_TagBorrado BEGIN
    UPDATE LAV_Stamp SET Valor = Valor + 1; UPDATE LAV_TagBorrado SET stamp = (SELECT Valor FROM LAV_Stamp) WHERE ID = NEW.ID; END;
CREATE TRIGGER LAV_CambiosCliente_Alta AFTER INSERT ON LAV_CambiosCliente BEGIN
    UPDATE LAV_Stamp SET Valor = Valor + 1; UPDATE LAV_CambiosCliente SET stamp = (SELECT Valor FROM LAV_Stamp) WHERE ID = NEW.ID; END;

-- UHF antennas (parts 024, 025): concentrators, antennas, tags; zones forbidden to wandering persons.
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-86, 'Concentrador UHF');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-87, 'Antena UHF');
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-88, 'TAG UHF');

CREATE VIEW VREC_Persona_TAGUHF_Errantes AS
    SELECT IDPersona AS IdPersona, NSerie AS Tag FROM REC_Recursos WHERE IDTipoRecurso = -88 AND IDPersona IS NOT NULL;

CREATE TABLE LOC_ZonaProhibidas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDPersona INTEGER NOT NULL REFERENCES PAC_Personas (ID),
    IDZona INTEGER NOT NULL REFERENCES PLA_Zonas (ID),
    IDCalendario INTEGER REFERENCES PAC_Calendarios (ID)
);

CREATE VIEW VLOC_ZonaProhibidas AS
    SELECT p.IDPersona, p.IDZona,
           CASE WHEN p.IDCalendario IS NULL OR EXISTS (SELECT 1 FROM PAC_CalendarioDias d
               WHERE d.IDCalendario = p.IDCalendario AND date(d.Fecha) = date('now', 'localtime')) THEN 1 ELSE 0 END AS CalendarioAplicaAhora
    FROM LOC_ZonaProhibidas p;

-- Location (part 055's consultation line): positions reported for resources; the views give the last one.
CREATE TABLE LOC_Posiciones (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID),
    Fecha DATETIME NOT NULL,
    IDZona INTEGER REFERENCES PLA_Zonas (ID),
    IDZonaPlano INTEGER REFERENCES PLA_Zonas (ID)
);
CREATE VIEW VREC_RecursoPlazas AS
    SELECT r.ID AS IDRecurso, r.IDZona, z.IDPlaza FROM REC_Recursos r JOIN PLA_Zonas z ON z.ID = r.IDZona;

-- Alarm engine (part 016): staff presences in rooms, the firings attended during each, terminals' last downloads,
-- users' profiles and the hourly codings.
CREATE TABLE SBA_Presencias (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    UUIDInterno TEXT,
    IDPersonal INTEGER,
    IDTipoTrabajador INTEGER,
    IDZona INTEGER NOT NULL,
    IDTerminal INTEGER NOT NULL,
    IDTipoTerminal INTEGER,
    FechaInicio DATETIME NOT NULL,
    FechaActualizacion DATETIME,
    FechaFin DATETIME
);
CREATE TABLE SBA_Presencia_Atencions (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDPresencia INTEGER NOT NULL REFERENCES SBA_Presencias (ID),
    IDDisparo INTEGER NOT NULL
);
CREATE TABLE SAT_TerminalUltimaDescargas (IDRecurso INTEGER PRIMARY KEY, FechaUltimaDescarga DATETIME);
CREATE TABLE PGT_Perfils (ID INTEGER PRIMARY KEY, Nombre TEXT);
CREATE TABLE HORARIO_Codificaciones (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT, FechaUltimaRealizacion DATETIME);

-- Access-control hubs (part 031): access data of people and profiles, visitors, assets, locations, special marks.
ALTER TABLE ACC_Accesos ADD COLUMN IDRecurso INTEGER;
ALTER TABLE ACC_Accesos ADD COLUMN IDPersona INTEGER;
ALTER TABLE ACC_Accesos ADD COLUMN IDTipoEstado INTEGER NOT NULL DEFAULT 0;
ALTER TABLE ACC_Accesos ADD COLUMN IDTipoIdentificacion INTEGER NOT NULL DEFAULT 0;
ALTER TABLE ACC_Accesos ADD COLUMN Permitido BIT NOT NULL DEFAULT 0;
ALTER TABLE ACC_Accesos ADD COLUMN Codigo TEXT;
ALTER TABLE PREA_Fichaje ADD COLUMN IDRecursoLector INTEGER;
ALTER TABLE VIS_VisitaPersonas ADD COLUMN IDPersona INTEGER NOT NULL DEFAULT 0;
ALTER TABLE VIS_VisitaPersonas ADD COLUMN VisitaFinalizada BIT NOT NULL DEFAULT 0;
ALTER TABLE VIS_VisitaPersonas ADD COLUMN EliminarPerfil INTEGER;
ALTER TABLE VIS_VisitaPersonas ADD COLUMN IDHistoricoPerfilPersona INTEGER;
ALTER TABLE PAC_Personas ADD COLUMN TelefonoFijo TEXT;
ALTER TABLE PAC_Personas ADD COLUMN TelefonoMovil TEXT;
ALTER TABLE PAC_Personas ADD COLUMN TelefonoTrabajo TEXT;
ALTER TABLE PAC_Personas ADD COLUMN TelefonoAdicional TEXT;
ALTER TABLE PLA_Zonas ADD COLUMN Configuracion TEXT;

CREATE TABLE ACC_Perfils (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE ACC_Perfil_Recursos (IDPerfil INTEGER NOT NULL REFERENCES ACC_Perfils (ID), IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID), PRIMARY KEY (IDPerfil, IDRecurso));
CREATE TABLE ACC_Personas (
    IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID),
    IDPerfil INTEGER REFERENCES ACC_Perfils (ID),
    FechaFin DATETIME,
    AccesoConTelefonoFijo BIT NOT NULL DEFAULT 0,
    AccesoConTelefonoMovil BIT NOT NULL DEFAULT 0,
    AccesoConTelefonoTrabajo BIT NOT NULL DEFAULT 0,
    AccesoConTelefonoAdicional BIT NOT NULL DEFAULT 0
);
CREATE TABLE ACC_HistoricoPerfilPersonas (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPersona INTEGER NOT NULL, IDPerfil INTEGER, FechaFin DATETIME);
CREATE TABLE ACC_Lector_ZonasAccesos (IDRecurso INTEGER PRIMARY KEY REFERENCES REC_Recursos (ID), IDZonaDestino INTEGER);
CREATE TABLE ACT_Activos (ID INTEGER PRIMARY KEY AUTOINCREMENT, Descripcion TEXT, IDTrabajador INTEGER, IDUsuario INTEGER, FechaEnAlarma DATETIME);
CREATE TABLE ACT_Activo_Recursos (IDRecurso INTEGER PRIMARY KEY REFERENCES REC_Recursos (ID), IDActivo INTEGER NOT NULL REFERENCES ACT_Activos (ID));
CREATE TABLE ACT_Historicos (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDActivo INTEGER NOT NULL, IDTrabajador INTEGER, IDUsuario INTEGER, Fecha DATETIME NOT NULL, IDRecursoAntena INTEGER NOT NULL);
CREATE TABLE LOC_Localizacions (ID INTEGER PRIMARY KEY AUTOINCREMENT, Fecha DATETIME NOT NULL, IDPersonaLocalizada INTEGER, IDZona INTEGER, IDRecursoTag INTEGER, IDZonaPlano INTEGER, X REAL, Y REAL, IDRecursoLocalizado INTEGER);
CREATE TABLE MAR_MarcaEspecials (ID INTEGER PRIMARY KEY AUTOINCREMENT, Fecha DATETIME NOT NULL, IDRecurso INTEGER, IDTrabajador INTEGER, InformacionAdicional TEXT, Correcto BIT NOT NULL DEFAULT 0);
CREATE TABLE PAC_Configuracion_CamposExtras (ID INTEGER PRIMARY KEY AUTOINCREMENT, Tabla TEXT, Etiqueta TEXT, NombreCampo TEXT);
DROP VIEW VREC_Persona_Tarjetas;
CREATE VIEW VREC_Persona_Tarjetas AS
    SELECT IDPersona, NSerie AS Codigo, ID AS IDRecurso FROM REC_Recursos WHERE IDPersona IS NOT NULL AND NSerie IS NOT NULL;
-- Vehicle tags (-25), location tags (-26) and UCR cards (-27) of each person.
CREATE VIEW VREC_Persona_TAGVehiculos AS SELECT IDPersona, ID AS IDRecurso, NSerie AS Codigo FROM REC_Recursos WHERE IDTipoRecurso = -25;
CREATE VIEW VREC_Persona_TAGLocalizacions AS SELECT IDPersona, ID AS IDRecurso, NSerie AS Codigo FROM REC_Recursos WHERE IDTipoRecurso = -26;
CREATE VIEW VREC_Persona_UCRs AS SELECT IDPersona, ID AS IDRecurso, NSerie AS Codigo FROM REC_Recursos WHERE IDTipoRecurso = -27;

-- What changed in each resource since it was programmed into its terminal (part 055, 018).
CREATE TABLE REC_EstadoConfiguracionRecursos (
    IDRecurso INTEGER PRIMARY KEY REFERENCES REC_Recursos (ID),
    Nuevo BIT NOT NULL DEFAULT 0,
    CambioConfiguracion BIT NOT NULL DEFAULT 0,
    CambioZona BIT NOT NULL DEFAULT 0,
    CambioEstado BIT NOT NULL DEFAULT 0,
    CambioAsignacion BIT NOT NULL DEFAULT 0
);

-- Teleprogramming, firmware and tests of the telephony service's terminals (part 055).
CREATE TABLE SAT_ProgramacionActuals (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID),
    IDParametro INTEGER NOT NULL, Valor TEXT, UltimaActualizacion DATETIME);
CREATE TABLE SAT_ProgramacionPendientes (IDTeleprogramacion INTEGER PRIMARY KEY AUTOINCREMENT, IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID),
    IDParametro INTEGER NOT NULL, Valor TEXT, EsLectura BIT);
CREATE TABLE SAT_TipoMotivoAccions (IDTipoMotivoAccion INTEGER PRIMARY KEY REFERENCES SBA_TipoMotivoAccions (ID), Codigo TEXT);
CREATE TABLE SAT_Firmwares (IDTipoTerminal INTEGER PRIMARY KEY, Firmware BLOB, Overlay BLOB, DataFlash BLOB);
CREATE TABLE SAT_PruebaDescargadas (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID),
    Fecha DATETIME NOT NULL, DatosPrueba BLOB, TextoPrueba TEXT);
CREATE TABLE SAT_TipoRecursoNombreAlarmas (IDTipoRecurso INTEGER PRIMARY KEY REFERENCES REC_TipoRecursos (ID), TextoAlarma TEXT);

-- Call accounting (part 054): priced calls and their steps, incoming calls, operators and tariff versions, modules,
-- reports of profiles, clients' contacts; lines (-3) are resources whose NSerie is the extension.
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-3, 'Línea telefónica');
CREATE TABLE TAR_Llamadas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT, HoraInicio DATETIME NOT NULL, Duracion INTEGER NOT NULL, Pasos INTEGER NOT NULL,
    TelefonoDestino TEXT, ExtensionOrigen TEXT, IDTipoTarificacion INTEGER NOT NULL, Cama INTEGER NOT NULL,
    IDCliente INTEGER, IDPlaza INTEGER, IDHabitacionOrigen INTEGER, LlamadaCliente BIT NOT NULL, TextoError TEXT,
    IncrementoPrecio REAL NOT NULL DEFAULT 0, IDVersionTarifa INTEGER REFERENCES TAR_VersionTarifas (ID)
);
CREATE TABLE TAR_LlamadaActividads (
    ID INTEGER PRIMARY KEY AUTOINCREMENT, IDLlamada INTEGER NOT NULL REFERENCES TAR_Llamadas (ID), Orden INTEGER NOT NULL,
    Origen TEXT, Destino TEXT, Duracion INTEGER NOT NULL, Pasos INTEGER NOT NULL, Actividad TEXT
);
CREATE TABLE TAR_LlamadaEntrantes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT, Fecha DATETIME NOT NULL, Duracion INTEGER NOT NULL, TfnoOrigen TEXT,
    IDZonaDestino INTEGER, IDClienteDestino INTEGER, IDPersonaOrigen INTEGER, TextoError TEXT
);
CREATE TABLE TAR_Operadors (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDOperadorRemoto INTEGER NOT NULL, Nombre TEXT);
CREATE TABLE TAR_VersionTarifas (ID INTEGER PRIMARY KEY AUTOINCREMENT, FechaAplicacion DATETIME NOT NULL);
CREATE TABLE TAR_VersionTarifaTiempos (
    IDVersionTarifa INTEGER PRIMARY KEY REFERENCES TAR_VersionTarifas (ID), IDOperador INTEGER NOT NULL REFERENCES TAR_Operadors (ID),
    IDVersionRemota INTEGER, PrecioEstablecimiento REAL NOT NULL DEFAULT 0, PrecioMinuto REAL NOT NULL DEFAULT 0
);
CREATE TABLE TAR_VersionTarifaPasos (IDVersionTarifa INTEGER PRIMARY KEY REFERENCES TAR_VersionTarifas (ID), PrecioPaso REAL NOT NULL DEFAULT 0);
CREATE TABLE PGT_Modulos (ID INTEGER PRIMARY KEY, Configuracion TEXT);
CREATE TABLE PGT_Permiso_Perfil_Informes (IDPerfil INTEGER NOT NULL, IDInforme INTEGER NOT NULL, PRIMARY KEY (IDPerfil, IDInforme));
CREATE TABLE CLI_Cliente_Contactos (IDCliente INTEGER NOT NULL, IDPersona INTEGER NOT NULL, PRIMARY KEY (IDCliente, IDPersona));

-- Dravavio gateway (part 036): firings and done actions as the MEDIP terminals list them.
CREATE VIEW VSBA_AvisoDisparados AS SELECT * FROM VSBA_AvisoInformacionAgrupadas;
CREATE VIEW VSBA_AccionRealizadas AS
    SELECT r.IDDisparoAviso AS IDDisparoAviso, r.Fecha AS FechaRealizacion, m.Nombre AS Motivo, r.Observaciones AS Observaciones
    FROM SBA_AccionRealizadas r LEFT JOIN SBA_TipoMotivoAccions m ON m.ID = r.IDMotivoAccion;
CREATE TABLE REC_HistoricoAsignacionRecursos (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDRecurso INTEGER NOT NULL REFERENCES REC_Recursos (ID),
    Fecha DATETIME NOT NULL, IDPersona INTEGER REFERENCES PAC_Personas (ID));

-- AS400 migration (part 041): company types; RH Pro migration (part 044): its group codes' worker group and access profile.
CREATE TABLE CTT_TipoEmpresas (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT);
CREATE TABLE CTT_Empresa_Tipos (IDEmpresa INTEGER NOT NULL REFERENCES CTT_Empresas (ID), IDTipoEmpresa INTEGER NOT NULL REFERENCES CTT_TipoEmpresas (ID),
    PRIMARY KEY (IDEmpresa, IDTipoEmpresa));
CREATE TABLE RHPRO_Relaciones (CodigoGrupo INTEGER PRIMARY KEY, IDPerfilUsuario INTEGER, IDPerfilAcceso INTEGER);

-- Android alarm app (part 032): stored images and persons' photos; the notices' actors with their names.
ALTER TABLE PAC_Imagens ADD COLUMN Imagen BLOB;
ALTER TABLE PAC_Personas ADD COLUMN IDImagen INTEGER REFERENCES PAC_Imagens (ID);
CREATE VIEW VSBA_Actor AS
    SELECT 1 AS IDTipoActor, c.IDPersona AS IDActor, p.NombreCompleto AS Nombre FROM CLI_Clientes c JOIN PAC_Personas p ON p.ID = c.IDPersona
    UNION ALL SELECT 2, IDPersona, NombreCompleto FROM TRA_Trabajador
    UNION ALL SELECT 3, ID, Nombre FROM REC_Recursos
    UNION ALL SELECT 4, ID, Nombre FROM PLA_Zonas;

-- ASCOM nurse-call points (part 026) and the incidence of a call whose point is not found.
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-90, 'Punto ASCOM');
INSERT INTO REC_TipoIncidencias (ID, Nombre) VALUES (26, 'Dispositivo ASCOM no encontrado');

-- Staff mobile app (part 017): persons' remarks, users' passwords, worker types' touch-screen permissions, places with clients' names.
ALTER TABLE PAC_Personas ADD COLUMN Observaciones TEXT;
ALTER TABLE PGT_Usuarios ADD COLUMN Password TEXT;
CREATE TABLE SBA_PantallaTactilPermiso_TipoTrabajadors (IDTipoTrabajador INTEGER NOT NULL, IDTipoPermisoPantallaTactil INTEGER NOT NULL,
    PRIMARY KEY (IDTipoTrabajador, IDTipoPermisoPantallaTactil));
CREATE VIEW VPLA_AsignacionPlazas AS
    SELECT a.IDCliente AS IDCliente, p.NombreCompleto AS Cliente, a.IDPlaza AS IDPlaza, a.FechaInicio AS FechaInicio, a.FechaFin AS FechaFin
    FROM PLA_AsignacionPlazas a LEFT JOIN PAC_Personas p ON p.ID = a.IDCliente;

-- Newer migrations (Servicio_Migracion.Migrador, parts 045 and 048): zone kinds, reasons' parameters and list values.
ALTER TABLE PLA_Zonas ADD COLUMN Descripcion TEXT;
ALTER TABLE PAC_Personas ADD COLUMN IDTipoDocumento INTEGER;
ALTER TABLE PAC_Personas ADD COLUMN Foto BLOB;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Observaciones TEXT;
ALTER TABLE SBA_TipoMotivoAccions ADD COLUMN Descripcion TEXT;
ALTER TABLE SBA_TipoMotivoAccions ADD COLUMN RealizarEnHabitacion BIT;
CREATE TABLE PLA_TipoZonas (ID INTEGER PRIMARY KEY, Nombre TEXT, IDTipoPlaza INTEGER);
INSERT INTO PLA_TipoZonas (ID, Nombre, IDTipoPlaza) VALUES (1, 'Habitación', NULL), (2, 'Cama', 1), (12, 'Planta', NULL), (14, 'Sección', NULL);
CREATE TABLE SBA_TipoMotivoAccionParam (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDTipoMotivoAccion INTEGER NOT NULL REFERENCES SBA_TipoMotivoAccions (ID),
    Nombre TEXT, Prioridad INTEGER, Activo BIT NOT NULL DEFAULT 1, Obligatorio BIT NOT NULL DEFAULT 0, IDTipoParametro INTEGER NOT NULL,
    ValorPorDefecto TEXT, Configuracion TEXT);
CREATE TABLE SBA_TipoMotivoAccionParam_ListaValores (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDParametro INTEGER NOT NULL REFERENCES SBA_TipoMotivoAccionParam (ID),
    Texto TEXT, Prioridad INTEGER NOT NULL DEFAULT 0, Eliminado BIT NOT NULL DEFAULT 0);
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Lunes BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Martes BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Miercoles BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Jueves BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Viernes BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Sabado BIT NOT NULL DEFAULT 1;
ALTER TABLE PLA_AsignacionPlazas ADD COLUMN Domingo BIT NOT NULL DEFAULT 1;
CREATE TABLE PAC_TipoDocumentos (ID INTEGER PRIMARY KEY AUTOINCREMENT, Texto TEXT, Modificable BIT NOT NULL DEFAULT 1, Eliminable BIT NOT NULL DEFAULT 1);
INSERT INTO PAC_TipoDocumentos (ID, Texto, Modificable, Eliminable) VALUES (1, 'DNI', 0, 0);

-- IP terminal configuration (part 018): IP terminals, staff cards and room control units; worker types' terminal timeout;
-- workers' PINs, cards, types, touch-screen permissions and menu order; client and centre agendas.
INSERT INTO REC_TipoRecursos (ID, Nombre) VALUES (-500, 'Terminal IP'), (-516, 'Terminal IP BLE'), (-2, 'Tarjeta de persona'), (-130, 'UCR');
CREATE TABLE SBA_TipoTrabajadors (ID INTEGER PRIMARY KEY, TiempoTimeoutEnTerminal INTEGER);
CREATE TABLE SBA_PantallaTactil_OrdenMenus (IDTipoTrabajador INTEGER NOT NULL, IDPantallaTactilTipoPermiso INTEGER NOT NULL, Posicion INTEGER,
    PRIMARY KEY (IDTipoTrabajador, IDPantallaTactilTipoPermiso));
CREATE TABLE PAC_TelefonoCentros (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT, Telefono TEXT);
CREATE TABLE PAC_TelefonoCentro_TipoTrabajadors (IDTelefonoCentro INTEGER NOT NULL REFERENCES PAC_TelefonoCentros (ID), IDTipoTrabajador INTEGER NOT NULL,
    Favorito BIT NOT NULL DEFAULT 0, Visible BIT NOT NULL DEFAULT 1, PRIMARY KEY (IDTelefonoCentro, IDTipoTrabajador));
CREATE TABLE PAC_AgendaClientes (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDCliente INTEGER NOT NULL REFERENCES CLI_Clientes (IDPersona), Nombre TEXT,
    Alias TEXT, Telefono TEXT, IDTelefonoCentro INTEGER REFERENCES PAC_TelefonoCentros (ID), Favorito BIT NOT NULL DEFAULT 0, Visible BIT NOT NULL DEFAULT 1);
CREATE VIEW VTRA_Trabajador_PIN AS
    SELECT t.IDPersona AS ID, p.NombreCompleto AS NombreCompleto, p.PIN AS PIN, COALESCE(p.Activo, 1) AS Activo
    FROM TRA_Trabajador t JOIN PAC_Personas p ON p.ID = t.IDPersona;
CREATE VIEW VREC_Trabajador_Tarjeta AS
    SELECT r.IDPersona AS IDPersona, r.ID AS IDRecurso, r.NSerie AS Codigo FROM REC_Recursos r JOIN TRA_Trabajador t ON t.IDPersona = r.IDPersona
    WHERE r.IDTipoRecurso = -2 AND r.NSerie IS NOT NULL;
CREATE VIEW VTRA_Trabajador_TipoTrabajador AS
    SELECT DISTINCT t.IDPersona AS IDPersona, g.IDTipoTrabajador AS ID FROM TRA_Trabajador t
    JOIN PGT_Usuario_Perfils u ON u.IDUsuario = t.IDUsuario JOIN TRA_GrupoTrabajadors g ON g.ID = u.IDPerfil WHERE g.IDTipoTrabajador IS NOT NULL;
CREATE VIEW VSBA_PermisosPantallaTactil_Trabajador AS
    SELECT w.IDPersona AS IDPersona, w.ID AS IDTipoTrabajador, p.IDTipoPermisoPantallaTactil AS IDTipoPermisoPantallaTactil
    FROM VTRA_Trabajador_TipoTrabajador w JOIN SBA_PantallaTactilPermiso_TipoTrabajadors p ON p.IDTipoTrabajador = w.ID;
CREATE VIEW VSBA_PantallaTactil_OrdenMenu_Trabajador AS
    SELECT w.IDPersona AS IDPersona, w.ID AS IDTipoTrabajador, m.IDPantallaTactilTipoPermiso AS IDPantallaTactilTipoPermiso, m.Posicion AS Posicion
    FROM VTRA_Trabajador_TipoTrabajador w JOIN SBA_PantallaTactil_OrdenMenus m ON m.IDTipoTrabajador = w.ID;
CREATE VIEW VPAC_AgendaClientes AS
    SELECT a.IDCliente AS IDCliente, a.Nombre AS Nombre, a.Alias AS Alias, COALESCE(c.Telefono, a.Telefono) AS Telefono, a.Favorito AS Favorito,
           a.Visible AS Visible, CASE WHEN a.IDTelefonoCentro IS NULL THEN 0 ELSE 1 END AS TelefonoCentro
    FROM PAC_AgendaClientes a LEFT JOIN PAC_TelefonoCentros c ON c.ID = a.IDTelefonoCentro;
CREATE VIEW VPAC_AgendaTipoTrabajadors AS
    SELECT c.ID AS IDTelefonoCentro, c.Nombre AS Expr1, c.Telefono AS Telefono, x.Favorito AS Favorito, x.Visible AS Visible, x.IDTipoTrabajador AS IDTipoTrabajador
    FROM PAC_TelefonoCentro_TipoTrabajadors x JOIN PAC_TelefonoCentros c ON c.ID = x.IDTelefonoCentro;

-- ZKTeco ProfaceX readers (part 038): persons' settings, templates and face photos; who each reader lets in or clocks.
CREATE TABLE ZK_ProfaceX_Usuarios (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), IDLector INTEGER REFERENCES REC_Recursos (ID),
    IDSede INTEGER, UsaCara BIT NOT NULL DEFAULT 0, UsaPalma BIT NOT NULL DEFAULT 0, UsaPassword BIT);
CREATE TABLE ZK_ProfaceX_Biometrics (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPersona INTEGER NOT NULL, Tipo TEXT, Indice INTEGER NOT NULL DEFAULT 0, Contenido TEXT);
CREATE TABLE ZK_ProfaceX_Caras (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPersona INTEGER NOT NULL, Contenido TEXT);
CREATE VIEW VZK_ProfaceX_ACC_Personas AS
    SELECT u.IDPersona, u.IDLector, p.NombreCompleto AS Nombre, p.PIN AS Password, u.UsaCara, u.UsaPalma, u.UsaPassword
    FROM ZK_ProfaceX_Usuarios u JOIN PAC_Personas p ON p.ID = u.IDPersona WHERE u.IDLector IS NOT NULL;
CREATE VIEW VZK_ProfaceX_PREA_Personas AS
    SELECT u.IDPersona, u.IDSede, p.NombreCompleto AS Nombre, p.PIN AS Password, u.UsaCara, u.UsaPalma, u.UsaPassword
    FROM ZK_ProfaceX_Usuarios u JOIN PAC_Personas p ON p.ID = u.IDPersona JOIN TRA_Trabajador t ON t.IDPersona = u.IDPersona;
ALTER TABLE ACC_Accesos ADD COLUMN UsaMascara BIT;
ALTER TABLE ACC_Accesos ADD COLUMN Temperatura REAL;
ALTER TABLE PREA_Fichaje ADD COLUMN IDTipoIdentificacion INTEGER;
ALTER TABLE PREA_Fichaje ADD COLUMN IDTrabajadorSupervisor INTEGER;
ALTER TABLE PAC_Imagens ADD COLUMN Formato TEXT;
ALTER TABLE PAC_Imagens ADD COLUMN Icono32 BLOB;
ALTER TABLE PAC_Imagens ADD COLUMN Nombre TEXT;
-- Part 030 (time attendance and access control: Bravero, Virdi, ZKTeco, Suprema readers).
ALTER TABLE TRA_Trabajador ADD COLUMN IDSede INTEGER REFERENCES PLA_Zonas (ID);
ALTER TABLE PREA_TipoIncidencia ADD COLUMN Codigo TEXT;
ALTER TABLE PREA_TipoIncidencia ADD COLUMN Nombre TEXT;
ALTER TABLE PREA_TipoIncidencia ADD COLUMN ActivarSalida BIT NOT NULL DEFAULT 0;
ALTER TABLE PREA_TipoIncidencia ADD COLUMN CodigoVirdi TEXT;
ALTER TABLE PREA_TipoIncidencia ADD COLUMN CodigoZKTeco INTEGER;
ALTER TABLE ACC_Personas ADD COLUMN FechaInicio DATETIME;
ALTER TABLE ACC_Personas ADD COLUMN Vigente INTEGER NOT NULL DEFAULT 1;
ALTER TABLE ACC_Perfils ADD COLUMN IDCalendario INTEGER REFERENCES PAC_Calendarios (ID);
ALTER TABLE ACC_Perfil_Recursos ADD COLUMN IDCalendario INTEGER REFERENCES PAC_Calendarios (ID);
ALTER TABLE PAC_CalendarioDias ADD COLUMN MinutoInicio INTEGER;
ALTER TABLE PAC_CalendarioDias ADD COLUMN MinutoFin INTEGER;
DROP VIEW VREC_Persona_Tarjetas;
CREATE VIEW VREC_Persona_Tarjetas AS
    SELECT IDPersona, NSerie AS Codigo, ID AS IDRecurso, IDTipoRecurso FROM REC_Recursos WHERE IDPersona IS NOT NULL AND NSerie IS NOT NULL;
CREATE VIEW VPREA_Persona_Tarjetas AS
    SELECT v.IDPersona, v.Codigo FROM VREC_Persona_Tarjetas v JOIN TRA_Trabajador t ON t.IDPersona = v.IDPersona;
CREATE TABLE SUP_Personas (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), ModoIdentificacion INTEGER NOT NULL DEFAULT 0);
CREATE TABLE VIR_Personas (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), FichajeConHuella BIT NOT NULL DEFAULT 0,
    FichajeConPIN BIT NOT NULL DEFAULT 0, FichajeConTarjeta BIT NOT NULL DEFAULT 1, UsarTodosMecanismos BIT, EsAdministradorVirdi BIT NOT NULL DEFAULT 0,
    AltaDiferida BIT NOT NULL DEFAULT 0);
CREATE TABLE VIR_Huellas (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPersona INTEGER NOT NULL, FingerID INTEGER NOT NULL DEFAULT 0, DatosHuella TEXT);
CREATE TABLE ZK_Personas (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), AltaDiferida BIT NOT NULL DEFAULT 0, FichajeConHuella BIT NOT NULL DEFAULT 0,
    FichajeConPIN BIT NOT NULL DEFAULT 0, FichajeConTarjeta BIT NOT NULL DEFAULT 1, EsAdministrador BIT NOT NULL DEFAULT 0, EstiloVerificacion INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ZK_Huellas (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPersona INTEGER NOT NULL REFERENCES ZK_Personas (IDPersona), FingerID INTEGER NOT NULL, Plantilla TEXT);
-- Bravero terminals: FichaConHuella 0 card, 1 print, 2 both; CodigoAlta the deferred enrolment code.
CREATE TABLE KIM_Personas (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), FichaConHuella INTEGER NOT NULL DEFAULT 0, DatosHuella BLOB, CodigoAlta TEXT);
CREATE VIEW VKIM_PREA_Personas AS
    SELECT k.IDPersona, t.IDSede, k.FichaConHuella, k.DatosHuella, p.PIN, k.CodigoAlta,
        (SELECT v.Codigo FROM VREC_Persona_Tarjetas v WHERE v.IDPersona = k.IDPersona LIMIT 1) AS CodigoTarjeta
    FROM KIM_Personas k JOIN PAC_Personas p ON p.ID = k.IDPersona JOIN TRA_Trabajador t ON t.IDPersona = k.IDPersona;
CREATE VIEW VKIM_ACC_Personas AS
    SELECT k.IDPersona, pr.IDRecurso AS IDLector, k.FichaConHuella, k.DatosHuella, p.PIN AS Pin, k.CodigoAlta,
        (SELECT v.Codigo FROM VREC_Persona_Tarjetas v WHERE v.IDPersona = k.IDPersona LIMIT 1) AS CodigoTarjeta
    FROM KIM_Personas k JOIN PAC_Personas p ON p.ID = k.IDPersona JOIN ACC_Personas a ON a.IDPersona = k.IDPersona
        JOIN ACC_Perfil_Recursos pr ON pr.IDPerfil = a.IDPerfil WHERE a.Vigente <> 0;

-- NX1071 consoles (part 034): the reasons' images and NX0389 icon codes.
ALTER TABLE SBA_TipoMotivoAccions ADD COLUMN IDImagen INTEGER REFERENCES PAC_Imagens (ID);
ALTER TABLE SBA_TipoMotivoAccions ADD COLUMN CodigoImagen INTEGER;

-- Location by RoamAlert tags (part 035): firmware, location profiles, calendar rules, zones on plans; the last
-- position of each resource and person (VLOC_*) comes from LOC_Localizacions (035, 031) and LOC_Posiciones (055).
CREATE TABLE LOC_Firmwares (IDTipoDispositivo INTEGER PRIMARY KEY, Version TEXT, FechaCarga DATETIME, FechaFichero DATETIME NOT NULL, Firmware BLOB);
CREATE TABLE LOC_Perfils (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre TEXT, MaxTiempoFueraDeZonasPermitidas INTEGER NOT NULL DEFAULT 0);
CREATE TABLE LOC_Perfil_Personas (IDPersona INTEGER PRIMARY KEY REFERENCES PAC_Personas (ID), IDPerfil INTEGER REFERENCES LOC_Perfils (ID), IDPerfilIndividual INTEGER REFERENCES LOC_Perfils (ID));
CREATE TABLE LOC_Perfil_Recursos (IDRecurso INTEGER PRIMARY KEY REFERENCES REC_Recursos (ID), IDPerfil INTEGER REFERENCES LOC_Perfils (ID), IDPerfilIndividual INTEGER REFERENCES LOC_Perfils (ID));
CREATE TABLE LOC_Perfil_Zonas (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPerfil INTEGER NOT NULL REFERENCES LOC_Perfils (ID), IDZona INTEGER NOT NULL REFERENCES PLA_Zonas (ID), Permitida BIT NOT NULL DEFAULT 0, MaxTiempoParaAlarma INTEGER, IDCalendario INTEGER REFERENCES PAC_Calendarios (ID));
CREATE TABLE LOC_Perfil_GrupoAcompañAntes (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDPerfil INTEGER NOT NULL REFERENCES LOC_Perfils (ID), IDGrupo INTEGER NOT NULL);
CREATE TABLE PAC_ReglaCalendarios (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDCalendario INTEGER NOT NULL REFERENCES PAC_Calendarios (ID), Orden INTEGER NOT NULL DEFAULT 0, FechaInicio DATETIME, FechaFin DATETIME);
CREATE TABLE PLA_PosicionZonaEnPlanos (ID INTEGER NOT NULL REFERENCES PLA_Zonas (ID), IDPlano INTEGER NOT NULL REFERENCES PLA_Zonas (ID), Posicion INTEGER NOT NULL DEFAULT 0, X REAL NOT NULL, Y REAL NOT NULL, Width REAL NOT NULL, Height REAL NOT NULL);
CREATE VIEW VPLA_PosicionZonaEnPlanos AS SELECT ID, IDPlano, Posicion, X, Y, Width, Height FROM PLA_PosicionZonaEnPlanos;
ALTER TABLE PLA_Zonas ADD COLUMN IDImagen INTEGER REFERENCES PAC_Imagens (ID);
ALTER TABLE PAC_Imagens ADD COLUMN TamX INTEGER;
ALTER TABLE PAC_Imagens ADD COLUMN TamY INTEGER;
CREATE VIEW VLOC_Posiciones AS
    SELECT p.ID, p.IDRecurso, r.IDPersona, p.Fecha, p.IDZona, p.IDZonaPlano, NULL AS X, NULL AS Y, NULL AS IDRecursoTag
        FROM LOC_Posiciones p JOIN REC_Recursos r ON r.ID = p.IDRecurso
    UNION ALL
    SELECT -l.ID, COALESCE(l.IDRecursoLocalizado, CASE WHEN l.IDPersonaLocalizada IS NULL THEN l.IDRecursoTag END), l.IDPersonaLocalizada,
        l.Fecha, l.IDZona, l.IDZonaPlano, l.X, l.Y, l.IDRecursoTag FROM LOC_Localizacions l;
CREATE VIEW VLOC_Recursos AS
    SELECT v.IDRecurso, v.Fecha, v.IDZona, v.IDZonaPlano, v.X, v.Y, v.IDRecursoTag FROM VLOC_Posiciones v
    WHERE v.IDRecurso IS NOT NULL AND v.ID = (SELECT w.ID FROM VLOC_Posiciones w WHERE w.IDRecurso = v.IDRecurso ORDER BY w.Fecha DESC, w.ID DESC LIMIT 1);
CREATE VIEW VLOC_Personas AS
    SELECT v.IDPersona, v.Fecha, v.IDZona, v.IDZonaPlano, v.X, v.Y, v.IDRecursoTag FROM VLOC_Posiciones v
    WHERE v.IDPersona IS NOT NULL AND v.ID = (SELECT w.ID FROM VLOC_Posiciones w WHERE w.IDPersona = v.IDPersona ORDER BY w.Fecha DESC, w.ID DESC LIMIT 1);

-- MIRERIX migration (part 045): persons' NSS and address, clients' situations, presence profiles' names, the staff
-- in a room during a firing, and the kinds of identification and of punch its clock-in export reads.
ALTER TABLE PAC_Personas ADD COLUMN NSS TEXT;
CREATE TABLE PAC_Direccions (ID INTEGER PRIMARY KEY AUTOINCREMENT, Calle TEXT, Direccion TEXT, CodigoPostal TEXT, Ciudad TEXT, IDProvincia INTEGER);
ALTER TABLE PAC_Personas ADD COLUMN IDDireccion INTEGER REFERENCES PAC_Direccions (ID);
CREATE TABLE CLI_SituacionClientes (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDCliente INTEGER NOT NULL REFERENCES CLI_Clientes (IDPersona),
    IDTipoSituacionCliente INTEGER NOT NULL, IDTipoMotivoSituacionCliente INTEGER NOT NULL, Fecha DATETIME NOT NULL, Observaciones TEXT);
ALTER TABLE PREA_Perfil ADD COLUMN Nombre TEXT;
CREATE VIEW SBA_PersonalEnHabitacion AS
    SELECT a.IDDisparo AS IDDisparoAviso, p.IDPersonal, p.FechaInicio, p.FechaFin FROM SBA_Presencia_Atencions a JOIN SBA_Presencias p ON p.ID = a.IDPresencia;
CREATE TABLE ACC_TipoIdentificacion (ID INTEGER PRIMARY KEY, Nombre TEXT);
INSERT INTO ACC_TipoIdentificacion (ID, Nombre) VALUES (0, 'Desconocido'), (1, 'Tarjeta'), (2, 'Huella'), (3, 'PIN'), (4, 'Manual'), (5, 'Multiple');
CREATE TABLE PREA_TipoAccion (ID INTEGER PRIMARY KEY, Nombre TEXT);
INSERT INTO PREA_TipoAccion (ID, Nombre) VALUES (1, 'Entrada'), (2, 'Salida');
CREATE TABLE SAT_FirmwareDispositivos (IDTipoDispositivo INTEGER PRIMARY KEY, Firmware TEXT);
CREATE VIEW VREC_Persona_NewUCRs AS SELECT IDPersona, ID AS IDRecurso, NSerie AS Codigo FROM REC_Recursos WHERE IDTipoRecurso = -130;
