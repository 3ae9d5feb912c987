// Stand-ins for the image effects and trail assets the game uses: they keep their values.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class EdgeDetection : MonoBehaviour
    {
        public enum EdgeDetectMode { TriangleDepthNormals, RobertsCrossDepthNormals, SobelDepth, SobelDepthThin, TriangleLuminance }
        public EdgeDetectMode mode = EdgeDetectMode.SobelDepthThin;
        public Shader edgeDetectShader;
        public float edgeExp = 1, edgesOnly, sensitivityDepth = 1, sensitivityNormals = 1, sampleDist = 1, lumThreshold = 0.2f;
        public Color edgesOnlyBgColor = Color.white;
    }

    public class Bloom : global::Bloom { }
}

/// <summary>Stand-in for the bloom image effect (DayManager finds it without a using).</summary>
public class Bloom : MonoBehaviour
{
    public float bloomIntensity = 0.5f, bloomThreshhold = 0.5f, bloomBlurIterations = 2, sepBlurSpread = 2.5f;
}

namespace OilPaint
{
    /// <summary>Stand-in for the oil-paint image effect.</summary>
    public class OilPaint : MonoBehaviour
    {
        public int customStrength = 3;
    }
}

/// <summary>Stand-in for the melee weapon trail asset.</summary>
public class MeleeWeaponTrail : MonoBehaviour
{
    public bool Emit = true;
    public float emitTime, lifeTime = 1;
    public Material material;
}

namespace HighlightingSystem { /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class HighlightingNamespace { } }
namespace PlayerControllerPackage { /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class PlayerControllerNamespace { } }
namespace Bossanova { /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class BossanovaNamespace { } }
namespace Extensions { /// <summary>Stand-in: the game only imports this namespace.</summary>
    public static class ExtensionsNamespace { } }
