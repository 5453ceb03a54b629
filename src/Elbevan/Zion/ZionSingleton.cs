/*
 * Gives each component type T one shared instance. Instance returns the cached one; otherwise it
 * finds one in the scene, and failing that it logs an error and creates a new GameObject carrying
 * T.
 */
using UnityEngine;

namespace Elbevan.Zion
{
	public class ZionSingleton<T> : MonoBehaviour where T : MonoBehaviour {

		private static T _instance;
		private static bool _IsDestroying = false;

		public static bool HasInstance() {
			if (_instance)
				return true;

			_instance = FindObjectOfType<T>();
			return _instance != null;
		}

		public static T Instance
		{
			get
			{
				if (_IsDestroying) {
					Debug.LogError("Singleton object for type " + typeof(T).ToString() + " is requested after OnDestroy called.");
					return null;
				}

				if (_instance) {
					return _instance;
				}

				_instance = FindObjectOfType<T>();

				if (_instance == null) {
					Debug.LogError("Singleton object for type " + typeof(T).ToString() + " not found, creating.");
				}

				T ret;

				if (_instance){
					ret = _instance;
				} else {
					var obj = new GameObject(typeof(T).ToString());
					ret = obj.AddComponent<T>();
					_instance = ret;
				}

				return 	ret;
			}
		}

		/// <summary>
		/// The flag is static per T and never cleared, so after any instance is destroyed, Instance
		/// logs an error and returns null from then on. HasInstance ignores the flag and keeps
		/// working.
		/// </summary>
		void OnDestroy() {
			_IsDestroying = true;
		}
	}
}
