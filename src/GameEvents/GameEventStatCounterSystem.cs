/// <summary>
/// Forwards every game event to the current account's stat counter.
/// </summary>
public class GameEventStatCounterProxy {
	public void HandleGameEvent(GameEvent e) {
		Account.Instance.PrivateData.StatCounter.HandleGameEvent(e);
	}
}
