-- Archiving (MariaDB): creates usp_Experiment_CopyToArchive in the archive database. It copies the experiment with
-- its assays and samples from the production database {0} and marks it archived there.
CREATE PROCEDURE usp_Experiment_CopyToArchive(IN experimentId INT, IN archiveName VARCHAR(255))
BEGIN
    INSERT INTO ApplicationMode (Name)
        SELECT pm.Name FROM `{0}`.ApplicationMode pm JOIN `{0}`.Experiment e ON e.ApplicationModeId = pm.Id
        WHERE e.Id = experimentId AND NOT EXISTS (SELECT 1 FROM ApplicationMode m WHERE m.Name = pm.Name);
    INSERT INTO Experiment (Id, Name, RunDate, ApplicationModeId, ArchivalStatus, DatabasePath)
        SELECT e.Id, e.Name, e.RunDate, m.Id, 'Archived', archiveName
        FROM `{0}`.Experiment e JOIN `{0}`.ApplicationMode pm ON pm.Id = e.ApplicationModeId JOIN ApplicationMode m ON m.Name = pm.Name
        WHERE e.Id = experimentId;
    INSERT INTO Assay (Id, ExperimentId, Status, ReleaseStatus)
        SELECT a.Id, a.ExperimentId, a.Status, a.ReleaseStatus FROM `{0}`.Assay a WHERE a.ExperimentId = experimentId;
    INSERT INTO Sample (Id, AssayId, Name)
        SELECT s.Id, s.AssayId, s.Name FROM `{0}`.Sample s JOIN `{0}`.Assay a ON a.Id = s.AssayId WHERE a.ExperimentId = experimentId;
    UPDATE `{0}`.Experiment SET ArchivalStatus = 'Archived', DatabasePath = archiveName WHERE Id = experimentId;
END
