/*
 * Loads AssayProfile entities through the NHibernate Session supplied by the base repository.
 * Single-profile lookups match on name, the three numeric version components and the application
 * mode name. List lookups filter by mode, activation state, workflow type, ids or protocol names.
 * The single-profile lookups build many queries over the same key, each fetching a different set
 * of associations. Because the session returns one instance per database row, the associations
 * loaded by those queries collect on the object that is finally returned. Lists collapse rows
 * repeated by joins through distinct or DistinctRootEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using NHibernate;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.NH.Persistence;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Plugin;
using Ident.ObjectModel.Profiles;
using Ident.ObjectModel.Profiles.Assay;
using Ident.ObjectModel.Enumerations;
using Ident.PersistenceAccess.Resources;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// Implementation of the <see cref="IAssayProfileRepository" /> methods
    /// </summary>
    public class AssayProfileRepository : RepositoryBase<AssayProfile, int>, IAssayProfileRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssayProfileRepository" /> class.
        /// </summary>
        /// <param name="sessionFactory">The session factory.</param>
        public AssayProfileRepository(ISessionFactory sessionFactory)
            : base(sessionFactory)
        { }

        /// <summary>
        /// Gets the by name version and mode.
        /// </summary>
        /// <param name="assayProfileKey">assay profile key.</param>
        /// <returns></returns>
        public AssayProfile GetByNameVersionAndMode(AssayProfileKey assayProfileKey)
        {
            // Forwards the key's name, version and mode to the overload below, which checks
            // version and mode for null. The key itself is read here first, so a null key throws
            // NullReferenceException rather than ArgumentNullException.
            return GetByNameVersionAndMode( assayProfileKey.AssayProfileName,
                                            assayProfileKey.AssayProfileVersion,
                                            assayProfileKey.ApplicationMode);
        }

        /// <summary>
        /// Gets the by name and version.
        /// </summary>
        /// <param name="assayProfileName">Name of the assay profile.</param>
        /// <param name="assayProfileVersion">The assay profile version.</param>
        /// <param name="assayProfileMode">The assay profile mode.</param>
        /// <returns></returns>
        public AssayProfile GetByNameVersionAndMode(string assayProfileName, RalsatraVersion assayProfileVersion, ApplicationMode assayProfileMode)
        {
            // Version and mode must be checked before any criteria is built, because their members
            // are read in every restriction below. The name is not checked and goes to
            // Restrictions.Eq as given.
            if (assayProfileVersion == null)
            {
                // The parameter name passed to the exception matches the overload's argument, so
                // callers see which input was missing.
                throw new ArgumentNullException("assayProfileVersion");
            }

            // Only the mode's Name is used in the queries, but the mode object itself must exist
            // to read it.
            if (assayProfileMode == null)
            {
                // Thrown before any query is created, so a missing mode never reaches the
                // database.
                throw new ArgumentNullException("assayProfileMode");
            }

            // Every criteria in this method carries the same five restrictions. Only Major, Minor
            // and Maintenance are compared: for a version 3.2.1 a stored profile with version
            // 3.2.0 does not match. This criteria fetches Kit, Kit.RotorType with its
            // ReactionVolumes, Version, ControlType and RunEvaluationProtocol in one query. Eager
            // fetch mode on a criteria path loads with an outer join, so a profile lacking one of
            // these associations still matches.
            var assayProfilracksQueryFuture =
                    Session.CreateCriteria<AssayProfile>()
                    .Add(Restrictions.Eq("Name", assayProfileName))
                    .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                    .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                    .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                    .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                        .SetFetchMode("Kit.RotorType.ReactionVolumes", FetchMode.Eager)
                        .SetFetchMode("Version", FetchMode.Eager)
                        .SetFetchMode("Kit", FetchMode.Eager)
                        .SetFetchMode("ControlType", FetchMode.Eager)
                        .SetFetchMode("Kit.RotorType", FetchMode.Eager)
                        .SetFetchMode("RunEvaluationProtocol", FetchMode.Eager);


            // Same restrictions as above; this criteria fetches Kit and RunProfile together, so
            // the profile's run profile is initialized when it runs.
            var firstProfileAssayFuture =
                     Session.CreateCriteria<AssayProfile>()
                     .Add(Restrictions.Eq("Name", assayProfileName))
                     .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                     .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                     .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                     .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                         .SetFetchMode("Kit", FetchMode.Eager)
                         .SetFetchMode("RunProfile", FetchMode.Eager);
            // Future registers the criteria in the session's pending batch and returns an
            // enumerable that is discarded here. The profile used later comes from UniqueResult
            // called on the criteria object itself.
            firstProfileAssayFuture.Future<AssayProfile>();

            // Fetches Kit.RotorType together with Placeholders. Spreading the fetch paths over
            // separate queries avoids joining them all at once, where any many-valued paths would
            // multiply each other's rows for the one profile.
            var secProfileAssayFuture =
                 Session.CreateCriteria<AssayProfile>()
                      .Add(Restrictions.Eq("Name", assayProfileName))
                      .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                      .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                      .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                      .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                          .SetFetchMode("Kit.RotorType", FetchMode.Eager)
                          .SetFetchMode("Placeholders", FetchMode.Eager);
            // As above, the future's enumerable is not kept; the criteria is run later through
            // UniqueResult.
            secProfileAssayFuture.Future<AssayProfile>();

            // Fetches Kit.RotorType with RunEvaluationProtocol, a subset of what the first
            // criteria already joins.
            var thirdProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                          .Add(Restrictions.Eq("Name", assayProfileName))
                          .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                          .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                          .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                          .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                              .SetFetchMode("Kit.RotorType", FetchMode.Eager)
                              .SetFetchMode("RunEvaluationProtocol", FetchMode.Eager);
            // Registered as a future like the others; its result is read through UniqueResult
            // further down.
            thirdProfileAssayFuture.Future<AssayProfile>();

            // Fetches Kit.RotorType and RunProfile in one outer-joined query for the same key.
            var fourthProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                                .Add(Restrictions.Eq("Name", assayProfileName))
                                .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                                .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                                .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                                .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                                    .SetFetchMode("Kit.RotorType", FetchMode.Eager)
                                    .SetFetchMode("RunProfile", FetchMode.Eager);
            // Registered in the session's batch; the returned enumerable is not stored.
            fourthProfileAssayFuture.Future<AssayProfile>();

            // Fetches only the ReactionVolumes of the kit's rotor type, reaching them through Kit
            // and Kit.RotorType along the path.
            var fifthProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                               .Add(Restrictions.Eq("Name", assayProfileName))
                               .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                               .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                               .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                               .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                                   .SetFetchMode("Kit.RotorType.ReactionVolumes", FetchMode.Eager);
            // Same future registration pattern; the criteria object is reused below.
            fifthProfileAssayFuture.Future<AssayProfile>();


            // Fetches RunProfile and its RunSteps, the only criteria in this method that reaches
            // into the run profile's steps.
            var assayProfileCriteria = Session.CreateCriteria<AssayProfile>()
                    .Add(Restrictions.Eq("Name", assayProfileName))
                    .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                    .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                    .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                    .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                        .SetFetchMode("RunProfile", FetchMode.Eager)
                        .SetFetchMode("RunProfile.RunSteps", FetchMode.Eager);
            // The variable keeps the criteria, not the future's enumerable, so the UniqueResult
            // call below runs this criteria directly.
            assayProfileCriteria.Future<AssayProfile>();

            // Fetches RunProfile, RunEvaluationProtocol and Kit in one query.
            var sixthProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                   .Add(Restrictions.Eq("Name", assayProfileName))
                   .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                   .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                   .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                   .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                       .SetFetchMode("RunProfile", FetchMode.Eager)
                       .SetFetchMode("RunEvaluationProtocol", FetchMode.Eager)
                       .SetFetchMode("Kit", FetchMode.Eager);
            // Registered in the pending batch like the others; the returned enumerable is
            // discarded.
            sixthProfileAssayFuture.Future<AssayProfile>();

            // Fetches ControlType alone for the same key.
            var seventhProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                  .Add(Restrictions.Eq("Name", assayProfileName))
                  .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                  .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                  .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                  .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                      .SetFetchMode("ControlType", FetchMode.Eager);
            // The future enumerable is dropped; the result comes from UniqueResult below.
            seventhProfileAssayFuture.Future<AssayProfile>();


            // Fetches Placeholders alone; this criteria also produces the method's return value.
            var eighthProfileAssayFuture = Session.CreateCriteria<AssayProfile>()
                                .Add(Restrictions.Eq("Name", assayProfileName))
                                .Add(Restrictions.Eq("Version.MajorVersion", assayProfileVersion.MajorVersion))
                                .Add(Restrictions.Eq("Version.MinorVersion", assayProfileVersion.MinorVersion))
                                .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileVersion.MaintenanceVersion))
                                .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                                .SetFetchMode("Placeholders", FetchMode.Eager);
            // Registered as a future; its criteria is run twice through UniqueResult below.
            eighthProfileAssayFuture.Future<AssayProfile>();

            // UniqueResult runs each criteria in turn and yields its single match, or null when no
            // profile has the key. The returned values are not kept. Each query loads the same row
            // into the session, so the associations fetched by each one are initialized on the one
            // cached instance.
            assayProfilracksQueryFuture.UniqueResult<AssayProfile>();
            // Initializes Kit and RunProfile on the cached profile.
            firstProfileAssayFuture.UniqueResult<AssayProfile>();
            // Initializes the rotor type and Placeholders on the same instance.
            secProfileAssayFuture.UniqueResult<AssayProfile>();
            // Loads RotorType and RunEvaluationProtocol for the profile the session already holds.
            thirdProfileAssayFuture.UniqueResult<AssayProfile>();
            // Loads RunProfile, again through the session's instance for this row.
            fourthProfileAssayFuture.UniqueResult<AssayProfile>();
            // thirdProfileAssayFuture runs again here; the session already holds that profile, so
            // the same object comes back.
            thirdProfileAssayFuture.UniqueResult<AssayProfile>();
            // Loads ReactionVolumes through the kit's rotor type.
            fifthProfileAssayFuture.UniqueResult<AssayProfile>();
            // Initializes RunProfile.RunSteps on the shared profile instance.
            assayProfileCriteria.UniqueResult<AssayProfile>();
            // Loads RunProfile, RunEvaluationProtocol and Kit once more through the shared
            // instance.
            sixthProfileAssayFuture.UniqueResult<AssayProfile>();
            // Loads ControlType for the same instance.
            seventhProfileAssayFuture.UniqueResult<AssayProfile>();
            // Loads Placeholders for the same instance.
            eighthProfileAssayFuture.UniqueResult<AssayProfile>();
            // The eighth criteria runs once more and its result is returned. It is the same
            // session instance the earlier calls filled, or null when no profile matches the key.
            return eighthProfileAssayFuture.UniqueResult<AssayProfile>();
        }

        /// <summary>
        /// Retrieves the assay profile with the given Name, Version and Mode.
        /// Associated Kit's RotorType and RotorType's ReactionVolumes are prefetched.
        /// </summary>
        public AssayProfile GetByNameVersionAndModeWithRotorTypeAndReactionVolumesPrefetched(AssayProfileKey assayProfileKey)
        {
            // Only the key is checked. Its AssayProfileVersion and ApplicationMode are read below
            // and must be set, otherwise a NullReferenceException is thrown instead of an
            // ArgumentNullException.
            if (assayProfileKey == null)
            {
                // The parameter name reported is the key, the method's only argument.
                throw new ArgumentNullException("assayProfileKey");
            }

            // Three association paths are registered with the helper before it builds the
            // executable criteria on this session. The same five key restrictions are then added.
            // UniqueResult returns the single matching profile, or null when none matches.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit.RotorType.ReactionVolumes")
                        .AddPath("ControlType")
                        .AddPath("Placeholders")
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.Eq("Name", assayProfileKey.AssayProfileName))
                        .Add(Restrictions.Eq("Version.MajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion))
                        .Add(Restrictions.Eq("Version.MinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion))
                        .Add(Restrictions.Eq("Version.MaintenanceVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion))
                        .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileKey.ApplicationMode.Name))
                        .UniqueResult<AssayProfile>();
        }

        /// <summary>
        /// Gets the assay profile summaries.
        /// </summary>
        /// <returns></returns>
        public IList<AssayProfile> GetAllActiveAssayProfiles(ApplicationMode applicationMode)
        {
            // Six paths are registered, including the kit, its rotor type and reaction volumes.
            // Only profiles of the mode whose ActivationState equals Active are kept.
            // DistinctRootEntity collapses rows repeated by joins into one entry per profile, so a
            // profile never appears twice in the list.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit")
                        .AddPath("Kit.RotorType")
                        .AddPath("ControlType")
                        .AddPath("Placeholders")
                        .AddPath("Kit.RotorType.ReactionVolumes")
                        .AddPath("RunEvaluationProtocol")
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                        .Add(Restrictions.Eq("ActivationState", ActivationState.Active))
                        .SetResultTransformer(Transformers.DistinctRootEntity)
                        .List<AssayProfile>();
        }

        /// <summary>
        /// Returns the active profiles of the given mode with only Kit.RotorType and Version
        /// registered. This is a smaller set of paths than GetAllActiveAssayProfiles uses, under
        /// the same mode and activation filters.
        /// </summary>
        public IList<AssayProfile> GetAllActiveAssayProfilesMetadata(ApplicationMode applicationMode)
        {
            // applicationMode is read without a check, so a null mode throws
            // NullReferenceException. DistinctRootEntity leaves one entry per profile.
            return new JoinCriteriaHelper<AssayProfile>().AddPath("Kit.RotorType").AddPath("Version").CreateExecutableCriteria(Session).Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name)).Add(Restrictions.Eq("ActivationState", ActivationState.Active)).SetResultTransformer(Transformers.DistinctRootEntity).List<AssayProfile>();
        }

        /// <summary>
        /// Gets all the active assay profiles for a given application mode and
        /// an assay name list.
        /// </summary>
        /// <param name="applicationMode">application mode of these assays</param>
        /// <param name="assayParameterSetNames">assay name list</param>
        /// <returns>list of assay object fulfills the given criteria</returns>
        public IList<AssayProfile> GetAllActiveAssayProfiles(ApplicationMode applicationMode, IEnumerable<string> assayParameterSetNames)
        {
            // CreateCriteria on RunEvaluationProtocol returns a subcriteria joined with an inner
            // join, so profiles without a protocol are dropped. The following InG applies to the
            // protocol's Name, not the profile's. SetResultTransformer and List on the subcriteria
            // still act on the root query and return AssayProfile objects. For names {A, B}, only
            // active profiles of the mode whose protocol is named A or B are returned, each once.
            return Session.CreateCriteria<AssayProfile>()
                .Add(Restrictions.Eq("ActivationState", ActivationState.Active))
                .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                .CreateCriteria("RunEvaluationProtocol", JoinType.InnerJoin)
                .Add(Restrictions.InG("Name", assayParameterSetNames))
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<AssayProfile>();
        }

        /// <summary>
        /// Gets all assay profiles of the given application mode.
        /// </summary>
        /// <param name="applicationMode">The application mode.</param>
        /// <returns></returns>
        public IList<AssayProfile> GetAllAssayProfiles(ApplicationMode applicationMode)
        {
            // Same paths and distinct handling as GetAllActiveAssayProfiles, but without the
            // ActivationState filter, so inactive profiles of the mode are included.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit")
                        .AddPath("Kit.RotorType")
                        .AddPath("ControlType")
                        .AddPath("Placeholders")
                        .AddPath("Kit.RotorType.ReactionVolumes")
                        .AddPath("RunEvaluationProtocol")
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                        .SetResultTransformer(Transformers.DistinctRootEntity)
                        .List<AssayProfile>();
        }

        /// <summary>
        /// A property that runs a database query on every read; nothing is cached between calls.
        /// </summary>
        public IList<PluginKey> GetAllPluginKeysRequiredByNotExpiredAssayProfiles
        {
            // A profile counts as not expired when ExpirationDate is null or later than
            // GETUTCDATE(). That time is taken from the database server's UTC clock, not the
            // application's. distinct returns a plugin key once, even when several such profiles
            // require it.
            get { return Session.CreateQuery(@"select distinct ap.AssayPluginData.RequiredAssayPlugin 
                    from AssayProfile ap where ap.ExpirationDate is null or 
                    ap.ExpirationDate > GETUTCDATE()").List<PluginKey>(); }
        }

        /// <summary>
        /// Gets all assay profiles with their allowed kit Material Numbers from the database.
        /// </summary>
        /// <returns></returns>
        public IList<AssayProfile> GetAllAssayProfilesWithAllowedKitMaterialNumbers()
        {
            // No mode or activation filter is applied, so every stored profile of every
            // application mode is returned with the Kit path registered, one entry per profile.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit")
                        .CreateExecutableCriteria(Session)
                        .SetResultTransformer(Transformers.DistinctRootEntity)
                        .List<AssayProfile>();
        }

        /// <summary>
        /// Gets all asssay names for which assay profiles are  available in the database.
        /// </summary>
        /// <returns></returns>
        public IList<string> GetAllAssayProfileNames(ApplicationMode applicationMode)
        {
            // distinct applies to names only: a profile name stored under three versions in the
            // mode appears once in the list. The mode's Name is bound as a parameter, not spliced
            // into the query text.
            return Session.CreateQuery(@"select distinct ap.Name from AssayProfile ap 
                    where ap.ApplicationMode.Name = :applicationMode")
                            .SetParameter("applicationMode", applicationMode.Name)
                            .List<string>();
        }

        /// <summary>
        /// Gets all assay profiles with their sample profiles prefetched from the database.
        /// </summary>
        /// <returns></returns>
        public IList<AssayProfile> GetAllAssayProfilesWithSampleProfiles(ApplicationMode applicationMode)
        {
            // Registers Kit, ControlType and Placeholders, filtered by mode. No result transformer
            // is set, unlike the other list lookups, so the list holds whatever rows the criteria
            // yields.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit")
                        .AddPath("ControlType")
                        .AddPath("Placeholders")
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                        .List<AssayProfile>();
        }
        /// <summary>
        /// Gets all assay profiles having given Application mode and a valid activation state
        /// </summary>
        /// <param name="applicationMode"></param>
        /// <returns></returns>
        public IList<AssayProfile> GetAllActiveAssayProfilesByApplicationMode(ApplicationMode applicationMode)
        {
            // No association paths are registered, so only the profile rows themselves are queried
            // for the mode and the Active state.
            return new JoinCriteriaHelper<AssayProfile>()
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                        .Add(Restrictions.Eq("ActivationState", ActivationState.Active))
                        .List<AssayProfile>();
        }

        /// <summary>
        /// Returns the assay profiles of the given application mode whose workflow type is not algorithm.
        /// </summary>
        /// <returns></returns>
        public IList<AssayProfile> GetAllManualAssayProfiles(ApplicationMode applicationMode)
        {
            // Not(Eq) compiles to SQL NOT (WorkflowType = value). Under SQL's three-valued logic,
            // profiles whose WorkflowType column is null are excluded along with the Algorithm
            // ones.
            return new JoinCriteriaHelper<AssayProfile>()
                    .CreateExecutableCriteria(Session)
                    .Add(Restrictions.Eq("ApplicationMode.Name", applicationMode.Name))
                    .Add(Restrictions.Not(Restrictions.Eq("WorkflowType", WorkflowType.Algorithm)))
                    .List<AssayProfile>();
        }

        /// <summary>
        /// Returns the Version of an active profile with the given name in the given mode, or null
        /// when there is none.
        /// </summary>
        public RalsatraVersion GetActiveAssayProfileVersion(string assayProfileName, ApplicationMode assayProfileMode)
        {
            // The whole matching list is loaded and FirstOrDefault takes its first element. No
            // ordering is set, so if several profiles with this name are active in the mode, the
            // database's row order decides which version is reported.
            var assayProfile = Session.CreateCriteria<AssayProfile>()
                        .Add(Restrictions.Eq("Name", assayProfileName))
                        .Add(Restrictions.Eq("ApplicationMode.Name", assayProfileMode.Name))
                        .Add(Restrictions.Eq("ActivationState", ActivationState.Active))
                        .List<AssayProfile>().FirstOrDefault();

            // A missing profile yields null rather than an exception, so callers must check the
            // result.
            return assayProfile == null ? null : assayProfile.Version;
        }

        /// <summary>
        /// Retrieves assay profiles with the given Id.
        /// </summary>
        public IEnumerable<AssayProfile> GetByIdList(ICollection<int> assayIdList)
        {
            // Only the collection reference is checked; its element values go straight into the IN
            // restriction.
            if (assayIdList == null)
                throw new ArgumentNullException("assayIdList");
            // Registers the kit's rotor type with reaction volumes, ControlType, Placeholders and
            // RunProfile, then restricts Id to the given values. Ids with no stored profile are
            // simply absent from the result, and no ordering is set.
            return new JoinCriteriaHelper<AssayProfile>()
                        .AddPath("Kit.RotorType.ReactionVolumes")
                        .AddPath("ControlType")
                        .AddPath("Placeholders")
                        .AddPath("RunProfile")
                        .CreateExecutableCriteria(Session)
                        .Add(Restrictions.InG("Id", assayIdList))
                        .List<AssayProfile>();
        }

        /// <summary>
        /// Gets an assay profile with its run profile prefetched.
        /// </summary>
        /// <returns></returns>
        public AssayProfile GetByNameVersionAndModeWithRunProfilePrefetched(AssayProfileKey assayProfileKey)
        {
            // The key and both of its parts are checked before any query is built, since every
            // query below binds values taken from them.
            if (assayProfileKey == null)
            {
                // Reported under the key's own parameter name with no message.
                throw new ArgumentNullException("assayProfileKey");
            }
            // A missing mode is reported against the key parameter, with a resource message naming
            // the cause.
            if (assayProfileKey.ApplicationMode == null)
            {
                // ArgumentNullException(paramName, message) keeps the key as the reported
                // parameter and lets the message tell mode apart from version.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_ApplicationModeNull);
            }

            // The version must be set, because its three components are bound to every query
            // below.
            if (assayProfileKey.AssayProfileVersion == null)
            {
                // Same parameter name as above, but with the version-specific resource message.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_AssayProfileVersionNull);
            }


            // The first of ten HQL queries, each bound to the same five parameters. It is
            // registered as a future, so nothing runs until one future is enumerated. join fetch
            // is an inner join, so this query returns the profile only if it has a Kit whose
            // RotorType is set. select distinct keeps the fetch joins from returning the same
            // profile more than once.
            var firstProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Adds the rotor type's ReactionVolumes to the kit and rotor type joins; being inner
            // joins, all three must be present for the row to come back.
            var secondProfilequery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                join fetch
                                p.Kit.RotorType.ReactionVolumes
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();


            // Fetches ControlType and Placeholders; a profile lacking either yields no row here,
            // which leaves those associations as they were on the shared instance.
            var thirdProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.ControlType
                                join fetch
                                p.Placeholders
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();


            // Reaches RunSteps through RunProfile along with ControlType and Placeholders, so all
            // four must exist for this query to return the profile.
            var fourthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.ControlType
                                join fetch
                                p.Placeholders
                                Join Fetch
                                p.RunProfile.RunSteps
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Fetches Kit and, through RunProfile, its RunSteps.
            var fifthProfilequery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.RunProfile.RunSteps
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Combines the kit, rotor type and reaction volume joins with RunEvaluationProtocol in
            // one query.
            var sixthProfilequery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                join fetch
                                p.Kit.RotorType.ReactionVolumes
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Fetches RunEvaluationProtocol alone for the key.
            var seventhProfilequery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();


            // Fetches RunProfile and then its RunSteps through explicit joins.
            var eighthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.RunProfile
                                join fetch
                                p.RunProfile.RunSteps
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Fetches Kit together with ControlType.
            var ninthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.ControlType
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Fetches Placeholders together with RunEvaluationProtocol; it is the last future
            // registered before the batch is read.
            var tenthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Placeholders
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                                .Future<AssayProfile>();

            // Enumerating the first future makes NHibernate send the pending futures of this
            // session, where the driver supports batching in one round trip. The other results are
            // never read; their fetches land on the session's one instance of the profile. First
            // throws InvalidOperationException when no profile has this key together with a Kit
            // and RotorType.
            return firstProfileQuery.First();
        }

        /// <summary>
        /// Return the Plugin Key required by the assay profile
        /// </summary>
        /// <returns>returns the Plugin Key required by the assay profile</returns>
        public PluginKey GetPluginKeyForAssayProfileKey(AssayProfileKey assayProfileKey)
        {
            // Same three checks as the methods above, because the query reads the key's name,
            // version parts and mode name.
            if (assayProfileKey == null)
            {
                // A null key is reported without a message.
                throw new ArgumentNullException("assayProfileKey");
            }
            // The mode is checked separately so its absence gets its own resource message.
            if (assayProfileKey.ApplicationMode == null)
            {
                // The parameter name stays the key; only the message differs from the version
                // case.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_ApplicationModeNull);
            }

            // The version's three components are bound below, so it must be present.
            if (assayProfileKey.AssayProfileVersion == null)
            {
                // Uses the version-specific resource message under the key's parameter name.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_AssayProfileVersionNull);
            }
            // Selects only the RequiredAssayPlugin value inside AssayPluginData, without loading
            // the profile. UniqueResult returns it directly, or null when no profile matches the
            // key.
            return Session.CreateQuery(@"select p.AssayPluginData.RequiredAssayPlugin from AssayProfile p where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                            p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                            and p.ApplicationMode.Name = :applicationMode")
                .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                .UniqueResult<PluginKey>();
        }

        /// <summary>
        /// Retrieves assay profile by name, version and mode with control, rotor and placeholder prefetched.
        /// </summary>
        /// <param name="assayProfileKey"></param>
        /// <returns></returns>
        public AssayProfile GetByNameVersionAndModePrefetched(AssayProfileKey assayProfileKey)
        {
            // The key is validated the same way as in the other key-based lookups before any of
            // the twelve queries below is built.
            if (assayProfileKey == null)
            {
                // A null key is rejected before its parts are read.
                throw new ArgumentNullException("assayProfileKey");
            }
            // A missing mode gets the mode-specific resource message under the key's parameter
            // name.
            if (assayProfileKey.ApplicationMode == null)
            {
                // The resource message distinguishes this case from a missing version.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_ApplicationModeNull);
            }

            // The version must be set, because all twelve queries bind its three components.
            if (assayProfileKey.AssayProfileVersion == null)
            {
                // Reported under the key's parameter name with the version-specific message.
                throw new ArgumentNullException("assayProfileKey", TechnicalMessages.AssayProfileRepository_AssayProfileVersionNull);
            }


            // The first of twelve futures with the same five bound parameters. Its inner joins on
            // Kit and Kit.RotorType decide whether the profile is found at all, because only this
            // future's result is read below.
            var firstAssayPrfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Adds ReactionVolumes under the kit's rotor type to the same kit joins.
            var secAssayPrfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                join fetch
                                p.Kit.RotorType.ReactionVolumes
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches ControlType and Placeholders with inner joins for the same key.
            var thirdAssayPrfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                    join fetch
                    p.ControlType
                    join fetch
                    p.Placeholders
                    where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                    p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                    and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();


            // Adds RunProfile.RunSteps to the ControlType and Placeholders joins.
            var fourthAssayPrfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                        join fetch
                        p.ControlType
                        join fetch
                        p.Placeholders
                        Join Fetch
                        p.RunProfile.RunSteps
                        where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                        p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                        and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches Kit together with the run profile's RunSteps.
            var fifthPrfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                        join fetch
                        p.Kit
                        join fetch
                        p.RunProfile.RunSteps
                        where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                        p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                        and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Joins the kit, rotor type and reaction volumes with RunEvaluationProtocol in one
            // query.
            var sixthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.Kit.RotorType
                                join fetch
                                p.Kit.RotorType.ReactionVolumes
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches RunEvaluationProtocol alone.
            var seventhProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches RunProfile and its RunSteps explicitly.
            var eighthPorfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.RunProfile
                                join fetch
                                p.RunProfile.RunSteps
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches Kit and ControlType together.
            var ninthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.ControlType
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches Placeholders and RunEvaluationProtocol together.
            var tenthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Placeholders
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches Kit with RunProfile, a pair the
            // GetByNameVersionAndModeWithRunProfilePrefetched queries do not join together.
            var eleventhProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.Kit
                                join fetch
                                p.RunProfile
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();

            // Fetches ControlType with RunEvaluationProtocol, the last of the twelve futures
            // registered before the batch is read.
            var twelfthProfileQuery = Session.CreateQuery(@"select distinct p from AssayProfile p
                                join fetch
                                p.ControlType
                                join fetch
                                p.RunEvaluationProtocol
                                where p.Name = :assayProfileName and p.Version.MajorVersion = :assayMajorVersion and
                                p.Version.MinorVersion = :assayMinorVersion and p.Version.MaintenanceVersion = :assayMaintVersion 
                                and p.ApplicationMode.Name = :applicationMode")
                            .SetParameter("assayProfileName", assayProfileKey.AssayProfileName)
                            .SetParameter("assayMajorVersion", assayProfileKey.AssayProfileVersion.MajorVersion)
                            .SetParameter("assayMinorVersion", assayProfileKey.AssayProfileVersion.MinorVersion)
                            .SetParameter("assayMaintVersion", assayProfileKey.AssayProfileVersion.MaintenanceVersion)
                            .SetParameter("applicationMode", assayProfileKey.ApplicationMode.Name)
                            .Future<AssayProfile>();
            // Enumerating this future runs the pending batch. First throws
            // InvalidOperationException when no profile with this key has a Kit and RotorType. The
            // other futures' results fill associations on the same instance.
            var assayProfile = firstAssayPrfileQuery.First();
            // AssayPluginData must already be set, because its Id is read here. Session.Get loads
            // the AssayPluginDatabase with that Id from the session or the database, and the
            // property is replaced by it. If no such row exists, Get yields null and the property
            // becomes null.
            assayProfile.AssayPluginData = Session.Get<AssayPluginDatabase>(assayProfile.AssayPluginData.Id);
            // Returns the session's instance, now carrying the associations fetched by the batch
            // and the replaced plugin data.
            return assayProfile;
        }


    }
}
