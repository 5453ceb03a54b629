using System.Collections;
using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// Runs an IEnumerator as a coroutine of owner and keeps the last value it yielded in result,
	/// so a caller can yield on coroutine and then read what it produced.
	/// </summary>
	public class CoroutineWithData
	{
		public Coroutine coroutine { get; private set; }
		public object result;
		private IEnumerator target;

		public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
		{
			this.target = target;
			coroutine = owner.StartCoroutine(Run());
		}

		private IEnumerator Run()
		{
			while (target.MoveNext()) {
				result = target.Current;
				yield return result;
			}
		}
	}
}
