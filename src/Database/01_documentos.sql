-- Tablas del documento (póliza o anexo): las 43 de SetPolizaTablesNames, en su orden, y la prima anticipada.
-- Cada fila lleva la clave del documento (ciaId, sucursal, ramo, poliza, anexo).
CREATE TABLE `SOL_SEGURO_POLIZAS` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  renovacion VARCHAR(3), endoso VARCHAR(3), codigo_poliza VARCHAR(40), status CHAR(1), estado_autorizacion VARCHAR(3),
  tipo_documento INT, tipo_documento_comercial CHAR(1), signo INT, anexoReferencia VARCHAR(10), comentario VARCHAR(500), negocio VARCHAR(100),
  fecha_emision DATETIME, vigencia_desde DATETIME, vigencia_hasta DATETIME, vigencia_dias INT,
  asegurado INT, afianzado INT, solicitante INT, beneficiario INT, pagador INT, negocio_giro VARCHAR(100),
  tipoContrato VARCHAR(3), codigo_subseccion VARCHAR(10), prorrateo INT,
  reaseguro_codigo INT, reaseguro_ejercicio VARCHAR(4), limite DOUBLE,
  cobertura_incendio INT, cobertura_terremoto INT, clausula_flotante INT, objeto_mercaderia INT,
  suma_asegurada DOUBLE, prima_neta DOUBLE, prima_incendio DOUBLE, prima_terremoto DOUBLE, prima_cobertura_clausula DOUBLE,
  comision_incendio DOUBLE, comision_terremoto DOUBLE, tasa_SIB DOUBLE, tasa_SSC DOUBLE, tasa_IVA DOUBLE,
  superintendencia_bancos DOUBLE, seguro_social_campesino DOUBLE, derecho_de_emision DOUBLE, otros_servicios DOUBLE,
  otros_servicios_IVA DOUBLE, cargos_financiacion DOUBLE, base_imponible DOUBLE, base_imponible_IVA DOUBLE, iva DOUBLE,
  total_contado DOUBLE, total DOUBLE, planDePagosId INT);
CREATE TABLE `Items` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  secuencia INT, descripcion VARCHAR(200), valor DOUBLE, prima DOUBLE);
CREATE TABLE `ItemObjetos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemVehiculos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemUbicaciones` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemDeducibles` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaClausulas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  clausulaId INT);
CREATE TABLE `PolizaCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaDeducibles` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaIntervinientes` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaBroker` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  broker INT, tasa1 DOUBLE, tasa2 DOUBLE, porcentajeTasa1 DOUBLE, porcentajeTasa2 DOUBLE);
CREATE TABLE `PlanDePagos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  id INT, forma CHAR(1), fechaInicial DATETIME, frecuencia INT, diasPrimerPago INT, numeroPagos INT,
  tasaCuotaInicial DOUBLE, cuotaInicial DOUBLE, tasaFinanciamiento DOUBLE, financiamiento DOUBLE, prima_neta DOUBLE, total_contado DOUBLE, total DOUBLE);
CREATE TABLE `PlanDePagosDescripcion` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  fecha DATETIME, valor DOUBLE);
CREATE TABLE `PolizaEntidades` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaGarantias` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaContragarantias` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaAseguros` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaEntidadesDireccion` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `TiposDeDocumentos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `OtrosServicios` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaTextos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaFianzas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemFidelidad` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaExclusiones` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaTransporte` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  modalidad VARCHAR(3), via VARCHAR(30));
CREATE TABLE `ItemTransportes` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemVida` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Items-Riesgos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Movimientos Contables Iniciales` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Movimientos Contables` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  cuenta VARCHAR(60), debe DOUBLE, haber DOUBLE);
CREATE TABLE `ItemAccesorios` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaSubLimitesDeCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemsSubLimitesDeCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  secuencia INT, valor DOUBLE);
CREATE TABLE `Reaseguros` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  tipoContrato INT, suma_asegurada DOUBLE, prima DOUBLE);
CREATE TABLE `ItemVidaAsegurado` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemVidaBeneficiario` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `DistribucionReaseguros` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  tipoContrato INT, porcentaje DOUBLE, incidencia INT);
CREATE TABLE `FacultativoPendiente` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ReasegurosCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaComerciales` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaFacultativo` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  participacion DOUBLE);
CREATE TABLE `PolizaAnticipada` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  id INT, factor DOUBLE, vigencia_desde DATETIME, vigencia_hasta DATETIME, suma_asegurada DOUBLE, prima_neta DOUBLE,
  prima_incendio DOUBLE, prima_terremoto DOUBLE, asiento_poliza VARCHAR(40), asiento_reaseguro VARCHAR(40), asiento_broker VARCHAR(40),
  fecha_asiento_poliza DATETIME, fecha_asiento_reaseguro DATETIME, fecha_asiento_broker DATETIME, incidencia INT);

-- Las tablas del documento: su orden en SOL_SEGURO_POLIZA_ANEXO_C (1 a 43; 44 la prima anticipada), en el acumulado y en
-- el parcial (SOL_SEG_POL_ACC_C2).
CREATE TABLE TABLAS_DEL_DOCUMENTO (tabla VARCHAR(64), orden INT, orden_acumulado INT, orden_parcial INT);
INSERT INTO TABLAS_DEL_DOCUMENTO VALUES
 ('SOL_SEGURO_POLIZAS', 1, NULL, 1), ('Items', 2, 1, 2), ('ItemObjetos', 3, 4, 5),
 ('ItemVehiculos', 4, 2, 3), ('ItemUbicaciones', 5, 3, 4), ('ItemCoberturas', 6, 6, 7),
 ('ItemDeducibles', 7, 7, 8), ('PolizaClausulas', 8, 9, 10), ('PolizaCoberturas', 9, 8, 9),
 ('PolizaDeducibles', 10, 10, 11), ('PolizaIntervinientes', 11, NULL, NULL), ('PolizaBroker', 12, 11, NULL),
 ('PlanDePagos', 13, NULL, NULL), ('PlanDePagosDescripcion', 14, NULL, NULL), ('PolizaEntidades', 15, NULL, NULL),
 ('PolizaGarantias', 16, NULL, 14), ('PolizaContragarantias', 17, 13, 12), ('PolizaAseguros', 18, 23, NULL),
 ('PolizaEntidadesDireccion', 19, NULL, NULL), ('TiposDeDocumentos', 20, NULL, NULL), ('OtrosServicios', 21, NULL, NULL),
 ('PolizaTextos', 22, 12, NULL), ('PolizaFianzas', 23, NULL, NULL), ('ItemFidelidad', 24, NULL, NULL),
 ('PolizaExclusiones', 25, 15, 13), ('PolizaTransporte', 26, 14, NULL), ('ItemTransportes', 27, 21, NULL),
 ('ItemVida', 28, 22, NULL), ('Items-Riesgos', 29, NULL, NULL), ('Movimientos Contables Iniciales', 30, NULL, NULL),
 ('Movimientos Contables', 31, NULL, NULL), ('ItemAccesorios', 32, 5, 6), ('PolizaSubLimitesDeCoberturas', 33, 17, NULL),
 ('ItemsSubLimitesDeCoberturas', 34, 18, NULL), ('SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS', 35, 16, NULL), ('Reaseguros', 36, NULL, NULL),
 ('ItemVidaAsegurado', 37, 19, NULL), ('ItemVidaBeneficiario', 38, 20, NULL), ('DistribucionReaseguros', 39, NULL, NULL),
 ('FacultativoPendiente', 40, NULL, NULL), ('ReasegurosCoberturas', 41, NULL, NULL), ('PolizaComerciales', 42, NULL, NULL),
 ('PolizaFacultativo', 43, NULL, NULL), ('PolizaAnticipada', 44, NULL, NULL);
