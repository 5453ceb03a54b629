namespace Elbevan.Zion
{
	/// <summary>
	/// Marks a source of app events (ZionEvent.source); the event interfaces extend it.
	/// </summary>
	public interface ZionEventInterface
	{
	}
}
