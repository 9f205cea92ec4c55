using UnityEngine;
using UnityEngine.AI;

namespace GrandLine.Host
{
    public static partial class BootstrapScene
    {
        /// <summary>Everyone who can join: id, name, bonus HP, the flag they leave at and their farewell, skin.</summary>
        static readonly (string id, string name, int hp, string leaves, string farewell, Color skin)[] CrewList =
        {
            ("zoro", "Roronoa Zoro", 12, "", "", new Color(0.8f, 0.62f, 0.46f)),
            ("nami", "Nami", 4, "", "", new Color(0.93f, 0.76f, 0.6f)),
            ("usopp", "Usopp", 6, "", "", new Color(0.62f, 0.45f, 0.32f)),
            ("sanji", "Sanji", 10, "", "", new Color(0.95f, 0.8f, 0.66f)),
            ("vivi", "Nefertari Vivi", 6, "crocodile", "Vivi stays in Alabasta. Her country needs her now, and she won't forget you.", new Color(0.92f, 0.78f, 0.64f)),
        };

        static partial void AddCrew(CrewCatalog catalog)
        {
            foreach (var (id, name, hp, leaves, farewell, skin) in CrewList)
            {
                var prefab = GameObject.CreatePrefab(name);
                var mate = prefab.AddComponent<Crewmate>();
                prefab.GetComponent<NavMeshAgent>().speed = 4.6f;
                Set(mate, "body", Person(prefab, skin));
                catalog.Crew.Add(new CrewDefinition { Id = id, DisplayName = name, BonusHp = hp, Prefab = prefab, LeavesAfterFlag = leaves, FarewellLine = farewell });
            }
        }

        static partial void AddPlacePrefabs(MobSpawner spawner)
        {
            Color skin = new Color(0.85f, 0.68f, 0.52f), wood = new Color(0.45f, 0.33f, 0.2f), iron = new Color(0.3f, 0.3f, 0.32f);
            spawner.FerryPrefab = Npc<FerryNpc>("Ferryman", skin);
            spawner.ShopPrefab = Npc<ShopNpc>("Shopkeeper", skin);
            spawner.BankerPrefab = Npc<BankerNpc>("Banker", skin);
            spawner.RecruitPrefab = Npc<RecruitNpc>("Recruit", skin);
            spawner.FlagNpcPrefab = Npc<FlagNpc>("Someone", skin);

            // The ship lies off the dock's edge, so she answers from a little further than a person.
            var ship = Thing<ShipNpc>("Going Merry", new Vector3(4f, 3f, 12f));
            ship.InteractRange = 5f;
            Part(PrimitiveType.Cube, "Hull", ship.transform, new Vector3(0f, 0.6f, 0f), new Vector3(3.6f, 1.6f, 11f), Paint(new Color(0.55f, 0.4f, 0.25f)));
            Part(PrimitiveType.Cylinder, "Mast", ship.transform, new Vector3(0f, 4f, 0f), new Vector3(0.25f, 3f, 0.25f), Paint(wood));
            Part(PrimitiveType.Cube, "Sail", ship.transform, new Vector3(0f, 4.6f, 0.2f), new Vector3(3f, 2.6f, 0.05f), Paint(Color.white));
            spawner.ShipPrefab = ship.gameObject;

            var board = Thing<BountyBoard>("Bounty board", new Vector3(2f, 2.4f, 0.4f));
            Part(PrimitiveType.Cube, "Board", board.transform, new Vector3(0f, 1.5f, 0f), new Vector3(2f, 1.4f, 0.15f), Paint(wood));
            Part(PrimitiveType.Cube, "Poster", board.transform, new Vector3(0f, 1.5f, 0.09f), new Vector3(0.7f, 0.9f, 0.02f), Paint(new Color(0.93f, 0.86f, 0.66f)));
            spawner.BoardPrefab = board.gameObject;

            // A tree or rock builds its own looks from its ResourceId.
            spawner.NodePrefab = Thing<ResourceNode>("Resource", new Vector3(1.8f, 3f, 1.8f)).gameObject;

            var spot = Thing<FishingSpot>("Fishing spot", new Vector3(2f, 0.6f, 2f));
            Set(spot, "ripple", Part(PrimitiveType.Cylinder, "Ripple", spot.transform, new Vector3(0f, 0.02f, 0f), new Vector3(1.6f, 0.01f, 1.6f), Paint(new Color(0.7f, 0.85f, 0.95f))));
            spawner.FishingPrefab = spot.gameObject;

            var stove = Thing<CookingFire>("Cooking range", new Vector3(1.6f, 1.2f, 1.2f));
            stove.BurnReduction = 0.05f;
            Part(PrimitiveType.Cube, "Range", stove.transform, new Vector3(0f, 0.45f, 0f), new Vector3(1.6f, 0.9f, 1.1f), Paint(iron));
            Set(stove, "flame", Part(PrimitiveType.Sphere, "Flame", stove.transform, new Vector3(0f, 1f, 0f), new Vector3(0.5f, 0.7f, 0.5f), Paint(new Color(1f, 0.55f, 0.15f))));
            spawner.StovePrefab = stove.gameObject;

            var furnace = Thing<SmithingStation>("Furnace", new Vector3(1.8f, 2.2f, 1.6f));
            furnace.Furnace = true;
            Part(PrimitiveType.Cube, "Stack", furnace.transform, new Vector3(0f, 1f, 0f), new Vector3(1.6f, 2f, 1.4f), Paint(new Color(0.45f, 0.35f, 0.3f)));
            Set(furnace, "glow", Part(PrimitiveType.Cube, "Mouth", furnace.transform, new Vector3(0f, 0.7f, 0.71f), new Vector3(0.7f, 0.5f, 0.02f), Paint(new Color(1f, 0.45f, 0.1f))));
            spawner.FurnacePrefab = furnace.gameObject;

            var anvil = Thing<SmithingStation>("Anvil", new Vector3(1.2f, 1f, 0.8f));
            Part(PrimitiveType.Cube, "Block", anvil.transform, new Vector3(0f, 0.35f, 0f), new Vector3(0.5f, 0.7f, 0.5f), Paint(wood));
            Part(PrimitiveType.Cube, "Anvil", anvil.transform, new Vector3(0f, 0.8f, 0f), new Vector3(1f, 0.25f, 0.4f), Paint(iron));
            spawner.AnvilPrefab = anvil.gameObject;

            // An obstacle sizes its own click box along its route.
            spawner.ObstaclePrefab = GameObject.CreatePrefab("Obstacle").AddComponent<AgilityObstacle>().gameObject;
        }

        /// <summary>A person: the placeholder body and a collider to click.</summary>
        static GameObject Npc<T>(string name, Color skin) where T : Interactable
        {
            var prefab = GameObject.CreatePrefab(name);
            prefab.AddComponent<T>().DisplayName = name;
            Person(prefab, skin);
            return prefab;
        }

        static Transform Person(GameObject prefab, Color skin)
        {
            var capsule = prefab.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.4f;
            return Body(prefab.transform, skin);
        }

        /// <summary>An object to click, a box of the given size standing on the ground.</summary>
        static T Thing<T>(string name, Vector3 size) where T : Interactable
        {
            var prefab = GameObject.CreatePrefab(name);
            var thing = prefab.AddComponent<T>();
            thing.DisplayName = name;
            var box = prefab.AddComponent<BoxCollider>();
            box.center = Vector3.up * (size.y / 2f);
            box.size = size;
            return thing;
        }

        static Material Paint(Color color)
        {
            var paint = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Placeholder" };
            paint.SetColor("_BaseColor", color);
            return paint;
        }
    }
}
