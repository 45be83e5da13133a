using Talretor.Tablets.Domain;
using System.Collections.Generic;
namespace Talretor.Tablets.Domain.Authorization.Repositories
{
    /// <summary>
    /// Repository of operators
    /// </summary>
    public interface IOperatorRepository
    {
        /// <summary>
        /// Gets all the operators in the database.
        /// </summary>
        /// <returns>List of operators</returns>
        IEnumerable<Operator> GetAll();
        //////////////////////////////////////////////////////////////////////////////

    }
}
