/*
 * Data holders for minimap rendering: zoom and position inputs, and a success flag with its
 * RenderTexture result.
 */
using UnityEngine;

namespace fs
{
    public class MiniMapRenderData
    {
        public float zoom = 1;
        public float posX = 0.5f;
        public float posY = 0.5f;
    }

    public class MiniMapResultData
    {
        public bool success;
        public RenderTexture texture;
    }
}
