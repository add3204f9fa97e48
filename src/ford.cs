/*
 * Spawns an aircraft carrier model from an AssetBundle when the game starts, places it at a preset
 * or user-saved spot, and lets the player drive it. Update reads keys into currentVelocity and
 * currentTurn. FixedUpdate applies those values to both the carrier and a separate kinematic
 * "cage" of invisible colliders around the bridge, so the two move together. An on-screen menu and
 * the settings screen both select a location through Config.CarrierLocation and then call
 * ApplyCarrierLocation. Saved slots are stored as text in Config and parsed back by ParseUserData.
 */
using RedLoader;
using ford;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ford
{
    public class ford : SonsSdk.SonsMod
    {
        /// <summary>
        /// Both objects stay null until SpawnAircraftCarrier succeeds, and most handlers return
        /// early until then.
        /// </summary>
        private GameObject? carrierInstance;
        private GameObject? cageRoot;
        private bool isDriving = false;
        private bool showTeleportMenu = false;

        /// <summary>
        /// These are local offsets in carrier space, turned into world points with TransformPoint.
        /// bridgeOffset is where the player lands when driving starts and is also the centre of the
        /// collider cage. endDriveOffset is where the player lands when driving stops.
        /// </summary>
        private Vector3 bridgeOffset = new Vector3(-35.5f, 59.8f, 86.8f);
        private Vector3 endDriveOffset = new Vector3(-27f, 28.6f, 93f);

        /// <summary>
        /// moveSpeed is in units per second per unit of input. turnSpeed is in degrees per second.
        /// </summary>
        private float moveSpeed = 15.0f;
        private float turnSpeed = 8.0f;
        /// <summary>
        /// These are written in Update and read in FixedUpdate, which carries input from the frame
        /// loop into the physics step.
        /// </summary>
        private Vector3 currentVelocity = Vector3.zero;
        private float currentTurn = 0f;

        public ford()
        {
            OnUpdateCallback = new LemonAction(MyUpdateMethod);
            OnFixedUpdateCallback = new LemonAction(MyFixedUpdateMethod);
            OnGUICallback = new LemonAction(MyGUIMethod);
        }

        /// <summary>
        /// Runs every frame. It handles the menu, teleport and drive toggles, then samples driving
        /// input.
        /// </summary>
        private void MyUpdateMethod()
        {
            // No key is handled at all until the carrier exists, so a failed spawn disables every
            // hotkey.
            if (carrierInstance == null) return;
            
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                showTeleportMenu = !showTeleportMenu;
                // The cursor is unlocked while the menu is open so that its buttons can be
                // clicked, and relocked when it closes.
                SonsSdk.SonsTools.MenuMode(showTeleportMenu);
                if (showTeleportMenu) {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                } else {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }
            }

            if (Config.EnableKevinTeleport.Value)
            {
                if (Input.GetKeyDown(KeyCode.K))
                {
                    TeleportKevin();
                }
            }

            if (Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                // Driving can only be switched on while the config allows it. The isDriving check
                // still lets it be switched off after the option is disabled mid-drive.
                if (isDriving || Config.EnableDrivingMode.Value)
                {
                    isDriving = !isDriving;
                    LoggerInstance.Msg($"[ford] Driving Mode toggled: {isDriving}");

                    if (carrierInstance != null)
                    {
                        // Any exception while moving the player is swallowed, so the toggle itself
                        // still takes effect.
                        try
                        {
                            var player = TheForest.Utils.LocalPlayer.Transform;
                            if (player != null)
                            {
                                if (isDriving)
                                {
                                    player.position = carrierInstance.transform.TransformPoint(bridgeOffset);
                                }
                                else
                                {
                                    player.position = carrierInstance.transform.TransformPoint(endDriveOffset);
                                }
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }

            if (isDriving && carrierInstance != null)
            {
                float moveZ = 0f;
                // Axes are relative to the carrier and inverted: W pushes along -forward and D
                // along -right. Holding W and D gives -forward - right, which has length about
                // 1.41 and is not normalised.
                if (Input.GetKey(KeyCode.W)) moveZ--;
                if (Input.GetKey(KeyCode.S)) moveZ++;
                float moveX = 0f;
                if (Input.GetKey(KeyCode.D)) moveX--;
                if (Input.GetKey(KeyCode.A)) moveX++;

                currentVelocity = (carrierInstance.transform.forward * moveZ) + (carrierInstance.transform.right * moveX);

                // PageUp wins when both vertical keys are held.
                if (Input.GetKey(KeyCode.PageUp))
                {
                    currentVelocity += Vector3.up;
                }
                else if (Input.GetKey(KeyCode.PageDown))
                {
                    currentVelocity += Vector3.down;
                }

                // E gives +1 and Q gives -1, so holding both cancels out to 0.
                currentTurn = 0f;
                if (Input.GetKey(KeyCode.E)) currentTurn++;
                if (Input.GetKey(KeyCode.Q)) currentTurn--;
            }
            else
            {
                // Clearing these stops FixedUpdate from applying stale input after driving ends.
                currentVelocity = Vector3.zero;
                currentTurn = 0f;
            }
        }

        /// <summary>
        /// Applies the sampled input once per physics step. The cage's Rigidbody is moved with
        /// MovePosition and MoveRotation, which suits a kinematic body with interpolation.
        /// </summary>
        private void MyFixedUpdateMethod()
        {
            if (isDriving && carrierInstance != null && cageRoot != null)
            {
                // With a 0.02 s step, W alone moves 1 × 15 × 0.02 = 0.3 units per step, and E
                // alone turns 8 × 0.02 = 0.16 degrees.
                Vector3 translation = currentVelocity * moveSpeed * Time.fixedDeltaTime;
                Quaternion deltaRotation = Quaternion.identity;
                
                if (currentTurn != 0f)
                {
                    deltaRotation = Quaternion.Euler(0f, currentTurn * turnSpeed * Time.fixedDeltaTime, 0f);
                }

                // The carrier and the cage get the same translation and yaw delta. They start at
                // the same pose, so they keep matching poses.
                carrierInstance.transform.position += translation;
                carrierInstance.transform.rotation = carrierInstance.transform.rotation * deltaRotation;

                Rigidbody cageBody = cageRoot.GetComponent<Rigidbody>();
                if (cageBody != null)
                {
                    cageBody.MovePosition(cageBody.position + translation);
                    cageBody.MoveRotation(cageBody.rotation * deltaRotation);
                }
            }
        }

        /// <summary>
        /// Draws the location menu centred on screen. Each button writes CarrierLocation and moves
        /// the carrier at once.
        /// </summary>
        private void MyGUIMethod()
        {
            if (!showTeleportMenu) return;

            // These settings change the shared GUI skin, so they also affect other IMGUI drawing
            // that runs after this.
            GUI.backgroundColor = Color.black;
            GUI.contentColor = Color.white;
            GUI.skin.button.fontSize = 20;
            GUI.skin.box.fontSize = 20;
            GUI.skin.label.fontSize = 20;

            float boxWidth = 450f;
            float boxHeight = 560f;
            // The 450×560 box is centred on screen. On a 1920×1080 screen it starts at (735, 260).
            float startX = (Screen.width - boxWidth) / 2f;
            float startY = (Screen.height - boxHeight) / 2f;

            GUI.Box(new Rect(startX, startY, boxWidth, boxHeight), "Carrier Spawn Locations");

            float btnX = startX + 25f;
            float btnW = boxWidth - 50f;
            float btnH = 40f;
            float gap = 45f;
            // Buttons are 40 high on a 45 pitch. The five presets occupy startY+45 to startY+225,
            // leaving currentY at startY+270.
            float currentY = startY + 45f;

            if (GUI.Button(new Rect(btnX, currentY, btnW, btnH), "Northwest Delta (Default)"))
            {
                Config.CarrierLocation.Value = 0;
                ApplyCarrierLocation();
            }
            currentY += gap;

            if (GUI.Button(new Rect(btnX, currentY, btnW, btnH), "Northern Delta (-227, 1650)"))
            {
                Config.CarrierLocation.Value = 1;
                ApplyCarrierLocation();
            }
            currentY += gap;

            if (GUI.Button(new Rect(btnX, currentY, btnW, btnH), "Eastern Port (2148, 407)"))
            {
                Config.CarrierLocation.Value = 2;
                ApplyCarrierLocation();
            }
            currentY += gap;

            if (GUI.Button(new Rect(btnX, currentY, btnW, btnH), "Southern Beach (-373, -2013)"))
            {
                Config.CarrierLocation.Value = 3;
                ApplyCarrierLocation();
            }
            currentY += gap;

            if (GUI.Button(new Rect(btnX, currentY, btnW, btnH), "Western Beach (-1922, -779)"))
            {
                Config.CarrierLocation.Value = 4;
                ApplyCarrierLocation();
            }
            currentY += gap;
            
            float gotoWidth = 250f;
            float saveWidth = 140f;
            
            // Each user row sits at startY+285+45i, so the last row (i=4) ends at startY+505,
            // inside the 560-high box. The 250-wide Go button, the 10 gap and the 140-wide Save
            // button add up to exactly btnW (400).
            for (int i = 0; i < 5; i++)
            {
                float rowY = currentY + gap * i + 15f;
                if (GUI.Button(new Rect(btnX, rowY, gotoWidth, btnH), $"User {i+1}"))
                {
                    // User slots 1 to 5 map to location IDs 5 to 9, matching the cases in
                    // ApplyCarrierLocation.
                    Config.CarrierLocation.Value = 5 + i;
                    ApplyCarrierLocation();
                }
                if (GUI.Button(new Rect(btnX + gotoWidth + 10f, rowY, saveWidth, btnH), "Save"))
                {
                    SaveUserLocation(i + 1);
                }
            }
        }


        protected override void OnInitializeMod()
        {
            Config.Init();
            // Closing the settings screen re-applies the location, so a CarrierLocation edited
            // there takes effect without restarting.
            Config.OnSettingsClosedEvent += ApplyCarrierLocation;
        }

        protected override void OnSdkInitialized()
        {
            Config.RegisterSettingsUI(this);
        }
        protected override void OnGameStart()
        {
            SpawnAircraftCarrier();
        }

        /// <summary>
        /// Loads "cvn80_model" from the mod's own folder and instantiates the first asset in the
        /// bundle. Every failure logs and returns, leaving carrierInstance null.
        /// </summary>
        private void SpawnAircraftCarrier()
        {
            var modDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var path = Path.Combine(modDir, "cvn80_model");

            if (!File.Exists(path))
            {
                LoggerInstance.Error($"[ford] AssetBundle not found at {path}");
                return;
            }

            var bundle = AssetBundle.LoadFromFile(path);
            if (bundle == null)
            {
                LoggerInstance.Error($"[ford] Failed to load AssetBundle 'cvn80_model'.");
                return;
            }

            var names = bundle.GetAllAssetNames();
            if (names == null || names.Length == 0)
            {
                LoggerInstance.Error("[ford] No asset names found in the bundle.");
                bundle.Unload(false);
                return;
            }

            // Only the first asset name is used, so the bundle is expected to hold the carrier
            // prefab first.
            var mainObjectName = names[0];
            var il2cppObj = bundle.LoadAsset(mainObjectName);
            var prefab = il2cppObj?.TryCast<GameObject>();
            if (prefab == null)
            {
                LoggerInstance.Error($"[ford] The main asset '{mainObjectName}' could not be loaded as a GameObject.");
                bundle.Unload(false);
                return;
            }

            // This spawn pose is temporary, because ApplyCarrierLocation moves the carrier right
            // after the setup below.
            carrierInstance = GameObject.Instantiate(prefab, new Vector3(-1912f, 11f, 630f), Quaternion.identity);
            carrierInstance.SetActive(true);
            
            // Each mesh gets a 10000-unit bounding box around its local origin, so the camera's
            // bounds test keeps it visible from far away.
            var meshes = carrierInstance.GetComponentsInChildren<MeshFilter>(true);
            foreach (var mesh in meshes)
            {
                if (mesh.mesh != null)
                {
                    mesh.mesh.bounds = new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f));
                }
            }

            // Removing LOD groups keeps the full-detail renderers active at every distance.
            foreach (var lod in carrierInstance.GetComponentsInChildren<LODGroup>(true))
            {
                UnityEngine.Object.Destroy(lod);
            }

            // The cage is a separate root object and is not parented to the carrier. It must
            // therefore be moved explicitly wherever the carrier is moved.
            cageRoot = new GameObject("FordPhysicsCage");
            cageRoot.transform.position = carrierInstance.transform.position;
            cageRoot.transform.rotation = carrierInstance.transform.rotation;
            var cageRb = cageRoot.AddComponent<Rigidbody>();
            // A kinematic body is moved only by script and is not pushed by collisions or gravity.
            cageRb.isKinematic = true;
            cageRb.useGravity = false;
            cageRb.interpolation = RigidbodyInterpolation.Interpolate;

            // Four side walls sit 5.25 units from bridgeOffset along ±Z and ±X. They are raised 3
            // units and are 10 units tall.
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(0, 3, 5.25f), new Vector3(10, 10, 10));
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(0, 3, -5.25f), new Vector3(10, 10, 10));
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(-5.25f, 3, 0), new Vector3(10, 10, 24));
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(5.25f, 3, 0), new Vector3(10, 10, 24));
            
            // A ceiling slab and a floor slab close the cage above and below the driver's spot.
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(0, 4.3f, 0), new Vector3(15, 5, 15));
            CreateInvisibleWall(cageRoot.transform, bridgeOffset + new Vector3(0, -0.5f, 0), new Vector3(15, 1, 15));

            // This must run after cageRoot exists, because ApplyCarrierLocation returns early
            // without it.
            ApplyCarrierLocation();

            LoggerInstance.Msg($"[ford] Successfully spawned cvn80_model and applied culling overrides.");
            // Passing false unloads the bundle's data but keeps the carrier already instantiated
            // from it.
            bundle.Unload(false);
        }
        /// <summary>
        /// Stores the carrier's current position and yaw in user slot 1 to 5. Any other index
        /// changes no slot but still saves the file.
        /// </summary>
        private void SaveUserLocation(int index)
        {
            if (carrierInstance == null) return;
            Vector3 pos = carrierInstance.transform.position;
            Vector3 euler = carrierInstance.transform.rotation.eulerAngles;
            // Invariant culture keeps the decimal point as '.', so the ',' separator stays
            // unambiguous. Euler yaw is reported in 0 to 360, so a heading of -45 is saved as 315,
            // for example "-1738,10,703,315".
            string saveData = $"{pos.x.ToString(System.Globalization.CultureInfo.InvariantCulture)},{pos.y.ToString(System.Globalization.CultureInfo.InvariantCulture)},{pos.z.ToString(System.Globalization.CultureInfo.InvariantCulture)},{euler.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

            switch (index)
            {
                case 1: Config.User1_Data.Value = saveData; break;
                case 2: Config.User2_Data.Value = saveData; break;
                case 3: Config.User3_Data.Value = saveData; break;
                case 4: Config.User4_Data.Value = saveData; break;
                case 5: Config.User5_Data.Value = saveData; break;
            }

            // Writes the whole category to disk right away, so the slot survives a restart.
            Config.Category.SaveToFile(true);
            SonsSdk.SonsTools.ShowMessage($"Saved Carrier to User {index}!", 3f);
        }

        /// <summary>
        /// Turns "x,y,z,yaw" back into a pose. Null, empty, wrongly sized or unparsable data leaves
        /// the outputs at the ID 0 preset.
        /// </summary>
        private void ParseUserData(string data, out Vector3 pos, out Quaternion rot)
        {
            pos = new Vector3(-1738f, 10f, 703f);
            rot = Quaternion.Euler(0f, -45f, 0f);
            if (string.IsNullOrEmpty(data)) return;
            string[] parts = data.Split(',');
            // All four numbers must parse. A single bad field keeps the whole default pose rather
            // than mixing saved and default values.
            if (parts.Length == 4)
            {
                if (float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y) &&
                    float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float z) &&
                    float.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float yRot))
                {
                    pos = new Vector3(x, y, z);
                    rot = Quaternion.Euler(0f, yRot, 0f);
                }
            }
        }

        /// <summary>
        /// Moves the carrier and the cage to the pose chosen by Config.CarrierLocation. The menu,
        /// the settings close event and the spawn routine all call it.
        /// </summary>
        private void ApplyCarrierLocation()
        {
            if (carrierInstance == null || cageRoot == null) return;
            
            // These start at the current pose, but every switch case overwrites them.
            Vector3 targetPos = carrierInstance.transform.position;
            Quaternion targetRot = carrierInstance.transform.rotation;

            switch (Config.CarrierLocation.Value)
            {
                case 0:  targetPos = new Vector3(-1738f, 10f, 703f); targetRot = Quaternion.Euler(0f, -45f, 0f); break;
                case 1:  targetPos = new Vector3(-227f, 10f, 1650f); targetRot = Quaternion.Euler(0f, 15f, 0f); break;
                case 2:  targetPos = new Vector3(2148f, 10f, 407f); targetRot = Quaternion.Euler(0f, 90f, 0f); break;
                case 3:  targetPos = new Vector3(-373f, 10f, -2013f); targetRot = Quaternion.Euler(0f, 90f, 0f); break;
                case 4:  targetPos = new Vector3(-1922f, 10f, -779f); targetRot = Quaternion.identity; break;
                case 5:  ParseUserData(Config.User1_Data.Value, out targetPos, out targetRot); break;
                case 6:  ParseUserData(Config.User2_Data.Value, out targetPos, out targetRot); break;
                case 7:  ParseUserData(Config.User3_Data.Value, out targetPos, out targetRot); break;
                case 8:  ParseUserData(Config.User4_Data.Value, out targetPos, out targetRot); break;
                case 9:  ParseUserData(Config.User5_Data.Value, out targetPos, out targetRot); break;
                // Out-of-range IDs, for example 12 typed into the config file, fall back to the ID
                // 0 preset.
                default: targetPos = new Vector3(-1738f, 10f, 703f); targetRot = Quaternion.Euler(0f, -45f, 0f); break;
            }

            carrierInstance.transform.position = targetPos;
            carrierInstance.transform.rotation = targetRot;
            
            // The cage's Rigidbody pose is set directly so that the colliders jump with the
            // carrier. The transform is only used if the body is missing.
            Rigidbody cageBody = cageRoot.GetComponent<Rigidbody>();
            if (cageBody != null)
            {
                cageBody.position = targetPos;
                cageBody.rotation = targetRot;
            }
            else
            {
                cageRoot.transform.position = targetPos;
                cageRoot.transform.rotation = targetRot;
            }
        }

        /// <summary>
        /// Creates a collider-only cube under the cage. Its position and scale are in the parent's
        /// local space, and its renderer is turned off so that only the collider remains.
        /// </summary>
        private void CreateInvisibleWall(Transform parent, Vector3 localPos, Vector3 scale)
        {
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.SetParent(parent);
            wall.transform.localPosition = localPos;
            wall.transform.localRotation = Quaternion.identity;
            wall.transform.localScale = scale;
            
            // The cube is placed on layer 22.
            wall.layer = 22;

            var mr = wall.GetComponent<MeshRenderer>();
            if (mr != null) mr.enabled = false;
        }

        /// <summary>
        /// Moves the first character whose root object's name contains "Robby" to a point in front
        /// of the player. It also overwrites position-named Vector3 members on related components.
        /// Any exception is logged rather than thrown.
        /// </summary>
        private void TeleportKevin()
        {
            try
            {
                var player = TheForest.Utils.LocalPlayer.Transform;
                if (player == null) return;

                // The target is 1.5 units ahead of the player and 0.5 units up.
                Vector3 spawnPos = player.position + (player.forward * 1.5f);
                spawnPos.y += 0.5f;

                // The search includes inactive objects, so a disabled character can still be found
                // and reactivated.
                var allCCs = UnityEngine.Object.FindObjectsOfType<CharacterController>(true);
                foreach (var cc in allCCs)
                {
                    if (cc == null || cc.gameObject == null) continue;

                    var rootGo = cc.transform.root.gameObject;
                    if (rootGo.name.IndexOf("Robby", StringComparison.OrdinalIgnoreCase) < 0)
                        continue;

                    if (!rootGo.activeSelf) rootGo.SetActive(true);

                    // An enabled CharacterController can override a direct transform move, so it
                    // is disabled around the position change.
                    cc.enabled = false;
                    rootGo.transform.position = spawnPos;
                    cc.enabled = true;

                    // Besides moving the transform, this writes spawnPos into every Vector3
                    // property or field with "Position" in its name. It covers components whose
                    // type name contains "Vail", "Actor" or "Brain". Failures are ignored for each
                    // component.
                    var allComps = rootGo.GetComponentsInChildren<Component>(true);
                    foreach (var comp in allComps)
                    {
                        if (comp == null) continue;
                        var type = comp.GetType();
                        
                        if (!type.Name.Contains("Vail") && !type.Name.Contains("Actor") && !type.Name.Contains("Brain")) continue;

                        try
                        {
                            var props = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            foreach (var prop in props)
                            {
                                if (prop.PropertyType != typeof(Vector3)) continue;
                                if (!prop.Name.Contains("Position")) continue;
                                prop.SetValue(comp, spawnPos);
                            }

                            var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                            foreach (var field in fields)
                            {
                                if (field.FieldType != typeof(Vector3)) continue;
                                if (!field.Name.Contains("Position")) continue;
                                field.SetValue(comp, spawnPos);
                            }
                        }
                        catch { }
                    }

                    // Only the first matching character is moved.
                    break;
                }
            }
            catch (Exception e)
            {
                LoggerInstance.Error($"[ford] Failed to teleport Kevin: {e}");
            }
        }
    }
}
