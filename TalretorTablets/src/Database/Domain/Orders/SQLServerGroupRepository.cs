/*
 * Loads all rows of dbo.TiposPlatos, with their code, description and color, and turns them into
 * Group objects through MasterMapper. The connection and mapper come from the constructor, which
 * passes each to Guard.AgainstNull before storing it, and GetAll takes no parameters and applies
 * no filter.
 */
using Talretor.SQLServer.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Domain.Orders.Repositories;
using Talretor.Util;
using System.Collections.Generic;
namespace Talretor.Tablets.Database.Domain.Orders
{
    ///<inheritdoc cref="IGroupRepository"/>
    public class SQLServerGroupRepository : IGroupRepository
    {
        private SQLServerConnection Connection { get; set; }
        private MasterMapper Mapper { get; set; }
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection" type="SqlConnection">Sql connection</param>
        /// <param name="mapper" cref="MasterMapper">Mapper</param>
        public SQLServerGroupRepository(SQLServerConnection connection, MasterMapper mapper)
        {
            Guard.AgainstNull(connection, "connection");
            Guard.AgainstNull(mapper, "mapper");

            Connection  = connection;
            Mapper      = mapper;
        }
        //////////////////////////////////////////////////////////////////////////////

        private const string GetAllQuery = @"
            SELECT 
                Codigo AS Id,
                Descripcion AS Name,
                Color AS Color
            FROM dbo.TiposPlatos
            ORDER BY Codigo";
        /// <summary>
        /// Gets all the groups in the database.
        /// </summary>
        /// <returns>List of groups</returns>
        public IEnumerable<Group> GetAll()
        {
            // Each call runs the query again, since this class keeps no copy of earlier results,
            // so repeated calls reflect the table as it is at that moment.
            return Mapper.MapGroups(Connection.Read(GetAllQuery));
        }
        //////////////////////////////////////////////////////////////////////////////
    }
}
