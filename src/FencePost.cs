using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fence post: holds the boards hung between it and its neighbours, and brings them down with it
/// when it is hit.
/// </summary>
public class FencePost : Obstacle
{
	private List<FenceBoard> boards = new List<FenceBoard>();

	public void AddBoard(FenceBoard board)
	{
		boards.Add(board);
	}

	public void TriggerBoards()
	{
		foreach (FenceBoard board in boards)
		{
			// A board already down, or back in its pool, is left alone.
			if (board != null && board.gameObject.activeInHierarchy && !board.Triggered())
			{
				board.Trigger(false);
			}
		}
	}

	/// <summary>
	/// Obstacle's snapping, for TrackNode to call once the track's mesh exists. The boards parented
	/// to this post move with it.
	/// </summary>
	public new bool SnapToSurface()
	{
		return base.SnapToSurface();
	}

	/// <summary>
	/// The board list starts empty on each reuse.
	/// </summary>
	protected override void PreRecycle()
	{
		base.PreRecycle();
		boards.Clear();
	}
}
