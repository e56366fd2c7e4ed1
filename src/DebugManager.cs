/*
 * Holds debug switches and developer tools for the game. Most switches are static properties that
 * read and write PlayerPrefs on every access, so they survive restarts and can be read from
 * anywhere without an instance. JumpMode, zoom, delayedGameOver and the public static fields live
 * only in memory for the current session. The MonoBehaviour instance adds diagnostics that
 * enumerate loaded assets through Resources.FindObjectsOfTypeAll and log reports only when
 * SingletonManager.debug is set, plus a helper that paints solid-colour GUI boxes and a static
 * recursive dump of a Transform hierarchy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class DebugManager : MonoBehaviour
{
    
    public enum LevelGenerationState { Default, LevelGeneration, LevelInstantiation };
    /// <summary>
    /// Static, so one value is shared by every scene and every instance; it starts at Default.
    /// </summary>
    public static LevelGenerationState levelGenerationState = LevelGenerationState.Default;

    public static bool threeStarsMode;
    public static bool hidePlayerArrow;
    public static bool hideReplayGhosts;
    public static bool showJoystick;
    public static bool publishAllFlights;
    public static string lastForcedAttribute;
    public static int lastForcedLevel;

    /// <summary>
    /// Range only bounds the Inspector slider to 0.5–4; values assigned from code are not clamped
    /// by it.
    /// </summary>
    [Range(0.5f, 4f)]
    public float guiScale = 1f;

    protected float timeDebugTouchStarted = -1000f;

    private static bool enableDebugLayout = false;
    private bool showTutorials;

    /// <summary>
    /// Read from PlayerPrefs once, when the class is first initialized. After that SimulatedLatency
    /// returns this cached copy, and only its private setter refreshes both the cache and the
    /// stored value.
    /// </summary>
    private static float simulatedLatency = PlayerPrefs.GetFloat("simulated_latency", 0f);

    #region Properties
    /// <summary>
    /// Each boolean flag below stores 1 for true and 0 for false under its own PlayerPrefs key.
    /// With a default of 0 it reads false until set, and the getter queries PlayerPrefs on every
    /// access instead of caching.
    /// </summary>
    public static bool debugValueDisplayEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("debug_display_values", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_display_values", value ? 1 : 0);
        }
    }

    public static bool debugPlotDisplayEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("debug_display_plot", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_display_plot", value ? 1 : 0);
        }
    }

    public static bool debugIngameLinesEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("debug_ingame_lines", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_ingame_lines", value ? 1 : 0);
        }
    }

    public static bool debugFPSCounterEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("debug_fps_counter_enabled", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_fps_counter_enabled", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Reads true when the stored flag is 1 or when JumpMode is on. Setting false clears only the
    /// stored flag, so while JumpMode is true the getter still returns true.
    /// </summary>
    public static bool godMode
    {
        get
        {
            return PlayerPrefs.GetInt("god_mode", 0) == 1 || JumpMode;
        }
        set
        {
            PlayerPrefs.SetInt("god_mode", value ? 1 : 0);
        }
    }


    public static bool iPhone4Simulation
    {
        get
        {
            return PlayerPrefs.GetInt("iphone4", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("iphone4", value ? 1 : 0);
        }
    }

    public static bool debugNoPauseMenu
    {
        get
        {
            return PlayerPrefs.GetInt("debug_no_pause_menu", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("debug_no_pause_menu", value ? 1 : 0);
        }
    }

    public static bool debugNoSoftCollisions
    {
        get
        {
            return PlayerPrefs.GetInt("debug_no_soft_collisions", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_no_soft_collisions", value ? 1 : 0);
        }
    }

    public static bool debugFlipScreen
    {
        get
        {
            return PlayerPrefs.GetInt("debug_flip_screen", 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt("debug_flip_screen", value ? 1 : 0);
        }
    }

    /// <summary>
    /// JumpMode, zoom and delayedGameOver are plain static auto-properties and are not persisted,
    /// so each starts false in every session.
    /// </summary>
    public static bool JumpMode { get; set; }

    public static bool zoom { get; set; }
    public static bool delayedGameOver { get; set; }


    public static float SimulatedLatency
    {
        get { return simulatedLatency; }
        // Private, so latency can only change from inside this class; it writes PlayerPrefs and
        // then the cache so the two agree.
        private set
        {
            PlayerPrefs.SetFloat("simulated_latency", value);
            simulatedLatency = value;
        }
    }

    public static bool debugHideIngameUI
    {
        get
        {
            return PlayerPrefs.GetInt("debug_hide_ingame_ui", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_hide_ingame_ui", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Stored as a raw integer with default 0, unlike the boolean flags that only ever hold 0 or 1.
    /// </summary>
    public static int debugStartPosition
    {
        get
        {
            return PlayerPrefs.GetInt("debug_start_position", 0);
        }
        set
        {
            PlayerPrefs.SetInt("debug_start_position", value);
        }
    }

    public static bool performanceSettingsEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("debug_performance", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_performance", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Float settings fall back to their own defaults when the key has never been written: 0.1 here
    /// and 100 for artistZoom.
    /// </summary>
    public static float waterAmbientBumpiness
    {
        get
        {
            return PlayerPrefs.GetFloat("debug_water_ambient", 0.1f);
        }
        set
        {
            PlayerPrefs.SetFloat("debug_water_ambient", value);
        }
    }

    public static bool showFontAtlases
    {
        get
        {
            return PlayerPrefs.GetInt("debug_show_font_atlases", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_show_font_atlases", value ? 1 : 0);
        }
    }

    public static bool artistMode
    {
        get
        {
            return PlayerPrefs.GetInt("debug_artist_mode", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("debug_artist_mode", value ? 1 : 0);
        }
    }

    public static float artistZoom
    {
        get
        {
            return PlayerPrefs.GetFloat("debug_artist_zoom", 100f);
        }
        set
        {
            PlayerPrefs.SetFloat("debug_artist_zoom", value);
        }
    }

    #endregion

    /// <summary>
    /// Returns bits per pixel for the listed formats, which DumpLoadedTextures uses to estimate
    /// memory. Compressed formats have sub-byte rates such as 4 for DXT1 and 2 for the 2-bit PVRTC
    /// formats, and any format not listed returns -1.
    /// </summary>
    private int GetBPP(TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.Alpha8: return 8; //Alpha-only
            case TextureFormat.ARGB4444: return 16;
            case TextureFormat.RGB24: return 24;
            case TextureFormat.RGBA32: return 32;
            case TextureFormat.ARGB32: return 32;
            case TextureFormat.RGB565: return 16;
            case TextureFormat.DXT1: return 4;
            case TextureFormat.DXT5: return 8;
            case TextureFormat.RGBA4444: return 16;
            case TextureFormat.PVRTC_RGB2: return 2;
            case TextureFormat.PVRTC_RGBA2: return 2;
            case TextureFormat.PVRTC_RGB4: return 4;
            case TextureFormat.PVRTC_RGBA4: return 4;
            case TextureFormat.BGRA32: return 32;
            default: return -1;
        }
    }

    /// <summary>
    /// Estimates the memory of every loaded Texture2D in kilobytes, lists those above 16 kb largest
    /// first and folds the rest into one Other line. It then lists each RenderTexture's size and
    /// format. Both reports are logged only when SingletonManager.debug is true, though the
    /// enumeration runs either way.
    /// </summary>
    private void DumpLoadedTextures()
    {
        Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D));
        List<KeyValuePair<int, string>> sizes = new List<KeyValuePair<int, string>>();
        int total = 0;
        int other = 0;
        foreach (Object o in textures)
        {
            Texture2D t = (o as Texture2D);
            int bpp = GetBPP(t.format);
            // Textures whose name starts with SpriteAtlasTexture are counted at 4 bits per pixel,
            // whatever format they report.
            if (t.name.StartsWith("SpriteAtlasTexture")) bpp = 4;
            // Integer arithmetic runs left to right. A 512x512 RGBA32 texture gives
            // 512*512*32/8/1024 = 1024 kb, while a 64x64 RGBA32 texture gives exactly 16 kb and
            // goes into Other, because the test is strictly greater than 16.
            int size = t.width * t.height * bpp / 8 / 1024;
            if(size > 16)
                sizes.Add(new KeyValuePair<int, string>(size, t.name + " (" + t.width + "x" + t.height + " " + t.format + ")"));
            else
                other += size;
            total += size;
        }

        // Subtracting s1's key from s2's sorts by descending size, so the largest textures print
        // first.
        sizes.Sort(delegate(KeyValuePair<int, string> s1, KeyValuePair<int, string> s2) { return s2.Key - s1.Key; });

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Textures total size " + total + " kb (" + Application.loadedLevelName + ")");
        foreach (KeyValuePair<int, string> kvp in sizes)
            sb.AppendLine(kvp.Key + ", " + kvp.Value);
        sb.AppendLine(other + ", Other");
        if (SingletonManager.debug)
        {
            Debug.Log(sb.ToString());
        }

        Object[] targets = Resources.FindObjectsOfTypeAll(typeof(RenderTexture));
        sb = new StringBuilder();
        foreach (Object o in targets)
        {
            RenderTexture t = (o as RenderTexture);
            sb.AppendLine("RenderTexture " + t.width + "x" + t.height + " format " + t.format.ToString());
        }

        if (SingletonManager.debug)
        {
            Debug.Log(sb.ToString());
        }
    }

    /// <summary>
    /// Coroutine that logs the name and size of each loaded texture, material, mesh and audio clip,
    /// then per-type counts and a grand total. Every log line is gated on SingletonManager.debug.
    /// </summary>
    private IEnumerator MemDebugFunc()
    {
        // Yielding null delays the whole scan by one frame before anything is enumerated.
        yield return null;
        Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
        foreach (Object o in textures)
        {
            Texture tex = (o as Texture);
            if (SingletonManager.debug)
            {
                Debug.Log("tex " + tex.name + ", " + tex.width + "x" + tex.height);
            }
        }

        if (SingletonManager.debug)
        {
            Debug.Log("" + textures.Length + " textures");
        }

        Object[] materials = Resources.FindObjectsOfTypeAll(typeof(Material));
        foreach (Object o in materials)
        {
            Material mat = (o as Material);
            if (SingletonManager.debug)
            {
                Debug.Log("mat " + mat.name);
            }
        }

        if (SingletonManager.debug)
        {
            Debug.Log("" + materials.Length + " materials");
        }

        Object[] meshes = Resources.FindObjectsOfTypeAll(typeof(Mesh));
        foreach (Object o in meshes)
        {
            Mesh mesh = (o as Mesh);
            if (SingletonManager.debug)
            {
                Debug.Log("mesh " + mesh.name + ", " + mesh.vertexCount + " vertices");
            }
        }

        if (SingletonManager.debug)
        {
            Debug.Log("" + meshes.Length + " meshes");
        }

        Object[] audioclips = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
        foreach (Object o in audioclips)
        {
            AudioClip audioClip = (o as AudioClip);
            if (SingletonManager.debug)
            {
                Debug.Log("audioClip " + audioClip.name + ", " + audioClip.length + " length");
            }
        }

        if (SingletonManager.debug)
        {
            Debug.Log("" + audioclips.Length + " audioclips");
        }

        if (SingletonManager.debug)
        {
            Debug.Log("TOTAL " + textures.Length + " textures, " + materials.Length + " materials, " + meshes.Length + " meshes, " + audioclips.Length + " audioclips");
        }
    }

    /// <summary>
    /// Builds a new 1x1 texture of the given colour and assigns it as the background of the shared
    /// GUI.skin.box style. Every box drawn afterwards with that style also shows this colour until
    /// it is reassigned. Like any GUI.Box call, it has to run during OnGUI.
    /// </summary>
    private void DrawQuad(Rect position, Color color)
    {
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        GUI.skin.box.normal.background = texture;
        GUI.Box(position, GUIContent.none);
    }

    /// <summary>
    /// Recursively writes one line per Transform into a single StringBuilder. Each line has a 1- or
    /// 0- prefix from activeSelf, then the name, then optionally every component type except
    /// Transform, each followed by "; ". Children are indented five spaces per depth, so an active
    /// Root with an inactive child A gives "1-Root" and then "     0-A".
    /// </summary>
    public static string PrintHierarchy(Transform transform, bool includeComponents, int depth = 0, StringBuilder stringBuilder = null)
    {
        // Only the outermost call creates the builder; recursive calls pass it down so all lines
        // gather in one place.
        if(stringBuilder == null)
        {
            stringBuilder = new StringBuilder();
        }

        // activeSelf reflects only this object's own flag, so a child under an inactive parent can
        // still print 1-.
        string prefix = transform.gameObject.activeSelf ? "1" : "0";
        prefix += "-";
        string components = string.Empty;
        if (includeComponents)
        {
            components += " -> ";
            List<Component> comp = new List<Component>();
            transform.GetComponents<Component>(comp);
            for (int c = 0; c < comp.Count; ++c)
            {
                Component component = comp[c];
                System.Type type = component.GetType();
                if (type == typeof(Transform))
                {
                    continue;
                }
                components += component.GetType() + "; ";
            }
        }
        string spaces = new string(' ', depth * 5);
        stringBuilder.AppendLine(spaces + prefix + transform.name + components);

        int childCount = transform.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            PrintHierarchy(transform.GetChild(i), includeComponents, depth + 1, stringBuilder);
        }
        // Every level returns all the text built so far, so only the top-level call's result holds
        // the whole tree.
        return stringBuilder.ToString();
    }
}
