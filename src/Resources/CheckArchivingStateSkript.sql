-- Archiving (MariaDB): creates ufn_CheckArchivingState, true when the production database {0} uses more than {1}
-- percent of its maximum size (10485760 KB), so that experiments are to be archived.
CREATE FUNCTION ufn_CheckArchivingState() RETURNS BOOLEAN READS SQL DATA
    RETURN (SELECT COALESCE(SUM(data_length + index_length), 0) / 1024 FROM information_schema.tables WHERE table_schema = '{0}') * 100 / 10485760 > {1}
