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
    Descripcion TEXT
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
    Nombre TEXT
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
    IDTipoZona INTEGER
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
    SELECT z.ID AS IDZona, a.IDCliente AS IDCliente
    FROM PLA_Zonas z JOIN PLA_AsignacionPlazas a ON a.IDPlaza = z.IDPlaza
    WHERE a.FechaFin IS NULL;

CREATE TABLE PAC_Personas (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NombreCompleto TEXT,
    PIN TEXT
);

-- Nurse consoles (part 028): workers' groups and users' profiles, clients, cards, action reasons.
CREATE TABLE TRA_GrupoTrabajadors (
    ID INTEGER PRIMARY KEY,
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
    ID INTEGER PRIMARY KEY AUTOINCREMENT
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
    Activo BIT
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
    Configuracion TEXT
);

CREATE TABLE SBA_TipoMotivoAccion_TipoTrabajadors (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IDTipoMotivoAccion INTEGER NOT NULL REFERENCES SBA_TipoMotivoAccions (ID),
    IDTipoAccion INTEGER NOT NULL
);

CREATE VIEW VSBA_AvisoInformacionAgrupadas AS
    SELECT d.ID AS IDDisparoAviso, a.ID AS IDAviso, a.IDTipoAviso AS IDTipoAviso, d.Vivo AS DisparoVivo, d.Fecha AS FechaDisparo,
           a.IDZona AS IDZona, z.Nombre AS Zona, a.Texto AS TextoAviso, o.Nombre AS Origen, a.IDReferencia AS IDReferencia
    FROM SBA_DisparoAvisos d JOIN SBA_Avisos a ON a.ID = d.IDAviso
    LEFT JOIN PLA_Zonas z ON z.ID = a.IDZona
    LEFT JOIN REC_Recursos o ON o.ID = a.IDOrigen AND a.IDTipoOrigen = 3;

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
