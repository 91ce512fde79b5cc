-- The table of one DatabaseMapCache cache on SQL Server; name it as the cache's table setting.
SET QUOTED_IDENTIFIER ON;
CREATE TABLE "mapcache" (
    cachekey  varchar(64) NOT NULL PRIMARY KEY,
    mapid     nvarchar(256),
    item      nvarchar(max),
    writetime datetime NOT NULL
);
