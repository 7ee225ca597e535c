using System;
using System.Collections.Generic;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Experiments;
using NHibernate;
using Ralsatra.ApplicationFramework.NH.Persistence;

namespace Ident.PersistenceAccess.Repositories
{
	/// <summary>
	/// Experiments, their assays and samples in one database, on that database's session factory.
	/// </summary>
	public class ExperimentRepository : RepositoryBase<Experiment, int>, IExperimentRepository
	{
		private readonly IObjectLockService objectLockService;
		private readonly ISystemConstantsService systemConstantsService;

		public ExperimentRepository(ISessionFactory sessionFactory, IObjectLockService objectLockService, ISystemConstantsService systemConstantsService)
			: base(sessionFactory)
		{
			this.objectLockService = objectLockService;
			this.systemConstantsService = systemConstantsService;
		}

		public Experiment GetByName(string experimentName) { throw new NotSupportedException(); }

		public Experiment GetByNamePrefetched(string experimentName) { throw new NotSupportedException(); }

		public Experiment GetByNameIgnoreCase(string experimentName) { throw new NotSupportedException(); }

		public Experiment GetByAssayId(int assayId) { throw new NotSupportedException(); }

		public Experiment GetByAssay(AssayTO assayTo) { throw new NotSupportedException(); }

		public Experiment GetFullExperimentByName(string experimentName) { throw new NotSupportedException(); }

		public AssayReleaseStatus? GetAssayReleaseStatus(int assayId, string experimentName) { throw new NotSupportedException(); }

		public IList<AssayTO> GetReleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted) { throw new NotSupportedException(); }

		public IList<AssayTO> GetUnreleasedAssaysByDateInterval(DateTime startDate, DateTime endDate, ApplicationMode applicationMode, out bool wasRestricted) { throw new NotSupportedException(); }

		public IList<AssayTO> GetAssaysByAdvancedFilter(AssayAdvancedFilterTO advancedFilter, ApplicationMode applicationMode, out bool wasRestricted) { throw new NotSupportedException(); }

		public Assay GetAssayWithSamplesPrefetchedByAssayId(string experimentName, int assayId) { throw new NotSupportedException(); }

		public void SaveOrUpdateSamples(IList<Sample> samples) { throw new NotSupportedException(); }

		public IEnumerable<Experiment> GetNonArchivedExperiments() { throw new NotSupportedException(); }

		public bool CanBeArchived(int id) { throw new NotSupportedException(); }

		public bool CanBeExported(string experimentName) { throw new NotSupportedException(); }

		public IList<Experiment> GetByAssayStatusPrefetched(AssayStatus assayStatus, ApplicationMode applicationMode) { throw new NotSupportedException(); }
	}
}
