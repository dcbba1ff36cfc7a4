-- Data of the Meta server stand-in: the weather of each location (codes are weather icon codes).
CREATE TABLE clima (codigo TEXT PRIMARY KEY, nombre TEXT, temp TEXT, code TEXT,
  min1 TEXT, max1 TEXT, code1 TEXT, min2 TEXT, max2 TEXT, code2 TEXT, min3 TEXT, max3 TEXT, code3 TEXT);
INSERT INTO clima VALUES ('28079', 'Madrid', '14', '32', '5', '16', '32', '6', '15', '30', '4', '12', '11');
INSERT INTO clima VALUES ('08019', 'Barcelona', '18', '30', '12', '19', '30', '13', '20', '28', '11', '17', '12');
INSERT INTO clima VALUES ('41091', 'Sevilla', '24', '36', '15', '27', '36', '16', '28', '32', '14', '25', '30');
INSERT INTO clima VALUES ('33044', 'Oviedo', '-1', '12', '-3', '11', '11', '5', '10', '12', '4', '9', '26');
-- Users for LOGIN, actions for ACCION and mail for SENDMAIL.
CREATE TABLE usuarios (usuario TEXT, clave TEXT, organizacion TEXT, tipo TEXT, nombre TEXT);
INSERT INTO usuarios VALUES ('ana', 'secreto', '1', 'admin', 'Ana García');
INSERT INTO usuarios VALUES ('luis', 'clave2', '1', 'usuario', 'Luis Pérez');
CREATE TABLE acciones (codigo TEXT, fecha TEXT);
CREATE TABLE correo (para TEXT, de TEXT, asunto TEXT, cuerpo TEXT);
