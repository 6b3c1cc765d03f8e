// Stand-in for the camera image effects (HDR tone mapping, bloom, motion blur, blur, film noise): plain components holding their settings, drawing nothing.
using UnityEngine;

public class oatHDR : MonoBehaviour
{
    public float exposure = 1;
    public float tone = 1;
}

public class BloomAndFlares : MonoBehaviour
{
}

public class MotionBlur : MonoBehaviour
{
    public float blurAmount;
}

public class BlurEffect : MonoBehaviour
{
}

public class NoiseEffect : MonoBehaviour
{
    public float grainIntensityMax;
    public float scratchIntensityMin;
    public float scratchIntensityMax;
}
