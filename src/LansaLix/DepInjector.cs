using System;
using System.Collections.Generic;
using LansaLix.Logging;

namespace LansaLix
{
	/// <summary>
	/// Hands providers to clients. A client hears NewProviderAvailable for every provider already present and
	/// every one added later, then NewProviderFullyInstalled for it; a removed provider is announced to the
	/// remaining clients through ProviderRemoved. A provider that is also a client is registered as both. Clients
	/// and providers that are destroyed engine objects (gone without removing themselves) are dropped, and a client
	/// that throws is logged without keeping the others from hearing.
	/// </summary>
	public static class DepInjector
	{
		private static readonly List<IProvider> providers = new List<IProvider>();
		private static readonly List<IClient> clients = new List<IClient>();

		public static void AddProvider(IProvider provider)
		{
			if (provider == null || IsDestroyed(provider) || providers.Contains(provider))
			{
				return;
			}

			providers.Add(provider);

			List<IClient> listeners = new List<IClient>(clients);
			foreach (IClient client in listeners)
			{
				if (clients.Contains(client) && providers.Contains(provider))
				{
					Notify(client, provider, (c, p) => c.NewProviderAvailable(p));
				}
			}

			if (provider is IClient providerAsClient)
			{
				AddClient(providerAsClient);
			}

			foreach (IClient client in listeners)
			{
				if (clients.Contains(client) && providers.Contains(provider))
				{
					Notify(client, provider, (c, p) => c.NewProviderFullyInstalled(p));
				}
			}
		}

		public static void AddClient(IClient client)
		{
			if (client == null || clients.Contains(client))
			{
				return;
			}

			clients.Add(client);

			providers.RemoveAll(IsDestroyed);
			List<IProvider> present = new List<IProvider>(providers);
			foreach (IProvider provider in present)
			{
				if (clients.Contains(client) && providers.Contains(provider))
				{
					Notify(client, provider, (c, p) => c.NewProviderAvailable(p));
				}
			}
			foreach (IProvider provider in present)
			{
				if (clients.Contains(client) && providers.Contains(provider))
				{
					Notify(client, provider, (c, p) => c.NewProviderFullyInstalled(p));
				}
			}
		}

		/// <summary>
		/// Unregisters obj as a client and as a provider; the remaining clients hear ProviderRemoved.
		/// </summary>
		public static void Remove<T>(T obj) where T : class
		{
			if (obj is IClient client)
			{
				clients.Remove(client);
			}

			if (obj is IProvider provider && providers.Remove(provider))
			{
				foreach (IClient remaining in new List<IClient>(clients))
				{
					if (clients.Contains(remaining))
					{
						Notify(remaining, provider, (c, p) => c.ProviderRemoved(p));
					}
				}
			}
		}

		private static void Notify(IClient client, IProvider provider, Action<IClient, IProvider> call)
		{
			if (IsDestroyed(client))
			{
				clients.Remove(client);
				return;
			}
			try
			{
				call(client, provider);
			}
			catch (Exception ex)
			{
				Log.Error(LogGroups.Engine, "DepInjector: " + client + " failed on " + provider + ": " + ex);
			}
		}

		private static bool IsDestroyed(object obj)
		{
			return obj is UnityEngine.Object engineObject && engineObject == null;
		}

		/// <summary>
		/// Sets field and returns true when newProvider is a T; otherwise leaves field as it is.
		/// </summary>
		public static bool MapProvider<T>(this IProvider newProvider, ref T field) where T : class
		{
			if (newProvider is T mapped)
			{
				field = mapped;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gives newProvider as a T, or null when it is not one (an out argument is always written).
		/// </summary>
		public static bool MapProvider<T>(object newProvider, out T field) where T : class
		{
			field = newProvider as T;
			return field != null;
		}

		/// <summary>
		/// Puts replacement in field and returns true when field holds removedProvider.
		/// </summary>
		public static bool UnmapProvider<T>(this IProvider removedProvider, ref T field, T replacement = null) where T : class
		{
			if (field != null && ReferenceEquals(field, removedProvider))
			{
				field = replacement;
				return true;
			}
			return false;
		}
	}
}
