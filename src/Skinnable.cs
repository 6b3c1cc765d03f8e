/*
 * Lets a player restyle one ship by choosing its main texture and editing its main, highlight and
 * reflection colors, and keeps those choices in PlayerPrefs. Start reads the current colors from
 * the renderer's materials, overlays any saved values through LoadTextureFromPrefs, and fills
 * three color swatches. DrawSkinWindow, reached through Draw from an outside GUI pass, edits the
 * pending colors newColor, newColor2 and newColor3, and pushes highlight and reflection changes
 * straight into the materials. Update eases the main material color toward newColor each frame.
 * SaveTextureToPrefs writes the current choices back under the same shipyard key that loading
 * finds.
 */
using UnityEngine;

[System.Serializable]
public class Skinnable : MonoBehaviour {
    /// <summary>
    /// Candidate main textures; textureIndex selects one of these for the _MainTex slot of the
    /// first material.
    /// </summary>
    public Texture[] textures;
    public Color mainColor;
    public Color highlightColor;
    public Color reflectionColor;

    public int textureIndex;
    public int meshIndex;

    static Rect skinRect;
    /// <summary>
    /// Static, so every Skinnable shares the selected color tab and the choice carries over from
    /// one ship to the next.
    /// </summary>
    static SkinnableColor skinnableColor = SkinnableColor.Main;

    int buttonHeight = 25;
    Pulsate pulse;
    /// <summary>
    /// Per-renderer material array taken in Start; Draw, Update and the GUI all return early while
    /// it is still null.
    /// </summary>
    Material[] mats;
    /// <summary>
    /// Solid-color swatches shown next to the sliders, one each for the main, highlight and
    /// reflection colors.
    /// </summary>
    Texture2D tex1, tex2, tex3;
    int swatchWidth = 32, swatchHeight = 48;
    MeshFilter filter;

    /// <summary>
    /// Pending colors that the sliders and Random write to; the GUI commits them to the stored
    /// colors, and Update blends the main material toward newColor.
    /// </summary>
    Color newColor, newColor2, newColor3;

    public virtual void Start() {
        skinRect = new Rect(Screen.width * 0.5f - 160, 15, 320, 160);
        pulse = (Pulsate)transform.GetComponent(typeof(Pulsate));
        mats = renderer.materials;

        // Highlight is read from the second-to-last material, so with two materials that is
        // mats[0] and with three it is mats[1]; its alpha is forced to 1 so the tint is opaque.
        if (mats[0].HasProperty("_Color")) {
            mainColor = mats[0].GetColor("_Color");

            if (mats.Length > 1) {
                highlightColor = mats[mats.Length - 2].GetColor("_TintColor");
                highlightColor.a = 1;
            }
        }

        if (mats[0].HasProperty("_ReflectColor")) {
            reflectionColor = mats[0].GetColor("_ReflectColor");
        }

        // The third material gets the same tint as the highlight material, so both show one color.
        if (mats.Length > 2) {
            mats[2].SetColor("_TintColor", highlightColor);
        }

        tex1 = new Texture2D(swatchWidth, swatchHeight);
        tex2 = new Texture2D(swatchWidth, swatchHeight);
        tex3 = new Texture2D(swatchWidth, swatchHeight);

        // Pending colors start equal to the stored ones, so the GUI sees no change and Update does
        // not move the main color away from its current value.
        newColor = mainColor;
        newColor2 = highlightColor;
        newColor3 = reflectionColor;

        // Loading runs before the swatches are filled, so the swatches show any saved colors and
        // not only the material defaults.
        LoadTextureFromPrefs();

        SetPixels(tex1, mainColor);
        SetPixels(tex2, highlightColor);
        SetPixels(tex3, reflectionColor);
    }

    /// <summary>
    /// Applies saved customization to this ship. It takes the first of shipyard entries 0 to 9 for
    /// the current slot whose stored string equals this unit's originalName. Saved values are
    /// applied only when that entry's textureIndex key exists.
    /// </summary>
    public virtual void LoadTextureFromPrefs() {
        CombatUnit unit = GetComponent<CombatUnit>();

        string hangarkey = null;
        string key = null;
        for (int i = 0; i < 10; i++) {
            key = "player."+Zigfrak.currentSlot+".shipyard."+i;

            if (PlayerPrefs.HasKey(key)) {
                string originalName = PlayerPrefs.GetString(key);

                if (originalName != unit.originalName) 
                    continue;

                hangarkey = key;

                break;
            }
        }

        key = hangarkey + ".textureIndex";

        if (PlayerPrefs.HasKey(key)) {
            textureIndex = PlayerPrefs.GetInt(key);

            // Only r, g and b are stored, so each color keeps the alpha it already had.
            key = hangarkey + ".mainColor.r";
            mainColor.r = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".mainColor.g";
            mainColor.g = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".mainColor.b";
            mainColor.b = PlayerPrefs.GetFloat(key);
            newColor = mainColor;

            key = hangarkey + ".highlightColor.r";
            highlightColor.r = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".highlightColor.g";
            highlightColor.g = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".highlightColor.b";
            highlightColor.b = PlayerPrefs.GetFloat(key);
            newColor2 = highlightColor;

            key = hangarkey + ".reflectionColor.r";
            reflectionColor.r = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".reflectionColor.g";
            reflectionColor.g = PlayerPrefs.GetFloat(key);
            key = hangarkey + ".reflectionColor.b";
            reflectionColor.b = PlayerPrefs.GetFloat(key);
            newColor3 = reflectionColor;

            key = hangarkey + ".name";
            // The saved name replaces this GameObject's name.
            name = PlayerPrefs.GetString(key);

            mats[0].SetTexture("_MainTex", textures[textureIndex]);
            mats[0].SetColor("_Color", mainColor);

            if (mats.Length > 1)
                mats[1].SetColor("_TintColor", highlightColor);

            if (mats.Length > 2)
                mats[2].SetColor("_TintColor", highlightColor);

            // This local lookup shadows the pulse field; setting originalColor keeps the pulsing
            // effect based on the loaded highlight instead of the old one.
            var pulse = GetComponent<Pulsate>();
            if (pulse) 
                pulse.originalColor = newColor2;
        }
    }

    /// <summary>
    /// Looks up the shipyard entry the same way LoadTextureFromPrefs does, then writes the texture
    /// index, the r, g and b of each of the three colors, and the name under that entry's key.
    /// </summary>
    public virtual void SaveTextureToPrefs() {
        CombatUnit unit = GetComponent<CombatUnit>();

        string hangarkey = null;
        string key = null;

        for (int i = 0; i < 10; i++) {
            key = "player."+Zigfrak.currentSlot+".shipyard."+i;

            if (PlayerPrefs.HasKey(key)) {
                string originalName = PlayerPrefs.GetString(key);
    
                if (originalName != unit.originalName) 
                    continue;

                hangarkey = key;

                break;
            }
        }

        key = hangarkey + ".textureIndex";
        PlayerPrefs.SetInt(key, textureIndex);

        key = hangarkey + ".mainColor.r";
        PlayerPrefs.SetFloat(key, mainColor.r);
        key = hangarkey + ".mainColor.g";
        PlayerPrefs.SetFloat(key, mainColor.g);
        key = hangarkey + ".mainColor.b";
        PlayerPrefs.SetFloat(key, mainColor.b);
        // Syncing the pending colors with the saved ones leaves the GUI with no pending change
        // after a save.
        newColor = mainColor;

        key = hangarkey + ".highlightColor.r";
        PlayerPrefs.SetFloat(key, highlightColor.r);
        key = hangarkey + ".highlightColor.g";
        PlayerPrefs.SetFloat(key, highlightColor.g);
        key = hangarkey + ".highlightColor.b";
        PlayerPrefs.SetFloat(key, highlightColor.b);
        newColor2 = highlightColor;

        key = hangarkey + ".reflectionColor.r";
        PlayerPrefs.SetFloat(key, reflectionColor.r);
        key = hangarkey + ".reflectionColor.g";
        PlayerPrefs.SetFloat(key, reflectionColor.g);
        key = hangarkey + ".reflectionColor.b";
        PlayerPrefs.SetFloat(key, reflectionColor.b);
        newColor3 = reflectionColor;

        key = hangarkey + ".name";
        PlayerPrefs.SetString(key, name);
    }

    /// <summary>
    /// Draws the skin window only after Start has set mats and when textures are assigned.
    /// </summary>
    public virtual void Draw() {
        if (textures == null)
            return;

        if (mats == null)
            return;

        DrawSkinWindow();
    }

    public virtual void Update() {
        // The ship that is the current player is skipped, so neither its scrolling offset nor its
        // main color is updated here.
        if (transform == Zigfrak.player)
            return;

        if (mats == null)
            return;

        if (mats.Length == 0)
            return;

        if (!mats[0])
            return;

        if (mats != null && mats.Length > 2) {
            // Fractional part of the game time, rising from 0 toward 1 every second and then
            // wrapping; at time 12.4 the offset is 0.4.
            float offset = Time.time - Mathf.Floor(Time.time);
            mats[2].SetFloat("_Offset", offset);
        }

        // Blends by a factor of deltaTime times 3 each frame; at 60 frames per second that is
        // 0.05, so each frame closes about 5% of the remaining gap to newColor.
        if (mats != null && mats.Length != 0)
            if (mats[0].HasProperty("_Color"))
                mats[0].SetColor("_Color", Color.Lerp(mats[0].GetColor("_Color"), newColor, Time.deltaTime * 3));
    }

    /// <summary>
    /// Fills every pixel of the swatch (32 by 48, so 1536 pixels) with one color, then Apply sends
    /// the changes to the GPU so the GUI label shows them.
    /// </summary>
    public virtual void SetPixels(Texture2D tex, Color color) {
        for (int x = 0; x < swatchWidth; x++) {
            for (int y = 0; y < swatchHeight; y++) {
                tex.SetPixel(x, y, color);
            }
        }
        tex.Apply();
    }

    /// <summary>
    /// Immediate-mode GUI, run for each GUI event: a texture row, a row of three color tabs, then
    /// sliders for the selected tab only. Each color's commit step runs whether or not its tab is
    /// visible, so Random updates all three colors.
    /// </summary>
    public virtual void DrawSkinWindow() {
        if (mats == null || mats.Length == 0)
            return;

        if (textures == null || textures.Length == 0)
            return;

        if (!mats[0])
            return;

        if (!textures[0])
            return;

        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        GUILayout.Space(4);
        GUILayout.Label("Select Texture:", "Header", GUILayout.Height(32));
        GUILayout.FlexibleSpace();

        int textureCount = textures.Length;

        // Prev wraps below zero; with 5 textures, index 0 becomes -1 and then 4.
        if (GUILayout.Button("Prev", GUILayout.Width(48), GUILayout.Height(buttonHeight))) {
            textureIndex--;

            if (textureIndex < 0)
                textureIndex += textureCount;

            mats[0].SetTexture("_MainTex", textures[textureIndex]);
        }

        if (GUILayout.Button("Next", GUILayout.Width(48), GUILayout.Height(buttonHeight))) {
            textureIndex++;
            // Next wraps by modulo; with 5 textures, index 4 becomes 5 and then 0.
            textureIndex %= textureCount;

            mats[0].SetTexture("_MainTex", textures[textureIndex]);
        }

        GUILayout.Space(4);

        // Local flag, true only during the GUI call in which Random was pressed; it makes the
        // color sections below pick random colors for that call.
        bool random = false;

        if (GUILayout.Button("Random", GUILayout.Width(64), GUILayout.Height(buttonHeight))) {
            textureIndex = (int)(Random.value * textureCount);

            mats[0].SetTexture("_MainTex", textures[textureIndex]);

            random = true;
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(4);


        GUILayout.BeginHorizontal();
        GUILayout.Space(4);

        // Tabs that are not selected are drawn at alpha 0.625, and the alpha is set back to 1
        // after each tab button so the dimming does not spread to the next control.
        if (skinnableColor != SkinnableColor.Main) {
            Color c = GUI.color;
            c.a = 0.625f;
            GUI.color = c;
        }

        if (GUILayout.Button("Main Color", "Header", GUILayout.Height(32)))
            skinnableColor = SkinnableColor.Main;

        GUILayout.Space(4);

        Color c2 = GUI.color;
        c2.a = 1;
        GUI.color = c2;

        if (skinnableColor != SkinnableColor.Reflection) {
            Color c = GUI.color;
            c.a = 0.625f;
            GUI.color = c;
        }

        if (GUILayout.Button("Reflection", "Header", GUILayout.Height(32)))
            skinnableColor = SkinnableColor.Reflection;

        Color c1 = GUI.color;
        c1.a = 1;
        GUI.color = c1;

        GUILayout.Space(4);

        if (skinnableColor != SkinnableColor.Highlight) {
            Color c = GUI.color;
            c.a = 0.625f;
            GUI.color = c;
        }

        if (GUILayout.Button("Highlight", "Header", GUILayout.Height(32)))
            skinnableColor = SkinnableColor.Highlight;


        Color c3 = GUI.color;
        c3.a = 1;
        GUI.color = c3;

        GUILayout.EndHorizontal();


        if (skinnableColor == SkinnableColor.Main) {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Label("C", "OptionLabel", GUILayout.Width(32));
            // Each slider starts from the committed channel and writes its result into the pending
            // color; the thumb size is 0, so the full range 0 to 1 can be reached.
            newColor.r = GUILayout.HorizontalScrollbar(mainColor.r, 0, 0, 1);
            GUILayout.Label("R", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("M", "OptionLabel", GUILayout.Width(32));
            newColor.g = GUILayout.HorizontalScrollbar(mainColor.g, 0, 0, 1);
            GUILayout.Label("G", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Y", "OptionLabel", GUILayout.Width(32));
            newColor.b = GUILayout.HorizontalScrollbar(mainColor.b, 0, 0, 1);
            GUILayout.Label("B", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();

            GUILayout.Label(tex1, GUILayout.Width(swatchWidth));

            GUILayout.Space(4);

            GUILayout.EndHorizontal();
        }

        if (random) {
            // Random main channels fall between 0.33 and 0.66, so the base color stays mid-toned.
            newColor.r = Random.value * 0.33f + 0.33f;
            newColor.g = Random.value * 0.33f + 0.33f;
            newColor.b = Random.value * 0.33f + 0.33f;
        }

        // Committing sets alpha to 0.5 and redraws the swatch; the material itself is left for
        // Update to blend toward newColor.
        if (newColor != mainColor) {
            mainColor = newColor;
            mainColor.a = 0.5f;
            SetPixels(tex1, mainColor);
        }

        if (skinnableColor == SkinnableColor.Highlight) {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Label("C", "OptionLabel", GUILayout.Width(32));
            // The thumb size here is 0.25, and Unity limits a scrollbar's value to the right edge
            // minus the size, so these sliders stop at 0.75.
            newColor2.r = GUILayout.HorizontalScrollbar(highlightColor.r, 0, 0.25f, 1);
            GUILayout.Label("R", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("M", "OptionLabel", GUILayout.Width(32));
            newColor2.g = GUILayout.HorizontalScrollbar(highlightColor.g, 0, 0.25f, 1);
            GUILayout.Label("G", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Y", "OptionLabel", GUILayout.Width(32));
            newColor2.b = GUILayout.HorizontalScrollbar(highlightColor.b, 0, 0.25f, 1);
            GUILayout.Label("B", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();

            GUILayout.Label(tex2, GUILayout.Width(swatchWidth));

            GUILayout.Space(4);

            GUILayout.EndHorizontal();
        }

        if (random) {
            newColor2.r = Random.value;
            newColor2.g = Random.value;
            newColor2.b = Random.value;
        }

        // A highlight change also updates Pulsate's base color, so the pulsing effect does not
        // fall back to the old tint. The change is applied at once to the second and third
        // materials with alpha 1.
        if (random || newColor2 != highlightColor) {
            if (pulse)
                pulse.originalColor = newColor2;

            highlightColor = newColor2;
            highlightColor.a = 1;

            if (mats.Length > 1)
                mats[1].SetColor("_TintColor", highlightColor);

            if (mats.Length > 2)
                mats[2].SetColor("_TintColor", highlightColor);

            SetPixels(tex2, highlightColor);
        }

        if (skinnableColor == SkinnableColor.Reflection) {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            GUILayout.Label("C", "OptionLabel", GUILayout.Width(32));
            newColor3.r = GUILayout.HorizontalScrollbar(reflectionColor.r, 0, 0.25f, 1);
            GUILayout.Label("R", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("M", "OptionLabel", GUILayout.Width(32));
            newColor3.g = GUILayout.HorizontalScrollbar(reflectionColor.g, 0, 0.25f, 1);
            GUILayout.Label("G", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Y", "OptionLabel", GUILayout.Width(32));
            newColor3.b = GUILayout.HorizontalScrollbar(reflectionColor.b, 0, 0.25f, 1);
            GUILayout.Label("B", "OptionValue", GUILayout.Width(32));
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();

            GUILayout.Label(tex3, GUILayout.Width(swatchWidth));

            GUILayout.Space(4);

            GUILayout.EndHorizontal();
        }

        if (random) {
            newColor3.r = Random.value;
            newColor3.g = Random.value;
            newColor3.b = Random.value;
        }

        // Reflection is applied at once to the first material, and only if its shader has a
        // _ReflectColor property; the swatch is redrawn either way.
        if (random || newColor3 != reflectionColor) {
            reflectionColor = newColor3;
            reflectionColor.a = 1;

            if (mats.Length != 0)
                if (mats[0].HasProperty("_ReflectColor"))
                    mats[0].SetColor("_ReflectColor", reflectionColor);

            SetPixels(tex3, reflectionColor);
        }
    }
}
