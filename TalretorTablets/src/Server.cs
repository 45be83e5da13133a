/*
 * Holds the registry of live WebSocket connections keyed by connection id, shared by the router,
 * ping task and stock refresh task. Add, remove and get go straight to the concurrent dictionary;
 * the two iterating methods lock it while walking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Talretor.Tablets.Domain;
using Talretor.Tablets.WebSockets;

namespace Talretor.Tablets
{
	public class Server
	{
		ConcurrentDictionary<Guid, Connection> _connections;
		
		public Server()
		{
			_connections = new ConcurrentDictionary<Guid, Connection>();
		}

		public void AddConnection(Connection connection)
		{
			// TryAdd ignores a duplicate id, so the first connection registered under an id is
			// kept.
			_connections.TryAdd(connection.Id, connection);
		}

		public Connection RemoveConnection(Guid id)
		{
			
			Connection connection;
			// Returns null when no connection has this id.
			_connections.TryRemove(id, out connection);
			return connection;
		}

		public Connection GetConnection(Guid id)
		{
			Connection connection;
			_connections.TryGetValue(id, out connection);
			return connection;
		}
		
		/// <summary>
		/// Returns true at once if another accepted connection of the same type has the same IP.
		/// Otherwise it counts the distinct IPs of the other accepted connections of that type and
		/// allows login below maxPda; e.g. maxPda 3 with IPs A and B accepted lets a third IP in
		/// but not a fourth.
		/// </summary>
		public bool CanLogInConnection(Connection connection, int maxPda )
		{
			HashSet<String> ipsCount = new HashSet<String>();
			lock (_connections)
			{
				foreach(KeyValuePair<Guid, Connection> entry in _connections)
				{
					if (!entry.Value.Id.Equals(connection.Id) && entry.Value.Type == connection.Type && entry.Value.Accepted)
					{
						if (entry.Value.Ip.Equals(connection.Ip) )
						{
							return true;
						}
						ipsCount.Add(entry.Value.Ip);		
					}
				}
			}

			return ipsCount.Count < maxPda;
		}
		
		public void ForEachConnection(Action<Connection> func)
		{
			lock (_connections)
			{
				foreach(KeyValuePair<Guid, Connection> entry in _connections)
				{
					func(entry.Value);
				}
			}
		}
	}
}
