using System;
using System.Collections;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
	/// <summary>
	/// Fetches save data that the studio's transfer server keeps under a recovery ID (the part of a
	/// recovery link after its prefix). The server answers GET https://{Sauron.HostName}/transfer?id=
	/// with the data as it was saved, or an HTTP error when it has none.
	/// </summary>
	public class GameDataTransfer
	{
		public class Error
		{
			public enum Type
			{
				/// <summary>
				/// The server could not be reached.
				/// </summary>
				NetworkError,
				/// <summary>
				/// The server answered with an error, e.g. no data under the ID.
				/// </summary>
				ServerError
			}

			public Error(Type errorType, string message)
			{
				ErrorType = errorType;
				Message = message;
			}

			public Type ErrorType { get; private set; }

			public string Message { get; private set; }
		}

		public static readonly GameDataTransfer Instance = new GameDataTransfer();

		public static string TransferURL
		{
			get { return "https://" + Rebar.Sauron.Sauron.HostName + "/transfer"; }
		}

		/// <summary>
		/// Calls back on the main thread with the data, or with null and the error.
		/// </summary>
		public void TransferFromServer(string transferID, Action<byte[], Error> callback)
		{
			ThreadingUtil.Instance.RunLater(Download(transferID, callback));
		}

		private IEnumerator Download(string transferID, Action<byte[], Error> callback)
		{
			WWW request = new WWW(TransferURL + "?id=" + Uri.EscapeDataString(transferID));
			yield return request;
			if (string.IsNullOrEmpty(request.error))
			{
				callback(request.bytes, null);
			}
			else
			{
				// An HTTP status ("404 Not Found") is the server's answer; anything else means it
				// was not reached.
				bool answered = char.IsDigit(request.error[0]);
				callback(null, new Error(answered ? Error.Type.ServerError : Error.Type.NetworkError, request.error));
			}
		}
	}
}
