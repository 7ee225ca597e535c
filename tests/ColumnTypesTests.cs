/*
 * Tests of the custom column types that a plugin entity uses: a list of doubles stored as bytes,
 * the same list stored as comma-separated text, and an XmlDocument. The entity is mapped into a
 * database of its own, whose session factory is built once and shared by every test.
 * StoreAndReload and LoadWithRawColumn flush to the database and clear the session before loading
 * again, so each test reads what the column types wrote. The tests cover round trips, empty and
 * null values, and stored data that cannot be read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	/// <summary>
	/// An entity of a plugin assembly (this one), mapped by PluginMeasurement.hbm.xml.
	/// </summary>
	public class PluginMeasurement
	{
		/// <summary>
		/// The members are virtual so NHibernate can build proxies for the entity.
		/// </summary>
		public virtual int Id { get; set; }

		public virtual IList<double> Readings { get; set; }

		public virtual IList<double> ReadingsText { get; set; }

		public virtual XmlDocument Layout { get; set; }
	}

	[Collection("Program")]
	public class ColumnTypesTests
	{
		private const string PluginDatabase = "ident_plugin_types";
		private static readonly object PluginFactoryLock = new object();
		/// <summary>
		/// The factory is built at most once, and is then shared by every test in this class.
		/// </summary>
		private static ISessionFactory pluginFactory;
		private readonly ProgramFixture program;

		public ColumnTypesTests(ProgramFixture program)
		{
			this.program = program;
		}

		/// <summary>
		/// A database of its own with the plugin's mapping: the tests assembly is a plugin assembly only while
		/// the database and its factory are made, so the production database stays as the fixture made it.
		/// </summary>
		private ISession OpenPluginSession()
		{
			lock (PluginFactoryLock)
			{
				if (pluginFactory == null)
				{
					var pluginManager = (PluginManager)program.Resolve<IPluginManager>();
					pluginManager.Assemblies.Add(typeof(PluginMeasurement).Assembly);
					try
					{
						program.Resolve<IPersistenceInitializationService>().CreateEmptyClonedDatabase(PluginDatabase);
						pluginFactory = program.Resolve<ISessionFactoryProxy>().GetFactory(PluginDatabase);
					}
					finally
					{
						pluginManager.Assemblies.Remove(typeof(PluginMeasurement).Assembly);
					}
				}
			}

			// Each call returns a new session, which the caller disposes.
			return pluginFactory.OpenSession();
		}

		private static PluginMeasurement StoreAndReload(ISession session, PluginMeasurement measurement)
		{
			session.Save(measurement);
			session.Flush();
			// Clear empties the session, so Get reads the row from the database and not the cached
			// instance.
			session.Clear();
			return session.Get<PluginMeasurement>(measurement.Id);
		}

		/// <summary>
		/// Stores a measurement, then overwrites one column with raw SQL and loads the measurement again.
		/// </summary>
		private Exception LoadWithRawColumn(string column, object raw)
		{
			using (var session = OpenPluginSession())
			{
				var measurement = new PluginMeasurement();
				session.Save(measurement);
				session.Flush();
				session.CreateSQLQuery("UPDATE PluginMeasurement SET " + column + " = :raw WHERE Id = :id")
					.SetParameter("raw", raw).SetParameter("id", measurement.Id).ExecuteUpdate();
				session.Clear();
				// Record.Exception returns null when loading succeeds, and otherwise returns the
				// exception that loading threw.
				return Record.Exception(() => session.Get<PluginMeasurement>(measurement.Id));
			}
		}

		[Fact]
		public void ListAndXmlTypesRoundTripTextsLongerThan255Characters()
		{
			using (var session = OpenPluginSession())
			{
				var layout = new XmlDocument();
				layout.LoadXml("<layout rows=\"8\">" + string.Concat(Enumerable.Range(1, 12).Select(i => "<well id=\"A" + i + "\">NTC</well>")) + "</layout>");
				var readingsText = new List<double> { 0.1, -2.75, 1e-12 };
				readingsText.AddRange(Enumerable.Repeat(0.125, 60));
				var loaded = StoreAndReload(session, new PluginMeasurement
				{
					Readings = new List<double> { 1.5, -2, 1e300, double.Epsilon },
					ReadingsText = readingsText,
					Layout = layout
				});

				Assert.Equal(new[] { 1.5, -2, 1e300, double.Epsilon }, loaded.Readings);
				Assert.Equal(readingsText, loaded.ReadingsText);
				Assert.Equal(layout.OuterXml, loaded.Layout.OuterXml);
				// This guards that the document really is longer than 255 characters, which the
				// test name promises.
				Assert.True(layout.OuterXml.Length > 255);
				// A freshly loaded entity is not dirty, but changing one element of a list in
				// place is expected to count as a change.
				Assert.False(session.IsDirty());
				loaded.Readings[0] = 2.5;
				Assert.True(session.IsDirty());
				// 1e-12 is written as "1E-12", and all values are joined by commas with no spaces.
				Assert.Equal("0.1,-2.75,1E-12" + string.Concat(Enumerable.Repeat(",0.125", 60)), session.CreateSQLQuery("SELECT ReadingsText FROM PluginMeasurement WHERE Id = :id")
					.SetParameter("id", loaded.Id).UniqueResult<string>());
			}
		}

		[Fact]
		public void EmptyListsLoadEmptyWhileNullsLoadNullExceptTheListAsText()
		{
			using (var session = OpenPluginSession())
			{
				var empty = StoreAndReload(session, new PluginMeasurement { Readings = new List<double>(), ReadingsText = new List<double>() });
				Assert.Empty(empty.Readings);
				Assert.Empty(empty.ReadingsText);

				var nulls = StoreAndReload(session, new PluginMeasurement());
				Assert.Null(nulls.Readings);
				// A null text list is stored so that it loads back as empty and not as null.
				Assert.Empty(nulls.ReadingsText);
				Assert.Null(nulls.Layout);
				// Even so, the reloaded entity is not expected to be dirty.
				Assert.False(session.IsDirty());
				Assert.Null(session.CreateSQLQuery("SELECT Layout FROM PluginMeasurement WHERE Id = :id").SetParameter("id", nulls.Id).UniqueResult());
			}
		}

		[Fact]
		public void ByteLengthThatIsNotAMultipleOfEightIsRefused()
		{
			// 20 bytes is not a multiple of eight, so the bytes cannot be split into whole
			// doubles.
			var exception = Assert.IsType<RalsatraException>(LoadWithRawColumn("Readings", new byte[20]).GetBaseException());
			Assert.Equal("The stored list of values has an unexpected length.", exception.Message);
		}

		[Fact]
		public void ListTextThatDoesNotParseIsRefused()
		{
			// "x" cannot be parsed as a double, so loading fails with the parser's
			// FormatException.
			Assert.IsType<FormatException>(LoadWithRawColumn("ReadingsText", "1, x").GetBaseException());
		}
	}
}
