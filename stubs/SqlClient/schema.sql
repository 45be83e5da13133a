-- Part of the SQL Server stand-in: the restaurant's dbo database in PostgreSQL form, with what
-- PostgreSQL lacks of SQL Server made up, the table types that OrderDBA fills and the stored
-- procedures it calls. stubs/start loads it, as a superuser, into a new database.

-- '+' between strings, a boolean compared with an integer and an integer written into a boolean.
CREATE FUNCTION public.text_concat(text, text) RETURNS text AS 'SELECT $1 || $2' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.text_concat);
CREATE FUNCTION public.bool_eq_int(boolean, integer) RETURNS boolean AS 'SELECT $1 = ($2 <> 0)' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.bool_eq_int);
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

CREATE SCHEMA dbo;

CREATE TABLE dbo.Parametros (Codigo text PRIMARY KEY, Valor text);

CREATE TABLE dbo.Operadores (
    Codigo text PRIMARY KEY, Nombre text NOT NULL, ClaveWeb text NOT NULL DEFAULT '',
    Activo boolean NOT NULL DEFAULT true, IdGrupo text NOT NULL);

CREATE TABLE dbo.GrupoTablas (
    IdGrupo text, IdClaves text, Clave text NOT NULL DEFAULT '',
    Permitido boolean NOT NULL DEFAULT false, ObligaMeterClave boolean NOT NULL DEFAULT false);

CREATE TABLE dbo.TiposPlatos (Codigo text PRIMARY KEY, Descripcion text NOT NULL, Color text NOT NULL);

CREATE TABLE dbo.LugaresServicios (
    Codigo text PRIMARY KEY, Nombre text NOT NULL, ColorFondo text NOT NULL, Tarifa text NOT NULL,
    PedirComensales boolean NOT NULL DEFAULT false, F1 text NOT NULL, Caja text NOT NULL);

CREATE TABLE dbo.Clientes (
    CodInterno text PRIMARY KEY, Dni text NOT NULL DEFAULT '', Nombre text NOT NULL,
    Telefono text NOT NULL DEFAULT '', Direccion text NOT NULL DEFAULT '', Poblacion text NOT NULL DEFAULT '');

CREATE TABLE dbo.Defmesas (
    nMesa integer PRIMARY KEY, Lugar text NOT NULL, Descripcion text NOT NULL,
    MesaAbierta boolean NOT NULL DEFAULT false, Comensales smallint NOT NULL DEFAULT 0,
    Impreso boolean NOT NULL DEFAULT false, Visible boolean NOT NULL DEFAULT true,
    Codigo double precision NOT NULL DEFAULT 0, Cliente text, OperadorBloqueo text NOT NULL DEFAULT '',
    NPedido integer NOT NULL DEFAULT 0, AvisoCartaOnline text NOT NULL DEFAULT '00000000',
    Reserva integer NOT NULL DEFAULT 0, Operador text NOT NULL DEFAULT '');

CREATE TABLE dbo.Reservas (
    NReserva integer PRIMARY KEY, Nmesa integer NOT NULL, Status integer NOT NULL DEFAULT 1,
    StatusTalretor integer NOT NULL DEFAULT 0, Fecha date NOT NULL, Hora time NOT NULL,
    NombreCliente text NOT NULL, Personas real NOT NULL DEFAULT 0, reserva_cover text NOT NULL DEFAULT '');

CREATE TABLE dbo.Mesas (
    Nlinea serial PRIMARY KEY, nMesa integer NOT NULL, Caja integer, Codigo text NOT NULL,
    Descripcion text NOT NULL DEFAULT '', Cantidad double precision NOT NULL DEFAULT 0,
    Punitario double precision NOT NULL DEFAULT 0, Precio double precision NOT NULL DEFAULT 0,
    Grupo text NOT NULL DEFAULT '0', LugarPreparacion text, CodigoFamilia text, Operador text,
    Fecha date, Hora timestamp, Norden integer NOT NULL DEFAULT 0,
    Impreso boolean NOT NULL DEFAULT false, Cocina boolean NOT NULL DEFAULT false,
    Calificador1 integer NOT NULL DEFAULT 0, Calificador2 integer NOT NULL DEFAULT 0,
    Calificador3 integer NOT NULL DEFAULT 0, Calificador4 integer NOT NULL DEFAULT 0,
    Calificador5 integer NOT NULL DEFAULT 0, Puntos integer NOT NULL DEFAULT 0,
    AceleraBorrado integer NOT NULL DEFAULT 0, Casa integer NOT NULL DEFAULT 0, Loca integer NOT NULL DEFAULT 0,
    TipoArticulo text NOT NULL DEFAULT 'O', IvaArticulo double precision NOT NULL DEFAULT 0,
    ReferenciaLinea integer NOT NULL DEFAULT 0, CantidadPedida double precision NOT NULL DEFAULT 0);

CREATE TABLE dbo.OrdenesImpresion (
    Id serial PRIMARY KEY, Tipo integer NOT NULL, Impreso boolean NOT NULL DEFAULT false, Caja integer,
    NMesa integer, FormaPago text, Descuento double precision, FormaPago1 text, Importe1 double precision,
    FormaPago2 text, Importe2 double precision, TipoDocumento text, Lineas text, Clientes text, Cliente text,
    ModificadorImpresion text, ModificadorImpresionCantidad integer, Bote double precision, Comensales smallint);

CREATE TABLE dbo.Anulaciones (
    Id serial PRIMARY KEY, Fecha date, Hora timestamp, Camarero text, LugarServicio text, nMesa integer,
    Z integer, Descripcion text, Cantidad double precision, Pvp double precision,
    ImpresoLugar boolean, Impreso boolean, Familia text, Caja text);

CREATE TABLE dbo.MaestroFamilia (
    Codigo text PRIMARY KEY, Padre text, Descripcion text NOT NULL, DTACTIL text NOT NULL,
    Color text NOT NULL DEFAULT '5237992', ColorTexto text NOT NULL DEFAULT '0',
    Dibujo text NOT NULL DEFAULT 'SINFOTO', Vendible boolean NOT NULL DEFAULT true, TipoCalifica text NOT NULL DEFAULT '0');

CREATE TABLE dbo.MaestroArticulos (
    Codigo text PRIMARY KEY, CodigoFamilia text NOT NULL, TipoArticulo text NOT NULL DEFAULT 'O',
    Vendible boolean NOT NULL DEFAULT true, Orden integer NOT NULL DEFAULT 0, Descripcion text NOT NULL,
    DescripcionTactil text NOT NULL, Foto text NOT NULL DEFAULT 'SINFOTO', ColorTexto text NOT NULL DEFAULT '0',
    Color text NOT NULL DEFAULT '5237992', LugarPreparacion text NOT NULL DEFAULT '',
    IvaArticulo double precision NOT NULL DEFAULT 10,
    PVP1 double precision NOT NULL DEFAULT 0, PVP2 double precision NOT NULL DEFAULT 0,
    PVP3 double precision NOT NULL DEFAULT 0, PVP4 double precision NOT NULL DEFAULT 0,
    PVP5 double precision NOT NULL DEFAULT 0, PVP6 double precision NOT NULL DEFAULT 0,
    PVP7 double precision NOT NULL DEFAULT 0, PVP8 double precision NOT NULL DEFAULT 0,
    PVP9 double precision NOT NULL DEFAULT 0, PVP10 double precision NOT NULL DEFAULT 0,
    StockMax double precision NOT NULL DEFAULT 0, PararCantidad boolean NOT NULL DEFAULT false,
    Calificador boolean NOT NULL DEFAULT false, CalificadorObligatorio integer NOT NULL DEFAULT 0,
    CalificadorDefecto integer NOT NULL DEFAULT 0, StockDia double precision, StockActualDia double precision);

CREATE TABLE dbo.Escandallos (Codigo text, CodExtras text);
CREATE TABLE dbo.Extras (
    CodExtras text, CodArticulo text, nextraspvpcero integer NOT NULL DEFAULT 0,
    pvp double precision NOT NULL DEFAULT 0, CantidadMaxima integer NOT NULL DEFAULT 1, Orden integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.LineasEscandallos (
    CodigoEscandallo text, Codigo text, Opcional boolean NOT NULL DEFAULT false, Cantidad double precision NOT NULL DEFAULT 1);
CREATE TABLE dbo.LineasMenus (CodigoMenu text, Orden text, CodigoArticulo text);
CREATE TABLE dbo.FamiliaCaja (NCaja text, Codigo text, nOrden integer NOT NULL);
CREATE TABLE dbo.RapidosHorario (Codigo integer PRIMARY KEY, HoraIni time NOT NULL, HoraFin time NOT NULL);
CREATE TABLE dbo.ProductosRapidos (Codigo text, MostrarLugar text NOT NULL DEFAULT '', MostrarConTarifa integer);
CREATE TABLE dbo.TablaHorarios (Codigo integer, Tarifa integer, HoraIni text, HoraFin text, Dia integer);
CREATE TABLE dbo.FormasPago (
    Codigo text PRIMARY KEY, Descripcion text NOT NULL, TipoImpresion text NOT NULL,
    VisiblesTablets boolean NOT NULL DEFAULT true, Orden integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.ModificadoresImpresion (Codigo integer PRIMARY KEY, Descripcion text NOT NULL);
CREATE TABLE dbo.CalificadorGrupo (
    Id integer PRIMARY KEY, Descripcion text NOT NULL, VerTodos boolean NOT NULL DEFAULT false, Orden integer NOT NULL DEFAULT 0);
CREATE TABLE dbo.Calificadores (Codigo text PRIMARY KEY, Descripcion text NOT NULL, Grupo_Id integer, Orden integer);

-- Table types, their columns in the order that OrderDBA fills them.
CREATE TYPE dbo.TicketLine AS (
    LineId integer, TableId integer, CommanderId integer, ProductId text, ProductDescription text,
    Quantity double precision, UnitPrice double precision, Price double precision, GroupId text,
    MakingPlaces text, FamilyId text, Operator text, InsertDate timestamp, TicketId text,
    Printed boolean, Kitchen boolean, Calificator1 integer, Calificator2 integer, Calificator3 integer,
    Calificator4 integer, Calificator5 integer, Points integer, ProductType text, VAT double precision,
    ReferenceId integer, AuxId integer);
CREATE TYPE dbo.IntegerList AS (IntValue integer);
CREATE TYPE dbo.DemandLine AS (LineId integer, Quantity double precision);
CREATE TYPE dbo.KitchenNotice AS (
    LineId integer, TableId integer, CommanderId integer, ProductId text, ProductDescription text,
    GroupId text, MakingPlaces text, FamilyId text, Operator text, InsertDate timestamp, TicketId text,
    Printed boolean, Kitchen boolean, ProductType text, ReferenceId integer);

CREATE PROCEDURE dbo.InsertLines(lines dbo.TicketLine[]) LANGUAGE sql AS $$
    INSERT INTO dbo.Mesas(NMESA, Caja, Codigo, Descripcion, Cantidad, Punitario, Precio, Grupo, LugarPreparacion,
        CodigoFamilia, Operador, Fecha, Hora, Norden, Impreso, Cocina, Calificador1, Calificador2, Calificador3,
        Calificador4, Calificador5, Puntos, AceleraBorrado, Casa, Loca, TipoArticulo, IvaArticulo, ReferenciaLinea)
    SELECT TableId, CommanderId, ProductId, ProductDescription, Quantity, UnitPrice, Price, GroupId, MakingPlaces,
        FamilyId, Operator, CAST(InsertDate AS date), InsertDate, CAST(TicketId AS integer), Printed, Kitchen,
        COALESCE(Calificator1, 0), COALESCE(Calificator2, 0), COALESCE(Calificator3, 0), COALESCE(Calificator4, 0),
        COALESCE(Calificator5, 0), Points, 0, 0, 0, ProductType, VAT, ReferenceId
    FROM unnest(lines);
    UPDATE dbo.Defmesas SET MesaAbierta = true WHERE nMesa IN (SELECT TableId FROM unnest(lines));
$$;

CREATE PROCEDURE dbo.UpdateLines(lines dbo.TicketLine[]) LANGUAGE sql AS $$
    UPDATE dbo.Mesas AS M SET
        Descripcion = COALESCE(L.ProductDescription, M.Descripcion),
        Cantidad = COALESCE(L.Quantity, M.Cantidad),
        Punitario = COALESCE(L.UnitPrice, M.Punitario),
        Precio = COALESCE(L.Price, M.Precio),
        Grupo = COALESCE(L.GroupId, M.Grupo),
        Calificador1 = COALESCE(L.Calificator1, M.Calificador1),
        Calificador2 = COALESCE(L.Calificator2, M.Calificador2),
        Calificador3 = COALESCE(L.Calificator3, M.Calificador3),
        Calificador4 = COALESCE(L.Calificator4, M.Calificador4),
        Calificador5 = COALESCE(L.Calificator5, M.Calificador5)
    FROM unnest(lines) AS L
    WHERE M.Nlinea = L.LineId;
$$;

-- The lines, and every line that references them, and so on down.
CREATE FUNCTION dbo.LinesWithSublines(ids integer[]) RETURNS SETOF integer LANGUAGE sql AS $$
    WITH RECURSIVE D AS (
        SELECT Nlinea FROM dbo.Mesas WHERE Nlinea = ANY(ids)
        UNION
        SELECT M.Nlinea FROM dbo.Mesas AS M INNER JOIN D ON M.ReferenciaLinea = D.Nlinea)
    SELECT Nlinea FROM D;
$$;

-- Logs the lines, and every line that references them, in dbo.Anulaciones as AddLogLineQuery does,
-- then deletes them.
CREATE FUNCTION dbo.LogAndDeleteLines(ids integer[], commanderid integer, operatorid integer) RETURNS void
LANGUAGE plpgsql AS $$
DECLARE
    doomed integer[] := ARRAY(SELECT dbo.LinesWithSublines(ids));
BEGIN
    INSERT INTO dbo.Anulaciones(Fecha, Hora, Camarero, LugarServicio, nMesa, Z, Descripcion, Cantidad, Pvp,
        ImpresoLugar, Impreso, Familia, Caja)
    SELECT CAST(now() AS date), CAST(now() AS timestamp),
        (SELECT Nombre FROM dbo.Operadores WHERE Codigo = CAST(operatorid AS text)),
        M.LugarPreparacion, M.nMesa, 0, M.Descripcion, M.Cantidad, M.Precio, M.Cocina, M.Impreso,
        (SELECT Descripcion FROM dbo.MaestroFamilia WHERE Codigo = M.CodigoFamilia), commanderid
    FROM dbo.Mesas AS M WHERE M.Nlinea = ANY(doomed);
    DELETE FROM dbo.Mesas WHERE Nlinea = ANY(doomed);
END $$;

CREATE PROCEDURE dbo.DeleteTicketLines(commanderid integer, operatorid integer, lineids dbo.IntegerList[]) LANGUAGE sql AS $$
    SELECT dbo.LogAndDeleteLines(ARRAY(SELECT IntValue FROM unnest(lineids)), commanderid, operatorid);
$$;

CREATE PROCEDURE dbo.DeleteTableLines(tableid integer, commanderid integer, operatorid integer) LANGUAGE sql AS $$
    SELECT dbo.LogAndDeleteLines(ARRAY(SELECT Nlinea FROM dbo.Mesas WHERE nMesa = tableid), commanderid, operatorid);
    UPDATE dbo.Defmesas SET MesaAbierta = false, Comensales = 0, NPedido = 0 WHERE nMesa = tableid;
$$;

CREATE PROCEDURE dbo.MoveTicketLines(targettableid integer, operatorid text, lines dbo.DemandLine[]) LANGUAGE plpgsql AS $$
DECLARE
    demand dbo.DemandLine;
    line dbo.Mesas;
BEGIN
    FOREACH demand IN ARRAY lines LOOP
        SELECT * INTO line FROM dbo.Mesas WHERE Nlinea = demand.LineId;
        IF NOT FOUND THEN
            CONTINUE;
        END IF;
        IF demand.Quantity < line.Cantidad THEN
            -- Part of the line: a new line on the target table takes that quantity and its share of the price.
            UPDATE dbo.Mesas SET Cantidad = Cantidad - demand.Quantity,
                Precio = Precio * (Cantidad - demand.Quantity) / Cantidad
            WHERE Nlinea = line.Nlinea;
            line.Nlinea := nextval(pg_get_serial_sequence('dbo.Mesas', 'nlinea'));
            line.nMesa := targettableid;
            line.Precio := line.Precio * demand.Quantity / line.Cantidad;
            line.Cantidad := demand.Quantity;
            INSERT INTO dbo.Mesas SELECT line.*;
        ELSE
            UPDATE dbo.Mesas SET nMesa = targettableid WHERE Nlinea IN (SELECT dbo.LinesWithSublines(ARRAY[line.Nlinea]));
        END IF;
    END LOOP;
END $$;

CREATE PROCEDURE dbo.MoveTicket(origintableid integer, targettableid integer, kitchen boolean, INOUT status integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE dbo.Mesas SET nMesa = targettableid WHERE nMesa = origintableid;
    GET DIAGNOSTICS status = ROW_COUNT;
    IF kitchen THEN
        UPDATE dbo.Defmesas SET NPedido = (SELECT NPedido FROM dbo.Defmesas WHERE nMesa = origintableid)
        WHERE nMesa = targettableid;
        UPDATE dbo.Defmesas SET NPedido = 0 WHERE nMesa = origintableid;
    END IF;
END $$;

CREATE PROCEDURE dbo.PrintInKitchen(tableid integer, "operator" text) LANGUAGE sql AS $$
    UPDATE dbo.Mesas SET Cocina = true WHERE nMesa = tableid AND NOT Cocina;
    UPDATE dbo.Defmesas SET NPedido = (SELECT MAX(NPedido) + 1 FROM dbo.Defmesas)
    WHERE nMesa = tableid AND NPedido = 0;
    INSERT INTO dbo.OrdenesImpresion(NMesa, Tipo, Impreso) VALUES (tableid, 1, false);
$$;

CREATE PROCEDURE dbo.InsertKitchenNotices(kitchennotices dbo.KitchenNotice[]) LANGUAGE sql AS $$
    INSERT INTO dbo.Mesas(NMESA, Caja, Codigo, Descripcion, Cantidad, Punitario, Precio, Grupo, LugarPreparacion,
        CodigoFamilia, Operador, Fecha, Hora, Norden, Impreso, Cocina, TipoArticulo, ReferenciaLinea)
    SELECT TableId, CommanderId, ProductId, ProductDescription, 0, 0, 0, GroupId, MakingPlaces, FamilyId, Operator,
        CAST(InsertDate AS date), InsertDate, CAST(TicketId AS integer), Printed, Kitchen, ProductType, ReferenceId
    FROM unnest(kitchennotices);
$$;

CREATE PROCEDURE dbo.DemandLines(commanderid integer, operatorid integer, lines dbo.DemandLine[]) LANGUAGE sql AS $$
    UPDATE dbo.Mesas AS M SET CantidadPedida = M.CantidadPedida + L.Quantity
    FROM unnest(lines) AS L WHERE M.Nlinea = L.LineId;
$$;

CREATE PROCEDURE dbo.AskNextDishes(commanderid integer, operatorid integer, lines dbo.DemandLine[]) LANGUAGE sql AS $$
    INSERT INTO dbo.OrdenesImpresion(NMesa, Tipo, Caja, Impreso, Lineas)
    SELECT M.nMesa, 4, commanderid, false, string_agg(L.LineId || '#' || L.Quantity, ',')
    FROM unnest(lines) AS L INNER JOIN dbo.Mesas AS M ON M.Nlinea = L.LineId
    GROUP BY M.nMesa;
$$;
