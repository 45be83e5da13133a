/*
 * Reads every row of dbo.Operadores through a SQLServerConnection and turns the result into
 * Operator objects with MasterMapper. Both come in through the constructor, which passes each to
 * Guard.AgainstNull before storing it.
 */
using Talretor.SQLServer.Database;
using Talretor.Tablets.Domain;
using Talretor.Tablets.Domain.Authorization.Repositories;
using Talretor.Tablets.Domain.Mappers;
using Talretor.Util;
using System.Collections.Generic;
namespace Talretor.Tablets.Database.Domain.Authorization
{
    ///<inheritdoc cref="IOperatorRepository"/>
    public class SQLServerOperatorRepository : IOperatorRepository
    {
        private SQLServerConnection Connection { get; set; }
        private MasterMapper Mapper { get; set; }
        //////////////////////////////////////////////////////////////////////////////
    
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection" type="SqlConnection">Sql connection</param>
        /// <param name="mapper" cref="MasterMapper">Mapper</param>
        public SQLServerOperatorRepository(SQLServerConnection connection, MasterMapper mapper)
        {
            Guard.AgainstNull(connection, "connection");
            Guard.AgainstNull(mapper, "mapper");

            Connection  = connection;
            Mapper      = mapper;
        }

        /// <summary>
        /// The AS aliases give each column the name handed on to MapOperators, and rows are sorted
        /// by Codigo.
        /// </summary>
        private const string GetAllQuery = @"
            SELECT 
                Codigo AS Id,
                Nombre AS Name,
                ClaveWeb AS WebPassword,
                Activo AS Active,
                IdGrupo AS GroupId
            FROM dbo.Operadores
            ORDER BY Codigo";
        /// <summary>
        /// Gets all the operators in the database.
        /// </summary>
        /// <returns>List of operators</returns>
        public IEnumerable<Operator> GetAll()
        {
            // Runs the fixed query with no parameters and passes the raw result straight to the
            // mapper; there is no WHERE clause, so rows whose Activo marks them inactive are
            // returned too.
            return Mapper.MapOperators(Connection.Read(GetAllQuery));
        }
    }
}
