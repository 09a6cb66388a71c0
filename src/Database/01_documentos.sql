-- Tablas del documento (póliza o anexo): las 43 de SetPolizaTablesNames, en su orden, y la prima anticipada.
-- Cada fila lleva la clave del documento (ciaId, sucursal, ramo, poliza, anexo).
CREATE TABLE `SOL_SEGURO_POLIZAS` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  renovacion VARCHAR(3), endoso VARCHAR(3), codigo_poliza VARCHAR(40), status CHAR(1), estado_autorizacion VARCHAR(3),
  tipo_documento INT, tipo_documento_comercial CHAR(1), signo INT, anexoReferencia VARCHAR(10), comentario VARCHAR(500),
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
  secuencia INT, valor DOUBLE);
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
  modalidad VARCHAR(3));
CREATE TABLE `ItemTransportes` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemVida` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Items-Riesgos` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Movimientos Contables Iniciales` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `Movimientos Contables` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemAccesorios` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `PolizaSubLimitesDeCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `ItemsSubLimitesDeCoberturas` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
CREATE TABLE `SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL,
  secuencia INT, valor DOUBLE);
CREATE TABLE `Reaseguros` (ciaId VARCHAR(3) NOT NULL, sucursal BIGINT NOT NULL, ramo INT NOT NULL, poliza INT NOT NULL, anexo VARCHAR(10) NOT NULL);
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
