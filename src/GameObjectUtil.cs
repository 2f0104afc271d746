using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public static class GameObjectUtil
{
	/// <summary>
	/// Null for a destroyed engine object, so that ?. can follow.
	/// </summary>
	public static T OrNull<T>(this T obj) where T : class
	{
		if (obj is Object engineObject && engineObject == null)
		{
			return null;
		}
		return obj;
	}

	/// <summary>
	/// The object as a T, or null when it is not one or is destroyed.
	/// </summary>
	public static T OrNull<T>(this Object obj) where T : class
	{
		return obj == null ? null : obj as T;
	}

	public static void SetScale(Transform transform, float x, float y, float z)
	{
		transform.localScale = new Vector3(x, y, z);
	}

	/// <summary>
	/// A NaN coordinate keeps its current value.
	/// </summary>
	public static void SetLocalPosition(Transform transform, float x, float y, float z)
	{
		Vector3 position = transform.localPosition;
		transform.localPosition = new Vector3(float.IsNaN(x) ? position.x : x, float.IsNaN(y) ? position.y : y, float.IsNaN(z) ? position.z : z);
	}

	/// <summary>
	/// Puts target and all its descendants on the layer of layerSource.
	/// </summary>
	public static void SetLayerRecursively(GameObject target, GameObject layerSource)
	{
		SetLayer(target.transform, layerSource.layer);
	}

	private static void SetLayer(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; i++)
		{
			SetLayer(transform.GetChild(i), layer);
		}
	}

	/// <summary>
	/// Makes the fitted element cover its parent whatever the screen's shape, keeping its own aspect ratio.
	/// </summary>
	public static void ConfigureAspectFitter(AspectRatioFitter fitter)
	{
		if (fitter != null)
		{
			fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
		}
	}

	/// <summary>
	/// Shows one view per item under container, in item order, and returns the views used. The container's views
	/// are reused; more are made as copies of the first, unless isStatic says the container's views are fixed, in
	/// which case items beyond them are left out. A container with no views at all gets new ones. Views beyond the
	/// items are cleared and hidden.
	/// </summary>
	public static List<TView> PopulateViewList<TData, TView>(Component container, IList<TData> items, bool isStatic = false) where TView : Component, IDataView<TData>
	{
		List<TView> views = PrepareViews<TView>(container, items.Count, isStatic);
		for (int i = 0; i < views.Count; i++)
		{
			views[i].Set(items[i], i);
		}
		return views;
	}

	public static List<TView> PopulateViewList<TData, TView, TContext>(Component container, IList<TData> items, TContext context, bool isStatic = false) where TView : Component, IDataView<TData, TContext>
	{
		List<TView> views = PrepareViews<TView>(container, items.Count, isStatic);
		for (int i = 0; i < views.Count; i++)
		{
			views[i].Set(items[i], context, i);
		}
		return views;
	}

	private static List<TView> PrepareViews<TView>(Component container, int count, bool isStatic) where TView : Component, IDataViewBase
	{
		Transform parent = container.transform;
		List<TView> existing = new List<TView>();
		for (int i = 0; i < parent.childCount; i++)
		{
			TView view = parent.GetChild(i).GetComponent<TView>();
			if (view != null)
			{
				existing.Add(view);
			}
		}

		if (isStatic && existing.Count > 0 && existing.Count < count)
		{
			Log.Warning(LogGroups.UI, "PopulateViewList: " + container.name + " has " + existing.Count + " fixed views for " + count + " items");
		}

		List<TView> used = new List<TView>(count);
		for (int i = 0; i < count; i++)
		{
			TView view;
			if (i < existing.Count)
			{
				view = existing[i];
			}
			else if (isStatic && existing.Count > 0)
			{
				break;
			}
			else if (existing.Count > 0)
			{
				view = Object.Instantiate(existing[0], parent);
			}
			else
			{
				GameObject holder = new GameObject(typeof(TView).Name);
				holder.transform.SetParent(parent, false);
				view = holder.AddComponent<TView>();
			}
			view.gameObject.SetActive(true);
			used.Add(view);
		}

		for (int i = used.Count; i < existing.Count; i++)
		{
			existing[i].Clear();
			existing[i].gameObject.SetActive(false);
		}
		return used;
	}
}
