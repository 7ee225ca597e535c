/*
 * Integration tests for the audit trail repository, which stores entries in the database and
 * writes the default language line to the logger. LogAs and Query set the session controller's
 * user for the duration of a call and restore it in a finally block. Create sets the application
 * id service to a per-test Guid while the factory builds the repository, and then restores it.
 * Every test logs under a fresh Guid and filters on it, so entries from other tests or earlier
 * runs in the shared database are kept out of its results. Message texts carry a per-instance
 * suffix, so each entry can be found by its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.Infrastructure.TransferObjects;
using Ident.ObjectModel.AuditTrail;
using Ident.ObjectModel.Experiments;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Factories;
using Ident.PersistenceAccess.Resources;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using NHibernate.Criterion;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	[Collection("Program")]
	public class AuditTrailTests
	{
		/// <summary>
		/// One shared Random supplies experiment ids, times and message ids, so different tests are
		/// unlikely to collide.
		/// </summary>
		private static readonly Random Random = new Random();
		private readonly ProgramFixture program;
		private readonly SessionController sessionController;
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own suffix.
		/// </summary>
		private readonly string suffix = Guid.NewGuid().ToString("N");

		public AuditTrailTests(ProgramFixture program)
		{
			this.program = program;
			// The cast to the concrete controller is needed to set the current user.
			sessionController = (SessionController)program.Resolve<ISessionController>();
		}

		[Fact]
		public void EveryLogOverloadStoresTheEntryAndWritesTheDefaultLanguageLine()
		{
			var application = Guid.NewGuid();
			var experiment = new Experiment { Id = Random.Next(1, int.MaxValue), Name = "Exp" + suffix };
			var ctx = AuditTrailContext.SessionManagement;
			var admin = AuditTrailContext.RUNUserAdministration;
			// Each row pairs one Log overload with the user, context, experiment and signature
			// flag that the stored entry should have. Overloads that take no user name use the
			// session user, which is "session" here.
			var logged = new List<(Action<IAuditTrailRepository, RalsatraMessage> Log, string User, AuditTrailContext Context, Experiment Experiment, bool Signature)>
			{
				((r, m) => r.LogUserChanges("given", m), "given", admin, null, false),
				((r, m) => r.LogSessionChanges("given", m), "given", ctx, null, false),
				((r, m) => r.Log(admin, m), "session", admin, null, false),
				((r, m) => r.Log(ctx, m, experiment), "session", ctx, experiment, false),
				((r, m) => r.Log(ctx, m, experiment, true), "session", ctx, experiment, true),
				((r, m) => r.Log(ctx, m, true), "session", ctx, null, true),
				((r, m) => r.Log(ctx, m, experiment.Id, experiment.Name, true), "session", ctx, experiment, true),
				((r, m) => r.Log("given", ctx, m), "given", ctx, null, false),
				((r, m) => r.Log("given", ctx, m, experiment), "given", ctx, experiment, false),
				((r, m) => r.Log("given", ctx, m, experiment, true), "given", ctx, experiment, true),
				((r, m) => r.Log("given", ctx, m, true), "given", ctx, null, true),
				((r, m) => r.Log(new AuditTrailMessage(DateTime.UtcNow, application, ctx, "given", m, experiment)), "given", ctx, experiment, false),
			};

			LogAs("session", application, repository =>
			{
				for (var i = 0; i < logged.Count; i++)
				{
					logged[i].Log(repository, Message(i));
				}
			});

			var stored = Query(application, new AuditTrailFilterTO { IsThisComputerSelected = true });
			// The fixture's logger facade is a ConsoleLogger, which keeps the lines it has
			// written.
			var lines = ((ConsoleLogger)program.Resolve<IRalsatraLoggerFacade>()).Lines;
			Assert.Equal(logged.Count, stored.Count);
			for (var i = 0; i < logged.Count; i++)
			{
				// The archiving-failed template wraps its argument; for example, i = 3 gives
				// "Archiving the experiment 3<suffix> failed.".
				var text = "Archiving the experiment " + i + suffix + " failed.";
				var entry = stored.Single(m => m.MessageInDefaultLanguage == text);
				Assert.Equal(logged[i].User, entry.UserName);
				Assert.Equal(logged[i].Context, entry.Context);
				// An entry logged with no experiment has a null ExperimentId and a null
				// ExperimentName.
				Assert.Equal(logged[i].Experiment == null ? null : (int?)experiment.Id, entry.ExperimentId);
				Assert.Equal(logged[i].Experiment == null ? null : experiment.Name, entry.ExperimentName);
				Assert.Equal(logged[i].Signature, entry.SignatureRelated);
				Assert.Equal(LogMessages.MessageKeys.ExperimentArchivingFailed, entry.MessageKey);
				Assert.Contains("Info Ident: " + text, lines);
			}
		}

		[Fact]
		public void QueriesReturnTheStoredEntries()
		{
			var application = Guid.NewGuid();
			var experimentId = Random.Next(1, int.MaxValue);
			// The start is moved back one second, so an entry stamped at once still falls inside
			// the ranges used below.
			var before = DateTime.UtcNow.AddSeconds(-1);
			LogAs(null, application, repository =>
			{
				repository.Log(new AuditTrailMessage(DateTime.UtcNow, application, AuditTrailContext.SessionManagement, "u" + suffix, 17, "key", "text", experimentId, "Exp" + suffix, true));
				repository.Log("u" + suffix, AuditTrailContext.RUNUserAdministration, Message(1));
			});

			using (program.UnitOfWork())
			{
				var repository = Create(application);
				// The experiment id is random, so exactly one entry is expected to have it.
				var byExperiment = repository.GetAllAuditTrailMessageByExperimentId(experimentId).Single();
				Assert.Equal(new object[] { AuditTrailContext.SessionManagement, "u" + suffix, 17, "key", "text", (int?)experimentId, "Exp" + suffix, true, application },
					new object[] { byExperiment.Context, byExperiment.UserName, byExperiment.MessageId, byExperiment.MessageKey, byExperiment.MessageInDefaultLanguage, byExperiment.ExperimentId, byExperiment.ExperimentName, byExperiment.SignatureRelated, byExperiment.AuditTrailApplicationID.ApplicationId });
				Assert.InRange(byExperiment.TimeStamp, before, DateTime.UtcNow);

				var forExperiment = repository.GetAllAuditTrailMessageForExperimentId(experimentId).Single();
				Assert.Equal(byExperiment.Id, forExperiment.Id);
				Assert.Equal(byExperiment.AuditTrailApplicationID.Id, forExperiment.AuditTrailApplicationID.Id);

				// GetAll returns entries from every test, so only this test's application is kept.
				var all = repository.GetAll().Where(m => m.AuditTrailApplicationID.ApplicationId == application).ToList();
				Assert.Equal(2, all.Count);
				// Only the second entry has no experiment, so it is the only one the date query
				// returns for this application.
				var nonExperiment = repository.GetNonExperimentAuditTrailsByDate(before, DateTime.UtcNow.AddSeconds(1))
					.Where(m => m.AuditTrailApplicationID.ApplicationId == application).Single();
				Assert.Equal(all.Single(m => m.ExperimentId == null).Id, nonExperiment.Id);
				Assert.Equal("Archiving the experiment 1" + suffix + " failed.", nonExperiment.MessageInDefaultLanguage);
				// A range that ends a day before the entries were logged finds none of them.
				Assert.Empty(repository.GetNonExperimentAuditTrailsByDate(before.AddDays(-2), before.AddDays(-1)).Where(m => m.AuditTrailApplicationID.ApplicationId == application));
			}
		}

		[Fact]
		public void WithoutAnActiveSessionTheEntryHasNoUser()
		{
			var application = Guid.NewGuid();
			// LogAs(null) leaves the session without a user, and this overload takes its user from
			// the session.
			LogAs(null, application, repository => repository.Log(AuditTrailContext.SessionManagement, Message(0)));

			Assert.Null(Query(application, new AuditTrailFilterTO { IsThisComputerSelected = true }).Single().UserName);
		}

		[Fact]
		public void AnUnknownWorkstationGetsItsApplicationRowOnce()
		{
			var application = Guid.NewGuid();
			// Two entries in one unit of work and a third in another all share the same unknown
			// application Guid.
			LogAs(null, application, repository =>
			{
				repository.Log("u", AuditTrailContext.SessionManagement, Message(0));
				repository.Log("u", AuditTrailContext.SessionManagement, Message(1));
			});
			LogAs(null, application, repository => repository.Log("u", AuditTrailContext.SessionManagement, Message(2)));

			var stored = Query(application, new AuditTrailFilterTO { IsThisComputerSelected = true });
			Assert.Equal(3, stored.Count);
			// All three entries point to the same application row.
			Assert.Single(stored.Select(m => m.AuditTrailApplicationID.Id).Distinct());
			using (program.UnitOfWork())
			{
				// The criteria query reads the application rows directly, to show that only one
				// was created for the Guid.
				Assert.Single(program.Resolve<ISessionFactory>().GetCurrentSession().CreateCriteria<AuditTrailApplicationID>()
					.Add(Restrictions.Eq("ApplicationId", application)).List<AuditTrailApplicationID>());
			}
		}

		[Theory]
		[InlineData("date", "first")]
		[InlineData("experiment", "first")]
		[InlineData("message", "first")]
		[InlineData("specificUser", "second")]
		[InlineData("thisUser", "first")]
		[InlineData("thisComputer", "first second")]
		[InlineData("signature", "first")]
		[InlineData("context", "second")]
		[InlineData("contextZero", "first second")]
		public void EachFilterConditionAloneSelectsItsEntries(string condition, string expected)
		{
			var application = Guid.NewGuid();
			// The time always ends in 30 seconds, so the ±1 s window of the date case never
			// crosses into another minute or day; the random number of minutes spreads the entries
			// over about 347 days.
			var firstTime = new DateTime(2001, 1, 1, 0, 0, 30).AddMinutes(Random.Next(0, 500000));
			var messageId = Random.Next(1000, int.MaxValue);
			LogAs(null, application, repository =>
			{
				// "first" has a message id of at least 1000, an experiment name but no experiment
				// id, a signature flag and the RUNUserAdministration context; "second", an hour
				// later, has none of these.
				repository.Log(new AuditTrailMessage(firstTime, application, AuditTrailContext.RUNUserAdministration, "first" + suffix, messageId, "k", "first", null, "Exp" + suffix, true));
				repository.Log(new AuditTrailMessage(firstTime.AddHours(1), application, AuditTrailContext.SessionManagement, "second" + suffix, 0, "k", "second", null, null, false));
			});

			var filter = new AuditTrailFilterTO();
			switch (condition)
			{
				case "date":
					// The date range covers only the day of the first entry, and the time window
					// covers only two seconds around it.
					filter.DateFrom = filter.DateTo = firstTime.Date;
					filter.TimeFrom = firstTime.AddSeconds(-1);
					filter.TimeTo = firstTime.AddSeconds(1);
					break;
				case "experiment":
					filter.IsAllExperimentSelected = false;
					filter.ExperimentName = "Exp" + suffix;
					break;
				case "message":
					filter.IsAllMessageIdSelected = false;
					filter.MessageId = messageId;
					break;
				case "specificUser":
					filter.IsSpecificUserSelected = true;
					filter.UserName = "second" + suffix;
					break;
				case "thisUser":
					filter.IsThisUsersSelected = true;
					break;
				case "thisComputer":
					filter.IsThisComputerSelected = true;
					break;
				case "signature":
					filter.IsAllSignedActionsSelected = false;
					break;
				default:
					// contextZero selects None instead of SessionManagement, and the test expects
					// that to keep both entries.
					filter.ContextInformation.Add(new AuditTrailContextItem { Context = condition == "context" ? AuditTrailContext.SessionManagement : AuditTrailContext.None, IsContextSelected = true });
					filter.ContextInformation.Add(new AuditTrailContextItem { Context = AuditTrailContext.RUNUserAdministration, IsContextSelected = false });
					break;
			}

			// Every case runs with "first" as the session user, which the thisUser case relies on;
			// filters that do not select this computer can return other tests' entries, so the
			// results are narrowed to this application.
			var texts = Query(application, filter, "first" + suffix).Where(m => m.AuditTrailApplicationID.ApplicationId == application)
				.Select(m => m.MessageInDefaultLanguage).OrderBy(t => t);
			// The expected text lists the messages in sorted order, separated by spaces, to match
			// the sorted texts.
			Assert.Equal(expected.Split(' '), texts);
		}

		[Theory]
		[InlineData(3, false)]
		[InlineData(2, true)]
		public void TheFilterResultIsRestrictedOnlyPastTheLimit(int limit, bool restricted)
		{
			var application = Guid.NewGuid();
			LogAs(null, application, repository =>
			{
				for (var i = 0; i < 3; i++)
				{
					repository.Log("u", AuditTrailContext.SessionManagement, Message(i));
				}
			});

			// The limit lives on the shared constants service, so the old value is restored in the
			// finally block for the tests that follow.
			var constants = (SystemConstants)program.Resolve<ISystemConstantsService>();
			var previous = constants.AuditTrailByFilterMaxQuerySize;
			constants.AuditTrailByFilterMaxQuerySize = limit;
			try
			{
				using (program.UnitOfWork())
				{
					bool wasRestricted;
					var found = Create(application).GetAuditTrailsByFilter(new AuditTrailFilterTO { IsThisComputerSelected = true }, out wasRestricted);
					Assert.Equal(restricted, wasRestricted);
					// Three entries against a limit of 3 are returned in full and not restricted;
					// against a limit of 2, two come back and the result is flagged as restricted.
					Assert.Equal(limit, found.Count());
				}
			}
			finally
			{
				constants.AuditTrailByFilterMaxQuerySize = previous;
			}
		}

		private RalsatraMessage Message(int i)
		{
			return new RalsatraMessage(LogMessages.MessageKeys.ExperimentArchivingFailed, i + suffix);
		}

		private IAuditTrailRepository Create(Guid application)
		{
			// The factory reads the application id from this service, so it is set to the test's
			// Guid only while the repository is created.
			var ids = (ApplicationIdService)program.Resolve<IApplicationIdService>();
			var previous = ids.ApplicationId;
			ids.ApplicationId = application;
			try
			{
				return program.Resolve<IAuditTrailRepositoryFactory>().CreateRepository(program.Resolve<ISessionFactory>(), sessionController,
					ids, program.Resolve<IRalsatraLoggerFacade>(), program.Resolve<ISystemConstantsService>());
			}
			finally
			{
				ids.ApplicationId = previous;
			}
		}

		private void LogAs(string user, Guid application, Action<IAuditTrailRepository> log)
		{
			var previous = sessionController.User;
			// A null user leaves the session without a user.
			sessionController.User = user == null ? null : new User { UserName = user };
			try
			{
				using (var unitOfWork = program.UnitOfWork())
				using (var transaction = unitOfWork.StartTransaction())
				{
					log(Create(application));
					// The entries are committed before the unit of work ends, so Query can read
					// them from another unit of work.
					transaction.Commit();
				}
			}
			finally
			{
				sessionController.User = previous;
			}
		}

		private List<AuditTrailMessage> Query(Guid application, AuditTrailFilterTO filter, string user = null)
		{
			var previous = sessionController.User;
			sessionController.User = user == null ? null : new User { UserName = user };
			try
			{
				using (program.UnitOfWork())
				{
					bool wasRestricted;
					var found = Create(application).GetAuditTrailsByFilter(filter, out wasRestricted).ToList();
					// Every caller uses a filter whose result stays under the limit, so a
					// restricted result counts as a failure here.
					Assert.False(wasRestricted);
					return found;
				}
			}
			finally
			{
				sessionController.User = previous;
			}
		}
	}
}
