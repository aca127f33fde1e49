using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class InputTests
{
	/// <summary>
	/// Begins a touch at the first point and moves through the others, as the game hands touches to
	/// CHGameInputManager; gives what the listener received at each move, None where it was not called.
	/// </summary>
	static List<InputResult> Drag<T>(params float[] xy) where T : InputProcessor, new()
	{
		GameObject pad = new GameObject("Input");
		CHGameInputManager manager = pad.AddComponent<CHGameInputManager>();
		manager.inputProcessor = pad.AddComponent<T>();
		Host.RunFrames();
		List<InputResult> received = new List<InputResult>();
		manager.inputCallBack = game => received[received.Count - 1] = game.lastInput;
		manager.ProcessTouch(CHInputState.BEGAN, new Vector2(xy[0], xy[1]));
		for(int i = 2; i < xy.Length; i += 2)
		{
			received.Add(InputResult.input_None);
			manager.ProcessTouch(CHInputState.MOVED, new Vector2(xy[i], xy[i + 1]));
		}
		manager.ProcessTouch(CHInputState.ENDED, Vector2.zero);
		return received;
	}

	[Fact]
	public void AnalogStick_ReportsEachThresholdDistanceFromTheRecentredStick()
	{
		Assert.Equal(new[] { InputResult.input_None, InputResult.input_RIGHT, InputResult.input_DOWN, InputResult.input_None },
			Drag<AnalogStickInputProcessor>(0, 0, 20, 0, 60, 0, 60, -60, 90, -90));
		// An exact diagonal is a tie, which horizontal wins.
		Assert.Equal(new[] { InputResult.input_RIGHT }, Drag<AnalogStickInputProcessor>(0, 0, 60, 60));
	}

	[Fact]
	public void AnalogStick_TakesItsSettingsFileAndDefaultsAMissingNode()
	{
		string folder = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(folder + "/InputInit");
		File.WriteAllText(folder + "/InputInit/AnalogInputInit.xml", "<AnalogInputInit><HorizontalValue>100</HorizontalValue></AnalogInputInit>");
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			// Where a comma is the decimal separator, the shipped bias 1.0 still reads as one.
			Assert.Equal(new[] { InputResult.input_UP }, Drag<AnalogStickInputProcessor>(0, 0, 40, 60));
			Resources.folders.Insert(0, folder);
			Assert.Equal(new[] { InputResult.input_None }, Drag<AnalogStickInputProcessor>(0, 0, 60, 0));
			Assert.Equal(new[] { InputResult.input_UP }, Drag<AnalogStickInputProcessor>(0, 0, 0, 60));
		}
		finally
		{
			Resources.folders.Remove(folder);
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void Swipe_FiresPerTwentyUnitsAndCombinesAxesIntoDiagonals()
	{
		Assert.Equal(new[] { InputResult.input_None, InputResult.input_LEFT, InputResult.input_UP, InputResult.input_DOWN },
			Drag<SwipeInputProcessor>(0, 0, 10, 0, 25, 0, 25, -25, 25, 0));
		Assert.Equal(new[] { InputResult.input_UpRight, InputResult.input_DownLeft, InputResult.input_UpLeft, InputResult.input_DownRight },
			Drag<SwipeInputProcessor>(0, 0, -25, -25, 0, 0, 25, -25, 0, 0));
	}

	[Fact]
	public void TouchPad_ReportsTheTargetCircleEnteredWithinSeventyFiveUnits()
	{
		// Past 75 units the stick is clamped, so a long drag still lands in the RIGHT circle.
		Assert.Equal(new[] { InputResult.input_None, InputResult.input_RIGHT, InputResult.input_UpRight, InputResult.input_RIGHT },
			Drag<TouchPadInputProcessor>(100, 100, 140, 100, 175, 100, 228, 153, 500, 153));

		// Before a touch begins the target circles are not set, so nothing is reported.
		TouchPadInputProcessor processor = new GameObject("Input").AddComponent<TouchPadInputProcessor>();
		Assert.Equal(InputResult.input_None, processor.ProcessInput(new Vector2(75, 0)));
	}
}
