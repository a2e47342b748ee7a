/*
 * Shows an audio source's distance range and its directional cone in two ways: as editor gizmos
 * through static helpers, and as twelve child LineRenderers kept in sync both in edit mode and in
 * play mode. OnValidate, Start and Update each check that the source, the directional settings and
 * the material are assigned. They then copy the four watched values, create any missing renderers
 * and rebuild the line points, in that order; Update does this only when a watched value has
 * changed or a renderer has been destroyed. Three perpendicular circles mark each of the min and
 * max distances, and two crossed arcs plus a rim circle mark each of the cone and falloff angles
 * at the max distance.
 */
using UnityEngine;

namespace LanlaLin.Audio
{
    /// <summary>
    /// Update also runs in the editor, so the lines follow inspector edits without entering play
    /// mode.
    /// </summary>
    [ExecuteInEditMode]
    public class DirectionalAudioRenderer : MonoBehaviour
    {
        public AudioSourceHelper AudioSource { get { return audioSource; } }
        public DirectionalAudio DirectionalAudio { get { return directionalAudio; } }
        public Material LineMaterial { get { return lineMaterial; } }
        public float LineWidth { get { return lineWidth; } }


        [SerializeField]
        private AudioSourceHelper audioSource = null;

        [SerializeField]
        private DirectionalAudio directionalAudio = null;

        [SerializeField]
        private Material lineMaterial = null;

        /// <summary>
        /// Base width that SetRenderersSettings divides up: distance circles get a third, cone
        /// lines all of it, falloff lines two thirds.
        /// </summary>
        [SerializeField]
        private float lineWidth = 0.1f;


        /// <summary>
        /// Three renderers per shape group, each drawing one line strip in its child object's local
        /// space.
        /// </summary>
        LineRenderer minRenderer0;
        LineRenderer minRenderer1;
        LineRenderer minRenderer2;
        LineRenderer maxRenderer0;
        LineRenderer maxRenderer1;
        LineRenderer maxRenderer2;
        LineRenderer coneRenderer0;
        LineRenderer coneRenderer1;
        LineRenderer coneRenderer2;
        LineRenderer falloffRenderer0;
        LineRenderer falloffRenderer1;
        LineRenderer falloffRenderer2;

        /// <summary>
        /// Rebuilt by CreateRenderersIfNeeded in the fixed order min, max, cone, falloff;
        /// SetRenderersSettings chooses widths by the index ranges 0-5, 6-8 and 9-11, so that order
        /// must be kept.
        /// </summary>
        LineRenderer[] renderers;
        LineRenderer coneRenderer;
        LineRenderer falloffRenderer;

        /// <summary>
        /// Last values copied by UpdateValues; NeedsUpdate compares them exactly against the live
        /// values to decide whether Update rebuilds.
        /// </summary>
        float min = 0;
        float max = 0;
        float coneAngle = 0;
        float falloffAngle = 0;


        /// <summary>
        /// Runs the same sequence as Start; CreateRenderersIfNeeded must come before
        /// UpdateRenderers, because UpdateRenderers indexes the renderers array and writes to every
        /// renderer field.
        /// </summary>
        private void OnValidate()
        {
            if (HasRequiredProperties())
            {
                UpdateValues();
                CreateRenderersIfNeeded();
                UpdateRenderers();
            }
        }

        void Start()
        {
            if (HasRequiredProperties())
            {
                UpdateValues();
                CreateRenderersIfNeeded();
                UpdateRenderers();
            }
        }

        void Update()
        {
            // HasRequiredProperties is evaluated first, so NeedsUpdate, which reads audioSource
            // and directionalAudio without null checks, is reached only when both are assigned.
            if (HasRequiredProperties() && NeedsUpdate())
            {
                UpdateValues();
                CreateRenderersIfNeeded();
                UpdateRenderers();
            }
        }

        /// <summary>
        /// Draws the falloff outline and then the cone outline, both at the source's MaxDistance;
        /// each Gizmos.color assignment must come before its DrawConeGizmo call, which draws in
        /// whatever color is current.
        /// </summary>
        public static void DrawDirectionalAudioGizmo(AudioSourceHelper audioSourceHelper, DirectionalAudio directionalAudio, Color coneColor, Color falloffColor)
        {
            // Falloff
            Gizmos.color = falloffColor;
            DrawConeGizmo(audioSourceHelper.transform, audioSourceHelper.MaxDistance, directionalAudio.DirectionFalloffAngle);

            // Cone
            Gizmos.color = coneColor;
            DrawConeGizmo(audioSourceHelper.transform, audioSourceHelper.MaxDistance, directionalAudio.DirectionConeAngle);
        }

        /// <summary>
        /// Draws four edges from the transform origin to the rim, the rim circle, and two crossed
        /// arcs over the spherical cap, mapping every local point through localToWorldMatrix so the
        /// transform's position, rotation and scale all apply.
        /// </summary>
        public static void DrawConeGizmo(Transform coneTransform, float coneLength, float coneAngleDegrees)
        {
            Vector3[] endPoints = GetConeSphereIntersectPoints(coneLength, coneAngleDegrees);

            // Draw lines from the cone transform to the points on the sphere where they intersect
            Gizmos.DrawLine(coneTransform.position, coneTransform.localToWorldMatrix.MultiplyPoint3x4(endPoints[0]));
            Gizmos.DrawLine(coneTransform.position, coneTransform.localToWorldMatrix.MultiplyPoint3x4(endPoints[1]));
            Gizmos.DrawLine(coneTransform.position, coneTransform.localToWorldMatrix.MultiplyPoint3x4(endPoints[2]));
            Gizmos.DrawLine(coneTransform.position, coneTransform.localToWorldMatrix.MultiplyPoint3x4(endPoints[3]));

            // The circle on the sphere will have the same X,Z as the first end point with the Y set to 0
            float circleRadius = endPoints[0].x;
            float circleYOffset = endPoints[0].z;
            Vector3[] circlePoints = GetCirclePoints(circleRadius, 32, new Vector3(0, 0, circleYOffset));
            int numPoints = circlePoints.Length;

            // Draw lines between each of the cicle's points
            for (int i = 0; i < numPoints; i++)
            {
                Gizmos.DrawLine(coneTransform.localToWorldMatrix.MultiplyPoint3x4(circlePoints[i]),
                    coneTransform.localToWorldMatrix.MultiplyPoint3x4(circlePoints[(i + 1) % numPoints]));
            }

            // Find the points along a half-arc where the x is the y offset of the resulting arc (from -Z to Z), and z is the Z offset of the arc (from -Y to Y)
            Vector3[] arcPoints = GetConeArcPoints(coneAngleDegrees, coneLength, 16);
            numPoints = arcPoints.Length;

            // Draw lines between each of the arc points and between their rotated counterparts.
            for (int i = 0; i < numPoints - 1; i++)
            {
                Vector3 arcPoint0 = arcPoints[i];
                Vector3 arcPoint1 = arcPoints[i + 1];
                // Moving the arc's x into y turns the XZ-plane arc into the matching YZ-plane arc,
                // so a second arc is drawn at right angles to the first.
                Vector3 arcPoint0Inverse = new Vector3(0, arcPoint0.x, arcPoint0.z);
                Vector3 arcPoint1Inverse = new Vector3(0, arcPoint1.x, arcPoint1.z);
                Gizmos.DrawLine(coneTransform.localToWorldMatrix.MultiplyPoint3x4(arcPoint0), coneTransform.localToWorldMatrix.MultiplyPoint3x4(arcPoint1));
                Gizmos.DrawLine(coneTransform.localToWorldMatrix.MultiplyPoint3x4(arcPoint0Inverse), coneTransform.localToWorldMatrix.MultiplyPoint3x4(arcPoint1Inverse));
            }
        }


        


        /// <summary>
        /// Returns four points at distance length from the origin, each tilted away from +Z by the
        /// angle clamped to 0-90 degrees, toward +X, -X, +Y and -Y in that order. Each starts as
        /// (length·tan(angle), 0, length) or a mirror or axis swap of it; normalizing and rescaling
        /// then moves it from the flat end plane onto the sphere of radius length. For example,
        /// length 10 at 45 degrees gives (7.07, 0, 7.07) for the first point.
        /// </summary>
        public static Vector3[] GetConeSphereIntersectPoints(float length, float angleDegrees)
        {
            float angleRads = Mathf.Clamp(angleDegrees, 0, 90) * Mathf.Deg2Rad;

            Vector3 pointZ = new Vector3(length * Mathf.Tan(angleRads), 0, length);
            Vector3 pointNegativeZ = new Vector3(-pointZ.x, pointZ.y, pointZ.z);
            Vector3 pointY = new Vector3(pointZ.y, pointZ.x, pointZ.z);
            Vector3 pointNegativeY = new Vector3(pointZ.y, -pointZ.x, pointZ.z);

            Vector3[] points = new Vector3[4];
            points[0] = pointZ.normalized * length;
            points[1] = pointNegativeZ.normalized * length;
            points[2] = pointY.normalized * length;
            points[3] = pointNegativeY.normalized * length;
            return points;
        }

        /// <summary>
        /// Returns points evenly spaced counterclockwise on a circle in the local XY plane,
        /// starting on +X, then shifted by offset. The count is raised to at least 4, and the first
        /// point is not repeated at the end, so callers close the loop themselves. With 32 points
        /// the step is about 0.196 radians, or 11.25 degrees.
        /// </summary>
        public static Vector3[] GetCirclePoints(float radius, int pointCount, Vector3 offset)
        {
            pointCount = Mathf.Max(4, pointCount);
            Vector3[] results = new Vector3[pointCount];
            float pos = 0;
            float step = Mathf.PI * 2 / pointCount;
            for (int i = 0; i < pointCount; i++)
            {
                results[i] = new Vector3(radius * Mathf.Cos(pos), radius * Mathf.Sin(pos), 0) + offset;
                pos += step;
            }
            return results;
        }

        /// <summary>
        /// Returns points on a circle of radius coneLength in the XZ plane, sweeping theta from 90
        /// minus the angle to 90 plus the angle. The arc therefore passes over +Z from the +X side
        /// to the -X side, with its ends on the cone edges. With 45 degrees and 16 points, theta
        /// runs from 45 to 135 degrees in 6-degree steps, starting near (7.07, 0, 7.07) for length
        /// 10. The step divides by arcPointCoint minus 1, so at least two points are expected.
        /// </summary>
        public static Vector3[] GetConeArcPoints(float coneAngleDegrees, float coneLength, int arcPointCoint)
        {
            Vector3[] results = new Vector3[arcPointCoint];

            // We're making a half-circle arc from -90 to 90 so we adjust the angle accordingly
            float theta = (90 - coneAngleDegrees) * Mathf.Deg2Rad;

            // The direction vector will go from -Z to Z over (coneAngleDegrees * 2) degrees
            float arcSpanDegrees = coneAngleDegrees * 2;
            float step = arcSpanDegrees * Mathf.Deg2Rad / (arcPointCoint - 1);
            for (int i = 0; i < arcPointCoint; i++)
            {
                results[i] = new Vector3(coneLength * Mathf.Cos(theta), 0, coneLength * Mathf.Sin(theta));
                theta += step;
            }

            return results;
        }


        /// <summary>
        /// All three are needed: the first two supply the drawn values, and the material is
        /// assigned to every renderer.
        /// </summary>
        bool HasRequiredProperties()
        {
            return audioSource != null && directionalAudio != null && lineMaterial != null;
        }

        /// <summary>
        /// Creates a child GameObject at this object's origin. HideFlags.DontSave keeps these
        /// generated objects out of the saved scene, which matters because they are also created in
        /// edit mode. With useWorldSpace off, the points are local, so the lines move, rotate and
        /// scale with this transform. The 0.05 width is overwritten by SetRenderersSettings on
        /// every UpdateRenderers call.
        /// </summary>
        LineRenderer CreateNewLineRenderer(string rendererName, Color color)
        {
            GameObject lrGO = new GameObject(rendererName);
            lrGO.transform.SetParent(transform, false);
            lrGO.hideFlags = HideFlags.DontSave;

            float width = 0.05f;

            LineRenderer lr = lrGO.AddComponent<LineRenderer>();
            lr.SetWidth(width, width);
            lr.SetColors(color, color);
            lr.useWorldSpace = false;
            lr.sharedMaterial = lineMaterial;
            return lr;
        }

        void UpdateValues()
        {
            if (audioSource != null && directionalAudio != null)
            {
                min = audioSource.MinDistance;
                max = audioSource.MaxDistance;
                coneAngle = directionalAudio.DirectionConeAngle;
                falloffAngle = directionalAudio.DirectionFalloffAngle;
            }
        }

        /// <summary>
        /// A destroyed renderer compares equal to null under Unity's object equality, so deleting
        /// one child line makes Update recreate and redraw it.
        /// </summary>
        bool NeedsUpdate()
        {
            // If the renderers are null or any are null or not matching
            bool renderersFailed = renderers == null;
            if (!renderersFailed)
            {
                int numRenderers = renderers.Length;
                for (int i = 0; i < numRenderers; i++)
                {
                    if (renderers[i] == null)
                    {
                        renderersFailed = true;
                        break;
                    }
                }
            }

            return (min != audioSource.MinDistance || max != audioSource.MaxDistance
                || coneAngle != directionalAudio.DirectionConeAngle || falloffAngle != directionalAudio.DirectionFalloffAngle || renderersFailed);
        }

        /// <summary>
        /// Creates only the renderers whose field is null or destroyed, so repeated calls reuse
        /// existing children; the array is rebuilt every time so that it holds the current
        /// references.
        /// </summary>
        void CreateRenderersIfNeeded()
        {
            if (minRenderer0 == null)
            {
                minRenderer0 = CreateNewLineRenderer("Min0", Color.gray);
            }
            if (minRenderer1 == null)
            {
                minRenderer1 = CreateNewLineRenderer("Min1", Color.gray);
            }
            if (minRenderer2 == null)
            {
                minRenderer2 = CreateNewLineRenderer("Min2", Color.gray);
            }

            if (maxRenderer0 == null)
            {
                maxRenderer0 = CreateNewLineRenderer("Max0", Color.gray);
            }
            if (maxRenderer1 == null)
            {
                maxRenderer1 = CreateNewLineRenderer("Max1", Color.gray);
            }
            if (maxRenderer2 == null)
            {
                maxRenderer2 = CreateNewLineRenderer("Max2", Color.gray);
            }

            if (coneRenderer0 == null)
            {
                coneRenderer0 = CreateNewLineRenderer("Cone0", Color.red);
            }
            if (coneRenderer1 == null)
            {
                coneRenderer1 = CreateNewLineRenderer("Cone1", Color.red);
            }
            if (coneRenderer2 == null)
            {
                coneRenderer2 = CreateNewLineRenderer("Cone2", Color.red);
            }

            if (falloffRenderer0 == null)
            {
                falloffRenderer0 = CreateNewLineRenderer("Falloff0", Color.yellow);
            }
            if (falloffRenderer1 == null)
            {
                falloffRenderer1 = CreateNewLineRenderer("Falloff1", Color.yellow);
            }
            if (falloffRenderer2 == null)
            {
                falloffRenderer2 = CreateNewLineRenderer("Falloff2", Color.yellow);
            }
            renderers = new LineRenderer[] { minRenderer0, minRenderer1, minRenderer2, maxRenderer0, maxRenderer1, maxRenderer2, coneRenderer0, coneRenderer1,
                coneRenderer2, falloffRenderer0, falloffRenderer1, falloffRenderer2, };
        }

        void SetRenderersSettings(float width, Material material)
        {
            width /= 3;

            for (int i = 0; i < 6; i++)
            {
                renderers[i].SetWidth(width, width);
            }
            for (int i = 6; i < 9; i++)
            {
                renderers[i].SetWidth(width * 3, width * 3);
            }
            for (int i = 9; i < 12; i++)
            {
                renderers[i].SetWidth(width * 2, width * 2);
            }
            for (int i = 0; i < 12; i++)
            {
                renderers[i].sharedMaterial = material;
            }
        }

        void UpdateRenderers()
        {
            // Distance circles use 64 points; cones use 32, which CreateConeLines halves to 16 arc
            // points. Both cone groups reach the max distance, and the settings are applied after
            // the geometry.
            CreateSphereLines(minRenderer0, minRenderer1, minRenderer2, min, 64);
            CreateSphereLines(maxRenderer0, maxRenderer1, maxRenderer2, max, 64);
            CreateConeLines(coneRenderer0, coneRenderer1, coneRenderer2, coneAngle, max, 32);
            CreateConeLines(falloffRenderer0, falloffRenderer1, falloffRenderer2, falloffAngle, max, 32);

            SetRenderersSettings(lineWidth, lineMaterial);
        }

        /// <summary>
        /// Builds three closed circles of the given radius in the XY, YZ and XZ planes; each array
        /// has one extra slot, where the modulo repeats the first point to close the strip.
        /// </summary>
        void CreateSphereLines(LineRenderer renderer0, LineRenderer renderer1, LineRenderer renderer2, float radius, int pointsPerCircle)
        {
            Vector3[] verts = GetCirclePoints(radius, pointsPerCircle, Vector3.zero);

            Vector3[] verts0 = new Vector3[pointsPerCircle + 1];
            Vector3[] verts1 = new Vector3[verts0.Length];
            Vector3[] verts2 = new Vector3[verts0.Length];

            Vector3 pointPos;
            for (int i = 0; i <= pointsPerCircle; i++)
            {
                pointPos = verts[i % pointsPerCircle];
                verts0[i] = pointPos; // At z = 0, spanning a circle on x,y
                verts1[i] = new Vector3(0, pointPos.y, pointPos.x); // At x = 0, spanning a circle on z,y
                verts2[i] = new Vector3(pointPos.y, 0, pointPos.x); // At y = 0, spanning a circle on x,z
            }

            // Apply the verts to each line renderer.
            renderer0.SetVertexCount(verts0.Length);
            renderer0.SetPositions(verts0);
            renderer1.SetVertexCount(verts1.Length);
            renderer1.SetPositions(verts1);
            renderer2.SetVertexCount(verts2.Length);
            renderer2.SetPositions(verts2);
        }

        /// <summary>
        /// Outlines a cone with two arc strips crossing at right angles, plus a closed rim circle
        /// through the arc ends.
        /// </summary>
        void CreateConeLines(LineRenderer renderer0, LineRenderer renderer1, LineRenderer renderer2, float angle, float length, int pointsPerCircle)
        {
            // Set the first two lines to span between x,z on z,-x (from -90 degrees to 90 degrees leaning on +Z axis)
            Vector3[] points = GetConeArcPoints(angle, length, pointsPerCircle / 2);
            int numPoints = points.Length;
            // Slots 0 and numPoints+1 are never written and keep the default zero vector, so each
            // strip draws both cone edges as well as the cap.
            Vector3[] lr0Points = new Vector3[numPoints + 2];
            Vector3[] lr1Points = new Vector3[numPoints + 2];

            // I want to start and end both end points at 0,0,0 so we need to have 2 total extra points.
            Vector3 point;
            for (int i = 0; i < numPoints; i++)
            {
                point = points[i];
                lr0Points[i + 1] = point;
                lr1Points[i + 1] = new Vector3(0, point.x, point.z);
            }
            renderer0.SetVertexCount(lr0Points.Length);
            renderer0.SetPositions(lr0Points);
            renderer1.SetVertexCount(lr1Points.Length);
            renderer1.SetPositions(lr1Points);

            // Draw a circle from y,z at inverse z from lr0 end points[2] to end points[NumPoints-1]. We'll connect the lines with 1 line never to be mentioned agian.
            Vector3[] circlePoints = GetCirclePoints(points[0].x, pointsPerCircle, new Vector3(0, 0, points[0].z));
            int numCirclePoints = circlePoints.Length;
            Vector3[] circlePointsLooped = new Vector3[numCirclePoints + 1];

            // Loop the points so that they appear when we draw lines with 1 end point on the other side of it
            for (int i = 0; i <= numCirclePoints; i++)
            {
                circlePointsLooped[i] = circlePoints[i % numCirclePoints];
            }


            renderer2.SetVertexCount(circlePointsLooped.Length);
            renderer2.SetPositions(circlePointsLooped);
        }
    }
}
