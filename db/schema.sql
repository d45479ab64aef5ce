-- Tablas y columnas que usa el SQL de src/, en SQL que aceptan SQL Server y PostgreSQL.

CREATE TABLE CLIENTE (
    CliEmp            CHAR(8)       NOT NULL,
    CliId             NUMERIC(10,0) NOT NULL,
    CliRuc            VARCHAR(20),
    CliNom            VARCHAR(100),
    CliPosicionMapLat VARCHAR(30),
    CliPosicionMapLon VARCHAR(30),
    PRIMARY KEY (CliEmp, CliId)
);

CREATE TABLE SUCCLI (
    SucCliEmp          CHAR(8)       NOT NULL,
    SucCliId           NUMERIC(10,0) NOT NULL,
    SucCliSuc          CHAR(2)       NOT NULL,
    SucCliSucNom       VARCHAR(100),
    SucCliLatitudMaps  VARCHAR(30),
    SucCliLongitudMaps VARCHAR(30),
    PRIMARY KEY (SucCliEmp, SucCliId, SucCliSuc),
    FOREIGN KEY (SucCliEmp, SucCliId) REFERENCES CLIENTE (CliEmp, CliId)
);

CREATE TABLE FRACCION (
    FracEmp     CHAR(8)  NOT NULL,
    FracId      CHAR(50) NOT NULL,
    FracGeoData VARCHAR(500),
    PRIMARY KEY (FracEmp, FracId)
);

CREATE TABLE LOTE (
    LoteEmp     CHAR(8)  NOT NULL,
    LoteId      CHAR(50) NOT NULL,
    LoteFrac    CHAR(50) NOT NULL,
    LoteGeoData VARCHAR(500),
    PRIMARY KEY (LoteEmp, LoteId),
    FOREIGN KEY (LoteEmp, LoteFrac) REFERENCES FRACCION (FracEmp, FracId)
);

CREATE TABLE RUBRO (
    RubroId   CHAR(8) NOT NULL,
    RubroDesc VARCHAR(100),
    PRIMARY KEY (RubroId)
);

CREATE TABLE TIPOCLI (
    TipoCliEmp  CHAR(8) NOT NULL,
    TipoCliId   INTEGER NOT NULL,
    TipoCliDesc VARCHAR(100),
    PRIMARY KEY (TipoCliEmp, TipoCliId)
);
