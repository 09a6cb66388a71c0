-- Tablas de referencia.
CREATE TABLE SEGURI_PANTALLAS (empresa VARCHAR(3), sucursal BIGINT, usuario VARCHAR(30), modulo INT, pantalla VARCHAR(10),
  nombre VARCHAR(100), guardar TINYINT(1), modificar TINYINT(1), eliminar TINYINT(1), consultar TINYINT(1), suc TINYINT(1),
  ayuda VARCHAR(200), paquete VARCHAR(100));
CREATE TABLE SOL_SEGURO_REF_RAMOS (id INT PRIMARY KEY, descripcion VARCHAR(100), grupo VARCHAR(2), grupo_ramo INT,
  primaminima DOUBLE, primadeposito DOUBLE, generaFactura TINYINT(1), tasa_SIB DOUBLE, tasa_SSC DOUBLE, tasa_IVA DOUBLE,
  cobertura_incendio INT, cobertura_terremoto INT, clausula_flotante INT, objeto_mercaderia INT);
CREATE TABLE genParametros (gen_empresa VARCHAR(3), gen_sucursal BIGINT, gen_codigo INT, gen_contenido1 VARCHAR(100), gen_contenido2 VARCHAR(100));
CREATE TABLE SOL_SEGURO_AUTORIZACION_RAMOS (ID_RAMO INT, ID_DOCUMENTO INT);
CREATE TABLE SOL_SEGURO_FACTURAS (numero VARCHAR(20), ciaId VARCHAR(3), sucursal BIGINT, ramo INT, poliza INT, anexo VARCHAR(10),
  fecha DATETIME, tipo_documento_comercial CHAR(1), subtotal DOUBLE, iva DOUBLE, total DOUBLE, estado CHAR(1) DEFAULT 'V');
CREATE TABLE SOL_DOCELECTRONICOS_PARAMETROS (DOCE_CODIGO INT, DOCE_SUCURSAL INT, DOCE_CONTENIDO1 VARCHAR(100));
CREATE TABLE SOL_SEGURO_ENTIDAD_ACLA (ACLA_TIP_ENT INT, ACLA_CLASIFI VARCHAR(6), ACLA_VCLASIF VARCHAR(6), ACLA_ID INT);
CREATE TABLE SOL_ENTIDADES_VCLA (VCLA_TIPENT INT, VCLA_TIPCLA VARCHAR(6), VCLA_CODIGO VARCHAR(6), VCLA_DESCRIP VARCHAR(100));
CREATE TABLE SOL_ENTIDADES_TCLA (TCLA_TIPO_ENTI INT, TCLA_CODIGO VARCHAR(6));
CREATE TABLE SOL_ENTIDADES (id INT PRIMARY KEY, nombre VARCHAR(150), identificacion VARCHAR(13), actividadEconomica VARCHAR(100));
-- Contratos de reaseguro por ramo (tipo_contratoFK 53: cuota parte, con su porcentaje cedido).
CREATE TABLE SOL_SEGURO_REASEGURO_CEDIDO (id_reaseguro_cedido INT, ejercicio VARCHAR(4), ramo INT, tipo_contratoFK INT,
  limite DOUBLE, porcentaje DOUBLE);
CREATE TABLE SOL_SEGURO_POLIZAS_IMPRESIONES (ciaId VARCHAR(3), sucursal BIGINT, ramo INT, poliza INT, anexo VARCHAR(10),
  usuario VARCHAR(30), fecha DATETIME);
-- Perfiles que aprueban los temporales de un ramo y tipo de documento, en su orden, y las aprobaciones dadas.
CREATE TABLE SEGURI_AUTORIZACION_APROBADORES (empresa VARCHAR(3), ramo INT, tipo_documento INT, perfil VARCHAR(50),
  descripcion VARCHAR(100), usuario VARCHAR(30), orden INT);
CREATE TABLE SOL_SEGURO_POLIZA_APROBACIONES (ciaId VARCHAR(3), sucursal BIGINT, ramo INT, poliza INT, anexo VARCHAR(10),
  perfil VARCHAR(50), usuario VARCHAR(30), fecha DATETIME);
-- Listas negras (por entidad) y el archivo de la lista Clinton; las pólizas con intervinientes en ellas.
CREATE TABLE SOL_SEGURO_ENTIDAD_LISTA_NEGRA (entidad INT, Lista VARCHAR(60), Motivo VARCHAR(200));
CREATE TABLE SOL_SEGURO_LISTA_CLINTON (Archivo LONGBLOB);
CREATE TABLE SOL_SEGURO_POLIZAS_LISTAS_NEGRAS (ciaId VARCHAR(3), sucursal BIGINT, ramo INT, poliza INT, anexo VARCHAR(10),
  entidad INT, calidad VARCHAR(20), fecha DATETIME);
-- Correo: destinatarios por módulo y el servidor.
CREATE TABLE SEGURI_CORREOS_GRUPO (empresa VARCHAR(3), modulo VARCHAR(20), seguri_email VARCHAR(100));
CREATE TABLE SEGURI_SERVIDOR_CORREO (empresa VARCHAR(3), servidor VARCHAR(100), puerto INT, remitente VARCHAR(100));
-- Copia de código y vigencia de las pólizas emitidas (sp_SyncMySql).
CREATE TABLE SYNC_POLIZAS (codigo_poliza VARCHAR(40) PRIMARY KEY, vigencia_desde DATETIME, vigencia_hasta DATETIME);
-- Aprobadores (clave en SHA2-256) y las aprobaciones registradas.
CREATE TABLE SEGURI_USUARIOS (usuario VARCHAR(30), clave CHAR(64), aprobador TINYINT(1));
CREATE TABLE SEGURI_AUTORIZACIONES (modulo VARCHAR(20), asunto VARCHAR(200), solicitante VARCHAR(30), aprobador VARCHAR(30),
  pregunta VARCHAR(500), fecha DATETIME);
