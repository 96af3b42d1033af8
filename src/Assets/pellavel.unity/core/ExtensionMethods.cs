/*
 * Static helpers for scenes, cross-thread work, transforms, UI images and random directions.
 * ThreadHelper is the only part that keeps state: any thread queues actions with RunOnGameThread,
 * and the thread that calls Run executes them in the order they were queued.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellavel.math;

namespace pellavel.unity
{
	public static class SceneHelper
	{
		/// <summary>
		/// Looks only at the root GameObjects of the active scene and takes at most one T from
		/// each, so components on children are never found.
		/// </summary>
		public static T[] GetActiveSceneRootObjects<T>() where T : Behaviour
		{
			var result = new List<T>(); 
			foreach (var go in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
			{
				var c = go.GetComponent<T>();
				if (c)
					result.Add(c);
			}
			return result.ToArray();
		}
		
		/// <summary>
		/// Returns scene names only, taken from build settings; a build index whose path is empty
		/// is skipped.
		/// </summary>
		public static List<string> GetAllScenes()
		{
			var result = new List<string>(UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings);
			for (int i=0; i<UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings; i++)
			{
				var s = GetSceneNameFromPath(UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(i));
				if (!string.IsNullOrEmpty(s))
					result.Add(s);
			}
			return result;
		}
		
		/// <summary>
		/// Strips a trailing ".unity" and everything up to the last slash, e.g.
		/// "Assets/Scenes/Main.unity" gives "Main"; a null or empty path is returned unchanged.
		/// </summary>
		public static string GetSceneNameFromPath(string scenePath)
		{
			if (string.IsNullOrEmpty(scenePath))
				return scenePath;
			if (scenePath.EndsWith(".unity"))
				scenePath = scenePath.Remove(scenePath.Length - ".unity".Length);
			var index = scenePath.LastIndexOf('/');                  
			if (index == -1)                                               
				return scenePath;                                             
			return scenePath.Substring(index + 1);
		}

		/// <summary>
		/// Collects roots from every loaded scene, not just the active one.
		/// </summary>
		public static List<GameObject> GetAllRootOjects()
		{
			var result = new List<GameObject>(64);
			for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
			{
				result.AddRange(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects());
			}
			return result;
		}
	}

	public static class ThreadHelper
	{
		private static List<Action> m_queue = new List<Action>();
		/// <summary>
		/// Volatile so that Run can skip the lock when nothing is queued; an action added just
		/// after that check is picked up on the next Run.
		/// </summary>
		private static volatile bool m_queueEmpty = true;

		public static void RunOnGameThread(Action action)
		{
			if (action == null)
				return;
			lock (m_queue)
			{
				m_queue.Add(action);
				m_queueEmpty = false;
			}
		}
		
		public static void Run()
		{
			if (m_queueEmpty)
				return;
			// The queue is copied and cleared under the lock and the actions run outside it, so an
			// action may call RunOnGameThread itself; an action queued that way runs on the next
			// Run.
			List<Action> queue = new List<Action>();
			lock (m_queue)
			{
				queue.AddRange(m_queue);
				m_queue.Clear();
				m_queueEmpty = true;
			}
			foreach (Action action in queue)
			{
				try
				{
					// A failing action is logged and the remaining actions still run.
					action();
				}
				catch (Exception ex)
				{
					LOG.Exception("ThreadHelper.Run:", ex);
				}
			}
		}
	}

	public static class TransformHelper
	{
		public static void SetX(this Transform t, float x)
		{
			// position returns a struct copy, so the copy is changed and then written back as a
			// whole.
			var position = t.position;
			position.x = x;
			t.position = position;
		}
		
		public static void SetY(this Transform t, float y)
		{
			var position = t.position;
			position.y = y;
			t.position = position;
		}
		
		public static void SetZ(this Transform t, float z)
		{
			var position = t.position;
			position.z = z;
			t.position = position;
		}

		public static void SetLocalX(this Transform t, float x)
		{
			var position = t.localPosition;
			position.x = x;
			t.localPosition = position;
		}
		
		public static void SetLocalY(this Transform t, float y)
		{
			var position = t.localPosition;
			position.y = y;
			t.localPosition = position;
		}
		
		public static void SetLocalZ(this Transform t, float z)
		{
			var position = t.localPosition;
			position.z = z;
			t.localPosition = position;
		}
		
		/// <summary>
		/// Copies world position and rotation only, leaving scale and parent as they are; a null or
		/// destroyed transform on either side makes this a no-op.
		/// </summary>
		public static void Set(this Transform to, Transform from)
		{
			if (!to || !from)
				return;
			to.position = from.position;
			to.rotation = from.rotation;
		}

		public static void Set(this MonoBehaviour to, Transform from)
		{
			if (to)
				Set(to.transform, from);
		}    
		
		public static void Set(this GameObject to, Transform from)
		{
			if (to)
				Set(to.transform, from);
		}    

		/// <summary>
		/// worldPositionStays is true, so the child keeps its world pose under the new parent.
		/// </summary>
		public static void SetParent<T, T2>(this T obj, T2 parent) where T : Component where T2 : Component
		{
			if (obj && parent)
				obj.transform.SetParent(parent.transform, true);
		}
        
		public static void SetParent<T2>(this GameObject obj, T2 parent) where T2 : Component
		{
			if (obj && parent)
				obj.transform.SetParent(parent.transform, true);
		} 
	}
    
	public static class UIHelper
	{
		public static Color SetAlpha(this Color c, float a)
		{
			c.a = a;
			return c;
		}

		public static void SetSprite(this Image image, Sprite sprite)
		{
			if (!image)
				return;
			image.sprite = sprite;
			// Alpha 1 shows the sprite and alpha 0 hides the Image when sprite is null; the RGB
			// channels are kept.
			image.color = SetAlpha(image.color, sprite ? 1 : 0);
		}	
	}
	
	public static class RandomExtension
	{
		public static Vector2 NextDir2(this pellavel.math.Random random)
		{
			// A vector whose components are all zero normalizes to Vector2.zero; any other vector
			// comes back with unit length.
			return new Vector2(random.nextFloatSym, random.nextFloatSym).normalized;
		}
		
		public static Vector3 NextDir3(this pellavel.math.Random random)
		{
			return new Vector3(random.nextFloatSym, random.nextFloatSym, random.nextFloatSym).normalized;
		}                
	}
}	
