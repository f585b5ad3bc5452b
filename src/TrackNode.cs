/*
 * Builds an endless procedural track from a chain of node objects, each owning the spline segment
 * from itself to its successor. CreateNext clones the current node a fixed spacing ahead with
 * random yaw, pitch and roll, records it in a ten-slot static ring, and starts the polygonize
 * coroutine on the node two steps back. That coroutine waits for its predecessor's run, picks a
 * crossing type, builds a Catmull-Rom terrain mesh with fences, merges older neighbours' meshes,
 * and scatters props, pickups and coins. Static state, such as the ring, the last fence posts, the
 * crossing counters and the pickup threshold, is shared by all nodes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each instance is one node. Its GameObject carries the MeshFilter and MeshCollider that
/// polygonize and the merge step write to, and spawned props are parented under it so they move and
/// are destroyed with it.
/// </summary>
public class TrackNode : MonoBehaviour {
    /// <summary>
    /// Crossing kinds a node can hold. None sits at ordinal 10, after the ten values that
    /// ResetTrackNodes seeds as counter keys. HayStart, BeforeBarn and Barn force the next node's
    /// type, giving the chains HayStart then HayEnd, and BeforeBarn then Barn then AfterBarn.
    /// </summary>
    private enum CrossingType { River, Road, Train, CornField, Meadow, HayStart, HayEnd, BeforeBarn, Barn, AfterBarn, None };

    /// <summary>
    /// Ring of the ten most recently created nodes. AddTrackNode overwrites the oldest slot once
    /// all ten are used, and slots are null after a reset.
    /// </summary>
    private static TrackNode[] trackNodes = new TrackNode[10];
    /// <summary>
    /// Slot the next AddTrackNode call writes; it stays in 0..9.
    /// </summary>
    private static int trackNodeIndex = 0;

    /// <summary>
    /// Global track distance, in the same units as number * nodeSpacing, at or past which the next
    /// pickup is placed. polygonize advances it by 250 to 600 after each placement attempt, and
    /// ResetTrackNodes leaves it untouched.
    /// </summary>
    public static float nextPickup = 250f;
    private const float minPickupSpacing = 250f;
    private const float maxPickupSpacing = 600f;
    
    /// <summary>
    /// Prefabs and prefab arrays assigned in the inspector. Random picks index them with
    /// Random.Range(0, Length), so any array used on a path that is taken needs at least one entry;
    /// only some spawn sites check Length first.
    /// </summary>
    [SerializeField]
    private FencePost[] fencePostObj;
    [SerializeField]
    private FencePost tallFencePostObj;
    [SerializeField]
    private FenceBoard[] fenceBoardObj;
    [SerializeField]
    private Water waterObj;
    [SerializeField]
    private Bridge bridgeObj;
    [SerializeField]
    private GameObject[] insideObjs;
    [SerializeField]
    private GameObject[] outsideObjs;
    [SerializeField]
    private GameObject[] waterObjs;
    [SerializeField]
    private GameObject cornObj;
    [SerializeField]
    private GameObject[] rockObjs;
    [SerializeField]
    private GameObject windmillObj;
    [SerializeField]
    private Bridge trainTracksObj;
    [SerializeField]
    private GameObject trainSignObj;
    [SerializeField]
    private GameObject trainCrossingObj;
    [SerializeField]
    private GameObject[] insideSetDressings;
    [SerializeField]
    private GameObject[] outsideSetDressings;
    [SerializeField]
    private GameObject[] largeObjs;
    [SerializeField]
    private GameObject[] hayObjs;
    [SerializeField]
    private GameObject debugObj;
    [SerializeField]
    private GameObject[] meadowAnimals;
    [SerializeField]
    private GameObject[] meadowObjs;
    [SerializeField]
    private GameObject[] wheatAnimals;
    [SerializeField]
    private GameObject airCoinObj;
    [SerializeField]
    private GameObject coinObj;
    [SerializeField]
    private GameObject[] pickupObjs;
    [SerializeField]
    private GameObject keyObj;
    [SerializeField]
    private GameObject[] haySetDressings;
    [SerializeField]
    private GameObject trainDingObj;
    [SerializeField]
    private Barn barnPrefab;
    [SerializeField]
    private GameObject treePrefab;

    /// <summary>
    /// Last fence post placed on each side. They are static so that one node's fence joins its
    /// boards to the final post of the previous node's run; null means the next post starts a new
    /// run. This is why nodes must be polygonized strictly in order.
    /// </summary>
    private static FencePost leftPost = null;
    private static FencePost rightPost = null;

    /// <summary>
    /// For each crossing type, how many polygonized nodes ago it was last chosen: every run
    /// increments all keys and zeroes the chosen one. The corn/meadow and train/barn choices read
    /// keys that ResetTrackNodes seeds, and reading a missing key throws, so the reset must run
    /// first.
    /// </summary>
    private static Dictionary<CrossingType, int> crossingTypeTracking = new Dictionary<CrossingType, int>();

    /// <summary>
    /// Neighbour links of the chain. CreateNext sets prevNode on the clone, and CleanUp clears the
    /// link two nodes back. This node's spline segment runs from this node to nextNode.
    /// </summary>
    private TrackNode prevNode;
    public TrackNode nextNode;

    /// <summary>
    /// Animals registered against this node. Shift moves only those with no parent, since parented
    /// ones follow their parent's transform.
    /// </summary>
    private List<Animal> animals = new List<Animal>();

    /// <summary>
    /// Roll in degrees, derived from this node's yaw in CreateNext. It is applied to this node's
    /// transform only when this node creates its own successor.
    /// </summary>
    private float roll;

    /// <summary>
    /// World-space copy of the last vertex row, taken before the vertices are converted to local
    /// space. The successor uses it as its first row so both meshes share an identical seam, and
    /// Shift moves it with the world.
    /// </summary>
    private List<Vector3> endContour;
    private List<Vector3> endNormals;
    /// <summary>
    /// Position in the chain. number * nodeSpacing is the track distance at this node, which drives
    /// fence noise, obstacle ramps and pickup timing.
    /// </summary>
    public int number;

    /// <summary>
    /// This node's own mesh data, in its local space once polygonize finishes. It is kept so later
    /// nodes can merge it and RePolygonize can rebuild from it.
    /// </summary>
    private List<Vector3> verts;
    private List<Vector2> uvs;
    private List<Color32> colors;
    private List<int> tris;

    /// <summary>
    /// Track settings shared by all nodes and set outside this class. segmentDivisions is the
    /// number of steps along a segment and contourDivisions the number of quads across it, so each
    /// row holds contourDivisions + 1 vertices.
    /// </summary>
    public static float nodeSpacing;
    public static float width;
    public static int segmentDivisions;
    public static int contourDivisions;
    public static float maxLocalPitch;
    public static float maxGlobalPitch;
    public static float maxLocalYaw;
    public static AnimationCurve mainContour;
    public static float maxRoll;
    public static float maxHeight;

    /// <summary>
    /// Handle of the running polygonize coroutine. The successor's polygonize yields on it, so
    /// nodes are built one after another.
    /// </summary>
    private Coroutine polygonizeCoroutine;

    /// <summary>
    /// Row range of this node's crossing, in segment-division units, chosen in polygonize.
    /// </summary>
    private int crossingStartSegment;
    private int crossingEndSegment;
    [SerializeField]
    private CrossingType crossingType;

    /// <summary>
    /// Track distances over which ObstacleSpacing ramps from its sparse spacing to its dense
    /// spacing.
    /// </summary>
    private const float obstacleSpacingRampStart = 100f;
    private const float obstacleSpacingRampEnd = 2000f;

    /// <summary>
    /// Frame delay handed to the next StaggeredInstantiate call; reset to 0 at the start of each
    /// polygonize run.
    /// </summary>
    private int staggeredInstantiateFrames;
    
    /// <summary>
    /// Last non-zero spline direction found by Forward, shared by all nodes.
    /// </summary>
    public static Vector3 forward;

    /// <summary>
    /// Track distances over which FenceParameters narrows the fence corridor.
    /// </summary>
    private float fenceWidthRampStart = 50f;
    private float fenceWidthRampEnd = 200f;

    /// <summary>
    /// Written by Forward. centerPt is the fence-corridor centre on the spline at the queried
    /// position, center is a plane through it facing sideways, and debugPt is the same point raised
    /// 3 units.
    /// </summary>
    public static Vector3 debugPt;

    public static Plane center;
    public static Vector3 centerPt;

    /// <summary>
    /// Returns the live ring array itself, so callers see later writes and may find null slots.
    /// </summary>
    public static TrackNode[] TrackNodes () {
        return trackNodes;
    }

    /// <summary>
    /// Clears the ring and reseeds the crossing counters with zero for ordinals 0..9, River through
    /// AfterBarn. None is not seeded; it is added the first time a node picks it, because setting
    /// through the indexer adds a missing key.
    /// </summary>
    public static void ResetTrackNodes () {
        for (int i = 0; i < trackNodes.Length; i++) {
            trackNodes[i] = null;
        }

        trackNodeIndex = 0;

        crossingTypeTracking.Clear();
        for (int i = 0; i < 10; i++) {
            crossingTypeTracking.Add((CrossingType)i, 0);
        }
    }
    
    /// <summary>
    /// Moves every active, enabled node still held in the ring by the same offset. Nodes that have
    /// dropped out of the ring are not moved.
    /// </summary>
    public static void ShiftAll (Vector3 shift) {
        for (int i = 0; i < trackNodes.Length; i++) {
            TrackNode tn = trackNodes[i];
            if (tn != null && tn.isActiveAndEnabled) {
                tn.Shift(shift);
            }
        }
    }

    /// <summary>
    /// Logs the name and number of each ring slot that holds a node.
    /// </summary>
    public static void PrintAll () {
        for (int i = 0; i < trackNodes.Length; i++) {
            TrackNode tn = trackNodes[i];
            if (tn != null) {
                Debug.Log(tn.name + " (" + tn.number.ToString() + ")");
            }
        }
    }

    /// <summary>
    /// Ignores an animal that is already registered, so the list holds no duplicates.
    /// </summary>
    public void AddAnimal (Animal a) {
        if (!animals.Contains(a)) {
            animals.Add(a);
        }
    }

    /// <summary>
    /// Removing an animal that was never registered does nothing.
    /// </summary>
    public void RemoveAnimal (Animal a) {
        if (animals.Contains(a)) {
            animals.Remove(a);
        }
    }

    /// <summary>
    /// Writes the current slot and advances with wrap-around. For example, after the tenth call the
    /// index returns to 0, and the eleventh call overwrites the first node stored.
    /// </summary>
    public static void AddTrackNode (TrackNode tn) {
        trackNodes[trackNodeIndex] = tn;
        trackNodeIndex = (trackNodeIndex + 1) % trackNodes.Length;
    }

    /// <summary>
    /// Returns the existing successor if there is one, so repeated calls create at most one.
    /// Otherwise it clones this node's GameObject, moves the clone nodeSpacing along this node's
    /// forward, turns it by a random yaw and a pitch in [-maxLocalPitch, 0], and links the two
    /// nodes.
    /// </summary>
    public TrackNode CreateNext () {
        if (nextNode != null) {
            return nextNode;
        }

        GameObject g = Instantiate(gameObject);
        g.name = "Node" + number.ToString();
        // Passing true keeps the clone's world pose while it takes the same parent.
        g.transform.SetParent(transform.parent, true);
        // The clone starts at this node's pose, so the offset follows this node's forward, not the
        // clone's turned one.
        g.transform.position += transform.forward * nodeSpacing;
        float yaw = Random.Range(-maxLocalYaw, maxLocalYaw);
        g.transform.Rotate(new Vector3(Random.Range(-maxLocalPitch, 0f), yaw, 0f), Space.Self);

        // Pitch is measured as the angle between forward and its horizontal projection. If it
        // exceeds maxGlobalPitch, the clone is laid flat rather than clamped to the limit.
        Vector3 flatForward = new Vector3(g.transform.forward.x, 0f, g.transform.forward.z);
        float currentPitch = Vector3.Angle(flatForward, g.transform.forward);
        if (currentPitch > maxGlobalPitch) {
            // Fix pitch
            g.transform.forward = flatForward;
        }
        
        currentPitch = Vector3.Angle(flatForward, g.transform.forward);

        TrackNode tn = g.GetComponent<TrackNode>();
        // Roll opposes yaw in proportion: yaw = maxLocalYaw / 2 gives roll = -maxRoll / 2, and yaw
        // 0 gives no roll. It is only stored here, to be applied when the clone creates its own
        // successor.
        tn.roll = (-yaw / maxLocalYaw) * maxRoll;
        tn.prevNode = this;
        nextNode = tn;

        // Rolling about the local z axis leaves this node's forward unchanged and only tilts its
        // up vector, which the spline uses to orient the surface.
        transform.Rotate(new Vector3(0f, 0f, roll));

        // The node two back is the first whose four control nodes (its predecessor, itself and the
        // two after it) now exist with their roll applied, so its segment is meshed now. This
        // node's own segment waits for two more CreateNext calls.
        if (prevNode != null && prevNode.prevNode != null) {
            prevNode.prevNode.Polygonize();
        }

        tn.number = number + 1;

        AddTrackNode(tn);

        return tn;
    }

    /// <summary>
    /// Keeps the coroutine handle so the successor's polygonize can yield on it.
    /// </summary>
    private void Polygonize () {
        polygonizeCoroutine = StartCoroutine(polygonize());
    }

    /// <summary>
    /// Maps a track distance to the fence corridor in U, where 0 is the left edge and 1 the right.
    /// width is the half-width and center the middle, so posts sit at center ± width. Between
    /// distances 50 and 200 the half-width range narrows from [0.3, 0.4] to [0.15, 0.35]. Example
    /// at distance 0 with both noise values 0.5: width = 0.35 and center = 0.5 × 0.3 + 0.35 = 0.5,
    /// so posts sit at 0.15 and 0.85. The result depends only on distance, so adjacent nodes agree
    /// on their shared row.
    /// </summary>
    private void FenceParameters (float progress, out float width, out float center) {
        float p = Mathf.Clamp((progress - fenceWidthRampStart) / (fenceWidthRampEnd - fenceWidthRampStart), 0f, 1f);
        float min = Mathf.Lerp(0.3f, 0.15f, p);
        float max = Mathf.Lerp(0.4f, 0.35f, p);
        width = Mathf.PerlinNoise(progress * 0.01f, progress * 0.005f) * (max - min) + min;
        // Scaling the noise by 1 − 2 × width keeps center − width and center + width inside [0, 1]
        // for noise in [0, 1]. Callers still clamp the post positions.
        center = (Mathf.PerlinNoise(progress * 0.025f, 0f) * (1f - 2f * width)) + width;
    }

    /// <summary>
    /// Builds this node's segment in stages: choose the crossing, build vertex rows with fences,
    /// triangulate, merge older meshes into the predecessor, assign this mesh and collider, then
    /// spawn props, pickups and coins. From node 3 on it yields every other row, and while merging
    /// it yields every 25 vertices, to spread the cost over frames. It needs nextNode set and reads
    /// prevNode's endContour and crossingType.
    /// </summary>
    private IEnumerator polygonize () {
        // Yielding on another coroutine's handle resumes only after that coroutine completes, so
        // prevNode's endContour, its crossingType and the static fence posts are final before they
        // are used.
        if (prevNode != null && prevNode.polygonizeCoroutine != null) {
            yield return prevNode.polygonizeCoroutine;
        }

        // Restarts the spawn stagger, so this run's first StaggeredInstantiate call spawns without
        // waiting.
        staggeredInstantiateFrames = 0;

        // Chained types follow their predecessor without any random draw.
        if (prevNode != null && prevNode.crossingType == CrossingType.HayStart) {
            crossingType = CrossingType.HayEnd;
        } else if (prevNode != null && prevNode.crossingType == CrossingType.BeforeBarn) {
            crossingType = CrossingType.Barn;
        } else if (prevNode != null && prevNode.crossingType == CrossingType.Barn) {
            crossingType = CrossingType.AfterBarn;
        } else {
            crossingType = CrossingType.None;

            // Random.Range with ints excludes the maximum, so the draw is 0..7: three in eight
            // give corn field or meadow, two in eight a river, two in eight a train or barn chain,
            // and one in eight nothing. Each of these picks falls back to None when the previous
            // node already has a crossing, so a randomly picked crossing only follows a node
            // without one.
            switch (Random.Range(0, 8)) {
                case 0:
                case 1:
                case 2:
                    if (prevNode != null && prevNode.crossingType != CrossingType.None) {
                        crossingType = CrossingType.None;
                    } else {
                        CrossingType majorCrossingType;
                        CrossingType minorCrossingType;
                        // Picks whichever of the pair was chosen longer ago according to the
                        // counters. For example, corn field last chosen 3 nodes ago and meadow 5
                        // nodes ago gives meadow. Ties are broken by a coin flip, so the two types
                        // roughly alternate.
                        if (crossingTypeTracking[CrossingType.CornField] > crossingTypeTracking[CrossingType.Meadow]) {
                            majorCrossingType = CrossingType.CornField;
                            minorCrossingType = CrossingType.Meadow;
                        } else if (crossingTypeTracking[CrossingType.CornField] < crossingTypeTracking[CrossingType.Meadow]) {
                            majorCrossingType = CrossingType.Meadow;
                            minorCrossingType = CrossingType.CornField;
                        } else {
                            if (Random.Range(0, 2) == 0) {
                                majorCrossingType = CrossingType.CornField;
                                minorCrossingType = CrossingType.Meadow;
                            } else {
                                majorCrossingType = CrossingType.Meadow;
                                minorCrossingType = CrossingType.CornField;
                            }
                        }
                        crossingType = majorCrossingType;
                    }
                    break;
                case 3:
                case 4:
                    if (prevNode != null && prevNode.crossingType != CrossingType.None) {
                        crossingType = CrossingType.None;
                    } else {
                        crossingType = CrossingType.River;
                    }
                    break;
                case 5:
                case 6:
                    if (prevNode != null && prevNode.crossingType != CrossingType.None) {
                        crossingType = CrossingType.None;
                    } else {
                        CrossingType majorCrossingType;
                        CrossingType minorCrossingType;
                        // The same balancing, between a train crossing and the start of the barn
                        // chain.
                        if (crossingTypeTracking[CrossingType.Train] > crossingTypeTracking[CrossingType.BeforeBarn]) {
                            majorCrossingType = CrossingType.Train;
                            minorCrossingType = CrossingType.BeforeBarn;
                        } else if (crossingTypeTracking[CrossingType.Train] < crossingTypeTracking[CrossingType.BeforeBarn]) {
                            majorCrossingType = CrossingType.BeforeBarn;
                            minorCrossingType = CrossingType.Train;
                        } else {
                            if (Random.Range(0, 2) == 0) {
                                majorCrossingType = CrossingType.Train;
                                minorCrossingType = CrossingType.BeforeBarn;
                            } else {
                                majorCrossingType = CrossingType.BeforeBarn;
                                minorCrossingType = CrossingType.Train;
                            }
                        }
                        crossingType = majorCrossingType;

                    }
                    break;
                default:
                    crossingType = CrossingType.None;
                    break;
            }
        }

        // Nodes 0 and 1 never get a crossing.
        if (number <= 1) {
            crossingType = CrossingType.None;
        }

        // Copying the keys lets the loop write values without enumerating the dictionary it is
        // changing.
        List<CrossingType> keys = new List<CrossingType>(crossingTypeTracking.Keys);
        foreach (CrossingType key in keys) {
            crossingTypeTracking[key] = crossingTypeTracking[key] + 1;
        }
        // The chosen type's counter restarts at 0 after the increment. This is also where None
        // becomes a key, the first time it is chosen.
        crossingTypeTracking[crossingType] = 0;
        keys.Clear();

        // Crossing rows start in [segmentDivisions / 3, segmentDivisions / 2) and, except for
        // trains, end 3 to 9 rows later and before segmentDivisions − 1. Example with 30
        // divisions: the start is 10..14, and a start of 12 gives an end of 15..21. A train
        // crossing is one row long.
        crossingStartSegment = Random.Range(segmentDivisions / 3, segmentDivisions / 2);
        crossingEndSegment = crossingType == CrossingType.Train ? crossingStartSegment + 1 : Random.Range(crossingStartSegment + 3, Mathf.Min(segmentDivisions - 1, crossingStartSegment + 10));

        int crossingLength = crossingEndSegment - crossingStartSegment;

        // Crossing rows converted to track distance, so the fence corridor can be sampled where
        // the crossing starts and where it ends.
        float crossingStartProgress = number * nodeSpacing + ((float)crossingStartSegment / segmentDivisions) * nodeSpacing;
        float crossingEndProgress = number * nodeSpacing + ((float)crossingEndSegment / segmentDivisions) * nodeSpacing;
        float minCrossingU = 0f;
        float maxCrossingU = 1f;

        float cw;
        float cc;
        // The crossing's U range is the overlap of the fence corridor at its first and last rows,
        // which keeps the crossing inside both fences.
        FenceParameters(crossingStartProgress, out cw, out cc);
        minCrossingU = cc - cw;
        maxCrossingU = cc + cw;

        FenceParameters(crossingEndProgress, out cw, out cc);
        minCrossingU = Mathf.Max(minCrossingU, cc - cw);
        maxCrossingU = Mathf.Min(maxCrossingU, cc + cw);

        // The crossing is 2 or 3 contour steps wide. Example with 20 contour divisions and an
        // overlap of 0.2..0.8: contours 4..16, and a start drawn from 4 up to below 16 − width.
        // The result is then clamped to [2, contourDivisions − 2].
        int cWidth = Random.Range(2, 4);
        int crossingStartContour = (int)Mathf.Round(minCrossingU * contourDivisions);
        int crossingEndContour = (int)Mathf.Round(maxCrossingU * contourDivisions);

        crossingStartContour = Random.Range(crossingStartContour, crossingEndContour - cWidth);
        crossingEndContour = crossingStartContour + cWidth;

        if (crossingStartContour < 2) {
            crossingStartContour = 2;
        }

        if (crossingEndContour >= contourDivisions - 2) {
            crossingEndContour = contourDivisions - 2;
        }

        // Clamping the end can shrink the gap, so one step is added toward whichever side has
        // room.
        if (crossingEndContour - crossingStartContour <= 1) {
            if (crossingStartContour <= 2) {
                crossingEndContour++;
            } else {
                crossingStartContour--;
            }
        }

        // Normalized crossing rectangle, V along the track and U across it, used later to keep
        // props off the crossing.
        float crossingStartV = (float)crossingStartSegment / segmentDivisions;
        float crossingEndV = (float)crossingEndSegment / segmentDivisions;
        float crossingStartU = (float)crossingStartContour / contourDivisions;
        float crossingEndU = (float)crossingEndContour / contourDivisions;

        // Corner points for a bridge or for the train tracks, filled in while the crossing's
        // boundary rows are built.
        Vector3 bridgeP0 = Vector3.zero;
        Vector3 bridgeP1 = Vector3.zero;
        Vector3 bridgeP2 = Vector3.zero;
        Vector3 bridgeP3 = Vector3.zero;

        // Catmull-Rom control points: the previous node, this node, the next node and the one
        // after it. A missing end neighbour is mirrored through the adjacent node; with no
        // prevNode, for example, p0 = 2·p1 − p2, so the curve still passes through p1 and p2.
        Vector3 p0 = prevNode != null ? prevNode.transform.position : transform.position + (transform.position - nextNode.transform.position);
        Vector3 p1 = transform.position;
        Vector3 p2 = nextNode.transform.position;
        Vector3 p3 = nextNode.nextNode != null ? nextNode.nextNode.transform.position : nextNode.transform.position + (nextNode.transform.position - transform.position);

        // Up vectors are interpolated with the same spline, so the surface tilts smoothly with
        // each node's roll. The interpolated vector is not normalized.
        Vector3 up0 = prevNode != null ? prevNode.transform.up : transform.up + (transform.up - nextNode.transform.up);
        Vector3 up1 = transform.up;
        Vector3 up2 = nextNode.transform.up;
        Vector3 up3 = nextNode.nextNode != null ? nextNode.nextNode.transform.up : nextNode.transform.up + (nextNode.transform.up - transform.up);
        
        verts = new List<Vector3>();
        uvs = new List<Vector2>();
        colors = new List<Color32>();
        tris = new List<int>();
        
        List<Vector3> waterStart = new List<Vector3>();
        List<Vector3> waterEnd = new List<Vector3>();
        
        // Each side has a one-in-eight chance that a river bank keeps its full height instead of
        // dipping.
        bool leftSlope = Random.Range(0, 8) == 0;
        bool rightSlope = Random.Range(0, 8) == 0;
        
        // One vertex row per division step, segmentDivisions + 1 rows in all, so the last row lies
        // at t = 1, on the next node.
        for (int i = 0; i < segmentDivisions + 1; i++) {
            // From node 3 on, the build pauses at the end of every odd row; the first three nodes
            // are built without pausing.
            if (number > 2 && i % 2 == 1) {
                yield return new WaitForEndOfFrame();
            }

            // Track distance of this row. Both nodes compute the same value for a shared seam row,
            // so their fence positions match.
            float progress = number * nodeSpacing + nodeSpacing * ((float)i / segmentDivisions);
            float fenceWidth, fenceCenter;
            FenceParameters(progress, out fenceWidth, out fenceCenter);
            float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
            float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

            float t = (float)i / segmentDivisions;
            // Catmull-Rom position at t: t = 0 gives p1 and t = 1 gives p2.
            Vector3 q = 0.5f * (
                (2f * p1) + 
                (-p0 + p2) * t + 
                (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t + 
                (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
            );
            Vector3 up = 0.5f * (
                (2f * up1) +
                (-up0 + up2) * t +
                (2f * up0 - 5f * up1 + 4f * up2 - up3) * t * t +
                (-up0 + 3f * up1 - 3f * up2 + up3) * t * t * t
            );
            // Tangent by forward difference to the next row, or by backward difference on the last
            // row, which has no next row.
            Vector3 tangent;
            if (i != segmentDivisions) {
                float t1 = (float)(i + 1) / segmentDivisions;
                Vector3 q1 = 0.5f * (
                    (2f * p1) + 
                    (-p0 + p2) * t1 + 
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t1 * t1 + 
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t1 * t1 * t1
                );
                tangent = (q1 - q);
            } else {
                float t1 = (float)(i - 1) / segmentDivisions;
                Vector3 q1 = 0.5f * (
                    (2f * p1) + 
                    (-p0 + p2) * t1 + 
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t1 * t1 + 
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t1 * t1 * t1
                );
                tangent = (q - q1);
            }

            // Unit vector toward the U = 0 side. In Unity's left-handed frame, Cross(forward, up)
            // points to the left.
            Vector3 left = Vector3.Cross(tangent, up).normalized;

            // Row 0 reuses the predecessor's last row exactly, so the seam has no gap. It places
            // no fence posts and takes V = 0, or V = 1 for HayEnd, whose HayStart predecessor ends
            // at 1; both match the predecessor's last-row UVs.
            if (i == 0 && prevNode != null) {
                for (int j = 0; j < prevNode.endContour.Count; j++) {
                    verts.Add(prevNode.endContour[j]);
                    float cy = (float)j / contourDivisions;
                    if (crossingType == CrossingType.HayEnd) {
                        uvs.Add(new Vector2(cy, 1f));
                    } else {
                        uvs.Add(new Vector2(cy, 0f));
                    }
                    // Vertex alpha by crossing type: 255 for None and Train, 0 for hay, 51 for the
                    // rest. Red and green carry the left and right post U, and blue the vertex's
                    // U, each scaled to a byte.
                    byte detail = 0;
                    switch (crossingType) {
                        case CrossingType.Train:
                        case CrossingType.None:
                            detail = 255;
                            break;
                        case CrossingType.HayStart:
                        case CrossingType.HayEnd:
                            break;
                        default:
                            detail = 51;
                            break;
                    }
                    colors.Add(new Color32((byte)(leftPostX * 255), (byte)(rightPostX * 255), (byte)(cy * 255), detail));
                }
                continue;
            }

            // l and r are the track edges at ±width/2. contourA and contourB are one contour step
            // in from each edge, and posts are placed between them.
            Vector3 l = q + left * width * 0.5f;
            Vector3 r = q - left * width * 0.5f;
            Vector3 contourA = Vector3.Lerp(l, r, 1f / contourDivisions);
            Vector3 contourB = Vector3.Lerp(r, l, 1f / contourDivisions);
            
            // Posts go on even rows and on a crossing's first and last rows.
            if (i % 2 == 0 || (crossingType != CrossingType.None && (i == crossingStartSegment || i == crossingEndSegment))) {
                // fence posts
                if (crossingType != CrossingType.None && i > crossingStartSegment && i < crossingEndSegment) {
                    // Rows strictly inside a crossing break the fence run.
                    leftPost = null;
                } else if (crossingType == CrossingType.None || leftPost != null) {
                    Vector3 postPosition = Vector3.Lerp(contourA, contourB, leftPostX);
                    // The post spawns 5 units above the row with a small random jitter.
                    // SnapToSurface is called on every post only after this node's collider is
                    // built, near the end.
                    FencePost fp = ObjectPoolManager.CreatePooled(fencePostObj[Random.Range(0, fencePostObj.Length)].gameObject, postPosition + new Vector3(Random.Range(-0.1f, 0.1f), 0f, Random.Range(-0.1f, 0.1f)) + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                    FencePost firstPost = fp;
                    fp.transform.SetParent(transform);
                    // Two boards join the previous post to this one, and each board is registered
                    // with both posts.
                    if (leftPost != null) {
                        FenceBoard fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                        fb.Setup(leftPost, fp, false, false);
                        leftPost.AddBoard(fb);
                        fp.AddBoard(fb);
                        fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                        fb.Setup(leftPost, fp, true, false);
                        leftPost.AddBoard(fb);
                        fp.AddBoard(fb);

                        // On a crossing node, except on the left side of a barn, the run is closed
                        // off with tall posts every 4 units from this post toward contourA, until
                        // one is within 2 units. With 9 units to go, for example, posts land 4 and
                        // 8 units out and the loop stops 1 unit short.
                        if (crossingType != CrossingType.None && crossingType != CrossingType.Barn) {
                            Vector3 endingPos = contourA;
                            Vector3 pDir = endingPos - postPosition;
                            float pd = Vector3.Distance(postPosition, endingPos);
                            pDir.Normalize();
                            if (pd > 2f) {
                                while (pd > 2f) {
                                    postPosition += pDir * 4f;
                                    FencePost midpoint = ObjectPoolManager.CreatePooled(tallFencePostObj.gameObject, postPosition + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                                    midpoint.transform.SetParent(transform);
                                    fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                    fb.Setup(fp, midpoint, false, false);
                                    fp.AddBoard(fb);
                                    midpoint.AddBoard(fb);
                                    fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                    fb.Setup(fp, midpoint, true, false);
                                    fp.AddBoard(fb);
                                    midpoint.AddBoard(fb);
                                    fp = midpoint;
                                    pd = Vector3.Distance(postPosition, endingPos);
                                }
                            }
                        }
                    } else if (crossingType == CrossingType.None) {
                        Vector3 endingPos = contourA;
                        Vector3 pDir = endingPos - postPosition;
                        float pd = Vector3.Distance(postPosition, endingPos);
                        pDir.Normalize();
                        if (pd > 2f) {
                            while (pd > 2f) {
                                postPosition += pDir * 4f;
                                FencePost midpoint = ObjectPoolManager.CreatePooled(tallFencePostObj.gameObject, postPosition + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                                midpoint.transform.SetParent(transform);
                                FenceBoard fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                fb.Setup(fp, midpoint, false, true);
                                fp.AddBoard(fb);
                                midpoint.AddBoard(fb);
                                fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                fb.Setup(fp, midpoint, true, true);
                                fp.AddBoard(fb);
                                midpoint.AddBoard(fb);
                                fp = midpoint;
                                pd = Vector3.Distance(postPosition, endingPos);
                            }
                        }
                    }

                    // On crossing nodes the run always ends here, so later rows of the node place
                    // no posts. On plain nodes this row's post, not the last tall post, is the one
                    // the next row's boards connect to.
                    if (crossingType != CrossingType.None) {
                        leftPost = null;
                    } else if (crossingType != CrossingType.None && i == crossingStartSegment) {
                        leftPost = null;
                    } else {
                        leftPost = firstPost;
                    }
                } else {
                    leftPost = null;
                }

                // The right side mirrors the left, with its wall built toward contourB and no barn
                // exception.
                if (crossingType != CrossingType.None && i > crossingStartSegment && i < crossingEndSegment) {
                    rightPost = null;
                } else if (crossingType == CrossingType.None || rightPost != null) {
                    Vector3 postPosition = Vector3.Lerp(contourA, contourB, rightPostX);
                    FencePost fp = ObjectPoolManager.CreatePooled(fencePostObj[Random.Range(0, fencePostObj.Length)].gameObject, postPosition + new Vector3(Random.Range(-0.1f, 0.1f), 0f, Random.Range(-0.1f, 0.1f)) + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                    FencePost secondPost = fp;
                    fp.transform.SetParent(transform);
                    if (rightPost != null) {
                        FenceBoard fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                        fb.Setup(rightPost, fp, false, true);
                        rightPost.AddBoard(fb);
                        fp.AddBoard(fb);
                        fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                        fb.Setup(rightPost, fp, true, true);
                        rightPost.AddBoard(fb);
                        fp.AddBoard(fb);

                        if (crossingType != CrossingType.None) {
                            Vector3 endingPos = contourB;
                            Vector3 pDir = endingPos - postPosition;
                            float pd = Vector3.Distance(postPosition, endingPos);
                            pDir.Normalize();
                            if (pd > 2f) {
                                while (pd > 2f) {
                                    postPosition += pDir * 4f;
                                    FencePost midpoint = ObjectPoolManager.CreatePooled(tallFencePostObj.gameObject, postPosition + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                                    midpoint.transform.SetParent(transform);
                                    fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                    fb.Setup(fp, midpoint, false, true);
                                    fp.AddBoard(fb);
                                    midpoint.AddBoard(fb);
                                    fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                    fb.Setup(fp, midpoint, true, true);
                                    fp.AddBoard(fb);
                                    midpoint.AddBoard(fb);
                                    fp = midpoint;
                                    pd = Vector3.Distance(postPosition, endingPos);
                                }
                            }
                        }
                    } else if (crossingType == CrossingType.None) {
                        Vector3 endingPos = contourB;
                        Vector3 pDir = endingPos - postPosition;
                        float pd = Vector3.Distance(postPosition, endingPos);
                        pDir.Normalize();
                        if (pd > 2f) {
                            while (pd > 2f) {
                                postPosition += pDir * 4f;
                                FencePost midpoint = ObjectPoolManager.CreatePooled(tallFencePostObj.gameObject, postPosition + up * 5f, Quaternion.LookRotation(tangent, up)).GetComponent<FencePost>();
                                midpoint.transform.SetParent(transform);
                                FenceBoard fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                fb.Setup(fp, midpoint, false, false);
                                fp.AddBoard(fb);
                                midpoint.AddBoard(fb);
                                fb = ObjectPoolManager.CreatePooled(fenceBoardObj[Random.Range(0, fenceBoardObj.Length)].gameObject, transform.position, transform.rotation).GetComponent<FenceBoard>();
                                fb.Setup(fp, midpoint, true, false);
                                fp.AddBoard(fb);
                                midpoint.AddBoard(fb);
                                fp = midpoint;
                                pd = Vector3.Distance(postPosition, endingPos);
                            }
                        }
                    }

                    if (crossingType != CrossingType.None) {
                        rightPost = null;
                    } else if (crossingType != CrossingType.None && i == crossingStartSegment) {
                        rightPost = null;
                    } else {
                        rightPost = secondPost;
                    }
                } else {
                    rightPost = null;
                }
            }

            // One vertex per contour step, contourDivisions + 1 across the row. j = 0 and j =
            // contourDivisions are outer skirt vertices, and the rest follow the terrain profile.
            for (int j = 0; j < contourDivisions + 1; j++) {
                float contourHeight = 0f;
                // Inside crossing rows the terrain is offset: a river dips along a half sine, and
                // road and train beds are raised. Example for a river over 6 rows: row 3 gives 3/6
                // = 0.5 and sin(1.5π) = −1, so the dip is −3 at its middle and 0 at both ends.
                if (i >= crossingStartSegment && i <= crossingEndSegment) {
                    switch (crossingType) {
                        case CrossingType.River:
                            contourHeight = (3f * Mathf.Sin(Mathf.PI * ((float)(i - crossingStartSegment) / crossingLength) + Mathf.PI));
                            break;
                        case CrossingType.Road:
                            contourHeight = 0.5f;
                            break;
                        case CrossingType.Train:
                            if (i >= crossingStartSegment && i <= crossingEndSegment) {
                                contourHeight = 2f;
                            } else {
                                contourHeight = 0.5f;
                            }
                            break;
                        default:
                            contourHeight = 0f;
                            break;
                    }
                }

                // Left skirt: 20 units beyond the left edge, raised by slopeThickness. In a river
                // row contourHeight is negative, so the skirt drops and moves further out. At the
                // deepest point (−3), thickness is 15 − 15 = 0 and the offset moves the vertex 30
                // more units out. leftSlope keeps the height at 15 but does not cancel the offset.
                if (j == 0) {
                    float slopeThickness = 0f;
                    float slopeOffset = 0f;
                    if (i < crossingStartSegment || i > crossingEndSegment) {
                        slopeThickness = 15f;
                    } else {
                        switch (crossingType) {
                            case CrossingType.River:
                                slopeThickness = 15f + (leftSlope ? 0f : 5f * contourHeight);
                                slopeOffset = (contourHeight * 10f);
                                break;
                            case CrossingType.Road:
                            case CrossingType.Train:
                                slopeThickness = 15f;
                                slopeOffset = 0f;
                                break;
                            default:
                                slopeThickness = 15f;
                                slopeOffset = 0f;
                                break;
                        }
                    }
                    Vector3 v = l + left * 20f + slopeThickness * up - left * slopeOffset;
                    verts.Add(v);

                    // HayStart runs V from 0 up to 1 and HayEnd back down to 0, so the seam
                    // between them sits at 1. Other segments use a triangle wave that is 0 at both
                    // seams and 1 in the middle; t = 0.25 and t = 0.75 both give 0.5.
                    if (crossingType == CrossingType.HayStart) {
                        uvs.Add(new Vector2(0f, t));
                    } else if (crossingType == CrossingType.HayEnd) {
                        uvs.Add(new Vector2(0f, 1 - t));
                    } else {
                        uvs.Add(new Vector2(0f, t < 0.5f ? t * 2f : (1f - t) * 2f));
                    }

                    float cy = (float)j / contourDivisions;
                    byte detail = 0;
                    switch (crossingType) {
                        case CrossingType.Train:
                        case CrossingType.None:
                            detail = 255;
                            break;
                        case CrossingType.HayStart:
                        case CrossingType.HayEnd:
                            break;
                        default:
                            detail = 51;
                            break;
                    }
                    colors.Add(new Color32((byte)(leftPostX * 255), (byte)(rightPostX * 255), (byte)(cy * 255), detail));

                    // Water outline points are pushed another 20 units out, past the skirt.
                    v = v + left * 20f;

                    if (crossingType == CrossingType.River) {
                        if (i == crossingStartSegment) {
                            waterStart.Add(v);
                        } else if (i == crossingEndSegment) {
                            waterEnd.Add(v);
                        }
                    }
                } else if (j == contourDivisions) {
                    // Right skirt, mirroring the left one with rightSlope.
                    float slopeThickness = 0f;
                    float slopeOffset = 0f;
                    if (i < crossingStartSegment || i > crossingEndSegment) {
                        slopeThickness = 15f;
                    } else {
                        switch (crossingType) {
                            case CrossingType.River:
                                slopeThickness = 15f + (rightSlope ? 0f : 5f * contourHeight);
                                slopeOffset = contourHeight * 10f;
                                break;
                            case CrossingType.Road:
                            case CrossingType.Train:
                                slopeThickness = 15f;
                                slopeOffset = 0f;
                                break;
                            default:
                                slopeThickness = 15f;
                                slopeOffset = 0f;
                                break;
                        }
                    }

                    Vector3 v = r - left * 20f + slopeThickness * up + left * slopeOffset;
                    verts.Add(v);

                    if (crossingType == CrossingType.HayStart) {
                        uvs.Add(new Vector2(1f, t));
                    } else if (crossingType == CrossingType.HayEnd) {
                        uvs.Add(new Vector2(1f, 1 - t));
                    } else {
                        uvs.Add(new Vector2(1f, t < 0.5f ? t * 2f : (1f - t) * 2f));
                    }

                    float cy = (float)j / contourDivisions;
                    byte detail = 0;
                    switch (crossingType) {
                        case CrossingType.Train:
                        case CrossingType.None:
                            detail = 255;
                            break;
                        case CrossingType.HayStart:
                        case CrossingType.HayEnd:
                            break;
                        default:
                            detail = 51;
                            break;
                    }
                    colors.Add(new Color32((byte)(leftPostX * 255), (byte)(rightPostX * 255), (byte)(cy * 255), detail));

                    v = v - left * 20f;

                    if (crossingType == CrossingType.River) {
                        if (i == crossingStartSegment) {
                            waterStart.Add(v);
                        } else if (i == crossingEndSegment) {
                            waterEnd.Add(v);
                        }
                    }
                } else {
                    // Interior height is the profile curve sampled across U and scaled by
                    // maxHeight, plus two Perlin layers driven by number + t. That input is
                    // continuous across seams, since node n at t = 1 and node n + 1 at t = 0 both
                    // give n + 1. The noise is dropped where a crossing offset applies, leaving
                    // flat beds.
                    float height = maxHeight * mainContour.Evaluate((float)j / contourDivisions);
                    float noise = 0.8f * Mathf.PerlinNoise((float)j / contourDivisions * 6f, (number + t) * 4f);
                    float noise2 = 0.5f * Mathf.PerlinNoise((float)j / contourDivisions, (number + t) * 10f);
                    if (contourHeight != 0f) {
                        noise = noise2 = 0f;
                    }
                    float cx = (float)j / contourDivisions;
                    Vector3 v = Vector3.Lerp(l, r, cx) + (height + noise + noise2) * up + contourHeight * up;

                    verts.Add(v);

                    // River corners: the bridge spans the crossing contours on its first and last
                    // rows. Every vertex of those two rows, skirts included, joins the water
                    // outline.
                    if (crossingType == CrossingType.River) {
                        if (i == crossingStartSegment) {
                            waterStart.Add(v);
                            if (j == crossingStartContour) {
                                bridgeP0 = v;
                            } else if (j == crossingEndContour) {
                                bridgeP1 = v;
                            }
                        } else if (i == crossingEndSegment) {
                            waterEnd.Add(v);
                            if (j == crossingStartContour) {
                                bridgeP2 = v;
                            } else if (j == crossingEndContour) {
                                bridgeP3 = v;
                            }
                        }
                    } else if (crossingType == CrossingType.Train) {
                        if (i == crossingStartSegment) {
                            if (j == 1) {
                                bridgeP2 = v;
                            } else if (j == contourDivisions - 1) {
                                bridgeP0 = v;
                            }
                        } else if (i == crossingEndSegment) {
                            if (j == 1) {
                                bridgeP3 = v;
                            } else if (j == contourDivisions - 1) {
                                bridgeP1 = v;
                            }
                        }
                    }

                    if (crossingType == CrossingType.HayStart) {
                        uvs.Add(new Vector2(cx, t));
                    } else if (crossingType == CrossingType.HayEnd) {
                        uvs.Add(new Vector2(cx, 1 - t));
                    } else {
                        uvs.Add(new Vector2(cx, t < 0.5f ? t * 2f : (1f - t) * 2f));
                    }

                    byte detail = 0;
                    switch (crossingType) {
                        case CrossingType.Train:
                        case CrossingType.None:
                            detail = 255;
                            break;
                        case CrossingType.HayStart:
                        case CrossingType.HayEnd:
                            break;
                        default:
                            detail = 51;
                            break;
                    }
                    colors.Add(new Color32((byte)(leftPostX * 255), (byte)(rightPostX * 255), (byte)(cx * 255), detail));
                }
            }

            // The last row is captured for the successor while the vertices are still in world
            // space.
            if (i == segmentDivisions) {
                endContour = new List<Vector3>();
                foreach (Vector3 v in verts.GetRange(verts.Count - contourDivisions - 1, contourDivisions + 1)) {
                    endContour.Add(v);
                }
            }
        }

        // Two triangles per quad between rows i and i + 1, with a row stride of contourDivisions +
        // 1. With 20 divisions, the first quad gives 0, 21, 1 and 1, 21, 22.
        for (int i = 0; i < segmentDivisions; i++) {
            if (number > 2 && i % 2 == 1) {
                yield return new WaitForEndOfFrame();
            }
            for (int j = 0; j < contourDivisions; j++) {
                tris.Add(i * (contourDivisions + 1) + j + 0);
                tris.Add((i + 1) * (contourDivisions + 1) + j + 0);
                tris.Add(i * (contourDivisions + 1) + j + 1);
                tris.Add(i * (contourDivisions + 1) + j + 1);
                tris.Add((i + 1) * (contourDivisions + 1) + j + 0);
                tris.Add((i + 1) * (contourDivisions + 1) + j + 1);
            }
        }

        // Converted to local space only now, because the mesh belongs to this transform.
        // endContour above stays in world space.
        for (int i = 0; i < verts.Count; i++) {
            verts[i] = transform.InverseTransformPoint(verts[i]);
        }

        // Once both predecessors have mesh data, their meshes, plus a third node back if it has
        // data, are merged into the predecessor's mesh in the predecessor's local frame. The older
        // nodes then get an empty mesh and move to the InactiveTrack layer, leaving one mesh and
        // one collider for the region.
        if (prevNode != null && prevNode.verts != null && prevNode.uvs != null && prevNode.colors != null && prevNode.tris != null && prevNode.prevNode != null && prevNode.prevNode.verts != null && prevNode.prevNode.uvs != null && prevNode.prevNode.colors != null && prevNode.prevNode.tris != null) {
            List<Vector3> combinedVerts = new List<Vector3>(prevNode.verts);
            List<Vector2> combinedUVs = new List<Vector2>(prevNode.uvs);
            List<Color32> combinedColors = new List<Color32>(prevNode.colors);
            List<int> combinedTris = new List<int>(prevNode.tris);

            List<Vector3> prevPrevVerts = new List<Vector3>(prevNode.prevNode.verts);
            List<int> prevPrevTris = new List<int>(prevNode.prevNode.tris);

            for (int i = 0; i < prevPrevVerts.Count; i++) {
                if (i % 25 == 0) {
                    yield return new WaitForEndOfFrame();
                }
                // Re-expressed from the older node's local frame in the predecessor's, by way of
                // world space. The loop yields every 25 vertices.
                prevPrevVerts[i] = prevNode.transform.InverseTransformPoint(prevNode.prevNode.transform.TransformPoint(prevPrevVerts[i]));
            }

            // The older segment's last row duplicates the predecessor's first row, which holds
            // indices 0..contourDivisions in the combined list. Indices into that row, found among
            // the final (contourDivisions + 1) × 6 entries, are mapped onto it, and every other
            // index is shifted past the vertices already combined. Example with 20 divisions and
            // 651 vertices: index 640 becomes 10.
            for (int i = 0; i < prevPrevTris.Count; i++) {
                if (i >= prevPrevTris.Count - ((contourDivisions + 1) * 6) && prevPrevTris[i] >= prevPrevVerts.Count - (contourDivisions + 1)) {
                    prevPrevTris[i] = prevPrevTris[i] - (prevPrevVerts.Count - (contourDivisions + 1));
                } else {
                    prevPrevTris[i] += combinedVerts.Count;
                }
            }

            combinedVerts.AddRange(prevPrevVerts);
            combinedUVs.AddRange(prevNode.prevNode.uvs);
            combinedColors.AddRange(prevNode.prevNode.colors);
            combinedTris.AddRange(prevPrevTris);

            // A third node back is merged the same way. Its last row maps onto the second node's
            // first row, which starts at prevNode.verts.Count in the combined list.
            if (prevNode.prevNode.prevNode != null && prevNode.prevNode.prevNode.verts != null && prevNode.prevNode.prevNode.uvs != null && prevNode.prevNode.prevNode.colors != null && prevNode.prevNode.prevNode.tris != null) {
                List<Vector3> prevPrevPrevVerts = new List<Vector3>(prevNode.prevNode.prevNode.verts);
                List<int> prevPrevPrevTris = new List<int>(prevNode.prevNode.prevNode.tris);

                for (int i = 0; i < prevPrevPrevVerts.Count; i++) {
                    if (i % 25 == 0) {
                        yield return new WaitForEndOfFrame();
                    }
                    prevPrevPrevVerts[i] = prevNode.transform.InverseTransformPoint(prevNode.prevNode.prevNode.transform.TransformPoint(prevPrevPrevVerts[i]));
                }

                for (int i = 0; i < prevPrevPrevTris.Count; i++) {
                    if (i >= prevPrevPrevTris.Count - ((contourDivisions + 1) * 6) && prevPrevPrevTris[i] >= prevPrevPrevVerts.Count - (contourDivisions + 1)) {
                        prevPrevPrevTris[i] = prevPrevPrevTris[i] - (prevPrevPrevVerts.Count - (contourDivisions + 1)) + prevNode.verts.Count;
                    } else {
                        prevPrevPrevTris[i] += combinedVerts.Count;
                    }
                }

                combinedVerts.AddRange(prevPrevPrevVerts);
                combinedUVs.AddRange(prevNode.prevNode.prevNode.uvs);
                combinedColors.AddRange(prevNode.prevNode.prevNode.colors);
                combinedTris.AddRange(prevPrevPrevTris);

                prevNode.prevNode.prevNode.Depolygonize();
                prevNode.prevNode.prevNode.DeCollide();
                prevPrevPrevVerts.Clear();
                prevPrevPrevTris.Clear();
            }

            prevNode.prevNode.Depolygonize();
            prevNode.prevNode.DeCollide();
            Mesh mmesh = new Mesh();
            // The previous mesh is destroyed before the new one is assigned, so replaced meshes do
            // not pile up.
            if (prevNode.gameObject.GetComponent<MeshFilter>().mesh != null) {
                Destroy(prevNode.gameObject.GetComponent<MeshFilter>().mesh);
            }
            prevNode.gameObject.GetComponent<MeshFilter>().mesh = mmesh;
            mmesh.vertices = combinedVerts.ToArray();
            mmesh.triangles = combinedTris.ToArray();
            mmesh.uv = combinedUVs.ToArray();
            mmesh.colors32 = combinedColors.ToArray();
            mmesh.RecalculateNormals();
            // The collider gets the combined mesh too, so physics matches the merged surface.
            prevNode.gameObject.GetComponent<MeshCollider>().sharedMesh = mmesh;

            combinedVerts.Clear();
            combinedUVs.Clear();
            combinedColors.Clear();
            combinedTris.Clear();
            prevPrevVerts.Clear();
            prevPrevTris.Clear();
        }

        // This node's own unmerged mesh. It stays until a later node merges it into its
        // predecessor or empties it.
        Mesh mesh = new Mesh();
        if (GetComponent<MeshFilter>().mesh != null) {
            Destroy(GetComponent<MeshFilter>().mesh);
        }
        GetComponent<MeshFilter>().mesh = mesh;
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.colors32 = colors.ToArray();
        mesh.RecalculateNormals();

        GetComponent<MeshCollider>().sharedMesh = mesh;

        // The water is shaped from the outline rows gathered at the crossing's ends, and the
        // bridge spans the four corner points.
        if (crossingType == CrossingType.River) {
            Water wet = Instantiate(waterObj, transform.position, transform.rotation);
            wet.transform.SetParent(transform);
            wet.Polygonize(waterStart, waterEnd, GetComponent<MeshCollider>());
            Bridge bridge = Instantiate(bridgeObj, transform.position, transform.rotation);
            bridge.transform.SetParent(transform);
            bridge.Create(bridgeP0, bridgeP1, bridgeP2, bridgeP3, false);
        } else if (crossingType == CrossingType.Barn) {
            Barn barn = Instantiate(barnPrefab, transform.position, transform.rotation);
            barn.transform.SetParent(transform);
            barn.Populate();
        } else if (crossingType == CrossingType.Train) {
            Vector3 xLeft = bridgeP1 - bridgeP0;
            Vector3 xRight = bridgeP3 - bridgeP2;

            // The fence corridor at the crossing's start row decides the furniture: a half-width
            // under 0.2 gets lights and trainDingObj, anything wider gets four signs.
            float trainCrossingProgress = number * nodeSpacing + nodeSpacing * crossingStartSegment / segmentDivisions;
            float trainCrossingCenterRatio;
            float trainCrossingWidth;
            FenceParameters(trainCrossingProgress, out trainCrossingWidth, out trainCrossingCenterRatio);
            float trainCrossingMinX = Mathf.Clamp(trainCrossingCenterRatio - trainCrossingWidth, 0f, 1f);
            float trainCrossingMaxX = Mathf.Clamp(trainCrossingCenterRatio + trainCrossingWidth, 0f, 1f);

            // Surface normal of the crossing from two corner edges, flipped if needed so it points
            // upward. It serves as the up vector for the furniture.
            Vector3 normal = -Vector3.Cross(bridgeP1 - bridgeP0, bridgeP2 - bridgeP0).normalized;
            if (normal.y < 0f) {
                normal = -normal;
            }

            if (trainCrossingWidth < 0.2f) {
                // lights
                Vector3 pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMaxX - 0.03f);
                // Positions are interpolated from the left (P2/P3) side toward P0/P1, about 0.03
                // inside a fence line. The two lights stand on opposite sides of the tracks at
                // opposite fence lines, each facing across.
                Vector3 dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMaxX - 0.03f);
                StartCoroutine(StaggeredInstantiate(trainCrossingObj, pos, Quaternion.LookRotation(dir - pos, normal)));
                pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMinX + 0.03f);
                dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMinX + 0.03f);
                StartCoroutine(StaggeredInstantiate(trainCrossingObj, dir, Quaternion.LookRotation(pos - dir, normal)));

                if (trainDingObj != null) {
                    // Placed midway between the second light and the matching point across the
                    // tracks.
                    StartCoroutine(StaggeredInstantiate(trainDingObj, Vector3.Lerp(pos, dir, 0.5f), Quaternion.identity));
                }
            } else {
                // signs
                Vector3 pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMaxX - 0.03f);
                // Four signs, one at each fence line on each side of the tracks, each facing
                // across them.
                Vector3 dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMaxX - 0.03f);
                StartCoroutine(StaggeredInstantiate(trainSignObj, pos, Quaternion.LookRotation(dir - pos, normal)));
                pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMinX + 0.03f);
                dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMinX + 0.03f);
                StartCoroutine(StaggeredInstantiate(trainSignObj, pos, Quaternion.LookRotation(dir - pos, normal)));
                pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMaxX - 0.03f);
                dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMaxX - 0.03f);
                StartCoroutine(StaggeredInstantiate(trainSignObj, dir, Quaternion.LookRotation(pos - dir, normal)));
                pos = Vector3.Lerp(bridgeP2, bridgeP0, trainCrossingMinX + 0.03f);
                dir = Vector3.Lerp(bridgeP3, bridgeP1, trainCrossingMinX + 0.03f);
                StartCoroutine(StaggeredInstantiate(trainSignObj, dir, Quaternion.LookRotation(pos - dir, normal)));
            }

            // The tracks are pulled in by 10% at each end: with P0 at 0 and P1 at 10 units along,
            // they move to 1 and 9.
            bridgeP0 += xLeft * 0.1f;
            bridgeP1 -= xLeft * 0.1f;
            bridgeP2 += xRight * 0.1f;
            bridgeP3 -= xRight * 0.1f;

            Bridge bridge = Instantiate(trainTracksObj, transform.position, transform.rotation);
            bridge.transform.SetParent(transform);
            bridge.Create(bridgeP0, bridgeP1, bridgeP2, bridgeP3, trainCrossingWidth >= 0.2f);
        }


        // objects on the meadow
        float objV = Random.Range(0.1f, 0.2f);
        // Placements start at V 0.1..0.2, but never before row 3; with 20 divisions that floor is
        // 0.15.
        if (objV <= 3f / segmentDivisions) {
            objV = 3f / segmentDivisions;
        }
        
        // U,V spots of large props and pickups. Later placements skip anything within a fixed U/V
        // distance of these.
        List<Vector2> largeObjsPositions = new List<Vector2>();
        // Large props appear only on plain nodes after node 4. Each sits 0.15 inside the left or
        // right fence, and only where the corridor half-width is at least 0.25. ObstacleSpacing
        // returns 1 for a non-horizontal None query, so objV passes 0.8 after the first pass and
        // at most one is placed per node.
        if (crossingType == CrossingType.None && largeObjs.Length > 0 && number > 4) {
            // Place large objects
            while (objV < 0.8) {
                float progress = number * nodeSpacing + nodeSpacing * objV;
                float fenceWidth, fenceCenter;
                FenceParameters(progress, out fenceWidth, out fenceCenter);
                float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                float u = leftPostX + 0.15f;
                if (Random.Range(0, 2) == 0) {
                    u = rightPostX - 0.15f;
                }

                if (fenceWidth >= 0.25f) {
                    Vector2 pos = new Vector2(u, objV);
                    bool cancel = false;
                    foreach (Vector2 position in largeObjsPositions) {
                        if (Mathf.Abs(pos.x - position.x) < 0.4f && Mathf.Abs(pos.y - position.y) < 0.2f) {
                            cancel = true;
                            break;
                        }
                    }

                    if (!cancel) {
                        largeObjsPositions.Add(pos);
                        // World placement from (u, v): v × nodeSpacing along the node's forward,
                        // across from −width/2 at u = 0 to +width/2 at u = 1, and 10 units up. It
                        // uses the node's straight axes, not the curved spline.
                        StartCoroutine(StaggeredInstantiate(largeObjs[Random.Range(0, largeObjs.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                    }
                }

                objV += ObstacleSpacing(progress, CrossingType.None, false, true);
            }
        }

        
        objV = Random.Range(0.1f, 0.2f);
        if (objV <= 3f / segmentDivisions) {
            objV = 3f / segmentDivisions;
        }
        if (crossingType == CrossingType.CornField) {
            // corn field crossing
            float cornWidth = Random.Range(0.1f, 0.15f);
            // Corn grid cell sizes in U and V are drawn once per field. When the scarecrow flag is
            // set, windmillObj goes just outside the left or right edge, and its spot is recorded
            // as a large object.
            float cornHeight = Random.Range(0.05f, 0.1f);
            bool scarecrow = Random.Range(0, 2) == 0;
            Vector2 windmillPosition = new Vector2(Random.Range(0, 2) == 0 ? -0.1f : 1.1f, Random.Range(0.3f, 0.9f));
            float windmillXBuffer = 0.1f;
            float windmillHeightBuffer = 0.075f;
            if (scarecrow) {
                largeObjsPositions.Add(windmillPosition);
                StartCoroutine(StaggeredInstantiate(windmillObj, transform.position + transform.forward * nodeSpacing * windmillPosition.y + transform.right * (-width * 0.5f + windmillPosition.x * width * 1f) + transform.up * 10f, transform.rotation));
            }
            // calculate road boundaries
            bool roadCalced = false;
            // Columns map U through 0.75u + 0.125 onto [0.125, 0.875]. Walking from the left, the
            // first column inside the crossing range becomes its start and the first column past
            // it its end. The walk stops at the first column outside the range, so the bounds
            // change only if the 0.125 column already lies inside it.
            float leftU = 0f;
            while (leftU < 1f) {
                float u = leftU * 0.75f + 0.125f;
                if (u > crossingStartU && u < crossingEndU) {
                    if (!roadCalced) {
                        crossingStartU = u;
                    }
                    roadCalced = true;
                } else {
                    if (roadCalced) {
                        crossingEndU = u;
                    }
                    break;
                }
                leftU += cornWidth;
            }
            // instantiate corn
            float cornV = 0.3f;
            // Corn rows run from V 0.3 to 0.9, skipping cells near the windmill and inside the
            // crossing's U range, which leaves a lane.
            while (cornV < 0.9f) {
                for (float u = 0.1f; u < 0.9f; u += cornWidth) {
                    float realU = u * 0.75f + 0.125f;
                    if (scarecrow && Mathf.Abs(cornV - windmillPosition.y) < windmillHeightBuffer && Mathf.Abs(realU - windmillPosition.x) < windmillXBuffer) {
                        continue;
                    }
                    if (realU > crossingStartU && realU < crossingEndU) {
                        continue;
                    }
                    StartCoroutine(StaggeredInstantiate(cornObj, transform.position + transform.forward * nodeSpacing * cornV + transform.right * (-width * 0.5f + realU * width * 1f) + transform.up * 10f, transform.rotation));
                }
                cornV += cornHeight;
            }

            // A few scattered outsideSetDressings between V 0.15 and 0.275, ahead of the corn that
            // starts at 0.3.
            for (float f = 0.15f; f < 0.275f; f += Random.Range(0.05f, 0.1f)) {
                for (float j = Random.Range(0f, 1f); j < 1f; j += Random.Range(0.5f, 1f)) {
                    StartCoroutine(StaggeredInstantiate(outsideSetDressings[Random.Range(0, outsideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * f + transform.right * (-width * 0.5f + j * width * 1f) + transform.up * 10f, transform.rotation));
                }
            }
        } else if (crossingType == CrossingType.Meadow) {
            // meadow crossing
            for (float i = 0.2f; i < 0.9f; i += Random.Range(0.06f, 0.1f)) {
                // Random grid: four in six cells get a meadow object and the rest an animal.
                // meadowObjs entries at index 7 or higher are recorded as large objects.
                for (float j = Random.Range(0.1f, 1f); j < 0.9f; j += Random.Range(0.18f, 0.5f)) {
                    if (Random.Range(0, 6) >= 2) {
                        int r = Random.Range(0, meadowObjs.Length);
                        if (r >= 7) {
                            largeObjsPositions.Add(new Vector2(j, i));
                        }
                        StartCoroutine(StaggeredInstantiate(meadowObjs[r], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + j * width * 1f) + transform.up * 10f, transform.rotation));
                    } else {
                        StartCoroutine(StaggeredInstantiate(meadowAnimals[Random.Range(0, meadowAnimals.Length)], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + j * width * 1f) + transform.up * 10f, transform.rotation));
                    }
                }
            }
        } else if (crossingType == CrossingType.HayStart || crossingType == CrossingType.HayEnd) {
            // Every hay cell is recorded as a large object, so later coins and rocks avoid it. One
            // cell in four gets a wheat animal instead of hay.
            for (float i = 0.2f; i < 0.9f; i += Random.Range(0.15f, 0.2f)) {
                for (float j = Random.Range(0.1f, 1f); j < 0.9f; j += Random.Range(0.15f, 1f)) {
                    largeObjsPositions.Add(new Vector2(j, i));
                    if (Random.Range(0, 4) == 0) {
                        StartCoroutine(StaggeredInstantiate(wheatAnimals[Random.Range(0, wheatAnimals.Length)], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + j * width * 1f) + transform.up * 10f, transform.rotation));
                    } else {
                        StartCoroutine(StaggeredInstantiate(hayObjs[Random.Range(0, hayObjs.Length)], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + j * width * 1f) + transform.up * 10f, transform.rotation));
                    }
                }
            }
        } else {
            // general track
            while (objV < 0.9) {
                // Rows of obstacles run from objV to 0.9. Within a row, u steps by the horizontal
                // spacing from a random start.
                float progress = number * nodeSpacing + nodeSpacing * objV;
                float u = Random.Range(0.2f, ObstacleSpacing(progress, crossingType, true));
                
                // Node 0 gets no obstacles, because u = 1 skips the inner loop.
                if (number < 1) {
                    u = 1f;
                }
                while (u < 0.8f) {
                    float fenceWidth, fenceCenter;
                    FenceParameters(progress, out fenceWidth, out fenceCenter);
                    float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                    float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                    bool inside = true;
                    // Rows well inside the crossing's V range get water props only beside the
                    // water band. Rows well outside it get outsideObjs beside the band and
                    // outsideSetDressings within it. Rows within 0.05 of the crossing edges get
                    // nothing.
                    if (crossingType == CrossingType.River) {
                        if (objV > crossingStartV + 0.05f && objV < crossingEndV - 0.05f) {
                            if (u > crossingStartU + 0.1f && u < crossingEndU - 0.1f) {
                                // just roll by this one
                            } else if (u < crossingStartU - 0.1f || u > crossingEndU + 0.1f) {
                                // between corners
                                StartCoroutine(StaggeredInstantiate(waterObjs[Random.Range(0, waterObjs.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                            }
                        } else if (objV < crossingStartV - 0.05f || objV > crossingEndV + 0.05f) {
                            // start or end of river
                            if (u < crossingStartU - 0.1f || u > crossingEndU + 0.1f) {
                                // outside range
                                if (outsideObjs.Length > 0) {
                                    StartCoroutine(StaggeredInstantiate(outsideObjs[Random.Range(0, outsideObjs.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                                }
                            } else {
                                // instantiate within range
                                if (outsideSetDressings.Length > 0) {
                                    StartCoroutine(StaggeredInstantiate(outsideSetDressings[Random.Range(0, outsideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                                }
                            }
                        }
                    } else if (crossingType == CrossingType.Train) {
                        // Only rows more than 0.1 from the crossing get insideObjs. For Train,
                        // ObstacleSpacing returns steps of 1, so at most one row and one prop are
                        // tried.
                        if (objV < crossingStartV - 0.1f || objV > crossingEndV + 0.1f) {
                            if (insideObjs.Length > 0) {
                                StartCoroutine(StaggeredInstantiate(insideObjs[Random.Range(0, insideObjs.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                            }
                        }
                    } else if (crossingType == CrossingType.HayStart || crossingType == CrossingType.HayEnd) {
                        // no obstacles
                    } else {
                        // Pushes u to at least 0.1 from the nearest post, away from it. With the
                        // left post at 0.2, u = 0.25 moves to 0.3 and u = 0.15 moves to 0.1.
                        float fenceMinDist = Mathf.Abs(u - leftPostX);
                        float fenceMaxDist = Mathf.Abs(u - rightPostX);
                        if (fenceMinDist < 0.1f) {
                            if (u < leftPostX) {
                                u -= (0.1f - fenceMinDist);
                            } else {
                                u += (0.1f - fenceMinDist);
                            }
                        } else if (fenceMaxDist < 0.1f) {
                            if (u < rightPostX) {
                                u -= (0.1f - fenceMaxDist);
                            } else {
                                u += (0.1f - fenceMaxDist);
                            }
                        }

                        if (u < leftPostX) {
                            inside = false;
                        } else if (u > rightPostX) {
                            inside = false;
                        }
                        bool cancel = false;
                        foreach (Vector2 position in largeObjsPositions) {
                            if (Mathf.Abs(u - position.x) < 0.2f && Mathf.Abs(objV - position.y) < 0.1f) {
                                cancel = true;
                                break;
                            }
                        }
                        // Barn-chain nodes get no obstacles here.
                        if (crossingType == CrossingType.BeforeBarn || crossingType == CrossingType.Barn || crossingType == CrossingType.AfterBarn) {
                            cancel = true;
                        }
                        if (!cancel) {
                            // Only spots inside the fence corridor get obstacles.
                            if (inside) {
                                if (insideObjs.Length > 0) {
                                    StartCoroutine(StaggeredInstantiate(insideObjs[Random.Range(0, insideObjs.Length)], transform.position + transform.forward * nodeSpacing * objV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation, true));
                                }
                            }
                        }
                    }

                    u += ObstacleSpacing(progress, crossingType, true);
                }
                // Row step. For types without their own case in ObstacleSpacing the step is 1, so
                // only one row is tried.
                objV += ObstacleSpacing(progress, crossingType, false);
            }
        }

        // pickups
        if (crossingType != CrossingType.BeforeBarn && crossingType != CrossingType.Barn && crossingType != CrossingType.AfterBarn && nextPickup <= (number + 1) * nodeSpacing && number >= 9) {
            // A pickup is placed once the global threshold nextPickup falls within or behind this
            // node, from node 9 on and never in the barn chain. V is the threshold's fraction into
            // the node, clamped to 0.2..0.9: with spacing 100, node 12 and threshold 1250, V =
            // 0.5, and a threshold already passed clamps to 0.2.
            float pickupV = (nextPickup - number * nodeSpacing) / nodeSpacing;
            pickupV = Mathf.Clamp(pickupV, 0.2f, 0.9f);
            float pickupProgress = number * nodeSpacing + nodeSpacing * pickupV;
            float fenceWidth, fenceCenter;
            FenceParameters(pickupProgress, out fenceWidth, out fenceCenter);
            float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
            float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

            // Up to three tries, each at a random U in the corridor, pushed at least 0.2 from the
            // posts and skipped near large objects. The loop breaks after the first success, and
            // the threshold advances even if all three tries fail.
            for (int i = 0; i < 3; i++) {
                float u = Random.Range(leftPostX, rightPostX);
                float fenceMinDist = Mathf.Abs(u - leftPostX);
                float fenceMaxDist = Mathf.Abs(u - rightPostX);
                if (fenceMinDist < 0.2f) {
                    if (u < leftPostX) {
                        u -= (0.2f - fenceMinDist);
                    } else {
                        u += (0.2f - fenceMinDist);
                    }
                } else if (fenceMaxDist < 0.2f) {
                    if (u < rightPostX) {
                        u -= 0.2f - fenceMaxDist;
                    } else {
                        u += (0.2f - fenceMaxDist);
                    }
                }

                bool cancel = false;
                foreach (Vector2 position in largeObjsPositions) {
                    if (Mathf.Abs(u - position.x) < 0.2f && Mathf.Abs(pickupV - position.y) < 0.1f) {
                        cancel = true;
                        break;
                    }
                }
                
                if (cancel) {
                    continue;
                }

                largeObjsPositions.Add(new Vector2(u, pickupV));
                
                GameObject go;
                // One chance in 49 of keyObj instead of a regular pickup.
                if (Random.Range(0, 49) == 0) {
                    // special
                    go = Instantiate(keyObj, transform.position + transform.forward * nodeSpacing * pickupV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation);
                } else {
                    go = Instantiate(pickupObjs[Random.Range(0, pickupObjs.Length)], transform.position + transform.forward * nodeSpacing * pickupV + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation);
                }
                go.transform.SetParent(transform);
                // Pickups face against the node's forward.
                go.transform.rotation = Quaternion.LookRotation(-transform.forward);
                break;
            }
            
            nextPickup += Random.Range(minPickupSpacing, maxPickupSpacing);
        }

        // coins
        if (crossingType != CrossingType.River && crossingType != CrossingType.Train && crossingType != CrossingType.BeforeBarn && crossingType != CrossingType.Barn && crossingType != CrossingType.AfterBarn && number > 10) {
            // Coin lines appear on all but river, train and barn-chain nodes after node 10. A
            // meadow gets 3 or 4 lines spread evenly across U, and any other type gets one line at
            // a random U in the corridor.
            int numLines = crossingType == CrossingType.Meadow ? Random.Range(3, 5) : 1;
            for (int i = 0; i < numLines; i++) {
                // 2 to 6 coins follow the first, 0.07 apart in V, and the start is drawn so the
                // last stays below 0.8. With 6 followers, for example, the first coin starts
                // between 0.3 and 0.38.
                int numObjs = Random.Range(2, 7);
                float coinV = Random.Range(0.3f, 0.8f - 0.07f * numObjs);
                float progress = number * nodeSpacing + nodeSpacing * coinV;
                float fenceWidth, fenceCenter;
                FenceParameters(progress, out fenceWidth, out fenceCenter);
                float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                float coinU;
                if (crossingType != CrossingType.Meadow) {
                    coinU = Random.Range(leftPostX, rightPostX);
                    float fenceMinDist = Mathf.Abs(coinU - leftPostX);
                    float fenceMaxDist = Mathf.Abs(coinU - rightPostX);
                    if (fenceMinDist < 0.2f) {
                        if (coinU < leftPostX) {
                            coinU -= (0.2f - fenceMinDist);
                        } else {
                            coinU += (0.2f - fenceMinDist);
                        }
                    } else if (fenceMaxDist < 0.2f) {
                        if (coinU < rightPostX) {
                            coinU -= 0.2f - fenceMaxDist;
                        } else {
                            coinU += (0.2f - fenceMaxDist);
                        }
                    }
                } else {
                    // numLines is at least 3 here, so the divisor is never zero; 4 lines land at
                    // 0.2, 0.4, 0.6 and 0.8.
                    coinU = Mathf.Lerp(0.2f, 0.8f, i / (numLines - 1f));
                }


                bool cancel = false;

                // Corn field coins run down the middle of the crossing lane and skip the
                // large-object check.
                if (crossingType == CrossingType.CornField) {
                    coinU = Mathf.Lerp(crossingStartU, crossingEndU, 0.5f);
                } else {
                    foreach (Vector2 position in largeObjsPositions) {
                        if (Mathf.Abs(coinU - position.x) < 0.2f && Mathf.Abs(coinV - position.y) < 0.1f) {
                            cancel = true;
                            break;
                        }
                    }
                }

                if (!cancel) {
                    // instantiate a bunch of other coins
                    GameObject spawn = null;
                    if (coinObj != null) {
                        spawn = Instantiate(coinObj, transform.position + transform.forward * nodeSpacing * coinV + transform.right * (-width * 0.5f + coinU * width * 1f) + transform.up * 10f, transform.rotation);
                    }
                    if (spawn != null) {
                        spawn.transform.SetParent(transform);
                        spawn.transform.rotation = Quaternion.LookRotation(transform.forward);
                    }

                    GameObject lastPickup = spawn;
                    // Coin offset from the corridor centre in half-widths, reused for the
                    // following coins so the line follows the corridor as it shifts. Example:
                    // centre 0.5, half-width 0.3 and U 0.65 give 0.5, so where the centre is 0.55
                    // and the half-width 0.25 the next coin starts at 0.675, before the fence
                    // push.
                    float prevMidU = (coinU - fenceCenter) / fenceWidth;

                    for (int j = 1; j <= numObjs; j++) {
                        float newCoinV = coinV + 0.07f * j;
                        if (coinV >= 0.9f) {
                            break;
                        }

                        progress = number * nodeSpacing + nodeSpacing * newCoinV;
                        FenceParameters(progress, out fenceWidth, out fenceCenter);
                        leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                        rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                        float newCoinU;
                        if (crossingType != CrossingType.Meadow) {
                            newCoinU = prevMidU * fenceWidth + fenceCenter;
                            float fenceMinDist = Mathf.Abs(newCoinU - leftPostX);
                            float fenceMaxDist = Mathf.Abs(newCoinU - rightPostX);
                            if (fenceMinDist < 0.2f) {
                                if (newCoinU < leftPostX) {
                                    newCoinU -= (0.2f - fenceMinDist);
                                } else {
                                    newCoinU += (0.2f - fenceMinDist);
                                }
                            } else if (fenceMaxDist < 0.2f) {
                                if (newCoinU < rightPostX) {
                                    newCoinU -= 0.2f - fenceMaxDist;
                                } else {
                                    newCoinU += (0.2f - fenceMaxDist);
                                }
                            }
                        } else {
                            newCoinU = coinU;
                        }

                        cancel = false;
                        if (crossingType == CrossingType.CornField) {
                            newCoinU = Mathf.Lerp(crossingStartU, crossingEndU, 0.5f);
                        } else {
                            foreach (Vector2 position in largeObjsPositions) {
                                if (Mathf.Abs(newCoinU - position.x) < 0.2f && Mathf.Abs(newCoinV - position.y) < 0.1f) {
                                    cancel = true;
                                    break;
                                }
                            }
                        }

                        // The line stops at the first coin that would land near a large object.
                        if (!cancel) {
                            // instantiate a bunch of other coins
                            if (coinObj != null) {
                                spawn = Instantiate(coinObj, transform.position + transform.forward * nodeSpacing * newCoinV + transform.right * (-width * 0.5f + newCoinU * width * 1f) + transform.up * 10f, transform.rotation);
                            }
                            if (spawn != null) {
                                spawn.transform.SetParent(transform);
                            }

                            // Each coin faces away from the previous one, and the first coin is
                            // turned to match once the second exists.
                            if (spawn != null && lastPickup != null) {
                                Vector3 dir = (spawn.transform.position - lastPickup.transform.position).normalized;
                                spawn.transform.rotation = Quaternion.LookRotation(dir);
                                if (j == 1) {
                                    lastPickup.transform.rotation = Quaternion.LookRotation(dir);
                                }
                                lastPickup = spawn;
                            }

                        } else {
                            break;
                        }
                    }
                }
            }
        }

        // Rocks go along both sides, except on train nodes. Left U is drawn from −0.3 up to 0.1 on
        // plain nodes or −0.05 on crossings, and right U from 0.9 or 1.05 up to 1.3, so most land
        // past the track edges. Spots near large objects are skipped.
        if (crossingType != CrossingType.Train) {
            for (float i = 0.3f; i < 1f; i += Random.Range(0.1f, 0.2f)) {
                float u = Random.Range(-0.3f, crossingType == CrossingType.None ? 0.1f : -0.05f);

                bool cancel = false;
                foreach (Vector2 position in largeObjsPositions) {
                    if (Mathf.Abs(u - position.x) < 0.2f && Mathf.Abs(i - position.y) < 0.1f) {
                        cancel = true;
                        break;
                    }
                }

                if (!cancel) {
                    StartCoroutine(StaggeredInstantiate(rockObjs[Random.Range(0, rockObjs.Length)], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                }
            }
            for (float i = 0.3f; i < 1f; i += Random.Range(0.1f, 0.2f)) {
                float u = Random.Range(crossingType == CrossingType.None ? 0.9f : 1.05f, 1.3f);

                bool cancel = false;
                foreach (Vector2 position in largeObjsPositions) {
                    if (Mathf.Abs(u - position.x) < 0.2f && Mathf.Abs(i - position.y) < 0.1f) {
                        cancel = true;
                        break;
                    }
                }

                if (!cancel) {
                    StartCoroutine(StaggeredInstantiate(rockObjs[Random.Range(0, rockObjs.Length)], transform.position + transform.forward * nodeSpacing * i + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                }
            }
        }

        // Hay nodes get haySetDressings scattered over the whole segment.
        if (crossingType == CrossingType.HayStart || crossingType == CrossingType.HayEnd) {
            // hay set dressings
            for (float v = Random.Range(0f, 0.1f); v < 1f; v += Random.Range(0.1f, 0.3f)) {
                for (float u = Random.Range(0f, 0.2f); u < 1f; u += Random.Range(0.25f, 0.7f)) {
                    StartCoroutine(StaggeredInstantiate(haySetDressings[Random.Range(0, haySetDressings.Length)], transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                }
            }
        } else if (crossingType != CrossingType.River && crossingType != CrossingType.CornField && crossingType != CrossingType.Meadow && crossingType != CrossingType.BeforeBarn && crossingType != CrossingType.Barn && crossingType != CrossingType.AfterBarn) {
            // set dressings
            for (float v = Random.Range(0f, 0.1f); v < 1f; v += Random.Range(0.1f, 0.3f)) {
                // Plain, road and train nodes get set dressing over the whole segment, chosen from
                // the inside or outside list by whether U falls within the corridor. Train rows
                // within the crossing are skipped.
                float progress = number * nodeSpacing + v * nodeSpacing;
                float fenceWidth, fenceCenter;
                FenceParameters(progress, out fenceWidth, out fenceCenter);
                float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                for (float u = Random.Range(0f, 0.2f); u < 1f; u += Random.Range(0.25f, 0.7f)) {
                    if (crossingType == CrossingType.Train && v >= crossingStartV && v <= crossingEndV) {
                        continue;
                    }

                    bool inside = true;
                    if (u < leftPostX) {
                        inside = false;
                    } else if (u > rightPostX) {
                        inside = false;
                    }
                    if (inside && insideSetDressings.Length > 0) {
                        StartCoroutine(StaggeredInstantiate(insideSetDressings[Random.Range(0, insideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    } else if (!inside && outsideSetDressings.Length > 0) {
                        StartCoroutine(StaggeredInstantiate(outsideSetDressings[Random.Range(0, outsideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    }
                }
            }
        }

        // Barn-chain nodes get trees outside the corridor, over V 0.25..0.6 before the barn and
        // 0.5..0.9 after it. Spots inside the corridor get outsideSetDressings instead.
        if (crossingType == CrossingType.BeforeBarn) {
            // trees
            for (float v = Random.Range(0.25f, 0.3f); v < 0.6f; v += Random.Range(0.1f, 0.3f)) {
                float progress = number * nodeSpacing + v * nodeSpacing;
                float fenceWidth, fenceCenter;
                FenceParameters(progress, out fenceWidth, out fenceCenter);
                float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                for (float u = Random.Range(0.15f, 0.2f); u < 0.85f; u += Random.Range(0.25f, 0.7f)) {
                    bool inside = true;
                    if (u < leftPostX) {
                        inside = false;
                    } else if (u > rightPostX) {
                        inside = false;
                    }
                    if (!inside) {
                        StartCoroutine(StaggeredInstantiate(treePrefab, transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    } else {
                        StartCoroutine(StaggeredInstantiate(outsideSetDressings[Random.Range(0, outsideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    }
                }
            }
        }

        if (crossingType == CrossingType.AfterBarn) {
            // trees
            for (float v = Random.Range(0.5f, 0.55f); v < 0.9f; v += Random.Range(0.1f, 0.3f)) {
                float progress = number * nodeSpacing + v * nodeSpacing;
                float fenceWidth, fenceCenter;
                FenceParameters(progress, out fenceWidth, out fenceCenter);
                float leftPostX = Mathf.Clamp(fenceCenter - fenceWidth, 0f, 1f);
                float rightPostX = Mathf.Clamp(fenceCenter + fenceWidth, 0f, 1f);

                for (float u = Random.Range(0.15f, 0.2f); u < 0.85f; u += Random.Range(0.25f, 0.7f)) {
                    bool inside = true;
                    if (u < leftPostX) {
                        inside = false;
                    } else if (u > rightPostX) {
                        inside = false;
                    }
                    if (!inside) {
                        StartCoroutine(StaggeredInstantiate(treePrefab, transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    } else {
                        StartCoroutine(StaggeredInstantiate(outsideSetDressings[Random.Range(0, outsideSetDressings.Length)], transform.position + transform.forward * nodeSpacing * v + transform.right * (-width * 0.5f + u * width * 1f) + transform.up * 10f, transform.rotation));
                    }
                }
            }
        }

        largeObjsPositions.Clear();

        // Posts are snapped only now that this node's collider holds its mesh.
        foreach (FencePost fp in GetComponentsInChildren<FencePost>()) {
            fp.SnapToSurface();
        }

        // If the player is airborne, coin lines in the air start at the predecessor. MakeAirCoins
        // then walks forward through nextNode until it reaches the end of the chain or a node
        // already marked.
        if (Pickup.playerInAir && prevNode != null && prevNode.crossingType != CrossingType.BeforeBarn && prevNode.crossingType != CrossingType.Barn && prevNode.crossingType != CrossingType.AfterBarn) {
            prevNode.MakeAirCoins(); // cant make air coins for self as not fully instantiated yet
        }
        if (waterStart != null) {
            waterStart.Clear();
        }
        if (waterEnd != null) {
            waterEnd.Clear();
        }
        if (largeObjsPositions != null) {
            largeObjsPositions.Clear();
        }

        yield return true;
    }

    /// <summary>
    /// Random step for obstacle loops, in U or V units. p ramps from 0.25 to 1 between distances
    /// 100 and 2000, and the clamp holds it at 0.25 until distance 575. Example for None, normal
    /// size, vertical, at distance 1050: p = 0.5 and the step falls in [0.175, 0.35]. Types or
    /// flags without their own case give exactly 1.
    /// </summary>
    private float ObstacleSpacing (float progress, CrossingType cType, bool horizontal, bool large = false) {
        float p = Mathf.Clamp((progress - obstacleSpacingRampStart) / (obstacleSpacingRampEnd - obstacleSpacingRampStart), 0.25f, 1f);
        float min = 1f;
        float max = 1f;
        switch (cType) {
            case CrossingType.None:
                if (large) { // large objects
                    if (horizontal) {
                        min = Mathf.Lerp(0.4f, 0.1f, p);
                        max = Mathf.Lerp(1f, 0.25f, p);
                    }
                } else { // normal objects
                    if (horizontal) {
                        min = Mathf.Lerp(0.5f, 0.4f, p);
                        max = Mathf.Lerp(0.7f, 0.8f, p);
                    } else {
                        min = Mathf.Lerp(0.25f, 0.1f, p);
                        max = Mathf.Lerp(0.45f, 0.25f, p);
                    }
                }
                break;
            case CrossingType.River:
                if (horizontal) {
                    min = 0.2f;
                    max = 0.4f;
                } else {
                    min = 0.05f;
                    max = 0.2f;
                }
                break;
            case CrossingType.Train:
                if (large) {
                    if (horizontal) {
                        min = 0.3f;
                        max = 0.5f;
                    } else {
                        min = 0.05f;
                        max = 0.2f;
                    }
                }
                break;
            default:
                break;
        }
        float spacing = Random.Range(min, max);
        return spacing;
    }

    /// <summary>
    /// Spreads spawning over frames: each call takes the current counter as its delay and then
    /// bumps it, so the Nth call in a polygonize run waits N − 1 end-of-frames. The parameter named
    /// gameObject hides Component.gameObject inside this method. Pooled prefabs come from
    /// ObjectPoolManager, every spawn is parented to this node, and animals are told which node
    /// created them.
    /// </summary>
    private IEnumerator StaggeredInstantiate (GameObject gameObject, Vector3 position, Quaternion rotation, bool randomRotation = false) {
        int waitFrames = staggeredInstantiateFrames;
        staggeredInstantiateFrames++;
        for (int i = 0; i < waitFrames; i++) {
            yield return new WaitForEndOfFrame();
        }
        GameObject go = null;
        if (gameObject.GetComponent<PooledPrefab>() != null) {
            go = ObjectPoolManager.CreatePooled(gameObject, position, rotation);
        } else {
            go = Instantiate(gameObject, position, rotation);
        }
        go.transform.SetParent(transform);
        if (randomRotation) {
            go.transform.Rotate(0f, Random.Range(0, 360), 0f);
        }
        Animal a = go.GetComponent<Animal>();
        if (a != null) {
            a.creatorNode = this;
        }
    }

    /// <summary>
    /// Moves this node and what it owns by an offset. Moving the transform carries its children
    /// along, but world-space particles, endContour points and unparented animals have to be moved
    /// by hand, and each Barn child gets its own Shift call.
    /// </summary>
    public void Shift (Vector3 shift) {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
            if (ps.simulationSpace == ParticleSystemSimulationSpace.World) {
                // Particles are read into an array sized by maxParticles, offset, and written
                // back.
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.maxParticles];
                ps.GetParticles(particles);
                for (int i = 0; i < particles.Length; i++) {
                    particles[i].position += shift;
                }
                ps.SetParticles(particles, particles.Length);
            }   
        }
        transform.position += shift;
        foreach (Barn barn in GetComponentsInChildren<Barn>()) {
            barn.Shift(shift);
        }
        if (endContour != null) {
            for (int i = 0; i < endContour.Count; i++) {
                endContour[i] += shift;
            }
        }
        for (int i = 0; i < animals.Count; i++) {
            if (animals[i] != null && animals[i].transform.parent == null) {
                animals[i].Shift(shift);
            }
        }
    }

    /// <summary>
    /// Rebuilds only this node's own mesh from the stored local-space lists, replacing any merged
    /// or emptied mesh; the collider is left alone. It does nothing before polygonize has filled
    /// the lists.
    /// </summary>
    public void RePolygonize () {
        StartCoroutine(rePolygonize());
    }

    private IEnumerator rePolygonize () {
        if (verts != null && tris != null && uvs != null && colors != null) {
            Mesh mesh = new Mesh();
            if (GetComponent<MeshFilter>().mesh != null) {
                Destroy(GetComponent<MeshFilter>().mesh);
            }
            GetComponent<MeshFilter>().mesh = mesh;
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.colors32 = colors.ToArray();
            mesh.RecalculateNormals();
        }
        yield return true;
    }

    /// <summary>
    /// Replaces the rendered mesh with an empty one; the collider keeps whatever mesh it had.
    /// </summary>
    public void Depolygonize () {
        Mesh mesh = new Mesh();
        if (GetComponent<MeshFilter>().mesh != null) {
            Destroy(GetComponent<MeshFilter>().mesh);
        }
        GetComponent<MeshFilter>().mesh = mesh;
    }

    /// <summary>
    /// Changes the layer of this node's own GameObject only, not of its children.
    /// </summary>
    public void DeCollide () {
        gameObject.layer = LayerMask.NameToLayer("InactiveTrack");
    }

    /// <summary>
    /// Finds the segment a world position lies on and returns the spline direction there, with its
    /// track distance in distance. Progress is the length of the projection onto the straight chord
    /// to nextNode, and anything at or past 1 is passed to the next node. It also sets the camera
    /// planes at ±0.3 width, the car boundaries at the track edges and the corridor centre plane.
    /// </summary>
    public Vector3 Forward (Vector3 pos, out float distance) {
        // With no successor there is no segment: distance is 0, the node's own forward is
        // returned, and no planes are updated.
        if (nextNode == null) {
            distance = 0f;
            return transform.forward;
        }

        Vector3 direction = nextNode.transform.position - transform.position;
        Vector3 current = Vector3.Project(pos - transform.position, direction);
        
        float progress = current.magnitude / direction.magnitude;
        if (progress >= 1f) {
            // past next node
            return nextNode.Forward(pos, out distance);
        }

        float actualProgress = progress;
        // Capped so the 0.01 look-ahead below still evaluates at t ≤ 1. The true progress is
        // restored before the position is computed.
        if (progress >= 0.99f) {
            progress = 0.99f;
        }

        // Track distance; for example, node 5 with spacing 100 at progress 0.3 gives 530.
        float d = number * nodeSpacing + nodeSpacing * progress;
        distance = d;

        Vector3 p0 = prevNode != null ? prevNode.transform.position : transform.position + (transform.position - nextNode.transform.position);
        Vector3 p1 = transform.position;
        Vector3 p2 = nextNode.transform.position;
        Vector3 p3 = nextNode.nextNode != null ? nextNode.nextNode.transform.position : nextNode.transform.position + (nextNode.transform.position - transform.position);

        Vector3 q1 = 0.5f * (
            (2f * p1) + 
            (-p0 + p2) * progress + 
            (2f * p0 - 5f * p1 + 4f * p2 - p3) * progress * progress + 
            (-p0 + 3f * p1 - 3f * p2 + p3) * progress * progress * progress
        );
        progress += 0.01f; // small amount to get next point on spline
        Vector3 q2 = 0.5f * (
            (2f * p1) +
            (-p0 + p2) * progress +
            (2f * p0 - 5f * p1 + 4f * p2 - p3) * progress * progress +
            (-p0 + 3f * p1 - 3f * p2 + p3) * progress * progress * progress
        );

        Vector3 forward = (q2 - q1).normalized;
        progress = actualProgress;

        Vector3 up0 = prevNode != null ? prevNode.transform.up : transform.up + (transform.up - nextNode.transform.up);
        Vector3 up1 = transform.up;
        Vector3 up2 = nextNode.transform.up;
        Vector3 up3 = nextNode.nextNode != null ? nextNode.nextNode.transform.up : nextNode.transform.up + (nextNode.transform.up - transform.up);

        q1 = 0.5f * (
            (2f * p1) +
            (-p0 + p2) * progress +
            (2f * p0 - 5f * p1 + 4f * p2 - p3) * progress * progress +
            (-p0 + 3f * p1 - 3f * p2 + p3) * progress * progress * progress
        );
        Vector3 up = 0.5f * (
            (2f * up1) +
            (-up0 + up2) * progress + 
            (2f * up0 - 5f * up1 + 4f * up2 - up3) * progress * progress +
            (-up0 + 3f * up1 - 3f * up2 + up3) * progress * progress * progress
        );

        Vector3 left = Vector3.Cross(forward, up).normalized;
        
        // Each plane faces inward from its side: the camera planes sit 30% of the width from the
        // spline point, and the car planes at the edges.
        CameraFollow.leftPlane = new Plane(-left, q1 + left * width * 0.3f);
        CameraFollow.rightPlane = new Plane(left, q1 - left * width * 0.3f);

        Car.leftBoundary = new Plane (-left, q1 + left * width * 0.5f);
        Car.rightBoundary = new Plane (left, q1 - left * width * 0.5f);

        float cwidth;
        float ccenter;
        FenceParameters(d, out cwidth, out ccenter);

        // Offset of the fence-corridor center from the track center. For example, ccenter = 0.4
        // shifts the center 0.1·width toward the left.
        float n = 0.5f - ccenter;
        Vector3 c = q1 + left * n * width;

        // Draws a red line, shown for one second, from the previous centre point to this one.
        Debug.DrawLine(centerPt, c, Color.red, 1f);
        centerPt = c;
        
        debugPt = c + up * 3f;

        center = new Plane(left, c);

        // A zero direction leaves the shared forward unchanged.
        if (forward != Vector3.zero) {
            TrackNode.forward = forward;
        }

        return forward;
    }

    /// <summary>
    /// Releases the node two back. Active pooled props are detached and returned with
    /// DestroyPooled, and inactive ones are only detached so that destroying the node does not take
    /// them with it. Then the node and everything else under it is destroyed, and the link is
    /// cleared.
    /// </summary>
    public void CleanUp () {
        // pool any prefabs that dont need culling or destroying
        if (prevNode != null && prevNode.prevNode != null) {
            foreach (PooledPrefab prefab in prevNode.prevNode.gameObject.GetComponentsInChildren<PooledPrefab>(true)) {
                if (prefab.gameObject.activeSelf) {
                    prefab.transform.SetParent(null);
                    prefab.DestroyPooled(0f);
                } else {
                    prefab.transform.SetParent(null);
                }
            }

            Destroy(prevNode.prevNode.gameObject);
            prevNode.prevNode = null;
        }
    }

    /// <summary>
    /// Destroys this node's material instance and mesh and clears the stored lists.
    /// </summary>
    private void OnDestroy () {
        Destroy(GetComponent<MeshRenderer>().material);
        Destroy(GetComponent<MeshFilter>().mesh);
        if (endContour != null) {
            endContour.Clear();
        }
        if (endNormals != null) {
            endNormals.Clear();
        }
        if (verts != null) {
            verts.Clear();
        }
        if (uvs != null) {
            uvs.Clear();
        }
        if (colors != null) {
            colors.Clear();
        }
        if (tris != null) {
            tris.Clear();
        }
        if (animals != null) {
            animals.Clear();
        }
    }

    /// <summary>
    /// Tries once per node to float a line of 2 to 8 coins above the spline, then continues to
    /// nextNode. The start V keeps the last coin, 0.07 × (n − 1) further on, inside this segment.
    /// Both ends are lifted 3.5 units and shifted sideways by up to a quarter of the width. If a
    /// capsule of radius 0.5 between them touches the Track or Obstacles layers, no coins are
    /// placed, but the node is still marked.
    /// </summary>
    public void MakeAirCoins () {
        if (nextNode == null || hasAirCoins) {
            return;
        }
        int numObjs = Random.Range(2, 9);
        float coinV = Random.Range(0.1f, 1f - (numObjs * 0.07f));
        float hV = coinV + 0.07f * (numObjs - 1);
        TrackNode tn;
        Vector3 start = GetPointOnSpline(coinV, out tn) + Vector3.up * 3.5f;
        Vector3 end = GetPointOnSpline(hV, out tn) + Vector3.up * 3.5f;
        Vector3 dir = (end - start).normalized;
        // Horizontal side vector, not normalized, so the sideways shift shrinks as the line gets
        // steeper.
        Vector3 left = Vector3.Cross(dir, Vector3.up);
        float offset = Random.Range(-0.25f, 0.25f);
        start += left * offset * width;
        end += left * offset * width;
        if (Physics.CheckCapsule(start, end, 0.5f, (1 << LayerMask.NameToLayer("Track")) | (1 << LayerMask.NameToLayer("Obstacles")))) {
            // hitting something
        } else {
            for (int i = 0; i < numObjs; i++) {
                // numObjs is at least 2, so the divisor is at least 1 and the coins run evenly
                // from start to end.
                Vector3 midPoint = Vector3.Lerp(start, end, (float)i / (numObjs - 1));
                GameObject go = Instantiate(airCoinObj, midPoint, Quaternion.LookRotation(-dir));
                go.transform.SetParent(transform);
            }
        }

        hasAirCoins = true;

        if (nextNode != null) {
            nextNode.MakeAirCoins();
        }
    }

    /// <summary>
    /// Set once MakeAirCoins has run for this node, whether or not it placed any coins.
    /// </summary>
    private bool hasAirCoins;

    /// <summary>
    /// Catmull-Rom point at t on this segment, with the owning node returned in node. A t below 0
    /// or above 1 is passed to the neighbour as 1 + t or t − 1: t = −0.2 gives 0.8 on prevNode, and
    /// t = 1.3 gives 0.3 on nextNode. At the chain ends t is clamped instead. The node that finally
    /// evaluates the point needs a nextNode.
    /// </summary>
    public Vector3 GetPointOnSpline (float t, out TrackNode node) {
        if (t < 0f) {
            if (prevNode != null) {
                return prevNode.GetPointOnSpline(1f + t, out node);
            } else {
                t = 0f;
            }
        }
        if (t > 1f) {
            if (nextNode != null) {
                return nextNode.GetPointOnSpline(t - 1f, out node);
            } else {
                t = 1f;
            }
        }

        Vector3 p0 = prevNode != null ? prevNode.transform.position : transform.position + (transform.position - nextNode.transform.position);
        Vector3 p1 = transform.position;
        Vector3 p2 = nextNode.transform.position;
        Vector3 p3 = nextNode.nextNode != null ? nextNode.nextNode.transform.position : nextNode.transform.position + (nextNode.transform.position - transform.position);

        Vector3 pos = 0.5f * (
            (2f * p1) +
            (-p0 + p2) * t +
            (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
            (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
        );

        node = this;
        return pos;
    }

    /// <summary>
    /// Fraction of the way from this node toward nextNode, found by projecting pos onto the chord
    /// between them. Without a successor, a chord of length nodeSpacing along forward is used. The
    /// length of the projection is taken, so the result is never negative.
    /// </summary>
    public float GetProgressAlong (Vector3 pos) {
        Vector3 direction;
        if (nextNode != null) {
            direction = nextNode.transform.position - transform.position;
        } else {
            direction = transform.forward.normalized * nodeSpacing;
        }
        Vector3 current = Vector3.Project(pos - transform.position, direction);
        float p = current.magnitude / direction.magnitude;
        return p;
    }
}
