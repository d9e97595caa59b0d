using UnityEngine;
using UnityEngine.UI;

public class ScaleForScrollRect : MonoBehaviour 
{
	public int			m_elementsInRow = 0;		// Instead of vertical scroll rects use horizontal group.  You can get some real confusing results. The child object anchor should be always relative to the "Content Container", so an element on the row should be 0,-itemHeight, while the Content height should be a multiple of the itemHeight.  ie +/-384, +/-192, 0 for a 192 size object you will need your content container to be +/- 300 so 128 * 4 = + and - 512 with +/- 812 content container.

	private float		m_bottomY = 0f;	

	void Start() 
	{
		RectTransform rect = GetComponent<RectTransform>();
		m_bottomY = rect.sizeDelta.y;
		
		UpdateSizeOfContainerGridLayoutGroup(-1);
	}

	/// <summary>
	/// Grows the height to reach the lowest child edge.
	/// </summary>
	void UpdateSizeOfContainer()
	{
		bool madeChange = false;
		
		foreach (RectTransform child in gameObject.transform)
		{
			float val = Mathf.Abs(child.anchoredPosition.y) + child.sizeDelta.y;
			if (val > m_bottomY)
			{
				m_bottomY = val;	
				madeChange = true;
			}
		}
		
		if (madeChange)
		{	
			RectTransform rect = GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_bottomY);
		}
	}	
	
	public void UpdateSizeOfContainerGridLayoutGroup(int childCount=-1)		// pass negative one means use all child objects
	{
		int numOfRowsRequired;
		
		if (childCount <= -1)
		{
			// Rows = ceil(children / m_elementsInRow), e.g. 7 children at 3 per row give 3 rows.
			numOfRowsRequired = Mathf.CeilToInt((float)transform.childCount / (float)m_elementsInRow);
		}
		else
		{
			numOfRowsRequired = Mathf.CeilToInt((float)childCount / (float)m_elementsInRow);
		}
		
		GridLayoutGroup gridLayoutGroup = GetComponent<GridLayoutGroup>();
		
		// E.g. cell 192 plus spacing 8 gives 200 per row, so 3 rows need 600.
		float heightOfRow = gridLayoutGroup.cellSize.y + gridLayoutGroup.spacing.y;
		
		// Only grows past the starting height recorded in Start. It never shrinks.
		if (numOfRowsRequired * heightOfRow > m_bottomY)
		{
			RectTransform rect = GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, numOfRowsRequired * heightOfRow);
		}
	}
}
