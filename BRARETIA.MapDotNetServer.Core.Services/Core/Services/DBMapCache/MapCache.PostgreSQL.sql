-- The table of one DatabaseMapCache cache on PostgreSQL; name it as the cache's table setting.
CREATE TABLE IF NOT EXISTS "mapcache" (
    cachekey  varchar(64) NOT NULL PRIMARY KEY,
    mapid     varchar(256),
    item      text,
    writetime timestamp NOT NULL
);
