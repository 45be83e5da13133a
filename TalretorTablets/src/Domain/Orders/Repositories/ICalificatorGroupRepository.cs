using Talretor.Tablets.Domain;
using System.Collections.Generic;
namespace Talretor.Tablets.Domain.Orders.Repositories
{
    /// <summary>
    /// Repository of calificator groups
    /// </summary>
    public interface ICalificatorGroupRepository
    {
        /// <summary>
        /// Gets all the calificator available groups in the database.
        /// </summary>
        /// <returns>List of calificator groups</returns>
        IEnumerable<CalificatorGroup> GetAll();
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Inserts a new calificator in the database.
        /// </summary>
        /// <param name="group">Group id of the calificator</param>
        /// <param name="description">Description of the calificator</param>
        void AddCalificator(
            int group,
            string description
        );
        //////////////////////////////////////////////////////////////////////////////
        
    }
}
