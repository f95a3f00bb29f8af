/*
 * A Unity component that stores a shape's vertices in the object's local space and converts them
 * to world space when asked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace fs
{
    [AddComponentMenu("Contoso Games/Objects/Object Shape")]
    public class ObjectShape : MonoBehaviour
    {
        public ShapeDrawMode m_mode;
        public int m_layer;

        public List<Vector3> m_verts = new List<Vector3>();

        /// <summary>
        /// Builds a new list on each call by passing every local vertex through
        /// transform.TransformPoint. The result follows the object's current position, rotation and
        /// scale, and an empty m_verts gives an empty list.
        /// </summary>
        public List<Vector3> GetAbsoluteVerts()
        {
            List<Vector3> verts = new List<Vector3>();
            for (int i = 0; i < m_verts.Count; ++i)
            {
                verts.Add(transform.TransformPoint(m_verts[i]));
            }
            return verts;
        }

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy, so edits made through it change the component's
        /// vertices.
        /// </summary>
        public List<Vector3> verts
        {
            get { return m_verts; }
        }

        public ShapeDrawMode mode
        {
            get { return m_mode; }
        }

        public int layer
        {
            get { return m_layer; }
        }

        #endregion
    }
}
