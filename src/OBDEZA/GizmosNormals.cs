/*
 * Draws the mesh's vertex normals in white and its face normals in blue as gizmo lines while the
 * object is selected in the editor. _CalcNorms reads the shared mesh once at Start and stores each
 * normal as a local-space Ray. _DrawRay turns that ray into world space every time gizmos are
 * drawn. Setting m_NeedRecalc makes the next Update rebuild the rays and then clear the flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBDEZA
{
	public class GizmosNormals : MonoBehaviour {
        public bool m_NeedRecalc;
        public bool m_ShowVertexNormal = true;
        public bool m_ShowFaceNormal = true;
        public float m_NormLen = 0.3f;

        List<Ray> m_FaceNormals = new List<Ray>();
        List<Ray> m_VertNormals = new List<Ray>();
        MeshFilter m_MF;
        Mesh m_Mesh;

        Transform m_Tr;

        void Start () {
            m_Tr = transform;

            _CalcNorms();
        }

        void _CalcNorms() {
            m_FaceNormals.Clear();
            m_VertNormals.Clear();

            // find Mesh
            m_MF = GetComponent<MeshFilter>();
            // sharedMesh is the mesh asset itself, so its vertex and normal data are in the
            // object's local space.
            m_Mesh = m_MF.sharedMesh;

            // get Vertex Attributes.
            Vector3[] verts = m_Mesh.vertices;
            Vector3[] norms = m_Mesh.normals;
            int[] tris = m_Mesh.triangles;

            // Vertex: Position + Normal = Ray
            for( int i=0; i< verts.Length; ++i) {
                // Pairs each vertex with the normal at the same index, so the ray starts at the
                // vertex and points along its normal.
                m_VertNormals.Add( new Ray( verts[i], norms[i]));
            }
            
            // Face: Triangle center + Area = Ray
            for( int i=0; i< tris.Length; i+=3) {
                // Apply three positions: Triangle border and center.
                Vector3 v0 = verts[tris[i]];
                Vector3 v1 = verts[tris[i+1]];
                Vector3 v2 = verts[tris[i+2]];
                // The centroid is the average of the three corners; for corners (0,0,0), (1,0,0)
                // and (0,1,0) it is (1/3,1/3,0).
                Vector3 center = (v0+v1+v2) / 3;

                // Use "cross" to calc face direction, normalize to get this face's normal.
                Vector3 norm = Vector3.Cross( (v1-v0), (v2-v0)).normalized;
                m_FaceNormals.Add( new Ray( center, norm));
            }
        }

        void Update() {
            if( m_NeedRecalc) {
                _CalcNorms();

                // Clearing the flag limits the rebuild to one run per request instead of one per
                // frame.
                m_NeedRecalc = false;
            }
        }

        void OnDrawGizmosSelected() {
            if( m_ShowVertexNormal) {
                Gizmos.color = Color.white;
                foreach( Ray r in m_VertNormals) {
                    _DrawRay( r);
                }
            }

            if( m_ShowFaceNormal) {
                Gizmos.color = Color.blue;
                foreach( Ray r in m_FaceNormals) {
                    _DrawRay( r);
                }
            }
        }

        void _DrawRay( Ray r) {
            // The rays are stored in local space, so moving, rotating or scaling the object needs
            // no rebuild; the line is m_NormLen long in world units.
            Vector3 origin = m_Tr.TransformPoint( r.origin);
            Vector3 dir = m_Tr.TransformDirection( r.direction);
            Gizmos.DrawLine( origin, origin+dir*m_NormLen);
        }
    }
}
