-- Datos iniciales: compañía POR, sucursal 1, un usuario con todas las pantallas del módulo 17.
INSERT INTO SEGURI_PANTALLAS VALUES
 ('POR', 1, 'emisor', 17, 'POLNUE', 'Nueva Póliza', 1, 1, 1, 1, 1, NULL, 'Emisión de Pólizas'),
 ('POR', 1, 'emisor', 17, 'POLANE', 'Anexos de Póliza', 1, 1, 1, 1, 1, NULL, 'Emisión de Anexos'),
 ('POR', 1, 'emisor', 17, 'POLCOP', 'Copiar Póliza', 1, 1, 1, 1, 1, NULL, 'Copiar Póliza'),
 ('POR', 1, 'emisor', 17, 'POLRAN', 'Anexo sobre Renovación Anterior', 1, 1, 1, 1, 1, NULL, 'Anexo sobre Renovación Anterior'),
 ('POR', 1, 'emisor', 17, 'POLBEN', 'Cambio de Beneficiario', 1, 1, 1, 1, 1, NULL, 'Cambio de Beneficiario'),
 ('POR', 1, 'emisor', 17, 'POLFLO', 'Liquidación de Póliza Flotante', 1, 1, 1, 1, 1, NULL, 'Liquidación de Póliza Flotante'),
 ('POR', 1, 'emisor', 17, 'POLMEM', 'Mantenimiento de Pólizas Emitidas', 1, 1, 1, 1, 1, NULL, 'Mantenimiento de Pólizas Emitidas'),
 ('POR', 1, 'emisor', 17, 'POLMTE', 'Mantenimiento de Temporales', 1, 1, 1, 1, 1, NULL, 'Mantenimiento de Temporales'),
 ('POR', 1, 'emisor', 17, 'POLMTA', 'Temporales por Aprobar', 1, 1, 1, 1, 1, NULL, 'Temporales por Aprobar'),
 ('POR', 1, 'emisor', 17, 'POLMAP', 'Anexos de Aplicaciones', 1, 1, 1, 1, 1, NULL, 'Anexos de Aplicaciones'),
 ('POR', 1, 'emisor', 17, 'POLCON', 'Consulta de Pólizas y Anexos', 0, 0, 0, 1, 1, NULL, 'Consulta de Pólizas y Anexos'),
 ('POR', 1, 'emisor', 17, 'POLITE', 'Consulta de Pólizas por Ítem', 0, 0, 0, 1, 1, NULL, 'Consulta de Pólizas por Ítem'),
 ('POR', 1, 'emisor', 17, 'FINFAC', 'Facturación de Póliza', 1, 1, 1, 1, 1, NULL, 'Facturación de Póliza');

-- Un ramo de cada grupo que el código distingue (grupo_ramo: 1 Generales, 2 Vehículos, 3 Fianzas, 4 Todo riesgo).
-- Tasas: Superintendencia de Bancos 3.5%, Seguro Social Campesino 0.5%, IVA 15%.
INSERT INTO SOL_SEGURO_REF_RAMOS VALUES
 (1, 'Fianza de Seriedad de Oferta', 'FI', 3, 50, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL),
 (2, 'Fianza de Fiel Cumplimiento', 'FI', 3, 50, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL),
 (3, 'Incendio', 'PR', 1, 100, 50, 1, 0.035, 0.005, 0.15, 1, 2, 5, 1),
 (4, 'Multirriesgos', 'IT', 4, 100, 50, 1, 0.035, 0.005, 0.15, 1, 2, 5, 1),
 (5, 'Transporte Internacional', 'PR', 1, 30, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, 1),
 (6, 'Automotores Flotas', 'TE', 2, 100, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL),
 (7, 'Tecnológico de Frente', 'LC', 2, 80, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL),
 (8, 'Fidelidad', 'FD', 1, 0, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL),
 (9, 'Vida en Grupo', 'VI', 1, 20, 0, 1, 0.035, 0.005, 0.15, NULL, NULL, NULL, NULL);

-- Entidades: asegurados, solicitantes y brokers.
INSERT INTO SOL_ENTIDADES VALUES
 (101, 'Comercial Andina S.A.', '1790123456001', 'Comercio al por mayor'), (102, 'Maria Fernanda Salazar', '1712345678', NULL),
 (103, 'Constructora del Pacifico Cia. Ltda.', '0990123456001', 'Construccion'), (104, 'Importadora del Sur S.A.', '0190123456001', 'Importacion'),
 (201, 'Asesores de Seguros Quito S.A.', '1791234567001', 'Intermediacion de seguros');

-- Un contrato cuota parte (53) por ramo, salvo Vida en Grupo, y su retención.
INSERT INTO SOL_SEGURO_REASEGURO_CEDIDO
 SELECT 500 + id, '2026', id, 53, 1000000, 0.6 FROM SOL_SEGURO_REF_RAMOS WHERE id <> 9
 UNION ALL SELECT 600 + id, '2026', id, 52, 400000, 0.4 FROM SOL_SEGURO_REF_RAMOS WHERE id <> 9;

-- Parámetros: 34 días del año (CONTENIDO1 general, CONTENIDO2 vehículos), 20 porcentaje flotante, 22 cláusula flotante,
-- 27 días de mantenimiento de emitidas, 40/41 días de vigencia / de renovación, 50 anulación solo en el mes de emisión,
-- 60 generar factura por ramo, 61 preguntar si se genera la factura, 62 autorizaciones habilitadas.
INSERT INTO genParametros VALUES
 ('POR', 1, 34, '365', '360'), ('POR', 1, 20, '10', NULL), ('POR', 1, 22, '5', NULL), ('POR', 1, 27, '20', NULL),
 ('POR', 1, 40, '30', NULL), ('POR', 1, 41, '30', NULL), ('POR', 1, 50, 'SI', NULL),
 ('POR', 1, 60, 'SI', NULL), ('POR', 1, 61, '1', NULL), ('POR', 1, 62, 'SI', NULL);

-- Documentos electrónicos de la sucursal 1: 1 puerto del servicio del SRI (PuertoMS), 2 RUC, 3 razón social,
-- 4 ambiente (1 pruebas), 5 dirección matriz.
INSERT INTO SOL_DOCELECTRONICOS_PARAMETROS VALUES (1, 1, '8089'), (2, 1, '1790012345001'), (3, 1, 'ASEGURADORA MODELO S.A'),
 (4, 1, '1'), (5, 1, 'Av. Amazonas N34-120, Quito');

-- Fidelidad (8): la póliza necesita autorización (solo se guarda como temporal hasta aprobarse).
INSERT INTO SOL_SEGURO_AUTORIZACION_RAMOS VALUES (8, 1);
INSERT INTO SEGURI_AUTORIZACION_APROBADORES VALUES
 ('POR', 8, 1, 'SUSCRIPTOR', 'Suscriptor de Fidelidad', 'supervisor', 1), ('POR', 8, 1, 'JEFE_TECNICO', 'Jefe Técnico', 'emisor', 2);

-- Listas negras y lista Clinton.
INSERT INTO SOL_SEGURO_ENTIDAD_LISTA_NEGRA VALUES (102, 'Lista de Observados', 'Investigacion por lavado de activos');
INSERT INTO SOL_SEGURO_LISTA_CLINTON VALUES ('SDN LIST\nIMPORTADORA DEL NORTE LTDA.\nImportadora del Sur S.A.\n');

-- Correo de alertas por el exim4 de esta máquina.
INSERT INTO SEGURI_CORREOS_GRUPO VALUES ('POR', 'POLIZAS', 'alertas@localhost'), ('POR', 'LISTASNEGRAS', 'alertas@localhost');
INSERT INTO SEGURI_SERVIDOR_CORREO VALUES ('POR', 'localhost', 25, 'polizas@localhost');

-- Aprobador: supervisor / clave123.
INSERT INTO SEGURI_USUARIOS VALUES ('supervisor', SHA2('clave123', 256), 1);
