using UnityEngine;

/// <summary>
/// Drives the chosen input processor through a touch and calls the listeners with itself whenever
/// the processor reports a direction.
/// </summary>
public class CHGameInputManager : MonoBehaviour
{
	public InputProcessor inputProcessor;
	public InputResult lastInput = InputResult.input_None;
	public InputCallBack inputCallBack;
	Vector2 lastTouchPos = Vector2.zero;

	/// <summary>
	/// BEGAN starts the processor at the touch, MOVED hands it the move since the last position and
	/// ENDED resets it.
	/// </summary>
	public void ProcessTouch(CHInputState state, Vector2 touchPos)
	{
		switch(state)
		{
			case CHInputState.BEGAN:
				inputProcessor.Init(touchPos);
				break;

			case CHInputState.MOVED:
				lastInput = inputProcessor.ProcessInput(touchPos - lastTouchPos);
				if(lastInput != InputResult.input_None && inputCallBack != null)
				{
					inputCallBack(this);
				}
				break;

			case CHInputState.ENDED:
				inputProcessor.Reset();
				break;
		}
		lastTouchPos = touchPos;
	}
}
