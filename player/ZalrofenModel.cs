using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxroDor.Zalrofen;
using UnityEngine;

namespace IxroDor.Player
{
    // The 3D side of Zalrofen's scenes: the world camera, the plane anchors are dragged on, and the placeholder knee
    // (Resources/KneeModel.txt, no meshes), one copy per view, side by side in front of the camera.
    public static class ZalrofenModel
    {
        // Model units per millimetre; the knee is scaled as the imported model is, so 1 mm is 0.01 world units.
        public const float Mm = 0.0001f;
        public const float KneeScale = 100f;
        public const float ViewSpacing = 3f;

        public static Camera WorldCamera(Transform world)
        {
            var go = new GameObject("WorldCamera");
            go.tag = "MainCamera";
            go.transform.SetParent(world, false);
            go.transform.position = CameraPosition(0);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 1.5f;
            return camera;
        }

        public static Vector3 CameraPosition(int viewIndex)
        {
            return new Vector3(viewIndex * ViewSpacing, 0f, -10f);
        }

        // The plane through the knees, facing the camera, that a dragged anchor follows.
        public static Collider AnchorPlane(Transform world)
        {
            var go = new GameObject("AnchorPlane");
            go.transform.SetParent(world, false);
            BoxCollider plane = go.AddComponent<BoxCollider>();
            plane.size = new Vector3(100f, 100f, 0.01f);
            return plane;
        }

        public static WorldViewScroller Scroller(GameObject go, Camera camera, params ViewModeId[] views)
        {
            WorldViewScroller scroller = go.AddComponent<WorldViewScroller>();
            scroller.CameraRig = camera.transform;
            scroller.Views = views;
            scroller.CameraPositions = views.Select((v, i) => CameraPosition(i)).ToArray();
            return scroller;
        }

        // A knee per view (turned to show that view to the camera), gathered as the imported model is prepared.
        // The intra-op knee bends and turns by its "extFlex" (-10..120 degrees) and "toVarus" (-5..5) clips.
        public static PrepareImportedModel Knees(GameObject holder, Transform world, bool animated, params Vector3[] viewTurns)
        {
            PrepareImportedModel model = holder.AddComponent<PrepareImportedModel>();
            var roots = new List<GameObject>();
            var femurs = new List<GameObject>();
            var tibias = new List<GameObject>();
            for (int i = 0; i < viewTurns.Length; i++)
            {
                var root = new GameObject(holder.name + "View" + i);
                root.transform.SetParent(world, false);
                root.transform.position = new Vector3(i * ViewSpacing, 0f, 0f);
                Dictionary<string, GameObject> nodes = Knee(root.transform, viewTurns[i]);
                if (animated)
                {
                    Animate(nodes["Knee"]);
                }
                roots.Add(root);
                femurs.Add(nodes["FemurImplant"]);
                tibias.Add(nodes["TibiaImplant"]);
            }
            model.RootViews = roots.ToArray();
            model.AllGeneratedModels = roots.ToArray();
            model.MoveImplantFemur = femurs.ToArray();
            model.MoveImplantTibia = tibias.ToArray();
            return model;
        }

        // The nodes of KneeModel.txt under a "Knee"; each implant holds its sizes 1..8 as its first children.
        static Dictionary<string, GameObject> Knee(Transform root, Vector3 turn)
        {
            var knee = new GameObject("Knee");
            knee.transform.SetParent(root, false);
            knee.transform.localRotation = Quaternion.Euler(turn);
            knee.transform.localScale = Vector3.one * KneeScale;
            var nodes = new Dictionary<string, GameObject> { { "Knee", knee } };
            string[] lines = Resources.Load<TextAsset>("KneeModel").text.Split('\n');
            foreach (string line in lines.Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                string[] cells = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                float[] n = cells.Skip(2).Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray();
                var node = new GameObject(cells[0]);
                node.transform.SetParent(nodes[cells[1]].transform, false);
                node.transform.localPosition = new Vector3(n[0], n[1], n[2]) * Mm;
                node.transform.localRotation = Quaternion.Euler(n[3], n[4], n[5]);
                if (n.Length > 6)
                {
                    node.AddComponent<BoxCollider>().size = new Vector3(n[6], n[7], n[8]) * Mm;
                }
                if (cells[0].EndsWith("Implant"))
                {
                    for (int size = 1; size <= PrepareImportedModel.ImplantSizes; size++)
                    {
                        new GameObject("Size" + size).transform.SetParent(node.transform, false);
                    }
                }
                nodes[cells[0]] = node;
            }
            return nodes;
        }

        static void Animate(GameObject knee)
        {
            Animation animation = knee.AddComponent<Animation>();
            var extFlex = new AnimationClip { name = "extFlex", length = 130f / 30f };
            extFlex.sample = (go, time) => go.transform.Find("LegVarus/LegFlex").localRotation = Quaternion.Euler(-10f + 130f * time / extFlex.length, 0f, 0f);
            var toVarus = new AnimationClip { name = "toVarus", length = 10f / 30f };
            toVarus.sample = (go, time) => go.transform.Find("LegVarus").localRotation = Quaternion.Euler(0f, 0f, -5f + 10f * time / toVarus.length);
            animation.AddClip(extFlex, "extFlex");
            animation.AddClip(toVarus, "toVarus");
        }

        public static GameObject[] Find(PrepareImportedModel model, string name)
        {
            return model.RootViews.Select(r => model.RecursiveFindNames(new[] { name }, r)[0]).ToArray();
        }
    }
}
