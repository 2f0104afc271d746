/*
 * Caches one authorization token and merges concurrent requests into a single network fetch.
 * GetAuthorizationToken answers from the cache when a token exists and the analytics authorization
 * data is the same object used for the last fetch; otherwise it fetches. Callers arriving during a
 * fetch are queued, and when it ends each one receives the same token or error. Exceptions thrown
 * by callbacks are collected and logged, so one failing callback does not stop the rest.
 */
using System;
using System.Collections.Generic;

using LansaLix;
using LansaLix.Logging;
using LansaLix.Networking;

public static class TitanAuthorization
{
	static string cachedAuthorizationToken = null;
	static bool isRequestInFlight = false;
	/// <summary>
	/// Compared by reference, so a new authorization data object forces a refetch even if its
	/// contents are equal.
	/// </summary>
	static ApiAuthorizationData previousApiAuthData = null;
	/// <summary>
	/// Callbacks of callers that arrived during a fetch; the first caller's callbacks are held by
	/// the fetch's closures instead.
	/// </summary>
	static List<(Action<string> onSuccess, Action<NetworkErrorInformation> onFailure)> queuedRequests = new();

	public static bool IsAuthorizationTokenPending
	{
		get
		{
			// True until a token has been fetched once, and during any fetch.
			return String.IsNullOrEmpty(cachedAuthorizationToken) || isRequestInFlight;
		}
	}

	static void FetchAuthorizationToken(bool wasExplicitUserAction, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure)
	{
		if (isRequestInFlight)
		{
			queuedRequests.Add((onSuccess, onFailure));
			return;
		}

		isRequestInFlight = true;
		// The authorization data is recorded when the request starts, so the cache check compares
		// against the data the request used.
		HadesNetworkCaller.GetAuthorizationToken(previousApiAuthData = AnalyticsManager.ApiAuthorizationData, (token) => 
		{
			Log.Debug(LogGroups.Network, $"FetchAuthorizationToken finished successfully");
			cachedAuthorizationToken = token;

			// The queue is taken and the flag reset before any callback runs, so a callback that
			// fetches again starts a new request instead of joining this one.
			var pendingRequests = queuedRequests;
			queuedRequests = new();
			isRequestInFlight = false;

			using var _ = GenericPools.GetList(out List<Exception> exceptions);

			try
			{
				onSuccess.Invoke(token);
			}
			catch (Exception exception)
			{
				exceptions.Add(exception);
			}
			foreach (var (onSuccess, _) in pendingRequests)
			{
				try
				{
					onSuccess.Invoke(token);
				}
				catch (Exception exception)
				{
					exceptions.Add(exception);
				}
			}

			// Only the taken queue is cleared here; requests added by callbacks stay in the new one.
			pendingRequests.Clear();

			// One exception is logged as is; several are wrapped in an AggregateException for a
			// single log entry.
			switch (exceptions.Count)
			{
				case 0:
					break;
				case 1:
					Log.Error(LogGroups.Network, $"Exception caught in {nameof(FetchAuthorizationToken)}: {exceptions[0]}");
					break;
				default:
					Log.Error(LogGroups.Network, $"Exceptions caught in {nameof(FetchAuthorizationToken)}: {new AggregateException($"Exceptions from {nameof(FetchAuthorizationToken)}", exceptions)}");
					break;
			}
		}, (error) => 
		{
			// The failure path does not touch cachedAuthorizationToken, so a token from an earlier
			// fetch stays cached.
			Log.Debug(LogGroups.Network, $"FetchAuthorizationToken failed: {error}");

			var pendingRequests = queuedRequests;
			queuedRequests = new();
			isRequestInFlight = false;

			using var _ = GenericPools.GetList(out List<Exception> exceptions);

			try
			{
				onFailure?.Invoke(error);
			}
			catch (Exception exception)
			{
				exceptions.Add(exception);
			}
			foreach (var (_, onFailure) in pendingRequests)
			{
				try
				{
					onFailure?.Invoke(error);
				}
				catch (Exception exception)
				{
					exceptions.Add(exception);
				}
			}

			pendingRequests.Clear();

			switch (exceptions.Count)
			{
				case 0:
					break;
				case 1:
					Log.Error(LogGroups.Network, $"Exception caught in {nameof(FetchAuthorizationToken)}: {exceptions[0]}");
					break;
				default:
					Log.Error(LogGroups.Network, $"Exceptions caught in {nameof(FetchAuthorizationToken)}: {new AggregateException($"Exceptions from {nameof(FetchAuthorizationToken)}", exceptions)}");
					break;
			}
		}, wasExplicitUserAction);
	}

	/// <summary>
	/// On a cache hit, onSuccess runs synchronously before this returns; otherwise it runs when the
	/// fetch completes.
	/// </summary>
	public static void GetAuthorizationToken(bool wasExplicitUserAction, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure = null)
	{
		if (!String.IsNullOrEmpty(cachedAuthorizationToken) && ReferenceEquals(previousApiAuthData, AnalyticsManager.ApiAuthorizationData))
		{
			onSuccess.Invoke(cachedAuthorizationToken);
		}
		else
		{
			FetchAuthorizationToken(wasExplicitUserAction, onSuccess, onFailure);
		}
	}

	public static void ForceRefetchAuthorizationToken(bool wasExplicitUserAction, Action<string> onSuccess, Action<NetworkErrorInformation> onFailure)
	{
		// Skips the cache, but if a fetch is already running, these callbacks join it instead of
		// starting another.
		FetchAuthorizationToken(wasExplicitUserAction, onSuccess, onFailure);
	}
}
