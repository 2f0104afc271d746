/*
 * GetAuthorizationToken serializes the authorization data to JSON, posts it through NetworkCaller,
 * and reads a token from the answer body for onSuccess. Failures of the post itself go straight to
 * onFailure.
 */
using System;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Networking
{
	/// <summary>
	/// The calls to the game's account service.
	/// </summary>
	public static class HadesNetworkCaller
	{
		/// <summary>
		/// JsonUtility fills only [Serializable] types, and it matches the token field to the JSON
		/// key of the same name.
		/// </summary>
		[Serializable]
		private sealed class TokenAnswer
		{
			public string token;
		}

		/// <summary>
		/// Exchanges the player's authorization data for an API token (POST auth/token). Missing authorization data
		/// fails like an unreachable server.
		/// </summary>
		public static void GetAuthorizationToken(ApiAuthorizationData authorizationData, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure, bool wasExplicitUserAction)
		{
			if (authorizationData == null)
			{
				onFailure?.Invoke(new NetworkErrorInformation(0, "No authorization data"));
				return;
			}
			Log.Debug(LogGroups.Network, "Requesting an authorization token" + (wasExplicitUserAction ? " for the player" : string.Empty));
			// The anonymous object's property names become the JSON keys as written, such as
			// platformName.
			string json = System.Text.Json.JsonSerializer.Serialize(new
			{
				platformName = authorizationData.PlatformName,
				userId = authorizationData.UserId,
				friendlyName = authorizationData.FriendlyName,
				apiKey = authorizationData.ApiKey,
				sessionTicket = authorizationData.SessionTicket,
				buildNumber = authorizationData.BuildNumber
			});
			NetworkCaller.PostJson("auth/token", json, body =>
			{
				TokenAnswer answer = null;
				try
				{
					// Malformed JSON makes JsonUtility throw ArgumentException. The answer then
					// stays null and is reported below like an answer that holds no token.
					answer = JsonUtility.FromJson<TokenAnswer>(body);
				}
				catch (ArgumentException)
				{
				}
				if (string.IsNullOrEmpty(answer?.token))
				{
					onFailure?.Invoke(new NetworkErrorInformation(200, "The answer holds no token"));
				}
				else
				{
					onSuccess?.Invoke(answer.token);
				}
			}, onFailure);
		}
	}
}
