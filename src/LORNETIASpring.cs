/*
 * Damped spring pulling pos back toward zero: AddForce kicks the velocity, and each step updates
 * vel with spring and damping acceleration, then moves pos by the new velocity. For example, pos
 * 1, vel 0 and a step of 0.02 give vel -1.1 and pos 0.978.
 */
using UnityEngine;

public class LORNETIASpring : LORNETIAMotion1D
{
	protected float			pos;
	protected float			vel;
	
	public float			springConstant	= 55f;
	public float			springDampening	= 0.87f;
	
	public void AddForce(float f)
	{
		vel += f;
	}
	
	public override void Reset()
	{
		pos = 0f;
		vel = 0f;
	}
	
	// always physics frame time
	void FixedUpdate()
	{
		FixedUpdate(-1.0f);
	}
	
	public void FixedUpdate(float deltaTime)
	{
		if(deltaTime < 0.0f)
			deltaTime = Time.deltaTime;
			
		var diff1 = -pos*springConstant;
		var diff2 = -vel*springDampening;
		vel += (diff1+diff2)*deltaTime;
		pos += vel*deltaTime;
	}
	
	public override float GetPosition()
	{
		return pos;
	}
	
	public void SetPosition(float p)
	{
		pos = p;
	}
}
