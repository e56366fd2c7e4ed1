/*
 * Loads avatar textures asynchronously and caches them in two static layers. The first is an
 * in-memory FIFO cache of up to 128 textures plus a set of keys known to have no image. The second
 * is a FIFO persistent cache of up to 32 textures, saved to an "imageCache" file as base64 JPEG
 * entries. Initialize reloads that file, CreateAvatarImage returns a cached or pending LazyImage
 * and fills it when the producer calls back, and Await hands the result to callers immediately or
 * on completion. ApplicationPaused writes the persistent cache back only when it has changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LazyImage
{
	private const int ImageCacheSize = 128;

	private const int PersistentCacheSize = 32;

	/// <summary>
	/// CachedImage and CacheImage lock on this dictionary while using it together with ImageKeys
	/// and IdsWithoutImage. ImageKeys records insertion order, so the oldest key is evicted first.
	/// </summary>
	private static readonly Dictionary<string, Texture2D> ImageCache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Holds keys whose producer gave no usable texture and that had no persisted copy. CachedImage
	/// returns a failed LazyImage for these keys before the producer is called.
	/// </summary>
	private static readonly HashSet<string> IdsWithoutImage = new HashSet<string>();

	private static readonly Queue<string> ImageKeys = new Queue<string>();

	private static readonly Dictionary<string, Texture2D> PersistentCache = new Dictionary<string, Texture2D>();

	private static readonly Queue<string> PersistentKeys = new Queue<string>();

	private Texture2D image;

	private bool failed;

	/// <summary>
	/// Set when the persistent cache gains an entry and cleared after a successful write, so
	/// SerializeCache skips the file when nothing changed.
	/// </summary>
	private static bool serializationNeeded = false;

	private static string PersistentCachePath { get => Path.Combine(SingletonManager.DataPath, "imageCache"); }

	private event System.Action<Texture2D> OnReady;

	private event System.Action OnFailed;

	public static void Initialize()
	{
		if (!File.Exists(PersistentCachePath))
		{
			return;
		}
		try
		{
			DeserializeCache();
		}
		catch (Exception ex)
		{
			Debug.LogException(new Exception("Failed to deserialize ImageCache", ex));
		}
	}

	private static void DeserializeCache()
	{
		lock (PersistentCache)
		{
			PersistentCache.Clear();
			PersistentKeys.Clear();
			// Entries are enqueued in file order, which restores the eviction order that
			// SerializeCache wrote.
			string content = File.ReadAllText(PersistentCachePath);
			JSONObject jSONObject = new JSONObject(content);
			JSONObject field = jSONObject.GetField("entries");
			foreach (JSONObject item in field.list)
			{
				string str = item.GetField("id").str;
				string text = item.GetField("texture").str;
				byte[] data = Convert.FromBase64String(text);
				// LoadImage replaces the 1x1 size with the size of the decoded image.
				Texture2D texture2D = new Texture2D(1, 1);
				texture2D.LoadImage(data);
				PersistentCache[str] = texture2D;
				PersistentKeys.Enqueue(str);
			}
		}
	}

	private static void SerializeCache()
	{
		lock (PersistentCache)
		{
			if (!serializationNeeded)
			{
				return;
			}
			JSONObject jSONObject = new JSONObject();
			JSONObject jSONObject2 = new JSONObject(JSONObject.Type.ARRAY);
			foreach (string persistentKey in PersistentKeys)
			{
				if (PersistentCache.TryGetValue(persistentKey, out var value))
				{
					JSONObject jSONObject3 = new JSONObject();
					jSONObject3.AddField("id", persistentKey);
					// Entries are stored as JPEG, so any alpha channel is lost when they are
					// reloaded.
					jSONObject3.AddField("texture", Convert.ToBase64String(value.EncodeToJPG()));
					jSONObject2.Add(jSONObject3);
				}
			}
			jSONObject.AddField("entries", jSONObject2);
			File.WriteAllText(PersistentCachePath, jSONObject.ToString());
			serializationNeeded = false;
		}
	}

	private void SetImage(Texture2D newImage)
	{
		this.image = newImage;
		ActionExtension.SafeInvoke(this.OnReady, newImage);
	}

	private void SetFailed()
	{
		this.failed = true;
		ActionExtension.SafeInvoke(this.OnFailed);
	}

	private static LazyImage CachedImage(string key)
	{
		lock (ImageCache)
		{
			if (IdsWithoutImage.Contains(key))
			{
				return LazyImage.NoImage();
			}
			if (!ImageCache.TryGetValue(key, out var value))
			{
				return null;
			}
			return new LazyImage
			{
				image = value
			};
		}
	}

	private static void CacheImage(string key, Texture2D image, bool persist)
	{
		lock (ImageCache)
		{
			// A key that is already cached keeps its place in the eviction queue, and only its
			// persistent copy is refreshed. This call runs while ImageCache is locked, so the
			// locks are taken in the order ImageCache, then PersistentCache.
			if (ImageCache.ContainsKey(key))
			{
				UpdatePersistedImage(persist, key, image);
				return;
			}
			ImageKeys.Enqueue(key);
			// The oldest keys go first: adding the 129th distinct key dequeues and removes the
			// first one.
			while (ImageKeys.Count > 128)
			{
				ImageCache.Remove(ImageKeys.Dequeue());
			}
			ImageCache[key] = image;
		}
		UpdatePersistedImage(persist, key, image);
	}

	private static void UpdatePersistedImage(bool persist, string key, Texture2D image)
	{
		lock (PersistentCache)
		{
			if (!persist)
			{
				return;
			}
			PersistentKeys.Enqueue(key);
			while (PersistentKeys.Count > 32)
			{
				PersistentCache.Remove(PersistentKeys.Dequeue());
			}
			PersistentCache[key] = image;
			serializationNeeded = true;
		}
	}

	public static LazyImage NoImage()
	{
		return new LazyImage
		{
			failed = true
		};
	}

	public static LazyImage CreateAvatarImage(string key, bool persist, System.Action<System.Action<Texture2D, bool>> asyncTextureProducer)
	{
		LazyImage cached = LazyImage.CachedImage(key);
		if (cached != null)
		{
			return cached;
		}
		LazyImage avatar = new LazyImage();
		// The producer may call back later or before this method returns. Either way SetImage
		// stores the texture, so Await still works for callers that arrive after completion.
		asyncTextureProducer(delegate(Texture2D texture, bool shouldClone)
		{
			if (texture != null && IsValidTexture(texture))
			{
				// With shouldClone, the pixels are copied into a new texture without mipmaps and
				// Apply uploads them. The copy, not the producer's texture, is what gets cached.
				if (shouldClone)
				{
					Texture2D texture2D = new Texture2D(texture.width, texture.height, texture.format, false);
					texture2D.SetPixels32(texture.GetPixels32());
					texture2D.Apply();
					avatar.SetImage(texture2D);
					LazyImage.CacheImage(key, texture2D, persist);
				}
				else
				{
					avatar.SetImage(texture);
					LazyImage.CacheImage(key, texture, persist);
				}
			}
			else if (!LazyImage.PersistentCache.TryGetValue(key, out var persistedTexture))
			{
				avatar.SetFailed();
				LazyImage.IdsWithoutImage.Add(key);
			}
			else
			{
				avatar.SetImage(persistedTexture);
			}
		});
		return avatar;
	}

	private static bool IsValidTexture(Texture2D texture)
	{
		try
		{
			// Samples a grid of about 8 by 8 pixels. For a 64x64 texture the step is 8, so x and y
			// are checked at 0, 8, ..., 56. A texture under 8 pixels in either dimension gets a
			// step of 0 and is rejected.
			int stepX = texture.width / 8;
			int stepY = texture.height / 8;
			if (stepX < 1 || stepY < 1)
			{
				return false;
			}
			for (int i = 0; i < texture.width; i += stepX)
			{
				for (int j = 0; j < texture.height; j += stepY)
				{
					Color pixel = texture.GetPixel(i, j);
					// One sampled pixel with summed RGB above 0.1 is enough, so only textures that
					// are nearly black at every sampled point are rejected.
					if (pixel.r + pixel.g + pixel.b > 0.1f)
					{
						return true;
					}
				}
			}
			return false;
		}
		catch (Exception ex)
		{
			if (SingletonManager.debug)
			{
				UnityEngine.Debug.LogWarning("Texture pixels cannot be read: " + ex);
			}
			// When pixels can't be read, the texture is treated as valid rather than discarded.
			return true;
		}
	}

	public void Await(System.Action<Texture2D> onReady, System.Action onFailed = null)
	{
		// A finished image or a failure is reported immediately. A pending image queues the
		// callbacks on OnReady and OnFailed, and SetImage or SetFailed raises them later.
		if (this.image != null)
		{
			onReady(this.image);
		}
		else if (this.failed)
		{
			ActionExtension.SafeInvoke(onFailed);
		}
		else
		{
			this.OnReady += onReady;
			if (onFailed != null)
			{
				this.OnFailed += onFailed;
			}
		}
	}

	public static void ApplicationPaused()
	{
		try
		{
			// Exceptions are logged rather than thrown. A failed write leaves serializationNeeded
			// set, so the next pause tries again.
			SerializeCache();
		}
		catch (Exception ex)
		{
			Debug.LogException(new Exception("Failed to serialize ImageCache", ex));
		}
	}
}
