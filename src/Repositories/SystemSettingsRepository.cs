/*
 * Reads the one SystemSettings record together with its sub-settings associations, either all
 * seven or only one, so callers can get the groups they need in a single query. Each method builds
 * a new JoinCriteriaHelper, adds each association as a path, binds it to the Session from
 * RepositoryBase and runs it. The methods share no state but that session, so they can be called
 * in any order.
 */
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.ApplicationSettings;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Ralsatra.ApplicationFramework.NH.Persistence;
using NHibernate;

namespace Ident.PersistenceAccess.Repositories
{
    public class SystemSettingsRepository : RepositoryBase<SystemSettings, int>, ISystemSettingsRepository
    {
        public SystemSettingsRepository(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        /// <summary>
        /// Use this when a caller needs every settings group; the single-group methods below add
        /// only one path.
        /// </summary>
        public SystemSettings GetSystemSettingsPrefetched()
        {
            // Each path comes from a lambda, so the compiler checks it, which a literal
            // property-name string would not allow; a new settings group must be added here and
            // given its own method.
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.AnalysisSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.CalibrationSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.WorklistSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.UserManagementSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.ReportSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.ExperimentSystemSettings))
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.FinishRunSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the report-settings path, so the join is smaller than the full prefetch above.
        /// </summary>
        public SystemSettings GetSystemSettingsByReportSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.ReportSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the analysis-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByAnalysisSystemSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.AnalysisSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the calibration-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByCalibrationSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.CalibrationSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the worklist-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByWorklistSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.WorklistSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the user-management-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByUserManagementSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.UserManagementSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the experiment-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByExperimentSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.ExperimentSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }

        /// <summary>
        /// Adds only the finish-run-settings path.
        /// </summary>
        public SystemSettings GetSystemSettingsByFinishRunSettingsPrefetched()
        {
            return new JoinCriteriaHelper<SystemSettings>()
                .AddPath(PropertyHelper.GetPropertyName<SystemSettings>(s => s.FinishRunSystemSettings))
                .CreateExecutableCriteria(Session)
                .UniqueResult<SystemSettings>();
        }
    }
}
