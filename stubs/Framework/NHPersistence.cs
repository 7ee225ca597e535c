// Stand-in for the company framework's NHibernate layer (Ralsatra.ApplicationFramework.NH.Persistence):
// repository base, unit of work and its factory, join-criteria helper.
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Context;
using NHibernate.Transform;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Logging;

namespace Ralsatra.ApplicationFramework.NH.Persistence
{
	public class RepositoryBase<T, TId> : IRepositoryWithTypedId<T, TId>
	{
		private readonly ISessionFactory sessionFactory;

		public RepositoryBase(ISessionFactory sessionFactory)
		{
			this.sessionFactory = sessionFactory;
		}

		/// <summary>
		/// The session that the factory's current unit of work has bound.
		/// </summary>
		protected ISession Session
		{
			get { return sessionFactory.GetCurrentSession(); }
		}

		public virtual T GetById(TId id)
		{
			return Session.Get<T>(id);
		}

		public virtual void Delete(T entity)
		{
			Session.Delete(entity);
		}

		public virtual IQueryable<T> GetAll()
		{
			return Session.CreateCriteria(typeof(T)).List<T>().AsQueryable();
		}

		public virtual IQueryable<T> GetAllAsLinq()
		{
			return Session.Query<T>();
		}

		public virtual void SaveOrUpdate(T entity)
		{
			Session.SaveOrUpdate(entity);
		}

		public virtual void Update(T entity)
		{
			Session.Update(entity);
		}
	}

	public class SessionLifetimeEventArgs : EventArgs
	{
		public SessionLifetimeEventArgs(ISession session)
		{
			Session = session;
		}

		public ISession Session { get; private set; }
	}

	public interface ISessionLifetimeObserver
	{
		event EventHandler<SessionLifetimeEventArgs> SessionTerminated;
	}

	public interface ISessionOwner
	{
		ISession ManagedSession { get; }
	}

	/// <summary>
	/// Creates units of work on one session factory and reports the end of each unit's session.
	/// </summary>
	public class UnitOfWorkFactory : IUnitOfWorkFactory, ISessionLifetimeObserver
	{
		private readonly ISessionFactory sessionFactory;

		public UnitOfWorkFactory(IRalsatraLoggerFacade loggerFacade, ISessionFactory sessionFactory)
		{
			this.sessionFactory = sessionFactory;
		}

		public event EventHandler<SessionLifetimeEventArgs> SessionTerminated;

		public IUnitOfWork Create()
		{
			return new UnitOfWork(this, sessionFactory.OpenSession());
		}

		private void OnSessionTerminated(ISession session)
		{
			var handler = SessionTerminated;
			if (handler != null)
			{
				handler(this, new SessionLifetimeEventArgs(session));
			}
		}

		/// <summary>
		/// Binds its session as the factory's current session; on dispose unbinds it (the session it
		/// replaced, if any, is bound again), closes it and raises SessionTerminated.
		/// </summary>
		private sealed class UnitOfWork : IUnitOfWork, ISessionOwner
		{
			private readonly UnitOfWorkFactory owner;
			private readonly ISession previousSession;
			private bool disposed;

			public UnitOfWork(UnitOfWorkFactory owner, ISession session)
			{
				this.owner = owner;
				ManagedSession = session;
				if (CurrentSessionContext.HasBind(session.SessionFactory))
				{
					previousSession = session.SessionFactory.GetCurrentSession();
				}

				CurrentSessionContext.Bind(session);
			}

			public ISession ManagedSession { get; private set; }

			public IGenericTransaction StartTransaction()
			{
				return new GenericTransaction(ManagedSession.BeginTransaction());
			}

			public void Dispose()
			{
				if (disposed)
				{
					return;
				}

				disposed = true;
				var factory = ManagedSession.SessionFactory;
				if (CurrentSessionContext.HasBind(factory) && factory.GetCurrentSession() == ManagedSession)
				{
					CurrentSessionContext.Unbind(factory);
					if (previousSession != null && previousSession.IsOpen)
					{
						CurrentSessionContext.Bind(previousSession);
					}
				}

				ManagedSession.Close();
				owner.OnSessionTerminated(ManagedSession);
			}
		}

		private sealed class GenericTransaction : IGenericTransaction
		{
			private readonly ITransaction transaction;

			public GenericTransaction(ITransaction transaction)
			{
				this.transaction = transaction;
			}

			public void Commit()
			{
				transaction.Commit();
			}

			public void Dispose()
			{
				transaction.Dispose();
			}
		}
	}

	/// <summary>
	/// Builds a criteria on <typeparamref name="T"/> that fetch-joins every added path and gives each root once.
	/// </summary>
	public class JoinCriteriaHelper<T> where T : class
	{
		private readonly List<string> paths = new List<string>();

		public JoinCriteriaHelper<T> AddPath(string path)
		{
			paths.Add(path);
			return this;
		}

		public ICriteria CreateExecutableCriteria(ISession session)
		{
			var criteria = session.CreateCriteria<T>();
			foreach (var path in paths)
			{
				// "Kit.RotorType" joins "Kit" too, so that the nested association is reached.
				var dot = -1;
				while ((dot = path.IndexOf('.', dot + 1)) > 0)
				{
					criteria.SetFetchMode(path.Substring(0, dot), FetchMode.Join);
				}

				criteria.SetFetchMode(path, FetchMode.Join);
			}

			return criteria.SetResultTransformer(Transformers.DistinctRootEntity);
		}
	}
}
