// Stand-in for UnityEngine's scene: objects, their components and transforms, and asset bundles.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public class Object
    {
        public string name = "";

        public T? TryCast<T>() where T : Object => this as T;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy keeps the original's name, where Unity appends "(Clone)", and it is placed
            // at the scene root.
            var copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// The component goes at once, where Unity destroys at the end of the frame; a GameObject
        /// argument throws here on the cast instead of being destroyed.
        /// </summary>
        public static void Destroy(Object component) => ((Component)component).gameObject.components.Remove((Component)component);

        // Every call passes includeInactive = true: inactive objects are found too.
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Component
            => GameObject.scene.SelectMany(gameObject => gameObject.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        // Host side: every object in the scene.
        public static readonly List<GameObject> scene = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes; no component sees OnEnable or OnDisable as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T? GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // Every call passes includeInactive = true: inactive children are searched too.
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
            => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(true))).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            // A 1×1×1 mesh centred on the origin, as Unity's cube; Unity also adds a BoxCollider,
            // which is left out here.
            primitive.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f)) };
            primitive.AddComponent<MeshRenderer>();
            return primitive;
        }

        internal GameObject Copy(Transform? parent)
        {
            var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(component => component is not Transform))
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform? parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Transform root => parent == null ? this : parent.root;

        // As in Unity, the world position and rotation stay.
        public void SetParent(Transform? newParent)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }
    }

    // A kinematic body: it moves its transform at once.
    public class Rigidbody : Component
    {
        /// <summary>
        /// Plain fields: no physics step runs, so gravity and the kinematic flag change nothing
        /// here.
        /// </summary>
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 target) => position = target;
        public void MoveRotation(Quaternion target) => rotation = target;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh? mesh;
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
    }

    public class LODGroup : Component
    {
    }

    public class CharacterController : Component
    {
        public bool enabled = true;
    }

    // The placeholder bundle is a text file with one asset name a line; each asset loads as a blank GameObject of that name.
    public class AssetBundle : Object
    {
        private string[] assetNames = new string[0];

        public static AssetBundle? LoadFromFile(string path)
            => File.Exists(path) ? new AssetBundle { assetNames = File.ReadAllLines(path).Where(line => line.Trim().Length > 0).ToArray() } : null;

        public string[] GetAllAssetNames() => assetNames;

        public Object? LoadAsset(string assetName)
        {
            if (!assetNames.Contains(assetName)) return null;
            var asset = new GameObject(assetName);
            GameObject.scene.Remove(asset);
            return asset;
        }

        // Loaded assets outlive the bundle, and nothing else is held.
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
