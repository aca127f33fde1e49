/*
 * Base for processors that turn a touch's movement into one of eight directions. Here ProcessInput
 * always reports no direction, and Init, Clear and Reset are hooks for subclasses.
 */
using UnityEngine;

public enum CHInputState
{
	BEGAN = 0,
	MOVED = 1,
	ENDED = 2,
}

public enum InputResult
{
	input_None = 0,
	
	input_UpRight,
	input_RIGHT,
	input_DownRight,
	
	input_UpLeft,
	input_LEFT,
	input_DownLeft,
	
	input_UP,
	input_DOWN,
}


public delegate void InputCallBack(CHGameInputManager game);

public class InputProcessor : MonoBehaviour
{
	protected InputResult lastReturn;
	
	public virtual InputResult ProcessInput(Vector2 deltaChange)
	{
		return InputResult.input_None;
	}
	
	public virtual void Reset()
	{
		lastReturn = InputResult.input_None;
	}
	
	public virtual void Init(Vector2 startingTouchPos)
	{
		
	}
	
	public virtual void Clear()
	{
		
	}
}
