/*
 * Reloads the operator list from the repository on a timer and stores it into the shared
 * StaticData. The constructor rejects null dependencies, and Start must be called for any refresh
 * to happen.
 */
using Talretor.Tablets.Domain.Authorization.Repositories;
using Talretor.Tablets.WebSockets;
using Talretor.Util;
using System.Threading.Tasks;
using System.Timers;

namespace Talretor.Tablets.Task {
	public class OperatorRefreshTask {

    private StaticData StaticData { get; set; }
    private IOperatorRepository Repository { get; set; }

    public OperatorRefreshTask( IOperatorRepository repository, StaticData data ) {
      Guard.AgainstNull(repository, "repository");
      Guard.AgainstNull(data, "data");
      this.Repository = repository;
      this.StaticData = data;
    }

		/// <summary>
		/// Each call creates another timer that is not stored anywhere, so calling Start twice runs
		/// two refresh loops. Elapsed fires on the thread pool, so a slow GetAll can overlap with
		/// the next tick.
		/// </summary>
		public void Start( int interval ) {
			Timer timer = new Timer();
			timer.Elapsed += new ElapsedEventHandler( this.RunTask );
			timer.Interval = interval;
			timer.Enabled = true;
			timer.Start();
		}

		private void RunTask(object o, ElapsedEventArgs e) {
      StaticData.SetOperators(this.Repository.GetAll());
		}
	}
}
