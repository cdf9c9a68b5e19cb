-- Data of the stand-in application server: loaded into its in-memory SQLite database at start.
create table usuarios (cod_usua text primary key, clave text, tip_usua text, nom_usua text);
insert into usuarios values ('ADMIN', 'ADMIN', 'A', 'Administrador');
insert into usuarios values ('NOMINA', 'NOMINA', 'U', 'Analista de nomina');

create table empresas (cod_empr text primary key, nom_empr text);
insert into empresas values ('001', 'Empresa principal');
insert into empresas values ('002', 'Empresa filial');

create table programas (cod_prog text primary key, path text);
insert into programas values ('NMLIQUID', 'C:\Kactus\NmLiquid.exe');
insert into programas values ('NMEMPLEA', 'C:\Kactus\NmEmplea.exe');

create table empleados (cod_empl integer primary key, nom_empl text, cod_empr text);
insert into empleados values (1, 'Ana Gomez', '001');
insert into empleados values (2, 'Luis Perez', '001');
insert into empleados values (3, 'Marta Ruiz', '002');

create table salidas (cod_prog text, cod_usua text, cod_empr text, fecha datetime);

create table rmt (num_rmt integer primary key, cod_usua text, cod_empr text, datos text);
