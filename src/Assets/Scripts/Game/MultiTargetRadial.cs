/*
 * Places offsets on concentric rings: ring i holds m_numTargetsPerCircle[i] evenly spaced
 * directions turned by m_baseAngleOffset, with start and end lengths equal to each radius times i.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiTargetRadial : MultiTarget
{
    public float m_sourceRadiusPerCircle;
    public float m_targetRadiusPerCircle;
    public float m_baseAngleOffset;
    public int[] m_numTargetsPerCircle;

    public override List<TargetOffsets> GetTargets()
	{
		List<TargetOffsets> outTargetOffsets = new List<TargetOffsets>();
		for (int circle = 0; circle < m_numTargetsPerCircle.Length; ++circle)
		{
			Vector3 baseVec = Game.FORWARD_AXIS;
			int numTargetsInCircle = m_numTargetsPerCircle[circle];
			if (numTargetsInCircle > 0)
			{
				// Four targets give 90° steps; ring 0 puts every offset at zero length, and rings
				// with zero or fewer targets are skipped.
				float circleDivision = (360.0f / numTargetsInCircle);
				for (int i = 0; i < numTargetsInCircle; ++i)
				{
					Vector3 dir = Quaternion.Euler(0, 0, m_baseAngleOffset + (circleDivision * i)) * baseVec;
					outTargetOffsets.Add(new TargetOffsets()
					{
						start = dir * m_sourceRadiusPerCircle * (float)circle,
						end = dir * m_targetRadiusPerCircle * (float)circle
					});
				}
			}
		}
		return outTargetOffsets;
	}
}
