-- Part of the hotel room stand-in: the hotel's Access database as SQLite. stubs/start makes the
-- file that the HotelPath setting names from it.
CREATE TABLE Habitaciones (NumHab INTEGER PRIMARY KEY, Ocupada BIT NOT NULL, Nombre1 TEXT, Nombre2 TEXT, Nombre3 TEXT);
INSERT INTO Habitaciones VALUES (101, 1, 'Juan Martin', 'Lucia Martin', NULL);
INSERT INTO Habitaciones VALUES (102, 0, NULL, NULL, NULL);
INSERT INTO Habitaciones VALUES (103, 1, 'Hans Muller', NULL, NULL);
