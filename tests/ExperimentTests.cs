/*
 * Tests an experiment repository proxy that routes each experiment to production or to one of two
 * archive databases, chosen by the archive service's name and id maps. xUnit creates a new
 * instance per test, so the constructor runs for every test. It creates the archives once per run,
 * snapshots the archive service's names, maps and the query-size limit, and saves an application
 * mode of the same unique name into each database. Dispose puts the snapshot back. Store writes
 * experiments through the proxy, and Names strips the unique suffix so assay results can be
 * compared by tag and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Experiments;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Repositories;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	/// <summary>
	/// The experiment repository proxy over production and two archive databases; each test has its own
	/// application mode (in all three databases), so the assay queries see only its own assays.
	/// </summary>
	[Collection("Program")]
	public class ExperimentTests : IDisposable
	{
		private const string A = "ident_archive_a";
		private const string B = "ident_archive_b";
		/// <summary>
		/// Static, so the two archive databases are cloned only once per process even though each
		/// test builds a new instance.
		/// </summary>
		private static bool archivesCreated;

		private readonly ProgramFixture program;
		private readonly ArchiveDatabaseService archives;
		private readonly SystemConstants constants;
		private readonly List<string> previousArchiveNames;
		private readonly Dictionary<string, string> previousByName;
		private readonly Dictionary<int, string> previousById;
		private readonly int previousMaxQuerySize;
		private readonly IExperimentRepositoryProxy proxy;
		/// <summary>
		/// Appended to every experiment and mode name, so queries filtered by mode or name only see
		/// rows of the current test, even though rows stay in the databases.
		/// </summary>
		private readonly string suffix = Guid.NewGuid().ToString("N");
		/// <summary>
		/// Keyed by database, with the empty string for production; each entry is a separate row
		/// saved in that database.
		/// </summary>
		private readonly Dictionary<string, ApplicationMode> modes = new Dictionary<string, ApplicationMode>();

		public ExperimentTests(ProgramFixture program)
		{
			this.program = program;
			if (!archivesCreated)
			{
				program.Resolve<IPersistenceInitializationService>().CreateEmptyClonedDatabase(A);
				program.Resolve<IPersistenceInitializationService>().CreateEmptyClonedDatabase(B);
				archivesCreated = true;
			}

			archives = (ArchiveDatabaseService)program.Resolve<IArchiveDatabaseService>();
			// Copies are taken before the constructor clears or the tests change these shared
			// collections, so Dispose can restore them.
			previousArchiveNames = archives.ArchiveNames.ToList();
			previousByName = archives.DatabaseByExperimentName.ToDictionary(pair => pair.Key, pair => pair.Value);
			previousById = archives.DatabaseByExperimentId.ToDictionary(pair => pair.Key, pair => pair.Value);
			// The proxy now knows exactly the two archives A and B during the test.
			archives.ArchiveNames.Clear();
			archives.ArchiveNames.AddRange(new[] { A, B });
			constants = (SystemConstants)program.Resolve<ISystemConstantsService>();
			previousMaxQuerySize = constants.GetAssaysForApprovalAndArchiveMaxQuerySize;
			proxy = program.Resolve<IExperimentRepositoryProxy>();
			foreach (var db in new[] { string.Empty, A, B })
			{
				modes[db] = new ApplicationMode { Name = "mode-" + suffix };
				var proxyFactory = program.Resolve<ISessionFactoryProxy>();
				// Production is reached through the proxy factory itself, an archive through the
				// factory the proxy returns for that name, so each mode is committed into its own
				// database.
				using (var session = (db == string.Empty ? proxyFactory : proxyFactory.GetFactory(db)).OpenSession())
				using (var transaction = session.BeginTransaction())
				{
					session.Save(modes[db]);
					transaction.Commit();
				}
			}
		}

		public void Dispose()
		{
			archives.ArchiveNames.Clear();
			archives.ArchiveNames.AddRange(previousArchiveNames);
			constants.GetAssaysForApprovalAndArchiveMaxQuerySize = previousMaxQuerySize;
			// Cleared first and refilled from the copies, which also drops the entries Store added
			// during the test.
			archives.DatabaseByExperimentName.Clear();
			archives.DatabaseByExperimentId.Clear();
			foreach (var pair in previousByName)
			{
				archives.DatabaseByExperimentName[pair.Key] = pair.Value;
			}

			foreach (var pair in previousById)
			{
				archives.DatabaseByExperimentId[pair.Key] = pair.Value;
			}
		}

		private static DateTime Day(int day)
		{
			// All run dates fall on noon of one fixed January, so day must lie between 1 and 31
			// and a larger day means a later run date.
			return new DateTime(2030, 1, day, 12, 0, 0);
		}

		/// <summary>
		/// Stores an experiment through the proxy in <paramref name="db"/> (null: production) with one assay
		/// (and one sample) per "Status/ReleaseStatus" entry of <paramref name="assays"/>.
		/// </summary>
		private Experiment Store(string db, string tag, int day, string assays, ArchivalStatus archivalStatus = ArchivalStatus.NotArchived)
		{
			// The mode comes from the same database the experiment is stored in; a null db uses
			// the production mode.
			var experiment = new Experiment { Name = tag + "-" + suffix, RunDate = Day(day), ApplicationMode = modes[db ?? string.Empty], ArchivalStatus = archivalStatus };
			// "Finished/Released,Running/Unreleased" gives two assays; an empty string gives none,
			// because empty entries are removed.
			foreach (var spec in assays.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(spec => spec.Split('/')))
			{
				// Enum.Parse throws on any name that is not a member, so each entry must read
				// Status/ReleaseStatus with valid names.
				var assay = new Assay { Experiment = experiment, Status = Enum.Parse<AssayStatus>(spec[0]), ReleaseStatus = Enum.Parse<AssayReleaseStatus>(spec[1]) };
				assay.Samples.Add(new Sample { Assay = assay, Name = "sample" });
				experiment.Assays.Add(assay);
			}

			if (db != null)
			{
				// The name is mapped before the save, because the id that the second map needs
				// only exists once the save has assigned it.
				archives.DatabaseByExperimentName[experiment.Name] = db;
			}

			InTransaction(() => proxy.SaveOrUpdate(experiment));
			if (db != null)
			{
				archives.DatabaseByExperimentId[experiment.Id] = db;
			}

			return experiment;
		}

		private void InTransaction(Action action)
		{
			// Commit runs only after the action returns without an exception.
			using (var unitOfWork = program.UnitOfWork())
			using (var transaction = unitOfWork.StartTransaction())
			{
				action();
				transaction.Commit();
			}
		}

		private T Read<T>(Func<T> read)
		{
			// A unit of work without a transaction, for reads only.
			using (program.UnitOfWork())
			{
				return read();
			}
		}

		private static string[] Names(IEnumerable<AssayTO> assays)
		{
			// Keeps the text before the first '-', so "p3-<suffix>" becomes "p3"; tags passed
			// through here must contain no hyphen.
			return assays.Select(assay => assay.ExperimentName.Split('-')[0]).ToArray();
		}

		[Theory]
		[InlineData(null)]
		[InlineData(A)]
		public void LookupsReachTheDatabaseTheServiceNames(string db)
		{
			// A null db stores in production, A in the first archive.
			var stored = Store(db, "lookup", 1, "Finished/Released");
			var assayId = stored.Assays.Single().Id;
			Experiment prefetched;
			Assay assay;
			using (program.UnitOfWork())
			{
				Assert.Equal(stored.Id, proxy.GetByName(stored.Name).Id);
				prefetched = proxy.GetByNamePrefetched(stored.Name);
				Assert.Equal(stored.Id, proxy.GetByNameIgnoreCase(stored.Name.ToUpperInvariant()).Id);
				Assert.Equal(stored.Name, proxy.GetById(stored.Id).Name);
				Assert.Equal(stored.Id, proxy.GetByAssay(new AssayTO { AssayId = assayId, ExperimentName = stored.Name }).Id);
				Assert.Equal(AssayReleaseStatus.Released, proxy.GetAssayReleaseStatus(assayId, stored.Name));
				assay = proxy.GetAssayWithSamplesPrefetchedByAssayId(stored.Name, assayId);
			}

			// Loaded with the experiment and the assay, before their session closed.
			Assert.Equal(assayId, prefetched.Assays.Single().Id);
			Assert.Equal("sample", assay.Samples.Single().Name);

			// Named elsewhere, the experiment is looked up in that other database and not found.
			archives.DatabaseByExperimentName[stored.Name] = db == A ? B : A;
			using (program.UnitOfWork())
			{
				Assert.Null(proxy.GetByName(stored.Name));
				Assert.Null(proxy.GetAssayReleaseStatus(assayId, stored.Name));
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData(A)]
		public void UpdateAndDeleteWriteToTheDatabaseTheServiceNames(string db)
		{
			var stored = Store(db, "write", 1, "Finished/Released");
			var loaded = Read(() => proxy.GetByName(stored.Name));
			loaded.RunDate = Day(9);
			InTransaction(() => proxy.Update(loaded));
			Assert.Equal(Day(9), Read(() => proxy.GetByName(stored.Name)).RunDate);

			// The experiment is loaded in its own unit of work and deleted in another, as a
			// detached instance.
			InTransaction(() => proxy.Delete(Read(() => proxy.GetByName(stored.Name))));
			Assert.Null(Read(() => proxy.GetByName(stored.Name)));
		}

		[Fact]
		public void GetAllQueriesTheArchivesOnlyWhenAsked()
		{
			var names = new[] { Store(null, "all", 1, string.Empty), Store(A, "all-a", 1, string.Empty), Store(B, "all-b", 1, string.Empty) }.Select(e => e.Name).ToArray();
			using (program.UnitOfWork())
			{
				// Intersect keeps the order of names and drops experiments from other tests, so
				// equality means all three were returned.
				Assert.Equal(names, names.Intersect(proxy.GetAll(true).Select(e => e.Name)));
				Assert.Equal(names, names.Intersect(proxy.GetAllAsLinq(true).Select(e => e.Name)));
				// Without the flag only the production experiment is returned.
				Assert.Equal(names.Take(1), names.Intersect(proxy.GetAll().Select(e => e.Name)));
				Assert.Equal(names.Take(1), names.Intersect(proxy.GetAllAsLinq().Select(e => e.Name)));
			}
		}

		[Fact]
		public void FullExperimentAndAssayIdLookupsReadProduction()
		{
			var stored = Store(null, "full", 1, "Finished/Released,Running/Unreleased");
			var archived = Store(A, "full-a", 1, "Finished/Released");
			Experiment full;
			using (program.UnitOfWork())
			{
				full = proxy.GetFullExperimentByName(stored.Name);
				Assert.Equal(stored.Name, proxy.GetByAssayId(stored.Assays.First().Id).Name);
				// The full lookup finds nothing for an experiment that is only held in an archive.
				Assert.Null(proxy.GetFullExperimentByName(archived.Name));
			}

			// Assays and samples were loaded with the experiment, before its session closed.
			Assert.Equal(new[] { "sample", "sample" }, full.Assays.SelectMany(assay => assay.Samples).Select(sample => sample.Name));
		}

		[Fact]
		public void SaveOrUpdateSamplesStoresInProduction()
		{
			var stored = Store(null, "samples", 1, "Finished/Released");
			var assayId = stored.Assays.Single().Id;
			var assay = Read(() => proxy.GetAssayWithSamplesPrefetchedByAssayId(stored.Name, assayId));
			assay.Samples.Single().Name = "renamed";
			// One existing, renamed sample and one new sample, saved in a single call.
			var samples = new List<Sample> { assay.Samples.Single(), new Sample { Assay = assay, Name = "added" } };
			InTransaction(() => proxy.SaveOrUpdateSamples(samples));

			var names = Read(() => proxy.GetAssayWithSamplesPrefetchedByAssayId(stored.Name, assayId)).Samples.Select(sample => sample.Name);
			// Sorted, so the check does not depend on the order in which samples come back.
			Assert.Equal(new[] { "added", "renamed" }, names.OrderBy(name => name));
		}

		[Fact]
		public void GetByAssayStatusPrefetchedFindsExperimentsWithAnAssayInThatStatus()
		{
			var running = Store(null, "running", 1, "Running/Unreleased,Finished/Released");
			Store(null, "finished", 1, "Finished/Released");
			Store(A, "running-a", 1, "Running/Unreleased");
			IList<Experiment> found;
			using (program.UnitOfWork())
			{
				// The production mode limits the result to this test, and the archive experiment
				// is excluded.
				found = proxy.GetByAssayStatusPrefetched(AssayStatus.Running, modes[string.Empty]);
			}

			Assert.Equal(running.Name, found.Single().Name);
			// The experiment comes back with both of its assays, not only the running one.
			Assert.Equal(2, found.Single().Assays.Count);
		}

		/// <summary>
		/// The cases are: no assays; a released and an unreleased assay; a release in protocol edit
		/// cycle.
		/// </summary>
		[Theory]
		[InlineData("", true, true)]
		[InlineData("Finished/Released,Finished/Unreleased", true, false)]
		[InlineData("Finished/Released,ProtocolEditCycle/Released", false, false)]
		public void ArchivingNeedsNoProtocolEditCycleAndExportingAlsoReleasedAssays(string assays, bool canBeArchived, bool canBeExported)
		{
			var stored = Store(null, "rules", 1, assays);
			using (program.UnitOfWork())
			{
				Assert.Equal(canBeArchived, proxy.CanBeArchived(stored.Id));
				Assert.Equal(canBeExported, proxy.CanBeExported(stored.Name));
			}
		}

		[Fact]
		public void NonArchivedExperimentsLeaveArchivedAndUnknownOnesOut()
		{
			var open = Store(null, "open", 1, string.Empty);
			var archived = Store(null, "archived", 1, string.Empty, ArchivalStatus.Archived);
			var inArchive = Store(A, "in-archive", 1, string.Empty);
			using (program.UnitOfWork())
			{
				var names = proxy.GetNonArchivedExperiments().Select(e => e.Name).ToList();
				Assert.Contains(open.Name, names);
				Assert.DoesNotContain(archived.Name, names);
				Assert.DoesNotContain(inArchive.Name, names);
				Assert.False(proxy.CanBeExported(inArchive.Name));
				// No experiment has id -1, and the expected answer is false.
				Assert.False(proxy.CanBeArchived(-1));
			}
		}

		[Fact]
		public void AssaysAreChosenByReleaseStatusIntervalModeAndFilter()
		{
			Store(null, "released", 2, "Finished/Released");
			Store(null, "unreleased", 3, "Finished/Unreleased,Running/Unreleased");
			Store(null, "late", 20, "Finished/Released");
			bool restricted;
			using (program.UnitOfWork())
			{
				var mode = modes[string.Empty];
				// "late" falls on day 20, outside days 1 to 10, and "unreleased" has no released
				// assay.
				Assert.Equal(new[] { "released" }, Names(proxy.GetReleasedAssaysByDateInterval(Day(1), Day(10), mode, out restricted)));
				// One experiment with two unreleased assays yields two entries.
				Assert.Equal(new[] { "unreleased", "unreleased" }, Names(proxy.GetUnreleasedAssaysByDateInterval(Day(1), Day(10), mode, out restricted)));
				// A mode that was never saved and whose name no experiment uses gives an empty
				// result.
				Assert.Empty(proxy.GetReleasedAssaysByDateInterval(Day(1), Day(10), new ApplicationMode { Name = "other-" + suffix }, out restricted));
				var filter = new AssayAdvancedFilterTO { StartDate = Day(1), EndDate = Day(25) };
				// Ordered by run date: days 2, 3, 3 and 20.
				Assert.Equal(new[] { "released", "unreleased", "unreleased", "late" }, Names(proxy.GetAssaysByAdvancedFilter(filter, mode, out restricted)));
				Assert.False(restricted);
			}
		}

		[Fact]
		public void AssaysOfAllDatabasesAreMergedByRunDateAndCut()
		{
			// With a limit of 4, the six assays on days 1 to 6 merged by run date are cut to a1,
			// b2, p3 and b4.
			constants.GetAssaysForApprovalAndArchiveMaxQuerySize = 4;
			// The cast gives the tuple's first element the type string, so null can be used.
			foreach (var (db, tag, day) in new[] { ((string)null, "p3", 3), (null, "p6", 6), (A, "a1", 1), (A, "a5", 5), (B, "b2", 2), (B, "b4", 4) })
			{
				Store(db, tag, day, "Finished/Released");
			}

			bool restricted;
			var filter = new AssayAdvancedFilterTO { StartDate = Day(1), EndDate = Day(10) };
			using (program.UnitOfWork())
			{
				var mode = modes[string.Empty];
				Assert.Equal(new[] { "a1", "b2", "p3", "b4" }, Names(proxy.GetReleasedAssaysByDateInterval(Day(1), Day(10), mode, true, out restricted)));
				// Each database holds only two matching assays, below the limit, so the flag stays
				// false even though the merged list was cut.
				Assert.False(restricted);
				Assert.Equal(new[] { "a1", "b2", "p3", "b4" }, Names(proxy.GetAssaysByAdvancedFilter(filter, mode, true, out restricted)));
				// Without archives only the two production experiments, p3 and p6, remain.
				Assert.Equal(new[] { "p3", "p6" }, Names(proxy.GetReleasedAssaysByDateInterval(Day(1), Day(10), mode, false, out restricted)));
				Assert.Equal(new[] { "p3", "p6" }, Names(proxy.GetAssaysByAdvancedFilter(filter, mode, false, out restricted)));
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData(A)]
		public void RestrictionFlagComesFromAnyDatabaseThatCutItsResult(string db)
		{
			// A limit of 2 cuts the three assays of "many" in its own database, so that database
			// sets the flag, and the later "one" is left out of the merged result.
			constants.GetAssaysForApprovalAndArchiveMaxQuerySize = 2;
			Store(db, "many", 1, "Finished/Released,Finished/Released,Finished/Released");
			// "one" goes to an archive other than the one holding "many": A when "many" is in
			// production, B when it is in A.
			Store(db == A ? B : A, "one", 2, "Finished/Released");
			bool released, filtered;
			using (program.UnitOfWork())
			{
				var mode = modes[string.Empty];
				Assert.Equal(new[] { "many", "many" }, Names(proxy.GetReleasedAssaysByDateInterval(Day(1), Day(10), mode, true, out released)));
				Assert.Equal(2, proxy.GetAssaysByAdvancedFilter(new AssayAdvancedFilterTO { StartDate = Day(1), EndDate = Day(10) }, mode, true, out filtered).Count);
			}

			Assert.True(released);
			Assert.True(filtered);
		}

		[Fact]
		public void ExperimentHeadersNameTheDatabaseHoldingTheExperiment()
		{
			var stored = Store(null, "header", 1, string.Empty);
			var headers = program.Resolve<IExperimentHeaderRepository>();
			InTransaction(() =>
			{
				var header = headers.GetByName(stored.Name);
				// An experiment stored in production starts with no database path.
				Assert.Null(header.DatabasePath);
				header.DatabasePath = A;
				headers.Update(header);
			});

			using (program.UnitOfWork())
			{
				Assert.Equal(stored.Id, headers.GetByName(stored.Name).Id);
				Assert.Equal(A, headers.GetByDatabaseByName(stored.Name));
				Assert.Equal(A, headers.GetByDatabaseById(stored.Id));
				// An unknown name gives null rather than an exception.
				Assert.Null(headers.GetByDatabaseByName("unknown-" + suffix));
			}
		}
	}
}
