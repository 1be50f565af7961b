/*
 * Drives a looping day and night lighting cycle. Each frame, Update moves a point around a tilted
 * circular orbit, turns it into sun elevation and azimuth, and then calls UpdateSunPosition
 * followed by UpdateMaterial. UpdateSunPosition evaluates degree-18 polynomials in elevation to
 * get nine SH coefficients per color channel and a sun color, rotates the SH terms by azimuth, and
 * blends them toward night values below the horizon. It then publishes the light color and
 * direction as global shader vectors. UpdateMaterial packs the shared SH arrays into vectors for
 * the sky material and for global shader use. Start must run first to allocate the arrays and
 * compute the night brightness floor.
 */
using UnityEngine;

public class RenderTestManager : MonoBehaviour {
    //
    // The available options in the user interface
    //

    // sunElevation ranges from -pi/2 to pi/2 (the latter is directly overhead)

    public GameObject sky;
    public GameObject character;
    /// <summary>
    /// Each UpdateSunPosition call moves this object to ten units from the origin along the sun's
    /// current direction.
    /// </summary>
    public GameObject sun;

    // sunPhi ranges from -pi to pi, with 0 corresponding to the Eastern side of the sphere

    Material skyMaterial;
    /// <summary>
    /// In radians and set from Asin, so it lies in [-π/2, π/2]; it is clamped at 0 before any
    /// polynomial is evaluated.
    /// </summary>
    float sunElevation;
    /// <summary>
    /// Comes from Atan2, and is used both to place the sun and to rotate the SH coefficients of
    /// each channel.
    /// </summary>
    float sunPhi;

    /// <summary>
    /// Only its bottom row is read, once in Start; Unity's GetPixels requires the texture to be
    /// readable.
    /// </summary>
    public Texture2D sunColorTex;
    /// <summary>
    /// Linear RGB of the sun's light, rewritten on every UpdateSunPosition call and sent to shaders
    /// as lightColor; its values are not capped at 1.
    /// </summary>
    float[] sunColor;


    // The current spherical harmonics coefficients for each color channel.
    float[] SHRCoeffs;
    /// <summary>
    /// Same layout as SHRCoeffs: nine entries with index 0 the constant term, filled by
    /// UpdateSunPosition and read by UpdateMaterial.
    /// </summary>
    float[] SHGCoeffs;
    float[] SHBCoeffs;
    // Polynomial coefficients in the sun's elevation, indexed by [color channel, SH coefficient]
    float[,][] SHPolyCoeffs;
    /// <summary>
    /// One 19-term polynomial per color channel; each result is multiplied by 0.0001 before use.
    /// </summary>
    float[][] SunColorPolyCoeffs;

    /// <summary>
    /// One color per texel column of sunColorTex's bottom row, sampled and blended by Update.
    /// </summary>
    Color[] sunPixColors;

    // These are used for the color of the render sphere when the sun is underground
    //      Use gamma-encoded color for ease of use:
    static readonly float[] nightColorGamma = { 0.2f, 0.2f, 0.55f };
    static readonly float[] nightAmbientGamma = { 0.01f, 0.01f, 0.01f };
    /// <summary>
    /// Filled from the gamma arrays in Start; because these arrays are static, every instance
    /// writes the same values into them.
    /// </summary>
    static readonly float[] nightColor = new float[3];
    static readonly float[] nightAmbient = new float[3];
    // The lowest brightness the sun's light is allowed to have
    float nightBrightness;

    // The radius and pitch of the sun's orbit
    const float sunArcRadius = 0.9f;
    /// <summary>
    /// Angle in radians by which the orbit's circle is rotated about the Y axis before elevation
    /// and azimuth are read from it.
    /// </summary>
    const float sunArcPitch = 0.17453292f;

    /// <summary>
    /// Position on the orbit in radians, kept in [0, 2π) by Update, starting from 0.
    /// </summary>
    float timeAngle;
    float[] pixColor = new float[3];
    //
    // Methods
    //

    public void SHRotateZ(float[] coeffs, float angle) {
        // Rotates the coefficients in place about the Z axis. Entries 0, 3 and 7 are left
        // unchanged. The pairs (1,2) and (5,6) turn by the angle, with (5,6) turning the opposite
        // way, and the pair (4,8) turns by twice the angle. For angle π/2 (c = 0, s = 1), the new
        // coeffs[1] is the old -coeffs[2] and the new coeffs[2] is the old coeffs[1].
        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);

        float tmp11 = coeffs[1];
        float tmp12 = coeffs[2];
        coeffs[1] = tmp11 * c - tmp12 * s;
        coeffs[2] = tmp11 * s + tmp12 * c;

        float tmp21 = coeffs[5];
        float tmp22 = coeffs[6];
        coeffs[5] = tmp21 * c + tmp22 * s;
        coeffs[6] = -tmp21 * s + tmp22 * c;

        float tmp31 = coeffs[4];
        // coeffs[8] is doubled before the turn and halved after it, so the pair actually rotated
        // is (c4, 2·c8). For angle π/2 the doubled angle gives cos -1 and sin 0, so c4 and c8 both
        // just flip sign.
        float tmp32 = 2.0f * coeffs[8];
        c = Mathf.Cos(2.0f * angle);
        s = Mathf.Sin(2.0f * angle);
        coeffs[4] = tmp31 * c + tmp32 * s;
        coeffs[8] = (-tmp31 * s + tmp32 * c) / 2.0f;
    }

    /// <summary>
    /// Encodes each channel with the sRGB curve below 1 and a plain 1/2.2 power at or above 1, so
    /// values over 1 keep growing; negative values become 0. Example: 0.5 becomes 1.055·0.5^(1/2.4)
    /// − 0.055 ≈ 0.735. It works in place, because each element is read before it is written.
    /// </summary>
    static public void RGBLinearToGamma(float[] rgb, float[] srgb) {
        for (int i = 0; i < 3; ++i) {
            float val = rgb[i];
            if (val <= 0.0f) {
                val = 0.0f;
            } else if (val <= 0.0031308f) {
                val = 12.92f * val;
            } else if (val < 1.0f) {
                val = 1.055f * Mathf.Pow(val, 1.0f / 2.4f) - 0.055f;
            } else {
                val = Mathf.Pow(val, 1.0f / 2.2f);
            }
            srgb[i] = val;
        }
    }

    /// <summary>
    /// Inverse curve: linear up to 0.04045, the sRGB power curve below 1, and a 2.2 power at 1 and
    /// above. Negative values are only divided by 12.92, not clamped. Example: 88/255 ≈ 0.345
    /// becomes ((0.345 + 0.055)/1.055)^2.4 ≈ 0.098. It also works in place.
    /// </summary>
    static public void RGBGammaToLinear(float[] srgb, float[] rgb) {
        for (int i = 0; i < 3; ++i) {
            float val = srgb[i];
            if (val <= 0.04045f) {
                val = val / 12.92f;
            } else if (val < 1.0f) {
                val = Mathf.Pow((val + 0.055f) / 1.055f, 2.4f);
            } else {
                val = Mathf.Pow(val, 2.2f);
            }
            rgb[i] = val;
        }
    }

    static public float GetBrightness(float[] rgb) {
        // The weights sum to exactly 1, so (1,1,1) gives 1 and any gray keeps its own value;
        // channels are not clamped, so bright colors can exceed 1.
        return 0.212671f * rgb[0] + 0.715160f * rgb[1] + 0.072169f * rgb[2];
    }

    // Same, but don't allow values over 1
    static public float GetBrightnessClamp(float[] rgb) {
        // Clamping each channel first keeps the result in [0, 1]. Start and UpdateSunPosition both
        // use this form, so the night floor and the sun's brightness are measured the same way.
        return 0.212671f * Mathf.Clamp01(rgb[0]) + 0.715160f * Mathf.Clamp01(rgb[1]) + 0.072169f * Mathf.Clamp01(rgb[2]);
    }

    void Start() {
        // Init the parameters
        float theta = -Mathf.PI / 2;
        // Builds the orbit point at theta = -π/2, the same construction Update uses every frame,
        // which turns out to be the orbit's lowest point. Since 0.19 + 0.9² = 1 the vector has
        // unit length, so Asin below gets a valid argument; here it is (-0.436, 0, -0.9).
        Vector3 axis = new Vector3(-Mathf.Sqrt(0.19000004f), sunArcRadius * Mathf.Cos(theta), sunArcRadius * Mathf.Sin(theta));

        // And the pitch:
        float x = axis.x, z = axis.z;
        // A rotation about Y keeps the length. (-0.436, 0, -0.9) becomes about (-0.586, 0,
        // -0.811), giving phi ≈ -0.946 and xyPhi = π.
        axis.x = x * Mathf.Cos(sunArcPitch) + z * Mathf.Sin(sunArcPitch);
        axis.z = -x * Mathf.Sin(sunArcPitch) + z * Mathf.Cos(sunArcPitch);
        float phi = Mathf.Asin(axis.z);
        float xyPhi = Mathf.Atan2(axis.y, axis.x);

        // Convert the night colors to linear space.
        RGBGammaToLinear(nightColorGamma, nightColor);
        RGBGammaToLinear(nightAmbientGamma, nightAmbient);

        // Same form as z in UpdateSunPosition, the cosine of elevation times the cosine of
        // azimuth; here cos(-0.946)·cos(π) ≈ -0.586.
        z = Mathf.Cos(phi) * Mathf.Cos(xyPhi);
        // Must follow the night color conversion. nightColor in linear space is about (0.033,
        // 0.033, 0.263), its clamped brightness is about 0.050, and times 0.586 that gives
        // nightBrightness ≈ 0.029.
        nightBrightness = GetBrightnessClamp(nightColor) * Mathf.Abs(z);

        // Get the line of solar color values
        int reso = Mathf.FloorToInt(sunColorTex.width);

        // Reads a strip one texel high at y = 0 across the full width of the texture.
        sunPixColors = sunColorTex.GetPixels(0, 0, reso, 1);

        // Reading .material gives this renderer its own material instance, so the SetVector calls
        // in UpdateMaterial affect only this sky object.
        skyMaterial = sky.GetComponent<MeshRenderer>().material;

        // Start the clock:
        sunElevation = 1.0471976f;
        // These values feed only the first lighting pass at the end of Start; the first Update
        // recomputes both from timeAngle.
        sunPhi = 0f;

        // Determine what color to make the ground pixels so they match the sky at the horizon:
        float[] tmp = new float[] { 88f, 147f, 78f };
        for (int i = 0; i < 3; ++i) {
            tmp[i] = tmp[i] / 255.0f;
        }
        float[] groundColor = new float[3];
        RGBGammaToLinear(tmp, groundColor);

        // Set once here; nothing in this class changes it afterwards.
        Shader.SetGlobalVector("groundColor", new Vector4(groundColor[0], groundColor[1], groundColor[2], 1.0f));

        //
        // The polynomial interpolation coefficients
        //

        SHPolyCoeffs = new float[,][] {
            {
                new float[] { 0.01777592f, 0.45527756f, -2.1116815f, 7.1050963f, -16.796993f, 25.395784f, -20.945372f, 5.585878f, -1.1368626f, 11.806188f, -13.284447f, 0.26669464f, 5.7733245f, -0.5954096f, -2.1153352f, -0.05436427f, 1.2130895f, -0.6002034f, 0.092302896f },
                new float[] { 0.009225255f, 0.33083475f, 0.07540819f, -5.9240317f, 21.557575f, -37.3673f, 31.986385f, -8.474391f, 1.2238129f, -16.495277f, 18.66778f, -0.41225874f, -7.981264f, 0.79862636f, 2.9311316f, 0.08631662f, -1.6951035f, 0.8407826f, -0.12991768f },
                new float[] { 2.378582e-06f, -0.0013869358f, 0.025168974f, -0.17719069f, 0.6178816f, -1.1411579f, 0.9690673f, 0.14284916f, -0.985551f, 0.48390445f, 0.5397104f, -0.736476f, 0.24557236f, 0.042705763f, 0.016349373f, -0.077183254f, 0.045335717f, -0.010378807f, 0.0007699869f },
                new float[] { 0.0169325f, 0.33811054f, -1.8088418f, 7.5634756f, -19.851732f, 31.254446f, -26.306248f, 7.334655f, -1.2387067f, 13.605872f, -15.436624f, 0.28890005f, 6.6585846f, -0.6402784f, -2.4064324f, -0.12236136f, 1.4128203f, -0.68583953f, 0.10417459f },
                new float[] { 1.6025762e-05f, -0.002272984f, 0.034308616f, -0.22485492f, 0.77222097f, -1.4217696f, 0.9011935f, 1.7956855f, -4.546031f, 3.372506f, 1.0708853f, -3.32094f, 1.6685232f, 0.15405908f, -0.10951295f, -0.38129282f, 0.3299214f, -0.1048515f, 0.012216336f },
                new float[] { 2.8657373e-06f, -0.0021403136f, 0.042271532f, -0.3112738f, 1.1266407f, -2.156829f, 1.9678347f, -0.17451255f, -0.89343363f, -0.20306069f, 1.2756985f, -0.68292785f, -0.11364725f, 0.05178189f, 0.14200465f, -0.05704705f, -0.028624147f, 0.020521224f, -0.0032557629f },
                new float[] { 0.0077930195f, 0.25704768f, 0.33668935f, -4.344108f, 14.73944f, -25.939428f, 22.601551f, -6.070079f, 1.687478f, -14.008517f, 15.228974f, 0.049051028f, -6.9394584f, 0.7188882f, 2.5585063f, 0.015537711f, -1.4394803f, 0.7245741f, -0.11274282f },
                new float[] { -0.011333955f, -0.37576416f, 1.4941006f, -3.66624f, 6.921352f, -9.238858f, 6.886429f, -1.3456157f, 0.8418812f, -6.032274f, 6.372068f, -0.022245722f, -2.9450119f, 0.36716184f, 1.1194052f, -0.06128792f, -0.5957266f, 0.31558704f, -0.05067992f },
                new float[] { 0.010205651f, 0.49688283f, -0.9816733f, -2.5480685f, 14.50245f, -27.797585f, 24.14237f, -5.4855595f, 2.04769f, -18.620897f, 20.297588f, -0.20025712f, -9.308031f, 1.1269016f, 3.6033335f, -0.22722328f, -1.8830359f, 1.0030324f, -0.16155773f }
            },
            {
                new float[] { 0.013616537f, 0.429845f, -0.71681505f, -0.7064047f, 6.2745466f, -13.455606f, 12.693679f, -3.4904702f, 2.061429f, -11.741112f, 12.1868305f, 0.46407846f, -6.08168f, 0.66006947f, 2.2895353f, -0.096117504f, -1.2081558f, 0.6291459f, -0.09975941f },
                new float[] { 0.004760794f, 0.119643316f, 1.330851f, -8.78775f, 24.196848f, -36.672997f, 28.857655f, -6.8289657f, -0.09721846f, -11.839588f, 14.182193f, -1.0639325f, -5.3101997f, 0.5713683f, 1.9477665f, 0.11696875f, -1.1904157f, 0.5835287f, -0.089832276f },
                new float[] { 1.9687939e-06f, -0.0020910748f, 0.041946292f, -0.31233406f, 1.1490779f, -2.319107f, 2.496521f, -0.75098836f, -1.7291416f, 2.6488411f, -1.1137322f, -1.0512248f, 1.3371172f, -0.12201119f, -0.4155667f, 0.0104407435f, 0.24112055f, -0.130589f, 0.021705605f },
                new float[] { 0.015293096f, 0.4304391f, -1.3217283f, 3.4521523f, -6.0702906f, 6.5914173f, -4.170133f, 1.0378133f, 1.6156139f, -3.6400578f, 2.7556717f, 0.8105575f, -2.16681f, 0.27921313f, 0.8584131f, -0.16708694f, -0.3679759f, 0.22073182f, -0.037656233f },
                new float[] { 8.75394e-06f, -0.0036183046f, 0.072426446f, -0.564352f, 2.1490357f, -4.0665507f, 2.585084f, 2.722468f, -2.576532f, -7.019585f, 11.578984f, -3.1189432f, -3.8230634f, 0.9691531f, 2.1462426f, -0.75409824f, -0.70065606f, 0.491261f, -0.08726599f },
                new float[] { 1.9844779e-06f, -0.002778971f, 0.054581087f, -0.40043074f, 1.4332807f, -2.6514313f, 2.1548817f, 0.18149865f, -0.6823274f, -1.9744341f, 3.1379397f, -0.72951835f, -1.0182647f, 0.19789337f, 0.5323302f, -0.13740118f, -0.19784236f, 0.12273611f, -0.02070625f },
                new float[] { 0.0048660655f, 0.101708196f, 1.0465539f, -4.8328886f, 11.563146f, -17.189137f, 14.0462f, -3.8530333f, 0.16596968f, -5.7129793f, 6.905394f, -0.44142118f, -2.6984031f, 0.2742328f, 0.9703932f, 0.083593965f, -0.5994259f, 0.28465542f, -0.04255446f },
                new float[] { -0.0064487127f, -0.2523616f, -0.12249015f, 4.0885134f, -14.452063f, 25.408846f, -22.401035f, 6.2793407f, -1.3448697f, 13.059541f, -14.649067f, 0.12674564f, 6.547539f, -0.6519505f, -2.4184608f, -0.03979896f, 1.3610865f, -0.6757607f, 0.104003266f },
                new float[] { 0.004838343f, 0.22323719f, 1.3020366f, -11.039091f, 33.528824f, -54.399185f, 44.64559f, -10.494648f, 2.9417255f, -29.54322f, 32.624092f, -0.62464267f, -14.475289f, 1.6834719f, 5.484931f, -0.15740012f, -2.9902723f, 1.549328f, -0.24558477f }
            },
            {
                new float[] { 0.008916207f, 0.3186623f, 0.77592963f, -6.604033f, 20.617977f, -34.857994f, 29.806454f, -7.667503f, 2.6160126f, -20.85887f, 22.671125f, 0.012255646f, -10.435027f, 1.1385293f, 3.9097102f, -0.07134878f, -2.1346307f, 1.0924811f, -0.17157394f },
                new float[] { 0.002072522f, 0.0012111788f, 0.83462f, -2.6563823f, 3.259565f, -0.6901491f, -2.095388f, 1.5112798f, -1.130322f, 3.7477326f, -3.6741273f, -0.6037573f, 2.2622604f, -0.16182108f, -0.8290531f, 0.011562396f, 0.419337f, -0.2070709f, 0.031380594f },
                new float[] { 1.2241884e-06f, -0.0024661259f, 0.05167751f, -0.39560205f, 1.4966673f, -3.1372867f, 3.6109836f, -1.4085008f, -2.3297324f, 4.2947297f, -2.3082716f, -1.3298776f, 2.1538303f, -0.24116173f, -0.7309297f, 0.0710627f, 0.3878114f, -0.22034542f, 0.037390113f },
                new float[] { 0.012136414f, 0.4320924f, 0.08129529f, -4.0304947f, 15.403001f, -28.516989f, 25.54802f, -6.9311423f, 3.343381f, -20.641048f, 21.68246f, 0.59884554f, -10.520799f, 1.1261606f, 3.9230413f, -0.09948449f, -2.11795f, 1.0898931f, -0.17174692f },
                new float[] { 2.6195207e-06f, -0.0041740173f, 0.095512144f, -0.80655164f, 3.222904f, -6.1395073f, 3.445498f, 4.321056f, 0.37173295f, -20.859026f, 25.182764f, -2.6137521f, -11.147423f, 2.0506406f, 5.1329117f, -1.2482086f, -2.0681193f, 1.2833585f, -0.2196468f },
                new float[] { 1.0242414e-06f, -0.0030953984f, 0.05993412f, -0.43459997f, 1.5074301f, -2.5307527f, 1.3108877f, 1.3041219f, 0.42970893f, -6.559769f, 7.2810187f, -0.4189544f, -3.349264f, 0.5500697f, 1.4807171f, -0.31436795f, -0.6288741f, 0.38063234f, -0.06482361f },
                new float[] { 0.0029310328f, 0.020120569f, 0.48146f, 0.47812057f, -5.413661f, 10.93003f, -9.077475f, 1.4937701f, -1.2356118f, 9.052046f, -9.222477f, -0.260257f, 4.435421f, -0.5012847f, -1.7021546f, 0.11396016f, 0.88286346f, -0.47387466f, 0.076897375f },
                new float[] { -0.002006714f, -0.07598916f, -1.0858729f, 6.0831017f, -16.267797f, 25.255497f, -20.712936f, 5.1883626f, -0.6399625f, 11.206881f, -13.026895f, 0.5758926f, 5.4483457f, -0.5960817f, -2.04699f, -0.015312267f, 1.1516814f, -0.5766495f, 0.089229435f },
                new float[] { 0.001611768f, 0.023114493f, 1.568573f, -7.7242203f, 18.22756f, -24.998388f, 17.898521f, -2.8958182f, 0.66066533f, -12.298811f, 13.965806f, -0.8988543f, -5.7790527f, 0.81984097f, 2.2829854f, -0.17403045f, -1.2054603f, 0.6521533f, -0.106102996f }
            }
        };


        SunColorPolyCoeffs = new float[3][] {
            new float[] { 413.63907f, 112026.11f, -104349.87f, -1.4173971e+06f, 6.9387305e+06f, -1.425758e+07f, 1.3668679e+07f, -4.1381805e+06f, 2.2962915e+06f, -1.2063057e+07f, 1.246524e+07f, 598385f, -6.291962e+06f, 647602.1f, 2.3295125e+06f, -51530.547f, -1.2524459e+06f, 640768.56f, -100470.11f },
            new float[] { 49.881832f, 15101.745f, 612760.1f, -4.2063685e+06f, 1.3432103e+07f, -2.335732e+07f, 2.0558214e+07f, -5.662891e+06f, 1.4952646e+06f, -1.3019472e+07f, 1.4401505e+07f, -42601.684f, -6.5411485e+06f, 674323.9f, 2.4301865e+06f, 1626.1844f, -1.3466716e+06f, 677495f, -105205.82f },
            new float[] { -11.234938f, -17589.537f, 400684.75f, -1.6744912e+06f, 3.7108798e+06f, -4.774346e+06f, 3.288011e+06f, -603888.44f, -741267.06f, 553407.75f, 16799.145f, -465623.5f, 468008.38f, -49228.71f, -172108.52f, 44228.188f, 62187.742f, -39738.703f, 6897.7554f }
        };

        // Must be allocated before UpdateSunPosition, which writes into these arrays in place
        // rather than creating new ones.
        sunColor = new float[3];
        SHRCoeffs = new float[9];
        SHGCoeffs = new float[9];
        SHBCoeffs = new float[9];

        // Gives shaders values before the first Update. UpdateSunPosition has to come first,
        // because UpdateMaterial reads the SH arrays it fills.
        UpdateSunPosition();
        UpdateMaterial();
    }

    float GetPolyFitingValue(float[] a, float x) {
        // Evaluates a[0] + a[1]x + … + a[18]x^18 by building up successive powers of x; a needs at
        // least 19 entries, and any beyond that are ignored. At x = 0 it returns a[0].
        float sum = a[0];
        float xPower = 1.0f;

        for (int i = 1; i < 19; ++i) {
            xPower = xPower * x;
            sum = sum + a[i] * xPower;
        }
        return sum;
    }

    void UpdateSunPosition() {
        // Make sure the sun's position is correct:
        float y = Mathf.Sin(sunElevation), x = y, z = y;

        // x already holds sin(elevation), since x = y was evaluated before y was reassigned. The
        // three values therefore form a unit vector whose horizontal part is split between y and z
        // by azimuth.
        y = Mathf.Cos(sunElevation) * Mathf.Sin(sunPhi);
        z = Mathf.Cos(sunElevation) * Mathf.Cos(sunPhi);

        /**** PRECOMPUTED COLORS ****/

        sun.transform.position = new Vector3(y, x, z) * 10.0f;

        //
        // Calculate the SH Coefficients
        //

        // Generate the appropriate SH coefficients for a clear day:
        for (int i = 0; i < 9; ++i) {
            // Elevation is clamped at 0, so below the horizon the fit is evaluated at the horizon
            // and the night blend further down supplies the difference.
            SHRCoeffs[i] = GetPolyFitingValue(SHPolyCoeffs[0, i], Mathf.Max(sunElevation, 0.0f));
            SHGCoeffs[i] = GetPolyFitingValue(SHPolyCoeffs[1, i], Mathf.Max(sunElevation, 0.0f));
            SHBCoeffs[i] = GetPolyFitingValue(SHPolyCoeffs[2, i], Mathf.Max(sunElevation, 0.0f));
        }

        // Rotate them to the sun's azimuth
        SHRotateZ(SHRCoeffs, sunPhi);
        // The fits depend on elevation alone; azimuth enters only through this rotation of each
        // channel.
        SHRotateZ(SHGCoeffs, sunPhi);
        SHRotateZ(SHBCoeffs, sunPhi);

        for (int i = 0; i < 3; ++i) {
            // At elevation 0 this gives about (0.041, 0.005, -0.001): the first coefficient of
            // each channel times 0.0001.
            sunColor[i] = GetPolyFitingValue(SunColorPolyCoeffs[i], Mathf.Max(sunElevation, 0.0f)) * 0.0001f;
        }


        // If necessary, speed up the Sun's color transition at sunrise/sunset.
        if (sunElevation < 0.0f) {
            // Fade from the day values to the night values over the first pi/10 below the horizon
            float FlipSpeedCoef = Mathf.Clamp((sunElevation + Mathf.PI / 10) / (Mathf.PI / 10), 0.0f, 1.0f);
            // cubic hermite spline:
            FlipSpeedCoef = FlipSpeedCoef * FlipSpeedCoef * (3.0f - 2f * FlipSpeedCoef);
            // then lerp them
            for (int i = 0; i < 3; ++i) {
                // Currently, in linear space
                sunColor[i] = (1.0f - FlipSpeedCoef) * nightColor[i] + FlipSpeedCoef * sunColor[i];
            }

            // Now we adjust the Spherical Harmonics coefficients (our ambient light).
            // The constant terms are lerped towards the night ambient color:
            SHRCoeffs[0] = (1.0f - FlipSpeedCoef) * nightAmbient[0] + FlipSpeedCoef * SHRCoeffs[0];
            // FlipSpeedCoef is 1 at the horizon and 0 from -π/10 downward. At elevation -π/20, t =
            // 0.5 and the coefficient is 0.5·0.5·(3 − 1) = 0.5, an even mix. Only index 0 of each
            // channel moves toward nightAmbient.
            SHGCoeffs[0] = (1.0f - FlipSpeedCoef) * nightAmbient[1] + FlipSpeedCoef * SHGCoeffs[0];
            SHBCoeffs[0] = (1.0f - FlipSpeedCoef) * nightAmbient[2] + FlipSpeedCoef * SHBCoeffs[0];
            // and the rest:
            for (int i = 1; i < 9; ++i) {
                // The higher-order terms shrink toward zero, so at full night the ambient light is
                // the constant nightAmbient with no directional variation.
                SHRCoeffs[i] = FlipSpeedCoef * SHRCoeffs[i];
                SHGCoeffs[i] = FlipSpeedCoef * SHGCoeffs[i];
                SHBCoeffs[i] = FlipSpeedCoef * SHBCoeffs[i];
            }
        }

        // After this point only lightDir uses x, so its third component stays non-negative while
        // the sun is below the horizon; the sun object was already placed using the signed value.
        x = Mathf.Abs(x);

        // Now (if necessary) match the brightness the sun would have at midnight
        float brightness = GetBrightnessClamp(sunColor) * Mathf.Abs(z);
        // Brightens only dim sun colors, using the same clamped-brightness-times-|z| measure as
        // nightBrightness. One factor is applied to all channels, so the hue is kept. Example: a
        // brightness of 0.01 against 0.029 gives mult ≈ 2.9.
        if (brightness < nightBrightness) {
            float mult = nightBrightness / brightness;
            for (int i = 0; i < 3; ++i) {
                sunColor[i] *= mult;
            }
        }
        

        Shader.SetGlobalVector("lightColor", new Vector4(sunColor[0], sunColor[1], sunColor[2], 1.0f));
        // The components go out in the order (z, y, |x|), which differs from the (y, x, z) order
        // used for the sun object's position.
        Shader.SetGlobalVector("lightDir", new Vector4(z, y, x, 0f));
    }

    void UpdateMaterial() {

        // Packs the nine SH coefficients per channel into seven vectors, twice: once scaled by π
        // for the sky material, and once with different per-band factors for the global MySH
        // vectors. It reads the arrays UpdateSunPosition has just filled.
        float PI = Mathf.PI;

        // Render Adjustment
        Vector4 SHAr = new Vector4(SHRCoeffs[1], SHRCoeffs[2], SHRCoeffs[3],
                SHRCoeffs[0] - SHRCoeffs[7]) * PI;
        // The A vectors hold linear terms 1–3 plus the constant term minus coeffs[7]. The B
        // vectors hold 4, 5, three times coeffs[7], and 6. SHC collects coeffs[8] of all three
        // channels, with w = 1 before scaling.
        Vector4 SHAg = new Vector4(SHGCoeffs[1], SHGCoeffs[2], SHGCoeffs[3],
                SHGCoeffs[0] - SHGCoeffs[7]) * PI;
        Vector4 SHAb = new Vector4(SHBCoeffs[1], SHBCoeffs[2], SHBCoeffs[3],
                SHBCoeffs[0] - SHBCoeffs[7]) * PI;
        Vector4 SHBr = new Vector4(SHRCoeffs[4], SHRCoeffs[5], 3.0f * SHRCoeffs[7],
                SHRCoeffs[6]) * PI;
        Vector4 SHBg = new Vector4(SHGCoeffs[4], SHGCoeffs[5], 3.0f * SHGCoeffs[7],
                SHGCoeffs[6]) * PI;
        Vector4 SHBb = new Vector4(SHBCoeffs[4], SHBCoeffs[5], 3.0f * SHBCoeffs[7],
                SHBCoeffs[6]) * PI;
        Vector4 SHC = new Vector4(SHRCoeffs[8], SHGCoeffs[8], SHBCoeffs[8], 1.0f) * PI;

        // These go onto the material instance only, whereas the MySH vectors below are global to
        // every shader.
        skyMaterial.SetVector("SHAr", SHAr);
        skyMaterial.SetVector("SHAg", SHAg);
        skyMaterial.SetVector("SHAb", SHAb);
        skyMaterial.SetVector("SHBr", SHBr);
        skyMaterial.SetVector("SHBg", SHBg);
        skyMaterial.SetVector("SHBb", SHBb);
        skyMaterial.SetVector("SHC", SHC);

        // BNL AND SKYBOX RENDERING
        PI /= (Mathf.PI / 2f);

        // PI is now π/(π/2) = 2, so the linear terms end up multiplied by 4/3, the constant
        // becomes 2·c0 − c7/2, and the B entries are halved. For example, c1 = 0.3 yields 0.4 here
        // versus 0.3π ≈ 0.94 for the sky material.
        SHAr = new Vector4(SHRCoeffs[1] * 2.0f / 3.0f, SHRCoeffs[2] * 2.0f / 3.0f, SHRCoeffs[3] * 2.0f
                / 3.0f, SHRCoeffs[0] - SHRCoeffs[7] / 4.0f) * PI;
        SHAg = new Vector4(SHGCoeffs[1] * 2.0f / 3.0f, SHGCoeffs[2] * 2.0f / 3.0f, SHGCoeffs[3] * 2.0f
                / 3.0f, SHGCoeffs[0] - SHGCoeffs[7] / 4.0f) * PI;
        SHAb = new Vector4(SHBCoeffs[1] * 2.0f / 3.0f, SHBCoeffs[2] * 2.0f / 3.0f, SHBCoeffs[3] * 2.0f
                / 3.0f, SHBCoeffs[0] - SHBCoeffs[7] / 4.0f) * PI;

        SHBr = new Vector4(SHRCoeffs[4] / 4.0f, SHRCoeffs[5] / 4.0f, 3.0f * SHRCoeffs[7] / 4.0f,
                SHRCoeffs[6] / 4.0f) * PI;
        SHBg = new Vector4(SHGCoeffs[4] / 4.0f, SHGCoeffs[5] / 4.0f, 3.0f * SHGCoeffs[7] / 4.0f,
                SHGCoeffs[6] / 4.0f) * PI;
        SHBb = new Vector4(SHBCoeffs[4] / 4.0f, SHBCoeffs[5] / 4.0f, 3.0f * SHBCoeffs[7] / 4.0f,
                SHBCoeffs[6] / 4.0f) * PI;

        // MySHC.w ends up as 2, while the sky material's SHC.w is π.
        SHC = new Vector4(SHRCoeffs[8] / 4.0f, SHGCoeffs[8] / 4.0f, SHBCoeffs[8] / 4.0f, 1.0f) * PI;
        Shader.SetGlobalVector("MySHAr", SHAr);
        Shader.SetGlobalVector("MySHAg", SHAg);
        Shader.SetGlobalVector("MySHAb", SHAb);
        Shader.SetGlobalVector("MySHBr", SHBr);
        Shader.SetGlobalVector("MySHBg", SHBg);
        Shader.SetGlobalVector("MySHBb", SHBb);
        Shader.SetGlobalVector("MySHC", SHC);
    }

    void Update() {
        //
        // Slowly rotate the sun
        //

        timeAngle = (timeAngle + Time.deltaTime * 2.0f * Mathf.PI / 32.0f) % (2.0f * Mathf.PI);

        // We're currently doing things via different coordinate systems (it's nice to normalize everything to a circle with radius 1)
        float actualAngle = timeAngle + (Mathf.PI / 2);
        // timeAngle advances by 2π/32 per second of Time.deltaTime, one full orbit every 32
        // seconds. actualAngle offsets it by π/2 and wraps back below 2π.
        if (actualAngle >= 2.0f * Mathf.PI) {
            actualAngle -= 2.0f * Mathf.PI;
        }
        // So, get the index of the section of solar colors that we're looking at
        int solarLength = sunPixColors.Length;
        // Maps [0, 2π) onto [0, solarLength). With 256 texels and timeAngle 0, actualAngle is π/2
        // and indexer is 64.
        float indexer = Mathf.Clamp(
                (actualAngle % (2.0f * Mathf.PI)) / (2.0f * Mathf.PI) * solarLength, 0.00f, solarLength);

        // And lerp between the two ends of it if we're not at an integer
        int tmpi = (int)indexer;
        // The last texel has no right neighbor, so it is used unblended; otherwise the fractional
        // part of indexer blends texels tmpi and tmpi + 1.
        Color tmpc;
        if (tmpi == solarLength - 1) {
            tmpc = sunPixColors[tmpi];
        } else {
            tmpc = Color.Lerp(sunPixColors[tmpi], sunPixColors[tmpi + 1], indexer - tmpi);
        }

        // Then, get that color
        float[] srgb = new float[] { tmpc.r, tmpc.g, tmpc.b };
        // The texel color is treated as gamma-encoded and converted to linear into pixColor.
        RGBGammaToLinear(srgb, pixColor);

        // Same orbit as in Start. At timeAngle = π/2 the point is (-0.436, 0, 0.9), which the
        // pitch turns into about (-0.273, 0, 0.962), the highest elevation on the orbit,
        // asin(0.962) ≈ 1.29.
        Vector3 axis = new Vector3(-Mathf.Sqrt(0.19000004f), sunArcRadius * Mathf.Cos(timeAngle), sunArcRadius * Mathf.Sin(timeAngle));

        // And the pitch:
        float x = axis.x, z = axis.z;
        axis.x = x * Mathf.Cos(sunArcPitch) + z * Mathf.Sin(sunArcPitch);
        axis.z = -x * Mathf.Sin(sunArcPitch) + z * Mathf.Cos(sunArcPitch);
        // Azimuth is measured in the pitched vector's x–y plane, and UpdateSunPosition turns both
        // angles back into a direction.
        sunElevation = Mathf.Asin(axis.z);
        sunPhi = Mathf.Atan2(axis.y, axis.x);

        // Both run every frame in this order, because UpdateMaterial reads the SH arrays that
        // UpdateSunPosition refills.
        UpdateSunPosition();
        UpdateMaterial();
    }
}
