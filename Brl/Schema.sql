-- Schema of the program's database (PostgreSQL in place of SQL Server). Run once per process by
-- clsBrlDb on its first open; every statement may run again.
-- Names are unquoted, so PostgreSQL folds them to lower case; the Brl reads columns by name.

CREATE SEQUENCE IF NOT EXISTS MiBackupTimeStamp;

CREATE TABLE IF NOT EXISTS DestinoDeRespaldo (
    Consecutivo serial PRIMARY KEY,
    Tipo integer NOT NULL DEFAULT 0,
    Locacion text,
    KeyHash text,
    GuardarCredenciales boolean NOT NULL DEFAULT false,
    Cuenta text,
    Clave text,
    ConfirmarClave text,
    fldTimeStamp bigint NOT NULL DEFAULT nextval('MiBackupTimeStamp')
);

CREATE TABLE IF NOT EXISTS Bitacora (
    Consecutivo serial PRIMARY KEY,
    Fecha timestamp NOT NULL,
    Equipo text,
    BaseDeDatos text,
    TipoDeEvento integer NOT NULL DEFAULT 0,
    Resultado integer NOT NULL DEFAULT 0,
    Detalle text,
    TamanoDelRespaldo bigint NOT NULL DEFAULT 0,
    TiempoDeSubida bigint NOT NULL DEFAULT 0,
    SubidoA text,
    SiglasDelPrograma text,
    VersionDelPrograma text,
    VersionDeBaseDeDatos text,
    NombreDelRespaldo text,
    VersionDeMiBackup text,
    NombreOperador text,
    FechaUltimaModificacion timestamp NOT NULL,
    fldTimeStamp bigint NOT NULL DEFAULT nextval('MiBackupTimeStamp')
);

CREATE TABLE IF NOT EXISTS MiBackupStts (
    Secuencial integer PRIMARY KEY,
    RutaLocalDeRespaldo text,
    BorrarRespaldosViejos boolean NOT NULL DEFAULT false,
    IdFiscalDelCliente text,
    EnviarNotificaciones boolean NOT NULL DEFAULT false,
    EmailParaNotificaciones text,
    TelefonoParaNotificaciones text,
    NombreOperador text,
    FechaUltimaModificacion timestamp NOT NULL,
    fldTimeStamp bigint NOT NULL DEFAULT nextval('MiBackupTimeStamp')
);

CREATE TABLE IF NOT EXISTS Respaldo (
    ID text PRIMARY KEY,
    IDTareaProgramada text,
    Fecha timestamp NOT NULL,
    BaseDeDatos text,
    ServidorDeOrigen text,
    TipoDeRespaldo integer NOT NULL DEFAULT 0,
    TamanoDelRespaldo bigint NOT NULL DEFAULT 0,
    TiempoDeSubida bigint NOT NULL DEFAULT 0,
    ConsecutivoDestinoDeRespaldo integer NOT NULL DEFAULT 0,
    Destino text,
    NombreDelRespaldo text,
    Locacion text,
    VersionDelPrograma text,
    VersionDeBaseDeDatos text,
    VersionDeMiBackup text,
    AlojadoEnLaNube boolean NOT NULL DEFAULT false,
    CompartidoConCyretra boolean NOT NULL DEFAULT false,
    fldTimeStamp bigint NOT NULL DEFAULT nextval('MiBackupTimeStamp')
);

CREATE TABLE IF NOT EXISTS TareaProgramada (
    ID text PRIMARY KEY,
    Nombre text,
    RespaldarLunes boolean NOT NULL DEFAULT false,
    RespaldarMartes boolean NOT NULL DEFAULT false,
    RespaldarMiercoles boolean NOT NULL DEFAULT false,
    RespaldarJueves boolean NOT NULL DEFAULT false,
    RespaldarViernes boolean NOT NULL DEFAULT false,
    RespaldarSabado boolean NOT NULL DEFAULT false,
    RespaldarDomingo boolean NOT NULL DEFAULT false,
    RespaldarALaHora interval NOT NULL DEFAULT '0',
    TipoDeRespaldo integer NOT NULL DEFAULT 0,
    ComprimirCopiaDeSeguridad boolean NOT NULL DEFAULT false,
    ModoDeAutenticacionSQLServer integer NOT NULL DEFAULT 0,
    UsuarioSQLServer text,
    ClaveSQLServer text,
    NombreOperador text,
    FechaUltimaModificacion timestamp NOT NULL,
    fldTimeStamp bigint NOT NULL DEFAULT nextval('MiBackupTimeStamp')
);

-- Consecutivo is the line number within the task (1, 2, ...), given when the task is saved.
CREATE TABLE IF NOT EXISTS TareaProgramadaDetBaseDeDatos (
    IDTareaProgramada text NOT NULL REFERENCES TareaProgramada (ID) ON DELETE CASCADE,
    Consecutivo integer NOT NULL,
    Servidor text,
    Nombre text,
    PRIMARY KEY (IDTareaProgramada, Consecutivo)
);

CREATE TABLE IF NOT EXISTS TareaProgramadaDetDestinoDeRespaldo (
    IDTareaProgramada text NOT NULL REFERENCES TareaProgramada (ID) ON DELETE CASCADE,
    ConsecutivoDestinoDeRespaldo integer NOT NULL,
    PRIMARY KEY (IDTareaProgramada, ConsecutivoDestinoDeRespaldo)
);
