/*
 * Serializable containers for a chunk's geometry: render mesh data, ground points, normals and
 * heights, and snow, which adds per-point collider radii and a z offset for its mesh vertices.
 */
using UnityEngine;
using System;

[Serializable]
public class GroundInfo {
    public MeshInfo MeshInfo;
    public Vector2[] Points;
    public Vector2[] Normals;
    public float[] Heights;

    public bool HasPhysics = true;
    public PhysicsMaterial2D PhysicsMaterial;
}

[Serializable]
public class LandInfo {
    public GroundInfo Ground;
    public SnowInfo Snow;

    /// <summary>
    /// Copies references, so both LandInfo objects share the same Ground and Snow.
    /// </summary>
    public LandInfo(LandInfo info) {
        this.Ground = info.Ground;
        this.Snow = info.Snow;
    }

    public LandInfo() {
    }
}

[Serializable]
public class MeshInfo {
    public Vector3[] Verts;
    public Vector2[] UVs;
    public int[] Tris;
    public Material Material;
    public Vector2[] PhysicsPolygon;
}

public class SimpleTransform {
    public Vector3 Scale;
    public Vector3 Rotation;
    public Vector3 Position;
    public GameObject Target;
}

[Serializable]
public class SnowInfo : GroundInfo {
    public float[] Sizes;
    public float ZOffset;
}

public class TextureInfo {

    public float XScale;

    public float YScale;

    public TextureFit Fit;

    public Material Material;

    /// <summary>
    /// The defaults give unscaled X and Y, StretchY fit and no material.
    /// </summary>
    public TextureInfo(float xScale = 1f, float yScale = 1f, TextureFit fit = TextureFit.StretchY, Material material = null) {
        XScale = xScale;
        YScale = yScale;
        Fit = fit;
        Material = material;
    }
}
