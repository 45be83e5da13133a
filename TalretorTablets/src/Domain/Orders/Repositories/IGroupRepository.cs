using Talretor.Tablets.Domain;
using System.Collections.Generic;
namespace Talretor.Tablets.Domain.Orders.Repositories
{
    /// <summary>
    /// Repository of groups
    /// </summary>
    public interface IGroupRepository
    {
        /// <summary>
        /// Gets all the groups in the database.
        /// </summary>
        /// <returns>List of groups</returns>
        IEnumerable<Group> GetAll();
        //////////////////////////////////////////////////////////////////////////////

    }
}
