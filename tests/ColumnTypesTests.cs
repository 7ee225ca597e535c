using System;
using System.Collections.Generic;
using System.Xml;
using Ident.Infrastructure.Interfaces;
using Ident.Infrastructure.Services;
using Ident.ObjectModel.DataTypes;
using Ident.ObjectModel.Enumerations;
using Ident.PersistenceAccess.Example;
using Ident.PersistenceAccess.Mapping.DataTypes;
using Ident.PersistenceAccess.Tests.Harness;
using NHibernate;
using NHibernate.Type;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	/// <summary>
	/// An entity of a plugin assembly (this one), mapped by PluginMeasurement.hbm.xml.
	/// </summary>
	public class PluginMeasurement
	{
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

			return pluginFactory.OpenSession();
		}

		private static PluginMeasurement StoreAndReload(ISession session, PluginMeasurement measurement)
		{
			session.Save(measurement);
			session.Flush();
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
				return Record.Exception(() => session.Get<PluginMeasurement>(measurement.Id));
			}
		}

		public static TheoryData<IType, object, string> EnumValues()
		{
			return new TheoryData<IType, object, string>
			{
				{ new ActivationStateType(), ActivationState.Active, "Active" },
				{ new WorkflowTypeType(), WorkflowType.Algorithm, "Algorithm" },
				{ new WorklistSourceType(), WorklistSource.ProcessControl, "ProcessControl" }
			};
		}

		[Theory]
		[MemberData(nameof(EnumValues))]
		public void EnumStringTypesWriteTheNameAndReadTheValueBack(IType type, object value, string name)
		{
			using (program.UnitOfWork())
			{
				var row = (object[])program.Resolve<ISessionFactory>().GetCurrentSession()
					.CreateSQLQuery("SELECT :value AS Value, :value AS Name")
					.AddScalar("Value", type).AddScalar("Name", NHibernateUtil.String)
					.SetParameter("value", value, type).UniqueResult();
				Assert.Equal(value, row[0]);
				Assert.Equal(name, row[1]);
			}
		}

		[Fact]
		public void ListAndXmlTypesRoundTrip()
		{
			using (var session = OpenPluginSession())
			{
				var layout = new XmlDocument();
				layout.LoadXml("<layout rows=\"8\"><well id=\"A1\">NTC</well></layout>");
				var loaded = StoreAndReload(session, new PluginMeasurement
				{
					Readings = new List<double> { 1.5, -2, 1e300, double.Epsilon },
					ReadingsText = new List<double> { 0.1, -2.75, 1e-12 },
					Layout = layout
				});

				Assert.Equal(new[] { 1.5, -2, 1e300, double.Epsilon }, loaded.Readings);
				Assert.Equal(new[] { 0.1, -2.75, 1e-12 }, loaded.ReadingsText);
				Assert.Equal(layout.OuterXml, loaded.Layout.OuterXml);
				Assert.Equal("0.1,-2.75,1E-12", session.CreateSQLQuery("SELECT ReadingsText FROM PluginMeasurement WHERE Id = :id")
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
				Assert.Empty(nulls.ReadingsText);
				Assert.Null(nulls.Layout);
				Assert.Null(session.CreateSQLQuery("SELECT Layout FROM PluginMeasurement WHERE Id = :id").SetParameter("id", nulls.Id).UniqueResult());
			}
		}

		[Fact]
		public void ByteLengthThatIsNotAMultipleOfEightIsRefused()
		{
			var exception = Assert.IsType<RalsatraException>(LoadWithRawColumn("Readings", new byte[20]).GetBaseException());
			Assert.Equal("The stored list of values has an unexpected length.", exception.Message);
		}

		[Fact]
		public void ListTextThatDoesNotParseIsRefused()
		{
			Assert.IsType<FormatException>(LoadWithRawColumn("ReadingsText", "1, x").GetBaseException());
		}
	}
}
