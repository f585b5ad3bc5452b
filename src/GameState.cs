/// <summary>
/// Whether the run is playing or paused; GameController.gameState holds the current one.
/// </summary>
public enum GameState
{
	PLAY,
	PAUSE
}
