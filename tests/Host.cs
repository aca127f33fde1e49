using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's frame, Resources folders and data path are shared, as in one game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part that the tests play, as Unity would.
/// </summary>
static class Host
{
	public static readonly string placeholder = AppContext.BaseDirectory + "Resources/DefaultTexture.png";

	public static void RunFrames()
	{
		while(Coroutine.RunFrame())
		{
		}
	}

	/// <summary>
	/// Gives what the action logged as errors.
	/// </summary>
	public static string Logged(Action action)
	{
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetError(stderr);
		}
		return log.ToString();
	}
}
