using Ident.Infrastructure.Interfaces;
using Ident.PersistenceAccess.Tests.Harness;
using Xunit;

namespace Ident.PersistenceAccess.Tests
{
	[Collection("Program")]
	public class StartupTests
	{
		private readonly ProgramFixture program;

		public StartupTests(ProgramFixture program)
		{
			this.program = program;
		}

		[Fact]
		public void InitializeReachesTheProductionDatabase()
		{
			using (program.UnitOfWork())
			{
				var version = program.Resolve<IApplicationVersionRepository>().GetApplicationVersion().ApplicationNewVersion;
				Assert.Equal("3.2.1.0", version.ToString());
			}
		}
	}
}
