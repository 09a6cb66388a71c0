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

-- Un documento con sus 43 tablas, en el orden de SetPolizaTablesNames.
CREATE PROCEDURE SOL_SEGURO_POLIZA_ANEXO_C(pCiaId VARCHAR(3), pSucursal BIGINT, pRamo INT, pPoliza INT, pAnexo VARCHAR(10))
BEGIN
  SELECT * FROM `SOL_SEGURO_POLIZAS` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `Items` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemObjetos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemVehiculos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemUbicaciones` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemCoberturas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemDeducibles` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaClausulas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaCoberturas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaDeducibles` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaIntervinientes` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaBroker` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PlanDePagos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PlanDePagosDescripcion` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaEntidades` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaGarantias` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaContragarantias` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaAseguros` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaEntidadesDireccion` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `TiposDeDocumentos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `OtrosServicios` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaTextos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaFianzas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemFidelidad` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaExclusiones` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaTransporte` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemTransportes` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemVida` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `Items-Riesgos` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `Movimientos Contables Iniciales` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `Movimientos Contables` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemAccesorios` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaSubLimitesDeCoberturas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemsSubLimitesDeCoberturas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `SOL_SEGURO_ITEMS_OBJETOS_SUBRUBROS` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `Reaseguros` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemVidaAsegurado` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ItemVidaBeneficiario` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `DistribucionReaseguros` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `FacultativoPendiente` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `ReasegurosCoberturas` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaComerciales` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
  SELECT * FROM `PolizaFacultativo` WHERE ciaId = pCiaId AND sucursal = pSucursal AND ramo = pRamo AND poliza = pPoliza AND anexo = pAnexo;
END //
DELIMITER ;
