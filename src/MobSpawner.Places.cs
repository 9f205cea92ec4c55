/*
 * Spawns, on the server, the fixed network objects of every island: at each dock a ferryman, a
 * moored ship, a fishing spot and a bounty board, plus a galley stove on restaurant-style islands.
 * Where an island has a village, it also gets shops, cooking and smithing stations, and trees and
 * rocks. Recruit and flag NPCs are then placed by walking the quest chain in order, and each
 * agility course's obstacles last. Every object goes through the local Put helper, and the Givers
 * table supplies the people for Flag objectives.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    public partial class MobSpawner
    {
        [Header("People and places")]
        public GameObject FerryPrefab, ShipPrefab, ShopPrefab, BankerPrefab, RecruitPrefab, FlagNpcPrefab, BoardPrefab;
        public GameObject NodePrefab, FishingPrefab, StovePrefab, FurnacePrefab, AnvilPrefab, ObstaclePrefab;

        /// <summary>Whoever grants a Flag objective that no boss does: flag, name, gift, the flag
        /// needed first, then greeting, grant, already and locked lines.</summary>
        static readonly (string flag, string name, int gift, string requires, string greeting, string grant, string already, string locked)[] Givers =
        {
            ("merry", "Kaya", 23, "kuro", "You saved the village, and me. She's called the Going Merry, and she's yours. Her charts too.",
             "The Going Merry is yours. She's moored at every dock from here on.", "Look after her.", "Please, not now. The butler will be back any minute."),
            ("giants", "Dorry the Blue Ogre", 55, "mr3", "So you're the little ones who cracked the wax man. Take this.",
             "The giants of Elbaf give you their blessing.", "Go well, little warriors.", "Stand back, little one. This duel isn't finished."),
            ("giants", "Brogy the Red Ogre", 55, "mr3", "Gegyagyagya! A gift from a warrior of Elbaf!",
             "The giants of Elbaf give you their blessing.", "Gegyagyagya! Off you go!", "Gegyagyagya! Not now, we're fighting!"),
        };

        /// <summary>Server start: each island's NPCs, resources, stations and obstacles.</summary>
        private void SpawnPlaces()
        {
            int placed = 0;
            // The setup callback runs before Spawn, so each object's fields are already set when
            // it is spawned. The prefab must carry both T and a NetworkObject: without T, thing is
            // null and the NetworkObject lookup throws. Put also counts every placement for the
            // closing log.
            T Put<T>(GameObject prefab, Vector3 at, Quaternion facing, Action<T> setup = null) where T : Component
            {
                var thing = Instantiate(prefab, at, facing).GetComponent<T>();
                setup?.Invoke(thing);
                thing.GetComponent<NetworkObject>().Spawn();
                placed++;
                return thing;
            }

            foreach (IslandDef island in Islands.All)
            {
                // The ferryman on the landing, the ship moored on one side of the dock, fish on the other.
                Put<FerryNpc>(FerryPrefab, island.Dock, Quaternion.identity);
                Put<ShipNpc>(ShipPrefab, island.Dock + Vector3.left * 7f, Quaternion.identity);
                Put<FishingSpot>(FishingPrefab, island.Dock + Vector3.right * 5f, Quaternion.identity, spot =>
                {
                    spot.CatchIds = new List<int>();
                    // Only catches at or below the island's top level are offered, so a low-level
                    // island's spot lists just the cheap fish.
                    foreach (Catch c in new[] { Skills.Sardine, Skills.Mackerel, Skills.Tuna, Skills.Swordfish, Skills.ElephantTuna })
                        if (c.Level <= island.LevelTo) spot.CatchIds.Add(c.Raw);
                });
                Put<BountyBoard>(BoardPrefab, island.SpawnAt(5f, 1f), Village.Facing(5f, 1f));
                if (island.Style == "restaurant")
                    Put<CookingFire>(StovePrefab, island.SpawnAt(-4f, 3f), Quaternion.identity, s => { s.DisplayName = "Galley stove"; s.BurnReduction = 0.1f; });
                // Islands without a village keep their dock objects, board and any stove, but get
                // no shops, stations or resource nodes.
                if (!WorldBuilder.HasVillage(island)) continue;

                // The village's shops, each at its own plot, facing the square.
                Village.Plot store = Village.Find(Village.Kind.Store), bank = Village.Find(Village.Kind.Bank);
                Village.Plot tavern = Village.Find(Village.Kind.Tavern), smithy = Village.Find(Village.Kind.Smithy);
                Put<ShopNpc>(ShopPrefab, Village.Counter(island, store), Village.Facing(store.X, store.Z));
                Put<BankerNpc>(BankerPrefab, Village.Counter(island, bank), Village.Facing(bank.X, bank.Z));
                Put<CookingFire>(StovePrefab, Village.At(island, tavern, new Vector3(-tavern.W / 2f + 1.5f, 0f, -tavern.D / 2f + 1.5f)), Village.Facing(tavern.X, tavern.Z));
                Put<SmithingStation>(FurnacePrefab, Village.At(island, smithy, new Vector3(-smithy.W / 4f, 0f, -smithy.D / 2f + 1.5f)), Village.Facing(smithy.X, smithy.Z));
                Put<SmithingStation>(AnvilPrefab, Village.At(island, smithy, new Vector3(smithy.W / 4f, 0f, 0f)), Village.Facing(smithy.X, smithy.Z));

                // Two of each tree and rock the island's levels reach: trees in the grove, rocks in the quarry.
                int trees = 0, rocks = 0;
                // The loop test also checks the resource's level, so a resource above the island's
                // top level gets no nodes, and one within it gets exactly two.
                foreach (Resource r in Skills.Resources)
                    for (int n = 0; n < 2 && r.Level <= island.LevelTo; n++)
                    {
                        // k is the count of that kind placed so far and fills a four-wide grid.
                        // Column offsets are -1.5, -0.5, 0.5 and 1.5, and k / 4 is integer
                        // division giving the row. For example, the sixth tree (k = 5) lands at
                        // (-0.5, 0, 1) * 6 = (-3, 0, 6) from the grove.
                        int k = r.IsTree ? trees++ : rocks++;
                        Vector3 at = (r.IsTree ? Village.GroveAt(island) : Village.QuarryAt(island))
                                     + new Vector3(k % 4 - 1.5f, 0f, k / 4) * (r.IsTree ? 6f : 3.5f);
                        Put<ResourceNode>(NodePrefab, at, Quaternion.identity, node => { node.ResourceId = r.Id; node.DisplayName = r.Name; });
                    }
            }

            // People stand in a row by the square of the island the story has reached when they are
            // wanted: the last Reach objective before theirs in the chain.
            var people = new Dictionary<IslandDef, int>();
            Vector3 Spot(IslandDef island)
            {
                // For an island with nobody yet, TryGetValue leaves n at 0. Each new person stands
                // 2.5 further along the row, so the third one on an island stands at x = -8.
                people.TryGetValue(island, out int n);
                people[island] = n + 1;
                return island.SpawnAt(-3f - 2.5f * n, -3f);
            }
            // Until the chain hits its first Reach objective, people stand on the first island in
            // Islands.All.
            IslandDef story = Islands.All[0];
            foreach (QuestDef q in Quests.Chain)
            {
                if (q.Objective == Objective.Reach) story = Islands.Get(q.Target);
                else if (q.Objective == Objective.Recruit)
                    Put<RecruitNpc>(RecruitPrefab, Spot(story), Quaternion.identity, npc =>
                    {
                        npc.CrewId = q.Target;
                        // The crew id doubles as the name if the catalog is absent or has no entry
                        // for it.
                        npc.DisplayName = CrewCatalog.Instance?.Get(q.Target)?.DisplayName ?? q.Target;
                    });
                else if (q.Objective == Objective.Flag)
                    foreach (var g in Givers)
                        if (g.flag == q.Target)
                            Put<FlagNpc>(FlagNpcPrefab, Spot(story), Quaternion.identity, npc =>
                            {
                                // Every giver whose flag matches is spawned, so the "giants"
                                // objective puts both ogres side by side. A Flag objective with no
                                // matching giver places nobody.
                                npc.DisplayName = g.name; npc.GrantsFlag = g.flag; npc.GiftItemId = g.gift; npc.RequiredFlag = g.requires;
                                npc.Greeting = g.greeting; npc.GrantLine = g.grant; npc.AlreadyLine = g.already; npc.LockedLine = g.locked;
                            });
            }

            foreach (AgilityCourse course in AgilityCourse.All)
                foreach (Obstacle o in course.Obstacles)
                    Put<AgilityObstacle>(ObstaclePrefab, course.World(o.Start), course.Rotation);

            // The count covers everything placed through Put in this method, including the agility
            // obstacles.
            Debug.Log($"[GrandLine] Placed {placed} people and places");
        }
    }
}
