-- Rows for the tests and the example: two stations, spots with two dated versions, a default
-- panorama and links, one of them to a spot with no panorama and one on station 2.
INSERT INTO [dbo].[VirtualTours] VALUES
    (1, 'gate-2024-01.jpg', 'Gate', 'Main gate, January', 1, '2024-01-10 09:00:00', '12.5!40', 0, '1920!960', 0, 'P1'),
    (2, 'gate-2024-06.jpg', 'Gate', 'Main gate, June', 1, '2024-06-01 09:00:00', '12.5!40', 0, '4096!2048', 0, 'P1'),
    (3, 'hall.jpg', 'Hall', 'Control hall', 1, '2024-03-05 14:30:00', '30!55.25', 0, '1920!960', 1, 'P2'),
    (4, 'yard-2024-02.jpg', 'Yard', 'Yard, February', 2, '2024-02-01 10:00:00', '5!5', 1, '1920!960', 0, 'Q1'),
    (5, 'yard-2024-07.jpg', 'Yard', 'Yard, July', 2, '2024-07-01 10:00:00', '5!5', 0, '1920!960', 0, 'Q1');

INSERT INTO [dbo].[VT_Links] VALUES
    (1, 3, '10!20!110!60', 'To the gate', 'P1'),
    (2, 3, '200!20!260!80', 'To the old store', 'P9'),
    (3, 2, '50!50!90!120', 'To the hall', 'P2'),
    (4, 4, '0!0!40!40', 'To the yard today', 'Q1');
