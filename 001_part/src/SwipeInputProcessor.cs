using UnityEngine;

public class SwipeInputProcessor : InputProcessor
{
	Vector2 cummulativeChange = Vector2.zero;
	float distForTrigger = 20.0f;
	
	/// <summary>
	/// Accumulates movement and fires once each axis passes 20 units, then resets that axis so the
	/// next step needs another 20.
	/// </summary>
	public override InputResult ProcessInput(Vector2 deltaChange)
	{
		lastReturn = InputResult.input_None;
		
		cummulativeChange += deltaChange;
		
		
		// Negative x maps to RIGHT and positive x to LEFT.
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
			// Enum arithmetic: RIGHT(2)+7 gives 9 (DOWN), LEFT(5)+7 gives 12, outside the enum;
			// None(0)+7 gives UP(7). Each +8 case likewise: 0 becomes DOWN(8), RIGHT(2) becomes
			// 10, LEFT(5) becomes 13.
			lastReturn += 7;
			cummulativeChange.y = 0.0f;
		}
		
		else if(cummulativeChange.y > distForTrigger)
		{
			lastReturn += 8;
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
