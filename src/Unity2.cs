/// <summary>
/// Small self-contained MonoBehaviour components, each driving one effect or behaviour from Unity
/// callbacks. The effects include scrolling a material offset, zeroing health after a delay, screen
/// ringing and shake near the player, and a one-time item grant when a required item runs out.
/// Others pulse a mesh, turn an object to face its direction of travel, start a galaxy jump from a
/// trigger, spawn prefabs from XML coordinates and draw a heading compass. Several components read
/// shared static state on Zigfrak and PositionManager. The compass draws its markers from static
/// dictionaries that any code can fill.
/// </summary>
[System.Serializable]
public class TextureOffset : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Selects which entry of the renderer's materials array receives the offset, so it must be
    /// within that array's bounds.
    /// </summary>
    public int index;
    public float speed;
    private UnityEngine.Renderer _renderer;
    public TextureOffset()
    {
        speed = 0.25f;
    }
    public virtual void Awake()
    {
        // Caches the renderer once so Update does not look it up every frame; Update assumes a
        // Renderer component exists.
        _renderer = renderer;
    }
    public virtual void Update()
    {
        // The offset grows with time and has a whole-number term subtracted; with the default
        // speed of 0.25 at Time.time 10 this gives 2.5 - floor(2.5) = 0.5, so the value stays in
        // [0, 1).
        _renderer.materials[index].SetFloat("_Offset", UnityEngine.Time.time * speed - UnityEngine.Mathf.Floor(UnityEngine.Time.time * 0.25f) / 1f);
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class TextureSet : UnityEngine.MonoBehaviour {
    public UnityEngine.Texture2D[] textures;
    public TextureSet()
    {
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Thumbnailer : UnityEngine.MonoBehaviour {
    public UnityEngine.RenderTexture renderTexture;
    public UnityEngine.Texture2D texture;
    public CombatUnit unit;
    public UnityEngine.Camera cam;
    public UnitProfile[] profiles;
    public int index;
    public bool generating;
    private bool _generating;
    public int size;
    private bool generated;
    public Thumbnailer()
    {
        size = 128;
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class TimedFuse : UnityEngine.MonoBehaviour {
    public float delay;
    private TakeDamage td;
    public TimedFuse()
    {
        delay = 10f;
    }
    public virtual void Start()
    {
        ResetStates();
    }
    public virtual void ResetStates()
    {
        // Looks the component up only while nothing is cached, so repeated ResetStates calls reuse
        // the same TakeDamage.
        if (!(bool)(UnityEngine.Object)td)
            td = GetComponent<TakeDamage>();
        // Without a TakeDamage component no detonation is scheduled at all.
        if (!(bool)(UnityEngine.Object)td)
            return;
        // Each call starts an independent coroutine, so calling ResetStates again before the delay
        // ends leaves two pending detonations.
        StartCoroutine(Detonate(delay));
    }
    private System.Collections.IEnumerator Detonate(float delay)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        // Detonation consists only of setting health to zero once the delay has elapsed.
        td.health = 0;
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Tinnitus : UnityEngine.MonoBehaviour {
    public float proximity;
    public Tinnitus()
    {
    }
    public virtual void OnEnable()
    {
        // A proximity of zero means ring unconditionally, even when there is no player.
        if (proximity == 0)
        {
            Zigfrak.Ring();
        }
        else
            if ((UnityEngine.Object)Zigfrak.player != (UnityEngine.Object)null)
            {
                // Only a distance strictly less than proximity triggers the effects; for example,
                // with proximity 50 a player at 30 units gets ring, bloom and shake, while one at
                // exactly 50 gets nothing.
                float distance = UnityEngine.Vector3.Distance(transform.position, Zigfrak.player.position);
                if (!(distance >= proximity))
                {
                    Zigfrak.Ring();
                    Zigfrak.Bloom();
                    // Uses fixed shake parameters, independent of the measured distance.
                    Zigfrak.Shake(8, new UnityEngine.Vector3(2.5f, 2.5f, 2.5f), new UnityEngine.Vector3(2.5f, 2.5f, 2.5f), 10f, 25f, 0.5f);
                }
            }
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Tripwire : UnityEngine.MonoBehaviour {
    public Item requireItem;
    public Item spawnItem;
    public string warningMessage;
    /// <summary>
    /// Latches after the first successful grant, so the item is given once until ResetStates clears
    /// it.
    /// </summary>
    private bool spawnedItem;
    private Item item;
    public Tripwire()
    {
        warningMessage = string.Empty;
    }
    public virtual void ResetStates()
    {
        spawnedItem = false;
    }
    public virtual void Awake()
    {
        item = GetComponent<Item>();
    }
    public virtual void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
    private System.Collections.IEnumerator SlowUpdate()
    {
        for (;;)
        {
            // Polls every 2.5 seconds rather than every frame.
            yield return new UnityEngine.WaitForSeconds(2.5f);
            _SlowUpdate();
        }
    }
    private void _SlowUpdate()
    {
        // Does nothing while the item has no owning inventory, the owner's object is inactive, or
        // the grant has already happened.
        if (!(bool)(UnityEngine.Object)item.ownerInventory || !item.ownerInventory.gameObject.active || spawnedItem)
            return;
        System.Int32 count;
        // The required item is counted by its object name; the grant fires only when none remain.
        count = item.ownerInventory.GetItemCount(((UnityEngine.Object)requireItem).name);
        if (count == 0)
        {
            Item spawned = Item.Spawn(((UnityEngine.Object)spawnItem).name);
            // If the inventory refuses the new item, the spawned item is recycled instead of being
            // left behind.
            if (item.ownerInventory.AddItem(spawned))
            {
                spawnedItem = true;
                // The warning appears only when a message is set and the owning combat unit's
                // docking target is the player.
                if (warningMessage != string.Empty && (UnityEngine.Object)spawned.ownerInventory.combatUnit.ta.dockingTarget == (UnityEngine.Object)Zigfrak.player)
                {
                    SubtitleConsole.Write(warningMessage);
                }
            }
            else
                spawned.Recycle();
        }
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class UIElementSet : UnityEngine.MonoBehaviour {
    public UnityEngine.GUISkin nameplateSkin;
    public UnityEngine.GUISkin buttonSkin;
    public UnityEngine.GUISkin commandSkin;
    public UnityEngine.Texture crosshairs;
    public UIElementSet()
    {
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class UIScale : UnityEngine.MonoBehaviour {
    public float scale;
    public bool apply;
    private UnityEngine.Matrix4x4 origMatrix;
    public UIScale()
    {
        scale = 1f;
    }
    public virtual void Awake()
    {
        origMatrix = UnityEngine.GUI.matrix;
    }
    public virtual void OnGUI()
    {
        // Scales all later GUI drawing in this OnGUI call around the screen centre; on a 1920x1080
        // screen with scale 2 the pivot is (960, 540).
        UnityEngine.GUIUtility.ScaleAroundPivot(new UnityEngine.Vector2(scale, scale), new UnityEngine.Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f));
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Undulate : UnityEngine.MonoBehaviour {
    public float ttl;
    public float speed;
    public float fadeSpeed;
    private float destroyTimer;
    private UnityEngine.Material material;
    private UnityEngine.Vector3 startScale;
    private float startBump;
    private UnityEngine.Color startColor;
    public Undulate()
    {
        ttl = 10f;
        speed = 1f;
        fadeSpeed = 5f;
    }
    public virtual void Awake()
    {
        // Copies the material and assigns the copy back, so the colour and bump changes below
        // affect only this object.
        UnityEngine.MeshRenderer meshRenderer = (UnityEngine.MeshRenderer)transform.GetComponent("MeshRenderer");
        material = (UnityEngine.Material)UnityEngine.Object.Instantiate(meshRenderer.material);
        meshRenderer.material = material;
        // Despite its name this timer destroys nothing; when it passes, Update restores the start
        // state and the effect begins again.
        destroyTimer = UnityEngine.Time.time + ttl;
        startScale = transform.localScale;
        if ((bool)(UnityEngine.Object)material)
        {
            // Start values are captured only for properties the shader has; missing ones keep
            // their zero defaults and are never written.
            if (material.HasProperty("_TintColor"))
                startColor = material.GetColor("_TintColor");
            if (material.HasProperty("_BumpAmt"))
                startBump = material.GetFloat("_BumpAmt");
        }
    }
    public virtual void Update()
    {
        // After ttl seconds, colour, bump and scale snap back to their captured start values and a
        // new cycle is scheduled, so the pulse repeats every ttl seconds.
        if (!(UnityEngine.Time.time <= destroyTimer))
        {
            if ((bool)(UnityEngine.Object)material)
            {
                if (material.HasProperty("_TintColor"))
                    material.SetColor("_TintColor", startColor);
                if (material.HasProperty("_BumpAmt"))
                    material.SetFloat("_BumpAmt", startBump);
            }
            transform.localScale = startScale;
            destroyTimer = UnityEngine.Time.time + ttl;
        }
        else
        {
            // At speed 1 and 60 fps each frame adds about 0.0167 * 25 ≈ 0.42 to every scale axis,
            // roughly 25 units per second.
            float growth = speed * UnityEngine.Time.deltaTime * 25;
            transform.localScale += new UnityEngine.Vector3(growth, growth, growth);
            if ((bool)(UnityEngine.Object)material && material.HasProperty("_TintColor"))
            {
                // Each frame moves the tint a deltaTime * fadeSpeed fraction toward black; with
                // fadeSpeed 5 at 60 fps that is about 8% of the remaining distance.
                material.SetColor("_TintColor", UnityEngine.Color.Lerp(material.GetColor("_TintColor"), UnityEngine.Color.black, UnityEngine.Time.deltaTime * fadeSpeed));
            }
            if ((bool)(UnityEngine.Object)material && material.HasProperty("_BumpAmt"))
            {
                material.SetFloat("_BumpAmt", UnityEngine.Mathf.Lerp(material.GetFloat("_BumpAmt"), 0f, UnityEngine.Time.deltaTime * fadeSpeed));
            }
        }
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class VelocityLook : UnityEngine.MonoBehaviour {
    private UnityEngine.Vector3 previousLocation;
    private UnityEngine.Transform _transform;
    private UnityEngine.Rigidbody _rigidbody;
    private UnityEngine.Quaternion origLocalRotation;
    public VelocityLook()
    {
    }
    public virtual void Awake()
    {
        _transform = transform;
        _rigidbody = rigidbody;
        // Stored so ResetStates can restore the original local rotation.
        origLocalRotation = _transform.localRotation;
    }
    public virtual void ResetStates()
    {
        _transform.localRotation = origLocalRotation;
    }
    public virtual void OnEnable()
    {
        // Zero serves as a "no previous sample" marker, so the first step after enabling keeps the
        // current heading; a real position at the origin is treated the same way.
        previousLocation = UnityEngine.Vector3.zero;
    }
    public virtual void FixedUpdate()
    {
        // Inside FixedUpdate, deltaTime is the fixed step; at 0.02 s this gives 0.5, so each step
        // covers half of the remaining rotation.
        float blend = UnityEngine.Time.deltaTime * 25;
        if ((bool)(UnityEngine.Object)_rigidbody && _rigidbody.velocity != UnityEngine.Vector3.zero)
            _transform.rotation = UnityEngine.Quaternion.Lerp(_transform.rotation, UnityEngine.Quaternion.LookRotation(_rigidbody.velocity * -1f, _transform.up), blend);
        else
        {
            UnityEngine.Vector3 position = _transform.position;
            // previous minus current also points backward along the motion, matching the rigidbody
            // branch.
            UnityEngine.Vector3 delta = previousLocation - position;
            // With no movement or no prior sample, looking along the current forward keeps the
            // heading unchanged.
            if (delta == UnityEngine.Vector3.zero || previousLocation == UnityEngine.Vector3.zero)
                _transform.rotation = UnityEngine.Quaternion.Lerp(_transform.rotation, UnityEngine.Quaternion.LookRotation(_transform.forward, _transform.up), blend);
            else
                _transform.rotation = UnityEngine.Quaternion.Lerp(_transform.rotation, UnityEngine.Quaternion.LookRotation(delta, _transform.up), blend);
            // previousLocation is only updated in this branch, so switching from the rigidbody
            // branch may first compare against an old position.
            previousLocation = position;
        }
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Voiceover : UnityEngine.MonoBehaviour {
    public static Voiceover current;
    public Voiceover()
    {
    }
    public virtual void Start()
    {
        // The most recently started instance becomes the shared one that other code reaches
        // through current.
        current = this;
    }
    public virtual void Play(UnityEngine.AudioClip clip)
    {
        // PlayOneShot lets clips overlap on the attached AudioSource, and Stop halts them all.
        audio.PlayOneShot(clip);
    }
    public virtual void Stop()
    {
        audio.Stop();
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class WatchCamera : UnityEngine.MonoBehaviour {
    public WatchCamera()
    {
    }
    public virtual void Update()
    {
        // Skips the frame when no camera is tagged as main.
        if (!(bool)(UnityEngine.Object)UnityEngine.Camera.main)
            return;
        // Turns this object's forward axis toward the main camera each frame.
        transform.LookAt(UnityEngine.Camera.main.transform);
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class Wormhole : UnityEngine.MonoBehaviour {
    public string[] destinationNames;
    public GalaxyName galaxyName;
    private bool jump;
    private string originalName;
    public Wormhole()
    {
    }
    public virtual void Awake()
    {
        // Records the name so OnDisable can put back whatever name it had at Awake.
        originalName = ((UnityEngine.Object)this).name;
    }
    public virtual void OnDisable()
    {
        ((UnityEngine.Object)this).name = originalName;
    }
    public virtual void Update()
    {
        if (!jump)
            return;
        // The trigger callback only sets the flag, and the jump runs from Update; the flag is
        // cleared first so each trigger produces one jump.
        jump = false;
        Jump();
    }
    public virtual void OnTriggerEnter(UnityEngine.Collider other)
    {
        bool isTraveller = false;
        // A traveller is either the player transform on layer 0 or an object named "System Camera"
        // on layer 9.
        if (other.gameObject.layer == 0 && (UnityEngine.Object)other.transform == (UnityEngine.Object)Zigfrak.player)
            isTraveller = true;
        else
            if (other.gameObject.layer == 9 && other.transform.name == "System Camera")
                isTraveller = true;
        if (!isTraveller)
            return;
        // With no destinations configured, entering the trigger does nothing.
        if (((System.Array)destinationNames).Length == 0)
            return;
        jump = true;
    }
    private void Jump()
    {
        // Picks a destination at random; for example, with three names a Random.value of 0.5 gives
        // index 1.
        string destination = destinationNames[checked((int)(UnityEngine.Random.value * ((System.Array)destinationNames).Length))];
        // None falls back to the current galaxy and is stored, so later jumps from this wormhole
        // keep using that galaxy.
        if (galaxyName == GalaxyName.None)
            galaxyName = Zigfrak.currentGalaxy;
        PositionManager.JumpToTarget(galaxyName, destination);
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class XMLSpawn : UnityEngine.MonoBehaviour {
    public string xmlPath;
    public UnityEngine.Transform prefab;
    public XMLSpawn()
    {
        // A relative path, resolved against the process's working directory.
        xmlPath = "Assets/YourFile.xml";
    }
    public virtual void Start()
    {
        System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(xmlPath);
        // With no resolver, external DTDs and entities referenced by the file are not fetched.
        reader.XmlResolver = null;
        // Every element named coords, at any depth, spawns one prefab.
        while (reader.Read())
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "coords")
            {
                string x = reader.GetAttribute("x");
                string y = reader.GetAttribute("y");
                string z = reader.GetAttribute("z");
                // Invariant culture makes "1.5" parse the same under any locale, and a missing
                // attribute converts to 0.
                UnityEngine.Vector3 position = new UnityEngine.Vector3((float)System.Convert.ToDouble(x, System.Globalization.CultureInfo.InvariantCulture), (float)System.Convert.ToDouble(y, System.Globalization.CultureInfo.InvariantCulture), (float)System.Convert.ToDouble(z, System.Globalization.CultureInfo.InvariantCulture));
                // The prefab is spawned at the origin and then parented, so the XML coordinates
                // become positions relative to this object.
                UnityEngine.Transform spawned = (UnityEngine.Transform)UnityEngine.Object.Instantiate(prefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
                spawned.parent = transform;
                spawned.localPosition = position;
                spawned.gameObject.layer = 8;
            }
    }
    public virtual void Main()
    {
    }
}
[System.Serializable]
public class ZigCompass : UnityEngine.MonoBehaviour {
    public UnityEngine.Texture2D horizontalTexture;
    public UnityEngine.Texture2D horizontalTextureInverted;
    public UnityEngine.Texture2D verticalTexture;
    public UnityEngine.Texture2D verticalTextureInverted;
    public UnityEngine.Texture2D upArrow;
    public UnityEngine.Texture2D sideArrow;
    public UnityEngine.Texture2D horizontalMarker;
    public UnityEngine.Texture2D verticalMarker;
    private UnityEngine.Texture2D htex;
    private UnityEngine.Texture2D vtex;
    private UnityEngine.Transform _transform;
    private float hOffset;
    private float vOffset;
    private float full;
    private float semi;
    private float quarter;
    private int hwidth;
    private int hhalf;
    private int hheight;
    private int vwidth;
    private int vhalf;
    private int vheight;
    private int screenHalfWidth;
    private int screenHalfHeight;
    private int screenWidth;
    private UnityEngine.Transform fakeTransform;
    private float yRot;
    private float xRot;
    public ZigCompass()
    {
        // Angles are in degrees, and full is the divisor that turns them into strip fractions.
        full = 360f;
        semi = 180f;
        quarter = 90f;
        // Strip sizes are in pixels: the heading strip is 512x16 centred via its 256 half-width,
        // and the pitch strip is 16x512.
        hwidth = 512;
        hhalf = 256;
        hheight = 16;
        vwidth = 16;
        vhalf = 256;
        vheight = 512;
    }
    /// <summary>
    /// Static and keyed by target, so markers are shared by every compass; each key here also needs
    /// entries in vPositions and colors, or OnGUI throws KeyNotFoundException.
    /// </summary>
    public static System.Collections.Generic.Dictionary<UnityEngine.Transform, System.Single> hPositions = new System.Collections.Generic.Dictionary<UnityEngine.Transform, System.Single>();
    public static System.Collections.Generic.Dictionary<UnityEngine.Transform, System.Single> vPositions = new System.Collections.Generic.Dictionary<UnityEngine.Transform, System.Single>();
    public static System.Collections.Generic.Dictionary<UnityEngine.Transform, UnityEngine.Color> colors = new System.Collections.Generic.Dictionary<UnityEngine.Transform, UnityEngine.Color>();
    public virtual void Awake()
    {
        _transform = transform;
    }
    public virtual void LateUpdate()
    {
        screenWidth = UnityEngine.Screen.width;
        screenHalfWidth = (int)(screenWidth * 0.5f);
        screenHalfHeight = (int)(UnityEngine.Screen.height * 0.5f);

        // Yaw becomes a texture fraction; for example, 90 degrees gives an offset of 0.25.
        yRot = _transform.rotation.eulerAngles.y % full;
        hOffset = yRot / full;

        UnityEngine.Vector3 forward = _transform.rotation * UnityEngine.Vector3.forward;
        // Pitch comes from atan2 of the forward vector's y and z, converted to degrees; forward
        // (0, 1, 1) gives 45 degrees and a vOffset of 0.125. The atan2 result can be negative.
        xRot = UnityEngine.Mathf.Atan2(forward.y, forward.z) * 57.29578f % full;
        vOffset = xRot / full;

        // When the ship is upside down, the heading strip switches to its inverted texture with a
        // mirrored offset.
        if (_transform.up.y < 0)
        {
            hOffset = full - hOffset;
            htex = horizontalTextureInverted;
        }
        else
            htex = horizontalTexture;

        // A positive right.x selects the inverted pitch strip and mirrors its offset.
        if (_transform.right.x > 0)
        {
            vOffset = full - vOffset;
            vtex = verticalTextureInverted;
        }
        else
            vtex = verticalTexture;
    }
    public virtual void OnGUI()
    {
        // Draws only during Repaint, so layout and input events do not draw a second time.
        if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint)
            return;
        // Each of these checks hides the compass: heading display off, ship capture, no player,
        // hidden GUI, location text, map, jump, docking or paused time.
        if (!Options.showHeading)
            return;
        if ((bool)(UnityEngine.Object)InventoryUI.captureShip)
            return;
        if (!(bool)(UnityEngine.Object)Zigfrak.player)
            return;
        if (Zigfrak.hideGUI)
            return;
        if ((bool)(UnityEngine.Object)LocationText.current)
            return;
        if (PositionManager.current.showMap)
            return;
        if (PositionManager.current.IsJumping())
            return;
        if (Zigfrak.playerDock.dockingState != DockingState.None)
            return;
        if (UnityEngine.Time.timeScale == 0)
            return;

        UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(screenHalfWidth - 4, 20, 8, 16), upArrow);
        // The source rectangle is shifted by hOffset, so the heading texture scrolls under the
        // fixed up arrow.
        UnityEngine.Graphics.DrawTexture(new UnityEngine.Rect(screenHalfWidth - hhalf, 4, hwidth, hheight), htex, new UnityEngine.Rect(hOffset, 0, 1, 1), 0, 0, 0, 0);
        UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(screenWidth - 36, screenHalfHeight - 4, 16, 8), sideArrow);
        UnityEngine.Graphics.DrawTexture(new UnityEngine.Rect(screenWidth - 20, screenHalfHeight - vhalf, vwidth, vheight), vtex, new UnityEngine.Rect(0, vOffset, 1, 1), 0, 0, 0, 0);

        foreach (UnityEngine.Transform target in hPositions.Keys)
        {
            UnityEngine.Color markerColor = colors[target];
            markerColor.a = 0.5f;
            UnityEngine.GUI.color = markerColor;

            // Converts a target's angle to pixels along the strip; 90 degrees gives 90/360 * 512 =
            // 128, and the extra 4 centres the 8-pixel marker.
            int offset = (int)(hPositions[target] / full * hwidth);
            // Mirrored the same way the strip is when upside down, so markers stay aligned with
            // the inverted texture.
            if (_transform.up.y < 0)
                offset = hwidth - offset;
            UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(screenHalfWidth - (hhalf + 4) + offset, 4, 8, 16), horizontalMarker);

            offset = (int)(vPositions[target] / full * vheight);
            if (_transform.right.x > 0)
                offset = vheight - offset;
            UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(screenWidth - 20, screenHalfHeight - (vhalf + 4) + offset, 16, 8), verticalMarker);

            // Resets the tint so later GUI drawing is not coloured by the last marker.
            UnityEngine.GUI.color = UnityEngine.Color.white;
        }
    }
    public virtual void Main()
    {
    }
}
