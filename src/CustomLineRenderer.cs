/*
 * Draws a dotted path between two points out of pooled circle objects parented to this transform.
 * drawLine lays evenly spaced circles along a straight segment, each with a background circle from
 * the parallel TrailBackground list. drawCubicBezierCurve lays circles only along an arc whose
 * control points sit 150 units above both ends. Both reuse and reactivate existing entries,
 * instantiate more when the path needs them and deactivate any surplus, and DisableLine hides all
 * of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomLineRenderer : MonoBehaviour
{
    public GameObject Circle;
    public GameObject CircleBackground;

    /// <summary>
    /// Index i in Trail and TrailBackground is the i-th point. Both lists grow as needed but are
    /// never shortened, so pooled objects are kept for reuse.
    /// </summary>
    public List<GameObject> Trail = new List<GameObject>();
    public List<GameObject> TrailBackground = new List<GameObject>();
    [SerializeField]
    public Transform CircleGroup;
    public Transform CircleBackgroundGroup;
    public enum CircleBackGroundColors { RED, GREEN, BLUE }
    public CircleBackGroundColors CircleBackGroundColor;

    public float distance;

    void Start()
    {

    }

    void Update()
    {
    }


    public void drawLine(Vector3 from, Vector3 to)
    {
        transform.position = from;

        // The point count is the path length over the spacing, rounded. With distance 10, a
        // 94-unit segment gives 9 points, each one ninth of the segment apart, at i = 0..8, so the
        // last circle sits one step short of to.
        var numPoints = Mathf.RoundToInt(Vector3.Distance(from, to) / distance);

        Vector3 tempPoint = to - from;

        // When from equals to, nothing is drawn or hidden, so circles from the previous call stay
        // as they were.
        if(tempPoint != Vector3.zero)
        {
            tempPoint /= numPoints;

            for(int i = 0; i < numPoints; i++)
            {
                if(i < Trail.Count)
                {
                    Trail[i].SetActive(true);
                    Trail[i].transform.position = transform.position + (tempPoint * i);
                    // TrailBackground can be shorter than Trail after drawCubicBezierCurve, so it is topped up here.
                    if(i < TrailBackground.Count)
                    {
                        TrailBackground[i].SetActive(true);
                        TrailBackground[i].transform.position = transform.position + (tempPoint * i);
                    }
                    else
                    {
                        var newTrailBackground = Instantiate(CircleBackground, transform);
                        newTrailBackground.transform.position = transform.position + (tempPoint * i);
                        TrailBackground.Add(newTrailBackground);
                    }
                }
                else
                {
                    var newTrail = Instantiate(Circle, transform);
                    newTrail.transform.position = transform.position + (tempPoint * i);
                
                    Trail.Add(newTrail);
                    var newTrailBackground = Instantiate(CircleBackground, transform);
                    newTrailBackground.transform.position = transform.position + (tempPoint * i);
                    TrailBackground.Add(newTrailBackground);
                }
            }

            if(numPoints < Trail.Count)
            {
                for (int i = numPoints; i < Trail.Count; i++) 
                {
                    Trail[i].SetActive(false);
                    if(i < TrailBackground.Count)
                        TrailBackground[i].SetActive(false);
                }
            }
        }
    }

    public void DisableLine()
    {
        for (int i = 0; i < Trail.Count; i++)
        {
            Trail[i].SetActive(false);
            if(i < TrailBackground.Count)
                TrailBackground[i].SetActive(false);
        }
    }

    public void drawCubicBezierCurve(Vector3 from, Vector3 to)
    {
        var numPoints = Mathf.RoundToInt(Vector3.Distance(from, to) / distance);
        for (int i = 0; i < numPoints; i++)
        {
            float t = 0;
            if (i > 0)
            {
                // t runs from 0 at from up to (n-1)/n, so, as in drawLine, the curve stops one
                // step before to.
                t = (float)i / numPoints;
            }
            Vector3 point = UtilityClass.CalculateCubicBezierPoint(t, from, from + Vector3.up * 150, to + Vector3.up * 150, to);

            if (i < Trail.Count)
            {
                Trail[i].SetActive(true);
                Trail[i].transform.position = point;
            }
            else
            {
                GameObject newTrail = Instantiate(Circle, this.transform);

                newTrail.transform.position = point;

                Trail.Add(newTrail);
            }
        }

        if (numPoints < Trail.Count)
        {
            for (int i = numPoints; i < Trail.Count; i++)
            {
                Trail[i].SetActive(false);
            }
        }
    }
}
