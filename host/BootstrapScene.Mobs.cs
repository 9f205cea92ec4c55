using UnityEngine;
using UnityEngine.AI;

namespace GrandLine.Host
{
    public static partial class BootstrapScene
    {
        static partial void AddMobPrefabs(MobSpawner spawner)
        {
            spawner.MobPrefab = Fighter<Mob>("Mob", new Color(0.8f, 0.62f, 0.48f), 3.4f, 1f);
            spawner.BossPrefab = Fighter<Boss>("Boss", new Color(0.72f, 0.52f, 0.4f), 3.6f, 1.25f);
            spawner.BossPrefab.GetComponent<Boss>().RespawnSeconds = 90f;

            var item = GameObject.CreatePrefab("Ground Item");
            var ground = item.AddComponent<GroundItem>();
            ground.InteractRange = 1.6f;
            item.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.3f, 0.6f);
            Set(ground, "look", MobPaint("Item", Color.white));
            spawner.GroundItemPrefab = item;

            var fire = GameObject.CreatePrefab("Fire");
            var burn = fire.AddComponent<BurnOut>();
            var cooking = fire.AddComponent<CookingFire>();
            cooking.DisplayName = "Fire";
            fire.AddComponent<BoxCollider>().size = new Vector3(0.9f, 0.6f, 0.9f);
            var logs = MobPaint("Logs", new Color(0.4f, 0.26f, 0.14f));
            Part(PrimitiveType.Cube, "LogA", fire.transform, new Vector3(0f, 0.08f, 0f), new Vector3(0.8f, 0.14f, 0.16f), logs).localRotation = Quaternion.Euler(0f, 45f, 0f);
            Part(PrimitiveType.Cube, "LogB", fire.transform, new Vector3(0f, 0.08f, 0f), new Vector3(0.8f, 0.14f, 0.16f), logs).localRotation = Quaternion.Euler(0f, -45f, 0f);
            var flames = Part(PrimitiveType.Sphere, "Flames", fire.transform, new Vector3(0f, 0.35f, 0f), new Vector3(0.5f, 0.7f, 0.5f), MobPaint("Flames", new Color(1f, 0.55f, 0.1f)));
            Set(burn, "flames", flames);
            Set(cooking, "flame", flames);
            spawner.FirePrefab = fire;
        }

        /// <summary>A networked fighter on the nav-mesh: a placeholder body, a collider to click and
        /// the selection ring under its feet.</summary>
        static GameObject Fighter<T>(string name, Color skin, float speed, float size) where T : Mob
        {
            var prefab = GameObject.CreatePrefab(name);
            var mob = prefab.AddComponent<T>();
            prefab.GetComponent<NavMeshAgent>().speed = speed;
            var hitBox = prefab.AddComponent<CapsuleCollider>();
            hitBox.center = new Vector3(0f, 0.9f * size, 0f);
            hitBox.height = 1.8f * size;
            hitBox.radius = 0.4f * size;
            var body = Body(prefab.transform, skin);
            body.localScale = Vector3.one * size;
            Set(mob, "body", body);
            var ring = Part(PrimitiveType.Cylinder, "Ring", prefab.transform, new Vector3(0f, 0.02f, 0f), new Vector3(1.3f, 0.01f, 1.3f) * size, MobPaint("Ring", new Color(1f, 0.85f, 0.2f)));
            ring.gameObject.SetActive(false);
            Set(mob, "ring", ring.gameObject);
            return prefab;
        }

        static Material MobPaint(string name, Color colour)
        {
            var paint = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
            paint.SetColor("_BaseColor", colour);
            return paint;
        }
    }
}
