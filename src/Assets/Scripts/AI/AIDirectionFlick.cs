/*
 * AI controller that runs the base setup; its action does nothing.
 */
using UnityEngine;

public class AIDirectionFlick : AIController 
{
	protected override void Start()
	{
		base.Start();

	}

	void Update()
	{
	}

	public override void PerfomAction()
	{
	}
}
