-- Part of the SQL Server stand-in: a small restaurant (in a hotel) with which the server starts and
-- every job can be run by hand. stubs/start loads it after schema.sql.

INSERT INTO dbo.Parametros(Codigo, Valor) VALUES
    ('_LICENCIA', '1'), ('MAX_PDA', '#53'), ('MENU_MULTI_SEL', 'N'), ('MULTI_TARIFA', 'S'),
    ('MULTI_N_TARIFA', '2'), ('MULTITARIFA_PERSIS', 'N'), ('MULTI1_TEXTO', 'Normal&1'), ('MULTI2_TEXTO', 'Terraza&2'),
    ('CODIGO_CUBIERTO', '0008'), ('TEXTO_DOC_A', 'Albaran'), ('TEXTO_DOC_F', 'Factura'), ('TEXTO_DOC_T', 'Ticket'),
    ('COCINA_AUTO', 'N'), ('CONTROL_MESAS', 'S'), ('FASTFOOD_MODEXTRA', 'S'), ('CAJA_LUGAR', 'N'),
    ('COMBI_VER_PVP', 'N'), ('CONTROL_STOCK_DIA', 'S'), ('RECEVER_LICENCIA', ''), ('TRASPASO_MESA_PVP', 'S'),
    ('HOTEL', 'S'), ('HOTEL_TRANSPASO', 'H1'), ('HOTEL_TRANSPASO2', 'H2'), ('HOTEL_TRANSPASO3', 'H3'),
    ('HOTEL_TRANSPASO4', 'H4'), ('HOTEL_TRANSPASO5', 'H5'), ('SIN_VALOR', NULL);

INSERT INTO dbo.Operadores(Codigo, Nombre, ClaveWeb, Activo, IdGrupo) VALUES
    ('1', 'Ana', '', true, '1'), ('2', 'Luis', '1234', true, '1'), ('3', 'Marta', '', false, '2'),
    ('4', 'Pedro', '', true, '2'), ('5', 'Sara', '', true, '1');

INSERT INTO dbo.GrupoTablas(IdGrupo, IdClaves, Clave, Permitido, ObligaMeterClave) VALUES
    ('1', 'C_B_LINEA', '1111,2222', true, true), ('1', 'NUEVO_PVP', '', true, false),
    ('1', 'TRAS_MESA', '1111', false, true), ('1', 'OTRA_CLAVE', '', true, false),
    ('2', 'C_B_LINEA', '3333', false, true), ('2', 'DESCUENTO', '3333', true, true);

INSERT INTO dbo.TiposPlatos(Codigo, Descripcion, Color) VALUES
    ('0', 'Sin grupo', '16777215'), ('1', 'Primeros', '65280'), ('2', 'Segundos', '255');

INSERT INTO dbo.LugaresServicios(Codigo, Nombre, ColorFondo, Tarifa, PedirComensales, F1, Caja) VALUES
    ('01', 'Salon', '5237992', '1', true, 'T', '1'), ('02', 'Terraza', '65535', '2', false, 'F', '1');

INSERT INTO dbo.Clientes(CodInterno, Dni, Nombre, Telefono, Direccion, Poblacion) VALUES
    ('0', '', 'Contado', '', '', ''), ('C1', '11111111A', 'Garcia Lopez', '600111222', 'Calle Mayor 1', 'Madrid'),
    ('C2', '22222222B', 'Perez Ruiz', '600333444', 'Plaza Sol 2', 'Sevilla'),
    ('C3', '33333333C', 'Gomez Diaz', '611555666', 'Avenida Mar 3', 'Cadiz');

INSERT INTO dbo.Defmesas(nMesa, Lugar, Descripcion, Codigo, Visible, AvisoCartaOnline, Cliente) VALUES
    (1, '01', 'Mesa 1', 1, true, '00000000', NULL), (2, '01', 'Mesa 2', 2, true, '00000000', 'C1'),
    (3, '01', 'Mesa 3', 3, true, '01000000', NULL), (4, '01', 'Mesa 4', 4, true, '00000000', NULL),
    (5, '01', 'Mesa 5', 5, true, '00000000', NULL), (6, '01', 'Mesa 6', 6, true, '00000000', NULL),
    (7, '01', 'Reservado', 7, false, '00000000', NULL), (8, '02', 'Terraza 1', 8, true, '00000000', NULL),
    (9, '02', 'Terraza 2', 9, true, '00000000', NULL), (10, '02', 'Terraza 3', 10, true, '00000000', NULL),
    (11, '02', 'Terraza 4', 11, true, '00000000', NULL), (12, '02', 'Terraza 5', 12, true, '00000000', NULL);

INSERT INTO dbo.Reservas(NReserva, Nmesa, Status, Fecha, Hora, NombreCliente, Personas, reserva_cover) VALUES
    (1, 2, 1, DATE '2030-01-15', TIME '21:30', 'Familia Ruiz', 4, ''),
    (2, 2, 2, DATE '2030-01-16', TIME '14:00', 'Empresa Sur', 8, ''),
    (3, 6, 1, DATE '2030-02-01', TIME '13:30', 'Reserva web', 2, 'CV-77');

INSERT INTO dbo.Mesas(nMesa, Caja, Codigo, Descripcion, Cantidad, Punitario, Precio, Grupo, CodigoFamilia, Operador,
    Fecha, Hora, Impreso, Cocina, Calificador1, TipoArticulo, ReferenciaLinea) VALUES
    (2, 1, '7003', 'Hamburguesa', 2, 9.5, 19, '2', '04', '1', DATE '2030-01-01', TIMESTAMP '2030-01-01 13:00', false, true, 1, 'F', 0),
    (2, 1, '7004', 'Queso', 1, 1.5, 1.5, '2', '04', '1', DATE '2030-01-01', TIMESTAMP '2030-01-01 13:00', false, true, 0, 'O', 1);
UPDATE dbo.Defmesas SET MesaAbierta = true, Comensales = 2, NPedido = 1 WHERE nMesa = 2;

INSERT INTO dbo.MaestroFamilia(Codigo, Padre, Descripcion, DTACTIL, Color, ColorTexto, Dibujo, TipoCalifica) VALUES
    ('01', NULL, 'Bebidas', 'BEBIDAS', '5237992', '0', 'SINFOTO', '0'),
    ('02', '01', 'Combinados', 'COMBINADOS', '65535', '0', 'SINFOTO', '0'),
    ('03', '01', 'Vinos', 'VINOS', '255', '16777215', 'RESvinos.png', '0'),
    ('04', 'XX', 'Cocina', 'COCINA', '5237992', '0', 'SINFOTO', '2'),
    ('05', '06', 'Tapas', 'TAPAS', '5237992', '0', 'SINFOTO', '1'),
    ('06', '04', 'Raciones', 'RACIONES', '5237992', '0', 'SINFOTO', '0'),
    ('07', NULL, 'Menus', 'MENUS', '5237992', '0', 'SINFOTO', '0'),
    ('09', NULL, 'Auxiliares', 'AUX', '5237992', '0', 'SINFOTO', '0');

INSERT INTO dbo.MaestroArticulos(Codigo, CodigoFamilia, TipoArticulo, Vendible, Orden, Descripcion, DescripcionTactil,
    LugarPreparacion, IvaArticulo, PVP1, PVP2, StockMax, PararCantidad, Calificador, CalificadorObligatorio,
    CalificadorDefecto, StockDia, StockActualDia) VALUES
    ('0000', '09', 'O', true, 1, 'Copa', 'Copa', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('0001', '09', 'O', true, 2, 'Solo', 'Solo', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('0002', '09', 'O', false, 3, 'Botella', 'Botella', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('0003', '09', 'O', true, 4, 'Con hielo', 'Con hielo', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('0004', '09', 'O', true, 5, 'Media', 'Media', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('0020', '09', 'O', true, 6, 'Pequena', 'Pequena', '', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('1001', '02', 'L', true, 1, 'Ron', 'RON', 'B', 21, 6, 7, 0, false, false, 0, 0, NULL, NULL),
    ('10010001', '02', 'C', true, 2, 'Ron Solo', 'RON SOLO', 'B', 21, 6, 7, 0, false, false, 0, 0, NULL, NULL),
    ('10012001', '02', 'C', true, 3, 'Ron Cola', 'RON COLA', 'B', 21, 7, 8, 0, false, false, 0, 0, NULL, NULL),
    ('2001', '01', 'R', true, 1, 'Cola', 'COLA', 'B', 10, 2.5, 3, 0, false, false, 0, 0, 50, 42),
    ('3001', '03', 'V', true, 1, 'Rioja', 'RIOJA', 'B', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('30010000', '03', 'C', true, 2, 'Copa de Rioja', 'COPA RIOJA', 'B', 10, 3, 3.5, 0, false, false, 0, 0, NULL, NULL),
    ('30010002', '03', 'C', true, 3, 'Botella de Rioja', 'BOTELLA RIOJA', 'B', 10, 15, 18, 0, false, false, 0, 0, NULL, NULL),
    ('4001', '04', 'Z', true, 1, 'Pizza', 'PIZZA', 'C', 10, 0, 0, 0, false, true, 1, 1, NULL, NULL),
    ('40010020', '04', 'C', true, 2, 'Pizza Pequena', 'PIZZA PEQ', 'C', 10, 8, 9, 0, false, false, 0, 0, NULL, NULL),
    ('5001', '05', 'T', true, 1, 'Croquetas', 'CROQUETAS', 'C', 10, 0, 0, 0, false, false, 0, 0, NULL, NULL),
    ('50010004', '05', 'C', true, 2, 'Media de croquetas', 'MEDIA CROQ', 'C', 10, 4, 5, 0, false, false, 0, 0, NULL, NULL),
    ('50010007', '05', 'C', true, 3, 'Racion de croquetas', 'RACION CROQ', 'C', 10, 7, 8, 0, false, false, 0, 0, NULL, NULL),
    ('6001', '07', 'M', true, 1, 'Menu del dia', 'MENU DIA', 'C', 10, 12, 14, 1, false, false, 0, 0, NULL, NULL),
    ('6002', '07', 'M', true, 2, 'Menu noche', 'MENU NOCHE', 'C', 10, 20, 22, 0, false, false, 0, 0, NULL, NULL),
    ('7001', '06', 'O', true, 1, 'Ensalada', 'ENSALADA', 'C', 10, 5, 6, 0, true, false, 0, 0, NULL, NULL),
    ('7002', '06', 'O', true, 2, 'Filete', 'FILETE', 'C', 10, 11, 12, 0, false, false, 0, 0, 10, 3),
    ('7003', '04', 'O', true, 3, 'Hamburguesa', 'HAMBURGUESA', 'C', 10, 9.5, 10.5, 0, false, true, 0, 1, NULL, NULL),
    ('7004', '04', 'O', true, 4, 'Queso', 'QUESO', 'C', 10, 1.5, 1.5, 0, false, false, 0, 0, NULL, NULL),
    ('8001', '01', 'O', true, 2, 'Agua', 'AGUA', 'B', 10, 1.5, 2, 0, false, false, 0, 0, NULL, NULL);

INSERT INTO dbo.Escandallos(Codigo, CodExtras) VALUES ('7003', 'EX1');
INSERT INTO dbo.Extras(CodExtras, CodArticulo, nextraspvpcero, pvp, CantidadMaxima, Orden) VALUES
    ('EX1', '7004', 1, 1.5, 3, 1), ('EX1', '7001', 0, 2, 1, 2);
INSERT INTO dbo.LineasEscandallos(CodigoEscandallo, Codigo, Opcional, Cantidad) VALUES
    ('7002', '7001', true, 1), ('7002', '0003', false, 2);
INSERT INTO dbo.LineasMenus(CodigoMenu, Orden, CodigoArticulo) VALUES
    ('6001', '1', '7001'), ('6001', '2', '7002'), ('6001', '2', '7003');
INSERT INTO dbo.FamiliaCaja(NCaja, Codigo, nOrden) VALUES ('1', '01', 1), ('1', '04', 2), ('2', '04', 1);
INSERT INTO dbo.RapidosHorario(Codigo, HoraIni, HoraFin) VALUES (1, TIME '12:00', TIME '16:30');
INSERT INTO dbo.ProductosRapidos(Codigo, MostrarLugar, MostrarConTarifa) VALUES ('2001', '01', 1), ('10012001', '', 1);

INSERT INTO dbo.TablaHorarios(Codigo, Tarifa, HoraIni, HoraFin, Dia) VALUES
    (1, 1, '12:00', '12:30', 1), (2, 2, '12:00', '12:30', 1), (1, 2, '20:30', '21:00', 1), (1, 1, '13:00', '13:30', 7);

INSERT INTO dbo.FormasPago(Codigo, Descripcion, TipoImpresion, VisiblesTablets, Orden) VALUES
    ('CON', 'Contado', 'T', true, 1), ('TAR', 'Tarjeta', 'T', true, 2), ('HAB', 'Habitacion', 'H', false, 3),
    ('INT', 'Interna', 'T', true, 200);
INSERT INTO dbo.ModificadoresImpresion(Codigo, Descripcion) VALUES (1, 'Sin precios'), (2, 'Detallado');

INSERT INTO dbo.CalificadorGrupo(Id, Descripcion, VerTodos, Orden) VALUES
    (1, 'Punto', false, 1), (2, 'Extras', true, 2), (3, 'Sin calificadores', false, 3);
INSERT INTO dbo.Calificadores(Codigo, Descripcion, Grupo_Id, Orden) VALUES
    ('1', 'Poco hecho', 1, 1), ('2', 'Al punto', 1, 2), ('3', 'Sin sal', 2, 1);
