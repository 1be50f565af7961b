/*
 * Builds a jagged lightning mesh by repeated midpoint displacement and then fades it out over its
 * life. Setup stores the life, resets the tint and calls GenerateMesh, which puts the main line in
 * a queue and drains it through AddLine. AddLine subdivides one line, may queue forks from its new
 * midpoints, and appends a quad strip for that line to the shared vertex, uv, color and index
 * lists. Run has to be called each frame to count the life down and scale the tint alpha, and it
 * returns false once the bolt has faded.
 */
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    Mesh mesh;
    MeshFilter meshFilter;

    /// <summary>
    /// Limit on how far a midpoint may move sideways, as a fraction of the segment length: a
    /// 10-unit segment's midpoint can shift up to 2 units.
    /// </summary>
    float chaosFactor = 0.2f;
    /// <summary>
    /// Serves both as the chance of forking at each new midpoint and, multiplied by layerCount, as
    /// the deepest layer allowed to fork.
    /// </summary>
    float forkedness = 0.5f;
    int layerCount = 6;
    float wEndMultiplier = 0.5f;

    int maxForkLayerBase = 5;
    int maxForkLayer;

    List<Vector3> vertices;
    List<int> indices;
    List<Vector2> uvs;
    List<Color> colors;

    /// <summary>
    /// Running count of vertices already appended for the current mesh, used as the base index for
    /// each new line's triangles.
    /// </summary>
    int vertexCount;

    Vector2[] lineVertices;

    Material material;
    float maxLife;
    float life;

    List<LineInfo> lineInfos;

    float forkLengthMultiplier = 0.6f;
    float forkLengthVariance = 0.2f;


    void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        vertices = new List<Vector3>();
        indices = new List<int>();
        uvs = new List<Vector2>();
        colors = new List<Color>();

        // +1 on the end to account for midpoints.
        // the 2^layercount -1 for complete layers, lines per segment double each layer
        lineInfos = new List<LineInfo>();

        // The shift binds after the subtraction, so with layerCount 6 this is 2^5 + 1 = 33 points,
        // the most any line needs because forks start deeper and use fewer.
        int vertexCount = (1 << layerCount - 1) + 1;

        lineVertices = new Vector2[vertexCount];
        mesh = new Mesh();
        meshFilter.mesh = mesh;

        material = GetComponent<MeshRenderer>().material;

        // floor(6 × 0.5) = 3, which is below the base cap of 5, so forks can start at layers up to
        // 3.
        maxForkLayer = Mathf.Min(Mathf.FloorToInt(layerCount * forkedness), maxForkLayerBase);
    }

    void SetColor(Color color)
    {
        material.SetColor("_TintColor", color / 2);
    }

    public bool Run(float dt)
    {
        if (life > 0)
        {
            life -= dt;
            if (life <= 0)
            {
                SetColor(new Color(1,1,1,0));
                return false;
            }
            else
            {
                // Alpha falls linearly from 1 to 0 over the life span.
                var alphaRatio = life / this.maxLife;
                SetColor(new Color(1, 1, 1, alphaRatio));
                return true;
            }
        }
        return false;
    }

    public void Setup(Vector2 start, Vector2 end, float life, float width)
    {
        this.life = life;
        this.maxLife = life;

        SetColor(Color.white);
        GenerateMesh(start, end, width);
    }


    void GenerateMesh(Vector2 start, Vector2 end, float w)
    {
        vertices.Clear();
        uvs.Clear();
        colors.Clear();
        indices.Clear();
        vertexCount = 0;
        lineInfos.Clear();

        // Lines are handled in the order they were added; forks queued while a line is processed
        // are drained by the same loop, so one call builds the whole tree.
        AddLineInfo(start, end, w, 0, -1);

        while (lineInfos.Count > 0)
        {
            var lineInfo = lineInfos[0];
            lineInfos.RemoveAt(0);

            AddLine(lineInfo);
        }

        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colors);
        mesh.SetTriangles(indices, 0);
    }

    void AddLineInfo(Vector2 start, Vector2 end, float w, int startLayer, int rootId)
    {
        var li = new LineInfo()
        {
            start = start,
            end = end,
            w = w,
            startLayer = startLayer,
        };
        lineInfos.Add(li);
    }

    struct LineInfo
    {
        public Vector2 start;
        public Vector2 end;
        public float w;
        public int startLayer;
    }

    void AddLine(LineInfo lineInfo)
    {
        Vector2 start = lineInfo.start;
        Vector2 end = lineInfo.end;
        int startLayer = lineInfo.startLayer;
        float w = lineInfo.w;
        float w2 = w * wEndMultiplier;

        // Forks start deeper and so get fewer layers: a fork starting at layer 2 has 4 layers and
        // (1 << 3) + 1 = 9 points.
        int layerCount = this.layerCount - startLayer;

        // 1 at the start + all the pairs of line per new points per layer
        int vertexCount = (1 << layerCount - 1) + 1;

        lineVertices[0] = start;
        lineVertices[vertexCount - 1] = end;

        // Alpha fades with depth: the main line is opaque, and a fork starting at layer 3 of 6
        // gets 0.5.
        Color color = new Color(1, 1, 1, 1 - (float)startLayer / this.layerCount);

        Vector2 normal = Vector2.zero;

        // skip the last layer, because the last points already exist from the layer before
        for (int layer = 0; layer < layerCount - 1; layer++)
        {
            // the loop that creates the new points in the layer
            int index = 0;
            // Spacing between the points that already exist in this pass; with 33 points it is 32,
            // then 16, then 8, halving with each layer.
            int midpointOffset = 1 << (layerCount - layer - 1);
            while (index < vertexCount - 1)
            {
                int nextIndex = index + midpointOffset;
                Vector2 posA = lineVertices[index];
                Vector2 posB = lineVertices[nextIndex];
                Vector2 diff = posB - posA;
                float diffMag = diff.magnitude;
                float offsetSize = diffMag * chaosFactor;

                diff = diff / diffMag;
                normal = new Vector2(-diff.y, diff.x);

                int midpointIndex = (index + nextIndex) / 2;
                Vector2 vertex = (posA + posB) * 0.5f;
                vertex += normal * Random.Range(-offsetSize, offsetSize);

                lineVertices[midpointIndex] = vertex;

                index = nextIndex;

                int nextLayer = startLayer + layer + 1;
                if (nextLayer <= maxForkLayer && Random.value < forkedness)
                {
                    // Fork width shrinks with the square of the remaining depth: at layer 3 of 6,
                    // (1 − 0.5)² = 0.25 of the parent width.
                    float newW = 1 - (float)nextLayer / this.layerCount;
                    newW *= newW;
                    float forkLength = Random.value * forkLengthVariance + forkLengthMultiplier;
                    // The fork continues the direction from posA through the new point, reaching
                    // 0.6 to 0.8 times that distance beyond it.
                    Vector2 forkEnd = vertex + (vertex - posA) * forkLength;

                    AddLineInfo(vertex, forkEnd, w * newW, nextLayer, this.vertexCount + midpointIndex * 2);
                }
            }
        }



        // the finished mesh generation part
        // vertices are extruded
        for (int i = 0; i < vertexCount; i++)
        {
            float step = (float)i / (vertexCount - 1);
            // Squaring the progress keeps the line near full width for longer before it tapers
            // toward w2 at the end.
            step = step * step;
            float thickness = w + (w2 - w) * step;

            if (i == 0)
            {
                Vector2 dir = (lineVertices[i + 1] - lineVertices[i]).normalized;
                normal = new Vector2(-dir.y, dir.x) * thickness;
            }
            else if (i == vertexCount - 1)
            {
                Vector2 dir = (lineVertices[i] - lineVertices[i - 1]).normalized;
                normal = new Vector2(-dir.y, dir.x) * thickness;
            }
            if (i > 0 && i < vertexCount - 1)
            {
                Vector2 dirLeft = (lineVertices[i] - lineVertices[i - 1]).normalized;
                Vector2 dirRight = (lineVertices[i + 1] - lineVertices[i]).normalized;
                Vector2 dir = (dirLeft + dirRight).normalized;
                // This is half the signed turn between the two segments; dividing by its cosine
                // widens the offset at bends so both edges keep the full thickness.
                float angle = Mathf.Atan2(dirLeft.x * dirRight.y - dirLeft.y * dirRight.x, dirLeft.x * dirRight.x + dirLeft.y * dirRight.y) / 2;

                normal = new Vector2(-dir.y, dir.x) * thickness / Mathf.Cos(angle);
            }

            vertices.Add(lineVertices[i] - normal);
            vertices.Add(lineVertices[i] + normal);
            uvs.Add(new Vector2(step, 0));
            uvs.Add(new Vector2(step, 1));

            colors.Add(color);
            colors.Add(color);
        }

        // Two triangles per segment join this point's vertex pair to the next point's pair, offset
        // by the vertices already added for earlier lines.
        for (int i = 0; i < vertexCount - 1; i++)
        {
            int current = this.vertexCount + i * 2;
            indices.Add(current);
            indices.Add(current + 1);
            indices.Add(current + 2);
            indices.Add(current + 1);
            indices.Add(current + 3);
            indices.Add(current + 2);
        }

        this.vertexCount += vertexCount * 2;
    }
}
