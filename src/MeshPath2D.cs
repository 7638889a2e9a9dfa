/*
 * Builds Unity meshes from a Path2D whose x and y become world x and z at height 0. Extrude raises
 * a wall along the closed path, and Inset makes a flat band between the path and an offset copy.
 * Stroke makes an open strip, and Fill triangulates the polygon by ear clipping through
 * Fill_GetTriangles, Fill_Snip and Fill_InsideTriangle. The builders set vertices, triangles and
 * UVs but no normals. RecalculateNormals uses VertexKey and VertexEntry to group triangle corners
 * by position and to blend face normals within an angle limit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//side face
public class MeshPath2D
{
    /// <summary>
    /// Coordinates are scaled by 100000 and rounded, so positions closer than about 0.00001 share a
    /// key; e.g. x values 1.000001 and 1.000004 both become 100000.
    /// </summary>
    struct VertexKey
    {
        private const int Tolerance = 100000;
 
        readonly long _x;
        readonly long _y;
        readonly long _z;
 
        /// <summary>
        /// Constructor.
        /// </summary>
        public VertexKey(Vector3 position)
        {
            _x = (long)(Mathf.Round(position.x * Tolerance) );
            _y = (long)(Mathf.Round(position.y * Tolerance) );
            _z = (long)(Mathf.Round(position.z * Tolerance) );
        }
 
        /// <summary>
        /// For HashMap.
        /// </summary>
        public override bool Equals(object obj)
        {
            VertexKey key = (VertexKey)obj;
            return ((_x == key._x) && (_y == key._y) && (_z == key._z));
        }
 
        /// <summary>
        /// For HashMap.
        /// </summary>
        public override int GetHashCode()
        {
            long hash = _x * 7 ^ _y * 13 ^ _z * 27;
            return hash.GetHashCode();
        }
    }
 
    /// <summary>
    /// Parallel lists of (vertex index, triangle index) pairs for one shared position; slot k of
    /// both arrays describes the same corner, and only the first Count slots are valid.
    /// </summary>
    sealed class VertexEntry
    {
        public int[] TriangleIndex = new int[4];
        public int[] VertexIndex = new int[4];
 
        int _count = 0;
 
        int _reserved = 4;
 
        public VertexEntry(){}
 
        public int Count { get{ return _count; }}
 
        public void Add(int vertIndex, int triIndex)
        {
            if( _reserved == _count )
            {
                _reserved *= 2;
                Array.Resize(ref TriangleIndex, _reserved);
                Array.Resize(ref VertexIndex, _reserved);
            }
 
            TriangleIndex[_count] = triIndex;
            VertexIndex[_count]   = vertIndex;
            _count++;
        }
    }

    //横方向に線を作る
    public static Mesh Extrude( Path2D path2D, float offset, float uvSizeLength )
    {
        // The path is marked closed before the loops below read indices 0 through path2D.length,
        // one past its last point.
        path2D.isClosed = true;

        // For a path of 4 points this gives 10 vertices, a bottom and a top one for each of
        // indices 0 to 4, and 24 indices for 4 quads of two triangles each.
        int[] triangles = new int[(path2D.length -1 +1) *2 *3];
        Vector3[] vertices = new Vector3[(path2D.length+1) *2 ];

        for( int i=0; i < path2D.length +1; i++ )
        {
            vertices[i*2    ] = new Vector3( path2D[i].x, 0      , path2D[i].y );
            vertices[i*2 +1 ] = new Vector3( path2D[i].x, offset , path2D[i].y );
        }

        var uv = new Vector2[vertices.Length];

        float length = 0;
        
        for (var i = 0; i < path2D.length + 1; i ++)
        {
            // V is 1 on the bottom row and 0 on the top row, and u is the distance walked so far
            // divided by uvSizeLength; e.g. after 4 units with uvSizeLength 2, u is 2.
            uv[i * 2    ] = new Vector2(length, 1 * uvSizeLength) * (1f / uvSizeLength);
            uv[i * 2 +1] = new Vector2(length, 0 * uvSizeLength) * (1f / uvSizeLength);
            
            length += Vector3.Distance( vertices[i * 2], vertices[ (i +1) * 2 % vertices.Length] );
        }

        for (var i = 0; i < path2D.length-1 +1; i ++)
        {
            var first_1 = i * 2;
            var first_2 = first_1 + 1;
            var second_1 = (i + 1) * 2;
            var second_2 = second_1 + 1;

            var ti = i * 2 * 3;

            // Each quad is split along the diagonal from point i's top vertex to point i+1's
            // bottom vertex.
            triangles[ti + 0] = first_2;
            triangles[ti + 1] = first_1;
            triangles[ti + 2] = second_1;
            triangles[ti + 3] = first_2;
            triangles[ti + 4] = second_1;
            triangles[ti + 5] = second_2;
        }

        // The object initializer assigns vertices before triangles, so the indices are checked
        // against a vertex array that already exists.
        return new Mesh { vertices = vertices, triangles = triangles, uv = uv  };
    }

    public static Mesh Inset( Path2D path2D, float offset, float smoothing, float uvSizeLength )
    {
        Path2D orig, next;
        // A negative offset makes the smoothed offset copy the first ring and the input the second
        // ring; otherwise the order is reversed.
        if( offset < 0 )
        {
            orig = Path2D.CreateOffset( path2D, offset, isClosed: true );
            orig.Smooth( smoothing );
            next = path2D;
        }
        else
        {
            orig = path2D;
            next = Path2D.CreateOffset( path2D, offset, isClosed: true );
            next.Smooth( smoothing );
        }
        
        int[] triangles = new int[(path2D.length -1 +1) *2 *3];
        Vector3[] vertices = new Vector3[(path2D.length+1) *2 ];

        for( int i=0; i < path2D.length +1; i++ )
        {
            vertices[i*2    ] = new Vector3( orig[i].x, 0      , orig[i].y );
            // Both rings lie at height 0, so the band is flat; even vertices hold the first ring
            // and odd vertices the second.
            vertices[i*2 +1 ] = new Vector3( next[i].x, 0 , next[i].y );
        }

        var uv = new Vector2[vertices.Length];

        float length = 0;

        for (var i = 0; i < path2D.length+1; i ++)
        {
            float s = 1/uvSizeLength;
            
            uv[i * 2] = new Vector2(length, 0 + uvSizeLength) * s ;
            uv[i * 2 + 1] = new Vector2(length, 0 + 0 ) * s ;
            
            length += Vector3.Distance( vertices[ i*2+1 ], vertices[ ((i+1)*2 +1) % vertices.Length ] );
        } 

        for (var i = 0; i < path2D.length-1 +1; i ++)
        {
            var first_1 = i * 2;
            var first_2 = first_1 + 1;
            var second_1 = (i + 1) * 2;
            var second_2 = second_1 + 1;

            var ti = i * 2 * 3;

            triangles[ti + 0] = first_2;
            triangles[ti + 1] = first_1;
            triangles[ti + 2] = second_1;
            triangles[ti + 3] = first_2;
            triangles[ti + 4] = second_1;
            triangles[ti + 5] = second_2;
        }

        return new Mesh { vertices = vertices, triangles = triangles, uv = uv  };
    }
    

    //線を作る
    public static Mesh Stroke( Path2D path2D, float thickness, float textureLength )
    {
        // Unlike Extrude, the strip is open: n points give 2n vertices and n-1 quads; e.g. 5
        // points give 10 vertices and 24 indices.
        int[] triangles = new int[(path2D.length -1) *2 *3 ];
        Vector3[] vertices = new Vector3[path2D.length *2 ];

        for( int i=0; i < path2D.length; i++ )
        {
            int now  = i;
            int next = (i+1)%path2D.length;
            // The last point has no next point, so its direction is taken toward the previous
            // point, and n is flipped below to keep it on the same side as the others.
            if( i == path2D.length -1 && i > 0 )
                next = i -1;

            Vector3 p_now  = new Vector3( path2D[now].x , 0 , path2D[now].y );
            Vector3 p_next = new Vector3( path2D[next].x, 4 , path2D[next].y );
            
            Vector3 d = (p_next-p_now).normalized;
            // Cross(d, d+up) equals Cross(d, up), which has no y part, so the height 4 given to
            // p_next drops out after normalizing; n is zero when two neighbouring points coincide.
            Vector3 n = Vector3.Cross( d, d+Vector3.up ).normalized;
            if( i == path2D.length -1)
                n *= -1;
            
            // The strip is 2*thickness wide; for a segment along +x, n is (0,0,1), so the even
            // vertex lands at z - thickness and the odd one at z + thickness.
            vertices[i*2    ] = p_now + n * -thickness;
            vertices[i*2 +1 ] = p_now + n * +thickness;
        }

        var uv = new Vector2[vertices.Length];

        float length = 0;

        for (var i = 0; i < path2D.length; i ++)
        {
            float s = 1/textureLength;
            
            uv[i * 2] = new Vector2( length, 0f) * s ;
            uv[i * 2 + 1] = new Vector2( length, textureLength ) * s ;
            // u is the path distance walked so far over textureLength, and v is 0 or 1.
            length += Vector3.Distance( (Vector3)path2D[i], (Vector3)path2D[ (i+1) % path2D.length ] );
        }
        
        for (var i = 0; i < path2D.length-1; i ++)
        {
            var first_1 = i * 2;
            var first_2 = first_1 + 1;
            var second_1 = (i + 1) * 2;
            var second_2 = second_1 + 1;

            var ti = i * 2 * 3;

            triangles[ti + 0] = first_1;
            triangles[ti + 1] = second_2;
            triangles[ti + 2] = second_1;
            
            triangles[ti + 3] = first_1;
            triangles[ti + 4] = first_2;
            triangles[ti + 5] = second_2;
        }

        var ret = new Mesh { vertices = vertices, triangles = triangles, uv = uv  };

        return ret;
    }

    //面を作る
    public static Mesh Fill( Path2D path2D, float uvSize )
    {
        int[] triangles = Fill_GetTriangles(path2D);
        
        Vector3[] vertices = new Vector3[path2D.length  ];
        for( int i=0; i < vertices.Length; i++ )
        {
            vertices[i] = new Vector3( path2D[i].x, 0, path2D[i].y  );
        }

        Vector2[] uv = new Vector2[vertices.Length];
        for( int i=0; i < uv.Length; i++ )
        {
            // The UVs are planar: a point (3,6) with uvSize 3 gets (1,2).
            uv[i] = new Vector2( path2D[i].x, path2D[i].y ) * ( 1f / uvSize );
        }

        return new Mesh { vertices = vertices, triangles = triangles, uv = uv };
    }
 
    static int[] Fill_GetTriangles(Path2D path2D)
    {
        List<int> ret = new List<int>();
        int n = path2D.length ;
        if (n < 3 )
            return ret.ToArray();

        float area = 0.0f;
        // A shoelace sum over every edge from q to p, starting with the closing edge from the last
        // point to the first; a positive half-sum means counter-clockwise order in x/y.
        for( int q = n-1, p = 0; p < n ; q= p++)
        {
            Vector2 l = path2D[q];
            Vector2 r = path2D[p];
            area += l.x * r.y - r.x * l.y;
        }
        area   *= 0.5f;
 
        bool ccw = area > 0.0; //カウンタークロックワイズ
 
        // V lists the remaining point indices in counter-clockwise order, reversed for a clockwise
        // path, so Fill_Snip can require a positive turn at each ear.
        int[] V = new int[n];
        if( ccw )
        {
            for( int i=0; i < n; i++ )
                V[i] = i;
        }
        else
        {
            for( int i=0; i < n; i++ )
                V[i] = n -1 -i;
        }


 
 
        int nv = n;
        // count caps the failed ear attempts; after 2*nv passes with no ear clipped, the triangles
        // found so far are returned.
        int count = 2 * nv;
 
        int v = nv - 1;
        for (int m = 0; nv > 2; m++)
        {
            if( 0 >= (count--) )
                return ret.ToArray();
 
            int u;
 
            //3点を選択
            {
                // u, v and w are three consecutive positions in V that wrap to 0 at nv; v is the
                // ear tip being tried, and the walk moves one step each pass.
                u = v; //3点目
                if( nv <= u ) //θを超えていたら最初から
                    u = 0;
                v = u + 1; //2点目
                if( nv <= v ) //θを超えていたら最初から
                    v = 0;
 
                int w = v + 1; //1点目
 
                if( nv <= w ) //θを超えていたら最初から
                    w = 0;
 
                // Trace for the square (0,0),(1,0),(1,1),(0,1): it is counter-clockwise, so the
                // first pass tries u=3, v=0, w=1 and clips triangle 3,0,1, leaving V as 1,2,3;
                // then triangle 1,2,3 is clipped and nv reaches 2.
                if( Fill_Snip(path2D, u, v, w, nv, ref V))
                {
                    int uu, vv, ww;
                    uu = V[u];
                    vv = V[v];
                    ww = V[w];
                    ret.Add(uu);
                    ret.Add(vv);
                    ret.Add(ww);
 
                    // On success the tip v is removed by shifting the later entries left, and the
                    // attempt budget is reset for the smaller polygon.
                    m = 0;
 
                    //面を消す(vを消し出力から除いた扱いにする)
                    for (int s = v, t = v + 1; t < nv; s++, t++)
                        V[s] = V[t];
 
                    nv--;
                    count = 2 * nv;
                }
            }
        }
 
        // The list length is a multiple of three, so reversing keeps each triple together but
        // flips its winding; the square above ends as 3,2,1,1,0,3.
        ret.Reverse();
        return ret.ToArray();
    }
 
    static bool Fill_Snip(Path2D path2D, int u, int v, int w, int n, ref int[] V)
    {
        int p;
 
        // The ear is rejected unless the turn from A to B to C is counter-clockwise by more than
        // Mathf.Epsilon, which also rejects collinear points.
        Vector2 A = path2D[V[u]];
        Vector2 B = path2D[V[v]];
        Vector2 C = path2D[V[w]];
 
        //面の向きを計算して---(4)
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;
 
        //内部に他の点があった場合
        for (p = 0; p < n; p++)
        {
            // Any other remaining point inside or on the triangle blocks the ear; only the three
            // corner slots are skipped, so a separate point at a corner's coordinates also blocks
            // it.
            if ((p == u) || (p == v) || (p == w))
                continue;

            Vector2 P = path2D[V[p]];
 
            if (Fill_InsideTriangle(A, B, C, P))
                return false;
        }
        return true;
    }
 
    static bool Fill_InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;
 
        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx= P.x - A.x; apy= P.y - A.y;
        bpx= P.x - B.x; bpy= P.y - B.y;
        cpx= P.x - C.x; cpy= P.y - C.y;
 
        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;
 
        // P counts as inside when it lies left of or on each edge of the counter-clockwise
        // triangle.
        return (aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f);
    }

    //共有している面を法線ベクトルを計算し やわらかくする
    static void RecalculateNormals( Mesh mesh, float angle )
    {
        // Face normals are computed per triangle; then every corner is filed under its rounded
        // position, so separate vertices at one spot can share smoothing. The angle is given in
        // degrees.
        int[]     triangles = mesh.GetTriangles(0);
        Vector3[] vertices  = mesh.vertices;

        Vector3[] triangleNormals = new Vector3[triangles.Length / 3];
        Vector3[] normals = new Vector3[vertices.Length];
 
        angle *= Mathf.Deg2Rad;
 
        var dictionary = new Dictionary<VertexKey, VertexEntry>(vertices.Length);
 
        //面を頂点インデックスの辞書に 　法線 / 登録インデックス / 面 を登録
        for (var i = 0; i < triangles.Length; i += 3)
        {
            int i1 = triangles[i + 0];
            int i2 = triangles[i + 1];
            int i3 = triangles[i + 2];
 
            // Calculate the normal of the triangle
            Vector3 p1 = vertices[i2] - vertices[i1];
            Vector3 p2 = vertices[i3] - vertices[i1];
            Vector3 normal = Vector3.Cross(p1, p2).normalized;
            int triIndex = i / 3;
            triangleNormals[triIndex] = normal;

            VertexEntry entry;
 
            var key = new VertexKey( vertices[i1] );
            if( !dictionary.TryGetValue( key, out entry ) ){
                entry = new VertexEntry();
                dictionary.Add(key, entry);
            }
            entry.Add(i1, triIndex);
 
            key = new VertexKey( vertices[i2] );
            if( !dictionary.TryGetValue( key, out entry )){
                entry = new VertexEntry();
                dictionary.Add(key, entry);
            }
            entry.Add( i2, triIndex );
 
            key = new VertexKey( vertices[i3] );
            if( !dictionary.TryGetValue( key, out entry )){
                entry = new VertexEntry();
                dictionary.Add(key, entry);
            }
            entry.Add( i3, triIndex);
        }
 
 
        //辞書にある頂点リストから、融合しないように角度を見て法線の計算を行う
        foreach( VertexEntry vertexEntry in dictionary.Values )
        {
            for (var i = 0; i < vertexEntry.Count; ++i)
            {
                var sum = new Vector3();
                var vertexIndex = vertexEntry.VertexIndex[i];
                var triIndex = vertexEntry.TriangleIndex[i];
 
                for (var j = 0; j < vertexEntry.Count; ++j)
                {
                    // Faces on the same vertex index are always summed. Faces reached through
                    // another vertex at this position are added only within angle of this corner's
                    // face; e.g. at 30 degrees, faces 20 degrees apart blend but a 90 degree edge
                    // stays hard.
                    if( vertexEntry.VertexIndex[i] ==  vertexEntry.VertexIndex[j] ){
                        sum += triangleNormals[ vertexEntry.TriangleIndex[j] ];
                     }else{
                        float dot = Vector3.Dot( triangleNormals[vertexEntry.TriangleIndex[i]], triangleNormals[vertexEntry.TriangleIndex[j]]);
                        // The clamp keeps float rounding from pushing the dot product outside the
                        // range Acos accepts.
                        dot = Mathf.Clamp( dot, -0.99999f, 0.99999f );
                        float acos = Mathf.Acos( dot );
                        if( acos <= angle )
                            sum += triangleNormals[vertexEntry.TriangleIndex[j] ];
                    }
                }
 
                normals[vertexIndex] = sum.normalized;
            }
        }

        mesh.normals = normals;
    }

}
