/*
 * Holds the knee model's per-view copies and switches which of the eight size children of each
 * femur or tibia implant is shown. Sizes are 1-based: activating size n shows child n-1 and hides
 * the rest in every view. Reading the size back looks only at the first view's implant and returns
 * null when none of its eight is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The imported knee model, one copy per view: its roots, the implant of each bone per view (its parent is the
    /// pivot, "Anchor") and the implant sizes, which are the first eight children of an implant.
    /// </summary>
    public class PrepareImportedModel : MonoBehaviour
    {
        public GameObject[] RootViews;
        public GameObject[] MoveImplantFemur;
        public GameObject[] MoveImplantTibia;
        public GameObject[] AllGeneratedModels;

        /// <summary>
        /// Implants are read by child index 0 to 7, so each implant needs at least eight children
        /// with the sizes in that order.
        /// </summary>
        public const int ImplantSizes = 8;

        /// <summary>
        /// Searches depth-first with root included; a name matches only by exact string equality,
        /// and results come in pre-order.
        /// </summary>
        public List<GameObject> RecursiveFindNames(string[] names, GameObject root)
        {
            var found = new List<GameObject>();
            if (System.Array.IndexOf(names, root.name) != -1)
            {
                found.Add(root);
            }
            for (int i = 0; i < root.transform.childCount; i++)
            {
                found.AddRange(RecursiveFindNames(names, root.transform.GetChild(i).gameObject));
            }
            return found;
        }

        public void ActivateFemurImplant(int size)
        {
            ActivateImplant(MoveImplantFemur, size);
        }

        public void ActivateTibiaImplant(int size)
        {
            ActivateImplant(MoveImplantTibia, size);
        }

        public int? GetActiveFemurImplantIndex()
        {
            return GetActiveImplant(MoveImplantFemur[0]);
        }

        public int? GetActiveTibiaImplantIndex()
        {
            return GetActiveImplant(MoveImplantTibia[0]);
        }

        void ActivateImplant(GameObject[] implants, int size)
        {
            for (int i = 0; i < implants.Length; i++)
            {
                for (int j = 0; j < ImplantSizes; j++)
                {
                    // Example: size 3 turns on child 2 and turns off the other seven; size 0 or
                    // anything above eight hides them all.
                    implants[i].transform.GetChild(j).gameObject.SetActive(j == size - 1);
                }
            }
        }

        int? GetActiveImplant(GameObject implant)
        {
            for (int j = 0; j < ImplantSizes; j++)
            {
                if (implant.transform.GetChild(j).gameObject.activeSelf)
                {
                    return j + 1;
                }
            }
            return null;
        }
    }
}
