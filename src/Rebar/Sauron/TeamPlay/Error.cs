/*
 * Describes a Team Play client failure as an ErrorType, with optional detail text from the server
 * and an optional exception. Callers can give the type alone, pair it with detail text or an
 * exception, or pass only the server's detail string. When only the detail string is given, it is
 * matched against known messages to choose the type.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
	// Summary:
	//     Represents errors experienced by Team Play client.
	public class Error
	{
		/// <summary>
		/// Detail and Exception stay null with this constructor.
		/// </summary>
		public Error (ErrorType type)
		{
			Type = type;
		}

		public Error (ErrorType type, string detail)
		{
			Type = type;
			Detail = detail;
		}

		/// <summary>
		/// Tests the detail against known server messages in order, mixing exact matches and
		/// prefixes, and the first hit sets the type; for example "League not found: 7" hits the
		/// prefix test and becomes TournamentsNotFound. Text matching none, including a message in
		/// different letter case, falls to ServerError. Detail must not be null, because StartsWith
		/// is called on it once the first exact checks fail.
		/// </summary>
		public Error (string detail)
		{
			Detail = detail;
			if (detail == "Database unavailable") {
				Type = ErrorType.DatabaseUnavailable;
			} else if (detail == "Data was truncated or malformed during processing") {
				Type = ErrorType.BadRequest;
			} else if (detail.StartsWith ("Error parsing request:")) {
				Type = ErrorType.BadRequest;
			} else if (detail.StartsWith ("Missing/error attributes:")) {
				Type = ErrorType.BadRequest;
			} else if (detail.StartsWith ("Missing attributes:")) {
				Type = ErrorType.BadRequest;
			} else if (detail == "No response set") {
				Type = ErrorType.BadRequest;
			} else if (detail == "Tournaments not found") {
				Type = ErrorType.TournamentsNotFound;
			} else if (detail == "Tournament not found") {
				Type = ErrorType.TournamentsNotFound;
			} else if (detail == "Tournament not found during lookup") {
				Type = ErrorType.TournamentsNotFound;
			} else if (detail.StartsWith ("Unexpected error processing request:")) {
				Type = ErrorType.BadRequest;
			} else if (detail == "Invalid playerKey") {
				Type = ErrorType.BadRequest;
			} else if (detail == "Player not found") {
				Type = ErrorType.PlayerNotFound;
			} else if (detail == "Player already exists") {
				Type = ErrorType.PlayerAlreadyExists;
			} else if (detail.StartsWith ("Missing player attributes:")) {
				Type = ErrorType.BadRequest;
			} else if (detail == "Team Play unavailable") {
				Type = ErrorType.TeamPlayUnavailable;
			} else if (detail == "Tournament closed") {
				Type = ErrorType.TournamentClosed;
			} else if (detail == "Player already in tournament") {
				Type = ErrorType.PlayerAlreadyInTournament;
			} else if (detail == "Tournament is full") {
				Type = ErrorType.TournamentFull;
			} else if (detail == "Score not valid") {
				Type = ErrorType.BadRequest;
			} else if (detail == "Multiple active tournaments") {
				Type = ErrorType.BadRequest;
			} else if (detail == "No leagues in tournament") {
				Type = ErrorType.TournamentsNotFound;
			} else if (detail.StartsWith ("League not found:")) {
				Type = ErrorType.TournamentsNotFound;
			} else if (detail == "No clanID could be found") {
				Type = ErrorType.BadRequest;
			} else {
				Type = ErrorType.ServerError;
			}
		}

		public Error (ErrorType type, Exception exception)
		{
			Type = type;
			Exception = exception;
		}

		// Summary:
		//     Gets the type of error.
		public ErrorType Type { get; private set; }
		
		// Summary:
		//     Underlying exception experienced by Team Play client.
		public Exception Exception { get; private set; }
		
		// Summary:
		//     Details supplied by the server.
		public string Detail { get; private set; }
		
		/// <summary>
		/// A null Exception or Detail shows as empty text in the formatted output.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[Error: Type={0}, Exception={1}, Detail={2}]", Type, Exception, Detail);
		}
	}

}
