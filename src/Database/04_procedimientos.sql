-- Procedimientos. Cada uno devuelve los conjuntos de resultados, en el orden y con las columnas que leen sus llamadores.
DELIMITER //
CREATE PROCEDURE SOL_GEN_FECHA_SERVIDOR_C()
BEGIN
  SELECT NOW() AS fecha;
END //

-- Permisos del usuario de la sesión (@usuario) sobre una pantalla de un módulo.
CREATE PROCEDURE SOL_SEGURI_PANTALLA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pModulo INT, pPantalla VARCHAR(10))
BEGIN
  SELECT pantalla, nombre, guardar, modificar, eliminar, consultar, suc, ayuda, modulo, paquete
  FROM SEGURI_PANTALLAS
  WHERE empresa = pCiaId AND sucursal = pSucursal AND modulo = pModulo AND pantalla = pPantalla AND usuario = @usuario;
END //

CREATE PROCEDURE SOL_SEGURO_REF_RAMOS_C(pRamo INT)
BEGIN
  SELECT * FROM SOL_SEGURO_REF_RAMOS WHERE id = pRamo;
END //

-- Parámetros de la compañía y sucursal; todos con pCodigo NULL.
CREATE PROCEDURE SOL_GEN_PARAMETROS_C(pCiaId VARCHAR(3), pSucursal BIGINT, pCodigo INT)
BEGIN
  SELECT gen_codigo AS CODIGO, gen_contenido1 AS CONTENIDO1, gen_contenido2 AS CONTENIDO2 FROM genParametros
  WHERE gen_empresa = pCiaId AND gen_sucursal = pSucursal AND (pCodigo IS NULL OR gen_codigo = pCodigo);
END //

-- Datos de una entidad; todas con pEntidad NULL.
CREATE PROCEDURE SOL_FACTORING_ENTIDAD_DATOS(pEntidad INT, pTipo INT)
BEGIN
  SELECT id, nombre, actividadEconomica FROM SOL_ENTIDADES WHERE pEntidad IS NULL OR id = pEntidad ORDER BY nombre;
END //

CREATE PROCEDURE SOL_ENTIDAD_CLASIFICACION_C(pTipoEntidad INT, pClasificacion VARCHAR(6), pValor VARCHAR(6), pEntidad INT)
BEGIN
  SELECT v.VCLA_CODIGO, v.VCLA_DESCRIP FROM SOL_SEGURO_ENTIDAD_ACLA a
    JOIN SOL_ENTIDADES_VCLA v ON v.VCLA_TIPENT = a.ACLA_TIP_ENT AND v.VCLA_TIPCLA = a.ACLA_CLASIFI AND v.VCLA_CODIGO = a.ACLA_VCLASIF
  WHERE a.ACLA_TIP_ENT = pTipoEntidad AND a.ACLA_CLASIFI = pClasificacion AND (pValor IS NULL OR a.ACLA_VCLASIF = pValor) AND a.ACLA_ID = pEntidad;
END //

-- Contratos de reaseguro del ramo con sus límites.
CREATE PROCEDURE SOL_SEGURO_REASEGURO_CEDIDO_LIMITESRAMO_C(pCiaId VARCHAR(3), pSucursal BIGINT, pPoliza INT, pRamo INT, pFechaEmision DATETIME, pSubseccion VARCHAR(10))
BEGIN
  SELECT id_reaseguro_cedido, ejercicio, tipo_contratoFK, limite, porcentaje FROM SOL_SEGURO_REASEGURO_CEDIDO WHERE ramo = pRamo;
END //

CREATE PROCEDURE SOL_SEGURO_POLIZAS_IMPRESIONES_A(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  INSERT INTO SOL_SEGURO_POLIZAS_IMPRESIONES VALUES (pCiaId, pSucursal, pRamo, pPoliza, pAnexo, @usuario, NOW());
END //

CREATE PROCEDURE SEGURI_AUTORIZACION_APROBADORES(pRamo INT, pTipoDocumento INT, pCiaId VARCHAR(3))
BEGIN
  SELECT perfil, usuario, orden FROM SEGURI_AUTORIZACION_APROBADORES
  WHERE empresa = pCiaId AND ramo = pRamo AND tipo_documento = pTipoDocumento ORDER BY orden;
END //

-- Los documentos de la póliza, y su último anexo emitido (de la renovación de pAnexo si se da; el propio pAnexo si no hay emitidos).
CREATE PROCEDURE SOL_SEGURO_POLIZAS_BUSCAR_C2(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM SOL_SEGURO_POLIZAS WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza
                 AND (pAnexo IS NULL OR anexo = pAnexo)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No existe el documento indicado';
  END IF;
  SELECT ciaId, sucursal, ramo, poliza, anexo, tipo_documento, status FROM SOL_SEGURO_POLIZAS
  WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza ORDER BY anexo;
  SELECT COALESCE(MAX(u.anexo), pAnexo) AS anexo FROM SOL_SEGURO_POLIZAS u
  WHERE u.ciaId = pCiaId AND u.sucursal = pSucursal AND u.ramo = pRamo AND u.poliza = pPoliza AND u.status = 'E'
    AND (pAnexo IS NULL OR u.renovacion = (SELECT renovacion FROM SOL_SEGURO_POLIZAS
                                          WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo));
END //

CREATE PROCEDURE SOL_SEGURO_POLIZA_ANEXO_ULTIMA_RENOVACION_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT)
BEGIN
  SELECT COALESCE(MAX(renovacion), '000') AS renovacion FROM SOL_SEGURO_POLIZAS
  WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND status = 'E';
END //

-- Recorre las tablas del documento con la sentencia indicada sobre su clave: SELECT (las 43, en orden), ACUMULADO o
-- PARCIAL (las del acumulado o del parcial, en su orden), DELETE (todas) o REEMPLAZO (todas salvo el asiento contable).
CREATE PROCEDURE SOL_DOCUMENTO_TABLAS(pSentencia VARCHAR(10), pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  FOR t IN (SELECT tabla FROM TABLAS_DEL_DOCUMENTO
            WHERE CASE pSentencia WHEN 'SELECT' THEN orden <= 43 WHEN 'ACUMULADO' THEN orden_acumulado IS NOT NULL
                                  WHEN 'PARCIAL' THEN orden_parcial IS NOT NULL WHEN 'REEMPLAZO' THEN tabla NOT LIKE 'Movimientos Contables%' ELSE TRUE END
            ORDER BY CASE pSentencia WHEN 'ACUMULADO' THEN orden_acumulado WHEN 'PARCIAL' THEN orden_parcial ELSE orden END) DO
    EXECUTE IMMEDIATE CONCAT(IF(pSentencia IN ('DELETE', 'REEMPLAZO'), 'DELETE', 'SELECT *'), ' FROM `', t.tabla,
      '` WHERE ciaId = ? AND sucursal = ? AND ramo = ? AND poliza = ? AND anexo = ?') USING pCiaId, pSucursal, pRamo, pPoliza, pAnexo;
  END FOR;
END //

-- Un documento con sus 43 tablas, en el orden de SetPolizaTablesNames.
CREATE PROCEDURE SOL_SEGURO_POLIZA_ANEXO_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  CALL SOL_DOCUMENTO_TABLAS('SELECT', pCiaId, pSucursal, pRamo, pPoliza, pAnexo);
END //

-- Elimina un documento temporal con todas sus tablas y sus aprobaciones.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_TEMPORALES_E(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  IF EXISTS (SELECT 1 FROM SOL_SEGURO_POLIZAS WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza
             AND anexo = pAnexo AND status = 'T') THEN
    CALL SOL_DOCUMENTO_TABLAS('DELETE', pCiaId, pSucursal, pRamo, pPoliza, pAnexo);
    DELETE FROM SOL_SEGURO_POLIZA_APROBACIONES WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  END IF;
END //

-- El acumulado de la póliza hasta un anexo: la fila del anexo con los montos sumados (monto x signo) sobre los documentos
-- emitidos de su renovación hasta él (o el propio documento si es temporal), y sus riesgos tal como quedan tras él.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_ACUMULADO(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS acumulado;
  CREATE TEMPORARY TABLE acumulado AS SELECT * FROM SOL_SEGURO_POLIZAS
    WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  IF NOT EXISTS (SELECT 1 FROM acumulado) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No existe el documento indicado';
  END IF;
  FOR m IN (SELECT column_name AS monto FROM information_schema.columns WHERE table_schema = DATABASE()
            AND table_name = 'SOL_SEGURO_POLIZAS' AND data_type = 'double' AND column_name NOT IN ('limite')
            AND column_name NOT LIKE 'tasa%') DO
    EXECUTE IMMEDIATE CONCAT('UPDATE acumulado a SET ', m.monto, ' = (SELECT SUM(p.', m.monto, ' * p.signo) FROM SOL_SEGURO_POLIZAS p',
      ' WHERE p.ciaId = a.ciaId AND p.sucursal = a.sucursal AND p.ramo = a.ramo AND p.poliza = a.poliza AND ((p.renovacion = a.renovacion',
      ' AND p.status = ''E'' AND p.anexo <= a.anexo) OR (p.anexo = a.anexo AND p.status = ''T'')))');
  END FOR;
  SELECT * FROM acumulado;
  DROP TEMPORARY TABLE acumulado;
  CALL SOL_DOCUMENTO_TABLAS('ACUMULADO', pCiaId, pSucursal, pRamo, pPoliza, pAnexo);
END //

-- V: las listas negras en que está la entidad; C: el archivo de la lista Clinton.
CREATE PROCEDURE SP_SOL_SEGURO_ENTIDAD_LISTA_NEGRA_PEP_AME(pNombre VARCHAR(150), pIdentificacion VARCHAR(20), pTipo CHAR(1),
  pLista VARCHAR(60), pMotivo VARCHAR(200), pEntidad INT)
BEGIN
  IF pTipo = 'V' THEN
    SELECT Lista, Motivo FROM SOL_SEGURO_ENTIDAD_LISTA_NEGRA WHERE entidad = pEntidad;
  ELSE
    SELECT Archivo FROM SOL_SEGURO_LISTA_CLINTON;
  END IF;
END //

CREATE PROCEDURE SP_SOL_SEGURO_POLIZAS_LISTAS_NEGRAS_AME(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10),
  pEntidad INT, pCalidad VARCHAR(20))
BEGIN
  INSERT INTO SOL_SEGURO_POLIZAS_LISTAS_NEGRAS VALUES (pCiaId, pSucursal, pRamo, pPoliza, pAnexo, pEntidad, pCalidad, NOW());
END //

-- Destinatarios del módulo y el servidor de correo.
CREATE PROCEDURE SEGURI_SEND_CORREOS_GRUPO(pEmpresa VARCHAR(3), pModulo VARCHAR(20))
BEGIN
  SELECT seguri_email FROM SEGURI_CORREOS_GRUPO WHERE empresa = pEmpresa AND modulo = pModulo;
  SELECT servidor, puerto, remitente FROM SEGURI_SERVIDOR_CORREO WHERE empresa = pEmpresa;
END //

CREATE PROCEDURE sp_SyncMySql(pCodigo VARCHAR(40), pDesde DATETIME, pHasta DATETIME)
BEGIN
  REPLACE INTO SYNC_POLIZAS VALUES (pCodigo, pDesde, pHasta);
END //

-- Asiento del documento emitido (cuentas por cobrar contra primas e impuestos; al revés en una nota de crédito) y su
-- factura (o nota de crédito), cuyo subtotal lleva la base con IVA y la base sin IVA.
CREATE PROCEDURE SOL_SEGURO_ASIENTO_POLIZA(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10), pTipo CHAR(1), pFecha DATETIME)
BEGIN
  DECLARE vNumero VARCHAR(20);
  SELECT CONCAT('001-001-', LPAD(COUNT(*) + 1, 9, '0')) INTO vNumero FROM SOL_SEGURO_FACTURAS WHERE ciaId = pCiaId FOR UPDATE;
  INSERT INTO SOL_SEGURO_FACTURAS (numero, ciaId, sucursal, ramo, poliza, anexo, fecha, tipo_documento_comercial, subtotal, iva, total)
    SELECT vNumero, ciaId, sucursal, ramo, poliza, anexo, pFecha, tipo_documento_comercial, ROUND(base_imponible_IVA + base_imponible, 2), iva, total FROM SOL_SEGURO_POLIZAS
    WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  INSERT INTO `Movimientos Contables`
    SELECT ciaId, sucursal, ramo, poliza, anexo, cuenta, IF(tipo_documento_comercial = 'C', haber, debe), IF(tipo_documento_comercial = 'C', debe, haber) FROM (
      SELECT *, 'Cuentas por cobrar asegurados' AS cuenta, total AS debe, 0 AS haber FROM SOL_SEGURO_FACTURAS WHERE numero = vNumero
      UNION ALL SELECT *, 'Primas emitidas', 0, subtotal FROM SOL_SEGURO_FACTURAS WHERE numero = vNumero
      UNION ALL SELECT *, 'IVA por pagar', 0, iva FROM SOL_SEGURO_FACTURAS WHERE numero = vNumero) asiento;
  SELECT vNumero AS numero_comprobante;
END //

-- Lo que lleva el comprobante electrónico de una factura: la factura, la póliza (sus bases con y sin IVA), el comprador (el pagador), la factura
-- original de la póliza (para las notas de crédito) y los datos del emisor.
CREATE PROCEDURE SOL_DOCELECTRONICOS_FACTURA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pNumero VARCHAR(20))
BEGIN
  SELECT f.numero, f.fecha, f.subtotal, f.iva, f.total, f.ramo, p.codigo_poliza, p.base_imponible_IVA, p.base_imponible, e.nombre AS comprador, e.identificacion,
         o.numero AS factura_original, o.fecha AS fecha_original,
         MAX(IF(d.DOCE_CODIGO = 2, d.DOCE_CONTENIDO1, NULL)) AS ruc, MAX(IF(d.DOCE_CODIGO = 3, d.DOCE_CONTENIDO1, NULL)) AS razon_social,
         MAX(IF(d.DOCE_CODIGO = 4, d.DOCE_CONTENIDO1, NULL)) AS ambiente, MAX(IF(d.DOCE_CODIGO = 5, d.DOCE_CONTENIDO1, NULL)) AS dir_matriz
  FROM SOL_SEGURO_FACTURAS f
    JOIN SOL_SEGURO_POLIZAS p ON p.ciaId = f.ciaId AND p.sucursal = f.sucursal AND p.ramo = f.ramo AND p.poliza = f.poliza AND p.anexo = f.anexo
    LEFT JOIN SOL_ENTIDADES e ON e.id = p.pagador
    LEFT JOIN SOL_SEGURO_FACTURAS o ON o.numero = (SELECT MIN(numero) FROM SOL_SEGURO_FACTURAS WHERE ciaId = f.ciaId AND sucursal = f.sucursal
                                                  AND ramo = f.ramo AND poliza = f.poliza AND tipo_documento_comercial = 'F')
    JOIN SOL_DOCELECTRONICOS_PARAMETROS d ON d.DOCE_SUCURSAL = pSucursal
  WHERE f.ciaId = pCiaId AND f.numero = pNumero
  GROUP BY f.numero;
END //

-- Documentos emitidos de la compañía y sucursal que contienen el texto (código, asegurado o ramo). pModo 0: todos;
-- 1: el último anexo de cada póliza; 2: el último anexo de la renovación anterior a la última.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_BUSQUEDA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pTexto VARCHAR(100), pModo INT)
BEGIN
  SELECT p.sucursal AS sucursalId, p.ramo AS ramoId, r.descripcion AS ramo, p.poliza AS numpoliza, p.anexo, p.codigo_poliza, p.tipo_documento,
         p.fecha_emision, p.vigencia_desde, p.vigencia_hasta, e.nombre AS asegurado
  FROM SOL_SEGURO_POLIZAS p JOIN SOL_SEGURO_REF_RAMOS r ON r.id = p.ramo LEFT JOIN SOL_ENTIDADES e ON e.id = p.asegurado
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.status = 'E'
    AND CONCAT_WS(' ', p.codigo_poliza, e.nombre, r.descripcion) LIKE CONCAT('%', COALESCE(pTexto, ''), '%')
    AND (pModo = 0 OR p.anexo = (SELECT MAX(u.anexo) FROM SOL_SEGURO_POLIZAS u WHERE u.ciaId = p.ciaId AND u.sucursal = p.sucursal
                                 AND u.ramo = p.ramo AND u.poliza = p.poliza AND u.status = 'E'
                                 AND (pModo = 1 OR u.renovacion < (SELECT MAX(v.renovacion) FROM SOL_SEGURO_POLIZAS v WHERE v.ciaId = p.ciaId
                                      AND v.sucursal = p.sucursal AND v.ramo = p.ramo AND v.poliza = p.poliza AND v.status = 'E'))))
  ORDER BY p.ramo, p.poliza, p.anexo;
END //

-- Pólizas flotantes del ramo: el último anexo emitido de cada póliza que lleva la cláusula flotante.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_FLOTANTES_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pClausula INT)
BEGIN
  SELECT p.poliza AS numpoliza, p.anexo, p.codigo_poliza, e.nombre AS asegurado, p.vigencia_hasta
  FROM SOL_SEGURO_POLIZAS p LEFT JOIN SOL_ENTIDADES e ON e.id = p.asegurado
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.ramo = pRamo AND p.status = 'E'
    AND p.anexo = (SELECT MAX(u.anexo) FROM SOL_SEGURO_POLIZAS u WHERE u.ciaId = p.ciaId AND u.sucursal = p.sucursal AND u.ramo = p.ramo
                   AND u.poliza = p.poliza AND u.status = 'E')
    AND EXISTS (SELECT 1 FROM PolizaClausulas c WHERE c.ciaId = p.ciaId AND c.sucursal = p.sucursal AND c.ramo = p.ramo AND c.poliza = p.poliza
                AND c.anexo = p.anexo AND c.clausulaId = pClausula)
  ORDER BY p.poliza;
END //

-- OPCION 1: vigencia desde de la póliza original (endoso 000 de la renovación) del anexo del filtro.
CREATE PROCEDURE SOL_POLIZAS_LISTA_T(pFiltro TEXT)
BEGIN
  SELECT o.vigencia_desde FROM SOL_SEGURO_POLIZAS a
    JOIN SOL_SEGURO_POLIZAS o ON o.ciaId = a.ciaId AND o.sucursal = a.sucursal AND o.ramo = a.ramo AND o.poliza = a.poliza
                             AND o.renovacion = a.renovacion AND o.endoso = '000' AND o.status = 'E'
  WHERE ExtractValue(pFiltro, '//OPCION') = '1' AND a.ciaId = ExtractValue(pFiltro, '//EMPRESA') AND a.sucursal = ExtractValue(pFiltro, '//SUCURSAL')
    AND a.ramo = ExtractValue(pFiltro, '//RAMO') AND a.poliza = ExtractValue(pFiltro, '//POLIZA') AND a.anexo = ExtractValue(pFiltro, '//ANEXO');
END //

-- Vigencia de la póliza o renovación del anexo: desde la original, hasta la de su último documento emitido.
CREATE PROCEDURE SOL_SEGURO_POLIZA_O_RENOVACION_VIGENCIA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  SELECT o.vigencia_desde,
         (SELECT u.vigencia_hasta FROM SOL_SEGURO_POLIZAS u WHERE u.ciaId = a.ciaId AND u.sucursal = a.sucursal AND u.ramo = a.ramo
            AND u.poliza = a.poliza AND u.renovacion = a.renovacion AND u.status = 'E' ORDER BY u.anexo DESC LIMIT 1) AS vigencia_hasta
  FROM SOL_SEGURO_POLIZAS a
    JOIN SOL_SEGURO_POLIZAS o ON o.ciaId = a.ciaId AND o.sucursal = a.sucursal AND o.ramo = a.ramo AND o.poliza = a.poliza
                             AND o.renovacion = a.renovacion AND o.endoso = '000'
  WHERE a.ciaId = pCiaId AND a.sucursal = pSucursal AND a.ramo = pRamo AND a.poliza = pPoliza AND a.anexo = pAnexo;
END //

CREATE PROCEDURE SOL_SEG_POL_ACC_FIANZAS_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  SELECT * FROM PolizaFianzas WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
END //

CREATE PROCEDURE SOL_SEGURO_POLIZA_ESTADO_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  SELECT status FROM SOL_SEGURO_POLIZAS WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
END //

-- La factura vigente de un documento.
CREATE PROCEDURE SOL_SEGURO_FACTURA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  SELECT numero, fecha, subtotal, iva, total FROM SOL_SEGURO_FACTURAS
  WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo AND estado = 'V';
END //

-- Sustituye la factura vigente de un documento: la anula y emite otra con los mismos valores; devuelve la nueva.
CREATE PROCEDURE SOL_SEGURO_FACTURA_SUSTITUCION_A(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  DECLARE vNumero VARCHAR(20);
  SELECT CONCAT('001-001-', LPAD(COUNT(*) + 1, 9, '0')) INTO vNumero FROM SOL_SEGURO_FACTURAS WHERE ciaId = pCiaId FOR UPDATE;
  INSERT INTO SOL_SEGURO_FACTURAS (numero, ciaId, sucursal, ramo, poliza, anexo, fecha, tipo_documento_comercial, subtotal, iva, total)
    SELECT vNumero, ciaId, sucursal, ramo, poliza, anexo, NOW(), tipo_documento_comercial, subtotal, iva, total FROM SOL_SEGURO_FACTURAS
    WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo AND estado = 'V';
  UPDATE SOL_SEGURO_FACTURAS SET estado = 'A'
    WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo AND estado = 'V' AND numero <> vNumero;
  SELECT vNumero AS numero;
END //

-- El documento con las tablas de sus riesgos y condiciones (el parcial de CargarPolizaAnexoHelp).
CREATE PROCEDURE SOL_SEG_POL_ACC_C2(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  CALL SOL_DOCUMENTO_TABLAS('PARCIAL', pCiaId, pSucursal, pRamo, pPoliza, pAnexo);
END //

CREATE PROCEDURE SOL_SEGURO_PARAMETROS_GENERALES_C(pCiaId VARCHAR(3), pSucursal BIGINT, pCodigo INT, pDefecto VARCHAR(100))
BEGIN
  SELECT COALESCE(MAX(gen_contenido1), pDefecto) AS valor FROM genParametros WHERE gen_empresa = pCiaId AND gen_sucursal = pSucursal AND gen_codigo = pCodigo;
END //

-- Búsqueda avanzada: documentos del estado (E, T o todos con NULL; los liberados, L, solo si se piden), emitidos entre
-- las fechas dadas, que contienen el texto.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_AVANZADA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pTexto VARCHAR(100), pEstado CHAR(1),
  pDesde DATETIME, pHasta DATETIME, pLiberadas TINYINT(1))
BEGIN
  SELECT p.ramo AS ramoId, r.descripcion AS ramo, p.poliza, p.anexo, p.tipo_documento, p.status, p.estado_autorizacion, p.codigo_poliza,
         e.nombre AS asegurado, p.fecha_emision, p.vigencia_desde, p.vigencia_hasta, p.total
  FROM SOL_SEGURO_POLIZAS p JOIN SOL_SEGURO_REF_RAMOS r ON r.id = p.ramo LEFT JOIN SOL_ENTIDADES e ON e.id = p.asegurado
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND (pEstado IS NULL OR p.status = pEstado) AND (pLiberadas OR p.status <> 'L')
    AND (pDesde IS NULL OR p.fecha_emision >= pDesde) AND (pHasta IS NULL OR p.fecha_emision <= pHasta)
    AND CONCAT_WS(' ', p.codigo_poliza, p.poliza, e.nombre, r.descripcion) LIKE CONCAT('%', COALESCE(pTexto, ''), '%')
  ORDER BY p.fecha_emision DESC;
END //

-- Los perfiles que aún deben aprobar un temporal enviado a aprobar (PEN) antes que el del usuario, en su orden.
CREATE PROCEDURE SOL_SEGURO_POLIZA_AUT_VALIDA(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10),
  pTipoDocumento INT, pUsuario VARCHAR(30), pOpcion INT)
BEGIN
  SELECT a.perfil, a.descripcion, a.orden AS Orden FROM SEGURI_AUTORIZACION_APROBADORES a
    JOIN SOL_SEGURO_POLIZAS p ON p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.ramo = pRamo AND p.poliza = pPoliza AND p.anexo = pAnexo
                             AND p.estado_autorizacion = 'PEN'
  WHERE a.empresa = pCiaId AND a.ramo = pRamo AND a.tipo_documento = pTipoDocumento
    AND NOT EXISTS (SELECT 1 FROM SOL_SEGURO_POLIZA_APROBACIONES x WHERE x.ciaId = pCiaId AND x.sucursal = pSucursal AND x.ramo = pRamo
                    AND x.poliza = pPoliza AND x.anexo = pAnexo AND x.perfil = a.perfil)
    AND a.orden < COALESCE((SELECT MIN(u.orden) FROM SEGURI_AUTORIZACION_APROBADORES u WHERE u.empresa = pCiaId AND u.ramo = pRamo
                            AND u.tipo_documento = pTipoDocumento AND u.usuario = pUsuario), 999999)
  ORDER BY a.orden;
END //

-- Los temporales enviados a aprobar (o aprobados) que aprueba el perfil del usuario; Aprobado si su perfil ya aprobó.
CREATE PROCEDURE SOL_SEGURO_POLIZAS_AUTORIZACION_C(pCiaId VARCHAR(3), pSucursal BIGINT, pUsuario VARCHAR(30), pTexto VARCHAR(100))
BEGIN
  SELECT p.ramo AS ramoId, p.poliza, p.anexo, p.tipo_documento AS idDocumento, a.perfil, e.nombre AS asegurado, p.total,
         IF(p.estado_autorizacion = 'APO' OR EXISTS (SELECT 1 FROM SOL_SEGURO_POLIZA_APROBACIONES x WHERE x.ciaId = p.ciaId AND x.sucursal = p.sucursal
            AND x.ramo = p.ramo AND x.poliza = p.poliza AND x.anexo = p.anexo AND x.perfil = a.perfil), 'Aprobado', 'Pendiente') AS APROBACION
  FROM SOL_SEGURO_POLIZAS p
    JOIN SEGURI_AUTORIZACION_APROBADORES a ON a.empresa = p.ciaId AND a.ramo = p.ramo AND a.tipo_documento = p.tipo_documento AND a.usuario = pUsuario
    LEFT JOIN SOL_ENTIDADES e ON e.id = p.asegurado
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.status = 'T' AND p.estado_autorizacion IN ('PEN', 'APO')
    AND CONCAT_WS(' ', p.poliza, e.nombre) LIKE CONCAT('%', COALESCE(pTexto, ''), '%');
END //

-- Aplicaciones: las pólizas de Transporte Internacional de contrato abierto (CA), su último anexo, con el tipo de
-- documento de la aplicación (anexo de adición).
CREATE PROCEDURE SOL_SEGURO_POLIZAS_APLICACIONES_C(pCiaId VARCHAR(3), pSucursal BIGINT, pTexto VARCHAR(100))
BEGIN
  SELECT p.sucursal AS sucursalId, p.ramo AS ramoId, p.poliza, p.anexo, 2 AS tipo_documento, p.codigo_poliza, e.nombre AS asegurado, p.vigencia_hasta
  FROM SOL_SEGURO_POLIZAS p LEFT JOIN SOL_ENTIDADES e ON e.id = p.asegurado
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.ramo = 5 AND p.status = 'E' AND p.tipoContrato = 'CA'
    AND p.anexo = (SELECT MAX(u.anexo) FROM SOL_SEGURO_POLIZAS u WHERE u.ciaId = p.ciaId AND u.sucursal = p.sucursal AND u.ramo = p.ramo
                   AND u.poliza = p.poliza AND u.status = 'E')
    AND CONCAT_WS(' ', p.codigo_poliza, e.nombre) LIKE CONCAT('%', COALESCE(pTexto, ''), '%');
END //

-- Ítems de los documentos emitidos cuya descripción contiene el texto.
CREATE PROCEDURE SOL_SEGURO_ITEMS_BUSQUEDA_C(pCiaId VARCHAR(3), pSucursal BIGINT, pTexto VARCHAR(100))
BEGIN
  SELECT i.descripcion, i.valor, p.sucursal, p.ramo, p.poliza, p.anexo, p.codigo_poliza
  FROM Items i JOIN SOL_SEGURO_POLIZAS p ON p.ciaId = i.ciaId AND p.sucursal = i.sucursal AND p.ramo = i.ramo AND p.poliza = i.poliza AND p.anexo = i.anexo
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.status = 'E' AND i.descripcion LIKE CONCAT('%', COALESCE(pTexto, ''), '%')
  ORDER BY p.ramo, p.poliza, p.anexo;
END //

-- Documentos emitidos con valores por facturar (sin factura vigente), salvo los que no se facturan (6 y 16).
CREATE PROCEDURE SOL_SEGURO_POLIZAS_SIN_FACTURAR_C(pCiaId VARCHAR(3), pSucursal BIGINT, pTexto VARCHAR(100))
BEGIN
  SELECT p.ramo AS ramoId, p.poliza, p.anexo, p.codigo_poliza, e.nombre AS asegurado, p.fecha_emision, p.total
  FROM SOL_SEGURO_POLIZAS p LEFT JOIN SOL_ENTIDADES e ON e.id = p.pagador
  WHERE p.ciaId = pCiaId AND p.sucursal = pSucursal AND p.status = 'E' AND p.total <> 0 AND p.tipo_documento NOT IN (6, 16)
    AND NOT EXISTS (SELECT 1 FROM SOL_SEGURO_FACTURAS f WHERE f.ciaId = p.ciaId AND f.sucursal = p.sucursal AND f.ramo = p.ramo
                    AND f.poliza = p.poliza AND f.anexo = p.anexo AND f.estado = 'V')
    AND CONCAT_WS(' ', p.codigo_poliza, e.nombre) LIKE CONCAT('%', COALESCE(pTexto, ''), '%')
  ORDER BY p.fecha_emision;
END //

-- Valida al aprobador y registra la aprobación.
CREATE PROCEDURE SEGURI_AUTORIZAR_A(pModulo VARCHAR(20), pAsunto VARCHAR(200), pSolicitante VARCHAR(30), pPregunta VARCHAR(500),
  pAprobador VARCHAR(30), pClave VARCHAR(100))
BEGIN
  IF EXISTS (SELECT 1 FROM SEGURI_USUARIOS WHERE usuario = pAprobador AND clave = SHA2(pClave, 256) AND aprobador = 1) THEN
    INSERT INTO SEGURI_AUTORIZACIONES VALUES (pModulo, pAsunto, pSolicitante, pAprobador, pPregunta, NOW());
    SELECT 1 AS aprobo;
  ELSE
    SELECT 0 AS aprobo;
  END IF;
END //
DELIMITER ;
