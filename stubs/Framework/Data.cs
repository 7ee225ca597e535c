// Stand-in for the company framework's data-access contracts (Ralsatra.ApplicationFramework.Foundation.Data):
// only the members that the persistence library calls.
using System;
using System.Globalization;
using System.Linq;

namespace Ralsatra.ApplicationFramework.Foundation.Data
{
	public interface IRepository
	{
	}

	public interface IRepositoryWithTypedId<T, TId>
	{
		T GetById(TId id);

		void Delete(T entity);

		IQueryable<T> GetAll();

		IQueryable<T> GetAllAsLinq();

		void SaveOrUpdate(T entity);

		void Update(T entity);
	}

	public interface IRepository<T> : IRepositoryWithTypedId<T, int>
	{
	}

	public interface IGenericTransaction : IDisposable
	{
		void Commit();
	}

	public interface IUnitOfWork : IDisposable
	{
		IGenericTransaction StartTransaction();
	}

	public interface IUnitOfWorkFactory
	{
		IUnitOfWork Create();
	}

	/// <summary>
	/// A version "major.minor.maintenance[.build]"; persisted as a component.
	/// </summary>
	public class RalsatraVersion
	{
		public virtual int MajorVersion { get; set; }

		public virtual int MinorVersion { get; set; }

		public virtual int MaintenanceVersion { get; set; }

		public virtual int BuildVersion { get; set; }

		public static RalsatraVersion Parse(string version)
		{
			var parts = version.Split('.').Select(part => int.Parse(part, CultureInfo.InvariantCulture)).ToArray();
			return new RalsatraVersion
			{
				MajorVersion = parts[0],
				MinorVersion = parts[1],
				MaintenanceVersion = parts[2],
				BuildVersion = parts.Length == 4 ? parts[3] : 0
			};
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, MaintenanceVersion, BuildVersion);
		}
	}
}
