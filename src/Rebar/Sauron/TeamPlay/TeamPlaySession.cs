namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// A signed-in session with the studio's Team Play (tournaments and clans) server, which the
	/// objects fetched through it keep.
	/// </summary>
	public class TeamPlaySession
	{
	}

	/// <summary>
	/// Base of the objects that belong to a Team Play session.
	/// </summary>
	public abstract class SessionObject
	{
		protected SessionObject(TeamPlaySession session)
		{
			Session = session;
		}

		public TeamPlaySession Session { get; private set; }
	}
}
