/*
 * Keeps one tracked ogre at a time. Each frame it reads GameManager's gameStarted flag and, while
 * the game runs and no ogre is tracked, instantiates the prefab at the spawn point. The tracked
 * reference is cleared when an ogre raises OgreFinished or is removed by hand, and the next Update
 * then spawns its replacement. The prefab must carry OgreBehavior; nothing is passed to the
 * spawned ogre, which relies on its own prefab settings and scene lookup.
 */
using UnityEngine;

namespace MaskShop
{
    public class OgreSpawner : MonoBehaviour
    {
        [Header("Spawn Settings")]
        [SerializeField] private GameObject ogrePrefab;
        [SerializeField] private Transform spawnPosition;
        [SerializeField] private Transform shopPosition;
        [SerializeField] private RequestGenerator requestGenerator;

        [Header("Debug")]
        [SerializeField] private bool showDebugInfo = true;

        /// <summary>
        /// The ogre being served; Unity's destroyed-object equality also makes this compare equal
        /// to null once the ogre is destroyed.
        /// </summary>
        private GameObject currentOgre;
        private bool canSpawn = false;

        private void OnEnable()
        {
            OgreEvents.OnOgreFinished += OnOgreFinished;
        }

        private void OnDisable()
        {
            OgreEvents.OnOgreFinished -= OnOgreFinished;
        }

        private void Start()
        {
            ValidateReferences();
        }

        private void Update()
        {
            CheckGameStarted();
            
            // Spawning follows whenever the reference is null, so clearing it is what triggers the
            // next ogre on the following frame.
            if (canSpawn && currentOgre == null)
            {
                SpawnOgre();
            }
        }

        private void CheckGameStarted()
        {
            // Re-evaluated every frame, so spawning stops as soon as gameStarted turns false or
            // the GameManager instance is gone; an ogre already in the scene is left alone.
            if (GameManager.Instance != null && GameManager.Instance.gameStarted)
            {
                canSpawn = true;
            }
            else
            {
                canSpawn = false;
            }
        }

        private void SpawnOgre()
        {
            if (ogrePrefab == null)
            {
                Debug.LogError("OgreSpawner: Ogre prefab is not assigned!");
                return;
            }

            if (spawnPosition == null)
            {
                Debug.LogError("OgreSpawner: Spawn position is not assigned!");
                return;
            }

            // Instancia o ogre
            currentOgre = Instantiate(ogrePrefab, spawnPosition.position, spawnPosition.rotation);
            
            // Garante que tem OgreBehavior
            var ogreBehavior = currentOgre.GetComponent<OgreBehavior>();
            // A prefab without OgreBehavior would never raise OgreFinished, so it is destroyed and
            // the reference cleared; Update will try again next frame.
            if (ogreBehavior == null)
            {
                Debug.LogError("OgreSpawner: Spawned prefab does not have OgreBehavior component!");
                Destroy(currentOgre);
                currentOgre = null;
                return;
            }

            // Configura as referências no ogre
            SetupOgreBehavior(ogreBehavior);

            if (showDebugInfo)
            {
                Debug.Log($"OgreSpawner: New ogre spawned at {spawnPosition.position}");
            }
        }

        private void SetupOgreBehavior(OgreBehavior ogreBehavior)
        {
            // As referências do Ogre já são configuradas via prefab
            
            if (showDebugInfo)
                Debug.Log("OgreSpawner: OgreBehavior configured successfully");
        }

        private void OnOgreFinished()
        {
            if (showDebugInfo)
                Debug.Log("OgreSpawner: Ogre finished routine, ready to spawn next one");
            
            // Only the reference is dropped; the ogre destroys itself, and the next Update creates
            // the replacement.
            currentOgre = null;
        }

        private void ValidateReferences()
        {
            // Every missing reference is logged in one pass rather than stopping at the first;
            // nothing here blocks spawning.
            bool hasErrors = false;

            if (ogrePrefab == null)
            {
                Debug.LogError("OgreSpawner: Ogre Prefab is not assigned!");
                hasErrors = true;
            }

            if (spawnPosition == null)
            {
                Debug.LogError("OgreSpawner: Spawn Position is not assigned!");
                hasErrors = true;
            }

            if (shopPosition == null)
            {
                Debug.LogError("OgreSpawner: Shop Position is not assigned!");
                hasErrors = true;
            }

            if (requestGenerator == null)
            {
                Debug.LogError("OgreSpawner: Request Generator is not assigned!");
                hasErrors = true;
            }

            if (!hasErrors && showDebugInfo)
            {
                Debug.Log("OgreSpawner: All references validated successfully");
            }
        }

        [ContextMenu("Force Spawn Ogre")]
        public void ForceSpawnOgre()
        {
            // Bypasses the gameStarted check but still refuses to create a second tracked ogre.
            if (currentOgre != null)
            {
                Debug.LogWarning("OgreSpawner: There is already an active ogre!");
                return;
            }
            
            SpawnOgre();
        }

        [ContextMenu("Remove Current Ogre")]
        public void RemoveCurrentOgre()
        {
            if (currentOgre != null)
            {
                // No OgreFinished is raised here, so other listeners are not told; if the game is
                // running, Update spawns a new ogre next frame.
                Destroy(currentOgre);
                currentOgre = null;
                
                if (showDebugInfo)
                    Debug.Log("OgreSpawner: Current ogre removed");
            }
        }

        // Método para verificar se há um ogre ativo
        public bool HasActiveOgre()
        {
            return currentOgre != null;
        }

        // Método para obter o ogre atual
        public GameObject GetCurrentOgre()
        {
            return currentOgre;
        }
    }
}
