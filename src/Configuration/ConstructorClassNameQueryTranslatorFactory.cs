using System.Collections.Generic;
using NHibernate;
using NHibernate.Engine;
using NHibernate.Engine.Query;
using NHibernate.Hql;
using NHibernate.Hql.Ast.ANTLR;
using NHibernate.Hql.Ast.ANTLR.Tree;
using NHibernate.Linq;

namespace Ident.PersistenceAccess.Configuration
{
	/// <summary>
	/// NHibernate's HQL translator that also takes the class of a "select new" by its full name: NHibernate 5
	/// parses "new A.B.C(...)" but generates SQL only for a one-word class name, so the name's parts are joined
	/// into one word first. The class is then found through the mappings' imports.
	/// </summary>
	public class ConstructorClassNameQueryTranslatorFactory : IQueryTranslatorFactory
	{
		private readonly ASTQueryTranslatorFactory translatorFactory = new ASTQueryTranslatorFactory();

		public IQueryTranslator[] CreateQueryTranslators(IQueryExpression queryExpression, string collectionRole, bool shallow, IDictionary<string, IFilter> filters, ISessionFactoryImplementor factory)
		{
			var expression = queryExpression is NhLinqExpression ? queryExpression : new JoinedClassNames(queryExpression);
			return translatorFactory.CreateQueryTranslators(expression, collectionRole, shallow, filters, factory);
		}

		private static void JoinClassNames(IASTNode node)
		{
			if (node.Type == HqlParser.CONSTRUCTOR && node.GetChild(0).Type == HqlParser.DOT)
			{
				var className = node.GetChild(0);
				className.Text = FullName(className);
				className.Type = HqlParser.IDENT;
				className.ClearChildren();
			}

			for (var i = 0; i < node.ChildCount; i++)
			{
				JoinClassNames(node.GetChild(i));
			}
		}

		private static string FullName(IASTNode name)
		{
			return name.Type == HqlParser.DOT ? FullName(name.GetChild(0)) + "." + FullName(name.GetChild(1)) : name.Text;
		}

		/// <summary>
		/// The HQL expression as it is, whose parsed tree has the class names of its constructors joined.
		/// </summary>
		private sealed class JoinedClassNames : IQueryExpression
		{
			private readonly IQueryExpression hql;

			public JoinedClassNames(IQueryExpression hql)
			{
				this.hql = hql;
			}

			public string Key
			{
				get { return hql.Key; }
			}

			public System.Type Type
			{
				get { return hql.Type; }
			}

			public IList<NamedParameterDescriptor> ParameterDescriptors
			{
				get { return hql.ParameterDescriptors; }
			}

			public IASTNode Translate(ISessionFactoryImplementor factory, bool filter)
			{
				var tree = hql.Translate(factory, filter);
				JoinClassNames(tree);
				return tree;
			}
		}
	}
}
