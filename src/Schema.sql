-- The tables that Back end reads. The loaders read columns by position: keep this order.
CREATE TABLE [dbo].[VirtualTours] (
    [VT_ID] INT NOT NULL PRIMARY KEY,
    [FileName] NVARCHAR(260) NOT NULL,
    [Title] NVARCHAR(200) NULL,
    [Description] NVARCHAR(1000) NULL,
    [Station_ID] INT NOT NULL,
    [VT_Date] DATETIME NOT NULL,
    [VT_Position] NVARCHAR(50) NOT NULL,   -- "x!y"
    [VT_Status] INT NOT NULL,              -- 0 active, 1 inactive
    [File_WH] NVARCHAR(50) NOT NULL,       -- "width!height"
    [IsDefault] INT NOT NULL DEFAULT 0,    -- 1: the station's default panorama
    [VT_PosID] NVARCHAR(50) NOT NULL       -- the spot; its panoramas are its versions
);

CREATE TABLE [dbo].[VT_Links] (
    [WVT_ID] INT NOT NULL PRIMARY KEY,
    [VT_ID] INT NOT NULL,                  -- the panorama the link is on
    [Coords] NVARCHAR(100) NOT NULL,       -- "x1!y1!x2!y2"
    [Description] NVARCHAR(1000) NULL,
    [Target] NVARCHAR(50) NOT NULL         -- the VT_PosID of the spot it leads to
);
