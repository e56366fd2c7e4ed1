/*
 * Draws a curved tutorial arrow with a LineRenderer, from the player to a point half-way up the
 * camera view at a chosen horizontal position. Each frame Update looks up the level's segment
 * manager if it has none yet, lifts the target above the ground under the path and eases toward
 * it, and can clamp it inside the viewport. It then fills the line with a cubic Bezier whose first
 * control point follows the player's facing. The colour shifts from the OK pair to the Bad pair as
 * the facing turns away from the target. player and camera are used without null checks, so both
 * must be set before Update runs.
 */
using UnityEngine;

public class TutorialSplineArrow : MonoBehaviour {

    /// <summary>
    /// Stays null until the level manager has a current level; while it is null, the unadjusted
    /// target is used at once.
    /// </summary>
    protected Generation.SegmentManager2 segmentManager;
    protected Vector3 currentTargetPoint;
    
    public Bird player { get; set; }
    public Camera camera { get; set; }
    protected LineRenderer lineRenderer { get; set; }

    protected int vertexCount { get; set; }

    public bool clipToViewport = false;
    public float heightFromGround = 1f;
    /// <summary>
    /// Horizontal viewport position of the arrow's end, from mid-screen (0.5) to the right edge
    /// (1).
    /// </summary>
    [Range(0.5f, 1)]
    public float splineEndPointOnScreen = 1f;

    //With default settings the arrow color is selected based on player direction
    public Color colorOKstart = Color.green;
    public Color colorOKend = Color.green;
    public Color colorBadStart = Color.red;
    public Color colorBadEnd = Color.green;

    void Start()
    {
        // Update writes exactly vertexCount positions, so the renderer is sized to match here.
        vertexCount = 32;
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.SetVertexCount(vertexCount);
    }

    void Update()
    {
        if(segmentManager == null)
        {
            var levelInstance = SingletonManager.LevelManager.currentLevel;

            if(levelInstance != null)
            {
                segmentManager = levelInstance.segmentManager;
            }
        }

        Vector3 p0 = player.transform.position;
        p0.z = 0;

        var targetPointRay = camera.ViewportPointToRay(new Vector3(splineEndPointOnScreen, 0.5f));

        var targetPoint = targetPointRay.ProjectToZPlane(0);

        if(segmentManager != null)
        {
            var targetVP = segmentManager.VerticalPositionAtX(targetPoint.x) + heightFromGround;

            // Samples the ground at the start and at one and two thirds of the way, keeping the
            // target at least 2 units above each sample. For example, ground heights of 1, 4 and 3
            // with end ground 0 and heightFromGround 1 give 6.
            for (int i = 0; i < 3; i++)
            {
                var t = Mathf.Lerp(p0.x, targetPoint.x, 1f * i / 3);

                var yvp = segmentManager.VerticalPositionAtX(t);

                targetVP = Mathf.Max(yvp + 2f, targetVP);
            }

            targetPoint.y = targetVP;

            // Moves 4·deltaTime of the remaining gap each frame, so the end point glides instead
            // of jumping as the ground changes.
            currentTargetPoint = Vector3.Lerp(currentTargetPoint, targetPoint, Time.deltaTime * 4f);
        }
        else
        {
            currentTargetPoint = targetPoint;
        }

        Vector3 p3 = currentTargetPoint;

        if (clipToViewport)
        {
            var centerPoint = new Vector3(0.5f, 0.5f);

            var p3vp = camera.WorldToViewportPoint(p3) - centerPoint;

            // Offsets are centred on zero. Each check scales the whole offset so that the
            // out-of-range coordinate lands on ±0.5 while the direction is kept, e.g. (1, 0.25)
            // becomes (0.5, 0.125).
            if (p3vp.x > 0.5f)
            {
                p3vp = p3vp * 0.5f / p3vp.x;
            }
            if (p3vp.x < -0.5f)
            {
                p3vp = p3vp * -0.5f / p3vp.x;
            }
            if (p3vp.y > 0.5f)
            {
                p3vp = p3vp * 0.5f / p3vp.y;
            }
            if (p3vp.y < -0.5f)
            {
                p3vp = p3vp * -0.5f / p3vp.y;
            }

            p3vp += centerPoint;

            p3 = camera.ViewportPointToRay(p3vp).ProjectToZPlane(0);

        }

        p3.z = 0;


        var dist = Vector3.Distance(p0, p3);

        // Places the first control point along the player's right axis at half the distance, so
        // the curve leaves in the direction the player faces.
        Vector3 p1 = p0 + player.transform.right * dist * 0.5f;
        // The second control point is the midpoint between start and end.
        Vector3 p2 = p3 - (p3 - p0) * 0.5f;

        Debug.DrawLine(p0, p1);
        Debug.DrawLine(p1, p2);
        Debug.DrawLine(p2, p3);


        // Facing the target gives dot 1 and t2 0 (OK colours). At 90 degrees t2 is 1 (Bad
        // colours), and facing away also clamps to 1.
        float dot = Vector3.Dot(player.transform.right, (p3-p0).normalized);
        float t2 = Mathf.Clamp01(1f - dot);

        lineRenderer.SetColors(Color.Lerp(colorOKstart, colorBadStart, t2), Color.Lerp(colorOKend, colorBadEnd, t2));

        for (int i = 0; i < vertexCount; i++)
        {
            // u runs from 0 to 1 inclusive; with 32 vertices the step is 1/31.
            float u = 1f * i / (vertexCount - 1);

            Vector3 point = MathUtils.EvaluateCubicBezierCurve(p0, p1, p2, p3, u);

			lineRenderer.SetPosition(i, point);
        }
    }
}
