using Ident.ObjectModel.Experiments;
using Ralsatra.ApplicationFramework.Foundation.Data;

namespace Ident.PersistenceAccess.Repositories
{
    /// <summary>
    /// Repository for <see cref="ExperimentHeader"/>s.
    /// </summary>
    public interface IExperimentHeaderRepository : IRepository<ExperimentHeader>, IRepositoryWithTypedId<ExperimentHeader, int>, IRepository
    {
        /// <summary>
        /// Tries to get an <see cref="ExperimentHeader"/> by its <see cref="Experiment.Name"/>.
        /// </summary>
        /// <param name="experimentName">The name of the desired <see cref="ExperimentHeader"/>.</param>
        /// <returns>The experiment with the desired name or null if not found.</returns>
        ExperimentHeader GetByName(string experimentName);

        /// <summary>
        /// Tries to get path of database containing experiment name.
        /// </summary>
        /// <param name="experimentName">The name of experiment.</param>
        /// <returns>The path of database.</returns>
        string GetByDatabaseByName(string experimentName);

        /// <summary>
        /// Tries to get path of database containing experiment name.
        /// </summary>
        /// <param name="id">The Id of experiment.</param>
        /// <returns>The path of database.</returns>
        string GetByDatabaseById(int id);
    }
}
