/*
 * Stand-in for UnityEngine; Unity and its renderer are not rebuilt. A bundle is a text file: the
 * line "UnityFS", then one asset name a line. Loading an asset gives an empty GameObject.
 */
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }
    }

    public class MonoBehaviour : Object { }

    public class AssetBundle : Object
    {
        private string[] assets;

        // Returns null when the file is missing or isn't a bundle.
        public static AssetBundle LoadFromFile(string path) {
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            if (lines.Length == 0 || lines[0] != "UnityFS") return null;
            return new AssetBundle { assets = lines.Skip(1).ToArray() };
        }

        // Returns null when the bundle doesn't list the asset.
        public T LoadAsset<T>(string name) where T : Object =>
            assets.Contains(name) ? new GameObject(name) as T : null;
    }
}
