/*
 * Fills the object's EdgeCollider2D with points on a circle of Radius, split into NumPoints
 * segments, and rebuilds it from Update.
 */
using UnityEngine;

public class CircleEdgeCollider2D : MonoBehaviour
{
    public float Radius = 1f;
    public int NumPoints = 32;
    private EdgeCollider2D EdgeCollider;
    private float CurrentRadius;

    private void Start()
    {
        CreateCircle();
    }

    private void Update()
    {
        //Recreate the circle when the variables has changed
        if (NumPoints != EdgeCollider.pointCount || CurrentRadius != Radius)
        {
            CreateCircle();
        }
    }

    private void CreateCircle()
    {
        // One extra point is added: at i = NumPoints the angle is 2π, repeating the first point
        // and closing the loop. Sin for x and Cos for y start the circle at (0, Radius).
        Vector2[] edgePoints = new Vector2[NumPoints + 1];
        EdgeCollider = GetComponent<EdgeCollider2D>();
        for (int i = 0; i <= NumPoints; i++)
        {
            float angle = ((2 * Mathf.PI) / NumPoints) * i;
            edgePoints[i] = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * Radius;
        }

        EdgeCollider.points = edgePoints;
        CurrentRadius = Radius;
    }
}
