/*
 * Works as a virtual joystick: Init centres eight target circles on the touch point, and
 * ProcessInput reports a direction when the tracked position enters one of them. Init has to run
 * before ProcessInput, since circle centres and radii are only set there.
 */
using System;
using UnityEngine;

public struct TouchDirection
{
	public Vector2 basePos;
	public Vector2 sphereCenter;
	public float baseRad;
	public float sphereRad;
	public InputResult direction;
}
public class TouchPadInputProcessor : InputProcessor
{
	TouchDirection[] touchDirections = new TouchDirection[8];
	Vector2 centerPos = Vector2.zero;
	Vector2 currPos = Vector2.zero;
	/// <summary>
	/// Sets each circle's distance from the centre and caps how far currPos can move from it; it
	/// also scales baseRad.
	/// </summary>
	float distScale = 75.0f;
	
	void Awake()
	{
		// UPRIGHT
		touchDirections[0].basePos = new Vector2(0.707f, 0.707f);
		// basePos is a unit direction and baseRad a radius, and Init multiplies both by distScale;
		// diagonals get larger circles.
		touchDirections[0].baseRad = 0.4f;
		touchDirections[0].direction = InputResult.input_UpRight;

		// RIGHT
		touchDirections[1].basePos = new Vector2(1.0f, 0.0f);
		touchDirections[1].baseRad = 0.35f;
		touchDirections[1].direction = InputResult.input_RIGHT;

		// DOWN RIGHT
		touchDirections[2].basePos = new Vector2(0.707f, -0.707f);
		touchDirections[2].baseRad = 0.4f;
		touchDirections[2].direction = InputResult.input_DownRight;

		// DOWN LEFT
		touchDirections[3].basePos = new Vector2(-0.707f, -0.707f);
		touchDirections[3].baseRad = 0.4f;
		touchDirections[3].direction = InputResult.input_DownLeft;

		// LEFT
		touchDirections[4].basePos = new Vector2(-1.0f, 0.0f);
		touchDirections[4].baseRad = 0.35f;
		touchDirections[4].direction = InputResult.input_LEFT;

		// UP LEFT
		touchDirections[5].basePos = new Vector2(-0.707f, 0.707f);
		touchDirections[5].baseRad = 0.4f;
		touchDirections[5].direction = InputResult.input_UpLeft;

		// UP
		touchDirections[6].basePos = new Vector2(0.0f, 1.0f);
		touchDirections[6].baseRad = 0.35f;
		touchDirections[6].direction = InputResult.input_UP;

		// DOWN
		touchDirections[7].basePos = new Vector2(0.0f, -1.0f);
		touchDirections[7].baseRad = 0.35f;
		touchDirections[7].direction = InputResult.input_DOWN;
	}
	
	/// <summary>
	/// The position is clamped to 75 units from the centre, then the first circle containing it
	/// wins and the pad re-centres there. Moving right by 50 gives (50, 0), which is 25 from the
	/// RIGHT circle at (75, 0) with radius 0.35 × 75 = 26.25, so input_RIGHT is returned.
	/// </summary>
	public override InputResult ProcessInput(Vector2 deltaChange)
	{
		InputResult whichRes = InputResult.input_None;
		
		currPos += deltaChange;
		
		Vector2 distVec = (currPos - centerPos);
		
		if (distVec.magnitude > distScale)
		{
			distVec.Normalize();
			
			currPos = centerPos + distVec * distScale;
		}
		
		Vector2 checkVec = Vector2.zero;
		
		for (int i = 0; i < 8; i++)
		{
			checkVec = touchDirections[i].sphereCenter - currPos;
			
			if (checkVec.sqrMagnitude <= (touchDirections[i].sphereRad * touchDirections[i].sphereRad))
			{
				whichRes = touchDirections[i].direction;
				
				Init(currPos);
				
				break;
			}
		}
		
		return whichRes;
	}
	
	/// <summary>
	/// Moves the centre to the origin but leaves the circles where the last Init put them.
	/// </summary>
	public override void Reset()
	{
		centerPos = Vector2.zero;
		currPos = Vector2.zero;
	}
	
	public override void Init(Vector2 startingTouchPos)
	{
		centerPos = currPos = startingTouchPos;
		
		for (int i = 0; i < 8; i++)
		{
			touchDirections[i].sphereCenter = startingTouchPos + touchDirections[i].basePos * distScale; 
			touchDirections[i].sphereRad = touchDirections[i].baseRad * distScale;
		}
	}
}
