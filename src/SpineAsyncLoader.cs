using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using IdleEngine.Modules;
using IdleEngine.Helpers;

using Spine.Unity;
using Spine;

using Json = Spine.Json;
using Object = System.Object;


/// <summary>
/// Class SpineAsyncLoader.
/// Implements the <see cref="Singleton{SpineAsyncLoader}" />
/// </summary>
/// <seealso cref="Singleton{SpineAsyncLoader}" />
public class SpineAsyncLoader : Singleton<SpineAsyncLoader>
{
	/// <summary>
	/// Class SkeletonDataStatus.
	/// </summary>
	private class SkeletonDataStatus
	{
		/// <summary>
		/// The asynchronous asset
		/// </summary>
		public readonly AsyncAsset<SkeletonDataAsset> asyncAsset;
		/// <summary>
		/// The load complete
		/// </summary>
		public bool loadComplete;

		/// <summary>
		/// Initializes a new instance of the <see cref="SkeletonDataStatus"/> class.
		/// </summary>
		/// <param name="asyncAsset">The asynchronous asset.</param>
		public SkeletonDataStatus(AsyncAsset<SkeletonDataAsset> asyncAsset)
		{
			this.asyncAsset = asyncAsset;
			this.loadComplete = false;
		}
	}

	/// <summary>
	/// Struct UnparsedJson
	/// </summary>
	private struct UnparsedJson
	{
		/// <summary>
		/// The key
		/// </summary>
		public string key;
		/// <summary>
		/// The json
		/// </summary>
		public string json;

		/// <summary>
		/// Initializes a new instance of the <see cref="UnparsedJson"/> struct.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="json">The json.</param>
		public UnparsedJson(string key, string json)
		{
			this.key = key;
			this.json = json;
		}
	}

	/// <summary>
	/// Struct ParsedJson
	/// </summary>
	private struct ParsedJson
	{
		/// <summary>
		/// The key
		/// </summary>
		public string key;
		/// <summary>
		/// The json
		/// </summary>
		public Dictionary<string, Object> json;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParsedJson"/> struct.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="json">The json.</param>
		public ParsedJson(string key, Dictionary<string, Object> json)
		{
			this.key = key;
			this.json = json;
		}
	}

	/// <summary>
	/// The worker thread
	/// </summary>
	private Thread _workerThread = null;

	/// <summary>
	/// The preloading assets
	/// </summary>
	private readonly Dictionary<string, SkeletonDataStatus> _preloadingAssets = new Dictionary<string, SkeletonDataStatus>();

	/// <summary>
	/// The unparsed json queue
	/// </summary>
	private readonly Queue<UnparsedJson> _unparsedJsonQueue = new Queue<UnparsedJson>();
	/// <summary>
	/// The parsed json queue
	/// </summary>
	private readonly Queue<ParsedJson> _parsedJsonQueue = new Queue<ParsedJson>();

	#region Monobehaviour Impl
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// One background thread parses JSON for the whole loader; it loops until it is aborted in
		// OnDestroy.
		_workerThread = new Thread(ParseJsonFromQueue);
		_workerThread.Start();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// A null key marks "nothing dequeued", since the struct cannot be null.
		ParsedJson parsedJson = new ParsedJson(null, null);
		lock (_parsedJsonQueue)
		{
			// At most one parsed skeleton is applied per frame, which spreads the main-thread cost
			// over frames.
			if (_parsedJsonQueue.Count > 0)
			{
				parsedJson = _parsedJsonQueue.Dequeue();
			}
		}

		SkeletonDataStatus status;
		// Assets cleared by ClearPreloadedAssets while parsing are no longer in the table and
		// their parsed result is dropped.
		if (parsedJson.key != null && _preloadingAssets.TryGetValue(parsedJson.key, out status))
		{
			// Skeleton data is built on the main thread from the pre-parsed dictionary, so only
			// the JSON parsing leaves the main thread.
			status.asyncAsset.asset.GetSkeletonData(false, parsedJson.json);
			status.loadComplete = true;
		}
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		if (_workerThread != null)
		{
			_workerThread.Abort();
		}
	}
	#endregion

	#region Preloading
	/// <summary>
	/// Preloads the specified asset.
	/// </summary>
	/// <param name="resource">The resource.</param>
	public void Preload(string resource)
	{
		if (!HasStartedPreloading(resource))
		{
			StartCoroutine(PreloadCoroutine(resource));
		}
	}

	/// <summary>
	/// Preload.
	/// </summary>
	/// <param name="resource">The resource.</param>
	/// <returns>IEnumerator.</returns>
	private IEnumerator PreloadCoroutine(string resource)
	{
		AsyncAsset<SkeletonDataAsset> asyncAsset = BackendManager.instance.LoadAssetAsync<SkeletonDataAsset>(resource, false, false);
		// Added before the load finishes so that HasStartedPreloading stops a second Preload of
		// the same resource.
		_preloadingAssets.Add(resource, new SkeletonDataStatus(asyncAsset));

		yield return asyncAsset;

		string json = asyncAsset.asset.skeletonJSON.text;
		// Both queues are shared with the worker thread, so every access is inside a lock on that
		// queue.
		lock (_unparsedJsonQueue)
		{
			_unparsedJsonQueue.Enqueue(new UnparsedJson(resource, json));
		}
	}

	/// <summary>
	/// Determines whether this instance has started preloading the specified resource.
	/// </summary>
	/// <param name="resource">The resource.</param>
	/// <returns><c>true</c> if this instance has started preloading the specified resource; otherwise, <c>false</c>.</returns>
	public bool HasStartedPreloading(string resource)
	{
		return _preloadingAssets.ContainsKey(resource);
	}

	/// <summary>
	/// Determines whether [is preload complete] [the specified resource].
	/// </summary>
	/// <param name="resource">The resource.</param>
	/// <returns><c>true</c> if [is preload complete] [the specified resource]; otherwise, <c>false</c>.</returns>
	public bool IsPreloadComplete(string resource)
	{
		// Throws for a resource that was never preloaded; call HasStartedPreloading first.
		return _preloadingAssets[resource].loadComplete;
	}

	/// <summary>
	/// Gets the skeleton data.
	/// </summary>
	/// <param name="resource">The resource.</param>
	/// <returns>SkeletonDataAsset.</returns>
	public SkeletonDataAsset GetSkeletonData(string resource)
	{
		SkeletonDataStatus status = _preloadingAssets[resource];
		return status.asyncAsset.asset;
	}

	/// <summary>
	/// Clears the preloaded assets.
	/// </summary>
	/// <param name="exceptions">The exceptions.</param>
	public void ClearPreloadedAssets(params string[] exceptions)
	{
		Dictionary<string, SkeletonDataStatus> retained = null;
		if (exceptions != null && exceptions.Length > 0)
		{
			retained = new Dictionary<string, SkeletonDataStatus>();
			for (int i = 0; i < exceptions.Length; i++)
			{
				SkeletonDataStatus exception;
				if (exceptions[i] != null && _preloadingAssets.TryGetValue(exceptions[i], out exception))
				{
					retained[exceptions[i]] = exception;
				}
			}
		}

		// Entries that were not kept are removed; keeping only the exceptions that are already in
		// the table means unknown or null names are ignored.
		_preloadingAssets.Clear();

		if (retained != null)
		{
			foreach (KeyValuePair<string, SkeletonDataStatus> entry in retained)
			{
				_preloadingAssets.Add(entry.Key, entry.Value);
			}
		}
	}
	#endregion

	#region Json Parsing
	/// <summary>
	/// Parses the json from queue.
	/// </summary>
	private void ParseJsonFromQueue()
	{
		while (true)
		{
			UnparsedJson currentJson = new UnparsedJson(null, null);
			lock (_unparsedJsonQueue)
			{
				if (_unparsedJsonQueue.Count > 0)
				{
					currentJson = _unparsedJsonQueue.Dequeue();
				}
			}

			if (currentJson.key != null)
			{
				TextReader jsonReader = new StringReader(currentJson.json);
				// The cast assumes the top level of the skeleton JSON is an object.
				Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(jsonReader);

				lock (_parsedJsonQueue)
				{
					_parsedJsonQueue.Enqueue(new ParsedJson(currentJson.key, jsonDict));
				}
			}

			// The one millisecond sleep stops the loop from spinning at full speed on an empty
			// queue.
			Thread.Sleep(1);
		}
	}
	#endregion
}
