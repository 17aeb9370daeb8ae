/*
 * Static helpers, mostly extension methods, used across the game. They send damage to whichever
 * hit-receiving components an object has and test whether points lie inside mesh outlines or
 * closed meshes. They also rotate points about a pivot, collect components along a 1000-unit ray,
 * pick the closest or highest of a component list, and walk up the parents to the owning location.
 * Save helpers map components to and from the unique IDs in Core.saveManager.uniqueIdDict and
 * flatten vectors and quaternions into float arrays. The class has no fields, so no call depends
 * on an earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Helpers {

    /// <summary>
    /// Each matching component gets the hit, so an object carrying, for example, both a Door and an
    /// Item is damaged twice.
    /// </summary>
    public static void getHit(this GameObject gameObject, int damage, bool normalHit ) {

        Door door = gameObject.GetComponent<Door>();
        if (door != null) {
            door.getHit(damage,null,  normalHit, true );
        }

        Window window = gameObject.GetComponent<Window>();
        if (window != null) {
            window.getHit(damage, normalHit);
        }

        CharBase charBase = gameObject.GetComponent<CharBase>();
        if (charBase != null) {
            charBase.getHit(damage, null, false, false, normalHit, normalHit, normalHit );
        }

        Item item = gameObject.GetComponent<Item>();
        if (item != null) {
            item.getHit(damage);
        }
    }


    /// <summary>
    /// Even-odd test in the XY plane that treats the vertices, in buffer order, as the polygon
    /// outline.
    /// </summary>
    public static bool PointInPolygon(this Mesh _mesh, Vector2 point)
    {
        Vector2[] verts = new Vector2[_mesh.vertexCount];
        for (int i = 0; i < _mesh.vertexCount; i++)
        {
            verts[i] = new Vector2(_mesh.vertices[i].x, _mesh.vertices[i].y);
        }
        
        int i1;

        int polygonLength = verts.Length, j = polygonLength - 1;
        bool inside = false; 
        // j trails i1 by one, so the first pass handles the closing edge from the last vertex to
        // the first.
        for (i1 = 0; i1 < polygonLength; j = i1++) {
            if (((verts[i1].y < point.y && verts[j].y >= point.y) ||
                (verts[j].y < point.y && verts[i1].y >= point.y))) {
                // Toggles when the edge crosses the point's horizontal line to the left of it. For
                // the square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5), only the left edge
                // at x=0 qualifies, so the result is inside.
                if (verts[i1].x +
                    (point.y - verts[i1].y)/(verts[j].y - verts[i1].y)*(verts[j].x - verts[i1].x) < point.x) {
                    inside = !inside;
                }
            }
        }

        return inside;
    }


    /// <summary>
    /// Returns true only when the point is on no triangle plane's positive side, that is, behind
    /// every face. A mesh with no triangles returns true.
    /// </summary>
    public static bool IsPointInside(this Mesh aMesh, Vector3 aLocalPoint)
    {
        if (aMesh == null)
            return false;

        Vector3[] vertices = aMesh.vertices;
        int[] triangles = aMesh.triangles;

        int n = triangles.Length / 3;

        // iterate over all the triangles in the mesh
        for (int i = 0; i < n; ++i)
        {
            // get the local positions of each vertex // in the triangle for the current mesh
            Vector3 a = vertices[triangles[i * 3 + 0]];
            Vector3 b = vertices[triangles[i * 3 + 1]];
            Vector3 c = vertices[triangles[i * 3 + 2]];
            // build a new plane from the triangle
            Plane plane = new Plane(a, b, c);

            // check the collision
            if (plane.GetSide(aLocalPoint))
                return false;
        }

        return true;
    }

    //point is the point to rotate, center is center of rotation, and rot the rotation angle around the y axis in degrees
    public static Vector3 rotateAround(this Vector3 vect, Vector3 center, float rot)
    {
        Vector3 dir = vect - center; // get point direction relative to pivot
        // With a rot of 90, the point (1,0,0) about the origin becomes (0,0,-1).
        dir = Quaternion.Euler(0, rot, 0) * dir; // rotate it
        return dir + center; // calculate rotated point
    }


    //point is the point to rotate, center is center of rotation, and rot the rotation angle around the z axis in degrees (applied negated)
    public static Vector3 rotateAroundMesh(this Vector3 vect, Vector3 center, float rot)
    {
        Vector3 dir = vect - center; // get point direction relative to pivot
        // With a rot of 90, the point (1,0,0) about the origin becomes (0,-1,0).
        dir = Quaternion.Euler(0f, 0, -rot) * dir; // rotate it
        return dir + center; // calculate rotated point
    }


    public static bool ContainsPoint(this Mesh aMesh, Vector3 p)
    {
        if (aMesh == null)
            return false;

        return ContainsPoint(aMesh.vertices, p);
    }

    /// <summary>
    /// The polygon is read from the vertices' x and y but compared with the point's x and z, so a
    /// flat XY outline is tested against a point in XZ.
    /// </summary>
    public static bool ContainsPoint(this Vector3[] polyPoints, Vector3 p)
    {
        var j = polyPoints.Length - 1;
        var inside = false;
        int k = 1;
        // With five or more vertices, the loop starts at index 1, so vertex 0 is not part of the
        // outline. Four or fewer use all vertices.
        if (j <= 3)
            k = 0;
        for (int i = k; i < polyPoints.Length; j = i++)
        {
            // The half-open comparison makes a vertex lying exactly on the scan line count for
            // only one of its two edges.
            if (((polyPoints[i].y <= p.z) && (p.z < polyPoints[j].y)) ||
                ((polyPoints[j].y <= p.z) && (p.z < polyPoints[i].y)))
            {
                if (p.x <
                    (polyPoints[j].x - polyPoints[i].x)*(p.z - polyPoints[i].y)/
                    (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x)
                    inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// Runs the same test as ContainsPoint for each point and returns those inside, in input order.
    /// A null mesh gives null rather than an empty list.
    /// </summary>
    public static List<Vector3> ContainsPoints(this Mesh aMesh, Vector3[] points, float yRot)
    {
        if (aMesh == null)
            return null;

        var polyPoints = aMesh.vertices;

        List<Vector3> containedPoints = new List<Vector3>();
        var j = polyPoints.Length - 1;
        int k = 1;
        if (j <= 3)
            k = 0;
        for (int l = 0; l < points.Length; l++)
        {
            Vector3 p = points[l];
            bool inside = false;
            // j is not reset per point, but each pass ends with j at the last index, which is
            // where it started.
            for (int i = k; i < polyPoints.Length; j = i++)
            {
                if (((polyPoints[i].y <= p.z) && (p.z < polyPoints[j].y)) ||
                    ((polyPoints[j].y <= p.z) && (p.z < polyPoints[i].y)))
                {
                    if (p.x <
                        (polyPoints[j].x - polyPoints[i].x)*(p.z - polyPoints[i].y)/
                        (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x)
                        inside = !inside;
                }
            }

            if (inside) {
                containedPoints.Add(p);
            }
        }

        return containedPoints;
    }

    /// <summary>
    /// True if any hit within 1000 units on the mask has a T on the transform RaycastHit reports.
    /// </summary>
    public static bool raycastAllContains<T>(Vector3 sourcePos, Vector3 direction, int mask) where T : Component
    {

        RaycastHit[] allhit;
        allhit = Physics.RaycastAll(sourcePos, direction, 1000, mask);

        for (int i = 0; i < allhit.Length; i++)
        {
            if (allhit[i].transform.GetComponent<T>())
            {
                return true;
            }
        }

        return false;
    }

    public static bool raycastAllContains<T>(Vector3 sourcePos, Vector3 direction, int mask, T _t) where T : Component
    {

        RaycastHit[] allhit;
        allhit = Physics.RaycastAll(sourcePos, direction, 1000, mask);

        for (int i = 0; i < allhit.Length; i++)
        {
            T comp = allhit[i].transform.GetComponent<T>();
            // Matches one specific instance rather than any component of type T.
            if (comp != null && comp == _t)
            {
                return true;
            }
        }
        return false;
    }

    public static T[] raycastAll<T>(Vector3 sourcePos, Vector3 direction, int mask) where T : Component
    {

        RaycastHit[] allhit;
        allhit = Physics.RaycastAll(sourcePos, direction, 1000, mask);

        List<T> contained = new List<T>();

        for (int i = 0; i < allhit.Length; i++)
        {
            T comp = allhit[i].transform.GetComponent<T>();
            if (comp != null)
            {
                contained.Add(comp);
            }
        }

        // Components come back in the order RaycastAll returns the hits, which is not sorted by
        // distance.
        return contained.ToArray();
    }

    public static Vector3 getCentroid<T>(List<T> objs) where T : Component {

        List<Vector3> positions = new List<Vector3>();
        for (int i = 0; i < objs.Count; i++) {
            positions.Add(objs[i].transform.position);
        }
        // Uses transform positions, so every list element must be non-null.
        return getCentroid(positions);
    }

    public static Vector3 getCentroid(List<Vector3> vectors)
    {
        Vector3 returnV = new Vector3(0, 0, 0);
        foreach (Vector3 v in vectors)
        {
            returnV += v;
        }

        // The average of (0,0,0) and (2,4,0) is (1,2,0). An empty list divides zero by zero and
        // gives NaN components.
        returnV /= vectors.Count;

        return returnV;
    }

    /// <summary>
    /// Checks up to five ancestors, starting with the parent. The transform itself is not checked.
    /// Returns the first Location's bigLocation, or null when the chain ends or none is found.
    /// </summary>
    public static Location GetLocation(this Transform _t)
    {


        if (_t.parent != null)
        {
            Location loc = _t.parent.GetComponent<Location>();
            if (loc != null)
            {
                return loc.bigLocation;
            }
            else
            {
                if (_t.parent.parent != null)
                {
                    loc = _t.parent.parent.GetComponent<Location>();
                    if (loc != null)
                    {
                        return loc.bigLocation;
                    }
                }
                else
                {
                    return null;
                }

                if (_t.parent.parent.parent != null)
                {
                    loc = _t.parent.parent.parent.GetComponent<Location>();
                    if (loc != null)
                    {
                        return loc.bigLocation;
                    }
                }
                else
                {
                    return null;
                }

                if (_t.parent.parent.parent.parent != null)
                {
                    loc = _t.parent.parent.parent.parent.GetComponent<Location>();
                    if (loc != null)
                    {
                        return loc.bigLocation;
                    }
                }
                else
                {
                    return null;
                }

                if (_t.parent.parent.parent.parent.parent != null)
                {
                    loc = _t.parent.parent.parent.parent.parent.GetComponent<Location>();
                    if (loc != null)
                    {
                        return loc.bigLocation;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// As an extension method it can be called on a null reference, which counts as not locked.
    /// </summary>
    public static bool isLocked(this Locked _locked)
    {
        if (_locked != null && _locked.locked)
        {
            return true;
        }

        return false;
    }

    public static T getComponentFromID<T>(int ID) where T : Component
    {

        // -1 means no object and returns null without logging.
        if (ID == -1)
            return null;

        if (Core.saveManager.uniqueIdDict.ContainsKey(ID))
        {
            Transform _t = Core.saveManager.uniqueIdDict[ID];
            return _t.GetComponent<T>();
        }
        else
        {
            // IDs of 0 are not reported even when test messages are on.
            if (Core.displayTestMessages && ID != -1 && ID != 0)
            {
                Debug.LogError("Transform ID not found " + ID);
            }

            return null;
        }

    }

    public static T getClosestFrom<T>(List<T> goList, Vector3 position) where T : Component
    {

        if (goList.Count > 0)
        {
            // The first element is returned when every element is null or at least 10000 away.
            T closest = goList[0];
            float closestDistance = 10000;
            for (int i = 0; i < goList.Count; i++)
            {
                if (goList[i] != null)
                {
                    float distance = Core.trueDistance(position, goList[i].transform.position);
                    if (distance < closestDistance)
                    {
                        closest = goList[i];
                        closestDistance = distance;
                    }
                }
            }

            return closest;
        }

        return null;
    }

    public static T getHighestFrom<T>(List<T> objects) where T : Component {
        if (objects.Count > 0) {
            T highest = objects[0];
            // Objects lower than y -100000 are never picked, so the first element is returned when
            // all are that low.
            float highestDistance = -100000;
            for (int i = 0; i < objects.Count; i++) {
                if (objects[i] != null) {
                    float distance = objects[i].transform.position.y;
                    if (distance > highestDistance) {
                        highest = objects[i];
                        highestDistance = distance;
                    }
                }
            }

            return highest;
        }

        return null;
    }

    public static List<int> getIDsFrom<T>(List<T>gameObjects) where T : Component
    {

        List<int> returnList = new List<int>();

        for (int i = 0; i < gameObjects.Count; i++)
        {
            // Null entries and objects without a SaveableObject are skipped, so the result can be
            // shorter than the input and indices need not line up.
            if (gameObjects[i] != null)
            {
                SaveableObject so = gameObjects[i].GetComponent<SaveableObject>();
                if (so != null)
                {
                    returnList.Add(so.uniqueId);
                }
            }
        }

        return returnList;
    }

    public static List<T> getComponentsFromIDs<T>(List<int> IDs) where T : Component
    {
        List<T> returnList = new List<T>();
        for (int i = 0; i < IDs.Count; i++)
        {
            // IDs missing from the dictionary are dropped silently; only present but destroyed
            // transforms are logged.
            if (Core.saveManager.uniqueIdDict.ContainsKey(IDs[i]))
            {
                Transform _t = Core.saveManager.uniqueIdDict[IDs[i]];
                if (_t != null)
                {
                    T comp = _t.GetComponent<T>();
                    if (comp != null)
                    {
                        returnList.Add(comp);
                    }
                    else
                    {
                        Debug.Log("Component type not found!", _t.gameObject);
                    }
                }
                else
                {
                    Debug.Log("Transform ID " + IDs[i] + " not found!");
                }
            }
        }

        return returnList;
    }

    public static Mesh copyMesh(this Mesh _mesh)
    {

        if (_mesh == null)
            return null;

        Mesh copyMesh = new Mesh();

        // Vertices are set before triangles so the triangle indices refer to existing vertices.
        // The Mesh getters return new arrays, so the copy shares none with the source.
        copyMesh.vertices = _mesh.vertices;
        copyMesh.triangles = _mesh.triangles;
        copyMesh.uv = _mesh.uv;
        copyMesh.normals = _mesh.normals;
        copyMesh.colors = _mesh.colors;
        copyMesh.tangents = _mesh.tangents;

        return copyMesh;
    }

    /// <summary>
    /// Flattens to x, y, z; fromSimpleVect3 reads back the same order and needs at least three
    /// elements.
    /// </summary>
    public static float[] toSimpleVect3(Vector3 vect)
    {

        float[] array = new float[3];
        array[0] = vect.x;
        array[1] = vect.y;
        array[2] = vect.z;

        return array;
    }

    public static Vector3 fromSimpleVect3(float[] array)
    {

        return new Vector3(array[0], array[1], array[2]);
    }

    /// <summary>
    /// Keeps only x and y; fromSimpleVect2 rebuilds with z set to 0.
    /// </summary>
    public static float[] toSimpleVect2(Vector3 vect)
    {

        float[] array = new float[2];
        array[0] = vect.x;
        array[1] = vect.y;

        return array;
    }

    public static Vector3 fromSimpleVect2(float[] array)
    {

        return new Vector3(array[0], array[1]);
    }

    /// <summary>
    /// Stored as x, y, z, w, the order fromSimpleRot reads back.
    /// </summary>
    public static float[] toSimpleRot(Quaternion quat)
    {

        float[] array = new float[4];
        array[0] = quat.x;
        array[1] = quat.y;
        array[2] = quat.z;
        array[3] = quat.w;

        return array;
    }

    public static Quaternion fromSimpleRot(float[] array)
    {

        return new Quaternion(array[0], array[1], array[2], array[3]);
    }

    public static void DestroyChildren(this Transform t)
    {
        // The children are copied to a list before destroying. Destroy takes effect at the end of
        // the frame, so the children still exist until then.
        foreach (Transform child in t.Cast<Transform>().ToList())
            Object.Destroy(child.gameObject);
    }
}
