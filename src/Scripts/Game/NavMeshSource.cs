/*
 * Turns this GameObject's mesh or collider into NavMeshBuildSource entries for Unity's runtime
 * navmesh building. CreateNavMeshBuildSource tries a readable MeshFilter mesh first, falls back to
 * a box, sphere or capsule collider, and appends entries to the caller's list. Each entry is
 * wrapped in a Data record that keeps its local center, rotation and scale, so UpdateTransform can
 * rebuild the world matrix after the object moves. Entries get the area index of _Area, except the
 * outer ring built for light-area spheres.
 */
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine;
using pellavel.unity;

namespace rpg
{                 
    public class NavMeshSource : MonoBehaviour
    {     
        /// <summary>
        /// Pairs a build source with the local offset used to place it; buildSource is a struct
        /// field, so its members are written in place through the Data reference.
        /// </summary>
        public class Data
        {
            public NavMeshBuildSource   buildSource;
            public Vector3              localCenter;
            public Vector3              localScale;
            public Quaternion           localRotation;
        }

        [SerializeField]
        NavMeshAreas.Area _Area;
        //-----------------------------------------------------------------------------

        public NavMeshAreas.Area    area        { get { return _Area; } }
        public int                  areaIndex   { get { return NavMeshAreas.ToAreaIndex(_Area); }}

        //-----------------------------------------------------------------------------

        public bool CreateNavMeshBuildSource(List<Data> datas)
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter && AddMesh(meshFilter.sharedMesh, Vector3.zero, Vector3.one, datas, meshFilter.gameObject) == true)
                return true;

            Collider c = GetComponent<Collider>();
            return (c) ? AddCollider(c, datas) : false;

        }

        /// <summary>
        /// The world transform is the object's current local-to-world matrix times the entry's
        /// local TRS, so this must run again whenever the object moves, rotates or scales.
        /// </summary>
        public void UpdateTransform(Data data)
        {            
            data.buildSource.transform = transform.localToWorldMatrix * Matrix4x4.TRS(
                data.localCenter, 
                data.localRotation, 
                data.localScale);
        }

        //-----------------------------------------------------------------------------

        static Mesh        m_cylinderMesh;
        static Mesh        m_boxMesh;

        bool AddMesh(Mesh mesh, Vector3 localCenter, Vector3 localScale, 
            List<Data> datas,
            GameObject go)
        {
            if (!mesh)
                return false;

            if (!mesh.isReadable)
                return false;

            Data md = new Data();
            md.buildSource.area   = areaIndex;
            md.buildSource.shape  = NavMeshBuildSourceShape.Mesh;
            md.buildSource.sourceObject = mesh;
            md.localCenter = localCenter;
            md.localScale  = localScale;
            md.localRotation = Quaternion.identity;
            
            UpdateTransform(md);            
            datas.Add(md);
            return true;
        }

        bool AddBoxCollider(BoxCollider box, List<Data> nmbs)
        {
            Data md = new Data();

            md.buildSource.area  = areaIndex;
            // Objects in the Wall area become a modifier box, which marks a volume with an area
            // instead of adding walkable geometry; other areas use a solid box.
            md.buildSource.shape = (area == NavMeshAreas.Area.Wall) ? NavMeshBuildSourceShape.ModifierBox : NavMeshBuildSourceShape.Box;
            md.buildSource.size  = box.size;

            md.localCenter  = box.center;
            md.localScale   = Vector3.one;
            md.localRotation = Quaternion.identity;

            UpdateTransform(md);            
            nmbs.Add(md);

            return true;
        }

        void AddModifierBox(Vector3 center, Vector3 size, float yAngle,
            List<Data> nmbs)
        {
            Data md = new Data();
            md.buildSource.area  = areaIndex;
            md.buildSource.shape = NavMeshBuildSourceShape.ModifierBox;
            md.buildSource.size  = size;

            md.localCenter          = center;
            md.localScale           = Vector3.one;
            md.localRotation        = Quaternion.AngleAxis(yAngle, Vector3.up);

            UpdateTransform(md);
            nmbs.Add(md);
        }

        bool AddCapsuleCollider(CapsuleCollider capsule, List<Data> nmbs)
        {
            Data md = new Data();

            md.buildSource.area  = areaIndex;
            md.buildSource.shape = NavMeshBuildSourceShape.Capsule;
            // For capsules, size.x is the diameter and size.y the height.
            md.buildSource.size  = new Vector3(capsule.radius * 2, capsule.height, 0);

            md.localCenter          = capsule.center;
            md.localScale           = Vector3.one;
            md.localRotation        = Quaternion.identity;

            UpdateTransform(md);            
            nmbs.Add(md);
            return true;
        }

        bool AddSphereCollider(SphereCollider sphere, List<Data> nmbs)
        {
            Data md = new Data();
            md.buildSource.area  = areaIndex;
            md.buildSource.shape = NavMeshBuildSourceShape.Sphere;
            md.buildSource.size  = new Vector3(sphere.radius * 2, 0, 0);

            md.localCenter          = sphere.center;
            md.localScale           = Vector3.one;
            md.localRotation        = Quaternion.identity;

            UpdateTransform(md);            
            nmbs.Add(md);            
            return true;
        }

        const float LIGHT_AREA_SIZE_EXTENT = 1F;

        /// <summary>
        /// A box collider takes precedence over sphere and capsule colliders on the same object.
        /// Only a sphere in the LightArea area takes the long path below; every other case hands
        /// off to a single-entry helper.
        /// </summary>
        bool AddCollider(Collider c, List<Data> datas)
        {
            const float HELPER_HEIGHT = 0.05F;

            BoxCollider box = c.GetComponent<BoxCollider>();
            if (box)
                return AddBoxCollider(box, datas);

            Vector3 centerPos;
            Vector3 modifierSize;

            bool lightArea  = (area == NavMeshAreas.Area.LightArea);

            SphereCollider sphere   = c.GetComponent<SphereCollider>();
            if (sphere)
            {
                if (lightArea == false)
                    return AddSphereCollider(sphere, datas);

                centerPos       = sphere.center;

                float size      = sphere.radius * 2;
                modifierSize    = new Vector3(size, size, size);
            }
            else
            {
                CapsuleCollider capsule = c.GetComponent<CapsuleCollider>();
                if (!capsule)
                    return false;

                return AddCapsuleCollider(capsule, datas);
            }
                            

            const float HOLE_SIZE   = 1.4F;

            // A cube of side d / 1.4 has a horizontal diagonal of about d, so its corners reach
            // the sphere's rim; e.g. radius 0.7 gives d = 1.4 and a 1 x 1 x 1 box.
            float diamSqrt          = modifierSize.x / HOLE_SIZE;
            modifierSize            = new Vector3(diamSqrt, diamSqrt, diamSqrt);
            
            // Sixteen copies rotated about Y in 5.625 degree steps, from 0 to 84.375, cover a
            // quarter turn, which is enough for a square to sweep round the whole circle.
            int subCount            = 16;
            float subAngle          = 90F / subCount;            

            for(int i = 0; i < subCount; ++i)
                AddModifierBox(centerPos, modifierSize, subAngle * i, datas);            

            // The second ring is widened by 1 in x and z, e.g. to 2 x 1 x 2. Each box just
            // appended is retagged with lightAreaExtension, which gives a border around the inner
            // volume.
            modifierSize.x += LIGHT_AREA_SIZE_EXTENT;
            modifierSize.z += LIGHT_AREA_SIZE_EXTENT;

            for (int i = 0; i < subCount; ++i)
            { 
                AddModifierBox(centerPos, modifierSize, subAngle * i, datas);            
                Data d          = datas[datas.Count - 1];
                d.buildSource.area = NavMeshAreas.lightAreaExtension;
                datas[datas.Count - 1] = d;
            }

            return true;
        }

        /// <summary>
        /// Both mesh getters create a primitive once, keep its shared mesh in a static field shared
        /// by all instances, and destroy the temporary GameObject.
        /// </summary>
        Mesh GetCylinderMesh()
        {
            if (!m_cylinderMesh)
            {
                GameObject o    = GameObject.CreatePrimitive(PrimitiveType.Cylinder);                
                m_cylinderMesh  = o.GetComponent<MeshFilter>().sharedMesh;
                ObjectHelper.Destroy(o);                
            }

            return m_cylinderMesh;
        }

        Mesh GetBoxMesh()
        {
            if (!m_boxMesh)
            {
                GameObject o    = GameObject.CreatePrimitive(PrimitiveType.Cube);                
                m_boxMesh       = o.GetComponent<MeshFilter>().sharedMesh;
                ObjectHelper.Destroy(o);                
            }

            return m_boxMesh;
        }        
    }    
}
