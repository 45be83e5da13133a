/*
 * Reads calificator groups joined with their calificators and inserts new calificators into
 * dbo.Calificadores, using a SQLServerConnection and MasterMapper given to the constructor. GetAll
 * returns one flat row per group and calificator pair, which MapCalificatorGroups turns into
 * CalificatorGroup objects. AddCalificator works out the new code and position inside the INSERT,
 * so callers pass only the group id and description.
 */
using Talretor.SQLServer.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Tablets.Domain.Orders.Repositories;
using Talretor.Util;
using System.Collections.Generic;
namespace Talretor.Tablets.Database.Domain.Orders
{
    ///<inheritdoc cref="ICalificatorGroupRepository"/>
    public class SQLServerCalificatorGroupRepository : ICalificatorGroupRepository
    {
        private SQLServerConnection Connection { get; set; }
        private MasterMapper Mapper { get; set; }
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection" type="SqlConnection">Sql connection</param>
        /// <param name="mapper" cref="MasterMapper">Mapper</param>
        public SQLServerCalificatorGroupRepository(SQLServerConnection connection, MasterMapper mapper)
        {
            Guard.AgainstNull(connection, "connection");
            Guard.AgainstNull(mapper, "mapper");



            Connection = connection;
            Mapper   = mapper;
        }
        //////////////////////////////////////////////////////////////////////////////

        private const string GetAllQuery = @"
            SELECT 
                g.Id AS GroupId,
                g.Descripcion AS GroupDescription,
                g.VerTodos AS GroupAll,
                c.Codigo AS CalificatorId,
                c.Descripcion AS CalificatorDescription
            FROM dbo.CalificadorGrupo AS g
            LEFT JOIN dbo.Calificadores AS c 
                ON c.Grupo_Id = g.Id
            ORDER BY 
                g.Orden,
                g.Descripcion,
                g.Id,
                c.Orden,
                c.Descripcion";
        /// <summary>
        /// Gets all the calificator available groups in the database.
        /// </summary>
        /// <returns>List of calificator groups</returns>
        public IEnumerable<CalificatorGroup> GetAll()
        {
            return Mapper.MapCalificatorGroups(Connection.Read(GetAllQuery));
        }
        //////////////////////////////////////////////////////////////////////////////

        private const string AddCalificatorQuery = @"
            INSERT INTO dbo.Calificadores(
                Codigo,
                Descripcion,
                Grupo_Id,
                Orden
            )
            VALUES(
                COALESCE((SELECT MAX(CAST(Codigo AS int)) FROM dbo.Calificadores), 0)+1,
                @Description,
                @GroupId,
                COALESCE((SELECT MAX(Orden) FROM dbo.Calificadores WHERE Grupo_Id = @GroupId), 0)+1
            )";
        /// <summary>
        /// Inserts a new calificator in the database.
        /// </summary>
        /// <param name="groupId">Group id of the calificator</param>
        /// <param name="description">Description of the calificator</param>
        public void AddCalificator(int groupId, string description)
        {
            // These names correspond to @GroupId and @Description in AddCalificatorQuery.
            var parameters = new SQLServerParameters();
            parameters.AddParameter("GroupId", groupId);
            parameters.AddParameter("Description", description);

            // Nothing is returned, so callers must call GetAll again to see the new calificator
            // and its generated code.
            Connection.Execute(AddCalificatorQuery, parameters);
        }
        //////////////////////////////////////////////////////////////////////////////
    }
}
