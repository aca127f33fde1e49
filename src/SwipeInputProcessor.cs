/*
 * Turns accumulated touch movement into swipe steps, tracking each axis separately against a
 * 20-unit threshold.
 */
using UnityEngine;

public class SwipeInputProcessor : InputProcessor
{
	Vector2 cummulativeChange = Vector2.zero;
	float distForTrigger = 20.0f;
	
	/// <summary>
	/// Negative x beyond the threshold gives input_RIGHT and positive x gives input_LEFT; negative
	/// y gives an up result. Only the triggered axis is zeroed: deltas (-12, 5) then (-10, 4) sum
	/// to (-22, 9), which returns input_RIGHT and keeps y at 9.
	/// </summary>
	public override InputResult ProcessInput(Vector2 deltaChange)
	{
		lastReturn = InputResult.input_None;
		
		cummulativeChange += deltaChange;
		
		
		if (cummulativeChange.x < -distForTrigger)
		{
			lastReturn = InputResult.input_RIGHT;
			cummulativeChange.x = 0.0f;
		}
		
		else if(cummulativeChange.x > distForTrigger)
		{
			lastReturn = InputResult.input_LEFT;
			cummulativeChange.x = 0.0f;
		}
		
		if (cummulativeChange.y < -distForTrigger)
		{
			// After a horizontal step in the same call the move is a diagonal.
			lastReturn = lastReturn == InputResult.input_RIGHT ? InputResult.input_UpRight
				: lastReturn == InputResult.input_LEFT ? InputResult.input_UpLeft : InputResult.input_UP;
			cummulativeChange.y = 0.0f;
		}
		
		else if(cummulativeChange.y > distForTrigger)
		{
			lastReturn = lastReturn == InputResult.input_RIGHT ? InputResult.input_DownRight
				: lastReturn == InputResult.input_LEFT ? InputResult.input_DownLeft : InputResult.input_DOWN;
			cummulativeChange.y = 0.0f;
		}
		
		return lastReturn;
	}
	
	public override void Reset()
	{
		base.Reset();
		cummulativeChange = Vector3.zero;
	}
}
