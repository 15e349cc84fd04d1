/*
 * Builds a ribbon trail mesh that follows a bone found by watchBonePath under this object. Each
 * LateUpdate samples the bone at most once every 0.03 seconds into a newest-first node list capped
 * at max(2, fadeOutCount). It then rebuilds two vertices per node, UVs and colours fading by node
 * index, and a quad-strip index buffer in the MeshFilter's mesh. A jump of more than 2 units
 * restarts the trail from a single node, and vertices are converted into this object's local
 * space.
 */
using UnityEngine;
using ZaldaDor;

[RequireComponent(typeof(MeshFilter))]
public class SkinedTrail : MonoBehaviour
{
    /// <summary>
    /// Resolved lazily in UpdateTail; while it resolves to null, no trail is drawn and the lookup
    /// is retried every frame.
    /// </summary>
    public string watchBonePath = "";

    /// <summary>
    /// Raised to at least 2 when used; it also divides the node index for the UV and colour fade.
    /// </summary>
    public int fadeOutCount = 9;
    public float tailWidth = 0.2f;
    public Color startColor = new Color(1f,1f,1f,1f);
    public Color endColor = new Color(1f,1f,1f,1f);
    /// <summary>
    /// Rotated by the bone's rotation and added to new nodes, except the single node that starts or
    /// restarts the trail.
    /// </summary>
    public Vector3 offset = new Vector3(0f,0f,0f);

    private class stTrailNode
    {
        public Vector3 _position;
    };
    BetterList<stTrailNode> _listTrailNode;

    Mesh m_Mesh;
    BetterList<Vector3> m_vertices;
    BetterList<Vector2> m_UVs;
    BetterList<Color> m_colors;
    /// <summary>
    /// Rebuilt only when the node count changes, with 6 indices per segment.
    /// </summary>
    int[] m_Indecies;
    
    Transform m_RootCache;
    float m_fLastTime;

    /// <summary>
    /// The previous raw bone position, without the offset, used for the teleport distance.
    /// </summary>
    Vector3 m_lastPos;

    void Awake()
    {
        m_RootCache = null;
        m_Mesh = new Mesh();
        m_vertices = new BetterList<Vector3>();
        m_UVs = new BetterList<Vector2>();
        m_colors = new BetterList<Color>();
        m_lastPos = Vector3.zero;

        m_Mesh.MarkDynamic();
        MeshFilter meshFilter = GetComponent(typeof(MeshFilter)) as MeshFilter;
        meshFilter.mesh = m_Mesh;

        if (null==_listTrailNode)
        {
            _listTrailNode = new BetterList<stTrailNode>();
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        // The mesh created in Awake belongs to this component, so it is destroyed along with it.
        NGUITools.DestroyImmediate(m_Mesh);
    }

    void LateUpdate()
    {
        UpdateTail();
    }
    /// <summary>
    /// 清楚拖尾
    /// </summary>
    public void ClearTail()
    {
        if (null!=m_Mesh)
        {
            m_Mesh.Clear();
            // With the list empty, the next sample starts a new trail from one node.
            _listTrailNode.Clear();
        }
    }

    void UpdateTail()
    {
        if (null==m_Mesh)
            return;

        if (null == _listTrailNode)
        {
            _listTrailNode = new BetterList<stTrailNode>();
        }

        if (null == m_RootCache)
        {
            m_RootCache = DMSceneInterface.TryGetBoneTransform(this.transform, watchBonePath);
        }
        
        if (null == m_RootCache)
            return;

        Vector3 vcPos = m_RootCache.position;
        
        int nListCount = Mathf.Max(2, fadeOutCount);
        // The first sample only records a node and the time; a mesh needs at least two nodes.
        if (0 >= _listTrailNode.size)
        {
            stTrailNode nodeNew = new stTrailNode();
            nodeNew._position = vcPos;

            m_lastPos.Set(vcPos.x, vcPos.y, vcPos.z);

            m_fLastTime = Time.timeSinceLevelLoad;

            _listTrailNode.Add(nodeNew);

            return;
        }

        // Between samples, the mesh built from the last sample stays as it is.
        if (0.03f > (Time.timeSinceLevelLoad - m_fLastTime))
            return;

        m_fLastTime = Time.timeSinceLevelLoad;

        float fDistance = Vector3.Distance(vcPos, m_lastPos);
        m_lastPos.Set(vcPos.x, vcPos.y, vcPos.z);
        // 瞬移直接整体平移
        if (2.0f < fDistance)
        {
            // At the 0.03 s sampling interval, a jump over 2 units means roughly 66 units per
            // second or more; the trail restarts at the new point with an empty mesh.
            stTrailNode nodeNew = new stTrailNode();
            nodeNew._position = vcPos;
            _listTrailNode.Clear();
            _listTrailNode.Add(nodeNew);
            
            m_Mesh.Clear();
            return;
        }

        // 计算位移
        stTrailNode nodeNew2 = new stTrailNode();
        nodeNew2._position = vcPos;
        Matrix4x4 mat = Matrix4x4.TRS(Vector3.zero, m_RootCache.rotation, Vector3.one);
        nodeNew2._position += mat.MultiplyPoint3x4(offset);

        // The head before this sample, used as the direction reference for the new node 0.
        Vector3 vcPosLast = _listTrailNode[0]._position;

        // Until the list is full, new nodes are inserted at the head; once it is full, entries
        // shift toward the tail, the oldest drops off and the new node takes index 0. With
        // fadeOutCount 9, the list grows to 9 nodes and stays there.
        if (nListCount > _listTrailNode.size)
        {
            _listTrailNode.Insert(0, nodeNew2);
        }
        else
        {
            // Trims the list when fadeOutCount has been lowered after the list filled.
            if (nListCount < _listTrailNode.size)
            {
                _listTrailNode.RemoveRange(nListCount, _listTrailNode.size - nListCount);
            }

            for (int i = _listTrailNode.size - 1; 0 < i; --i)
            {
                _listTrailNode[i] = _listTrailNode[i - 1];
            }

            _listTrailNode[0] = nodeNew2;
        }

        // n nodes form n-1 quads; for example, 9 nodes give 8 quads and 48 indices.
        int nIndeciesNum = (_listTrailNode.size - 1) * 6;
        m_vertices.Clear();
        m_UVs.Clear();
        m_colors.Clear();

        if (null == m_Indecies || nIndeciesNum != m_Indecies.Length)
        {
            m_Indecies = new int[nIndeciesNum];
            int nNum = nIndeciesNum / 6;
            for (int i = 0; i < nNum; ++i)
            {
                // Vertices 2i and 2i+1 are node i's two sides; the quad to node i+1 is split into
                // the triangles (2i, 2i+1, 2i+2) and (2i+2, 2i+1, 2i+3).
                m_Indecies[i * 6] = i * 2;
                m_Indecies[i * 6 + 1] = i * 2 + 1;
                m_Indecies[i * 6 + 2] = i * 2 + 2;

                m_Indecies[i * 6 + 3] = i * 2 + 2;
                m_Indecies[i * 6 + 4] = i * 2 + 1;
                m_Indecies[i * 6 + 5] = i * 2 + 3;
            }

            // Clearing first keeps old triangles from referencing vertices that the new, shorter
            // arrays no longer have.
            m_Mesh.Clear();
        }

        Matrix4x4 matWorldToLocal = transform.worldToLocalMatrix;

        Vector3 vcLast = vcPosLast;
        for (int i = 0; i < _listTrailNode.size; ++i)
        {
            // The direction toward the newer neighbour is projected onto XY and turned 90 degrees
            // about Z, so the width lies across the motion within the XY plane.
            Vector3 vDir1 = vcLast - _listTrailNode[i]._position;
            Vector2 vDir2 = new Vector2(vDir1.x, vDir1.y);
            // A near-zero XY difference, such as motion purely along Z, falls back to (0,1,0) as
            // the width direction.
            if (0.0001 >= vDir2.magnitude)
            {
                vDir1.x = 0f;
                vDir1.y = 1f;
                vDir1.z = 0f;
            }
            else
            {
                vDir2 = vDir2.normalized;
                vDir1.x = vDir2.x;
                vDir1.y = vDir2.y;
                vDir1.z = 0f;

                Quaternion q = Quaternion.Euler(new Vector3(0, 0, 90));
                Matrix4x4 matRotate = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
                vDir1 = matRotate.MultiplyPoint3x4(vDir1);
            }
            // Runs from 0 at the head to (n-1)/nListCount at the tail, for example 8/9 with 9
            // nodes, so the tail never quite reaches endColor or u=1.
            float fPer = (float)i / nListCount;

            // Each node contributes one vertex half the tail width to each side of its centre.
            m_vertices.Add(matWorldToLocal.MultiplyPoint(_listTrailNode[i]._position - vDir1 * 0.5f * tailWidth));
            m_vertices.Add(matWorldToLocal.MultiplyPoint(_listTrailNode[i]._position + vDir1 * 0.5f * tailWidth));

            vcLast = _listTrailNode[i]._position;

            m_UVs.Add(new Vector2(fPer, 1f));
            m_UVs.Add(new Vector2(fPer, 0));

            Color col = Color.Lerp(startColor, endColor, fPer);
            m_colors.Add(col);
            m_colors.Add(col);
        }

        // Vertices are assigned before triangles, so the indices are checked against the new
        // vertex count.
        m_Mesh.vertices = m_vertices.ToArray();
        m_Mesh.colors = m_colors.ToArray();
        m_Mesh.uv = m_UVs.ToArray();

        m_Mesh.triangles = m_Indecies;
    }
};
