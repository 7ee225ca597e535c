-- Archiving (MariaDB): creates usp_Experiment_SetBackForAuditorium, which sets an experiment of the production
-- database {0} back to not archived.
CREATE PROCEDURE usp_Experiment_SetBackForAuditorium(IN experimentId INT)
    UPDATE `{0}`.Experiment SET ArchivalStatus = 'NotArchived', DatabasePath = NULL WHERE Id = experimentId
