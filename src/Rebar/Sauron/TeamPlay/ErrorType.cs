namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Kinds of errors a Team Play request can end with.
	/// </summary>
	public enum ErrorType
	{
		DatabaseUnavailable,
		BadRequest,
		TournamentsNotFound,
		PlayerNotFound,
		PlayerAlreadyExists,
		TeamPlayUnavailable,
		TournamentClosed,
		PlayerAlreadyInTournament,
		TournamentFull,
		ServerError
	}
}
