/// <summary>
/// Base for game event observers. Every notification is an empty virtual method, so a subclass
/// overrides only the events it needs and ignores the rest. The events cover token matching and
/// movement, game flow, energy, buildings, combos and the app lifecycle.
/// </summary>
public class IGameEventListener
{
	/// <summary>
	/// Receives the group, an origin cell and the number of tokens in the group.
	/// </summary>
	public virtual void TokensGroupDestroyed(int group, Vec2Int originIJ, int tokensInGroup) { }
	public virtual void TokenDestroyed(int group, Vec2Int ij) { }
	public virtual void TokensMoved(Vec2Int ij, Vec2Int direction) { }
	public virtual void TokenSpawnedAfterMatch(int group, Vec2Int ij) { }
	public virtual void GameOver() { }
	public virtual void NewAgeAchieved() { }
	public virtual void OutOfEnergy() { }
	public virtual void BuildingSelected(int id) { }
	public virtual void BuildingStateChanged(int id) { }
	public virtual void BuildingConstructed(int id) { }
	public virtual void BuildingResourceGlobalLimitReached(int id) { }
	public virtual void BuildingResourceCollected(int id) { }
	public virtual void ComboHappened(int count) { }
	public virtual void TokenDestroyerActivated(Vec2Int ij) { }
	public virtual void NewGameStarted() { }	
	public virtual void GameRestored() { }
	public virtual void NewTurnStarted() { }
	public virtual void AppResumed() { }
	public virtual void MapActivated() { }
	public virtual void GameplayActivated() { }
	public virtual void LongTick(int seconds) { }
}
