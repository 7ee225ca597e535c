-- Archiving (MariaDB): creates ufn_AuditoriumFree, the free space in kilobytes that this archive database has left
-- of its maximum size (10485760 KB).
CREATE FUNCTION ufn_AuditoriumFree() RETURNS BIGINT READS SQL DATA
    RETURN 10485760 - (SELECT FLOOR(COALESCE(SUM(data_length + index_length), 0) / 1024) FROM information_schema.tables WHERE table_schema = DATABASE())
