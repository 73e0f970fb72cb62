/*
 * Holds per-item data for networked Photon objects: crafted items lose their ItemAttributes
 * component, and RPCs let peers set the crafted flag, attach or retune a GrowScale, and set a
 * scale.
 */
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace REPOAlchemy
{
    public class AlchemyItem : MonoBehaviour
    {
        [HideInInspector] public string prefabID;
        [HideInInspector] public PhotonView photon;
        public Sprite icon;
        [HideInInspector] public bool spawnAsValuable = true;
        public Color color = Color.white;
        [HideInInspector] public bool wasCrafted = false;
        public float potScale = 1f;
        [HideInInspector] public bool isOnSource = false;
        public bool itemPersistent = false;
        public bool itemPersisting = true;

        void Start()
        {
            photon = GetComponent<PhotonView>();
            // Handles a flag that was set before Start ran; the RPC below handles one set later.
            if (wasCrafted && GetComponent<ItemAttributes>() != null)
            {
                Destroy(GetComponent<ItemAttributes>());
            }
        }

        /// <summary>
        /// Passing false only clears the flag; an ItemAttributes component that was already removed
        /// is not restored.
        /// </summary>
        [PunRPC] public void SetWasCraftedRPC(bool val) { wasCrafted = val;        
            if (wasCrafted && GetComponent<ItemAttributes>() != null)
            {
                Destroy(GetComponent<ItemAttributes>());
            }
        }
        [PunRPC] public void AddGrowerRPC(float scale, float speed) {
            // Reusing an existing GrowScale means repeated calls retarget one grower instead of
            // stacking several.
            GrowScale grower = GetComponent<GrowScale>();
            if (grower == null) {
                grower = gameObject.AddComponent<GrowScale>();
            }
            grower.targetScale = scale;
            grower.speed = speed;
        }
        /// <summary>
        /// Assigns the scale in one step, with no interpolation.
        /// </summary>
        [PunRPC] public void SyncScaleRPC(Vector3 scale) {this.transform.localScale = scale;}
    }
}
