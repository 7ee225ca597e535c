/*
 * Integration tests for the assay profile repository against a real database provided by the
 * shared program fixture. Store and NewMode each write their entities in a unit of work and
 * transaction of their own. Read then resolves the repository in a fresh unit of work, so each
 * lookup runs against committed rows. Each test works in a newly made application mode with a
 * unique name, so rows left by other tests never match its queries. AssertLoaded compares a loaded
 * profile with the instance that was stored, and flags skip the parts a given fetch does not load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Enumerations;
using Ident.ObjectModel.Instrument;
using Ident.ObjectModel.Plugin;
using Ident.ObjectModel.Profiles;
using Ident.ObjectModel.Profiles.Assay;
using Ident.PersistenceAccess.Resources;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	[Collection("Program")]
	public class AssayProfileTests
	{
		private readonly ProgramFixture program;

		public AssayProfileTests(ProgramFixture program)
		{
			this.program = program;
		}

		[Fact]
		public void LookupsByKeyReturnTheStoredProfileWithItsPrefetchedParts()
		{
			var mode = NewMode();
			var name = Unique("Assay");
			// Two versions share one name and mode, so the key has to pick 1.2.3 by its version
			// and not just by its name.
			var stored = Store(mode, name, "1.2.3");
			Store(mode, name, "1.2.4");
			var key = Key(name, "1.2.3", mode.Name);

			// Read after the unit of work has ended: only what the lookup loaded can be read.
			AssayProfile profile = Read(r => r.GetByNameVersionAndMode(key));
			AssertLoaded(stored, profile, protocol: true);
			// Store always gives the run profile two run steps.
			Assert.Equal(2, profile.RunProfile.RunSteps.Count);
			// The mode passed here is a new object that carries only the name, so the test expects
			// the lookup to match the mode by its name.
			AssertLoaded(stored, Read(r => r.GetByNameVersionAndMode(name, RalsatraVersion.Parse("1.2.3"), new ApplicationMode { Name = mode.Name })), protocol: true);
			// This lookup is not expected to load the run evaluation protocol, so the protocol
			// check is skipped.
			AssertLoaded(stored, Read(r => r.GetByNameVersionAndModeWithRotorTypeAndReactionVolumesPrefetched(key)), protocol: false);
			// The HQL of these two fetches Kit, ControlType, Placeholders, RunEvaluationProtocol and RunProfile; NHibernate 5
			// renders its nested "join fetch p.Kit.RotorType" and "p.RunProfile.RunSteps" as plain joins, loaded lazily.
			profile = Read(r => r.GetByNameVersionAndModeWithRunProfilePrefetched(key));
			AssertLoaded(stored, profile, protocol: true, rotorType: false);
			// The run profile itself is expected to be loaded, even though its run steps are not
			// checked.
			Assert.True(NHibernateUtil.IsInitialized(profile.RunProfile));
			profile = Read(r => r.GetByNameVersionAndModePrefetched(key));
			AssertLoaded(stored, profile, protocol: true, rotorType: false);
			Assert.True(NHibernateUtil.IsInitialized(profile.AssayPluginData));
			// Plugin data and its required plugin are compared by id, because the two objects come
			// from different units of work.
			Assert.Equal(stored.AssayPluginData.RequiredAssayPlugin.Id, profile.AssayPluginData.RequiredAssayPlugin.Id);
			// ToList runs inside Read, so the query is enumerated while the unit of work is still
			// open.
			var byId = Read(r => r.GetByIdList(new[] { stored.Id }).ToList());
			Assert.Equal(new[] { stored.Id }, byId.Select(p => p.Id));
			AssertLoaded(stored, byId[0], protocol: false);
			Assert.True(NHibernateUtil.IsInitialized(byId[0].RunProfile));
		}

		[Fact]
		public void ListsReturnTheModesStoredProfiles()
		{
			var mode = NewMode();
			var first = Store(mode, Unique("Assay"), "1.0.0");
			var second = Store(mode, Unique("Assay"), "1.0.0");
			// This profile is inactive and uses the Algorithm workflow, so it is only in the lists
			// that include inactive profiles.
			var inactiveAlgorithm = Store(mode, Unique("Assay"), "1.0.0", ActivationState.Inactive, WorkflowType.Algorithm);
			// A profile with the same name in another mode must not show up in any of the lists
			// for this mode.
			Store(NewMode(), first.Name, "1.0.0");
			// Ids returns sorted ids, so the expected sets are sorted too, and the comparison
			// ignores the order the query returns.
			var both = new[] { first.Id, second.Id }.OrderBy(id => id);
			var three = new[] { first.Id, second.Id, inactiveAlgorithm.Id }.OrderBy(id => id);

			Assert.Equal(first.Id, Read(r => r.GetByNameVersionAndMode(Key(first.Name, "1.0.0", mode.Name))).Id);
			var all = Read(r => r.GetAllActiveAssayProfiles(mode));
			Assert.Equal(both, Ids(all));
			AssertLoaded(first, all.Single(p => p.Id == first.Id), protocol: true);
			// The requested parameter sets belong to second and to the inactive profile, so only
			// second is returned; the inactive one is still left out.
			var byParameterSet = Read(r => r.GetAllActiveAssayProfiles(mode, new[] { second.RunEvaluationProtocol.Name, inactiveAlgorithm.RunEvaluationProtocol.Name }));
			Assert.Equal(new[] { second.Id }, Ids(byParameterSet));
			var metadata = Read(r => r.GetAllActiveAssayProfilesMetadata(mode));
			Assert.Equal(both, Ids(metadata));
			// The metadata query is expected to load the kit's rotor type as well.
			Assert.Equal(first.Kit.RotorType.Name, metadata.Single(p => p.Id == first.Id).Kit.RotorType.Name);
			Assert.Equal(both, Ids(Read(r => r.GetAllActiveAssayProfilesByApplicationMode(mode))));
			all = Read(r => r.GetAllAssayProfiles(mode));
			Assert.Equal(three, Ids(all));
			AssertLoaded(second, all.Single(p => p.Id == second.Id), protocol: true);
			// This query takes no mode, so profiles from every mode appear and the test picks out
			// first by its id.
			var withKits = Read(r => r.GetAllAssayProfilesWithAllowedKitMaterialNumbers());
			Assert.Equal(first.Kit.MaterialNumber, withKits.Single(p => p.Id == first.Id).Kit.MaterialNumber);
			var withSampleProfiles = Read(r => r.GetAllAssayProfilesWithSampleProfiles(mode));
			Assert.Equal(three, Ids(withSampleProfiles));
			// First is used rather than Single, so the test does not require each profile to
			// appear only once in this result.
			AssertLoaded(first, withSampleProfiles.First(p => p.Id == first.Id), protocol: false, rotorType: false);
			// The inactive Algorithm profile is left out, which leaves the two active Manual ones.
			Assert.Equal(both, Ids(Read(r => r.GetAllManualAssayProfiles(mode))));
		}

		[Fact]
		public void NamesAndActiveVersionComeFromTheStoredProfiles()
		{
			var mode = NewMode();
			var name = Unique("Assay");
			var other = Unique("Assay");
			// The name has an inactive 1.0.0 and an active 2.1.0, so the active version lookup has
			// to pass over the inactive row.
			Store(mode, name, "1.0.0", ActivationState.Inactive);
			Store(mode, name, "2.1.0");
			Store(mode, other, "1.0.0");
			var theirs = Store(NewMode(), Unique("Assay"), "1.0.0");

			// The name stored in two versions is still expected to appear only once among the
			// names.
			Assert.Equal(new[] { name, other }.OrderBy(n => n), Read(r => r.GetAllAssayProfileNames(mode)).OrderBy(n => n));
			Assert.Equal("2.1.0.0", Read(r => r.GetActiveAssayProfileVersion(name, mode)).ToString());
			// That profile belongs to another mode, so looking it up in this mode gives null.
			Assert.Null(Read(r => r.GetActiveAssayProfileVersion(theirs.Name, mode)));
		}

		[Fact]
		public void PluginKeysAreThoseTheProfilesRequire()
		{
			var mode = NewMode();
			var name = Unique("Assay");
			// One profile expires tomorrow, one has no expiration date and one expired yesterday.
			var current = Store(mode, name, "1.0.0", expiration: DateTime.UtcNow.AddDays(1));
			var noExpiry = Store(mode, name, "1.1.0");
			var expired = Store(mode, name, "0.9.0", expiration: DateTime.UtcNow.AddDays(-1));

			var key = Read(r => r.GetPluginKeyForAssayProfileKey(Key(name, "1.1.0", mode.Name)));
			Assert.Equal(noExpiry.AssayPluginData.RequiredAssayPlugin.PublicToken, key.PublicToken);
			// The stored instance and the key loaded in another unit of work are expected to
			// compare as equal.
			Assert.Equal(noExpiry.AssayPluginData.RequiredAssayPlugin, key);
			// This member is a property, so it is read inside the unit of work like the other
			// lookups.
			var required = Read(r => r.GetAllPluginKeysRequiredByNotExpiredAssayProfiles);
			Assert.Contains(current.AssayPluginData.RequiredAssayPlugin, required);
			// A profile with no expiration date counts as not expired.
			Assert.Contains(noExpiry.AssayPluginData.RequiredAssayPlugin, required);
			Assert.DoesNotContain(expired.AssayPluginData.RequiredAssayPlugin, required);
		}

		[Fact]
		public void ArgumentChecksThrow()
		{
			// Each key leaves out one required part: noMode has no application mode and noVersion
			// has no version.
			var noMode = new AssayProfileKey { AssayProfileName = "x", AssayProfileVersion = RalsatraVersion.Parse("1.0.0") };
			var noVersion = new AssayProfileKey { AssayProfileName = "x", ApplicationMode = new ApplicationMode { Name = "x" } };
			using (program.UnitOfWork())
			{
				var repository = program.Resolve<IAssayProfileRepository>();
				Assert.Equal("assayProfileVersion", Assert.Throws<ArgumentNullException>(() => repository.GetByNameVersionAndMode("x", null, noVersion.ApplicationMode)).ParamName);
				Assert.Equal("assayProfileMode", Assert.Throws<ArgumentNullException>(() => repository.GetByNameVersionAndMode("x", noMode.AssayProfileVersion, null)).ParamName);
				Assert.Equal("assayProfileKey", Assert.Throws<ArgumentNullException>(() => repository.GetByNameVersionAndModeWithRotorTypeAndReactionVolumesPrefetched(null)).ParamName);
				Assert.Equal("assayIdList", Assert.Throws<ArgumentNullException>(() => repository.GetByIdList(null)).ParamName);
				var keyed = new Func<AssayProfileKey, object>[]
				{
					key => repository.GetByNameVersionAndModeWithRunProfilePrefetched(key),
					key => repository.GetPluginKeyForAssayProfileKey(key),
					key => repository.GetByNameVersionAndModePrefetched(key)
				};
				foreach (var lookup in keyed)
				{
					Assert.Equal("assayProfileKey", Assert.Throws<ArgumentNullException>(() => lookup(null)).ParamName);
					// StartsWith is used because ArgumentNullException appends the parameter name
					// to its Message.
					Assert.StartsWith(TechnicalMessages.AssayProfileRepository_ApplicationModeNull, Assert.Throws<ArgumentNullException>(() => lookup(noMode)).Message);
					Assert.StartsWith(TechnicalMessages.AssayProfileRepository_AssayProfileVersionNull, Assert.Throws<ArgumentNullException>(() => lookup(noVersion)).Message);
				}
			}
		}

		/// <summary>
		/// The unit of work is disposed before the result is returned, so callers can only read
		/// what the query loaded.
		/// </summary>
		private T Read<T>(Func<IAssayProfileRepository, T> query)
		{
			using (program.UnitOfWork())
			{
				return query(program.Resolve<IAssayProfileRepository>());
			}
		}

		private static void AssertLoaded(AssayProfile stored, AssayProfile profile, bool protocol, bool rotorType = true)
		{
			Assert.Equal(stored.Id, profile.Id);
			Assert.Equal(stored.Name, profile.Name);
			// Versions are compared as text, the same form the version tests above use.
			Assert.Equal(stored.Version.ToString(), profile.Version.ToString());
			Assert.Equal(stored.ApplicationMode.Name, profile.ApplicationMode.Name);
			Assert.Equal(stored.Kit.MaterialNumber, profile.Kit.MaterialNumber);
			Assert.Equal(stored.ControlType.Name, profile.ControlType.Name);
			// Placeholders are sorted before the comparison, so the order they load in does not
			// matter.
			Assert.Equal(new[] { "S1", "S2" }, profile.Placeholders.Select(p => p.Name).OrderBy(n => n));
			if (rotorType)
			{
				// These are the two reaction volumes that Store always gives each rotor type.
				Assert.Equal(new[] { 25.0, 50.0 }, profile.Kit.RotorType.ReactionVolumes.Select(v => v.Volume).OrderBy(v => v));
			}

			if (protocol)
			{
				Assert.Equal(stored.RunEvaluationProtocol.Name, profile.RunEvaluationProtocol.Name);
			}
		}

		private static IEnumerable<int> Ids(IEnumerable<AssayProfile> profiles)
		{
			// The ids are sorted and put into a list, so one result can be compared with the
			// expected sets.
			return profiles.Select(p => p.Id).OrderBy(id => id).ToList();
		}

		private static string Unique(string prefix)
		{
			// The "N" format gives 32 hex digits with no hyphens, so each call returns a different
			// name.
			return prefix + Guid.NewGuid().ToString("N");
		}

		private static AssayProfileKey Key(string name, string version, string modeName)
		{
			// The mode holds only its name, and the repository lookups use it as the key's mode.
			return new AssayProfileKey { AssayProfileName = name, AssayProfileVersion = RalsatraVersion.Parse(version), ApplicationMode = new ApplicationMode { Name = modeName } };
		}

		private ApplicationMode NewMode()
		{
			var mode = new ApplicationMode { Name = Unique("Mode") };
			Save(mode);
			return mode;
		}

		private AssayProfile Store(ApplicationMode mode, string name, string version, ActivationState state = ActivationState.Active,
			WorkflowType workflow = WorkflowType.Manual, DateTime? expiration = null)
		{
			// The suffix makes the names of the kit, rotor, control type, parameter set and plugin
			// unique for each stored profile.
			var suffix = Guid.NewGuid().ToString("N");
			var profile = new AssayProfile
			{
				Name = name,
				Version = RalsatraVersion.Parse(version),
				ApplicationMode = mode,
				ActivationState = state,
				WorkflowType = workflow,
				ExpirationDate = expiration,
				Kit = new Kit { MaterialNumber = "Kit" + suffix, RotorType = new RotorType { Name = "Rotor" + suffix, ReactionVolumes = { new ReactionVolume { Volume = 25 }, new ReactionVolume { Volume = 50 } } } },
				ControlType = new AssayControlType { Name = "Control" + suffix },
				Placeholders = { new Placeholder { Name = "S1" }, new Placeholder { Name = "S2" } },
				RunEvaluationProtocol = new RunEvaluationProtocol { Name = "Set" + suffix },
				RunProfile = new RunProfile { RunSteps = { new RunStep(), new RunStep() } },
				AssayPluginData = new AssayPluginDatabase { RequiredAssayPlugin = new PluginKey { PluginName = "Plugin" + suffix, PublicToken = "Token" + suffix } }
			};
			// The entities are saved in this order, so each one is saved after the entities it
			// refers to.
			Save(profile.Kit.RotorType, profile.Kit, profile.ControlType, profile.RunEvaluationProtocol, profile.RunProfile,
				profile.AssayPluginData.RequiredAssayPlugin, profile.AssayPluginData, profile);
			return profile;
		}

		private void Save(params object[] entities)
		{
			// Each call commits in a transaction of its own, so the rows are visible to the units
			// of work that Read opens later.
			using (program.UnitOfWork())
			{
				var session = program.Resolve<ISessionFactory>().GetCurrentSession();
				using (var transaction = session.BeginTransaction())
				{
					foreach (var entity in entities)
					{
						session.Save(entity);
					}

					transaction.Commit();
				}
			}
		}
	}
}
