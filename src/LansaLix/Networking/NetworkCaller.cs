using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace LansaLix.Networking
{
	/// <summary>
	/// Calls to the game's server. The server's address is the setting GAME_SERVER_URL (for instance a server on
	/// this machine); with no setting there is no server and every call fails with a network error. Callbacks run
	/// on the main thread, from a coroutine on the GlobalMonoBehavior.
	/// </summary>
	public static class NetworkCaller
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private static string ServerUrl
		{
			get { return Environment.GetEnvironmentVariable("GAME_SERVER_URL"); }
		}

		/// <summary>
		/// Whether the server holds a message for the player that has not been shown. Messages are fetched with
		/// the player's other data, which this game does not request, so there is never one.
		/// </summary>
		public static bool HasNewPlayerMessage()
		{
			return false;
		}

		/// <summary>
		/// Posts a JSON body to path on the server; onSuccess gets the answer's body.
		/// </summary>
		public static void PostJson(string path, string json, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure)
		{
			string serverUrl = ServerUrl;
			if (string.IsNullOrEmpty(serverUrl))
			{
				onFailure?.Invoke(new NetworkErrorInformation(0, "No server is set (GAME_SERVER_URL)"));
				return;
			}
			Task<(int status, string body, string error)> request = SendAsync(serverUrl.TrimEnd('/') + "/" + path.TrimStart('/'), json);
			GlobalMonoBehavior.Inst.StartCoroutine(Answer(request, onSuccess, onFailure));
		}

		private static async Task<(int status, string body, string error)> SendAsync(string url, string json)
		{
			try
			{
				using (StringContent content = new StringContent(json, Encoding.UTF8, "application/json"))
				using (HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false))
				{
					string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					return ((int)response.StatusCode, body, response.IsSuccessStatusCode ? null : body);
				}
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException || ex is InvalidOperationException)
			{
				return (0, null, ex.Message);
			}
		}

		private static IEnumerator Answer(Task<(int status, string body, string error)> request, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure)
		{
			while (!request.IsCompleted)
			{
				yield return null;
			}
			(int status, string body, string error) = request.Result;
			if (error == null)
			{
				onSuccess?.Invoke(body);
			}
			else
			{
				onFailure?.Invoke(new NetworkErrorInformation(status, error));
			}
		}
	}
}
