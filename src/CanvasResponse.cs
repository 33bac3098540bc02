/*
 * Holds the nested game fields whose staticUrl a canvas response deserializes into.
 */
using System;

[Serializable]
public class CanvasResponse
{
	public CanvasGame _game;

	[Serializable]
	public class CanvasGame
	{
		public CanvasGameGame game;

		[Serializable]
		public class CanvasGameGame
		{
			public string staticUrl;
		}
	}
}
